/*
 * Manages the battle's character grid charObject[side, slot] and the ally button row
 * charButton[slot], the HP and overkill bar of the current target, turn switches, and pools of
 * effects, particles and hit numbers. A slot swap tweens buttons and characters with DOTween, and
 * only the completion callback exchanges the array entries and renames, re-slots and re-terrains
 * them. Effect and particle prefabs are read from a name-keyed dictionary first, then from an
 * asset bundle under persistentDataPath, then from Resources. Spawned instances are reused by name
 * while not active; otherwise a new one is instantiated and appended to a pool, and the clear
 * methods destroy pooled objects.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass 
{ 
	/// <summary>
	/// Turns an already instantiated object into the character at side/slot: optionally removes the
	/// previous occupant, reuses or adds AS_BattleCharacterClass, places it on its base position,
	/// parents it under the ally or enemy group, adds a scaled shadow and stores it in charObject.
	/// A null object only logs the id and its resolved alias, and nothing is stored.
	/// </summary>
	private void InitNewCharObject(int side, int slot, int charID, GameObject newObject, bool deleteOldChar)
	{
		AS_CharacterDefine tCharacterDef = AS_CharacterTable.Instance.GetCharDefine(charID);
		if (newObject != null)
		{
		    // Side-encoded index for the name, e.g. side 0 slot 0 gives 1 ("BattleChar01"), side 1
		    // slot 2 gives 13 ("BattleChar13"); D2 pads single digits to two.
		    int objectSlot = side * 10 + slot + 1;
			// The old occupant is removed before the new object is configured and written into the
			// same charObject cell below.
			if (deleteOldChar) {
                RemoveChar(side, slot);
            }

		    string objName = "BattleChar" + string.Format("{0:D2}", objectSlot);
		    AS_BattleCharacterClass charCompScript = newObject.GetComponent<AS_BattleCharacterClass>();
		    if (charCompScript == null)
            {
                charCompScript = newObject.AddComponent<AS_BattleCharacterClass>();
            }
		    // Set before Init so Init runs with the current editing flag.
		    charCompScript.isEditing = IsEditing;
		    charCompScript.Init(tCharacterDef, this, side, slot);
			newObject.name = objName;
			newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
			// Position is assigned before UpdateOriginalPos so the stored original position is the
			// slot's base position, not wherever the object was created.
			newObject.transform.position = charBasePos[side, slot];
			charCompScript.UpdateOriginalPos();
			if (side == 0)
			{
				newObject.transform.parent = charGroup.transform;
			}
			else
			{
				newObject.transform.parent = enemyGroup.transform;
			}
			
			newObject.GetComponent<CharacterBillboard>().Enable(true);
			
			GameObject shadowObject = AddShadow(newObject);
			
			// Shadow grows linearly with character size: size 0 gives 0.7, size 1 gives 1.0, size
			// 2 gives 1.3, applied to all three axes.
			float shadowSize = 0.7f + tCharacterDef.size * 0.3f;
			shadowObject.transform.localScale = new Vector3(shadowSize, shadowSize, shadowSize);
			
			charCompScript.shadowObject = shadowObject;
			
			// As with the parent choice above, side 0 goes to row 0 and any other side value goes
			// to row 1.
			if (side == 0)
			{
				charObject[0, slot] = newObject;
			}
			else
			{
				charObject[1, slot] = newObject;
			}
		}
		else
        {
            AS_Log.Log("Char Prefab not exist. charID:" +charID + " BattleChar ID: "+  AS_CharacterTable.Instance.ResolveBattleCharAlias(charID));
        }
	}
	
	public override GameObject GetCharObject(int side, int slot)
	{
		return charObject[side, slot];
	}
	
	public override Vector3 GetCharBasePos(int side, int slot)
	{
		return charBasePos[side, slot];
	}
	
	/// <summary>
	/// Fills the target header from the given character: the name string is keyed 600000 plus
	/// charID (charID 25 reads key 600025), the element icon comes from element1, and the treasure
	/// icon and effect show only when it has an overkill drop. Null clears the name and hides all
	/// three.
	/// </summary>
	private void UpdateHPBarTarget(AS_BattleCharacterClass battleChar)
	{
		if (battleChar != null)
		{
			enemyNameText.text = ST.s(600000 + battleChar.charID); 
			iconElement.SetSprite(ElementSpriteName[(int)battleChar.element1]);
			iconElement.GetComponent<Renderer>().enabled = true;
			
			bool haveOverkill = battleChar.HaveOverkillDrop();
			iconTreasure.SetActive(haveOverkill);
			treasureEffect.SetActive(haveOverkill);
		}
		else
		{
			enemyNameText.text = string.Empty;
            iconElement.GetComponent<Renderer>().enabled = false;
			iconTreasure.SetActive(false);
			treasureEffect.SetActive(false);
		}
	}
	
	/// <summary>
	/// Zeroes refCount on every character of both sides; the component is read without a null
	/// check, so each stored object is expected to carry AS_BattleCharacterClass.
	/// </summary>
	private void ClearAllRefCount()
	{
		for (int i = 0; i < 2; ++i)
		{
			for (int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; ++j)
			{
				if (charObject[i, j] != null)
				{
					AS_BattleCharacterClass tScript = charObject[i, j].GetComponent<AS_BattleCharacterClass>();
                    tScript.refCount = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Only sets the showSPFull flag when the button reports full SP and has not shown it yet;
	/// unlike SwitchBattleSide it spawns no effect.
	/// </summary>
	public override void SetButtonSPFull(int iSlot)
	{
		if (charButton[iSlot] != null)
		{
            AS_BattleButtonClass tCharButtonScript = charButton[iSlot].GetComponent<AS_BattleButtonClass>();
			if (tCharButtonScript && tCharButtonScript.IsSPFull() && !tCharButtonScript.showSPFull)
			{
				tCharButtonScript.showSPFull = true;
			}
		}
	}
	
	/// <summary>
	/// Starts a turn for the given side after clearing every ref count. For allies, each
	/// non-escaped character has its wait state reset, and its button is enabled only if the
	/// character is neither escaped nor in a no-action state. For enemies, the AI timer restarts,
	/// turn counters are updated, then the item panel is checked and player input is disabled.
	/// </summary>
	public void SwitchBattleSide(AS_Side side)
	{
		ClearAllRefCount();
        curSide = side;
		
		if (curSide == AS_Side.ALLY)
		{
			for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
			{
				if (charObject[0, i] != null)
				{
					AS_BattleCharacterClass tScript = charObject[0, i].GetComponent<AS_BattleCharacterClass>();
                    AS_BattleButtonClass tCharButtonScript = charButton[i].GetComponent<AS_BattleButtonClass>();
					
					// Stays false when the character component is missing, the character has
					// escaped, or it is in a no-action state; all three disable the button.
					bool charIsAvailable = false;
					if (tScript && tScript.state != AS_CharacterState.ESCAPE)
					{
						tScript.ResetWaitState();
						
						if (!tScript.IsNoActionState())
						{
							charIsAvailable = true;
						}
					}
					
					if (tCharButtonScript)
					{
						if (charIsAvailable)
						{
							tCharButtonScript.Enable(true);
							// showSPFull keeps the SP-full particle from spawning again on later
							// ally turns while the flag stays set.
							if (tCharButtonScript.IsSPFull() && !tCharButtonScript.showSPFull)
							{
								tCharButtonScript.showSPFull = true;
                                tScript.SpawnParticleEffect(AS_BattleMainBaseClass.SP_FULL_EFFECT, new Vector3(0, 0, 0));
							}
						}
						else
						{
							tCharButtonScript.Enable(false);
						}
					}
				}
			}			
		}
		else
		{
			// Restarting the timer at zero gives every enemy turn the same AI delay from the
			// switch.
			enemyAITime = 0.0f;
			for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
			{
				if (charObject[1, i] != null)
				{
					AS_BattleCharacterClass tScript = charObject[1, i].GetComponent<AS_BattleCharacterClass>();
					
					if (tScript)
					{
						if (tScript.state != AS_CharacterState.ESCAPE)
						{
							tScript.ResetWaitState();
							
							if (!tScript.IsNoActionState())
							{
								// Max actions are refreshed only for enemies that can act, while
								// cooldowns below advance for every non-escaped enemy.
								tScript.EnemyUpdateTurnMaxAction();
							}
							
							tScript.EnemyUpdateTurnCooldown();
						}

						// Runs outside the ESCAPE check, so excess-damage protection updates for
						// escaped enemies too.
						tScript.EnemyUpdateExcessDamageProtect();
					}
				}
			}
            CheckCloseItemPanel();
            EnablePlayerInput(false);
		}		
	}


	/// <summary>
	/// Forwards SyncTargetHP to every present character on both sides, skipping objects without the
	/// component.
	/// </summary>
	public void SyncTargetHP()
    {
        for (int i = 0; i < 2; ++i)
        {
            for (int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; ++j)
            {
                if (charObject[i, j] != null)
                {
                    AS_BattleCharacterClass tScript = charObject[i, j].GetComponent<AS_BattleCharacterClass>();

                    if (tScript)
                    {
                        tScript.SyncTargetHP();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Run or Stop is sent only to characters that are present and NotDead; dead ones keep their
    /// current animation.
    /// </summary>
    private void SetAllCharRun(int side, bool isRun)
    {
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
        {
            if (charObject[side, i] != null && charObject[side, i].GetComponent<AS_BattleCharacterClass>().NotDead())
            {
                if (isRun) {
                    charObject[side, i].GetComponent<AS_BattleCharacterClass>().Run();
                }
                else {
                    charObject[side, i].GetComponent<AS_BattleCharacterClass>().Stop();
                }
            }
        }
    }
    
    /// <summary>
    /// Plays the named animation on every present, NotDead character of one side.
    /// </summary>
    private void SetAllCharAnimation(int side, string ani)
    {
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
        {
            if (charObject[side, i] != null && charObject[side, i].GetComponent<AS_BattleCharacterClass>().NotDead())
            {
                charObject[side, i].GetComponent<AS_BattleCharacterClass>().PlayAnime(ani);
            }
        }
    }

    /// <summary>
    /// Converts HP, barrier and overkill to 0–1 ratios and, for the selected target (or any target
    /// when none is selected), restarts the bar animations from the previously shown values.
    /// Without a barrier, hpRatio is HP / maxHP.
    /// </summary>
    public override void SetTargetHPBar(AS_BattleCharacterClass battleChar, int targetSlot, int lastHP, int HP, int maxHP,
        int barrier, AS_Element element, int lastOverkill, int curOverkill, int maxOverkill)
    {
        float lastRatio = (float)lastHP / maxHP;
        float hpRatio = (float)HP / maxHP;
        float barrierRatio = 0.0f;
        if (barrier > 0)
        {
            // With a barrier, HP and barrier share one scale: HP 900, barrier 300, maxHP 1000
            // gives 1200, so 0.75 HP and 0.25 barrier. If HP plus barrier is below maxHP, the
            // character's own MaxHP is used instead: HP 600, barrier 200, MaxHP 1000 gives 0.6 and
            // 0.2.
            int maxHPToCalculate = HP + barrier;
            if (maxHPToCalculate < maxHP)
                maxHPToCalculate = battleChar.MaxHP;
            
            if (maxHPToCalculate > 0)
            {
                hpRatio = (float)HP / maxHPToCalculate;
                barrierRatio = (float)barrier / maxHPToCalculate;
            }
        }
        
        float lastOKRatio = (float)lastOverkill / maxOverkill;
        float okRatio = (float)curOverkill / maxOverkill;
        
        // targetSelected -1 means no locked target, so any hit target drives the bar; otherwise
        // only the selected slot does.
        if (targetSelected == -1 || targetSlot == targetSelected)
        {
            // The animation restarts only when the target ratio changes. Its start is the larger
            // of the previous target and this hit's lastHP ratio: previous 0.3 with lastHP
            // 500/1000 starts at 0.5 and runs to the new ratio. Previous 0.7 starts at 0.7.
            if (targetHPNextRatio != hpRatio)
            {
                if (targetHPNextRatio < lastRatio)
                {
                    targetHPNextRatio = lastRatio;
                }

                targetHPUpdateTime = 0.0f;
                targetHPLastRatio = targetHPNextRatio;
                targetHPNextRatio = hpRatio;
				// The second HP track gets the same target, and its wait timer restarts at zero.
				targetHPNextRatio_2 = hpRatio;
				waitHPUpdateTime_2 = 0.0f;
                UpdateHPBarTarget(battleChar);
            }
            
            // Barrier ratio is applied on every call for the shown target, even when HP did not
            // change.
            targetBarrierRatio = barrierRatio;
            
            // overkill
			
            if (targetHPNextRatio <= 0.0f)
            {
				// Once the HP target reaches zero, the overkill bar is shown and the second HP
				// track's wait timer is set to its full duration. The overkill bar then restarts
				// the same way as HP, from the larger of its previous target and lastOverkill /
				// maxOverkill.
				showOverkill = true;
                waitHPUpdateTime_2 = HP_WAIT_TOTAL_TIME_2;
                if (targetOverkillNextRatio < lastOKRatio)
                {
                    targetOverkillNextRatio = lastOKRatio;
                }
                
                targetOverkillUpdateTime = 0.0f;
                targetOverkillLastRatio = targetOverkillNextRatio;
                targetOverkillNextRatio = okRatio;
                UpdateHPBarTarget(battleChar);
            }
        }
    }
    
    /// <summary>
    /// Forwards HP and barrier to the ally button in that slot; an empty slot is ignored.
    /// </summary>
    public override void SetAllyHP(int slot, int HP, int MaxHP, int barrier)
    {
        if (charButton[slot] != null)
        {
            AS_BattleButtonClass tCharButtonScript = charButton[slot].GetComponent<AS_BattleButtonClass>();
            tCharButtonScript.SetHP(HP, MaxHP, barrier);
        }
    }

    public override void SetAllySP(int slot, int SP, int MaxSP)
    {
        if (charButton[slot] != null)
        {
            AS_BattleButtonClass tCharButtonScript = charButton[slot].GetComponent<AS_BattleButtonClass>();
            tCharButtonScript.SetSP(SP, MaxSP);
        }
    }

    /// <summary>
    /// These button setters share one pattern: an empty slot is ignored, and otherwise the call is
    /// forwarded to the slot's AS_BattleButtonClass.
    /// </summary>
    public override void EnablePlayerButton(int iSlot, bool isEnable)
    {
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable(isEnable);
        }
    }
    
    public override void EnablePlayerButtonSkill(int iSlot, bool isEnable)
    {
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().EnableSkill(isEnable);
        }
    }

    public override void EnablePlayerButtonMove(int iSlot, bool isEnable)
    {
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().EnableMove(isEnable);
        }
    }
    
    public override void EnablePlayerButtonPressure(int iSlot, bool isEnable)
    {
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().EnablePressureState(isEnable);
        }
    }
    
    public override void ShakeButton(int iSlot)
    {
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().Shake();
        }
    }

    /// <summary>
    /// Returns the slot whose button base is nearest in local space, comparing squared distances to
    /// skip the square root. Ties keep the lower index, and slot 0 is returned if no squared
    /// distance is below 999999.
    /// </summary>
    public int FindCloestButtonSlot(Vector3 buttonLocalPos)
    {
        float minDistance = 999999.0f;
        float tempDistance = 0.0f;
        int slotID = 0;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
        {
            tempDistance = (buttonLocalPos - charButtonBase[i].transform.localPosition).sqrMagnitude;
            if (tempDistance < minDistance)
            {
                minDistance = tempDistance;
                slotID = i;
            }
        }
        
        return slotID;
    }

    public bool ChangeCharPos(int slotID, int nextSlot)
    {
        // Stored before any check, so these fields hold the latest request even when the call
        // returns false; ChangeCharPosComplete reads them later.
        moveCharFromSlot    = slotID;
        moveCharToSlot      = nextSlot;
        
        // If the target slot is empty, do change char pos
        if (charButton[nextSlot] == null)
        {
            charButtonMoving = true;
            // Only the mover animates, and its tween's completion performs the array update.
            DoMoveChar(slotID, nextSlot, true);
        }
        else
        {
            // If the target slot char not enable change pos, return
            if (!charButton[nextSlot].GetComponent<AS_BattleButtonClass>().IsMoveEnabled())
            {
                // A target that may not move blocks the swap, shows system message 1300 and
                // returns false without animating.
                AS_MessageClass.ShowSys(1300);
                return false;
            }

            // If the two char can change pos
            if (charButton[nextSlot].GetComponent<AS_BattleButtonClass>().CanBeMoveTarget())
            {
                charButtonMoving = true;
                // The occupant tweens without a callback and the mover with one; both use
                // SHOW_ADD_EFFECT_TIME, so the single completion callback fires after both are in
                // place.
                DoMoveChar(nextSlot, slotID, false);
                DoMoveChar(slotID, nextSlot, true);
            }
            else
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Tweens the ally button in slotID to the destination button base (moved 50 units along -z)
    /// and the ally character in slotID to the destination slot's base position. Arrays stay
    /// unchanged until ChangeCharPosComplete. The result is always true.
    /// </summary>
    public bool DoMoveChar(int slotID, int nextSlot, bool checkComplete)
    {
        Vector3 nextButtomBasePos = charButtonBase[nextSlot].transform.position + new Vector3(0, 0, -50);
        charButton[slotID].transform.DOMove(nextButtomBasePos, SHOW_ADD_EFFECT_TIME).SetEase(Ease.OutSine);
        
        Vector3 nextCharBasePos = charBasePos[0, nextSlot];
        if (checkComplete)
        {
            charObject[0, slotID].transform.DOMove(nextCharBasePos, SHOW_ADD_EFFECT_TIME).SetEase(Ease.OutSine).OnComplete(ChangeCharPosComplete);
        }
        else
        {
            charObject[0, slotID].transform.DOMove(nextCharBasePos, SHOW_ADD_EFFECT_TIME).SetEase(Ease.OutSine);
        }
        
        return true;
    }

    /// <summary>
    /// Swaps button and character entries between the two slots, then refreshes slot IDs, names,
    /// original positions and terrain modifiers for both. It recalculates ally attributes last. If
    /// the destination was empty, the swap moves null into the source slot, and the refresh skips
    /// null entries.
    /// </summary>
    public void DoUpdateChar(int slotID, int nextSlot)
    {
        GameObject tempButton   = charButton[nextSlot];
        charButton[nextSlot]    = charButton[slotID];
        charButton[slotID]      = tempButton;
        
        // Buttons are refreshed right after their own swap, and before the characters are swapped.
        FinalUpdateMoveButton(slotID);
        FinalUpdateMoveButton(nextSlot);
        
        GameObject tempChar     = charObject[0, nextSlot];
        charObject[0, nextSlot] = charObject[0, slotID];
        charObject[0, slotID]   = tempChar;
        
        FinalUpdateMoveCharacter(slotID);
        FinalUpdateMoveCharacter(nextSlot);
        
        RecalculateAttribute(AS_Side.ALLY);
    }

    private void FinalUpdateMoveButton(int slotID)
    {
        if (charButton[slotID] != null)
        {
            AS_BattleButtonClass tScript = charButton[slotID].GetComponent<AS_BattleButtonClass>();
            // Slot id, name and original position are rewritten so later lookups and returns use
            // the new slot.
            tScript.slotID = slotID;
            tScript.name = "CharButton_" + slotID;
            tScript.UpdateOriginalPos();
        } 
    }

    private void FinalUpdateMoveCharacter(int slotID)
    {
        if (charObject[0, slotID] != null)
        {
            AS_BattleCharacterClass charScript = charObject[0, slotID].GetComponent<AS_BattleCharacterClass>();
            charScript.selfSlotID = slotID;
            // Uses slotID + 1, matching the ally names given by InitNewCharObject (slot 2 becomes
            // "BattleChar03").
            charScript.name = "BattleChar" + string.Format("{0:D2}", slotID + 1);  
            // Called after the tween has finished, so the recorded original position is the new
            // base position.
            charScript.UpdateOriginalPos();
            // Each slot carries its own terrain modifier, so a moved character takes the modifier
            // of the slot it lands in, and the button shows the same value.
            charScript.SetTerrainModifier(terrainModifier[slotID]);
        }
        
        if (charButton[slotID] != null)
        {
            charButton[slotID].GetComponent<AS_BattleButtonClass>().ShowTerrainEffect(terrainModifier[slotID]);
        }
    }

    /// <summary>
    /// Tween callback for the mover; charButtonMoving is cleared only after the arrays are
    /// consistent again.
    /// </summary>
    private void ChangeCharPosComplete()
    {
        DoUpdateChar(moveCharFromSlot, moveCharToSlot);
        charButtonMoving = false;
    }
    
    /// <summary>
    /// Unloads each cached clip through Resources.UnloadAsset, then empties the map, so later loads
    /// start from scratch.
    /// </summary>
    public void ClearAudioClip()
    {
        foreach (KeyValuePair<string, AudioClip> pair in audioClipMap)
        {
            Resources.UnloadAsset(pair.Value);
        }

        audioClipMap.Clear();
    }

    /// <summary>
    /// Only drops the cached prefab references; instances already in pools are untouched.
    /// </summary>
    public void ClearEffectPrefab(Dictionary<string, GameObject> map)
    {
        map.Clear();
    }

    /// <summary>
    /// Loads an effect prefab and caches it under effectName. The asset bundle path is tried only
    /// when AS_Unity4FileCheckerClass.CheckFile returns false; otherwise, and after a failure or
    /// missing asset, it falls back to Resources.
    /// </summary>
    private GameObject AddEffectPrefab(string effectName, Dictionary<string, GameObject> map)
    {
        AS_Log.Log("AddEffectPrefab " + effectName);

        GameObject effectObject = null;
        string effectPath = Application.persistentDataPath+"/BattleEffect/" + effectName + ".unity3d";
        if (!AS_Unity4FileCheckerClass.CheckFile(effectPath))
        {
            try
            {
                AssetBundle loadedAB =AssetBundle.LoadFromFile(effectPath);
                if (loadedAB != null)
                {
                    effectObject = loadedAB.LoadAsset<GameObject>(effectName);    
                    // Unload(false) releases the bundle but keeps the loaded prefab usable.
                    loadedAB.Unload(false);
                    if (effectObject != null)
                    {
                        if(map.ContainsKey(effectName) == false)
                        {
                            map.Add(effectName, effectObject);
                        }
                        
                        return effectObject;
                    }
                }
            }
            catch (System.Exception)
            {
                // A load exception is logged and the Resources fallback below still runs.
                AS_Log.Error("ERROR: Data Load AssetBundle File: " +effectPath);
            }
        }
        
        effectObject = (GameObject)Resources.Load("BattleEffect/" + effectName, typeof(GameObject));
        if (effectObject != null)
        {
            // Reached from LoadEffectPrefab only after a cache miss, so the key is absent here.
            map.Add(effectName, effectObject);
        }
        
        return effectObject;
    }
	
	/// <summary>
	/// Empty name returns null. Cache hits are returned directly; on a miss the prefab is loaded
	/// and cached. A failed load is not cached, so it is retried on each call.
	/// </summary>
	public override GameObject LoadEffectPrefab(string effectName, Dictionary<string, GameObject> map)
	{
		if (effectName == string.Empty) {
			return null;
		}

	    GameObject result;
	    if (map.TryGetValue(effectName, out result)) {
	        return result;
	    }
	    return AddEffectPrefab(effectName, map);
	}

    /// <summary>
    /// Gets a pooled or new effect instance and starts it. Missing file names or negative ids fall
    /// back to Effect01Prefab with id 0. An inactive instance with the same name is taken from
    /// effectPool first, then enemyEffectPool; otherwise one is created from the prefab. Returns
    /// null when no prefab can be found.
    /// </summary>
    public override GameObject SpawnEffect(AS_Side side, string fileName, int effectID, bool isLoop)
    {
        GameObject newObject = null;

        if (string.IsNullOrEmpty(fileName) || effectID < 0)
        {
            AS_Log.Error("Effect file or ID not found! Fall back to default: fileName:" + fileName + ", effectID:" + effectID);
            fileName = "Effect01Prefab";
            effectID = 0;
        }
		  
		foreach (GameObject effectObj in effectPool)
		{
			if (effectObj.name == fileName && !effectObj.GetComponent<AS_BattleEffect>().isActive)
			{
				newObject = effectObj;
				break;
			}
		}

        if (newObject == null)
        {
            foreach (GameObject effectObj in enemyEffectPool)
            {
                if (effectObj.name == fileName && !effectObj.GetComponent<AS_BattleEffect>().isActive)
                {
                    newObject = effectObj;
                    break;
                }
            }
        }

	    if (newObject == null)
        {
            GameObject prefab = LoadEffectPrefab(fileName, enemyEffectPrefabMap);

            if (prefab != null)
            {
                // New instances are named after the file so the name match above finds them later,
                // start at (18, 0, 0), and go into enemyEffectPool under enemyEffectGroup.
                newObject = (GameObject)GameObject.Instantiate(prefab);
                if (newObject != null)
                {
                    newObject.transform.position = new Vector3(18.0f, 0.0f, 0.0f);
                    newObject.name = fileName;
                    newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    newObject.transform.parent = enemyEffectGroup.transform;
                    enemyEffectPool.Add(newObject);
                }
            }
        }
	
		if (newObject != null)
		{
			// Scale is reset because a reused instance may keep the scale from its last use.
			newObject.transform.localScale = new Vector3(1, 1, 1);
			newObject.GetComponent<AS_BattleEffect>().StartEffect(side, effectID, isLoop);
		}
		
		return newObject;
    }
    
    /// <summary>
    /// Like SpawnEffect but always looping, and it searches and grows only bodyEffectPool. New
    /// instances are not reparented here.
    /// </summary>
    public override GameObject SpawnBodyEffect(AS_Side side, string fileName, int effectID)
    {
        bool isLoop = true;
        GameObject newObject = null;

        if (string.IsNullOrEmpty(fileName) || effectID < 0)
        {
            AS_Log.Error("Effect file or ID not found! Fall back to default: fileName:" + fileName + ", effectID:" + effectID);
            fileName = "Effect01Prefab";
            effectID = 0;
        }

        foreach (GameObject effectObj in bodyEffectPool)
        {
            if (effectObj.name == fileName && !effectObj.GetComponent<AS_BattleEffect>().isActive)
            {
                newObject = effectObj;
                break;
            }
        }

        if (newObject == null)
        {
            GameObject prefab = LoadEffectPrefab(fileName, enemyEffectPrefabMap);

            if (prefab != null)
            {
                newObject = (GameObject)GameObject.Instantiate(prefab);
                if (newObject != null)
                {
                    newObject.transform.position = new Vector3(18.0f, 0.0f, 0.0f);
                    newObject.name = fileName;
                    newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    bodyEffectPool.Add(newObject);
                }
            }
        }

        if (newObject != null)
        {
            newObject.transform.localScale = new Vector3(1, 1, 1);
            newObject.GetComponent<AS_BattleEffect>().StartEffect(side, effectID, isLoop);
        }

        return newObject;
    }

    /// <summary>
    /// Counts every pool entry with the given name, active or not.
    /// </summary>
    private int GetTotalEffectInPool(string fileName, List<GameObject> pool)
    {
        int totalDisplaying = 0;
        foreach (GameObject effectObj in pool)
        {
            if (effectObj.name == fileName)
            {
                totalDisplaying++;
            }
        }

        return totalDisplaying;
    }

    /// <summary>
    /// Destroys each pooled object, then empties the list so no destroyed references remain.
    /// </summary>
    public void ClearEffectPool(List<GameObject> pool)
    {
        foreach (GameObject newObject in pool)
        {
            Destroy(newObject);
        }

        pool.Clear();
    }

    public void ClearParticlePrefab(Dictionary<string, GameObject> map)
    {
        map.Clear();
    }

    /// <summary>
    /// Mirrors AddEffectPrefab for particles: the asset bundle is tried when CheckFile returns
    /// false, then Resources, and a found prefab is added to the map.
    /// </summary>
    public GameObject AddParticlePrefab(string effectName, Dictionary<string, GameObject> map)
    {
        AS_Log.Log("AddParticlePrefab " + effectName);

        GameObject effectObject = null;
        string effectPath = Application.persistentDataPath + "/BattleEffect/" + effectName + ".unity3d";

        if (!AS_Unity4FileCheckerClass.CheckFile(effectPath))
        {
            try
            {
                AssetBundle loadedAB =AssetBundle.LoadFromFile(effectPath);
                if (loadedAB != null)
                {
                    effectObject = loadedAB.LoadAsset<GameObject>(effectName);    
                    loadedAB.Unload(false);
                    if (effectObject != null)
                    {
                        map.Add(effectName, effectObject);
                        return effectObject;
                    }
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("ERROR: Data Load AssetBundle File: " +effectPath);
            }
        }
        
        effectObject = (GameObject)Resources.Load("BattleEffect/" + effectName, typeof(GameObject));
        if (effectObject != null)
        {
            map.Add(effectName, effectObject);
        }
        
        return effectObject;
    }
    
    /// <summary>
    /// Same cache-first lookup as LoadEffectPrefab: empty name returns null, and a miss goes
    /// through AddParticlePrefab.
    /// </summary>
    public override GameObject LoadParticlePrefab(string effectName, Dictionary<string, GameObject> map)
    {
        if (effectName == string.Empty) {
            return null;
        }

        GameObject result;
        if (map.TryGetValue(effectName, out result)) {
            return result;
        }
        
        return AddParticlePrefab(effectName, map);
    }

    /// <summary>
    /// Finds or creates a particle instance but does not start it; StartParticle does that.
    /// </summary>
    public override GameObject SpawnParticle(string fileName, bool isLoop)
    {
        GameObject newObject = null;
        foreach (GameObject effectObj in particlePool)
        {
            if (effectObj.name == fileName && !effectObj.GetComponent<AS_BattleEffectParticle>().isActive)
            {
                newObject = effectObj;
                break;
            }
        }

        // This search runs even after a match in particlePool, so an inactive match here replaces
        // it.
        foreach (GameObject effectObj in enemyParticlePool)
        {
            if (effectObj.name == fileName && !effectObj.GetComponent<AS_BattleEffectParticle>().isActive)
            {
                newObject = effectObj;
                break;
            }
        }

        if (newObject == null)
        {
            GameObject prefab = LoadParticlePrefab(fileName, enemyParticlePrefabMap);

            if (prefab != null)
            {
                newObject = (GameObject)GameObject.Instantiate(prefab);
                if (newObject != null)
                {
                    newObject.transform.position = new Vector3(18.0f, 0.0f, 0.0f);
                    newObject.name = fileName;
                    newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    newObject.transform.parent = enemyEffectGroup.transform;
                    enemyParticlePool.Add(newObject);
                }
            }
        }

        if (newObject != null)
        {
            newObject.transform.localScale = new Vector3(1, 1, 1);
        }

        return newObject;
    }
    
    /// <summary>
    /// Like SpawnParticle, but it searches and grows only bodyParticlePool, and new instances are
    /// not reparented.
    /// </summary>
    public override GameObject SpawnBodyParticle(string fileName)
    {
        bool isLoop = true;
        GameObject newObject = null;

        foreach (GameObject effectObj in bodyParticlePool)
        {
            if (effectObj.name == fileName && !effectObj.GetComponent<AS_BattleEffectParticle>().isActive)
            {
                newObject = effectObj;
                break;
            }
        }

        if (newObject == null)
        {
            GameObject prefab = LoadParticlePrefab(fileName, enemyParticlePrefabMap);

            if (prefab != null)
            {
                newObject = (GameObject)GameObject.Instantiate(prefab);
                if (newObject != null)
                {
                    newObject.transform.position = new Vector3(18.0f, 0.0f, 0.0f);
                    newObject.name = fileName;
                    newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    bodyParticlePool.Add(newObject);
                }
            }
        }

        if (newObject != null)
        {
            newObject.transform.localScale = new Vector3(1, 1, 1);
        }

        return newObject;
    }

    /// <summary>
    /// Defaults isScaleUpStart to false.
    /// </summary>
    public override void StartParticle(GameObject newObject, bool isLoop)
    {
        bool isScaleUpStart = false;
        StartParticle(newObject, isLoop, isScaleUpStart);
    }

    /// <summary>
    /// A null object is ignored. A looping start calls StartLoop; any other start calls
    /// StartEffect, both passing the scale-up flag.
    /// </summary>
    public override void StartParticle(GameObject newObject, bool isLoop, bool isScaleUpStart)
    {
        if (newObject != null)
        {
            if (isLoop)
            {
                newObject.GetComponent<AS_BattleEffectParticle>().StartLoop(isScaleUpStart);
            }
            else
            {
                newObject.GetComponent<AS_BattleEffectParticle>().StartEffect(isScaleUpStart);
            }
        }
    }

    private int GetTotalParticleInPool(string fileName, List<GameObject> pool)
    {
        int totalDisplaying = 0;
        foreach (GameObject effectObj in pool)
        {
            if (effectObj.name == fileName)
            {
                totalDisplaying++;
            }
        }

        return totalDisplaying;
    }

    public void ClearParticlePool(List<GameObject> pool)
    {
        foreach (GameObject newObject in pool)
        {
            Destroy(newObject);
        }

        pool.Clear();
    }

    /// <summary>
    /// Pre-creates count hit-number objects in hitNumPool so later spawns can reuse them; a count
    /// of zero or less creates nothing.
    /// </summary>
    public void PreloadHitNum(int count)
    {
        GameObject newObject = null;
        for (int i = 0; i < count; i++)
        {
            newObject = (GameObject)UnityEngine.Object.Instantiate(hitNumberPrefab);
            newObject.transform.parent = effectHitGroup.transform;
            newObject.name = "HitNumber";
            newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitNumPool.Add(newObject);
        }
    }

    public override GameObject SpawnHitNum(int number, float x, float y, float z, bool isCritical)
    {
        // Modify the original position
        float modifyX = x + Random.Range(-2.5f, 2.0f);
        float modifyY = y + Random.Range(-1.5f, 2.5f);
        float modifyZ = z;

        GameObject newObject = CommonSpawnHPNum();
        newObject.GetComponent<AS_HitNumber>().Show(number, modifyX, modifyY, modifyZ, isCritical);
        // The billboard is recalculated after Show has set the number and position.
        newObject.GetComponent<AS_TK2DBillboard>().Calculate();

        return newObject;
    }
    
    public override GameObject SpawnReflectHitNum(int number, float x, float y, float z)
    {
        // Modify the original position
        float modifyX = x + Random.Range(-2.5f, 2.0f);
        float modifyY = y + Random.Range(-1.5f, 2.5f);
        float modifyZ = z;

        GameObject newObject = CommonSpawnHPNum();
        newObject.GetComponent<AS_HitNumber>().ShowReflectHit(number, modifyX, modifyY, modifyZ);
        newObject.GetComponent<AS_TK2DBillboard>().Calculate();

        return newObject;
    }

    /// <summary>
    /// Heal, poison and bleed numbers use the given position without jitter and each play their own
    /// sound.
    /// </summary>
    public override GameObject SpawnHealNum(int number, float x, float y, float z)
    {
        GameObject newObject = CommonSpawnHPNum();
        newObject.GetComponent<AS_HitNumber>().ShowHeal(number, x, y, z);
        newObject.GetComponent<AS_TK2DBillboard>().Calculate();
        
        PlaySound("se098");

        return newObject;
    }

    public override GameObject SpawnPoisonNum(int number, float x, float y, float z, float size)
    {
        GameObject newObject = CommonSpawnHPNum();
        newObject.GetComponent<AS_HitNumber>().ShowPoison(number, x, y, z, size);
        newObject.GetComponent<AS_TK2DBillboard>().Calculate();

        PlaySound("se_poison_dam");

        return newObject;
    }
    
    public override GameObject SpawnBleedNum(int number, float x, float y, float z, float size)
    {
        GameObject newObject = CommonSpawnHPNum();
        newObject.GetComponent<AS_HitNumber>().ShowBleed(number, x, y, z, size);
        newObject.GetComponent<AS_TK2DBillboard>().Calculate();

        PlaySound("SFX_010_bleed");

        return newObject;
    }

    /// <summary>
    /// Returns the first inactive hit-number object, or creates one set up like PreloadHitNum and
    /// appends it. The pool only grows until ClearHitNumPool empties it.
    /// </summary>
    private GameObject CommonSpawnHPNum()
    {
        GameObject newObject = null;

        foreach (GameObject hitObj in hitNumPool)
        {
            if (!hitObj.GetComponent<AS_HitNumber>().isActive)
            {
                newObject = hitObj;
                break;
            }
        }

        if (newObject == null)
        {
            newObject = (GameObject)UnityEngine.Object.Instantiate(hitNumberPrefab);
            newObject.transform.parent = effectHitGroup.transform;
            newObject.name = "HitNumber";
            newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitNumPool.Add(newObject);
        }

        return newObject;
    }

    public void ClearHitNumPool()
    {
        foreach (GameObject newObject in hitNumPool)
        {
            Destroy(newObject);
        }

        hitNumPool.Clear();
    }

    /// <summary>
    /// Same pre-creation as PreloadHitNum, but from hitTextPrefab into hitTextPool, named
    /// "HitText".
    /// </summary>
    public void PreloadHitText(int count)
    {
        GameObject newObject = null;
        for (int i = 0; i < count; i++)
        {
            newObject = (GameObject)UnityEngine.Object.Instantiate(hitTextPrefab);
            newObject.transform.parent = effectHitGroup.transform;
            newObject.name = "HitText";
            newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitTextPool.Add(newObject);
        }
    }
}
