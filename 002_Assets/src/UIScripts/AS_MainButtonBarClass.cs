/*
 * Switches the game between full-screen UI screens and opens three pop-up sub-bars of buttons. A
 * switch stores two pending callbacks, one that creates the next screen and one that shows it,
 * then hides the current screen. HideComplete, which CurrentHide runs directly when no hide
 * callback is set, destroys the current screen, unloads assets, then creates and shows the pending
 * one. Each Show method installs the new screen's Hide and DestroyUI as the current pair. A static
 * instance lets other code reach the bar, and coroutines fetch server data, fade overlay layers
 * and load localized button text.
 */
using UnityEngine;
using System.Collections;
using System;

public class AS_MainButtonBarClass : MonoBehaviour {

	public GameObject mainUIObject;

	/// <summary>
	/// Move components of the sub-bars, found in Awake under the children SecondButtonBar1 to 3.
	/// The active state of each bar's GameObject is what the toggle and hide methods test to decide
	/// whether that bar is open.
	/// </summary>
	private UIFadeInOut		SubBar1FadeInOut;
	private UIFadeInOut		SubBar2FadeInOut;
	private UIFadeInOut		SubBar3FadeInOut;

	/// <summary>
	/// Hide and destroy callbacks of the screen shown now. Each Show method sets both. HideComplete
	/// calls the destroy callback and clears it, while the hide callback stays until the next Show
	/// replaces it or code sets it to null.
	/// </summary>
	private System.Action CurHide;
	private System.Action CurDestory;
	private System.Action IsHideCallBack;
	/// <summary>
	/// The pending transition. HideComplete runs NextCreate before NextShow because every Show
	/// method reads the target's static instance, so the screen has to be created first. Each is
	/// cleared after it runs.
	/// </summary>
	private System.Action NextShow;
	private System.Action NextCreate;
    /// <summary>
    /// Hint markers on the party, character list, gacha and upgrade buttons, found in Awake by
    /// fixed child paths.
    /// </summary>
    private GameObject UiHimtsParty;
    private GameObject UiHimtsCharList;
    private GameObject UiHimtsGacha;
    private GameObject UiHimtsUpgrade;

	/// <summary>
	/// The last requested world, chapter and zone. The Show methods read them once the transition
	/// completes, and the parameterless ToBattleStage reuses them.
	/// </summary>
	private int World;
	private int Chapter;
	private int Zone;

	/// <summary>
	/// When true, HideComplete clears the asset bundle manager's cache. A switch that sets it false
	/// keeps the cache for that one transition only, because HideComplete sets it back to true
	/// every time.
	/// </summary>
	private bool ClearIcon = true;

	/// <summary>
	/// LoadCollectionData replaces this at runtime with the localized text collection.
	/// </summary>
	public tk2dSpriteCollectionData CollectionData;
	public tk2dSpriteCollectionData CollectionDataCommon;   //common all  language

	/// <summary>
	/// Static handle used by the To... wrappers. It points at the bar whose Awake ran last, and
	/// OnDestroy sets it to null.
	/// </summary>
	public static AS_MainButtonBarClass instance;
	// Use this for initialization
	void Awake()
	{
        instance = this;
		SubBar1FadeInOut = transform.Find ("SecondButtonBar1").GetComponent<UIFadeInOut>();
		SubBar2FadeInOut = transform.Find ("SecondButtonBar2").GetComponent<UIFadeInOut>();
		SubBar3FadeInOut = transform.Find ("SecondButtonBar3").GetComponent<UIFadeInOut>();

        // These paths are relative to this bar, so renaming a button object under it breaks the
        // lookups.
        UiHimtsParty = transform.Find("02 BasicButton/Himts").gameObject;
        UiHimtsCharList = transform.Find("SecondButtonBar1/04 BasicButton/Himts").gameObject;
        UiHimtsGacha = transform.Find("04 BasicButton/Himts").gameObject;
        UiHimtsUpgrade = transform.Find("SecondButtonBar1/02 BasicButton/Himts").gameObject;
    }
	
	void Start () {
		// The sub-bars start closed, and the toggle methods activate them later.
		if (SubBar1FadeInOut != null)
			SubBar1FadeInOut.gameObject.SetActive (false);
		if (SubBar2FadeInOut != null)
			SubBar2FadeInOut.gameObject.SetActive (false);
		if (SubBar3FadeInOut != null)
			SubBar3FadeInOut.gameObject.SetActive (false);

        // The gacha hint follows the global probability-up flag only once, at start. Update
        // refreshes the party and character list hints but not this one.
        UiHimtsGacha.SetActive(AS_GlobalData.Instance.GachaProbabilityUp);

        //reset main sprite language
        StartCoroutine(LoadCollectionData());
	}

	/// <summary>
	/// Loads the localized main-home text sprite collection from an asset bundle and polls once per
	/// frame until the loader reports it is done. It then copies the data out, resets the loader
	/// and re-skins each listed button's Text node from the collection. If the loaded data is null,
	/// no sprite is changed and the buttons keep their current text graphics.
	/// </summary>
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/MainHomeTextSpriteCollection");
		while (loader.Loaded == false)
		{
			yield return null;
		}

		CollectionData = loader.Data;
		loader.Reset();
		
		if (CollectionData != null)
		{
			// Each call targets one button's Text node by its path under this bar.
			AS_EditorSetSprite.SetSprite(gameObject, "01 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "02 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "03 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "04 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "05 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "06 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/01 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/02 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/03 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/04 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/05 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/06 BasicButton/ButtonGraphic/Text", CollectionData);

            AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/07 BasicButton/ButtonGraphic/Text", CollectionData);

            AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar1/08 BasicButton/ButtonGraphic/Text", CollectionData);

            AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/01 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/02 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/03 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/04 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/06 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/07 BasicButton/ButtonGraphic/Text", CollectionData);

            AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/08 BasicButton/ButtonGraphic/Text", CollectionData);

            AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/09 BasicButton/ButtonGraphic/Text", CollectionData);

            AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar2/10 BasicButton/ButtonGraphic/Text", CollectionData);

            AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar3/01 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar3/02 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar3/03 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar3/05 BasicButton/ButtonGraphic/Text", CollectionData);
			
			AS_EditorSetSprite.SetSprite(gameObject, "SecondButtonBar3/06 BasicButton/ButtonGraphic/Text", CollectionData);
		

		}
	}

	/// <summary>
	/// The To... wrappers check instance for null, so after this they do nothing.
	/// </summary>
	void OnDestroy()
	{
        instance = null;
	}

    /// <summary>
    /// Refreshes the party hint only when the global dirty flag is set, then clears the flag, so
    /// the lookup runs once per change rather than every frame. The character list hint copies the
    /// party hint's state.
    /// </summary>
    void Update()
    {
        if (AS_GlobalData.Instance.isDirtyUIHimts)
        {
            UiHimtsParty.SetActive(AS_GlobalData.Instance.FindHimts(AS_Define.UI_HIMTS_CHAR));
            UiHimtsCharList.SetActive(UiHimtsParty.activeSelf);
            AS_GlobalData.Instance.isDirtyUIHimts = false;
        }
    }


    /// <summary>
    /// Completes a transition in a fixed order. It destroys the current screen, clears the bundle
    /// cache unless the switch asked to keep it, unloads unused assets, then creates and shows the
    /// pending screen. The destroy runs before the unload, so the old screen's assets can be
    /// released before the new screen loads. With no pending callbacks, only the destroy and the
    /// unload happen.
    /// </summary>
    public void HideComplete()
	{
		if (CurDestory != null) {
			CurDestory();
			CurDestory = null;
		}

		// Example: ToBattleStage sets ClearIcon false, so going from home to the stage list keeps
		// the cache. A later switch to the shop leaves ClearIcon true, so that switch clears the
		// cache.
		if (ClearIcon) {
			AS_AssetsBundleManageClass.instance.Clear();
		}
		ClearIcon = true;

		Resources.UnloadUnusedAssets ();

		if (NextCreate != null) {
			NextCreate();
			NextCreate = null;
		}
		if (NextShow != null) {
			NextShow();
			NextShow = null;
		}
	}

	/// <summary>
	/// Starts leaving the current screen. When a hide callback exists, it runs and HideComplete is
	/// not called here, so the pending screen appears only when HideComplete is called later. With
	/// no hide callback, as at start-up or after CurHide is set to null, the switch completes at
	/// once.
	/// </summary>
	public void CurrentHide()
	{
			if (CurHide != null) {
				CurHide ();
			} else {
				HideComplete();
			}
	}

