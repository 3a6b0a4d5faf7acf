/*
 * Shows a confirmation dialog that lists characters chosen for selling. CreateUI builds a hidden
 * copy of the prefab under the main UI anchor, and DestroyUI removes the copy held in the static
 * instance field, which Awake fills. Show activates the dialog, stores the callback and lays out
 * one icon tile per qualifying character. OK runs the stored callback and then destroys the
 * dialog. Cancel and the back button only destroy it. Start separately loads localized YES/NO
 * sprites for the buttons.
 */
using System.Collections;
using UnityEngine;

public class AS_CharSellDialogClass 
	: MonoBehaviour {
	// 引用
	public tk2dUIScrollableArea scrollAreaClass;
	public GameObject DummyButton;
	
	// 進入點
	protected System.Action CallBack;

	// 元件
	protected AS_BackButtonClass BackButton;

	// 本地化變數設定
	private tk2dSpriteCollectionData CollectionData;

	// 初始化
	public static	AS_CharSellDialogClass	instance;
	void Awake() {
		instance	= this;
		
		BackButton	= GetComponent<AS_BackButtonClass>();
	}

	void Start() {
		StartCoroutine(LoadCollectionData());
	}
	
	// Load 本地化資源
	IEnumerator LoadCollectionData() {
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(
					gameObject,
					AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection",
					true );
		// Waits one frame at a time until the loader reports done; the button sprites are set only
		// if data actually arrived.
		while(!loader.Loaded) {
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset();

		if(CollectionData != null) {
			AS_EditorSetSprite.SetSprite(gameObject, "OKButton/ButtonGraphic/Text",
								  CollectionData, "YES");

			AS_EditorSetSprite.SetSprite(gameObject, "CancelButton/ButtonGraphic/Text",
				                  CollectionData, "NO");
		}
	}

	// 更新
	void Update () {
		//--返回按鍵設定
		if(BackButton.IsBackButtonClick(true)) {
			DestroyUI();
		}
	}
	
	// UI "靜態" 初始化建立
	public static void CreateUI() {
		// While a dialog exists this does nothing, so only one is kept at a time; the new copy
		// stays inactive until Show enables it.
		if( instance==null ) {
			GameObject prefab = Resources.Load("UIPrefabs/CharSellDialog",typeof(GameObject)) as GameObject;
			GameObject obj	= GameObject.Instantiate(prefab) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = prefab.transform.localPosition;	
			obj.SetActive(false);
		}
	}

	// UI "靜態" 刪除
	public static void DestroyUI() {
		if( instance!=null ) {
			Destroy(instance.gameObject);
			// Clearing the reference lets the next CreateUI build a fresh dialog.
			instance	= null;
		}
	}	
	
	// 顯示這個TEST UI
	public void Show(System.Action callBack, int[] select) {
		this.gameObject.SetActive(true);
		this.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f,false);
		CallBack	= callBack;
		
		GameObject starPrefab = Resources.Load("CharBox/Info_Level",typeof(GameObject)) as GameObject;
		
		int starPos = 0;
		// Non-positive UIDs, UIDs with no character data and characters below rarity 3 are skipped
		// and take no grid slot.
		for(int i=0; i<select.Length; i++) {
			if(select[i] <= 0)
				continue;
			
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(select[i]);
			if(charData == null)
				continue;
			
			AS_CharacterDefine tDefine = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
			if(tDefine.rare < 3)
				continue;
			
			GameObject dummyChar = GameObject.Instantiate(DummyButton) as GameObject;
			dummyChar.transform.parent =  DummyButton.transform.parent;
			dummyChar.transform.localScale = DummyButton.transform.localScale;
			// Tiles fill rows of five, 0.15 apart; for example starPos 7 gives column 2 and row 1,
			// an offset of (0.30, -0.15).
			dummyChar.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.15f*(starPos%5),-0.15f*(starPos/5),0);
			starPos++;
			
		    GameObject star = GameObject.Instantiate(starPrefab) as GameObject;
			star.transform.parent = dummyChar.transform;
			star.transform.localPosition = starPrefab.transform.localPosition;
			star.transform.localScale = starPrefab.transform.localScale;
			star.SetActive(true);
			
			tk2dTextMesh starTextMesh = star.GetComponent<tk2dTextMesh>();
			// A character at its max level shows "MAX" in red; otherwise its level shows in white.
			starTextMesh.text = (charData.level == tDefine.maxLevel) ? "MAX" : charData.level.ToString();
			starTextMesh.color = (charData.level == tDefine.maxLevel) ? new Color(1f, 0.25f, 0.25f) : new Color(1f, 1f, 1f);
			
			dummyChar.SetActive(true);
			
			//--元素設定
			(dummyChar.transform.Find("Element").GetComponent<tk2dSprite>()).SetSprite(AS_Define.ParseElement(tDefine.element1,tDefine.spCard));
			
			//--頭像設定
			MeshRenderer iconTexture = dummyChar.transform.Find("Icon").GetComponent<MeshRenderer>();
			AssetsBundleObj iconAsset = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charData.ID, false);
			// With no icon texture the renderer is hidden rather than showing the template's
			// material.
			if(iconAsset.texture != null)
			{
				iconTexture.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
				iconTexture.material.mainTexture = iconAsset.texture;
				iconTexture.GetComponent<Renderer>().enabled = true;
			}
			else
			{
				iconTexture.GetComponent<Renderer>().enabled = false;
			}
		}
		// Uses the final tile count; for 7 tiles, 7/5 is 1 row down, so the length is |y - 0.15| +
		// 0.2.
		scrollAreaClass.ContentLength = Mathf.Abs(DummyButton.transform.localPosition.y-0.15f*(starPos/5))+0.2f;
		this.transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(917),18);	
	}
	
	void OkButton() {
		// OK without a callback still closes the dialog.
		if( CallBack!=null )
			CallBack();
		
		DestroyUI();
	}
	
	void CancelButton() {
		DestroyUI();
	}

}
