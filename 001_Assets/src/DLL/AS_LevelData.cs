/*
 * Per-level stats are read from a parsed JSON object into a struct, and a table holds one such
 * struct for each level index.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

//
// Stat data for every level
//
public struct AS_LevelStat
{
    public int HP;
    public int ATK;
    public int DEF;
    public int HEL;

    /// <summary>
    /// Keys match case-insensitively; unknown keys are skipped and absent ones keep their value.
    /// Numbers are cast to int, so 12.7 becomes 12.
    /// </summary>
    public void ParseJSONObject(JSONObject jsonObject) //Real parsing of response
    {
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (String.Compare(pair.Key,"hp", true) == 0)
            {
                HP = (int)pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"atk", true) == 0)
            {
                ATK = (int)pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"def", true) == 0)
            {
                DEF = (int)pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"hel", true) == 0)
            {
                HEL = (int)pair.Value.Number;
            }
        }
    }
}

public class AS_LevelDefine 
{
    /// <summary>
    /// Sized MAX_LEVEL+1 so indices 0 through MAX_LEVEL are all valid.
    /// </summary>
    public AS_LevelStat[] stat = new AS_LevelStat[AS_Define.MAX_LEVEL+1];

    public AS_LevelDefine()
    {
        for (int i = 0; i < AS_Define.MAX_LEVEL+1; i ++)
            stat[i] = new AS_LevelStat();
    }
}
