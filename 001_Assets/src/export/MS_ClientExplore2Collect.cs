/*
 * Asks the server to collect an exploration's gains for one map and applies the reply to the
 * shared AS_GlobalData state. Execute builds and sends the request, and the caller then polls
 * CheckReply, which hands the decoded JSON to the overridden ParseReply. ParseReply copies status
 * flags and messages into fields. It also writes the new money, item counts, characters and the
 * map's explore state into the global singleton, then marks that singleton dirty.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_ClientExplore2Collect : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public string errorMsg = "";
    public int moneyAdded = 0;
    public List<AS_ItemData> itemList = new List<AS_ItemData>();
    public List<AS_CharData> charList = new List<AS_CharData>();

    public void Execute(int map)
    {
        InternalExecute(map);
    }

    private void InternalExecute(int map)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_explore2_collect.php";
        isWaiting = true;
        // Resetting result before the send means a reply without a "result" key reads as failure.
        result = false;

        BuildData();
        AddField("map", map);
        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }

    /// <summary>
    /// Keys are matched case-insensitively and unknown keys are ignored. Numeric flags are
    /// truncated to int, so any value whose integer part is nonzero counts as true.
    /// </summary>
    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (var data in jsonObject)
        {
            if (string.Compare(data.Key, "result", true) == 0)
            {
                result = ((int)data.Value.Number != 0)? true : false;
            }
            else if (string.Compare(data.Key, "serverParseError", true) == 0)
            {
                serverParseError = ((int)data.Value.Number != 0)? true : false;
            }
            else if (string.Compare(data.Key, "versionFail", true) == 0)
            {
                versionFail = ((int)data.Value.Number != 0)? true : false;
            }
            else if (string.Compare(data.Key, "promptMsg", true) == 0)
            {
                promptMsg = data.Value.Str;
            }
            else if (string.Compare(data.Key, "moneyAdded", true) == 0)
            {
                moneyAdded = (int)data.Value.Number;
            }
            else if (string.Compare(data.Key, "newMoney", true) == 0)
            {
                // The server's total replaces the local money outright instead of adding
                // moneyAdded to it.
                AS_GlobalData.Instance.playerData.playerMoney = (int)data.Value.Number;
            }
            else if (string.Compare(data.Key, "item", true) == 0)
            {
                // Each array entry is one item ID worth a count of 1, and IDs of 0 or below are
                // dropped. For [5, 5, 0], itemList gets two entries for item 5 and the global
                // count of item 5 rises by 2.
                itemList.Clear();
                if (data.Value.Type == JSONValueType.Array)
                {
                    foreach (var itemValue in data.Value.Array)
                    {
                        AS_ItemData itemData = new AS_ItemData();
                        itemData.itemID = (int)itemValue.Number;
                        itemData.count = 1;

                        if (itemData.itemID > 0)
                        {
                            itemList.Add(itemData);
                            AS_ItemData data2 = AS_GlobalData.Instance.GetItemData(itemData.itemID);
                            data2.itemID = itemData.itemID;
                            data2.count = data2.count + itemData.count;
                            AS_GlobalData.Instance.UpdateItemCount(data2.itemID, data2.count);
                        }
                    }
                }
            }
            else if (string.Compare(data.Key, "newCharacter", true) == 0)
            {
                if (data.Value.Type == JSONValueType.Array)
                {
                    foreach (var characterValue in data.Value.Array)
                    {
                        if (characterValue.Type == JSONValueType.Object)
                        {
                            AS_CharData charData = new AS_CharData();
                            AS_GlobalData.Instance.ParseCharDataJSONObject(characterValue.Obj, charData);
                            // Each parsed character is stored in the global data and is also
                            // appended to charList.
                            AS_GlobalData.Instance.StoreNewCharacter(charData);
                            charList.Add(charData);
                        }
                    }
                }
            }
            else if (string.Compare(data.Key, "exploreData", true) == 0)
            {
                if (data.Value.Type == JSONValueType.Object)
                {
                    MS_ExploreData edata = new MS_ExploreData();
                    edata.ParseJSONObject(data.Value.Obj);
                    // The map's entry in exploreMap is replaced by a freshly parsed object, keyed
                    // by the map number inside the reply rather than the one sent.
                    AS_GlobalData.Instance.exploreMap[edata.map] = edata;
                }
            }
        }

        // This is set after every parsed reply, whether or not result came back true.
        AS_GlobalData.Instance.isDirty = true;

        return result;
    }
}
