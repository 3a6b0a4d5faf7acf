/*
 * Shows a reward popup, either as one centred reward (the Single layer) or as a scrolling list of
 * reward rows (the Multi layer). The static Show overloads create the dialog through CreateUI when
 * needed, activate it, and start a coroutine. That coroutine waits for the localized sprite
 * collection, and for lists also for the scale animation, before it fills in entries. Single
 * rewards go through SetDeital, which switches on children of ResourceSingle. List rows come from
 * AddDeital, which clones DummyFrame and ResourceMulti pieces and tracks them in PresentList.
 * OKButtonClick, reached from the OK button or the back button, tears everything down and may show
 * achievements, and OnDestroy re-sorts characters when a character reward was shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PresentDialogClass : MonoBehaviour
{
	/// <summary>
	/// Scale animation component on this object; Show starts it with ScaleEffect, and the list
	/// coroutines wait on IsScaleEnd before adding rows.
	/// </summary>
	private UIFadeInOut DlgFadeInOut;
	
	/// <summary>
	/// Title text inside the Single layer, hidden in Awake until SetMsg fills it, so it only
	/// appears with the single layout.
	/// </summary>
	private TextMesh			TextMesshTitle;
	
	private GameObject			SingleLayer;
	private GameObject			MultiLayer;
	/// <summary>
	/// Its ContentLength is recomputed after each list layout so scrolling covers every row.
	/// </summary>
	private tk2dUIScrollableArea ScrollAreaClass;
	/// <summary>
	/// Row prototype for the list layout; AddDeital clones it once per reward into the same parent,
	/// and each clone is set active.
	/// </summary>
	private GameObject			DummyFrame;
	/// <summary>
	/// Holds the named pieces (Point, MagicStone, Icon, Item, Ticket, TicketEx, Energy, Quest) that
	/// CreadResource clones into list rows.
	/// </summary>
	private GameObject			ResourceMulti;
		
	/// <summary>
	/// Count text of the single layout; each SetDeital call overwrites it.
	/// </summary>
	private tk2dTextMesh		TextMeshCountSingle;
	
	/// <summary>
	/// Parent of the single-layout pieces; SetDeital turns one on per reward and OKButtonClick
	/// turns them off.
	/// </summary>
	private GameObject			ResourceSingle;
	
		
	/// <summary>
	/// Row clones of the list layout, in display order; a row's index sets its vertical position.
	/// </summary>
	private List<GameObject>	PresentList = new List<GameObject>();

	private bool FdPoint;
	
	private bool Loading;
	
	private AS_BackButtonClass 	BackButtonChecker;
	/// <summary>
	/// Null until the first load in LoadCollectionData completes; every coSetData coroutine polls
	/// until it is non-null.
	/// </summary>
	private tk2dSpriteCollectionData CollectionData;
	
	private bool isLoadItem = true;
	
	/// <summary>
	/// Set whenever a character reward is shown, so OnDestroy knows to re-sort characters.
	/// </summary>
	private bool isDirtyChar;
	
	/// <summary>
	/// Single live dialog, assigned in Awake and cleared by DestroyUI and OnDestroy; the static
	/// Show, SetMsg and SetPos methods all go through it.
	/// </summary>
	public static AS_PresentDialogClass instance;
	
	void Awake()
	{
		// The static methods read instance right after CreateUI, so they depend on this assignment
		// happening during Instantiate.
		instance = this;

		DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
		
		// These child paths must exist in the prefab; Transform.Find returns null otherwise, and
		// the .gameObject access would throw here.
		SingleLayer = transform.Find("Single").gameObject;
		MultiLayer = transform.Find("Multi").gameObject;
		ScrollAreaClass = MultiLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		DummyFrame = MultiLayer.transform.Find("ScrollableArea/Content/Dummy").gameObject;
		ResourceMulti = MultiLayer.transform.Find("ScrollableArea/Content/DummyResource").gameObject;
		
		TextMeshCountSingle = SingleLayer.transform.Find("Dummy/Count").GetComponent<tk2dTextMesh>();
		ResourceSingle = SingleLayer.transform.Find("DummyResource").gameObject;
		
		TextMesshTitle = (SingleLayer.transform.Find("Title")).GetComponent<TextMesh>();
		TextMesshTitle.gameObject.SetActive(false);
		
		// Both layouts start hidden; each SetData chooses which one to show.
		SingleLayer.SetActive(false);
		MultiLayer.SetActive(false);
		
		Loading = false;
			
	}
	
	void Start()
	{
		// Start only runs once the dialog is active, so the sprite load begins after the first
		// Show activates it.
		StartCoroutine(LoadCollectionData());
	}
	
	/// <summary>
	/// Runs two sequential loads. The first one's data is kept in CollectionData and labels both
	/// layouts. The second only supplies the OK button text and is not kept.
	/// </summary>
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(
			gameObject, AS_Define.GetLocalizationPath()+"/UI/PresentTextSpriteCollection", false);
		while (!loader.Loaded) yield return null;
		
		// Data is read before loader.Reset(), and the coSetData coroutines use this assignment as
		// their start signal.
		CollectionData = loader.Data;
		loader.Reset();
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(MultiLayer, "BG/Title",
				CollectionData, "get_title2");
			AS_EditorSetSprite.SetSprite(DummyFrame, "TextGet",
				CollectionData, "Get");
			AS_EditorSetSprite.SetSprite(ResourceMulti, "MagicStone/Name",
				CollectionData, "text_magiccube");
			AS_EditorSetSprite.SetSprite(ResourceMulti, "Ticket/Name",
				CollectionData, "text_continueitem");
			AS_EditorSetSprite.SetSprite(ResourceMulti, "Point/Name",
				CollectionData, "FriendPT-brown");
			AS_EditorSetSprite.SetSprite(SingleLayer, "Dummy/TextGet",
				CollectionData, "Get2");
			AS_EditorSetSprite.SetSprite(SingleLayer, "BG/Title",
				CollectionData, "get_title2");
			AS_EditorSetSprite.SetSprite(ResourceSingle, "MagicStone/Name",
				CollectionData, "text_magiccube");
			AS_EditorSetSprite.SetSprite(ResourceSingle, "Ticket/Name",
				CollectionData, "text_continueitem");
			AS_EditorSetSprite.SetSprite(ResourceSingle, "Point/Name",
				CollectionData, "FriendPT-brown");
		}
		
		// Reuses the loader variable for the common text collection; its data is only used within
		// this block.
		loader = AS_AssetsBundleCollectionDataClass.Load(
			gameObject, AS_Define.GetLocalizationPath()+"/UI/CommonTextSpriteCollection", true);
		while (!loader.Loaded) yield return null;
		if (loader.Data != null) {
			AS_EditorSetSprite.SetSprite(MultiLayer, "OkButton/ButtonGraphic/Text",
				loader.Data, "YES");
			AS_EditorSetSprite.SetSprite(SingleLayer, "OkButton/ButtonGraphic/Text",
				loader.Data, "YES");
		}
		loader.Reset();
	}
	
	void LateUpdate()
	{
		// The back button behaves exactly like pressing OK.
		if( BackButtonChecker.IsBackButtonClick(true) )
		{
			OKButtonClick();
		}
	}
	
	void OnDestroy()
	{
		// Re-runs character sorting with the current sort type, but only if a character reward was
		// displayed.
		if (isDirtyChar) {
			AS_GlobalData.Instance.CharSorting(AS_GlobalData.Instance.charSortType, true);
		}
		isDirtyChar = false;
		instance = null;
	}
		
	public static void CreateUI()
	{

		// Does nothing while a dialog exists, so repeated calls keep one instance.
		if(instance == null)	
		{
			GameObject UI_Prefab = Resources.Load("UIPrefabs/PresentDialog", typeof(GameObject)) as GameObject;	
			GameObject obj = GameObject.Instantiate(UI_Prefab) as GameObject;
			// Setting transform.parent keeps the world position, so the prefab's local position is
			// copied back afterwards to place the dialog relative to the anchor.
			obj.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;       	
					obj.transform.localPosition = UI_Prefab.transform.localPosition;
			// Left inactive; each Show activates it after filling instance.
			obj.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if( instance != null )
		{
			// Destroy is deferred to the end of the frame, so instance is cleared at once instead
			// of waiting for OnDestroy.
			GameObject.Destroy( instance.gameObject );
			instance = null;
		}
		
	}
	
	/// <summary>
	/// Fills the single layout for one reward. type selects the piece (1 coin, 2 friend point, 3
	/// magic stone, 4 character, 5 item, 6 to 8 tickets, 9 ex ticket, 10 energy, 11 quest). Types
	/// 4, 5 and 9 treat number as an ID and count as the quantity; for example type 5 with number
	/// 12 and count 3 shows item 12 and " x 3". Other types show number itself: coin 500 becomes
	/// "500 G". Any other type changes nothing.
	/// </summary>
	private void SetDeital(int type, int number, int count)
	{
		GameObject obj = null;
		switch (type) {
		case 1://Coin
			obj = ResourceSingle.transform.Find("Point").gameObject;
			obj.SetActive(true);
			obj.GetComponent<tk2dSprite>().SetSprite("Coin_big");
			TextMeshCountSingle.text = number + " G";
			break;
		case 2://Friend Point
			obj = ResourceSingle.transform.Find("Point").gameObject;
			obj.SetActive(true);
			obj.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
			ResourceSingle.transform.Find("Point/Name").gameObject.SetActive(true);
			TextMeshCountSingle.text = number + " Pt";
			break;	
		case 3://Magic stone	
			ResourceSingle.transform.Find("MagicStone").gameObject.SetActive(true);
			TextMeshCountSingle.text = " x " + number;
			break;
		case 4://char
			isDirtyChar = true;
			ResourceSingle.transform.Find("Icon").gameObject.SetActive(true);	
			// The icon's element, name and texture are filled in asynchronously by LoadIcon.
			StartCoroutine(LoadIcon(ResourceSingle.transform.Find("Icon").gameObject, number));
			TextMeshCountSingle.text = " x " + count;
			break;
		case 5://items
			obj = ResourceSingle.transform.Find("Item").gameObject;
			obj.SetActive(true);
			// An unknown item ID yields a placeholder name and leaves the icon unset.
			AS_ItemDefine def = AS_ItemDataDefine.GetInstance().Find(number);
			
			obj.transform.Find("Name").GetComponent<TextMesh>().text = def == null ? "item no exist" : ST.s(100000 + def.ID);
			obj.SetActive(true);
			if (def != null)
				obj.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(def.icon);
			TextMeshCountSingle.text = " x " + count;
			break;
		case 6://gacha tickket
			// Types 6, 7 and 8 share the Ticket piece and differ only in sprite, name sprite and
			// name tint.
			obj = ResourceSingle.transform.Find("Ticket").gameObject;
			obj.SetActive(true);
			obj.GetComponent<tk2dSprite>().SetSprite("ticket");
			tk2dSprite gatcha_spr = obj.transform.Find("Name").GetComponent<tk2dSprite>();
			gatcha_spr.color = new Color(0.9296875f, 0.92578125f, 0.1328125f, 1.0f);
			gatcha_spr.SetSprite("text_ticket");
			TextMeshCountSingle.text = " x " + number;
			break;
			
		case 7://stamina ticket
			obj = ResourceSingle.transform.Find("Ticket").gameObject;
			obj.SetActive(true);
			obj.GetComponent<tk2dSprite>().SetSprite("staminafruit");
			tk2dSprite stamina_spr = obj.transform.Find("Name").GetComponent<tk2dSprite>();
			stamina_spr.color = new Color(0.98046875f, 0.4375f, 0.42578125f, 1.0f);
			stamina_spr.SetSprite("text_staminafruit");
			TextMeshCountSingle.text = " x " + number;
			break;
		case 8:	//play again ticket	
			obj = ResourceSingle.transform.Find("Ticket").gameObject;
			obj.SetActive(true);
			obj.GetComponent<tk2dSprite>().SetSprite("continueitem");
			tk2dSprite again_spr = obj.transform.Find("Name").GetComponent<tk2dSprite>();
			again_spr.color = new Color(0.4609375f, 0.8203125f, 1f, 1.0f);
			again_spr.SetSprite("text_continueitem");
			TextMeshCountSingle.text = " x " + number;
			break;
		case 9:	//gacha ex ticket	
			obj = ResourceSingle.transform.Find("TicketEx").gameObject;
			obj.SetActive(true);
			obj.transform.Find("Name").GetComponent<TextMesh>().text = string.Empty;
			// The ticket image is read from a local bundle by LoadTicket, keyed by number.
			StartCoroutine(LoadTicket(obj.transform.Find("Icon").GetComponent<MeshRenderer>(), number));
			TextMeshCountSingle.text = " x " + count;
			break;	
		case 10://Energy ( body )
			obj = ResourceSingle.transform.Find("Energy").gameObject;
			obj.SetActive(true);
			obj.transform.Find("Name").GetComponent<TextMesh>().text = ST.sys(1029);
			TextMeshCountSingle.text = " x " + number;
			break;	


		case 11://Quest ( brain )
			
			obj = ResourceSingle.transform.Find("Quest").gameObject;
			obj.SetActive(true);
			obj.transform.Find("Name").GetComponent<TextMesh>().text = ST.sys(1031);
			TextMeshCountSingle.text = " x " + number;
			break;	
		default:
			obj = null;
			break;
		}
			
	} 
	
	/// <summary>
	/// Adds one list row for a reward, using the same type codes and number/count meaning as
	/// SetDeital. The clone copies the prototype's local position and scale because reparenting
	/// keeps world values. The row is added to PresentList before the switch, so a type no case
	/// handles still leaves an empty row.
	/// </summary>
	private void AddDeital(int type, int number, int count)
	{
		GameObject obj = GameObject.Instantiate(DummyFrame) as GameObject;
		obj.transform.parent = DummyFrame.transform.parent;
		obj.transform.localPosition = DummyFrame.transform.localPosition;
		obj.transform.localScale = DummyFrame.transform.localScale;
		
		obj.SetActive(true);
		
		// Each row has its own count text, written by the case below.
		tk2dTextMesh TextMesh_Count = obj.transform.Find("Count").GetComponent<tk2dTextMesh>();
		
		PresentList.Add(obj);
		switch (type) {
		case 1://Coin	
			// CreadResource puts the reward piece under this row.
			GameObject SpriteCoin = CreadResource(obj.transform, "Point");
			SpriteCoin.GetComponent<tk2dSprite>().SetSprite("Coin_big");
			TextMesh_Count.text = number + " G";
		break;
		case 2://FriendPoint	
			GameObject SpriteCoin2 = CreadResource(obj.transform, "Point");
			SpriteCoin2.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
			((SpriteCoin2.transform).Find("Name")).gameObject.SetActive(true);
			TextMesh_Count.text = number + " Pt";
		break;	
		case 3://Magic stone	
			GameObject Magic_stone = CreadResource(obj.transform, "MagicStone");
			TextMesh_Count.text = " x " + number;
		break;	
		case 4://char	
			isDirtyChar = true;
			GameObject spCharIcon = CreadResource(obj.transform, "Icon");
			// The row's icon is filled asynchronously, as in the single layout.
			StartCoroutine(LoadIcon(spCharIcon, number));
			TextMesh_Count.text = " x " + count;
		break;	
		case 5://items	
			GameObject spItem = CreadResource(obj.transform, "Item");
		
			AS_ItemDefine def = AS_ItemDataDefine.GetInstance().Find(number);
			spItem.transform.Find("Name").GetComponent<TextMesh>().text = def == null ? "item no exist" : ST.s(100000 + def.ID);

			spItem.SetActive(true);
			if (def != null)
				spItem.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(def.icon);
			TextMesh_Count.text = " x " + count;
		break;
		case 6://gacha tickket
			GameObject GatchaTicket = CreadResource(obj.transform, "Ticket");
			GatchaTicket.GetComponent<tk2dSprite>().SetSprite("ticket");
			tk2dSprite ticket_spr = GatchaTicket.transform.Find("Name").GetComponent<tk2dSprite>();
			ticket_spr.color = new Color(0.9296875f, 0.92578125f, 0.1328125f, 1.0f);
			ticket_spr.SetSprite("text_ticket");
			TextMesh_Count.text = " x " + number;
		break;
		
		case 7://stamina ticket	
			GameObject StaminaTicket = CreadResource(obj.transform, "Ticket");
			StaminaTicket.GetComponent<tk2dSprite>().SetSprite("staminafruit");
			tk2dSprite stamina_spr = StaminaTicket.transform.Find("Name").GetComponent<tk2dSprite>();
			stamina_spr.color = new Color(0.98046875f, 0.4375f, 0.42578125f, 1.0f);
			stamina_spr.SetSprite("text_staminafruit");
			TextMesh_Count.text = " x " + number;
		break;
		case 8://again ticket	
			GameObject AgainTicket = CreadResource(obj.transform, "Ticket");
			AgainTicket.GetComponent<tk2dSprite>().SetSprite("continueitem");
			tk2dSprite again_spr = AgainTicket.transform.Find("Name").GetComponent<tk2dSprite>();
			again_spr.color = new Color(0.4609375f, 0.8203125f, 1f, 1.0f);
			again_spr.SetSprite("text_continueitem");
			TextMesh_Count.text = " x " + number;
		break;
		case 9:	//gacha ex ticket	
			GameObject GatchaExTicket = CreadResource(obj.transform, "TicketEx");
			// Unlike the other ticket types, the ex ticket name is text built from its ID, and its
			// image comes from a file.
			GatchaExTicket.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(1900000 + number);
			StartCoroutine(LoadTicket(GatchaExTicket.transform.Find("Icon").GetComponent<MeshRenderer>(), number));

			TextMesh_Count.text = " x " + count;
		break;
		case 10://Energy ( body )
			GameObject energy = CreadResource(obj.transform, "Energy");
			energy.transform.Find("Name").GetComponent<TextMesh>().text = ST.sys(1029);
			TextMesh_Count.text = " x " + number;
		break;
		case 11://Quest ( brain )
			GameObject quest  = CreadResource(obj.transform, "Quest");
			quest.transform.Find("Name").GetComponent<TextMesh>().text = ST.sys(1031);
			TextMesh_Count.text = " x " + number;
		break;	
		}
	}
	
	/// <summary>
	/// Clones the ResourceMulti child called name under parent, keeps its local position and scale,
	/// and activates it. name must match an existing child, or the .gameObject access throws. For
	/// Japanese localization, a Name child that has a TextMesh gets characterSize 10. Pieces whose
	/// Name is a tk2dSprite, such as Ticket, are left alone.
	/// </summary>
	private GameObject CreadResource(Transform parent, string name)
	{
		GameObject SourceObj = ResourceMulti.transform.Find(name).gameObject;
		GameObject SpriteCoin = GameObject.Instantiate(SourceObj) as GameObject;
		
		SpriteCoin.transform.parent = parent;
		SpriteCoin.transform.localPosition = SourceObj.transform.localPosition;
		SpriteCoin.transform.localScale = SourceObj.transform.localScale;
			
		SpriteCoin.SetActive(true);
		if (
			AS_ProjectSetting.Instance.localization == AS_Localization.JAPANESE &&
			SpriteCoin.transform.Find("Name") != null &&
			SpriteCoin.transform.Find("Name").GetComponent<TextMesh>() != null) {
			SpriteCoin.transform.Find("Name").GetComponent<TextMesh>().characterSize = 10f;
		}
		return SpriteCoin;
	}
	
	/// <summary>
	/// Closes the dialog. It releases row textures, destroys rows, hides all pieces, shows
	/// achievements if any, and then destroys the dialog itself.
	/// </summary>
	public void OKButtonClick()
	{
		tk2dSpriteFromTexture tk2dTexture; 
		for(int i = 0; i < PresentList.Count ; i++)
		{		

			// Before a row is destroyed, any tk2dSpriteFromTexture on its direct Icon child is
			// cleared and its texture reference dropped.
			if (PresentList[i].transform.Find("Icon") != null) {
				tk2dTexture = PresentList[i].transform.Find("Icon").GetComponent<tk2dSpriteFromTexture>();
				if (tk2dTexture != null) {
					tk2dTexture.Clear();
					tk2dTexture.texture = null;
				}
			}
			
		}	
		// Destroy is deferred, so the list is cleared right after to drop the references now.
		for(int i = 0; i < PresentList.Count ; i++)
		{	
			GameObject.Destroy(PresentList[i]);
		}
		
		PresentList.Clear();
		
		// Turns the single-layout pieces back off so no reward stays visible.
		ResourceSingle.transform.Find("Icon").gameObject.SetActive(false);
		ResourceSingle.transform.Find("Item").gameObject.SetActive(false);
		ResourceSingle.transform.Find("MagicStone").gameObject.SetActive(false);
		ResourceSingle.transform.Find("Ticket").gameObject.SetActive(false);
		ResourceSingle.transform.Find("Point").gameObject.SetActive(false);
		ResourceSingle.transform.Find("TicketEx").gameObject.SetActive(false);
		ResourceSingle.transform.Find("Quest").gameObject.SetActive(false);
			
		SingleLayer.SetActive(false);
		MultiLayer.SetActive(false);
		FdPoint = false;

		// Checks character achievements against the total characters gained; the result dialog is
		// created only when at least one achievement name was collected.
		if (AS_GlobalData.Instance.achievementEnabled)
		{
			List<string> achievement_list = new List<string>();
			List<AS_AchievementDefine> chang_drags = AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N,AS_AchievementType.CHAR, AS_GlobalData.Instance.CharGainTotal());
			if (chang_drags.Count > 0)
			{
				AS_AchievementState.SetAchievement(chang_drags, achievement_list);
			}
			
			if (achievement_list.Count > 0)
			{
				AS_AchievementResultClass.CreateUI();
				AS_AchievementResultClass.instance.Show(achievement_list);
			}
		}
		
		// The dialog is hidden first, then destroyed through DestroyUI, and then Unity is asked to
		// unload assets nothing references.
		gameObject.SetActive(false);
		DestroyUI();
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Creates the dialog if needed, then shows st as the title.
	/// </summary>
	public static void SetMsg(string st)
	{
		if( instance == null )
			CreateUI();
		
		instance.TextMesshTitle.text = st;
		instance.TextMesshTitle.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Creates the dialog if needed, then moves it to pos in its parent's local space.
	/// </summary>
	public static void SetPos( Vector3 pos )
	{
		if( instance == null )
			CreateUI();
		
		instance.transform.localPosition = pos;
	}	

	
	
	/// <summary>
	/// Order matters: activation comes before SetData, because StartCoroutine needs an active
	/// object and activation lets Start begin the sprite load.
	/// </summary>
	public static void Show(AS_LoginGiftInfo data)
	{
		if (instance == null)
			CreateUI();
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.15f, 5f, true);
	}
	
	/// <summary>
	/// Same as the overload without a position, but the dialog is moved to pos before it appears.
	/// </summary>
	public static void Show(AS_LoginGiftInfo data, Vector3 pos)
	{
		if (instance == null)
			CreateUI();
		instance.transform.localPosition = pos;
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.15f, 5f, true);
	}
	
	/// <summary>
	/// Destroys leftover list rows, switches to the single layout, and fills it once sprites are
	/// ready.
	/// </summary>
	private void SetData(AS_LoginGiftInfo data)
	{
		for (int i = 0; i < PresentList.Count; i++) {
			GameObject.Destroy(PresentList[i]);
		}
		PresentList.Clear();
		
		instance.gameObject.SetActive(true);
		SingleLayer.SetActive(true);
		MultiLayer.SetActive(false);
		
		StartCoroutine(coSetData(data));
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5f, true);
	}
	
	/// <summary>
	/// Waits only for the sprite collection, not the scale animation, so the single reward can
	/// appear while the dialog is still scaling.
	/// </summary>
	private IEnumerator coSetData(AS_LoginGiftInfo data)
	{
		while (CollectionData == null)
		{
			yield return null;
		}
		SetDeital((int)data.type, data.number, data.count);
	}
	
	
	
	public static void Show(AS_LoginGiftInfo[] data)
	{
		if (instance == null)
			CreateUI();
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5f, true);
	}
	
	public static void Show(AS_LoginGiftInfo[] data, Vector3 pos)
	{
		if (instance == null)
			CreateUI();
		instance.transform.localPosition = pos;
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5f, true);
	}
	
	/// <summary>
	/// Switches to the list layout after discarding earlier rows; rows are added later by the
	/// coroutine.
	/// </summary>
	private void SetData(AS_LoginGiftInfo[] data)
	{
		SingleLayer.SetActive(false);
		MultiLayer.SetActive(true);
		for (int i = 0; i < PresentList.Count; i++) {
			GameObject.Destroy(PresentList[i]);
		}
		PresentList.Clear();

		StartCoroutine(coSetData(data));
	}
	
	/// <summary>
	/// Waits for the sprite collection and for the opening scale to finish. Then it adds one row
	/// per entry and stacks them 0.12 apart: three rows sit at y 0, -0.12 and -0.24, and
	/// ContentLength becomes 3 × 0.12 + 0.05 = 0.41.
	/// </summary>
	private IEnumerator coSetData(AS_LoginGiftInfo[] data)
	{
		while (CollectionData == null || !DlgFadeInOut.IsScaleEnd())
			yield return null;
		
		for (int i = 0; i < data.Length; i++) {
			AddDeital((int)data[i].type, data[i].number, data[i].count);
		}
		for (int i = 0; i < PresentList.Count; i++)
		{
			Vector3 _v = PresentList[i].transform.localPosition;
			_v.y = i * -0.12f;
			PresentList[i].transform.localPosition = _v;
		}
		ScrollAreaClass.ContentLength = Mathf.Abs(PresentList.Count * -0.12f) + 0.05f; 
	}
	
	
	
	/// <summary>
	/// After display setup, starts downloading the gift's character assets when the platform check
	/// in DownloadData allows.
	/// </summary>
	public static void Show(AS_Gift data)
	{
		if (instance == null)
			CreateUI();
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5f, true);
		
		instance.DownloadData(data);
	}
	
	public static void Show(AS_Gift[] data)
	{
		if (instance == null)
			CreateUI();
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5f, true);
		
		instance.DownloadData(data);
	}
	
	public static void Show(List<AS_Gift> data)
	{
		if (instance == null)
			CreateUI();
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5f, true);
		
		instance.DownloadData(data);
	}
	
	/// <summary>
	/// Same as Show(AS_Gift), but first sets FdPoint, which OKButtonClick clears again.
	/// </summary>
	public static void ShowFdPoint(AS_Gift data)
	{
		if (instance == null)
			CreateUI();
		instance.FdPoint = true;
		instance.gameObject.SetActive(true);
		instance.SetData(data);
		instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5f, true);
		
		instance.DownloadData(data);
	}
	
	
	/// <summary>
	/// Downloads only in player builds, or in the Windows or macOS editor when the debug flag is
	/// set, and only if the gift holds a character.
	/// </summary>
	public void DownloadData(AS_Gift data)
	{
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)) { 
			if (data.charID > 0) {
				List<AS_Gift> ReceiveList = new List<AS_Gift>();
				ReceiveList.Add(data);
				StartCoroutine(coDownloadData(ReceiveList));
			}
		}
	}
	/// <summary>
	/// Passes the list through unfiltered; coDownloadData skips entries without a character.
	/// </summary>
	public void DownloadData(List<AS_Gift> ReceiveList)
	{
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)) {
			StartCoroutine(coDownloadData(ReceiveList));
		}
	}
	/// <summary>
	/// Collects only gifts with a character and starts a download only if at least one is found.
	/// </summary>
	public void DownloadData(AS_Gift[] data)
	{
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)) {
			List<AS_Gift> ReceiveList = new List<AS_Gift>();
			for (int i = 0; i < data.Length; i++) {
				if (data[i].charID > 0) {
					ReceiveList.Add(data[i]);
				}
			}
			if (ReceiveList.Count > 0) {
				StartCoroutine(coDownloadData(ReceiveList));
			}
		}
	}
	
	/// <summary>
	/// Builds a list of distinct positive character IDs, so gifts with charID 5, 5, 0 and 7 give
	/// [5, 7]. If that list is not empty, a new AS_GachaDownloadClass component is added to this
	/// object, and the coroutine waits until it reports Loaded.
	/// </summary>
	private IEnumerator coDownloadData(List<AS_Gift> data)
	{
		List<int> charIDList = new List<int>();
		for (int i = 0; i < data.Count; i++) {
			if (data[i].charID > 0 && !charIDList.Contains(data[i].charID)) {
				charIDList.Add(data[i].charID);
			}
		}
		if (charIDList.Count > 0) {
			AS_GachaDownloadClass cl = gameObject.AddComponent<AS_GachaDownloadClass>();
			cl.DownloadPatch(charIDList, true, true);
			
			while (!cl.Loaded) {
				yield return null;
			}
		}
	
	}
	
	private void SetData(AS_Gift data)
	{
		StartCoroutine(coSetData(data));
	}

	/// <summary>
	/// GetCount picks the layout. With two or more reward kinds (for example money 100 and magic
	/// stone 2), the gift becomes list rows. With one kind, it uses the single layout, and with
	/// none, the single layout stays empty.
	/// </summary>
	private IEnumerator coSetData(AS_Gift data)
	{
		while (CollectionData == null)
			yield return null;
			
		if (GetCount(data) > 1){
			SingleLayer.SetActive(false);
			MultiLayer.SetActive(true);
			
			AddData(data);	
			for (int i = 0; i < PresentList.Count; i++)
			{
				Vector3 _v = PresentList[i].transform.localPosition;
				_v.y = i * -0.12f;
				PresentList[i].transform.localPosition = _v;
			}
			
			// Uses the same 0.12 spacing and 0.05 margin as the other list layouts.
			ScrollAreaClass.ContentLength = Mathf.Abs(PresentList.Count * -0.12f) + 0.05f; 
		}
		else
		{
		 	SingleLayer.SetActive(true);
			MultiLayer.SetActive(false);
			
			// At most one of these checks can pass here, because GetCount returned 1 or less.
			if(data.money > 0)
				SetDeital(1, data.money, 0);
			
			if(data.friendPoint > 0)
				SetDeital(2, data.friendPoint, 0);	
				
			if (data.magicStone > 0)
				 SetDeital(3, data.magicStone, 0);
				
			if (data.charID > 0)
				 SetDeital(4, data.charID, data.charCount);
			
			if (data.itemID > 0)
				 SetDeital(5, data.itemID, data.itemCount);	
			
			if (data.gachaTicket > 0)
				 SetDeital(6, data.gachaTicket, 0);
				
			if (data.staminaTicket > 0)
				 SetDeital(7, data.staminaTicket, 0);
				
			if (data.continueTicket > 0)
				 SetDeital(8, data.continueTicket, 0);
			
			if (data.energyTicket > 0)
				 SetDeital(10, data.energyTicket, 0);	
				  
			if (data.questTicket > 0)
				 SetDeital(11, data.questTicket, 0);	
			
			if (data.exTicketID > 0)
				SetDeital(9, data.exTicketID, data.exTicketCount);
		}
	}

	/// <summary>
	/// Switches to the list layout immediately; rows appear once sprites are ready and the scale
	/// animation ends.
	/// </summary>
	private void SetData(AS_Gift[] data)
	{
		SingleLayer.SetActive(false);
		MultiLayer.SetActive(true);
		StartCoroutine(coSetData(data));
	}
	
	/// <summary>
	/// Each gift may add several rows, so the layout runs over PresentList rather than over data.
	/// </summary>
	private IEnumerator coSetData(AS_Gift[] data)
	{
		while (CollectionData == null || !DlgFadeInOut.IsScaleEnd())
			yield return null;
		
		for (int i = 0; i < data.Length; i++) {
			AddData(data[i]);
		}
		for (int i = 0; i < PresentList.Count; i++)
		{
			Vector3 _v = PresentList[i].transform.localPosition;
			_v.y = i * -0.12f;
			PresentList[i].transform.localPosition = _v;
		}
		ScrollAreaClass.ContentLength = Mathf.Abs(PresentList.Count * -0.12f) + 0.05f;
	}
	
	/// <summary>
	/// Same flow as the array overload, for a List of gifts.
	/// </summary>
	private void SetData(List<AS_Gift> data)
	{
		SingleLayer.SetActive(false);
		MultiLayer.SetActive(true);
		StartCoroutine(coSetData(data));
	}
	
	private IEnumerator coSetData(List<AS_Gift> data)
	{
		while (CollectionData == null || !DlgFadeInOut.IsScaleEnd())
			yield return null;
		
		for (int i = 0; i < data.Count; i++) {
			AddData(data[i]);
		}
		for (int i = 0; i < PresentList.Count; i++)
		{
			Vector3 _v = PresentList[i].transform.localPosition;
			_v.y = i * -0.12f;
			PresentList[i].transform.localPosition = _v;
		}
		ScrollAreaClass.ContentLength = Mathf.Abs(PresentList.Count * -0.12f) + 0.05f;
	}
	
	/// <summary>
	/// Adds one row per positive field of the gift, in this fixed order. The ex ticket (type 9)
	/// comes last, after energy and quest.
	/// </summary>
	private void AddData(AS_Gift data)
	{
		if (data.money > 0)
			AddDeital(1, data.money, 0);
				
		if(data.friendPoint > 0)
			AddDeital(2, data.friendPoint, 0);
				
		if (data.magicStone > 0)
			AddDeital(3, data.magicStone, 0);
				
		if(data.charID > 0)
			AddDeital(4, data.charID, data.charCount);
				
		if (data.itemID > 0)
			AddDeital(5, data.itemID, data.itemCount);	
				
		if (data.gachaTicket > 0)
			AddDeital(6, data.gachaTicket, 0);
						
		if (data.staminaTicket > 0)
			AddDeital(7, data.staminaTicket, 0);	
				
		if (data.continueTicket > 0)
			AddDeital(8, data.continueTicket, 0);
	
		if (data.energyTicket > 0)
			AddDeital(10, data.energyTicket, 0);	
			
		if (data.questTicket > 0)
			AddDeital(11, data.questTicket, 0);	
		
		if (data.exTicketID > 0)
			AddDeital(9, data.exTicketID, data.exTicketCount);
	}
	
	/// <summary>
	/// Counts the same fields AddData checks, so the result equals the number of rows AddData would
	/// add; both must change together.
	/// </summary>
	private int GetCount (AS_Gift data) 
	{
		int count = 0;
		if(data.money > 0)
			count++;
		
		if(data.friendPoint > 0)
			count ++;
			
		if (data.magicStone > 0)
			count++;
				
		if (data.charID > 0)
			 count++;
		
		if (data.itemID > 0)
			count++;
		
		if (data.gachaTicket > 0)
			count++;
				
		if (data.staminaTicket > 0)
			count++;
				
		if (data.continueTicket > 0)
			count++;
			
		if (data.energyTicket > 0)
			count ++;
			
		if (data.questTicket > 0)
			count++;
			
		if (data.exTicketID > 0)
			count++;
			
		return count;
	}
	
	/// <summary>
	/// Sets the element sprite and the name at once, then waits for the character icon bundle. When
	/// the bundle is ready it applies the texture and shows the renderer only if a texture arrived.
	/// </summary>
	private IEnumerator LoadIcon(GameObject go, int charID)
	{
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(charID);
		go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(
			AS_Define.ParseElement(def.element1, def.spCard));
		go.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(600000 + charID);
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance
			.LoadIconResolvingAlias(charID, false);
		while (!obj.Loaded) {
			yield return null;
		}
		MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>(); 
		// The shader is set before the texture so the icon draws with alpha blending.
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.material.mainTexture = obj.texture;
		MeshIcon.GetComponent<Renderer>().enabled = obj.texture != null;
	}
	
	private IEnumerator LoadTicket(MeshRenderer mesh, int id)
	{
		mesh.gameObject.SetActive(true);
		mesh.GetComponent<Renderer>().enabled = false;
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		string url = "file://"+Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";

		// WWW loading is deferred until Unity's cache system reports ready.
		while (!Caching.ready)
			yield return null;

		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;
		
		// On a read error the texture is cleared, so the renderer stays hidden.
		if (!string.IsNullOrEmpty(wwwTicket.error)) { // Error process 
			AS_Log.Log("Error or time out : " + wwwTicket.error);
			mesh.material.mainTexture = null;
		}
		else if (wwwTicket.assetBundle != null) {
		  // Load bundle complete process
		  if (wwwTicket.assetBundle.mainAsset != null){
		  	// The texture is the bundle's main asset; the bundle is then unloaded with false,
		  	// which frees the bundle but keeps this loaded texture usable.
		  	mesh.material.mainTexture = (Texture)(wwwTicket.assetBundle.mainAsset);
		  }
		  // unload bundle memory
		  wwwTicket.assetBundle.Unload(false);
		}
		// The WWW request is disposed whether the load succeeded or failed.
		wwwTicket.Dispose();
		wwwTicket = null;
		// The renderer is shown only when a texture ended up assigned.
		mesh.GetComponent<Renderer>().enabled = mesh.material.mainTexture != null;
	}
}
