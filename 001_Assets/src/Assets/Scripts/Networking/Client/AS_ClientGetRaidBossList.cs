/*
 * Fetches the raid boss list for the current raid event and spreads the reply over shared state.
 * Execute resets result and sends the event ID taken from AS_GlobalData, and callers then poll
 * CheckReply. ParseReply copies the status flags, prompt message, boss points, kill count and
 * level into fields or AS_GlobalData, then rebuilds AS_RaidBossInfoTable from the same JSON
 * object.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetRaidBossList : AS_Client 
{
	public bool			result = false;
	public string 		promptMsg = "";
	
	
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_raid_boss_list.php";
		
		isWaiting = true;
		result	  = false;
		
		BuildData();
		AddField("eventID", AS_GlobalData.Instance.raidEventID);
		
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
			// Keys are matched ignoring case, and any nonzero number counts as true; a reply
			// without a result key leaves result at the false set in Execute.
			if(string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number == 0 ? false : true);
			else if(string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number == 0 ? false : true);
			else if(string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number == 0 ? false : true);
			else if(string.Compare(pair.Key, "promptMsg", true) == 0)
				promptMsg = pair.Value.Str;
			else if(string.Compare(pair.Key, "UID", true) == 0)
			{
				continue;
			}
			else if(string.Compare(pair.Key, "bossPoint", true) == 0)
			{
				AS_GlobalData.Instance.raidBossPoint = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "killCount", true) == 0)
			{
				AS_GlobalData.Instance.raidKillCount = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "level", true) == 0)
			{
				AS_GlobalData.Instance.raidLevel = (int)pair.Value.Number;
			}
		}
		
		// The table is cleared and refilled on every parsed reply, whatever result holds, so
		// entries from an earlier reply never mix with new ones.
		AS_RaidBossInfoTable.Instance.Reset();
		AS_RaidBossInfoTable.Instance.ParseList(jsonObject);
	
		return result;
	}
}
