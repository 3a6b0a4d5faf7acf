/*
 * Sends an invite code under the key "code" and reads back the result, prompt and UID. Execute
 * clears result and UID before building and sending. ParseReply copies recognised keys, matched
 * without regard to case, and flags global data as dirty.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientUseInviteCode : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public AS_ClientUseInviteCode(){}
	
	public void Execute(int inviteCode)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_use_invite_code.php";
		isWaiting = true;
		result = false;
		UID = 0;
		
		BuildData();
		
		AddField("code", inviteCode);
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	/// <summary>
	/// Numeric values are truncated to int before use, so any nonzero whole part counts as true.
	/// Keys that are not listed are ignored.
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
		}

		// Set whether or not the code was accepted.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
