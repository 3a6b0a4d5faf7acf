/*
 * Asks the server to raise the player's character list limit and applies the reply to the shared
 * player data. Execute resets the per-call results, builds the request and sends it. ParseReply
 * then copies the result flags, message and UID into this object and the stone counts and new
 * limit into the global player data. It always marks the global data dirty before returning
 * result.
 */
using Boomlagoon.JSON;
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Security.Cryptography;

public class AS_ClientAddCharLimit : AS_Client {
    public bool result = false;
    public string promptMsg = "";

    public int UID = 0;
    
    public AS_ClientAddCharLimit() {
    }
    
    /// <summary>
    /// result and UID are cleared before sending, so a reply that lacks those keys does not leave
    /// values from an earlier call.
    /// </summary>
    public void Execute() {
        url = AS_GlobalData.Instance.serverPath + "/as_add_char_limit.php";
        
        isWaiting = true;
        
        result = false;
        
        UID = 0;
        
        BuildData();
        
        SendRequest_2();
    }
    
    /// <summary>
    /// Delegates to the base class reply check, which is the path through which ParseReply below is
    /// reached.
    /// </summary>
    public bool CheckReply() {
        return InternalCheckReply();
    }
    
    protected override bool ParseReply(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> mainPair in jsonObject) {
            if(String.Compare(mainPair.Key, "result", true) == 0) {
                // Any nonzero integer counts as true; a value such as 0.7 is truncated to 0 and
                // reads as false.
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
            else if(String.Compare(mainPair.Key, "magicStone", true) == 0) {
                // Paid and free stones are stored separately, and each is overwritten only if its
                // key is present in the reply.
                AS_GlobalData.Instance.playerData.magicStone = (int)mainPair.Value.Number;
            }
            else if(String.Compare(mainPair.Key, "freeMagicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)mainPair.Value.Number;
            }
            else if(String.Compare(mainPair.Key, "charLimit", true) == 0) {
                AS_GlobalData.Instance.playerData.characterListLimit = (int)mainPair.Value.Number;
            }
        }
        
        // Set whether or not the request succeeded, so anything watching the flag refreshes after
        // every parsed reply.
        AS_GlobalData.Instance.isDirty = true;
        return result;
    }
}
