/*
 * Drives one shared top bar that shows a title and answers the back button, reached through the
 * static instance set in Awake. The static Show overloads pick one of four child layouts via Set
 * or SetBattle, store an optional callback, activate the object and slide it in with PopUp. Each
 * frame Update polls AS_BackButtonClass: in the back-bar, battle or plain back-bar layouts a press
 * runs the stored callback, and in the normal-title layout it goes home through
 * AS_MainButtonBarClass. Hide slides the bar out and Update deactivates it and drops the callback
 * once the slide ends, while HideImmid does both at once.
 */
using System;
using UnityEngine;

public class AS_BackBarClass : MonoBehaviour
{
    UIFadeInOut BackBarFadeInOut;

    private GameObject NormalTitle;
    private GameObject BackBarTitle;
    private GameObject BattleTitle;
    private GameObject BackBar;

    /// <summary>
    /// Anchor points under each title layout; a caller's title object is reparented onto one of
    /// these and centred.
    /// </summary>
    private GameObject TitleDummy;
    private GameObject TitleDummy2;
    private GameObject TitleDummy3;

    private GameObject BattleBarBG;

    private AS_BackButtonClass BackButtonChecker;

    private Action CallBack;

    /// <summary>
    /// True only between FadeOut and the end of its slide; while set, Update ignores back presses.
    /// </summary>
    private bool IsFadeOut;

    /// <summary>
    /// Static handle used by every static Show and Hide; they do nothing while it is null, before
    /// Awake or after OnDestroy.
    /// </summary>
    public static AS_BackBarClass instance;

    void Awake()
    {
        instance = this;

        BackBarFadeInOut = gameObject.GetComponent<UIFadeInOut>();

        NormalTitle = transform.Find("NormalTitle").gameObject;
        BackBarTitle = transform.Find("BackBarTitle").gameObject;
        BattleTitle = transform.Find("BattleTitle").gameObject;
        BackBar = transform.Find("BackBar").gameObject;

        TitleDummy = NormalTitle.transform.Find("TitleDummy").gameObject;
        TitleDummy2 = BackBarTitle.transform.Find("TitleDummy").gameObject;
        TitleDummy3 = BattleTitle.transform.Find("TitleDummy").gameObject;

        BattleBarBG = BattleTitle.transform.Find("BG").gameObject;

        BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
    }

    // Use this for initialization
    void Start()
    {
        // 開始時はきえてるものとする。
        this.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        instance = null;
    }

    // Update is called once per frame
    void Update()
    {
        // The fade-out check comes first so a press during the slide-out cannot fire the callback
        // or go home.
        if (IsFadeOut)
        {
            if (BackBarFadeInOut.IsMoveEnd())
            {
                IsFadeOut = false;
                CallBack = null;
                gameObject.SetActive(false);
            }
        }
        else if (BackBarTitle.activeSelf || BattleTitle.activeSelf || BackBar.activeSelf)
        {
            if (BackButtonChecker.IsBackButtonClick())
            {
                if (CallBack != null)
                {
                    CallBack();
                }
            }
        }
        else if (NormalTitle.activeSelf)
        {
            if (BackButtonChecker.IsBackButtonClick())
            {
                // The normal-title layout never holds a callback (Set(GameObject) clears it), so a
                // back press here goes home.
                AS_MainButtonBarClass.instance.ToHome();
            }
        }
    }

    public static void Show()
    {
        if (instance != null)
        {
            instance.gameObject.SetActive(true);
            instance.PopUp();
        }
    }

    public static void Show(Action callBack, GameObject title)
    {
        if (instance != null)
        {
            instance.Set(callBack, title);
            instance.gameObject.SetActive(true);
            instance.PopUp();
        }
    }
    public static void Show(GameObject title)
    {
        if (instance != null)
        {
            instance.Set(title);
            instance.gameObject.SetActive(true);
            instance.PopUp();
        }
    }
    public static void ShowBattle(Action callBack, GameObject title)
    {
		if (instance != null )
		{
			instance.SetBattle(callBack , title );
			instance.gameObject.SetActive(true);
			instance.PopUp();
		}
    }

