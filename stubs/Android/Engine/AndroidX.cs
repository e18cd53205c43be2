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
        internal bool Added, Removing;
        internal int BackStackNesting;
        private FragmentManager childManager;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Bundle Arguments { get; set; }
        public FragmentActivity Activity => FragmentManager?.Host;
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public FragmentManager ParentFragmentManager => FragmentManager;
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(Activity, this);
        public Fragment ParentFragment => FragmentManager?.Parent;
        public Resources Resources => Context?.Resources ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to a context.");
        public View View { get; private set; }
        public int Id => ContainerId;
        public string Tag { get; internal set; }
        public bool IsAdded => Added && FragmentManager != null;
        public bool IsDetached => false;
        public bool IsRemoving => Removing;
        public bool IsResumed => State == Resumed;
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible;
        public bool IsInLayout => false;
        public bool HasOptionsMenu { get; set; }
        public bool RetainInstance { get; set; }
        public bool UserVisibleHint { get; set; } = true;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to an activity.");
        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to a context.");
        public View RequireView() => View ?? throw new Java.Lang.IllegalStateException($"Fragment {this} did not return a View from onCreateView().");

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
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public Java.Lang.ICharSequence GetText(int resId) => Resources.GetText(resId);
        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
        public virtual void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);

        /// <summary>The result comes back to this fragment (Android routes it by the request code).</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            RequireActivity().PendingResultFragment = this;
            Activity.StartActivityForResult(intent, requestCode);
        }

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
                        OnCreate(null);
                        break;
                    case Created:
                        State = ActivityCreated;
                        CreateView();
                        OnActivityCreated(null);
                        childManager?.DispatchState(ActivityCreated);
                        break;
                    case ActivityCreated:
                        State = Started;
                        OnStart();
                        childManager?.DispatchState(Started);
                        break;
                    case Started:
                        State = Resumed;
                        OnResume();
                        childManager?.DispatchState(Resumed);
                        break;
                }
            }
            while (State > target)
            {
                switch (State)
                {
                    case Resumed:
                        childManager?.DispatchState(Started);
                        OnPause();
                        State = Started;
                        break;
                    case Started:
                        childManager?.DispatchState(ActivityCreated);
                        OnStop();
                        State = ActivityCreated;
                        break;
                    case ActivityCreated:
                        childManager?.DispatchState(Created);
                        OnDestroyView();
                        if (View?.Parent is ViewGroup parent)
                            parent.RemoveView(View);
                        View = null;
                        State = Created;
                        break;
                    case Created:
                        childManager?.DispatchState(Initializing);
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
            if (IsHidden)
                View.Visibility = ViewStates.Gone;
            OnViewCreated(View, null);
        }

        public override string ToString() => $"{GetType().Name}{{id=0x{ContainerId:x}{(Tag != null ? " tag=" + Tag : "")}}}";
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager manager;
        internal Fragment PendingResultFragment;

        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual FragmentManager SupportFragmentManager => manager ??= new FragmentManager(this, null);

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
                case State.Started: SupportFragmentManager.DispatchState(Fragment.ActivityCreated); SupportFragmentManager.DispatchState(Fragment.Started); break;
                case State.Resumed: SupportFragmentManager.DispatchState(Fragment.Resumed); break;
                case State.Paused: SupportFragmentManager.DispatchState(Fragment.Started); break;
                case State.Stopped: SupportFragmentManager.DispatchState(Fragment.ActivityCreated); break;
                case State.Destroyed: SupportFragmentManager.DispatchState(Fragment.Initializing); break;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item) =>
            SupportFragmentManager.Added.Where(f => f.HasOptionsMenu && !f.IsHidden).Any(f => f.OnOptionsItemSelected(item));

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

        internal FragmentManager(FragmentActivity host, Fragment parent)
        {
            Host = host;
            Parent = parent;
        }

        internal FragmentActivity Host { get; }
        internal Fragment Parent { get; }

        public event EventHandler BackStackChanged;

        public IList<Fragment> Fragments => Added.ToList();
        public int BackStackEntryCount => backStack.Count;
        public bool IsDestroyed => state == Fragment.Initializing && Host.IsDestroyed;
        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.ContainerId == id);
        public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag);

        internal ViewGroup FindContainer(int id) => Parent != null ? Parent.View?.FindViewById<ViewGroup>(id) : Host.FindViewById<ViewGroup>(id);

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
        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (pending.Count > 0)
            {
                var next = pending[0];
                pending.RemoveAt(0);
                next();
                any = true;
            }
            return any;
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
                case "remove" when reverse:
                    Add(f, op.ContainerId, op.Tag);
                    break;
                case "remove" when !reverse:
                case "add" when reverse:
                    Remove(f);
                    break;
                case "replace" when !reverse:
                    op.Removed.Clear();
                    foreach (var old in Added.Where(a => a.ContainerId == op.ContainerId && a != f).ToList())
                    {
                        op.Removed.Add(old);
                        Remove(old);
                    }
                    Add(f, op.ContainerId, op.Tag);
                    break;
                case "replace":
                    Remove(f);
                    foreach (var old in op.Removed)
                        Add(old, op.ContainerId, old.Tag);
                    break;
                case "hide" when !reverse:
                case "show" when reverse:
                    SetHidden(f, true);
                    break;
                case "show" when !reverse:
                case "hide" when reverse:
                    SetHidden(f, false);
                    break;
            }
        }

        private void Add(Fragment f, int containerId, string tag)
        {
            if (Added.Contains(f))
                return;
            f.FragmentManager = this;
            f.ContainerId = containerId;
            f.Tag = tag ?? f.Tag;
            f.Added = true;
            f.Removing = false;
            Added.Add(f);
        }

        private void Remove(Fragment f)
        {
            f.Added = false;
            f.Removing = true;
            Added.Remove(f);
        }

        private static void SetHidden(Fragment f, bool hidden)
        {
            if (f.IsHidden == hidden)
                return;
            f.IsHidden = hidden;
            if (f.View != null)
                f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            f.OnHiddenChanged(hidden);
        }

        /// <summary>Moves the fragments of a transaction to where they belong now: removed ones down first, added ones up.</summary>
        private void Settle(BackStackRecord record)
        {
            var touched = record.Ops.Select(o => o.Fragment).Concat(record.Ops.SelectMany(o => o.Removed)).Distinct().ToList();
            foreach (var f in touched.Where(f => !f.Added))
            {
                if (f.FragmentManager == null)
                    continue;
                f.MoveTo(Target(f));
                if (f.State == Fragment.Initializing)
                    f.Removing = false;
            }
            foreach (var f in touched.Where(f => f.Added))
                f.MoveTo(Target(f));
            (Host as AndroidX.AppCompat.App.AppCompatActivity)?.InvalidateOptionsMenu();
        }

        public interface IBackStackEntry : IJavaObject
        {
            string Name { get; }
            int Id { get; }
        }

        internal sealed class BackStackRecord : Java.Lang.Object, IBackStackEntry
        {
            public string Name { get; set; }
            public int Id { get; set; }
            public readonly List<Op> Ops = new List<Op>();

            public sealed class Op
            {
                public string Command;
                public int ContainerId;
                public Fragment Fragment;
                public string Tag;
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

        private FragmentTransaction Op(string command, int containerId, Fragment fragment, string tag)
        {
            record.Ops.Add(new FragmentManager.BackStackRecord.Op { Command = command, ContainerId = containerId, Fragment = fragment, Tag = tag });
            return this;
        }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", containerViewId, fragment, null);
        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op("add", containerViewId, fragment, tag);
        public virtual FragmentTransaction Add(Fragment fragment, string tag) => Op("add", 0, fragment, tag);
        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", containerViewId, fragment, null);
        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op("replace", containerViewId, fragment, tag);
        public virtual FragmentTransaction Remove(Fragment fragment) => Op("remove", fragment.ContainerId, fragment, fragment.Tag);
        public virtual FragmentTransaction Hide(Fragment fragment) => Op("hide", fragment.ContainerId, fragment, fragment.Tag);
        public virtual FragmentTransaction Show(Fragment fragment) => Op("show", fragment.ContainerId, fragment, fragment.Tag);
        public virtual FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public virtual FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
        public virtual FragmentTransaction SetTransition(int transit) => this;
        public virtual FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;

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

        public virtual int CommitAllowingStateLoss() => Commit();

        public virtual void CommitNow()
        {
            committed = true;
            manager.ExecutePendingTransactions();
            manager.Execute(record, false);
        }

        public virtual void CommitNowAllowingStateLoss() => CommitNow();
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
            actionBar = toolbar == null ? null : new ToolbarActionBar(this, toolbar);
            toolbar?.Menu.SetCallback(item => OnOptionsItemSelected(item));
            InvalidateOptionsMenu();
        }

        public virtual void InvalidateOptionsMenu()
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
                foreach (var f in SupportFragmentManager.Added.Where(f => f.HasOptionsMenu && !f.IsHidden && f.State >= Fragment.Created))
                    f.OnCreateOptionsMenu(menu, MenuInflater);
            }, 0);
        }

        public virtual void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
        public virtual bool OnSupportNavigateUp() => false;
        public virtual AppCompatDelegate Delegate { get; } = new AppCompatDelegate();
    }

    public class AppCompatDelegate : Java.Lang.Object
    {
        public static int DefaultNightMode { get; set; }
        public const int ModeNightNo = 1;
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract string Title { get; set; }
        public abstract bool IsShowing { get; }
        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
        public abstract void SetDisplayShowTitleEnabled(bool showTitle);
        public abstract void SetDisplayShowHomeEnabled(bool showHome);
        public virtual void SetHomeButtonEnabled(bool enabled) { }
        public virtual void SetHomeAsUpIndicator(int resId) { }
        public virtual bool CollapseActionView() => false;
        public abstract void Show();
        public abstract void Hide();
        public virtual void SetTitle(int resId) { }
    }

    internal sealed class ToolbarActionBar : ActionBar
    {
        private readonly AppCompatActivity activity;
        public readonly Toolbar Toolbar;
        private bool showTitle = true, homeAsUp;

        public ToolbarActionBar(AppCompatActivity activity, Toolbar toolbar)
        {
            this.activity = activity;
            Toolbar = toolbar;
            toolbar.NavigationClick += (s, e) =>
            {
                if (homeAsUp)
                    activity.OnOptionsItemSelected(new Android.Views.MenuItem(toolbar.Menu, 0, Android.Resource.Id.Home, 0, null));
            };
            if (toolbar.Title == null)
                toolbar.Title = activity.Title;
        }

        public override string Title { get => Toolbar.Title; set => Toolbar.Title = value; }
        public override bool IsShowing => Toolbar.Visibility == ViewStates.Visible;
        public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => homeAsUp = showHomeAsUp;
        public override void SetDisplayShowTitleEnabled(bool value) { showTitle = value; Toolbar.TitleShown = value; }
        public override void SetDisplayShowHomeEnabled(bool showHome) { }
        public override void SetHomeButtonEnabled(bool enabled) => homeAsUp |= enabled;
        public override void SetHomeAsUpIndicator(int resId) => Toolbar.SetNavigationIcon(resId);
        public override void SetTitle(int resId) => Title = activity.GetString(resId);
        public override void Show() => Toolbar.Visibility = ViewStates.Visible;
        public override void Hide() => Toolbar.Visibility = ViewStates.Gone;
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        private readonly Activity activity;
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout;

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.activity = activity;
            this.drawerLayout = drawerLayout;
        }

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : this(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
            toolbar.NavigationClick += (s, e) => Toggle();
        }

        public virtual bool DrawerIndicatorEnabled { get; set; } = true;
        public virtual void SyncState() { }

        private void Toggle()
        {
            if (drawerLayout.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start))
                drawerLayout.CloseDrawer(AndroidX.Core.View.GravityCompat.Start);
            else
                drawerLayout.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item?.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled)
                return false;
            Toggle();
            return true;
        }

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

        public virtual void SetView(View view) => SetContentView(view);

        public virtual Button GetButton(int whichButton)
        {
            var button = Buttons.FirstOrDefault(b => b.Which == whichButton);
            if (button == null)
                return null;
            var view = new Button(Context) { Text = button.Text };
            view.Click += (s, e) => button.Press();
            return view;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertParams p;
            public Builder(Context context) : this(context, 0) { }
            public Builder(Context context, int themeResId) { p = new AlertParams(context); }
            public Context Context => p.Context;
            public virtual Builder SetTitle(int titleId) { p.Title = p.Context.GetString(titleId); return this; }
            public virtual Builder SetTitle(string title) { p.Title = title; return this; }
            public virtual Builder SetMessage(int messageId) { p.Message = p.Context.GetString(messageId); return this; }
            public virtual Builder SetMessage(string message) { p.Message = message; return this; }
            public virtual Builder SetCancelable(bool cancelable) { p.Cancelable = cancelable; return this; }
            public virtual Builder SetView(View view) { p.View = view; return this; }
            public virtual Builder SetView(int layoutResId) { p.View = LayoutInflater.From(p.Context).Inflate(layoutResId, null); return this; }
            public virtual Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonPositive, p.Context.GetString(textId), handler);
            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonPositive, text, handler);
            public virtual Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonNegative, p.Context.GetString(textId), handler);
            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonNegative, text, handler);
            public virtual Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonNeutral, p.Context.GetString(textId), handler);
            public virtual Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Dialog.ButtonNeutral, text, handler);
            public virtual Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { p.SetItems(items, -1, handler, true); return this; }
            public virtual Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { p.SetItems(items, checkedItem, handler, false); return this; }
            public virtual Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { p.DismissListener = listener; return this; }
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
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int resId) => context.Resources.GetDrawable(resId);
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

    public class AppCompatImageButton : ImageButton
    {
        public AppCompatImageButton(Context context) : base(context) { }
        public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AppCompatImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context) { }
        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AppCompatCheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatRadioButton : RadioButton
    {
        public AppCompatRadioButton(Context context) : base(context) { }
        public AppCompatRadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AppCompatRadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatSpinner : Spinner
    {
        public AppCompatSpinner(Context context) : base(context) { }
        public AppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AppCompatSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SwitchCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SwitchCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>A toolbar: title, navigation button and a menu whose items the host can select.</summary>
    public class Toolbar : ViewGroup
    {
        private string title;

        public Toolbar(Context context) : base(context) { Menu = new Android.Views.Menu(context); }
        public Toolbar(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Menu = new Android.Views.Menu(context);
            if ((attrs as XmlAttributeSet)?.Get("title") is { } t)
                title = ResourceTable.Resolve(t);
        }
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public string Title { get => title; set { title = value; RaisePropertyChanged(); } }
        public string Subtitle { get; set; }
        internal bool TitleShown = true;
        public Android.Graphics.Drawables.Drawable NavigationIcon { get; set; }
        public Android.Views.Menu Menu { get; }

        public void SetTitle(int resId) => Title = Context.GetString(resId);
        public void SetTitleTextColor(Color color) { }
        public void SetNavigationIcon(int resId) => NavigationIcon = resId == 0 ? null : new Android.Graphics.Drawables.ResourceDrawable(resId);
        public void SetNavigationOnClickListener(View.IOnClickListener listener) => NavigationClick += (s, e) => listener.OnClick(this);

        public virtual void InflateMenu(int resId)
        {
            new MenuInflater(Context).Inflate(resId, Menu);
            Menu.SetCallback(item =>
            {
                var e = new MenuItemClickEventArgs(true, item);
                MenuItemClick?.Invoke(this, e);
                return MenuItemClick != null && e.Handled;
            });
        }

        /// <summary>A tap on the navigation button.</summary>
        public bool PerformNavigationClick()
        {
            NavigationClick?.Invoke(this, new NavigationClickEventArgs());
            return NavigationClick != null;
        }

        public class NavigationClickEventArgs : EventArgs { }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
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

        public float CardElevation { get; set; }
        public float Radius { get; set; }
        public bool UseCompatPadding { get; set; }
        public void SetCardBackgroundColor(Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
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
        public static ColorStateList GetColorStateList(Context context, int id) => context.Resources.GetColorStateList(id);
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        /// <summary>True only after a refusal, and nobody refuses here.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Grant(permissions);
            activity.RequestPermissions(permissions, requestCode);
        }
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
        public static void SetElevation(Android.Views.View view, float elevation) => view.Elevation = elevation;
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

        public bool FillViewport { get; set; }

        /// <summary>Scrolling reports the new and old position.</summary>
        public override void ScrollTo(int x, int y)
        {
            var oldX = ScrollX;
            var oldY = ScrollY;
            base.ScrollTo(x, y);
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, x, y, oldX, oldY));
        }

        /// <summary>Scrolls to the top or to the bottom of the content (its child's bottom less the view's height).</summary>
        public virtual bool FullScroll(FocusSearchDirection direction)
        {
            ScrollTo(ScrollX, direction == FocusSearchDirection.Up ? 0 : Math.Max(0, (GetChildAt(0)?.Bottom ?? 0) - Height));
            return true;
        }

        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(NestedScrollView v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                V = v; ScrollX = scrollX; ScrollY = scrollY; OldScrollX = oldScrollX; OldScrollY = oldScrollY;
            }
            public NestedScrollView V { get; }
            public int ScrollX { get; set; }
            public int ScrollY { get; set; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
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
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;

        private readonly HashSet<View> open = new HashSet<View>();
        private readonly List<IDrawerListener> listeners = new List<IDrawerListener>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DrawerLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;
        public event EventHandler<DrawerSlideEventArgs> DrawerSlide;

        public int LockMode { get; private set; }

        private View Drawer(int gravity) => Descendants().Skip(1).Where(v => v.Parent == this).FirstOrDefault(v =>
            v.LayoutParameters is LayoutParams lp && (lp.Gravity == gravity ||
                (gravity == GravityCompat.Start || gravity == (int)GravityFlags.Left) && (lp.Gravity == GravityCompat.Start || lp.Gravity == (int)GravityFlags.Left) ||
                (gravity == GravityCompat.End || gravity == (int)GravityFlags.Right) && (lp.Gravity == GravityCompat.End || lp.Gravity == (int)GravityFlags.Right)));

        public virtual bool IsDrawerOpen(int drawerGravity) => Drawer(drawerGravity) is { } d && open.Contains(d);
        public virtual bool IsDrawerOpen(View drawer) => open.Contains(drawer);
        public virtual void OpenDrawer(int gravity) => SetOpen(Drawer(gravity), true);
        public virtual void OpenDrawer(View drawerView) => SetOpen(drawerView, true);
        public virtual void CloseDrawer(int gravity) => SetOpen(Drawer(gravity), false);
        public virtual void CloseDrawer(View drawerView) => SetOpen(drawerView, false);
        public virtual void CloseDrawers() { foreach (var d in open.ToList()) SetOpen(d, false); }
        public virtual void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);
        public virtual void RemoveDrawerListener(IDrawerListener listener) => listeners.Remove(listener);
        public virtual void SetDrawerLockMode(int lockMode) => LockMode = lockMode;

        internal override bool ShowsChild(View child) => !(child.LayoutParameters is LayoutParams lp && lp.Gravity != 0) || open.Contains(child);

        private void SetOpen(View drawer, bool value)
        {
            if (drawer == null)
                throw new Java.Lang.IllegalArgumentException("No drawer view found with gravity");
            if (open.Contains(drawer) == value)
                return;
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
            DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(drawer, value ? 1 : 0));
            if (value)
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
            else
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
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
            public LayoutParams(int width, int height) : base(width, height) { }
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

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public class DrawerSlideEventArgs : EventArgs
        {
            public DrawerSlideEventArgs(View drawerView, float slideOffset) { DrawerView = drawerView; SlideOffset = slideOffset; }
            public View DrawerView { get; }
            public float SlideOffset { get; }
        }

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

        public event EventHandler Refresh;

        public virtual bool Refreshing { get => refreshing; set { refreshing = value; RaisePropertyChanged(); } }
        public virtual void SetColorSchemeResources(params int[] colorResIds) { }
        public virtual void SetColorSchemeColors(params int[] colors) { }

        /// <summary>The user's pull-down: shows the spinner and raises Refresh.</summary>
        public void PerformRefresh()
        {
            if (!Enabled || Refreshing)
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
        public const int Horizontal = 0;
        public const int Vertical = 1;

        private Adapter adapter;
        private LayoutManager layout;
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        private bool layoutScheduled;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool HasFixedSize { get; private set; }
        public virtual void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;
        public virtual Adapter GetAdapter() => adapter;
        public virtual LayoutManager GetLayoutManager() => layout;
        public virtual int ItemDecorationCount => decorations.Count;
        public virtual void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
        public virtual void RemoveItemDecoration(ItemDecoration decor) => decorations.Remove(decor);
        public virtual void SetItemAnimator(ItemAnimator animator) { }

        public virtual void SetAdapter(Adapter value)
        {
            adapter?.Attached.Remove(this);
            foreach (var h in holders)
                RemoveView(h.ItemView);
            holders.Clear();
            adapter = value;
            adapter?.Attached.Add(this);
            adapter?.OnAttachedToRecyclerView(this);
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

        /// <summary>Binds every position: holders are kept per position when the view type matches, made anew otherwise.</summary>
        private void LayoutChildren()
        {
            if (adapter == null || layout == null)
                return;
            var count = adapter.ItemCount;
            for (var position = 0; position < count; position++)
            {
                var type = adapter.GetItemViewType(position);
                var holder = position < holders.Count ? holders[position] : null;
                if (holder == null || holder.ItemViewType != type)
                {
                    if (holder != null)
                    {
                        RemoveView(holder.ItemView);
                        adapter.OnViewRecycled(holder);
                    }
                    holder = adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                    holder.Owner = this;
                    if (position < holders.Count)
                        holders[position] = holder;
                    else
                        holders.Add(holder);
                    if (holder.ItemView.Parent is ViewGroup old)
                        old.RemoveView(holder.ItemView);
                    AddView(holder.ItemView, position, holder.ItemView.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
                }
                holder.Position = position;
                adapter.OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            }
            while (holders.Count > count)
            {
                var extra = holders[holders.Count - 1];
                holders.RemoveAt(holders.Count - 1);
                RemoveView(extra.ItemView);
                adapter.OnViewRecycled(extra);
                extra.Position = NoPosition;
            }
        }

        public virtual int GetChildLayoutPosition(View child) => holders.FirstOrDefault(h => h.ItemView == child)?.Position ?? NoPosition;
        public virtual int GetChildAdapterPosition(View child) => GetChildLayoutPosition(child);
        public virtual ViewHolder GetChildViewHolder(View child) => holders.FirstOrDefault(h => h.ItemView == child);
        public virtual ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < holders.Count ? holders[position] : null;
        public virtual ViewHolder FindViewHolderForLayoutPosition(int position) => FindViewHolderForAdapterPosition(position);
        public virtual void ScrollToPosition(int position) => layout?.ScrollToPosition(position);
        public virtual void SmoothScrollToPosition(int position) => layout?.ScrollToPosition(position);

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Attached = new List<RecyclerView>();

            protected Adapter() { }
            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) { }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => NoPosition;
            public bool HasStableIds { get; set; }
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnViewRecycled(ViewHolder holder) { }

            private void Changed() { foreach (var r in Attached) r.ScheduleLayout(); }
            public void NotifyDataSetChanged() => Changed();
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemInserted(int position) => Changed();
            public void NotifyItemRemoved(int position) => Changed();
            public void NotifyItemMoved(int fromPosition, int toPosition) => Changed();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal RecyclerView Owner;
            internal int Position = NoPosition;

            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) { }

            public View ItemView { get; set; }
            public int AdapterPosition => Position;
            public int LayoutPosition => Position;
            public int BindingAdapterPosition => Position;
            public int AbsoluteAdapterPosition => Position;
            public int ItemViewType { get; internal set; }
            public long ItemId => Owner?.adapter?.GetItemId(Position) ?? NoPosition;
            public bool IsRecyclable { get; set; } = true;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Recycler;
            public virtual bool AutoMeasureEnabled { get; set; } = true;
            public virtual int ChildCount => Recycler?.ChildCount ?? 0;
            public virtual int ItemCount => Recycler?.adapter?.ItemCount ?? 0;
            public virtual View GetChildAt(int index) => Recycler?.GetChildAt(index);
            public virtual View FindViewByPosition(int position) => Recycler?.FindViewHolderForAdapterPosition(position)?.ItemView;
            public virtual void ScrollToPosition(int position) { }
            public virtual bool CanScrollVertically() => false;
            public virtual bool CanScrollHorizontally() => false;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
            public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state) { }
        }

        public abstract class ItemAnimator : Java.Lang.Object { }

        public class State : Java.Lang.Object
        {
            public int ItemCount { get; internal set; }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(IAttributeSet attrs) : base(attrs) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; ReverseLayout = reverseLayout; }

        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
        public bool StackFromEnd { get; set; }
        public int FirstVisiblePosition { get; private set; }

        public override bool CanScrollVertically() => Orientation == Vertical;
        public override bool CanScrollHorizontally() => Orientation == Horizontal;

        /// <summary>Every laid-out item counts as visible (nothing is off screen here); scrolling moves the first one.</summary>
        public override void ScrollToPosition(int position) => FirstVisiblePosition = Math.Clamp(position, 0, Math.Max(0, ItemCount - 1));
        public virtual void ScrollToPositionWithOffset(int position, int offset) => ScrollToPosition(position);
        public virtual int FindFirstVisibleItemPosition() => ItemCount == 0 ? RecyclerView.NoPosition : FirstVisiblePosition;
        public virtual int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();
        public virtual int FindLastVisibleItemPosition() => ItemCount - 1;
        public virtual int FindLastCompletelyVisibleItemPosition() => ItemCount - 1;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;
        internal event EventHandler Changed;

        protected PagerAdapter() { }
        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.IllegalStateException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new Java.Lang.IllegalStateException("Required method destroyItem was not overridden");
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual float GetPageWidth(int position) => 1;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Keeps the current page and OffscreenPageLimit pages on each side instantiated; only the current page is shown.</summary>
    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private PagerAdapter adapter;
        private readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
        private int current;
        private readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;
        internal event EventHandler AdapterChanged;

        public virtual int OffscreenPageLimit { get; set; } = 1;
        public virtual int PageMargin { get; set; }
        public virtual int CurrentItem { get => current; set => SetCurrentItem(value, true); }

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
                AdapterChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
        public virtual void RemoveOnPageChangeListener(IOnPageChangeListener listener) => listeners.Remove(listener);

        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
                return;
            item = Math.Clamp(item, 0, adapter.Count - 1);
            if (item == current && items.ContainsKey(item))
                return;
            ScrollState(ScrollStateSettling);
            current = item;
            Populate();
            foreach (var l in listeners.ToList())
            {
                l.OnPageScrolled(item, 0, 0);
                l.OnPageSelected(item);
            }
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0, 0));
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            ScrollState(ScrollStateIdle);
        }

        private void ScrollState(int state)
        {
            foreach (var l in listeners.ToList())
                l.OnPageScrollStateChanged(state);
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(state));
        }

        private void OnChanged(object sender, EventArgs e)
        {
            foreach (var pair in items.ToList())
            {
                var position = adapter.GetItemPosition(pair.Value);
                if (position == PagerAdapter.PositionNone || pair.Key >= adapter.Count)
                {
                    adapter.DestroyItem(this, pair.Key, pair.Value);
                    items.Remove(pair.Key);
                }
            }
            if (current >= adapter.Count)
                current = Math.Max(0, adapter.Count - 1);
            Populate();
        }

        private void Populate()
        {
            if (adapter == null)
                return;
            adapter.StartUpdate(this);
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
            if (items.TryGetValue(current, out var primary))
                adapter.SetPrimaryItem(this, current, primary);
            adapter.FinishUpdate(this);
        }

        internal override bool ShowsChild(View child) =>
            adapter == null || !items.TryGetValue(current, out var page) || adapter.IsViewFromObject(child, page);

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
            void OnPageScrollStateChanged(int state);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; set; }
        }
    }
}
