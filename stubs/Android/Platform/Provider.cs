// Stand-in for Mono.Android's Android.Provider (DocumentsContract, MediaStore), Android.Database (ICursor) and Android.Telephony (PhoneNumberFormattingTextWatcher).
using System;
using System.Linq;
using Android.Content;
using Android.Text;
using Java.Lang;
using Uri = Android.Net.Uri;

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        bool MoveToFirst();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Provider
{
    public sealed class DocumentsContract : Java.Lang.Object
    {
        // content://authority/document/ID or content://authority/tree/TREE/document/ID, segments decoded one by one.
        private static string[] Segments(Uri uri) =>
            new System.Uri(uri.ToString()).AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToArray();

        public static bool IsDocumentUri(Context context, Uri uri)
        {
            // The context is ignored and the authority is not checked, unlike Android, which also
            // requires the authority to belong to an installed documents provider.
            if (uri == null || uri.Scheme != "content")
                return false;
            var s = Segments(uri);
            return s.Length == 2 && s[0] == "document" || s.Length == 4 && s[0] == "tree" && s[2] == "document";
        }

        public static string GetDocumentId(Uri documentUri)
        {
            var s = Segments(documentUri);
            var i = Array.IndexOf(s, "document");
            return i >= 0 && i + 1 < s.Length ? s[i + 1] : throw new IllegalArgumentException("Invalid URI: " + documentUri);
        }
    }

    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        public sealed class Images
        {
            public sealed class Media
            {
                public static Uri ExternalContentUri => Uri.Parse("content://media/external/images/media");
            }
        }

        public sealed class Video
        {
            public sealed class Media
            {
                public static Uri ExternalContentUri => Uri.Parse("content://media/external/video/media");
            }
        }

        public sealed class Audio
        {
            public sealed class Media
            {
                public static Uri ExternalContentUri => Uri.Parse("content://media/external/audio/media");
            }
        }
    }
}

namespace Android.Telephony
{
    /// <summary>Formats the number as it is typed, by libphonenumber's as-you-type formatter for the country, as Android's does.</summary>
    public class PhoneNumberFormattingTextWatcher : Java.Lang.Object, ITextWatcher
    {
        private readonly PhoneNumbers.AsYouTypeFormatter formatter;
        private bool selfChange;

        public PhoneNumberFormattingTextWatcher(string countryCode)
        {
            CountryCode = countryCode;
            formatter = PhoneNumbers.PhoneNumberUtil.GetInstance().GetAsYouTypeFormatter(countryCode);
        }

        public string CountryCode { get; }

        public virtual void AfterTextChanged(IEditable s)
        {
            if (selfChange)
                return;
            formatter.Clear();
            string formatted = null;
            foreach (var c in s.ToString())
                if (char.IsDigit(c) || c == '+' || c == '*' || c == '#')
                    formatted = formatter.InputDigit(c);
            if (formatted == null || formatted == s.ToString())
                return;
            selfChange = true;
            s.Replace(0, s.Length(), new Java.Lang.String(formatted));
            selfChange = false;
        }
        /// <summary>
        /// This method and OnTextChanged do nothing here, unlike Android's watcher, which uses them
        /// to stop formatting once the user types or deletes a separator or a character that cannot
        /// be dialled; this stub goes on reformatting after every change.
        /// </summary>
        public virtual void BeforeTextChanged(ICharSequence s, int start, int count, int after) { }
        public virtual void OnTextChanged(ICharSequence s, int start, int before, int count) { }
    }
}
