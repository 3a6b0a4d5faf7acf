/*
 * Drives the shop screen as a single live instance. CreateUI builds it from a prefab and sizes it
 * to the screen height. Show slides the available buttons in and loads a timed banner. Button
 * handlers record a pending action in Action, then open either a confirmation panel or a stamina
 * choice dialog. Confirming runs a server request coroutine that polls each frame, retries through
 * the reconnect prompt on timeout or parse failure, and refreshes the on-screen counters on
 * success. HideUI reverses the slide-in animation and then tells the main button bar that hiding
 * is complete.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Awake publishes this object through the static instance. OnDestroy and DestroyUI clear it, so
/// the callers in CreateUI and DestroyUI can test it for null to learn whether the shop exists.
/// </summary>
public class AS_ShopClass : MonoBehaviour
{
	[SerializeField]	public GameObject ShopLayer;
	[SerializeField]	private GameObject TitleLayer;
	[SerializeField]	private GameObject ConfirmLayer;
	[SerializeField]	private GameObject InfoLayer;
	[SerializeField]	private GameObject ExpandListLayer;
	[SerializeField]	private GameObject UseItemDialog;
	[SerializeField]	private GameObject BannerLayer;
	private UIFadeInOut ConfirmFadeInOut;
	private UIFadeInOut InfoFadeInOut;
	private UIFadeInOut BannerFadeInOut;
	/// <summary>
	/// Holds up to nine list buttons in display order. Awake fills the slots from the front, and
	/// feature flags decide how many are used. Every later loop skips the null slots at the end.
	/// </summary>
	private UIFadeInOut[] ButtonFadeInOut = new UIFadeInOut[9];
	private tk2dTextMesh TextMeshMagicStone;
	private tk2dTextMesh TextMeshGacha;
	private tk2dTextMesh TextMeshRevive;
	private tk2dTextMesh TextMeshStamina;
	public static AS_ShopClass instance;
	/// <summary>
	/// Set by the most recent button handler and read by ConfirmButton, so the confirm panel acts
	/// on whichever button opened it.
	/// </summary>
	private ACTION Action;
	private int ActionID;
	private int timestamp;
	private string ActionItem;
	/// <summary>
	/// Chosen in the stamina dialog and read again by SendClientRecoverStamina. A retry through
	/// RedoClientRecoverStamina therefore pays with the same resource.
	/// </summary>
	private bool UseTicket;
	/// <summary>
	/// Guards HideUI against running twice at once. Show and the end of HideUI reset it.
	/// </summary>
	private bool WaitFadeOut;
	private bool WaitChangeLayer;
	/// <summary>
	/// Resting y of the banner, computed in calcListLayerSize. HideUI and LoadBanner slide the
	/// banner between this value and 500 units below it.
	/// </summary>
	private float InfoHigt;
	/// <summary>
	/// Index into the shop banner list of the banner currently shown; -1 means none was chosen, and
	/// BannerButtonClick then ignores taps.
	/// </summary>
	private int CurBanner = -1;
	private tk2dSpriteCollectionData CollectionData;
	public int GetActionID()
	{
		return ActionID;
	}
	private enum ACTION
	{
		NONE,
		BUY,
		USE,
		STAMINA_RECOVER,
		ARENA_RECOVER,
		ADD_CHAR_LIMIT,
		ADD_FRIEND_LIMIT,
		ADD_ITEM_LIMIT,
		ADD_TEAM_LIMIT,
		ADD_EXPLORE_LIMIT
	}
	private void Awake()
	{
		instance = this; 
		// Finds the child layers by fixed paths under ShopLayer, so renaming a child in the prefab
		// breaks these lookups.
		TitleLayer = ShopLayer.transform.Find("Title").gameObject;
		InfoLayer = ShopLayer.transform.Find("Info").gameObject;
		InfoFadeInOut = InfoLayer.GetComponent<UIFadeInOut>();
		ExpandListLayer = ShopLayer.transform.Find("ExpandList").gameObject;
		ConfirmLayer = ShopLayer.transform.Find("Confirm").gameObject;
		ConfirmFadeInOut = ConfirmLayer.GetComponent<UIFadeInOut>();
		BannerLayer = ShopLayer.transform.Find("Banner").gameObject;
		BannerFadeInOut = BannerLayer.GetComponent<UIFadeInOut>();
		{
			int idx = 0;
			// The buy button always takes slot 0. The order of assignment here is the
			// top-to-bottom order Show uses. With every flag on, the count is 1 + 1 + 1 + 2 + 1 +
			// 2 + 1 = 9, which exactly fills the array, so adding another button needs a larger
			// array.
			ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BuyButton").GetComponent<UIFadeInOut>();
			
			if (AS_GlobalData.Instance.VIPEnabled) {
				ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find ("ScrollableArea/Content/BasicButton_7").GetComponent<UIFadeInOut> ();
				// Optional buttons are switched on only when their flag is set. Otherwise they
				// keep their prefab state and are never placed or animated.
				ButtonFadeInOut [idx - 1].gameObject.SetActive (true);
			}
			if (AS_GlobalData.Instance.buyQuestEnabled) {
				ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find ("ScrollableArea/Content/BasicButton_5").GetComponent<UIFadeInOut> ();
				ButtonFadeInOut [idx - 1].gameObject.SetActive (true);
			}
			ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_1").GetComponent<UIFadeInOut>();
			ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_2").GetComponent<UIFadeInOut>();
			if (AS_GlobalData.Instance.shopPartyTeamLimitEnabled) {
				ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find ("ScrollableArea/Content/BasicButton_6").GetComponent<UIFadeInOut> ();
				ButtonFadeInOut [idx - 1].gameObject.SetActive (true);
			}
			ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_4").GetComponent<UIFadeInOut>();
			ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_3").GetComponent<UIFadeInOut>();
			if (AS_GlobalData.Instance.newExploreEnabled) {
				ButtonFadeInOut[idx++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_8").GetComponent<UIFadeInOut>();
				ButtonFadeInOut [idx - 1].gameObject.SetActive (true);
			}
		}
		TextMeshMagicStone = InfoLayer.transform.Find("MagicStone").GetComponent<tk2dTextMesh>();
		TextMeshGacha = InfoLayer.transform.Find("Gacha").GetComponent<tk2dTextMesh>();
		TextMeshRevive = InfoLayer.transform.Find("Revive").GetComponent<tk2dTextMesh>();
		TextMeshStamina = InfoLayer.transform.Find("Stamina").GetComponent<tk2dTextMesh>();
		UseItemDialog = ShopLayer.transform.Find("UseItemDialog").gameObject;
	}
	void Start()
	{
		// Text2 is wrapped by StringCommand.LimitMultiLine with a limit of 17.
		UseItemDialog.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys(193);
		UseItemDialog.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(194), 17);
		StartCoroutine (LoadCollectionData());
	}
	IEnumerator LoadCollectionData(){
		// shop texts
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ShopLayer, AS_Define.GetLocalizationPath() + "/UI/ShopTextSpriteCollection", false);
		while(loader.Loaded == false){
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset();
		if (CollectionData != null){
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "title_shop" );
			AS_EditorSetSprite.SetSprite(ConfirmLayer, "Text", CollectionData, "PerConsume");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BasicButton_1/ButtonGraphic/Sprite", CollectionData, "bu-recover_stamina");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BasicButton_2/ButtonGraphic/Sprite", CollectionData, "bu-extend_follower");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BasicButton_3/ButtonGraphic/Sprite", CollectionData, "bu-extend_friend");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BasicButton_4/ButtonGraphic/Sprite", CollectionData, "bu-extend_item");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BuyButton/ButtonGraphic/Sprite", CollectionData, "bu-buycube");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BasicButton_5/ButtonGraphic/Sprite", CollectionData, "bu-open_spquest");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BasicButton_6/ButtonGraphic/Sprite", CollectionData, "bu-extend_team");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "ScrollableArea/Content/BasicButton_8/ButtonGraphic/Sprite", CollectionData, "bu-extend_explore");
			AS_EditorSetSprite.SetSprite(ExpandListLayer, "InfoButton/ButtonGraphic/Text", CollectionData, "bu_detail2");
			AS_EditorSetSprite.SetSprite(InfoLayer, "BG/Text1", CollectionData, "text_magiccube");
			AS_EditorSetSprite.SetSprite(InfoLayer, "BG/Text2", CollectionData, "text_ticket");
			AS_EditorSetSprite.SetSprite(InfoLayer, "BG/Text3", CollectionData, "text_continueitem");
			AS_EditorSetSprite.SetSprite(InfoLayer, "BG/Text4", CollectionData, "text_staminafruit");
			AS_EditorSetSprite.SetSprite(UseItemDialog, "ItemButton/ButtonGraphic/Text", CollectionData, "text_staminafruit");
			AS_EditorSetSprite.SetSprite(UseItemDialog, "MagicStoneButton/ButtonGraphic/Text", CollectionData, "text_magiccube");
		}
		
		// common buttons
		loader = AS_AssetsBundleCollectionDataClass.Load(ShopLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while(loader.Loaded == false){
			yield return null;
		}
		if (loader.Data != null){
			AS_EditorSetSprite.SetSprite(ConfirmLayer, "OKButton/ButtonGraphic/Text", loader.Data, "YES");
			AS_EditorSetSprite.SetSprite(ConfirmLayer, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
			AS_EditorSetSprite.SetSprite(UseItemDialog, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
		}
		loader.Reset();
	}
	private void OnDestroy(){
		instance = null;
	}
	public static void CreateUI()
	{
		// Unity runs Awake during Instantiate when the object is active, so AS_ShopClass.Awake has
		// already set instance before calcListLayerSize is called here. The object is deactivated
		// afterwards and stays hidden until Show.
		if (instance == null) {
			GameObject pre = (GameObject)Resources.Load ("UIPrefabs/ShopLayer", typeof(GameObject));
			GameObject go = (GameObject)GameObject.Instantiate (pre);
			go.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform; 
			go.transform.localPosition = pre.transform.localPosition;
			instance.calcListLayerSize ();
			go.SetActive (false);
		}
	}
	public static void DestroyUI()
	{
		if (instance != null) {
			// Destroys the whole ShopLayer and clears instance at once, so a later CreateUI builds
			// a new one.
			GameObject.Destroy (instance.ShopLayer);
			instance = null;
		}
	}
	/// <summary>
	/// Adapts the list, scroll area and banner to the UI height, taking 1920 as the reference.
	/// Every 300 units of lost height shifts each value by the amount given below.
	/// </summary>
	private void calcListLayerSize(){
		int HightUI = ScreenCmd.HightUI ();
		
		Vector3 _scale = ExpandListLayer.transform.localPosition;
		// Example: HightUI 1920 gives y = 160, and HightUI 1620 gives 160 - 300*160/300 = 0.
		_scale.y = 160f - (1920 - HightUI) * 160f / 300f;
		ExpandListLayer.transform.localPosition = _scale;
		Transform tf = ExpandListLayer.transform.Find ("ScrollableArea/Masks/BottomMask");
		_scale = tf.localPosition;
		// The bottom mask rises as the screen shortens. At 1920 it sits at y = -1.13, and at 1620
		// at -1.13 + 0.33 = -0.8. Its absolute value becomes the visible scroll length.
		_scale.y = -1.13f + (1920 - HightUI) * 0.33f / 300f;
		tf.localPosition = _scale;
		tk2dUIScrollableArea sa = ExpandListLayer.transform.Find ("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		sa.VisibleAreaLength = Math.Abs (_scale.y);
		BoxCollider bColider = sa.GetComponent<BoxCollider> ();
		_scale = bColider.size;
		_scale.y = sa.VisibleAreaLength;
		bColider.size = _scale;
		_scale = bColider.center;
		// Setting the center to minus half the height makes the collider extend downward from the
		// top of the scroll area, covering exactly the visible part.
		_scale.y = bColider.size.y * -0.5f;
		bColider.center = _scale;
		
		// Banner resting y: -170 at a height of 1920, and -170 + 160 = -10 at 1620.
		InfoHigt = -170f - (1920 - HightUI) * -160f / 300f;
		_scale = BannerLayer.transform.localPosition;
		_scale.y = InfoHigt;
		BannerLayer.transform.localPosition = _scale;
		
		// The scrollbar is the visible length minus 0.175 for its end margins. Its background
		// sprite dimensions are set to that length times 1000, and its collider is anchored at the
		// top like the scroll area's.
		sa.scrollBar.scrollBarLength = sa.VisibleAreaLength - 0.05f - 0.125f;
		tk2dSlicedSprite slicedSprite = sa.scrollBar.transform.Find ("Background").GetComponent<tk2dSlicedSprite> ();
		Vector2 _d = slicedSprite.dimensions;
		_d.y = sa.scrollBar.scrollBarLength * 1000;
		slicedSprite.dimensions = _d;
		bColider = sa.scrollBar.gameObject.GetComponent<BoxCollider> ();
		_scale = bColider.size;
		_scale.y = sa.scrollBar.scrollBarLength;
		bColider.size = _scale;
		_scale = bColider.center;
		_scale.y = bColider.size.y * -0.5f;
		bColider.center = _scale;
	}
	/// <summary>
	/// Resets WaitFadeOut so that a HideUI cut short by deactivation cannot block the next hide,
	/// then fills the counters from global data.
	/// </summary>
	public void Show()
	{
		WaitFadeOut = false;
		ShopLayer.SetActive(true);
		InfoLayer.SetActive(false);
		ExpandListLayer.SetActive(true);
		UseItemDialog.SetActive(false);
		
		TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		TextMeshGacha.text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();
		TextMeshRevive.text = AS_GlobalData.Instance.systemItem.continueTicket.ToString();
		TextMeshStamina.text = AS_GlobalData.Instance.systemItem.staminaTicket.ToString();
		AS_BackBarClass.Show (TitleLayer);
		
		// Move From Right to left
		Vector3 _position = new Vector3 ();
		int iCount = 0;
		// Parks every used button at x = 1.6, where ShowEfect's slide starts, and stacks them 0.15
		// apart. Only non-null slots advance iCount, so the stacking has no gaps.
		for (int i = 0; i < ButtonFadeInOut.Length; i++) {
			if (ButtonFadeInOut [i] == null) {
				continue;
			}
			_position = ButtonFadeInOut[i].transform.localPosition;
			_position.y = -0.2085834f - 0.15f * iCount;
			_position.x = 1.6f;
			ButtonFadeInOut[i].transform.localPosition = _position;
			++iCount;
		}
		// Set scroll height
		tk2dUIScrollableArea sa = ExpandListLayer.transform.Find ("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		// _position still holds the last button placed, so the content length is the depth of the
		// lowest button plus 0.2. Example: six buttons put the last at -0.2085834 - 0.75, about
		// -0.959, so the content length is about 1.159.
		sa.ContentLength = Math.Abs(_position.y) + 0.2f;
		if (AS_GlobalData.Instance.buyQuestEnabled) {
			StartCoroutine (LoadBuyQuestIcon ());
		}
		StartCoroutine(ShowEfect());
		ClientLoadBanner ();
	}
	/// <summary>
	/// Slides each button from x 1.6 to 0.5, starting them 0.065 s apart so they arrive in a
	/// cascade.
	/// </summary>
	IEnumerator ShowEfect()
	{
		for (int i = 0; i < ButtonFadeInOut.Length; i++) {
			if (ButtonFadeInOut [i] == null) {
				continue;
			}
			ButtonFadeInOut[i].MoveEffect(1.6f, 0.5f, UIFadeInOut.DefSpeed, true);
			yield return new WaitForSeconds(0.065f);
		}	
	}
	public void Hide()
	{
		// An open age confirmation dialog is closed first, so the shop closes only on a later
		// Hide.
		if (AS_AgeConfirmClass.instance != null) {
			AS_AgeConfirmClass.instance.Hide (); 
		} else {
			StartCoroutine (HideUI ());
		}
	}
	IEnumerator HideUI()
	{
		if (WaitFadeOut) {
			yield break;
		}
		WaitFadeOut = true;
		ConfirmLayer.SetActive(false);
		AS_BackBarClass.Hide();
		InfoLayer.SetActive(false);
		// Sends the banner 500 units below its resting y. The buttons then leave to the right with
		// the same 0.065 s stagger used when they came in.
		BannerFadeInOut.MoveEffectV(InfoHigt,-500f + InfoHigt,UIFadeInOut.DefSpeed,false);
		
		for (int i = 0; i < ButtonFadeInOut.Length; i++) {
			if (ButtonFadeInOut [i] == null) {
				continue;
			}
			ButtonFadeInOut[i].MoveEffect(0.5f, 1.6f, UIFadeInOut.DefSpeed, true);
			yield return new WaitForSeconds(0.065f);
		}
		// Waits only on the highest-index used button, because it started moving last. The break
		// stops after the first non-null slot found from the end.
		for (int i = ButtonFadeInOut.Length - 1; i >= 0; --i) {
			if (ButtonFadeInOut [i] == null) {
				continue;
			}
			while (ButtonFadeInOut[i].IsMoveEnd () == false) {
				yield return null;
			}
			break;
		}
		WaitFadeOut = false;
		// TitleLayer is put back under ShopLayer so that deactivating ShopLayer hides it as well.
		TitleLayer.transform.parent = ShopLayer.transform;
		ShopLayer.SetActive(false);
		AS_MainButtonBarClass.instance.HideComplete ();
	}
	
	public void BuyButtonClick()
	{
		AS_Localization loc = AS_ProjectSetting.Instance.localization;
		// In the KOREA localization, AgeConfirm 0 first asks for an age group. Values 1 and 2 cap
		// TotalExpense at 5000 and 30000. Example: a total of 6000 is blocked under 1 but passes
		// under 2. Any other value, and every other localization, goes straight to the shop.
		if (loc == AS_Localization.KOREA) {
			switch(AS_GlobalData.Instance.AgeConfirm)
			{
			case 0:
				AS_AgeConfirmClass.CreateUI();
				AS_AgeConfirmClass.instance.ShowChooseAge();
				return;
			
			case 1:
				if(AS_GlobalData.Instance.TotalExpense > 5000){
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
			case 2:
				if(AS_GlobalData.Instance.TotalExpense > 30000){
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
			}
		}
		
		AS_MainButtonBarClass.instance.ToShopGoogle();
	}
	public void HPButton()
	{
		// A full stamina bar is rejected here, before the dialog that offers either an item or
		// magic stones opens.
		if (AS_GlobalData.Instance.playerData.stamina >= AS_GlobalData.Instance.playerData.maxStamina)
		{
			AS_MessageClass.ShowSys(605);
			return;
		}
		ShowUseItemDialog ();
	}
	
	public void ArenaButton()
	{
		// Each limit handler checks the magic stone balance, records the action, and shows its
		// cost in the confirm panel. Nothing is spent until ConfirmButton runs.
		if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = ACTION.ARENA_RECOVER;
		ActionID = 2;
		ShowConfirm(ST.sys(1001), ST.sys(1003), string.Empty, 1);
	}
	
	public void CharButton()
	{
		if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = ACTION.ADD_CHAR_LIMIT;
		ActionID = 3;		
		
		ShowConfirm(
			ST.sys(1001), 
			ST.sys(1004), 
			string.Format(ST.sys(1007), AS_GlobalData.Instance.playerData.characterListLimit), 1);
	}
		
	public void FriendButton()
	{
		if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = ACTION.ADD_FRIEND_LIMIT;
		ActionID = 4;
		
		// The current friend limit is shown as the base limit plus what has already been bought in
		// the shop.
		int val = AS_GlobalData.Instance.playerData.friendListLimit + AS_GlobalData.Instance.playerData.shopFriendLimit;
		ShowConfirm(
			ST.sys(1001), 
			ST.sys(1005), 
			string.Format(ST.sys(1007), val), 1);
	}
	
	public void ItemButton()
	{
		if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = ACTION.ADD_ITEM_LIMIT;
		ActionID = 5;	
		
		ShowConfirm(
			ST.sys(1001), 
			ST.sys(1006), 
			string.Format(ST.sys(1007), AS_GlobalData.Instance.playerData.itemListLimit), 1);
	}
	
	public void PartyTeamButton()
	{
		// Requires at least 3 stones and shows 3 as the cost. The message reports the current
		// number of parties.
		if (AS_GlobalData.Instance.playerData.totalMagicStone < 3)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = ACTION.ADD_TEAM_LIMIT;
		ActionID = 6;	
		
		ShowConfirm(
			ST.sys(1001), 
			ST.sys(1026), 
			string.Format(ST.sys(1027), AS_GlobalData.Instance.partyData.Count), 3);
	}
		
	public void ExploreButton()
	{
		// The affordability check uses TeamLimitPrice from the explore table. The message shows
		// the limit that results after buying, for example exploreLimit 3 is shown as 4.
		if (AS_GlobalData.Instance.playerData.totalMagicStone < MS_Explore2Table.Instance().TeamLimitPrice)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}

		int iLimit = AS_GlobalData.Instance.playerData.exploreLimit + 1;

		Action = ACTION.ADD_EXPLORE_LIMIT;
		ActionID = 6;	
		
		ShowConfirm(
			ST.sys(1001), 
			ST.sys(1037), 
			string.Format(ST.sys(1038), iLimit), 5);
	}
	
	/// <summary>
	/// msg2 is wrapped by LimitMultiLine with a limit of 19. use is printed as the cost shown on
	/// the panel.
	/// </summary>
	private void ShowConfirm(string msg1, string msg2, string msg3, int use = 1)
	{	
		ConfirmFadeInOut.ScaleEffect( 0.2f, 1.15f, 5f, false );
		ConfirmLayer.transform.Find("Text_2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(msg2,19);
		ConfirmLayer.transform.Find("Text_3").GetComponent<TextMesh>().text = msg3;
		ConfirmLayer.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = use.ToString();
		
		ConfirmLayer.SetActive(true);
	}
	
	public void ConfirmCloseButton()
	{
		ConfirmLayer.SetActive(false);
	}
	
	/// <summary>
	/// Hides the panel, then sends the request that matches the stored Action. USE and
	/// ARENA_RECOVER only write a log line.
	/// </summary>
	public void ConfirmButton()
	{
		ConfirmLayer.SetActive(false);
		
		if (Action == ACTION.USE)
		{
			AS_Log.Log("USE ITEM");			
		}
		else if (Action == ACTION.STAMINA_RECOVER){
			AS_Log.Log("STAMINA_RECOVER");
			ClientRecoverStamina();		
		}
		else if (Action == ACTION.ARENA_RECOVER){
			AS_Log.Log("ARENA_RECOVER");
		}
		else if (Action == ACTION.ADD_CHAR_LIMIT){
			AS_Log.Log("ADD_CHAR_LIMIT");
			ClientAddCharLimit();
		}
		else if (Action == ACTION.ADD_FRIEND_LIMIT){
			AS_Log.Log("ADD_FRIEND_LIMIT");		
			ClientAddFriendLimit();
		}
		else if (Action == ACTION.ADD_ITEM_LIMIT){
			AS_Log.Log("ADD_ITEM_LIMIT");
			ClientAddItemLimit();
		}
		else if (Action == ACTION.ADD_TEAM_LIMIT){
			AS_Log.Log("ADD_TEAM_LIMIT");
			ClientAddTeamLimit();
		}
		else if (Action == ACTION.ADD_EXPLORE_LIMIT){
			AS_Log.Log("ADD_EXPLORE_LIMIT");
			ClientAddExploreLimit();
		}
	}
	public void ButtonBack()
	{
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	/// <summary>
	/// Each Client method shows the connecting message and calls AS_Client.NewSeqNo before starting
	/// its request. The matching Redo method, passed to ReConnecting, restarts the request without
	/// calling NewSeqNo.
	/// </summary>
	public void ClientAddCharLimit()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientAddCharLimit());
	}
	public void RedoClientAddCharLimit()
	{
		StartCoroutine(SendClientAddCharLimit());
	}
	IEnumerator SendClientAddCharLimit()
	{
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "unitexpand");
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "cubeuse");

		AS_ClientAddCharLimit command = new AS_ClientAddCharLimit();
		command.Execute();
		// Polls once per frame until CheckReply succeeds. A timeout hands control to the reconnect
		// prompt and ends this coroutine, so the prompt's callback is the only path that
		// continues.
		do {
			yield return null;
			if (command.IsTimeout ()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddCharLimit, null);
				yield break;
			}
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		// On a parse failure the connecting message is shown again because it was hidden just
		// above, and the same request can be retried.
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddCharLimit, null);
			yield break;
		}
		
		// On success only the magic stone counter is refreshed from global data. On failure the
		// server's promptMsg is shown.
		if (command.result == true) {
			AS_MessageClass.ShowSys(607);
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		}else{
			AS_MessageClass.Show (command.promptMsg);
			AS_Log.Error("AS_ClientAddCharLimit Fail");
		}
	}
	
	public void ShowUseItemDialog()
	{
		UseItemDialog.SetActive(true);
		UseItemDialog.GetComponent<UIFadeInOut>().ScaleEffect (0.2f, false);
		
		// Counts of 100 or more are shown as "99+", so 150 is shown as "(99+)" and 42 as "(42)".
		string str = AS_GlobalData.Instance.playerData.totalMagicStone < 100 ? AS_GlobalData.Instance.playerData.totalMagicStone.ToString() : "99+";
		UseItemDialog.transform.Find("MagicStoneButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + str + ")";

		str = AS_GlobalData.Instance.systemItem.staminaTicket < 100 ? AS_GlobalData.Instance.systemItem.staminaTicket.ToString() : "99+";
		UseItemDialog.transform.Find("ItemButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + str + ")";
	}
	
	public void StaminaCancel()
	{
		UseItemDialog.SetActive(false);
	}
	
	/// <summary>
	/// Both stamina options check again that stamina is not full and that the chosen resource is
	/// available. They set UseTicket and confirm through a message dialog whose callback starts
	/// ClientRecoverStamina.
	/// </summary>
	public void StaminaUseItem()
	{
		if (AS_GlobalData.Instance.playerData.stamina >= AS_GlobalData.Instance.playerData.maxStamina)
		{
			AS_MessageClass.ShowSys(605);
			return;
		}
		
		if (AS_GlobalData.Instance.systemItem.staminaTicket <= 0)
		{
			AS_MessageClass.ShowSys(926);
			return;
		}
		
		UseTicket = true;
		UseItemDialog.SetActive(false);
		
		AS_MessageDialogClass.Show(ST.sys(925), ClientRecoverStamina, null, false);
	}
	
	public void StaminaUseMagicStone()
	{
		if (AS_GlobalData.Instance.playerData.stamina >= AS_GlobalData.Instance.playerData.maxStamina)
		{
			AS_MessageClass.ShowSys(605);
			return;
		}
		
		if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		
		UseTicket = false;
		UseItemDialog.SetActive(false);
		
		AS_MessageDialogClass.Show(ST.sys(608), ClientRecoverStamina, null, false);
	}
	
	public void ClientRecoverStamina()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientRecoverStamina());
	}
	public void RedoClientRecoverStamina()
	{
		StartCoroutine(SendClientRecoverStamina());
	}
	IEnumerator SendClientRecoverStamina()
	{
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "staminarecover");
		// The cube-use statistic is sent only when magic stones pay for the recovery.
		if (UseTicket == false) {
			AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "cubeuse");
		}
		AS_ClientRecoverStamina command = new AS_ClientRecoverStamina();
		command.Execute (UseTicket);
		do {
			yield return null;
			if (command.IsTimeout ()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientRecoverStamina, null);
				yield break;
			}
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientRecoverStamina, null);
			yield break;
		}
		
		if (command.result == true) {
			// Either balance may have changed depending on UseTicket, so both the stone and
			// stamina-ticket counters are refreshed.
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			TextMeshStamina.text = AS_GlobalData.Instance.systemItem.staminaTicket.ToString();
			AS_MessageClass.ShowSys(604);
		}else{
			AS_Log.Error("AS_ClientRecoverStamina Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
	}

	
	public void ClientAddItemLimit()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientAddItemLimit());
	}
	public void RedoClientAddItemLimit()
	{
		StartCoroutine(SendClientAddItemLimit());
	}
	IEnumerator SendClientAddItemLimit()
	{
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "Itemexpand");
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "cubeuse");

		AS_ClientAddItemLimit command = new AS_ClientAddItemLimit();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout ()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddItemLimit, null);
				yield break;
			}
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddItemLimit, null);
			yield break;
		}
		
		if (command.result == true) {
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			AS_MessageClass.ShowSys(1015);
		}else{
			AS_MessageClass.Show (command.promptMsg);
			AS_Log.Error("AS_ClientAddItemLimit Fail");
		}
	}
	
	public void ClientAddFriendLimit()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientAddFriendLimit());
	}
	public void RedoClientAddFriendLimit()
	{
		StartCoroutine(SendClientAddFriendLimit());
	}
	IEnumerator SendClientAddFriendLimit()
	{
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "friendexpand");
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "cubeuse");

		AS_ClientAddFriendLimit command = new AS_ClientAddFriendLimit();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout ()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddFriendLimit, null);
				yield break;
			}
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddFriendLimit, null);
			yield break;
		}
		
		if (command.result == true) {
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			AS_MessageClass.ShowSys(1016);
		}else{
			AS_MessageClass.Show (command.promptMsg);
			AS_Log.Error("AS_ClientAddFriendLimit Fail");
		}
	}
	
	public void ClientAddTeamLimit()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientAddTeamLimit());
	}
	public void RedoClientAddTeamLimit()
	{
		StartCoroutine(SendClientAddTeamLimit());
	}
	/// <summary>
	/// Unlike the other limit requests, the team and explore requests send no statistics events.
	/// Their flow is otherwise the same.
	/// </summary>
	IEnumerator SendClientAddTeamLimit()
	{
		AS_ClientAddTeamLimit command = new AS_ClientAddTeamLimit();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout ()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddTeamLimit, null);
				yield break;
			}
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddTeamLimit, null);
			yield break;
		}
		
		if (command.result == true) {
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			AS_MessageClass.ShowSys(1028);
		}else{
			AS_MessageClass.Show (command.promptMsg);
			AS_Log.Error("AS_ClientAddItemLimit Fail");
		}
	}
	
	public void ClientAddExploreLimit()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientAddExploreLimit());
	}
	public void RedoClientAddExploreLimit()
	{
		StartCoroutine(SendClientAddExploreLimit());
	}
	IEnumerator SendClientAddExploreLimit()
	{
		AS_ClientAddExploreLimit command = new AS_ClientAddExploreLimit();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout ()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddExploreLimit, null);
				yield break;
			}
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddExploreLimit, null);
			yield break;
		}
		
		if (command.result == true) {
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			AS_MessageClass.ShowSys(1039);
		}else{
			AS_MessageClass.Show (command.promptMsg);
			AS_Log.Error("AS_ClientAddExploreLimit Fail");
		}
	}
	
	public void BuyQuestButton()
	{
		AS_MainButtonBarClass.instance.ToShopQuest (false);
	}
	
	IEnumerator LoadBuyQuestIcon(){
		// Icon 9 is fixed. The renderer stays hidden until a texture is found, first from the
		// asset bundle and then from Resources as a fallback. If neither supplies one, the icon
		// stays hidden.
		int icon = 9;
		Transform IconQuest = ExpandListLayer.transform.Find ("ScrollableArea/Content/BasicButton_5/ButtonGraphic/Icon");
		MeshRenderer MeshIcon = IconQuest.GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.GetComponent<Renderer>().enabled = false;
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon (icon, false);
		while(obj.Loaded == false){
			yield return null;
		}
		MeshIcon.material.mainTexture = obj.texture;
		if (MeshIcon.material.mainTexture == null) {
			MeshIcon.material.mainTexture = (Texture)Resources.Load("QuestIcon/QuestIcon_" + icon, typeof(Texture));
		}
		if (MeshIcon.material.mainTexture != null) {
			MeshIcon.GetComponent<Renderer>().enabled = true;
			// The quad is scaled to 1.2 times the texture's pixel size, so a 100x80 texture gives
			// a scale of 120x96.
			float w = MeshIcon.material.mainTexture.width * 1.2f;
			float h = MeshIcon.material.mainTexture.height * 1.2f;
			IconQuest.transform.localScale = new Vector3(w, h, 1);
			UIEffectColor uiEffectColor = IconQuest.GetComponent<UIEffectColor> ();
			if (uiEffectColor != null) {
				// Fades the icon's alpha from 0 to 1 over 0.25 s when the component is present.
				uiEffectColor.ColorStart.a = 0;
				uiEffectColor.ColorEnd.a = 1;
				uiEffectColor.LifeTime = 0.25f;
				uiEffectColor.ReStart();
			}
		}
	}
	
	public void VIPStatusButton()
	{
		AS_MainButtonBarClass.instance.ToVIPStatus();
	}
	
	public void InfoButtonClick()
	{
		InfoLayer.SetActive(true);
		InfoFadeInOut.ScaleEffect(0.2f, false);
	}
	
	public void InfoBGButtonClick()
	{
		InfoLayer.SetActive(false);
	}
	
	public void BannerButtonClick()
	{
		// Ignores taps when no banner list exists or CurBanner is outside it, which includes the
		// -1 state left when no banner is active.
		if (AS_ShopBannerDefine.instance == null) {
			return;
		}
		if (CurBanner < 0) {
			return;
		}
		if (CurBanner >= AS_ShopBannerDefine.instance.BannerList.Count){
			return;
		}
		AS_BannerCommandClass.Cmd(
			AS_ShopBannerDefine.instance.BannerList[CurBanner].Type, 
			AS_ShopBannerDefine.instance.BannerList[CurBanner].value,
			AS_ShopBannerDefine.instance.BannerList[CurBanner].valueStr);
	}
	
	private void ClientLoadBanner()
	{
		StartCoroutine(LoadBanner());
	}
	
	/// <summary>
	/// Picks a banner, downloads any missing image files, then loads the chosen file from disk and
	/// slides it in. The banner stays inactive whenever no valid image results.
	/// </summary>
	IEnumerator LoadBanner()
	{
		if (AS_ShopBannerDefine.instance == null) {
			yield break;
		}
		
		BannerLayer.SetActive (false);
		MeshRenderer MeshBanner = BannerLayer.transform.Find ("Banner").GetComponent<MeshRenderer> ();
		MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

		List<string> filenameList = new List<string>();

		string filename = "banner-e_20140606_01.png";
		CurBanner = -1;
		// Local time shifted by serverTSOffset seconds, so the banner window is judged against the
		// adjusted clock.
		DateTime TimeNow = System.DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		string url = Application.persistentDataPath + "/Image/";
		// Outside KOREA, the first banner whose window contains the current time is chosen. In
		// KOREA the default filename is kept and CurBanner stays -1.
		if (AS_ProjectSetting.Instance.localization != AS_Localization.KOREA) {
			for (int i = 0; i < AS_ShopBannerDefine.instance.BannerList.Count; ++i){
				AS_BannerDefine banner;
				banner = AS_ShopBannerDefine.instance.BannerList[i];
				// A failed TryParseExact leaves DateTime.MinValue. An unparsable end time
				// therefore fails TimeNow < endTime, and that banner is never chosen.
				DateTime startTime;	DateTime.TryParseExact(banner.startTime, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out startTime);
				DateTime endTime;	DateTime.TryParseExact(banner.endTime, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out endTime);
				if (startTime < TimeNow && TimeNow < endTime){
					CurBanner = i;
					filename = AS_ShopBannerDefine.instance.BannerList[i].name;
					break;
				}
			}
			if(!string.IsNullOrEmpty(filename) && !File.Exists(url + filename)){
				filenameList.Add (filename);
			}
		}
		// Each shop goods banner is downloaded in the same pass, but only when it is missing from
		// the Image folder.
		for(int r = 0; r < AS_ShopDefine.instance.GoodsList.Length; ++r){
			string goodsBanner = AS_ShopDefine.instance.GoodsList[r].banner.name;
			if(!string.IsNullOrEmpty(goodsBanner) && !File.Exists(url + goodsBanner)){
				filenameList.Add (goodsBanner);
			}
		}
		if(filenameList.Count > 0){
			AS_ConnectingMsgClass.Show();
		}
		// Files are downloaded one at a time. Any timeout or parse failure restarts LoadBanner
		// from the top through ClientLoadBanner, which builds the list of missing files again.
		for (int i = 0; i < filenameList.Count; ++i) {
			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute(filenameList[i]);
			do {
				yield return null;
				if (command.IsTimeout ()) {
					AS_ConnectingMsgClass.ReConnecting(ClientLoadBanner, null);
					yield break;
				}
			} while(!command.CheckReply());
			
			if (command.ParseError())
			{
				AS_Log.Error("Parse Reply Fail");
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(ClientLoadBanner, null);
				yield break;
			}
		}
		if(filenameList.Count > 0){
			AS_ConnectingMsgClass.hide();
		}
		
		// A missing file, for example when the download produced none, leaves the banner inactive.
		// In the editor a third slash is added to the file URL.
		if (File.Exists(url + filename)){
			if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor){
				url = "file:///" + url + filename; 
			}else{
				url = "file://" + url + filename; 	
			}
			WWW www = new WWW(url);
			float elapsedTime = 0.0f;
			// Waits until the read finishes or until the accumulated frame time exceeds
			// DEFAULT_READ_TIMEOUT, then checks for completion and errors.
			while(!www.isDone) {
				elapsedTime += Time.deltaTime;
				if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) {
					//time out!
					break;
				}
				yield return null;
			}
			MeshBanner.GetComponent<Renderer>().enabled = false;
			if (!www.isDone || !string.IsNullOrEmpty(www.error)) {
				AS_Log.Log ("Error or time out : " + www.error);
				BannerFadeInOut.gameObject.SetActive (false);
				yield break;
			}
			BannerFadeInOut.gameObject.SetActive (true);
			if (www.texture == null) {
				BannerFadeInOut.gameObject.SetActive (false);
				yield break;
			}
			MeshBanner.material.mainTexture = www.texture;
			// Textures narrower than 32 pixels are rejected and the banner is hidden.
			if (MeshBanner.material.mainTexture.width < 32) {
				BannerFadeInOut.gameObject.SetActive (false);
				yield break;			
			}
			// The width is fixed at 1024 and the height keeps the aspect ratio, so a 512x128 image
			// gives 1024x256.
			float h = 1024.0f * MeshBanner.material.mainTexture.height / MeshBanner.material.mainTexture.width;
			MeshBanner.transform.localScale = new Vector3(1024, h, 1);
			MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			MeshBanner.GetComponent<Renderer>().enabled = true;
			BannerFadeInOut.gameObject.SetActive (true);
			// Slides up from 500 units below to InfoHigt, the reverse of the move in HideUI.
			BannerFadeInOut.MoveEffectV(-500f + InfoHigt, InfoHigt,UIFadeInOut.DefSpeed,true);
		}
	}
}
