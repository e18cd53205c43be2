/*
 * Runs a home-screen widget that lists the signed-in account's profiles. UpdateWidgets first shows
 * a no-auth state if no username is stored; otherwise it shows a refresh state at once, fetches
 * profiles, and then shows the data state, the no-auth state or the error state. Each state builds
 * a new RemoteViews from the same layout, sets the notice views' visibility and pushes it with
 * UpdateAppWidget. List rows come from WidgetLargeService through a remote adapter. Row taps come
 * back to OnReceive as ACTION_ON_CLICK_LIST_ITEM broadcasts. Settings.Profiles holds the last
 * fetched data so the refresh and error states can still draw the list.
 */
using System;
using System.Threading;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;

namespace Calvanix.LANNORIA.Mobile.Droid.Widget
{
    [BroadcastReceiver(Label = "Связь. Список номеров.")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/widget_large_provider_metadata")]
    public class AppWidgetLarge : BaseWidget
    {
        private static readonly string TAG = nameof(AppWidgetLarge);
        // Counter shared by all instances; each new instance takes the next value as
        // currentClassId, which is used only as a prefix in log lines so instances can be told
        // apart.
        private static int maxCount = 0;
        private readonly int currentClassId = maxCount++;

        // The action string is the field's own name. SetList puts it on the list's click template,
        // and OnReceive matches it here.
        protected static readonly string ACTION_ON_CLICK_LIST_ITEM = nameof(ACTION_ON_CLICK_LIST_ITEM);
        // Extra keys read from the tapped row's intent. A position of -1 means the extra is
        // absent, and the tap is ignored.
        public static readonly string ITEM_POSITION = "item_position";
        public static readonly string ITEM_USERNAME = "item_username";

        protected override Type WidgetClass => typeof(AppWidgetLarge);

        protected override Java.Lang.Class JavaWidgetClass => Class;

        public override void OnReceive(Context context, Intent intent)
        {
            LogHelper.E(TAG, $"{currentClassId}OnReceive action = {intent?.Action}");
            // The base handles the broadcast first. The list-click check below then runs for every
            // action it receives.
            base.OnReceive(context, intent);

            if (intent.Action.Equals(ACTION_ON_CLICK_LIST_ITEM))
            {
                int position = intent.GetIntExtra(ITEM_POSITION, -1);
                String userName = intent.GetStringExtra(ITEM_USERNAME);
                if (position != -1)
                {
                    LogHelper.D(TAG, $"OnReceive {nameof(ACTION_ON_CLICK_LIST_ITEM)} position = {position} {nameof(userName)} = {userName}");

                    // Switches the current user to the tapped row's username. CurrentUser is
                    // cleared so the object for the previous user is not kept with the new name.
                    Settings.CurrentUsername = userName;
                    Settings.CurrentUser = null;

                    var introIntent = new Intent(context, typeof(SplashActivity));
                    introIntent.PutExtra(SplashActivity.EXTRA_RUN_APP_WITH_FLAG_CLEAR_TASK, true);
                    // NewTask is needed because a broadcast receiver's context is not an Activity.
                    introIntent.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(introIntent);

                }
            }
        }

        // Exceptions from the fetch are caught inside, because an async void method cannot pass
        // them to a caller.
        public override async void UpdateWidgets(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            LogHelper.D(TAG, $"{currentClassId}UpdateWidgets");

            foreach (int widgetId in appWidgetIds)
            {
                LogHelper.D(TAG, $"{currentClassId}{nameof(widgetId)} = {widgetId}");
            }

            // A null Authorization gives null through ?., and ?? turns that into true. So both
            // "not logged in" and "blank username" lead to the no-auth state.
            if (Settings.Authorization?.Username.IsMissing() ?? true)
            {
                foreach (int widgetId in appWidgetIds)
                {
                    UpdateWidgetNoAuthState(context, appWidgetManager, widgetId);
                }

                return;
            }

            // The refresh state is drawn before the network call, so the user sees progress and
            // any cached list while waiting.
            foreach (int widgetId in appWidgetIds)
            {
                UpdateWidgetRefreshState(context, appWidgetManager, widgetId);
            }

            try
            {
                var widgetUsersData =
                    await _accountService.GetProfilesAsync(Settings.Authorization?.Username, true, true, false, "subscriber,discounts",
                                                           CancellationToken);
                // The timestamp is stored in UTC; SetDataOnWidget converts it back to local time
                // for display.
                widgetUsersData.RefreshTimestamp = DateTime.Now.ToUniversalTime();

                // The result is cached before drawing, so later refresh or error states can reuse
                // it if the next fetch fails.
                Settings.Profiles = widgetUsersData;

                foreach (int widgetId in appWidgetIds)
                {
                    UpdateWidgetDataState(context, appWidgetManager, widgetId, widgetUsersData);
                }
            }
            catch (Exception exception) when (exception.IsUnauthorized())
            {
                LogHelper.E(TAG, "unauthorizedException");
                foreach (int widgetId in appWidgetIds)
                {
                    UpdateWidgetNoAuthState(context, appWidgetManager, widgetId);
                }
            }
            catch (Exception exception)
            {
                // Any other failure shows the error state with the exception message; cached
                // profiles stay on screen if there are any.
                LogHelper.E(TAG, $"exception: {exception.Message}");
                foreach (int widgetId in appWidgetIds)
                {
                    UpdateWidgetErrorState(context, appWidgetManager, widgetId, exception.Message);
                }
            }
        }

        private void UpdateWidgetNoAuthState(Context context, AppWidgetManager appWidgetManager, int widgetId)
        {
            LogHelper.D(TAG, $"{currentClassId}UpdateWidgetNoAuth {widgetId}");

            // UpdateAppWidget with a full RemoteViews replaces the widget's whole view, so every
            // state sets all three notice views explicitly.
            var widgetView = new RemoteViews(context.PackageName, Resource.Layout.AppWidgetLarge);

            widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_early_notify_tv, ViewStates.Gone);
            widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_tv, ViewStates.Visible);
            widgetView.SetViewVisibility(Resource.Id.adwl_auth_early_notify_tv, ViewStates.Gone);

            var authActivityIntent = new Intent(context, typeof(SplashActivity));
            authActivityIntent.AddFlags(ActivityFlags.ClearTop);
            authActivityIntent.AddFlags(ActivityFlags.SingleTop);
            // Using widgetId as the request code gives each widget its own PendingIntent, not one
            // shared entry.
            var pi = PendingIntent.GetActivity(context, widgetId, authActivityIntent, 0);
            // In this state, both the sign-in text and the title open SplashActivity.
            widgetView.SetOnClickPendingIntent(Resource.Id.add_auth_tv, pi);
            widgetView.SetOnClickPendingIntent(Resource.Id.adwl_title_tv, pi);

            appWidgetManager.UpdateAppWidget(widgetId, widgetView);
        }

