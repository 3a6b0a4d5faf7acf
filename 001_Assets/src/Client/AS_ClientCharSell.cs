/*
 * Sells the selected characters through the server. When the server reports success, it removes
 * the characters the server lists as deleted from the player's data. Execute resets the results
 * and posts the list, and the caller polls CheckReply until it returns true. ParseReply then fills
 * the fields and writes the new money, exchange points and character timestamp into AS_GlobalData.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientCharSell : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public List<int> deletedCharUID = new List<int>();
	
	public AS_ClientCharSell() : base()
	{
	}
	
	// uids: the selected characters (0 = an empty slot)
	public void Execute(int[] uids)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_sell.php";
		// isWaiting must be set before sending, or the first CheckReply would report a finished
		// reply at once.
		isWaiting = true;
		result = false;
		UID = 0;
		deletedCharUID.Clear();
		
		BuildData();
		AddFieldIntList("charUIDList", new List<int>(uids));
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> e in jsonObject)
		{
			if(string.Compare(e.Key, "result", true) == 0) result = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "serverParseError", true) == 0) serverParseError = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "versionFail", true) == 0) versionFail = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "promptMsg", true) == 0) promptMsg = e.Value.Str;
			else if(string.Compare(e.Key, "UID", true) == 0) UID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "deletedCharUID", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Number) deletedCharUID.Add((int)v.Number);
					}
				}
			}
			else if(string.Compare(e.Key, "newMoney", true) == 0) AS_GlobalData.Instance.playerData.playerMoney = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newExchangePoint", true) == 0) AS_GlobalData.Instance.systemItem.exchangePoint = (int)e.Value.Number;
			else if(string.Compare(e.Key, "charDataTS", true) == 0) AS_GlobalData.Instance.charDataTS = (int)e.Value.Number;
		}
		
		if(result) {
			// UIDs of 0 are skipped. Deletion happens only when result is true, while the money
			// and other totals above are taken whatever the result.
			foreach(int delUID in deletedCharUID) {
				if(delUID != 0) AS_GlobalData.Instance.DeleteCharacter(delUID);
			}
		}
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
