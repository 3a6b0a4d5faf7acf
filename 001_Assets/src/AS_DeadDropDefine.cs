/*
 * Drop data for a defeated enemy: item, treasure and egg rates, IDs and counts.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class AS_DeadDropDefine
{
    public static readonly int TABLE_SIZE = 3;
    public static readonly int ITEM_INDEX = 0;
    public static readonly int TREASURE_INDEX = 1;
    public static readonly int EGG_INDEX = 2;

    /// <summary>
    /// Read by ITEM_INDEX, TREASURE_INDEX and EGG_INDEX, so its order must match those constants.
    /// </summary>
    public static AS_DropType[] typeTable = {AS_DropType.ITEM, AS_DropType.TREASURE, AS_DropType.EGG_1};

    public float itemRate;
    public float treasureRate;
    public float eggRate;
    public int treasureID;

    public int eggID;
    public int eggLevel;
    public int eggSync;
    public int itemID;
    public int itemCount;

    /// <summary>
    /// One slot per drop type, sized by TABLE_SIZE so it lines up with typeTable.
    /// </summary>
    public float[] rateTable = new float[TABLE_SIZE];
}
