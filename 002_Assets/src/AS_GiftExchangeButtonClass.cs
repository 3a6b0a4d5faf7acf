/*
 * Handles one gift-exchange row. SetInfo stores the exchange entry and the object that carries
 * AS_GiftExchangeClass, and the button handlers read these, so SetInfo must run before any handler
 * is used.
 */
using UnityEngine;
using System;

/**
 * ギフトボタンの情報
 * */
public class AS_GiftExchangeButtonClass : MonoBehaviour
{
	private AS_GiftExchangeDefine ExchangeData;
	private GameObject MainObject;

	public void SetInfo(AS_GiftExchangeDefine data, GameObject mainObject, int type)
	{
		ExchangeData = data;
		MainObject = mainObject;
		
		// Type 1 shows SystemButton and any other type shows BuyButton, so exactly one of the two
		// is active.
		transform.Find("SystemButton").gameObject.SetActive(type == 1);	//シリアルギフトの時は本物の決定ボタン
		transform.Find("BuyButton").gameObject.SetActive(type != 1);	//本物の決定ボタン
	}

	public void BuyButton()
	{
		MainObject.GetComponent<AS_GiftExchangeClass>().ComfirmBuyButton(ExchangeData);
	}

	public void CharButton()
	{
		// Opens a character preview at level 1 with skill level 1.
		AS_CharStatusClass.Show(new AS_CharData {ID = ExchangeData.gift.charID, level=1, skillLevel=1});
	}

	public void ItemButton()
	{
		AS_ItemDefine data = AS_ItemDataDefine.GetInstance().Find(ExchangeData.gift.itemID);
		// An unknown item ID shows no dialog. A known one shows two ST.s texts keyed on the item
		// ID, separated by a blank line.
		if(data != null) {
			AS_MessageDialogClass.Show(ST.s(100000 + data.ID) + "\n\n" + ST.s(200000 + data.ID), (Action)null, (Action)null, true);
		}
	}
}
