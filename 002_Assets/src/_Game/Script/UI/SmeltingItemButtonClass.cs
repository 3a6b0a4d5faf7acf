/*
 * Shows one owned smelting item as a grid button and toggles how many copies of it sit in a
 * selection list shared with the list screen. SetInfo must run first, since it stores the list,
 * the item and the object that clicks report to.
 */
using System.Collections.Generic;
using UnityEngine;

public class MS_SmeltingItemButtonClass : MonoBehaviour 
{
	public MS_SlotIconClass SlotIcon;
	public tk2dTextMesh tmSmeltGrade;
	public tk2dTextMesh tmSelectCount;
	public tk2dTextMesh tmCount;
	public int sortingGrade;

	List<int> InputItem;
	AS_ItemData Item;
	GameObject MainObject;

	int MAX_INPUT = 3;

	public void SetInfo( AS_ItemData item, MS_SmeltingItemDefine def, List<int> inputItem, GameObject mainObject )
	{
		MainObject = mainObject;
		InputItem = inputItem;
		Item		= item;
		SlotIcon.SetTicketIcon( item.itemID );
		tmSmeltGrade.text = "+" + def.smeltGrade;
		int SelectCount = 0;
		for( int i = 0; i < inputItem.Count; i ++ )
		{
			if ( inputItem[i] == Item.itemID )
			{
				SelectCount ++;
			}
		}
		tmSelectCount.gameObject.SetActive( SelectCount > 0 );
		tmSelectCount.text = SelectCount.ToString();
		tmCount.text		= item.count.ToString();
	}
	
	public void SmeltingButtonClick()
	{
		int SelectCount = 0;
		for( int i = 0; i < InputItem.Count; i ++ )
		{
			if ( InputItem[i] == Item.itemID )
			{
				SelectCount ++;
				
			}
		}
		// Each click adds one more copy until the owned count or the three-item cap is reached,
		// and the next click drops every copy of this item, so with 2 owned the count goes 0, 1,
		// 2, 0.
		if( SelectCount < Item.count && InputItem.Count < MAX_INPUT )
		{
			InputItem.Add( Item.itemID );
			SelectCount ++;
		}
		else
		{
			SelectCount = 0;
			InputItem.RemoveAll( x => x == Item.itemID );
		}
		
		tmSelectCount.gameObject.SetActive( SelectCount > 0 );
		tmSelectCount.text = SelectCount.ToString();
		
		if( MainObject != null )
		{
			MainObject.GetComponent<MS_SmeltingItemListClass>().SelectItem( InputItem );
			MainObject.GetComponent<MS_SmeltingItemListClass>().ShowInfo( Item.itemID );	
		}
	}
}
