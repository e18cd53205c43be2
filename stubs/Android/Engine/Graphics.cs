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
        public int ToArgb() => argb;
        public override string ToString() => $"#{(uint)argb:X8}";
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        /// <summary>The encoded image (nothing decodes pixels here).</summary>
        internal byte[] Data = new byte[0];

        /// <summary>Writes the bitmap's encoded bytes to the stream.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Format and quality are ignored: the stored encoded bytes are written out as they
            // are, whereas Android's Bitmap.compress encodes the pixels in the asked format at the
            // asked quality.
            stream.Write(Data, 0, Data.Length);
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat() { }
            /// <summary>
            /// Only Jpeg is offered here; Android's CompressFormat also has Png and Webp.
            /// </summary>
            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public class Canvas : Java.Lang.Object { }

    public class Paint : Java.Lang.Object { }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string path) { Path = path; }
        public string Path { get; }
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path);
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        public virtual int IntrinsicHeight => -1;
        public abstract void Draw(Canvas canvas);
        public virtual void SetBounds(int left, int top, int right, int bottom) { Bounds.Left = left; Bounds.Top = top; Bounds.Right = right; Bounds.Bottom = bottom; }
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
        private readonly int height;
        /// <summary>
        /// The intrinsicHeight argument has no counterpart in Android's ColorDrawable, whose
        /// intrinsic height is always -1.
        /// </summary>
        public ColorDrawable(Color color, int intrinsicHeight = -1) { Color = color; height = intrinsicHeight; }
        public Color Color { get; }
        public override int IntrinsicHeight => height;
        public override void Draw(Canvas canvas) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override void Draw(Canvas canvas) { }
    }
}

namespace Android.Net
{
    /// <summary>An immutable URI reference (RFC 2396), parsed from its text.</summary>
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public abstract string Scheme { get; }
        public abstract string Authority { get; }
        public abstract string Host { get; }
        public abstract string Path { get; }
        public abstract string EncodedPath { get; }
        public abstract string Query { get; }
        public abstract IList<string> PathSegments { get; }
        public virtual string LastPathSegment => PathSegments.LastOrDefault();

        /// <summary>The first decoded value of the query parameter, or null when the query lacks it.</summary>
        public virtual string GetQueryParameter(string key) => (Query ?? "").Split('&').Select(p => p.Split('=', 2))
            .Where(p => System.Uri.UnescapeDataString(p[0]) == key).Select(p => System.Uri.UnescapeDataString(p.ElementAtOrDefault(1) ?? "")).FirstOrDefault();

        public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        private sealed class StringUri : Uri
        {
            // scheme: //authority path ?query #fragment
            private static readonly Regex Parts = new Regex(@"^(?:([a-zA-Z][a-zA-Z0-9+.-]*):)?(?://([^/?#]*))?([^?#]*)(?:\?([^#]*))?(?:#(.*))?$");
            private readonly string text;
            private readonly Match match;

            public StringUri(string text)
            {
                this.text = text;
                match = Parts.Match(text);
            }

            private string Group(int i) => match.Groups[i].Success ? match.Groups[i].Value : null;
            public override string Scheme => Group(1);
            public override string Authority => Group(2) is { } a ? System.Uri.UnescapeDataString(a) : null;
            public override string Host => Authority?.Split('@').Last().Split(':')[0];
            public override string EncodedPath => Group(3);
            public override string Path => Group(3) is { } p ? System.Uri.UnescapeDataString(p) : null;
            public override string Query => Group(4);
            public override IList<string> PathSegments => (Path ?? "").Split('/').Where(s => s.Length > 0).ToList();
            public override string ToString() => text;
        }

        public sealed class Builder : Java.Lang.Object
        {
            private string path = "";
            /// <summary>
            /// Only an encoded path is kept, and Build reparses it as a whole URI text; Android's
            /// Uri.Builder also sets scheme, authority, query and fragment and appends path
            /// segments.
            /// </summary>
            public Builder EncodedPath(string value) { path = value; return this; }
            public Uri Build() => Parse(path);
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, TextVariationPassword = 128, TextFlagNoSuggestions = 524288 }

    public enum FromHtmlOptions { ModeLegacy = 0 }

