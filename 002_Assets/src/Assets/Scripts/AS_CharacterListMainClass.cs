/*
 * Shows the full owned-character list with no selection goal: buttons carry party marks and heart
 * state, and picking one opens its status screen. CreateUI makes one shared instance with a dummy
 * title layer. Show runs Mode, which resets sort and filter settings and builds buttons through
 * the base PopUp. Refresh redraws hearts after a heart unlock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SmoothMoves;

public class AS_CharacterListMainClass : AS_CharacterListBaseClass {
	
	public static AS_CharacterListMainClass instance;
	
	void Start () 
	{
		StartCoroutine( LoadCollectionData());
		StartCoroutine( LoadBaseCollectionData());
	}
	
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader;
		loader = AS_AssetsBundleCollectionDataClass.Load( this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CharListTextSpriteCollection", false);

		while( loader.Loaded == false)
			yield return null;

		this.CollectionData = loader.Data;
		
		loader.Reset();
		
		if( CollectionData != null)
		{
			TitleLayer.GetComponent<tk2dSprite>().SetSprite( CollectionData, "title_ViewAll");
		}
	}
	
	//=====================================================
	public static void CreateUI()
	{
		if( instance == null)
		{
			GameObject baseobj = CreateUIBase();
			instance =  baseobj.AddComponent<AS_CharacterListMainClass>();

			instance.CharacterListLayer = baseobj.transform.parent.gameObject;
			
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load( "UIPrefabs/TitleDummy", typeof( GameObject))) as GameObject;
			
			instance.InitAwake();
		}
	}
	
	//=====================================================
	public static void DestroyUI()
	{
		if( instance != null)
			instance.DestroyUIBase();
		
		instance = null;
	}
	
	void OnDestroy () 
	{
		OnDestroyBase();
		
		instance = null;
	}

	//=====================================================
	public void Show()
	{
		Mode();
	}
	
	public void Mode()
	{
		MultiSelect = false;
		
		TitleLayer.SetActive( true);
		AS_BackBarClass.Show(TitleLayer);
		
		AS_GlobalData.Instance.ResetCharSortNFiter();

		AS_TutorialClass.Heart(0);
		bool hearttutorial = AS_TutorialClass.IsHeart();

		ValiMarkParty();
		
		// charActiveList is the global list itself, not a copy, so changes through either
		// reference are seen by the other.
		charActiveList = AS_GlobalData.Instance.charData;		
		
		PopUp( null);
		
		// Buttons are matched to characters by index, relying on PopUp creating them in
		// charActiveList order.
		for( int i = 0; i < charActiveList.Count; i++)
		{	// Char that is in party
			if( MarkParty.ContainsKey( charActiveList[i].UID))
			{
				this.charButtonList[i].PartyNSelMarkEnable(true,false,false);
			}
		}

		for( int i = 0; i < charActiveList.Count; i++)
		{
			this.charButtonList[i].HeartUIDefault(false);
		}

		UpdateCharListByFilter();
		UpdateCharListPos();
	}

	/// <summary>
	/// Acts only in single-select mode. The heart UI also opens when the heart feature is enabled
	/// and the heart tutorial check returns true.
	/// </summary>
	public override void Selected( int UID)
	{
		if( MultiSelect == false)
		{				
			AS_CharStatusClass.Show( UID, LockCharCallback);
			if ( AS_GlobalData.Instance.charHeartEnabled && AS_TutorialClass.IsHeart())
				AS_CharStatusClass.instance.ShowHeartUI();
		}
	}

	/// <summary>
	/// Every button whose character shares the unlocked syncGroup re-checks and shows its heart, so
	/// all characters in one group update together.
	/// </summary>
	public void Refresh( int syncGroup) // When Unlock Heart
	{
		for( int i = 0; i < charButtonList.Count; i++)
		{
			if( charButtonList[i].CharDataDefine.syncGroup == syncGroup)
			{
				charButtonList[i].ValiHeart( syncGroup);
				charButtonList[i].ShowHeartIcon();
			}

		}
	}
}
