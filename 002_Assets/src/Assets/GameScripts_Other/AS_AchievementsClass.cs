/*
 * Drives the achievements screen. It caches template objects from the layer, loads a localized
 * sprite collection, submits newly reached achievements when shown, and builds one scrolling list
 * of reward rows for the selected tab. Show starts CheckAchievement, which sends progress batches
 * through AS_AchievementState, waits for the sprite collection and then opens the normal tab. Each
 * tab click fades the list out, rebuilds RewardList from an achievement table through SetData and
 * a reward builder per gift type, and fades the list back in. The IconLoading counter blocks tab
 * clicks while a fade or icon load is pending. Hide and the completed toggle also wait for
 * isUpdateAchievement to clear.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AS_AchievementsClass : MonoBehaviour
{       
    /// <summary>
    /// Root of the screen. Every child lookup in Awake, Show and the list builders is a path
    /// relative to it, and DestroyUI destroys it.
    /// </summary>
    public GameObject AchievementLayer;

    GameObject TitleLayer;
    tk2dUIScrollableArea ScrollableArea;
    GameObject Scrollbar;

    /// <summary>
    /// Template row. CreateButton clones it for each listed achievement, and its local position
    /// supplies the x and z of every row.
    /// </summary>
    GameObject DummyButton;
    /// <summary>
    /// Reward widget templates found under DummyResource, one per reward kind. CreateButton clones
    /// one into each row's ButtonGraphic.
    /// </summary>
    GameObject DummyIcon;
    GameObject DummyItem;
    GameObject DummyMagicStone;
    GameObject DummyPoint;
    GameObject DummyTicket;
    GameObject DummyTicketEx;
    GameObject DummyPlayerTitle;
    GameObject DummyQuest;
    GameObject DummyFreeGacha;

    bool waitAchievement = false;

    /// <summary>
    /// Days a completed but unclaimed event achievement stays listed after its end time. SetData's
    /// countdown for such rows also runs to end plus this many days.
    /// </summary>
    public readonly int TIMEOUT_DAY = 60;
    /// <summary>
    /// Reused batch that CheckAchievement fills and hands to SetAchievement. It is cleared between
    /// batches.
    /// </summary>
    List<AS_AchievementDefine> newAchievement;

    WWW wwwItem;
    public tk2dSpriteCollectionData itemSpriteCollection;

    /// <summary>
    /// Tab background sprites in the order 0 Normal, 1 TimeLimit, 2 Event. This matches the index
    /// TitleCheckbox receives and curAchievement stores.
    /// </summary>
    tk2dSlicedSprite[] tk2dssp = new tk2dSlicedSprite[3];
    /// <summary>
    /// When true, the tabs list only claimed (gain) achievements. When false, they list unclaimed
    /// ones.
    /// </summary>
    bool isShowComplete = false;
    /// <summary>
    /// Selected tab index, or -1 until a tab has been opened. ShowCompleteClick uses it to rebuild
    /// the same tab.
    /// </summary>
    int curAchievement = -1;

    bool isLoadItem = true;
    /// <summary>
    /// True while CheckAchievement submits updates. Hide and ShowCompleteClick do nothing during
    /// that time.
    /// </summary>
    bool isUpdateAchievement = false;

    /// <summary>
    /// Count of pending fades and character icon loads. Each tab click adds one, which ListFadeOut
    /// removes after the fade. Char adds one per icon, which LoadIcon removes when loading
    /// finishes. While the count is above zero, tab clicks, the toggle and Hide are ignored.
    /// </summary>
    int IconLoading = 0;

    /// <summary>
    /// Current time shifted back by the server offset. BuildEventList sets it, and SetData reads it
    /// when it computes countdowns.
    /// </summary>
    DateTime TimeNow;

    /// <summary>
    /// Row objects in display order. SetData works on the last entry, so each reward builder must
    /// add exactly one row before SetData continues.
    /// </summary>
    List<GameObject> RewardList = new List<GameObject>();

    /// <summary>
    /// Localized sprite collection loaded from Start. It stays null until loading finishes, and
    /// CheckAchievement waits for it before opening the first tab.
    /// </summary>
    tk2dSpriteCollectionData CollectionData;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy or DestroyUI. CreateUI only builds a new screen while
    /// it is null.
    /// </summary>
    public static AS_AchievementsClass instance;
	
    /// <summary>
    /// Caches the three tab sprites, the scroll parts, the row template and the reward templates by
    /// child path. A path missing from the prefab makes the following GetComponent or gameObject
    /// access throw here.
    /// </summary>
    void Awake()
    {
        instance = this;
        tk2dssp[0] = AchievementLayer.transform.Find("Normal/ButtonGraphic").GetComponent<tk2dSlicedSprite>();
        tk2dssp[1] = AchievementLayer.transform.Find("TimeLimit/ButtonGraphic").GetComponent<tk2dSlicedSprite>();
        tk2dssp[2] = AchievementLayer.transform.Find("Event/ButtonGraphic").GetComponent<tk2dSlicedSprite>();

        ScrollableArea = AchievementLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
        Scrollbar = AchievementLayer.transform.Find("Scrollbar").gameObject;

        DummyButton = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;

        GameObject DummyResource = ScrollableArea.contentContainer.transform.Find("DummyResource").gameObject;

        DummyIcon = DummyResource.transform.Find("Icon").gameObject;
        DummyItem = DummyResource.transform.Find("Item").gameObject;
        DummyMagicStone = DummyResource.transform.Find("MagicStone").gameObject;
        DummyPoint = DummyResource.transform.Find("Point").gameObject;
        DummyTicket = DummyResource.transform.Find("Ticket").gameObject;
        DummyTicketEx = DummyResource.transform.Find("TicketEx").gameObject;
        DummyPlayerTitle = DummyResource.transform.Find("PlayerTitle").gameObject;
        DummyQuest = DummyResource.transform.Find("Quest").gameObject;
        DummyFreeGacha = DummyResource.transform.Find("FreeGacha").gameObject;

        TitleLayer = AchievementLayer.transform.Find("Title").gameObject;
    }

    void Start()
    {
        // Sprite loading runs as a coroutine so the rest of the screen can start. CheckAchievement
        // later waits on CollectionData.
        StartCoroutine(LoadCollectionData());
    }
    IEnumerator LoadCollectionData()
    {
        // Starts a bundle load for the localized achievement text sprites and polls Loaded once
        // per frame.
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(AchievementLayer, AS_Define.GetLocalizationPath() + "/UI/AchievementTextSpriteCollection");
        while (!loader.Loaded)
        {
            yield return null;
        }

        // The data is taken from the loader before Reset is called on it.
        CollectionData = loader.Data;
        loader.Reset();						
        
        // When the collection is missing, the title, tab labels and row template keep their prefab
        // sprites.
        if (CollectionData != null)
        {
            TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "mission_title");

            AS_EditorSetSprite.SetSprite(AchievementLayer, "Normal/ButtonGraphic/Text", CollectionData, "bu_mission_normal");
            AS_EditorSetSprite.SetSprite(AchievementLayer, "Event/ButtonGraphic/Text", CollectionData, "bu_mission_sp");
            AS_EditorSetSprite.SetSprite(AchievementLayer, "TimeLimit/ButtonGraphic/Text", CollectionData, "bu_mission_spevo");
            AS_EditorSetSprite.SetSprite(AchievementLayer, "Complete/ButtonGraphic/Text", CollectionData, "uitext_record");

            // Sprites set on the Dummy template row here are copied into every row that
            // CreateButton clones later. This is why the list is only built after loading has
            // finished.
            Transform button = AchievementLayer.transform.Find("ScrollableArea/Content/Dummy/Button/ButtonGraphic");

            AS_EditorSetSprite.SetSprite(button.gameObject, "Stamp", CollectionData, "uitext_achieved");

            AS_EditorSetSprite.SetSprite(button, "Time/TimeType", CollectionData, "text_timeleft");
            AS_EditorSetSprite.SetSprite(button, "Time/TimeType2", CollectionData, "text_timeleft2");
            AS_EditorSetSprite.SetSprite(button, "Time/TimeH", CollectionData, "text_hours");
            AS_EditorSetSprite.SetSprite(button, "Time/TimeM", CollectionData, "text_min");
            AS_EditorSetSprite.SetSprite(button, "Time/TimeD", CollectionData, "text_day");

            AS_EditorSetSprite.SetSprite(button, "Stamina/TitleStamina", CollectionData, "titleStamina");
        }

        // Runs even when loading failed, using the label sprite's current collection. It keeps the
        // toggle label in step with isShowComplete.
        AchievementLayer.transform.Find("Complete/ButtonGraphic/Text").GetComponent<tk2dSprite>().SetSprite(isShowComplete ? "uitext_processing" : "uitext_record");
    }

    void OnDestroy()
    {
        instance = null;
    }

	/// <summary>
	/// Loads the layer prefab from Resources and parents it under the upper-center anchor of the
	/// main UI camera. It then restores the prefab's local position, which setting the parent alone
	/// would not keep.
	/// </summary>
	public static void CreateUI()
	{
        if (instance == null)
		{
            UnityEngine.Object UILayerPrefab = Resources.Load("UIPrefabs/AchievementsLayer", typeof(GameObject));
			GameObject UIOverLayer = GameObject.Instantiate(UILayerPrefab) as GameObject;

			UIOverLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			UIOverLayer.transform.localPosition = ((GameObject)UILayerPrefab).transform.localPosition;

            // This call depends on Awake of the new object having assigned instance during
            // Instantiate. The layer is then hidden until Show.
            instance.calcListLayerSize();
            UIOverLayer.SetActive(false);
		}
	}

    /// <summary>
    /// Destroys the layer and clears instance immediately, so a later CreateUI can build a new
    /// screen without waiting for OnDestroy.
    /// </summary>
    public static void DestroyUI()
	{
        if (instance != null)
        {
            GameObject.Destroy(instance.AchievementLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Fits the visible list height to the UI height. With a height of 1920 the length is |-1.14| =
    /// 1.14. With 1620 it is |-1.14 + 0.32| = 0.82, so every 300 units of lost height takes 0.32
    /// off the list.
    /// </summary>
    void calcListLayerSize()
    {
        int hight = ScreenCmd.HightUI();

        ScrollableArea.VisibleAreaLength = Math.Abs(-1.14f - (1920 - hight) * -0.32f / 300.0f);

        Vector3 s;
        // The touch collider takes the same height and is centered at minus half of it. It
        // therefore spans from the area's origin downward, matching rows placed at negative y.
        BoxCollider b = ScrollableArea.GetComponent<BoxCollider>();
        s = b.size;
        s.y = ScrollableArea.VisibleAreaLength;
        b.size = s;
        s = b.center;
        s.y = b.size.y * -0.5f;
        b.center = s;

        // The scrollbar is 0.05 shorter than the area, and its background sprite height is that
        // length times 1000. For example, 1.14 gives a bar of 1.09 and a sprite height of 1090.
        ScrollableArea.scrollBar.scrollBarLength = ScrollableArea.VisibleAreaLength - 0.05f;
        tk2dSlicedSprite sprite = ScrollableArea.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
        Vector2 d = sprite.dimensions;
        d.y = ScrollableArea.scrollBar.scrollBarLength * 1000.0f;
        sprite.dimensions = d;

        // The scrollbar collider gets the same downward-spanning size and center rule as the
        // area's collider.
        b = ScrollableArea.scrollBar.gameObject.GetComponent<BoxCollider>();
        s = b.size;
        s.y = ScrollableArea.scrollBar.scrollBarLength;
        b.size = s;
        s = b.center;
        s.y = b.size.y * -0.5f;
        b.center = s;
    }

    /// <summary>
    /// Fills the empty-list message, shows the layer and back bar, and starts CheckAchievement,
    /// which later opens the normal tab.
    /// </summary>
    public void Show()
    {
        TextMesh mesh = AchievementLayer.transform.Find("EmptyText").GetComponent<TextMesh>();
        string str = ST.sys(1254);
        AchievementLayer.transform.Find("EmptyText/Shd").GetComponent<TextMesh>().text = str;
        mesh.text = str;

        AchievementLayer.SetActive(true);

        AS_BackBarClass.Show(TitleLayer);

        // The TimeLimit tab appears only when the character limit table has entries. Event then
        // moves 345 units right to make room for it.
        if (AS_AchievementsTable.instance.CharLimit.table.Count > 0)
        {
            AchievementLayer.transform.Find("TimeLimit").gameObject.SetActive(true);
            AchievementLayer.transform.Find("Event").localPosition += new Vector3(345, 0, 0);
        }


        StartCoroutine(CheckAchievement());
    }

    /// <summary>
    /// Does nothing while an update, a fade or an icon load is pending. Otherwise it hides the back
    /// bar, puts TitleLayer back under this layer and asks the main button bar to finish hiding.
    /// </summary>
    public void Hide()
    {
        if (isUpdateAchievement || !isLoadItem || IconLoading > 0) return;
        AS_BackBarClass.Hide();
        TitleLayer.transform.parent = AchievementLayer.transform;
        AS_MainButtonBarClass.instance.HideComplete();
    }

    /// <summary>
    /// The tab handlers share one pattern. Each refuses while IconLoading is above zero, takes one
    /// count that ListFadeOut gives back, marks the tab and rebuilds its list in a coroutine.
    /// </summary>
    private void NormalClick()
    {
        if (IconLoading > 0) return;
        IconLoading++;

        TitleCheckbox(0);

        StartCoroutine(coNormalClick());
    }

    /// <summary>
    /// Event is tab index 2 and lists the achEvent table with countdowns.
    /// </summary>
    private void EventClick()
    {
        if (IconLoading > 0) return;
        IconLoading++;

        TitleCheckbox(2);

        StartCoroutine(coEventClick());
    }

    /// <summary>
    /// TimeLimit is tab index 1 and lists the CharLimit table.
    /// </summary>
    private void TimeLimitClick()
    {
        if (IconLoading > 0) return;
        IconLoading++;

        TitleCheckbox(1);

        StartCoroutine(coCharLevelMaxClick());
    }

    /// <summary>
    /// Lights the chosen tab at full white and dims the others to 0.6. It also disables the chosen
    /// tab's collider so it cannot be clicked again while selected. For example, index 2 lights
    /// Event and leaves Normal and TimeLimit clickable.
    /// </summary>
    private void TitleCheckbox(int index)
    {
        curAchievement = index;

        tk2dssp[0].color = index == 0 ? new Color(1, 1, 1, 1.0f) : new Color(0.6f, 0.6f, 0.6f, 1.0f);
        tk2dssp[1].color = index == 1 ? new Color(1, 1, 1, 1.0f) : new Color(0.6f, 0.6f, 0.6f, 1.0f);
        tk2dssp[2].color = index == 2 ? new Color(1, 1, 1, 1.0f) : new Color(0.6f, 0.6f, 0.6f, 1.0f);

        tk2dssp[0].transform.parent.GetComponent<BoxCollider>().enabled = !(index == 0);
        tk2dssp[1].transform.parent.GetComponent<BoxCollider>().enabled = !(index == 1);
        tk2dssp[2].transform.parent.GetComponent<BoxCollider>().enabled = !(index == 2);
    }

    /// <summary>
    /// Flips between the claimed and unclaimed views and rebuilds the current tab. If no tab has
    /// been opened yet (curAchievement -1), only the label changes and no count is taken.
    /// </summary>
    private void ShowCompleteClick()
    {
        if (isUpdateAchievement || !isLoadItem || IconLoading > 0) return;

        isShowComplete = !isShowComplete;
        AchievementLayer.transform.Find("Complete/ButtonGraphic/Text").GetComponent<tk2dSprite>().SetSprite(isShowComplete ? "uitext_processing" : "uitext_record");
        
        // This is the count that the tab's ListFadeOut releases.
        if (curAchievement >= 0) IconLoading++;
        if (curAchievement == 0)
        {
            StartCoroutine(coNormalClick());
        }
        else if (curAchievement == 1)
        {
            StartCoroutine(coCharLevelMaxClick());
        }
        else if (curAchievement == 2)
        {
            StartCoroutine(coEventClick());
        }
    }

    

    /// <summary>
    /// Each tab coroutine fades the list out, rebuilds RewardList while it is hidden, then moves it
    /// back in.
    /// </summary>
    private IEnumerator coNormalClick()
    {
        yield return StartCoroutine(ListFadeOut());
        BuildNormalList(AS_AchievementsTable.instance.normal);
        ShowAchievementList();
    }

	private IEnumerator coEventClick()
	{
        yield return StartCoroutine(ListFadeOut());
        BuildEventList(AS_AchievementsTable.instance.achEvent);
        ShowAchievementList();
    }

    private IEnumerator coCharLevelMaxClick()
    {
        yield return StartCoroutine(ListFadeOut());
        BuildLevelMaxList(AS_AchievementsTable.instance.CharLimit);
        ShowAchievementList();
    }

	/// <summary>
	/// Runs the list and scrollbar moves in the reverse direction of ShowAchievementList, but waits
	/// only on the list's move. It then releases the IconLoading count taken by the click.
	/// </summary>
	private IEnumerator ListFadeOut()
	{
		Scrollbar.GetComponent<UIFadeInOut>().MoveEffect(390, 1490, UIFadeInOut.DefSpeed);
        UIFadeInOut fade = ScrollableArea.gameObject.GetComponent<UIFadeInOut>();
        fade.MoveEffect(-465, 635, UIFadeInOut.DefSpeed);

        while (!fade.IsMoveEnd())
        {
            yield return null;
        }

        IconLoading--;
     }

    /// <summary>
    /// Reactivates the list and scrollbar and starts their moves back into view. It does not wait
    /// for the moves to end.
    /// </summary>
    private void ShowAchievementList()
    {
        ScrollableArea.gameObject.SetActive(true);
        ScrollableArea.gameObject.GetComponent<UIFadeInOut>().MoveEffect(635, -465, UIFadeInOut.DefSpeed);

        Scrollbar.SetActive(true);
        Scrollbar.GetComponent<UIFadeInOut>().MoveEffect(1490, 390, UIFadeInOut.DefSpeed);
    }

    /// <summary>
    /// Rebuilds the normal tab. In the unclaimed view it skips hidden, disabled tic-tac-toe,
    /// debug-only and dependency-blocked entries, and limits each type to its first in-progress
    /// entry. In the claimed view it lists every non-hidden gained entry.
    /// </summary>
    public void BuildNormalList(AS_AchievementList DataList)
    {
        // Debug entries are shown only in debug builds, or when a debug flag, a debug server path
        // or a debug notice is set.
        bool debugCheck = Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || !string.Equals(AS_GlobalData.Instance.debugServerPath, string.Empty) || !string.Equals(AS_GlobalData.Instance.debugNotice, string.Empty);
        // Old rows are destroyed first. Destroy takes effect at frame end, but the list is cleared
        // at once so SetData indexes only new rows.
        for (int k = 0; k < RewardList.Count; k++)
        {
            Destroy(RewardList[k]);
        }
        RewardList.Clear();

        // Types that already have an in-progress row shown in this build.
        List<int> limitTypeList = new List<int>();
        
        bool isExistActive = false;
        int listCount = DataList.table.Count;
        if (isShowComplete == false)
        {
            for (int i = 0; i < listCount; i++)
            {
                AS_AchievementDefine data = DataList.table[i];
                if (data.hide) {
                    continue;
                }
                if (!AS_GlobalData.Instance.TicTacToeEnabled && data.bingo) {
                    continue;
                }
                if (data.debug && !debugCheck) {
                    continue;
                }
                // A resetDisplay entry lifts the block on its type, so it and later entries of
                // that type can be listed again.
                if (data.resetDisplay)
                {
                    limitTypeList.Remove(data.type);
                }
                // alwayDisplay entries ignore the block. For example, with A1 in progress followed
                // by A2 and A3 of the same type, A1 is shown and blocks the type. A2 and A3 are
                // then skipped unless one of them is alwayDisplay or resetDisplay.
                if ((!data.alwayDisplay) && limitTypeList.Exists(x => x == data.type))
                {
                    continue;
                }

                
                if (!AS_AchievementsCheck.Depend(data))
                {
                    continue;
                }

                if (!data.gain)
                {
                    SetData(data);

                    // Only an in-progress row blocks its type. Completed unclaimed rows do not, so
                    // several claimable rows of one type can appear before the first in-progress
                    // one.
                    if (data.curCount < data.cdCount && !data.alwayDisplay)
                    {
                        limitTypeList.Add(data.type);//repeat achievement is only one result finaly
                    }
                }
                
            }
            //지급가능한 업적이 없을 경우 맨 아랫줄에 대기상태의 업적을 보여주기 위해 위치변경
            List<GameObject> removeList = new List<GameObject>();
            // Moves rows whose Stamp is off (not complete) behind the complete ones, keeping the
            // order within each group. For example, with [A open, B done, C open], the backward
            // pass leaves [B] and collects [C, A]. Adding those back from the end gives [B, A, C].
            for (int i = RewardList.Count - 1; i >= 0; i--) {
                if (!(RewardList[i].transform.Find("Button/ButtonGraphic/Stamp").gameObject.activeSelf)) {
                    removeList.Add(RewardList[i]);
                    RewardList.Remove(RewardList[i]);
                }
            }
            if (removeList.Count > 0) {
                for (int i = removeList.Count - 1; i >= 0; i--) {
                    RewardList.Add(removeList[i]);
                }
            }
            removeList.Clear();
        }
        else
        {
            // The claimed view applies no debug, tic-tac-toe, dependency or per-type filtering.
            for (int i = 0; i < listCount; i++)
            {
                AS_AchievementDefine data = DataList.table[i];
                if (data.hide)
                {
                    continue;
                }

                if (data.gain)
                {
                    SetData(data);
                }
            }
        }

        // Rows are stacked 0.23 apart, starting at the template's position. With 3 rows the last
        // sits at y -0.46, so ContentLength is 0.70. With no rows, v stays at zero, ContentLength
        // is 0.24 and the empty text is shown.
        Vector3 v = new Vector3(0, 0, 0);
        for (int i = 0; i < RewardList.Count; i++)
        {
            v = DummyButton.transform.localPosition;
            v.y = i * -0.23f;
            RewardList[i].transform.localPosition = v;
        }

        ScrollableArea.ContentLength = Mathf.Abs(v.y) + 0.24f;
        // The content is scrolled back to the top after each rebuild.
        v = ScrollableArea.contentContainer.transform.localPosition;
        v.y = 0;
        ScrollableArea.contentContainer.transform.localPosition = v;
        AchievementLayer.transform.Find("EmptyText").gameObject.SetActive(RewardList.Count == 0);        
    }

    /// <summary>
    /// Follows the same structure as BuildNormalList, but uses schedule filters instead of the
    /// per-type limit and builds every row with a countdown.
    /// </summary>
    public void BuildEventList(AS_AchievementList DataList)
    {
        bool debugCheck = Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || !string.Equals(AS_GlobalData.Instance.debugServerPath, string.Empty) || !string.Equals(AS_GlobalData.Instance.debugNotice, string.Empty);
        for (int k = 0; k < RewardList.Count; k++)
        {
            Destroy(RewardList[k]);
        }
        RewardList.Clear();

        // Local time moved back by the server offset in seconds. Both the weekday filter and the
        // start/end checks use this value.
        TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);

        // DayOfWeek numbers Sunday as 0 through Saturday as 6, matching data.week below.
        int day = (int)TimeNow.DayOfWeek;
        for (int i = 0; i < AS_AchievementsTable.instance.DailyList.Count; i++)
        {
            AS_Log.Log("#daily : " + AS_AchievementsTable.instance.DailyList[i]);
        }
        if (isShowComplete == false) 
        {
            for (int i = 0; i < DataList.table.Count; i++)
            {
                AS_AchievementDefine data = DataList.table[i];
                if (data.hide) {
                    continue;
                }
                if (!AS_GlobalData.Instance.TicTacToeEnabled && data.bingo) {
                    continue;
                }
                if (!AS_AchievementsCheck.Depend(data, AS_AchievementType.GROUP_E)) {
                    continue;
                }
                // week -1 marks a non-daily entry. Any other value requires daily achievements to
                // be enabled.
                if (!AS_GlobalData.Instance.dailyAchievementEnabled && data.week != -1)
                {
                    continue;
                }
                // A week value from 0 to 6 shows the entry only on that weekday. A value of 7
                // passes this filter and gets the weekly countdown in SetData.
                if (data.week >= 0 && data.week < 7 && data.week != day) {
                    continue;
                }
                if (data.debug && !debugCheck) {
                    continue;
                }

                // A completed but unclaimed entry stays listed until TIMEOUT_DAY days after its
                // end, whatever its start. For example, one that ended 59 days ago still shows,
                // while one that ended 61 days ago does not.
                if (!data.gain && data.curCount >= data.cdCount)
                {
                    // Random entries appear only when their id is in the DailyList.
                    if (data.random && !AS_AchievementsTable.instance.DailyList.Exists(x => x == data.id))
                    {
                        continue;    
                    }

                    if (TimeNow < data.end + TimeSpan.FromDays(TIMEOUT_DAY))
                    {
                        SetData(data, true);
                    }
                }
                else if (!data.gain && data.start <= TimeNow && data.end >= TimeNow)
                {
                    // In-progress entries need TimeNow to fall within start and end inclusive.
                    // Random ones also need the same DailyList check.
                    if (data.random && !AS_AchievementsTable.instance.DailyList.Exists(x => x == data.id))
                    {
                        continue;
                    }
                    SetData(data, true);
                }
            }
            //지급가능한 업적이 없을 경우 맨 아랫줄에 대기상태의 업적을 보여주기 위해 위치변경
            List<GameObject> removeList = new List<GameObject>();
            for (int i = RewardList.Count - 1; i >= 0; i--) {
                if (!(RewardList[i].transform.Find("Button/ButtonGraphic/Stamp").gameObject.activeSelf)) {
                    removeList.Add(RewardList[i]);
                    RewardList.Remove(RewardList[i]);
                }
            }
            if (removeList.Count > 0) {
                for (int i = removeList.Count - 1; i >= 0; i--) {
                    RewardList.Add(removeList[i]);
                }
            }
            removeList.Clear();
        }
        else
        {
            // The claimed view keeps the weekday filter but drops the daily-enabled, tic-tac-toe,
            // dependency and debug checks.
            for (int i = 0; i < DataList.table.Count; i++)
            {
                AS_AchievementDefine data = DataList.table[i];
                if (data.hide) {
                    continue;
                }
                if (data.week >= 0 && data.week < 7 && data.week != day)
                {
                    continue;
                }
                if (data.gain)
                {
                        SetData(data, true);
                }
            }
        }

        Vector3 v = new Vector3(0, 0, 0);
        for (int i = 0; i < RewardList.Count; i++)
        {
            v = DummyButton.transform.localPosition;
            v.y = i * -0.23f;
            RewardList[i].transform.localPosition = v;
        }

        ScrollableArea.ContentLength = Mathf.Abs(v.y) + 0.24f;
        v = ScrollableArea.contentContainer.transform.localPosition;
        v.y = 0;
        ScrollableArea.contentContainer.transform.localPosition = v;
        AchievementLayer.transform.Find("EmptyText").gameObject.SetActive(RewardList.Count == 0);
    }

    /// <summary>
    /// Lists the CharLimit table for the TimeLimit tab. In the unclaimed view it takes entries that
    /// pass the GROUP_T dependency and debug checks, without countdowns. In the claimed view it
    /// takes gained entries with showTime set.
    /// </summary>
    public void BuildLevelMaxList(AS_AchievementList DataList)
    {
        bool debugCheck = UnityEngine.Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || !string.Equals(AS_GlobalData.Instance.debugServerPath, string.Empty) || !string.Equals(AS_GlobalData.Instance.debugNotice, string.Empty);

        for (int k = 0; k < RewardList.Count; k++)
        {
            Destroy(RewardList[k]);
        }
        RewardList.Clear();

        if (isShowComplete == false)
        {
            for (int i = 0; i < DataList.table.Count; i++)
            {
                AS_AchievementDefine data = DataList.table[i];
                if (data.hide)
                {
                    continue;
                }

                if (!AS_AchievementsCheck.Depend(data, AS_AchievementType.GROUP_T))
                {
                    continue;
                }

                if (data.debug && !debugCheck)
                {
                    continue;
                }

                if (!data.gain)
                {
                    SetData(data);
                }
            }

            //지급가능한 업적이 없을 경우 맨 아랫줄에 대기상태의 업적을 보여주기 위해 위치변경
            List<GameObject> removeList = new List<GameObject>();
            // Applies the same complete-first reordering as the other builders.
            for (int i = RewardList.Count - 1; i >= 0; i--)
            {
                if (!(RewardList[i].transform.Find("Button/ButtonGraphic/Stamp").gameObject.activeSelf))
                {
                    removeList.Add(RewardList[i]);
                    RewardList.Remove(RewardList[i]);
                }
            }
            if (removeList.Count > 0)
            {
                for (int i = removeList.Count - 1; i >= 0; i--)
                {
                    RewardList.Add(removeList[i]);
                }
            }
            removeList.Clear();
        }
        else
        {
            for (int i = 0; i < DataList.table.Count; i++)
            {
                AS_AchievementDefine data = DataList.table[i];
                if (data.hide)
                {
                    continue;
                }

                if (data.gain)
                {
                    SetData(data,true);
                }
            }
        }

        Vector3 v = new Vector3(0, 0, 0);
        for (int i = 0; i < RewardList.Count; i++)
        {
            v = DummyButton.transform.localPosition;
            v.y = i * -0.23f;
            RewardList[i].transform.localPosition = v;
        }

        ScrollableArea.ContentLength = Mathf.Abs(v.y) + 0.24f;
        v = ScrollableArea.contentContainer.transform.localPosition;
        v.y = 0;
        ScrollableArea.contentContainer.transform.localPosition = v;
        AchievementLayer.transform.Find("EmptyText").gameObject.SetActive(RewardList.Count == 0);
    }

    /// <summary>
    /// Creates one row for an achievement and fills it. The reward widget is chosen in priority
    /// order: freeGacha first, then playerTitle, then the gift type. Error and unknown types return
    /// before a row exists, so the row setup below is skipped for them.
    /// </summary>
    private void SetData(AS_AchievementDefine data, bool showTime = false)
    {
        if (data.freeGacha > 0)
        {
            FreeGacha(data);
        }
        else if (data.playerTitle > 0)
        {
            PlayerTitle(data);
        }
        else
        {
            switch (data.gift.type)
            {
                case AS_LoginGiftType.Error:
                    AS_Log.Error("error load achievement reward : ");
                    return;
                case AS_LoginGiftType.Coin:
                    Point(data, "Coin_big");
                    break;
                case AS_LoginGiftType.FriendPoint:
                    Point(data, "friendpoint_big");
                    break;
                case AS_LoginGiftType.MagicStone:
                    MagicStone(data);
                    break;
                case AS_LoginGiftType.Char:
                    Char(data);
                    break;
                case AS_LoginGiftType.Item:
                    Item(data);
                    break;
                case AS_LoginGiftType.Ticket:
                    Ticket(data, "ticket_big", 1014);
                    break;
                case AS_LoginGiftType.StaminaFruit:
                    Ticket(data, "staminafruit_big", 1012);
                    break;
                case AS_LoginGiftType.ContinueLife:
                    Ticket(data, "continueitem_big", 1013);
                    break;
                case AS_LoginGiftType.Quest:
                    Quest(data);
                    break;
                case AS_LoginGiftType.TicketEx:
                    TicketEx(data);
                    break;
                default:
                    return;
            }
        }

        // The row that CreateButton has just appended.
        int count = RewardList.Count - 1;

        Transform ButtonGraphic = RewardList[count].transform.Find("Button/ButtonGraphic");
        GameObject gStamina = ButtonGraphic.Find("Stamina").gameObject;
        gStamina.SetActive(data.stamina > 0);
        gStamina.GetComponent<tk2dTextMesh>().text = "+" + data.stamina;

        // Complete means curCount has reached cdCount. Only complete, unclaimed rows get an active
        // button collider.
        bool bcomplete = (data.curCount >= data.cdCount);

        RewardList[count].transform.Find("Button").GetComponent<BoxCollider>().enabled = bcomplete && !data.gain;

        RewardList[count].name = data.id.ToString();

        Vector3 v = ButtonGraphic.Find("Cover").localScale;
        // The Cover width is the remaining fraction. For example, 3 of 10 gives 0.7, and 10 of 10
        // or anything over the target gives 0. A cdCount of 0 gives 1 and skips the division.
        v.x = data.cdCount == 0 ? 1 : data.curCount > data.cdCount ? 0 : 1 - ((float)data.curCount/(float)data.cdCount);
        ButtonGraphic.Find("Cover").localScale = v;

        ButtonGraphic.Find("Cover").gameObject.SetActive(!bcomplete);
        ButtonGraphic.Find("Bar").gameObject.SetActive(!bcomplete);
        GameObject Time = ButtonGraphic.Find("Time").gameObject;
        Time.SetActive(showTime);        
        if (showTime)
        {
            // Daily and weekly rows count down to the next whole-day boundary on TimeNow's clock.
            // For example, at 18:00 the epoch seconds mod 86400 are 64800, leaving 21600.
            if ((!bcomplete || !data.gain) && data.week >= 0)
            {
                long epochTotalSecnods = (long)(TimeNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
                int sec = (int)(86400L - (epochTotalSecnods % 86400L));
                // Weekly rows (week 7) add whole days up to Sunday, which counts as day 7. On
                // Wednesday (3) that adds 4 days, and on Sunday it adds none.
                if (data.week == 7)
                {
                    sec += (7 - (TimeNow.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)TimeNow.DayOfWeek)) * 86400;
                }
                RewardList[count].GetComponent<AS_AchievementButtonClass>().SetTime(sec, bcomplete);
            }
            else if (!bcomplete)
            {
                // Other in-progress rows count down to their end time.
                RewardList[count].GetComponent<AS_AchievementButtonClass>().SetTime((data.end - TimeNow).TotalSeconds, bcomplete);
            }
            else if (!data.gain)
            {
                // Complete, unclaimed non-daily rows count down to end plus TIMEOUT_DAY, the
                // moment BuildEventList stops listing them. Rows that are both complete and
                // claimed get no time set.
                RewardList[count].GetComponent<AS_AchievementButtonClass>().SetTime((data.end + TimeSpan.FromDays(TIMEOUT_DAY) - TimeNow).TotalSeconds, bcomplete);
            }
        }

        // BGT marks a claimable row, and BGT2 covers in-progress and claimed rows.
        ButtonGraphic.Find("BGT").gameObject.SetActive(bcomplete && !data.gain);
        ButtonGraphic.Find("BGT2").gameObject.SetActive(!bcomplete || data.gain);
        // Taiwan text uses a smaller character size and 20 characters per line instead of 15.
        if (AS_ProjectSetting.Instance.localization == AS_Localization.Taiwan)
        {
            ButtonGraphic.Find("Condition").GetComponent<TextMesh>().characterSize = 8.7f;
            ButtonGraphic.Find("Condition2").GetComponent<TextMesh>().characterSize = 8.7f;
        }
        // Splits the condition text into lines. Line one goes to Condition, lines two and three
        // are joined into Condition2, and any further lines are dropped.
        List<string> checkString = StringCommand.LimitMultiLineArray(data.text, AS_ProjectSetting.Instance.localization == AS_Localization.Taiwan ? 20 : 15);
        ButtonGraphic.Find("Condition").GetComponent<TextMesh>().text = checkString.Count > 0 ? checkString[0]: string.Empty;
        ButtonGraphic.Find("Condition2").GetComponent<TextMesh>().text = (checkString.Count > 1 ? checkString[1] : string.Empty) + (checkString.Count > 2 ? checkString[2] : string.Empty);

        // The New badge shows only while no progress has been made.
        ButtonGraphic.Find("New").gameObject.SetActive(data.curCount == 0);
        ButtonGraphic.Find("Stamp").gameObject.SetActive(bcomplete);
        // Claimable rows use the uitext_achieved2 stamp and claimed rows use uitext_achieved. The
        // Stamp's active state is what the builders sort on.
        ButtonGraphic.Find("Stamp").GetComponent<tk2dSprite>().SetSprite(bcomplete && !data.gain ? "uitext_achieved2" : "uitext_achieved");

        ButtonGraphic.Find("Value").gameObject.SetActive(!bcomplete);
        ButtonGraphic.Find("ValueShd").gameObject.SetActive(!bcomplete);
        tk2dTextMesh m = ButtonGraphic.Find("Value").GetComponent<tk2dTextMesh>();
        // Progress text such as "3 /10". It is hidden once the row is complete.
        string str = (bcomplete ? data.cdCount : data.curCount) + " /" + data.cdCount;
        ButtonGraphic.Find("ValueShd").GetComponent<tk2dTextMesh>().text = str;
        m.text = str;

        // The button receives id, version and this screen's object. RemoveAchievement later finds
        // rows by the same id and version.
        RewardList[count].GetComponent<AS_AchievementButtonClass>().SetInfo(data.id, data.version, gameObject);

        // Character, title and free-gacha rewards also pass their extra id to the button.
        if (data.gift.type == AS_LoginGiftType.Char)
        {
            RewardList[count].GetComponent<AS_AchievementButtonClass>().SetChar(data.gift.number);
        }

        if (data.playerTitle > 0)
        {
            RewardList[count].GetComponent<AS_AchievementButtonClass>().SetPlayerTitle(data.playerTitle);
        }

        if(data.freeGacha > 0)
        {
            RewardList[count].GetComponent<AS_AchievementButtonClass>().SetFreeGacha(data.freeGacha);
        }
    }

	/// <summary>
	/// Clones the row template into the list, then clones the given reward template under the row's
	/// ButtonGraphic with the template's name, position and scale. It appends the row to RewardList
	/// and returns the reward clone for the caller to fill.
	/// </summary>
	private GameObject CreateButton(GameObject gObject)
	{
		GameObject ButtonList = Instantiate(DummyButton);
		
		ButtonList.transform.parent = DummyButton.transform.parent;
		ButtonList.transform.localScale = DummyButton.transform.localScale;
		ButtonList.SetActive(true);

        GameObject Item = Instantiate(gObject);
        // Instantiate appends "(Clone)" to names, so the template name is restored here.
        Item.name = gObject.name;
        Item.transform.parent = ButtonList.transform.Find("Button/ButtonGraphic");
        Item.transform.localPosition = gObject.transform.localPosition;
        Item.transform.localScale = gObject.transform.localScale;
        Item.SetActive(true);

        RewardList.Add(ButtonList);

	    return Item;
	}

	private void MagicStone(AS_AchievementDefine data)
	{
		GameObject Item = CreateButton(DummyMagicStone);

		Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x " + data.gift.number;
	}

	/// <summary>
	/// Coin and friend point rows share one template and differ only in sprite. The count is the
	/// gift number with no prefix.
	/// </summary>
	private void Point(AS_AchievementDefine data, string IconNam)
	{
		GameObject Item = CreateButton(DummyPoint);

		Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = data.gift.number.ToString();
		Item.GetComponent<tk2dSprite>().SetSprite(IconNam);
	}

    private void Fail(AS_AchievementDefine data, string IconNam)
    {
        GameObject Item = CreateButton(DummyPoint);

        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "FAIL";
        Item.GetComponent<tk2dSprite>().SetSprite(IconNam);
    }

    private void Quest(AS_AchievementDefine data)
    {
        GameObject Item = CreateButton(DummyQuest);

        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x " + data.gift.number;
    }

    /// <summary>
    /// Looks up the item by gift number to get its icon, and shows gift.count as the amount.
    /// </summary>
    private void Item(AS_AchievementDefine data)
    {
        GameObject Item = CreateButton(DummyItem);
        AS_ItemDefine def = AS_ItemDataDefine.GetInstance().Find(data.gift.number);

        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x " + data.gift.count;
        Item.transform.Find("Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(def.icon, 0);
    }

    /// <summary>
    /// Ticket, stamina fruit and continue item rewards share the ticket template and differ only in
    /// sprite name. The count comes from gift.count.
    /// </summary>
    private void Ticket(AS_AchievementDefine data, string iconName, int nameId)
	{
		GameObject Item = CreateButton(DummyTicket);

        Item.GetComponent<tk2dSprite>().SetSprite(iconName);
        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x " + data.gift.count;
    }

    /// <summary>
    /// This ticket's icon texture is loaded from a local bundle by LoadTicket.
    /// </summary>
    private void TicketEx(AS_AchievementDefine data)
    {
        GameObject Item = CreateButton(DummyTicketEx);

        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x " + data.gift.count;

        StartCoroutine(LoadTicket(Item.transform.Find("Icon").GetComponent<MeshRenderer>(), data.gift.number));
    }
    /// <summary>
    /// The status button sends CharButton to the row object, three parents up: ButtonGraphic, then
    /// Button, then the row.
    /// </summary>
    private void PlayerTitle(AS_AchievementDefine data)
    {
        GameObject Item = CreateButton(DummyPlayerTitle);
        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = string.Empty;
        Item.transform.Find("StatusButton").GetComponent<tk2dUIItem>().sendMessageTarget = Item.transform.parent.parent.parent.gameObject;
        Item.transform.Find("StatusButton").GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "CharButton";
    }
    /// <summary>
    /// The status button is routed the same way as in PlayerTitle, with no count text.
    /// </summary>
    private void FreeGacha(AS_AchievementDefine data)
    {
        GameObject Item = CreateButton(DummyFreeGacha);
        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = string.Empty;
        Item.transform.Find("StatusButton").GetComponent<tk2dUIItem>().sendMessageTarget = Item.transform.parent.parent.parent.gameObject;
        Item.transform.Find("StatusButton").GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "CharButton";
    }

    /// <summary>
    /// Takes one IconLoading count per character icon, which LoadIcon releases when loading
    /// finishes. Hide and tab clicks therefore wait for all icons.
    /// </summary>
    private void Char(AS_AchievementDefine data)
    {		
        GameObject Item = CreateButton(DummyIcon);
        AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(data.gift.number);

        Item.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x " + data.gift.count;
        Item.transform.Find("StatusButton").GetComponent<tk2dUIItem>().sendMessageTarget = Item.transform.parent.parent.parent.gameObject;
        Item.transform.Find("StatusButton").GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "CharButton";
		IconLoading++;
        StartCoroutine(LoadIcon(Item, data.gift.number));
    }

    /// <summary>
    /// Sets the element sprite from the character definition, switches the icon to an alpha-blended
    /// shader, and polls the icon load once per frame.
    /// </summary>
    private IEnumerator LoadIcon(GameObject go, int charID)
    {
        AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(charID);
        go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
        MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();

        MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

        AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);

        while (!obj.Loaded)
        {
            yield return null;
        }
        // The count is released as soon as loading finishes, before the texture is applied.
        IconLoading--;
        MeshIcon.material.mainTexture = obj.texture;

        // The icon stays hidden when no texture came back.
        MeshIcon.GetComponent<Renderer>().enabled = MeshIcon.material.mainTexture != null;
		
	}

    /// <summary>
    /// Loads Ticket{id}.unity3d from the app's persistent data folder. The renderer stays off until
    /// a texture arrives, and an error clears the texture. The bundle is unloaded with false, so
    /// the texture taken from it stays usable.
    /// </summary>
    private IEnumerator LoadTicket(MeshRenderer mesh, int id)
    {
        mesh.gameObject.SetActive(true);
        mesh.GetComponent<Renderer>().enabled = false;
        mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

        string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";

        // Waits until Unity's cache system is ready before starting the request.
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

        mesh.GetComponent<Renderer>().enabled = mesh.material.mainTexture != null;
    }

    /// <summary>
    /// Submits newly reached achievements in four sequential batches, each waiting for the previous
    /// submission to load. It then opens the normal tab once the sprite collection exists.
    /// </summary>
    private IEnumerator CheckAchievement()
	{
        isUpdateAchievement = true;
        // If a daily reset is under way, waits for it and closes its UI before reading progress.
        AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
        if (daily != null)
        {
            while (!daily.resetComplete)
            {
                yield return null;
            }
            AS_AchievementDailyStateClass.DestroyUI();
        }
        newAchievement = new List<AS_AchievementDefine>();
        // Normal group progress is checked against login count, player rank, total characters
        // gained and friend count.
        newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.LOGIN, AS_GlobalData.Instance.playerData.achievementLoginCount));
        newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.LEVEL, AS_GlobalData.Instance.playerData.playerRank));
        newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.CHAR, AS_GlobalData.Instance.CharGainTotal()));
        newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.FRIEND, AS_GlobalData.Instance.friendData.Count));
        
        yield return StartCoroutine(SetAchievement(newAchievement));

        //Achievement Quest Complete Check
        newAchievement.Clear();
        newAchievement.AddRange(AS_AchievementsCheck.getUpdateQuestComplete());

        //Achievement All Char Max Level Check
        newAchievement.AddRange(AS_AchievementsCheck.getUpdateAllCharLevel());
        if (newAchievement.Count > 0)
        {
            AS_Log.Log("### Char Level Max Achievement " + newAchievement.Count);
        }
        yield return StartCoroutine(SetAchievement(newAchievement));

        newAchievement.Clear();
        newAchievement.AddRange(AS_AchievementsCheck.getAllUpdateComplete());
        yield return StartCoroutine(SetAchievement(newAchievement));
      
        newAchievement.Clear();
        // The same query runs a second time, after the previous batch has finished loading.
        newAchievement.AddRange(AS_AchievementsCheck.getAllUpdateComplete());
        
        yield return StartCoroutine(SetAchievement(newAchievement));
        
        // 모든 처리가 끝나면 리스트 갱신.
        newAchievement.Clear();
        // Cleared before the sprite wait, so Hide and the toggle become allowed again even while
        // the collection is still loading.
        isUpdateAchievement = false;

        while (CollectionData == null)
        {
            yield return null;
        }
        // NormalClick takes the IconLoading count and builds the first list. It returns at once if
        // a fade or icon load is already running.
        NormalClick();
    }

    /// <summary>
    /// An empty batch returns immediately. Otherwise the batch goes to AS_AchievementState with
    /// false, and the coroutine polls its loaded flag once per frame.
    /// </summary>
    private IEnumerator SetAchievement(List<AS_AchievementDefine> list)
    {
        if (list.Count <= 0)
        {
            yield break;
        }
        
        AS_AchievementState.SetAchievement(list, false);

        while(!AS_AchievementState.instance.loaded)
        {
            yield return null;
        }       
    }

	private void cancelCheck()
	{
		waitAchievement = false;
	}

    /// <summary>
    /// Removes the first row whose button matches both id and version. It closes the gap by moving
    /// every later row up by the distance between the removed row and its successor.
    /// </summary>
    public void RemoveAchievement(int id, int ver)
    {
        int num = -1;
        float localY = 0;
        for (int i = 0; i < RewardList.Count; i++)
        {
            AS_AchievementButtonClass button = RewardList[i].GetComponent<AS_AchievementButtonClass>();
            if (button != null && button.achievementId == id && button.version == ver)
            {
                num = i;
                localY = RewardList[i].transform.localPosition.y;
                // Destroy is deferred to frame end, so the object can still be taken out of the
                // list right afterwards.
                Destroy(RewardList[i].gameObject);
                RewardList.Remove(RewardList[i].gameObject);
                break;
            }
        }

        // Nothing moves when no row matched or when the removed row was the last one.
        if (num >= 0 && num < RewardList.Count)
        {
            // For example, removing the row at y -0.23 whose successor is at -0.46 gives 0.23, so
            // every later row moves up by 0.23.
            localY -= RewardList[num].transform.localPosition.y;
            Vector3 pos;
            for (int i = num; i < RewardList.Count; i++)
            {
                pos = RewardList[i].transform.localPosition;
                pos.y += localY;
                RewardList[i].transform.localPosition = pos;
            }
            // For example, 4 remaining rows give 4 × 0.23 + 0.24 = 1.16.
            ScrollableArea.ContentLength = Mathf.Abs(RewardList.Count * 0.23f) + 0.24f;
        }
    }
}
