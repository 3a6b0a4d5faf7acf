/*
 * Runs an airship quest map screen, from loading through the route's battles and rewards to the
 * server report. Show hides the other bars and starts LoadingSchedul, which gathers the asset
 * names needed by enemies, explore entries and airship skills and waits for them to download.
 * LoadData then builds station markers and their linking lines. Sally moves the icon from station
 * to station, with Update doing the movement frame by frame, and runs battles and reward drops
 * along the way. Step holds the current station id and is shared by LoadData, Sally and
 * SelectPoint. When the route ends or a battle is lost, the quest result and the chosen branch ids
 * are sent to the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AS_AirshipMapClass : MonoBehaviour {
	public GameObject LoadingLayer;
	public GameObject TopBarLayer;
	public GameObject BottomBarLayer;
	public TextMesh QuestNameText;
	public tk2dTextMesh AirshipHPText;
	public GameObject AirshipHPCover;
	public GameObject FullScreenFadeInOutLayer;
	
	public GameObject RewardLayer;
	public GameObject RewardMoneyLayer;
	public tk2dTextMesh RewardMoney;
	public GameObject RewardExpLayer;
	public tk2dTextMesh RewardExp;
	public MS_SlotIconClass RewardExpIcon;
	public GameObject RewardCharLayer;
	public tk2dTextMesh RewardChar;
	public GameObject RewardItemLayer;
	public tk2dTextMesh RewardItem;
	
	public GameObject AirshipIcon;
	public GameObject AirshipBody;
	public GameObject StartButton;
	
	public GameObject EffectWarning;
	
	public GameObject DropObject;


	/// <summary>
	/// Maps each quest point id to its instantiated marker. LoadData fills it, and Sally and
	/// SelectPoint read it to find stations by id.
	/// </summary>
	private Dictionary<int,GameObject> StationList=new Dictionary<int, GameObject>();
	
	
	// Drop Data
	private List<GameObject> DropList = new List<GameObject>();
	// ---------
	
	// Select Road Point
	private List<int> SelectPointList = new List<int>();
	
	// Dummy Station
	public GameObject DummyPoint;
	/// <summary>
	/// Container that Update slides against the icon's position so the airship stays near the
	/// anchor's centre.
	/// </summary>
	public GameObject Map;
	// ---------
	
	
	// Internal Data
	private int Step;
	// ---------
	
	// battle client Data
	private int QuestID;
	/// <summary>
	/// Set in Show; when the lookup fails, an error dialog is shown and loading never starts.
	/// </summary>
	private AS_AirShipQuestDefine QuestDefine;
	// ---------------
	
	// sally data
	private bool isGoTarget;
	/// <summary>
	/// Update sets this when a leg's interpolation finishes; Sally polls it to know the airship has
	/// arrived.
	/// </summary>
	private bool isReach;
	private Vector3 StartPos;
	private Vector3 TargetPos;
	/// <summary>
	/// Interpolation progress from 0 to 1, advanced 1.2 per second, so every leg takes about 0.83 s
	/// whatever its length.
	/// </summary>
	private float TimeCount;
	
	// ---------
	
	// battle result
	private bool isWin;
	
	/// <summary>
	/// Running reward totals, raised only when a drop's arrival callback fires. CountMoney and
	/// CountExp are passed to the result screen.
	/// </summary>
	private int CountMoney;
	private int CountExp;
	private int CountChar;
	private int CountItem;
	
	
	//--------
	
	// prefeb UILayer
	public static AS_AirshipMapClass instance;
	
	void Awake(){
		instance = this;
		CalculatePos();
	
		
	}

	// Use this for initialization
	void Start () {
		// Keeps the device awake for the whole run; OnDestroy restores the system setting.
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
		EffectWarning.SetActive(false);
		
		RewardExpIcon.SetTicketIcon(AS_AirShipDefine.Instance().expItemID,0);
		
		StartCoroutine(LoadCollectionData());
		
		Resources.UnloadUnusedAssets();
	}
	
	private tk2dSpriteCollectionData CollectionData;
	/// <summary>
	/// Polls the loader once per frame until it reports loaded. If no data comes back, the start
	/// button keeps its default graphic.
	/// </summary>
	IEnumerator LoadCollectionData(){
		AS_AssetsBundleCollectionDataClass CollectionLoader = AS_AssetsBundleCollectionDataClass.Load(gameObject,AS_Define.GetLocalizationPath() + "/UI/DownloadTextSpriteCollection");
		while(!CollectionLoader.Loaded){
			yield return null;
		}
		CollectionData = CollectionLoader.Data;
		CollectionLoader.Reset();
		
		if(CollectionData != null){
			// do set
			AS_EditorSetSprite.SetSprite(gameObject,"StartButton/ButtonGraphic/Text",CollectionData,"bu_start");
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Vector3.Lerp clamps its factor, so overshooting 1 is harmless. The final frame snaps to
		// the target and raises isReach.
		if(isGoTarget){
			// move airship to target
			TimeCount += Time.deltaTime * 1.2f;
			AirshipIcon.transform.localPosition = Vector3.Lerp(StartPos,TargetPos,TimeCount);
			if(TimeCount>=1){
				AirshipIcon.transform.localPosition = TargetPos;
				
				isGoTarget = false;
				isReach = true;
			}
		}
		
		
		// move map to follow the airship
		Vector3 MapPos = Map.transform.localPosition;
		// The map offset is the negation of the icon position, which puts the icon at the anchor's
		// origin.
		MapPos.x = -AirshipIcon.transform.localPosition.x;
		MapPos.y = - AirshipIcon.transform.localPosition.y;
		// Offsets beyond 20 units on either axis close at rate 1.5 and smaller ones at 7.5. At
		// deltaTime 0.02 that is 3% against 15% of the remaining gap per frame, so long jumps ease
		// in while small gaps settle quickly.
		if(Mathf.Abs(MapPos.x)>20 || Mathf.Abs(MapPos.y)>20){
			Map.transform.localPosition = Vector3.Lerp(Map.transform.localPosition,MapPos,Time.deltaTime * 1.5f);
		}else{
			Map.transform.localPosition = Vector3.Lerp(Map.transform.localPosition,MapPos,Time.deltaTime * 7.5f);
		}

	}
	void OnDestroy(){
		instance = null;
		// back to normal
		Screen.sleepTimeout = (int)SleepTimeout.SystemSetting;
	}
	
	// create this UI layer
	public static void CreateUI(){
		// Parents the clone to the main UI's middle-centre anchor and keeps the prefab's local
		// offset. It stays inactive until Show activates it.
		GameObject obj = Resources.Load("UIPrefabs/AirshipMapLayer", typeof(GameObject)) as GameObject;
		GameObject uiObject = (GameObject)UnityEngine.Object.Instantiate( obj );
		uiObject.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		uiObject.transform.localPosition = obj.transform.localPosition;
		uiObject.SetActive (false);
	}
	
	
	// destory this UI layer
	public static void DestroyUI(){
		if( instance != null ){
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	
	/// <summary>
	/// Moves the bars apart by half of the UI height beyond 1640 and changes only y. For example, a
	/// height of 1840 puts the top bar at y 100 and the bottom bar at y -100.
	/// </summary>
	private void CalculatePos() {
		if (TopBarLayer != null) {
			int height = ScreenCmd.HightUI();
			Vector3 ButtomBarPos = TopBarLayer.transform.localPosition;
			ButtomBarPos.y = (height - 1640f) * 0.5f ;
			TopBarLayer.transform.localPosition = ButtomBarPos;		
		}
			


		if (BottomBarLayer != null) {
			int height = ScreenCmd.HightUI();
			Vector3 ButtomBarPos = BottomBarLayer.transform.localPosition;
			ButtomBarPos.y = (height - 1640f) * -0.5f ;
			BottomBarLayer.transform.localPosition = ButtomBarPos;
		}
	}
	
	#region Show UI and data
	/// <summary>
	/// step is the station id to start from. LoadData shows the start button for 0 and starts
	/// sailing on its own for a positive id.
	/// </summary>
	public void Show(int step){
		gameObject.SetActive(true);
		
		if(AS_TopBarClass.instance != null ){
			AS_TopBarClass.instance.gameObject.SetActive(false);
		}
		
		if(AS_MainButtonBarClass.instance != null){
			AS_MainButtonBarClass.instance.Hide();
		}
		
		// avalible step
		Step = step;// key of list
		
		QuestID = AS_GlobalData.Instance.SelectQuest; 
		
		QuestDefine = AS_AirshipQuestTable.Instance().Find(QuestID);
		
		// Clears the stored airship HP in the global data before each run.
		AS_GlobalData.Instance.airshipData.AirshipHP = 0;
		
		if(QuestDefine == null){
			// The dialog's callback leaves through ReturnToAirship, so no map is ever built for an
			// unknown quest.
			AS_MessageDialogClass.Show("Quest data error, exit ",null,ReturnToAirship,false);
			return;
		}
		
		if(MS_BGMClass.instance != null){
			MS_BGMClass.instance.SaveOldBG();
			MS_BGMClass.instance.Play();
		}else{
			if(GetComponent<AudioSource>() != null){
				GetComponent<AudioSource>().Stop();
			}
		}
		
		// The loading layer stays up until LoadingSchedul has finished every download.
		LoadingLayer.SetActive(true);
		
		StartCoroutine(LoadingSchedul());
	}
	
	/// <summary>
	/// Restores the top bar and the main button bar hidden by Show.
	/// </summary>
	public void Hide(){
		if(AS_TopBarClass.instance != null ){
			AS_TopBarClass.instance.Show();
		}
		
		if(AS_MainButtonBarClass.instance != null){
			AS_MainButtonBarClass.instance.ShowfromHide();
		}
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	private void ReturnToAirship(){
		AS_MainButtonBarClass.instance.AirshipButtonClick();
	}
	
	#endregion
	
	#region LoadingSchedul
	IEnumerator LoadingSchedul(){
		// prepare enemy data for in battle
		List<int> enemy = new List<int>();
		List<string> patchList = new List<string>();
		// Fixed points add only their enemies. Every explore pool entry also adds its background
		// and music, because which entry a point uses is only read later, from RandomID.
		foreach(var pair in QuestDefine.pointList){
			if(pair.Value.enemy > 0){
				enemy.Add(pair.Value.enemy);
			}
		}
		
		// random explore points
		for(int i=0; i<QuestDefine.explorePool.Count; i++){
			AS_AirShipQuestPointExploreDefine def = QuestDefine.explorePool[i];
			if(def.enemy > 0){
				enemy.Add(def.enemy);
			}
			
			if(!string.IsNullOrEmpty(def.BG)){
				if(!patchList.Exists(x=>x == def.BG)){
					patchList.Add(def.BG);
				}
			}
			
			if(!string.IsNullOrEmpty(def.BGM)){
				string bgm = def.BGM;
				// A music name that lacks "BGM/" gets that prefix, so "Battle1" becomes
				// "BGM/Battle1" and matches the other music paths.
				if(def.BGM.IndexOf("BGM/") == -1){
					bgm = "BGM/" + def.BGM;
				}
				if(!patchList.Exists(x=>x == bgm)){
					patchList.Add(bgm);
				}
			}
		}
		
		// download resource
		for(int i=0; i<enemy.Count; i++){
			// Ids with no enemy definition are skipped. For the rest, the icon, body and
			// sub-bodies are added, and each skill's effects and sounds are added if not already
			// listed.
			AS_AirShipEnemyDefine data = AS_AirShipEnemyTable.Instance().Find(enemy[i]);
			if(data != null){
				if(!string.IsNullOrEmpty(data.iconName))
					patchList.Add(data.iconName);
				// body animation
				patchList.Add(data.bodyName);
				
				if(data.subBodyList != null && data.subBodyList.Count > 0){
					for(int j=0; j<data.subBodyList.Count; j++){
						patchList.Add(data.subBodyList[j].bodyName);
					}
				}
				
				foreach(var pair in data.localSkillList){
					string effect = pair.Value.attackEffect;
					
					if(!string.IsNullOrEmpty(effect)){
						if(!patchList.Exists(x=>x == effect)){
							patchList.Add(effect);
						}
					}
					
					effect = pair.Value.hitEffect;
					
					if(!string.IsNullOrEmpty(effect)){
						if(!patchList.Exists(x=>x == effect)){
							patchList.Add(effect);
						}
					}
					
					effect = pair.Value.attackSound;
					if(!string.IsNullOrEmpty(pair.Value.attackSound)){
						if(!patchList.Exists(x=>x == effect)){
							patchList.Add(effect);
						}
					}
					effect = pair.Value.hitSound;
					if(!string.IsNullOrEmpty(pair.Value.hitSound)){
						if(!patchList.Exists(x=>x == effect)){
							patchList.Add(effect);
						}
					}
				
				}
				
			}
		}
		
		
		// Airship skill 
		// only default skill download now
		int level = 0; // need get from user data
		int element = 0;// from AirshipDefine
		
		// Uses the action definition for element 0. Its scheduled skills are collected here, and
		// the skills with a slot above 0 are collected in the next loop.
		AS_AirShipActionDefine actionDef = AS_AirShipDefine.Instance().FindAction(element);
		for (int i = 0; i < actionDef.actionSchedule.Count; i++) {
			AS_AirShipSkillDefine define = AS_AirShipSkillTable.Instance().Find(actionDef.actionSchedule[i]);
			if (define != null) {
				string file = define.attackEffect;

				if(!string.IsNullOrEmpty(file)){
					patchList.Add(file);
				}

				file = define.hitEffect;

				if(!string.IsNullOrEmpty(file)){
					patchList.Add(file);
				}

				file = define.attackSound;
				if(!string.IsNullOrEmpty(define.attackSound)){
					if(!patchList.Exists(x=>x == file)){
						patchList.Add(file);
					}
				}
				file = define.hitSound;
				if(!string.IsNullOrEmpty(define.hitSound)){
					if(!patchList.Exists(x=>x == file)){
						patchList.Add (file);
					}
				}
			}
			
		}
		
		for (int i = 0; i < actionDef.skillList.Count; i++) {
			AS_AirShipSkillDefine define = AS_AirShipSkillTable.Instance().Find(actionDef.skillList[i]);
			
			if (define != null && define.slot > 0) {
				string file = define.attackEffect;
				
				if(!string.IsNullOrEmpty(file)){
					patchList.Add(file);
				}
				
				file = define.hitEffect;
				
				if(!string.IsNullOrEmpty(file)){
					patchList.Add(file);
				}
				
				file = define.attackSound;
				if(!string.IsNullOrEmpty(file)){
					if(!patchList.Exists(x=>x == file)){
						patchList.Add(file);
					}
				}
				file = define.hitSound;
				if(!string.IsNullOrEmpty(file)){
					if(!patchList.Exists(x=>x == file)){
						patchList.Add (file);
					}
				}
			}
		}
		
		
	
		// Reuses a download component already on this object if there is one.
		MS_DownLoadPatchClass _c = gameObject.GetComponent<MS_DownLoadPatchClass>();
		if(_c == null){
			_c = gameObject.AddComponent<MS_DownLoadPatchClass>();
		}
		_c.DownLoad(patchList);
		
		// Waits first for the download list to be built, then for the count to reach the total. A
		// total of 0 passes the second wait at once.
		while(!_c.isBuildList){
			yield return null;
		}
		while(_c.downLoadCount < _c.downLoadTotal){
			yield return null;
		}

		LoadingLayer.SetActive(false);
		
		// play bgm
		if(MS_BGMClass.instance != null){
			// Quests without their own music fall back to "BGM/Memory".
			if(string.IsNullOrEmpty(QuestDefine.BGM)){
				MS_BGMClass.instance.Play("BGM/Memory");
			}else{
				MS_BGMClass.instance.Play(QuestDefine.BGM);
			}
		}
		
		LoadData();
		
	}
	#endregion
	
	#region LoadData
	public void LoadData(){
		// load title
		QuestNameText.text = ST.s(4200000 + QuestDefine.nameID);
		
		// init Airship HP
		
		AirshipHPText.text = "HP 100.0%";
		// A cover scale of 0 shows full HP; during battles the cover width is set to 1 minus the
		// HP fraction.
		AirshipHPCover.transform.localScale = new Vector3(0.0f,1.0f,1.0f);
		
		
		// create Station
		foreach(var pair in QuestDefine.pointList){
			AS_AirShipQuestPointDefine def = pair.Value;
			// Each station is a clone of DummyPoint with its parent and scale, placed at def.pos
			// and keeping the dummy's z.
			GameObject obj = (GameObject)GameObject.Instantiate(DummyPoint);
			
			// Dictionary.Add throws on a repeated key, so point ids must be unique.
			StationList.Add(def.id,obj);
			obj.SetActive(true);
			obj.transform.parent = DummyPoint.transform.parent;
			obj.transform.localScale = DummyPoint.transform.localScale;
			obj.transform.localPosition = new Vector3(def.pos.x,def.pos.y,DummyPoint.transform.localPosition.z);
			obj.GetComponent<AS_AirshipMapPointClass>().SetInfo(def,gameObject);
			
			if(def.nextPoint!=null){
				for(int i=0; i<def.nextPoint.Count; i++){
					AS_AirShipQuestPointDefine TgtDef = null;
					// Links to ids missing from the point list draw no line.
					if(QuestDefine.pointList.TryGetValue(def.nextPoint[i], out TgtDef)){ 
						// find target station
						var startPos = obj.transform.localPosition;
						var targetPos = TgtDef.pos;
						targetPos.z = startPos.z;
						
						// for tiling use
						GameObject oLine = obj.GetComponent<AS_AirshipMapPointClass>().PointLine;
						// Cloned from this station's PointLine into the same parent. It is centred
						// at half the offset, 40 wide and 50 shorter than the distance. For a
						// target 300 right and 400 up of the station, the length is 450 and the
						// position is (150, 200).
						GameObject line = (GameObject)GameObject.Instantiate(oLine);
						line.transform.parent = oLine.transform.parent;
						line.SetActive(true);
						
						Vector3 Mid = targetPos - startPos;
						line.transform.localScale = new Vector3(40f,Mid.magnitude - 50,1f);
						line.transform.localPosition = new Vector3(Mid.x/2,Mid.y/2,0f);
						
						// start pos relative to end pos,angle
						line.transform.eulerAngles = new Vector3(0.0f,0.0f,(90f + (Mathf.Atan2(Mid.y,Mid.x)/3.141f * 180.0f)));
						
					}
				}
			}
		}
		
		// Sally Base,Airship start position
		Vector3 AirshipPos = AirshipIcon.transform.localPosition;
		GameObject stationObj = null;
		// If Step matches no station, the icon keeps its prefab position.
		if(StationList.TryGetValue(Step,out stationObj)){
			AirshipPos.x = stationObj.transform.localPosition.x;
			AirshipPos.y = stationObj.transform.localPosition.y;
		}
		
		AirshipIcon.transform.localPosition = AirshipPos;
		
		// The button is shown only at step 0. A positive step starts sailing at once, and a
		// negative one does neither.
		StartButton.SetActive(Step == 0);
		
		if(Step > 0){
			StartCoroutine(Sally());
		}
	}
	#endregion
	
	#region Start button Click
	public void StartButtonClick(){
		StartButton.SetActive(false);
		StartCoroutine(Sally());
	}
	#endregion
	
	#region Sail Station Schedual 
	/// <summary>
	/// Each pass reads the current station's links. A single link is followed directly. With
	/// several links, each target is enabled for selection and the loop waits until SelectPoint
	/// sets Step, and the choice is recorded for the server. After arriving, the station's battle
	/// and rewards run. The loop ends after a pass from a station with no links, and the run is
	/// then reported as a win.
	/// </summary>
	IEnumerator Sally(){
		yield return new WaitForSeconds(1.5f);
		List<int> nextPoint = new List<int>();
		do{
			// update next point from def
			nextPoint = new List<int>();
			GameObject CurStationObj = null;
			GameObject NextStationObj = null;
			if(StationList.TryGetValue(Step,out CurStationObj)){
				// AddRange copies the ids, so the list belongs to this pass.
				nextPoint.AddRange(CurStationObj.GetComponent<AS_AirshipMapPointClass>().GetPointDefine().nextPoint);
			}
			if(nextPoint ==null || nextPoint.Count==0){
				// With no onward links, NextStationObj stays null, so no battle runs and the loop
				// exits after the pause.
				Step = -1;
			}else{
					if(nextPoint.Count == 0){ // no next point , not going
						Step = -1; // clear stat
						NextStationObj = null;
					}else if(nextPoint.Count == 1){ // one next point,going
						Step = nextPoint[0]; // go point
						StationList.TryGetValue(Step,out NextStationObj);
					}else if(nextPoint.Count >1){ // more than 1 point, waiting user choice
						// -1 marks waiting for a choice; SelectPoint replaces it with the picked
						// station id.
						Step = -1;
						for(int i=0; i< nextPoint.Count; i++){
							if(StationList.TryGetValue(nextPoint[i],out NextStationObj)){
								NextStationObj.GetComponent<AS_AirshipMapPointClass>().SelectEnable(true);
							}
						}
						
						while(Step == -1){
							yield return null;
						}
						
						SelectPointList.Add(Step);// record the point you go
						
						StationList.TryGetValue(Step,out NextStationObj);
					}

				// Hands the movement to Update; TimeCount restarts so the new leg begins at
				// StartPos.
				isGoTarget = true;
				isReach = false;
				TimeCount = 0;
				StartPos = AirshipIcon.transform.localPosition;
				
				TargetPos = NextStationObj.transform.localPosition;
				TargetPos.z = StartPos.z;
				// flip airship follow the direction
				AirshipBody.transform.localEulerAngles = new Vector3(0,StartPos.x < TargetPos.x ? 0f : 180f,0);
				
				while(!isReach){
					yield return null;
				}
				
				
			}
			
			
			// battle
			if(NextStationObj != null){
				AS_AirShipQuestPointDefine def = NextStationObj.GetComponent<AS_AirshipMapPointClass>().GetPointDefine();
				// Battle
				int enemy = def.enemy;
				string bgm = def.BGM;
				int exp = def.exp;
				// gift
				AS_Gift gift = null;
				float[] rate = def.rate;

				// random explore point
				if(AS_GlobalData.Instance.airshipData.RandomID.ContainsKey(Step)){
					UnityEngine.Debug.Log("Random " + AS_GlobalData.Instance.airshipData.RandomID[Step]);
					UnityEngine.Debug.Log("explorePool " + QuestDefine.explorePool.Count);
					AS_AirShipQuestPointExploreDefine explore = QuestDefine.explorePool[AS_GlobalData.Instance.airshipData.RandomID[Step]];
					if(explore.enemy > 0){
						enemy = explore.enemy;
						rate = explore.rate;
					}
					if(!string.IsNullOrEmpty(explore.BGM)){
						bgm = explore.BGM;
					}
					if(explore.gift != null){
						gift = explore.gift;
					}
				}

				if(enemy>0){
					int count = 0;
					// Three blinks of 0.8 s each, so 2.4 s of warning.
					while(count < 3){
						// show attack hint
						EffectWarning.SetActive(true);
						yield return new WaitForSeconds(0.4f);
						
						EffectWarning.SetActive(false);
						
						yield return new WaitForSeconds(0.4f);
						
						count++;
					}
					
					
					// show battle hint
					
					FullScreenFadeInOutLayer.SetActive(true);
					FullScreenFadeInOutLayer.GetComponent<UIFadeInOut>().MoveEffect(1500,0,false);
					// Waits for the full-screen transition to finish before the battle UI is
					// created.
					while(!FullScreenFadeInOutLayer.GetComponent<UIFadeInOut>().IsMoveEnd()){
						yield return null;
					}
					
					yield return new WaitForSeconds(0.5f);
					
					// init battle
					AS_AirshipBattleClass.CreateUI();
					AS_AirshipBattleClass.instance.Show(enemy,rate);
					// bgm
					if(MS_BGMClass.instance != null){
						// Plays the default track, then the battle track, falling back to
						// "BGM/FireElement".
						MS_BGMClass.instance.Play(); // play default
						if(string.IsNullOrEmpty(bgm)){
							MS_BGMClass.instance.Play("BGM/FireElement");
						}else{
							MS_BGMClass.instance.Play(bgm);
						}
					}
					
					// after finish
					while(!AS_AirshipBattleClass.instance.isFinish){
						float perc = AS_AirshipBattleClass.instance.GetAirshipHpPercent();
						AirshipHPText.text = string.Format("HP {0:0.#}%",perc * 100);
						AirshipHPCover.transform.localScale = new Vector3(1.0f - perc,1.0f,1.0f);
						yield return null;
					}
					
					// Battle done
					// get result
					isWin = AS_AirshipBattleClass.instance.isWin;
					// dispose that
					AS_AirshipBattleClass.DestroyUI();
					

					
					FullScreenFadeInOutLayer.SetActive(false);
					
					// wait bgm stop
					yield return new WaitForSeconds(1.5f);
					// check is fail or not
					if(!isWin)
					{
						// A loss reports right away with isWin false and ends the route, so this
						// station's rewards and all later stations are skipped.
						AS_ConnectingMsgClass.Show();
						AS_Client.NewSeqNo();
						ClientCompleteAirshipQuest();
						yield break;
					}
				}
				
				
				// explore =================
				
				if(exp > 0){
					// Under 10, one drop per point. Otherwise Random.Range(5,10) gives 5 to 9
					// drops of equal share plus one remainder drop; 23 exp with 5 drops gives five
					// drops of 4 and then 3.
					if(exp < 10){
						for(int i=0; i<exp; i++){
							AddExp(1);
							yield return new WaitForSeconds(UnityEngine.Random.Range(0.075f,0.1f));
						}
					}else{
						int ct = UnityEngine.Random.Range(5,10);
						for(int i=0; i<ct; i++){
							AddExp(exp/ct);
							yield return new WaitForSeconds(UnityEngine.Random.Range(0.075f,0.1f));
						}
						int rest = exp - (exp / ct) * ct; // mod
						if(rest > 0){
							AddExp(rest);	
						}
					}
				}

				// The server's quest reward for this station is used only for non-explore
				// stations.
				if(gift == null && !AS_GlobalData.Instance.airshipData.RandomID.ContainsKey(Step)){
					AS_GlobalData.Instance.airshipData.QuestReward.TryGetValue(def.id, out gift);
				}

				if(gift != null){
					if(gift.money>0){
						// Money is split the same way as exp.
						int ct = UnityEngine.Random.Range(5,10);
						for(int i=0; i<ct; i++){
							AddMoney(gift.money/ct);
							yield return new WaitForSeconds(UnityEngine.Random.Range(0.075f,0.1f));
						}
						int rest = gift.money - (gift.money / ct) * ct; // mod
						if(rest > 0){
							AddMoney(rest);	
						}
					}
					if(gift.charID > 0){
						// One drop carries the whole character count; ValiChar counts drops, not
						// characters.
						AddChar(gift.charCount);
					}
					
					// Each remaining reward category gives one item drop. A gift with money, a
					// magic stone and an item counts 3, minus 1 for money, so 2 drops.
					int count = GetCount(gift) - ((gift.money > 0) ? 1 : 0) - ((gift.charID>0) ? 1 : 0);
					if(count> 0){
						for(int i=0; i<count; i++){
							AddItem(1);
						}
					}
				}
			}
			// next queset 
			yield return new WaitForSeconds(0.5f);
		}while(nextPoint != null && nextPoint.Count >0);
		
		// finish all quest
		isWin = true;
		// Reaching a station with no onward links counts as completing the quest.
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientCompleteAirshipQuest();
	}
	#endregion
	
	#region back to airship main
	public void BackToAirship(){
		AS_MainButtonBarClass.instance.AirshipButtonClick();
	}
	#endregion
	
	#region station callback
	/// <summary>
	/// Called by station markers. Setting Step ends Sally's wait, and selection is turned off on
	/// every station.
	/// </summary>
	public void SelectPoint(int id){
		Step = id;
		foreach(var pair in StationList){
			pair.Value.GetComponent<AS_AirshipMapPointClass>().SelectEnable(false);
		}
	}
	#endregion
	
	#region send client complete airship quest
	/// <summary>
	/// Wrapper used as the retry callback, so each retry starts a fresh send coroutine.
	/// </summary>
	private void ClientCompleteAirshipQuest(){
		StartCoroutine(SendClientCompleteAirshipQuest());
	}
	
	/// <summary>
	/// Sends the quest id, the result and the recorded branch choices, then polls every frame. A
	/// timeout or an unreadable reply goes to the reconnect dialog for a retry. On success, the
	/// result screen gets the server's old and new exp plus the local totals, and this waits until
	/// that screen and any first-reward dialog are gone before returning home. A failure with an
	/// empty prompt shows no dialog.
	/// </summary>
	IEnumerator SendClientCompleteAirshipQuest(){
		AS_ClientCompleteAirshipQuest command = new AS_ClientCompleteAirshipQuest();

		command.Execute(QuestDefine.id,isWin,SelectPointList);
		
		while(true){
			yield return null;
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientCompleteAirshipQuest);
				yield break;
			}
			else if(command.CheckReply()) break;
		}
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCompleteAirshipQuest);
			yield break;
		}else{
			if(command.result){
				// verify result  
				
				yield return new WaitForSeconds(0.5f);
				AS_AirshipBattleResultClass.CreateUI();
				AS_AirshipBattleResultClass.instance.Show(QuestDefine , isWin ,command.oldExp,command.newExp,CountMoney,CountExp,command.reward);
				while(AS_AirshipBattleResultClass.instance != null){
					yield return null;
				}

				if(command.firstReward != null){
					AS_PresentDialogClass.ShowFdPoint(command.firstReward);
					do{
						yield return null;
					}while(AS_PresentDialogClass.instance != null);
				}
				
				
				yield return new WaitForSeconds(2.0f);
				
				// done , back to airship main
				ToAirshipMain();
			}else{
				AS_Log.Error("ClientCompleteAirshipQuest Fail " +command.promptMsg);
				if(!string.IsNullOrEmpty(command.promptMsg)){
					AS_MessageDialogClass.Show(command.promptMsg,null,ToAirshipMain,false);
				}
			}
		}
	}
	
	/// <summary>
	/// Switches back to the home music, then opens the airship main screen.
	/// </summary>
	void ToAirshipMain(){
		if(MS_BGMClass.instance != null){
			MS_BGMClass.instance.PlayDefaultHome();
		}
		AS_MainButtonBarClass.instance.AirshipButtonClick();
	}
	
	#endregion
	
	#region explore drop callback
	/// <summary>
	/// The drop flies from the airship to the money bar. The total grows only in the arrival
	/// callback, so the counter keeps pace with the animation.
	/// </summary>
	void AddMoney(int m){
		GameObject dropObject = GetDropObject();
		AS_AirshipMapDropClass dropClass = dropObject.GetComponent<AS_AirshipMapDropClass>();
		dropClass.StartDrop(1,m,AirshipIcon.transform.position, RewardMoneyLayer.transform.position, () =>{
			ValiMoney(m);
		});
	}
	void ValiMoney(int m){
		CountMoney += m;
		RewardMoney.text = CountMoney.ToString("#,#0");
		StartCoroutine(coShowRewardBarEffect(RewardMoneyLayer));
	}
	
	void AddExp(int exp){
		GameObject dropObject = GetDropObject();
		AS_AirshipMapDropClass dropClass = dropObject.GetComponent<AS_AirshipMapDropClass>();
		dropClass.StartDrop(16,AS_AirShipDefine.Instance().expItemID,AirshipIcon.transform.position,RewardExpLayer.transform.position,() =>{
			ValiExp(exp);	
		} );
	}
	void ValiExp(int exp){
		CountExp+= exp;
		RewardExp.text = CountExp.ToString("#,#0");	
		StartCoroutine(coShowRewardBarEffect(RewardExpLayer));
	}
	
	void AddChar(int ch){
		GameObject dropObject = GetDropObject();
		AS_AirshipMapDropClass dropClass = dropObject.GetComponent<AS_AirshipMapDropClass>();
		dropClass.StartDrop(12,AS_AirShipDefine.Instance().expItemID,AirshipIcon.transform.position,RewardCharLayer.transform.position,() =>{
			ValiChar();	
		} );
	}
	void ValiChar(){
		CountChar++;
		RewardChar.text = CountChar.ToString();
		StartCoroutine(coShowRewardBarEffect(RewardCharLayer));
	}
	
	// item,magic stone
	void AddItem(int i){
		GameObject dropObject = GetDropObject();
		AS_AirshipMapDropClass dropClass = dropObject.GetComponent<AS_AirshipMapDropClass>();
		dropClass.StartDrop(8,i,AirshipIcon.transform.position,RewardItemLayer.transform.position,() =>{
			ValiItem();	
		} );
	}
	void ValiItem(){
		CountItem++;
		RewardItem.text = CountItem.ToString();
		StartCoroutine(coShowRewardBarEffect(RewardItemLayer));
	}
	
	#region some operation
	
	/// <summary>
	/// Pools drop objects by reusing the first inactive one or cloning the template into its
	/// parent. The returned object is active, so it is reused only once something deactivates it
	/// again.
	/// </summary>
	GameObject GetDropObject(){
		GameObject result = DropList.Find(x=> !x.activeSelf);
		if(result == null){
			result = (GameObject)GameObject.Instantiate(DropObject);
			result.transform.parent = DropObject.transform.parent;
			result.transform.localScale = DropObject.transform.localScale;
			DropList.Add(result);
		}
		result.SetActive(true);
		return result;
	}
	
	
	/// <summary>
	/// Pulses the reward bar's scale each time its counter changes.
	/// </summary>
	IEnumerator coShowRewardBarEffect(GameObject go){
		UIFadeInOut fade = go.GetComponent<UIFadeInOut>();
		fade.ScaleEffect(0.9f,1.3f,5.0f,false);
		while(!fade.IsScaleEnd()){
			yield return null;
		}
	}
	
	/// <summary>
	/// Counts the reward categories present in a gift, not their amounts. Eleven fields are
	/// checked, and any value above 0 adds 1.
	/// </summary>
	private int GetCount(AS_Gift data){
		int result = 0;
		if(data.money > 0){
			result++;
		}
		
		if(data.friendPoint > 0){
			result++;
		}
		
		if(data.magicStone > 0){
			result++;
		}
		
		if(data.charID > 0){
			result++;
		}
		
		if(data.itemID > 0){
			result++;
		}
		
		if(data.gachaTicket > 0){
			result++;
		}
		
		if(data.staminaTicket > 0){
			result++;
		}
		
		if(data.continueTicket > 0){
			result++;
		}
		
		if(data.energyTicket > 0){
			result++;
		}
		
		if(data.questTicket > 0){
			result++;
		}
		
		if(data.exTicketID > 0){
			result++;
		}
		
		return result;
	}
	
	#endregion
	
	#endregion
}
