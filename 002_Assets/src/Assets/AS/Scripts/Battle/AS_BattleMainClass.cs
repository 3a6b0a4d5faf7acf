/*
 * SaveSnapshot gathers the live battle state into one JSON object and writes it to a file under
 * the persistent data path. The state comes from the global data singleton, the quest prediction
 * singleton and this class's own fields (sides, slots, skills, terrain, items and drops). The file
 * holds either encrypted text or plain tab-formatted text, chosen by its flag. LoadSnapshot builds
 * the same path, clears its three snapshot flags and hands an existing file to
 * LoadSnapshotJSONFile. It does this only when snapshots are enabled and the quest prediction
 * marks a snapshot, and it returns snapshotLoaded as it stands after that.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Boomlagoon.JSON;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	/// <summary>
	/// isDecode true writes the JSON as readable text; false encrypts it first, so the flag decides
	/// the file format.
	/// </summary>
	public override void SaveSnapshot(bool isDecode) {
		// When snapshots are disabled, nothing is built and any file already on disk stays as it
		// was.
		if (!AS_GlobalData.Instance.battleSnapshotEnabled)
			return;

		// LoadSnapshot builds this same path, so both methods must keep using the same persistent
		// path plus SNAPSHOT_FILENAME.
		string path = Application.persistentDataPath + SNAPSHOT_FILENAME;
		AS_Log.Warning("Snapshot path:" + path);

		JSONObject json = null;

		json = new JSONObject();

		json["UID"] = AS_GlobalData.Instance.playerData.UID;
		json["checksum"] = AS_GlobalData.Instance.playerData.checksum;

		// complete and uploaded are written as 0 on every save; this method never sets them to
		// anything else.
		json["complete"] = 0;
		json["uploaded"] = 0;
		json["questID"] = AS_QuestPrediction.Instance.ID;
		json["timestamp"] = AS_QuestPrediction.Instance.timestamp;

		json["sectionIndex"] = curBattleSectionIndex;
		// curSide and battleState are stored as their enum integers, so reading them back depends
		// on the same enum numbering.
		json["curSide"] = (int)curSide;
		json["battleState"] = (int)battleState;

		json["turnCount"] = AS_GlobalData.Instance.turnCount;
		json["timePass"] = AS_GlobalData.Instance.timePass;

		json["continueCount"] = AS_GlobalData.Instance.continueCount;
		json["recordPlayerUID"] = AS_GlobalData.Instance.recordPlayerUID;
		json["sectionTurnCount"] = AS_GlobalData.Instance.sectionTurnCount;

		json["liveDefaultPlayerUID"] = AS_GlobalData.Instance.liveDefaultPlayerUID;
		json["curParty"] = AS_GlobalData.Instance.curParty;

		json["playerChecksum1"] = AS_GlobalData.Instance.playerChecksum1;
		json["enemyChecksum1"] = AS_GlobalData.Instance.enemyChecksum1;

		json["lastBossDamage"] = lastBossDamage;
		json["bossDamage"] = AS_GlobalData.Instance.bossDamage;

		// party memeber charUID
		JSONObject party = new JSONObject();
		// curParty indexes partyData, and charUID is read for MAX_BATTLE_SLOT entries, so that
		// array needs at least that many elements.
		int curParty = AS_GlobalData.Instance.curParty;
		party["charLeader"] = (int)AS_GlobalData.Instance.partyData[curParty].charLeader;
		party["friendSlot"] = (int)AS_GlobalData.Instance.partyData[curParty].friendSlot;
		JSONArray m_partyCharUID = new JSONArray ();
		for (int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
			m_partyCharUID.Add(AS_GlobalData.Instance.partyData[curParty].charUID[j]);
		}
		party["charUID"] = m_partyCharUID;
		json["party"] = party;


		// assist
		JSONObject assist = new JSONObject();
		// With no assist the key still holds an empty object; when an assist exists,
		// data.leaderChar and leaderChar2 are both read without a null check, so both must be set.
		if (AS_GlobalData.Instance.curAssist != null) {
			// The friend flag is stored as 1 or 0 rather than a boolean.
			assist.Add("friend", AS_GlobalData.Instance.curAssist.friend ? 1 : 0);
			assist.Add("UID", (int)AS_GlobalData.Instance.curAssist.data.UID);

			JSONObject assistLeaderChar = new JSONObject();
			AS_CharData tmpAssistData1 = AS_GlobalData.Instance.curAssist.data.leaderChar;
			assistLeaderChar.Add("ID", tmpAssistData1.ID);
			assistLeaderChar.Add("exp", (int)tmpAssistData1.exp);
			assistLeaderChar.Add("level", tmpAssistData1.level);
			assistLeaderChar.Add("breakMaxSync", tmpAssistData1.breakMaxSync);
			assistLeaderChar.Add("addHp", (int)tmpAssistData1.addHp);
			assistLeaderChar.Add("addAtk", (int)tmpAssistData1.addAtk);
			assistLeaderChar.Add("addDef", (int)tmpAssistData1.addDef);
			assistLeaderChar.Add("addHel", (int)tmpAssistData1.addHel);
			assistLeaderChar.Add("skillLevel", tmpAssistData1.skillLevel);
			assistLeaderChar.Add("terrainSkillID", tmpAssistData1.terrainSkillID);
			assistLeaderChar.Add("terrainSkillLevel",tmpAssistData1.terrainSkillLevel);
			assist["leaderChar"] = assistLeaderChar;

			JSONObject assistLeaderChar2 = new JSONObject();
			AS_CharData tmpAssistData2 = AS_GlobalData.Instance.curAssist.leaderChar2;
			assistLeaderChar2.Add("ID", tmpAssistData2.ID);
			assistLeaderChar2.Add("exp", (int)tmpAssistData2.exp);
			assistLeaderChar2.Add("level", tmpAssistData2.level);
			assistLeaderChar2.Add("breakMaxSync", tmpAssistData2.breakMaxSync);
			assistLeaderChar2.Add("addHp", (int)tmpAssistData2.addHp);
			assistLeaderChar2.Add("addAtk", (int)tmpAssistData2.addAtk);
			assistLeaderChar2.Add("addDef", (int)tmpAssistData2.addDef);
			assistLeaderChar2.Add("addHel", (int)tmpAssistData2.addHel);
			assistLeaderChar2.Add("skillLevel", tmpAssistData2.skillLevel);
			assistLeaderChar2.Add("terrainSkillID", tmpAssistData2.terrainSkillID);
			assistLeaderChar2.Add("terrainSkillLevel",tmpAssistData2.terrainSkillLevel);
			assist["leaderChar2"] = assistLeaderChar2;

		}
		json["assist"] = assist;


		// player supporter skill instance
		JSONArray playerSkill = new JSONArray();
		List<AS_SupportInstance> tmpPlayerSuperSkillInstanceList = playerSuperSkillInstanceList;
		// Each support instance becomes one object holding its type, ID, turn counters, the side
		// and slot of its source, and the player slots that hold it.
		foreach (AS_SupportInstance instance in tmpPlayerSuperSkillInstanceList) {
			JSONObject skill = new JSONObject();
			skill.Add("type", (int)instance.supportType);
			skill.Add("ID", instance.ID);
			skill.Add("curTurn", instance.curTurn);
			skill.Add("maxTurn", instance.maxTurn);
			// The source is searched on both sides (0 and 1) across all slots, comparing the
			// slot's character component to sourceChar by reference. The first match wins: break
			// leaves the slot loop, and findMatch leaves the side loop. Example: a source sitting
			// on side 1, slot 3 gives sourceSide 1, sourceSlot 3.
			bool findMatch = false;
			if (instance.sourceChar != null) {
				for (int i=0; i<2; i++) {
					for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
						if (charObject[i,j] != null && charObject[i,j].GetComponent<AS_BattleCharacterClass>() == instance.sourceChar) {
							skill.Add("sourceSide", i);
							skill.Add("sourceSlot", j);
							findMatch = true;
							break;
						}
					}						
						
					if (findMatch)
						break;
				}
			}
			// No source, or a source no longer on the field, is written as side -1 and slot -1.
			if (!findMatch) {
				skill.Add("sourceSide", -1);
				skill.Add("sourceSlot", -1);
			}
			JSONArray targetSlot = new JSONArray();
			// Targets are looked for only on side 0: a slot is listed when that character's
			// superSkillInstanceList holds this exact instance. The break adds each slot at most
			// once. Example: an instance shared by slots 0 and 2 gives [0,2].
			int side = 0;
			for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
				if (charObject[side,j] != null) {
					AS_BattleCharacterClass tmpA = charObject[side,j].GetComponent<AS_BattleCharacterClass>();
					foreach (AS_SupportInstance tmpInstance in tmpA.superSkillInstanceList) {
						if (tmpInstance == instance) {
							targetSlot.Add(j);
							break;
						}
					}
				}
			}
			skill.Add("targetSlot", targetSlot);
			playerSkill.Add(skill);
		}
		json["playerSkill"] = playerSkill;

		// enemy supporter skill instance
		JSONArray enemySkill = new JSONArray();
		List<AS_SupportInstance> tmpEnemySuperSkillInstanceList = enemySuperSkillInstanceList;
		// The enemy list is built in the same way as the player list, except that targets are
		// searched on side 1.
		foreach (AS_SupportInstance instance in tmpEnemySuperSkillInstanceList) {
			JSONObject skill = new JSONObject();
			skill.Add("type", (int)instance.supportType);
			skill.Add("ID", instance.ID);
			skill.Add("curTurn", instance.curTurn);
			skill.Add("maxTurn", instance.maxTurn);
			bool findMatch = false;
			if (instance.sourceChar != null) {
				for (int i=0; i<2; i++) {
					for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
						if (charObject[i,j] != null && charObject[i,j].GetComponent<AS_BattleCharacterClass>() == instance.sourceChar) {
							skill.Add("sourceSide", i);
							skill.Add("sourceSlot", j);
							findMatch = true;
							break;
						}
					}						
						
					if (findMatch)
						break;
				}
			}
			if (!findMatch) {
				skill.Add("sourceSide", -1);
				skill.Add("sourceSlot", -1);
			}
			JSONArray targetSlot = new JSONArray();
			int side = 1;
			for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
				if (charObject[side,j] != null) {
					AS_BattleCharacterClass tmpA = charObject[side,j].GetComponent<AS_BattleCharacterClass>();
					foreach (AS_SupportInstance tmpInstance in tmpA.superSkillInstanceList) {
						if (tmpInstance == instance) {
							targetSlot.Add(j);
							break;
						}
					}
				}
			}
			skill.Add("targetSlot", targetSlot);
			enemySkill.Add(skill);
		}
		json["enemySkill"] = enemySkill;


		// player team
		JSONArray teamMembers = new JSONArray();
		// Empty slots are skipped, so the array can be shorter than MAX_BATTLE_SLOT; the slot
		// field keeps each member's real position.
		for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
			if (charObject[0,j] != null) {
				AS_BattleCharacterClass tmpChar = charObject[0,j].GetComponent<AS_BattleCharacterClass>();
				JSONObject member = new JSONObject();
				member.Add("charID", tmpChar.charID);
				member.Add("level", tmpChar.level);
				// isLeader and isAssist appear only when true; for other members the key is absent
				// rather than 0.
				if (tmpChar == leaderBattleChar) {
					member.Add("isLeader", 1);
				}
				if (tmpChar == assistBattleChar) {
					member.Add("isAssist", 1);
				}
				member.Add("slot", j);
				member.Add("UID", (int)tmpChar.UID);
				member.Add("MaxHP", (int)tmpChar.MaxHP);
				member.Add("HP", (int)tmpChar.HP);
				member.Add("SP", tmpChar.SP);
				// isCharge is stored as 1 or 0.
				member.Add("charge", tmpChar.isCharge ? 1 : 0);
				member.Add("normalAction", tmpChar.normalAction);
				member.Add("normalSkill", tmpChar.normalSkill);
				member.Add("mode", tmpChar.mode);
				member.Add("barrier", tmpChar.barrier);
				member.Add("barrierEffect", tmpChar.barrierEffect);
				member.Add("motherCharID", tmpChar.motherCharID);
				member.Add("aliveTurn", tmpChar.aliveTurn);
				member.Add("accumulatedPoison", tmpChar.accumulatedPoison);
				member.Add("limitBuffState", tmpChar.limitBuffState);
				member.Add("limitBuffStateMaxCount", tmpChar.limitBuffStateMaxCount);
				member.Add("limitBuffStateCurCount", tmpChar.limitBuffStateCurCount);
				member.Add("haveSyncRateAbility", tmpChar.haveSyncRateAbility);
				JSONArray providedAbility = new JSONArray();
				// Weapon ability IDs are copied in list order under the key ability.
				foreach (int id in tmpChar.weaponabilityList) {
					providedAbility.Add(id);
				}
				member.Add("ability", providedAbility);
				teamMembers.Add(member);
			}
		}
		json["team"] = teamMembers;


		// enemy team
		JSONArray enemyTeamMembers = new JSONArray();
		// Enemy entries carry the same fields as player entries but no leader or assist markers.
		// They add the action record and the turn action counters.
		for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
			if (charObject[1,j] != null) {
				AS_BattleCharacterClass tmpChar = charObject[1,j].GetComponent<AS_BattleCharacterClass>();
				JSONObject member = new JSONObject();
				member.Add("charID", tmpChar.charID);
				member.Add("level", tmpChar.level);
				member.Add("slot", j);
				member.Add("UID", (int)tmpChar.UID);
				member.Add("MaxHP", (int)tmpChar.MaxHP);
				member.Add("HP", (int)tmpChar.HP);
				member.Add("SP", tmpChar.SP);
				member.Add("charge", tmpChar.isCharge ? 1 : 0);
				member.Add("normalAction", tmpChar.normalAction);
				member.Add("normalSkill", tmpChar.normalSkill);
				member.Add("mode", tmpChar.mode);
				member.Add("barrier", tmpChar.barrier);
				member.Add("barrierEffect", tmpChar.barrierEffect);
				member.Add("motherCharID", tmpChar.motherCharID);
				member.Add("aliveTurn", tmpChar.aliveTurn);
				member.Add("accumulatedPoison", tmpChar.accumulatedPoison);
				member.Add("limitBuffState", tmpChar.limitBuffState);
				member.Add("limitBuffStateMaxCount", tmpChar.limitBuffStateMaxCount);
				member.Add("limitBuffStateCurCount", tmpChar.limitBuffStateCurCount);
				member.Add("haveSyncRateAbility", tmpChar.haveSyncRateAbility);
				JSONArray providedAbility = new JSONArray();
				foreach (int id in tmpChar.weaponabilityList) {
					providedAbility.Add(id);
				}
				member.Add("ability", providedAbility);
				// The record size is written alongside the array so the array length is known
				// without counting.
				member.Add("actionRecordSize", tmpChar.actionRecordSize);
				JSONArray actionArray = new JSONArray();
				// Only the first actionRecordSize entries of actionRecordArray are written, so the
				// array must hold at least that many.
				for (int k=0; k<tmpChar.actionRecordSize; k++) {
					JSONObject action = new JSONObject();
					action.Add("cooldownActionCount", tmpChar.actionRecordArray[k].cooldownActionCount);
					action.Add("cooldownTurnCount", tmpChar.actionRecordArray[k].cooldownTurnCount);
					action.Add("count", tmpChar.actionRecordArray[k].count);
					actionArray.Add(action);								
				}
				member["actionRecordArray"] = actionArray;
				member.Add("turnActionCount", tmpChar.turnActionCount);
				member.Add("turnActionMax", tmpChar.turnActionMax);
				member.Add("nextMove", tmpChar.nextMove);
				enemyTeamMembers.Add(member);
			}
		}
		json["enemy"] = enemyTeamMembers;


		// player terrain support skill launcher (only care ID and cooldownCounter now)
		JSONArray playerTerrainLaunchers = new JSONArray();
		// Only launchers with ID above 0 are kept, each as just id and coolDownCounter; their
		// positions in the list are not stored.
		foreach (AS_TerrainStateLauncher launcher in playerTerrainStateLauncherList) {
			if (launcher.ID > 0) {	// terrain state is active
				JSONObject terrain = new JSONObject();
				terrain.Add("id", launcher.ID);
				terrain.Add("coolDownCounter", launcher.coolDownCounter);
				playerTerrainLaunchers.Add(terrain);
			}
		}
		json["playerTerrainStateLauncher"] = playerTerrainLaunchers;


		// player terrain state instance
		JSONArray playerTerrainState = new JSONArray();
		// Null slots and slots with ID 0 or below are skipped; the slot index is stored so gaps do
		// not shift positions.
		for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
			AS_TerrainStateInstance terrain = playerTerrainStateInstanceArray[j];
			if (terrain == null)
				continue;
			if (terrain.ID > 0) {
				JSONObject instance = new JSONObject();
				instance.Add("slot", j);
				instance.Add("id", terrain.ID);
				instance.Add("curTurn", terrain.curTurn);
				playerTerrainState.Add(instance);
			}
		}
		json["playerTerrainState"] = playerTerrainState;


		JSONArray enemyTerrainState = new JSONArray();
		for (int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; j++) {
			AS_TerrainStateInstance terrain = enemyTerrainStateInstanceArray[j];
			if (terrain == null)
				continue;
			if (terrain.ID > 0) {
				JSONObject instance = new JSONObject();
				instance.Add("slot", j);
				// The key here is ID, while the player terrain array uses id; a reader has to look
				// up each one with its own spelling.
				instance.Add("ID", terrain.ID);
				instance.Add("curTurn", terrain.curTurn);
				enemyTerrainState.Add(instance);
			}
		}
		json["enemyTerrainState"] = enemyTerrainState;

		JSONArray m_itemCarry = new JSONArray ();
		// Every one of the MAX_BATTLE_ITEM_LIST entries is written, including unused ones, so
		// itemCarry and itemUsed must have at least that length.
		for (int j=0; j<AS_Define.MAX_BATTLE_ITEM_LIST; j++) {
			JSONObject item = new JSONObject();
			item.Add("itemID", itemCarry[j].itemID);
			item.Add("count", itemCarry[j].count);
			m_itemCarry.Add(item);
		}
		json["itemCarry"] = m_itemCarry;
		JSONArray m_itemUsed = new JSONArray ();
		for (int j=0; j<AS_Define.MAX_BATTLE_ITEM_LIST; j++) {
			m_itemUsed.Add(itemUsed[j]);
		}
		json["itemUsed"] = m_itemUsed;
		// The three reward amounts are read from battleReward by reward type and stored as
		// separate keys.
		json["rewardMoney"] = battleReward[AS_RewardType.MONEY];
		json["rewardSoul"] = battleReward[AS_RewardType.SOUL];
		json["rewardExp"] = battleReward[AS_RewardType.EXP];
		json["eggGet"] = eggGet;
		json["coinGet"] = coinGet;
		json["exTicketGet"] = exTicketGet;

		JSONArray m_typeEggGet = new JSONArray ();
		// The drop and success lists vary in length; each is copied in its current order.
		for (int j=0; j<typeEggGet.Count; j++) {
			m_typeEggGet.Add(typeEggGet[j]);
		}
		json["typeEggGet"] = m_typeEggGet;

		JSONArray m_eggDrop = new JSONArray ();
		for (int j=0; j<eggDropList.Count; j++) {
			JSONObject egg = new JSONObject();
			egg.Add("UID", eggDropList[j].UID);
			egg.Add("eggID", eggDropList[j].eggID);
			egg.Add("eggLevel", eggDropList[j].eggLevel);
			egg.Add("eggSync", eggDropList[j].eggSync);
			m_eggDrop.Add(egg);
		}
		json["eggDrop"] = m_eggDrop;

		JSONArray m_itemDrop = new JSONArray ();
		for (int j=0; j<itemDropList.Count; j++) {
			JSONObject item = new JSONObject();
			item.Add("itemID", itemDropList[j].itemID);
			item.Add("count", itemDropList[j].count);
			m_itemDrop.Add(item);
		}
		json["itemDrop"] = m_itemDrop;

		JSONArray m_overkillSuccess = new JSONArray ();
		for (int j=0; j<overkillSuccessList.Count; j++) {
			m_overkillSuccess.Add(overkillSuccessList[j]);
		}
		json["overkillSuccess"] = m_overkillSuccess;

		JSONArray m_deadDropSuccess = new JSONArray ();
		for (int j=0; j<deadDropSuccessList.Count; j++) {
			m_deadDropSuccess.Add(deadDropSuccessList[j]);
		}
		json["deadDropSuccess"] = m_deadDropSuccess;

		// checkNumber2
		JSONArray m_cn2 = new JSONArray ();
		// The three checkNumber lists from global data are copied element by element, in order.
		for (int j=0; j<AS_GlobalData.Instance.checkNumber2.Count; j++) {
			m_cn2.Add(AS_GlobalData.Instance.checkNumber2[j]);
		}
		json["checkNumber2"] = m_cn2;

		// checkNumber3
		JSONArray m_cn3 = new JSONArray ();
		for (int j=0; j<AS_GlobalData.Instance.checkNumber3.Count; j++) {
			m_cn3.Add(AS_GlobalData.Instance.checkNumber3[j]);
		}
		json["checkNumber3"] = m_cn3;

		// checkNumber4
		JSONArray m_cn4 = new JSONArray ();
		for (int j=0; j<AS_GlobalData.Instance.checkNumber4.Count; j++) {
			m_cn4.Add(AS_GlobalData.Instance.checkNumber4[j]);
		}
		json["checkNumber4"] = m_cn4;

		json["dc1"] = AS_GlobalData.Instance.dc1;
		json["dc2"] = AS_GlobalData.Instance.dc2;
		json["dc3"] = AS_GlobalData.Instance.dc3;

		// The encrypted path sets the key, the IV and the sizes on the protect helper before each
		// encryption. These are static settings, so they must be in place before EncryptRJ256
		// runs.
		if (!isDecode) {
			AS_BattleProtect.SetKey(debug3);
			AS_BattleProtect.SetIV(debug4);
			AS_BattleProtect.keySize = 256;
			AS_BattleProtect.blockSize = 128;

			// The same tab-formatted text is produced on both paths; only this path encrypts it.
			string toEncodeStr = json.ToTabString();

			string encoded = AS_BattleProtect.EncryptRJ256(toEncodeStr);
			// WriteAllText creates the file or replaces its whole content, so only the latest
			// snapshot is kept.
			File.WriteAllText(path, encoded);

		}
		else {
			File.WriteAllText(path , json.ToTabString());
		}
	}


	/// <summary>
	/// The return value tells the caller whether a snapshot was restored; false means the battle
	/// starts normally.
	/// </summary>
	public override bool LoadSnapshot() {
		// reset flags
		snapshotLoaded = false;
		snapshotWait = false;
		snapshotSkipSectionInit = false;

		if (AS_GlobalData.Instance.battleSnapshotEnabled && 
			AS_QuestPrediction.Instance.isSnapshot) {
			string path = Application.persistentDataPath + SNAPSHOT_FILENAME;
			if (File.Exists(path)) {
				// snapshotWait is raised before the file is handed on, and it stays true after
				// this call unless LoadSnapshotJSONFile changes it.
				snapshotWait = true;
				// snapshotDecoded from global data is passed along. SaveSnapshot writes plain text
				// when isDecode is true and encrypted text otherwise, so this setting has to match
				// how the file was written.
				LoadSnapshotJSONFile(path, AS_GlobalData.Instance.snapshotDecoded);
			}
		}

		// snapshotLoaded was cleared above, so this returns false unless LoadSnapshotJSONFile set
		// it.
		return snapshotLoaded;
	}
}	// end of class
