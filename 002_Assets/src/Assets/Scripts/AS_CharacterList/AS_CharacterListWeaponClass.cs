/*
 * Shows the shared character list as a single-pick chooser over every character. CreateUI builds
 * it once as the static instance, and Mode pops it up with party members marked, then applies the
 * filter and positions the list. Its own collection coroutine only yields one frame, so just the
 * base collection is loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class AS_CharacterListWeaponClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListWeaponClass instance;
	
	void Start () {
		StartCoroutine(LoadCollectionData());
        StartCoroutine(LoadBaseCollectionData());
    }

	private IEnumerator LoadCollectionData()
	{
       yield return null;
    }
	
	/// <summary>
	/// 創建UI
	/// </summary>
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject layer = AS_CharacterListBaseClass.CreateUIBase();
			instance = layer.AddComponent<AS_CharacterListWeaponClass>();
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

    public void Mode(Action selectCallback)
    {
        ValiMarkParty();

        MultiSelect = false;

        // The selection limit is MAX_SELECT, half of what the upgrade list uses.
        SelectMax = AS_Define.MAX_SELECT;

        // This is the global list itself, not a copy.
        charActiveList = AS_GlobalData.Instance.charData;

        PopUp(selectCallback);

        int chars = charActiveList.Count;
        for (int i = 0; i < chars; i++)
        {
            // Party members get the mark only; unlike the other lists, their selectability is not
            // changed.
            if (MarkParty.ContainsKey(charActiveList[i].UID))
            {
                charButtonList[i].PartyNSelMarkEnable(true, false, false);
            }
        }

        UpdateCharListByFilter();

        UpdateCharListPos();
    }
}
