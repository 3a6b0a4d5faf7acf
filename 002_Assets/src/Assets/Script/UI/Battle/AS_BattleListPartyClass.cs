/*
 * Runs the party screen shown before a quest starts, where the player picks one saved party, sees
 * the assist player's leader, the carried battle items and the stamina and experience bars, then
 * starts the quest. Awake caches child objects of BattlePartyLayer. Show first turns the selected
 * quest's restrictions into the Condition flags and ConditionAssist, then draws the assist panel,
 * the teams and the item slots. Team buttons and page arrows change curTeam and redraw the member
 * slots through LoadTeam. BattleButtonClick checks cost and conditions again, sends the
 * enter-quest request, updates achievements, plays a story when one applies and then loads the
 * game scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Works as a single live instance: the static instance field is set in Awake and cleared in
/// OnDestroy or DestroyUI, and other classes reach the screen through it.
/// </summary>
public class AS_BattleListPartyClass : MonoBehaviour
{
    /// <summary>
    /// Root of the whole screen; Awake dereferences it at once, so it must be assigned on the
    /// prefab before the object wakes.
    /// </summary>
    public GameObject BattlePartyLayer;
    private GameObject AssistLayer;
    private GameObject PartyLayer;
    private GameObject ItemLayer;

    /// <summary>
    /// The five fixed team entries Team0..Team4. For each team the select button and the check mark
    /// are toggled opposite to each other, so only the chosen team shows a check.
    /// </summary>
    private GameObject[] TeamButton = new GameObject[5];
    private GameObject[] TeamCheck = new GameObject[5];

    /// <summary>
    /// The three paged entries used when partyTeamLimitEnabled is set; entry i stands for team i +
    /// TeamPageOffset * TEAM_PER_PAGE.
    /// </summary>
    private GameObject[] TeamEx = new GameObject[3];
    private GameObject[] TeamExButton = new GameObject[3];
    private GameObject[] TeamExCheck = new GameObject[3];
    /// <summary>
    /// Index into partyData of the team on screen. It stays -1 until ValiTeam sets it, and LoadTeam
    /// indexes Condition and partyData with it, so ValiTeam must run first.
    /// </summary>
    private int curTeam = -1;
    /// <summary>
    /// True for each team whose party has at least one member; filled by ValiTeam. In paged mode
    /// Awake replaces it with an array sized to partyData.Count.
    /// </summary>
    private bool[] TeamAcitve = new bool[AS_Define.MAX_PARTY_DEFAULT];
    private readonly int TEAM_PER_PAGE = 3;

    /// <summary>
    /// True for each team that meets the selected quest's restrictions; filled by
    /// LoadQuestCondition and read by the team buttons, LoadTeam and BattleButtonClick.
    /// </summary>
    private bool[] Condition = new bool[AS_Define.MAX_PARTY_DEFAULT];
    /// <summary>
    /// Cleared when the assist leader fails a restriction for any team that still passes on its
    /// own.
    /// </summary>
    private bool ConditionAssist;
    
    public Action AssistCallback = null;      // Callback

    /// <summary>
    /// Seconds an icon must stay pressed before CharInfo or AssistCharInfo opens the status view.
    /// </summary>
    private float HoldTimeMAX = 0.5f;

    private UIFadeInOut AssistFadeInOut;
    private UIFadeInOut PartyFadeInOut;
    private UIFadeInOut ItemFadeInOut;

    /// <summary>
    /// Set while HideEffect runs, so a second Hide or a drag press is ignored; cleared at the end
    /// of HideEffect and of cleanUI.
    /// </summary>
    private bool WaitFade;

    private Transform BGDragButton;

    private GameObject StartBattleButton;
    private tk2dSlicedSprite SlicedStartBattle;
    private tk2dSprite SpriteStartText;

    // player status
    private GameObject PlayerStatus;

    private UIFadeInOut PlayerFadeInOut;

    private tk2dTextMesh textStamina;
    private tk2dTextMesh textStaminaTime;
    private GameObject BarStamniaCover;
    private GameObject BarStamniaOverCover;

    private tk2dTextMesh textExp;
    private GameObject BarExpCover;

    private bool isLoadItem = true;

    /// <summary>
    /// Zero-based page shown by the paged team bar.
    /// </summary>
    private int TeamPageOffset = 0;

    private int SelChar;

    /// <summary>
    /// Set by LoadQuestCondition. Null means no restrictions apply and friend support is allowed.
    /// </summary>
    private AS_QuestInfo questInfo;

    // instance
    public static AS_BattleListPartyClass instance = null;

    /// <summary>
    /// Caches every child the screen uses, looked up by path under BattlePartyLayer, and chooses
    /// between the fixed five-team bar and the paged bar.
    /// </summary>
    void Awake()
    {
        instance = this;

        AssistLayer = BattlePartyLayer.transform.Find("Assist").gameObject;
        AssistFadeInOut = AssistLayer.GetComponent<UIFadeInOut>();

        PartyLayer = BattlePartyLayer.transform.Find("Team").gameObject;
        PartyFadeInOut = PartyLayer.GetComponent<UIFadeInOut>();

        Transform TeamButtonBar = PartyLayer.transform.Find("TeamButtonBar").transform;
        for (int i = 0; i < 5; ++i)
        {
            // In fixed mode all five Team entries are shown; in paged mode they are hidden and the
            // TeamEx entries and arrows are shown instead.
            TeamButtonBar.Find("Team" + i).gameObject.SetActive(!AS_GlobalData.Instance.partyTeamLimitEnabled);

            TeamButton[i] = TeamButtonBar.Find("Team" + i + "/SelectButton").gameObject;
            TeamCheck[i] = TeamButtonBar.Find("Team" + i + "/Check").gameObject;
        }

        for (int i = 0; i < TEAM_PER_PAGE; ++i)
        {
            // The paged entries are named from 1, so array index i maps to "TeamEx" + (i + 1).
            TeamEx[i] = TeamButtonBar.Find("TeamEx" + (i + 1)).gameObject;
            TeamEx[i].SetActive(AS_GlobalData.Instance.partyTeamLimitEnabled);

            TeamExButton[i] = TeamButtonBar.Find("TeamEx" + (i + 1) + "/SelectButton").gameObject;
            TeamExCheck[i] = TeamButtonBar.Find("TeamEx" + (i + 1) + "/Check").gameObject;
        }

        TeamButtonBar.Find("PartyBackButton").gameObject.SetActive(AS_GlobalData.Instance.partyTeamLimitEnabled);
        TeamButtonBar.Find("PartyNextButton").gameObject.SetActive(AS_GlobalData.Instance.partyTeamLimitEnabled);

        BGDragButton = PartyLayer.transform.Find("BGScrollButton");
        // The start position is kept so DragButtonRelease can snap the drag button back to it.
        BGScrOrgPos = BGDragButton.localPosition;

        ItemLayer = BattlePartyLayer.transform.Find("Item").gameObject;
        ItemFadeInOut = ItemLayer.GetComponent<UIFadeInOut>();

        StartBattleButton = ItemLayer.transform.Find("OKButton").gameObject;
        SlicedStartBattle = StartBattleButton.transform.Find("ButtonGraphic").GetComponent<tk2dSlicedSprite>();
        SpriteStartText = StartBattleButton.transform.Find("ButtonGraphic/Sprite").GetComponent<tk2dSprite>();

        // player status

        PlayerStatus = BattlePartyLayer.transform.Find("PlayerStatus").gameObject;
        PlayerFadeInOut = PlayerStatus.GetComponent<UIFadeInOut>();

        textStamina = PlayerStatus.transform.Find("TextStamina").GetComponent<tk2dTextMesh>();
        textStaminaTime = PlayerStatus.transform.Find("TextStaminaTime").GetComponent<tk2dTextMesh>();
        BarStamniaCover = PlayerStatus.transform.Find("BarStaminaCover").gameObject;
        BarStamniaOverCover = PlayerStatus.transform.Find("BarStaminaOverCover").gameObject;

        textExp = PlayerStatus.transform.Find("TextExp").GetComponent<tk2dTextMesh>();
        BarExpCover = PlayerStatus.transform.Find("BarExpCover").gameObject;

        // In paged mode the per-team flag arrays are rebuilt to match the number of parties,
        // because team indices can then go past the default size.
        if (AS_GlobalData.Instance.partyTeamLimitEnabled)
        {
            TeamAcitve = new bool[AS_GlobalData.Instance.partyData.Count];
            Condition = new bool[AS_GlobalData.Instance.partyData.Count];
        }
    }

    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    private tk2dSpriteCollectionData CollectionData;

    /// <summary>
    /// Waits each frame until the localized sprite collection has loaded, then replaces the title,
    /// button and empty-slot sprites with localized ones. If the loaded data is null, the prefab's
    /// own sprites stay.
    /// </summary>
    IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(BattlePartyLayer, AS_Define.GetLocalizationPath() + "/UI/QuestPartyTextSpriteCollection", false);

        while (!loader.Loaded)
            yield return null;

        CollectionData = loader.Data;

        loader.Reset();

        if (CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Team/Leader", CollectionData, "LEADER");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Team/TeamButtonBar/LeaderSkillType", CollectionData, "Title_LeaderSk");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Assist/ButtonGraphic/LeaderSkillType", CollectionData, "Title_LeaderSk");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Assist/ButtonGraphic/StateF", CollectionData, "FRIEND");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Assist/ButtonGraphic/StateT", CollectionData, "TRAVELER");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Assist/ButtonGraphic/Title", CollectionData, "ASSIST");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/Frame/Title", CollectionData, "battleitem_title");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/EditButton/ButtonGraphic/Text", CollectionData, "bu_item");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/Slot0/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/Slot1/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/Slot2/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/Slot3/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/Slot4/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "Item/OKButton/ButtonGraphic/Sprite", CollectionData, "bu_battlestart");
            AS_EditorSetSprite.SetSprite(BattlePartyLayer, "PlayerStatus/TitleStamina/TitleStamina", CollectionData, "titleStamina");
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Instantiating the prefab runs Awake on the new copy, which sets instance, so
    /// instance.calcSize() works on that copy. The screen is then deactivated until Show is called.
    /// A second call does nothing while an instance exists.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject prefab = Resources.Load("UIPrefabs/BattleListParty", typeof(GameObject)) as GameObject;
            GameObject obj = (GameObject)GameObject.Instantiate(prefab);
            obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            obj.transform.localPosition = prefab.transform.localPosition;

            instance.calcSize();
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the root layer and clears instance at once, so a CreateUI in the same frame builds
    /// a new copy.
    /// </summary>
    public static void DestroyUI()
    {
        if (instance != null)
        {
            GameObject.Destroy(instance.BattlePartyLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Places the player status panel 10 units above half the UI height; for a height of 960 that
    /// gives y = 490.
    /// </summary>
    private void calcSize()
    {
        int ScreenHeight = ScreenCmd.HightUI();

        Vector3 pos = PlayerStatus.transform.localPosition;
        pos.y = ScreenHeight * 0.5f + 10;
        PlayerStatus.transform.localPosition = pos;
    }

    /// <summary>
    /// Opens the screen. LoadQuestCondition must run before LoadAssist and ValiTeam, because both
    /// read the Condition flags and ConditionAssist it fills.
    /// </summary>
    public void Show()
    {
        AS_TutorialClass.Quest(4);

        AS_GlobalData.Instance.PartyVali();
        LoadQuestCondition();

        AS_TopBarClass.instance.gameObject.SetActive(false);

        AS_BackBarClass.ShowBattle(BackButton, null);

        BattlePartyLayer.SetActive(true);

        // Shifts the three panels 1100 units off screen; ShowEffect slides them back after half a
        // second.
        AssistFadeInOut.transform.localPosition += new Vector3(-1100, 0, 0);
        PartyFadeInOut.transform.localPosition += new Vector3(1100, 0, 0);
        ItemFadeInOut.transform.localPosition += new Vector3(0, -1100, 0);

        LoadAssist();

        StartCoroutine(ShowEffect());

        ValiTeam();

        for (int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; ++i)
            LoadItemSlot(i);

        // Shows a system message when no team has any member.
        if (instance.HaveTeam() == false)
            AS_MessageClass.ShowSys(201);

        PlayerFadeInOut.MoveEffect(1000, 0, UIFadeInOut.DefSpeed);

        // Starts the loop that redraws the stamina bar every half second.
        StartCoroutine(CheckRefreshStamina());
    }

    /// <summary>
    /// Delays the slide-in by 0.5 s, then moves the assist and team panels in from the sides and
    /// the item panel up from below.
    /// </summary>
    IEnumerator ShowEffect()
    {
        yield return new WaitForSeconds(0.5f);

        AssistFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed);
        PartyFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed);
        ItemFadeInOut.MoveEffectV(-1000, -305, UIFadeInOut.DefSpeed);
    }

    /// <summary>
    /// Ignored while a slide-out is running, so repeated back presses start only one HideEffect.
    /// </summary>
    public void Hide()
    {
        if (WaitFade == true) return;
        WaitFade = true;

        StartCoroutine(HideEffect());
    }

    IEnumerator HideEffect()
    {
        AS_BackBarClass.Hide();

        AssistFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
        PartyFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed);
        ItemFadeInOut.MoveEffectV(-305, -1000, UIFadeInOut.DefSpeed);
        PlayerFadeInOut.MoveEffect(0, 1000, UIFadeInOut.DefSpeed);

        // Only the assist panel's movement is polled; the other panels move at the same DefSpeed.
        do
        {
            yield return null;
        } while (AssistFadeInOut.IsMoveEnd() == false);

        WaitFade = false;

        AS_TopBarClass.instance.Show();

        // The layer is deactivated only after the panels have left the screen and the top bar is
        // shown again.
        BattlePartyLayer.SetActive(false);

        AS_MainButtonBarClass.instance.HideComplete();
    }

    /// <summary>
    /// With no quest info every quest counts as allowing friend support.
    /// </summary>
    private bool IsFriendSupportAllowed()
    {
        return questInfo == null || questInfo.IsFriendSupportAllowed();
    }

    /// <summary>
    /// Back returns to assist selection when the quest allows friend support and otherwise to the
    /// battle entrance. FromParty is set false here and true in AssistClick, which tells the assist
    /// screen which path opened it.
    /// </summary>
    public void BackButton()
    {
        if (IsFriendSupportAllowed())
        {
            AS_AssistsClass.FromParty = false;
            AS_MainButtonBarClass.instance.ToAssist();
        }
        else
        {
            AS_MainButtonBarClass.instance.ToBattleEntrance();
        }
    }

    /// <summary>
    /// Item editing is blocked while the tutorial quest check returns true.
    /// </summary>
    public void EditButton()
    {
        if (AS_TutorialClass.Quest())
            return;

        AS_MainButtonBarClass.instance.ToItemEditFromBattle();
    }

    /// <summary>
    /// Hides the icon renderer while a texture loads, so no stale image shows. An ID of zero or
    /// less uses the local placeholder box texture at once. Otherwise it polls the bundle loader
    /// each frame and shows the texture when loading ends. Force is passed on to the loader
    /// unchanged.
    /// </summary>
    IEnumerator LoadIcon(int charId, MeshRenderer MeshIcon, bool Force = false)
    {
        MeshIcon.GetComponent<Renderer>().enabled = false;
        MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

        if (charId <= 0)
        {
            MeshIcon.material.mainTexture = Resources.Load("CharBox/Box_0002", typeof(Texture)) as Texture;

            MeshIcon.GetComponent<Renderer>().enabled = true;

            yield break;
        }

        AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charId, Force);
        while (!obj.Loaded)
        {
            // If the loader has no www while still unloaded, the coroutine stops and the icon
            // stays hidden.
            if (obj.www == null)
                yield break;

            yield return null;
        }

        MeshIcon.material.mainTexture = obj.texture;
        MeshIcon.GetComponent<Renderer>().enabled = true;
    }

    /// <summary>
    /// Chooses which team to show first. The scan runs from the highest index down, so activeTeam
    /// ends as the lowest team with members. If parties 1 and 3 have members and 0 is empty,
    /// activeTeam is 1. The saved curParty wins when it has members.
    /// </summary>
    private void ValiTeam()
    {
        int activeTeam = -1;
        int index = 0;

        // The highest team index: partyData.Count - 1 in paged mode, otherwise the fixed last
        // index 4.
        int teamSize = AS_GlobalData.Instance.partyTeamLimitEnabled ? AS_GlobalData.Instance.partyData.Count - 1 : 4;

        for (int i = teamSize; i >= 0; --i)
        {
            TeamAcitve[i] = AS_GlobalData.Instance.PartySize(i) > 0;
            if (TeamAcitve[i])
                activeTeam = i;
        }

        if (AS_GlobalData.Instance.partyTeamLimitEnabled == false)
        {
            // Fixed mode draws each team button at full colour only when the team has members and
            // passes the conditions; other teams are dimmed to half brightness.
            for (int i = 4; i >= 0; --i)
            {
                if (TeamAcitve[i] && Condition[i])
                {
                    Transform ButtonGraphic = TeamButton[i].transform.Find("ButtonGraphic");
                    ButtonGraphic.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 1);
                    ButtonGraphic.Find("Text").GetComponent<tk2dTextMesh>().color = new Color(0.74609375f, 0.66796875f, 0.57421875f, 1);
                }
                else
                {
                    Transform ButtonGraphic = TeamButton[i].transform.Find("ButtonGraphic");
                    ButtonGraphic.GetComponent<tk2dSlicedSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
                    ButtonGraphic.Find("Text").GetComponent<tk2dTextMesh>().color = new Color(0.37304688f, 0.33398438f, 0.28710938f, 1);
                }
            }
        }

        if (AS_GlobalData.Instance.PartySize(AS_GlobalData.Instance.curParty) > 0)
            activeTeam = AS_GlobalData.Instance.curParty;

        // Fixed mode writes the chosen team back to curParty and draws it. Paged mode sets only
        // curTeam and lets TeamSetPage(0) pick the page and redraw.
        if (activeTeam >= 0)
        {
            if (AS_GlobalData.Instance.partyTeamLimitEnabled == false)
            {
                for (int i = 0; i < AS_Define.MAX_PARTY; ++i)
                {
                    TeamButton[i].SetActive(i != activeTeam);
                    TeamCheck[i].SetActive(i == activeTeam);
                }

                curTeam = AS_GlobalData.Instance.curParty = activeTeam;

                LoadTeam();
            }
            else
            {
                curTeam = activeTeam;
                TeamSetPage(0);
            }
        }
        else
        {
            // With no team holding members, team 0 is drawn anyway, so the slots show empty
            // placeholders.
            curTeam = 0;

            if (AS_GlobalData.Instance.partyTeamLimitEnabled == false)
                LoadTeam();
            else
                TeamSetPage(0);
        }
    }

    /// <summary>
    /// Draws curTeam into the member slots and sets the cost labels, leader skill text and start
    /// button state. The leader always goes to Slot0 and the others fill Slot1 upward in party
    /// order. With UIDs [a, b, 0, c] and leader 1, b goes to Slot0, a to Slot1 and c to Slot2.
    /// </summary>
    private void LoadTeam()
    {
        Transform TeamButtonBar = PartyLayer.transform.Find("TeamButtonBar").transform;

        TextMesh textLeaderSkillName = TeamButtonBar.Find("LeaderSkillName").GetComponent<TextMesh>();
        TextMesh textLeaderSkillDes = TeamButtonBar.Find("LeaderSkillDes").GetComponent<TextMesh>();

        textLeaderSkillName.text = string.Empty;
        textLeaderSkillDes.text = string.Empty;

        // The leader skill type and name background are hidden for a team that fails the quest
        // conditions.
        TeamButtonBar.Find("LeaderSkillType").gameObject.SetActive(Condition[curTeam]);
        TeamButtonBar.Find("NameBG").gameObject.SetActive(Condition[curTeam]);

        AS_PartyData party = AS_GlobalData.Instance.partyData[curTeam];

        int totalCost = 0;

        int BottonSetIndex = 1;
        for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; ++i)
        {
            if (party.charUID[i] > 0)
            {
                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party.charUID[i]);
                if (charData != null)
                {
                    // The total counts every member found in the character list; UIDs that cannot
                    // be resolved are logged and add nothing.
                    totalCost += AS_CharacterTable.Instance.GetCharDefine(charData.ID).cost;

                    int buttonIndex = 0;
                    if (i == party.charLeader)
                    {
                        AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
                        textLeaderSkillName.text = ST.s(charDef.leaderSkill + 300000);
                        textLeaderSkillDes.text = StringCommand.Limit(ST.s(charDef.leaderSkill + 400000), 21);
                    }
                    else
                    {
                        buttonIndex = BottonSetIndex;
                        ++BottonSetIndex;
                    }

                    // The TeamButtonBar variable is reused from here on to hold the current slot's
                    // graphic.
                    TeamButtonBar = PartyLayer.transform.Find("Slot" + buttonIndex + "/ButtonGraphic");

                    tk2dSprite spriteElement = TeamButtonBar.Find("Element").GetComponent<tk2dSprite>();
                    tk2dTextMesh textLevel = TeamButtonBar.Find("Level").GetComponent<tk2dTextMesh>();

                    spriteElement.gameObject.SetActive(true);
                    textLevel.gameObject.SetActive(true);


                    AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
                    spriteElement.SetSprite(AS_Define.ParseElement(charDefine.element1, charDefine.spCard));

                    textLevel.text = charData.level.ToString();


                    // star event character bonus
                    float Return = 0.0f;
                    bool bStarEvent = false;
                    // A point event bonus takes precedence; the raid table is checked only when
                    // the point event gives no match. Return receives the bonus from whichever
                    // table matched.
                    if (AS_PointEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.pointEventID > 0
                        && AS_PointEventTableClass.instance.CharList.Count > 0
                        && AS_PointEventTableClass.instance.CharList.TryGetValue(charData.ID, out Return))
                        bStarEvent = true;

                    // RAID이벤트
                    bool bRaidEvent = false;
                    if (!bStarEvent && AS_RaidEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.raidEventID > 0
                        && AS_RaidEventTableClass.instance.CharList.Count > 0
                        && AS_RaidEventTableClass.instance.CharList.TryGetValue(charData.ID, out Return))
                        bRaidEvent = true;


                    // Starevent sprite type
                    GameObject infoBuf = TeamButtonBar.Find("Info_Buf").gameObject;
                    infoBuf.SetActive(bStarEvent || bRaidEvent);

                    if (bStarEvent)
                    {
                        // The point event value is a fraction, so 0.15 shows as "+15%" and 0.125
                        // as "+12.5%". The raid value is a whole percent cut down to an integer,
                        // so 20.7 shows as "+20%".
                        infoBuf.GetComponent<tk2dTextMesh>().text = string.Format("+{0:0.#}%", Return * 100.0f);
                    }
                    else if (bRaidEvent)
                    {
                        infoBuf.GetComponent<tk2dTextMesh>().text = string.Format("+{0}%", (int)Return);
                    }

                    // charCostNormal turns false when this character is the assist's selected
                    // leader or when an earlier slot holds the same character ID under another
                    // UID. The value is passed as LoadIcon's Force argument.
                    bool charCostNormal = true;
                    if (AS_GlobalData.Instance.curAssist != null)
                    {
                        if (charData.ID == (AS_GlobalData.Instance.assistLeaderSelect == 0 ? AS_GlobalData.Instance.curAssist.data.leaderChar : AS_GlobalData.Instance.curAssist.leaderChar2).ID)
                            charCostNormal = false;
                    }

                    for (int j = 0; j < i; ++j)
                    {
                        if (party.charUID[j] > 0)
                        {
                            AS_CharData charDataLoop = AS_GlobalData.Instance.FindCharByUID(party.charUID[j]);
                            if (charDataLoop != null && charDataLoop.ID == charData.ID)
                            {
                                charCostNormal = false;
                                break;
                            }
                        }
                    }

                    StartCoroutine(LoadIcon(charData.ID, TeamButtonBar.Find("Icon").GetComponent<MeshRenderer>(), charCostNormal));

                }
                else
                {
                    AS_Log.Log("error load char id : " + party.charUID[i]);
                }
            }
        }

        // Clears every slot after the last filled one back to the placeholder icon with no
        // element, level or bonus label.
        for (int i = BottonSetIndex; i < AS_Define.MAX_PARTY_MEMBER; ++i)
        {
            TeamButtonBar = PartyLayer.transform.Find("Slot" + i + "/ButtonGraphic");
            StartCoroutine(LoadIcon(0, TeamButtonBar.Find("Icon").GetComponent<MeshRenderer>()));
            TeamButtonBar.Find("Element").gameObject.SetActive(false);
            TeamButtonBar.Find("Level").gameObject.SetActive(false);
            TeamButtonBar.Find("Info_Buf").gameObject.SetActive(false);
        }

        // The cost cap comes from the rank table entry at the player's rank.
        PartyLayer.transform.Find("CostMax").GetComponent<tk2dTextMesh>().text = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost.ToString();
        tk2dTextMesh costTotal = PartyLayer.transform.Find("CostTotal").GetComponent<tk2dTextMesh>();
        costTotal.text = totalCost.ToString();

        // A team that fails the conditions has its leader skill text replaced by system text 303
        // in red.
        if (Condition[curTeam] == false)
        {
            textLeaderSkillName.text = string.Empty;
            textLeaderSkillDes.text = ST.sys(303) + "\n";
            textLeaderSkillDes.color = new Color(0.95f, 0.1f, 0.07f);
        }
        else
        {
            textLeaderSkillDes.color = new Color(1.0f, 1.0f, 1.0f);
        }

        // The start button is full colour only when the total cost is within the cap and both the
        // team and assist conditions hold; otherwise it is dimmed and the total turns red.
        // BattleButtonClick repeats these checks itself.
        if (totalCost <= AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost && Condition[curTeam] && ConditionAssist)
        {
            SlicedStartBattle.color = new Color(1, 1, 1, 1);
            SpriteStartText.color = new Color(1, 1, 1, 1);
            costTotal.color = new Color(1, 1, 1, 1);
        }
        else
        {
            SlicedStartBattle.color = new Color(0.5f, 0.5f, 0.5f, 1);
            SpriteStartText.color = new Color(0.5f, 0.5f, 0.5f, 1);
            costTotal.color = new Color(1, 0, 0, 1);
        }
    }

    /// <summary>
    /// Handlers TeamButton1..TeamButton5 map the one-based buttons to the zero-based team index.
    /// </summary>
    public void TeamButton1()
    {
        TeamButtonClick(0);
    }

    public void TeamButton2()
    {
        TeamButtonClick(1);
    }

    public void TeamButton3()
    {
        TeamButtonClick(2);
    }

    public void TeamButton4()
    {
        TeamButtonClick(3);
    }

    public void TeamButton5()
    {
        TeamButtonClick(4);
    }

    /// <summary>
    /// Ignores teams that have no members or fail the conditions. The check marks are updated even
    /// when the same team is pressed again, but the redraw is skipped in that case. In fixed mode
    /// the choice is stored in curParty at once.
    /// </summary>
    private void TeamButtonClick(int index)
    {
        if (TeamAcitve[index] == false) return;
        if (Condition[index] == false) return;

        for (int i = 0; i < AS_Define.MAX_PARTY; ++i)
        {
            TeamButton[i].SetActive(i != index);
            TeamCheck[i].SetActive(i == index);
        }

        if (index == curTeam)
            return;

        curTeam = index;
        AS_GlobalData.Instance.curParty = curTeam;
        LoadTeam();
    }

    public void TeamExButton1()
    {
        TeamExButtonClick(0);
    }

    public void TeamExButton2()
    {
        TeamExButtonClick(1);
    }

    public void TeamExButton3()
    {
        TeamExButtonClick(2);
    }

    /// <summary>
    /// Turns the page-relative button into a team index; on page 1 the third button (index 2) gives
    /// 2 + 1 * 3 = 5. curParty is not changed here; BattleButtonClick sets it from curTeam before
    /// the quest starts.
    /// </summary>
    private void TeamExButtonClick(int index)
    {
        int selectIndex = index + TeamPageOffset * TEAM_PER_PAGE;

        if (TeamAcitve[selectIndex] == false) return;
        if (Condition[selectIndex] == false) return;

        for (int i = 0; i < TEAM_PER_PAGE; ++i)
        {
            // Entries whose team index reaches partyTeamLimit are hidden, and the remaining
            // entries are drawn dimmed or at full colour by the same rule TeamSetPage uses.
            TeamEx[i].SetActive(i + TeamPageOffset * TEAM_PER_PAGE < AS_GlobalData.Instance.playerData.partyTeamLimit);
            TeamExButton[i].SetActive(i != index);
            TeamExCheck[i].SetActive(i == index);

            int teamExIndex = i + TeamPageOffset * TEAM_PER_PAGE;
            if (teamExIndex < AS_GlobalData.Instance.playerData.partyTeamLimit && TeamAcitve[teamExIndex] && Condition[teamExIndex])
            {
                Transform ButtonGraphic = TeamExButton[i].transform.Find("ButtonGraphic");
                ButtonGraphic.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 1);
            }
            else
            {
                Transform ButtonGraphic = TeamExButton[i].transform.Find("ButtonGraphic");
                ButtonGraphic.GetComponent<tk2dSlicedSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
        }

        if (selectIndex == curTeam)
            return;

        curTeam = selectIndex;
        LoadTeam();
    }

    public void PartyBackButton()
    {
        TeamSetPage(-1);
    }

    public void PartyNextButton()
    {
        TeamSetPage(1);
    }

    /// <summary>
    /// A value of 0 moves to the page that holds curParty and redraws the team. A value of ±1 turns
    /// the page with wrap-around. With a limit of 7 the last page is (7 - 1) / 3 = 2, so Back from
    /// page 0 goes to 2 and Next from page 2 goes to 0. Turning a page keeps curTeam and does not
    /// redraw the members.
    /// </summary>
    private void TeamSetPage(int value)
    {
        if (value != 0)
        {
            TeamPageOffset += value;

            if (TeamPageOffset < 0)
                TeamPageOffset = (AS_GlobalData.Instance.playerData.partyTeamLimit - 1) / TEAM_PER_PAGE;

            else if (TeamPageOffset > (AS_GlobalData.Instance.playerData.partyTeamLimit - 1) / TEAM_PER_PAGE)
                TeamPageOffset = 0;
        }
        else
        {
            TeamPageOffset = AS_GlobalData.Instance.curParty / TEAM_PER_PAGE;
            LoadTeam();
        }

        for (int i = 0; i < TEAM_PER_PAGE; ++i)
        {
            int selectIndex = i + TeamPageOffset * TEAM_PER_PAGE;

            TeamEx[i].SetActive(selectIndex < AS_GlobalData.Instance.playerData.partyTeamLimit);
            TeamExButton[i].SetActive(selectIndex != curTeam);
            TeamExCheck[i].SetActive(selectIndex == curTeam);

            // The check mark and the button both show the one-based team number.
            tk2dTextMesh textNo = TeamExCheck[i].transform.Find("No").GetComponent<tk2dTextMesh>();
            string text = (selectIndex + 1).ToString();
            TeamExButton[i].transform.Find("ButtonGraphic/No").GetComponent<tk2dTextMesh>().text = text;
            textNo.text = text;

            if (selectIndex < AS_GlobalData.Instance.playerData.partyTeamLimit && TeamAcitve[selectIndex] && Condition[selectIndex])
            {
                Transform ButtonGraphic = TeamExButton[i].transform.Find("ButtonGraphic");
                ButtonGraphic.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 1);
            }
            else
            {
                Transform ButtonGraphic = TeamExButton[i].transform.Find("ButtonGraphic");
                ButtonGraphic.GetComponent<tk2dSlicedSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
        }
    }

    /// <summary>
    /// One press flag shared by all five member icons: a Down handler sets it, any Up handler
    /// clears it and CharInfo polls it.
    /// </summary>
    private bool CharIconClick = false;
    /// <summary>
    /// Maps the pressed slot back to a party position using the same leader-first order as
    /// LoadTeam, then starts the hold timer for that character. A second press is ignored while the
    /// flag is set.
    /// </summary>
    private void CharIconDown(int index)
    {
        AS_PartyData party = AS_GlobalData.Instance.partyData[curTeam];

        if (CharIconClick == true) return;

        CharIconClick = true;

        int buttonIndex = 1;
        for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; ++i)
        {
            if (party.charUID[i] > 0)
            {
                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party.charUID[i]);
                if (charData != null)
                {
                    int tIndex = 0;

                    if (i != party.charLeader)
                    {
                        tIndex = buttonIndex;
                        ++buttonIndex;
                    }

                    if (index == tIndex)
                    {
                        StartCoroutine(CharInfo(party.charUID[i]));
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits one frame, then adds up frame time while the icon stays pressed. Holding past
    /// HoldTimeMAX opens that character's status and clears the flag; releasing earlier ends the
    /// loop without showing anything.
    /// </summary>
    IEnumerator CharInfo(int charUID)
    {
        yield return null;

        float tc = 0.0f;
        while (CharIconClick)
        {
            tc += Time.deltaTime;
            if (tc > HoldTimeMAX)
            {
                CharIconClick = false;

                AS_CharStatusClass.Show(charUID, null);

                break;
            }

            yield return null;
        }
    }

    public void CharIconDown0()
    {
        CharIconDown(0);
    }

    public void CharIconDown1()
    {
        CharIconDown(1);
    }

    public void CharIconDown2()
    {
        CharIconDown(2);
    }

    public void CharIconDown3()
    {
        CharIconDown(3);
    }

    public void CharIconDown4()
    {
        CharIconDown(4);
    }

    /// <summary>
    /// Every Up handler calls this one, since all icons share the single press flag.
    /// </summary>
    public void CharIconUp0()
    {
        CharIconClick = false;
    }

    public void CharIconUp1()
    {
        CharIconUp0();
    }

    public void CharIconUp2()
    {
        CharIconUp0();
    }

    public void CharIconUp3()
    {
        CharIconUp0();
    }

    public void CharIconUp4()
    {
        CharIconUp0();
    }

    private bool BGScrDragDown = false;
    private Vector3 BGScrOrgPos;

    public void DragButtonDown()
    {
        if (WaitFade == true)
            return;

        BGScrDragDown = true;
    }

    /// <summary>
    /// Snaps the background drag button back to the position recorded in Awake.
    /// </summary>
    public void DragButtonRelease()
    {
        BGScrDragDown = false;
        BGDragButton.localPosition = BGScrOrgPos;
    }

    private bool AssistIconClick = false;

    /// <summary>
    /// Draws the assist panel. The leader shown is data.leaderChar when assistLeaderSelect is 0 and
    /// leaderChar2 otherwise; LoadTeam, AssistCharInfo and LoadQuestCondition choose it the same
    /// way.
    /// </summary>
    private void LoadAssist()
    {
        AS_AssistData assistData = AS_GlobalData.Instance.curAssist;

        Transform loadComponent = AssistLayer.transform.Find("ButtonGraphic/BasicButton/ButtonGraphic/");

        MeshRenderer MeshIcon = loadComponent.Find("Icon").GetComponent<MeshRenderer>();
        tk2dSprite spriteElement = loadComponent.Find("Element").GetComponent<tk2dSprite>();
        tk2dTextMesh textLevel = loadComponent.Find("Level").GetComponent<tk2dTextMesh>();
        GameObject Lv = loadComponent.Find("Lv.").gameObject;

        loadComponent = AssistLayer.transform.Find("ButtonGraphic");

        tk2dTextMesh textRank = loadComponent.Find("Rank").GetComponent<tk2dTextMesh>();
        TextMesh textName = loadComponent.Find("Name").GetComponent<TextMesh>();
        TextMesh textLeaderSkillName = loadComponent.Find("LeaderSkillName").GetComponent<TextMesh>();
        TextMesh textLeaderSkillDes = loadComponent.Find("LeaderSkillDes").GetComponent<TextMesh>();

        // The level, element, rank and skill widgets are shown only when an assist is chosen.
        textLevel.gameObject.SetActive(assistData != null);
        Lv.gameObject.SetActive(assistData != null);
        spriteElement.gameObject.SetActive(assistData != null);
        textRank.gameObject.SetActive(assistData != null);
        textLeaderSkillName.gameObject.SetActive(assistData != null);
        textLeaderSkillDes.gameObject.SetActive(assistData != null);

        if (assistData != null)
        {
            AS_CharData leaderChar = AS_GlobalData.Instance.assistLeaderSelect == 0 ? assistData.data.leaderChar : assistData.leaderChar2;
            textLevel.text = leaderChar.level.ToString();


            AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(leaderChar.ID);
            spriteElement.SetSprite(AS_Define.ParseElement(charDefine.element1, charDefine.spCard));

            textName.text = assistData.data.playerName;
            textRank.text = assistData.data.playerRank.ToString();
            // The friend marker and the traveler marker are shown as opposites, based on the
            // assist's friend flag.
            loadComponent.Find("StateF").gameObject.SetActive(assistData.friend);
            loadComponent.Find("StateT").gameObject.SetActive(!assistData.friend);

            AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(leaderChar.ID);
            // Traditional Chinese uses a smaller character size for the skill name.
            switch (AS_ProjectSetting.Instance.localization)
            {
                case AS_Localization.CHINESE_TRADITIONAL:
                    textLeaderSkillName.characterSize = 9.0f;
                    break;
            }
            textLeaderSkillName.text = ST.s(charDef.leaderSkill + 300000);
            textLeaderSkillDes.color = new Color(1.0f, 1.0f, 1.0f);
            textLeaderSkillDes.text = StringCommand.Limit(ST.s(charDef.leaderSkill + 400000), 21);


            // star event character bonus
            float Return = 0.0f;
            bool bStarEvent = false;
            if (AS_PointEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.pointEventID > 0
                && AS_PointEventTableClass.instance.CharList.Count > 0
                && AS_PointEventTableClass.instance.CharList.TryGetValue(leaderChar.ID, out Return))
                bStarEvent = true;

            // RAID이벤트
            bool bRaidEvent = false;
            if (!bStarEvent && AS_RaidEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.raidEventID > 0
                && AS_RaidEventTableClass.instance.CharList.Count > 0
                && AS_RaidEventTableClass.instance.CharList.TryGetValue(leaderChar.ID, out Return))
                bRaidEvent = true;

            // Starevent sprite type
            GameObject infoBuf = AssistLayer.transform.Find("ButtonGraphic/BasicButton/ButtonGraphic/Info_Buf").gameObject;
            infoBuf.SetActive(bStarEvent || bRaidEvent);

            if (bStarEvent)
            {
                infoBuf.GetComponent<tk2dTextMesh>().text = string.Format("+{0:0.#}%", Return * 100.0f);
            }
            else if (bRaidEvent)
            {
                infoBuf.GetComponent<tk2dTextMesh>().text = string.Format("+{0}%", (int)Return);
            }


            // When the assist leader fails the quest conditions, the skill description is replaced
            // by system text 303 in red.
            if (ConditionAssist == false)
            {
                textLeaderSkillDes.text = ST.sys(303);
                textLeaderSkillDes.color = new Color(0.95f, 0.1f, 0.07f);
            }

            StartCoroutine(LoadIcon(leaderChar.ID, MeshIcon));
        }
        else
        {
            // With no assist, the name shows system text 202, the state markers and bonus label
            // are hidden, and the icon uses the placeholder.
            textName.text = ST.sys(202);
            loadComponent.Find("StateF").gameObject.SetActive(false);
            loadComponent.Find("StateT").gameObject.SetActive(false);
            AssistLayer.transform.Find("ButtonGraphic/BasicButton/ButtonGraphic/Info_Buf").gameObject.SetActive(false);

            StartCoroutine(LoadIcon(0, MeshIcon));
        }

        // The panel's collider is turned off when the quest does not allow friend support, so the
        // panel cannot be tapped.
        AssistLayer.GetComponent<BoxCollider>().enabled = IsFriendSupportAllowed();
    }

    /// <summary>
    /// Opens assist selection and marks that it was opened from this screen.
    /// </summary>
    public void AssistClick()
    {
        AS_AssistsClass.FromParty = true;
        AS_MainButtonBarClass.instance.ToAssist();
    }

    public void AssistSelect()
    {
    }

    /// <summary>
    /// Ignored when no assist is chosen or a press is already being timed.
    /// </summary>
    public void AssistIconDown()
    {
        if (AS_GlobalData.Instance.curAssist == null) return;
        if (AssistIconClick == true) return;

        AssistIconClick = true;

        StartCoroutine(AssistCharInfo());
    }

    public void AssistIconUp()
    {
        AssistIconClick = false;
    }

    /// <summary>
    /// Uses the same hold timing as CharInfo, but shows the assist's selected leader through the
    /// other-player status view.
    /// </summary>
    IEnumerator AssistCharInfo()
    {
        yield return null;

        float tc = 0.0f;
        while (AssistIconClick)
        {
            tc += Time.deltaTime;
            if (tc > HoldTimeMAX)
            {
                AssistIconClick = false;

                AS_CharStatusClass.ShowOtherPlayer(AS_GlobalData.Instance.assistLeaderSelect == 0 ? AS_GlobalData.Instance.curAssist.data.leaderChar : AS_GlobalData.Instance.curAssist.leaderChar2);

                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Fills item slot slot from the carried item ID. The slot shows an item only when the ID is
    /// above zero, the definition exists and the player owns at least one. The count is capped at
    /// maxCarry, so owning 12 with a maxCarry of 5 shows "5". Traditional Chinese leaves the name
    /// blank.
    /// </summary>
    private void LoadItemSlot(int slot)
    {
        Transform itemSlot = BattlePartyLayer.transform.Find("Item/Slot" + slot);
        Transform itemGraphic = itemSlot.Find("ButtonGraphic");

        bool empty = true;

        if (AS_GlobalData.Instance.itemCarryID[slot] > 0)
        {
            AS_ItemDefine itemDef = AS_ItemDataDefine.GetInstance().Find(AS_GlobalData.Instance.itemCarryID[slot]);
            if (itemDef != null)
            {
                empty = false;

                itemGraphic.gameObject.SetActive(true);
                TextMesh itemName = itemSlot.Find("Name").GetComponent<TextMesh>();
                
                switch (AS_ProjectSetting.Instance.localization)
                {
                    case AS_Localization.CHINESE_TRADITIONAL:
                        itemName.text = string.Empty;
                        break;

                    default: 
                        itemName.text = ST.s(100000 + itemDef.ID);
                        break;
                }
                
                AS_ItemData itemData = AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[slot]);
                // itemGraphic is this same ButtonGraphic, so a count of zero hides the graphic
                // just shown and shows the Empty marker instead.
                itemSlot.Find("ButtonGraphic").gameObject.SetActive(itemData.count > 0);
                itemSlot.Find("Empty").gameObject.SetActive(itemData.count <= 0);

                itemGraphic.Find("Icon").gameObject.SetActive(itemData.count > 0);
                if (itemData.count > 0)
                    itemGraphic.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemDef.icon);

                tk2dTextMesh textCount = itemGraphic.Find("Count").GetComponent<tk2dTextMesh>();
                if (itemData.count > itemDef.maxCarry) textCount.text = itemDef.maxCarry.ToString();
                else textCount.text = itemData.count.ToString();


                textCount.gameObject.SetActive(itemData.count > 0);
                itemName.gameObject.SetActive(itemData.count > 0);
            }
        }

        // Covers an ID of zero and an ID with no definition: the graphic is hidden, Empty is shown
        // and the name is cleared.
        if (empty)
        {
            itemGraphic.gameObject.SetActive(false);
            itemSlot.Find("Empty").gameObject.SetActive(true);
            itemSlot.Find("Name").GetComponent<TextMesh>().text = string.Empty;
        }
    }

    /// <summary>
    /// Starts the quest. It checks again that the team has members and that both condition flags
    /// hold, then adds up the cost. Over the cap it shows system message 302 and stops. Otherwise
    /// it stores the team as curParty, shows the connecting message, takes a new sequence number
    /// and sends the request.
    /// </summary>
    public void BattleButtonClick()
    {
        if (TeamAcitve[curTeam] == false || Condition[curTeam] == false || ConditionAssist == false) return;

        AS_PartyData party = AS_GlobalData.Instance.partyData[curTeam];
        int totalCost = 0;
        for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; ++i)
        {
            if (party.charUID[i] > 0)
            {
                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party.charUID[i]);
                if (charData != null)
                {
                    totalCost += AS_CharacterTable.Instance.GetCharDefine(charData.ID).cost;
                }
            }
        }

        if (totalCost > AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost)
        {
            AS_MessageClass.ShowSys(302);
            return;
        }

        AS_GlobalData.Instance.curParty = curTeam;

        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientEnterQuest();
    }

    /// <summary>
    /// Reads the quest parameters from global data on each call, so the retry callbacks below
    /// resend the current values.
    /// </summary>
    void ClientEnterQuest()
    {
        StartCoroutine(SendClientEnterQuest(AS_GlobalData.Instance.SelectQuest, AS_GlobalData.Instance.buyQuestID, AS_GlobalData.Instance.ownerUID, AS_GlobalData.Instance.raidUID, AS_GlobalData.Instance.energyUse));
    }

    /// <summary>
    /// Sends the enter-quest command and polls it each frame. On timeout it hands a retry callback
    /// to the reconnect dialog and stops, and a parse error leads to the same retry. On success it
    /// updates achievements, cleans up the screen and either plays the quest's story or goes
    /// straight to StartBattle.
    /// </summary>
    IEnumerator SendClientEnterQuest(int questID, int buyQuestID, int ownerUID, int raidUID, int energyUse)
    {
        AS_ClientEnterQuest command = new AS_ClientEnterQuest();

        int mode = 0;

        command.Execute(questID, mode, buyQuestID, ownerUID, raidUID, energyUse);

        do
        {
            yield return null;

            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(() => { ClientEnterQuest(); });
                yield break;
            }
        }
        while (command.CheckReply() == false);

        AS_ConnectingMsgClass.hide();

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(() => { ClientEnterQuest(); });
            yield break;
        }

        if (command.result)
        {
            // Achievement updates are awaited before LastQuest is stored and raidUID is cleared;
            // cleanUI then runs alongside the rest of this method.
            yield return StartCoroutine(SetAchievement());

            AS_GlobalData.Instance.LastQuest = questID;
            AS_GlobalData.Instance.raidUID = 0;

            StartCoroutine(cleanUI());

            // Any debug build or debug setting forces the story to play even when the quest is not
            // new.
            bool DebugFlag = (UnityEngine.Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize
                                                || AS_GlobalData.Instance.debugServerPath != string.Empty || AS_GlobalData.Instance.debugNotice != string.Empty
                                                || AS_GlobalData.Instance.isShowBattleDebugPanel);

            // The story plays only when the string looked up at questID + 1600000 is non-empty and
            // the quest is new or debug is on; otherwise the battle starts at once.
            if (string.Empty != ST.s(questID + 1600000) && (AS_GlobalData.Instance.CheckQuestNew(questID) || DebugFlag))
            {
                BattlePartyLayer.transform.Find("star effect").gameObject.SetActive(false);

                GameObject StoryLayer = (GameObject)GameObject.Instantiate(Resources.Load("UIPrefabs/Story"));
                StoryLayer.name = "Story";
                StoryLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
                StoryLayer.transform.localPosition = new Vector3(0, 0, 0);
                StoryLayer.SetActive(true);

                yield return new WaitForSeconds(0.5f);
                AS_MainButtonBarClass.instance.FullScreenBlackBGHide();

                // The drama ID is questID + 100000, and dramaCallback starts the battle when the
                // drama ends.
                GameObject.Find("DramaMain").GetComponent<AS_Drama>().StartDrama(questID + 100000, dramaCallback);
            }
            else
            {
                StartCoroutine(StartBattle());
            }
        }
        else
        {
            // On a failed result the server's prompt and title are shown and the screen stays
            // open.
            AS_Log.Error("AS_ClientEnterQuest Fail");
            AS_MessageDialogClass.ShowServerError(command.promptMsg, command.backTitle);
        }
    }

    /// <summary>
    /// Adds the quest's stamina cost to the stamina-use achievements. During the quest's boost
    /// window the cost is halved and rounded up, so 15 becomes 7 + 1 = 8. The current time is
    /// shifted by the server offset before the window is compared.
    /// </summary>
    IEnumerator SetAchievement()
    {
        if (AS_GlobalData.Instance.achievementEnabled)
        {
            if(questInfo == null)
                yield break;

            DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);

            int stamina = 0;
            if (questInfo.staminaHalf > 0 && questInfo.upStartTime <= TimeNow && TimeNow <= questInfo.upEndTime)
            {
                stamina = questInfo.stamina / 2 + questInfo.stamina % 2;
            }
            else
            {
                stamina = questInfo.stamina;
            }

            // A quest that costs no stamina changes no achievement.
            if (stamina == 0)
                yield break;

            List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();

            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.USE_STAMINA, stamina));
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.USE_STAMINA, stamina));

            // The daily list is checked and reset before the E group is updated, after the N and T
            // groups.
            yield return StartCoroutine(CheckAchievemetDailyList());
            
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.USE_STAMINA, stamina));

            if (newAchievement.Count > 0)
            {
                AS_AchievementState.SetAchievement(newAchievement);

                // Waits until the achievement state reports it has loaded before going on.
                while (!AS_AchievementState.instance.loaded)
                    yield return null;

                newAchievement.Clear();
            }
        }
    }

    IEnumerator CheckAchievemetDailyList()
    {
        // A non-null result means a daily reset was started; the coroutine waits for it to finish,
        // then closes that UI.
        AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();

        if (daily != null)
        {
            while (!daily.resetComplete)
            {
                yield return null;
            }

            AS_AchievementDailyStateClass.DestroyUI();
        }
    }

    void dramaCallback()
    {
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Blacks out the screen and blocks input for 0.2 s, then slides all panels off, with the item
    /// panel dropping further to -1800. It hides the main button bar and clears WaitFade once the
    /// assist panel has stopped.
    /// </summary>
    IEnumerator cleanUI()
    {
        AS_MainButtonBarClass.instance.FullScreenBlackBG();

        tk2dUIManager.Instance.InputEnabled = false;
        yield return new WaitForSeconds(0.2f);
        tk2dUIManager.Instance.InputEnabled = true;

        ClearScene();

        AS_BackBarClass.Hide();

        AssistFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
        PartyFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed);
        ItemFadeInOut.MoveEffectV(-305, -1800, UIFadeInOut.DefSpeed);
        PlayerFadeInOut.MoveEffect(0, 1000, UIFadeInOut.DefSpeed);

        AS_MainButtonBarClass.instance.Hide();

        do
        {
            yield return null;
        } while (AssistFadeInOut.IsMoveEnd() == false);

        WaitFade = false;
    }

    /// <summary>
    /// Records the last quest as played, saves, blacks out the screen, waits half a second, then
    /// loads the loading scene set to go on to the game.
    /// </summary>
    IEnumerator StartBattle()
    {
        AS_GlobalData.Instance.AddOldQuest(AS_GlobalData.Instance.LastQuest);

        AS_GlobalData.Instance.Save();

        AS_MainButtonBarClass.instance.FullScreenBlackBG();

        yield return new WaitForSeconds(0.5f);

        AS_GlobalData.Instance.nextScene = AS_NextScene.GAME;
        Application.LoadLevel("AS_LoadingScene");
    }

    public void ClearScene()
    {
    }

    /// <summary>
    /// True when any team has members; false for an empty array.
    /// </summary>
    public bool HaveTeam()
    {
        for (int i = 0; i < TeamAcitve.Length; ++i)
        {
            if (TeamAcitve[i])
                return true;
        }

        return false;
    }

    /// <summary>
    /// Draws the experience bar once, then redraws stamina every half second for as long as the
    /// coroutine runs.
    /// </summary>
    IEnumerator CheckRefreshStamina()
    {
        RefreshExp();
        while (true)
        {
            RefreshStamina();
            yield return new WaitForSeconds(0.5f);
        }
    }

    void RefreshStamina()
    {
        float tStamina = AS_GlobalData.Instance.playerData.stamina;
        float maxStamina = AS_GlobalData.Instance.playerData.maxStamina;

        if (textStamina != null)
        {
            textStamina.text = (int)tStamina + " / " + maxStamina;

            // The label switches to a second colour only when stamina is above its maximum.
            if (tStamina <= maxStamina)
            {
                textStamina.color = new Color(0.344f, 0.297f, 0.157f);
            }
            else
            {
                textStamina.color = new Color(0.027f, 0.580f, 0.97f);
            }
        }

        if (textStaminaTime != null)
        {
            if (tStamina < maxStamina)
            {
                // The countdown is the unused part of one recovery period. With a recovery time of
                // 300 s and stamina 42.4, the fraction 0.4 gives ceil(300 * 0.6) = 180 s, shown as
                // "03:00".
                float tDecimalPart = tStamina - (int)tStamina;

                int tSeconds = (int)Math.Ceiling(AS_GlobalData.Instance.staminaRecoverTime * (1.0f - tDecimalPart));
                int tMinute = tSeconds / 60;
                int tSec = tSeconds % 60;

                textStaminaTime.text = "" + string.Format("{0:D2}", tMinute) + ":" + string.Format("{0:D2}", tSec);
                textStaminaTime.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                textStaminaTime.GetComponent<Renderer>().enabled = false;
            }
        }

        // The cover hides the missing share of the bar, so 30 of 60 gives a scale of 0.5. At or
        // above the maximum the scale is 0, and a maximum of 0 covers the whole bar.
        Vector3 scale = BarStamniaCover.transform.localScale;
        if (maxStamina > 0)
        {
            scale.x = tStamina < maxStamina ? (1.0f - tStamina / maxStamina) : 0;
        }
        else
        {
            scale.x = 1;
        }
        BarStamniaCover.transform.localScale = scale;

        BarStamniaOverCover.SetActive(tStamina > maxStamina);

        // The overflow bar shows the excess as a share of the maximum, so 90 of 60 gives (90 - 60)
        // / 60 = 0.5.
        if (tStamina > maxStamina)
        {
            scale = BarStamniaOverCover.transform.localScale;
            scale.x = (tStamina - maxStamina) / maxStamina;
            BarStamniaOverCover.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Shows progress inside the current rank. With rank thresholds 100 and 250 and 180 exp, the
    /// label reads 80 / 150 and the cover scale is 1 - 80/150 ≈ 0.467. At the top rank there is no
    /// next entry, so it stays 0 / 1.
    /// </summary>
    void RefreshExp()
    {
        int tExp = 0;
        int tLimitExp = 1;

        if (AS_GlobalData.Instance.playerData.playerRank + 1 < AS_PlayerRankTable.Instance.rankTable.Length)
        {
            tLimitExp = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank + 1].exp - AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].exp;
            tExp = AS_GlobalData.Instance.playerData.playerExp - AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].exp;
        }

        // Negative progress is clamped to 0 and a limit of zero or less becomes 1, so the division
        // below never divides by zero.
        if (tExp < 0) tExp = 0;
        if (tLimitExp <= 0) tLimitExp = 1;

        if (textExp != null)
        {
            textExp.text = tExp + " / " + tLimitExp;
        }

        Vector3 scale = BarExpCover.transform.localScale;
        scale.x = 0;
        scale.x = tExp <= tLimitExp ? (1.0f - (float)tExp / (float)tLimitExp) : 1.0f;
        BarExpCover.transform.localScale = scale;
    }

    /// <summary>
    /// Finds the selected quest in the main quest map and falls back to the event list by ID. When
    /// neither has it, questInfo is null, because a failed TryGetValue writes the default value.
    /// Every flag is reset to true before any checks, so a quest with no conditions allows every
    /// team and the assist.
    /// </summary>
    private void LoadQuestCondition()
    {
        if (AS_QuestInfoTable.Instance.questMap.TryGetValue(AS_GlobalData.Instance.SelectQuest, out questInfo) == false)
        {
            // if not main quest may be event quest
            for (int i = 0; i < AS_GlobalData.Instance.eventList.Count; ++i)
            {
                if (AS_GlobalData.Instance.eventList[i].ID == AS_GlobalData.Instance.SelectQuest)
                {
                    questInfo = AS_GlobalData.Instance.eventList[i];
                    break;
                }
            }
        }

        for (int i = 0; i < Condition.Length; ++i)
            Condition[i] = true;

        ConditionAssist = true;

        if (questInfo == null || questInfo.condition == null)
            return;

        // An assist ID of 0 means no assist, and then the assist checks below are skipped.
        int assistCharID = 0;
        if (AS_GlobalData.Instance.curAssist != null)
        {
            assistCharID = (AS_GlobalData.Instance.assistLeaderSelect == 0 ? AS_GlobalData.Instance.curAssist.data.leaderChar : AS_GlobalData.Instance.curAssist.leaderChar2).ID;
        }

        int size = AS_GlobalData.Instance.partyTeamLimitEnabled ? AS_GlobalData.Instance.partyData.Count : AS_Define.MAX_PARTY_DEFAULT;
        for (int i = 0; i < size; ++i)
        {
            int totalCost = 0;
            AS_PartyData party = AS_GlobalData.Instance.partyData[i];
            // A copy of the party's UIDs with one extra trailing entry, holding the assist
            // character ID, is passed to the list check.
            int[] charUIDList = new int[party.charUID.Length + 1];
            party.charUID.CopyTo(charUIDList, 0);
            charUIDList[charUIDList.Length - 1] = assistCharID;

            // 0 means the required-list rule is not met, so the team fails. -1 means the quest has
            // no such rule, and then each character must also pass the charNeed rule. 1 means the
            // rule is met, and charNeed is skipped.
            int haveCharInList = CheckCondition(charUIDList);
            if (haveCharInList == 0)
                Condition[i] = false;

            // The assist is tested only against teams that still pass; one failure clears
            // ConditionAssist for every team.
            if (Condition[i] && assistCharID > 0)
            {
                if (CheckCondition(assistCharID, haveCharInList == -1) == false)
                {
                    ConditionAssist = false;
                }
            }

            for (int j = 0; j < AS_Define.MAX_PARTY_SLOT; ++j)
            {
                if (party.charUID[j] == 0)
                    continue;

                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party.charUID[j]);
                // A UID with no matching character fails the team and ends that team's scan.
                if (charData == null)
                {
                    Condition[i] = false;
                    break;
                }

                if (Condition[i])
                {
                    if (CheckCondition(charData.ID, haveCharInList == -1) == false)
                    {
                        Condition[i] = false;
                    }
                }

                // Cost is still added for characters after a failed check, so the cap test below
                // uses the full total.
                AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
                totalCost += charDefine.cost;
            }

            // A positive totalCost in the condition caps the sum of member costs for each team.
            if (Condition[i] && questInfo.condition.totalCost > 0 && totalCost > questInfo.condition.totalCost)
            {
                Condition[i] = false;
            }
        }
    }

    /// <summary>
    /// Tests one character ID against each rule list that is present and non-empty: element1 must
    /// be in elementOnly, race or race2 in raceOnly, type1 in typeOnly, and the ID in charNeed when
    /// charNeed is true. The ID must not be in charBan, and rare may not exceed a positive maxRare.
    /// Any single miss returns false; a charBan of [12] rejects character 12.
    /// </summary>
    private bool CheckCondition(int charID, bool charNeed = true)
    {
        AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);

        // element limit
        if (questInfo.condition.elementOnly != null && questInfo.condition.elementOnly.Count > 0)
        {
            bool noCondition = false;

            foreach (int element in questInfo.condition.elementOnly)
            {
                if (element == (int)charDefine.element1)
                {
                    noCondition = true;
                    break;
                }
            }

            if (noCondition == false)
                return false;
        }

        // race limit
        if (questInfo.condition.raceOnly != null && questInfo.condition.raceOnly.Count > 0)
        {
            bool noCondition = false;

            foreach (int race in questInfo.condition.raceOnly)
            {
                if (race == charDefine.race || race == charDefine.race2)
                {
                    noCondition = true;
                    break;
                }
            }

            if (noCondition == false)
                return false;
        }

        // type limit
        if (questInfo.condition.typeOnly != null && questInfo.condition.typeOnly.Count > 0)
        {
            bool noCondition = false;

            foreach (int type in questInfo.condition.typeOnly)
            {
                if (type == (int)charDefine.type1)
                {
                    noCondition = true;
                    break;
                }
            }

            if (noCondition == false)
                return false;
        }

        // need character to be select
        if (charNeed && questInfo.condition.charNeed != null && questInfo.condition.charNeed.Count > 0)
        {
            bool noCondition = false;

            foreach (int id in questInfo.condition.charNeed)
            {
                if (id == charDefine.ID)
                {
                    noCondition = true;
                    break;
                }
            }

            if (noCondition == false)
                return false;
        }

        // can't use character
        if (questInfo.condition.charBan != null && questInfo.condition.charBan.Count > 0)
        {
            bool noCondition = true;

            foreach (int id in questInfo.condition.charBan)
            {
                if (id == charDefine.ID)
                {
                    noCondition = false;
                    break;
                }
            }

            if (noCondition == false)
                return false;
        }

        if (questInfo.condition.maxRare > 0)
        {
            if (charDefine.rare > questInfo.condition.maxRare)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns -1 when the quest has no charInList rule. Otherwise it collects the character IDs
    /// from the first MAX_PARTY_SLOT UIDs and requires every group in charInList to contain at
    /// least one of them. With groups [[5, 6], [9]], a party holding 6 and 9 gives 1, while one
    /// holding only 6 gives 0. No resolvable characters also gives 0.
    /// </summary>
    private int CheckCondition(int[] charUID)
    {
        if (questInfo.condition.charInList != null && questInfo.condition.charInList.Count > 0)
        {
            List<int> charAvtiveList = new List<int>();
            for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; ++i)
            {
                if (charUID[i] == 0)
                    continue;

                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID[i]);
                if (charData != null)
                    charAvtiveList.Add(charData.ID);
            }

            if (charAvtiveList.Count == 0)
                return 0;

            for (int i = 0; i < questInfo.condition.charInList.Count; ++i)
            {
                bool exist = false;

                for (int j = 0; j < charAvtiveList.Count; ++j)
                {
                    int id = charAvtiveList[j];
                    if (questInfo.condition.charInList[i].Exists(x => x == id))
                    {
                        exist = true;
                        break;
                    }
                }

                if (exist == false)
                    return 0;
            }

            return 1;
        }

        return -1;
    }
}
