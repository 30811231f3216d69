// Stand-in for Xam.Plugins.Settings (not served here): key/value settings kept as JSON in
// settings.json in the device's data folder (LocalApplicationData).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, bool value);
        void Remove(string key);
        void Clear();
    }

    class FileSettings : ISettings
    {
        readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "settings.json");

        Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        string Get(string key)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        bool Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key) ?? defaultValue;

        /// <summary>
        /// Every value is kept as text, so a typed overload only parses the stored string and falls
        /// back to the default when it does not parse; the plugin on Android stores typed
        /// SharedPreferences values instead.
        /// </summary>
        public int GetValueOrDefault(string key, int defaultValue) => int.TryParse(Get(key), out var value) ? value : defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue) => bool.TryParse(Get(key), out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);

        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString());

        public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());

        public void Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                values.Remove(key);
                Save(values);
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                Save(new Dictionary<string, string>());
            }
        }
    }
}
