/*
 * Runs a first-run patch screen. It fetches a remote patch version file and downloads the full
 * patch list when the version check fails, CompareVersion returns false, or no local source
 * exists. It then waits for the list and the character table to load before asking
 * MS_DownLoadPatchClass to build the tutorial download list. If files need downloading,
 * ClientLoadPatch mirrors the component's download count onto a percentage label and a shrinking
 * bar cover while miniDrama animates a character; otherwise it jumps straight to the scene chosen
 * by AS_GlobalData.Instance.nextScene. The coroutines run side by side and hand off through flags
 * that one sets and another polls every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AS_DownLoadPatchTutorialClass : MonoBehaviour
{
    /// <summary>
    /// Start overwrites this with the computed debug mode. When true, CheckFile offers to skip the
    /// update.
    /// </summary>
    public bool isDebug = false;
    private TextMesh DebugText;
    /// <summary>
    /// Drawn over the progress bar. Its x scale is 1 minus progress, so scale 1 means 0% and scale
    /// 0 means full.
    /// </summary>
    private GameObject BarCover;
    private tk2dTextMesh TextMeshCount;
    private TextMesh DownLoadText;
    private GameObject FailLayer;

    List<GameObject> EnemyList = new List<GameObject>();
    List<UIFadeInOut> DamageList = new List<UIFadeInOut>();

    /// <summary>
    /// Starts true. It is cleared only when the version reply succeeds and CompareVersion returns
    /// true, so any failure leads to downloading the full patch list.
    /// </summary>
    bool newPatchList = true;
    /// <summary>
    /// Means the version step has finished, not that it succeeded. It is set at the end whatever
    /// the outcome.
    /// </summary>
    bool patchFileVersionSuccess = false;
    /// <summary>
    /// Set only on a good patch list reply. DownLoadPatchList keeps waiting on it across reconnect
    /// retries.
    /// </summary>
    bool patchFileSuccess = false;

    float AttackTime = 0.0f;
    
    int[] ScaleScore = { 200, 1000, 5000, 10000, 50000,100000 };
    int TotalScore = 0;
    tk2dTextMesh ScoreUI;
    int CurScale = 0;

    /// <summary>
    /// Index into debugCode of the next expected press. Reaching debugCode.Length unlocks the debug
    /// text.
    /// </summary>
    int debugSetp = 0;
    /// <summary>
    /// The unlock sequence is one DebugButton01 press followed by five DebugButton02 presses.
    /// </summary>
    int[] debugCode = { 0, 1, 1, 1, 1, 1 };
    string checkLog = string.Empty;

    /// <summary>
    /// Base text of DownLoadText. MessageEffect appends dots to it.
    /// </summary>
    private string message;

    private AS_AssetsBundleBattleCharLoaderClass bundleLoader;
    /// <summary>
    /// Gate that holds CheckFile until DownLoadPatchList finishes with a valid source.
    /// </summary>
    private bool patchLoaded = false;
    private tk2dSpriteCollectionData CollectionData;
    
    
    /// <summary>
    /// Caches children and sets the initial layers: the bar is fully covered (0%), the download and
    /// fail layers are hidden, and ValiLayer stays visible until CheckFile hides it.
    /// </summary>
    void Awake()
    {
        BarCover = transform.Find("DownLoad/BarCover").gameObject;
        BarCover.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        TextMeshCount = transform.Find("DownLoad/Count").GetComponent<tk2dTextMesh>();
        TextMeshCount.text = "0%";

        transform.Find("DownLoad").gameObject.SetActive(false);
		transform.Find ("FailLayer").gameObject.SetActive (false);
        transform.Find("ValiLayer").gameObject.SetActive(true);

        FailLayer = transform.Find("FailLayer").gameObject;

        DebugText = transform.Find("DebugText").GetComponent<TextMesh>();
        DownLoadText = transform.Find("DownLoad/Text").GetComponent<TextMesh>();

        // Added here so the loader exists for miniDrama and for OnDestroy's Reset.
        bundleLoader = gameObject.AddComponent<AS_AssetsBundleBattleCharLoaderClass>();
    }

	// Use this for initialization
	void Start ()
	{
	    transform.Find("StartLayer/Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9), 16);
        transform.Find("FailLayer/Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(10), 16);
        transform.Find("CompleteLayer/Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(11), 16);

        DownLoadText.text = message = ST.sys(40);
        Vector3 v = DownLoadText.transform.localPosition;
        // Shifts the label left by 15 units per unit of GetLimit. For example, a limit of 10 gives
        // x = -150.
        v.x = StringCommand.GetLimit(message) * -15.0f;
        DownLoadText.transform.localPosition = v;

        // Any one of these build or global debug settings turns on debug mode.
        bool debugMode = Debug.isDebugBuild ||
                         AS_GlobalData.Instance.isDebugSkill ||
                         AS_GlobalData.Instance.isDebugDamageNotFinalize ||
                         AS_GlobalData.Instance.debugServerPath != string.Empty ||
                         AS_GlobalData.Instance.debugNotice != string.Empty ||
                         AS_GlobalData.Instance.isShowBattleDebugPanel;

        DebugText.gameObject.SetActive(debugMode);
        isDebug = debugMode;

        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_StartFirstPatch");
        // StartCoroutine returns at the coroutine's first yield, so each statistics event after it
        // is sent as the step starts, not when it ends. CheckFile orders itself behind
        // DownLoadPatchList by waiting on patchLoaded.
        StartCoroutine(DownLoadPatchList());
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_1_PatchListDownloaded");
        StartCoroutine(CheckFile());
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_2_PatchFileChecked");
        StartCoroutine(LoadCollectionData());
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_3_CollectionDataLoaded");
	}

    IEnumerator LoadCollectionData()
    {
        // Polls each frame until the download text collection is loaded, then applies it to the
        // Try Again and Start buttons.
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/DownloadTextSpriteCollection", false);

        while (!loader.Loaded)
        {
            yield return null;
        }

        CollectionData = loader.Data;
        // Data has already been copied into CollectionData, so the loader can be reset here.
        loader.Reset();

        if (CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(gameObject, "FailLayer/TryAgainButton/ButtonGraphic/Text", CollectionData);
            AS_EditorSetSprite.SetSprite(gameObject, "StartLayer/StartButton/ButtonGraphic/Text", CollectionData);
        }

        // The common collection styles the Cancel and End buttons. Its Data is read before the
        // Reset below.
        loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);

        while (!loader.Loaded)
        {
            yield return null;
        }

        if (loader.Data != null)
        {
            AS_EditorSetSprite.SetSprite(gameObject, "FailLayer/CancelButton/ButtonGraphic/Text", loader.Data);
            AS_EditorSetSprite.SetSprite(gameObject, "CompleteLayer/EndButton/ButtonGraphic/Text", loader.Data);
        }

        loader.Reset();
    }

    void OnDestroy()
    {
        bundleLoader.Reset();
    }
        /// <summary>
        /// Fetches the version first, then the patch list if needed. It then loads and validates
        /// the source and finally sets patchLoaded.
        /// </summary>
        IEnumerator DownLoadPatchList() {
            ClientGetPatchVersion();
            while(!patchFileVersionSuccess){
                yield return null;
            }

            // Either the remote list is considered new or there is no local copy to fall back on.
            if(newPatchList || !AS_PatchListClass.Instance.SourceExist()){
				ClientGetPatch();
				while(!patchFileSuccess){
					yield return null;
				}
				
				// Clearing loadedSource forces the LoadSource call below to read the freshly
				// downloaded list.
				AS_PatchListClass.Instance.loadedSource = false;
			}

            if (!AS_PatchListClass.Instance.loadedSource) {
                AS_PatchListClass.Instance.LoadSource();
            }

            // Runs before the wait below, right after LoadSource is requested.
            AS_PatchListClass.Instance.SaveLocalVersion();

            while (!AS_PatchListClass.Instance.loadedSource) {
                yield return null;
            }

            // Stops with patchLoaded still false, so CheckFile never proceeds. The dialog's cancel
            // returns to the title scene.
            if (AS_PatchListClass.Instance.sourceValid == false) {
				AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "2_C_TutorPatchSourceInvalid");
                AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, false);
                yield break;
            }

			AS_Log.Log("DownLoadPatchList -e end");
			AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "2_D_TutorPatchEnded");
            patchLoaded = true;
        }

    /// <summary>
    /// Used as the cancel callback both for dialogs and for the reconnect prompt.
    /// </summary>
    public void CancelButtonClick(){
		AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "2_E_TutorPatchCancelled");
        Application.LoadLevel("AS_TitleScene" );
    }

	public void ClientGetPatchVersion(){
		// Resetting first stops DownLoadPatchList's wait from passing on a value left by an
		// earlier run.
		patchFileVersionSuccess = false;
		StartCoroutine (SendClientGetPatchVersion());
    }

	/// <summary>
	/// Downloads the version file, whose name is built from the localization and platform paths. On
	/// success, it loads the local and source versions and compares them.
	/// </summary>
	IEnumerator SendClientGetPatchVersion() {
		newPatchList = true;
		string pf = AS_PatchListClass.GetPlatformPath ();;
		string LanguagePath = AS_Define.GetLocalizationPath ();
		
		string VersionFileName = "AS_Patch" + LanguagePath + pf + "Ver.txt";
		
		AS_ClientImageLoader command = new AS_ClientImageLoader ();
		command.Execute ("/", VersionFileName );
		
		newPatchList = true;
		// Polls once per frame. A timeout breaks out without retrying, and the code falls through
		// to the parse check.
		do {
			yield return null;
			if( command.IsTimeout()) {
				AS_Log.Warning("### ProcCheckPatchUpdate download timeout");
				break;
			}
		} while( !command.CheckReply());
		
		
		if( command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_Log.Error("SendClientGetPatchVersion Fail");
		}else{
			if( command.result) {
				AS_PatchListClass.Instance.LoadLocalVersion();
				AS_PatchListClass.Instance.LoadSourceVersion();

				while(!AS_PatchListClass.Instance.loadedVersionLocal || !AS_PatchListClass.Instance.loadedVersionSource){
					yield return null;
				}

				if(AS_PatchListClass.Instance.CompareVersion()){
					newPatchList = false;
				}
			} else {
				AS_Log.Error("SendClientGetPatchVersion Fail");
			}
		}
				
		// Set on every path, so a failed version check still lets DownLoadPatchList continue with
		// newPatchList true.
		patchFileVersionSuccess = true;
	}
	
	/// <summary>
	/// Also passed as the retry callback of the reconnect prompt, so each retry starts a fresh
	/// SendClientGetPatch.
	/// </summary>
	public void ClientGetPatch(){
		StartCoroutine (SendClientGetPatch());
    }

	IEnumerator SendClientGetPatch(){
		patchFileSuccess = false;
		string pf = AS_PatchListClass.GetPlatformPath ();
		string LanguagePath = AS_Define.GetLocalizationPath ();
		string FileName = "AS_Patch" + LanguagePath + pf + ".json";
		
		AS_ClientImageLoader command = new AS_ClientImageLoader ();
		command.Execute ("/", FileName );
		
		do {
			yield return null;
			if( command.IsTimeout()) {
				// ダウンロードエラー(リトライ動作に)
				
				AS_ConnectingMsgClass.Show();
				// On timeout, shows the reconnect prompt and ends this attempt. DownLoadPatchList
				// keeps waiting until a retry sets patchFileSuccess.
				AS_ConnectingMsgClass.ReConnecting( ClientGetPatch, CancelButtonClick );
				yield break;
			}
		} while( !command.CheckReply());
		
		if( command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientGetPatch, CancelButtonClick );
		}else{
			if( command.result) {
				patchFileSuccess = true;
			} else {
                // A failed reply leaves patchFileSuccess false, so DownLoadPatchList waits until
                // the dialog's cancel leaves the scene.
                AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, false);
				yield break;
			}
		}
	}

    /// <summary>
    /// Waits for the patch list, the character table and a loaded source, then has
    /// MS_DownLoadPatchClass build the download list and picks the next step.
    /// </summary>
    IEnumerator CheckFile() {
        while (!patchLoaded) {
            yield return null;
        }

        while (AS_CharacterTable.Instance == null || !AS_CharacterTable.Instance.loaded) {
            yield return null;
        }

        // Waits at least two more frames before checking the patch source.
        yield return null;

        do {
            yield return null;
        } while (AS_PatchListClass.Instance == null || !AS_PatchListClass.Instance.loadedSource);
		
		transform.Find("ValiLayer").gameObject.SetActive(false);

        if (isDebug) {
            //debugなので、アップデートをスキップします。

            AS_MessageDialogClass.Show("Skip Update?", () => { Application.LoadLevel("AS_NewGameScene"); }, null, true);

            // Blocks while the Skip Update dialog is open. Declining falls through to the normal
            // download.
            while (AS_MessageDialogClass.instance.gameObject.activeSelf) {
                yield return null;
            }
        }
		
        MS_DownLoadPatchClass com = gameObject.GetComponent<MS_DownLoadPatchClass>();
        // Reuses an existing component or adds one. ClientLoadPatch later fetches it with
        // GetComponent alone.
        if (com == null) com = gameObject.AddComponent<MS_DownLoadPatchClass>();
        com.DebugText = DebugText;
        com.DownLoadTutorial();

        while (!com.isBuildList) {
            yield return null;
        }

        // With nothing to download, the scene is chosen directly. NEW_GAME and BATTLE have their
        // own scenes, and anything else goes to the home scene.
        if (com.downLoadTotal > 0) {
            StartButton();
            StartCoroutine(miniDrama());
        } else if (AS_GlobalData.Instance.nextScene == AS_NextScene.NEW_GAME) {
            Application.LoadLevel("AS_NewGameScene");
        } else if (AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE) {
            Application.LoadLevel("AS_BattleScene");
        } else {
            Application.LoadLevel("AS_HomeScene");
        }

    }


    /// <summary>
    /// Cycles the label every second through message, then one, two and three dots. For example,
    /// the fifth tick (i = 4) shows the plain message again.
    /// </summary>
    IEnumerator MessageEffect(){

        int i = 0;
        while (true){
            yield return new WaitForSeconds(1f);
            if(i % 4 == 0){
                DownLoadText.text = message;
            }else if(i % 4 == 1){
                DownLoadText.text = message + " ‧";
            }else if(i % 4 == 2){
                DownLoadText.text = message + " ‧‧";
            }else if(i % 4 == 3){
                DownLoadText.text = message + " ‧‧‧";
            }

            i++;
        }
    }



    IEnumerator ClientLoadPatch() {
        // Keeps the device awake and the app running in the background during the download. Both
        // are restored before the scene change.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;
        UpdateBar(0.0f);
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_01_UI");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_02_GameData");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_03_CharBox");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_04_QuestLayer");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_05_BattleChar");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_06_ZoneMap");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_07_CharFull");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_08_QuestIcon");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_09_CutInNew");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_10_BGM");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_11_BattleBG");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_12_Voice");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_13_Event");
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_14_Other");
        
        MS_DownLoadPatchClass com = gameObject.GetComponent<MS_DownLoadPatchClass>();
		
        // With zero total the loop is skipped, which avoids dividing by zero.
        if (com.downLoadTotal > 0) {
            int downLoadCount = 0;

            do {
                yield return null;

                // Redraws only when the count changes. For example, 30 of 120 gives 0.25, shown as
                // "25.0%" with a bar cover x scale of 0.75.
                if (downLoadCount != com.downLoadCount) {
                    downLoadCount = com.downLoadCount;
                    float percentage = (float)com.downLoadCount / (float)com.downLoadTotal;
                    TextMeshCount.text = (percentage * 100.0f).ToString("F1") + "%";
                    UpdateBar(percentage);
                }
            } while (com.downLoadCount < com.downLoadTotal);

            // Forces the display to exactly 100% once the count reaches the total.
            TextMeshCount.text = (100.0f).ToString("F1") + "%";
            UpdateBar(1.0f);
        }

        Resources.UnloadUnusedAssets();
        yield return null;
        DebugText.text = "download: complete";
        DownLoadText.text = message = string.Empty;
        Vector3 v = DownLoadText.transform.localPosition;
        v.x = StringCommand.GetLimit(message) * -15.0f;
        DownLoadText.transform.localPosition = v;

        yield return new WaitForSeconds(0.5f);

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        Application.runInBackground = false;
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "2_F_13_FinishedAll");

        if (AS_GlobalData.Instance.nextScene == AS_NextScene.NEW_GAME) {
            Application.LoadLevel("AS_NewGameScene");
        } else if (AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE) {
            Application.LoadLevel("AS_BattleScene");
        } else {
            Application.LoadLevel("AS_HomeScene");
        }
    }
    

    void UpdateBar(float percentage)
    {
        // A percentage of 0.4 gives x scale 0.6, leaving 40% of the bar uncovered.
        BarCover.transform.localScale = new Vector3((1.0f-percentage), 1.0f, 1.0f);
    }

    public void StartButton()
    {
        transform.Find("DownLoad").gameObject.SetActive(true);
        transform.Find("StartLayer").GetComponent<UIFadeInOut>().ScaleHideEffect(false);
        // Started by name because RetryButton's StopCoroutine(string) can only stop a coroutine
        // started by name.
        StartCoroutine("ClientLoadPatch");
        // StartGame only waits one frame.
        StartCoroutine(StartGame());
    }

    public void RetryButton()
    {
        FailLayer.SetActive(false);
        FailLayer.GetComponent<UIFadeInOut>().ScaleHideEffect(false);
        // Stops any running download display before restarting it from 0%.
        StopCoroutine("ClientLoadPatch");
        StartCoroutine("ClientLoadPatch");
    }

    public void CancelButton()
    {
		FailLayer.SetActive (false);
		transform.Find("CompleteLayer").gameObject.SetActive(false);
        Application.LoadLevel("AS_TitleScene");
    }

    public void AttacButton()
    {
    }
    
    IEnumerator StartGame()
    {

        yield return null;

    }

    IEnumerator miniDrama()
    {
        // Overwritten below by the loaded character.
        GameObject charPrefab = new GameObject();

        bundleLoader.LoadAndResolvingAlias(6);
        do
        {
            yield return null;
        } while (!bundleLoader.Loaded);

        charPrefab = bundleLoader.newChar;
        // Reset only after newChar has been taken from the loader.
        bundleLoader.Reset();

        GameObject MiniGame = transform.Find("MiniGame").gameObject;
        MiniGame.SetActive(true);

        // Parents the character under MiniGame, then places, scales and freezes it, with the Run
        // animation playing while it moves.
        charPrefab.transform.parent = MiniGame.transform;
        charPrefab.transform.localPosition = new Vector3(700, 55, 0);
        charPrefab.transform.localScale = new Vector3(45, 45, 0);

        charPrefab.GetComponent<SphereCollider>().enabled = false;
        charPrefab.GetComponent<CharacterBillboard>().Enable(false);
        charPrefab.GetComponent<Animation>().Play("Run");

        yield return new WaitForSeconds(0.75f);

        UIFadeInOut fade = charPrefab.AddComponent<UIFadeInOut>();
        fade.MoveEffect(700, 225, 2000, false);

        // Waits for the move effect to finish, pauses half a second, then switches to Stand and
        // enables MiniGame's Animator.
        while (!fade.IsMoveEnd())
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        charPrefab.GetComponent<Animation>().Play("Stand");

        MiniGame.GetComponent<Animator>().enabled = true;
    }

    void DebugButton01()
    {
        // Once unlocked (step = length), further presses are ignored.
        if (debugSetp < debugCode.Length)
        {
            // A correct press advances, and a wrong one restarts from zero. For example, pressing
            // 01 twice leaves the step at 0, because the second press expects 02.
            debugSetp = (debugCode[debugSetp] == 0) ? debugSetp + 1 : 0;

            if (debugSetp == debugCode.Length)
            {
                DebugText.gameObject.SetActive(true);
            }
        }
    }

    void DebugButton02()
    {
        if (debugSetp < debugCode.Length)
        {
            debugSetp = (debugCode[debugSetp] == 1) ? debugSetp + 1 : 0;

            if (debugSetp == debugCode.Length)
            {
                DebugText.gameObject.SetActive(true);
            }
        }
    }
}