    public static void Show(Action callBack)
    {
        if (instance != null)
        {
            instance.Set(callBack);
            instance.gameObject.SetActive(true);
            instance.PopUp();
        }
    }
    /// <summary>
    /// Does the same as Show(Action): plain back-bar layout with the given callback.
    /// </summary>
    public static void ShowBackButton(Action callBack)
    {
        if (instance != null)
        {
            instance.Set(callBack);
            instance.gameObject.SetActive(true);
            instance.PopUp();
        }
    }
    public static void Hide()
    {
        if (instance != null)
        {
            instance.FadeOut();
        }
    }
    /// <summary>
    /// Skips the slide and clears the callback at once, so no pending fade-out remains to finish.
    /// </summary>
    public static void HideImmid()
    {
        if (instance != null)
        {
            instance.CallBack = null;
            instance.gameObject.SetActive(false);
        }
    }
	
    /// <summary>
    /// Slides the bar off without setting IsFadeOut, so the object stays active and the stored
    /// callback is kept.
    /// </summary>
    public static void HideTemp()
    {
        if (instance != null)
        {
			instance.BackBarFadeInOut.MoveEffect(0f , -700f , UIFadeInOut.DefSpeed , false );
        }
    }
    /// <summary>
    /// Hide runs before the callback, so a Show made inside the callback resets IsFadeOut through
    /// Set and overrides this fade-out.
    /// </summary>
    public void BackButtonClick()
    {
        Hide();
        if (CallBack != null)
            CallBack();
        else
        {
            AS_MainButtonBarClass.instance.ToHome();
        }
    }

    public void Set(Action callBack, GameObject title)
    {
        title.SetActive(true);
        // Reparenting under the anchor and zeroing localPosition centres the title inside the
        // chosen layout.
        title.transform.parent = TitleDummy2.transform;
        title.transform.localPosition = new Vector3(0f , 0f , 0f );

        NormalTitle.SetActive(false);
        BackBarTitle.SetActive(true);
        BattleTitle.SetActive(false);
        BackBar.SetActive(false);

        IsFadeOut = false;
        CallBack = callBack;
    }
    public void Set(GameObject title)
    {
        title.SetActive(true);
        title.transform.parent = TitleDummy.transform;
        title.transform.localPosition = new Vector3(0f , 0f , 0f );

        NormalTitle.SetActive(true);
        BackBarTitle.SetActive(false);
        BattleTitle.SetActive(false);
        BackBar.SetActive(false);

        IsFadeOut = false;
        CallBack = null;
    }
    /// <summary>
    /// A null title is allowed here only; it leaves the title area empty and also hides the battle
    /// background.
    /// </summary>
    public void SetBattle(Action callBack, GameObject title)
    {
		if ( title != null )
		{
	        title.SetActive(true);
	        title.transform.parent = TitleDummy3.transform;
	        title.transform.localPosition = new Vector3(0f , 0f , 0f );
		}
		BattleBarBG.SetActive( title != null );

        NormalTitle.SetActive(false);
        BackBarTitle.SetActive(false);
        BattleTitle.SetActive(true);

        BackBar.SetActive(false);
        IsFadeOut = false;
        CallBack = callBack;
    }
    public void Set(Action callBack)
    {
		// Switches off the battle background explicitly because BattleTitle is hidden but its BG
		// state would otherwise persist.
		BattleBarBG.SetActive( false );

        NormalTitle.SetActive(false);
        BackBarTitle.SetActive(false);
        BattleTitle.SetActive(false);

        BackBar.SetActive(true);
        IsFadeOut = false;
        CallBack = callBack;
    }

    public void PopUp()
    {
        gameObject.SetActive(true);
        // Starts off-screen at -700 and moves to 0; FadeOut runs the same travel in reverse.
        BackBarFadeInOut.MoveEffect(-700f, 0, UIFadeInOut.DefSpeed, true);
    }

    public void FadeOut()
    {
        IsFadeOut = true;
        BackBarFadeInOut.MoveEffect(0, -700, UIFadeInOut.DefSpeed, false);

    }

    /// <summary>
    /// Lets callers tell whether a back press would run a callback rather than go home.
    /// </summary>
    public bool HaveCallBack()
    {
        return (CallBack != null);
    }
}
