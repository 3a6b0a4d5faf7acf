/*
 * Part of the battle controller that handles in-battle events and the end-of-quest exchange with
 * the server. It clears terrain effects, and it spawns or revives summoned enemies on a coroutine
 * that waits for bundle loading. It kills summoned units when their summoner is named, and records
 * egg, item, point and ticket drops while spawning their icons. Quest completion, failure and
 * continue each start a coroutine that sends a command and polls it every frame; on timeout or
 * parse error it routes through a reconnect dialog whose retry reuses the current sequence number.
 * The rest covers the revive dialog, auto mode, camera shake, HP bars, background music and debug
 * helpers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
    /// <summary>
    /// Removes every terrain state on both sides: the launcher lists and per-slot instances are
    /// dropped first, then each slot's effect object is stopped. A living character standing on a
    /// slot that had an effect object has its attributes finalized and its buff icons redrawn.
    /// Characters on slots without an effect object are not touched.
    /// </summary>
    void ClearAllTarrainState()
    {
        playerTerrainStateLauncherList.Clear ();
        enemyTerrainStateLauncherList.Clear ();
        for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++) {
            playerTerrainStateInstanceArray[slot] = null;
            enemyTerrainStateInstanceArray[slot] = null;
        }
        
        // Side 0 walks the player arrays and side 1 the enemy arrays; the same index is used as
        // the first dimension of charObject, so the two must stay in that order.
        for (int side=0; side<2; side++) {
            GameObject[] terrainStateObject = null;
            
            if (side == 0)
                terrainStateObject = playerTerrainStateObject;
            else
                terrainStateObject = enemyTerrainStateObject;
            
            for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++) {
                if (terrainStateObject[slot] != null) {
                    StopEffectObject(terrainStateObject[slot]);
                    // Nulling the slot after stopping keeps a second call from stopping the same
                    // object again.
                    terrainStateObject[slot] = null;
                    
                    if (charObject[side, slot] != null) {
                        AS_BattleCharacterClass battleChar = charObject[side, slot].GetComponent<AS_BattleCharacterClass>();
                        // Dead characters are skipped, so their attributes stay as they were when
                        // they died.
                        if (battleChar.NotDead()) {
                            battleChar.FinalizeAttribute();
                            // update buff icon
                            UpdateBuffIcon(battleChar);
                        }
                    }
                }
            }
        }
        // Forces a full managed collection after the effect references are dropped; this is
        // costly, so calling this method every frame would stall.
        System.GC.Collect ();
    }
    
    /// <summary>
    /// Spawning needs to wait on bundle loading across frames, so the work is handed to a coroutine
    /// and this call returns at once.
    /// </summary>
    public override void SpawnChar(AS_Side _side, int motherCharID, AS_EnemySpawn spawnChar)
    {
        StartCoroutine (CoSpawnChar (_side, motherCharID, spawnChar));
    }
    
    /// <summary>
    /// Spawns the configured enemy at each listed position, one position per frame. An empty slot
    /// loads the enemy's bundle and then builds a new character. An occupied slot is reused only
    /// when it holds a dead character with the same ID, which is revived in place. A failed
    /// enemy-table lookup ends the coroutine before any slot is touched.
    /// </summary>
    IEnumerator CoSpawnChar(AS_Side _side, int motherCharID, AS_EnemySpawn spawnChar)
    {
        var enemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(spawnChar.charID, spawnChar.charLevel);
        if(enemyDefine == null) {
            AS_Log.Error("CoSpawnChar: enemyDefine not found: charID:"+spawnChar.charID+", level:"+spawnChar.charLevel);
            yield break;
        }
        
        int iSide = (int)_side;
        
        AS_Log.Log("### CoSpawnChar");
        
        foreach (int pos in spawnChar.posList)
        {
            // Positions are 1-based, so a pos of 3 fills slot 2; a pos below 1 or above
            // MAX_BATTLE_SLOT would index outside charObject.
            int iSlot = pos - 1;		// pos starts at 1
            
            AS_Log.Log("### pos:"+pos+", slot:"+iSlot);
            
            if (charObject[iSide, iSlot] == null)
            {
                AS_Log.Log("### create");
                
                // The loader is shared, so it is reset before each request and polled once per
                // frame until Loaded is set; nothing in this loop times out.
                bundleLoader.Reset();
                bundleLoader.LoadAndResolvingAlias(spawnChar.enemyConfig.ID);
                do {
                    yield return null;
                } while (!bundleLoader.Loaded);
                
                // A failure while building one character is logged and the loop moves on, so the
                // remaining positions are still attempted.
                try
                {
                    GameObject gobj = NewEnemyCharacter(iSlot, spawnChar.enemyConfig, enemyDefine);
                    AS_Log.Log("after NewEnemyCharacter");
                    
                    InitAbility(iSide, iSlot);
                    
                    RecalculateAttribute(iSide, iSlot);
                    
                    AS_BattleCharacterClass battleChar = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
                    if (battleChar)
                    {
                        // The summoner's ID is stored so CheckMotherKillSpawn can find this unit
                        // later.
                        battleChar.motherCharID = motherCharID;
                        battleChar.EnterBattlefield();
                    }
                } catch (System.Exception e) {
                    AS_Log.Error("Exception: CoSpawnChar: Load Char fail. charID:"+spawnChar.enemyConfig.ID);
                    AS_Log.Error(e.ToString());
                }
            }
            else
            {
                AS_Log.Log("### check respwan");
                AS_BattleCharacterClass battleChar = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
                		
                // A living character, or a dead one of a different ID, leaves the slot unchanged
                // and nothing is spawned there.
                if (battleChar && battleChar.state == AS_CharacterState.DEAD && battleChar.charID == spawnChar.enemyConfig.ID)
                {
                    battleChar.Revive(true);
                    // The revived character is moved 18 units along its local x axis from where it
                    // died.
                    charObject[iSide, iSlot].transform.localPosition += new Vector3(18.0f, 0.0f, 0.0f);
                    battleChar.motherCharID = motherCharID;
                    battleChar.EnterBattlefield();
                }
            }
			
            // Yielding after each position spreads the spawns across frames.
            yield return null;
        }
    }
    
    /// <summary>
    /// Sets HP to zero for every living character on the given side whose motherCharID matches, so
    /// units summoned through CoSpawnChar by that summoner are removed with it. Empty slots and
    /// characters that are already dead are skipped.
    /// </summary>
    public override void CheckMotherKillSpawn(AS_Side _side, int motherCharID)
    {
        int iSide = (int)_side;
        
        for (int iSlot=0; iSlot<AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[iSide, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
                
                if(battleChar.motherCharID == motherCharID && battleChar.NotDead()) {
                    battleChar.SetHPPercentage(0.0f);
                }
            }
        }
    }
    
    /// <summary>
    /// Shakes each living character on the given side that reports a no-action state, using
    /// SHOW_ADD_EFFECT_TIME and a strength of 0.5.
    /// </summary>
    public void ShakeParalysisCharacter(AS_Side _side)
    {
        int iSide = (int)_side;
        
        for (int iSlot=0; iSlot<AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[iSide, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
                
                if (battleChar.NotDead() && battleChar.IsNoActionState())
                    battleChar.Shake (SHOW_ADD_EFFECT_TIME, 0.5f);
            }
        }
    }
    
    /// <summary>
    /// Records the egg in eggDropList for the battle result and spawns its icon at the given
    /// position. The icon index depends on rarity: rare 1 gives 10, rare 4 gives 13, and rare 5 or
    /// above keeps 14.
    /// </summary>
    public override void AddDropEgg(int eggID, int eggLevel, int eggSync, Vector3 pos, bool isOverkill)
    {
        AS_EggDrop drop = new AS_EggDrop();
        drop.eggID = eggID;
        drop.eggLevel = eggLevel;
        drop.eggSync = eggSync;
        eggDropList.Add (drop);
        
        // The character table lookup is needed only to choose the icon; the egg is already
        // recorded before it.
        AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(drop.eggID);
        int iconIndex = 14;
        
        if (charDefine.rare < 5) {
            iconIndex = 10 + (charDefine.rare-1);
        }
        
        if (isOverkill)
            SpawnOverkillDrop(iconIndex, 1, 1, pos);
        else
            SpawnDrop(iconIndex, 1, 1, pos);
    }
    
    /// <summary>
    /// An unknown item ID is ignored completely: nothing is recorded and no icon appears.
    /// </summary>
    public override void AddDropItem(int itemID, int itemCount, Vector3 pos, bool isOverkill)
    {
        AS_ItemDefine iteDefine = AS_ItemDataDefine.GetInstance ().Find(itemID);
        
        if (iteDefine != null)
        {
            AS_ItemData drop = new AS_ItemData ();
            drop.itemID = itemID;
            drop.count = itemCount;
            itemDropList.Add(drop);
            
            // A second instance is built for the global new-item list so the two lists never share
            // one object and a change to one entry does not show in the other.
            drop = new AS_ItemData ();
            drop.itemID = itemID;
            drop.count = itemCount;
            AS_GlobalData.Instance.newItemList.Add(drop);
            
            int iconIndex = 8;
            if (isOverkill)
                SpawnOverkillDrop(iconIndex, itemID, itemCount, pos);
            else
                SpawnDrop(iconIndex, itemID, itemCount, pos);
        }
    }
    
    public override void AddDropPoint(int point, Vector3 pos, bool isOverkill)
    {
        // Points add up into PointEventOverKill on every call, whether or not the drop is an
        // overkill.
        AS_GlobalData.Instance.PointEventOverKill += point;
        
        int iconIndex = 15;
        
        if (isOverkill)
            SpawnOverkillDrop(iconIndex, point, 1, pos);
        else
            SpawnDrop(iconIndex, point, 1, pos);
    }
    
    /// <summary>
    /// Only spawns the ticket icon, with the ticket ID passed in the slot other drops use for an
    /// item ID or point value; nothing is recorded here.
    /// </summary>
    public override void AddDropExGachaTicket(int exGachaTicketID, Vector3 pos, bool isOverkill)
    {
        int iconIndex = 16;
        
        if (isOverkill)
            SpawnOverkillDrop(iconIndex, exGachaTicketID, 1, pos);
        else
            SpawnDrop(iconIndex, exGachaTicketID, 1, pos);
    }
    
    /// <summary>
    /// The collected IDs are sent with the complete-quest command in SendClientCompleteQuest.
    /// </summary>
    public override void AddOverkillSuccess(int overkillID)
    {
        overkillSuccessList.Add (overkillID);
    }
    
    /// <summary>
    /// Sent alongside the overkill list in the complete-quest command.
    /// </summary>
    public override void AddDeadDropSuccess(int deadDropID)
    {
        deadDropSuccessList.Add (deadDropID);
    }
    
    /// <summary>
    /// A new sequence number is taken only for a first attempt; the Redo variants call the same
    /// coroutine without renewing it, so retries go out under the same number.
    /// </summary>
    public void ClientCompleteQuest()
    {
        AS_Client.NewSeqNo();
        
        StartCoroutine (SendClientCompleteQuest());
    }
    
    public void RedoClientCompleteQuest()
    {
        StartCoroutine(SendClientCompleteQuest());
    }
    
    /// <summary>
    /// Same pairing as completion: a fresh sequence number here, none in RedoClientQuestFail.
    /// </summary>
    public void ClientQuestFail()
    {
        AS_Client.NewSeqNo();
        
        StartCoroutine (SendClientQuestFail());
    }
    
    public void RedoClientQuestFail()
    {
        StartCoroutine(SendClientQuestFail());
    }
    
    // for ClientCompleteQuest
    public void CancelReconnectBackHome()
    {
        // Offers either going home or returning to the reconnect prompt for the complete-quest
        // request.
        ShowConfirm(string.Empty,
                    ST.sys(920),
                    ST.sys(921),
                    DoBackHome,
                    ShowReconnectCompleteQuest);
    }
    
    /// <summary>
    /// Shows the connecting message, with RedoClientCompleteQuest as the retry action and
    /// CancelReconnectBackHome as the cancel action.
    /// </summary>
    public void ShowReconnectCompleteQuest()
    {
        AS_ConnectingMsgClass.Show(new Vector3(0.0f, 0.0f, -590.0f));
        AS_ConnectingMsgClass.ReConnecting(RedoClientCompleteQuest, CancelReconnectBackHome);
    }
    
    /// <summary>
    /// Unlike the complete-quest prompt, no cancel action is passed here, so the only offered path
    /// is retrying the continue request.
    /// </summary>
    public void ShowReconnectContinue()
    {
        AS_ConnectingMsgClass.Show(new Vector3(0.0f, 0.0f, -590.0f));
        AS_ConnectingMsgClass.ReConnecting(RedoClientContinueQuest);
    }
    
    public void ShowReconnectQuestFail()
    {
        AS_ConnectingMsgClass.Show(new Vector3(0.0f, 0.0f, -590.0f));
        AS_ConnectingMsgClass.ReConnecting(RedoClientQuestFail);
    }
    
    /// <summary>
    /// Shows the connecting message before sending; the send coroutine hides it once a reply
    /// arrives.
    /// </summary>
    public void ClientContinueQuest()
    {
        AS_ConnectingMsgClass.Show(new Vector3(0.0f, 0.0f, -590.0f));
        
        AS_Client.NewSeqNo();
        
        StartCoroutine(SendClientContinueQuest());
    }
    
    public void RedoClientContinueQuest()
    {
        StartCoroutine(SendClientContinueQuest());
    }
    
    /// <summary>
    /// Offers going home or reopening the revive dialog.
    /// </summary>
    public void ShowAbortContinue()
    {
        ShowConfirm(string.Empty,
                    ST.sys(920),
                    ST.sys(921),
                    DoBackHome,
                    ShowRevive);
    }
    
    /// <summary>
    /// Sends the quest-complete report and waits for the reply. Reward fields in AS_GlobalData are
    /// zeroed first, so a failed or retried request never shows leftover rewards from an earlier
    /// quest. On success the reply's rewards and new characters are copied in, the quest is marked
    /// cleared, and the result scene is loaded. Any failure leads back to the reconnect prompt.
    /// </summary>
    IEnumerator SendClientCompleteQuest()
    {
        if(AS_QuestPrediction.Instance.ID == 1000) {    // tutorial 18
            AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase18");
        }
        
        AS_ClientCompleteQuest command = new AS_ClientCompleteQuest();
        
        int questID = AS_QuestPrediction.Instance.ID;
        int timestamp = AS_QuestPrediction.Instance.timestamp;
        int success = 1;
        int totalContinue = AS_GlobalData.Instance.continueCount;
        int assistPlayerUID = 0;
        if (AS_GlobalData.Instance.curAssist != null) {
            assistPlayerUID = AS_GlobalData.Instance.curAssist.data.UID;
        }
        
        int ownerUID = AS_QuestPrediction.Instance.ownerUID;
        int raidUID = AS_QuestPrediction.Instance.raidUID;
        
        AS_GlobalData.Instance.firstRewardMagicStone = 0;
        AS_GlobalData.Instance.firstRewardExGachaTicketID = 0;
        AS_GlobalData.Instance.firstRewardExGachaTicketCount = 0;
        AS_GlobalData.Instance.firstRewardCharID = 0;
        AS_GlobalData.Instance.rewardItemID = 0;
        AS_GlobalData.Instance.rewardItemCount = 0;
        AS_GlobalData.Instance.rewardExGachaTicketID = 0;
        AS_GlobalData.Instance.rewardExGachaTicketCount = 0;
        AS_GlobalData.Instance.rewardCharID = 0;
        // The player's experience and rank are saved before the request so they can be compared
        // with the updated values later.
        AS_GlobalData.Instance.lastPlayerExp = AS_GlobalData.Instance.playerData.playerExp;
        AS_GlobalData.Instance.lastPlayerRank = AS_GlobalData.Instance.playerData.playerRank;
        AS_GlobalData.Instance.addMoney = 0;
        AS_GlobalData.Instance.addSoul = 0;
        AS_GlobalData.Instance.addPlayerExp = 0;
        AS_GlobalData.Instance.newCharList.Clear();
        AS_GlobalData.Instance.PointEventGet = 0;
        AS_GlobalData.Instance.PointEventOverKill = 0;
        AS_GlobalData.Instance.questExGachaTicketID = 0;
        AS_GlobalData.Instance.questExGachaTicketAdded = 0;
        
        int mode = 0;
        
        // A battle that ended on timeout is still sent as this complete-quest request, with
        // isTimeout passed alongside.
        command.Execute(questID, timestamp, success, totalContinue, assistPlayerUID, battleReward[AS_RewardType.MONEY], battleReward[AS_RewardType.SOUL], itemUsed, overkillSuccessList, deadDropSuccessList, ownerUID, raidUID, mode, AS_GlobalData.Instance.timePass, isTimeout);
        
        // wait reply
        do
        {
            // Polls once per frame; IsTimeout is checked before CheckReply, so a timeout wins over
            // a reply that arrives in the same frame.
            yield return null;
            
            if (command.IsTimeout ())
            {
                ShowReconnectCompleteQuest();
                yield break;
            }
        } while (!command.CheckReply());
        
        AS_ConnectingMsgClass.hide ();
        
        if (command.ParseError ())
        {
            AS_Log.Error("Parse Reply Fail");
            ShowReconnectCompleteQuest();
            yield break;
        }
        
        if (command.result)
        {
            AS_Log.Log("AS_ClientCompleteQuest Success");
            
            // The saved battle snapshot is deleted only after the server has accepted the result.
            DeleteSnapshot ();
            
            // A timeout still passes through here but is recorded as a loss.
            AS_GlobalData.Instance.isBattleWin = !isTimeout;
            
            AS_GlobalData.Instance.firstRewardMagicStone = command.firstRewardMagicStone;
            AS_GlobalData.Instance.firstRewardExGachaTicketID = command.firstRewardExGachaTicketID;
            AS_GlobalData.Instance.firstRewardExGachaTicketCount = command.firstRewardExGachaTicketCount;
            AS_GlobalData.Instance.firstRewardCharID = command.firstRewardCharID;
            AS_GlobalData.Instance.rewardItemID = command.rewardItemID;
            AS_GlobalData.Instance.rewardItemCount = command.rewardItemCount;
            AS_GlobalData.Instance.rewardExGachaTicketID = command.rewardExGachaTicketID;
            AS_GlobalData.Instance.rewardExGachaTicketCount = command.rewardExGachaTicketCount;
            AS_GlobalData.Instance.rewardCharID = command.rewardCharID;
            AS_GlobalData.Instance.addMoney = command.addMoney;
            AS_GlobalData.Instance.addSoul = command.addSoul;
            AS_GlobalData.Instance.addPlayerExp = command.addExp;
            AS_GlobalData.Instance.charAddHeartList = command.charAddHeartList;
            // A reply without the heart map is replaced by an empty dictionary, so later readers
            // can use it without a null check.
            if (AS_GlobalData.Instance.charAddHeartList == null)
                AS_GlobalData.Instance.charAddHeartList = new Dictionary<int, int> ();
            
            if (command.charList != null) {
                foreach (AS_CharData char_data in command.charList) {
                    AS_EggDrop Temp = new AS_EggDrop();
                    Temp.eggID = char_data.ID;
                    Temp.eggLevel = char_data.level;
                    // New characters from the reply are stored as egg drops with sync 0 and their
                    // server UID.
                    Temp.eggSync = 0;
                    Temp.UID = char_data.UID;
                    AS_GlobalData.Instance.newCharList.Add (Temp);
                }
            }

 
            
            AS_GlobalData.Instance.AddClearQuest (AS_QuestPrediction.Instance.ID);
            
            // Scene cleanup is guarded so a failure there is only logged and the result scene
            // still loads.
            try {
                ClearScene ();
            }
            catch (System.Exception e)
            {
                Debug.LogError("Exception:" + e.ToString());
            }
            
            Application.LoadLevel("AS_BattleResultScene");
        }
        else
        {
            AS_Log.Error("AS_ClientCompleteQuest Fail");
            
            // A rejected report shows the server's message with ShowReconnectCompleteQuest passed
            // as a callback, so the user can retry from there.
            AS_MessageDialogClass.Show(command.promptMsg, new Vector3(0.0f, 0.0f, -100.0f), null, ShowReconnectCompleteQuest, false);
        }
    }
    
    /// <summary>
    /// Reports a lost quest, following the same send, poll and reconnect pattern as
    /// SendClientCompleteQuest. It clears the same reward fields but reads nothing back from the
    /// reply, and on success it always records a loss before loading the result scene.
    /// </summary>
    IEnumerator SendClientQuestFail()
    {
        AS_ClientQuestFail command = new AS_ClientQuestFail();
        
        int questID = AS_QuestPrediction.Instance.ID;
        int timestamp = AS_QuestPrediction.Instance.timestamp;
        int ownerUID = AS_QuestPrediction.Instance.ownerUID;
        int raidUID = AS_QuestPrediction.Instance.raidUID;
        
        // 清空 reward 资料
        AS_GlobalData.Instance.firstRewardMagicStone = 0;
        AS_GlobalData.Instance.firstRewardExGachaTicketID = 0;
        AS_GlobalData.Instance.firstRewardExGachaTicketCount = 0;
        AS_GlobalData.Instance.firstRewardCharID = 0;
        AS_GlobalData.Instance.rewardItemID = 0;
        AS_GlobalData.Instance.rewardItemCount = 0;
        AS_GlobalData.Instance.rewardExGachaTicketID = 0;
        AS_GlobalData.Instance.rewardExGachaTicketCount = 0;
        AS_GlobalData.Instance.rewardCharID = 0;
        AS_GlobalData.Instance.lastPlayerExp = AS_GlobalData.Instance.playerData.playerExp;
        AS_GlobalData.Instance.lastPlayerRank = AS_GlobalData.Instance.playerData.playerRank;
        AS_GlobalData.Instance.addMoney = 0;
        AS_GlobalData.Instance.addSoul = 0;
        AS_GlobalData.Instance.addPlayerExp = 0;
        AS_GlobalData.Instance.newCharList.Clear();
        AS_GlobalData.Instance.PointEventGet = 0;
        AS_GlobalData.Instance.PointEventOverKill = 0;
        AS_GlobalData.Instance.questExGachaTicketID = 0;
        AS_GlobalData.Instance.questExGachaTicketAdded = 0;
        
        int mode = 0;
        
        command.Execute(questID, timestamp, ownerUID, raidUID, mode, AS_GlobalData.Instance.timePass, isTimeout);
        
        // wait reply
        do
        {
            yield return null;
            
            if (command.IsTimeout ())
            {
                ShowReconnectQuestFail();
                yield break;
            }
        } while (!command.CheckReply());
        
        AS_ConnectingMsgClass.hide ();
        
        if (command.ParseError ())
        {
            AS_Log.Error("Parse Reply Fail");
            ShowReconnectQuestFail();
            yield break;
        }
        
        if (command.result)
        {
            AS_Log.Log("AS_ClientQuestFail Success");
            
            DeleteSnapshot ();
            
            AS_GlobalData.Instance.isBattleWin = false;
            
            // Unlike the completion path, ClearScene is not wrapped here, so an exception in it
            // stops the scene load.
            ClearScene ();
            Application.LoadLevel("AS_BattleResultScene");
        }
        else
        {
            AS_Log.Error("AS_ClientCompleteQuest Fail");
            
            AS_MessageDialogClass.Show(command.promptMsg, new Vector3(0.0f, 0.0f, -100.0f), null, ShowReconnectQuestFail, false);
        }
    }
    
    /// <summary>
    /// Asks the server to continue the quest, either with a ticket or with magic stones as set by
    /// UseItemRevive. A success resumes the battle through ContinueBattle. A timeout, parse error
    /// or rejected request all reopen the continue reconnect prompt, which retries without a new
    /// sequence number.
    /// </summary>
    IEnumerator SendClientContinueQuest()
    {
        // report statistics
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "continue");
        // The extra statistics event is sent only when magic stones are spent, that is when
        // UseItemRevive is false.
        if (!UseItemRevive) {
            AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "cubeuse");
        }
        
        AS_ClientContinueQuest command = new AS_ClientContinueQuest();
        
        int questID = AS_QuestPrediction.Instance.ID;
        int timestamp = AS_QuestPrediction.Instance.timestamp;
        
        command.Execute(questID, timestamp, UseItemRevive);
        
        // wait reply
        do
        {
            yield return null;
            
            if (command.IsTimeout ())
            {
                ShowReconnectContinue();
                yield break;
            }
        } while (!command.CheckReply());
        
        AS_ConnectingMsgClass.hide ();
        
        if (command.ParseError ())
        {
            AS_Log.Error("Parse Reply Fail");
            ShowReconnectContinue();
            yield break;
        }
        
        if (command.result)
        {
            AS_Log.Log("AS_ClientContinueQuest Success");
            
            ContinueBattle();
        }
        else
        {
            AS_Log.Error("AS_ClientContinueQuest Fail");
            
            ShowReconnectContinue();
        }
    }
    
    /// <summary>
    /// Toggles auto battle, except while the item panel is open or a character button is selected,
    /// where the call does nothing.
    /// </summary>
    public override void EnableAuto()
    {
        if (isItemPanelOpened)
            return;
        
        if (charButtonSelected != null)
            return;
        
        isAuto = !isAuto;
        
        if (isAuto) {
            // Resetting the AI timer when auto turns on starts its countdown from zero.
            charAITime = 0.0f;
            iconAuto.SetSprite ("AUTO button2");
        } else {
            iconAuto.SetSprite ("AUTO button1");
        }
    }
    
    /// <summary>
    /// The shake ID scales the duration by 0.1, so an ID of 3 shakes all three cameras for 0.3; an
    /// ID of 0 gives a zero duration.
    /// </summary>
    public override void ShakeCamera(int shakeID)
    {
        float duration = shakeID * 0.1f;
        
        charCameraObj.GetComponent<AS_3DCameraClass>().Shake (duration);
        bgCameraObj.GetComponent<AS_3DCameraClass>().Shake (duration);
        bgCameraFrontObj.GetComponent<AS_3DCameraClass>().Shake (duration);
    }
    
    /// <summary>
    /// Opens the revive dialog with its localized texts and shows how many continue tickets and
    /// magic stones the player holds.
    /// </summary>
    void ShowRevive()
    {
        ReviveDialog.SetActive (true);
        ReviveDialog.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys(190);
        // Both body texts are wrapped with LimitMultiLine at a limit of 20.
        ReviveDialog.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(191), 20);
        ReviveDialog.transform.Find("Text3").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(192), 20);
        
        ReviveFadeInOut.ScaleEffect(SHOW_ADD_EFFECT_TIME, false);
        
        // Counts up to 99 are shown as they are and anything from 100 upward as "99+", so 42 shows
        // as "(42)" and 150 as "(99+)".
        textReviveItem.text = "(" + ((AS_GlobalData.Instance.systemItem.continueTicket<100) ? AS_GlobalData.Instance.systemItem.continueTicket.ToString () : "99+") + ")";
        textMagicStone.text = "(" + ((AS_GlobalData.Instance.playerData.totalMagicStone<100) ? AS_GlobalData.Instance.playerData.totalMagicStone.ToString () : "99+") + ")";
    }
    
    // ### for UI ###
    public void CancelReviveButtonClick()
    {
        ReviveDialog.SetActive (false);
        
        ShowAbortContinue();
    }
    
    /// <summary>
    /// With no continue tickets a system message is shown and the dialog stays open; otherwise the
    /// flag chooses ticket payment for the continue request.
    /// </summary>
    public void UseReviveItemButtonClick()
    {
        if (AS_GlobalData.Instance.systemItem.continueTicket <= 0)
        {
            AS_MessageClass.ShowSys (919);
            return;
        }
        
        UseItemRevive = true;
        
        ReviveDialog.SetActive (false);
        
        ClientContinueQuest ();
    }
    
    /// <summary>
    /// With no magic stones the player gets a system message and the dialog stays open; otherwise
    /// the continue request pays with magic stones.
    /// </summary>
    public void UseMagicStoneButtonClick()
    {
        if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
        {
            AS_MessageClass.ShowSys (602);
            return;
        }
        
        UseItemRevive = false;
        
        ReviveDialog.SetActive (false);
        
        ClientContinueQuest ();
    }
    
    /// <summary>
    /// Opens the shop from the revive dialog, with ShowRevive passed so the dialog can be reopened
    /// afterwards. Under Japanese localization the stored AgeConfirm value can block it first.
    /// </summary>
    public void BuyMagicStoneButtonClick()
    {
        AS_Localization lang = AS_ProjectSetting.Instance.localization;
        if (lang == AS_Localization.JAPAN) {
            // A value of 0 opens the age choice; 1 and 2 block the shop once TotalExpense passes
            // 5000 or 30000. -1 and any other value go on to the shop.
            switch(AS_GlobalData.Instance.AgeConfirm) {
            case -1: break;
            case 0:
                AS_AgeConfirmClass.CreateUI();
                AS_AgeConfirmClass.instance.ShowChooseAge();
                return;
            case 1:
                if(AS_GlobalData.Instance.TotalExpense > 5000.0f) {
                    AS_AgeConfirmClass.CreateUI();
                    AS_AgeConfirmClass.instance.ShowLimit();
                    return;
                }
                break;
            case 2:
                if(AS_GlobalData.Instance.TotalExpense > 30000.0f) {
                    AS_AgeConfirmClass.CreateUI();
                    AS_AgeConfirmClass.instance.ShowLimit();
                    return;
                }
                break;
            }            
        }
        
        // goto market
        AS_ShopGoogleClass.ShowOnBattle(ShowRevive);
        // The revive dialog is hidden after the shop is opened.
        ReviveDialog.SetActive (false);
    }
    
    public override void DebugSetSPFull()
    {
        // 511 sets the low nine bits, so slots 0 through 8 are selected.
        DebugSetSPFull(511);
    }
    
    /// <summary>
    /// Fills SP for the player slots selected in the bit mask, with bit n standing for slot n. For
    /// example, a mask of 5 (binary 101) picks slots 0 and 2. A selected slot is skipped when it is
    /// empty, when either component is missing, or when CanAddSP returns false.
    /// </summary>
    public override void DebugSetSPFull(int targetMap)
    {
        for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
        {
            bool doProc = (targetMap & 0x01) > 0;
            // The mask is shifted each pass, so the lowest bit always belongs to the current slot.
            targetMap = targetMap >> 1;
            
            if (charObject[(int)AS_Side.PLAYER, slot] != null && doProc)
            {
                AS_BattleCharacterClass battleChar = charObject[(int)AS_Side.PLAYER, slot].GetComponent<AS_BattleCharacterClass>();
                AS_BattleButtonClass battleButton = charButton[slot].GetComponent<AS_BattleButtonClass>();
                
                if (battleButton && battleChar && battleChar.CanAddSP())
                {
                    battleChar.FillSP ();
                    battleButton.showSPFull = true;
                    battleChar.SpawnParticleEffect (SP_FULL_EFFECT, new Vector3 (0.0f, 0.0f, 0.0f));
                }
            }
        }
    }
    
    public override void DebugSetPlayerDying()
    {
        DebugSetPlayerDying(511);
    }
    
    public override void DebugSetPlayerDying(int targetMap)
    {
        for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
        {
        }
        
        RefershBattleButton ();
    }
    
    public override void DebugSetPlayerHPPercentage(float percentage, int targetMap)
    {
        for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
        {
        }
        
        RefershBattleButton ();
    }
    
    public override void DebugSetPlayerCharge()
    {
        DebugSetPlayerCharge(511);
    }
    
    public override void DebugSetPlayerCharge(int targetMap)
    {
        for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
        {
        }
    }
    
    public override void DebugSetEnemyDying()
    {
        DebugSetEnemyDying(511);
    }
    
    public override void DebugSetEnemyDying(int targetMap)
    {
        for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
        {
        }
    }
    
    public override void DebugSetEnemyHPPercentage(float percentage)
    {
        DebugSetEnemyHPPercentage(percentage, 511);
    }
    
    public override void DebugSetEnemyHPPercentage(float percentage, int targetMap)
    {
        for (int slot=0; slot<AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
        {
        }
    }
    
    /// <summary>
    /// Empties the effect and particle pools for the player, enemy and body groups and the player
    /// and enemy prefab maps, then drops the audio clips held here and by the voice and sound
    /// players.
    /// </summary>
    public override void EditorClearEffect()
    {
        ClearEffectPool(effectPool);
        ClearParticlePool(particlePool);
        ClearEffectPool(enemyEffectPool);
        ClearParticlePool(enemyParticlePool);
        ClearEffectPool(bodyEffectPool);
        ClearParticlePool(bodyParticlePool);
        
        ClearEffectPrefab(effectPrefabMap);
        ClearParticlePrefab(particlePrefabMap);
        ClearEffectPrefab(enemyEffectPrefabMap);
        ClearParticlePrefab(enemyParticlePrefabMap);
        
        ClearAudioClip();
        
        VoicePlayer.GetComponent<AS_VoicePlayer>().ClearAudioClip();
        SoundPlayer.GetComponent<AS_SoundPlayer>().ClearAudioClip();
    }
    
    public Vector3 GetCoinDummyPos()
    {
        return coinDummyPos.transform.position;
    }
    
    /// <summary>
    /// Returns -1 when no target is selected, the value ClearTargetSelected writes.
    /// </summary>
    public override int GetTargetSelected ()
    {
        return targetSelected;
    }
    
    /// <summary>
    /// Besides clearing the index, the target mark is hidden and the element arrows on the buttons
    /// are refreshed for the new state.
    /// </summary>
    public override void ClearTargetSelected ()
    {
        targetSelected = -1;
        targetMark.GetComponent<AS_TargetMark>().Hide();
        
        UpdateButtonElementArrow();
    }
    
    // UI SETTINGS
    private void SetHPBarDirectly(float hpBarScale, float barrierScale)
    {
        targetHPUpdateTime = 0.5f;
        targetHPLastRatio = hpBarScale;
        targetHPNextRatio = hpBarScale;
        hpBarColor.transform.localScale = new Vector3(hpBarScale, 1.0f, 1.0f);
        
        targetHPLastRatio_2 = hpBarScale;
        targetHPNextRatio_2 = hpBarScale;
        hpBarColor2.transform.localScale = new Vector3(hpBarScale, 1.0f, 1.0f);
        
        targetBarrierRatio = barrierScale;
        hpBarBarrier.transform.localScale = new Vector3(targetBarrierRatio, 1.0f, 1.0f);
    }
    
    /// <summary>
    /// Converts a character's HP and barrier into bar scales. Without a barrier the HP bar is HP
    /// over MaxHP. With a barrier both are divided by HP plus barrier, raised to at least MaxHP.
    /// For example, HP 600, barrier 200 and MaxHP 1000 give 0.6 and 0.2, while HP 900 and barrier
    /// 300 give 1200 as the divisor and 0.75 and 0.25.
    /// </summary>
    private void SetHPBarDirectly(AS_BattleCharacterClass battleChar)
    {
        float hpBarScale = (float)battleChar.HP / (float)battleChar.MaxHP;
        float barrierScale = 0.0f;
        if (battleChar.barrier > 0)
        {
            int barrierMassHP = battleChar.HP + battleChar.barrier;
            // Raising the divisor to MaxHP keeps a small barrier from making a damaged HP bar look
            // full.
            if (barrierMassHP < battleChar.MaxHP)
                barrierMassHP = battleChar.MaxHP;
            if (barrierMassHP > 0)
            {
                hpBarScale = (float)battleChar.HP / (float)barrierMassHP;
                barrierScale = (float)battleChar.barrier / (float)barrierMassHP;
            }
        }
        SetHPBarDirectly(hpBarScale, barrierScale);
    }
    
    /// <summary>
    /// Jumps the overkill bar to the given scale with its last and next ratios equal, and resets
    /// its update timer to HP_WAIT_TOTAL_TIME_2.
    /// </summary>
    private void SetOverkillBarDirectly(float hpBarScale)
    {
        targetOverkillUpdateTime = HP_WAIT_TOTAL_TIME_2;
        targetOverkillLastRatio = hpBarScale;
        targetOverkillNextRatio = hpBarScale;
        overkillBar.transform.localScale = new Vector3(hpBarScale, 1.0f, 1.0f);
    }
    
    /// <summary>
    /// A quest's own BGM name wins; otherwise the background ID is mapped through bgid2Bgm, and
    /// "WindElement" is used when there is no mapping. The chosen name is loaded from the "BGM/"
    /// resource folder.
    /// </summary>
    public override void EditorRestartBGM()
    {
        // BGM
        string bgm;
        if (AS_QuestPrediction.Instance.BGM != string.Empty)
            bgm = AS_QuestPrediction.Instance.BGM;
        else
        {
            if (!bgid2Bgm.TryGetValue(AS_QuestPrediction.Instance.BGID, out bgm))
                bgm = "WindElement";
        }
        
        PlayBGM("BGM/"+bgm);
    }
    
    /// <summary>
    /// Replays the last requested track, doing nothing if no track has been played yet.
    /// </summary>
    private void ResumeBGM()
    {
        if (curBGMName != string.Empty)
            PlayBGM(curBGMName);
    }
    
    /// <summary>
    /// The previous clip is unloaded before loading the new one, so only one track stays in memory.
    /// If the clip is not in Resources, the file name without folder or extension is loaded from an
    /// asset bundle instead, so "BGM/WindElement" becomes "WindElement".
    /// </summary>
    private void PlayBGM(string name)
    {
        if (bgmClip != null)
            Resources.UnloadAsset(bgmClip);
        
        // curBGMName keeps the full resource path even when the bundle fallback is used, so
        // ResumeBGM tries Resources first again.
        curBGMName = name;
        bgmClip = Resources.Load(curBGMName) as AudioClip;
        if (bgmClip != null)
        {
            gameObject.GetComponent<AudioSource>().volume = AS_GlobalData.Instance.bgmVolume;
            gameObject.GetComponent<AudioSource>().clip = bgmClip;
            gameObject.GetComponent<AudioSource>().loop = true ;
            gameObject.GetComponent<AudioSource>().Play();
        }
        else {
            StartCoroutine(PlayBGMAsset(Path.GetFileNameWithoutExtension(curBGMName)));
        }
    }
    
    /// <summary>
    /// Waits each frame until the bundle loader finishes, plays its clip on loop at the stored
    /// volume, then resets the loader for the next request.
    /// </summary>
    IEnumerator PlayBGMAsset(string name)
    {
        AS_AssetsBundleBattleBGMClass loader = GetComponent<AS_AssetsBundleBattleBGMClass>();
        loader.Reset();
        loader.Load(name);
        do {
            yield return null;
        } while(!loader.Loaded);
        
        bgmClip = loader.bgmClip;
        GetComponent<AudioSource>().volume = AS_GlobalData.Instance.bgmVolume;
        GetComponent<AudioSource>().clip = bgmClip;
        GetComponent<AudioSource>().loop = true ;
        GetComponent<AudioSource>().Play();
        
        loader.Reset();
    }
    
    ///////////////// DEBUG
    public override void DebugLog()
    {
        AS_Log.Log ("======================================================");
        
        AS_Log.Log ("### effectPool size: " + effectPool.Count);
        AS_Log.Log ("### particlePool size: " + particlePool.Count);
        AS_Log.Log ("### enemy effectPool size: " + enemyEffectPool.Count);
        AS_Log.Log ("### enemy ParticlePool size: " + enemyParticlePool.Count);
        AS_Log.Log ("### body effectPool size: " + bodyEffectPool.Count);
        AS_Log.Log ("### body ParticlePool size: " + bodyParticlePool.Count);
        AS_Log.Log ("### hitNumPool size: " + hitNumPool.Count);
        AS_Log.Log ("### hitTextPool size: " + hitTextPool.Count);
        AS_Log.Log ("### dropPool size: " + dropPool.Count);
        AS_Log.Log ("### overkillDropPool size: " + overkillDropPool.Count);
        
        AS_Log.Log ("-------------------------------------------------------------------------------------------------");
        
        AS_Log.Log ("### effectPrefabMap size: " + effectPrefabMap.Count);
        AS_Log.Log ("### particlePrefabMap size: " + particlePrefabMap.Count);
        AS_Log.Log ("### enemyEffectPrefabMap size: " + enemyEffectPrefabMap.Count);
        AS_Log.Log ("### enemyParticlePrefabMap size: " + enemyParticlePrefabMap.Count);
    }
    
    /// <summary>
    /// The dying color factor is exposed read-only to other classes; the SP, barrier and
    /// element-time getters below work the same way.
    /// </summary>
    public float GetDyingColorFactor()
    {
        return dyingColorFactor;
    }
    
    public float GetSPColorFactor()
    {
        return spColorFactor;
    }
    
    public float GetBarrierColorFactor()
    {
        return barrierColorFactor;
    }
    
    public float GetElementEffectTime()
    {
        return buttonElementEffectTime;
    }
}
