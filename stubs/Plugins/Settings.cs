// Stand-in for Xam.Plugins.Settings, which NuGet does not serve here: a working replacement that keeps
// each value in a JSON file beside the app, read and written on every call, so it survives a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only these overloads exist here, without the optional fileName argument and without the
    /// Remove and Clear members of Xam.Plugins.Settings.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        long GetValueOrDefault(string key, long defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, int value);

        bool AddOrUpdateValue(string key, long value);

        bool Contains(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "settings.json");

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);

        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);

        public long GetValueOrDefault(string key, long defaultValue) => Get(key, defaultValue);

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);

        public bool AddOrUpdateValue(string key, int value) => Set(key, value);

        public bool AddOrUpdateValue(string key, long value) => Set(key, value);

        public bool Contains(string key) => Read().ContainsKey(key);

        private T Get<T>(string key, T defaultValue) =>
            Read().TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;

        private bool Set(string key, object value)
        {
            lock (FilePath)
            {
                var values = Read();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
            return true;
        }

        private Dictionary<string, object> Read()
        {
            lock (FilePath)
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, object>();
        }
    }
}
