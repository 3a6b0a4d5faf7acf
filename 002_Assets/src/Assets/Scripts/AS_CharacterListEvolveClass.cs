/*
 * Builds the character picker for the evolve screen, in two modes: choosing the character to
 * evolve, or choosing the material ("stuff") characters for one evolve slot. CreateUI makes one
 * shared instance. Start then loads the localized title sprites alongside the base collection.
 * Mode fills charActiveList, lets the base PopUp build buttons, and adjusts each button by its
 * index. After an evolve, SetEvolveAchievement reports progress to the achievement system.
 */
using UnityEngine;
using SmoothMoves;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class AS_CharacterListEvolveClass : AS_CharacterListBaseClass {

	public static AS_CharacterListEvolveClass instance;

	void Start () {
		StartCoroutine( LoadCollectionData());
		StartCoroutine( LoadBaseCollectionData());
	}

	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader;
		loader = AS_AssetsBundleCollectionDataClass.Load( this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CharEvolveTextSpriteCollection", false);

		while( loader.Loaded == false)
			yield return null;

		this.CollectionData = loader.Data;

		loader.Reset();

		if( CollectionData != null)
		{
			// CreateUI in this class never assigns TitleLayer, unlike the other list classes, so
			// this waits frame by frame until one is set before putting the title sprite on it.
			while( this.TitleLayer == null )
				yield return null;
			
			TitleLayer.GetComponent<tk2dSprite>().SetSprite( CollectionData, "title_evolve");
		}
	}
	
	//=====================================================
	public static void CreateUI()
	{
		// Only one picker exists at a time, so a call while instance is set does nothing. The
		// fields below are assigned right after AddComponent, before Start launches the loading
		// coroutines.
		if( instance == null)
		{
			GameObject baseobj = CreateUIBase();
			instance = baseobj.AddComponent<AS_CharacterListEvolveClass>();
			
			instance.CharacterListLayer = baseobj.transform.parent.gameObject;

			instance.CreateSort();
			
			instance.InitAwake();
		}
	}
	
	//=================================================================================
	public static void DestroyUI()
	{
		if( instance != null)
			instance.DestroyUIBase();
		
		// Cleared even when no instance existed. OnDestroy also clears it, so the static never
		// points at a destroyed component.
		instance = null;
	}

	void OnDestroy () 
	{
		OnDestroyBase();

		instance = null;
	}

	/// <summary>
	/// IsStuff selects material mode. path picks the evolve route for the selected character, and
	/// target indexes that route's stuff list for the character ID the buttons must match.
	/// </summary>
	public void Mode( bool IsStuff, int path, int target, System.Action selectCallback)
	{
		ValiMarkParty();

		MultiSelect = false;
		ChangeLockState = IsStuff;
		SelectMax = AS_Define.MAX_SELECT;

		AS_EvolveDefine defevo = null;
		if( IsStuff)
		{
			AS_CharData chardata = AS_GlobalData.Instance.FindCharByUID( AS_GlobalData.Instance.CharUIDSelect);
			defevo = AS_EvolveTable.instance.Find( chardata.ID, path);
		}
		else
		{
			AS_TutorialClass.Evolve(0);
		}

		charActiveList = new List<AS_CharData>();
		if( IsStuff)
		{	// Stuff where Char is evolve candidate.
			for( int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
			{
				AS_CharData chardata = AS_GlobalData.Instance.charData[i];

				// A character with the required material ID, or the character being evolved, is
				// listed unless it is exploring. The continue skips the slot check below, so it is
				// added at most once.
				if( defevo != null)
				{
					if( (defevo.stuff[target] == chardata.ID) || (AS_GlobalData.Instance.CharUIDSelect == chardata.UID))
					{
						if( !AS_GlobalData.Instance.exploreCharUID.ContainsKey( chardata.UID))
							charActiveList.Add( chardata);
						continue;
					}
				}

				// Characters already chosen in any selection slot are listed too, so their picks
				// stay visible with a mark; exploring ones are still left out.
				for( int j = 0; j < AS_Define.MAX_SELECT; j++)
				{
					if( chardata.UID == AS_GlobalData.Instance.CharUIDsSelect[j])
					{
						if( !AS_GlobalData.Instance.exploreCharUID.ContainsKey( chardata.UID))
							charActiveList.Add( chardata);
						break;
					}
				}
			}
		}
		else
		{	// Only Char that is evolvable.
			for( int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
			{
				if ( AS_EvolveTable.instance.Exist(AS_GlobalData.Instance.charData[i].ID))
					charActiveList.Add( AS_GlobalData.Instance.charData[i]);
			}
		}

		PopUp( selectCallback);

		bool chEvolveTut = AS_TutorialClass.Evolve();
		
		// Buttons are read by the same index as charActiveList, which relies on PopUp creating
		// them in that order.
		for( int i = 0; i < charActiveList.Count; i++)
		{
			int UID = charActiveList[i].UID;
			if( MarkParty.ContainsKey(UID))
			{
				this.charButtonList[i].CanSelectEnable( !IsStuff);
				this.charButtonList[i].PartyNSelMarkEnable(true,false,false);
			}

			if( IsStuff == false)
			{
				// During the evolve tutorial, a character below its defined max level is greyed
				// out, so only fully levelled characters can be picked.
				if( chEvolveTut && charActiveList[i].level < AS_CharacterTable.Instance.GetCharDefine(charActiveList[i].ID).maxLevel )
				{
					this.charButtonList[i].CanSelectEnable(false);
				}
				
				this.charButtonList[i].Lock( (IsStuff?this.charButtonList[i].GetLockIcon():false));
			}
			else
			{
				if( defevo != null)
				{
					// A material button is selectable only when its character ID is the one this
					// slot requires and it is not in a party.
					this.charButtonList[i].CanSelectEnable( defevo.stuff[target] == this.charButtonList[i].charID && !MarkParty.ContainsKey(UID) );
				}

				for( int j = 0; j < AS_Define.MAX_SELECT; j++)
				{
					// UID > 0 keeps empty slots, stored as zero, from matching. An already chosen
					// character is disabled and shows its slot number counting from 1, e.g. slot
					// index 2 shows 3.
					if( UID > 0 && UID == AS_GlobalData.Instance.CharUIDsSelect[j])
					{
						this.charButtonList[i].CanSelectEnable( false);
						this.charButtonList[i].SelectMarkEnable( true, j+1);
						break;
					}
				}
			}
			
			// With IsStuff false this clears the lock; in material mode the button's own lock icon
			// state is applied.
			this.charButtonList[i].Lock( (IsStuff?this.charButtonList[i].GetLockIcon():false));

		}

		UpdateCharListByFilter();
		UpdateCharListPos();
		CharSelectConfirm.HideImmid();		
	}

	public void SetEvolveAchievement()
	{
		StartCoroutine( SetAchievement());
	}

	/// <summary>
	/// Runs only while achievements are enabled. yield return StartCoroutine waits for the daily
	/// check to finish, so GROUP_E updates are gathered after any daily reset. The loop on loaded
	/// holds until the state object has taken the updates. completeMsg is handed to SetAchievement
	/// and then decides whether the result popup appears.
	/// </summary>
	IEnumerator SetAchievement()
	{
		if( AS_GlobalData.Instance.achievementEnabled)
		{
			List<string> completeMsg = new List<string>();
			List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();

			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_N, AS_AchievementType.EVOLVE));
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_T, AS_AchievementType.EVOLVE));
			yield return StartCoroutine( CheckAchievemetDailyList());
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_E, AS_AchievementType.EVOLVE));
		
			if( newAchievement.Count > 0)
			{
				AS_AchievementState.SetAchievement( newAchievement, completeMsg);
				while( AS_AchievementState.instance.loaded == false)
					yield return null;
				newAchievement.Clear();
			}
			
			if( completeMsg.Count > 0)
			{
				AS_AchievementResultClass.CreateUI();
				AS_AchievementResultClass.instance.Show( completeMsg);
			}
		}
	}
	
	IEnumerator CheckAchievemetDailyList() 
	{
		// When CheckNResetDaily returns an object, this waits for its resetComplete flag and then
		// destroys its UI; a null result ends the coroutine at once.
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
		
		if( daily != null)
		{
			while( daily.resetComplete == false)
				yield return null;
			AS_AchievementDailyStateClass.DestroyUI();
		}
	}
}
