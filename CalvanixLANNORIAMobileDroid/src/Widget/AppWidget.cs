/*
 * Drives a home-screen widget that shows a phone account's balance and its remaining package or
 * resource amounts, with per-widget state kept in Settings. Lifecycle callbacks and custom
 * broadcasts (an hourly alarm, a per-widget refresh tap, and an update request built by the static
 * UpdateWidgets) lead to the instance UpdateWidgets. That method draws each widget in a no-auth
 * state, or first in a refreshing state from its cached user. It then reloads the shared account
 * list once and calls UpdateWidgetData per widget to fetch its profile. SetUserData renders one
 * user into a RemoteViews, while the static Accounts list and the IsWidgetRefresh flags are shared
 * across all widgets and calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Calvanix.LANNORIA.Mobile.Droid;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using AndroidX.Fragment.App;

namespace Calvanix.LANNORIA.Mobile.Droid.Widget
{
    /// <summary>
    /// Registers the provider as a receiver for the standard widget update and delete broadcasts
    /// and for screen-on; the metadata entry points Android at the widget's provider description
    /// XML.
    /// </summary>
    [BroadcastReceiver(Exported = true, Enabled = true, Label = "Lannoria")]
    [IntentFilter(new[]
    {
        "android.appwidget.action.APPWIDGET_UPDATE",
        "android.appwidget.action.APPWIDGET_DELETED",
        Intent.ActionScreenOn
    })]
    [MetaData("android.appwidget.provider", Resource = "@xml/app_widget_info")]
    public class AppWidget : AppWidgetProvider
    {
        private static readonly string TAG = "AppWidget";

        // Key prefix for the phone number chosen for a widget; the widget id is appended, so
        // widget 42 is stored under "AppWidgetPhone42".
        public static readonly string APP_WIDGET_PHONE = "AppWidgetPhone";

        // Key prefix for the cached User a widget displays, built the same way as the phone key.
        public static readonly string APP_WIDGET_USER = "AppWidgetUser";

        // Alarm period in milliseconds: 3,600,000 ms is 60 minutes, used both as the first delay
        // and as the repeat interval.
        private static readonly int REFRESH_PERIOD = 3600000;

        // Custom actions handled in OnReceive: a tap on one widget's refresh button, the repeating
        // alarm, and the request sent by the static UpdateWidgets.
        private static readonly string ACTION_USER_REFRESH_WIDGET = "ACTION_USER_REFRESH_WIDGET";
        private static readonly string ACTION_TIMER_UPDATE_ALL_WIDGET = "ACTION_TIMER_UPDATE_ALL_WIDGET";
        private static readonly string ACTION_UPDATE_WIDGETS = "ACTION_UPDATE_WIDGETS";

        // Shared by OnEnabled and OnDisabled; the cancel only matches the alarm's PendingIntent
        // because the request code, component and action are all the same.
        private static readonly int REQUEST_CODE_TIMER_UPDATE_WIDGETS = 100;

        // Resolved once when the type is first used, then shared by every receiver instance the
        // system creates for each broadcast.
        private static readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();
        private static readonly IAuthorizationService _authorizationService = ServiceLocator.Instance.Get<IAuthorizationService>();
        // Per-widget in-flight flag read and written by UpdateWidgetData; static so it survives
        // across the separate receiver instances that handle different broadcasts.
        private static System.Collections.Generic.Dictionary<int, bool> IsWidgetRefresh = new Dictionary<int, bool>();

        private static CancellationTokenSource _cancellationTokenSource;

        // Read from Settings when the type initializes; RefreshListUsersAsync replaces it, and
        // SetUserData and UpdateWidgetData read its count and entries.
        private static List<Account> Accounts = Settings.Accounts;

        // Each read stores a new CancellationTokenSource in the field and returns its token, so
        // every service call gets a token from a fresh source.
        public static CancellationToken CancellationToken => (_cancellationTokenSource = new CancellationTokenSource()).Token;

        // Called when the first widget instance is placed; schedules the repeating
        // ACTION_TIMER_UPDATE_ALL_WIDGET broadcast back to this receiver.
        public override void OnEnabled(Context context)
        {
            base.OnEnabled(context);
            LogHelper.E(TAG, "OnEnabled");

            var intent = new Intent(context, typeof(AppWidget));
            intent.SetAction(ACTION_TIMER_UPDATE_ALL_WIDGET);
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, REQUEST_CODE_TIMER_UPDATE_WIDGETS, intent, 0);
            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            // Rtc fires by wall-clock time without waking the device; the first broadcast comes
            // one period after now, then every 60 minutes.
            alarmManager.SetRepeating(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + REFRESH_PERIOD, REFRESH_PERIOD, pendingIntent);
        }

        // Standard update broadcast for the given widget ids; all drawing is delegated to
        // UpdateWidgets.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            LogHelper.E(TAG, "OnUpdate");
            base.OnUpdate(context, appWidgetManager, appWidgetIds);

            UpdateWidgets(context, appWidgetManager, appWidgetIds);
        }

        public override void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Android.OS.Bundle newOptions)
        {
            base.OnAppWidgetOptionsChanged(context, appWidgetManager, appWidgetId, newOptions);
            LogHelper.E(TAG, "OnAppWidgetOptionsChanged");
        }

        // Writes null under both per-widget keys for each removed widget; UpdateWidgetData later
        // treats a missing phone as unset.
        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            base.OnDeleted(context, appWidgetIds);
            LogHelper.E(TAG, "OnDeleted");

            foreach (var widgetId in appWidgetIds)
            {
                Settings.SetString(APP_WIDGET_PHONE + widgetId.ToString(), null);
                Settings.SetString(APP_WIDGET_USER + widgetId.ToString(), null);
            }
        }

        // Called when the last widget instance is removed; rebuilds an equal PendingIntent so
        // AlarmManager.Cancel stops the alarm set in OnEnabled.
        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);
            LogHelper.E(TAG, "OnDisabled");

            var intent = new Intent(context, typeof(AppWidget));
            intent.SetAction(ACTION_TIMER_UPDATE_ALL_WIDGET);
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, REQUEST_CODE_TIMER_UPDATE_WIDGETS, intent, 0);
            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pendingIntent);
        }

        public override void OnRestored(Context context, int[] oldWidgetIds, int[] newWidgetIds)
        {
            base.OnRestored(context, oldWidgetIds, newWidgetIds);
            LogHelper.E(TAG, "OnRestored");
        }

        // Entry point for every broadcast; base.OnReceive runs first and dispatches the standard
        // widget actions to OnUpdate, OnDeleted, OnEnabled and the other overrides, then the
        // custom actions are matched below.
        public override void OnReceive(Context context, Intent intent)
        {
            LogHelper.E(TAG, "OnReceive action = " + intent?.Action);

            base.OnReceive(context, intent);

            // A broadcast whose action is none of the three custom ones, such as screen-on,
            // matches no branch and is handled only by base.OnReceive.
            if (intent.Action.Equals(ACTION_USER_REFRESH_WIDGET))
            {
                // 0 stands for "no id": missing extras or a missing id leave it at 0, and then no
                // widget is refreshed.
                int widgetId = 0;
                var extras = intent.Extras;
                if (extras != null)
                {
                    widgetId = extras.GetInt(AppWidgetManager.ExtraAppwidgetId, 0);
                }

				if (widgetId != 0)
				{
					var appWidgetIds = new int[] { widgetId };
					UpdateWidgets(context, AppWidgetManager.GetInstance(context), appWidgetIds);
				}
            }
            else if (intent.Action.Equals(ACTION_TIMER_UPDATE_ALL_WIDGET))
            {
                // Fired by the alarm from OnEnabled; redraws every placed widget.
                UpdateAllWidgets();
            }
            else if (intent.Action.Equals(ACTION_UPDATE_WIDGETS))
            {
                // Sent by the static UpdateWidgets; a null or empty id array falls back to
                // refreshing every placed widget.
                var appWidgetIds = intent.Extras.GetIntArray("appWidgetIds");
				if (appWidgetIds == null || appWidgetIds.Length == 0)
				{
					UpdateAllWidgets();
                }
                else
                {
                    UpdateWidgets(context, AppWidgetManager.GetInstance(context), appWidgetIds);
                }
            }

            // Looks up all ids currently placed for this provider through its Java class and
            // redraws them; captures context from OnReceive.
            void UpdateAllWidgets()
            {
                var appWidgetComponent = new ComponentName(context, Class);
                var widgetIds = AppWidgetManager.GetInstance(context).GetAppWidgetIds(appWidgetComponent);
                UpdateWidgets(context, AppWidgetManager.GetInstance(context), widgetIds);
            }
        }

        // Without a stored authorization username, each widget gets the no-auth view and nothing
        // is fetched. Otherwise each widget is first redrawn in its refreshing state from cached
        // data, the account list is reloaded once for all widgets, and then UpdateWidgetData runs
        // for each id. UpdateWidgetData is async void, so the last loop starts the profile
        // requests one after another without waiting for any of them to finish.
        public async void UpdateWidgets(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            if (Settings.Authorization == null || Settings.Authorization.Username.IsMissing())
            {
                foreach (int widgetId in appWidgetIds)
                {
					UpdateWidgetNoAuth(context, appWidgetManager, widgetId);
				}

                return;
			}

			foreach (int widgetId in appWidgetIds)
			{
				UpdateWidgetRefresh(context, appWidgetManager, widgetId);
			}

			// Awaited before the data pass so UpdateWidgetData checks each widget's stored phone
			// against the freshly loaded Accounts; a failed reload leaves the previous list in
			// place.
			await RefreshListUsersAsync(Settings.Authorization?.Username);

			foreach (int widgetId in appWidgetIds)
			{
				UpdateWidgetData(context, appWidgetManager, widgetId);
			}
		}

		// Shows only the no-auth layout and makes both the sign-in button and the whole widget
		// open SplashActivity.
		void UpdateWidgetNoAuth(Context context, AppWidgetManager appWidgetManager, int widgetId)
		{
			LogHelper.D(TAG, string.Format("UpdateWidgetNoAuth {0}", widgetId));

			RemoteViews widgetView = new RemoteViews(context.PackageName, Resource.Layout.widget_lannoria_layout);
			widgetView.SetViewVisibility(Resource.Id.widgetErrorRootLayout, ViewStates.Gone);
			widgetView.SetViewVisibility(Resource.Id.widgetNoAuthRootLayout, ViewStates.Visible);
			widgetView.SetViewVisibility(Resource.Id.widgetUserRootLayout, ViewStates.Gone);

			var intent = new Intent(context, typeof(SplashActivity));
			intent.AddFlags(ActivityFlags.ClearTop);
			intent.AddFlags(ActivityFlags.SingleTop);
			// Using the widget id as the request code gives each widget its own PendingIntent;
			// with flags 0 an existing matching one is reused.
			PendingIntent pendingIntent = PendingIntent.GetActivity(context, widgetId, intent, 0);

			widgetView.SetOnClickPendingIntent(Resource.Id.widgetAuthButton, pendingIntent);

			widgetView.SetOnClickPendingIntent(Resource.Id.widgetRootLayout, pendingIntent);

			appWidgetManager.UpdateAppWidget(widgetId, widgetView);
		}

		// Interim view drawn before any network work. A widget with no stored phone shows the
		// error layout; otherwise its cached User is drawn with the spinner on and the refresh tap
		// disabled. The cached user may be null, which SetUserData handles by hiding the detail
		// sections.
		void UpdateWidgetRefresh(Context context, AppWidgetManager appWidgetManager, int widgetId)
		{
			LogHelper.D(TAG, string.Format("UpdateWidgetRefresh {0} ", widgetId));

			RemoteViews widgetView = new RemoteViews(context.PackageName, Resource.Layout.widget_lannoria_layout);
			widgetView.SetViewVisibility(Resource.Id.widgetNoAuthRootLayout, ViewStates.Gone);

			var widgetUsername = Settings.GetString(APP_WIDGET_PHONE + widgetId.ToString());
			if (widgetUsername.IsMissing())
			{
				widgetView.SetViewVisibility(Resource.Id.widgetErrorRootLayout, ViewStates.Visible);
				widgetView.SetViewVisibility(Resource.Id.widgetUserRootLayout, ViewStates.Gone);
			}
			else
			{
				widgetView.SetViewVisibility(Resource.Id.widgetErrorRootLayout, ViewStates.Gone);
				widgetView.SetViewVisibility(Resource.Id.widgetUserRootLayout, ViewStates.Visible);

				LogHelper.D(TAG, "UpdateWidgetRefresh widgetUsername = " + widgetUsername);
				var widgetUser = Settings.GetWidgetUser(APP_WIDGET_USER + widgetId.ToString());
				SetUserData(context, widgetView, widgetId, widgetUsername, widgetUser, isRefreshing: true);
			}

			SetOpenApp(context, appWidgetManager, widgetId, widgetView);

			appWidgetManager.UpdateAppWidget(widgetId, widgetView);
		}

		// Makes a tap anywhere on the widget open SplashActivity; ClearTop with SingleTop reuses
		// an existing instance at the top of the task instead of stacking a new one.
		static void SetOpenApp(Context context, AppWidgetManager appWidgetManager, int widgetId, RemoteViews widgetView)
		{
			var intent = new Intent(context, typeof(SplashActivity));
			intent.AddFlags(ActivityFlags.ClearTop);
			intent.AddFlags(ActivityFlags.SingleTop);
			PendingIntent pendingIntent = PendingIntent.GetActivity(context, widgetId, intent, 0);

			widgetView.SetOnClickPendingIntent(Resource.Id.widgetRootLayout, pendingIntent);
		}

		// While refreshing, shows the progress view, hides the refresh icon and removes its click,
		// so a tap cannot start another refresh. Otherwise the refresh area sends
		// ACTION_USER_REFRESH_WIDGET with this widget's id back to the receiver.
		static void SetRefreshIcon(Context context, RemoteViews widgetView, int widgetID, bool isRefreshing)
		{
			if (isRefreshing == true)
			{
				widgetView.SetViewVisibility(Resource.Id.ivProgress, ViewStates.Visible);
				widgetView.SetViewVisibility(Resource.Id.refresh, ViewStates.Gone);
				widgetView.SetOnClickPendingIntent(Resource.Id.refreshLayout, null);
			}
			else
			{
				widgetView.SetViewVisibility(Resource.Id.ivProgress, ViewStates.Gone);
				widgetView.SetViewVisibility(Resource.Id.refresh, ViewStates.Visible);

				var intent = new Intent(context, typeof(AppWidget));
				intent.SetAction(ACTION_USER_REFRESH_WIDGET);
				intent.PutExtra(AppWidgetManager.ExtraAppwidgetId, widgetID);

				// The widget id is the request code because PendingIntent matching ignores extras:
				// with one shared code and flags 0, every widget would get the first PendingIntent
				// and that widget's id.
				PendingIntent refreshIntent = PendingIntent.GetBroadcast(context, widgetID, intent, 0);
				widgetView.SetOnClickPendingIntent(Resource.Id.refreshLayout, refreshIntent);
			}
		}

		// Resolves a colour resource through the application context into an Android Color for
		// SetTextColor.
		static Android.Graphics.Color GetColor(int id)
		{
			return new Android.Graphics.Color(ContextCompat.GetColor(Android.App.Application.Context, id));
		}

		// Fills a RemoteViews with one user's number, balance, last-update time and up to five
		// resource slots, then sets the refresh control. A null widgetUser shows fixed no-data
		// text and hides the detail and balance sections. isError only turns the timestamp red;
		// isRefreshing disables the account-picker and refresh taps.
		static void SetUserData(
			Context context,
			RemoteViews widgetView,
			int widgetId,
			string userName,
			User widgetUser,
			bool isRefreshing,
			bool isError = false
			)
		{
			// Fills one slot from a resource balance. A null entry, which Find returns when
			// nothing matches, keeps the slot visible with a fixed placeholder text in place of
			// value and unit.
			void BindResourceBalance(
				Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared.Content<Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService.ResourceBalance> resourceBalance,
				int layoutId,
				int viewIconId,
				int viewValueId,
				int viewUnitId,
				int viewValueDefaultId)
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

				double value = 0;

				// Options == 1 selects the primary-coloured icon. Values use "N0" with the
				// invariant culture, so 12345 becomes "12,345".
				switch (resourceBalance.Metadata.UnitType)
				{
					case UnitType.Money:
						widgetView.SetImageViewResource(viewIconId, resourceBalance.Options == 1 ? Resource.Drawable.r_money_primary : Resource.Drawable.r_money_black);
						widgetView.SetTextViewText(viewValueId, resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture) ?? "");
						widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitMoney));
						break;
					case UnitType.Sms:
						widgetView.SetImageViewResource(viewIconId, resourceBalance.Options == 1 ? Resource.Drawable.r_sms_primary : Resource.Drawable.r_sms_primary);
						widgetView.SetTextViewText(viewValueId, resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture) ?? "");
						widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitSms));
						break;
					case UnitType.Traffic:
						widgetView.SetImageViewResource(viewIconId, resourceBalance.Options == 1 ? Resource.Drawable.r_internet_primary : Resource.Drawable.r_internet_black);
						// Amounts of 1024 or more are divided by 1024 and shown with the Gb unit:
						// 1536 gives 1.5, shown as "1.5" with N1, and 2048 gives 2, shown as "2"
						// with N0. -1 shows the unlimited text; any other value is shown as is
						// with the Mb unit.
						if (resourceBalance.Metadata.Value >= 1024)
						{
							value = resourceBalance.Metadata.Value / 1024d;
							widgetView.SetTextViewText(viewValueId, value.ToString(value == (int)value ? "N0" : "N1", CultureInfo.InvariantCulture) ?? "");
							widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitGb));
						}
						else if (resourceBalance.Metadata.Value == -1)
						{
							widgetView.SetViewVisibility(viewValueId, ViewStates.Gone);
							widgetView.SetViewVisibility(viewUnitId, ViewStates.Gone);
							widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
							widgetView.SetTextViewText(viewValueDefaultId, context.Resources.GetString(Resource.String.accountBalanceUnlimited));
						}
						else
						{
							value = resourceBalance.Metadata.Value;
							widgetView.SetTextViewText(viewValueId, value.ToString(value == (int)value ? "N0" : "N1", CultureInfo.InvariantCulture) + " ");
							widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitMb));
						}
						break;
				}
			}

			// Same slot layout as BindResourceBalance, fed from a prepaid package's Type and
			// RemainingValue; here the icons do not depend on Options.
			void BindDiscount(
				Calvanix.LANNORIA.Mobile.Models.Package package,
				int layoutId,
				int viewIconId,
				int viewValueId,
				int viewUnitId,
				int viewValueDefaultId)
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

				double value = 0;

				switch (package.Type)
				{
					// Voice and its base variant share the money icon and the money unit string.
					case PackageType.Voice:
					case PackageType.Voice_Base:
						widgetView.SetImageViewResource(viewIconId, Resource.Drawable.r_money_primary);
						widgetView.SetTextViewText(viewValueId, package.RemainingValue.ToString("N0", CultureInfo.InvariantCulture) ?? "");
						widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitMoney));
						break;
					case PackageType.SMS:
						widgetView.SetImageViewResource(viewIconId, Resource.Drawable.r_sms_primary);
						widgetView.SetTextViewText(viewValueId, package.RemainingValue.ToString("N0", CultureInfo.InvariantCulture) ?? "");
						widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitSms));
						break;
					case PackageType.Data:
					case PackageType.Data_Base:
						widgetView.SetImageViewResource(viewIconId, Resource.Drawable.r_internet_primary);
						// IsUnlimited is only checked when RemainingValue is below 1024; otherwise
						// the same 1024 split applies, so 3072 shows "3" with Gb and a limited 700
						// shows "700 " with Mb.
						if (package.RemainingValue >= 1024)
						{
							value = package.RemainingValue / 1024d;
							widgetView.SetTextViewText(viewValueId, value.ToString(value == (int)value ? "N0" : "N1", CultureInfo.InvariantCulture) ?? "");
							widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitGb));
						}
						else if (package.IsUnlimited)
						{
							widgetView.SetViewVisibility(viewValueId, ViewStates.Gone);
							widgetView.SetViewVisibility(viewUnitId, ViewStates.Gone);
							widgetView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
							widgetView.SetTextViewText(viewValueDefaultId, context.Resources.GetString(Resource.String.accountBalanceUnlimited));

						}
						else
						{
							value = package.RemainingValue;
							widgetView.SetTextViewText(viewValueId, value.ToString(value == (int)value ? "N0" : "N1", CultureInfo.InvariantCulture) + " ");
							widgetView.SetTextViewText(viewUnitId, context.Resources.GetString(Resource.String.accountBalanceUnitMb));
						}
						break;
				}
			}

			LogHelper.D(TAG, "SetUserData widgetUser = " + widgetUser?.ToString());

			// Formats the widget's phone number in international form through the project's string
			// extension.
			widgetView.SetTextViewText(Resource.Id.widgetUserNumber, userName.ToString(StringFormat.PhoneNumberInternational));

			// The account-name row opens WidgetConfigActivity for this widget only when the data
			// is final and there is more than one account; otherwise its click is removed.
			if (isRefreshing == false && Accounts.Count > 1)
			{
				var intent = new Intent(context, typeof(WidgetConfigActivity));

				intent.SetAction(AppWidgetManager.ActionAppwidgetConfigure);
				intent.PutExtra(AppWidgetManager.ExtraAppwidgetId, widgetId);

				intent.AddFlags(ActivityFlags.NewTask);
				intent.AddFlags(ActivityFlags.ClearTop);
				intent.AddFlags(ActivityFlags.SingleTop);
				intent.PutExtra("EXTRA_VALUE_ACTIVITY_HOST", nameof(AppWidget));

				PendingIntent configPendingIntent = PendingIntent.GetActivity(context, widgetId, intent, 0);

				widgetView.SetOnClickPendingIntent(Resource.Id.widgetUserNameLayout, configPendingIntent);
			}
            else
            {
				widgetView.SetOnClickPendingIntent(Resource.Id.widgetUserNameLayout, null);
			}

            // A single account hides the name row, shows the delimiter and sets 10 dp top padding
            // on the refresh area; ApplyDimension turns dp into pixels, so at density 2.0 that is
            // 20 px. Zero or several accounts take the else branch, with the row shown and 1 dp
            // padding.
            if (Accounts.Count == 1)
			{
				widgetView.SetViewVisibility(Resource.Id.widgetUserNameLayout, ViewStates.Gone);
				int margin = 10;
				var marginValue = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, margin, context.Resources.DisplayMetrics);
				widgetView.SetViewPadding(Resource.Id.refreshLayout, 0, marginValue, 0, 0);
				widgetView.SetViewVisibility(Resource.Id.widgetDelimiter, ViewStates.Visible);
			}
			else
			{
				widgetView.SetViewVisibility(Resource.Id.widgetUserNameLayout, ViewStates.Visible);
				int margin = 1;
				var marginValue = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, margin, context.Resources.DisplayMetrics);
				widgetView.SetViewPadding(Resource.Id.refreshLayout, 0, marginValue, 0, 0);
				widgetView.SetViewVisibility(Resource.Id.widgetDelimiter, ViewStates.Gone);
			}


			// Balance uses "N2", so 150.5 shows "150.50"; a null user gets a fixed no-data text
			// and the currency label is hidden.
			widgetView.SetTextViewText(Resource.Id.widgetUserBalance, widgetUser?.Balance.ToString("N2", CultureInfo.InvariantCulture) ?? "Нет данных");
			widgetView.SetViewVisibility(Resource.Id.currencyTextView, widgetUser.IsPresent() ? ViewStates.Visible : ViewStates.Gone);
			// RefreshTimestamp is converted to local time; the red colour marks data shown after a
			// failed fetch.
			widgetView.SetTextViewText(Resource.Id.lastUpdateDateTextView, widgetUser?.RefreshTimestamp.ToLocalTime().ToString(DateTimeFormat.Widget) ?? "");
			widgetView.SetTextColor(Resource.Id.lastUpdateDateTextView, GetColor(isError ? Resource.Color.n_red : Resource.Color.x_primaryDark));

			// Runs after the account-count branch, so for a null user it overrides the delimiter
			// visibility set there.
			if (widgetUser == null)
			{
				widgetView.SetViewVisibility(Resource.Id.widgetDelimiter, ViewStates.Gone);
				widgetView.SetViewVisibility(Resource.Id.detailLayout, ViewStates.Gone);
				widgetView.SetViewVisibility(Resource.Id.widgetDelimiterBalance, ViewStates.Gone);
				widgetView.SetViewVisibility(Resource.Id.balanceLayout, ViewStates.Gone);
			}
			else
			{
				widgetView.SetViewVisibility(Resource.Id.detailLayout, ViewStates.Visible);

				var widgetPackages = widgetUser?.PrepaidPackages;
				// Prepaid packages take priority: when the list has entries, the three main slots
				// show voice, data and SMS packages with Options 1; otherwise they show money,
				// traffic and SMS resource balances with Options 1.
				if (widgetPackages.IsPresent() && widgetPackages.Count > 0)
				{
					BindDiscount(widgetPackages.Find(x => (x.Type == PackageType.Voice || x.Type == PackageType.Voice_Base) && x.Options == 1), Resource.Id.widgetListDiscount1Layout, Resource.Id.widgetListDiscountIcon1, Resource.Id.widgetListDiscountValue1, Resource.Id.widgetListDiscountUnit1, Resource.Id.widgetListDiscountValueDefault1);
					BindDiscount(widgetPackages.Find(x => (x.Type == PackageType.Data || x.Type == PackageType.Data_Base) && x.Options == 1), Resource.Id.widgetListDiscount2Layout, Resource.Id.widgetListDiscountIcon2, Resource.Id.widgetListDiscountValue2, Resource.Id.widgetListDiscountUnit2, Resource.Id.widgetListDiscountValueDefault2);
					BindDiscount(widgetPackages.Find(x => x.Type == PackageType.SMS && x.Options == 1), Resource.Id.widgetListDiscount3Layout, Resource.Id.widgetListDiscountIcon3, Resource.Id.widgetListDiscountValue3, Resource.Id.widgetListDiscountUnit3, Resource.Id.widgetListDiscountValueDefault3);
				}
				else
				{
					BindResourceBalance(widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Money && x.Options == 1), Resource.Id.widgetListDiscount1Layout, Resource.Id.widgetListDiscountIcon1, Resource.Id.widgetListDiscountValue1, Resource.Id.widgetListDiscountUnit1, Resource.Id.widgetListDiscountValueDefault1);
					BindResourceBalance(widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Traffic && x.Options == 1), Resource.Id.widgetListDiscount2Layout, Resource.Id.widgetListDiscountIcon2, Resource.Id.widgetListDiscountValue2, Resource.Id.widgetListDiscountUnit2, Resource.Id.widgetListDiscountValueDefault2);
					BindResourceBalance(widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Sms && x.Options == 1), Resource.Id.widgetListDiscount3Layout, Resource.Id.widgetListDiscountIcon3, Resource.Id.widgetListDiscountValue3, Resource.Id.widgetListDiscountUnit3, Resource.Id.widgetListDiscountValueDefault3);
				}

				// The second row uses money and traffic balances with Options 2. With both present
				// each gets a slot; with one present it goes in the first slot and the second is
				// made Invisible so it keeps its space; with neither, the row and its delimiter
				// are hidden.
				var itemInternet = widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Money && x.Options == 2);
				var itemNationalRoaming = widgetUser?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Traffic && x.Options == 2);

				if ((itemInternet.IsPresent() && itemNationalRoaming.IsPresent()))
				{
					widgetView.SetViewVisibility(Resource.Id.widgetDelimiterBalance, ViewStates.Visible);
					widgetView.SetViewVisibility(Resource.Id.balanceLayout, ViewStates.Visible);
					BindResourceBalance(itemInternet, Resource.Id.widgetBalanceLayout1, Resource.Id.widgetBalanceIcon1, Resource.Id.widgetBalanceValue1, Resource.Id.widgetBalanceUnit1, Resource.Id.widgetBalanceValueDefault1);
					BindResourceBalance(itemNationalRoaming, Resource.Id.widgetBalanceLayout2, Resource.Id.widgetBalanceIcon2, Resource.Id.widgetBalanceValue2, Resource.Id.widgetBalanceUnit2, Resource.Id.widgetBalanceValueDefault2);
				}
				else if (itemInternet.IsPresent() && itemNationalRoaming.IsMissing())
				{
					widgetView.SetViewVisibility(Resource.Id.widgetDelimiterBalance, ViewStates.Visible);
					widgetView.SetViewVisibility(Resource.Id.balanceLayout, ViewStates.Visible);
					BindResourceBalance(itemInternet, Resource.Id.widgetBalanceLayout1, Resource.Id.widgetBalanceIcon1, Resource.Id.widgetBalanceValue1, Resource.Id.widgetBalanceUnit1, Resource.Id.widgetBalanceValueDefault1);
					widgetView.SetViewVisibility(Resource.Id.widgetBalanceLayout2, ViewStates.Invisible);
				}
				else if (itemInternet.IsMissing() && itemNationalRoaming.IsPresent())
				{
					widgetView.SetViewVisibility(Resource.Id.widgetDelimiterBalance, ViewStates.Visible);
					widgetView.SetViewVisibility(Resource.Id.balanceLayout, ViewStates.Visible);
					BindResourceBalance(itemNationalRoaming, Resource.Id.widgetBalanceLayout1, Resource.Id.widgetBalanceIcon1, Resource.Id.widgetBalanceValue1, Resource.Id.widgetBalanceUnit1, Resource.Id.widgetBalanceValueDefault1);
					widgetView.SetViewVisibility(Resource.Id.widgetBalanceLayout2, ViewStates.Invisible);
				}
				else
				{
					widgetView.SetViewVisibility(Resource.Id.widgetDelimiterBalance, ViewStates.Gone);
					widgetView.SetViewVisibility(Resource.Id.balanceLayout, ViewStates.Gone);
				}
			}

			// Set last so the refresh control follows isRefreshing whichever sections were shown.
			SetRefreshIcon(context, widgetView, widgetId, isRefreshing);
		}

		// Fetches and draws one widget's profile. An in-flight flag blocks overlapping fetches for
		// the same widget and is cleared in finally on every path. The stored phone falls back to
		// the logged-in username when it is unset or no longer in Accounts, and the cached user is
		// cleared at the same time.
		public async void UpdateWidgetData(Context context, AppWidgetManager appWidgetManager, int widgetId)
		{
			LogHelper.D(TAG, string.Format("UpdateWidgetData {0}", widgetId));

			Boolean isRefresh;
			if (IsWidgetRefresh.TryGetValue(widgetId, out isRefresh) && isRefresh)
			{
				LogHelper.D(TAG, "UpdateWidgetData already refresh");
				return;
			}
			// Set before the first await, so a second call for this widget arriving while the
			// fetch is pending sees true and returns.
			IsWidgetRefresh[widgetId] = true;

			RemoteViews widgetView = new RemoteViews(context.PackageName, Resource.Layout.widget_lannoria_layout);
			widgetView.SetViewVisibility(Resource.Id.widgetErrorRootLayout, ViewStates.Gone);
			widgetView.SetViewVisibility(Resource.Id.widgetNoAuthRootLayout, ViewStates.Gone);
			widgetView.SetViewVisibility(Resource.Id.widgetUserRootLayout, ViewStates.Visible);

			var widgetUsername = Settings.GetString(APP_WIDGET_PHONE + widgetId.ToString());
			LogHelper.D(TAG, $"widgetUsername = {widgetUsername} Accounts.count = {Accounts.Count}");

			// Compares the stored phone with each account's PhoneAdditional; a number dropped from
			// the refreshed list resets the widget to the authorized user.
			if (widgetUsername.IsMissing() || Accounts.Find(x => x.PhoneAdditional == widgetUsername).IsMissing())
			{
				widgetUsername = Settings.Authorization?.Username;
				Settings.SetString(APP_WIDGET_PHONE + widgetId.ToString(), widgetUsername);
				Settings.SetWidgetUser(APP_WIDGET_USER + widgetId.ToString(), null);
			}

			LogHelper.D(TAG, "auth widgetUsername=" + widgetUsername);

			try
			{
				var widgetUser = User.CreateFrom((await _accountService.GetProfileAsync(widgetUsername, true, true, false, "subscriber,discounts,conversions,criteria", CancellationToken)).Metadata.SubscriberInfo);
				Settings.SetWidgetUser(APP_WIDGET_USER + widgetId.ToString(), widgetUser);
				// The new profile is cached under the widget's user key before drawing, so the
				// next refreshing pass and the error fallback show it.
				SetUserData(context, widgetView, widgetId, widgetUsername, widgetUser, isRefreshing: false);
			}
			catch (Exception ex) when (ex.IsUnauthorized())
			{
				LogHelper.E(TAG, "unauthorizedException");
				UpdateWidgetNoAuth(context, appWidgetManager, widgetId);
				return;
			}
			catch (Exception ex)
			{
				LogHelper.E(TAG, "exception: " + ex.Message);
				SetUserData(context, widgetView, widgetId, widgetUsername, Settings.GetWidgetUser(APP_WIDGET_USER + widgetId.ToString()), isRefreshing: false, isError: true);
			}
			finally
			{
				IsWidgetRefresh[widgetId] = false;
			}

			SetOpenApp(context, appWidgetManager, widgetId, widgetView);

			appWidgetManager.UpdateAppWidget(widgetId, widgetView);

			LogHelper.D(TAG, "end");
		}

		// Reloads the account list for the given username and stores it in both the static
		// Accounts and Settings; any exception is only logged, so the earlier list stays in use.
		static async Task RefreshListUsersAsync(string username)
		{
			LogHelper.D(TAG, "RefreshListUsersAsync");
			try
			{
				Accounts = AccountBundle.CreateFullAccountList(await _authorizationService.GetListBundle(username, CancellationToken));
				Settings.Accounts = Accounts;
			}
			catch (Exception ex)
			{
				LogHelper.D(TAG, "RefreshListUsersAsync exception: " + ex.Message);
			}

		}

		// Static entry point for other app code. It sends ACTION_UPDATE_WIDGETS to this receiver
		// with the given ids, or with every placed widget id when none are given, and OnReceive
		// then calls the instance UpdateWidgets.
		public static void UpdateWidgets(Context context, int[] widgetListIds = null)
		{
			var intent = new Intent(context, typeof(AppWidget));
			intent.SetAction(ACTION_UPDATE_WIDGETS);

			AppWidgetManager manager = AppWidgetManager.GetInstance(context);

			int[] ids = widgetListIds ?? manager.GetAppWidgetIds(new ComponentName(context, Java.Lang.Class.FromType(typeof(AppWidget))));
			intent.PutExtra("appWidgetIds", ids);

			context.SendBroadcast(intent);
		}
	}
}
