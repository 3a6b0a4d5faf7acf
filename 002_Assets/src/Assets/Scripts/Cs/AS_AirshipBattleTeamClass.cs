/*
 * Builds the airship battle team screen as a single on-screen instance: it lists the element of
 * each of the eight party slots, totals ship and crew stats into text and bars, and sends the
 * request to enter the selected quest. CreateUI spawns the prefab hidden, and Show or ShowInfoOnly
 * fills and reveals it. Each of those first runs DeviceElement for slots 1 to 8, which fills
 * ElementCount, and only then calls ShowInfo, which reads ElementCount to pick the ship-wide
 * element. The OK button checks stamina and item counts, then polls the server in a coroutine
 * until it replies, times out or fails.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AS_AirshipBattleTeamClass : MonoBehaviour
{
    public GameObject ShipElement;
    public GameObject ShipElementNone;
    public tk2dTextMesh Level;
    public tk2dTextMesh PowerTotal;
    public tk2dTextMesh PowerBase;
    public tk2dTextMesh PowerChar;
    public GameObject DeviceLayer;
    public TextMesh Des;
    public GameObject OKButton;
    public GameObject CloseButton;

    private AS_AirShipQuestDefine QuestDefine;
    /// <summary>
    /// Four entries, one per stat in the order HP, ATK, DEF, HEL, matching the stat arrays built in
    /// ShowInfo.
    /// </summary>
    public GameObject[] BarChar = new GameObject[4];
    public GameObject[] BarBase = new GameObject[4];

    /// <summary>
    /// Indexed by slot minus one, so slot 1 uses entry 0 and slot 8 uses entry 7.
    /// </summary>
    public GameObject[] Element = new GameObject[8];
    public GameObject[] ElementNone = new GameObject[8];

    public static AS_AirshipBattleTeamClass instance = null;
    /// <summary>
    /// Holds one element value per party slot. Index 0 is unused, and indexes 1 to 8 are written by
    /// DeviceElement and read by ShowInfo.
    /// </summary>
    private int[] ElementCount = new int[9];

    private tk2dSpriteCollectionData CollectionData;

    void Awake ()
    {
        // CreateUI and DestroyUI rely on this static to tell whether the screen already exists.
        instance = this;
    }

	void Start ()
	{
		StartCoroutine (LoadCollectionData ());
	}

	/// <summary>
	/// Loads two sprite collections one after the other, checking Loaded once per frame. The stat
	/// label sprites are swapped first, then the OK and Cancel texts. If either load yields no
	/// data, that group of labels keeps its prefab sprites.
	/// </summary>
	IEnumerator LoadCollectionData ()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath () + "/UI/PartyEditTextSpriteCollection", false);
		while (!loader.Loaded) {
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset ();

		if (CollectionData != null) {
            Transform STATETRANS = gameObject.transform.Find("StateLayout");
            AS_EditorSetSprite.SetSprite(STATETRANS, "Type1", CollectionData, "text_hp");
            AS_EditorSetSprite.SetSprite(STATETRANS, "Type2", CollectionData, "text_atk");
            AS_EditorSetSprite.SetSprite(STATETRANS, "Type3", CollectionData, "text_def");
            AS_EditorSetSprite.SetSprite(STATETRANS, "Type4", CollectionData, "text_hel");

            Transform valueTrans = gameObject.transform.Find("ValueLayout");
            AS_EditorSetSprite.SetSprite(valueTrans, "Type1", CollectionData, "text_hp");
            AS_EditorSetSprite.SetSprite(valueTrans, "Type2", CollectionData, "text_atk");
            AS_EditorSetSprite.SetSprite(valueTrans, "Type3", CollectionData, "text_def");
            AS_EditorSetSprite.SetSprite(valueTrans, "Type4", CollectionData, "text_hel");
        }

		loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath () + "/UI/CommonTextSpriteCollection", true);
		while (!loader.Loaded) {
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset ();

		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite (gameObject, "OKButton/ButtonGraphic/Text", CollectionData, "YES");
			AS_EditorSetSprite.SetSprite (gameObject, "CancelButton/ButtonGraphic/Text", CollectionData, "NO");
		}
	}

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// The instance check keeps a second copy of the screen from being spawned. The copy is
    /// attached under the main UI camera anchor and stays hidden until a Show call runs ShowInfo.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject p = (GameObject)Resources.Load("UIPrefabs/AirshipBattleTeamLayer", typeof(GameObject));
            GameObject g = (GameObject)Instantiate(p);

            g.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            // Copying the prefab's local position keeps its layout offset after the new parent is
            // set.
            g.transform.localPosition = p.transform.localPosition;
            g.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            // The static is cleared here right away, so CreateUI can spawn a fresh copy in the
            // same frame.
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    public void OnBackButtonClick()
    {
        DestroyUI();
    }

    public void Show()
    {
        Show(AS_AirshipQuestTable.Instance().Find(AS_GlobalData.Instance.SelectQuest));
    }

    public void Show(int questID)
    {
        Show(AS_AirshipQuestTable.Instance().Find(questID));
    }

    /// <summary>
    /// A missing quest definition shows an error text and closes the screen. Otherwise the quest is
    /// stored both here and in the global SelectQuest, because the enter request sends SelectQuest.
    /// </summary>
    public void Show(AS_AirShipQuestDefine def)
    {
        OKButton.SetActive(true);
        CloseButton.SetActive(true);
        int startID = GetComponent<UITextMeshClass>().GetStartID();

        if (def == null)
        {
            AS_MessageClass.Show(ST.s(startID + 98));
            DestroyUI();
            return;
        }
        else
        {
            QuestDefine = def;
            AS_GlobalData.Instance.SelectQuest = def.id;
			// The description fills the quest's name into a format text, then wraps it with the
			// limit of 19 passed to LimitMultiLine.
			Des.text = StringCommand.LimitMultiLine (string.Format (ST.s (startID + 99), ST.s (def.nameID + 4200000)), 19);
            DeviceLayer.SetActive(false);
            for (int i = 1; i <= 8; i++)
            {
                DeviceElement(i);
            }

            ShowInfo();
        }
    }

    /// <summary>
    /// Read-only view that hides both buttons, so OKButtonClick cannot run with QuestDefine unset.
    /// It also shows the device layer with a level for each of the eight slots.
    /// </summary>
    public void ShowInfoOnly()
    {
        OKButton.SetActive(false);
        CloseButton.SetActive(false);
        Des.text = string.Empty;
        DeviceLayer.SetActive(true);
        int exp = 0;
        for (int i = 1; i <= 8; i++)
        {
            // TryGetValue sets exp to 0 when the slot has no entry, so a device with no experience
            // looks up level index 0.
            AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue(i, out exp);
            int deviceLevel = AS_AirShipDefine.Instance().FindAirShipExpDefineIndexByExp(exp);

            AS_AirShipDeviceDefine def = AS_AirShipDeviceTable.Instance().FindDevice(i);
            if (def != null)
            {
                // The lookup returns a zero-based index, so the label adds one, and index 0 shows
                // as 1.
                DeviceLayer.transform.Find("Text" + i).GetComponent<tk2dTextMesh>().text = (deviceLevel + 1).ToString();
            }
          
            DeviceElement(i);
        }


        ShowInfo();
    }

    private void ShowInfo()
    {
        gameObject.SetActive(true);
        Level.text = "Lv 1";
        int baseExp = 0;
        int baseLevel = 0;
        // Key 99 holds the base ship's experience, which sets the level shown in the header.
        if (AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue(99, out baseExp))
        {
            baseLevel = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(baseExp);
        }

        AS_LevelStat shipStat = new AS_LevelStat();

        AS_AirShipDeviceDefine baseDef = AS_AirShipDeviceTable.Instance().FindDevice(99);

        Level.text = "Lv " + (baseLevel + 1);

        // Ship stats are the sum, over every device in the table, of the stat row at that device's
        // current level index. A device with no recorded experience uses row 0.
        foreach (KeyValuePair<int, AS_AirShipDeviceDefine> pair in AS_AirShipDeviceTable.Instance().dataMap)
        {
            AS_AirShipDeviceDefine devicedef = pair.Value;

            baseExp = 0;
            baseLevel = 0;
            if (AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue(devicedef.ID, out baseExp))
            {
                baseLevel = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(baseExp);
            }

            shipStat.HP += devicedef.statTable[baseLevel].stat.HP;
            shipStat.ATK += devicedef.statTable[baseLevel].stat.ATK;
            shipStat.DEF += devicedef.statTable[baseLevel].stat.DEF;
            shipStat.HEL += devicedef.statTable[baseLevel].stat.HEL;
        }

        // char Level
        AS_LevelStat charStat = new AS_LevelStat();

        for (int s = 1; s <= 8; s++)
        {
            List<int> uids;

            if (!AS_GlobalData.Instance.airshipData.party.TryGetValue(s, out uids))
            {
                uids = new List<int>();
            }
            AS_AirShipDeviceDefine devicedef = AS_AirShipDeviceTable.Instance().FindDevice(s);

            // Only the first five UIDs of a slot count. Negative UIDs mark empty seats and are
            // skipped.
            for (int i = 0; i < uids.Count && i < 5; i++)
            {
                if (uids[i] >= 0)
                {
                    AS_CharData def = AS_GlobalData.Instance.FindCharByUID(uids[i]);

                    if (def != null)
                    {
                        AS_LevelDefine levelDef = AS_LevelTable.Instance.GetLevelTable(def.ID);

                        if (levelDef != null)
                        {
                            if (devicedef != null)
                            {
                                AS_LevelStat unitBaseStat = levelDef.stat[def.level];
                                // Each character's level stat plus its bonus is scaled by the
                                // device's rate for that stat and then cast to int, so fractions
                                // are dropped per character. For example, 1250 HP at a rate of 0.3
                                // adds 375, and 1255 at 0.3 adds 376.
                                charStat.HP += (int)((unitBaseStat.HP + def.addHp) * devicedef.charRate[0]);
                                charStat.ATK += (int)((unitBaseStat.ATK + def.addAtk) * devicedef.charRate[1]);
                                charStat.DEF += (int)((unitBaseStat.DEF + def.addDef) * devicedef.charRate[2]);
                                charStat.HEL += (int)((unitBaseStat.HEL + def.addHel) * devicedef.charRate[3]);
                            }
                        }
                    }
                }
            }
        }

        PowerBase.text = shipStat.HP + "\n" +
            shipStat.ATK + "\n" +
            shipStat.DEF + "\n" +
            shipStat.HEL;

        // A stat with no crew bonus becomes an empty line, but the line breaks stay so the four
        // rows still line up with PowerBase.
        PowerChar.text = (charStat.HP > 0 ? "+" + charStat.HP : string.Empty) + "\n" +
            (charStat.ATK > 0 ? "+" + charStat.ATK : string.Empty) + "\n" +
            (charStat.DEF > 0 ? "+" + charStat.DEF : string.Empty) + "\n" +
            (charStat.HEL > 0 ? "+" + charStat.HEL : string.Empty);

        // The "#,#0" format adds group separators and still prints a lone 0, so 123456 shows as
        // "123,456".
        PowerTotal.text = ((charStat.HP + charStat.ATK + charStat.DEF + charStat.HEL + shipStat.HP + shipStat.ATK + shipStat.DEF + shipStat.HEL).ToString("#,#0"));

        int[] baseStatList = new int[4] { shipStat.HP, shipStat.ATK, shipStat.DEF, shipStat.HEL };
        // The crew bars use ship plus crew totals, so each BarChar bar is at least as tall as its
        // BarBase bar.
        int[] charStatList = new int[4] { charStat.HP + shipStat.HP, charStat.ATK + shipStat.ATK, charStat.DEF + shipStat.DEF, charStat.HEL + shipStat.HEL };
        int maxValue = 0;

        for (int i = 0; i < charStatList.Length; i++)
        {
            if (charStatList[i] > maxValue)
            {
                maxValue = charStatList[i];
            }
        }

        // Rounds the largest total up to the next multiple of 10000, always strictly above it. For
        // example, 23450 becomes 30000, 20000 becomes 30000, and 0 becomes 10000, so the bar
        // scales below never divide by zero.
        maxValue = ((maxValue / 10000) + 1) * 10000;

        for (int i = 0; i < baseStatList.Length; i++)
        {
            BarBase[i].transform.localScale = new Vector3(1, ((float)baseStatList[i] / (float)maxValue), 1);
        }

        for (int i = 0; i < charStatList.Length; i++)
        {
            BarChar[i].transform.localScale = new Vector3(1, ((float)charStatList[i] / (float)maxValue), 1);
        }

        // Counts how many slots have each element value. This assumes the values are between 0 and
        // 5, which is also the range of the sprite name table.
        int[] count = new int[6];

        for (int i = 1; i < ElementCount.Length; i++)
        {
            count[ElementCount[i]]++;
        }

        ShipElementNone.SetActive(true);
        ShipElement.SetActive(false);

        for (int i = 1; i < count.Length; i++)
        {
            // The ship element is shown only when more than half of the eight slots share one
            // element, meaning at least five. Value 0, meaning no element, is left out because the
            // loop starts at 1.
            if (count[i] * 2 > 8)
            {
                ShipElementNone.SetActive(false);
                ShipElement.SetActive(true);
                string[] ElementName = new string[6]{ "Element-light-b", "Element-fire-b", "Element-water-b", "Element-wood-b", "Element-light-b", "Element-dark-b" };
                ShipElement.GetComponent<tk2dSprite>().SetSprite(ElementName[i]);

                break;
            }
        }
    }

    /// <summary>
    /// Finds the element held by a strict majority of the slot's characters that have a character
    /// definition. For example, three fire out of five gives fire, while two fire, two water and
    /// one wood gives 0. An empty slot also gives 0. The result is saved in ElementCount for
    /// ShowInfo and decides whether the slot shows the element sprite or the none marker.
    /// </summary>
    private void DeviceElement(int slot)
    {
        List<int> uids;

        if (!AS_GlobalData.Instance.airshipData.party.TryGetValue(slot, out uids))
        {
            uids = new List<int>();
        }

        int Element = 0;
        int Count = 0;
        Dictionary<int, int> ElementList = new Dictionary<int, int>();

        for (int i = 0; i < uids.Count && i < 5; i++)
        {
            if (uids[i] >= 0)
            {
                AS_CharData def = AS_GlobalData.Instance.FindCharByUID(uids[i]);

                if (def != null)
                {
                    AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(def.ID);
                    if (charDef != null)
                    {
                        if (ElementList.ContainsKey((int)charDef.element1))
                        {
                            ElementList[(int)charDef.element1]++;
                        }
                        else
                        {
                            ElementList.Add((int)charDef.element1, 1);
                        }

                        Count++;
                    }
                }
            }
        }

        foreach (KeyValuePair<int, int> item in ElementList)
        {
            if (item.Value * 2 > Count)
            {
                Element = item.Key;
                break;
            }
        }

        ElementCount[slot] = Element;
        int ElementIndex = slot - 1;
        ElementNone[ElementIndex].SetActive(Element == 0);
        this.Element[ElementIndex].SetActive(!(Element == 0));
        string[] ElementName = new string[6] { "Element-light-b", "Element-fire-b", "Element-water-b", "Element-wood-b", "Element-light-b", "Element-dark-b" };

        // The sprite is set even when the value is 0 and the object is hidden, using entry 0 of
        // the name table.
        this.Element[ElementIndex].GetComponent<tk2dSprite>().SetSprite(ElementName[Element]);
    }

    /// <summary>
    /// Stamina is checked first, then the flight miles item, then the quest ticket. Any shortfall
    /// shows a message and returns before a request is sent. QuestDefine must already have been set
    /// by Show.
    /// </summary>
    private void OKButtonClick()
    {
        if (AS_GlobalData.Instance.playerData.stamina < QuestDefine.stamina)
        {
            AS_MessageClass.ShowSys(2);
            return;
        }

        if (QuestDefine.flightMiles > 0)
        {
            // The airship definition's flightMiles is used as the item id to look up. The quest's
            // flightMiles value is the amount that item must reach.
            int miles = AS_AirShipDefine.Instance().flightMiles;
            AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(miles);
            if (data.count < QuestDefine.flightMiles)
            {
                AS_MessageClass.Show(string.Format(ST.sys(1234), ST.s(miles + 1900000)));
                return;
            }
        }

        if (QuestDefine.ticketID > 0)
        {
            int ticketid = QuestDefine.ticketID;
            AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(ticketid);
            if (data.count < QuestDefine.ticketCount)
            {
                AS_MessageClass.Show(string.Format(ST.sys(1234), ST.s(ticketid + 1900000)));
                return;
            }
        }

        AS_ConnectingMsgClass.Show();
        // A new sequence number is taken before each enter attempt, including retries started from
        // ClientEnterAirshipQuest.
        AS_Client.NewSeqNo();

        ClientEnterAirshipQuest();
    }

    private void CloseButtonClick()
    {
        DestroyUI();
    }

    void ClientEnterAirshipQuest()
    {
        // ReConnecting also calls this method as its retry callback, so each retry starts a new
        // coroutine with a new command.
        StartCoroutine(SendClientEnterAirshipQuest());
    }

    IEnumerator SendClientEnterAirshipQuest()
    {
        AS_ClientEnterAirshipQuest command = new AS_ClientEnterAirshipQuest();

        command.Execute(AS_GlobalData.Instance.SelectQuest);

        // The loop yields once before its first check, then waits one frame at a time until a
        // reply arrives or the command times out.
        do
        {
            yield return null;

            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientEnterAirshipQuest);
                yield break;
            }
        } while (!command.CheckReply());

        // The connecting message is hidden before the reply is handled, and it is shown again only
        // for the parse error retry.
        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientEnterAirshipQuest);
            yield break;
        }

        if (command.result)
        {
            // On success the airship map opens first, and then this screen is destroyed. On
            // failure the screen stays open, so the player can try again.
            AS_MainButtonBarClass.instance.AirshipMapButtonClick();
            DestroyUI();
        }
        else
        {
            AS_Log.Error("ClientEnterAirshipQuest Fail");
            if (!string.IsNullOrEmpty(command.promptMsg))
            {
                AS_MessageClass.Show(command.promptMsg);
            }
        }
    }
}
