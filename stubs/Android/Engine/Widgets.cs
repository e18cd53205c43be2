// Stand-in for Mono.Android's Android.Widget (RemoteViews aside): text, buttons, checkables, images, layouts, adapter views, toasts; values kept and their events raised.
using System;
using System.Collections;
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
using Android.Views.InputMethods;
using Engine;
using Uri = Android.Net.Uri;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum LayoutRules { LeftOf = 0, ToRightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, StartOf = 16, EndOf = 17, AlignParentStart = 20, AlignParentEnd = 21 }

    [Flags]
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

    public class TextView : View
    {
        private string text = "";
        private string hint;
        private Editable editable;
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        private Java.Lang.ICharSequence formatted;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The text; setting it runs the text watchers and the text events, as Android's setText does.</summary>
        public string Text
        {
            get => text;
            set => SetTextInternal(value ?? "", null);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set => SetTextInternal(value?.ToString() ?? "", value);
        }

        public string Hint { get => hint; set { hint = value; RaisePropertyChanged(); } }
        public Java.Lang.ICharSequence HintFormatted { get => hint == null ? null : new Java.Lang.String(hint); set => Hint = value?.ToString(); }
        public IEditable EditableText => editable ??= new Editable(this);
        public virtual Color CurrentTextColor { get; private set; } = Color.Black;
        public virtual float TextSize { get; set; } = 14;
        public virtual Typeface Typeface { get; set; }
        public virtual TypefaceStyle TypefaceStyle { get; private set; }
        public virtual GravityFlags Gravity { get; set; }
        public virtual InputTypes InputType { get; set; }
        public virtual ImeAction ImeOptions { get; set; }
        public virtual ITransformationMethod TransformationMethod { get; set; }
        public virtual IMovementMethod MovementMethod { get; set; }
        public virtual int MaxLines { get; set; } = int.MaxValue;
        public virtual int LineCount => string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length;
        public virtual bool AllCaps { get; set; }
        public virtual string Error { get; set; }
        public Android.Text.Layout Layout => new Android.Text.Layout(this);
        public int TotalPaddingLeft => PaddingLeft;
        public int TotalPaddingTop => PaddingTop;
        public int TotalPaddingRight => PaddingRight;
        public int TotalPaddingBottom => PaddingBottom;
        public int CompoundDrawableLeft { get; private set; }
        public int CompoundDrawableTop { get; private set; }
        public int CompoundDrawableRight { get; private set; }
        public int CompoundDrawableBottom { get; private set; }
        public Paint Paint { get; } = new Paint();
        public PaintFlags PaintFlags { get; set; }

        public void SetText(string value) => Text = value;
        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(Java.Lang.ICharSequence value, BufferType type) => TextFormatted = value;
        public void SetText(string value, BufferType type) => Text = value;
        public void SetHint(int resid) => Hint = Context.GetString(resid);
        public virtual void SetTextColor(Color color) => CurrentTextColor = color;
        public virtual void SetTextColor(Android.Content.Res.ColorStateList colors) => CurrentTextColor = new Color(colors.DefaultColor);
        public virtual void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
        public virtual void SetTypeface(Typeface tf) => Typeface = tf;
        public virtual void SetTextAppearance(int resId) { }
        public virtual void SetTextAppearance(Context context, int resId) { }
        public virtual void SetLines(int lines) => MaxLines = lines;
        public virtual void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public virtual void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
        public virtual void SetAllCaps(bool allCaps) => AllCaps = allCaps;
        public virtual void SetError(string error, Drawable icon) => Error = error;
        public virtual void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            CompoundDrawableLeft = left;
            CompoundDrawableTop = top;
            CompoundDrawableRight = right;
            CompoundDrawableBottom = bottom;
        }
        public virtual void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        /// <summary>The IME's action key (Done, Next...), as the keyboard would send it.</summary>
        public virtual bool OnEditorAction(ImeAction actionCode)
        {
            if (EditorAction == null)
                return false;
            var e = new EditorActionEventArgs(true, actionCode, null);
            EditorAction(this, e);
            return e.Handled;
        }

        internal void SetTextInternal(string value, Java.Lang.ICharSequence spanned)
        {
            var old = text;
            var oldSequence = new Java.Lang.String(old);
            foreach (var w in watchers.ToList())
                w.BeforeTextChanged(oldSequence, 0, old.Length, value.Length);
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, value.Length));
            text = value;
            formatted = spanned;
            var sequence = new Java.Lang.String(value);
            foreach (var w in watchers.ToList())
                w.OnTextChanged(sequence, 0, old.Length, value.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            foreach (var w in watchers.ToList())
                w.AfterTextChanged(EditableText);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(EditableText));
            if (old != text)
                RaisePropertyChanged(nameof(Text));
        }

        protected internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs is not XmlAttributeSet set)
                return;
            if (set.Get("text") is { } t)
                text = ResourceTable.Resolve(t);
            if (set.Get("hint") is { } h)
                hint = ResourceTable.Resolve(h);
            if (set.Get("textAllCaps") == "true")
                AllCaps = true;
            if (set.Get("maxLines") is { } ml && int.TryParse(ml, out var lines))
                MaxLines = lines;
            if (set.Get("inputType") is { } it)
                InputType = it.Split('|').Aggregate(InputTypes.Null, (acc, part) => acc | part switch
                {
                    "text" => InputTypes.ClassText,
                    "number" => InputTypes.ClassNumber,
                    "phone" => InputTypes.ClassPhone,
                    "textPassword" => InputTypes.ClassText | InputTypes.TextVariationPassword,
                    "numberPassword" => InputTypes.ClassNumber | InputTypes.NumberVariationPassword,
                    "textEmailAddress" => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
                    "textMultiLine" => InputTypes.ClassText | InputTypes.TextFlagMultiLine,
                    _ => InputTypes.Null
                });
        }

        public override string ToString() => base.ToString() + " \"" + Text + "\"";

        public sealed class BufferType : Java.Lang.Object
        {
            public static BufferType Normal { get; } = new BufferType();
            public static BufferType Spannable { get; } = new BufferType();
            public static BufferType Editable { get; } = new BufferType();
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public void SetSelection(int index) => SetSelection(index, index);
        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > Text.Length)
                throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({start} ... {stop}) ends beyond length {Text.Length}");
            SelectionStart = start;
            SelectionEnd = stop;
        }
        public void SelectAll() => SetSelection(0, Text.Length);
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Clickable = true; }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public interface ICheckable : IJavaObject
    {
        bool Checked { get; set; }
        void Toggle();
    }

    public abstract class CompoundButton : Button, ICheckable
    {
        private bool @checked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        private IOnCheckedChangeListener listener;

        /// <summary>Setting a new value raises CheckedChange.</summary>
        public virtual bool Checked
        {
            get => @checked;
            set
            {
                if (@checked == value)
                    return;
                @checked = value;
                listener?.OnCheckedChanged(this, value);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                RaisePropertyChanged();
            }
        }

        public virtual void Toggle() => Checked = !Checked;
        public virtual void SetOnCheckedChangeListener(IOnCheckedChangeListener l) => listener = l;

        /// <summary>A tap toggles, then clicks (as Android's performClick does).</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        protected internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if ((attrs as XmlAttributeSet)?.Get("checked") == "true")
                @checked = true;
        }

        public interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ToggleButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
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

        public virtual bool MeasureAllChildren { get; set; }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(IAttributeSet attrs) : base(attrs) { }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            if ((attrs as XmlAttributeSet)?.Get("orientation") == "vertical")
                Orientation = Orientation.Vertical;
        }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Orientation Orientation { get; set; }
        public virtual GravityFlags Gravity { get; private set; }
        public virtual float WeightSum { get; set; }
        public virtual void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(IAttributeSet attrs) : base(attrs)
            {
                if (float.TryParse((attrs as XmlAttributeSet)?.Get("layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var w))
                    Weight = w;
            }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual GravityFlags Gravity { get; private set; }
        public virtual void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(IAttributeSet attrs) : base(attrs) { }

            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();
            public virtual void AddRule(LayoutRules verb) => Rules[verb] = -1;
            public virtual void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
            public virtual void RemoveRule(LayoutRules verb) => Rules.Remove(verb);
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool FillViewport { get; set; }
        public bool FullScroll(FocusSearchDirection direction) { ScrollTo(0, direction == FocusSearchDirection.Up ? 0 : ScrollY); return true; }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            if ((attrs as XmlAttributeSet)?.Get("src") is { } src && ResourceTable.ParseReference(src) is var id && id != 0)
                Drawable = new ResourceDrawable(id);
        }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>What the view shows: a resource, a bitmap, a URI or a drawable.</summary>
        public virtual Drawable Drawable { get; private set; }
        public Uri ImageUri { get; private set; }
        public virtual ScaleType GetScaleType() => scaleType;
        public virtual void SetScaleType(ScaleType type) => scaleType = type;
        private ScaleType scaleType = ScaleType.FitCenter;
        public virtual bool AdjustViewBounds { get; set; }

        public virtual void SetImageResource(int resId) { Drawable = resId == 0 ? null : new ResourceDrawable(resId); ImageUri = null; }
        public virtual void SetImageBitmap(Bitmap bm) { Drawable = bm == null ? null : new BitmapDrawable(bm); ImageUri = null; }
        public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; ImageUri = null; }
        public virtual void SetImageURI(Uri uri) { ImageUri = uri; Drawable = null; }
        public virtual void SetColorFilter(Color color) { }
        public virtual void ClearColorFilter() { }

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;
            private ScaleType(string name) { this.name = name; }
            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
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
            if (set?.Get("indeterminate") == "true") Indeterminate = true;
        }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual bool Indeterminate { get; set; }
        public virtual int Max { get => max; set { max = Math.Max(0, value); if (progress > max) progress = max; } }
        public virtual int Progress { get => progress; set { progress = Math.Clamp(value, 0, max); RaisePropertyChanged(); } }
        public virtual int SecondaryProgress { get; set; }
        public virtual void SetProgress(int value, bool animate) => Progress = value;
        public virtual Drawable ProgressDrawable { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RadioGroup : LinearLayout
    {
        private int checkedId = -1;
        private bool updating;

        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { if ((attrs as XmlAttributeSet)?.Get("orientation") != "horizontal") Orientation = Orientation.Vertical; }
        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId => checkedId;

        /// <summary>Checks the button with the id (unchecking the others) and raises CheckedChange.</summary>
        public void Check(int id)
        {
            if (id != -1 && id == checkedId)
                return;
            updating = true;
            foreach (var b in Buttons())
                b.Checked = b.Id == id;
            updating = false;
            SetChecked(id);
        }

        public void ClearCheck() => Check(-1);

        private IEnumerable<RadioButton> Buttons() => Descendants().OfType<RadioButton>();

        private void SetChecked(int id)
        {
            checkedId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            foreach (var button in child.Descendants().OfType<RadioButton>())
            {
                if (button.Checked)
                {
                    Check(button.Id);
                }
                button.CheckedChange += (s, e) =>
                {
                    if (updating || !e.IsChecked)
                        return;
                    updating = true;
                    foreach (var other in Buttons().Where(b => b != button))
                        other.Checked = false;
                    updating = false;
                    SetChecked(button.Id);
                };
            }
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LinearLayout.LayoutParams(attrs);

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; set; }
        }
    }

    #region Adapters

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event EventHandler Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
    }

    /// <summary>Shows each item's text in a TextView (the layout's text1 view, or the layout's root).</summary>
    public class ArrayAdapter : BaseAdapter
    {
        protected readonly Context context;
        private readonly int resource;
        protected readonly List<object> items;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) : this(context, textViewResourceId, objects.Cast<object>().ToList()) { }
        private ArrayAdapter(Context context, int resource, List<object> items) { this.context = context; this.resource = resource; this.items = items; }

        public Context Context => context;
        public int DropDownViewResource { get; private set; }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(items[position]);
        public override long GetItemId(int position) => position;
        public virtual void SetDropDownViewResource(int resource) => DropDownViewResource = resource;
        public virtual void Add(Java.Lang.Object item) { items.Add(item); NotifyDataSetChanged(); }
        public virtual void Clear() { items.Clear(); NotifyDataSetChanged(); }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView;
            if (view == null)
            {
                var inflated = ResourceTable.FileOf(resource) != null ? LayoutInflater.From(context).Inflate(resource, parent, false) : new TextView(context) { Id = Android.Resource.Id.Text1 };
                view = inflated as TextView ?? inflated.FindViewById<TextView>(Android.Resource.Id.Text1) ?? inflated.Descendants().OfType<TextView>().First();
            }
            view.Text = items[position]?.ToString();
            return view.RootView;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.ToList()) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects.ToList()) { }
        public new T GetItem(int position) => (T)items[position];
        public void Add(T item) { items.Add(item); NotifyDataSetChanged(); }
        public void AddAll(ICollection<T> collection) { items.AddRange(collection.Cast<object>()); NotifyDataSetChanged(); }
    }

    /// <summary>An adapter view: shows a view for each item of its adapter; the selection raises ItemSelected.</summary>
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public const int InvalidPosition = -1;

        public int SelectedItemPosition { get; private set; } = InvalidPosition;
        public virtual Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : GetItemAtPosition(SelectedItemPosition);
        public virtual View SelectedView => SelectedItemPosition < 0 ? null : GetChildAt(SelectedItemPosition);
        public int Count => RawAdapter?.Count ?? 0;
        protected internal abstract IAdapter RawAdapter { get; }

        public virtual Java.Lang.Object GetItemAtPosition(int position) => RawAdapter == null || position < 0 || position >= RawAdapter.Count ? null : RawAdapter.GetItem(position);
        public virtual long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? InvalidPosition;

        /// <summary>Selects an item; a new selection raises ItemSelected on the main loop, as Android does.</summary>
        public virtual void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            MainLoop.Instance.Enqueue(() =>
            {
                if (SelectedItemPosition != position)
                    return;
                if (position >= 0)
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, GetItemIdAtPosition(position)));
                else
                    NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
            }, 0);
        }

        public virtual void SetSelection(int position, bool animate) => SetSelection(position);

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>Rebuilds the item views from the adapter.</summary>
        protected void Populate()
        {
            var views = new List<View>();
            for (var i = 0; i < (RawAdapter?.Count ?? 0); i++)
                views.Add(RawAdapter.GetView(i, null, this));
            RemoveAllViews();
            foreach (var v in views)
                AddView(v);
            if (Count == 0 && SelectedItemPosition != InvalidPosition)
                SetSelection(InvalidPosition);
            else if (Count > 0 && (SelectedItemPosition == InvalidPosition || SelectedItemPosition >= Count) && this is AbsSpinner)
                SetSelection(0);
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; set; }
            public long Id { get; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
            public AdapterView Parent { get; }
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

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T adapter;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected internal override IAdapter RawAdapter => adapter;

        public virtual T Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= OnChanged;
                adapter = value;
                if (adapter is BaseAdapter b)
                    b.Changed += OnChanged;
                Populate();
            }
        }

        private void OnChanged(object sender, EventArgs e) => Populate();
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Prompt { get; set; }
    }

    public class ListView : AdapterView<IListAdapter>
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    #endregion

    /// <summary>A toast: kept in Engine.AndroidRuntime.Toasts when shown.</summary>
    public class Toast : Java.Lang.Object
    {
        public Toast(Context context) { Context = context; }
        public Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        public void SetText(string text) => Text = text;
        public void SetText(int resId) => Text = Context.GetString(resId);
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
        public virtual void Show() => AndroidRuntime.Toasts.Add(this);
        public virtual void Cancel() => AndroidRuntime.Toasts.Remove(this);
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { Text = text, Duration = duration };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context) { Text = context.GetString(resId), Duration = duration };
        public override string ToString() => Text;
    }
}
