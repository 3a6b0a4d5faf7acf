/*
 * Drives an in-app purchase shop screen, both from the main menu and over a battle. CreateUI or
 * CreateUIInBattle instantiates the prefab, whose Awake caches child nodes and sets the static
 * instance; Start then loads a localized sprite collection. Show starts coLoadShop, which waits
 * for that collection before LoadShop builds one button per visible goods entry, and starts
 * LoadBanner, which downloads missing banner images and shows the active promotion. Purchases pass
 * through BuyButton's regional spending checks, then a confirmation dialog or special-goods panel,
 * and end in ClientBuyItem. Hide slides the panels out and then hands control back to the main
 * button bar or the battle callback.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AS_ShopGoogleClass : MonoBehaviour
{
	public static AS_ShopGoogleClass instance = null;
	
	public GameObject  ShopGoogleLayer;
	
	
	GameObject  TitleLayer;
	GameObject  GoodsListLayer;
	GameObject  scrollArea;
	UIFadeInOut	BannerFadeInOut;
	UIFadeInOut	RegulationFadeInOut;
	UIFadeInOut GoodsListFadeInOut;
	AS_ShopDefine	ShopDefine;
	
	UIEffectColor	BGEffect;
	UIFadeInOut	    BackBarEffect;
	/// <summary>
	/// Set from the chosen goods' count in BuyButton() and read by other code through GetActionID.
	/// </summary>
	int ActionID = 0;
	/// <summary>
	/// ActionItem and priceString hold the selection between BuyButton(string, string) and the
	/// later no-argument BuyButton and ClientBuyItem calls, which are reached through dialog
	/// callbacks.
	/// </summary>
	string ActionItem = string.Empty;
	string priceString = string.Empty;
	
	List<AS_ShopGoodsButtonClass> GoodListButton = new List<AS_ShopGoodsButtonClass>();
	
	/// <summary>
	/// Guard set by Hide and cleared by Show or at the end of HideUI, so a repeated back press
	/// cannot start a second HideUI.
	/// </summary>
	bool	WaitFadeOut = false;
	bool	WaitChangeLayer = false;
	/// <summary>
	/// Vertical offset from calcListLayerSize that every banner and regulation slide position is
	/// based on.
	/// </summary>
	float	BannerHight = 0.0f;
	
	/// <summary>
	/// Index into AS_ShopBannerDefine.BannerList of the banner now displayed, or -1 when none is in
	/// its time window.
	/// </summary>
	int CurBanner = -1;
	
	public bool IsBattle = false;
	public bool Loaded = false;
	
	System.Action		HideCallback = null;
	/// <summary>
	/// Stays null until LoadCollectionData finishes; coLoadShop polls it before building the goods
	/// list.
	/// </summary>
	tk2dSpriteCollectionData	CollectionData = null;
	
	public int GetActionID()
	{
		return ActionID;
	}
	
	void Awake() 
	{
		instance = this;
		AS_ShopPurchase.Listen();	// the store's answer to ClientBuyItem
		
		TitleLayer = ShopGoogleLayer.transform.Find("Title").gameObject;
		GoodsListLayer = ShopGoogleLayer.transform.Find("GoodsList").gameObject;
		scrollArea = GoodsListLayer.transform.Find("ScrollableArea").gameObject;
		GoodsListFadeInOut = scrollArea.transform.GetComponent<UIFadeInOut>();
		
		BannerFadeInOut = GoodsListLayer.transform.Find("Banner").GetComponent<UIFadeInOut>();
		RegulationFadeInOut = GoodsListLayer.transform.Find("Regulation").GetComponent<UIFadeInOut>();
		
		BGEffect = ShopGoogleLayer.transform.Find("BG").GetComponent<UIEffectColor>();
		BackBarEffect = ShopGoogleLayer.transform.Find("BackBarTitle").GetComponent<UIFadeInOut>();
	}

	void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}
	
	IEnumerator LoadCollectionData()
	{
		// The loader finishes asynchronously, so the loop below yields one frame at a time until
		// it reports Loaded.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load( ShopGoogleLayer, AS_Define.GetLocalizationPath()+"/UI/ShopGoogleTextSpriteCollection", false );
		
		while( !loader.Loaded )
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		
		loader.Reset();
		
		if( CollectionData != null )
		{
			// Localized sprites are applied to the template DummyButton as well, so every goods
			// button cloned from it in LoadShop inherits the text.
			TitleLayer.GetComponent<tk2dSprite>().SetSprite( CollectionData, "title_shop" );
			
			AS_EditorSetSprite.SetSprite( ShopGoogleLayer, "BackBarTitle/Title", CollectionData, "title_shop" );
			
			Transform	tfNode = GoodsListLayer.transform.Find("ScrollableArea/Content/DummyButton");
			
			AS_EditorSetSprite.SetSprite( tfNode, "ButtonGraphic/Time/TimeD", CollectionData, "text_day" );
			AS_EditorSetSprite.SetSprite( tfNode, "ButtonGraphic/Time/TimeM", CollectionData, "text_min" );
			AS_EditorSetSprite.SetSprite( tfNode, "ButtonGraphic/Time/TimeH", CollectionData, "text_hours" );
			AS_EditorSetSprite.SetSprite( tfNode, "ButtonGraphic/Time/Text", CollectionData, "text_reset" );
			
			AS_EditorSetSprite.SetSprite( GoodsListLayer, "Regulation/RegulationButton/ButtonGraphic/Text", CollectionData, "bu_paymentpolicy" );
			AS_EditorSetSprite.SetSprite( GoodsListLayer, "Regulation/RegulationShopButton/ButtonGraphic/Text", CollectionData, "bu_copyright" );
		}
	}
	
	#region BattleFunc
	void Update()
	{

		// Escape is only polled here in battle; outside battle the back action comes through the
		// back bar callback passed in Show.
		if(IsBattle == true)
			BattleBackButton();
	}
	#endregion
	
	void OnDestroy() 
	{
		instance = null;
	}
	
	
	public static void CreateUI() 
	{
		// Only builds the screen when none exists. Calling instance right after Instantiate relies
		// on Awake having run during Instantiate and set the static field.
		if(instance == null)
		{
			UnityEngine.Object prefab = Resources.Load("UIPrefabs/ShopGoogleLayer", typeof(GameObject));
			GameObject uiroot = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)");  

			GameObject newobj = Instantiate(prefab ) as GameObject;
			newobj.transform.parent = uiroot.transform;
			newobj.transform.localPosition = ((GameObject)prefab).transform.localPosition;
			instance.calcListLayerSize();
			newobj.SetActive (false);
		}
	}

	public static void CreateUIInBattle()
	{
		if(instance == null)
		{
			UnityEngine.Object prefab = Resources.Load("UIPrefabs/ShopGoogleLayer", typeof(GameObject));
			GameObject uiroot = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)");  
			GameObject newobj = Instantiate(prefab ) as GameObject;
			newobj.transform.parent = uiroot.transform;
			Vector3	_temp = ((GameObject)prefab).transform.localPosition;
			// Pulled forward to z = -200, so the shop renders in front of the battle UI under the
			// battle camera anchor.
			_temp.z = -200;
			newobj.transform.localPosition = _temp;
			// In battle the layout uses the fixed reference height of 1620 instead of the measured
			// screen height.
			instance.NoCalcListLayerSize();
			newobj.SetActive (false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.ShopGoogleLayer);
			instance = null;
		}
	}
	
	void calcListLayerSize()
	{
		int height = ScreenCmd.HightUI();
		calcListLayerSize( height );
		
	}
	
	void NoCalcListLayerSize()
	{
		calcListLayerSize( 1620 );
	}
	
	void calcListLayerSize( int height )
	{
	
		// Shifts the banner line with screen height: 1920 gives -170, while 1620 gives -170 + 300
		// * 160 / 300 = -10.
		BannerHight = -170.0f - (1920-height) * -160.0f/300.0f;
	
		Transform	tfNode = ShopGoogleLayer.transform.Find("GoodsList/Regulation");
		
		Vector3 _v = tfNode.localPosition;
		_v.y = -380.0f + BannerHight;
		tfNode.localPosition = _v;
		
		
		tfNode = ShopGoogleLayer.transform.Find("GoodsList/ScrollableArea");
		_v = tfNode.localPosition;
		// Moves the list up by half of the height above 1620; for example, 1920 adds 150.
		_v.y += (height-1620)/2.0f;
		tfNode.localPosition = _v;
		
		
		_v = scrollArea.transform.localPosition;
		_v.x = -510.0f;
		scrollArea.transform.localPosition = _v;
		
		
		tk2dUIScrollableArea	uiScrollable = tfNode.GetComponent<tk2dUIScrollableArea>();
		
		tfNode = ShopGoogleLayer.transform.Find("GoodsList/ScrollableArea/Masks/BottomMask");
		_v = tfNode.localPosition;
		
		// The bottom mask sets the visible list length: -1.165 at height 1920, and -1.165 + 300 *
		// 0.31 / 300 = -0.855 at 1620.
		_v.y = -1.165f + (1920-height)*0.31f/300;
		tfNode.transform.localPosition = _v;
		
		uiScrollable.VisibleAreaLength = Math.Abs(_v.y);
		
		BoxCollider	scrollCollider = uiScrollable.GetComponent<BoxCollider>();
		_v = scrollCollider.size;
		_v.y = uiScrollable.VisibleAreaLength;
		scrollCollider.size = _v;
		_v = scrollCollider.center;
		// Centering the collider at minus half its height makes it extend downward from the area's
		// top edge, matching the visible region.
		_v.y = scrollCollider.size.y * -0.5f;
		scrollCollider.center = _v;
		
		
		
		
		tfNode = ShopGoogleLayer.transform.Find("GoodsList/Scrollbar");		
		_v = tfNode.localPosition;
		_v.y += (height-1620)/2.0f;
		tfNode.localPosition = _v;
		
		
		if(uiScrollable.scrollBar != null)
		{
			// Keeps the scrollbar 0.175 shorter than the visible area; at height 1620 that is
			// 0.855 - 0.175 = 0.68, and the background sprite becomes 680 tall.
			uiScrollable.scrollBar.scrollBarLength = uiScrollable.VisibleAreaLength - 0.05f - 0.125f;
			
			tk2dSlicedSprite spBar = uiScrollable.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 _v2 = spBar.dimensions;
			_v2.y = uiScrollable.scrollBar.scrollBarLength * 1000;
			spBar.dimensions = _v2;
			
			scrollCollider = uiScrollable.scrollBar.gameObject.GetComponent<BoxCollider>();
			_v = scrollCollider.size;
			_v.y = uiScrollable.scrollBar.scrollBarLength;
			scrollCollider.size = _v;
			_v = scrollCollider.center;
			_v.y = scrollCollider.size.y * -0.5f;
			scrollCollider.center = _v;
		}
	}
	
	public static void ShowOnBattle( System.Action hideCallback )
	{
		CreateUIInBattle();
		instance.IsBattle = true;
		instance.HideCallback = hideCallback;

		// HideCallback is stored before Show, because HideUI invokes it after the slide-out and
		// then destroys the screen.
		instance.Show();
	}
	
	public void Show()
	{
		
		// Clears any pending fade-out flag so a later Hide can run again after the screen is
		// reopened.
		WaitFadeOut = false;
		
		ShopGoogleLayer.SetActive( true );
		
		GoodsListLayer.SetActive( true );
		
		AS_BackBarClass.Show (BackButton, TitleLayer);
		
		if( IsBattle )
		{
			BGEffect.gameObject.SetActive( true );
			BGEffect.LifeTime = 0.25f;
			BGEffect.ColorStart.a = 0.0f;
			BGEffect.ColorEnd.a = 1.0f;
			BGEffect.ReStart();
			
			BackBarEffect.gameObject.SetActive( true );
			BackBarEffect.MoveEffect( -1200.0f, -550.0f, UIFadeInOut.DefSpeed, false );
		}
		
		ShopDefine = AS_ShopDefine.instance;
		StartCoroutine( coLoadShop() );
		
		AS_Localization		loc = AS_ProjectSetting.Instance.localization;
		
		if( loc != AS_Localization.eJapan )
		{
			GoodsListLayer.transform.Find("Banner").gameObject.SetActive( true );
			GoodsListLayer.transform.Find("Regulation").gameObject.SetActive( false );
			
			BannerFadeInOut.MoveEffectV(-640.0f+BannerHight, -380.0f+BannerHight, UIFadeInOut.DefSpeed, true );
		}
		else
		{
			GoodsListLayer.transform.Find("Banner").gameObject.SetActive( false );
			GoodsListLayer.transform.Find("Regulation").gameObject.SetActive( true );
			GoodsListLayer.transform.Find("Regulation").transform.localPosition -= new Vector3( 0.0f, 1000.0f, 0.0f );
			
			RegulationFadeInOut.MoveEffectV(-640.0f+BannerHight, -380.0f+BannerHight, UIFadeInOut.DefSpeed, true );
		}
		
		
		
		ClientLoadBanner();
		StartCoroutine( ShowEffect() );
	}
	
	IEnumerator ShowEffect()
	{
		// Waits until coLoadShop has created at least one goods button.
		while( GoodListButton.Count == 0 )
		{
			yield return null;
		}
		
		for( int n = 0 ; n < GoodListButton.Count ; n++ )
		{
			// Buttons are placed at x = 1.10 by LoadShop and slide to 0 one after another, 0.065
			// seconds apart.
			GoodListButton[n].GetComponent<UIFadeInOut>().MoveEffect( 1.1f, 0, UIFadeInOut.DefSpeed, false );
			yield return new WaitForSeconds( 0.065f );
		}
	}
	
	/// <summary>
	/// Closes the topmost overlay first: the special goods panel, then the regulation view. Only
	/// when neither is open does it leave the shop, by notifying the main button bar and, in
	/// battle, hiding.
	/// </summary>
	public void BackButton()
	{
		if( AS_ShopSpecialGoodsClass.instance != null )
		{
			AS_ShopSpecialGoodsClass.DestroyUI();
			return;
		}
		
		
		if( AS_RegulationClass.instance != null )
		{
			AS_RegulationClass.instance.CloseButton();
			return;
		}
		
		
		if( AS_MainButtonBarClass.instance != null )
			AS_MainButtonBarClass.instance.ToShop();
		
		if( IsBattle )
			Hide();
		
	}

	#region BattleFunc
	public void BattleBackButton()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
		{
			return;
		}
		
		if( AS_ShopSpecialGoodsClass.instance != null )
		{
			AS_ShopSpecialGoodsClass.DestroyUI();
			return;
		}
		if( AS_RegulationClass.instance != null )
		{
			AS_RegulationClass.instance.CloseButton();
			return;
		}
		// An open message dialog takes the Escape press, so the shop stays open.
		if (AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable())
		{
			return;
		}
		Hide();
	}
	#endregion
	
	public void Hide()
	{
		if( !WaitFadeOut )
		{
			WaitFadeOut = true;
			StartCoroutine( HideUI() );
		}
	}
	
	IEnumerator HideUI()
	{
		AS_BackBarClass.Hide();
		
		if( IsBattle )
		{
			BackBarEffect.MoveEffect( -550.0f, -1200.0f, UIFadeInOut.DefSpeed, false );
		}
		
		//	捲頭的
		if(  GoodsListLayer.activeSelf )
		{
			// The goods list slides left off screen; its end of movement decides when the loop
			// below stops.
			GoodsListFadeInOut.MoveEffect( -510.0f, -1610.0f, UIFadeInOut.DefSpeed, true );
			BannerFadeInOut.MoveEffectV(-380.0f+BannerHight, -640.0f+BannerHight, UIFadeInOut.DefSpeed, true );
			RegulationFadeInOut.MoveEffectV(-380.0f+BannerHight, -640.0f+BannerHight, UIFadeInOut.DefSpeed, true );
		}
		
		// The do-while yields at least one frame before testing IsMoveEnd, so it sees the movement
		// just started.
		do
		{
			yield return null;
		}while( !GoodsListFadeInOut.IsMoveEnd() );
		
		WaitFadeOut = false;
		
		
		// TitleLayer is reparented under the shop root before deactivation, so it is hidden and
		// destroyed together with the shop.
		TitleLayer.transform.parent = ShopGoogleLayer.transform;
		ShopGoogleLayer.SetActive( false );
		
		if( IsBattle == false )
		{
			AS_MainButtonBarClass.instance.HideComplete();
		}
		else
		{
			// Without a callback, the battle shop is only deactivated and is not destroyed.
			if( HideCallback != null )
			{
				HideCallback.Invoke();
				DestroyUI();
			}
		}
	}
	
	IEnumerator coLoadShop()
	{
		while( CollectionData == null )
		{
			yield return null;
		}
		LoadShop ();
	}
	
	public void LoadShop()
	{
		tk2dUIScrollableArea	uiScrollable = ShopGoogleLayer.transform.Find("GoodsList/ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		GameObject	DummyButton = uiScrollable.contentContainer.transform.Find("DummyButton").gameObject;

		float	_offset_y = 0.0f;
		int j = 0;
		
		// Every earlier button is destroyed and the list emptied, so each reload rebuilds from the
		// template.
		for(int n=0 ; n<GoodListButton.Count ; n++ )
		{
			Destroy( GoodListButton[n].gameObject );
		}
		GoodListButton.Clear();
		
		
		TimeSpan diff = TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		// Client time corrected by the server offset in seconds; event windows are compared
		// against this value.
		DateTime	cur = (DateTime.Now - diff);
		
		for( int i = 0;i<ShopDefine.GoodsList.Length;i++ )
		{
			// One-time goods disappear once the first-purchase flag is set.
			if( ShopDefine.GoodsList[i].OneTime && AS_GlobalData.Instance.FirstBuyGoods ) continue;
			
			if( ShopDefine.GoodsList[i].maxBuy != 0 )
			{
				string	str = ShopDefine.GoodsList[i].id;
				// Purchase counts are keyed by the last dot-separated segment of the product id;
				// for example, "a.b.gem100" gives "gem100". A missing key leaves count at 0.
				string	orderid = str.Split(new Char [] {'.'}).Last();
				int	count = 0;
				AS_GlobalData.Instance.shopBuyCount.TryGetValue( orderid, out count );
				if( ShopDefine.GoodsList[i].maxBuy <= count )
				{
					// Goods at their purchase limit are hidden only when displayCheck is set;
					// otherwise they are still listed.
					if( ShopDefine.GoodsList[i].displayCheck == true )
					{
						continue;
					}
				}
			}
			
			
			GameObject	obj;
			
			if( j >= GoodListButton.Count )
			{
				obj = Instantiate( DummyButton ) as GameObject;
				GoodListButton.Add( obj.GetComponent<AS_ShopGoodsButtonClass>() );
				obj.name = "Goods_" + (i+1);
				obj.SetActive( true );
				obj.transform.parent = uiScrollable.contentContainer.transform;
			}
			else
			{
				obj = GoodListButton[j].gameObject;
			}
			bool	_event = false;
			
				// The event window is inclusive at both ends.
				if( cur >= ShopDefine.GoodsList[i].eventStartTime && cur <= ShopDefine.GoodsList[i].eventEndTime )
				{
					_event = true;
				}
				
			GoodListButton[j].SetInfo( ShopDefine.GoodsList[i], _event, gameObject );
			
			// Rows are spaced 0.185 apart, plus the extra height of earlier buttons. If row 0 has
			// AdditionalSize 100, row 1 sits at -0.15 - 0.185 - 0.1 = -0.435.
			obj.transform.localPosition = new Vector3(	1.10f,	-0.15f + (j * -0.185f) - _offset_y,	0.0f );
			
			// Scale 0.001 converts the button's pixel-sized sprites into the list's units, the
			// same factor applied to AdditionalSize below.
			obj.transform.localScale = new Vector3(0.001f, 0.001f, 1);
			
			_offset_y += (GoodListButton[j].AdditionalSize*0.001f);
			
			j++;
		}
		
		
		// Content length reaches past the last row by 0.1; three rows with no extra size give 0.15
		// + 0.555 + 0.1 = 0.805.
		uiScrollable.ContentLength = Mathf.Abs(-0.15f + (j * -0.185f) - _offset_y) + 0.1f;
	}
	
	void ShopPos()
	{
		// Snaps rows to x = 0 without the slide animation that ShowEffect would play, for reloads
		// while the shop is already visible.
		for( int i = 0;i<GoodListButton.Count;i++ )
		{
			Vector3	_v = GoodListButton[i].transform.localPosition;
			_v.x = 0.0f;
			GoodListButton[i].transform.localPosition = _v;
		}
	}
	
	public void ReloadShop()
	{
		LoadShop();
		ShopPos();
	}
	
	#region GoodsButton
	public void BuyButton( string goods, string _priceString )
	{
		
		ActionItem = goods;
		priceString = _priceString;
		AS_GoodsDefine	_define = ShopDefine.Find( goods );
		
		// Japan limits cumulative spending by age bracket. Bracket 0 (not yet answered) opens the
		// age question and stops. Bracket 1 caps the total at 5000 and bracket 2 at 30000; for
		// example, 4800 spent plus a 300 price gives 5100, which is above 5000. Other values have
		// no cap.
		if(AS_ProjectSetting.Instance.localization == AS_Localization.eJapan)
		{
			switch( AS_GlobalData.Instance.AgeConfirm )
			{
			case 0:
				AS_AgeConfirmClass.CreateUI();
				AS_AgeConfirmClass.instance.ShowChooseAge();
				return;
				
			case 1:
				if( (AS_GlobalData.Instance.TotalExpense + _define.price) > 5000 )
				{
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
			case 2:
				if( (AS_GlobalData.Instance.TotalExpense + _define.price) > 30000 )
				{
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
				
			}
		}
		else if(AS_ProjectSetting.Instance.localization == AS_Localization.eChina)
		{
			// Each China threshold warns only when this purchase would cross it from below, and a
			// threshold of 0 is off. For example, threshold 1000, 900 spent and price 200 gives a
			// warning. Confirming calls the no-argument BuyButton, so the later thresholds are not
			// checked for that purchase.
			if( AS_GlobalData.Instance.expenseWarning1 > 0
			    && AS_GlobalData.Instance.TotalExpense < AS_GlobalData.Instance.expenseWarning1
			    && AS_GlobalData.Instance.TotalExpense + _define.price > AS_GlobalData.Instance.expenseWarning1 )
			{
				AS_MessageDialogClass.Show( string.Format( ST.sys(616), AS_GlobalData.Instance.expenseWarning1 ), BuyButton, null, false );
				return;
			}
			
			if( AS_GlobalData.Instance.expenseWarning2 > 0
			    && AS_GlobalData.Instance.TotalExpense < AS_GlobalData.Instance.expenseWarning2
			    && AS_GlobalData.Instance.TotalExpense + _define.price > AS_GlobalData.Instance.expenseWarning2 )
			{
				AS_MessageDialogClass.Show( string.Format( ST.sys(616), AS_GlobalData.Instance.expenseWarning2 ), BuyButton, null, false );
				return;
			}
			
			if( AS_GlobalData.Instance.expenseWarning3 > 0
			    && AS_GlobalData.Instance.TotalExpense < AS_GlobalData.Instance.expenseWarning3
			    && AS_GlobalData.Instance.TotalExpense + _define.price > AS_GlobalData.Instance.expenseWarning3 )
			{
				AS_MessageDialogClass.Show( string.Format( ST.sys(616), AS_GlobalData.Instance.expenseWarning3 ), BuyButton, null, false );
				return;
			}
		}
		
		BuyButton();
		
		
	}
	
	public void BuyButton()
	{
		AS_GoodsDefine	_define = ShopDefine.Find( ActionItem );
		
		ActionID = _define.count;
		
		// Goods without a banner get a plain confirmation dialog; goods with a banner open the
		// special goods panel using the matching list button's banner. Both lead to ClientBuyItem.
		if( string.IsNullOrEmpty(_define.banner.name) )
		{
			if( _define.id != string.Empty )
			{
				if( priceString == string.Empty )
				{
					// A caller-supplied price string takes precedence; otherwise the price is
					// formatted from the definition.
					priceString = string.Format( ST.sys(1009), _define.price );
				}
				AS_MessageDialogClass.Show( ST.sys(1008) + "\n" + _define.Name + "\n" + priceString, ClientBuyItem, null, false );
				if(IsBattle)
					AS_MessageDialogClass.instance.SetPos(new Vector3(0f, 0f, -515f));
				AS_MessageDialogClass.instance.ShowBuyButton();
			}
			return;
		}
		else
		{
			if(IsBattle)
			    AS_ShopSpecialGoodsClass.CreateUIInBattle();
			else
				AS_ShopSpecialGoodsClass.CreateUI();
			
			for( int i = 0;i<GoodListButton.Count;i++ )
			{
				if( _define.id == GoodListButton[i].GoodsID )
				{
					AS_ShopSpecialGoodsClass.instance.Show( GoodListButton[i].GetBanner(), _define.BonusDes, ClientBuyItem );
					break;
				}
			}
		}
	}
	
	public void ClientBuyItem()
	{
		AS_Log.Warning("IAP: ClientBuyItem");
		AS_GoodsDefine	_define = ShopDefine.Find( ActionItem );
			
            // The connecting message is shown here but not hidden in this method.
            AS_ConnectingMsgClass.Show();
            //// Initiate In-App Purchase
            Unibiller.initiatePurchase(_define.id, "");
			AS_Log.Warning("IAP: initiatePurchase: ["+_define.id+"]");
		
	}
	#endregion
	
	#region BannerClick
	void ClientLoadBanner()
	{
		StartCoroutine( LoadBanner() );
	}
	
	IEnumerator LoadBanner()
	{
		if( AS_ShopBannerDefine.instance == null )
		{
			yield break;
		}
		
		// The banner stays hidden until a texture is loaded and checked; for Japan it is never
		// shown again here.
		BannerFadeInOut.gameObject.SetActive( false );
			
		MeshRenderer	MeshBanner = GoodsListLayer.transform.Find("Banner/Banner").GetComponent<MeshRenderer>();
		MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
			List<string>	filenameList = new List<string>();
			string	filename = "banner-e_20140606_01.png";
			CurBanner = -1;
			string _path = Application.persistentDataPath+"/Image/";
			
			TimeSpan diff = TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
			DateTime	TimeNow = (DateTime.Now - diff);
			
			if( AS_ProjectSetting.Instance.localization != AS_Localization.eJapan )
			{
			for( int i = 0;i<AS_ShopBannerDefine.instance.BannerList.Count;i++ )
			{
				AS_BannerDefine _def = AS_ShopBannerDefine.instance.BannerList[i];
				
				DateTime	BeginTime, EndTime;
				
				// If parsing fails, TryParseExact yields DateTime.MinValue, so a bad start time
				// counts as already started and a bad end time keeps that banner from ever being
				// current. The first banner whose open interval contains the current time wins.
				DateTime.TryParseExact( _def.startTime, ("d-M-yyyy H:m:s"), null, System.Globalization.DateTimeStyles.None, out BeginTime );
				DateTime.TryParseExact( _def.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out EndTime );
				
				if( BeginTime < TimeNow && TimeNow < EndTime )
				{
					CurBanner = i;
					filename = AS_ShopBannerDefine.instance.BannerList[i].name;
					
					break;
				}
			}
			if( !string.IsNullOrEmpty(filename) )
			{
				if( File.Exists( _path + filename) == false )
				{
					filenameList.Add( filename );
				}
			}
		}
		
		
		// Banners of goods are pre-fetched too, so the special goods panel finds them on disk.
		// Files that already exist are skipped.
		for( int i = 0;i<ShopDefine.GoodsList.Length;i++ )
		{			
			string	_filename = ShopDefine.GoodsList[i].banner.name;
			if( string.IsNullOrEmpty(_filename) ) continue;
			
			if( File.Exists( _path + _filename) == false )
			{
				filenameList.Add( _filename );
			}
		}
		
		
		// Missing files are downloaded one at a time. On timeout or a parse error the whole
		// coroutine restarts through ReConnecting; files already saved are skipped on the retry by
		// the File.Exists checks.
		for( int n = 0 ; n < filenameList.Count ; n++ )
		{
			AS_ConnectingMsgClass.Show();
			AS_ClientImageLoader	load = new AS_ClientImageLoader();
			load.Execute( filenameList[n] );
			
			do
			{
				yield return null;
				if( load.IsTimeout() )
				{					
					AS_ConnectingMsgClass.ReConnecting( ClientLoadBanner );
					yield break;
				}
					
			}while( load.CheckReply() == false );
			AS_ConnectingMsgClass.hide();
			
			if( load.ParseError() )
			{
				AS_Log.Error( "Parse Reply Fail" );
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting( ClientLoadBanner );
				yield break;
			}
			
		}
		
		if( AS_ProjectSetting.Instance.localization != AS_Localization.eJapan )
		{
		
		if( (File.Exists( _path+filename )) )
		{
			if( Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor )
				_path = "file:///" + _path + filename;
			else
				_path = "file://" + _path + filename;

			WWW www = new WWW (_path) ;
			
			float elapsedTime = 0.0F;
			while (!www.isDone)
			{
				elapsedTime += Time.deltaTime;
				// After DEFAULT_READ_TIMEOUT seconds the loop gives up, and the isDone check below
				// treats the result as a failure.
				if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT)
					break;		
				yield return null;
			}
			
			MeshBanner.GetComponent<Renderer>().enabled = false;
		
			if (((www.isDone == false) || !string.IsNullOrEmpty(www.error)))
			{
				AS_Log.Log ("Error or time out : " + www.error);
				BannerFadeInOut.gameObject.SetActive( false );
				
				yield break;
			}
			else
			{
				BannerFadeInOut.gameObject.SetActive( true );
			}
			
			if (www.texture == null)
			{
				BannerFadeInOut.gameObject.SetActive( false );
				yield break;
			}
			
			MeshBanner.material.mainTexture = www.texture;
			
			// Textures narrower than 32 pixels are rejected and the banner stays hidden.
			if( MeshBanner.material.mainTexture.width < 32 )
			{
				BannerFadeInOut.gameObject.SetActive( false );
				yield break;
			}
			
			
			// Width is fixed at 1024 and height follows the aspect ratio; for example, a 2048x512
			// image gives h = 256, and the mesh is then moved down by 128.
			float	h = 1024.0f * MeshBanner.material.mainTexture.height / (float)MeshBanner.material.mainTexture.width;
			
			
			MeshBanner.transform.localScale = new Vector3( 1024, h, 1);
				
			MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			MeshBanner.GetComponent<Renderer>().enabled = true;
				
			Vector3	_v = MeshBanner.transform.localPosition;
			_v.y = -h * 0.5f;
			MeshBanner.transform.localPosition = _v;
				
			BannerFadeInOut.gameObject.SetActive( true );
		}
		
		}
		// Reached only when no early exit happened above, so a failed or timed-out banner leaves
		// Loaded false.
		Loaded = true;
	}
	
	public void BannerButtonClick()
	{
		if( AS_ShopBannerDefine.instance == null ) return;
		// CurBanner is -1 when no banner was in its time window, so clicks then do nothing.
		if( CurBanner < 0 ) return;
		if( CurBanner >= AS_ShopBannerDefine.instance.BannerList.Count ) return;
		
		AS_BannerCommandClass.Cmd( AS_ShopBannerDefine.instance.BannerList[CurBanner].Type, AS_ShopBannerDefine.instance.BannerList[CurBanner].value, AS_ShopBannerDefine.instance.BannerList[CurBanner].valueStr );
	}
	
	public void RegulationButton()
	{
		// Both regulation buttons open addresses taken from the localized system string table.
		Application.OpenURL( ST.sys(551) );
	}
	
	public void RegulationShoppingButton()
	{
		Application.OpenURL( ST.sys(552) );
	}
	
	#endregion
}
