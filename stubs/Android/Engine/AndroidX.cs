// Stand-in for the Xamarin.AndroidX bindings the app uses: fragments (lifecycle run in Android's order, back stack), AppCompat activity/toolbar/dialogs/widgets, RecyclerView, ViewPager, DrawerLayout, SwipeRefreshLayout, Core helpers, CardView, CoordinatorLayout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Engine;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Attached = 1, Created = 2, ActivityCreated = 3, Started = 4, Resumed = 5;
        internal int State;
        internal int ContainerId;
        internal bool Added;
        internal int BackStackNesting;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Bundle Arguments { get; set; }
        public FragmentActivity Activity => FragmentManager?.Host;
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public Resources Resources => Context?.Resources ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to a context.");
        public View View { get; private set; }
        public bool IsVisible => Added && View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible;
        public bool HasOptionsMenu { get; set; }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnLowMemory() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>The result comes back to this fragment (Android routes it by the request code).</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            // In AndroidX the fragment's own index is carried in the request code, so each result
            // finds its fragment. In this stub the activity keeps one pending fragment, so the
            // result goes to whichever fragment asked last.
            Activity.PendingResultFragment = this;
            Activity.StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// Every permission asked for is recorded as granted and the answer comes back on the main
        /// loop with all results Granted. On Android the user is shown a dialog and may refuse, so
        /// some results can be Denied.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            MainLoop.Instance.Enqueue(() =>
            {
                AndroidX.Core.Content.ContextCompat.Grant(permissions);
                OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray());
            }, 0);

        /// <summary>Moves the fragment up or down its lifecycle to the state, step by step as AndroidX does.</summary>
        internal void MoveTo(int target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case Initializing:
                        State = Attached;
                        OnAttach(Context);
                        break;
                    case Attached:
                        State = Created;
                        // Each callback in this stub gets null for savedInstanceState, including
                        // OnCreateView and OnViewCreated. On Android that holds only on a first
                        // creation; after the activity is recreated, these callbacks receive the
                        // saved Bundle.
                        OnCreate(null);
                        break;
                    case Created:
                        State = ActivityCreated;
                        CreateView();
                        OnActivityCreated(null);
                        break;
                    case ActivityCreated:
                        State = Started;
                        OnStart();
                        break;
                    case Started:
                        State = Resumed;
                        OnResume();
                        break;
                }
            }
            while (State > target)
            {
                switch (State)
                {
                    case Resumed:
                        OnPause();
                        State = Started;
                        break;
                    case Started:
                        OnStop();
                        State = ActivityCreated;
                        break;
                    case ActivityCreated:
                        OnDestroyView();
                        if (View?.Parent is ViewGroup parent)
                            parent.RemoveView(View);
                        View = null;
                        State = Created;
                        break;
                    case Created:
                        OnDestroy();
                        State = Attached;
                        break;
                    case Attached:
                        OnDetach();
                        State = Initializing;
                        FragmentManager = null;
                        break;
                }
            }
        }

        private void CreateView()
        {
            var container = ContainerId == 0 ? null : FragmentManager.FindContainer(ContainerId)
                ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{ContainerId:x} ({ResourceTable.NameOf(ContainerId)}) for fragment {GetType().Name}");
            View = OnCreateView(LayoutInflater.From(Activity), container, null);
            if (View == null)
                return;
            if (container != null && View.Parent == null)
                container.AddView(View);
            OnViewCreated(View, null);
        }

        public override string ToString() => $"{GetType().Name}{{id=0x{ContainerId:x}}}";
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager manager;
        internal Fragment PendingResultFragment;

        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual FragmentManager SupportFragmentManager => manager ??= new FragmentManager(this);

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                Finish();
        }

        /// <summary>Fragments follow their activity: created with it, views made when it starts, resumed after it.</summary>
        internal override void DispatchState(State state)
        {
            switch (state)
            {
                case State.Created: SupportFragmentManager.DispatchState(Fragment.Created); break;
                case State.Started:
                    SupportFragmentManager.DispatchState(Fragment.ActivityCreated);
                    SupportFragmentManager.DispatchState(Fragment.Started);
                    break;
                case State.Resumed: SupportFragmentManager.DispatchState(Fragment.Resumed); break;
                case State.Paused: SupportFragmentManager.DispatchState(Fragment.Started); break;
                case State.Stopped: SupportFragmentManager.DispatchState(Fragment.ActivityCreated); break;
                case State.Destroyed: SupportFragmentManager.DispatchState(Fragment.Initializing); break;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item) =>
            SupportFragmentManager.Added.Where(f => f.HasOptionsMenu).Any(f => f.OnOptionsItemSelected(item));

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            var fragment = PendingResultFragment;
            PendingResultFragment = null;
            fragment?.OnActivityResult(requestCode, (int)resultCode, data);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private readonly List<Action> pending = new List<Action>();
        private readonly List<BackStackRecord> backStack = new List<BackStackRecord>();
        internal readonly List<Fragment> Added = new List<Fragment>();
        private int state;
        private bool scheduled;

        internal FragmentManager(FragmentActivity host) { Host = host; }

        internal FragmentActivity Host { get; }

        public event EventHandler BackStackChanged;

        public IList<Fragment> Fragments => Added.ToList();
        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.ContainerId == id);

        internal ViewGroup FindContainer(int id) => Host.FindViewById<ViewGroup>(id);

        public void PopBackStack() => Enqueue(() => Pop(null, 0));
        public void PopBackStack(string name, int flags) => Enqueue(() => Pop(name, flags));

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Pop(null, 0);
        }

        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            return Pop(name, flags);
        }

        /// <summary>Runs the committed transactions now.</summary>
        private void ExecutePendingTransactions()
        {
            while (pending.Count > 0)
            {
                var next = pending[0];
                pending.RemoveAt(0);
                next();
            }
        }

        internal void Enqueue(Action action)
        {
            pending.Add(action);
            if (scheduled)
                return;
            scheduled = true;
            MainLoop.Instance.Enqueue(() =>
            {
                scheduled = false;
                ExecutePendingTransactions();
            }, 0);
        }

        internal void DispatchState(int newState)
        {
            state = newState;
            ExecutePendingTransactions();
            foreach (var f in Added.ToList())
                f.MoveTo(Target(f));
        }

        private int Target(Fragment f) => f.Added ? state : f.BackStackNesting > 0 ? Math.Min(state, Fragment.Created) : Fragment.Initializing;

        internal void Execute(BackStackRecord record, bool addToBackStack)
        {
            foreach (var op in record.Ops)
                Apply(op, false);
            if (addToBackStack)
            {
                backStack.Add(record);
                foreach (var op in record.Ops)
                    op.Fragment.BackStackNesting++;
                foreach (var f in record.Ops.SelectMany(o => o.Removed))
                    f.BackStackNesting++;
            }
            Settle(record);
            if (addToBackStack)
                BackStackChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool Pop(string name, int flags)
        {
            var index = backStack.Count - 1;
            if (name != null || (flags & PopBackStackInclusive) != 0)
            {
                index = name == null ? 0 : backStack.FindLastIndex(r => r.Name == name);
                if (index < 0)
                    return false;
                if ((flags & PopBackStackInclusive) == 0)
                    index++;
            }
            if (index < 0 || index >= backStack.Count)
                return false;
            var records = backStack.Skip(index).Reverse().ToList();
            backStack.RemoveRange(index, backStack.Count - index);
            foreach (var record in records)
            {
                foreach (var op in record.Ops.AsEnumerable().Reverse())
                {
                    op.Fragment.BackStackNesting--;
                    foreach (var f in op.Removed)
                        f.BackStackNesting--;
                    Apply(op, true);
                }
                Settle(record);
            }
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private void Apply(BackStackRecord.Op op, bool reverse)
        {
            var f = op.Fragment;
            switch (op.Command)
            {
                case "add" when !reverse:
                    Add(f, op.ContainerId);
                    break;
                case "add":
                    Remove(f);
                    break;
                case "replace" when !reverse:
                    op.Removed.Clear();
                    foreach (var old in Added.Where(a => a.ContainerId == op.ContainerId && a != f).ToList())
                    {
                        op.Removed.Add(old);
                        Remove(old);
                    }
                    Add(f, op.ContainerId);
                    break;
                case "replace":
                    Remove(f);
                    foreach (var old in op.Removed)
                        Add(old, op.ContainerId);
                    break;
            }
        }

        private void Add(Fragment f, int containerId)
        {
            if (Added.Contains(f))
                return;
            f.FragmentManager = this;
            f.ContainerId = containerId;
            f.Added = true;
            Added.Add(f);
        }

        private void Remove(Fragment f)
        {
            f.Added = false;
            Added.Remove(f);
        }

        /// <summary>Moves the fragments of a transaction to where they belong now: removed ones down first, added ones up.</summary>
        private void Settle(BackStackRecord record)
        {
            var touched = record.Ops.Select(o => o.Fragment).Concat(record.Ops.SelectMany(o => o.Removed)).Distinct().ToList();
            foreach (var f in touched.Where(f => !f.Added && f.FragmentManager != null))
                f.MoveTo(Target(f));
            foreach (var f in touched.Where(f => f.Added))
                f.MoveTo(Target(f));
            (Host as AndroidX.AppCompat.App.AppCompatActivity)?.InvalidateOptionsMenu();
        }

        internal sealed class BackStackRecord
        {
            public string Name { get; set; }
            public int Id { get; set; }
            public readonly List<Op> Ops = new List<Op>();

            public sealed class Op
            {
                public string Command;
                public int ContainerId;
                public Fragment Fragment;
                public readonly List<Fragment> Removed = new List<Fragment>();
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly FragmentManager.BackStackRecord record = new FragmentManager.BackStackRecord();
        private bool addToBackStack, committed;
        private static int nextId;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        private FragmentTransaction Op(string command, int containerId, Fragment fragment)
        {
            record.Ops.Add(new FragmentManager.BackStackRecord.Op { Command = command, ContainerId = containerId, Fragment = fragment });
            return this;
        }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", containerViewId, fragment);
        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", containerViewId, fragment);

        public virtual FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            record.Name = name;
            return this;
        }

        /// <summary>Schedules the transaction on the main loop, as Android does; returns its back stack id (or -1).</summary>
        public virtual int Commit()
        {
            if (committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            committed = true;
            record.Id = addToBackStack ? nextId++ : -1;
            manager.Enqueue(() => manager.Execute(record, addToBackStack));
            return record.Id;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    using AndroidX.AppCompat.Widget;
    using AndroidX.Fragment.App;

    public class AppCompatActivity : FragmentActivity
    {
        private ActionBar actionBar;
        private bool menuScheduled;

        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual ActionBar SupportActionBar => actionBar;

        /// <summary>The toolbar becomes the action bar: it shows the title and the options menu, its navigation button is android.R.id.home.</summary>
        public virtual void SetSupportActionBar(Toolbar toolbar)
        {
            actionBar = toolbar == null ? null : new ToolbarActionBar(toolbar);
            toolbar?.Menu.SetCallback(item => OnOptionsItemSelected(item));
            InvalidateOptionsMenu();
        }

        internal void InvalidateOptionsMenu()
        {
            if (menuScheduled || (actionBar as ToolbarActionBar)?.Toolbar == null)
                return;
            menuScheduled = true;
            MainLoop.Instance.Enqueue(() =>
            {
                menuScheduled = false;
                if (IsDestroyed || actionBar is not ToolbarActionBar bar)
                    return;
                var menu = bar.Toolbar.Menu;
                menu.Clear();
                OnCreateOptionsMenu(menu);
                foreach (var f in SupportFragmentManager.Added.Where(f => f.HasOptionsMenu && f.State >= Fragment.Created))
                    f.OnCreateOptionsMenu(menu, MenuInflater);
            }, 0);
        }
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
        public abstract void SetDisplayShowTitleEnabled(bool showTitle);
        public virtual void SetHomeButtonEnabled(bool enabled) { }
        public virtual void SetHomeAsUpIndicator(int resId) { }
        public virtual bool CollapseActionView() => false;
    }

    /// <summary>The action bar a toolbar becomes: what is set on it is kept.</summary>
    internal sealed class ToolbarActionBar : ActionBar
    {
        public readonly Toolbar Toolbar;
        public ToolbarActionBar(Toolbar toolbar) { Toolbar = toolbar; }
        public bool HomeAsUp { get; private set; }
        public bool ShowTitle { get; private set; } = true;
        public int HomeAsUpIndicator { get; private set; }
        public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        public override void SetDisplayShowTitleEnabled(bool showTitle) => ShowTitle = showTitle;
        public override void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = resId;
    }

    /// <summary>The drawer's toggle on the action bar; it follows the drawer as its listener.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// In AndroidX the toggle draws the drawer icon on the action bar, and SyncState makes it
        /// match the drawer's open state. In this stub the constructor drops all its arguments and
        /// the listener methods do nothing, so no icon appears. DrawerIndicatorEnabled is only a
        /// stored flag.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }

        public virtual bool DrawerIndicatorEnabled { get; set; } = true;
        public virtual void SyncState() { }
        public virtual void OnDrawerClosed(View drawerView) { }
        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
        public virtual void OnDrawerStateChanged(int newState) { }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        protected AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertParams p;
            public Builder(Context context) : this(context, 0) { }
            /// <summary>
            /// The theme id is ignored in this stub, so every dialog is built the same way.
            /// AndroidX's builder applies the given theme to the dialog it creates.
            /// </summary>
            public Builder(Context context, int themeResId) { p = new AlertParams(context); }
            public virtual Builder SetTitle(int titleId) { p.Title = p.Context.GetString(titleId); return this; }
            public virtual Builder SetTitle(string title) { p.Title = title; return this; }
            public virtual Builder SetMessage(int messageId) { p.Message = p.Context.GetString(messageId); return this; }
            public virtual Builder SetMessage(string message) { p.Message = message; return this; }
            public virtual Builder SetCancelable(bool cancelable) { p.Cancelable = cancelable; return this; }
            public virtual Builder SetView(View view) { p.View = view; return this; }
            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonPositive, text, handler);
            public virtual Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonNegative, p.Context.GetString(textId), handler);
            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonNegative, text, handler);
            public virtual Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { p.SetItems(items, checkedItem, handler, false); return this; }
            private Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler) { p.Buttons.Add((which, text, handler)); return this; }
            public virtual AlertDialog Create() => p.Apply(new AlertDialog(p.Context));
            public virtual AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public sealed class AppCompatResources : Java.Lang.Object
    {
        public static ColorStateList GetColorStateList(Context context, int resId) => context.Resources.GetColorStateList(resId);
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context) { }
        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SwitchCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SwitchCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>A toolbar: its title and the options menu it shows as the action bar.</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { Menu = new Android.Views.Menu(context); }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { Menu = new Android.Views.Menu(context); }
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Android.Views.Menu Menu { get; }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CoordinatorLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        private static readonly HashSet<string> granted = new HashSet<string>();

        internal static void Grant(IEnumerable<string> permissions)
        {
            lock (granted)
                granted.UnionWith(permissions);
        }

        /// <summary>A permission is granted once the app has asked for it (the user says yes here).</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
        {
            lock (granted)
                return granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }

        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        /// <summary>True only after a refusal, and nobody refuses here.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }
}

