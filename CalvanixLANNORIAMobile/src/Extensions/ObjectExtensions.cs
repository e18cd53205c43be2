/*
 * Cancels a CancellationTokenSource without letting failures escape, and offers plain null checks
 * for any object. Errors raised during cancellation are written to the Android log rather than
 * rethrown.
 */
using System;
using System.Threading;
using Android.Util;

namespace Calvanix.LANNORIA.Mobile.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Cancels any operation associated with the provided CancellationTokenSource
        /// Any exception raised by includeded TokenRegistrations callbacks are captured
        /// and ignored. 
        /// </summary>
        public static void CancelSafely(this CancellationTokenSource @this)
        {
            try
            {
                // A null source is ignored. Callbacks registered on the token run inside Cancel,
                // so their failures surface here, typically wrapped in an AggregateException.
                @this?.Cancel();
            }
            catch (AggregateException ex)
            {
                // Only the first flattened inner exception is logged; the rest are dropped.
                var firstException = ex.FirstOrDefault();
                if (firstException != null)
                {
                    Log.Error("CalrivikMobile", $"ObjectExtensions.CancelSafely(this CancellationTokenSource @this)   {firstException.GetType()}: {firstException.Message}");
                }
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Log.Error("CalrivikMobile", $"ObjectExtensions.CancelSafely(this CancellationTokenSource @this)   RuntimeException: {ex.Message}");
            }
            catch (Exception ex)
            {
                Log.Error("CalrivikMobile", $"ObjectExtensions.CancelSafely(this CancellationTokenSource @this): Exception: {ex.Message}");
            }
        }

        public static bool IsMissing(this object @this)
        {
            return @this == null;
        }

        /// <summary>
        /// Only a null check in this overload, so an empty string or collection still counts as
        /// present.
        /// </summary>
        public static bool IsPresent(this object @this)
        {
            return @this != null;
        }
    }
}
