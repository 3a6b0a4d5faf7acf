/*
 * Handles selling characters from the battle result screen. Character box buttons are registered
 * by UID, and each click toggles a button in or out of an ordered selection. Every change
 * refreshes the sell info bar with the count, the money total and the exchange-point total. The
 * sell button leads to a confirm dialog, then a coroutine sends the selected UIDs to the server
 * and polls for the reply. On success it disables the sold buttons, adds to the sold count, leaves
 * sell mode and updates achievements.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_BattleResultCharSell : MonoBehaviour
{
	public AS_CharSelectConfirm sellInfoBar;
	public GameObject homeButton;
	public GameObject sellModeButton;
	GameObject selectHint;
	TextMesh selectHintText;
	tk2dSlicedSprite selectAllButton;

	/// <summary>
	/// Keyed by charUID. Dictionary.Add throws if two buttons share a UID, so Reset must clear this
	/// before the list is registered again.
	/// </summary>
	Dictionary<int, AS_CharacterBoxButtonClass> buttonMap = new Dictionary<int, AS_CharacterBoxButtonClass>();
	/// <summary>
	/// Holds buttons in click order. A button's 1-based position here is the number shown on its
	/// select mark.
	/// </summary>
	LinkedList<AS_CharacterBoxButtonClass> selectedList = new LinkedList<AS_CharacterBoxButtonClass>();

	/// <summary>
	/// maxSel is the number of registered buttons and soldCnt grows after each successful sale, so
	/// maxSel - soldCnt is how many are still sellable.
	/// </summary>
	int maxSel;
	int soldCnt;
	int moneyTotal;
	int exchgPointTotal;
	bool isSellMode;
	bool isSelAllButtonOn;

	public void LangSpecificInit(tk2dSpriteCollectionData resultTextSpriteCollection)
	{
		AS_EditorSetSprite.SetSprite(gameObject, "SelectHint/SelectAllButton/ButtonGraphic/Text", resultTextSpriteCollection, "bu_Selectall");
		// selectHintText is assigned in Start, so this needs Start to have run first.
		selectHintText.text = ST.sys(206);
	}

	void Start()
	{
		selectHint = transform.Find("SelectHint").gameObject;
		selectHintText = transform.Find("SelectHint/TextArea/Text").GetComponent<TextMesh>();
		selectAllButton = transform.Find("SelectHint/SelectAllButton/ButtonGraphic").GetComponent<tk2dSlicedSprite>();
		sellInfoBar.SetPosition(-605, -520);
		sellInfoBar.HideImmid();
		isSellMode = false;
		selectHint.SetActive(false);
	}

	int CalMoney()
	{
		int total = 0;
		foreach (AS_CharacterBoxButtonClass  it in selectedList)
		{
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(it.charUID);
			total += AS_Calculations.CharToMoney(charData);
		}

		// Also caches the sum in moneyTotal.
		return moneyTotal = total;
	}

	int CalExchangePoint()
	{
		int total = 0;
		foreach (AS_CharacterBoxButtonClass it in selectedList)
		{
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(it.charUID);
			total += AS_Calculations.CharToExchangePoint(charData);
		}
		
		return exchgPointTotal = total;
	}

	void UpdateSellInterface(int charToSellCnt)
	{
		// For example, with 5 buttons, 2 already sold and 1 selected, the bar shows 1 of 3.
		sellInfoBar.SetSelect(charToSellCnt, maxSel - soldCnt);
		sellInfoBar.SetMoney(CalMoney());
        sellInfoBar.SetExchangePoint(CalExchangePoint());
		ShowSellModeInterface();
	}

	void ShowSellModeInterface()
	{
		homeButton.SetActive(false);
		sellModeButton.SetActive(false);
		// ShowSell is registered once per sell mode. ForceSellModeEnd clears the flag so the next
		// entry shows it again.
		if (isSellMode == false) {
			sellInfoBar.ShowSell(OnSellButtonClick);
			isSellMode = true;
		}
	}

	public void SetCharButtonList(AS_CharacterBoxButtonClass[] charButtonList)
	{
		for (int i = 0; i < charButtonList.Length; ++i) {
			AS_CharacterBoxButtonClass it = charButtonList [i];
			if (it != null) {
				buttonMap.Add(it.charUID, it);
				it.SetOnClickCallBack(OnCharButtonClick);
			}
		}
		// Null entries are skipped, so maxSel counts only the buttons actually registered.
		maxSel = buttonMap.Count;
	}

	public void ForceSellModeStart()
	{
		sellInfoBar.SetSelect(0, maxSel - soldCnt);
		sellInfoBar.SetMoney(0);
        sellInfoBar.SetExchangePoint(0);
		ShowSellModeInterface();
	}

	public void ForceSellModeEnd()
	{
		UnselectAll();
		sellInfoBar.HideImmid();
		homeButton.SetActive(true);
		sellModeButton.SetActive(true);
		isSellMode = false;
	}

	void SelectAll()
	{
		foreach (AS_CharacterBoxButtonClass it in buttonMap.Values) {
			// Only unmarked buttons are clicked, so buttons that are already selected keep their
			// numbers.
			if (it.IsSelectMarked() == false) {
				it.ButtonClick();
			}
		}
	}

	void UnselectAll()
	{
		foreach (AS_CharacterBoxButtonClass it in buttonMap.Values) {
			if (it.IsSelectMarked()) {
				// Marks are cleared directly instead of through the click path, and the list is
				// emptied in one step afterwards.
				it.SelectMarkEnable(false, 0);
			}
		}
		selectedList.Clear();
		UpdateSellInterface(0);
		UpdateSelectAllButton();
	}

	bool IsAllSelected()
	{
		// The Count > 0 check keeps zero remaining from counting as all selected. For example, 3
		// remaining with 3 selected gives true.
		return (maxSel - soldCnt == selectedList.Count && selectedList.Count > 0);
	}

	void UpdateSelectAllButton()
	{
		isSelAllButtonOn = IsAllSelected();
		selectAllButton.SetSprite(isSelAllButtonOn ? "bu_norgacha_gr" : "bu_raregacha_blue");;
	}

	public void ToggleSelectAll()
	{
        // With nothing left to sell, the toggle does nothing.
        if (maxSel - soldCnt == 0) {
            return;
        }
		if (isSelAllButtonOn == false) {
			SelectAll();
		} else {
			UnselectAll();
		}
		
	}

	public void OnCharButtonClick(int charUID, int charID)
	{
		if (AS_TutorialClass.IsTutorial()) {
			return;
		}
		// Clicks are ignored until SetCharButtonList has registered at least one button.
		if (buttonMap.Count == 0) {
			return;
		}
		AS_CharacterBoxButtonClass buttonClicked = null;
		if (buttonMap.TryGetValue(charUID ,out buttonClicked)) {
			if (buttonClicked.IsSelectMarked()) {
				UnselectChar(buttonClicked);
			} else {
				SelectChar(buttonClicked);
			}
		} else {
			AS_Log.Log(string.Format("Error : @Battle Result, Clicking unknown char(UID,ID) : {0:D4},{1:D4}", charUID, charID));
		}
		
		// The bar is refreshed even when the UID was unknown, and it also enters sell mode.
		UpdateSellInterface(selectedList.Count);
		UpdateSelectAllButton();
	}

	void SelectChar(AS_CharacterBoxButtonClass buttonClicked)
	{
		selectedList.AddLast(buttonClicked);
		buttonClicked.SelectMarkEnable(true, selectedList.Count);
	}

	void UnselectChar(AS_CharacterBoxButtonClass buttonClicked)
	{
		LinkedListNode<AS_CharacterBoxButtonClass> markNode = selectedList.Find(buttonClicked);
		buttonClicked.SelectMarkEnable(false, 0);
		
		// Renumbers every later mark down by one. For example, with A=1, B=2 and C=3, unselecting
		// B makes C show 2.
		for (LinkedListNode<AS_CharacterBoxButtonClass> it = markNode.Next; it != null; it = it.Next) {
			it.Value.SelectMarkEnable(true, it.Value.SelectMarkCount() - 1);
		}
		
		// The node is removed only after renumbering, because the loop starts from markNode.Next.
		selectedList.Remove(markNode);
	}

	public void OnSellButtonClick()
	{	
		if (selectedList.Count == 0) {
			return;
		}
		
		int[] seletedUIDs = new int[selectedList.Count];
		int i = 0;
		foreach (AS_CharacterBoxButtonClass it in selectedList) {
			seletedUIDs[i++] = it.charUID;
		}
		
		AS_Client.NewSeqNo();
		
		for(int j = 0; j < seletedUIDs.Length; j++) {
			if(seletedUIDs[j] > 0) {
				AS_CharData charInfo = AS_GlobalData.Instance.FindCharByUID(seletedUIDs[j]);
				if(charInfo != null) {
					AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charInfo.ID);
					// If any selected character has rare 3 or higher, the special sell dialog is
					// shown. Otherwise the generic confirm message is shown. Both continue to
					// ClientSellChar.
					if(charDefine.rare>=3) {
						AS_CharSellDialogClass.CreateUI();
						AS_CharSellDialogClass.instance.Show(ClientSellChar, seletedUIDs);
						return;
					}
				}
			}
		}
		
		AS_MessageDialogClass.Show(ST.sys(914), ClientSellChar, null, false);
	}

	public void ClientSellChar()
	{
		AS_ConnectingMsgClass.Show();
		StartCoroutine(SendClientSellChar());
	}

	IEnumerator SendClientSellChar()
	{
		// The UIDs are rebuilt from selectedList at send time, not taken from the array passed to
		// the dialog.
		int[] selectedUID = new int[selectedList.Count];
		{
			int i = 0;
			foreach(AS_CharacterBoxButtonClass it in selectedList) {
				selectedUID[i++] = it.charUID;
			}
		}

		AS_ClientCharSell command = new AS_ClientCharSell();
		command.Execute(selectedUID);

		// The loop waits at least one frame before checking. On timeout, ReConnecting is given
		// ClientSellChar, so a retry rebuilds and resends the whole request.
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientSellChar, null);
				yield break;
			}
		} while (command.CheckReply() == false);

		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			// The connecting message was hidden just above, so it is shown again before the
			// reconnect prompt.
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSellChar, null);
			yield break;
		}
		
		if (command.result) {
			AS_AssetsBundleSoundClass assetBundleSound = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
			if (assetBundleSound == null) {
				assetBundleSound = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
			}
			assetBundleSound.Reset();
			assetBundleSound.Load("se_cashier");
			
			AudioClip voiceClip = assetBundleSound.voiceClip;
			if (voiceClip != null) {
				GetComponent<AudioSource>().PlayOneShot(voiceClip, AS_GlobalData.Instance.sfxVolume);
			}
			AS_GlobalData.Instance.isDirty = true;
			// soldCnt must be updated before ForceSellModeEnd, because that call clears
			// selectedList.
			soldCnt += selectedList.Count;
			foreach (AS_CharacterBoxButtonClass it in selectedList)
			{
				it.CanSelectEnable(false);
			}
			ForceSellModeEnd();
			// The count comes from the snapshot array, since selectedList is already empty at this
			// point.
			StartCoroutine(SetAchievement(selectedUID.Length));

			AS_Log.Log ("AS_ClientCharSell Success");
		}
		else
		{
			AS_Log.Error ("AS_ClientCharSell Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
	}

	public void ShowSelectHint()
	{
		selectHint.SetActive(true);
	}

	/// <summary>
	/// Only the data is cleared. UI state and isSellMode are left as they are.
	/// </summary>
	public void Reset()
	{
		buttonMap.Clear();
		selectedList.Clear();
		maxSel = 0;
		soldCnt = 0;
		moneyTotal = 0;
		exchgPointTotal = 0;
	}

	IEnumerator SetAchievement(int count)
	{
		if (AS_GlobalData.Instance.achievementEnabled)
		{
			List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.SELL_CHAR, count) );
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.SELL_CHAR, count) );
			
			// The daily check runs between the N/T groups and the E group, and waits for any daily
			// reset to finish before E is counted.
			yield return StartCoroutine(CheckAchievemetDailyList());
			
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.SELL_CHAR, count) );
			
			if (newAchievement.Count > 0)
			{
				AS_AchievementState.SetAchievement(newAchievement, false);
				// Waits frame by frame until the achievement state reports it has loaded.
				while (AS_AchievementState.instance.loaded == false)
				{
					yield return null;
				}
				newAchievement.Clear();
			}
		}
	}

	IEnumerator CheckAchievemetDailyList()
	{
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
		if (daily != null)
		{
			// Polls each frame until the daily reset completes, then destroys its UI.
			while (daily.resetComplete == false)
			{
				yield return null;
			}
			AS_AchievementDailyStateClass.DestroyUI();
		}
	}
}
