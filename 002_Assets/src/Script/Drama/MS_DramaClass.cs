/*
 * Plays a scripted dialogue scene from the section list of MS_DramaTableClass, driving text, up to
 * five characters, backgrounds, dialog frames, voices and tap prompts. NextDrama moves to the next
 * section and runs every act through PreCommand, which sets text and starts loads. coCommand then
 * waits for those loads and runs Command to place characters and backgrounds. LateUpdate advances
 * all animations with one time-scaled delta. Two shared counters steer everything: loading holds
 * progress while assets or voices load, and actionCount decides whether a tap fast-forwards
 * running actions or advances.
 */
using System;
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class MS_DramaClass : MonoBehaviour
{
    /// <summary>
    /// Portrait and LandScape are the two root layouts; RefreshOrientation shows one of them and
    /// hides the other.
    /// </summary>
    public GameObject Portrait;
    public GameObject LandScape;

    public Transform MenuAnchor;
    public GameObject MenuLayout;
    /// <summary>
    /// Menu buttons are slid in and out together by MenuButtonEffect and HideMenuButton. The x
    /// position of the first entry is read to tell whether the menu is currently open.
    /// </summary>
    public GameObject[] ButtonList = new GameObject[6];
    public GameObject IconNext;
    public GameObject IconNextP;
    public GameObject IconAuto;
    public GameObject IconAutoP;
    public GameObject IconSkip;
    public GameObject IconSkipP;
    public GameObject LogLayout;
    public GameObject LogLayoutP;
    public tk2dUIScrollableArea ScrollAreaClass;
    public tk2dUIScrollableArea ScrollAreaClassP;
    /// <summary>
    /// Template rows cloned by AddLog and AddLogP; each clone is placed below the previous one
    /// using LogY or LogYP.
    /// </summary>
    public GameObject DummyButton;
    public GameObject DummyButtonP;
    public GameObject OptionLayout;
    public GameObject ShakeCamFrame;

    /// <summary>
    /// One anchor per character slot 0..4. Characters are parented to these, and UpdateNPC moves
    /// and scales the anchor, not the character itself.
    /// </summary>
    public GameObject[] anchorList = new GameObject[5];
    public MS_DramaBGClass BGLoader;

    public TextMesh talkName;
    public TextMesh content;

    public TextMesh talkNameP;
    public TextMesh contentP;

    /// <summary>
    /// Text for the scrolling crawl started by SRW_Content acts; UpdateContentSRW moves it upward
    /// until it leaves the screen.
    /// </summary>
    public TextMesh contentSRW;

    /// <summary>
    /// Template for textures loaded as plain images. Its parent also serves as the holding place
    /// for every loaded character object, and for each one released from a slot.
    /// </summary>
    public GameObject dummyTexture;

    public Transform dramaDialog;
    public Transform dramaDialog2;
    public GameObject dramaDialogP;
    public GameObject dramaNameBar;
    public Transform dramaAnchor;
    public Transform dramaAnchorRot;

    public GameObject TitleLayer;
    public GameObject TitleBar1;
    public TextMesh tmTitle;

    public GameObject MiniDramaLayer;
    public MS_SlotIconClass MiniIcon;
    public TextMesh MiniTalkName;
    public TextMesh MiniContent;
    public GameObject SystemDramaLayer;
    public TextMesh SystemContent;

    public GameObject AreaButton;
    public BoxCollider[] EmptyAreaButton = new BoxCollider[4];
    /// <summary>
    /// Three pointer graphics. SetAreaButton shows only the one matching its index argument (0 for
    /// AreaButton, 1 and 2 for the portrait left and right variants), and AreaButtonClickNow hides
    /// all of them.
    /// </summary>
    public GameObject[] ArrowObject = new GameObject[3];
    public GameObject AreaButtonBG;

    public GameObject ChooseLayer;
    public GameObject ChooseButton;
    public TextMesh ChooseText;

    private AS_VoicePlayer VoicePlayer;
    private AS_SoundPlayer SoundPlayer;

    /// <summary>
    /// Extra scale applied to the speaking character, grown from 1 to 1.03 by UpdateNPC after each
    /// change of speaker.
    /// </summary>
    private Vector3 npcTalkScale;
    /// <summary>
    /// Number of characters of curContent revealed so far; UpdateDrama compares it with
    /// curContent.Length to know when a line is finished.
    /// </summary>
    private int curTextCount = 0;
    private float curTextTime = 0f;

    /// <summary>
    /// True while the crawl text is scrolling. Taps then change the crawl speed instead of
    /// advancing, and NextDrama and AreaButtonClick do nothing.
    /// </summary>
    private bool isSRW = false;
    /// <summary>
    /// Line count of the crawl text plus one, used by UpdateContentSRW to compute how far the text
    /// must travel.
    /// </summary>
    private int ContentSRWLine = 0;

    private bool isAreaButtonEnable = false;
    private bool showTitle;
    /// <summary>
    /// Title and frame timers, measured in units where 1 is a full open; each advances four per
    /// second of scaled time.
    /// </summary>
    private float titleScaleCt = 0f;
    private float frameScaleCt = 0f;
    private float frameScaleCt2 = 0f;

    /// <summary>
    /// Target and method names copied from the tk2dUIItem of the object an area prompt points at,
    /// so that a tap on AreaButton can forward the click to it.
    /// </summary>
    GameObject sendMessageTarget;
    bool isChooseButtonEnable;
    int ChooseContentLen;
    bool isStart = false;

    private bool isAuto;
    /// <summary>
    /// Number of text reveals, tweens, waits, voices and prompts still running in the current
    /// section; each starter increments it and each finish decrements it. OnBGButtonClick
    /// fast-forwards while it is above zero and advances otherwise, and Continue only counts down
    /// at zero.
    /// </summary>
    private int actionCount = 0;
    private float AutoTimeCount = 0f;
    private float VoiceTimeCount = 0f;

    /// <summary>
    /// Marks a slot whose anchor transform must be recomputed on the next UpdateNPC; every running
    /// animation sets it on each frame it runs.
    /// </summary>
    private bool[] npcDirty = new bool[5];
    bool HideUI = false;

    /// <summary>
    /// Per-slot character state, indexed 0..4 like anchorList. npcMoveX, npcMoveY and npcScaleTo
    /// pack a tween as (start, end, speed): z is progress per second, and 0 means the tween is
    /// idle.
    /// </summary>
    GameObject[] npcList = new GameObject[5];
    private string[] npcAni = new string[5];
    private bool[] npcAniLoop = new bool[5];
    private Vector3[] anchorPos = new Vector3[5];
    private Vector3[] npcOffset = new Vector3[5];
    private Vector3[] npcScale = new Vector3[5];
    private float[]  npcScaleCur = new float[5];
    private Vector3[] npcScaleTo = new Vector3[5];
    private float[] npScaleToXTime = new float[5];
    private Vector3[] npcPos = new Vector3[5];
    private Vector3[] npcMoveX = new Vector3[5];
    private Vector3[] npcMoveY = new Vector3[5];
    private float[] npcMoveXTime = new float[5];
    private float[] npcMoveYTime = new float[5];
    private bool[] npcJump = new bool[5];
    private float[] npcJumpTime = new float[5];
    /// <summary>
    /// Peak height of a jump in UI units; anchorPos y is lowered by the same amount.
    /// </summary>
    private readonly float NPC_JUMP_HIGH = 80f;
    private bool[] npcShake = new bool[5];
    private Vector3[] npcShakePos = new Vector3[5];

    private string curContent = String.Empty;
    private string curContentP = String.Empty;

    /// <summary>
    /// Slot of the character currently speaking, or -1 when nobody has spoken yet.
    /// </summary>
    private int curTalk = -1;

    /// <summary>
    /// Name, text and voice of the current section. PreCommand acts fill them in, and NextDrama
    /// writes them to the log once per section.
    /// </summary>
    string logN = String.Empty;
    string logC = String.Empty;
    string logV = String.Empty;
    /// <summary>
    /// Loaded characters, images and backgrounds, keyed by the exact path string used in the act.
    /// An entry exists once loading has finished, even when the load failed.
    /// </summary>
    Dictionary<string, GameObject> textureResource = new Dictionary<string, GameObject>();

    /// <summary>
    /// Frame animation direction: 1 opening, 0 closing, -1 idle.
    /// </summary>
    int showFrame = -1;
    int showFrame2 = -1;

    string SendMessageOnDownMethodName = String.Empty;
    string SendMessageOnUpMethodName = String.Empty;
    string SendMessageOnClickMethodName = String.Empty;

    string ChooseContent = String.Empty;

    /// <summary>
    /// Index of the section being shown. It is -1 before the first NextDrama, which increments it
    /// before reading the table.
    /// </summary>
    int curDramaIndex = -1;
    /// <summary>
    /// Multiplier on Time.deltaTime for all LateUpdate animations: 1 normal, 10 while the crawl is
    /// held down, 150 in fast mode. Values above 3 also suppress voices and sounds in PreCommand.
    /// </summary>
    float TimeScale = 1f;
    /// <summary>
    /// Remaining seconds of a Wait act, or -1 when none is active. While it is positive, it blocks
    /// both Continue and auto advance.
    /// </summary>
    float WaitTimeCount = -1f;
    /// <summary>
    /// Remaining seconds of a Continue act, or -1 when none is active.
    /// </summary>
    float ContinueTimeCount = -1f;
    bool BGEffect = true;
    /// <summary>
    /// Running y offset where the next log row is placed; it only ever decreases.
    /// </summary>
    float LogY = -0.03f;
    float LogYP = -0.03f;
    public static MS_DramaClass instance;

    /// <summary>
    /// Placement of dramaAnchor for the current orientation. Camera shake oscillates around
    /// OrientationPos, and ShakeCam(false) restores it.
    /// </summary>
    private Vector3 OrientationPos = new Vector3();
    private Vector3 OrientationScale = new Vector3();
    private Vector3 OrientationRot = new Vector3();
    public DeviceOrientation Orientation = DeviceOrientation.Portrait;

    private AS_BackButtonClass BackButtonChecker;	// バックボタンチェックスクリプト


    /// <summary>
    /// Animation used when a requested Spine animation is empty or is not found in the skeleton.
    /// </summary>
    string DefaultAni = "Start";

    /// <summary>
    /// Registers the singleton, then finds the shared VoicePlayer and SoundPlayer objects in the
    /// scene by name, adding the component when it is missing. When no such object exists, the
    /// player is attached to this object instead. The current background music is saved so PlayOld
    /// can restore it when the drama ends.
    /// </summary>
    void Awake()
    {
        instance = this;

        BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
        if (BackButtonChecker == null)
        {
            BackButtonChecker = gameObject.AddComponent<AS_BackButtonClass>();
        }

        GameObject go = GameObject.Find("VoicePlayer");
        if (go != null)
        {
            VoicePlayer = go.GetComponent<AS_VoicePlayer>();
            if (VoicePlayer == null)
            {
                VoicePlayer = go.AddComponent<AS_VoicePlayer>();
            }
        }
        else
        {
            VoicePlayer = gameObject.GetComponent<AS_VoicePlayer>();
            if (VoicePlayer == null)
            {
                VoicePlayer = gameObject.AddComponent<AS_VoicePlayer>();
            }
        }

        go = GameObject.Find("SoundPlayer");
        if (go != null)
        {
            SoundPlayer = go.GetComponent<AS_SoundPlayer>();
            if (SoundPlayer == null)
            {
                SoundPlayer = go.AddComponent<AS_SoundPlayer>();
            }
        }
        else
        {
            SoundPlayer = gameObject.GetComponent<AS_SoundPlayer>();
            if (SoundPlayer == null)
            {
                SoundPlayer = gameObject.AddComponent<AS_SoundPlayer>();
            }
        }
        if (MS_BGMClass.instance != null)
        {
            MS_BGMClass.instance.SaveOldBG();
        }

        RefreshOrientation(Orientation);

        MenuLayout.GetComponent<UIFadeInOut>().MoveEffect(300f, 0f, false);
    }

    /// <summary>
    /// Clears all text boxes, sets up the five slot rest positions and collapses both dialog frames
    /// to zero height so PopupFrame can open them. Text speed and auto delay are scaled from the
    /// global settings; they are read again after the option screen closes.
    /// </summary>
    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        this.talkName.text = string.Empty;
        this.talkNameP.text = string.Empty;
        this.content.text = string.Empty;
        this.contentP.text = string.Empty;
        this.MiniContent.text = string.Empty;
        this.SystemContent.text = string.Empty;

        for (int i = 0; i < 5; i++)
        {
            // Slots are 300 units apart, centred on slot 2. Slot 0 rests at (-600, -620), slot 2
            // at (0, -620) and slot 4 at (600, -620), since -540 minus the jump height of 80 is
            // -620.
            anchorPos[i] = new Vector3((i - 2) * 300f, -540f - NPC_JUMP_HIGH, 0f);
            npcScale[i] = new Vector3(1f, 1f, 1f);
        }
        npcTalkScale = new Vector3(1f, 1f, 1f);

        dramaDialog.GetComponent<tk2dSlicedSprite>().color = new Color(1f, 1f, 1f, AS_GlobalData.Instance.dramaAlpha);
        dramaDialog.localScale = new Vector3(1f, 0f, 1f);
        dramaDialog2.localScale = new Vector3(1f, 0f, 1f);

        dramaNameBar.GetComponent<tk2dSlicedSprite>().color = new Color(1f, 1f, 1f, AS_GlobalData.Instance.dramaAlpha);

        // Lerp from 0 gives the setting times the maximum, with the setting clamped to 0..1. A
        // setting of 0 makes TextSpeed 0, which UpdateDrama treats as showing the whole line at
        // once.
        TextSpeed = Mathf.Lerp(0f, AS_Define.DRAMA_TEXT_SPEED, AS_GlobalData.Instance.dramaTextSpeed);
        AutoTime = Mathf.Lerp(0f, AS_Define.DRAMA_AUTO_TIME, AS_GlobalData.Instance.dramaAutoTime);
    }

    /// <summary>
    /// Seconds per revealed character; overwritten in Start.
    /// </summary>
    private float TextSpeed = 50f;
    private float AutoTime = 5f;
    int CharID = 0;
    int SkinID = 0;
    int CharGrade = 0;
    bool isBattleWin = false;
    /// <summary>
    /// Called when the drama ends or is skipped; when it is null, the layer destroys itself
    /// instead.
    /// </summary>
    Action Callback;

    /// <summary>
    /// Number of asset and voice loads still in progress. While it is above zero, LateUpdate does
    /// nothing, NextDrama and AreaButtonClick refuse, and coCommand waits.
    /// </summary>
    int loading = 0;

    /// <summary>
    /// Handles the back button and follows the device orientation. Only portrait and the two
    /// landscape orientations are followed; face up, face down and upside down keep the current
    /// layout. While Orientation is Unknown, any reading is passed on, and RefreshOrientation maps
    /// Unknown to portrait.
    /// </summary>
    void Update()
    {
        if (BackButtonChecker.IsBackButtonClick(true))
        {
            OnBackButtonClick();
        }

        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft ||
            Input.deviceOrientation == DeviceOrientation.LandscapeRight ||
            Input.deviceOrientation == DeviceOrientation.Portrait ||
            Orientation == DeviceOrientation.Unknown)
        {
            if (Orientation != Input.deviceOrientation)
            {
                RefreshOrientation(Input.deviceOrientation);
            }
        }
    }

    /// <summary>
    /// Nothing runs until the section table has loaded and all loads are done, and hiding the UI
    /// freezes every animation. All steps get the same scaled delta, so fast mode speeds them up
    /// together. CheckContinue runs last so it sees the counters after this frame's animations have
    /// finished.
    /// </summary>
    void LateUpdate()
    {
        if (MS_DramaTableClass.instance == null || !MS_DramaTableClass.instance.loaded || loading > 0
            || HideUI)
        {
            return;
        }

        float deltaTime = Time.deltaTime * TimeScale;
        UpdateTitle(deltaTime);
        UpdateContentSRW(deltaTime);
        UpdateFrame(deltaTime);
        UpdateFrame2(deltaTime);
        UpdateDrama(deltaTime);
        UpdateNPC(deltaTime);
        UpdateBG(deltaTime);
        UpdateFadeInOut(deltaTime);
        UpdateVoice(deltaTime);

        CheckContinue(deltaTime);
    }



    /// <summary>
    /// Restores normal screen sleep, releases the voice and sound clips, and clears the singleton
    /// so CreateUI can build a new layer.
    /// </summary>
    void OnDestroy()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        Resources.UnloadUnusedAssets();
        if (VoicePlayer != null)
        {
            VoicePlayer.ClearAudioClip();
        }

        if (SoundPlayer != null)
        {
            SoundPlayer.ClearAudioClip();
        }

        instance = null;
    }
    /// <summary>
    /// Loads the layer prefab, parents it under the main UI camera's middle-centre anchor with the
    /// prefab's own local position, and leaves it inactive; ShowDrama activates it. Does nothing
    /// while a layer is registered.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject asset = Resources.Load("UIPrefabs/DramaLayer", typeof(GameObject)) as GameObject;
            GameObject go = Instantiate(asset) as GameObject;
            go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            go.transform.localPosition = asset.transform.localPosition;
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the registered layer and clears the singleton; does nothing when no layer is
    /// registered.
    /// </summary>
    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    /// <summary>
    /// Closes whichever overlays are open in one press: both log layouts and the options. If the
    /// menu layout is shown, the menu is toggled through MenuButtonClick.
    /// </summary>
    void OnBackButtonClick()
    {
        if (LogLayout.activeSelf)
        {
            LogLayout.SetActive(false);
        }
        if (LogLayoutP.activeSelf)
        {
            LogLayoutP.SetActive(false);
        }
        if (OptionLayout.activeSelf)
        {
            OptionLayout.SetActive(false);
        }
        if (MenuLayout.activeSelf)
        {
            MenuButtonClick();
        }
    }
    /// <summary>
    /// These overloads store the character, skin and grade used by GainChar names, GainChar texts
    /// and BattleChar positions, then start the drama; this one resets the grade to 0.
    /// </summary>
    public void ShowDrama(Action callback, int charID, int skinID, bool battleWin)
    {
        CharID = charID;
        SkinID = skinID;
        CharGrade = 0;
        isBattleWin = battleWin;
        ShowDrama(callback);
    }

    public void ShowDrama(Action callback, int charID, int skinID, int grade, bool battleWin)
    {
        CharID = charID;
        SkinID = skinID;
        CharGrade = grade;
        isBattleWin = battleWin;
        ShowDrama(callback);
    }

    /// <summary>
    /// Activates the layer and shows the first section. isStart must be set first because NextDrama
    /// refuses without it, and MS_DramaTableClass.instance must already exist because NextDrama
    /// reads its table.
    /// </summary>
    public void ShowDrama(Action callback)
    {
        gameObject.SetActive(true);
        Callback = callback;
        isStart = true;
        NextDrama();
    }

    /// <summary>
    /// Ease-out curve -x² + 2x used by every tween: 0 gives 0, 0.5 gives 0.75 and 1 gives 1. Values
    /// past 1 fall again (2 gives 0), which the jump uses to rise and land.
    /// </summary>
    float Fomula(float x)
    {
        return -1f * x * x + 2f * x;
    }

    void MenuButtonClick()
    {
        StartCoroutine(MenuButtonEffect());
    }

    /// <summary>
    /// Toggles the side menu. An x below 300 on the first button means the menu is in view, so it
    /// is hidden; otherwise each button slides in 0.025 seconds after the previous one. Nothing
    /// happens while a choice is shown.
    /// </summary>
    IEnumerator MenuButtonEffect()
    {
        if (isChooseButtonEnable)
        {
            yield break;
        }

        if (ButtonList[0].transform.localPosition.x < (300f))
        {
            HideMenuButton();
        }
        else
        {
            for (int i = 0; i < ButtonList.Length; ++i)
            {
                ButtonList[i].GetComponent<UIFadeInOut>().MoveEffect(500f, 0f, 6000f, false);
                yield return new WaitForSeconds(0.025f);
            }
        }
    }

    void HideMenuButton()
    {
        StopCoroutine(MenuButtonEffect());
        for (int i = 0; i < ButtonList.Length; ++i)
        {
            ButtonList[i].GetComponent<UIFadeInOut>().MoveEffect(500f, false);
        }
    }

    /// <summary>
    /// Ends the whole drama at once, except while an area prompt or a choice waits for input.
    /// </summary>
    void SkipButtonClick()
    {
        if (isAreaButtonEnable || isChooseButtonEnable)
        {
            return;
        }
        HideMenuButton();
        StartCoroutine(coSkip());
    }

    /// <summary>
    /// Restores the saved background music and waits until pending loads have finished. Control
    /// then goes back through Callback, or the layer is destroyed.
    /// </summary>
    IEnumerator coSkip()
    {
        if (MS_BGMClass.instance != null)
        {
            MS_BGMClass.instance.PlayOld();
        }

        while (loading > 0)
        {
            yield return null;
        }

        if (Callback != null)
        {
            Callback();
        }
        else
        {
            DestroyUI();
        }
    }

    /// <summary>
    /// Fast mode is auto mode at 150 times speed. Every tween, text reveal and auto delay in
    /// LateUpdate shrinks by that factor, voices and sounds are skipped, and characters fade in
    /// almost instantly. A tap on the scene leaves it.
    /// </summary>
    void FastButtonClick()
    {
        if (isAreaButtonEnable || isChooseButtonEnable)
        {
            return;
        }
        TimeScale = 150f;
        isAuto = true;
        IconAuto.SetActive(false);
        IconSkip.SetActive(true);
        IconNext.SetActive(false);
        IconAutoP.SetActive(false);
        IconSkipP.SetActive(true);
        IconNextP.SetActive(false);
        HideMenuButton();
    }

    /// <summary>
    /// Auto mode at normal speed: CheckContinue advances AutoTime seconds after each line finishes.
    /// </summary>
    void AutoButtonClick()
    {
        if (isAreaButtonEnable || isChooseButtonEnable)
        {
            return;
        }

        TimeScale = 1f;
        isAuto = true;
        IconAuto.SetActive(true);
        IconSkip.SetActive(false);
        IconNext.SetActive(false);
        IconAutoP.SetActive(true);
        IconSkipP.SetActive(false);
        IconNextP.SetActive(false);
        HideMenuButton();
    }

    /// <summary>
    /// Opens the log layout that matches the current orientation.
    /// </summary>
    void LogButtonClick()
    {
        if (Orientation == DeviceOrientation.LandscapeLeft ||
            Orientation == DeviceOrientation.LandscapeRight)
        {
            LogLayout.SetActive(true);
        }
        if (Orientation == DeviceOrientation.Portrait)
        {
            LogLayoutP.SetActive(true);
        }
        HideMenuButton();
    }

    /// <summary>
    /// Hides the menu, names, text and dialog so only the scene shows. HideUI also makes LateUpdate
    /// return early, so all animations pause until OnBGButtonClick restores the UI; that tap does
    /// nothing else.
    /// </summary>
    void HideButtonClick()
    {
        HideUI = true;
        MenuLayout.SetActive(!HideUI);
        talkName.gameObject.SetActive(!HideUI);
        talkNameP.gameObject.SetActive(!HideUI);
        content.gameObject.SetActive(!HideUI);
        contentP.gameObject.SetActive(!HideUI);
        dramaDialog.gameObject.SetActive(!HideUI);
        dramaDialogP.SetActive(!HideUI && Orientation == DeviceOrientation.Portrait);
    }

    /// <summary>
    /// Opens the option screen, then waits for it to close so the changed alpha, text speed and
    /// auto delay take effect.
    /// </summary>
    void OptionButtonClick()
    {
        OptionLayout.SetActive(true);
        OptionLayout.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
        HideMenuButton();
        StartCoroutine(waitOption());
    }

    IEnumerator waitOption()
    {
        while (OptionLayout.activeSelf)
        {
            yield return null;
        }
        dramaDialog.GetComponent<tk2dSlicedSprite>().color = new Color(1f, 1f, 1f, AS_GlobalData.Instance.dramaAlpha);
        dramaNameBar.GetComponent<tk2dSlicedSprite>().color = new Color(1f, 1f, 1f, AS_GlobalData.Instance.dramaAlpha);
        TextSpeed = Mathf.Lerp(0f, AS_Define.DRAMA_TEXT_SPEED, AS_GlobalData.Instance.dramaTextSpeed);
        AutoTime = Mathf.Lerp(0f, AS_Define.DRAMA_AUTO_TIME, AS_GlobalData.Instance.dramaAutoTime);
    }

    /// <summary>
    /// Handles a tap on the scene, checked in priority order: restore a hidden UI, ignore during a
    /// choice, finish only the text during an area prompt, speed up the crawl, leave auto or fast
    /// mode. After that, if any action is still running, every updater gets a delta of 100000 so
    /// tweens, reveals, frames and timers complete at once. Only a tap with nothing running
    /// advances to the next section.
    /// </summary>
    void OnBGButtonClick()
    {
        if (MS_DramaTableClass.instance == null || !MS_DramaTableClass.instance.loaded || loading > 0)
        {
            return;
        }
        if (HideUI)
        {
            MenuLayout.SetActive(HideUI);
            talkName.gameObject.SetActive(HideUI);
            talkNameP.gameObject.SetActive(HideUI);
            content.gameObject.SetActive(HideUI);
            contentP.gameObject.SetActive(HideUI);
            dramaDialog.gameObject.SetActive(HideUI);
            dramaDialogP.SetActive(HideUI && Orientation == DeviceOrientation.Portrait);
            HideUI = false;
            return;
        }
        if (isChooseButtonEnable)
        {
            return;
        }
        if (isAreaButtonEnable)
        {
            // Completes the text reveal only; the section continues through AreaButtonClick.
            UpdateDrama(100000f);
            return;
        }
        if (isSRW)
        {
            // While the crawl is held down it runs at ten times speed; OnBGButtonUp restores
            // normal speed.
            TimeScale = 10f;
            return;
        }
        if (isAuto)
        {
            TimeScale = 1f;
            isAuto = false;
            IconSkip.SetActive(false);
            IconAuto.SetActive(false);
            IconSkipP.SetActive(false);
            IconAutoP.SetActive(false);
        }
        // Example: a tap while a line is half shown raises curTextTime to 100000, which is at
        // least 500 steps for any TextSpeed up to 200. The whole line appears, with no click sound
        // because curTextTime is not below 1000.
        if (actionCount > 0)
        {
            UpdateFrame(100000f);
            UpdateFrame2(100000f);
            UpdateDrama(100000f);
            UpdateNPC(100000f);
            UpdateBG(100000f);
            UpdateFadeInOut(100000f);
            UpdateVoice(100000f);
            CheckContinue(100000f);
        }
        else
        {
            NextDrama();
        }
    }

    /// <summary>
    /// Releasing the tap ends the crawl's speed-up.
    /// </summary>
    void OnBGButtonUp()
    {
        if (isSRW)
        {
            TimeScale = 1f;
            return;
        }
    }

    /// <summary>
    /// Advances to the next section, runs all of its acts through PreCommand, then restarts
    /// coCommand for the parts that need loaded assets. Returns false without advancing while
    /// loading, before ShowDrama, or during the crawl. Past the last section, it restores the saved
    /// music, ends through Callback or DestroyUI, and returns true.
    /// </summary>
    bool NextDrama(int index = -1)
    {
        if (loading > 0 || !isStart)
        {
            return false;
        }
        if (isSRW)
        {
            return false;
        }
        if (VoicePlayer != null)
        {
            VoicePlayer.Stop();
        }
        AS_Log.Log("##### NextDrama ");
        curDramaIndex++;

        if (curDramaIndex < MS_DramaTableClass.instance.table.Count)
        {
            logN = string.Empty;
            logC = string.Empty;
            logV = string.Empty;

            MS_DramaSection data = MS_DramaTableClass.instance.table[curDramaIndex];
            // Loop flags are applied in a first pass. NpcAni acts in the same section set the loop
            // mode when they start an animation, so they see the new flag whatever order the acts
            // are in.
            for (int i = 0; i < data.table.Count; i++)
            {
                if (data.table[i].type >= DramaActType.NpcLoop_1 && data.table[i].type <= DramaActType.NpcLoop_5) PreCommand(data.table[i]);
            }
            for (int i = 0; i < data.table.Count; i++)
            {
                if (data.table[i].type < DramaActType.NpcLoop_1 || data.table[i].type > DramaActType.NpcLoop_5) PreCommand(data.table[i]);
            }
            // Only sections that set text add a log entry, using the name and voice gathered in
            // the same pass.
            if (!string.IsNullOrEmpty(logC))
            {
                AddLog(logN, logC, logV);
                AddLogP(logN, logC, logV);
            }
            // Started by name so that this StopCoroutine can cancel a previous section's coCommand
            // that is still waiting on loads.
            StopCoroutine("coCommand");
            StartCoroutine("coCommand", data);
        }
        else
        {
            if (MS_BGMClass.instance != null)
            {
                MS_BGMClass.instance.PlayOld();
            }
            if (Callback != null)
            {
                Callback();
            }
            else
            {
                DestroyUI();
            }
        }
        return true;
    }



    /// <summary>
    /// Loads drama 1, waits until the table reports loaded, then starts at the first section with
    /// no callback, so the end of the drama destroys the layer.
    /// </summary>
    IEnumerator DebugStartDrama()
    {
        yield return new WaitForSeconds(1f);
        MS_DramaTableClass.instance.LoadDrama(1);
        while (!MS_DramaTableClass.instance.loaded)
        {
            yield return null;
        }
        AS_Log.Log("#table " + MS_DramaTableClass.instance.table.Count);
        isStart = true;
        NextDrama();
    }

    /// <summary>
    /// Runs the immediate part of each act when its section starts: text, layout switches, sounds,
    /// counters and the start of asset loads. Acts that need a loaded asset (characters,
    /// backgrounds, the mini icon) are run again by Command after loading ends. Each cast assumes
    /// the act type carries the matching payload class.
    /// </summary>
    void PreCommand(MS_DramaActBase act)
    {
        switch (act.type)
        {
            case DramaActType.Panel:
                MenuLayout.SetActive(((MS_DramaActBool)act).b);
                break;
            case DramaActType.PopupTitle:
                PopupTitle(((MS_DramaActStr)act).str);
                break;
            case DramaActType.TalkName:
                TalkName(((MS_DramaActStr)act).str);
                break;
            case DramaActType.Content:
                SetContent(((MS_DramaActStr)act).str);
                break;
            // Wraps the text at 40 characters and places it at y -540, the bottom edge.
            // UpdateContentSRW scrolls it and calls NextDrama itself once the text has left the
            // top.
            case DramaActType.SRW_Content:
                {
                    isSRW = true;
                    contentSRW.text = StringCommand.LimitMultiLine(((MS_DramaActStr)act).str, 40);
                    ContentSRWLine = contentSRW.text.Split('\n').Length + 1;
                    contentSRW.gameObject.SetActive(true);
                    Vector3 pos = contentSRW.transform.localPosition;
                    pos.y = -540f;
                    contentSRW.transform.localPosition = pos;
                }
                break;

            case DramaActType.AreaButton:
                {
                    SetAreaButton(((MS_DramaActStr)act).str, 0);
                }
                break;
            case DramaActType.PortraitLeftButton:
                {
                    SetAreaButton(((MS_DramaActStr)act).str, 1);
                }
                break;
            case DramaActType.PortraitRightButton:
                {
                    SetAreaButton(((MS_DramaActStr)act).str, 2);
                }
                break;
            case DramaActType.AreaButtonClick:
                {
                    AreaButtonClickNow(((MS_DramaActStr)act).str);
                }
                break;

            case DramaActType.Mini:
                dramaDialog.gameObject.SetActive(false);
                dramaDialog2.gameObject.SetActive(false);
                dramaDialogP.SetActive(false);
                SystemDramaLayer.SetActive(false);
                MiniDramaLayer.SetActive(((MS_DramaActBool)act).b);
                break;
            // Position 1..9 maps to a 3×3 grid read left to right, top to bottom: 1 gives (-450,
            // 275), 5 gives (0, 0) and 9 gives (450, -275).
            case DramaActType.MiniPos:
                {
                    int y = (((MS_DramaActInt)act).v - 1) / 3 - 1;
                    int x = (((MS_DramaActInt)act).v - 1) % 3 - 1;

                    MiniDramaLayer.transform.localPosition = new Vector3(x * 450f, y * 275 * -1f, -5f);
                }
                break;
            case DramaActType.MiniIcon:
                LoadResource(((MS_DramaActStr)act).str, true);
                break;
            case DramaActType.MiniTalkName:
                MiniTalkName.text = ((MS_DramaActStr)act).str;
                break;
            case DramaActType.MiniContent:
                SetContent(((MS_DramaActStr)act).str);
                break;
            case DramaActType.System:
                MiniDramaLayer.SetActive(false);
                dramaDialog.gameObject.SetActive(false);
                dramaDialog2.gameObject.SetActive(false);
                dramaDialogP.SetActive(false);
                SystemDramaLayer.SetActive(((MS_DramaActBool)act).b);
                break;
            // Same 1..9 grid with smaller spacing: 1 gives (-300, 250) and 9 gives (300, -250).
            case DramaActType.SystemPos:
                {
                    int y = (((MS_DramaActInt)act).v - 1) / 3 - 1;
                    int x = (((MS_DramaActInt)act).v - 1) % 3 - 1;

                    SystemDramaLayer.transform.localPosition = new Vector3(x * 300f, y * 250 * -1f, -5f);
                }
                break;
            case DramaActType.SystemContent:
                SetSystemContent(((MS_DramaActStr)act).str);
                break;
            // Skipped when TimeScale is above 3, so fast mode neither plays nor logs voices. A
            // value containing a slash is played as a full path. The load raises the loading
            // count, so LateUpdate and coCommand wait until coWaitLoadVoice sees the clip ready.
            case DramaActType.Voice:
                if (TimeScale <= 3f && VoicePlayer != null)
                {
                    logV = ((MS_DramaActStr)act).str;
                    if (((MS_DramaActStr)act).str.IndexOf("/") != -1)
                    {
                        VoicePlayer.PlayWithPath(((MS_DramaActStr)act).str, true, true);
                    }
                    else
                    {
                        VoicePlayer.Play(((MS_DramaActStr)act).str, true, true);
                    }
                    ++loading;
                    StartCoroutine(coWaitLoadVoice());
                }
                break;
            case DramaActType.Sound:
                if (TimeScale <= 3f && SoundPlayer != null)
                {
                    if (((MS_DramaActStr)act).str.IndexOf("/") != -1)
                    {
                        SoundPlayer.PlayWithPath(((MS_DramaActStr)act).str);
                    }
                    else
                    {
                        SoundPlayer.Play(((MS_DramaActStr)act).str);
                    }
                }
                break;
            // Starts loading the character. When a skin is set, "{0}" in the name is replaced with
            // SkinID. Command does the same replacement, so both passes use the same cache key;
            // SkinID 0 leaves the name as written.
            case DramaActType.Npc_1:
            case DramaActType.Npc_2:
            case DramaActType.Npc_3:
            case DramaActType.Npc_4:
            case DramaActType.Npc_5:
            if(SkinID != 0) LoadResource(string.Format(((MS_DramaActStr)act).str, SkinID), true);
            else LoadResource(((MS_DramaActStr)act).str, true);
                break;
            // The animation name is stored per slot. If the section also places a character in
            // this slot, SetNpc applies the name after loading; otherwise it is applied now to the
            // character already there, using DefaultAni when the name is empty or missing from the
            // skeleton. Slot numbers rely on the five slot act types being consecutive.
            case DramaActType.NpcAni_1:
            case DramaActType.NpcAni_2:
            case DramaActType.NpcAni_3:
            case DramaActType.NpcAni_4:
            case DramaActType.NpcAni_5:
                {
                    int index = act.type - DramaActType.NpcAni_1;
                    npcAni[act.type - DramaActType.NpcAni_1] = ((MS_DramaActStr)act).str;

                    bool bDirty = false;
                    MS_DramaSection data = MS_DramaTableClass.instance.table[curDramaIndex];
                    for (int i = 0; i < data.table.Count; i++)
                    {
                        if (data.table[i].type - DramaActType.Npc_1 == index)
                        {
                            bDirty = true;
                            break;
                        }
                    }
                    if (bDirty == false && npcList[index] != null)
                    {
                        var skeletonAnimation = npcList[index].GetComponent<Spine.Unity.SkeletonAnimation>();
                        if (skeletonAnimation)
                        {
                            skeletonAnimation.loop = npcAniLoop[act.type - DramaActType.NpcAni_1];
                            if (string.IsNullOrEmpty(npcAni[index]) || skeletonAnimation.skeletonDataAsset.GetSkeletonData(true).FindAnimation(npcAni[index]) == null)
                            {
                                skeletonAnimation.AnimationName = DefaultAni;
                                AS_Log.Error("#Error no find animation : " + npcAni[index]);
                            }
                            else
                            {
                                skeletonAnimation.AnimationName = npcAni[index];
                            }
                            // Cleared once used so the name does not carry over into later
                            // sections.
                            npcAni[index] = string.Empty;
                        }
                    }
                }
                break;
            // Only stores the loop flag. It takes effect the next time SetNpc or an NpcAni act
            // starts an animation in this slot.
            case DramaActType.NpcLoop_1:
            case DramaActType.NpcLoop_2:
            case DramaActType.NpcLoop_3:
            case DramaActType.NpcLoop_4:
            case DramaActType.NpcLoop_5:
                {
                    int index = act.type - DramaActType.NpcLoop_1;
                    npcAniLoop[act.type - DramaActType.NpcLoop_1] = ((MS_DramaActBool)act).b;

                    bool bDirty = false;
                    MS_DramaSection data = MS_DramaTableClass.instance.table[curDramaIndex];
                    for (int i = 0; i < data.table.Count; i++)
                    {
                        if (data.table[i].type - DramaActType.Npc_1 == index)
                        {
                            bDirty = true;
                            break;
                        }
                    }
                }
                break;
            // "clear" clears the background at once. Any other name starts loading, and Command
            // shows it later through LoadBG.
            case DramaActType.Bg:
                LoadResource(((MS_DramaActStr)act).str, true);
                if (string.Compare(((MS_DramaActStr)act).str, "clear", true) == 0)
                {
                    BGLoader.ClearBG();
                }
                break;
            // Effect flag passed to the background loader together with the next background.
            case DramaActType.BgEffect:
                BGEffect = ((MS_DramaActBool)act).b;
                break;
            case DramaActType.BGM:
                if (MS_BGMClass.instance != null)
                {
                    MS_BGMClass.instance.Play(((MS_DramaActStr)act).str, false);
                }
                break;
            case DramaActType.BGMOld:
                if (MS_BGMClass.instance != null)
                {
                    MS_BGMClass.instance.Play(((MS_DramaActBool)act).b);
                }
                break;
            case DramaActType.ClearAll:
                NpcClearAll();
                break;
            case DramaActType.ShakeCam:
                ShakeCam(((MS_DramaActBool)act).b);
                break;
            // The main dialog is only shown in landscape. Portrait uses dramaDialogP instead, and
            // RefreshOrientation carries the visibility between the two.
            case DramaActType.Frame:
                MiniDramaLayer.SetActive(false);
                dramaDialog.gameObject.SetActive(Orientation != DeviceOrientation.Portrait);
                dramaDialog2.gameObject.SetActive(false);
                SystemDramaLayer.SetActive(false);
                PopupFrame(((MS_DramaActBool)act).b);
                break;
            case DramaActType.Frame2:
                MiniDramaLayer.SetActive(false);
                dramaDialog.gameObject.SetActive(false);
                dramaDialog2.gameObject.SetActive(true);
                dramaDialogP.SetActive(false);
                SystemDramaLayer.SetActive(false);
                PopupFrame2(((MS_DramaActBool)act).b);
                break;
            // Needs no setup: no timer is started, so the section stays until a tap.
            case DramaActType.WaitClick:
                break;
            // Sets the delay after which CheckContinue advances without a tap. The delay only
            // counts down once every action is done and the line is fully shown.
            case DramaActType.Continue:
                ContinueTimeCount = ((MS_DramaActFloat)act).v;
                break;
            // Counts as a running action, so taps do not advance past it. CheckContinue ends it
            // after the given seconds of unscaled frame time and then advances.
            case DramaActType.Wait:
                actionCount++;
                WaitTimeCount = ((MS_DramaActFloat)act).v;
                break;
            // Destroys one cached object and forgets its path, so a later act with the same path
            // loads it again.
            case DramaActType.DeleteTexture:
                string re = ((MS_DramaActStr)act).str;
                GameObject delgo = textureResource[re];
                if (delgo != null)
                {
                    Destroy(delgo);
                }
                textureResource.Remove(re);
                Resources.UnloadUnusedAssets();
                break;
            // Keeps only the named entry: it is moved to a new dictionary, every other cached
            // object is destroyed, and the new dictionary replaces the cache.
            case DramaActType.DeleteOtherTexture:
                Dictionary<string, GameObject> newDic = new Dictionary<string, GameObject>();
                string reOther = ((MS_DramaActStr)act).str;
                GameObject keyGo = textureResource[reOther];
                if (keyGo != null)
                {
                    newDic.Add(reOther, keyGo);
                    textureResource.Remove(reOther);
                }
                foreach (KeyValuePair<string, GameObject> pair in textureResource)
                {
                    Destroy(pair.Value);
                }
                textureResource.Clear();
                textureResource = newDic;
                Resources.UnloadUnusedAssets();
                break;
            case DramaActType.SetChoose:
                SetChooseButton(((MS_DramaActStr)act).str);
                break;
        }
    }

    /// <summary>
    /// Waits until every load started by PreCommand has finished, then runs the loaded-asset part
    /// of each act in order. NextDrama starts it by name so that a newer section can cancel it.
    /// </summary>
    IEnumerator coCommand(MS_DramaSection data)
    {
        while (loading > 0)
            yield return null;

        for (int i = 0; i < data.table.Count; i++)
        {
            Command(data.table[i]);
        }
    }

    /// <summary>
    /// Second pass over a section's acts once loads are done. It shows the mini icon, sets the
    /// speaker, places characters from the cache, starts their tweens and shows backgrounds. Slot
    /// numbers come from the act type's distance to the first of its five consecutive types.
    /// </summary>
    void Command(MS_DramaActBase act)
    {

        switch (act.type)
        {
            case DramaActType.MiniIcon:
                GameObject minigo;
                // The icon needs a cache entry with a "Texture" child carrying a MeshRenderer,
                // which only image loads have (see Complete). A missing entry hides the icon; an
                // entry of another kind leaves the icon unchanged.
                if (textureResource.TryGetValue(((MS_DramaActStr)act).str, out minigo))
                {
                    if (minigo.transform.Find("Texture") != null && minigo.transform.Find("Texture").GetComponent<MeshRenderer>() != null)
                    {
                        MiniIcon.gameObject.SetActive(true);
                        MiniIcon.SetIcon(minigo.transform.Find("Texture").GetComponent<MeshRenderer>().material.mainTexture, 0);
                    }
                }
                else
                {
                    MiniIcon.gameObject.SetActive(false);
                }
                break;
            case DramaActType.Npc:
                // Act values are 1-based slots, while NpcTalk takes 0..4.
                NpcTalk(((MS_DramaActInt)act).v - 1);
                break;
            case DramaActType.Npc_1:
            case DramaActType.Npc_2:
            case DramaActType.Npc_3:
            case DramaActType.Npc_4:
            case DramaActType.Npc_5:
                if (SkinID != 0) SetNpc(act.type - DramaActType.Npc_1, string.Format(((MS_DramaActStr)act).str, SkinID));
                else SetNpc(act.type - DramaActType.Npc_1, ((MS_DramaActStr)act).str);
                break;
            case DramaActType.NpcMoveX_1:
            case DramaActType.NpcMoveX_2:
            case DramaActType.NpcMoveX_3:
            case DramaActType.NpcMoveX_4:
            case DramaActType.NpcMoveX_5:
                NpcMoveX(act.type - DramaActType.NpcMoveX_1, ((MS_DramaActVec3)act).v);
                break;
            case DramaActType.NpcMoveY_1:
            case DramaActType.NpcMoveY_2:
            case DramaActType.NpcMoveY_3:
            case DramaActType.NpcMoveY_4:
            case DramaActType.NpcMoveY_5:
                NpcMoveY(act.type - DramaActType.NpcMoveY_1, ((MS_DramaActVec3)act).v);
                break;
            case DramaActType.NpcFlip_1:
            case DramaActType.NpcFlip_2:
            case DramaActType.NpcFlip_3:
            case DramaActType.NpcFlip_4:
            case DramaActType.NpcFlip_5:
                NpcFlip(act.type - DramaActType.NpcFlip_1, ((MS_DramaActBool)act).b);
                break;
            case DramaActType.NpcOffset_1:
            case DramaActType.NpcOffset_2:
            case DramaActType.NpcOffset_3:
            case DramaActType.NpcOffset_4:
            case DramaActType.NpcOffset_5:
                NpcOffset(act.type - DramaActType.NpcOffset_1, ((MS_DramaActVec3)act).v);
                break;
            case DramaActType.NpcScale_1:
            case DramaActType.NpcScale_2:
            case DramaActType.NpcScale_3:
            case DramaActType.NpcScale_4:
            case DramaActType.NpcScale_5:
                NpcScale(act.type - DramaActType.NpcScale_1, ((MS_DramaActFloat)act).v);
                break;

            case DramaActType.NpcScaleTo_1:
            case DramaActType.NpcScaleTo_2:
            case DramaActType.NpcScaleTo_3:
            case DramaActType.NpcScaleTo_4:
            case DramaActType.NpcScaleTo_5:
                NpcScaleTo(act.type - DramaActType.NpcScaleTo_1, ((MS_DramaActVec3)act).v);
                break;

            case DramaActType.NpcJump_1:
            case DramaActType.NpcJump_2:
            case DramaActType.NpcJump_3:
            case DramaActType.NpcJump_4:
            case DramaActType.NpcJump_5:
                NpcJump(act.type - DramaActType.NpcJump_1, ((MS_DramaActBool)act).b);
                break;
            case DramaActType.NpcShake_1:
            case DramaActType.NpcShake_2:
            case DramaActType.NpcShake_3:
            case DramaActType.NpcShake_4:
            case DramaActType.NpcShake_5:
                NpcShake(act.type - DramaActType.NpcShake_1, ((MS_DramaActBool)act).b);
                break;
            case DramaActType.Bg:
                LoadBG(((MS_DramaActStr)act).str);
                break;
        }
    }

    /// <summary>
    /// "player" and "playerName", in any case, become the player's name. "GainChar" becomes
    /// ST.s(600000 + CharID), or "ID : " plus CharID when that is empty. The name label is hidden
    /// when the name changes and shown when it stays the same; UpdateDrama shows it again as soon
    /// as the new text starts revealing.
    /// </summary>
    void TalkName(string charName)
    {
        bool isPlayer = (string.Compare(charName, "player", true) == 0);
        if (isPlayer)
        {
            charName = AS_GlobalData.Instance.playerData.playerName;
        }
        if (CharID != 0 && string.Compare(charName, "GainChar", true) == 0)
        {
            charName = ST.s(600000 + CharID);
            if (string.IsNullOrEmpty(charName))
            {
                charName = "ID : " + CharID;
            }
        }
        talkName.gameObject.SetActive(talkName.text == charName);
        talkNameP.gameObject.SetActive(talkNameP.text == charName);
        if (string.Compare(charName, "playerName", true) == 0)
        {
            this.logN = this.talkName.text = this.talkNameP.text = AS_GlobalData.Instance.playerData.playerName;
        }
        else
        {
            this.logN = this.talkName.text = this.talkNameP.text = charName;
        }
    }

    /// <summary>
    /// Starts the typewriter reveal of a new line. The reveal counts as a running action until
    /// UpdateDrama shows the last character. Every text box is cleared, and two wrapped copies are
    /// built: 13 or 26 characters wide for the mini or main box, 19 wide for portrait. "{0}" is
    /// replaced with the player name before the GainChar check.
    /// </summary>
    void SetContent(string str)
    {
        actionCount++;
        curTextCount = 0;
        this.curTextTime = 0f;
        curContent = string.Empty;
        curContentP = string.Empty;
        this.content.text = string.Empty;
        this.contentP.text = string.Empty;
        MiniContent.text = string.Empty;
        SystemContent.text = string.Empty;
        str = string.Format(str, AS_GlobalData.Instance.playerData.playerName);
        // GainChar with a skin picks the text by battle result, falling back to "ID : " plus
        // SkinID when it is empty.
        if (SkinID != 0 && string.Compare(str, "GainChar", true) == 0)
        {
            str = isBattleWin ? CDST.w(SkinID) : CDST.g(SkinID);
            if (string.IsNullOrEmpty(str))
            {
                str = "ID : " + SkinID;
            }
            this.logC = string.IsNullOrEmpty(str) ? string.Empty : str;
            curContent = StringCommand.LimitMultiLine(this.logC, MiniDramaLayer.activeSelf ? 13 : 26);
            curContentP = StringCommand.LimitMultiLine(this.logC, 19);
        }
        else
        {
            this.logC = string.IsNullOrEmpty(str) ? string.Empty : str;
            curContent = StringCommand.LimitMultiLine(this.logC, MiniDramaLayer.activeSelf ? 13 : 26);
            curContentP = StringCommand.LimitMultiLine(this.logC, 19);
        }
        IconNext.SetActive(false);
        IconNextP.SetActive(false);
    }

    /// <summary>
    /// Sets the system box text at once, wrapped at 15 characters, with no reveal and no running
    /// action. Clearing curContent leaves UpdateDrama idle, so the line counts as finished.
    /// </summary>
    void SetSystemContent(string str)
    {
        curTextCount = 0;
        this.curTextTime = 0f;
        this.content.text = string.Empty;
        this.contentP.text = string.Empty;
        MiniContent.text = string.Empty;
        curContent = string.Empty;
        curContentP = string.Empty;
        SystemContent.text = StringCommand.LimitMultiLine(str, 15);
    }

    /// <summary>
    /// Starts or stops the camera shake. It is started and stopped by name so StopCoroutine finds
    /// it, and stopping puts dramaAnchor back at the orientation position.
    /// </summary>
    void ShakeCam(bool b)
    {
        ShakeCamFrame.SetActive(b);
        StopCoroutine("coShakeCam");
        if (b)
        {
            StartCoroutine("coShakeCam");
        }
        else
        {
            dramaAnchor.localPosition = OrientationPos;
        }
    }

    /// <summary>
    /// Starts opening (true) or closing (false) the main dialog from zero or full height; closing
    /// also clears names and texts. UpdateFrame finishes it over a quarter second of scaled time
    /// and then calls NextDrama, so the section advances on its own.
    /// </summary>
    void PopupFrame(bool b)
    {
        actionCount++;
        dramaDialog.localScale = new Vector3(1f, b ? 0 : 1, 1f);
        showFrame = b ? 1 : 0;
        frameScaleCt = b ? 0f : 1f;
        if (!b)
        {
            talkName.text = content.text = talkNameP.text = contentP.text = string.Empty;
        }
    }

    /// <summary>
    /// Same for the second dialog, except that opening it also turns the main text black.
    /// </summary>
    void PopupFrame2(bool b)
    {
        actionCount++;
        dramaDialog2.localScale = new Vector3(1f, b ? 0 : 1, 1f);
        showFrame2 = b ? 1 : 0;
        frameScaleCt2 = b ? 0f : 1f;
        if (!b)
        {
            talkName.text = content.text = talkNameP.text = contentP.text = string.Empty;
        }
        if (b)
        {
            content.color = Color.black;
        }
    }

    /// <summary>
    /// Shows the title banner at width 150. UpdateTitle widens, holds and closes it, and counts the
    /// action done after 2.5 seconds of scaled time.
    /// </summary>
    void PopupTitle(string title)
    {
        actionCount++;
        TitleLayer.SetActive(true);
        Vector2 dimensions = TitleBar1.GetComponent<tk2dSlicedSprite>().dimensions;
        dimensions.x = 150f;
        TitleBar1.GetComponent<tk2dSlicedSprite>().dimensions = dimensions;
        showTitle = true;
        titleScaleCt = 0f;

        tmTitle.gameObject.SetActive(true);
        tmTitle.text = title;
        tmTitle.GetComponent<UIEffectColor>().StartAlpha(0.75f, 0f, 1f);
    }

    /// <summary>
    /// Hands the texture of a cached image entry to the background loader. "clear" is handled in
    /// PreCommand, and entries without a "Texture" child, such as prefabs or failed loads, are
    /// ignored.
    /// </summary>
    void LoadBG(string name)
    {
        if (string.Compare(name, "clear", true) == 0)
        {
            return;
        }
        GameObject bgGO;
        if (textureResource.TryGetValue(name, out bgGO))
        {
            Transform trans = bgGO.transform.Find("Texture");
            if (trans != null)
            {
                bgGO = trans.gameObject;
                MeshRenderer mesh = bgGO.GetComponent<MeshRenderer>();
                BGLoader.SetBG(name, mesh.material.mainTexture, BGEffect);
            }
        }
    }

    /// <summary>
    /// Resets all five slots.
    /// </summary>
    void NpcClearAll()
    {
        for (int i = 0; i < 5; i++)
        {
            NpcClear(i);
        }
    }
    /// <summary>
    /// Detaches the slot's character back to the holding parent and hides it, keeping it in the
    /// cache for reuse, and resets the slot's offset and scale.
    /// </summary>
    void NpcClear(int index)
    {
        npcOffset[index].Set(0f, 0f, 0f);
        npcScale[index].Set(1f, 1f, 1f);
        if (npcList[index] != null)
        {
            npcList[index].transform.parent = dummyTexture.transform.parent;
            npcList[index].gameObject.SetActive(false);
            npcList[index] = null;
        }
    }

    /// <summary>
    /// On a change of speaker, marks the old speaker dirty so UpdateNPC restores its normal depth
    /// and scale. It then restarts the talk scale-up for the new speaker, which counts as a running
    /// action. Naming the same speaker again does nothing.
    /// </summary>
    void NpcTalk(int index)
    {
        if (index != curTalk)
        {
            actionCount++;
            if (curTalk != -1)
            {
                npcDirty[curTalk] = true;
            }
            npcTalkScale.Set(1f, 1f, 1f);
            curTalk = index;
        }
    }

    /// <summary>
    /// Starts an X tween from move.x to move.y at move.z progress per second. For example, (-300,
    /// 0, 2) eases from -300 to 0 in half a second.
    /// </summary>
    void NpcMoveX(int index, Vector3 move)
    {
        actionCount++;
        npcMoveXTime[index] = 0f;
        npcMoveX[index] = move;
    }

    /// <summary>
    /// Same as NpcMoveX, for the Y axis.
    /// </summary>
    void NpcMoveY(int index, Vector3 move)
    {
        actionCount++;
        npcMoveYTime[index] = 0f;
        npcMoveY[index] = move;
    }

    /// <summary>
    /// Scale tween from move.x to move.y at move.z progress per second; the start value is applied
    /// at once through npcScaleCur.
    /// </summary>
    void NpcScaleTo(int index, Vector3 move)
    {
        actionCount++;
        npScaleToXTime[index] = 0f;
        npcScaleTo[index] = move;
        npcScaleCur[index] = move.x;
    }

    /// <summary>
    /// Starts a jump lasting a third of a second of scaled time: UpdateNPC runs the timer from 0 to
    /// 2 at six per second.
    /// </summary>
    void NpcJump(int index, bool b)
    {
        actionCount++;
        npcJumpTime[index] = 0f;
        npcJump[index] = true;
    }

    /// <summary>
    /// Mirrors the character itself; anchor scaling from UpdateNPC still applies on top.
    /// </summary>
    void NpcFlip(int index, bool flip)
    {
        if (npcList[index] != null)
        {
            npcList[index].transform.localScale = new Vector3(flip ? -1f : 1f, 1f, 0f);
        }
    }

    /// <summary>
    /// Applies the offset to the anchor right away; UpdateNPC recomputes the anchor with it
    /// whenever the slot is dirty.
    /// </summary>
    void NpcOffset(int index, Vector3 offset)
    {
        npcOffset[index] = offset;
        if (anchorList[index] != null)
        {
            anchorList[index].transform.localPosition = anchorPos[index] + offset;
        }
    }

    /// <summary>
    /// Applies the scale to the anchor right away; UpdateNPC multiplies it with tween and talk
    /// scales later.
    /// </summary>
    void NpcScale(int index, float scale)
    {
        npcScale[index] = new Vector3(scale, scale, 0f);
        if (anchorList[index] != null)
        {
            anchorList[index].transform.localScale = npcScale[index];
        }
    }

    /// <summary>
    /// Places a cached character into a slot. An empty name or "clear" empties the slot, and a name
    /// not in the cache is skipped. A different previous character is detached and hidden, the
    /// anchor is reset, and the new one is parented at the anchor's origin. Spine characters get
    /// the stored or default animation and fade in when newly shown; images fade in the first time
    /// they receive a fade component.
    /// </summary>
    void SetNpc(int index, string npcName)
    {
        if (string.IsNullOrEmpty(npcName) || string.Compare(npcName, "clear", true) == 0)
        {
            NpcClear(index);
        }
        else
        {
            GameObject go;
            if (!textureResource.TryGetValue(npcName, out go))
            {
                return;
            }
            if (go == null)
            {
                AS_Log.Error("textureResource.TryGetValue: is null : npcName" + npcName);
                return;
            }
            if (npcList[index] != null && npcList[index] != go)
            {
                npcList[index].transform.parent = dummyTexture.transform.parent;
                npcList[index].gameObject.SetActive(false);
            }
            anchorList[index].transform.localPosition = anchorPos[index];
            anchorList[index].transform.localScale = new Vector3(1, 1, 1);
            npcList[index] = go;
            npcOffset[index].Set(0, 0, 0);
            npcScale[index].Set(1, 1, 1);

			// For a set skin, names starting with "BattleChar" take offset and scale from the
			// skin's entry in the position table; for example, a table scale of (1, 1, 1) becomes
			// 110. Without an entry, a fixed offset of (0, -500, 1) and a scale of 160 are used.
			// Marking the slot dirty makes UpdateNPC apply them on the next frame.
			if (SkinID > 0 && npcName.IndexOf("BattleChar") == 0) {
				AS_CharPosDefine posDefine;
				if(AS_CharacterFullPosTable.Instance.PosMTable.TryGetValue(SkinID,out posDefine))
				{
					npcOffset[index]=posDefine.Pos+new Vector3(0,70,1);
					npcScale[index]=posDefine.Scale*110;
				}
				else
				{
					npcOffset[index]=new Vector3(0,-500,1);
					npcScale[index]=new Vector3(160,160,1);
				}
                npcDirty[index] = true;
            }

            go.transform.parent = anchorList[index].transform;
            go.transform.localPosition = new Vector3(0, 0, 0);
            go.transform.localScale = new Vector3(1, 1, 1);
            // Remembers whether the object was hidden, so only a newly shown Spine character fades
            // in.
            bool setActive = false;
            if (!go.activeSelf)
            {
                setActive = true;
                go.SetActive(true);
            }

            Transform t = go.transform.Find("Texture");
            if (t != null)
            {
                UIEffectColor effect = t.GetComponent<UIEffectColor>();
                if (effect == null)
                {
                    effect = t.gameObject.AddComponent<UIEffectColor>();
                    effect.FadeIn(0.25f);
                }
            }

            var skeletonAnimation = go.GetComponent<Spine.Unity.SkeletonAnimation>();
            if (skeletonAnimation)
            {
                skeletonAnimation.loop = npcAniLoop[index];
                if (string.IsNullOrEmpty(npcAni[index]))
                {
                    skeletonAnimation.AnimationName = DefaultAni;
                }
                else if (skeletonAnimation.skeletonDataAsset.GetSkeletonData(true).FindAnimation(npcAni[index]) == null)
                {
                    skeletonAnimation.AnimationName = DefaultAni;
                    AS_Log.Warning("#Error not find animation : [" + npcAni[index] + "], using Stand instead");
                }
                else
                {
                    skeletonAnimation.AnimationName = npcAni[index];
                }
                npcAni[index] = string.Empty;

                if (go.GetComponent<UIEffectColor>() == null)
                {
                    go.AddComponent<UIEffectColor>();
                }
                if (setActive)
                {
                    // In fast mode the fade lasts 0.001 seconds, so it looks instant.
                    go.GetComponent<UIEffectColor>().FadeIn(TimeScale <= 1f ? 0.25f : 0.001f);
                }
            }

            // Names containing "GainCharGrade" play the Animator state "Grade" followed by the
            // grade number, for example Grade3 for grade 3.
            if (npcName.IndexOf("GainCharGrade") != -1)
            {
                if (npcList[index].GetComponent<Animator>() != null)
                {
                    npcList[index].GetComponent<Animator>().Play("Grade" + CharGrade);
                }
            }
        }
    }

    /// <summary>
    /// Turning shake on starts the jitter coroutine; turning it off lets that coroutine end after
    /// its current step.
    /// </summary>
    void NpcShake(int index, bool shake)
    {
        npcShake[index] = shake;
        if (shake)
        {
            StartCoroutine(coNpcShake(index));
        }
    }

    /// <summary>
    /// titleScaleCt runs from 0 to 10 at four per second, so the title lasts 2.5 seconds. The first
    /// quarter second opens the bar, the last quarter second hides the text and closes it, and in
    /// between the width stays at 550. Example: a counter of 0.5 gives a factor of 0.75 after the
    /// ease, so the width is 150 + 300 = 450.
    /// </summary>
    void UpdateTitle(float deltaTime)
    {
        if (!showTitle)
        {
            return;
        }

        titleScaleCt += deltaTime * 4f;

        float myLength = 10f;

        if (titleScaleCt > myLength)
        {
            showTitle = false;
            actionCount--;
            TitleLayer.SetActive(false);
        }
        else
        {
            float factor = 1f;
            if (titleScaleCt <= 1f)
            {
                factor = titleScaleCt;
            }
            else if (titleScaleCt >= myLength - 1f)
            {
                tmTitle.gameObject.SetActive(false);
                factor = myLength - titleScaleCt;
            }

            factor = -factor * factor + 2 * factor;
            Vector2 dimensions = TitleBar1.GetComponent<tk2dSlicedSprite>().dimensions;
            dimensions.x = 150f + factor * 400f;
            TitleBar1.GetComponent<tk2dSlicedSprite>().dimensions = dimensions;
        }

    }

    /// <summary>
    /// Scrolls the crawl up 150 units per scaled second until it passes the computed end height,
    /// then ends the crawl and advances. Example: 5 lines (6 counted), character size 1, font size
    /// 40 and line spacing 1 give an end of 6 × 40 / 10 + 540 = 564. The text travels 1104 units
    /// from -540, about 7.4 seconds, or 0.74 seconds while held at TimeScale 10.
    /// </summary>
    void UpdateContentSRW(float deltaTime)
    {
        if (isSRW)
        {
            Vector3 pos = contentSRW.transform.localPosition;
            pos.y += 150f * deltaTime;
            contentSRW.transform.localPosition = pos;
            if (pos.y > ContentSRWLine * contentSRW.characterSize * contentSRW.fontSize * contentSRW.lineSpacing / 10 + 540f)
            {
                isSRW = false;
                TimeScale = 1f;
                contentSRW.text = string.Empty;
                contentSRW.gameObject.SetActive(false);
                NextDrama();
            }
        }
    }

    /// <summary>
    /// Runs the main dialog's open or close over a quarter second of scaled time, using the ease
    /// curve on its height; a counter of 0.5 gives a height of 0.75. At the end it snaps to 0 or 1,
    /// marks the action done, goes idle and calls NextDrama.
    /// </summary>
    void UpdateFrame(float deltaTime)
    {
        if (showFrame == 0)
        {
            Vector3 dTransform = dramaDialog.localScale;
            frameScaleCt -= deltaTime * 4f;
            if (frameScaleCt < 0f)
            {
                dTransform.y = 0f;
                showFrame = -1;
                actionCount--;
                NextDrama();
            }
            else
            {
                dTransform.y = Fomula(frameScaleCt);
            }
            dramaDialog.localScale = dTransform;
        }
        else if (showFrame == 1)
        {
            Vector3 dTransform = dramaDialog.localScale;
            frameScaleCt += deltaTime * 4f;
            if (frameScaleCt > 1f)
            {
                dTransform.y = 1f;
                showFrame = -1;
                actionCount--;
                NextDrama();
            }
            else
            {
                dTransform.y = Fomula(frameScaleCt);
            }
            dramaDialog.localScale = dTransform;
        }

    }

    /// <summary>
    /// Same as UpdateFrame, for the second dialog with its own counter and state.
    /// </summary>
    void UpdateFrame2(float deltaTime)
    {
        if (showFrame2 == 0)
        {
            Vector3 dTransform = dramaDialog2.localScale;
            frameScaleCt2 -= deltaTime * 4f;
            if (frameScaleCt2 < 0f)
            {
                dTransform.y = 0f;
                showFrame2 = -1;
                actionCount--;
                NextDrama();
            }
            else
            {
                dTransform.y = Fomula(frameScaleCt2);
            }
            dramaDialog2.localScale = dTransform;
        }
        else if (showFrame2 == 1)
        {
            Vector3 dTransform = dramaDialog2.localScale;
            frameScaleCt2 += deltaTime * 4f;
            if (frameScaleCt2 > 1f)
            {
                dTransform.y = 1f;
                showFrame2 = -1;
                actionCount--;
                NextDrama();
            }
            else
            {
                dTransform.y = Fomula(frameScaleCt2);
            }
            dramaDialog2.localScale = dTransform;
        }

    }

    /// <summary>
    /// Reveals one more character whenever the accumulated time reaches TextSpeed, keeping the
    /// remainder, so at most one character appears per frame. A time worth 500 or more steps, or a
    /// TextSpeed of 0, reveals the whole line. Example: with TextSpeed 0.05, an accumulated 0.07
    /// reveals one character and keeps 0.02. The reveal is one running action, ended when the last
    /// character shows.
    /// </summary>
    void UpdateDrama(float deltaTime)
    {
        if (this.curTextCount < this.curContent.Length)
        {
            talkName.gameObject.SetActive(true);
            talkNameP.gameObject.SetActive(true);
            this.curTextTime += deltaTime;
            int limit = curTextCount;
            if (TextSpeed > 0f)
            {
				if (curTextTime / TextSpeed >= 500)
				{
					limit = curContent.Length;
				}
				else if (curTextTime / TextSpeed >= 1f)
                {
                    curTextTime = (curTextTime / TextSpeed - 1f) * TextSpeed;
                    limit++;
                }
            }
            else
            {
                limit = curContent.Length;
            }
            if (curTextCount != limit)
            {
                // The click sound plays only at normal speed. It does not play for the jump caused
                // by a tap, whose delta of 100000 leaves curTextTime far above 1000.
                if (curTextTime < 1000 && TimeScale <= 1.5f && SoundPlayer != null)
                {
                    SoundPlayer.Play("AS_se_Count_digit");
                }
                curTextCount = limit;
                // The portrait copy is wrapped narrower and can be longer. The length difference,
                // never negative, is added to the portrait cut; for example, a 40-character main
                // copy and a 42-character portrait copy show limit + 2 characters in portrait.
                int offset = this.curContentP.Length - this.curContent.Length;
                if (offset < 0)
                {
                    offset = 0;
                }
                // Runs before the completion check because a cut landing inside a color tag moves
                // curTextCount past the tag, which can reach the end of the line.
                string closeTag = textEndRich(this.curContent, this.curTextCount, true);
                int limitP = limit + offset;
                string closeTagP = textEndRich(this.curContentP, limitP, false);
                if (curTextCount >= this.curContent.Length)
                {
                    actionCount--;
                    curTextCount = curContent.Length;
                    AutoTimeCount = 0f;
                    IconNext.SetActive(!isAuto);
                    IconNextP.SetActive(!isAuto);
                }
                if (MiniDramaLayer.activeSelf)
                {
                    MiniContent.text = this.curContent.Substring(0, this.curTextCount) + closeTag;
                }
                else
                {
                    this.content.text = this.curContent.Substring(0, this.curTextCount) + closeTag;
                    this.contentP.text = this.curContentP.Substring(0, limitP) + closeTagP;
                }
            }
        }

    }

    /// <summary>
    /// 表示途中の文字数が<color>タグの中にある場合、閉じタグ"</color>"を返します。
    /// タグ自体の途中で切れる場合は、タグの外まで文字数を進めます。
    /// 足す文字が必要ない場合は空文字を返します。
    /// ModifyCurTextCountがtrueの時、調整後の文字数をcurTextCountに代入します。
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    string textEndRich(string str, int textCount, bool ModifyCurTextCount)
    {
        // Example with "ab<color=red>cd</color>e": the opening tag spans 2..12, "cd" is at 13..14
        // and the closing tag spans 15..22. A count of 5 falls in the opening tag, becomes 14 and
        // gets "</color>", giving "ab<color=red>c</color>". A count of 15 returns "</color>"
        // alone. A count of 16 falls in the closing tag and becomes 23 with nothing added.
        string tmpString = string.Empty;
        int rtn = 0;
        do
        {
            rtn = str.IndexOf("<color", rtn);
            if (rtn != -1)
            {
                int OpenRtn = str.IndexOf(">", rtn);
                int closeRtn = str.IndexOf("</color", OpenRtn);
                int CloseRtn2 = str.IndexOf(">", closeRtn);
                // After these shifts each value is a character count. A count in rtn..OpenRtn cuts
                // the opening tag, one between OpenRtn and closeRtn is inside the coloured text,
                // and one in closeRtn..CloseRtn2 cuts the closing tag.
                rtn += 1;
                OpenRtn += 1;
                closeRtn += 1;
                CloseRtn2 += 1;
                // judge tag area
                if (rtn <= textCount && textCount <= OpenRtn)
                {
                    textCount = OpenRtn + 1;
                    tmpString = "</color>";
                    break;
                }
                else if (OpenRtn < textCount && textCount < closeRtn)
                {
                    tmpString = "</color>";
                    break;
                }
                else if (closeRtn <= textCount && textCount < CloseRtn2)
                {
                    textCount = CloseRtn2;
                    break;
                }
                else
                {
                    // Moves past this tag pair; the loop ends once no later tag starts before the
                    // cut.
                    rtn = CloseRtn2;
                }
            }
        } while (rtn != -1 && rtn < textCount);
        if (ModifyCurTextCount)
        {
            curTextCount = textCount;
        }
        return tmpString;
    }

    /// <summary>
    /// Advances the speaker's scale-up and each slot's scale, move and jump tweens, ending each
    /// with one actionCount decrement. It then rebuilds the anchor of every dirty slot from rest
    /// position, offset, tweened position, jump height and shake. The speaker is drawn 5 units
    /// nearer in z, and the other slots are stacked 0.5 apart per slot.
    /// </summary>
    void UpdateNPC(float deltaTime)
    {

        if (curTalk > -1 && loading == 0)
        {
            // Growing from 1 to 1.03 at 1.75 per second takes about 17 milliseconds, usually one
            // or two frames. The scale-up pauses while loads run.
            if (npcTalkScale.x < 1.03f)
            {
                npcDirty[curTalk] = true;
                npcTalkScale.x += deltaTime * 1.75f;
                if (npcTalkScale.x > 1.03f)
                {
                    actionCount--;
                    npcTalkScale.x = 1.03f;
                }
                npcTalkScale.y = npcTalkScale.x;
            }
        }
        Vector3 move;
        for (int i = 0; i < 5; i++)
        {
            move = npcScaleTo[i];
            if (move.z != 0f)
            {
                npcDirty[i] = true;
                npScaleToXTime[i] += deltaTime * move.z;
                if (npScaleToXTime[i] >= 1f)
                {
                    actionCount--;
                    npcScaleTo[i].z = 0f;
                    npcScaleCur[i] = move.y;
                }
                else
                {
                    // Eased interpolation; for example, a tween from 1 to 2 at progress 0.5 gives
                    // 1.75.
                    npcScaleCur[i] = Mathf.Lerp(move.x, move.y, Fomula(npScaleToXTime[i]));
                }
            }
            move = npcMoveX[i];
            if (move.z != 0f)
            {
                npcDirty[i] = true;
                npcMoveXTime[i] += deltaTime * move.z;
                if (npcMoveXTime[i] >= 1f)
                {
                    actionCount--;
                    npcMoveX[i].z = 0f;
                    npcPos[i].x = move.y;
                }
                else
                {
                    npcPos[i].x = Mathf.Lerp(move.x, move.y, Fomula(npcMoveXTime[i]));
                }
            }
            move = npcMoveY[i];
            if (move.z != 0f)
            {
                npcDirty[i] = true;
                npcMoveYTime[i] += deltaTime * move.z;
                if (npcMoveYTime[i] >= 1f)
                {
                    actionCount--;
                    npcMoveY[i].z = 0f;
                    npcPos[i].y = move.y;
                }
                else
                {
                    npcPos[i].y = Mathf.Lerp(move.x, move.y, Fomula(npcMoveYTime[i]));
                }
            }

            // Jump height is 0 at progress 0 and 2, peaking at 80 at progress 1.
            float v = 0f;
            if (npcJump[i])
            {
                npcDirty[i] = true;
                npcJumpTime[i] += deltaTime * 6f;
                if (npcJumpTime[i] >= 2f)
                {
                    actionCount--;
                    npcJump[i] = false;
                    npcJumpTime[i] = 2f;
                }
                v = Fomula(npcJumpTime[i]) * NPC_JUMP_HIGH;

            }

            if (npcShake[i])
            {
                npcDirty[i] = true;
            }

            if (npcDirty[i])
            {
                npcDirty[i] = false;
                anchorList[i].transform.localPosition = anchorPos[i] + npcOffset[i] + npcPos[i] + new Vector3(0f, v, 0f) + npcShakePos[i];
                // For the speaker, npcScaleCur is added to the talk scale: 0.2 gives 1.23 times
                // npcScale. For other slots it is a factor: 1.2 gives 1.2 times npcScale, and 0 or
                // less leaves npcScale unchanged.
                if (i == curTalk)
                {
                    anchorList[i].transform.localPosition += new Vector3(0f, 0f, -5f);
                    Vector3 v3 = npcTalkScale;
                    if (npcScaleCur[i] > 0f)
                    {
                        v3.x += npcScaleCur[i];
                        v3.y += npcScaleCur[i];
                    }
                    anchorList[i].transform.localScale = Vector3.Scale(npcScale[i], v3);
                }
                else
                {
                    anchorList[i].transform.localPosition += new Vector3(0f, 0f, 0.5f * i);
                    if (npcScaleCur[i] > 0f)
                    {
                        anchorList[i].transform.localScale = Vector3.Scale(npcScale[i], new Vector3(npcScaleCur[i], npcScaleCur[i], 1f));
                    }
                    else
                    {
                        anchorList[i].transform.localScale = npcScale[i];
                    }
                }
            }
        }
    }

    void UpdateBG(float deltaTime)
    {
    }

    void UpdateFadeInOut(float deltaTime)
    {
    }

    /// <summary>
    /// Ends the voice action on the frame the remaining voice time crosses zero. The count keeps
    /// going negative afterwards, which coWaitLoadVoice reads as no voice playing.
    /// </summary>
    void UpdateVoice(float deltaTime)
    {
        if (VoiceTimeCount > 0 && VoiceTimeCount - deltaTime <= 0)
        {
            actionCount--;
        }
        VoiceTimeCount -= deltaTime;
    }

    /// <summary>
    /// Decides automatic advance with priority Wait, then Continue, then auto mode. A Wait counts
    /// down unscaled Time.deltaTime, so fast mode and taps do not shorten it, and it blocks the
    /// other two. Continue waits until no action is running and the line is finished. Auto mode
    /// advances AutoTime seconds after the line finished, but holds while a choice is shown.
    /// </summary>
    void CheckContinue(float deltaTime)
    {
        if (WaitTimeCount > 0f)
        {
            WaitTimeCount -= Time.deltaTime;
            if (WaitTimeCount <= 0f)
            {
                WaitTimeCount = -1f;
                actionCount--;
                NextDrama();
            }
            return;
        }

        if (ContinueTimeCount > 0f)
        {
            if (actionCount == 0 && this.curTextCount >= this.curContent.Length)
            {
                ContinueTimeCount -= deltaTime;
                if (ContinueTimeCount <= 0f)
                {
                    ContinueTimeCount = -1f;
                    NextDrama();
                }
            }
        }
        else
        {
            if (isAuto && this.curTextCount >= this.curContent.Length)
            {
                AutoTimeCount += deltaTime;
                if (AutoTimeCount > AutoTime)
                {
                    if (isChooseButtonEnable) return;
                    AutoTimeCount = 0f;
                    NextDrama();
                }
            }
        }
    }

    /// <summary>
    /// Every 0.075 seconds, alternates x by ±8 and picks y as +8 or -8 at random around the
    /// orientation position. It never ends on its own; ShakeCam(false) stops it.
    /// </summary>
    IEnumerator coShakeCam()
    {
        int old = 0;
        while (true)
        {
            old++;
            dramaAnchor.localPosition = OrientationPos + new Vector3(old % 2 == 0 ? 8f : -8f, UnityEngine.Random.Range(0, 2) % 2 == 0 ? 8f : -8f, 0f);
            yield return new WaitForSeconds(0.075f);
        }
    }

    /// <summary>
    /// Same jitter at ±5 in x and ±3 in y, stored per slot. UpdateNPC adds it, and shaking keeps
    /// the slot dirty.
    /// </summary>
    IEnumerator coNpcShake(int npc)
    {
        int old = 0;
        do
        {
            old++;
            npcShakePos[npc] = new Vector3(old % 2 == 0 ? 5f : -5f, UnityEngine.Random.Range(0, 2) % 2 == 0 ? 3f : -3f, 0f);
            yield return new WaitForSeconds(0.075f);
        }
        while (npcShake[npc]);
    }

    /// <summary>
    /// Releases the loading count taken in PreCommand once the clip is ready, and records the
    /// clip's length. A new voice action is counted only when no voice time was left, so a voice
    /// replacing one still running does not add a second action.
    /// </summary>
    IEnumerator coWaitLoadVoice()
    {
        while (!VoicePlayer.Loaded)
        {
            yield return null;
        }
        loading--;
        if (VoiceTimeCount <= 0 && VoicePlayer.voiceLength > 0)
        {
            actionCount++;
        }
        VoiceTimeCount = VoicePlayer.voiceLength;
    }

    /// <summary>
    /// Starts an area prompt that blocks progress until tapped: it shows the matching arrow and
    /// wraps the named scene object, polling every frame when that object does not exist yet. The
    /// action is counted at once, so taps only complete text meanwhile.
    /// </summary>
    void SetAreaButton(string button, int index)
    {
        actionCount++;
        isAreaButtonEnable = true;
        for (int i = 0; i < ArrowObject.Length; i++)
        {
            ArrowObject[i].SetActive(i == index);
        }
        GameObject go = GameObject.Find(button);
        if (go == null)
        {
            StartCoroutine(coFindAreaButton(button));
        }
        else
        {
            SetAreaButton(go);
        }
    }

    IEnumerator coFindAreaButton(string button)
    {
        GameObject go = null;
        do
        {
            go = GameObject.Find(button);
            yield return null;
        }
        while (go == null);
        SetAreaButton(go);
    }

    /// <summary>
    /// Copies the target's tk2dUIItem message settings and collider onto the overlay button, so
    /// tapping the overlay acts like tapping the target. The highlight scale steps by collider
    /// size: 1 when either side is 150 or less, 1.5 when either side is 300 or less, otherwise 2;
    /// for example, 200 by 400 gives 1.5. A target without a BoxCollider or tk2dUIItem gets no
    /// overlay.
    /// </summary>
    void SetAreaButton(GameObject go)
    {
        BoxCollider collider = go.GetComponent<BoxCollider>();
        if (collider != null)
        {
            tk2dUIItem item = go.GetComponent<tk2dUIItem>();
            if (item != null)
            {
                sendMessageTarget = item.sendMessageTarget;
                SendMessageOnDownMethodName = item.SendMessageOnDownMethodName;
                SendMessageOnUpMethodName = item.SendMessageOnUpMethodName;
                SendMessageOnClickMethodName = item.SendMessageOnClickMethodName;

                AreaButton.SetActive(true);
                BoxCollider BC = AreaButton.GetComponent<BoxCollider>();
                if (collider.size.x <= 150f || collider.size.y <= 150f)
                {
                    AreaButtonBG.transform.localScale = new Vector3(1f, 1f, 1f);
                }
                else if (collider.size.x <= 300f || collider.size.y <= 300f)
                {
                    AreaButtonBG.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
                }
                else
                {
                    AreaButtonBG.transform.localScale = new Vector3(2f, 2f, 1f);
                }
                BC.center = collider.center;
                BC.size = collider.size;

                StartCoroutine(coAreaButtonPos(go));
            }
        }
    }

    /// <summary>
    /// Keeps the overlay on the target's world position each frame, at the overlay's own depth,
    /// until the prompt ends or no action is running.
    /// </summary>
    IEnumerator coAreaButtonPos(GameObject go)
    {
        bool checkPos = true;
        do
        {
            if (!isAreaButtonEnable || actionCount == 0)
            {
                break;
            }
            Vector3 v = go.transform.position;
            v.z = AreaButton.transform.position.z;
            AreaButton.transform.position = v;
            yield return null;
        }
        while (checkPos);
    }

    /// <summary>
    /// Forwards the click to the wrapped target's click method with this component as the argument,
    /// clears the prompt, and advances.
    /// </summary>
    void AreaButtonClick()
    {
        if (loading > 0 || !isStart)
        {
            return;
        }
        if (isSRW)
        {
            return;
        }

        actionCount--;
        AS_Log.Log("#drama area button : " + SendMessageOnClickMethodName);
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
        {
            sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
        }
        isAreaButtonEnable = false;
        AreaButton.SetActive(false);
        sendMessageTarget = null;
        SendMessageOnDownMethodName = string.Empty;
        SendMessageOnUpMethodName = string.Empty;
        SendMessageOnClickMethodName = string.Empty;
        NextDrama();
    }

    /// <summary>
    /// Clicks the named object on the script's behalf without waiting for the player. It waits for
    /// the object to exist, sends its click message and clears the prompt, but does not advance the
    /// section.
    /// </summary>
    void AreaButtonClickNow(string button)
    {
        actionCount++;
        isAreaButtonEnable = true;
        for (int i = 0; i < ArrowObject.Length; i++)
        {
            ArrowObject[i].SetActive(false);
        }
        StartCoroutine(coAreaButtonClickNow(button));
    }

    IEnumerator coAreaButtonClickNow(string button)
    {
        GameObject go = null;
        do
        {
            go = GameObject.Find(button);
            yield return null;
        }
        while (go == null);
        BoxCollider collider = go.GetComponent<BoxCollider>();
        if (collider != null)
        {
            tk2dUIItem item = go.GetComponent<tk2dUIItem>();
            if (item != null)
            {
                sendMessageTarget = item.sendMessageTarget;
                SendMessageOnDownMethodName = item.SendMessageOnDownMethodName;
                SendMessageOnUpMethodName = item.SendMessageOnUpMethodName;
                SendMessageOnClickMethodName = item.SendMessageOnClickMethodName;
            }
        }
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
        {
            sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
        }
        actionCount--;
        isAreaButtonEnable = false;
        sendMessageTarget = null;
        SendMessageOnDownMethodName = string.Empty;
        SendMessageOnUpMethodName = string.Empty;
        SendMessageOnClickMethodName = string.Empty;
    }

    /// <summary>
    /// Shows the single choice button, which blocks taps, auto mode and the menu until
    /// ChooseButtonClick. Text longer than 20 by StringCommand.GetLimit widens the button: with 30,
    /// character size 1 and font size 40, the sprite is 30 × 40 / 10 / 2 + 100 = 160 wide and the
    /// collider 180.
    /// </summary>
    void SetChooseButton(string str)
    {
        actionCount++;
        isChooseButtonEnable = true;
        ChooseLayer.SetActive(true);
        ChooseLayer.GetComponent<UIEffectColor>().ReStart();
        ChooseText.text = str;

        int sLen = StringCommand.GetLimit(str);
        if (sLen > 20)
        {
            tk2dSlicedSprite button = ChooseButton.transform.Find("ButtonGraphic").GetComponent<tk2dSlicedSprite>();
            Vector2 spriteSize = button.dimensions;

            spriteSize.x = (((float)sLen * ChooseText.characterSize * ChooseText.fontSize) / 10f) / 2f + 100f;
            button.dimensions = spriteSize;

            Vector2 collSize = ChooseButton.GetComponent<BoxCollider>().size;
            collSize.x = spriteSize.x + 20f;
            ChooseButton.GetComponent<BoxCollider>().size = collSize;
        }
    }

    /// <summary>
    /// Ends the choice and advances.
    /// </summary>
    void ChooseButtonClick()
    {
        actionCount--;
        isChooseButtonEnable = false;
        ChooseLayer.SetActive(false);
        NextDrama();
    }

    #region Resource
    /// <summary>
    /// Starts loading an image or prefab unless the path is empty, "clear" or already cached. The
    /// extension is dropped and the file is read as an asset bundle from persistentDataPath; for
    /// example, "chara/a.png" becomes persistentDataPath + "/chara/a.unity3d". The loading count
    /// rises here and falls in WaitLoadAsset one frame after the result is cached.
    /// </summary>
    public void LoadResource(string path, bool isNpc = true, bool force = false)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        if (string.Compare(path, "clear", true) == 0)
        {
            return;
        }
        if (textureResource.ContainsKey(path))
        {
            return;
        }
		++loading;

        string bundlePath = Path.HasExtension(path) ? Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path) : path;
        var filepath = Application.persistentDataPath + "/" + bundlePath + ".unity3d";
        AssetBundleCreateRequest assetBundleLoaded = AssetBundle.LoadFromFileAsync(filepath);
        StartCoroutine(WaitLoadAsset(path, assetBundleLoaded));
    }

    private IEnumerator DelayOneFrameToCountDown()
    {
        yield return null;
        --loading;
    }

    private IEnumerator WaitLoadAsset(string path, AssetBundleCreateRequest assetBundleLoaded)
    {
        yield return assetBundleLoaded;

        UnityEngine.Texture tt = null;
        GameObject go = null;

        // A bundle's main asset is used as a texture, or else as a GameObject. The bundle is
        // unloaded with false so the loaded asset stays usable.
        if (assetBundleLoaded.assetBundle != null)
        {
            tt = assetBundleLoaded.assetBundle.mainAsset as Texture;
            if (tt == null)
            {
                go = assetBundleLoaded.assetBundle.mainAsset as GameObject;
            }
            assetBundleLoaded.assetBundle.Unload(false);
            assetBundleLoaded = null;
        }

        Complete(path, go, tt);

        yield return null;
        --loading;
    }

    /// <summary>
    /// Caches a scene object for the path. Without a bundle asset, it tries Resources with the same
    /// extensionless path. A texture becomes a clone of dummyTexture sized in pixels and lifted by
    /// half its height so its bottom sits at the anchor: 512×1024 gives scale (512, 1024) at y 512.
    /// A texture 32 pixels high or less is hidden. A prefab is instantiated hidden and parked far
    /// off until SetNpc places it.
    /// </summary>
    private void Complete(string path, GameObject go, UnityEngine.Texture tt)
    {
        if (tt == null && go == null)
        {
            UnityEngine.Object tmp = Resources.Load(Path.HasExtension(path) ? Path.GetDirectoryName(path) + '/' + Path.GetFileNameWithoutExtension(path) : path);

            if (tmp != null)
            {
                tt = (tmp as UnityEngine.Texture);
                if (tt == null)
                {
                    go = (tmp as GameObject);
                }
            }
        }

        if (tt != null)
        {
            go = Instantiate(dummyTexture) as GameObject;
			go.transform.parent = dummyTexture.transform.parent;
            go.transform.localEulerAngles = dummyTexture.transform.localEulerAngles;
            go.SetActive(false);
            go.name = path;
            MeshRenderer mesh = go.transform.Find("Texture").GetComponent<MeshRenderer>();
            mesh.enabled = tt.height > 32;
            mesh.material.shader = Shader.Find("Unlit Texture Alpha Blended");
            mesh.material.mainTexture = tt;
            mesh.transform.localPosition = new Vector3(0f, tt.height * 0.5f, 0f);
            mesh.transform.localScale = new Vector3(tt.width, tt.height, 1f);
            textureResource.Add(path, go);
        }
        else if (go != null)
        {
            go = Instantiate(go) as GameObject;
            go.SetActive(false);
			go.transform.parent = dummyTexture.transform.parent;
            go.transform.localEulerAngles = dummyTexture.transform.localEulerAngles;
            go.transform.localPosition = new Vector3(10000f, 10000f, 0f);
            go.transform.localScale = new Vector3(1f, 1f, 1f);
            go.name = path;

			if(go.GetComponent<BoxCollider>() != null)
			{
				go.GetComponent<BoxCollider>().enabled = false;
			}

            var skeletonAnimation = go.GetComponent<Spine.Unity.SkeletonAnimation>();
            if (skeletonAnimation)
            {
                if (go.GetComponent<UIEffectColor>() == null)
                {
                    go.AddComponent<UIEffectColor>();
                }
            }
            textureResource.Add(path, go);
            go.layer = 0; // default
        }
        else
        {
            // When nothing loads, an empty "error" object is cached so the path is not requested
            // again.
            go = new GameObject();
            go.name = "error";
			go.transform.parent = dummyTexture.transform.parent;
            go.transform.localEulerAngles = dummyTexture.transform.localEulerAngles;
            textureResource[path] = go;
        }
    }
    #endregion

    /// <summary>
    /// Closes both log layouts, whichever orientation is shown.
    /// </summary>
    void LogCloseButtonClick()
    {
        LogLayout.SetActive(false);
        LogLayoutP.SetActive(false);
    }

    /// <summary>
    /// Adds a log row below the previous one, with the name, the text wrapped at 28 and a voice
    /// button when a voice was played. LogY then drops by 0.06 per line plus 0.16, and the scroll
    /// area grows to match. Example: 3 lines from -0.03 give -0.37 and a content length of 0.47.
    /// </summary>
    void AddLog(string n, string c, string v)
    {
        GameObject go = Instantiate(DummyButton) as GameObject;
        go.transform.parent = DummyButton.transform.parent;
        go.transform.localEulerAngles = new Vector3();
        go.transform.localScale = DummyButton.transform.localScale;
        go.SetActive(true);
        go.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0f, this.LogY, 0f);
        go.GetComponent<MS_DramaLogButtonClass>().voice = v;
        go.GetComponent<MS_DramaLogButtonClass>().VoicePlayer = VoicePlayer;
        go.transform.Find("VoiceButton").gameObject.SetActive(!string.IsNullOrEmpty(v));
        go.transform.Find("Name").GetComponent<TextMesh>().text = n;
        GameObject change = go.transform.Find("Content").gameObject;
        change.SetActive(true);
        change.GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(c, 28);
        List<string> line = StringCommand.LimitMultiLineArray(c, 28);
        this.LogY -= 0.06f;
        this.LogY -= ((float)line.Count) * 0.06f;
        this.LogY -= 0.1f;
        ScrollAreaClass.ContentLength = Mathf.Abs(LogY) + 0.1f;
    }

    /// <summary>
    /// Portrait copy of AddLog, wrapped at 19 and tracked by LogYP.
    /// </summary>
    void AddLogP(string n, string c, string v)
    {
        GameObject go = Instantiate(DummyButtonP) as GameObject;
        go.transform.parent = DummyButtonP.transform.parent;
        go.transform.localEulerAngles = new Vector3();
        go.transform.localScale = DummyButtonP.transform.localScale;
        go.SetActive(true);
        go.transform.localPosition = DummyButtonP.transform.localPosition + new Vector3(0f, this.LogYP, 0f);
        go.GetComponent<MS_DramaLogButtonClass>().voice = v;
        go.GetComponent<MS_DramaLogButtonClass>().VoicePlayer = VoicePlayer;
        go.transform.Find("VoiceButton").gameObject.SetActive(!string.IsNullOrEmpty(v));
        go.transform.Find("Name").GetComponent<TextMesh>().text = n;
        GameObject change = go.transform.Find("Content").gameObject;
        change.SetActive(true);
        change.GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(c, 19);
        List<string> line = StringCommand.LimitMultiLineArray(c, 19);
        this.LogYP -= 0.06f;
        this.LogYP -= ((float)line.Count) * 0.06f;
        this.LogYP -= 0.1f;
        ScrollAreaClassP.ContentLength = Mathf.Abs(LogYP) + 0.1f;
    }

    /// <summary>
    /// Switches the layout between portrait and landscape; Unknown counts as portrait, and any
    /// other value changes nothing. Portrait shifts the layout by half the UI height above 1620:
    /// 1920 gives 150, placing dramaAnchor at y 550 with scale 0.7407407 and the menu at (400,
    /// -370). Landscape rotates by 90 or -90 degrees and moves the menu right by the same
    /// half-extra height.
    /// </summary>
    void RefreshOrientation(DeviceOrientation orientation)
    {
        DeviceOrientation orientationOld = Orientation;
        orientation = orientation == DeviceOrientation.Unknown ? DeviceOrientation.Portrait : orientation;

        Vector3 vMenu;
        vMenu = new Vector3();
        if (orientation == DeviceOrientation.Portrait)
        {
            float height = (ScreenCmd.HightUI() - 1620) / 2f;
            Vector3 po = Portrait.transform.localPosition;
            po.y = height;
            Portrait.transform.localPosition = po;
            OrientationPos = new Vector3(0f, 400f + height, 0f);
            OrientationScale = new Vector3(0.7407407f, 0.7407407f, 1f);
            OrientationRot = new Vector3(0f, 0f, 0f);
            vMenu = new Vector3(400f, -520f + height, 0f);
            // The visible dialog and an open log carry over to the other orientation's copy.
            dramaDialogP.SetActive(dramaDialog.gameObject.activeSelf);
            dramaDialog.gameObject.SetActive(false);
            Portrait.SetActive(true);
            LandScape.SetActive(false);
            if (LogLayout.activeSelf)
            {
                LogLayoutP.SetActive(true);
            }
        }
        else if (orientation == DeviceOrientation.LandscapeLeft ||
                orientation == DeviceOrientation.LandscapeRight)
        {
            OrientationPos = new Vector3(0f, 0f, 0f);
            OrientationScale = new Vector3(1f, 1f, 1f);
            OrientationRot = new Vector3(0f, 0f, orientation == DeviceOrientation.LandscapeRight ? 90f : -90f);
            vMenu = new Vector3(680f + (ScreenCmd.HightUI() - 1620) / 2, 0f, 0f);
            if (orientationOld != DeviceOrientation.LandscapeLeft &&
                orientationOld != DeviceOrientation.LandscapeRight)
            {
                dramaDialog.gameObject.SetActive(dramaDialogP.activeSelf);
                dramaDialogP.SetActive(false);
            }
            Portrait.SetActive(false);
            LandScape.SetActive(true);
            LandScape.transform.localEulerAngles = OrientationRot;
            if (LogLayoutP.activeSelf)
            {
                LogLayout.SetActive(true);
            }
        }
        else
        {
            return;
        }
        Orientation = orientation;
        dramaAnchor.transform.localPosition = OrientationPos;
        dramaAnchor.transform.localScale = OrientationScale;
        dramaAnchor.transform.localEulerAngles = OrientationRot;
        dramaAnchorRot.transform.localEulerAngles = OrientationRot;
        OptionLayout.transform.localEulerAngles = OrientationRot;
        MenuAnchor.localPosition = vMenu;
    }

    /// <summary>
    /// Lets other code place a slot and set its loop flag directly, outside the act table.
    /// </summary>
    public void SetNpcPosNScale(int index, Vector3 pos, float scale, bool loop)
    {
        NpcOffset(index, pos);
        NpcScale(index, scale);
        npcAniLoop[index] = loop;
    }

    /// <summary>
    /// Applies an animation to the slot's current character at once; the slot must hold a
    /// character. Unlike the NpcAni act, the stored name is kept afterwards.
    /// </summary>
    public void SetAni(int index, string aniName)
    {
        npcAni[index] = aniName;
        var skeletonAnimation = npcList[index].GetComponent<Spine.Unity.SkeletonAnimation>();
        if (skeletonAnimation)
        {
            skeletonAnimation.loop = npcAniLoop[index];
            if (string.IsNullOrEmpty(npcAni[index]) || skeletonAnimation.skeletonDataAsset.GetSkeletonData(true).FindAnimation(npcAni[index]) == null)
            {
                skeletonAnimation.AnimationName = DefaultAni;
                AS_Log.Error("#Error no find animation : " + npcAni[index]);
            }
            else
            {
                skeletonAnimation.AnimationName = aniName;
            }
        }

    }

    public void PlayMoveToX(int index, Vector3 moveTo)
    {
        // Marking the table loaded lets LateUpdate run the tween even when no drama table was
        // loaded.
        MS_DramaTableClass.instance.loaded = true;
        NpcMoveX(index, moveTo);
    }
    public void PlayMoveToY(int index, Vector3 moveTo)
    {
        MS_DramaTableClass.instance.loaded = true;
        NpcMoveY(index, moveTo);
    }
    public void PlayScaleTo(int index, Vector3 scaleTo)
    {
        MS_DramaTableClass.instance.loaded = true;
        NpcScaleTo(index, scaleTo);
    }

}
