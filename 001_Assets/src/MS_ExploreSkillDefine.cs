/*
 * Describes one explore skill read from JSON: its type, taken from a member, leader or warehouse
 * string, and a money bonus from the moneyGainUp modifier. A comparer orders these definitions by
 * ID.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public enum MS_ExploreSkillType {
    NONE,		// zone types count from 1 (member 1, leader 2, warehouse 3: MS_Explore2DetailClass, as_explore2_set_zone_char)
    MEMBER,
    LEADER,
    WAREHOUSE,
    LeaderMemberEx = LEADER	// a leader skill that raises the members' money (MS_Explore2DetailClass)
}

public class MS_ExploreSkillDefine {
    public int ID = 0;
    public MS_ExploreSkillType type;

    public int moneyRate = 0;

    /// <summary>
    /// Type strings match case-insensitively. Any other string leaves type at its prior value,
    /// which is NONE for a new object. moneyRate is set only when the modifier object contains
    /// moneyGainUp, and it is truncated to int.
    /// </summary>
    public void ParseJSONObject(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> kv in jsonObject) {

            if (string.Compare(kv.Key, "type", true) == 0) {
                if (string.Compare(kv.Value.Str, "member", true) == 0) {
                    type = MS_ExploreSkillType.MEMBER;
                } else if (string.Compare(kv.Value.Str, "leader", true) == 0) {
                    type = MS_ExploreSkillType.LEADER;
                }
                if (string.Compare(kv.Value.Str, "warehouse", true) == 0) {
                    type = MS_ExploreSkillType.WAREHOUSE;
                }
            } else if (string.Compare(kv.Key, "modifier", true) == 0) {
                if (kv.Value.Type == JSONValueType.Object) {
                    if (kv.Value.Obj.GetValue("moneyGainUp") != null) {
                        moneyRate = (int)kv.Value.Obj.GetNumber("moneyGainUp");
                    }
                }
            }
        }
    }
}

/// <summary>
/// Orders ascending by ID and does not check for null arguments.
/// </summary>
public class MS_ExploreSkillDefineComparer : IComparer<MS_ExploreSkillDefine> {
    public int Compare(MS_ExploreSkillDefine x, MS_ExploreSkillDefine y) {
        return x.ID.CompareTo(y.ID);
    }
}
