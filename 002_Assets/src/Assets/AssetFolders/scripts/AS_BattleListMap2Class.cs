/*
 * Builds and runs the event-quest list screen over a zone map. Show records the world and chapter,
 * then LoadMapPerfab loads the zone map from a downloaded bundle or from Resources. It then lights
 * the zone markers and calls LoadMapState, which clones the hidden Dummy button once for each
 * distinct chapter/zone event and lays the clones out. ListFadeIn then slides them in. Start loads
 * localized text sprites onto Dummy; LoadMapState waits up to 3 s for them so that the clones copy
 * them. For no-continue quests a button calls NoContinueConfirm, which keeps the target in
 * tmpWorld, tmpChapter and tmpZone until NoContinueOK uses them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AS_BattleListMap2Class : MonoBehaviour
{

	public GameObject	BattleMapLayer;
	
	public static AS_BattleListMap2Class instance;
	/// <summary>
	/// Pool of cloned list buttons. LoadMapState reuses entries by index and hides any past the
	/// current count, so the list never shrinks.
	/// </summary>
	private List<AS_BattleListMapButtonClass> buttonList = new List<AS_BattleListMapButtonClass>();


	private MeshRenderer		MeshBG;
	private GameObject			ZoneLayer;
	private GameObject			StageListLayer;
	private UIFadeInOut			StageFadeInOut;
	private GameObject			MaskLayer;

	tk2dUIScrollableArea		ZoneListClass;
	/// <summary>
	/// Template for every list button. It stays hidden, and its sprites are set in
	/// LoadCollectionData before any clone is made.
	/// </summary>
	private GameObject			DummyButton;

	private bool				SelFriend;
	private int					World;
	private int					Chapter;

	// no continue mode use
	private int					tmpWorld;
	private int					tmpChapter;
	private int					tmpZone;

	private WWW wwwZone = null;
	/// <summary>
	/// Set only once LoadMapPerfab has placed the zone map. ListFadeIn waits on it for at most 1 s.
	/// </summary>
	private bool				ZoneLoaded = false;

	/// <summary>
	/// Stays null until the quest text collection loads. Both map paths wait up to 3 s for it
	/// before building buttons.
	/// </summary>
	private tk2dSpriteCollectionData CollectionData = null;

	void Awake()
	{
        // Awake runs during Instantiate in CreateUI, so instance is already set when CreateUI
        // calls calcStageSize right after.
        instance = this;

		MeshBG = BattleMapLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		MeshBG.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

		StageListLayer = BattleMapLayer.transform.Find("BattleScrollableArea").gameObject;
		StageFadeInOut = StageListLayer.GetComponent<UIFadeInOut>();

		MaskLayer = StageListLayer.transform.Find("Masks/BottomMask").gameObject;	

		ZoneListClass = StageListLayer.GetComponent<tk2dUIScrollableArea>();

		// Dummy sits inside the scroll area's content container, and clones are parented to the
		// same container.
		DummyButton = ZoneListClass.contentContainer.transform.Find("Dummy").gameObject;

        BattleMapLayer.transform.Find("NoConDialog/Text1").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(824),18);
		BattleMapLayer.transform.Find("NoConDialog/Text2").GetComponent<TextMesh>().text = ST.sys(832);
	}

	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData()
	{
		// The call returns a loader object at once; the coroutine polls Loaded each frame until
		// the bundle is ready.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(BattleMapLayer, AS_Define.GetLocalizationPath() + "/UI/QuestTextSpriteCollection", false);


		while (!loader.Loaded) yield return null;

		CollectionData = loader.Data;
		loader.Reset();

		// Only Dummy is changed here, so only buttons cloned after this point get these sprites.
		if (CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(DummyButton, "ButtonGraphic/Time/TimeD", CollectionData, "text_day");
			AS_EditorSetSprite.SetSprite(DummyButton, "ButtonGraphic/Time/TimeM", CollectionData, "text_min");
			AS_EditorSetSprite.SetSprite(DummyButton, "ButtonGraphic/Time/TimeH", CollectionData, "text_hours");
			AS_EditorSetSprite.SetSprite(DummyButton, "ButtonGraphic/Time/Text", CollectionData, "text_timeleft");
			AS_EditorSetSprite.SetSprite(DummyButton, "IconPlaque/State", CollectionData, "text_up_droprate");
			AS_EditorSetSprite.SetSprite(DummyButton, "InfoButton/ButtonGraphic/Text", CollectionData, "bu_detail");
		}

		// load normal confirm plaque sprite
		loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);

		while (!loader.Loaded) yield return null;

		AS_EditorSetSprite.SetSprite(BattleMapLayer, "NoConDialog/OKButton/ButtonGraphic/Text", loader.Data, "YES");
		AS_EditorSetSprite.SetSprite(BattleMapLayer, "NoConDialog/CancelButton/ButtonGraphic/Text", loader.Data, "NO");
	}

	void OnDestroy()
	{
		if (wwwZone != null)
			wwwZone.Dispose();

		instance = null;
	}

	/// <summary>
	/// Creates the prefab once, parents it under the main UI anchor at the prefab's own local
	/// position, and leaves it inactive until Show.
	/// </summary>
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject go1 = Resources.Load("UIPrefabs/BattleListMap2", typeof(GameObject)) as GameObject;
			GameObject go2 = (GameObject)Instantiate(go1);
			go2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go2.transform.localPosition = go1.transform.localPosition;
            instance.calcStageSize();
			go2.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.BattleMapLayer);
			instance = null;
		}
	}

	/// <summary>
	/// Fits the list to the UI height from ScreenCmd.HightUI. The list origin goes to half that
	/// height. The bottom mask moves by 0.001 per unit of height below 1920: at 1920 it sits at
	/// -1.76, at 1620 at -1.46. Its distance from the origin becomes the visible length, and the
	/// touch collider gets that height, centred half a height down so it reaches from the origin to
	/// the mask.
	/// </summary>
	void calcStageSize()
	{
		int result = ScreenCmd.HightUI();
		
		// set list pos
		Vector3 list_vector = StageListLayer.transform.localPosition;
		list_vector.y = result * 0.5f;
		
		StageListLayer.transform.localPosition = list_vector;
		
		// set mask pos
		list_vector = MaskLayer.transform.localPosition;
		const int dummy2 = 1920;
		list_vector.y = -1.76f - (dummy2 - result) * -0.3f / 300f;
		
		MaskLayer.transform.localPosition = list_vector;
		
		ZoneListClass.VisibleAreaLength = Math.Abs(list_vector.y);
		
		BoxCollider box = StageListLayer.GetComponent<BoxCollider>();
		list_vector = box.size;
		
		list_vector.y = ZoneListClass.VisibleAreaLength;
		
		box.size = list_vector;

        list_vector = box.center;

        list_vector.y = box.size.y * -0.5f;

        box.center = list_vector;
	}

	/// <summary>
	/// Clears ZoneLoaded before starting the map load so that ListFadeIn waits for the new map
	/// rather than a previous one.
	/// </summary>
	public void Show(int world, int chapter)
	{
		World = world;
		Chapter = chapter;
		
		// first battle select tutorial
		AS_TutorialClass.Quest(1);
		
		AS_BackBarClass.ShowBattle(BackButton, null);	
		AS_TopBarClass.instance.gameObject.SetActive(false);

		MeshBG.material.mainTexture = Resources.Load("BattleUI/MapA_bg", typeof(Texture)) as Texture;

		BattleMapLayer.SetActive(true);
		
		ZoneLoaded = false;

		StartCoroutine(LoadMapPerfab());


	}
	
	public void Hide()
	{
		AS_BackBarClass.Hide();
		
		BattleMapLayer.SetActive(false);
		AS_TopBarClass.instance.Show();

		AS_MainButtonBarClass.instance.HideComplete();		
	}
	
	/// <summary>
	/// Closes the no-continue dialog if it is open; only with no dialog open does it return to the
	/// battle main screen for the current world.
	/// </summary>
	public void BackButton()
	{
		if(BattleMapLayer.transform.Find("NoConDialog").gameObject.activeSelf)
		{
			BattleMapLayer.transform.Find("NoConDialog").gameObject.SetActive(false);
		}
		else
		{
			AS_MainButtonBarClass.instance.ToBattleMain(World);
		}
	}
	
	/// <summary>
	/// Any earlier zone map is destroyed first. The bundle path is built from two-digit numbers, so
	/// world 3, chapter 1 gives ZoneMap/Zone03_01Prefab.unity3d. Unload(false) frees the bundle but
	/// keeps the loaded prefab. If there is no bundle or it fails, Prefabs/Zone03_01Prefab is tried
	/// from Resources.
	/// </summary>
	IEnumerator LoadMapPerfab()
	{
		if (ZoneLayer != null)
			Destroy(ZoneLayer);
		
		string url = string.Empty;
		url = "file://" + Application.persistentDataPath + string.Format("/ZoneMap/Zone{0:D2}_", World) + string.Format("{0:D2}Prefab.unity3d", Chapter);

		while (!Caching.ready)
			yield return null;
		
		wwwZone = (AS_GlobalData.Instance.LoadFromCache) ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		

		GameObject charPrefab = null;
		if (url != string.Empty)
		{
			yield return wwwZone;
			
			if (string.IsNullOrEmpty(wwwZone.error))
			{
				if (wwwZone.assetBundle != null)
				{
					if (wwwZone.assetBundle.mainAsset != null)
						charPrefab = wwwZone.assetBundle.mainAsset as GameObject;

					wwwZone.assetBundle.Unload(false);
				}
			}
			else
			{
				AS_Log.Error("www error: " + wwwZone.error + " url: " + url);
			}
			wwwZone.Dispose();
		}
		wwwZone = null;

		if (charPrefab == null)
		{
			charPrefab  = Resources.Load("Prefabs/Zone" + string.Format("{0:D2}",World) + "_" + string.Format("{0:D2}",Chapter)  + "Prefab", typeof(GameObject)) as GameObject;
			if (charPrefab == null)
			{
				// Even with no map, the event buttons are still built. The method waits up to 3 s
				// for the text sprites first.
				AS_Log.Error("No find map : world " + World + " charper " + Chapter);

				float time = 3f;
				while (CollectionData == null && time > 0f)
				{
					time -= Time.deltaTime;
					yield return null;
				}

				LoadMapState();
				yield break;
			}
		}

		
		ZoneLayer = (GameObject)Instantiate(charPrefab);
		ZoneLayer.transform.parent = BattleMapLayer.transform;
		ZoneLayer.transform.localPosition = BattleMapLayer.transform.Find("Zone").transform.localPosition;
		
		ZoneLayer.SetActive(true);

		// The chapter title is parked at y -3000, off screen, while the English title texture may
		// still be loading. It returns to 120 units below the top edge only after that step.
		var chap2 = ZoneLayer.transform.Find("Chapter");
		var p = chap2.localPosition;
		p.y = -3000f;
		chap2.localPosition = p;
		p.y = 0.5f * ScreenCmd.HightUI() - 120f;


		if(AS_ProjectSetting.Instance.localization == AS_Localization.EN)
		{
			// Title bundle names use three digits for the chapter, for example
			// Worldtitle_03_001.unity3d.
			string url_chp = Application.persistentDataPath + "/" + AS_Define.GetLocalizationPath() + "/UI/" + "Worldtitle_" + string.Format("{0:D2}", World) + "_" + string.Format("{0:D3}",Chapter) + ".unity3d";
			
			url_chp = "file://" + url_chp;
			
			while (!Caching.ready)
				yield return null;
		
			var chpFile = (AS_GlobalData.Instance.LoadFromCache) ? WWW.LoadFromCacheOrDownload(url_chp, 1) : new WWW(url_chp);

			yield return chpFile;
			Debug.Log("Loaded EN Chapter");
			Texture texture = null;
			if( string.IsNullOrEmpty(chpFile.error) && (chpFile.assetBundle != null) )
			{
				if(chpFile.assetBundle.mainAsset != null)
					texture = chpFile.assetBundle.mainAsset as Texture;
				
				chpFile.assetBundle.Unload(false);
			}
			chpFile.Dispose();
			chpFile = null;
			
			if(texture == null)
			{
				Debug.Log("Error chapter EN texture not found " + World + " - " + Chapter);
			}

			if (texture != null)
			{
				var mesh = chap2.GetComponent<MeshRenderer>();
				mesh.material.mainTexture = texture;
			}
		}

		chap2.localPosition = p;

		ZoneLoaded = true;

		Dictionary<int, bool> checkList = new Dictionary<int, bool>();
		checkList.Clear();

		// Hides all seven zone markers, Button00 to Button06. Then one is shown for each distinct
		// zone with events. Zone n maps to Button0((n-1)%7), so zones 1 and 8 share Button00.
		for (int i = 0; i < 7; i++)
			ZoneLayer.transform.Find("Button0" + i).gameObject.SetActive(false);

		foreach (var worldElem in AS_GlobalData.Instance.eventList)
		{
			if (worldElem.zone > 0 && worldElem.chapter > 0)
			{
				if (!checkList.ContainsKey(worldElem.zone))
				{
					checkList.Add(worldElem.zone, false);
					ZoneLayer.transform.Find("Button0" + (worldElem.zone - 1) % 7).gameObject.SetActive(true);
				}
			}
		}
		float time2 = 3f;
		while (CollectionData == null && time2 > 0f)
		{
			time2 -= Time.deltaTime;
			yield return null;
		}

		LoadMapState();
	}

	/// <summary>
	/// Lists one button per distinct chapter/zone pair, keyed chapter*1000+zone: chapter 2, zone 5
	/// gives 2005. Pooled buttons are reused before new clones are made. Rows sit 0.23 apart from y
	/// -0.35, so index 2 sits at -0.81. The scroll length comes from p after the layout loop, which
	/// is the last pooled entry plus 0.25. With three pooled buttons that is 1.06. With no events
	/// it is 0.75.
	/// </summary>
	void LoadMapState()
	{
		Dictionary<int, bool> checkList = new Dictionary<int, bool>();
		checkList.Clear();
		
		int count = 0;
		GameObject go;
		foreach (var worldElem in AS_GlobalData.Instance.eventList)
		{
			if (worldElem.zone > 0 && worldElem.chapter > 0)
			{
				if (!checkList.ContainsKey(worldElem.chapter * 1000 + worldElem.zone))
				{
					checkList.Add(worldElem.chapter * 1000 + worldElem.zone, false);
					
					if (count >= buttonList.Count)
					{
						// The clone copies Dummy together with the sprites that LoadCollectionData
						// put on it.
						go = (GameObject)Instantiate(DummyButton);
						go.SetActive(true);
						
						buttonList.Add(go.GetComponent<AS_BattleListMapButtonClass>());
					}
					else
						go = buttonList[count].gameObject;
					
					
					go.SetActive(true);
					go.name = worldElem.ID.ToString();
					
					buttonList[count].SetInfo(worldElem, gameObject);
					go.transform.parent = DummyButton.transform.parent;
					go.transform.localScale = DummyButton.transform.localScale;
					
					count++;
				}
			}
		}
		
		Vector3 p = new Vector3();
		for (int i = 0; i < buttonList.Count; i++)
		{
			p = DummyButton.transform.localPosition;
			p.y = -0.35f - i * 0.23f;
			p.x = 1.1f;
			buttonList[i].gameObject.transform.localPosition = p;
		}
		
		for (int i = count; i < buttonList.Count; i++)
		{
			if (buttonList[i] != null)
				buttonList[i].gameObject.SetActive(false);
		}
		ZoneListClass.ContentLength = (count > 0) ? Mathf.Abs(p.y) : 0.5f;
		ZoneListClass.ContentLength += 0.25f;
		StartCoroutine(ListFadeIn());
	}
	
	/// <summary>
	/// Waits for the map or 1 s, then 0.45 s more. It then starts the first eight slide-ins 0.06 s
	/// apart and the rest together.
	/// </summary>
	IEnumerator ListFadeIn()
	{
		float time = 0;
		while (!ZoneLoaded)
		{
			yield return null;
			time += Time.deltaTime;
			if (time > 1f) break;
		}
		
		yield return new WaitForSeconds(0.45f);
		for (int i = 0; i < buttonList.Count; i++)
		{
			if (i < 8)
			{
				buttonList[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0, 3000, false);
				yield return new WaitForSeconds(0.06f);
			}
			else
				buttonList[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0, 3000, false);
		}
	}

	// setup message for no continue event 
	public void	NoContinueConfirm(int world ,int chapter ,int zone ,string sprite)
	{
		// These fields hold the chosen quest until the dialog's OK path passes them to
		// ToBattleStage.
		tmpWorld = world;
		tmpChapter = chapter;
		tmpZone = zone;
		
		BattleMapLayer.transform.Find ("NoConDialog/BGFrame/Type").GetComponent<tk2dSprite> ().SetSprite (sprite);
		
		BattleMapLayer.transform.Find ("NoConDialog").gameObject.SetActive(true);
		
		BattleMapLayer.transform.Find ("NoConDialog").GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		// The name text ID is 500000 + World*10000 + chapter*100 + zone*10. World 2, chapter 3,
		// zone 4 gives 520340.
		BattleMapLayer.transform.Find ("NoConDialog/Name").GetComponent<TextMesh> ().text = ST.s (500000 + World * 10000 + chapter * 100 + zone * 10);
	}

	void NoContinueOK()
	{
		BattleMapLayer.transform.Find ("NoConDialog").gameObject.SetActive(false);

		AS_MainButtonBarClass.instance.ToBattleStage(tmpWorld ,tmpChapter ,tmpZone);		
	}

	void NoContinueCancel()
	{
		BattleMapLayer.transform.Find ("NoConDialog").gameObject.SetActive(false);
	}

}
