/*
 * Shows one chapter's zone map as up to seven zone buttons for a given world and chapter. Awake
 * caches template objects under BattleMapLayer/Resource, and Start loads a sprite collection that
 * relabels those templates. Show then starts two coroutines that share the ZoneLoaded flag:
 * LoadMapPerfab builds the map and clones the templates onto seven slots, and LoadMapState waits
 * for that flag before filling each slot from the event list (world 2) or the quest table. Clicks
 * arrive as tk2d messages named ZoneButton00 to ZoneButton06 and are forwarded with a 1-based zone
 * id.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_BattleListMapClass : MonoBehaviour {

	public GameObject 		BattleMapLayer;
	private GameObject 		DummyButton;
	private GameObject 		DummyIconClear;
	private GameObject 		DummyIconNew;
	private GameObject 		DummyIconPlaque;
	private GameObject 		DummyTime;
	private GameObject 		DummyQuestIcon;
	/// <summary>
	/// Index a of these arrays is map child "Button0a" and zone id a+1, so index 0 is zone 1 and
	/// index 6 is zone 7.
	/// </summary>
	private GameObject[] 	ZoneButton		= new GameObject[7];
	private TextMesh[] 		TextMashZone 	= new TextMesh[7];
	private GameObject[] 	ZoneClear		= new GameObject[7];
	private GameObject[] 	ZoneNew			= new GameObject[7];
	private GameObject[] 	ZonePlaque		= new GameObject[7];
	private MeshRenderer 	MeshBG;
	private GameObject 		ZoneLayer;

	private int 			World;
	private int 			Chapter;
	
	/// <summary>
	/// Cleared by Show and set at the end of LoadMapPerfab; LoadMapState polls it so it never
	/// touches the slot arrays before they are filled.
	/// </summary>
	private bool            ZoneLoaded;
	private tk2dSpriteCollectionData CollectionData;
	public static AS_BattleListMapClass instance;

	void Awake () {
		instance = this;
		MeshBG = BattleMapLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		MeshBG.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		Transform tr = BattleMapLayer.transform.Find("Resource");
		DummyButton = tr.Find("Button").gameObject;
		DummyIconClear = tr.Find("IconClear").gameObject;
		DummyIconNew = tr.Find("IconNew").gameObject;
		DummyIconPlaque = tr.Find("IconPlaque").gameObject;
		DummyTime = tr.Find("Time").gameObject;
		DummyQuestIcon = tr.Find("QuestIcon").gameObject;
	}
	
	// Use this for initialization
	void Start () {
		    StartCoroutine(LoadCollectionData());
	}
	
	/// <summary>
	/// Polls the loader once per frame. If Data comes back null, the templates keep their existing
	/// sprites, and the later coroutines give up waiting for CollectionData after about three
	/// seconds.
	/// </summary>
	IEnumerator LoadCollectionData() {
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(BattleMapLayer, AS_Define.GetLocalizationPath () + "/UI/QuestTextSpriteCollection", false);

		while (!loader.Loaded) {
			yield return null;
		}
		
		CollectionData = loader.Data;
	    // Data is copied into CollectionData before Reset, so the reference is kept after the
	    // loader is reset.
	    loader.Reset();
		
		if(CollectionData!= null)
	    {
			AS_EditorSetSprite.SetSprite(BattleMapLayer,"Resource/Time/TimeD",CollectionData,"text_day");
			AS_EditorSetSprite.SetSprite(BattleMapLayer,"Resource/Time/TimeM",CollectionData,"text_min");
			AS_EditorSetSprite.SetSprite(BattleMapLayer,"Resource/Time/TimeH",CollectionData,"text_hours");
			AS_EditorSetSprite.SetSprite(BattleMapLayer,"Resource/Time/Text",CollectionData,"text_timeleft");
			AS_EditorSetSprite.SetSprite(BattleMapLayer,"Resource/IconPlaque/State",CollectionData,"text_up_droprate");
		}
	}
	
	void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// instance is assigned only in Awake, so this creates the prefab only when no live component
	/// has registered itself.
	/// </summary>
	public static void CreateUI() {
		if (instance == null ) {
			GameObject pobj = Resources.Load("UIPrefabs/BattleListMap", typeof(GameObject)) as GameObject;
			GameObject obj = Instantiate(pobj) as GameObject;
			obj.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = pobj.transform.localPosition;
			obj.SetActive (false);
		}
	}
	
	public static void DestroyUI() {
		if (instance != null) {
			// Destroys the layer object and clears instance at once, without waiting for
			// OnDestroy.
			Destroy (instance.BattleMapLayer);
			instance = null;
		}
	}

	/// <summary>
	/// World and Chapter are stored for later use by BackButton, ZoneButtonClick and the title
	/// lookup in LoadMapPerfab.
	/// </summary>
	public void Show(int world ,int chapter) {
		World = world;
		Chapter = chapter;

		AS_TutorialClass.Quest (1);
		AS_BackBarClass.ShowBattle(BackButton, null);
		AS_TopBarClass.instance.gameObject.SetActive (false);
			MeshBG.material.mainTexture = Resources.Load("BattleUI/MapA_bg" ,typeof(Texture)) as Texture;

		BattleMapLayer.SetActive (true);
		
		//loacl Map
		ZoneLoaded = false;
		StartCoroutine(LoadMapPerfab (world, chapter));
		StartCoroutine(LoadMapState (world, chapter));
	}
	
	public void Hide() {
		AS_BackBarClass.Hide ();
		BattleMapLayer.SetActive (false);
		AS_TopBarClass.instance.Show ();
		AS_MainButtonBarClass.instance.HideComplete ( );
	}
	
	public void BackButton() {
		AS_MainButtonBarClass.instance.ToBattleMain(World);
	}

	/// <summary>
	/// Destroys any previous map, then loads the chapter prefab from an asset bundle in persistent
	/// data, falling back to Resources. Each of the seven slots then gets its own clone of the
	/// button, clear, new and optional time templates.
	/// </summary>
	IEnumerator LoadMapPerfab (int world, int chapter) {
		if (ZoneLayer != null) {
			Destroy(ZoneLayer);
		}
		
		string url=string.Empty;
		WWW  assetBundleWWW=null;
		
		// D2 pads to two digits; for example world 1, chapter 3 gives
		// ".../ZoneMap/Zone01_03Prefab.unity3d".
		url = "file://"+Application.persistentDataPath+ string.Format("/ZoneMap/Zone{0:D2}_",world) + string.Format("{0:D2}Prefab.unity3d",chapter);
		
		// LoadFromCacheOrDownload needs the cache system to be ready.
		while (!Caching.ready) {
			yield return null;
		}
		
		// Start a Request for the Asset Bundle
		if(AS_GlobalData.Instance.LoadFromCache) {
			assetBundleWWW = WWW.LoadFromCacheOrDownload((url), 1);
		}
		else {
			assetBundleWWW = new WWW(url);	
		}
		GameObject charPrefab =null;
		if(url!=string.Empty) {
			yield return assetBundleWWW;
			if (string.IsNullOrEmpty(assetBundleWWW.error)) {
				if(assetBundleWWW.assetBundle!=null) {
					if(assetBundleWWW.assetBundle.mainAsset!=null) {
						charPrefab =(GameObject)assetBundleWWW.assetBundle.mainAsset;
					}
					// Unload(false) releases the bundle but leaves the prefab already taken from
					// mainAsset usable.
					assetBundleWWW.assetBundle.Unload(false);
				}
			}
			else {
				AS_Log.Error("www error: " + assetBundleWWW.error + " url: " + url);
			}
			assetBundleWWW.Dispose();
		}
		
		if (charPrefab == null) {
			// Same name without the bundle extension, e.g. "ZoneMap/Zone01_03Prefab". If this also
			// fails, no slots are built and ZoneLoaded stays false.
			charPrefab = Resources.Load(string.Format("ZoneMap/Zone{0:D2}",world)+"_"+string.Format("{0:D2}Prefab",chapter), typeof(GameObject)) as GameObject;
			if ( charPrefab == null ) {
				AS_Log.Error("No find map : world "+ world + " chapter " + chapter);
				yield break;
			}
		}

		ZoneLayer = Instantiate(charPrefab) as GameObject;
		ZoneLayer.transform.parent = BattleMapLayer.transform;
		ZoneLayer.transform.localPosition = BattleMapLayer.transform.Find("Zone").transform.localPosition ;
		ZoneLayer.SetActive (true);

		Transform tf = ZoneLayer.transform.Find("Chapter");
		// The title is kept off screen at y = -3000 while its texture may load, then placed at
		// half the UI height minus 120. For example, a UI height of 960 gives y = 360.
		Vector3 v = tf.localPosition;
		v.y = -3000;	// hide
		tf.localPosition = v;
		v.y = 0.5f * ScreenCmd.HightUI() - 120;
			
			if(AS_ProjectSetting.Instance.localization == AS_Localization.English)	
			{
				// Uses the World and Chapter fields set by Show; for example world 1, chapter 3
				// gives "Worldtitle_01_003.unity3d". A missing texture only logs, and the title
				// keeps its prefab texture.
				string url2 = Application.persistentDataPath+"/"+AS_Define.GetLocalizationPath()+"/UI/"+string.Format("Worldtitle_{0:D2}",World) + "_" + string.Format("{0:D3}",Chapter) + ".unity3d";
				url2 = "file://" + url2;
				while (!Caching.ready) {
					yield return null;
				}
				
				WWW wwwChp;
				if(AS_GlobalData.Instance.LoadFromCache) {
					wwwChp = WWW.LoadFromCacheOrDownload((url2), 1);
				}
				else {
					wwwChp = new WWW(url2);	
				}
				yield return wwwChp;
				Texture tex = null;
				if(string.IsNullOrEmpty(wwwChp.error) && wwwChp.assetBundle!=null) {
					if(wwwChp.assetBundle.mainAsset!=null) {
						tex =(Texture)wwwChp.assetBundle.mainAsset;
					}
					wwwChp.assetBundle.Unload(false);
				}
				wwwChp.Dispose();
				wwwChp=null;
				if(tex==null) {
					Debug.Log("Error chapter EN texture not found "+World+" - "+Chapter);
				}
				if(tex!=null) {
					tf.GetComponent<MeshRenderer>().material.mainTexture = tex;
				}
			}
		tf.localPosition = v;


		// Waits up to three seconds of frame time, then continues even if CollectionData is still
		// null.
		float time = 3;
		while( CollectionData == null && time > 0) {
			time -= Time.deltaTime;
			yield return null;
		}

		for(int a = 0; a < 7; a++) {
			// The map prefab must contain children Button00 through Button06. Every slot starts
			// hidden until its state is loaded.
			ZoneButton[a] = ZoneLayer.transform.Find ("Button0"+a).gameObject; 
			ZoneButton[a].SetActive(false);
			GameObject ins;
			ins = Instantiate(DummyButton) as GameObject;
			ins.name = "Button";
			ins.transform.parent = ZoneButton[a].transform;
			ins.transform.localPosition = DummyButton.transform.localPosition;
			ins.transform.localScale = new Vector3(1,1,1);
			// The cloned button's collider takes the map slot's bounds, so the clickable area
			// matches the map layout.
			BoxCollider BC = ZoneButton[a].GetComponent<BoxCollider>();
			if(BC!=null) {
				ins.GetComponent<BoxCollider>().center = BC.center;
				ins.GetComponent<BoxCollider>().size  = BC.size;
			}
			TextMashZone[a] = ins.transform.Find ("ButtonGraphic/Text").GetComponent<TextMesh>();

			ins.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
			// The click message name "ZoneButton0a" must match one of the public handlers below.
			ins.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ZoneButton0"+a;

			ins = Instantiate(DummyIconClear) as GameObject;
			ins.name = "IconClear";
			ins.transform.parent = ZoneButton[a].transform;
			ins.transform.localPosition = DummyIconClear.transform.localPosition;
			ins.transform.localScale = new Vector3(1,1,1);
			ins.SetActive(false);
			ZoneClear[a] = ins;
			
			ins = Instantiate(DummyIconNew) as GameObject;
			ins.name = "IconNew";
			ins.transform.parent = ZoneButton[a].transform;
			ins.transform.localPosition = DummyIconNew.transform.localPosition;
			ins.transform.localScale = new Vector3(1,1,1);
			ins.SetActive(false);
			ZoneNew[a] = ins;

			// A timer clone is made only for slots whose map has a "Time" child; valiTime looks
			// for it at Time/Time.
			if(ZoneButton[a].transform.Find("Time") != null)
			{
				ins = Instantiate(DummyTime) as GameObject;
				ins.name = "Time";
				ins.transform.parent = ZoneButton[a].transform.Find("Time");
				ins.transform.localPosition = new Vector3(0,0,0);
				ins.transform.localScale = new Vector3(1,1,1);
				ins.SetActive(false);
			}

		}
		ZoneLoaded = true;
	}
	
	/// <summary>
	/// The bool array is never read. Event maps (world 2) and normal maps take separate paths.
	/// </summary>
	IEnumerator LoadMapState (int world, int chapter) {
		while ( !ZoneLoaded ) {
			yield return null;
		}
		
		float time = 3;
		while( CollectionData == null && time > 0) {
			time -= Time.deltaTime;
			yield return null;
		}


		bool[] zone = new bool[7];
		if (world == 2)
		{
			LoadEventMapButton(world, chapter);
		} else {
			LoadMapButton(world, chapter);
		}
	}
	/// <summary>
	/// First sets visibility from QuestEventZoneState, shows every clear icon and hides every new
	/// icon. Then, for each zone, only the first matching event entry sets the icons, label,
	/// countdown, quest icon and boost plaque.
	/// </summary>
	private void LoadEventMapButton(int world, int chapter)
	{
		// Server time is estimated as local time minus serverTSOffset seconds.
		DateTime serverNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		for(int a = 0; a < 7; a++) {
			ZoneButton[a].SetActive( AS_GlobalData.Instance.QuestEventZoneState ( chapter, a+1 ) );
			ZoneClear[a].SetActive(true);
			ZoneNew[a].SetActive(false);
		}
		
		bool[] zone = new bool[7];
		foreach(AS_QuestInfo info in AS_GlobalData.Instance.eventList) {
			// Zones are 1-based; entries with zone 0 or less are skipped before t is used as an
			// index.
			int t = info.zone -1;
			if (info.zone <= 0 )
			{
				continue;
			}
			if (!AS_GlobalData.Instance.newQuestListEnabled)
			{
				// With the old list, a chapter below 50 accepts any event chapter below 50, and a
				// chapter of 50 or more needs an exact match. For example, chapter 12 shows an
				// event from chapter 7, but chapter 51 shows only chapter 51.
				if (((chapter < 50) && (info.chapter >= 50)) || ((chapter >= 50) && (info.chapter != chapter)))
				{
					continue;
				}
			}
			else
			{
				if(info.chapter != chapter)
				{
					continue;
				}
			}
			// Buttons that QuestEventZoneState hid are never re-enabled here, and zone[t] makes
			// later entries for the same zone ignored.
			if ( ZoneButton[t].activeSelf && !zone[t]) {
				zone[t] = true;
				
				if ( AS_GlobalData.Instance.CheckEvenrQuestZoneClear (info.chapter, info.zone )) {
					ZoneNew[t].SetActive(false);
				} else {
					ZoneClear[t].SetActive(false);	
					ZoneNew[t].SetActive( AS_GlobalData.Instance.CheckEventQuestZoneNew (info.chapter, info.zone ) );
				}
				ZoneButton[t].SetActive(true);
				// The text id comes from the entry's own chapter; for example world 2, chapter 5,
				// zone 3 gives 500000+20000+500+30 = 520530.
				TextMashZone[t].text = ST.s ( 500000 + world*10000 + info.chapter*100 +info.zone*10);
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English ) {
				   TextMashZone[t].characterSize = 8;
				}
				if(info.timeLeft > 0 )
				{
				    StartCoroutine (valiTime( ZoneButton[t], info.timeLeft));
				}
				if(info.ShowIcon)
				{
					StartCoroutine(LoadQuestIcon(t, info.icon));
				}

				// Finds the first entry for the same zone, passing the same chapter filter, whose
				// boost window contains serverNow. It adds one plaque and stops, choosing the
				// label in the order half stamina, coin, drop rate, then experience.
				foreach (AS_QuestInfo infoUp in AS_GlobalData.Instance.eventList ) {
					if (info.zone != infoUp.zone)
					{
						continue;
					}
					if (!AS_GlobalData.Instance.newQuestListEnabled)
					{
						if (((chapter < 50) && (infoUp.chapter >= 50)) || ((chapter >= 50) && (infoUp.chapter != chapter)))
						{
							continue;
						}
					}
					else
					{
						if(infoUp.chapter != chapter)
						{
							continue;
						}
					}
					if (((infoUp.upStartTime <= serverNow) && (serverNow <= infoUp.upEndTime)))
					{
						GameObject ins = Instantiate( DummyIconPlaque) as GameObject;
						ins.name = "IconPlaque";
						ins.transform.parent = ZoneButton[t].transform;
						ins.transform.localPosition = DummyIconPlaque.transform.localPosition;
						ins.transform.localScale = new Vector3(1,1,1);
						ins.SetActive(true);
						ins = ins.transform.Find ("State").gameObject;
						if(infoUp.staminaHalf != 0)
						{
							ins.GetComponent<tk2dSprite>().SetSprite("text_half_stamina");
						}
						else if(infoUp.moneyUp != 0)
						{
							ins.GetComponent<tk2dSprite>().SetSprite("text_up_coin");
						}
						else if(infoUp.dropUp != 0)
						{
							ins.GetComponent<tk2dSprite>().SetSprite("text_up_droprate");
						}
						else if(infoUp.rexpUp != 0)
						{
							ins.GetComponent<tk2dSprite>().SetSprite("text_up_exp");
						}
						else
						{
							// With no boost flag set, the plaque stays but its label is hidden.
							ins.SetActive(false);
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Each second, recomputes the remaining time as count minus the seconds since eventListTime
	/// and shows only the largest whole unit. For example, count 7200 with 1800 seconds elapsed
	/// leaves 5400 s and shows "1" with the hour label. It hides the button when time runs out, and
	/// the loop ends once the button is inactive for any reason.
	/// </summary>
	IEnumerator valiTime(GameObject button, int count)
	{
		Transform tf = button.transform.Find("Time");
		if(tf == null) yield break;
		tf.gameObject.SetActive(true);
		GameObject ZoneTime = tf.Find ("Time").gameObject;
		do
		{
			TimeSpan dif = DateTime.Now - AS_GlobalData.Instance.eventListTime;
			if(count > dif.TotalSeconds)
			{
				button.SetActive(true);
				ZoneTime.SetActive(true);
				// The remaining seconds are truncated to an int before building the span.
				TimeSpan dTime = new TimeSpan(0,0,(int)(count - dif.TotalSeconds));
				ZoneTime.transform.Find ("TimeD").gameObject.SetActive(false);
				ZoneTime.transform.Find ("TimeH").gameObject.SetActive(false);
				ZoneTime.transform.Find ("TimeM").gameObject.SetActive(false);
				if((int)dTime.TotalDays > 0)
				{
					//day
					ZoneTime.GetComponent<tk2dTextMesh>().text = ((int)dTime.TotalDays).ToString();
					ZoneTime.transform.Find ("TimeD").gameObject.SetActive(true);
				}
				else if((int)dTime.TotalHours > 0)
				{
					//hour
					ZoneTime.GetComponent<tk2dTextMesh>().text = ((int)dTime.TotalHours).ToString();
					ZoneTime.transform.Find ("TimeH").gameObject.SetActive(true);
				}
				else if((int)dTime.TotalMinutes > 0)
				{
					//min
					ZoneTime.GetComponent<tk2dTextMesh>().text = ((int)dTime.TotalMinutes).ToString();
					ZoneTime.transform.Find ("TimeM").gameObject.SetActive(true);
				}
				else if((int)dTime.TotalSeconds > 0)
				{
					//sec
					ZoneTime.GetComponent<tk2dTextMesh>().text = "1";
					ZoneTime.transform.Find ("TimeM").gameObject.SetActive(true);
				}
			}
			else
			{
				button.SetActive(false);
				ZoneTime.SetActive(false);
			}
			yield return new WaitForSeconds(1);
		} while(button.activeSelf);
	}

	/// <summary>
	/// Same two passes as the event version, but over the quest table with an exact chapter match.
	/// The label uses the chapter argument and a character size of 8.5.
	/// </summary>
	private void LoadMapButton(int world,int chapter)
	{	
		for(int a = 0; a < 7; a++) {
			ZoneButton[a].SetActive( AS_GlobalData.Instance.QuestZoneState ( chapter, a+1 ) );
			ZoneClear[a].SetActive(true);
			ZoneNew[a].SetActive(false);
		}
		
		bool[] zone = new bool[7];
		foreach (var info in AS_QuestInfoTable.Instance.questMap)
		{
			int t = info.Value.zone -1;
			if ( info.Value.chapter == chapter && 
			    info.Value.zone > 0	&& 
			    ZoneButton[t].activeSelf && 
			    !zone[t]) {
				zone[t] = true;
				
				if ( AS_GlobalData.Instance.CheckQuestZoneClear (info.Value.chapter, info.Value.zone )) {
					ZoneClear[t].SetActive(true);	
					ZoneNew[t].SetActive(false);
				} else {
					ZoneClear[t].SetActive(false);	
					ZoneNew[t].SetActive( AS_GlobalData.Instance.CheckQuestZoneNew (info.Value.chapter, info.Value.zone ) );
				}
				ZoneButton[t].SetActive(true);
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English ) {
					TextMashZone[t].characterSize = 8.5f;
				}
				TextMashZone[t].text = ST.s ( 500000 + world*10000 + chapter*100 + info.Value.zone*10 );
			}
		}
	}
	
	/// <summary>
	/// Hides the map before passing the 1-based zone id on to the stage screen.
	/// </summary>
	private void ZoneButtonClick(int id) {
		BattleMapLayer.SetActive (false);
		AS_MainButtonBarClass.instance.ToBattleStage (World, Chapter, id);
	}
	
	/// <summary>
	/// Each handler maps its slot index to zone id index+1.
	/// </summary>
	public void ZoneButton00() {
		ZoneButtonClick (1);		
	}
	public void ZoneButton01() {
		ZoneButtonClick (2);		
	}
	public void ZoneButton02() {
		ZoneButtonClick (3);		
	}
	public void ZoneButton03() {
		ZoneButtonClick (4);		
	}
	public void ZoneButton04() {
		ZoneButtonClick (5);		
	}
	public void ZoneButton05() {
		ZoneButtonClick (6);		
	}
	public void ZoneButton06() {
		ZoneButtonClick (7);		
	}

	/// <summary>
	/// Places the icon 140 units above the button with its renderer hidden until a texture is
	/// found. The loaded bundle texture is tried first, then "QuestIcon/QuestIcon_" plus the icon
	/// number from Resources.
	/// </summary>
	IEnumerator LoadQuestIcon(int index, int icon)
	{
		GameObject go = Instantiate (DummyQuestIcon) as GameObject;
		go.transform.parent = ZoneButton [index].transform;
	    go.transform.localPosition = new Vector3(0, 140, 1);
		go.SetActive(true);
		MeshRenderer MeshIcon = go.GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer> ().material.shader = Shader.Find ("Unlit/Transparent");
		MeshIcon.GetComponent<Renderer> ().enabled = false;
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon (icon, false);
		while (!obj.Loaded) {
			yield return null;
		}
		MeshIcon.material.mainTexture = obj.texture;
		if (MeshIcon.material.mainTexture == null)
		{
			MeshIcon.material.mainTexture = Resources.Load ("QuestIcon/QuestIcon_"+icon, typeof(Texture)) as Texture;
		}
		if (MeshIcon.material.mainTexture != null) {
			MeshIcon.GetComponent<Renderer> ().enabled = true;
			// Scale is the texture's pixel size times 1.6; for example a 64×64 texture gives
			// 102.4×102.4.
			float x = MeshIcon.material.mainTexture.width*1.6f;
			float y = MeshIcon.material.mainTexture.height*1.6f;
			go.transform.localScale = new Vector3(x, y, 1);
		}
	}
}
