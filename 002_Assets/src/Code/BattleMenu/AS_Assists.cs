/*
 * Shows the assist-selection list in the battle menu: a scrollable column of buttons built from
 * AS_GlobalData.Instance.assistData, plus an optional no-assist entry. CreateUI instantiates the
 * prefab once, fits the scroll area to the screen height and leaves it inactive. Show activates
 * it, waits for the localized sprite collection and builds the list. Hide slides it out and hands
 * control back through AS_MainButtonBarClass. Picking a button writes the choice into
 * AS_GlobalData.Instance.curAssist before moving to party selection, and the refresh button asks
 * the server for a new list, then rebuilds the pooled buttons.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System;

public class AS_AssistsClass : MonoBehaviour
{
	/// <summary>
	/// Set by the caller before Show; it decides whether the back button returns to party selection
	/// or to the battle entrance.
	/// </summary>
	public static bool FromParty = false;

    public GameObject AssistsLayer;
    public GameObject TitleLayer;
    public Action ReturnCallBack;

    private GameObject AssistsList;
    private UIFadeInOut AssistsFadeInOut;
    private tk2dUIScrollableArea ScrollAreaClass;
    private GameObject Dummy;
    private GameObject Empty;
	
	/// <summary>
	/// True while a refresh request runs and for 1.75 seconds after it, so repeated taps on the
	/// refresh button are ignored.
	/// </summary>
	private bool waitRef;
	private bool	EmptyAssist;
	
	/// <summary>
	/// Guards Hide so that a second call during the slide-out does not start another one.
	/// </summary>
	private bool WaitFade;
	
	private tk2dSpriteCollectionData	CollectionData;
    /// <summary>
    /// Pool of list buttons cloned from Dummy. It only grows; surplus entries are deactivated, not
    /// destroyed.
    /// </summary>
    private List<AS_FriendButtonClass> AssistButtonClass = new List<AS_FriendButtonClass>();

    public static AS_AssistsClass instance;
    void Awake()
    {
        instance = this;
        TitleLayer = AssistsLayer.transform.Find("Title").gameObject;
        AssistsList = AssistsLayer.transform.Find("ScrollableArea").gameObject;
        ScrollAreaClass = AssistsList.GetComponent<tk2dUIScrollableArea>();
        Dummy = ScrollAreaClass.contentContainer.transform.Find("Dummy").gameObject;
        Empty = ScrollAreaClass.contentContainer.transform.Find("Empty").gameObject;
        AssistsFadeInOut = ScrollAreaClass.gameObject.GetComponent<UIFadeInOut>();		
    }

	void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}
	
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass	loader;
		
		loader = AS_AssetsBundleCollectionDataClass.Load( AssistsLayer, AS_Define.GetLocalizationPath() + "/UI/AssistTextSpriteCollection", false );
		
		// CollectionData stays null until this loop ends, and cdBuildeList waits on that.
		while( loader.Loaded == false )
			yield return null;
		
		this.CollectionData = loader.Data;
		loader.Reset();
		
		if( this.CollectionData != null )
		{
			this.TitleLayer.GetComponent<tk2dSprite>().SetSprite( this.CollectionData , "selectassist_title" );			
			AS_EditorSetSprite.SetSprite( this.AssistsLayer, "RefButton/ButtonGraphic/Text", this.CollectionData , "text_reflesh2" );
			
			// TravelerFriend
			Transform	Obj = this.AssistsLayer.transform.Find( "ScrollableArea/Content/Dummy/ButtonGraphic" );
			// The Dummy template gets the traveler and friend labels here, so every button cloned
			// from it afterwards carries them.
			AS_EditorSetSprite.SetSprite( Obj.gameObject, "StateT", this.CollectionData , "TRAVELER" );
			AS_EditorSetSprite.SetSprite( Obj.gameObject, "StateF", this.CollectionData , "FRIEND" );
		}
	}

	void OnDestroy()
	{
		instance = null;
	}
		
    public static void CreateUI()
    {
        if (instance != null)
            return;
        
        GameObject Prefab = Resources.Load("UIPrefabs/AssistLayer", typeof(GameObject)) as GameObject;
        GameObject newUI = (GameObject)Instantiate(Prefab);
        newUI.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
        newUI.transform.localPosition = Prefab.transform.localPosition;

        // Relies on Awake of the new object having set instance during the Instantiate above.
        instance.calcListLayerSize();

        newUI.SetActive(false);
    }
    public static void DestroyUI()
    {
        if (instance == null)
            return;

        Destroy(instance.AssistsLayer);
        instance = null;
    }


    /// <summary>
    /// Fits the scroll area, its collider, the refresh button and the scroll bar to the UI height
    /// sh. With sh = 1920 the bottom mask sits at y = -1.76, a visible length of 1.76. With sh =
    /// 1620 it is -1.76 + 300 * 0.001 = -1.46, a length of 1.46.
    /// </summary>
    void calcListLayerSize()
    {
        int sh = ScreenCmd.HightUI();
        
		Transform	Obj;
		Vector3		size;
		BoxCollider	bc;
		
        Obj = AssistsLayer.transform.Find("ScrollableArea/Masks/BottomMask");
        size = Obj.localPosition;
        size.y = -1.76f - (1920 - sh) * (-0.3f) / 300f;
        Obj.localPosition = size;
        ScrollAreaClass.VisibleAreaLength = Math.Abs(size.y);

        bc = ScrollAreaClass.GetComponent<BoxCollider>();
        size = bc.size;
        size.y = ScrollAreaClass.VisibleAreaLength;
        bc.size = size;

        size = bc.center;
        // Centering at minus half the height makes the collider extend downward from the top of
        // the area, down to the bottom mask.
        size.y = bc.size.y * -0.5f;
        bc.center = size;

        size = AssistsList.transform.localPosition;
        // Pins elements near the top edge: for sh = 1920 the list sits at y = 980, the refresh
        // button at 870 and the scroll bar at 760.
        size.y = sh * 0.5f + 20;
        AssistsList.transform.localPosition = size;

        size = AssistsLayer.transform.Find("RefButton").localPosition;
        size.y = sh * 0.5f - 90;
        AssistsLayer.transform.Find("RefButton").localPosition = size;

        if (ScrollAreaClass.scrollBar != null)
        {
            size = ScrollAreaClass.scrollBar.transform.localPosition;
            size.y = sh * 0.5f - 200;
            ScrollAreaClass.scrollBar.transform.localPosition = size;

            // The bar is 0.27 shorter than the visible area, 1.49 for sh = 1920, and its
            // background sprite height is that length times 1000.
            ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength - 0.05f - 0.22f;

            tk2dSlicedSprite spr = ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();

            Vector2 dimensions = spr.dimensions;
            dimensions.y = ScrollAreaClass.scrollBar.scrollBarLength * 1000;
            spr.dimensions = dimensions;

            bc = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
            size = bc.size;
            size.y = ScrollAreaClass.scrollBar.scrollBarLength;
            bc.size = size;

            size = bc.center;
            size.y = bc.size.y * -0.5f;
            bc.center = size;
        }
    }


	public void ShowWithEmptyAssist()
	{
		// In BuildeList, EmptyAssist decides whether the no-assist entry is shown.
		this.EmptyAssist = true;
		Show();
	}
	
    public void Show()
    {
    	AS_TopBarClass.instance.gameObject.SetActive(false);
    	AS_BackBarClass.ShowBattle( BackButton , this.TitleLayer );
    	
		GameObject	Obj = AssistsLayer.transform.Find ("RefButton").gameObject;
		// Pushes the refresh button 1000 units right before cdBuildeList starts its slide from
		// 800.1 to 325.
		Obj.transform.localPosition += new Vector3( 1000.0f, 0.0f, 0.0f );
        AS_TutorialClass.Quest(3);
        AssistsLayer.SetActive(true);
		StartCoroutine( cdBuildeList() );
    }
    /// <summary>
    /// Waits for the sprite collection so the buttons are built with their localized sprites.
    /// </summary>
    private IEnumerator cdBuildeList()
    {	
		// 1. 로딩 Sprite 정보 나옴.
		while( this.CollectionData == null )
			yield return null;
		
		AssistsLayer.transform.Find ("RefButton").GetComponent<UIFadeInOut>().MoveEffect( 800.1f , 325.0f, 3000f, false);
		BuildeList();
		yield break;
    }
    public void Hide()
    {
		if( WaitFade == false )
		{
	        WaitFade = true;
		    StartCoroutine( HideEffect() );
		}
    }
    private IEnumerator HideEffect()
    {
		// The title is taken back under this object before it is hidden, because Show handed it to
		// AS_BackBarClass.ShowBattle.
		TitleLayer.transform.parent = this.transform;
		TitleLayer.SetActive(false);
		
        AS_BackBarClass.Hide();
        AssistsFadeInOut.MoveEffect(-505.0f, -1605f, UIFadeInOut.DefSpeed, false);
		AssistsLayer.transform.Find ("RefButton").GetComponent<UIFadeInOut>().MoveEffect( 325.1f , 800.0f, 3000f, false);
		
		// Deactivation and HideComplete wait until the list's slide ends, so the slide is not cut
		// short.
		while( AssistsFadeInOut.IsMoveEnd() == false )
			yield return null;
        
		WaitFade = false;
        AS_TopBarClass.instance.Show();
        AssistsLayer.SetActive(false);
        AS_MainButtonBarClass.instance.HideComplete();
    }
    public void BackButton()
    {
    	// SelectParty?에서 호출 됐을때는 그리로 돌려줘야 합니다.
		if( FromParty == true )
		{
			AS_MainButtonBarClass.instance.ToBattleParty();
		}
		else
		{		
			AS_MainButtonBarClass.instance.ToBattleEntrance();
		}
    }

    /// <summary>
    /// Fills the pool from assistData in order. It skips null entries and those with UID 0, and
    /// during the tutorial also those whose leader ID is 0.
    /// </summary>
    private void BuildeList()
    {
        int cnt = 0;

        foreach (AS_AssistData assist in AS_GlobalData.Instance.assistData)
        {
            if (assist == null || assist.data.UID == 0)
                continue;

            if(AS_TutorialClass.Quest() && assist.data.leaderChar.ID == 0)
                continue;
            
            // The pool is extended only when more rows are needed than ever before; earlier
            // buttons are reused with new data.
            if (cnt >= AssistButtonClass.Count)
            {
                GameObject pObj = Instantiate(Dummy) as GameObject;
                AssistButtonClass.Add(pObj.GetComponent<AS_FriendButtonClass>());
            }

            AssistButtonClass[cnt].gameObject.SetActive(true);
            AssistButtonClass[cnt].SetInfo(assist.data, assist.leaderChar2, assist.friend, true, assist.pointAdd,gameObject );
            AssistButtonClass[cnt].transform.parent = Dummy.transform.parent;
            AssistButtonClass[cnt].transform.localScale = Dummy.transform.localScale;

            // Rows stack downward from Dummy, 0.295 apart with player titles enabled and 0.21
            // apart without. The third row (cnt = 2) sits 0.59 or 0.42 below Dummy.
            Vector3 pos = Dummy.transform.localPosition;
            pos.x = 1.1f;
            if (AS_GlobalData.Instance.PlayerTitleEnabled)
                pos.y -= 0.295f * cnt;
            else
                pos.y -= 0.21f * cnt;
            AssistButtonClass[cnt].transform.localPosition = pos;

            cnt++;
        }

        // The empty entry goes below the last row, always with 0.21 spacing, whatever the title
        // setting.
        Empty.SetActive(this.EmptyAssist);
        if (Empty.activeSelf)
        {
            Vector3 pos = Empty.transform.localPosition;
            pos.x = 0;
            pos.y = -0.33f - 0.21f * cnt;
            Empty.transform.localPosition = pos;
            Empty.transform.Find("ButtonGraphic/Name").GetComponent<TextMesh>().text = ST.sys(202);
        }

        for (int i = cnt ; i < AssistButtonClass.Count; i++)
        {
            if (AssistButtonClass[i] != null)
                AssistButtonClass[i].gameObject.SetActive(false);
        }
        // Adds one row so the content leaves room after the last entry. With 3 assists and titles
        // off, cnt becomes 4 and the length is |-0.33 - 0.84| + 0.05 = 1.22.
        cnt++;
        
        if(AS_GlobalData.Instance.PlayerTitleEnabled)
            ScrollAreaClass.ContentLength = Mathf.Abs(-0.33f - 0.295f * cnt) + 0.05f;
        else
            ScrollAreaClass.ContentLength = Mathf.Abs(-0.33f - 0.21f * cnt) + 0.05f;

        Vector3 contentpos = ScrollAreaClass.contentContainer.transform.localPosition;
        // Scrolls back to the top on every rebuild.
        contentpos.y = 0;
        ScrollAreaClass.contentContainer.transform.localPosition = contentpos;

        StartCoroutine(ListFadeIn());
    }
    IEnumerator ListFadeIn()
    {
        for (int i = 0; i < AssistButtonClass.Count; i++)
        {
            // The first 12 buttons slide in one after another, 0.05 seconds apart; the rest start
            // at once.
            if (i < 12)
            {
                AssistButtonClass[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0.0f, 3000f, false);
                yield return new WaitForSeconds(0.05f);
            }
            else 
                AssistButtonClass[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0.0f, 3000f, false);
        }
    }
    public void Select(AS_FriendData data, AS_CharData leader2, bool friend, int slot)
    {
        if (AS_GlobalData.Instance.curAssist == null)
            AS_GlobalData.Instance.curAssist = new AS_AssistData();

        AS_GlobalData.Instance.curAssist.friend = friend;
        AS_GlobalData.Instance.curAssist.data = data;
        AS_GlobalData.Instance.curAssist.leaderChar2 = leader2;
        // A leader UID of 0 resets the slot to 0; otherwise the passed slot is kept.
        AS_GlobalData.Instance.assistLeaderSelect = AS_GlobalData.Instance.curAssist.leaderChar2.UID == 0 ? 0 : slot;
        AS_MainButtonBarClass.instance.ToBattleParty();
    }
    public void NoAssistClick()
    {
        // A null curAssist records that the party goes into battle without an assist.
        AS_GlobalData.Instance.curAssist = null;
        AS_MainButtonBarClass.instance.ToBattleParty();
    }
	
	/* Recalculate ReCalculate*/
	public void RefButton()
	{
		if( waitRef == true )
			return;

        ClientGetQuestAssist();
	}
	
	public void ClientGetQuestAssist()
	{
		waitRef = true;

        AS_ConnectingMsgClass.Show();
        
        StartCoroutine(SendClientGetQuestAssist());
    }

    IEnumerator SendClientGetQuestAssist()
    {
        AS_ClientGetQuestAssist Command = new AS_ClientGetQuestAssist();
		Command.Execute();
		
		do
		{
			yield return null;
			if( Command.IsTimeout() )
			{
				// On timeout the coroutine ends with waitRef still true; the reconnect prompt is
				// given ClientGetQuestAssist, which starts a fresh request.
				AS_ConnectingMsgClass.ReConnecting( ClientGetQuestAssist , null );
				yield break;
			}
		}while( Command.CheckReply() == false );
		
		AS_ConnectingMsgClass.hide();
		
        if( Command.ParseError() )
        {
        	AS_Log.Error( "Parse Reply Fail" );			
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientGetQuestAssist , null );
            yield break;
        }

        if (Command.result == true)
        {
            // Visible buttons slide out before the rebuild. All share the same speed, and only the
            // first button's slide is awaited.
            for (int i = 0; i < AssistButtonClass.Count; i++)
            {
                if (AssistButtonClass[i].gameObject.activeSelf)
                    AssistButtonClass[i].GetComponent<UIFadeInOut>().MoveEffect(0.0f, 1.1f, 3000f, false);
            }

            if (AssistButtonClass.Count > 0 && AssistButtonClass[0].gameObject.activeSelf)
            {
                UIFadeInOut fade = AssistButtonClass[0].GetComponent<UIFadeInOut>();
                while (fade.IsMoveEnd() == false)
                    yield return null;
            }

            BuildeList();
        }
        else
        {
            AS_Log.Error("AS_ClientGetQuestAssist Fail");
        }

        // The cooldown runs after both a true and a false result before refresh is allowed again.
        yield return new WaitForSeconds(1.75f);
        waitRef = false;
    }
	/* Recalculate ReCalculate*/
}
