/*
 * Runs the battle scene's lifecycle: Awake caches scene objects and builds the terrain modifiers,
 * and Start resets global counters, picks the tutorial state and BGM, then starts the
 * WaitDataAndStart and LoadCollectionData coroutines. WaitDataAndStart asks the data tables to
 * load, polls until all report loaded, and then either calls StartBattle or enters the editing
 * state. StartBattle resets per-battle rewards and lists, checks the quest, and hands off to
 * StartBattlePart2 once the snapshot is loaded. ClearScene tears the scene down and frees assets.
 * The tutorial and help popups share one TutorialUI instance, whose pages are filled from asset
 * bundles by LoadHelp.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	/// <summary>
	/// Copies JSON objects into charSnapshot.actionRecordArray in order. Non-object entries are
	/// skipped and do not use up an index. Keys match case-insensitively, unknown keys are ignored,
	/// and a missing key leaves that field unchanged. For example, [5, {"count":3}, {"COUNT":1}]
	/// sets count 3 on record 0 and count 1 on record 1.
	/// </summary>
	void ParseActionRecordArray(JSONArray jsonArray, AS_CharSnapshot charSnapshot)
	{
		int i = 0;
		foreach (JSONValue v in jsonArray)
		{
			if(v.Type == JSONValueType.Object)
			{
				// Entries past actionRecordSize are dropped, so the array needs at least
				// actionRecordSize elements.
				if(i >= charSnapshot.actionRecordSize)
	                break;
				JSONObject obj = v.Obj;
				foreach(var kvp  in obj)
				{
					if (0 == string.Compare(kvp.Key, "cooldownActionCount", true)) {
						// The cast truncates toward zero, so 2.9 is stored as 2.
						charSnapshot.actionRecordArray [i].cooldownActionCount = (int)kvp.Value.Number;
					}else if (0 == string.Compare(kvp.Key, "cooldownTurnCount", true)) {
						charSnapshot.actionRecordArray [i].cooldownTurnCount = (int)kvp.Value.Number;
					}else if (0 == string.Compare(kvp.Key, "count", true)) {
						charSnapshot.actionRecordArray [i].count = (int)kvp.Value.Number;
					}
				}
				// Advances only after an object entry, so the index counts objects rather than
				// array positions.
				++i;
			}
		}
	}

	/// <summary>
	/// Unity calls this with pause true when the app is suspended and false when it resumes.
	/// </summary>
	void OnApplicationPause(bool pause) {
		AS_Log.Warning("OnApplicationPause");
		if(!isInit)
			return;
	}

	void OnApplicationQuit() {
		AS_Log.Warning("OnApplicationQuit");
		if(!isInit)
			return;
	}

	/// <summary>
	/// vSyncCount must be 0, because Unity ignores targetFrameRate while vsync is on.
	/// </summary>
	void Awake()
	{
        //----------------------------------------------
        // Keep frame rate at 60
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;

		// Runs first because it fills charBasePos, which InitBattleScene later uses through
		// CalculateBattleMoveRefDist.
		InitObjectReference();

		// Slots 0-2 share one defence-up instance, slots 3-5 share one heal-up instance, and slots
		// 6-8 share one attack-up instance, each built with 5f. Any state held in one instance is
		// seen by all three slots of its group.
		terrainModifier[0] = new AS_DefenceUpModifier(5f);
		terrainModifier[1] = terrainModifier[0];
		terrainModifier[2] = terrainModifier[0];

		terrainModifier[3] = new AS_HealUpModifier(5f);
		terrainModifier[4] = terrainModifier[3];
		terrainModifier[5] = terrainModifier[4];

		terrainModifier[6] = new AS_AttackUpModifier(5f);
		terrainModifier[7] = terrainModifier[6];
		terrainModifier[8] = terrainModifier[7];

		// ReviveDialog is optional, and its count text meshes are found by child path.
		if (ReviveDialog != null) {
			ReviveFadeInOut = ReviveDialog.GetComponent<UIFadeInOut>();
			textReviveItem = ReviveDialog.transform.Find("ItemButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>();
			textMagicStone = ReviveDialog.transform.Find("MagicStoneButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>();
		}
		originalIconMoneyScale = iconMoney.transform.localScale;
		originalTextMoneyScale = textMoney.transform.localScale;
		originalIconEggScale = iconEgg.transform.localScale;
		originalTextEggScale = textEgg.transform.localScale;

		// This reference is kept because GameObject.Find cannot find the object once it is
		// inactive. SetDebugNotice decides later whether to show it.
		debugNotice = GameObject.Find("DebugNotice2");
		debugNotice.SetActive(false);
	}

	void OnDestroy()
	{
    }

	/**
	 * Clear all scene objects everytime in gamestate machine run
	 */
	public void ClearScene()
	{
		// The black cover is raised before anything is destroyed, so the teardown happens under
		// it.
		blackCover.SetActive(true);

		// Clear background
		if(battleBG)
		{
			Destroy(battleBG);
			battleBG = null;
		}

		// Clear references
		leaderBattleChar = null;
		assistBattleChar = null;

		// Char gameobject clear
		for(int iSide = 0; iSide < 2; ++iSide)
		{
			// Both sides, 0 and 1, are walked across every slot.
			for(int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot)
			{
				if(charObject[iSide, iSlot] != null)
				{
					AS_BattleCharacterClass charClass = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
					if(charClass != null)
						charClass.Clear();
					Destroy(charObject[iSide, iSlot]);
					// Destroy only takes effect at the end of the frame, so the slot is nulled
					// right away to keep later code in this frame from reaching the object.
					charObject[iSide, iSlot] = null;
				}
			}
		}

		// Clear buttons
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if(charButton[i] != null)
			{
				Destroy(charButton[i]);
				charButton[i] = null;
			}
			if (charButtonBase [i] != null) {
				Destroy (charButtonBase[i]);
				charButtonBase [i] = null;
			}
			
		}
		for(int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; ++i)
		{
			if(itemButton[i] != null)
			{
				Destroy(itemButton[i]);
				itemButton[i] = null;
			}
		}
		basicButtonPrefab = null;
		// Prefabs loaded through Resources are only dereferenced, not destroyed. Dropping the
		// references lets UnloadUnusedAssets free them.
		for(int i = 0; i < 6; ++i)
		{
			if(battleButtonPrefab[i] != null)
			{
				battleButtonPrefab[i] = null;
			}
		}
		itemButtonPrefab = null;
		shadowPrefab = null;

		// Player, enemy and body pools are emptied here, but only the player and enemy prefab maps
		// are cleared.
		ClearEffectPool(effectPool);
		ClearParticlePool(particlePool);
		ClearEffectPool(enemyEffectPool);
		ClearParticlePool(enemyParticlePool);
		ClearEffectPool (bodyEffectPool);
		ClearParticlePool (bodyParticlePool);
		ClearHitNumPool();
		ClearHitTextPool();
		ClearDrop();

		ClearEffectPrefab(effectPrefabMap);
		ClearParticlePrefab(particlePrefabMap);

		ClearEffectPrefab(enemyEffectPrefabMap);
		ClearParticlePrefab(enemyParticlePrefabMap);

		ClearAudioClip();
		VoicePlayer.GetComponent<AS_VoicePlayer>().ClearAudioClip();
		SoundPlayer.GetComponent<AS_SoundPlayer>().ClearAudioClip();

		if(actionHint)
		{
			Destroy(actionHint);
			actionHint = null;
		}

		if (TutorialUI != null) {
			Destroy(TutorialUI);
			TutorialUI = null;
		}
		TutorialUIPrefab = null;

		detailCharInfo.ClearDynamicObjects();

		// Comes after every reference above is dropped, since assets still referenced would not be
		// unloaded.
		Resources.UnloadUnusedAssets();
		GC.Collect();

		// Reset so the isInit checks in the pause and quit handlers return early again. In this
		// file it is set back to true only in the editing branch of WaitDataAndStart.
		isInit = false;
	}

	/// <summary>
	/// Lighter subset of ClearScene. It frees only enemy hit effects, hit number and text pools,
	/// and drops. Characters, player effects and audio stay in place.
	/// </summary>
	public void MemoryWarningClear()
	{
		// Clear hit effects
		ClearEffectPool(enemyEffectPool);
		ClearParticlePool(enemyParticlePool);

		ClearEffectPrefab(enemyEffectPrefabMap);
		ClearParticlePrefab(enemyParticlePrefabMap);
		ClearHitNumPool();
		ClearHitTextPool();

		ClearDrop();
	}

	// Use this for initialization
	void Start()
	{
		// Clears per-run global counters and checksums before any battle setup reads them.
		AS_GlobalData.Instance.turnCount = 0;
		AS_GlobalData.Instance.timePass = 0;
		AS_GlobalData.Instance.continueCount = 0;
		AS_GlobalData.Instance.sectionTurnCount = 0;
		AS_GlobalData.Instance.playerChecksum1 = 0;
		AS_GlobalData.Instance.enemyChecksum1 = 0;
		lastBossDamage = 0;
		AS_GlobalData.Instance.bossDamage = 0;
		isDebugSection = false;
		isDebugCutin = false;
		isDebugNotStart = false;
		isDebugNotPreloadEffect = false;

		Resources.UnloadUnusedAssets();
		GC.Collect();

		if (isDebugNotStart)
		{
			AS_Log.Log("Battle debug not start");
			return;
		}

		AS_Log.Log("" + GameObject.Find("tk2dCamera").GetComponent<Camera>().pixelWidth + " x " + GameObject.Find("tk2dCamera").GetComponent<Camera>().pixelHeight);

		SetHPBarDirectly(0f, 0.0f);
		SetOverkillBarDirectly(0.0f);
		showOverkill = false;
		enemyNameText.text = string.Empty;
		iconElement.GetComponent<Renderer>().enabled = false;
		iconTreasure.SetActive(false);
		treasureEffect.SetActive(false);

		AS_GlobalData.Instance.tutorialState = 0;
		// The tutorial state comes from the quest ID, but only while that quest is uncleared: 1000
		// gives 1, 10112 gives 2, and 10113 gives 3. Any other quest, or a cleared one such as
		// replaying 10112, leaves the state at 0.
		switch (AS_QuestPrediction.Instance.ID)
		{
		case 1000: // 新手教學
			if (!AS_GlobalData.Instance.CheckQuestClear(AS_QuestPrediction.Instance.ID))
			{
				AS_GlobalData.Instance.tutorialState = 1;
			}
			break;
		case 10112: // 新手教學戰鬥(1)
			if (!AS_GlobalData.Instance.CheckQuestClear(AS_QuestPrediction.Instance.ID))
			{
				AS_GlobalData.Instance.tutorialState = 2;
			}
			break;
		case 10113: // 新手教學戰鬥(2)
			if (!AS_GlobalData.Instance.CheckQuestClear(AS_QuestPrediction.Instance.ID))
			{
				AS_GlobalData.Instance.tutorialState = 3;
			}
			break;
		}

		autoButton.SetActive(false);
		if (!IsEditing)
		{
			// The menu button is hidden only in tutorial state 1.
			buttonMenu.SetActive(!(AS_GlobalData.Instance.tutorialState == 1));
			loadingUI.SetActive(true);
		}
		else
		{
			loadingUI.SetActive(false);
		}

		// Sets battleState to BATTLE_INIT before the coroutines below begin.
		InitBattleScene();
		AudioListener.volume = AS_GlobalData.Instance.mainVolume;
		tk2dUIAudioManager.Instance.Volume(AS_GlobalData.Instance.sfxVolume);

        // An explicit BGM name wins. Otherwise the name is looked up by BGID, with "WindElement"
        // as the fallback, and either path gets the "BGM/" prefix.
        if (AS_QuestPrediction.Instance.BGM == string.Empty)
        {
			string bgm;
			if (!bgid2Bgm.TryGetValue (AS_QuestPrediction.Instance.BGID, out bgm))
				bgm = "WindElement";

            PlayBGM("BGM/" + bgm);
        }
        else
        {
            PlayBGM("BGM/" + AS_QuestPrediction.Instance.BGM);
        }

		SetDebugNotice();

		// The time display is shown only when the quest has a nonzero battle time limit.
		if(AS_QuestPrediction.Instance.battleTimeLimit == 0)
		{
			if(timeGroup != null)
				timeGroup.gameObject.SetActive(false);
		}
		else
		{
			if(timeGroup != null)
				timeGroup.gameObject.SetActive(true);
		}

		if (timeGroupLIVE != null)
			timeGroupLIVE.gameObject.SetActive(false);

		// Started by name, so StopCoroutine("WaitDataAndStart") can stop it.
		StartCoroutine("WaitDataAndStart");
		StartCoroutine(LoadCollectionData());
	}

	/// <summary>
	/// Loads three sprite collections one after another, yielding each frame until the current
	/// loader reports Loaded. When a collection's Data is null, the sprites that depend on it are
	/// left unchanged.
	/// </summary>
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/BattleMainTextSpriteCollection", false);
		while(!loader.Loaded){
			yield return null;
		}
		// The first collection is kept in CollectionData before Reset is called. LoadHelpUI waits
		// on this field.
		CollectionData = loader.Data;
		loader.Reset ();

		// LoadingUI
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite (loadingUI, "Loading", CollectionData);

			AS_EditorSetSprite.SetSprite(battleMainUI, "CharButtonPanel/ItemPanelButton/ButtonGraphic", CollectionData);
			AS_EditorSetSprite.SetSprite(ReviveDialog, "BuyButton/ButtonGraphic/Text", CollectionData);
			AS_EditorSetSprite.SetSprite(ReviveDialog, "ItemButton/ButtonGraphic/Text", CollectionData);
			AS_EditorSetSprite.SetSprite(ReviveDialog, "MagicStoneButton/ButtonGraphic/Text", CollectionData);
			detailCharInfo.LoadBattleMainTextSpriteCollection (CollectionData);
			quickCharInfo.LoadBattleMainTextSpriteCollection (CollectionData);

		}

		loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while(!loader.Loaded){
			yield return null;
		}
		if (loader.Data != null) {
			AS_EditorSetSprite.SetSprite(ReviveDialog, "CancelButton/ButtonGraphic/Text", loader.Data);
			AS_EditorSetSprite.SetSprite(ConfirmLayer, "Basic1Button/ButtonGraphic/Text", loader.Data);
			AS_EditorSetSprite.SetSprite(ConfirmLayer, "Basic2Button/ButtonGraphic/Text", loader.Data);
		}
		loader.Reset ();

		// CharStatus
		loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CharStatusTextSpriteCollection", true);
		while(!loader.Loaded){
			yield return null;
		}
		if (loader.Data != null) {
			detailCharInfo.LoadCharStatusTextSprite (loader.Data);
		}
		loader.Reset ();
	}

	private void SetDebugNotice()
	{
		if(debugNotice)
		{
			// The notice is shown if either debug flag is set, or the debug server path or the
			// custom notice is non-empty.
			bool enable = AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || AS_GlobalData.Instance.debugServerPath != string.Empty || AS_GlobalData.Instance.debugNotice != string.Empty;
			debugNotice.SetActive(enable);
			if(enable)
			{
				tk2dTextMesh debugNoticeText = debugNotice.GetComponent<tk2dTextMesh>();

				if(AS_GlobalData.Instance.debugNotice != string.Empty)
				{
					debugNoticeText.text = AS_GlobalData.Instance.debugNotice;
				}
				else
				{
					debugNoticeText.text = "DEBUG MODE";
				}
				// tk2d text meshes only rebuild after Commit.
				debugNoticeText.Commit();
			}
		}
	}

	// Calculate battle refference distance for character character move
    private void CalculateBattleMoveRefDist()
	{
		// Use front middle char distance
		AS_Define.BATTLE_MOVE_REF_DIST = Vector3.Distance(charBasePos[0, 0], charBasePos[1, 0]);
	}

	/**
	 * Prepare object reference
	 */
	private void InitObjectReference()
	{
		// One try block covers every lookup, so the first exception logs and skips all later
		// lookups. References assigned before the failure stay set.
		try
		{
			// Camera
			charCameraObj = GameObject.Find("CharCamera");
			if(charCameraObj != null)
				charCamera = charCameraObj.GetComponent<Camera>();

			bgCameraObj = GameObject.Find("3DBGCamera");
			bgCameraFrontObj = GameObject.Find("3DBGCameraFront");

			GameObject tk2dCameraObj = GameObject.Find("tk2dCamera");
			if(tk2dCameraObj != null)
				uiCamera = tk2dCameraObj.GetComponent<Camera>();

			uiAnchorMiddleCenter = tk2dCameraObj.transform.Find("Anchor (MiddleCenter)");
			uiAnchorTopCenter = tk2dCameraObj.transform.Find("Anchor (TopCenter)");

			TopBarRoot = uiAnchorMiddleCenter.Find ("TopBarRoot").gameObject;

			// UI
			charButtonPanel = GameObject.Find("CharButtonPanel");
			// Moves the panel to world y 0 while keeping its x and z.
			charButtonPanel.transform.position = new Vector3(charButtonPanel.transform.position.x, 0, charButtonPanel.transform.position.z);

			InfoLayer = battleMainUI.transform.Find("ItemInfo").gameObject;
			InfoLayer.transform.localPosition = new Vector3(0, 320.0f, InfoLayer.transform.localPosition.z);

			warningUI = uiAnchorMiddleCenter.Find ("Warning").gameObject;

			// CharButtonBase
			for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
			{
				charButtonBase[i] = GameObject.Find("CharButtonBase" + (i + 1));
			}

			for(int i = 0; i < 2; ++i)
			{
				for(int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; ++j)
				{
					// The marker name is side*10 + slot + 1 as two digits: side 0 slot 0 is
					// "BattleCharBase01", and side 1 slot 2 is "BattleCharBase13".
					string charBaseName = "BattleCharBase" + string.Format("{0:D2}", i * 10 + j + 1);
					GameObject charBaseObj = GameObject.Find(charBaseName);
					if(charBaseObj != null)
					{
						charBasePos[i, j] = charBaseObj.transform.position;
						// The editor keeps the markers, hidden and without colliders. In play only
						// the recorded position is needed, so the marker is destroyed.
						if(IsEditing)
						{
							charBaseObj.GetComponent<Renderer>().enabled = false;
							if(charBaseObj.GetComponent<Collider>())
								charBaseObj.GetComponent<Collider>().enabled = false;
						}
						else
						{
							Destroy(charBaseObj);
						}
					}
				}
				
			}

			if(ConfirmLayer != null)
			{
				ConfirmFadeInOut = ConfirmLayer.GetComponent<UIFadeInOut>();
			}

			// Found here while still active, because Start deactivates it and Find would then miss
			// it.
			autoButton = GameObject.Find("Auto");

			GameObject overkillEffect = GameObject.Find("OverkillEffect");
			if(overkillEffect != null)
			{
				overkillEffectPS = overkillEffect.GetComponent<ParticleSystem>();
			}

			effectGroup = GameObject.Find("EffectGroup");
			effectHitGroup = GameObject.Find("EffectHitGroup");
			enemyEffectGroup = GameObject.Find("EnemyEffectGroup");
			speechBubble = battleMainUI.transform.Find("SpeechBubble").gameObject;
			speechText = speechBubble.transform.Find("Text").GetComponent<TextMesh>();
			speechBubble.SetActive(false);

			bundleLoader = gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
		}
		catch(Exception e)
		{
			AS_Log.Error("AS_BattleMainClass::InitObjectReference() : " + e.ToString());
		}
	}
		
	/// <summary>
	/// Builds the shared popup on first use and wires its OK button to HideTutorial via
	/// SendMessage. The step must be 0-4, matching the page-count table.
	/// </summary>
	public void ShowTutorial(int step)
	{
		if (TutorialUI == null) {
			TutorialUIPrefab = (GameObject)Resources.Load("BattleTutorial/BattleTutorialUI", typeof(GameObject));
			TutorialUI = (GameObject)Instantiate(TutorialUIPrefab);
			TutorialUI.transform.parent = uiAnchorMiddleCenter;
			TutorialUI.transform.localPosition = new Vector3(0, 0, -100);

			Transform tutorialPageBar = TutorialUI.transform.Find ("TutorialPageBar");
			TutorialPageClass = tutorialPageBar.gameObject.GetComponent<ScrollAreaPage> ();
			TutorialPageClass.ScrollCallBack = new Action(TutorialPageScroll);
			TutorialOkButton = tutorialPageBar.Find ("OKButton").gameObject;
			TutorialOkButton.GetComponent<tk2dUIItem> ().sendMessageTarget = gameObject;
			TutorialOkButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "HideTutorial";

			StartCoroutine(LoadHelpUI());
		}
			
		// Page counts per step. Pages are named (step+1)*10 + i + 1 in two digits, so step 1 loads
		// "21", "22" and "23".
		int[] page = {4,3,1,1,1};
		enableBattleUI = false;
		TutorialUI.GetComponent<AS_BattlePopup>().Reset();
		TutorialPageClass.ClearObject ();
		for(int i=0;i<page[step];i++)
		{
			GameObject helpPage = new GameObject ();
			helpPage.SetActive (true);
			// Each page starts as an empty object and is registered with the pager before LoadHelp
			// fills it asynchronously.
			StartCoroutine(LoadHelp(helpPage, string.Format("{0:D2}", (step+1) * 10 + i + 1)));
			TutorialPageClass.SetObject (i, i + 1, helpPage);
		}
		TutorialPageClass.ValiLoop ();
		TutorialPageScroll ();
		TutorialUI.GetComponent<AS_BattlePopup>().Show();

		// Make SP max for show skill
		if(step == 1)
			DebugSetSPFull();
	}

	/// <summary>
	/// Waits for CollectionData from LoadCollectionData. The OK label reuses the collection of
	/// ConfirmLayer's Basic2Button text, which LoadCollectionData sets from the common collection.
	/// </summary>
	private IEnumerator LoadHelpUI()
	{
		while(CollectionData == null){
			yield return null;
		}

		AS_EditorSetSprite.SetSprite (TutorialUI, "Header/Dec", CollectionData, "battletutor_title");

		tk2dSpriteCollectionData collection = ConfirmLayer.transform.Find("Basic2Button/ButtonGraphic/Text").GetComponent<tk2dSprite> ().Collection;
		AS_EditorSetSprite.SetSprite (TutorialUI, "TutorialPageBar/OKButton/ButtonGraphic/Text", collection, "YES");
	}

	private IEnumerator LoadHelp(GameObject go, string name)
	{		
		// For example, name "21" loads
		// persistentDataPath/<localization>/UI/BattleTutorial21.unity3d.
		string url = "file://" + Application.persistentDataPath + "/" + AS_Define.GetLocalizationPath() + "/UI/BattleTutorial" + name + ".unity3d";
		WWW www = new WWW (url);
		yield return www;
		
		// On error the page object stays empty.
		if (!string.IsNullOrEmpty (www.error)) {
			AS_Log.Error ("Error or time out : " + www.error);
		} 
		else if(www.assetBundle != null)
		{
			if(www.assetBundle.mainAsset != null)
			{
				GameObject tutorialPage = (GameObject)Instantiate(www.assetBundle.mainAsset);
				tutorialPage.transform.parent = go.transform;
				tutorialPage.transform.localPosition = new Vector3(0, 0, 0);
				tutorialPage.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				tutorialPage.SetActive(true);
			}
			// Unload(false) frees the bundle but keeps the instantiated page.
			www.assetBundle.Unload (false);
		}
	}


	/// <summary>
	/// Like ShowTutorial, but the popup sits at depth -300 and OK calls MenuCloseHelp. If
	/// TutorialUI already exists, its earlier OK handler is kept.
	/// </summary>
	public void ShowHelp()
	{
		int showDepth = -300;
		if (TutorialUI == null) {
			TutorialUIPrefab = (GameObject)Resources.Load("BattleTutorial/BattleTutorialUI", typeof(GameObject));
			TutorialUI = (GameObject)Instantiate(TutorialUIPrefab);
			TutorialUI.transform.parent = uiAnchorMiddleCenter;
			TutorialUI.transform.localPosition = new Vector3(0, 0, showDepth);

			Transform tutorialPageBar = TutorialUI.transform.Find ("TutorialPageBar");
			TutorialPageClass = tutorialPageBar.gameObject.GetComponent<ScrollAreaPage> ();
			TutorialPageClass.ScrollCallBack = new Action(TutorialPageScroll);
			TutorialOkButton = tutorialPageBar.Find ("OKButton").gameObject;
			TutorialOkButton.GetComponent<tk2dUIItem> ().sendMessageTarget = gameObject;
			TutorialOkButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "MenuCloseHelp";
		}

		int[] page;
		// Ten pages when CheckQuestNew(10113) is false, nine when only CheckQuestNew(10112) is
		// false, and eight otherwise. Page names are the plain numbers, such as "11".
		if(!AS_GlobalData.Instance.CheckQuestNew(10113)) // 第一次打完教學關
		{
			page = new int[] {11,12,13,14,21,22,23,31,41,51};
		}
		else if(!AS_GlobalData.Instance.CheckQuestNew(10112)) // 第一次打完教學關二之後
		{
			page = new int[] {11,12,13,14,21,22,23,31,41};
		}
		else
		{
			page = new int[]{11,12,13,14,21,22,23,31};
		}

			
		enableBattleUI = false;
		TutorialUI.GetComponent<AS_BattlePopup>().Reset();
		TutorialPageClass.ClearObject ();
		for(int i=0;i<page.Length;i++)
		{
			GameObject helpPage = new GameObject ();
			helpPage.SetActive (true);
			StartCoroutine(LoadHelp(helpPage, page[i].ToString()));
			TutorialPageClass.SetObject (i, i + 1, helpPage);
			helpPage.SetActive (true);
		}
		TutorialPageClass.ValiLoop ();
		TutorialPageScroll ();
		TutorialUI.GetComponent<AS_BattlePopup>().Show();
	}

	/// <summary>
	/// Re-enables battle UI and drops the popup reference, so the next ShowHelp or ShowTutorial
	/// rebuilds it.
	/// </summary>
	public void HideHelp()
	{
		enableBattleUI = true;
		if (TutorialUI != null) {
			TutorialUI.GetComponent<AS_BattlePopup>().Hide();
			TutorialPageClass.ClearObject ();
			Resources.UnloadUnusedAssets();
			GC.Collect();
			TutorialUI = null;
		}
	}

	public void MenuCloseHelp()
	{
		// Closing is routed through the battle menu's back action instead of hiding the popup
		// directly.
		AS_BattleMenuClass.instance.BackButton();
	}

	public void HideTutorial()
	{
		enableBattleUI = true;
		if (TutorialUI != null) {
			TutorialUI.GetComponent<AS_BattlePopup>().Hide();
			TutorialPageClass.ClearObject ();
			Resources.UnloadUnusedAssets();
			GC.Collect();
			TutorialUI = null;
		}
	}

	/// <summary>
	/// Runs after every scroll and once after setup. Page IDs are 1-based from SetObject(i, i + 1,
	/// ...), so with 4 pages OK appears only on page 4.
	/// </summary>
	public void TutorialPageScroll()
	{
		if (TutorialPageClass.GetCurPageID () == TutorialPageClass.GetObjectSize ()) {
			TutorialOkButton.SetActive (true);
		} else {
			TutorialOkButton.SetActive (false);
		}
	}

	/**
	 * Init battle.
	 */
	private void InitBattleScene()
	{
		// Global point
		CalculateBattleMoveRefDist();

		// Target selected
		targetSelected = -1;
		targetMark.SetActive(false);
		lastValidEnemySlot = -1;

		basicButtonPrefab = (GameObject)Resources.Load("BattleButton/BattleBasicButton", typeof(GameObject));
		// Index 0 stays empty, and frames are stored at indexes 1-5 by element.
		battleButtonPrefab[1] = (GameObject)Resources.Load("BattleButton/FrameFire", typeof(GameObject));
        battleButtonPrefab[2] = (GameObject)Resources.Load("BattleButton/FrameWater", typeof(GameObject));
        battleButtonPrefab[3] = (GameObject)Resources.Load("BattleButton/FrameWind", typeof(GameObject));
        battleButtonPrefab[4] = (GameObject)Resources.Load("BattleButton/FrameLight", typeof(GameObject));
        battleButtonPrefab[5] = (GameObject)Resources.Load("BattleButton/FrameDark", typeof(GameObject));
		shadowPrefab = (GameObject)Resources.Load("Prefabs/ShadowPrefab", typeof(GameObject));
		itemButtonPrefab = (GameObject)Resources.Load("BattleButton/BattleItemButton", typeof(GameObject));
        actionHint.SetActive(false);

		StartCoroutine(LoadItemSprite());

		// Battle State
	    battleState = AS_BattleState.BATTLE_INIT;
		stateTime = 0.0f;
    }

	/**
	 * Wait for quest and table ready.
	 */
	private IEnumerator WaitDataAndStart()
	{
		// Only these tables are asked to load here. The others in the wait loop must be loaded
		// elsewhere, or the loop keeps yielding.
		if(!AS_AbilityTable.Instance.loaded)
			AS_AbilityTable.Instance.LoadData();

		if(!IsEditing)
		{
			if(!AS_ActionTable.Instance.loaded)
				AS_ActionTable.Instance.LoadData();
			if(!AS_BattleBodyEffectTable.Instance.loaded)
				AS_BattleBodyEffectTable.Instance.LoadData();
		}
		else
		{
			// The editor skips the action and body-effect tables and marks them loaded, so the
			// wait below does not block on them.
			AS_ActionTable.Instance.loaded = true;
			AS_BattleBodyEffectTable.Instance.loaded = true;
		}

		if(!AS_EnemyTable.Instance.loaded)
			AS_EnemyTable.Instance.LoadData();

		// Check if need execute editor mode
		if(!IsEditing)
		{
			// Hide bg
			if(battleBG != null)
			{
				battleBG.SetActive(false);
			}
			
			enemyNameText.text = string.Empty;
			iconElement.GetComponent<Renderer>().enabled = false;
			iconTreasure.SetActive(false);
			treasureEffect.SetActive(false);

			textMoney.text = "0";
			textMoney.Commit();

			textSoul.text = "0";
			textSoul.Commit();

			textEgg.text = "0";
			textEgg.Commit();

			textExp.text = "0";
			textExp.Commit();
		}

		AS_Log.Log(">> WaitDataAndStart");
		while(true)
		{
			// Polls once per frame until every listed table reports loaded. The outer loop then
			// exits on its first pass.
			while(!AS_CharacterTable.Instance.loaded || !AS_HitDropTable.Instance.loaded ||
				!AS_LevelTable.Instance.loaded || !AS_PlayerRankTable.Instance.loaded || 
				!AS_StringTable.Instance.loaded || !AS_SkillTable.Instance.loaded || !AS_SyncRateTable.instance.loaded ||
				!AS_AbilityTable.Instance.loaded || !AS_ActionTable.Instance.loaded || 
				!AS_BattleBodyEffectTable.Instance.loaded ||
				!AS_EnemyTable.Instance.loaded ||
				!AS_SkillTable.Instance.loaded
				)
				yield return null;
			
			break;
		}
		
		// Quest prediction is loaded only after all tables are ready, then polled the same way.
		if(!AS_QuestPrediction.Instance.loaded)
			AS_QuestPrediction.Instance.LoadData();
		
		while(true)
		{
			if(AS_QuestPrediction.Instance.loaded)
				break;
			
			yield return null;
		}

		// The editor path sets isInit directly. In play, StartBattle takes over.
		if(!IsEditing)
		{
			// Start battle
			StartBattle();
		}
		else
		{
			battleState = AS_BattleState.BATTLE_EDITING;
			isInit = true;
		}
	}

	/**
	 * Start battle.
	 */
	public override void StartBattle()
	{
		// Resets state, timers, rewards, drop lists and per-battle global counters before any
		// battle data is built.
		AS_Log.Log(">> StartBattle");

		// Start battle
		battleState = AS_BattleState.BATTLE_INIT;
		stateTime = 0.0f;
        isTimeStop = false;
		curBattleSectionIndex = 0;
		cutInEndTime = 0.0f;
		isCutIn = false;
		chainSuperFactor = 1.0f;
		battleReward[AS_RewardType.MONEY] = 0;
		battleReward[AS_RewardType.SOUL] = 0;
		battleReward[AS_RewardType.EXP] = 0;

		 eggGet = 0;
		 coinGet = 0;
		 exTicketGet = 0;

		typeEggGet.Clear();
		eggDropList.Clear();
		itemDropList.Clear();
		
		AS_GlobalData.Instance.newItemList.Clear();
		overkillSuccessList.Clear();
		deadDropSuccessList.Clear();
		
        AS_GlobalData.Instance.PointEventGet = 0;
		AS_GlobalData.Instance.PointEventOverKill = 0;
		lastBossDamage = 0;
		AS_GlobalData.Instance.bossDamage = 0;

		AS_GlobalData.Instance.checkNumber2.Clear();
		AS_GlobalData.Instance.checkNumber3.Clear();
		AS_GlobalData.Instance.checkNumber4.Clear();

		AS_GlobalData.Instance.dc1 = 0;
		AS_GlobalData.Instance.dc2 = 0;
		AS_GlobalData.Instance.dc3 = 0;

		// Prepare char group
		charGroup.transform.position = new Vector3(-18.0f, 0.0f, 0.0f);

		ValidateParty();

		playerTerrainStateLauncherList.Clear();
		enemyTerrainStateLauncherList.Clear();
		for(int i=0;i<AS_BattleDefine.MAX_BATTLE_SLOT;i++)
		{
			playerTerrainStateInstanceArray[i] = null;
			playerTerrainStateObject[i] = null;
			enemyTerrainStateInstanceArray[i] = null;
			enemyTerrainStateObject[i] = null;
		}

		// Check if quest prediction is valid
		if(!AS_QuestPrediction.Instance.IsValid())
		{
			ErrorBackHome();
			return;
		}

		if (AS_QuestPrediction.Instance.BGID > 0)
			StartCoroutine(LoadBG(AS_QuestPrediction.Instance.BGID));
			
		// Sets the scroll speed, then stops the scroll, so the background starts out still.
		SetScrollSpeed(SCROLL_SPEED);
		StopScrollBG();

		LoadSnapshot();

		// Started by name, after LoadSnapshot has run.
		StartCoroutine("StartBattlePart2");
	}
}
