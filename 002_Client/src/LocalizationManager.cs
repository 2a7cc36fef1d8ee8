using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Client
{
    /// <summary>
    /// The string table of the game's texts. Init loads it from the shipped data file
    /// Localization.json: the file named by the environment variable CLIENT_LOCALIZATION_FILE, else
    /// the one beside the program. A key that is not in the table shows as the key itself.
    /// </summary>
    public static class LocalizationManager
    {
        public const string FileVariable = "CLIENT_LOCALIZATION_FILE";
        private const string FileName = "Localization.json";

        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        [Serializable]
        private struct LocalizationData
        {
            public LocalizationItem[] items;
        }

        [Serializable]
        private struct LocalizationItem
        {
            public string key;
            public string value;
        }

        /// <summary>
        /// Loads the table again; a missing or unreadable file leaves it empty and logs an error.
        /// </summary>
        public static void Init()
        {
            values.Clear();
            string path = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, FileName);
            try
            {
                var data = JsonUtility.FromJson<LocalizationData>(File.ReadAllText(path));
                if (data.items != null)
                {
                    foreach (var item in data.items)
                    {
                        if (!string.IsNullOrEmpty(item.key))
                            values[item.key] = item.value;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Localization file not loaded: " + path + " (" + e.Message + ")");
            }
        }

        public static bool TryGetLocalizedValue(string key, out string value)
        {
            if (key != null && values.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        public static string GetLocalizedValue(string key)
        {
            string value;
            return TryGetLocalizedValue(key, out value) ? value : key;
        }

        /// <summary>
        /// The value with the arguments put into its {0}, {1}... places; a value that does not fit
        /// the arguments is returned as it is.
        /// </summary>
        public static string GetFormat(string key, params object[] args)
        {
            string format = GetLocalizedValue(key);
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                Debug.LogWarning("Localization value of \"" + key + "\" does not fit its arguments");
                return format;
            }
        }
    }
}
