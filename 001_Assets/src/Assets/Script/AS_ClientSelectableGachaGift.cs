/*
 * Sends a gacha gift selection (type, gacha ID, start time, character ID) to the server and reads
 * back two gift counters. Execute adds those four fields after the base request data. ParseReply
 * copies the status flags and counters from case-insensitive keys, then marks the global data
 * dirty.
 */
using System;
using System.Collections.Generic;

public class AS_ClientSelectableGachaGift : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	/// <summary>
	/// Execute does not reset the two counters, so they keep earlier values if a reply omits them.
	/// </summary>
	public int selectableGiftGet = 0;
	public int selectableGiftReceived = 0;

	public void Execute(int type, int gachaID, string startTime, int charID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_selectable_gacha_gift.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();
		AddField("type", type);
		AddField("gachaID", gachaID);
		AddField("startTime", startTime);
		AddField("charID", charID);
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
				UID = (int)entry.Value.Number;
			}
			else if (String.Compare(entry.Key, "selectableGiftGet", true) == 0)
			{
				selectableGiftGet = (int)entry.Value.Number;
			}
			else if (String.Compare(entry.Key, "selectableGiftReceived", true) == 0)
			{
				selectableGiftReceived = (int)entry.Value.Number;
			}
		}
		// Set after the loop whatever result is, so a failed reply also flags the global data.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
