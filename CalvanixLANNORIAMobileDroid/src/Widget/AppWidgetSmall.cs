/*
 * Drives a small home-screen widget that shows an account's phone number, tariff, balance and up
 * to three remaining-resource counters. System update broadcasts, an hourly alarm set in
 * OnEnabled, refresh-button taps and the ACTION_UPDATE_WIDGETS broadcast from the static
 * UpdateWidgets all arrive through OnUpdate or OnReceive and end in the instance UpdateWidgets.
 * That method shows a sign-in prompt when no username is stored. Otherwise it first paints each
 * widget in a loading state from cached data, then reloads the account list, then starts a fresh
 * profile fetch for each widget through UpdateWidgetData. State is shared through Settings keys
 * formed from a prefix plus the widget id, the static Accounts list, and the IsWidgetRefresh flags
 * that stop overlapping fetches for the same widget.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.AuthorizationService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Widget
{
    /// <summary>
    /// Registers the provider for the standard widget update broadcast and its provider metadata
    /// resource. The custom actions need no filter because every intent that carries them names
    /// this class directly.
    /// </summary>
    [BroadcastReceiver(Label = "Лайтнет")]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/widget_small_provider_metadata")]
    public class AppWidgetSmall : AppWidgetProvider
    {
        private static readonly string TAG = "AppWidgetSmall";

        // Settings key prefix for the phone number a widget displays; it is concatenated with the
        // widget id, so widget 17 uses "AppWidgetSmallPhone17".
        public static readonly string APP_WIDGET_PHONE = "AppWidgetSmallPhone";
        // Settings key prefix for the cached User snapshot of each widget, which is redrawn while
        // a refresh runs and after a failed fetch.
        public static readonly string APP_WIDGET_USER = "AppWidgetSmallUser";
        // Used both as the delay before the first alarm and as the repeat interval: 3,600,000 ms
        // is 60 minutes.
        private static readonly int REFRESH_PERIOD = 3600000;//3600000мс = 1час

        private static CancellationTokenSource _cancellationTokenSource;
        // Each read creates a new CancellationTokenSource, stores it in the field in place of the
        // previous one and returns its token, so every service call gets its own fresh token.
        public static CancellationToken CancellationToken => (_cancellationTokenSource = new CancellationTokenSource()).Token;

        // Sent by a widget's refresh button, with the widget id in the "appWidgetId" extra.
        private static readonly string ACTION_USER_REFRESH_WIDGET = "ACTION_USER_REFRESH_WIDGET";
        // Fired by the repeating alarm and refreshes every placed widget.
        private static readonly string ACTION_TIMER_UPDATE_ALL_WIDGET = "ACTION_TIMER_UPDATE_ALL_WIDGET";
        // Sent by the static UpdateWidgets, with target ids in the "appWidgetIds" extra.
        private static readonly string ACTION_UPDATE_WIDGETS = "ACTION_UPDATE_WIDGETS";
        // OnDisabled can cancel the alarm only because it rebuilds a PendingIntent with the same
        // component, action and request code as OnEnabled.
        private static readonly int REQUEST_CODE_TIMER_UPDATE_WIDGETS = 100;

        // Static, so it is resolved once when the class is first used and then shared by every
        // receiver instance the system creates.
        private static readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();
        private static readonly IAuthorizationService _authorizationService = ServiceLocator.Instance.Get<IAuthorizationService>();

        // Per-widget flag that is true while UpdateWidgetData awaits a profile; a missing entry
        // counts as not refreshing.
        private static Dictionary<int, bool> IsWidgetRefresh = new Dictionary<int, bool>();
        // Starts from the persisted list and is replaced when RefreshListUsersAsync succeeds. It
        // decides whether the account button works and whether a widget's stored phone is still
        // valid.
        private static List<Account> Accounts = Settings.Accounts;

        // Called when the first instance of this widget is placed; schedules the periodic refresh
        // for all instances.
        public override void OnEnabled(Context context)
        {
            base.OnEnabled(context);

            LogHelper.E(TAG, "OnEnabled");

            Intent intent = new Intent(context, typeof(AppWidgetSmall));
            intent.SetAction(ACTION_TIMER_UPDATE_ALL_WIDGET);
            PendingIntent pIntent = PendingIntent.GetBroadcast(context, REQUEST_CODE_TIMER_UPDATE_WIDGETS, intent, 0);
            AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            // Rtc uses wall-clock time. The first run is one period from now, then every period
            // after that; enabled at 10:00, it fires at 11:00, 12:00 and so on.
            alarmManager.SetRepeating(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + REFRESH_PERIOD, REFRESH_PERIOD, pIntent);
        }

        // System-driven update for the listed ids; the real work is delegated to the shared
        // refresh path.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            LogHelper.E(TAG, "OnUpdate");
            
            base.OnUpdate(context, appWidgetManager, appWidgetIds);

            UpdateWidgets(context, appWidgetManager, appWidgetIds);
        }

        // Size or option changes are only logged; the widget is not redrawn here.
        public override void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
            base.OnAppWidgetOptionsChanged(context, appWidgetManager, appWidgetId, newOptions);

            LogHelper.E(TAG, "OnAppWidgetOptionsChanged");
        }

        // Removed widgets have their phone and cached-user settings cleared by writing null under
        // both per-id keys.
        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            base.OnDeleted(context, appWidgetIds);

            LogHelper.E(TAG, "OnDeleted");

            foreach (int oneAppWidgetId in appWidgetIds)
            {
                Settings.SetString(APP_WIDGET_PHONE + oneAppWidgetId, null);
                Settings.SetString(APP_WIDGET_USER + oneAppWidgetId, null);
            }
        }

        // Called when the last instance is removed; stops the hourly alarm by cancelling a
        // PendingIntent that matches the one built in OnEnabled.
        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);

            LogHelper.E(TAG, "OnDisabled");

            Intent intent = new Intent(context, typeof(AppWidgetSmall));
            intent.SetAction(ACTION_TIMER_UPDATE_ALL_WIDGET);
            PendingIntent pIntent = PendingIntent.GetBroadcast(context, REQUEST_CODE_TIMER_UPDATE_WIDGETS, intent, 0);
            AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pIntent);
        }

        public override void OnRestored(Context context, int[] oldWidgetIds, int[] newWidgetIds)
        {
            base.OnRestored(context, oldWidgetIds, newWidgetIds);

            LogHelper.E(TAG, "OnRestored");
        }

        // base.OnReceive runs first so that standard widget broadcasts still reach OnUpdate,
        // OnDeleted and the other callbacks. The custom actions are then handled below.
        public override void OnReceive(Context context, Intent intent)
        {
            LogHelper.E(TAG, "OnReceive action = " + intent?.Action);
            base.OnReceive(context, intent);

            // Refresh-button tap: a missing extra yields the default 0, which is treated as no
            // widget, so nothing is updated.
            if (intent.Action.Equals(ACTION_USER_REFRESH_WIDGET))
            {
                int widgetId = 0;

                Bundle extras = intent.Extras;
                if (extras != null)
                    widgetId = extras.GetInt("appWidgetId", 0);

                if (widgetId != 0)
                    UpdateWidgets(context, AppWidgetManager.GetInstance(context), new int[] { widgetId });
            }
            else if (intent.Action.Equals(ACTION_TIMER_UPDATE_ALL_WIDGET))
            {
                // The hourly alarm refreshes every widget currently placed.
                UpdateAllWidgets();
            }
            else if (intent.Action.Equals(ACTION_UPDATE_WIDGETS))
            {
                // A missing or empty id array falls back to refreshing all widgets.
                int[] appWidgetIds = intent.Extras.GetIntArray("appWidgetIds");

                if (appWidgetIds == null || appWidgetIds.Length == 0)
                {
                    UpdateAllWidgets();
                }
                else
                {
                    UpdateWidgets(context, AppWidgetManager.GetInstance(context), appWidgetIds);
                }
            }

            // Looks up this provider's current ids through a ComponentName built from the runtime
            // Class.
            void UpdateAllWidgets()
            {
                ComponentName thisAppWidget = new ComponentName(context, Class);
                var appWidgetIds = AppWidgetManager.GetInstance(context).GetAppWidgetIds(thisAppWidget);
                UpdateWidgets(context, AppWidgetManager.GetInstance(context), appWidgetIds);
            }
        }

        // async void, so callers cannot await completion or see exceptions. It works in three
        // steps: show a loading state from cache, refresh the account list, then start a fetch per
        // widget. Example: ids [5, 9] with a signed-in user both show the loader, the list reloads
        // once, then 5 and 9 each fetch their profile.
        public async void UpdateWidgets(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            // A null Authorization or a missing username shows the sign-in layout on every widget
            // and skips all network calls.
            if (Settings.Authorization?.Username.IsMissing() ?? true)
            {
                foreach (int widgetId in appWidgetIds)
                {
                    UpdateWidgetNoAuth(context, appWidgetManager, widgetId);
                }
                return;
            }

            // The first pass draws cached data with the loader right away, before any network
            // wait.
            foreach (int widgetId in appWidgetIds)
            {
                UpdateWidgetRefresh(context, appWidgetManager, widgetId);
            }

            // The list is reloaded before the data pass so UpdateWidgetData checks each stored
            // phone against current accounts. A failure leaves the previous list in place.
            await RefreshListUsersAsync(Settings.Authorization?.Username);

            // UpdateWidgetData is async void, so these calls are not awaited; each one runs until
            // its own first await and the loop moves on.
            foreach (int widgetId in appWidgetIds)
            {
                UpdateWidgetData(context, appWidgetManager, widgetId);
            }
        }

        // Shows only the sign-in section; both the whole widget and the footer open the app
        // through SplashActivity.
        private void UpdateWidgetNoAuth(Context context, AppWidgetManager appWidgetManager, int widgetId)
        {
            LogHelper.D(TAG, $"UpdateWidgetNoAuth {widgetId}");

            RemoteViews widgetView = new RemoteViews(context.PackageName, Resource.Layout.widget_small);

            widgetView.SetViewVisibility(Resource.Id.appwidget_layout_error, ViewStates.Gone);
            widgetView.SetViewVisibility(Resource.Id.appwidget_layout_noauth, ViewStates.Visible);
            widgetView.SetViewVisibility(Resource.Id.appwidget_layout_data, ViewStates.Gone);

            Intent intent = new Intent(context, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);

            // The widget id as request code keeps the PendingIntents of different widgets
            // separate. With the same code and equal intents, the system would hand back one
            // shared PendingIntent.
            PendingIntent openApp = PendingIntent.GetActivity(context, widgetId, intent, 0);
            widgetView.SetOnClickPendingIntent(Resource.Id.appwidget_layout, openApp);
            widgetView.SetOnClickPendingIntent(Resource.Id.appwidget_layout_datafooter, openApp);

            appWidgetManager.UpdateAppWidget(widgetId, widgetView);
        }

        // Loading state: with no stored phone the error section is shown. Otherwise the cached
        // user is drawn with isRefreshing true, which shows the loader and disables the account
        // and refresh taps.
        private void UpdateWidgetRefresh(Context context, AppWidgetManager appWidgetManager, int widgetId)
        {
            LogHelper.D(TAG, $"UpdateWidgetRefresh {widgetId} ");

            RemoteViews widgetView = new RemoteViews(context.PackageName, Resource.Layout.widget_small);
            widgetView.SetViewVisibility(Resource.Id.appwidget_layout_noauth, ViewStates.Gone);

            var widgetUsername = Settings.GetString(APP_WIDGET_PHONE + widgetId);

            if (widgetUsername.IsMissing())
            {
                widgetView.SetViewVisibility(Resource.Id.appwidget_layout_error, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.appwidget_layout_data, ViewStates.Gone);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.appwidget_layout_error, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.appwidget_layout_data, ViewStates.Visible);

                LogHelper.D(TAG, "UpdateWidgetRefresh widgetUsername = " + widgetUsername);

                var widgetUser = Settings.GetWidgetUser(APP_WIDGET_USER + widgetId);
                SetUserData(context, widgetView, widgetId, widgetUsername, widgetUser, true);
            }

            // Only the footer click is bound here, unlike the sign-in layout, which also makes the
            // whole widget clickable.
            SetOpenApp(context, appWidgetManager, widgetId, widgetView);

            appWidgetManager.UpdateAppWidget(widgetId, widgetView);
        }

        private static void SetOpenApp(Context context, AppWidgetManager appWidgetManager, int widgetId, RemoteViews widgetView)
        {
            Intent intent = new Intent(context, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);

            // Keyed by widget id for the same reason as in UpdateWidgetNoAuth.
            PendingIntent openApp = PendingIntent.GetActivity(context, widgetId, intent, 0);
            widgetView.SetOnClickPendingIntent(Resource.Id.appwidget_layout_datafooter, openApp);
        }

        // While refreshing, the loader replaces the button and the click is removed, so taps do
        // nothing. Otherwise the button sends ACTION_USER_REFRESH_WIDGET for this widget back to
        // this receiver.
        private static void SetRefreshIcon(Context context, RemoteViews widgetView, int widgetID, bool isRefreshing)
        {
            if (isRefreshing)
            {
                widgetView.SetViewVisibility(Resource.Id.appwidget_refresh_loader, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.appwidget_refresh_btn, ViewStates.Gone);
                widgetView.SetOnClickPendingIntent(Resource.Id.appwidget_refresh, null);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.appwidget_refresh_loader, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.appwidget_refresh_btn, ViewStates.Visible);
                Intent refreshWidgetIntent = new Intent(context, typeof(AppWidgetSmall));
                refreshWidgetIntent.SetAction(ACTION_USER_REFRESH_WIDGET);
                refreshWidgetIntent.PutExtra("appWidgetId", widgetID);
                // Extras alone do not tell PendingIntents apart, so the widget id as request code
                // keeps each widget's refresh target separate.
                PendingIntent pIntent = PendingIntent.GetBroadcast(context, widgetID, refreshWidgetIntent, 0);
                widgetView.SetOnClickPendingIntent(Resource.Id.appwidget_refresh, pIntent);
            }
        }

        // Resolves a color resource through the application context, so no caller context is
        // needed.
        private static Color GetColor(int id)
        {
            return new Color(ContextCompat.GetColor(Android.App.Application.Context, id));
        }

        // On success the account list for the user replaces both the static field and the
        // persisted setting. Any exception is only logged, and the old list is kept.
        private static async Task RefreshListUsersAsync(string username)
        {
            LogHelper.D(TAG, "RefreshListUsersAsync");

            try
            {
                Accounts = AccountBundle.CreateFullAccountList(await _authorizationService.GetListBundle(username, CancellationToken));
                Settings.Accounts = Accounts;
            }
            catch (Exception e)
            {
                LogHelper.D(TAG, "RefreshListUsersAsync exception: " + e.Message);
            }
        }

        // Fills the data section of widgetView without publishing it. isRefreshing controls the
        // account and refresh buttons; isError colors the refresh date with the alert color
        // instead of grey.
        private static void SetUserData(Context context, RemoteViews widgetView, int widgetId, string userName, User widgetUser, bool isRefreshing, bool isError = false)
        {
            LogHelper.D(TAG, "SetUserData widgetUser = " + widgetUser);

            // The stored phone number is rendered through the PlusPhone string format extension.
            widgetView.SetTextViewText(Resource.Id.appwidget_username, userName.ToString(StringFormat.PlusPhone));
            // The account picker opens the configure action of WidgetConfigActivity for this
            // widget id. It is wired only when not refreshing and more than one account exists.
            if (!isRefreshing && Accounts.Count > 1)
            {
                Intent selectUserIntent = new Intent(context, typeof(WidgetConfigActivity));
                selectUserIntent.SetAction("android.appwidget.action.APPWIDGET_CONFIGURE");
                selectUserIntent.PutExtra("appWidgetId", widgetId);
                selectUserIntent.AddFlags(ActivityFlags.NewTask);
                selectUserIntent.AddFlags(ActivityFlags.ClearTop);
                selectUserIntent.AddFlags(ActivityFlags.SingleTop);
                selectUserIntent.PutExtra("EXTRA_VALUE_ACTIVITY_HOST", "AppWidgetSmall");
                PendingIntent selectUserIntentPending = PendingIntent.GetActivity(context, widgetId, selectUserIntent, 0);
                widgetView.SetOnClickPendingIntent(Resource.Id.appwidget_account_btn, selectUserIntentPending);
            }
            else
            {
                widgetView.SetOnClickPendingIntent(Resource.Id.appwidget_account_btn, null);
            }
            // Visibility is set apart from the click: the button is hidden only with exactly one
            // account, so during a refresh with several accounts it shows but does nothing.
            widgetView.SetViewVisibility(Resource.Id.appwidget_account_btn, Accounts.Count == 1 ? ViewStates.Gone : ViewStates.Visible);

            // A null user gives an empty tariff and a placeholder balance. Balances use N2 with
            // invariant culture, so 1234.5 becomes "1,234.50".
            widgetView.SetTextViewText(Resource.Id.appwidget_tariffname, widgetUser?.Tariff ?? "");
            widgetView.SetTextViewText(Resource.Id.appwidget_balance, widgetUser?.Balance.ToString("N2", CultureInfo.InvariantCulture) ?? "Нет данных");
            // The balance footer is shown only when a user snapshot exists.
            widgetView.SetViewVisibility(Resource.Id.appwidget_balance_footer, widgetUser.IsPresent() ? ViewStates.Visible : ViewStates.Gone);
            // The timestamp is converted to local time and formatted without a year; for a null
            // user the interpolation yields an empty string.
            string refreshDate = $"{widgetUser?.RefreshTimestamp.ToLocalTime().ToString(DateTimeFormat.ShortNoYear)}" ?? "";

            widgetView.SetTextViewText(Resource.Id.appwidget_date_refresh, refreshDate);
            widgetView.SetTextColor(Resource.Id.appwidget_date_refresh, GetColor(isError ? Resource.Color.alert : Resource.Color.grey));

            // With no snapshot both resource rows are hidden.
            if (widgetUser == null)
            {
                widgetView.SetViewVisibility(Resource.Id.appwidget_package_layout, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.appwidget_resource_layout, ViewStates.Gone);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.appwidget_package_layout, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.appwidget_resource_layout, ViewStates.Visible);

                var prepaidPackages = widgetUser?.PrepaidPackages;
                // Prepaid packages take priority over ResourceBalances. Slot 1 gets money, slot 2
                // traffic and slot 3 minutes, each limited to remaining-balance entries. When Find
                // returns null, the slot shows its default text.
                if (prepaidPackages.IsPresent() && prepaidPackages.Count > 0)
                {
                    BindDiscount(prepaidPackages.Find(x => (x.Type == PackageType.Currency || x.Type == PackageType.BonusCurrency) && x.Options == (int)UnitOption.RemainingBalance), Resource.Id.appwidget_resource_1, Resource.Id.appwidget_resource_ico_1, Resource.Id.appwidget_resource_amount_1, Resource.Id.appwidget_resource_unit_1, Resource.Id.appwidget_resource_amount_default_1);
                    BindDiscount(prepaidPackages.Find(x => (x.Type == PackageType.MBytes || x.Type == PackageType.Smart) && x.Options == (int)UnitOption.RemainingBalance), Resource.Id.appwidget_resource_2, Resource.Id.appwidget_resource_ico_2, Resource.Id.appwidget_resource_amount_2, Resource.Id.appwidget_resource_unit_2, Resource.Id.appwidget_resource_amount_default_2);
                    BindDiscount(prepaidPackages.Find(x => x.Type == PackageType.Minutes && x.Options == (int)UnitOption.RemainingBalance), Resource.Id.appwidget_resource_3, Resource.Id.appwidget_resource_ico_3, Resource.Id.appwidget_resource_amount_3, Resource.Id.appwidget_resource_unit_3, Resource.Id.appwidget_resource_amount_default_3);
                }
                else
                {
                    // Fallback when there are no packages: the same three slots are filled from
                    // ResourceBalances matched by unit type.
                    BindResourceBalance(widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Money && x.Options == (int)UnitOption.RemainingBalance), Resource.Id.appwidget_resource_1, Resource.Id.appwidget_resource_ico_1, Resource.Id.appwidget_resource_amount_1, Resource.Id.appwidget_resource_unit_1, Resource.Id.appwidget_resource_amount_default_1);
                    BindResourceBalance(widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Megabytes && x.Options == (int)UnitOption.RemainingBalance), Resource.Id.appwidget_resource_2, Resource.Id.appwidget_resource_ico_2, Resource.Id.appwidget_resource_amount_2, Resource.Id.appwidget_resource_unit_2, Resource.Id.appwidget_resource_amount_default_2);
                    BindResourceBalance(widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Minutes && x.Options == (int)UnitOption.RemainingBalance), Resource.Id.appwidget_resource_3, Resource.Id.appwidget_resource_ico_3, Resource.Id.appwidget_resource_amount_3, Resource.Id.appwidget_resource_unit_3, Resource.Id.appwidget_resource_amount_default_3);
                }
            }

            SetRefreshIcon(context, widgetView, widgetId, isRefreshing);

            // A missing entry shows the slot with default text in place of value and unit. Unit
            // types without a case leave the icon and texts as the layout defines them.
            void BindResourceBalance(Content<ResourceBalance> resourceBalance, int layoutId, int viewIconId, int viewValueId, int viewUnitId, int viewValueDefaultId)
            {
                if (resourceBalance.IsMissing())
                {
                    widgetView.SetViewVisibility(layoutId, ViewStates.Visible);
                    widgetView.SetViewVisibility(viewValueId, ViewStates.Gone);
                    widgetView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                    widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
                    widgetView.SetTextViewText(viewValueDefaultId, "По тарифу");
                    return;
                }

                widgetView.SetViewVisibility(layoutId, ViewStates.Visible);
                widgetView.SetViewVisibility(viewValueId, ViewStates.Visible);
                widgetView.SetViewVisibility(viewUnitId, ViewStates.Visible);
                widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Gone);
                switch (resourceBalance.Metadata.UnitType)
                {
                    case UnitType.Money:
                        // Callers pass only remaining-balance entries, so the first icon of each
                        // choice is the one shown.
                        widgetView.SetImageViewResource(viewIconId, resourceBalance.Options == (int)UnitOption.RemainingBalance ? Resource.Mipmap.ic_about_money : Resource.Mipmap.ic_about_red_money);
                        widgetView.SetTextViewText(viewValueId, $"{resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture)}" ?? "");
                        widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_ruble_sign));
                        break;

                    case UnitType.Minutes:
                        widgetView.SetImageViewResource(viewIconId, resourceBalance.Options == (int)UnitOption.RemainingBalance ? Resource.Mipmap.ic_tariff_discount_minutes : Resource.Mipmap.ic_tariff_discount_minutes);
                        widgetView.SetTextViewText(viewValueId, $"{resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture)}" ?? "");
                        widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_minutes_sign));
                        break;

                    case UnitType.Megabytes:
                        widgetView.SetImageViewResource(viewIconId, resourceBalance.Options == (int)UnitOption.RemainingBalance ? Resource.Mipmap.ic_tariff_discount_traffic : Resource.Mipmap.ic_tariff_discount_traffic_red);
                        // Values of 1024 MB and up are shown in GB. 1536 gives 1.5 with "N1", and
                        // 2048 gives "2" with "N0" because the quotient is whole.
                        if (resourceBalance.Metadata.Value >= 1024d)
                        {
                            double GBytes = (resourceBalance.Metadata.Value / 1024);
                            widgetView.SetTextViewText(viewValueId, $"{GBytes.ToString(GBytes == (int)GBytes ? "N0" : "N1", CultureInfo.InvariantCulture)}" ?? "");
                            widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_traffic_gb_sign));
                        }
                        else if (resourceBalance.Metadata.Value == -1d)
                        {
                            widgetView.SetViewVisibility(viewValueId, ViewStates.Gone);
                            widgetView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                            widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
                            widgetView.SetTextViewText(viewValueDefaultId, context.Resources.GetString(Resource.String.userinfo_traffic_unlimited_title));
                        }
                        else
                        {
                            double MBytes = (resourceBalance.Metadata.Value);
                            // Below 1024 the value stays in MB and a trailing space is appended,
                            // unlike the other branches.
                            widgetView.SetTextViewText(viewValueId, $"{MBytes.ToString(MBytes == (int)MBytes ? "N0" : "N1", CultureInfo.InvariantCulture) + " "}");
                            widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_traffic_mb_sign));
                        }
                        break;
                }
            }

            // Same layout rules as BindResourceBalance, but driven by Package.Type and
            // RemainingValue. Bonus currency shares the money icon, and Smart packages are shown
            // as traffic.
            void BindDiscount(Package package, int layoutId, int viewIconId, int viewValueId, int viewUnitId, int viewValueDefaultId)
            {
                if (package.IsMissing())
                {
                    widgetView.SetViewVisibility(layoutId, ViewStates.Visible);
                    widgetView.SetViewVisibility(viewValueId, ViewStates.Gone);
                    widgetView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                    widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
                    widgetView.SetTextViewText(viewValueDefaultId, "По тарифу");
                    return;
                }

                widgetView.SetViewVisibility(layoutId, ViewStates.Visible);
                widgetView.SetViewVisibility(viewValueId, ViewStates.Visible);
                widgetView.SetViewVisibility(viewUnitId, ViewStates.Visible);
                widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Gone);
                switch (package.Type)
                {
                    case PackageType.Currency:
                    case PackageType.BonusCurrency:
                        widgetView.SetImageViewResource(viewIconId, Resource.Mipmap.ic_about_money);
                        widgetView.SetTextViewText(viewValueId, $"{package.RemainingValue.ToString("N0", CultureInfo.InvariantCulture)}" ?? "");
                        widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_ruble_sign));
                        break;

                    case PackageType.Minutes:
                        widgetView.SetImageViewResource(viewIconId, Resource.Mipmap.ic_tariff_discount_minutes);
                        widgetView.SetTextViewText(viewValueId, $"{package.RemainingValue.ToString("N0", CultureInfo.InvariantCulture)}" ?? "");
                        widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_minutes_sign));
                        break;

                    case PackageType.MBytes:
                    case PackageType.Smart:
                        widgetView.SetImageViewResource(viewIconId, Resource.Mipmap.ic_tariff_discount_traffic);
                        // For example, 5120 remaining gives "5" GB. IsUnlimited is checked only
                        // when the value is below 1024, so an unlimited package with a large value
                        // is still shown in GB.
                        if (package.RemainingValue >= 1024d)
                        {
                            double GBytes = (package.RemainingValue / 1024);
                            widgetView.SetTextViewText(viewValueId, $"{GBytes.ToString(GBytes == (int)GBytes ? "N0" : "N1", CultureInfo.InvariantCulture)}" ?? "");
                            widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_traffic_gb_sign));
                        }
                        else if (package.IsUnlimited)
                        {
                            widgetView.SetViewVisibility(viewValueId, ViewStates.Gone);
                            widgetView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                            widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
                            widgetView.SetTextViewText(viewValueDefaultId, context.Resources.GetString(Resource.String.userinfo_traffic_unlimited_title));
                        }
                        else
                        {
                            double MBytes = (package.RemainingValue);
                            widgetView.SetTextViewText(viewValueId, $"{MBytes.ToString(MBytes == (int)MBytes ? "N0" : "N1", CultureInfo.InvariantCulture) + " "}");
                            widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.about_main_traffic_mb_sign));
                        }

                        break;
                }
            }
        }

        // Fetches a fresh profile for one widget and publishes the result. The flag keeps only one
        // fetch per widget running at a time.
        public async void UpdateWidgetData(Context context, AppWidgetManager appWidgetManager, int widgetId)
        {
            LogHelper.D(TAG, $"UpdateWidgetData {widgetId}");

            // A fetch already running for this widget makes this call return without drawing
            // anything, so a second trigger during a fetch is dropped.
            if (IsWidgetRefresh.TryGetValue(widgetId, out var isRefresh) && isRefresh)
            {
                LogHelper.D(TAG, "UpdateWidgetData already refresh");
                return;
            }

            // The flag is set before the first await and cleared in finally below, so every exit
            // path releases it.
            IsWidgetRefresh[widgetId] = true;

            RemoteViews widgetView = new RemoteViews(context.PackageName, Resource.Layout.widget_small);

            widgetView.SetViewVisibility(Resource.Id.appwidget_layout_error, ViewStates.Gone);
            widgetView.SetViewVisibility(Resource.Id.appwidget_layout_noauth, ViewStates.Gone);
            widgetView.SetViewVisibility(Resource.Id.appwidget_layout_data, ViewStates.Visible);

            string widgetUsername = Settings.GetString(APP_WIDGET_PHONE + widgetId);
            LogHelper.D(TAG, $"widgetUsername = {widgetUsername} Accounts.count = {Accounts.Count}");
            // A missing stored phone, or one with no account whose PhoneAdditional matches,
            // rebinds the widget to the signed-in username and clears its cached user. An example
            // is a widget whose account was removed from the list.
            if (widgetUsername.IsMissing() || Accounts.Find(x => x.PhoneAdditional == widgetUsername).IsMissing())
            {
                widgetUsername = Settings.Authorization?.Username;
                Settings.SetString(APP_WIDGET_PHONE + widgetId, widgetUsername);
                Settings.SetWidgetUser(APP_WIDGET_USER + widgetId, null);
            }

            LogHelper.D(TAG, "auth widgetUsername=" + widgetUsername);

            try
            {
                // The profile's SubscriberInfo becomes a User and is cached before drawing, so
                // later loading states and failed fetches can reuse it.
                var widgetUser = User.CreateFrom((await _accountService.GetProfileAsync(widgetUsername, true, true, false, "subscriber,discounts,conversions,criteria", CancellationToken)).Metadata.SubscriberInfo);
                Settings.SetWidgetUser(APP_WIDGET_USER + widgetId, widgetUser);
                SetUserData(context, widgetView, widgetId, widgetUsername, widgetUser, false);
            }
            catch (Exception e) when (e.IsUnauthorized())
            {
                LogHelper.E(TAG, "unauthorizedException");
                UpdateWidgetNoAuth(context, appWidgetManager, widgetId);
                return;
            }
            catch (Exception e)
            {
                LogHelper.E(TAG, "exception: " + e.Message);
                SetUserData(context, widgetView, widgetId, widgetUsername, Settings.GetWidgetUser(APP_WIDGET_USER + widgetId), false, true);
            }
            finally
            {
                IsWidgetRefresh[widgetId] = false;
            }

            // Reached after success or a general failure; the footer click is rebound and the data
            // view is published.
            SetOpenApp(context, appWidgetManager, widgetId, widgetView);
            appWidgetManager.UpdateAppWidget(widgetId, widgetView);

            LogHelper.D(TAG, "end");
        }

        // Entry point for other code: sends ACTION_UPDATE_WIDGETS to this receiver. A null list is
        // replaced by all current ids at send time; an empty array makes OnReceive refresh all
        // widgets.
        public static void UpdateWidgets(Context context, int[] widgetListIds = null)
        {
            Intent intent = new Intent(context, typeof(AppWidgetSmall));
            intent.SetAction(ACTION_UPDATE_WIDGETS);

            AppWidgetManager widgetManager = AppWidgetManager.GetInstance(context);
            var widgetIds = widgetListIds ?? widgetManager.GetAppWidgetIds(new ComponentName(context, Java.Lang.Class.FromType(typeof(AppWidgetSmall))));
            intent.PutExtra("appWidgetIds", widgetIds);

            context.SendBroadcast(intent);
        }

        // All state lives in static fields, so the parameterless constructor needs no setup.
        public AppWidgetSmall()
        {
        }
    }
}
