/*
 * Asks the server to grant an achievement's reward and applies the reply to global state. Execute
 * resets result and UID, builds the base request, adds the achievement id and version, and sends
 * it. ParseReply then records the result flags, updates the achievement entry in
 * AS_AchievementsTable, stamina, free gacha count and earned titles, and marks the global data
 * dirty.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetAchievementReward : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    int UID = 0;
    /// <summary>
    /// Set from the request id and overwritten if the reply's achievement object has an id.
    /// achievementVer is filled only from the reply.
    /// </summary>
    int achievementID = 0;
    int achievementVer = 0;
    /// <summary>
    /// Not reset by Execute, so if the reply's achievement object has no giftedAt key the previous
    /// value goes to SetState.
    /// </summary>
    public bool achievementGain = false;

    public AS_ClientGetAchievementReward()
    {
    }

    public void Execute(int id, int ver)
    {
        InternalExecute(id, ver);
    }

    private void InternalExecute(int id, int ver)
    {
        // Setup
        url = AS_GlobalData.Instance.serverPath + "/as_receive_achievement_gift.php";
        isWaiting = true;

        result = false;
        UID = 0;

        achievementID = id;

        BuildData();

        AddField("id", id);
        AddField("v", ver);

        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }


    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> keyvaluePair in jsonObject)
        {
            if (string.Compare(keyvaluePair.Key, "result", true) == 0)
            {
                // Any nonzero number counts as success, so 2 becomes true.
                result = ((int)keyvaluePair.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(keyvaluePair.Key, "serverParseError", true) == 0)
            {
                serverParseError = ((int)keyvaluePair.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(keyvaluePair.Key, "versionFail", true) == 0)
            {
                versionFail = ((int)keyvaluePair.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(keyvaluePair.Key, "promptMsg", true) == 0)
            {
                promptMsg = keyvaluePair.Value.Str;
            }
            else if (string.Compare(keyvaluePair.Key, "UID", true) == 0)
            {
                UID = (int)keyvaluePair.Value.Number;
            }
            else if (string.Compare(keyvaluePair.Key, "achievement", true) == 0)  // Object
            {
                // After all keys are read, SetState receives the current field values; any key the
                // reply leaves out keeps the value from the request or from an earlier call.
                foreach (KeyValuePair<string, JSONValue> obj in keyvaluePair.Value.Obj)
                {
                    if (string.Compare(obj.Key, "id", true) == 0)
                    {
                        achievementID = (int)obj.Value.Number;
                    }
                    else if (string.Compare(obj.Key, "v", true) == 0)
                    {
                        achievementVer = (int)obj.Value.Number;
                    }
                    else if (string.Compare(obj.Key, "giftedAt", true) == 0)
                    {
                        // Here giftedAt counts as gained only when its number is nonzero.
                        achievementGain = obj.Value.Number == 0 ? false : true;
                    }
                }

                AS_AchievementsTable.instance.SetState(achievementID, achievementVer, achievementGain);
    
            }
            else if (string.Compare(keyvaluePair.Key, "stamina", true) == 0)
            {
                AS_GlobalData.Instance.playerData.stamina = (float)keyvaluePair.Value.Number;
            }
            else if (string.Compare(keyvaluePair.Key, "freeGacha", true) == 0)
            {
                AS_GlobalData.Instance.freeGacha = (int)keyvaluePair.Value.Number;
            }
            else if (string.Compare(keyvaluePair.Key, "playerTitle", true) == 0)
            {
                int  newTitle = (int)keyvaluePair.Value.Number;
                // The title is added only if it is not already in the list, so this path never
                // adds a duplicate.
                if(!AS_GlobalData.Instance.playerGainTitle.Exists(x => x == newTitle) )
                    AS_GlobalData.Instance.playerGainTitle.Add(newTitle);
            }
        }

        AS_GlobalData.Instance.isDirty = true; // a gift may contain stamina or item.   

        // Returns the server's result flag; isDirty above is set even when result is false or
        // missing.
        return result;
    }

}
