/*
 * Plain serializable record of what one defeated enemy yields, with every field starting at zero
 * and no logic of its own.
 */
using UnityEngine;

/// <summary>
/// 敵人死亡時掉落物品結算
/// </summary>
[System.Serializable]
public class AS_DeadDropResult
{
    public int treasure = 0;
    public int eggID = 0;
    public int eggLevel = 0;
    public int eggSync = 0;
    public int itemID = 0;
    public int itemCount = 0;
    public int point = 0;
    public int exGachaTicketID = 0;

    /// <summary>
    /// Overkill掉落的道具ID
    /// </summary>
    public int overkillID = 0;

    /// <summary>
    /// 本次戰鬥掉落的實際道具ID
    /// </summary>
    public int deadDropID = 0;
}
