/*
 * Drives the player profile panel: it shows the player's ID, rank, name and party leader, and lets
 * the player rename, pick a title from a scrollable list, and share to Facebook or Twitter. Awake
 * caches child nodes of PlayerInfoLayer, and later methods use those nodes without null checks.
 * Show slides the panels in and fills them from AS_GlobalData; Hide slides them out and reports
 * back to AS_MainButtonBarClass. Network commands are polled once per frame by coroutines that
 * hand control to AS_ConnectingMsgClass on timeout or parse error, passing the starting method
 * back so the request can be retried.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Facebook.Unity;

public class AS_PlayerInfoClass : MonoBehaviour
{
    public GameObject PlayerInfoLayer;
    GameObject TitleLayer;
    UIFadeInOut EntertainFadeInOut;
    UIFadeInOut PlayerInfoFadeInOut;
    GameObject RenameLayer;
    UIFadeInOut RenameFadeInOut;
    TextMesh TextMeshInput;
    /// <summary>
    /// Set while the hide coroutine runs, so repeated Hide calls start only one slide-out.
    /// </summary>
    bool WaitFadeOut = false;
    TouchScreenKeyboard keyboard;
    public GameObject PlayerTitleLayer;
    public tk2dUIScrollableArea ScrollAreaClass;
    public GameObject DummyButton;
    public TextMesh TextMeshTitleName;
    public GameObject SelectIcon;
    /// <summary>
    /// Receives every title button that BuildPlayerTitle clones from DummyButton.
    /// </summary>
    List<GameObject> TitleList = new List<GameObject>();
    /// <summary>
    /// Vertical spacing between title rows in local units. It is also passed as the argument to the
    /// rename and share panels' ScaleEffect calls.
    /// </summary>
    const float titleButtonHeight = 0.2f;
    /// <summary>
    /// Holds the localized text sprites after LoadCollectionData finishes, and stays null if that
    /// load returns nothing.
    /// </summary>
    tk2dSpriteCollectionData CollectionData;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy and DestroyUI, so callers can test it to see whether
    /// the panel exists.
    /// </summary>
    public static AS_PlayerInfoClass instance;

    /// <summary>
    /// Finds the child nodes by fixed path. A prefab missing any of them fails here, and later
    /// methods assume all were found.
    /// </summary>
    void Awake()
    {
        instance = this;
        TitleLayer = PlayerInfoLayer.transform.Find("Title").gameObject;
        PlayerInfoFadeInOut = PlayerInfoLayer.transform.Find("Info").GetComponent<UIFadeInOut>();
        EntertainFadeInOut = PlayerInfoLayer.transform.Find("EntertainFriend").GetComponent<UIFadeInOut>();
        RenameLayer = PlayerInfoLayer.transform.Find("Rename").gameObject;
        RenameFadeInOut = RenameLayer.GetComponent<UIFadeInOut>();
        TextMeshInput = RenameLayer.transform.Find("Input").GetComponent<TextMesh>();
        RenameLayer.transform.Find("TitleName").GetComponent<TextMesh>().text = ST.sys(714);

    }

    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    /// <summary>
    /// Loads two localized sprite collections one after the other and waits a frame at a time until
    /// each has loaded. A collection that returns no data leaves its sprites unchanged.
    /// </summary>
    IEnumerator LoadCollectionData()
    {
        var loader = AS_AssetsBundleCollectionDataClass.Load(PlayerInfoLayer, AS_Define.GetLocalizationPath() + "/UI/PlayerInfoTextSpriteCollection", false);

        while (!loader.Loaded)
            yield return null;

        // The data is copied out before Reset because the same loader variable is reused for the
        // second collection.
        CollectionData = loader.Data;
        loader.Reset();
        if (CollectionData != null)
        {
            TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "playerinfo_title");
            PlayerInfoLayer.SetSprite("EntertainFriend/TitleBG/Title", CollectionData, "friendscode_title2");
            PlayerInfoLayer.SetSprite("Info/RenameButton/ButtonGraphic/Text", CollectionData, "bu_editname");
            PlayerInfoLayer.SetSprite("Info/TitleBG/Title", CollectionData, "playerinfo_title2");
            RenameLayer.SetSprite("Title", CollectionData, "editname_title2");
        }


        loader = AS_AssetsBundleCollectionDataClass.Load(PlayerInfoLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);

        while (!loader.Loaded)
            yield return null;
        if (loader.Data != null)
        {
            PlayerInfoLayer.SetSprite("EntertainFriend/OKButton/ButtonGraphic/Text", loader.Data, "YES");
            RenameLayer.SetSprite("OKButton/ButtonGraphic/Text", loader.Data, "YES");
            RenameLayer.SetSprite("CancelButton/ButtonGraphic/Text", loader.Data, "NO");
        }
        loader.Reset();
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Instantiates the prefab under the main UI anchor and keeps it inactive until Show. The
    /// instance field is assigned in Awake rather than here, and a second call does nothing while
    /// an instance exists.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject obj = Resources.Load("UIPrefabs/PlayerInfoLayer", typeof(GameObject)) as GameObject;
            GameObject o = Instantiate(obj) as GameObject;
            o.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            // Copies the prefab's own local position, because re-parenting would otherwise keep
            // the world position.
            o.transform.localPosition = obj.transform.localPosition;
            o.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.PlayerInfoLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Show slides the info panel in from one side and the invite and title panels from the other,
    /// using offsets of ±1100 that move to 0. Panels turned off by global flags are hidden or
    /// skipped.
    /// </summary>
    public void Show()
    {
        RenameLayer.SetActive(false);
        PlayerInfoLayer.SetActive(true);

        AS_BackBarClass.Show(TitleLayer);
        PlayerInfoFadeInOut.MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed);
        if (AS_GlobalData.Instance.inviteCodeEnabled)
            EntertainFadeInOut.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed);
        else
            EntertainFadeInOut.gameObject.SetActive(false);
        PlayerTitleLayer.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
        if (AS_GlobalData.Instance.PlayerTitleEnabled)
        {
            PlayerTitleLayer.GetComponent<UIFadeInOut>().MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed);
            // Title names sit in the string table at 2500000 plus the title id.
            TextMeshTitleName.text = ST.s(2500000 + AS_GlobalData.Instance.playerData.playerTitle);
            ClientGetPlayerAllTitle();
        }
        PlayerInfoLayer.transform.Find("Info/TextID").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.UID.ToString();
        PlayerInfoLayer.transform.Find("Info/TextRank").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.playerRank.ToString();
        PlayerInfoLayer.transform.Find("Info/TextName").GetComponent<TextMesh>().text = AS_GlobalData.Instance.playerData.playerName;

        // The portrait shows the leader of the first party. If that leader's character cannot be
        // found, the element, level and icon are hidden instead of left with stale values.
        AS_PartyData party = AS_GlobalData.Instance.partyData[0];
        AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party.charUID[party.charLeader]);
        Transform charTransform = PlayerInfoLayer.transform.Find("Info/Char");
        tk2dSprite spElement = charTransform.Find("Element").GetComponent<tk2dSprite>();
        tk2dTextMesh txLevel = charTransform.Find("Level").GetComponent<tk2dTextMesh>();
        MeshRenderer MeshChar = charTransform.Find("Icon").GetComponent<MeshRenderer>();
        // Switches the icon to an alpha-blended shader, probably so the portrait's transparent
        // areas blend correctly.
        MeshChar.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
        if (charData != null)
        {
            AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
            spElement.SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
            spElement.gameObject.SetActive(true);
            txLevel.text = charData.level.ToString();
            txLevel.gameObject.SetActive(true);
            StartCoroutine(LoadIcon(charData.ID, MeshChar));
        }
        else
        {
            spElement.gameObject.SetActive(false);
            MeshChar.gameObject.SetActive(false);
            txLevel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Waits for the icon bundle and then applies its texture. If the texture is null, both the
    /// renderer and the object are turned off, so no empty quad is drawn.
    /// </summary>
    IEnumerator LoadIcon(int charID, MeshRenderer MeshChar)
    {
        AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
        while (!obj.Loaded)
            yield return null;
        MeshChar.material.mainTexture = obj.texture;
        MeshChar.GetComponent<Renderer>().enabled = obj.texture != null;
        MeshChar.gameObject.SetActive(MeshChar.material.mainTexture != null);
    }

    /// <summary>
    /// The rename sub-panel closes at once, even when a slide-out is already running.
    /// </summary>
    public void Hide()
    {
        RenameLayer.SetActive(false);
        if (WaitFadeOut)
            return;
        WaitFadeOut = true;
        StartCoroutine(HideEffedt());
    }

    /// <summary>
    /// Completion is judged only by the info panel's movement, because all three panels move at the
    /// same DefSpeed.
    /// </summary>
    IEnumerator HideEffedt()
    {
        AS_BackBarClass.Hide();
        PlayerInfoFadeInOut.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed);
        if (AS_GlobalData.Instance.inviteCodeEnabled)
            EntertainFadeInOut.MoveEffect(0.0f, 1100.0f, UIFadeInOut.DefSpeed);
        if (AS_GlobalData.Instance.PlayerTitleEnabled)
            PlayerTitleLayer.GetComponent<UIFadeInOut>().MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed);

        while (!PlayerInfoFadeInOut.IsMoveEnd())
            yield return null;

        // Puts TitleLayer back under PlayerInfoLayer before deactivating, so it is hidden with the
        // layer and is found there on the next Show.
        TitleLayer.transform.parent = PlayerInfoLayer.transform;
        PlayerInfoLayer.SetActive(false);
        WaitFadeOut = false;

        // Tells the button bar that the hide has finished, and only after the slide-out ends.
        AS_MainButtonBarClass.instance.HideComplete();
    }

    public void BackButtonClick()
    {
        AS_MainButtonBarClass.instance.ToHome();
    }

    // -----------------------------------------------------
    public void RemaneButtonClick()
    {
        RenameLayer.SetActive(true);
        RenameFadeInOut.ScaleEffect(titleButtonHeight, false);
    }

    /// <summary>
    /// An empty name is ignored and leaves the rename panel open. Otherwise a new sequence number
    /// is taken before the request is sent.
    /// </summary>
    public void RenameComfirmClick()
    {
        if (TextMeshInput.text.Length == 0)
            return;

        RenameLayer.SetActive(false);
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientPlayerRename();
    }

    /// <summary>
    /// Serves as the retry entry point passed to ReConnecting. A retry resends whatever text
    /// TextMeshInput holds at that moment.
    /// </summary>
    public void ClientPlayerRename()
    {
        StartCoroutine(SendClientPlayerRename());
    }

    /// <summary>
    /// Polls every frame until a reply arrives. A timeout hands off to the reconnect dialog, and a
    /// parse error reopens the connecting message and asks to reconnect.
    /// </summary>
    private IEnumerator SendClientPlayerRename()
    {
        AS_ClientRenamePlayer command = new AS_ClientRenamePlayer();
        command.Execute(TextMeshInput.text);
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientPlayerRename);
                yield break;
            }
        }
        while (!command.CheckReply());
        AS_ConnectingMsgClass.hide();

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientPlayerRename);
            yield break;
        }

        if (command.result)
        {
            AS_MessageClass.ShowSys(703);
            AS_GlobalData.Instance.isDirty = true;
            // On success the shown name is read back from global player data rather than from the
            // input field.
            PlayerInfoLayer.transform.Find("Info/TextName").GetComponent<TextMesh>().text = AS_GlobalData.Instance.playerData.playerName;
        }
        else
        {
            AS_Log.Error("Fail PlayerRename");
            // On failure the server's prompt message is shown in a dialog.
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
    }

    public void RenameCancelClick()
    {
        RenameLayer.SetActive(false);
    }

    /// <summary>
    /// The coroutine is started by name, which lets Unity stop it by name as well. IME composition
    /// stays on until KeyboardLoop ends.
    /// </summary>
    public void RenameKeyboardClick()
    {
        keyboard = TouchScreenKeyboard.Open(TextMeshInput.text, TouchScreenKeyboardType.Default, false, false, false, false);
        Input.imeCompositionMode = IMECompositionMode.On;
        StartCoroutine("KeyboardLoop");
    }

    /// <summary>
    /// Copies keyboard text into the field every 0.1 s while the keyboard is open, checking the
    /// length limit each time. After the keyboard closes, one final copy catches the last edit.
    /// </summary>
    IEnumerator KeyboardLoop()
    {
        while (keyboard != null && !keyboard.done && keyboard.active)
        {
            if (TextMeshInput.text.CompareTo(keyboard.text) != 0)
            {
                TextMeshInput.text = keyboard.text;
                ValiName();
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (keyboard != null)
        {
            TextMeshInput.text = keyboard.text;
            ValiName();
        }
        Input.imeCompositionMode = IMECompositionMode.Off;
    }

    /// <summary>
    /// Limits the name to 20 width units: characters below 255 count 1 and others count 2. For
    /// example, "abc" followed by nine wide characters reaches 19 after the eighth wide character
    /// and 21 on the ninth, so the text is cut to 11 characters.
    /// </summary>
    void ValiName()
    {
        IEnumerator attr = TextMeshInput.text.GetEnumerator();
        int index = 0, Length = 0;
        while (attr.MoveNext())
        {
            Length += (attr.Current.ToString()[0] < 255) ? 1 : 2;
            if (Length <= 20)
                index++;
            else
                break;
        }

        if (index < TextMeshInput.text.Length)
            TextMeshInput.text = TextMeshInput.text.Substring(0, index);
    }

    /// <summary>
    /// Does nothing if the Facebook SDK is not initialized. When the player is not logged in, login
    /// is requested and the post is made from LoginCallback, which also hides the connecting
    /// message shown here.
    /// </summary>
    public void FBClick()
    {
        if (FB.IsInitialized)
        {
            if (FB.IsLoggedIn)
            {
                postFeed();
            }
            else
            {
                AS_ConnectingMsgClass.Show();
                FB.LogInWithPublishPermissions(new List<string>() { "email", "publish_actions", "user_friends", "user_likes" }, LoginCallback);

            }
        }
    }

    public void TwtClick()
    {
        AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "sharesend");
        // The tweet text is a localized format string filled with the player's UID and URL-escaped
        // before being added to the intent link.
        Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(string.Format(ST.sys(534), AS_GlobalData.Instance.playerData.UID)));
    }

    void LogCallback()
    {
    }

    /// <summary>
    /// The feed title depends only on whether the localization is EN, and every other localization
    /// shares one title.
    /// </summary>
    void postFeed()
    {
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "sharesend");
        AS_Log.Log("Posting Feed");
        string ini = string.Empty;
        switch (AS_ProjectSetting.Instance.localization)
        {
            case AS_Localization.EN:
                ini = "《 Astral Stairways 》";
                break;
            default:
                ini = "《星界之梯AS》";
                break;
        }

        if (FB.IsInitialized)
        {
            FB.FeedShare(string.Empty, new Uri(ST.sys(548)),
                ini,
                ST.sys(530) + AS_GlobalData.Instance.playerData.UID,
                ST.sys(529) + AS_GlobalData.Instance.playerData.UID,
                new Uri(ST.sys(537)),
                string.Empty, ShareCallback);
        }
    }

    /// <summary>
    /// Logs the error if there is one, otherwise the raw result. Nothing is logged when both are
    /// empty.
    /// </summary>
    void ShareCallback(IShareResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            AS_Log.Log("ShareCallback Error Response:\n" + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            AS_Log.Log("ShareCallback Success Response:\n" + result.RawResult);
        }
    }

    /// <summary>
    /// The connecting message is hidden whatever the outcome, and the feed is posted only if the
    /// login left the player logged in.
    /// </summary>
    void LoginCallback(ILoginResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            AS_Log.Log("LoginCallback Error Response:\n" + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            AS_Log.Log("LoginCallback Success Response:\n" + result.RawResult);
        }

        AS_ConnectingMsgClass.hide();

        if (FB.IsLoggedIn)
        {
            OnLoggedIn();
            postFeed();
        }
    }

    void FBInvites()
    {
        WWWForm queryRequest = new WWWForm();
        queryRequest.AddField("installed", "true");
        queryRequest.AddField("fields", "id");

        if (FB.IsInitialized)
            FB.API("/me/friends?access_token=" + AccessToken.CurrentAccessToken.TokenString + "&fields=id,installed",
                   HttpMethod.GET, FBInvitesCallback, queryRequest);
    }
    /// <summary>
    /// Collects the ids of friends whose entry has an "installed" key, packed at the start of an
    /// array sized to every friend returned. Slots past the last match stay null.
    /// </summary>
    public void FBInvitesCallback(IGraphResult cb)
    {
        IDictionary<string, object> msg = cb.ResultDictionary;
        if (msg != null)
        {
            var data = msg["data"] as List<object>;
            string[] listIvite = new string[data.Count];
            int i = 0;
            foreach (Dictionary<string, object> friend in data)
            {
                object tmp = string.Empty;
                if (friend.TryGetValue("installed", out tmp))
                {
                    listIvite.SetValue(friend["id"], i);
                    i++;
                }
            }
            if (FB.IsInitialized)
                FB.AppRequest("Play AS!", listIvite,
                    null,
                    null,
                    null,
                    string.Empty,
                    "Play AS with ME!",
                    null);
        }
    }
    private void OnLoggedIn()
    {
        AS_Log.Log("Logged in. ID: " + AccessToken.CurrentAccessToken.UserId);
    }

    public void BannerClick()
    {
        AS_NoticeMainClass.CreateUI();
        // Opens the notice screen, creating it first if needed, with the fixed notice index 11.
        AS_NoticeMainClass.instance.Show(11);
    }

    /// <summary>
    /// Opens the share panel and activates only the button for the current localization: Twitter
    /// for CN and Facebook for all others. The other button is left as it was.
    /// </summary>
    public void ShareClick()
    {
        PlayerInfoLayer.transform.Find("Share").gameObject.SetActive(true);
        PlayerInfoLayer.transform.Find("Share").GetComponent<UIFadeInOut>().ScaleEffect(titleButtonHeight, false);
        switch (AS_ProjectSetting.Instance.localization)
        {
            case AS_Localization.CN:
                {
                    PlayerInfoLayer.transform.Find("Share/TwtButton").gameObject.SetActive(true);
                }
                break;
            default:
                {
                    PlayerInfoLayer.transform.Find("Share/FBButton").gameObject.SetActive(true);
                }
                break;
        }
    }

    public void ShareCloseClick()
    {
        PlayerInfoLayer.transform.Find("Share").GetComponent<UIFadeInOut>().ScaleHideEffect(false);
    }

    /// <summary>
    /// Builds the title list directly from local data when titles are enabled, and does nothing
    /// otherwise.
    /// </summary>
    private void ClientGetPlayerAllTitle()
    {
        if (AS_GlobalData.Instance.PlayerTitleEnabled)
        {
            BuildPlayerTitle();
            return;
        }
    }

    private IEnumerator SendClientGetPlayerAllTitle()
    {
        AS_ClientGetPlayerAllTitle command = new AS_ClientGetPlayerAllTitle();
        command.Execute();
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientGetPlayerAllTitle);
                yield break;
            }
        }
        while (!command.CheckReply());
        AS_ConnectingMsgClass.hide();

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientGetPlayerAllTitle);
            yield break;
        }

        if (command.result)
        {
            BuildPlayerTitle();
        }
        else
        {
            AS_Log.Error("AS_ClientGetPlayerTitle Fail");
        }
    }

    /// <summary>
    /// Clones DummyButton once for each title not hidden from the player. Each clone is stacked
    /// below the template by its visible index, not its table index. For example, with the template
    /// at y = 0.4, the third visible title (index 2) sits at 0.4 − 0.4 = 0.0.
    /// </summary>
    void BuildPlayerTitle()
    {
        int buttonIndex = 0;

        for (int i = 0; i < AS_PlayerTitleTable.instance.GetCount(); i++)
        {
            AS_PlayerTitleDefine define = AS_PlayerTitleTable.instance.GetData(i);
            if (define.hideFromPlayer)
                continue;

            GameObject DummyTitle = Instantiate(DummyButton) as GameObject;
            DummyTitle.SetActive(true);
            DummyTitle.transform.parent = DummyButton.transform.parent;
            DummyTitle.transform.localScale = DummyButton.transform.localScale;
            DummyTitle.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0, -titleButtonHeight * buttonIndex, 0);
            TitleList.Add(DummyTitle);
            DummyTitle.GetComponent<AS_PlayerTitleButtonClass>().TitleID = define.id;

            // Titles the player has not gained are greyed out, have their collider disabled so
            // they cannot be clicked, and use a different background sprite.
            bool haveTitle = AS_GlobalData.Instance.playerGainTitle.Exists(x => x == define.id);
            TextMesh txTitleName = DummyTitle.transform.Find("ButtonGraphic/TitleName").GetComponent<TextMesh>();
            txTitleName.text = ST.s(2500000 + define.id);
            txTitleName.color = haveTitle ? new Color(1.0f, 1.0f, 1.0f) : new Color(0.6f, 0.6f, 0.6f);

            TextMesh txSkillDetail = DummyTitle.transform.Find("skillDetailBG/skillDetail").GetComponent<TextMesh>();
            if (define.playerSkillId > 0)
            {
                string txt = ST.s(2800000 + define.playerSkillId);
                // Skill descriptions come from the string table at 2800000 plus the skill id and
                // are wrapped by StringCommand.LimitMultiLine at 24.
                txSkillDetail.text = StringCommand.LimitMultiLine(txt, 24);
                txSkillDetail.color = haveTitle ? new Color(1.0f, 1.0f, 1.0f) : new Color(0.6f, 0.6f, 0.6f);
            }
            else txSkillDetail.text = string.Empty;

            DummyTitle.GetComponent<BoxCollider>().enabled = haveTitle;
            if (!haveTitle)
                DummyTitle.transform.Find("ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite("common_f6B_bg");

            if (define.id == AS_GlobalData.Instance.playerData.playerTitle)
            {
                Vector3 pos = SelectIcon.transform.localPosition;
                // The selection marker sits 0.005 above the chosen row's y, using the same per-row
                // spacing as the buttons.
                pos.y = DummyButton.transform.localPosition.y - titleButtonHeight * buttonIndex + 0.005f;
                SelectIcon.transform.localPosition = pos;
            }
            buttonIndex++;
        }// End For

        // The scroll length spans from the template's y down past the last row, plus 0.1 padding.
        // For example, a template at y = 0 with five visible titles gives |0 − 1.0| + 0.1 = 1.1.
        ScrollAreaClass.ContentLength = Mathf.Abs((DummyButton.transform.localPosition.y - titleButtonHeight * buttonIndex)) + 0.1f;
    }

    /// <summary>
    /// Updates only the title label and the marker after a title change, without rebuilding
    /// buttons. It skips hidden titles in the same way as BuildPlayerTitle, so the computed row
    /// matches the button that was built.
    /// </summary>
    public void ReflechTitle()
    {
        TextMeshTitleName.text = ST.s(2500000 + AS_GlobalData.Instance.playerData.playerTitle);
        int buttonIndex = 0;
        for (int i = 0; i < AS_PlayerTitleTable.instance.GetCount(); i++)
        {
            AS_PlayerTitleDefine define = AS_PlayerTitleTable.instance.GetData(i);
            if (define.hideFromPlayer)
                continue;
            if (define.id == AS_GlobalData.Instance.playerData.playerTitle)
            {
                Vector3 pos = SelectIcon.transform.localPosition;
                pos.y = DummyButton.transform.localPosition.y - titleButtonHeight * buttonIndex + 0.005f;
                SelectIcon.transform.localPosition = pos;
                break;
            }
            buttonIndex++;
        }// End For
    }

}
