// Stand-in for the PlayerPrefsX helper: bools, ints and int arrays kept through PlayerPrefs.
using System;
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX
{
	public static bool GetBool(string name) { return GetBool(name, false); }
	public static bool GetBool(string name, bool defaultValue) { return PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) == 1; }
	public static void SetBool(string name, bool value) { PlayerPrefs.SetInt(name, value ? 1 : 0); }

	public static int GetInt(string name, int defaultValue) { return PlayerPrefs.GetInt(name, defaultValue); }
	public static void SetInt(string name, int value) { PlayerPrefs.SetInt(name, value); }

	/// <summary>A missing key gives defaultSize entries of defaultValue.</summary>
	public static int[] GetIntArray(string key, int defaultValue, int defaultSize) {
		if (!PlayerPrefs.HasKey(key)) return Enumerable.Repeat(defaultValue, defaultSize).ToArray();
		string stored = PlayerPrefs.GetString(key);
		return stored.Length == 0 ? new int[0] : stored.Split(',').Select(int.Parse).ToArray();
	}

	public static void SetIntArray(string key, int[] values) { PlayerPrefs.SetString(key, string.Join(",", values)); }
}
