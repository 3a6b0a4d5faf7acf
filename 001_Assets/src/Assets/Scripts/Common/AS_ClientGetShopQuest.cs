/*
 * Fetches the quests offered in the shop and turns each reply entry into an AS_ShopQuestInfo.
 * Execute sends only the base payload. ParseReply reads the status keys and, when groupList is a
 * JSON array, passes it to ParseShopQuestGroup, which rebuilds QuestList from the array's objects.
 * Unlike the purchase requests, this request writes no player totals and never sets the dirty
 * flag.
 */
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

/// <summary>
/// One shop quest entry. Fields the reply omits keep these initial values, so a missing price reads
/// as 1, missing use flags read as true, and count and countMax fall back to 0.
/// </summary>
[Serializable]
public class AS_ShopQuestInfo
{
    public int count;                       // active times of current player
    public int countMax;                    // active times available to current player
    public int buyTime = 0;                 // times of being bought by current player
    public int ID = 0;
    public int name = 0;                    // string ID for the name, it's quest name
    public int icon = 0;                    // icon id
    public int group = 0;
    public string groupName = "";           // it's area name
    public string des = "";
    public int stonePrice = 1;
    public int ticketPrice = 1;
    public bool useTicket = true;
    public bool useStone = true;
    public bool singleEnter = false;            // single fight

    public AS_ShopQuestInfo()
    {
    }
}

public class AS_ClientGetShopQuest : AS_Client
{
    /// <summary>
    /// Replaced as a whole on each reply that carries a groupList array; otherwise it keeps its
    /// previous contents.
    /// </summary>
    public List<AS_ShopQuestInfo> QuestList = new List<AS_ShopQuestInfo>();
    public bool result = false;
    public string promptMsg = "";

    public AS_ClientGetShopQuest()
    {
    }

    public void Execute()
    {
        url = AS_GlobalData.Instance.serverPath + "/as_get_shop_quest_2.php";
        isWaiting = true;
        result = false;

        BuildData();

        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply();
    }

    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (var item in jsonObject)
        {
            if (string.Compare(item.Key, "result", true) == 0)
            {
                result = (int)item.Value.Number != 0;
            }
            else if (string.Compare(item.Key, "serverParseError", true) == 0)
            {
                serverParseError = (int)item.Value.Number != 0;
            }
            else if (string.Compare(item.Key, "versionFail", true) == 0)
            {
                versionFail = (int)item.Value.Number != 0;
            }
            else if (string.Compare(item.Key, "promptMsg", true) == 0)
            {
                promptMsg = item.Value.Str;
            }
            else if (string.Compare(item.Key, "groupList", true) == 0)
            {
                // A groupList of any other JSON type is ignored and leaves QuestList untouched.
                if (item.Value.Type == JSONValueType.Array)
                    ParseShopQuestGroup(item.Value);
            }
        }

        // Returns only the server's result flag; the quest list is read from QuestList.
        return result;
    }

    private void ParseShopQuestGroup(JSONValue value)
    {
        // Clearing first makes the list mirror only the latest reply; an empty array leaves it
        // empty.
        QuestList.Clear();

        foreach (var item in value.Array)
        {
            // Elements that are not objects are skipped, so QuestList can hold fewer entries than
            // the array.
            if (item.Type == JSONValueType.Object)
            {
                AS_ShopQuestInfo shopQuest = new AS_ShopQuestInfo();
                // Keys are matched case-insensitively, so "id" also matches "ID". Numbers are
                // truncated to int, each flag becomes true for any nonzero value, and unknown keys
                // are ignored.
                foreach (var item1 in item.Obj)
                {
                    if (string.Compare(item1.Key, "count", true) == 0)
                    {
                        shopQuest.count = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "countMax", true) == 0)
                    {
                        shopQuest.countMax = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "buyTime", true) == 0)
                    {
                        shopQuest.buyTime = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "id", true) == 0)
                    {
                        shopQuest.ID = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "name", true) == 0)
                    {
                        shopQuest.name = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "icon", true) == 0)
                    {
                        shopQuest.icon = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "stonePrice", true) == 0)
                    {
                        shopQuest.stonePrice = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "ticketPrice", true) == 0)
                    {
                        shopQuest.ticketPrice = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "useTicket", true) == 0)
                    {
                        shopQuest.useTicket = (int)item1.Value.Number != 0;
                    }
                    else if (string.Compare(item1.Key, "useStone", true) == 0)
                    {
                        shopQuest.useStone = (int)item1.Value.Number != 0;
                    }
                    else if (string.Compare(item1.Key, "group", true) == 0)
                    {
                        shopQuest.group = (int)item1.Value.Number;
                    }
                    else if (string.Compare(item1.Key, "groupName", true) == 0)
                    {
                        shopQuest.groupName = item1.Value.Str;
                    }
                    else if (string.Compare(item1.Key, "singleEnter", true) == 0)
                    {
                        shopQuest.singleEnter = (int)item1.Value.Number != 0;
                    }
                    else if (string.Compare(item1.Key, "des", true) == 0)
                    {
                        shopQuest.des = item1.Value.Str;
                    }
                }

                // Every object element is added even if none of its keys matched, giving an entry
                // that holds only the defaults.
                QuestList.Add(shopQuest);
            }
        }
    }
}
