/*
 * Sends a friend-deletion request to the server and removes the friend locally as the reply
 * directs. Execute clears result and UID, adds the target's UID as a string field, and sends the
 * request. ParseReply reads the status fields. When the reply carries deletedUID, it passes that
 * UID, which is not necessarily the requested one, to the global DeleteFriend.
 */
using Boomlagoon.JSON;
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Security.Cryptography;

public class AS_ClientDeleteFriend : AS_Client {
    public bool result = false;
    public string promptMsg = "";

    public int UID = 0;
    
    public AS_FriendData waitingFriend = null;
    
    public AS_ClientDeleteFriend() {
    }
    
    /// <summary>
    /// BuildData must run before AddField so the friendUID field is added to the request that
    /// SendRequest_2 sends.
    /// </summary>
    public void Execute(int friendUID) {
        url = AS_GlobalData.Instance.serverPath + "/as_delete_friend.php";
        
        isWaiting = true;
        
        result = false;
        
        UID = 0;
        
        BuildData();
    	AddField("friendUID", friendUID.ToString());
        
        SendRequest_2();
    }
    
    public bool CheckReply() {
        return InternalCheckReply();
    }
    
    protected override bool ParseReply(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> mainPair in jsonObject) {
            if(String.Compare(mainPair.Key, "result", true) == 0) {
                // Nonzero integers become true and zero becomes false; the returned value is this
                // flag.
                result = ((int)mainPair.Value.Number == 0) ? false : true;
            }
            else if(String.Compare(mainPair.Key, "serverParseError", true) == 0) {
                serverParseError = ((int)mainPair.Value.Number == 0) ? false : true;
            }
            else if(String.Compare(mainPair.Key, "versionFail", true) == 0) {
                versionFail = ((int)mainPair.Value.Number == 0) ? false : true;
            }
            else if(String.Compare(mainPair.Key, "promptMsg", true) == 0) {
                promptMsg = mainPair.Value.Str;
            }
            else if(String.Compare(mainPair.Key, "UID", true) == 0) {
                UID = (int)mainPair.Value.Number;
            }
            else if(String.Compare(mainPair.Key, "deletedUID", true) == 0) {
                // The local friend list changes only when the server reports a deleted UID; a
                // reply without this key leaves it untouched even if result is true.
                int deletedUID = (int)mainPair.Value.Number;

                AS_GlobalData.Instance.DeleteFriend(deletedUID);
            }
        }
        
        return result;
    }
}
