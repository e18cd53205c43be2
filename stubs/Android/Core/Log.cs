// Stand-in for Android.Util.Log: writes the app's log lines to standard error, as logcat would keep them.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            if (System.Environment.GetEnvironmentVariable("ANDROID_LOG") != null)
                System.Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }
    }
}
