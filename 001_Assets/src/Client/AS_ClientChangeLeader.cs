/*
 * Asks the server to make a given character the party leader and reads back its verdict. Execute
 * resets the reply fields, builds the request with the character UID and sends it; ParseReply then
 * fills result, promptMsg and UID from the JSON reply, matching keys case-insensitively, and marks
 * global data dirty whatever the result.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using Holoville.HOTween;
using UnityEngine;

public class AS_ClientChangeLeader : AS_Client
{
	public bool			result = false;
	public string		promptMsg = "";	
	public int			UID = 0;	
	
	public AS_ClientChangeLeader() : base()
	{

	}
	
	// ===
	
	public void Execute(int charUID)
	{		
		url = AS_GlobalData.Instance.serverPath + "/as_change_leader.php";
		
		isWaiting = true;
		// Cleared before sending so a value left from an earlier call is not read as this call's
		// outcome.
		result = false;
		UID = 0;
		
		BuildData();
		AddField("charUID", charUID.ToString());
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{		
		foreach (KeyValuePair<string, JSONValue> itr in jsonObject)
		{
			if (string.Compare("result", itr.Key, true) == 0)
			{
				result = (((int)itr.Value.Number) != 0);
			}
			else if (string.Compare("serverParseError",itr.Key, true) == 0)
			{
				serverParseError = (((int)itr.Value.Number) != 0);
			}
			else if (string.Compare("versionFail",itr.Key, true) == 0)
			{
				versionFail = (((int)itr.Value.Number) != 0);
			}
			else if (string.Compare("promptMsg",itr.Key, true) == 0)
			{
				promptMsg = itr.Value.Str;
			}			
			else if (string.Compare("UID",itr.Key, true) == 0)
			{
				UID = (int)itr.Value.Number;
			}
		}
		
		if (result == true)
		{
		}
		
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
