/*
 * Holds one owned weapon parsed from server JSON and computes the stat bonuses and abilities it
 * grants a character. MS_WeaponStatData is one rolled stat: an ID into the definition's baseStat
 * or addStatPool, and a percentage rate that places its value between that stat's minimum and
 * maximum. MS_WeaponData gets its definition from MS_WeaponTable by ID, retrying the lookup lazily
 * while it is null, and scales every stat by 1 + upgrade × level. GetFinishStat and
 * GetFinishAbility check the weapon's and each stat's conditions against a character.
 * ValiStatForSorting totals the same stats with no condition checks into statForSort.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_WeaponStatData
{
  public int ID;
  public int rate;
  
  public void ParseJSONObject(JSONObject jsonObject){
	// Keys match case-insensitively, unknown keys are ignored, and a missing key leaves ID or rate
	// at 0.
	foreach(KeyValuePair<string,JSONValue> statData in jsonObject){
			if(string.Compare(statData.Key,"id",true)==0)
				ID = (int)statData.Value.Number;
			else if(string.Compare(statData.Key,"rate",true)==0)
				rate = (int)statData.Value.Number;
	}	
  }
  
  /// <summary>
  /// Delegates entirely to the condition passed in; the stat's own fields are not consulted.
  /// </summary>
  public bool isActive(AS_CharData charData,AS_CharacterDefine charDef, MS_WeaponCondition condition){
	  return condition.isActive(charData,charDef);
  }
}

public class MS_WeaponData
{
		public int ID =0;
		public int UID=0;
		public int level=0;
		public List<MS_WeaponStatData> stat = new List<MS_WeaponStatData>();
		public List<MS_WeaponStatData> addStat = new List<MS_WeaponStatData>();
		public int equipCharUID=0;

	/// <summary>
	/// Null until an id key is parsed or a later method finds it. It stays null if MS_WeaponTable
	/// has no entry, and then the stat and ability methods return empty results.
	/// </summary>
	public MS_WeaponDefine weaponDefine=null;
	public AS_LevelStat statForSort = new AS_LevelStat();
	
	public void ParseJSONObject(JSONObject jsonObject){
		foreach(KeyValuePair<string,JSONValue> charData in jsonObject){
			if(string.Compare(charData.Key,"id",true)==0){
				ID = (int)charData.Value.Number;
				// The definition is looked up as soon as the id is read, so the weapon table must
				// already be loaded when weapons are parsed.
				weaponDefine = MS_WeaponTable.Instance().Find(ID);
			}
            else if (string.Compare(charData.Key, "uid", true) == 0)
                UID = (int)charData.Value.Number;
            else if (string.Compare(charData.Key, "level", true) == 0)
                level = (int)charData.Value.Number;
			else if(string.Compare(charData.Key,"charUID",true)==0)
                equipCharUID = (int)charData.Value.Number;
			else if(string.Compare(charData.Key,"stat",true)==0){
				if(charData.Value.Type == JSONValueType.Array){
					// Clearing first makes this key replace any earlier list contents rather than
					// append to them.
					stat.Clear();
					foreach(JSONValue arrayData in charData.Value.Array)
					{
						MS_WeaponStatData tmpStat = new MS_WeaponStatData();
						tmpStat.ParseJSONObject(arrayData.Obj);
						stat.Add(tmpStat);
					}
				}
			}else if(string.Compare(charData.Key,"addStat",true)==0){
				if(charData.Value.Type == JSONValueType.Array){
					addStat.Clear();
					foreach(JSONValue arrayData in charData.Value.Array)
					{
						MS_WeaponStatData tmpStat = new MS_WeaponStatData();
						tmpStat.ParseJSONObject(arrayData.Obj);
						addStat.Add(tmpStat);
					}
				}
			}
		}
		// This runs after all keys are read, so the definition, level and both stat lists are set
		// before the sorting totals are computed.
		ValiStatForSorting();
	}
	
  	public bool isActive(AS_CharData charData,AS_CharacterDefine charDef, MS_WeaponCondition condition){
	  return condition.isActive(charData,charDef);
  	}
	
	public AS_LevelStat GetFinishStat(AS_CharData data)
	{
		AS_LevelStat outstat = new AS_LevelStat();
		
		if(weaponDefine==null)
			weaponDefine = MS_WeaponTable.Instance().Find(ID);
		
		if(weaponDefine !=null){
			// An empty stat is returned when the character has no definition or fails the weapon's
			// own condition.
			AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(data.ID);;
			if(charDef==null)
				return outstat;
			
			if(! isActive(data,charDef,weaponDefine.condition))
				return outstat;
		
			float upgrade = 1.0f + weaponDefine.upgrade * level ;
		
			for(int i=0 ; i< stat.Count; i++){
				MS_WeaponStatDefine tmpStat;
				if(weaponDefine.baseStat.TryGetValue(stat[i].ID,out tmpStat)){
					// Entries of type NONE, unknown IDs and stats whose own condition fails add
					// nothing. Each remaining entry adds to at most one of the four fields.
					if(tmpStat.type!=MS_WeaponStatType.NONE)
						if(stat[i].isActive(data,charDef,tmpStat.condition)){
							// Linear interpolation by rate percent, then truncation. For example,
							// stat 100, statMax 200 and rate 50 give 100 + 100×50/100 = 150, and a
							// factor of 1.2 then gives (int)180.0 = 180.
							int tmpv = (int)(tmpStat.stat + (tmpStat.statMax-tmpStat.stat)*stat[i].rate/100.0f);
							tmpv = (int)(tmpv * upgrade );
							if(tmpStat.type==MS_WeaponStatType.HP)
								outstat.HP += tmpv;
							if(tmpStat.type==MS_WeaponStatType.ATK)
								outstat.ATK += tmpv;
							if(tmpStat.type==MS_WeaponStatType.DEF)
								outstat.DEF += tmpv;
							if(tmpStat.type==MS_WeaponStatType.HEl)
								outstat.HEL += tmpv;
						}
				}
			}
			
			for(int i=0 ; i< addStat.Count; i++){
				MS_WeaponStatDefine tmpStat;
				// Extra stats are looked up in addStatPool instead of baseStat but are computed
				// the same way.
				if(weaponDefine.addStatPool.TryGetValue(addStat[i].ID,out tmpStat)){
					if(tmpStat.type!=MS_WeaponStatType.NONE)
						if(addStat[i].isActive(data,charDef,tmpStat.condition)){
							int tmpv = (int)(tmpStat.stat + (tmpStat.statMax-tmpStat.stat)*addStat[i].rate/100.0f);
							tmpv = (int)(tmpv * upgrade );

							if(tmpStat.type==MS_WeaponStatType.HP)
								outstat.HP += tmpv;
							if(tmpStat.type==MS_WeaponStatType.ATK)
								outstat.ATK += tmpv;
							if(tmpStat.type==MS_WeaponStatType.DEF)
								outstat.DEF += tmpv;
							if(tmpStat.type==MS_WeaponStatType.HEl)
								outstat.HEL += tmpv;
						}
				}
			}
		}
		
		return outstat;
	}
	
	public List<int> GetFinishAbility(AS_CharData data)
	{
		List<int> abilityList = new List<int>();
		if(weaponDefine==null)
			weaponDefine = MS_WeaponTable.Instance().Find(ID);
		
		if(weaponDefine !=null){
			
			AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(data.ID);;
			if(charDef==null)
				return abilityList;
			
			if(! isActive(data,charDef,weaponDefine.condition))
				return abilityList;
			
			// The weapon's own abilities come first, then those of each active base stat, then
			// those of each active extra stat. Duplicates are kept.
			if(weaponDefine.abilityList.Count>0)
				abilityList.AddRange(weaponDefine.abilityList);
			
			float upgrade = 1.0f + weaponDefine.upgrade * level ;
			
			for(int i=0 ; i< stat.Count; i++){
				MS_WeaponStatDefine tmpStat;
				if(weaponDefine.baseStat.TryGetValue(stat[i].ID,out tmpStat)){
				if(tmpStat.abilityList.Count>0)
					if(stat[i].isActive(data,charDef,tmpStat.condition))
						abilityList.AddRange(tmpStat.abilityList);
				}
			}
			
			for(int i=0 ; i< addStat.Count; i++){
				MS_WeaponStatDefine tmpStat;
				if(weaponDefine.addStatPool.TryGetValue(addStat[i].ID,out tmpStat)){
				if(tmpStat.abilityList.Count>0)
					if(addStat[i].isActive(data,charDef,tmpStat.condition))
						abilityList.AddRange(tmpStat.abilityList);
				}
			}
		}
		return abilityList;
		
	}

	/// <summary>
	/// Totals here skip all condition checks, so the values do not depend on any character. The
	/// else-if chain leaves NONE-typed entries out.
	/// </summary>
	public void ValiStatForSorting()
	{
		if(weaponDefine==null)
			weaponDefine = MS_WeaponTable.Instance().Find(ID);
		
		if(weaponDefine !=null){

		    float upgrade = 1.0f + weaponDefine.upgrade * level ;

			for(int i=0 ; i< stat.Count; i++){
				MS_WeaponStatDefine tmpStat;
				if(weaponDefine.baseStat.TryGetValue(stat[i].ID,out tmpStat)){
					
					int tmpv = (int)(tmpStat.stat + (tmpStat.statMax-tmpStat.stat)*stat[i].rate/100.0f);
					tmpv = (int)(tmpv * upgrade );
					if(tmpStat.type==MS_WeaponStatType.HP)
						statForSort.HP += tmpv;
					else if(tmpStat.type==MS_WeaponStatType.ATK)
						statForSort.ATK += tmpv;
					else if(tmpStat.type==MS_WeaponStatType.DEF)
						statForSort.DEF += tmpv;
					else if(tmpStat.type==MS_WeaponStatType.HEl)
						statForSort.HEL += tmpv;
				}
			}
			
			for(int i=0 ; i< addStat.Count; i++){
				MS_WeaponStatDefine tmpStat;
				if(weaponDefine.addStatPool.TryGetValue(addStat[i].ID,out tmpStat)){
					
					int tmpv = (int)(tmpStat.stat + (tmpStat.statMax-tmpStat.stat)*addStat[i].rate/100.0f);
					tmpv = (int)(tmpv * upgrade );
					
					if(tmpStat.type==MS_WeaponStatType.HP)
						statForSort.HP += tmpv;
					else if(tmpStat.type==MS_WeaponStatType.ATK)
						statForSort.ATK += tmpv;
					else if(tmpStat.type==MS_WeaponStatType.DEF)
						statForSort.DEF += tmpv;
					else if(tmpStat.type==MS_WeaponStatType.HEl)
						statForSort.HEL += tmpv;
				}
			}
		}
	}
}
