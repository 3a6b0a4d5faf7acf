/*
 * Looks up one player by UID on the server and fills a reusable AS_FriendData with the answer.
 * Execute resets result, UID and playerData, then sends the target UID. ParseReply matches the
 * reply's keys case-insensitively and hands a "player" object to the global friend-data parser,
 * which fills playerData.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientFindPlayerByID : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;
    /// <summary>
    /// Kept as a single instance and reset on each Execute, so a caller holding a reference sees it
    /// cleared and then refilled in place.
    /// </summary>
    public AS_FriendData playerData = new AS_FriendData();
      
    public void Execute(int targetUID)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_find_player_by_id.php";
        isWaiting = true;
        result = false;
        UID = 0;
        playerData.Reset();
        
        BuildData();
        AddField("targetUID", targetUID.ToString());
        
        SendRequest_2();
    }
    
    #region State Machine    
    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }
    #endregion

    #region reply
    protected override bool ParseReply(JSONObject jsonObject) //Real parsing of response
    {
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (String.Compare(pair.Key,"result", true) == 0)
            {
                result = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key,"serverParseError", true) == 0)
            {
                serverParseError = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key,"versionFail", true) == 0)
            {
                versionFail = ((int)pair.Value.Number == 0) ? false : true;
            }  
            else if (String.Compare(pair.Key,"promptMsg", true) == 0)
            {
                promptMsg = pair.Value.Str;
            }
            else if (String.Compare(pair.Key,"UID", true) == 0)
            {
                UID = (int) pair.Value.Number;
            }	
            else if (String.Compare(pair.Key,"player", true) == 0)
            {
                // A "player" value that is not a JSON object is skipped, which leaves playerData
                // in its reset state.
                if (pair.Value.Type == JSONValueType.Object)
                {
                    AS_GlobalData.Instance.ParseFriendDataJSONObject(pair.Value.Obj, playerData);
                }
            }
        }
        return result;
    }
    #endregion
}
