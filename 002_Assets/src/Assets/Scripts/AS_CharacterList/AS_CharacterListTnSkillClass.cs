/*
 * Shows the shared character list as a single-pick chooser. CreateUI builds the base layer once
 * and attaches this component as the static instance, Start loads a localized sprite collection
 * for the title, and Mode picks which characters appear and how each button is marked before the
 * list pops up. With IsStuff true the list keeps only characters that are not exploring and that
 * have an entry in AS_SkillTerrainExchangeTable, sorted with SORT_ELE, and buttons show lock
 * icons. Selected stores the picked UID, runs the callback and hides the list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class AS_CharacterListTnSkillClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListTnSkillClass instance;

	void Start() {
		StartCoroutine(LoadCollectionData());
		StartCoroutine(LoadBaseCollectionData());
	}

	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath()+"/UI/TerrainSkillTextSpriteCollection");
		// The loader is polled once per frame until it reports Loaded, and Reset is called only
		// after its Data has been copied.
		while(!loader.Loaded)
			yield return null;
		CollectionData = loader.Data;
		loader.Reset();
		
		if (CollectionData != null)
		{
			// TitleLayer can still be null when the collection finishes loading, so the coroutine
			// waits frame by frame until it is assigned before setting the title sprite.
			while(TitleLayer == null)
			{
				yield return null;
			}
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(instance.CollectionData, "landskill_title");
		}
	}

	/// <summary>
	/// 創建UI
	/// </summary>
	public static void CreateUI()
	{
		// Only the first call builds the layer; later calls do nothing while an instance exists.
		if (instance == null)
		{
			GameObject layer = AS_CharacterListBaseClass.CreateUIBase();
			instance = layer.AddComponent<AS_CharacterListTnSkillClass>();
			// The parent of the created layer is what Selected deactivates to close the list.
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
		// The static reference is cleared even when it was already null, so the next CreateUI
		// always builds a fresh layer.
		instance = null;
	}

    private void OnDestroy()
    {
        base.OnDestroyBase();
        // Clearing the static here as well lets CreateUI rebuild the list even when the object is
        // destroyed without DestroyUI.
        instance = null;
    }

    public override void Selected(int UID)
    {
        // In multi-select mode a click is ignored here.
        if (MultiSelect == false)
        {
            charUIDSelected = UID;
            // The callback runs before the list is hidden and can read charUIDSelected.
            if (SelectCallBack != null)
            {
                SelectCallBack();
            }
            CharacterListLayer.SetActive(false);
            CharListBottomBar.SetActive(false);
        }
    }

    public void Mode(bool IsStuff, Action selectCallback)
    {
        ValiMarkParty();

        // Clearing the previous pick keeps a stale UID from surviving into a new session.
        charUIDSelected = 0;
        MultiSelect = false;
        
        if(IsStuff == true)
        {
            // A new list is built so the filtering never touches AS_GlobalData's charData, whereas
            // the else branch assigns the global list itself.
            charActiveList = new List<AS_CharData>();

            int maxAllCount = AS_GlobalData.Instance.charData.Count;
            for (int i = 0; i < maxAllCount; i++)
            {
                AS_CharData data = AS_GlobalData.Instance.charData[i];

                //排除正在探索的
                if (AS_GlobalData.Instance.exploreCharUID.ContainsKey(data.UID))
                    continue;
                //專屬地形支援技能轉換表中不存在的
                if (!AS_SkillTerrainExchangeTable.instance.dataList.ContainsKey(data.ID))
                    continue;

                charActiveList.Add(data);
            }

            // Sorting is skipped when no character passed the two checks.
            if (charActiveList.Count > 0)
            {
                AS_GlobalData.Instance.CharSorting(charActiveList, AS_Define.SORT_ELE);
            }
        }
        else
        {
            charActiveList = AS_GlobalData.Instance.charData;
        }

        // The loop below indexes charButtonList with the same i as charActiveList, so the buttons
        // are expected to follow the active list's order once PopUp has run.
        PopUp(selectCallback);

        if (IsStuff == true)
        {
            ChangeLockState = true;
        }

        int chars = charActiveList.Count;
        for (int i = 0; i < chars; i++)
        {
            int uid = charActiveList[i].UID;

            // Party members stay selectable only outside stuff mode, and always get the party
            // mark.
            if (MarkParty.ContainsKey(uid))
            {
                charButtonList[i].CanSelectEnable(IsStuff ? false : true);
                charButtonList[i].PartyNSelMarkEnable(true, false, false);
            }

            // The character already chosen elsewhere (CharUIDSelect) is disabled and marked with
            // the second flag set, which overrides the party setting above.
            if (AS_GlobalData.Instance.CharUIDSelect > 0 && uid == AS_GlobalData.Instance.CharUIDSelect)
            {
                charButtonList[i].CanSelectEnable(false);
                charButtonList[i].PartyNSelMarkEnable(true, true, false);
            }
            else if (IsStuff == true && charButtonList[i].CanSelect == true)
            {
                charButtonList[i].CanSelectEnable(true);
            }

            // Lock icons are shown only in stuff mode; otherwise every button is unlocked.
            charButtonList[i].Lock(IsStuff ? charButtonList[i].GetLockIcon() : false);
        }

        SortTitle.SetActive(IsStuff ? false : true);

        // In stuff mode the list was already filtered and sorted above, so the user filter is
        // bypassed.
        if (IsStuff == true)
        {
            UpdateCharListWithoutFilter();
        }
        else
        {
            UpdateCharListByFilter();
        }

        UpdateCharListPos();
	}
}
