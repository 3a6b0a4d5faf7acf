/*
 * Drives the point-event menu screen. It caches the prefab's layers, loads localized text sprites
 * and downloaded textures, asks the server for the player's event points, and fills an info panel
 * with the total, the rank and the next reward. Show lays out up to seven menu buttons from the
 * event table, then either opens the help layer once per event or slides the buttons in. Each
 * button slot maps through ButtonNameList to a coroutine started by name, which opens a reward,
 * help, rank or character layer, or leaves for a quest. WaitFade and LoadingCount act as shared
 * guards: clicks and the back key are ignored while a slide runs or while textures load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class AS_PointEventMainClass : MonoBehaviour
{
    public GameObject PointEventLayer;
    private AS_BackButtonClass BackButtonChecker;
    private GameObject BackButton;
    private GameObject RewardLayer;
    private GameObject ButtonLayer;
    /// <summary>
    /// The seven slots Button00 to Button06, in order. A slot's index is the same index used in
    /// ButtonNameList and by the ButtonNNClick handlers.
    /// </summary>
    private List<GameObject> ButtonLayerList = new List<GameObject>();
    /// <summary>
    /// Names of coroutines, one per visible slot, which ShowSubUI starts by string. The names are
    /// built in LoadButton in the order help, reward, rank, char, and then up to three ToQuestN
    /// entries.
    /// </summary>
    private List<string> ButtonNameList = new List<string>();
    /// <summary>
    /// Maps ToQuest1..ToQuest3 (entries 0..2) to indexes in the event table's ButtonList.
    /// </summary>
    private List<int> ButtonIDList = new List<int>();
    private GameObject HelpLayer;
    private GameObject InfoLayer;
    private GameObject InfoLayer2;
    private GameObject RankLayer;
    private GameObject CharLayer;
    private List<GameObject> RewardList = new List<GameObject>();
    private List<GameObject> RankList = new List<GameObject>();
    private MeshRenderer MeshIcon;
    private MeshRenderer MeshTicketIcon;
    private int ListTypeLayer;
    private tk2dUIScrollableArea ScrollableArea;
    /// <summary>
    /// Number of LoadTexture downloads in flight. While it is above zero, ShowSubUI ignores clicks
    /// and HideEffect waits.
    /// </summary>
    private int LoadingCount = 0;
    /// <summary>
    /// True while a slide animation or a sub-layer transition is running. Update, BackButtonClick,
    /// ShowSubUI and ToQuest all refuse to act while it is set.
    /// </summary>
    private bool WaitFade = false;
    private bool isLoadItem = true;
    private tk2dSpriteCollectionData CollectionData;
    
    public static AS_PointEventMainClass instance;
    
    // ------------------------------------------------------------------------

    void Awake()
    {
        // The static instance is set here, so CreateUI can use it right after Instantiate returns.
        // This relies on Awake having run during Instantiate.
        instance = this;

        BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();

        BackButton = PointEventLayer.transform.Find("BackButton").gameObject;

        ButtonLayer = PointEventLayer.transform.Find("Button").gameObject;
        // Finds exactly seven slots named with two-digit suffixes, Button00 through Button06. A
        // missing child would throw here, because .gameObject is read on a null Transform.
        for( int step = 0 ; step < 7 ; step++ ) {
            ButtonLayerList.Add( ButtonLayer.transform.Find(string.Format("Button{0:D2}", step)).gameObject );
        }

        RewardLayer = PointEventLayer.transform.Find("RewardLayer").gameObject;
        RewardLayer.SetActive(false);

        HelpLayer = PointEventLayer.transform.Find("HelpLayer").gameObject;
        HelpLayer.SetActive(false);

        InfoLayer = PointEventLayer.transform.Find("InfoLayer").gameObject;
        InfoLayer.SetActive(false);

        InfoLayer2 = PointEventLayer.transform.Find("InfoLayer2").gameObject;
        InfoLayer2.SetActive(false);

        RankLayer = PointEventLayer.transform.Find("RankLayer").gameObject;
        RankLayer.SetActive(false);

        CharLayer = PointEventLayer.transform.Find("CharList").gameObject;
        CharLayer.SetActive(false);
        
        MeshIcon =  InfoLayer.transform.Find("Icon/Char/Icon").GetComponent<MeshRenderer>();
        // Renderer.material gives this renderer its own material instance, so the shader change
        // does not touch other objects that share the asset.
        MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");

        MeshTicketIcon = InfoLayer.transform.Find("Icon/TicketEx/Icon").GetComponent<MeshRenderer>();
        MeshTicketIcon.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
    }

    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    IEnumerator LoadCollectionData()
    {
        // Polls the bundle loader once per frame until it reports Loaded. The sprite names below
        // are looked up in the loaded collection.
        var loader = AS_AssetsBundleCollectionDataClass.Load(PointEventLayer, AS_Define.GetLocalizationPath() + "/UI/PointEventTextSpriteCollection", false);
        while(!loader.Loaded)
        {
            yield return null;
        }
        CollectionData = loader.Data;
        // The collection data was already copied into CollectionData before Reset, and only that
        // copy is used afterwards.
        loader.Reset();
        // If the collection failed to load, every localized text sprite stays as it is in the
        // prefab.
        if(CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(InfoLayer, "Title", CollectionData, "point_title2");
            AS_EditorSetSprite.SetSprite(InfoLayer, "TextNext", CollectionData, "text_nextreward");
            AS_EditorSetSprite.SetSprite(InfoLayer, "TextTotal", CollectionData, "text_result_total");
            AS_EditorSetSprite.SetSprite(InfoLayer, "TextTotal2", CollectionData, "text_eventpoint");

            AS_EditorSetSprite.SetSprite(InfoLayer2, "Title", CollectionData, "ranking_title2");
            AS_EditorSetSprite.SetSprite(InfoLayer2, "TextRank1", CollectionData, "text_ranking1");
            AS_EditorSetSprite.SetSprite(InfoLayer2, "TextRank2", CollectionData, "text_ranking2");

            AS_EditorSetSprite.SetSprite(RewardLayer, "BG/Title", CollectionData, "eventrewards_title");
            AS_EditorSetSprite.SetSprite(RewardLayer, "BG/TextTotal", CollectionData, "point_title2");

            AS_EditorSetSprite.SetSprite(RewardLayer, "ScrollableArea/Content/Dummy/StampBG", CollectionData, "Stamp_02");
            AS_EditorSetSprite.SetSprite(RewardLayer, "ScrollableArea/Content/Dummy/Stamp", CollectionData, "Stamp_01");
            AS_EditorSetSprite.SetSprite(RewardLayer, "ScrollableArea/Content/Dummy2/Condition/Unit", CollectionData, "text_ranking2b");

            AS_EditorSetSprite.SetSprite(RewardLayer, "Info2/TextRank", CollectionData, "ranking_title2");
            AS_EditorSetSprite.SetSprite(RewardLayer, "Info2/TextRank1", CollectionData, "text_ranking1");
            AS_EditorSetSprite.SetSprite(RewardLayer, "Info2/TextRank2", CollectionData, "text_ranking2");

            AS_EditorSetSprite.SetSprite(RewardLayer, "PointButton/Text", CollectionData, "bu_rewards_point_1");
            AS_EditorSetSprite.SetSprite(RewardLayer, "PointButton2/ButtonGraphic/Text", CollectionData, "bu_rewards_point_1");
            AS_EditorSetSprite.SetSprite(RewardLayer, "RankButton/Text", CollectionData, "bu_rewards_ranking_1");
            AS_EditorSetSprite.SetSprite(RewardLayer, "RankButton2/ButtonGraphic/Text", CollectionData, "bu_rewards_ranking_1");

            AS_EditorSetSprite.SetSprite(RankLayer, "BG/Title", CollectionData, "ranking_title");
            AS_EditorSetSprite.SetSprite(RankLayer, "ScrollableArea/Content/Dummy/TextRank1", CollectionData, "text_ranking1b");
            AS_EditorSetSprite.SetSprite(RankLayer, "ScrollableArea/Content/Dummy/TextRank2", CollectionData, "text_ranking2b");

            AS_EditorSetSprite.SetSprite(RankLayer, "Self/TextRank1", CollectionData, "text_ranking1");
            AS_EditorSetSprite.SetSprite(RankLayer, "Self/TextRank2", CollectionData, "text_ranking2");
        }

        // The second load reuses the same loader variable. It only supplies the close-button text
        // of the character list.
        loader = AS_AssetsBundleCollectionDataClass.Load(PointEventLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
        while(!loader.Loaded)
        {
            yield return null;
        }
        if(loader.Data != null)
        {
            AS_EditorSetSprite.SetSprite(CharLayer, "CloseButton/ButtonGraphic/Text", loader.Data, "YES");
        }
        loader.Reset();
    }

    void Update()
    {
        // The back key is read only when no slide is running. This keeps a half-finished
        // transition from being interrupted.
        if(!WaitFade && BackButtonChecker.IsBackButtonClick(false)) {
            BackButtonClick();
        }
    }
    
    void OnDestroy()
    {
        instance = null;
        // Releases a bundle loader attached to this GameObject, if there is one, when the screen
        // is destroyed.
        AS_AssetsBundleLoaderClass loader = gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
        if(loader != null)
        {
            loader.Reset();
        }
    }
    
    // ------------------------------------------------------------------------
    
    public static void CreateUI()
    {
        // Builds the screen only once. While an instance exists, further calls do nothing.
        if(instance == null)
        {
            GameObject prefab = Resources.Load("UIPrefabs/PointEventMainLayer", typeof(GameObject)) as GameObject;
            GameObject clone = GameObject.Instantiate(prefab) as GameObject;
            // Parents the clone under the main UI camera's middle-center anchor and restores the
            // prefab's local position, which the reparenting would otherwise change.
            clone.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            clone.transform.localPosition = prefab.transform.localPosition;
            // The screen starts hidden. Show activates PointEventLayer later.
            clone.SetActive(false);
            // Layout depends on the current UI height and on the event table, so that table must
            // already be filled before CreateUI is called.
            instance.calcListLayerSize();
        }
    }
    
    public static void DestroyUI()
    {
        if (instance != null)
        {
            // Destroys the PointEventLayer object and clears the static reference, so the next
            // CreateUI builds a fresh copy.
            Destroy(instance.PointEventLayer);
            instance = null;
        }
    }
    
    // ------------------------------------------------------------------------
    
    void calcListLayerSize()
    {
        // Positions are worked out against a reference height of 1620. Extra height shifts
        // everything down by half the difference, so the layout stays anchored to the bottom.
        var hight = ScreenCmd.HightUI();
        
        var vec = ButtonLayerList[0].transform.localPosition;

        for( int step = 0 ; step < ButtonLayerList.Count ; step++ ) {
            // Slots are stacked 165 units apart, upward from slot 0. For example, at height 1620,
            // slot 0 is at y -510 and slot 6 at y 480. At height 1920, the offset is -150, so slot
            // 0 is at y -660.
            vec.y = ((hight-1620)*-0.5f) - 510.0f + step*165.0f;
            ButtonLayerList[step].transform.localPosition = vec;
        }

        var backButtonTransform = BackButton.transform;
        vec = backButtonTransform.localPosition;
        // Keeps the back button 90 units below the top edge. For example, at height 1620 it sits
        // at y 720.
        vec.y = hight*0.5f - 90.0f;
        backButtonTransform.localPosition = vec;

        vec = InfoLayer.transform.localPosition;
        vec.x = -1100;
        // When the event has no rank rewards, the info panel drops a further 210 units to take the
        // space that InfoLayer2 would use.
        vec.y  = ((hight-1620)*-0.5f) - 415.0f - (AS_PointEventTableClass.instance.GiftRankList.Count > 0 ? 0 : 210.0f);
        InfoLayer.transform.localPosition = vec;
        
        vec = InfoLayer2.transform.localPosition;
        vec.x = -1100;
        vec.y  = ((hight-1620)*-0.5f) - 415.0f;
        InfoLayer2.transform.localPosition = vec;
        // The rank panel is shown only when the event has rank rewards.
        InfoLayer2.SetActive(AS_PointEventTableClass.instance.GiftRankList.Count > 0);
    }
    
    // ------------------------------------------------------------------------
    
    public void Show()
    {
        PointEventLayer.SetActive(true);
        
        if (AS_TopBarClass.instance != null)
        {
            AS_TopBarClass.instance.gameObject.SetActive(false);
        }

        // The order matters. LoadInfo starts the server request, LoadBG and LoadButton start
        // texture downloads that raise LoadingCount, and LoadButton fills ButtonNameList before
        // any slot can be clicked.
        LoadInfo();
        LoadBG();
        LoadButton();

        // Opens help automatically the first time per event. pointEventHelp holds the last event
        // ID whose help was shown, and ShowHelp updates it. This happens only when both help pages
        // and rank rewards exist; otherwise the buttons slide straight in.
        if(AS_PointEventTableClass.instance.HelpList.Count > 0 && AS_PointEventTableClass.instance.GiftRankList.Count > 0 && AS_GlobalData.Instance.pointEventHelp != AS_PointEventTableClass.instance.EventID)
            StartCoroutine( ShowHelp() );
        else
            ShowButton();
    }

    public void Hide()
    {
        StartCoroutine( HideEffect() );
    }
    
    IEnumerator HideEffect()
    {
        // Waits for every pending texture download to finish first. Hiding mid-load could let a
        // finishing download turn a renderer back on afterwards.
        while( LoadingCount > 0 ) {
            yield return 0;
        }

        // A slide is already running, so this hide is dropped rather than queued.
        if (WaitFade) {
            yield break;
        }
        WaitFade = true;

        // Slides the button column out one way and the info panels out the other. Only the button
        // layer's fade is awaited, on the assumption that all three move at DefSpeed.
        if (ButtonLayer.activeSelf) {
            UIFadeInOut fade = ButtonLayer.GetComponent<UIFadeInOut>();
            fade.MoveEffect(0, 750.0f, UIFadeInOut.DefSpeed, false);
            InfoLayer.GetComponent<UIFadeInOut>().MoveEffect(0, -750.0f, UIFadeInOut.DefSpeed, false);
            if ( InfoLayer2.gameObject.activeSelf ) {
                InfoLayer2.GetComponent<UIFadeInOut>().MoveEffect(0, -750.0f, UIFadeInOut.DefSpeed, false);
            }
            do {
                yield return null;
            } while (!fade.IsMoveEnd());
            ButtonLayer.SetActive(false);
        }

        // Cleared before the top bar and main bar are notified, so the guard is not left set if
        // those callbacks destroy or replace the screen.
        WaitFade = false;

        if (AS_TopBarClass.instance != null)
        {
            AS_TopBarClass.instance.Show();
        }

        if(AS_MainButtonBarClass.instance != null)
        {
            AS_MainButtonBarClass.instance.HideComplete();
        }
    }

    void BackButtonClick()
    {
        if( WaitFade ) {
            return;
        }

        // Closes only the topmost open sub-layer. The checks run in a fixed priority: reward,
        // help, rank, then character. With none open, the back key returns to the home screen.
        if( RewardLayer.activeSelf ) {
            // ShowReward hid the back button, so it is restored before the reward layer closes.
            BackButton.SetActive(true);
            RewardLayer.GetComponent<AS_PointEventRewardClass>().CloseButton();
            return;
        }

        if( HelpLayer.activeSelf ) {
            HelpLayer.GetComponent<AS_PointEventHelpClass>().CloseButton();
            return;
        }

        if( RankLayer.activeSelf ) {
            RankLayer.GetComponent<AS_PointEventRankClass>().CloseButton();
            return;
        }
        
        if( CharLayer.activeSelf ) {
            CharLayer.GetComponent<AS_PointEventCharClass>().CloseButton();
            return;
        }

        AS_MainButtonBarClass.instance.ToHome();
    }
    // ------------------------------------------------------------------------
    
    public void ShowButton()
    {
        // Used both on first entry and as the close callback of every sub-layer. It re-activates
        // the column and resets its own x to 0.
        ButtonLayer.SetActive(true);
        Vector3 vec = ButtonLayer.transform.localPosition;
        vec.x = 0;
        ButtonLayer.transform.localPosition = vec;
        // Each visible slot is first set to x 750, matching the starting value given to its slide
        // in coShowButton, so it does not flash at its final place.
        for( int slot = 0 ; slot < ButtonLayerList.Count ; slot++ ) {
            if( ButtonLayerList[slot].activeSelf ) {
                vec = ButtonLayerList[slot].transform.localPosition;
                vec.x = 750;
                ButtonLayerList[slot].transform.localPosition = vec;
            }
        }

        StartCoroutine(coShowButton());
    }

    IEnumerator coShowButton() {
        // Blocks clicks and the back key until every button has started sliding in.
        WaitFade = true;

        BackButton.SetActive(true);
        InfoLayer.GetComponent<UIFadeInOut>().MoveEffect(-750.0f, 0, UIFadeInOut.DefSpeed, false);
        if ( InfoLayer2.gameObject.activeSelf ) {
            InfoLayer2.GetComponent<UIFadeInOut>().MoveEffect(-750.0f, 0, UIFadeInOut.DefSpeed, false);
        }
        // Slides the visible slots in from the highest index down, with 0.1 seconds between slots.
        // With five visible slots, the last one starts moving 0.4 seconds after the first.
        for( int slot = ButtonLayerList.Count-1 ; slot >= 0 ; slot-- ) {
            if( ButtonLayerList[slot].activeSelf ) {
                ButtonLayerList[slot].GetComponent<UIFadeInOut>().MoveEffect(750.0f, 320.0f, UIFadeInOut.DefSpeed, false);
                yield return new WaitForSeconds(0.1f);
            }
        }
        
        WaitFade = false;
    }

    /// <summary>
    /// Writes placeholder values (total 0, next "-", rank "-") and hides the count, description and
    /// crown. These placeholders show until the server reply arrives and LoadInfo2 overwrites them.
    /// </summary>
    void LoadInfo()
    {
        InfoLayer.transform.Find("Total").GetComponent<tk2dTextMesh>().text = "0";
        InfoLayer.transform.Find("Next").GetComponent<tk2dTextMesh>().text = "-";
        InfoLayer.transform.Find("Name").GetComponent<TextMesh>().text = string.Empty;
        InfoLayer.transform.Find("Count").gameObject.SetActive(false);
        InfoLayer2.transform.Find("Rank").GetComponent<tk2dTextMesh>().text = "-";
        InfoLayer2.transform.Find("Des").gameObject.SetActive(false);
        InfoLayer2.transform.Find("TextRank1/Crown").gameObject.SetActive(false);
        AS_ConnectingMsgClass.Show();
        ClientGetPointEvent();
    }

    void ClientGetPointEvent()
    {
        StartCoroutine( SendClientGetPointEvent() );
    }
    
    IEnumerator SendClientGetPointEvent()
    {       
        // Polls the reply once per frame. On timeout, the panel is filled from the values already
        // in AS_GlobalData, and a reconnect prompt is offered that retries through
        // ClientGetPointEvent.
        var cmd = new AS_ClientGetPointEvent();
        cmd.Execute(AS_PointEventTableClass.instance.EventID);

        do
        {
            yield return null;
            if (cmd.IsTimeout())
            {
                LoadInfo2();
                AS_ConnectingMsgClass.ReConnecting(ClientGetPointEvent, null);
                yield break;
            }
        } while (!cmd.CheckReply());

        AS_ConnectingMsgClass.hide();
        // A reply that cannot be parsed goes to the same reconnect prompt as a timeout. The panel
        // then keeps its placeholder values.
        if (cmd.ParseError())
        { // Parse fail
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientGetPointEvent, null);
            yield break;
        }
        
        if (cmd.result)
        {
            AS_Log.Log("AS_PointEventMainClass Success");
            // isLoadItem starts true and is not changed in this class, so this wait passes at
            // once.
            while( !isLoadItem ) {
                yield return 0;
            }
            LoadInfo2();
        }
        else
        {
            AS_Log.Error("AS_PointEventMainClass Fail");
            // The server reported failure, so its message is shown and the panel keeps its
            // placeholders.
            AS_MessageDialogClass.Show(cmd.promptMsg, null, null, true);
        }
    }

    void LoadInfo2()
    {
        InfoLayer.transform.Find("Total").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventPoint.ToString();
        InfoLayer2.transform.Find("Des").gameObject.SetActive(true);
        // The rank shows only when both rank and points are positive. A player ranked but with
        // zero points still sees "-".
        InfoLayer2.transform.Find("Rank").GetComponent<tk2dTextMesh>().text = ((AS_GlobalData.Instance.PointEventRank > 0 && AS_GlobalData.Instance.PointEventPoint > 0) ? AS_GlobalData.Instance.PointEventRank.ToString() : "-");
        var pos = InfoLayer2.transform.Find("TextRank1").localPosition;
        // The text on each side of the rank moves outward by 12.5 units per extra digit. For
        // example, rank 123 has 3 digits, so TextRank1 sits 95 units left of Rank and TextRank2 95
        // units right of it. The digit count comes from the raw rank value, even when "-" is
        // displayed.
        pos.x = (InfoLayer2.transform.Find("Rank").localPosition.x - 70.0f) - (12.5f * (AS_GlobalData.Instance.PointEventRank.ToString().Length - 1));
        InfoLayer2.transform.Find("TextRank1").localPosition = pos;
        var crown = InfoLayer2.transform.Find("TextRank1/Crown").gameObject;
        // A crown is shown only for ranks 1 to 3 with positive points. The sprite name is built
        // from the rank, for example ranking_crown2.
        if(AS_GlobalData.Instance.PointEventPoint > 0 && AS_GlobalData.Instance.PointEventRank >= 1 && AS_GlobalData.Instance.PointEventRank <= 3) {
            crown.SetActive(true);
            crown.GetComponent<tk2dSprite>().SetSprite("ranking_crown" + AS_GlobalData.Instance.PointEventRank);
        } else {
            crown.SetActive(false);
        }
        pos = InfoLayer2.transform.Find("TextRank2").localPosition;
        pos.x = (InfoLayer2.transform.Find("Rank").localPosition.x + 70.0f) + (12.5f * (AS_GlobalData.Instance.PointEventRank.ToString().Length - 1));
        InfoLayer2.transform.Find("TextRank2").localPosition = pos;

        // Finds the first gift whose positive Condition the player has not reached yet. For
        // example, with conditions 100, 300 and 500 and 250 points, nextIndex is 1 and Next shows
        // 300 - 250 = 50. Gifts with Condition 0 or less are skipped.
        int nextIndex = -1;
        for (int step = 0; step < AS_PointEventTableClass.instance.GiftList.Count; step++)
        {
            if (AS_PointEventTableClass.instance.GiftList[step].Condition > 0 && (AS_GlobalData.Instance.PointEventPoint < AS_PointEventTableClass.instance.GiftList[step].Condition))
            {
                nextIndex = step;
                break;
            }
        }
        
        // Quantity shown in the Count badge. It stays 0 for gold and friend points, whose amounts
        // go into the name text instead, so the badge stays hidden for them.
        int count = 0;
        if(nextIndex >= 0 && nextIndex < AS_PointEventTableClass.instance.GiftList.Count) {
            InfoLayer.transform.Find("Next").GetComponent<tk2dTextMesh>().text = (AS_PointEventTableClass.instance.GiftList[nextIndex].Condition - AS_GlobalData.Instance.PointEventPoint).ToString();

            AS_LoginGiftInfo tmpData = AS_PointEventTableClass.instance.GiftList[nextIndex].Gift;
            GameObject icon = InfoLayer.transform.Find("Icon/Icon").gameObject;
            string name = string.Empty;

            // Picks which icon object to show for the reward type. The plain sprite icon Icon/Icon
            // is reused for most types, while characters, items and extra tickets have their own
            // objects. A null icon means nothing is activated below.
            switch (tmpData.type)
            {
            case AS_LoginGiftType.GAIN_NONE:    
                icon = null;
                AS_Log.Error("error load event reward : " + nextIndex);
                break;
            case AS_LoginGiftType.GAIN_GOLD:
                icon.GetComponent<tk2dSprite>().SetSprite("Coin_big");
                name = string.Format("{0} G", tmpData.number);
                break;
            case AS_LoginGiftType.GAIN_FRIENDPOINT:
                icon.SetActive(true);
                icon.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
                name = string.Format("{0} Pt", tmpData.number);
                break;
            case AS_LoginGiftType.GAIN_STONE:
                icon.GetComponent<tk2dSprite>().SetSprite("magicstone_big");
                name = ST.sys(1017);
                count = tmpData.number;
                break;
            case AS_LoginGiftType.GAIN_TICKET:
                icon.GetComponent<tk2dSprite>().SetSprite("ticket_big");
                name = ST.sys(1020);
                count = tmpData.number;
                break;
            case AS_LoginGiftType.GAIN_TILISOUP:
                icon.GetComponent<tk2dSprite>().SetSprite("staminafruit_big");
                name =ST.sys(1018);
                count = tmpData.number;
                break;
            case AS_LoginGiftType.GAIN_REPEATSOUP:
                icon.GetComponent<tk2dSprite>().SetSprite("continueitem_big");
                name = ST.sys(1019);
                count = tmpData.number;
                break;
            // Character rewards show an element sprite at once. The portrait renderer is hidden
            // until LoadIcon has its texture.
            case AS_LoginGiftType.LIST_CHAR:
                icon = InfoLayer.transform.Find("Icon/Char").gameObject;
                AS_CharacterDefine charData = AS_CharacterTable.Instance.GetCharDefine(tmpData.number);
                icon.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charData.element1, charData.spCard));
                MeshIcon.GetComponent<Renderer>().enabled = false;
                StartCoroutine(LoadIcon(tmpData.number));
                name = ST.s(600000 + tmpData.number);
                count = tmpData.count;
                break;
            case AS_LoginGiftType.GAIN_ITEM:
                icon = InfoLayer.transform.Find("Icon/Item").gameObject;
                icon.SetActive(true);
                AS_ItemDefine itemData = AS_ItemDataDefine.GetInstance().Find(tmpData.number);
                if(itemData != null) {
                    icon.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemData.icon, 0);
                }
                // The item ID is only resolved for the name when the item exists. Otherwise a
                // fixed fallback string is shown.
                name = ((object)itemData == null ? "item no exist" : ST.s(100000 + itemData.ID));
                count = tmpData.count;
                break;
            // Extra tickets leave the name empty and fetch their picture asynchronously through
            // LoadTicket.
            case AS_LoginGiftType.GAIN_TICKET_EXTRA:
                icon = InfoLayer.transform.Find("Icon/TicketEx").gameObject;
                MeshTicketIcon.GetComponent<Renderer>().enabled = false;
                StartCoroutine(LoadTicket(MeshTicketIcon, tmpData.number));
                count = tmpData.count;
                break;
            case AS_LoginGiftType.GAIN_TICKET_S:
                icon.GetComponent<tk2dSprite>().SetSprite("Icon_key");
                name = ST.sys(1031);
                count = tmpData.number;
                break;
            default:
                icon = null;
                break;
            }
            if(icon != null) {
                icon.SetActive(true);
            }
            InfoLayer.transform.Find("Name").GetComponent<TextMesh>().text = name;
        } else {
            // No reward is left to reach. The completion text appears only once the player has
            // points, and the right-hand divider is hidden in either case.
            if(AS_GlobalData.Instance.PointEventPoint > 0) {
                InfoLayer.transform.Find("Complete").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(815), 12);
            }
            InfoLayer.transform.Find("Complete").gameObject.SetActive(AS_GlobalData.Instance.PointEventPoint > 0);
            InfoLayer.transform.Find("LineR").gameObject.SetActive(false);
        }
        InfoLayer.transform.Find("Count").gameObject.SetActive(count > 0);
        InfoLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = count.ToString();
    }

    void LoadButton()
    {
        // Only the name list is rebuilt here. The slot index passed to LoadButtonIcon is the
        // list's current count, so icon slot and name stay paired.
        ButtonNameList.Clear();

        if (AS_PointEventTableClass.instance.HelpList.Count > 0)
        {
            LoadButtonIcon(ButtonNameList.Count, AS_PointEventTableClass.instance.EventHelp);
            ButtonNameList.Add("ShowHelp");
        }

        if (AS_PointEventTableClass.instance.GiftList.Count > 0)
        {
            LoadButtonIcon(ButtonNameList.Count, AS_PointEventTableClass.instance.EventReward);
            ButtonNameList.Add("ShowReward");
        }

        if (AS_PointEventTableClass.instance.GiftRankList.Count > 0)
        {
            LoadButtonIcon(ButtonNameList.Count, AS_PointEventTableClass.instance.EventRank);
            ButtonNameList.Add("ShowRank");
        }

        if (AS_PointEventTableClass.instance.CharList.Count > 0)
        {
            LoadButtonIcon(ButtonNameList.Count, AS_PointEventTableClass.instance.EventChar);
            ButtonNameList.Add("ShowChar");
        }
        
        // Takes event table buttons from the last entry backwards, at most three of them (tmpIndex
        // stops after reaching 3). It records in ButtonIDList which table index each ToQuestN
        // refers to. With a help, reward, rank and char entry plus three quests, all seven slots
        // are used.
        int tmpIndex = 1;
        for(int i = AS_PointEventTableClass.instance.ButtonList.Count-1; i >= 0 ; --i) {
            LoadButtonIcon(ButtonNameList.Count, AS_PointEventTableClass.instance.ButtonList[i].ButtonIcon);
            ButtonNameList.Add("ToQuest" + tmpIndex);
            ButtonIDList.Add(i);
            ++tmpIndex;
            if(tmpIndex > 3) {
                break;
            }
        }

        // Slots beyond the number of names are hidden. For example, with four names, slots 4 to 6
        // are inactive.
        for( int step = 0 ; step < ButtonLayerList.Count ; step++ ) {
            ButtonLayerList[step].SetActive(step < ButtonNameList.Count);
        }
        
        InfoLayer.SetActive(true);
    }
    
    void LoadButtonIcon(int index, string filename)
    {
        // The slot's icon material gets its own shader instance, and its texture arrives later
        // through LoadTexture.
        MeshRenderer MeshText = ButtonLayerList[index].transform.Find("ButtonGraphic/Icon").GetComponent<MeshRenderer>();
        MeshText.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
        StartCoroutine( LoadTexture(MeshText, filename) );
    }
    
    void LoadBG()
    {
        // Both backgrounds start inactive here. LoadTexture only turns on their renderers after a
        // texture is set.
        PointEventLayer.transform.Find("BG").gameObject.SetActive(false);
        PointEventLayer.transform.Find("BG2").gameObject.SetActive(false);
        MeshRenderer MeshText = PointEventLayer.transform.Find("BG").GetComponent<MeshRenderer>();
        Shader shad = Shader.Find("Unlit Texture Alpha Blended");
        MeshText.GetComponent<Renderer>().material.shader = shad;
        StartCoroutine(LoadTexture(MeshText, AS_PointEventTableClass.instance.EventBG));
        MeshText = PointEventLayer.transform.Find("BG2").GetComponent<MeshRenderer>();
        MeshText.GetComponent<Renderer>().material.shader = shad;
        StartCoroutine(LoadTexture(MeshText, AS_PointEventTableClass.instance.EventBG2));

        // Shifts the local clock by the stored server offset to approximate server time.
        DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
        DateTime end;
        end = new DateTime();
        // With a null provider, parsing uses the current culture. If parsing fails, end keeps
        // DateTime.MinValue, so the comparison below is true and the end banner is shown.
        DateTime.TryParseExact(AS_PointEventTableClass.instance.endTime, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out end);
        if (TimeNow > end)
        {
            MeshText = PointEventLayer.transform.Find("TextEnd").GetComponent<MeshRenderer>();
            MeshText.GetComponent<Renderer>().material.shader = shad;
            StartCoroutine(LoadTexture(MeshText, "TextEnd"));
        }
    }
    
    IEnumerator LoadTexture(MeshRenderer MeshTexture, string filename)
    {
        // Counted before the first yield, so the guards see the download as soon as the coroutine
        // starts.
        LoadingCount++;
        string url = "file://" + Application.persistentDataPath + "/" + AS_Define.GetLocalizationPath() + "/UI/" + filename + ".unity3d";
        while (!Caching.ready)
        {
            yield return null;
        }

        // Bundles live as files under persistentDataPath. When LoadFromCache is set, they go
        // through Unity's cache with version 1.
        WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
        
        // Decremented as soon as the request completes, before the result is checked, so a failed
        // download still releases the guards.
        LoadingCount--;

        if (!string.IsNullOrEmpty(www.error))
        {
            MeshTexture.material.mainTexture = null;
        }
        else if (www.assetBundle != null)
        {
            if (www.assetBundle.mainAsset != null)
            {
                MeshTexture.material.mainTexture = (Texture)www.assetBundle.mainAsset;
            }
            // Unload(false) frees the bundle but keeps the texture that was just assigned.
            www.assetBundle.Unload(false);
        }

        www.Dispose();

        // When the renderer has a UIEffectColor, it fades alpha from 0 to 1 over 0.3 seconds. Two
        // seconds later, BlackBG is hidden, and every such load deactivates it again.
        if(MeshTexture.material.mainTexture != null) {
            MeshTexture.GetComponent<Renderer>().enabled = true;
            UIEffectColor eff = MeshTexture.GetComponent<UIEffectColor>();
            if(eff != null) {
                eff.ColorStart.a = 0;
                eff.ColorEnd.a = 1;
                eff.LifeTime = 0.3f;
                eff.ReStart();
                yield return new WaitForSeconds(2.0f);
                PointEventLayer.transform.Find("BlackBG").gameObject.SetActive(false);
            }
        }
    }
    
    IEnumerator LoadIcon(int ID)
    {
        // Waits for the icon bundle. The renderer is enabled only if a texture arrived, and its
        // color is reset to opaque white.
        AssetsBundleObj iconTemp = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(ID, false);
        while (!iconTemp.Loaded)
        {
            yield return 0;
        }
        MeshIcon.material.mainTexture = iconTemp.texture;
        MeshIcon.GetComponent<Renderer>().enabled = (MeshIcon.material.mainTexture != null);
        MeshIcon.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
    }
    // ------------------------------------------------------------------------
    
    void Button00Click()
    {
        // Each slot handler passes its own slot index, so slot N runs the coroutine named in
        // ButtonNameList[N].
        StartCoroutine(ShowSubUI(0));
    }

    void Button01Click()
    {
        StartCoroutine(ShowSubUI(1));
    }
    
    void Button02Click()
    {
        StartCoroutine(ShowSubUI(2));
    }
    
    void Button03Click()
    {
        StartCoroutine(ShowSubUI(3));
    }
    
    void Button04Click()
    {
        StartCoroutine(ShowSubUI(4));
    }
    
    void Button05Click()
    {
        StartCoroutine(ShowSubUI(5));
    }
    
    void Button06Click()
    {
        StartCoroutine(ShowSubUI(6));
    }
    
    IEnumerator ShowSubUI(int index)
    {
        // Clicks are ignored while any texture is still downloading.
        if( LoadingCount > 0 ) {
            yield break;
        }
        
        // Quest entries skip the fade here, because ToQuest does its own WaitFade check, time
        // check and slide.
        if(ButtonNameList[index].Contains("ToQuest")) {
            StartCoroutine(ButtonNameList[index]);
            yield break;
        }
        
        if( WaitFade ) {
            yield break;
        }
        WaitFade = true;

        UIFadeInOut fade = ButtonLayer.GetComponent<UIFadeInOut>();
        fade.MoveEffect(0, 750.0f, UIFadeInOut.DefSpeed, false);
        InfoLayer.GetComponent<UIFadeInOut>().MoveEffect(0, -750.0f, UIFadeInOut.DefSpeed, false);
        if ( InfoLayer2.gameObject.activeSelf ) {
            InfoLayer2.GetComponent<UIFadeInOut>().MoveEffect(0, -750.0f, UIFadeInOut.DefSpeed, false);
        }
        do {
            yield return null;
        } while (!fade.IsMoveEnd());
        ButtonLayer.SetActive(false);

        // The named sub-layer coroutine returns straight after calling Show, so WaitFade clears
        // once the sub-layer has opened, not when it closes.
        yield return StartCoroutine( ButtonNameList[index] );

        WaitFade = false;
    }

    IEnumerator ToQuest(int index)
    {
        if( WaitFade ) {
            yield break;
        }
        WaitFade = true;
        // Compares approximate server time with the entry's start and end strings. A start that
        // fails to parse becomes DateTime.MinValue and passes. An end that fails to parse also
        // becomes DateTime.MinValue, which shows the ended message.
        DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
        DateTime st;
        DateTime.TryParseExact(AS_PointEventTableClass.instance.ButtonList[index].startTime, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out st);
        if (TimeNow < st)
        {
            WaitFade = false;
            AS_MessageClass.Show(ST.sys(809) + AS_PointEventTableClass.instance.ButtonList[index].startTime);
            yield break;
        }
        DateTime ed;
        DateTime.TryParseExact(AS_PointEventTableClass.instance.ButtonList[index].endTime, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out ed);
        if (TimeNow > ed)
        {
            WaitFade = false;
            AS_MessageClass.ShowSys(810);
            yield break;
        }

        UIFadeInOut fade = ButtonLayer.GetComponent<UIFadeInOut>();
        fade.MoveEffect(0, 750.0f, UIFadeInOut.DefSpeed, false);
        InfoLayer.GetComponent<UIFadeInOut>().MoveEffect(0, -750.0f, UIFadeInOut.DefSpeed, false);
        if ( InfoLayer2.gameObject.activeSelf ) {
            InfoLayer2.GetComponent<UIFadeInOut>().MoveEffect(0, -750.0f, UIFadeInOut.DefSpeed, false);
        }
        do {
            yield return null;
        } while (!fade.IsMoveEnd());
        ButtonLayer.SetActive(false);
        WaitFade = false;
        // Marks the event list for reloading before leaving for the quest.
        AS_GlobalData.Instance.reloadEventList = true;

        // A quest ID takes precedence over a zone ID. The second argument of ToQuest tells the
        // main bar which kind of ID it receives.
        if(AS_PointEventTableClass.instance.ButtonList[index].QuestId > 0)
        {
            AS_MainButtonBarClass.instance.ToQuest(AS_PointEventTableClass.instance.ButtonList[index].QuestId, false);
        }
        else if(AS_PointEventTableClass.instance.ButtonList[index].ZoneId > 0)
        {
            AS_MainButtonBarClass.instance.ToQuest(AS_PointEventTableClass.instance.ButtonList[index].ZoneId, true);
        }
        else if(AS_PointEventTableClass.instance.ButtonList[index].EventID > 0)
        {}
    }

    IEnumerator ToQuest1()
    {
        // Starts ToQuest for the first recorded table index.
        StartCoroutine(ToQuest(ButtonIDList[0]));
        yield break;
    }

    IEnumerator ToQuest2()
    {
        StartCoroutine(ToQuest(ButtonIDList[1]));
        yield break;
    }

    IEnumerator ToQuest3()
    {
        StartCoroutine(ToQuest(ButtonIDList[2]));
        yield break;
    }

    IEnumerator ShowReward()
    {
        BackButton.SetActive(false);
        // Hides the back button while the reward layer is open, and passes ShowButton so the menu
        // slides back in when the layer closes.
        RewardLayer.GetComponent<AS_PointEventRewardClass>().Show(AS_PointEventTableClass.instance.GiftList, ShowButton);
        yield break;
    }

    IEnumerator ShowHelp()
    {
        // Records this event's ID so Show does not open help automatically again for the same
        // event.
        AS_GlobalData.Instance.pointEventHelp = AS_PointEventTableClass.instance.EventID;
        BackButton.SetActive(true);
        HelpLayer.GetComponent<AS_PointEventHelpClass>().Show(AS_PointEventTableClass.instance.HelpList, ShowButton);
        yield break;
    }

    IEnumerator ShowChar()
    {
        BackButton.SetActive(true);
        // Passes ShowButton so the menu returns when the character list closes.
        CharLayer.GetComponent<AS_PointEventCharClass>().Show(AS_PointEventTableClass.instance.CharList, true, ShowButton);
        yield break;
    }

    IEnumerator ShowRank()
    {
        // Hides the back button while the rank layer is open, and passes ShowButton as the close
        // callback.
        BackButton.SetActive(false);
        RankLayer.GetComponent<AS_PointEventRankClass>().Show(AS_PointEventTableClass.instance.EventID, ShowButton);
        yield break;
    }

    IEnumerator LoadTicket(MeshRenderer mesh, int id)
    {
        // Keeps the renderer off until a texture is known. Extra-ticket bundles are read by ID
        // from an Other folder under persistentDataPath.
        mesh.gameObject.SetActive(true);
        mesh.GetComponent<Renderer>().enabled = false;
        mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

        string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";
        while (!Caching.ready)
        {
            yield return null;
        }

        WWW wwwTicket = new WWW(url);
        yield return wwwTicket;
        
        if (!string.IsNullOrEmpty(wwwTicket.error))
        {
            AS_Log.Log("Error or time out : " + wwwTicket.error);
            mesh.material.mainTexture = null;
        }
        else if (wwwTicket.assetBundle != null)
        {
            if (wwwTicket.assetBundle.mainAsset != null)
            {
                mesh.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
            }
            wwwTicket.assetBundle.Unload(false);
        }
        
        wwwTicket.Dispose();
        wwwTicket = null;

        // The ticket picture is shown only if the bundle held a main asset. On an error it stays
        // hidden.
        mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
    }
}
