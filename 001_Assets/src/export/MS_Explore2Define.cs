/*
 * Holds exploration definitions per map: the zone numbers, the leader zone, and for each area a
 * money value and a drop table from type to item ID, with lookups that log a miss.
 */
using System.Collections.Generic;

public class MS_Explore2DropDefine
{
    public int area = 0;
    public int money = 0;
    public Dictionary<int, int> dropTable = new Dictionary<int, int>();

	/// <summary>
	/// Returns the item ID for type, or 0 after logging when type is not in dropTable.
	/// </summary>
	public int Find( int type ) 
    {
        int itemId = 0;
        if (!dropTable.TryGetValue(type, out itemId))
				AS_Log.Log("dropTable " + type + " not find !");

        return itemId;
	}
}
public class MS_Explore2Define
{
    public int map = 0;
    public List<int> zoneList = new List<int>();
    public int leaderZone = 0;

    // <area, MS_Explore2DropDefine>
    public Dictionary<int, MS_Explore2DropDefine> ItemPool = new Dictionary<int, MS_Explore2DropDefine>();

    /// <summary>
    /// Looks up ItemPool by the area key it is filled with, and returns null after logging on a
    /// miss.
    /// </summary>
    public MS_Explore2DropDefine Find(int questID )
    {
        MS_Explore2DropDefine def = null;
        if (!ItemPool.TryGetValue(questID, out def))
            AS_Log.Log("ItemPool " + questID + " not find !");

        return def;
    }
}
