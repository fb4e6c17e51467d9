// Stand-in for NGUI's Localization and UILocalize. The table is the TextAsset Resources/Localization,
// CSV: a header "KEY,<language>,<language>..." and then one "key,<text>,<text>..." line per key.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	public delegate void OnLocalizeNotification();

	// Called when the language changes; enabled UILocalize components re-read their text.
	public static OnLocalizeNotification onLocalize;

	static string[] mLanguages;
	static Dictionary<string, string[]> mDict;
	static int mColumn = 0;

	// The first language of the table until another is chosen; an unknown name changes nothing.
	public static string language
	{
		get { Load(); return mColumn < mLanguages.Length ? mLanguages[mColumn] : null; }
		set
		{
			Load();
			int i = Array.IndexOf(mLanguages, value);
			if (i >= 0) mColumn = i;
			if (onLocalize != null) onLocalize();
		}
	}

	// The text of the key in the current language, or the key itself when there is none.
	public static string Get(string key)
	{
		Load();
		string[] texts;
		if (key != null && mDict.TryGetValue(key, out texts) && mColumn < texts.Length) return texts[mColumn];
		return key;
	}

	static void Load()
	{
		if (mDict != null) return;
		mDict = new Dictionary<string, string[]>();
		mLanguages = new string[0];
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null) return;
		List<string[]> rows = ParseCsv(asset.text);
		if (rows.Count == 0) return;
		mLanguages = rows[0][1..];
		for (int i = 1; i < rows.Count; ++i)
			if (rows[i][0].Length > 0) mDict[rows[i][0]] = rows[i][1..];
	}

	// Fields may be quoted ("a, b" and "" for a quote); a literal \n in a text is a line break.
	static List<string[]> ParseCsv(string text)
	{
		List<string[]> rows = new List<string[]>();
		List<string> row = new List<string>();
		StringBuilder cell = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i <= text.Length; ++i)
		{
			char c = i < text.Length ? text[i] : '\n';
			if (quoted)
			{
				if (c != '"') cell.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); ++i; }
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',' || c == '\n')
			{
				row.Add(cell.ToString().Replace("\\n", "\n"));
				cell.Clear();
				if (c != '\n') continue;
				if (row.Count > 1 || row[0].Length > 0) rows.Add(row.ToArray());
				row.Clear();
			}
			else if (c != '\r') cell.Append(c);
		}
		return rows;
	}
}

public class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted = false;

	void OnEnable()
	{
		Localization.onLocalize += OnLocalize;
		if (mStarted) OnLocalize();
	}

	void OnDisable() { Localization.onLocalize -= OnLocalize; }

	void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	// Puts the key's text on the UILabel of this object; an empty key is taken from the label.
	void OnLocalize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null) return;
		if (string.IsNullOrEmpty(key)) key = label.text;
		if (!string.IsNullOrEmpty(key)) label.text = Localization.Get(key);
	}
}
