/*
 * Runs the battle scene's side jobs: pooled hit text and item drops, reward counters and their
 * labels, the pause menu and the exit flow, sound and voice playback, and per-side skill and
 * terrain effects on characters. Hit texts and drops come from lists of reused GameObjects, each
 * found by the first inactive entry, with a new one created only when none is free. Skills and
 * terrain are kept per side, in lists and in slot-indexed arrays, beside the shared
 * charObject[side, slot] grid. Whenever a skill or terrain entry changes, each living character it
 * touches gets FinalizeAttribute and then UpdateBuffIcon, so its stats and icons stay current.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
    /// <summary>
    /// Gets a free hit-text object from hitTextPool, or creates one and adds it to the pool, then
    /// shows it at the given point. When isRandomPos is set, X moves by a random amount from -1.5
    /// up to HP_WAIT_TOTAL_TIME_2 and Y moves up by 0 to 1, so hits in the same place don't stack.
    /// Pool lookup is a linear scan, so the cost grows with the largest number of texts ever active
    /// at once.
    /// </summary>
    public override GameObject SpawnHitText(AS_HitTextType _type, float x, float y, float z, bool isRandomPos)
    {
        float _x = x;
        float _y = y;
        float _z = z;

        if (isRandomPos)
        {
            _x += UnityEngine.Random.Range(-1.5f, HP_WAIT_TOTAL_TIME_2);
            _y += UnityEngine.Random.Range(0.0f, 1.0f);
        }

        GameObject obj_hit_text = null;
        // The first entry whose AS_HitText is not active is reused; active texts are left alone.
        foreach (GameObject item in hitTextPool)
        {
            if (!item.GetComponent<AS_HitText>().isActive)
            {
                obj_hit_text = item;
                break;
            }
        }

        if (obj_hit_text == null)
        {
            // The pool grows only here; a new object gets the same parent, name and layer as
            // before and stays pooled until ClearHitTextPool.
            obj_hit_text = (GameObject)Instantiate(hitTextPrefab);
            obj_hit_text.transform.parent = effectHitGroup.transform;
            obj_hit_text.name = "HitText";
            obj_hit_text.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitTextPool.Add(obj_hit_text);
        }

        // Show places the text first, and Calculate then runs the billboard on the new position,
        // so this order matters.
        obj_hit_text.GetComponent<AS_HitText>().Show(_type, _x, _y, _z);
        obj_hit_text.GetComponent<AS_TK2DBillboard>().Calculate();
        return obj_hit_text;
    }

    /// <summary>
    /// Destroys every pooled hit text and empties the list, so a later SpawnHitText can't pick up a
    /// destroyed object and builds fresh ones.
    /// </summary>
    public void ClearHitTextPool()
    {
        foreach (var item in hitTextPool)
        {
            Destroy(item);
        }
        hitTextPool.Clear();
    }

    /// <summary>
    /// Creates count drop objects ahead of time so SpawnDrop can reuse them. A count of zero or
    /// less creates nothing. The setup matches the fallback path in SpawnDrop (parent, name, layer,
    /// shadow), so a change to one should go to the other.
    /// </summary>
    public void PreloadDrop(int count)
    {
        GameObject obj_drop = null;
        for (int i = 0; i < count; i++)
        {
            obj_drop = (GameObject)Instantiate(dropPrefab);
            obj_drop.GetComponent<AS_BattleDrop>().battleMain = this;
            obj_drop.transform.parent = effectHitGroup.transform;
            obj_drop.name = "drop";
            obj_drop.layer = AS_Define.BATTLE_SPRITE_LAYER;
            // Each normal drop gets its own shadow object, stored on the drop component.
            var shadow = AddShadow(obj_drop);
            obj_drop.GetComponent<AS_BattleDrop>().shadowObject = shadow;
            dropPool.Add(obj_drop);
        }
    }

    /// <summary>
    /// Same as PreloadDrop but for overkill drops: they sit under TopBarRoot on layer 0 and have no
    /// shadow, unlike normal drops.
    /// </summary>
    public void PreloadOverkillDrop(int count)
    {
        GameObject obj_drop = null;
        for (int i = 0; i < count; i++)
        {
            obj_drop = (GameObject)Instantiate(overkillDropPrefab);
            obj_drop.GetComponent<AS_BattleDrop>().battleMain = this;
            obj_drop.name = "dropOverkill";
            obj_drop.layer = 0;
            obj_drop.transform.parent = TopBarRoot.transform;
            overkillDropPool.Add(obj_drop);
        }
    }

    public override void PlayOverkillEffect()
    {
        PlaySound("Mic_Ice01");
        overkillEffectPS.Play();
    }

    /// <summary>
    /// Spawns dropCount normal drops at pos, each starting its drop with the same type and value.
    /// The coin cap is checked once, before the loop: if coinGet is already at
    /// DEFAULT_MAX_COIN_DROP, the whole call is skipped. If not, all dropCount drops still spawn;
    /// for example, with coinGet one below the cap and dropCount 5, five coins appear, but AddMoney
    /// counts only the first pickup.
    /// </summary>
    public override void SpawnDrop(int dropType, int dropValue, int dropCount, Vector3 pos)
    {
        if (dropType == (int)AS_DropType.COIN && coinGet >= DEFAULT_MAX_COIN_DROP)
        {
            AS_Log.Warning("SpawnDrop money over max limit, skip");
            return;
        }

        // Normal drops always pass false here; SpawnOverkillDrop passes true.
        bool isOverkillDrop = false;

        for (int i = 0; i < dropCount; i++)
        {
            GameObject obj_drop = null;
            // A fresh scan runs for each drop, so drops started earlier in this loop are active
            // and are skipped.
            foreach (GameObject item in dropPool)
            {
                if (!item.GetComponent<AS_BattleDrop>().isActive)
                {
                    obj_drop = item;
                    break;
                }
            }

            if (obj_drop == null)
            {
                obj_drop = (GameObject)Instantiate(dropPrefab);
                obj_drop.GetComponent<AS_BattleDrop>().battleMain = this;
                obj_drop.transform.parent = effectHitGroup.transform;
                obj_drop.name = "drop";
                obj_drop.layer = AS_Define.BATTLE_SPRITE_LAYER;
                var shadow = AddShadow(obj_drop);
                obj_drop.GetComponent<AS_BattleDrop>().shadowObject = shadow;
                dropPool.Add(obj_drop);
            }

            obj_drop.GetComponent<AS_BattleDrop>().StartDrop(dropType, dropValue, pos, isOverkillDrop);

            var drop = obj_drop.GetComponent<AS_BattleDrop>();
            // The billboard runs on the drop's dropObject, not on the pooled root, after StartDrop
            // has placed it.
            drop.dropObject.GetComponent<AS_TK2DBillboard>().Calculate();
        }
    }

    /// <summary>
    /// Overkill version of SpawnDrop: it uses overkillDropPool, has no coin cap check and no
    /// billboard step, and creates objects the same way as PreloadOverkillDrop.
    /// </summary>
    public override void SpawnOverkillDrop(int dropType, int dropValue, int dropCount, Vector3 pos)
    {
        bool isOverkillDrop = true;
        for (int i = 0; i < dropCount; i++)
        {
            GameObject obj_drop = null;
            foreach (GameObject item in overkillDropPool)
            {
                if (!item.GetComponent<AS_BattleDrop>().isActive)
                {
                    obj_drop = item;
                    break;
                }
            }

            if (obj_drop == null)
            {
                obj_drop = (GameObject)Instantiate(overkillDropPrefab);
                obj_drop.GetComponent<AS_BattleDrop>().battleMain = this;
                obj_drop.name = "dropOverkill";
                obj_drop.layer = 0;
                obj_drop.transform.parent = TopBarRoot.transform;
                overkillDropPool.Add(obj_drop);
            }

            obj_drop.GetComponent<AS_BattleDrop>().StartDrop(dropType, dropValue, pos, isOverkillDrop);
        }
    }

    /// <summary>
    /// Destroys both drop pools and empties the lists, so GetAllDrop and later spawns only see
    /// objects created from then on.
    /// </summary>
    public void ClearDrop()
    {
        foreach (var item in dropPool)
        {
            Destroy(item);
        }
        dropPool.Clear();

        foreach (var item in overkillDropPool)
        {
            Destroy(item);
        }
        overkillDropPool.Clear();
    }

    /// <summary>
    /// Rebuilds three slot-index lists for side index 0 from scratch: slots whose character can
    /// take SP, slots that can take HP and are not at full HP, and slots whose character is alive.
    /// Empty slots are left out of all three. Other code can pick receivers from these lists.
    /// </summary>
    void BuildGetDropList()
    {
        canGetSPSlotList.Clear();
        canGetHPSlotList.Clear();
        allCharSlotList.Clear();

        int tmpSide = 0;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            GameObject obj_char = charObject[tmpSide, i];
            if (obj_char != null)
            {
                AS_BattleCharacterClass ch = obj_char.GetComponent<AS_BattleCharacterClass>();
                // The three checks are independent, so one slot can appear in any mix of the
                // lists.
                if (ch.CanAddSP())
                {
                    canGetSPSlotList.Add(i);
                }
                if (ch.CanAddHP() && !ch.IsHPFull()) // bug fix, 有些忘了加 IsHPFull
                {
                    canGetHPSlotList.Add(i);
                }
                if (ch.NotDead())
                {
                    allCharSlotList.Add(i);
                }
            }
        }
    }

    /// <summary>
    /// Calls StartGet on every pooled drop of both kinds, whether or not it is active;
    /// AS_BattleDrop decides what that means for an idle drop.
    /// </summary>
    void GetAllDrop()
    {
        foreach (GameObject item in dropPool)
        {
            item.GetComponent<AS_BattleDrop>().StartGet();
        }
        foreach (GameObject item in overkillDropPool)
        {
            item.GetComponent<AS_BattleDrop>().StartGet();
        }
    }

    /// <summary>
    /// The menu may open only outside tutorial state 1, with auto battle off, and with no character
    /// button moving or selected. It also needs the player side's turn in the fighting state, no
    /// player action running, and at least one enemy still alive. Any one failing condition returns
    /// false.
    /// </summary>
    bool CanOpenMenu()
    {
        if (AS_GlobalData.Instance.tutorialState == 1)
        {
            return false;
        }

        if (isAuto || charButtonMoving || charButtonSelected != null ||
            battleState != AS_BattleState.BATTLE_FIGHTING || curSide != AS_Side.PLAYER || !IsNoPlayerAction() || CheckAllEnemyDied())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Pauses the battle and opens the battle menu, filled with quest name, stage and rewards so
    /// far. Stage is shown 1-based: section index 0 shows as stage 1 of maxSection.
    /// </summary>
    public void MenuButton()
    {
        if (!CanOpenMenu())
        {
            return;
        }

        // isTimeStop pauses the battle until BackToGame clears it; enableBattleUI is turned off
        // here and is not turned back on by BackToGame.
        isTimeStop = true;
        enableBattleUI = false;

        AS_BattleMenuClass.CreateUI();
        AS_BattleMenuClass.instance.BattleMain = this;
        AS_BattleMenuClass.instance.Show();
        AS_BattleMenuClass.instance.SetName(AS_QuestPrediction.Instance.ID);
        AS_BattleMenuClass.instance.SetStage(curBattleSectionIndex + 1, AS_QuestPrediction.Instance.maxSection);
        // clay doll
        for (int i = 0; i < 10; i++)
        {
            // Fills exactly ten clay doll slots from typeEggGet in pickup order; unused slots get
            // 0, and entries past the tenth are not shown.
            AS_BattleMenuClass.instance.SetClayDoll(i, i < typeEggGet.Count ? typeEggGet[i] : 0);
        }
        // item
        for (int i = 0; i < 10; i++)
        {
            // Items follow the same ten-slot rule, with empty slots sent as ID 0 and count 0.
            if (i < itemDropList.Count) { AS_BattleMenuClass.instance.SetItem(i, itemDropList[i].itemID, itemDropList[i].count); }
            else { AS_BattleMenuClass.instance.SetItem(i, 0, 0); }
        }
    }

    /// <summary>
    /// Only resumes time; the menu object and enableBattleUI are left to other code.
    /// </summary>
    public void BackToGame()
    {
        isTimeStop = false;
    }

    /// <summary>
    /// Ignored while a character button is moving; otherwise it asks for confirmation, runs
    /// DoBackHome on confirm, and has no cancel action.
    /// </summary>
    public void BackHome()
    {
        if (charButtonMoving)
        {
            return;
        }

        ShowConfirm(string.Empty, ST.sys(920), ST.sys(921), DoBackHome, null);
    }
    /// <summary>
    /// Leaves the battle for the loading scene. Input is disabled and the snapshot deleted first,
    /// so the battle can't go on or be resumed while the scene is torn down.
    /// </summary>
    public void DoBackHome()
    {
        EnablePlayerInput(false);
        DeleteSnapshot();
        
        loadingUI.SetActive(true);

        // ClearScene runs inside try so an exception in cleanup is logged and the scene change
        // still happens.
        try { ClearScene(); }
        catch (Exception e) { Debug.LogError("Exception:" + e.ToString());  }
        // nextScene is set before the load because the loading scene picks the target from it: a
        // battle started from a loaded snapshot goes to the extra boss battle, any other to the
        // normal battle menu.
        if (snapshotLoaded)
        {
            AS_GlobalData.Instance.nextScene = AS_NextScene.EXTRA_BOSS_BATTLE;
        }
        else
        {
            // 普通關卡
            AS_GlobalData.Instance.nextScene = AS_NextScene.NORMAL_BATTLE_MENU;
        }
        Application.LoadLevel("AS_LoadingScene");
    }

    /// <summary>
    /// Same exit as DoBackHome, but it has no confirmation and always sends nextScene to the extra
    /// boss battle, whatever snapshotLoaded says.
    /// </summary>
    public void ErrorBackHome()
    {
        EnablePlayerInput(false);
        DeleteSnapshot();

        loadingUI.SetActive(true);

        try { ClearScene(); }
        catch (Exception e) { Debug.LogError("Exception:" + e.ToString()); }

        AS_GlobalData.Instance.nextScene = AS_NextScene.EXTRA_BOSS_BATTLE;
        Application.LoadLevel("AS_LoadingScene");
    }

    /// <summary>
    /// Sets speedFactor on each direct child of battleBG that has an AS_3DBGLayer; deeper children
    /// and children without it are not touched.
    /// </summary>
    public void SetScrollSpeed(float speedFactor)
    {
        AS_3DBGLayer bgLayer;
        foreach (Transform child in battleBG.transform)
        {
            bgLayer = child.gameObject.GetComponent<AS_3DBGLayer>();
            if (bgLayer != null)
            {
                bgLayer.speedFactor = speedFactor;
            }
        }
    }


    public void StartScrollBG()
    {
        // The Unity bool test on battleBG is false both for null and for a destroyed object, so
        // this returns early in either case.
        if (!battleBG) return; // bug fix, 到 score, exit, 很神秘的清空
        AS_3DBGLayer bgLayer;
        foreach (Transform child in battleBG.transform)
        {
            bgLayer = child.gameObject.GetComponent<AS_3DBGLayer>();
            if (bgLayer != null)
            {
                // Only direct children with an AS_3DBGLayer scroll; the others are skipped.
                bgLayer.StartScroll();
            }
        }
    }
    public void StopScrollBG()
    {
        if (!battleBG) return; // bug fix, 到 score, exit, 很神秘的清空
        AS_3DBGLayer bgLayer;
        foreach (Transform child in battleBG.transform)
        {
            bgLayer = child.gameObject.GetComponent<AS_3DBGLayer>();
            if (bgLayer != null)
            {
                bgLayer.StopScroll();
            }
        }
    }

    /// <summary>
    /// coinGet counts coin pickups, not coin value. Once it reaches DEFAULT_MAX_COIN_DROP, further
    /// money is dropped silently. For example, with 100 money and val 50, the label shows 150 and
    /// the add effect and cashier sound start again.
    /// </summary>
    public void AddMoney(int val)
    {
        if (coinGet < DEFAULT_MAX_COIN_DROP)
        {
            coinGet++;
            battleReward[AS_RewardType.MONEY] += val;
            textMoney.text = "" + battleReward[AS_RewardType.MONEY];
            textMoney.Commit();
            showMoneyAddEffect = true;
            // Setting the timer to zero restarts the money effect even if one is already playing.
            curMoneyAddEffectTime = 0;
            PlaySound("se_cashier");
        }
    }

    /// <summary>
    /// Adds val to the soul reward and updates its label, with no cap and no effect.
    /// </summary>
    public void AddSoul(int val)
    {
        battleReward[AS_RewardType.SOUL] += val;
        textSoul.text = "" + battleReward[AS_RewardType.SOUL];
        textSoul.Commit();
    }

    /// <summary>
    /// eggGet adds val, but typeEggGet gets exactly one entry per call whatever val is. That list
    /// feeds the clay doll slots in MenuButton.
    /// </summary>
    public void AddEgg(int val, int type)
    {
        eggGet += val;
        typeEggGet.Add(type);
        textEgg.text = "" + eggGet;
        textEgg.Commit();
        showEggAddEffect = true;
        curEggAddEffectTime = 0;
    }

    /// <summary>
    /// Adds val to the EXP reward and updates its label, with no cap.
    /// </summary>
    public void AddExp(int val)
    {
        battleReward[AS_RewardType.EXP] += val;
        textExp.text = "" + battleReward[AS_RewardType.EXP];
        textExp.Commit();
    }

    /// <summary>
    /// Adds to the ticket counter only; no label is updated here.
    /// </summary>
    public void AddExTicketGet(int count)
    {
        exTicketGet += count;
    }

    /// <summary>
    /// Only one confirm dialog is tracked: a new call overwrites the callbacks stored by the one
    /// before. The dialog scales in and fills its three text children before being shown.
    /// </summary>
    void ShowConfirm(string msg1, string msg2, string msg3, Action _confirmCallback, Action _cancelCallback)
    {
        confirmCallback = _confirmCallback;
        cancelCallback = _cancelCallback;
        ConfirmFadeInOut.ScaleEffect(0.1f, false);
        ConfirmLayer.transform.Find("Text_1").GetComponent<TextMesh>().text = msg1;
        ConfirmLayer.transform.Find("Text_2").GetComponent<TextMesh>().text = msg2;
        ConfirmLayer.transform.Find("Text_3").GetComponent<TextMesh>().text = msg3;
        ConfirmLayer.SetActive(true);
    }

    /// <summary>
    /// The layer is hidden before the cancel callback runs, so the callback can open another
    /// confirm without it being hidden again. A null callback just closes the dialog.
    /// </summary>
    public void ConfirmCloseButton()
    {
        ConfirmLayer.SetActive(false);
        if(cancelCallback != null)
        {
            cancelCallback();
        }
    }

    /// <summary>
    /// Same order as ConfirmCloseButton: hide first, then run the confirm callback if one was
    /// given.
    /// </summary>
    public void ConfirmButton()
    {
        ConfirmLayer.SetActive(false);
        if (confirmCallback != null)
        {
            confirmCallback();
        }
    }

    public void HideActionHint()
    {
        actionHint.GetComponent<AS_ActionHint>().Hide();
    }

    /// <summary>
    /// When the debug no-hit-sound flag is on, all sounds played through here are muted, not only
    /// hit sounds.
    /// </summary>
    public override void PlaySound(string resName)
    {
        if (AS_GlobalData.Instance.isDebugNoHitSound) return;
        SoundPlayer.GetComponent<AS_SoundPlayer>().Play(resName);
    }

    /// <summary>
    /// Picks the character's voice list for the event type and plays one line from it at random.
    /// Any type not listed uses the attack lines. Nothing plays when character voices are off or
    /// the chosen list is empty.
    /// </summary>
    public override void PlayVoice(int CharID, AS_VoiceType type)
    {
        if (!AS_GlobalData.Instance.CharVoiceEnabled)
        {
            return;
        }     

        List<string> VoiceGroup;
        switch (type)
        {
            case AS_VoiceType.APPEAR: // 召
                VoiceGroup = AS_CharacterTable.Instance.GetCharDefine(CharID).Voice.Appear;
                break;
            case AS_VoiceType.ATTACK: // 攻
                VoiceGroup = AS_CharacterTable.Instance.GetCharDefine(CharID).Voice.Attack;
                break;
            case AS_VoiceType.SKILL: // 技能
                VoiceGroup = AS_CharacterTable.Instance.GetCharDefine(CharID).Voice.Skill;
                break;
            case AS_VoiceType.WIN: // 贏
                VoiceGroup = AS_CharacterTable.Instance.GetCharDefine(CharID).Voice.Win;
                break;
            default:
                VoiceGroup = AS_CharacterTable.Instance.GetCharDefine(CharID).Voice.Attack;
                break;
        }

        
        if (VoiceGroup.Count > 0)
        {
            // Random.Range with int bounds excludes the upper one, so the index runs from 0 to
            // Count - 1.
            VoicePlayer.GetComponent<AS_VoicePlayer>().Play(VoiceGroup[UnityEngine.Random.Range(0, VoiceGroup.Count)], true, false);
        }
        
    }

    /// <summary>
    /// Returns a clip by resource name and caches it in audioClipMap, so each name is loaded from
    /// the asset bundle at most once while it succeeds. The loader component is created on first
    /// use and reused, with Reset run before each Load.
    /// </summary>
    public override UnityEngine.Object LoadSound(string resName)
    {
        UnityEngine.AudioClip clip = null;
        if (!audioClipMap.TryGetValue(resName, out clip))
        {
            AS_AssetsBundleSoundClass loadComp = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
            if (loadComp == null)
            {
                loadComp = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
            }

            loadComp.Reset();
            loadComp.Load(resName);
            clip = loadComp.voiceClip; // 改成使用AS_AssetsBundleSoundClass

            // A failed load returns null and is not cached, so the next call for the same name
            // tries again. A good clip is also handed to the sound player so Play can find it.
            if (clip != null)
            {
                SoundPlayer.GetComponent<AS_SoundPlayer>().AddPreLoadAudioClip(resName, clip);
                audioClipMap.Add(resName, clip);
            }
        }
        return clip;
    }

    /// <summary>
    /// Adds the same skillInstance object to every occupied target slot on side iSide, so all
    /// targets share one instance. Empty slots are skipped, and an empty list does nothing.
    /// </summary>
    public void AddSkillInstanceByTargetList(List<int> targetSlotList, AS_Side iSide, AS_SupportInstance skillInstance)
    {
        if (targetSlotList.Count > 0)
        {
            foreach (int slotIndex in targetSlotList)
            {
                if (charObject[(int)iSide, slotIndex] != null)
                {
                    charObject[(int)iSide, slotIndex].GetComponent<AS_BattleCharacterClass>().AddSuperSkillInstance(skillInstance);
                }
            }
        }
    }

    /// <summary>
    /// Any side other than PLAYER goes to the enemy list.
    /// </summary>
    public override void AddSuperSkillInstance(AS_Side side, AS_SupportInstance skillInstance)
    {
        if (side == AS_Side.PLAYER)
        {
            playerSuperSkillInstanceList.Add(skillInstance);
        }
        else
        {
            enemySuperSkillInstanceList.Add(skillInstance);
        }
    }

    /// <summary>
    /// Moves each super-skill instance of the side on by one turn and drops the ones that expire.
    /// Expired entries are collected first and removed after the loop, because removing from a List
    /// while a foreach runs over it throws.
    /// </summary>
    void SuperSkillInstanceAddTurn(AS_Side side)
    {
        List<AS_SupportInstance> skillInstanceList = null;
        if (side == AS_Side.PLAYER)
        {
            skillInstanceList = playerSuperSkillInstanceList;
        }
        else
        {
            skillInstanceList = enemySuperSkillInstanceList;
        }

        List<AS_SupportInstance> skillInstanceToRemove = new List<AS_SupportInstance>();
        foreach (AS_SupportInstance inst in skillInstanceList)
        {
            inst.AddTurn(1);
            if (inst.IsExpired())
            {
                skillInstanceToRemove.Add(inst);
            }
        }
        
        foreach (AS_SupportInstance inst in skillInstanceToRemove)
        {
            skillInstanceList.Remove(inst);
        }
    }

    /// <summary>
    /// Same two-pass removal as SuperSkillInstanceAddTurn, but turn counts don't change; only
    /// instances that report section expiry are dropped.
    /// </summary>
    void SuperSkillInstanceSectionExpired(AS_Side side)
    {
        List<AS_SupportInstance> skillInstanceList = null;
        if (side == AS_Side.PLAYER)
        {
            skillInstanceList = playerSuperSkillInstanceList;
        }
        else
        {
            skillInstanceList = enemySuperSkillInstanceList;
        }

        List<AS_SupportInstance> skillInstanceToRemove = new List<AS_SupportInstance>();
        foreach (AS_SupportInstance inst in skillInstanceList)
        {
            if (inst.IsSectionExpired())
            {
                skillInstanceToRemove.Add(inst);
            }
        }

        foreach (AS_SupportInstance inst in skillInstanceToRemove)
        {
            skillInstanceList.Remove(inst);
        }
    }

    /// <summary>
    /// Clears super-skill instances on every character of the side, dead ones included. Only living
    /// characters then get their stats recalculated and their buff icons updated.
    /// </summary>
    public void ClearCharacterSuperSkillInstance(AS_Side _side)
    {
        int tmpSide = (int)_side;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[tmpSide, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[tmpSide, i].GetComponent<AS_BattleCharacterClass>();
                ch.ClearSuperSkillInstance();
                if (ch.NotDead())
                {
                    ch.FinalizeAttribute();
                    UpdateBuffIcon(ch);
                }
            }
        }
    }

    /// <summary>
    /// Marks each of the side's listed instances as expired but leaves them in the list; the
    /// per-turn and per-section passes remove entries by their own expiry checks.
    /// </summary>
    public override void RemoveAllSkill(AS_Side side)
    {
        List<AS_SupportInstance> list = null;
        if (side == AS_Side.PLAYER)
        {
            list = playerSuperSkillInstanceList;
        }
        else
        {
            list = enemySuperSkillInstanceList;
        }

        foreach (AS_SupportInstance inst in list)
        {
            inst.SetExpired();
        }

        // 切斷所有角色身上的 super skill instance, 強制移除，會直接消失。
        // 接著重算所有角色的能力值
        ClearCharacterSuperSkillInstance(side);
    }

    #region terrainState


    /// <summary>
    /// Removes the terrain in one slot of the side: stops its effect, clears the instance and
    /// effect entries, and then recalculates the living character in that slot. The slot is not
    /// range-checked, and an empty slot does nothing.
    /// </summary>
    public override void RemoveTerrain(AS_Side side, int slot)
    {
        AS_TerrainStateInstance[] instArray = null;
        GameObject[] objArray = null;
        AS_TerrainStateInstance inst = null;
        if (side == AS_Side.PLAYER)
        {
            instArray = playerTerrainStateInstanceArray;
            objArray = playerTerrainStateObject;
        }
        else
        {
            instArray = enemyTerrainStateInstanceArray;
            objArray = enemyTerrainStateObject;
        }

        if (instArray[slot] != null)
        {
            StopEffectObject(objArray[slot]);
            instArray[slot] = null;
            objArray[slot] = null;
            // 重新計算有此地形的角色 能力值
            if (charObject[(int)side, slot] != null)
            {
                AS_BattleCharacterClass ch = charObject[(int)side, slot].GetComponent<AS_BattleCharacterClass>();
                if (ch.NotDead())
                {
                    ch.FinalizeAttribute();
                    UpdateBuffIcon(ch);
                }
            }
        }
    }

    /// <summary>
    /// Runs the RemoveTerrain steps on every occupied terrain slot of the side, so each affected
    /// living character is recalculated once.
    /// </summary>
    public override void RemoveAllTerrain(AS_Side side)
    {
        AS_TerrainStateInstance[] instArray = null;
        GameObject[] objArray = null;
        if (side == AS_Side.PLAYER)
        {
            instArray = playerTerrainStateInstanceArray;
            objArray = playerTerrainStateObject;
        }
        else
        {
            instArray = enemyTerrainStateInstanceArray;
            objArray = enemyTerrainStateObject;
        }

        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (instArray[i] == null)
            {                
                continue;
            }

            StopEffectObject(objArray[i]);
            instArray[i] = null;
            objArray[i] = null;

            // 重新計算有此地形的角色 能力值
            if (charObject[(int)side, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[(int)side, i].GetComponent<AS_BattleCharacterClass>();
                if (ch.NotDead())
                {
                    ch.FinalizeAttribute();
                    UpdateBuffIcon(ch);
                }
            }            
        }
    }

    /// <summary>
    /// Removes only terrain whose buff state type shares at least one bit with ALL_NEGATIVE_STATE.
    /// A type of 0, or one with only bits outside that mask, is kept. For example, a type whose
    /// bits all lie outside the mask ANDs to 0 and is skipped.
    /// </summary>
    public override void RemoveAllNegativeTerrain(AS_Side side)
    {
        AS_TerrainStateInstance[] instArray = null;
        GameObject[] objArray = null;
        if (side == AS_Side.PLAYER)
        {
            instArray = playerTerrainStateInstanceArray;
            objArray = playerTerrainStateObject;
        }
        else
        {
            instArray = enemyTerrainStateInstanceArray;
            objArray = enemyTerrainStateObject;
        }

        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (instArray[i] == null)
            {
                continue;
            }
            if (instArray[i].GetBuffStateType() == 0 ||
                (instArray[i].GetBuffStateType() & AS_Modifier.ALL_NEGATIVE_STATE) == 0)
            {
                continue;
            }            

            StopEffectObject(objArray[i]);
            instArray[i] = null;
            objArray[i] = null;

            // 重新計算有此地形的角色 能力值
            if (charObject[(int)side, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[(int)side, i].GetComponent<AS_BattleCharacterClass>();
                if (ch.NotDead())
                {
                    ch.FinalizeAttribute();
                    UpdateBuffIcon(ch);
                }
            }
        }
    }

    // 重新計算自己身上的技能 for self-side-caused-modify-skill 
    public void RecalculateAttribute(int iSide, int iSlot)
    {
        if (charObject[iSide, iSlot] != null)
        {
            AS_BattleCharacterClass ch = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
            if (ch.NotDead())
            {
                ch.FinalizeAttribute();
                UpdateBuffIcon(ch);
            }
        }
    }


    /// <summary>
    /// Recalculates every living character of the side, with no turn or section skill step before
    /// it.
    /// </summary>
    public void RecalculateAttribute(AS_Side _side)
    {
        int tmpSide = (int)_side;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[tmpSide, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[tmpSide, i].GetComponent<AS_BattleCharacterClass>();
                if (ch.NotDead())
                {
                    ch.FinalizeAttribute();
                    UpdateBuffIcon(ch);
                }
            }
        }
    }

    /// <summary>
    /// ApplyTurnSkill runs before FinalizeAttribute, so the final stats include this turn's skill
    /// effects. Dead characters are skipped.
    /// </summary>
    public void TurnRecalculateAttribute(AS_Side _side)
    {
        int tmpSide = (int)_side;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[tmpSide, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[tmpSide, i].GetComponent<AS_BattleCharacterClass>();
                if (ch.NotDead())
                {
                    ch.ApplyTurnSkill();
                    ch.FinalizeAttribute();
                    UpdateBuffIcon(ch);
                }
            }
        }
    }

    /// <summary>
    /// Applies section skills to living characters and updates icons, but doesn't call
    /// FinalizeAttribute; the final stats come from a later recalculation.
    /// </summary>
    public void SectionRecalculateAttribute(AS_Side _side)
    {
        int tmpSide = (int)_side;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[tmpSide, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[tmpSide, i].GetComponent<AS_BattleCharacterClass>();
                if (ch.NotDead())
                {
                    ch.ApplySectionSkill();
                    UpdateBuffIcon(ch);
                }
            }
        }
    }

    /// <summary>
    /// Drops turn-expired skill instances from every character of the side, dead ones included, and
    /// updates their icons.
    /// </summary>
    public void TurnRemoveExpiredSkillInstance(AS_Side _side)
    {
        int tmpSide = (int)_side;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[tmpSide, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[tmpSide, i].GetComponent<AS_BattleCharacterClass>();
                ch.RemoveExpiredSkillInstance();
                UpdateBuffIcon(ch);
            }
        }
    }

    /// <summary>
    /// Section version of TurnRemoveExpiredSkillInstance; it also covers dead characters.
    /// </summary>
    public void SectionRemoveExpiredSkillInstance(AS_Side _side)
    {
        int tmpSide = (int)_side;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[tmpSide, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[tmpSide, i].GetComponent<AS_BattleCharacterClass>();
                ch.RemoveSectionExpiredSkillInstance();
                UpdateBuffIcon(ch);
            }
        }
    }

    /// <summary>
    /// Runs the side's terrain launchers for the current section turn. A launcher is skipped before
    /// its startTurn, and a non-repeating one is skipped on any turn after it. Each launcher still
    /// eligible lowers its counter by one and fires only when the counter reaches zero or less.
    /// After firing, the counter goes back to coolDown. For example, a repeating launcher with
    /// coolDown 3 whose counter reaches 0 fires, then waits two turns and fires on the third.
    /// </summary>
    public void TurnLaunchTerrainState(AS_Side side)
    {
        // ref: void BattleLimitSectionRelatedSkillEnd(int tmpSide)
        List<AS_TerrainStateLauncher> list = null;
        AS_TerrainStateInstance[] instArray = null;
        GameObject[] objArray = null;
        if (side == AS_Side.PLAYER)
        {
            list = playerTerrainStateLauncherList;
            instArray = playerTerrainStateInstanceArray;
            objArray = playerTerrainStateObject;
        }
        else
        {
            list = enemyTerrainStateLauncherList;
            instArray = enemyTerrainStateInstanceArray;
            objArray = enemyTerrainStateObject;
        }

        // Marks the slots touched by any launcher this turn, so effects and stats are refreshed
        // once per slot after all launchers have run.
        bool[] slotNeedUpdateArray = new bool[AS_BattleDefine.MAX_BATTLE_SLOT];

        foreach (AS_TerrainStateLauncher launcher in list)
        {
            if (AS_GlobalData.Instance.sectionTurnCount < launcher.startTurn)
            {
                continue;
            }

            // A non-repeating launcher can fire only if its counter reaches zero on startTurn
            // itself; later turns skip it.
            if (!launcher.isRepeat && AS_GlobalData.Instance.sectionTurnCount > launcher.startTurn)
            {
                continue;
            }

            launcher.coolDownCounter--;
            if (launcher.coolDownCounter > 0)
            {
                continue;
            }

            // 可以發動
            if (launcher.ID <= 0)
            {
                // A launcher with ID zero or less still had its counter lowered above, but it is
                // not reset here.
                continue;
            }

            AS_TerrainStateDefine def = AS_TerrainStateTable.Instance.Find(launcher.ID);
            if (def.randomPos == 0)
            {
                for (int i = 0; i < def.posList.Count; i++)
                {
                    // posList holds 1-based slot numbers, so entry 1 is slot index 0. A new
                    // instance replaces any terrain already in that slot.
                    int index = def.posList[i] - 1;// startup from 1 to make sense
                    instArray[index] = new AS_TerrainStateInstance(def.ID);
                    slotNeedUpdateArray[index] = true;
                }                
            }
            else
            {
                for (int i = 0; i < def.randomPos; i++)
                {
                    // Random picks are made with replacement, so the same slot can be chosen
                    // twice. For example, randomPos 2 over posList {1, 3, 5} can pick 3 twice and
                    // fill only slot index 2.
                    int index = UnityEngine.Random.Range(0, def.posList.Count);
                    index = def.posList[index] - 1; // startup from 1 to make sense
                    instArray[index] = new AS_TerrainStateInstance(def.ID);
                    slotNeedUpdateArray[index] = true;
                }
            }

            launcher.coolDownCounter = launcher.coolDown;
        }

        // update visual
        UpdateTerrainStateEffect(side, slotNeedUpdateArray, instArray, objArray);
    }

    /// <summary>
    /// After a snapshot load, marks each slot that holds terrain with a nonzero ID and rebuilds its
    /// effect and character stats; no launcher runs here.
    /// </summary>
    public void RestoreTerrainStateEffectAfterSnapshot(AS_Side side)
    {
        // ref: void BattleLimitSectionRelatedSkillEnd(int tmpSide)
        List<AS_TerrainStateLauncher> list = null;
        AS_TerrainStateInstance[] instArray = null;
        GameObject[] objArray = null;
        if (side == AS_Side.PLAYER)
        {
            list = playerTerrainStateLauncherList;
            instArray = playerTerrainStateInstanceArray;
            objArray = playerTerrainStateObject;
        }
        else
        {
            list = enemyTerrainStateLauncherList;
            instArray = enemyTerrainStateInstanceArray;
            objArray = enemyTerrainStateObject;
        }

        bool[] slotNeedUpdateArray = new bool[AS_BattleDefine.MAX_BATTLE_SLOT];
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (instArray[i] != null && instArray[i].ID != 0)
            {
                slotNeedUpdateArray[i] = true;
            }
        }

        // update visual
        UpdateTerrainStateEffect(side, slotNeedUpdateArray, instArray, objArray);
    }

    /// <summary>
    /// Copies each player launcher's cooldown counter from the snapshot by list index. Each index
    /// has its own try, so a bad entry is logged and the others are still restored. The enemy
    /// launchers are not handled here.
    /// </summary>
    public void RestorePlayerTerrainStateLauncherAfterSnapshot()
    {
        for (int i = 0; i < playerTerrainStateLauncherList.Count; i++)
        {
            try
            {
                playerTerrainStateLauncherList[i].coolDownCounter = snapshot.playerTerrainStateLauncherList[i].coolDownCounter;
            }
            catch (Exception e)
            {
                AS_Log.Error("ERROR: RestorePlayerTerrainStateLauncherAfterSnapshot index:" + i);
                AS_Log.Error(e.ToString());
            }
            
        }
    }

    /// <summary>
    /// Places one terrain state on the side right away, with no launcher, turn or cooldown check.
    /// Slots are chosen by the same fixed or random rules as in TurnLaunchTerrainState. An ID of
    /// zero or less does nothing.
    /// </summary>
    public override void LaunchTerrainState(AS_Side side, int terrainStateID)
    {
        if (terrainStateID <= 0)
        {
            return;
        }

        AS_TerrainStateInstance[] instArray = null;
        GameObject[] objArray = null;
        if (side == AS_Side.PLAYER)
        {
            instArray = playerTerrainStateInstanceArray;
            objArray = playerTerrainStateObject;
        }
        else
        {
            instArray = enemyTerrainStateInstanceArray;
            objArray = enemyTerrainStateObject;
        }

        bool[] slotNeedUpdateArray = new bool[AS_BattleDefine.MAX_BATTLE_SLOT];

        AS_TerrainStateDefine def = AS_TerrainStateTable.Instance.Find(terrainStateID);
        if (def.randomPos == 0)
        {
            for (int i = 0; i < def.posList.Count; i++)
            {
                int index = def.posList[i] - 1;// startup from 1 to make sense
                instArray[index] = new AS_TerrainStateInstance(def.ID);
                slotNeedUpdateArray[index] = true;
            }
        }
        else
        {
            for (int i = 0; i < def.randomPos; i++)
            {
                int index = UnityEngine.Random.Range(0, def.posList.Count);
                index = def.posList[index] - 1; // startup from 1 to make sense
                instArray[index] = new AS_TerrainStateInstance(def.ID);
                slotNeedUpdateArray[index] = true;
            }
        }

        // update visual
        UpdateTerrainStateEffect(side, slotNeedUpdateArray, instArray, objArray);
    }

    /// <summary>
    /// Refreshes each marked slot. The old effect is stopped first. A new effect is spawned only
    /// when the slot holds terrain with an effect file, placed at the character base position plus
    /// 1.9 on Z. Then the living character in that slot is recalculated. A marked slot with no
    /// terrain just ends up with no effect.
    /// </summary>
    void UpdateTerrainStateEffect(AS_Side side, bool[] updatedArray, AS_TerrainStateInstance[] instArray, GameObject[] objArray)
    {
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (!updatedArray[i])
            {
                continue;
            }

            if (objArray[i] != null)
            {
                StopEffectObject(objArray[i]);
                objArray[i] = null;
            }

            if (instArray[i] != null && instArray[i].terrainStateDefine.effectFile != string.Empty)
            {
                GameObject obj_effect = SpawnParticle(instArray[i].terrainStateDefine.effectFile, true);
                obj_effect.transform.position = charBasePos[(int)side, i] + new Vector3(0, 0, 1.9f);
                objArray[i] = obj_effect;
                StartParticle(obj_effect, true, true);
            }

            // 重新計算有此地形的角色 能力值
            if (charObject[(int)side, i] != null)
            {
                AS_BattleCharacterClass ch = charObject[(int)side, i].GetComponent<AS_BattleCharacterClass>();
                if (ch.NotDead())
                {
                    ch.FinalizeAttribute();
                    UpdateBuffIcon(ch);
                }
            }
        }
    }

    /// <summary>
    /// Moves each terrain on the side on by one turn. Terrain that expires is cleared along with
    /// its effect, and the living character on that slot is recalculated at once; terrain that is
    /// not expired is not recalculated here.
    /// </summary>
    void TerrainStateInstanceAddTurn(AS_Side side)
    {
        AS_TerrainStateInstance[] instArray = null;
        GameObject[] objArray = null;
        if (side == AS_Side.PLAYER)
        {
            instArray = playerTerrainStateInstanceArray;
            objArray = playerTerrainStateObject;
        }
        else
        {
            instArray = enemyTerrainStateInstanceArray;
            objArray = enemyTerrainStateObject;
        }

        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (instArray[i] == null)
            {
                continue;
            }

            instArray[i].AddTurn(1);
            if (instArray[i].IsExpired())
            {
                StopEffectObject(objArray[i]);
                instArray[i] = null;
                objArray[i] = null;

                // 重新計算有此地形的角色 能力值
                if (charObject[(int)side, i] != null)
                {
                    AS_BattleCharacterClass ch = charObject[(int)side, i].GetComponent<AS_BattleCharacterClass>();
                    if (ch.NotDead())
                    {
                        ch.FinalizeAttribute();
                        UpdateBuffIcon(ch);
                    }
                }
            }
        }


    }

    #endregion


}
