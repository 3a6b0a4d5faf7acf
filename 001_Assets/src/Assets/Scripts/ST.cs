/*
 * Looks up display text by numeric id. s reads the shared string table, and sys reads a
 * system-string file for the current language, kept in a static cache. sys picks the file from the
 * Localization preference and loads it only when nothing is cached yet or the language has changed
 * since the last load.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

// Short names for the texts: ST.s(id) from AS_StringTable, ST.sys(id) from the system strings
// (the client's own messages, which ship with it: Resources "GameData/AS_SystemString[EN|TC]").
public static class ST
{
	// ST.s(offset + id)
	public const int CHAR_NAME = 600000;
	public const int EXTICKET = 1900000;
	public const int WEAPON = 3100000;
	public const int WEAPON_DESC = 3200000;

	private static readonly string SYS_NAME = "AS_SystemString";
	private static Dictionary<int, string> sysMap = null;
	private static string sysFile = null;

	public static string s(int id)
	{
		string str;
		Dictionary<int, string> map = AS_StringTable.Instance.stringMap;
		// An id missing from the table, or a table that is not there yet, gives an empty string.
		if (map != null && map.TryGetValue(id, out str))
			return str;
		return string.Empty;
	}

	public static string sys(int id)
	{
		string file = SYS_NAME;
		// With no preference saved (-1) or any other language, the file has no suffix; EN reads
		// AS_SystemStringEN and TC reads AS_SystemStringTC.
		int localization = PlayerPrefs.GetInt("Localization", -1);
		if (localization == (int)AS_Define.LanguageType.EN)
			file += "EN";
		else if (localization == (int)AS_Define.LanguageType.TC)
			file += "TC";

		// The cache is reloaded whenever the chosen file differs from the cached one, for example
		// after a switch from EN to TC.
		if (sysMap == null || sysFile != file)
			LoadSystemString(file);

		string str;
		if (sysMap.TryGetValue(id, out str))
			return str;
		return string.Empty;
	}

	// { "<id>": "text", ... }
	private static void LoadSystemString(string file)
	{
		// The map is replaced before the resource is read, so a missing file leaves an empty cache
		// rather than null, and sys returns empty strings until the language changes.
		sysMap = new Dictionary<int, string>();
		sysFile = file;

		TextAsset ta = Resources.Load("GameData/" + file) as TextAsset;
		if (ta == null)
		{
			AS_Log.Error("ERROR: no system strings: " + file);
			return;
		}
		try
		{
			foreach (KeyValuePair<string, JSONValue> pair in JSONObject.Parse(ta.text))
				sysMap[Convert.ToInt32(pair.Key)] = pair.Value.Str;
		}
		catch (Exception ex)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + file + " " + ex.ToString());
		}
	}
}

public class StringTable
{
	// ids of AS_StringTable named in code
	public enum ID
	{
		AS_UI_GENERAL_1302000 = 1302000,
	}
}
