/*
 * Asks the server to level up one airship device toward a target level index, then applies the
 * reply to shared data. The reply can carry new money, the device's new experience and updated
 * ticket counts. Execute records the device ID, because the reply's newExp carries no ID and is
 * stored against that device. A nonzero debugClearAll is sent as an extra field.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientAirshipDeviceLevelUp : AS_Client
{
    public bool result = false;
    
    public string promptMsg = "";
    public string errorMsg = "";
    
    public int UID = 0;
    
    /// <summary>
    /// Remembered from Execute so that ParseReply knows which device newExp belongs to.
    /// </summary>
    int airshipDeviceID = 0;

    public int debugClearAll = 0;
    
    public AS_ClientAirshipDeviceLevelUp()
    {
    }
    
    public void Execute(int airshipDevice, int targetLevelIndex)
    {

        url = AS_GlobalData.Instance.serverPath + "/as_airship_device_levelup.php";
        
        isWaiting = true;
        
        airshipDeviceID = airshipDevice;
        
        // Cleared so an earlier success cannot stand for this request.
        result = false;
        
        BuildData();
        AddField("airshipDevice", airshipDevice);
        AddField("targetLevelIndex", targetLevelIndex);
        
        // Sent only when nonzero, so default requests omit the field.
        if (debugClearAll != 0)
            AddField("debugClearAll", debugClearAll);
            
            
        SendRequest_2();
    }
    
    public bool CheckReply()
    {
        return InternalCheckReply(true);
    }
    
    protected override bool ParseReply(JSONObject jsonObject)
    {
        
        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
            if( string.Compare (kvp.Key, "result", true) == 0) {
                result = ((int)kvp.Value.Number != 0);
                
            } else if (string.Compare (kvp.Key, "serverParseError", true) == 0) {
                serverParseError = ((int)kvp.Value.Number != 0);
                
            } else if (string.Compare (kvp.Key, "versionFail", true) == 0) {
                versionFail = ((int)kvp.Value.Number != 0);
                
            } else if (string.Compare (kvp.Key, "promptMsg", true) == 0) {
                promptMsg = kvp.Value.Str;
                
            } else if (string.Compare (kvp.Key, "UID", true) == 0) {
                UID = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "newMoney", true) == 0) {
                AS_GlobalData.Instance.isDirty = true;
                AS_GlobalData.Instance.playerData.playerMoney = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "newExp", true) == 0) {
                // Overwrites the device's experience if present and adds an entry otherwise.
                if (AS_GlobalData.Instance.airshipData.shipDeviceExp.ContainsKey(airshipDeviceID)){
                    AS_GlobalData.Instance.airshipData.shipDeviceExp[airshipDeviceID] = (int)kvp.Value.Number;
                }else
                    AS_GlobalData.Instance.airshipData.shipDeviceExp.Add(airshipDeviceID, (int)kvp.Value.Number);
                
            } else if (string.Compare (kvp.Key, "updatedTicketArray", true) == 0) {

                // Ticket updates come in two shapes. One is an object mapping ID strings to
                // counts, where {"12": 3} sets item 12 to 3. The other is an array of objects with
                // id and count keys.
                if (kvp.Value.Type == JSONValueType.Object ) {
                    foreach(KeyValuePair<string, JSONValue> kvp2 in kvp.Value.Obj) {

                        int itemID = 0;

                        // A key that is not an integer parses to 0 and is skipped, as is an ID of
                        // 0.
                        int.TryParse(kvp2.Key, out itemID);
                        if (itemID != 0)
                            AS_GlobalData.Instance.UpdateExGachaTicketCount(itemID, (int)kvp2.Value.Number);
                    }
                }

                if (kvp.Value.Type == JSONValueType.Array) {
                    foreach(JSONValue ticket in kvp.Value.Array) {
                        int sid = 0;
                        int scount = 0;

                        // A missing count leaves scount 0, so that ticket is set to 0. A missing
                        // id skips the entry.
                        foreach(KeyValuePair<string, JSONValue> kvp2 in ticket.Obj){
                            if (string.Compare (kvp2.Key, "id", true) == 0)
                                sid = (int)kvp2.Value.Number;
                            else if (string.Compare (kvp2.Key, "count", true) == 0)
                                scount = (int)kvp2.Value.Number;
                        }

                        if (sid != 0)
                            AS_GlobalData.Instance.UpdateExGachaTicketCount(sid, scount);
                    }
                }

            }
        }
        
        // Stays false if the reply has no result key, even when other fields were applied.
        return result;
    }
}
