// Stand-in for UnityEngine.PlayerPrefs (Unity engine): small saved settings by key, kept in memory,
// loaded from PlayerPrefs.json in Application.persistentDataPath on first use and written there on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var pair in JObject.Parse(File.ReadAllText(FilePath)))
                        {
                            var entry = (JObject)pair.Value;
                            string kind = (string)entry["type"];
                            JToken v = entry["value"];
                            values[pair.Key] = kind == "int" ? (object)(int)v : kind == "float" ? (object)(float)v : (string)v;
                        }
                    }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        /// <summary>
        /// In this stub, only this call writes the file, so values not saved are lost when the
        /// process ends. Unity also writes PlayerPrefs when the application quits.
        /// </summary>
        public static void Save()
        {
            var root = new JObject();
            foreach (var pair in Values)
            {
                string kind = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                root[pair.Key] = new JObject { ["type"] = kind, ["value"] = JToken.FromObject(pair.Value) };
            }
            File.WriteAllText(FilePath, root.ToString(Formatting.Indented));
        }

        /// <summary>Forgets the values in memory; the next use loads the file again.</summary>
        internal static void ClearMemory() => values = null;
    }
}
