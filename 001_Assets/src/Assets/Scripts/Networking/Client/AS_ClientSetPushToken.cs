/*
 * Registers a push notification token with the server for one provider. Execute sends the provider
 * name, numeric provider ID and token, and callers then poll CheckReply. ParseReply records the
 * success flag, the server error flags, the prompt message and the UID the server returns.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class AS_ClientSetPushToken : AS_Client 
{
	public bool			result = false;
	public string 		promptMsg = "";
	
	public int			UID = 0;
	
	
	public void Execute(string providerName, int providerID, string token)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_set_push_token.php";
		
		isWaiting = true;
		result	  = false;
		UID		  = 0;
		
		BuildData();
		
		AddField("providerName", providerName);
		AddField("provider", providerID);
		AddField("token", token);
		
		SendRequest_2();
	}
	
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}
	
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// Nonzero numbers map to true, so a reply with result 2 counts as success. A key
			// missing from the reply keeps the value Execute reset it to.
			if(string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number == 0 ? false : true);
			else if(string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number == 0 ? false : true);
			else if(string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number == 0 ? false : true);
			else if(string.Compare(pair.Key, "promptMsg", true) == 0)
				promptMsg = pair.Value.Str;
			else if(string.Compare(pair.Key, "UID", true) == 0)
				UID = (int)pair.Value.Number;
		}
		
		return result;
	}
}
