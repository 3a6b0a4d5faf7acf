/*
 * Assigns a character to a zone slot of one exploration map on the server and refreshes the local
 * copies of that map and of the global exploreCharUID list. Four values describe the change: map,
 * zone, type and the character's UID, all added after BuildData. ParseReply replaces the map's
 * entry in exploreMap, rebuilds exploreCharUID and marks the global data dirty.
 */
using System;
using Boomlagoon.JSON;

public class MS_ClientExplore2SetZoneChar : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public string errorMsg = "";

    public void Execute(int map, int zone, int type, int charUID)
    {
        InternalExecute(map, zone, type, charUID);
    }

    private void InternalExecute(int map, int zone, int type, int charUID)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_explore2_set_zone_char.php";
        isWaiting = true;
        result = false;

        BuildData();
        AddField("map", map);
        AddField("zone", zone);
        AddField("type", type);
        AddField("charUID", charUID);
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
                if (data.Value.Type == JSONValueType.Object)
                {
                    MS_ExploreData edata = new MS_ExploreData();
                    edata.ParseJSONObject(data.Value.Obj);
                    AS_GlobalData.Instance.exploreMap[edata.map] = edata;
                }
            }
            else if (string.Compare(data.Key, "exploreCharUIDList", true) == 0)
            {
                // The list is cleared as soon as the key is seen, so a value that is not an array
                // leaves it empty rather than unchanged.
                AS_GlobalData.Instance.exploreCharUID.Clear();

                if (data.Value.Type == JSONValueType.Array)
                {
                    foreach (var uid in data.Value.Array)
                    {
                        // Non-numeric entries are skipped, and numbers are truncated to int and
                        // added one at a time through AddExploreCharUID.
                        if (uid.Type == JSONValueType.Number)
                        {
                            int uuid = (int)uid.Number;
                            AS_GlobalData.Instance.AddExploreCharUID(uuid);
                        }
                    }
                }
            }
        }

        // Dirty is set after any parsed reply, including one whose result is false.
        AS_GlobalData.Instance.isDirty = true;

        return result;
    }
}
