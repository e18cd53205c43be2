// Stand-in for the third-party Xamarin bindings the app uses: Calligraphy (font config kept), CheeseBind (Cheeseknife wires [OnClick] methods to views' Click), Refractored.Controls (CircleImageView), XamarinBindings.MaterialProgressBar, Square.Picasso (the image URL is set on the target view), OxyPlot.Xamarin.Android (PlotView keeps its model) and Yandex AppMetrica (reports kept in memory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Calligraphy
{
    public class CalligraphyConfig : Java.Lang.Object
    {
        private static CalligraphyConfig current;

        private CalligraphyConfig(Builder builder)
        {
            FontPath = builder.FontPath;
            FontAttrId = builder.FontAttrId;
            CustomViewInflation = builder.CustomViewInflation;
        }

        public string FontPath { get; }
        public int FontAttrId { get; }
        public bool CustomViewInflation { get; }

        public static void InitDefault(CalligraphyConfig calligraphyConfig) => current = calligraphyConfig;

        public static CalligraphyConfig Get() => current ??= new Builder().Build();

        public class Builder : Java.Lang.Object
        {
            internal string FontPath { get; private set; }
            internal int FontAttrId { get; private set; }
            internal bool CustomViewInflation { get; private set; } = true;

            public Builder SetDefaultFontPath(string defaultFontAssetPath) { FontPath = defaultFontAssetPath; return this; }
            public Builder SetFontAttrId(int fontAssetAttrId) { FontAttrId = fontAssetAttrId; return this; }
            public Builder DisableCustomViewInflation() { CustomViewInflation = false; return this; }
            public CalligraphyConfig Build() => new CalligraphyConfig(this);
        }
    }

    public class CalligraphyContextWrapper : ContextWrapper
    {
        /// <summary>Fonts are not drawn here, so the context is used as it is.</summary>
        public static Context Wrap(Context context) => context;
    }
}

namespace CheeseBind
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnClickAttribute : Attribute
    {
        public OnClickAttribute(int resourceId) => ResourceId = resourceId;

        public int ResourceId { get; }
    }

    public static class Cheeseknife
    {
        private static readonly ConditionalWeakTable<object, List<(View View, EventHandler Handler)>> bindings = new ConditionalWeakTable<object, List<(View, EventHandler)>>();

        /// <summary>Attaches each [OnClick(id)] method of the parent to the Click of the view with that id.</summary>
        public static void Bind(object parent, View view)
        {
            Reset(parent);
            var list = bindings.GetOrCreateValue(parent);
            for (var type = parent.GetType(); type != null && type != typeof(object); type = type.BaseType)
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = method.GetCustomAttribute<OnClickAttribute>();
                    if (attribute == null)
                        continue;
                    var target = view.FindViewById(attribute.ResourceId)
                        ?? throw new InvalidOperationException($"No view with id {attribute.ResourceId} for {type.Name}.{method.Name}");
                    EventHandler handler = method.GetParameters().Length == 0
                        ? (s, e) => method.Invoke(parent, null)
                        : (EventHandler)method.CreateDelegate(typeof(EventHandler), parent);
                    target.Click += handler;
                    list.Add((target, handler));
                }
        }

        /// <summary>Detaches what Bind attached.</summary>
        public static void Reset(object parent)
        {
            if (!bindings.TryGetValue(parent, out var list))
                return;
            foreach (var (view, handler) in list)
                view.Click -= handler;
            bindings.Remove(parent);
        }
    }
}

namespace Refractored.Controls
{
    /// <summary>
    /// In this stub it draws as a plain ImageView, while the library's CircleImageView crops its
    /// image to a circle.
    /// </summary>
    public class CircleImageView : ImageView
    {
        public CircleImageView(Context context) : base(context) { }
        public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace XamarinBindings.MaterialProgressBar
{
    public class MaterialProgressBar : ProgressBar
    {
        public MaterialProgressBar(Context context) : base(context) { }
        public MaterialProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual bool ShowTrack { get; set; } = true;
    }
}

namespace Square.Picasso
{
    public class Picasso : Java.Lang.Object
    {
        /// <summary>
        /// Each call gives a new Picasso in this stub, unlike the library, which hands back one
        /// shared default instance.
        /// </summary>
        public static Picasso With(Context context) => new Picasso();

        public RequestCreator Load(string path) => new RequestCreator(path);
    }

    public class RequestCreator : Java.Lang.Object
    {
        private readonly string _path;

        internal RequestCreator(string path) => _path = path;

        /// <summary>The image is not fetched; its URL is set on the view as the image it shows.</summary>
        public void Into(ImageView target) => target.SetImageURI(_path == null ? null : Android.Net.Uri.Parse(_path));
    }
}

namespace OxyPlot.Xamarin.Android
{
    /// <summary>
    /// This stub keeps the model but draws nothing, unlike OxyPlot's PlotView, which renders the
    /// plot it is given.
    /// </summary>
    public class PlotView : View
    {
        public PlotView(Context context) : base(context) { }
        public PlotView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PlotModel Model { get; set; }
    }
}

namespace YandexMetricaPCL
{
    public interface IYandexMetrica
    {
        void ReportEvent(string message, IDictionary parameters);
        void ReportError(string message, Exception exception);
    }

    public static class YandexMetrica
    {
        public static IYandexMetrica Implementation { get; set; }
    }

    public class YandexMetricaConfig
    {
        public YandexMetricaConfig(string apiKey) => ApiKey = apiKey;

        public string ApiKey { get; }
        public bool? CrashReporting { get; set; }
        public bool? Logs { get; set; }
    }
}

namespace YandexMetricaAndroid
{
    using YandexMetricaPCL;

    public static class YandexMetricaImplementation
    {
        /// <summary>Installs the reporter; reports stay in memory (nothing is sent).</summary>
        public static void Activate(Context context, YandexMetricaConfig config, Application app) =>
            YandexMetrica.Implementation = new Reporter(config);

        public class Reporter : IYandexMetrica
        {
            internal Reporter(YandexMetricaConfig config) => Config = config;

            public YandexMetricaConfig Config { get; }
            public List<(string Name, IDictionary Parameters)> Events { get; } = new List<(string, IDictionary)>();
            public List<(string Message, Exception Error)> Errors { get; } = new List<(string, Exception)>();

            public void ReportEvent(string message, IDictionary parameters) => Events.Add((message, parameters));
            public void ReportError(string message, Exception exception) => Errors.Add((message, exception));
        }
    }
}
