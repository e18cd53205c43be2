// Stand-in for Mono.Android's Android.Views: the view tree (values kept, events raised, nothing drawn), layout inflation from the app's layout XML, menus from its menu XML.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Engine;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Start = 8388611, End = 8388613 }

    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }
    public enum MotionEventActions { Down = 0, Up = 1 }
    public enum OverScrollMode { Always = 0, IfContentScrolls = 1, Never = 2 }
    public enum FocusSearchDirection { Up = 33, Down = 130 }
    [Flags]
    public enum SoftInput { StateUnspecified = 0, StateAlwaysHidden = 3 }

    /// <summary>A view: keeps what is set on it and raises its events; reports property changes for bindings.</summary>
    public class View : Java.Lang.Object, INotifyPropertyChanged
    {
        /// <summary>
        /// All views of every window share this one observer. On Android, each attached window has
        /// its own observer.
        /// </summary>
        private static readonly ViewTreeObserver observer = new ViewTreeObserver();
        private ViewStates visibility;
        private bool enabled = true;
        private bool selected;
        private ViewGroup.LayoutParams layoutParams;
        private IOnTouchListener touchListener;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            Context = context;
            ApplyAttributes(attrs);
        }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public Context Context { get; private set; }
        public virtual Resources Resources => Context?.Resources ?? Resources.Instance;
        public ViewGroup Parent { get; internal set; }
        public View RootView => Parent?.RootView ?? this;
        public virtual int Id { get; set; } = -1;
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility
        {
            get => visibility;
            set { if (visibility != value) { visibility = value; RaisePropertyChanged(); RequestLayout(); } }
        }
        public virtual bool Enabled
        {
            get => enabled;
            set { if (enabled != value) { enabled = value; RaisePropertyChanged(); } }
        }
        public virtual bool Clickable { get; set; }
        public virtual bool Selected { get => selected; set { selected = value; RaisePropertyChanged(); } }
        public virtual float Rotation { get; set; }
        public virtual float ScaleX { get; set; } = 1;
        public virtual float ScaleY { get; set; } = 1;
        public virtual Drawable Background { get; set; }
        public virtual OverScrollMode OverScrollMode { get; set; }
        public virtual bool HorizontalScrollBarEnabled { get; set; } = true;
        public virtual bool VerticalScrollBarEnabled { get; set; } = true;
        public virtual bool NestedScrollingEnabled { get; set; } = true;
        public virtual LayerType LayerType { get; private set; }
        public virtual ViewTreeObserver ViewTreeObserver => observer;
        /// <summary>
        /// Each call makes a new token object. On Android, every call on an attached view returns
        /// the same token of its window.
        /// </summary>
        public virtual IBinder WindowToken => IsAttachedToWindow ? new WindowTokenBinder() : null;
        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParams;
            set { layoutParams = value; RequestLayout(); }
        }

        public virtual int PaddingLeft { get; private set; }
        public virtual int PaddingTop { get; private set; }
        public virtual int PaddingRight { get; private set; }
        public virtual int PaddingBottom { get; private set; }
        public virtual int ScrollX { get; set; }
        public virtual int ScrollY { get; set; }
        public virtual int Left { get; set; }
        public virtual int Top { get; set; }
        public virtual int Right { get; set; }
        public virtual int Bottom { get; set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        /// <summary>In a window (an activity's content or a showing dialog).</summary>
        public bool IsAttachedToWindow => RootView is ViewGroup g && g.IsWindowRoot;

        /// <summary>Visible itself and in every parent, and in a window.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent is ViewGroup p ? p.ShowsChild(this) && p.IsShown : this is ViewGroup g && g.IsWindowRoot);

        public event EventHandler Click;

        public virtual void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        /// <summary>Raises Click, as a tap does.</summary>
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>A touch: the touch listener first, then the view's own handling (a tap's Up clicks).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => touchListener?.OnTouch(this, e) == true || OnTouchEvent(e);

        /// <summary>
        /// An Up clicks even with no Down before it, and an enabled view clicks whether or not
        /// Clickable is set. Android clicks only a clickable view whose press began on it.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up && Enabled)
                return PerformClick();
            return Clickable;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewById(int id) => id == -1 ? null : Descendants().FirstOrDefault(v => v.Id == id);

        /// <summary>This view and every view under it, depth first.</summary>
        public virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
            RequestLayout();
        }

        public virtual void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new ResourceDrawable(resid);
        public virtual void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;
        /// <summary>
        /// Both methods do nothing, since nothing is drawn or cached here.
        /// </summary>
        public virtual void PostInvalidate() { }
        public virtual void DestroyDrawingCache() { }
        /// <summary>
        /// There is no measure or layout pass. The only effect is that the shared observer's
        /// GlobalLayout runs later on the main loop.
        /// </summary>
        public virtual void RequestLayout() => ViewTreeObserver.ScheduleLayout();
        public virtual void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }

        public Android.Views.Animations.Animation Animation { get; private set; }
        /// <summary>
        /// The animation is only stored; it never runs and never ends by itself, while Android
        /// plays it over the following frames.
        /// </summary>
        public virtual void StartAnimation(Android.Views.Animations.Animation animation) => Animation = animation;
        public virtual void ClearAnimation() => Animation = null;
        public virtual ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>Nothing draws, so a view measures to the exact size asked for and to zero otherwise.</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(widthMeasureSpec) : 0,
                MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(heightMeasureSpec) : 0);

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        /// <summary>The attributes every view reads from its XML: id, visibility, enabled, padding, tag...</summary>
        protected internal virtual void ApplyAttributes(IAttributeSet attrs)
        {
            if (attrs is not XmlAttributeSet set)
                return;
            if (set.Get("id") is { } id)
                Id = ResourceTable.ParseReference(id) is var r && r != 0 ? r : Id;
            if (set.Get("visibility") is { } vis)
                visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (set.Get("enabled") is { } en)
                enabled = en != "false";
            if (set.Get("clickable") is { } cl)
                Clickable = cl == "true";
            if (set.Get("tag") is { } tag)
                Tag = ResourceTable.Resolve(tag);
            // Only a resource reference is used. A colour literal such as "#RRGGBB" is ignored
            // here, while Android makes a colour drawable from it.
            if (set.Get("background") is { } bg && ResourceTable.ParseReference(bg) is var bgId && bgId != 0)
                Background = new ResourceDrawable(bgId);
            var padding = set.GetDimension("padding");
            if (padding != null || set.Get("paddingLeft") != null || set.Get("paddingTop") != null || set.Get("paddingStart") != null || set.Get("paddingBottom") != null)
                SetPadding(set.GetDimension("paddingLeft") ?? set.GetDimension("paddingStart") ?? set.GetDimension("paddingHorizontal") ?? padding ?? 0,
                    set.GetDimension("paddingTop") ?? set.GetDimension("paddingVertical") ?? padding ?? 0,
                    set.GetDimension("paddingRight") ?? set.GetDimension("paddingEnd") ?? set.GetDimension("paddingHorizontal") ?? padding ?? 0,
                    set.GetDimension("paddingBottom") ?? set.GetDimension("paddingVertical") ?? padding ?? 0);
        }

        public override string ToString() => $"{GetType().Name}#{ResourceTable.NameOf(Id) ?? Id.ToString()}";

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }

        private sealed class WindowTokenBinder : Java.Lang.Object, IBinder { }
    }

    public abstract class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The root of a window: an activity's content frame or a dialog's.</summary>
        internal bool IsWindowRoot => Parent == null && (Context is Android.App.Activity a && a.Content == this || Android.App.Dialog.IsContentOfShowing(this));

        /// <summary>Whether a child is on screen (a closed drawer, a ViewPager's other pages are not).</summary>
        internal virtual bool ShowsChild(View child) => true;

        public virtual int ChildCount => children.Count;
        public virtual View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            OnViewAdded(child);
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            if (!children.Remove(view))
                return;
            view.Parent = null;
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children.ToList())
                RemoveView(child);
        }

        public virtual void OnViewAdded(View child) { }
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>
        /// Touches are never passed on to children. When nothing intercepts, the group handles the
        /// touch itself as a plain view would, while Android routes the touch to the child under
        /// its point.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e) => OnInterceptTouchEvent(e) ? OnTouchEvent(e) : base.DispatchTouchEvent(e);

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>The layout params of a child from its XML (layout_width, layout_height, margins, weight, gravity).</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(attrs);

        public override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (var child in children.ToList())
                foreach (var v in child.Descendants())
                    yield return v;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public LayoutParams(IAttributeSet attrs)
            {
                var set = attrs as XmlAttributeSet;
                // A missing layout_width or layout_height becomes WrapContent. Android's inflation
                // throws when either is missing.
                Width = Size(set?.Get("layout_width"));
                Height = Size(set?.Get("layout_height"));
            }

            private static int Size(string text) => text switch
            {
                null or "wrap_content" => WrapContent,
                "match_parent" or "fill_parent" => MatchParent,
                _ => (int)ResourceTable.ParseDimension(ResourceTable.Resolve(text))
            };

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m)
                    SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }
            public MarginLayoutParams(IAttributeSet attrs) : base(attrs)
            {
                if (attrs is not XmlAttributeSet set)
                    return;
                // The specific margins here win over layout_margin. On Android, layout_margin,
                // when set, replaces all four specific margins. Start and End are also treated
                // here as Left and Right, whatever the layout direction is.
                var margin = set.GetDimension("layout_margin") ?? 0;
                SetMargins(set.GetDimension("layout_marginLeft") ?? set.GetDimension("layout_marginStart") ?? margin,
                    set.GetDimension("layout_marginTop") ?? margin,
                    set.GetDimension("layout_marginRight") ?? set.GetDimension("layout_marginEnd") ?? margin,
                    set.GetDimension("layout_marginBottom") ?? margin);
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            private void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>One observer for the window: GlobalLayout is raised on the main loop after the view tree changed.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private bool scheduled;

        public event EventHandler GlobalLayout;

        internal void ScheduleLayout()
        {
            if (scheduled || GlobalLayout == null)
                return;
            scheduled = true;
            MainLoop.Instance.Enqueue(() =>
            {
                scheduled = false;
                GlobalLayout?.Invoke(this, EventArgs.Empty);
            }, 0);
        }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View view;
        private readonly List<Action> changes = new List<Action>();

        internal ViewPropertyAnimator(View view) { this.view = view; }

        private ViewPropertyAnimator Change(Action change) { changes.Add(change); return this; }
        public ViewPropertyAnimator ScaleX(float value) => Change(() => view.ScaleX = value);
        public ViewPropertyAnimator ScaleY(float value) => Change(() => view.ScaleY = value);
        /// <summary>
        /// The duration is ignored, and the end values are applied on the next main-loop turn.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;

        /// <summary>Nothing draws, so the animation ends at once, on the main loop, with its end values.</summary>
        public void Start() => MainLoop.Instance.Enqueue(() => changes.ForEach(c => c()), 0);
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x, y;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
        public MotionEventActions Action { get; set; }
        public float GetX() => x;
        public float GetY() => y;
    }

    /// <summary>Builds views from the app's layout XML.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static Dictionary<string, Type> viewTypes;

        protected LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var xml = ResourceTable.LoadXml(resource);
            if (xml.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(xml, root);
                return root;
            }
            var attrs = new XmlAttributeSet(xml);
            var view = CreateView(xml, attrs);
            var lp = root?.GenerateLayoutParams(attrs);
            if (view is ViewGroup group)
                InflateChildren(xml, group);
            if (root != null && attachToRoot)
            {
                root.AddView(view, lp);
                return root;
            }
            if (lp != null)
                view.LayoutParameters = lp;
            return view;
        }

        private void InflateChildren(XElement parentXml, ViewGroup parent)
        {
            foreach (var xml in parentXml.Elements())
            {
                var name = xml.Name.LocalName;
                // These children are skipped. On Android, a tag child sets a keyed tag on its
                // parent, and requestFocus gives the parent focus.
                if (name == "requestFocus" || name == "tag")
                    continue;
                if (name == "include")
                {
                    var layout = ResourceTable.ParseReference((string)xml.Attribute("layout"));
                    var before = parent.ChildCount;
                    Inflate(layout, parent, true);
                    if (parent.ChildCount == before + 1 && ResourceTable.LoadXml(layout).Name.LocalName != "merge")
                    {
                        var included = parent.GetChildAt(before);
                        var attrs = new XmlAttributeSet(xml);
                        if (attrs.Get("id") != null)
                            included.Id = ResourceTable.ParseReference(attrs.Get("id"));
                        if (attrs.Get("visibility") is { } vis)
                            included.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        if (attrs.Get("layout_width") != null && attrs.Get("layout_height") != null)
                            included.LayoutParameters = parent.GenerateLayoutParams(attrs);
                    }
                    continue;
                }
                var set = new XmlAttributeSet(xml);
                var view = CreateView(xml, set);
                var lp = parent.GenerateLayoutParams(set);
                if (view is ViewGroup group)
                    InflateChildren(xml, group);
                parent.AddView(view, lp);
            }
        }

        private static readonly string[] appCompatWidgets =
        {
            "TextView", "Button", "EditText", "ImageView", "ImageButton", "CheckBox", "RadioButton", "Spinner", "SeekBar",
            "RatingBar", "AutoCompleteTextView", "MultiAutoCompleteTextView", "CheckedTextView", "ToggleButton"
        };

        /// <summary>The class of a tag: framework short names from Android.Widget/Android.Views/Android.Webkit (AppCompat's under an AppCompatActivity), full names by their .NET name.</summary>
        internal static Type FindViewType(string name, Context context)
        {
            if (viewTypes == null)
                viewTypes = ResourceTable.AppTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                    .GroupBy(t => t.FullName.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            if (!name.Contains('.'))
            {
                var candidates = new List<string>();
                if (context is AndroidX.AppCompat.App.AppCompatActivity && appCompatWidgets.Contains(name))
                    candidates.Add("androidx.appcompat.widget.appcompat" + name);
                candidates.AddRange(new[] { "android.widget.", "android.views.", "android.webkit." }.Select(p => p + name));
                foreach (var c in candidates)
                    if (viewTypes.TryGetValue(c.ToLowerInvariant(), out var t))
                        return t;
                return null;
            }
            var key = name.ToLowerInvariant();
            // Android needs the exact class name. Here a leading "com." may be dropped, and in the
            // end any type whose full name ends with the same simple name is taken; if several
            // match, the dictionary's order decides.
            if (viewTypes.TryGetValue(key, out var type) || key.StartsWith("com.") && viewTypes.TryGetValue(key.Substring(4), out type))
                return type;
            var simple = key.Substring(key.LastIndexOf('.') + 1);
            return viewTypes.Where(p => p.Key.EndsWith("." + simple)).Select(p => p.Value).FirstOrDefault();
        }

        private View CreateView(XElement xml, XmlAttributeSet attrs)
        {
            var name = xml.Name.LocalName == "view" ? (string)xml.Attribute("class") : xml.Name.LocalName;
            var type = FindViewType(name, Context) ?? throw new InflateException($"Binary XML file: Error inflating class {name}");
            var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (withAttrs != null)
                return (View)Invoke(withAttrs, new object[] { Context, attrs }, name);
            // If there is no constructor taking (Context, IAttributeSet), the view is built from
            // Context alone and its attributes are applied afterwards. Android's inflater fails in
            // that case.
            var plain = type.GetConstructor(new[] { typeof(Context) }) ?? throw new InflateException($"Binary XML file: Error inflating class {name}: no (Context) constructor");
            var view = (View)Invoke(plain, new object[] { Context }, name);
            view.ApplyAttributes(attrs);
            return view;
        }

        private static object Invoke(System.Reflection.ConstructorInfo ctor, object[] args, string name)
        {
            try
            {
                return ctor.Invoke(args);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw new InflateException($"Binary XML file: Error inflating class {name}", e.InnerException);
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, Exception inner) : base(message) { Inner = inner; }
        public Exception Inner { get; }
        public override string ToString() => base.ToString() + (Inner != null ? "\n---> " + Inner : "");
    }

    /// <summary>The attributes of one XML element, by local name (android:text and app:text both answer "text").</summary>
    public sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly List<(XName Name, string Value)> attributes;

        public XmlAttributeSet(XElement element)
        {
            attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => (a.Name, a.Value)).ToList();
        }

        public string Get(string localName) =>
            attributes.Where(a => a.Name.LocalName == localName).OrderBy(a => a.Name.Namespace == ResourceTable.AndroidNs ? 0 : 1).Select(a => a.Value).FirstOrDefault();

        public int? GetDimension(string localName) => Get(localName) is { } v ? (int)ResourceTable.ParseDimension(ResourceTable.Resolve(v)) : null;

    }

    #region Menus

    public interface IMenu : IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        bool PerformIdentifierAction(int id, int flags);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        bool IsChecked { get; }
        bool IsCheckable { get; }
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetCheckable(bool checkable);
    }

    /// <summary>A menu: its items in order, as MenuInflater reads them from Resources/menu.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal readonly HashSet<int> ExclusiveGroups = new HashSet<int>();
        private Func<IMenuItem, bool> callback;

        public Menu(Context context) { Context = context; }
        public Context Context { get; }

        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        internal void Clear() => Items.Clear();

        /// <summary>What selecting an item does (the owner's listener: a navigation view's, an activity's options).</summary>
        internal void SetCallback(Func<IMenuItem, bool> value) => callback = value;

        /// <summary>Selects the item with the id, as a tap on it does.</summary>
        public bool PerformIdentifierAction(int id, int flags) => FindItem(id) is MenuItem item && item.IsEnabled && item.IsVisible && callback?.Invoke(item) == true;
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu menu;
        private bool @checked;

        public MenuItem(Menu menu, int groupId, int itemId, string title)
        {
            this.menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }
        public int GroupId { get; }
        public string Title { get; }
        public bool IsChecked => @checked;
        public bool IsCheckable { get; private set; }
        public bool IsVisible { get; internal set; } = true;
        public bool IsEnabled { get; internal set; } = true;
        public int Icon { get; internal set; }

        /// <summary>Checking an item of a single-choice group unchecks the others.</summary>
        public IMenuItem SetChecked(bool value)
        {
            if (value && menu.ExclusiveGroups.Contains(GroupId))
                foreach (var other in menu.Items.Where(i => i.GroupId == GroupId))
                    other.@checked = false;
            @checked = value;
            return this;
        }

        public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
        public override string ToString() => Title;
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        /// <summary>Reads Resources/menu/x.xml: items (id, title, icon, checkable, checked, visible, enabled) and groups.</summary>
        public virtual void Inflate(int menuRes, IMenu menu) => Read(ResourceTable.LoadXml(menuRes), (Menu)menu, 0, false);

        private static void Read(XElement xml, Menu menu, int groupId, bool groupCheckable)
        {
            foreach (var e in xml.Elements())
            {
                var a = new XmlAttributeSet(e);
                if (e.Name.LocalName == "group")
                {
                    var id = ResourceTable.ParseReference(a.Get("id"));
                    var behavior = a.Get("checkableBehavior");
                    if (behavior == "single")
                        menu.ExclusiveGroups.Add(id);
                    Read(e, menu, id, behavior == "single" || behavior == "all");
                    continue;
                }
                // Only group and item elements are read, and an item's child elements, such as a
                // nested menu, are not read. Android would build a submenu from a nested menu.
                if (e.Name.LocalName != "item")
                    continue;
                var item = new MenuItem(menu, groupId, ResourceTable.ParseReference(a.Get("id")), ResourceTable.Resolve(a.Get("title")))
                {
                    IsVisible = a.Get("visible") != "false",
                    IsEnabled = a.Get("enabled") != "false",
                    Icon = ResourceTable.ParseReference(a.Get("icon"))
                };
                item.SetCheckable(a.Get("checkable") == "true" || groupCheckable);
                item.SetChecked(a.Get("checked") == "true");
                menu.Items.Add(item);
            }
        }
    }

    #endregion
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>The keyboard: there is none here, so it is never active and hiding it changes nothing.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool IsActive => false;
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
