#region namespace

using System.Collections.Generic;
using UnityEngine;

#endregion

// The item rows of AS_ItemListClass: the items the player holds, from the ScrollableArea's DummyButton.
public partial class AS_ItemListClass
{
    private void LoadItemList()
    {
        // Passing false gives a row to every held item, whatever its maxCarry.
        ItemButton = AS_ItemRows.Build(ItemListLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>(), ItemButton, itemSpriteCollection, gameObject, false);
    }
}

// Builds item button rows (five a row) for the item screens.
public static class AS_ItemRows
{
    /// <summary>
    /// Destroys the old rows, then clones the DummyButton once for each held item that has a define
    /// and a positive count. Returns the new rows.
    /// </summary>
    public static List<AS_ItemButtonClass> Build(tk2dUIScrollableArea scrollArea, List<AS_ItemButtonClass> old, tk2dSpriteCollectionData collection, GameObject main, bool carryOnly)
    {
        for (int i = 0; i < old.Count; i++)
            Object.Destroy(old[i].gameObject);
        List<AS_ItemButtonClass> list = new List<AS_ItemButtonClass>();

        GameObject dummy = scrollArea.transform.Find("Content/DummyButton").gameObject;
        // The dummy is only a template and stays hidden. Each clone is turned on by itself.
        dummy.SetActive(false);
        foreach (AS_ItemData data in AS_GlobalData.Instance.itemData)
        {
            AS_ItemDefine define = AS_ItemDataDefine.GetInstance().Find(data.itemID);
            if (define == null || data.count <= 0 || (carryOnly && define.maxCarry <= 0))
                continue;
            GameObject obj = Object.Instantiate(dummy) as GameObject;
            obj.transform.parent = dummy.transform.parent;
            obj.transform.localScale = dummy.transform.localScale;
            // Rows are five wide with a 0.19 step, placed by the count of rows shown so far. The
            // seventh button (index 6) lands at column 1, row 1.
            obj.transform.localPosition = dummy.transform.localPosition + new Vector3(0.19f * (list.Count % 5), -0.19f * (list.Count / 5), 0f);
            obj.name = define.ID.ToString();
            obj.SetActive(true);
            AS_ItemButtonClass button = obj.GetComponent<AS_ItemButtonClass>();
            button.SetInfo(define, data.count, collection, main);
            list.Add(button);
        }
        // Rounds the row count up. Six items make (6+4)/5 = 2 rows, so the length is 0.19*2+0.05 =
        // 0.43. With no items it is 0.05.
        scrollArea.ContentLength = 0.19f * ((list.Count + 4) / 5) + 0.05f;
        return list;
    }
}
