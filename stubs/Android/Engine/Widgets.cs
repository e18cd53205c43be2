// Stand-in for Mono.Android's Android.Widget (RemoteViews aside): text, buttons, checkables, images, layouts, adapter views; values kept and their events raised.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Engine;
using Uri = Android.Net.Uri;

namespace Android.Widget
{
    /// <summary>
    /// Imitates the widget classes, keeping the values set on them and raising their change events.
    /// Text and check changes flow through TextView.SetText and CompoundButton.Checked, which
    /// notify watchers, listeners and bindings. RadioGroup hooks the CheckedChange of the radio
    /// buttons added under it, and the adapter views build their children from an adapter whenever
    /// one is assigned.
    /// </summary>
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum LayoutRules { LeftOf = 0, ToRightOf = 1, Above = 2, Below = 3, CenterInParent = 13, CenterVertical = 15 }

    public class TextView : View
    {
        private string text = "";
        private Java.Lang.ICharSequence formatted;
        private IEditable editable;
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The text; setting it runs the text watchers, as Android's setText does, and reports the change to bindings.</summary>
        public string Text
        {
            get => text;
            set => SetText(value ?? "", null);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set => SetText(value?.ToString() ?? "", value);
        }

        public virtual Color CurrentTextColor { get; private set; }
        public virtual Typeface Typeface { get; private set; }
        public virtual TypefaceStyle TypefaceStyle { get; private set; }
        public virtual InputTypes InputType { get; set; }
        public virtual ITransformationMethod TransformationMethod { get; set; }
        public Android.Text.Layout Layout => new Android.Text.Layout(this);
        /// <summary>
        /// Only the plain padding is returned here; Android's total padding also adds the width or
        /// height of any compound drawable and its drawable padding.
        /// </summary>
        public int TotalPaddingLeft => PaddingLeft;
        public int TotalPaddingTop => PaddingTop;
        /// <summary>
        /// Resource ids are kept here in the order left, top, right, bottom, where Android's
        /// CompoundDrawables gives the drawables themselves.
        /// </summary>
        public int[] CompoundDrawables { get; private set; } = new int[4];

