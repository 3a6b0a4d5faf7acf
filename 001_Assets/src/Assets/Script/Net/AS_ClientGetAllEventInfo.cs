/*
 * Fetches the list of event quests from the server and rebuilds the global event list from the
 * reply. Execute sends the integer mode with the request. ParseReply empties the global list and
 * stamps its time before reading any key. It then parses each object in the "event" array into an
 * AS_QuestInfo, stores the content and patch timestamps, and clears the reload flag once the reply
 * is parsed.
 */
using Boomlagoon.JSON;
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Security.Cryptography;

public class AS_ClientGetAllEventInfo : AS_Client {
    public bool result = false;
    public string promptMsg = "";
    
    public AS_ClientGetAllEventInfo() {
    }
    
    public void Execute(int mode) {
        url = AS_GlobalData.Instance.serverPath + "/as_get_event_info.php";
        
        isWaiting = true;
        
        result = false;
        
        BuildData();
    	// mode is sent as an integer field added after BuildData.
    	AddField("mode", mode);
        
        SendRequest_2();
    }
    
    public bool CheckReply() {
        return InternalCheckReply();
    }
    
    protected override bool ParseReply(JSONObject jsonObject) {
        // The list is emptied and stamped before the keys are read, so a reply without an "event"
        // key, or one with result 0, still leaves an empty list with a fresh time.
        AS_GlobalData.Instance.eventList.Clear();
        AS_GlobalData.Instance.eventListTime = System.DateTime.Now;
      
        foreach (KeyValuePair<string, JSONValue> mainPair in jsonObject) {
            if(String.Compare(mainPair.Key, "result", true) == 0) {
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
            else if(String.Compare(mainPair.Key, "event", true) == 0) {
                // A non-array "event" value adds nothing, and array elements that are not objects
                // are skipped, so the list holds only the parsed object entries, in array order.
                if(mainPair.Value.Type == JSONValueType.Array) {
                    foreach(JSONValue eventArrayData in mainPair.Value.Array) {
                        if(eventArrayData.Type == JSONValueType.Object) {
                            AS_QuestInfo info = new AS_QuestInfo();
                            AS_QuestInfoTable.Instance.ParseQuestInfoJSONObject(eventArrayData.Obj, info);
                            
                            AS_GlobalData.Instance.eventList.Add(info);
                        }
                        
                    }
                }
                
            }
            else if(String.Compare(mainPair.Key, "contentTS", true) == 0) {
                // The JSON number is cast to an unsigned 32-bit value; a fractional value is
                // truncated toward zero.
                AS_GlobalData.Instance.contentTS = (UInt32)mainPair.Value.Number;
            }
            else if(String.Compare(mainPair.Key, "patchTS", true) == 0) {
                AS_GlobalData.Instance.patchTS = (UInt32)mainPair.Value.Number;
            }
        }

        // Cleared after every parsed reply, including a failed one, so the list is not requested
        // again until something sets the flag.
        AS_GlobalData.Instance.reloadEventList = false;
        
        return result;
    }
}
