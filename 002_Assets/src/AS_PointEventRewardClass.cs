/*
 * Shows a point-event reward popup with two tabs: per-threshold rewards from the gift list passed
 * to Show, and rank rewards from AS_PointEventTableClass.instance.GiftRankList. Awake caches
 * template objects under the scroll area. Show fills the header with the player's points and rank,
 * then starts ShowReward, which waits for the scale fade and opens the point tab. Each tab clones
 * templates into its own row list only while that list is empty; later tab switches just hide,
 * show and reposition the rows. Character and ticket icons load in coroutines after their row
 * exists, and CloseButton hides the popup and then runs the stored callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;






/// <summary>
/// Expects child objects named ScrollableArea, Scrollbar, Info, Info2 and the four tab buttons,
/// plus a UIFadeInOut component on the same object.
/// </summary>
public class AS_PointEventRewardClass : MonoBehaviour {
	//--------------------------------
	//    UI
	//--------------------------------
	private tk2dUIScrollableArea ScrollableArea;
	private GameObject DummyButton;//dummy mesh for icon and item
	private GameObject DummyButton2;//dummy mesh for icon and item
	/// <summary>
	/// Templates under DummyResource become the content placed inside each cloned row; settings
	/// applied to them in Awake carry over to every clone.
	/// </summary>
	private GameObject DummyChar;
	private GameObject DummyText;
	private GameObject DummyItem;
	private GameObject DummyIcon;
	private GameObject DummyTicketEx;
	private GameObject DummyQuest;



	private GameObject ButtonPoint;
	private GameObject ButtonPoint2;
	private GameObject ButtonRank;
	private GameObject ButtonRank2;
	/// <summary>
	/// BuildRewardList relies on each gift adding exactly one row, so that RewardList[i] lines up
	/// with giftList[i].
	/// </summary>
	private List<GameObject> RewardList = new List<GameObject>();
	/// <summary>
	/// Each GiftRankList entry adds one row through CreateButton2, so RewardRankList[i] lines up
	/// with GiftRankList[i].
	/// </summary>
	private List<GameObject> RewardRankList = new List<GameObject>();
	private List<AS_PointEventGift> giftList;
	private Action Callback;

	//--------------------------------
	//    mutex
	//--------------------------------
	private bool WaitFade;



	#region Initializing
	/// <summary>
	/// Every lookup is by child name, so a renamed or missing child makes the chained GetComponent
	/// or gameObject access throw here.
	/// </summary>
	void Awake () { 
		ScrollableArea = gameObject.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();


		DummyButton = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
		DummyButton2 = ScrollableArea.contentContainer.transform.Find("Dummy2").gameObject;
		var dummyResource = ScrollableArea.contentContainer.transform.Find("DummyResource").gameObject;
		DummyChar = dummyResource.transform.Find("Char").gameObject;
		DummyItem = dummyResource.transform.Find("Item").gameObject;
		DummyText = dummyResource.transform.Find("Text").gameObject;
		DummyIcon = dummyResource.transform.Find("Icon").gameObject;
		DummyTicketEx = dummyResource.transform.Find("TicketEx").gameObject;
		DummyQuest = dummyResource.transform.Find("Quest").gameObject;

		ButtonPoint = gameObject.transform.Find("PointButton").gameObject;
		ButtonPoint2 = gameObject.transform.Find("PointButton2").gameObject;
		ButtonRank = gameObject.transform.Find("RankButton").gameObject;
		ButtonRank2 = gameObject.transform.Find("RankButton2").gameObject;

		// When the table has no rank gifts, the rank header and both rank tab buttons stay hidden.
		transform.Find("Info2").gameObject.SetActive(AS_PointEventTableClass.instance.GiftRankList.Count>0);
		ButtonRank.SetActive(AS_PointEventTableClass.instance.GiftRankList.Count>0);
		ButtonRank2.SetActive(AS_PointEventTableClass.instance.GiftRankList.Count>0);


		TextMesh charName = DummyChar.transform.Find("Name").GetComponent<TextMesh>();
		// Set on the templates before any cloning, so every row built later uses 9 for Korean and
		// 11 otherwise.
		float charSize = AS_ProjectSetting.Instance.localization == AS_Localization.Korean ? 9.0f : 11.0f;
		DummyQuest.transform.Find("Name").GetComponent<TextMesh>().characterSize = charSize;
		DummyTicketEx.transform.Find("Name").GetComponent<TextMesh>().characterSize = charSize;
		DummyIcon.transform.Find("Name").GetComponent<TextMesh>().characterSize = charSize;
		DummyItem.transform.Find("Name").GetComponent<TextMesh>().characterSize = charSize;
		charName.characterSize = charSize;
	}
	#endregion



	//--------------------------------
	//    click methods
	//--------------------------------
	#region Click
	public void Show(List<AS_PointEventGift> giftlist, Action callback){
		// Only the list reference is stored; BuildRewardList reads from it by index when the point
		// tab is built.
		this.giftList = giftlist;
		Callback = callback;
		gameObject.SetActive(true);
		// The scroll area and scrollbar stay hidden during the fade; building a tab turns the
		// scroll area back on.
		ScrollableArea.gameObject.SetActive(false);
		gameObject.transform.Find("Scrollbar").gameObject.SetActive(false);
        transform.Find("Info/Total").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventPoint.ToString();
        // Shows "-" unless both rank and points are above zero.
        transform.Find("Info2/Rank").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventRank>0 && AS_GlobalData.Instance.PointEventPoint>0 ? AS_GlobalData.Instance.PointEventRank.ToString():"-" ;

        var pos = transform.Find("Info2/TextRank1").localPosition;
        // Moves the label left by 25 for each digit beyond the first: rank 7 gives x = 150, and
        // rank 123 gives 150 - 50 = 100.
        pos.x = 150.0f-25.0f*(AS_GlobalData.Instance.PointEventRank.ToString().Length-1 );
        transform.Find("Info2/TextRank1").localPosition = pos;
        // Only ranks 1 and 2 with points above zero get a crown sprite ("ranking_crown1" or
        // "ranking_crown2"); any other case hides it.
        if(AS_GlobalData.Instance.PointEventPoint > 0 && AS_GlobalData.Instance.PointEventRank >= 1 && AS_GlobalData.Instance.PointEventRank < 3){
            transform.Find("Info2/TextRank1/Crown").GetComponent<tk2dSprite>().SetSprite("ranking_crown"+AS_GlobalData.Instance.PointEventRank);
        }else{
            transform.Find("Info2/TextRank1/Crown").gameObject.SetActive(false);
        }
		StartCoroutine(ShowReward());
	}




	/// <summary>
	/// Unity stops this object's coroutines when it is disabled, so a fade cut short would
	/// otherwise leave WaitFade stuck true and block every later ShowReward.
	/// </summary>
	private void OnDisable(){
		WaitFade = false;
	}

	private void OnDestroy(){ 
	}
	#endregion



	//--------------------------------
	//    Fade effect
	//--------------------------------
	#region Fade
	private IEnumerator ShowReward(){
		// Stops a second fade from starting while one is already running.
		if(WaitFade)
			yield break;
		WaitFade = true;
		gameObject.SetActive(true);
		ScrollableArea.gameObject.SetActive(false);
		this.gameObject.transform.Find("Scrollbar").gameObject.SetActive(false);
		var fade = this.gameObject.GetComponent<UIFadeInOut>();
		fade.ScaleEffect(0.2f,false);
		// Polls once per frame until the scale effect reports it has finished.
		do{
			yield return null;
		}while(fade.IsScaleEnd() == false);
		WaitFade = false;
		// The point tab is the default view after the fade.
		RewardButton();
	}
	/// <summary>
	/// The popup is hidden before the callback runs; a null callback is skipped.
	/// </summary>
	public void CloseButton(){
		this.gameObject.SetActive(false);
		if(Callback !=null){
			Callback();
		}
	}
	/// <summary>
	/// Each tab is a pair of buttons: while the point tab is open, ButtonPoint and ButtonRank2
	/// show, and the rank pair stays hidden whenever there are no rank gifts.
	/// </summary>
	public void RewardButton(){
		ButtonPoint.SetActive(true);
		ButtonPoint2.SetActive(false);
		ButtonRank.SetActive(false);
		ButtonRank2.SetActive(AS_PointEventTableClass.instance.GiftRankList.Count>0 && true);
		BuildRewardList();
	}
	public void RewardRankButton(){
		ButtonPoint.SetActive(false);
		ButtonPoint2.SetActive(true);
		ButtonRank.SetActive(AS_PointEventTableClass.instance.GiftRankList.Count>0 && true);
		ButtonRank2.SetActive(false);
		BuildRewardRankList();
	}
	/// <summary>
	/// Hides the point rows, builds the rank rows on the first call only, then lays them out from
	/// the top.
	/// </summary>
	private void BuildRewardRankList(){
		ScrollableArea.gameObject.SetActive(true);
		for (int i = 0; i < RewardList.Count; ++i) {
			RewardList[i].SetActive(false);
		}

		if (RewardRankList.Count == 0) {
            // A single list is reused for each gift and cleared at the start of every iteration.
            List<string> array = new List<string>();
			for (int i = 0; i < AS_PointEventTableClass.instance.GiftRankList.Count; ++i) {
				var gift = AS_PointEventTableClass.instance.GiftRankList[i];
				var itemInfo = gift.Gift;

                array.Clear();
				// Adds one text for each nonzero reward field, in a fixed order: character, gacha
				// ticket, magic stone, stamina, continue, energy, quest, item, friend points,
				// money, extra ticket.
				if (itemInfo.charID > 0){
                    array.Add(ST.s(600000 +itemInfo.charID)+" x"+itemInfo.charCount);
				}
				if (itemInfo.gachaTicket > 0) {
                    array.Add(string.Format(ST.sys(1014),itemInfo.gachaTicket));

				}
				if (itemInfo.magicStone > 0) {
                    array.Add(string.Format(ST.sys(1011),itemInfo.magicStone));
				}
				if (itemInfo.staminaTicket > 0) {
                    array.Add(string.Format(ST.sys(1012),itemInfo.staminaTicket));
				}
				if (itemInfo.continueTicket > 0) {
                    array.Add(string.Format(ST.sys(1013),itemInfo.continueTicket));
				}
                if (itemInfo.energyTicket > 0) {
                    array.Add(string.Format(ST.sys(1033),itemInfo.energyTicket));
                }
                if (itemInfo.questTicket > 0) {
                    array.Add(string.Format(ST.sys(1030),itemInfo.questTicket));
                }
				if (itemInfo.itemID > 0) {
					var itemDefine = AS_ItemDataDefine.GetInstance().Find(itemInfo.itemID);
                    array.Add((itemDefine == null ? "item no exist" : ST.s(100000+itemDefine.ID))+" x"+itemInfo.itemCount);
				}
				if(itemInfo.friendPoint > 0){
                    array.Add(string.Format(ST.sys(1204),itemInfo.friendPoint));
				}
				if(itemInfo.money > 0){
                    array.Add(itemInfo.money+" G");
				}
                if(itemInfo.exTicketID > 0){
                    array.Add(ST.s((1900000+itemInfo.exTicketID))+" x"+itemInfo.exTicketCount);
                }

				// Picks the row icon: 1 for the first gift, 2 for a single-rank gift, 3 for a
				// range. CreateButton2 turns this into a sprite name.
				int createTextString = 3;
				if (i == 0) {
					createTextString = 1;
				} else if (gift.RangeBegin == gift.RangeEnd) {
					createTextString = 2;
				}
				var btn2 = CreateButton2(DummyText, createTextString);
				// One entry goes on Name1. Two or four entries split across Name2 and Name3. With
				// any other count, the template text is left unchanged.
				if (array.Count == 1) {
					btn2.transform.Find("Name1").GetComponent<TextMesh>().text = array[0];
				}
				else if (array.Count == 2) {
					btn2.transform.Find("Name2").GetComponent<TextMesh>().text = array[0];
					btn2.transform.Find("Name3").GetComponent<TextMesh>().text = array[1];
				}
				else if (array.Count == 4) {
					btn2.transform.Find("Name2").GetComponent<TextMesh>().text = array[0]+" , "+array[1];
					btn2.transform.Find("Name3").GetComponent<TextMesh>().text = array[2]+" , "+array[3];
				}
				else if (array.Count == 3) {
			        // With three entries, an entry longer than 14 characters gets its own line:
			        // for ["a 20-character name", "A", "B"], Name2 is the long name and Name3 is
			        // "A , B".
			        if( array[0].Length > 14){
						btn2.transform.Find("Name2").GetComponent<TextMesh>().text = array[0];
						btn2.transform.Find("Name3").GetComponent<TextMesh>().text = array[1]+" , "+array[2];
			        }else if( array[1].Length > 14){
						btn2.transform.Find("Name2").GetComponent<TextMesh>().text = array[1];
						btn2.transform.Find("Name3").GetComponent<TextMesh>().text = array[0]+" , "+array[2];
			        }else{
						btn2.transform.Find("Name2").GetComponent<TextMesh>().text = array[0]+" , "+array[1];
						btn2.transform.Find("Name3").GetComponent<TextMesh>().text = array[2];
			        }
				}

                string format;
                // Whichever format is chosen receives RangeBegin as {0} and RangeEnd as {1}.
                if(gift.ConditionString>0){
                    format = ST.s(gift.ConditionString);
                }else{
                    format = ST.sys(807);
                }
				// RewardRankList[i] is the row CreateButton2 just added, which holds only because
				// the list was empty when the loop started.
				RewardRankList[i].transform.Find("Condition").GetComponent<tk2dTextMesh>().text = string.Format(format,gift.RangeBegin,gift.RangeEnd);
                // A single-rank gift gets a warning text and its own background. The first row's
                // background, set just below, overrides this.
                if( gift.RangeBegin == gift.RangeEnd){
                    var textWarn = RewardRankList[i].transform.Find("TextWarning").GetComponent<TextMesh>();
                    textWarn.text = ST.sys(822);
                    textWarn.gameObject.SetActive(true);
                    RewardRankList[i].transform.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f10_bg");
                }
                if(i == 0){
                    RewardRankList[i].transform.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f8_bg");
                }
			}
		}

		// Rows are spaced 0.21 apart. For 5 rows, y runs 0, -0.21 … -0.84 and ContentLength is 5 ×
		// 0.21 + 0.05 = 1.1.
		for (int i = 0;  i < RewardRankList.Count; i++) {
			RewardRankList[i].SetActive(true);
			var pos = this.DummyButton2.transform.localPosition;
			pos.y = i * -0.21f;
			RewardRankList[i].transform.localPosition = pos;
		}
		ScrollableArea.ContentLength = Mathf.Abs(RewardRankList.Count * -0.21f) + 0.05f;
		var posContent = ScrollableArea.contentContainer.transform.localPosition;
		// Scrolls the content back to the top each time the tab opens.
		posContent.y = 0.0f;
		ScrollableArea.contentContainer.transform.localPosition = posContent;
	}
	/// <summary>
	/// Mirrors BuildRewardRankList for the threshold rewards, but refreshes the reached stamps on
	/// every call.
	/// </summary>
	private void BuildRewardList(){
		var localize = AS_ProjectSetting.Instance.localization;
		if (localize == AS_Localization.Korean) {
			DummyChar.transform.Find("Name").GetComponent<TextMesh>().characterSize = 9.0f;
		}

		ScrollableArea.gameObject.SetActive(true);
		for (int i = 0; i < RewardRankList.Count; ++i) {
			RewardRankList[i].SetActive(false);
		}
		if (RewardList.Count == 0) {
			// The gift type selects a builder, and each builder adds exactly one row through
			// CreateButton.
			for (int num = 0; num < giftList.Count; ++num) {
				AS_LoginGiftInfo gift = giftList[num].Gift;
				switch (gift.type) {
				// An unset type still adds a placeholder row, so the row indexes stay aligned with
				// the gifts.
				case AS_LoginGiftType.None: AS_Log.Error("error load event reward (index): " + num); ErrorIcon(); break;
				case AS_LoginGiftType.Money: Point("Coin_big", gift.number, " G"); break;
				case AS_LoginGiftType.FriendPoint: Point("friendpoint_big", gift.number, " Pt"); break;
				case AS_LoginGiftType.Magicstone: Icon("magicstone_big", 1017, gift.number); break;
				case AS_LoginGiftType.Char: Char(gift.number, gift.count); break;
				case AS_LoginGiftType.Item: Item(gift.number, gift.count); break;
				case AS_LoginGiftType.GachaTicket: Icon("ticket_big", 1020, gift.number); break;
				case AS_LoginGiftType.StaminaFruit: Icon("staminafruit_big", 1018, gift.number); break;
				case AS_LoginGiftType.ContinueItem: Icon("continueitem_big", 1019, gift.number); break;
				case AS_LoginGiftType.ExTicket: Ticket(gift.number, gift.count); break;
				case AS_LoginGiftType.QuestTicket: Quest(1031, gift.number); break;
				}
				// A gift with ConditionString 0 borrows the first gift's format; if lookup yields
				// null, a built-in format is used.
				string conditionText = ST.s((giftList[num].ConditionString > 0 ) ? giftList[num].ConditionString : giftList[0].ConditionString);
				if (conditionText == null) { conditionText = "Event {0} AP"; }
				RewardList[num].transform.Find("Condition").GetComponent<TextMesh>().text = string.Format(conditionText, giftList[num].Condition.ToString());
                // Odd-numbered rows get a different background, which makes the rows alternate.
                if(num%2 != 0){
                    RewardList[num].transform.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f10_bg");
                }
			}
		}
		for (int i = 0;  i < RewardList.Count; i++) {
			RewardList[i].SetActive(true);
			// Rebuilt on every open, so the stamps match the current points: with 500 points, a
			// gift at 300 shows Stamp and a gift at 800 shows StampBG.
			RewardList[i].transform.Find("Stamp").gameObject.SetActive(AS_GlobalData.Instance.PointEventPoint >= giftList[i].Condition);
			RewardList[i].transform.Find("StampBG").gameObject.SetActive(AS_GlobalData.Instance.PointEventPoint < giftList[i].Condition);
			var pos = this.DummyButton.transform.localPosition;
			// Rows are spaced 0.17 apart, so 10 rows give a ContentLength of 1.7 + 0.05 = 1.75.
			pos.y = i * -0.17f;
			RewardList[i].transform.localPosition = pos;
		}
		this.ScrollableArea.ContentLength = Mathf.Abs(RewardList.Count * -0.17f) + 0.05f;
		var posContent = this.ScrollableArea.contentContainer.transform.localPosition;
		posContent.y = 0.0f;
		this.ScrollableArea.contentContainer.transform.localPosition = posContent;
	}


	#endregion


	//--------------------------------
	//    Helpers
	//--------------------------------
	#region Helper
	private GameObject CreateButton(GameObject gObject){
		// Clones the row template beside the original, then clones the content template inside it.
		// The caller gets the content to fill, while RewardList keeps the row.
		var obj = UnityEngine.Object.Instantiate(DummyButton) as GameObject;
		obj.transform.parent = DummyButton.transform.parent;
		obj.transform.localScale = DummyButton.transform.localScale;
		obj.SetActive(true);

		var content = (UnityEngine.Object.Instantiate(gObject) as GameObject);
		// Replaces the name Instantiate gives the clone with the template's name.
		content.name = gObject.name;
		content.transform.parent = obj.transform;
		content.SetActive(true);

		this.RewardList.Add(obj);

		return content;
	}
	private GameObject CreateButton2(GameObject gObject,int icon = 0){
		var obj = UnityEngine.Object.Instantiate(DummyButton2) as GameObject;
		obj.transform.parent = DummyButton2.transform.parent;
		obj.transform.localScale = DummyButton2.transform.localScale;
		obj.SetActive(true);
		// The icon number is appended to a fixed prefix, so 1 gives "Icon_present_01".
		obj.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite("Icon_present_0"+icon);

		var content = (UnityEngine.Object.Instantiate(gObject) as GameObject);
		content.name = gObject.name;
		content.transform.parent = obj.transform;
		content.SetActive(true);

		this.RewardRankList.Add(obj);

		return content;
	}

	/// <summary>
	/// Placeholder row for a gift with no type, so the list keeps one row per gift.
	/// </summary>
	private void ErrorIcon(){
		var obj = CreateButton(DummyIcon);
		obj.GetComponent<tk2dSprite>().SetSprite("Coin_big");
		obj.transform.Find("Name").GetComponent<TextMesh>().text = "XX Error Input XX";
		obj.transform.Find("Count").GetComponent<tk2dTextMesh>().text = string.Empty;
	}
	private void Icon(string iconName,int nameId,int count){
		var obj = CreateButton(DummyIcon);
		obj.GetComponent<tk2dSprite>().SetSprite(iconName);
		// A nameId of zero or less leaves the name blank.
		obj.transform.Find("Name").GetComponent<TextMesh>().text = (nameId > 0) ? ST.sys(nameId) : string.Empty;
		obj.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x"+count;
	}
	/// <summary>
	/// Sets only the icon and amount; the Name child keeps the template's text.
	/// </summary>
	private void Point(string iconName,int count,string unit){
		var obj = CreateButton(DummyIcon);
		obj.GetComponent<tk2dSprite>().SetSprite(iconName);
		obj.transform.Find("Count").GetComponent<tk2dTextMesh>().text = count+unit;
	}
	private void Item(int itemID,int count)
	{
		var obj = CreateButton(DummyItem);
		// An unknown item id gets no icon and the text "item no exist".
		var itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
		if(itemDefine != null){
			obj.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemDefine.icon,0);
		}
		obj.transform.Find("Name").GetComponent<TextMesh>().text = (itemDefine == null ? "item no exist" : ST.s(100000+itemDefine.ID));
		obj.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x"+count;
	}

	private void Quest(int nameId,int count){
		var obj = CreateButton(DummyQuest);
		obj.transform.Find("Name").GetComponent<TextMesh>().text = (nameId > 0) ? ST.sys(nameId) : string.Empty;
		obj.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x"+count;
	}

	private void Char(int charID,int count){
		var obj = CreateButton(DummyChar);
		var charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);

		// The name text comes from id 600000 + charID and is passed through LimitMultiLine with 12
		// for Korean and 11 otherwise.
		obj.transform.Find("Name").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.s(600000+charID),(AS_ProjectSetting.Instance.localization == AS_Localization.Korean ? 12 : 11));
		obj.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x"+count;
		obj.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charDefine.element1,charDefine.spCard));


		// The row shows right away, and its icon texture appears once the load finishes.
		StartCoroutine(LoadIcon(obj, charID));
	}
	private IEnumerator LoadIcon(GameObject go , int charID){
		var obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
		// Checks Loaded each frame until the asset manager reports the icon ready.
		while (obj.Loaded == false) {
			yield return null;
		}

		var MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.material.mainTexture = obj.texture;
		// The renderer stays off if no texture came back.
		MeshIcon.GetComponent<Renderer>().enabled = MeshIcon.material.mainTexture != null;

	}

    private void Ticket(int id,int count){
        var obj = CreateButton(DummyTicketEx);
        obj.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(1900000 + id);
        obj.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x" + count;

        var mesh =obj.transform.Find("Icon").GetComponent<MeshRenderer>();
        StartCoroutine(LoadTicket(mesh,id));

    }
    /// <summary>
    /// The renderer is hidden until a texture is assigned, so the icon never shows an empty
    /// material.
    /// </summary>
    private IEnumerator LoadTicket(MeshRenderer mesh,int id){
        mesh.gameObject.SetActive(true);
        mesh.GetComponent<Renderer>().enabled = false;
        mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

        // Reads a per-id bundle file from the persistent data folder: id 5 gives
        // ".../Other/Ticket5.unity3d".
        var url = "file://"+Application.persistentDataPath+"/Other/Ticket"+id+".unity3d";
        // Waits until Unity's cache system is ready before starting the request.
        while (!Caching.ready)
            yield return null;
         WWW wwwTicket = new WWW(url);
		    
        yield return wwwTicket;
        
        // On any load error the texture is cleared, which keeps the renderer disabled at the end.
        if(string.IsNullOrEmpty(wwwTicket.error) == false){
			AS_Log.Log("Error or time out : "+wwwTicket.error);
			mesh.material.mainTexture = null;
		} else {
			if(wwwTicket.assetBundle != null){
				if(wwwTicket.assetBundle.mainAsset != null){
					mesh.material.mainTexture = (wwwTicket.assetBundle.mainAsset as Texture);
				}
				// Unload(false) frees the bundle but keeps the texture already assigned to the
				// material.
				wwwTicket.assetBundle.Unload(false);
			}
		}
		wwwTicket.Dispose();
		wwwTicket = null;
		// The renderer is shown only when a texture was actually loaded.
		mesh.GetComponent<Renderer>().enabled = mesh.material.mainTexture != null;

    }
	#endregion
}
