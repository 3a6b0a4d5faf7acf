/*
 * Fetches the player's full exploration list from the server and rebuilds the global exploreMap
 * from it. MS_ExploreChar and MS_ExploreData turn the reply's JSON objects into plain fields. The
 * collect, open and zone-setting clients also use MS_ExploreData for single-map updates. The
 * client follows the same pattern as those others: Execute sends, CheckReply polls, and ParseReply
 * applies the reply.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_ExploreChar
{
    public int UID;
    public int ID;
    public int type;
    public int updatedTime;
    public double moneyTime;
    public double itemTime;

	/// <summary>
	/// Keys are matched case-insensitively, and fields whose key is absent keep their previous
	/// values, which are 0 on a new object. The two time values keep their fractional part while
	/// the rest are truncated to int.
	/// </summary>
	public void ParseJSONObject(JSONObject jsonObject)
    {
        foreach (var data in jsonObject)
        {
            if (String.Compare(data.Key, "UID", true) == 0)
            {
                UID = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "ID", true) == 0)
            {
                ID = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "type", true) == 0)
            {
                type = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "updatedTime", true) == 0)
            {
                updatedTime = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "moneyTime", true) == 0)
            {
                moneyTime = data.Value.Number;
            }
            else if (String.Compare(data.Key, "itemTime", true) == 0)
            {
                itemTime = data.Value.Number;
            }
        }
    }
}

public class MS_ExploreData
{
    public int map;
    public int openTime;
    public int totalChar;
    public int moneyLimit;
    public int itemLimit;

    public MS_ExploreChar leaderChar = null;
    public MS_ExploreChar warehouseChar = null;
    public Dictionary<int, MS_ExploreChar> memberCharList = new Dictionary<int, MS_ExploreChar>();

	/// <summary>
	/// Only the leader, warehouse and member slots are cleared first. The map, openTime and the
	/// limits are overwritten only when their keys appear.
	/// </summary>
	public void ParseJSONObject(JSONObject jsonObject)
    {
        leaderChar = null;
        warehouseChar = null;
        memberCharList.Clear();
        
        foreach (var data in jsonObject)
        {
            if (String.Compare(data.Key, "map", true) == 0)
            {
                map = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "openTime", true) == 0)
            {
                openTime = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "totalChar", true) == 0)
            {
                totalChar = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "moneyLimit", true) == 0)
            {
                moneyLimit = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "itemLimit", true) == 0)
            {
                itemLimit = (int)data.Value.Number;
            }
            else if (String.Compare(data.Key, "zone", true) == 0)
            {
                // The zone object maps slot names to character objects: "leader" and "warehouse"
                // fill the two named slots, and every other key must be an integer string naming a
                // zone. Null slots are skipped and leave that slot empty.
                if (data.Value.Type == JSONValueType.Object)
                {
                    foreach (var chardata in data.Value.Obj)
                    {
                        if (chardata.Value.Type != JSONValueType.Null)
                        {
                            MS_ExploreChar echar = new MS_ExploreChar();
                            echar.ParseJSONObject(chardata.Value.Obj);

                            if (String.Compare(chardata.Key, "leader", true) == 0)
                                leaderChar = echar;
                            else if (String.Compare(chardata.Key, "warehouse", true) == 0)
                                warehouseChar = echar;
                            else
                            {
                                // A key such as "3" stores the character at memberCharList[3],
                                // while a non-numeric key makes Convert.ToInt32 throw a
                                // FormatException out of this method.
                                int zone = System.Convert.ToInt32(chardata.Key);
                                memberCharList[zone] = echar;
                            }
                        }
                    }
                }
            }
        }
    }
}

public class MS_ClientExplore2ListGet : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public string errorMsg = "";

    public void Execute()
    {
        InternalExecute();
    }

    private void InternalExecute()
    {
        // No map is added to this request, because the reply carries every map at once.
        url = AS_GlobalData.Instance.serverPath + "/as_explore2_list_get.php";
        isWaiting = true;
        result = false;

        BuildData();
        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }

    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (var data in jsonObject)
        {
            if (string.Compare(data.Key, "result", true) == 0)
            {
                // A missing "result" key leaves result false, as reset in InternalExecute.
                result = ((int)data.Value.Number != 0) ? true : false;
            }
            else if (string.Compare(data.Key, "serverParseError", true) == 0)
            {
                serverParseError = ((int)data.Value.Number != 0) ? true : false;
            }
            else if (string.Compare(data.Key, "versionFail", true) == 0)
            {
                versionFail = ((int)data.Value.Number != 0) ? true : false;
            }
            else if (string.Compare(data.Key, "promptMsg", true) == 0)
            {
                promptMsg = data.Value.Str;
            }
            else if (string.Compare(data.Key, "explore", true) == 0)
            {
                // The whole map is cleared before refilling, so a map missing from the reply
                // disappears locally. Entries sharing a map number overwrite each other, and the
                // last one wins.
                AS_GlobalData.Instance.exploreMap.Clear();

                foreach (var explore in data.Value.Array)
                {
                    MS_ExploreData edata = new MS_ExploreData();
                    edata.ParseJSONObject(explore.Obj);
                    AS_GlobalData.Instance.exploreMap[edata.map] = edata;
                }
            }
            else if (string.Compare(data.Key, "exploreCount", true) == 0)
            {
                AS_GlobalData.Instance.playerData.exploreCount = (int)data.Value.Number;
            }
        }

        return result;
    }
}
