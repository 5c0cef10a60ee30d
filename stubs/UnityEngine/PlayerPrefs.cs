// A plain stand-in for the Unity engine: PlayerPrefs kept in a text file (Host.PrefsPath), one
// "key<TAB>type<TAB>value" a line; read at start, written on quit or Save.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values { get { if (values == null) Load(); return values; } }

		internal static void Load()
		{
			values = new Dictionary<string, object>();
			if (!File.Exists(Host.PrefsPath)) return;
			foreach (string line in File.ReadAllLines(Host.PrefsPath))
			{
				string[] f = line.Split('\t');
				if (f.Length < 3) continue;
				// Fields after the second are joined back with tabs, so a stored string may hold
				// tabs; a line with fewer than three fields is skipped, and a number that fails to
				// parse makes the whole load throw.
				string v = string.Join("\t", f, 2, f.Length - 2);
				if (f[1] == "int") values[f[0]] = int.Parse(v, CultureInfo.InvariantCulture);
				else if (f[1] == "float") values[f[0]] = float.Parse(v, CultureInfo.InvariantCulture);
				else values[f[0]] = v.Replace("\\n", "\n").Replace("\\\\", "\\");
			}
		}

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, object> kv in Values)
			{
				if (kv.Value is int) lines.Add(kv.Key + "\tint\t" + ((int)kv.Value).ToString(CultureInfo.InvariantCulture));
				else if (kv.Value is float) lines.Add(kv.Key + "\tfloat\t" + ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture));
				else lines.Add(kv.Key + "\tstring\t" + ((string)kv.Value).Replace("\\", "\\\\").Replace("\n", "\\n"));
			}
			File.WriteAllLines(Host.PrefsPath, lines);
		}

		static T Get<T>(string key, T defaultValue)
		{
			object o;
			return Values.TryGetValue(key, out o) && o is T ? (T)o : defaultValue;
		}

		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
	}
}
