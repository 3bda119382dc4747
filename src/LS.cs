using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Localised strings. One table ships with the game (Data/Strings.tsv): a header line
/// "key, en, de, ..." and one line a key, the columns split by tabs. A text a language lacks
/// falls back to English; a key the table lacks shows as the key itself.
/// </summary>
public static class LS {
	static readonly string FILE_NAME = "Strings.tsv";
	static readonly string DEFAULT_LOCALE = "en";
	static readonly string PREF_KEY = "language";

	public static string locale = DEFAULT_LOCALE;

	// language -> (key -> text), as read from the table
	static Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
	// the texts of the current locale, English filling the gaps
	static Dictionary<string, string> strings = new Dictionary<string, string>();
	static HashSet<string> missingLogged = new HashSet<string>();

	/// <summary>
	/// Loads the table and picks the language the player chose (kept on the device), else the
	/// device language, or English when the table lacks it.
	/// </summary>
	public static void FirstInit(NanoMeta meta) {
		Load(Path.Combine(AppContext.BaseDirectory, "Data", FILE_NAME));
		string chosen = PlayerPrefs.GetString(PREF_KEY, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
		Select(languages.ContainsKey(chosen) ? chosen : DEFAULT_LOCALE);
	}

	static void Load(string path) {
		languages.Clear();
		missingLogged.Clear();
		if (!File.Exists(path)) {
			Debug.LogError("String table missing: " + path);
			return;
		}
		string[] lines = File.ReadAllLines(path);
		string[] header = lines.Length > 0 ? lines[0].Split('\t') : new string[0];
		for (int c = 1; c < header.Length; c++)
			languages[header[c].Trim()] = new Dictionary<string, string>();
		for (int i = 1; i < lines.Length; i++) {
			string[] cols = lines[i].Split('\t');
			if (cols[0].Length == 0)
				continue;
			for (int c = 1; c < cols.Length && c < header.Length; c++) {
				// An empty cell leaves the key to the English text.
				if (cols[c].Length > 0)
					languages[header[c].Trim()][cols[0]] = cols[c];
			}
		}
	}

	static void Select(string lang) {
		locale = lang;
		strings = new Dictionary<string, string>();
		Dictionary<string, string> texts;
		// English first, the language's own texts over it
		foreach (string l in new[] { DEFAULT_LOCALE, lang }) {
			if (languages.TryGetValue(l, out texts))
				foreach (var kv in texts)
					strings[kv.Key] = kv.Value;
		}
	}

	/// <summary>
	/// Switches to lang; true only when the locale changed to a language that the table holds.
	/// </summary>
	public static bool UpdateLocale(string lang) {
		if (string.IsNullOrEmpty(lang) || lang == locale || !languages.ContainsKey(lang))
			return false;
		Select(lang);
		PlayerPrefs.SetString(PREF_KEY, lang);
		return true;
	}

	public static bool HasKey(string nameId) {
		return nameId != null && strings.ContainsKey(nameId);
	}

	/// <summary>
	/// The text for stringId; a key the table lacks comes back as itself, logged once.
	/// </summary>
	public static string Get(string stringId) {
		if (stringId == null)
			return string.Empty;
		string text;
		if (strings.TryGetValue(stringId, out text))
			return text;
		if (missingLogged.Add(stringId) && NanoMeta.debugLogging)
			Debug.Log("No string for key " + stringId);
		return stringId;
	}

	public static string Format(string key, params object[] args) {
		return string.Format(CultureInfo.InvariantCulture, Get(key), args);
	}

	public static string ToMyUpper(this string s) {
		return s == null ? null : s.ToUpperInvariant();
	}
}
