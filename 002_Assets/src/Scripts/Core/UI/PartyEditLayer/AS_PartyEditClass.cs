/*
 * Runs the party edit screen, where the player arranges characters into slots of several teams.
 * Awake caches every slot and team-bar widget, and Start loads the sprite collection that re-skins
 * them. Show and DoHide slide the panels in and out, and Update finishes either move by polling
 * the fade animations. LoadTeam fills the slots of the team in m_CurTeam, loading each model
 * through the shared bundle loader. Taps, drags and the character list callback then edit
 * globalData.partyData in place, while WaitFadeOut, WaitTeam and Loaded block team switching
 * during any transition.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PartyEditClass : MonoBehaviour
{
	/// <summary>
	/// Number of TeamEx buttons on one page when the team limit is on. Button i on page
	/// TeamPageOffset stands for team i + TeamPageOffset * TEAM_PER_PAGE, so button 1 on page 2 is
	/// team 7.
	/// </summary>
	readonly int TEAM_PER_PAGE = 3;

	AS_GlobalData globalData;

	public GameObject		PartyEditLayer;			//	UI's owner
	
	/// <summary>
	/// Fixed team selector, one SelectButton and one Check per team. The selected team shows its
	/// Check and hides its button.
	/// </summary>
	GameObject[]			TeamButton 	= new GameObject[AS_Define.MAX_PARTY];	//	UI
	GameObject[]			TeamCheck 	= new GameObject[AS_Define.MAX_PARTY];	//	UI
	/// <summary>
	/// Paged team selector used instead of TeamButton when partyTeamLimitEnabled is set. These
	/// arrays are sized 3, and Awake fills them up to TEAM_PER_PAGE.
	/// </summary>
	GameObject[] TeamEx = new GameObject[3];
	GameObject[] TeamExButton = new GameObject[3];
	GameObject[] TeamExCheck = new GameObject[3];
	/// <summary>
	/// Per-slot widgets, all indexed by slot 0..MAX_PARTY_SLOT-1. Awake fills them from the
	/// children "Slot_1", "Slot_2" and so on.
	/// </summary>
	GameObject[]			Slot 				= new GameObject[AS_Define.MAX_PARTY_SLOT];	//	UI
	tk2dUIUpDownButton[]	buttonChar			= new tk2dUIUpDownButton[AS_Define.MAX_PARTY_SLOT];
	/// <summary>
	/// AniIcon on each entry holds the spawned character model or the friend placeholder. This
	/// class creates, swaps and destroys those objects.
	/// </summary>
	PartyAnimationIcon[]	IconChar			= new PartyAnimationIcon[AS_Define.MAX_PARTY_SLOT];	//	UI
	GameObject[]			buttonUpCharSprite	= new GameObject[AS_Define.MAX_PARTY_SLOT];	//	UI
	GameObject[]			buttonDownCharSprite	= new GameObject[AS_Define.MAX_PARTY_SLOT];	//	UI
	GameObject[]			buttonSlot		 	= new GameObject[AS_Define.MAX_PARTY_SLOT];	//	UI

	GameObject						LeaderSlotMark;		//	UI
	
	tk2dTextMesh[]		textSlotLevel = new tk2dTextMesh[AS_Define.MAX_PARTY_SLOT];	//	UI
	tk2dTextMesh[]		textSlotCost	=	new tk2dTextMesh[AS_Define.MAX_PARTY_SLOT];		//	UI
	tk2dSprite[]		iconSlotEle 	= new tk2dSprite[AS_Define.MAX_PARTY_SLOT];	//	UI

	
	GameObject FriendSprite;					//	UI

	GameObject TitleLayer;

	/// <summary>
	/// Slot frame sprite, its "Buf" child (shown on empty slots) and its "IconAdd" child (shown
	/// when LoadSlotBG gets index 1 or 2).
	/// </summary>
	tk2dSlicedSprite[]		SlotBGScript	= new tk2dSlicedSprite[AS_Define.MAX_PARTY_SLOT];
	GameObject[]		SlotBuf = new GameObject[AS_Define.MAX_PARTY_SLOT];
	GameObject[]		SlotAddScript = new GameObject[AS_Define.MAX_PARTY_SLOT];

	AS_CharacterListPartyClass	CharListMain;

	UIFadeInOut SlotFadeInOut;
	UIFadeInOut InfoFadeInOut;
	UIFadeInOut TeamFadeInOut;
	UIFadeInOut PlayerCostFadeInOut;
	
	tk2dTextMesh TextCostTotal;
	GameObject	PlayerCost;
	
	UnityEngine.TextMesh		textLeaderSkill;
	UnityEngine.TextMesh		textLeaderSkillDec;

	
	/// <summary>
	/// m_CurTeam indexes globalData.partyData. m_CurSlot is the highlighted slot whose card info is
	/// shown and that MemberChange and LeaderChange act on.
	/// </summary>
	int		m_CurTeam;
	int		m_CurSlot;
	/// <summary>
	/// Page of the TeamEx selector, kept between 0 and (partyTeamLimit - 1) / TEAM_PER_PAGE by
	/// TeamSetPage.
	/// </summary>
	int		TeamPageOffset = 0;
	int leaderUID;
	int curPartyToSend = 0;

	/// <summary>
	/// Character ID (not UID) of the model in each slot. It is swapped by Exchange and zeroed when
	/// the hide completes.
	/// </summary>
	int[] SlotCharID = new int[AS_Define.MAX_PARTY_SLOT];
	
	/// <summary>
	/// Cleared while LoadTeam fills the slots. Team buttons ignore clicks until it is true again.
	/// </summary>
	bool Loaded = true;
	/// <summary>
	/// InfoButton and HoldTime form a long press: Update opens the status popup once the press has
	/// lasted more than 0.5 seconds.
	/// </summary>
	bool		InfoButton;
	float	HoldTime;
	/// <summary>
	/// Set by DoHide. Update completes the hide once the slide-out animations end, and team and
	/// drag input are ignored meanwhile.
	/// </summary>
	bool	WaitFadeOut;
	/// <summary>
	/// Set when a team switch starts sliding the slot panel out. Update starts LoadTeam once
	/// SlotFadeInOut stops moving.
	/// </summary>
	bool WaitTeam;

	/// <summary>
	/// Set by DragButtonDown and cleared on release. BGScrOrgPos is the drag handle's start
	/// position, restored on release.
	/// </summary>
	bool BGScrDragDown;
	Vector3	BGScrOrgPos;
	Transform BGDragButton;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI. CreateUI checks it so the prefab is
	/// instantiated once.
	/// </summary>
	public static AS_PartyEditClass instance;
	tk2dSpriteCollectionData	CollectionData;

	/// <summary>
	/// One loader shared by LoadTeam and ProcLoadSlot. It is reset before and after each character
	/// load.
	/// </summary>
	AS_AssetsBundleBattleCharLoaderClass bundleLoader;
	
	//==========================================================
	void Awake()
	{
		instance = this;
		
		// Start on the first team and the first slot. Show later replaces the team with curParty.
		m_CurTeam = 0;
		m_CurSlot = 0;
		CharListMain	=	AS_CharacterListPartyClass.instance;
		globalData = (AS_GlobalData)FindObjectOfType(typeof(AS_GlobalData));
		
		// Each lookup uses a fixed child path under PartyEditLayer. If a child is renamed in the
		// prefab, Find returns null and the chained member access throws here.
		TitleLayer = PartyEditLayer.transform.Find("Title").gameObject;
		PlayerCost = PartyEditLayer.transform.Find("Cost_BG").gameObject;
		PlayerCostFadeInOut = PlayerCost.GetComponent<UIFadeInOut>();
		TextCostTotal = PlayerCost.transform.Find("TextPartyCost").GetComponent<tk2dTextMesh>();
		
		Transform uiMember = PartyEditLayer.transform.Find("Member3x3").transform;

		FriendSprite = uiMember.Find("FriendSprite").gameObject;
		// FriendSprite is a hidden template. LoadSlot clones it into the friend slot.
		FriendSprite.SetActive(false);
		
		for(int i=0; i < AS_Define.MAX_PARTY_SLOT; i++)
		{
			Transform uiSlot = uiMember.Find("Slot_" + (i+1)).transform;
			
			Slot[i] = uiSlot.gameObject;
			
			buttonSlot[i] = uiSlot.Find("SlotButton").gameObject;

			buttonChar[i] = uiSlot.Find("CharDraggableButton").GetComponent<tk2dUIUpDownButton>();
			IconChar[i] = buttonChar[i].transform.Find("AnimationIcon").GetComponent<PartyAnimationIcon>();
			
			textSlotLevel[i] = uiSlot.Find("TextLevel").GetComponent<tk2dTextMesh>();
			textSlotCost[i] = uiSlot.Find("TextCost").GetComponent<tk2dTextMesh>();
			iconSlotEle[i] = uiSlot.Find("Element").GetComponent<tk2dSprite>();

			SlotBGScript[i] = uiSlot.Find("BG").GetComponent<tk2dSlicedSprite>();
			SlotBuf[i] = SlotBGScript[i].transform.Find("Buf").gameObject;
			SlotAddScript[i] = SlotBGScript[i].transform.Find("IconAdd").gameObject;
		}

		LeaderSlotMark = uiMember.Find("LeaderMark").gameObject;

		SlotFadeInOut = uiMember.GetComponent<UIFadeInOut>();

		BGDragButton = uiMember.Find("BGScrollButton");
		// Remembered so DragButtonRelease can snap the drag handle back.
		BGScrOrgPos = BGDragButton.localPosition;
		
		InfoFadeInOut = PartyEditLayer.transform.Find("PartyCardInfo").GetComponent<UIFadeInOut>();

		Transform 	barButton = PartyEditLayer.transform.Find("TeamButtonBar").transform;

		textLeaderSkill = barButton.Find("LeaderSkillName").GetComponent<TextMesh>();
		textLeaderSkillDec = barButton.Find("LeaderSkillDes").GetComponent<TextMesh>();
		
		for(int i=0; i < AS_Define.MAX_PARTY; i++)
		{
			TeamButton[i] = barButton.Find("Team"+(i+1)+"/SelectButton").gameObject;
			TeamCheck[i] = barButton.Find("Team"+(i+1)+"/Check").gameObject;
		}

		for (int i = 0; i < TEAM_PER_PAGE; i++ )
		{
			TeamEx[i] = barButton.Find("TeamEx"+(i+1)).gameObject;
			TeamExButton[i] = barButton.Find("TeamEx" + (i + 1) + "/SelectButton").gameObject;
			TeamExCheck[i] = barButton.Find("TeamEx" + (i + 1) + "/Check").gameObject;
			// TeamEx buttons start hidden. TeamSetPage turns on those whose team number is below
			// partyTeamLimit.
			TeamEx[i].SetActive(false);
		}

		TeamFadeInOut = barButton.GetComponent<UIFadeInOut>();

		bundleLoader = gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
	}
	//==========================================================
	void Start()
	{
		// Init runs after every Awake has cached its references. The sprite collection then loads
		// asynchronously, so the prefab's own sprites show until it finishes.
		Init();
		StartCoroutine(LoadCollectionData());
	}
	//==========================================================
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader= AS_AssetsBundleCollectionDataClass.Load(PartyEditLayer, AS_Define.GetLocalizationPath() + "/UI/PartyEditTextSpriteCollection", false);
		
		// Polls once per frame until the collection loader reports it has finished.
		while(!loader.Loaded)
			yield return null;
		
		// The same collection is handed to the character list screen, so both screens use one
		// copy.
		CharListMain.CollectionData = CollectionData = loader.Data;
		// The loader is reset once its data has been taken.
		loader.Reset ();
		
		// If loading produced no data, the prefab's default sprites are left in place.
		if(CollectionData != null)
		{
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData,"title_unit-team");
			
			Transform		uiMember		=	 PartyEditLayer.transform.Find("Member3x3").transform;
			
			AS_EditorSetSprite.SetSprite(uiMember,"FriendSprite/Sprite", CollectionData,"Friend");
			
			AS_EditorSetSprite.SetSprite(uiMember,"IconMiddle", CollectionData,"MIDDLE");
			AS_EditorSetSprite.SetSprite(uiMember,"IconRear", CollectionData,"REAR");
			AS_EditorSetSprite.SetSprite(uiMember,"IconVan", CollectionData,"VAN");
			
			AS_EditorSetSprite.SetSprite(uiMember,"LeaderMark", CollectionData,"LEADER");
			
			// Every slot's add button uses the same sprite. The paths name Slot_1 to Slot_9 one by
			// one.
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_1/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_2/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_3/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_4/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_5/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_6/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_7/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_8/SlotButton/ButtonGraphic", CollectionData,"Landskill");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_9/SlotButton/ButtonGraphic", CollectionData,"Landskill");

			AS_EditorSetSprite.SetSprite(uiMember,"Slot_1/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_2/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_3/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_4/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_5/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_6/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_7/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_8/TextCost/CostBG", CollectionData,"Cost-bg");
			AS_EditorSetSprite.SetSprite(uiMember,"Slot_9/TextCost/CostBG", CollectionData,"Cost-bg");
			
			Transform		uiPartyInfo		=	 PartyEditLayer.transform.Find("PartyCardInfo").transform;
			
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"ButtonChange/ButtonGraphic", CollectionData,"button-change");
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"ButtonLeader/ButtonGraphic", CollectionData,"button-leader");
			
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"Leader", CollectionData,"LEADER");
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"IconFriend", CollectionData,"Friend");
				
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"SlotSkill/ActiveOn", CollectionData,"SwitchOn");
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"SlotSkill/ActiveOff", CollectionData,"SwitchOff");
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"SlotSkill/SkillIcon", CollectionData,"Landskill");
			
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"TextLevel/Type1", CollectionData,"text_hp");
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"TextLevel/Type2", CollectionData,"text_atk");
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"TextLevel/Type3", CollectionData,"text_def");
			AS_EditorSetSprite.SetSprite(uiPartyInfo,"TextLevel/Type4", CollectionData,"text_hel");

			
			Transform		barButton		=	PartyEditLayer.transform.Find("TeamButtonBar").transform;
			
			AS_EditorSetSprite.SetSprite(barButton,"LeaderSkillType", CollectionData,"Title_LeaderSk");
			
			AS_EditorSetSprite.SetSprite(barButton,"Team1/Check/Team", CollectionData,"bu_TEAM");
			AS_EditorSetSprite.SetSprite(barButton,"Team2/Check/Team", CollectionData,"bu_TEAM");
			AS_EditorSetSprite.SetSprite(barButton,"Team3/Check/Team", CollectionData,"bu_TEAM");
			AS_EditorSetSprite.SetSprite(barButton,"Team4/Check/Team", CollectionData,"bu_TEAM");
			AS_EditorSetSprite.SetSprite(barButton,"Team5/Check/Team", CollectionData,"bu_TEAM");
		
			AS_EditorSetSprite.SetSprite(barButton,"TeamEx1/Check/Team", CollectionData,"bu_TEAM");
			AS_EditorSetSprite.SetSprite(barButton,"TeamEx2/Check/Team", CollectionData,"bu_TEAM");
			AS_EditorSetSprite.SetSprite(barButton,"TeamEx3/Check/Team", CollectionData,"bu_TEAM");
		}
	}
	//==========================================================
	void OnDestroy()
	{
		instance = null;
	}

	void Init()
	{
		// Places the cost panel 426 units below the top edge of the UI height; for example, a
		// height of 1136 gives y = 568 - 426 = 142.
		float backSizeHeight = ScreenCmd.HightUI();

		Vector3 p = PlayerCost.transform.localPosition;
		p.y = backSizeHeight * 0.5f - 426f;
		PlayerCost.transform.localPosition = p;

		Transform barButton = PartyEditLayer.transform.Find("TeamButtonBar").transform;
		for (int i = 0; i < AS_Define.MAX_PARTY; i++ )
		{
			// Team limit mode hides the fixed team buttons and shows the page arrows; otherwise it
			// is the reverse.
			barButton.Find("Team" + (i+1)).gameObject.SetActive(!AS_GlobalData.Instance.partyTeamLimitEnabled);
		}
		barButton.Find("BackButton").gameObject.SetActive(AS_GlobalData.Instance.partyTeamLimitEnabled);
		barButton.Find("NextButton").gameObject.SetActive(AS_GlobalData.Instance.partyTeamLimitEnabled);
	}

	void OnDisable()
	{
		// Releases what the bundle loader holds and calls Save, so party edits are written
		// whenever this component is disabled.
		if(bundleLoader)
		{
			bundleLoader.Reset();
		}
		AS_GlobalData.Instance.Save();
	}

	//==========================================================
	void Update()
	{
		if(InfoButton)
		{
			// The press is consumed once HoldTime passes 0.5 seconds, so one press opens the popup
			// once. The popup is for the UID in the current team and slot.
			HoldTime += Time.deltaTime;
			if(HoldTime > 0.5f)
			{
				InfoButton = false;
				HoldTime = 0;
				
				AS_PartyData	ptyData = globalData.partyData[m_CurTeam];
				
				AS_CharStatusClass.Show(ptyData.charUID[m_CurSlot], null);
			}
		}
		
		if(WaitFadeOut)
		{
			// Only the slot, info and team-bar animations are awaited; the cost panel is not
			// checked.
			if(SlotFadeInOut.IsMoveEnd() == true &&
				InfoFadeInOut.IsMoveEnd() == true && TeamFadeInOut.IsMoveEnd())
			{
				WaitFadeOut = false;
				
				PartyEditLayer.SetActive(false);

				// Every slot model is destroyed and SlotCharID is zeroed, so the next Show starts
				// from empty slots.
				for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
				{
					if (IconChar[i].AniIcon != null)
					{
						GameObject.Destroy(IconChar[i].AniIcon);
						IconChar[i].AniIcon = null;
					}
					SlotCharID[i] = 0;
				}

				// Show passes TitleLayer to AS_BackBarClass. It is parented back under
				// PartyEditLayer here so that it is hidden along with the layer.
				TitleLayer.transform.parent = PartyEditLayer.transform;

                AS_MainButtonBarClass.instance.HideComplete();
			}
		}

		if (WaitTeam)
		{
			if (SlotFadeInOut.IsMoveEnd())
			{
				WaitTeam = false;
				// The slot panel is now off screen, so the new team's slots refill out of view.
				StartCoroutine("LoadTeam");
			}
		}
	}
	//==========================================================
	public static void CreateUI()
	{
		// The character list UI is created first, on every call.
		AS_CharacterListPartyClass.CreateUI();

        // The layer prefab is instantiated only while no instance exists. The new object's Awake,
        // not this method, assigns instance.
        if (instance == null)
        {
            DateTime start = DateTime.Now;

            GameObject prefab = Resources.Load("UIPrefabs/PartyEditLayer", typeof(GameObject)) as GameObject;
            GameObject obj = GameObject.Instantiate(prefab) as GameObject;

            Transform trAnchorMiNuiPar = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;

            obj.transform.parent = trAnchorMiNuiPar;
            obj.transform.localPosition = prefab.transform.localPosition;

            // Created inactive. Show activates it when the screen is opened.
            obj.SetActive(false);

            // Creation time is logged in seconds.
            TimeSpan timeCreateUI = System.DateTime.Now - start;
            AS_Log.Log("CreateUI PartyEditLayer time : " + timeCreateUI.TotalSeconds);
        }
	}
	//==========================================================
	public static void DestroyUI()
	{
		if(instance != null)
		{
			// Destroys the layer and clears the static reference, so the next CreateUI builds a
			// fresh one.
			GameObject.Destroy(instance.PartyEditLayer);
			instance = null;
		}
		
		AS_CharacterListPartyClass.DestroyUI();
	}
	//==========================================================
	public void Show()
	{
		// Calling Show while the layer is already visible does nothing.
		if(PartyEditLayer.activeSelf == true)
			return;
		
		AS_BackBarClass.Show(TitleLayer);

		PartyEditLayer.SetActive(true);

		// Panels are moved off screen first: slots to x -800, info to x 800, team bar to y -700,
		// cost to x 800. The team bar and cost panel slide in now, while the slots and info slide
		// in at the end of LoadTeam.
		Vector3 slotPosition = SlotFadeInOut.transform.localPosition;
		slotPosition.x = -800;
		SlotFadeInOut.transform.localPosition = slotPosition;
		
		Vector3 infoPosition = InfoFadeInOut.transform.localPosition;
		infoPosition.x = 800;
		InfoFadeInOut.transform.localPosition = infoPosition;

		Vector3 teamPosition = TeamFadeInOut.transform.localPosition;
		teamPosition.y = -700;
		TeamFadeInOut.transform.localPosition = teamPosition;

		Vector3 playerCostPosition = PlayerCost.transform.localPosition;
		playerCostPosition.x = 800;
		PlayerCost.transform.localPosition = playerCostPosition;
		
		TeamFadeInOut.MoveEffectV(-700, 0, 1500, true);
		PlayerCostFadeInOut.MoveEffect(800, 0, UIFadeInOut.DefSpeed, true);
		// Clearing both flags stops a hide or team switch still in progress from completing after
		// the reopen.
		WaitFadeOut = false;
		WaitTeam = false;

		// PartyVali runs before curParty is read as the team to show.
		AS_GlobalData.Instance.PartyVali();

		m_CurTeam = AS_GlobalData.Instance.curParty;

		if (AS_GlobalData.Instance.partyTeamLimitEnabled == false)
		{
			for (int i = 0; i < AS_Define.MAX_PARTY; i++)
			{
				TeamButton[i].SetActive(i != m_CurTeam);
				TeamCheck[i].SetActive(i == m_CurTeam);
			}
		}
		else
		{
			// Paging mode opens the page that contains curParty; for example, curParty 4 gives
			// page 4 / 3 = 1.
			TeamSetPage(0);
		}
		
		StartCoroutine("LoadTeam");
	}
	//==========================================================
	public void Hide()
	{
		// Resets curPartyToSend and sends the party change before the panels slide out.
		curPartyToSend = 0;
		ClientSetParty();
		DoHide();
	}
	/// <summary>
	/// Loads and instantiates the send prefab on each call, then asks its AS_PartyChangeClass to
	/// send the party.
	/// </summary>
	public void ClientSetParty()
	{
		GameObject myPrefab = Resources.Load("UIPrefabs/ClientSendPartyChange", typeof(GameObject)) as GameObject;
		GameObject obj = GameObject.Instantiate(myPrefab) as GameObject;
		obj.GetComponent<AS_PartyChangeClass>().SendSetParty();
	}
	void DoHide()
	{
		AS_BackBarClass.Hide();
		
		WaitFadeOut = true;
		WaitTeam = false;
		// If the layer is visible, the panels slide out and Update finishes the hide. Otherwise
		// the title is restored at once, and either the character list is hidden or the button bar
		// is told the hide is complete.
		if(PartyEditLayer.activeSelf == true)
		{
			SlotFadeInOut.MoveEffect(0, -800, UIFadeInOut.DefSpeed, false);
			InfoFadeInOut.MoveEffect(0, 800, UIFadeInOut.DefSpeed, false);
			TeamFadeInOut.MoveEffectV(0, -600, 3000, false);
			PlayerCostFadeInOut.MoveEffect(0, 700, 3000, false);
		}
		else
		{
			TitleLayer.transform.parent = PartyEditLayer.transform;
			
			if(CharListMain != null)
			{
				CharListMain.Hide();
			}
			else
			{
				AS_MainButtonBarClass.instance.HideComplete();
			}
		}

		// Only a team with at least one member becomes curParty. Leaving an empty team keeps the
		// earlier selection.
		if (AS_GlobalData.Instance.PartySize(m_CurTeam) > 0)
		{
			AS_GlobalData.Instance.curParty = m_CurTeam;
		}
	}
	//==========================================================
	public void BackButtonClick ()
	{
        // The back button goes home through the main button bar instead of calling Hide.
        AS_MainButtonBarClass.instance.ToHome();
	}
	//==========================================================
	void LoadSlot(int slot, int UID, GameObject charPrefab)
	{
		// Three outcomes follow. A UID that resolves fills in the stats and the model. Otherwise
		// the friend slot gets the friend placeholder. Any other slot is shown as empty, and a UID
		// that does not resolve also lands in one of these last two cases.
		if(UID > 0)
		{
			AS_CharData		data = globalData.FindCharByUID(UID);
			
			if(data != null)
			{
				AS_CharacterDefine	define = AS_CharacterTable.Instance.GetCharDefine(data.ID);

				iconSlotEle[slot].gameObject.SetActive(true);
				
				string[]	szEles = new string[6]{"ele_light","ele_fire", "ele_water", "ele_wind", "ele_light", "ele_dark"};

				// element1 is cast to an int and used as the index into szEles for the element
				// icon.
				iconSlotEle[slot].SetSprite(szEles[(int)define.element1]);
				textSlotLevel[slot].gameObject.SetActive(true);
				textSlotCost[slot].gameObject.SetActive(true);
				buttonSlot[slot].SetActive(false);
				buttonChar[slot].gameObject.SetActive(true);
				textSlotLevel[slot].text = data.level.ToString();
				textSlotCost[slot].text = define.cost.ToString();
				SlotBuf[slot].SetActive(false);
				// Frame style 3 marks an occupied slot.
				LoadSlotBG(slot, 3);
				
				// The old model is destroyed before replacement. With a null prefab the method
				// returns here, leaving the stats shown without a model and SlotCharID unchanged.
				if(IconChar[slot].AniIcon != null)
					GameObject.Destroy(IconChar[slot].AniIcon);
				
				if(charPrefab == null)
					return;
				
				// The new model is parented under the slot's icon and posed at its origin. Its
				// collider is disabled, the Stand animation plays and the billboard is turned off.
				IconChar[slot].AniIcon = charPrefab;
				SlotCharID[slot] = data.ID;
				IconChar[slot].AniIcon.transform.parent = IconChar[slot].transform;
				IconChar[slot].AniIcon.transform.localRotation
					= new Quaternion(0.0f, 180.0f, 0.0f, 0.0f);
				IconChar[slot].AniIcon.transform.localPosition
					= new Vector3(0, 0, 0);
				IconChar[slot].AniIcon.GetComponent<SphereCollider>().enabled = false;

				IconChar[slot].AniIcon.GetComponent<Animation>().Play("Stand");
				IconChar[slot].AniIcon.GetComponent<CharacterBillboard>().Enable(false);
				return;
			}
		}

		if (slot == globalData.partyData[m_CurTeam].friendSlot)
		{
			buttonSlot[slot].gameObject.SetActive(false);
			buttonChar[slot].gameObject.SetActive(true);
			if(IconChar[slot].AniIcon != null)
				GameObject.Destroy(IconChar[slot].AniIcon);

			SlotCharID[slot] = 0;

			// The friend slot shows a clone of the hidden FriendSprite template instead of a
			// model.
			IconChar[slot].AniIcon = GameObject.Instantiate(FriendSprite) as GameObject;
			IconChar[slot].AniIcon.transform.parent = IconChar[slot].transform;
			IconChar[slot].AniIcon.transform.localRotation
				= new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
			IconChar[slot].AniIcon.transform.localPosition
				= new Vector3(0, 0, 0);
			SlotBuf[slot].SetActive(false);
			LoadSlotBG(slot, 3);
		}
		else
		{
			// The add button appears only while the party is below MAX_PARTY_MEMBER. A full party
			// gets the grayed frame instead.
			buttonSlot[slot].SetActive(globalData.PartySize(m_CurTeam) < AS_Define.MAX_PARTY_MEMBER);

			buttonChar[slot].gameObject.SetActive(false);
			SlotBuf[slot].SetActive(true);

			if (globalData.PartySize(m_CurTeam) < AS_Define.MAX_PARTY_MEMBER)
			{
				LoadSlotBG(slot, 1);
			}
			else
			{
				LoadSlotBG(slot, 2);
			}
		}
		// Shared tail for the friend and empty cases: the element, level and cost widgets are
		// hidden.
		iconSlotEle[slot].gameObject.SetActive(false);
		textSlotLevel[slot].gameObject.SetActive(false);
		textSlotCost[slot].gameObject.SetActive(false);
	}
	//==========================================================
	void Exchange(int slot, int slot2)
	{
		// Swaps every visible part of two slots instead of reloading them, so a drag needs no
		// bundle load. SlotBtnDrop swaps charUID in the data first and then calls this, so the UI
		// matches it.
		bool activeBuf = iconSlotEle[slot].gameObject.activeSelf;
		iconSlotEle[slot].gameObject.SetActive(iconSlotEle[slot2].gameObject.activeSelf);
		iconSlotEle[slot2].gameObject.SetActive(activeBuf);
		int spriteIDBuf;
		string strBuf;
		spriteIDBuf = iconSlotEle[slot].spriteId;
		iconSlotEle[slot].SetSprite(iconSlotEle[slot2].spriteId);
		iconSlotEle[slot2].SetSprite(spriteIDBuf);
		
		activeBuf = textSlotLevel[slot].gameObject.activeSelf;
		textSlotLevel[slot].gameObject.SetActive(textSlotLevel[slot2].gameObject.activeSelf);
		textSlotLevel[slot2].gameObject.SetActive(activeBuf);

		activeBuf = textSlotCost[slot].gameObject.activeSelf;
		textSlotCost[slot].gameObject.SetActive(textSlotCost[slot2].gameObject.activeSelf);
		textSlotCost[slot2].gameObject.SetActive(activeBuf);

		activeBuf = buttonChar[slot].gameObject.activeSelf;
		buttonChar[slot].gameObject.SetActive(buttonChar[slot2].gameObject.activeSelf);
		buttonChar[slot2].gameObject.SetActive(activeBuf);
		
		activeBuf = buttonSlot[slot].activeSelf;
		buttonSlot[slot].SetActive(buttonSlot[slot2].activeSelf);
		buttonSlot[slot2].SetActive(activeBuf);
		
		strBuf = textSlotLevel[slot].text;
		textSlotLevel[slot].text = textSlotLevel[slot2].text;
		textSlotLevel[slot2].text = strBuf;
		
		strBuf = textSlotCost[slot].text;
		textSlotCost[slot].text = textSlotCost[slot2].text;
		textSlotCost[slot2].text = strBuf;
		
		activeBuf = SlotBuf[slot].gameObject.activeSelf;
		SlotBuf[slot].gameObject.SetActive(SlotBuf[slot2].gameObject.activeSelf);
		SlotBuf[slot2].gameObject.SetActive(activeBuf);
		
		spriteIDBuf = SlotBGScript[slot].spriteId;
		SlotBGScript[slot].SetSprite(SlotBGScript[slot2].spriteId);
		SlotBGScript[slot2].SetSprite(spriteIDBuf);
		Color colorBuf = SlotBGScript[slot].color;
		SlotBGScript[slot].color = SlotBGScript[slot2].color;
		SlotBGScript[slot2].color = colorBuf;

		activeBuf = SlotAddScript[slot].activeSelf;
		SlotAddScript[slot].SetActive(SlotAddScript[slot2].activeSelf);
		SlotAddScript[slot2].SetActive(activeBuf);

		// spriteIDBuf is reused here as the temporary for the character IDs.
		spriteIDBuf = SlotCharID[slot];
		SlotCharID[slot] = SlotCharID[slot2];
		SlotCharID[slot2] = spriteIDBuf;

		GameObject gameObjectBuf = IconChar[slot].AniIcon;
		IconChar[slot].AniIcon = IconChar[slot2].AniIcon;
		IconChar[slot2].AniIcon = gameObjectBuf;
		// Each swapped model is reparented so that it follows its new slot's icon transform.
		if(IconChar[slot].AniIcon != null)
		{
			IconChar[slot].AniIcon.transform.parent = IconChar[slot].transform;
		}
		if (IconChar[slot2].AniIcon != null)
		{
			IconChar[slot2].AniIcon.transform.parent = IconChar[slot2].transform;
		}
	}
	//==========================================================
	//==========================================================
	void LoadSlotBG(int slot, int index)
	{
		// index 1 gives frame 1, white, with the add icon. index 2 gives frame 1 grayed to 0.4,
		// with the add icon. index 3 gives frame 3, white, with no add icon. index 4 gives frame 4
		// tinted yellow, marking the selected slot.
		SlotAddScript[slot].SetActive(index <= 2);
		if(index == 2)
		{
			SlotBGScript[slot].SetSprite("UnitFrame-1");
			SlotBGScript[slot].color = new Color(0.4f, 0.4f, 0.4f, 1.0f);
			return;
		}

		SlotBGScript[slot].SetSprite("UnitFrame-" + index);

		if (index == 4)
		{
			SlotBGScript[slot].color = new Color(1.0f, 1.0f, 0.5f, 1.0f);
		}
		else
		{
			SlotBGScript[slot].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		return;
	}
	//==========================================================
	void LoadLeaderMark()
	{
		AS_PartyData ptyData = globalData.partyData[m_CurTeam];

		// The mark shows only when the leader index is non-negative and that slot holds a
		// character. It sits at the leader slot's position, 20 units lower, and keeps its own z.
		if(ptyData.charLeader >= 0 && ptyData.charUID[ptyData.charLeader] > 0)
		{
			Vector3 vec = Slot[ptyData.charLeader].transform.localPosition;
			vec.z = LeaderSlotMark.transform.localPosition.z;
			vec.y -= 20f;

			LeaderSlotMark.transform.localPosition = vec;
			LeaderSlotMark.SetActive(true);
		}
		else
		{
			LeaderSlotMark.SetActive(false);
		}
	}
	//==========================================================
	void RefreshTotalCost(bool warning = false)
	{
		AS_PartyData ptyData = globalData.partyData[m_CurTeam];

		// Adds the define cost of each slot whose UID resolves to a character.
		int totalCost = 0;
		
		for(int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
		{
			if(ptyData.charUID[i] > 0)
			{
				AS_CharData	charData = globalData.FindCharByUID(ptyData.charUID[i]);
				if(charData != null)
				{
					totalCost += AS_CharacterTable.Instance.GetCharDefine(charData.ID).cost;
				}
			}
		}

		// The cap comes from the rank table entry for playerRank. For example, a total of 45
		// against a cap of 40 shows "45 / 40" in red, and with warning set it also shows system
		// message 302.
		int curMaxCost = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost;
		
		TextCostTotal.text = totalCost + " / " + curMaxCost;

		if(curMaxCost < totalCost)
		{
			TextCostTotal.color = new Color(1.0f, 0.0f, 0.0f, 1.0f);
			if(warning)
				AS_MessageClass.ShowSys(302);
		}
		else
		{
			TextCostTotal.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
	}
	//==========================================================
	IEnumerator	ProcLoadSlot(int i, int UID)
	{
		// Loads one character's model through the shared loader, waiting frame by frame, and then
		// fills the slot. A UID that does not resolve passes a null prefab to LoadSlot.
		GameObject charPrefab = null;
		
		AS_CharData	data = globalData.FindCharByUID(UID);
		
		if(data != null)
		{
			bundleLoader.Reset();
			bundleLoader.LoadAndResolvingAlias(data.ID);

			do
			{
				yield return null;

			} while (!bundleLoader.Loaded);

			charPrefab = bundleLoader.newChar;

			bundleLoader.Reset();
		}

		LoadSlot(i, UID, charPrefab);
	}

	IEnumerator	LoadTeam()
	{
	    // Waits one frame, then clears Loaded so team clicks are ignored until every slot is
	    // filled.
	    yield return null;
		
		Loaded = false;
		
		LoadLeaderMark();
		RefreshTotalCost();

		textLeaderSkill.text = string.Empty;
		textLeaderSkillDec.text = string.Empty;
		
		// Every slot is first reset to its empty or friend look before the team's characters are
		// loaded.
		for(int i=0; i < AS_Define.MAX_PARTY_SLOT; i++)
		{
			LoadSlot(i, 0, null);
		}

		AS_PartyData ptyData = globalData.partyData[m_CurTeam];

		// With a valid leader, the leader's slot becomes current, its card info loads and the
		// leader skill name and description are filled.
		if(ptyData.charLeader >= 0 && ptyData.charUID[ptyData.charLeader] > 0)
		{
			m_CurSlot = ptyData.charLeader;
			
			GetComponent<AS_PartyEditInfoClass>().LoadCardInfo(m_CurTeam, m_CurSlot,ptyData.charUID[ptyData.charLeader]);
			
			string leaderSkillDecString = string.Empty;
			AS_CharData charData = globalData.FindCharByUID(ptyData.charUID[ptyData.charLeader]);
			if(charData != null)
			{
				AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charData.ID);

				string skillName;
				// The string map is looked up at leaderSkill + 300000 for the name and leaderSkill
				// + 400000 for the description.
				AS_StringTable.Instance.stringMap.TryGetValue(charDefine.leaderSkill + 300000, out skillName);
				textLeaderSkill.text = skillName;
				AS_StringTable.Instance.stringMap.TryGetValue(charDefine.leaderSkill + 400000, out leaderSkillDecString);
			}
			else
			{
				textLeaderSkill.text = string.Empty;
			}

			AS_Localization lozlProjType = AS_ProjectSetting.Instance.localization;

			// For the LIFE_IN_CHINA localization, the name font is made smaller and the
			// description is passed through StringCommand.LimitMultiLine with 25 and 2.
			if (lozlProjType == AS_Localization.LIFE_IN_CHINA)
			{
				textLeaderSkill.characterSize = 9.0f;
				leaderSkillDecString = StringCommand.LimitMultiLine(leaderSkillDecString, 25, 2);
			}

			textLeaderSkillDec.text = leaderSkillDecString;
		}
		else
		{
			m_CurSlot = 0;
			GetComponent<AS_PartyEditInfoClass>().LoadCardInfo(m_CurTeam, m_CurSlot, 0);
			textLeaderSkill.text = string.Empty;
			textLeaderSkillDec.text = string.Empty;
		}

		// Characters are loaded one after another, each waiting on the shared loader, so a team
		// fills over several frames.
		for(int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
		{
			if(ptyData.charUID[i] > 0)
			{
				int UID = ptyData.charUID[i];
				
				GameObject charPrefab = null;
				AS_CharData	data = globalData.FindCharByUID(UID);
				
				if(data != null)
				{
					bundleLoader.Reset();
					bundleLoader.LoadAndResolvingAlias(data.ID);
					
					do
					{
						yield return null;
						
					} while (!bundleLoader.Loaded);
					
					charPrefab = bundleLoader.newChar;
					
					bundleLoader.Reset();
				}
				
				LoadSlot(i, UID, charPrefab);
			}
			else
			{
				LoadSlot(i, 0, null);
			}
		}

		Loaded = true;
		// Once all slots are filled, the current slot gets the selected frame.
		LoadSlotBG(m_CurSlot, 4);

		// Frees assets no longer referenced, such as the previous team's destroyed models.
		Resources.UnloadUnusedAssets();

		// The slots and info panel slide in only now, after loading.
		SlotFadeInOut.MoveEffect(-800, 0, UIFadeInOut.DefSpeed, true);
		InfoFadeInOut.MoveEffect(800, 0, UIFadeInOut.DefSpeed, true);
    }
	//==========================================================
	public void TeamButton1()
	{
		TeamButtonClick(0);
	}
	public void TeamButton2()
	{
		TeamButtonClick(1);
	}
	public void TeamButton3()
	{
		TeamButtonClick(2);
	}
	public void TeamButton4()
	{
		TeamButtonClick(3);
	}
	public void TeamButton5()
	{
		TeamButtonClick(4);
	}
	//==========================================================
	void TeamButtonClick(int index)
	{
		// Ignored during a hide, a pending team switch or a team load.
		if (WaitFadeOut)
			return;

		if (WaitTeam)
			return;

		if (Loaded == false)
			return;
		// Check marks update even when the same team is picked again. The method then returns
		// without reloading.
		for(int i=0; i < AS_Define.MAX_PARTY; i++)
		{
			TeamButton[i].SetActive(i != index);
			TeamCheck[i].SetActive(i == index);
		}

		if (index == m_CurTeam)
			return;

		m_CurTeam = index;

		// Both panels slide out from their current x. Update sees WaitTeam and reloads once the
		// slot panel stops.
		Vector3 pos = SlotFadeInOut.transform.localPosition;
		SlotFadeInOut.MoveEffect(pos.x, -800, UIFadeInOut.DefSpeed, false);
		pos = InfoFadeInOut.transform.localPosition;
		InfoFadeInOut.MoveEffect(pos.x, 800, UIFadeInOut.DefSpeed, false);

		WaitTeam = true;
	}

	public void TeamExButton1()
	{
		TeamExButtonClick(0);
	}
	public void TeamExButton2()
	{
		TeamExButtonClick(1);
	}
	public void TeamExButton3()
	{
		TeamExButtonClick(2);
	}
	void TeamExButtonClick(int index)
	{
		if (WaitFadeOut)
			return;

		if (WaitTeam)
			return;

		if (Loaded == false)
			return;

		// Works like TeamButtonClick, but index is relative to the page: button 2 on page 1 is
		// team 5.
		int team = 0;
		for (int i = 0; i < TEAM_PER_PAGE; i++)
		{
			team = i + TeamPageOffset * TEAM_PER_PAGE;
			TeamEx[i].SetActive(team < AS_GlobalData.Instance.playerData.partyTeamLimit);
			TeamExButton[i].SetActive(i != index);
			TeamExCheck[i].SetActive(i == index);
		}

		team = index + TeamPageOffset * TEAM_PER_PAGE;
		if (team == m_CurTeam)
			return;

		m_CurTeam = team;

		Vector3 pos = SlotFadeInOut.transform.localPosition;
		SlotFadeInOut.MoveEffect(pos.x, -800, UIFadeInOut.DefSpeed, false);
		pos = InfoFadeInOut.transform.localPosition;
		InfoFadeInOut.MoveEffect(pos.x, 800, UIFadeInOut.DefSpeed, false);

		WaitTeam = true;
	}

	public void BackButton()
	{
		TeamSetPage(-1);
	}
	public void NextButton()
	{
		TeamSetPage(1);
	}

	void TeamSetPage(int value)
	{
		// A nonzero value steps pages and wraps around. With partyTeamLimit 7 the last page is (7
		// - 1) / 3 = 2, so back from page 0 goes to 2 and next from page 2 goes to 0. Zero jumps
		// to the page that holds curParty.
		if (value != 0)
		{
			TeamPageOffset += value;
			if (TeamPageOffset < 0)
			{
				TeamPageOffset = (AS_GlobalData.Instance.playerData.partyTeamLimit - 1) / TEAM_PER_PAGE;
			}
			else if (TeamPageOffset > (AS_GlobalData.Instance.playerData.partyTeamLimit - 1) / TEAM_PER_PAGE)
			{
				TeamPageOffset = 0;
			}
		}
		else
		{
			TeamPageOffset = AS_GlobalData.Instance.curParty / TEAM_PER_PAGE;
		}

		// The first button's Leader and Crown children show only on page 0, which is team 1.
		TeamEx[0].transform.Find("Leader").gameObject.SetActive(TeamPageOffset == 0);
		TeamEx[0].transform.Find("Crown").gameObject.SetActive(TeamPageOffset == 0);

		for (int i = 0; i < TEAM_PER_PAGE; i++)
		{
			int team = i + TeamPageOffset * TEAM_PER_PAGE;
			TeamEx[i].SetActive(team < AS_GlobalData.Instance.playerData.partyTeamLimit);
			TeamExButton[i].SetActive(team != m_CurTeam);
			TeamExCheck[i].SetActive(team == m_CurTeam);

			tk2dTextMesh tm = TeamExCheck[i].transform.Find("No").GetComponent<tk2dTextMesh>();
			// Labels count from 1, so team index 4 shows "5".
			string no = (++team).ToString();

			TeamExButton[i].transform.Find("ButtonGraphic/No").GetComponent<tk2dTextMesh>().text = no;
			tm.text = no;
		}
	}
	//==========================================================
	public void SlotBtnDown1()
	{
		SlotBtnDown(0);
	}
	public void SlotBtnDown2()
	{
		SlotBtnDown(1);
	}
	public void SlotBtnDown3()
	{
		SlotBtnDown(2);
	}
	public void SlotBtnDown4()
	{
		SlotBtnDown(3);
	}
	public void SlotBtnDown5()
	{
		SlotBtnDown(4);
	}
	public void SlotBtnDown6()
	{
		SlotBtnDown(5);
	}
	public void SlotBtnDown7()
	{
		SlotBtnDown(6);
	}
	public void SlotBtnDown8()
	{
		SlotBtnDown(7);
	}
	public void SlotBtnDown9()
	{
		SlotBtnDown(8);
	}
	//==========================================================
	void SlotBtnDown(int index)
	{
		// curSlot BG -->  Normal
		// index BG --> Select
		// info Card Update

		AS_PartyData ptyData = globalData.partyData[m_CurTeam];

		// The old selection reverts to frame 3 if it holds a character or is the friend slot.
		// Otherwise it gets frame 1 while the party is below 5 members, and frame 2 when it is
		// not.
		if(ptyData.charUID[m_CurSlot] > 0 || ptyData.friendSlot == m_CurSlot)
		{
			LoadSlotBG(m_CurSlot, 3);
		}
		else
		{
			LoadSlotBG(m_CurSlot, (globalData.PartySize(m_CurTeam)) < 5 ? 1 : 2 );
		}

		LoadSlotBG(index, 4);

		if(m_CurSlot != index)
		{
			m_CurSlot = index;
			
			// Card info reloads only when the selection moves to a different slot.
			GetComponent<AS_PartyEditInfoClass>().LoadCardInfo(m_CurTeam, m_CurSlot, ptyData.charUID[index]);
		}
		
		// Tapping an empty non-friend slot opens the character list at once.
		if(ptyData.charUID[m_CurSlot] == 0 && ptyData.friendSlot != m_CurSlot)
		{
			MemberChange();
		}
	}

	//==========================================================
	public void SlotBtnDrop1()
	{
		SlotBtnDrop(0);
	}
	public void SlotBtnDrop2()
	{
		SlotBtnDrop(1);
	}
	public void SlotBtnDrop3()
	{
		SlotBtnDrop(2);
	}
	public void SlotBtnDrop4()
	{
		SlotBtnDrop(3);
	}
	public void SlotBtnDrop5()
	{
		SlotBtnDrop(4);
	}
	public void SlotBtnDrop6()
	{
		SlotBtnDrop(5);
	}
	public void SlotBtnDrop7()
	{
		SlotBtnDrop(6);
	}
	public void SlotBtnDrop8()
	{
		SlotBtnDrop(7);
	}
	public void SlotBtnDrop9()
	{
		SlotBtnDrop(8);
	}
	//==========================================================
	void SlotBtnDrop(int index)
	{
		// The drop point is the dragged slot's position plus the button's offset. The first other
		// slot within 115 units is the target, compared squared against 13225. For example, a
		// delta of (100, 50) gives 12500, so the slots swap.
		for(int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
		{
			if(index == i)
				continue;
			
			Vector3 indexLoc = Slot[index].transform.localPosition
				+ buttonChar[index].transform.localPosition;

			Vector3 slotLoc = Slot[i].transform.localPosition;
			
			Vector3 delLoc = indexLoc - slotLoc;	
			
			if((delLoc.x*delLoc.x + delLoc.y*delLoc.y) < 115*115)
			{
				AS_PartyData ptyData = globalData.partyData[m_CurTeam];
				
				// friendSlot and charLeader follow the moved character to its new slot.
				if(ptyData.friendSlot == index)
				{
					ptyData.friendSlot = i;
				}
				else if(ptyData.friendSlot == i)
				{
					ptyData.friendSlot = index;
				}
				
				if(ptyData.charLeader == index)
				{
					ptyData.charLeader = i;
				}
				else if(ptyData.charLeader == i)
				{
					ptyData.charLeader = index;
				}
				
				int		charUIDBuf;
				
				charUIDBuf = ptyData.charUID[index];
				ptyData.charUID[index] = ptyData.charUID[i];
				ptyData.charUID[i] = charUIDBuf;
				
				Exchange(index, i);
				
				m_CurSlot = i;
				// The target slot becomes current and gets the selected frame. For a character,
				// the terrain skill is re-checked for that slot.
				LoadSlotBG(m_CurSlot, 4);
				if(ptyData.charUID[i] > 0)
				{
					AS_CharData		charData = globalData.FindCharByUID(ptyData.charUID[i]);
					GetComponent<AS_PartyEditInfoClass>().ValiTerrainSkill(m_CurSlot, charData.terrainSkillID);
				}
				
				break;
			}
		}

		LoadLeaderMark();

		// The dragged button snaps back to its slot's origin, keeping its z, whether or not a swap
		// happened.
		Vector3 pos = buttonChar[index].transform.localPosition;
		pos.x = pos.y = 0;
		buttonChar[index].transform.localPosition = pos;

	}
	//==========================================================
	void MemberChange()
	{
		// Hides the layer, hands the back bar to the list's back button and opens the character
		// list for the current team and slot. The list calls UIDSelectCallBack when it finishes.
		PartyEditLayer.SetActive(false);
		AS_BackBarClass.Hide();
		AS_BackBarClass.Show(CharListMain.ButtonBack, TitleLayer);
		CharListMain.Mode (m_CurTeam, m_CurSlot, UIDSelectCallBack);
	}
	//==========================================================
	public void UIDSelectCallBack ()
	{
		// A cancelled pick only restores the screen. Picking the character already in the slot
		// removes it, and picking another character puts that one in the slot.
		PartyEditLayer.SetActive(true);

		bool restorePos = true;
		if(CharListMain.CancelSelect == false)
		{
			if(CharListMain.charUIDSelected > 0)
			{
				if(CharListMain.charUIDSelected == globalData.partyData[m_CurTeam].charUID[m_CurSlot])
				{
					// Removal requires PartyMemberCount above 1, and on team 0 also more than one
					// member in this team. Otherwise system message 203 or 204 is shown.
					if(AS_GlobalData.Instance.PartyMemberCount() > 1)
					{
						if(m_CurTeam != 0 || AS_GlobalData.Instance.PartySize(m_CurTeam) > 1)
						{
							if(globalData.partyData[m_CurTeam].charLeader == m_CurSlot)
							{
								// If the removed character was the leader, leadership passes to
								// the first other occupied slot.
								for(int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
								{
									if(globalData.partyData[m_CurTeam].charUID[i] > 0
										&& i != m_CurSlot)
									{
										globalData.partyData[m_CurTeam].charLeader = i;
										break;
									}
								}
							}

							if(globalData.partyData[m_CurTeam].charUID[m_CurSlot] != 0)
							{
								globalData.partyData[m_CurTeam].charUID[m_CurSlot] = 0;
								globalData.PartySize(m_CurTeam);
								LoadSlot(m_CurSlot, 0, null);
								GetComponent<AS_PartyEditInfoClass>().LoadCardInfo(m_CurTeam, m_CurSlot, 0);
								// restorePos false marks a removal, so the sync rate effect below
								// is skipped.
								restorePos = false;
							}
							
							AS_GlobalData.Instance.PartyValiTeam();
						}
						else
						{
							AS_MessageClass.ShowSys(204);
						}
					}
					else
					{
						AS_MessageClass.ShowSys(203);
					}
				}
				else
				{
					globalData.partyData[m_CurTeam].charUID[m_CurSlot] = CharListMain.charUIDSelected;
					// The first member added to an empty team becomes its leader.
					if (globalData.PartySize(m_CurTeam) == 1)
						globalData.partyData[m_CurTeam].charLeader = m_CurSlot;
					// The model loads in a coroutine, while the card info updates right away.
					StartCoroutine(ProcLoadSlot(m_CurSlot, CharListMain.charUIDSelected));
					GetComponent<AS_PartyEditInfoClass>().LoadCardInfo(m_CurTeam, m_CurSlot, CharListMain.charUIDSelected);
				}
				
				// Passing true shows the over-cost message when the cap is exceeded.
				RefreshTotalCost(true);
			}
				
			LoadLeaderMark();
			ValiLeaderSkill();
			// After any pick, empty non-friend slots are refreshed: with a full party their add
			// buttons are hidden and their frames grayed.
			bool bPartySize = globalData.PartySize(m_CurTeam) >= AS_Define.MAX_PARTY_MEMBER ? true : false;

			for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
			{
				if ((i != globalData.partyData[m_CurTeam].friendSlot) && globalData.partyData[m_CurTeam].charUID[i] == 0)
				{
					buttonSlot[i].gameObject.SetActive(!bPartySize);
					LoadSlotBG(i, bPartySize ? 2 : 1);
				}
			}

			LoadSlotBG(m_CurSlot, 4);
		}

		// With the sync rate UI on, the effect starts when the kept character has breakMaxSync or
		// any added stats. It is cleared when the slot is empty or its UID does not resolve.
		if( AS_GlobalData.Instance.syncRateUIEnabled == true )
		{
			if(globalData.partyData[m_CurTeam].charUID[m_CurSlot] != 0)
			{
				AS_CharData data = globalData.FindCharByUID(globalData.partyData[m_CurTeam].charUID[m_CurSlot]);

				if (data != null)
				{
					if (restorePos)
					{
						AS_CharacterDefine define = AS_CharacterTable.Instance.GetCharDefine(data.ID);
						int addSync = data.addHp + data.addAtk + data.addDef + data.addHel;

						if (data.breakMaxSync > 0 || addSync > 0)
						{
							GetComponent<AS_PartyEditInfoClass>().StartSyncRateEffect();
						}
					}
				}
				else
				{
					GetComponent<AS_PartyEditInfoClass>().CleanSyncRate();
				}
			}
			else
			{
				GetComponent<AS_PartyEditInfoClass>().CleanSyncRate(); 
			}
		}

		// All panels slide back in, and the title is handed to the back bar again.
		SlotFadeInOut.MoveEffect(-800, 0, UIFadeInOut.DefSpeed, true);
		InfoFadeInOut.MoveEffect(800, 0, UIFadeInOut.DefSpeed, true);
		TeamFadeInOut.MoveEffectV(-600, 0, 1500, true);
		PlayerCostFadeInOut.MoveEffect(700, 0, UIFadeInOut.DefSpeed, true);
		AS_BackBarClass.Show(TitleLayer);
	}


	void LeaderChange()
	{
		// Does nothing if the current slot is already the leader. Otherwise it moves the leader
		// mark, reloads the card info and refreshes the leader skill text.
		if(globalData.partyData[m_CurTeam].charLeader == m_CurSlot)
			return;
		
		globalData.partyData[m_CurTeam].charLeader = m_CurSlot;
		LoadLeaderMark();
		
		leaderUID = globalData.partyData[m_CurTeam].charUID[m_CurSlot];
		GetComponent<AS_PartyEditInfoClass>().LoadCardInfo(m_CurTeam, m_CurSlot, leaderUID);
		
		ValiLeaderSkill();
	}
	//==========================================================
	private void ValiLeaderSkill()
	{
		// Looks up the leader's character and shows its skill name and description from the string
		// map. Both are emptied when the leader's UID does not resolve.
		AS_CharData data = globalData.FindCharByUID(globalData.partyData[m_CurTeam].charUID[globalData.partyData[m_CurTeam].charLeader]);

		if(data != null)
		{
			AS_CharacterDefine define = AS_CharacterTable.Instance.GetCharDefine(data.ID);

			string skillName;
			AS_StringTable.Instance.stringMap.TryGetValue(define.leaderSkill + 300000, out skillName);
			textLeaderSkill.text = skillName;

			AS_StringTable.Instance.stringMap.TryGetValue(define.leaderSkill + 400000, out skillName);
			textLeaderSkillDec.text = skillName;
		}
		else
		{
			textLeaderSkill.text = string.Empty;
			textLeaderSkillDec.text = string.Empty;
		}
	}
	//==========================================================
	void InfoButtonDown()
	{
		// Starts the long press that Update times.
		InfoButton = true;
		HoldTime = 0;
	}
	void InfoButtonUp()
	{
		InfoButton = false;
		HoldTime = 0;
	}
	//==========================================================
	public void DragButtonDown()
	{
		// Ignored while a long press is pending or a hide or team switch is running.
		if (InfoButton == true)
			return;

		if (WaitFadeOut)
			return;

		if (WaitTeam)
			return;

		BGScrDragDown = true;
		
		return;
	}
	//==========================================================
	public void DragButtonRelease()
	{
		// Release always clears the drag flag and snaps the handle back to where Awake found it.
		BGScrDragDown = false;
		BGDragButton.localPosition = BGScrOrgPos;
	}
}
