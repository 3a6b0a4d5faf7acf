using UnityEngine;

// Short names for the character drama texts (MS_CharDramaStringTable), by character skin id: CDST.g(id) the line
// of a character the player gains, CDST.w(id) its line on a battle won (the table's "gain" and "win" groups).
public static class CDST
{
	public static string g(int id)
	{
		return s("gain", id);
	}

	public static string w(int id)
	{
		return s("win", id);
	}

	private static string s(string group, int id)
	{
		MS_CharDramaStringTable table = MS_CharDramaStringTable.Instance;
		int offset;
		string str;
		if (table.groupOffset.TryGetValue(group, out offset) && table.stringMap.TryGetValue(offset + id, out str))
			return str;
		return string.Empty;
	}
}
