/*
 * Shows the airship world boss list as a single shared screen. CreateUI clones the layer prefab
 * under the main UI anchor and leaves it inactive. Show activates it, which lets Start begin
 * loading the localized sprite collection, and then waits for that load before BuildList clones
 * one button per entry of the global boss list. The static instance is set in Awake and cleared in
 * OnDestroy and DestroyUI, so CreateUI builds a new layer only when none exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipWorldBossClass : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake. Callers use it right after CreateUI, so they rely on Awake having run while
	/// the prefab was instantiated.
	/// </summary>
	public static AS_AirshipWorldBossClass instance = null;
	
	public tk2dUIScrollableArea ScrollAreaClass;
	public GameObject DummyButton;
	
	private tk2dSpriteCollectionData CollectionData;
	/// <summary>
	/// Set as soon as the loader finishes, even when the loader returns no data. WaitCollection
	/// polls this flag.
	/// </summary>
	bool isCollectionLoaded = false;
	
	
	void Awake() {
		
		instance = this;
		
	}
	
	// Use this for initialization
	void Start () {
		
		StartCoroutine(LoadCollectionData());
		
	}
	
	/// <summary>
	/// Polls the loader each frame, keeps its data and resets the loader. It then puts the three
	/// status sprites on the template button, so every clone made later in BuildList carries them.
	/// </summary>
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/AirshipWorldBossTextSpriteCollection", false);
		while (loader.Loaded == false) {
			yield return null;
		}
		
		isCollectionLoaded = true;
		
		CollectionData = loader.Data;
		loader.Reset();
		
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(this.gameObject, "ScrollableArea/Content/Dummy/ButtonGraphic/State", CollectionData, "event_icon-defeat");
			AS_EditorSetSprite.SetSprite(this.gameObject, "ScrollableArea/Content/Dummy/ButtonGraphic/State1", CollectionData, "event_icon-timeover");
			AS_EditorSetSprite.SetSprite(this.gameObject, "ScrollableArea/Content/Dummy/ButtonGraphic/StaminaIcon", CollectionData, "titleStamina");
		}
		
	}
	
	void OnDestroy() {
		
		instance = null;
		
	}
	
	public static void CreateUI() {
		
		if ( instance == null ) {
			
			GameObject prefab = Resources.Load("UIPrefabs/AirshipWorldBossLayer", typeof(GameObject)) as GameObject;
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
	
	public void Show() {
		
		this.gameObject.SetActive(true);
		
		StartCoroutine(WaitCollection());
		
	}
	
	public void Hide() {
	}
	
	/// <summary>
	/// Start runs only after Show activates the object, so the collection request starts then. This
	/// coroutine holds BuildList back until that request has ended.
	/// </summary>
	IEnumerator WaitCollection() {
		
		while(isCollectionLoaded == false) {
			
			yield return null;
			
		}
		
		BuildList();
		
	}
	
	public void BuildList() {
		
		for( int i=0; i<AS_GlobalData.Instance.airShipBossList.Count; i++ ) {
			
			GameObject go = Instantiate(DummyButton) as GameObject;
			go.SetActive(true);
			
			go.transform.parent = DummyButton.transform.parent;
			go.transform.localScale = DummyButton.transform.localScale;
			// Rows are stacked 0.33 units apart. With three bosses the clones sit at 0, -0.33 and
			// -0.66 below the template, and the content length below becomes 0.33*3+0.1 = 1.09.
			go.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.0f, -0.33f*i , 0);
			go.GetComponent<AS_AirshipWorldBossButtonClass>().SetInfo(AS_GlobalData.Instance.airShipBossList[i]);
			
		}
		
		this.ScrollAreaClass.ContentLength = 0.33f*AS_GlobalData.Instance.airShipBossList.Count+0.1f;
		
	}
	
}
