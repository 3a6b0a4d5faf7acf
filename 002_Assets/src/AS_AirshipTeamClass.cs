/*
 * Builds the party panel for one airship device slot from global data and lets the player edit,
 * upgrade or clear that party. CreateUI creates the layer inactive under the main UI anchor, and
 * Show(slot) turns it on and runs BuildData. BuildData reads the slot's party list, the device
 * experience and the device and character tables. From these it fills the character boxes, level,
 * majority element, stat texts and stat bars. Start swaps the localized text sprites in a
 * coroutine, and ClearButtonClick sends an empty party to the server, then rebuilds this panel and
 * refreshes the airship's device.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_AirshipTeamClass : MonoBehaviour {
    public UnityEngine.TextMesh TitleText;
    /// <summary>
    /// Five boxes, matching the cap of five party entries in BuildData; filled boxes are packed to
    /// the front and the rest are blanked.
    /// </summary>
    public GameObject[] CharSlot = new GameObject[5];
    /// <summary>
    /// Bar arrays are indexed in the order HP, ATK, DEF, HEL, the same order BuildData builds its
    /// value arrays in.
    /// </summary>
    public GameObject[] BarChar = new GameObject[4];
    public GameObject[] BarBase = new GameObject[4];
    public tk2dTextMesh Level;
    public tk2dTextMesh PowerTotal;
    public tk2dTextMesh PowerBase;
    public tk2dTextMesh PowerChar;
    public GameObject DeviceIcon;
    public GameObject Element;
    public GameObject ElementNone;
    public UnityEngine.TextMesh ElementText;

    /// <summary>
    /// Device slot key, used for the party and experience lookups, the device table, the title
    /// string and the device material name.
    /// </summary>
    private int Slot;
    /// <summary>
    /// Zero-based row into the device's statTable, shown to the player as "Lv" plus one.
    /// </summary>
    private int LevelIndex;

    public static AS_AirshipTeamClass instance;
    private tk2dSpriteCollectionData CollectionData;

    void Awake() {
        instance = this;
    }

    void Start() {
        StartCoroutine(LoadCollectionData());
    }

    /// <summary>
    /// Loads two sprite collections one after the other, polling the loader each frame. Each loader
    /// is reset once its Data is taken, and a null collection skips that group of sprite swaps.
    /// </summary>
    IEnumerator LoadCollectionData() {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/PartyEditTextSpriteCollection");
        while (!loader.Loaded)
            yield return null;

        CollectionData = loader.Data;
        loader.Reset();
        if (CollectionData != null) {
            Transform path = gameObject.transform.Find("StateLayout");
            // The same four stat-label sprites go under both StateLayout and ValueLayout, child
            // names Type1 to Type4.
            AS_EditorSetSprite.SetSprite(path, "Type1", CollectionData, "text_hp");
            AS_EditorSetSprite.SetSprite(path, "Type2", CollectionData, "text_atk");
            AS_EditorSetSprite.SetSprite(path, "Type3", CollectionData, "text_def");
            AS_EditorSetSprite.SetSprite(path, "Type4", CollectionData, "text_hel");

            path = gameObject.transform.Find("ValueLayout");
            AS_EditorSetSprite.SetSprite(path, "Type1", CollectionData, "text_hp");
            AS_EditorSetSprite.SetSprite(path, "Type2", CollectionData, "text_atk");
            AS_EditorSetSprite.SetSprite(path, "Type3", CollectionData, "text_def");
            AS_EditorSetSprite.SetSprite(path, "Type4", CollectionData, "text_hel");
        }

        loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/AirshipText2SpriteCollection");
        while (!loader.Loaded)
            yield return null;

        CollectionData = loader.Data;
        loader.Reset();
        if (CollectionData != null) {
            AS_EditorSetSprite.SetSprite(gameObject, "ValueLayout/LevelUpButton/ButtonGraphic/Icon", CollectionData, "TextC_Upgrade");

            AS_EditorSetSprite.SetSprite(gameObject, "CharLayer/EditButton/ButtonGraphic/Icon", CollectionData, "TextA_Edit");
            AS_EditorSetSprite.SetSprite(gameObject, "CharLayer/ClearButton/ButtonGraphic/Icon", CollectionData, "TextA_Clear");
        }
    }

    void OnDestroy() {
        instance = null;
    }

    /// <summary>
    /// Does nothing while an instance exists. Setting transform.parent keeps the world position, so
    /// the prefab's local position is copied back afterwards.
    /// </summary>
    static public void CreateUI() {
        if (instance == null) {
            GameObject prefab = Resources.Load("UIPrefabs/AirshipTeamLayer", typeof(GameObject)) as GameObject;
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
            go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            go.transform.localPosition = prefab.transform.localPosition;

            go.SetActive(false);
        }
    }

    static public void DestroyUI() {
        if (instance != null) {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    public void OnBackButtonClick() {
        DestroyUI();
    }

    /// <summary>
    /// Slot must be set before BuildData, which reads it throughout.
    /// </summary>
    public void Show(int slot) {
        gameObject.SetActive(true);
        Slot = slot;
        BuildData();
    }

    /// <summary>
    /// Rebuilds the panel with the current Slot, for example after the party was cleared.
    /// </summary>
    public void Refeach() {
        BuildData();
    }

    void BuildData() {
        int startID = base.GetComponent<UITextMeshClass>().GetStartID(); 
        // Title string id is offset by the slot, for example slot 2 gives startID + 82.
        TitleText.text = ST.s(startID + 80 + Slot);
		
		// If no material resource exists for this slot, the icon keeps its current material.
		Object device = Resources.Load("Airship/airship_Device_" + Slot); 
		if (device != null) 
			DeviceIcon.GetComponent<Renderer>().material = (Material)device;

        List<int> party;
        // A slot with no party entry gets an empty list, so every character box is blanked below.
        if (!AS_GlobalData.Instance.airshipData.party.TryGetValue(Slot, out party))
            party = new List<int>();

        AS_LevelStat charStat = new AS_LevelStat();
        AS_LevelStat baseStat = new AS_LevelStat();

        int exp = 0;
        // Reset so that a slot with no experience record uses the first stat row.
        LevelIndex = 0;
        if (AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue(Slot, out exp))
            LevelIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(exp);                        

        // With no device definition the base stats stay at their defaults and the level text is
        // empty. Character stats are also not added, because the rate loop below needs def.
        AS_AirShipDeviceDefine def = AS_AirShipDeviceTable.Instance().FindDevice(Slot);
        if (def != null) {
            baseStat.HP = def.statTable[LevelIndex].stat.HP;
            baseStat.ATK = def.statTable[LevelIndex].stat.ATK;
            baseStat.DEF = def.statTable[LevelIndex].stat.DEF;
            baseStat.HEL = def.statTable[LevelIndex].stat.HEL;

            Level.text = "Lv " + (LevelIndex + 1);
        }
        else
            Level.text = string.Empty;

        int element = 0;
        int elementCount = 0;
        Dictionary<int, int> elementDatas = new Dictionary<int, int>();

        int index = 0;
        // Reads at most five entries and skips negative UIDs and unknown characters. index counts
        // only the boxes actually filled.
        for (int i = 0; i < party.Count && i < 5; ++i) {
            if (party[i] >= 0) {
                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party[i]);
                if (charData != null) {
                    AS_CharacterDefine def2 = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
                    if (def2 != null) {
                        // Counts each character's first element. elementCount includes only
                        // characters whose definition was found.
                        if (elementDatas.ContainsKey((int)def2.element1))
                            elementDatas[(int)def2.element1]++;
                        else
                            elementDatas.Add((int)def2.element1, 1);

                        elementCount++;
                    }

                    AS_LevelDefine levelDef = AS_LevelTable.Instance.GetLevelTable(charData.ID);
                    if (levelDef != null && def != null) {
                        // The character's level is used directly as the row index into its level
                        // table.
                        AS_LevelStat stat = levelDef.stat[charData.level];

                        // Each stat is the level stat plus the character's bonus, times the device
                        // rate, truncated per character. For example HP 1000 plus 200 at rate 0.5
                        // adds 600.
                        charStat.HP += (int)((stat.HP + charData.addHp) * def.charRate[0]);
                        charStat.ATK += (int)((stat.ATK + charData.addAtk) * def.charRate[1]);
                        charStat.DEF += (int)((stat.DEF + charData.addDef) * def.charRate[2]);
                        charStat.HEL += (int)((stat.HEL + charData.addHel) * def.charRate[3]);
                    }

                    AS_CharacterBoxButtonClass boxScript = CharSlot[index].GetComponent<AS_CharacterBoxButtonClass>();
                    boxScript.SetInfo(charData, gameObject);
                    boxScript.ShowRare();
                    index++;
                }
            }
        }

        // An element needs a strict majority: 3 of 5 wins, 2 of 4 does not. At most one element
        // can pass, so the loop order does not matter, and with no majority element stays 0.
        foreach(KeyValuePair<int, int> iter in elementDatas) {
            if (iter.Value * 2 > elementCount) {
                element = iter.Key;
                break;
            }
        }
        // Element 0 means no majority, so the "none" marker is shown instead of the element
        // sprite.
        ElementNone.SetActive(element == 0);
        Element.SetActive(element != 0);

        // Indexed directly by the element value, so element values must stay within 0 to 5.
        string[] name = new string[] { "Element-light-b", "Element-fire-b", "Element-water-b", "Element-wood-b", "Element-light-b", "Element-dark-b" };
        Element.GetComponent<tk2dSprite>().SetSprite(name[element]);
        ElementText.text = ST.s(startID + 10) + "\n" + ST.sys(340 + element);

        // Blanks every box after the last filled one by hiding its icon, element and status
        // displays.
        for (int i = index; i < CharSlot.Length; ++i) {
            AS_CharacterBoxButtonClass boxScript = CharSlot[i].GetComponent<AS_CharacterBoxButtonClass>();
            boxScript.ButtonGraphic.transform.Find("Icon").GetComponent<MeshRenderer>().enabled  = false;
            boxScript.ButtonGraphic.transform.Find("Element").gameObject.SetActive(false);
            boxScript.HideAllStatus();
        }

		PowerBase.text = baseStat.HP + "\n" + baseStat.ATK + "\n" + baseStat.DEF + "\n" + baseStat.HEL;
		// A bonus line is shown with a plus sign only when it is positive; zero gives an empty
		// line.
		PowerChar.text = (charStat.HP > 0 ? ("+" + charStat.HP) : string.Empty) + "\n" + (charStat.ATK > 0 ? ("+" + charStat.ATK) : string.Empty) + "\n" + (charStat.DEF > 0 ? ("+" + charStat.DEF) : string.Empty) + "\n" + (charStat.HEL > 0 ? ("+" + charStat.HEL) : string.Empty);
        // Sums all eight values. The "#,#0" format adds group separators, for example 12345
        // becomes "12,345" in cultures that use commas.
        PowerTotal.text = (charStat.HP + charStat.ATK + charStat.DEF + charStat.HEL + baseStat.HP + baseStat.ATK + baseStat.DEF + baseStat.HEL).ToString("#,#0");

        int[] baseData = new int[4] { baseStat.HP, baseStat.ATK, baseStat.DEF, baseStat.HEL };
        // Totals per stat. BarChar is scaled to these and BarBase to the base values alone, both
        // against the same scale.
        int[] charData2 = new int[4] { charStat.HP + baseStat.HP, charStat.ATK + baseStat.ATK, charStat.DEF + baseStat.DEF, charStat.HEL + baseStat.HEL };

        int size = 0;
        for (int i = 0; i < charData2.Length; ++i) {
            if (charData2[i] > size)
                size = charData2[i];
        }

        // Scale ceiling: any maximum below 2500 gives 2500, including 0. Otherwise it is the next
        // multiple of 5000 strictly above, for example 7300 gives 10000 and 5000 gives 10000. size
        // is therefore never zero and the bars stay below full height.
        if (size < 2500)
            size = (size / 2500 + 1) * 2500;
        else
            size = (size / 5000 + 1) * 5000;

        for (int i = 0; i < baseData.Length; ++i) {
            BarBase[i].transform.localScale = new Vector3(1, (float)baseData[i] / (float)size, 1);
        }

        for (int i = 0; i < charData2.Length; ++i) {
            BarChar[i].transform.localScale = new Vector3(1, (float)charData2[i] / (float)size, 1);
        }
    }

    /// <summary>
    /// Opens the character list for this slot and then closes this panel.
    /// </summary>
    public void EditButton() {
        AS_AirshipCharListClass.CreateUI();
        AS_AirshipCharListClass.instance.Show(Slot);
        DestroyUI();
    }

    /// <summary>
    /// Opens the upgrade dialog over this panel without closing it.
    /// </summary>
    void LevelUpButtonClick() {
        AS_AirshipDeviceUpgradeDlgClass.CreateUI();
        AS_AirshipDeviceUpgradeDlgClass.instance.Show(Slot);
    }

    /// <summary>
    /// A new sequence number is taken only here, so reconnect retries reuse it.
    /// </summary>
    public void ClearButtonClick()
    {
        AS_Client.NewSeqNo();

        AS_ConnectingMsgClass.Show();

        ClientClearAirshipParty();
    }

    /// <summary>
    /// Also passed as the retry callback to the reconnect dialog.
    /// </summary>
    void ClientClearAirshipParty() {
        StartCoroutine(SendClientClearAirshipParty());
    }

    IEnumerator SendClientClearAirshipParty() {
        AS_ClientSetAirshipParty command = new AS_ClientSetAirshipParty();

        // One zero entry for each of the five party positions.
        var partyList = new List<int>();
        partyList.Add(0);
        partyList.Add(0);
        partyList.Add(0);
        partyList.Add(0);
        partyList.Add(0);

        command.Execute(Slot, partyList);

        // Polls each frame. On timeout the coroutine ends and the reconnect dialog decides whether
        // to run ClientClearAirshipParty again with a new command.
        do {
            yield return null;
            if (command.IsTimeout()) {
                AS_ConnectingMsgClass.ReConnecting(ClientClearAirshipParty);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        // A reply that fails to parse shows the connecting message again and offers a reconnect.
        if (command.ParseError()) {
            AS_Log.Error("Parse Reply Fail");

            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientClearAirshipParty);
            yield break;
        }

        // On success both this panel and the airship's device view are refreshed; otherwise the
        // server's prompt message is shown.
        if (command.result) {
            Refeach();
            AS_AirshipClass.instance.RefreshShipDevice(Slot);
        }
        else
            AS_MessageClass.Show(command.promptMsg);
    }
}
