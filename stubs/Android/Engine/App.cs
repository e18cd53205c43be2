// Stand-in for Mono.Android's Android.App: Application, Activity (lifecycle run by Engine.AndroidRuntime), dialogs kept for the host, pending intents and alarms on the main loop, manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Engine;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resource ids (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ListDivider = 16843284;
        }

        public sealed class Id
        {
            public const int Home = 16908332;
            public const int Content = 16908290;
            public const int Text1 = 16908308;
        }
    }
}

namespace Android.App
{
    public interface IActivityLifecycleCallbacks : IJavaObject
    {
        void OnActivityCreated(Activity activity, Bundle savedInstanceState);
        void OnActivityDestroyed(Activity activity);
        void OnActivityPaused(Activity activity);
        void OnActivityResumed(Activity activity);
        void OnActivitySaveInstanceState(Activity activity, Bundle outState);
        void OnActivityStarted(Activity activity);
        void OnActivityStopped(Activity activity);
    }

    public class Application : ContextWrapper
    {
        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { Context = this; }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Context = this; }

        /// <summary>The application context (the stand-in's own one until the app's Application exists).</summary>
        public static Context Context { get; private set; }

        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);
        public virtual void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Remove(callback);

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            if (Context is Application app)
                foreach (var callback in app.Callbacks.ToList())
                    call(callback);
        }
    }

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Activity : ContextWrapper
    {
        internal enum State { None, Created, Started, Resumed, Paused, Stopped, Destroyed }

        private State state;
        private FrameLayout content;
        private LayoutInflater inflater;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Intent Intent { get; set; }
        public virtual bool IsDestroyed => state == State.Destroyed;
        public virtual Application Application => (Application)App.Application.Context;
        public override Context ApplicationContext => App.Application.Context ?? this;
        public virtual LayoutInflater LayoutInflater => inflater ??= LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        /// <summary>The focused view: none, as nothing here takes focus (there is no keyboard).</summary>
        public virtual View CurrentFocus => null;

        /// <summary>android.R.id.content: the frame the content view is put into.</summary>
        public FrameLayout Content => content ??= new FrameLayout(this) { Id = Android.Resource.Id.Content };

        internal bool IsFinishingInternal;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal int ResultCode;
        internal Intent ResultData;
        internal Action<Result, Intent> HostResult;
        internal bool IsResumed => state == State.Resumed;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();

        public virtual void SetContentView(int layoutResId)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResId, Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => (T)Content.FindViewById(id);
        public View FindViewById(int id) => Content.FindViewById(id);

        public virtual void Finish()
        {
            if (IsFinishingInternal)
                return;
            IsFinishingInternal = true;
            MainLoop.Instance.Enqueue(() => AndroidRuntime.FinishActivity(this), 0);
        }

        public virtual void FinishAfterTransition() => Finish();
        public void SetResult(Result resultCode, Intent data) { ResultCode = (int)resultCode; ResultData = data; }
        public virtual void StartActivityForResult(Intent intent, int requestCode) => AndroidRuntime.StartActivity(this, intent, requestCode);
        public void RunOnUiThread(Action action)
        {
            if (MainLoop.IsMainThread)
                action();
            else
                MainLoop.Instance.Enqueue(action, 0);
        }

        /// <summary>Permissions are granted here, as a user would on the system's prompt.</summary>
        public virtual void RequestPermissions(string[] permissions, int requestCode) =>
            MainLoop.Instance.Enqueue(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()), 0);

        /// <summary>Called around each lifecycle step (fragments follow their activity).</summary>
        internal virtual void DispatchState(State state) { }

        internal void DeliverNewIntent(Intent intent)
        {
            OnNewIntent(intent);
            Lifecycle(State.Resumed);
        }

        internal void DeliverResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);

        /// <summary>Moves the activity to a state through the steps Android takes on the way.</summary>
        internal void Lifecycle(State target)
        {
            if (target == State.Resumed)
            {
                if (state == State.None)
                {
                    state = State.Created;
                    // OnCreate always gets a null bundle here, whereas Android passes the saved
                    // instance state when it recreates an activity.
                    OnCreate(null);
                    Application.Dispatch(c => c.OnActivityCreated(this, null));
                    DispatchState(State.Created);
                    if (IsFinishingInternal)
                        return;
                }
                if (state == State.Created || state == State.Stopped)
                {
                    state = State.Started;
                    OnStart();
                    Application.Dispatch(c => c.OnActivityStarted(this));
                    DispatchState(State.Started);
                }
                if (state == State.Started || state == State.Paused)
                {
                    state = State.Resumed;
                    OnResume();
                    Application.Dispatch(c => c.OnActivityResumed(this));
                    DispatchState(State.Resumed);
                }
                return;
            }
            if (state == State.Resumed)
            {
                state = State.Paused;
                DispatchState(State.Paused);
                OnPause();
                Application.Dispatch(c => c.OnActivityPaused(this));
            }
            if (target == State.Paused)
                return;
            // No OnSaveInstanceState or OnActivitySaveInstanceState call is made on the way to
            // Stopped in this stub, unlike Android, which saves instance state when an activity is
            // stopped.
            if (state == State.Paused || state == State.Started)
            {
                state = State.Stopped;
                DispatchState(State.Stopped);
                OnStop();
                Application.Dispatch(c => c.OnActivityStopped(this));
            }
            if (target == State.Destroyed && state != State.Destroyed && state != State.None)
            {
                state = State.Destroyed;
                DispatchState(State.Destroyed);
                OnDestroy();
                Application.Dispatch(c => c.OnActivityDestroyed(this));
                foreach (var dialog in AndroidRuntime.Dialogs.Where(d => d.Context == this).ToList())
                    AndroidRuntime.Dialogs.Remove(dialog);
            }
        }
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public override Context ApplicationContext => App.Application.Context ?? this;
    }

    /// <summary>A button of a dialog as the host sees it: its text and what pressing it does.</summary>
    public sealed class DialogButton
    {
        public DialogButton(int which, string text, Action press) { Which = which; Text = text; Press = press; }
        public int Which { get; }
        public string Text { get; }
        public Action Press { get; }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;

        private FrameLayout content;

        public Dialog(Context context) { Context = context; }
        /// <summary>
        /// The theme id is ignored in this stub, unlike Android, where a dialog built with a theme
        /// resource takes its styling from that theme.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }
        public bool IsShowing { get; private set; }

        internal static bool IsContentOfShowing(ViewGroup group) => AndroidRuntime.Dialogs.Any(d => d.content == group);
        public bool Cancelable { get; set; } = true;
        public string Title { get; set; }
        public string Message { get; set; }

        /// <summary>Buttons and list items the dialog offers, for the host to press.</summary>
        public List<DialogButton> Buttons { get; } = new List<DialogButton>();
        public List<DialogButton> Items { get; } = new List<DialogButton>();
        public int CheckedItem { get; set; } = -1;

        /// <summary>The custom content, when the dialog has one.</summary>
        public FrameLayout Content => content ??= new FrameLayout(Context);

        public virtual void SetMessage(string message) => Message = message;
        public virtual void SetContentView(View view) { Content.RemoveAllViews(); Content.AddView(view); }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            AndroidRuntime.Dialogs.Add(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            AndroidRuntime.Dialogs.Remove(this);
        }

        public virtual void Cancel() => Dismiss();

        /// <summary>Presses a button or list item by its text, or taps a view of the custom content that shows that text.</summary>
        public bool Press(string text)
        {
            var target = Buttons.Concat(Items).FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (target != null)
            {
                target.Press();
                return true;
            }
            var view = Content.Descendants().OfType<TextView>().FirstOrDefault(v => v.IsShown && string.Equals(v.Text, text, StringComparison.OrdinalIgnoreCase));
            return view?.PerformClick() == true;
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public class Builder : Java.Lang.Object
        {
            internal readonly AlertParams P;
            public Builder(Context context) : this(context, 0) { }
            /// <summary>
            /// The theme id is dropped here too, while on Android the dialog the builder creates
            /// uses that theme.
            /// </summary>
            public Builder(Context context, int themeResId) { P = new AlertParams(context); }
            public virtual Builder SetTitle(int titleId) { P.Title = P.Context.GetString(titleId); return this; }
            public virtual Builder SetMessage(int messageId) { P.Message = P.Context.GetString(messageId); return this; }
            public virtual Builder SetCancelable(bool cancelable) { P.Cancelable = cancelable; return this; }
            public virtual Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { P.SetItems(items, -1, handler, true); return this; }

            public virtual Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener)
            {
                P.Buttons.Add((Dialog.ButtonPositive, P.Context.GetString(textId), (s, e) => listener?.OnClick((IDialogInterface)s, e.Which)));
                return this;
            }

            public virtual AlertDialog Create() => P.Apply(new AlertDialog(P.Context));
            public virtual AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>What an alert dialog builder collects (shared by Android's and AppCompat's AlertDialog).</summary>
    internal sealed class AlertParams
    {
        public AlertParams(Context context) { Context = context; }
        public readonly Context Context;
        public string Title, Message;
        public bool Cancelable = true;
        public View View;
        public readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();
        private string[] items;
        private int checkedItem;
        private EventHandler<DialogClickEventArgs> itemHandler;
        private bool dismissOnItem;

        public void SetItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler, bool dismiss)
        {
            this.items = items;
            this.checkedItem = checkedItem;
            itemHandler = handler;
            dismissOnItem = dismiss;
        }

        public T Apply<T>(T dialog) where T : Dialog
        {
            dialog.Title = Title;
            dialog.Message = Message;
            dialog.Cancelable = Cancelable;
            if (View != null)
                dialog.SetContentView(View);
            foreach (var (which, text, handler) in Buttons)
                dialog.Buttons.Add(new DialogButton(which, text, () =>
                {
                    handler?.Invoke(dialog, new DialogClickEventArgs(which));
                    dialog.Dismiss();
                }));
            dialog.CheckedItem = checkedItem;
            for (var i = 0; i < (items?.Length ?? 0); i++)
            {
                var index = i;
                dialog.Items.Add(new DialogButton(index, items[i], () =>
                {
                    dialog.CheckedItem = index;
                    itemHandler?.Invoke(dialog, new DialogClickEventArgs(index));
                    if (dismissOnItem)
                        dialog.Dismiss();
                }));
            }
            return dialog;
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public const int ProgressStyleSpinner = 0;

        public ProgressDialog(Context context) : base(context) { }
        public ProgressDialog(Context context, int theme) : base(context, theme) { }

        public bool Indeterminate { get; set; }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { Title = title, Message = message, Indeterminate = indeterminate };
            dialog.Show();
            return dialog;
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            DateSet += callBack;
            // The button texts are fixed English words in this stub, while Android takes them from
            // the system's localized strings.
            Buttons.Add(new DialogButton(ButtonPositive, "OK", () =>
            {
                DateSet?.Invoke(this, new DateSetEventArgs(Date));
                Dismiss();
            }));
            Buttons.Add(new DialogButton(ButtonNegative, "Cancel", Cancel));
        }

        /// <summary>The date the picker shows; the host sets it as a user would before pressing OK.</summary>
        public DateTime Date { get; set; }

        public event EventHandler<DateSetEventArgs> DateSet;

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date) { Date = date; }
            public DateTime Date { get; set; }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 33554432,
        Immutable = 67108864,
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456,
        NoCreate = 536870912,
        OneShot = 1073741824
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, int requestCode, Intent intent, int kind)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            Kind = kind;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        private int Kind { get; }

        /// <summary>
        /// The flags are ignored in this stub and each call builds a new object. On Android,
        /// NoCreate makes these methods return null when no matching pending intent exists, and
        /// UpdateCurrent or CancelCurrent change or replace an existing one.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, 0);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, 1);

        /// <summary>Does what the intent was made for: starts the activity or sends the broadcast.</summary>
        public void Send() => Send(null, Result.Canceled, null);

        /// <summary>Sends it with the extras of <paramref name="intent"/> filled in, as a tap on a widget's collection row fills in the list's template.</summary>
        public void Send(Context context, Result code, Intent intent)
        {
            var filled = intent == null ? Intent : new Intent(Intent).PutExtras(intent);
            if (Kind == 0)
                AndroidRuntime.StartActivity(Context, new Intent(filled).AddFlags(ActivityFlags.NewTask), -1);
            else if (Kind == 1)
                AndroidRuntime.SendBroadcast(Context, filled);
        }

        // Two pending intents are the same when kind, request code, action, data and component match (extras do not count).
        public override bool Equals(object obj) => obj is PendingIntent p && p.Kind == Kind && p.RequestCode == RequestCode &&
            p.Intent.Action == Intent.Action && p.Intent.Data?.ToString() == Intent.Data?.ToString() && Equals(p.Intent.Component, Intent.Component);

        public override int GetHashCode() => HashCode.Combine(Kind, RequestCode, Intent.Action);
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>Alarms fire on the main loop while the process lives.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private static readonly List<(PendingIntent Operation, long Interval)> alarms = new List<(PendingIntent, long)>();

        public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, 0, operation);
        public virtual void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, intervalMillis, operation);

        public virtual void Cancel(PendingIntent operation)
        {
            lock (alarms)
                alarms.RemoveAll(a => a.Operation.Equals(operation));
        }

        private void Schedule(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Cancel(operation);
            var entry = (operation, intervalMillis);
            lock (alarms)
                alarms.Add(entry);
            // The wakeup types act like their plain counterparts here, with the type only choosing
            // the clock. On Android, only the wakeup types wake a sleeping device.
            var now = type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? Java.Lang.JavaSystem.CurrentTimeMillis() : SystemClock.ElapsedRealtime();
            Fire(entry, triggerAtMillis - now);
        }

        private static void Fire((PendingIntent Operation, long Interval) entry, long delay) =>
            MainLoop.Instance.Enqueue(() =>
            {
                lock (alarms)
                    if (!alarms.Contains(entry))
                        return;
                entry.Operation.Send();
                if (entry.Interval > 0)
                    Fire(entry, entry.Interval);
                else
                    lock (alarms)
                        alarms.Remove(entry);
            }, delay, false);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string TaskAffinity { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
    }
}