	/// <summary>
	/// Replaces only the hide step. The destroy callback and any pending screen are left as they
	/// are.
	/// </summary>
	public void SetCurrentHide(System.Action callback)
	{
		CurHide = callback;
	}




	/// <summary>
	/// Starts one slide-down coroutine for each open sub-bar, so open bars close in parallel.
	/// Inactive bars are skipped, which means the call does nothing when every bar is closed.
	/// </summary>
	public void HideAllSubBar()
	{
		if (SubBar1FadeInOut != null && SubBar1FadeInOut.gameObject.activeSelf)
			StartCoroutine(HideSubBar(SubBar1FadeInOut));

		if (SubBar2FadeInOut != null && SubBar2FadeInOut.gameObject.activeSelf)
			StartCoroutine(HideSubBar(SubBar2FadeInOut));

		if (SubBar3FadeInOut != null && SubBar3FadeInOut.gameObject.activeSelf)
			StartCoroutine(HideSubBar(SubBar3FadeInOut));
	}

	/// <summary>
	/// Moves the whole bar out of view instead of deactivating it, so its Update and coroutines
	/// keep running. ShowfromHide puts it back at the origin.
	/// </summary>
	public void Hide()
	{
		gameObject.transform.localPosition = new Vector3(0, -800.0f, 3000.0f);
	}

	public void ShowfromHide()
	{
		gameObject.transform.localPosition = new Vector3(0, 0.0f, 0.0f);
	}

	/// <summary>
	/// Fades in the FullScreen overlay layer. FullScreenBlackBGHide fades it out again and
	/// deactivates it.
	/// </summary>
	public void FullScreenBlackBG()
	{
		StartCoroutine(BlackScreen("FullScreen"));
	}

	public void FullScreenBlackBGHide()
	{
		StartCoroutine(BlackScreenHide("FullScreen"));
	}

	/// <summary>
	/// Slides an open bar to y -800 with the same 3000 value the toggles pass, and waits each frame
	/// until IsMoveEnd. It then deactivates the bar so the toggles see it as closed.
	/// </summary>
	private IEnumerator HideSubBar(UIFadeInOut bar)
	{
		if (bar.gameObject.activeSelf) {

			bar.MoveEffectV(bar.transform.localPosition.y, -800.0f, 3000.0f, false);
			
			do {
				yield return null;
			} while (bar.IsMoveEnd() == false);
			
			bar.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Tapping the background closes any open sub-bar without changing screens.
	/// </summary>
	public void BGButtonClick()
	{
		HideAllSubBar();
	}
	
	/// <summary>
	/// Finds the named child of FullScreenOverLay by searching the scene on each call. It activates
	/// that child, fades its ButtonGraphic colour in over 0.2 and waits the effect's LifeTime. The
	/// layer stays active afterwards.
	/// </summary>
	private IEnumerator BlackScreen(string layer)
	{
		GameObject FullScreenLayer = GameObject.Find ("FullScreenOverLay").transform.Find(layer).gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find ("ButtonGraphic").GetComponent<UIEffectColor> ();

		FullScreenLayer.SetActive(true);
		
		UIeff.FadeIn (0.2f);
		
		yield return new WaitForSeconds(UIeff.LifeTime);

	}

	/// <summary>
	/// Activates the layer first so the fade-out is visible even when the layer was hidden, fades
	/// over 0.5, waits LifeTime, then deactivates it. Screen switches use it with the TopBarArea
	/// and ContentArea layers.
	/// </summary>
	private IEnumerator BlackScreenHide(string layer)
	{
		GameObject FullScreenLayer = GameObject.Find ("FullScreenOverLay").transform.Find(layer).gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find ("ButtonGraphic").GetComponent<UIEffectColor> ();
		
		FullScreenLayer.SetActive(true);
		
		UIeff.FadeOut (0.5f);
		
		yield return new WaitForSeconds(UIeff.LifeTime);

		FullScreenLayer.SetActive(false);
	}



    //button control

    public void ToHome()
    {
        // The tutorial is notified before the switch, even when no bar instance exists.
        AS_TutorialClass.Home();
        AS_Log.Log("*** MainButtonBat: to home");
        if (instance != null)
        {
            AS_Log.Log("*** MainButtonBat: click home");
            instance.HomeButtonClick();
        }
    }

    /// <summary>
    /// Shows the connecting message and starts a new request sequence number before fetching the
    /// event list. Timeouts and parse errors call back into this method, so a retry starts from
    /// scratch.
    /// </summary>
    public void QuestButtonClick()
    {        
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
        StartCoroutine(SendGetEventQuest());
	}

    /// <summary>
    /// Fetches all event info, then opens the quest list. The patch timestamp is captured before
    /// the request, so a reply that changes it triggers the home screen's patch check. Example:
    /// patchTS 100 before and 105 after a successful reply calls CheckPatchFileUpdate, while equal
    /// values skip it. A failed result shows the server error dialog but still goes on to the quest
    /// list.
    /// </summary>
    private IEnumerator SendGetEventQuest()
    {
        uint lastPatchTS = AS_GlobalData.Instance.patchTS;
        AS_ClientGetAllEventInfo command = new AS_ClientGetAllEventInfo();
        int mode = 0;
        command.Execute(mode);
        do
        {
            yield return null;
            // The timeout is checked after each yielded frame. ReConnecting gets QuestButtonClick
            // as its retry action, and this coroutine ends.
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(QuestButtonClick);
                yield break;
            }
        } while (!command.CheckReply());
        // The message is hidden before the parse check and shown again on a parse error, before
        // the reconnect prompt.
        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(QuestButtonClick);
            yield break;
        }

        if (command.result)
        {
            if (lastPatchTS != AS_GlobalData.Instance.patchTS)
            {
                AS_HomeMainClass.instance.CheckPatchFileUpdate();
            }
        }
        else
        {
            AS_Log.Error("AS_ClientGetAllEventInfo Fail");
            AS_MessageDialogClass.ShowServerError(command.promptMsg, command.backTitle);
        }
        // Cleared whether or not the result succeeded, so ToQuest stops asking for a reload after
        // this fetch.
        AS_GlobalData.Instance.reloadEventList = false;
        HideAllSubBar ();
        // If the quest list is already open, no switch happens.
        if (AS_BattleListClass.instance != null)
            yield break;
        NextShow = ShowQuest;
        NextCreate = AS_BattleListClass.CreateUI;
        CurrentHide ();
    }

    /// <summary>
    /// Besides showing the list, fades out the TopBarArea overlay and makes the list the current
    /// screen.
    /// </summary>
    private void ShowQuest()
    {
        AS_BattleListClass.instance.Show();
        StartCoroutine(BlackScreenHide("TopBarArea"));
        CurHide = AS_BattleListClass.instance.Hide;
        CurDestory = AS_BattleListClass.DestroyUI;
    }

    /// <summary>
    /// Stores only the world for ShowBackToBattleMain. Chapter and Zone keep their earlier values.
    /// </summary>
    public void ToBattleMain(int world)
    {
        HideAllSubBar ();
        if (AS_BattleListClass.instance != null)
            return;
        World = world;

        NextShow = ShowBackToBattleMain;
        NextCreate = AS_BattleListClass.CreateUI;
        CurrentHide ();
    }

    private void ShowBackToBattleMain()
	{
        AS_BattleListClass.instance.Show(World);
        StartCoroutine(BlackScreenHide("TopBarArea"));
        CurHide = AS_BattleListClass.instance.Hide;
        CurDestory = AS_BattleListClass.DestroyUI;
    }

