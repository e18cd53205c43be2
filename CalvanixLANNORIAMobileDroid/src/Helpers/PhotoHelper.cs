/*
 * Resolves an Android content or file URI to a filesystem path, and uses such paths to store and
 * show a per-user avatar image. GetPathFromUri picks a strategy from the URI's provider authority
 * or scheme. Where it needs a database lookup, it asks GetDataColumn to query the content resolver
 * for the _data column. SaveAvatarImageFromUri copies the resolved file and
 * SaveAvatarImageFromBitmap writes a JPEG; both write to the per-user file from
 * GetAvatarDistinationPath and record that path in Settings under ACCOUNT_AVATAR_PATH plus the
 * username. SetAvatarOnView reads that setting back and loads the image only if the file still
 * exists.
 */
using System;
using System.IO;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Refractored.Controls;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Uri = Android.Net.Uri;
using Settings = Calvanix.LANNORIA.Mobile.Helpers.Settings;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public static class PhotoHelper
    {
        private static readonly string TAG = "PhotoHelper";

        /// <summary>
        /// Document URIs on KitKat and later are decoded from their document id, and other URIs are
        /// handled by scheme. Returns null when no branch matches, for example a non-primary
        /// external storage volume or a scheme other than content or file.
        /// </summary>
        public static string GetPathFromUri(Context context, Uri uri)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && DocumentsContract.IsDocumentUri(context, uri))
            {
                if (isExternalStorageDocument(uri))
                {
                    // Document ids here take the form volume:relative path; for
                    // "primary:DCIM/a.jpg" the result is the external storage directory, a slash,
                    // then "DCIM/a.jpg".
                    string[] docs = DocumentsContract.GetDocumentId(uri).Split(':');
                    if (docs[0].Equals("primary", StringComparison.OrdinalIgnoreCase))
                    {
                        var dir = Android.OS.Environment.ExternalStorageDirectory;
                        return dir?.ToString() + "/" + docs[1];
                    }
                }

                else if (isDownloadsDocument(uri))
                {
                    var id = DocumentsContract.GetDocumentId(uri);
                    // Newer versions prefix the id: "raw:" and the file's path, or "msf:" and the
                    // picture's media store id.
                    if (id.StartsWith("raw:"))
                        return id.Substring(4);
                    if (id.StartsWith("msf:"))
                        return GetDataColumn(context, MediaStore.Images.Media.ExternalContentUri, "_id=?", new[] { id.Substring(4) });
                    Uri contentUri = ContentUris.WithAppendedId(
                        Uri.Parse("content://downloads/public_downloads"), long.Parse(id));
                    return GetDataColumn(context, contentUri, null, null);
                }

                else if (isMediaDocument(uri))
                {
                    // Media ids take the form type:row id, such as "image:17"; the type picks the
                    // media store table and the row id fills the _id=? selection.
                    string[] docs = DocumentsContract.GetDocumentId(uri).Split(':');
                    string type = docs[0];
                    Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    var selectionArgs = new string[] {docs[1]};
                    return GetDataColumn(context, contentUri, selection, selectionArgs);
                }
            }
            else
            {
                // For non-document URIs, content URIs are queried directly and file URIs already
                // carry the path.
                if (uri.Scheme.Equals("content", StringComparison.OrdinalIgnoreCase))
                {
                    if (isGooglePhotosUri(uri))
                    {
                        // URIs from this authority return their last path segment instead of being
                        // queried for _data.
                        return uri.LastPathSegment;
                    }

                    return GetDataColumn(context, uri, null, null);
                }

                if (uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
                {
                    return uri.Path;
                }
            }

            return null;
        }

        /// <summary>
        /// Queries the provider for the _data column only and returns its value from the first row,
        /// or null when the cursor is null or empty. A provider without that column makes
        /// GetColumnIndexOrThrow throw, and the exception reaches the caller. The finally block
        /// closes the cursor on every exit, including the early return.
        /// </summary>
        private static string GetDataColumn(Context context, Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null;
            var columnName = "_data";
            String[] projection = {columnName};
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs,
                    null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    var index = cursor.GetColumnIndexOrThrow(columnName);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// The four authority checks below compare the whole authority exactly and
        /// case-sensitively, and a null authority gives false.
        /// </summary>
        private static bool isExternalStorageDocument(Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        private static bool isDownloadsDocument(Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        private static bool isMediaDocument(Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        private static bool isGooglePhotosUri(Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }

        /// <summary>
        /// Any failure, including a null path from GetPathFromUri making File.Copy throw, is only
        /// logged. The caller gets no signal, and the stored setting keeps its old value because it
        /// is written after the copy.
        /// </summary>
        public static void SaveAvatarImageFromUri(Context context, string username, Uri uriSource)
        {
            try
            {
                LogHelper.D(TAG, "uri " + uriSource.ToString());
                var sourceFile = GetPathFromUri(context, uriSource);

                var distinationPath = GetAvatarDistinationPath(username);
                LogHelper.D(TAG, "copy from " + sourceFile + " to " + distinationPath);
                // Overwrite is true, so a new avatar replaces the user's previous file at the same
                // path.
                File.Copy(sourceFile, distinationPath, true);
                
                Settings.SetString(Settings.ACCOUNT_AVATAR_PATH + username, distinationPath);
            }
            catch (Exception e)
            {
                LogHelper.D(TAG, "Exception: " + e.Message + "  " +e.StackTrace);
            }
           
        }

        /// <summary>
        /// Unlike the URI variant, exceptions here reach the caller. FileMode.Create truncates any
        /// existing avatar, and 100 is the highest JPEG quality.
        /// </summary>
        public static void SaveAvatarImageFromBitmap(string username, Bitmap bitmap)
        {
            var path = GetAvatarDistinationPath(username);
            
            var fileStream = new FileStream(path, FileMode.Create);
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, fileStream);
            fileStream.Close();
            
            Settings.SetString(Settings.ACCOUNT_AVATAR_PATH + username, path);
        }

        /// <summary>
        /// Joins the app's personal folder with avatar_{username}.jpg, so each username maps to one
        /// file and a later save overwrites it.
        /// </summary>
        private static string GetAvatarDistinationPath(string username)
        {
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var fileName = $"avatar_{username}.jpg";
            return System.IO.Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Does nothing when no path is stored or the file is gone, leaving whatever image the view
        /// already shows. The stored path is wrapped as a path-only URI so that SetImageURI can
        /// load it.
        /// </summary>
        public static void SetAvatarOnView(string username, CircleImageView imageView)
        {
            var avatarPath = Settings.GetString(Settings.ACCOUNT_AVATAR_PATH + username);
            if (avatarPath.IsPresent())
            {
                var uri = new Uri.Builder().EncodedPath(avatarPath).Build();
                LogHelper.D(TAG, "get uri = " + uri.Path);
                if (File.Exists(uri.Path))
                {
                    imageView.SetImageURI(uri);
                }
            }
        }
    }
}
