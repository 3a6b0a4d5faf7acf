/*
 * Shows a detail panel for one exploration zone, or for the zone as a whole, and lets the player
 * put a character into its member, leader or warehouse slot. ShowDetail resets the panel and
 * chooses its sections from the quest ID. CreateChar and CreateInfo stack those sections downward
 * through a running y value, and CreateItem fills each section with a grid of reward icons.
 * CreateChar also fills the Power and skill-rate fields that ShowDetail reads right after to work
 * out gold. Picking a character in the list calls SelectChar, which sends the change to the server
 * and then redraws the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MS_Explore2DetailClass : MonoBehaviour
{
    public tk2dUIScrollableArea ScrollableArea;
    public GameObject DummyMember;
    public GameObject DummyWarehouse;
    public GameObject DummyLeader;
    public GameObject DummyNormal;
    public GameObject DummySpecially;
    public GameObject DummyRare;
    public GameObject DummyWarehouseCount;
    public GameObject DummyFrame;
    public GameObject DummyFrame2;
    public GameObject BackButton;
    public GameObject NextButton;

    /// <summary>
    /// Holds the reward icons spawned by CreateItem, so ShowDetail can destroy them before it draws
    /// again.
    /// </summary>
    private List<GameObject> itemList = new List<GameObject>();

    /// <summary>
    /// Chapter and QuestID are kept from the last ShowDetail call so the slot buttons and the
    /// server request use the same zone.
    /// </summary>
    private int Chapter;
    private int QuestID = -1;
    /// <summary>
    /// Slot of the last button pressed: 1 member, 2 leader, 3 warehouse. The same numbers are
    /// CreateChar's type argument and are sent to the server.
    /// </summary>
    private int Type;
    /// <summary>
    /// UIDs of the characters now in each slot, stored by CreateChar. Zero means the slot is empty.
    /// SelectChar compares against them to spot a deselect.
    /// </summary>
    private int MemberChar = 0;
    private int LeaderChar = 0;
    private int WarehouseChar = 0;

    /// <summary>
    /// Shared between CreateChar, which writes these, and ShowDetail, which reads them in the gold
    /// and leader-bonus formulas.
    /// </summary>
    private int Power;
    private int SkillRate;
    private int LeaderPower;
    private int LeaderSkillRate;

    public static MS_Explore2DetailClass instance;
    void Awake()
    {
        instance = this;
    }

    public static void CreateUI()
    {
        if (instance == null)
        {
            // The singleton is assigned in Awake, not here. The new layer stays inactive until
            // ShowDetail activates it, and nothing happens if a layer already exists.
            GameObject prefabObject = (GameObject)Resources.Load("UIPrefabs/Explore2DetailLayer", typeof(GameObject));
            GameObject UIInstance = (GameObject)GameObject.Instantiate(prefabObject);
            UIInstance.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            UIInstance.transform.localPosition = prefabObject.transform.localPosition;
            UIInstance.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            GameObject.Destroy(instance.gameObject);
            instance = null;
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    private void OnBackButtonClick()
    {
        DestroyUI();
    }

    /// <summary>
    /// Each call draws everything again. It hides all section templates, destroys earlier icons and
    /// lays the sections out from the top. A questID of zero or less shows the zone-wide rewards.
    /// The zone's leaderZone shows the leader and warehouse slots. Any other positive ID shows the
    /// member slot, special money and rare rewards.
    /// </summary>
    public void ShowDetail(int chapter, int questID, int type = 0)
    {
        gameObject.SetActive(true);
        Chapter = chapter;
        QuestID = questID;

        DummyMember.SetActive(false);
        DummyWarehouse.SetActive(false);
        DummyLeader.SetActive(false);
        DummyNormal.SetActive(false);
        DummySpecially.SetActive(false);
        DummyRare.SetActive(false);
        DummyWarehouseCount.SetActive(false);
        // Icons are instantiated, not pooled, so they must be destroyed here or they would pile up
        // on each redraw.
        for (int i = 0; i < itemList.Count; i++)
        {
            Destroy(itemList[i]);
        }
        itemList.Clear();

        var zoneDefine = MS_Explore2Table.Instance().Find(chapter);

        // Running vertical cursor in local units. Each section moves it down, and its final value
        // sets the scroll length.
        float y = -0.05f;

        // Members
        if (zoneDefine.leaderZone != questID && questID > 0)
        {
            // Reset before CreateChar so an empty slot, or one with no matching skill, adds
            // nothing left over from an earlier draw.
            Power = 0;      // Reset
            SkillRate = 0;  // Reset
            y = CreateChar(DummyMember, 1, y);

            MS_ExploreData data = null;
            AS_GlobalData.Instance.exploreMap.TryGetValue(Chapter, out data);

            MS_ExploreChar c = null;
            if (data != null) data.memberCharList.TryGetValue(QuestID, out c);
            if (c != null && c.UID > 0)
            {
                // The leader's power and skill rate come from the saved leader, because the leader
                // slot is not drawn in this branch. Only a skill of type LeaderMemberEx adds its
                // moneyRate.
                if (data.leaderChar != null && data.leaderChar.ID > 0 && data.leaderChar.UID > 0)
                {
                    AS_CharData cd = AS_GlobalData.Instance.FindCharByUID(data.leaderChar.UID);
                    var charDefine = AS_CharacterTable.Instance.GetCharDefine(cd.ID);
                    LeaderPower = MS_ExplorePowerClass.Power(cd.level, zoneDefine != null ? charDefine.rare : 0);
                    LeaderSkillRate = 0;
                    if (charDefine != null && charDefine.exploreSkill > 0)
                    {
                        var skillDefine = MS_ExploreSkillTable.Instance.GetExploreSkillDefine(charDefine.exploreSkill);
                        if (skillDefine.ID > 0 && skillDefine.type == MS_ExploreSkillType.LeaderMemberEx)
                        {
                            LeaderSkillRate = skillDefine.moneyRate;
                        }
                    }
                }

                // Worked gold example: B money 1000 and member power A 3000 give 1000*3000/4000 =
                // 750. Member skill 10 plus leader skill 0 gives S 1.1, so 825. Leader power 4000
                // gives b = 4000/16000 = 0.25, so 825*1.25 = 1031.25, which is truncated to 1031.
                // The first term approaches the smaller of A and B, so low power or low money caps
                // the result.
                var A = (float)Power;
                var b = (float)LeaderPower / ((float)(LeaderPower + 12000));
                var S = 1f + (SkillRate + LeaderSkillRate) / 100f;
                var dropDefine = zoneDefine.Find(questID);
                var B = dropDefine.money;
                var gold = (int)((float)B * A / ((float)B + A) * S * (1f + b));

                int startID = GetComponent<UITextMeshClass>().GetStartID();
                // Appends to the power text that CreateChar just set, rather than replacing it.
                DummyMember.transform.Find("TextPower").GetComponent<TextMesh>().text += " " + string.Format(ST.s(startID + 94), gold);
            }
        }

        // Leader && Warehouse
        if (zoneDefine.leaderZone == questID && questID > 0)
        {
            // Reset so the leader bonus below comes only from what CreateChar finds for the leader
            // slot.
            LeaderPower = 0;      // Reset
            LeaderSkillRate = 0;  // Reset
            y = CreateChar(DummyLeader, 2, y);
            y = CreateChar(DummyWarehouse, 3, y);

            MS_ExploreData data = null;
            AS_GlobalData.Instance.exploreMap.TryGetValue(Chapter, out data);
            int startID = GetComponent<UITextMeshClass>().GetStartID();
            if (data != null && data.leaderChar != null && data.leaderChar.UID > 0)
            {
                // Shown as a whole percent. LeaderPower 12000 gives 12000/24000 = 0.5, shown as
                // 50. The bonus rises toward 100 but never reaches it.
                var b = (float)LeaderPower / ((float)(LeaderPower + 12000));
                DummyLeader.transform.Find("TextPower").GetComponent<TextMesh>().text += " " + string.Format(ST.s(startID + 93), (int)(b * 100));
            }

            // Shows zero limits when no explore data exists for the chapter yet.
            DummyWarehouseCount.transform.Find("TextCount").GetComponent<TextMesh>().text = string.Format(ST.s(startID + 99), data != null ? data.itemLimit : 0) + "\n" + string.Format(ST.s(startID + 98), data != null ? data.moneyLimit : 0);
            // An empty list still takes one icon row of height in CreateInfo, and the 0.16 offset
            // leaves room for the two text lines.
            y = CreateInfo(DummyWarehouseCount, new List<AS_Gift>(), y, 0.16f);
        }

        // Normal Reward
        if (questID <= 0)
        {
            // Collects distinct item pool IDs from slots 2, 3 and 4 of every quest in the zone, so
            // a pool shared by several quests is listed once.
            List<int> rewardList = new List<int>();
            for (int i = 0; i < zoneDefine.zoneList.Count; i++)
            {
                var dropDefine = zoneDefine.Find(zoneDefine.zoneList[i]);
                if (dropDefine != null)
                {
                    int itemPoolID = dropDefine.Find(2);
                    if (itemPoolID > 0 && rewardList.IndexOf(itemPoolID) == -1)
                    {
                        rewardList.Add(itemPoolID);
                    }

                    itemPoolID = dropDefine.Find(3);
                    if (itemPoolID > 0 && rewardList.IndexOf(itemPoolID) == -1)
                    {
                        rewardList.Add(itemPoolID);
                    }

                    itemPoolID = dropDefine.Find(4);
                    if (itemPoolID > 0 && rewardList.IndexOf(itemPoolID) == -1)
                    {
                        rewardList.Add(itemPoolID);
                    }
                }
            }

            // A local list of gifts, separate from the itemList field of spawned icons. Gifts are
            // kept unique by item ID and, separately, by character ID across all pools.
            List<AS_Gift> itemList = new List<AS_Gift>();
            for (int i = 0; i < rewardList.Count; i++)
            {
                var giftList = MS_Explore2ItemPoolTable.Instance().Find(rewardList[i]);
                for (int j = 0; j < giftList.Count; j++)
                {
                    if (giftList[j].itemID > 0)
                    {
                        int itemID = giftList[j].itemID;
                        AS_Gift g = itemList.Find(x => (x.itemID > 0 && x.itemID == itemID));
                        if (g == null)
                        {
                            itemList.Add(giftList[j]);
                        }
                    }
                    if (giftList[j].charID > 0)
                    {
                        int charID = giftList[j].charID;
                        AS_Gift g = itemList.Find(x => (x.charID > 0 && x.charID == charID));
                        if (g == null)
                        {
                            itemList.Add(giftList[j]);
                        }
                    }
                }
            }
            y = CreateInfo(DummyNormal, itemList, y);
        }

        // Special Money
        if (zoneDefine.leaderZone != questID && questID > 0)
        {
            var dropDefine = zoneDefine.Find(questID);
            if (dropDefine != null)
            {
                int startID = GetComponent<UITextMeshClass>().GetStartID();
                // The format "#,#0" adds group separators, so 12345 shows as 12,345.
                DummySpecially.transform.Find("TextMoney").GetComponent<TextMesh>().text = string.Format(ST.s(startID + 96), dropDefine.money.ToString("#,#0"));
                var itemList = new List<AS_Gift>();
                // Slot 1 of the quest's drop table holds the special pool. Nothing is added when
                // it is zero or less.
                var itemPoolID = dropDefine.Find(1);
                if (itemPoolID > 0)
                {
                    itemList.AddRange(MS_Explore2ItemPoolTable.Instance().Find(itemPoolID));
                }
                y = CreateInfo(DummySpecially, itemList, y, 0.08f);
            }
        }

        // Rare Reward
        if (zoneDefine.leaderZone != questID && questID > 0)
        {
            var dropDefine = zoneDefine.Find(questID);
            if (dropDefine != null)
            {
                var itemList = new List<AS_Gift>();
                // Slot 5 holds the rare pool.
                var itemPoolID = dropDefine.Find(5);
                if (itemPoolID > 0)
                {
                    itemList.AddRange(MS_Explore2ItemPoolTable.Instance().Find(itemPoolID));
                }
                y = CreateInfo(DummyRare, itemList, y);
            }
        }

        // y started at -0.05, so adding 0.05 leaves the same margin at the bottom.
        ScrollableArea.ContentLength = Mathf.Abs(y) + 0.05f;
    }

    /// <summary>
    /// Shows one character slot and returns y moved down by a fixed 0.26. It also records the
    /// slot's UID. For the member (1) and leader (2) slots it stores power and skill rate as side
    /// effects that ShowDetail relies on.
    /// </summary>
    private float CreateChar(GameObject typeObj, int type, float y)
    {
        MS_ExploreData data = null;
        AS_GlobalData.Instance.exploreMap.TryGetValue(Chapter, out data);

        // get uid and charid
        int charID = 0, uid = 0;
        typeObj.SetActive(true);
        // With no explore data the slot shows empty: uid and charID stay zero and the add icon is
        // shown.
        if (data != null)
        {
            if (type == 1)
            {
                MS_ExploreChar c = null;
                data.memberCharList.TryGetValue(QuestID, out c);
                if (c != null)
                {
                    MemberChar = uid = c.UID;
                    charID = c.ID;
                }
                else
                {
                    MemberChar = uid;
                }
            }
            else if (type == 2)
            {
                if (data.leaderChar != null)
                {
                    LeaderChar = uid = data.leaderChar.UID;
                    charID = data.leaderChar.ID;
                }
                else
                {
                    LeaderChar = uid;
                }
            }
            else if (type == 3)
            {
                if (data.warehouseChar != null)
                {
                    WarehouseChar = uid = data.warehouseChar.UID;
                    charID = data.warehouseChar.ID;
                }
                else
                {
                    WarehouseChar = uid;
                }
            }
        }

        typeObj.transform.Find("SlotButton").GetComponent<AS_CharacterBoxButtonClass>().SetInfo(uid, charID, gameObject);
        typeObj.transform.Find("AddIcon").gameObject.SetActive(uid == 0);

        // skill
        int startID = GetComponent<UITextMeshClass>().GetStartID();
        string skillInfo = ST.s(startID + 95);
        var charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);
        if (charDefine != null && charDefine.exploreSkill > 0)
        {
            var skillDefine = MS_ExploreSkillTable.Instance.GetExploreSkillDefine(charDefine.exploreSkill);
            // A skill counts only when its type number equals this slot's type. For example, a
            // leader skill in the member slot shows the default skill text and adds no rate.
            if (skillDefine.ID > 0 && type == (int)skillDefine.type)
            {
                // The description is looked up by offset from the skill ID and passed to
                // LimitMultiLine with 13.
                skillInfo = StringCommand.LimitMultiLine(ST.s(3000000 + charDefine.exploreSkill), 13);
                if (type == 1)
                {
                    SkillRate = skillDefine.moneyRate;
                }
                else if (type == 2)
                {
                    LeaderSkillRate = skillDefine.moneyRate;
                }
            }
        }

        typeObj.transform.Find("TextSkill").GetComponent<TextMesh>().text = skillInfo;

        // power
        string powerInfo = string.Empty;
        // Power text stays empty for an empty slot or an unknown UID. Power and LeaderPower then
        // keep the zero set by ShowDetail's reset.
        if (uid > 0)
        {
            AS_CharData cd = AS_GlobalData.Instance.FindCharByUID(uid);
            if (cd != null)
            {
                var power = MS_ExplorePowerClass.Power(cd.level, charDefine != null ? charDefine.rare : 0);
                if (type == 1)
                {
                    Power = power;
                }
                else if (type == 2)
                {
                    LeaderPower = power;
                }
                powerInfo = string.Format(ST.s(startID + 97), power);
            }
        }

        typeObj.transform.Find("TextPower").GetComponent<TextMesh>().text = powerInfo;

        Vector3 oldPos = typeObj.transform.localPosition;
        oldPos.y = y;
        typeObj.transform.localPosition = oldPos;

        y -= 0.26f;
        return y;
    }

    /// <summary>
    /// Places a section header at y and lays its gifts out in rows of six. Returns y moved past the
    /// header offset, a 0.1 gap and all the rows.
    /// </summary>
    private float CreateInfo(GameObject typeObj, List<AS_Gift> _l, float y, float offset = 0f)
    {
        typeObj.SetActive(true);
        Vector3 oldPos = typeObj.transform.localPosition;
        oldPos.y = y;
        typeObj.transform.localPosition = oldPos;

        y -= offset;

        y -= 0.1f;
        int count = 0;
        for (int i = 0; i < _l.Count; i++)
        {
            CreateItem(_l[i], count, y);
            count++;
        }

        // Integer division counts rows with at least one kept even when empty: 0 gifts give 1 row,
        // 6 give 2, 7 give 2, 12 give 3.
        y -= 0.125f * ((count + 6) / 6);
        return y;
    }

    /// <summary>
    /// Character gifts use the second frame template. Every copy is parented and scaled like
    /// DummyFrame, so both templates share one grid.
    /// </summary>
    void CreateItem(AS_Gift gift, int count, float y)
    {
        GameObject obj;
        if (gift.charID > 0)
            obj = (GameObject)Instantiate(DummyFrame2);
        else
            obj = (GameObject)Instantiate(DummyFrame);

        itemList.Add(obj);
        obj.SetActive(true);
        Transform objTransform = obj.transform;
        objTransform.parent = DummyFrame.transform.parent;
        objTransform.localScale = DummyFrame.transform.localScale;
        // Grid position from count: column count % 6 and row count / 6, each 0.125 apart. Count 7
        // lands in column 1, row 1.
        objTransform.localPosition = DummyFrame.transform.localPosition + new Vector3(0.125f * (count % 6), (y - 0.125f * (count / 6)), 0);

        // An item ID wins over a character ID. An item not found in the item table keeps the frame
        // with no info set.
        if (gift.itemID > 0)
        {
            obj.name = gift.itemID.ToString();
            AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(gift.itemID);
            if (itemDefine != null)
            {
                obj.GetComponent<AS_ItemButtonClass>().SetInfo(itemDefine, gift.itemCount, null, gameObject);
            }
        }
        else if (gift.charID > 0)
        {
            obj.name = gift.charID.ToString();
            obj.GetComponent<AS_CharacterBoxButtonClass>().SetInfo(0, gift.charID, gameObject);
        }
    }

    private void SetMemberButtonClick()
    {
        Type = 1;

        GameObject charListObject = MS_Explore2CharListClass.CreateUI();
        // Passes the slot's current UID so the list can mark it. This panel's gameObject is passed
        // along with it.
        charListObject.GetComponent<MS_Explore2CharListClass>().Show(Chapter, QuestID, Type, MemberChar, gameObject);
    }

    private void SetLeaderButtonClick()
    {
        Type = 2;

        GameObject charListObject = MS_Explore2CharListClass.CreateUI();
        charListObject.GetComponent<MS_Explore2CharListClass>().Show(Chapter, QuestID, Type, LeaderChar, gameObject);
    }

    private void SetWarehouseButtonClick()
    {
        Type = 3;

        GameObject charListObject = MS_Explore2CharListClass.CreateUI();
        charListObject.GetComponent<MS_Explore2CharListClass>().Show(Chapter, QuestID, Type, WarehouseChar, gameObject);
    }

    int SelectCharUID;
    /// <summary>
    /// Choosing the character already in the slot sends UID 0, which clears the slot. The check
    /// needs a nonzero current UID, so picking 0 on an empty slot sends 0 again.
    /// </summary>
    public void SelectChar(int charUID)
    {
        // Cancel
        if ((Type == 1 && MemberChar != 0 && MemberChar == charUID) ||
            (Type == 2 && LeaderChar != 0 && LeaderChar == charUID) ||
            (Type == 3 && WarehouseChar != 0 && WarehouseChar == charUID))
        {
            charUID = 0;
        }

        SelectCharUID = charUID;

        // A new sequence number is taken before each request, and the connecting overlay stays up
        // until a reply or a retry.
        AS_Client.NewSeqNo();
        AS_ConnectingMsgClass.Show();
        ClientExplore2SetZoneChar();
    }

    /// <summary>
    /// that's explore2 area set char.
    /// </summary>
    private void ClientExplore2SetZoneChar()
    {
        // Used again as the retry callback, so each retry starts a fresh request with the same
        // Chapter, QuestID, Type and SelectCharUID.
        StartCoroutine(SendClientExplore2SetZoneChar());
    }

    private IEnumerator SendClientExplore2SetZoneChar()
    {
        MS_ClientExplore2SetZoneChar command = new MS_ClientExplore2SetZoneChar();
        command.Execute(Chapter, QuestID, Type, SelectCharUID);

        // Polls once per frame. On timeout it hands control to the reconnect prompt and ends, and
        // the retry starts a new coroutine.
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientExplore2SetZoneChar);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        // A reply that can't be parsed is handled like a lost connection, so the overlay is shown
        // again before the retry prompt.
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientExplore2SetZoneChar);
            yield break;
        }

        if (command.result)
        {
            AS_Log.Log("MS_ClientExplore2SetZoneChar Success");
            // Redraws this panel with the new assignment and refreshes the matching quest in the
            // main explore view.
            ShowDetail(Chapter, QuestID, Type);
            MS_Explore2Class.instance.RefreshExploreChar(QuestID);
        }
        else
        {
            AS_MessageClass.Show(command.promptMsg);
            AS_Log.Error("Error: MS_ClientExplore2SetZoneChar");
        }
    }

    private void BackButtonClick()
    {

    }

    private void NextButtonClick()
    {

    }
}