        private void UpdateWidgetRefreshState(Context context, AppWidgetManager appWidgetManager, int widgetId)
        {
            LogHelper.D(TAG, $"{currentClassId}UpdateWidgetRefresh {widgetId} ");

            var widgetView = new RemoteViews(context.PackageName, Resource.Layout.AppWidgetLarge);
            widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_tv, ViewStates.Gone);
            ProfilesData widgetProfilersData = Settings.Profiles;
            // The cached profiles decide whether the refresh state shows the list or only the
            // notice that appears when no data has been loaded.
            if (widgetProfilersData.IsMissing())
            {
                widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_early_notify_tv, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.adwl_auth_early_notify_tv, ViewStates.Gone);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_early_notify_tv, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.adwl_auth_early_notify_tv, ViewStates.Visible);
                // isRefreshing true shows the progress icon, hides the timestamp row and removes
                // the refresh button's click action, so no second refresh can be tapped mid-fetch.
                SetDataOnWidget(context, widgetView, widgetId, widgetProfilersData, true);
            }

            SetOpenApp(context, appWidgetManager, widgetId, widgetView);
            appWidgetManager.UpdateAppWidget(widgetId, widgetView);
        }

        public void UpdateWidgetErrorState(Context context, AppWidgetManager appWidgetManager, int widgetId, string errorText)
        {
            LogHelper.D(TAG, $"{currentClassId}UpdateWidgetErrorState {widgetId}");

            var widgetView = new RemoteViews(context.PackageName, Resource.Layout.AppWidgetLarge);
            widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_tv, ViewStates.Gone);
            ProfilesData widgetUsersData = Settings.Profiles;
            if (widgetUsersData.IsMissing())
            {
                widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_early_notify_tv, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.adwl_auth_early_notify_tv, ViewStates.Gone);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_early_notify_tv, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.adwl_auth_early_notify_tv, ViewStates.Visible);
                // isError true colours the timestamp with rc_error, marking the shown list as
                // possibly stale.
                SetDataOnWidget(context, widgetView, widgetId, widgetUsersData, false, true, errorText);
            }

            SetOpenApp(context, appWidgetManager, widgetId, widgetView);

            appWidgetManager.UpdateAppWidget(widgetId, widgetView);

            LogHelper.D(TAG, "end");
        }

        public void UpdateWidgetDataState(Context context, AppWidgetManager appWidgetManager, int widgetId,
                                          ProfilesData widgetUsersData)
        {
            LogHelper.D(TAG, $"{currentClassId}UpdateWidgetDataState {widgetId}");

            var widgetView = new RemoteViews(context.PackageName, Resource.Layout.AppWidgetLarge);
            widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_early_notify_tv, ViewStates.Gone);
            widgetView.SetViewVisibility(Resource.Id.adwl_no_auth_tv, ViewStates.Gone);
            widgetView.SetViewVisibility(Resource.Id.adwl_auth_early_notify_tv, ViewStates.Visible);

            SetDataOnWidget(context, widgetView, widgetId, widgetUsersData, false);

            SetOpenApp(context, appWidgetManager, widgetId, widgetView);
            appWidgetManager.UpdateAppWidget(widgetId, widgetView);
            // Only the data state tells the list's factory to reload; the other states reuse
            // whatever rows the adapter already holds.
            appWidgetManager.NotifyAppWidgetViewDataChanged(widgetId, Resource.Id.adwl_list);

            LogHelper.D(TAG, "end");
        }

        private static void SetOpenApp(Context context, AppWidgetManager appWidgetManager, int widgetId,
                                       RemoteViews widgetView)
        {
            // Opens the app from the title. ClearTop and SingleTop reuse an existing
            // SplashActivity at the top of the task instead of stacking a new one.
            var appIntent = new Intent(context, typeof(SplashActivity));
            
            appIntent.AddFlags(ActivityFlags.ClearTop);
            appIntent.AddFlags(ActivityFlags.SingleTop);
            var pi = PendingIntent.GetActivity(context, widgetId, appIntent, 0);
            widgetView.SetOnClickPendingIntent(Resource.Id.adwl_title_tv, pi);
        }

        private static void SetDataOnWidget(Context context, RemoteViews widgetView, int widgetId,
                                               ProfilesData widgetProfilersData, bool isRefreshing, bool isError = false,
                                               string errorText = null)
        {
            LogHelper.D(TAG, $"SetDataOnWidget widgetProfilersData = {widgetProfilersData}");

            // ?. yields null when there are no profiles, and that null becomes an empty label
            // below. For example, a stored 09:30 UTC shows as 12:30 on a device at UTC+3, in the
            // OnlyTime format.
            string lastUpdateTime =
                widgetProfilersData?.RefreshTimestamp.ToLocalTime().ToString(DateTimeFormat.OnlyTime);
            if (lastUpdateTime == null)
            {
                lastUpdateTime = "";
            }

            widgetView.SetTextViewText(Resource.Id.adwl_timestamp_tv, lastUpdateTime);
            // GetColor comes from the base class; the default colour is rc_ok.
            widgetView.SetTextColor(Resource.Id.adwl_timestamp_tv,
                                    GetColor(isError ? Resource.Color.rc_error : Resource.Color.rc_ok));

            SetList(context, widgetId, widgetView);
            SetRefreshIcon(context, widgetView, widgetId, isRefreshing);
        }

        private static void SetList(Context context, int widgetId, RemoteViews widgetView)
        {
            var adapter = new Intent(context, typeof(WidgetLargeService));
            // Extras do not count when Android compares intents. Copying the intent's own URI into
            // its data makes each widget's adapter intent distinct, so widgets do not share one
            // list factory.
            adapter.PutExtra("appWidgetId", widgetId);
            var uri = Android.Net.Uri.Parse(adapter.ToUri(IntentUriType.Scheme));
            adapter.SetData(uri);
            widgetView.SetRemoteAdapter(Resource.Id.adwl_list, adapter);

            var widgetItemClickIntent = new Intent(context, typeof(AppWidgetLarge));
            widgetItemClickIntent.SetAction(ACTION_ON_CLICK_LIST_ITEM);

            // All widgets share request code 0 for this template. Each row adds its own position
            // and username when tapped.
            PendingIntent widgetItemClickPendingIntent = PendingIntent.GetBroadcast(context, 0,
                                                                                    widgetItemClickIntent,
                                                                                    0);
            widgetView.SetPendingIntentTemplate(Resource.Id.adwl_list, widgetItemClickPendingIntent);
        }

        private static void SetRefreshIcon(Context context, RemoteViews widgetView, int widgetID, bool isRefreshing)
        {
            if (isRefreshing)
            {
                widgetView.SetViewVisibility(Resource.Id.adwl_progress_iv, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.adwl_timestamp_ll, ViewStates.Gone);
                // Passing null clears the refresh button's click action while a fetch is running.
                widgetView.SetOnClickPendingIntent(Resource.Id.adwl_refresh_iv, null);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.adwl_progress_iv, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.adwl_timestamp_ll, ViewStates.Visible);
                var refreshIntent = new Intent(context, typeof(AppWidgetLarge));
                // ACTION_USER_REFRESH_WIDGET comes from the base class. The extra tells the
                // receiver which widget asked for the refresh.
                refreshIntent.SetAction(ACTION_USER_REFRESH_WIDGET);
                refreshIntent.PutExtra("appWidgetId", widgetID);
                // widgetID as the request code keeps each widget's refresh PendingIntent separate.
                // Without it, the extras would be replaced by the last widget drawn.
                var pi = PendingIntent.GetBroadcast(context, widgetID, refreshIntent, 0);
                widgetView.SetOnClickPendingIntent(Resource.Id.adwl_refresh_iv, pi);
            }
        }
    }
}
