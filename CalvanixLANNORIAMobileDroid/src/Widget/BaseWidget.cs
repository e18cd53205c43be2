/*
 * Base for the app's home-screen widget providers. While at least one widget of the subclass is
 * placed, it keeps an hourly broadcast scheduled. It turns incoming broadcasts into calls to the
 * subclass's UpdateWidgets. OnEnabled and OnDisabled build the same alarm intent and request code,
 * so the alarm that gets cancelled is the one that was scheduled. OnReceive first lets the
 * framework dispatch its own actions, then resolves one widget id, an id array or every placed id
 * for the custom actions.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Graphics;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Lang;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Services;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Extensions;
using System.Threading;

using Android.Content;

namespace Calvanix.LANNORIA.Mobile.Droid.Widget
{
    public abstract class BaseWidget : AppWidgetProvider
    {
        static readonly string TAG = "BaseWidget";

        protected static readonly int REFRESH_PERIOD = 3_600_000; // 1 hour
        protected static readonly string ACTION_USER_REFRESH_WIDGET = "ACTION_USER_REFRESH_WIDGET";
        protected static readonly string ACTION_TIMER_UPDATE_ALL_WIDGET = "ACTION_TIMER_UPDATE_ALL_WIDGET";
        protected static readonly string ACTION_UPDATE_WIDGETS = "ACTION_UPDATE_WIDGETS";

        /// <summary>
        /// OnEnabled and OnDisabled both use this code, because the alarm can only be cancelled
        /// through a PendingIntent rebuilt with the same code and an equal intent.
        /// </summary>
        protected static readonly int REQUEST_CODE_TIMER_UPDATE_WIDGETS = 100;

        protected readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>(); 

        /// <summary>
        /// Holds only the source created by the latest read of CancellationToken.
        /// </summary>
        static CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Subclasses return their own class here: WidgetClass addresses broadcasts to this
        /// receiver, and JavaWidgetClass finds the placed ids in UpdateAllWidgets.
        /// </summary>
        protected abstract System.Type WidgetClass { get; }
        protected abstract Java.Lang.Class JavaWidgetClass { get; }
        /// <summary>
        /// Every read creates a new source and replaces the stored one, so each caller gets a
        /// fresh, uncancelled token.
        /// </summary>
        public static CancellationToken CancellationToken => (_cancellationTokenSource = new CancellationTokenSource()).Token;

        public override void OnEnabled(Context context)
        {
            base.OnEnabled(context);

            LogHelper.D(TAG, "OnEnabled");

            Intent intent = new Intent(context, WidgetClass);
            intent.SetAction(ACTION_TIMER_UPDATE_ALL_WIDGET);

            PendingIntent pending = PendingIntent.GetBroadcast(context, REQUEST_CODE_TIMER_UPDATE_WIDGETS, intent, 0);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);

            // The alarm first fires one period from now, then every REFRESH_PERIOD ms. Rtc follows
            // wall-clock time and does not wake a sleeping device.
            alarm.SetRepeating(AlarmType.Rtc, JavaSystem.CurrentTimeMillis() + REFRESH_PERIOD, REFRESH_PERIOD, pending);

            LogHelper.D(TAG, "OnEnabled end");
        }

        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);

            Intent intent = new Intent(context, WidgetClass);
            intent.SetAction(ACTION_TIMER_UPDATE_ALL_WIDGET);

            PendingIntent pending = PendingIntent.GetBroadcast(context, REQUEST_CODE_TIMER_UPDATE_WIDGETS, intent, 0);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarm.Cancel(pending);
        }

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            LogHelper.E(TAG, "OnUpdate");

            base.OnUpdate(context, appWidgetManager, appWidgetIds);

            UpdateWidgets(context, appWidgetManager, appWidgetIds);
        }

        /// <summary>
        /// Receives one id for a user refresh, an explicit array, or every placed id from
        /// UpdateAllWidgets.
        /// </summary>
        public abstract void UpdateWidgets(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds);

        protected static PendingIntent GetPendingIntentRefresh(Context context, int widgetID, System.Type widgetClass)
        {
            Intent intent = new Intent(context, widgetClass);
            intent.SetAction(ACTION_USER_REFRESH_WIDGET);
            intent.PutExtra("appWidgetId", widgetID);
            
            // The widget id is the request code because Android ignores extras when matching
            // PendingIntents. With one shared code, every widget's refresh would carry the first
            // appWidgetId.
            return PendingIntent.GetBroadcast(context, widgetID, intent, 0);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            LogHelper.E(TAG, "OnReceive action = " + intent?.Action);

            // AppWidgetProvider dispatches standard actions such as update and enabled to the
            // overrides above before the custom actions are checked.
            base.OnReceive(context, intent);

            if (intent.Action.Equals(ACTION_USER_REFRESH_WIDGET))
            {
                // 0 means no id: a missing extra yields the default 0, and the broadcast is then
                // ignored.
                int widgetId = 0;

                var extra = intent.Extras;
                if (extra != null)
                {
                    widgetId = extra.GetInt("appWidgetId", 0);
                }

                if (widgetId != 0)
                    UpdateWidgets(context, AppWidgetManager.GetInstance(context), new int[] { widgetId });
            }
            else if (intent.Action.Equals(ACTION_TIMER_UPDATE_ALL_WIDGET))
            {
                UpdateAllWidgets(context);
                return;
            }

            else if (intent.Action.Equals(ACTION_UPDATE_WIDGETS))
            {
                // A null or empty array falls back to refreshing every placed widget.
                int[] ids = intent.Extras.GetIntArray("appWidgetIds");

                if (ids is null || ids.Length == 0)
                    UpdateAllWidgets(context);
                else
                    UpdateWidgets(context, AppWidgetManager.GetInstance(context), ids);
            }
        }

        public void UpdateAllWidgets(Context context)
        {
            ComponentName name = new ComponentName(context, JavaWidgetClass);
            int[] ids = AppWidgetManager.GetInstance(context).GetAppWidgetIds(name);
            UpdateWidgets(context, AppWidgetManager.GetInstance(context), ids);
        }


        protected static PendingIntent GetPendingIntentOpenApp(Context context, int widgetId)
        {
            Intent intent = new Intent(context, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);

            // ClearTop with SingleTop brings an existing SplashActivity forward instead of
            // stacking a new one. The widget id as request code keeps one PendingIntent per
            // widget.
            return PendingIntent.GetActivity(context, widgetId, intent, 0);
        }

        /// <summary>
        /// Resolves the colour resource through the application context, so no widget Context is
        /// needed.
        /// </summary>
        protected static Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(ContextCompat.GetColor(Android.App.Application.Context, id));
    }
}
