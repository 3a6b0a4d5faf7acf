/*
 * Checks whether the asset bundles saved on the device match the hash values listed in
 * AS_PatchListClass.Instance.PatchTable, so callers can tell whether a patch download is still
 * needed. PatchExist walks every folder. PatchMiniExist checks the shared folders fully and, for
 * per-character folders, checks only the files the owned characters use. PatchTutorialExist checks
 * a fixed tutorial set. Each path calls SelectFolderTableLocal for a folder before running Compare
 * on that folder's files, and Compare passes only the file name to SetMd5. Folders missing from
 * PatchTableLocal get an empty table added before they are read.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MS_PatchCheckClass
{
	/// <summary>
	/// A true value runs the full check over every folder; false runs the reduced check built
	/// around the owned characters.
	/// </summary>
	public static bool PatchExist(bool all)
	{
		if (all)
		{
			return PatchExist();
		}
		return PatchMiniExist();
	}

	/// <summary>
	/// Returns false at the first file that is missing or whose hash differs. An empty PatchTable
	/// yields true.
	/// </summary>
	public static bool PatchExist()
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> item in AS_PatchListClass.Instance.PatchTable)
		{
			Dictionary<string, string> localTable;
			// Adds an empty local table for new folders, so the lookups below always have a
			// dictionary to read.
			if (!AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(item.Key, out localTable))
			{
				localTable = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(item.Key, localTable);
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(item.Key);
			foreach (KeyValuePair<string, string> fileItem in item.Value)
			{
				string value;
				// A missing local hash becomes an empty string, which makes Compare hash the file
				// on disk and cache the result.
				if (!localTable.TryGetValue(fileItem.Key, out value))
				{
					value = string.Empty;
				}
				if (!Compare(item.Key, fileItem.Key, fileItem.Value, value))
				{
					return false;
				}
			}
		}
		return true;
	}

	public static bool PatchMiniExist()
	{
		string localizationPath = AS_Define.GetLocalizationPath();
		// These folders hold per-character assets. The loop below skips them, and they are checked
		// later only for the characters in charData. The cut-in skill folder name carries the
		// localization path suffix.
		List<string> list = new List<string> { "BattleChar", "CharFull", "CutInNew", "CutIn" + localizationPath, "Drama", "Voice" };
		foreach (KeyValuePair<string, Dictionary<string, string>> item in AS_PatchListClass.Instance.PatchTable)
		{
			Dictionary<string, string> localTable;
			if (!AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(item.Key, out localTable))
			{
				localTable = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(item.Key, localTable);
			}
			// The skip comes after the local table is created, so excluded folders still receive a
			// PatchTableLocal entry.
			if (list.Contains(item.Key))
			{
				continue;
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(item.Key);
			foreach (KeyValuePair<string, string> fileItem in item.Value)
			{
				string value;
				if (!localTable.TryGetValue(fileItem.Key, out value))
				{
					value = string.Empty;
				}
				if (!Compare(item.Key, fileItem.Key, fileItem.Value, value))
				{
					return false;
				}
			}
		}
		// Also creates local entries for listed folders that PatchTable does not contain.
		for (int i = 0; i < list.Count; i++)
		{
			string folderKey = list[i];
			Dictionary<string, string> folderTable;
			if (!AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folderKey, out folderTable))
			{
				folderTable = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(folderKey, folderTable);
			}
		}
		List<string> fileList = new List<string>();
		for (int j = 0; j < AS_GlobalData.Instance.charData.Count; j++)
		{
			// IDs go through the alias lookup before formatting. D4 zero-pads the number, so a
			// resolved id of 12 gives "BattleChar0012Prefab".
			int id = AS_CharacterTable.Instance.ResolveBattleCharAlias(AS_GlobalData.Instance.charData[j].ID);
			fileList.Add(string.Format("BattleChar{0:D4}Prefab", id));
		}
		if (!FolderFileExist("BattleChar", fileList))
		{
			return false;
		}
		fileList.Clear();
		for (int k = 0; k < AS_GlobalData.Instance.charData.Count; k++)
		{
			int id = AS_CharacterTable.Instance.ResolveCharFullPicAlias(AS_GlobalData.Instance.charData[k].ID);
			fileList.Add(string.Format("Mon_{0:D4}_n", id));
		}
		if (!FolderFileExist("CharFull", fileList))
		{
			return false;
		}
		fileList.Clear();
		for (int l = 0; l < AS_GlobalData.Instance.charData.Count; l++)
		{
			int id = AS_CharacterTable.Instance.ResolveCutInAlias(AS_GlobalData.Instance.charData[l].ID);
			fileList.Add(string.Format("Cut-in_Monster{0:D4}", id));
		}
		if (!FolderFileExist("CutInNew", fileList))
		{
			return false;
		}
		fileList.Clear();
		for (int m = 0; m < AS_GlobalData.Instance.charData.Count; m++)
		{
			int id = AS_CharacterTable.Instance.ResolveCutInAlias(AS_GlobalData.Instance.charData[m].ID);
			// Uses the same cut-in alias as CutInNew, but adds the "-skill" suffix and looks in
			// the localized cut-in folder.
			fileList.Add(string.Format("Cut-in_Monster{0:D4}-skill", id));
		}
		if (!FolderFileExist("CutIn" + localizationPath, fileList))
		{
			return false;
		}
		fileList.Clear();
		for (int n = 0; n < AS_GlobalData.Instance.charData.Count; n++)
		{
			// Voice entries are used directly as bundle file names. Null lists and empty names are
			// skipped. Names shared between characters are added again and checked more than once.
			AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(AS_GlobalData.Instance.charData[n].ID);
			if (charDefine.Voice.Attack != null && charDefine.Voice.Attack.Count > 0)
			{
				for (int attackIndex = 0; attackIndex < charDefine.Voice.Attack.Count; attackIndex++)
				{
					if (!string.IsNullOrEmpty(charDefine.Voice.Attack[attackIndex]))
					{
						fileList.Add(charDefine.Voice.Attack[attackIndex]);
					}
				}
			}
			if (charDefine.Voice.Appear != null && charDefine.Voice.Appear.Count > 0)
			{
				for (int appearIndex = 0; appearIndex < charDefine.Voice.Appear.Count; appearIndex++)
				{
					if (!string.IsNullOrEmpty(charDefine.Voice.Appear[appearIndex]))
					{
						fileList.Add(charDefine.Voice.Appear[appearIndex]);
					}
				}
			}
			if (charDefine.Voice.Skill != null && charDefine.Voice.Skill.Count > 0)
			{
				for (int skillIndex = 0; skillIndex < charDefine.Voice.Skill.Count; skillIndex++)
				{
					if (!string.IsNullOrEmpty(charDefine.Voice.Skill[skillIndex]))
					{
						fileList.Add(charDefine.Voice.Skill[skillIndex]);
					}
				}
			}
			if (charDefine.Voice.Win != null && charDefine.Voice.Win.Count > 0)
			{
				for (int winIndex = 0; winIndex < charDefine.Voice.Win.Count; winIndex++)
				{
					if (!string.IsNullOrEmpty(charDefine.Voice.Win[winIndex]))
					{
						fileList.Add(charDefine.Voice.Win[winIndex]);
					}
				}
			}
		}
		if (!FolderFileExist("Voice", fileList))
		{
			return false;
		}
		return true;
	}

	public static bool PatchTutorialExist()
	{
		string localizationPath = AS_Define.GetLocalizationPath();
		List<string> list = new List<string>();
		// Each id is formatted like the per-character cut-ins, so 141 becomes
		// "Cut-in_Monster0141-skill".
		int[] array = new int[15] { 1, 3, 5, 7, 9, 11, 14, 18, 36, 38, 40, 129, 132, 135, 141 };
		for (int i = 0; i < array.Length; i++)
		{
			list.Add(string.Format("Cut-in_Monster{0:D4}-skill", array[i]));
		}
		if (!FolderFileExist("CutIn" + localizationPath, list))
		{
			return false;
		}
		list = new List<string>();
		list.Add("Zone00_00Prefab");
		if (!FolderFileExist("ZoneMap", list))
		{
			return false;
		}
		list = new List<string>
		{
			"NewGameTextSpriteCollection", "MainHomeTextSpriteCollection", "ShortCutTextSpriteCollection", "QuestWorldTextSpriteCollection", "QuestTextSpriteCollection", "AssistTextSpriteCollection", "QuestPartyTextSpriteCollection", "CharListTextSpriteCollection", "CharListBaseTextSpriteCollection", "TypeTextSpriteCollection",
			"CharSortTextSpriteCollection", "CharStatusTextSpriteCollection", "CharEvolveTextSpriteCollection", "CharUpgradeTextSpriteCollection", "CharUpgrade2TextSpriteCollection", "Compose_Eff01", "GachaExTextSpriteCollection", "GachaEffTextSpriteCollection", "PresentTextSpriteCollection", "BattleMainTextSpriteCollection",
			"BattleMenuTextSpriteCollection", "ResultTextSpriteCollection", "BattleTutorial11", "BattleTutorial12", "BattleTutorial13", "BattleTutorial14", "BattleTutorial21", "BattleTutorial22", "BattleTutorial23", "BattleTutorial31",
			"World_00_001"
		};
		// The UI bundles sit under the localization path, not at the root of persistentDataPath.
		if (!FolderFileExist(localizationPath + "/UI", list))
		{
			return false;
		}
		// Uses the overload without a list, so every file PatchTable holds for this folder is
		// checked.
		if (!FolderFileExist("BattleEffect"))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks only the names in fileList that PatchTable also lists for the folder. Names the
	/// server table does not know are ignored. A folder absent from PatchTable counts as present.
	/// </summary>
	private static bool FolderFileExist(string folder, List<string> fileList)
	{
		Dictionary<string, string> localTable;
		if (!AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out localTable))
		{
			localTable = new Dictionary<string, string>();
			AS_PatchListClass.Instance.PatchTableLocal.Add(folder, localTable);
		}
		AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
		Dictionary<string, string> table;
		if (AS_PatchListClass.Instance.PatchTable.TryGetValue(folder, out table))
		{
			for (int i = 0; i < fileList.Count; i++)
			{
				string key = fileList[i];
				string value;
				if (!localTable.TryGetValue(key, out value))
				{
					value = string.Empty;
				}
				if (table.ContainsKey(key) && !Compare(folder, key, table[key], value))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Checks every file PatchTable lists for the folder and stops at the first mismatch.
	/// </summary>
	private static bool FolderFileExist(string folder)
	{
		Dictionary<string, string> localTable;
		if (!AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out localTable))
		{
			localTable = new Dictionary<string, string>();
			AS_PatchListClass.Instance.PatchTableLocal.Add(folder, localTable);
		}
		AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
		Dictionary<string, string> table;
		if (AS_PatchListClass.Instance.PatchTable.TryGetValue(folder, out table))
		{
			foreach (KeyValuePair<string, string> item in table)
			{
				string value;
				if (!localTable.TryGetValue(item.Key, out value))
				{
					value = string.Empty;
				}
				if (!Compare(folder, item.Key, item.Value, value))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// An empty expected hash counts as up to date, and a missing file counts as out of date.
	/// Otherwise the cached local hash is compared with the expected one; when there is no cached
	/// hash, the file is hashed first. The disk path is persistentDataPath/folder/file.unity3d.
	/// </summary>
	public static bool Compare(string folder, string file, string md5, string md5Local)
	{
		if (string.IsNullOrEmpty(md5))
		{
			return true;
		}
		string text = Application.persistentDataPath + "/" + folder + "/" + file + ".unity3d";
		if (!File.Exists(text))
		{
			return false;
		}
		if (string.IsNullOrEmpty(md5Local))
		{
			md5Local = LoadMd5(text);
			// Caches the computed hash so later checks skip reading the file. If hashing fails, an
			// empty string is stored, so the next check hashes the file again.
			AS_PatchListClass.Instance.SetMd5(file, md5Local);
		}
		// string.Compare is case-sensitive here, so both hashes must use the same letter case to
		// match.
		if (string.Compare(md5, md5Local) != 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the hash of the whole file, or an empty string for an empty file or a read error.
	/// The error is logged, not thrown, so a failed read reaches Compare as a mismatch.
	/// </summary>
	public static string LoadMd5(string url)
	{
		try
		{
			byte[] array = File.ReadAllBytes(url);
			if (array != null && array.Length > 0)
			{
				return AS_Define.CalculateMD5(array);
			}
		}
		catch (System.Exception ex)
		{
			AS_Log.Error(ex.ToString());
		}
		return string.Empty;
	}
}
