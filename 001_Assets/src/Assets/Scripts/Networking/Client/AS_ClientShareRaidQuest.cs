/*
 * Shares a raid quest with a list of players. The request carries the raid UID and a JSON array of
 * player UIDs. Callers poll CheckReply, after which ParseReply has filled result, promptMsg and
 * the server error flags.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientShareRaidQuest : AS_Client 
{
	public bool			result = false;
	public string 		promptMsg = "";
	
	private	int			UID = 0;
	
	
	public void Execute(int raidUID, List<int> playerUIDList)
	{
		InternalExecute(raidUID, playerUIDList);
	}
	
	private void InternalExecute(int raidUID, List<int> playerUIDList)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_share_raid_quest.php";
		
		isWaiting = true;
		result	  = false;
		UID		  = 0;
		
		BuildData();
		
		AddField("raidUID", raidUID);
		
		JSONArray jsonArr = new JSONArray();
		// Only positive UIDs are sent, so a list of 5, 0, -1, 7 becomes [5, 7]. An empty or
		// all-nonpositive list still sends an empty array.
		foreach(int playerUID in playerUIDList)
		{
			if(playerUID > 0)
			{
				jsonArr.Add(playerUID);
			}
		}
		
		AddFieldJSON("playerUIDList", jsonArr);
		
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
			// Any nonzero result counts as success. result stays false from InternalExecute if the
			// key is absent.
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
