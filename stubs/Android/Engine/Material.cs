// Stand-in for Xamarin.Google.Android.Material (BottomSheet aside) and Plugin.CurrentActivity: snackbars kept for the host, the navigation drawer's menu, tabs, text fields, floating button, app bar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Engine;

namespace Google.Android.Material.Snackbar
{
    public abstract class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        public int Duration { get; set; }
        public bool IsShown => AndroidRuntime.Snackbars.Contains(this);

        /// <summary>Shows the bar; like Android's SnackbarManager, a new bar replaces the one showing, and a timed one goes away after its time.</summary>
        public virtual void Show()
        {
            foreach (var other in AndroidRuntime.Snackbars.ToList())
                other.Dismiss();
            AndroidRuntime.Snackbars.Add((Snackbar)this);
            if (Duration != LengthIndefinite)
                MainLoop.Instance.Enqueue(Dismiss, Duration == LengthLong ? 2750 : Duration == LengthShort ? 1500 : Duration, false);
        }

        public virtual void Dismiss() => AndroidRuntime.Snackbars.Remove((Snackbar)this);
    }

    /// <summary>A snackbar: its text and action button, for the host to read and press.</summary>
    public class Snackbar : BaseTransientBottomBar
    {
        private Snackbar(View view, string text, int duration)
        {
            View = view;
            Text = text;
            Duration = duration;
        }

        public View View { get; }
        public string Text { get; }
        public string ActionText { get; private set; }
        private Action<View> action;

        /// <summary>
        /// Android's make walks up from the view to a CoordinatorLayout or the window's content
        /// frame and throws only when none is found; here the view is kept as given and only null
        /// throws.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view ?? throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view."), text, duration);

        /// <summary>
        /// Android's setAction hides the action button when the text is empty or the listener is
        /// null; here both are kept and ActionText is set regardless.
        /// </summary>
        public Snackbar SetAction(string text, Action<View> clickHandler) { ActionText = text; action = clickHandler; return this; }
        public Snackbar SetAction(int resId, Action<View> clickHandler) => SetAction(View.Resources.GetString(resId), clickHandler);

        /// <summary>Presses the action button: runs the action, then the bar goes away (as Android's does).</summary>
        public void PressAction()
        {
            action?.Invoke(View);
            Dismiss();
        }

        public override string ToString() => Text;
    }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>The drawer's navigation: headers above a menu; selecting an item raises NavigationItemSelected and checks it when handled.</summary>
    public class NavigationView : FrameLayout
    {
        private readonly LinearLayout headers;

        public NavigationView(Context context) : this(context, null) { }
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            headers = new LinearLayout(context) { Orientation = Orientation.Vertical };
            AddView(headers);
            Menu = new Menu(context);
            Menu.SetCallback(Select);
            if ((attrs as XmlAttributeSet)?.Get("menu") is { } menu && ResourceTable.ParseReference(menu) is var menuId && menuId != 0)
                InflateMenu(menuId);
            if ((attrs as XmlAttributeSet)?.Get("headerLayout") is { } header && ResourceTable.ParseReference(header) is var headerId && headerId != 0)
                InflateHeaderView(headerId);
        }
        protected NavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public virtual Menu Menu { get; }

        public virtual void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);
        public virtual View InflateHeaderView(int res)
        {
            var view = LayoutInflater.From(Context).Inflate(res, headers, false);
            headers.AddView(view);
            return view;
        }

        private bool Select(IMenuItem item)
        {
            var e = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, e);
            var handled = NavigationItemSelected != null && e.Handled;
            if (handled && item.IsCheckable)
                item.SetChecked(true);
            return handled;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; set; }
        }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>Tabs named by a ViewPager's page titles; a tap on a tab shows its page.</summary>
    public class TabLayout : HorizontalScrollView
    {
        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected TabLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ViewPager ViewPager { get; private set; }

        /// <summary>
        /// Tabs are built once: unlike Android's TabLayout, nothing follows later adapter changes,
        /// and paging does not move the selected tab.
        /// </summary>
        public virtual void SetupWithViewPager(ViewPager viewPager)
        {
            ViewPager = viewPager;
            RemoveAllViews();
            for (var i = 0; i < (viewPager?.Adapter?.Count ?? 0); i++)
            {
                var position = i;
                var tab = new TextView(Context) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() };
                tab.Click += (s, e) => viewPager.SetCurrentItem(position, true);
                AddView(tab);
            }
        }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        private string error;

        public TextInputLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual bool ErrorEnabled { get; set; }
        public virtual bool PasswordVisibilityToggleEnabled { get; set; }
        public virtual int PasswordVisibilityToggleDrawable { get; private set; }
        public virtual ColorStateList PasswordVisibilityToggleTintList { get; private set; }

        /// <summary>Setting an error turns errors on, as Material's does; null clears it.</summary>
        public virtual string Error
        {
            get => ErrorEnabled ? error : null;
            set
            {
                error = value;
                // Material enables errors only for non-empty text, ignoring an empty error while
                // errors are off; here any non-null value, even an empty string, turns them on.
                if (value != null)
                    ErrorEnabled = true;
                RaisePropertyChanged();
            }
        }

        public virtual void SetPasswordVisibilityToggleDrawable(int id) => PasswordVisibilityToggleDrawable = id;
        public virtual void SetPasswordVisibilityToggleTintList(ColorStateList tintList) => PasswordVisibilityToggleTintList = tintList;
    }

    public class TextInputEditText : AndroidX.AppCompat.Widget.AppCompatEditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FloatingActionButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        protected AppBarLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            private WeakReference<Activity> activity;

            public Activity Activity
            {
                get => activity != null && activity.TryGetTarget(out var a) ? a : null;
                set => activity = value == null ? null : new WeakReference<Activity>(value);
            }
        }

        public static ICurrentActivity Current { get; set; } = new CurrentActivityImplementation();
    }
}