    /// <summary>
    /// Routes a quest ID to its stage list or chapter map. Regular quests from the quest table open
    /// in world 1. Event quests are matched by event ID in the global event list and open in world
    /// 2 at the event's own chapter and zone. During the tutorial, or when the ID is not positive
    /// or matches nothing in a non-empty event list, it goes home. A pending reload or an empty
    /// event list first fetches the events through ToEventQuest.
    /// </summary>
    public void ToQuest(int questID, bool toZone = false)
    {
        if (AS_TutorialClass.IsTutorial())
        {
            ToHome();
            return;
        }
        // The reload flag is checked before the quest table, so even a regular quest waits for the
        // event fetch.
        if (AS_GlobalData.Instance.reloadEventList)
        {
            AS_ConnectingMsgClass.Show();
            StartCoroutine(ToEventQuest(questID, toZone));
            return;
        }
        if (questID > 0)
        {
            AS_QuestInfo quest;
            if (AS_QuestInfoTable.Instance.questMap.TryGetValue(questID, out quest))
            {
                if (toZone)
                {
                    // toZone picks the chapter map instead of the stage list.
                    ToBattleMap(1, quest.chapter);
                }
                else
                {
                    ToBattleStage(1, quest.chapter, quest.zone);
                }
                return;
            }
            if (AS_GlobalData.Instance.eventList.Count > 0)
            {
                for (int i = 0; i < AS_GlobalData.Instance.eventList.Count; i++)
                {
                    // Entries are matched on their event ID, then the local variable is reused for
                    // that event's chapter.
                    int chapter = AS_GlobalData.Instance.eventList[i].ID;
                    if (chapter == questID)
                    {
                        chapter = AS_GlobalData.Instance.eventList[i].chapter;
                        if (toZone)
                        {
                            // With the old quest list, event chapters below 50 collapse onto
                            // chapter 1, and chapters of 50 and up keep their number. Example:
                            // chapter 12 opens map (2, 1) and chapter 55 opens (2, 55). With the
                            // new list every chapter is kept, and chapter 1 then selects the
                            // second map screen in ToBattleMap.
                            if (!AS_GlobalData.Instance.newQuestListEnabled)
                            {
                                ToBattleMap(2, chapter >= 50 ? chapter : 1);
                            }
                            else
                            {
                                ToBattleMap(2, chapter);
                            }
                        }
                        else
                        {
                            ToBattleStage(2, chapter, AS_GlobalData.Instance.eventList[i].zone);
                        }
                        return;
                    }
                }
            }
            else
            {
                // An empty event list is treated as not yet loaded, so the list is fetched before
                // deciding.
                AS_ConnectingMsgClass.Show();
                StartCoroutine(ToEventQuest(questID, toZone));
                return;
            }
        }
        // Nulling the hide callback makes the CurrentHide call in HomeButtonClick finish at once.
        // The current screen is then destroyed without its hide step.
        instance.CurHide = null;
        ToHome();
    }

