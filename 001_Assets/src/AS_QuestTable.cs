/*
 * Holds the serializable quest data types and, in AS_QuestDefine, turns one quest's definition
 * into a randomized run stored in the shared AS_QuestPrediction instance. Fixed sections are kept
 * or swapped for a weighted pick from the section pool, each section gets a random number of
 * enemies picked by weight, and each enemy then gets at most one rolled drop. The reward comes
 * from AS_QuestInfoTable, so that table must be loaded first. GenerateDropList separately collects
 * every enemy id and egg id the quest could produce.
 */
using System.Collections.Generic;

[System.Serializable]
public class AS_QuestReward
{
	public int money;
	public int soul;
	public int rankExp;
	public int charExp;
	public int itemID;
	public int itemCount;
	public int stone;
}

[System.Serializable]
public class AS_QuestDrop
{
	public int money;
	public int soul;
	public int exp;
	public List<AS_ItemDrop> itemList = new List<AS_ItemDrop>();
}

[System.Serializable]
public class AS_QuestSectionDefine
{
	public bool isRandom = false;
	public float rate = 0.0f;
	/// <summary>
	/// Upper edge of this entry on a 0 to 100 scale, read in list order; entries with rates 30, 40
	/// and 30 carry 30, 70 and 100.
	/// </summary>
	public float accumulatedRate = 0.0f;
	public int minEnemy = 0;
	public int maxEnemy = 0;
	/// <summary>
	/// Times this entry may be picked in one generation; 0 means no limit.
	/// </summary>
	public int count = 0;
	public List<AS_QuestEnemyDefine> enemyList = new List<AS_QuestEnemyDefine>();
	public List<AS_QuestTerrainStateDefine> terrainStateList = new List<AS_QuestTerrainStateDefine>();
}


[System.Serializable]
public class AS_QuestDefine
{
	public int ID = 0;	
	public int stamina = 0;
	public int BGID = 0;
	public string BGM = "";
	public string bossBGM = "";
	public int exBossBGM =0;
	public int maxSection = 0;
	public AS_QuestDrop drop = null;
	public List<AS_QuestEnemyDefine> enemyPool = new List<AS_QuestEnemyDefine>();
	public List<AS_QuestSectionDefine> sectionList = new List<AS_QuestSectionDefine>();
	public List<AS_QuestSectionDefine> sectionPool = new List<AS_QuestSectionDefine>();
	
	// @ Mark : Debug
	public List<int> debugDropIDList = new List<int>();
	
	public void GeneratePrediction()
	{
		InternalGeneratePrediction();
	}
	
