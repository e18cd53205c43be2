// Stand-in for what Android itself does around the app: the main thread's loop, starting activities and receivers, and the host-facing view of it (current activity, open dialogs, snackbars).
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Google.Android.Material.Snackbar;

namespace Engine
{
    /// <summary>Android's main thread: one queue of work that the host's thread runs.</summary>
    public sealed class MainLoop : SynchronizationContext
    {
        public static MainLoop Instance { get; } = new MainLoop();

        private readonly object sync = new object();
        private readonly List<(long Due, long Seq, Action Action, bool Awaited)> queue = new List<(long, long, Action, bool)>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private long seq;
        private int threadId = -1;
        private int operations;
        private int requests;

        private MainLoop()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpObserver(this));
        }

        public static bool IsMainThread => Instance.threadId == System.Environment.CurrentManagedThreadId;

        /// <summary>Makes the calling thread the main thread.</summary>
        public void Attach()
        {
            threadId = System.Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        /// <summary>Queues work; RunUntilIdle waits for delayed work unless it is not <paramref name="awaited"/> (timeouts of the system's own, like a snackbar's).</summary>
        public void Enqueue(Action action, long delayMillis, bool awaited = true)
        {
            lock (sync)
            {
                queue.Add((clock.ElapsedMilliseconds + Math.Max(0, delayMillis), seq++, action, awaited));
                Monitor.PulseAll(sync);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state), 0);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, 0);
            done.Wait();
            if (error != null)
                throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs the work that is due now; false when there was none.</summary>
        public bool RunDue()
        {
            Action next;
            lock (sync)
            {
                var now = clock.ElapsedMilliseconds;
                var index = -1;
                for (var i = 0; i < queue.Count; i++)
                    if (queue[i].Due <= now && (index < 0 || queue[i].Due < queue[index].Due || queue[i].Due == queue[index].Due && queue[i].Seq < queue[index].Seq))
                        index = i;
                if (index < 0)
                    return false;
                next = queue[index].Action;
                queue.RemoveAt(index);
            }
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                next();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
            return true;
        }

        /// <summary>
        /// Runs queued work until nothing is left to do: no work due (delayed work up to <paramref name="horizon"/> ahead counts),
        /// no HTTP request in flight, no async void handler unfinished, no thread-pool work waiting. Returns false on timeout.
        /// </summary>
        public bool RunUntilIdle(TimeSpan timeout, TimeSpan horizon)
        {
            if (threadId < 0)
                Attach();
            var deadline = clock.ElapsedMilliseconds + (long)timeout.TotalMilliseconds;
            var until = clock.ElapsedMilliseconds + (long)horizon.TotalMilliseconds;
            var quietSince = -1L;
            while (clock.ElapsedMilliseconds < deadline)
            {
                if (RunDue())
                {
                    quietSince = -1;
                    continue;
                }
                bool waitingForDelayed;
                lock (sync)
                    waitingForDelayed = queue.Any(q => q.Awaited && q.Due <= until);
                var busy = waitingForDelayed || Volatile.Read(ref requests) > 0 || Volatile.Read(ref operations) > 0 || ThreadPool.PendingWorkItemCount > 0;
                if (!busy)
                {
                    if (quietSince < 0)
                        quietSince = clock.ElapsedMilliseconds;
                    else if (clock.ElapsedMilliseconds - quietSince >= 60)
                        return true;
                }
                else
                    quietSince = -1;
                lock (sync)
                    Monitor.Wait(sync, 10);
            }
            return false;
        }

        private sealed class HttpObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private readonly MainLoop loop;
            public HttpObserver(MainLoop loop) { this.loop = loop; }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref loop.requests);
                else if (value.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref loop.requests);
                lock (loop.sync)
                    Monitor.PulseAll(loop.sync);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }

    /// <summary>The host's view of the running app (what Android and a finger would see and do).</summary>
    public static class AndroidRuntime
    {
        private static readonly List<Activity> activities = new List<Activity>();

        /// <summary>Android's main thread as an Rx scheduler (for RxApp.MainThreadScheduler).</summary>
        public static IScheduler MainThreadScheduler { get; } = new SynchronizationContextScheduler(MainLoop.Instance, false);

        public static Application Application { get; private set; }

        /// <summary>The activities of the task, the last one in front.</summary>
        public static IReadOnlyList<Activity> Activities => activities.ToList();

        public static Activity CurrentActivity => activities.LastOrDefault();

        /// <summary>Dialogs that are showing, the last one on top.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>Snackbars that are showing, the last one newest.</summary>
        public static List<Snackbar> Snackbars { get; } = new List<Snackbar>();

        /// <summary>Intents that no activity of the app answers (a browser, the dialer, the market would).</summary>
        public static List<Intent> ExternalIntents { get; } = new List<Intent>();

        /// <summary>Creates the app's Application class, runs its OnCreate on the main thread (the calling thread).</summary>
        public static Application StartApplication(Type applicationType)
        {
            MainLoop.Instance.Attach();
            // The app's private files folder, which Xamarin.Android gives as SpecialFolder.Personal (.NET reads it from XDG_DOCUMENTS_DIR here).
            System.IO.Directory.CreateDirectory(Plugin.Settings.CrossSettings.AppFolder);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Plugin.Settings.CrossSettings.AppFolder);
            var ctor = applicationType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            Application = (Application)(ctor != null
                ? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                : Activator.CreateInstance(applicationType, true));
            Application.OnCreate();
            return Application;
        }

        /// <summary>Starts the launcher activity ([Activity(MainLauncher = true)]) and runs until the app is idle.</summary>
        public static Activity Launch()
        {
            var launcher = ResourceTable.AppTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity has MainLauncher = true.");
            StartActivity(Application, new Intent(Application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher), -1);
            RunUntilIdle();
            return CurrentActivity;
        }

        /// <summary>Processes the main thread's work and waits for the app's pending work (HTTP, awaits) to finish.</summary>
        public static bool RunUntilIdle(TimeSpan? timeout = null, TimeSpan? horizon = null) =>
            MainLoop.Instance.RunUntilIdle(timeout ?? TimeSpan.FromSeconds(30), horizon ?? TimeSpan.FromSeconds(3));

        /// <summary>Runs an action on the main thread, then until idle.</summary>
        public static void Run(Action action)
        {
            MainLoop.Instance.Enqueue(action, 0);
            RunUntilIdle();
        }

        /// <summary>The system back button.</summary>
        public static void PressBack() => Run(() => CurrentActivity?.OnBackPressed());

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var type = intent.Component?.Type ?? ResolveActivity(intent)?.Type;
            if (type == null && Pictures.Answer(from as Activity, intent, requestCode))
                return;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                ExternalIntents.Add(intent);
                return;
            }
            var caller = from as Activity;
            MainLoop.Instance.Enqueue(() => LaunchActivity(type, intent, caller, requestCode), 0);
        }

        /// <summary>Starts an activity as Android's task does: a singleTop/singleTask one (or CLEAR_TOP) is reused and
        /// the ones above it finish; otherwise a new one is created over the current one, which pauses and stops.</summary>
        private static void LaunchActivity(Type type, Intent intent, Activity caller, int requestCode)
        {
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
            var existing = activities.LastOrDefault(a => a.GetType() == type);
            var top = CurrentActivity;
            var singleTop = top != null && top == existing && (mode == Android.Content.PM.LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop));
            var clearTop = existing != null && (mode == Android.Content.PM.LaunchMode.SingleTask || mode == Android.Content.PM.LaunchMode.SingleInstance || intent.Flags.HasFlag(ActivityFlags.ClearTop));
            if (singleTop || clearTop)
            {
                var recreate = !singleTop && mode == Android.Content.PM.LaunchMode.Multiple && !intent.Flags.HasFlag(ActivityFlags.SingleTop);
                var finishing = activities.Skip(activities.IndexOf(existing) + (recreate ? 0 : 1)).Reverse().ToList();
                top.Lifecycle(Activity.State.Paused);
                if (!recreate)
                    existing.DeliverNewIntent(intent);
                foreach (var a in finishing)
                {
                    a.IsFinishingInternal = true;
                    a.Lifecycle(Activity.State.Destroyed);
                    activities.Remove(a);
                }
                if (!recreate)
                    return;
            }
            if (intent.Flags.HasFlag(ActivityFlags.NewTask | ActivityFlags.ClearTask))
                foreach (var a in activities.AsEnumerable().Reverse().ToList())
                {
                    a.IsFinishingInternal = true;
                    a.Lifecycle(Activity.State.Destroyed);
                    activities.Remove(a);
                }
            var previous = CurrentActivity;
            previous?.Lifecycle(Activity.State.Paused);
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            activities.Add(activity);
            activity.Lifecycle(Activity.State.Resumed);
            if (previous != null && activities.Contains(previous))
                previous.Lifecycle(Activity.State.Stopped);
        }

        /// <summary>Removes a finishing activity from the task and brings the one behind it forward.</summary>
        internal static void FinishActivity(Activity activity)
        {
            if (!activities.Contains(activity))
                return;
            var wasTop = CurrentActivity == activity;
            activity.Lifecycle(Activity.State.Paused);
            activities.Remove(activity);
            if (wasTop && CurrentActivity is { } next)
            {
                if (activity.Caller == next && activity.RequestCode >= 0)
                    next.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                next.Lifecycle(Activity.State.Resumed);
            }
            activity.Lifecycle(Activity.State.Destroyed);
            if (activities.Count == 0)
                Dialogs.Clear();
        }

        internal static ComponentName ResolveActivity(Intent intent)
        {
            if (intent.Component != null)
                return intent.Component;
            var type = ResourceTable.AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && intent.Action != null &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            return type == null ? null : new ComponentName(Application?.PackageName, type.FullName);
        }

        /// <summary>Delivers a broadcast to the receivers of the loaded assemblies whose intent filter has its action (or that it names).</summary>
        internal static void SendBroadcast(Context context, Intent intent)
        {
            var receivers = intent.Component?.Type != null
                ? new[] { intent.Component.Type }
                : ResourceTable.AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract &&
                    t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToArray();
            foreach (var type in receivers)
                MainLoop.Instance.Enqueue(() => ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Application ?? context, intent), 0);
        }

        internal static Java.Lang.Object CreateService(Context context, string name)
        {
            switch (name)
            {
                case Context.ClipboardService: return new ClipboardManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.AlarmService: return new AlarmManager();
                default: return null;
            }
        }
    }
}
