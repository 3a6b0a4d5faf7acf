/*
 * Drives a popup that lets the player pick one sort order and toggle type, element and race
 * filters for a character list, holding the picks in local arrays until the popup closes. Show
 * must run first. It stores the list object that the three loading coroutines started in Start are
 * polling for. It also copies the saved choices from AS_GlobalData into the local arrays and
 * button states, and builds any missing race buttons. Button handlers only edit local state and
 * set isDirty. CloseButtonClick copies back only the values that differ and asks the list to
 * re-sort if any did.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_SortMenuClass : MonoBehaviour {
	/// <summary>
	/// Local sort choice; it is written to AS_GlobalData.Instance.charSortType only when the popup
	/// closes with a real change.
	/// </summary>
	int selectSort = AS_Define.SORT_DEFAULT;
	/// <summary>
	/// Filter flags are indexed from 1, and slot 0 is never read or written by the loops here;
	/// types use indices 1 to 6.
	/// </summary>
	bool[] selectType = new bool[7];
	/// <summary>
	/// Elements use indices 1 to 5.
	/// </summary>
	bool[] selectElement = new bool[6];
	/// <summary>
	/// Starts with room for races 1 to 25; Show replaces it with a larger array when the string
	/// table lists more races.
	/// </summary>
	bool[] selectRace = new bool[26];
	/// <summary>
	/// Set by every button handler; CloseButtonClick treats it only as a cue to compare against the
	/// saved settings, then clears it.
	/// </summary>
	bool isDirty;
	/// <summary>
	/// Maps a sort button index (Button00 to Button10) to the sort constant it selects.
	/// </summary>
	int[] SortMap;

	public tk2dUIScrollableArea scrollAreaClass;
	public GameObject DummyRace;
	public GameObject ButtonRaceAll;
	public GameObject ButtonRaceClear;
	public GameObject ButtonTypeAll;
	public GameObject ButtonTypeClear;
	public GameObject ButtonElementAll;
	public GameObject ButtonElementClear;

	public TextMesh ButtonTextAll;

	GameObject MainObject;

	void Awake() {
		// The order here must match the ButtonNN children: index i is the button Show and
		// SortButtonClick highlight for SortMap[i], and the one GetSortSpriteName reads.
		SortMap = new int[11];
		SortMap[0] = AS_Define.SORT_DEFAULT;
		SortMap[1] = AS_Define.SORT_LV;
		SortMap[2] = AS_Define.SORT_RARE;
		SortMap[3] = AS_Define.SORT_COST;
		SortMap[4] = AS_Define.SORT_ELE;
		SortMap[5] = AS_Define.SORT_HP;
		SortMap[6] = AS_Define.SORT_ATK;
		SortMap[7] = AS_Define.SORT_DEF;
		SortMap[8] = AS_Define.SORT_HEL;
		SortMap[9] = AS_Define.SORT_TYPE;
		SortMap[10] = AS_Define.SORT_RACE;

		ButtonTextAll.text = ST.sys (973);
	}

	private void Start()
	{
		// Each coroutine polls once per frame until Show has supplied MainObject and the list has
		// its sprite collections, so starting before the menu is shown is harmless.
		StartCoroutine(LoadSortCollectionData());
		StartCoroutine(LoadTypeCollectionData());
		StartCoroutine(LoadRaceCollectionData());
	}

	// sort
	protected IEnumerator LoadSortCollectionData(){
		while (MainObject == null)
			yield return null;
		// The list component may be added after MainObject is known, so wait for it as well.
		while (MainObject.GetComponent<AS_CharacterListBaseClass>() == null)
			yield return null;
		AS_CharacterListBaseClass charList = MainObject.GetComponent<AS_CharacterListBaseClass>();
		
		while(charList.SortTitle == null)
			yield return null;
		AS_CharSortTitleClass charSortTitle = charList.SortTitle.GetComponent<AS_CharSortTitleClass>();
		
		while(charSortTitle.CollectionData == null)
			yield return null;
		SetSortCollectionData(charSortTitle.CollectionData);
	}
	/// <summary>
	/// Assigns the title and the eleven sort button labels; the ButtonNN order here must stay in
	/// step with SortMap.
	/// </summary>
	public void SetSortCollectionData(tk2dSpriteCollectionData CollectionData)
	{
		AS_EditorSetSprite.SetSprite(this.gameObject, "BG/Title", CollectionData, "filter_title2");
		Transform content = this.gameObject.transform.Find("ScrollableArea/Content");
		AS_EditorSetSprite.SetSprite(content, "Button00/ButtonGraphic/Text", CollectionData, "Filter_GetOrder");
		AS_EditorSetSprite.SetSprite(content, "Button01/ButtonGraphic/Text", CollectionData, "Filter_Level");
		AS_EditorSetSprite.SetSprite(content, "Button02/ButtonGraphic/Text", CollectionData, "Filter_Rare");
		AS_EditorSetSprite.SetSprite(content, "Button03/ButtonGraphic/Text", CollectionData, "Filter_Cost");
		AS_EditorSetSprite.SetSprite(content, "Button04/ButtonGraphic/Text", CollectionData, "Filter_Element");
		AS_EditorSetSprite.SetSprite(content, "Button05/ButtonGraphic/Text", CollectionData, "Filter_HP");
		AS_EditorSetSprite.SetSprite(content, "Button06/ButtonGraphic/Text", CollectionData, "Filter_Atk");
		AS_EditorSetSprite.SetSprite(content, "Button07/ButtonGraphic/Text", CollectionData, "Filter_Def");
		AS_EditorSetSprite.SetSprite(content, "Button08/ButtonGraphic/Text", CollectionData, "Filter_Hea");
		AS_EditorSetSprite.SetSprite(content, "Button09/ButtonGraphic/Text", CollectionData, "Filter_Type");
		AS_EditorSetSprite.SetSprite(content, "Button10/ButtonGraphic/Text", CollectionData, "Filter_race");
	}
	// sort end

	// type
	protected IEnumerator LoadTypeCollectionData(){
		while (MainObject == null)
			yield return null;
		while (MainObject.GetComponent<AS_CharacterListBaseClass>() == null)
			yield return null;
		AS_CharacterListBaseClass charList = MainObject.GetComponent<AS_CharacterListBaseClass>();
		
		while(charList.TypeCollectionData == null)
			yield return null;
		SetTypeCollectionData(charList.TypeCollectionData);
	}
	public void SetTypeCollectionData(tk2dSpriteCollectionData CollectionData)
	{
		Transform content = this.gameObject.transform.Find("ScrollableArea/Content");
		// Type buttons and their sprites share the number, e.g. ButtonType3 gets Icon_Type3s.
		for(int i=1; i<=6; i++)
		{
			AS_EditorSetSprite.SetSprite(content, string.Format("ButtonType{0}/ButtonGraphic/Text", i), CollectionData, string.Format("Icon_Type{0}s", i));
		}
	}
	// type end

	// race
	protected IEnumerator LoadRaceCollectionData(){
		while (MainObject == null)
			yield return null;
		while (MainObject.GetComponent<AS_CharacterListBaseClass>() == null)
			yield return null;
		AS_CharacterListBaseClass charList = MainObject.GetComponent<AS_CharacterListBaseClass>();
		
		while(charList.RaceSpriteCollection == null)
			yield return null;
		Transform tf = gameObject.transform.Find("ScrollableArea/Content");
		// Race buttons beyond those in the prefab are created by Show, so wait until the first
		// label exists before assigning sprites.
		while (tf.Find("ButtonRace1/ButtonGraphic/Text") == null)
			yield return null;
		SetRaceCollectionData(charList.RaceSpriteCollection);
	}
	public void SetRaceCollectionData(tk2dSpriteCollectionData CollectionData)
	{
		Transform content = this.gameObject.transform.Find("ScrollableArea/Content");
		// Uses the current selectRace length, so races added by Show are included; sprite names
		// are zero padded, e.g. race 7 uses text_race007.
		for(int i=1; i < selectRace.Length; i++)
		{
			AS_EditorSetSprite.SetSprite(content, string.Format("ButtonRace{0}/ButtonGraphic/Text", i), CollectionData, string.Format("text_race{0:D3}", i));
		}
	}
	// race end

	public void Show(GameObject mainObject)
	{
		MainObject = mainObject;
		gameObject.SetActive(true);
		gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		// Drop leftover edits so only clicks made while this popup is open mark it dirty.
		isDirty = false;

		Transform content = this.gameObject.transform.Find("ScrollableArea/Content");

		// sort
		selectSort = AS_GlobalData.Instance.charSortType;
		// Highlight only the button whose SortMap entry equals the saved sort type; if none
		// matches, every button is drawn unselected.
		for(int i=0; i<SortMap.Length; i++)
		{
			bool select = (selectSort == SortMap[i]);
			content.Find(string.Format("Button{0:D2}/ButtonGraphic", i)).GetComponent<tk2dSlicedSprite>().SetSprite(select ? "bu_raregacha_blue" : "bu_shop-ye");
		}

		// type
		bool isSelectAnsType = false;
		for(int i=1; i<selectType.Length; i++)
		{
			// Skips indices past the end of a shorter saved array; those local flags keep whatever
			// value they already had.
			if(i < AS_GlobalData.Instance.charFilterType.Length)
			{
				selectType[i] = AS_GlobalData.Instance.charFilterType[i];
				Transform button = content.Find("ButtonType"+i);
				button.GetComponent<ButtonBaseClass>().SetSelect(selectType[i], true);
				if(selectType[i])
					isSelectAnsType = true;
			}
		}
		// With nothing selected the All button is offered, otherwise Clear.
		ButtonTypeAll.SetActive(!isSelectAnsType);
		ButtonTypeClear.SetActive(isSelectAnsType);

		// Element
		isSelectAnsType = false;
		for(int i=1; i<selectElement.Length; i++)
		{
			if(i < AS_GlobalData.Instance.charFilterElement.Length)
			{
				selectElement[i] = AS_GlobalData.Instance.charFilterElement[i];
				Transform button = content.Find("ButtonElement"+i);
				button.GetComponent<ButtonBaseClass>().SetSelect(selectElement[i], true);
				if(selectElement[i])
					isSelectAnsType = true;
			}
		}
		ButtonElementAll.SetActive(!isSelectAnsType);
		ButtonElementClear.SetActive(isSelectAnsType);

		// race
		int realRaceCount = 0;
		// Count races by probing consecutive string ids from 1; the first empty one ends the
		// count. Example: races 1 to 27 have text and the 28th is empty, so realRaceCount is 28,
		// one more than the last race because slot 0 is unused. If none of 1 to 29 is empty it
		// stays 0 and neither array grows.
		for(int i=1; i < 30; i++)
		{
			if (string.IsNullOrEmpty(ST.s(1400000 + i)))
			{
				realRaceCount = i;
				break;
			}
		}
		// Extend the saved filter to races it does not know yet; the added races start selected.
		if (realRaceCount > AS_GlobalData.Instance.charFilterRace.Length)
		{
			bool[] newSelectRace = new bool[realRaceCount];
			AS_GlobalData.Instance.charFilterRace.CopyTo(newSelectRace, 0);
			for(int i=AS_GlobalData.Instance.charFilterRace.Length; i < realRaceCount; i++)
			{
				newSelectRace[i] = true;
			}
			AS_GlobalData.Instance.charFilterRace = newSelectRace;
		}

		// The local array only grows here and never shrinks below its initial 26 slots.
		if(realRaceCount > selectRace.Length)
		{
			selectRace = new bool[realRaceCount];
		}
		isSelectAnsType = false;
		var hideRace = false;
		for(int i=1; i < selectRace.Length; i++)
		{
			if(i < AS_GlobalData.Instance.charFilterRace.Length)
			{
				selectRace[i] = AS_GlobalData.Instance.charFilterRace[i];
				Transform button = content.Find("ButtonRace"+i);
				// A race with no button in the prefab gets a clone of DummyRace, and hideRace
				// triggers the relayout below.
				if (button == null)
				{
					hideRace = true;
					button = CreateRaceButton(i).transform;
				}
				button.gameObject.GetComponent<ButtonBaseClass>().SetSelect(selectRace[i], true);
				if(selectRace[i])
					isSelectAnsType = true;
			}
		}
		ButtonRaceAll.SetActive(!isSelectAnsType);
		ButtonRaceClear.SetActive(isSelectAnsType);

		if (hideRace == true)
		{
			// Lay every existing race button out in a three-column grid from DummyRace, 0.3 apart
			// across and 0.1 down per row. Example: race 5 gives l = 4, column 1, row 1, offset
			// (0.3, -0.1). This runs only on a Show that had to create a button.
			for(int i=1; i < selectRace.Length; i++)
			{
				var l = i - 1;
				Transform button = content.Find("ButtonRace"+i);
				if (button != null)
				{
					button.localPosition = DummyRace.transform.localPosition + new Vector3((l%3)*0.3f, ((l/3)*-0.1f), 0);
				}
			}
			
			Vector3 pos = ButtonRaceAll.transform.localPosition;
			// The row count uses integer division of the array length, so with 28 slots the All
			// button sits 9 rows (0.9) below DummyRace.
			pos.y = DummyRace.transform.localPosition.y + selectRace.Length / 3 * (-0.1f);
			ButtonRaceAll.transform.localPosition = pos;
			
			pos = ButtonRaceClear.transform.localPosition;
			pos.y = DummyRace.transform.localPosition.y + selectRace.Length / 3 * (-0.1f);
			ButtonRaceClear.transform.localPosition = pos;

			// The scroll length reaches the row below the grid plus a 0.1 margin; with DummyRace
			// at y -1.0 and 28 slots, this is |-1.0 - 0.9| + 0.1 = 2.0.
			scrollAreaClass.ContentLength = Mathf.Abs(DummyRace.transform.localPosition.y + selectRace.Length / 3 * (-0.1f)) + 0.1f;
		}
	}

	/// <summary>
	/// Clones DummyRace as a race button and names it so this class's Find lookups locate it. Its
	/// click is routed to the matching FilterRaceNButtonClick method, and handlers exist only for
	/// races 1 to 30.
	/// </summary>
	public GameObject CreateRaceButton(int race)
	{
		var clone = Instantiate(DummyRace);
		// Same parent and scale as the template, so the grid offsets applied in Show share its
		// local space.
		clone.transform.parent = DummyRace.transform.parent;
		clone.transform.localScale = DummyRace.transform.localScale;
		clone.name = "ButtonRace" + race;
		clone.SetActive(true);
		clone.GetComponent<ButtonBaseClass> ().sendMessageTarget = this.gameObject;
		clone.GetComponent<ButtonBaseClass> ().SendMessageOnClickMethodName = "FilterRace" + race + "ButtonClick";

		return clone;
	}

	public void CloseButtonClick()
	{
		gameObject.GetComponent<UIFadeInOut>().ScaleHideEffect(10f, false);

		// The checks below reset the flag and set it again only where a local value really differs
		// from AS_GlobalData, so toggling a filter off and back on causes no refresh.
		if(isDirty)
		{
			isDirty = false;
			// sort 검사
			if(selectSort != AS_GlobalData.Instance.charSortType)
			{
				AS_GlobalData.Instance.charSortType = selectSort;
				isDirty = true;
			}
			// type 필터 검사
			for(int i=1; i<selectType.Length; i++)
			{
				// Only indices present in both arrays are compared and written back.
				if(i < AS_GlobalData.Instance.charFilterType.Length && selectType[i] != AS_GlobalData.Instance.charFilterType[i])
				{
					AS_GlobalData.Instance.charFilterType[i] = selectType[i];
					isDirty = true;
				}
			}
			// element 필터 검사
			for(int i=1; i<selectElement.Length; i++)
			{
				if(i < AS_GlobalData.Instance.charFilterElement.Length && selectElement[i] != AS_GlobalData.Instance.charFilterElement[i])
				{
					AS_GlobalData.Instance.charFilterElement[i] = selectElement[i];
					isDirty = true;
				}
			}
			// race 필터 검사
			for(int i=1; i<selectRace.Length; i++)
			{
				if(i < AS_GlobalData.Instance.charFilterRace.Length && selectRace[i] != AS_GlobalData.Instance.charFilterRace[i])
				{
					AS_GlobalData.Instance.charFilterRace[i] = selectRace[i];
					isDirty = true;
				}
			}

			// 변경된 사항이 있으면 리스트 갱신
			if (isDirty) {
				// The owner may carry either list component or both; each one present is
				// refreshed.
				if(MainObject.GetComponent<AS_CharacterListBaseClass>() != null)
				{
					MainObject.GetComponent<AS_CharacterListBaseClass> ().UpdateCharListBySort ();
				}
				if(MainObject.GetComponent<AS_AirshipCharListClass>() != null)
				{
					MainObject.GetComponent<AS_AirshipCharListClass> ().UpdateCharListBySort ();
				}
			}
			isDirty = false;
		}
	}
	
	public void TitleButtonClick()
	{
	}
	
	/// <summary>
	/// Records the sort choice and moves the highlight; nothing is saved until CloseButtonClick.
	/// </summary>
	void SortButtonClick(int sortType)
	{
		isDirty = true;
		selectSort = sortType;

		Transform content = transform.Find("ScrollableArea/Content");
		for(int i=0; i<SortMap.Length; i++)
		{
			bool select = (sortType == SortMap[i]);
			content.Find(string.Format("Button{0:D2}/ButtonGraphic", i)).GetComponent<tk2dSlicedSprite>().SetSprite(select ? "bu_raregacha_blue" : "bu_shop-ye");
		}
	}
	
	/// <summary>
	/// Each SortNN handler passes the constant for button NN, looked up through SortMap.
	/// </summary>
	public void Sort00ButtonClick()
	{
		SortButtonClick(SortMap[0]);
	}
	public void Sort01ButtonClick()
	{
		SortButtonClick(SortMap[1]);
	}
	public void Sort02ButtonClick()
	{
		SortButtonClick(SortMap[2]);
	}
	public void Sort03ButtonClick()
	{
		SortButtonClick(SortMap[3]);
	}
	public void Sort04ButtonClick()
	{
		SortButtonClick(SortMap[4]);
	}
	public void Sort05ButtonClick()
	{
		SortButtonClick(SortMap[5]);
	}
	public void Sort06ButtonClick()
	{
		SortButtonClick(SortMap[6]);
	}
	public void Sort07ButtonClick()
	{
		SortButtonClick(SortMap[7]);
	}
	public void Sort08ButtonClick()
	{
		SortButtonClick(SortMap[8]);
	}
	public void Sort09ButtonClick()
	{
		SortButtonClick(SortMap[9]);
	}
	public void Sort10ButtonClick()
	{
		SortButtonClick(SortMap[10]);
	}

	/// <summary>
	/// Returns the label sprite name of the button for the given sort type, or Button00's label
	/// when no SortMap entry matches.
	/// </summary>
	public string GetSortSpriteName(int sortType)
	{
		for(int i=0; i<SortMap.Length; i++)
		{
			if(SortMap[i] == sortType)
				return transform.Find(string.Format("ScrollableArea/Content/Button{0:D2}/ButtonGraphic/Text", i)).GetComponent<tk2dSprite>().CurrentSprite.name;
		}
		return transform.Find(string.Format("ScrollableArea/Content/Button{0:D2}/ButtonGraphic/Text", 0)).GetComponent<tk2dSprite>().CurrentSprite.name;
	}

	/// <summary>
	/// Flips the button's own selected state and copies the result into selectType, so the array
	/// follows the button.
	/// </summary>
	void FilterTypeButtonClick(int type)
	{
		isDirty = true;
		Transform BtnTf = transform.Find("ScrollableArea/Content/ButtonType"+type);
		ButtonBaseClass ButtonClass = BtnTf.GetComponent<ButtonBaseClass>();
		ButtonClass.SetSelect(!ButtonClass.isSelect, true);
		selectType[type] = ButtonClass.isSelect;
	}
	
	/// <summary>
	/// Handlers 1 to 6 map ButtonTypeN to index N.
	/// </summary>
	public void FilterType1ButtonClick()
	{
		FilterTypeButtonClick(1);
	}
	public void FilterType2ButtonClick()
	{
		FilterTypeButtonClick(2);
	}
	public void FilterType3ButtonClick()
	{
		FilterTypeButtonClick(3);
	}
	public void FilterType4ButtonClick()
	{
		FilterTypeButtonClick(4);
	}
	public void FilterType5ButtonClick()
	{
		FilterTypeButtonClick(5);
	}
	public void FilterType6ButtonClick()
	{
		FilterTypeButtonClick(6);
	}
	
	/// <summary>
	/// Selects every type from 1 to 6 and swaps the All button for Clear.
	/// </summary>
	public void FilterTypeAllButtonClick()
	{
		isDirty = true;
		for(int i=1; i<=6; i++)
		{
			Transform button = transform.Find("ScrollableArea/Content/ButtonType"+i);
			button.GetComponent<ButtonBaseClass>().SetSelect(true, true);
			selectType[i] = true;
		}
		ButtonTypeAll.SetActive(false);
		ButtonTypeClear.SetActive(true);
	}
	
	public void FilterTypeClearButtonClick()
	{
		isDirty = true;
		for(int i=1; i<=6; i++)
		{
			Transform button = transform.Find("ScrollableArea/Content/ButtonType"+i);
			button.GetComponent<ButtonBaseClass>().SetSelect(false, true);
			selectType[i] = false;
		}
		ButtonTypeAll.SetActive(true);
		ButtonTypeClear.SetActive(false);
	}

	/// <summary>
	/// Same toggle pattern as for types, applied to elements.
	/// </summary>
	void FilterElementButtonClick(int element)
	{
		isDirty = true;
		Transform BtnTf = transform.Find("ScrollableArea/Content/ButtonElement"+element);
		ButtonBaseClass ButtonClass = BtnTf.GetComponent<ButtonBaseClass>();
		ButtonClass.SetSelect(!ButtonClass.isSelect, true);
		selectElement[element] = ButtonClass.isSelect;
	}
	
	public void FilterElement1ButtonClick()
	{
		FilterElementButtonClick(1);
	}
	public void FilterElement2ButtonClick()
	{
		FilterElementButtonClick(2);
	}
	public void FilterElement3ButtonClick()
	{
		FilterElementButtonClick(3);
	}
	public void FilterElement4ButtonClick()
	{
		FilterElementButtonClick(4);
	}
	public void FilterElement5ButtonClick()
	{
		FilterElementButtonClick(5);
	}
	
	/// <summary>
	/// Element buttons run from 1 to 5, leaving selectElement[0] untouched.
	/// </summary>
	public void FilterElementAllButtonClick()
	{
		isDirty = true;
		for(int i=1; i<=5; i++)
		{
			Transform button = transform.Find("ScrollableArea/Content/ButtonElement"+i);
			button.GetComponent<ButtonBaseClass>().SetSelect(true, true);
			selectElement[i] = true;
		}
		ButtonElementAll.SetActive(false);
		ButtonElementClear.SetActive(true);
	}
	
	public void FilterElementClearButtonClick()
	{
		isDirty = true;
		for(int i=1; i<=5; i++)
		{
			Transform button = transform.Find("ScrollableArea/Content/ButtonElement"+i);
			button.GetComponent<ButtonBaseClass>().SetSelect(false, true);
			selectElement[i] = false;
		}
		ButtonElementAll.SetActive(true);
		ButtonElementClear.SetActive(false);
	}

	void FilterRaceButtonClick(int race)
	{
		isDirty = true;

		Transform BtnTf = transform.Find("ScrollableArea/Content/ButtonRace"+race);
		ButtonBaseClass ButtonClass = BtnTf.GetComponent<ButtonBaseClass>();
		ButtonClass.SetSelect(!ButtonClass.isSelect, true);
		selectRace[race] = ButtonClass.isSelect;

		// Grow the saved race array to race + 1, because CloseButtonClick only compares indices
		// inside it and would otherwise never write this choice back. Example: with a saved length
		// of 26, clicking race 26 gives a new array of 27; copied entries keep their values and
		// the added one starts false.
		if(race >= AS_GlobalData.Instance.charFilterRace.Length)
		{
			var newRace = new bool[race+1];
			for(var i=0; i<AS_GlobalData.Instance.charFilterRace.Length; i++)
				newRace[i] = AS_GlobalData.Instance.charFilterRace[i];
			AS_GlobalData.Instance.charFilterRace = newRace;
		}
	}
	
	/// <summary>
	/// These are the method names CreateRaceButton wires up; each one forwards its own number.
	/// </summary>
	public void FilterRace1ButtonClick()
	{
		FilterRaceButtonClick(1);
	}
	public void FilterRace2ButtonClick()
	{
		FilterRaceButtonClick(2);
	}
	public void FilterRace3ButtonClick()
	{
		FilterRaceButtonClick(3);
	}
	public void FilterRace4ButtonClick()
	{
		FilterRaceButtonClick(4);
	}
	public void FilterRace5ButtonClick()
	{
		FilterRaceButtonClick(5);
	}
	public void FilterRace6ButtonClick()
	{
		FilterRaceButtonClick(6);
	}
	public void FilterRace7ButtonClick()
	{
		FilterRaceButtonClick(7);
	}
	public void FilterRace8ButtonClick()
	{
		FilterRaceButtonClick(8);
	}
	public void FilterRace9ButtonClick()
	{
		FilterRaceButtonClick(9);
	}
	public void FilterRace10ButtonClick()
	{
		FilterRaceButtonClick(10);
	}
	public void FilterRace11ButtonClick()
	{
		FilterRaceButtonClick(11);
	}
	public void FilterRace12ButtonClick()
	{
		FilterRaceButtonClick(12);
	}
	public void FilterRace13ButtonClick()
	{
		FilterRaceButtonClick(13);
	}
	public void FilterRace14ButtonClick()
	{
		FilterRaceButtonClick(14);
	}
	public void FilterRace15ButtonClick()
	{
		FilterRaceButtonClick(15);
	}
	public void FilterRace16ButtonClick()
	{
		FilterRaceButtonClick(16);
	}
	public void FilterRace17ButtonClick()
	{
		FilterRaceButtonClick(17);
	}
	public void FilterRace18ButtonClick()
	{
		FilterRaceButtonClick(18);
	}
	public void FilterRace19ButtonClick()
	{
		FilterRaceButtonClick(19);
	}
	public void FilterRace20ButtonClick()
	{
		FilterRaceButtonClick(20);
	}
	public void FilterRace21ButtonClick()
	{
		FilterRaceButtonClick(21);
	}
	public void FilterRace22ButtonClick()
	{
		FilterRaceButtonClick(22);
	}
	public void FilterRace23ButtonClick()
	{
		FilterRaceButtonClick(23);
	}
	public void FilterRace24ButtonClick()
	{
		FilterRaceButtonClick(24);
	}
	public void FilterRace25ButtonClick()
	{
		FilterRaceButtonClick(25);
	}
	public void FilterRace26ButtonClick()
	{
		FilterRaceButtonClick(26);
	}
	public void FilterRace27ButtonClick()
	{
		FilterRaceButtonClick(27);
	}
	public void FilterRace28ButtonClick()
	{
		FilterRaceButtonClick(28);
	}
	public void FilterRace29ButtonClick()
	{
		FilterRaceButtonClick(29);
	}
	public void FilterRace30ButtonClick()
	{
		FilterRaceButtonClick(30);
	}

	/// <summary>
	/// Covers every slot of selectRace, including races that have no button; those only get the
	/// flag set.
	/// </summary>
	public void FilterRaceAllButtonClick()
	{
		isDirty = true;
		for(int i=1; i < selectRace.Length; i++)
		{
			Transform button = transform.Find("ScrollableArea/Content/ButtonRace" + i);
			if ( button != null )
			{
				button.GetComponent<ButtonBaseClass>().SetSelect(true, true);
			}
			selectRace[i] = true;
		}
		ButtonRaceAll.SetActive(false);
		ButtonRaceClear.SetActive(true);
	}
	
	public void FilterRaceClearButtonClick()
	{
		isDirty = true;
		for(int i=1; i < selectRace.Length; i++)
		{
			Transform button = transform.Find("ScrollableArea/Content/ButtonRace" + i);
			if ( button != null )
			{
				button.GetComponent<ButtonBaseClass>().SetSelect(false, true);
			}
			selectRace[i] = false;
		}
		ButtonRaceAll.SetActive(true);
		ButtonRaceClear.SetActive(false);
	}

	/// <summary>
	/// Selects every type, element and race in one step; each of the three calls sets isDirty.
	/// </summary>
	public void FilterAllButtonClick()
	{
		FilterTypeAllButtonClick();
		FilterElementAllButtonClick();
		FilterRaceAllButtonClick();
	}
}
