/*
 * Asks the server to raise the player's explore limit and copies the reply into shared player
 * data. Execute clears the previous outcome, sets the target script, builds the common request
 * fields and sends. When the JSON reply arrives the base client hands it to ParseReply, and
 * callers poll CheckReply for the outcome.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientAddExploreLimit : AS_Client {
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;


    /// <summary>
    /// Clears result and UID before sending, so a value left from an earlier call is not read while
    /// the new request is pending.
    /// </summary>
    public void Execute() {
        url = AS_GlobalData.Instance.serverPath + "/as_add_explore_limit.php";

        isWaiting = true;
        result = false;
        UID = 0;

        BuildData();

        SendRequest_2();
    }

    public bool CheckReply() {
        return base.InternalCheckReply(false);
    }

    /// <summary>
    /// Keys match case-insensitively. Flags are truncated to int before the test, so 0.5 reads as
    /// false and 1 as true. Stone and limit values go straight into the global player data, and
    /// isDirty is raised even when result is false.
    /// </summary>
    protected override bool ParseReply(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> kv in jsonObject) {
            if (string.Compare(kv.Key, "result", true) == 0) {
                result = ((int)kv.Value.Number == 0) ? false : true;
            } else if (string.Compare(kv.Key, "serverParseError", true) == 0) {
                serverParseError = ((int)kv.Value.Number == 0) ? false : true;
            } else if (string.Compare(kv.Key, "versionFail", true) == 0) {
                versionFail = ((int)kv.Value.Number == 0) ? false : true;
            } else if (string.Compare(kv.Key, "promptMsg", true) == 0) {
                promptMsg = kv.Value.Str;
            } else if (string.Compare(kv.Key, "UID", true) == 0) {
                UID = (int)kv.Value.Number;
            } else if (string.Compare(kv.Key, "magicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.magicStone = (int)kv.Value.Number;
            } else if (string.Compare(kv.Key, "freeMagicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)kv.Value.Number;
            } else if (string.Compare(kv.Key, "exploreLimit", true) == 0) {
                AS_GlobalData.Instance.playerData.exploreLimit = (int)kv.Value.Number;
            }
        }

        AS_GlobalData.Instance.isDirty = true;

        return result;
    }
}