    /// <summary>
    /// Fetches the event list for ToQuest. When the reply succeeds with at least one event, it
    /// clears the reload flag and calls ToQuest again, and that call cannot come back here because
    /// the flag is false and the list is not empty. A failed or empty reply opens the quest list
    /// instead. Retries after a timeout or parse error go through QuestButtonClick, so they end on
    /// the quest list rather than the requested quest.
    /// </summary>
    private IEnumerator ToEventQuest(int questID, bool toZone)
    {
        AS_ClientGetAllEventInfo command = new AS_ClientGetAllEventInfo();
        int mode = 0;
        command.Execute(mode);
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(QuestButtonClick);
                yield break;
            }
        } while (!command.CheckReply());
        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(QuestButtonClick);
            yield break;
        }
        if (command.result && AS_GlobalData.Instance.eventList.Count > 0)
        {
            AS_GlobalData.Instance.reloadEventList = false;
            ToQuest(questID, toZone);
        }
        else
        {
            AS_Log.Error("ToEventQuest Fail");
            AS_ConnectingMsgClass.hide();
            HideAllSubBar();
            if (AS_BattleListClass.instance != null)
                yield break;
            NextShow = ShowQuest;
            NextCreate = AS_BattleListClass.CreateUI;
            CurrentHide();
        }
    }

    /// <summary>
    /// Resumes the player's last quest. For a regular quest it picks the first unfinished level:
    /// the stage list while the quest or its zone is uncleared, the chapter map while the chapter
    /// is uncleared, and otherwise the world 1 overview. An event quest reopens its stage in world
    /// 2. Tutorial and pending-reload cases go home with the hide step kept, while no last quest
    /// goes home with it skipped.
    /// </summary>
    public void ToLastQuest()
    {
        if (AS_TutorialClass.IsTutorial())
        {
            ToHome();
        }
        else if (AS_GlobalData.Instance.reloadEventList)
        {
            ToHome();
        }
        else if (AS_GlobalData.Instance.LastQuest > 0)
        {
            AS_QuestInfo quest;
            if (AS_QuestInfoTable.Instance.questMap.TryGetValue(AS_GlobalData.Instance.LastQuest, out quest))
            {
                if (!AS_GlobalData.Instance.CheckQuestClear(quest.ID))
                {
                    ToBattleStage(1, quest.chapter, quest.zone);
                }
                else if (!AS_GlobalData.Instance.CheckQuestZoneClear(quest.chapter, quest.zone))
                {
                    ToBattleStage(1, quest.chapter, quest.zone);
                }
                else if (!AS_GlobalData.Instance.CheckQuestChapterClear(quest.chapter))
                {
                    ToBattleMap(1, quest.chapter);
                }
                else
                {
                    ToBattleMain(1);
                }
                return;
            }
            else
            {
                for (int i = 0; i < AS_GlobalData.Instance.eventList.Count; i++)
                {
                    if (AS_GlobalData.Instance.eventList[i].ID == AS_GlobalData.Instance.LastQuest)
                    {
                        ToBattleStage(2, AS_GlobalData.Instance.eventList[i].chapter, AS_GlobalData.Instance.eventList[i].zone);
                        return;
                    }
                }
            }
        }
        else
        {
            instance.CurHide = null;
            ToHome();
            return;
        }
        // Reached only when LastQuest matched no event. Both flags were already false at the top,
        // so this path goes home with the hide step skipped.
        if (AS_TutorialClass.IsTutorial() || AS_GlobalData.Instance.reloadEventList)
            return;
        instance.CurHide = null;
        ToHome();
    }

    /// <summary>
    /// Returns early when either map screen is already open, so neither map can directly replace
    /// the other. The map keeps the bundle cache. Example with the new quest list enabled: (2, 1)
    /// builds the second map class, while (2, 3) or (1, 1) builds the first.
    /// </summary>
    public void ToBattleMap(int world, int chapter)
	{
		HideAllSubBar();
		if (AS_BattleListMapClass.instance != null)
						return;

		if (AS_BattleListMap2Class.instance != null)
			return;

		ClearIcon = false;

		World = world;
		Chapter = chapter;

		if (!AS_GlobalData.Instance.newQuestListEnabled) {
			NextShow = ShowBattleMap;
			NextCreate = AS_BattleListMapClass.CreateUI;
		}else if (world == 2 && chapter == 1) {
			NextShow = ShowBattleMap2;
			NextCreate = AS_BattleListMap2Class.CreateUI;
		}else {	
			NextShow = ShowBattleMap;
			NextCreate = AS_BattleListMapClass.CreateUI;
		}
		CurrentHide();
	}
	
	private void ShowBattleMap()
	{
		AS_BattleListMapClass.instance.Show(World, Chapter);
		CurHide = AS_BattleListMapClass.instance.Hide;
		CurDestory = AS_BattleListMapClass.DestroyUI;
	}

	private void ShowBattleMap2()
	{
		AS_BattleListMap2Class.instance.Show(World, Chapter);
		CurHide = AS_BattleListMap2Class.instance.Hide;
		CurDestory = AS_BattleListMap2Class.DestroyUI;
	}

    /// <summary>
    /// A positive raid UID opens the raid boss screen. Otherwise the stage list opens with the last
    /// stored world, chapter and zone.
    /// </summary>
    public void ToBattleEntrance()
    {
        if (AS_GlobalData.Instance.raidUID > 0)
        {
            ToRaidBoss();
        }
        else
        {
            ToBattleStage();
        }
    }
	
	/// <summary>
	/// Reuses the values stored by the last ToBattleStage, ToBattleMap or ToBattleMain call. Before
	/// any of them has run, all three are 0.
	/// </summary>
	public void ToBattleStage()
	{
		ToBattleStage(World, Chapter, Zone);
	}
	
	/// <summary>
	/// Stops when the stage list is already open, so new world, chapter and zone values are not
	/// applied to it. Otherwise it stores them for ShowBattleStage and keeps the bundle cache.
	/// </summary>
	public void ToBattleStage(int world, int chapter, int zone)
	{
		HideAllSubBar();
		if (AS_BattleListStageClass.instance != null)
						return;
		
		ClearIcon = false;
		
		World = world;
		Chapter = chapter;
		Zone = zone;

		NextShow = ShowBattleStage;
		NextCreate = AS_BattleListStageClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowBattleStage()
	{
		AS_BattleListStageClass.instance.Show(World, Chapter, Zone);
		CurHide = AS_BattleListStageClass.instance.Hide;
		CurDestory = AS_BattleListStageClass.DestroyUI;
	}

	public void ToAssist()
	{
        HideAllSubBar();
		if (AS_AssistsClass.instance != null)
						return;
		
		ClearIcon = false;

		NextShow = ShowAssist;
		NextCreate = AS_AssistsClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowAssist()
	{
		AS_AssistsClass.instance.Show();
		CurHide = AS_AssistsClass.instance.Hide;
		CurDestory = AS_AssistsClass.DestroyUI;
	}

    public void ToBattleParty()
    {
        HideAllSubBar();
        if (AS_BattleListPartyClass.instance != null)
            return;

        NextShow = ShowBattleParty;
        NextCreate = AS_BattleListPartyClass.CreateUI;
        CurrentHide();
    }

    private void ShowBattleParty()
    {
        AS_BattleListPartyClass.instance.Show();
        CurHide = AS_BattleListPartyClass.instance.Hide;
        // Leaving the party screen also shows the top bar again, through the combined destroy
        // callback below.
        CurDestory = DestoryBattlePartyAndRestoreTopBar;
    }

    /// <summary>
    /// Destroys the party screen first, then shows the top bar, so AS_TopBarClass.instance has to
    /// exist at that point.
    /// </summary>
    private void DestoryBattlePartyAndRestoreTopBar ()
    {
        AS_BattleListPartyClass.DestroyUI();
        AS_TopBarClass.instance.Show();
    }

    /// <summary>
    /// Wrappers like this reach the private click handler through the static instance and do
    /// nothing when no bar exists.
    /// </summary>
    public void ToEvent()
    {
        if (instance != null)
        {
            instance.EventButtonClick();
        }
    }

	/// <summary>
	/// The same switch pattern used throughout: close the sub-bars, stop if the target screen
	/// already exists, queue its creation and show, then hide the current screen.
	/// </summary>
	private void EventButtonClick()
	{
        HideAllSubBar();
		if (AS_PointEventMainClass.instance != null)
						return;

		NextShow = ShowEvent;
		NextCreate = AS_PointEventMainClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowEvent()
	{
		AS_PointEventMainClass.instance.Show();
		CurHide = AS_PointEventMainClass.instance.Hide;
		CurDestory = AS_PointEventMainClass.DestroyUI;
	}

    public void ToRaidBoss()
    {
        if (instance != null)
        {
            instance.RaidBossClick();
        }
    }

    private void RaidBossClick()
    {
        HideAllSubBar();
        if (AS_RaidBossMainClass.instance != null)
            return;

        NextShow = ShowRaidBoss;
        NextCreate = AS_RaidBossMainClass.CreateUI;
        CurrentHide();
    }

    private void ShowRaidBoss()
    {
        AS_RaidBossMainClass.instance.Show();
        CurHide = AS_RaidBossMainClass.instance.Hide;
        CurDestory = AS_RaidBossMainClass.DestroyUI;
    }

	/// <summary>
	/// Logs a warning on every call, then switches to home unless the home screen already exists.
	/// </summary>
	public void HomeButtonClick()
	{
        AS_Log.Warning(">>> HomeButtonClick()");
		HideAllSubBar();
		if (AS_MainInfoClass.instance != null)
						return;
		
		NextShow = ShowHome;
		NextCreate = AS_MainInfoClass.CreateUI;
        CurrentHide ();
		
	}

	/// <summary>
	/// The top bar is shown only when it exists but is inactive. The ContentArea overlay then fades
	/// out over the new home screen.
	/// </summary>
	private void ShowHome()
	{
		if (AS_TopBarClass.instance != null &&
		    AS_TopBarClass.instance.gameObject.activeSelf == false)
			AS_TopBarClass.instance.Show();

		//re show TopBar
		AS_MainInfoClass.instance.Show();
		StartCoroutine(BlackScreenHide("ContentArea"));
		CurHide = AS_MainInfoClass.instance.Hide;
		CurDestory = AS_MainInfoClass.DestroyUI;
	}

	private void PartyEditButtonClick()
	{
        HideAllSubBar();
		if (AS_PartyEditClass.instance != null)
						return;

		NextShow = ShowPartyEdit;
		NextCreate = AS_PartyEditClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowPartyEdit()
	{
		AS_PartyEditClass.instance.Show();
		CurHide = AS_PartyEditClass.instance.Hide;
		CurDestory = AS_PartyEditClass.DestroyUI;
	}

	private void CharUpgradeButtonClick()
	{
        HideAllSubBar();
		if (AS_CharUpgradeMainClass.Instance != null)
						return;
		
		ClearIcon = false;

		NextShow = ShowCharUpgrade;
		NextCreate = AS_CharUpgradeMainClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowCharUpgrade()
	{
		AS_CharUpgradeMainClass.Instance.Show();
		CurHide = AS_CharUpgradeMainClass.Instance.Hide;
		CurDestory = AS_CharUpgradeMainClass.DestroyUI;
	}

    public void ToUpgrade()
    {
        if (instance != null)
        {
            instance.CharUpgradeButtonClick();
        }
    }

    private void CharEvolveButtonClick()
	{
        HideAllSubBar();
        if (AS_CharEvolveClass.Instance != null)
            return;
		
		ClearIcon = false;

        NextShow =  ShowCharEvolve;
        NextCreate = AS_CharEvolveClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowCharEvolve()
	{
		AS_CharEvolveClass.Instance.Show();
        CurHide = AS_CharEvolveClass.Instance.Hide;
        CurDestory = AS_CharEvolveClass.DestroyUI;
	}

    public void ToEvolve()
    {
        if (instance != null)
        {
            instance.CharEvolveButtonClick();
        }
    }

    /// <summary>
    /// Character screens such as this one keep the bundle cache across the switch.
    /// </summary>
    private void CharListButtonClick()
	{
        HideAllSubBar();
        if (AS_CharacterListMainClass.instance != null)
						return;
		
		ClearIcon = false;

		NextShow = ShowCharList;
		NextCreate = AS_CharacterListMainClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowCharList()
	{
		AS_CharacterListMainClass.instance.Show();
		CurHide = AS_CharacterListMainClass.instance.Hide;
		CurDestory = AS_CharacterListMainClass.DestroyUI;
	}

	private void CharSellButtonClick()
	{
        HideAllSubBar();
		if (AS_CharacterListSellClass.instance != null)
						return;
		
		ClearIcon = false;

		NextShow = ShowSellChar;
		NextCreate = AS_CharacterListSellClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowSellChar()
	{
		AS_CharacterListSellClass.instance.Show();
		CurHide = AS_CharacterListSellClass.instance.Hide;
		CurDestory = AS_CharacterListSellClass.DestroyUI;
	}

    public void ToSell()
    {
        if (instance != null)
        {
            instance.CharSellButtonClick();
        }
    }

	private void CharTerrainSkillButtonClick()
	{
		HideAllSubBar();
		if (AS_CharTerrainSkillClass.instance != null)
			return;

		ClearIcon = false;
		
		NextShow = ShowCharTerrainSkill;
		NextCreate = AS_CharTerrainSkillClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowCharTerrainSkill()
	{
		AS_CharTerrainSkillClass.instance.Show();
		CurHide = AS_CharTerrainSkillClass.instance.Hide;
		CurDestory = AS_CharTerrainSkillClass.DestroyUI;
	}

	/// <summary>
	/// Opens exploration only after every chapter 1 quest with a stamina cost above 1 has been
	/// cleared. The first such uncleared quest found shows system message 1481 and stops the
	/// switch, after the sub-bars have already closed. Example: an uncleared chapter 1 quest
	/// costing 2 stamina blocks the screen, while one costing 1 is ignored.
	/// </summary>
	private void ExploreButtonClick()
	{
		HideAllSubBar();

		if (MS_Explore2Class.instance != null) {
			return;
		}

		foreach (var pair in AS_QuestInfoTable.Instance.questMap) {
			if(pair.Value.chapter == 1) {
				if(pair.Value.stamina > 1){
					if(AS_GlobalData.Instance.CheckQuestClear(pair.Value.ID) == false){
						AS_MessageClass.ShowSys(1481);
						return;
					}
				}
			}
		}
		
		ClearIcon = false;
		
		NextShow = ShowExplore;
		NextCreate = MS_Explore2Class.CreateUI;
		CurrentHide();

	}
	
	private void ShowExplore()
	{
		MS_Explore2Class.instance.Show();
		CurHide = MS_Explore2Class.instance.Hide;
		CurDestory = MS_Explore2Class.DestroyUI;
	}

    public void ToSmelting()
    {
        SmeltingButtonClick();
    }

	private void SmeltingButtonClick()
	{
		HideAllSubBar();
		if (MS_SmeltingClass.instance != null)
			return;
		
		ClearIcon = false;
		
		NextShow = ShowSmelting;
		NextCreate = MS_SmeltingClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowSmelting()
	{
		MS_SmeltingClass.instance.Show();
		CurHide = MS_SmeltingClass.instance.Hide;
		CurDestory = MS_SmeltingClass.DestroyUI;
	}
	
	
	
	/// <summary>
	/// The same switch as ToSmelting, except that the screen is shown through ShowFromShip.
	/// </summary>
	public void ToSmeltingFromShip()
	{
		SmeltingButtonClickFromShip();
	}
	
	private void SmeltingButtonClickFromShip()
	{
		HideAllSubBar();
		if (MS_SmeltingClass.instance != null)
			return;
		
		ClearIcon = false;
		
		NextShow = ShowSmeltingFromShip;
		NextCreate = MS_SmeltingClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowSmeltingFromShip()
	{
		MS_SmeltingClass.instance.ShowFromShip();
		CurHide = MS_SmeltingClass.instance.Hide;
		CurDestory = MS_SmeltingClass.DestroyUI;
	}
	

	
	public void ToEquipWeapon()
	{
		EquipWeaponButtonClick();
	}
	
	private void EquipWeaponButtonClick()
	{
		EquipWeaponButtonClick (false);
	}
	
	/// <summary>
	/// With target false, the global selected character UID is set to 0 before the equip screen is
	/// created. With target true, the current selection is kept. Either way this happens only after
	/// the already-open check passes.
	/// </summary>
	private void EquipWeaponButtonClick(bool target)
	{
		HideAllSubBar();
		if (MS_CharEquipClass.Instance != null)
			return;
		
		if (target == false) {
			AS_GlobalData.Instance.CharUIDSelect = 0;
		}
		
		
		ClearIcon = false;
		
		NextShow = ShowEquipWeapon;
		NextCreate = MS_CharEquipClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowEquipWeapon()
	{
		MS_CharEquipClass.Instance.Show();
		CurHide = MS_CharEquipClass.Instance.Hide;
		CurDestory = MS_CharEquipClass.DestroyUI;
	}
	
	
	public void ToWeapon()
	{
		WeaponButtonClick();
	}
	
	
	private void WeaponButtonClick()
	{
		HideAllSubBar();
		if (AS_WeaponListClass.Instance != null)
			return;
		
		NextShow = ShowWeapon;
		NextCreate = AS_WeaponListClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowWeapon()
	{
		AS_WeaponListClass.Instance.Show();
		CurHide = AS_WeaponListClass.Instance.Hide;
		CurDestory = AS_WeaponListClass.DestroyUI;
	}
	
	public void ToWeaponMenu()
	{
		WeaponMenuButtonClick();
	}
	
	
	private void WeaponMenuButtonClick()
	{
		HideAllSubBar();
		if (AS_WeaponMenuClass.Instance != null)
			return;
		
		NextShow = ShowWeaponMenu;
		NextCreate = AS_WeaponMenuClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowWeaponMenu()
	{
		AS_WeaponMenuClass.Instance.Show();
		CurHide = AS_WeaponMenuClass.Instance.Hide;
		CurDestory = AS_WeaponMenuClass.DestroyUI;
	}
	
	
	
	
	/// <summary>
	/// The same switch as ToWeaponMenu, except that the menu is shown through ShowFromShip.
	/// </summary>
	public void ToWeaponMenuFromShip()
	{
		WeaponMenuButtonClickFromShip();
	}
	
	
	
	
	private void WeaponMenuButtonClickFromShip()
	{
		HideAllSubBar();
		if (AS_WeaponMenuClass.Instance != null)
			return;
		
		NextShow = ShowWeaponMenuFromShip;
		NextCreate = AS_WeaponMenuClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowWeaponMenuFromShip()
	{
		AS_WeaponMenuClass.Instance.ShowFromShip();
		CurHide = AS_WeaponMenuClass.Instance.Hide;
		CurDestory = AS_WeaponMenuClass.DestroyUI;
	}
	
	
	
	public void ToAlchemy()
	{
		AlchemyButtonClick();
	}
	
	
	
	private void AlchemyButtonClick()
	{
		HideAllSubBar();
		if (AS_AlchemyClass.instance != null)
						return;
		
		NextShow = ShowAlchemy;
		NextCreate = AS_AlchemyClass.CreateUI;
		CurrentHide();
		
	}
	
	private void ShowAlchemy()
	{
		AS_AlchemyClass.instance.Show();
		CurHide = AS_AlchemyClass.instance.Hide;
		CurDestory = AS_AlchemyClass.DestroyUI;
	}
	
	
	
	
	
	
	
	/// <summary>
	/// Uses the same ItemEdit screen as ToItemEdit. Only the show call differs.
	/// </summary>
	public void ToItemEditFromBattle()
	{
		HideAllSubBar ();
		
		if (AS_ItemEditClass.instance != null)
			return;
		
		NextShow = ShowItemEditFromBattle;
		NextCreate = AS_ItemEditClass.CreateUI;
		CurrentHide();
	}

	
	private void ShowItemEditFromBattle()
	{
		AS_ItemEditClass.instance.ShowFromBattle();
		CurHide = AS_ItemEditClass.instance.Hide;
		CurDestory = AS_ItemEditClass.DestroyUI;
	}

	public void ToItemEdit()
	{
		ItemEditButtonClick();
	}
	
	
	private void ItemEditButtonClick()
	{
		HideAllSubBar ();
		
		if (AS_ItemEditClass.instance != null)
			return;
		
		NextShow = ShowItemEdit;
		NextCreate = AS_ItemEditClass.CreateUI;
		CurrentHide();
	}
	
	
	
	private void ShowItemEdit()
	{
		AS_ItemEditClass.instance.Show();
		CurHide = AS_ItemEditClass.instance.Hide;
		CurDestory = AS_ItemEditClass.DestroyUI;
	}
	
	
	public void ToItemList()
	{
		ItemListButtonClick();
	}
	
	private void ItemListButtonClick()
	{
		HideAllSubBar();
		if (AS_ItemListClass.instance != null)
						return;
		
		NextShow = ShowItemList;
		NextCreate = AS_ItemListClass.CreateUI;
		CurrentHide();
		
	}
	
	private void ShowItemList()
	{
		AS_ItemListClass.instance.Show();
		CurHide = AS_ItemListClass.instance.Hide;
		CurDestory = AS_ItemListClass.DestroyUI;
	}
	
	
	
	
	
	
	
    public void ToShop()
    {
        if (instance != null)
        {
            instance.ShopClick();
        }
    }
	
	private void ShopClick()
	{
		HideAllSubBar();

		if (AS_ShopClass.instance != null)
						return;
		
		NextShow = ShowShop;
		NextCreate = AS_ShopClass.CreateUI;
        CurrentHide();
	}
	
	private void ShowShop()
	{
		AS_ShopClass.instance.Show();
		CurHide = AS_ShopClass.instance.Hide;
		CurDestory = AS_ShopClass.DestroyUI;
	}
	
	
	
	
	
	
	
	
	
	private void VIPStatusClick()
	{
		HideAllSubBar();
		if (AS_VIPServiceClass.instance != null)
						return;
		
		NextShow = ShowVIPStatus;
		NextCreate = AS_VIPServiceClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowVIPStatus()
	{
		AS_VIPServiceClass.instance.Show();
		CurHide = AS_VIPServiceClass.instance.Hide;
		CurDestory = AS_VIPServiceClass.DestroyUI;
	}
	
	
	
	
	public void ToVIPStatus()
	{
		if (instance != null){
			instance.VIPStatusClick();
		}
	}





	
	public void ToGiftExchange()
	{
		if (instance != null){
			instance.GiftExchangeClick();
		}
	}

	
	/// <summary>
	/// The flag picks between two gift exchange classes. It is read here for the open check and the
	/// create call, and read again in ShowGiftExchange. The newer class opens on its exchange point
	/// view.
	/// </summary>
	private void GiftExchangeClick()
	{
		HideAllSubBar();

		if (AS_GlobalData.Instance.giftExchangeEnabled2) {
			if (MS_GiftExchangeMainClass.instance != null)
				return;
		} else {
			if (AS_GiftExchangeClass.instance != null)
				return;
		}

		NextShow = ShowGiftExchange;

		if (AS_GlobalData.Instance.giftExchangeEnabled2) {
			NextCreate = MS_GiftExchangeMainClass.CreateUI;
		} else {
			NextCreate = AS_GiftExchangeClass.CreateUI;
		}
		CurrentHide();
	}
	
	private void ShowGiftExchange()
	{

		if (AS_GlobalData.Instance.giftExchangeEnabled2) {
			MS_GiftExchangeMainClass.instance.ShowExchangePoint();
			CurHide = MS_GiftExchangeMainClass.instance.Hide;
			CurDestory = MS_GiftExchangeMainClass.DestroyUI;
		} else {
			AS_GiftExchangeClass.instance.Show();
			CurHide = AS_GiftExchangeClass.instance.Hide;
			CurDestory = AS_GiftExchangeClass.DestroyUI;
		}
	}

	
	
	
	public void ToItemShop()
	{
		if (instance != null){
			instance.ItemShopClick();
		}
	}

	
	/// <summary>
	/// Opens the same gift exchange screen as GiftExchangeClick, but on its item page: Show(0) on
	/// the newer class and ShowItem on the older one. Both share one instance check, so an already
	/// open exchange screen blocks switching to the item view.
	/// </summary>
	private void ItemShopClick()
	{
		HideAllSubBar();

		if (AS_GlobalData.Instance.giftExchangeEnabled2) {
			if (MS_GiftExchangeMainClass.instance != null)
				return;
		} else {
			if (AS_GiftExchangeClass.instance != null)
				return;
		}

		
		NextShow = ShowItemShop;
		
		if (AS_GlobalData.Instance.giftExchangeEnabled2) {
			NextCreate = MS_GiftExchangeMainClass.CreateUI;
		} else {
			NextCreate = AS_GiftExchangeClass.CreateUI;
		}
		CurrentHide();
	}
	
	private void ShowItemShop()
	{

		if (AS_GlobalData.Instance.giftExchangeEnabled2) {
			MS_GiftExchangeMainClass.instance.Show(0);
			CurHide = MS_GiftExchangeMainClass.instance.Hide;
			CurDestory = MS_GiftExchangeMainClass.DestroyUI;
		} else {
			AS_GiftExchangeClass.instance.ShowItem();
			CurHide = AS_GiftExchangeClass.instance.Hide;
			CurDestory = AS_GiftExchangeClass.DestroyUI;
		}
	}
	
	
	
	
	
	

	private void ShopGoogleClick()
	{
		HideAllSubBar();

		if (AS_ShopGoogleClass.instance != null)
						return;
		
		NextShow = ShowShopGoogle;
		NextCreate = AS_ShopGoogleClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowShopGoogle()
	{
		AS_ShopGoogleClass.instance.Show();
		CurHide = AS_ShopGoogleClass.instance.Hide;
		CurDestory = AS_ShopGoogleClass.DestroyUI;
	}
	
	
	
	public void ToShopGoogle()
	{
		if (instance != null){
			instance.ShopGoogleClick();
		}
	}
	
	
	
	
	
	
	
	
	
	
	
	
	
	
	
	/// <summary>
	/// fromQuest only picks which show callback runs. On that path the list is told it came from a
	/// quest before it is shown.
	/// </summary>
	private void ShopQuestClick(bool fromQuest)
	{
		HideAllSubBar();
		
		if (AS_ShopQuestListClass.instance != null)
			return;
		
		if (fromQuest == true) {
			NextShow = ShowShopQuestFromQuest;
		} else{
			NextShow = ShowShopQuest;
		}
		NextCreate = AS_ShopQuestListClass.CreateUI;
		CurrentHide();
	}


	private void ShowShopQuestFromQuest()
	{
		AS_ShopQuestListClass.instance.setFromQuest(true);
		
		ShowShopQuest ();
	}
	
	private void ShowShopQuest()
	{
		AS_ShopQuestListClass.instance.Show();
		CurHide = AS_ShopQuestListClass.instance.Hide;
		CurDestory = AS_ShopQuestListClass.DestroyUI;
	}

	public void ToShopQuest (bool fromQuest = false)
	{
		if (instance != null){
			instance.ShopQuestClick(fromQuest);
		}
	}
	
	
	
	public void ToGacha()
	{
		if (instance != null){
			instance.GachaButtonClick();
		}
	}

	private void GachaButtonClick()
	{
		HideAllSubBar();
		if (AS_GachaMainExClass.instance != null)
						return;
		
		NextShow = ShowGacha;
		NextCreate = AS_GachaMainExClass.CreateUI;
        CurrentHide ();
	}
	
	private void ShowGacha()
	{
		AS_GachaMainExClass.instance.Show();
		CurHide = AS_GachaMainExClass.instance.Hide;
		CurDestory = AS_GachaMainExClass.DestroyUI;
	}
	
	
	
	private void FriendButtonClick()
	{
		HideAllSubBar();
		if (AS_FriendsClass.Instance != null)
						return;
		
		NextShow = ShowFriend;
		NextCreate = AS_FriendsClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowFriend()
	{
		AS_FriendsClass.Instance.Show();
		CurHide = AS_FriendsClass.Instance.Hide;
		CurDestory = AS_FriendsClass.DestroyUI;
	}
	
	
	

	
	public void ToFriend()
	{
		if (instance != null){
			instance.FriendButtonClick();
		}
	}
	
	
	
	
	
	
	
	
	public void ToFriendFind()
	{
		FriendFindButtonClick();
	}
	
	public void FriendFindButtonClick()
	{
		HideAllSubBar ();
		
		if (AS_FriendFindClass.Instance != null)
			return;
		
		NextShow = ShowFindPlayer;
		NextCreate = AS_FriendFindClass.CreateUI;
		CurrentHide();
	}
	
	void ShowFindPlayer()
	{
		AS_FriendFindClass.Instance.Show ();
		CurHide = AS_FriendFindClass.Instance.Hide;
		CurDestory = AS_FriendFindClass.DestroyUI;
		
	}
	
	
	
	
	public void ToFriendRequest()
	{
		if (instance != null){
			instance.FriendInviteButtonClick();
		}
	}
	
	
	public void FriendInviteButtonClick()
	{
		HideAllSubBar ();
		
		if (AS_FriendRequestClass.Instance != null)
			return;
		
		NextShow = ShowFriendInvite;
		NextCreate = AS_FriendRequestClass.CreateUI;
		CurrentHide();
	}
	
	
	void ShowFriendInvite()
	{
		AS_FriendRequestClass.Instance.Show ();
		CurHide = AS_FriendRequestClass.Instance.Hide;
		CurDestory = AS_FriendRequestClass.DestroyUI;
		
	}
	
	/// <summary>
	/// Opens the platform achievements UI through Unity's Social API instead of switching screens,
	/// so the current screen and its callbacks stay in place. An unauthenticated user is asked to
	/// log in first, and if that fails nothing is shown.
	/// </summary>
	private void AchievementButtonClick()
	{
		HideAllSubBar();
		if (Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
		}
		else
		{
			Social.localUser.Authenticate((bool success) => {
				if (success)
				{
					AS_Log.Log("Logged in game center");
					Social.ShowAchievementsUI();
				}
			});
		}
	}
	
	private void InternetButtonClick()
	{
		HideAllSubBar();
		if (AS_CommunicationClass.instance != null)
			return;
		
		NextShow = ShowInternet;
		NextCreate = AS_CommunicationClass.CreateUI;
		CurrentHide ();
	}
	
	private void ShowInternet()
	{
		AS_CommunicationClass.instance.Show();
		CurHide = AS_CommunicationClass.instance.Hide;
		CurDestory = AS_CommunicationClass.DestroyUI;
	}

	private void EntertainButtonClick()
	{
	}

	private void ShowEntertain()
	{
	}


	public void ToMail()
	{
		if (instance != null) {
			instance.MailButtonClick();
		}
	}
	
	private void MailButtonClick()
	{
		HideAllSubBar();
		if (AS_MailClass.Instance != null)
						return;
		
		NextShow = ShowMail;
		NextCreate = AS_MailClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowMail()
	{
		AS_MailClass.Instance.Show();
		CurHide = AS_MailClass.Instance.Hide;
		CurDestory = AS_MailClass.DestroyUI;
	}


	
	public void ToPresent()
	{
		if (instance != null){
			instance.PresentButtonClick();
		}
	}
	

	
	
	
	
	
	
	
	
	
	private void PresentButtonClick()
	{
		HideAllSubBar();
		if (AS_PresentClass.Instance != null)
			return;
		
		NextShow = ShowPresent;
		NextCreate = AS_PresentClass.CreateUI;
		CurrentHide();
	}
	
	
	
	private void ShowPresent()
	{
		AS_PresentClass.Instance.Show();
		CurHide = AS_PresentClass.Instance.Hide;
		CurDestory = AS_PresentClass.DestroyUI;
	}

	
	
	
	public void ToAchievementLocal()
	{
		AchievementLocalButtonClick();
	}
	
	
	
	
	private void AchievementLocalButtonClick()
	{
		HideAllSubBar();
		if (AS_AchievementsClass.instance != null)
						return;
		
		NextShow = ShowAchievement;
		NextCreate = AS_AchievementsClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowAchievement()
	{
		AS_AchievementsClass.instance.Show();
		CurHide = AS_AchievementsClass.instance.Hide;
		CurDestory = AS_AchievementsClass.DestroyUI;
	}
	
	private void PlayerInfoButtonClick()
	{
		HideAllSubBar();
		if (AS_PlayerInfoClass.instance != null)
						return;
		
		NextShow = ShowPlayerInfo;
		NextCreate = AS_PlayerInfoClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowPlayerInfo()
	{
		AS_PlayerInfoClass.instance.Show();
		CurHide = AS_PlayerInfoClass.instance.Hide;
		CurDestory = AS_PlayerInfoClass.DestroyUI;
	}
	
	

	
	private void ItemCodeButtonClick()
	{
		HideAllSubBar();
		if (AS_ItemCodeClass.instance != null)
						return;
		
		NextShow = ShowItemCode;
		NextCreate = AS_ItemCodeClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowItemCode()
	{
		AS_ItemCodeClass.instance.Show();
		CurHide = AS_ItemCodeClass.instance.Hide;
		CurDestory = AS_ItemCodeClass.DestroyUI;
	}
	
	/// <summary>
	/// Creates and shows the notice directly, without CurrentHide. It therefore opens over the
	/// current screen, and the current hide and destroy callbacks stay unchanged.
	/// </summary>
	private void NoticeButtonClick()
	{
		HideAllSubBar ();
		if (AS_NoticeMainClass.instance != null)
						return;
		AS_NoticeMainClass.CreateUI ();
		AS_NoticeMainClass.instance.Show ();
	}
	
	private void VolumeButtonClick()
	{
		HideAllSubBar();
		if (AS_AudioOptionLayer.instance != null)
						return;
		
		NextShow = ShowVolume;
		NextCreate = AS_AudioOptionLayer.CreateUI;
		CurrentHide();
	}
	
	private void ShowVolume()
	{
		AS_AudioOptionLayer.instance.Show();
		CurHide = AS_AudioOptionLayer.instance.Hide;
		CurDestory = AS_AudioOptionLayer.DestroyUI;
	}
	
	
	public void ToCharOmake()
	{
		CharOmakeButtonClick();
	}
	
	private void CharOmakeButtonClick()
	{
		HideAllSubBar();
		if (AS_CharacterListOmakeClass.instance != null)
			return;
		
		ClearIcon = false;
		
		NextShow = ShowCharOmake;
		NextCreate = AS_CharacterListOmakeClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowCharOmake()
	{
		AS_CharacterListOmakeClass.instance.Show( false );
		CurHide = AS_CharacterListOmakeClass.instance.Hide;
		CurDestory = AS_CharacterListOmakeClass.DestroyUI;
	}
	
	
	
	
	
	
	
    public void ToCharOmakeStory()
    {
        CharOmakeStoryButtonClick();
    }
	
	/// <summary>
	/// Opens the same list screen as CharOmakeButtonClick, but passes true to Show where that one
	/// passes false. Both share one open check.
	/// </summary>
	private void CharOmakeStoryButtonClick()
	{
		HideAllSubBar();
		if (AS_CharacterListOmakeClass.instance != null)
			return;
		
		ClearIcon = false;
		
		NextShow = ShowCharOmakeStory;
		NextCreate = AS_CharacterListOmakeClass.CreateUI;
		CurrentHide();
	}
	
	private void ShowCharOmakeStory()
	{
		AS_CharacterListOmakeClass.instance.Show( true );
		CurHide = AS_CharacterListOmakeClass.instance.Hide;
		CurDestory = AS_CharacterListOmakeClass.DestroyUI;
	}



	private void InheritnaceStartButtonClick()
	{
        HideAllSubBar();
        if (AS_InheritanceUIClass.instance != null)
            return;

        NextShow = ShowInheritance;
        NextCreate = AS_InheritanceUIClass.CreateUI;
        CurrentHide();
	}

	private void ShowInheritance ()
	{
		AS_InheritanceUIClass.instance.Show ();
		CurHide = AS_InheritanceUIClass.instance.Hide;
		CurDestory = AS_InheritanceUIClass.DestroyUI;
    }

	private void HomePageButtonClick()
	{
		
	}
	


	
	void OtherSubButtonClick()
	{
		HideAllSubBar();
		if (AS_OtherInfoClas.instance != null)
						return;
		NextShow = ShowOtherSub;
		NextCreate = AS_OtherInfoClas.CreateUI;
		CurrentHide();
		
	}
	
	void ShowOtherSub()
	{
		AS_OtherInfoClas.instance.Show();
		CurHide = AS_OtherInfoClas.instance.Hide;
		CurDestory = AS_OtherInfoClas.DestroyUI;
	}
	
	
	
	public void AirshipButtonClick ()
	{
		HideAllSubBar();
		if (AS_AirshipClass.instance != null)
						return;
		NextShow = ShowAirship;
		NextCreate = AS_AirshipClass.CreateUI;
		CurrentHide ();
		
	}
	
	void ShowAirship()
	{
		AS_AirshipClass.instance.Show();
		CurHide = AS_AirshipClass.instance.Hide;
		CurDestory = AS_AirshipClass.DestroyUI;
	}

	
	
	public void AirshipMapButtonClick ()
	{
		HideAllSubBar();
		if (AS_AirshipMapClass.instance != null)
			return;

		NextShow = ShowAirshipMap;
		NextCreate = AS_AirshipMapClass.CreateUI;
		CurrentHide ();
		
	}
	
	void ShowAirshipMap()
	{
		AS_AirshipMapClass.instance.Show(0);
		CurHide = AS_AirshipMapClass.instance.Hide;
		CurDestory = AS_AirshipMapClass.DestroyUI;
	}



	
	/// <summary>
	/// NextShow takes no arguments, so the boss result is captured in a lambda and handed to Show
	/// when HideComplete runs it.
	/// </summary>
	public void AirshipWorldBossAttack (int bossID, int hp, int damage, bool win)
	{
		HideAllSubBar();
		if (AS_AirshipWorldBossAttackClass.instance != null)
			return;
		
		NextShow = () => ShowAirshipWorldBossAttack(bossID, hp, damage, win);
		NextCreate = AS_AirshipWorldBossAttackClass.CreateUI;
		CurrentHide ();
		
	}
	
	void ShowAirshipWorldBossAttack(int bossID, int hp, int damage, bool win)
	{
		AS_AirshipWorldBossAttackClass.instance.Show(bossID, hp, damage, win);
		CurHide = AS_AirshipWorldBossAttackClass.instance.Hide;
		CurDestory = AS_AirshipWorldBossAttackClass.DestroyUI;
	}




	
	/// <summary>
	/// Toggles the first sub-bar. Opening it closes the other bars and shows buttons 01 to 06
	/// always, 07 and 08 only when terrain skill exchange and character weapons are enabled, and 09
	/// never. The visible buttons are packed into a three-column grid, the bar slides in from a
	/// height that depends on the row count, and the tutorial gets Home(1).
	/// </summary>
	private void TeamButtonClick()
	{
		// A second tap closes the bar at once, without the slide that HideAllSubBar uses.
		if (SubBar1FadeInOut.gameObject.activeSelf)
		{
			SubBar1FadeInOut.gameObject.SetActive(false);
		}
		else
		{
			HideAllSubBar();
			// Index i controls button i+1. The global flags are read each time the bar opens, so a
			// changed setting shows on the next open.
			bool[] bMenus = new bool[]{true, true, true, true, true, true,
				AS_GlobalData.Instance.exchangeTerrainSkillUIEnabled,
				AS_GlobalData.Instance.charWeaponEnabled,
				false
			};
			Transform trButton = null;
			int iBtnCount = 0;
			for (int iLoop = 0; iLoop <= bMenus.Length; iLoop++)
			{
				trButton = transform.Find(string.Format("SecondButtonBar1/{0:D2} BasicButton", iLoop + 1));

				if (trButton != null) 
				{
					trButton.gameObject.SetActive(bMenus[iLoop]);
					if (bMenus[iLoop])
					{
						// Grid slot n sits at x = (n % 3 - 1) * 300 and y = 620 - 170 * (n / 3).
						// Example: slot 4 is at x 0, y 450, and slot 7 is at x 0, y 280.
						trButton.localPosition = new Vector3((iBtnCount % 3 - 1) * 300, 620 - 170 * (int)(iBtnCount / 3), 0);
						++iBtnCount;
					}
				}
			}

			SubBar1FadeInOut.gameObject.SetActive(true);
			// Converts the visible count to rows rounded up, then to the number of rows missing
			// from three. Example: 8 buttons make 3 rows with none missing, so the bar moves from
			// -530 to 0. 6 buttons make 2 rows with 1 missing, so it moves from -700 to -170,
			// leaving the bar 170 lower for each missing row.
			iBtnCount = (int)(iBtnCount / 3) + (((iBtnCount % 3) > 0) ? 1 : 0);
			iBtnCount = 3 - iBtnCount;
			SubBar1FadeInOut.MoveEffectV(-530.0f - 170.0f * iBtnCount, -170.0f * iBtnCount, 3000.0f, false);
			AS_TutorialClass.Home(1);
		}
	}

	/// <summary>
	/// Toggles the third sub-bar, which slides from -530 to 0. Its buttons are not rearranged here.
	/// </summary>
	private void CommunicationButtonClick()
	{

		if (SubBar3FadeInOut.gameObject.activeSelf)
		{
			SubBar3FadeInOut.gameObject.SetActive (false);
		}
		else
		{
			HideAllSubBar();
			SubBar3FadeInOut.gameObject.SetActive (true);
			SubBar3FadeInOut.MoveEffectV(-530, 0, 3000, false);

		}
		
	}
	



	
	
	/// <summary>
	/// Toggles the second sub-bar, laid out with the same three-column grid as the team bar. Button
	/// 02 is hidden on iPhone, button 05 is always hidden, and the bar always ends at 0 whatever
	/// the row count. Example: off iPhone, nine buttons fill three rows, and button 10 lands in
	/// slot 8 at x 300, y 280.
	/// </summary>
	private void OtherButtonClick()
	{
		if (SubBar2FadeInOut.gameObject.activeSelf)
		{
			SubBar2FadeInOut.gameObject.SetActive (false);
		}
		else
		{
			HideAllSubBar();
			SubBar2FadeInOut.gameObject.SetActive (true);
			SubBar2FadeInOut.MoveEffectV(-530, 0, 3000, false);
			// Index 1 is false only on iPhone, and index 4 is always false.
			bool[] bMenus = new bool[]{true, Application.platform != RuntimePlatform.IPhonePlayer, true, true, false,
				true, true, true, true, true
			};
			Transform trButton = null;
			int iBtnCount = 0;
			for (int iLoop = 0; iLoop <= bMenus.Length; iLoop++)
			{
				trButton = transform.Find(string.Format("SecondButtonBar2/{0:D2} BasicButton", iLoop + 1));
				
				if (trButton != null) 
				{
					trButton.gameObject.SetActive(bMenus[iLoop]);
					if (bMenus[iLoop])
					{
						trButton.localPosition = new Vector3((iBtnCount % 3 - 1) * 300, 620 - 170 * (int)(iBtnCount / 3), 0);
						++iBtnCount;
					}
				}
			}


			SubBar2FadeInOut.gameObject.SetActive(true);
			SubBar2FadeInOut.MoveEffectV(-530, 0, 3000, false);
		}
 
	}
	


	
	/// <summary>
	/// Starts the request that creates an inheritance code.
	/// </summary>
	public void SaveToGoogleClick()
	{
		DoCreateInheritnace ();
	}
	
	public void LoadFromGoogleClick()
	{
		InheritnaceButtonClick();
	}

	public void TestLoadState()
	{
	}

	public void DebugButtonClick() {
		ToBattleParty ();
	}

	/// <summary>
	/// Shows the connecting message and takes a new sequence number once. Timeout and parse-error
	/// retries re-enter at ClientCreateInheritanceCode, so they skip both steps.
	/// </summary>
	public void DoCreateInheritnace ()
	{
		AS_ConnectingMsgClass.Show ();
		AS_Client.NewSeqNo ();
		ClientCreateInheritanceCode ();
	}
	
	public void ClientCreateInheritanceCode ()
	{
		StartCoroutine(SendClientCreateInheritanceCode());
	}
	
	/// <summary>
	/// Sends a create-inheritance request with a random eight-digit password and an empty account
	/// email and name, then polls each frame for the reply. Random.Range with int arguments
	/// excludes its upper bound, so the password lies between 10000000 and 99999998. On success
	/// nothing further happens, and a failed result shows the server's prompt message.
	/// </summary>
	private IEnumerator SendClientCreateInheritanceCode()
	{
		AS_ClientCreateInheritanceCode command = new AS_ClientCreateInheritanceCode ();
		int password = UnityEngine.Random.Range(10000000, 99999999);
		string gpgsEmail = string.Empty;
		string gpgsName = string.Empty;

		command.Execute(password, gpgsEmail, gpgsName);
		
		do {
			yield return null;
			if (command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientCreateInheritanceCode);
				yield break;
			}
		} while( false == command.CheckReply());
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			AS_Log.Error ("Parse Reply Fail");
			AS_ConnectingMsgClass.Show ();
			AS_ConnectingMsgClass.ReConnecting (ClientCreateInheritanceCode);
			yield break;
		}
		
		if (command.result) {
		} else {
			AS_MessageDialogClass.Show(command.promptMsg);
		}
	}

	public void InheritnaceButtonClick ()
	{
		AS_Log.Log ("###: InheritnaceButtonClick");

	}

	/// <summary>
	/// Runs the same connecting-message and sequence-number steps as DoCreateInheritnace, for the
	/// use request.
	/// </summary>
	public void ProcUseInheritanceCode ()
	{
		AS_Log.Log ("###: ProcUseInheritanceCode");
		AS_ConnectingMsgClass.Show ();
		AS_Client.NewSeqNo ();
		ClientUseInheritanceCode ();
	}
	
	public void ClientUseInheritanceCode ()
	{
		AS_Log.Log ("###: ClientUseInheritanceCode");
		StartCoroutine(SendClientUseInheritanceCode());
	}

	/// <summary>
	/// Sends a use-inheritance request with a zero UID, code and password and an empty email and
	/// name. On success a dialog with the text ST.s(1302000) passes BackTitle as its callback,
	/// which loads the title scene. On failure the server's message is shown.
	/// </summary>
	private IEnumerator SendClientUseInheritanceCode()
	{
		AS_ClientUseInheritanceCode command = new AS_ClientUseInheritanceCode ();
		
		int newUID = 0;
		int inheritanceCode = 0;
		int password = 0;
		string gpgsEmail = string.Empty;
		string gpgsName = string.Empty;

		command.Execute(newUID, inheritanceCode, password, gpgsEmail, gpgsName);
		
		do {
			yield return null;
			if (command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientUseInheritanceCode);
				yield break;
			}
		} while( false == command.CheckReply());
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			AS_Log.Error ("Parse Reply Fail");
			AS_ConnectingMsgClass.Show ();
			AS_ConnectingMsgClass.ReConnecting (ClientUseInheritanceCode);
			yield break;
		}

		if (command.result) {
			AS_MessageDialogClass.Show (ST.s(1302000), null, BackTitle, false);
		} else {
			AS_MessageDialogClass.Show(command.promptMsg);
		}
	}

	/// <summary>
	/// Loads the scene named AS_TitleScene in place of the current one.
	/// </summary>
	public void BackTitle()
	{
		Application.LoadLevel("AS_TitleScene");
	}





}
