/*
 * Serializable enemy setup pairing an ID and level with a normal and an overkill drop record, plus
 * a stat-growth holder whose Reset zeroes all three stats.
 */
using UnityEngine;

/// <summary>
/// 敵人設定檔
/// </summary>
[System.Serializable]
public class AS_EnemyConfig
{
    public int ID;
    public int level;

    public AS_DeadDropResult deadDrop;
    public AS_DeadDropResult overkillDrop;

    public int motherCharID = 0;
    public int pos = 0;
}


public class AS_EnemyStatGrowth
{
    public int hp = 0;
    public int atk = 0;
    public int def = 0;

    public void Reset()
    {
        hp = atk = def = 0;
    }
}
