/*
 * Forwards messages to Android's Log at debug, info or error level under the given tag; the
 * exception overload appends the exception's text after a line break.
 */
using System;
using Android.Util;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    public static class LogHelper
    {
        public static void D(string tag, string message) => Log.Debug(tag, message);

        public static void i(string tag, string message) => Log.Info(tag, message);

        public static void E(string tag, string message) => Log.Error(tag, message);

        public static void E(string tag, string message, Exception exception) => Log.Error(tag, message + "\n" + exception);
    }
}
