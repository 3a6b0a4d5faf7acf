/*
 * Drives the gift exchange screen as a single live instance that is created hidden from a prefab.
 * Each Show variant records a target shop and sends a list request to the server. When the reply
 * arrives, the screen builds one menu button for each shop found in both the global exchange data
 * and the exchange table, then either slides the list in or jumps straight to the exchange layer
 * for a matched single shop. Moving between the list, the exchange layer and hiding runs in
 * coroutines that wait for UIFadeInOut movements to finish. TargetShop and onlyOne carry state
 * from Show and Build to the back button, hide and table paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MS_GiftExchangeMainClass : MonoBehaviour
{
	public tk2dUIScrollableArea ScrollableArea;
	public GameObject DummyButton;
	public GameObject ExchangeLayer;

	GameObject TitleLayer;

	bool WaitFadeOut = false;

	/// <summary>
	/// Starts at -1 until a Show variant sets it; Build treats any value of 0 or less as "no
	/// specific shop" and lists every shop.
	/// </summary>
	int TargetShop = -1;

	List<GameObject> TableList;
	/// <summary>
	/// True only when TargetShop exists in both the exchange data and the shop table; the list is
	/// then kept off-screen, and the back button and hide skip it.
	/// </summary>
	bool onlyOne = false;

	public static MS_GiftExchangeMainClass instance;
	
	void Awake()
	{
		instance = this;

		TitleLayer = transform.Find("Title").gameObject;

		calcButtonPos();
	}

	// Use this for initialization
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData()
	{
		// Each loader is polled once per frame until Loaded and then Reset after Data is read; if
		// Data is null, those sprites keep their prefab graphics.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/GiftExchangeTextSpriteCollection", false);
		while(loader.Loaded == false) yield return null;
		tk2dSpriteCollectionData CollectionData = loader.Data;
		loader.Reset();
		if(CollectionData != null)
		{
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "title-exchange");
			AS_EditorSetSprite.SetSprite(gameObject, "GoodsListLayer/ScrollableArea/Content/Dummy/ButtonGraphic/BuyButton/ButtonGraphic/Text", CollectionData, "workshop-exchange2");
		}

		loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/QuestTextSpriteCollection", false);
		while(loader.Loaded == false) yield return null;
		CollectionData = loader.Data;
		loader.Reset();
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(gameObject, "GoodsListLayer/InfoBar/InfoButton/ButtonGraphic/Text", CollectionData, "bu_detail");
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject objPrefab = Resources.Load("UIPrefabs/GiftExchange2Layer", typeof(GameObject)) as GameObject;
			GameObject obj = (GameObject)Object.Instantiate(objPrefab);
			// Setting transform.parent keeps the world position, so the prefab's local position is
			// copied back afterwards; the object is then deactivated until ShowBase activates it.
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = objPrefab.transform.localPosition;

			obj.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	/// <summary>
	/// With several shops, leaving the exchange layer returns to the list and registers this
	/// handler again on the back bar; from the list, or in single-shop mode, it goes to alchemy
	/// instead.
	/// </summary>
	void OnBackButtonClick()
	{
		if(onlyOne == false)
		{
			if(ExchangeLayer.activeSelf == true)
			{
				AS_BackBarClass.Show(OnBackButtonClick, TitleLayer);

				ExchangeLayer.SetActive(false);
			
				ScrollableArea.gameObject.SetActive(true);
				ScrollableArea.gameObject.GetComponent<UIFadeInOut>().MoveEffect(500f, -490f, UIFadeInOut.DefSpeed);
			}
			else
			{
				AS_MainButtonBarClass.instance.ToAlchemy();
			}
		}
		else
		{
			AS_MainButtonBarClass.instance.ToAlchemy();
		}
	}

	void calcButtonPos()
	{
		// Shifts layouts linearly from a 1620 base height; for example, 1920 gives list and
		// exchange y 450 + 300 × 130/300 = 580, mask y -1.07 - 0.26 = -1.33 and info bar y -1020 -
		// 260 = -1280.
		int screenHeight = ScreenCmd.HightUI();

		Vector3 p = ScrollableArea.transform.localPosition;
		p.y = 450f + (screenHeight - 1620) * (130f/300f);
		ScrollableArea.transform.localPosition = p;

		p = ExchangeLayer.transform.localPosition;
		p.y = 450f + (screenHeight - 1620) * (130f/300f);
		ExchangeLayer.transform.localPosition = p;

		//スクロール範囲の更新
		Transform trns = transform.Find("ScrollableArea/Masks/BottomMask");
		p = trns.localPosition;
		p.y = -1.07f + (screenHeight - 1620) * (-0.26f/300f);
		trns.localPosition = p;

		trns = transform.Find("GoodsListLayer/ScrollableArea/Masks/BottomMask");
		p = trns.localPosition;
		p.y = -1.07f + (screenHeight - 1620) * (-0.26f/300f);
		trns.localPosition = p;

		trns = transform.Find("GoodsListLayer/InfoBar");
		p = trns.localPosition;
		p.y = -1020f + (screenHeight - 1620) * (-260f/300f);
		trns.localPosition = p;
	}

	public void ShowBase()
	{
		AS_BackBarClass.Show(OnBackButtonClick, TitleLayer);

		gameObject.SetActive(true);

		AS_ConnectingMsgClass.Show();

		// A new sequence number is taken before each list request is sent.
		AS_Client.NewSeqNo();
	
		ClientGetGiftExchangeList();
	}

	public void Show(int shopID = 0)
	{
		TargetShop = shopID;

		ShowBase();
	}

	/// <summary>
	/// Targets the first shop with any goods whose exchangePoint is above 0; if none is found,
	/// TargetShop stays 0 and the full list is shown.
	/// </summary>
	public void ShowExchangePoint()
	{
		TargetShop = 0;
		for(int i=0; i<MS_GiftExchangeTable.Instance.ShopList.Count; i++)
		{
			List<MS_GiftExchangeGoodsDefine> goodlist = MS_GiftExchangeTable.Instance.ShopList[i].goodsList;
			for(int j=0; j<goodlist.Count; j++)
			{
				if(goodlist[j].exchangePoint > 0)
				{
					TargetShop = MS_GiftExchangeTable.Instance.ShopList[i].id;
					break;
				}
			}
			if(TargetShop > 0)
				break;
		}

		ShowBase();
	}

	public void ShowPVPShop()
	{
		TargetShop = MS_GiftExchangeTable.instance.PVPID;
		ShowBase();
	}

	public void ShowGuildShop()
	{
		TargetShop = MS_GiftExchangeTable.instance.GuildID;
		ShowBase();
	}

	public void Hide()
	{
		// Further calls are ignored once a hide has started.
		if(WaitFadeOut == true) return;

		WaitFadeOut = true;
		AS_BackBarClass.Hide();

		StartCoroutine(coHide());
	}

	/// <summary>
	/// Slides out whichever layer is visible and calls HideComplete once the movement ends; if
	/// neither layer is active, HideComplete is called at once.
	/// </summary>
	IEnumerator coHide()
	{
		if(onlyOne == true)
		{
			UIFadeInOut fade = ExchangeLayer.GetComponent<UIFadeInOut>();
			fade.MoveEffect(0f, 1000f, UIFadeInOut.DefSpeed);
			while(fade.IsMoveEnd() == false) yield return null;
		}
		else
		{
			if(ScrollableArea.gameObject.activeSelf == true)
			{
				UIFadeInOut fade = ScrollableArea.gameObject.GetComponent<UIFadeInOut>();
				fade.MoveEffect(-490f, 500f, UIFadeInOut.DefSpeed);
				while(fade.IsMoveEnd() == false) yield return null;
			}
			else if(ExchangeLayer.activeSelf == true)
			{
				UIFadeInOut fade = ExchangeLayer.GetComponent<UIFadeInOut>();
				fade.MoveEffect(0f, 1000f, UIFadeInOut.DefSpeed);
				while(fade.IsMoveEnd() == false) yield return null;
			}
		}

		AS_MainButtonBarClass.instance.HideComplete();
	}

	public void ShowTable(int id)
	{
		StartCoroutine(coShowTable(id));
	}

	IEnumerator coShowTable(int id)
	{
		// The list slides out and is deactivated before the exchange layer opens, so only one of
		// the two is ever visible.
		if(onlyOne == false)
		{
			UIFadeInOut fade = ScrollableArea.gameObject.GetComponent<UIFadeInOut>();
			fade.MoveEffect(-490f, 500f, UIFadeInOut.DefSpeed);
			while(fade.IsMoveEnd() == false) yield return null;

			ScrollableArea.gameObject.SetActive(false);
		}

		ExchangeLayer.GetComponent<MS_GiftExchangeClass>().Show(id);
	}

	void Build()
	{
		ScrollableArea.gameObject.SetActive(true);

		TableList = new List<GameObject>();

		onlyOne = false;
		// The first pass checks the requested shop; a shop present in the data but missing from
		// the table resets TargetShop to 0, while an id absent from the data leaves it unchanged
		// with onlyOne false.
		if(TargetShop > 0)
		{
			foreach (KeyValuePair<int, MS_GiftExchangeData> pair in AS_GlobalData.Instance.giftExchangeDataList)
			{
				int id = pair.Key;

				if(id == TargetShop)
				{
					MS_GiftExchangeDefine ex = MS_GiftExchangeTable.Instance.ShopList.Find( x => x.id == id );
					if(ex != null)
					{
						onlyOne = true;
					}
					else
					{
						TargetShop = 0;
					}
					break;
				}
			}
		}

		int index = 0;
		foreach (KeyValuePair<int, MS_GiftExchangeData> pair in AS_GlobalData.Instance.giftExchangeDataList)
		{
			int id = pair.Key;

			MS_GiftExchangeDefine ex = MS_GiftExchangeTable.Instance.ShopList.Find( x => x.id == id );
			if(ex == null)
				continue;

			GameObject obj = (GameObject)Object.Instantiate(DummyButton);
			TableList.Add(obj);
			obj.SetActive(true);
			obj.transform.parent = DummyButton.transform.parent;
			obj.transform.localScale = DummyButton.transform.localScale;

			obj.GetComponent<MS_GiftExchangeMenuButtonClass>().SetInfo(ex, gameObject);
		
			// Buttons are cloned from DummyButton and stacked 0.22 apart; with three shops, the
			// offsets are 0, -0.22 and -0.44, and ContentLength becomes 0.66 + 0.3 = 0.96.
			obj.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0, (-0.22f*index), 0);
			index++;
		}
	
		ScrollableArea.ContentLength = Mathf.Abs((0.22f*index)) + 0.3f;
	}

	void ClientGetGiftExchangeList()
	{
		StartCoroutine(sendClientGetGiftExchangeList());
	}

	IEnumerator sendClientGetGiftExchangeList()
	{
		MS_ClientGetGiftExchangeList command = new MS_ClientGetGiftExchangeList();
		// The request carries the stored timestamp and polls once per frame; a timeout or parse
		// error restarts the whole request through ReConnecting.
		command.Execute(AS_GlobalData.Instance.giftExchangeTimeStamp);
		do
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetGiftExchangeList);
				yield break;
			}
		}
		while(command.CheckReply() == false);
		AS_ConnectingMsgClass.hide();

		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetGiftExchangeList);
			yield break;
		}

		if(command.result == true)
		{
			Build();

			if(onlyOne == false)
			{
				ScrollableArea.gameObject.GetComponent<UIFadeInOut>().MoveEffect(500f, -490f, UIFadeInOut.DefSpeed);
			}
			else
			{
				// In single-shop mode the list is parked at x 1000 instead of sliding in, so the
				// exchange layer shows alone.
				Vector3 p = ScrollableArea.gameObject.transform.localPosition;
				p.x = 1000f;
				ScrollableArea.gameObject.transform.localPosition = p;
			}

			// If no button matches TargetShop, the first button's id is used, or 0 when no buttons
			// were built.
			bool find = false;
			for(int i=0; i<TableList.Count; i++)
			{
				if(TableList[i].GetComponent<MS_GiftExchangeMenuButtonClass>().TableID == TargetShop)
				{
					find = true;
					break;
				}
			}
			if(find == false)
			{
				if(TableList.Count > 0)
				{
					TargetShop = TableList[0].GetComponent<MS_GiftExchangeMenuButtonClass>().TableID;
				}
				else
				{
					TargetShop = 0;
				}
			}

			if(onlyOne == true)
				ShowTable(TargetShop);
		}
		else
		{
			AS_Log.Error("ClientGetGiftExchangeList Fail");
		}
	}
}
