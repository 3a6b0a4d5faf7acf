/*
 * Loads the character definitions into a table sorted by character ID and resolves which
 * character's art or actions a character uses. The singleton is found or created on first use of
 * Instance. Awake makes the table, and Start calls LoadData, which clears it and runs
 * GetJSONUpdate as a coroutine. That coroutine reads JSON from a downloaded asset bundle or from
 * Resources, parses each entry, and sets loaded once parsing has ended, whether or not it worked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;

public class AS_CharacterTable : MonoBehaviour
{
	private static AS_CharacterTable instance = null;

	private readonly string NAME = "AS_CharacterDefine";
	private SortedDictionary<int, AS_CharacterDefine> charTable;

	public bool loaded = false;

	public static AS_CharacterTable Instance
	{
		get
		{
			if (instance == null)
			{
				// An instance already in the scene is used first. Otherwise AddComponent runs
				// Awake at once, which sets instance and creates the table before the assignment
				// below.
				instance = (AS_CharacterTable)FindObjectOfType(typeof(AS_CharacterTable));

				if (instance == null)
				{
					GameObject obj = new GameObject();
					obj.name = "CharacterTable";
					instance = (AS_CharacterTable)obj.AddComponent(typeof(AS_CharacterTable));
				}
			}
			return instance;
		}
	}

	private void Awake()
	{
		// A second copy destroys its own GameObject, so the one that woke first keeps the table.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
			// Init must run here, before Start, because Reset in LoadData clears the table that
			// Init creates.
			Init();
		}
	}

	private void Start()
	{
		LoadData();
	}

	private void Init()
	{
		charTable = new SortedDictionary<int, AS_CharacterDefine>();
	}

	private IEnumerator GetJSONUpdate()
	{
		string strData = "";

		// The bundle is tried only when CheckFile reports false and either the debug flag is on or
		// the game is not running in the Unity editor.
		if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d")
			|| (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
			&& (Application.platform == RuntimePlatform.OSXEditor
			|| Application.platform == RuntimePlatform.WindowsEditor))))
		{
			string url = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if (File.Exists(url))
			{
				url = "file://" + url;
				WWW assetBundleDownload = new WWW(url);
				yield return assetBundleDownload;
				if (assetBundleDownload.assetBundle != null)
				{
					TextAsset ta = (TextAsset)Instantiate(assetBundleDownload.assetBundle.mainAsset);
					strData = ta.text;
					assetBundleDownload.assetBundle.Unload(false);
					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				assetBundleDownload.Dispose();
			}
		}

		// An empty string after the bundle step, whether no bundle was read or it held no text,
		// falls back to the copy in Resources.
		if (strData == "")
		{
			TextAsset ta = (TextAsset)Resources.Load("GameData/" + NAME);
			if (ta != null) strData = ta.text;
		}

		try
		{
			JSONObject jsonObject = JSONObject.Parse(strData);
			if (jsonObject != null)
				ParseCharacterTable(jsonObject);
			else
				AS_Log.Error("Invalid file: " + NAME);
		}
		catch (Exception ex)
		{
			// An exception stops parsing, but definitions already added stay in the table and
			// loaded is still set.
			AS_Log.Error("AS_CharacterTable: " + ex.ToString());
		}

		loaded = true;
	}

	// { "<charID>": { "<field>": value, ... }, ... }
	private void ParseCharacterTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (pair.Value.Type != JSONValueType.Object) continue;

			AS_CharacterDefine def = new AS_CharacterDefine();
			// Convert.ToInt32 throws on a key that is not a number, which ends the whole parse
			// through the catch in GetJSONUpdate.
			def.ID = Convert.ToInt32(pair.Key);
			ParseCharacterJSONObject(pair.Value.Obj, def);

			// Different keys can give the same ID, for example "7" and "07" both convert to 7; the
			// first is kept and the second is only logged.
			if (charTable.ContainsKey(def.ID))
				AS_Log.Error("charTable : ID=" + def.ID + " already exists");
			else
				charTable.Add(def.ID, def);
		}
	}

	private void ParseCharacterJSONObject(JSONObject jsonObject, AS_CharacterDefine def)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			JSONValue v = pair.Value;
			// Keys are lowered before matching, so MaxLevel and maxlevel both set maxLevel; keys
			// not listed are ignored.
			switch (pair.Key.ToLower())
			{
			case "rare": def.rare = (int)v.Number; break;
			case "name": def.name = v.Str; break;
			case "sex": def.sex = (int)v.Number; break;
			case "type1": def.type1 = (AS_UnitType)(int)v.Number; break;
			case "race": def.race = (int)v.Number; break;
			case "race2": def.race2 = (int)v.Number; break;
			case "element1": def.element1 = AS_Define.ParseElement(v.Str); break;
			case "size": def.size = (int)v.Number; break;
			case "cost": def.cost = (int)v.Number; break;
			case "maxlevel": def.maxLevel = (int)v.Number; break;
			case "iconalias": def.iconAlias = (int)v.Number; break;
			case "fullpicalias": def.fullPicAlias = (int)v.Number; break;
			case "battlecharalias": def.battleCharAlias = (int)v.Number; break;
			case "actionalias": def.actionAlias = (int)v.Number; break;
			case "cutinalias": def.cutInAlias = (int)v.Number; break;
			case "maxsyncbase": def.maxSyncBase = (int)v.Number; break;
			case "leaderskill": def.leaderSkill = (int)v.Number; break;
			case "skill": def.skill = (int)v.Number; break;
			case "skillupgroup": def.skillUpGroup = (int)v.Number; break;
			case "sp": def.SP = (int)v.Number; break;
			case "maxskilllevel": def.maxSkillLevel = (int)v.Number; break;
			case "exptableid": def.expTableID = (int)v.Number; break;
			case "terrainskillpool": def.terrainSkillPool = (int)v.Number; break;
			case "fixedprice": def.fixedPrice = (int)v.Number; break;
			case "fixedexp": def.fixedExp = (int)v.Number; break;
			case "ultraflag": def.UltraFlag = v.Boolean; break;
			case "albumflag": def.AlbumFlag = v.Boolean; break;
			case "cutinoffsetx": def.cutInOffsetX = (float)v.Number; break;
			case "barrieroffsetx": def.barrierOffsetX = (float)v.Number; break;
			case "barrieroffsety": def.barrierOffsetY = (float)v.Number; break;
			case "keepfoodadd": def.keepFoodAdd = (int)v.Number; break;
			case "foodhpadd": def.foodHpAdd = (int)v.Number; break;
			case "foodatkadd": def.foodAtkAdd = (int)v.Number; break;
			case "fooddefadd": def.foodDefAdd = (int)v.Number; break;
			case "foodheladd": def.foodHelAdd = (int)v.Number; break;
			case "foodhpadd2": def.foodHpAdd2 = (int)v.Number; break;
			case "foodatkadd2": def.foodAtkAdd2 = (int)v.Number; break;
			case "fooddefadd2": def.foodDefAdd2 = (int)v.Number; break;
			case "foodheladd2": def.foodHelAdd2 = (int)v.Number; break;
			case "downtype": def.downType = (int)v.Number; break;
			case "spcard": def.spCard = (int)v.Number; break;
			case "recyclepoint": def.recyclePoint = (int)v.Number; break;
			case "exploreskill": def.exploreSkill = (int)v.Number; break;
			case "syncgroup": def.syncGroup = (int)v.Number; break;
			case "abilitylist": JSONHelper.JSONArrayToList(v.Array, def.abilityList); break;
			case "syncabilitylist": JSONHelper.JSONArrayToList(v.Array, def.syncAbilityList); break;
			case "effectfile":
				// At most MAX_EFFECT_FILE names are set, by position; extra names are dropped.
				for (int i = 0; i < v.Array.Length && i < AS_CharacterDefine.MAX_EFFECT_FILE; i++)
					def.SetEffectFile(i, v.Array[i].Str);
				break;
			case "voice":
				// Voice subkeys match without regard to case, and each one fills its list through
				// JSONHelper.
				foreach (KeyValuePair<string, JSONValue> voice in v.Obj)
				{
					if (string.Compare(voice.Key, "appear", true) == 0)
						JSONHelper.JSONArrayToList(voice.Value.Array, def.Voice.Appear);
					else if (string.Compare(voice.Key, "attack", true) == 0)
						JSONHelper.JSONArrayToList(voice.Value.Array, def.Voice.Attack);
					else if (string.Compare(voice.Key, "skill", true) == 0)
						JSONHelper.JSONArrayToList(voice.Value.Array, def.Voice.Skill);
					else if (string.Compare(voice.Key, "win", true) == 0)
						JSONHelper.JSONArrayToList(voice.Value.Array, def.Voice.Win);
				}
				break;
			}
		}
	}

	public void LoadData()
	{
		// Reset runs first, so the table is empty and loaded is false while the coroutine works.
		Reset();
		StartCoroutine(GetJSONUpdate());
	}

	public void Reset()
	{
		charTable.Clear();
		loaded = false;
	}

	public void Reload()
	{
		// The table is cleared and garbage is collected before loading again; LoadData then resets
		// the already empty table a second time.
		Reset();

		GC.Collect();

		LoadData();
	}

	public SortedDictionary<int, AS_CharacterDefine> GetCharacterTable()
	{
		// The live table is returned rather than a copy, so a caller's changes reach every other
		// user.
		return charTable;
	}

	public AS_CharacterDefine GetCharDefine(int charID)
	{
		AS_CharacterDefine def = null;
		// A missing ID logs a warning and returns null, so callers must check the result.
		if (!charTable.TryGetValue(charID, out def))
			AS_Log.Warning("ERROR: Fail to get AS_CharacterDefine CharID:" + charID);
		return def;
	}

	// An alias names the character whose art (or actions) this one uses; 0 means its own.
	private static int Alias(int alias, int charID)
	{
		// Any alias of 0 or below falls back to the character's own ID: for ID 1001, alias 0 gives
		// 1001 and alias 1002 gives 1002.
		return alias > 0 ? alias : charID;
	}

	public int ResolveCharIconAlias(AS_CharacterDefine def)
	{
		return Alias(def.iconAlias, def.ID);
	}

	public int ResolveCharIconAlias(int charID)
	{
		AS_CharacterDefine def = GetCharDefine(charID);
		// An unknown charID resolves to itself, after GetCharDefine has logged its warning.
		return def == null ? charID : ResolveCharIconAlias(def);
	}

	public int ResolveCharFullPicAlias(AS_CharacterDefine def)
	{
		return Alias(def.fullPicAlias, def.ID);
	}

	public int ResolveCharFullPicAlias(int charID)
	{
		AS_CharacterDefine def = GetCharDefine(charID);
		return def == null ? charID : ResolveCharFullPicAlias(def);
	}

	public int ResolveBattleCharAlias(AS_CharacterDefine def)
	{
		return Alias(def.battleCharAlias, def.ID);
	}

	public int ResolveBattleCharAlias(int charID)
	{
		AS_CharacterDefine def = GetCharDefine(charID);
		return def == null ? charID : ResolveBattleCharAlias(def);
	}

	public int ResolveCutInAlias(AS_CharacterDefine def)
	{
		return Alias(def.cutInAlias, def.ID);
	}

	public int ResolveCutInAlias(int charID)
	{
		AS_CharacterDefine def = GetCharDefine(charID);
		return def == null ? charID : ResolveCutInAlias(def);
	}

	// actions belong to the battle body: without an action alias, those of the battle character
	public int ResolveActionAlias(AS_CharacterDefine def)
	{
		// With actionAlias 0 the battle alias is used: battleCharAlias 2005 gives 2005, and with
		// both at 0 the result is the character's own ID.
		return Alias(def.actionAlias, ResolveBattleCharAlias(def));
	}
}
