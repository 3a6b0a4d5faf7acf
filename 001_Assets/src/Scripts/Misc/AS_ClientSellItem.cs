/*
 * Sells a count of an item and applies the server's reply to global player state. Execute clears
 * the reply fields, adds itemID and itemCount and sends. ParseReply writes the returned money
 * straight into playerData.playerMoney. When a positive newItemID arrives, it passes that id and
 * count to UpdateItemCount. Global data is then flagged dirty.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSellItem : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	
	public int		UID = 0;
	public int		newItemID = 0;
	public int		newItemCount = 0;
	/// <summary>
	/// ParseReply sends the reply's money to playerMoney instead of this field, so this field stays
	/// 0 after Execute.
	/// </summary>
	public int		newMoney = 0;
	
	public AS_ClientSellItem(){}
	
	public void Execute(int itemID, int itemCount)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_sell_item.php";
		isWaiting = true;
		result = false;
		UID = 0;
		newItemID = 0;
		newItemCount = 0;
		newMoney = 0;
		
		BuildData();

		AddField("itemID", itemID);
		AddField("itemCount", itemCount);
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	/// <summary>
	/// The money and item updates are applied whenever their keys appear, whether or not result is
	/// true.
	/// </summary>
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> kvp in jsonObject)
		{
			if(string.Compare(kvp.Key, "result", true) == 0)
				result = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "serverParseError", true) == 0)
				serverParseError = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "versionFail", true) == 0)
				versionFail = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "promptMsg", true) == 0)
				promptMsg = kvp.Value.Str;
			else if(string.Compare(kvp.Key, "UID", true) == 0)
				UID = (int)kvp.Value.Number;
			else if(string.Compare(kvp.Key, "newItemID", true) == 0)
				newItemID = (int)kvp.Value.Number;
			else if(string.Compare(kvp.Key, "newItemCount", true) == 0)
				newItemCount = (int)kvp.Value.Number;
			else if(string.Compare(kvp.Key, "newMoney", true) == 0)
				AS_GlobalData.Instance.playerData.playerMoney = (int)kvp.Value.Number;
		}

		// newItemID was reset to 0 in Execute, so a reply without that key skips the update. A
		// reply with newItemID 12 and newItemCount 3 passes 12 and 3 to UpdateItemCount.
		if(newItemID > 0)
			AS_GlobalData.Instance.UpdateItemCount(newItemID, newItemCount);

		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