	private void InternalGeneratePrediction()
	{
		// The prediction is a shared instance that is reset and refilled on every call, with
		// loaded false until the whole run is built.
		AS_QuestPrediction prediction = AS_QuestPrediction.Instance;
		
		prediction.Reset();
		prediction.loaded = false;
		prediction.ID = ID;
		prediction.BGID = BGID;
		prediction.BGM = BGM;
		prediction.bossBGM = bossBGM;		
		prediction.exBossBGM = exBossBGM;
		prediction.maxSection = maxSection;
		
		AS_QuestInfo info;
		// Falls back to an empty reward when the quest table has no entry for this id or has not
		// finished loading.
		if(AS_QuestInfoTable.Instance.questMap.TryGetValue(ID, out info) == true)
		{
			prediction.reward = info.reward;
		}
		else
		{
			prediction.reward = new AS_QuestReward();	
		}
		
		prediction.drop = this.drop;
		prediction.sectionList.Clear();
		// Pick counts per pool entry, shared across all sections of one run so that a count limit
		// applies to the whole quest.
		int [] repeatCountArray = new int[sectionPool.Count];
		
		// @ Mark : Generate the section list 
		foreach(AS_QuestSectionDefine x in sectionList)
		{
			AS_QuestSectionDefine section = x;
			if(x.isRandom == true)
			{
				// Walks the pool in order and picks the first entry whose limit is not reached and
				// whose accumulated rate is at least the roll. With 30, 70, 100 a roll of 55 picks
				// the second entry, and if that entry is used up the roll falls to the third. When
				// nothing matches, the fixed section is kept.
				float randomRate = UnityEngine.Random.Range(0f, 100f);
				for(int j = 0; j < sectionPool.Count; j ++)
				{
					if(sectionPool[j].count == 0 || repeatCountArray[j] < sectionPool[j].count)
					{
						if(randomRate <= sectionPool[j].accumulatedRate)
						{
							section = sectionPool[j];
							repeatCountArray[j]++;
							break;
						}
					}
				}
			}
			
			AS_QuestSection sectionInstance = new AS_QuestSection ();
			
			// @ Mark : Terrain state
			foreach(AS_QuestTerrainStateDefine y in section.terrainStateList)
			{
				AS_TerrainStateLauncher launcher = new AS_TerrainStateLauncher();
				launcher.ID = y.ID;
				launcher.startTurn = y.startTurn;
				launcher.isRepeat = y.isRepeat;
				launcher.coolDown = y.coolDown;
				sectionInstance.terrainStateLauncher.Add(launcher);
			}
			
			// The int overload of Random.Range excludes its maximum, so the + 1 makes maxEnemy
			// reachable; min 2 and max 4 give 2, 3 or 4 enemies.
			int randomEnemyCount = UnityEngine.Random.Range(section.minEnemy, section.maxEnemy + 1);
			int [] repeatEnemyCountArray = null;
			if(section.enemyList.Count > 0)
				repeatEnemyCountArray = new int[section.enemyList.Count];				
			
			// @ Mark : Generate the enemy list
			for(int j = 0; j < randomEnemyCount; j ++)
			{
				float randomRate = 0f;
				
				int enemyID = 0;
				int enemyLevel = 0;
				int enemyPos = 0;
				int motherID = 0;
				if(section.enemyList.Count > 0)
				{
					randomRate = UnityEngine.Random.Range(0f, 100f);
					
					for(int k = 0; k < section.enemyList.Count; k ++)
					{
						// Same first-match walk as for sections, with pick counts kept per
						// section; when nothing matches, ID and level stay 0.
						if(section.enemyList[k].count == 0 || repeatEnemyCountArray[k] < section.enemyList[k].count)
						{
							if(randomRate <= section.enemyList[k].accumulatedRate)
							{
								enemyID = section.enemyList[k].ID;
								enemyLevel = section.enemyList[k].level;
								enemyPos = section.enemyList[k].pos;
								motherID = section.enemyList[k].motherCharID;
								repeatEnemyCountArray[k] ++;
								break;
							}
						}
					}
				}
				
				// Picks from enemyPool instead, scaled to its last accumulated rate, so the pool
				// need not sum to 100; it must be non-empty here. Only ID and level are taken, and
				// pos and motherID keep what the section pass set, 0 when nothing matched.
				if(enemyID <= 0 || enemyLevel <= 0)
				{
					float max = enemyPool[enemyPool.Count - 1].accumulatedRate;
					randomRate = UnityEngine.Random.Range(0, max);
	
					for(int k = 0; k < enemyPool.Count; k ++)
					{
						if(randomRate <= enemyPool[k].accumulatedRate)
						{
							enemyID = enemyPool[k].ID;
							enemyLevel = enemyPool[k].level;
							break;
						}
					}
				}
				
				// An enemy whose ID or level is still not positive is dropped, so a section can
				// end up with fewer enemies than rolled.
				if(enemyID > 0 && enemyLevel > 0)
				{
					AS_EnemyConfig config = new AS_EnemyConfig();
					config.ID = enemyID;
					config.level = enemyLevel;
					config.pos = enemyPos;
					config.motherCharID = motherID;
					config.deadDrop = null;
					sectionInstance.enemyList.Add(config);	
				}
			}
			
			// @ Mark : Generate the dead drop result
			int totalEggCount = 0;
			int enemyCount = sectionInstance.enemyList.Count;

			// Drops are rolled starting at a random index and wrapping backwards, so with 4
			// enemies and a start of 2 the order is 2, 3, 1, 0. This spreads which enemy gets the
			// single egg allowed per section. With no enemies, both loops are skipped.
			int randomStart = UnityEngine.Random.Range(0, enemyCount);

			// from randomStart to end
			for (int j = randomStart; j < enemyCount; j ++)
			{
				AS_EnemyConfig config = sectionInstance.enemyList[j];
				config.deadDrop = GenerateDeadDrop(config.ID, config.level, ref totalEggCount);
			}

			// from start to randomStart - 1
			for (int j = randomStart - 1; j >= 0; j --)
			{
				AS_EnemyConfig config = sectionInstance.enemyList[j];
				config.deadDrop = GenerateDeadDrop(config.ID, config.level, ref totalEggCount);
			}

			prediction.sectionList.Add(sectionInstance);	
		}
		
		prediction.loaded = true;
	}
	
