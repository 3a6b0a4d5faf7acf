/*
 * Shows the shared character list for choosing material characters, with an EXP preview. CreateUI
 * builds it once as the static instance, Start loads the localized title sprite, and Mode builds
 * the list, marks the buttons and switches between single and multi-select. In multi-select
 * (IsStuff true) up to MAX_SELECT * 2 UIDs are held in charUIDMultiSelected, restored from
 * AS_GlobalData.CharUIDsSelect. SelectComplete turns them into an EXP value from
 * AS_CharacterUpgrade.Exp for CharSelectConfirm. Exploring characters are left out of the list,
 * except the currently selected one.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class AS_CharacterListUpgradeClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListUpgradeClass instance;
	
	void Start () {
		StartCoroutine(LoadCollectionData());
        StartCoroutine(LoadBaseCollectionData());
    }

	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath()+"/UI/CharUpgradeTextSpriteCollection");
		// Waits frame by frame for the bundle, then copies Data before Reset.
		while(!loader.Loaded)
			yield return null;
		CollectionData = loader.Data;
		loader.Reset();
		
		if (CollectionData != null)
		{
			while(TitleLayer == null)
			{
				yield return null;
			}
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "title_compose");
		}
	}
	
	/// <summary>
	/// 創建UI
	/// </summary>
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject layer = AS_CharacterListBaseClass.CreateUIBase();
			instance = layer.AddComponent<AS_CharacterListUpgradeClass>();
			instance.CharacterListLayer = layer.transform.parent.gameObject;
            instance.CreateSort();
            instance.InitAwake();
        }
	}

	/// <summary>
	/// 刪除UI
	/// </summary>
	public static void DestroyUI()
	{
		if (instance != null)
        {
			instance.DestroyUIBase();
		}
		instance = null;
	}

    private void OnDestroy()
    {
        base.OnDestroyBase();
        instance = null;
    }

    /// <summary>
    /// Counts the non-zero slots; EXP is computed only when a target character is selected and at
    /// least one material is picked. For example, slots {12, 34, 0, ...} give count 2 and an Exp
    /// call, and all zeros give 0.
    /// </summary>
    public override void SelectComplete()
    {
        if (MultiSelect == true)
        {
            int count = 0;
            // The bound MAX_SELECT * 2 matches the length Mode gives charUIDMultiSelected through
            // SelectMax.
            for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
            {
                if (charUIDMultiSelected[i] != 0)
                    count++;
            }
            if (AS_GlobalData.Instance.CharUIDSelect > 0 && count > 0)
            {
                CharSelectConfirm.SetExp(AS_CharacterUpgrade.Exp(AS_GlobalData.Instance.CharUIDSelect, charUIDMultiSelected));
            }
            else
            {
                CharSelectConfirm.SetExp(0);
            }
        }
    }

    public void Mode(bool IsStuff, Action selectCallback)
    {
        ValiMarkParty();

        // SelectMax is set before PopUp so the list opens with the doubled selection limit.
        SelectMax = AS_Define.MAX_SELECT * 2;
        
        // A filtered copy is made only when someone is exploring; otherwise the global list itself
        // is shared.
        if (AS_GlobalData.Instance.exploreCharUID.Count > 0)
        {
            charActiveList = new List<AS_CharData>();
            
            for (int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
            {
                AS_CharData data = AS_GlobalData.Instance.charData[i];

                if (AS_GlobalData.Instance.exploreCharUID.ContainsKey(data.UID) == false)
                {
                    charActiveList.Add(data);
                }
                else if (AS_GlobalData.Instance.CharUIDSelect > 0 && data.UID == AS_GlobalData.Instance.CharUIDSelect)
                {
                    charActiveList.Add(data);
                }
            }
        }
        else
        {
            charActiveList = AS_GlobalData.Instance.charData;
        }
        
        PopUp(selectCallback);

        AS_SyncRateDefine nowSync = null;
        // The sync entry is looked up only when syncRateUI2Enabled is set; if the UID is not
        // found, nowSync stays null.
        if (AS_GlobalData.Instance.syncRateUI2Enabled)
        {
            AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
            if (charData != null)
            {
                nowSync = AS_SyncRateTable.instance.Find(charData.ID);
            }
            else
            {
                AS_Log.Log("no find Char UID" + AS_GlobalData.Instance.CharUIDSelect);
            }
        }

        // LockAddHpAtk is false only when a sync entry exists and all four maxAdd*2 limits are
        // zero or below. A missing entry, or any positive limit such as maxAddAtk2 = 5, makes it
        // true.
        bool LockAddHpAtk = nowSync != null ? (nowSync.maxAddHp2 > 0 || nowSync.maxAddAtk2 > 0 || nowSync.maxAddDef2 > 0 || nowSync.maxAddHel2 > 0 ? true : false) : true;

        charUIDMultiSelected = new int[SelectMax];
        int sel = 0;

        int chars = charActiveList.Count;
        for (int i = 0; i < chars; i++)
        {
            AS_CharacterBoxButtonClass charbtn = charButtonList[i];
                        
            int uid = charActiveList[i].UID;
                                    
            if (MarkParty.ContainsKey(uid))
            {
                charbtn.CanSelectEnable(IsStuff ? false : true);
                charbtn.PartyNSelMarkEnable(true, false, false);
            }
            
            if (AS_GlobalData.Instance.CharUIDSelect > 0 && uid == AS_GlobalData.Instance.CharUIDSelect)
            {
                charbtn.CanSelectEnable(false);
                charbtn.PartyNSelMarkEnable(true, true, false);
            }
            else if (AS_GlobalData.Instance.syncRateUI2Enabled && LockAddHpAtk == false && charbtn.CharDataDefine.keepFoodAdd != 0)
            {
                if (charbtn.CharDataDefine.foodHpAdd > 0 || charbtn.CharDataDefine.foodAtkAdd > 0 || charbtn.CharDataDefine.foodDefAdd > 0 || charbtn.CharDataDefine.foodHelAdd > 0)
                {
                }
                else if (charbtn.CharDataDefine.foodHpAdd2 > 0 || charbtn.CharDataDefine.foodAtkAdd2 > 0 || charbtn.CharDataDefine.foodDefAdd2 > 0 || charbtn.CharDataDefine.foodHelAdd2 > 0)
                {
                    charbtn.CanSelectEnable(false);
                }
            }

            // Lock icons are applied only with syncRateUI2Enabled, and only in stuff mode do they
            // come from GetLockIcon.
            if (AS_GlobalData.Instance.syncRateUI2Enabled)
            {
                charbtn.Lock(IsStuff ? charbtn.GetLockIcon() : false);
            }

            // Restores earlier picks. sel advances in list order, so the numbering follows the
            // display order, not the stored order: stored [34, 12] with 12 listed first gives 12
            // mark 1 and 34 mark 2.
            for (int a = 0; a < AS_Define.MAX_SELECT * 2; a++)
            {
                int charUID = AS_GlobalData.Instance.CharUIDsSelect[a];
                
				if (charUID > 0 && uid == charUID)
				{
                    charUIDMultiSelected[sel] = uid;
                    sel++;
                    charbtn.SelectMarkEnable(true, sel);
                    break;
                }
            }
        }

        // The filter runs after all marks are set, so hidden buttons keep their state.
        UpdateCharListByFilter();

        UpdateCharListPos();

		// Single-select mode hides the confirm bar at once and shows the rate-up info instead.
		if (IsStuff == false)
        {
            MultiSelect = false;
            CharSelectConfirm.HideImmid();
            CharSelectConfirm.ShowUpgradeRateUpInfo();
        }
        else
        {
            MultiSelect = true;
            SelectMax = AS_Define.MAX_SELECT * 2;

            CharSelectConfirm.HideRateUpInfo();
            CharSelectConfirm.Show(ConfirmCallBack);

            // Counts the restored picks so the bar starts at, for example, 2 of MAX_SELECT * 2,
            // with EXP at 0 until SelectComplete recomputes it.
            int count = 0;
            for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
            {
                if (charUIDMultiSelected[i] != 0)
                    count++;
            }
            CharSelectConfirm.SetSelect(count, AS_Define.MAX_SELECT * 2);
            CharSelectConfirm.SetExp(0);
        }
    }
}
