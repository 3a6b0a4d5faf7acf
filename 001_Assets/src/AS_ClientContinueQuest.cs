/*
 * Asks the server to continue a quest and applies the reply to shared game state. Execute sends
 * the quest ID, a timestamp and whether to use a ticket. ParseReply stores result, prompt text and
 * UID on this object and writes the magic stone and continue ticket counts into AS_GlobalData.
 * Reply keys are matched without regard to case.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientContinueQuest : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public AS_ClientContinueQuest()
	{
	}

	public void Execute(int questID, int timestamp, bool useTicket)
	{
		InternalExecute (questID, timestamp, useTicket);
	}

	private void InternalExecute(int questID, int timestamp, bool useTicket)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_continue_quest.php";
		isWaiting = true;
		result = false;
		// result and UID are cleared so that a reply lacking those keys leaves false and 0, not
		// the values from an earlier call.
		UID = 0;
		
		BuildData ();
		AddField ("questID", questID.ToString());
		AddField ("timestamp", timestamp.ToString());
		// The bool is sent as 1 or 0.
		AddField ("useTicket", useTicket ? 1 : 0);
		
		SendRequest_2 ();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(true);
	}

	protected override bool ParseReply (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> keyValue in jsonObject)
		{
			if (String.Compare (keyValue.Key, "result", true) == 0)
			{
				result = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "serverParseError", true) == 0)
			{
				serverParseError = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "versionFail", true) == 0)
			{
				versionFail = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "promptMsg", true) == 0)
			{
				promptMsg = keyValue.Value.Str;
			}
			else if (String.Compare(keyValue.Key, "UID", true) == 0)
			{
				UID = (int)keyValue.Value.Number;
			}
			else if (String.Compare(keyValue.Key, "magicStone", true) == 0)
			{
				// Balances are written straight into the shared player data as each key is read,
				// even when result is false.
				AS_GlobalData.Instance.playerData.magicStone = (int)keyValue.Value.Number;
			}
			else if (String.Compare(keyValue.Key, "freeMagicStone", true) == 0)
			{
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)keyValue.Value.Number;
			}
			else if (String.Compare (keyValue.Key, "continueTicket", true) == 0)
			{
				AS_GlobalData.Instance.systemItem.continueTicket = (int)keyValue.Value.Number;
			}
		}
		// isDirty is raised after every parsed reply, whether or not result is true and whether or
		// not any balance key was present.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
