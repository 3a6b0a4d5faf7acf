/*
 * Shows a popup listing characters that can be exchanged through a gacha, with one button per
 * character, and sends the chosen exchange to the server. AS_GachaExchangeClass.CreateUI builds
 * the layer hidden, and Awake registers it as the static instance. Show then fills in the ticket
 * count and end time and starts two coroutines that wait for a localized sprite collection before
 * they run the countdown and clone one row per character id. Each row is an
 * AS_GachaExchangeButtonClass that asks for confirmation, sends the request, updates the cached
 * gacha counts on success and closes the popup through DestroyUI. AS_GachaMainClass only holds
 * inspector values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Collections.Generic;

public class AS_GachaExchangeButtonClass : MonoBehaviour
{
    /// <summary>
    /// These four values come from SetInfo and are sent unchanged with the exchange request in
    /// coClientSelectableGachaGift.
    /// </summary>
    int GachaType;
    int GachaID;
    int CharID;
    string GachaStartTime = string.Empty;

    public void SetInfo(int gachaType, int gachaID, string gachaStartTime, int charID)
    {
        GachaType = gachaType;
        GachaID = gachaID;
        GachaStartTime = gachaStartTime;
        CharID = charID;

        // The same text is reused as the character part of the confirmation dialog in
        // ExchangebuttonClick.
        transform.Find("Name").GetComponent<TextMesh>().text = ST.s(600000 + charID);

        // The icon loads in a coroutine, so the element and rarity set below appear before the
        // icon does.
        StartCoroutine(WaitLoadIcon(transform.Find("Icon").GetComponent<MeshRenderer>(), charID));
        AS_CharacterDefine _charDef = AS_CharacterTable.Instance.GetCharDefine(charID);
        transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(_charDef.element1, _charDef.spCard));
        // For example, rare 4 shows Rare1 to Rare4 and hides Rare5 and Rare6. The star04 sprite is
        // used only when rare is exactly 6.
        for (int i = 1; i <= 6; i++) {
            transform.Find("Rare" + i).gameObject.SetActive(i <= _charDef.rare);
            transform.Find("Rare" + i).GetComponent<tk2dSprite>().SetSprite(_charDef.rare == 6 ? "Filter_icon_star04" : "Filter_icon_star03");
        }
    }

    IEnumerator WaitLoadIcon(MeshRenderer mesh, int charID)
    {
        mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
        AssetsBundleObj abObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID);
        while (!abObj.Loaded) {
            yield return null;
        }
        mesh.material.mainTexture = abObj.texture;
        // The icon stays hidden when loading produced no texture.
        mesh.GetComponent<Renderer>().enabled = abObj.texture != null;
    }

    private void CharButtonClick()
    {
        // The status window opens only for a positive id and only when none is already open, so
        // repeated taps don't stack windows.
        if (CharID > 0 && AS_CharStatusClass.instance == null) {
            AS_CharStatusClass.Show(new AS_CharData() { ID = CharID, level = 1, skillLevel = 1 });
        }
    }

    private void ExchangebuttonClick()
    {
        AS_GachaInfo _info = AS_GachaList.Instance.Find(GachaType);

        // For example, 3 gifts got and 3 received gives 0, so the system message is shown and no
        // dialog opens.
        if (_info.selectableGiftGet - _info.selectableGiftReceived <= 0) {
            AS_MessageClass.ShowSys(619); //Can't use
            return;
        }

        // SelectableGachaGift runs on confirm; null is passed for the cancel callback.
        AS_MessageDialogClass.Show(ST.sys(1240) + "\n\n" + ST.s(600000 + CharID), SelectableGachaGift, null, false); //Exchange ?
    }

    private void SelectableGachaGift()
    {
        // A new sequence number is taken once per confirmation. Timeout retries re-enter through
        // ClientSelectableGachaGift and skip this step.
        AS_Client.NewSeqNo();
        AS_ConnectingMsgClass.Show();

        ClientSelectableGachaGift();
    }

    private void ClientSelectableGachaGift()
    {
        StartCoroutine(coClientSelectableGachaGift());
    }

    IEnumerator coClientSelectableGachaGift()
    {
        AS_ClientSelectableGachaGift command = new AS_ClientSelectableGachaGift();
        command.Execute(GachaType, GachaID, GachaStartTime, CharID);

        // Polls once per frame until a reply arrives. The timeout is checked after each yield.
        do {
            yield return null;

            if (command.IsTimeout()) {
                AS_ConnectingMsgClass.Show();
                // The reconnect callback starts this coroutine again, which builds a new command
                // from the same stored fields.
                AS_ConnectingMsgClass.ReConnecting(ClientSelectableGachaGift, null);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        // On a parse error the coroutine returns before DestroyUI, so the popup stays open.
        if (command.ParseError()) {
            AS_Log.Error("Parse Reply Fail");
            yield break;
        }

        if (command.result) {
            AS_GachaInfo _info = AS_GachaList.Instance.Find(GachaType);
            // The counts are copied only when type is non-zero. The refresh and success message
            // happen either way.
            if (_info.type != 0) {
                _info.selectableGiftGet = command.selectableGiftGet;
                _info.selectableGiftReceived = command.selectableGiftReceived;
            }

            AS_GachaMainExClass.instance.RefreshGachaExchange();

            AS_MessageClass.ShowSys(618); //Exchange Successfull
        } else {
            AS_MessageClass.Show(command.promptMsg);
            AS_Log.Error("Fail coClientSelectableGachaGift");
        }

        // The popup closes after both a successful and a rejected exchange.
        AS_GachaExchangeClass.DestroyUI();
    }
}

public class AS_GachaExchangeClass : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared by OnDestroy and DestroyUI. CreateUI checks it so that only one
    /// popup exists at a time.
    /// </summary>
    public static AS_GachaExchangeClass instance;
    public GameObject ExchangeLayer;
    private AS_BackButtonClass BackButtonChecker;

    private int GachaType;
    private int GachaID;
    string GachaStartTime = string.Empty;
    int TicketCount;

    private tk2dSpriteCollectionData CollectionData;

    private void Awake()
    {
        instance = this;
        BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();

        ExchangeLayer.transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(617), 20);
    }

    private void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    /// <summary>
    /// CollectionData becoming non-null is the signal that coTime and coShow wait on before
    /// touching sprites.
    /// </summary>
    IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ExchangeLayer, AS_Define.GetLocalizationPath() + "/UI/GachsExchangeTextSpriteCollection");
        while (!loader.Loaded) {
            yield return null;
        }

        CollectionData = loader.Data;
        loader.Reset();

        if (CollectionData != null) {
            AS_EditorSetSprite.SetSprite(ExchangeLayer, "BG/Title", CollectionData, "exchangegacha_title2");

            AS_EditorSetSprite.SetSprite(ExchangeLayer, "BG/IconTime", CollectionData, "expirydate");
            AS_EditorSetSprite.SetSprite(ExchangeLayer, "BG/IconTime2", CollectionData, "text_timeleft");
            AS_EditorSetSprite.SetSprite(ExchangeLayer, "BG/IconCount", CollectionData, "exchangegacha_times");
            AS_EditorSetSprite.SetSprite(ExchangeLayer, "TimeD", CollectionData, "text_day");
            AS_EditorSetSprite.SetSprite(ExchangeLayer, "TimeH", CollectionData, "text_hours");
            AS_EditorSetSprite.SetSprite(ExchangeLayer, "TimeM", CollectionData, "text_min");
            AS_EditorSetSprite.SetSprite(ExchangeLayer, "ScrollableArea/Content/Dummy/SystemButton/ButtonGraphic/Text", CollectionData, "text_keepon");
        }

        loader.Reset();
    }

    private void Update()
    {
        // The hardware back button closes the popup the same way as BackButtonClick.
        if (BackButtonChecker.IsBackButtonClick()) {
            DestroyUI();
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public static void CreateUI()
    {
        if (instance == null) {
            GameObject prefab = Resources.Load("UIPrefabs/GachaExchangeLayer", typeof(GameObject)) as GameObject;
            GameObject go = (GameObject)Instantiate(prefab);

            go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            go.transform.localPosition = prefab.transform.localPosition;

            // The object stays hidden until Show activates ExchangeLayer.
            go.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null) {
            // instance is cleared at once so that a following CreateUI builds a fresh popup.
            Destroy(instance.ExchangeLayer);
            instance = null;
        }
    }

    public void Show(int gachaType, int gachaID, string gachaStartTime, string gachaEndTime, int ticketCount, List<int> charList)
    {
        GachaType = gachaType;
        GachaID = gachaID;
        GachaStartTime = gachaStartTime;
        TicketCount = ticketCount;
        
        ExchangeLayer.SetActive(true);
        ExchangeLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f);

        ExchangeLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = ticketCount.ToString();
        ExchangeLayer.transform.Find("Time").GetComponent<TextMesh>().text = gachaEndTime;
        // coTime counts down to gachaEndTime, while the Time label shows the raw string.
        StartCoroutine(coTime(gachaEndTime));
        StartCoroutine(coShow(charList));
    }

    IEnumerator coTime(string gachaStartTime)
    {
        while (CollectionData == null) {
            yield return null;
        }

        tk2dTextMesh t = ExchangeLayer.transform.Find("Time2").GetComponent<tk2dTextMesh>();
        GameObject goD = ExchangeLayer.transform.Find("TimeD").gameObject;
        GameObject goH = ExchangeLayer.transform.Find("TimeH").gameObject;
        GameObject goM = ExchangeLayer.transform.Find("TimeM").gameObject;

        // Current time corrected by the server offset in seconds, so the countdown follows server
        // time.
        DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);

        DateTime ed;
        // If the string doesn't match this format, ed stays DateTime.MinValue. TimeNow is then
        // later, and the coroutine ends without writing Time2.
        DateTime.TryParseExact(gachaStartTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);

        if (TimeNow>ed)
            yield break;
        TimeSpan ts = ed - TimeNow;

        int sec = (int)ts.TotalSeconds;

        // Only the largest whole unit is shown. For example, 90061 seconds gives m 1501, h 25, d
        // 1, so "1" appears with the day sprite, while 3599 seconds gives "59" with the minute
        // sprite.
        while (sec > 0) {
            int m = sec / 60;
            int h = m / 60;
            int d = h / 24;

            goD.SetActive(false);
            goH.SetActive(false);
            goM.SetActive(false);
            if (d > 0) {
                t.text = d.ToString();
                goD.SetActive(true);
            } else if (h > 0) {
                t.text = h.ToString();
                goH.SetActive(true);
            } else if (m > 0) {
                t.text = m.ToString();
                goM.SetActive(true);
            } else {
                // Under one minute remaining still shows "1" minute rather than 0.
                t.text = "1";
                goM.SetActive(true);
            }

            // The remaining time is decremented locally once per second and is not re-read from
            // the clock.
            sec--;
            yield return new WaitForSeconds(1.0f);
            
        }
    }

    IEnumerator coShow(List<int> charList)
    {
        UIFadeInOut fade = ExchangeLayer.GetComponent<UIFadeInOut>();
        // Rows are cloned only after the scale-in effect finishes and the sprite collection is
        // ready.
        while (!fade.IsScaleEnd()) {
            yield return null;
        }

        while (CollectionData == null) {
            yield return null;
        }

        tk2dUIScrollableArea ScrollableArea = ExchangeLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
        GameObject dummyObj = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;

        for (int i = 0; i < charList.Count; i++) {
            GameObject go = (GameObject)Instantiate(dummyObj);
            go.transform.parent = dummyObj.transform.parent;
            go.transform.localScale = dummyObj.transform.localScale;
            // Each clone sits 0.18 lower than the one before it, starting at the dummy's position.
            go.transform.localPosition = dummyObj.transform.localPosition + new Vector3(0, -0.18f * i, 0);
            go.SetActive(true);

            go.GetComponent<AS_GachaExchangeButtonClass>().SetInfo(GachaType, GachaID, GachaStartTime, charList[i]);
        }

        // For example, 5 characters give 0.9 plus 0.05 padding, so the content length is 0.95.
        ScrollableArea.ContentLength = Mathf.Abs(-0.18f * charList.Count) + 0.05f;
    }

    private void BackButtonClick()
    {
        DestroyUI();
    }
}
//
//	GachaMainClass
//
public class AS_GachaMainClass : MonoBehaviour
{
    public GameObject GachaLayer;

    /// <summary>
    /// Nothing in this class reads the debug flags or the Step timings. They are public so they can
    /// be set in the Inspector.
    /// </summary>
    public bool isDebug = false;
    public bool debugFriend = false;

    //Gacha anime time
    public float Step1BlackScreen = 0.3f;//Default is  0.3f;
    public float Step2Rune = 0.25f;
    public float Step3RuneEff = 1.3f;
    public float Step3EggPopUp = 1.75f;
    public float Step4EggHide = 0.9f;
    public float Step5WhileScreen = 0.5f;
    public float Step6CutinWait = 0.5f;
    public float Step7CharNWhileScreen = 0.5f;
    public int debugCount = 1;


}
