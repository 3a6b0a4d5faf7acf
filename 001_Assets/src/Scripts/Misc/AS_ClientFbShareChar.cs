/*
 * Reports to the server that a character was shared on Facebook, sending its charUID and charID.
 * Execute clears result and UID, then builds and sends the request. ParseReply reads the result
 * flags, the prompt and the UID. Unlike several sibling clients, it does not set isDirty, so this
 * reply never flags global data.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientFbShareChar : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public AS_ClientFbShareChar(){}
	
	public void Execute(int charUID, int charID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_fb_share_char.php";
		isWaiting = true;
		result = false;
		UID = 0;
		
		BuildData();

		// The ids are sent as decimal text, so 42 goes as "42". Other clients here pass ints
		// straight to AddField.
		AddField("charUID", charUID.ToString());
		AddField("charID", charID.ToString());
		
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
			else if(string.Compare(kvp.Key, "UID", true) == 0)
				UID = (int)kvp.Value.Number;
		}

		// Returns result only and leaves global state untouched.
		return result;
	}
}