namespace AndroidX.Core.View
{
    public sealed class GravityCompat : Java.Lang.Object
    {
        public const int Start = 8388611;
        public const int End = 8388613;
    }

    public class ViewCompat : Java.Lang.Object
    {
        public static void SetNestedScrollingEnabled(Android.Views.View view, bool enabled) => view.NestedScrollingEnabled = enabled;
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public NestedScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected NestedScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        /// <summary>Scrolling reports the new and old position.</summary>
        public override void ScrollTo(int x, int y)
        {
            base.ScrollTo(x, y);
            // The event args in this stub carry only the new position. The binding's args for this
            // event also carry the old scroll position, and on Android the event fires for any
            // scroll change, not just for ScrollTo.
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(x, y));
        }

        /// <summary>Scrolls to the top or to the bottom of the content (its child's bottom less the view's height).</summary>
        public virtual bool FullScroll(FocusSearchDirection direction)
        {
            ScrollTo(ScrollX, direction == FocusSearchDirection.Up ? 0 : Math.Max(0, (GetChildAt(0)?.Bottom ?? 0) - Height));
            return true;
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(int scrollX, int scrollY) { ScrollX = scrollX; ScrollY = scrollY; }
            public int ScrollX { get; set; }
            public int ScrollY { get; set; }
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    using AndroidX.Core.View;

    /// <summary>A layout whose drawers (children with layout_gravity start/end) open and close; a closed drawer is not shown.</summary>
    public class DrawerLayout : ViewGroup
    {
        public const int StateIdle = 0;
        public const int StateDragging = 1;
        public const int StateSettling = 2;

        private readonly HashSet<View> open = new HashSet<View>();
        private readonly List<IDrawerListener> listeners = new List<IDrawerListener>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;

        private static int Absolute(int gravity) => gravity == (int)GravityFlags.Left ? GravityCompat.Start : gravity == (int)GravityFlags.Right ? GravityCompat.End : gravity;

        private View Drawer(int gravity) => Descendants().FirstOrDefault(v => v.Parent == this && v.LayoutParameters is LayoutParams lp && lp.Gravity != 0 && Absolute(lp.Gravity) == Absolute(gravity))
            ?? throw new Java.Lang.IllegalArgumentException($"No drawer view found with gravity {gravity}");

        public virtual bool IsDrawerOpen(int drawerGravity) => open.Contains(Drawer(drawerGravity));
        public virtual void OpenDrawer(int gravity) => SetOpen(Drawer(gravity), true);
        public virtual void CloseDrawer(int gravity) => SetOpen(Drawer(gravity), false);
        public virtual void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

        internal override bool ShowsChild(View child) => !(child.LayoutParameters is LayoutParams lp && lp.Gravity != 0) || open.Contains(child);

        private void SetOpen(View drawer, bool value)
        {
            if (open.Contains(drawer) == value)
                return;
            // On Android a drawer moves through Settling while it animates, and OnDrawerSlide
            // reports many offsets between 0 and 1. In this stub the drawer jumps at once:
            // listeners get one offset, 1 or 0, and the state goes Settling then Idle within this
            // call.
            State(StateSettling);
            if (value)
                open.Add(drawer);
            else
                open.Remove(drawer);
            foreach (var l in listeners.ToList())
            {
                l.OnDrawerSlide(drawer, value ? 1 : 0);
                if (value) l.OnDrawerOpened(drawer); else l.OnDrawerClosed(drawer);
            }
            if (value)
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs());
            else
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs());
            State(StateIdle);
        }