        public void SetText(int resid) => Text = Context.GetString(resid);
        /// <summary>
        /// The buffer type is ignored in this stub; Android uses it to decide whether the stored
        /// text is plain, spannable or editable.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence value, BufferType type) => TextFormatted = value;
        public virtual void SetTextColor(Color color) => CurrentTextColor = color;
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
        public virtual void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) => CompoundDrawables = new[] { left, top, right, bottom };
        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        private void SetText(string value, Java.Lang.ICharSequence spanned)
        {
            var old = text;
            foreach (var w in watchers.ToList())
                w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, value.Length);
            text = value;
            formatted = spanned;
            foreach (var w in watchers.ToList())
                w.OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
            foreach (var w in watchers.ToList())
                w.AfterTextChanged(editable ??= new Editable(this));
            if (old != text)
                RaisePropertyChanged(nameof(Text));
        }

        protected internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if ((attrs as XmlAttributeSet)?.Get("text") is { } t)
                text = ResourceTable.Resolve(t);
        }

        public override string ToString() => base.ToString() + " \"" + Text + "\"";

        public sealed class BufferType : Java.Lang.Object
        {
            public static BufferType Normal { get; } = new BufferType();
            public static BufferType Spannable { get; } = new BufferType();
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int Selection { get; private set; }

        public void SetSelection(int index) => Selection = index >= 0 && index <= Text.Length
            ? index
            : throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({index} ... {index}) ends beyond length {Text.Length}");
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public abstract class CompoundButton : Button
    {
        private bool @checked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Setting a new value raises CheckedChange.</summary>
        public virtual bool Checked
        {
            get => @checked;
            set
            {
                if (@checked == value)
                    return;
                @checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                RaisePropertyChanged();
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles, then clicks (as Android's performClick does).</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        protected internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            @checked = (attrs as XmlAttributeSet)?.Get("checked") == "true";
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; set; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>A tap checks a radio button; it does not uncheck it.</summary>
        public override void Toggle()
        {
            if (!Checked)
                base.Toggle();
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            if ((attrs as XmlAttributeSet)?.Get("orientation") == "vertical")
                Orientation = Orientation.Vertical;
        }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Orientation Orientation { get; set; }
        public virtual GravityFlags Gravity { get; private set; }
        public virtual void SetGravity(GravityFlags gravity) => Gravity = gravity;
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(IAttributeSet attrs) : base(attrs) { }

            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();
            public virtual void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ImageView : View
    {
        private ScaleType scaleType = ScaleType.FitCenter;

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            if ((attrs as XmlAttributeSet)?.Get("src") is { } src && ResourceTable.ParseReference(src) is var id && id != 0)
                Drawable = new ResourceDrawable(id);
        }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>What the view shows: a resource or bitmap drawable, or the image at ImageUri.</summary>
        public virtual Drawable Drawable { get; private set; }
        /// <summary>
        /// After SetImageURI, Drawable is null in this stub and only ImageUri holds the image,
        /// whereas Android loads the image and returns it from Drawable.
        /// </summary>
        public Uri ImageUri { get; private set; }
        public virtual ScaleType GetScaleType() => scaleType;
        public virtual void SetScaleType(ScaleType type) => scaleType = type;

        public virtual void SetImageResource(int resId) { Drawable = resId == 0 ? null : new ResourceDrawable(resId); ImageUri = null; }
        public virtual void SetImageBitmap(Bitmap bm) { Drawable = bm == null ? null : new BitmapDrawable(bm); ImageUri = null; }
        public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; ImageUri = null; }
        public virtual void SetImageURI(Uri uri) { ImageUri = uri; Drawable = null; }

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;
            private ScaleType(string name) { this.name = name; }
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ProgressBar : View
    {
        private int progress, max = 100;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            var set = attrs as XmlAttributeSet;
            if (int.TryParse(set?.Get("max"), out var m)) max = m;
            if (int.TryParse(set?.Get("progress"), out var p)) progress = p;
            Indeterminate = set?.Get("indeterminate") == "true";
        }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual bool Indeterminate { get; set; }
        public virtual int Max { get => max; set { max = Math.Max(0, value); progress = Math.Min(progress, max); } }
        public virtual int Progress { get => progress; set { progress = Math.Clamp(value, 0, max); RaisePropertyChanged(); } }
    }

    public class RadioGroup : LinearLayout
    {
        private int checkedId = -1;
        private bool updating;

        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { if ((attrs as XmlAttributeSet)?.Get("orientation") != "horizontal") Orientation = Orientation.Vertical; }
        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Checks the button with the id (unchecking the others) and raises CheckedChange.</summary>
        public void Check(int id)
        {
            if (id != -1 && id == checkedId)
                return;
            updating = true;
            foreach (var b in Descendants().OfType<RadioButton>())
                b.Checked = b.Id == id;
            updating = false;
            SetChecked(id);
        }

        private void SetChecked(int id)
        {
            checkedId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        /// <summary>
        /// Radio buttons anywhere below the added view are grouped in this stub, while Android's
        /// RadioGroup tracks only radio buttons that are its direct children.
        /// </summary>
        public override void OnViewAdded(View child)
        {
            foreach (var button in child.Descendants().OfType<RadioButton>())
            {
                if (button.Checked)
                    Check(button.Id);
                button.CheckedChange += (s, e) =>
                {
                    if (updating || !e.IsChecked)
                        return;
                    updating = true;
                    foreach (var other in Descendants().OfType<RadioButton>().Where(b => b != button))
                        other.Checked = false;
                    updating = false;
                    SetChecked(button.Id);
                };
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; set; }
        }
    }

    #region Adapter views

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>The adapter a spinner makes for its android:entries: one text view per item.</summary>
    internal sealed class ArrayAdapter : Java.Lang.Object, IAdapter
    {
        private readonly Context context;
        private readonly string[] items;
        public ArrayAdapter(Context context, string[] items) { this.context = context; this.items = items; }
        public int Count => items.Length;
        public Java.Lang.Object GetItem(int position) => items[position];
        public long GetItemId(int position) => position;
        public View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Id = Android.Resource.Id.Text1, Text = items[position] };
    }

    /// <summary>An adapter view: shows a view for each item of its adapter; the selection raises ItemSelected.</summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        private IAdapter adapter;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public int SelectedItemPosition { get; private set; } = InvalidPosition;

        /// <summary>
        /// A child view is built for every item as soon as an adapter is set, with no convertView
        /// for reuse; Android creates views only for visible items and recycles them.
        /// </summary>
        protected IAdapter RawAdapter
        {
            get => adapter;
            set
            {
                adapter = value;
                RemoveAllViews();
                for (var i = 0; i < (adapter?.Count ?? 0); i++)
                    AddView(adapter.GetView(i, null, this));
                if (this is Spinner && ChildCount > 0 && SelectedItemPosition == InvalidPosition)
                    SetSelection(0);
            }
        }

        public virtual Java.Lang.Object GetItemAtPosition(int position) => adapter == null || position < 0 || position >= adapter.Count ? null : adapter.GetItem(position);

        /// <summary>Selects an item; a new selection raises ItemSelected on the main loop, as Android does after layout.</summary>
        public virtual void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            MainLoop.Instance.Enqueue(() =>
            {
                if (SelectedItemPosition == position && position >= 0)
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, adapter?.GetItemId(position) ?? position));
            }, 0);
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; set; }
            public long Id { get; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if ((attrs as XmlAttributeSet)?.Get("entries") is { } entries && ResourceTable.ParseReference(entries) is var id && id != 0)
                RawAdapter = new ArrayAdapter(context, ResourceTable.GetStringArray(id));
        }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IAdapter Adapter { get => RawAdapter; set => RawAdapter = value; }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IAdapter Adapter { get => RawAdapter; set => RawAdapter = value; }
    }

    #endregion
}
