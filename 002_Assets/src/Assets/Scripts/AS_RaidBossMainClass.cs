/*
 * Drives the raid boss event screen, which is built from child objects found by path under
 * RaidBossLayer. Awake pushes the panels off-screen and Start loads the localized sprite
 * collections. Show loads the backgrounds, ticket icon and boss list, refreshes stamina every half
 * second, and either opens the help page or slides the panels back in. Buttons share one pattern
 * guarded by WaitFade: slide the panels out, wait until InfoLayer's move ends, clear the flag,
 * then open a sub-screen with BackButtonClick as its close callback. Each server request executes,
 * polls for a reply every frame, and restarts through ReConnecting on timeout or parse error.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Acts as a single instance through the static instance field, which Awake sets and which
/// DestroyUI and OnDestroy clear.
/// </summary>
public class AS_RaidBossMainClass : MonoBehaviour {
	/// <summary>
	/// Root for every Find path in this class; Awake dereferences it at once, so it must be
	/// assigned on the prefab.
	/// </summary>
	public GameObject RaidBossLayer = null;
	private AS_BackButtonClass BackButtonChecker;

	private WWW wwwNPC = null;
	private tk2dTextMesh textStamina = null;
	private tk2dTextMesh textStaminaTime = null;
	/// <summary>
	/// Scaled on x by UpdateEnergy: this cover grows with missing stamina, and the over cover below
	/// grows with stamina above the maximum.
	/// </summary>
	private GameObject BarStamniaCover = null;
	private GameObject BarStamniaOverCover = null;

	//button layer
	private GameObject InfoLayer = null;
	private GameObject BossCount = null;
	private GameObject PushMsg = null;
	private GameObject RewardButton = null;
	private GameObject DesButton = null;
	private GameObject ItemButton = null;
	private GameObject MonsterList = null;
	private GameObject CharButton = null;//in size < someting
	private GameObject CharButton2 = null;
	/// <summary>
	/// Number of LoadTexture coroutines still waiting on their download; HideEffect waits for it to
	/// reach zero.
	/// </summary>
	private int LoadingCount = 0;
	/// <summary>
	/// True from a panel button press until InfoLayer's slide-out ends; while set, Update,
	/// BackButtonClick, HideEffect and the panel buttons do nothing.
	/// </summary>
	private bool WaitFade = false;//等待效果
	private	bool raidBossListOk = false;
	/// <summary>
	/// Read by coClientRecoverEnergy to choose ticket or magic stone payment; the two recover
	/// buttons set it just before starting the request.
	/// </summary>
	private bool UseTicket = false;
	public tk2dSpriteCollectionData CollectionData = null;
	/// <summary>
	/// Set once the first bundle load ends, even when its Data is null, so the boss list never
	/// waits forever; SendGetRaidBossList waits on it so that rows cloned from Dummy carry the
	/// sprites applied to Dummy.
	/// </summary>
	private bool collectionDataLoaded = false;

	void Awake(){
		// Set here so that CreateUI can call into the new copy right after Instantiate runs this
		// Awake.
		instance = this;
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
		InfoLayer = RaidBossLayer.transform.Find("InfoLayer").gameObject;
		BossCount = RaidBossLayer.transform.Find("BossCount").gameObject;
		PushMsg = RaidBossLayer.transform.Find("PushMsg").gameObject;
		RewardButton = RaidBossLayer.transform.Find("Button/RewardButton").gameObject;
		DesButton = RaidBossLayer.transform.Find("Button/DesButton").gameObject;
		ItemButton = RaidBossLayer.transform.Find("Button/ItemButton").gameObject;
		MonsterList = RaidBossLayer.transform.Find("MonsterList").gameObject;
		CharButton = RaidBossLayer.transform.Find("CharButton").gameObject;
		CharButton2 = RaidBossLayer.transform.Find("Button/CharButton").gameObject;

		//remove情報
		InfoLayer.transform.localPosition  += new Vector3(1100, 0, 0);
		BossCount.transform.localPosition  += new Vector3(-1500, 0, 0);
		PushMsg.transform.localPosition  += new Vector3(-1500, 0, 0);
		MonsterList.transform.localPosition  += new Vector3(1100, 0, 0);
		RewardButton.transform.localPosition += new Vector3(1100, 0, 0);
		DesButton.transform.localPosition += new Vector3(1100, 0, 0);
		ItemButton.transform.localPosition += new Vector3(1100, 0, 0);
		// The character buttons are moved away only when the event has characters; with an empty
		// list calcListLayerSize hides both anyway.
		if(AS_RaidEventTableClass.instance.CharList.Count > 0){
			CharButton2.transform.localPosition += new Vector3(1100, 0, 0);
			CharButton.transform.localPosition += new Vector3(-1500, 0, 0);
		}
		textStamina = RaidBossLayer.transform.Find("InfoLayer/TextStamina").GetComponent<tk2dTextMesh>();
		textStaminaTime = RaidBossLayer.transform.Find("InfoLayer/TextStaminaTime").GetComponent<tk2dTextMesh>();
		BarStamniaCover = RaidBossLayer.transform.Find("InfoLayer/BarStaminaCover").gameObject;
		BarStamniaOverCover = RaidBossLayer.transform.Find("InfoLayer/BarStaminaOverCover").gameObject;

		RaidBossLayer.transform.Find("RecoverEnergy/Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(826), 15);
		TextMesh t = PushMsg.transform.Find("Text").GetComponent<TextMesh>();
		string str = ST.sys(934);
		// The same string goes to the text and its shadow child so the two meshes match.
		PushMsg.transform.Find("Text/TextShd").GetComponent<TextMesh>().text = str;
		t.text = str;
		AS_Localization loca = AS_ProjectSetting.Instance.localization;
		// Only the CHT localization changes the character size, setting it to 11 on both meshes.
		if(loca == AS_Localization.CHT){
			PushMsg.transform.Find("Text").GetComponent<TextMesh>().characterSize = PushMsg.transform.Find("Text/TextShd").GetComponent<TextMesh>().characterSize = 11f;
		}
	}

	public static AS_RaidBossMainClass instance = null;
	// Use this for initialization
	void Start () {
		StartCoroutine( LoadCollectionData() );
	}

	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(RaidBossLayer, 
			AS_Define.GetLocalizationPath() + "/UI/RaidBossTextSpriteCollection", false);
		// Polls the loader once per frame until the bundle is ready.
		while( !loader.Loaded )
			yield return null;

		CollectionData = loader.Data;
		collectionDataLoaded = true;
		// Data is copied into CollectionData before Reset is called on the loader.
		loader.Reset();

		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(RaidBossLayer, "BossCount/Text1", CollectionData, "defeat_title2");
			AS_EditorSetSprite.SetSprite(MonsterList, "ScrollableArea/Content/Dummy/State", CollectionData, "event_icon-defeat");
			AS_EditorSetSprite.SetSprite(MonsterList, "ScrollableArea/Content/Dummy/State1", CollectionData, "event_icon-timeover");
			AS_EditorSetSprite.SetSprite(MonsterList, "ScrollableArea/Content/Dummy/Sprite2", CollectionData, "text_finder");
			AS_EditorSetSprite.SetSprite(MonsterList, "ScrollableArea/Content/Dummy/Sprite3", CollectionData, "text_timeleft1");
			AS_EditorSetSprite.SetSprite(MonsterList, "ScrollableArea/Content/Dummy/Combo/Sprite", CollectionData, "text_chain");
			AS_EditorSetSprite.SetSprite(RaidBossLayer, "RecoverEnergy/StoneButton/ButtonGraphic/Text", CollectionData, "text_magiccube");
			AS_EditorSetSprite.SetSprite(RaidBossLayer, "RecoverEnergy/TicketButton/ButtonGraphic/Text", CollectionData, "text_enfruit");
		}	

		// The loader variable is reused for the common collection; its third argument is true
		// here, unlike the first load.
		loader = AS_AssetsBundleCollectionDataClass.Load(RaidBossLayer, 
			AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while( !loader.Loaded )
			yield return null;
					
		// Only the YES and NO button labels come from this collection; a null Data leaves them
		// unchanged.
		if(loader.Data != null)
		{
			AS_EditorSetSprite.SetSprite(RaidBossLayer, "CharList/CloseButton/ButtonGraphic/Text", loader.Data, "YES");
			AS_EditorSetSprite.SetSprite(RaidBossLayer, "RecoverEnergy/CancelButton/ButtonGraphic/Text", loader.Data, "NO");
		}

		loader.Reset();
		
	}
	//--------------------------------------------------
	// Update is called once per frame
	//--------------------------------------------------
	void Update () {
		// The hardware back button is ignored while a slide transition is running.
		if( !WaitFade && BackButtonChecker.IsBackButtonClick() )
			BackButtonClick();
	}
	
	//--------------------------------------------------
	// 產生
	//--------------------------------------------------
	public static void CreateUI(){	//產生頁面
		// Creates the screen only when no instance exists. The call to instance.calcListLayerSize
		// relies on the Awake that Instantiate runs having already set instance.
		if(instance == null)
		{
			GameObject pre = Resources.Load("UIPrefabs/RaidBossMainLayer", typeof(GameObject)) as GameObject;
			GameObject go = Object.Instantiate( pre ) as GameObject;

			// Reparenting under the main UI camera's anchor changes the local position, so the
			// prefab's local position is copied back afterwards.
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = pre.transform.localPosition;
			go.SetActive( false );

			instance.calcListLayerSize();
		}
	}
	
	public static void DestroyUI(){	//刪除頁面
		if (instance != null){
			if(instance.wwwNPC != null){
				instance.wwwNPC.Dispose();
			}
			// Destroys RaidBossLayer, not necessarily this component's own object, and then clears
			// the static reference.
			Object.Destroy( instance.RaidBossLayer );
			instance = null;
		}	
	}
	
	void OnDestroy(){
		if(wwwNPC != null){
			wwwNPC.Dispose();	
		}
		instance = null;

	}
	
	
	//--------------------------------------------------
	//調整畫面長度
	//--------------------------------------------------
	void calcListLayerSize(){
		// Places the top groups at height/2 and the bottom groups at -height/2; for a height of
		// 1920, BackButton y is 960 - 90 = 870, InfoLayer y is 960 and MonsterList y is -960.
		int height = ScreenCmd.HightUI();
		Transform trans = RaidBossLayer.transform.Find("BackButton");
		Vector3 pos = trans.localPosition;
		pos.y = height / 2f - 90; 
		trans.localPosition = pos;	
		
		trans = InfoLayer.transform;
		pos = trans.localPosition;
		pos.y = height / 2f; 
		trans.localPosition = pos;	
		
		trans = RaidBossLayer.transform.Find("Button");
		pos = trans.localPosition;
		pos.y = height / 2f; 
		trans.localPosition = pos;	
		
		trans = MonsterList.transform;
		pos = trans.localPosition;
		pos.y = -height / 2f; 
		trans.localPosition = pos;	
		
		trans = BossCount.transform;
		pos = trans.localPosition;
		pos.y = -height / 2f; 
		trans.localPosition = pos;	
		
		trans = PushMsg.transform;
		pos = trans.localPosition;
		pos.y = -height / 2f; 
		trans.localPosition = pos;	

		trans = CharButton.transform;
		pos = trans.localPosition;
		pos.y = -height / 2f; 
		trans.localPosition = pos;	

		// Only one character button shows, chosen by height: at 1920 CharButton2 in the Button
		// group is shown, at 1600 the bottom CharButton is. With an empty CharList both are
		// hidden.
		CharButton2.SetActive( AS_RaidEventTableClass.instance.CharList.Count > 0 && height > 1710);
		CharButton.SetActive( AS_RaidEventTableClass.instance.CharList.Count > 0 && height <= 1710);

	}
	
	//--------------------------------------------------
	// 按下返回鍵
	//--------------------------------------------------	
	void BackButtonClick(){
		// Each press closes one layer, checked in this order: the RecoverEnergy popup, the info
		// UI, the reward UI, the help layer, the character list, and otherwise home. Only the
		// reward, help and character screens restart FadeInUI, because those were opened after
		// FadeOutUI. Also passed as the close callback to those screens.
		if( WaitFade ){
			return;
		}
		
		if( RaidBossLayer.transform.Find("RecoverEnergy").gameObject.activeSelf ){
			RaidBossLayer.transform.Find("RecoverEnergy").gameObject.SetActive(false);
			return ;
		}

		if( AS_RaidBossUIInfoClass.instance != null){
			AS_RaidBossUIInfoClass.DestroyUI();
			return ;
		}
		
		if( AS_RaidBossRewardClass.instance != null){
			AS_RaidBossRewardClass.DestroyUI();
			StartCoroutine(FadeInUI());
			return ;
		}
		
		if( RaidBossLayer.transform.Find("HelpLayer").gameObject.activeSelf ){
			RaidBossLayer.transform.Find("HelpLayer").gameObject.SetActive(false);
			StartCoroutine(FadeInUI());
			return ;
		}

		if( RaidBossLayer.transform.Find("CharList").gameObject.activeSelf){
			RaidBossLayer.transform.Find("CharList").gameObject.SetActive(false);
			StartCoroutine(FadeInUI());
			return ;
		}
		
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	//--------------------------------------------------
	// 顯示效果
	//--------------------------------------------------
	public void Show(){
		RaidBossLayer.SetActive(true);
		if( AS_TopBarClass.instance != null ){
			AS_TopBarClass.instance.gameObject.SetActive(false);
		}
		RaidBossLayer.transform.Find("Button/ItemButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = 
			" x" + AS_GlobalData.Instance.systemItem.energyTicket.ToString();
            RaidBossLayer.transform.Find("PushMsg/OtherButton/ButtonGraphic/Dot").gameObject.SetActive(AS_GlobalData.Instance.pushNotificationEnabled);
		LoadBG();
		LoadRaidBoss();
		// raidEventHelp holds the last event id whose help was shown, and coDes writes it. If 3 is
		// stored and the event is 4, help opens and 4 is stored, so the next Show just slides the
		// panels in.
		if( AS_GlobalData.Instance.raidEventHelp != AS_RaidEventTableClass.instance.EventID ){
			StartCoroutine(coDes());
		} else {			
			StartCoroutine(FadeInUI());
		}
		StartCoroutine(LoadTicket());
		// Starts the half-second stamina refresh loop; the loop has no exit condition of its own.
		StartCoroutine(CheckUpdateEnergy());
	}
	
	//--------------------------------------------------
	// 隱藏效果
	//--------------------------------------------------
	public void Hide(){
		StartCoroutine(HideEffect());
	}
	
	IEnumerator HideEffect(){
		// Waits for background downloads first; if a slide transition is running, it stops before
		// the top bar and main button bar are restored.
		while(LoadingCount > 0){//等待讀取結束才能delloy
			yield return null;
		}
		if( WaitFade ){
			yield break ;
		}
		if( AS_RaidBossUIInfoClass.instance != null){
			AS_RaidBossUIInfoClass.DestroyUI();
		}				
		//處理頂端欄位
		if( AS_TopBarClass.instance != null ){
			AS_TopBarClass.instance.Show();
		}
		if( AS_MainButtonBarClass.instance != null){
			AS_MainButtonBarClass.instance.HideComplete();
		}
	}
	
	//--------------------------------------------------
	// 獎金
	//--------------------------------------------------
	void RewardButtonClick(){
		if( WaitFade ){
			return ;
		}
		// The flag is set before FadeOutUI so repeated presses are ignored; coReward clears it
		// once InfoLayer stops moving.
		WaitFade = true;
		FadeOutUI();
		StartCoroutine(coReward());
	}
	IEnumerator coReward(){
		UIFadeInOut fade = InfoLayer.GetComponent<UIFadeInOut>();
		// Only InfoLayer's UIFadeInOut is polled; the other panels are not checked before the next
		// screen opens.
		while( !fade.IsMoveEnd() ){
			yield return null;
		}		
		WaitFade = false;
		AS_RaidBossRewardClass.CreateUI();
		AS_RaidBossRewardClass.instance.Show(BackButtonClick);
	}
	//--------------------------------------------------
	// 查看說明
	//--------------------------------------------------	
	void DesButtonClick(){
		if( WaitFade ){
			return ;
		}
		WaitFade = true;
		FadeOutUI();
		StartCoroutine(coDes());
	}
	IEnumerator coDes(){
		UIFadeInOut fade = InfoLayer.GetComponent<UIFadeInOut>();
		while( !fade.IsMoveEnd() ){
			yield return null;
		}	
		WaitFade = false;
		// Recording the event id here stops Show from opening help automatically again for this
		// event.
		AS_GlobalData.Instance.raidEventHelp = AS_RaidEventTableClass.instance.EventID;
		RaidBossLayer.transform.Find("HelpLayer").GetComponent<AS_PointEventHelpClass>().Show(AS_RaidEventTableClass.instance.HelpList, BackButtonClick);
	}
	

	void CharButtonClick(){
		if( WaitFade ){
			return ;
		}
		WaitFade = true;
		FadeOutUI();
		StartCoroutine(coChar());		
	}
	IEnumerator coChar(){
		UIFadeInOut fade = InfoLayer.GetComponent<UIFadeInOut>();
		while( !fade.IsMoveEnd() ){
			yield return null;
		}	

		WaitFade = false;
		RaidBossLayer.transform.Find("CharList").GetComponent<AS_PointEventCharClass>().Show(AS_RaidEventTableClass.instance.CharList, false, BackButtonClick);
	}


	/// <summary>
	/// Public, and unlike the panel buttons it does not check WaitFade; it opens the RecoverEnergy
	/// popup with a scale effect and fills in the stone and ticket counts.
	/// </summary>
	public void ItemButtonClick(){
		GameObject obj = RaidBossLayer.transform.Find("RecoverEnergy").gameObject;
		obj.SetActive(true);
		obj.GetComponent<UIFadeInOut>().ScaleEffect(0.2f);	
		obj.transform.Find("StoneButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = 
			"(" + AS_GlobalData.Instance.playerData.totalMagicStone + ")";
		obj.transform.Find("TicketButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = 
			"(" + AS_GlobalData.Instance.systemItem.energyTicket + ")";
	}
	void RecoverEnergyButton(){
		// A maxEnergy of 0 is treated as 100. The request is refused with message 829 when stamina
		// is already full, or with 602 when the player has no magic stones.
		float MaxEnergy = AS_GlobalData.Instance.playerData.maxEnergy;
		if(MaxEnergy == 0)
			MaxEnergy = 100;
		if(AS_GlobalData.Instance.playerData.energy >= MaxEnergy){
			AS_MessageClass.ShowSys(829);
			return ;
		}
		
		if(AS_GlobalData.Instance.playerData.totalMagicStone <= 0){
			AS_MessageClass.ShowSys(602);
			return ;
		}
		UseTicket = false;
		RaidBossLayer.transform.Find("RecoverEnergy").gameObject.SetActive(false);
		ClientRecoverEnergy();
	}
	void RecoverEnergyTicketButton(){
		float MaxEnergy = AS_GlobalData.Instance.playerData.maxEnergy;
		if(MaxEnergy == 0)
			MaxEnergy = 100;
		if(AS_GlobalData.Instance.playerData.energy >= MaxEnergy){
			AS_MessageClass.ShowSys(829);
			return ;
		}
		// Refused with message 830 when the player holds no energy tickets; otherwise the request
		// is started and the popup closed.
		if(AS_GlobalData.Instance.systemItem.energyTicket <= 0){
			AS_MessageClass.ShowSys(830);
			return ;
		}
		UseTicket = true;
		ClientRecoverEnergy();
		RaidBossLayer.transform.Find("RecoverEnergy").gameObject.SetActive(false);
	}
	void RecoverEnergyCancelButton(){
		RaidBossLayer.transform.Find("RecoverEnergy").gameObject.SetActive(false);
	}

	void FadeOutUI(){
		// Slides panels out of view: the info layer and right-side buttons move to 1100, while the
		// boss count, push message and bottom character button move to -1100.
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffect(0, 1100, 1500);
		BossCount.GetComponent<UIFadeInOut>().MoveEffect(0, -1100, 1500);
		PushMsg.GetComponent<UIFadeInOut>().MoveEffect(0, -1100, 1500);
		RewardButton.GetComponent<UIFadeInOut>().MoveEffect(0, 1100, 2500);
		DesButton.GetComponent<UIFadeInOut>().MoveEffect(0, 1100, 2500);
		if(CharButton2.activeSelf)
			CharButton2.GetComponent<UIFadeInOut>().MoveEffect(0, 1100, 2500);
		ItemButton.GetComponent<UIFadeInOut>().MoveEffect(0, 1100, 2500);
		MonsterList.GetComponent<UIFadeInOut>().MoveEffect(0, 1100, 2500);	
		if(CharButton.activeSelf)	
			CharButton.GetComponent<UIFadeInOut>().MoveEffect(0, -1100, 1500);	
	}
	/// <summary>
	/// Bottom and info panels start together, then the right-side buttons follow 0.2 s apart in the
	/// order Reward, Des, Item and CharButton2.
	/// </summary>
	IEnumerator FadeInUI(){
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffect(600, 0, 1500);
		BossCount.GetComponent<UIFadeInOut>().MoveEffect(-1100, 0, 1500);
		PushMsg.GetComponent<UIFadeInOut>().MoveEffect(-1100, 0, 1500);
		if(CharButton.activeSelf)
			CharButton.GetComponent<UIFadeInOut>().MoveEffect(-1100, 0, 1500);
		MonsterList.GetComponent<UIFadeInOut>().MoveEffect(1100, 0, 2500);
		
		yield return new WaitForSeconds(0.2f);		
		RewardButton.GetComponent<UIFadeInOut>().MoveEffect(500, 0, 2500);

		yield return new WaitForSeconds(0.2f);
		DesButton.GetComponent<UIFadeInOut>().MoveEffect(500, 0, 2500);

		yield return new WaitForSeconds(0.2f);
		ItemButton.GetComponent<UIFadeInOut>().MoveEffect(500,0 , 2500);
		
		yield return new WaitForSeconds(0.2f);
		if(CharButton2.activeSelf)
			CharButton2.GetComponent<UIFadeInOut>().MoveEffect(500, 0, 2500);
	}
	
	//--------------------------------------------------
	// LoadingTexture
	//--------------------------------------------------	
	void LoadBG(){
		// Both backgrounds are deactivated before their textures are requested; each BG receives
		// the same alpha-blended shader.
		RaidBossLayer.transform.Find("BG").gameObject.SetActive(false);
		RaidBossLayer.transform.Find("BG2").gameObject.SetActive(false);
		MeshRenderer renderer = RaidBossLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		Shader shader = Shader.Find("Unlit Texture Alpha Blended");
		renderer.GetComponent<Renderer>().material.shader = shader;
		StartCoroutine( LoadTexture(renderer, AS_RaidEventTableClass.instance.EventBG));
		
		renderer = RaidBossLayer.transform.Find("BG2").GetComponent<MeshRenderer>();
		renderer.GetComponent<Renderer>().material.shader = shader;
		StartCoroutine( LoadTexture(renderer, AS_RaidEventTableClass.instance.EventBG2));
	}
	
	IEnumerator LoadTexture(MeshRenderer MeshTexture, string filename){
		LoadingCount++;		

		string url = "file://" + Application.persistentDataPath + "/"+ AS_Define.GetLocalizationPath() + "/UI/" + filename + ".unity3d";
		
		// Waits for Caching.ready, which LoadFromCacheOrDownload needs; the cache version passed
		// is 1.
		while (!Caching.ready)
			yield return null;	
		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload (url, 1) : new WWW (url);
		
		yield return www;
		
		// Decremented as soon as the download ends, before the texture is applied, so HideEffect
		// does not wait for the fade below.
		LoadingCount--;
		
		if( !string.IsNullOrEmpty(www.error) ){
			MeshTexture.material.mainTexture = null;
			
		} else if (www.assetBundle != null) {//load成功
			if(www.assetBundle.mainAsset != null){
				MeshTexture.material.mainTexture = (Texture)www.assetBundle.mainAsset;
			} 
			www.assetBundle.Unload(false);
		}

		www.Dispose();		
		// The texture fades from alpha 0 to 1 over 0.3 s; BlackBG is hidden 2 s later, but only
		// when a UIEffectColor is attached.
		if(MeshTexture.material.mainTexture != null){//成功跳出
			MeshTexture.GetComponent<Renderer>().enabled = true;
			UIEffectColor eff = MeshTexture.GetComponent<UIEffectColor>();;
			if(eff != null){
				eff.ColorStart.a = 0f;
				eff.ColorEnd.a = 1f;
				eff.LifeTime = 0.3f;
				eff.ReStart();
				yield return new WaitForSeconds(2f);
				RaidBossLayer.transform.Find("BlackBG").gameObject.SetActive(false);
			}
		}
	}

	//--------------------------------------------------
	// 讀取Raid boss資訊
	//--------------------------------------------------
	public void LoadRaidBoss(){
		raidBossListOk = false;
		// A new sequence number is requested before every boss list fetch, including the first one
		// after Show.
		AS_Client.NewSeqNo();	
		ClientGetRaidBossList();
	}
	//--------------------------------------------------
	//取得所有Raid list
	//--------------------------------------------------
	void BuildBossList(){
		tk2dUIScrollableArea scrollArea = RaidBossLayer.transform.Find("MonsterList/ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		GameObject objModel = scrollArea.contentContainer.transform.Find("Dummy").gameObject;
		// One clone of Dummy per boss, placed 0.23 units lower each time; SetInfo receives the
		// boss index and this object.
		for(int index = 0 ; index < AS_RaidBossInfoTable.Instance.bossList.Count ; index++){
			GameObject obj = Instantiate(objModel) as GameObject;
			obj.SetActive(true);
			obj.transform.parent = objModel.transform.parent;
			obj.transform.localScale = objModel.transform.localScale;
			obj.transform.localPosition = objModel.transform.localPosition + new Vector3(0, -0.23f * (index), 0);
			obj.GetComponent<AS_RaidBossListButtonClass>().SetInfo(index, gameObject);
		}
		// Content length is 0.23 per boss plus 0.07, so 5 bosses give 1.22, and an empty list
		// gives 0.07 with no rows.
		scrollArea.ContentLength = Mathf.Abs(-0.23f * AS_RaidBossInfoTable.Instance.bossList.Count) + 0.07f;
	}
	//--------------------------------------------------
	// 取得raid list 資料
	//--------------------------------------------------
	void ClientGetRaidBossList(){
		StartCoroutine(SendGetRaidBossList());
	}	
	
	IEnumerator SendGetRaidBossList(){
		AS_ClientGetRaidBossList command = new AS_ClientGetRaidBossList();	
		
		command.Execute();	
		
		// The do-while yields at least one frame before checking for a reply. On timeout,
		// ReConnecting receives ClientGetRaidBossList, so a retry starts a fresh command.
		do{
			yield return null;
			
			if(command.IsTimeout()){
				AS_Log.Error("Timeout");
				AS_ConnectingMsgClass.ReConnecting(ClientGetRaidBossList);
				yield break;	
			}		
		}while(!command.CheckReply());

		// The connecting message is hidden first; a parse error shows it again before retrying.
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetRaidBossList);
			yield break;
		}
		
		
		if(command.result){			
			raidBossListOk = true;
			RaidBossLayer.transform.Find("BossCount/Count").GetComponent<tk2dTextMesh>().text = 
				AS_GlobalData.Instance.raidKillCount.ToString();
			// Count2 shows how many extra gacha tickets of this event's exTicketID the player
			// holds.
			AS_ItemData item = AS_GlobalData.Instance.GetExGachaTicketData(AS_RaidEventTableClass.instance.exTicketID);
			RaidBossLayer.transform.Find("BossCount/Count2").GetComponent<tk2dTextMesh>().text = 
				item.count.ToString();
			// Rows are built only after the sprite collection has been applied to Dummy.
			while(!collectionDataLoaded){
				yield return null;
			}
			BuildBossList();
		}else{
			AS_Log.Error("Fail");
			AS_MessageDialogClass.ShowServerError(command.promptMsg, command.backTitle);			
		}		
	}		

	//--------------------------------------------------
	IEnumerator LoadTicket(){
		// For an exTicketID of 7 the path ends in /Other/Ticket7.unity3d. This load always uses
		// new WWW, without the cache option, and IconBP is activated only when the bundle has a
		// main asset.
		string url = "file://" + UnityEngine.Application.persistentDataPath + "/Other/Ticket"+AS_RaidEventTableClass.instance.exTicketID+".unity3d";
		WWW wwwTicket = new WWW(url);
		
		yield return wwwTicket;
		
		if( !string.IsNullOrEmpty (wwwTicket.error) ){
			AS_Log.Log ("Error or time out : " + wwwTicket.error);
		} else if (wwwTicket.assetBundle != null) {//load成功
			if(wwwTicket.assetBundle.mainAsset != null){
				MeshRenderer renderer = RaidBossLayer.transform.Find("BossCount/IconBP").GetComponent<MeshRenderer>();
				renderer.gameObject.SetActive(true);
				renderer.GetComponent<Renderer>().enabled = true;
				renderer.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
				renderer.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			} 
			wwwTicket.assetBundle.Unload(false);
		}
		wwwTicket.Dispose();
		wwwTicket = null;		
	}
	//--------------------------------------------------
	
	//--------------------------------------------------
	// 體力
	//--------------------------------------------------
	IEnumerator CheckUpdateEnergy(){
		// Refreshes stamina every 0.5 s for as long as this object runs coroutines.
		while(true){
			UpdateEnergy();
			yield return new WaitForSeconds(0.5f);
		}
	}
	void UpdateEnergy(){
		float engergy = AS_GlobalData.Instance.playerData.energy;
		float maxEnergy = AS_GlobalData.Instance.playerData.maxEnergy;
		if(maxEnergy == 0)
			maxEnergy = 100;
		if(textStamina != null){
			// With energy 37.6 and a maximum of 100, the text reads "37 / 100", and the cover's x
			// scale is 1 - 0.376 = 0.624.
			textStamina.text = ((int)engergy) + " / " + maxEnergy;
		}
		if(textStaminaTime != null){
			if(engergy < maxEnergy){
				// The fractional part counts as progress toward the next point: with 0.6 done and
				// energyRecoverTime 300, ceil(300 * 0.4) = 120 s, shown as "02:00".
				float float_part = engergy - (int)engergy;
				int time = (int)(System.Math.Ceiling(AS_GlobalData.Instance.energyRecoverTime * (1 - float_part)));
				textStaminaTime.text = "" + string.Format("{0:D2}", (time / 60)) + ":" + string.Format("{0:D2}", (time % 60));//minute : second
				textStaminaTime.GetComponent<Renderer>().enabled = true;
			} else {
				textStaminaTime.GetComponent<Renderer>().enabled = false;
			}
		}
		Vector3 localScale = BarStamniaCover.transform.localScale;
		if(maxEnergy > 0){
			localScale.x = engergy < maxEnergy ? 1 - engergy/maxEnergy : 0.0f;
		} else {
			localScale.x = 1f;
		}
		BarStamniaCover.transform.localScale = localScale;
		BarStamniaOverCover.SetActive(engergy > maxEnergy);
		// Over the maximum, the cover scale is 0 and the over cover shows the excess ratio: energy
		// 130 of 100 gives 0.3.
		if(engergy > maxEnergy){
			localScale = BarStamniaOverCover.transform.localScale;
			localScale.x = (engergy - maxEnergy) / maxEnergy;
			BarStamniaOverCover.transform.localScale =localScale;
		}
	}
	//恢復體力
	void ClientRecoverEnergy(){
		StartCoroutine(coClientRecoverEnergy());
	}
	
	IEnumerator coClientRecoverEnergy(){
		// Waits one frame before building the command, after the button handler has already closed
		// the popup.
		yield return null;
		
		AS_ClientRecoverEnergy command = new AS_ClientRecoverEnergy();	
		
		command.Execute(UseTicket);	
		
		do{
			yield return null;
			
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientRecoverEnergy);
				yield break;	
			}		
		}while(!command.CheckReply());

		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientRecoverEnergy);
			yield break;
		}
				
		if(command.result){			
			// isDirty is raised on success, and the ticket count label is rewritten from
			// systemItem once the reply has arrived.
			AS_GlobalData.Instance.isDirty = true;
			RaidBossLayer.transform.Find("Button/ItemButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = 
				" x" + AS_GlobalData.Instance.systemItem.energyTicket.ToString();

			AS_MessageClass.ShowSys(831);
		}else{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail coClientRecoverEnergy");			
		}
	}
	//--------------------------------------------------
	//PushMsgButton
	//--------------------------------------------------	
	void ClientPushEnable(){
		// The connecting message is shown before the request, and again on every retry, because
		// ReConnecting calls back into this method.
		AS_ConnectingMsgClass.Show();
		StartCoroutine(coClientPushEnable());
	}
	
	IEnumerator coClientPushEnable(){
		AS_ClientSetPushEnabled command = new AS_ClientSetPushEnabled();	
		// Sends the opposite of the current flag; after a successful reply the Dot mirrors the
		// global pushNotificationEnabled value.
		command.Execute(!AS_GlobalData.Instance.pushNotificationEnabled);	
		
		do{
			yield return null;
			
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientPushEnable);
				yield break;	
			}		
		}while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientPushEnable);
			yield break;
		}
		
		
		if(command.result){			
			RaidBossLayer.transform.Find("PushMsg/OtherButton/ButtonGraphic/Dot").gameObject.SetActive(
				AS_GlobalData.Instance.pushNotificationEnabled);
		}else{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail coClientRecoverEnergy");			
		}
	}
}