	/// <summary>
	/// Returns an empty result when the enemy has no definition or no drop data. The egg counter is
	/// passed by reference so that all enemies of one section share it.
	/// </summary>
	private AS_DeadDropResult GenerateDeadDrop(int charID, int level, ref int totalEgg)
	{
		AS_DeadDropResult result = new AS_DeadDropResult();
		
		AS_EnemyDefine define = AS_EnemyTable.Instance.GetEnemyDefine(charID, level);
		if(define != null)
		{
			if (define.deadDrop == null)
				return result;

			// One roll is checked against the item, treasure and egg limits in that order, so the
			// rate table acts as rising cut-offs; with 20, 50 and 60, a roll of 45 gives treasure,
			// and a roll above 60 gives nothing.
			float random = UnityEngine.Random.Range(0f, 100f);

			if (random <= define.deadDrop.rateTable[AS_DeadDropDefine.ITEM_INDEX])
			{
				result.itemID= define.deadDrop.itemID;
				result.itemCount = define.deadDrop.itemCount;
			}
			else if (random <= define.deadDrop.rateTable[AS_DeadDropDefine.TREASURE_INDEX])
			{
				result.treasure = define.deadDrop.treasureID;
			}
			else if (random <= define.deadDrop.rateTable[AS_DeadDropDefine.EGG_INDEX])
			{
				// Only the first egg roll in a section pays out; later egg rolls give an empty
				// result.
				if(totalEgg <= 0)
				{
					result.eggID = define.deadDrop.eggID;
					result.eggLevel = define.deadDrop.eggLevel;
					result.eggSync = define.deadDrop.eggSync;
					totalEgg ++;
				}
			}
		}

		return result;
	}

	public void GenerateDropList()
	{
		InternalGenerateDropList();
	}
	
	/// <summary>
	/// Builds a list of distinct ids from the enemy pool, the fixed sections and the section pool,
	/// in that order. Each enemy id is followed by its drop egg id when that is nonzero and not
	/// listed yet.
	/// </summary>
	private void InternalGenerateDropList()
	{
		debugDropIDList.Clear();
		
		// @ Mark : Genarate the boss list
		for(int i = 0; i < enemyPool.Count; i ++)
		{
			int charID = enemyPool[i].ID;
			int level = enemyPool[i].level;
			
			// @ Mark : Genarate the enemy list
			if(debugDropIDList.Contains(charID) == false)
				debugDropIDList.Add(charID);

			// @ Mark : Add the egg
			AS_EnemyDefine define = AS_EnemyTable.Instance.GetEnemyDefine(charID, level);
			if(define != null)
			{
				if(define.deadDrop != null)
				{
					if(define.deadDrop.eggID != 0)
					{
						if(debugDropIDList.Contains(define.deadDrop.eggID) == false)
							debugDropIDList.Add(define.deadDrop.eggID);
					}					
				}
			}
		}
		
		foreach(AS_QuestSectionDefine  x in sectionList)
		{
			for(int i = 0; i < x.enemyList.Count; i ++)
			{
				int charID = x.enemyList[i].ID;
				int level = x.enemyList[i].level;
				
				// @ Mark : Genarate the enemy list
				if(debugDropIDList.Contains(charID) == false)
					debugDropIDList.Add(charID);

				// @ Mark : Add the egg
				AS_EnemyDefine define = AS_EnemyTable.Instance.GetEnemyDefine(charID, level);
				if(define != null)
				{
					if(define.deadDrop != null)
					{
						if(define.deadDrop.eggID != 0)
						{
							if(debugDropIDList.Contains(define.deadDrop.eggID) == false)
								debugDropIDList.Add(define.deadDrop.eggID);
						}					
					}
				}
			}			
		}
		
		foreach(AS_QuestSectionDefine y in sectionPool)
		{
			for(int i = 0; i < y.enemyList.Count; i ++)
			{
				int charID = y.enemyList[i].ID;
				int level = y.enemyList[i].level;
				
				// @ Mark : Genarate the enemy list
				if(debugDropIDList.Contains(charID) == false)
					debugDropIDList.Add(charID);

				// @ Mark : Add the egg
				AS_EnemyDefine define = AS_EnemyTable.Instance.GetEnemyDefine(charID, level);
				if(define != null)
				{
					if(define.deadDrop != null)
					{
						if(define.deadDrop.eggID != 0)
						{
							if(debugDropIDList.Contains(define.deadDrop.eggID) == false)
								debugDropIDList.Add(define.deadDrop.eggID);
						}					
					}
				}
			}
		}
	}
}
