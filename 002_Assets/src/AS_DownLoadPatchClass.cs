/*
 * Runs the patch download scene. Start waits for the character and patch-list tables, then shows a
 * start prompt. StartButton runs ClientLoadPatch and, alongside it, a tap-for-score mini game.
 * ClientLoadPatch has an MS_DownLoadPatchClass component fetch files and drives a progress bar
 * from its counters. It then times asset-bundle loads to set AS_GlobalData.LoadFromCache, reloads
 * the game tables and waits for each one before showing the completion layer. The mini game's
 * TotalScore can become a money reward that OKButton sends to the server before returning to the
 * title scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//*****************************************************************************
//  Class AS_DownLoadPatchClass
//*****************************************************************************
public class AS_DownLoadPatchClass : MonoBehaviour
{
    /// <summary>
    /// Set in Start from the build and debug flags in AS_GlobalData. When true, CheckFile offers to
    /// skip the update.
    /// </summary>
    public bool isDebug = false;

    UnityEngine.TextMesh DebugText;
    GameObject BarCover;
    tk2dTextMesh TextMeshCount;
    TextMesh DownLoadText;
    TextMesh MaxText;
    TextMesh RewardText;
    /// <summary>
    /// Public and read in Awake, so it must be assigned on the object before Awake runs. Start
    /// shows it only when a mini-game reward is pending.
    /// </summary>
    public GameObject RewardLayer;
    GameObject FailLayer;

    tk2dSpriteCollectionData CollectionData;

    GameObject MiniGame;

    GameObject Attack;
    GameObject Weapon;

    GameObject Enemy1;
    GameObject Enemy2;
    GameObject PresentEnemy;
    GameObject TreeObj;
    GameObject Grass;
    GameObject Present;
    GameObject Damage;

    List<GameObject> EnemyList = new List<GameObject>();
    List<UIFadeInOut> DamageList = new List<UIFadeInOut>();

    UIFadeInOut PowerUp;

    /// <summary>
    /// Clamped and shown as a percentage by UpdateCount.
    /// </summary>
    int fileCount = 0;
    int GroupCount = 0;

    bool patchFileVersionSuccess = false;
    bool patchFileSuccess = false;

    bool newPatchList = true;

    /// <summary>
    /// Seconds since the last attack tap. StartGame caps it at 1.0, and AttacButton resets it to 0.
    /// </summary>
    float AttackTime;
    /// <summary>
    /// Index into ScaleScore of the next score threshold. It also drives the score multiplier and
    /// the weapon size.
    /// </summary>
    int CurScale;
    /// <summary>
    /// Base text for the animated status line. MessageEffect reads it every second, so replacing it
    /// changes the animation's text.
    /// </summary>
    string message;

    /// <summary>
    /// Holds at most the 15 most recent lines shown by SetDebugText.
    /// </summary>
    List<string> DebugTextList = new List<string>();

    //*************************************************************************
    //  Function Awake() - 
    //*************************************************************************
    void Awake()
    {
        // The bar cover starts at full width, so no progress is visible. UpdateBar shrinks it as
        // the download advances.
        BarCover = transform.Find("DownLoad/BarCover").gameObject;
        BarCover.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        TextMeshCount = transform.Find("DownLoad/Count").GetComponent<tk2dTextMesh>();
        TextMeshCount.text = "0%";

        // UI
        transform.Find("DownLoad").gameObject.SetActive(false);
        transform.Find("FailLayer").gameObject.SetActive(false);
        transform.Find("ValiLayer").gameObject.SetActive(true);
        FailLayer = transform.Find("FailLayer").gameObject;

        MiniGame = transform.Find("MiniGame").gameObject;

        Attack = MiniGame.transform.Find("Weapon").gameObject;
        Weapon = Attack.transform.Find("Weapon").gameObject;

        Damage = MiniGame.transform.Find("ObjectList/Damage").gameObject;
        PowerUp = MiniGame.transform.Find("PowerUp").GetComponent<UIFadeInOut>();

        ScoreUI = MiniGame.transform.Find("Score").GetComponent<tk2dTextMesh>();

        DebugText = transform.Find("DebugText").GetComponent<TextMesh>();

        DownLoadText = transform.Find("DownLoad/Text").GetComponent<TextMesh>();
        // RewardLayer is read here directly, unlike the children that are found by path.
        MaxText = RewardLayer.transform.Find("MaxText").GetComponent<TextMesh>();
        RewardText = RewardLayer.transform.Find("RewardText").GetComponent<TextMesh>();
    }

    //*************************************************************************
    // Function Start - 
    //*************************************************************************
    void Start()
    {
        // The reward layer follows the pending-reward flag in AS_GlobalData.
        if (AS_GlobalData.Instance.haveMiniGameReward)
            RewardLayer.SetActive(true);
        else
            RewardLayer.SetActive(false);

        // For Localization // Init Directory
        string FilePath = Application.persistentDataPath + "/" + AS_Define.GetLocalizationPath();
        // CreateDirectory does nothing if the folder already exists, so this is harmless on later
        // runs. The localized UI folder is created under it.
        System.IO.Directory.CreateDirectory(FilePath);
        FilePath += "/UI";
        System.IO.Directory.CreateDirectory(FilePath); 

        // Message text

        transform.Find("StartLayer/Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9), 16);
        transform.Find("FailLayer/Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(10), 16);
        transform.Find("CompleteLayer/Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(11), 16);

        // The status text is shifted left by 15 units per unit of StringCommand.GetLimit(message).
        // A value of 8 puts it at x = -120.
        DownLoadText.text = message = ST.sys(13);
        Vector3 _v = DownLoadText.transform.localPosition;
        _v.x = StringCommand.GetLimit(message) * -15.0f;
        DownLoadText.transform.localPosition = _v;

        if (AS_GlobalData.Instance.haveMiniGameReward)
        {
            MaxText.text = StringCommand.LimitMultiLine(ST.sys(19), 16);
            rewardStr = StringCommand.LimitMultiLine(ST.sys(20), 16);
            // money is still 0 here, so the reward line first reads as 0000000 until AttacButton
            // updates it.
            RewardText.text = string.Format(rewardStr, money.ToString().PadLeft(7, '0'));
        }
        else
        {
            MaxText.text = string.Empty;
            RewardText.text = string.Empty;
        }

        // CheckFile waits for tables loaded elsewhere before it shows the start prompt.
        StartCoroutine(CheckFile());

        // Debug mode is on if any one of these is set: a debug build, a debug flag, or a non-empty
        // debug server path or notice.
        bool debugLog = UnityEngine.Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || (AS_GlobalData.Instance.debugServerPath != string.Empty) || (AS_GlobalData.Instance.debugNotice != string.Empty) || AS_GlobalData.Instance.isShowBattleDebugPanel;
        DebugText.gameObject.SetActive(debugLog);
        isDebug = debugLog;

        StartCoroutine(LoadCollectionData());
    }

    //*************************************************************************
    //  Function LoadCollectionData() - 
    //*************************************************************************
    IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader;
        // Loads the localized sprite collection for the download UI and polls until it is loaded.
        // The data is kept before Reset is called on the loader.
        loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath() + "/UI/DownloadTextSpriteCollection", false);
        while (!loader.Loaded) {
            yield return null;
        }

        CollectionData = loader.Data;
        loader.Reset ();

        // If the collection failed to load, the button text sprites are left as they are.
        if (CollectionData != null) {
            // FailLayer
            AS_EditorSetSprite.SetSprite (this.gameObject, "FailLayer/TryAgainButton/ButtonGraphic/Text", CollectionData);
            // StartLayer
            AS_EditorSetSprite.SetSprite (this.gameObject, "StartLayer/StartButton/ButtonGraphic/Text", CollectionData);
            
            // MiniGame
            tk2dSlicedSprite slice = transform.Find ("MiniGame/Weapon/Weapon").GetComponent<tk2dSlicedSprite> ();
            // Swaps the weapon sprite to the same-named sprite in the localized collection.
            slice.SetSprite (CollectionData, slice.CurrentSprite.name);
        }

        // A second collection, for shared button text, is loaded through the same loader variable.
        loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
        while (!loader.Loaded) {
            yield return null;
        }
        if (loader.Data != null) {
            AS_EditorSetSprite.SetSprite (this.gameObject, "FailLayer/CancelButton/ButtonGraphic/Text", loader.Data);
            AS_EditorSetSprite.SetSprite (this.gameObject, "CompleteLayer/EndButton/ButtonGraphic/Text", loader.Data);
        }

        loader.Reset ();
    }

    //*************************************************************************
    //  Function CheckFile() - 
    //*************************************************************************
    IEnumerator CheckFile()
    {
        // Each do-while yields at least one frame before testing its condition. The condition also
        // covers the case where the singleton does not exist yet.
        do
            yield return null;
        while ((AS_CharacterTable.Instance == null) || (!AS_CharacterTable.Instance.loaded));

        do
            yield return null;
        while ((AS_PatchListClass.Instance == null) || (!AS_PatchListClass.Instance.loadedSource));

        // In debug builds the dialog lets the tester jump straight to the home scene. The
        // coroutine waits until the dialog closes, then shows the start prompt as usual.
        if (isDebug) {
            AS_MessageDialogClass.Show("Skip Update?",
                delegate () {
					Application.LoadLevel ("AS_HomeScene");
                }, null, true);

            while (AS_MessageDialogClass.instance.gameObject.activeSelf)
                yield return null;
        }

        // Replaces the validation layer with the start prompt. Download begins only when
        // StartButton is pressed.
        transform.Find ("ValiLayer").gameObject.SetActive (false);
        transform.Find ("StartLayer").gameObject.SetActive (true);
        transform.Find("StartLayer").GetComponent<UIFadeInOut>().ScaleEffect(0.1f, true);

        StartCoroutine (MessageEffect());
    }

    //*************************************************************************
    //  Function MessageEffect() - 
    //*************************************************************************
    IEnumerator MessageEffect()
    {
        // Every second, appends zero to three dots to message, cycling 0,1,2,3. At index 6, for
        // example, 6 % 4 = 2, so two dots are shown. The loop never ends.
        int index = 0;
        while (true) {
            yield return new WaitForSeconds(1.0f);
            if (index % 4 == 0)
                DownLoadText.text = message;
            else if (index % 4 == 1)
                DownLoadText.text = message + " ‧";
            else if (index % 4 == 2)
                DownLoadText.text = message + " ‧‧";
            else if (index % 4 == 3)
                DownLoadText.text = message + " ‧‧‧";

            ++index;
        }
    }

    //*************************************************************************
    //  Function ClientLoadPatch() - 
    //*************************************************************************
    public static bool downLoadAll = false; // debug
    /// <summary>
    /// Started and stopped by name, so that RetryButton can restart it. It keeps the screen awake
    /// while it runs and restores the setting at the end.
    /// </summary>
    IEnumerator ClientLoadPatch()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;

        UIFadeInOut fio = transform.Find("StartLayer").GetComponent<UIFadeInOut>();
        // Waits until the start prompt's hide effect has finished before the progress bar appears.
        do
            yield return null;
        while (!fio.IsScaleHideEnd());

        UpdateBar(0.0f);

        // Reuses a download component if one is already present, as after a retry, and adds one
        // otherwise.
        MS_DownLoadPatchClass c = this.gameObject.GetComponent<MS_DownLoadPatchClass>();
        if (c == null)
            c = this.gameObject.AddComponent<MS_DownLoadPatchClass>();
        
        c.DebugText = DebugText;
        // Appends the note only once, even when the coroutine is restarted.
        if ((DebugText != null) && (DebugText.text.IndexOf("check file list") == -1))
            DebugText.text += "\ncheck file list";

        if (downLoadAll) {
            c.DownLoadAll();
        }
        else {
            c.DownLoadAllMini ();
        }

        downLoadAll = false;

        int count = 0;
        // The totals are only meaningful after the download component has built its file list.
        while (!c.isBuildList)
            yield return null;

        DateTime TimeNow = DateTime.Now;
        // When there is nothing to download, progress and waiting are skipped entirely.
        if (c.downLoadTotal > 0)
        {
            int oldCount = 0;
            do
            {
                if (oldCount != c.downLoadCount)
                {
                    // The progress is the ratio of finished files to the total. For 37 of 200
                    // files that is 0.185, shown as "18.5%", and the bar cover shrinks to 0.815.
                    float percentage = (float)c.downLoadCount / (float)c.downLoadTotal;
                    TextMeshCount.text = (percentage * 100.0f).ToString("F1") + "%";
                    UpdateBar(percentage);
                }
                yield return null;
            }
            while (c.downLoadCount < c.downLoadTotal);

            // Forces a final 100.0% display once the count reaches the total.
            TextMeshCount.text = (100.0f).ToString("F1") + "%";
            UpdateBar(1.0f);
        }

        yield return null;

        TimeSpan ts = DateTime.Now - TimeNow;
        AS_Log.Log("# Download Patch Time " + ts.TotalSeconds.ToString("F1"));

        yield return null;

        // Switches the status text to the next message and re-centres it the same way as in Start.
        DownLoadText.text = message = ST.sys(14);
        Vector3 _v = DownLoadText.transform.localPosition;
        _v.x = StringCommand.GetLimit(message) * -15.0f;
        DownLoadText.transform.localPosition = _v;

        yield return new WaitForSeconds(0.5f);

        // --------------------------------------------------------------------
 
        yield return StartCoroutine(CheckLoadingSpeed());

        yield return new WaitForSeconds(0.1f);

        // Starts reloading every table. The loops below then poll each table's loaded flag in a
        // fixed order and log its completion.
        ReloadGameData();

        // wait for loading complete
        do
            yield return null;
        while (!AS_CharacterTable.Instance.loaded);
        SetDebugText("Character complete");

        do
            yield return null;
        while (!AS_StringTable.Instance.loaded);
        SetDebugText("String complete");

        do
            yield return null;
        while (!AS_LevelTable.Instance.loaded);
        SetDebugText("Level complete");

        do
            yield return null;
        while (!AS_CharacterFullPosTable.Instance.loaded);
        SetDebugText("FullPos complete");

        do
            yield return null;
        while (!AS_QuestInfoTable.Instance.loaded);
        SetDebugText("Quest complete");

        do
            yield return null;
        while (!AS_SkillTable.Instance.loaded);
        SetDebugText("Skill complete");

        do
            yield return null;
        while (!AS_SyncRateTable.instance.loaded);
        SetDebugText("SyncRate complete");

        do
            yield return null;
        while (!AS_EvolveTable.instance.loaded);
        SetDebugText("Evolve complete");


        do
            yield return null;
        while (!AS_ShopDefine.instance.loaded);
        SetDebugText("Shop complete");

        do
			yield return null;
        while(!AS_ItemDataDefine.GetInstance().loaded);
        SetDebugText("Item complete");
        
        // Each optional group is awaited only when its feature flag is set, as in ReloadGameData.
        if (AS_GlobalData.Instance.achievementEnabled) {
			do
				yield return null;
			while(!AS_AchievementsTable.instance.loaded);
			SetDebugText("achievements complete");
        }

        if (AS_GlobalData.Instance.giftExchangeEnabled) {
			do
				yield return null;
			while(!AS_GiftExchangeTable.instance.loaded);
			SetDebugText("Gift Exchange complete");
        }

        if (AS_GlobalData.Instance.TicTacToeEnabled) {
            do
                yield return null;
            while(!AS_TicTacToeTable.Instance.loaded);
            SetDebugText("TicTacToe complete");
        }

        if (AS_GlobalData.Instance.newExploreEnabled) {
            do
                yield return null;
            while (!MS_Explore2Table.Instance ().loaded);
            SetDebugText ("Explore2Table complete");

            do
                yield return null;
            while (!MS_Explore2ItemPoolTable.Instance ().loaded);
            SetDebugText ("Explore2ItemPoolTable complete");

            do
                yield return null;
            while (!MS_ExploreSkillTable.Instance.loaded);
            SetDebugText ("ExploreSkillTable complete");
        }

        if (AS_GlobalData.Instance.charHeartEnabled) {
            do
                yield return null;
            while (!MS_CharHeartSettingTable.Instance.loaded);
            SetDebugText ("char Heart complete");
        }
        if (AS_GlobalData.Instance.charWeaponEnabled) {
            do
                yield return null;
            while (!MS_WeaponLevelTable.Instance ().loaded);
            do
                yield return null;
            while (!MS_WeaponTable.Instance ().loaded);
            SetDebugText ("char weapon complete");
        }
        if (AS_GlobalData.Instance.smeltingEnabled) {
            do
                yield return null;
            while (!MS_SmeltingItemTable.Instance ().loaded);
            do
                yield return null;
            while (!MS_SmeltingLevelTable.Instance ().loaded);
            do
                yield return null;
            while (!MS_SmeltingPoolTable.Instance ().loaded);
            SetDebugText ("Smelting complete");
        }
        if (AS_GlobalData.Instance.airshipEnabled) {
            do
                yield return null;
            while (!AS_AirShipDefine.Instance().loaded);
            do
                yield return null;
            while (!AS_AirShipDeviceTable.Instance().loaded);
            do
                yield return null;
            while (!AS_AirShipSkillTable.Instance().loaded);
            do
                yield return null;
            while (!AS_AirshipQuestTable.Instance().loaded);
            do
                yield return null;
            while (!AS_AirShipEnemyTable.Instance().loaded);
            do
                yield return null;
            while (!AS_AirShipWorldBossTable.Instance().loaded);
            SetDebugText ("airship complete");
        }
        // Shows the completion prompt, whose buttons leave the scene.
        transform.Find ("CompleteLayer").gameObject.SetActive (true);
        transform.Find ("CompleteLayer").GetComponent<UIFadeInOut> ().ScaleEffect (0.1f, true);
        // -2 is the value of SleepTimeout.SystemSetting, which hands screen dimming back to the
        // device. Background running is also switched off again.
        Screen.sleepTimeout = -2;
        Application.runInBackground = false;
    }

    //*************************************************************************
    //  Function UpdateCount() - 
    //*************************************************************************
    void UpdateCount()
    {
        // The totals are fixed at 1, so the counters are clamped to at most 1. fileCount = 1
        // displays "100.0% 1/1".
        int FileCount = 1;
        int groupCount = 1;

        if (FileCount > 0)
        {
            if (fileCount > FileCount)
                fileCount = FileCount;

            if (GroupCount > groupCount)
                GroupCount = groupCount;

            TextMeshCount.text = (((float)(fileCount * 100) / (float)FileCount).ToString("F1") + "% " + GroupCount + "/" + groupCount);
        }
    }

    //*************************************************************************
    //  Function UpdateBar(float percentage) - 
    //*************************************************************************
    void UpdateBar(float percentage)
    {
        // The cover's x scale is the part not yet done. At 0.25 progress it is scaled to 0.75.
        BarCover.transform.localScale = new Vector3(1.0f - percentage, 1.0f, 1.0f);
    }

    //*************************************************************************
    //  Function StartButton() - 
    //*************************************************************************
    public void StartButton()
    {
        // Only the first run sends the tutorial statistics event and marks the first login after
        // the tutorial.
        if (AS_GlobalData.Instance.firstDownloadPatch) {
            AS_GlobalData.Instance.firstDownloadPatch = false;
            AS_Statistics.SendEvent (AS_StatisticsType.BOTH, "tutorialphase44");	
            AS_GlobalData.Instance.firstLoginAfterTutorial = true;
        }
        transform.Find("DownLoad").gameObject.SetActive(true);
        transform.Find("StartLayer").GetComponent<UIFadeInOut>().ScaleHideEffect(false);
        // Started by string name so that StopCoroutine("ClientLoadPatch") in RetryButton can stop
        // it. The mini game starts alongside it.
        StartCoroutine("ClientLoadPatch");

        StartCoroutine (StartGame());
    }

    //*************************************************************************
    //  Function RetryButton() - 
    //*************************************************************************
    public void RetryButton()
    {
        FailLayer.SetActive(false);
        FailLayer.GetComponent<UIFadeInOut>().ScaleHideEffect(false);

        // Stops the running download coroutine before starting a fresh one. The new run reuses the
        // existing MS_DownLoadPatchClass component.
        StopCoroutine("ClientLoadPatch");
        StartCoroutine("ClientLoadPatch");
    }

    //*************************************************************************
    //  Function CancelButton() - 
    //*************************************************************************
    public void CancelButton()
    {
        FailLayer.SetActive(false);
        transform.Find("CompleteLayer").gameObject.SetActive(false);

        // Clears the debug full-download request so it does not carry over to the next visit.
        downLoadAll = false;

        Application.LoadLevel("AS_TitleScene");
    }

    //*************************************************************************
    //  Function OKButton() - 
    //*************************************************************************
    public void OKButton()
    {
        transform.Find("FailLayer").gameObject.SetActive(false);
        transform.Find("CompleteLayer").gameObject.SetActive(false);

        // The flag is cleared before sending, so the reward is requested once per pending reward.
        if (AS_GlobalData.Instance.haveMiniGameReward) {
            AS_GlobalData.Instance.haveMiniGameReward = false;
            ClientMiniGameScore ();
        }

        Application.LoadLevel("AS_TitleScene");
    }

    //*************************************************************************
    // Function ReloadGameData - 
    //*************************************************************************
    void ReloadGameData()
    {
        // Reload or Reset is called on each table singleton. Tables behind feature flags are only
        // touched when their flag is set.
        AS_GlobalData.Instance.tipsWait = false;
        AS_Log.Log("===== Reload of Game Data =====");
        AS_CharacterTable.Instance.Reload();
        AS_StringTable.Instance.Reload();
        AS_CharacterFullPosTable.Instance.Reload();
        AS_QuestInfoTable.Instance.Reload();
        AS_PointEventTableClass.Instance.Reset();
        AS_RaidEventTableClass.Instance.Reset();

		AS_LevelTable.Instance.Reload();
		AS_SkillTable.Instance.Reload();
		AS_SyncRateTable.instance.Reload();
		AS_EvolveTable.instance.Reload();
		
		AS_ShopDefine.instance.Reload();
        AS_ItemDataDefine.GetInstance().Reload();
        AS_SkillTerrainExchangeTable.instance.Reload();
        AS_ChainSkillFactorTable.Instance.Reload();
        AS_AlchemyDefine.Instance.Reload();
        AS_PlayerRankTable.Instance.Reload();
        AS_HitDropTable.Instance.Reload();
        
        if (AS_GlobalData.Instance.achievementEnabled)
			AS_AchievementsTable.instance.Reload();

        if (AS_GlobalData.Instance.giftExchangeEnabled)
			AS_GiftExchangeTable.instance.Reload();

        if (AS_GlobalData.Instance.giftExchangeEnabled2)
            MS_GiftExchangeTable.instance.Reload();

        AS_TerrainStateTable.Instance.Reload();

		AS_AbilityTable.Instance.Reset();
		AS_ActionTable.Instance.Reset();
		AS_BattleBodyEffectTable.Instance.Reset();
		AS_EnemyTable.Instance.Reset();

        if (AS_GlobalData.Instance.TicTacToeEnabled)
            AS_TicTacToeTable.Instance.Reset();

        if (AS_GlobalData.Instance.newExploreEnabled) {
            MS_Explore2Table.Instance ().Reload ();
            MS_Explore2ItemPoolTable.Instance ().Reload ();
            MS_ExploreSkillTable.Instance.Reload ();
        }

        // Each optional group has its own try block. An exception in one group is logged and the
        // later groups still reload, but it skips the rest of that group's calls.
        try{
            if (AS_GlobalData.Instance.charWeaponEnabled) {
                MS_WeaponLevelTable.Instance().Reload();
                MS_WeaponTable.Instance().Reload();
            }
        }
        catch (System.Exception e)
        {
            AS_Log.Error ("#error reload Weapon " + e);
        }
        try{
            if (AS_GlobalData.Instance.smeltingEnabled) {
                MS_SmeltingItemTable.Instance().Reload();
                MS_SmeltingLevelTable.Instance().Reload();
                MS_SmeltingPoolTable.Instance().Reload();
            }
        }
        catch (System.Exception e)
        {
            AS_Log.Error ("#error reload smelting " + e);
        }
        try {
            if (AS_GlobalData.Instance.charHeartEnabled) {
                MS_CharHeartSettingTable.Instance.Reload ();
                MS_CharDramaStringTable.Instance.Reload ();
                MS_CharDramaTable.Instance.Reload ();
            }
        }
        catch (System.Exception e)
        {
            AS_Log.Error ("#error reload charHeart " + e);
        }

		try {
			if (AS_GlobalData.Instance.airshipEnabled) {
				AS_AirShipDeviceTable.Instance().Reload();
				AS_AirShipSkillTable.Instance().Reload();
				AS_AirshipQuestTable.Instance().Reload();
				AS_AirShipDefine.Instance().Reload();
			}
		}
		catch (System.Exception e)
		{
			AS_Log.Error ("#error reload airship " + e);
		}
    }

    /// <summary>
    /// Total score thresholds for the six weapon levels. Passing ScaleScore[CurScale] raises
    /// CurScale by one.
    /// </summary>
    int[] ScaleScore = new int[]{200, 1000, 5000, 10000, 50000, 100000};
    	
    int TotalScore;
    tk2dTextMesh ScoreUI;

    int money;

    string rewardStr;
    public void AttacButton()
    {
        // Deactivating and then reactivating the attack object runs its components' OnDisable and
        // OnEnable again, restarting whatever they play on enable.
        Attack.SetActive(false);
        Attack.SetActive(true);

        GameObject scoreObj = null;
        // Reuses the first damage popup whose move has ended. A new one is cloned from the Damage
        // template only when none is free.
        for (int i = 0; i < DamageList.Count; ++i)
        {
            if (DamageList[i].IsMoveEnd())
            {
                scoreObj = DamageList[i].gameObject;
                break;
            }
        }

        if (scoreObj == null)
        {
            scoreObj = Instantiate(Damage) as GameObject;
            DamageList.Add(scoreObj.GetComponent<UIFadeInOut>());
        }

        // The random offsets vary the popup path. Random.Range with int arguments excludes the
        // upper bound, so -20..19 and -30..29.
        scoreObj.GetComponent<UIFadeInOut>().MoveEffectV(80 + UnityEngine.Random.Range(-20, 20), 300 + UnityEngine.Random.Range(-30, 30), 1500.0f, false);
        scoreObj.SetActive(true);

        scoreObj.transform.parent = MiniGame.transform;
        scoreObj.transform.localPosition = new Vector3(-120 + UnityEngine.Random.Range(-30, 15), 0, 0);

        // Faster taps score more. With AttackTime 0.25 the base is 10 + 0.75 × 20 = 25; at the cap
        // of 1.0 it is 10.
        int v = AttackTime > 1.0f ? 10 : (int)(10 + ((1.0f - AttackTime) * 20.0f));
        // Multiplied by 1 + CurScale². At CurScale 2, 25 × 5 = 125. At the top level, 6, the
        // factor is 37.
        v = (int)(v * (1.0f + CurScale * CurScale));
        scoreObj.GetComponent<tk2dTextMesh>().text = v.ToString();

        TotalScore += v;
        ScoreUI.text = "SCORE " + TotalScore.ToString().PadLeft(8, '0');

        if (AS_GlobalData.Instance.haveMiniGameReward)
        {
            int MaxMoney = 1000000;
            // The reward is a third of the total, using integer division, capped at 1,000,000. For
            // example, TotalScore 3,500 gives 1,166.
            money = TotalScore / 3;

            if (money > MaxMoney)
                money = MaxMoney;
            
            RewardText.text = string.Format(rewardStr, money.ToString().PadLeft(7, '0'));
        }

        AttackTime = 0.0f;

        // The bounds check stops CurScale at ScaleScore.Length. One tap can raise it by at most
        // one level, even if the score jumps past several thresholds.
        if (CurScale < ScaleScore.Length && TotalScore > ScaleScore[CurScale])
        {
            ++CurScale;
            // The weapon grows by 0.6 per level. At level 3 it is scaled 2.8.
            float s = 1.0f + 0.6f * CurScale;
            Weapon.GetComponent<tk2dSlicedSprite>().scale = new Vector3(s, s, 1);
            Weapon.GetComponent<UIFadeInOut>().ScaleEffect(0.7f, 1.1f, 5.0f, false);

            PowerUp.gameObject.SetActive(true);
            PowerUp.MoveEffectV(160, 300, 1000, false);
        }
    }

    /// <summary>
    /// Runs for the life of this object. Each frame it advances AttackTime, capped at 1 second, and
    /// hides damage popups and the power-up label once their move effects end.
    /// </summary>
    IEnumerator StartGame()
    {
        MiniGame.SetActive(true);

        while (true)
        {
            AttackTime += Time.deltaTime;
            if (AttackTime > 1.0f)
                AttackTime = 1.0f;

            for (int i = 0; i < DamageList.Count; ++i)
            {
                if (DamageList[i].IsMoveEnd())
                {
                    DamageList[i].gameObject.SetActive(false);
                }
            }

            if (PowerUp.gameObject.activeSelf && PowerUp.IsMoveEnd())
            {
                PowerUp.gameObject.SetActive(false);
            }

            yield return null;
        }

    }

    /// <summary>
    /// Times three loads of the same CharBox(3) bundle. The first runs with LoadFromCache set after
    /// clearing Unity's bundle cache (sec). The second runs with it set again after unloading
    /// unused assets (sec2). The third runs with it off (sec3).
    /// </summary>
    IEnumerator CheckLoadingSpeed() {
        Caching.CleanCache ();

        AS_AssetsBundleLoaderClass abl = this.gameObject.GetComponent<AS_AssetsBundleLoaderClass> ();
        if (abl == null) {
            abl = this.gameObject.AddComponent<AS_AssetsBundleLoaderClass> ();
        }

        // clear cache
        AS_GlobalData.Instance.LoadFromCache = true;
        DateTime TimeNow;

        TimeNow = DateTime.Now;
        abl.Reset ();
        abl.CharBox (3);

        while (!abl.Loaded) {
            yield return null; 
        }

        DateTime TimeNow2 = DateTime.Now;
        float sec = (float)(TimeNow2 - TimeNow).TotalSeconds;


        abl.Reset ();
        // use cache
        Resources.UnloadUnusedAssets ();

        yield return new WaitForSeconds (0.75f);

        TimeNow = DateTime.Now;
        abl.Reset ();
        abl.CharBox (3);

        while (!abl.Loaded) {
            yield return null; 
        }

        TimeNow2 = DateTime.Now;
        float sec2 = (float)(TimeNow2 - TimeNow).TotalSeconds;

        abl.Reset ();

        yield return null;

        AS_GlobalData.Instance.LoadFromCache = false;
        TimeNow = DateTime.Now;
        abl.Reset ();
        abl.CharBox (3);

        while (!abl.Loaded) {
            yield return null; 
        }

        TimeNow2 = DateTime.Now;
        float sec3 = (float)(TimeNow2 - TimeNow).TotalSeconds;


        // The cached path is kept when the first load took less than 7 times as long as the
        // second. sec 2.0 and sec2 0.5 give 4, so it is true. sec 3.5 and sec2 0.4 give 8.75, so
        // it is false. If both are 0 the ratio is NaN, so it is false.
        AS_GlobalData.Instance.LoadFromCache = ((sec / sec2) < 7.0f);

        SetDebugText ("clear : "+sec + ", cache : " + sec2 + ", www : " + sec3);
    }

    /// <summary>
    /// The unlock sequence is one DebugButton01 press followed by five DebugButton02 presses.
    /// </summary>
    int[] debugCode = new int[]{ 0, 1, 1, 1, 1, 1 };
    int debugSetp = 0;

    // stupid debug ... for Debug Version
    void DebugButton01()
    {
        // A wrong press sends the step back to 0. Once the step reaches the end of the code the
        // debug text is shown, and further presses change nothing.
        if (debugSetp < debugCode.Length)
        {
            debugSetp = debugCode [debugSetp] == 0 ? debugSetp + 1 : 0;
            if (debugSetp == debugCode.Length) {
                DebugText.gameObject.SetActive (true);
            }
        }
    }

    void DebugButton02()
    {
        if (debugSetp < debugCode.Length)
        {
            debugSetp = debugCode [debugSetp] == 1 ? debugSetp + 1 : 0;
            if (debugSetp == debugCode.Length) {
                DebugText.gameObject.SetActive (true);
            }
        }
    }

    /// <summary>
    /// Shows the connecting message before sending. A retry through RedoClientMiniGameScore skips
    /// this, because ReConnecting handles that message.
    /// </summary>
    public void ClientMiniGameScore() {
        AS_ConnectingMsgClass.Show();
        StartCoroutine(SendClientMiniGameScore());
    }

    public void RedoClientMiniGameScore() {
        StartCoroutine(SendClientMiniGameScore());
    }
        
    IEnumerator SendClientMiniGameScore() {
        AS_ClientMiniGameScore command = new AS_ClientMiniGameScore();
        // Sends the current TotalScore, then polls every frame for a reply.
        command.Execute(TotalScore);

        do {
            yield return null;
            // On timeout the coroutine stops and gives ReConnecting a retry callback that starts a
            // new send.
            if (command.IsTimeout()) {
                AS_ConnectingMsgClass.ReConnecting(this.RedoClientMiniGameScore, null);
                yield break;
            }
        } while (!command.CheckReply());
        AS_ConnectingMsgClass.hide();

        // A reply that fails to parse shows the connecting message again and offers the same
        // retry.
        if (command.ParseError()) {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(this.RedoClientMiniGameScore, null);
            yield break;
        }
        if(command.result)
        {
        }
    }

    private string checkLog = string.Empty;
    private void SetDebugText(string str)
    {
        AS_Log.Log(str);
        DebugTextList.Add(str);
        // Drops the oldest entry, so only the 15 newest lines are kept.
        if (DebugTextList.Count > 15)
        {
            DebugTextList.RemoveRange(0, 1);
        }
        // The text is rebuilt from the list each time, with each line preceded by a newline.
        DebugText.text = string.Empty;
        for (int i = 0; i < DebugTextList.Count; i++)
        {
            DebugText.text += "\n" + DebugTextList[i];
        }
    }
}
