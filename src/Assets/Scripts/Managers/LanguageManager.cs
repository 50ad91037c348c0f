/*
 * Loads a tab-separated language sheet from Resources on first use into one key-to-text table per
 * language column. It cycles the stored language and replaces @KEY@ markers, falling back to the
 * first language, then to the key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

public class LanguageManager {
	private static Dictionary<string, Dictionary<string, string>> languageDictionary = null;
	private static List<string> languageRef;
	private static bool init;

	private static void Init() {
		languageDictionary = new Dictionary<string, Dictionary<string, string>> ();
		languageRef = new List<string> ();

		TextAsset data = (Resources.Load ("Dialogs/LanguageSheet") as TextAsset);
		string[] lines = data.text.Split ('\n');
		foreach (string l in lines) {
			string[] tokens = l.Split ('\t');
			// The header row names one language per column, and each language table also maps the
			// header key to that language's name.
			if (tokens [0] == "@LANGUAGE_ID@") {
				for (int i = 1; i < tokens.Length; i++) {
					languageRef.Add (tokens [i]);
					Dictionary<string,string> entries = new Dictionary<string, string>();
					entries.Add (tokens[0], tokens [i]);
					languageDictionary.Add (tokens[i], entries);
				}
			} else {
				for(int i = 1; i < tokens.Length; i++) {
					// Column i belongs to languageRef[i-1], so the header row must come first; a
					// repeated key throws from Dictionary.Add.
					languageDictionary [languageRef [i - 1]].Add (tokens [0], tokens [i]);
				}
			}
		}
		init = true;
	}

	public static void AdvanceLanguage() {
		if (!init)
			Init ();
		string current = Memory.GetString ("language");
		for (int i = 0; i < LanguageManager.languageRef.Count; i++) {
			if (LanguageManager.languageRef [i] == current) {
				// Wraps around: with three languages, index 2 advances to 0. An unlisted stored
				// language changes nothing, but drinks still reload.
				Memory.SetString ("language", LanguageManager.languageRef [(i + 1) % LanguageManager.languageRef.Count], false);
				Memory.SetBool ("changedLanguage", true);
				break;
			}
		}
		DrinkManager.Instance.Reload ();
	}

	public static string Check(string text) {
		// Lookarounds capture text between any two @ signs, so "@A@ and @B@" also yields " and ",
		// which is looked up and comes back unchanged if it is not a key.
		MatchCollection match = Regex.Matches(text, @"(?<=@)(.*?)(?=@)");
		foreach (Match m in match) {
			text = text.Replace ("@" + m.Groups [1].Value + "@", ReplaceKey ("@" + m.Groups [1].Value + "@"));
		}
		return text;
	}

	public static string ReplaceKey(string key) {
		if (!init)
			Init ();
		string current = Memory.GetString ("language");
		if (LanguageManager.languageDictionary.ContainsKey (current) && LanguageManager.languageDictionary [current].ContainsKey (key)) {
			return LanguageManager.languageDictionary [current] [key];
		}
		if (LanguageManager.languageDictionary [LanguageManager.languageRef [0]].ContainsKey (key)) {
			return LanguageManager.languageDictionary [LanguageManager.languageRef [0]] [key];
		}
		return key;
	}
}
