/*
 * Sends a rare gacha draw request to the server and applies the JSON reply to this object and to
 * the global player data. InternalExecute clears every result field, builds the request from the
 * draw count, a ticket flag sent as 1 or 0, and the type, then sends it with isWaiting set. The
 * caller then polls CheckReply, which passes to the base class's reply check. ParseReply, an
 * override, copies each known reply key into fields or into AS_GlobalData, and commits the drawn
 * characters and the extra ticket count only when result is true.
 */
using System.Collections.Generic; // List
using Boomlagoon.JSON;

public class AS_ClientRareGacha : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public List<AS_CharData> newCharList = new List<AS_CharData>();
	public int exGachaTicketID = 0;
	public int newExGachaTicketCount = 0;
	public AS_Gift gachaGift = null;
	public int selectableGiftGachaCount = 0;
	public int selectableGiftGet = 0;
	public int selectableGiftReceived = 0;
	
	public AS_ClientRareGacha()
	{
	}
	
	public void Execute(int count, bool useTicket, int type)
	{
		InternalExecute(count, useTicket, type);
	}
	
	private void InternalExecute(int count, bool useTicket, int type)
	{
		// 抽選UIだけ2.0
		if(AS_GlobalData.Instance.newGachaEnabled)
			url = AS_GlobalData.Instance.serverPath + "/as_rare_gacha_2.php";
		else
			url = AS_GlobalData.Instance.serverPath + "/as_rare_gacha.php";
		// Results are cleared before sending so that a key missing from the next reply cannot
		// leave the previous draw's value behind; for example, with no gachaGift in the reply,
		// gachaGift stays null.
		isWaiting = true;
		result = false;
		UID = 0;
		newCharList.Clear();
		exGachaTicketID = 0;
		newExGachaTicketCount = 0;
		gachaGift = null;
		selectableGiftGachaCount = 0;
		selectableGiftGet = 0;
		selectableGiftReceived = 0;
		
		BuildData();
		AddField("count", count.ToString());
		AddField("useTicket", useTicket ? 1 : 0);
		AddField("type", type.ToString());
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
			// Keys are matched case-insensitively and unknown keys are ignored; numbers are cast
			// to int, and a flag counts as true when that int is not zero.
			if(string.Compare(e.Key, "result", true) == 0) result = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "serverParseError", true) == 0) serverParseError = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "versionFail", true) == 0) versionFail = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "promptMsg", true) == 0) promptMsg = e.Value.Str;
			else if(string.Compare(e.Key, "UID", true) == 0) UID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newCharacter", true) == 0)
			{
				// Entries that are not an array of objects are skipped without error, so
				// newCharList can be empty even when result is true.
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Object) {
							AS_CharData c = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject(v.Obj, c);
							newCharList.Add(c);
						}
					}
				}
			}
			else if(string.Compare(e.Key, "newMagicStone", true) == 0) AS_GlobalData.Instance.playerData.magicStone = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newFreeMagicStone", true) == 0) AS_GlobalData.Instance.playerData.freeMagicStone = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newGachaTicket", true) == 0) AS_GlobalData.Instance.systemItem.gachaTicket = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newFriendPoint", true) == 0) AS_GlobalData.Instance.playerData.friendPoint = (int)e.Value.Number;
			else if(string.Compare(e.Key, "charDataTS", true) == 0) AS_GlobalData.Instance.charDataTS = (int)e.Value.Number;
			else if(string.Compare(e.Key, "exGachaTicketID", true) == 0) exGachaTicketID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newExGachaTicketCount", true) == 0) newExGachaTicketCount = (int)e.Value.Number;
			else if(string.Compare(e.Key, "dailyFirstGacha", true) == 0) AS_GlobalData.Instance.dailyFirstGacha = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "freeGacha", true) == 0) AS_GlobalData.Instance.freeGacha = (int)e.Value.Number;
			else if(string.Compare(e.Key, "gachaGift", true) == 0) {
				if(e.Value.Type == JSONValueType.Object) {
					gachaGift = new AS_Gift();
					AS_GlobalData.Instance.ParseGiftJSONObject(e.Value.Obj, gachaGift);
				}
			}
			else if(string.Compare(e.Key, "selectableGiftGachaCount", true) == 0) selectableGiftGachaCount = (int)e.Value.Number;
			else if(string.Compare(e.Key, "selectableGiftGet", true) == 0) selectableGiftGet = (int)e.Value.Number;
			else if(string.Compare(e.Key, "selectableGiftReceived", true) == 0) selectableGiftReceived = (int)e.Value.Number;
		}

		// Balances, timestamps and gacha flags were already written during the loop whatever the
		// result; only storing characters and updating ticket counts waits for success.
		if(result)
		{
			foreach(AS_CharData c in newCharList)
			{
				AS_GlobalData.Instance.StoreNewCharacter(c);
			}
			// An ID of 0 means the reply named no extra gacha ticket, so no count is updated.
			if(exGachaTicketID != 0)
			{
				AS_GlobalData.Instance.UpdateExGachaTicketCount(exGachaTicketID, newExGachaTicketCount);
			}
		}
		// Global data is marked dirty after every parsed reply, successful or not.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
