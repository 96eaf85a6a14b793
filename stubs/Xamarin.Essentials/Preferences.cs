// Stand-in for Xamarin.Essentials.Preferences (the phone's shared preferences): the default store and the named
// stores are kept in one JSON file, preferences.json in the data folder, written on every change.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string DefaultStore = "default";
        private static readonly object Sync = new object();
        private static string loadedFrom;
        private static JObject stores;

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);
        public static string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, null);
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, defaultValue, sharedName);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, null);
        public static int Get(string key, int defaultValue, string sharedName) => Read(key, defaultValue, sharedName);
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, null);
        public static double Get(string key, double defaultValue, string sharedName) => Read(key, defaultValue, sharedName);
        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, null);
        public static DateTime Get(string key, DateTime defaultValue, string sharedName) =>
            DateTime.FromBinary(Read(key, defaultValue.ToBinary(), sharedName));

        public static void Set(string key, string value) => Set(key, value, null);
        public static void Set(string key, string value, string sharedName)
        {
            if (value == null)
                Remove(key, sharedName);
            else
                Write(key, value, sharedName);
        }
        public static void Set(string key, bool value) => Set(key, value, null);
        public static void Set(string key, bool value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, int value) => Set(key, value, null);
        public static void Set(string key, int value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, double value) => Set(key, value, null);
        public static void Set(string key, double value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, DateTime value) => Set(key, value, null);
        public static void Set(string key, DateTime value, string sharedName) => Write(key, value.ToBinary(), sharedName);

        public static bool ContainsKey(string key, string sharedName = null)
        {
            lock (Sync)
                return Store(sharedName).ContainsKey(key);
        }

        public static void Remove(string key, string sharedName = null)
        {
            lock (Sync)
            {
                if (Store(sharedName).Remove(key))
                    Save();
            }
        }

        public static void Clear(string sharedName = null)
        {
            lock (Sync)
            {
                Store(sharedName).RemoveAll();
                Save();
            }
        }

        private static T Read<T>(string key, T defaultValue, string sharedName)
        {
            lock (Sync)
                return Store(sharedName).TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
        }

        private static void Write(string key, object value, string sharedName)
        {
            lock (Sync)
            {
                Store(sharedName)[key] = new JValue(value);
                Save();
            }
        }

        private static string FilePath => DataFolder.File("preferences.json");

        /// <summary>Loads the file again when the data folder has changed since the last call.</summary>
        private static JObject Store(string sharedName)
        {
            var path = FilePath;
            if (path != loadedFrom)
            {
                stores = new JObject();
                if (File.Exists(path))
                {
                    using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
                        stores = JObject.Load(reader);
                }
                loadedFrom = path;
            }

            // A null name, an empty name and the name "default" all reach the same store in this
            // stub, while in Xamarin.Essentials a store explicitly named "default" is kept apart
            // from the unnamed default one.
            var name = string.IsNullOrEmpty(sharedName) ? DefaultStore : sharedName;
            if (!(stores[name] is JObject store))
                stores[name] = store = new JObject();
            return store;
        }

        private static void Save() => File.WriteAllText(loadedFrom, stores.ToString());
    }
}
