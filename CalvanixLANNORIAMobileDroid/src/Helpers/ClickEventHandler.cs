/*
 * Filters button clicks: a click arriving less than 500 ms after the last accepted one is dropped.
 * An accepted click then goes through an optional connectivity check and optional keyboard hiding
 * before its handler runs. Run and RunAsync share one timestamp, so a click accepted by either
 * blocks both for the same window.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Plugin.Connectivity;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    /// <summary>
    /// Эти методы нужны, чтобы предотвратить быстрое множественное нажатие на кнопку.
    /// </summary>
    public static class ClickEventHandler
    {
        /// <summary>
        /// Milliseconds since boot from SystemClock.ElapsedRealtime, updated only when a click
        /// passes the time check.
        /// </summary>
        private static long _lastClickTime;

        public static void Run(
            Action handler,
            bool activeConnectionRequired = false,
            bool hideSoftInput = false,
            bool doubleClickProtection = true)
        {
            // E.g. with the last accepted click at 10000 ms, a click at 10300 is dropped (300 <
            // 500) and one at 10600 passes.
            if (doubleClickProtection && SystemClock.ElapsedRealtime() - _lastClickTime < 500)
            {
                return;
            }

            // Set before the connectivity check, so a click refused for being offline still starts
            // a new 500 ms window.
            _lastClickTime = SystemClock.ElapsedRealtime();

            if (activeConnectionRequired && !CrossConnectivity.Current.IsConnected)
            {
                new SnackbarBuilder().SetText(Resource.String.no_internet_connection).Show();
                return;
            }

            if (hideSoftInput)
            {
                AndroidUtilities.HideSoftInput();
            }

            handler?.Invoke();
        }

        public static async Task RunAsync(
            Func<Task> handler,
            bool activeConnectionRequired = false,
            bool hideSoftInput = false)
        {
            // Unlike Run, this time check cannot be switched off.
            if (SystemClock.ElapsedRealtime() - _lastClickTime < 500)
            {
                return;
            }

            _lastClickTime = SystemClock.ElapsedRealtime();

            if (activeConnectionRequired && !CrossConnectivity.Current.IsConnected)
            {
                new SnackbarBuilder().SetText(Resource.String.no_internet_connection).Show();
                return;
            }

            if (hideSoftInput)
            {
                AndroidUtilities.HideSoftInput();
            }

            await (handler?.Invoke() ?? Task.CompletedTask);
        }
    }
}
