/*
 * Configuration screen the launcher opens when a widget is placed, where the user picks which
 * account phone that widget shows. OnCreate reads the widget id and host type from the extras and
 * reports a cancelled result up front. It then loads the signed-in user's accounts through
 * WidgetViewModel and only after that wires the views in Init, marking the phone already stored
 * for this widget. Tapping an account stores its phone under a key made from the widget type and
 * id, redraws that widget and returns Ok. OnDestroy releases the cancellation source and the view
 * subscriptions made along the way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Content;
using Android.Appwidget;
using Android.Widget;
using Android.Graphics;
using Calvanix.LANNORIA.Mobile.ViewModels;
using ReactiveUI;
using Android.Views;
using System.Reactive.Disposables;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Widget;
using Calvanix.LANNORIA.Mobile.Helpers;
using System.Threading;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Extensions;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid
{
    /// <summary>
    /// The APPWIDGET_CONFIGURE filter lets the launcher start this screen for a new widget. The
    /// listed configuration changes keep the activity alive on rotation instead of recreating it.
    /// </summary>
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_CONFIGURE" })]
    [Activity(Label = "", LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class WidgetConfigActivity : BaseActivity
    {
        // Extra key naming which widget type opened the screen; its value picks which set of
        // Settings keys is read and written.
        public const string EXTRA_VALUE_ACTIVITY_HOST = "EXTRA_VALUE_ACTIVITY_HOST";
        public const string ACTIVITY_HOST_APP_WIDGET = "AppWidget";
        public const string ACTIVITY_HOST_APP_WIDGET_SMALL = "AppWidgetSmall";

        static readonly string TAG = "WidgetConfigActivity";

        int _widgetId;
        private string _widgetActivityHost = "";

        // Carries appWidgetId back to the launcher; the same intent serves for both the cancelled
        // and the Ok result.
        Intent resultValue;

        WidgetViewModel _viewModel;
        string _currentAccountPhone;
        CancellationTokenSource _cancellationTokenSource;
        List<IDisposable> _subscriptions;

        protected override int LayoutResource => Resource.Layout.activity_widget_config;

        public WidgetViewModel ViewModel 
        { 
            get => _viewModel ?? (_viewModel = new WidgetViewModel()); 
            set => _viewModel = value; 
        }

        // Each read creates a new source and overwrites the field. OnDestroy therefore cancels
        // only the token handed out last, which is the one from the most recent refresh.
        public CancellationToken CancellationToken => (_cancellationTokenSource = new CancellationTokenSource()).Token;

        public AndroidX.AppCompat.Widget.Toolbar SupportActionBar { get; set; }

        public List<IDisposable> Subscriptions 
        { 
            get => _subscriptions ?? (_subscriptions = new List<IDisposable>());
            set => _subscriptions = value;
        }

        // Failures are ignored so one faulty disposable does not keep the rest alive. The list
        // itself is not cleared.
        public void Unsubscribe()
        {
            if (_subscriptions is null) return;

            foreach (var d in _subscriptions)
            {
                try
                {
                    d.Dispose();
                }
                catch
                {
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            ViewModel.ExceptionThrown = null;
            
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ViewModel.ExceptionThrown = null;

            // This signals cancellation to a load still running in RefreshAsync, then disposes the
            // subscriptions so view-model changes stop touching this activity's views.
            _cancellationTokenSource?.Cancel();
            Unsubscribe();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            LogHelper.E(TAG, "OnCreate");
            
            base.OnCreate(savedInstanceState);

            SetSupportActionBar(Resource.String.label_accounts);

            var extra = this.Intent?.Extras;
            if (extra != null)
            {
                // A missing extra leaves the id at 0, which the check below rejects. The host
                // string can come back null, and both switches route null to the AppWidget keys.
                _widgetId = extra.GetInt("appWidgetId", 0);
                _widgetActivityHost = extra.GetString(EXTRA_VALUE_ACTIVITY_HOST);
            }
            // An id of 0 means the launcher gave no widget id. Finish only schedules closing, so
            // OnCreate returns at once.
            if (_widgetId == 0)
            {
                Finish();
                return;
            }

            resultValue = new Intent();
            resultValue.PutExtra("appWidgetId", _widgetId);
            // Setting Canceled first means that leaving in any way other than an account tap tells
            // the launcher the widget was not configured. Android then does not add the widget.
            this.SetResult(Result.Canceled, resultValue);

            var auth = Settings.Authorization;
            // Without a signed-in user there are no accounts to list. Finish does not stop the
            // code that follows.
            if (auth is null || auth.Username.IsMissing())
                Finish();

            // RefreshAsync catches its own errors and finishes the screen, so this await does not
            // throw for them.
            await RefreshAsync();

            // A screen closed during the load makes no subscriptions, since OnDestroy has already
            // released them.
            if (IsDestroyed)
                return;

            // Example: for widget id 42 opened by the small widget, the key is
            // AppWidgetSmall.APP_WIDGET_PHONE followed by "42". An unknown or null host uses the
            // AppWidget key.
            switch (_widgetActivityHost)
            {
                case ACTIVITY_HOST_APP_WIDGET_SMALL:
                    _currentAccountPhone = Settings.GetString(AppWidgetSmall.APP_WIDGET_PHONE + _widgetId.ToString());
                    break;

                case ACTIVITY_HOST_APP_WIDGET:
                default:
                    _currentAccountPhone = Settings.GetString(AppWidget.APP_WIDGET_PHONE + _widgetId.ToString());
                    break;
            }

            // Views are wired only after the first load, so the first Accounts value Init sees is
            // whatever the load left.
            Init();
        }

        void Init()
        {

            View refreshingView = FindViewById<View>(Resource.Id.refreshing_view);
            // Retrying from the error view runs the same load again, with a new cancellation
            // token.
            RecoverableExceptionView recoverableExceptionView = FindViewById<RecoverableExceptionView>(Resource.Id.recoverable_exception_view)
                .WithAsyncRetryAction(RefreshAsync);
            AccountListView accountListView = FindViewById<AccountListView>(Resource.Id.account_list);
            View accountLayout = FindViewById<View>(Resource.Id.account_layout);

            // This replaces the list, so OnDestroy disposes exactly these three subscriptions.
            Subscriptions = new List<IDisposable>
            {
                ViewModel
                    .WhenAnyValue(x => x.Accounts)
                    .Subscribe(accounts =>
                    {
                        accountLayout.Visibility = ViewStates.Visible;
                        // Passes the phone stored for this widget so the list can mark it. A list
                        // without an adapter gets no click handler.
                        accountListView
                            .Set(accounts, _currentAccountPhone, false);

                        if (accountListView.Adapter is not null)
                        {
                            accountListView.Adapter.ItemClick += Adapter_ItemClick;
                        }
                    }),

                ViewModel.SubscribeOnRefresh(refreshingView),

                ViewModel
                    .SubscribeOnExceptionThrown(recoverableExceptionView, () => accountLayout.Visibility)
            };

        }

        async Task RefreshAsync()
        {
            // This is null when nobody is signed in, and it is passed on as it is.
            var phone = Settings.Authorization?.Username;

            try
            {
                await ViewModel.RefreshAccountBundlesAsync(phone, CancellationToken);
            }
            catch
            {
                // Any exception ends the screen with the Canceled result set in OnCreate.
                LogHelper.E(TAG, "Error RefreshAccountBundlesAsync");
                Finish();
            }
        }

        void Adapter_ItemClick(object sender, EventArgs<string> e)
        {
            LogHelper.D(TAG, "Adapter_ItemClick");
            // e.Value is the phone of the tapped account; it is kept in the field as well as
            // stored below.
            _currentAccountPhone = e.Value;  

            switch (_widgetActivityHost)
            {
                case ACTIVITY_HOST_APP_WIDGET_SMALL:
                    Settings.SetString(AppWidgetSmall.APP_WIDGET_PHONE + _widgetId.ToString(), e.Value);
                    // The stored user for this widget is reset to null along with the new phone.
                    Settings.SetWidgetUser(AppWidgetSmall.APP_WIDGET_USER + _widgetId.ToString(), null);
                    // Redraws only this widget at once rather than waiting for the hourly alarm.
                    AppWidgetSmall.UpdateWidgets(this, new int[] { _widgetId });
                    break;

                case ACTIVITY_HOST_APP_WIDGET:
                default:
                    Settings.SetString(AppWidget.APP_WIDGET_PHONE + _widgetId.ToString(), e.Value);
                    Settings.SetWidgetUser(AppWidget.APP_WIDGET_USER + _widgetId.ToString(), null);
                    AppWidget.UpdateWidgets(this, new int[] { _widgetId });
                    break;
            }



            // Ok with the same appWidgetId intent tells the launcher to keep the widget.
            this.SetResult(Result.Ok, resultValue);
            this.Finish();

        }        
        
        protected void SetSupportActionBar(string title = null)
        {
            // Without a toolbar in the layout nothing is set up. The title goes only to the custom
            // toolbar_title view, and only when IsPresent holds for it.
            SupportActionBar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            if (SupportActionBar is null)
                return;

            if (title.IsPresent())
            {
                var tv = SupportActionBar.FindViewById<TextView>(Resource.Id.toolbar_title);
                if (tv is not null)
                    tv.Text = title;
            }

            this.SetSupportActionBar(SupportActionBar);
        }

        protected void SetSupportActionBar(int titleResourceId)
        {
            // Resolves the string resource and forwards it, as OnCreate does with label_accounts.
            SetSupportActionBar(this.GetString(titleResourceId));
        }
    }
}
