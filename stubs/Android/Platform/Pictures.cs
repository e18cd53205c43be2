// Stand-in for the phone's camera and gallery apps: they answer the app's requests for a picture with the file the host names in ANDROID_PICTURE (none named: the user backs out).
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace Engine
{
    internal static class Pictures
    {
        /// <summary>Answers a camera or gallery request of <paramref name="caller"/> as those apps do; false for any other intent.</summary>
        public static bool Answer(Activity caller, Intent intent, int requestCode)
        {
            var target = intent.Action == Intent.ActionChooser ? intent.Extras?.Get(Intent.ExtraIntent) as Intent : intent;
            var camera = target?.Action == MediaStore.ActionImageCapture;
            var gallery = target?.Action == Intent.ActionGetContent && target.Type?.StartsWith("image/") == true;
            if (caller == null || requestCode < 0 || !camera && !gallery)
                return false;
            var file = System.Environment.GetEnvironmentVariable("ANDROID_PICTURE");
            Intent data = null;
            if (file != null && File.Exists(file) && camera)
            {
                // With no output file given, the camera hands back a small bitmap in the "data" extra.
                data = new Intent().PutExtra("data", new Bitmap { Data = File.ReadAllBytes(file) });
            }
            else if (file != null && File.Exists(file))
            {
                // The documents UI hands back a document of the shared storage ("primary:" + its path there);
                // a picture from a Download folder comes from the downloads provider ("raw:" + its full path).
                var download = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(file)) == "Download";
                var name = (download ? "Download/" : "Pictures/") + System.IO.Path.GetFileName(file);
                var copy = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, name);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
                data = new Intent().SetData(Uri.Parse(download
                    ? "content://com.android.providers.downloads.documents/document/" + System.Uri.EscapeDataString("raw:" + copy)
                    : "content://com.android.externalstorage.documents/document/" + System.Uri.EscapeDataString("primary:" + name)));
            }
            MainLoop.Instance.Enqueue(() => caller.DeliverResult(requestCode, (int)(data != null ? Result.Ok : Result.Canceled), data), 0);
            return true;
        }
    }
}
