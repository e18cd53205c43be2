// Stand-in for Mono.Android's Android.Graphics(+Drawables), Android.Net.Uri, Android.Text(+Method, +Style) and the animation classes: values kept, nothing drawn, animations end at once on the main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Engine;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b) : this(255 << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)) { }
        public Color(int r, int g, int b, int a) : this((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)) { }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
        public static implicit operator int(Color c) => c.argb;
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static Color ParseColor(string colorString) => new Color(ResourceTable.ParseColor(colorString));
        public static int GetAlphaComponent(int color) => (color >> 24) & 255;
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Transparent => new Color(0);
        public override string ToString() => $"#{(uint)argb:X8}";
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height, byte[] data) { Width = width; Height = height; Data = data; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>The encoded image the bitmap was decoded from (nothing decodes pixels here).</summary>
        public byte[] Data { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, new byte[0]);
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.Data);
        internal static Bitmap FromData(byte[] data) => new Bitmap(0, 0, data);

        /// <summary>Writes the bitmap's encoded bytes to the stream.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(Data, 0, Data.Length);
            return true;
        }

        public void Recycle() { }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat() { }
            public static CompressFormat Jpeg { get; } = new CompressFormat();
            public static CompressFormat Png { get; } = new CompressFormat();
            public static CompressFormat Webp { get; } = new CompressFormat();
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Bitmap.FromData(File.ReadAllBytes(pathName)) : null;
        public static Bitmap DecodeStream(Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return Bitmap.FromData(memory.ToArray());
        }
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Bitmap.FromData(data.Skip(offset).Take(length).ToArray());
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }
        public Canvas(Bitmap bitmap) { }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, UnderlineText = 8, StrikeThruText = 16 }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public PaintFlags Flags { get; set; }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string path, TypefaceStyle style) { Path = path; Style = style; }
        public string Path { get; }
        public TypefaceStyle Style { get; }
        public static Typeface Default { get; } = new Typeface(null, TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface(null, TypefaceStyle.Bold);
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Path, style);
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        public virtual int IntrinsicHeight => -1;
        public virtual int IntrinsicWidth => -1;
        public abstract void Draw(Canvas canvas);
        public virtual void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);
        public virtual void SetTint(int tintColor) { }
        public virtual Drawable Mutate() => this;
    }

    /// <summary>A drawable of the app's resources, named by its id.</summary>
    public class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
        public override void Draw(Canvas canvas) { }
        public override string ToString() => "@" + (ResourceTable.GetName(ResourceId) is var (k, n) && n != null ? k + "/" + n : ResourceId.ToString());
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
        internal int IntrinsicHeightValue = -1;
        public override int IntrinsicHeight => IntrinsicHeightValue;
        public override void Draw(Canvas canvas) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) : this(bitmap) { }
        public Bitmap Bitmap { get; }
        public override int IntrinsicHeight => Bitmap.Height;
        public override int IntrinsicWidth => Bitmap.Width;
        public override void Draw(Canvas canvas) { }
    }
}

