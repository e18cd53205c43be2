// Stand-in for Android's resource table: the app's generated Resource class (found by reflection) and its Resources folder (values, layouts, menus) read from the output directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Engine
{
    public static class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly object sync = new object();
        private static Dictionary<string, Dictionary<string, int>> ids;
        private static Dictionary<int, (string Kind, string Name)> names;
        private static Dictionary<string, XElement> values;
        private static Type resourceClass;
        private static Assembly[] scannedAssemblies = new Assembly[0];
        private static List<Type> appTypes = new List<Type>();

        /// <summary>The folder the app's build copies its Resources to.</summary>
        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string PackageName => ResourceClass?.Namespace?.ToLowerInvariant() ?? "app";

        /// <summary>Types of the loaded assemblies other than the framework's.</summary>
        public static IReadOnlyList<Type> AppTypes()
        {
            lock (sync)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (assemblies.Length != scannedAssemblies.Length)
                {
                    scannedAssemblies = assemblies;
                    appTypes = assemblies.Where(a => !a.IsDynamic && !IsFramework(a.GetName().Name))
                        .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                        .ToList();
                }
                return appTypes;
            }
        }

        private static bool IsFramework(string name) =>
            name.StartsWith("System") || name.StartsWith("Microsoft") || name == "mscorlib" || name == "netstandard" ||
            name.StartsWith("xunit") || name == "ReactiveUI" || name == "Splat" || name == "DynamicData" || name.StartsWith("Newtonsoft") || name.StartsWith("SQLite");

        public static Type FindType(string fullName) => fullName == null ? null : AppTypes().FirstOrDefault(t => t.FullName == fullName);

        /// <summary>The app's generated Resource class: a type named Resource with a nested Layout class.</summary>
        public static Type ResourceClass
        {
            get
            {
                if (resourceClass == null)
                    resourceClass = AppTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null && t.Assembly != typeof(ResourceTable).Assembly);
                return resourceClass;
            }
        }

        private static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
        {
            ["string"] = "String", ["color"] = "Color", ["drawable"] = "Drawable", ["id"] = "Id", ["layout"] = "Layout",
            ["array"] = "Array", ["dimen"] = "Dimension", ["style"] = "Style", ["mipmap"] = "Mipmap", ["menu"] = "Menu",
            ["attr"] = "Attribute", ["integer"] = "Integer", ["bool"] = "Boolean", ["plurals"] = "Plurals", ["xml"] = "Xml",
            ["font"] = "Font", ["anim"] = "Animation", ["raw"] = "Raw", ["styleable"] = "Styleable"
        };

        private static void LoadIds()
        {
            lock (sync)
            {
                if (ids != null)
                    return;
                var table = new Dictionary<string, Dictionary<string, int>>();
                var reverse = new Dictionary<int, (string, string)>();
                foreach (var kind in kinds)
                {
                    var nested = ResourceClass?.GetNestedType(kind.Value);
                    var map = new Dictionary<string, int>();
                    foreach (var field in nested?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
                        if (field.FieldType == typeof(int))
                        {
                            var value = (int)field.GetValue(null);
                            map[field.Name] = value;
                            if (kind.Key != "styleable")
                                reverse[value] = (kind.Key, field.Name);
                        }
                    table[kind.Key] = map;
                }
                names = reverse;
                ids = table;
            }
        }

        /// <summary>The id of a resource by its kind ("string", "id", "layout"...) and name, 0 when there is none.</summary>
        public static int GetId(string kind, string name)
        {
            LoadIds();
            if (!ids.TryGetValue(kind, out var map))
                return 0;
            name = name.Replace('.', '_');
            // Android's getIdentifier matches names exactly; this falls back to the first
            // case-insensitive match, so "Title" can find title.
            return map.TryGetValue(name, out var id) ? id : map.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public static (string Kind, string Name) GetName(int id)
        {
            LoadIds();
            return names.TryGetValue(id, out var n) ? n : (null, null);
        }

        public static string NameOf(int id) => GetName(id).Name;

        /// <summary>An "@kind/name" or "@+kind/name" reference as its id; 0 when the text is no reference.</summary>
        public static int ParseReference(string text)
        {
            if (text == null || !text.StartsWith("@") || !text.Contains('/'))
                return 0;
            var slash = text.IndexOf('/');
            var kind = text.Substring(1, slash - 1).TrimStart('+');
            if (kind.StartsWith("android:"))
                return 0;
            return GetId(kind, text.Substring(slash + 1));
        }

        /// <summary>The file of a resource id in the Resources folder (layout/x.xml...), null when there is none.</summary>
        public static string FileOf(int id)
        {
            var (kind, name) = GetName(id);
            if (name == null)
                return null;
            // Only the bare kind folder and its -v21 variant are searched; Android chooses among
            // all configuration qualifiers such as locale, density and night mode.
            foreach (var dir in new[] { kind, kind + "-v21" }.Select(d => Path.Combine(Folder, d)).Where(Directory.Exists))
            {
                var exact = Path.Combine(dir, name + ".xml");
                if (File.Exists(exact))
                    return exact;
                var other = Directory.EnumerateFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
                if (other != null)
                    return other;
            }
            return null;
        }

        public static XElement LoadXml(int id)
        {
            var file = FileOf(id) ?? throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} ({NameOf(id)})");
            return XDocument.Load(file).Root;
        }

        private static Dictionary<string, XElement> Values
        {
            get
            {
                lock (sync)
                {
                    if (values != null)
                        return values;
                    values = new Dictionary<string, XElement>();
                    // Only the unqualified values folder is read, so values-ru and other qualified
                    // folders never take part, unlike Android, which picks them by configuration.
                    var dir = Path.Combine(Folder, "values");
                    if (Directory.Exists(dir))
                        foreach (var file in Directory.EnumerateFiles(dir, "*.xml"))
                            foreach (var e in XDocument.Load(file).Root.Elements())
                            {
                                var kind = e.Name.LocalName switch
                                {
                                    "string-array" or "integer-array" => "array",
                                    "item" => (string)e.Attribute("type"),
                                    "declare-styleable" or "eat-comment" => null,
                                    var k => k
                                };
                                if (kind != null && e.Attribute("name") != null)
                                    values[kind + "/" + ((string)e.Attribute("name")).Replace('.', '_')] = e;
                            }
                    return values;
                }
            }
        }

        private static XElement Value(int id, string expected = null)
        {
            var (kind, name) = GetName(id);
            if (name == null || !Values.TryGetValue(kind + "/" + name, out var e) || expected != null && kind != expected)
                throw new Android.Content.Res.Resources.NotFoundException($"{expected ?? "Resource"} ID #0x{id:x}");
            return e;
        }

        /// <summary>Resolves "@string/x", "@color/x"... in an attribute value to the text of that value; other text is returned as it is.</summary>
        public static string Resolve(string text)
        {
            var id = ParseReference(text);
            if (id == 0)
                return text?.StartsWith("\\@") == true ? text.Substring(1) : text;
            var (kind, name) = GetName(id);
            return Values.TryGetValue(kind + "/" + name, out var e) ? Resolve(Unescape(e.Value)) : text;
        }

        private static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                text = text.Substring(1, text.Length - 2);
            var sb = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    var c = text[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                    sb.Append(text[i]);
            }
            return sb.ToString();
        }

        public static string GetString(int id) => Resolve(Unescape(Value(id).Value));

        public static string[] GetStringArray(int id) => Value(id, "array").Elements("item").Select(i => Resolve(Unescape(i.Value))).ToArray();

        public static int GetColor(int id) => ParseColor(Resolve(Value(id, "color").Value.Trim()));

        public static int ParseColor(string text)
        {
            var hex = text.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            var argb = uint.Parse(hex, NumberStyles.HexNumber);
            return (int)(hex.Length == 6 ? 0xFF000000 | argb : argb);
        }

        /// <summary>A dimension in pixels (the stand-in's display has density 1, so dp = sp = px).</summary>
        public static float GetDimension(int id) => ParseDimension(Resolve(Value(id, "dimen").Value.Trim()));

        public static float ParseDimension(string text)
        {
            var m = Regex.Match(text ?? "", @"^\s*(-?[\d.]+)\s*([a-z]*)");
            if (!m.Success)
                return 0;
            var v = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return m.Groups[2].Value switch { "in" => v * 160, "mm" => v * 160 / 25.4f, "pt" => v * 160 / 72, _ => v };
        }

        /// <summary>The plural form for the quantity by the rules of the configured language (Russian: one, few, many; others: one, other).</summary>
        public static string GetQuantityString(int id, int quantity, string language)
        {
            var items = Value(id, "plurals").Elements("item").ToDictionary(i => (string)i.Attribute("quantity"), i => Resolve(Unescape(i.Value)));
            var n = Math.Abs(quantity);
            string form;
            if (string.Equals(language, "ru", StringComparison.OrdinalIgnoreCase))
                form = n % 10 == 1 && n % 100 != 11 ? "one" : n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? "few" : "many";
            else
                form = n == 1 ? "one" : "other";
            // When neither the form nor "other" exists, Android throws
            // Resources.NotFoundException; this falls back to the first item, and a plurals with
            // no items throws InvalidOperationException from First.
            return items.TryGetValue(form, out var text) ? text : items.TryGetValue("other", out text) ? text : items.Values.First();
        }

        /// <summary>java.util.Formatter's %s, %d, %f, %1$s... as used in Android string resources.</summary>
        public static string Format(string format, object[] args)
        {
            var next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([a-zA-Z%])", m =>
            {
                var conversion = m.Groups[5].Value;
                if (conversion == "%")
                    return "%";
                if (conversion == "n")
                    return "\n";
                var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                // A missing argument becomes null, so %s gives "null" and %d gives 0, where
                // java.util.Formatter throws MissingFormatArgumentException.
                var arg = index < args.Length ? args[index] : null;
                if (arg is Java.Lang.Object jo && jo.Value != null)
                    arg = jo.Value;
                string text;
                switch (char.ToLowerInvariant(conversion[0]))
                {
                    case 'd':
                        // The "+", " " and "(" flags are matched but unused, so "%+d" of 5 gives
                        // "5" here and "+5" in Java.
                        text = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(m.Groups[2].Value.Contains(',') ? "N0" : "D", CultureInfo.CurrentCulture);
                        break;
                    case 'f':
                        text = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString((m.Groups[2].Value.Contains(',') ? "N" : "F") + (m.Groups[4].Success ? m.Groups[4].Value : "6"), CultureInfo.CurrentCulture);
                        break;
                    // Every other conversion prints ToString: %x of 255 gives "255" rather than
                    // Java's "ff", and %b of a non-null, non-boolean value prints that value
                    // rather than Java's "true".
                    default:
                        text = arg?.ToString() ?? "null";
                        break;
                }
                if (m.Groups[3].Success)
                {
                    var width = int.Parse(m.Groups[3].Value);
                    text = m.Groups[2].Value.Contains('-') ? text.PadRight(width) : text.PadLeft(width, m.Groups[2].Value.Contains('0') ? '0' : ' ');
                }
                return char.IsUpper(conversion[0]) ? text.ToUpperInvariant() : text;
            });
        }

        /// <summary>The styleable index fields of an int[] of Resource.Styleable: index → attribute name ("text" for android_text).</summary>
        public static Dictionary<int, string> StyleableNames(int[] attrs)
        {
            var result = new Dictionary<int, string>();
            var styleable = ResourceClass?.GetNestedType("Styleable");
            if (styleable == null || attrs == null)
                return result;
            var fields = styleable.GetFields(BindingFlags.Public | BindingFlags.Static);
            var array = fields.FirstOrDefault(f => f.FieldType == typeof(int[]) && (f.GetValue(null) == attrs || ((int[])f.GetValue(null)).SequenceEqual(attrs)));
            if (array != null)
                foreach (var f in fields.Where(f => f.FieldType == typeof(int) && f.Name.StartsWith(array.Name + "_")))
                {
                    var name = f.Name.Substring(array.Name.Length + 1);
                    result[(int)f.GetValue(null)] = name.StartsWith("android_") ? name.Substring(8) : name;
                }
            else
                for (var i = 0; i < attrs.Length; i++)
                    result[i] = NameOf(attrs[i]) ?? FrameworkAttributeName(attrs[i]);
            return result;
        }

        private static string FrameworkAttributeName(int id)
        {
            var field = typeof(Android.Resource.Attribute).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == id);
            return field == null ? null : char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1);
        }
    }
}
