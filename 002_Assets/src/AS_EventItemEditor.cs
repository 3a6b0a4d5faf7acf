/*
 * Runs the battle item arrangement screen: a carry panel of five slots, an item list and an info
 * panel that slides up from below. Tapping a slot and then an item equips the item into that slot
 * through ValiEquip, and tapping two slots swaps their items. Every change is written straight
 * into AS_GlobalData.Instance.itemCarryID and the slots are redrawn. SelectSlot and SelectItem
 * hold the pending choice between taps, and ItemInfo, ItemInfoHide and the MoveEffectV calls keep
 * the info panel in step with that choice. CreateUI builds the screen once from a prefab, Show
 * opens it, and Hide slides it away and reports to AS_MainButtonBarClass.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public partial class AS_EventItemEditor : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI; CreateUI builds the screen only while
	/// this is null.
	/// </summary>
	public static AS_EventItemEditor instance;
	
	public GameObject	EventItemEditorLayer;
	private GameObject	TitleLayer;
	
	private GameObject	scrollAreaObject;
	private tk2dSpriteCollectionData itemSpriteCollection;
	private tk2dSpriteCollectionData CollectionData;
	private tk2dUIScrollableArea scrollAreaClass;
	
	
	private UIFadeInOut ItemListFadeInOut;
	
	private GameObject SlotLayer;
	private UIFadeInOut SlotFadeInOut;
	/// <summary>
	/// One highlight object per slot, shown while that slot is the pending selection.
	/// </summary>
	private GameObject[] SelectLayer = new GameObject[AS_Define.MAX_BATTLE_ITEM_LIST];
	/// <summary>
	/// Index of the pending slot, or -1 when no slot is pending.
	/// </summary>
	private int SelectSlot = -1;
	/// <summary>
	/// ID of the pending item from the list, or 0 when no item is pending.
	/// </summary>
	private int SelectItem;
	
	private GameObject InfoLayer;
	
	private List<AS_ItemButtonClass> ItemButton = new List<AS_ItemButtonClass>();
	
	/// <summary>
	/// Set by ShowFromBattle; BackButton uses it to decide where to return.
	/// </summary>
	private bool FromeBattle=false;
	/// <summary>
	/// Keeps Hide from starting a second HideEffect while one is already running.
	/// </summary>
	private bool WaitFade=false;
	
	
	void Awake() 
	{
		instance = this;
		
		TitleLayer		= EventItemEditorLayer.transform.Find( "Title" ).gameObject;
		
		scrollAreaObject = EventItemEditorLayer.transform.Find("ScrollableArea").gameObject;
		scrollAreaClass	= scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		ItemListFadeInOut = scrollAreaObject.GetComponent<UIFadeInOut>();
		
		
		SlotLayer = EventItemEditorLayer.transform.Find("Equip").gameObject;
		SlotFadeInOut=SlotLayer.GetComponent<UIFadeInOut>();
		for(int a=0;a<AS_Define.MAX_BATTLE_ITEM_LIST;a++)
		{
			// Each index below MAX_BATTLE_ITEM_LIST needs a Slot child with a Select child at this
			// path.
			SelectLayer[a]	= SlotLayer.transform.Find("Slot"+a+"/Select").gameObject;
			SelectLayer[a].SetActive(false);
		}
		
		InfoLayer = EventItemEditorLayer.transform.Find("ItemInfo").gameObject;
		scrollAreaClass.scrollBar.gameObject.SetActive(false);
	}
	
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine(LoadCollectionData());
	}
	private IEnumerator LoadCollectionData()
	{
		var loader		= AS_AssetsBundleCollectionDataClass.Load(EventItemEditorLayer, AS_Define.GetLocalizationPath() + "/UI/ItemEditTextSpriteCollection", false);
		// Waits each frame for the sprite collection bundle of the current localization, then
		// takes its data and resets the loader.
		while(loader.Loaded != true)
			yield return null;
		
		CollectionData		= loader.Data;
		
		loader.Reset();
		
		if(CollectionData != null)
		{
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "title-itemarrange");

			AS_EditorSetSprite.SetSprite(SlotLayer, "Slot0/Empty", CollectionData, "item_empty");
			AS_EditorSetSprite.SetSprite(SlotLayer, "Slot1/Empty", CollectionData, "item_empty");
			AS_EditorSetSprite.SetSprite(SlotLayer, "Slot2/Empty", CollectionData, "item_empty");
			AS_EditorSetSprite.SetSprite(SlotLayer, "Slot3/Empty", CollectionData, "item_empty");
			AS_EditorSetSprite.SetSprite(SlotLayer, "Slot4/Empty", CollectionData, "item_empty");
			AS_EditorSetSprite.SetSprite(scrollAreaObject, "Content/DummyButton/Equip", CollectionData, "equipped");
			AS_EditorSetSprite.SetSprite(InfoLayer, "CountBox/Text", CollectionData, "Box_Space");
			
		}
		
	}
	
	void OnDestroy() 
	{
		instance = null;
	}
	
	
	//======================================================================
	// static function
	//======================================================================
	public static void CreateUI() 
	{
		if(instance==null)
		{
			// Instantiating the prefab runs its Awake, which sets instance; the calcListLayerSize
			// call below depends on that.
			GameObject tempObj=Resources.Load( "UIPrefabs/EventItemEditorLayer" , typeof( GameObject ) ) as GameObject;
			GameObject obj = GameObject.Instantiate( tempObj ) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			obj.transform.localPosition = tempObj.transform.localPosition;
			instance.calcListLayerSize();
			// The screen is built hidden; Show activates it.
			obj.SetActive( false );
		}
	}
	
	public static void DestroyUI() 
	{
		if( instance != null )
		{
			GameObject.Destroy( instance.EventItemEditorLayer );
			instance = null;
		}
	}
	
	
	private void calcListLayerSize()
	{
		// Fits the list to the screen height, using 1920 as the reference height.
		int ScreenH = ScreenCmd.HightUI();
		Transform botTrans	= scrollAreaObject.transform.Find("Masks/BottomMask");
		Vector3 BotPos		= botTrans.localPosition;
		// Moves the bottom mask to y = -0.93 + (1920 - ScreenH) * 0.001; for example, -0.93 at a
		// height of 1920 and -0.63 at 1620, so shorter screens get a shorter visible list.
		BotPos.y = -0.93f - ( 1920 - ScreenH ) * -0.3f / 300;
		botTrans.transform.localPosition = BotPos;
		
		// The visible length is how far the mask sits below the list top, for example 0.63 at a
		// height of 1620.
		scrollAreaClass.VisibleAreaLength = System.Math.Abs(BotPos.y);
		
		BoxCollider boxCollider = scrollAreaClass.GetComponent<BoxCollider>();
		BotPos = boxCollider.size;
		BotPos.y = scrollAreaClass.VisibleAreaLength;
		boxCollider.size = BotPos;
		
		BotPos	= boxCollider.center;
		// Setting the center to minus half the height makes the collider hang down from the top
		// edge over exactly the visible area.
		BotPos.y = boxCollider.size.y * -0.5f;
		boxCollider.center = BotPos;
		
		botTrans	= InfoLayer.transform.Find("CountBox");
		BotPos		= botTrans.localPosition;
		// Integer math that stays exact, because the product is a multiple of 300: y = -1640 +
		// (1920 - ScreenH); for example, -1640 at 1920 and -1340 at 1620.
		BotPos.y = -1970f - ( 1920 - ScreenH ) * -300 / 300 + 330;
		botTrans.localPosition = BotPos;
		InfoLayer.transform.Find("BGFrame").localPosition = BotPos;
		
		BotPos	= InfoLayer.transform.localPosition;
		// -310 is the lowered, hidden position of the info panel; the MoveEffectV calls slide it
		// between -310 and 0.
		BotPos.y=-310f;
		InfoLayer.transform.localPosition=BotPos;

		if( scrollAreaClass.scrollBar != null )
		{
			// The scroll bar is 0.05 shorter than the visible area; its background is sized at
			// 1000 times that length, and its collider hangs down from the top like the list's.
			scrollAreaClass.scrollBar.scrollBarLength = scrollAreaClass.VisibleAreaLength - 0.05f;
			tk2dSlicedSprite ss =scrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			BotPos = ss.dimensions;
			BotPos.y = scrollAreaClass.scrollBar.scrollBarLength * 1000;
			ss.dimensions = BotPos;
			
			boxCollider = scrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			BotPos = boxCollider.size;
			BotPos.y = scrollAreaClass.scrollBar.scrollBarLength;
			boxCollider.size = BotPos;
			
			BotPos = boxCollider.center;
			BotPos.y = boxCollider.size.y * -0.5f;
			boxCollider.center = BotPos;
		}
	}
	//======================================================================
	
	public void Show()
	{
		// Every Show opens in normal mode with nothing selected; ShowFromBattle switches to battle
		// mode afterwards.
		FromeBattle = false;
		AS_TopBarClass.instance.Show();
		AS_BackBarClass.Show(BackButton, TitleLayer);
		EventItemEditorLayer.SetActive( true );
		SelectSlot = -1;
		SelectItem = 0;
		
		
		// Both panels are first placed off screen so each slide-in starts from the same spot: the
		// slots move from x 1100 to 0, and the list from -1600 to -500.
		Vector3 Pos	= SlotFadeInOut.transform.localPosition;
		Pos.x = 1100;
		SlotFadeInOut.transform.localPosition = Pos;
		
		Pos	= ItemListFadeInOut.transform.localPosition;
		Pos.x = -1600;
		ItemListFadeInOut.transform.localPosition = Pos;
		
		
		SlotFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
		ItemListFadeInOut.MoveEffect(-1600, -500, UIFadeInOut.DefSpeed, true);
		
		for(int a=0; a<5;a++)
		{
			SelectLayer[a].SetActive( false );
			LoadSlot(a);
		}
		
		BuildList();
	}
	
	public void ShowFromBattle()
	{
		// Show resets FromeBattle, so it has to run before the flag is set.
		Show();
		FromeBattle = true;
	}
	
	public void Hide()
	{
		// TitleLayer is put back under the editor layer and hidden, so it stays with the screen.
		TitleLayer.transform.parent = EventItemEditorLayer.transform;
		TitleLayer.SetActive( false );
		
		
		AS_BackBarClass.Hide();
		if(WaitFade == false)
		{
			WaitFade = true;
			StartCoroutine(HideEffect());
		}
	}
	private IEnumerator HideEffect()
	{
		SlotFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, true);
		ItemListFadeInOut.MoveEffect(-500, -1600, UIFadeInOut.DefSpeed, true);
		// The info panel slides down only if it is fully raised at y 0.
		if(InfoLayer.transform.localPosition.y == 0)
		{
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);
		}
		// Waits only for the slot panel's slide to finish, then deactivates the screen and tells
		// AS_MainButtonBarClass the hide is complete.
		do
		{
			yield return null;
		}while(SlotFadeInOut.IsMoveEnd() == false);
		
		WaitFade = false;
		
		EventItemEditorLayer.SetActive( false );
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void BackButton()
	{
		if(FromeBattle==true)
		{
			AS_MainButtonBarClass.instance.ToBattleParty();
		}
		else
		{
			AS_MainButtonBarClass.instance.ToAlchemy();
		}
	}
	
	
	/// <summary>
	/// Draws one slot from itemCarryID. An item is shown only if its ID is above 0, it has a
	/// definition and the player owns at least one; in every other case the empty graphic is shown.
	/// </summary>
	private void LoadSlot(int slot)
	{
		Transform SlotLayer = this.SlotLayer.transform.Find("Slot"+slot);
		Transform ButtonLayer = SlotLayer.Find("ButtonGraphic");
		bool ShowEmpty=true;
		if(AS_GlobalData.Instance.itemCarryID[slot]>0)
		{
			AS_ItemDefine ItemDefine = AS_ItemDataDefine.GetInstance().Find( AS_GlobalData.Instance.itemCarryID[slot] ) as AS_ItemDefine;
			
			if( ItemDefine != null )
			{
				AS_ItemData ItemData = AS_GlobalData.Instance.GetItemData( AS_GlobalData.Instance.itemCarryID[slot] );
				if(ItemData.count>0)
				{
					ShowEmpty=false;
					ButtonLayer.gameObject.SetActive(true);
					SlotLayer.Find("Empty").gameObject.SetActive(false);
					TextMesh Name = SlotLayer.Find("Name").GetComponent<TextMesh>();
					// The kr localization leaves the slot name blank.
					switch(AS_ProjectSetting.Instance.localization)
					{
					case AS_Localization.kr:
						Name.text = "";
						break;
						
					default:
						Name.text = ST.s(100000 + ItemDefine.ID);
						break;
					}
					
					ButtonLayer.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(ItemDefine.icon);
					
					tk2dTextMesh Count = ButtonLayer.Find("Count").GetComponent<tk2dTextMesh>();
					// The count shown is capped at maxCarry; for example, 12 owned with a maxCarry
					// of 9 shows 9.
					if(ItemData.count>ItemDefine.maxCarry)
					{
						Count.text = ItemDefine.maxCarry.ToString();
					}
					else
					{
						Count.text = ItemData.count.ToString();
					}
					
					if(ItemData.count==0)
					{
						Count.color = new Color( 1, 0.3f, 0.3f );
						Name.color= new Color( 1, 0.3f, 0.3f );
					}
					else
					{
						Count.color = new Color( 1, 1, 1 );
						Name.color= new Color( 1, 1, 1 );
					}
				}
			}
		}

		if(ShowEmpty)
		{
			ButtonLayer.gameObject.SetActive(false);
			SlotLayer.Find("Empty").gameObject.SetActive(true);
			SlotLayer.Find("Name").GetComponent<TextMesh>().text="";
		}
	}
	
	/// <summary>
	/// Handles a slot tap in three cases: tapping the same slot again cancels it, tapping a second
	/// slot swaps the two, and a first slot tap can complete an equip with a pending item.
	/// </summary>
	private void SlotSelect(int slot)
	{
		// Tapping the pending slot again cancels it and lowers the info panel if it is raised.
		if(SelectSlot==slot)
		{
			SelectLayer[slot].SetActive(false);
			SelectSlot = -1;
			ItemInfo();
			
			if(InfoLayer.transform.localPosition.y>-310)
			{
				InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);
			}
		}
		else if(SelectSlot != -1)
		{
			SelectLayer[SelectSlot].SetActive(false);
			SelectLayer[slot].SetActive(false);
			// Swaps the item IDs of the two slots, then redraws both; for example, slot 0 holding
			// 7 and slot 2 holding 3 become 3 and 7.
			int tempItemID = AS_GlobalData.Instance.itemCarryID[slot];
			
			AS_GlobalData.Instance.itemCarryID[slot] = AS_GlobalData.Instance.itemCarryID[SelectSlot];
			AS_GlobalData.Instance.itemCarryID[SelectSlot] = tempItemID;
			
			LoadSlot(SelectSlot);
			LoadSlot(slot);
			
			SelectSlot = -1;
			ItemInfo();
			
			if(InfoLayer.transform.localPosition.y>-310)
			{
				// Started by name so that ItemInfo can cancel it with StopCoroutine.
				StartCoroutine("ItemInfoHide");
			}
		}
		else
		{
			SelectLayer[slot].SetActive(true);
			SelectSlot = slot;
			// If a list item was already pending, ValiEquip equips it here and clears both
			// selections, which leads to the delayed hide below.
			ValiEquip();
			ItemInfo();
			if(SelectSlot<0 && SelectItem<=0)
			{
				StartCoroutine("ItemInfoHide");
			}
			else if( AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[SelectSlot]).count > 0)
			{
				InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310, 0, UIFadeInOut.DefSpeed, false);
			}
		}
	}
	/// <summary>
	/// Parameterless entry points, so each slot button can call SlotSelect with a fixed index.
	/// </summary>
	public void SlotSelect0()
	{
		SlotSelect(0);
	}
	public void SlotSelect1()
	{
		SlotSelect(1);
	}
	public void SlotSelect2()
	{
		SlotSelect(2);
	}
	public void SlotSelect3()
	{
		SlotSelect(3);
	}
	public void SlotSelect4()
	{
		SlotSelect(4);
	}
	
	public void SelectCallback(int id)//from item button
	{
		// Tapping the pending item again cancels it and lowers the panel.
		if(SelectItem == id)//close
		{
			SelectItem = 0;
			ItemInfo();
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);
		}
		else if(SelectItem > 0)
		{
			for(int a=0;a<ItemButton.Count;a++)
			{
				if(ItemButton[a].GetItemID()==SelectItem)
				{
					ItemButton[a].CloseSelect();
					break;
				}
			}
			SelectItem = id;
			ItemInfo();
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310, 0, UIFadeInOut.DefSpeed, false);
		}
		else
		{
			// A first item tap completes an equip if a slot is pending; when ValiEquip has cleared
			// both selections, the panel hides after a delay.
			SelectItem = id;
			ValiEquip();
			ItemInfo();
			if(SelectSlot<0 && SelectItem<=0)
			{
				StartCoroutine("ItemInfoHide");
			}
			else
			{
				InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310, 0, UIFadeInOut.DefSpeed, false);
			}
		}
	}
	
	/// <summary>
	/// When both a slot and an item are pending, equips the item into the slot and then clears both
	/// selections.
	/// </summary>
	private void ValiEquip()
	{
		if(SelectSlot>=0 && SelectItem>0)
		{
			for(int a=0;a<AS_Define.MAX_BATTLE_ITEM_LIST;a++)
			{
				// Any other slot that already carries the item takes the selected slot's old item
				// instead, so the item is not carried twice; for example, slots holding 5 and 8,
				// with slot 0 selected and item 8 chosen, end up holding 8 and 5.
				if(a!=SelectSlot && AS_GlobalData.Instance.itemCarryID[a]==SelectItem)
				{
					AS_GlobalData.Instance.itemCarryID[a]=AS_GlobalData.Instance.itemCarryID[SelectSlot];
					LoadSlot(a);
				}
			}
			AS_GlobalData.Instance.itemCarryID[SelectSlot]=SelectItem;
			// Marks each list button as equipped if its ID is in any slot.
			for(int a=0;a<ItemButton.Count;a++)
			{
				ItemButton[a].SetEquip(false);
				for(int b=0;b<AS_Define.MAX_BATTLE_ITEM_LIST;b++)
				{
					if(ItemButton[a].GetItemID()==AS_GlobalData.Instance.itemCarryID[b])
					{
						ItemButton[a].SetEquip(true);
						break;
					}
				}

			}
			SelectLayer[SelectSlot].SetActive(false);

			for(int a=0;a<ItemButton.Count;a++)
			{
				if(ItemButton[a].GetItemID()==SelectItem)
				{
					ItemButton[a].CloseSelect();
					break;
				}
			}
			LoadSlot(SelectSlot);
			SelectSlot = -1;
			SelectItem = 0;
		}
	}
	
	
	/// <summary>
	/// Fills the info panel. A pending list item takes priority over the pending slot, and the
	/// slot's item counts only while the player owns at least one; with neither, the fields are
	/// cleared.
	/// </summary>
	private void ItemInfo()
	{
		// Cancels any pending delayed hide, because the panel is about to show new content.
		StopCoroutine("ItemInfoHide");
		int ItemID=0;
		
		if(SelectSlot>=0)//from slot
		{
			if(AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[SelectSlot]).count>0)
			{
				ItemID=AS_GlobalData.Instance.itemCarryID[SelectSlot];
			}
		}
		if( SelectItem >0 )//from button
		{
			ItemID=SelectItem;
		}
		
		GameObject ItemInfo=InfoLayer.transform.Find("BGFrame").gameObject;
		if(ItemID!=0)
		{
			AS_ItemDefine ItemDefine = AS_ItemDataDefine.GetInstance().Find( ItemID ) as AS_ItemDefine;
			if( ItemDefine != null )
			{
				AS_ItemData ItemData = AS_GlobalData.Instance.GetItemData( ItemID );
				ItemInfo.transform.Find("Count").GetComponent<tk2dTextMesh>().text =ItemData.count.ToString();
				ItemInfo.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(100000 + ItemDefine.ID);
				ItemInfo.transform.Find("Icon").gameObject.SetActive(true);
				ItemInfo.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(ItemDefine.icon);
				
				ItemInfo.transform.Find("Dec").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.s(200000 + ItemDefine.ID), 17);
			}
		}
		else
		{
			ItemInfo.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "";
			ItemInfo.transform.Find("Name").GetComponent<TextMesh>().text = "";
			ItemInfo.transform.Find("Icon").gameObject.SetActive(false);
			ItemInfo.transform.Find("Dec").GetComponent<TextMesh>().text = "";
		}
	}
	
	/// <summary>
	/// Lowers the info panel after 2.5 seconds, or right away if ItemInfo has cleared the panel and
	/// hidden the icon; ItemInfo stops this coroutine if a new selection arrives first.
	/// </summary>
	private IEnumerator ItemInfoHide()
	{
		GameObject ItemLayer=InfoLayer.transform.Find("BGFrame/Icon").gameObject;
		
		float Count=2.5f;
		do
		{
			Count-=Time.deltaTime;
			if(!ItemLayer.activeSelf)
			{
				break;
			}
			yield return null;
			
		}while(Count>0);
		
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);
	}
}
