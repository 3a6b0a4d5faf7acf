using UnityEngine;
using System.Collections;
using System.IO;
using Facebook.Unity;

public class AS_TitleClass : MonoBehaviour
{
    private static bool IsSetLanguage = false;

    // Layer
    public GameObject TitleLayer;
    public GameObject SystemLayer;
    public GameObject FileRestoreLayer;
    public GameObject BindingCodeLayer;
    public GameObject InheritanceOptionLayer;
    public GameObject LanguageLayer;

    GameObject debugNotice = null;
    GameObject sic = null;
    int oldUID = 0;
    
    GameObject LoadingUIPrefab = null;
    GameObject StartButton = null;
    tk2dTextMesh PlayerID = null;
    bool IsStart = false;
    bool newPlayerCheckServerSuccess = false;
    tk2dSpriteCollectionData CollectionData = null;

    GameObject[] Effect = new GameObject[4];
    UIFadeInOut[] EffectFadeInOut = new UIFadeInOut[4];
    float waiting = 0.5f;
    private string downloadAndroidURL = string.Empty;
    private string downloadIOSURL = string.Empty;

    void Awake()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 45;
        Caching.maximumAvailableDiskSpace = 150 * 1024 * 1024;

        for (int i = 0; i < 4; i++)
        {
            Effect[i] = TitleLayer.transform.Find("Effect" + i).gameObject;
            EffectFadeInOut[i] = Effect[i].GetComponent<UIFadeInOut>();
        }

        LoadingUIPrefab = TitleLayer.transform.Find("LoadingUIPrefab").gameObject;
        StartButton = TitleLayer.transform.Find("StartButton").gameObject;

        PlayerID = GameObject.Find("ASPlayerID").GetComponent<tk2dTextMesh>();

        sic = GameObject.Find("sic");
        sic.SetActive(false);

        debugNotice = GameObject.Find("DebugNotice2");
        debugNotice.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        StartButton.SetActive(false);
        Effect[0].SetActive(false);
        Effect[1].SetActive(false);
        Effect[2].SetActive(false);
        Effect[3].SetActive(false);

		if(AS_ProjectSetting.Instance.localization == AS_Localization.JP)
		{
            GameObject.Find("ASClientVersion").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR_JP;
            GameObject.Find("ASClientVersionShd").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR_JP;
		}
		else
		{
            GameObject.Find("ASClientVersion").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR;
            GameObject.Find("ASClientVersionShd").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR;
		}

        if(!AS_GlobalData.Instance.socialNetworkInit)
        {
            AS_GlobalData.Instance.socialNetworkInit = true;
            FB.Init(SetInit);
            AS_Log.Warning("Init FB");
        }

