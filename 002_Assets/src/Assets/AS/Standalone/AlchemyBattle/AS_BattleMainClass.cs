/*
 * Builds the battle's characters and restores a saved battle state onto them. InitPlayerCharacter
 * is a coroutine that empties the player slots and spawns each party or snapshot member once its
 * asset bundle has loaded. It then preloads effect objects and runs attribute and HP/SP setup,
 * raising playerInitOk only at the end. NewPlayerCharacter and NewEnemyCharacter place a character
 * through ReplaceChar and fill in its stats, terrain and buff-icon attachment, while the two
 * Restore methods rebuild skill instances from the snapshot and then overwrite state on characters
 * that already occupy their slots. CountSkillEffectObject fills shared tally dictionaries that the
 * batch preload methods turn into pooled instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	/// <summary>
	/// Runs across many frames, yielding after each slot removal, each bundle poll and each spawned
	/// character; playerInitOk tells waiting code when the whole sequence has finished.
	/// </summary>
	public IEnumerator InitPlayerCharacter()
	{
		// Cleared first so anything polling playerInitOk waits until the last setup step at the
		// end has run.
		playerInitOk = false;
		
		yield return null;
		
		// Each player slot is emptied with a frame between removals, so the old characters are
		// gone before any new one is placed.
		for(int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
		{
            // destroy all character to clear
            RemoveChar((int)AS_Side.PLAYER_SIDE, iSlot);
			yield return null;
		}
		
		// Without a snapshot the lineup comes from the current party in global data; with one it
		// comes from the saved character list, including saved slots and per-character state.
		if (snapshotLoaded == false)
		{
			int	curParty = AS_GlobalData.Instance.curParty;
			int leaderSlot = AS_GlobalData.Instance.partyData[curParty].charLeader;
			
			for(int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
			{
				int charUID = AS_GlobalData.Instance.partyData[curParty].charUID[iSlot];
				// A UID of zero or less marks an empty party slot, and a UID with no matching
				// character data is skipped without a log.
				if (charUID > 0)
				{
                    AS_CharData	charData = AS_GlobalData.Instance.FindCharByUID(charUID);
                    if (charData != null)
					{
                        int charID = charData.ID;
                        
						// The loader is reset and polled once per frame until Loaded, and
						// NewPlayerCharacter runs only after that, because the character is placed
						// from what this load brought in.
						bundleLoader.Reset();
                        bundleLoader.LoadAndResolvingAlias(charID);
						do
						{
							yield return null;
						} while (!bundleLoader.Loaded);
						
						// A failure here is logged with the character ID and the loop moves on to
						// the next slot, so one bad character does not stop the rest of the party
						// from loading.
						try
						{
							GameObject newObject = NewPlayerCharacter(iSlot, charData, charUID);
							AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
							// Only the slot matching the party's charLeader index gets the leader
							// flag.
							battleChar.isLeader = (leaderSlot == iSlot);
						}
						catch (System.Exception exception)
						{
                            AS_Log.Error("Exception: InitPlayerCharacter: Load Char fail. charID:" + charID  );
                            AS_Log.Error(exception.ToString());
						}
						
						yield return null;
					}
				}
            }
			
            // init assist character
            if (AS_GlobalData.Instance.curAssist != null)
            {
                // The assist's first leader is used unless assistLeaderSelect is non-zero, in
                // which case leaderChar2 is taken instead.
                AS_CharData leaderCharData = AS_GlobalData.Instance.curAssist.data.leaderChar;
                if (AS_GlobalData.Instance.assistLeaderSelect != 0)
                {
                    leaderCharData = AS_GlobalData.Instance.curAssist.leaderChar2;
                }
                
                if (leaderCharData.ID > 0)
				{
					// The assist goes into the party's friendSlot and is created with UID 0, since
					// it is not one of the player's own characters.
					int iSlot = AS_GlobalData.Instance.partyData[curParty].friendSlot;
                    int charID = leaderCharData.ID;

                    bundleLoader.Reset();
                    bundleLoader.LoadAndResolvingAlias(charID);
                    do
                    {
                        yield return null;
                    } while (!bundleLoader.Loaded);
						
					try
					{
						GameObject newObject = NewPlayerCharacter(iSlot, leaderCharData, 0);
						AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
						battleChar.isAssist = true;
					}
                    catch (System.Exception exception)
                    {
                        AS_Log.Error("Exception: Init assist character: Load Char fail. charID:" + charID );
                        AS_Log.Error(exception.ToString());
                    }

					yield return null;
				}
            }
		}
		else
		{
            // init char base on snapshot
            foreach (AS_CharSnapshot charSnapshot in snapshot.charList)
            {
                // Snapshot entries with a positive UID are the player's own characters; an entry
                // without one is rebuilt only when flagged isAssist, and any other entry is
                // ignored.
                if (charSnapshot.UID > 0)
                {
                    int charUID = charSnapshot.UID;
                    // The saved slot is used instead of the party layout, so each character
                    // returns to the slot it held when the snapshot was taken.
                    int iSlot = charSnapshot.slot;
                    AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID);
                    if (charData != null)
                    {
                        int charID = charData.ID;

                        bundleLoader.Reset();
                        bundleLoader.LoadAndResolvingAlias(charID);
                        do
                        {
                            yield return null;
                        } while (!bundleLoader.Loaded);

                        try
                        {
							GameObject newObject = NewPlayerCharacter(iSlot, charData, charUID);
							AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
							battleChar.isLeader = charSnapshot.isLeader;
							
							// Correct snapshot bug
                            battleChar.motherCharID = charSnapshot.motherCharID;
                            battleChar.aliveTurn = charSnapshot.aliveTurn;
							battleChar.accumulatedPoison = charSnapshot.accumulatedPoison;
							// Correct snapshot bug end

							battleChar.limitBuffState = charSnapshot.limitBuffState;
							// The buff limits, the sync-rate flag and the weapon ability list come
							// from the snapshot; the list is cleared first so existing entries are
							// replaced rather than appended to.
							battleChar.limitBuffStateMaxCount = charSnapshot.limitBuffStateMaxCount;
							battleChar.limitBuffStateCurCount = charSnapshot.limitBuffStateCurCount;
							
							battleChar.haveSyncRateAbility = charSnapshot.haveSyncRateAbility;
							battleChar.weaponabilityList.Clear();
							battleChar.weaponabilityList.AddRange(charSnapshot.weaponabilityList);
                        }
                        catch (System.Exception exception)
                        {
                            AS_Log.Error("Exception: Init snapshot character: Load Char fail. charID:" + charID );
                            AS_Log.Error(exception.ToString());
                        }

                        yield return null;
                    }
                }
                // init assist character
                else if (charSnapshot.isAssist)
                {
                    if (AS_GlobalData.Instance.curAssist != null)
                    {
                        AS_CharData leaderCharData = AS_GlobalData.Instance.curAssist.data.leaderChar;
                        if (AS_GlobalData.Instance.assistLeaderSelect != 0)
                        {
                            leaderCharData = AS_GlobalData.Instance.curAssist.leaderChar2;
                        }
                        if (leaderCharData.ID > 0)
                        {
							// Unlike the fresh path, the assist's slot comes from the snapshot
							// rather than from the party's friendSlot.
							int iSlot = charSnapshot.slot;
                            int charID = leaderCharData.ID;

                            bundleLoader.Reset();
                            bundleLoader.LoadAndResolvingAlias(charID);
                            do
                            {
                                yield return null;
                            } while (!bundleLoader.Loaded);

                            try
                            {
                                GameObject newObject = NewPlayerCharacter(iSlot, leaderCharData, 0);
                                AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
                                battleChar.isAssist = true;


								// Correct snapshot bug
                                battleChar.motherCharID = charSnapshot.motherCharID;
                                battleChar.aliveTurn = charSnapshot.aliveTurn;
								battleChar.accumulatedPoison = charSnapshot.accumulatedPoison;
								// Correct snapshot bug end
								
                                battleChar.limitBuffState = charSnapshot.limitBuffState;
                                battleChar.limitBuffStateMaxCount = charSnapshot.limitBuffStateMaxCount;
                                battleChar.limitBuffStateCurCount = charSnapshot.limitBuffStateCurCount;
								
								battleChar.haveSyncRateAbility = charSnapshot.haveSyncRateAbility;
								battleChar.weaponabilityList.Clear();
								battleChar.weaponabilityList.AddRange(charSnapshot.weaponabilityList);
                            }
                            catch (System.Exception exception)
                            {
                                AS_Log.Error("Exception: Init assist snapshot character: Load Char fail. charID:" + charID);
                                AS_Log.Error(exception.ToString());
                            }

                            yield return null;
                        }
                    }
                }
				
            }
		}
		
		// Effects are preloaded only after every character exists, because the counting walks the
		// occupied player slots; the second call clears the tallies again and only tops up what
		// the pools still lack for the support skill.
		PreloadAllSkillEffect((int)AS_Side.PLAYER_SIDE, (int)AS_ActionID.NORMAL_ATTACK);
		PreloadAllSkillEffect((int)AS_Side.PLAYER_SIDE, (int)AS_ActionID.SUPPORT_SKILL_1);
		
		PreloadOverkillDrop(2);
		PreloadHitText(8);
		
		LoadParticlePrefab(SP_FULL_EFFECT, particlePrefabMap);
		LoadParticlePrefab(HEALING_EFFECT, particlePrefabMap);

		// These run once for the whole side after all characters are placed, in this order:
		// abilities, player skills, attribute recalculation, then the HP/SP reset.
		InitAllAbility(AS_Side.PLAYER_SIDE);
		InitPlayerSkill();
		
		RecalculateAttribute(AS_Side.PLAYER_SIDE);
		ResetPlayerHPSP();
		
		playerInitOk	= true;
    }

	/// <summary>
	/// Rebuilds the player side's active skill and item instances from the snapshot, then writes
	/// each saved character's HP, SP and state back; does nothing without a loaded snapshot and
	/// writes only to slots that already hold a character.
	/// </summary>
	void RestorePlayerSkillSnapshot()
	{
		if (snapshotLoaded == true)
		{
			foreach (AS_SkillSnapshot skillSnapshot in snapshot.playerSkillList)
			{
				// Item effects have no source character and are rebuilt from the ID alone, keeping
				// their saved turn counters.
				if (skillSnapshot.type == (int)AS_SupportInstanceType.ITEM)
				{
					AS_ItemInstance instance = new AS_ItemInstance(skillSnapshot.ID);
					instance.maxTurn	= skillSnapshot.maxTurn;
					instance.curTurn	= skillSnapshot.curTurn;
                   		
					AddSuperSkillInstance(AS_Side.PLAYER_SIDE, instance);
					AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.PLAYER_SIDE, instance);
				}
				else
				{
					AS_BattleCharacterClass sourceCharClass = null;
					// A side or slot of -1 means no source, and a source whose slot is now empty
					// also leaves sourceCharClass null.
					if (skillSnapshot.sourceSide != -1 && skillSnapshot.sourceSlot != -1)
					{
						if (charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot] != null)
						{
							sourceCharClass = charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot].GetComponent<AS_BattleCharacterClass>();
						}
					}
					
					AS_SkillDefine	skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillSnapshot.ID);
					AS_SkillInstance instance = null;
				
					// Terrain instances are built from the skill's preFunction and assist
					// instances from its postFunction, so ID and supportType are set by hand; any
					// other type is built from the full skill definition.
					if (skillSnapshot.type == (int)AS_SupportInstanceType.TERRAIN)
					{
                       	instance = new AS_SkillInstance(sourceCharClass, skillDefine.preFunction);
						instance.ID = skillDefine.ID;
						instance.supportType		= AS_SupportInstanceType.TERRAIN;
					}
					else if (skillSnapshot.type == (int)AS_SupportInstanceType.ASSIST)
					{
                       	instance = new AS_SkillInstance(sourceCharClass, skillDefine.postFunction);
						instance.ID = skillDefine.ID;
						instance.supportType		= AS_SupportInstanceType.ASSIST;
					}
					else
					{
                       	instance = new AS_SkillInstance(sourceCharClass, skillDefine);
					}
					
					instance.maxTurn			= skillSnapshot.maxTurn;
					instance.curTurn			= skillSnapshot.curTurn;
						
					// Each instance is registered once for the side and then for the slots in its
					// saved target list.
					AddSuperSkillInstance(AS_Side.PLAYER_SIDE, instance);
					AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.PLAYER_SIDE, instance);
				}
			}
			
			// Attributes are recalculated and HP/SP reset before the per-character loop, so the
			// saved HP and SP written below are the values left in place.
			RecalculateAttribute(AS_Side.PLAYER_SIDE);
			ResetPlayerHPSP();
			
			foreach (AS_CharSnapshot charSnapshot in snapshot.charList)
			{
				int charUID = charSnapshot.UID;
				int iSlot = charSnapshot.slot;
						
				if(charObject[(int)AS_Side.PLAYER_SIDE, iSlot] != null)
				{
					AS_BattleCharacterClass battleChar = charObject[(int)AS_Side.PLAYER_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>();
					
					battleChar.HP = charSnapshot.HP;
					battleChar.SP = charSnapshot.SP;
					// The snapshot stores charge as an int: 0 means false and any other value
					// true.
					battleChar.isCharge = (charSnapshot.isCharge == 0 ? false : true);
					battleChar.normalAction = charSnapshot.normalAction;
					battleChar.normalSkill = charSnapshot.normalSkill;
					battleChar.mode = charSnapshot.mode;
					battleChar.barrier = charSnapshot.barrier;
					battleChar.barrierEffect = charSnapshot.barrierEffect;
					
					battleChar.HP = charSnapshot.HP;
					battleChar.HP = charSnapshot.HP;
					
					battleChar.OnHPEvent();
					UpdateBuffIcon(battleChar);
					
					// A character saved at 0 HP or below is flattened to zero x-scale and
					// deactivated so it does not show on the field.
					if (battleChar.HP <= 0)
					{
						battleChar.xScale = 0f;
						battleChar.UpdateScale();
						battleChar.gameObject.SetActive(false);
					}
				}
            }
		}
	}
	
	/// <summary>
	/// Mirrors the player restore for the enemy side, but also copies ancestry, poison, buff
	/// limits, abilities, action cooldowns, turn action counts and the next move onto each enemy.
	/// </summary>
	void RestoreEnemySkillSnapshot()
	{
		if (snapshotLoaded == true)
		{
			foreach (AS_SkillSnapshot skillSnapshot in snapshot.enemySkillList)
			{
				if (skillSnapshot.type == (int)AS_SupportInstanceType.ITEM)
				{
					AS_ItemInstance instance = new AS_ItemInstance(skillSnapshot.ID);
					instance.maxTurn	= skillSnapshot.maxTurn;
					instance.curTurn	= skillSnapshot.curTurn;
                   		
					AddSuperSkillInstance(AS_Side.ENEMY_SIDE, instance);
					AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.ENEMY_SIDE, instance);
				}
				else
				{
					AS_BattleCharacterClass sourceCharClass = null;
					if (skillSnapshot.sourceSide != -1 && skillSnapshot.sourceSlot != -1)
					{
						if (charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot] != null)
						{
							sourceCharClass = charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot].GetComponent<AS_BattleCharacterClass>();
						}
					}
					
					AS_SkillDefine	skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillSnapshot.ID);
					AS_SkillInstance instance = null;
				
					if (skillSnapshot.type == (int)AS_SupportInstanceType.TERRAIN)
					{
                       	instance = new AS_SkillInstance(sourceCharClass, skillDefine.preFunction);
						instance.ID = skillDefine.ID;
						instance.supportType		= AS_SupportInstanceType.TERRAIN;
					}
					else if (skillSnapshot.type == (int)AS_SupportInstanceType.ASSIST)
					{
                       	instance = new AS_SkillInstance(sourceCharClass, skillDefine.postFunction);
						instance.ID = skillDefine.ID;
						instance.supportType		= AS_SupportInstanceType.ASSIST;
					}
					else
					{
                       	instance = new AS_SkillInstance(sourceCharClass, skillDefine);
					}
					
					instance.maxTurn			= skillSnapshot.maxTurn;
					instance.curTurn			= skillSnapshot.curTurn;
						
					AddSuperSkillInstance(AS_Side.ENEMY_SIDE, instance);
					AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.ENEMY_SIDE, instance);
				}
			}
			
			RecalculateAttribute(AS_Side.ENEMY_SIDE);
			ResetEnemyHPSP();
			
			
			foreach (AS_CharSnapshot charSnapshot in snapshot.enemyList)
			{
				int iSlot = charSnapshot.slot;
						
				if(charObject[(int)AS_Side.ENEMY_SIDE, iSlot] != null)
				{
					AS_BattleCharacterClass battleChar = charObject[(int)AS_Side.ENEMY_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>();
					
					
					battleChar.HP = charSnapshot.HP;
					battleChar.SP = charSnapshot.SP;
					battleChar.isCharge = (charSnapshot.isCharge == 0 ? false : true);
					battleChar.normalAction = charSnapshot.normalAction;
					battleChar.normalSkill = charSnapshot.normalSkill;
					battleChar.mode = charSnapshot.mode;
					battleChar.barrier = charSnapshot.barrier;
					battleChar.barrierEffect = charSnapshot.barrierEffect;
					battleChar.motherCharID = charSnapshot.motherCharID;
					battleChar.aliveTurn = charSnapshot.aliveTurn;
					battleChar.accumulatedPoison = charSnapshot.accumulatedPoison;
					battleChar.limitBuffState = charSnapshot.limitBuffState;
					battleChar.limitBuffStateMaxCount = charSnapshot.limitBuffStateMaxCount;
					battleChar.limitBuffStateCurCount = charSnapshot.limitBuffStateCurCount;
					
					battleChar.haveSyncRateAbility = charSnapshot.haveSyncRateAbility;
					battleChar.weaponabilityList.Clear();
					battleChar.weaponabilityList.AddRange(charSnapshot.weaponabilityList);
					

					// Copies cooldowns and counts for the shorter of the two record arrays: with 5
					// records on the character and 3 in the snapshot, indexes 0 to 2 are copied
					// and 3 and 4 keep their current values.
					for (int iAction = 0; iAction < battleChar.actionRecordSize; iAction++)
					{
						if (iAction >= charSnapshot.actionRecordSize)
						{
							break;
						}
						
						battleChar.actionRecordArray[iAction].cooldownActionCount = charSnapshot.actionRecordArray[iAction].cooldownActionCount;
						battleChar.actionRecordArray[iAction].cooldownTurnCount = charSnapshot.actionRecordArray[iAction].cooldownTurnCount;
						battleChar.actionRecordArray[iAction].count = charSnapshot.actionRecordArray[iAction].count;
					}
				
					
					battleChar.turnActionCount = charSnapshot.turnActionCount;
					battleChar.turnActionMax = charSnapshot.turnActionMax;
					battleChar.nextMove = charSnapshot.nextMove;
				

					battleChar.OnHPEvent();
					UpdateBuffIcon(battleChar);
					
					if (battleChar.HP <= 0)
					{
						battleChar.xScale = 0f;
						battleChar.UpdateScale();
						battleChar.gameObject.SetActive(false);
					}

				}
            }
		}
	}
	
	// preload all effect attached by battle character
	void PreloadAllSkillEffect(int side, int actionID)
	{
		// The tallies and hitDropTotal are reset on every call, so they cover only this side and
		// action, while the pools keep their objects between calls.
		toPreloadEffectCount.Clear();
		toPreloadParticleCount.Clear();
		hitDropTotal = 0;
		
		for(int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
		{
			if(charObject[side, iSlot] != null)
			{
				AS_BattleCharacterClass battleChar = charObject[side, iSlot].GetComponent<AS_BattleCharacterClass>();
				// Each occupied slot adds its effect-file and particle counts for this action to
				// the shared tallies.
				CountSkillEffectObject(battleChar.charDefine, actionID);
			}
		}
		
		// Player and enemy effects use separate prefab maps, pools and parent groups.
		if (side == (int)AS_Side.PLAYER_SIDE)
		{
			BatchPreloadSMEffect(effectPrefabMap, effectPool, effectGroup);
			BatchPreloadParticle(particlePrefabMap, particlePool, effectGroup);
		}
		else
		{
			BatchPreloadSMEffect(enemyEffectPrefabMap, enemyEffectPool, enemyEffectGroup);
			BatchPreloadParticle(enemyParticlePrefabMap, enemyParticlePool, enemyEffectGroup);
		}
		BatchPreloadHitNumDrop();
	}
	
	/// <summary>
	/// Places a player character in a slot and sets its level stats, types, terrain modifier and
	/// buff icon; logs and returns null when charData is missing or ReplaceChar yields nothing.
	/// </summary>
	public GameObject NewPlayerCharacter(int iSlot, AS_CharData charData, int charUID)
	{
        if (charData == null)
        {
            AS_Log.Error("ERROR: CharData not exist for UID: " + charUID);
            return null;
        }
		
        int	charID = charData.ID;
		AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);
		
			
		GameObject charClone = ReplaceChar((int)AS_Side.PLAYER_SIDE, iSlot, charID);
		if (charClone == null)
		{
            AS_Log.Error("Error: fail to load char:" + charID);
            return null;
        }
		
		// Player characters are shifted 18 units left of their placed position, enemies 18 units
		// right.
		charClone.transform.localPosition += new Vector3(-18.0f, 0, 0);
		
		AS_BattleCharacterClass battleChar = charClone.GetComponent<AS_BattleCharacterClass>();
		battleChar.UID = charUID;
		battleChar.charID = charID;

		// The level is clamped into 1..MAX_LEVEL and written back into charData itself, so the
		// correction stays in the shared data: 0 becomes 1, and a value above MAX_LEVEL becomes
		// MAX_LEVEL.
		if (charData.level <= 0)
		{
            AS_Log.Error("Error: Char: " + charID + " charUID: " + charUID + " level:" + charData.level);
            charData.level = 1;
        }
		if (charData.level > AS_Define.MAX_LEVEL)
		{
            AS_Log.Error("Error: Char: " + charID + " charUID: " + charUID + " level:" + charData.level);
            charData.level = AS_Define.MAX_LEVEL;
        }
		
		AS_LevelStat levelStat = AS_LevelTable.Instance.GetLevelTable(charID).stat[charData.level];
		// A stat row with no positive HP starts a search from MAX_LEVEL down to 1 for the highest
		// level that has one, and that level replaces charData.level; if no level qualifies, the
		// original row is kept.
		if (levelStat.HP <= 0)
		{
            AS_Log.Error("Error: Char: " + charID + " charUID: " + charUID + " level: " + charData.level + " Invalid stat");
            for (int level = AS_Define.MAX_LEVEL; level >= 1; level--)
            {
                if (AS_LevelTable.Instance.GetLevelTable(charID).stat[level].HP > 0)
                {
                    charData.level = level;
                    levelStat = AS_LevelTable.Instance.GetLevelTable(charID).stat[charData.level];
                    AS_Log.Error("Update Char: " + charID + " charUID: " + charUID + " to level: " + charData.level);
                    break;
                }
            }
        }

		battleChar.level				= charData.level;
        battleChar.terrainSkillID       = charData.terrainSkillID;
        battleChar.terrainSkillLevel    = charData.terrainSkillLevel;
        
		battleChar.InitAttribute(levelStat, charData);
		battleChar.type1		= charDefine.type1;
		battleChar.element1		= charDefine.element1;
		battleChar.race			= charDefine.race;
		battleChar.race2		= charDefine.race2;

		
		// The slot's terrain modifier is applied to the character and also shown on the slot's
		// button when one exists.
		battleChar.SetTerrainModifier(terrainModifier[iSlot]);
		if(charButton[iSlot] != null)
		{
			charButton[iSlot].GetComponent<AS_BattleButtonClass>().ShowTerrainEffect(terrainModifier[iSlot]);
		}
		
		
		
		// add modifier Icon
		float attachmentScale = 0.8f;
		GameObject modifierIconObject = (GameObject)GameObject.Instantiate(modifierIconPrefab);
		modifierIconObject.transform.parent = charClone.transform;
		modifierIconObject.transform.localPosition = new Vector3(0, 4.5f, 1);
		// The negative x scale mirrors the icon on the player side; enemy icons use a positive x
		// scale.
		modifierIconObject.transform.localScale = new Vector3(-1.0f * attachmentScale, attachmentScale, attachmentScale);
		
		AS_ModifierIconClass modifierIcon = modifierIconObject.GetComponent<AS_ModifierIconClass>();
		modifierIcon.Reset();
		
		battleChar.buffIconObject = modifierIconObject;

		
		return charClone;
	}
	
	/// <summary>
	/// Places an enemy from its definition and sets its elite marker, buff icon, scale, stats and
	/// HP/SP, using raid growth and boss HP when a raid quest level is set; logs and returns null
	/// when ReplaceChar yields nothing.
	/// </summary>
	GameObject NewEnemyCharacter(int targetSlot, AS_EnemyConfig enemyConfig, AS_EnemyDefine enemyDefine)
	{
       	int charID = enemyDefine.ID;

		GameObject charClone = ReplaceChar((int)AS_Side.ENEMY_SIDE, targetSlot, charID);
		if (charClone == null)
		{
            AS_Log.Error("Error: fail to load char:" + enemyDefine.ID);
            return null;
        }
		
		
		AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(enemyDefine.ID);

		AS_BattleCharacterClass battleChar = charClone.GetComponent<AS_BattleCharacterClass>();
				
		charClone.transform.localPosition += new Vector3(18.0f, 0, 0);

		GameObject eliteRootObject = null;
		GameObject eliteObject = null;
		
		if (enemyDefine.elite != 0)
		{
			// A non-zero elite value adds a marker under an extra root object, so the root can be
			// scaled below without touching the marker's own transform.
			eliteRootObject = new GameObject("EliteRoot");
			eliteRootObject.transform.parent = charClone.transform;
			eliteRootObject.transform.localPosition = new Vector3(-1, 4.0f, 1);
			eliteObject = (GameObject)GameObject.Instantiate(elitePrefab);
			eliteObject.transform.parent = eliteRootObject.transform;
			eliteObject.transform.localPosition = new Vector3(0,0,0);
		}
		
		// add modifier Icon
		float attachmentScale = 0.8f / enemyDefine.scale;
		// attachmentScale is 0.8 divided by the enemy's scale, so a scale of 2 gives 0.4 and 0.5
		// gives 1.6; the same value is applied to the elite root after SetScale.
		GameObject modifierIconObject = (GameObject)GameObject.Instantiate(modifierIconPrefab);
		modifierIconObject.transform.parent = charClone.transform;
		modifierIconObject.transform.localPosition = new Vector3(0, 4.5f, 1);
		modifierIconObject.transform.localScale = new Vector3(attachmentScale, attachmentScale, attachmentScale);
		
		AS_ModifierIconClass modifierIcon = modifierIconObject.GetComponent<AS_ModifierIconClass>();
		modifierIcon.Reset();
		
		battleChar.buffIconObject = modifierIconObject;
		
		battleChar.UID = 0;
		battleChar.charID		= enemyDefine.ID;
		battleChar.level		= enemyDefine.level;
		battleChar.SetScale(enemyDefine.scale);
		
		if (enemyDefine.elite != 0)
		{
			eliteRootObject.transform.localScale = new Vector3(attachmentScale, attachmentScale, attachmentScale);
		}
		AS_EnemyStatGrowth enemyGrowth = null;
		// Growth data is used only when raidQuestLevel is positive: the boss's ID gets bossGrowth
		// and any other enemy enemyGrowth; otherwise null is passed to InitAttribute.
		if (AS_QuestPrediction.Instance.raidQuestLevel > 0)
		{
			if (AS_QuestPrediction.Instance.bossCharID == battleChar.charID)
			{
				enemyGrowth = AS_QuestPrediction.Instance.bossGrowth;
			}
			else
			{
				enemyGrowth = AS_QuestPrediction.Instance.enemyGrowth;
			}
		}
		
		battleChar.InitAttribute(enemyDefine, AS_QuestPrediction.Instance.raidQuestLevel, enemyGrowth);
		battleChar.type1		= charDefine.type1;
		battleChar.element1		= charDefine.element1;
		battleChar.race			= charDefine.race;
		battleChar.race2		= charDefine.race2;

		battleChar.SetEnemyDefine(enemyDefine, enemyConfig);
		
		// The raid boss starts from the predicted raid HP and max HP, while every other enemy gets
		// ResetHPSP.
		if (AS_QuestPrediction.Instance.raidQuestLevel > 0 &&
			AS_QuestPrediction.Instance.bossCharID == battleChar.charID)
		{
			battleChar.ResetRaidBossHPSP(AS_QuestPrediction.Instance.raidBossHP,
										 AS_QuestPrediction.Instance.raidBossMaxHP);
		}
		else
		{
			battleChar.ResetHPSP();
		}
		
		return charClone;
	}
	
	/// <summary>
	/// Spawns a test character on player slot 1 at a random spot without calling ReplaceChar,
	/// naming it BattleCharDebug plus the character ID so DebugClearChar can look it up by name.
	/// </summary>
	IEnumerator DebugNewCharacter(int charID)
	{
		int side = (int)AS_Side.PLAYER_SIDE;
		int slot = 1;

		// Use the asset bundle loader to load essential content
		bundleLoader.Reset();
        bundleLoader.LoadAndResolvingAlias(charID);
		do
		{
			yield return null;
		} while (!bundleLoader.Loaded);
		
		
		GameObject newObject = null;
		// A failure reading the loaded prefab, or a null prefab, ends the coroutine before
		// anything is created.
		try
		{
            newObject = bundleLoader.newChar;
        }
		catch(System.Exception exception)
		{
            AS_Log.Error("Exception: ERROR: Char Prefab not exist. charID:" + charID  );
            AS_Log.Error(exception.ToString());
            yield break;
        }
        if (newObject == null)
        {
            AS_Log.Log("Char Prefab not exist. charID:" + charID);
            yield break;
        }

		AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);
		string objectName = "BattleCharDebug" + charID;
		
		
		AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
		// The battle component is added when the prefab lacks one, so Init always has a component
		// to work on.
		if (battleChar == null)
		{
			battleChar = newObject.AddComponent<AS_BattleCharacterClass>();
		}
		battleChar.isEditing = IsEditing;
		battleChar.Init(charDefine, this, side, slot);
		
		newObject.name = objectName;
		newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
		
        // Random.Range with float arguments includes both ends, so x falls in -8..8 and y in
        // -3..3.
        float xPos = UnityEngine.Random.Range(-8.0f, 8.0f);
        float yPos = UnityEngine.Random.Range(-3.0f, 3.0f);
		newObject.transform.position = new Vector3(xPos, yPos, 0);
		
		battleChar.UpdateOriginalPos();
		
		
		CharacterBillboard billBoard = newObject.GetComponent<CharacterBillboard>();
		billBoard.Enable(true);

		
		GameObject shadowObject = AddShadow(newObject);
		// Shadow size grows with the character's size as 0.7 + size * 0.3, so size 1 gives 1.0 and
		// size 2 gives 1.3.
		float shadowScale = 0.7f + charDefine.size * 0.3f;
		shadowObject.transform.localScale = new Vector3(shadowScale, shadowScale, shadowScale);
		battleChar.shadowObject = shadowObject;
		
		// add modifier Icon
		float attachmentScale = 1.0f;
		GameObject modifierIconObject = (GameObject)GameObject.Instantiate(modifierIconPrefab);
		modifierIconObject.transform.parent = newObject.transform;
		modifierIconObject.transform.localPosition = new Vector3(0, 4.5f, 1);
		modifierIconObject.transform.localScale = new Vector3(attachmentScale, attachmentScale, attachmentScale);
		
		AS_ModifierIconClass modifierIcon = modifierIconObject.GetComponent<AS_ModifierIconClass>();
		modifierIcon.Reset();
		
		battleChar.buffIconObject = modifierIconObject;
		
		battleChar.UID = 0;
		battleChar.charID = charID;
		battleChar.level = 1;
		battleChar.type1		= charDefine.type1;
		battleChar.element1		= charDefine.element1;
		battleChar.race			= charDefine.race;
		battleChar.race2		= charDefine.race2;

		battleChar.ResetHPSP();
    }

	/// <summary>
	/// Removes debug characters by looking up objects named BattleCharDebug1 through
	/// BattleCharDebug followed by debugCharID; each object found has its animation stopped and its
	/// battle state cleared before it is destroyed.
	/// </summary>
	public void DebugClearChar()
	{
		for(int i = 1; i <= debugCharID; i++)
		{
        	string objectName = "BattleCharDebug" + i;
       	 	GameObject debugObject = GameObject.Find(objectName);
        	
			if (debugObject != null)
        	{
        		debugObject.GetComponent<Animation>().Stop();
				
				AS_BattleCharacterClass battleChar = debugObject.GetComponent<AS_BattleCharacterClass>();
				
				if (battleChar != null)
				{
					battleChar.Clear();
				}
				
				GameObject.Destroy(debugObject);
			}
    	}
    	
    	// Unused assets are unloaded and a garbage collection forced only after all destroys, then
    	// debugCharID returns to 0 so the next search range starts empty.
    	Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		debugCharID = 0;
	}
	
	/// <summary>
	/// Adds to the shared tallies how many instances of each effect file and particle one
	/// character's action needs, and adds to hitDropTotal; skills and actions are looked up through
	/// resolved aliases, and an action missing from actionMap adds nothing.
	/// </summary>
	void CountSkillEffectObject(AS_CharacterDefine charDefine, int actionID)
	{
		int charDefineID4Skill = AS_CharacterTable.Instance.ResolveBattleCharAlias(charDefine);
		int charDefineID4Action = AS_CharacterTable.Instance.ResolveActionAlias(charDefine);

		AS_BattleBodyEffectList effectTable = AS_BattleBodyEffectTable.Instance.GetEffectTable(charDefineID4Skill);

		AS_ActionDefine actionDefine = null;
		int actionKey = AS_ActionTable.Instance.GetKey(charDefineID4Action, actionID);
		if(AS_ActionTable.Instance.actionMap.TryGetValue(actionKey, out actionDefine))
		{
			for(int hitIndex = 0; hitIndex < actionDefine.hit.Count; hitIndex++)
			{
				LoadSound(actionDefine.hit[hitIndex].soundName);
				
				// A FOO hit counts as one target, while any other hit counts the rows of the slot
				// table for the action's area.
				int	targetCount = 1;
				if (actionDefine.hit[hitIndex].type != AS_HitType.FOO)
				{
					targetCount = AS_AreaTarget.slot[(int)actionDefine.actionArea].GetLength(0);
				}
				
				
				// Effect hits are tallied only when effect is non-negative, keyed by the resolved
				// effect file, while other hits are keyed by particle name. Example: a FOO hit and
				// a hit over a 3-row area on the same file tally 1 + 3 = 4.
				if(actionDefine.hit[hitIndex].effectType == AS_EffectType.EFFECT)
				{
					if (actionDefine.hit[hitIndex].effect >= 0)
					{
						int	effectFileID = actionDefine.hit[hitIndex].effectFileID;
						if(!toPreloadEffectCount.ContainsKey(effectTable.GetEffectFile(effectFileID)))
						{
							toPreloadEffectCount[effectTable.GetEffectFile(effectFileID)] = targetCount;
						}
						else
						{
							toPreloadEffectCount[effectTable.GetEffectFile(effectFileID)] += targetCount;
						}
					}
				}
				else
				{
					if(!toPreloadParticleCount.ContainsKey(actionDefine.hit[hitIndex].particleName))
					{
						toPreloadParticleCount[actionDefine.hit[hitIndex].particleName] = targetCount;
					}
					else
					{
						toPreloadParticleCount[actionDefine.hit[hitIndex].particleName] += targetCount;
					}
				}
				
				// Only non-FOO hits add to hitDropTotal, so in the example above it grows by 3.
				if (actionDefine.hit[hitIndex].type != AS_HitType.FOO)
				{
					hitDropTotal += targetCount;
				}
			}
		}
	}
	
	/// <summary>
	/// Instantiates under the group only the shortfall between each tallied effect count and what
	/// the pool already holds: a need of 5 with 2 pooled creates 3, and a pool already at or above
	/// the need creates none. Keys whose prefab fails to load are skipped.
	/// </summary>
	void BatchPreloadSMEffect(Dictionary<string, GameObject> map, List<GameObject> pool, GameObject group)
	{
		GameObject newObject = null;
		
		foreach (KeyValuePair<string, int> toPreload in toPreloadEffectCount)
		{
			GameObject prefab = LoadEffectPrefab(toPreload.Key, map);
			if(prefab != null)
			{
				int existing = GetTotalEffectInPool(toPreload.Key, pool);
				for(int i = 0, to_clone = toPreload.Value - existing; i < to_clone; i++)
				{
					newObject = (GameObject)GameObject.Instantiate(prefab);
					newObject.transform.parent = group.transform;
					newObject.name = toPreload.Key;
					newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
					pool.Add(newObject);
				}
			}
		}
	}

    /// <summary>
    /// Same top-up as the effect version, but driven by the particle tallies, the particle prefab
    /// loader and the particle pool count.
    /// </summary>
    void BatchPreloadParticle(Dictionary<string, GameObject> map, List<GameObject> pool, GameObject group)
    {
        GameObject newObject = null;

        foreach (KeyValuePair<string, int> toPreload in toPreloadParticleCount)
        {
            GameObject prefab = LoadParticlePrefab(toPreload.Key, map);
            if (prefab != null)
            {
                int existing = GetTotalParticleInPool(toPreload.Key, pool);
                for (int i = 0, to_clone = toPreload.Value - existing; i < to_clone; i++)
                {
                    newObject = (GameObject)GameObject.Instantiate(prefab);
                    newObject.transform.parent = group.transform;
                    newObject.name = toPreload.Key;
                    newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    pool.Add(newObject);
                }
            }
        }
    }
}
