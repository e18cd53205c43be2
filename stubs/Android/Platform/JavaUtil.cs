// Stand-in for Mono.Android's Java.Util (Locale, from .NET's cultures), and the Java.Util.Concurrent and Java.Security namespaces the app imports.
using System.Globalization;
using System.Linq;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language) : this(language, "") { }

        public Locale(string language, string country)
        {
            // A null language or country becomes empty in this stub, unlike Java's Locale
            // constructor, which throws NullPointerException on either.
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        public string Language { get; }
        public string Country { get; }

        public static Locale[] GetAvailableLocales() =>
            CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Where(c => c.TwoLetterISOLanguageName.Length == 2)
                .Select(c => new Locale(c.TwoLetterISOLanguageName, c.Name.Contains('-') ? c.Name.Substring(c.Name.LastIndexOf('-') + 1) : ""))
                .ToArray();

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
        public override bool Equals(object obj) => obj is Locale l && l.Language == Language && l.Country == Country;
        public override int GetHashCode() => ToString().GetHashCode();
    }
}

namespace Java.Util.Concurrent
{
    public class TimeoutException : Java.Lang.Exception
    {
        public TimeoutException() { }
        public TimeoutException(string message) : base(message) { }
    }
}

namespace Java.Security
{
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException() { }
        public GeneralSecurityException(string message) : base(message) { }
    }
}
