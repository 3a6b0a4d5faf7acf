/*
 * Asks the server to restore the player's stamina, optionally by spending a ticket, and applies
 * the returned totals to shared state. Execute clears result, sends useTicket as 1 or 0, and
 * issues the request. ParseReply overwrites stamina, paid and free stones and the stamina ticket
 * count with whichever of those keys the reply includes. It marks global data dirty and returns
 * result.
 */
using Boomlagoon.JSON;
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Security.Cryptography;

public class AS_ClientRecoverStamina : AS_Client {
    public bool result = false;
    public string promptMsg = "";
    public List<AS_FriendData> requestList = new List<AS_FriendData>();
    
    public AS_ClientRecoverStamina() {
    }
    
    public void Execute(bool useTicket) {
        url = AS_GlobalData.Instance.serverPath + "/as_recover_stamina.php";
        
        isWaiting = true;
        
        result = false;
        
        BuildData();
    	// The flag is sent as an integer: true becomes 1 and false becomes 0.
    	AddField("useTicket", useTicket ? 1 : 0);
        
        SendRequest_2();
    }
    
    public bool CheckReply() {
        return InternalCheckReply();
    }
    
    protected override bool ParseReply(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> mainPair in jsonObject) {
            if(String.Compare(mainPair.Key, "result", true) == 0) {
                // Nonzero becomes true and zero becomes false; an absent key leaves the false set
                // in Execute.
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
                // do nothing
            }
            else if(String.Compare(mainPair.Key, "stamina", true) == 0) {
                // Stamina is kept as a float, unlike the integer stone and ticket counts below, so
                // fractional values from the server are preserved.
                AS_GlobalData.Instance.playerData.stamina = (float)mainPair.Value.Number;
            }
            else if(String.Compare(mainPair.Key, "magicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.magicStone = (int)mainPair.Value.Number;
            }
            else if(String.Compare(mainPair.Key, "freeMagicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)mainPair.Value.Number;
            }
            else if(String.Compare(mainPair.Key, "staminaTicket", true) == 0) {
                // The ticket count goes into the system item data rather than player data,
                // replacing the previous count with the server's value.
                AS_GlobalData.Instance.systemItem.staminaTicket = (int)mainPair.Value.Number;
            }
        }
        
        // Marked dirty even when result is false, since any counts present in the reply have
        // already been applied.
        AS_GlobalData.Instance.isDirty = true;
        return result;
    }
}
