/*
 * Multi-select screen for selling characters. Show sets the selection cap and calls Mode, which
 * lists characters not out exploring, disables party members, applies lock state and resets the
 * confirm bar. SelectComplete retotals money and exchange points as picks change. SellChar
 * confirms through a dialog and ClientSellChar sends the request. On success the sold characters
 * are dropped from the buttons and the list, and achievements are updated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SmoothMoves;

public class AS_CharacterListSellClass : AS_CharacterListBaseClass {
	
	public static AS_CharacterListSellClass instance;
	
	void Start () 
	{
		StartCoroutine( LoadCollectionData());
		StartCoroutine( LoadBaseCollectionData());
	}
	
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader;
		loader = AS_AssetsBundleCollectionDataClass.Load( this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CharSellTextSpriteCollection", false);
		
		while( loader.Loaded == false)
			yield return null;
		
		CollectionData = loader.Data;
		
		loader.Reset();
		
		if( CollectionData != null)
		{
			TitleLayer.GetComponent<tk2dSprite>().SetSprite( CollectionData, "title_sell");
		}
	}
	
	//=====================================================
	public static void CreateUI()
	{
		if( instance == null)
		{
			GameObject baseobj = CreateUIBase();
			instance = baseobj.AddComponent<AS_CharacterListSellClass>();
			
			instance.CharacterListLayer = baseobj.transform.parent.gameObject;
			
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load( "UIPrefabs/TitleDummy", typeof( GameObject))) as GameObject;
			
			instance.InitAwake();
		}
	}
	
	//================================================================================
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
		SelectMax = AS_Define.MAX_SELL_CHAR;

		AS_BackBarClass.Show(TitleLayer);
		Mode();
	}
	
	private void Mode()
	{
		MultiSelect = true;
		ValiMarkParty();

		// A filtered copy is built only when someone is exploring. Otherwise charActiveList is the
		// global list itself, so later removals in SendClientSellChar also remove from the global
		// data.
		if( AS_GlobalData.Instance.exploreCharUID.Count > 0)
		{
			charActiveList = new List<AS_CharData>();
			for( int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
			{
				AS_CharData chardata = AS_GlobalData.Instance.charData[i];
				if( !AS_GlobalData.Instance.exploreCharUID.ContainsKey( chardata.UID))
					charActiveList.Add( chardata);
			}
		}
		else
			charActiveList = AS_GlobalData.Instance.charData;
		
		PopUp( null);
		
		for( int i = 0; i < charButtonList.Count; i++)
		{
			// charID > 0 skips buttons that hold no character.
			if( charButtonList[i].charID > 0)
			{
				int UID = charActiveList[i].UID;
				
				if( MarkParty.ContainsKey(UID))
				{
					charButtonList[i].CanSelectEnable( false);
					charButtonList[i].PartyNSelMarkEnable(true,false,false);
				}
				else
				{
					charButtonList[i].CanSelectEnable( true);
					charButtonList[i].PartyNSelMarkEnable(false);
				}
				
				// Lock State Setting
				bool locked = AS_GlobalData.Instance.GetLockChar( UID);
				charButtonList[i].Lock( locked);
			}
		}

		UpdateCharListByFilter();
		UpdateCharListPos();

		CharSelectConfirm.SetSelect( 0, SelectMax);
		CharSelectConfirm.SetMoney( 0);
		CharSelectConfirm.SetExchangePoint( 0);
		CharSelectConfirm.SetPosition( 0, 170);
		CharSelectConfirm.ShowSell( SellChar);
	}

	/// <summary>
	/// Sums over all SelectMax slots, skipping zero slots and UIDs no longer found. E.g. two picks
	/// worth 100 and 250 money show 350.
	/// </summary>
	public override void SelectComplete()
	{
		int money = 0, exp = 0;

		for( int i = 0; i < SelectMax; i++)
		{
			if( charUIDMultiSelected[i] != 0)
			{
				AS_CharData chardata = AS_GlobalData.Instance.FindCharByUID( charUIDMultiSelected[i]);
				if( chardata != null)
				{
					money += AS_Calculations.CharToMoney( chardata);
					exp += AS_Calculations.CharToExchangePoint( chardata);
				}
			}
		}

		CharSelectConfirm.SetMoney( money );
		CharSelectConfirm.SetExchangePoint( exp);
	}

	public void SellChar()
	{
		int num = 0;
		for( int i = 0; i < SelectMax ; i++)
		{
			if( charUIDMultiSelected[i] > 0) 
				num++;
		}

		if( num == 0)
			return;

		// Selling must leave at least one character in the list. E.g. with 3 listed and 3 picked,
		// 3 - 3 = 0, so a system message is shown instead.
		if( charActiveList.Count - num < 1)
		{
			AS_MessageClass.ShowSys(101);
			return;
		}
		AS_Client.NewSeqNo();

		for( int i = 0; i < charUIDMultiSelected.Length; i++)
		{
			if( charUIDMultiSelected[i] > 0)
			{
				AS_CharData chardata = AS_GlobalData.Instance.FindCharByUID(charUIDMultiSelected[i]);
				
				if( chardata != null)
				{
					AS_CharacterDefine chardefine = AS_CharacterTable.Instance.GetCharDefine(chardata.ID);
					
					// A single pick of rare 3 or higher switches the whole selection to the
					// dedicated sell dialog; otherwise the generic confirm dialog is used. Both
					// call ClientSellChar on confirmation.
					if( chardefine.rare >= 3)
					{
						AS_CharSellDialogClass.CreateUI();
						AS_CharSellDialogClass.instance.Show(ClientSellChar, charUIDMultiSelected);
						return;
					}
				}
			}

		}

		AS_MessageDialogClass.Show( ST.sys(914), ClientSellChar, null, false);
	}

	public void ClientSellChar()
	{
		AS_ConnectingMsgClass.Show();
		StartCoroutine(SendClientSellChar());
	}
	
	/// <summary>
	/// Polls the command once per frame until a reply arrives. A timeout or an unparsable reply
	/// opens the reconnect prompt with ClientSellChar as the retry, so a retry resends the same
	/// selection.
	/// </summary>
	IEnumerator SendClientSellChar()
	{
		AS_ClientCharSell clientcommand = new AS_ClientCharSell();
		clientcommand.Execute( charUIDMultiSelected);

		do 
		{
			yield return null;
			if( clientcommand.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientSellChar, null);
				yield break;
			}
		}while(! clientcommand.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		if( clientcommand.ParseError())
		{
			AS_Log.Error( "Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSellChar, null);
			yield break;
		}
		
		if( clientcommand.result)
		{	// Update Char List
			
			AS_Log.Log("Delete char count " + clientcommand.deletedCharUID.Count);
			for( int i = 0 ; i < clientcommand.deletedCharUID.Count; i++)
			{
				AS_Log.Log( "Delete char " + clientcommand.deletedCharUID[i]);
			}
			
			// The sound loader is reused if it is already on this object, otherwise added, and it
			// is reset before each load.
			AS_AssetsBundleSoundClass loader = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
			if( loader == null)
				loader = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
			loader.Reset();
			loader.Load("se_cashier");
			
			AudioClip audioclip = loader.voiceClip;
			
			if( audioclip != null)
				GetComponent<AudioSource>().PlayOneShot( audioclip, AS_GlobalData.Instance.sfxVolume);
			
			AS_GlobalData.Instance.isDirty = true;

			int count = 0;

			// Zero UIDs in the reply are skipped. Each deleted UID hides and removes its button
			// and drops its record. count includes every non-zero UID, even if neither was found,
			// and feeds the achievement update.
			for( int i = 0; i < clientcommand.deletedCharUID.Count; i++)
			{
				int del = clientcommand.deletedCharUID[i];

				if( del == 0)
					continue;
				
				// remove char button
				AS_CharacterBoxButtonClass btn = charButtonList.Find( x => { return ( x.charUID == del); });
				if( btn != null)
				{
					btn.gameObject.SetActive( false);
					charButtonList.Remove( btn);
				}
				
				// remove char data
				AS_CharData chardata = charActiveList.Find( x => { return ( x.UID == del);});
				if( chardata != null)
					charActiveList.Remove( chardata);

				count++;
			}
			
			// All selection slots are cleared, so the confirm bar and the next sale start empty.
			for( int i = 0; i < charUIDMultiSelected.Length; i++)
			{
				charUIDMultiSelected[i] = 0;
			}
			
			StartCoroutine( SetAchievement(count));

			UpdateCharListByFilter();
			UpdateCharListPos();
			UpdateCharCount();
			// update Selected List

			CharSelectConfirm.SetSelect( 0, SelectMax);
			CharSelectConfirm.SetMoney( 0);
			CharSelectConfirm.SetExchangePoint( 0);
			
			AS_Log.Log("AS_ClientCharSell Success");
		}
		else 
		{
			AS_Log.Error( "AS_ClientCharSell Fail");
			
			// On failure the server's prompt message is shown, and the list and selection are left
			// as they were.
			AS_MessageDialogClass.Show( clientcommand.promptMsg, null, null, true);
		}
	}
	
	/// <summary>
	/// Follows the evolve check's order but adds count per sale. It passes false instead of a
	/// message list, and no result popup is opened here.
	/// </summary>
	IEnumerator SetAchievement( int count) 
	{
		if( AS_GlobalData.Instance.achievementEnabled)
		{
			List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
			
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_N, AS_AchievementType.SELL_CHAR, count));
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_T, AS_AchievementType.SELL_CHAR, count));
			yield return StartCoroutine( CheckAchievemetDailyList());
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_E, AS_AchievementType.SELL_CHAR, count));
			
			if( newAchievement.Count > 0)
			{
				AS_AchievementState.SetAchievement( newAchievement, false);
				while( AS_AchievementState.instance.loaded == false)
					yield return null;
				newAchievement.Clear();
			}
		}
	}
	
	/// <summary>
	/// Waits for any daily reset object to finish before GROUP_E is updated, then destroys its UI.
	/// </summary>
	IEnumerator CheckAchievemetDailyList() 
	{
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
		
		if( daily != null)
		{
			while( daily.resetComplete == false)
				yield return null;
			AS_AchievementDailyStateClass.DestroyUI();
		}
	}
}
