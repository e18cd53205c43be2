// Stand-in for Plugin.Connectivity (always connected here) and Plugin.Settings (values kept in a JSON file in the app's folder, as SharedPreferences would keep them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private class Connectivity : Abstractions.IConnectivity
        {
            public bool IsConnected => true;
        }

        public static Abstractions.IConnectivity Current { get; } = new Connectivity();
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool AddOrUpdateValue(string key, decimal value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, float value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
        decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        float GetValueOrDefault(string key, float defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        bool OpenAppSettings();
        void Remove(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => current.Value;

        /// <summary>The app's folder; ANDROID_APP_DATA points it elsewhere (the host and the tests do).</summary>
        public static string AppFolder =>
            Environment.GetEnvironmentVariable("ANDROID_APP_DATA") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "calvanix-app");

        private class FileSettings : ISettings
        {
            private readonly object sync = new object();

            private string PathOf(string fileName) => Path.Combine(AppFolder, (fileName ?? "settings") + ".json");

            private Dictionary<string, string> Load(string fileName)
            {
                var path = PathOf(fileName);
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }

            private bool Set(string key, string value, string fileName)
            {
                lock (sync)
                {
                    var values = Load(fileName);
                    values[key] = value;
                    Directory.CreateDirectory(AppFolder);
                    File.WriteAllText(PathOf(fileName), JsonSerializer.Serialize(values));
                    return true;
                }
            }

            private T Get<T>(string key, T defaultValue, string fileName, Func<string, T> parse)
            {
                lock (sync)
                    return Load(fileName).TryGetValue(key, out var value) ? parse(value) : defaultValue;
            }

            private static readonly CultureInfo C = CultureInfo.InvariantCulture;

            public bool AddOrUpdateValue(string key, decimal value, string fileName = null) => Set(key, value.ToString(C), fileName);
            public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString(C), fileName);
            public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value.ToString(C), fileName);
            public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
            public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(C), fileName);
            public bool AddOrUpdateValue(string key, float value, string fileName = null) => Set(key, value.ToString("R", C), fileName);
            public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value.ToBinary().ToString(C), fileName);
            public bool AddOrUpdateValue(string key, Guid value, string fileName = null) => Set(key, value.ToString(), fileName);
            public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, value.ToString("R", C), fileName);

            public void Clear(string fileName = null)
            {
                lock (sync)
                    if (File.Exists(PathOf(fileName)))
                        File.Delete(PathOf(fileName));
            }

            public bool Contains(string key, string fileName = null)
            {
                lock (sync)
                    return Load(fileName).ContainsKey(key);
            }

            public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null) => Get(key, defaultValue, fileName, v => decimal.Parse(v, C));
            public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName, bool.Parse);
            public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Get(key, defaultValue, fileName, v => long.Parse(v, C));
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName, v => v);
            public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName, v => int.Parse(v, C));
            public float GetValueOrDefault(string key, float defaultValue, string fileName = null) => Get(key, defaultValue, fileName, v => float.Parse(v, C));
            public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) => Get(key, defaultValue, fileName, v => DateTime.FromBinary(long.Parse(v, C)));
            public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null) => Get(key, defaultValue, fileName, Guid.Parse);
            public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => Get(key, defaultValue, fileName, v => double.Parse(v, C));

            public bool OpenAppSettings() => false;

            public void Remove(string key, string fileName = null)
            {
                lock (sync)
                {
                    var values = Load(fileName);
                    if (values.Remove(key))
                        File.WriteAllText(PathOf(fileName), JsonSerializer.Serialize(values));
                }
            }
        }
    }
}