        StartCoroutine("WaitDataAndStart");
        StartCoroutine(LoadCollectionData());
        Transform logoTransform = TitleLayer.transform.Find("Title");
        if (logoTransform != null)
        {
            if (AS_ProjectSetting.Instance.localization != AS_Localization.JP)
            {
                if (AS_ProjectSetting.Instance.localization == AS_Localization.CHT)
                {
                    logoTransform.GetComponent<tk2dSprite>().SetSprite("GameTitle_Logo");
                }
                else if (AS_ProjectSetting.Instance.localization == AS_Localization.SEA)
                {
                    logoTransform.GetComponent<tk2dSprite>().SetSprite("GameTitle_LogoE");
                }
            }
        }
    }

    IEnumerator LoadCollectionData()
    {
        while (true)
        {
            if (AS_GlobalData.Instance.started) break;
            yield return null;
        }

        var downloader = gameObject.AddComponent<AS_GachaDownloadClass>();
        downloader.DownloadPatchTitleUI();
        while (!downloader.Loaded)
        {
            yield return null;
        }

        var loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
        while (!loader.Loaded)
        {
            yield return null;
        }

        GameObject RescueGo = GameObject.Find("RescueCode");
        if (loader.Data != null)
        {
            if (RescueGo != null)
            {
                AS_EditorSetSprite.SetSprite(RescueGo, "Dialog/OKButton/ButtonGraphic/Text", loader.Data);
            }
            AS_EditorSetSprite.SetSprite(FileRestoreLayer, "OKButton/ButtonGraphic/Text", loader.Data);
            AS_EditorSetSprite.SetSprite(FileRestoreLayer, "CancelButton/ButtonGraphic/Text", loader.Data);
            AS_EditorSetSprite.SetSprite(BindingCodeLayer, "OKButton/ButtonGraphic/Text", loader.Data);
        }

        loader.Reset();
        loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/TitleTextSpriteCollection", false);
        while (!loader.Loaded)
        {
            yield return null;
        }
        CollectionData = loader.Data;
        loader.Reset();

        if (CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(SystemLayer, "InheritanceButton/ButtonGraphic/Sprite", CollectionData);
            AS_EditorSetSprite.SetSprite(SystemLayer, "FileRestoreButton/ButtonGraphic/Sprite", CollectionData);
            AS_EditorSetSprite.SetSprite(SystemLayer, "GetBindingCodeButton/ButtonGraphic/Sprite", CollectionData);
            AS_EditorSetSprite.SetSprite(SystemLayer, "DownloadAllButton/ButtonGraphic/Sprite", CollectionData, "DownloadData_title");
			AS_EditorSetSprite.SetSprite(SystemLayer, "LanguageButton/ButtonGraphic/Sprite", CollectionData, "LanguageButton_title");
            AS_EditorSetSprite.SetSprite(FileRestoreLayer, "BGFrame/Title", CollectionData);
            AS_EditorSetSprite.SetSprite(BindingCodeLayer, "ResetButton/ButtonGraphic/Text", CollectionData);
            AS_EditorSetSprite.SetSprite(TitleLayer, "Anniversary", CollectionData, "as_logo3rd_anniversary");
        }
    }

    private void ImageLoaderCallback(string fileName)
    {
        AS_Log.Log("### TEST load file:" + fileName);
    }

    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    }

    public void StarButtonClick()
    {
        if (AS_GlobalData.Instance.started)
        {
            switch (AS_ProjectSetting.Instance.localization)
            {
			case AS_Localization.JP:
            {
                if (AS_GlobalData.Instance.playerData.UID == 0)
                {
                    AS_DeclarDialogClass.CreateUI();
                    AS_DeclarDialogClass.instance.Show(StartGame);
                }
                else
                {
                    StartGame();
                }
                }
                break;
            default:
                StartGame();
                break;
            }
        }
        else
        {
        }
    }

    public void StartGame()
    {
        StartButton.SetActive(false);
        StartCoroutine(StartEffect());
    }

    IEnumerator StartEffect()
    {
        Effect[0].SetActive(false);
        
        int fxShowIndex = 1;
        Effect[fxShowIndex].SetActive(true);
        Effect[fxShowIndex+1].SetActive(true);
        Effect[fxShowIndex+2].SetActive(true);
        
        EffectFadeInOut[fxShowIndex].ScaleEffect(0f,1.02f,1.6f, false);
        EffectFadeInOut[fxShowIndex+1].ScaleEffect(0.4f,1.02f,1.9f, false);
        EffectFadeInOut[fxShowIndex+2].ScaleEffect(0.8f,1.02f,2.2f, false);
        
        bool endEff = false;
        while (!endEff)
        {
            for (int i = 1; i < 4; i++)
            {
                if (EffectFadeInOut[i].IsScaleEnd())
                {
                    Effect[i].SetActive(false);
                }
            }
            
            if( EffectFadeInOut[1].IsScaleEnd() &&
                EffectFadeInOut[2].IsScaleEnd() &&
                EffectFadeInOut[3].IsScaleEnd())
            {
                endEff = true;
            }
            yield return null;
        }
    
        StartCoroutine("EnterGameOrNewGame");
    }
    
    IEnumerator WaitDataAndStart()
    {
        while (true)
        {
            if (AS_GlobalData.Instance.started) break;
            yield return null;
        }

        // 純json待資料檔
        while (!AS_StringTable.Instance.loaded)
        {
            yield return null;
        }

        AudioListener.volume = AS_GlobalData.Instance.mainVolume;

        AS_GlobalData.Instance.purchaseLogChecked = false;

        PlayerID.text = "ID: " + AS_GlobalData.Instance.playerData.UID;
        oldUID = AS_GlobalData.Instance.playerData.UID;

        RefreshDebugNotice();

        if (AS_GlobalData.Instance.battleSnapshotEnabled)
        {
            string questPredictionPath = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
            if (File.Exists(questPredictionPath))
            {
                while (true)
                {
                    if (AS_StringTable.Instance.loaded) break;
                    yield return null;
                }

                while (CollectionData == null)
                {
                    yield return null;
                }

                ShowRestoreQuestion();
            }
        }

        tk2dUIAudioManager.Instance.Volume(AS_GlobalData.Instance.sfxVolume);
        yield return new WaitForSeconds(0.2f);

        while (CollectionData == null)
        {
            yield return null;
        }

        if(AS_ProjectSetting.Instance.localization != AS_Localization.JP && AS_GlobalData.Instance.playerData.UID == 0 && !IsSetLanguage)
        {
        }

        if (AS_GlobalData.Instance.playerData.UID == 0)
        {
            AS_Log.Log("playerData = 0");
            AS_Log.Log("Check internal save");
            AS_ClientUseRescueCode tmprecovercheck = new AS_ClientUseRescueCode();
            tmprecovercheck.isRecoverSavePath = true;
            tmprecovercheck.ParseRecoverSavePath(AS_RescueCodeClass.GetInternalPath());
            if (tmprecovercheck.RecoverSaveUID > 0)
            {
                AS_Log.Log("Find the internal account. " + tmprecovercheck.RecoverSaveUID + " " + tmprecovercheck.RecoverSavePlayerName);
                // force to copy internal bakup to document folder to make sure the UID in backup file will be cleanup 
                AS_Log.Log("Recover Save Data");
                AS_RescueCodeClass.RecoverSaveData();
            }
        }

        StartButton.SetActive(true);
        Effect[0].SetActive(true);
        LoadingUIPrefab.SetActive(false);
    }

    void RestoreQuest()
    {
        string questPredictionPath = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
        AS_QuestPrediction.Instance.LoadJSONFile(questPredictionPath, AS_GlobalData.Instance.snapshotDecoded);
        if (AS_QuestPrediction.Instance.loaded)
        {
            AS_QuestPrediction.Instance.isSnapshot = true;
            AS_GlobalData.Instance.nextScene = AS_NextScene.PraparationScene;
            Application.LoadLevel("AS_LoadingScene");
        }
    }

    private void ShowRestoreQuestion()
    {
        AS_MessageDialogClass.Show(ST.sys(938),
            RestoreQuest,
            CancelQuest,
            true);
    }

    private void ConfirmCancelQuest()
    {
        DeleteSnapshot();
    }

    private void CancelQuest()
    {
        AS_MessageDialogClass.Show(ST.sys(939),
            ConfirmCancelQuest,
            ShowRestoreQuestion,
            true);
    }

    private void DeleteSnapshot()
    {
        string questPredictionPath = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
        File.Delete(questPredictionPath);

        string snapshotPath = Application.persistentDataPath + AS_BattleMainClass.SNAPSHOT_FILENAME;
        File.Delete(snapshotPath);
    }

    IEnumerator EnterGameOrNewGame()
    {
        yield return null;
        AS_GlobalData.Instance.noticeFlag = false;

        if (AS_GlobalData.Instance.baseLoaded && AS_GlobalData.Instance.playerData.UID != 0)
        {
            AS_GlobalData.Instance.nextScene = AS_NextScene.DownPatchScene;
            Application.LoadLevel("AS_LoadingScene");
        }
        else
        {
            ClientCheckServer();
            while (true)
            {
                if (newPlayerCheckServerSuccess) break;
                yield return null;
            }

            AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "1_StartNewGame");
            AS_GlobalData.Instance.nextScene = AS_NextScene.DownPatchTutorialScene;
            Application.LoadLevel("AS_DownPatchTutorialScene");
        }
    }

    //////////////////////
    public void LoginClick()
    {
        AS_Log.Log("###: LoginClick");
    }

    public void SystemButtonClick()
    {
        if (StartButton.activeSelf == false) return;

        if (SystemLayer != null)
        {
            SystemLayer.SetActive(true);
            SystemLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);

            // 如果語系為jp時隱藏語言設定按鈕
            SystemLayer.transform.Find("LanguageButton").gameObject.SetActive(AS_ProjectSetting.Instance.localization != AS_Localization.JP);
        }
    }

    public void SystemCloseButtonClick()
    {
        SystemLayer.SetActive(false);
    }

    public void InheritacceOptionClick()
    {
        if (StartButton.activeSelf == false) return;

        SystemLayer.SetActive(false);

        // 日本伺服器頁面不同
        if (AS_ProjectSetting.Instance.localization == AS_Localization.JP)
        {
            InheritnaceButtonClick();
        }
        else
        {
            InheritanceOptionLayer.SetActive(true);
            InheritanceOptionLayer.transform.Find("Title").GetComponent<TextMesh>().text = ST.sys(943);
            InheritanceOptionLayer.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(944);
            InheritanceOptionLayer.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(949), 16);

            TextMesh ubcText = InheritanceOptionLayer.transform.Find("UseBindingCodeButton/ButtonGraphic/Text").GetComponent<TextMesh>();
            string str = ST.sys(945);
            InheritanceOptionLayer.transform.Find("UseBindingCodeButton/ButtonGraphic/TextShd").GetComponent<TextMesh>().text = str;
            ubcText.text = str;

            TextMesh ibcText = InheritanceOptionLayer.transform.Find("InheritanceButton/ButtonGraphic/Text").GetComponent<TextMesh>();
            str = ST.sys(946);
            InheritanceOptionLayer.transform.Find("InheritanceButton/ButtonGraphic/TextShd").GetComponent<TextMesh>().text = str;
            ibcText.text = str;

            InheritanceOptionLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
        }
    }

    public void GetBindingCodeClick()
    {
        SystemLayer.SetActive(false);

        if (AS_GlobalData.Instance.playerData.UID == 0)
        {
            AS_MessageDialogClass.Show(ST.sys(948), new Vector3(0, 0, -615));
        }
        else
        {
            if (string.IsNullOrEmpty(AS_GlobalData.Instance.bindingCode))
            {
                if (AS_GlobalData.Instance.started)
                {
                    ClientNewBindingCode();
                }
            }
            else
            {
                ShowBindingCode(AS_GlobalData.Instance.bindingCode);
            }
        }
    }

    public void UseBindingCodeClick()
    {
        InheritanceOptionLayer.SetActive(false);
        GameObject rescueCodeGo = GameObject.Find("RescueCode");
        rescueCodeGo.GetComponent<AS_RescueCodeClass>().ShowBinding();
    }

    public void RefreshPlayerUID()
    {
        PlayerID.text = "ID:" + AS_GlobalData.Instance.playerData.UID;
    }

    public void BindingCodeLayerClose()
    {
        BindingCodeLayer.SetActive(false);
    }

    public void InheritacceOptionCloseClick()
    {
        InheritanceOptionLayer.SetActive(false);
    }

    public void InheritnaceButtonClick()
    {
        AS_Log.Log("###: InheritnaceButtonClick");

        InheritanceOptionLayer.SetActive(false);

        if (AS_GlobalData.Instance.started)
        {
            StartCoroutine(StartLoadCloudState());
        }
    }

    public void FileRestoreButtonClick()
    {
        SystemLayer.SetActive(false);

        if (FileRestoreLayer != null)
        {
            // 日本伺服器頁面背景較大不同
            var textTm = FileRestoreLayer.transform.Find("Text").GetComponent<TextMesh>();
            switch (AS_ProjectSetting.Instance.localization)
            {
            case AS_Localization.JP:
            {
                textTm.characterSize = 10.5f;
                textTm.lineSpacing = 0.82f;
                if (string.IsNullOrEmpty(textTm.text))
                {
                    textTm.text = StringCommand.LimitMultiLine(ST.sys(18), 20);
                }
            }
            break;
            default:
            {
                if (string.IsNullOrEmpty(textTm.text))
                {
                    textTm.text = StringCommand.LimitMultiLine(ST.sys(18), 18);
                }
            }
            break;
            }

            FileRestoreLayer.SetActive(true);
            FileRestoreLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
        }
    }

    public void FileRestoreCancel()
    {
        FileRestoreLayer.SetActive(false);
    }

    public void FileRestore()
    {
        FileRestoreLayer.SetActive(false);
        
        try
        {
            AS_PatchListClass.Instance.FileRestore();
        }
        catch (System.Exception ex)
        {
            AS_Log.Error("FileRestore: " + ex);
            AS_MessageClass.Show("Error FileRestore!, please retry again!");
        }

        try
        {
            #if UNITY_ANDROID
            #else
            Caching.CleanCache();
            #endif
            if (Directory.Exists(Application.persistentDataPath + "/Data"))
            {
                Directory.Delete(Application.persistentDataPath + "/Data/", true);
                Directory.CreateDirectory(Application.persistentDataPath + "/Data");
            }
        }
        catch (System.Exception ex)
        {
            AS_Log.Error("FileRestore: " + ex);
            AS_MessageClass.Show("Error to Data Directory!, please retry again!");
        }

        try
        {
            #if UNITY_ANDROID
            #else
            Caching.CleanCache();
            #endif
            if (Directory.Exists(Application.persistentDataPath + "/Image"))
            {
                Directory.Delete(Application.persistentDataPath + "/Image/", true);
                Directory.CreateDirectory(Application.persistentDataPath + "/Image");
            }
        }
        catch (System.Exception ex)
        {
            AS_Log.Error("FileRestore: " + ex);
            AS_MessageClass.Show("Error to Image file, please retry again!");
        }

        AS_MessageDialogClass.Show(ST.sys(17),
                                    null,
                                    null,
                                    true);
    }
    
    public void DownloadAllDataButton()
    {
        AS_MessageDialogClass.Show(ST.sys(22), LoadPatchScene);
    }
    
    public void LoadPatchScene()
    {
        AS_DownLoadPatchClass.downLoadAll = true;
    }

    public void AudioButtonClick()
    {
        SystemLayer.SetActive(false);
    }
    
    public void LanguageButtonClick()
    {
        SystemLayer.SetActive(false);

        LanguageLayer.SetActive(true);
        LanguageLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
        LanguageLayer.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(49);

        if (AS_ProjectSetting.Instance.localization == AS_Localization.CHT)
        {
            LanguageLayer.transform.Find("TextCurrent").GetComponent<TextMesh>().text = ST.sys(60);
        }

        if (AS_ProjectSetting.Instance.localization == AS_Localization.SEA)
        {
            LanguageLayer.transform.Find("TextCurrent").GetComponent<TextMesh>().text = ST.sys(61);
        }
    }

    public void LanguageCloseButtonClick()
    {
        LanguageLayer.SetActive(false);
    }
    
    public void LanguageChineseButtonClick()
    {
        if (AS_ProjectSetting.Instance.localization == AS_Localization.CHT)
        {
            AS_MessageClass.Show(ST.sys(60));
        }
        else
        {
            AS_MessageDialogClass.Show(ST.sys(50), LanguageTCChange);
        }
    }

    public void LanguageTCChange()
    {
        IsSetLanguage = true;
        AS_ProjectSetting.Instance.localization = AS_Localization.CHT;
        PlayerPrefs.SetInt("Localization", (int)AS_ProjectSetting.Instance.localization);
        PlayerPrefs.Save();
        AS_GlobalData.Instance.InitServerPath();
        AS_GlobalData.Instance.CheckUsingDebugServerPath();

        StartCoroutine(RestartForLanguageChange());
    }

    public void LanguageEnglishButtonClick()
    {
        if (AS_ProjectSetting.Instance.localization == AS_Localization.SEA)
        {
            AS_MessageClass.Show(ST.sys(61));
        }
        else
        {
            AS_MessageDialogClass.Show(ST.sys(51), LanguageENChange);
        }
    }

    public void LanguageENChange()
    {
        IsSetLanguage = true;
        AS_ProjectSetting.Instance.localization = AS_Localization.SEA;
        PlayerPrefs.SetInt("Localization", (int)AS_ProjectSetting.Instance.localization);
        PlayerPrefs.Save();
        AS_GlobalData.Instance.InitServerPath();
        AS_GlobalData.Instance.CheckUsingDebugServerPath();

        StartCoroutine(RestartForLanguageChange());
    }

    private IEnumerator RestartForLanguageChange()
    {
        try
        {
            AS_PatchListClass.Instance.FileRestore();
        }
        catch (System.Exception ex)
        {
            AS_Log.Error("FileRestore: " + ex);
            AS_MessageClass.Show("Error FileRestore!, please retry again!");
        }

        try
        {
            #if UNITY_ANDROID
            #else
            Caching.CleanCache();
            #endif
            if (File.Exists(Application.persistentDataPath + "/GameData/AS_StringTable.unity3d"))
            {
                File.Delete(Application.persistentDataPath + "/GameData/AS_StringTable.unity3d");
            }
        }
        catch (System.Exception ex)
        {
            AS_Log.Error("File Delete: " + ex);
            AS_MessageClass.Show("Error to File Delete!, please retry again!");
        }

        AS_StringTable.Instance.Reload();

        do
        {
            yield return null;
        } while (!AS_StringTable.Instance.loaded);
        Application.LoadLevel("AS_TitleScene");
    }

    // 以下為與server的互動
    public void DoubleConfirmLoadCloudState()
    {
        AS_Log.Log("###: DoubleConfirmLoadCloudState");
        AS_ConnectingMsgClass.hide();
    }


    public void LoadCloudStateFailed()
    {
        AS_Log.Log("###: LoadCloudStateFailed");
        AS_ConnectingMsgClass.hide();
        AS_MessageDialogClass.Show(ST.sys(929),
            StartNewGame);
    }

    public void StartNewGame()
    {
        AS_Log.Log("###: StartNewGame");
        AS_MessageDialogClass.Show(ST.sys(930),
            ConfirmedStartNewGame);
    }

    public void ConfirmedStartNewGame()
    {
        AS_Log.Log("###: ConfirmedStartNewGame");
        AS_GlobalData.Instance.Reset();
        AS_GlobalData.Instance.Save();
        StarButtonClick();
    }

    IEnumerator StartLoadCloudState()
    {
        AS_Log.Log("###: StartLoadCloudState");
        AS_ConnectingMsgClass.Show();
        yield return new WaitForSeconds(2);
    }

    // 搬動序號EventKey
    public void ProcUseInheritanceCode()
    {
        AS_Log.Log("###: ProcUseInheritanceCode");
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();   // 預先取得道具的SeqNo, 以確認是否要重新連線發佈道具
        ClientUseInheritanceCode();
    }

    public void ClientUseInheritanceCode()
    {
        AS_Log.Log("###: ClientUseInheritanceCode");
        StartCoroutine(SendClientUseInheritanceCode());
    }


    IEnumerator SendClientUseInheritanceCode()
    {
        AS_ClientUseInheritanceCode command = new AS_ClientUseInheritanceCode();
        string gpgsEmail = string.Empty;
        command.Execute(0, 0, 0, gpgsEmail, string.Empty);


        // 等待結果 timeout from AS_NetworkConfig.AS_TIMEOUT (10 sec)     
        do
        {
            yield return null;

            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientUseInheritanceCode);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientUseInheritanceCode);
            yield break;
        }

        if (command.result)
        {
            AS_MessageDialogClass.Show(
                ST.s((int)StringTable.ID.AS_UI_GENERAL_1302000),
                new Vector3(0, 0, -615),
                null,
                OnButtonClick,
                true);
            PlayerID.text = "ID:" + AS_GlobalData.Instance.playerData.UID;

            DeleteSnapshot();
        }
        else
        {
            AS_MessageDialogClass.Show(command.promptMsg, new Vector3(0,0,-615));
        }
    }

    public void OnButtonClick()
    {
        Application.LoadLevel("AS_TitleScene");
    }
    
    // 連線FB成功
    void SetInit()
    {
        AS_Log.Warning("FB.Init: SetInit");
        FB.ActivateApp();

        // 檢查 DeepLink
        AS_Log.Warning("FB.GetDeepLink");
        if (!Application.isEditor && FB.IsInitialized)
        {
            FB.GetAppLink(DeepLinkCallback);
        }
    }

    // DeepLink callback
    public void DeepLinkCallback(IAppLinkResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            AS_Log.Log("DeepLinkCallback Error Response:\n" + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            AS_Log.Log("DeepLinkCallback Success Response:\n" + result.RawResult);
        }
        
        // 有資料代表是透過推薦連結進來
        if (!string.IsNullOrEmpty(result.Url))
        {
            int index = (new System.Uri(result.Url)).Query.IndexOf("request_ids");
            if (index != -1)
            {
                string[] tmpArray = (new System.Uri(result.Url)).Query.Split('=');
                if (tmpArray.Length >= 3)
                {
                    AS_Log.Log("Come from FB!! " +  tmpArray[0] + ":" + tmpArray[1] + tmpArray[2]);
                }
            }
        }
    }

    void Update()
    {
        if (Debug.isDebugBuild) sicbox();
    }

    void sicbox()
    {
        if (Debug.isDebugBuild)
        {
            string tmpString = sic.transform.Find("id").GetComponent<tk2dUITextInput>().Text;
            if (tmpString != string.Empty)
            {
                int tmpUID = 0;
                int.TryParse(tmpString, out tmpUID);
                AS_GlobalData.Instance.playerData.UID = tmpUID;
                PlayerID.text = "ID:" + AS_GlobalData.Instance.playerData.UID.ToString();
            }
        }
    }

    public void RefreshDebugNotice()
    {
        if(!debugNotice)
        {
            return;
        }

        bool showing = Debug.isDebugBuild
            || AS_GlobalData.Instance.isDebugSkill 
                || AS_GlobalData.Instance.isDebugDamageNotFinalize
                    || AS_GlobalData.Instance.debugServerPath != string.Empty
                        || AS_GlobalData.Instance.debugNotice != string.Empty;

        if(AS_ProjectSetting.Instance.server == AS_ServerType.DEV)
        {
            showing = true;
        }

        if(sic)
        {
            sic.SetActive(Debug.isDebugBuild || false);
        }

        debugNotice.SetActive(showing);
        if(showing)
        {
            tk2dTextMesh textMesh = debugNotice.GetComponent<tk2dTextMesh>();

            if(AS_GlobalData.Instance.debugNotice != string.Empty)
            {
                textMesh.text = AS_GlobalData.Instance.debugNotice;
            }
            else
            {
                textMesh.text = "DEBUG MODE";
            }
            
            if(AS_ProjectSetting.Instance.server == AS_ServerType.DEV)
            {
                textMesh.text = textMesh.text + "\nTEST SERVER";
            }

            textMesh.Commit();
        }
    }
    
    public void WebViewButtonClick()
    {
    }

    public void ShowBindingCode(string code)
    {
        BindingCodeLayer.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(947) + "\n\n" + code;
        BindingCodeLayer.SetActive(true);
        BindingCodeLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
    }
    

    private void ClientNewBindingCode()
    {
        AS_ConnectingMsgClass.Show();
        StartCoroutine(coNewBindingCode());
    }

    private IEnumerator coNewBindingCode()
    {
        AS_ClientNewBindingCode command = new AS_ClientNewBindingCode();
        command.Execute(0);

        // 等待結果 timeout from AS_NetworkConfig.AS_TIMEOUT (10 sec)     
        do
        {
            yield return null;

            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientNewBindingCode);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientNewBindingCode);
            yield break;
        }

        if (command.result)
        {
            if (!string.IsNullOrEmpty(AS_GlobalData.Instance.bindingCode))
            {
                ShowBindingCode(AS_GlobalData.Instance.bindingCode);
            }
        }
        else
        {
            AS_MessageDialogClass.Show(command.promptMsg, new Vector3(0,0,-615));
        }
    }
    
    public void ClientCheckServer()
    {
        StartCoroutine(SendClientCheckServer());
    }

    IEnumerator SendClientCheckServer()
    {
        AS_ClientCheckServer command = new AS_ClientCheckServer();
        command.Execute();

        // 等待結果 timeout from AS_NetworkConfig.AS_TIMEOUT (10 sec)     
        do
        {
            yield return null;

            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientCheckServer, CancelButtonClick);
                yield break;
            }
        } while (!command.CheckReply());

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientCheckServer, CancelButtonClick);
            yield break;
        }

        if (command.result)
        {
            newPlayerCheckServerSuccess = true;
            AS_Log.Log("SendClientCheckServer Success");
        }
        else
        {
            AS_Log.Log("SendClientCheckServer Fail: " + command.promptMsg);
            if (command.showNotice)
            {
                AS_NoticeMainClass.CreateUI();
                if (command.notice != null)
                {
                    AS_NoticeMainClass.instance.ShowSystemNotice(command.notice);
                }
                else
                {
                    AS_Notice notice = new AS_Notice();
                    notice.title = ST.sys(934);
                    notice.content = command.promptMsg;
                    notice.summary = string.Empty;
                    notice.startTime = string.Empty;
                    notice.endTime = string.Empty;

                    AS_NoticeMainClass.instance.ShowSystemNotice(notice);
                }
            }
            else if (command.versionFail)
            {
                AS_MessageDialogClass.Show(command.promptMsg + ST.sys(15), null, GooglePlayButtonClick, true);
            }
            else
            {
                AS_MessageDialogClass.Show(command.promptMsg, null, CancelButtonClick, false);
            }
        }
    }

    public void CancelButtonClick()
    {
        Application.LoadLevel("AS_TitleScene");
    }

    public void GooglePlayButtonClick()
    {
        if (downloadAndroidURL != string.Empty)
        {
            Application.OpenURL(downloadAndroidURL);
        }
        else
        {
        	if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.CHT || 
                AS_ProjectSetting.Instance.buildLocalization == AS_Localization.CN)
        	{
        		Application.OpenURL(ST.sys(561));
        	}
    		else if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.SEA)
        	{
    			Application.OpenURL(ST.sys(562));
        	}
    		else if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.JP)
        	{
    			Application.OpenURL(ST.sys(563));
        	}
        }
       
        Application.LoadLevel("AS_TitleScene");
    }

    public void AppStorePlayButtonClick()
    {
        if (downloadIOSURL != string.Empty)
        {
            Application.OpenURL(downloadIOSURL);
        }
        else
        {
            Application.OpenURL(ST.sys(536));
        }
        Application.LoadLevel("AS_TitleScene");
    }

    public void TestUpdateButtonClick()
    {
        if (downloadIOSURL != string.Empty)
        {
            Application.OpenURL(downloadIOSURL);
        }
        else
        {
            Application.OpenURL(ST.sys(536));
        }
        Application.LoadLevel("AS_TitleScene");
    }
}
