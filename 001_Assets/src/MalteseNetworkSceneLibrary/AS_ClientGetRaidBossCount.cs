/*
 * Asks the server how many raid bosses there are for AS_GlobalData's current raid event. Execute
 * sends raidEventID as "eventID" to as_get_raid_boss_count.php. ParseReply copies the status
 * flags, promptMsg and raidBossCount.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;

public class AS_ClientGetRaidBossCount : AS_Client
{
	/// <summary>
	/// The result.
	/// </summary>
	public bool result = false;
	
	public string promptMsg = "";
	
	/// <summary>
	/// Execute does not reset this, so it keeps the previous count when a reply lacks
	/// "raidBossCount".
	/// </summary>
	public int raidBossCount = 0;
	
	
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_raid_boss_count.php";
		isWaiting = true;
		
		result = false;
		
		BuildData();	
		
		// The event is taken from AS_GlobalData at send time.
		AddField("eventID", AS_GlobalData.Instance.raidEventID);

			
		SendRequest_2();	
	}
	
	/// <summary>
	/// Check the reply.
	/// </summary>
	/// <returns>
	/// <c>true</c>, if reply was checked, <c>false</c> otherwise.
	/// </returns>
	public bool CheckReply()
	{
		return InternalCheckReply();	
	}
	
	/// <summary>
	/// Parses the reply.
	/// </summary>
	/// <param name='jsonObject'>
	/// Json object.
	/// </param>
	protected override bool ParseReply(JSONObject jsonObject)
	{

		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(String.Compare(pair.Key, "result", true) == 0)
			{
				result = ((int)pair.Value.Number == 0) ? false : true;
			}
			else if(String.Compare(pair.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int)pair.Value.Number == 0) ? false : true;
			}
			else if(String.Compare(pair.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)pair.Value.Number == 0) ? false : true;
			}
			else if(String.Compare(pair.Key, "promptMsg", true) == 0)
			{
				promptMsg = pair.Value.Str;
			}
			else if(String.Compare(pair.Key, "UID", true) == 0)
			{
			}
			else if(String.Compare(pair.Key, "raidBossCount", true) == 0)
			{
				// The number is cut to int.
				raidBossCount = (int)pair.Value.Number;
			}
		}
		
		return result;
	}
}
