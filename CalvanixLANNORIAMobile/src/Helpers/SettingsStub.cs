using Plugin.Settings.Abstractions;

using System;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    /// <summary>
    /// This is the Settings stub.
    /// </summary>
    public class SettingsStub: ISettings
    {
        /// <summary>Instance sigleton of settings class.</summary>
        private static readonly Lazy<ISettings> _instance = new Lazy<ISettings>(() => new SettingsStub());

        /// <summary>Gets the Instance singleton.</summary>
        public static ISettings Instance => _instance.Value;

        /// <summary>Adds or updates the value.</summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, decimal value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, float value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, Guid value, string fileName = null) => default;
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="value">Value to set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if added or updated and false if it is not</returns>
        public bool AddOrUpdateValue(string key, double value, string fileName = null) => default;
        /// <summary>
        /// Clears all values.
        /// </summary>
        /// <param name="fileName">Name of file for settings to be stored</param>
        public void Clear(string fileName = null)
        { }
        /// <summary>
        /// Determines whether the specified key contains key.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>True if value or default if not</returns>
        public bool Contains(string key, string fileName = null) => default;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public float GetValueOrDefault(string key, float defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="defaultValue">Default value if not set</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        /// <returns>Value or default</returns>
        public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => defaultValue;
        /// <summary>
        /// Opens the app settings.
        /// </summary>
        /// <returns><c>true</c>, if settings were opened, <c>false</c> otherwise.</returns>
        public bool OpenAppSettings() => true;
        /// <summary>
        /// Removes the key and value.
        /// </summary>
        /// <param name="key">Key for settting</param>
        /// <param name="fileName">Name of file for settings to be stored</param>
        public void Remove(string key, string fileName = null)
        { }
    }
}
