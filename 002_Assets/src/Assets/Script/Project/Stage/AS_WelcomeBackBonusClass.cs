/*
 * Builds and plays the welcome-back bonus popup. It shows a stamp card with one slot per gift day,
 * animates the stamp for a newly reached day, and writes an NPC line about that day's gift.
 * CreateUI instantiates the layer prefab, and Awake registers the static instance and caches child
 * objects. Show moves the layer off-screen while coShow builds the slots, then moves it back and
 * starts StartEffect. StartEffect blocks UI input until the scale-in ends, drops the stamp, sets
 * the text and finally reveals the OK button, which OkButtonClick waits for before Hide destroys
 * the layer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AS_WelcomeBackBonusClass : MonoBehaviour {
	public GameObject	WelcomeBackBonusLayer;
	
	private UIFadeInOut WelcomeBackBonusFadeInOut;
	
	private GameObject	Button;
	
	/// <summary>
	/// Slot objects in day order, so index StampCount-1 holds the slot for day StampCount.
	/// </summary>
	private List<GameObject> StampList = new List<GameObject> ();
	private GameObject	DummySlot;
	/// <summary>
	/// Indexed by the numeric value of AS_WelcomeBackGiftType in coShow, so the name order in Awake
	/// must follow that enum's values.
	/// </summary>
	private GameObject[]	DummyResource;
	
	/// <summary>
	/// Stamp of the newly reached day; it is hidden in coShow and animated in StartEffect, and is
	/// null when no new day was reached.
	/// </summary>
	private GameObject CurStamp;
	
	/// <summary>
	/// True when the day count changed since the last Show; StartEffect's shrink loop runs only
	/// while it is set.
	/// </summary>
	private bool TodayStamp;
	
	private tk2dSpriteCollectionData CollectionData;
	/// <summary>
	/// Set in Awake and cleared by OnDestroy and DestroyUI; CreateUI builds a layer only while it
	/// is null.
	/// </summary>
	public static AS_WelcomeBackBonusClass instance;
	private bool isLoadItem = true;
	
	void Awake () {
		instance = this;
		
		WelcomeBackBonusFadeInOut = WelcomeBackBonusLayer.GetComponent<UIFadeInOut>();
		Button = WelcomeBackBonusLayer.transform.Find("OKButton").gameObject;
		DummySlot = WelcomeBackBonusLayer.transform.Find("Stamp/Dummy").gameObject;
		Transform tsResources = WelcomeBackBonusLayer.transform.Find("Stamp/DummyResource");
		// "Special" appears at three positions, so those gift types all resolve to a child by the
		// same name.
		string[] rName = new string[]{"Special","Money","FriendPoint","MagicStone","Char","Item","Ticket","Stamina","Continue","TicketEx","Special","Quest", "Special"};
		DummyResource = new GameObject[rName.Length];
		for(int i=0; i<DummyResource.Length; i++) {
			DummyResource[i] = tsResources.transform.Find(rName[i]).gameObject;
		}
		TextMesh npcText = WelcomeBackBonusLayer.transform.Find("NPC/Text").GetComponent<TextMesh>();
		AS_Localization l = AS_ProjectSetting.Instance.localization;
		// Japanese text gets smaller characters, tighter spacing and wraps at 12 instead of 11.
		if (l == AS_Localization.JP) {
			npcText.characterSize = 10f;
			npcText.lineSpacing = 0.9f;
			npcText.text = StringCommand.LimitMultiLine (ST.sys(1208), 12);
		}else{
			npcText.text = StringCommand.LimitMultiLine (ST.sys(1208), 11);
		}
	}
	
	void Start () {
		StartCoroutine(LoadCollectionData());
	}
	
	/// <summary>
	/// Polls the loader once per frame until Loaded, keeps Data and resets the loader; if no data
	/// arrived, the header sprite keeps its prefab look.
	/// </summary>
	System.Collections.IEnumerator LoadCollectionData () {
		var loader = AS_AssetsBundleCollectionDataClass.Load(WelcomeBackBonusLayer, AS_Define.GetLocalizationPath() + "/UI/LoginBonusTextSpriteCollection", false);
		while (!loader.Loaded) yield return null;
		CollectionData = loader.Data;
		loader.Reset();
		
		if (CollectionData != null)
			AS_EditorSetSprite.SetSprite(WelcomeBackBonusLayer, "BGFrame/Text", CollectionData, "welcome_back");
	}


	void OnDestroy () {
		instance = null;
	}



	
	/// <summary>
	/// Does nothing while an instance is registered. Setting parent keeps the world position, so
	/// the prefab's local position is copied back to place the layer relative to the anchor.
	/// </summary>
	public static void CreateUI () {
		
		if (instance == null) {
			GameObject obj = Resources.Load("UIPrefabs/WelcomeBackBonusLayer", typeof(GameObject)) as GameObject;
			GameObject layer = GameObject.Instantiate(obj) as GameObject;
			layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			layer.transform.localPosition = obj.transform.localPosition;
			layer.SetActive(false);
			
			
			
		}
	}
	
	/// <summary>
	/// Clears instance immediately even though Destroy takes effect later in the frame, so a
	/// following CreateUI builds a fresh layer.
	/// </summary>
	public static void DestroyUI () {
		if(instance != null)
		{
			UnityEngine.Object.Destroy(instance.WelcomeBackBonusLayer);
			
			instance = null;
		}
	}
	
	public void Show () {
		instance.WelcomeBackBonusLayer.SetActive(true);
		
		// Raised 10000 units so slots built over several frames are not seen half-made; coShow
		// lowers it by the same amount when done.
		WelcomeBackBonusLayer.transform.localPosition += new Vector3(0f, 10000, 0f);
		StartCoroutine (coShow ());
	}
	
	private System.Collections.IEnumerator coShow () {
		GameObject Stamp;
		int StampCountLast = AS_GlobalData.Instance.welcomeBackDayCount;
		int StampCount = AS_GlobalData.Instance.welcomeBackDayCountNew;
		// The new count is stored as the last count, so a later Show sees no change and animates
		// no stamp.
		AS_GlobalData.Instance.welcomeBackDayCount = AS_GlobalData.Instance.welcomeBackDayCountNew;
		// Five slots per row: totalDay 7 gives 6/5+1 = 2 rows, totalDay 5 gives 1.
		int rowCount = (AS_WelcomeBackGiftTable.Instance.welcomeBackGift.totalDay - 1 ) / 5 + 1;
		
		for(int i=1; i<=AS_WelcomeBackGiftTable.Instance.welcomeBackGift.totalDay; i++) {
			GameObject Item = (GameObject) MonoBehaviour.Instantiate(DummySlot);
			Item.transform.parent = DummySlot.transform.parent;
			// Column (i-1)%5 and row (i-1)/5: day 7 lands at column 1, row 1, giving (210, -196).
			Vector3 pos = new Vector3(((i-1)%5) * 196 +14, -196 * ((i-1)/5), DummySlot.transform.localPosition.z);
			// A single row is moved down one row.
			if (rowCount == 1){
				pos.y -= 196;
			}
			Item.transform.localPosition = pos;
			
			Item.SetActive(true);
			Item.transform.Find("Number").GetComponent<tk2dTextMesh>().text = i.ToString();
			// gift is read from index 1 to totalDay, so it needs at least totalDay+1 entries.
			int index = (int)AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].type;
			
			GameObject rec = DummyResource[index];
			GameObject IconObj = (GameObject) GameObject.Instantiate(rec);
			IconObj.name = rec.name;
			IconObj.SetActive(true);
			IconObj.transform.parent = Item.transform;
			IconObj.transform.localScale = rec.transform.localScale;
			IconObj.transform.localPosition = rec.transform.localPosition;
			
			// A Char gift waits for its icon inside this loop, so later slots are not created
			// until it loads; Ticket loads run as separate coroutines and do not hold the loop.
			switch(AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].type) {
			case AS_WelcomeBackGiftType.Char :
			{
				Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].count.ToString();
				MeshRenderer MeshIcon = IconObj.transform.Find("Icon").GetComponent<MeshRenderer>();
				MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
				
				int charID = AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].number;
				AssetsBundleObj o = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
				while (!o.Loaded) {
					yield return null;
				}
				MeshIcon.GetComponent<Renderer>().material.mainTexture = o.texture;
				// The icon stays hidden when no texture was found.
				MeshIcon.GetComponent<Renderer>().enabled = o.texture != null;
				
				AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].number);
				IconObj.transform.Find("element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
				
			}
				break;
			
			case AS_WelcomeBackGiftType.Item : {
				Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].count.ToString();
				
				IconObj.transform.Find ("Icon").gameObject.SetActive (true);
				
				AS_ItemDefine def = AS_ItemDataDefine.GetInstance().Find(AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].number);
				if( def != null) {
					IconObj.transform.Find ("Icon/Icon").GetComponent<MS_SlotIconClass> ().SetItemIcon (def.icon, 0);
				}
				break;
			}
				
			case AS_WelcomeBackGiftType.Ticket:
				
				StartCoroutine (LoadTicket (IconObj.GetComponent<MeshRenderer>(), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].number));
				break;
			}
			
			// Char and Item labels were set above and FriendPoint and Money get none; Ticket shows
			// its count and every other type shows its number.
			if(AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].type != AS_WelcomeBackGiftType.FriendPoint
			   && AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].type != AS_WelcomeBackGiftType.Item
			   && AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].type != AS_WelcomeBackGiftType.Money
			   && AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].type != AS_WelcomeBackGiftType.Char) {
				Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = (AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].type == AS_WelcomeBackGiftType.Ticket ? AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].count : AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[i].number).ToString();
			}
			
			Stamp = Item.transform.Find("Stamp").gameObject;
			
			// Stamps show for each day up to the new count.
			Stamp.SetActive(i <= StampCount);
			StampList.Add(Item);
		}
		
		TodayStamp = StampCount != StampCountLast;
		// Only a changed count within 1..slot count picks a stamp. For example, last 2 and new 3
		// hides the stamp in StampList[2] for animation.
		if (TodayStamp && StampCount - 1 >= 0 && StampCount <= StampList.Count) {
			CurStamp = StampList[StampCount - 1].transform.Find("Stamp").gameObject;
			CurStamp.SetActive(false);
		}else{
			CurStamp = null;
		}
		
		
		// Hidden until StartEffect ends, so OkButtonClick ignores clicks during the effects.
		Button.SetActive (false);
		WelcomeBackBonusLayer.transform.localPosition -= new Vector3(0f, 10000, 0f);
		WelcomeBackBonusFadeInOut.ScaleEffect (0.3f, 1.1f, 4f, true);
		StartCoroutine (StartEffect ());
	}
	
	public void Hide () {
		WelcomeBackBonusLayer.SetActive(false);
		DestroyUI();
	}
	
	public void OkButtonClick () {
		
		
		if (Button.activeSelf)
			Hide();
	}
	
	System.Collections.IEnumerator StartEffect () {
		// Input is off for the whole UI manager while the popup scales in.
		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = false;
		
		while (!WelcomeBackBonusFadeInOut.IsScaleEnd ()) {
			yield return null;
		}
		
		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = true;
		
		if (CurStamp != null) {
			// After a one-second pause the stamp appears at 8x scale, centred on its slot.
			yield return new WaitForSeconds(1f);
			CurStamp.SetActive(true);
			CurStamp.transform.localScale = new Vector3(8f, 8f, 1f);
			CurStamp.transform.localPosition = new Vector3(0f, 0f, -4f);
		}
		
		yield return null;
		float elapsedTime = 0f;
		
		if (CurStamp != null) {
			Vector3 _s = CurStamp.transform.localScale;
			while (TodayStamp) {
				// The Lerp factor is elapsed/0.5·π/2, reaching 1 at about 0.32 s. Lerp then clamps
				// to 1 and the loop breaks, so the stamp shrinks linearly from 8 to 1 in that
				// time.
				_s.x = Mathf.Lerp(8f, 1f, elapsedTime / 0.5f * (Mathf.PI / 2f));
				if (_s.x <= 1f) {
					break;
				} else {
					_s.y = _s.x;
					CurStamp.transform.localScale = _s;
					elapsedTime += Time.deltaTime;
					yield return null;
				}
			}
			TodayStamp = false;
			// Forces exact unit scale, since the last loop frame stops above 1.
			CurStamp.transform.localScale = new Vector3(1f, 1f, 1f);
			CurStamp.transform.localPosition = new Vector3(0f, 0f, -4f);
			// The stamp effect is moved onto the stamped slot and plays particles and sound,
			// followed by a 0.75 s pause.
			GameObject se = WelcomeBackBonusLayer.transform.Find("StampEffect").gameObject;
			if (se) {
				se.transform.parent = CurStamp.transform.parent;
				se.transform.localPosition = new Vector3(0f, 0f, -3f);
				se.GetComponent<ParticleSystem>().Play();
				se.GetComponent<AudioSource>().Play();
			}
			yield return new WaitForSeconds(0.75f);
		}
		
		TodayStamp = false;
		
		
		GameObject n = WelcomeBackBonusLayer.transform.Find("NPC/Text").gameObject;
		
		if (n) {
			// coShow stored the new count here, and gift is indexed by day, so this reads the gift
			// of the day just stamped. If it is out of range or null, the NPC keeps the text set
			// in Awake.
			int gCount = AS_GlobalData.Instance.welcomeBackDayCount;
			if (gCount < AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift.Length)
			if (AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount] != null) {
				// This default stays for any type without a case below.
				string text = ST.sys(1201);
				switch (AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].type) {
				case AS_WelcomeBackGiftType.Special:
					text = ST.sys(1202);
					AS_Log.Error("Invalid AS_WelcomeBackGiftType encountered at " + gCount);
					break;
					
				case AS_WelcomeBackGiftType.Money:
					text = ST.sys(1203) + "\n" + AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number + "G！";
					break;
					
				case AS_WelcomeBackGiftType.FriendPoint:
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1204), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number);
					break;
					
				case AS_WelcomeBackGiftType.MagicStone:
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1205), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number);
					break;
					
				case AS_WelcomeBackGiftType.Char:
					// Character, item and ticket names are string ids: the gift number plus a
					// fixed offset per type.
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1206), ST.s(AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number + 600000));
					break;
					
				case AS_WelcomeBackGiftType.Item:
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1207), ST.s(AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number + 100000), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].count);
					break;
					
				case AS_WelcomeBackGiftType.Quest:
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1014), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number);
					break;
					
				case AS_WelcomeBackGiftType.Stamina:
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1012), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number);
					break;
					
				case AS_WelcomeBackGiftType.Continue:
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1013), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number);
					break;
					
				case AS_WelcomeBackGiftType.Ticket:
					text = ST.sys(1203) + "\n" + (ST.s(1900000 + AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number)) + " x" + AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].count;
					
					break;
					
				case AS_WelcomeBackGiftType.Uses:
					text = ST.sys(1203) + "\n" + string.Format(ST.sys(1030), AS_WelcomeBackGiftTable.Instance.welcomeBackGift.gift[gCount].number);
					break;
				}
				
				// Wraps at 11 regardless of localization, unlike the Japanese setting in Awake.
				text = StringCommand.LimitMultiLine (text, 11);
				n.GetComponent<TextMesh>().text = text;
			}
		}
		// Enabled only after all effects and the text are done.
		Button.SetActive (true);
	}
	
	/// <summary>
	/// Loads a ticket texture from a local asset bundle file named by the ticket id, after the
	/// cache system reports ready.
	/// </summary>
	System.Collections.IEnumerator LoadTicket(MeshRenderer mesh, int id){
		mesh.gameObject.SetActive(true);
		// The renderer stays hidden until the result is known; the last line shows it only if a
		// texture was set.
		mesh.GetComponent<Renderer>().enabled = false;
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		var url = "file://" + Application.persistentDataPath + "/Other/" + "Ticket" + id + ".unity3d";
		
		while(!Caching.ready) {
			yield return null ;
		}
		
		WWW wwwTicket = new WWW(url) ;
		yield return wwwTicket;
		
		if (!string.IsNullOrEmpty(wwwTicket.error)) {
			AS_Log.Log("Error or time out : " + wwwTicket.error);
			// On any load error the material is left without a texture.
			mesh.GetComponent<Renderer>().material.mainTexture = null;
			
		} else if(wwwTicket.assetBundle != null) {
			if (wwwTicket.assetBundle.mainAsset != null) {
				mesh.GetComponent<Renderer>().material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
			}
			// Unload(false) frees the bundle but keeps the texture already assigned to the
			// material.
			wwwTicket.assetBundle.Unload(false);
		}
		wwwTicket.Dispose();
		wwwTicket = null;
		mesh.GetComponent<Renderer>().enabled = mesh.GetComponent<Renderer>().material.mainTexture != null;
	}
	
	
	
}
