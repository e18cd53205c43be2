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

        public virtual Configuration Configuration { get; } = new Configuration();
        public virtual DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public virtual string GetString(int id) => ResourceTable.GetString(id);
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => ResourceTable.Format(GetString(id), formatArgs);
        public virtual string[] GetStringArray(int id) => ResourceTable.GetStringArray(id);
        public virtual float GetDimension(int id) => ResourceTable.GetDimension(id);
        public virtual int GetColor(int id) => ResourceTable.GetColor(id);
        public virtual ColorStateList GetColorStateList(int id) => new ColorStateList(ResourceTable.GetColor(id));

        public virtual string GetQuantityString(int id, int quantity) => ResourceTable.GetQuantityString(id, quantity, Language);
        public string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs) => ResourceTable.Format(GetQuantityString(id, quantity), formatArgs);

        /// <summary>
        /// Only the locale is copied and the metrics argument is ignored, unlike Android, which
        /// applies the whole configuration and the given display metrics.
        /// </summary>
        public virtual void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Configuration.Locale = config.Locale;

        private string Language => Configuration.Locale?.Language ?? global::System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException() { }
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }

    public sealed class AssetManager : Java.Lang.Object { }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int color) { DefaultColor = color; }
        public int DefaultColor { get; }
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

        private string Value(int index) => index >= 0 && index < values.Length ? values[index] : null;

        public virtual string GetString(int index) => Value(index) is { } v ? ResourceTable.Resolve(v) : null;
        public virtual int GetResourceId(int index, int defValue) => ResourceTable.ParseReference(Value(index)) is var id && id != 0 ? id : defValue;

        /// <summary>The drawable of the attribute; for a theme attribute asked without XML (e.g. listDivider) a plain one-pixel divider.</summary>
        public virtual Drawable GetDrawable(int index)
        {
            var id = ResourceTable.ParseReference(Value(index));
            if (id != 0)
                return new ResourceDrawable(id);
            // If the attribute is missing from the XML, this stub gives a grey divider one pixel
            // high. Android's TypedArray.GetDrawable gives null for an attribute that is not
            // defined.
            return Value(index) == null && index < values.Length ? new ColorDrawable(new Android.Graphics.Color(unchecked((int)0xFF888888)), 1) : null;
        }

        public virtual void Recycle() { }
    }
}

namespace Android.Util
{
    /// <summary>The attributes of a view's XML element (Android.Views.XmlAttributeSet here).</summary>
    public interface IAttributeSet : IJavaObject { }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    /// <summary>The stand-in's screen: 360x640 dp at density 1 (mdpi).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;
        public int DensityDpi { get; set; } = 160;
    }

    public class TypedValue : Java.Lang.Object
    {
        /// <summary>
        /// Sp is scaled by Density just as Dip is. Android scales Sp by ScaledDensity, so the
        /// user's font size setting has no effect here.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip or ComplexUnitType.Sp => value * metrics.Density,
            ComplexUnitType.Pt => value * metrics.DensityDpi / 72,
            ComplexUnitType.In => value * metrics.DensityDpi,
            ComplexUnitType.Mm => value * metrics.DensityDpi / 25.4f,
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
