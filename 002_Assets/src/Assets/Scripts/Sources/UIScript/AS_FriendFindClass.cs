/*
 * Runs the friend-search screen. CreateUI builds its layer from a prefab, and Awake registers the
 * component as the static Instance. Show clears the ID field and slides the info and input panels
 * in. The user types a numeric ID through the touch keyboard. FindButtonClick validates the ID and
 * starts a lookup request that is polled every frame. A successful reply fills the result panel
 * and swaps it in for the other two, and the invite, mail and character buttons then act on that
 * found player. WaitFadeOut stops Hide from running twice, and Facebook and Twitter helpers share
 * the player's own ID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Facebook.Unity;

public class AS_FriendFindClass : MonoBehaviour {
    public GameObject FriendFindLayer;
    GameObject TitleLayer;
    public GameObject InfoLayer;
    private UIFadeInOut InfoFadeInOut;
    tk2dTextMesh PlayerID;
    GameObject IDInputLayer;
    UIFadeInOut InputIDFadeInOut;
    tk2dTextMesh InputID;
    GameObject ResultLayer;
    UIFadeInOut ResultFadeInOut;
    tk2dSprite SpriteElement;
    tk2dTextMesh TextMeshID;
    tk2dTextMesh TextMeshLevel;
    TextMesh TextMeshName;
    tk2dTextMesh TextMeshRank;
    GameObject Star;
    TextMesh TextMeshTime;
    TextMesh TextMeshTitleName;
    AS_FriendData FriendData;
    /// <summary>
    /// True from the moment Hide starts the fade-out until HideEffect finishes. Show resets it, so
    /// a reopened screen is never stuck behind an earlier fade.
    /// </summary>
    bool WaitFadeOut = false;
    /// <summary>
    /// The most recently opened touch keyboard, read by KeyboardLoop.
    /// </summary>
    TouchScreenKeyboard keyboard;
    /// <summary>
    /// Stays null until the first loader in LoadCollectionData finishes, and also stays null if
    /// that load yields no data.
    /// </summary>
    tk2dSpriteCollectionData CollectionData;
    /// <summary>
    /// Set in Awake and cleared by OnDestroy and DestroyUI. CreateUI checks it so that a second
    /// layer is not built.
    /// </summary>
    public static AS_FriendFindClass Instance;

    /// <summary>
    /// Looks up every child by a fixed path under the layer. If a path is missing, Transform.Find
    /// returns null and the following .gameObject or GetComponent call throws.
    /// </summary>
    void Awake() {
        Instance = this;
        TitleLayer = FriendFindLayer.transform.Find("Title").gameObject;
        // The InfoLayer assigned in the inspector is replaced here by the "Info" child.
        InfoLayer = FriendFindLayer.transform.Find("Info").gameObject;
        InfoFadeInOut = InfoLayer.GetComponent<UIFadeInOut>();
        PlayerID = InfoLayer.transform.Find("PlayerID").GetComponent<tk2dTextMesh>();
        IDInputLayer = FriendFindLayer.transform.Find("IDInput").gameObject;
        InputIDFadeInOut = IDInputLayer.GetComponent<UIFadeInOut>();
        InputID = IDInputLayer.transform.Find("InputID").GetComponent<tk2dTextMesh>();
        IDInputLayer.transform.Find("TitleName").GetComponent<TextMesh>().text = ST.sys(502);
        ResultLayer = FriendFindLayer.transform.Find("Result").gameObject;
        ResultFadeInOut = ResultLayer.GetComponent<UIFadeInOut>();
        Transform resultLayerTransform = ResultLayer.transform;
        SpriteElement = resultLayerTransform.Find("CharButton/ButtonGraphic/Element").GetComponent<tk2dSprite>();
        TextMeshID = resultLayerTransform.Find("ID").GetComponent<tk2dTextMesh>();
        TextMeshLevel = resultLayerTransform.Find("Level").GetComponent<tk2dTextMesh>();
        TextMeshName = resultLayerTransform.Find("Name").GetComponent<TextMesh>();
        TextMeshRank = resultLayerTransform.Find("Rank").GetComponent<tk2dTextMesh>();
        Star = resultLayerTransform.Find("Star").gameObject;
        TextMeshTime = resultLayerTransform.Find("Time").GetComponent<TextMesh>();
        ResultLayer.transform.Find("Msg").GetComponent<TextMesh>().text = ST.sys(532);
        TextMeshTitleName = resultLayerTransform.Find("TitleName").GetComponent<TextMesh>();
    }

    void Start() {
        StartCoroutine(LoadCollectionData());
    }

    /// <summary>
    /// Loads two localized sprite collections one after the other, waiting a frame at a time until
    /// each loader reports Loaded. When a load yields null data, the sprites already in the prefab
    /// stay as they are.
    /// </summary>
    IEnumerator LoadCollectionData() {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(FriendFindLayer,AS_Define.GetLocalizationPath()+"/UI/FriendFindTextSpriteCollection", false);
        while(!loader.Loaded) 
            yield return null;
        // The first collection's data is copied into CollectionData before Reset is called, while
        // the second loader's data is used before its own Reset.
        CollectionData = loader.Data;
        loader.Reset();
        if (CollectionData != null) {
            TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "fdsearch_title");
            AS_EditorSetSprite.SetSprite(FriendFindLayer, "Info/Title", CollectionData, "yourid_title2");
            AS_EditorSetSprite.SetSprite(FriendFindLayer, "IDInput/Title", CollectionData, "searchid_title2");
            AS_EditorSetSprite.SetSprite(FriendFindLayer, "IDInput/OKButton/ButtonGraphic/Text", CollectionData, "bu_search");
        }
        loader = AS_AssetsBundleCollectionDataClass.Load(FriendFindLayer,AS_Define.GetLocalizationPath()+"/UI/CommonTextSpriteCollection", true);
        while(!loader.Loaded) 
            yield return null;
        if(loader.Data != null) {
            AS_EditorSetSprite.SetSprite(ResultLayer, "OKButton/ButtonGraphic/Sprite", loader.Data, "YES");
            AS_EditorSetSprite.SetSprite(ResultLayer, "CancelButton/ButtonGraphic/Sprite", loader.Data, "NO");
        }
        loader.Reset();
    }

    void OnDestroy() {
        Instance = null;
    }

    /// <summary>
    /// The new layer is parented under the UI camera anchor and takes the prefab's local position
    /// rather than a world position. It is then deactivated until Show turns it on.
    /// </summary>
    public static void CreateUI() {
        if (Instance == null) {
            var prefab = Resources.Load("UIPrefabs/FriendFindLayer", typeof(GameObject)) as GameObject;
            var layer = GameObject.Instantiate(prefab) as GameObject;
            layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            layer.transform.localPosition = prefab.transform.localPosition;
            layer.SetActive(false);
        }
    }

    /// <summary>
    /// Clears Instance straight away instead of waiting for OnDestroy, so a CreateUI call made
    /// right after this one builds a fresh layer.
    /// </summary>
    public static void DestroyUI() {
        if (Instance != null) {
            GameObject.Destroy(Instance.FriendFindLayer);
            Instance = null;
        }
    }

    /// <summary>
    /// Resets the screen to its input state each time it opens. The input panel starts at offset
    /// 1100 and the info panel at -1100, and both move to 0.
    /// </summary>
    public void Show() {
        WaitFadeOut = false;
        InputID.text = string.Empty;
        PlayerID.text = "ID: " + AS_GlobalData.Instance.playerData.UID.ToString();
        // HideEffect later puts TitleLayer back under FriendFindLayer once the fade-out ends.
        AS_BackBarClass.Show(TitleLayer);
        ResultLayer.SetActive(false);
        FriendFindLayer.SetActive(true);
        InfoLayer.SetActive(true);
        IDInputLayer.SetActive(true);
        InputIDFadeInOut.MoveEffect(1100f, 0f, UIFadeInOut.DefSpeed, true);
        InfoFadeInOut.MoveEffect(-1100f, 0f, UIFadeInOut.DefSpeed, true);
    }

    /// <summary>
    /// Calls made while a fade-out is already running are ignored, so HideComplete is reported only
    /// once per hide.
    /// </summary>
    public void Hide() {
        if (WaitFadeOut)
            return;
        WaitFadeOut = true;
        StartCoroutine(HideEffect());
    }

    /// <summary>
    /// Turns both panels back on, even if the result panel was showing, so that they can slide out.
    /// It waits until both moves end before deactivating the layer and telling the main button bar
    /// the hide is done.
    /// </summary>
    IEnumerator HideEffect() {
        AS_BackBarClass.Hide();
        InfoLayer.SetActive(true);
        IDInputLayer.SetActive(true);
        ResultLayer.SetActive(false);
        InputIDFadeInOut.MoveEffect(0f, -1100f, UIFadeInOut.DefSpeed, false);
        InfoFadeInOut.MoveEffect(0f, 1100f, UIFadeInOut.DefSpeed, false);
        while (!InputIDFadeInOut.IsMoveEnd() || !InfoFadeInOut.IsMoveEnd()) {
            yield return null;
        }
        TitleLayer.transform.parent = FriendFindLayer.transform;
        FriendFindLayer.SetActive(false);
        WaitFadeOut = false;

        AS_MainButtonBarClass.instance.HideComplete();
    }

    public void BackButton() {
        AS_MainButtonBarClass.instance.ToHome();
    }

    /// <summary>
    /// Opens a number pad seeded with the current text. The loop is started by name, one coroutine
    /// per click.
    /// </summary>
    public void IDKeyboardClick() {
        keyboard = TouchScreenKeyboard.Open(InputID.text, TouchScreenKeyboardType.NumberPad, false, false, false, false);
        StartCoroutine("KeyboardLoop");
    }

    /// <summary>
    /// While the keyboard is open and not done, checks every 0.1 seconds and copies any changed
    /// text through the length cap. After the keyboard closes, it copies the final text once more.
    /// </summary>
    IEnumerator KeyboardLoop() {
        for (; null != keyboard && !keyboard.done && keyboard.active; ) {
            if (InputID.text.CompareTo(keyboard.text) != 0) {
                InputID.text = keyboard.text;
                ValiCode();
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (null != keyboard) {
            InputID.text = keyboard.text;
            ValiCode();
        }
    }

    /// <summary>
    /// Caps the ID at 30 characters: 35 typed digits keep only the first 30.
    /// </summary>
    private void ValiCode() {
        if (InputID.text.Length > 30)
            InputID.text = InputID.text.Substring(0, 30);
    }

    /// <summary>
    /// Checks run in this order: empty text, the player's own UID, an existing friend, then zero.
    /// Text that is not numeric or that overflows Int32 (for example 99999999999) leaves id at 0.
    /// Such input ends in the zero check unless an earlier check matches first.
    /// </summary>
    public void FindButtonClick() {
        if (InputID.text.Length == 0) {
            AS_MessageClass.ShowSys(502);
            return;
        }
        int id = 0;
        Int32.TryParse(InputID.text, out id);
        if (id == AS_GlobalData.Instance.playerData.UID) {
            AS_MessageClass.ShowSys(516);
            return;
        }
        if (AS_GlobalData.Instance.CheckFriend(id)) {
            AS_MessageClass.ShowSys(521);
            return;
        }
        if (id == 0) {
            AS_MessageClass.ShowSys(504);
            return;
        }

        // A new sequence number is taken only here, not when ClientFriendFind is retried from a
        // reconnect.
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientFriendFind();
    }

    /// <summary>
    /// Takes no parameters so it can be handed to ReConnecting as the retry action. Each retry
    /// starts a fresh request.
    /// </summary>
    private void ClientFriendFind() {
        StartCoroutine(SendClientFriendFind());
    }

    /// <summary>
    /// Parses the ID again from InputID.text, so a retry sends whatever the field holds at that
    /// moment. The loop waits one frame, then checks for a timeout before checking for a reply.
    /// </summary>
    private IEnumerator SendClientFriendFind() {
        AS_ClientFindPlayerByID command = new AS_ClientFindPlayerByID();
        int UID = 0;
        Int32.TryParse(InputID.text, out UID);
        command.Execute(UID);
        while (true) {
            yield return null;
            if (command.IsTimeout()) {
                AS_ConnectingMsgClass.ReConnecting(ClientFriendFind);
                yield break;
            }

            if (command.CheckReply()) {
                break;
            }
        }
        AS_ConnectingMsgClass.hide();
        // On a parse error the connecting message is shown again and the same retry path is
        // offered as for a timeout.
        if (command.ParseError()) {
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientFriendFind);
            yield break;
        } else if (command.result && command.playerData.UID != 0) {
            FriendData = command.playerData;
            AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(FriendData.leaderChar.ID);
            SpriteElement.SetSprite(AS_Define.ParseElement(charDefine.element1, charDefine.spCard));
            MeshRenderer MeshIcon = ResultLayer.transform.Find("CharButton/ButtonGraphic/Icon").GetComponent<MeshRenderer>();
            // Hides the icon while the texture loads so the previous texture on the material is
            // not shown. It turns back on only if a texture arrived.
            MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
            MeshIcon.GetComponent<Renderer>().enabled = false;
            AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charDefine.ID,false);
            while(!obj.Loaded) 
                yield return null;
            MeshIcon.material.mainTexture = obj.texture;
            MeshIcon.GetComponent<Renderer>().enabled = obj.texture != null;
            TextMeshID.text = FriendData.UID.ToString();
            TextMeshLevel.text = FriendData.leaderChar.level.ToString();
            TextMeshName.text = FriendData.playerName;
            TextMeshRank.text = FriendData.playerRank.ToString();
            InfoLayer.SetActive(false);
            IDInputLayer.SetActive(false);
            TextMeshTitleName.gameObject.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
            // The title string key is 2500000 plus the title number: title 7 reads key 2500007.
            // The text is set even when titles are disabled and the object is hidden.
            TextMeshTitleName.text = ST.s((int)(2500000 + FriendData.playerTitle));
            ResultLayer.SetActive(true);
            ResultFadeInOut.ScaleEffect(0.2f, false);
        }else {
			AS_MessageClass.ShowSys(504);
		}
    }

    /// <summary>
    /// Returns from the result panel to input with an empty field, sliding both panels in from the
    /// same offsets Show uses.
    /// </summary>
    public void CancelButtonClick() {
        InputID.text = string.Empty;
        InfoLayer.SetActive(true);
        IDInputLayer.SetActive(true);
        ResultLayer.SetActive(false);
        InputIDFadeInOut.MoveEffect(1100f, 0f, UIFadeInOut.DefSpeed, false);
        InfoFadeInOut.MoveEffect(-1100f, 0f, UIFadeInOut.DefSpeed, false);
    }

    /// <summary>
    /// Uses the player found by the last search. If a string key is absent, TryGetValue leaves
    /// caption or body null, and that null is passed on to Send.
    /// </summary>
    public void MailButtonClick() {
        string caption;
        AS_StringTable.Instance.stringMap.TryGetValue(1300512, out caption);
        string body;
        AS_StringTable.Instance.stringMap.TryGetValue(1300513, out body);
        AS_MailDialogClass.Send(FriendData, caption, body);
    }

    /// <summary>
    /// The retry path of SendClientFriendInvite calls this method again, so each retry shows the
    /// connecting message once more.
    /// </summary>
    public void InviteButtonClick() {
        AS_ConnectingMsgClass.Show();
        StartCoroutine(SendClientFriendInvite());
    }

    /// <summary>
    /// Shows the leader character of the last found player.
    /// </summary>
    public void CharInfoButtonClick() {
        AS_CharStatusClass.ShowOtherPlayer(FriendData.leaderChar);
    }

    // Facebook & Twitter

    public void FBClick() {
        // Does nothing while the SDK is not initialized. An existing login posts at once;
        // otherwise the feed is posted from LoginCallback after the login succeeds.
        if (FB.IsInitialized) {
            if (FB.IsLoggedIn) {
                postFeed();
            }
            else {
                AS_ConnectingMsgClass.Show();
                FB.LogInWithPublishPermissions(new List<string>() { "email", "publish_actions" , "user_friends", "user_likes"}, LoginCallback);
            }
        }
    }

    public void TwtClick() {
        // Formats the player's UID into a localized template, URL-escapes it and opens the tweet
        // web intent in the browser.
        Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(string.Format(ST.sys(534), AS_GlobalData.Instance.playerData.UID)));
    }

    /// <summary>
    /// The caption depends only on whether the localization is Japanese. The link, picture and the
    /// two description texts come from system strings, and the player's UID is appended to both
    /// description texts.
    /// </summary>
    private void postFeed() {
        AS_Log.Log("Posting Feed");
        string caption = string.Empty;
        switch(AS_ProjectSetting.Instance.localization){
        case AS_Localization.Japanese:
            caption = "《 Astral Stairways 》";
            break;
        default:
            caption = "《星界之梯AS》";
            break;
        }
        if (FB.IsInitialized) {
            FB.FeedShare(
                string.Empty,
                new System.Uri(ST.sys(548)),
                caption,
                ST.sys(530) + AS_GlobalData.Instance.playerData.UID,
                ST.sys(529) + AS_GlobalData.Instance.playerData.UID,
                new System.Uri(ST.sys (537)),
                string.Empty,
                ShareCallback
                );
        }

    }

    /// <summary>
    /// Only logs the result, and an error takes precedence over the raw response.
    /// </summary>
    private void ShareCallback(IShareResult result) {
        if (!string.IsNullOrEmpty(result.Error)) {
            AS_Log.Log("ShareCallback Error Response:\n" + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.RawResult)) {
            AS_Log.Log("ShareCallback Success Response:\n" + result.RawResult);
        }
    }

    /// <summary>
    /// Hides the connecting message on every outcome. The feed is posted only if the SDK reports a
    /// login afterwards, so a failed or cancelled login ends here.
    /// </summary>
    private void LoginCallback(ILoginResult result) {
        if (!string.IsNullOrEmpty(result.Error)) {
            AS_Log.Log("LoginCallback Error Response:\n" + result.Error);
        } else if (!string.IsNullOrEmpty(result.RawResult)) {
            AS_Log.Log("LoginCallback Success Response");
        }
        AS_ConnectingMsgClass.hide();
        if (FB.IsInitialized && FB.IsLoggedIn) {
            OnLoggedIn();
            postFeed();
        }
    }

    /// <summary>
    /// Requests the user's friends with their installed field, passing the current access token in
    /// the query string.
    /// </summary>
    void FBInvites() {
        WWWForm form = new WWWForm();
        if (FB.IsInitialized) {
            FB.API("/me/friends?access_token=" + AccessToken.CurrentAccessToken.TokenString + "&fields=id,installed", HttpMethod.GET, FBInvitesCallback, form);
        }
    }
    
    /// <summary>
    /// Adds a friend's id whenever the entry contains an "installed" key, whatever its value. All
    /// collected ids go into a single app request.
    /// </summary>
    public void FBInvitesCallback(IGraphResult cb) {
        var dataDictionary = cb.ResultDictionary;
        if (dataDictionary != null) {
            var friends = dataDictionary["data"] as List<object>;
            List<string> invitableFriendsId = new List<string>();
            foreach(Dictionary<string, object> dict in friends) {
                object value = string.Empty;
                if (dict.TryGetValue("installed", out value)) {
                    invitableFriendsId.Add(dict["id"].ToString());
                }
            }
            if (FB.IsInitialized) {
                FB.AppRequest(
                    "Play AS!",
                    invitableFriendsId.ToArray(),
                    null,
                    null,
                    null,
                    string.Empty,
                    "Play AS with ME!",
                    null
                    );
            }
        }
    }
    
    /// <summary>
    /// Logs the user ID from the current access token.
    /// </summary>
    private void OnLoggedIn() {
        AS_Log.Log("Logged in. ID: " + AccessToken.CurrentAccessToken.UserId);
    }

    /// <summary>
    /// Builds the same tweet URL as TwtClick.
    /// </summary>
    private void ShareToTwitter() {
        Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(string.Format(ST.sys(534), AS_GlobalData.Instance.playerData.UID)));
    }

    // http NetWork
    private IEnumerator SendClientFriendInvite() {
        // On a timeout or parse error, the retry goes through InviteButtonClick, which sends the
        // request again for the same FriendData.
        AS_ClientRequestFriend command = new AS_ClientRequestFriend();
        command.Execute(FriendData.UID);
        while(true) {
            yield return null;
            if (command.IsTimeout()) {
                AS_ConnectingMsgClass.ReConnecting(InviteButtonClick);
                yield break;
            }
            if (command.CheckReply())
                break;
        }
        AS_ConnectingMsgClass.hide();
        if (command.ParseError()) {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(InviteButtonClick);
            yield break;
        }
        // On success the result panel closes and Show resets the screen to input. On failure the
        // server's prompt message is shown and the result panel stays.
        if (command.result) {
            AS_MessageClass.ShowSys(503);
            ResultLayer.SetActive(false);
            Show();
        } else {
            AS_MessageClass.Show(command.promptMsg);
        }
    }
}
