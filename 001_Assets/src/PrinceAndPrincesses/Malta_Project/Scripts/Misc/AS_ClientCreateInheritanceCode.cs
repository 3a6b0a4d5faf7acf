/*
 * Asks the server to create an inheritance code, sending a password plus a Google Play Games email
 * and name, and keeps the UID, code and timestamp from the reply. Execute clears those fields,
 * builds the request, adds the three values and sends it. The reply is read later through
 * CheckReply, which reaches the overridden ParseReply. ParseReply copies each recognised key into
 * a field and flags global data as dirty.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientCreateInheritanceCode : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	
	public int		UID = 0;
	public int		code = 0;
	public int		timestamp = 0;
	
	public AS_ClientCreateInheritanceCode(){}
	
	public void Execute(int password, string gpgsEmail, string gpgsName)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_create_inheritance_code.php";
		isWaiting = true;
		// Reset before sending so that values left from an earlier call can't be read as part of
		// this reply.
		result = false;
		UID = 0;
		code = 0;
		timestamp = 0;
		
		BuildData();

		AddField("password", password);
		AddField("gpgsEmail", gpgsEmail);
		AddField("gpgsName", gpgsName);
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	/// <summary>
	/// Keys match without regard to case, so "Result" and "result" both count. Numbers are
	/// truncated to int, so 1.0 gives true and 0.4 gives 0 and false. Unknown keys are skipped, and
	/// a repeated key keeps its last value.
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
			else if(string.Compare(kvp.Key, "code", true) == 0)
				code = (int)kvp.Value.Number;
			else if(string.Compare(kvp.Key, "timestamp", true) == 0)
				timestamp = (int)kvp.Value.Number;
		}

		// Set even when result is false, so a failed call also flags global data.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
