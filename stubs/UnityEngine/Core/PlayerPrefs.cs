// Stand-in for Unity's UnityEngine.PlayerPrefs: ints and strings in PlayerPrefs.json under persistentDataPath, written through.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's PlayerPrefs, this stub has no SetFloat or GetFloat and no public Save, and it
    /// keeps its values in a JSON file under persistentDataPath rather than in Unity's per-platform
    /// store.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly object s_Lock = new object();
        private static Dictionary<string, object> s_Values;

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (Values.Remove(key))
                {
                    Save();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Values.Clear();
                Save();
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
            {
                object value;
                return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                object value;
                return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
            }
        }

        private static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
                // Every change is written to disk at once, whereas Unity keeps changes in memory
                // and writes them on PlayerPrefs.Save or when the application quits.
                Save();
            }
        }

        /// <summary>Forgets the values in memory; the next use reads the file under the (new) persistentDataPath.</summary>
        internal static void Reload()
        {
            lock (s_Lock)
            {
                s_Values = null;
            }
        }

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = Load();
                }
                return s_Values;
            }
        }

        private static Dictionary<string, object> Load()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return values;
            }
            JObject json = JObject.Parse(File.ReadAllText(path));
            foreach (JProperty property in json.Properties())
            {
                if (property.Value.Type == JTokenType.Integer)
                {
                    values[property.Name] = property.Value.Value<int>();
                }
                else if (property.Value.Type == JTokenType.String)
                {
                    values[property.Name] = property.Value.Value<string>();
                }
            }
            return values;
        }

        private static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
        }
    }
}
