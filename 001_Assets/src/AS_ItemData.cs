/*
 * Holds an item ID and count pair as a value type, and a set of ticket and point counters as a
 * class. Each has a Reset that sets every field to zero.
 */
using UnityEngine;

#region ItemData
[System.Serializable]
public struct AS_ItemData
{
    public int itemID;
    public int count;
    public AS_ItemData(int _itemID, int _count)
    {
        itemID = _itemID;
        count = _count;
    }

    /// <summary>
    /// Because this is a struct, Reset clears only the storage it is called on. Called on an array
    /// element or a field, it works; called through a List indexer or on a local copy, it clears a
    /// temporary, and the stored item keeps its values.
    /// </summary>
    public void Reset()
    {
        itemID = 0;
        count = 0;
    }
}
#endregion

#region SystemItem
[System.Serializable]
public class AS_SystemItem
{
    public int gachaTicket;
    public int staminaTicket;
    public int continueTicket;
    public int energyTicket;
    public int questTicket;
    public int exchangePoint;

    public AS_SystemItem()
    {
        gachaTicket = 0;
        staminaTicket = 0;
        continueTicket = 0;
        energyTicket = 0;
        questTicket = 0;
        exchangePoint = 0;
    }

    public void Reset()
    {
        gachaTicket = 0;
        staminaTicket = 0;
        continueTicket = 0;
        energyTicket = 0;
        questTicket = 0;
        exchangePoint = 0;        
    }
}
#endregion
