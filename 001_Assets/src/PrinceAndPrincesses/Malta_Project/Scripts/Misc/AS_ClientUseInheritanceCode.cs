/*
 * Redeems an inheritance code by sending the new UID, the code, a password and a Google Play Games
 * email and name. ParseReply reads only result, serverParseError, versionFail and promptMsg. It
 * does not read UID, so that field stays 0 after Execute. It does not set isDirty either; the
 * state change comes through ParseInheritanceObject.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientUseInheritanceCode : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public AS_ClientUseInheritanceCode(){}
	
	public void Execute(int newUID, int inheritanceCode, int password, string gpgsEmail, string gpgsName)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_use_inheritance_code.php";
		isWaiting = true;
		result = false;
		UID = 0;
		
		BuildData();

		AddField("newUID", newUID);
		AddField("code", inheritanceCode);
		AddField("password", password);
		AddField("gpgsEmail", gpgsEmail);
		AddField("gpgsName", gpgsName);
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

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
		}

		// The reply goes to ParseInheritanceObject only on success, and it receives the whole
		// object, including the keys already read above.
		if(result)
		{
			AS_GlobalData.ParseInheritanceObject(jsonObject);
		}

		return result;
	}
}
