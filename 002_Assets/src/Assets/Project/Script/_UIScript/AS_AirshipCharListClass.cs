/*
 * Shows a scrolling grid of owned character buttons, cloned from a template, from which the player
 * picks up to five characters for one airship slot; characters whose definition has cost 999 are
 * left out. Show copies the slot's current party into a working list and gathers the UIDs used by
 * other slots so those buttons are marked unselectable. BuildList, UpdateCharListByFilter and
 * UpdateCharListPos then create, filter and lay out the buttons in that order. Tapping a character
 * toggles it in the party and renumbers the badges, and OK sends the party to the server and
 * returns to the team screen on success. A static instance is held while the layer exists, and a
 * coroutine loads or frees button icons as the content scrolls.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

// [1106] 【TOWN】【AIRSHIP】空艇-展示的キャラをセットする（UI）
// [1107] 【TOWN】【AIRSHIP】空艇-他空艇でセットされているキャラクターを除外する
public class AS_AirshipCharListClass : MonoBehaviour
{
    public tk2dUIScrollableArea ScrollAreaClass;
    public GameObject DummyButton;
    /// <summary>
    /// Buttons that passed the current filter, kept in charButtonList order; layout and icon
    /// loading work only on this list.
    /// </summary>
    protected List<AS_CharacterBoxButtonClass> charDisplayList = new List<AS_CharacterBoxButtonClass> ();
    /// <summary>
    /// One button per listed character; UpdateCharListBySort reorders it to follow the sorted
    /// charData.
    /// </summary>
    private List<AS_CharacterBoxButtonClass> charButtonList = new List<AS_CharacterBoxButtonClass> ();
    private int Slot;
    /// <summary>
    /// UIDs chosen for this slot, in pick order; a member's index plus one is the number on its
    /// badge, and SelectChar caps the list at five.
    /// </summary>
    private List<int> partyList = new List<int> ();
    /// <summary>
    /// False lays the grid out front to back, true lays it out reversed; OrderButtonClick toggles
    /// it.
    /// </summary>
    private bool SortOrder;
    public GameObject SortTitle;
    private GameObject SortMenu;
    protected tk2dSprite SpriteSortTitle;
    /// <summary>
    /// Type header objects indexed by character type value, created on first need by
    /// UpdateCharListPos.
    /// </summary>
    private GameObject[] TitleType = new GameObject[10];
    public tk2dSpriteCollectionData TypeCollectionData;

    /// <summary>
    /// MainObject
    /// </summary>
    private GameObject MainObject;

    /// <summary>
    /// The list of the char UIDs set in other airships
    /// </summary>
    private List<int> FilterList = new List<int> ();

    /// <summary>
    /// The list of the select char UIDs
    /// </summary>
    private List<int> SelectCharUID = new List<int> ();

    private AS_BackButtonClass SortBackButton;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy or DestroyUI, so it is null whenever no layer exists.
    /// </summary>
    public static AS_AirshipCharListClass instance = null;

    private void Awake ()
    {
        instance = this;
    }

    private void Start ()
    {
        // Sprite collections arrive asynchronously, so buttons and menus built before they finish
        // are patched as each one loads.
        StartCoroutine (LoadCollectionData());
    }

    // TextSpriteCollection読み込み
    private IEnumerator LoadCollectionData ()
    {
        // Each loader is polled until Loaded before Data is read, then Reset so the loader can be
        // reused for the next collection.
        var loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath () + "/UI/CommonTextSpriteCollection");
        while (!loader.Loaded)
                yield return null;
        var CollectionData = loader.Data;
        loader.Reset ();
        if (CollectionData != null) {
            AS_EditorSetSprite.SetSprite (gameObject, "OkButton/ButtonGraphic/Text", CollectionData, "YES");
        }

        loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath () + "/UI/TypeTextSpriteCollection", false);

        while (!loader.Loaded)
            yield return null;
        TypeCollectionData = loader.Data;
        loader.Reset ();
        if (CollectionData != null) {
            SortMenu.GetComponent<AS_SortMenuClass> ().SetTypeCollectionData (TypeCollectionData);
        }

        // SortMenu.SetSortCollectionData(CollectionData) がSortCollectionData=nullで行われるのを防ぐ
        while (SortTitle == null || SortTitle.GetComponent<AS_CharSortTitleClass> ().CollectionData == null)
            yield return null;
        // SortMenu is created by CreateSort, which Show calls.
        SortMenu.GetComponent<AS_SortMenuClass> ().SetSortCollectionData (SortTitle.GetComponent<AS_CharSortTitleClass> ().CollectionData);

        loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath () + "/UI/RaceTextSpriteCollection", false);
        while (!loader.Loaded)
            yield return null;
        CollectionData = loader.Data;
        loader.Reset ();
        // Setting the template covers buttons cloned later, and the loop below patches buttons
        // BuildList already cloned.
        DummyButton.GetComponent<AS_CharacterBoxButtonClass> ().RaceSpriteCollection = CollectionData;

        for (int i = 0; i < charButtonList.Count; ++i) {
            charButtonList [i].GetComponent<AS_CharacterBoxButtonClass> ().RaceSpriteCollection = CollectionData;
        }
        // SortMenu.SetRaceCollectionData(CollectionData) がRaceCollectionData=nullで行われるのを防ぐ
        while (!SortMenu.activeSelf)
            yield return null;
        if (CollectionData != null) {
            SortMenu.GetComponent<AS_SortMenuClass> ().SetRaceCollectionData (CollectionData);
        }
    }

    // キャラクタータイプ画像を処理が終わってから設定
    private IEnumerator SetCharTypeSprite (tk2dSprite sp, string spName)
    {
        // Lets UpdateCharListPos create type headers before the type collection has loaded; the
        // sprite is applied once it arrives.
        while (TypeCollectionData == null) {
            yield return null;
        }
        sp.SetSprite (TypeCollectionData, spName);
    }

    private void OnDestroy ()
    {
        instance = null;
    }

    public static GameObject CreateUI ()
    {
        // Instantiates under the main UI anchor, keeps the prefab's local position and leaves the
        // layer inactive until Show.
        var	prefab = Resources.Load ("UIPrefabs/AirshipCharListLayer", typeof(GameObject)) as GameObject;
        
        GameObject obj = Instantiate (prefab) as GameObject;
        obj.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
        obj.transform.localPosition = prefab.transform.localPosition;
        obj.SetActive (false);
        return obj;
    }

    public void CreateSort ()
    {
        GameObject prefab = Resources.Load ("UIPrefabs/SortTitle", typeof(GameObject)) as GameObject;
        SortTitle = Instantiate (prefab) as GameObject;
        SortTitle.transform.parent = transform;
        Vector3 pos = prefab.transform.localPosition;
        pos.x = 150;
        pos.y = 665;
        SortTitle.transform.localPosition = pos;
        SortTitle.name = "SortTitle";
        SpriteSortTitle = SortTitle.transform.Find ("Text").GetComponent<tk2dSprite> ();
        			
        tk2dUIItem clickItem = SortTitle.transform.Find ("TitleButton").GetComponent<tk2dUIItem> ();
        // Clicks reach this object by SendMessage, so these strings must match the names of
        // SortTitleButtonClick and OrderButtonClick.
        clickItem.sendMessageTarget = gameObject;
        clickItem.SendMessageOnClickMethodName = "SortTitleButtonClick";
        clickItem = SortTitle.transform.Find ("OrderButton").GetComponent<tk2dUIItem> ();
        clickItem.sendMessageTarget = gameObject;
        clickItem.SendMessageOnClickMethodName = "OrderButtonClick";			

        prefab = Resources.Load ("UIPrefabs/SortLayer", typeof(GameObject)) as GameObject;
        SortMenu = Instantiate (prefab) as GameObject;
        SortMenu.transform.parent = transform;
        pos = prefab.transform.localPosition;
        pos.y = 150;
        SortMenu.transform.localPosition = pos;
        SortMenu.name = "SortLayer";
        // The sort layer starts hidden; SortTitleButtonClick opens it through
        // AS_SortMenuClass.Show.
        SortMenu.SetActive (false); 			
        SortBackButton = SortMenu.GetComponent<AS_BackButtonClass> ();
    }

    public static void DestroyUI ()
    {
        if (instance != null) {
            Destroy (instance.gameObject);
            instance = null;
            // Unloading after the destroy releases assets that only this layer referenced.
            Resources.UnloadUnusedAssets ();
        }
    }

    private void OnBackButtonClick ()
    {
        // The team screen is created and shown for the same slot before this layer is destroyed.
        AS_AirshipTeamClass.CreateUI ();
        AS_AirshipTeamClass.instance.Show (Slot);
        DestroyUI ();
    }

    public void Show (int slot)
    {
        gameObject.SetActive (true);
        CreateSort ();

        // Slot, partyList and FilterList must be filled before BuildList, which reads them to set
        // badges and selectability; filtering must run before positioning because
        // UpdateCharListPos lays out only charDisplayList.
        Slot = slot;

        List<int> memberList = null;
        // A slot with no entry starts with an empty party.
        if (AS_GlobalData.Instance.airshipData.party.TryGetValue (Slot, out memberList)) {
            partyList.AddRange (memberList);
        } else {
            partyList = new List<int>();
        }

        var dic = AS_GlobalData.Instance.airshipData.party;
        // Example: party {1:[10,11], 2:[20]} and Show(1) give partyList [10,11] and FilterList
        // [20].
        foreach (KeyValuePair<int, List<int>> item in dic) {
            if (item.Key != Slot) {
                FilterList.AddRange(item.Value);
            }
        }

        BuildList ();
        UpdateCharListByFilter ();
        UpdateCharListPos ();
    }

    public void BuildList ()
    {
        GameObject	obj;
        int			selected = 0;
        int			count = 0;
        // Clones DummyButton once per character, names the clone after the character ID and sets
        // its badge from partyList.
        for (int i = 0; i < AS_GlobalData.Instance.charData.Count; ++i) {
            AS_CharacterDefine cDefine = AS_CharacterTable.Instance.GetCharDefine (AS_GlobalData.Instance.charData [i].ID);
            
            // コストが999の主人公たちを対象から外す
            if (cDefine != null && cDefine.cost == 999)
                continue;
            
            obj = Instantiate (DummyButton) as GameObject;
            charButtonList.Add (obj.GetComponent<AS_CharacterBoxButtonClass> ());
            obj.transform.parent = DummyButton.transform.parent;
            obj.transform.localScale = DummyButton.transform.localScale;
            obj.name = AS_GlobalData.Instance.charData [i].ID.ToString ();
            obj.SetActive (true);
            
            AS_CharacterBoxButtonClass tempBoxClass = obj.GetComponent<AS_CharacterBoxButtonClass> ();
            tempBoxClass.SetInfo (AS_GlobalData.Instance.charData [i], gameObject, null);
            int uid = AS_GlobalData.Instance.charData [i].UID;
            // Characters already placed in another airship stay listed but cannot be selected.
            tempBoxClass.CanSelectEnable(!FilterList.Exists(x => x == uid));

            GameObject Equip = tempBoxClass.transform.Find ("Equip").gameObject;
            GameObject Count = tempBoxClass.transform.Find ("Count").gameObject;

            // Example: partyList [10,11] gives UID 11 index 1, so its badge reads 2.
            if ((selected = partyList.FindIndex (x => x == uid)) >= 0) {
                Equip.SetActive (true);
                Count.SetActive (true);
                Count.GetComponent<tk2dTextMesh>().text = (selected + 1).ToString ();
            } else {
                Equip.SetActive (false);
                Count.SetActive (false);
            }

            ++count;
        }

        // A first estimate from the full charData count, skipped characters included: 12
        // characters give 12/5+1 = 3 rows, so 0.6+0.1 = 0.7. UpdateCharListPos overwrites it.
        ScrollAreaClass.ContentLength = Mathf.Abs (-0.2f * (AS_GlobalData.Instance.charData.Count / 5 + 1)) + 0.1f;
    }

    //charUID
    public void SelectChar (int uid)
    {
        // 選択されている場合は削除する
        if (partyList.Exists (x => x == uid)) {
            partyList.Remove (uid);
        } else {
            // 選択可能数の上限以上
            if (partyList.Count >= 5)
                return;
            // 未選択
            partyList.Add (uid);
        }

        int selected = 0;
        for (int i = 0; i < charButtonList.Count; ++i) {
            AS_CharacterBoxButtonClass boxClass = charButtonList [i].GetComponent<AS_CharacterBoxButtonClass> ();
            int id = boxClass.charUID;
            GameObject equip = boxClass.transform.Find ("Equip").gameObject;
            GameObject count = boxClass.transform.Find ("Count").gameObject;

            if ((selected = partyList.FindIndex (x => x == id)) >= 0) {
                equip.SetActive (true);
                count.SetActive (true);
                count.GetComponent<tk2dTextMesh>().text = (selected + 1).ToString ();
            } else {
                equip.SetActive (false);
                count.SetActive (false);
            }
        }
    }

    public void OkButtonClick ()
    {
        // A new sequence number is taken and the connecting message shown before the request
        // starts.
        AS_Client.NewSeqNo ();
        AS_ConnectingMsgClass.Show ();
        ClientSetAirshipParty ();
    }

    private void ClientSetAirshipParty ()
    {
        StartCoroutine (SendClientSetAirshipParty ());
    }

    /// <summary>
    /// Polls once per frame until a reply arrives. A timeout or a parse error hands
    /// ClientSetAirshipParty to the reconnect prompt, which restarts the whole send. A true result
    /// refreshes the slot's airship device and returns to the team screen, destroying this layer;
    /// otherwise the server's message is shown and the layer stays open.
    /// </summary>
    private IEnumerator SendClientSetAirshipParty ()
    {
        AS_ClientSetAirshipParty command = new AS_ClientSetAirshipParty ();
        command.Execute(Slot, partyList);

        do {
            yield return null;
            
            if (command.IsTimeout ()) {
                AS_ConnectingMsgClass.ReConnecting (ClientSetAirshipParty);
                yield break;
            }
        } while (!command.CheckReply ());
        AS_ConnectingMsgClass.hide ();

        if (command.ParseError ()) {
            AS_Log.Error ("Parse Reply Fail");
            AS_ConnectingMsgClass.Show ();
            AS_ConnectingMsgClass.ReConnecting (ClientSetAirshipParty);
            yield break;
        }

        if (command.result == true) {
            AS_AirshipClass.instance.RefreshShipDevice (Slot);
            OnBackButtonClick ();
        } else {
            AS_MessageClass.Show (command.promptMsg);
        }
    }

    public void UpdateCharListBySort ()
    {
        tk2dUIScrollableArea scroll = ScrollAreaClass;
        scroll.contentContainer.transform.localPosition += new Vector3(0.0f, 0.0001f, 0);
        // Sorts the shared charData in place; the buttons are then reordered to match it.
        AS_GlobalData.Instance.CharSorting (AS_GlobalData.Instance.charSortType);

        AS_CharacterBoxButtonClass tempClass;
        int pos = 0;
        // Selection-style pass: for each character in sorted order, the matching button is swapped
        // into the next free position. Example: charData UIDs [B,A,C] and buttons [A,B,C]; k=0
        // finds B at j=1 and swaps to [B,A,C]; A and C are then already in place. Characters with
        // no button, such as cost-999 ones, match nothing and are passed over.
        for (int k = 0; k < AS_GlobalData.Instance.charData.Count && pos < charButtonList.Count; ++k) {
            for (int j = pos; j < charButtonList.Count; ++j) {
                if (AS_GlobalData.Instance.charData [k].UID == charButtonList [j].charUID) {
                    if (pos != j) {
                        tempClass = charButtonList [pos];
                        charButtonList [pos] = charButtonList [j];
                        charButtonList [j] = tempClass;
                    }
                    ++pos;
                    break;
                }
            }
        }

        for (int i = 0; i < charButtonList.Count; ++i) {
            charButtonList [i].ShowStatus (AS_GlobalData.Instance.charSortType);
        }
        // Refiltering and relaying out keep charDisplayList in the new button order.
        UpdateCharListByFilter ();
        UpdateCharListPos ();
    }

    public void SortTitleButtonClick ()
    {
        if (SortMenu != null) {
            SortMenu.GetComponent<AS_SortMenuClass> ().Show (gameObject);
        }
    }

    public void OrderButtonClick ()
    {
        SortOrder = !SortOrder;
        Transform sortButton = SortTitle.transform.Find ("OrderButton/ButtonGraphic/Sprite0").transform;
        // The order arrow is mirrored vertically; only the layout is redone, and no re-sort takes
        // place.
        sortButton.localScale = new Vector3 (1, SortOrder ? -1 : 1, 1);

        UpdateCharListPos ();
    }

    /// <summary>
    /// Counts races by probing ST.s keys from 1 upward until one is empty. If none of 1 to 29 is
    /// empty, raceMax stays 0 and the flags are left as they are.
    /// </summary>
    public void UpdateCharListByFilter ()
    {
        int raceMax = 0;
        // レース数確認
        for (int i = 1; i < 30; ++i) {
            if (string.IsNullOrEmpty (ST.s (1400000 + i))) {
                raceMax = i;
                break;
            }
        }
        // 情報に足りないレースの数だけ拡張する
        if (raceMax > AS_GlobalData.Instance.charFilterRace.Length) {
            bool[] raceBool = new bool[raceMax];
            AS_GlobalData.Instance.charFilterRace.CopyTo (raceBool, 0);
            for (int i = AS_GlobalData.Instance.charFilterRace.Length; i < raceMax; ++i) {
                raceBool [i] = true;
            }
            AS_GlobalData.Instance.charFilterRace = raceBool;
        }

        charDisplayList.Clear ();
        for (int i = 0; i < charButtonList.Count; ++i) {
            AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine (charButtonList [i].charID);
            
            // A button is shown when its type and element flags are on and either its first race,
            // or a second race above 0, is on. Buttons with no definition keep their current
            // active state and are left out of charDisplayList.
            if (charDef != null) {
                if (AS_GlobalData.Instance.charFilterType [(int)charDef.type1] && 
                    AS_GlobalData.Instance.charFilterElement [(int)charDef.element1]) {
                    if (AS_GlobalData.Instance.charFilterRace [charDef.race] ||
                        (charDef.race2 > 0 && AS_GlobalData.Instance.charFilterRace [charDef.race2])) {
                        charButtonList [i].gameObject.SetActive (true);
                        charDisplayList.Add (charButtonList [i]);
                        continue;
                    }
                }
            
                charButtonList [i].gameObject.SetActive (false);
            }
        }
    }

    public void UpdateCharListPos ()
    {
        // 44414 間違ってスクロールすると表示されてしまう
        // タイプ分類表示を消す
        for (int i = 0; i < TitleType.Length; ++i) {
            // All headers are hidden and reset first, so only groups present in this layout show.
            if (TitleType [i] != null) {
                TitleType [i].gameObject.SetActive (false);
                TitleType [i].transform.localPosition = new Vector3 (0, 0, 0);
            }
        }
        
        float Vpos = 0.0f;
        // Type-grouped layout: a group starts whenever the type changes while walking the list, so
        // groups stay together only when the list is ordered by type.
        if (AS_GlobalData.Instance.charSortType == AS_Define.SORT_TYPE) {
            int[] offClass = new int[10];
            // rowAdd is the row offset for the current group, in grid rows. Example: a first group
            // of 7 at 0.75 uses rows 0.75 and 1.75. Switching types adds (7-1)/5 + 2 = 3, with
            // integer division, so the next group starts at 3.75, leaving room for its header.
            float rowAdd = 0.75f;
            for (int j = 0; j < charDisplayList.Count; ++j) {
                offClass [(int)charDisplayList [j].GetCharType ()]++;
            }
            
            int typeNum = 0;
            int count = 0;
            for (int i = 0; i < charDisplayList.Count; ++i) {
                // When SortOrder is set, the same walk runs from the end of the list.
                int j = SortOrder ? charDisplayList.Count - i - 1 : i;
                if (typeNum != (int)charDisplayList [j].GetCharType ()) {
                    count = 0;
                    if (typeNum > 0 && offClass [typeNum] > 0) {
                        rowAdd += (offClass [typeNum] - 1) / 5 + 2f;
                    }
                    
                    // ここでソートして表示区切りを設置する
                    typeNum = (int)charDisplayList [j].GetCharType ();
                    if (TitleType [typeNum] == null) {
                        TitleType [typeNum] = Instantiate (ScrollAreaClass.contentContainer.transform.Find ("TitleType").gameObject) as GameObject;
                        TitleType [typeNum].transform.parent = ScrollAreaClass.contentContainer.transform.Find ("TitleType").parent;
                        StartCoroutine (SetCharTypeSprite (TitleType [typeNum].GetComponent<tk2dSprite> (), "Icon_Type" + typeNum + "s"));
                        TitleType [typeNum].transform.localScale = new Vector3 (0.001f, 0.001f, 1.0f);
                    }
                    TitleType [typeNum].gameObject.SetActive (offClass [typeNum] > 0);
                    TitleType [typeNum].transform.localPosition = new Vector3 (0.2f, -0.09f - 0.19f * (rowAdd - 1f) - 0.03f, 0.0f);
                }

                // Five buttons per row at 0.19 spacing, offset from the template's position.
                charDisplayList[j].transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.19f * (count % 5), -0.19f * (count / 5 + rowAdd), 0.0f);
                count += 1;
            }
            // The bottom extent feeds ContentLength below.
            Vpos = -0.23f - 0.2f * ((count - 1) / 5 + rowAdd);
        } else {
            int charMax = charDisplayList.Count;
            int count = 0;
            for (int i = 0; i < charDisplayList.Count; ++i) {
                if (SortOrder) {
                    // Reversed order mirrors each index, so with 7 buttons the first lands in cell
                    // 6 (column 1, row 1) and the last in cell 0.
                    charDisplayList [i].transform.localPosition = DummyButton.transform.localPosition + new Vector3 (0.19f * ((charMax - count - 1) % 5), -0.19f * ((charMax - count - 1) / 5), 0.0f);
                } else {
                    charDisplayList [i].transform.localPosition = DummyButton.transform.localPosition + new Vector3 (0.19f * (count % 5), -0.19f * (count / 5), 0.0f);
                }
                count += 1;
            }
            if(SortOrder == true){
                Vpos = -0.23f - 0.19f * (count / 5);
            } else {
                Vpos = -0.23f - 0.19f * ((count - 1) / 5);
            }
        }

        // Adds a margin below the last row so it can scroll fully into view.
        ScrollAreaClass.ContentLength = Mathf.Abs (Vpos) + 0.35f;

        // Started by name so StopCoroutine by name can end the previous loop before a new one
        // starts.
        StopCoroutine ("ScrollCheck");
        StartCoroutine ("ScrollCheck");
    }

    // スクロール可能な領域Ｔ－Ｂから指定量上側もしくは下側に超過したら不可視化コルーチンを再生成する
    private IEnumerator ScrollCheck ()
    {
        tk2dUIScrollableArea scrollArea = ScrollAreaClass.GetComponent<tk2dUIScrollableArea> ();
        Transform HiddenAnchor = scrollArea.contentContainer.transform;
        float HiddenTop = 0.0f;
        float HiddenBottom = -System.Math.Abs (scrollArea.VisibleAreaLength);
        float range = HiddenBottom - HiddenTop;
        // The show band (0.675) is narrower than the hide band (0.725) so icons near the edge do
        // not flip back and forth. With VisibleAreaLength 1.0, icons are freed above 0.725 or
        // below -1.725.
        float rangeShow = Mathf.Abs (range * 0.675f);
        float rangeHide = Mathf.Abs (range * 0.725f);
        float Top2 = HiddenTop + rangeHide;
        float Top = HiddenTop + rangeShow;
        float Bottom = HiddenBottom - rangeShow;
        float Bottom2 = HiddenBottom - rangeHide;

        // 無効化するスクリプトのコンポーネントコレクション
        tk2dUIItem tk2duit = gameObject.GetComponent<tk2dUIItem> ();
        tk2dUISoundItem tk2dsit = gameObject.GetComponent<tk2dUISoundItem> ();
        BoxCollider bc = gameObject.GetComponent<BoxCollider> ();
        
        float RelPosY = 0.0f;
        // An impossible start value makes the first pass treat the container as moved.
        float posContainerPrev = 10000.0f;
        
        // Icons for buttons shown right now are requested straight away, without waiting for a
        // scroll.
        for (int i = 0; i < charDisplayList.Count; ++i) {
            if (charDisplayList [i].gameObject.activeSelf) {
                charDisplayList [i].StartLoadIcon ();
            }
        }
        while (true) {
            // Nothing is checked while the container is still; the list is walked again only after
            // it moves.
            if (posContainerPrev == HiddenAnchor.localPosition.y) {
                yield return null;
                continue;
            }
            posContainerPrev = HiddenAnchor.localPosition.y;
            // charDisplayListはエスケープ処理をしてないが
            // タッチ描画中(ダウン→アップ)にはListの変化はないのでCount連動でok
            for (int i = 0; i < charDisplayList.Count; ++i) {
                // The container offset plus the button's local y gives its position within the
                // scroll area, compared with the bands above.
                RelPosY = posContainerPrev + charDisplayList [i].transform.localPosition.y;
                if (charDisplayList [i].gameObject.activeSelf) {
                    if (RelPosY > Top2 || RelPosY < Bottom2) {
                        charDisplayList [i].FreeOmakeIcon ();
                        continue;
                    }
                }
                if (!charDisplayList [i].gameObject.activeSelf && RelPosY < Top && RelPosY > Bottom) {
                    charDisplayList [i].StartLoadIcon ();
                }
            }
            // Two yields limit the check to at most every other frame.
            yield return null;
            yield return null;
        }
    }
}
