/*
 * Shows a character status screen as a single shared UI layer that is filled from global data
 * tables. The static Show and ShowOtherPlayer methods create the layer from a prefab when no
 * instance exists. ShowStatue then fills the header, skill, status, sync-rate, experience, story,
 * background and full-body art, and starts a scale-in animation. Awake caches child objects by
 * hierarchy path and shifts the layers to fit the screen height, and Start loads localized label
 * sprites. Several coroutines wait for the shared scale animation on CharStatusFadeInOut to finish
 * before they show their content. Paging slides the status, sync and story pages 1100 units at a
 * time, and a Facebook share path captures the screen, collects a caption, posts the image and
 * reports the share to the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using DG.Tweening;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

/// <summary>
/// Component that drives the status layer. The static instance holds the last awakened copy and is
/// cleared by OnDestroy and DestroyUI; the static entry points check it to decide whether a new
/// layer must be instantiated.
/// </summary>
public class AS_CharStatusClass : MonoBehaviour {
	public bool debugMode = false;
	public int debugUID = 1;
	
	/// <summary>
	/// True when the player's own character is shown, through Show or the UID path, and false for
	/// ShowOtherPlayer. ShowHeartUI and HeartButton do nothing when it is false.
	/// </summary>
	private bool isSelfChar = false;
	/// <summary>
	/// Zero when the screen is opened from an AS_CharData instead of a UID. LockButton, the heart
	/// UI and the share command all send this value.
	/// </summary>
	private int charUID = 0;
	/// <summary>
	/// Set by LoadStatue(int) and again by LoadCharFull once the art starts loading. ShowDrama and
	/// the share command read it.
	/// </summary>
	private int charID = 0;

	public GameObject CharStatusLayer;
	private UIFadeInOut CharStatusFadeInOut;
	
	private UIFadeInOut StatusFadeInOut;
	private UIFadeInOut Story1FadeInOut;
	private UIFadeInOut Story2FadeInOut;
	private GameObject NextButtonLayer;
	private GameObject LastButtonLayer;
	
	/// <summary>
	/// Current page, from 0 to MaxPage. With the sync-rate UI the pages are status, sync and story,
	/// so MaxPage is 2; without it they are status and story, so MaxPage is 1.
	/// </summary>
	private int curPage = 0;
	private int MaxPage = 1;

	// Header
	public GameObject HeaderLayer;
	private GameObject AreaSkill;
	private GameObject Ability;

	// Skill
	private GameObject SkillLayer;
	private tk2dTextMesh TextMeshSkLevel;
	/// <summary>
	/// Skill layer positions recorded after calcLayerSize has shifted the layer. The local y is the
	/// rest position for the 300-unit slide done by NextButton and LastButton. The world y is the
	/// base height used to place the background and the character art.
	/// </summary>
	private Vector3 SkillLayerPos;
	private Vector3 SkillLayerLocalPos;
	private GameObject PlaneLayer;
	
	
	// Status
	private GameObject StatusPage;
	private tk2dSprite SpriteType;
	private TextMesh TextMeshSeries;
	private tk2dTextMesh TextMeshValue;
	/// <summary>
	/// Sync labels in HP, ATK, DEF, HEL order; the adds, addsBreak and maxs arrays in LoadStatue
	/// use the same order.
	/// </summary>
	private tk2dTextMesh[] TextMeshSync = new tk2dTextMesh[4];
	private tk2dTextMesh TextMeshBreak;
	private tk2dTextMesh TextMeshLevel;
	private tk2dTextMesh TextMeshExp;
	private GameObject ExpBarCover;
	
	/// <summary>
	/// Heart item UI, created on first use by ShowHeartUI or HeartButton and reused afterwards.
	/// </summary>
	private GameObject CharHeartLayer = null;
	private GameObject HeartLayer;
	private GameObject HeartCover;
	private tk2dTextMesh TextMeshHeart;
	/// <summary>
	/// HeartLevel, HeartPercent, Heart and HeartMAX are all recomputed together by ValiHeart.
	/// </summary>
	private int HeartLevel;
	private int HeartPercent;
	private int Heart;
	private int HeartMAX;

	private GameObject ShipLayer;
	private bool ShipSkillUpgrade = false;
	/// <summary>
	/// Captain skill ID found for the shown character. Zero hides the ship skill button and makes
	/// its click handler do nothing.
	/// </summary>
	private int shipSkill = 0;

	public GameObject WeaponLayer;

	// Story
	private GameObject StoryPage1;
	private TextMesh TextMeshStory1;
	private tk2dUIScrollableArea ScrollableArea;

	private GameObject DummyBG;
	private GameObject DummyMonster;
	private GameObject DummyShadow;
	private GameObject CharBG;
	private Vector3 OrgBG;
	private Vector3 OrgMonster;
	private Vector3 OrgShadow;
	/// <summary>
	/// Indexed by the character's element1 value cast to int, so it must lie between 0 and 5.
	/// Indices 0 and 4 both select the light background.
	/// </summary>
	private string[] eleBG = {
		"Gamebg_ele-light"
		,"Gamebg_ele-fire"
		,"Gamebg_ele-water"
		,"Gamebg_ele-wood"
		,"Gamebg_ele-light"
		,"Gamebg_ele-dark"
	};

	/// <summary>
	/// Particle prefab names indexed the same way as eleBG. LoadStatue appends "02" to the name for
	/// SpType 2 cards.
	/// </summary>
	private string[] BGEff = {
		"BG_Particle_light"
		,"BG_Particle_fire"
		,"BG_Particle_water"
		,"BG_Particle_Wood"
		,"BG_Particle_light"
		,"BG_Particle_Dark"
	};
	/// <summary>
	/// -1 means nothing has been built yet, so the first LoadStatue always creates a background and
	/// an effect. Later calls rebuild them only when the element changes.
	/// </summary>
	private int curBGID = -1;
	private int curBGEffID = -1;
	private GameObject BGEffect;
	
	private GameObject DragArea;
	private GameObject DesType;
	private UIFadeInOut DesTypeFadeInOut;
	private GameObject DesTerrian;
	private UIFadeInOut DesTerrianFadeInOut;
	private GameObject DesSync;
	private UIFadeInOut DesSyncFadeInOut;
	private GameObject DesSync2;
	private UIFadeInOut DesSyncFadeInOut2;
	private GameObject DesAbility;
	private UIFadeInOut DesAbilityFadeInOut;
	
	// 狀態
	private bool DragDown = false;
	private Vector3 DragOrgPos;
	private GameObject DragButton;
	/// <summary>
	/// False while LoadCharFull is still loading the art. BackButton ignores presses until it
	/// becomes true.
	/// </summary>
	private bool LoadCharComplete = false;
	/// <summary>
	/// The ShowStatue methods set this to true, so an Escape key-down seen in the frame the screen
	/// opens is ignored. Any later frame without a key-down clears it again.
	/// </summary>
	private bool IsBackButtonDown = true;
	public static AS_CharStatusClass instance;
	private AS_LockCharCallback LockCharCallBack = null;

	private GameObject shareButton;
	private GameObject backButton;
	private GameObject FBCaption;
	private TextMesh CaptionText;
	/// <summary>
	/// The keyboard and the two flags feed the caption loop in screenShotFB. FBOKButton and
	/// FBCancelButton set the flags, and the coroutine clears them when it ends.
	/// </summary>
	private TouchScreenKeyboard keyboard;
	private string strOutput = string.Empty;
	private bool bFBOK = false;
	private bool bFBCancel = false;
	
	/// <summary>
	/// Wrap widths passed to LimitMultiLine. LoadStatue raises them to 18, 22 and 24 for Korean,
	/// and the new values stay on the instance.
	/// </summary>
	private int TerrainDesTxtLimit = 12;
	private int SkillDesTxtLimit = 18;
	private int StoryTxtLimit = 19;

	private int DownloadError = 0;
	private bool DownloadComplete = false;

	/// <summary>
	/// Stays null until LoadCollectionData finishes; the second sprite set is applied only if this
	/// ends up non-null.
	/// </summary>
	private tk2dSpriteCollectionData CollectionData = null;

	/// <summary>
	/// Runs once for each instantiated layer. It registers the static instance, resolves child
	/// objects by path and applies the feature flags from AS_GlobalData. Every path must exist in
	/// the prefab, because calling .gameObject or GetComponent on a missing Find result throws.
	/// calcLayerSize runs last because it moves the objects cached here.
	/// </summary>
	void Awake(){
		instance = this;
		CharStatusFadeInOut    =CharStatusLayer.GetComponent<UIFadeInOut>();

		HeaderLayer = CharStatusLayer.transform.Find("Header").gameObject;
		AreaSkill   = HeaderLayer.transform.Find("AreaSkill").gameObject;
		Ability     = HeaderLayer.transform.Find("Ability").gameObject;

		// Hides the ability header when the feature is off. LoadStatue also requires at least one
		// ability before it shows it.
		Ability.SetActive(AS_GlobalData.Instance.abilityEnabled);

		SkillLayer          =CharStatusLayer.transform.Find("Skill").gameObject;
		Transform SkillTf   =SkillLayer.transform;
		Transform StatusTf=null;
		// These are provisional values; calcLayerSize records them again after it shifts the
		// layer.
		SkillLayerPos = SkillTf.position;
		SkillLayerLocalPos = SkillTf.localPosition;
		TextMeshSkLevel     =SkillTf.Find("SkillLevel").GetComponent<tk2dTextMesh>();

		PlaneLayer=CharStatusLayer.transform.Find("Plane").gameObject;

		StatusPage  =CharStatusLayer.transform.Find("Status").gameObject;
		StatusTf    =StatusPage.transform;
		shareButton =StatusTf.Find("ShareButton").gameObject;
		SpriteType  =StatusTf.Find("Grade").GetComponent<tk2dSprite>();
		TextMeshSeries   =StatusTf.Find("Series").GetComponent<TextMesh>();
		TextMeshValue =StatusTf.Find("Value").GetComponent<tk2dTextMesh>();
		TextMeshSync[0]=StatusTf.Find("SyncRateHp").GetComponent<tk2dTextMesh>();
		TextMeshSync[1]=StatusTf.Find("SyncRateAtk").GetComponent<tk2dTextMesh>();
		TextMeshSync[2]=StatusTf.Find("SyncRateDef").GetComponent<tk2dTextMesh>();
		TextMeshSync[3]=StatusTf.Find("SyncRateHel").GetComponent<tk2dTextMesh>();
		TextMeshBreak   =StatusTf.Find("SyncRateBreak").GetComponent<tk2dTextMesh>();
		TextMeshLevel   =StatusTf.Find("Level").GetComponent<tk2dTextMesh>();
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			TextMeshLevel.transform.localPosition += new Vector3(250, -60, 0);
			StatusTf.Find("TypeLevel").localPosition += new Vector3(250, -60, 0);
		}
		TextMeshExp     =StatusTf.Find("Exp").GetComponent<tk2dTextMesh>();
		ExpBarCover     =StatusTf.Find("ExpBarCover").gameObject;
		TextMeshExp.gameObject.SetActive(!AS_GlobalData.Instance.syncRateUIEnabled);
		StatusTf.Find("TypeExp").gameObject.SetActive(!AS_GlobalData.Instance.syncRateUIEnabled);

		StatusFadeInOut =StatusPage.GetComponent<UIFadeInOut>();

		// Exactly one of the two series backgrounds is active, chosen by the sync-rate flag. The
		// sync bar background appears only in the sync layout.
		StatusTf.Find("SeriesBGNew").gameObject.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);
		StatusTf.Find("SeriesBG").gameObject.SetActive(!AS_GlobalData.Instance.syncRateUIEnabled);
		StatusTf.Find("SyncRateBG").gameObject.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			TextMeshSeries.transform.localPosition += new Vector3(50, -85, 0);
			StatusTf.Find("Grade").localPosition += new Vector3(0, -108, 0);
		}

		HeartLayer = StatusTf.Find("HeartLayer").gameObject;
		TextMeshHeart= HeartLayer.transform.Find("HeartText").GetComponent<tk2dTextMesh>();
		HeartCover = HeartLayer.transform.Find("Cover/Mask").gameObject;
		// Hidden here; LoadStatue decides per character whether it is shown.
		HeartLayer.SetActive(false);
		
		
		ShipLayer= StatusTf.Find("ShipSkillButton").gameObject;
		// When character hearts are disabled, the ship skill button is placed at x = 460.
		if (!AS_GlobalData.Instance.charHeartEnabled) {
			Vector3 v = ShipLayer.transform.localPosition;
			v.x = 460;
			ShipLayer.transform.localPosition = v;
		}
					
		StoryPage1  =CharStatusLayer.transform.Find("Story1").gameObject;
		Story1FadeInOut =StoryPage1.GetComponent<UIFadeInOut>();
		TextMeshStory1  =StoryPage1.transform.Find("Msg").GetComponent<TextMesh>();
		ScrollableArea  =StoryPage1.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		


		DummyBG     =CharStatusLayer.transform.Find("CharBG").gameObject;
		DummyMonster=CharStatusLayer.transform.Find("CharPos/CharFull").gameObject;
		DummyShadow =CharStatusLayer.transform.Find("CharPos/CharFullShadow").gameObject;

		DragArea    =CharStatusLayer.transform.Find("DragArea").gameObject;
		DragButton  =DragArea.transform.Find("DraggableButton").gameObject;
		NextButtonLayer  =DragArea.transform.Find("NextButton").gameObject;
		LastButtonLayer  =DragArea.transform.Find("LastButton").gameObject;

		backButton=HeaderLayer.transform.Find("ButtonBack").gameObject;
		FBCaption = CharStatusLayer.transform.Find("FBCaption").gameObject;
		CaptionText=FBCaption.transform.Find("CaptionText").GetComponent<TextMesh>();

		WeaponLayer          =	CharStatusLayer.transform.Find("CharStatusEquipLayer").gameObject;

		DesType     =	CharStatusLayer.transform.Find("Status/DesType").gameObject;
		DesTypeFadeInOut=DesType.GetComponent<UIFadeInOut>();
		DesTerrian   = HeaderLayer.transform.Find("DesTerrain").gameObject;
		DesTerrianFadeInOut=DesTerrian.GetComponent<UIFadeInOut>();
		DesSync      = CharStatusLayer.transform.Find("DesSync").gameObject;
		DesSyncFadeInOut=DesSync.GetComponent<UIFadeInOut>();
		DesSync2      = CharStatusLayer.transform.Find("DesSync2").gameObject;
		DesSyncFadeInOut2=DesSync2.GetComponent<UIFadeInOut>();
		DesAbility    = HeaderLayer.transform.Find("DesAbility").gameObject;
		DesAbilityFadeInOut=DesAbility.GetComponent<UIFadeInOut>();

		// Rest position of the drag handle. Update measures the drag from here, and
		// DragButtonRelease puts the handle back here.
		DragOrgPos = DragButton.transform.localPosition;

		// Must run after every layer above has been cached, because it moves them and records
		// OrgBG, OrgMonster and OrgShadow.
		calcLayerSize();
	}
	
	// Use this for initialization
	void Start () {
		StartCoroutine(LoadCollectionData());
	}
	/// <summary>
	/// Loads two localized sprite collections one after another, polling each loader once per
	/// frame. The first collection labels the story, status, skill, header and sync panels. The
	/// second supplies the YES and NO graphics of the caption dialog.
	/// </summary>
	private IEnumerator LoadCollectionData() {
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(CharStatusLayer, AS_Define.GetLocalizationPath() + "/UI/CharStatusTextSpriteCollection", false);
		while(!loader.Loaded) {
			yield return null;
		}
		CollectionData = loader.Data;
		// The data is stored in CollectionData before Reset, so the field holds what was loaded.
		loader.Reset();
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(StoryPage1, "Title", CollectionData, "statusstory_title");

			Transform StatusTf=CharStatusLayer.transform.Find("Status");
			AS_EditorSetSprite.SetSprite(StatusTf, "Type1", CollectionData, "text_hp");
			AS_EditorSetSprite.SetSprite(StatusTf, "Type2", CollectionData, "text_atk");
			AS_EditorSetSprite.SetSprite(StatusTf, "Type3", CollectionData, "text_def");
			AS_EditorSetSprite.SetSprite(StatusTf, "Type4", CollectionData, "text_hel");
			AS_EditorSetSprite.SetSprite(StatusTf, "SyncRateBG/Text", CollectionData, "text_synchronism");

			AS_EditorSetSprite.SetSprite(CharStatusLayer, "Story2/Title", CollectionData, "statusstory_title");

			Transform SkillTf=CharStatusLayer.transform.Find("Skill");
			AS_EditorSetSprite.SetSprite(SkillTf, "LeaderSkillType", CollectionData, "Title_LeaderSk");
			AS_EditorSetSprite.SetSprite(SkillTf, "SkillType", CollectionData, "Title_UniqueSk");

			AS_EditorSetSprite.SetSprite(HeaderLayer, "AreaSkill/AreaIcon", CollectionData, "Landskill");
			AS_EditorSetSprite.SetSprite(HeaderLayer, "DesTerrain/AreaIcon", CollectionData, "Landskill");
			
			AS_EditorSetSprite.SetSprite(DesSync, "Type", CollectionData, "text_potential");
			AS_EditorSetSprite.SetSprite(DesSync, "TypeAtk", CollectionData, "text_atk");
			AS_EditorSetSprite.SetSprite(DesSync, "TypeDef", CollectionData, "text_def");
			AS_EditorSetSprite.SetSprite(DesSync, "TypeHp", CollectionData, "text_hp");
			AS_EditorSetSprite.SetSprite(DesSync, "TypeRej", CollectionData, "text_hel");
			// The second sync panel is labelled only if it was found in Awake.
			if (DesSync2 != null) {
				AS_EditorSetSprite.SetSprite(DesSync2, "Type", CollectionData, "text_potential");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeAtk", CollectionData, "text_atk");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeDef", CollectionData, "text_def");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeHp", CollectionData, "text_hp");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeRej", CollectionData, "text_hel");
				AS_EditorSetSprite.SetSprite(DesSync2, "Type2", CollectionData, "text_potential2");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeAtk2", CollectionData, "text_atk");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeDef2", CollectionData, "text_def");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeHp2", CollectionData, "text_hp");
				AS_EditorSetSprite.SetSprite(DesSync2, "TypeRej2", CollectionData, "text_hel");
			}
		}
	
		// The same local variable is reused for the common collection; its last argument differs
		// from the first load.
		loader = AS_AssetsBundleCollectionDataClass.Load(CharStatusLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while(!loader.Loaded) {
			yield return null;
		}
		// The YES and NO graphics come from loader.Data, but they are applied only when the first
		// collection loaded successfully.
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(CharStatusLayer, "FBCaption/OK/ButtonGraphic", loader.Data, "YES");
			AS_EditorSetSprite.SetSprite(CharStatusLayer, "FBCaption/Cancel/ButtonGraphic", loader.Data, "NO");
		}
		loader.Reset();
	}
	/// <summary>
	/// Resets the texture loader on this object and clears the static instance, so the next Show
	/// builds a fresh layer.
	/// </summary>
	void OnDestroy(){
		var loader=gameObject.GetComponent<TextureLoaderClass>();
		loader.Reset();
		instance=null;
	}
	// Update is called once per frame
	void Update () {
		if(DragDown){
			if( DragButton.transform.localPosition.x - DragOrgPos.x>100){
				DragDown = false;
				LastButton();
			}
			else if( DragButton.transform.localPosition.x - DragOrgPos.x<-100){
				DragDown = false;
				NextButton();
			}
		}

		// Escape handling is skipped on iPhone players.
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			if( Input.GetKeyDown(KeyCode.Escape)){
				if(!IsBackButtonDown){
					IsBackButtonDown = true;
					BackButton();
				}
			}
			else{
				IsBackButtonDown = false;
			}
		}
		
	}

	// 目前來講是取高度計算
	private void calcLayerSize(){
		// 按照 UI_CenterCenter座標 - 設計高度1920 = 這個高度 /2 = 設計起始高度
		int realHeight = ScreenCmd.HightUI();
		
		GameObject obj = null;
		if ((obj = GameObject
		          .Find("tk2dCamera MainUI")) == null) {
			obj = GameObject
				.Find("tk2dCamera");
		}
		Vector3 v = HeaderLayer.transform.localPosition;
		v.y = (realHeight - 1920) / 2;
		HeaderLayer.transform.localPosition = v;
		
		v = SkillLayer.transform.localPosition;
		v.y += (1920 - realHeight) / 2;
		SkillLayer.transform.localPosition = v;
		// Recorded again after the shift so that paging slides the skill layer from its new
		// position.
		SkillLayerPos = SkillLayer.transform.position;
		SkillLayerLocalPos = SkillLayer.transform.localPosition;
		
		// The plane takes the skill layer's whole local position vector, including x and z.
		PlaneLayer.transform.localPosition = v;
		
		v = StatusPage.transform.localPosition;
		v.y += (1920 - realHeight) / 2;
		StatusPage.transform.localPosition = v;
		
		v = DummyBG.transform.localPosition;
		v.y += (1920 - realHeight) / 2;
		DummyBG.transform.localPosition = v;
		
		v = StoryPage1.transform.localPosition;
		v.y += (1920 - realHeight) / 2;
		StoryPage1.transform.localPosition = v;
		
		v = DragArea.transform.localPosition;
		v.y += (1920 - realHeight) / 2;
		DragArea.transform.localPosition = v;

		//角色人物跟陰影
		v = CharStatusLayer.transform.Find("CharPos").localPosition;
		// The character anchor is set outright rather than shifted. For a height of 2160 it ends
		// up at y = (1620 - 2160) / 2 = -270.
		v.y = (1620 - realHeight) / 2;
		CharStatusLayer.transform.Find("CharPos").localPosition = v;
		
		// Recorded after the shifts; LoadCharFull and LoadStatue reuse the z values stored here.
		OrgBG = DummyBG.transform.localPosition;
		OrgMonster = DummyMonster.transform.localPosition;
		OrgShadow = DummyShadow.transform.localPosition;
	}
	
	/// <summary>
	/// Instantiates the prefab under the MiddleCenter anchor of the main UI camera, or of the plain
	/// tk2d camera as a fallback. If neither camera exists it returns without creating anything,
	/// and instance stays null. The clone starts inactive, and a ShowStatue method activates it
	/// later.
	/// </summary>
	public static void CreateUI() {
		if(instance==null){
			GameObject Origin =(GameObject)Resources.Load("UIPrefabs/CharStatusLayer",typeof(GameObject));
			GameObject clone=GameObject.Instantiate(Origin);
			if (GameObject.Find("tk2dCamera MainUI") != null) {
				clone.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			}else if (GameObject.Find("tk2dCamera") != null) {
				clone.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			} else {
				return;
			}
			clone.transform.localPosition=Origin.transform.localPosition;
			clone.SetActive(false);
		}
	}
	
	/// <summary>
	/// Destroys the whole layer. Clearing instance here, as well as in OnDestroy, means a Show in
	/// the same frame creates a new layer, since Unity defers Destroy to the end of the frame.
	/// </summary>
	public static void DestroyUI() {
		if(instance!=null){
			GameObject.Destroy(instance.CharStatusLayer);
			instance=null;
		}
	}
	
	/// <summary>
	/// Entry point for the player's own character by UID. It tells the tutorial about the step with
	/// AS_TutorialClass.Heart(1) and then shows the screen. The optional callback receives the UID
	/// after each lock toggle.
	/// </summary>
	public static void Show(int UID, AS_LockCharCallback callback = null) {
		if(instance==null){
			CreateUI();
		}
		AS_TutorialClass.Heart(1);
		instance.ShowStatue(UID, callback);
	}
	
	/// <summary>
	/// Resets paging, shows the lock button with the current lock state, fills the content, and
	/// then prepares the scale-in. The pages stay hidden until the Effect coroutine sees the scale
	/// finish.
	/// </summary>
	public void ShowStatue(int UID, AS_LockCharCallback callback) {
		IsBackButtonDown = true;
		
		LockCharCallBack =callback;
		isSelfChar = true;
		charUID = UID;

		GameObject tmp = CharStatusLayer.transform.Find("Status/LockButton").gameObject;
		tmp.SetActive(true);
		if (AS_GlobalData.Instance.GetLockChar(charUID)) {
			tmp.transform.Find("ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Lock");
		}
		else {
			tmp.transform.Find("ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Unlock");
		}
		
		curPage = 0;
		// The page count depends on whether the sync page exists; see MaxPage.
		MaxPage = AS_GlobalData.Instance.syncRateUIEnabled ? 2 : 1;
		NextButtonLayer.SetActive(true);
		LastButtonLayer.SetActive(false);
		CharStatusLayer.SetActive(true);
		
		LoadStatue(UID);
		
		// Starts at zero scale so the layer does not appear at full size before the scale
		// animation begins.
		CharStatusLayer.transform.localScale =  new Vector3(0,0,1);
		// Places the pages in a row. With sync they sit at x = 0, 1100 and 2200, and both sync
		// panels share 1100 since only one is active. Without sync they sit at 0 and 1100.
		// NextButton and LastButton move them all by 1100.
		Vector3 tmpVec3 = StatusFadeInOut.transform.localPosition;
		tmpVec3.x = 0;
		StatusFadeInOut.transform.localPosition = tmpVec3;
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			tmpVec3.x += 1100;
			DesSyncFadeInOut.transform.localPosition = tmpVec3;
			if (AS_GlobalData.Instance.syncRateUI2Enabled) {
				DesSyncFadeInOut2.transform.localPosition = tmpVec3;
			}
		}
		tmpVec3.x += 1100;
		Story1FadeInOut.transform.localPosition = tmpVec3;
		
		// The scale effect is armed and paused here; Effect unpauses it after the pages have been
		// hidden.
		CharStatusFadeInOut.ScaleEffect(0.01f,true);
		CharStatusFadeInOut.Pause(true);
		
		StatusPage.SetActive(false);
		StoryPage1.SetActive(false);
		
		StartCoroutine(Effect());
	}
	
	/// <summary>
	/// Shows the player's own character from data without a UID. charUID becomes 0 and the lock
	/// button is hidden.
	/// </summary>
	public static void Show(AS_CharData CharData){
		if(instance==null){
			CreateUI();
		}
		if(instance!=null){
			instance.ShowStatue(CharData, true);
		}
	}
	
	/// <summary>
	/// Same as Show(AS_CharData), but marks the character as not the player's own, which disables
	/// the heart UI.
	/// </summary>
	public static void ShowOtherPlayer(AS_CharData CharData){
		if(instance==null){
			CreateUI();
		}
		if(instance!=null){
			instance.ShowStatue(CharData, false);
		}
	}
	
	/// <summary>
	/// Differs from the UID path: the lock button is hidden, charID is not set here, and the weapon
	/// layer is switched off after LoadStatue. As a result, equipment does not appear in this path
	/// even when the feature is on.
	/// </summary>
	public void ShowStatue(AS_CharData CharData, bool self){
		IsBackButtonDown = true;
		
		isSelfChar = self;
		charUID = 0;
		
		CharStatusLayer.transform.Find("Status/LockButton").gameObject.SetActive(false);
		
		curPage = 0;
		MaxPage = AS_GlobalData.Instance.syncRateUIEnabled ? 2 : 1;
		NextButtonLayer.SetActive(true);
		LastButtonLayer.SetActive(false);
		CharStatusLayer.SetActive(true);
		
		LoadStatue(CharData);
		
		CharStatusLayer.transform.localScale =  new Vector3(0,0,1);
		Vector3 tmpVec3 = StatusFadeInOut.transform.localPosition;
		tmpVec3.x = 0;
		StatusFadeInOut.transform.localPosition = tmpVec3;
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			tmpVec3.x += 1100;
			DesSyncFadeInOut.transform.localPosition = tmpVec3;
			if (AS_GlobalData.Instance.syncRateUI2Enabled) {
				DesSyncFadeInOut2.transform.localPosition = tmpVec3;
			}
		}
		tmpVec3.x += 1100;
		Story1FadeInOut.transform.localPosition = tmpVec3;
		
		CharStatusFadeInOut.ScaleEffect(0.01f,true);
		CharStatusFadeInOut.Pause(true);
		
		StatusPage.SetActive(false);
		StoryPage1.SetActive(false);
		WeaponLayer.SetActive(false);

		// Cleared for each character opened through this path.
		ShipSkillUpgrade = false;
		
		StartCoroutine(Effect());
	}
	
	/// <summary>
	/// Unpauses the scale animation, waits for it to finish, then reveals the pages and refreshes
	/// the ship skill. This relies on shipSkill, which LoadStatue sets synchronously before this
	/// coroutine starts.
	/// </summary>
	private IEnumerator Effect(){
		CharStatusFadeInOut.Pause(false);
		while(!CharStatusFadeInOut.IsScaleEnd()){
			yield return null;
		}
		StatusPage.SetActive(true);
		StoryPage1.SetActive(true);
		RefrechShipSkill();
	}
	
	/// <summary>
	/// Looks up the character by UID. If it is missing, it logs and returns, and the layer keeps
	/// whatever content it had before.
	/// </summary>
	private void LoadStatue(int UID){
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
		if (CharData == null) {
			AS_Log.Log("no find Char UID" + UID);
			return;
		}
		charUID = UID;
		charID = CharData.ID;
		LoadStatue(CharData);
	}

	/// <summary>
	/// Fills every panel from the character's data and its definition table entry. If the
	/// definition is missing, it logs and returns before touching the UI. The background and effect
	/// are rebuilt only when the element changes. The story text, full-body art, skill text
	/// scrolling and sync label animation are started as coroutines that finish later.
	/// </summary>
	private void LoadStatue(AS_CharData CharData) {
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);
		if (CharDef == null) {
			AS_Log.Log("no find Char Define " + CharData.ID);
			return;
		}
		
		// spCard 1 selects the special frames and skill backgrounds, gold star sprites and
		// shadowed skill text. Value 2 changes which background effect prefab is used and where it
		// is parented.
		int SpType=CharDef.spCard;
		HeaderLayer.transform.Find("FrameBG2").gameObject.SetActive(SpType==1);
		HeaderLayer.transform.Find("FrameBG").gameObject.SetActive(SpType!=1);
		SkillLayer.transform.Find("SpecialBG").gameObject.SetActive(SpType==1);
		SkillLayer.transform.Find("NormalBG").gameObject.SetActive(SpType!=1);

		SkillLayer.transform.Find("SpecialBG").gameObject.SetActive(SpType==1);
		SkillLayer.transform.Find("NormalBG").gameObject.SetActive(SpType!=1);
		if (SpType == 1) {
			for (int i = 0; i < 8; ++i) {
				HeaderLayer.transform.Find("Star").Find ("Star_" + i).GetComponent<tk2dSprite>().SetSprite("Filter_icon_star04");
			}
		}

		// The number is zero-padded to three digits, so ID 7 becomes "No. 007" and 1234 stays "No.
		// 1234".
		HeaderLayer.transform.Find("No").GetComponent<tk2dTextMesh>().text = "No. " + CharDef.ID.ToString().PadLeft(3, '0');
		HeaderLayer.transform.Find("NoShd").GetComponent<tk2dTextMesh>().text = "No. " + CharDef.ID.ToString().PadLeft(3, '0');
		AS_Localization localization = AS_ProjectSetting.Instance.localization;
		// The Korean build uses a smaller character size of 10 for the name and its shadow.
		switch(localization) {
		case AS_Localization.KOR:
			TextMesh kName = HeaderLayer.transform.Find("Name").GetComponent<TextMesh>();
			kName.characterSize = 10;
			// The name's string ID is the character ID plus a fixed base of 600000.
			kName.text = ST.s(600000 + CharData.ID);
			kName = HeaderLayer.transform.Find("NameShd").GetComponent<TextMesh>();
			kName.characterSize = 10;
			kName.text = ST.s(600000 + CharData.ID);
			break;
		default:
			TextMesh Shd = HeaderLayer.transform.Find("Name").GetComponent<TextMesh>();
			string shdStr = ST.s(600000 + CharData.ID);
			HeaderLayer.transform.Find("NameShd").GetComponent<TextMesh>().text = shdStr;
			Shd.text = shdStr;
			break;
		}
		HeaderLayer.transform.Find("Cost").GetComponent<tk2dTextMesh>().text = CharDef.cost.ToString();
		
		string[] arrType = {
			"Element-light-b",
			"Element-fire-b",
			"Element-water-b",
			"Element-wood-b",
			"Element-light-b",
			"Element-dark-b",
		};
		// Element sprite chosen by element1. Both 0 and 4 give the light sprite.
		HeaderLayer.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(arrType[(int)CharDef.element1]);


		for (int i = 0; i < 8; ++i) {
			if (SpType == 1) {
				HeaderLayer.transform.Find("Star/Star_"+i).GetComponent<tk2dSprite>().SetSprite("Filter_icon_star04");
			}
			// Shows stars 0 to rare - 1, so rare 5 shows Star_0 through Star_4 of the eight.
			HeaderLayer.transform.Find("Star/Star_"+i).gameObject.SetActive(i < CharDef.rare);
		}
		// 技能
		TextMeshSkLevel.text = "Lv." + CharData.skillLevel + "/" + CharDef.maxSkillLevel
			+ " " + (CharDef.SP - (CharData.skillLevel - 1)).ToString().PadLeft(5);
		TextMeshSkLevel.gameObject.SetActive(CharDef.SP > 0);
		
		{
			// The skill name and description string IDs are the skill ID plus two different fixed
			// bases.
			int skillId = CharDef.skill + 1000000;
			int skillDesTxt = CharDef.skill + 1100000;
			if (AS_GlobalData.Instance.syncRateUIEnabled) {
				AS_SyncRateDefine syncRate = AS_SyncRateTable.instance.Find(CharData.ID);
				// With the sync UI, a break skill replaces the base skill when breakMaxSync is
				// between 1 and the list length. Entry breakMaxSync - 1 is used, so breakMaxSync 2
				// selects breakSkill[1].
				if (syncRate.breakSkill.Count > 0 && CharData.breakMaxSync > 0 && (CharData.breakMaxSync <= syncRate.breakSkill.Count)) {
					skillId     = syncRate.breakSkill[CharData.breakMaxSync-1] + 1000000;
					skillDesTxt = syncRate.breakSkill[CharData.breakMaxSync-1] + 1100000;
				}

				// use a formula to work out each point's location
				float units = syncRate.breakLimit <= 5 ? 32 : 20;
				float scale = syncRate.breakLimit <= 5 ? 1 : .5f;
				Transform sync = CharStatusLayer.transform.Find("Status/SyncRateBG");
				for (int i = 0; i < 10; i++) {
					Transform point = sync.Find("Point" + i);
					if (i < CharData.breakMaxSync) {
						point.gameObject.SetActive(true);
						point.localPosition = new Vector3(i * units, 0, -0.5f);
						point.localScale = new Vector3(scale, 1, 1);
						// The second grid sprite is used only once breakMaxSync has reached
						// breakLimit.
						point.GetComponent<tk2dSprite>().SetSprite(CharData.breakMaxSync == syncRate.breakLimit ? "synchronism_grid_2" : "synchronism_grid_1");
					}
					else if (i < syncRate.breakLimit) {
						point.gameObject.SetActive(true);
						point.localPosition = new Vector3(i * units, 0, -0.5f);
						point.localScale = new Vector3(scale, 1, 1);
					}
					else {
						point.gameObject.SetActive(false);
					}
				}
			}
			
			AS_Localization skillLocalization = AS_ProjectSetting.Instance.localization;
			switch(skillLocalization) {
			case AS_Localization.KOR:
				TextMesh kSkName=SkillLayer.transform.Find("SkillName").GetComponent<TextMesh>();
				kSkName.characterSize = 9;
				kSkName.text=ST.s(skillId);
				// Korean text needs wider wrap limits, so later calls to LimitMultiLine and
				// LoadStory use these values.
				TerrainDesTxtLimit = 18;
				SkillDesTxtLimit = 22;
				StoryTxtLimit = 24;
				break;
			default:
				SkillLayer.transform.Find("SkillName").GetComponent<TextMesh>().text=ST.s(skillId);
				break;
			}
			TextMesh skDesTxt=SkillLayer.transform.Find("SkillDes").GetComponent<TextMesh>();
            string strShd = ST.s(skillDesTxt);
			SkillLayer.transform.Find("SkillDes/Shd").GetComponent<TextMesh>().text=strShd;
            skDesTxt.text = strShd;
			// The shadow copy of the description is visible only for special cards.
			SkillLayer.transform.Find("SkillDes/Shd").gameObject.SetActive(SpType == 1);
		}
		
		// The leader skill name and description also use fixed bases added to the leader skill ID.
		SkillLayer.transform.Find("LeaderSkillName").GetComponent<TextMesh>().text=ST.s(CharDef.leaderSkill+300000);
		TextMesh LdName=SkillLayer.transform.Find("LeaderSkillDes").GetComponent<TextMesh>();
		string LdStr = ST.s(CharDef.leaderSkill+400000);
		SkillLayer.transform.Find("LeaderSkillDes/Shd").GetComponent<TextMesh>().text=LdStr;
		LdName.text=LdStr;
		
		SkillLayer.transform.Find("LeaderSkillDes/Shd").gameObject.SetActive(SpType == 1);
		
		// Must start after both skill descriptions are set, because the coroutine measures the
		// text they now hold.
		StartCoroutine(startSkillTextHints());

		// 情境技能
		AreaSkill.SetActive(CharData.terrainSkillID != 0);
		// Builds two 3x3 masks, for source and target, from the terrain skill's conditions.
		if (CharData.terrainSkillID != 0) {
			bool[] arrSource = new bool[9];
			bool[] arrTarget = new bool[9];
			AS_SkillDefine def = AS_SkillTable.Instance.GetSkillDefine(CharData.terrainSkillID);
			foreach(AS_SkillCondition condition in def.sourceCondition) {
				if(typeof(AS_RowCondition) == condition.GetType()) {
					int row = ((AS_RowCondition)condition).row-1;
					// A row condition r marks indices r-1, r+2 and r+5, so row 2 marks 1, 4 and 7.
					arrSource[row] = arrSource[row + 3] = arrSource[row + 6] = true;
				}
				else if(typeof(AS_ColCondition) == condition.GetType()) {
					// A column condition c marks three consecutive indices starting at (c-1)*3, so
					// column 2 marks 3, 4 and 5. A position condition p marks index p-1.
					int col = (((AS_ColCondition)condition).col - 1) * 3;
					arrSource[col] = arrSource[col+1] = arrSource[col+2] = true;
				}
				else if(typeof(AS_PosCondition) == condition.GetType()) {
					arrSource[((AS_PosCondition)condition).pos - 1] = true;
				}
			}
			foreach(AS_SkillCondition condition in def.targetCondition) {
				if(typeof(AS_RowCondition) == condition.GetType()) {
					int row = ((AS_RowCondition)condition).row-1;
					arrTarget[row] = arrTarget[row + 3] = arrTarget[row + 6] = true;
				}
				if(typeof(AS_ColCondition) == condition.GetType()) {
					int col = (((AS_ColCondition)condition).col - 1) * 3;
					arrTarget[col] = arrTarget[col+1] = arrTarget[col+2] = true;
				}
				if(typeof(AS_PosCondition) == condition.GetType()) {
					arrTarget[((AS_PosCondition)condition).pos - 1] = true;
				}
				// HP-under, HP-over and unit-type conditions mark all nine target cells.
				if(typeof(AS_HPUnderCondition) == condition.GetType()
				|| typeof(AS_HPOverCondition) == condition.GetType()
				|| typeof(AS_UnitTypeCondition) == condition.GetType()) {
					for(int i = 0; i < arrTarget.Length; i++) {
						arrTarget[i] = true;
					}
				}
			}
			for(int i = 0; i < arrTarget.Length; i++) {
				tk2dSprite sprite=DesTerrian.transform.Find("Slot3x3/Slot"+i).GetComponent<tk2dSprite>();
				sprite.SetSprite("SkillGrid_Blue");
				sprite.gameObject.SetActive(arrTarget[i]);
				// Each target cell shows a blue slot. The jewel marks source cells, or target
				// cells when the skill has no source conditions.
				DesTerrian.transform.Find("Slot3x3/jewel"+i).gameObject.SetActive((def.sourceCondition.Count == 0?arrTarget[i]:arrSource[i]));
			}
		
			string strLv = string.Empty;
			// Level 5 shows " Lv.Max", levels 1 to 4 show " Lv.N", and 0 adds nothing.
			if (CharData.terrainSkillLevel == 5) strLv = " Lv.Max";
			else if(CharData.terrainSkillLevel > 0) strLv = " Lv." + CharData.terrainSkillLevel;
			TextMesh skName=AreaSkill.transform.Find("AreaName").GetComponent<TextMesh>();
			TextMesh skNameShd=AreaSkill.transform.Find("AreaNameShd").GetComponent<TextMesh>();
            string nameStr = ST.s(CharData.terrainSkillID + 800000) + strLv;
			skName.text=nameStr; skNameShd.text=nameStr;

			DesTerrian.transform.Find("Title").GetComponent<TextMesh>().text = ST.sys(104);
			DesTerrian.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(105), 20);
			DesTerrian.transform.Find("AreaName").GetComponent<TextMesh>().text = skName.text;
			string strDesT = string.Empty;
			if (CharData.terrainSkillID != 0) {
				// Combines the skill's displayValue with its level, wraps the result in a green
				// color tag when the level is above zero, and formats it into the description
				// string found at 900000 past the skill ID.
				strDesT = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(CharData.terrainSkillID)).displayValue + CharData.terrainSkillLevel + string.Empty;
				if (CharData.terrainSkillLevel > 0) {
					strDesT = "<color=#00F000FF>" + strDesT + "</color>";
				}
				strDesT = string.Format(ST.s(CharData.terrainSkillID+900000), strDesT);
			}
			DesTerrian.transform.Find("AreaDes").GetComponent<TextMesh>().text = CharData.terrainSkillID != 0 ? StringCommand.LimitMultiLine(strDesT, TerrainDesTxtLimit) : string.Empty;
		}
		
		// Shows abilities only when the feature is on and the list is not empty.
		Ability.SetActive(AS_GlobalData.Instance.abilityEnabled && CharDef.abilityList.Count > 0);
		if (CharDef.abilityList.Count > 0){
			int count=0;
			TextMesh abName=Ability.transform.Find("Name").GetComponent<TextMesh>();
			string strAb = string.Empty;
			// Each ability with a non-empty name adds a line to the header text and fills detail
			// slot i with its name, icon and wrapped description from a second string base.
			for(int i=0;i< CharDef.abilityList.Count;i++){
					strAb=ST.s(CharDef.abilityList[i] + 1700000);
				if(strAb!=string.Empty){
					abName.text+=strAb+"\n";
					DesAbility.transform.Find("Icon"+i).gameObject.SetActive(true);
					DesAbility.transform.Find("Name"+i).gameObject.SetActive(true);
					DesAbility.transform.Find("Des"+i).gameObject.SetActive(true);
					DesAbility.transform.Find("Name"+i).GetComponent<TextMesh>().text=strAb;
					DesAbility.transform.Find("Des"+i).GetComponent<TextMesh>().text=StringCommand.LimitMultiLine(ST.s(CharDef.abilityList[i] + 1800000), SkillDesTxtLimit);
					count++;
				}
			}
			// Sizes grow with count: the header background is 10 + 60*count tall and the detail
			// background 80 + 160*count. With count 2 these are 130 and 400, and the bottom
			// corners move down 160. The header's collider becomes 30 + 60*count tall and is
			// centred at y = -(count - 1)*30.
			if(count>0){
				Ability.transform.Find("NameShd").GetComponent<TextMesh>().text=abName.text;
				tk2dSlicedSprite bg=Ability.transform.Find("BG").GetComponent<tk2dSlicedSprite>();
				Vector2 dimensions=bg.dimensions;
				dimensions.y=10 + count * 60;
				bg.dimensions=dimensions;

				bg=DesAbility.transform.Find("BG").GetComponent<tk2dSlicedSprite>();
				dimensions=bg.dimensions;
				dimensions.y=80 + count * 160;
				bg.dimensions=dimensions;
				DesAbility.transform.Find("SpriteBL").transform.localPosition-=new Vector3(0, (count - 1) * 160,0);
				DesAbility.transform.Find("SpriteBR").transform.localPosition-=new Vector3(0, (count - 1) * 160,0);				

				BoxCollider BasicButton=Ability.transform.Find("BasicButton").GetComponent<BoxCollider>();
				dimensions=BasicButton.size;
				dimensions.y=30 + count * 60;
				BasicButton.size=dimensions;
				dimensions=(Vector2)BasicButton.transform.localPosition;
				dimensions.y=(count - 1) * -30;
				BasicButton.transform.localPosition=(Vector3)dimensions;
			} else Ability.SetActive(false);
		}
		
		// Icon sprite built from the type1 value. The detail popup reuses its sprite ID and takes
		// its name and description from system strings offset by type1.
		SpriteType.SetSprite("Icon_Type"+(int)CharDef.type1);
		
		DesType.transform.Find("TypeIcon").GetComponent<tk2dSprite>().SetSprite(SpriteType.spriteId);
		DesType.transform.Find("TypeName").GetComponent<TextMesh>().text = ST.sys(105+(int)CharDef.type1);
		TextMesh typeDes=DesType.transform.Find("TypeDes").GetComponent<TextMesh>();
		AS_Localization localization1 = AS_ProjectSetting.Instance.localization;
		switch(localization1) {
		case AS_Localization.KOR:
			// 這個調整就是調整行與行之間的行距
			typeDes.lineSpacing = 0.75f;
			break;
		default:
			break;
		}
		// The type description wraps at 13.
		typeDes.text = StringCommand.LimitMultiLine(ST.sys(111+(int)CharDef.type1), 13);
		
		// The series comes from race. A second race is appended on a new line after "& " in
		// Korean, or after "/" otherwise, with a smaller font.
		TextMeshSeries.text=ST.s(CharDef.race+1400000);
		if(CharDef.race2>0){
			AS_Localization localization2 = AS_ProjectSetting.Instance.localization;
			switch(localization2) {
			case AS_Localization.KOR:
				// 做系列調整為2行兩個
				TextMeshSeries.characterSize = 9;
				TextMeshSeries.lineSpacing = 0.7f;
				TextMeshSeries.text += "\n& " + ST.s(CharDef.race2 + 1400000);
				break;
			default:
				TextMeshSeries.characterSize = 11;
				TextMeshSeries.lineSpacing = 0.8f;
				TextMeshSeries.text += "/" + ST.s(CharDef.race2 + 1400000);
				break;
			}
		}
		TextMeshLevel.text =CharData.level + "/" + CharDef.maxLevel;
		// The level stat table is indexed directly by the character's level.
		AS_LevelStat stat=AS_LevelTable.Instance.GetLevelTable(CharData.ID).stat[CharData.level];
		TextMeshValue.text=stat.HP.ToString() + "\n" + stat.ATK + "\n" + stat.DEF + "\n" + stat.HEL;
		
		// Hearts are shown only when the feature is on and the character data carries a positive
		// UID.
		if (AS_GlobalData.Instance.charHeartEnabled && CharData.UID > 0) {
			HeartLayer.SetActive(AS_GlobalData.Instance.charHeartEnabled);
		}
		else {
			HeartLayer.SetActive(false);
		}
		if (HeartLayer.activeSelf) {
			int value = 0;
			// The heart value is keyed by syncGroup. A group of 0 or a missing entry leaves it at
			// 0.
			if (CharDef != null && CharDef.syncGroup > 0) AS_GlobalData.Instance.charHeartList.TryGetValue(CharDef.syncGroup, out value);
			ValiHeart(value);
		}
		
		// Sync Rate
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			AS_SyncRateDefine syncRate = AS_SyncRateTable.instance.Find(CharData.ID);
			// The second sync panel replaces the first when UI2 is enabled and any second-stage
			// maximum is positive.
			if (AS_GlobalData.Instance.syncRateUI2Enabled && (syncRate.maxAddHp2 > 0 || syncRate.maxAddAtk2 > 0 || syncRate.maxAddDef2 > 0 || syncRate.maxAddHel2 > 0)) {
				DesSync.SetActive(false);
				DesSync2.SetActive(true);
				DesSync2.GetComponent<AS_CharStatusSyncClass>().SetInfo(CharData, CharDef, syncRate);
			}
			else {
				DesSync.SetActive(true);
				DesSync2.SetActive(false);
				DesSync.GetComponent<AS_CharStatusSyncClass>().SetInfo(CharData, CharDef, syncRate);
			}
			Color nonMax = new Color(0.598f, 0.989f, 0.41f, 1f);
			Color max    = new Color(0.989f, 0.848f, 0f, 1f);
			Color nonMaxBreak = new Color(0.543f, 0.848f, 1f, 1);
			Color maxBreak    = new Color(0.848f, 0.543f, 1f, 1);
			int[] adds      = new int[]{ CharData.addHp,  CharData.addAtk,  CharData.addDef,  CharData.addHel  };
			int[] addsBreak = new int[]{ CharData.addHp2, CharData.addAtk2, CharData.addDef2, CharData.addHel2 };
			int[] maxs      = new int[]{ syncRate.maxAddHp  + syncRate.maxAddHp2, 
			                             syncRate.maxAddAtk + syncRate.maxAddAtk2,
			                             syncRate.maxAddDef + syncRate.maxAddDef2,
			                             syncRate.maxAddHel + syncRate.maxAddHel2
			};
			// Each label shows "+" and the sum of the base and second add, or nothing when that
			// sum is 0 or less. Break colors apply when the second add is positive, normal colors
			// otherwise, and the max variant applies when the sum equals both maxima combined. For
			// example, addAtk 10 plus addAtk2 5 against 10 + 10 shows "+15" in nonMaxBreak.
			for (int i = 0; i < TextMeshSync.Length; ++i) {
				TextMeshSync[i].text = adds[i] + addsBreak[i] > 0 ? "+" + (adds[i] + addsBreak[i]) : "";
				if (addsBreak[i] > 0) {
					TextMeshSync[i].color = (adds[i] + addsBreak[i] <= 0) ? Color.white : (adds[i] + addsBreak[i] == maxs[i]) ? maxBreak : nonMaxBreak;
				}
				else {
					TextMeshSync[i].color = (adds[i] + addsBreak[i] <= 0) ? Color.white : (adds[i] + addsBreak[i] == maxs[i]) ? max : nonMax;
				}
			}
			
			// Four lines, each breakMaxSync times a per-stat break value. With breakMaxSync 3 and
			// breakHp 50 the first line is "+150". Lines stay blank when breakMaxSync is 0.
			TextMeshBreak.text  = CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakHp : "";
			TextMeshBreak.text += "\n" + (CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakAtk : "");
			TextMeshBreak.text += "\n" + (CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakDef : "");
			TextMeshBreak.text += "\n" + (CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakHel : "");
			
			// The sync labels are hidden unless the sum of all eight adds is positive.
			int syncPointsTotalAllotmentValue = CharData.addHp + CharData.addAtk + CharData.addDef + CharData.addHel 
				+ CharData.addHp2 + CharData.addAtk2 + CharData.addDef2 + CharData.addHel2;
			for (int i = 0; i < TextMeshSync.Length; ++i) {
				TextMeshSync[i].gameObject.SetActive(syncPointsTotalAllotmentValue > 0);
			}
			TextMeshBreak.gameObject.SetActive(CharData.breakMaxSync > 0);
			
			// The alternating fade runs only when both break and sync labels have something to
			// show.
			if (CharData.breakMaxSync > 0 && syncPointsTotalAllotmentValue > 0) {
				StartCoroutine(SyncRateEffect());
			}
		}
		else {
			// Without the sync UI, every sync label and both sync panels are hidden.
			for (int i = 0; i < TextMeshSync.Length; ++i) {
				TextMeshSync[i].gameObject.SetActive(false);
			}
			TextMeshBreak.gameObject.SetActive(false);
			DesSync.SetActive(false);
			DesSync2.SetActive(false);
		}
		
		// EXP
		Vector3 expBar = new Vector3(1f, 1f, 1f);
		// The cover's x scale is 1 minus progress through the current level. With a level
		// threshold of 1000, a next threshold of 1500 and exp 1200, it shows 300 remaining and a
		// scale of 1 - 200/500 = 0.6.
		int exp = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, CharData.level);
		int nextExp = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, CharData.level + 1);
		if(nextExp > 0 && (CharData.level < CharDef.maxLevel) ) {
			if(nextExp - CharData.exp> 0) {
				TextMeshExp.text = (nextExp - CharData.exp).ToString();
			}else { // 都滿等了 Next
				TextMeshExp.text ="0";
			}
			expBar.x = 1 - (float)(CharData.exp - exp) / (float)(nextExp - exp);
			// The scale is clamped to the 0..1 range.
			if(expBar.x < 0f) expBar.x = 0f;
			if(expBar.x > 1f) expBar.x = 1f;
		}
		else { // Next已經超過MAX
			TextMeshExp.text = "0";
			expBar.x = 0f;
		}
		ExpBarCover.transform.localScale = expBar;
		
		//故事內容ID
		StartCoroutine(LoadStory(CharDef.ID + 700000));
		
	
		// 背景Load
		if (curBGID != (int)CharDef.element1) {
			curBGID = (int)CharDef.element1;
			//角色的背景光大略分為是六個類型之間的差異 使用圖片與顏色來決定差異
			if(curBGID < 0 || curBGID > 5){
				curBGID = 0;
			}
			// The previous copy is deactivated, and a new clone of DummyBG becomes CharBG.
			if(CharBG != null) {
				CharBG.SetActive(false);
			}
			CharBG = GameObject.Instantiate(DummyBG) as GameObject;
			CharBG.SetActive(true);
			CharBG.transform.parent = DummyBG.transform.parent;
			CharBG.transform.localPosition = DummyBG.transform.localPosition;
			MeshRenderer renderer = CharBG.GetComponent<MeshRenderer>();
			renderer.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			// The texture is loaded by element name, falling back to the light background when the
			// load returns null.
			renderer.material.mainTexture = Resources.Load("CharBG/" + eleBG[(int)CharDef.element1], typeof(Texture)) as Texture;
			if (renderer.material.mainTexture == null) {
				renderer.material.mainTexture = Resources.Load("CharBG/Gamebg_ele-light", typeof(Texture)) as Texture;
			}
			renderer.GetComponent<Renderer>().enabled = true;
			// The background is placed at the skill layer's world y plus 1100, keeping OrgBG's z.
			float posZ = SkillLayerPos.y + 1100;
			CharBG.transform.localPosition = new Vector3(0, posZ, OrgBG.z);
		}
		
		if(curBGEffID != (int)CharDef.element1) {
			curBGEffID = (int)CharDef.element1;
			//角色兩側的背景光輪 用Particle Prefab
			if(BGEffect != null) {
				BGEffect.SetActive(false);
			}
			// The prefab name gets a "02" suffix for SpType 2 cards. BGEffectWait activates the
			// instance once the scale animation ends.
			GameObject obj = (GameObject)Resources.Load("Prefabs/" + BGEff[(int)CharDef.element1] + (SpType == 2 ? "02" : string.Empty), typeof(GameObject)) as GameObject;
			BGEffect= GameObject.Instantiate(obj)as GameObject;
			BGEffect.name = BGEff[(int)CharDef.element1]+(SpType==2 ? "02" : string.Empty);
			// SpType 2 effects hang under DummyMonster, offset 5000 in x. Others hang under CharBG
			// at the prefab's local position with z moved by -2.
			if (SpType == 2) {
				BGEffect.transform.parent = DummyMonster.transform;
				BGEffect.transform.localPosition = DummyMonster.transform.localPosition+ new Vector3(5000,0,1);
			}
			else {
				BGEffect.transform.parent = CharBG.transform;
				BGEffect.transform.localPosition = obj.transform.localPosition + new Vector3(0,0,-2);
			}
			StartCoroutine(BGEffectWait());
		}
		
		// equips
		WeaponLayer.SetActive(AS_GlobalData.Instance.charWeaponEnabled);
		// Equipment is filled only when the weapon feature is on.
		if (AS_GlobalData.Instance.charWeaponEnabled) WeaponLayer.GetComponent<MS_CharStatusEquipClass>().SetChar(CharData);

		//當前的角色圖片
		StartCoroutine(LoadCharFull(CharDef));
		
		// Read by RefrechShipSkill, which Effect calls when the scale animation ends.
		shipSkill = AS_AirShipSkillTable.Instance().FindCaptainSkill(CharData.ID);
	}
	
	/// <summary>
	/// Waits while the layer is still scaling, sets the font size on the Dummy template, splits the
	/// story at StoryTxtLimit, and clones the template once per line, 0.05 lower each time. Ten
	/// lines give a content length of 0.6. The template is changed before cloning so every clone
	/// inherits the font settings.
	/// </summary>
	private IEnumerator LoadStory(int stringID) {
		while(CharStatusFadeInOut.IsScaleState()){
			yield return null;
		}

		GameObject dummy = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
		TextMesh t = dummy.transform.Find("Text").GetComponent<TextMesh>();
		AS_Localization localization = AS_ProjectSetting.Instance.localization;
		switch(localization) {
		case AS_Localization.KOR:
			// 這個調整就是調整行與行之間的行距
			t.characterSize = 9;
			t.lineSpacing = 0.7f;
			break;
		default:
			t.characterSize = 11;
			t.lineSpacing = 0.8f;
			break;
		}



		List<string> strList = StringCommand.LimitMultiLineArray(ST.s(stringID), StoryTxtLimit);
		for (int i = 0; i < strList.Count; i++) {
			GameObject obj = GameObject.Instantiate(dummy) as GameObject;
			obj.SetActive(true);
			obj.transform.parent   = dummy.transform.parent;
			obj.transform.localScale = dummy.transform.localScale;
			obj.transform.localPosition = dummy.transform.localPosition + new Vector3(0, - 0.05f * i, 0);
			obj.transform.Find("Text").GetComponent<TextMesh>().text = strList[i];
		}
		ScrollableArea.ContentLength = Mathf.Abs( - 0.05f * strList.Count) + 0.1f;
		// The drag collider is enabled only when the scroll area's scroll bar is active.
		ScrollableArea.GetComponent<BoxCollider>().enabled = ScrollableArea.scrollBar.gameObject.activeSelf;
	}
	/// <summary>
	/// Activates the effect that exists when the animation ends, so a new effect built in the
	/// meantime is the one shown.
	/// </summary>
	private IEnumerator BGEffectWait(){
		if(BGEffect != null){
			while(!CharStatusFadeInOut.IsScaleEnd()){
				yield return null;
			}
			BGEffect.SetActive(true);
		}
	}
	
	/// <summary>
	/// Alternates the break label and the four sync labels, starting with the break label. It runs
	/// until the coroutine is stopped, for example when the layer is destroyed.
	/// </summary>
	private IEnumerator SyncRateEffect() {
		float time = 0;
		bool swh = false;
		tk2dTextMesh[] current = null;
		tk2dTextMesh[] text2 = new tk2dTextMesh[1] { TextMeshBreak };
		{
			Color v;
			// 先Reset
			for (int i = 0; i < TextMeshSync.Length; ++i) {
				v = TextMeshSync[i].color;
				v.a = 0;
				TextMeshSync[i].color = v;
			}
			v = TextMeshBreak.color;
			v.a = 0;
			TextMeshBreak.color = v;
			
			while (true) {
				// Time advances at 0.75 per second and wraps every 2 units, about 2.67 seconds. On
				// each wrap, the set that was showing is made invisible and the other set takes
				// over.
				time += Time.deltaTime * 0.75f;
				if (time > 2) {
					time -= 2;
					
					// Reset
					if (current != null) {
						for (int i = 0; i < current.Length; ++i) {
							v = current[i].color;
							v.a = 0;
							current[i].color = v;
						}
					}
					swh = false == swh;
				}
				
				// Alpha is 2*(2t - t*t), capped at 1. It rises from 0 to 0.875 by t = 0.25, holds
				// at 1, and falls back to 0.875 at t = 1.75 and to 0 at t = 2.
				float value = (((-1) * time * time) + (2 * time)) * 2;
				if (value > 1) value = 1;
				current = swh ? (TextMeshSync) : (text2);
				for (int i = 0; i < current.Length; ++i) {
					v = current[i].color;
					v.a = value;
					current[i].color = v;
				}
				
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Resolves the art alias, hides both renderers, downloads the patch for the art if needed,
	/// then loads the texture and applies it to the character and its shadow. The LoadCharComplete
	/// flag gates BackButton during this time.
	/// </summary>
	private IEnumerator LoadCharFull(AS_CharacterDefine charDef){
		int CharID=AS_CharacterTable.Instance.ResolveCharFullPicAlias(charDef);
		//Full 
		MeshRenderer Meshr=DummyMonster.transform.Find("CharFull").GetComponent<MeshRenderer>();
		DummyMonster.SetActive(true);
		Meshr.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		Meshr.GetComponent<Renderer>().material.color = new Color(1,1,1,1);
		Meshr.GetComponent<Renderer>().enabled = false;
		//FullShadow 
		MeshRenderer sMeshr=DummyShadow.transform.Find("CharFullShadow").GetComponent<MeshRenderer>();
		DummyShadow.SetActive(true);
		sMeshr.GetComponent<Renderer>().material.shader = Shader.Find("Unlit2DShadow");
		sMeshr.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
		sMeshr.GetComponent<Renderer>().enabled = false;
		
		TextureLoaderClass Loader = gameObject.GetComponent<TextureLoaderClass>();
		
		bool FadeIn =false;
		LoadCharComplete = false;
		
		MS_DownLoadPatchClass DownLoader= gameObject.GetComponent<MS_DownLoadPatchClass>();
		if(DownLoader==null){
			DownLoader=gameObject.AddComponent<MS_DownLoadPatchClass>();
		}
		List<string> charFullList =new List<string>();
		// The file name zero-pads the alias to four digits, so alias 12 gives
		// "CharFull/Mon_0012_n".
		charFullList.Add(string.Format("CharFull/Mon_{0:D4}_n",CharID));
		DownLoader.DownLoad(charFullList);
		// Waits first for the download list to be built, then for every listed file to finish.
		while (!DownLoader.isBuildList) {
			yield return null;
		}
		while (DownLoader.downLoadCount < DownLoader.downLoadTotal) {
			yield return null;
		}
		
		this.charID = charDef.ID;
		
		Loader.CharFull(charDef.ID);
		while(!Loader.Loaded){
			yield return null;
		}
		LoadCharComplete = true;
		
		Meshr.material.mainTexture=Loader.texture;
		sMeshr.material.mainTexture=Loader.texture;
		Loader.Reset();
		
		// The quad is raised by half the texture height and scaled to the texture's pixel size.
		if(Meshr.material.mainTexture!=null){
			Meshr.GetComponent<Renderer>().enabled = true;
			sMeshr.GetComponent<Renderer>().enabled = true;
			Transform mesh=Meshr.transform;
			Vector3 v = new Vector3(0, Meshr.material.mainTexture.height * 0.5f, 0);
			sMeshr.transform.localPosition = v;
			mesh.localPosition = v;
			
			mesh=Meshr.transform;
			v=new Vector3(Meshr.material.mainTexture.width, Meshr.material.mainTexture.height, 1);
			sMeshr.transform.localScale =v;
			mesh.localScale = v;
			
			float newHeight = SkillLayerPos.y;
			float newShdHeight = newHeight;
			// Base heights depend on texture height: 1024 adds 340 with the shadow 110 above it,
			// 512 adds 440 with the shadow 57 above, and any other height adds 480 with the shadow
			// 8 above.
			if (Meshr.material.mainTexture.height == 1024) {
				newHeight += 340;
				newShdHeight = newHeight + 110;
			}
			else if (Meshr.material.mainTexture.height == 512) {
				newHeight += 440;
				newShdHeight = newHeight + 57;
			}
			else {
				newHeight += 480;
				newShdHeight = newHeight + 8;
			}
			// Modify the position, offset of characters
			AS_CharPosDefine pos = null;
			// A position table entry overrides the placement and scale. An entry whose Pos is zero
			// and whose PosShd equals Pos keeps its x and scale but takes the computed heights.
			if (AS_CharacterFullPosTable.Instance.PosTable.TryGetValue(CharID, out pos)) {
				if (pos.Pos == new Vector3() && pos.PosShd == pos.Pos) {
					pos.Pos.y = newHeight;
					pos.PosShd.y = newShdHeight;
				}
				DummyMonster.transform.localPosition = new Vector3(pos.Pos.x, pos.Pos.y, OrgMonster.z);
				DummyShadow.transform.localPosition = new Vector3(pos.PosShd.x, pos.PosShd.y, OrgShadow.z);
				DummyMonster.transform.localScale = pos.Scale;
				DummyShadow.transform.localScale = pos.ScaleShd;
			}
			else {
				DummyMonster.transform.localPosition = new Vector3(0, newHeight, OrgMonster.z);
				DummyShadow.transform.localPosition = new Vector3(0, newShdHeight, OrgShadow.z);
			}
			
			if(FadeIn){
				Meshr.gameObject.GetComponent<UIEffectColor>().StartAlpha(0.2f, 0 ,1);
			}
			
			// SpType 2 effects are parented to DummyMonster, whose object is named CharFull. They
			// are re-centred on the mesh's y and z.
			if (BGEffect.transform.parent.name == "CharFull") {
				BGEffect.transform.localPosition = new Vector3(
					0
					, Meshr.transform.localPosition.y
					, Meshr.transform.localPosition.z
				);
			}
		}
	}
	
	/// <summary>
	/// Checks run in order. During the tutorial heart step, when neither gacha screen exists, the
	/// press is ignored. It is also ignored while the art is loading or a connection message is
	/// busy. An open type, terrain or ability popup is closed one per press. Otherwise the
	/// background and airship info are destroyed, the layer is destroyed and unused assets are
	/// unloaded.
	/// </summary>
	public void BackButton(){
		//抽卡畫面
		if(AS_GachaEffectClass.instance==null && AS_GachaMainExClass.instance==null){
			if(AS_TutorialClass.IsHeart()){
				return;
			}
		}
		
		if(!LoadCharComplete){
			return;
		}
		if (AS_ConnectingMsgClass.instance != null) {
			if (AS_ConnectingMsgClass.instance.IsConnection()) {
				return;
			}
		}
		
		if(DesType.activeSelf) {
			DesTypeFadeInOut.ScaleHideEffect(false);
			return;
		}
		if(DesTerrian.activeSelf) {
			DesTerrianFadeInOut.ScaleHideEffect(false);
			return;
		}
		if(DesAbility.activeSelf) {
			DesAbilityFadeInOut.ScaleHideEffect(false);
			return;
		}
		if(CharBG != null) {
			GameObject.Destroy(CharBG);
			CharBG = null;
		}
		AS_AirshipSkillInfoClass.DestroyUI();
		CharStatusLayer.SetActive(false);
		DestroyUI();
		Resources.UnloadUnusedAssets();
	}

	// 過場
	public void NextButton(){
		// Ignored while any page is still sliding, or when already on the last page.
		if(!StatusFadeInOut.IsMoveEnd() || !Story1FadeInOut.IsMoveEnd()){
			return;
		}
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			if (DesSync.activeSelf && !DesSyncFadeInOut.IsMoveEnd()) {
				return;
			}
			if (AS_GlobalData.Instance.syncRateUI2Enabled && DesSync2.activeSelf && !DesSyncFadeInOut2.IsMoveEnd()) {
				return;
			}
		}
		if (curPage >= MaxPage){
			return;
		}
		
		// The increment stays within MaxPage because of the check just above.
		curPage = curPage < MaxPage ? curPage + 1 : MaxPage;
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			// The skill panel slides 300 down on entering the story page: page 2 with the first
			// sync panel, or page 1 when the second sync panel is active, since its page covers
			// that area.
			if (curPage == 2 || ( curPage == 1 && DesSync2.activeSelf)) {
				SkillLayer.GetComponent<UIFadeInOut>().MoveEffectV(SkillLayerLocalPos.y - 300, 3000);
			}
		}
		else {
			if (curPage == 1) {
				SkillLayer.GetComponent<UIFadeInOut>().MoveEffectV(SkillLayerLocalPos.y - 300, 3000);
			}
		}
		
		// With the sync UI, the share button is hidden on page 1 and always hidden for the
		// Japanese localization.
		if (AS_GlobalData.Instance.syncRateUIEnabled) shareButton.SetActive(curPage != 1 && AS_ProjectSetting.Instance.localization != AS_Localization.JPA);
		
		// Every active page moves left 1100 from its current x, keeping the row spacing set in
		// ShowStatue.
		StatusFadeInOut.MoveEffect(StatusFadeInOut.transform.localPosition.x , StatusFadeInOut.transform.localPosition.x - 1100, 4000);
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			if (DesSync.activeSelf) DesSyncFadeInOut.MoveEffect(DesSyncFadeInOut.transform.localPosition.x , DesSyncFadeInOut.transform.localPosition.x - 1100, 4000);
			if (DesSync2.activeSelf) DesSyncFadeInOut2.MoveEffect(DesSyncFadeInOut2.transform.localPosition.x , DesSyncFadeInOut2.transform.localPosition.x - 1100, 4000);
		}
		Story1FadeInOut.MoveEffect(Story1FadeInOut.transform.localPosition.x , Story1FadeInOut.transform.localPosition.x - 1100, 4000);
		
		NextButtonLayer.SetActive(curPage < MaxPage);
		LastButtonLayer.SetActive(true);
	}
	
	/// <summary>
	/// Mirror of NextButton. The skill panel returns on reaching page 0, or page 1 when the second
	/// sync panel is inactive. For example, with the first sync panel, going from 2 to 1 brings it
	/// back.
	/// </summary>
	public void LastButton(){
		if(!StatusFadeInOut.IsMoveEnd() || !Story1FadeInOut.IsMoveEnd()){
			return;
		}
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			if (DesSync.activeSelf && !DesSyncFadeInOut.IsMoveEnd()) {
				return;
			}
			if (AS_GlobalData.Instance.syncRateUI2Enabled && DesSync2.activeSelf && !DesSyncFadeInOut2.IsMoveEnd()) {
				return;
			}
		}
		if (curPage <= 0){
			return;
		}
		
		curPage = curPage > 0 ? curPage - 1 : 0;
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			if (curPage == 0 || (curPage == 1 && !DesSync2.activeSelf)) {
				SkillLayer.GetComponent<UIFadeInOut>().MoveEffectV(SkillLayerLocalPos.y, 3000);
			}
		}
		else {
			if (curPage == 0) {
				SkillLayer.GetComponent<UIFadeInOut>().MoveEffectV(SkillLayerLocalPos.y, 3000);
			}
		}
		
		if (AS_GlobalData.Instance.syncRateUIEnabled) shareButton.SetActive(curPage != 1 && AS_ProjectSetting.Instance.localization != AS_Localization.JPA);
		
		StatusFadeInOut.MoveEffect(StatusFadeInOut.transform.localPosition.x, StatusFadeInOut.transform.localPosition.x + 1100, 4000);
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			if (DesSync.activeSelf) DesSyncFadeInOut.MoveEffect(DesSyncFadeInOut.transform.localPosition.x, DesSyncFadeInOut.transform.localPosition.x + 1100, 4000);
			if (DesSync2.activeSelf) DesSyncFadeInOut2.MoveEffect(DesSyncFadeInOut2.transform.localPosition.x, DesSyncFadeInOut2.transform.localPosition.x + 1100, 4000);
		}
		Story1FadeInOut.MoveEffect(Story1FadeInOut.transform.localPosition.x, Story1FadeInOut.transform.localPosition.x + 1100, 4000);

		NextButtonLayer.SetActive(true);
		LastButtonLayer.SetActive(curPage > 0);
	}
	
	/// <summary>
	/// Called when the drag handle is pressed; Update then watches its displacement.
	/// </summary>
	public void DragButtonDown(){
		DragDown = true;
	}

	/// <summary>
	/// Snaps the handle back to its rest position and stops watching.
	/// </summary>
	public void DragButtonRelease(){
		DragDown = false;
		DragButton.transform.localPosition = DragOrgPos;
	}

	/// <summary>
	/// Opens a detail popup with a scale animation. BackButton closes these popups before leaving
	/// the screen.
	/// </summary>
	public void DesTypeButton(){
		DesType.SetActive(true);
		DesTypeFadeInOut.ScaleEffect(0.1f, 1.15f, 5);
	}

	public void DesTerrianButton(){
		DesTerrian.SetActive(true);
		DesTerrianFadeInOut.ScaleEffect(0.1f, 1.15f, 5);
	}
	public void DesAbilityButton(){
		DesAbility.SetActive(true);
		DesAbilityFadeInOut.ScaleEffect(0.1f, 1.15f, 5);
	}
	
	/// <summary>
	/// Toggles the lock state for charUID and swaps the icon to match. The lock button is active
	/// only in the UID path, where charUID is set.
	/// </summary>
	public void LockButton(){
		if (AS_GlobalData.Instance.GetLockChar(charUID)) {
			AS_GlobalData.Instance.UnLockChar(charUID);
			CharStatusLayer.transform.Find("Status/LockButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Unlock");
		}
		else {
			AS_GlobalData.Instance.LockChar(charUID);
			CharStatusLayer.transform.Find("Status/LockButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Lock");
		}
		
		if (LockCharCallBack != null) {
			LockCharCallBack(charUID);
		}
	}
	
	/// <summary>
	/// Asks for confirmation first; ConfirmedShareFB runs only if the player confirms.
	/// </summary>
	public void ShareToFB() {
		AS_MessageDialogClass.Show(ST.sys(527), new Vector3(0, 0, -655), ConfirmedShareFB, null, false);
	}
	/// <summary>
	/// Does nothing if the SDK is not initialized. When already logged in it posts at once;
	/// otherwise it shows the connecting message and asks for publish permissions, and
	/// LoginCallback continues from there.
	/// </summary>
	private void ConfirmedShareFB() {
		if (FB.IsInitialized) {
			if (FB.IsLoggedIn) {
				postFeed();
				return;
			}
			
			AS_ConnectingMsgClass.Show();
			List<string> publishPermissions = new List<string>() {"email", "publish_actions", "user_friends", "user_likes"};
			FB.LogInWithPublishPermissions(publishPermissions, LoginCallback);
		}
	}

	/// <summary>
	/// Logs the result, hides the connecting message, and posts only if the login actually
	/// succeeded.
	/// </summary>
	void LoginCallback(ILoginResult result)
	{
		if (!string.IsNullOrEmpty(result.Error))
		{
			AS_Log.Log("LoginCallback Error Response:\n" + result.Error);
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{
			AS_Log.Log("LoginCallback Success Response:\n" + result.RawResult);
		}

		AS_ConnectingMsgClass.hide();
		if (FB.IsInitialized && FB.IsLoggedIn) {
			postFeed();
		}
	}

	void postFeed()
	{
		AS_Log.Log("Posting Feed");

		StartCoroutine(screenShotFB());
	}

	/// <summary>
	/// Hides the share and back buttons so they stay out of the capture, waits a second and then
	/// for the end of the frame, and reads the full screen as an RGB24 PNG. It then collects a
	/// caption and posts the image.
	/// </summary>
	private IEnumerator screenShotFB() {
		shareButton.SetActive(false);
		backButton.SetActive(false);

		yield return new WaitForSeconds(1);
		
		yield return new WaitForEndOfFrame();
		
		Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
	    tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply();
		
		byte[] screenshot = tex.EncodeToPNG();
		
		var wwwForm = new WWWForm();
		// The attachment name is the player UID and the local tick count.
		wwwForm.AddBinaryData("image", screenshot, AS_GlobalData.Instance.playerData.UID.ToString() + "_" + System.DateTime.Now.ToLocalTime().Ticks.ToString() + ".png");

		FBCaption.SetActive(true);
		CaptionText.text = string.Empty;
		strOutput = string.Empty;
		keyboard = TouchScreenKeyboard.Open(strOutput, TouchScreenKeyboardType.Default, false, true, false, false);
		Input.imeCompositionMode = IMECompositionMode.On;
		bool bExit = false;
		
		int lbCount = 0;
		while (!bExit) {
			// Polls every frame until OK or Cancel is pressed, copying the keyboard text into the
			// caption and inserting a line break every 18 characters. With one-character newlines,
			// 40 characters give lbCount 2 and inserts at indices 18 and 37, where 37 accounts for
			// the first break.
			while(!bFBOK && !bFBCancel) {
				if (keyboard.active) {
					CaptionText.text = keyboard.text;
					strOutput = keyboard.text;
					lbCount = keyboard.text.Length / 18;
					for (int i = 1; i <= lbCount; i++) {
						CaptionText.text = CaptionText.text.Insert(i * 18 + i - 1, System.Environment.NewLine);
					}
				}
				yield return null;
			}
			
			// On OK the image is posted to me/photos, and the success dialog appears only from the
			// Graph callback. The share report to the server is sent right away, without waiting
			// for that callback. Cancel skips both.
			if (bFBOK) {
				
				wwwForm.AddField("message", strOutput);
				
				if (FB.IsInitialized) {
					FB.API("me/photos", HttpMethod.POST, delegate(IGraphResult result) {
						if (result.Error != null)
						{
							AS_Log.Error(result.Error);
							return;
						}
						IDictionary testDict = result.ResultDictionary as IDictionary;
						if (testDict != null) {
							AS_Log.Log("Photoid: " + (string)testDict["id"]);
						}
						
						AS_MessageDialogClass.Show(ST.sys(528), new Vector3(0, 0, -650), null, null, true);
					}, wwwForm);
				}
				
				AS_Client.NewSeqNo();
				ClienFbShareChar();
			}
			bExit = true;
		}
		// Restores the hidden buttons, hides the share button again for the Japanese localization,
		// and clears the flags for the next share.
		backButton.SetActive(true);
		FBCaption.SetActive(false);
		shareButton.SetActive(AS_ProjectSetting.Instance.localization != AS_Localization.JPA);
		
		bFBOK = false;
		bFBCancel = false;
	}
	
	public void FBOKButton() {
		bFBOK = true;
	}
	
	public void FBCancelButton() {
		bFBCancel = true;
	}
	
	/// <summary>
	/// Reopens the keyboard with the caption typed so far, so editing can continue after the
	/// keyboard closes.
	/// </summary>
	public void InputButton() {
		keyboard = TouchScreenKeyboard.Open(strOutput, TouchScreenKeyboardType.Default, false, true, false, false);
		Input.imeCompositionMode = IMECompositionMode.On;
	}
	
	public void ClienFbShareChar() {
		StartCoroutine(SendClienFbShareChar());
	}
	
	/// <summary>
	/// Reports the share for charUID and charID, polling once per frame for the reply. A timeout or
	/// a parse error opens the reconnect flow, which reruns ClienFbShareChar from the start.
	/// </summary>
	private IEnumerator SendClienFbShareChar() {
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "sharesend");

		AS_ClientFbShareChar command = new AS_ClientFbShareChar();
		command.Execute(charUID, charID);
		
		while (true)
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClienFbShareChar, null);
				yield break;
			}
			
			if (command.CheckReply()) {
				break;
			}
		}
		
		AS_ConnectingMsgClass.hide();
		
		// Parse Reply
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClienFbShareChar, null);
			yield break;
		}
		if (command.result) {}
	}

	/// <summary>
	/// Scrolls skill descriptions that are too long for one line. Text containing a newline counts
	/// as length 49, below the 50 threshold, so it never moves. When neither text exceeds 50 the
	/// coroutine ends at once.
	/// </summary>
	private IEnumerator startSkillTextHints() {
		Transform tfSkD=SkillLayer.transform.Find("SkillDes");
		Transform tfLSkD=SkillLayer.transform.Find("LeaderSkillDes");
		Transform tfSkDShd=tfSkD.Find("Shd");
		Transform tfLSkDShd=tfLSkD.Find("Shd");
		int skDLen,LskDLen;
		// 檢查是否為兩行字, 確認是否需要捲軸
		if (tfSkD.GetComponent<TextMesh>().text.IndexOf("\n") != -1) {
			skDLen =  49;
		}
		else {
			skDLen = StringCommand.GetLimit(tfSkD.GetComponent<TextMesh>().text);
		}
		if (tfLSkD.GetComponent<TextMesh>().text.IndexOf("\n") != -1) {
			LskDLen =  49;
		}
		else {
			LskDLen = StringCommand.GetLimit(tfLSkD.GetComponent<TextMesh>().text);
		}
		
		if (skDLen <= 50 && LskDLen <= 50 ) {
			yield break;
		}
		
		UIEffectColor effSk = tfSkD.GetComponent<UIEffectColor>();
		UIEffectColor efflSk = tfLSkD.GetComponent<UIEffectColor>();
		UIEffectColor effSkShd = tfSkDShd.GetComponent<UIEffectColor>();
		UIEffectColor efflSkShd = tfLSkDShd.GetComponent<UIEffectColor>();
		// The color effects' start and end are set to the current text colors, so the alpha fades
		// keep each text's own color.
		effSk.ColorStart = effSk.ColorEnd = tfSkD.GetComponent<TextMesh>().color;
		efflSk.ColorStart = efflSk.ColorEnd = tfLSkD.GetComponent<TextMesh>().color;
		effSkShd.ColorStart = effSkShd.ColorEnd = tfSkDShd.GetComponent<TextMesh>().color;
		efflSkShd.ColorStart = efflSkShd.ColorEnd = tfLSkDShd.GetComponent<TextMesh>().color;
		yield return new WaitForSeconds(2.0f);
		
		// Scrolls left 100 units per second from -480 to -480 - (LenMax - 48)*20. LenMax 60 gives
		// -720, which takes 2.4 seconds. Only texts longer than 50 move or fade.
		int LenMax = (skDLen > LskDLen) ? skDLen : LskDLen;
		float limit = (-480f) + (LenMax - 48) * (-20f);
		float x = -480;
		while (true) {
			x -= 100 * Time.deltaTime;
			// At the end it pauses 2 seconds, fades the long texts out over 0.33, waits 0.4, and
			// resets x to -480.
			if (x < ((-480f) + (LenMax - 48) * (-20f))) {
				yield return new WaitForSeconds(2.0f);
				if (skDLen > 50) {
					effSk.StartAlpha(0.33f, 1, 0);
					if (effSkShd.gameObject.activeSelf) effSkShd.StartAlpha(0.33f, 1, 0);
				}
				if (LskDLen > 50) {
					efflSk.StartAlpha(0.33f, 1, 0);
					if (efflSkShd.gameObject.activeSelf) efflSkShd.StartAlpha(0.33f, 1, 0);
				}
				yield return new WaitForSeconds(0.4f);
				x = -480f;
			}
			if (skDLen > 50) {
				Vector3 _v = tfSkD.localPosition;
				_v.x = x;
				tfSkD.localPosition = _v;
			}
			if (LskDLen > 50) {
				Vector3 _v = tfLSkD.localPosition;
				_v.x = x;
				tfLSkD.localPosition = _v;
			}
			// Right after a reset, x equals -480, so the texts fade back in and hold for 2 seconds
			// before scrolling again.
			if (x == (-480f)) {
				yield return new WaitForSeconds(0.3f);
				if (skDLen > 50) {
					effSk.StartAlpha(0.33f, 0, 1);
					if (effSkShd.gameObject.activeSelf) effSkShd.StartAlpha(0.33f, 0, 1);
				}
				if (LskDLen > 50) {
					efflSk.StartAlpha(0.33f, 0, 1);
					if (efflSkShd.gameObject.activeSelf) efflSkShd.StartAlpha(0.33f, 0, 1);
				}
				yield return new WaitForSeconds(2.0f);
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Works only for the player's own character while the heart layer is showing. The heart item
	/// UI is created once under this layer at the status page's height and z -5, then shown for
	/// charUID.
	/// </summary>
	public void ShowHeartUI() {
		if (!isSelfChar) return;
		if (!HeartLayer.activeSelf) return;
		if (CharHeartLayer == null) {
			CharHeartLayer = AS_CharHeartItemClass.CreateUI();
			CharHeartLayer.transform.parent = CharStatusLayer.transform;
			CharHeartLayer.transform.localPosition = new Vector3(0, StatusPage.transform.localPosition.y, -5);
		}
		CharHeartLayer.GetComponent<AS_CharHeartItemClass>().Show(charUID);
	}
	
	/// <summary>
	/// Same as ShowHeartUI, but opens the heart UI only while HeartLevel is 0 or below.
	/// </summary>
	private void HeartButton() {
		if (!isSelfChar) return;
		if (!HeartLayer.activeSelf) return;
		if (HeartLevel > 0) {}
		else {
			if (CharHeartLayer == null) {
				CharHeartLayer = AS_CharHeartItemClass.CreateUI();
				CharHeartLayer.transform.parent = CharStatusLayer.transform;
				CharHeartLayer.transform.localPosition = new Vector3(0, StatusPage.transform.localPosition.y, -5);
			}
			CharHeartLayer.GetComponent<AS_CharHeartItemClass>().Show(charUID);
		}
	}
	
	/// <summary>
	/// Plays the first drama listed for charID, if the table has an entry and its list is not
	/// empty.
	/// </summary>
	private void ShowDrama() {
		MS_CharDramaDefine def = MS_CharDramaTable.Instance.Find(charID);
		if (def == null) return;
		if (def.drama.Count > 0) StartCoroutine(LoadDrama(def.drama[0].drama));
	}
	/// <summary>
	/// Adds a drama loader if the object has none and waits for it to load. If the drama exists,
	/// this screen is closed through BackButton before the drama UI is created; the drama UI is
	/// destroyed when it finishes.
	/// </summary>
	private IEnumerator LoadDrama(string drama) {
		MS_DramaLoaderClass DramaLoader = gameObject.GetComponent<MS_DramaLoaderClass>();
		if (DramaLoader == null) {
			DramaLoader = gameObject.AddComponent<MS_DramaLoaderClass>();
		}
		DramaLoader.LoadDrama(drama, 0);
		while (!DramaLoader.Loaded) yield return null;

		if (!MS_DramaTableClass.instance.notExist) {
			BackButton();
			MS_DramaClass.CreateUI();
			MS_DramaClass.instance.ShowDrama(delegate() {
				MS_DramaClass.DestroyUI();
			});
		}
	}
	
	/// <summary>
	/// Splits a heart total into a level and progress within that level. For example, a total of
	/// 150 with level threshold 100 and next threshold 300 gives Heart 50, HeartMAX 200, a cover y
	/// of 0.25 and the text "25%".
	/// </summary>
	public int ValiHeart(int curHeart) {
		HeartLevel = MS_CharHeartSettingTable.Instance.GetHeartLevel(curHeart);
		int curLvExp = MS_CharHeartSettingTable.Instance.GetExp(HeartLevel);
		int nextLvExp = MS_CharHeartSettingTable.Instance.GetExp(HeartLevel+1);
		Heart = curHeart - curLvExp;
		HeartMAX = nextLvExp - curLvExp;
		Vector3 v=HeartCover.transform.localPosition;
		// The cover's local y serves as the fill fraction. A next threshold of 0 means max level:
		// y is 1, HeartPercent is -1 and the text reads "MAX".
		v.y = nextLvExp == 0 ? 1 : (float)Heart / (float)HeartMAX;
		HeartCover.transform.localPosition = v;
		HeartPercent = nextLvExp == 0 ? -1 : (int)(v.y * 100);
		TextMeshHeart.text = HeartPercent == -1 ? "MAX" : HeartPercent + "%";
		return HeartLevel;
	}
	
	/// <summary>
	/// Hides the button when airships are disabled or no captain skill exists. Otherwise it shows
	/// the level as the stored exp's index in the exp table plus one, together with the skill icon.
	/// An unknown skill ID clears shipSkill and hides the button.
	/// </summary>
	private void RefrechShipSkill() {
		if (AS_GlobalData.Instance.airshipEnabled == false || shipSkill == 0) {
			ShipLayer.SetActive(false);
			return;
		}
		else {
			AS_AirShipSkillDefine def = AS_AirShipSkillTable.Instance().Find(shipSkill);
			if (def != null) {
				int exp = 0;
				AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(shipSkill, out exp);
				ShipLayer.transform.Find("ButtonGraphic/Level").GetComponent<tk2dTextMesh>().text = (AS_AirShipDefine.Instance().FindExpDefineIndexByExp(exp) + 1).ToString();
				ShipLayer.transform.Find("ButtonGraphic/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(def.icon);
			}
			else {
				shipSkill = 0;
				ShipLayer.SetActive(false);
			}
			return;
		}
	}
	
	/// <summary>
	/// Opens the airship skill info for the captain skill and refreshes the button when that UI
	/// reports back. BackButton destroys the info UI if it is still open.
	/// </summary>
	private void ShipSkillButtonClick() {
		if (shipSkill == 0) return;
		AS_AirShipSkillDefine def = AS_AirShipSkillTable.Instance().Find(shipSkill);
		if (def != null) {
			AS_AirshipSkillInfoClass.CreateUI();
			AS_AirshipSkillInfoClass.instance.Show(def, delegate() {
				RefrechShipSkill();
			});
		}
	}
}
