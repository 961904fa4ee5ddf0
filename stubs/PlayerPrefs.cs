// Stand-in for Unity's PlayerPrefs: kept in a file so that progress survives a restart.
// The environment variable GODONG_PREFS names the file (default: godong-prefs.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Values live in memory, which stays empty until Load is called, and reach disk only on an
    /// explicit Save, whereas Unity loads automatically and also saves on application quit.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static string FilePath { get { return Environment.GetEnvironmentVariable("GODONG_PREFS") ?? "godong-prefs.txt"; } }

        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { values[key] = value.ToString(); }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "\t" + kv.Value.Replace("\n", "\\n")));
        }
    }
}
