// Stand-in for Mono.Android's Android.Content.Res and Android.Util: the app's resources (values from Resources/values), styled attributes from layout XML, display metrics of a density-1 screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Engine;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>The app's one set of resources.</summary>
        public static Resources Instance { get; } = new Resources();

        public static Resources System => Instance;

        public virtual Configuration Configuration { get; } = new Configuration();
        public virtual DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public virtual string GetString(int id) => ResourceTable.GetString(id);
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => ResourceTable.Format(GetString(id), formatArgs);
        public virtual Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(GetString(id));
        public virtual string[] GetStringArray(int id) => ResourceTable.GetStringArray(id);
        public virtual int[] GetIntArray(int id) => ResourceTable.GetIntArray(id);
        public virtual int GetInteger(int id) => ResourceTable.GetInteger(id);
        public virtual bool GetBoolean(int id) => ResourceTable.GetBoolean(id);
        public virtual float GetDimension(int id) => ResourceTable.GetDimension(id);
        public virtual int GetDimensionPixelSize(int id) => (int)Math.Round(ResourceTable.GetDimension(id));
        public virtual int GetDimensionPixelOffset(int id) => (int)ResourceTable.GetDimension(id);
        public virtual int GetColor(int id) => ResourceTable.GetColor(id);
        public virtual int GetColor(int id, Theme theme) => ResourceTable.GetColor(id);
        public virtual ColorStateList GetColorStateList(int id) => new ColorStateList(ResourceTable.GetColor(id));
        public virtual Drawable GetDrawable(int id) => new ResourceDrawable(id);
        public virtual Drawable GetDrawable(int id, Theme theme) => new ResourceDrawable(id);
        public virtual string GetResourceEntryName(int resid) => ResourceTable.NameOf(resid) ?? throw new NotFoundException($"Unable to find resource ID #0x{resid:x}");
        public virtual string GetResourceName(int resid) => ResourceTable.GetName(resid) is var (kind, name) && name != null ? $"{ResourceTable.PackageName}:{kind}/{name}" : throw new NotFoundException($"Unable to find resource ID #0x{resid:x}");
        public virtual int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.GetId(defType, name);

        public virtual string GetQuantityString(int id, int quantity) => ResourceTable.GetQuantityString(id, quantity, Language);
        public string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs) => ResourceTable.Format(GetQuantityString(id, quantity), formatArgs);

        private string Language => Configuration.Locale?.Language ?? global::System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        public virtual void UpdateConfiguration(Configuration config, DisplayMetrics metrics) { }

        public class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(null, attrs);
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray(set, attrs);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException() { }
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
        public float FontScale { get; set; } = 1;
        public int ScreenWidthDp { get; set; } = 360;
        public int ScreenHeightDp { get; set; } = 640;
        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        /// <summary>Opens a file of the app's Assets folder (copied beside Resources, when the app has one).</summary>
        public global::System.IO.Stream Open(string fileName) =>
            global::System.IO.File.OpenRead(global::System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int color) { DefaultColor = color; }
        public ColorStateList(int[][] states, int[] colors) { DefaultColor = colors.Length > 0 ? colors[colors.Length - 1] : 0; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
    }

    /// <summary>The values of the asked attributes, read from the view's XML attributes.</summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] values;

        public TypedArray(IAttributeSet set, int[] attrs)
        {
            var names = ResourceTable.StyleableNames(attrs);
            values = new string[attrs?.Length ?? 0];
            if (set is XmlAttributeSet xml)
                for (var i = 0; i < values.Length; i++)
                    if (names.TryGetValue(i, out var name) && name != null)
                        values[i] = xml.Get(name);
        }

        public int Length() => values.Length;
        public int IndexCount => values.Count(v => v != null);
        public bool HasValue(int index) => Value(index) != null;
        private string Value(int index) => index >= 0 && index < values.Length ? values[index] : null;

        public virtual string GetString(int index) => Value(index) is { } v ? ResourceTable.Resolve(v) : null;
        public virtual Java.Lang.ICharSequence GetText(int index) => GetString(index) is { } s ? new Java.Lang.String(s) : null;
        public virtual int GetResourceId(int index, int defValue) => ResourceTable.ParseReference(Value(index)) is var id && id != 0 ? id : defValue;
        public virtual bool GetBoolean(int index, bool defValue) => bool.TryParse(GetString(index), out var b) ? b : defValue;
        public virtual int GetInt(int index, int defValue) => int.TryParse(GetString(index), out var v) ? v : defValue;
        public virtual int GetInteger(int index, int defValue) => GetInt(index, defValue);
        public virtual float GetFloat(int index, float defValue) => float.TryParse(GetString(index), global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defValue;
        public virtual float GetDimension(int index, float defValue) => GetString(index) is { } s ? ResourceTable.ParseDimension(s) : defValue;
        public virtual int GetDimensionPixelSize(int index, int defValue) => (int)GetDimension(index, defValue);
        public virtual int GetColor(int index, int defValue) => GetString(index) is { } s && s.StartsWith("#") ? ResourceTable.ParseColor(s) : defValue;

        /// <summary>The drawable of the attribute; for a theme attribute asked without XML (e.g. listDivider) a plain one-pixel divider.</summary>
        public virtual Drawable GetDrawable(int index)
        {
            var id = ResourceTable.ParseReference(Value(index));
            if (id != 0)
                return new ResourceDrawable(id);
            return Value(index) == null && index < values.Length ? new ColorDrawable(Android.Graphics.Color.Gray) { IntrinsicHeightValue = 1 } : null;
        }

        public virtual void Recycle() { }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
        int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);
        bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    /// <summary>The stand-in's screen: 360x640 dp at density 1 (mdpi).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;
        public float ScaledDensity { get; set; } = 1;
        public int DensityDpi { get; set; } = 160;
        public int WidthPixels { get; set; } = 360;
        public int HeightPixels { get; set; } = 640;
        public float Xdpi { get; set; } = 160;
        public float Ydpi { get; set; } = 160;
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.Xdpi / 72,
            ComplexUnitType.In => value * metrics.Xdpi,
            ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
            _ => value
        };
    }

    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }
}
