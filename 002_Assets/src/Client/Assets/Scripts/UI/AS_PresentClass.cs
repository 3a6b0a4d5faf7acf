/*
 * Runs the present (gift) screen. It loads a localized sprite collection for its labels, fetches
 * the gift list from the server into AS_GlobalData.Instance.giftList, and builds a scrolling
 * column of rows cloned from a template. It can also claim a filtered batch of gifts one request
 * at a time, then remove the claimed rows and show a result dialog. The list of rows on screen
 * (PresentList) and the claim queue with its progress index (ReceiveList, ReceiveCount) are shared
 * across coroutines and retry callbacks. CreateUI must run first, then Show, and Hide finishes
 * through Update once the fade-out ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_PresentClass : MonoBehaviour
{
	// Public data
	public GameObject PresentLayer;					// Present Layer
	// Private data
	private UIFadeInOut PresentFadeInOut;			// Fade in - Fade out effect

	public GameObject TitleLayer;					// Title Layer
	private GameObject CountBox;					// Present count box
	private tk2dTextMesh TextMeshCount;				// Present count label

	private GameObject PresentListLayer;			// Present list
	private tk2dUIScrollableArea ScrollAreaClass;	// Scrollable area
	private GameObject DummyPresent;				// Dummy Present

	/// <summary>
	/// Rows currently on screen, kept in giftList order with expired gifts left out. Each row's
	/// height is derived from its index in this list, so any removal must be followed by a restack.
	/// </summary>
	private List<GameObject> PresentList = new List<GameObject>();				// Present list
	/// <summary>
	/// Copies of the gifts chosen by ReceiveAllPresent. ReceiveCount indexes the next one to send,
	/// so a retry resumes after the gifts already claimed.
	/// </summary>
	private List<AS_Gift> ReceiveList = new List<AS_Gift>();
	private AS_FriendData SelectData;	// Select Data

	private int ReceiveCount;							// Count of Receiving
	/// <summary>
	/// Set only by the CheckBox methods. It is read by RefSelect and ReceiveAllPresent, not by
	/// BuildList, so the visible list is never filtered.
	/// </summary>
	private int filter = 0;								// 0:all 1:item 2:char 3:other

	// Sprite Collection
	private tk2dSpriteCollectionData itemSpriteCollection = null;

	/// <summary>
	/// Set by Hide, cleared by Show, and polled each frame by Update to finish hiding once the
	/// slide-out ends.
	/// </summary>
	private bool WaitFadeOut = false;				// Wait for fade out complete

	private tk2dSpriteCollectionData CollectionData;

	// Singleton Game Object
	public static AS_PresentClass Instance;

	//--------------------------------------------------------------------------
	//	Initialize
	//--------------------------------------------------------------------------
	void Awake()
	{
		// Set static
		Instance = this;

		// Get Objects
		TitleLayer = PresentLayer.transform.Find("Title").gameObject;
		// Every Find path here must match the prefab hierarchy. A missing child makes Find return
		// null, and the chained access then throws NullReferenceException.
		PresentFadeInOut = PresentLayer.GetComponent<UIFadeInOut>();

		CountBox = PresentLayer.transform.Find("CountBox").gameObject;
		TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();

		PresentListLayer = PresentLayer.transform.Find("ScrollableArea").gameObject;
		ScrollAreaClass = PresentListLayer.GetComponent<tk2dUIScrollableArea>();
		// Hidden template row inside the scroll content container. BuildList clones it and parents
		// each clone beside it.
		DummyPresent = ScrollAreaClass.contentContainer.transform.Find("DummyPresent").gameObject;

		Transform buttonBG = PresentLayer.transform.Find("FilterMenu/BG");

		// Each filter label has a shadow child, and both get the same localized string so they
		// stay in step.
		TextMesh textmesh = buttonBG.Find("Text1").GetComponent<TextMesh>();
		String text = ST.sys(973);
		buttonBG.Find("Text1/TextShd").GetComponent<TextMesh>().text = text;
		textmesh.text = text;

		textmesh = buttonBG.Find("Text2").GetComponent<TextMesh>();
		text = ST.sys(974);
		buttonBG.Find("Text2/TextShd").GetComponent<TextMesh>().text = text;
		textmesh.text = text;

		textmesh = buttonBG.Find("Text3").GetComponent<TextMesh>();
		text = ST.sys(975);
		buttonBG.Find("Text3/TextShd").GetComponent<TextMesh>().text = text;
		textmesh.text = text;

		textmesh = buttonBG.Find("Text4").GetComponent<TextMesh>();
		text = ST.sys(976);
		buttonBG.Find("Text4/TextShd").GetComponent<TextMesh>().text = text;
		textmesh.text = text;
	}

	//--------------------------------------------------------------------------
	// Use this for initialization
	//--------------------------------------------------------------------------
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	//--------------------------------------------------------------------------
	//	Load collection data from AssetBundle
	//--------------------------------------------------------------------------
	IEnumerator LoadCollectionData()
	{
		// The load is asynchronous, so it is polled once per frame. The loader is reset only after
		// its Data has been taken.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(PresentLayer, AS_Define.GetLocalizationPath() + "/UI/PresentTextSpriteCollection", false);
		while (!loader.Loaded)
		{
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset();

		// If the bundle gives no data, the title and button sprites keep whatever the prefab had.
		if (CollectionData != null)
		{
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "present_title");
			
			AS_EditorSetSprite.SetSprite(PresentLayer, "CountBox/Text",
						                CollectionData, "Box_Space");

			AS_EditorSetSprite.SetSprite(PresentLayer, "FilterMenu/GetAllButton/ButtonGraphic/Text",
						                CollectionData, "bu_receive");

			AS_EditorSetSprite.SetSprite(PresentListLayer, "GetAllButton/ButtonGraphic/Text1",
						                CollectionData, "bu_filter");

			AS_EditorSetSprite.SetSprite(PresentListLayer, "GetAllButton/ButtonGraphic/Text2",
						                CollectionData, "bu_receive");
		}

	}

	//--------------------------------------------------------------------------
	//	Destroy, Update
	//--------------------------------------------------------------------------
	void OnDestroy()
	{
		Instance = null;
	}

	void Update()
	{
		// Acts only after Hide, and only once the move effect reports that it has ended.
		if (WaitFadeOut && PresentFadeInOut.IsMoveEnd())
		{
			WaitFadeOut = false;

			// The title is put back under PresentLayer so that deactivating the layer hides it
			// too.
			TitleLayer.transform.parent = PresentLayer.transform;
			PresentLayer.SetActive(false);

			// Back to top
			AS_MainButtonBarClass.instance.HideComplete();
		}
	}

	//--------------------------------------------------------------------------
	//	Calculate list layer size
	//--------------------------------------------------------------------------
	void calcListLayerSize()
	{
		Transform mask;
		Vector3 pos;

		int height = ScreenCmd.HightUI();

		mask = PresentLayer.transform.Find("ScrollableArea/Masks/BottomMask");
		pos = mask.localPosition;
		// Fits the list to the UI height. At height 1920, y is -1.25. At 1620, (300 * -0.3 / 300)
		// = -0.3, so y is -0.95. Each 300 units of lost height shortens the visible area by 0.3.
		pos.y = -1.25f - (1920 - height) * -0.3f / 300f;
		mask.localPosition = pos;

		// The visible length is the distance down to the bottom mask, for example 1.25 or 0.95.
		ScrollAreaClass.VisibleAreaLength = System.Math.Abs(pos.y);

		BoxCollider collider = ScrollAreaClass.GetComponent<BoxCollider>();
		pos = collider.size;
		pos.y = ScrollAreaClass.VisibleAreaLength;
		collider.size = pos;

		pos = collider.center;
		// Centring at minus half the height makes the collider extend downward from the area's
		// origin, covering exactly the visible length.
		pos.y = collider.size.y * -0.5f;
		collider.center = pos;

		pos = CountBox.transform.localPosition;
		// The count box goes below the list by the collider height scaled by 1000, the same factor
		// used for the scroll bar sprite below.
		pos.y = PresentListLayer.transform.localPosition.y - (collider.size.y * 1000);
		CountBox.transform.localPosition = pos;

		// Fix Scroll bar
		if (ScrollAreaClass.scrollBar != null)
		{
			// The bar is kept 0.05 shorter than the visible area. Its background sprite is scaled
			// by 1000 and its collider is anchored downward in the same way as the area's.
			ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength - 0.05f;

			tk2dSlicedSprite slicedSprite = ScrollAreaClass.scrollBar.transform.Find("Background")
							.GetComponent<tk2dSlicedSprite>();
			Vector2 v2 = slicedSprite.dimensions;
			v2.y = ScrollAreaClass.scrollBar.scrollBarLength * 1000;
			slicedSprite.dimensions = v2;

			collider = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			pos = collider.size;
			pos.y = ScrollAreaClass.scrollBar.scrollBarLength;
			collider.size = pos;

			pos = collider.center;
			pos.y = collider.size.y * -0.5f;
			collider.center = pos;
		}

		mask = PresentLayer.transform.Find("FilterMenu");
		pos = mask.localPosition;
		// At height 1620 the filter menu sits at -900. At 1920 it sits at -900 + (-300 * 200 /
		// 300) = -1100.
		pos.y = -900 + ((1620 - height) * 200f / 300f);
		mask.localPosition = pos;
	}

	//--------------------------------------------------------------------------
	//	Create, destroy
	//--------------------------------------------------------------------------
	public static void CreateUI()
	{
		// Does nothing if a screen already exists, so repeated calls keep a single instance.
		if (Instance == null)
		{
			GameObject Preset = Resources.Load("UIPrefabs/PresentLayer", typeof(GameObject)) as GameObject;
			GameObject obj = Instantiate(Preset) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			obj.transform.localPosition = Preset.transform.localPosition;
			// Relies on the new object's Awake having already set Instance during Instantiate. The
			// layout is sized once here, then the layer is hidden until Show.
			Instance.calcListLayerSize();
			obj.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (Instance != null)
		{
			// Instance is cleared at once rather than left to OnDestroy, so CreateUI can build a
			// new screen right away.
			Destroy(Instance.PresentLayer);
			Instance = null;
		}
	}

	public void Show()
	{
		SelectData = null;

		// Cancels any pending fade-out so Update cannot deactivate the layer that is being shown.
		WaitFadeOut = false;
		PresentLayer.SetActive(true);
		AS_BackBarClass.Show(TitleLayer);

		// The count box stays hidden until the fetch reply arrives in SendGetAllPresent.
		CountBox.SetActive(false);

		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientGetAllPresent();
	}

	public void Hide()
	{
		CloseFilter();
		// Hiding finishes later in Update. The layer is still active while it slides from 0 to
		// -1100.
		WaitFadeOut = true;
		AS_BackBarClass.Hide();
		PresentFadeInOut.MoveEffect(0.0f, -1100, UIFadeInOut.DefSpeed, false);
		PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(false);
	}

	//--------------------------------------------------------------------------
	//	Close filter menu
	//--------------------------------------------------------------------------
	public void CloseFilter()
	{
		PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(false);
	}

	//--------------------------------------------------------------------------
	//	Filter menu
	//--------------------------------------------------------------------------
	public void FilterButton()
	{
		// Dots are refreshed first, so the menu opens showing the current filter.
		RefSelect();
		PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(true);
		PresentLayer.transform.Find("FilterMenu").GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
	}

	public void RefSelect()
	{
		// Exactly one dot is lit for filter values 0 to 3. Any other value lights none.
		PresentLayer.transform.Find("FilterMenu/AllButton/ButtonGraphic/Dot").gameObject.SetActive((filter == 0));
		PresentLayer.transform.Find("FilterMenu/ItemButton/ButtonGraphic/Dot").gameObject.SetActive((filter == 1));
		PresentLayer.transform.Find("FilterMenu/CharButton/ButtonGraphic/Dot").gameObject.SetActive((filter == 2));
		PresentLayer.transform.Find("FilterMenu/OtherButton/ButtonGraphic/Dot").gameObject.SetActive((filter == 3));
	}

	public void CheckBoxAll()
	{
		filter = 0;
		RefSelect();
	}

	public void CheckBoxItem()
	{
		filter = 1;
		RefSelect();
	}
	
	public void CheckBoxChar()
	{
		filter = 2;
		RefSelect();
	}

	public void CheckBoxOther()
	{
		filter = 3;
		RefSelect();
	}

	//--------------------------------------------------------------------------
	//	Build Present List
	//--------------------------------------------------------------------------
	public void BuildList()
	{
		Vector3 pos;
		GameObject PresentObject;

		// Server-side time, taken as local time minus serverTSOffset seconds.
		DateTime now = DateTime.Now - TimeSpan.FromSeconds((double)AS_GlobalData.Instance.serverTSOffset);

		for (int i = 0; i < PresentList.Count; i++)
		{
			Destroy(PresentList[i]);
		}
		PresentList.Clear();

		for (int i = 0; i < AS_GlobalData.Instance.giftList.Count; i++)
		{
			// endTime counts seconds from 1970-01-01. A value of 0 or less means the gift never
			// expires, and expired gifts get no row.
			if (AS_GlobalData.Instance.giftList[i].endTime > 0)
			{
				DateTime expired = new DateTime(1970, 1, 1, 0, 0, 0);
				expired = expired.AddSeconds((double)AS_GlobalData.Instance.giftList[i].endTime);
				if (now > expired)
				{
					continue;
				}
			}
			PresentObject = GameObject.Instantiate(DummyPresent) as GameObject;
			PresentList.Add(PresentObject);
			PresentObject.SetActive(true);
			
			PresentObject.GetComponent<AS_PresentButtonClass>().SetInfo(AS_GlobalData.Instance.giftList[i], itemSpriteCollection, gameObject);

			// The name uses the giftList index, so names skip the numbers of expired gifts.
			PresentObject.name = "Present_" + i;
			PresentObject.transform.parent = DummyPresent.transform.parent;
			PresentObject.transform.localScale = DummyPresent.transform.localScale;
			pos = DummyPresent.transform.localPosition;
			pos.y = -0.12f - (0.2f * (AS_GlobalData.Instance.giftList.Count - i - 1));
			PresentObject.transform.localPosition = pos;
		}

		for (int i = AS_GlobalData.Instance.giftList.Count; i < PresentList.Count; i++)
		{
			PresentList[i].SetActive(false);
		}

		for (int i = 0; i < PresentList.Count; i++)
		{
			pos = DummyPresent.transform.localPosition;
			// Final positions come from the PresentList index. With 3 rows, i=0 goes to -0.52, i=1
			// to -0.32 and i=2 to -0.12, so the last row sits at the top.
			pos.y = -0.12f - (0.2f * (PresentList.Count - i - 1));
			PresentList[i].transform.localPosition = pos;
		}

		// With 3 rows, |-0.12 - 0.6| + 0.06 = 0.78.
		ScrollAreaClass.ContentLength = Mathf.Abs(-0.12f - (0.2f * PresentList.Count)) + 0.06f;

		// The count shown and stored in giftCount is the full giftList size, including gifts
		// skipped as expired.
		TextMeshCount.text= ""+AS_GlobalData.Instance.giftList.Count;
		AS_GlobalData.Instance.giftCount = AS_GlobalData.Instance.giftList.Count;
	}

	//--------------------------------------------------------------------------
	//	Receive present
	//--------------------------------------------------------------------------
	public void ReceivePresent(GameObject go)
	{
		// Only takes the row out of PresentList; it does not destroy it. The remaining rows are
		// then restacked and the count label is set from the row count.
		PresentList.Remove(go);

		Vector3 pos;
		for (int i = 0; i < PresentList.Count; i++)
		{
			pos = DummyPresent.transform.localPosition;
			pos.y = -0.12f - (0.2f * (PresentList.Count - i - 1));
			PresentList[i].transform.localPosition = pos;
		}

		ScrollAreaClass.ContentLength = Mathf.Abs(-0.12f - (0.2f * PresentList.Count)) + 0.06f;
		TextMeshCount.text= ""+PresentList.Count;
	}

	//--------------------------------------------------------------------------
	//	Get all presents
	//--------------------------------------------------------------------------
	void ClientGetAllPresent()
	{
		StartCoroutine(SendGetAllPresent());
	}

	IEnumerator SendGetAllPresent()
	{
		AS_ClientGetGiftAfterID command = new AS_ClientGetGiftAfterID();

		// giftList is emptied before the request, so a retried or failed fetch starts from an
		// empty list.
		if (AS_GlobalData.Instance.giftList == null)
		{
			AS_GlobalData.Instance.giftList = new List<AS_Gift>();
		}
		AS_GlobalData.Instance.giftList.Clear();

		command.Execute(0);
		// Polls once per frame. On timeout, ClientGetAllPresent is handed to ReConnecting as the
		// retry and this coroutine ends.
		do
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(new Action(ClientGetAllPresent), null);
				yield break;
			}

		} while (!command.CheckReply()); 

		// The connecting message is hidden first, then shown again on a parse error before the
		// retry.
		AS_ConnectingMsgClass.hide();
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new Action(ClientGetAllPresent), null);
		}
		else
		{
			if (command.result)
			{
				BuildList();
			}
			else // get fail
			{
				AS_MessageClass.Show(command.promptMsg);
				AS_Log.Error("Fail SendGetAllPresent");
			}

			// Runs on success and on a failed result alike, so the panel always slides in from
			// 1100 to 0.
			CountBox.SetActive(true);
			PresentFadeInOut.MoveEffect(1100f, 0.0f, UIFadeInOut.DefSpeed, true);
			// The get-all button appears only when there is more than one gift.
			PresentLayer.transform.Find("ScrollableArea/GetAllButton").gameObject.SetActive((AS_GlobalData.Instance.giftList.Count > 1));
		}
	}

	//--------------------------------------------------------------------------
	//	Receive All Present
	//--------------------------------------------------------------------------
	public void ReceiveAllPresent()
	{
		int newCharCount = 0;
		int newItemCount = 0;
		int itemCount;
		bool overList = false;

		ReceiveCount = 0;
		ReceiveList.Clear();

		newItemCount = 0;
		// Starting total of owned items for the capacity check below.
		itemCount = AS_GlobalData.Instance.GetTotalItemCount();
		for (int i = 0; i < AS_GlobalData.Instance.giftList.Count; i++)
		{
			int cnt = 0;

			// Filter 1 takes gifts with an item, no character and none of the other rewards.
			// Filter 2 takes gifts with a character, no item and no other reward. Filter 3 takes
			// gifts with neither item nor character. Filter 0 takes every gift.
			if (filter != 0)
			{
				// Check type
				if (AS_GlobalData.Instance.giftList[i].itemID > 0)
				{
					if (filter == 2 || filter == 3)
					{
						continue;
					}
				}
				else
					if (filter == 1)
					{
						continue;
					}

				if (AS_GlobalData.Instance.giftList[i].charID > 0)
				{
					if (filter == 1 || filter == 3)
					{
						continue;
					}
				}
				else
					if (filter == 2)
					{
						continue;
					}

				cnt = AS_GlobalData.Instance.giftList[i].friendPoint > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].money > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].exTicketID > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].gachaTicket > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].magicStone > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].staminaTicket > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].continueTicket > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].energyTicket > 0 ? cnt + 1 : cnt;
				cnt = AS_GlobalData.Instance.giftList[i].questTicket > 0 ? cnt + 1 : cnt;

				if ((filter == 1 || filter == 2) && cnt > 0)
				{
					continue;
				}
			}

			if (filter == 0 || filter == 2)
			{
				if (AS_GlobalData.Instance.giftList[i].charID > 0)
				{
					// Example: a limit of 100, 98 owned characters, 1 already accepted and a gift
					// of 2 gives 101 > 100, so the gift is skipped. The loop goes on, so smaller
					// later gifts may still fit.
					if ((newCharCount + AS_GlobalData.Instance.giftList[i].charCount + 
						AS_GlobalData.Instance.charData.Count) > AS_GlobalData.Instance.playerData.characterListLimit)
					{
						overList = true;
						continue;
					}
				}
			}

			if (filter == 0 || filter == 1)
			{
				if (AS_GlobalData.Instance.giftList[i].itemID > 0)
				{
					// Same running check for items, against itemListLimit and the starting item
					// total.
					if ((newItemCount + AS_GlobalData.Instance.giftList[i].itemCount + 
						itemCount) > AS_GlobalData.Instance.playerData.itemListLimit)
					{
						overList = true;
						continue;
					}
				}
			}

			// Counted only for accepted gifts, so the capacity checks track what this batch will
			// add.
			newCharCount += AS_GlobalData.Instance.giftList[i].charCount;
			newItemCount += AS_GlobalData.Instance.giftList[i].itemCount;

			// The queue holds its own AS_Gift objects, separate from those in giftList, which
			// claims remove from.
			ReceiveList.Add(CloneGift(AS_GlobalData.Instance.giftList[i]));
		}

		PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(false);

		if (ReceiveList.Count > 0)
		{
			AS_ConnectingMsgClass.Show();
			SendReceiveAllPresent();
		}
		else
		{
			// overList picks a different system message only under the character and item filters.
			// Other filters always show 969.
			if (filter == 2)
			{
				AS_MessageClass.ShowSys( (overList ? 970 : 969) );
			}
			else
				if (filter == 1)
				{
					AS_MessageClass.ShowSys( (overList ? 977 : 969) );
				}
				else
				{
					AS_MessageClass.ShowSys(969);
				}
		}
	}	

	private AS_Gift CloneGift(AS_Gift data)
	{
		// Copies every listed field into a new AS_Gift. Fields not named here keep their defaults.
		AS_Gift newData = new AS_Gift {
				giftUID = data.giftUID,
				subject = data.subject,
				time = data.time,
				endTime = data.endTime,
				content = data.content,
				charCount = data.charCount,
				charID = data.charID,
				itemCount = data.itemCount,
				itemID = data.itemID,
				magicStone = data.magicStone,
				money = data.money,
				friendPoint = data.friendPoint,
				continueTicket = data.continueTicket,
				staminaTicket = data.staminaTicket,
				gachaTicket = data.gachaTicket,
				energyTicket = data.energyTicket,
				questTicket = data.questTicket,
				exTicketID = data.exTicketID,
				exTicketCount = data.exTicketCount,
			};

		return newData;
	}

	//--------------------------------------------------------------------------
	//	Send receive requests
	//--------------------------------------------------------------------------
	public void SendReceiveAllPresent()
	{
		StartCoroutine(coSendReceiveAllPresent());
	}

	IEnumerator coSendReceiveAllPresent()
	{
		AS_ClientReceiveGift command = new AS_ClientReceiveGift();

		// One request per queued gift, in order, starting from ReceiveCount rather than 0.
		while (ReceiveCount < ReceiveList.Count)
		{
			AS_Client.NewSeqNo();
			int uid = ReceiveList[ReceiveCount].giftUID;
			command.Execute(uid);
			do
			{
				yield return null;
				if (command.IsTimeout())
				{
					// On timeout, ReConnecting gets both a retry that resumes at ReceiveCount and
					// ShowResult, so the claims already made can still be reported.
					AS_ConnectingMsgClass.ReConnecting(new Action(SendReceiveAllPresent), new Action(ShowResult));
					yield break;
				}
			} while (!command.CheckReply()); 
			
			if (command.ParseError())
			{
				AS_Log.Error("Parse Reply Fail");
				AS_ConnectingMsgClass.ReConnecting(new Action(SendReceiveAllPresent), new Action(ShowResult));
				yield break;
			}
			else
			{
				if (command.result)
				{
					// On success, the character gain is recorded, the gift is removed from
					// giftList by UID, and the index moves on.
					if (ReceiveList[ReceiveCount].charID > 0)
					{
						AS_GlobalData.Instance.AddCharGain(ReceiveList[ReceiveCount].charID);
					}

					AS_GlobalData.Instance.giftList.RemoveAll((data)=>{ return data.giftUID == uid; } );

					ReceiveCount++;
				}
				else
				{
					// On a refused claim, the prompt is shown, the whole list is fetched again,
					// and the loop stops. ShowResult then reports only the gifts claimed so far.
					AS_MessageClass.Show(command.promptMsg);
					ReGetAllPresent();
					break;
				}
			}
		}
		ShowResult();
	}

	//--------------------------------------------------------------------------
	//	Show Result
	//--------------------------------------------------------------------------
	public void ShowResult()
	{
		PresentLayer.transform.Find("ScrollableArea/GetAllButton").gameObject.SetActive((AS_GlobalData.Instance.giftList.Count > 1));
		AS_ConnectingMsgClass.hide();
		// Cuts the unsent tail so only claimed gifts remain. With 5 queued and 3 claimed,
		// RemoveRange(3, 2) is called.
		if (ReceiveCount < ReceiveList.Count)
		{
			ReceiveList.RemoveRange(ReceiveCount, ReceiveList.Count - ReceiveCount);
		}

		// With no claims, only the button visibility and connecting message are updated.
		if (ReceiveList.Count == 0)
		{
			return;
		}

		for (int i = 0; i < ReceiveList.Count; i++)
		{
			for (int j = 0; j < PresentList.Count; j++)
			{
				// Matches on giftUID and removes at most one row per claimed gift.
				if (ReceiveList[i].giftUID == PresentList[j].GetComponent<AS_PresentButtonClass>().GiftData.giftUID)
				{
					Destroy(PresentList[j]);
					PresentList.Remove(PresentList[j]);
					break;
				}
			}
		}

		AS_PresentDialogClass.Show(ReceiveList);

		// Adjust position
		Vector3 pos;
		for (int i = 0; i < PresentList.Count; i++)
		{
			pos = DummyPresent.transform.localPosition;
			pos.y = -0.12f - (0.2f * (PresentList.Count - i - 1));
			PresentList[i].transform.localPosition = pos;
		}

		ScrollAreaClass.ContentLength = Mathf.Abs(-0.12f - (0.2f * PresentList.Count)) + 0.06f;

		// Scrolls the content back to the top after rows were removed.
		pos = ScrollAreaClass.contentContainer.transform.localPosition;
		pos.y = 0.0f;
		ScrollAreaClass.contentContainer.transform.localPosition = pos;

		TextMeshCount.text= ""+AS_GlobalData.Instance.giftList.Count;
		AS_GlobalData.Instance.giftCount = AS_GlobalData.Instance.giftList.Count;
	}
	
	//--------------------------------------------------------------------------
	//	Resend
	//--------------------------------------------------------------------------
	public void ReGetAllPresent()
	{
		// Clears the gift data and repeats the same fetch as Show, with a new sequence number and
		// the connecting message.
		AS_GlobalData.Instance.giftList.Clear();
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientGetAllPresent();
	}

}
