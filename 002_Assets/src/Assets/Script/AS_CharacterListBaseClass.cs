/*
 * Drives a scrollable character-list screen built on tk2d UI: it sets up the list layer and a
 * bottom bar, fills a pool of reusable character buttons from a character data list, then sorts,
 * filters and lays them out in a five-column grid, loading icons only near the visible area.
 * Selection runs in single mode, where a pick stores the UID and invokes the stored callback, or
 * in multi mode, where picks toggle entries in a fixed-size UID array shown with numbered marks.
 * Subclasses call InitAwake before anything else, then PopUp to show the list;
 * UpdateCharListBySort reorders the buttons, filters them into charDisplayList and positions them
 * through UpdateCharListPos. WaitFade blocks hiding, sorting and the sort menu while a slide
 * animation is running.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_CharacterListBaseClass : MonoBehaviour {

	public GameObject	CharacterListLayer;
	public GameObject	TitleLayer;
	public GameObject	charIconPrefab;

	protected UIFadeInOut CharListFadeInOut;
	protected GameObject scrollAreaObject;
	protected tk2dUIScrollableArea scrollAreaClass;
	protected GameObject CharListBottomBar;
	protected AS_CharSelectConfirm CharSelectConfirm;

	/// <summary>
	/// Subset of charButtonList that passed the current filter; layout, the count text and icon
	/// streaming all work from this list.
	/// </summary>
	protected List<AS_CharacterBoxButtonClass > charDisplayList = new List<AS_CharacterBoxButtonClass >();
	/// <summary>
	/// Pool of button components reused across builds; after UpdateCharListBySort, index i holds
	/// the button for charActiveList[i], which the filter methods rely on.
	/// </summary>
	protected List<AS_CharacterBoxButtonClass > charButtonList = new List<AS_CharacterBoxButtonClass >();
	/// <summary>
	/// Keyed by character UID; ValiMarkParty fills it with every UID placed in any party slot.
	/// </summary>
	protected Dictionary<int, int> MarkParty = new Dictionary<int, int>();
	private GameObject CountBox;
	private tk2dTextMesh CharCount;
	public GameObject SortTitle;
	private GameObject SortMenu;
	protected tk2dSprite SpriteSortTitle;
	private AS_BackButtonClass SortBackButton;
	private bool SortOrder = false;

	/// <summary>
	/// UID of a character pinned to the first grid cell in non-type layouts; 0 pins nothing.
	/// </summary>
	protected int MemberSelect = 0;
	/// <summary>
	/// Characters shown by this list; when left null, BuildCharList points it at the global
	/// charData list itself, so changes to one are seen in the other.
	/// </summary>
	protected List<AS_CharData> charActiveList;
	protected        bool MultiSelect = false;
	public	bool CancelSelect;
	public	int	charUIDSelected;
	protected int SelectMax = AS_Define.MAX_SELECT;
	/// <summary>
	/// Multi-select slots holding UIDs, with 0 meaning empty; PopUp and ButtonBack recreate the
	/// array with SelectMax entries.
	/// </summary>
	public	int[] charUIDMultiSelected = new int[AS_Define.MAX_SELL_CHAR];
	/// <summary>
	/// True while the list slides in or out; Hide, SortTitleButtonClick and UpdateCharListBySort
	/// return early while it is set.
	/// </summary>
	protected bool WaitFade = false;

	/// <summary>
	/// In single-select mode, LockCharCallback also applies the lock state to the button only when
	/// this is true.
	/// </summary>
	public bool ChangeLockState = false;

	public tk2dSpriteCollectionData	CollectionData;
	public tk2dSpriteCollectionData	BaseCollectionData;
	public tk2dSpriteCollectionData	TypeCollectionData;
	public tk2dSpriteCollectionData	RaceSpriteCollection;
	
	/// <summary>
	/// Type group titles indexed by the character type value, created on demand by
	/// UpdateCharListPos.
	/// </summary>
	GameObject[] TitleType = new GameObject[10];

	protected System.Action SelectCallBack;


	protected void InitAwake()
	{
		// Needs a CharListSettingClass on the same GameObject; its prefab replaces any value set
		// in the inspector.
		charIconPrefab = gameObject.GetComponent<CharListSettingClass>().charIconPrefab;
		// The title layer is kept under the list layer and hidden until a subclass uses it;
		// HideEffect restores this same state.
		if(TitleLayer != null){
			TitleLayer.transform.parent = CharacterListLayer.transform;
			TitleLayer.SetActive(false);
		}
		CharListFadeInOut = CharacterListLayer.GetComponent<UIFadeInOut>();
		scrollAreaObject = CharacterListLayer.transform.Find("CharListScrollableArea").gameObject;
		scrollAreaClass = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		// Create BottomBar.
		GameObject obj2 = Resources.Load("UIPrefabs/CharListBottomBar", typeof(GameObject)) as GameObject;
		CharListBottomBar = Instantiate(obj2) as GameObject;
		CharListBottomBar.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (LowerCenter)").transform;
		CharListBottomBar.transform.localPosition = obj2.transform.localPosition;
		CountBox = CharListBottomBar.transform.Find("CountBox").gameObject;
		CountBox.SetActive(false);
		CharCount = CharListBottomBar.transform.Find("CountBox/TextCount").GetComponent<tk2dTextMesh>();

		// The confirm bar lives on the bottom bar prefab and starts hidden without animation.
		CharSelectConfirm = CharListBottomBar.GetComponent<AS_CharSelectConfirm>();
		CharSelectConfirm.HideImmid();

		// Runs last because it reads scrollAreaObject and scrollAreaClass assigned above.
		calcListLayerSize();
	}

	protected IEnumerator LoadBaseCollectionData() {
		// All three bundle loads are started before any waiting, so they proceed together; the
		// loops below then wait for each in turn and store its collection.
		AS_AssetsBundleCollectionDataClass loader = 
			AS_AssetsBundleCollectionDataClass.Load(CharacterListLayer, AS_Define.GetLocalizationPath() + 
			                                        "/UI/CharListBaseTextSpriteCollection", false);
		AS_AssetsBundleCollectionDataClass loaderType = 
			AS_AssetsBundleCollectionDataClass.Load(CharacterListLayer.transform.Find("DonwloadType").gameObject, AS_Define.GetLocalizationPath() + "/UI/TypeTextSpriteCollection", false);
		AS_AssetsBundleCollectionDataClass loaderRace = 
			AS_AssetsBundleCollectionDataClass.Load(CharacterListLayer.transform.Find("DonwloadRare").gameObject, AS_Define.GetLocalizationPath() + "/UI/RaceTextSpriteCollection", false);

		while (!loader.Loaded) {
			yield return null;
		}
		BaseCollectionData = loader.Data;

		while (!loaderType.Loaded) {
			yield return null;
		}
		TypeCollectionData = loaderType.Data;

		while (!loaderRace.Loaded) {
			yield return null;
		}
		RaceSpriteCollection = loaderRace.Data;
	}


	void Update () {
		
	}
	
	protected void OnDestroyBase(){
	}

	/// <summary>
	/// Instantiates the base layer under the upper-center anchor, leaves it inactive and returns
	/// its CharListMain child, which is the object a list component is expected to live on.
	/// </summary>
	public static GameObject CreateUIBase(){
			GameObject prefab = Resources.Load("UIPrefabs/CharListBaseLayer", typeof(GameObject)) as GameObject;
		GameObject obj = Instantiate(prefab) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			obj.transform.localPosition = prefab.transform.localPosition;
			obj.SetActive(false);
			return obj.transform.Find("CharListMain").gameObject;
	}

	public void CreateSort(){
		// No sort controls exist during the tutorial, so every later use of SortTitle, SortMenu
		// and SpriteSortTitle checks for null.
		if(AS_TutorialClass.IsTutorial()) return;

		GameObject prefab = Resources.Load("UIPrefabs/SortTitle", typeof(GameObject)) as GameObject;
		SortTitle = Instantiate(prefab) as GameObject;
		SortTitle.transform.parent = transform.parent;
		SortTitle.transform.localPosition = prefab.transform.localPosition;
		SortTitle.name = "SortTitle";
			
		SpriteSortTitle = SortTitle.transform.Find("Text").GetComponent<tk2dSprite>();

		tk2dUIItem uiitem = SortTitle.transform.Find ("TitleButton").GetComponent<tk2dUIItem>();
		// Clicks reach this object by SendMessage, so these method name strings must match
		// SortTitleButtonClick and OrderButtonClick below.
		uiitem.sendMessageTarget = gameObject;
		uiitem.SendMessageOnClickMethodName = "SortTitleButtonClick";

		uiitem = SortTitle.transform.Find ("OrderButton").GetComponent<tk2dUIItem>();
		uiitem.sendMessageTarget = gameObject;
		uiitem.SendMessageOnClickMethodName = "OrderButtonClick";

		// Create SortLayer.
		prefab = Resources.Load("UIPrefabs/SortLayer", typeof(GameObject)) as GameObject;
		SortMenu = Instantiate(prefab) as GameObject;
		SortMenu.transform.parent = transform.parent;
		SortMenu.transform.localPosition = prefab.transform.localPosition;
		SortMenu.name = "SortLayer";
		SortMenu.SetActive(false);
			
		SortBackButton = SortMenu.GetComponent<AS_BackButtonClass>();
	}

	public void DestroyUIBase(){
			Destroy(CharacterListLayer);
		Destroy(CharListBottomBar);
	}

	/// <summary>
	/// Fits the scroll area to the UI height: the bottom mask sits at -1.38 + (1920 - Height) *
	/// 0.001, so Height 1620 gives -1.08, a visible length of 1.08, a collider 1.08 tall centered
	/// at -0.54, and a scrollbar length of 0.905.
	/// </summary>
	void calcListLayerSize(){
		int Height = ScreenCmd.HightUI();
		
		Transform anchorB = scrollAreaObject.transform.Find ("Masks/BottomMask");
		Vector3 pos = anchorB.localPosition;
		pos.y = -1.38f - (1920 -Height) * -0.3f/300;
		anchorB.transform.localPosition = pos;

		scrollAreaClass.VisibleAreaLength = Math.Abs(pos.y);
		BoxCollider bc = scrollAreaClass.GetComponent<BoxCollider>();
		Vector3 size = bc.size;
		size.y = scrollAreaClass.VisibleAreaLength;
		bc.size = size;
		
		Vector3 center = bc.center;
		// The collider grows downward from the top edge, so its center is half its height below
		// zero.
		center.y = bc.size.y *-0.5f;
		bc.center = center;

		if(scrollAreaClass.scrollBar != null){
			scrollAreaClass.scrollBar.scrollBarLength = scrollAreaClass.VisibleAreaLength-0.05f -0.125f;
			tk2dSlicedSprite spr = scrollAreaClass.scrollBar.transform.Find ("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 dim = spr.dimensions;
			// The sliced sprite is sized in units 1000 times the scene units used here, matching
			// the 0.001 scale given to icons; a 0.905 bar gives a 905-unit background.
			dim.y = scrollAreaClass.scrollBar.scrollBarLength*1000f;
			spr.dimensions = dim;
			
			bc = scrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			
			size = bc.size;
			size.y = scrollAreaClass.scrollBar.scrollBarLength;
			bc.size = size;
			center = bc.center;
			center.y = bc.size.y *-0.5f;
			bc.center = center;
		}
		// Only applies if the sort menu already exists when this runs; with Height 1420 the menu
		// is placed at y = 100.
		if(SortMenu != null){
			pos = SortMenu.transform.localPosition;
			pos.y = (1620f -Height)/2;
			SortMenu.transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Rebuilds MarkParty from every party; a UID of 0 marks an empty slot and is skipped, and a
	/// character in several parties is added once.
	/// </summary>
	public void ValiMarkParty()
	{
		MarkParty.Clear();
		int charUID;
		for(int i = 0; i < AS_GlobalData.Instance.partyData.Count; ++i)
		{
			for(int j = 0; j < AS_Define.MAX_PARTY_SLOT; ++j)
			{
				charUID = AS_GlobalData.Instance.partyData[i].charUID[j];
				if(charUID != 0 && !MarkParty.ContainsKey(charUID))
				{
					MarkParty.Add(charUID, (int)DEFINE.GamePlaySlotType.Normal);
				}
			}
		}
	}

	/// <summary>
	/// Shows the list and resets the selection state; callers read charUIDSelected,
	/// charUIDMultiSelected and CancelSelect when CallBack fires.
	/// </summary>
	public void PopUp(System.Action CallBack){

		WaitFade = false;
		CancelSelect = false;
		charUIDSelected = 0;
		charUIDMultiSelected = new int[SelectMax];
		
		SelectCallBack = CallBack;
		
		CharacterListLayer.SetActive(true);
		CharListBottomBar.SetActive(true);
		CountBox.SetActive(true);
		// Buttons kept from an earlier showing may still carry marks and locks, so each one is
		// cleared before reuse.
		for(int i=0;i<charButtonList.Count;i++){
			charButtonList[i].CanSelectEnable(true);
			charButtonList[i].PartyNSelMarkEnable(false, false, false);
			charButtonList[i].SelectMarkEnable(false, 0);
			
			charButtonList[i].Lock(false);
		}

		// The ID sort type is not kept between showings; it is replaced by the default order and
		// the data is re-sorted.
		if(AS_GlobalData.Instance.charSortType == AS_Define.SORT_ID){
			AS_GlobalData.Instance.charSortType = AS_Define.SORT_DEFAULT;
			AS_GlobalData.Instance.CharSorting(AS_GlobalData.Instance.charSortType);	// Sorting
		}
		
		if(!AS_TutorialClass.IsTutorial() && AS_GlobalData.Instance.FindHimts(AS_Define.UI_HIMTS_CHAR)){
			AS_GlobalData.Instance.CharSorting(AS_GlobalData.Instance.charSortType);	// Sorting
		}
		// Errors while restoring the sort title are logged so the list still opens.
		try{
			if(SortMenu != null && SortTitle != null && SpriteSortTitle != null){
				SortMenu.SetActive(false);
				SortTitle.SetActive(!AS_TutorialClass.IsTutorial());
				
				SpriteSortTitle.SetSprite(SortMenu.GetComponent<AS_SortMenuClass>().GetSortSpriteName(AS_GlobalData.Instance.charSortType));
			}
		}
		catch (Exception ex)
		{
			AS_Log.Error("SortMenu: " + ex.ToString());
		}
		
		// Shifts the layer 1100 units to the right so StartFadeIn can slide it back from 1100 to
		// 0.
		CharListFadeInOut.transform.localPosition += new Vector3(1100, 0, 0);

		BuildCharList();
		
		StartCoroutine(StartFadeIn());

		AS_GlobalData.Instance.ClearHimts(AS_Define.UI_HIMTS_CHAR);		// Clear
	}

	/// <summary>
	/// Ignored while a slide is in progress; otherwise slides the list out to -1100 and finishes in
	/// HideEffect once the move ends.
	/// </summary>
	public void Hide(){
		if(WaitFade)
			return;

		WaitFade = true;

		if(SortMenu != null)
			SortMenu.SetActive(false);
		
		CharListBottomBar.SetActive(false);
		CharListFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
		AS_BackBarClass.Hide();

		if(CharSelectConfirm != null)
			CharSelectConfirm.Hide();

		StartCoroutine(HideEffect());
	}

	/// <summary>
	/// Waits for the slide-out, then clears WaitFade, parks the title layer back under the list
	/// layer and deactivates the screen before telling the main button bar the hide is done.
	/// </summary>
	IEnumerator HideEffect(){
		while(!CharListFadeInOut.IsMoveEnd())
		{
			yield return null;
		}

		WaitFade = false;
		
		if(TitleLayer != null){
			TitleLayer.transform.parent = CharacterListLayer.transform;
			TitleLayer.SetActive(false);
		}
		
		CharacterListLayer.SetActive(false);
		CharListBottomBar.SetActive(false);

		AS_MainButtonBarClass.instance.HideComplete();
	}

	
	/// <summary>
	/// 캐릭터 리스트 만들기
	/// </summary>
	protected virtual void BuildCharList(){
		// Resets the scroll to the top, then gives each entry of charActiveList a button at the
		// same index, creating buttons only when the pool is too small; positions are left to
		// UpdateCharListPos.
		tk2dUIScrollableArea sa = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();

		Vector3 vec = sa.contentContainer.transform.localPosition;
		vec.y = 0;
		sa.contentContainer.transform.localPosition = vec;
		int idx = 0;

		if(charActiveList == null) {
			// Get Char Data
			charActiveList = AS_GlobalData.Instance.charData;
		}

		// Build characters.
		for(int i=0;i<charActiveList.Count;i++){
			idx = i;
			GameObject charIcon;
			AS_CharacterBoxButtonClass charBox;

			// No charIcon, create new.
			if(idx >= charButtonList.Count){
				charIcon = Instantiate(charIconPrefab) as GameObject;
				charIcon.name = "CharButton_"+idx;
				charIcon.transform.parent = sa.contentContainer.transform;
				// The 0.001 scale brings the prefab into the scene units used by the grid offsets.
				charIcon.transform.localScale = new Vector3(0.001f,0.001f,1f);
				
				charBox = charIcon.GetComponent<AS_CharacterBoxButtonClass>();
				charBox.charUID = charBox.charID = 0;
				charButtonList.Add(charBox);
			}
			else{
				charIcon = charButtonList[idx].gameObject;
				charBox = charIcon.GetComponent<AS_CharacterBoxButtonClass>();
			}

			charIcon.SetActive(true);

			// A failure filling one button is logged and shown as a message, and the loop
			// continues with the next character.
			try{
				// Set Char Info
				charBox.SetInfo(charActiveList[i],gameObject,LockCharCallback);
				charBox.SelectMarkEnable(false, 0);
				charBox.ShowStatus(AS_GlobalData.Instance.charSortType);

				if(AS_GlobalData.Instance.charHeartEnabled){
					if(charBox.CharDataDefine != null){
						charBox.ShowHeartIcon();
					}
					else{
						charBox.ShowHeartIcon();
					}
				}
			}
			catch(Exception ex)
			{
				AS_Log.Error("BuildCharList: " + ex.ToString());
				AS_MessageClass.Show(ex.ToString());
			}
		}
		// Pooled buttons beyond the list length are hidden and their IDs zeroed, so UID searches
		// over charButtonList do not match stale entries.
		UpdateCharCount();

		// Hide others.
		for(int i=charActiveList.Count;i<charButtonList.Count;++i){
			if(charButtonList[i] != null){
				charButtonList[i].gameObject.SetActive(false);
				charButtonList[i].charID = charButtonList[i].charUID = 0;
			}
		}
	}

	/// <summary>
	/// Places each displayed button in a five-column grid, where cell n sits at x = 0.0732 + 0.2016
	/// * (n % 5) and y = -0.23 - 0.2069 * row, then sets the scroll content length and restarts
	/// ScrollCheck.
	/// </summary>
	public void UpdateCharListPos()
	{
		
		// Hide old type titles.
		for(int i = 0; i < TitleType.Length; i++){
			if(TitleType[i] != null){
				TitleType[i].gameObject.SetActive(false);
				TitleType[i].transform.localPosition = new Vector3(0f,0,0);
			}
		}

		float ContentLength = 0f;
		// Type layout: buttons are grouped by character type with a title row above each group;
		// SortOrder walks charDisplayList backward.
		if(AS_GlobalData.Instance.charSortType == AS_Define.SORT_TYPE){
			int[] charTypeInfos = new int[10];
			
			float addYPos = 0.75f;
			for(int i = 0; i < charDisplayList.Count; i++){
				charTypeInfos[(int)charDisplayList[i].GetCharType()]++;
			}
			
			int now = 0;
			int Count = 0;

			for(int i = 0 ; i < charDisplayList.Count; i++){
				int j = SortOrder ? charDisplayList.Count - i - 1:i;
				
				// On a type change, addYPos moves past the previous group: its icon rows ((n - 1)
				// / 5 + 1) plus one title row, so a group of 7 adds 3. Because now starts at 0, a
				// first group of type 0 gets no title.
				if(now != (int)charDisplayList[j].GetCharType()){
					Count = 0;
					if(now > 0 && charTypeInfos[now]>0){
						addYPos += (charTypeInfos[now]-1)/5 +2;
					}
					now = (int)charDisplayList[j].GetCharType();

					// Create type title if missing.
					if(TitleType[(int)now] == null){
						TitleType[(int)now] = Instantiate(scrollAreaClass.contentContainer.transform.Find("TitleType").gameObject) as GameObject;
						TitleType[(int)now].transform.parent = scrollAreaClass.contentContainer.transform.Find("TitleType").parent;
						StartCoroutine(SetCharTypeSprite(TitleType[(int)now].GetComponent<tk2dSprite>(), "Icon_Type" + (int)now + "s"));
						TitleType[(int)now].transform.localScale = new Vector3(0.001f,0.001f,1f);
					}
					TitleType[(int)now].gameObject.SetActive(charTypeInfos[(int)now] > 0);
					// The title sits one row above the group's first icon row, lowered by a
					// further 0.03.
					TitleType[(int)now].transform.localPosition = new Vector3(0.12f, -0.23f-0.2069f*(addYPos-1) -0.03f,0);		
				}
				
				charDisplayList[j].transform.localPosition = new Vector3(0.0732f + 0.2016f*(Count%5), -0.23f-0.2069f*(Count/5+addYPos) ,-10);
				Count++;
			}
			
			// Bottom edge of the last icon row; its absolute value plus 0.35 becomes the scroll
			// content length.
			ContentLength = -0.23f-0.2069f*((Count-1)/5+addYPos);
		}
		else{
			int count = charDisplayList.Count;
			
			int count2 = 0;
			// Without SortOrder the pinned MemberSelect button takes cell 0, so counting for the
			// others starts at 1.
			if(MemberSelect > 0 && !SortOrder){
				++count2;
			}

			for(int i = 0 ; i < charDisplayList.Count; i++){
				if(MemberSelect == charDisplayList[i].charUID){
					charDisplayList[i].transform.localPosition = new Vector3(0.0732f, -0.23f ,-10);
				}
				else{
					if(SortOrder){
						// Reverse order fills cells from count - 1 downward; with 6 buttons and
						// nothing pinned, the first goes to cell 5 and the last to cell 0.
						charDisplayList[i].transform.localPosition = new Vector3(0.0732f + 0.2016f*((count-count2-1)%5), -0.23f-0.2069f*((count-count2-1)/5) ,-10);
					}
					else{
						charDisplayList[i].transform.localPosition = new Vector3(0.0732f + 0.2016f*(count2%5), -0.23f-0.2069f*(count2/5) ,-10);
					}
					count2++;
				}			
			}


			if(SortOrder)
				ContentLength = -0.23f-0.2069f*(count2/5);
			else
				ContentLength = -0.23f-0.2069f*((count2-1)/5);
		}
		CharCount.text = charDisplayList.Count.ToString()+"/"+AS_GlobalData.Instance.playerData.characterListLimit.ToString();

		scrollAreaClass.ContentLength = Mathf.Abs(ContentLength) + 0.35f;

		StopCoroutine("ScrollCheck");
		StartCoroutine("ScrollCheck");
	}

	IEnumerator SetCharTypeSprite(tk2dSprite sp, string spName){
		while(TypeCollectionData == null){
			yield return null;
		}
		sp.SetSprite(TypeCollectionData, spName);
	}

	/// <summary>
	/// Shows displayed count over the list limit; the text turns red when the total number of owned
	/// characters, not the displayed count, exceeds the limit.
	/// </summary>
	protected void UpdateCharCount(){
		if(CharCount == null)
			return;

		
		CharCount.text = charDisplayList.Count.ToString()+"/"+AS_GlobalData.Instance.playerData.characterListLimit.ToString();
		if(AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit){
			CharCount.color = new Color(1,0,0,1);
		}
		else{
			CharCount.color = new Color(1,1,1,1);
		}
	}

	/// <summary>
	/// Holds WaitFade for the 0.3 second delay and the whole slide-in from 1100 to 0.
	/// </summary>
	IEnumerator StartFadeIn(){
		WaitFade = true;

		yield return new WaitForSeconds(0.3f);

		CharListFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
		while(!CharListFadeInOut.IsMoveEnd())
		{
			yield return null;
		}

		WaitFade = false;
	}
	

	/// <summary>
	/// Selects the character with the specified UID.
	/// </summary>
	/// <param name="UID">UID.</param>
	public virtual void Selected(int UID){
		if(MultiSelect){
			MultiSelected(UID);
		}
		else{
			SingleSelected(UID);
		}
	}
	/// <summary>
	/// Selects the character with the specified UID.
	/// </summary>
	/// <param name="UID">UID.</param>
	public virtual void SingleSelected(int UID){
		charUIDSelected = UID;
		
		if(SelectCallBack != null){
			SelectCallBack();
		}
		
		CharacterListLayer.SetActive(false);
		CharListBottomBar.SetActive(false);
	}

	/// <summary>
	/// Toggles UID in the selection: an existing entry is cleared and the array compacted,
	/// otherwise the UID takes the first empty slot unless it is locked. If every slot is full
	/// nothing changes and no marks are redrawn.
	/// </summary>
	public virtual void MultiSelected(int UID){
		bool Free = false;

		for(int i = 0; i < SelectMax; i++){
			if(charUIDMultiSelected[i] != 0 && charUIDMultiSelected[i] == UID){
				for(int j = 0; j < charButtonList.Count; j++){
					if(charButtonList[j].charUID != 0
					   && charButtonList[j].charUID == charUIDMultiSelected[i]){
						charButtonList[j].SelectMarkEnable(false, 0);
						break;
					}
				}
				charUIDMultiSelected[i] = 0;
				Free = true;
				break;
			}
		}

		if(Free){
			// Moves later non-zero entries into empty slots to keep selections contiguous: [5, 0,
			// 9] becomes [5, 9, 0].
			for(int i = 0; i < SelectMax-1; i++){
				if(charUIDMultiSelected[i] == 0){
					for(int j = i+1; j < SelectMax; j++){
						if(charUIDMultiSelected[j] != 0){
							charUIDMultiSelected[i] = charUIDMultiSelected[j];
							charUIDMultiSelected[j] = 0;
							break;
						}
					}
				}
			}
		}
		else{
			for(int i = 0; i < SelectMax; i++){
				if(charUIDMultiSelected[i] == 0){
					// A locked character is refused, but the loop still stops at the first empty
					// slot.
					if(!AS_GlobalData.Instance.GetLockChar(UID)){
						charUIDMultiSelected[i]  = UID;
						Free = true;
					}
					break;
				}
			}
		}

		// Renumbers marks 1, 2, 3 in slot order so the numbers stay consecutive after a removal,
		// then updates the confirm bar and lets subclasses react through SelectComplete.
		if(Free){
			int count = 0;
			for(int i = 0; i < SelectMax; i++){
				if(charUIDMultiSelected[i] != 0)
				{
					for(int j = 0; j < charButtonList.Count; j++)
					{
						if(charButtonList[j].charUID != 0
						   && charButtonList[j].charUID == charUIDMultiSelected[i])
						{
							count++;
							charButtonList[j].SelectMarkEnable(true, count);
							break;
						}
					}
				}
			}

			CharSelectConfirm.SetSelect(count, SelectMax);

			SelectComplete();
		}
	}

	public virtual void SelectComplete(){
	}

	/// <summary>
	/// 뒤로 버튼 클릭
	/// </summary>
	public void ButtonBack() {
		// With the sort menu open, Back only closes the menu; otherwise it cancels with an empty
		// selection and either reports to the caller or returns to the home screen.
		if(SortMenu != null && SortMenu != null && SortMenu.activeSelf){
			SortMenu.GetComponent<AS_SortMenuClass>().CloseButtonClick();
		}
		else{
			CancelSelect = true;
			charUIDSelected = 0;
			charUIDMultiSelected = new int[SelectMax];

			if(SelectCallBack != null){
				SelectCallBack();
				
				CharacterListLayer.SetActive(false);
				CharListBottomBar.SetActive(false);
				if(CharSelectConfirm != null)
					CharSelectConfirm.Hide();
			}
			else{
				AS_MainButtonBarClass.instance.ToHome();
			}
		}
	}

	public void SortTitleButtonClick(){
		if(WaitFade)
			return;

		if(SortMenu != null){
			SortMenu.GetComponent<AS_SortMenuClass>().Show(gameObject);
		}
	}

	/// <summary>
	/// Flips the display order and re-lays out without re-sorting; the arrow sprite is mirrored
	/// vertically to show the direction.
	/// </summary>
	public void OrderButtonClick(){
		SortOrder = !SortOrder;
		
		Transform sortOrder = CharacterListLayer.transform.Find("SortTitle/OrderButton/ButtonGraphic/Sprite0").transform;
		sortOrder.localScale = new Vector3(1f, SortOrder ? -1 :1, 1);

		UpdateCharListPos();
	}


	/// <summary>
	/// Rebuilds charDisplayList from the type, element and race filters; a character passes when
	/// its type and element are enabled and either race is enabled, and a second race of 0 is
	/// ignored.
	/// </summary>
	public void	UpdateCharListByFilter(){
		int length = 0;
		// Reads strings at consecutive IDs from 1 upward and stops at the first empty one, so if
		// IDs 1 to 5 have text, length becomes 6; if none is empty before 30, length stays 0.
		for(int i=1;i<30;i++){
			string typeName = ST.s(1400000+i);
			if(string.IsNullOrEmpty(typeName)){
				length = i;
				break;
			}
		}

		// 새로운 Type이 추가되었을때 이전 버전을 유지 시킨다.
		if(length > AS_GlobalData.Instance.charFilterRace.Length){
			// Newly added races are copied onto the end of the saved filter array and start
			// enabled, keeping the saved choices for existing races.
			bool[] newChar = new bool[length];
			AS_GlobalData.Instance.charFilterRace.CopyTo(newChar, 0);
			for(int i = AS_GlobalData.Instance.charFilterRace.Length; i<length;i++){
				newChar[i] = true;
			}
			AS_GlobalData.Instance.charFilterRace = newChar;
		}

		charDisplayList.Clear();
		// charButtonList[i] must be the button for charActiveList[i], as UpdateCharListBySort
		// arranges. A button whose definition is not found is left untouched and is not displayed.
		for(int i=0; i<charActiveList.Count;i++){
			AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(charButtonList[i].charID);
			
			if(charDef != null){
				if(AS_GlobalData.Instance.charFilterType[(int)charDef.type1] && AS_GlobalData.Instance.charFilterElement[(int)charDef.element1] &&
				   (AS_GlobalData.Instance.charFilterRace[charDef.race] 
				   || (charDef.race2 > 0 && AS_GlobalData.Instance.charFilterRace[charDef.race2]))
				   ){
					// 해당 캐릭터는 Visible.
					charButtonList[i].gameObject.SetActive(true);
					charDisplayList.Add(charButtonList[i]);
					continue;
				}
				// Make Invisible.
				if(MemberSelect != 0 && MemberSelect == charButtonList[i].charUID)
				{
					charButtonList[i].gameObject.SetActive(true);
					charDisplayList.Add(charButtonList[i]);
				}
				else
					charButtonList[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Displays every button that matches an entry in charActiveList, using the same index pairing
	/// as the filter.
	/// </summary>
	public void UpdateCharListWithoutFilter()
	{
		charDisplayList.Clear();
		for(int i = 0;i < charActiveList.Count; i++)
		{
			charDisplayList.Add(charButtonList[i]);
		}
	}

	public void UpdateCharListBySort()
	{
		if(WaitFade)
			return;

		tk2dUIScrollableArea sa = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		// Moves the content container by a tiny amount before re-sorting.
		sa.contentContainer.transform.localPosition = sa.contentContainer.transform.localPosition+ new Vector3(0, 0.0001f, 0);
		if(SpriteSortTitle != null || SortMenu != null){
			SpriteSortTitle.SetSprite(SortMenu.GetComponent<AS_SortMenuClass>().GetSortSpriteName(AS_GlobalData.Instance.charSortType));
		}

		AS_GlobalData.Instance.CharSorting(AS_GlobalData.Instance.charSortType);	// Sorting
		// A separate active list is sorted on its own so its order follows the same sort type.
		if(charActiveList != AS_GlobalData.Instance.charData)
		{
			AS_GlobalData.Instance.CharSorting(charActiveList, AS_GlobalData.Instance.charSortType);
		}
		// Swaps buttons until charButtonList[i] holds the button whose UID matches
		// charActiveList[i]; the filter and layout steps below depend on that pairing.
		for ( int i = 0; i < charActiveList.Count; i++)
		{
			for(int j = 0; j < charButtonList.Count; j++)
			{
				if(charActiveList[i].UID == charButtonList[j].charUID)
				{
					if(i != j)
					{
						AS_CharacterBoxButtonClass temp = charButtonList[i];
						charButtonList[i] = charButtonList[j];
						charButtonList[j] = temp;
					}
					break;
				}
			}
		}

		for(int i=0;i<charButtonList.Count;i++)
		{
			charButtonList[i].ShowStatus(AS_GlobalData.Instance.charSortType);
		}	
		
		// Filter
		UpdateCharListByFilter();
		
		UpdateCharListPos();
	}

	/// <summary>
	/// Passed to each button in BuildCharList and run after a character's lock changes. UIDs of 0
	/// or less are ignored.
	/// </summary>
	public void LockCharCallback(int UID)
	{
		if(UID <= 0)
			return;

		if(MultiSelect)
		{
			bool IsUpdate = false;
			for( int i = 0; i < charButtonList.Count; i++)
			{
				if(charButtonList[i].charUID == UID)
				{
					bool bLock = AS_GlobalData.Instance.GetLockChar(UID);
					charButtonList[i].LockIcon(bLock);
					charButtonList[i].Lock(bLock);

					if(bLock)
					{
						// A character that becomes locked leaves the selection; its slot is left
						// empty rather than compacted, and the renumbering below skips empty
						// slots.
						for(int j = 0; j < SelectMax; j++)
						{
							if(charUIDMultiSelected[j] != 0 && charUIDMultiSelected[j] == UID)
							{
								charUIDMultiSelected[j] = 0;
								charButtonList[i].SelectMarkEnable(false, 0);
								IsUpdate = true;
								break;
							}
						}
					}
					break;
				}
			}

			if(IsUpdate)
			{
				// Renumbers the remaining marks 1, 2, 3 in slot order, as MultiSelected does.
				int count = 0;
				for(int i = 0; i < SelectMax; i++)
				{
					if(charUIDMultiSelected[i] != 0)
					{
						for(int j = 0; j < charButtonList.Count; j++)
						{
							if(charButtonList[j].charUID == charUIDMultiSelected[i])
							{
								count++;
								charButtonList[j].SelectMarkEnable(true, count);
								break;
							}
						}
					}
				}
				
				CharSelectConfirm.SetSelect(count, SelectMax);	
				
				SelectComplete();
			}
		}
		else
		{
			for( int i = 0; i < charButtonList.Count; i++)
			{
				if(charButtonList[i].charUID == UID)
				{
					bool bLock = AS_GlobalData.Instance.GetLockChar(UID);
					charButtonList[i].LockIcon(bLock);
					if(ChangeLockState)
					{
						charButtonList[i].Lock(bLock);
					}
					if(bLock)
						charButtonList[i].SelectMarkEnable(false, 0);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Hides the screen and back bar before invoking the callback, which reads the current
	/// selection state.
	/// </summary>
	public void ConfirmCallBack(){
		
		CharacterListLayer.SetActive(false);
		CharListBottomBar.SetActive(false);
		AS_BackBarClass.Hide();
		
		if(SelectCallBack != null){
			SelectCallBack();
		}
		
		if(CharSelectConfirm != null)
			CharSelectConfirm.Hide();
	}

	
	// 스크롤
	IEnumerator ScrollCheck()
	{
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		Transform HiddenAnchor = scrollArea.contentContainer.transform;
		float HiddenTop	= 0.0f;
		float HiddenBottom 	= -Math.Abs(scrollArea.VisibleAreaLength);
		float range = HiddenBottom - HiddenTop;
		// The free band (0.725 L beyond either edge) is wider than the load band (0.675 L), so an
		// icon between the two thresholds is neither freed nor reloaded; with L = 1.08 icons free
		// above 0.783 or below -1.863.
		float rangeShow = Mathf.Abs(range * 0.675f);
		float rangeHide = Mathf.Abs(range * 0.725f);
		float Top2 = HiddenTop + rangeHide;
		float Top = HiddenTop + rangeShow;
		float Bottom = HiddenBottom - rangeShow;
		float Bottom2 = HiddenBottom - rangeHide;

		tk2dUIItem tk2duit = gameObject.GetComponent<tk2dUIItem>();
		tk2dUISoundItem tk2dsit = gameObject.GetComponent<tk2dUISoundItem>();
		BoxCollider bc = gameObject.GetComponent<BoxCollider>();

		float pos = 0;
		// A start value no real position reaches, so the first pass always runs.
		float prevPos = 10000;

		for(int i = 0; i < charDisplayList.Count; i++){
			if(charDisplayList[i].gameObject.activeSelf){
				charDisplayList[i].StartLoadIcon();
			}
		}

		while(true){
			// Checks only when the container has moved since the last pass.
			if(prevPos == HiddenAnchor.localPosition.y){
				yield return null;
				continue;	// 이동하지 않았으면 검사하지 않는다.
			}	
			prevPos = HiddenAnchor.localPosition.y;
			for(int i=0; i < charDisplayList.Count; i++){	
				pos = prevPos + charDisplayList[i].transform.localPosition.y;

				if(charDisplayList[i].gameObject.activeSelf){
					// A shown button past the wider band has its icon freed and is skipped for the
					// rest of this pass.
					if(pos > Top2 ||  pos < Bottom2){
						charDisplayList[i].FreeOmakeIcon();
						continue;
					}
				}
				
				// A button that is not active and lies inside the narrower band starts loading.
				if(!charDisplayList[i].gameObject.activeSelf 
				   && pos < Top && pos > Bottom){
					charDisplayList[i].StartLoadIcon();
				}

				
			}

			// Two frames pass between position checks.
			yield return null;
			yield return null;
		}
	}

	/// <summary>
	/// Drops the button and the character data with this UID; the button object is deactivated, not
	/// destroyed. When charActiveList is the global charData list, the character leaves that list
	/// too.
	/// </summary>
	public void RemoveButton(int uid){
		
		AS_CharacterBoxButtonClass	characterButton = charButtonList.Find(
			delegate(AS_CharacterBoxButtonClass x)
		{
			return x.charUID == uid;
		}
		);
		
		if(characterButton != null)
		{
			characterButton.gameObject.SetActive(false);
			charButtonList.Remove(characterButton);
		}
		
		AS_CharData characterData = charActiveList.Find(
			delegate(AS_CharData x)
		{
			return x.UID == uid;
		}
		);
		
		if(characterData != null)
		{
			charActiveList.Remove(characterData);
		}
	}
}
