/*
 * Holds one battle's data as a serializable record: quest, timestamp, integer completion and
 * upload markers, and character, skill and terrain-launcher snapshot lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class AS_BattleSnapshot
{
    public int complete;

    public int uploaded;

    public int timestamp;

    public int questID;

    /// <summary>
    /// Lists start empty rather than null, so a fresh snapshot can be filled by Add calls right
    /// away.
    /// </summary>
    public List<AS_CharSnapshot> charList = new List<AS_CharSnapshot>();

    public List<AS_CharSnapshot> enemyList = new List<AS_CharSnapshot>();

    public List<AS_SkillSnapshot> playerSkillList = new List<AS_SkillSnapshot>();

    public List<AS_SkillSnapshot> enemySkillList = new List<AS_SkillSnapshot>();

    public List<AS_TerrainStateLauncherSnapshot> playerTerrainStateLauncherList = new List<AS_TerrainStateLauncherSnapshot>();

}