namespace Android.Net
{
    /// <summary>An immutable URI reference (RFC 2396), parsed from its text.</summary>
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Empty { get; } = Parse("");

        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);
        public static string Encode(string s) => System.Uri.EscapeDataString(s ?? "");
        public static string Decode(string s) => System.Uri.UnescapeDataString(s ?? "");

        public abstract string Scheme { get; }
        public abstract string Authority { get; }
        public abstract string Host { get; }
        public abstract int Port { get; }
        public abstract string Path { get; }
        public abstract string EncodedPath { get; }
        public abstract string Query { get; }
        public abstract string Fragment { get; }
        public abstract IList<string> PathSegments { get; }
        public virtual string LastPathSegment => PathSegments.LastOrDefault();
        public virtual bool IsAbsolute => Scheme != null;
        public virtual bool IsHierarchical => Scheme == null || Authority != null || EncodedPath?.StartsWith("/") == true;

        public virtual string GetQueryParameter(string key) => GetQueryParameters(key).FirstOrDefault();

        public virtual IList<string> GetQueryParameters(string key) =>
            (Query ?? "").Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => Decode(p[0]) == key).Select(p => p.Length > 1 ? Decode(p[1].Replace('+', ' ')) : "").ToList();

        public virtual ICollection<string> QueryParameterNames =>
            (Query ?? "").Split('&').Where(p => p.Length > 0).Select(p => Decode(p.Split('=')[0])).Distinct().ToList();

        public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        private sealed class StringUri : Uri
        {
            private readonly string text;
            private readonly Match match;

            // scheme: //authority path ?query #fragment
            private static readonly Regex Parts = new Regex(@"^(?:([a-zA-Z][a-zA-Z0-9+.-]*):)?(?://([^/?#]*))?([^?#]*)(?:\?([^#]*))?(?:#(.*))?$");

            public StringUri(string text)
            {
                this.text = text;
                match = Parts.Match(text);
            }

            private string Group(int i) => match.Groups[i].Success ? match.Groups[i].Value : null;
            public override string Scheme => Group(1);
            public override string Authority => Group(2) is { } a ? Decode(a) : null;
            public override string Host => Authority?.Split('@').Last().Split(':')[0];
            public override int Port => Authority?.Split('@').Last().Split(':') is { Length: 2 } p && int.TryParse(p[1], out var port) ? port : -1;
            public override string EncodedPath => Group(3);
            public override string Path => Group(3) is { } p ? Decode(p) : null;
            public override string Query => Group(4) is { } q ? q : null;
            public override string Fragment => Group(5) is { } f ? Decode(f) : null;
            public override IList<string> PathSegments => (Path ?? "").Split('/').Where(s => s.Length > 0).ToList();
            public override string ToString() => text;
        }

        public sealed class Builder : Java.Lang.Object
        {
            private string scheme, authority, path = "", query, fragment;
            public Builder Scheme(string value) { scheme = value; return this; }
            public Builder Authority(string value) { authority = value; return this; }
            public Builder EncodedAuthority(string value) { authority = value; return this; }
            public Builder Path(string value) { path = string.Join("/", (value ?? "").Split('/').Select(Encode)); return this; }
            public Builder EncodedPath(string value) { path = value; return this; }
            public Builder AppendPath(string segment) { path = path.TrimEnd('/') + "/" + Encode(segment); return this; }
            public Builder AppendQueryParameter(string key, string value) { query = (query == null ? "" : query + "&") + Encode(key) + "=" + Encode(value); return this; }
            public Builder Fragment(string value) { fragment = value; return this; }
            public Uri Build() => Parse((scheme != null ? scheme + ":" : "") + (authority != null ? "//" + authority : "") + path + (query != null ? "?" + query : "") + (fragment != null ? "#" + Encode(fragment) : ""));
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        TextVariationEmailAddress = 32,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        NumberVariationPassword = 16,
        TextFlagCapSentences = 16384,
        TextFlagMultiLine = 131072,
        TextFlagNoSuggestions = 524288
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    [Flags]
    public enum SpanTypes { ExclusiveExclusive = 33, InclusiveExclusive = 17, ExclusiveInclusive = 34, InclusiveInclusive = 18 }

    public interface ITextWatcher : IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);
        int GetSpanStart(Java.Lang.Object tag);
        int GetSpanEnd(Java.Lang.Object tag);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
        void RemoveSpan(Java.Lang.Object what);
    }

    public interface IEditable : ISpannable
    {
        IEditable Append(Java.Lang.ICharSequence text);
        IEditable Insert(int where, Java.Lang.ICharSequence text);
        IEditable Delete(int st, int en);
        IEditable Replace(int st, int en, Java.Lang.ICharSequence text);
        void Clear();
    }

    public static class EditableExtensions
    {
        public static IEditable Append(this IEditable e, string text) => e.Append(new Java.Lang.String(text));
        public static IEditable Insert(this IEditable e, int where, string text) => e.Insert(where, new Java.Lang.String(text));
        public static IEditable Replace(this IEditable e, int st, int en, string text) => e.Replace(st, en, new Java.Lang.String(text));
    }

    /// <summary>Text with spans (links and the like).</summary>
    public class SpannableString : Java.Lang.Object, ISpannable
    {
        protected string text;
        protected readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string text) { this.text = text ?? ""; }
        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString())
        {
            if (source is SpannableString s)
                spans.AddRange(s.spans);
        }

        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end)
        {
            var sub = new SpannableString(text.Substring(start, end - start));
            foreach (var (what, s, e) in spans.Where(p => p.End > start && p.Start < end))
                sub.spans.Add((what, Math.Max(s, start) - start, Math.Min(e, end) - start));
            return sub;
        }

        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) =>
            spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.Type.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();
        public int GetSpanStart(Java.Lang.Object tag) => spans.Where(s => s.What == tag).Select(s => s.Start).DefaultIfEmpty(-1).First();
        public int GetSpanEnd(Java.Lang.Object tag) => spans.Where(s => s.What == tag).Select(s => s.End).DefaultIfEmpty(-1).First();
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { RemoveSpan(what); spans.Add((what, start, end)); }
        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => s.What == what);
        public override string ToString() => text;
    }

    public class SpannableStringBuilder : SpannableString, IEditable
    {
        public SpannableStringBuilder() : base("") { }
        public SpannableStringBuilder(string text) : base(text) { }

        /// <summary>Every edit replaces a range; the builder's owner (a TextView's editable) is told the new text.</summary>
        public virtual IEditable Replace(int st, int en, Java.Lang.ICharSequence value)
        {
            text = text.Substring(0, st) + value + text.Substring(en);
            OnChanged();
            return this;
        }

        protected virtual void OnChanged() { }
        public IEditable Append(Java.Lang.ICharSequence value) => Replace(text.Length, text.Length, value);
        public IEditable Insert(int where, Java.Lang.ICharSequence value) => Replace(where, where, value);
        public IEditable Delete(int st, int en) => Replace(st, en, new Java.Lang.String(""));
        public void Clear() => Replace(0, text.Length, new Java.Lang.String(""));
    }

    /// <summary>A TextView's editable text: edits go back to the view (and through its watchers).</summary>
    internal sealed class Editable : SpannableStringBuilder
    {
        private readonly Android.Widget.TextView view;
        public Editable(Android.Widget.TextView view) { this.view = view; }
        public override IEditable Replace(int st, int en, Java.Lang.ICharSequence value)
        {
            var current = view.Text;
            view.Text = current.Substring(0, st) + value + current.Substring(en);
            return this;
        }
        public override string ToString() => view.Text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }

    public class Html : Java.Lang.Object
    {
        /// <summary>Reads the HTML into text and link spans (&lt;a href&gt; becomes a URLSpan); block tags become line breaks.</summary>
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var result = new SpannableString("");
            var sb = new StringBuilder();
            var links = new Stack<(string Href, int Start)>();
            var spans = new List<(Java.Lang.Object, int, int)>();
            foreach (Match m in Regex.Matches(source ?? "", @"<(/?)([a-zA-Z0-9]+)([^>]*)>|([^<]+)"))
            {
                if (m.Groups[4].Success)
                {
                    sb.Append(WebUtility.HtmlDecode(Regex.Replace(m.Groups[4].Value, @"\s+", " ")));
                    continue;
                }
                var closing = m.Groups[1].Value == "/";
                var tag = m.Groups[2].Value.ToLowerInvariant();
                if (tag == "br")
                    sb.Append('\n');
                else if (tag is "p" or "div" or "h1" or "h2" or "h3" or "h4" or "h5" or "h6" or "ul" or "ol" or "li")
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] != '\n')
                        sb.Append('\n');
                    if (tag is "p" or "h1" or "h2" or "h3" && closing)
                        sb.Append('\n');
                }
                else if (tag == "a" && !closing)
                    links.Push((Regex.Match(m.Groups[3].Value, @"href\s*=\s*[""']([^""']*)[""']").Groups[1].Value, sb.Length));
                else if (tag == "a" && links.Count > 0)
                {
                    var (href, start) = links.Pop();
                    spans.Add((new Style.URLSpan(WebUtility.HtmlDecode(href)), start, sb.Length));
                }
            }
            var spanned = new SpannableString(sb.ToString());
            foreach (var (what, start, end) in spans)
                spanned.SetSpan(what, start, end, SpanTypes.ExclusiveExclusive);
            return spanned;
        }
    }

    /// <summary>The text's layout as a grid: one unit per character and per line (nothing draws, so this is the stand-in's geometry).</summary>
    public class Layout : Java.Lang.Object
    {
        private readonly string[] lines;
        internal Layout(Android.Widget.TextView view) { lines = (view.Text ?? "").Split('\n'); }
        public int LineCount => lines.Length;
        public virtual int GetLineForVertical(int vertical) => Math.Clamp(vertical, 0, lines.Length - 1);
        public virtual int GetLineStart(int line) => lines.Take(line).Sum(l => l.Length + 1);
        public virtual int GetOffsetForHorizontal(int line, float horiz) => GetLineStart(line) + Math.Clamp((int)horiz, 0, lines[line].Length);
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : IJavaObject { }
    public interface IMovementMethod : IJavaObject { }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }

    public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static HideReturnsTransformationMethod Instance { get; } = new HideReturnsTransformationMethod();
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Text.Style
{
    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(View widget);
    }

    /// <summary>A link: a click opens its URL (ACTION_VIEW).</summary>
    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { Url = url; }
        public string Url { get; }
        public override void OnClick(View widget) => widget.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Url)));
    }
}

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject
    {
        float GetInterpolation(float input);
    }

    /// <summary>Nothing draws, so an animator jumps to its end value on the main loop and reports that one update.</summary>
    public class ValueAnimator : Java.Lang.Object
    {
        private float[] values;
        public event EventHandler<AnimatorUpdateEventArgs> Update;
        public virtual Java.Lang.Object AnimatedValue { get; private set; }
        public long Duration { get; private set; }
        public bool IsRunning { get; private set; }
        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { values = values, AnimatedValue = values[0] };
        public virtual ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
        public virtual void SetInterpolator(ITimeInterpolator value) { }
        public virtual void Start()
        {
            IsRunning = true;
            MainLoop.Instance.Enqueue(() =>
            {
                if (!IsRunning)
                    return;
                AnimatedValue = values[values.Length - 1];
                IsRunning = false;
                Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
            }, 0);
        }
        public virtual void Cancel() => IsRunning = false;
        public virtual void End() => Cancel();

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; set; }
        }
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator { }

    public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => 1 - (1 - input) * (1 - input);
    }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2 + 0.5);
    }

    /// <summary>An animation set on a view: running until cancelled when it repeats forever, else ended at once on the main loop.</summary>
    public abstract class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;
        public virtual IInterpolator Interpolator { get; set; }
        public virtual int RepeatCount { get; set; }
        public virtual long Duration { get; set; }
        public virtual bool FillAfter { get; set; }
        public bool HasStarted { get; private set; }
        public bool HasEnded { get; private set; }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        internal void Start()
        {
            HasStarted = true;
            HasEnded = false;
            if (RepeatCount != Infinite)
                MainLoop.Instance.Enqueue(() => { if (!HasEnded) { HasEnded = true; AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this)); } }, 0);
        }

        public virtual void Cancel() => HasEnded = true;

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees) { FromDegrees = fromDegrees; ToDegrees = toDegrees; }
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) : this(fromDegrees, toDegrees) { }
        public float FromDegrees { get; }
        public float ToDegrees { get; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }
}
