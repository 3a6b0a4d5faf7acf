/*
 * Sends a request that sets the player's title by id and reads the server's JSON reply. The reply
 * fills the result flag, a prompt message and a UID, and any returned title is written straight
 * into the global player data. Execute starts the request, and ParseReply fills these fields when
 * the reply arrives.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSetPlayerTitle : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	
	public AS_ClientSetPlayerTitle()
	{
		
	}
	
	public void Execute(int id )
	{
		// Update server path
		url = AS_GlobalData.Instance.serverPath + "/as_set_player_title.php";
		
		// Set state tracking attributes
		isWaiting = true;
		// Cleared before sending so that a value left over from an earlier call is not read as the
		// outcome of this call.
		result = false;
		UID = 0;
		
		// Build data string
		BuildData();
		
		AddField("id", id);
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> entry in jsonObject)
		{
			// Keys are matched ignoring case, and any nonzero number counts as true.
			if(string.Compare(entry.Key, "result", true) == 0)
			{
				result = ((int)entry.Value.Number != 0);
			}
			else if(string.Compare(entry.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int)entry.Value.Number != 0);
			}
			else if(string.Compare(entry.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)entry.Value.Number != 0);
			}
			else if(string.Compare(entry.Key, "promptMsg", true) == 0)
			{
				promptMsg = entry.Value.Str;
			}
			else if(string.Compare(entry.Key, "UID", true) == 0)
			{
				UID = (int)entry.Value.Number;
			}
			else if(string.Compare(entry.Key, "playerTitle", true) == 0)
			{
				AS_GlobalData.Instance.playerData.playerTitle = (int)entry.Value.Number;
			}
		}
		
		return result;
	}
}
