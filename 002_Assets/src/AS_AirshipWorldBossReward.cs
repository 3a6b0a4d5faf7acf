/*
 * Lists the rewards of one world boss as a grid of four columns. Show activates the layer, runs a
 * scale-in and builds the grid once the scale-in ends. BuildList places the participation gift
 * first, then moves the completion header down and continues the grid past a row boundary with the
 * completion gifts. CreateButton turns each positive field of a gift into its own cell, cloning
 * the template cell and an icon from the ResourceMulti templates. Character and limited ticket
 * icons load in coroutines and stay hidden until a texture arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipWorldBossRewardClass : MonoBehaviour {
	
	public static AS_AirshipWorldBossRewardClass instance = null;
	
	public GameObject NormalText;
	public GameObject CompleteText;
	
	public tk2dUIScrollableArea ScrollAreaClass;
	public GameObject DummyButton;
	/// <summary>
	/// Holds one child template per resource kind, looked up by name in CreadResource.
	/// </summary>
	public GameObject ResourceMulti;
	
	private tk2dSpriteCollectionData CollectionData;
	
	private int BossID = 0;
	
	void Awake() {
		
		instance = this;
		
	}
	
	void OnDestroy() {
		
		instance = null;
		
	}
	
	public static void CreateUI() {
		
		if ( instance == null ) {
			
			GameObject prefab = Resources.Load("UIPrefabs/AirshipWorldBossRewardLayer", typeof(GameObject)) as GameObject;
			GameObject go = GameObject.Instantiate(prefab) as GameObject;
			
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			
			go.SetActive(false);
			
		}
		
	}
	
	public static void DestroyUI() {
		
		if ( instance != null ) {
			
			GameObject.Destroy(instance.gameObject);
			instance = null;
			
		}
		
	}
	
	public void OnBackButtonClick() {
		
		DestroyUI();
		
	}
	
	public void Show(int bossID) {
		
		this.gameObject.SetActive(true);
		this.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		
		BossID = bossID;
		
		StartCoroutine(WaitShow());
		
	}
	
	IEnumerator WaitShow() {
		
		UIFadeInOut fade = this.gameObject.GetComponent<UIFadeInOut>();
		
		while(fade.IsScaleEnd() == false) {
			
			yield return null;
			
		}
		
		BuildList();
		
	}
	
	void BuildList() {
		
		AS_AirShipWorldBossDefine def = AS_AirShipWorldBossTable.Instance().Find(BossID);
		
		int count = 0;
		
		// 参加報酬 
		if ( def.participateGift != null ) {
			
			// count is the next free cell index. CreateButton returns it advanced past the cells
			// it added.
			count = CreateButton(count, def.participateGift);
			
		}
		
		this.NormalText.SetActive(count > 0);
		
		// 討伐報酬 
		this.CompleteText.SetActive(def.completeGifttList.Count > 0);
		
		// 新規ライン 
		if ( count > 0 ) {
			
			// Jumps to a later row boundary. Three cells give 3+8-3 = 8, so completion gifts start
			// on row 2 and the header moves down 0.4. Four cells give 12, which is row 3.
			count += 8 - (count%4);
			this.CompleteText.transform.localPosition += new Vector3(0.0f, -0.2f*(count/4), 0.0f);
			
		}
		
		// 報酬リスト 
		foreach( var reward in def.completeGifttList ) {
			
			count = CreateButton(count, reward);
			
		}
		
		
	}
	
	/// <summary>
	/// Adds one cell for each field above zero, in the fixed order below, and returns the index
	/// plus the number of cells added. A gift with no positive field adds nothing.
	/// </summary>
	int CreateButton(int index, AS_Gift data) {
		
		
		//---------------------------------
		// G 
		if ( data.money > 0 ) {
			
			GameObject coin = CreadeButton(index, data.money + " G");
			CreadResource(coin, "Point").GetComponent<tk2dSprite>().SetSprite("Coin_big");
			
			index += 1;
			
		}
		
		
		//---------------------------------
		// PT 
		if ( data.friendPoint > 0 ) {
			
			GameObject button = CreadeButton(index, data.friendPoint + " PT");
			CreadResource(button, "Point").GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
			
			index += 1;
			
		}
		
		
		//---------------------------------
		// キャラ 
		if ( data.charID > 0 ) {
			
			GameObject button = CreadeButton(index, data.charCount.ToString());
			
			GameObject icon = CreadResource(button, "Icon");
			
			// The character icon loads in a coroutine, so the cell appears before its texture.
			StartCoroutine(LoadIcon(icon, data.charID));
			
			index += 1;
			
		}
		
		
		//---------------------------------
		// 魔石 
		if ( data.magicStone > 0 ) {
			
			GameObject button = CreadeButton(index, data.magicStone.ToString());
			
			GameObject icon = CreadResource(button, "MagicStone");
			
			index += 1;
			
		}
		
		
		//---------------------------------
		// アイテム 
		if ( data.itemID > 0 ) {
			
			GameObject button = CreadeButton(index, data.itemCount.ToString());
			
			GameObject icon = CreadResource(button, "Item");
			icon.transform.Find("Icon").gameObject.SetActive(true);
			
			AS_ItemDefine def = AS_ItemDataDefine.GetInstance().Find(data.itemID);
			if(def != null) {
				icon.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(def.icon, 0);
			}
			
			index += 1;
			
		}
		
		
		//---------------------------------
		// クエストコンテニュー 
		if ( data.continueTicket > 0 ) {
			
			GameObject button = CreadeButton(index, data.continueTicket.ToString());
			
			GameObject icon = CreadResource(button, "Ticket");
			icon.GetComponent<tk2dSprite>().SetSprite("continueitem_big");
			
			index += 1;
			
		}
		
		//---------------------------------
		// ガチャチケット 
		if(data.gachaTicket > 0) {
			
			GameObject button = CreadeButton(index, data.gachaTicket.ToString());
			
			GameObject icon = CreadResource(button, "Ticket");
			icon.GetComponent<tk2dSprite>().SetSprite("ticket_big");
			
			index += 1;
			
		}
		
		//---------------------------------
		// スタミナ支給 
		if(data.staminaTicket > 0) {
			
			GameObject button = CreadeButton(index, data.staminaTicket.ToString());
			
			GameObject icon = CreadResource(button, "Ticket");
			icon.GetComponent<tk2dSprite>().SetSprite("staminafruit_big");
			
			index += 1;
			
		}
		
		//---------------------------------
		// 期間限定ガチャチケット 
		if(data.exTicketID > 0) {
			
			GameObject button = CreadeButton(index, data.exTicketCount.ToString());
			
			GameObject icon = CreadResource(button, "TicketEx");
			StartCoroutine( LoadTicket(icon.transform.Find("Icon").GetComponent<MeshRenderer>(), data.exTicketID));
			
			index += 1;
			
		}
		
		//---------------------------------
		// エナジーチケット 
		if(data.energyTicket > 0) {
			
			GameObject button = CreadeButton(index, data.energyTicket.ToString());
			
			GameObject icon = CreadResource(button, "Energy");
			
			index += 1;
			
		}
		
		//---------------------------------
		// クエストチケット 
		if(data.questTicket > 0) {
			
			GameObject button = CreadeButton(index, data.questTicket.ToString());
			
			GameObject icon = CreadResource(button, "Quest");
			
			index += 1;
			
		}
		
		
		//=====================================================
		
		return index;
		
	}
	
	/// <summary>
	/// Positions the cell by grid. Index 5 is column 5%4 = 1 and row 5/4 = 1, an offset of (0.2,
	/// -0.2) from the template.
	/// </summary>
	GameObject CreadeButton(int index, string str) {
		
		GameObject button = Instantiate(DummyButton) as GameObject;
		button.SetActive(true);
		
		button.transform.parent = DummyButton.transform.parent;
		button.transform.localScale = DummyButton.transform.localScale;
		button.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.2f*(index%4), -0.2f*(index/4), 0.0f);
		
		button.transform.Find("Count").GetComponent<tk2dTextMesh>().text = str;
		
		return button;
		
	}
	
	/// <summary>
	/// Clones the named template child into the cell, keeping the template's own local position and
	/// scale.
	/// </summary>
	GameObject CreadResource(GameObject button, string name) {
		
		GameObject prefab = ResourceMulti.transform.Find(name).gameObject;
		GameObject go = GameObject.Instantiate(prefab) as GameObject;
		
		go.transform.parent = button.transform;
		go.transform.localPosition = prefab.transform.localPosition;
		go.transform.localScale = prefab.transform.localScale;
		go.SetActive(true);
		
		return go;
		
	}
	
	/// <summary>
	/// Sets the element sprite at once when the character is defined, then waits for the icon
	/// bundle. The renderer stays on only when a texture was loaded.
	/// </summary>
	IEnumerator LoadIcon(GameObject go, int charID) {
		
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(charID);
		
		if ( def != null ) {
			go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite (AS_Define.ParseElement(def.element1, def.spCard));
		}
		
		MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
		
		while (obj.Loaded == false) {
			
			yield return null;
			
		}
		
		MeshIcon.material.mainTexture = obj.texture;
		MeshIcon.GetComponent<Renderer>().enabled = MeshIcon.material.mainTexture != null;
		
	}
	
	
	/// <summary>
	/// Reads the ticket bundle from the persistent data folder once caching is ready. An error
	/// clears the texture; otherwise the main asset becomes the texture. The bundle is unloaded
	/// with false, which keeps that loaded texture. The renderer is hidden during the load and
	/// enabled only when a texture is set.
	/// </summary>
	private IEnumerator LoadTicket(MeshRenderer mesh, int id) {
		
		mesh.gameObject.SetActive(true);
		mesh.GetComponent<Renderer>().enabled = false;
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
		string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";
		while(Caching.ready == false)
			yield return null;
		
		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;
		
		if (!string.IsNullOrEmpty(wwwTicket.error)) {
			AS_Log.Log("Error or time out : " + wwwTicket.error);
			mesh.material.mainTexture = null;
		} else if (wwwTicket.assetBundle != null) {
			
			if (wwwTicket.assetBundle.mainAsset != null) {
				mesh.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
			}
			wwwTicket.assetBundle.Unload(false);
		}
		wwwTicket.Dispose();
		wwwTicket = null;
		
		mesh.GetComponent<Renderer>().enabled = mesh.material.mainTexture != null;
		
	}
	
	
}
