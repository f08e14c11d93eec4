// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object s_lock = new object();
        static Store s_store;
        static string s_path;
        static bool s_dirty;

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Store Data
        {
            get
            {
                string path = FilePath;
                if (s_store != null && path == s_path) return s_store;
                s_path = path;
                s_store = null;
                try { if (File.Exists(path)) s_store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)); }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + path + " can't be read (" + e.Message + ")"); }
                s_store ??= new Store();
                s_store.ints ??= new Dictionary<string, int>();
                s_store.floats ??= new Dictionary<string, float>();
                s_store.strings ??= new Dictionary<string, string>();
                s_dirty = false;
                return s_store;
            }
        }

        static void Remove(Store d, string key) { d.ints.Remove(key); d.floats.Remove(key); d.strings.Remove(key); }

        public static void SetInt(string key, int value) { lock (s_lock) { var d = Data; Remove(d, key); d.ints[key] = value; s_dirty = true; } }
        public static void SetFloat(string key, float value) { lock (s_lock) { var d = Data; Remove(d, key); d.floats[key] = value; s_dirty = true; } }
        public static void SetString(string key, string value) { lock (s_lock) { var d = Data; Remove(d, key); d.strings[key] = value ?? ""; s_dirty = true; } }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (s_lock) return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (s_lock) return Data.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue) { lock (s_lock) return Data.strings.TryGetValue(key, out var v) ? v : defaultValue; }

        public static bool HasKey(string key)
        {
            lock (s_lock) { var d = Data; return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key); }
        }
        public static void DeleteAll() { lock (s_lock) { var d = Data; d.ints.Clear(); d.floats.Clear(); d.strings.Clear(); s_dirty = true; } }

        public static void Save()
        {
            lock (s_lock)
            {
                var d = Data;
                try
                {
                    string tmp = s_path + ".tmp";
                    File.WriteAllText(tmp, JsonSerializer.Serialize(d, new JsonSerializerOptions { WriteIndented = true }));
                    File.Move(tmp, s_path, true);
                    s_dirty = false;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: can't write " + s_path + " (" + e.Message + ")"); }
            }
        }

        /// <summary>Writes unsaved changes (as Unity does on quit) and forgets the cache, so the file is read again.</summary>
        internal static void Flush()
        {
            lock (s_lock)
            {
                if (s_store != null && s_dirty) Save();
                s_store = null; s_path = null;
            }
        }
    }
}
