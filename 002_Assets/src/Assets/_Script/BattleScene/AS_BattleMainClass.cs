/*
 * Loads the battle background, runs the staged battle start-up, and each frame decides whether a
 * section is won or lost and which side acts next. StartBattlePart2 starts each init coroutine by
 * name after clearing its completion flag, then polls that flag, so the steps run strictly one
 * after another. BattleTurnChecking tests for a win, then a loss, then hands off to
 * CheckPlayerTurn or CheckEnemyTurn based on curSide. Those methods move the battle on by setting
 * battleState and resetting stateTime. The enemy AI and the auto-play AI pick an acting slot the
 * same way, and each is paced by its own timer that grows by Time.deltaTime.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{	
	/// <summary>
	/// Reuses the loader component on this object, or adds one, then yields one frame at a time
	/// until it reports Loaded. If the loader produced no newBG, the current battleBG is kept and
	/// simply reactivated.
	/// </summary>
	private IEnumerator LoadBG(int BGId)
	{
        AS_AssetsBundleBattleBGLoaderClass abbbl = this.gameObject.GetComponent<AS_AssetsBundleBattleBGLoaderClass>();
        if (abbbl == null)
        {
            abbbl = this.gameObject.AddComponent<AS_AssetsBundleBattleBGLoaderClass>();
        }
        
        abbbl.Reset();
        abbbl.Load(BGId);
		
		while (abbbl.Loaded == false)
		{
			yield return null;
		}

        if (abbbl.newBG != null)
        {
		    // The old background is destroyed before the reference is overwritten; otherwise it
		    // would stay in the scene with nothing pointing to it.
		    GameObject.Destroy(battleBG);

            battleBG = abbbl.newBG;   
			
			Transform[] spriteArray = battleBG.GetComponentsInChildren<Transform>();
		    foreach(Transform child in spriteArray) {
				// Reading material gives each renderer its own material instance, and its shader
				// is then replaced with the one Shader.Find returns for the same name.
				if (child.gameObject.GetComponent<Renderer>() != null) {
					//need work around cause tk2dSprite will also have no main texture
		            child.gameObject.GetComponent<Renderer>().material.shader = Shader.Find(child.gameObject.GetComponent<Renderer>().material.shader.name);
				}
		    }		
		}
			
		battleBG.SetActive(true);
        
        abbbl.Reset();
			    
        // The speed is set before scrolling is stopped, so the background sits still with the
        // configured speed ready for when scrolling starts.
        SetScrollSpeed(SCROLL_SPEED);
        StopScrollBG();
	}

    /// <summary>
    /// Fills the reward labels, waits for snapshot loading, then initialises players, enemies and
    /// terrain state. When a snapshot was loaded, it restores saved state before building the
    /// buttons and entering the first fighting state.
    /// </summary>
    IEnumerator StartBattlePart2()
    {
		textMoney.text = battleReward[AS_RewardType.MONEY].ToString();	
		textMoney.Commit();
		textSoul.text = battleReward[AS_RewardType.SOUL].ToString();
		textSoul.Commit();
		textEgg.text = eggGet.ToString();
		textEgg.Commit();
		
		textExp.text = battleReward[AS_RewardType.EXP].ToString();	
		textExp.Commit();
        
        // A do-while always yields at least one frame, even when the flag is already clear.
        do
        {
            yield return null;
        }
        while (snapshotWait == true);
        
        // The flag is cleared before the coroutine starts, so the loop below waits for this run to
        // finish and not for an earlier one.
        playerInitOk = false;
        StartCoroutine("InitPlayerCharacter");
        
        do
        {
            yield return null;
        }
        while (playerInitOk == false);
        
        enemyGroup.transform.position = new Vector3(18.0f, 0.0f, 0.0f);
        enemyInitOk = false;
        StartCoroutine("InitEnemyCharacter");
        
        do
        {
            yield return null;
        }
        while (enemyInitOk == false);
		
		playerTerrainStateInitOk = false;
		StartCoroutine("InitTerrainState");

		do
        {
            yield return null;
        }
        while (playerTerrainStateInitOk == false);
		
		// Restore order matters: enemies are respawned first, so the skill and terrain snapshots
		// that follow have characters to apply to.
		if (snapshotLoaded == true)
		{
			restoreSpawnEnemyOk = false;
			StartCoroutine("RestoreSpawnEnemy");
			do
			{
				yield return null;
			}
			while (restoreSpawnEnemyOk == false);
			
			RestorePlayerSkillSnapshot();
			RestoreEnemySkillSnapshot();
			
			RestorePlayerTerrainStateLauncherAfterSnapshot();
			RestoreTerrainStateEffectAfterSnapshot(AS_Side.PLAYER);
			RestoreTerrainStateEffectAfterSnapshot(AS_Side.ENEMY);
		}
		
        // Runs after any snapshot restore, so the synced HP reflects the restored characters.
        SyncTargetHP();
        
        StartCoroutine("InitPlayerButton");       
        do
        {
            yield return null;
        }
        while (playerButtonOk == false);
        
        ShowAllPlayerButton();

        InitItemButton();

        SwitchBattleSide(AS_Side.PLAYER);

        battleState = AS_BattleState.BATTLE_FIRST_FIGHTING_INIT;
        stateTime = 0;
        
        isOverlay = false;
        overlayTime = 0.3f;
        overlayAlpha = 0;
        overlayCount = 0;

		loadingUI.SetActive(false);

		enableBattleUI = true;
		
		if (AS_GlobalData.Instance.tutorialState == 0)
		{
			autoButton.SetActive(true);
		}
		
		// Set last, only after every earlier step has finished.
		isInit = true;
    }

	/// <summary>
	/// Counts the continue, returns to fighting, clears pending player super skills and regenerates
	/// the player team. The snapshot is saved after the regen, so it captures the revived state.
	/// </summary>
	void ContinueBattle()
    {
		AS_GlobalData.Instance.continueCount += 1;
		
        this.battleState = AS_BattleState.BATTLE_FIGHTING;
        this.stateTime = 0;
        this.playerSuperSkillInstanceList.Clear();
        
        ClearCharacterSuperSkillInstance(AS_Side.PLAYER);
        ContinueRegenPlayerCharacter();    
        SwitchBattleSide(AS_Side.PLAYER);

		SaveSnapshot(AS_GlobalData.Instance.snapshotDecoded);
		
		failPanel.GetComponent<AS_FailPanel>().Hide();
		
		ResumeBGM();
    }
	
	/// <summary>
	/// Returns false during a cut-in or while any player character is in NORMAL_ATTACK. Empty slots
	/// are skipped.
	/// </summary>
	private bool IsNoPlayerAction()
	{
		if(isCutIn)	
			return false;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if (charObject[(int)AS_Side.PLAYER, i] != null)
			{
				if (charObject[(int)AS_Side.PLAYER, i].GetComponent<AS_BattleCharacterClass>().state == AS_CharacterState.NORMAL_ATTACK) 
				{
					return false;	
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Empty slots are skipped, so a side with no enemies at all counts as all dead.
	/// </summary>
	private bool CheckAllEnemyDied()
	{
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if (charObject[(int)AS_Side.ENEMY, i] != null)
			{
				if (charObject[(int)AS_Side.ENEMY, i].GetComponent<AS_BattleCharacterClass>().NotDead())
				{
					return false;
				}	
			}
		}
		
		return true;
	}
			
	/// <summary>
	/// A win is checked only once player attacks have finished, and it needs every present enemy to
	/// have disappeared, not just died.
	/// </summary>
	private bool CheckSectionWin() 
	{
		if (IsNoPlayerAction() == false)
		{
			return false;
		}
		
		bool win = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if (charObject[(int)AS_Side.ENEMY, i] != null)
			{
				if (charObject[(int)AS_Side.ENEMY, i].GetComponent<AS_BattleCharacterClass>().IsDisappear() == false)
				{
					win = false;
					break;
				}
			}
		}
		
		if (win)
		{
			CheckCloseItemPanel();
			
			EnablePlayerInput(false);

            curBattleSectionIndex++;

            // Both bounds are checked. For example, with maxSection 3 and three sections, index 2
            // goes to the next section, while index 3 ends the battle as a player win.
            if (curBattleSectionIndex < AS_QuestPrediction.Instance.maxSection &&
                curBattleSectionIndex < AS_QuestPrediction.Instance.sectionList.Count)
            {
                battleState = AS_BattleState.BATTLE_NEXT_SECTION_WAIT_GET;
                stateTime = 0.0f;
                
                this.curBattleSection = AS_QuestPrediction.Instance.sectionList[curBattleSectionIndex];    
                
                EndInfoMode();
				quickCharInfo.Hide();
                ClearSelectedButton();
            }
            else
            {
                battleState = AS_BattleState.BATTLE_PLAYER_WIN_WAIT_GET;
                stateTime = 0.0f;
            }
            
            return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// A loss means no present player character is NotDead; if every slot is empty, that also
	/// counts as a loss.
	/// </summary>
	private bool CheckSectionLose() 
	{
		bool lose = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if (charObject[(int)AS_Side.PLAYER, i] != null)
			{
				if (charObject[(int)AS_Side.PLAYER, i].GetComponent<AS_BattleCharacterClass>().NotDead())
				{
					lose = false;
					break;
				}
			}
		}
		
		if (lose)
		{
			CheckCloseItemPanel();
			
			EnablePlayerInput(false);
			
			battleState = AS_BattleState.BATTLE_PLAYER_SHOW_LOSE;
			stateTime = 0.0f;
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The turn ends once every player character that is neither DIE nor DISAPPEAR is in a
	/// no-action state.
	/// </summary>
	bool IsPlayerTurnEnd()
	{
		bool playerTurnEnd = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if (charObject[(int)AS_Side.PLAYER, i] != null)
			{
				AS_BattleCharacterClass obj = charObject[(int)AS_Side.PLAYER, i].GetComponent<AS_BattleCharacterClass>();
				if ((obj))
				{
					if (obj.state != AS_CharacterState.DIE &&
						obj.state != AS_CharacterState.DISAPPEAR &&
						obj.IsNoActionState() == false)
					{
						playerTurnEnd = false;
						break;
					}
				}
			}
		}
		
		return playerTurnEnd;
	}
	
	void CheckPlayerTurn()
	{
		// Auto play acts before the turn-end check, so an attack it starts this frame keeps the
		// turn open.
		if (isAuto)
		{
			AutoPlayerAction();
		}
		
		bool playerTurnEnd = IsPlayerTurnEnd();
		
		if (playerTurnEnd)
		{
			// check all dead
			bool allDead = true;
			for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
			{
				if (charObject[(int)AS_Side.ENEMY, i] != null)
				{
					AS_BattleCharacterClass obj = charObject[(int)AS_Side.ENEMY, i].GetComponent<AS_BattleCharacterClass>();
					if (obj)
					{
						// allDead becomes false only when an enemy is dead but has not yet
						// disappeared, so the turn switch waits until every fallen enemy has
						// disappeared.
						if (obj.NotDead() == false && obj.IsDisappear() == false)
						{
							allDead = false;
							break;
						}
					}
				}
			}
			
			if (allDead)
			{
				battleState = AS_BattleState.BATTLE_WAIT_TURN_GET;
				stateTime = 0.0f;
				
				this.ClearSelectedButton();
			}
			
			if (isInfoMode)
			{
				ToggleInfoModeButton();
				EndInfoMode();
			}
		}
	}
	
	void CheckEnemyTurn() 
	{ 	
		enemyAITime += Time.deltaTime;
		
		if (enemyAITime > AS_Define.AI_TIME)
		{
			int target = -1;
			// If the random start slot cannot act, a forward scan runs and then a backward scan,
			// and each match overwrites target. Example: with five slots, start 2, and slots 0, 3
			// and 4 able to act, the forward scan sets 3 then 4, and the backward scan sets 0, so
			// the target is 0.
			int startPos = UnityEngine.Random.Range(0, AS_BattleDefine.MAX_BATTLE_SLOT);
			
			if (charObject[(int)AS_Side.ENEMY, startPos] != null &&
				charObject[(int)AS_Side.ENEMY, startPos].GetComponent<AS_BattleCharacterClass>().CanInputAction()) 
			{
				target = startPos;
			}
			else
			{
				for (int i = startPos + 1; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
				{
					if (charObject[(int)AS_Side.ENEMY, i] != null &&
						charObject[(int)AS_Side.ENEMY, i].GetComponent<AS_BattleCharacterClass>().CanInputAction()) 
					{
						target = i;
					}
				}
				
				for (int i = startPos - 1; i >= 0; --i)
				{
					if (charObject[(int)AS_Side.ENEMY, i] != null &&
						charObject[(int)AS_Side.ENEMY, i].GetComponent<AS_BattleCharacterClass>().CanInputAction()) 
					{
						target = i;
					}
				}				
			}
			
			if (target > -1)
			{
				AS_BattleCharacterClass obj = charObject[(int)AS_Side.ENEMY, target].GetComponent<AS_BattleCharacterClass>();		
				if (obj && obj.CanInputAction())
				{
					GameObject target1P = this.GetValidPlayerCharObjectByUnitType(obj.type1);
					if (target1P == null)
					{
						// Returns without resetting enemyAITime, so the next frame tries again at
						// once, and the end-of-turn check below is skipped.
						return;
					}
					
					AS_ActionRate actionRate = obj.EnemyChooseAction();
					
					if (actionRate.charge == 1)
					{
						AS_Log.Log("Enemy: " + target + " choose charge");
						obj.Charge();
					}
					else
					{
						AS_Log.Log("Enemy: " + target + " choose ActionID:" + actionRate.actionID);
						
						
						StartCoroutine(EnemyTurnAction(obj, target, actionRate, target1P));	
					}	
					
					// After an action starts, the timer restarts and the method returns before the
					// end-of-turn check for this frame.
					enemyAITime = 0.0f;
					return;
				}
			}
		}
		
		// The enemy turn ends once no living enemy is in an action state.
		bool enemyAllTurnEnd = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if (charObject[(int)AS_Side.ENEMY, i] != null)
			{
				AS_BattleCharacterClass obj = charObject[(int)AS_Side.ENEMY, i].GetComponent<AS_BattleCharacterClass>();
				if (obj)
				{
					if (obj.state != AS_CharacterState.DIE &&
						obj.NotDead() == true &&
						obj.IsNoActionState() == false) // fast mode
					{
						enemyAllTurnEnd = false;
						break;
					}
				}
			}
		}
		
		if (enemyAllTurnEnd)
		{
			battleState = AS_BattleState.BATTLE_WAIT_SWITCH_PLAYER_SIDE;
			stateTime = 0.0f;
		}
	}
	
	void BattleTurnChecking()
	{
		// Win is checked before loss, so a frame that meets both conditions counts as a win.
		if (CheckSectionWin())
		{
			return;
		}
		
		if (CheckSectionLose())
		{
			return;
		}
		
		if (curSide ==	AS_Side.PLAYER)
		{
			CheckPlayerTurn();
		}
		else
		{
			CheckEnemyTurn();
		}
	}
	
	void AutoPlayerAction()
	{
		charAITime += Time.deltaTime;
		
		if (charAITime > AS_Define.AI_TIME)
		{
			int target = -1;
			int startPos = UnityEngine.Random.Range(0, AS_BattleDefine.MAX_BATTLE_SLOT);
			
			if (charObject[(int)AS_Side.PLAYER, startPos] != null &&
				charObject[(int)AS_Side.PLAYER, startPos].GetComponent<AS_BattleCharacterClass>().CanInputAction()) 
			{
				target = startPos;
			}
			else
			{
				for (int i = startPos + 1; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
				{
					if (charObject[(int)AS_Side.PLAYER, i] != null &&
						charObject[(int)AS_Side.PLAYER, i].GetComponent<AS_BattleCharacterClass>().CanInputAction()) 
					{
						target = i;
					}
				}
				
				for (int i = startPos - 1; i >= 0; --i)
				{
					if (charObject[(int)AS_Side.PLAYER, i] != null &&
						charObject[(int)AS_Side.PLAYER, i].GetComponent<AS_BattleCharacterClass>().CanInputAction()) 
					{
						target = i;
					}
				}				
			}
			
			if (target > -1)
			{
				AS_BattleCharacterClass obj = charObject[(int)AS_Side.PLAYER, target].GetComponent<AS_BattleCharacterClass>();
				if (obj && obj.CanInputAction())
				{
					// The returned enemy is used only to check that a valid target exists; the
					// attack itself goes through the chosen slot's button.
					GameObject target1P = GetValidEnemyObject();
					if (target1P == null)
					{
						return;
					}
					int actionID = 1;
					
					AS_Log.Log("Enemy: " + target + " choose ActionID:" + actionID);
					
					// charButton is indexed by the same slot number as charObject.
					charButtonSelected = charButton[target].GetComponent<AS_BattleButtonClass>();
					charButtonSelected.NormalActtack();
					
					charAITime = 0.0f;
				}
			}
		}
	}
	
	void ShowRayCast()
	{   
        // While the left mouse button is down or held, draws the camera ray 100 units long as a
        // debug line in the editor.
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = charCamera.ScreenPointToRay(Input.mousePosition);
            Debug.DrawLine(ray.origin, ray.origin + ray.direction * 100.0f, Color.cyan);
        }
        else if (Input.GetMouseButton(0))
        {
            Ray ray = charCamera.ScreenPointToRay(Input.mousePosition);
            Debug.DrawLine(ray.origin, ray.origin + ray.direction * 100.0f, Color.cyan);
        }
	}
}
