/*
 * Sends a request to the as_add_friend_limit.php endpoint and reads the JSON reply. The reply
 * fills result, promptMsg and UID, and writes magicStone, freeMagicStone and shopFriendLimit
 * straight into the global player data. Call Execute first; it clears the previous result and UID
 * before building and sending the request. CheckReply is then polled, and it passes false to the
 * base class's InternalCheckReply.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientAddFriendLimit : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	public int		UID = 0;
	
	//------------------------------------------------------
	public AS_ClientAddFriendLimit()
	{
	}

	//------------------------------------------------------
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_add_friend_limit.php";
		
		isWaiting = true;
		result	= false;
		UID = 0;
		
		BuildData();
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	//------------------------------------------------------
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// Keys are matched case-insensitively and unknown keys are ignored. Numeric flags
			// count as true when nonzero.
			if (string.Compare(pair.Key, "result", true) == 0)
			{
				result = (((int)pair.Value.Number)==0)?false:true;
			}
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
			{
				serverParseError = (((int)pair.Value.Number)==0)?false:true;
			}
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
			{
				versionFail = (((int)pair.Value.Number)==0)?false:true;
			}

			else if (string.Compare(pair.Key, "promptMsg", true) == 0)
			{
				promptMsg = pair.Value.Str;
			}
			else if (string.Compare(pair.Key, "UID", true) == 0)
			{
				UID = (int)pair.Value.Number;
			}
			
			else if (string.Compare(pair.Key, "magicStone", true) == 0)
			{
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key, "freeMagicStone", true) == 0)
			{
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key, "shopFriendLimit", true) == 0)
			{
				AS_GlobalData.Instance.playerData.shopFriendLimit = (int)pair.Value.Number;
			}
		}
		
		// The global data is marked dirty whenever a reply is parsed, even when result is false,
		// because the currency fields may have changed.
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
