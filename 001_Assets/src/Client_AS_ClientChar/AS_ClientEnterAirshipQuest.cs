/*
 * Sends an enter-airship-quest request for a quest ID and reads the server's JSON reply. Result
 * flags and the prompt message go into fields, while new stamina and quest data go straight into
 * the shared global data. Execute resets the result and marks the request as waiting before
 * sending. ParseReply, the override of the base reply hook, does the reading.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientEnterAirshipQuest : AS_Client
{
    public bool result = false;
    
    public string promptMsg = "";
    public string errorMsg = "";
    
    public int UID = 0;

    int QuestID = 0;

    public AS_ClientEnterAirshipQuest()
    {
    }

    public void Execute(int questID)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_enter_airship_quest.php";
        
        isWaiting = true;
        
        QuestID = questID;
        
        // Cleared so a true left over from an earlier call cannot stand for this request.
        result = false;
        
        BuildData();
        AddField("questID", questID);
        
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
                // Any nonzero number counts as true.
                result = ((int)kvp.Value.Number != 0);
                
            } else if (string.Compare (kvp.Key, "serverParseError", true) == 0) {
                serverParseError = ((int)kvp.Value.Number != 0);
                
            } else if (string.Compare (kvp.Key, "versionFail", true) == 0) {
                versionFail = ((int)kvp.Value.Number != 0);
                
            } else if (string.Compare (kvp.Key, "promptMsg", true) == 0) {
                promptMsg = kvp.Value.Str;
                
            } else if (string.Compare (kvp.Key, "UID", true) == 0) {
                UID = (int)kvp.Value.Number;

            } else if (string.Compare (kvp.Key, "newStamina", true) == 0) {
                AS_GlobalData.Instance.playerData.stamina = (int)kvp.Value.Number;
                // The stamina is written to player data, and the global data is marked dirty.
                AS_GlobalData.Instance.isDirty = true;

            }

            
            else if (string.Compare (kvp.Key, "quest", true) == 0) {
                AS_GlobalData.Instance.airshipData.ParseQuestJsonReply(kvp.Value.Obj);
            }


        }
        
        // Stays false if the reply has no result key.
        return result;
    }

}
