/*
 * Asks the server for the player's gift count and writes it to the shared global data. Execute
 * clears the global count before sending. ParseReply copies the status flags, message and count
 * from the reply keys, matched case-insensitively.
 */
using System;
using System.Collections.Generic;

public class AS_ClientGetGiftCount : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_gift_count.php";

		isWaiting = true;
		result = false;

		// Cleared up front, so the count reads 0 while the request is pending or if the reply has
		// no giftCount key.
		AS_GlobalData.Instance.giftCount = 0;

		BuildData();
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> entry in jsonObject)
		{
			if (String.Compare(entry.Key, "result", true) == 0)
			{
				result = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "serverParseError", true) == 0)
			{
				serverParseError = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "versionFail", true) == 0)
			{
				versionFail = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "promptMsg", true) == 0)
			{
				promptMsg = entry.Value.Str;
			}
			else if (String.Compare(entry.Key, "UID", true) == 0)
			{
				//nothing
			}
			else if (String.Compare(entry.Key, "giftCount", true) == 0)
			{
                AS_GlobalData.Instance.giftCount = (int)entry.Value.Number;
			}
		}

		return result;
	}
}
