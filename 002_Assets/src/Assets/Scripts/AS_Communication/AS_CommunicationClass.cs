/*
 * Runs a panel of outbound link buttons and sets up the Facebook SDK. Awake stores the instance,
 * chooses which of five buttons to show from the localization setting and stacks the visible ones
 * 230 units apart, then disables the component until FB.Init calls SetInit. Start loads the
 * localized sprite collection, sets the title and banner sprites, and slides the visible buttons
 * in one by one. Hide slides them out, waits for the first button to finish, deactivates the layer
 * and reports to AS_MainButtonBarClass. Each link button opens a URL from ST.sys, most after a
 * confirm dialog.
 */
using UnityEngine;
using System.Collections;
using System;
using Facebook.Unity;

public class AS_CommunicationClass : MonoBehaviour
{
    public GameObject CommunicationLayer;

    GameObject TitleLayer;
    public tk2dSpriteCollectionData Collection;

    WWW wwwCollection = null;

    /// <summary>
    /// Slot order matches the layout array in Awake and the order in which buttons slide in and
    /// out.
    /// </summary>
    UIFadeInOut[] CommFadeInOut = new UIFadeInOut[5];
    
    bool WaitHide = false;

    tk2dSpriteCollectionData CollectionData = null;

    public static AS_CommunicationClass instance = null;

    // Use this for initialization
    void Awake()
    {
        instance = this;

        TitleLayer = CommunicationLayer.transform.Find("Title").gameObject;

        CommFadeInOut[0] = CommunicationLayer.transform.Find("ObmeRoButton").GetComponent<UIFadeInOut>();
        CommFadeInOut[1] = CommunicationLayer.transform.Find("GamrButton").GetComponent<UIFadeInOut>();
        CommFadeInOut[2] = CommunicationLayer.transform.Find("WikiButton").GetComponent<UIFadeInOut>();
        CommFadeInOut[3] = CommunicationLayer.transform.Find("FbButton").GetComponent<UIFadeInOut>();
        CommFadeInOut[4] = CommunicationLayer.transform.Find("TwtButton").GetComponent<UIFadeInOut>();

        // Initialize with localization
        bool[] layout = new bool[5] { true, false, false, false, false };
        switch(AS_ProjectSetting.Instance.localization)
        {
            case AS_Localization.__Tw:
                layout[1] = layout[2] = layout[3] = true;   // Gamer, Wiki, Facebook
                break;
            case AS_Localization.__En:
                layout[2] = layout[4] = true;               // Wiki, Twitter
                break;
        }

        // Update count & position - by visible object only
        int show_idx = 0;
        // show_idx counts only visible buttons, so there are no gaps: with three shown buttons the
        // y values are -600, -830 and -1060.
        for (int k = 0; k < layout.Length; ++k)
        {
            CommFadeInOut[k].gameObject.SetActive(layout[k]);
            if(layout[k])       // Is visible
            {
                CommFadeInOut[k].transform.localPosition = new Vector3(1100, -600 - 230 * show_idx, 0);
                ++show_idx;
            }
        }

        // The component stays disabled until the SDK calls SetInit back.
        this.enabled = false;
        FB.Init(SetInit, OnHideUnity);
    }
    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    private IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(CommunicationLayer, AS_Define.GetLocalizationPath() + "/UI/CommunicationTextSpriteCollection");
        while (!loader.Loaded)
            yield return null;
        CollectionData = loader.Data;
        loader.Reset();

