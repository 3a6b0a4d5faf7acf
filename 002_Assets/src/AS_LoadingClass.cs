/*
 * Runs the loading scene that sits between other scenes. It reads AS_GlobalData.Instance.nextScene
 * and, for the start, main, battle or composition targets, performs the server requests, table
 * loads and patch checks that target needs, then loads the next Unity scene. Start launches
 * WaitDataAndStart, which calls the public ClientXxx methods; each starts a SendClientXxx
 * coroutine that runs one command, polls it once per frame, and on success sets a private bool
 * flag that WaitDataAndStart spins on. On timeout or parse error most requests pass their own
 * public method to AS_ConnectingMsgClass.ReConnecting as the retry action and CancelButtonClick as
 * the cancel action. Because the waits check only those flags, a request that ends without setting
 * its flag holds the flow until the user picks a dialog button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Scene component for the loading screen. LoadingUIPrefab is assigned in the inspector and
/// receives the localized loading sprite, while loadingUI is the scene object of that name found in
/// Awake and is the one hidden and shown during the flow.
/// </summary>
public class AS_LoadingClass : MonoBehaviour {
	
	/// <summary>
	/// Completion flags, one per server request. Each is set to true by its Send coroutine and
	/// polled by WaitDataAndStart. They start false on every new instance, so each loading scene
	/// repeats the requests unless a step checks a flag or global state first and skips itself.
	/// </summary>
	private bool checkServerSuccess = false;
	private bool enterGameSuccess = false;
	private bool friendDataSuccess = false;
	private bool charDataSuccess = false;
	private bool playerAlltitleSuccess = false;
	private bool getNoticeSuccess = false;
	private bool getLoginGiftTableSuccess = false;
	private bool getWelcomeBackGiftTableSuccess = false;
	private bool getTSOffsetSuccess = false;
	private bool AchievementSuccess = false;
	private bool AchievementDailySuccess = false;
	private bool AchievementResetDailySuccess = false;
	private bool patchFileVersionSuccess = false;
	private bool patchFileSuccess = false;
	private bool CharHeartSuccess = false;
	private bool WeaponSuccess = false;
	private bool CharLockSuccess = false;
	/// <summary>
	/// Upload flags, set together with the matching uploaded counters in AS_GlobalData when an
	/// upload succeeds; WaitDataAndStart polls the lock and party ones.
	/// </summary>
	private bool sendCharGain = false;
	private bool sendCharLock = false;
	private bool sendParty = false;
	/// <summary>
	/// Set on success by their Send coroutines; failure only logs and leaves them false.
	/// </summary>
	private bool liveQuestIDSuccess = false;
	private bool validCharListSuccess = false;

	/// <summary>
	/// Set by LoadPatchData when a patch data file load finishes, whether or not it succeeded.
	/// </summary>
	private bool patchLoaded = false;
	private bool patchFileValid = false;

	/// <summary>
	/// Set on any completed reply, success or failure, so only a timeout or parse error keeps
	/// WaitDataAndStart at its first step.
	/// </summary>
	private bool getTimelyInfoSuccess = false;

	/// <summary>
	/// Starts true so the full patch list is fetched unless a version comparison clears it;
	/// SendClientGetPatchVersion resets it to true and sets it to false only when CompareVersion
	/// returns true.
	/// </summary>
	private bool newPatchList = true;
	// for Download update
	private string downloadAndroidURL = string.Empty;
	/// <summary>
	/// Filled only from a versionFail reply in SendClientEnterGame; while they stay empty the store
	/// button handlers fall back to the localized links from ST.sys.
	/// </summary>
	private string downloadIOSURL = string.Empty;
	
	private GameObject loadingUI;
	public GameObject dataBattle;
	public GameObject LoadingUIPrefab;
	
	/// <summary>
	/// Sprite collection read from the asset bundle in LoadCollectionData; if it stays null the
	/// Loading sprite is left unchanged.
	/// </summary>
	private tk2dSpriteCollectionData CollectionData;

	// Use this for initialization
	void Awake () {
		// Awake runs before Start, so loadingUI is set before WaitDataAndStart hides or shows it.
		// GameObject.Find returns null when no active object has this name, and the later
		// SetActive calls would then throw.
		loadingUI = GameObject.Find("LoadingUIPrefab");

	}
	void Start () {
		AS_Log.Log("AS_LoadingClass:Start() : Resources.UnloadUnusedAssets()");
		// Unloading unused assets and forcing a collection here frees memory left by the previous
		// scene before the next set of tables and bundles is loaded.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		// For a battle, the battle-only tables are started here, skipping any already loaded; the
		// battle branch of WaitDataAndStart later waits on each table's loaded flag before
		// building the download list.
		if(AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE) {
			if(!AS_AbilityTable.Instance.loaded) {
				AS_AbilityTable.Instance.LoadData();
			}

			if(!AS_ActionTable.Instance.loaded) {
				AS_ActionTable.Instance.LoadData();
			}

			if(!AS_BattleBodyEffectTable.Instance.loaded) {
				AS_BattleBodyEffectTable.Instance.LoadData();
			}

			if(!AS_EnemyTable.Instance.loaded) {
				AS_EnemyTable.Instance.LoadData();
			}

			if(!AS_QuestPrediction.Instance.loaded) {
				AS_QuestPrediction.Instance.LoadData();
			}
		}

		// Both coroutines run side by side, so swapping in the loading sprite never delays the
		// scene flow.
		StartCoroutine("WaitDataAndStart");
		StartCoroutine(LoadCollectionData());
	}

	/// <summary>
	/// Polls the bundle loader once per frame until it reports Loaded, keeps its Data, resets the
	/// loader, and applies the "Loading" sprite to LoadingUIPrefab when data came back.
	/// </summary>
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/LoadingTextSpriteCollection", false);
		while (!loader.Loaded) {
			yield return null;
		}

		CollectionData = loader.Data;
		loader.Reset();

		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(LoadingUIPrefab, "Loading", CollectionData);
		}

	}


	void OnDestroy() {

		// cause low performance when change scene, but it's worthy.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

	}
		
	/// <summary>
	/// Completion callback for the notice download started in WaitDataAndStart. On success the
	/// table reloads from the new file; on failure whatever local data was read stays in place.
	/// </summary>
	private void LoadNoticeTableCallback(string fileName, bool isSuccess) {
		AS_Log.Log ("### Notice updated:" + fileName);
		if(isSuccess) {
			AS_NoticeTable.Instance.LoadData();
		}
	}


	//add for banner define
	private void LoadBannerTableCallback(string fileName, bool isSuccess) {
		AS_Log.Log ("### Banner updated:" + fileName);
		if(isSuccess) {
			AS_BannerTable.instance.LoadData();
		}
	}


	//add for banner define
	private void LoadGachaBannerTableCallback(string fileName, bool isSuccess) {
		AS_Log.Log ("### Gacha Banner updated:" + fileName);
		if(isSuccess) {
			AS_GachaBannerDefine.instance.LoadData();
		}
	}

	//add for banner define
	private void LoadShopBannerTableCallback(string fileName, bool isSuccess) {
		AS_Log.Log ("### Shop Banner updated:" + fileName);
		if(isSuccess) {
			AS_ShopBannerDefine.instance.LoadData();
		}
	}



	/// <summary>
	/// Marks patchLoaded on every completion, ignoring both the file name and the success flag.
	/// </summary>
	private void LoadPatchData(string fileName, bool isSuccess) {
		patchLoaded = true;
	}

	/// <summary>
	/// Drives the whole scene: it first waits for timely info, then branches on nextScene. Each
	/// server step starts a request and spins on its flag with no timeout, so order matters: later
	/// steps read state that earlier replies filled.
	/// </summary>
	IEnumerator WaitDataAndStart() {
		bool checkAllPatch = false;

		// Runs for every target. If this request times out or fails to parse, ReConnecting owns
		// the retry, and the loop below keeps waiting until a retry succeeds or the user cancels
		// to the title scene.
		UpdateTimelyInfo();
		
		while(true) {
			if(getTimelyInfoSuccess) break;
			yield return null;
		}


		// Start target: hide the loading UI, show the connecting message, check the server unless
		// DEBUG_CB_ACCOUNT is set, then go to the tutorial patch download scene when the tutorial
		// patch is missing, or to the new game scene otherwise.
		if(AS_GlobalData.Instance.nextScene == AS_NextScene.START){
			loadingUI.SetActive(false);
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.AnchorTop();
			if (!AS_Define.DEBUG_CB_ACCOUNT) {
				ClientCheckServer();
				while(true) {
					if(checkServerSuccess) break;
					yield return null;
				}
			}

			if (!MS_PatchCheckClass.PatchTutorialExist())
				Application.LoadLevel("AS_DownPatchTutorialScene");
			else
				Application.LoadLevel("AS_NewGameScene");


		} else if(AS_GlobalData.Instance.nextScene == AS_NextScene.MAIN_SCENE){
			// Main scene target. It runs enter game, reads local tables, syncs the patch list,
			// gift and banner tables, then friends, characters, titles, achievements, hearts,
			// weapons, char locks and party, before waiting on core tables and choosing the home
			// or patch scene.
			float elapsedTime = 0.0f;

				loadingUI.SetActive(false);

				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.AnchorTop();
				// Enter game must finish first: its reply sets charDataSuccess from the server's
				// character timestamp, which decides below whether ClientGetAllChar runs.
				StartClientEnterGame();
				while(true) {
					if(enterGameSuccess) break;
					yield return null;
				}

				AS_PushMsgManager.Instance.Initialize();

				elapsedTime = 0.0f;

				// Waits for the local notice table to finish reading. The wait ends when the file
				// does not exist, when it is loaded, or after DEFAULT_READ_TIMEOUT seconds of
				// frame time, so the md5 check below runs on whatever the table holds at that
				// point.
				while(true) {
					if(AS_NoticeTable.Instance.notExist || AS_NoticeTable.Instance.loaded) {
						AS_Log.Log ("### Read Local notice complete");
						break;
					}

					elapsedTime += Time.deltaTime;
					if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT) {
						break;
					}

					yield return null;
				}

				// A differing md5 starts a background download that is not waited on;
				// LoadNoticeTableCallback reloads the table when it completes.
				if(AS_NoticeTable.Instance.md5 != AS_GlobalData.Instance.md5Notice) {
					AS_DataFileLoader loader = new AS_DataFileLoader();
					StartCoroutine(loader.Load(
					"AS_NoticeTable.json", 
					this.LoadNoticeTableCallback));
				} else {
					AS_Log.Log ("### Notice not updated");
				}

				elapsedTime = 0.0f;

				// Same bounded wait for the local login gift table, whose month and md5 are
				// compared further down.
				while(true) {
					if(AS_LoginGiftTable.Instance.notExist || AS_LoginGiftTable.Instance.loaded) {
						AS_Log.Log ("### >>> Read Local AS_LoginGiftTable complete");
						break;
					}

					elapsedTime += Time.deltaTime;
					if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT) {
						break;
					}

					yield return null;
				}

				AS_Log.Log("### >>> Get Patch Version from server");
				// SendClientGetPatchVersion sets patchFileVersionSuccess at its end on every path,
				// including a timeout, so this wait always ends once that coroutine finishes; on
				// failure newPatchList stays true and the full list is fetched.
				ClientGetPatchVersion();
				while(!patchFileVersionSuccess) {
					yield return null;
				}

				// The full patch list is downloaded when the versions differ or no source file
				// exists. Clearing loadedSource afterwards makes the LoadSource call below reread
				// the freshly downloaded file.
				if(newPatchList || !AS_PatchListClass.Instance.SourceExist()) {
					ClientGetPatch();
					while(!patchFileSuccess) {
						yield return null;
					}
					AS_PatchListClass.Instance.loadedSource = false;
				}

				if(!AS_PatchListClass.Instance.loadedSource) {
					AS_PatchListClass.Instance.LoadSource();
				}

				// The local version is saved right after LoadSource is started and before its
				// result is known; the loop below then blocks until the source has been read.
				AS_PatchListClass.Instance.SaveLocalVersion();

				while(!AS_PatchListClass.Instance.loadedSource) {
					yield return null;
				}

				// An invalid patch source shows the error dialog, whose button returns to the
				// title scene, and ends this coroutine without loading any scene.
				if(!AS_PatchListClass.Instance.sourceValid) {
					AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
					yield break;
				}

				// The login gift table is refetched when either its month or its md5 differs from
				// the server's. For example, a local table for month 5 while curMonth is 6 is
				// refetched even if the md5 values match.
				if(AS_LoginGiftTable.Instance.loginGift.month != AS_GlobalData.Instance.curMonth
					|| AS_LoginGiftTable.Instance.md5 != AS_GlobalData.Instance.md5LoginGift) {
					AS_Log.Log ("### >>> Get AS_LoginGiftTable from server");
					ClientGetLoginGiftTable();
					while(true) {
						if(getLoginGiftTableSuccess) {
							break;
						}
						yield return null;
					}
				}

				// Get welcome back table only when game started - check welcome back gift first
				if((!string.IsNullOrEmpty(AS_GlobalData.Instance.md5WelcomeBackGift)) &&
					(AS_WelcomeBackGiftTable.Instance.md5 != AS_GlobalData.Instance.md5WelcomeBackGift))
				{
					// Reached only when the server gave a non-empty md5 that differs from the
					// local table's; an empty md5 skips this request entirely.
					AS_Log.Log ("### >>> Get AS_WelcomeBackGiftTable from server");
					ClientGetWelcomeBackGiftTable();
					while(true) {
						if(getWelcomeBackGiftTableSuccess) {
							break;
						}
						yield return null;
					}
				}

				//add for banner define
				if(AS_BannerTable.instance.md5 != AS_GlobalData.Instance.md5Banner) {
					// The three banner downloads are started without waiting; each callback
					// reloads its table whenever its file arrives, possibly after the flow below
					// has moved on.
					AS_DataFileLoader loader = new AS_DataFileLoader();
					StartCoroutine(loader.Load(
					"AS_BannerDefine.json", 
					this.LoadBannerTableCallback));
				} else {
					AS_Log.Log ("### Banner not updated");
				}

				//add for gacha banner define
				if(AS_GachaBannerDefine.instance.md5 != AS_GlobalData.Instance.md5GachaBanner) {
					AS_DataFileLoader loader = new AS_DataFileLoader();
					StartCoroutine(loader.Load(
					"AS_GachaBannerDefine.json", 
					this.LoadGachaBannerTableCallback));
				} else {
					AS_Log.Log ("### Gacha Banner not updated");
				}

				//add for shop banner define
				if(AS_ShopBannerDefine.instance.md5 != AS_GlobalData.Instance.md5ShopBanner) {
					AS_DataFileLoader loader = new AS_DataFileLoader();
					StartCoroutine(loader.Load(
					"AS_ShopBannerDefine.json", 
					this.LoadShopBannerTableCallback));
				} else {
					AS_Log.Log ("### Shop Banner not updated");
				}

				// The friend list is required. A failed reply shows a dialog leading to the title
				// scene and leaves friendDataSuccess false, so this loop only ends through that
				// dialog.
				ClientGetAllFriend();
				while(true) {
					if(friendDataSuccess) {
						break;
					}
					yield return null;
				}
	
				// Skipped when enter game found the local character timestamp equal to the
				// server's, since charDataSuccess is already true then.
				if(!charDataSuccess) {
					ClientGetAllChar();
				}
				while(true) {
					if(charDataSuccess) {
						break;
					}
					yield return null;
				}


				// Titles are fetched only when the feature is enabled in global data.
				if(AS_GlobalData.Instance.PlayerTitleEnabled) {
					ClientGetPlayerAllTitle();
					while(true) {
						if(playerAlltitleSuccess) {
							break;
						}
						yield return null;
					}
				}

				// Achievements are fetched once per loading instance; after a fresh fetch the
				// TicTacToe table's achievement state is cleared.
				if(AS_GlobalData.Instance.achievementEnabled){
					if(!AchievementSuccess) {
						ClientGetAllAchievement();
						while(!AchievementSuccess) {
							yield return null;
						}
						AS_TicTacToeTable.Instance.AchievementClear ();
					}

					if(AS_GlobalData.Instance.dailyAchievementEnabled){
						if(!AchievementDailySuccess) {	
							ClientGetAchievementDaily();
							while(!AchievementDailySuccess) {
								yield return null;
							}
						}
						// SendClientResetDailyAchievement sets its flag on both a true and a false
						// result, so only a timeout or parse error holds this wait.
						if(!AchievementResetDailySuccess) {	
							ClientResetDailyAchievement();
							while(!AchievementResetDailySuccess) {
								yield return null;
							}
						}
					}
				}

				if(AS_GlobalData.Instance.charHeartEnabled){
					// The flag is cleared before each request so the wait tracks this request's
					// reply and not one from earlier.
					CharHeartSuccess = false;
					ClientGetCharHeartValue();
					while(!CharHeartSuccess) {
						yield return null;
					}
				}

				if(AS_GlobalData.Instance.charWeaponEnabled){
					// SendClientGetAllWeapon sets WeaponSuccess even on a false result, so a
					// failed weapon fetch does not stop loading.
					WeaponSuccess = false;
					ClientGetAllWeapon();
					while (!WeaponSuccess) {
						yield return null;
					}
				}

				// A zero charLockUploaded means the local lock list has not been uploaded yet; a
				// successful upload sets it to 1, so this step runs once until that counter is
				// reset.
				if(AS_GlobalData.Instance.charLockUploaded == 0){
					if(!sendCharLock) {
						ClientSetCharLockList();
					}
					while(true) {
						if(sendCharLock) {
							break;
						}
						yield return null;
					}
				}
				// With no lock data held locally, the list is fetched from the server instead.
				if(AS_GlobalData.Instance.charLockData.Count == 0){
					CharLockSuccess = false;
					ClientGetCharLockList();
					while(!CharLockSuccess) {
						yield return null;
					}
				}

				// Same upload-once pattern as the char locks, using partyUploaded and sendParty.
				if(AS_GlobalData.Instance.partyUploaded == 0){
					if(!sendParty) {
						ClientSetParty();
					}
					while(true) {
						if(sendParty) {
							break;
						}
						yield return null;
					}
				}

				AS_ConnectingMsgClass.HideImmediately();

			// One frame passes after the connecting message is hidden, and another after the
			// loading UI is shown, before the table wait begins.
			yield return null;
			loadingUI.SetActive(true);
			
			yield return null;

			AS_Log.Log ("WaitDataAndStart - AS_MainButtonBarClass.instance.ToHome() start");
			//at this time, all data has get from server
			while(true) {
				// Waits with no timeout for the character, level and player rank tables, which the
				// home scene needs.
				if(AS_CharacterTable.Instance.loaded && AS_LevelTable.Instance.loaded && AS_PlayerRankTable.Instance.loaded)
				{
					AS_Log.Log("### AS_HomeMainClass all data loaded");
					break;
				}
				yield return null;
			}

			bool patch = false;

			// The full patch check applies only after the tutorial is skipped or quest 1003 is
			// cleared; before that, only the tutorial patch must exist, otherwise the flow leaves
			// for the tutorial patch download scene.
			if(AS_TutorialClass.Skip || AS_GlobalData.Instance.CheckQuestClear(1003)){
				while(!AS_PatchListClass.Instance.loaded){
					yield return null;
				}

				// A missing full patch sets patch, which routes to AS_DownPatchScene; the patch
				// list is saved only when the patch is already present.
				if(!MS_PatchCheckClass.PatchExist(AS_DownLoadPatchClass.downLoadAll)){
					patch = true;
				}

				if(!patch){
					AS_PatchListClass.Instance.Save();
				}

			}
			else{
				if(!MS_PatchCheckClass.PatchTutorialExist()){
					Application.LoadLevel("AS_DownPatchTutorialScene");
					yield break;
				}

			}

			// If a TipsLayer object with an AS_TipsClass component exists, scene loading waits
			// until its download flag clears; without either, the wait is skipped.
			GameObject go = GameObject.Find("TipsLayer");
			if(go != null){
				AS_TipsClass tc = go.GetComponent<AS_TipsClass>();	
				if(tc != null){
					while(tc.download){
						yield return null;
					}
				}
			}

			if(patch)
				Application.LoadLevel("AS_DownPatchScene");
			else
				Application.LoadLevel("AS_HomeScene");

		} else if(AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE) {	


			// Battle target: after a half-second delay, it syncs achievements and the patch list,
			// waits on the battle tables, queues every character the battle needs for download,
			// and loads either the download scene or the battle scene.
			yield return new WaitForSeconds(0.5f);

			if(AS_GlobalData.Instance.achievementEnabled){
				// The full achievement fetch is skipped when the table's downLoadState is already
				// set, which SendClientGetAllAchievement does on success.
				if(!AS_AchievementsTable.instance.downLoadState){
					if(!AchievementSuccess) {
						ClientGetAllAchievement();
						while(!AchievementSuccess) {
							yield return null;
						}
						AS_TicTacToeTable.Instance.AchievementClear ();
					}
				}

				if(AS_GlobalData.Instance.dailyAchievementEnabled){
					if(!AchievementDailySuccess) {	
						ClientGetAchievementDaily();
						while(!AchievementDailySuccess) {
							yield return null;
						}
					}
					if(!AchievementResetDailySuccess) {	
						ClientResetDailyAchievement();
						while(!AchievementResetDailySuccess) {
							yield return null;
						}
					}
				}
			}

			// Same patch version and patch list sequence as the main scene branch, including the
			// invalid-source exit.
			ClientGetPatchVersion();
			while(!patchFileVersionSuccess) {
				yield return null;
			}

			if(newPatchList || !AS_PatchListClass.Instance.SourceExist()) {
				ClientGetPatch();
				while(!patchFileSuccess) {
					yield return null;
				}
				AS_PatchListClass.Instance.loadedSource = false;
			}

			if(!AS_PatchListClass.Instance.loadedSource) {
				AS_PatchListClass.Instance.LoadSource();
			}
			AS_PatchListClass.Instance.SaveLocalVersion();

			while(!AS_PatchListClass.Instance.loadedSource) {
				yield return null;
			}

			if(!AS_PatchListClass.Instance.sourceValid) {
				AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
				yield break;
			}

			GameObject go = GameObject.Find("TipsLayer");
			if(go != null){
				AS_TipsClass tc = go.GetComponent<AS_TipsClass>();	

				if(tc != null){
					while(tc.download){
						yield return null;
					}
				}
			}

			AS_ConnectingMsgClass.HideImmediately();
			loadingUI.SetActive(true);

			AS_Log.Log ("WaitDataAndStart - AS_NextScene.BATTLE start");
			// Waits with no timeout on eleven tables, five of which were started in Start for the
			// battle.
			while(true) {
			if(AS_CharacterTable.Instance.loaded && 
					AS_HitDropTable.Instance.loaded &&
					AS_LevelTable.Instance.loaded &&
					AS_PlayerRankTable.Instance.loaded &&
					AS_StringTable.Instance.loaded &&
					AS_SyncRateTable.instance.loaded &&
					AS_AbilityTable.Instance.loaded &&
					AS_ActionTable.Instance.loaded &&
					AS_BattleBodyEffectTable.Instance.loaded &&
					AS_EnemyTable.Instance.loaded &&
					AS_SkillTable.Instance.loaded)
				{
					AS_Log.Log("### WaitDataAndStart - AS_NextScene.BATTLE loaded");
					break;
				}
				yield return null;
			}

			while(true) {
				if(AS_QuestPrediction.Instance.loaded) {
					break;
				}
				yield return null;
			}

			// Collects distinct character IDs: every enemy in every quest section, any character
			// those enemies can spawn, the chosen assist leader, the current party members and the
			// raid cut-in character. For example, enemies 10, 10 and 12, where 12 can spawn 30,
			// give [10, 12, 30].
			List<int> charID = new List<int> ();
			for(int i = 0; i < AS_QuestPrediction.Instance.sectionList.Count; i ++) {
				for(int j = 0; j < AS_QuestPrediction.Instance.sectionList[i].enemyList.Count; j++) {
					int ID = AS_QuestPrediction.Instance.sectionList[i].enemyList[j].ID;
					int level = AS_QuestPrediction.Instance.sectionList[i].enemyList[j].level;

					if(!charID.Contains(ID)) {
						charID.Add(ID);
					}

					// The enemy definition is looked up by both ID and level; when none is found,
					// only the enemy itself is queued and its spawns are not.
					AS_EnemyDefine define = AS_EnemyTable.Instance.GetEnemyDefine(ID, level);
					if(define != null) {
						foreach(AS_ActionRate rate in define.actionArray) {
							if(rate.spawn != null && !charID.Contains(rate.spawn.charID)) {
								charID.Add(rate.spawn.charID);
							}
						}
					}
				}
			}

			if(AS_GlobalData.Instance.curAssist != null) {
				AS_AssistData assist = AS_GlobalData.Instance.curAssist;
				// assistLeaderSelect 0 picks assist.data.leaderChar and any other value picks
				// leaderChar2; a null leader or an ID of zero or less is skipped.
				AS_CharData data = AS_GlobalData.Instance.assistLeaderSelect == 0 ? assist.data.leaderChar : assist.leaderChar2;
				if(data != null && data.ID > 0 && !charID.Contains(data.ID)) {
					charID.Add(data.ID);
				}
			}

			// Uses the party at index curParty; slots holding a UID of zero or less are empty, and
			// each filled slot is resolved to character data through its UID.
			AS_PartyData ptyData = AS_GlobalData.Instance.partyData[AS_GlobalData.Instance.curParty];
			for(int i = 0; i < AS_Define.MAX_PARTY_SLOT; i ++) {
				if(ptyData.charUID[i] > 0) {
					AS_CharData data = AS_GlobalData.Instance.FindCharByUID(ptyData.charUID[i]);
					if(data != null && data.ID > 0 && !charID.Contains(data.ID)) {
						charID.Add(data.ID);
					}
				}
			}

			// The raid cut-in character is added only when both the table's EventID and the global
			// raidEventID are positive.
			if(AS_RaidEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.raidEventID > 0 && !charID.Contains(AS_RaidEventTableClass.Instance.EventCutInID)) {
				charID.Add(AS_RaidEventTableClass.Instance.EventCutInID);
			}

			// Every collected ID, plus battle effects and sounds, is queued; HaveChar then decides
			// whether the download scene must run before the battle scene.
			for(int i = 0; i < charID.Count; i ++) {
				AS_DownLoadPatch2Class.AddCharBattleAll(charID[i]);
				AS_Log.Warning(">>> add to download: " + charID[i]);
			}
			AS_DownLoadPatch2Class.AddBattleEffect();
			AS_DownLoadPatch2Class.AddSound();
			
			if(AS_DownLoadPatch2Class.HaveChar()){
				yield return Application.LoadLevelAsync("AS_DownPatchScene2");
			}
			else{
				yield return Application.LoadLevelAsync("AS_BattleScene");
			}

		} else if(AS_GlobalData.Instance.nextScene == AS_NextScene.COMPOSITION2 
           || AS_GlobalData.Instance.nextScene == AS_NextScene.COMPOSITION3){
			// Composition targets: after any TipsLayer download finishes, every owned character is
			// queued, and the flow goes to the download scene if anything is pending, or to the
			// home scene after a half-second delay.
			GameObject go = GameObject.Find("TipsLayer");
			if(go != null){
				AS_TipsClass tc = go.GetComponent<AS_TipsClass>();	

				if(tc != null){
					while(tc.download){
						yield return null;
					}
				}
			}
			for(int i = 0; i < AS_GlobalData.Instance.charData.Count; i ++) {
				AS_DownLoadPatch2Class.AddCharAll(AS_GlobalData.Instance.charData[i].ID);
			}

			if(AS_DownLoadPatch2Class.HaveChar()){
				yield return Application.LoadLevelAsync("AS_DownPatchScene2");
			}
			else{
				yield return new WaitForSeconds(0.5f);
				yield return Application.LoadLevelAsync("AS_HomeScene");
			}


		}
	}
	
	/// <summary>
	/// Entry point used both for the first request and as the ReConnecting retry action; each call
	/// starts a new coroutine with a new command.
	/// </summary>
	private void UpdateTimelyInfo() {
		StartCoroutine(SendClientGetTimelyInfo());
	}
	
	/// <summary>
	/// Shared request pattern: Execute, then yield at least one frame before each reply check. A
	/// timeout shows the connecting message with retry and cancel and exits without setting the
	/// flag.
	/// </summary>
	private IEnumerator SendClientGetTimelyInfo() {
		AS_ClientGetTimelyInfo command = new AS_ClientGetTimelyInfo();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(UpdateTimelyInfo, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(UpdateTimelyInfo, CancelButtonClick);
			yield break;
		}
		
		// Both outcomes set the flag, so a false result only changes the log and the flow
		// continues.
		if(command.result) {
			getTimelyInfoSuccess = true;
			AS_Log.Log ("AS_ClientGetTimelyInfo Success");
		} else {
			getTimelyInfoSuccess = true;
			AS_Log.Error ("AS_ClientGetTimelyInfo Fail");
		}
	}
	
	/// <summary>
	/// Cancel action for every reconnect prompt and error dialog in this class; loading the title
	/// scene replaces this scene and stops its coroutines.
	/// </summary>
	public void CancelButtonClick() {
		Application.LoadLevel("AS_TitleScene");
	}

	/// <summary>
	/// Prefers the URL from a versionFail enter-game reply; otherwise it opens the localized store
	/// link for TW, US, JA or KR builds and opens nothing for other localizations. It returns to
	/// the title scene in every case. SendClientCheckServer does not fill the URLs, so on that path
	/// the fallback applies.
	/// </summary>
	public void GooglePlayButtonClick() {
		if(downloadAndroidURL != string.Empty) {
			Application.OpenURL(downloadAndroidURL);
		} else if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.TW
		   || AS_ProjectSetting.Instance.buildLocalization == AS_Localization.US) {
			Application.OpenURL(ST.sys(561));
		} else if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.JA) {
			Application.OpenURL(ST.sys(562));
		} else if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.KR) {
			Application.OpenURL(ST.sys(563));
		}
		Application.LoadLevel("AS_TitleScene");
	}

	/// <summary>
	/// Opens the iOS URL from an enter-game reply when one was given, otherwise the localized
	/// fallback, then returns to the title scene.
	/// </summary>
	public void AppStorePlayButtonClick() {
		if(downloadIOSURL != string.Empty) {
			Application.OpenURL(downloadIOSURL);
		} else {
			Application.OpenURL(ST.sys(536));
		}
		Application.LoadLevel("AS_TitleScene");
	}

	/// <summary>
	/// Same behaviour as AppStorePlayButtonClick.
	/// </summary>
	public void TestUpdateButtonClick() {
		if(downloadIOSURL != string.Empty) {
			Application.OpenURL(downloadIOSURL);
		} else {
			Application.OpenURL(ST.sys(536));
		}
		Application.LoadLevel("AS_TitleScene");
	}

	
	public void StartClientEnterGame() {
		StartCoroutine(SendClientEnterGame());
	}
	
	/// <summary>
	/// Sends the player's UID. A result with isBackendInheritance shows a dialog and leaves
	/// enterGameSuccess false, so the main flow waits until that dialog's button loads the title
	/// scene.
	/// </summary>
	private IEnumerator SendClientEnterGame() {
		AS_ClientEnterGame command = new AS_ClientEnterGame();
		command.Execute(AS_GlobalData.Instance.playerData.UID);
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(StartClientEnterGame, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(StartClientEnterGame, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			if(command.isBackendInheritance){
				AS_MessageDialogClass.Show(ST.s(1302000), new Vector3(0, 0, -615f), null, CancelButtonClick, true);
			}
			else{
				enterGameSuccess = true;

				// Comparing the server's character timestamp with the local one decides whether
				// the main flow must reload all characters: different timestamps leave
				// charDataSuccess false so ClientGetAllChar runs, and equal ones mark it done.
				if(command.serverCharDataTS != AS_GlobalData.Instance.charDataTS) {
	
					charDataSuccess = false;
					AS_Log.Log ("Char local timestamp is different from server. Reload from server");
				}

				else{
					charDataSuccess = true;
				}
				AS_Log.Log ("SendClientEnterGame Success");

			}
		} else {
			AS_Log.Log ("SendClientEnterGame Fail: " + command.promptMsg);

			// Failure paths all leave enterGameSuccess false. A notice reply shows the server's
			// notice, or one built from promptMsg, and hides the loading UI; a version failure
			// stores the store URLs and offers the update button; anything else shows promptMsg
			// with a button back to the title scene.
			if(command.showNotice) {
				AS_NoticeMainClass.CreateUI();
				if(command.notice != null) {
					AS_NoticeMainClass.instance.ShowSystemNotice(command.notice);
				} else {
					AS_Notice notice = new AS_Notice();
					notice.title = ST.sys(934);
					notice.content = command.promptMsg;
					notice.summary = string.Empty;
					notice.startTime = string.Empty;
					notice.endTime = string.Empty;
					AS_NoticeMainClass.instance.ShowSystemNotice(notice);
				}
				loadingUI.gameObject.SetActive(false);
			} else if(command.versionFail) {
				downloadAndroidURL = command.androidURL;
				downloadIOSURL = command.iosURL;

				AS_MessageDialogClass.Show(command.promptMsg + ST.sys(15), null, GooglePlayButtonClick, true);
			} else {
				AS_MessageDialogClass.Show(command.promptMsg, null, CancelButtonClick,false);
			}
		}
	}
	
	public void ClientCheckServer() {
		StartCoroutine(SendClientCheckServer());
	}
	
	/// <summary>
	/// Same reply handling as enter game, without the timestamp check, and a version failure here
	/// does not record any store URLs.
	/// </summary>
	private IEnumerator SendClientCheckServer() {
		AS_ClientCheckServer command = new AS_ClientCheckServer();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientCheckServer, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCheckServer, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			checkServerSuccess = true;
			AS_Log.Log ("SendClientCheckServer Success");
		} else {
			AS_Log.Log ("SendClientCheckServer Fail: " + command.promptMsg);
			if(command.showNotice) {
				AS_NoticeMainClass.CreateUI();
				if(command.notice != null) {
					AS_NoticeMainClass.instance.ShowSystemNotice(command.notice);
				} else {
					AS_Notice notice = new AS_Notice();
					notice.title = ST.sys(934);
					notice.content = command.promptMsg;
					notice.summary = string.Empty;
					notice.startTime = string.Empty;
					notice.endTime = string.Empty;
					AS_NoticeMainClass.instance.ShowSystemNotice(notice);
				}
				loadingUI.gameObject.SetActive(false);
			} else if(command.versionFail) {
				AS_MessageDialogClass.Show(command.promptMsg + ST.sys(15), null, GooglePlayButtonClick, true);
			}else {
				AS_MessageDialogClass.Show(command.promptMsg, null, CancelButtonClick, false);
			}
		}
	}
	
	public void ClientGetNotice() {
		StartCoroutine(SendClientGetNotice());
	}
	
	/// <summary>
	/// Sets getNoticeSuccess only on a true result; a false result just logs an error and shows
	/// nothing.
	/// </summary>
	private IEnumerator SendClientGetNotice() {
		AS_ClientGetNotice command = new AS_ClientGetNotice();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetNotice, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetNotice, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			getNoticeSuccess = true;
			AS_Log.Log ("AS_ClientGetNotice Success");
		} else {
			AS_Log.Error ("AS_ClientGetNotice Fail");
		}
	}
	
	public void ClientGetLoginGiftTable() {
		StartCoroutine(SendClientGetLoginGiftTable());
	}
	
	/// <summary>
	/// A false result shows the error dialog leading to the title scene, so the main flow's wait on
	/// getLoginGiftTableSuccess ends only through that dialog.
	/// </summary>
	private IEnumerator SendClientGetLoginGiftTable() {
		AS_ClientGetLoginGiftTable command = new AS_ClientGetLoginGiftTable();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetLoginGiftTable, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetLoginGiftTable, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			getLoginGiftTableSuccess = true;
			AS_Log.Log ("AS_ClientGetLoginGiftTable Success");
		} else {
			AS_Log.Error ("AS_ClientGetLoginGiftTable Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}

	public void ClientGetWelcomeBackGiftTable() {
		StartCoroutine(SendClientGetWelcomeBackGiftTable());
	}
	
	/// <summary>
	/// Same handling as the login gift request, for the welcome back gift table.
	/// </summary>
	private IEnumerator SendClientGetWelcomeBackGiftTable() {
		AS_ClientGetWelcomeBackGiftTable command = new AS_ClientGetWelcomeBackGiftTable();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetWelcomeBackGiftTable, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetWelcomeBackGiftTable, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			getWelcomeBackGiftTableSuccess = true;
			AS_Log.Log ("AS_ClientGetWelcomeBackGiftTable Success");
		} else {
			AS_Log.Error ("AS_ClientGetWelcomeBackGiftTable Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
		yield return null;
	}

	public void ClientGetAllFriend() {
		StartCoroutine(SendClientGetAllFriend());
	}
	
	/// <summary>
	/// Friend list request; only a true result sets friendDataSuccess.
	/// </summary>
	private IEnumerator SendClientGetAllFriend() {
		AS_ClientGetAllFriend command = new AS_ClientGetAllFriend();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			friendDataSuccess = true;
			AS_Log.Log ("AS_ClientGetAllFriend Success");
		} else {
			AS_Log.Error ("AS_ClientGetAllFriend Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}
	
	public void ClientGetAllChar() {
		StartCoroutine(SendClientGetAllChar());
	}
	
	/// <summary>
	/// Sets charDataSuccess only on a true result; the main flow polls the same flag that
	/// SendClientEnterGame may already have set.
	/// </summary>
	private IEnumerator SendClientGetAllChar() {
		AS_ClientGetAllChar command = new AS_ClientGetAllChar();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllChar, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllChar, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			charDataSuccess = true;
			AS_Log.Log ("SendClientGetAllChar Success");

		} else {
			AS_Log.Error ("SendClientGetAllChar Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}


	public void ClientGetPlayerAllTitle() {
		StartCoroutine(SendClientGetPlayerAllTitle());
	}
	
	/// <summary>
	/// Title list request; only a true result sets playerAlltitleSuccess.
	/// </summary>
	private IEnumerator SendClientGetPlayerAllTitle() {
		AS_ClientGetPlayerAllTitle command = new AS_ClientGetPlayerAllTitle();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetPlayerAllTitle, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetPlayerAllTitle, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			playerAlltitleSuccess = true;
			AS_Log.Log ("AS_ClientGetPlayerAllTitle Success");
		} else {
			AS_Log.Error ("AS_ClientGetPlayerAllTitle Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}	

	public void ClientSetCharGainList() {
		StartCoroutine(SendClientSetCharGainList());
	}

	/// <summary>
	/// On success it sets sendCharGain and marks charGainUploaded as 1; a false result only logs
	/// and shows no dialog.
	/// </summary>
	private IEnumerator SendClientSetCharGainList() {
		AS_ClientSetCharGainList command = new AS_ClientSetCharGainList();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientSetCharGainList, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSetCharGainList, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			sendCharGain = true;
			AS_GlobalData.Instance.charGainUploaded = 1;
			AS_Log.Log ("SendClientSetCharGainList Success");
		} else {
			AS_Log.Error ("SendClientSetCharGainList Fail");
		}
	}

	public void ClientSetCharLockList() {
		StartCoroutine(SendClientSetCharLockList());
	}

	/// <summary>
	/// The dirty lists are rebuilt before the command is created: the lock list becomes a copy of
	/// all local lock data and the unlock list is emptied. A retry through ReConnecting rebuilds
	/// them again.
	/// </summary>
	private IEnumerator SendClientSetCharLockList() {
		AS_GlobalData.Instance.charLockDirty.Clear();
		AS_GlobalData.Instance.charLockDirty.AddRange(AS_GlobalData.Instance.charLockData);
		AS_GlobalData.Instance.charUnlockDirty.Clear();

		AS_ClientUpdateCharLockList command = new AS_ClientUpdateCharLockList();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientSetCharLockList, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSetCharLockList, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			sendCharLock = true;
			AS_GlobalData.Instance.charLockUploaded = 1;
			AS_Log.Log ("SendClientSetCharLockList Success");
		} else {
			AS_Log.Error ("SendClientSetCharLockList Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}

	public void ClientGetCharLockList() {
		StartCoroutine(SendClientGetCharLockList());
	}
	
	/// <summary>
	/// On success CharLockSuccess lets the main flow continue; a false result shows the error
	/// dialog.
	/// </summary>
	private IEnumerator SendClientGetCharLockList() {
		AS_ClientGetCharLockList command = new AS_ClientGetCharLockList();
		command.Execute(0);
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetCharLockList, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetCharLockList, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			CharLockSuccess = true;
			AS_Log.Log ("SendClientGetCharLockList Success");
		} else {
			AS_Log.Error ("SendClientGetCharLockList Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}

	public void ClientSetParty() {
		StartCoroutine(SendClientSetParty());
	}
	
	/// <summary>
	/// On success it sets sendParty and marks partyUploaded as 1, so later loading scenes skip this
	/// upload.
	/// </summary>
	private IEnumerator SendClientSetParty() {
		AS_ClientSetParty command = new AS_ClientSetParty();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientSetParty, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSetParty, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			sendParty = true;
			AS_GlobalData.Instance.partyUploaded = 1;
			AS_Log.Log ("SendClientSetParty Success");
		} else {
			AS_Log.Error ("SendClientSetParty Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}

	public void ClientLiveGetQuestID() {
		StartCoroutine(SendClientLiveGetQuestID());
	}
	
	/// <summary>
	/// Sets liveQuestIDSuccess only on a true result; failure only logs.
	/// </summary>
	private IEnumerator SendClientLiveGetQuestID() {
		AS_ClientLiveGetQuestID command = new AS_ClientLiveGetQuestID();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientLiveGetQuestID, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientLiveGetQuestID, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			liveQuestIDSuccess = true;
			AS_Log.Log ("AS_ClientLiveGetQuestID Success");
		} else {
			AS_Log.Error ("AS_ClientLiveGetQuestID Fail");
		}
	}

	public void ClientLiveGetValidCharList() {
		StartCoroutine(SendClientLiveGetValidCharList());
	}
	
	/// <summary>
	/// Sets validCharListSuccess only on a true result; failure only logs.
	/// </summary>
	private IEnumerator SendClientLiveGetValidCharList() {
		AS_ClientLiveGetValidCharList command = new AS_ClientLiveGetValidCharList();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientLiveGetValidCharList, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientLiveGetValidCharList, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			validCharListSuccess = true;
			AS_Log.Log ("AS_ClientLiveGetValidCharList Success");
		} else {
			AS_Log.Error ("AS_ClientLiveGetValidCharList Fail");
		}
	}

	public void ClientGetAllAchievement() {
		StartCoroutine(SendClientGetAllAchievement());
	}
	
	private IEnumerator SendClientGetAllAchievement() {
		AS_ClientGetAllAchievement command = new AS_ClientGetAllAchievement();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllAchievement, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllAchievement, CancelButtonClick);
			yield break;
		}
		
		// Besides the local flag, the achievement table's downLoadState is set, which is what the
		// battle branch checks to skip a refetch.
		if(command.result) {
			AS_AchievementsTable.instance.downLoadState = true;
			AchievementSuccess = true;
			
			AS_Log.Log ("SendClientGetAllAchievement Success");
		} else {
			AS_Log.Error("SendClientGetAllAchievement Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}

	public void ClientResetDailyAchievement() {
		StartCoroutine(SendClientResetDailyAchievement());
	}
	
	private IEnumerator SendClientResetDailyAchievement() {
		AS_ClientResetDailyAchievement command = new AS_ClientResetDailyAchievement();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientResetDailyAchievement, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("SendClientResetDailyAchievement: Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientResetDailyAchievement, CancelButtonClick);
			yield break;
		}
		
		// Both outcomes set the flag, so a false result does not block loading.
		if(command.result) {
			AchievementResetDailySuccess = true;
		} else {
			AchievementResetDailySuccess = true;
			AS_Log.Log("Daily alway reset !");
		}
	}

	public void ClientGetAchievementDaily() {
		StartCoroutine(SendClientGetAchievementDaily());
	}
	
	/// <summary>
	/// Only a true result sets AchievementDailySuccess; a false one shows the error dialog.
	/// </summary>
	private IEnumerator SendClientGetAchievementDaily() {
		AS_ClientGetAchievementDailyList command = new AS_ClientGetAchievementDailyList();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAchievementDaily, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAchievementDaily, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			AchievementDailySuccess = true;
			AS_Log.Log ("SendClientGetAchievementDaily Success");
			
		} else {
			AS_Log.Error ("SendClientGetAchievementDaily Fail");
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
		}
	}


	public void ClientGetPatchVersion() {
		StartCoroutine(SendClientGetPatchVersion());
	}
	
	/// <summary>
	/// Resets newPatchList and its own done flag, then requests the version file named "AS_Patch"
	/// plus the localization path, the platform path and "Ver.txt"; for example, path parts "X" and
	/// "Y" give "AS_PatchXYVer.txt". Unlike the other requests, a timeout breaks out of polling
	/// rather than retrying, and the done flag is set at the end on every path.
	/// </summary>
	private IEnumerator SendClientGetPatchVersion() {
		newPatchList = true;
		patchFileVersionSuccess = false;

		string pf = AS_PatchListClass.GetPlatformPath();
		string LanguagePath = AS_Define.GetLocalizationPath();

		string patchFileVersionName = "AS_Patch" + LanguagePath + pf + "Ver.txt";
		
		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", patchFileVersionName);

		newPatchList = true;

		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_Log.Warning("### ProcCheckPatchUpdate download timeout");
				break;
			}
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_Log.Error("SendClientGetPatchVersion Fail");
		}
		else if(command.result) {
			AS_PatchListClass.Instance.LoadLocalVersion();
			AS_PatchListClass.Instance.LoadSourceVersion();

			// Waits with no timeout until both the local and the source version have been read.
			while(!AS_PatchListClass.Instance.loadedVersionLocal || !AS_PatchListClass.Instance.loadedVersionSource) {
				yield return null;
			}

			// Matching versions let the caller keep the existing patch list and skip the full
			// download.
			if(AS_PatchListClass.Instance.CompareVersion()) {
				newPatchList = false;
			}

		} else {
			AS_Log.Error ("SendClientGetPatchVersion Fail");
		}
		patchFileVersionSuccess = true;
	}

	public void ClientGetPatch() {
		StartCoroutine(SendClientGetPatch());
	}
	
	/// <summary>
	/// Downloads the full patch list file, named like the version file but ending in ".json". A
	/// timeout or parse error hands ClientGetPatch to ReConnecting and leaves patchFileSuccess
	/// false; a false result shows the error dialog.
	/// </summary>
	private IEnumerator SendClientGetPatch() {

		patchFileSuccess = false;
		
		string pf = AS_PatchListClass.GetPlatformPath();
		string LanguagePath = AS_Define.GetLocalizationPath();

		string patchFileName = "AS_Patch" + LanguagePath + pf + ".json";
		
		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", patchFileName);
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(ClientGetPatch, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetPatch, CancelButtonClick);
		}
		else if(command.result) {
			
			patchFileSuccess = true;
			
		} else {
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
			yield break;
		}
	}

	public void ClientGetCharHeartValue() {
		StartCoroutine(SendClientGetCharHeartValue());
	}
	
	/// <summary>
	/// Heart value request; a timeout or parse error retries through ReConnecting, a false result
	/// shows the error dialog, and only success sets CharHeartSuccess.
	/// </summary>
	private IEnumerator SendClientGetCharHeartValue() {
		AS_ClientGetHeartValue command = new AS_ClientGetHeartValue();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(ClientGetCharHeartValue, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetCharHeartValue, CancelButtonClick);
		}
		else if(command.result) {
			
			CharHeartSuccess = true;
			
		} else {
			AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, true);
			yield break;
		}
	}

	public void ClientGetAllWeapon() {
		StartCoroutine(SendClientGetAllWeapon());
	}

	/// <summary>
	/// WeaponSuccess is set on both outcomes; on a false result the server's promptMsg is shown
	/// when it is non-empty. The weapon count is logged after either outcome.
	/// </summary>
	private IEnumerator SendClientGetAllWeapon() {
		MS_ClientGetAllWeapon command = new MS_ClientGetAllWeapon();
		command.Execute();
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllWeapon, CancelButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllWeapon, CancelButtonClick);
			yield break;
		}
		
		if(command.result) {
			WeaponSuccess = true;
			AS_Log.Log ("SendClientGetAllWeapon Success");
		} else {
			WeaponSuccess = true;
			AS_Log.Error ("SendClientGetAllWeapon Fail");
			if(!string.IsNullOrEmpty(command.promptMsg))
			{
				AS_MessageClass.Show (command.promptMsg);
			}
		}
		AS_Log.Log("#### weapon count : "+AS_GlobalData.Instance.weaponData.Count); 
	}
}
