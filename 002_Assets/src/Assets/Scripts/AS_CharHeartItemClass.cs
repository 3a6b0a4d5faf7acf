/*
 * Runs a popup for spending heart items on a character. Show reads the character's confirmed heart
 * total by sync group and waits for the opening scale effect. BuildList then lays out one pooled
 * button per heart item the player still owns. Each button calls GiveItem on a tap, or repeatedly
 * while held; GiveItem adds the item's points to a local newHeart total, caps it and plays an
 * effect, without contacting the server. ValiHeart then sends one add-heart request for the items
 * used. On success, the total read back from global data refreshes the label, the button counts
 * and other open screens, and a message appears if the level rose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One item button. It keeps its own count, which drops as items are given before the server
/// confirms, and passes that remaining count to GiveItem.
/// </summary>
public class AS_CharHeartItemButtonClass : MonoBehaviour {

	public MS_SlotIconClass SlotIcon;
	public GameObject Heart;		// Icon에 하트붙일려면 이렇게
	public tk2dTextMesh tmCount;
	public tk2dTextMesh tmHeart;
	
	int ItemID;
	int ItemCount;
	GameObject MainObject;
	/// <summary>
	/// isHold is shared by ButtonHold, ButtonUp and ButtonClick. HoldTime grows toward HoldTimeMAX
	/// (0.3 s) before a press counts as a hold, and ButtonClick reads it to tell a tap from a
	/// finished hold.
	/// </summary>
	bool isHold = false;
	float HoldTime;
	float HoldTimeMAX = 0.3f;
	/// <summary>
	/// heartPoint only fills the label; the points actually added come from the table inside
	/// GiveItem. lovely toggles the heart badge.
	/// </summary>
	public void SetInfo(int id, int heartPoint, bool lovely, GameObject mainObject)
	{
		ItemID = id;
		MainObject = mainObject;
		tmHeart.text = "+" + heartPoint;
		// The count is taken from global item data when the list is built; later changes arrive
		// through Vali.
		AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(id);
		tmCount.text = data.count.ToString();
		ItemCount = data.count;
		SlotIcon.SetTicketIcon(id, 0);

		Heart.SetActive(lovely);
	}
	public void ButtonDown()
	{
		// A button with no items never starts a hold; the tap path relies on GiveItem's own zero
		// check instead.
		if (ItemCount == 0) {
			AS_MessageClass.Show("no item");
			return;
		}
		StartCoroutine("ButtonHold");
	}
	IEnumerator ButtonHold()
	{
		// Stops a second coroutine from running if ButtonDown fires again while one is active.
		if (isHold)
			yield break;
		isHold = true;
		
		HoldTime = 0;
		do {
			yield return null;
			
			// while를 벗어나는 경우 = Button Up or 슬라이드
			if (isHold == false) 
				yield break;
			
			// Frame time is clamped to 0.07 s, so a long stall cannot complete the hold at once.
			// For example, a 0.5 s hitch adds only 0.07, and at least five frames (0.35) are
			// needed to pass 0.3.
			if (Time.deltaTime > 0.07f)
				HoldTime += 0.07f;
			else
				HoldTime += Time.deltaTime;
			
		} while (HoldTime <= HoldTimeMAX);
		
		// 아이템 사용
		bool use = false;
		// Gives one item every 0.75 s while held. Only the first GiveItem call shows error
		// messages (!use), so a hold that later runs out of items or hits the cap stops without a
		// message.
		do {
			if (MainObject.GetComponent<AS_CharHeartItemClass>().GiveItem(ItemID, ItemCount, !use)) {
				ItemCount--;
				use = true;
				tmCount.text = ItemCount.ToString();
			}
			else {
				break;
			}
			yield return new WaitForSeconds(0.75f);
		} while (ItemCount > 0 && isHold);
		// The whole hold ends in a single server request, sent only if at least one give
		// succeeded.
		if (use) 
			MainObject.GetComponent<AS_CharHeartItemClass>().ValiHeart(ItemID, ItemCount);
	}
	public void ButtonUp()
	{
		// The hold loop stops at its next check; items already given during the hold are still
		// reported by the coroutine.
		isHold = false;
	}
	public void ButtonClick()
	{
		// When HoldTime has passed the threshold, this press was already handled as a hold by
		// ButtonHold, so the single-use path is skipped.
		if (HoldTime > HoldTimeMAX)
			return;
		
		// Clearing isHold also ends a ButtonHold coroutine still in its waiting loop, so a short
		// tap gives exactly one item.
		isHold = false;
		HoldTime = 0;
		// 아이템 사용
		if (MainObject.GetComponent<AS_CharHeartItemClass>().GiveItem(ItemID, ItemCount, true)) {
			ItemCount--;
			tmCount.text = ItemCount.ToString();
			// A tap reports right away with the lowered count, which triggers its own request.
			MainObject.GetComponent<AS_CharHeartItemClass>().ValiHeart(ItemID, ItemCount);
		}
		else if (AS_TutorialClass.IsHeart()){
			MainObject.GetComponent<AS_CharHeartItemClass>().JumpTutorialForOldAccount();
		}
	}
	/// <summary>
	/// Called with the count confirmed after a server reply; buttons for other items ignore it.
	/// </summary>
	public void Vali(int id, int count)
	{
		if (ItemID == id) {
			ItemCount = count;
			tmCount.text = ItemCount.ToString();
		}
	}
}

/// <summary>
/// newHeart holds the unconfirmed total after local uses, and oldHeart the last confirmed total,
/// which is used for the level-up check.
/// </summary>
public class AS_CharHeartItemClass : MonoBehaviour {

	/// <summary>
	/// Five effect slots are used in turn, so several item effects can overlap. All three arrays
	/// are indexed by the same slot taken modulo HeartEffect.Length, so their lengths must match.
	/// </summary>
	public GameObject[] HeartIconEffect = new GameObject[5];
	public GameObject[] HeartEffect = new GameObject[5];
	public tk2dTextMesh[] HeartPointEffect = new tk2dTextMesh[5];

	public GameObject DummyButton;
	public tk2dUIScrollableArea scrollAreaClass;
	public GameObject EmptyText;
	public tk2dTextMesh HeartPoint;

	bool isEffect2 = false;
	/// <summary>
	/// Buttons are pooled: BuildList reuses them across calls and hides any left over.
	/// </summary>
	List<GameObject> ButtonList = new List<GameObject>();
	int EffectCount;
	int oldHeart;
	int newHeart;
	/// <summary>
	/// Item and quantity for the pending request. ValiHeart sets them, and SendClientAddCharHeart
	/// reads them, also when it is started again for a retry.
	/// </summary>
	int useItem;
	int useCount;
	/// <summary>
	/// The character's sync group. It is the key for the heart totals and for the list of favored
	/// items.
	/// </summary>
	int SynGroup;
	AS_CharData CharData;

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

	static public GameObject CreateUI()
	{
		GameObject loadObj = Resources.Load("UIPrefabs/HeartItemLayer", typeof(GameObject)) as GameObject;
		GameObject Object = Instantiate(loadObj) as GameObject;		
		// The popup is created inactive; Show activates it.
		Object.SetActive(false);
		
		return Object;
	}

	static public void DestroyUI()
	{
	}

	public void CloseButton()
	{
		this.gameObject.SetActive(false);
	}

	public void Show(int charUID)
	{
		this.gameObject.SetActive(true);
		this.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.5f, false);
		
		CharData = AS_GlobalData.Instance.FindCharByUID (charUID);
		if (CharData != null) {
			AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine (CharData.ID);
			if (CharDef == null) {
				AS_Log.Log ("no find Char Define " + CharData.ID);
			} else {
				SynGroup = CharDef.syncGroup;
			}
			
			// Heart totals are stored per sync group; TryGetValue sets oldHeart to 0 when the
			// group has no entry.
			if (CharDef != null && CharDef.syncGroup > 0) 
				AS_GlobalData.Instance.charHeartList.TryGetValue(CharDef.syncGroup, out oldHeart);
			
			// Local uses start from the confirmed total.
			newHeart = oldHeart;
			
			int LevelNum = MS_CharHeartSettingTable.Instance.GetHeartLevel(oldHeart);
			int HeartRange1 = MS_CharHeartSettingTable.Instance.GetExp(LevelNum);
			int HeartRange2 = MS_CharHeartSettingTable.Instance.GetExp(LevelNum+1);
			// A next-level threshold of 0 means there is no further level, shown as MAX.
			if (HeartRange2 == 0)
				HeartPoint.text = "MAX";
			else {
				// Shows progress within the current level: a total of 150 with thresholds 100 and
				// 300 displays 50/200.
				HeartPoint.text = (oldHeart - HeartRange1) + "/" + (HeartRange2 - HeartRange1);
			}

		}
		// Resets every effect slot, including any left partway through.
		for (int i = 0; i < HeartIconEffect.Length; i++)
			HeartIconEffect[i].SetActive(false);
		for (int i = 0; i < HeartEffect.Length; i++)
			HeartEffect[i].SetActive(false);
		for (int i = 0; i < HeartPointEffect.Length; i++)
			HeartPointEffect[i].gameObject.SetActive(false);
		
		StartCoroutine(coEffect());
	}

	IEnumerator coEffect()
	{
		UIFadeInOut fade = this.gameObject.GetComponent<UIFadeInOut> ();
		// The list is built only after the opening scale animation has finished.
		while (fade.IsScaleEnd() == false)
			yield return null;
		BuildList ();
	}

	void BuildList()
	{
		List<int> ItemList;
		// Items favored by this sync group; an empty list when none are configured, so no badge is
		// shown.
		if (MS_CharHeartSettingTable.Instance.charHeartItem.TryGetValue(SynGroup, out ItemList) == false)
			ItemList = new List<int>();
		
		int index = 0;
		// Every heart item in the table is a candidate; those the player has none of are skipped,
		// so index counts only visible buttons.
		foreach(KeyValuePair<int, int> pair in MS_CharHeartSettingTable.Instance.heartItem)
		{
			if (AS_GlobalData.Instance.GetExGachaTicketData(pair.Key).count == 0)
				continue;
			GameObject item;
			if (index < ButtonList.Count) {
				item = ButtonList[index];
			}
			else {
				item = Instantiate(DummyButton) as GameObject;
				ButtonList.Add(item);
			}
			item.name = pair.Key.ToString();
			
			item.transform.parent = DummyButton.transform.parent;
			item.transform.localScale = DummyButton.transform.localScale;
			// Buttons fill a two-row grid column by column: index 0 sits at the template, 1 below
			// it (-0.17), 2 in the next column (+0.18), and so on.
			item.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.18f * (index/2), -0.17f * (index%2), 0);
			
			item.SetActive(true);
			// A per-iteration copy of the item id for the lambda, checked against the favored
			// list.
			int CharID = pair.Key;
			item.GetComponent<AS_CharHeartItemButtonClass>().SetInfo(pair.Key, pair.Value, ItemList.Exists(x => x == CharID), this.gameObject);
			index++;
		}
		// The empty message appears only when no button was shown.
		EmptyText.SetActive(index <= 0);
		for (int i = index; i < ButtonList.Count; i++)
			ButtonList[i].SetActive(false);
		// Content length grows by 0.1 for each full pair of buttons; 5 buttons give 5/2 = 2, so
		// 0.2 + 0.2 = 0.4.
		scrollAreaClass.ContentLength = Mathf.Abs(-0.1f * (index/2)) + 0.2f;
	}
	/// <summary>
	/// Applies one item locally. It checks stock, the character, the level cap and the table entry,
	/// each failing with a message when errorMsg is set. It then raises newHeart and starts an
	/// effect. Nothing is sent here; the caller reports the use later through ValiHeart.
	/// </summary>
	public bool GiveItem(int itemID, int curCount, bool errorMsg = true)
	{
		if (AS_GlobalData.Instance.GetExGachaTicketData(itemID).count == 0 || curCount == 0) {
			if (errorMsg)
			{
				int startID = this.gameObject.GetComponent<UITextMeshClass>().GetStartID();
				AS_MessageClass.Show(ST.s(startID + 96));
			}
			return false;
		}
		
		if (CharData == null)
		{
			if (errorMsg)
			{
				int startID = this.gameObject.GetComponent<UITextMeshClass>().GetStartID();
				AS_MessageClass.Show(ST.s(startID + 97));
			}
			return false;
		} 
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine (CharData.ID);
		if (CharDef == null) {
			AS_Log.Log ("no find Char Define " + CharData.ID);
		} else {
			SynGroup = CharDef.syncGroup;
		}

		// Uses newHeart, so uses already applied but not yet confirmed count toward the max-level
		// check.
		int LevelNum = MS_CharHeartSettingTable.Instance.GetHeartLevel(newHeart);
		int HeartRange1 = MS_CharHeartSettingTable.Instance.GetExp(LevelNum);
		int HeartRange2 = MS_CharHeartSettingTable.Instance.GetExp(LevelNum+1);
		if (HeartRange2 == 0)
		{
			if (errorMsg)
			{
				int startID = this.gameObject.GetComponent<UITextMeshClass>().GetStartID();
				AS_MessageClass.Show(ST.s(startID + 95));
			}
			return false;
		}

		int getHeart;
		if (MS_CharHeartSettingTable.Instance.heartItem.TryGetValue(itemID, out getHeart) == false) {
			if (errorMsg)
			{
				int startID = this.gameObject.GetComponent<UITextMeshClass>().GetStartID();
				AS_MessageClass.Show(ST.s(startID + 94));
			}
			return false;
		}

		newHeart += getHeart;
		// The cap is the threshold at levelLimit + overLimit. With a limit of 1000, a total of 980
		// plus a 50-point item stays at 1000.
		int limit = MS_CharHeartSettingTable.Instance.GetExp(MS_CharHeartSettingTable.Instance.levelLimit + MS_CharHeartSettingTable.Instance.overLimit);
		if (newHeart >= limit)
			newHeart = limit;

		// The slot advances before use, so starting from 0 the effects go to slots 1, 2, 3, 4, 0
		// and then wrap.
		EffectCount ++;
		EffectCount = EffectCount % HeartEffect.Length;
		StartCoroutine(coStartEffect(EffectCount, itemID, getHeart));
		// An open status screen shows the unconfirmed total right away.
		if (AS_CharStatusClass.instance != null)
			AS_CharStatusClass.instance.ValiHeart(newHeart);

		return true;
	}
	IEnumerator coStartEffect(int index, int id, int heart)
	{
		// Deactivating first makes the reactivation below restart the animation when a slot is
		// reused while still playing.
		HeartIconEffect[index].SetActive(false);
		HeartPointEffect[index].gameObject.SetActive(false);
		HeartEffect[index].SetActive(false);
		
		HeartIconEffect[index].SetActive(true);
		// Range(0,10) returns 0 to 9, so values 5 to 9 pick HeartItem, giving each animation even
		// odds.
		HeartIconEffect[index].GetComponent<Animator>().Play(Random.Range(0, 10) > 4 ? "HeartItem" : "HeartItem2");
		HeartIconEffect[index].transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetTicketIcon(id, 0);
		
		// When EffectEnable2 has set the flag, the icon is reset to unit scale.
		if (isEffect2) {
			HeartIconEffect[index].transform.localScale = Vector3.one;
		}
		
		float time = HeartIconEffect[index].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length;
		yield return new WaitForSeconds(time);
		HeartIconEffect[index].SetActive(false);
		HeartPointEffect[index].gameObject.SetActive(true);
		HeartPointEffect[index].GetComponent<tk2dTextMesh>().text = "+" + heart;
		
		HeartPointEffect[index].GetComponent<UIFadeInOut>().MoveEffectV(75, 150, 1000);
		
		HeartEffect[index].SetActive(false);
		HeartEffect[index].SetActive(true);
		// Waits for the particle system's configured duration, then hides the slot.
		time = HeartEffect[index].GetComponent<ParticleSystem>().main.duration;
		yield return new WaitForSeconds(time);
		
		HeartEffect[index].SetActive(false);
		HeartPointEffect[index].gameObject.SetActive(false);
	}
	/// <summary>
	/// The quantity used is the stored global count minus the button's lowered count; 5 stored and
	/// 2 left sends 3. Nothing is sent when the difference is zero or less.
	/// </summary>
	public void ValiHeart(int itemID, int newCount)
	{
		AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(itemID);
		useItem = itemID;
		useCount = data.count - newCount;
		if (useCount <= 0)
			return;
		
		AS_Log.Log ("id " + itemID);
		AS_Log.Log ("count " + data.count + " -> " + newCount);

		AS_ConnectingMsgClass.Show();
		// The sequence number is taken once here. Retries through ReConnecting call
		// ClientAddCharHeart, which does not request a new one.
		AS_Client.NewSeqNo();
		ClientAddCharHeart();
	}
	void ClientAddCharHeart()
	{
		StartCoroutine(SendClientAddCharHeart());
	}
	IEnumerator SendClientAddCharHeart()
	{
		MS_ClientAddCharHeart command = new MS_ClientAddCharHeart ();
		AS_Log.Log ("give item : " + newHeart + " " + useItem + "x" + useCount);
		command.Execute (CharData.UID, useItem, useCount);
		
		// Polls for the reply every frame. On timeout it hands ClientAddCharHeart to the reconnect
		// handler as the retry action.
		do {
			yield return null;
			if (command.IsTimeout() == true) {
				AS_ConnectingMsgClass.ReConnecting (ClientAddCharHeart, null);
				yield break;
			}
		} while(command.CheckReply () == false);
		
		AS_ConnectingMsgClass.hide ();
		if (command.ParseError () == true) {
			AS_Log.Error ("Parse Reply Fail");
			AS_ConnectingMsgClass.Show ();
			AS_ConnectingMsgClass.ReConnecting (ClientAddCharHeart, null);
			yield break;
		}
		if (command.result) {
			// The confirmed total is read from the global heart list by sync group, not from
			// newHeart; it stays 0 if the group is 0 or missing.
			int Heart = 0;
			AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine (CharData.ID);
			if (CharDef != null && CharDef.syncGroup > 0)
				AS_GlobalData.Instance.charHeartList.TryGetValue(CharDef.syncGroup, out Heart);
			AS_Log.Log("CharData sym heart " + Heart);
			
			if (AS_CharStatusClass.instance != null)
				AS_CharStatusClass.instance.ValiHeart(Heart);
			if (AS_CharacterListMainClass.instance != null)
				AS_CharacterListMainClass.instance.Refresh(CharDef.syncGroup);
			if (AS_CharacterListOmakeClass.instance != null)
				AS_CharacterListOmakeClass.instance.Refresh(CharDef.syncGroup);
			
			
			AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(useItem);			
			AS_Log.Log("Item Count " + data.count);
			// Visible buttons take the item's count from global data.
			if (data.itemID > 0) {
				for(int i = 0; i < ButtonList.Count; i++)
				{
					if (ButtonList[i].activeSelf == false)
						continue;
					ButtonList[i].GetComponent<AS_CharHeartItemButtonClass>().Vali(useItem, data.count);
				}
			}
				
			
			// Compares the levels of the previous and new confirmed totals, then advances oldHeart
			// so the next request compares from here.
			int oldLevel = MS_CharHeartSettingTable.Instance.GetHeartLevel(oldHeart);			
			int newLevel = MS_CharHeartSettingTable.Instance.GetHeartLevel(Heart);
			oldHeart = Heart;
			if (oldLevel < newLevel) {
				int startID = this.gameObject.GetComponent<UITextMeshClass>().GetStartID();
				string Msg = ST.s(startID + 89);
				if (command.giftList != null && command.giftList.Count > 0) {
					Msg += "\n" + ST.s(startID + 88);
				}
				
				AS_MessageClass.Show(Msg);
				// Pauses so the level-up message is seen before the label updates and the tutorial
				// moves on.
				yield return new WaitForSeconds(1.5f);
			}

			int HeartRange1 = MS_CharHeartSettingTable.Instance.GetExp(newLevel);
			int HeartRange2 = MS_CharHeartSettingTable.Instance.GetExp(newLevel + 1);
			if (HeartRange2 == 0)
				HeartPoint.text = "MAX";
			else {
				HeartPoint.text = (Heart - HeartRange1) + "/" + (HeartRange2 - HeartRange1);
			}

			// A successful use closes the heart tutorial step.
			if (AS_TutorialClass.IsHeart())
			{
				AS_TutorialClass.instance.HeartEnd(null);
			}
		}
		else {
			// On failure, the server error is logged and any prompt message from the server is
			// shown.
			string MsgTest = "MS_ClientAddCharHeart Fail : ";
			if (string.IsNullOrEmpty(command.errorMsg) == false)
				MsgTest += command.errorMsg;
			AS_Log.Error (MsgTest);
			
			if (string.IsNullOrEmpty(command.promptMsg) == false)
				AS_MessageClass.Show (command.promptMsg);
		}
	}

	/// <summary>
	/// The tutorial path used when an item cannot be given; its callback offers the character's
	/// drama.
	/// </summary>
	public void JumpTutorialForOldAccount()
	{
		if (AS_TutorialClass.IsHeart())
		{
			AS_TutorialClass.instance.HeartEnd(HeartTutorialCallback);
		}
	}

	void HeartTutorialCallback()
	{
		// Confirming the dialog plays the tutorial variant of the drama.
		AS_MessageDialogClass.Show(ST.sys(2499), null, ShowDramaForTutorial, true);
	}

	void ShowDrama()
	{
		// Only the first drama listed for the character is played.
		MS_CharDramaDefine ChardDrama = MS_CharDramaTable.Instance.Find (CharData.ID);
		if (ChardDrama == null)
			return;
		
		if (ChardDrama.drama.Count > 0)
			StartCoroutine(LoadDrama(ChardDrama.drama[0].drama));
	}
	IEnumerator LoadDrama(string drama)
	{
		// Reuses a loader component on this object, or adds one.
		MS_DramaLoaderClass DramaLoader = this.gameObject.GetComponent<MS_DramaLoaderClass> ();
		if (DramaLoader == null)
			DramaLoader = this.gameObject.AddComponent<MS_DramaLoaderClass>();

		DramaLoader.LoadDrama(drama, 0);
		while (DramaLoader.Loaded == false) {
			yield return null;
		}
		// Plays only when the drama table reports the drama exists. The status UI is destroyed
		// first, and the drama UI removes itself when done.
		if (MS_DramaTableClass.instance.notExist == false) {
			AS_CharStatusClass.DestroyUI();
			MS_DramaClass.CreateUI();
			MS_DramaClass.instance.ShowDrama(() => {
				MS_DramaClass.DestroyUI ();
			});
		}
		
	}

	void ShowDramaForTutorial()
	{
		MS_CharDramaDefine ChardDrama = MS_CharDramaTable.Instance.Find (CharData.ID);
		if (ChardDrama == null)
			return;
		
		if (ChardDrama.drama.Count > 0)
			StartCoroutine(LoadDramaForTutorial(ChardDrama.drama[0].drama));
	}
	IEnumerator LoadDramaForTutorial(string drama)
	{
		MS_DramaLoaderClass DramaLoader = this.gameObject.GetComponent<MS_DramaLoaderClass> ();
		if (DramaLoader == null)
			DramaLoader = this.gameObject.AddComponent<MS_DramaLoaderClass>();
		
		DramaLoader.LoadDrama(drama, 0);
		while (DramaLoader.Loaded == false) {
			yield return null;
		}
		if (MS_DramaTableClass.instance.notExist == false) {
			AS_CharStatusClass.DestroyUI();
			MS_DramaClass.CreateUI();
			// The tutorial variant also returns to home after the drama ends.
			MS_DramaClass.instance.ShowDrama(() => {
				MS_DramaClass.DestroyUI ();
				AS_MainButtonBarClass.instance.ToHome();
			});
		}
		
	}

	public void EffectEnable2(bool b)
	{
		// Read by coStartEffect when it sizes the icon.
		isEffect2 = b;
	}
}