    public interface ITextWatcher : IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
        IEditable Replace(int st, int en, Java.Lang.ICharSequence text);
    }

    /// <summary>A TextView's editable text: an edit sets the view's text (and so runs its watchers).</summary>
    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        private readonly Android.Widget.TextView view;
        public Editable(Android.Widget.TextView view) { this.view = view; }
        public int Length() => view.Text.Length;
        public char CharAt(int index) => view.Text[index];
        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end) => new Java.Lang.String(view.Text.Substring(start, end - start));
        public IEditable Replace(int st, int en, Java.Lang.ICharSequence text)
        {
            view.Text = view.Text.Substring(0, st) + text + view.Text.Substring(en);
            return this;
        }
        public override string ToString() => view.Text;
    }

    /// <summary>Text with spans (the links of HTML).</summary>
    internal sealed class SpannedString : Java.Lang.Object, ISpanned
    {
        private readonly string text;
        private readonly List<(Java.Lang.Object What, int Start, int End)> spans;

        public SpannedString(string text, List<(Java.Lang.Object, int, int)> spans) { this.text = text; this.spans = spans; }

        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end) =>
            new SpannedString(text.Substring(start, end - start), spans.Where(s => s.End > start && s.Start < end)
                .Select(s => (s.What, Math.Max(s.Start, start) - start, Math.Min(s.End, end) - start)).ToList());
        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) =>
            spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.Type.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();
        public override string ToString() => text;
    }

    public class Html : Java.Lang.Object
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>Reads the HTML into text and link spans (&lt;a href&gt; becomes a URLSpan); block tags become line breaks.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var sb = new StringBuilder();
            var links = new Stack<(string Href, int Start)>();
            var spans = new List<(Java.Lang.Object, int, int)>();
            // Only anchors become spans; other tags such as b, i, font or img are dropped with
            // their styling, whereas Android's Html.fromHtml turns them into style and image
            // spans.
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
                else if (tag is "p" or "div" or "h1" or "h2" or "h3" or "ul" or "ol" or "li")
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] != '\n')
                        sb.Append('\n');
                    if (tag == "p" && closing)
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
            return new SpannedString(sb.ToString(), spans);
        }
    }

    /// <summary>The text's layout as a grid: one unit per character and per line (nothing draws, so this is the stand-in's geometry).</summary>
    public class Layout : Java.Lang.Object
    {
        private readonly string[] lines;
        internal Layout(Android.Widget.TextView view) { lines = (view.Text ?? "").Split('\n'); }
        public virtual int GetLineForVertical(int vertical) => Math.Clamp(vertical, 0, lines.Length - 1);
        public virtual int GetOffsetForHorizontal(int line, float horiz) => lines.Take(line).Sum(l => l.Length + 1) + Math.Clamp((int)horiz, 0, lines[line].Length);
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : IJavaObject { }

    /// <summary>
    /// No member here: Android's PasswordTransformationMethod masks the shown text through
    /// getTransformation, while this stub changes nothing.
    /// </summary>
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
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
        /// <summary>
        /// Android's URLSpan also adds the app's package as the browser's application id extra and
        /// catches ActivityNotFoundException, logging a warning; here the intent goes out bare and
        /// nothing is caught.
        /// </summary>
        public override void OnClick(View widget) => widget.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Url)));
    }
}

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject { }

    /// <summary>Nothing draws, so an animator jumps to its end value on the main loop and reports that one update.</summary>
    public class ValueAnimator : Java.Lang.Object
    {
        private float[] values;
        public event EventHandler<AnimatorUpdateEventArgs> Update;
        public virtual Java.Lang.Object AnimatedValue { get; private set; }
        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { values = values, AnimatedValue = values[0] };
        public virtual ValueAnimator SetDuration(long duration) => this;
        public virtual void SetInterpolator(ITimeInterpolator value) { }
        public virtual void Start() => MainLoop.Instance.Enqueue(() =>
        {
            AnimatedValue = values[values.Length - 1];
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }, 0);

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

    public class LinearInterpolator : Java.Lang.Object, IInterpolator { }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator { }

    /// <summary>An animation set on a view; it runs until the view clears it (nothing draws).</summary>
    public abstract class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;
        public virtual IInterpolator Interpolator { get; set; }
        public virtual int RepeatCount { get; set; }
        public virtual long Duration { get; set; }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            // The pivot types and values are dropped; Android's RotateAnimation uses them to place
            // the centre of rotation.
            FromDegrees = fromDegrees;
            ToDegrees = toDegrees;
        }

        public float FromDegrees { get; }
        public float ToDegrees { get; }
    }
}
