// Stand-in for Unity's assets, audio and PlayerPrefs. A sound prints the line "sound: NAME" in place
// of playing; PlayerPrefs keep ints and strings in a plain file so they last from one run to the next.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip() { }
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour
	{
		public bool mute;

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
			Console.WriteLine("sound: " + (clip == null ? "(none)" : clip.name));
		}
	}

	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
	}

	public static class PlayerPrefs
	{
		static string filePath = "PlayerPrefs.txt";
		static Dictionary<string, string> values;

		/// <summary>The file the prefs are kept in; setting it reads that file on next use.</summary>
		public static string FilePath {
			get { return filePath; }
			set { filePath = value; values = null; }
		}

		// One line a key: key, tab, "i" or "s", tab, value.
		static Dictionary<string, string> Values {
			get {
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(filePath))
					foreach (string line in File.ReadAllLines(filePath)) {
						string[] parts = line.Split('\t');
						if (parts.Length == 3) values[parts[0]] = parts[1] + parts[2];
					}
				return values;
			}
		}

		static string Get(string key, char kind) {
			string v;
			return Values.TryGetValue(key, out v) && v[0] == kind ? v.Substring(1) : null;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue) {
			string v = Get(key, 'i');
			return v == null ? defaultValue : int.Parse(v);
		}
		public static void SetInt(string key, int value) { Values[key] = "i" + value; }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static void SetString(string key, string value) { Values[key] = "s" + value; }

		public static void Save() {
			var lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values)
				lines.Add(kv.Key + "\t" + kv.Value[0] + "\t" + kv.Value.Substring(1));
			File.WriteAllLines(filePath, lines);
		}
	}
}
