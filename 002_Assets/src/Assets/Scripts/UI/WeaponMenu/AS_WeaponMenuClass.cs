/*
 * Builds the weapon menu screen: Awake registers the singleton and loads a localized sprite
 * collection asynchronously, then sets the three button labels and the title once the collection
 * arrives. Show activates the layer, rebuilds the ticket list from the weapon level table and
 * slides the buttons in one after another. The three click handlers pass navigation to the main
 * button bar, and Hide releases the back bar and reports completion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_WeaponMenuClass : MonoBehaviour {
	public GameObject[] ButtonList;

	public GameObject TitleLayer;	
	
	public GameObject ItemBG;
	
	public GameObject DummyButton;
	
	public static AS_WeaponMenuClass Instance;
	
	private bool isFromShip = false;

	private tk2dSpriteCollectionData CollectionData;
	
	void Awake()
	{
		Instance = this;
		
		StartCoroutine(LoadCollectionData());
		
	}
	
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath()+"/UI/WeaponMenuTextSpriteCollection", false);
		// Loaded is polled each frame. Data is read before Reset, and a null result leaves the
		// prefab's own sprites in place.
		while(!loader.Loaded) {
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset();
		
		if(CollectionData != null){
			AS_EditorSetSprite.SetSprite(gameObject,"ScrollableArea/Content/CharButton/ButtonGraphic/TextIcon",
			                             CollectionData,"weapon_menu_1");
			AS_EditorSetSprite.SetSprite(gameObject,"ScrollableArea/Content/WeaponButton/ButtonGraphic/TextIcon",
			                             CollectionData,"weapon_menu_2");
			AS_EditorSetSprite.SetSprite(gameObject,"ScrollableArea/Content/SmeltingButton/ButtonGraphic/TextIcon",
			                             CollectionData,"weapon_menu_3");
			AS_EditorSetSprite.SetSprite(gameObject,"Title",
			                             CollectionData,"text_weapon");
		}
	}
	
	void OnDestroy()
	{
		Instance = null;
	}
	
	public static void CreateUI()
	{
		if(Instance == null) {
			GameObject rec = Resources.Load("UIPrefabs/WeaponMenuLayer", typeof(GameObject)) as GameObject;
			GameObject go = (GameObject)GameObject.Instantiate(rec);
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = rec.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(Instance != null) {
			GameObject.Destroy(Instance.gameObject);
			Instance = null;
		}
		AS_CharacterListWeaponClass.DestroyUI();
	}
	
	public void ShowFromShip()
	{
		Show();
		// The flag is set after Show because Show clears it first.
		isFromShip = true;
	}
	
	public void Show()
	{
		isFromShip = false;
		
		gameObject.SetActive(true);
		AS_BackBarClass.Show(TitleLayer);
		
		BuildItemList();
		StartCoroutine(coShow());
	}
	
	IEnumerator coShow()
	{
		for(int i = 0 ; i < ButtonList.Length ; ++ i)
		{
			ButtonList[i].GetComponent<UIFadeInOut>().MoveEffect(1.5f,0.5f, UIFadeInOut.DefSpeed, true);
			// Each button starts 0.065 s after the previous one; with four buttons, the last
			// begins at 0.195 s.
			yield return new WaitForSeconds(0.065f);
		}
	}
	
	public void Hide()
	{
		AS_BackBarClass.Hide();
		
		// The reparent is skipped when TitleLayer is null.
		if(TitleLayer != null) {
			TitleLayer.transform.parent = transform;
		}
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	void EquipButtonClick()
	{
		AS_MainButtonBarClass.instance.ToEquipWeapon();
	}
	
	void WeaponButtonClick()
	{
		AS_MainButtonBarClass.instance.ToWeapon();
	}
	
	void SmeltingButtonClick()
	{
		AS_MainButtonBarClass.instance.ToSmelting();
	}
	
	void BuildItemList()
	{		
		List<int> ItemList = new List<int>();
		int tmpID = 0;
		
		// Collects every distinct item id across all level definitions, in first-seen order; the
		// IndexOf check keeps duplicates out.
		foreach (KeyValuePair<int, MS_WeaponLevelDefine> keyValue in MS_WeaponLevelTable.Instance().dataMap) {
			for (int i = 0; i < keyValue.Value.itemList.Count; i++) {
				tmpID = keyValue.Value.itemList[i].id;
				
				if(ItemList.IndexOf(tmpID) == -1) {
					ItemList.Add(tmpID);
				}
			}
		}
		
		for (int i = 0; i < ItemList.Count; i++) {
			// Each clone of the template goes under the template's parent, 80 units below the
			// previous row: item 0 sits at the template's position and item 2 sits 160 below it.
			GameObject go = (GameObject)GameObject.Instantiate(DummyButton);			
			go.SetActive(true);			
			
			go.transform.parent = DummyButton.transform.parent;
			go.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0, -80 * i, 0);
			go.transform.localScale = DummyButton.transform.localScale;
			
			int ItemID = ItemList[i];
			go.name = ""+ItemID;
			
			go.transform.Find("Icon").GetComponent<MS_SlotIconClass>().SetTicketIcon(ItemID);
			go.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(ST.EXTICKET+ItemID);
			
			AS_ItemData exItemData = AS_GlobalData.Instance.GetExGachaTicketData(ItemID);
			go.transform.Find("IconCount").GetComponent<tk2dTextMesh>().text = exItemData.count.ToString();
		}
		
		// The background height covers all rows plus 20, so three items give 20 + 80 × 3 = 260.
		// With no items, the background is hidden.
		if(ItemList.Count > 0) {
			Vector2 VEC = ItemBG.GetComponent<tk2dSlicedSprite>().dimensions;
			VEC.y = 20 + 80 * ItemList.Count;
			ItemBG.GetComponent<tk2dSlicedSprite>().dimensions = VEC;
		}else{
			ItemBG.SetActive(false);
		}
	}
	
}
