using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The attack and turn part of the battle: characters made and removed, targets chosen, player and enemy actions
// started (the character itself moves, hits and deals the damage), the cut-in before a super skill, the item panel and the info mode
public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	// the loaded character (bundleLoader) takes the slot
	public GameObject ReplaceChar(int side, int slot, int charID)
	{
		GameObject newObject = bundleLoader.newChar;
		bundleLoader.newChar = null;
		if (newObject == null)
		{
			return null;
		}
		InitNewCharObject(side, slot, charID, newObject, true);
		return charObject[side, slot];
	}

	public override void RemoveChar(int side, int slot)
	{
		if (charObject[side, slot] != null)
		{
			AS_BattleCharacterClass battleChar = charObject[side, slot].GetComponent<AS_BattleCharacterClass>();
			if (battleChar != null && battleChar.shadowObject != null)
			{
				GameObject.Destroy(battleChar.shadowObject);
			}
			GameObject.Destroy(charObject[side, slot]);
			charObject[side, slot] = null;
		}
	}

	public override void DoAttack(GameObject fromObject, AS_ActionDefine action, int _skillID, int _terrainStateID, AS_EnemySpawn enemySpawn, GameObject targetObject)
	{
		AS_BattleCharacterClass battleChar = fromObject.GetComponent<AS_BattleCharacterClass>();
		battleChar.Attack(action, _skillID, _terrainStateID, battleReward[AS_RewardType.MONEY], enemySpawn, targetObject);
	}

	// the action actionID (1: normal attack, 2: super skill) of a character, by its action alias
	private AS_ActionDefine GetCharAction(AS_BattleCharacterClass battleChar, int actionID)
	{
		int charID4Action = AS_CharacterTable.Instance.ResolveActionAlias(battleChar.charDefine);
		return AS_ActionTable.Instance.GetAction(charID4Action, actionID);
	}

	// the enemy the player's attack goes to: the one picked, else the first alive
	public GameObject GetValidEnemyObject()
	{
		if (targetSelected != -1 && charObject[(int)AS_Side.ENEMY_SIDE, targetSelected] != null
			&& charObject[(int)AS_Side.ENEMY_SIDE, targetSelected].GetComponent<AS_BattleCharacterClass>().NotDead())
		{
			return charObject[(int)AS_Side.ENEMY_SIDE, targetSelected];
		}
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			int slot = enemySpawnSlot[i];
			if (charObject[(int)AS_Side.ENEMY_SIDE, slot] != null
				&& charObject[(int)AS_Side.ENEMY_SIDE, slot].GetComponent<AS_BattleCharacterClass>().NotDead())
			{
				lastValidEnemySlot = slot;
				return charObject[(int)AS_Side.ENEMY_SIDE, slot];
			}
		}
		return null;
	}

	// the player character an enemy attacks: an assassin goes for the weakest, the others for the first alive
	public GameObject GetValidPlayerCharObjectByUnitType(AS_UnitType unitType)
	{
		GameObject found = null;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			GameObject obj = charObject[(int)AS_Side.PLAYER_SIDE, i];
			if (obj == null || !obj.GetComponent<AS_BattleCharacterClass>().NotDead())
			{
				continue;
			}
			if (unitType != AS_UnitType.ASSASSIN)
			{
				return obj;
			}
			if (found == null || obj.GetComponent<AS_BattleCharacterClass>().HP < found.GetComponent<AS_BattleCharacterClass>().HP)
			{
				found = obj;
			}
		}
		return found;
	}

	// who gets a healing drop: the alive player character with the lowest HP ratio
	public GameObject GetPlayerCharObjectToAddHP()
	{
		GameObject found = null;
		float foundRatio = 2.0f;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			GameObject obj = charObject[(int)AS_Side.PLAYER_SIDE, i];
			if (obj == null)
			{
				continue;
			}
			AS_BattleCharacterClass battleChar = obj.GetComponent<AS_BattleCharacterClass>();
			if (!battleChar.NotDead() || !battleChar.CanAddHP())
			{
				continue;
			}
			float ratio = (float)battleChar.HP / battleChar.MaxHP;
			if (ratio < foundRatio)
			{
				found = obj;
				foundRatio = ratio;
			}
		}
		return found;
	}

	// who gets a skill stone: the alive player character with the least SP that can take more
	public GameObject GetPlayerCharObjectToAddSP()
	{
		GameObject found = null;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			GameObject obj = charObject[(int)AS_Side.PLAYER_SIDE, i];
			if (obj == null)
			{
				continue;
			}
			AS_BattleCharacterClass battleChar = obj.GetComponent<AS_BattleCharacterClass>();
			if (!battleChar.NotDead() || !battleChar.CanAddSP())
			{
				continue;
			}
			if (found == null || battleChar.SP < found.GetComponent<AS_BattleCharacterClass>().SP)
			{
				found = obj;
			}
		}
		return found;
	}

	// a player character's attack (button tap or auto): actionID 1 the normal attack, 2 the super skill
	public void CharAttack(int slot, int actionID, GameObject targetObject)
	{
		GameObject fromObject = charObject[(int)AS_Side.PLAYER_SIDE, slot];
		if (fromObject == null || targetObject == null)
		{
			return;
		}
		AS_BattleCharacterClass battleChar = fromObject.GetComponent<AS_BattleCharacterClass>();
		if (!battleChar.CanInputAction())
		{
			return;
		}
		int skillID = battleChar.normalSkill;
		if (actionID == 1)
		{
			actionID = battleChar.normalAction;
		}
		else
		{
			skillID = battleChar.charDefine.skill;
		}
		AS_ActionDefine action = GetCharAction(battleChar, actionID);
		if (action == null)
		{
			action = GetCharAction(battleChar, 1);
		}
		if (action == null)
		{
			AS_Log.Error("CharAttack: no action " + actionID + " for char " + battleChar.charID);
			return;
		}
		if (actionID != 1)
		{
			PlayVoice(battleChar.charID, AS_VoiceType.SKILL);
		}
		else
		{
			PlayVoice(battleChar.charID, AS_VoiceType.ATTACK);
		}
		DoAttack(fromObject, action, skillID, 0, null, targetObject);
	}

	// a super skill: the character's cut-in is shown, then the skill starts
	public void CharCutInAttack(GameObject cutInObject, int charID, AS_Element element1, int slot, int actionID, GameObject targetObject)
	{
		StartCoroutine(CutInAttack(cutInObject, slot, actionID, targetObject));
	}

	private IEnumerator CutInAttack(GameObject cutInObject, int slot, int actionID, GameObject targetObject)
	{
		isCutIn = true;
		if (cutInBG != null)
		{
			cutInBG.SetActive(true);
		}
		if (cutInObject != null)
		{
			cutInObject.SetActive(true);
			cutInObject.GetComponent<AS_CutIn>().ShowMove();
		}
		PlaySound("cutin");

		cutInEndTime = 0.0f;
		while (cutInEndTime < CUT_IN_TIME)
		{
			cutInEndTime += Time.deltaTime;
			yield return null;
		}

		if (cutInObject != null)
		{
			cutInObject.SetActive(false);
		}
		if (cutInBG != null)
		{
			cutInBG.SetActive(false);
		}
		isCutIn = false;

		CharAttack(slot, actionID, targetObject);
	}

	public GameObject NewCutInObject(int charID, AS_Element element1, int slot)
	{
		GameObject newObject = (GameObject)GameObject.Instantiate(cutInPrefab);
		newObject.transform.parent = uiAnchorMiddleCenter;
		newObject.name = "CutIn" + slot;
		newObject.GetComponent<AS_CutIn>().Init(charID, element1, null, null);
		cutInList.Add(newObject);
		return newObject;
	}

	// an enemy's action chosen by its AI (CheckEnemyTurn)
	IEnumerator EnemyTurnAction(AS_BattleCharacterClass battleChar, int slot, AS_ActionRate actionRate, GameObject targetObject)
	{
		while (isCutIn)
		{
			yield return null;
		}
		if (!battleChar.CanInputAction() || !targetObject.GetComponent<AS_BattleCharacterClass>().NotDead())
		{
			targetObject = GetValidPlayerCharObjectByUnitType(battleChar.type1);
			if (targetObject == null || !battleChar.CanInputAction())
			{
				yield break;
			}
		}
		AS_ActionDefine action = GetCharAction(battleChar, actionRate.actionID);
		if (action == null)
		{
			action = GetCharAction(battleChar, battleChar.normalAction);
		}
		if (action == null)
		{
			AS_Log.Error("EnemyTurnAction: no action " + actionRate.actionID + " for enemy " + battleChar.charID);
			yield break;
		}
		AS_EnemySpawn spawn = null;
		DoAttack(battleChar.gameObject, action, actionRate.skillID, 0, spawn, targetObject);
	}

	// the hit numbers and drops the preloaded actions may show
	void BatchPreloadHitNumDrop()
	{
		if (hitNumPool.Count < hitDropTotal)
		{
			PreloadHitNum(hitDropTotal - hitNumPool.Count);
		}
		if (dropPool.Count < hitDropTotal)
		{
			PreloadDrop(hitDropTotal - dropPool.Count);
		}
	}

	// the item panel (the menu bar's item button) opens over the character buttons
	public void ItemButton()
	{
		if (!enableBattleUI || isAuto || curSide != AS_Side.PLAYER_SIDE)
		{
			return;
		}
		if (isItemPanelOpened)
		{
			CheckCloseItemPanel();
			return;
		}
		isItemPanelOpened = true;
		StartCoroutine(SlideItemPanel(PANEL_OPEN_Y));
		SetItemOverlay();
		EnableItemTargetButton();
	}

	void CheckCloseItemPanel()
	{
		if (!isItemPanelOpened)
		{
			return;
		}
		isItemPanelOpened = false;
		ClearSelectedItemButton();
		StartCoroutine(SlideItemPanel(PANEL_CLOSE_Y));
		UnsetItemOverlay();
		RestorePlayerInput();
	}

	// the item bar slides up open and down closed, until there or until it is turned the other way
	IEnumerator SlideItemPanel(float y)
	{
		Vector3 position = itemBG.transform.localPosition;
		while (position.y != y && isItemPanelOpened == (y == PANEL_OPEN_Y))
		{
			position.y = Mathf.MoveTowards(position.y, y, ITEM_PANEL_SPEED * Time.deltaTime);
			itemBG.transform.localPosition = position;
			yield return null;
		}
	}

	// the info mode: a tap on a character button shows its details instead of acting
	public void ToggleInfoModeButton()
	{
		isInfoMode = !isInfoMode;
		iconInfoMode.SetSprite(isInfoMode ? "info button2" : "info button");
	}

	public void InfoModeButton()
	{
		if (!enableBattleUI || isAuto)
		{
			return;
		}
		ToggleInfoModeButton();
		if (!isInfoMode)
		{
			EndInfoMode();
		}
	}

	void EndInfoMode()
	{
		isInfoMode = false;
		detailCharInfo.Hide();
	}

	void ShowDetailCharInfo(int slot)
	{
		AS_BattleCharacterClass battleChar = charObject[(int)AS_Side.PLAYER_SIDE, slot].GetComponent<AS_BattleCharacterClass>();
		detailCharInfo.SetCharInfo(battleChar, charButton[slot]);
		detailCharInfo.Show();
	}

	// the enemies of the current section (pos 1..9 is the slot), as StartBattlePart2 and a new section start them
	public IEnumerator InitEnemyCharacter()
	{
		enemyInitOk = false;
		curBattleSection = AS_QuestPrediction.Instance.sectionList[curBattleSectionIndex];

		yield return null;

		for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
		{
			RemoveChar((int)AS_Side.ENEMY_SIDE, iSlot);
		}

		foreach (AS_EnemyConfig enemyConfig in curBattleSection.enemyList)
		{
			AS_EnemyDefine enemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(enemyConfig.ID, enemyConfig.level);
			if (enemyDefine == null)
			{
				continue;
			}
			yield return StartCoroutine(NewEnemy(enemyConfig.pos - 1, enemyConfig, enemyDefine));
		}

		PreloadAllSkillEffect((int)AS_Side.ENEMY_SIDE, (int)AS_ActionID.NORMAL_ATTACK);

		InitAllAbility(AS_Side.ENEMY_SIDE);
		RecalculateAttribute(AS_Side.ENEMY_SIDE);
		ResetEnemyHPSP();
		for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)	// a raid boss keeps the reply's HP, as NewEnemyCharacter set it
		{
			GameObject enemy = charObject[(int)AS_Side.ENEMY_SIDE, iSlot];
			if (enemy != null && AS_QuestPrediction.Instance.raidQuestLevel > 0 && AS_QuestPrediction.Instance.bossCharID == enemy.GetComponent<AS_BattleCharacterClass>().charID)
			{
				enemy.GetComponent<AS_BattleCharacterClass>().ResetRaidBossHPSP(AS_QuestPrediction.Instance.raidBossHP, AS_QuestPrediction.Instance.raidBossMaxHP);
			}
		}

		enemyInitOk = true;
	}

	IEnumerator NewEnemy(int iSlot, AS_EnemyConfig enemyConfig, AS_EnemyDefine enemyDefine)
	{
		bundleLoader.Reset();
		bundleLoader.LoadAndResolvingAlias(enemyConfig.ID);
		do
		{
			yield return null;
		} while (!bundleLoader.Loaded);

		try
		{
			NewEnemyCharacter(iSlot, enemyConfig, enemyDefine);
		}
		catch (System.Exception exception)
		{
			AS_Log.Error("Exception: InitEnemyCharacter: Load Char fail. charID:" + enemyConfig.ID);
			AS_Log.Error(exception.ToString());
		}
	}

	// the section's terrain state launchers (copies: their cool-down counts down in this battle)
	public IEnumerator InitTerrainState()
	{
		playerTerrainStateInitOk = false;
		playerTerrainStateLauncherList.Clear();
		foreach (AS_TerrainStateLauncher launcher in curBattleSection.terrainStateLauncher)
		{
			AS_TerrainStateLauncher copy = new AS_TerrainStateLauncher();
			copy.ID = launcher.ID;
			copy.startTurn = launcher.startTurn;
			copy.isRepeat = launcher.isRepeat;
			copy.coolDown = launcher.coolDown;
			copy.rate = launcher.rate;
			playerTerrainStateLauncherList.Add(copy);
		}
		yield return null;
		playerTerrainStateInitOk = true;
	}

	// a restored battle: the enemies the snapshot holds that the section did not start (spawned in battle)
	public IEnumerator RestoreSpawnEnemy()
	{
		restoreSpawnEnemyOk = false;
		foreach (AS_CharSnapshot charSnapshot in snapshot.enemyList)
		{
			if (charObject[(int)AS_Side.ENEMY_SIDE, charSnapshot.slot] != null)
			{
				continue;
			}
			AS_EnemyDefine enemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(charSnapshot.charID, charSnapshot.level);
			if (enemyDefine == null)
			{
				continue;
			}
			AS_EnemyConfig enemyConfig = new AS_EnemyConfig();
			enemyConfig.ID = charSnapshot.charID;
			enemyConfig.level = charSnapshot.level;
			enemyConfig.pos = charSnapshot.slot + 1;
			enemyConfig.motherCharID = charSnapshot.motherCharID;
			yield return StartCoroutine(NewEnemy(charSnapshot.slot, enemyConfig, enemyDefine));
			InitAbility((int)AS_Side.ENEMY_SIDE, charSnapshot.slot);
		}
		RecalculateAttribute(AS_Side.ENEMY_SIDE);
		restoreSpawnEnemyOk = true;
	}
}
