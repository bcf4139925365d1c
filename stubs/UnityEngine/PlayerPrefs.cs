// Stand-in for UnityEngine's PlayerPrefs: typed values kept in persistentDataPath/PlayerPrefs.txt, one
// "type<TAB>key<TAB>value" a line (i int, f float, s string; tabs, newlines and backslashes escaped);
// read at start (EngineHost.reset), written by Save() and on quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static void SetInt(string key, int value)
        {
            s_values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            s_values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            s_values[key] = value;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return s_values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return s_values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return s_values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return s_values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            s_values.Remove(key);
        }

        public static void DeleteAll()
        {
            s_values.Clear();
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in s_values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string value = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : kv.Value.ToString();
                sb.Append(type).Append('\t').Append(escape(kv.Key)).Append('\t').Append(escape(value)).Append('\n');
            }
            File.WriteAllText(file(), sb.ToString());
        }

        internal static void load()
        {
            s_values.Clear();
            if (!File.Exists(file()))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file()))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = unescape(parts[1]);
                string value = unescape(parts[2]);
                if (parts[0] == "i")
                {
                    s_values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (parts[0] == "f")
                {
                    s_values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    s_values[key] = value;
                }
            }
        }

        private static string file()
        {
            return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        }

        private static string escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    i++;
                    c = s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i];
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
