/*
 * Uploads achievement progress in a batch and records the states the server confirms. Execute
 * turns each AS_AchievementDefine into an object with its id, version and current count, posts
 * them as the "achievementValues" JSON field and sends the request. ParseReply reads the result
 * flags, prompt and UID, hands "achievements" to ParseAchievement, which pushes each entry into
 * AS_AchievementsTable and keeps the defines it returns, and hands "failedAchievements" to
 * ParseFailList.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSetAchievement : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    int UID = 0;
    /// <summary>
    /// Not cleared by Execute, so defines from earlier replies stay in the list after later calls.
    /// </summary>
    public List<AS_AchievementDefine> achievementList = new List<AS_AchievementDefine>();
    public List<string> FailList = new List<string>();

    public AS_ClientSetAchievement()
    {
    }

    public void Execute(List<AS_AchievementDefine> newStateList)
    {
        InternalExecute(newStateList);
    }

    private void InternalExecute(List<AS_AchievementDefine> newStateList)
    {
        // Setup
        url = AS_GlobalData.Instance.serverPath + "/as_set_achievements.php";
        isWaiting = true;

        result = false;
        UID = 0;

        BuildData();

        // For one define with id 7, version 2 and curCount 3 this builds
        // [{"id":7,"v":2,"count":3}]; an empty input list sends an empty array.
        JSONArray arrayJSON = new JSONArray();

        for (int i = 0; i < newStateList.Count; i++)
        {
            JSONObject achievementJSON = new JSONObject();

            achievementJSON["id"] = newStateList[i].id;
            achievementJSON["v"] = newStateList[i].version;
            achievementJSON["count"] = newStateList[i].curCount;

            arrayJSON.Add(achievementJSON);
        }

        // Added after BuildData, so the array goes out with the base request fields.
        AddFieldJSON("achievementValues", arrayJSON);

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
                // A value that is not an array is ignored, and nothing is added to
                // achievementList.
                if (keyvaluePair.Value.Type == JSONValueType.Array)
                    ParseAchievement(keyvaluePair.Value.Array);
            }
            else if (String.Compare(keyvaluePair.Key, "failedAchievements", true) == 0)
            {
                if (keyvaluePair.Value.Type == JSONValueType.Array)
                    ParseFailList(keyvaluePair.Value.Array);
            }
        }

        return result;
    }

    protected void ParseAchievement(JSONArray jsonObject)
    {
        for (int i = 0; i < jsonObject.Length; i++)
        {
            // Setup values
            int id = 0;
            int ver = 0;
            int count = 0;
            int completedAt = 0;
            bool giftedAt = false;

            // Missing keys leave the values at 0 or false. "updateAt" is skipped, and giftedAt
            // becomes true whenever the key is present, whatever its value.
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
                else if (String.Compare(keyvaluePair.Key, "updateAt", true) == 0)
                {
                    continue;
                }
                else if (String.Compare(keyvaluePair.Key, "completedAt", true) == 0)
                {
                    completedAt = (int)keyvaluePair.Value.Number;
                }
                else if (String.Compare(keyvaluePair.Key, "giftedAt", true) == 0)
                {
                    giftedAt = true;
                }
            }

            // Only defines that SetState returns non-null are kept in achievementList.
            AS_AchievementDefine newData = AS_AchievementsTable.instance.SetState(id, ver, count, completedAt, giftedAt);

            if (newData != null)
                achievementList.Add(newData);
        }
    }

    protected void ParseFailList(JSONArray jsonObject)
    {
        for (int i = 0; i < jsonObject.Length; i++)
        {
            // Setup values
            int id = 0;
            int ver = 0;
            int count = 0;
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
            }
        }
    }
}
