// Stand-in for Mono.Android's Android.Content and Android.OS basics: Context, Intent, Bundle, ComponentName, Handler/Looper on the stand-in's main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";

        private readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) { }

        public virtual Resources Resources => Resources.Instance;
        public virtual Context ApplicationContext => (Context)Application.Context ?? this;
        public virtual string PackageName => Engine.ResourceTable.PackageName;
        public virtual AssetManager Assets { get; } = new AssetManager();
        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public string GetText(int resId) => Resources.GetString(resId);

        public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(null, attrs);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray(set, attrs);

        /// <summary>System services are kept per context; the stand-in's own ones are made on first use.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                    services[name] = service = Engine.AndroidRuntime.CreateService(this, name);
                return service;
            }
        }

        public virtual void StartActivity(Intent intent) => Engine.AndroidRuntime.StartActivity(this, intent, -1);
        public virtual void SendBroadcast(Intent intent) => Engine.AndroidRuntime.SendBroadcast(this, intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public interface IDialogInterface : IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; set; }
    }

    [Flags]
    public enum ActivityFlags { SingleTop = 536870912, NewTask = 268435456, ClearTop = 67108864, ClearTask = 32768 }

    public enum IntentUriType { None = 0, Scheme = 1 }

    public class ActivityNotFoundException : RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, Class cls) : this(pkg?.PackageName, cls.Type) { }
        internal ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; Type = Engine.ResourceTable.FindType(cls); }
        private ComponentName(string pkg, Type type) { PackageName = pkg; Type = type; ClassName = type.FullName; }
        public string PackageName { get; }
        public string ClassName { get; }
        public Type Type { get; }
        public override bool Equals(object obj) => obj is ComponentName c && c.ClassName == ClassName;
        public override int GetHashCode() => ClassName?.GetHashCode() ?? 0;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, Class.FromType(type)); }
        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Package = other.Package;
            Component = other.Component;
            Flags = other.Flags;
            Categories.AddRange(other.Categories);
            if (other.Extras != null)
                (Extras = new Bundle()).PutAll(other.Extras);
        }

        public virtual string Action { get; set; }
        public virtual Uri Data { get; set; }
        public virtual string Type { get; set; }
        public virtual string Package { get; set; }
        public virtual ComponentName Component { get; set; }
        public virtual ActivityFlags Flags { get; set; }
        public Intent Selector { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        public virtual Bundle Extras { get; private set; }

        private Bundle Put(string name, object value)
        {
            (Extras ??= new Bundle()).Put(name, value);
            return Extras;
        }

        public virtual Intent PutExtra(string name, string value) { Put(name, value); return this; }
        public virtual Intent PutExtra(string name, int value) { Put(name, value); return this; }
        public virtual Intent PutExtra(string name, bool value) { Put(name, value); return this; }
        public virtual Intent PutExtra(string name, int[] value) { Put(name, value); return this; }
        public virtual Intent PutExtra(string name, Intent value) { Put(name, value); return this; }
        internal Intent PutExtra(string name, Java.Lang.Object value) { Put(name, value); return this; }
        public virtual void RemoveExtra(string name) => Extras?.Remove(name);
        public virtual string GetStringExtra(string name) => Extras?.GetString(name);
        public virtual int GetIntExtra(string name, int defaultValue) => Extras?.GetInt(name, defaultValue) ?? defaultValue;
        public virtual bool GetBooleanExtra(string name, bool defaultValue) => Extras?.GetBoolean(name, defaultValue) ?? defaultValue;

        public virtual Intent SetAction(string action) { Action = action; return this; }
        public virtual Intent SetData(Uri data) { Data = data; return this; }
        public virtual Intent SetType(string type) { Type = type; return this; }
        public virtual Intent SetComponent(ComponentName component) { Component = component; return this; }
        public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public virtual Intent AddCategory(string category) { Categories.Add(category); return this; }
        public virtual void SetSelector(Intent selector) => Selector = selector;

        /// <summary>Activities of the loaded assemblies that declare an intent filter for the action answer it; nothing else is installed here.</summary>
        public virtual ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) =>
            Component ?? Engine.AndroidRuntime.ResolveActivity(this);

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>Reads "intent:" URIs (intent:path#Intent;scheme=..;package=..;S.browser_fallback_url=..;end) and plain URIs.</summary>
        public static Intent ParseUri(string uri, IntentUriType flags)
        {
            var hash = uri.IndexOf("#Intent;", StringComparison.Ordinal);
            if (!uri.StartsWith("intent:", StringComparison.Ordinal) || hash < 0)
                return new Intent(ActionView, Uri.Parse(uri));
            var intent = new Intent(ActionView);
            string scheme = null;
            foreach (var part in uri.Substring(hash + 8).Split(';'))
            {
                var eq = part.IndexOf('=');
                if (eq < 0)
                    continue;
                var key = part.Substring(0, eq);
                var value = System.Uri.UnescapeDataString(part.Substring(eq + 1));
                if (key == "scheme") scheme = value;
                else if (key == "package") intent.Package = value;
                else if (key == "action") intent.Action = value;
                else if (key == "category") intent.AddCategory(value);
                else if (key == "component") intent.Component = new ComponentName(intent.Package, value.Replace("/", ""));
                else if (key.StartsWith("S.")) intent.PutExtra(key.Substring(2), value);
                else if (key.StartsWith("i.")) intent.PutExtra(key.Substring(2), int.Parse(value));
            }
            var rest = uri.Substring(7, hash - 7);
            if (rest.Length > 0 || scheme != null)
                intent.Data = Uri.Parse(scheme != null ? scheme + ":" + rest : rest);
            return intent;
        }

        public virtual string ToUri(IntentUriType flags)
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("action=" + Action);
            if (Component != null) parts.Add("component=" + Component.ClassName);
            if (Extras != null)
                foreach (var key in Extras.KeySet())
                    parts.Add((Extras.Get(key)?.Value is int ? "i." : "S.") + key + "=" + System.Uri.EscapeDataString(Extras.Get(key)?.ToString() ?? ""));
            return "intent:" + (Data?.ToString() ?? "") + "#Intent;" + string.Join(";", parts) + ";end";
        }

        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={Component?.ClassName} }}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    public sealed class ClipData : Java.Lang.Object
    {
        public string Label { get; private set; }
        public string Text { get; private set; }
        public static ClipData NewPlainText(string label, string text) => new ClipData { Label = label, Text = text };
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public virtual ClipData PrimaryClip { get; set; }
    }

    /// <summary>No content provider is installed here, so queries find none (Android answers null for an unknown authority).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Android.Database.ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
    }

    public static class ContentUris
    {
        public static Uri WithAppendedId(Uri contentUri, long id) => Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }
}

