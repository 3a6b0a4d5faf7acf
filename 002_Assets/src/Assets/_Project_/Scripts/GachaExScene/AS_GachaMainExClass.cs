/*
 * Runs a gacha (character draw) screen built from one prefab, with a static instance field so
 * other screens can reach it. Show asks the server for the gacha list. SendClientGetGachaList then
 * starts coBuildGachaList, which downloads any missing button and banner images before building
 * the title icons. SelectGacha reads the chosen gacha's AS_GachaInfo and sets up the buttons and
 * balance display for its currency: friend points, an exchange ticket, or magic stones with
 * optional gacha tickets. A button click fills GachaCount, GachaTicket and ConfirmCallback and
 * opens one of three confirm dialogs. ConfirmClick runs the callback, which checks the balance and
 * starts a request coroutine; on success that coroutine downloads character patches, updates
 * achievements, fades the screen and hands the drawn characters to AS_GachaEffectClass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using tk2dRuntime.TileMap;

/// <summary>
/// Must share its GameObject with AS_GachaTitleClass and AS_GachaDownloadClass, because
/// coBuildGachaList and both send coroutines fetch them with GetComponent.
/// </summary>
public class AS_GachaMainExClass : MonoBehaviour {
    /// <summary>
    /// Root of the whole screen. Awake finds every child relative to it, Show and the effect
    /// hand-off toggle it, and DestroyUI destroys it.
    /// </summary>
    public GameObject GachMainLayer;

    private GameObject PlayerInfoLayer;
    private UIFadeInOut PlayerFadeInOut;
    private tk2dTextMesh TextMeshPlayerPointF;
    private tk2dTextMesh TextMeshPlayerPoint;
    private tk2dTextMesh TextMeshPlayerTicket;

    private GameObject GachaConfirm;
    private UIFadeInOut ConfirmFadeInOut;
    private GameObject GachaConfirm1;
    private UIFadeInOut Confirm1FadeInOut;
    private GameObject GachaConfirm2;
    private UIFadeInOut Confirm2FadeInOut;

    private GameObject TitleBarLayer;

    private GameObject ButtonList;
    private GameObject OnceGachaButton;
    private GameObject NineGachaButton;
    private GameObject TicketGachaButton;
    private GameObject NineTicketGachaButton;
    private GameObject OnceFriendButton;
    private GameObject NineFriendButton;
    private GameObject NoneGachaButton;

    private GameObject GachaExchangeButton;
    private GameObject GachaExchangeInfo;

    private GameObject InfoLayer;

    private bool GachaStone = false;
    /// <summary>
    /// When true, NormalGacha checks and spends gacha tickets instead of magic stones, and the flag
    /// is passed to the rare-gacha request and to ShowRare. SetGacha, SetFrinedGacha and
    /// ConfirmTicketClick write it.
    /// </summary>
    private bool GachaTicket = false;

    /// <summary>
    /// The action the YES button of any confirm dialog runs. SetGacha sets it to NormalGacha and
    /// SetFrinedGacha sets it to FrinedGacha, so it always matches the last dialog opened.
    /// </summary>
    private Action ConfirmCallback;

    /// <summary>
    /// Snapshot of AS_TutorialClass.Gacha() taken in Show. Cost labels, free and discount badges,
    /// and the exchange widgets read this snapshot, while button visibility and the click handlers
    /// query the tutorial class live.
    /// </summary>
    private bool tutorial = false;
    /// <summary>
    /// Set by NormalGacha while the tutorial defers the draw. It makes SendClientRareGacha download
    /// only the first drawn character, is passed on to AS_GachaEffectClass, and is then cleared.
    /// </summary>
    private bool DownloadPatch = false;

    /// <summary>
    /// Retry counter for the image downloads in coBuildGachaList. Each retry increments it and goes
    /// through ReConnecting(BuildGachaList); after three retries a failing file is skipped. It
    /// resets after each finished file and after a successful list reply.
    /// </summary>
    private int DownloadError;

    /// <summary>
    /// Set in Awake and cleared by DestroyUI and OnDestroy. CreateUI instantiates the prefab only
    /// while it is null.
    /// </summary>
    public static AS_GachaMainExClass instance = null;

    /// <summary>
    /// When true, FrinedGacha and NormalGacha skip the server and run debugGacha with made-up
    /// characters.
    /// </summary>
    public bool isDebug = false;
    /// <summary>
    /// Fade-in time in seconds for the full-screen overlay shown just before the effect screen
    /// opens. All three paths to the effect screen in this class use it.
    /// </summary>
    public float Step1BlackScreen = 0.5f;
    public float Step2Rune = 0.5f;
    public float Step3RuneEff = 1.4f;
    public float Step3EggPopUp = 1.75f;
    public float Step4EggHide = 1.0f;
    public float Step5WhileScreen = 1.0f;
    public float Step6CutinWait = 0.5f;
    public float Step7CharNWhileScreen = 1.0f;
    /// <summary>
    /// Used only by debugGacha: debugFriend picks ShowFriend over ShowRare, and debugCount is the
    /// number of fake characters, clamped to 1..9.
    /// </summary>
    public bool debugFriend = false;
    public int debugCount = 1;
    private string DEFAULT_GACHA_RARE = "menu_bu_gacha1";
    private string DEFAULT_GACHA_FRIEND = "menu_bu_gacha2";

    /// <summary>
    /// Key passed to AS_GachaList.Instance.Find everywhere in this class. It starts at -1, and Show
    /// sets it to 1 before the list arrives. GachaID mirrors the found entry's ID and is only
    /// forwarded to the exchange screen.
    /// </summary>
    private int GachaType = -1;
    private int GachaID = -1;
    /// <summary>
    /// Number of draws in the pending request. The SetGacha variants and SetFrinedGacha write it;
    /// the balance checks, the request and the effect screen read it.
    /// </summary>
    private int GachaCount = 1;

    /// <summary>
    /// Text sprite collection kept from LoadCollectionData. SendClientGetGachaList waits up to two
    /// seconds for it before building the list.
    /// </summary>
    private tk2dSpriteCollectionData CollectionData;

    /// <summary>
    /// Caches child objects by path. The names must match the GachaExLayer prefab: Transform.Find
    /// returns null for a missing child, and the following .gameObject access then throws.
    /// </summary>
    private void Awake() {
        instance = this;
        PlayerInfoLayer = GachMainLayer.transform.Find("PlayerInfo").gameObject;
        PlayerFadeInOut = PlayerInfoLayer.transform.GetComponent<UIFadeInOut>();
        TitleBarLayer = GachMainLayer.transform.Find("TitleBar").gameObject;
        InfoLayer = GachMainLayer.transform.Find("InfoLayer").gameObject;
        // Hidden until coBuildGachaList has finished downloading images and built the title icons.
        InfoLayer.SetActive(false);
        ButtonList = GachMainLayer.transform.Find("Button").gameObject;
        OnceGachaButton = ButtonList.transform.Find("OnceGachaButton").gameObject;
        NineGachaButton = ButtonList.transform.Find("NineGachaButton").gameObject;
        TicketGachaButton = ButtonList.transform.Find("TicketGachaButton").gameObject;
        NineTicketGachaButton = ButtonList.transform.Find("NineTicketGachaButton").gameObject;
        OnceFriendButton = ButtonList.transform.Find("OnceFriendButton").gameObject;
        NineFriendButton = ButtonList.transform.Find("NineFriendButton").gameObject;
        NoneGachaButton = ButtonList.transform.Find("NoneGachaButton").gameObject;
        GachaExchangeButton = ButtonList.transform.Find("GachaExchangeButton").gameObject;
        GachaExchangeInfo = GachMainLayer.transform.Find("GacheExchangeInfo").gameObject;

        GachaConfirm = GachMainLayer.transform.Find("GachaConfirm").gameObject;
        ConfirmFadeInOut = GachaConfirm.GetComponent<UIFadeInOut>();
        GachaConfirm1 = GachMainLayer.transform.Find("GachaConfirm1").gameObject;
        Confirm1FadeInOut = GachaConfirm1.GetComponent<UIFadeInOut>();
        GachaConfirm2 = GachMainLayer.transform.Find("GachaConfirm2").gameObject;
        Confirm2FadeInOut = GachaConfirm2.GetComponent<UIFadeInOut>();

        // fix JP POS
        if (AS_ProjectSetting.Instance.localization == AS_Localization.JP)
        {
            // The same offsets are used for all six priced buttons. For a 9+1 gacha, SelectGacha
            // later moves NineGachaButton's labels 20 units further left (-103 to -123) to fit the
            // two-digit "10".
            OnceGachaButton.transform.Find("ButtonGraphic/Count").localPosition = new Vector3(-103, -35, -2);
            OnceGachaButton.transform.Find("ButtonGraphic/CountShd").localPosition = new Vector3(-102f, -40, -1);

            NineGachaButton.transform.Find("ButtonGraphic/Count").localPosition = new Vector3(-103, -35, -2);
            NineGachaButton.transform.Find("ButtonGraphic/CountShd").localPosition = new Vector3(-102f, -40, -1);

            TicketGachaButton.transform.Find("ButtonGraphic/Count").localPosition = new Vector3(-103, -35, -2);
            TicketGachaButton.transform.Find("ButtonGraphic/CountShd").localPosition = new Vector3(-102f, -40, -1);

            NineTicketGachaButton.transform.Find("ButtonGraphic/Count").localPosition = new Vector3(-103, -35, -2);
            NineTicketGachaButton.transform.Find("ButtonGraphic/CountShd").localPosition = new Vector3(-102f, -40, -1);

            OnceFriendButton.transform.Find("ButtonGraphic/Count").localPosition = new Vector3(-103, -35, -2);
            OnceFriendButton.transform.Find("ButtonGraphic/CountShd").localPosition = new Vector3(-102f, -40, -1);

            NineFriendButton.transform.Find("ButtonGraphic/Count").localPosition = new Vector3(-103, -35, -2);
            NineFriendButton.transform.Find("ButtonGraphic/CountShd").localPosition = new Vector3(-102f, -40, -1);
        }
    }

    /// <summary>
    /// Gives the background a texture from Resources and an alpha-blended particle shader, then
    /// starts the asynchronous sprite loading.
    /// </summary>
    private void Start() {
        GameObject BG = GachMainLayer.transform.Find("BG").gameObject;
        MeshRenderer mr = BG.GetComponent<MeshRenderer>();
        mr.material.mainTexture = (Texture)Resources.Load("BattleUI/Quest_Bg1", typeof(Texture));
        mr.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
        StartCoroutine(LoadCollectionData());
    }

    /// <summary>
    /// Loads two localized sprite bundles one after the other and waits a frame at a time for each.
    /// The first bundle's data is kept in CollectionData; the second is used only inside this
    /// coroutine. If either bundle returns no data, its SetSprite block is skipped and the prefab's
    /// default sprites stay.
    /// </summary>
    IEnumerator LoadCollectionData() {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(GachMainLayer, AS_Define.GetLocalizationPath() + "/UI/GachaExTextSpriteCollection", false);
        while (!loader.Loaded) {
            yield return null;
        }
        CollectionData = loader.Data;
        // The loader is reset right after its Data is copied, so CollectionData keeps the only
        // reference this class holds.
        loader.Reset();
        if (CollectionData != null) {
            Transform TimeTF = TitleBarLayer.transform.Find("GachaIcon/Icon/Time");
            AS_EditorSetSprite.SetSprite(TimeTF, "TimeD", CollectionData, "text_day");
            AS_EditorSetSprite.SetSprite(TimeTF, "TimeM", CollectionData, "text_min");
            AS_EditorSetSprite.SetSprite(TimeTF, "TimeH", CollectionData, "text_hours");
            AS_EditorSetSprite.SetSprite(TimeTF, "Time", CollectionData, "text_timeleft");

            AS_EditorSetSprite.SetSprite(GachaConfirm1, "Text1", CollectionData, "Hold-2");
            AS_EditorSetSprite.SetSprite(GachaConfirm1, "Text2", CollectionData, "text_use");
            AS_EditorSetSprite.SetSprite(GachaConfirm1, "BuyButton/ButtonGraphic/Text", CollectionData, "text_BuyStone");

            AS_EditorSetSprite.SetSprite(GachaConfirm2, "Text1", CollectionData, "Hold-2");
            AS_EditorSetSprite.SetSprite(GachaConfirm2, "Text2", CollectionData, "text_use");
            AS_EditorSetSprite.SetSprite(GachaConfirm2, "GachaButton/ButtonGraphic/Text", CollectionData, "text_keepon");
            AS_EditorSetSprite.SetSprite(GachaConfirm2, "TicketButton/ButtonGraphic/Text", CollectionData, "text_keepon");
            AS_EditorSetSprite.SetSprite(GachaConfirm2, "BuyButton/ButtonGraphic/Text", CollectionData, "text_BuyStone");

            AS_EditorSetSprite.SetSprite(GachaConfirm, "Text1", CollectionData, "Hold-2");
            AS_EditorSetSprite.SetSprite(GachaConfirm, "Text2", CollectionData, "text_use");
            AS_EditorSetSprite.SetSprite(GachaConfirm, "Text3", CollectionData, "FriendPT-brown");
            AS_EditorSetSprite.SetSprite(GachaConfirm, "Text4", CollectionData, "FriendPT-brown");

            AS_EditorSetSprite.SetSprite(OnceGachaButton, "ButtonGraphic", CollectionData, "main_bu_gacha2");
            AS_EditorSetSprite.SetSprite(OnceGachaButton, "ButtonGraphic/Text", CollectionData, "PerConsume_3");
            AS_EditorSetSprite.SetSprite(OnceGachaButton, "ButtonGraphic/FirstDiscount/AnchorText2/Text2", CollectionData, "Gacha_3stone_01");
            AS_EditorSetSprite.SetSprite(OnceGachaButton, "ButtonGraphic/FirstDiscount/AnchorText/Text", CollectionData, "Gacha_3stone_02");
            AS_EditorSetSprite.SetSprite(OnceGachaButton, "ButtonGraphic/FreeGacha", CollectionData, "FreeGacha");

            AS_EditorSetSprite.SetSprite(NineGachaButton, "ButtonGraphic", CollectionData, "main_bu_gacha2");
            AS_EditorSetSprite.SetSprite(NineGachaButton, "ButtonGraphic/Text", CollectionData, "PerConsume_3");
            AS_EditorSetSprite.SetSprite(NineGachaButton, "ButtonGraphic/AlwayGold/Text", CollectionData, "Gacha_4stars_01");

            AS_EditorSetSprite.SetSprite(TicketGachaButton, "ButtonGraphic", CollectionData, "main_bu_gacha3");
            AS_EditorSetSprite.SetSprite(TicketGachaButton, "ButtonGraphic/Text", CollectionData, "PerConsume_3");

            AS_EditorSetSprite.SetSprite(NineTicketGachaButton, "ButtonGraphic", CollectionData, "main_bu_gacha3");
            AS_EditorSetSprite.SetSprite(NineTicketGachaButton, "ButtonGraphic/Text", CollectionData, "PerConsume_3");

            AS_EditorSetSprite.SetSprite(OnceFriendButton, "ButtonGraphic", CollectionData, "main_bu_gacha1");
            AS_EditorSetSprite.SetSprite(OnceFriendButton, "ButtonGraphic/Text", CollectionData, "PerConsume_3");

            AS_EditorSetSprite.SetSprite(NineFriendButton, "ButtonGraphic", CollectionData, "main_bu_gacha1");
            AS_EditorSetSprite.SetSprite(NineFriendButton, "ButtonGraphic/Text", CollectionData, "PerConsume_3");

            AS_EditorSetSprite.SetSprite(NoneGachaButton, "ButtonGraphic", CollectionData, "main_bu_gacha2");
            AS_EditorSetSprite.SetSprite(NoneGachaButton, "ButtonGraphic/Text", CollectionData, "PerConsume_3");

            AS_EditorSetSprite.SetSprite(ButtonList, "GachaExchangeButton/ButtonGraphic/Text", CollectionData, "ExchangeGacha");
            AS_EditorSetSprite.SetSprite(GachMainLayer, "GacheExchangeInfo/Icon", CollectionData, "exchangegacha_count");
            AS_EditorSetSprite.SetSprite(GachMainLayer, "GacheExchangeInfo/Icon2", CollectionData, "exchangegacha_times");
        }

        loader = AS_AssetsBundleCollectionDataClass.Load(GachMainLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
        while (!loader.Loaded) {
            yield return null;
        }
        // YES/NO labels for the three confirm dialogs come from the common collection, not the
        // gacha one.
        if (loader.Data != null) {
            AS_EditorSetSprite.SetSprite(GachaConfirm1, "GachaButton/ButtonGraphic/Text", loader.Data, "YES");
            AS_EditorSetSprite.SetSprite(GachaConfirm1, "TicketButton/ButtonGraphic/Text", loader.Data, "YES");
            AS_EditorSetSprite.SetSprite(GachaConfirm1, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
            AS_EditorSetSprite.SetSprite(GachaConfirm1, "Cancel2Button/ButtonGraphic/Text", loader.Data, "NO");
            AS_EditorSetSprite.SetSprite(GachaConfirm2, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
            AS_EditorSetSprite.SetSprite(GachaConfirm, "StartButton/ButtonGraphic/Text", loader.Data, "YES");
            AS_EditorSetSprite.SetSprite(GachaConfirm, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
        }
        loader.Reset();
    }

    /// <summary>
    /// Builds the screen from Resources under the main UI camera's middle-centre anchor and copies
    /// the prefab's local position. The layer is left inactive, so Show must be called to display
    /// it. Nothing happens while instance is set.
    /// </summary>
    public static void CreateUI() {
        if (instance == null) {
            GameObject uiPrefab = Resources.Load("UIPrefabs/GachaExLayer", typeof(GameObject)) as GameObject;
            GameObject uiLayer = (GameObject)GameObject.Instantiate(uiPrefab);
            uiLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            uiLayer.transform.localPosition = uiPrefab.transform.localPosition;
            uiLayer.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the root layer and clears instance, so a later CreateUI builds a fresh copy.
    /// </summary>
    public static void DestroyUI() {
        if (instance != null) {
            Destroy(instance.GachMainLayer);
            instance = null;
        }
    }

    private void OnDestroy() {
        instance = null;
    }

    /// <summary>
    /// Entry point from outside. It hides the top bar and every sub-layer, resets the selection and
    /// requests the gacha list; the layers reappear once the list and images are ready. The
    /// tutorial snapshot is taken here, so it stays fixed until the next Show.
    /// </summary>
    public void Show() {
        if (AS_TopBarClass.instance != null)
        {
            AS_TopBarClass.instance.gameObject.SetActive(false);
        }

        tutorial = AS_TutorialClass.Gacha();
        GachMainLayer.SetActive(true);
        TitleBarLayer.SetActive(false);
        InfoLayer.SetActive(false);
        PlayerInfoLayer.SetActive(false);
        GachaConfirm.SetActive(false);
        GachaConfirm1.SetActive(false);
        GachaType = 1;
        GachaID = 0;
        // The connecting message stays up until SendClientGetGachaList has its reply, or until it
        // retries.
        AS_ConnectingMsgClass.Show();
        ClientGetGachaList();
    }

    /// <summary>
    /// Returns from the draw effect without another list request. All layers are shown at once and
    /// the current GachaType is reselected without the slide-in effect.
    /// </summary>
    public void ShowFromEffect() {
        if (AS_TopBarClass.instance != null)
        {
            AS_TopBarClass.instance.gameObject.SetActive(false);
        }

        GachMainLayer.SetActive(true);
        PlayerInfoLayer.SetActive(true);
        TitleBarLayer.SetActive(true);
        InfoLayer.SetActive(true);
        GachaConfirm.SetActive(false);
        GachaConfirm1.SetActive(false);
        SelectGacha(GachaType, false);
    }

    /// <summary>
    /// Restores the top bar, destroys the exchange screen if it is open, and leaves closing to
    /// AS_MainButtonBarClass.
    /// </summary>
    public void Hide() {
        if (AS_TopBarClass.instance != null)
        {
            AS_TopBarClass.instance.Show();
        }

        if (AS_GachaExchangeClass.instance != null) {
            AS_GachaExchangeClass.DestroyUI();
        }
        AS_MainButtonBarClass.instance.HideComplete();
    }

    /// <summary>
    /// Fills the balance panel at the top. Slot PriceInfo0 shows the gacha's main currency; for
    /// stone gachas that accept tickets, slot PriceInfo1 shows the ticket count. With effect set,
    /// the panel slides vertically from -150 to 0; otherwise it snaps to y = 0.
    /// </summary>
    public void LoadPlayerInfo(bool effect = false) {
        PlayerInfoLayer.SetActive(true);
        if (effect)
        {
            PlayerFadeInOut.MoveEffectV(-150, 0, UIFadeInOut.DefSpeed, true);
        }
        else
        {
            Vector3 p = PlayerInfoLayer.transform.localPosition;
            p.y = 0;
            PlayerInfoLayer.transform.localPosition = p;
        }

        // Assumes GachaType exists in the list; a null result would throw on the next field
        // access.
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        int i = 0;
        GameObject info = PlayerInfoLayer.transform.transform.Find("Anchor/PriceInfo" + i).gameObject;
        info.transform.Find("Icon").gameObject.SetActive(false);
        info.transform.Find("IconT2").gameObject.SetActive(false);
        info.transform.Find("IconS").gameObject.SetActive(false);
        info.transform.Find("IconT").gameObject.SetActive(false);
        // Currency priority: friend points first, then an exchange ticket (exTicketID > 0), then
        // magic stones. By the end, i holds how many slots were filled, 1 or 2.
        if (Gacha.useFriendPoint)
        {
            info.transform.Find("Icon").gameObject.SetActive(true);
            info.transform.Find("Point").GetComponent<tk2dTextMesh>().text =
                AS_GlobalData.Instance.playerData.friendPoint.ToString();
            i++;
        } else if (Gacha.exTicketID > 0) {
            info.transform.Find("IconT2").gameObject.SetActive(true);
            AS_ItemData d = AS_GlobalData.Instance.GetExGachaTicketData(Gacha.exTicketID);
            info.transform.Find("Point").GetComponent<tk2dTextMesh>().text =
                d.count.ToString();
            i++;
        }
        else
        {
            info.transform.Find("IconS").gameObject.SetActive(true);
            info.transform.Find("Point").GetComponent<tk2dTextMesh>().text =
                AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
            i++;
            if (Gacha.useTicket)
            {
                info = PlayerInfoLayer.transform.transform.Find("Anchor/PriceInfo" + i).gameObject;
                info.transform.Find("Icon").gameObject.SetActive(false);
                info.transform.Find("IconT2").gameObject.SetActive(false);
                info.transform.Find("IconS").gameObject.SetActive(false);
                info.transform.Find("IconT").gameObject.SetActive(true);
                info.transform.Find("Point").GetComponent<tk2dTextMesh>().text =
                    AS_GlobalData.Instance.systemItem.gachaTicket.ToString();
                i++;
            }
        }
        // Shows the filled slots, hides the rest and centres them 400 units apart. With i = 2: j =
        // 0 gives x = (-0.5 + 0) * 400 = -200 and j = 1 gives 200. With i = 1, the single slot
        // sits at x = 0.
        for (int j = 0; j < 2; ++j)
        {
            Transform p = PlayerInfoLayer.transform.transform.Find("Anchor/PriceInfo" + j);

            p.gameObject.SetActive(j < i);
            if (j < i)
            {
                Vector3 pp = p.localPosition;
                pp.x = (-((float)i - 1) / 2.0f + j) * 400.0f;
                PlayerInfoLayer.transform.transform.Find("Anchor/PriceInfo" + j).localPosition = pp;
            }
        }
    }

    /// <summary>
    /// Configures the button bar for one gacha. It writes the cost and draw-count labels for the
    /// gacha's currency, refreshes the exchange widgets, picks the visible button pair, plays the
    /// pop-in effect and updates the balance panel. Callers use it on first display, on return from
    /// the effect screen and after every draw reply.
    /// </summary>
    public void SelectGacha(int gachaType, bool buttonEffect = true) {
        GachaType = gachaType;
        ButtonList.SetActive(true);
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        GachaID = Gacha.ID;
        if (Gacha.useFriendPoint)
        {
            // A friendPointCount of 0 means "use AS_Define.DEFAULT_FRIEND_GACHA_POINT".
            // FrinedGacha, SetFrinedGacha and NineFrinedGachaClick apply the same rule.
            int pcount = Gacha.friendPointCount == 0 ? AS_Define.DEFAULT_FRIEND_GACHA_POINT : Gacha.friendPointCount;
            int count = AS_GlobalData.Instance.playerData.friendPoint / pcount;
            // The multi-draw count is how many draws the points can pay for, clamped to 2..9. For
            // example, 730 points at 200 per draw gives 3 draws and an expense of 600. With only
            // 100 points the count is still 2 (expense 400); FrinedGacha rejects the shortfall at
            // confirm time.
            count = count < 2 ? 2 : count > 9 ? 9 : count;
            OnceFriendButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text =
                pcount.ToString();
            NineFriendButton.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text =
                count.ToString();
            NineFriendButton.transform.Find("ButtonGraphic/CountShd").GetComponent<tk2dTextMesh>().text =
                count.ToString();
            NineFriendButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text =
                (count * pcount).ToString();
        } else if (Gacha.exTicketID > 0) {
            TicketGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text =
                Gacha.exTicketCount.ToString();
            AS_ItemData d = AS_GlobalData.Instance.GetExGachaTicketData(Gacha.exTicketID);
            int count = d.count / Gacha.exTicketCount;
            count = count < 2 ? 2 : count > 9 ? 9 : count;
            NineTicketGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text =
                (Gacha.exTicketCount * count).ToString();          
            NineTicketGachaButton.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text =
                count.ToString();
            NineTicketGachaButton.transform.Find("ButtonGraphic/CountShd").GetComponent<tk2dTextMesh>().text =
                count.ToString();
            TicketGachaButton.transform.Find("ButtonGraphic/Icon").gameObject.SetActive(false);
            TicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(true);
            NineTicketGachaButton.transform.Find("ButtonGraphic/Icon").gameObject.SetActive(false);
            NineTicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(true);
            // The ticket icon differs per exchange ticket, so its texture is loaded from a local
            // bundle. LoadTicket keeps the IconT2 renderers hidden until a texture is set.
            StartCoroutine(LoadTicket(Gacha.exTicketID));
        }
        else {
            bool freeEnabled = false;
            freeEnabled = (!tutorial && AS_GlobalData.Instance.freeGacha > 0);
            OnceGachaButton.transform.Find("ButtonGraphic/FreeGacha").gameObject.SetActive(freeEnabled);
            OnceGachaButton.transform.Find("ButtonGraphic/FirstDiscount").gameObject.SetActive(!tutorial && AS_GlobalData.Instance.dailyFirstGacha && !freeEnabled);
            // Single-draw stone cost: 0 when a free draw is available, 3 for the daily first draw,
            // 5 otherwise. During the tutorial the cost is always 5. NormalGacha applies the same
            // order when it checks the balance.
            int count = 5;
            if (!tutorial)
            {
                if (AS_GlobalData.Instance.freeGacha > 0)
                {
                    count = 0;
                }
                else if (AS_GlobalData.Instance.dailyFirstGacha)
                {
                    count = 3;
                }
            }
            OnceGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text =
                count.ToString();
            NineGachaButton.transform.Find("ButtonGraphic/AlwayGold").gameObject.SetActive(true);
            // The nine-draw cost label is fixed at 45, which matches NormalGacha's check of 5 *
            // GachaCount for GachaCount = 9.
            NineGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text =
                "45";
            tk2dTextMesh tm = NineGachaButton.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>();
            // A 9+1 gacha shows "10" on the multi-draw button, while the request still uses the
            // GachaCount set by NineGachaClick.
            var s = Gacha.is9Plus1 ? "10" : "9";
            NineGachaButton.transform.Find("ButtonGraphic/CountShd").GetComponent<tk2dTextMesh>().text =
                s;
            tm.text = s;
            if (AS_ProjectSetting.Instance.localization == AS_Localization.JP && Gacha.is9Plus1) {
                NineGachaButton.transform.Find("ButtonGraphic/Count").localPosition = new Vector3(-123, -35, -2);
                NineGachaButton.transform.Find("ButtonGraphic/CountShd").localPosition = new Vector3(-122f, -40, -1);
            }
            // Switches the single ticket button to the gacha-ticket icon and cost 1. Whether the
            // button is visible is decided below.
            if (Gacha.useTicket && AS_GlobalData.Instance.systemItem.gachaTicket > 0)
            {
                TicketGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text =
                    "1";
                TicketGachaButton.transform.Find("ButtonGraphic/Icon").gameObject.SetActive(true);
                TicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(false);
            }
        }

        RefreshGachaExchange();

        // During the tutorial only the two stone buttons are offered, whatever the gacha's
        // currency.
        if (AS_TutorialClass.Gacha())
        {
            OnceFriendButton.SetActive(false);
            NineFriendButton.SetActive(false);
            OnceGachaButton.SetActive(true);
            NineGachaButton.SetActive(true);
            TicketGachaButton.SetActive(false);
            NineTicketGachaButton.SetActive(false);
            NoneGachaButton.SetActive(false);
        }
        else
        {
            OnceFriendButton.SetActive(Gacha.useFriendPoint);
            NineFriendButton.SetActive(Gacha.useFriendPoint);
            // Outside the tutorial, the friend pair shows when useFriendPoint is set. Otherwise
            // the stone pair shows when exTicketID is 0 and the ticket pair when it is positive.
            // Ordinary gacha tickets are therefore offered through the GachaConfirm2 dialog that
            // OneGachaClick opens.
            bool b = (!Gacha.useFriendPoint && Gacha.exTicketID == 0);
            OnceGachaButton.SetActive(b);
            NineGachaButton.SetActive(b);
            b = (!Gacha.useFriendPoint && Gacha.exTicketID > 0);
            TicketGachaButton.SetActive(b);
            NineTicketGachaButton.SetActive(b);
            NoneGachaButton.SetActive(false);
        }

        // Only buttons active at this point get the scale pop-in, so the visibility step above
        // must come first.
        if (OnceFriendButton.activeSelf)
        {
            OnceFriendButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f);
        }
        if (NineFriendButton.activeSelf)
        {
            NineFriendButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f);
        }

        if (OnceGachaButton.activeSelf)
        {
            OnceGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f);
        }
        if (NineGachaButton.activeSelf)
        {
            NineGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f);
        }

        if (TicketGachaButton.activeSelf)
        {
            TicketGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f);
        }
        if (NineTicketGachaButton.activeSelf)
        {
            NineTicketGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f);
        }

        if (NoneGachaButton.activeSelf)
        {
            NoneGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f);
        }

        LoadPlayerInfo(buttonEffect);
    }

    /// <summary>
    /// Updates the selectable-gift progress for the current gacha. Count shows draws towards the
    /// next gift, GetCount shows gifts earned out of the maximum, and the button badge shows
    /// unclaimed gifts. The widgets show only outside the tutorial, while gifts remain unclaimed
    /// and when bannerIndex is 0.
    /// </summary>
    public void RefreshGachaExchange(int bannerIndex = 0)
    {
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        int gift_count = Gacha.selectableGiftGet - Gacha.selectableGiftReceived;
        bool g = (gift_count > 0);
        if (Gacha.selectableGiftGachaNeed > 0 && Gacha.selectableGiftGet < Gacha.selectableGiftMax)
        {
            // Progress wraps at the requirement: 23 draws with selectableGiftGachaNeed = 10 shows
            // "3/10". It shows "-/-" once selectableGiftGet reaches the maximum or no requirement
            // is set.
            GachaExchangeInfo.transform.Find("Count").GetComponent<tk2dTextMesh>().text = (Gacha.selectableGiftGachaCount % Gacha.selectableGiftGachaNeed) + "/" + Gacha.selectableGiftGachaNeed;
        }
        else
        {
            GachaExchangeInfo.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "-/-";
        }
        GachaExchangeInfo.transform.Find("GetCount").GetComponent<tk2dTextMesh>().text = Gacha.selectableGiftGet + "/" + Gacha.selectableGiftMax;

        GachaExchangeButton.transform.Find("Count").GetComponent<tk2dTextMesh>().text = gift_count > 0 ? gift_count.ToString() : "0";
        GachaExchangeInfo.SetActive(!tutorial && Gacha.selectableGiftMax > 0 && Gacha.selectableGiftReceived < Gacha.selectableGiftMax && bannerIndex == 0);
        GachaExchangeButton.SetActive(!tutorial && Gacha.selectableGiftMax > 0 && Gacha.selectableGiftReceived < Gacha.selectableGiftMax && bannerIndex == 0);
    }

    /// <summary>
    /// Also used as the retry callback for ReConnecting, so a retry rescans and restarts from the
    /// first missing file.
    /// </summary>
    public void BuildGachaList() {
        StartCoroutine(coBuildGachaList());
    }

    /// <summary>
    /// Collects the button icons and banners of the active gachas that are not yet in
    /// persistentDataPath/Image, downloads them one at a time, then builds the title icons and
    /// shows the info layer. Files already on disk are skipped, so after a retry only the remaining
    /// files are fetched again.
    /// </summary>
    IEnumerator coBuildGachaList() {
        // Local time minus the server offset in seconds gives the time that the start and end
        // strings are compared against.
        DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
        List<string> filenameList = new List<string>();
        for (int i = 0; i < AS_GachaList.Instance.infoList.Count; ++i)
        {
            AS_GachaInfo Gacha = AS_GachaList.Instance.infoList[i];
            // While the tutorial snapshot is set, only type 1 entries are considered, matching the
            // GachaType that Show selects.
            if (tutorial && Gacha.type != 1)
            {
                continue;
            }

            DateTime startTime, endTime;
            // A failed parse, including an empty string, leaves DateTime.MinValue. An empty start
            // with a valid end is treated as already started and runs until the end. An empty end
            // with a valid start gives MinValue as the end, which excludes the entry. Only when
            // both strings are empty is the entry always active.
            DateTime.TryParseExact(Gacha.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out startTime);
            DateTime.TryParseExact(Gacha.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out endTime);
            if ((startTime < TimeNow && TimeNow < endTime) || (string.IsNullOrEmpty(Gacha.startTime) && (string.IsNullOrEmpty(Gacha.endTime))))
            {
                string path;
                // Looked up for every entry but read only in the exTicketID > 0 branches below.
                AS_ItemData d = AS_GlobalData.Instance.GetExGachaTicketData(Gacha.exTicketID);
                if (!string.IsNullOrEmpty(Gacha.buttonIcon))
                {
                    path = Application.persistentDataPath + "/Image/" + Gacha.buttonIcon;
                    if (!File.Exists(path))
                    {
                        // For entries with exTicketCheck and an exchange ticket, images are
                        // fetched only when the player holds enough tickets for one draw or has
                        // unclaimed gifts. All other entries are always fetched.
                        if (Gacha.exTicketCheck && Gacha.exTicketID > 0)
                        {
                            if (d.count >= Gacha.exTicketCount || Gacha.selectableGiftGet - Gacha.selectableGiftReceived > 0)
                            {
                                filenameList.Add(Gacha.buttonIcon);
                            }
                        }
                        else
                        {
                            filenameList.Add(Gacha.buttonIcon);
                        }
                    }
                }
                // Banners follow the same missing-file and ticket rule as the button icon.
                for (int j = 0; j < Gacha.bannerList.Count; ++j)
                {
                    if (!string.IsNullOrEmpty(Gacha.bannerList[j]))
                    {
                        path = Application.persistentDataPath + "/Image/" + Gacha.bannerList[j];
                        if (!File.Exists(path))
                        {
                            if (Gacha.exTicketCheck && Gacha.exTicketID > 0)
                            {
                                if (d.count >= Gacha.exTicketCount || Gacha.selectableGiftGet - Gacha.selectableGiftReceived > 0)
                                {
                                    filenameList.Add(Gacha.bannerList[j]);
                                }
                            }
                            else
                            {
                                filenameList.Add(Gacha.bannerList[j]);
                            }
                        }
                    }
                }
            }
        }
        // The connecting message shows only when there is something to download and is hidden
        // again after the loop.
        if (filenameList.Count > 0)
        {
            AS_ConnectingMsgClass.Show();
        }
        for (int i = 0; i < filenameList.Count; ++i)
        {
            AS_ClientImageLoader command = new AS_ClientImageLoader();
            command.Execute(filenameList[i]);
            // Polls once per frame until a reply arrives. On timeout, an error reply breaks out to
            // the checks below. A non-error timeout restarts the whole build while fewer than
            // three retries have been used; after that it breaks out and goes on.
            do
            {
                yield return null;
                if (command.IsTimeout())
                {
                    if (command.IsError())
                    {
                        break;
                    }
                    else if (DownloadError < 3)
                    {
                        DownloadError++;
                        AS_ConnectingMsgClass.ReConnecting(BuildGachaList);
                        yield break;
                    }
                    break;
                }
            } while (!command.CheckReply());
            // An unparsable reply always restarts the build through ReConnecting and does not
            // count against DownloadError.
            if (command.ParseError())
            {
                AS_Log.Error("Parse Reply Fail - coBuildGachaList");
                AS_ConnectingMsgClass.ReConnecting(BuildGachaList);
                yield break;
            }
            // A failed, non-error result retries while under three attempts. Otherwise the file is
            // given up and the counter is reset before the next file.
            if (command.result)
            {
            }
            else if (!command.IsError() && DownloadError < 3)
            {
                DownloadError++;
                AS_ConnectingMsgClass.ReConnecting(BuildGachaList);
                yield break;
            }
            DownloadError = 0;
        }
        if (filenameList.Count > 0)
        {
            AS_ConnectingMsgClass.hide();
        }

        // Runs once all downloads are done or skipped. Title icons are built from the images now
        // on disk, and InfoLayer is revealed only here.
        AS_TutorialClass.Gacha(0);
        GetComponent<AS_GachaTitleClass>().BuildTitleIcon();
        InfoLayer.SetActive(true);
    }

    public void BuyButtonClick() {
        AS_MainButtonBarClass.instance.ToShop();
    }

    /// <summary>
    /// Hides whichever of the three confirm dialogs is open; the ones already closed are left as
    /// they are.
    /// </summary>
    public void ConfirmClose() {
        if (GachaConfirm.activeSelf) {
            GachaConfirm.SetActive(false);
        }
        if (GachaConfirm1.activeSelf)
        {
            GachaConfirm1.SetActive(false);
        }
        if (GachaConfirm2.activeSelf)
        {
            GachaConfirm2.SetActive(false);
        }
    }

    /// <summary>
    /// The dialog closes before the callback runs, so any message or dialog the callback opens is
    /// not hidden afterwards.
    /// </summary>
    public void ConfirmClick() {
        ConfirmClose();
        if (ConfirmCallback != null)
        {
            ConfirmCallback();
        }
    }
    /// <summary>
    /// Ticket button of the confirm dialogs. It switches the pending draw to tickets before running
    /// the same callback as YES.
    /// </summary>
    public void ConfirmTicketClick() {
        GachaTicket = true;
        ConfirmClick();
    }

    /// <summary>
    /// Opens the gift exchange screen for the current gacha and passes its period, the unclaimed
    /// gift count and the selectable character list.
    /// </summary>
    public void GachaExchangeButtonClick()
    {
        AS_GachaExchangeClass.CreateUI();
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        int gift_count = Gacha.selectableGiftGet - Gacha.selectableGiftReceived;
        AS_GachaExchangeClass.instance.Show(GachaType, GachaID, Gacha.startTime, Gacha.endTime, gift_count, Gacha.selectableGiftCharList);
    }

    /// <summary>
    /// Confirm callback for friend-point draws. It checks the character box limit (count strictly
    /// above the limit shows a dialog), then checks that friendPoint covers price * GachaCount
    /// before sending. With 500 points, price 200 and GachaCount 3, 600 is needed, so message 601
    /// is shown and nothing is sent.
    /// </summary>
    private void FrinedGacha() {
        if (isDebug)
        {
            debugGacha();
            return;
        }

        if (AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit)
        {
            AS_MessageDialog2Class.CreateUI();
            AS_MessageDialog2Class.instance.Show();
            return;
        }


        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);

        int price = Gacha.friendPointCount == 0 ? AS_Define.DEFAULT_FRIEND_GACHA_POINT : Gacha.friendPointCount;

        if (AS_GlobalData.Instance.playerData.friendPoint >= (price * GachaCount))
        {
            AS_ConnectingMsgClass.Show();
            // A new sequence number is taken before each send. Retries go through
            // ClientFriendGacha without taking a new number.
            AS_Client.NewSeqNo();
            ClientFriendGacha();
        }
        else
            AS_MessageClass.ShowSys(601);

        // Clears any ticket choice after a friend draw attempt. This runs whether or not the
        // request was sent.
        GachaTicket = false;
    }

    /// <summary>
    /// Stores the draw count and callback, then opens the GachaConfirm dialog with the gacha
    /// description, current points and total cost (count * price).
    /// </summary>
    private void SetFrinedGacha(int count)
    {
        GachaCount = count;
        GachaStone = false;
        GachaTicket = false;
        ConfirmCallback = FrinedGacha;
        GachaConfirm.SetActive(true);
        ConfirmFadeInOut.ScaleEffect(0.2f, false);
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        GachaConfirm.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(Gacha.info, 20);
        GachaConfirm.transform.Find("Point").GetComponent<tk2dTextMesh>().text =
            AS_GlobalData.Instance.playerData.friendPoint.ToString();

        int price = Gacha.friendPointCount == 0 ? AS_Define.DEFAULT_FRIEND_GACHA_POINT : Gacha.friendPointCount;
        GachaConfirm.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = (GachaCount * price).ToString(); 

    }

    public void OneFrinedGachaClick() {
        SetFrinedGacha(1);
    }
    /// <summary>
    /// Recomputes the same clamped count that SelectGacha showed on the multi-draw button, so the
    /// dialog matches the label.
    /// </summary>
    public void NineFrinedGachaClick() {
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        int pcount = Gacha.friendPointCount == 0 ? AS_Define.DEFAULT_FRIEND_GACHA_POINT : Gacha.friendPointCount;
        int count = AS_GlobalData.Instance.playerData.friendPoint / pcount;
        SetFrinedGacha(count < 2 ? 2 : count > 9 ? 9 : count);
    }

    /// <summary>
    /// Also the ReConnecting callback. A retry resends with the current GachaCount.
    /// </summary>
    private void ClientFriendGacha() {
        StartCoroutine(SendClientFriendGacha(GachaCount));
    }

    /// <summary>
    /// Sends the friend draw and polls each frame. On timeout it hands the retry to ReConnecting
    /// and stops. After a reply it refreshes the balance panel and hides the connecting message. A
    /// parse error shows it again and retries. On success it downloads the new characters' patches,
    /// updates achievements and opens the effect screen; otherwise it shows the server's message.
    /// </summary>
    IEnumerator SendClientFriendGacha(int count)
    {
        AS_ClientFriendGacha command = new AS_ClientFriendGacha();
        command.Execute(count);
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha);
                yield break;
            }
        } while (!command.CheckReply());

        // The balance panel is refreshed from global data as soon as any reply arrives, before the
        // result is checked.
        LoadPlayerInfo();

        if (AS_TutorialClass.Gacha())
        {
        }
        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha);
            yield break;
        }

        if (command.result) {
            // && binds tighter than ||, so patches download on any non-editor platform, or in the
            // macOS/Windows editor only when isDebugEditorDownloadAssetBundle is set.
            if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle ||
                Application.platform != RuntimePlatform.OSXEditor &&
                Application.platform != RuntimePlatform.WindowsEditor)
            {
                AS_GachaDownloadClass download = GetComponent<AS_GachaDownloadClass>();
                List<int> clist = new List<int>();
                for (int i = 0; i < command.newCharList.Count; ++i)
                {
                    clist.Add(command.newCharList[i].ID);
                }
                // The effect screen is opened only after every drawn character's patch has
                // finished loading.
                download.DownloadPatch(clist);
                while (!download.Loaded)
                {
                    yield return null;
                }
            }

            // Achievement updates are awaited before the effect starts, so their state is saved
            // first.
            if (AS_GlobalData.Instance.achievementEnabled) {
                yield return StartCoroutine(SetAchievement(AS_AchievementType.GACHA_FRIEND, count));
            }
            AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);

            AS_BackBarClass.Hide();
            // Fades in the shared full-screen overlay, hides this screen and hands the drawn
            // characters to the effect screen. This runs only after the patch and achievement
            // waits above have finished.
            GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
            UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
            FullScreenLayer.SetActive(true);
            UIeff.FadeIn(Step1BlackScreen);

            GachMainLayer.SetActive(false);
            AS_GachaEffectClass.CreateUI();
            AS_GachaEffectClass.instance.ShowFriend(command.newCharList, GachaType, count);
        }
        else
        {
            AS_Log.Error("Fail to gacha");
            AS_MessageDialogClass.Show(command.promptMsg);
        }
    }

    /// <summary>
    /// Adds count to achievement progress in groups N, T and E and, if anything changed, waits
    /// until AS_AchievementState reports loaded. The daily list reset is awaited between T and E,
    /// so E is computed after any daily reset.
    /// </summary>
    IEnumerator SetAchievement(int type, int count)
    {
        if (AS_GlobalData.Instance.achievementEnabled) {
            List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, type, count));
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, type, count));
            yield return StartCoroutine(CheckAchievemetDailyList());
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, type, count));
            if (newAchievement.Count > 0)
            {
                AS_AchievementState.SetAchievement(newAchievement, false);
                while (!AS_AchievementState.instance.loaded)
                {
                    yield return null;
                }
                newAchievement.Clear();
            }
        }
    }

    /// <summary>
    /// If a daily reset was started, waits for it to finish and then destroys its UI. When
    /// CheckNResetDaily returns null, the coroutine ends at once.
    /// </summary>
    IEnumerator CheckAchievemetDailyList()
    {
        AS_AchievementDailyStateClass d = AS_AchievementDailyStateClass.CheckNResetDaily();
        if (d != null)
        {
            while (!d.resetComplete)
            {
                yield return null;
            }
            AS_AchievementDailyStateClass.DestroyUI();
        }
    }

    /// <summary>
    /// Confirm callback for stone, gacha-ticket and exchange-ticket draws. During the tutorial it
    /// passes itself to GachaEnd and sets DownloadPatch instead of sending. Otherwise it checks the
    /// box limit and the balance, then takes a sequence number and sends.
    /// </summary>
    private void NormalGacha() {
        if (AS_TutorialClass.Gacha()) {
            AS_TutorialClass.instance.GachaEnd(NormalGacha);
            DownloadPatch = true;
            return;
        }

        if (isDebug) {
            debugGacha();
            return;
        }

        if (AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit)
        {
            AS_MessageDialog2Class.CreateUI();
            AS_MessageDialog2Class.instance.Show();
            return;
        }

        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);

        // The exchange ticket is checked only when newGachaEnabled is set. For example, GachaCount
        // 3 with exTicketCount 2 needs 6 tickets; fewer shows message 912.
        if (AS_GlobalData.Instance.newGachaEnabled && Gacha.exTicketID > 0) {
            if (AS_GlobalData.Instance.GetExGachaTicketData(Gacha.exTicketID).count <
                (GachaCount * Gacha.exTicketCount)) {
                AS_MessageClass.ShowSys(912);
                return;
            }
        }
        else if (GachaTicket) {
            if (AS_GlobalData.Instance.systemItem.gachaTicket < GachaCount) {
                AS_MessageClass.ShowSys(912);
                return;
            }
        }
        else {
            // A single free draw needs no balance. A single daily-first draw needs 3 stones. Any
            // other stone draw needs 5 per draw, so a nine-draw needs 45.
            if (GachaCount == 1 && !tutorial && AS_GlobalData.Instance.freeGacha > 0)
            {
            }
            else if (GachaCount == 1 && !tutorial && AS_GlobalData.Instance.dailyFirstGacha) {
                if (AS_GlobalData.Instance.playerData.totalMagicStone < 3) {
                    AS_MessageClass.ShowSys(602);
                    return;
                }
            }
            else if (AS_GlobalData.Instance.playerData.totalMagicStone < (5 * GachaCount)) {
                AS_MessageClass.ShowSys(602);
                return;
            }
        }
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientRareGacha();
    }

    /// <summary>
    /// Opens GachaConfirm1 for a fixed count. The Point and UsePoint labels show held exchange
    /// tickets and count * exTicketCount, held gacha tickets and count, or held stones and count *
    /// 5, in that order of priority.
    /// </summary>
    private void SetGacha(int count, bool useTicket) {
        GachaCount = count;
        GachaStone = true;
        GachaTicket = useTicket;
        ConfirmCallback = NormalGacha;
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        GachaConfirm1.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(Gacha.info, 20);

        if (Gacha.exTicketID > 0) {
            AS_ItemData d = AS_GlobalData.Instance.GetExGachaTicketData(Gacha.exTicketID);
            GachaConfirm1.transform.Find("Point").GetComponent<tk2dTextMesh>().text = d.count.ToString();
            GachaConfirm1.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = (GachaCount * Gacha.exTicketCount).ToString();
        } else if (useTicket) {
            GachaConfirm1.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();
            GachaConfirm1.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = count.ToString();
        } else {
            GachaConfirm1.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
            GachaConfirm1.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = (count * 5).ToString();
        }

        GachaConfirm1.SetActive(true);
        Confirm1FadeInOut.ScaleEffect(0.2f, false);
        // For exchange-ticket gachas only the ticket confirm button is shown, together with the
        // exchange icons and Cancel2Button. For the other gachas BuyButton and CancelButton show,
        // and the stone or ticket icons follow useTicket.
        GachaConfirm1.transform.Find("GachaButton").gameObject.SetActive(!useTicket);
        GachaConfirm1.transform.Find("TicketButton").gameObject.SetActive(useTicket || Gacha.exTicketID > 0);
        GachaConfirm1.transform.Find("Icon").gameObject.SetActive(!useTicket);
        GachaConfirm1.transform.Find("Icon2").gameObject.SetActive(!useTicket);
        GachaConfirm1.transform.Find("IconT").gameObject.SetActive(useTicket && Gacha.exTicketID == 0);
        GachaConfirm1.transform.Find("IconT2").gameObject.SetActive(useTicket && Gacha.exTicketID == 0);
        GachaConfirm1.transform.Find("IconTE").gameObject.SetActive(Gacha.exTicketID > 0);
        GachaConfirm1.transform.Find("IconTE2").gameObject.SetActive(Gacha.exTicketID > 0);
        GachaConfirm1.transform.Find("BuyButton").gameObject.SetActive(Gacha.exTicketID <= 0);
        GachaConfirm1.transform.Find("CancelButton").gameObject.SetActive(Gacha.exTicketID <= 0);
        GachaConfirm1.transform.Find("Cancel2Button").gameObject.SetActive(Gacha.exTicketID > 0);
    }

    /// <summary>
    /// Single-draw dialog GachaConfirm2 offering both payment methods. YES pays with stones at the
    /// cost shown in UsePoint, and ConfirmTicketClick pays 1 gacha ticket. GachaTicket starts
    /// false, so it is true only if the ticket button was pressed.
    /// </summary>
    private void SetGacha() {
        GachaCount = 1;
        GachaStone = true;
        GachaTicket = false;
        ConfirmCallback = NormalGacha;
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        GachaConfirm2.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(Gacha.info, 20);
        GachaConfirm2.transform.Find("PointT").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();
        GachaConfirm2.transform.Find("UsePointT").GetComponent<tk2dTextMesh>().text = "1";
        GachaConfirm2.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
        // Same cost rule as SelectGacha's single stone button: 0 free, 3 daily first, 5 otherwise,
        // and always 5 during the tutorial.
        int count = 5;
        if (!tutorial)
        {
            if (AS_GlobalData.Instance.freeGacha > 0)
            {
                count = 0;
            }
            else if (AS_GlobalData.Instance.dailyFirstGacha)
            {
                count = 3;
            }
        }
        GachaConfirm2.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = count.ToString();
        GachaConfirm2.SetActive(true);
        Confirm2FadeInOut.ScaleEffect(0.2f, false);
        // With no tickets the ticket button's collider is disabled so it cannot be pressed, and
        // its graphic is tinted to half grey.
        GachaConfirm2.transform.Find("TicketButton").GetComponent<BoxCollider>().enabled = AS_GlobalData.Instance.systemItem.gachaTicket > 0;
        if (AS_GlobalData.Instance.systemItem.gachaTicket <= 0)
        {
            GachaConfirm2.transform.Find("TicketButton/ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// After notifying the tutorial, picks the dialog. During the tutorial it opens the stone-only
    /// GachaConfirm1; otherwise it opens GachaConfirm2 with the stone and ticket choice.
    /// </summary>
    public void OneGachaClick() {
        AS_TutorialClass.Gacha(1);
        if (AS_TutorialClass.Gacha())
        {
            SetGacha(1, false);
        }      
        else
        {
            SetGacha();
        }
    }
    /// <summary>
    /// Nine stone draws. NineTicketGachaClick and TicketGachaClick also ignore clicks during the
    /// tutorial.
    /// </summary>
    public void NineGachaClick() {
        if (AS_TutorialClass.Gacha())
        {
            return;
        }
        SetGacha(9, false);
    }

    public void TicketGachaClick() {
        if (AS_TutorialClass.Gacha())
        {
            return;
        }
        SetGacha(1, true);
    }
    /// <summary>
    /// Multi ticket draw count: held exchange tickets divided by exTicketCount, or held gacha
    /// tickets for ordinary gachas, clamped to 2..9. For example, 5 gacha tickets gives 5 and 1
    /// ticket gives 2.
    /// </summary>
    public void NineTicketGachaClick() {
        if (AS_TutorialClass.Gacha())
        {
            return;
        }
        int count = 0;
        AS_GachaInfo Gacha = AS_GachaList.Instance.Find(GachaType);
        if (Gacha.exTicketID > 0) {
            count = AS_GlobalData.Instance.GetExGachaTicketData(Gacha.exTicketID).count / Gacha.exTicketCount;
        }
        else {
            count = AS_GlobalData.Instance.systemItem.gachaTicket;
        }
        count = count < 2 ? 2 : count > 9 ? 9 : count;
        SetGacha(count, true);
    }

    /// <summary>
    /// Also the ReConnecting callback. Retries reuse the current GachaCount, GachaTicket and
    /// GachaType.
    /// </summary>
    private void ClientRareGacha() {
        StartCoroutine(SendClientRareGacha());
    }

    /// <summary>
    /// Sends statistics events before the request: one for single or multi draws, plus a stone-use
    /// event when tickets are not used. After the reply it refreshes the buttons, and on success it
    /// stores the gift counters, downloads patches and opens the rare effect screen.
    /// </summary>
    IEnumerator SendClientRareGacha()
    {
        if (GachaCount == 1)
        {
            AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "gachaexecute");
            if (GachaTicket == false)
            {
                AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "cubeuse5");
            }
        }
        else
        {
            AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "gachaexecute9");
            if (GachaTicket == false)
            {
                AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "cubeuse45");
            }
        }

        AS_ClientRareGacha command = new AS_ClientRareGacha();
        command.Execute(GachaCount, GachaTicket, GachaType);
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
                yield break;
            }
        } while (!command.CheckReply());
        // Rebuilds the buttons and balance panel from the updated global data before the parse
        // check, so labels are current even when the result fails.
        SelectGacha(GachaType, false);
        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
            yield break;
        }
        if (command.result)
        {
            AS_GachaInfo data = AS_GachaList.Instance.Find(GachaType);
            // Achievements are counted only for ordinary gachas (exTicketID 0) and only outside
            // the tutorial snapshot.
            if (AS_GlobalData.Instance.achievementEnabled && !tutorial && data.exTicketID == 0)
            {
                yield return StartCoroutine(SetAchievement(AS_AchievementType.GACHA_RARE, GachaCount));
            }
            // The reply's gift counters are copied into the cached AS_GachaInfo, so
            // RefreshGachaExchange below and later screens show the new progress.
            data.selectableGiftGachaCount = command.selectableGiftGachaCount;
            data.selectableGiftGet = command.selectableGiftGet;
            data.selectableGiftReceived = command.selectableGiftReceived;
            // Tutorial path: only the first drawn character is downloaded. A character missing
            // from AS_CharacterTable is fetched through the single-ID overload; a known one goes
            // through the list overload.
            if (DownloadPatch) {
                int id = command.newCharList[0].ID;
                AS_GachaDownloadClass download = GetComponent<AS_GachaDownloadClass>();
                AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine(id);
                if (CharDef == null)
                {
                    download.DownloadPatch(id);
                }
                else
                {
                    List<int> charList = new List<int>();
                    charList.Add(id);
                    download.DownloadPatch(charList);
                }
                while (!download.Loaded)
                {
                    yield return null;
                }
            }
            else if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle ||
                Application.platform != RuntimePlatform.OSXEditor &&
                Application.platform != RuntimePlatform.WindowsEditor)
            {
                AS_GachaDownloadClass download = GetComponent<AS_GachaDownloadClass>();
                List<int> clist = new List<int>();
                for (int i = 0; i < command.newCharList.Count; ++i)
                {
                    clist.Add(command.newCharList[i].ID);
                }
                download.DownloadPatch(clist);
                while (!download.Loaded)
                {
                    yield return null;
                }
            }
            AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);

            AS_BackBarClass.Hide();
            GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
            UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
            FullScreenLayer.SetActive(true);
            UIeff.FadeIn(Step1BlackScreen);

            GachMainLayer.SetActive(false);
            AS_GachaEffectClass.CreateUI();
            // The flag travels with the effect screen and is cleared here, so the next draw uses
            // the normal download path.
            AS_GachaEffectClass.instance.DownloadPatch = DownloadPatch;
            DownloadPatch = false;
            List<int> ultra = null;
            // The ultra character list comes from the first list entry of the same type; it stays
            // null if none matches.
            for (int i = 0; i < AS_GachaList.Instance.infoList.Count; ++i)
            {
                if (GachaType == AS_GachaList.Instance.infoList[i].type)
                {
                    ultra = AS_GachaList.Instance.infoList[i].ultraCharList;
                    break;
                }
            }

            RefreshGachaExchange();
            // The last argument is true for a single draw paid without a ticket while a
            // daily-first or free draw applies, which uses the same flags as the cost rule.
            AS_GachaEffectClass.instance.ShowRare(command.newCharList, ultra, GachaType, GachaTicket, GachaCount, command.gachaGift == null ? string.Empty : command.gachaGift.subject,
                (!GachaTicket && GachaCount == 1 && (AS_GlobalData.Instance.dailyFirstGacha || AS_GlobalData.Instance.freeGacha > 0)));
        }
        else
        {
            AS_Log.Error("Fail to gacha");
            AS_MessageDialogClass.Show(command.promptMsg);
        }
    }

    private void ClientGetGachaList()
    {
        StartCoroutine(SendClientGetGachaList());
    }

    /// <summary>
    /// Requests the gacha list and retries through ReConnecting on a timeout or parse error. On
    /// success it starts the patch check if patchTS changed during the request, resets
    /// DownloadError and waits up to 2 seconds of frame time for the sprite collection before
    /// building the list.
    /// </summary>
    IEnumerator SendClientGetGachaList()
    {
        uint lastPatchTS = AS_GlobalData.Instance.patchTS;
        AS_ClientGetGachaList command = new AS_ClientGetGachaList();
        command.Execute();
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientGetGachaList);
                yield break;
            }
        } while (!command.CheckReply());
        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail - GetGachaList");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientGetGachaList);
            yield break;
        }
        if (command.result)
        {
            // patchTS is read before Execute and compared after the reply, so a change that came
            // with this reply triggers CheckPatchFileUpdate.
            if (lastPatchTS != AS_GlobalData.Instance.patchTS)
            {
                AS_HomeMainClass.instance.CheckPatchFileUpdate();
            }
            DownloadError = 0;
            float t = 0;
            while (CollectionData == null)
            {
                t+= Time.deltaTime;
                if (t > 2f) {
                    break;
                }
                yield return null;
            }
            BuildGachaList();
        }
        else
        {
            AS_MessageDialogClass.Show(command.promptMsg);
        }
    }

    /// <summary>
    /// Puts the exchange ticket icon from persistentDataPath/Other/Ticket{id}.unity3d onto the
    /// ticket buttons, the confirm dialog and the balance panel slots. Each renderer is enabled at
    /// the end only if it got a texture. A load error clears the textures, so the icons stay
    /// hidden.
    /// </summary>
    IEnumerator LoadTicket(int id) {
        TicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(false);
        NineTicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(false);

        MeshRenderer[] meshList = new MeshRenderer[7]{
            TicketGachaButton.transform.Find("ButtonGraphic/IconT2").GetComponent<MeshRenderer>(),
            NineTicketGachaButton.transform.Find("ButtonGraphic/IconT2").GetComponent<MeshRenderer>(),
            GachaConfirm1.transform.Find("IconTE").GetComponent<MeshRenderer>(),
            GachaConfirm1.transform.Find("IconTE2").GetComponent<MeshRenderer>(),
            PlayerInfoLayer.transform.Find("Anchor/PriceInfo0/IconT2").GetComponent<MeshRenderer>(),
            PlayerInfoLayer.transform.Find("Anchor/PriceInfo1/IconT2").GetComponent<MeshRenderer>(),
            PlayerInfoLayer.transform.Find("Anchor/PriceInfo2/IconT2").GetComponent<MeshRenderer>(),
        };
        for (int i = 0; i < meshList.Length; ++i)
        {
            // Objects are activated but their renderers are disabled, so no untextured quad shows
            // while the bundle loads.
            meshList[i].gameObject.SetActive(true);
            meshList[i].enabled = false;
            meshList[i].material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
        }

        String url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";
        // Loading waits until the Unity cache reports ready.
        while (!Caching.ready) {
            yield return null;
        }
        WWW wwwTicket = new WWW(url);
        yield return wwwTicket;
        if (!String.IsNullOrEmpty(wwwTicket.error)) {
            AS_Log.Log("Error or time out : " + wwwTicket.error);
            for (int i = 0; i < meshList.Length; ++i)
            {
                meshList[i].material.mainTexture = null;
            }
        }
        else {
            if (wwwTicket.assetBundle != null) {
                if (wwwTicket.assetBundle.mainAsset != null) {
                    for (int i = 0; i < meshList.Length; ++i)
                    {
                        meshList[i].material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
                    }
                }
                // Unload(false) releases the bundle but keeps the texture already assigned to the
                // materials.
                wwwTicket.assetBundle.Unload(false);
            }
        }
        wwwTicket.Dispose();
        wwwTicket = null;

        for (int i = 0; i < meshList.Length; ++i)
        {
            meshList[i].enabled = meshList[i].material.mainTexture != null;
        }
    }

    /// <summary>
    /// Reused buffer of fake characters for debugGacha; it is cleared on each call.
    /// </summary>
    private List<AS_CharData> CharList = new List<AS_CharData>();

    /// <summary>
    /// Builds 1..9 fake characters from debugCount and opens the effect screen without any server
    /// call, with the effect's isDebug set. It uses the same overlay fade and layer hide as a real
    /// draw.
    /// </summary>
    private void debugGacha()
    {
        int count = debugCount;
        if (count < 1)
            count = 1;
        if (count > 9)
            count = 9;
        CharList.Clear();
        for (int i = 0; i < count; ++i)
        {
            AS_CharData c = new AS_CharData();
            // Each ID is chosen at random from a small fixed set of character IDs.
            c.ID = UnityEngine.Random.Range(0, 3) != 0 ? 37 : UnityEngine.Random.Range(0, 3) != 0 ? 19 : UnityEngine.Random.Range(0, 1) == 0 ? 287 : 288;
            // Index 5 is overridden only when count is at least 6. Index 0 is always overridden
            // after the loop, so even a single draw gets that ID.
            if (i == 5)
            {
                c.ID = 105;
            }
            CharList.Add(c);
        }
        CharList[0].ID = 215;
        AS_BackBarClass.Hide();
        GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
        UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
        FullScreenLayer.SetActive(true);
        UIeff.FadeIn(Step1BlackScreen);

        GachMainLayer.SetActive(false);
        AS_GachaEffectClass.CreateUI();
        AS_GachaEffectClass.instance.isDebug = true;
        List<int> ultra = new List<int>();
        ultra.Add(287);
        // The friend path passes only the list and count. The rare path also passes a fixed ultra
        // list, a test gift subject and the same discount flag as a real draw.
        if (debugFriend)
        {
            AS_GachaEffectClass.instance.ShowFriend(CharList, count);
        }
        else
        {
            AS_GachaEffectClass.instance.ShowRare(CharList, ultra, GachaType, false, CharList.Count, "Test Gift", 
				(!GachaTicket && CharList.Count == 1 && (AS_GlobalData.Instance.dailyFirstGacha || AS_GlobalData.Instance.freeGacha > 0)));
        }
    }
}
