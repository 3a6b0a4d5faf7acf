/*
 * Runs a smelting screen where the player puts ticket items into slots, sees a combined grade and
 * per-weapon rates, and asks the server to smelt them into a weapon. Awake stores the live
 * component in the static instance, which the static CreateUI and DestroyUI helpers check. Start
 * places the info panel and loads localized sprites in a coroutine. An item list screen returns
 * the chosen ticket IDs through SetItemSlot, which fills the slots and buttons. The start button
 * checks weapon capacity and starts a polling coroutine that plays an effect, opens the new weapon
 * and clears the slots; a similar request flow buys extra weapon capacity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MS_SmeltingClass : MonoBehaviour 
{
	public GameObject IconEffectLayer;

	public GameObject InfoLayer;
	public TextMesh SmeltingInfo;
	public NumberClass SmeltineLevel;

	public GameObject InputInfoLayer;
	public TextMesh InputInfo;

	public GameObject UpgradeLayer;
	public tk2dTextMesh Exp;
	public GameObject ExpCover;

	public GameObject LimitButton;
	public GameObject StartButton;
	public GameObject ClearButton;
	/// <summary>
	/// The slot arrays share one index per slot, but SetItemSlot fills only the first MAX_INPUT
	/// entries, and ClearSlotButtonClick resets every entry.
	/// </summary>
	public GameObject[] SlotItem = new GameObject[5];
	public GameObject[] IconAdd = new GameObject[5];
	public GameObject[] ItemInfo = new GameObject[5];
	public GameObject[] IconEffect = new GameObject[5];
	public GameObject[] Effect = new GameObject[4];
	public GameObject TitleLayer;

	/// <summary>
	/// Holds the chosen ticket IDs. SetItemSlot stores the caller's list reference, and this same
	/// list goes to the item list screen and to the smelt request.
	/// </summary>
	List<int> InputItemList = new List<int>();
	/// <summary>
	/// Start is offered only when the list holds exactly this many entries, and every entry is
	/// nonzero.
	/// </summary>
	int MAX_INPUT = 3;

	/// <summary>
	/// Cached from the level table row by UpdateSmeltingInfo and used by SetItemSlot to scale
	/// totals above the grade; if the table is empty they keep their previous values.
	/// </summary>
	private int Grade;
	private int GradeOver;

	private bool isFromShip;

	// Singleton
	public static MS_SmeltingClass instance;
	/// <summary>
	/// Each Awake overwrites instance, so the most recently awakened copy is the one the static
	/// helpers see.
	/// </summary>
	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		CalculatePos();
		StartCoroutine( LoadCollectionData() );
	}

	/// <summary>
	/// Polls once per frame until the bundle loader reports loaded, takes its Data, then resets the
	/// loader. The title sprite is replaced only if it already shows a sprite.
	/// </summary>
	IEnumerator LoadCollectionData()
	{		
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load( gameObject,  AS_Define.GetLocalizationPath() + "/UI/SmeltingTextSpriteCollection" );
		while( !loader.Loaded )
		{
		    yield return null;
		}
		
		tk2dSpriteCollectionData CollectionData = loader.Data;
		loader.Reset();
		
		if( CollectionData != null )
		{
			tk2dSprite TitleSprite = TitleLayer.GetComponent<tk2dSprite>();
			if ( TitleSprite.CurrentSprite != null )
			{
				TitleSprite.SetSprite( CollectionData, "text_smelting" );
			}
			AS_EditorSetSprite.SetSprite( gameObject, "ClearAllButton/ButtonGraphic/Text2", CollectionData, "bu_clear" );
			AS_EditorSetSprite.SetSprite( gameObject, "ScoreButton/ButtonGraphic/Text2", CollectionData, "bu_detail" );
			AS_EditorSetSprite.SetSprite( gameObject, "StartButton/ButtonGraphic/Text2", CollectionData, "bu_start" );
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	#region Is UI
	public static void CreateUI()
	{
		if (instance == null)
		{
			// Instantiates the prefab under the middle-center UI anchor at the prefab's own local
			// position and leaves it inactive until Show is called.
			GameObject asset = Resources.Load("UIPrefabs/SmeltingLayer", typeof(GameObject)) as GameObject;
			GameObject dialog = GameObject.Instantiate(asset) as GameObject;
			dialog.transform.parent = GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ).transform;	
			dialog.transform.localPosition = asset.transform.localPosition;	
			dialog.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (instance != null)
		{
			GameObject.Destroy(instance.gameObject);	
			instance = null;
		}
	}

	#endregion

	/// <summary>
	/// An open item list is closed first; only with none open does the back button leave the
	/// screen, to the airship or the weapon menu depending on isFromShip.
	/// </summary>
	void OnBackButtonClick()
	{
		if ( MS_SmeltingItemListClass.instance != null )
		{
			MS_SmeltingItemListClass.DestroyUI();
		}
		else if( isFromShip )
		{
			AS_MainButtonBarClass.instance.AirshipButtonClick();
		}
		else
		{
			AS_MainButtonBarClass.instance.ToWeaponMenu();	
		}
	}

	void CalculatePos()
	{
		int HighUI = ScreenCmd.HightUI();	// 可視高度
		// Diff is half the visible height beyond 1640; e.g. HighUI 1840 gives Diff 100, so the
		// panel moves from 300 to 100.
		float Diff = (HighUI - 1640) * 0.5f;
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV( Diff + 200, Diff, UIFadeInOut.DefSpeed, true );
	}

	#region Show & Hide
	/// <summary>
	/// Show clears isFromShip at its end, so the flag has to be set after the call.
	/// </summary>
	public void ShowFromShip()
	{
		Show();
		isFromShip = true;
	}

	public void Show()
	{
		TitleLayer.SetActive(false);
		AS_BackBarClass.ShowBackButton( OnBackButtonClick );
		gameObject.SetActive(true);
		if ( AS_TopBarClass.instance != null )
		{
			AS_TopBarClass.instance.gameObject.SetActive(false);
		}
	
		StartButton.SetActive( false );
		ClearButton.SetActive( false );
		
		int StringID = GetComponent<UITextMeshClass>().GetStartID();
		InputInfo.text = StringCommand.LimitMultiLine( ST.s( StringID + 88 ), 14 );

		// The capacity button shows only while weaponLimitAdd is below weaponLimitMax.
		LimitButton.SetActive( AS_GlobalData.Instance.playerData.weaponLimitAdd < AS_GlobalData.Instance.playerData.weaponLimitMax );

		UpdateSmeltingInfo();
		isFromShip = false;
	}

	public void Hide()
	{
		if ( AS_TopBarClass.instance != null )
		{
			AS_TopBarClass.instance.Show();
		}
		TitleLayer.SetActive(false);
		TitleLayer.transform.parent = transform;
		AS_BackBarClass.Hide();
		AS_MainButtonBarClass.instance.HideComplete();
	}
	#endregion

	/// <summary>
	/// The displayed level is the exp table index plus one. The grade row index is clamped to the
	/// last table row; e.g. with 5 rows and ExpIndex 7, row 4 is used. An empty table makes index
	/// -1, and the guard then skips the read.
	/// </summary>
	void UpdateSmeltingInfo()
	{
		int Exp = 0;
		AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue( (int)SHIP_DEVICE_TYPE.SMELTING, out Exp );
		int ExpIndex = AS_AirShipDefine.Instance().FindAirShipExpDefineIndexByExp( Exp );
		SmeltineLevel.SetNumber( ExpIndex + 1 );

		int StringID = GetComponent<UITextMeshClass>().GetStartID();
		
		int index = ExpIndex;
		
		int ArrayCount = MS_SmeltingLevelTable.Instance().table.Count;
		
		if ( index >= ArrayCount )
		{
			index = ArrayCount - 1;
		}
		if ( index < ArrayCount &&  ArrayCount > 0 )
		{			
			Grade = MS_SmeltingLevelTable.Instance().table[index].grade;
			GradeOver = MS_SmeltingLevelTable.Instance().table[index].gradeOver;
		}
		SmeltingInfo.text = string.Format( ST.s( StringID + 98 ), Grade );

		// With base 50, add 10 and max 30, the text shows the weapon count against 60 and 80.
		int Limit = AS_GlobalData.Instance.playerData.weaponLimitBase + AS_GlobalData.Instance.playerData.weaponLimitAdd;
		int MaxLimit = AS_GlobalData.Instance.playerData.weaponLimitBase + AS_GlobalData.Instance.playerData.weaponLimitMax;
		SmeltingInfo.text += "\n" + string.Format( ST.s( StringID + 94 ), AS_GlobalData.Instance.weaponData.Count, Limit, MaxLimit );
	}

	void SlotButtonClick()
	{
		GameObject asset = MS_SmeltingItemListClass.CreateUI();
		asset.GetComponent<MS_SmeltingItemListClass>().Show( InputItemList, gameObject );
	}

	/// <summary>
	/// Empties the ticket list and returns all five slots to their add-icon state, with Start and
	/// Clear hidden.
	/// </summary>
	void ClearSlotButtonClick()
	{
		InputItemList.Clear();

		StartButton.SetActive( false );
		ClearButton.SetActive( false );
		
		int StringID = GetComponent<UITextMeshClass>().GetStartID();
		InputInfo.text = StringCommand.LimitMultiLine( ST.s( StringID + 88 ), 14 );

		for( int i = 0; i < IconAdd.Length; i ++ )
		{
			IconAdd[i].SetActive( true );
		}
		
		for( int i = 0; i < SlotItem.Length; i ++ )
		{
			SlotItem[i].SetActive( false );	
		}
		
		for( int i = 0; i < ItemInfo.Length; i ++ )
		{
			ItemInfo[i].SetActive( false );
		}
	}

	void SlotInfoButtonClick(int index)
	{
		// Checks the index against the list count because the five info buttons exist even when
		// fewer tickets are chosen.
		if (index < InputItemList.Count && InputItemList[index] > 0)
		{
			AS_MessageDialogClass.Show(ST.s(1900000 + InputItemList[index]) + "\n\n" + ST.s(2300000 + InputItemList[index]), null, null, true);
		}
	}

	void SlotInfo1ButtonClick()
	{
		SlotInfoButtonClick(0);
	}

	void SlotInfo2ButtonClick()
	{
		SlotInfoButtonClick(1);
	}

	void SlotInfo3ButtonClick()
	{
		SlotInfoButtonClick(2);
	}

	void SlotInfo4ButtonClick()
	{
		SlotInfoButtonClick(3);
	}

	void SlotInfo5ButtonClick()
	{
		SlotInfoButtonClick(4);
	}
	
	/// <summary>
	/// Rebuilds the slot visuals from the given ticket IDs, totals their smelt grades, and sums
	/// pool rates per weapon into the info text.
	/// </summary>
	public void SetItemSlot( List<int> inputItem )
	{
		InputItemList = inputItem;
		
		StartButton.SetActive( InputItemList.Count == MAX_INPUT );
		if ( StartButton.activeSelf )
		{
			StartButton.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		}

		Dictionary<int, int> WeaponInfo = new Dictionary<int, int>();

		int TotalSmeltGrade = 0;
		for( int i = 0; i < InputItemList.Count && i < MAX_INPUT; i ++ )
		{
			// A zero entry hides Start even when the count matches.
			if ( InputItemList[i] != 0 )
			{
				AS_ItemData Item = AS_GlobalData.Instance.GetExGachaTicketData( InputItemList[i] );
				// Tickets with no item data or no smelt definition are skipped, so their slot
				// keeps its previous visuals and adds nothing to the grade.
				if ( Item.itemID != 0 )
				{
					MS_SmeltingItemDefine SmeltingItemDef = MS_SmeltingItemTable.Instance().Find( Item.itemID );
					if (SmeltingItemDef != null)
					{
						SlotItem[i].SetActive(true);	
						ItemInfo[i].SetActive(true);
						IconAdd[i].SetActive(false);
						SlotItem[i].transform.Find( "Grade" ).GetComponent<tk2dTextMesh>().text = "+" + SmeltingItemDef.smeltGrade;
						SlotItem[i].transform.Find( "Icon" ).GetComponent<MS_SlotIconClass>().SetTicketIcon( Item.itemID );
						TotalSmeltGrade += SmeltingItemDef.smeltGrade;

						// 計算強化武器機率
						MS_SmeltingPoolItemDefine SmeltingPoolItem = MS_SmeltingPoolTable.Instance().FindItem( SmeltingItemDef.ID );
						if ( SmeltingPoolItem != null )
						{
							// Rates add up per weapon; two tickets whose pool entries both name
							// one weapon, with rates 10 and 15, show 25 for that weapon.
							if ( WeaponInfo.ContainsKey( SmeltingPoolItem.weapon ) )
							{
								WeaponInfo[SmeltingPoolItem.weapon] += SmeltingPoolItem.rate;
							}
							else
							{
								WeaponInfo.Add( SmeltingPoolItem.weapon, SmeltingPoolItem.rate );
							}
						}
					}
				}
			}
			else
			{
				StartButton.SetActive( false );	
			}
		}

		int StringID = GetComponent<UITextMeshClass>().GetStartID();
		string WeaponRateInfo	=	string.Empty;
		foreach( KeyValuePair<int, int> PairInfo in WeaponInfo )
		{
			WeaponRateInfo += "\n" + string.Format( ST.s( StringID + 89 ), ST.s( ST.WEAPON + PairInfo.Key ), PairInfo.Value );
		}
		
		if ( InputItemList.Count != MAX_INPUT )
		{
			StartButton.SetActive( false );
			InputInfo.text = StringCommand.LimitMultiLine( ST.s( StringID + 88 ), 14 );	
		}
		else
		{
			// The part above Grade shrinks as GradeOver*x/(GradeOver+x) with integer division;
			// e.g. Grade 10, GradeOver 5, total 16: x is 6 and 30/11 is 2, giving 12. For positive
			// GradeOver the added part stays below GradeOver.
			if( TotalSmeltGrade > Grade )
			{
				TotalSmeltGrade -= Grade;
				if( (GradeOver + TotalSmeltGrade) != 0 )
				{
					TotalSmeltGrade = Grade + ( ( GradeOver * TotalSmeltGrade ) / ( GradeOver + TotalSmeltGrade ) );
				}
				else
				{
					TotalSmeltGrade = Grade;
				}
			}			
			// A total of zero is shown as 1.
			TotalSmeltGrade = ( TotalSmeltGrade == 0 ) ? 1 : TotalSmeltGrade;
			InputInfo.text = string.Format( ST.s( StringID + 97 ), TotalSmeltGrade ) + "\n" + WeaponRateInfo;
		}

		// Clear is offered exactly when Start is.
		ClearButton.SetActive( StartButton.activeSelf );
	}

	void SmeltWeaponButtonClick()
	{
		if ( InputItemList.Count != MAX_INPUT )
		{
			return ;
		}

		int StringID = GetComponent<UITextMeshClass>().GetStartID();

		// 裝備數量檢查
		if( AS_GlobalData.Instance.weaponData.Count >= AS_GlobalData.Instance.playerData.weaponLimitBase + AS_GlobalData.Instance.playerData.weaponLimitAdd )
		{
			AS_MessageClass.Show(ST.s(StringID + 91));
			return;
		}


		// 送出強化請求
		StartButton.SetActive( false );	
		ClearButton.SetActive( false );
		
		InputInfo.text = StringCommand.LimitMultiLine( ST.s( StringID + 88 ), 14 );
		
		// ClientSmeltWeapon is also the retry entry point passed to ReConnecting, so a retry
		// starts a new coroutine with a new command built from the current InputItemList.
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientSmeltWeapon();
	}

	void ClientSmeltWeapon()
	{
		StartCoroutine( SendClientSmeltWeapon() );
	}
	
	/// <summary>
	/// Polls the command once per frame until a reply arrives; a timeout hands the retry to the
	/// connecting dialog and ends this coroutine.
	/// </summary>
	IEnumerator SendClientSmeltWeapon()
	{
		MS_ClientSmeltWeapon command = new MS_ClientSmeltWeapon();
		command.Execute( InputItemList );
		do
		{				
			yield return null;
			
			if( command.IsTimeout() )
			{	
				AS_ConnectingMsgClass.ReConnecting( ClientSmeltWeapon );
				yield break;
			}
		}
		while( ! command.CheckReply() );
		
		AS_ConnectingMsgClass.hide();
		// Slots clear as soon as a parseable reply arrives; the loop below still reads the icons
		// from the now-hidden slot objects.
		if( ! command.ParseError() ) ClearSlotButtonClick();
		
		if( command.ParseError() )
		{
			AS_Log.Error("Parse Reply Fail");	
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientSmeltWeapon );
			yield break;
		}
		
		else if( command.result == true )
		{
			IconEffectLayer.SetActive(true);

			for( int i = 0; i < MAX_INPUT; i ++ )
			{
				IconEffect[i].GetComponent<MS_SlotIconClass>().SetIcon( SlotItem[i].transform.Find( "Icon" ).GetComponent<MS_SlotIconClass>() );
				SlotItem[i].SetActive(false);
				ItemInfo[i].SetActive(false);

			}
			
			// Toggling the Animator and playing state 0 at time 0 restarts the effect from the
			// beginning; the wait adds one second past the clip length.
			Animator anim = IconEffectLayer.GetComponent<Animator>();
			anim.enabled = false;
			anim.enabled = true;
			anim.Play( 0, -1, 0 );
			AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0); // 取得目前動畫資訊
			yield return new WaitForSeconds(stateInfo.length + 1.0f);
			UpdateSmeltingInfo();
			
			if( MS_WeaponInfoClass.instance == null )
			{
				MS_WeaponInfoClass.CreateUI();
			}
			MS_WeaponInfoClass.instance.Show( command.weapon.UID, RefreshCallback );
			
			// Waits until the weapon info screen is gone before hiding the effect layer.
			while( MS_WeaponInfoClass.instance != null )
			{
				yield return null;
			}
			
			IconEffectLayer.SetActive( false );
		}
		else if( string.IsNullOrEmpty(command.promptMsg) == false )
		{
			AS_MessageClass.Show( command.promptMsg );
		}
		
		// Runs after success, after a server prompt and when neither applies.
		ClearSlotButtonClick();
	}

	void WeaponLimitButtonClick()
	{
		// The price is checked locally before the confirm dialog; confirming sends the request.
		if ( AS_GlobalData.Instance.playerData.totalMagicStone < MS_WeaponLevelTable.Instance().WeaponLimitPrice )
		{
			AS_MessageClass.ShowSys(602);
			return ;
		}
		
		int StringID = GetComponent<UITextMeshClass>().GetStartID();
		AS_MessageDialogClass.Show( ST.s( StringID + 90 ), WeaponLimitConfirm );
	}

	void WeaponLimitConfirm()
	{
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientAddWeaponLimit();
	}

	void ClientAddWeaponLimit()
	{
		StartCoroutine( SendClientAddWeaponLimit() );
	}
	
	/// <summary>
	/// Follows the same polling, timeout and parse-error retry pattern as the smelt request; on
	/// success it refreshes the capacity button and info text and shows a message.
	/// </summary>
	IEnumerator SendClientAddWeaponLimit()
	{
		MS_ClientAddWeaponLimit command = new MS_ClientAddWeaponLimit();
		command.Execute();
		
		do
		{	
			yield return null;
			
			if( command.IsTimeout() )
			{	
				AS_ConnectingMsgClass.ReConnecting( ClientAddWeaponLimit );
				yield break;
			}
		}
		while( ! command.CheckReply() );
		
		AS_ConnectingMsgClass.hide();
		
		if( command.ParseError() )
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientAddWeaponLimit );
			yield break;
		}
		else if( command.result == true )
		{
			LimitButton.SetActive( AS_GlobalData.Instance.playerData.weaponLimitAdd < AS_GlobalData.Instance.playerData.weaponLimitMax );
			UpdateSmeltingInfo();
			int StringID = GetComponent<UITextMeshClass>().GetStartID();
			AS_MessageClass.Show( ST.s( StringID + 92 ) );
		}
	}

	/// <summary>
	/// Given to the weapon info screen; it refreshes the level, grade and capacity text.
	/// </summary>
	public void RefreshCallback( int uid )
	{
		UpdateSmeltingInfo();
	}

	public void DesButtonClick()
	{
	}
	
	public void InputInfoButtonClick()
	{
		// Opens the input info popup with a scale effect; InputInfoCloseButtonClick hides it
		// again.
		InputInfoLayer.SetActive( true );
		InputInfoLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
	}
	
	public void InputInfoCloseButtonClick()
	{
		InputInfoLayer.SetActive( false );
	}
	
	/// <summary>
	/// Opens the weapon info screen for the first owned weapon and does nothing when none are
	/// owned.
	/// </summary>
	void DebugWeaponInfo()
	{
		if ( AS_GlobalData.Instance.weaponData.Count == 0 )
		{
			return ;
		}
		
		if( MS_WeaponInfoClass.instance == null )
		{
			MS_WeaponInfoClass.CreateUI();
		}
		MS_WeaponInfoClass.instance.Show( AS_GlobalData.Instance.weaponData[0].UID, RefreshCallback );
	}

}
