/*
 * Fetches the state of every achievement from the server and stores it in AS_AchievementsTable.
 * Execute resets result and UID, builds the base request with no extra fields, and sends it.
 * ParseReply reads the flags, prompt and UID, and hands an "achievements" array to
 * ParseAchievementJSONObject, which calls SetState for each entry and then valiOldData once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetAllAchievement : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;

    public AS_ClientGetAllAchievement()
    {
    }

    /// <summary>
    /// Sends only what BuildData adds; no achievement fields are posted.
    /// </summary>
    public void Execute()
    {
        // Setup
        this.url = AS_GlobalData.Instance.serverPath + "/as_get_all_achievements.php";
        this.isWaiting = true;

        result = false;
        UID = 0;

        BuildData();
        this.SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }

    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> keyvaluePair in jsonObject)
        {
            if (String.Compare(keyvaluePair.Key, "result", true) == 0)
            {
                result = ((int)keyvaluePair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(keyvaluePair.Key, "serverParseError", true) == 0)
            {
                serverParseError = ((int)keyvaluePair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(keyvaluePair.Key, "versionFail", true) == 0)
            {
                versionFail = ((int)keyvaluePair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(keyvaluePair.Key, "promptMsg", true) == 0)
            {
                promptMsg = keyvaluePair.Value.Str;
            }
            else if (String.Compare(keyvaluePair.Key, "UID", true) == 0)
            {
                UID = (int)keyvaluePair.Value.Number;
            }
            else if (String.Compare(keyvaluePair.Key, "achievements", true) == 0)
            {
                // A value that is not an array is ignored, and valiOldData is then not called.
                if (keyvaluePair.Value.Type == JSONValueType.Array)
                {
                    ParseAchievementJSONObject(keyvaluePair.Value.Array);
                }
            }
        }

        return result;
    }

    // ------------------ Private function
    private void ParseAchievementJSONObject(JSONArray jsonObject)
    {
        // Each array element is read as an object. Missing keys leave id, count, version and
        // completedAt at 0 and giftedAt false.
        for (int i = 0; i < jsonObject.Length; i++)
        {
            int id = 0;
            int count = 0;
            int ver = 0;
            int completedAt = 0;
            bool giftedAt = false;

            foreach (KeyValuePair<string, JSONValue> keyvaluePair in jsonObject[i].Obj)
            {
                if (String.Compare(keyvaluePair.Key, "id", true) == 0)
                {
                    id = (int)keyvaluePair.Value.Number;
                }
                else if (String.Compare(keyvaluePair.Key, "v", true) == 0)
                {
                    ver = (int)keyvaluePair.Value.Number;
                }
                else if (String.Compare(keyvaluePair.Key, "count", true) == 0)
                {
                    count = (int)keyvaluePair.Value.Number;
                }
                else if (String.Compare(keyvaluePair.Key, "completedAt", true) == 0)
                {
                    completedAt = (int)keyvaluePair.Value.Number;
                }
                else if (String.Compare(keyvaluePair.Key, "giftedAt", true) == 0)
                {
                    // Presence alone marks the reward as gifted, whatever the value;
                    // {"id":5,"giftedAt":0} still gives true.
                    giftedAt = true;
                }
            }

            // The return value of this SetState overload is not used here.
            AS_AchievementsTable.instance.SetState(id, ver, count, completedAt, giftedAt);
        }
        // Runs once after all entries are stored, even when the array is empty.
        AS_AchievementsTable.instance.valiOldData();
    }
}
