/*
 * Battle-screen helpers for item use and the item info panel, effect stopping, the player team's
 * element and race lists, the money and egg pulse effects, snapshot files, the live battle start,
 * the item icon bundle, boss damage tracking and turn counting. itemCarry, itemUsed and itemButton
 * are indexed in parallel by carry slot, and charObject is indexed as [side, slot], with side 0
 * read as the player team and side 1 as the enemies. BuildMemberElementList has to run before
 * HaveMemberElement, because it allocates the array that HaveMemberElement reads.
 * FindRaidBossDamage keeps the previous total in lastBossDamage so that each call adds only the
 * new increment to checkNumber2.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
    public static float ELEMENT_EFFECT_TIME = 1.6f;
    public static float ELEMENT_EFFECT_START_HIDE = 0.8f;
    public static float ELEMENT_EFFECT_HIDE_TIME = 0.8f;
    private static readonly string[] bubbleName = new string[] { "bubbleNormal", "bubbleShout" };
    /// <summary>
    /// Index 0 is empty, so an element value from 1 to 5 picks its sprite directly, the same 1..5
    /// range that BuildMemberElementList indexes.
    /// </summary>
    private static readonly string[] ElementSpriteName = new string[] { string.Empty, "ElementC-fire-s", "ElementC-water-s", "ElementC-wind-s", "ElementC-light-s", "ElementC-dark-s" };

    /// <summary>
    /// Appended to Application.persistentDataPath in DeleteSnapshot, so the leading slash supplies
    /// the path separator.
    /// </summary>
    public static string SNAPSHOT_FILENAME = "/AS_TempData2.dat";

    /// <summary>
    /// Returns false when the prediction forbids items, when no slot carries itemID, or when the
    /// first matching slot has count 0. The loop breaks at the first match, so a later slot with
    /// the same ID is never used. Example: slot 2 holds the item with count 1, so count drops to 0,
    /// itemUsed[2] becomes 1, the button shows 0, and the call returns true; a second call returns
    /// false.
    /// </summary>
    private bool UseItem(int itemID)
    {
        if (AS_QuestPrediction.Instance.noItem)
        {
            return false;
        }

        bool result = false;
        for (int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; i++)
        {
            if (this.itemCarry[i].itemID == itemID)
            {
                if (this.itemCarry[i].count > 0)
                {
                    this.itemCarry[i].count--;
                    this.itemUsed[i]++;
                    AS_BattleItemClass component = this.itemButton[i].GetComponent<AS_BattleItemClass>();
                    component.SetCount(this.itemCarry[i].count);
                    result = true;
                }
                break;
            }
        }
        return result;
    }

    public tk2dSpriteCollectionData GetItemSpriteCollection()
    {
        return this.itemSpriteCollection;
    }

    public void SetItemOverlay()
    {
        this.itemOverlay.SetActive(true);
    }

    public void UnsetItemOverlay()
    {
        this.itemOverlay.SetActive(false);
    }

    /// <summary>
    /// Returns false and leaves the panel untouched when the item definition is missing or no
    /// button is selected. The count shown comes from the selected button, not from itemID. Text
    /// IDs are offsets of the item ID: item 12 reads name 100012 and description 200012.
    /// </summary>
    private bool UpdateItemInfo(int itemID)
    {
        AS_ItemDefine aS_ItemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
        if (aS_ItemDefine != null && this.itemButtonSelected != null)
        {
            GameObject gameObject = this.InfoLayer.transform.Find("BGFrame").gameObject;
            gameObject.transform.Find("Count").GetComponent<tk2dTextMesh>().text = Convert.ToString(this.itemButtonSelected.itemCount);
            Transform transform = gameObject.transform.Find("Name");
            TextMesh component = transform.GetComponent<TextMesh>();
            component.text = ST.s(100000 + aS_ItemDefine.ID);
            gameObject.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(aS_ItemDefine.icon, 0);
            AS_Localization localization = AS_ProjectSetting.Instance.localization;
            // TW localization shrinks the font to 11 and wraps at 17 instead of 16.
            if (localization == AS_Localization.TW)
            {
                TextMesh component2 = gameObject.transform.Find("Dec").GetComponent<TextMesh>();
                component2.characterSize = 11f;
                component2.text = ST.s(200000 + aS_ItemDefine.ID).LimitMultiLine(17);
            }
            else
            {
                gameObject.transform.Find("Dec").GetComponent<TextMesh>().text = ST.s(200000 + aS_ItemDefine.ID).LimitMultiLine(16);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// On success the panel slides from 320 to -150. Otherwise it slides back out, as HideItemInfo
    /// does, so stale contents are not left on screen.
    /// </summary>
    private void ShowItemInfo(int itemID)
    {
        if (this.UpdateItemInfo(itemID))
        {
            this.InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(320f, -150f, UIFadeInOut.DefSpeed, false);
        }
        else
        {
            this.InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-150f, 320f, UIFadeInOut.DefSpeed, false);
        }
    }

    private void HideItemInfo()
    {
        this.InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-150f, 320f, UIFadeInOut.DefSpeed, false);
    }

    /// <summary>
    /// The shadow is parented to the object, offset 0.1 toward the camera on local z and tilted 280
    /// degrees about x.
    /// </summary>
    private GameObject AddShadow(GameObject newObject)
    {
        GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(this.shadowPrefab);
        gameObject.transform.parent = newObject.transform;
        gameObject.transform.localPosition = new Vector3(0f, 0f, -0.1f);
        gameObject.transform.localRotation = Quaternion.Euler(280f, 0f, 0f);
        return gameObject;
    }

    public override void UpdateBuffIcon(AS_BattleCharacterClass battleChar)
    {
        if (battleChar.buffIconObject != null)
        {
            battleChar.buffIconObject.GetComponent<AS_ModifierIconClass>().SetState(battleChar.buffState);
        }
    }

    /// <summary>
    /// Stops whichever particle or effect component is present. Reparenting under effectGroup
    /// detaches the effect from the character's transform, so it no longer follows or shares the
    /// lifetime of that character's hierarchy.
    /// </summary>
    public override void StopBodyEffectObject(GameObject effectObject)
    {
        AS_BattleEffectParticle component = effectObject.GetComponent<AS_BattleEffectParticle>();
        if (component != null)
        {
            component.Stop();
        }
        AS_BattleEffect component2 = effectObject.GetComponent<AS_BattleEffect>();
        if (component2 != null)
        {
            component2.Stop();
        }
        if (this.effectGroup != null)
        {
            effectObject.transform.parent = this.effectGroup.transform;
        }
    }

    public override void StopEffectObject(GameObject effectObject)
    {
        AS_BattleEffectParticle component = effectObject.GetComponent<AS_BattleEffectParticle>();
        if (component != null)
        {
            component.Stop();
        }
        AS_BattleEffect component2 = effectObject.GetComponent<AS_BattleEffect>();
        if (component2 != null)
        {
            component2.Stop();
        }
    }

    public override void BuildMemberElementList()
    {
        // Six entries so the element value is the index; entry 0 is never set by the loop and
        // keeps the default false of a new array.
        this.memberElementExist = new bool[6];
        for (int i = 1; i <= 5; i++)
        {
            this.memberElementExist[i] = false;
        }
        // Only side 0 is scanned, and only element1 of each member is recorded.
        int num = 0;
        for (int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; j++)
        {
            if (this.charObject[num, j] != null)
            {
                AS_BattleCharacterClass component = this.charObject[num, j].GetComponent<AS_BattleCharacterClass>();
                this.memberElementExist[(int)component.element1] = true;
            }
        }
    }

    public override bool HaveMemberElement(AS_Element element)
    {
        // Indexes the array built by BuildMemberElementList, so that method must run first.
        return this.memberElementExist[(int)element];
    }

    public override void BuildMemberRaceList()
    {
        // A race2 of 0 is treated as having no second race and is not added.
        this.memberRaceSet.Clear();
        int num = 0;
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (this.charObject[num, i] != null)
            {
                AS_BattleCharacterClass component = this.charObject[num, i].GetComponent<AS_BattleCharacterClass>();
                this.memberRaceSet.Add(component.race);
                if (component.race2 != 0)
                {
                    this.memberRaceSet.Add(component.race2);
                }
            }
        }
    }

    public override int GetMemberRaceCount()
    {
        return this.memberRaceSet.Count;
    }

    public void EnableBattleUI(bool isEnable)
    {
        this.enableBattleUI = isEnable;
    }

    private void InitNextSection()
    {
        // Without section skill keeping, every super skill instance on both sides is discarded.
        // With it, only player instances are aged by one section and the expired ones are removed;
        // enemy instances are left as they are.
        if (!AS_GlobalData.Instance.sectionKeepSkillEnabled)
        {
            this.playerSuperSkillInstanceList.Clear();
            this.enemySuperSkillInstanceList.Clear();
            this.ClearCharacterSuperSkillInstance(AS_Side.Player);
            this.ClearCharacterSuperSkillInstance(AS_Side.Enemy);
        }
        else
        {
            this.SuperSkillInstanceSectionExpired(AS_Side.Player);
            this.SectionRemoveExpiredSkillInstance(AS_Side.Player);
        }
        // Clears the remembered enemy slot so the next section starts with none.
        lastValidEnemySlot = -1;
    }

    /// <summary>
    /// Per-frame pulse: sin(pi*t/T) rises from 0 to 1 and back to 0 over SHOW_ADD_EFFECT_TIME. At t
    /// = T/2 the icon is scaled 2x and the text 1.5x. Clamping t to T makes the last frame use
    /// sin(pi), about 0, so both return close to their original scale before the flag stops
    /// updates.
    /// </summary>
    private void UpdateMoneyAddEffect()
    {
        if (this.showMoneyAddEffect)
        {
            this.curMoneyAddEffectTime += Time.deltaTime;
            if (this.curMoneyAddEffectTime >= SHOW_ADD_EFFECT_TIME)
            {
                this.curMoneyAddEffectTime = SHOW_ADD_EFFECT_TIME;
                this.showMoneyAddEffect = false;
            }
            float num = Mathf.Sin(3.14159274f * this.curMoneyAddEffectTime / SHOW_ADD_EFFECT_TIME);
            this.iconMoney.transform.localScale = this.originalIconMoneyScale * (1f + 1f * num);
            this.textMoney.transform.localScale = this.originalTextMoneyScale * (1f + 0.5f * num);
        }
    }

    /// <summary>
    /// Same pulse as the money effect, applied to the egg icon and text with their own timer and
    /// flag.
    /// </summary>
    private void UpdateEggAddEffect()
    {
        if (this.showEggAddEffect)
        {
            this.curEggAddEffectTime += Time.deltaTime;
            if (this.curEggAddEffectTime >= SHOW_ADD_EFFECT_TIME)
            {
                this.curEggAddEffectTime = SHOW_ADD_EFFECT_TIME;
                this.showEggAddEffect = false;
            }
            float num = Mathf.Sin(3.14159274f * this.curEggAddEffectTime / SHOW_ADD_EFFECT_TIME);
            this.iconEgg.transform.localScale = this.originalIconEggScale * (1f + 1f * num);
            this.textEgg.transform.localScale = this.originalTextEggScale * (1f + 0.5f * num);
        }
    }

    /// <summary>
    /// Each file is deleted in its own try block, so a failure on the prediction save still lets
    /// the snapshot file be removed. Errors are logged, not rethrown.
    /// </summary>
    private void DeleteSnapshot()
    {
        string path = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
        try
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            AS_Log.Error("error " + ex);
        }
        path = Application.persistentDataPath + AS_BattleMainClass.SNAPSHOT_FILENAME;
        try
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
        catch (Exception ex2)
        {
            AS_Log.Error("error " + ex2);
        }
    }

    private void LiveBattleStartClick()
    {
        // Fresh battle: both sides run in, the first-meet state starts at time 0 and the boss
        // panel appears.
        if (!this.snapshotLoaded)
        {
            this.SetAllCharRun(0, true);
            this.SetAllCharRun(1, true);
            this.battleState = AS_BattleState.BATTLE_FIRST_MEET;
            this.stateTime = 0f;
            this.startPanel.GetComponent<AS_BossPanel>().Show();
        }
        else
        {
            // Restored from snapshot: both groups snap to the origin, stop running, and the
            // first-meet intro is skipped for a new section.
            this.charGroup.transform.position = new Vector3(0f, 0f, 0f);
            this.enemyGroup.transform.position = new Vector3(0f, 0f, 0f);
            this.SetAllCharRun(1, false);
            this.SetAllCharRun(0, false);
            this.battleState = AS_BattleState.BATTLE_NEW_SECTION;
            this.stateTime = 0f;
        }
    }

    private struct CharInfoWindowIndices
    {
        public int currentIdx;
        public int nextIdx;
        public int prevIdx;
    }

    /// <summary>
    /// Coroutine. When cache loading is on, it waits for Caching.ready before loading through the
    /// cache with version 1. On error it only logs, so itemSpriteCollection keeps its previous
    /// value and GetItemSpriteCollection returns that value until a load succeeds.
    /// </summary>
    private IEnumerator LoadItemSprite()
    {
        WWW www = null;
        string url = "file://" + Application.persistentDataPath + "/Other/" + "ItemIconSpriteCollection" + ".unity3d";
        if (AS_GlobalData.Instance.LoadFromCache)
        {
            while ((!Caching.ready))
            {
                yield return null;
            }
        }

        www = ((!AS_GlobalData.Instance.LoadFromCache) ? new WWW(url) : WWW.LoadFromCacheOrDownload(url, 1));
        yield return www;
        if ((!string.IsNullOrEmpty(www.error)))
        {
            AS_Log.Log("Error or time out : " + www.error);
        }
        else
        {
            if (www.assetBundle != null)
            {
                this.itemSpriteCollection = ((GameObject)www.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData>();
                // Unload(false) releases the bundle but keeps the loaded sprite collection usable.
                www.assetBundle.Unload(false);
            }
        }

        www.Dispose();
        www = null;
    }

    private void FindRaidBossDamage()
    {
        // The previous total is saved before the reset, so the increment can be computed at the
        // end.
        this.lastBossDamage = AS_GlobalData.Instance.bossDamage;
        AS_GlobalData.Instance.bossDamage = 0;
        // With a raid boss ID, the enemy side is searched for that character. The baseline is
        // raidBossHP, or MaxHP when raidBossHP is 0 or less. Example: baseline 10000 and HP 7000
        // give damage 3000; a negative result is clamped to 0.
        if (AS_QuestPrediction.Instance.bossCharID != 0)
        {
            for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
            {
                if (this.charObject[1, i] != null)
                {
                    AS_BattleCharacterClass component = this.charObject[1, i].GetComponent<AS_BattleCharacterClass>();
                    if (component && component.charID == AS_QuestPrediction.Instance.bossCharID)
                    {
                        int num = AS_QuestPrediction.Instance.raidBossHP;
                        if (AS_QuestPrediction.Instance.raidBossHP <= 0)
                        {
                            num = component.MaxHP;
                        }
                        AS_GlobalData.Instance.bossDamage = num - component.HP;
                        if (AS_GlobalData.Instance.bossDamage < 0)
                        {
                            AS_GlobalData.Instance.bossDamage = 0;
                        }
                        break;
                    }
                }
            }
        }
        else if (this.IsBossSection())
        {
            if (this.charObject[1, 4] != null)
            {
                AS_BattleCharacterClass component2 = this.charObject[1, 4].GetComponent<AS_BattleCharacterClass>();
                if (component2)
                {
                    int maxHP = component2.MaxHP;
                    AS_GlobalData.Instance.bossDamage = maxHP - component2.HP;
                    if (AS_GlobalData.Instance.bossDamage < 0)
                    {
                        AS_GlobalData.Instance.bossDamage = 0;
                    }
                }
            }
        }
        if (AS_GlobalData.Instance.bossDamage > 0)
        {
            try
            {
                // Records the growth since the last call. Example: last 3000, now 5000, so 2000 is
                // appended. Once the list reaches CHECK_NUMBER_2_LIMIT, further increments are
                // summed into the last entry instead of growing the list.
                int item = AS_GlobalData.Instance.bossDamage - this.lastBossDamage;
                if (AS_GlobalData.Instance.checkNumber2.Count >= AS_BattleMainClass.CHECK_NUMBER_2_LIMIT)
                {
                    List<int> checkNumber = AS_GlobalData.Instance.checkNumber2;
                    checkNumber[checkNumber.Count - 1] += item;
                }
                else
                {
                    AS_GlobalData.Instance.checkNumber2.Add(item);
                }
            }
            catch (Exception ex)
            {
                AS_Log.Error("Modify checkNumber2 error: " + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Advances the overall and per-section turn counters, then adds one aliveTurn to each
    /// character on either side that is not dead.
    /// </summary>
    private void UpdateTurnCount()
    {
        AS_GlobalData.Instance.turnCount++;
        AS_GlobalData.Instance.sectionTurnCount++;
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; j++)
            {
                if (this.charObject[i, j] != null)
                {
                    AS_BattleCharacterClass component = this.charObject[i, j].GetComponent<AS_BattleCharacterClass>();
                    if (component.NotDead())
                    {
                        component.aliveTurn++;
                    }
                }
            }
        }
    }

    private bool IsBossSection()
    {
        // Converts the zero-based index to a count. The section is the boss section once that
        // count reaches maxSection or the number of listed sections. Example: maxSection 3 and
        // index 2 give 3, so it returns true.
        int num = this.curBattleSectionIndex + 1;
        return num >= AS_QuestPrediction.Instance.maxSection || num >= AS_QuestPrediction.Instance.sectionList.Count;
    }
}