        if (CollectionData != null)
        {
            TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "WebPage_title");
            CommunicationLayer.transform.Find("ObmeRoButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(CollectionData, "sitebanner_official");
            CommunicationLayer.transform.Find("FbButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(CollectionData, "sitebanner_officialFB");
            CommunicationLayer.transform.Find("GamrButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(CollectionData, "sitebanner_Gamercomtw");
            CommunicationLayer.transform.Find("WikiButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(CollectionData, "sitebanner_WIKI");
            CommunicationLayer.transform.Find("TwtButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(CollectionData, "Twitter_official");
        }

        // Visible buttons start 0.1 s apart; hidden ones are skipped without a delay.
        for (int i = 0; i < CommFadeInOut.Length; i++)
        {
            if (CommFadeInOut[i].gameObject.activeSelf == true)
            {
                CommFadeInOut[i].MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    void OnDestroy()
    {
        if( wwwCollection != null )
        {
            wwwCollection.Dispose();
        }
        wwwCollection = null;
        instance = null;
    }

    /// <summary>
    /// instance is not set here; it depends on the new object's Awake.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            var itemUI = Resources.Load("UIPrefabs/CommunicationLayer", typeof(GameObject)) as GameObject;
            var itemObj = (GameObject)Instantiate(itemUI);

            // The parent is found by name, so this throws if no object named that way exists in
            // the scene.
            itemObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
            itemObj.transform.localPosition = itemUI.transform.localPosition;

            itemObj.SetActive(false);
        }
    }
    public static void DestroyUI()
    {
        if (instance != null)
        {
            GameObject.Destroy(instance.CommunicationLayer);
            instance = null;
        }
    }

    public void Show()
    {
        AS_BackBarClass.Show(TitleLayer);

        CommunicationLayer.SetActive(true);
    }

    public void Hide()
    {
        AS_BackBarClass.Hide();

        // The flag makes repeated Hide calls start only one hide coroutine.
        if (WaitHide == false)
        {
            WaitHide = true;
            StartCoroutine(ShowHide());
        }
    }

    IEnumerator ShowHide()
    {
        for (int i = 0; i < CommFadeInOut.Length; i++)
        {
            if (CommFadeInOut[i].gameObject.activeSelf == true)
            {
                CommFadeInOut[i].MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
                yield return new WaitForSeconds(0.1f);
            }
        }

        // Waits on button 0 because Awake always shows it and it is the first to move.
        do {
            yield return null;
        } while ( false == CommFadeInOut[0].IsMoveEnd());
		
        // TitleLayer goes back under CommunicationLayer before hiding, so it is deactivated and
        // destroyed together with the layer.
        TitleLayer.transform.parent = CommunicationLayer.transform;
        TitleLayer.SetActive(false);

        CommunicationLayer.SetActive(false);

        AS_MainButtonBarClass.instance.HideComplete();
    }

    void SetInit()
    {
        AS_Log.Log("SetInit");
        this.enabled = true; // "this" refers to the calling object

        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            AS_Log.Log("Already logged in");
            OnLoggedIn();
        }
    }

    void OnHideUnity(bool isGameShown)
    {
        AS_Log.Log("OnHideUnity");

        // Game time is frozen while the SDK reports the game hidden and restored when it is shown.
        if (isGameShown == false)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    void LoginCallback(ILoginResult result)
    {
        // An error is logged in preference to the raw result; the login check below runs either
        // way.
        if (!String.IsNullOrEmpty(result.Error))
        {
            AS_Log.Log("LoginCallback Error Response:\n" + result.Error);
        }
        else if (!String.IsNullOrEmpty(result.RawResult))
        {
            AS_Log.Log("LoginCallback Success Response:\n" + result.RawResult);
        }

        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            OnLoggedIn();
        }
    }

    void OnLoggedIn()
    {
        AS_Log.Log("Logged in. ID: " + AccessToken.CurrentAccessToken.UserId);
    }

    public void FbButton()
    {
        AS_MessageDialogClass.Show(ST.sys(932), () => {
            Application.OpenURL(ST.sys(545));
        });
    }
    public void GpButton()
    {
    }
    public void TwtButton()
    {
        Application.OpenURL(ST.sys(540));
    }

    public void HomePageButton()
    {
        AS_MessageDialogClass.Show(ST.sys(931), () => {
        // The player's UID is appended as an id query parameter.
        Application.OpenURL(ST.sys(538) + "?id=" + AS_GlobalData.Instance.playerData.UID);
        });
    }

    public void GRTWButton()
    {
        AS_MessageDialogClass.Show(ST.sys(935), () => {
        Application.OpenURL(ST.sys(544));
        });
    }

    public void WikiButton()
    {
        AS_MessageDialogClass.Show(ST.sys(936), () => {
        Application.OpenURL(ST.sys(539));
        });
    }
}
