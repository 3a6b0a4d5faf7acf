/*
 * Parses the weapon level-up cost entries from a JSON array into two lists, where the same index
 * in priceList and itemList describes the same entry.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class MS_WeaponLevelDefine
{
    public int grade = 0;
    public List<int> priceList = new List<int>();           //goldprice
    public List<MS_IDCount> itemList = new List<MS_IDCount>();       //itemprice,count

    /// <summary>
    /// Each array element adds one price and one MS_IDCount, with missing keys left at 0. A value
    /// that is not an array leaves both lists unchanged.
    /// </summary>
    public void ParseJSONObject(JSONValue jsonValue)
    {
        if (jsonValue.Type == JSONValueType.Array)
        {
            foreach (var item in jsonValue.Array)
            {
                int price = 0;
                MS_IDCount idCount = new MS_IDCount();
                foreach (var x in item.Obj)
                {
                    if (string.Compare(x.Key, "money", true) == 0)
                        price = (int)x.Value.Number;
                    else if (string.Compare(x.Key, "item", true) == 0)
                        idCount.id = (int)x.Value.Number;
                    else if (string.Compare(x.Key, "count", true) == 0)
                        idCount.count = (int)x.Value.Number;
                }

                priceList.Add(price);
                itemList.Add(idCount);
            }
        }
    }
}
