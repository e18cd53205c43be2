/*
 * Sends app start, app close and error events to Yandex AppMetrica, activating the SDK when the
 * service is constructed with the Android application. Start and close events carry the stored
 * authorization's username as a parameter when there is one. Errors are also written to the local
 * log with their stack trace.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using YandexMetricaAndroid;
using YandexMetricaPCL;
using Application = Android.App.Application;

namespace Calvanix.LANNORIA.Mobile.Services
{
    using Settings = Calvanix.LANNORIA.Mobile.Helpers.Settings;

    public class MetricService
    {
        private static readonly string TAG = nameof(MetricService);

        private static readonly string METRIC_EVENT_OPEN_APP = "Запуск";
        private static readonly string METRIC_EVENT_CLOSE_APP = "Закрытие";
        private static readonly string METRIC_EVENT_ERROR_APP = "Ошибка";
        private static readonly string METRIC_PARAM_USERNAME = "Телефон";

        public MetricService(Application app)
        {
            InitYandexMetric(app);
        }

        private void InitYandexMetric(Application app)
        {
            // Crash reporting is on and SDK logging is off; the key comes from the build settings.
            YandexMetricaConfig config = new YandexMetricaConfig(AppBuildSettings.YandexAppMetricKey) { CrashReporting = true, Logs = false };
            YandexMetricaImplementation.Activate(app, config, app);
        }

        private void RegisterEvent(string eventName, System.Collections.IDictionary parameters)
        {
            YandexMetrica.Implementation.ReportEvent(eventName, parameters);
        }

        private Dictionary<string, string> GetParametersForEvent()
        {
            var parameters = new Dictionary<string, string>();
            // Returns an empty dictionary when there is no authorization or it has no username, so
            // events are still sent, just without the parameter.
            if(Settings.Authorization.IsPresent() && Settings.Authorization.Username.IsPresent())
            {
                parameters.Add(METRIC_PARAM_USERNAME, Settings.Authorization.Username);
            }
            return parameters;
        }

        public void RegisterAppStart()
        {
            RegisterEvent(METRIC_EVENT_OPEN_APP, GetParametersForEvent());
        }

        public void RegisterAppClose()
        {
            RegisterEvent(METRIC_EVENT_CLOSE_APP, GetParametersForEvent());
        }

        public void RegisterError(string Message, Exception e)
        {
            // A null message falls back to the generic error event name.
            YandexMetrica.Implementation.ReportError(Message ?? METRIC_EVENT_ERROR_APP, e);
            LogHelper.E(TAG, $"RegisterError: Message: {Message} Error: {e.StackTrace}");
        }
    }
}
