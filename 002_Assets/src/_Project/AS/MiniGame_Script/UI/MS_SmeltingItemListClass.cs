/*
 * Runs a pop-up for choosing smelting items. CreateUI builds it hidden, and Show opens it and lays
 * out one button per usable ticket. Each button edits one shared selection list and reports back
 * through SelectItem and ShowInfo. Confirm works only when the list holds exactly three entries,
 * and OkButtonClick hands the list to the owning screen's MS_SmeltingClass before closing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MS_SmeltingItemListClass : MonoBehaviour 
{
	public tk2dUIScrollableArea ScrollAreaClass;
	public GameObject DummyButton;
	public GameObject ConfirmLayer;
	public GameObject ConfirmButton;
	public GameObject EmptyText;
	public TextMesh TextDes;
	
	GameObject MainObject;

	// Singleton
	public static MS_SmeltingItemListClass instance;

	int MAX_INPUT = 3;
	/// <summary>
	/// BuildList hands this same list object to every button, so their Add and RemoveAll calls
	/// change it directly.
	/// </summary>
	List<int> InputItem = new List<int>();
	
	void Awake()
	{
		instance = this;
	}
	
	void Start () 
	{
		StartCoroutine( LoadCollectionData() );
	}
	
	IEnumerator LoadCollectionData()
	{		
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load( gameObject,  AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true );
		while( !loader.Loaded )
		{
		    yield return null;
		}
		
		tk2dSpriteCollectionData CollectionData = loader.Data;
		loader.Reset();
		
		if( CollectionData != null )
		{
			AS_EditorSetSprite.SetSprite( gameObject, "ConfirmLayer/OKButton/ButtonGraphic/TextIcon", CollectionData, "YES" );
		}
	}	
	
	void OnDestroy()
	{
		instance = null;
	}
	
	#region Is UI
	public static GameObject CreateUI()
	{
		GameObject asset = Resources.Load("UIPrefabs/SmeltingItemListLayer", typeof(GameObject)) as GameObject;
		GameObject dialog = GameObject.Instantiate(asset) as GameObject;
		// The parent is set first, so the prefab's local position that follows places the dialog
		// relative to the anchor.
		dialog.transform.parent = GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ).transform;	
		dialog.transform.localPosition = asset.transform.localPosition;	
		dialog.SetActive( false );

		return dialog;
	}

	public static void DestroyUI()
	{
		if (instance != null)
		{
			GameObject.Destroy(instance.gameObject);	
			instance = null;
		}
	}
	#endregion

	void OnBackButtonClick()
	{
		DestroyUI();
	}
	
	public void Show( List<int> inputItem, GameObject mainObject )
	{
		gameObject.SetActive( true );
		MainObject = mainObject;
		InputItem.AddRange( inputItem );
		BuildList();
	}
	
	public void BuildList()
	{
		int StringID = GetComponent<UITextMeshClass>().GetStartID();
		int PosIndex = 0;
		// Walks the tickets from last to first, so the last ticket in the global data gets the
		// first grid cell.
		for( int i = AS_GlobalData.Instance.exGachaTicket.Count - 1; i >= 0; i -- )
		{
			AS_ItemData Item = AS_GlobalData.Instance.exGachaTicket[i];

			if ( Item.count == 0 )
			{
				continue;
			}
			MS_SmeltingItemDefine DefItem = MS_SmeltingItemTable.Instance().Find( Item.itemID );
			
			// 過濾非強化道具
			if ( DefItem == null
			  || DefItem.smeltGrade == 0 )
			{
				continue;
			}

			GameObject obj = (GameObject)GameObject.Instantiate( DummyButton );
			obj.SetActive(true);
			obj.name = Item.itemID.ToString();
			obj.transform.parent = DummyButton.transform.parent;
			obj.transform.localScale = DummyButton.transform.localScale;
			// Places five buttons per row, 0.19 apart across and 0.22 apart down. The eighth
			// button (PosIndex 7) lands in column 2, row 1, at offset (0.38, -0.22).
			obj.transform.localPosition = DummyButton.transform.localPosition + new Vector3( 0.19f * ( PosIndex % 5 ) , -0.22f * ( PosIndex / 5 ), 0 );

			obj.GetComponent<MS_SmeltingItemButtonClass>().SetInfo( Item, DefItem, InputItem, gameObject );
			
			PosIndex ++;
		}
		
		EmptyText.SetActive( PosIndex == 0 );
		// Rows are counted as PosIndex / 5 + 1, so seven buttons give 2 rows and a length of 0.44
		// + 0.1 = 0.54.
		ScrollAreaClass.ContentLength = Mathf.Abs( -0.22f * ( PosIndex / 5 + 1 ) ) + 0.1f;		
	}

	public void SelectItem( List<int> inputItem )
	{
		InputItem = inputItem;
		// The confirm layer slides in only on the first selection, and later calls just refresh
		// the button.
		if( ConfirmLayer.activeSelf == false )
		{
			ConfirmLayer.SetActive( true );
			ConfirmLayer.GetComponent<UIFadeInOut>().MoveEffectV( -340, -515, UIFadeInOut.DefSpeed, false );
		}
		
		tk2dSlicedSprite ButtonSprite = ConfirmButton.transform.Find( "ButtonGraphic" ).GetComponent<tk2dSlicedSprite>();
		// Confirm stays gray, with its collider off, until exactly MAX_INPUT items are chosen.
		Color color = InputItem.Count == MAX_INPUT ? Color.white : Color.gray;
		ConfirmButton.transform.Find( "ButtonGraphic/TextIcon" ).GetComponent<tk2dSprite>().color = color;
		ConfirmButton.transform.Find( "ButtonGraphic/Text" ).GetComponent<TextMesh>().color = color;
		ButtonSprite.color = color;
		
		ConfirmButton.GetComponent<BoxCollider>().enabled = InputItem.Count == MAX_INPUT;
	}
	
	public void ShowInfo( int item )
	{
		// Looks up two strings by adding the item id to two fixed bases, then limits the joined
		// text with LimitMultiLine.
		TextDes.text = StringCommand.LimitMultiLine( "[ " + ST.s( 1900000 + item ) + " ] : " + ST.s( 2300000 + item ), 25, 2 );
	}
	
	public void OkButtonClick()
	{
		if( MainObject != null )
		{
			MainObject.GetComponent<MS_SmeltingClass>().SetItemSlot( InputItem );	
		}

		Destroy( gameObject );
	}
}