        private void State(int state)
        {
            foreach (var l in listeners.ToList())
                l.OnDrawerStateChanged(state);
            DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(state));
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(IAttributeSet attrs) : base(attrs)
            {
                Gravity = ((attrs as XmlAttributeSet)?.Get("layout_gravity") ?? "").Split('|').Aggregate(0, (g, part) => g | part switch
                {
                    "start" => GravityCompat.Start,
                    "end" => GravityCompat.End,
                    "left" => (int)GravityFlags.Left,
                    "right" => (int)GravityFlags.Right,
                    _ => 0
                });
            }
            public int Gravity { get; set; }
        }

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public class DrawerClosedEventArgs : EventArgs { }

        public class DrawerOpenedEventArgs : EventArgs { }

        public class DrawerStateChangedEventArgs : EventArgs
        {
            public DrawerStateChangedEventArgs(int newState) { NewState = newState; }
            public int NewState { get; set; }
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        private bool refreshing;

        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Raised by the user's pull-down (the host's pull command).</summary>
        public event EventHandler Refresh;

        public virtual bool Refreshing { get => refreshing; set { refreshing = value; RaisePropertyChanged(); } }

        /// <summary>The user's pull-down: unless disabled or already refreshing, the spinner shows and the listener hears it.</summary>
        public void Pull()
        {
            if (!Enabled || refreshing)
                return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>Creates and binds a holder for every item of its adapter (nothing scrolls off screen here); changes are laid out on the main loop.</summary>
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        private Adapter adapter;
        private LayoutManager layout;
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        private bool layoutScheduled;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Adapter GetAdapter() => adapter;
        public virtual LayoutManager GetLayoutManager() => layout;
        /// <summary>
        /// Decorations are only stored in this stub; GetItemOffsets and OnDrawOver are never
        /// called, so they add no spacing or drawing. AndroidX calls both during layout and
        /// drawing.
        /// </summary>
        public virtual void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        public virtual void SetAdapter(Adapter value)
        {
            adapter?.Attached.Remove(this);
            foreach (var h in holders)
                RemoveView(h.ItemView);
            holders.Clear();
            adapter = value;
            adapter?.Attached.Add(this);
            ScheduleLayout();
        }

        public virtual void SetLayoutManager(LayoutManager value)
        {
            layout = value;
            if (value != null)
                value.Recycler = this;
            ScheduleLayout();
        }

        internal void ScheduleLayout()
        {
            if (layoutScheduled)
                return;
            layoutScheduled = true;
            MainLoop.Instance.Enqueue(() =>
            {
                layoutScheduled = false;
                LayoutChildren();
            }, 0);
        }

        /// <summary>Binds every position, making holders for new positions and dropping those past the end.</summary>
        private void LayoutChildren()
        {
            if (adapter == null || layout == null)
                return;
            var count = adapter.ItemCount;
            for (var position = holders.Count; position < count; position++)
            {
                // The view type is always 0 in this stub. AndroidX passes the adapter's
                // GetItemViewType for the position, and different types get separate holders.
                var holder = adapter.OnCreateViewHolder(this, 0);
                holders.Add(holder);
                if (holder.ItemView.Parent is ViewGroup old)
                    old.RemoveView(holder.ItemView);
                AddView(holder.ItemView, position, holder.ItemView.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            }
            while (holders.Count > count)
            {
                RemoveView(holders[holders.Count - 1].ItemView);
                holders.RemoveAt(holders.Count - 1);
            }
            for (var position = 0; position < count; position++)
            {
                holders[position].Position = position;
                adapter.OnBindViewHolder(holders[position], position);
            }
        }

        /// <summary>Makes and binds holders for the inserted positions only; the rows already shown keep what they were bound to, as on Android.</summary>
        internal void InsertRange(int positionStart, int itemCount)
        {
            if (layoutScheduled || adapter == null || layout == null || positionStart > holders.Count)
            {
                ScheduleLayout();
                return;
            }
            for (var position = positionStart; position < positionStart + itemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holders.Insert(position, holder);
                AddView(holder.ItemView, position, holder.ItemView.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            }
            for (var position = 0; position < holders.Count; position++)
                holders[position].Position = position;
            for (var position = positionStart; position < positionStart + itemCount; position++)
                adapter.OnBindViewHolder(holders[position], position);
        }

        public virtual int GetChildLayoutPosition(View child) => holders.FirstOrDefault(h => h.ItemView == child)?.Position ?? NoPosition;
        /// <summary>
        /// In this stub both positions come from the same holder field. In AndroidX they can differ
        /// while adapter changes wait to be laid out, and the adapter position then reflects the
        /// newer data.
        /// </summary>
        public virtual int GetChildAdapterPosition(View child) => GetChildLayoutPosition(child);
        internal ViewHolder HolderAt(int position) => position >= 0 && position < holders.Count ? holders[position] : null;

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Attached = new List<RecyclerView>();

            protected Adapter() { }
            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) { }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged() { foreach (var r in Attached) r.ScheduleLayout(); }
            public void NotifyItemRangeInserted(int positionStart, int itemCount) { foreach (var r in Attached) r.InsertRange(positionStart, itemCount); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int Position = NoPosition;

            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) { }

            public View ItemView { get; set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Recycler;
            public virtual bool AutoMeasureEnabled { get; set; } = true;
            public virtual int ChildCount => Recycler?.ChildCount ?? 0;
            public virtual View FindViewByPosition(int position) => Recycler?.HolderAt(position)?.ItemView;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state) { }
        }

        public class State : Java.Lang.Object { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        /// <summary>
        /// The context and reverseLayout arguments are ignored, and Orientation is only stored.
        /// Children are never laid out along it, and items never appear in reverse. AndroidX's
        /// manager uses both to position and order the rows.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }

        public int Orientation { get; set; }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionNone = -2;
        internal event EventHandler Changed;

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.IllegalStateException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new Java.Lang.IllegalStateException("Required method destroyItem was not overridden");
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual int GetItemPosition(Java.Lang.Object @object) => -1;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Keeps the current page and one page on each side instantiated, as Android's default does; only the current page is shown.</summary>
    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateSettling = 2;
        private const int OffscreenPageLimit = 1;

        private PagerAdapter adapter;
        private readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
        private int current;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        public virtual PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.Changed -= OnChanged;
                    foreach (var pair in items.ToList())
                        adapter.DestroyItem(this, pair.Key, pair.Value);
                    items.Clear();
                }
                adapter = value;
                current = 0;
                if (adapter != null)
                    adapter.Changed += OnChanged;
                Populate();
            }
        }

        /// <summary>Shows the page (settling, then idle, as a swipe does).</summary>
        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            // smoothScroll is ignored in this stub, and every change reports Settling and then
            // Idle. On Android the flag chooses between an animated scroll and a direct jump to
            // the page.
            if (adapter == null || adapter.Count == 0)
                return;
            item = Math.Clamp(item, 0, adapter.Count - 1);
            if (item == current)
                return;
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(ScrollStateSettling));
            current = item;
            Populate();
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(ScrollStateIdle));
        }

        private void OnChanged(object sender, EventArgs e)
        {
            foreach (var pair in items.ToList())
                if (pair.Key >= adapter.Count || adapter.GetItemPosition(pair.Value) == PagerAdapter.PositionNone)
                {
                    adapter.DestroyItem(this, pair.Key, pair.Value);
                    items.Remove(pair.Key);
                }
            current = Math.Min(current, Math.Max(0, adapter.Count - 1));
            Populate();
        }

        private void Populate()
        {
            if (adapter == null)
                return;
            var from = Math.Max(0, current - OffscreenPageLimit);
            var to = Math.Min(adapter.Count - 1, current + OffscreenPageLimit);
            foreach (var pair in items.Where(p => p.Key < from || p.Key > to).ToList())
            {
                adapter.DestroyItem(this, pair.Key, pair.Value);
                items.Remove(pair.Key);
            }
            for (var i = from; i <= to; i++)
                if (!items.ContainsKey(i))
                    items[i] = adapter.InstantiateItem(this, i);
        }

        internal override bool ShowsChild(View child) =>
            adapter == null || !items.TryGetValue(current, out var page) || adapter.IsViewFromObject(child, page);

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; set; }
        }
    }
}
