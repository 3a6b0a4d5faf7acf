/*
 * Shows a paged strip of promotional banners whose entries come from AS_BannerTable. CreateUI
 * instantiates the layer inactive, Awake records the singleton and caches child objects, and Show
 * activates it and starts a two-pass load. LoadImage downloads any missing image files into
 * persistentDataPath/Image. LoadBanner then filters the entries again, builds one scroll page per
 * shown banner from those cached files, and slides the layer in. A tap on a page goes through
 * AS_BannerCommandClass.Cmd, with the current page id used as the banner table index.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


public class AS_BannerClass : MonoBehaviour
{
    UIFadeInOut BannerFadeInOut;

    private GameObject ScrollAreaLayer;
    private ScrollAreaPage BannerScrollArea;

    private GameObject BannerDummy;

    public static AS_BannerClass instance;

    // Use this for initialization
    void Awake()
    {
        // The static instance is what CreateUI and DestroyUI test, so only one layer exists at a
        // time.
        instance = this;

        ScrollAreaLayer = transform.Find("ScrollAreaPage").gameObject;
        BannerScrollArea = ScrollAreaLayer.GetComponent<ScrollAreaPage>();
        BannerFadeInOut = gameObject.GetComponent<UIFadeInOut>();

        BannerDummy = transform.Find("ScrollAreaPage/Dummy").gameObject;
    }

    void OnDestroy()
    {
        instance = null;
    }
    /// <summary>
    /// Does nothing if a layer already exists. The new copy starts inactive until Show is called.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject DialogRoot = Resources.Load("UIPrefabs/BannerLayer", typeof(GameObject)) as GameObject;
            GameObject DialogGO = (GameObject)UnityEngine.Object.Instantiate(DialogRoot);

            // Keeps the prefab's own local position under the main UI camera's lower-center
            // anchor.
            DialogGO.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (LowerCenter)").transform;
            DialogGO.transform.localPosition = DialogRoot.transform.localPosition;

            DialogGO.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if( instance != null )
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }
    public void Show()
    {
        gameObject.SetActive(true);
        // The scroll area stays hidden until LoadBanner knows whether any banner passed its
        // filters.
        ScrollAreaLayer.SetActive(false);
        ClientLoadImage();
    }

    public void Hide()
    {
        BannerFadeInOut.MoveEffectV(0f, -500f, 5000f, false);
    }

    void BannerClick()
    {
        // Page ids are set in LoadBanner to the banner's index in BannerList, so the current page
        // id selects the matching table entry.
        AS_BannerCommandClass.Cmd(AS_BannerTable.instance.BannerList[ BannerScrollArea.GetCurPageID() ].Type, AS_BannerTable.instance.BannerList[ BannerScrollArea.GetCurPageID() ].value, AS_BannerTable.instance.BannerList[ BannerScrollArea.GetCurPageID() ].valueStr);
    }

    void ClientLoadImage()
    {
        StartCoroutine(LoadImage());
    }

    /// <summary>
    /// Pass one. It fetches each missing image for banners that apply to this platform, are marked
    /// valid and have not ended. A timeout or a parse error hands ClientLoadImage to the reconnect
    /// prompt and stops. Because files already on disk are skipped, a retry only fetches what is
    /// still missing. After the scan, LoadBanner starts as a separate coroutine.
    /// </summary>
    IEnumerator LoadImage()
    {
        // Local clock minus the server offset in seconds. An offset of 30 makes TimeNow 30 seconds
        // earlier than the device time.
        DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);

        for (int i = 0; i < AS_BannerTable.instance.BannerList.Count; ++i)
        {
            AS_BannerDefine data = AS_BannerTable.instance.BannerList[i];

            // Platform 2 means iPhone only and 1 means Android only. Any other value applies to
            // every platform.
            if ((data.platform == 2 && Application.platform != RuntimePlatform.IPhonePlayer) ||
                (data.platform == 1 && Application.platform != RuntimePlatform.Android))
            {
                continue;
            }

            if (data.imageValid == false)
            {
                continue;
            }
            string url = Application.persistentDataPath + "/Image/" + data.name;

            DateTime ed;
            // If parsing fails, ed keeps DateTime.MinValue, which is always earlier than TimeNow,
            // so the entry is skipped.
            DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);
            if (ed < TimeNow)
            {
                continue;
            }

            // 表示開始時間を過ぎたかをチェック
            DateTime st;
            DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out st);
            // 開始時間判定は一時間待つ
            st = st.AddSeconds(-3600);
            // The start time is moved one hour earlier, so a banner that starts at 10:00 has its
            // image fetched from 09:00 and is ready when LoadBanner shows it.
            if (TimeNow < st)
            {
                continue;
            }

            if (!File.Exists(url))
            {
                // 接続中表示
                AS_ConnectingMsgClass.Show();

                AS_ClientImageLoader command = new AS_ClientImageLoader();
                command.Execute(data.name);
                // The loop always yields at least one frame before the first reply check.
                do
                {
                    yield return null;

                    if (command.IsTimeout() == true)
                    {
                        AS_ConnectingMsgClass.ReConnecting(ClientLoadImage, null);
                        yield break;
                    }
                }
                while (command.CheckReply() == false);

                AS_ConnectingMsgClass.hide();

                // A reply that arrived but could not be parsed also restarts the whole scan
                // through the reconnect prompt.
                if (command.ParseError() == true)
                {
                    AS_Log.Error("Parse Reply Fail");
                    AS_ConnectingMsgClass.Show();

                    AS_ConnectingMsgClass.ReConnecting(ClientLoadImage, null);
                    yield break;
                }
            }
        }
        // 再読み込みする
        StartCoroutine(LoadBanner());
    }

    /// <summary>
    /// Pass two. It clears the pages and re-applies the platform and valid checks, then the weekday
    /// rule and the exact start and end window with no one-hour lead. Each banner that passes gets
    /// a clone of the Dummy child with its texture loaded from the cached file. A missing or
    /// unreadable file destroys that clone and skips the banner.
    /// </summary>
    IEnumerator LoadBanner()
    {
		bool haveBanner = false;
        if (AS_BannerTable.instance.BannerList.Count > 0)
        {
            BannerScrollArea.ClearObject();
            BannerScrollArea.ButtonCallBack = BannerClick;
            DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);

            for (int i = 0; i < AS_BannerTable.instance.BannerList.Count; ++i)
            {
                AS_BannerDefine data = AS_BannerTable.instance.BannerList[i];

                if ((data.platform == 2 && Application.platform != RuntimePlatform.IPhonePlayer) ||
                    (data.platform == 1 && Application.platform != RuntimePlatform.Android))
                {
                    continue;
                }

                if (data.imageValid == false)
                {
                    continue;
                }
                // When weekNumber is positive, the banner's weeklyRepeat rule decides. Otherwise
                // the single week field is used, with a value below zero meaning every day.
                int weekday = AS_GlobalData.Instance.weekDay;
                int weeknum = AS_GlobalData.Instance.weekNumber;

                if (weeknum > 0)
                {
                    if (!data.weeklyRepeat.IsTargetedWeekday(weeknum, weekday))
                    {
                        continue;
                    }
                }
                else
                {
                    Debug.LogError("AS_BannerClass using old [week] attribute!");
                    if (data.week >= 0)
                    {
                        // Compared with DayOfWeek, where 0 is Sunday and 6 is Saturday.
                        if (data.week != (int)TimeNow.DayOfWeek)
                        {
                            continue;
                        }
                    }
                }

                // 表示開始時間を過ぎたかをチェック
                DateTime st;
                // An unparsable start leaves MinValue, so that entry passes the start check. An
                // unparsable end leaves MinValue and fails the end check.
                DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out st);
                if (TimeNow < st)
                {
                    continue;
                }

                //表示終了時間を過ぎたかをチェック
                DateTime ed;
                DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);
                if (TimeNow > ed)
                {
                    continue;
                }

                // This is set before the image loads, so a banner whose image then fails still
                // makes the scroll area visible.
                haveBanner = true;

                GameObject DialogGO = (GameObject)UnityEngine.Object.Instantiate(BannerDummy);
                MeshRenderer MeshBanner = DialogGO.transform.Find("Texture").GetComponent<MeshRenderer>();
                MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

                DialogGO.name = data.name;


                DialogGO.SetActive(true);
                string path = Application.persistentDataPath + "/Image/" + data.name;

                // In the Unity editor, unless the debug download flag is set, the file is read
                // synchronously. Every other case goes through WWW with a file URL.
                if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle &&
                    (Application.platform == RuntimePlatform.WindowsEditor ||
                     Application.platform == RuntimePlatform.OSXEditor))
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            byte[] bin = File.ReadAllBytes(path);

                            Texture2D newTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false, false); ;
                            if (newTexture.LoadImage(bin) )
                            {
                                MeshBanner.material.mainTexture = newTexture;
                            }
                            else
                            {
                                // Deleting an undecodable file makes the next LoadImage pass
                                // download it again.
                                File.Delete(path);
                                AS_Log.Error("ERROR: Banner texture problem, deleting cache. File:" + path);
                                Destroy(DialogGO);
                                continue;
                            }
                        }
                        else
                        {
                            Destroy(DialogGO);
                            continue;
                        }

                    }
                    catch (Exception e)
                    {
                        AS_Log.Error("ERROR: Data parsing error. File:" + path);
                        AS_Log.Error("Exception:" + e.ToString());
                        Destroy(DialogGO);
                        continue;
                    }
                }
                else
                {
                    string url = string.Empty;
                    if (Application.platform == RuntimePlatform.WindowsEditor ||
                        Application.platform == RuntimePlatform.OSXEditor)
                    {
                        url = "file:///" + path;
                    }
                    else
                    {
                        url = "file://" + path;
                    }


                    WWW www = new WWW(url);
                    float elapsedTime = 0.0f;
                    // Time.deltaTime adds up the wait over the frames, and the loop leaves early
                    // once it passes DEFAULT_READ_TIMEOUT.
                    while (!www.isDone)
                    {
                        elapsedTime += Time.deltaTime;

                        if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT)
                        {
                            //タイムアウト
                            break;
                        }

                        yield return null;

                    }

                    // A timeout, a WWW error or fewer than 1024 bytes counts as a bad cache. The
                    // file is deleted so that LoadImage fetches it again next time.
                    if (!www.isDone || !string.IsNullOrEmpty(www.error) || www.bytes.Length < 1024)
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        AS_Log.Log("Error or time out, deleting cache : "+www.error+" "+url);

                        Destroy(DialogGO);
                        continue;
                    }

                    if (www.texture == null)
                    {
                        Destroy(DialogGO);
                        continue;
                    }

                    MeshBanner.material.mainTexture = www.texture;
                }
                // The width is fixed at 900 and the height keeps the aspect ratio. A 600×200
                // texture gives 900 × 200 / 600 = 300.
                float height = 900f * MeshBanner.material.mainTexture.height / MeshBanner.material.mainTexture.width;
                MeshBanner.transform.localScale = new Vector3( 900f , height , 1f );
                // A texture 32 pixels wide or narrower stays on the page but is not drawn.
                MeshBanner.GetComponent<Renderer>().enabled = (MeshBanner.material.mainTexture.width > 32);
                // Using the table index i rather than a running count keeps the BannerClick lookup
                // aligned even when entries are skipped.
                BannerScrollArea.SetObject(i , DialogGO);

                if( data.displayTime )
                {
                    Transform info = DialogGO.transform.Find("Bar");
                    if( info != null )
                    {
                        info.gameObject.SetActive(true);
                        Vector3 pos = info.localPosition;
                        // Places the bar 15 units above the bottom edge. A height of 300 gives
                        // -150 + 15 = -135.
                        pos.y = height * -0.5f + 15f;
                        info.localPosition = pos;
                    }
                    info = DialogGO.transform.Find("Time");
                    if( info != null )
                    {
                        info.gameObject.SetActive(true);
                        Vector3 pos = info.localPosition;
                        pos.y = height * -0.5f + 15f;
                        info.localPosition = pos;
                        // Shows the end time, formatted with the current culture's default
                        // DateTime format.
                        info.GetComponent<TextMesh>().text = ed.ToString();
                    }
                }
            }

            BannerScrollArea.ValiLoop();
        }
		// With an empty table or no banner passing the filters, the layer still slides in, but
		// with its scroll area hidden.
		ScrollAreaLayer.SetActive( haveBanner );
        // The reverse of Hide, which moves from 0 to -500.
        BannerFadeInOut.MoveEffectV(-500f, 0f, 2500f, true);
    }
}

public class AS_BannerCommandClass
{
	/// <summary>
	/// Runs the action stored on a tapped banner. value and valueStr are read only by the types
	/// that use them, and a type with no case does nothing.
	/// </summary>
	public static void Cmd( AS_BannerDefine.BANNER_TYPE type , int value , string valueStr )
	{
		switch( type )
		{
		case AS_BannerDefine.BANNER_TYPE.NOTICE:
			AS_NoticeMainClass.CreateUI();
			// value is passed to Show as the notice to open.
			AS_NoticeMainClass.instance.Show(value);
			break;
		case AS_BannerDefine.BANNER_TYPE.GACHA:
			if (AS_MainButtonBarClass.instance != null)
			{
				AS_MainButtonBarClass.instance.ToGacha();
			}
			break;
		case AS_BannerDefine.BANNER_TYPE.URI:
			// Appends "?id=" and the player UID, so valueStr must not already carry a query
			// string.
			Application.OpenURL( valueStr + "?id=" + AS_GlobalData.Instance.playerData.UID );
			break;
		case AS_BannerDefine.BANNER_TYPE.USER_QUEST:
			AS_MainButtonBarClass.instance.ToQuest( value , false );
			break;
		case AS_BannerDefine.BANNER_TYPE.FRIEND:
			if (AS_MainButtonBarClass.instance != null)
			{
				AS_MainButtonBarClass.instance.ToFriendFind();
			}
			break;
		case AS_BannerDefine.BANNER_TYPE.GOOGLE_STORE:
			if (AS_MainButtonBarClass.instance != null)
			{
				AS_MainButtonBarClass.instance.ToShopGoogle();
			}
			break;
		case AS_BannerDefine.BANNER_TYPE.ITEM_SHOP:
			if (AS_MainButtonBarClass.instance != null)
			{
				AS_MainButtonBarClass.instance.ToShopQuest(false);
			}
			break;
		case AS_BannerDefine.BANNER_TYPE.RAID:
			// Goes to the raid screen only when both the raid table and the global data hold a
			// positive event id. EVENT below follows the same rule.
			if( AS_RaidEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.raidEventID > 0 )
			{
				if (AS_MainButtonBarClass.instance != null )
				{
					AS_MainButtonBarClass.instance.ToRaidBoss();
				}
			}
			break;
		case AS_BannerDefine.BANNER_TYPE.EVENT:
			if( AS_PointEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.pointEventID > 0 )
			{
				if (AS_MainButtonBarClass.instance != null )
				{
					AS_MainButtonBarClass.instance.ToEvent();
				}
			}
			break;
		}
	}
}
