// Stand-in for the Unity engine: UnityEngine.PlayerPrefs. The values live in memory; Save (and the player quitting,
// Application.Exit) writes them to "PlayerPrefs.txt" under Application.persistentDataPath, and they are read back
// from there on first use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Only float and string values are kept; Unity's SetInt, GetInt and DeleteAll are not here.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string _loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                // If Application.persistentDataPath changes, unsaved values are dropped and the
                // file at the new path is read.
                if (_values == null || _loadedFrom != FilePath) Load();
                return _values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void SetFloat(string key, float value) { Values[key] = value; }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        // One line a value: type letter, key and value, the last two in base 64.
        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is float ? "f" : "s";
                string text = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : (string)pair.Value;
                sb.Append(type).Append(' ').Append(Encode(pair.Key)).Append(' ').Append(Encode(text)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, sb.ToString());
        }

        static void Load()
        {
            _values = new Dictionary<string, object>();
            _loadedFrom = FilePath;
            if (!File.Exists(_loadedFrom)) return;
            foreach (string line in File.ReadAllLines(_loadedFrom))
            {
                string[] parts = line.Split(' ');
                if (parts.Length != 3) continue;
                string key = Decode(parts[1]), text = Decode(parts[2]);
                float f;
                if (parts[0] == "f" && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) _values[key] = f;
                else if (parts[0] == "s") _values[key] = text;
            }
        }

        static string Encode(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }

        static string Decode(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
    }
}
