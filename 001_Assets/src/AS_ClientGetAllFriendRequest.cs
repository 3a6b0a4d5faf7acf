/*
 * Fetches the full list of friend requests from the server into requestList. Execute logs the
 * endpoint URL, clears the result flag and sends a request that carries only the base data.
 * ParseReply then empties requestList and rebuilds it from the reply's "request" array, with one
 * AS_FriendData per object element. The "UID" key is matched but not stored.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetAllFriendRequest : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    /// <summary>
    /// Execute does not clear this list, so it keeps the previous reply's entries until the next
    /// reply is parsed.
    /// </summary>
    public List<AS_FriendData> requestList = new List<AS_FriendData>(); //Store all data in response
    
    public void Execute()
    {
        url = AS_GlobalData.Instance.serverPath + "/as_get_all_friend_request.php";
        AS_Log.Warning("AS_ClientGetAllFriendRequest: URL: " + url);
        isWaiting = true;
        result = false;

        BuildData();
        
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
        // Clearing here, before any key is read, means a reply without a "request" array leaves
        // the list empty.
        requestList.Clear();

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
            }
            else if (String.Compare(pair.Key,"request", true) == 0)
            {
                // Only an array value is read, and elements that are not objects are skipped, so
                // the list can end up shorter than the array.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue item in pair.Value.Array)
                    {
                        if (item.Type == JSONValueType.Object)
                        {
                            AS_FriendData data = new AS_FriendData();
                            AS_GlobalData.Instance.ParseFriendDataJSONObject(item.Obj, data);
                            requestList.Add(data);
                        }
                    }
                }
            }
        }
        return result;
    }
    #endregion
}
