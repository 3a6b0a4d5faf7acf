/*
 * Runs a gift exchange screen. It puts localized text sprites onto template rows, lists exchange
 * offers filtered by payment currency, unlock state and date window, and buys the chosen offer
 * through a server command. CreateUI instantiates the layer prefab, whose Awake sets the static
 * instance and caches the template objects, and Start then begins loading the sprite collections.
 * Show and ShowItem activate the layer and wait until CollectionData is set before picking a tab,
 * so every cloned row inherits the localized labels. A row's button calls ComfirmBuyButton, which
 * stores the offer in Select, and BuyButton, the request coroutine and the achievement update all
 * read that shared field afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_GiftExchangeClass : MonoBehaviour
{
    /// <summary>
    /// Root of the whole screen: every Find path in this class is relative to it, and DestroyUI
    /// destroys it to tear the screen down.
    /// </summary>
    public GameObject			ExchangeLayer;
    private GameObject			TitleLayer;
    private GameObject			DummyFrame;
    private GameObject			DummyResource;
    /// <summary>
    /// Offer chosen in the confirm dialog; it is written only by ComfirmBuyButton, so BuyButton and
    /// the coroutines after it need that call to have run first.
    /// </summary>
    private AS_GiftExchangeDefine	Select;

	/// <summary>
	/// Stays null until the first sprite collection finishes loading; waitCollectionData and
	/// waitCollectionData2 poll it to know when the templates have been relabeled.
	/// </summary>
	private tk2dSpriteCollectionData	CollectionData;
   
    public static AS_GiftExchangeClass	instance;

    private bool				isLoadItem = true;
	
	/// <summary>
	/// Rows built by the last BuildList call, kept so that the next call can destroy them before
	/// building the new tab's list.
	/// </summary>
	private List<GameObject>	buttonList = new List<GameObject>();

	void Awake()
	{
		// Instantiating the prefab runs this Awake, which is what makes instance usable right
		// after Instantiate inside CreateUI.
		instance = this;

		// These child paths must exist in the prefab; if one is missing, Find returns null and
		// reading gameObject throws here.
		TitleLayer = ExchangeLayer.transform.Find("Title").gameObject;
		DummyFrame = ExchangeLayer.transform.Find("ScrollableArea/Content/Dummy").gameObject;
		DummyResource = ExchangeLayer.transform.Find("ScrollableArea/Content/DummyResource").gameObject;
	}

	// Use this for initialization
	void Start ()
	{
		StartCoroutine(LoadCollectionData());
	}

	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader =
			AS_AssetsBundleCollectionDataClass.Load(ExchangeLayer,
				AS_Define.GetLocalizationPath() + "/UI/GiftExchangeTextSpriteCollection", false);
		// The loader completes asynchronously, so the coroutine yields one frame at a time until
		// Loaded turns true.
		while(!loader.Loaded)
			yield return null;

		// Data is copied out before Reset so the collection stays referenced after the loader is
		// cleared.
		CollectionData = loader.Data;
		loader.Reset();

		if(CollectionData != null)
		{
			// The sprites are set on the DummyFrame and DummyResource templates rather than on the
			// rows, so that every clone made later by AddButton and CreadResource already carries
			// the localized text.
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "title-exchange");
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Ticket/Text", CollectionData, "hold");
			AS_EditorSetSprite.SetSprite(DummyFrame, "SystemButton/ButtonGraphic/Text", CollectionData, "workshop-exchange2");
			AS_EditorSetSprite.SetSprite(DummyFrame, "BuyButton/ButtonGraphic/Text", CollectionData, "text_BuyStone");
			AS_EditorSetSprite.SetSprite(DummyFrame, "Text", CollectionData, "text_use");
			AS_EditorSetSprite.SetSprite(DummyResource, "MagicStone/Name", CollectionData, "text_magiccube");
			AS_EditorSetSprite.SetSprite(DummyResource, "Ticket/Name", CollectionData, "text_continueitem");
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Confirm/Text1", CollectionData, "hold");
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Confirm/Text2", CollectionData, "text_use");
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Special/ButtonGraphic/Text", CollectionData, "ui_text_soul");
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Normal/ButtonGraphic/Text", CollectionData, "ui_text_money");
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Stone/ButtonGraphic/Text", CollectionData, "text_magiccube");
		}

		// A second, shared collection supplies only the confirm dialog's yes and no labels; its
		// data is applied before Reset and is not kept in a field.
		loader = AS_AssetsBundleCollectionDataClass.Load(ExchangeLayer,
				AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while(!loader.Loaded)
			yield return null;

		if(loader.Data != null)
		{
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Confirm/BuyButton/ButtonGraphic/Text", loader.Data, "YES");
			AS_EditorSetSprite.SetSprite(ExchangeLayer, "Confirm/CancelButton/ButtonGraphic/Text", loader.Data, "NO");
		}

		loader.Reset();
	}

	void OnDestroy()
	{
       instance = null;
	}

	/// <summary>
	/// Builds the screen once; when instance is already set it does nothing, so repeated calls
	/// reuse the existing layer.
	/// </summary>
	public static void CreateUI()
	{
        AS_CharacterListEvolveClass.CreateUI();

        if (instance == null)
        {
            GameObject objGiftExchangeLayer = Resources.Load("UIPrefabs/GiftExchangeListLayer", typeof(GameObject)) as GameObject;
            GameObject newExchangeLayer = GameObject.Instantiate(objGiftExchangeLayer) as GameObject;

            // The layer is attached to the main UI camera's upper center anchor and given the
            // prefab's local position, so its placement is relative to that anchor.
            newExchangeLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
            newExchangeLayer.transform.localPosition = objGiftExchangeLayer.transform.localPosition;

            // instance refers to the new copy here because its Awake ran during Instantiate.
            instance.calcListSize();
            // The layer stays inactive until Show or ShowItem activates it.
            newExchangeLayer.SetActive(false);
        }
	}

    public static void DestroyUI()
    {
        if (instance != null)
        {
            // Destroying ExchangeLayer takes the screen down, and instance is cleared at once so a
            // later CreateUI builds a new one.
            GameObject.Destroy(instance.ExchangeLayer);
            instance = null;
        }
    }
	
	/// <summary>
	/// Sizes the scroll view to the screen height. posY equals -1.3 + (1920 - h) * 0.001, where h
	/// is ScreenCmd.HightUI(): h = 1920 gives a visible length of 1.3, and h = 1620 gives 1.0.
	/// </summary>
	public void calcListSize()
	{
		int halfHight = ScreenCmd.HightUI();
		float posY = -1.3f-((1920-halfHight)*-0.3f/300);
		
		tk2dUIScrollableArea mScrollableArea = ExchangeLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		mScrollableArea.VisibleAreaLength = Math.Abs(posY);	
		
		BoxCollider container = mScrollableArea.GetComponent<BoxCollider>();

		Vector3 newSize = container.size;
		newSize.y = mScrollableArea.VisibleAreaLength;
		container.size = newSize;
		
		Vector3 newCenter = container.center;
		// The center is set to minus half the height so the collider hangs downward from the
		// area's origin instead of being centered on it.
		newCenter.y = container.size.y * -0.5f;
		container.center = newCenter;
		
		if(mScrollableArea.scrollBar !=null)
		{
			// The bar is shorter than the visible area by 0.175; for a visible length of 1.3 it is
			// 1.125.
			mScrollableArea.scrollBar.scrollBarLength = mScrollableArea.VisibleAreaLength - 0.05f - 0.125f;
			tk2dSlicedSprite barBg = mScrollableArea.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 newBackgroundSize = barBg.dimensions;
			// The background sprite's dimensions use a unit 1000 times the scroll length, so a bar
			// length of 1.125 becomes a height of 1125.
			newBackgroundSize.y = mScrollableArea.scrollBar.scrollBarLength *1000;
			barBg.dimensions = newBackgroundSize;
			container = mScrollableArea.scrollBar.gameObject.GetComponent<BoxCollider>();

			newSize = container.size;
			newSize.y = mScrollableArea.scrollBar.scrollBarLength;
			container.size = newSize;
			
			newCenter = container.center;
			// The scroll bar collider is anchored the same way as the area collider: its height
			// equals the bar length and it extends downward.
			newCenter.y = container.size.y * -0.5f;
			container.center = newCenter;
		}
	}

	/// <summary>
	/// Opens the screen on the exchange point tab (type 1). ShowItem differs only in opening on the
	/// money tab.
	/// </summary>
	public void Show()
	{
		ExchangeLayer.SetActive(true);

		// BackButton is handed over as the back bar's callback, so the back action goes to the
		// alchemy screen.
		AS_BackBarClass.Show(BackButton, TitleLayer);

		// Each part slides in from an offset start position to its resting spot at the default
		// speed.
		ExchangeLayer.transform.Find("Ticket").GetComponent<UIFadeInOut>().MoveEffect(600.0f, 0.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("Special").GetComponent<UIFadeInOut>().MoveEffect(-800.0f, -340.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("Normal").GetComponent<UIFadeInOut>().MoveEffect(800.0f, 0.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("Stone").GetComponent<UIFadeInOut>().MoveEffect(800.0f, 340.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("ScrollableArea").GetComponent<UIFadeInOut>().MoveEffect(600, -450.0f, UIFadeInOut.DefSpeed, false);
		// The exchange point balance is read from global data every time the screen opens.
		ExchangeLayer.transform.Find("Ticket/Ticket").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.exchangePoint.ToString();

		// The tab cannot be chosen until the sprite collection has loaded, because BuildList
		// clones the templates and they must already be relabeled.
		StartCoroutine(waitCollectionData());
	}

	private IEnumerator waitCollectionData()
	{
		// Polls once per frame; the screen's list stays empty until Start's load coroutine sets
		// CollectionData.
		while(CollectionData  == null)
			yield return null;
    	
		SpecialClick();
	}

	public void ShowItem()
	{
		ExchangeLayer.SetActive(true);

		AS_BackBarClass.Show(BackButton, TitleLayer);

		ExchangeLayer.transform.Find("Ticket").GetComponent<UIFadeInOut>().MoveEffect(600.0f, 0.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("Special").GetComponent<UIFadeInOut>().MoveEffect(-800.0f, -340.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("Normal").GetComponent<UIFadeInOut>().MoveEffect(800.0f, 0.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("Stone").GetComponent<UIFadeInOut>().MoveEffect(800.0f, 340.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("ScrollableArea").GetComponent<UIFadeInOut>().MoveEffect(600, -450.0f, UIFadeInOut.DefSpeed, false);
		ExchangeLayer.transform.Find("Ticket/Ticket").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.exchangePoint.ToString();

		StartCoroutine(waitCollectionData2());
	}

	private IEnumerator waitCollectionData2()
	{
		while(CollectionData  == null)
			yield return null;
    	
		NormalClick();
	}

	public void Hide()
	{
		// TitleLayer is returned under ExchangeLayer so that destroying the layer in DestroyUI
		// also removes the title.
		TitleLayer.transform.parent = ExchangeLayer.transform;
		AS_BackBarClass.Hide();
		AS_MainButtonBarClass.instance.HideComplete();
	}

	public void BackButton()
	{
		// Does nothing when the main button bar does not exist.
		if(AS_MainButtonBarClass.instance != null)
			AS_MainButtonBarClass.instance.ToAlchemy();
	}

	/// <summary>
	/// Tab handlers share one pattern: the chosen tab's collider is disabled so it can't be clicked
	/// again, its graphic switches to buttonE-bg_2 while the others show buttonE-bg_1, and the list
	/// is rebuilt for type 0 (money), 1 (exchange points) or 2 (magic stone).
	/// </summary>
	private void NormalClick()
	{
		ExchangeLayer.transform.Find("Normal").GetComponent<BoxCollider>().enabled = false;
		ExchangeLayer.transform.Find("Special").GetComponent<BoxCollider>().enabled = true;
		ExchangeLayer.transform.Find("Stone").GetComponent<BoxCollider>().enabled = true;

		ExchangeLayer.transform.Find("Normal/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_2");
		ExchangeLayer.transform.Find("Special/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_1");
		ExchangeLayer.transform.Find("Stone/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_1");

		StartCoroutine(coFadeInOunt(0));
	}

	private void SpecialClick()
	{
		ExchangeLayer.transform.Find("Normal").GetComponent<BoxCollider>().enabled = true;
		ExchangeLayer.transform.Find("Special").GetComponent<BoxCollider>().enabled = false;
		ExchangeLayer.transform.Find("Stone").GetComponent<BoxCollider>().enabled = true;

		ExchangeLayer.transform.Find("Normal/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_1");
		ExchangeLayer.transform.Find("Special/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_2");
		ExchangeLayer.transform.Find("Stone/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_1");

		StartCoroutine(coFadeInOunt(1));
	}

	private void StoneClick()
	{
		ExchangeLayer.transform.Find("Normal").GetComponent<BoxCollider>().enabled = true;
		ExchangeLayer.transform.Find("Special").GetComponent<BoxCollider>().enabled = true;
		ExchangeLayer.transform.Find("Stone").GetComponent<BoxCollider>().enabled = false;

		ExchangeLayer.transform.Find("Normal/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_1");
		ExchangeLayer.transform.Find("Special/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_1");
		ExchangeLayer.transform.Find("Stone/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("buttonE-bg_2");

		StartCoroutine(coFadeInOunt(2));
	}

	/// <summary>
	/// Slides the list out, waits until the move ends, then starts the slide back and rebuilds the
	/// rows at once, so the new rows arrive with the returning motion.
	/// </summary>
	private IEnumerator coFadeInOunt(int type)
	{
		UIFadeInOut fade = ExchangeLayer.transform.Find("ScrollableArea").GetComponent<UIFadeInOut>();
		fade.MoveEffect(-455.0f, 600.0f, UIFadeInOut.DefSpeed, false);
		while(!fade.IsMoveEnd())
			yield return null;

		fade.MoveEffect(600.0f, -455.0f, UIFadeInOut.DefSpeed, false);

		BuildList(type);
	}

	private void BuildList(int type)
	{
		// Every row from the previous build is destroyed first, so switching tabs never stacks two
		// lists.
		for(int i=0;i<buttonList.Count;i++)
			GameObject.Destroy(buttonList[i]);
		buttonList.Clear();
	
		GameObject Dummy = ExchangeLayer.transform.Find("ScrollableArea/Content/Dummy").gameObject;
		tk2dUIScrollableArea mScrollableArea = ExchangeLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();

		// Local time shifted by the server offset, so the offer windows are compared against
		// server time.
		DateTime now = DateTime.Now - TimeSpan.FromSeconds((double)AS_GlobalData.Instance.serverTSOffset);
		float posY = -0.22f;
		for(int i=0; i<AS_GiftExchangeTable.instance.dataList.Count;i++)
		{
			AS_GiftExchangeDefine g = AS_GiftExchangeTable.instance.dataList[i];

			// The tab's currency filter: an offer is shown only when its price in that currency is
			// positive. An offer priced in two currencies appears under both tabs.
			if(type == 0)
			{
				if(g.money <= 0)
					continue;
			}

			if(type == 1)
			{
				if(g.exchangePoint <= 0)
					continue;
			}

			if(type == 2)
			{
				if(g.magicStone <= 0)
					continue;
			}

			// An offer tied to an achievement stays hidden until GetComplete returns a record for
			// that achievement.
			if(g.achievement != 0)
			{
				if(AS_AchievementsCheck.GetComplete(g.achievement, 1) == null)
					continue;
			}

			if(!string.IsNullOrEmpty(g.startTime))
			{
            	DateTime startTime;
				// When parsing fails, startTime keeps DateTime.MinValue, which is never later than
				// now, so the offer is shown. Format example: "5-3-2020 9:0:0" with day first.
				DateTime.TryParseExact(g.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out startTime);
				if(startTime > now)
					continue;
			}

			if(!string.IsNullOrEmpty(g.endTime))
			{
            	DateTime endTime;
				// When parsing fails, endTime keeps DateTime.MinValue, which is before now, so the
				// offer is skipped.
				DateTime.TryParseExact(g.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out endTime);
				if(endTime < now)
					continue;
			}

			GameObject button = AddButton(AS_GiftExchangeTable.instance.dataList[i]);
			button.transform.localPosition = Dummy.transform.localPosition + new Vector3(0.0f, posY, 0);

			// Timed rows show an extra date line and take more room. Two untimed rows sit at -0.22
			// and -0.40, and posY ends at -0.58.
			posY += string.IsNullOrEmpty(g.startTime) ? -0.18f : -0.22f;

			// The row receives this component's GameObject as a target together with the tab type.
			button.GetComponent<AS_GiftExchangeButtonClass>().SetInfo(AS_GiftExchangeTable.instance.dataList[i], this.gameObject, type);

			buttonList.Add(button);
		}
		
		// A margin of 0.35 is added below the last row; for the example posY of -0.58,
		// ContentLength is 0.93.
		mScrollableArea.ContentLength = Mathf.Abs(posY) + 0.35f;
	}

	private GameObject AddButton(AS_GiftExchangeDefine data)
	{
		// Clones the relabeled DummyFrame next to it and activates the copy. The caller moves it
		// into its row position afterwards.
		GameObject copy = GameObject.Instantiate(DummyFrame) as GameObject;
		copy.transform.parent = DummyFrame.transform.parent;
		copy.transform.localPosition = DummyFrame.transform.localPosition;
		copy.transform.localScale = DummyFrame.transform.localScale;
		copy.SetActive(true);

		// Later checks override earlier ones, so the displayed price takes magic stone first, then
		// money, then exchange points. With exchangePoint 10 and money 500, the price shows 500
		// while both currency icons are visible.
		int price = 0;
		if(data.exchangePoint > 0)
			price = data.exchangePoint;
		if(data.money > 0)
			price = data.money;
		if(data.magicStone > 0)
			price = data.magicStone;
		
		copy.transform.Find("Price").GetComponent<tk2dTextMesh>().text = price.ToString();
		copy.transform.Find("Icon").gameObject.SetActive(data.exchangePoint > 0);
		copy.transform.Find("Icon2").gameObject.SetActive(data.money > 0);
		copy.transform.Find("Icon3").gameObject.SetActive(data.magicStone > 0);

		// Offers with a start time switch to the BG2 background and show the raw start and end
		// strings joined by " ~ ".
		if(!string.IsNullOrEmpty(data.startTime))
		{
			copy.transform.Find("BG").gameObject.SetActive(false);
			copy.transform.Find("BG2").gameObject.SetActive(true);
			copy.transform.Find("Time").gameObject.SetActive(true);
			copy.transform.Find("Time").GetComponent<tk2dTextMesh>().text = data.startTime + " ~ " + data.endTime;
		}

		// Counts the kinds of reward with a positive value. Two or more kinds are shown as one
		// generic box with the gift's subject and content, and exactly one kind gets its dedicated
		// visual.
		int size = 0;
		if(data.gift.money > 0) size++;
		if(data.gift.friendPoint > 0) size++;
		if(data.gift.magicStone > 0) size++;
		if(data.gift.charID > 0) size++;
		if(data.gift.itemID > 0) size++;
		if(data.gift.gachaTicket > 0) size++;
		if(data.gift.staminaTicket > 0) size++;
		if(data.gift.continueTicket > 0) size++;
		if(data.gift.exTicketID > 0) size++;
		if(data.gift.energyTicket > 0) size++;
		if(data.gift.questTicket > 0) size++;
		
		// When size is 0, none of the branches below matches and the row gets no reward visual.
		if(size >= 2)
		{
			GameObject resource = CreadResource(copy.transform, "Box");
			resource.transform.Find("Name").GetComponent<TextMesh>().text = data.gift.subject + "\n" + data.gift.content;
		}
		else
		{
			// The branches are checked in a fixed order, so with a single reward kind only its
			// matching template is cloned.
			if(data.gift.money > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Point");
				resource.GetComponent<tk2dSprite>().SetSprite("Coin_big");
				resource.transform.Find("Name").GetComponent<tk2dTextMesh>().text = data.gift.money + " G";
			}
			else if(data.gift.friendPoint > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Point");
				resource.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
				resource.transform.Find("Name").GetComponent<tk2dTextMesh>().text = data.gift.friendPoint + " Pt";
			}
			else if(data.gift.magicStone > 0)
			{
				// No text is set here because the MagicStone template's name label was already
				// replaced in LoadCollectionData.
				GameObject resource = CreadResource(copy.transform, "MagicStone");
			}
			else if(data.gift.charID > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Icon");
				// A press on the status button sends CharButton to the row object, so the row's
				// own component handles it.
				resource.transform.Find("StatusButton").GetComponent<tk2dUIItem>().sendMessageTarget = copy;
				resource.transform.Find("StatusButton").GetComponent<tk2dUIItem>().SendMessageOnDownMethodName = "CharButton";
				// The character icon loads asynchronously, so the row appears first and the
				// texture arrives later.
				StartCoroutine(LoadIcon(resource, data.gift.charID, data.gift.charCount));
			}
			else if(data.gift.itemID > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Item");
				AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find(data.gift.itemID);
				// A missing item definition shows a fixed placeholder label and no icon. A found
				// item uses its ID, offset into the string table, as the name key.
				resource.transform.Find("Name").GetComponent<TextMesh>().text = item == null ? "item no exist" : ST.s(100000+item.ID) + " x " + data.gift.itemCount;
				resource.transform.Find("StatusButton").GetComponent<tk2dUIItem>().sendMessageTarget = copy;
				resource.transform.Find("StatusButton").GetComponent<tk2dUIItem>().SendMessageOnDownMethodName = "ItemButton";
				resource.SetActive(true);
				if(item != null)
					resource.transform.Find("Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(item.icon, 0);										
			}
			else if(data.gift.gachaTicket > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Ticket");
				resource.GetComponent<tk2dSprite>().SetSprite("ticket_big");
				tk2dSprite text = resource.transform.Find("Name").GetComponent<tk2dSprite>();
				text.color = new Color(0.9296875f, 0.92578125f, 0.1328125f);
				text.SetSprite("text_ticket");
			}
			else if(data.gift.staminaTicket > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Ticket");
				resource.GetComponent<tk2dSprite>().SetSprite("staminafruit_big");
				tk2dSprite text = resource.transform.Find("Name").GetComponent<tk2dSprite>();
				text.color = new Color(0.98046875f, 0.4375f, 0.42578125f);
				text.SetSprite("text_staminafruit");
			}
			else if(data.gift.continueTicket > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Ticket");
				resource.GetComponent<tk2dSprite>().SetSprite("continueitem_big");
				tk2dSprite text = resource.transform.Find("Name").GetComponent<tk2dSprite>();
				text.color = new Color(0.4609375f, 0.8203125f, 1.0f);
				text.SetSprite("text_continueitem");
			}
			else if(data.gift.exTicketID > 0)
			{
				GameObject resource = CreadResource(copy.transform, "TicketEx");
				resource.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(1900000 + data.gift.exTicketID) + " x " + data.gift.exTicketCount;
				MeshRenderer MeshIcon = resource.transform.Find("Icon").GetComponent<MeshRenderer>();
				
				// The ticket texture is read from a local bundle in a separate coroutine.
				StartCoroutine(LoadTicket(MeshIcon, data.gift.exTicketID));
			}
			else if(data.gift.energyTicket > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Energy");
				resource.transform.Find("Name").GetComponent<TextMesh>().text = ST.sys(1029) + " x " + data.gift.energyTicket;
			}
			else if(data.gift.questTicket > 0)
			{
				GameObject resource = CreadResource(copy.transform, "Quest");
				resource.transform.Find("Name").GetComponent<TextMesh>().text = ST.sys(1031) + " x " + data.gift.questTicket;
			}			
		}

		return copy;
	}

	/// <summary>
	/// Clones the named child of the DummyResource template under the given row, copying the
	/// template's local position and scale, and activates the clone.
	/// </summary>
	private GameObject CreadResource(Transform parent, string name)
	{
		GameObject copy = DummyResource.transform.Find(name).gameObject;
		GameObject newitem = GameObject.Instantiate(copy) as GameObject;
		newitem.transform.parent = parent;
		newitem.transform.localPosition = copy.transform.localPosition;
		newitem.transform.localScale = copy.transform.localScale;
		newitem.SetActive(true);
		return newitem;
	}

	/// <summary>
	/// The element and name are set immediately, and the icon texture is applied only after the
	/// asset bundle request reports Loaded.
	/// </summary>
	private IEnumerator LoadIcon(GameObject go, int charID, int count)
	{	
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(charID);
		go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
        go.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(600000+charID) + " x" + count;
		
		AssetsBundleObj abo = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
		
		while(!abo.Loaded)
			yield return null;

		MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.material.mainTexture = abo.texture;
		// The renderer stays off when the loaded texture is null, so a missing icon shows nothing
		// instead of a blank quad.
		MeshIcon.GetComponent<Renderer>().enabled = abo.texture != null;
	}

	/// <summary>
	/// The renderer is hidden first and turned on at the end only if a texture was applied. The
	/// bundle path has the form persistentDataPath/Other/Ticket&lt;id&gt;.unity3d.
	/// </summary>
	private IEnumerator LoadTicket(MeshRenderer mesh, int id)
	{
		mesh.gameObject.SetActive(true);
		mesh.GetComponent<Renderer>().enabled = false;
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
		string url = "file://" + Application.persistentDataPath + "/" + "Other/Ticket" + id + ".unity3d";
       	// The request is not started until Unity's cache reports ready.
       	while (!Caching.ready)
       		yield return null;
 
 		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;

		if (!string.IsNullOrEmpty(wwwTicket.error))
		{
			AS_Log.Log("Error or time out : "+wwwTicket.error);
			// On a load error, the texture is cleared so that the final line keeps the renderer
			// hidden.
			mesh.material.mainTexture = null;
		}
		else if(wwwTicket.assetBundle != null)
		{
			if(wwwTicket.assetBundle.mainAsset != null)
			{
				mesh.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
			}

			// Unload(false) releases the bundle but keeps the texture already taken from it, so
			// the mesh keeps showing it.
			wwwTicket.assetBundle.Unload(false);
		}
		
		wwwTicket.Dispose();
		wwwTicket = null;
		
		mesh.GetComponent<Renderer>().enabled = mesh.material.mainTexture != null;
	}

	/// <summary>
	/// Opens the confirm dialog for one offer and records it in Select for BuyButton.
	/// </summary>
	public void ComfirmBuyButton(AS_GiftExchangeDefine data)
	{
		Select = data;

		GameObject gameCfm = ExchangeLayer.transform.Find("Confirm").gameObject;
		gameCfm.SetActive(true);
		gameCfm.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		
		gameCfm.transform.Find("Icon").gameObject.SetActive(data.exchangePoint > 0);
		gameCfm.transform.Find("Icon2").gameObject.SetActive(data.money > 0);
		gameCfm.transform.Find("Icon3").gameObject.SetActive(data.magicStone > 0);

		tk2dTextMesh text = gameCfm.transform.Find("Point").GetComponent<tk2dTextMesh>();
		tk2dTextMesh usePoint = gameCfm.transform.Find("UsePoint").GetComponent<tk2dTextMesh>();

		// Only the first positive currency in the order exchange point, money, magic stone sets
		// the balance and the cost shown in the dialog.
		if(data.exchangePoint > 0)
		{
			text.text = AS_GlobalData.Instance.systemItem.exchangePoint.ToString();
			usePoint.text = data.exchangePoint.ToString();
		}
		else if(data.money > 0)
		{
			text.text = AS_GlobalData.Instance.playerData.playerMoney.ToString();
			usePoint.text = data.money.ToString();
		}
		else if(data.magicStone > 0)
		{
			text.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			usePoint.text = data.magicStone.ToString();
		}

		// Reward kinds are counted the same way as in AddButton: with two or more, the dialog
		// shows only the subject; with one, it shows a formatted amount for the first matching
		// kind.
		int size = 0;
		if(data.gift.money > 0) size++;
		if(data.gift.friendPoint > 0) size++;
		if(data.gift.magicStone > 0) size++;
		if(data.gift.charID > 0) size++;
		if(data.gift.itemID > 0) size++;
		if(data.gift.gachaTicket > 0) size++;
		if(data.gift.staminaTicket > 0) size++;
		if(data.gift.continueTicket > 0) size++;
		if(data.gift.exTicketID > 0) size++;
		if(data.gift.energyTicket > 0) size++;
		if(data.gift.questTicket > 0) size++;
		
		string giftString = string.Empty;
		if(size >= 2)
		{
			giftString = data.gift.subject;
		}
		else
		{
			if(data.gift.money > 0)
			{
				giftString = data.gift.money + " G";
			}
			else if(data.gift.friendPoint > 0)
			{
				giftString = string.Format(ST.sys(1231), data.gift.friendPoint);
			}
			else if(data.gift.magicStone > 0)
			{
				giftString = string.Format(ST.sys(1011), data.gift.magicStone);
			}
			else if(data.gift.charID > 0)
			{
				giftString = ST.s(600000+data.gift.charID) + " x" + data.gift.charCount;
			}
			else if(data.gift.itemID > 0)
			{
				AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find(data.gift.itemID);
				giftString = item == null ? "item no exist" : ST.s(100000 + item.ID) + " x" + data.gift.itemCount;
			}
			else if(data.gift.gachaTicket > 0)
			{
				giftString = string.Format(ST.sys(1014), data.gift.gachaTicket);
			}
			else if(data.gift.staminaTicket > 0)
			{
				giftString =  string.Format(ST.sys(1012), data.gift.staminaTicket);
			}
			else if(data.gift.continueTicket > 0)
			{
				giftString = string.Format(ST.sys(1013), data.gift.continueTicket);
			}
			else if(data.gift.exTicketID > 0)
			{
		      	giftString = ST.s(1900000 + data.gift.exTicketID) + " x" + data.gift.exTicketCount;
			}
			else if(data.gift.energyTicket > 0)
			{
		      	giftString = string.Format(ST.sys(1033), data.gift.energyTicket);
			}
			else if(data.gift.questTicket > 0)
			{
		      	giftString = string.Format(ST.sys(1030), data.gift.questTicket);
			}			
		}

		gameCfm.transform.Find("Des").GetComponent<TextMesh>().text = ST.sys(1230) + "\n" + giftString;
	}

	/// <summary>
	/// Checks the balance on the client before any request, with the same currency order as the
	/// dialog. If the balance is short, it shows a currency-specific message and leaves the confirm
	/// dialog open.
	/// </summary>
	public void BuyButton()
	{
		if(Select.exchangePoint > 0)
		{
			if(Select.exchangePoint > AS_GlobalData.Instance.systemItem.exchangePoint)
			{
				AS_MessageClass.ShowSys(1233);
				return;
			}
		}
		else if(Select.money > 0)
		{
			if(Select.money > AS_GlobalData.Instance.playerData.playerMoney)
			{
				AS_MessageClass.ShowSys(301);
				return;
			}
		}
		else if(Select.magicStone > 0)
		{
			if(Select.magicStone > AS_GlobalData.Instance.playerData.totalMagicStone)
			{
				AS_MessageClass.ShowSys(602);
				return;
			}
		}

        // The dialog is closed and a new sequence number is taken before sending; the connecting
        // message stays up until a reply arrives.
        ExchangeLayer.transform.Find("Confirm").gameObject.SetActive(false);
        AS_Client.NewSeqNo();
        AS_ConnectingMsgClass.Show();
		clientGiftExchange();
	}

	public void CancelButton()
	{
        ExchangeLayer.transform.Find("Confirm").gameObject.SetActive(false);
	}

	private void clientGiftExchange()
	{
		StartCoroutine(coClientGiftExchange());
	}

	/// <summary>
	/// Sends the exchange for Select.id, then polls each frame until CheckReply succeeds or the
	/// command times out.
	/// </summary>
	private IEnumerator coClientGiftExchange()
	{
        AS_ClientExchangeGift	command = new AS_ClientExchangeGift();
		command.Execute(Select.id);
		
		do
		{
			yield return null;
			// On timeout, ReConnecting receives clientGiftExchange as its retry action, which
			// starts this coroutine again from a new command for the same Select.
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(clientGiftExchange, null);
				yield break;
			}
		}
		while(!command.CheckReply());

		AS_ConnectingMsgClass.hide();

        // A reply that fails to parse is only logged: no message is shown and no achievements are
        // updated.
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            yield break;
        }

		if(command.result)
		{
			// The exchange point label is refreshed from global data after a successful reply.
			ExchangeLayer.transform.Find("Ticket/Ticket").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.exchangePoint.ToString(); 
			AS_MessageClass.ShowSys(1232);

			// Achievement updates run only after a successful exchange, and this coroutine waits
			// for them to finish.
			yield return StartCoroutine(SetAchievement());
		}
		else
		{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail coClientGiftExchange");
		}
	}
	
	/// <summary>
	/// Collects the achievement progress for the exchange across the N and T groups, plus the extra
	/// money or exchange point entries when that currency was used, and submits all of it in one
	/// SetAchievement call.
	/// </summary>
	private IEnumerator SetAchievement()
	{
		if(AS_GlobalData.Instance.achievementEnabled)
		{
			List<AS_AchievementDefine>  newAchievement = new List<AS_AchievementDefine>();

			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.GIFT_EXCHANGE));
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.GIFT_EXCHANGE));
			if(Select.money > 0)
			{
				newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.GIFT_EXCHANGE_MONEY));
				newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.GIFT_EXCHANGE_MONEY));
			}
			if(Select.exchangePoint > 0)
			{
				newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.GIFT_EXCHANGE_SOUL));
				newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.GIFT_EXCHANGE_SOUL));
			}

			// The daily list is checked and reset before the E group entries are added, so they
			// count against the current day's list.
			yield return StartCoroutine(CheckAchievemetDailyList());
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.GIFT_EXCHANGE));
			if(Select.money > 0)
			{
				newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.GIFT_EXCHANGE_MONEY));
			}
			if(Select.exchangePoint > 0)
			{
				newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.GIFT_EXCHANGE_SOUL));
			}
			
			// When nothing changed, SetAchievement is not called and nothing waits.
			if(newAchievement.Count > 0)
			{
				AS_AchievementState.SetAchievement(newAchievement, false);
				// Waits until the achievement state reports loaded before the coroutine ends.
				while(!AS_AchievementState.instance.loaded)
				{
					yield return null;
				}

				newAchievement.Clear();
			}
		}
	}
	
	/// <summary>
	/// A non-null result from CheckNResetDaily means a reset was started; the coroutine waits for
	/// resetComplete and then closes the daily UI. A null result returns at once.
	/// </summary>
	private IEnumerator CheckAchievemetDailyList()
	{
        AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
        if(daily != null)
        {
           while(!daily.resetComplete)
           {
              yield return null;
           }

           AS_AchievementDailyStateClass.DestroyUI();
        }
	}	
}