namespace Android.OS
{
    public interface IBinder : IJavaObject
    {
    }

    /// <summary>A key/value store of the values Android would parcel.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { foreach (var pair in other.values) values[pair.Key] = pair.Value; }

        internal void Put(string key, object value) => values[key] = value;
        private T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public ICollection<string> KeySet() => values.Keys.ToList();
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var v) ? Java.Lang.Object.Wrap(v) : null;
        internal void PutAll(Bundle bundle) { foreach (var pair in bundle.values) values[pair.Key] = pair.Value; }

        public void PutString(string key, string value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutLong(string key, long value) => Put(key, value);
        public void PutBoolean(string key, bool value) => Put(key, value);

        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => values.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt64(v) : 0L;
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public int[] GetIntArray(string key) => Get<int[]>(key, null);
    }

    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, N = 24, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in answers as Android 11.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        }
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since the machine started.</summary>
        public static long ElapsedRealtime() => System.Environment.TickCount64;
    }

    public static class Environment
    {
        /// <summary>The shared storage: a folder in the app's folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Plugin.Settings.CrossSettings.AppFolder, "external"));
    }

    /// <summary>The main thread's loop is the stand-in's one loop (Engine.MainLoop).</summary>
    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }
        public bool Post(Action action) { Engine.MainLoop.Instance.Enqueue(action, 0); return true; }
    }
}
