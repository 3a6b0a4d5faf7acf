/*
 * Handles the player side of the battle UI and global skills: selecting an enemy target with a
 * mouse raycast, building character and item buttons, loading ability lists, setting up leader,
 * assist, terrain and title skills, and applying those skills and per-slot terrain states as
 * modifiers. State is shared through the charObject[side, slot] grid (index 0 holds the characters
 * that get buttons, index 1 the clickable targets), the per-slot charButton and itemButton arrays,
 * the two-entry leaderSkillInstanceArray and terrainSkillInstanceList. NewPlayerButton places each
 * button 10000 units off to the side, and ShowAllPlayerButton later moves it onto its base.
 * OnCharDisable and OnCharEnable drop or rebuild leader skill instances, then recalculate both
 * sides and refresh the buttons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
    /// <summary>
    /// Turns a left click into target selection on side 1. No click is handled while a character
    /// button is moving, in info mode, or while the battle UI is disabled. Clicking the enemy that
    /// is already selected clears the target. Clicking a different living enemy selects it instead.
    /// </summary>
    private void CheckPickEnemy()
    {
        if (charButtonMoving)
        {
            return;
        }

        if (isInfoMode)
        {
            return;
        }
        if(!enableBattleUI)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            int targetSelectedBefore = targetSelected;
            // The ray starts at the mouse position through charCamera and only hits colliders on
            // BATTLE_SPRITE_LAYER. RaycastAll returns every hit along the ray, not just the
            // nearest.
            Ray ray = charCamera.ScreenPointToRay(Input.mousePosition);
            int layerMask = 1 << AS_Define.BATTLE_SPRITE_LAYER;
            RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, layerMask);

            if (hits.Length > 0)
            {
                // Slots are scanned column by column with slot = iy * 3 + jx, so jx = 1, iy = 2
                // gives slot 7. The first slot in this order whose collider is among the hits
                // wins, whatever the hit distance.
                for (int jx = 0; jx < 3; jx++)
                {
                    for (int iy = 0; iy < 3; iy++)
                    {
                        int iSlot = iy * 3 + jx;

                        for (int ih = 0; ih < hits.Length; ih++)
                        {
                            RaycastHit tempHit = hits[ih];

                            // Empty slots and dead enemies are skipped, so clicking a dead
                            // character's collider changes nothing.
                            if (charObject[1, iSlot] != null
                                && charObject[1, iSlot].GetComponent<AS_BattleCharacterClass>().NotDead()
                                && tempHit.collider == charObject[1, iSlot].GetComponent<Collider>()
                                )
                            {
                                AS_BattleCharacterClass targetBattleChar = charObject[1, iSlot].GetComponent<AS_BattleCharacterClass>();
                                // The comparison uses the value captured before the click, which
                                // makes a second click on the same enemy a toggle.
                                if (targetSelectedBefore == iSlot)
                                {
                                    // Deselecting also clears the target HP bar and sets it to
                                    // zero.
                                    ClearTargetSelected();
                                    UpdateHPBarTarget(null);
                                    SetHPBarDirectly(0, 0);
                                }
                                else
                                {
                                    // The target mark is drawn at the enemy's position plus
                                    // targetMarkOffset. The element arrows on the player buttons
                                    // are then recomputed against the new target.
                                    targetSelected = iSlot;
                                    targetMark.GetComponent<AS_TargetMark>().Show(charObject[1, targetSelected].transform.position + targetMarkOffset);
                                    UpdateHPBarTarget(targetBattleChar);
                                    SetHPBarDirectly(targetBattleChar);
                                    UpdateButtonElementArrow();
                                }
                                // Returning after the first match means at most one slot is acted
                                // on per click.
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that rebuilds the player character buttons. playerButtonOk stays false until every
    /// button and cut-in has finished loading, so other code can poll it. Existing buttons are
    /// destroyed first, then each occupied player slot is handled in turn. Each button waits frame
    /// by frame until its face has loaded, then its cut-in object is created and loaded before the
    /// next slot starts.
    /// </summary>
    public IEnumerator InitPlayerButton()
    {
        playerButtonOk = false;

        // Waits one frame before touching the old buttons.
        yield return null;

        //clear
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null)
            {
                GameObject.Destroy(charButton[iSlot]);
                charButton[iSlot] = null;
            }
        }

        //create
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[0, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
                // Both leader and assist characters get the leader icon.
                AS_BattleButtonClass button = this.NewPlayerButton(iSlot, battleChar.charID, battleChar.isLeader || battleChar.isAssist);
                // The wait for the face to load only runs when a button object came back.
                if (button)
                {
                    button.StartLoadFace(battleChar.charID);
                    do
                    {
                        yield return null;
                    }
                    while (!button.IsLoaded());
                }

                // The cut-in is built from the character ID and the button's element1. It is
                // stored on the button so it can be shown later.
                button.cutInObject = this.NewCutInObject(battleChar.charID, button.element1, iSlot);
                AS_CutIn newCutIn = button.cutInObject.GetComponent<AS_CutIn>();
                do
                {
                    yield return null;
                }
                while (!newCutIn.IsLoaded());
                // Once loaded, the cut-in is hidden until it is needed.
                button.cutInObject.SetActive(false);
            }
        }

        playerButtonOk = true;
    }

    /// <summary>
    /// Moves each existing button onto its base position at z -50, removing the 10000-unit x offset
    /// that NewPlayerButton applies.
    /// </summary>
    void ShowAllPlayerButton()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null)
            {
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetLocalPos(charButtonBase[iSlot].transform.localPosition + new Vector3(0, 0, -50));
            }
        }
    }

    /// <summary>
    /// Creates the button GameObject for one player slot and stores it in charButton[iSlot]. If the
    /// slot is empty, it logs an error and returns null. The element background prefab is picked by
    /// the character's element1, used as an index into battleButtonPrefab, and parented under the
    /// button.
    /// </summary>
    public AS_BattleButtonClass NewPlayerButton(int iSlot, int charID, bool isLeader)
    {
        if (charObject[0, iSlot] == null)
        {
            AS_Log.Error("Char object : 0, " + iSlot + " is not exist");
            return null;
        }

        AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);

        charButton[iSlot] = GameObject.Instantiate(basicButtonPrefab) as GameObject;
        charButton[iSlot].transform.position = Vector3.zero;

        GameObject elementButton = GameObject.Instantiate(battleButtonPrefab[(int)charDefine.element1]) as GameObject;
        elementButton.transform.position = Vector3.zero;
        elementButton.transform.parent = charButton[iSlot].transform;

        charButton[iSlot].name = "CharButton_" + iSlot;
        charButton[iSlot].transform.parent = charButtonPanel.transform;
        AS_BattleButtonClass button = charButton[iSlot].GetComponent<AS_BattleButtonClass>();
        button.Init(this, charObject[0, iSlot], iSlot, charID, charDefine.element1);
        // The button starts 10000 units along x from its base, so it stays out of view until
        // ShowAllPlayerButton moves it.
        button.SetLocalPos(charButtonBase[iSlot].transform.localPosition + new Vector3(10000, 0, -50));

        AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
        // The button's HP, SP and barrier display is set from the battle character's current
        // values.
        button.SetHP(battleChar.HP, battleChar.MaxHP, battleChar.barrier);
        button.SetSP(battleChar.SP, battleChar.MaxSP);
        button.SetLeaderIcon(isLeader);
        if (battleChar.isCharge)
        {
            button.ShowChargeIcon();
        }

        // NO_SKILL disables the skill action, NO_MOVE disables moving, and PRESSURE switches on
        // the pressure display.
        button.EnableSkill(!battleChar.HaveAbnormalState(AS_Modifier.NO_SKILL));
        button.EnableMove(!battleChar.HaveAbnormalState(AS_Modifier.NO_MOVE));
        button.EnablePressureState(battleChar.HaveAbnormalState(AS_Modifier.PRESSURE));

        return button;
    }

    /// <summary>
    /// Fills itemCarry from the global carry list, then rebuilds the item buttons. When a snapshot
    /// is loaded, the fill step is skipped and the existing itemCarry and itemUsed values are kept.
    /// Carried counts are capped at the item's maxCarry: owning 12 of an item with maxCarry 5 gives
    /// 5.
    /// </summary>
    public void InitItemButton()
    {
        if(!snapshotLoaded)
        {
            for (int jj = 0; jj < AS_Define.MAX_BATTLE_ITEM_LIST; jj++)
            {
                // Each entry is zeroed first, so an unset ID or an ID missing from the item table
                // leaves a count of 0.
                itemUsed[jj] = 0;
                itemCarry[jj].itemID = 0;
                itemCarry[jj].count = 0;

                int itemID = AS_GlobalData.Instance.itemCarryID[jj];
                if (itemID > 0)
                {
                    AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
                    if (itemDefine != null)
                    {
                        AS_ItemData itemData = AS_GlobalData.Instance.GetItemData(itemID);
                        itemCarry[jj].itemID = itemData.itemID;
                        itemCarry[jj].count = itemData.count;
                        // The cap is only applied to a valid item with a positive count.
                        if (itemData.itemID != 0 && itemData.count > 0)
                        {
                            if (itemCarry[jj].count > itemDefine.maxCarry)
                            {
                                itemCarry[jj].count = itemDefine.maxCarry;
                            }
                        }
                    }
                }
            }
        }

        // Old item buttons are destroyed before new ones are made, so repeat calls do not stack
        // buttons.
        for (int ji = 0; ji < AS_Define.MAX_BATTLE_ITEM_LIST; ji++)
        {
            if (itemButton[ji] != null)
            {
                GameObject.Destroy(itemButton[ji]);
                itemButton[ji] = null;
            }
        }

        // A button is made for every list entry, empty ones included. Entries with ID 0 or less
        // use the dummy define.
        for (int ji = 0; ji < AS_Define.MAX_BATTLE_ITEM_LIST; ji++)
        {
            itemButton[ji] = null;

            int itemID = AS_GlobalData.Instance.itemCarryID[ji];
            AS_ItemDefine itemDefine = AS_ItemDefine.GetDummy();
            if (itemID > 0)
            { 
                itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
            }
            itemButton[ji] = GameObject.Instantiate(itemButtonPrefab) as GameObject;
            itemButton[ji].transform.parent = itemBG.transform;
            // Buttons are laid out along x at -420 + PANEL_OPEN_Y * ji. For example, entry 2 sits
            // at -420 + 2 * PANEL_OPEN_Y.
            itemButton[ji].transform.localPosition = new Vector3(-420 + PANEL_OPEN_Y * ji, 0, 0);
            AS_BattleItemClass info = itemButton[ji].GetComponent<AS_BattleItemClass>();
            info.itemSpriteCollection = this.itemSpriteCollection;
            // The shown count comes from itemCarry, which holds either the freshly loaded counts
            // or the ones kept from the snapshot.
            info.SetInfo(itemID, itemCarry[ji].count, itemDefine); 
        }
    }

    /// <summary>
    /// Runs InitAbility for every slot of one side. It does nothing when abilities are turned off
    /// globally.
    /// </summary>
    public void InitAllAbility(AS_Side iSide)
    {
        if (!AS_GlobalData.Instance.abilityEnabled)
        {
            return;
        }

        for (int jSlot = 0; jSlot < AS_BattleDefine.MAX_BATTLE_SLOT; jSlot++)
        {
            InitAbility((int)iSide, jSlot);
        }
    }

    /// <summary>
    /// Rebuilds a living character's abilityList. Base abilities from charDefine.abilityList come
    /// first, then sync-rate abilities if that feature is on and the character has one, then weapon
    /// abilities if weapons are on. The list is cleared first so repeat calls do not duplicate
    /// entries. Empty slots and dead characters are left untouched, so a dead character keeps its
    /// previous list.
    /// </summary>
    public void InitAbility(int iSide, int iSlot)
    {
        if (!AS_GlobalData.Instance.abilityEnabled)
        {
            return;
        }

        if (charObject[iSide, iSlot] != null)
        {
            AS_BattleCharacterClass battleChar = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();

            if (battleChar.NotDead())
            {
                battleChar.abilityList.Clear();
                foreach (int abilityID in battleChar.charDefine.abilityList)
                {
                    battleChar.abilityList.Add(AS_AbilityTable.Instance.GetAbilityDefine(abilityID));
                }

                if (AS_GlobalData.Instance.syncRateUI2Enabled && battleChar.haveSyncRateAbility)
                {
                    foreach (int syncAbilityID in battleChar.charDefine.syncAbilityList)
                    {
                        battleChar.abilityList.Add(AS_AbilityTable.Instance.GetAbilityDefine(syncAbilityID));
                    }
                }

                if (AS_GlobalData.Instance.charWeaponEnabled && battleChar.weaponabilityList.Count > 0)
                {
                    foreach (int abilityID in battleChar.weaponabilityList)
                    {
                        battleChar.abilityList.Add(AS_AbilityTable.Instance.GetAbilityDefine(abilityID));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets up the player's global skills. Index 0 of leaderSkillInstanceArray gets the leader's
    /// leader skill and index 1 the assist character's leader skill. It also builds the terrain
    /// skills and the player title skill. Leader and assist slots come from the current party, but
    /// a loaded snapshot overrides them. A negative slot means there is no such character.
    /// </summary>
    public void InitPlayerSkill()
    {
        // These are reset first so a run without a leader or assist leaves no stale skill behind.
        leaderSkillInstanceArray[0] = null;
        leaderSkillInstanceArray[1] = null;
        leaderBattleChar = null;
        assistBattleChar = null;

        int partyUsing = AS_GlobalData.Instance.curParty;
        int leaderSlot = AS_GlobalData.Instance.partyData[partyUsing].charLeader;
        int assistSlot = AS_GlobalData.Instance.partyData[partyUsing].friendSlot;

        if(snapshotLoaded)
        {
            // If several snapshot entries carry the same flag, the last one in charList wins.
            foreach (AS_CharSnapshot charSnap in snapshot.charList)
            {
                if(charSnap.isLeader)
                {
                    leaderSlot = charSnap.slot;
                }
                if (charSnap.isAssist)
                {
                    assistSlot = charSnap.slot;
                }
            }
        }

        //leader skill
        if (leaderSlot >= 0 && charObject[0, leaderSlot] != null)
        {
            AS_BattleCharacterClass battleChar = charObject[0, leaderSlot].GetComponent<AS_BattleCharacterClass>();

            int skillID = battleChar.charDefine.leaderSkill;
            if (skillID > 0)
            {
                AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillID);
                leaderSkillInstanceArray[0] = new AS_SkillInstance(battleChar, skillDefine);
            }
            // leaderBattleChar is set even when the leader skill ID is 0, so OnCharDisable and
            // OnCharEnable can still recognise the leader.
            leaderBattleChar = battleChar;
        }

        //friend skill
        if (assistSlot >= 0 && charObject[0, assistSlot] != null)
        {
            assistBattleChar = charObject[0, assistSlot].GetComponent<AS_BattleCharacterClass>();
        }

        // The assist character fills index 1 using its own leaderSkill field.
        if (assistBattleChar != null)
        {
            int skillID = assistBattleChar.charDefine.leaderSkill;
            if (skillID > 0)
            {
                AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillID);
                leaderSkillInstanceArray[1] = new AS_SkillInstance(assistBattleChar, skillDefine);
            }
        }

        //terrain skill
        terrainSkillInstanceList.Clear();
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[0, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();

                if (battleChar.NotDead())
                {
                    // An ID of 0 or less is logged, but the lookup below still runs with it.
                    if (battleChar.terrainSkillID <= 0)
                    {
                        AS_Log.Error("ERROR: InitPlayerSkill: invalid terrainSkillID: charID:" + battleChar.charID + ", terrainSkillID:" + battleChar.terrainSkillID);
                    }

                    AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(battleChar.terrainSkillID);
                    int skillLevel = battleChar.terrainSkillLevel;

                    if (skillDefine.targetType == AS_SkillTargetType.TERRAIN)
                    {   
                        battleChar.selfTerrainSkill = null;
                        terrainSkillInstanceList.Add(new AS_TerrainSkillInstance(battleChar, skillDefine, skillLevel));
                    }
                    else
                    {
                        battleChar.selfTerrainSkill = new AS_TerrainSkillInstance(battleChar, skillDefine, skillLevel);
                    }
                }
            }
        }

        // The title skill is only created when player titles are enabled. This method does not
        // reset playerTitleSkillInstance otherwise.
        if (AS_GlobalData.Instance.PlayerTitleEnabled)
        {
            AS_PlayerTitleDefine playerTitleDefine = AS_PlayerTitleTable.instance.Find(AS_GlobalData.Instance.playerData.playerTitle);

            playerTitleSkillInstance = new AS_PlayerSkillInstance(playerTitleDefine.playerSkillId);
        }
    }

    /// <summary>
    /// When the leader or assist character is disabled, its entry in leaderSkillInstanceArray is
    /// dropped. Nothing happens if keepLeaderSkillEnabled is set. If the same character is both
    /// leader and assist, both entries are cleared. Attributes on both sides are then recalculated
    /// so the removed modifiers take effect, and the buttons are refreshed.
    /// </summary>
    public override void OnCharDisable(AS_BattleCharacterClass battleChar)
    {
        if (AS_GlobalData.Instance.keepLeaderSkillEnabled)
        {
            return;
        }

        bool clearTransform = false;
        if (battleChar == leaderBattleChar)
        {
            leaderSkillInstanceArray[0] = null;
            clearTransform = true;
        }
        if (battleChar == assistBattleChar)
        {
            leaderSkillInstanceArray[1] = null;
            clearTransform = true;
        }

        if (clearTransform)
        {
            RecalculateAttribute(AS_Side.LEFT_PLAYER);
            RecalculateAttribute(AS_Side.RIGHT_PLAYER);
            RefershBattleButton();
        }
    }

    /// <summary>
    /// The reverse of OnCharDisable. It builds a fresh skill instance from charDefine.leaderSkill
    /// for the leader and/or assist entry, then recalculates both sides and refreshes the buttons.
    /// Because the instance is new, nothing held by an earlier instance carries over.
    /// </summary>
    public override void OnCharEnable(AS_BattleCharacterClass battleChar)
    {
        if (AS_GlobalData.Instance.keepLeaderSkillEnabled)
        {
            return;
        }

        bool activateTransform = false;
        if (battleChar == leaderBattleChar)
        {
            int skillID = battleChar.charDefine.leaderSkill;
            AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillID);
            leaderSkillInstanceArray[0] = new AS_SkillInstance(battleChar, skillDefine);

            activateTransform = true;
        }
        if (battleChar == assistBattleChar)
        {
            int skillID = battleChar.charDefine.leaderSkill;
            AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillID);
            leaderSkillInstanceArray[1] = new AS_SkillInstance(battleChar, skillDefine);

            activateTransform = true;
        }

        if (activateTransform)
        {
            RecalculateAttribute(AS_Side.LEFT_PLAYER);
            RecalculateAttribute(AS_Side.RIGHT_PLAYER);
            RefershBattleButton();
        }
    }

    /// <summary>
    /// Applies always-on modifiers in three groups: both leader skill entries, every skill in the
    /// shared terrain list, and the title skill if present. No side check is made here, so every
    /// character passed in receives them.
    /// </summary>
    public override void ApplyGlobalSkillAlwaysModifier(AS_BattleCharacterClass battleChar, AS_ModifierProcessOrder processOrder)
    {
        for (int jx = 0; jx < 2; jx++)
        {
            if (leaderSkillInstanceArray[jx] != null)
            {
                leaderSkillInstanceArray[jx].ApplyAlways(battleChar, processOrder);
            }
        }

        foreach(AS_SupportInstance info in terrainSkillInstanceList)
        {
            info.ApplyAlways(battleChar, processOrder);
        }

        if (playerTitleSkillInstance != null)
        { 
            playerTitleSkillInstance.ApplyAlways(battleChar, processOrder);
        }
    }

    /// <summary>
    /// Per-turn modifiers come only from the leader entries and the shared terrain skills. The
    /// title skill is not applied here.
    /// </summary>
    public override void ApplyGlobalSkillTurnModifier(AS_BattleCharacterClass battleChar)
    {
        for (int jx = 0; jx < 2; jx++)
        {
            if (leaderSkillInstanceArray[jx] != null)
            {
                leaderSkillInstanceArray[jx].ApplyTurn(battleChar);
            }
        }

        foreach (AS_SupportInstance info in terrainSkillInstanceList)
        {
            info.ApplyTurn(battleChar);
        }
    }

    /// <summary>
    /// Same sources as the turn version, applied at section level.
    /// </summary>
    public override void ApplyGlobalSkillSectionModifier(AS_BattleCharacterClass battleChar)
    {
        for (int jx = 0; jx < 2; jx++)
        {
            if (leaderSkillInstanceArray[jx] != null)
            {
                leaderSkillInstanceArray[jx].ApplySection(battleChar);
            }
        }

        foreach (AS_SupportInstance info in terrainSkillInstanceList)
        {
            info.ApplySection(battleChar);
        }
    }

    /// <summary>
    /// Looks up the terrain state for the character's slot. The player array is used for
    /// LEFT_PLAYER and the enemy array for any other side, both indexed by selfSlotID. The empty
    /// branches mean no effect: the state is skipped if the character is on its resist list,
    /// resists terrain states, or resists the skill. Otherwise the always-on modifiers are applied.
    /// </summary>
    public override void ApplyTerrainStateAlwaysModifier(AS_BattleCharacterClass battleChar, AS_ModifierProcessOrder processOrder)
    {
        AS_TerrainStateInstance instance = null;
        if (battleChar.selfSide == AS_Side.LEFT_PLAYER)
        {
            instance = playerTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        else
        { 
            instance = enemyTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        if (instance != null)
        {
            if (instance.terrainStateDefine.InResistCharList(battleChar.charID))
            {
            }
            else if (battleChar.IsResistTerrainState(instance))
            {
            }
            else if (battleChar.IsResistSkill(instance))
            {
            }
            else
            {
                instance.ApplyAlways(battleChar, processOrder);
            }
        }
    }

    /// <summary>
    /// Same slot lookup and resist chain as ApplyTerrainStateAlwaysModifier. After applying the
    /// turn modifiers, the state's buff flag is ORed into buffState whenever its condition holds.
    /// buffState therefore gathers bits and is never cleared here.
    /// </summary>
    public override void ApplyTerrainStateTurnModifier(AS_BattleCharacterClass battleChar)
    {
        AS_TerrainStateInstance instance = null;
        if (battleChar.selfSide == AS_Side.LEFT_PLAYER)
        {
            instance = playerTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        else
        {
            instance = enemyTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        if (instance != null)
        {
            if (instance.terrainStateDefine.InResistCharList(battleChar.charID))
            {
            }
            else if (battleChar.IsResistTerrainState(instance))
            {
            }
            else if (battleChar.IsResistSkill(instance))
            {
            }
            else
            {
                instance.ApplyTurn(battleChar);

                if (instance.ConditionValid(battleChar))
                {
                    battleChar.buffState |= instance.GetBuffStateType();
                }
            }
        }
    }

    /// <summary>
    /// Section-level counterpart of the turn version, with the same resist chain and buff flag
    /// handling.
    /// </summary>
    public override void ApplyTerrainStateSectionModifier(AS_BattleCharacterClass battleChar)
    {
        AS_TerrainStateInstance instance = null;
        if (battleChar.selfSide == AS_Side.LEFT_PLAYER)
        {
            instance = playerTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        else
        {
            instance = enemyTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        if (instance != null)
        {
            if (instance.terrainStateDefine.InResistCharList(battleChar.charID))
            {
            }
            else if (battleChar.IsResistTerrainState(instance))
            {
            }
            else if (battleChar.IsResistSkill(instance))
            {
            }
            else
            {
                instance.ApplySection(battleChar);

                if (instance.ConditionValid(battleChar))
                {
                    battleChar.buffState |= instance.GetBuffStateType();
                }
            }
        }
    }

    /// <summary>
    /// Sets only the buff flag, with no modifiers applied. It uses the same slot lookup and resist
    /// chain, so the flag appears exactly when the state would otherwise affect the character and
    /// its condition holds.
    /// </summary>
    public override void ApplyTerrainStateBuffState(AS_BattleCharacterClass battleChar)
    {
        AS_TerrainStateInstance instance = null;
        if (battleChar.selfSide == AS_Side.LEFT_PLAYER)
        {
            instance = playerTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        else
        {
            instance = enemyTerrainStateInstanceArray[battleChar.selfSlotID];
        }
        if (instance != null)
        {
            if (instance.terrainStateDefine.InResistCharList(battleChar.charID))
            {
            }
            else if (battleChar.IsResistTerrainState(instance))
            {
            }
            else if (battleChar.IsResistSkill(instance))
            {
            }
            else if (instance.ConditionValid(battleChar))
            {
                battleChar.buffState |= instance.GetBuffStateType();
            }
        }
    }

    /// <summary>
    /// Resets HP and SP for every occupied slot on side 0.
    /// </summary>
    void ResetPlayerHPSP()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[0, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
                battleChar.ResetHPSP();
            }
        }
    }

    /// <summary>
    /// Same reset for side 1.
    /// </summary>
    void ResetEnemyHPSP()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[1, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[1, iSlot].GetComponent<AS_BattleCharacterClass>();
                battleChar.ResetHPSP();
            }
        }
    }

    /// <summary>
    /// Runs on continue. First every player character is revived, dead or not. Then each character
    /// still not dead has its attributes finalized, HP and SP reset, and SP filled, in that order,
    /// and its button display is updated. Reviving comes first so the NotDead check in the second
    /// loop counts the revived characters.
    /// </summary>
    void ContinueRegenPlayerCharacter()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[0, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
                battleChar.Revive(true);
            }
        }

        int iSide = 0;
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[iSide, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();

                if (battleChar.NotDead())
                {
                    battleChar.FinalizeAttribute();
                    battleChar.ResetHPSP();
                    battleChar.FillSP();

                    if (charButton[iSlot] != null)
                    {
                        charButton[iSlot].GetComponent<AS_BattleButtonClass>().UpdateHPSP();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the same enabled state on every existing button and hides the action hint.
    /// </summary>
    public void EnablePlayerInput(bool isEnable)
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null)
            {
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable(isEnable);
            }
        }

        actionHint.GetComponent<AS_ActionHint>().Hide();
    }

    /// <summary>
    /// Unlike EnablePlayerInput, each button is enabled only if its own character can input an
    /// action.
    /// </summary>
    public void RestorePlayerInput()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null && charObject[0, iSlot] != null)
            {
                bool canInputAction = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>().CanInputAction();
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable(canInputAction);
            }
        }

        actionHint.GetComponent<AS_ActionHint>().Hide();
    }

    /// <summary>
    /// Used while an item is selected. A button is enabled, and shows its item arrow, only when the
    /// item's target condition and its or-condition both pass and the character is not already
    /// using that item. With no item selected, every button is disabled instead.
    /// </summary>
    public void EnableItemTargetButton()
    {
        if (itemButtonSelected != null)
        {
            AS_ItemDefine currentItemDefine = itemButtonSelected.itemDefine;

            for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
            {
                if (charButton[iSlot] != null && charObject[0, iSlot] != null)
                {
                    AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
                    bool canTarget = false;

                    if (currentItemDefine != null)
                    {
                        canTarget = currentItemDefine.CheckTargetCondition(battleChar) && currentItemDefine.CheckTargetOrCondition(battleChar);
                    }
                    bool usingThisItem = currentItemDefine != null && battleChar.IsUsingItem(currentItemDefine.ID);
                    
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable( canTarget && !usingThisItem);
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetItemArrow( canTarget && !usingThisItem);
                }
            }

            actionHint.GetComponent<AS_ActionHint>().Hide();
        }
        else
        {
            EnablePlayerInput(false);
        }
    }

    /// <summary>
    /// Each button's arrow factor comes from that player character's GetElementPower against the
    /// selected enemy. With no target, or an empty target slot, every arrow is set to the neutral
    /// 1.0.
    /// </summary>
    public void UpdateButtonElementArrow()
    {
        if (targetSelected != -1 && charObject[1, targetSelected] != null)
        {
            AS_BattleCharacterClass target = charObject[1, targetSelected].GetComponent<AS_BattleCharacterClass>();
            for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
            {
                if (charButton[iSlot] != null && charObject[0, iSlot] != null)
                {
                    float factor = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>().GetElementPower(target);
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetElementArrow(factor);
                }
            }
        }
        else
        {
            for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
            {
                if (charButton[iSlot] != null && charObject[0, iSlot] != null)
                {
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetElementArrow(1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Redraws HP and SP on every existing button from current character values.
    /// </summary>
    public void RefershBattleButton()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null)
            {
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().UpdateHPSP();
            }
        }
    }

    /// <summary>
    /// Counts the current party's members (UID greater than 0). If there are more than
    /// MAX_PARTY_MEMBER, members are removed from the highest slot downward, never the leader slot,
    /// until the count fits. This edits the global party data itself, not a battle copy.
    /// </summary>
    public void ValidateParty()
    {
        int partyUsing = AS_GlobalData.Instance.curParty;
        int leaderSlot = AS_GlobalData.Instance.partyData[partyUsing].charLeader;

        //validate party member: pass 1 : check number
        int nMember = 0;
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            int charUID = AS_GlobalData.Instance.partyData[partyUsing].charUID[iSlot];
            if (charUID > 0)
            {
                nMember++;
            }
        }

        if (nMember > AS_Define.MAX_PARTY_MEMBER)
        {
            AS_Log.Warning("party member over MAX_PARTY_MEMBER");

            // Example: with a limit of 5, seven members in slots 0 to 6 and the leader in slot 6,
            // slots 5 and 4 are cleared and the loop stops.
            for (int iSlot = AS_BattleDefine.MAX_BATTLE_SLOT - 1; iSlot >= 0; iSlot--)
            {
                if (AS_GlobalData.Instance.partyData[partyUsing].charUID[iSlot] > 0 && iSlot != leaderSlot)
                {
                    AS_GlobalData.Instance.partyData[partyUsing].charUID[iSlot] = 0;
                    nMember--;
                    if (nMember <= AS_Define.MAX_PARTY_MEMBER)
                    {
                        break;
                    }
                }
            }
        }
    }
}
