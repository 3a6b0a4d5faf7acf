/*
 * Asks the server to open exploration on one map, then stores the map's returned explore state in
 * the global exploreMap and updates the player's exploreCount. The request carries only the map
 * number on top of BuildData's fields, and the caller polls CheckReply until the reply has been
 * parsed.
 */
using System;
using Boomlagoon.JSON;

public class MS_ClientExplore2Open : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public string errorMsg = "";

    public void Execute(int map)
    {
        InternalExecute(map);
    }

    private void InternalExecute(int map)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_explore2_open.php";
        isWaiting = true;
        result = false;

        BuildData();
        AddField("map", map);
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
            else if (string.Compare(data.Key, "exploreData", true) == 0)
            {
                // A non-object exploreData value is ignored, leaving the existing exploreMap entry
                // untouched. Otherwise the entry for the reply's map number is replaced.
                if (data.Value.Type == JSONValueType.Object)
                {
                    MS_ExploreData edata = new MS_ExploreData();
                    edata.ParseJSONObject(data.Value.Obj);
                    AS_GlobalData.Instance.exploreMap[edata.map] = edata;
                }
            }
            else if (string.Compare(data.Key, "exploreCount", true) == 0)
            {
                // The local count is replaced with the server's value.
                AS_GlobalData.Instance.playerData.exploreCount = (int)data.Value.Number;
            }
        }

        return result;
    }
}
