/*
 * Holds plain data records for one character definition and its voice line lists, plus helpers
 * that copy a Boomlagoon JSON array into a typed list. AS_CharacterDefine embeds an
 * AS_CharacterVoiceDefine and clears it through Reset, so one instance can be reused for another
 * record without reallocating its lists. The JSONHelper overloads pick the element conversion from
 * the type of the target list.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

// character voice define
public class AS_CharacterVoiceDefine
{
	/// <summary>
	/// Empties each of the four lists in place and keeps the list objects themselves, so any
	/// reference taken to them earlier now sees an empty list.
	/// </summary>
	public void Clear()
	{
		Appear.Clear();
		Attack.Clear();
		Skill.Clear();
		Win.Clear();
	}
	
	public List<string> Appear = new List<string>();
	public List<string> Attack = new List<string>();
	public List<string> Skill = new List<string>();
	public List<string> Win = new List<string>();
}

public class AS_CharacterDefine
{
	public int ID;
	public int rare;
	public string name;
	public int sex;
	public AS_UnitType type1;
	public int race;
	public int race2;
	public AS_Element element1;
	public int size;
	public int cost;
	
	public int maxLevel;
	
	public int iconAlias;
	public int fullPicAlias;
	public int battleCharAlias;
	public int actionAlias;
	public int cutInAlias;
	
	/// <summary>
	/// Starts at 70, and Reset puts it back to 70 rather than 0.
	/// </summary>
	public int maxSyncBase = 70;
	public int leaderSkill = 0;
	
	public int skill;
	public int skillUpGroup;
	public int SP;
	public int maxSkillLevel;
	
	public int expTableID;
	public int terrainSkillPool;
	public int fixedPrice;
	public int fixedExp;
	
	public bool UltraFlag = false;
	public bool AlbumFlag = true;
	
	public float cutInOffsetX = 0.0f;
	public float barrierOffsetX = 0.0f;
	public float barrierOffsetY = 0.0f;
	
	public int keepFoodAdd = 0;
	
	public int foodHpAdd = 0;
	public int foodAtkAdd = 0;
	public int foodDefAdd = 0;
	public int foodHelAdd = 0;
	
	public int foodHpAdd2 = 0;
	public int foodAtkAdd2 = 0;
	public int foodDefAdd2 = 0;
	public int foodHelAdd2 = 0;
	
	public int downType = 0;
	
	public int spCard = 0;
	public int recyclePoint = 0;
	public int exploreSkill = 0;
	
	public static readonly int MAX_EFFECT_FILE = 3;
	/// <summary>
	/// Slot 0 starts with a default name and slots 1 and 2 start empty. The array length equals
	/// MAX_EFFECT_FILE, so GetEffectFile and SetEffectFile accept only indices 0 to 2 and throw
	/// IndexOutOfRangeException for any other index.
	/// </summary>
	private string[] effectFile = new string[]{"Effect01Prefab", "", ""};
	public string GetEffectFile(int i) { return effectFile[i]; }
	public void SetEffectFile(int i, string file) { effectFile[i] = file; }

	
	public AS_CharacterVoiceDefine Voice = new AS_CharacterVoiceDefine();
	public List<int> abilityList = new List<int>();
	public List<int> syncAbilityList = new List<int>();
	public int syncGroup = 0;
	
	/// <summary>
	/// Restores the field initializer values, including the non-zero defaults maxSyncBase 70,
	/// AlbumFlag true and element1 ELE_FIRE. Voice and both ability lists are cleared in place
	/// instead of being replaced.
	/// </summary>
	public void Reset()
	{
		ID = 0;
		rare = 0;
		name = "";
		sex = 0;
		type1 = AS_UnitType.NONE;
		race = 0;
		race2 = 0;
		element1 = AS_Element.ELE_FIRE;
		size = 0;
		cost = 0;
		
		maxLevel = 0;
		
		iconAlias = 0;
		fullPicAlias = 0;
		battleCharAlias = 0;
		actionAlias = 0;
		cutInAlias = 0;
		
		maxSyncBase = 70;
		leaderSkill = 0;
		
		skill = 0;
		skillUpGroup = 0;
		SP = 0;
		maxSkillLevel = 0;
		
		expTableID = 0;
		terrainSkillPool = 0;
		fixedPrice = 0;
		fixedExp = 0;
		
		UltraFlag = false;
		AlbumFlag = true;
		
		cutInOffsetX = 0.0f;
		barrierOffsetX = 0.0f;
		barrierOffsetY = 0.0f;
		
		Voice.Clear();
		
		abilityList.Clear();
		syncAbilityList.Clear();
		syncGroup = 0;
		
		keepFoodAdd = 0;
		foodHpAdd = 0;
		foodAtkAdd = 0;
		foodDefAdd = 0;
		foodHelAdd = 0;
		
		foodHpAdd2 = 0;
		foodAtkAdd2 = 0;
		foodDefAdd2 = 0;
		foodHelAdd2 = 0;
		
		downType = 0;
		
		spCard = 0;
		recyclePoint = 0;
		exploreSkill = 0;
	}
}

// json helper

public static class JSONHelper
{
	
	// bool
	public static void JSONArrayToList(JSONArray array, List<bool> list)
	{
		// Each overload appends to the given list without clearing it first, so calling twice with
		// the same array duplicates its entries.
		foreach(JSONValue val in array)
			list.Add(val.Boolean);
	}
	
	// double
	public static void JSONArrayToList(JSONArray array, List<double> list)
	{
		foreach(JSONValue val in array)
			list.Add(val.Number);
	}
	
	// float
	public static void JSONArrayToList(JSONArray array, List<float> list)
	{
		foreach(JSONValue val in array)
			list.Add((float)val.Number);
	}
	
	// int
	public static void JSONArrayToList(JSONArray array, List<int> list)
	{
		// The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
		foreach(JSONValue val in array)
			list.Add((int)val.Number);
	}
	
	// string
	public static void JSONArrayToList(JSONArray array, List<string> list)
	{
		foreach(JSONValue val in array)
			list.Add(val.Str);
	}
}
