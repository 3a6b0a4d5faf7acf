/*
 * Holds an id and count pair filled from a JSON object whose keys match case-insensitively;
 * numbers are truncated to int, and absent keys leave fields unchanged.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_IDCount {
    public int id, count;

    public void ParseJSONObject(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> kv in jsonObject) {
            if (string.Compare(kv.Key, "id", true) == 0) {
                id = (int)kv.Value.Number;
            } else if (string.Compare(kv.Key, "count", true) == 0) {
                count = (int)kv.Value.Number;
            }
        }
    }
}
