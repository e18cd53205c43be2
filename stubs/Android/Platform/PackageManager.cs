// Stand-in for Mono.Android's Android.Content.PM: manifest enums and a PackageManager that reads the app's version from its AndroidManifest.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Keyboard = 16, KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class NameNotFoundException : Java.Lang.Exception
    {
        public NameNotFoundException(string name) : base(name) { }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The app's manifest: AndroidManifest.xml beside the Resources folder, or in Properties there.</summary>
        public static string ManifestPath
        {
            get
            {
                var root = Path.GetDirectoryName(Engine.ResourceTable.Folder.TrimEnd(Path.DirectorySeparatorChar));
                return new[] { Path.Combine(root, "AndroidManifest.xml"), Path.Combine(root, "Properties", "AndroidManifest.xml") }.FirstOrDefault(File.Exists);
            }
        }

        /// <summary>Only the app itself is installed; its version comes from the manifest.</summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Android's PackageManager reports any installed package and, when the flags ask for
            // it, adds activities or meta-data; this stub knows only the app's own package,
            // ignores the flags, and with no manifest found gives a null version name and version
            // code 0.
            if (packageName != Engine.ResourceTable.PackageName)
                throw new NameNotFoundException(packageName);
            var manifest = ManifestPath == null ? null : XDocument.Load(ManifestPath).Root;
            int.TryParse((string)manifest?.Attribute(Engine.ResourceTable.AndroidNs + "versionCode"), out var code);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)manifest?.Attribute(Engine.ResourceTable.AndroidNs + "versionName"),
                VersionCode = code
            };
        }
    }
}
