/*
 * Reports a failed quest to as_quest_fail.php. InternalExecute resets result and UID, builds the
 * request and adds the quest and battle arguments along with several values from AS_GlobalData,
 * then sends it. ParseReply copies the status fields and updates the server time, raid quest
 * state, stamina and energy. Whatever the result, it also marks AS_GlobalData dirty. CheckReply
 * passes true to InternalCheckReply, unlike the other clients shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;

public class AS_ClientQuestFail : AS_Client
{	
	public bool result = false;
	
	public string promptMsg = "";
	public string errorMsg = "";
	
	/// <summary>
	/// Set from the reply's "UID". Reset to 0 on each call.
	/// </summary>
	public int UID = 0;
	
	public void Execute( int questID, int timestamp, int ownerUID, int raidUID, int mode
		, float battleTime, bool timeout)
	{
		InternalExecute(questID, timestamp, ownerUID, raidUID, mode, battleTime, timeout);
	}
	
	private void InternalExecute( int questID, int timestamp, int ownerUID, int raidUID, int mode
		, float battleTime, bool timeout)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_quest_fail.php";
		isWaiting = true;
		
		result = false;
		UID = 0;
		
		BuildData();	
		
		// questID and timestamp are sent as strings. The other arguments go through the typed
		// AddField overloads.
		AddField("questID", questID.ToString());
		AddField("timestamp", timestamp.ToString());
		// Random.Range with ints excludes its upper bound, so the value lies from 100000 to
		// 999998.
		AddField("pad", UnityEngine.Random.Range(100000, 999999));
		AddField("ownerUID", ownerUID);
		AddField("raidUID", raidUID);
		AddField("bossDamage", AS_GlobalData.Instance.bossDamage);
		AddField("mode", mode);
		AddFieldIntList("checkNumber2", AS_GlobalData.Instance.checkNumber2);
		AddField("battleTime", battleTime);
		// The bool is sent as 1 or 0.
		AddField("timeout", (timeout ? 1 : 0) );		
		AddField("dc1", AS_GlobalData.Instance.dc1);
		AddField("dc2", AS_GlobalData.Instance.dc2);
		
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
		return InternalCheckReply(true);	
	}
	
	/// <summary>
	/// Parses the reply.
	/// </summary>
	/// <param name='jsonObject'>
	/// Json object.
	/// </param>
	protected override bool ParseReply(JSONObject jsonObject)
	{
		// -1 marks a value missing from the reply. Only values the reply supplied are copied to
		// playerData after the loop, so a reply value of exactly -1 is also ignored.
		float stamina = -1.0f;
		float energy = -1.0f;
		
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
			else if(String.Compare(pair.Key, "promptMsg", true) == 0)
			{
				promptMsg = pair.Value.Str;
			}
			else if(String.Compare(pair.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)pair.Value.Number == 0) ? false : true;
			}
			else if(String.Compare(pair.Key, "errorMsg", true) == 0)
			{
				errorMsg = pair.Value.Str;
			}
			else if(String.Compare(pair.Key, "UID", true) == 0)
			{
				UID = (int)pair.Value.Number;
			}
			else if(String.Compare(pair.Key, "serverTS", true) == 0)
			{
				// The timestamp is cast to uint before it is passed to UpdateServerTime with
				// false.
				uint serverTS = (uint)pair.Value.Number;
				AS_GlobalData.Instance.UpdateServerTime(serverTS, false);
			}
			else if(String.Compare(pair.Key, "stamina", true) == 0)
			{
				stamina = (float)pair.Value.Number;
			}
			else if(String.Compare(pair.Key, "energy", true) == 0)
			{
				energy = (float)pair.Value.Number;
			}
			else if(String.Compare(pair.Key, "raidQuestComplete", true) == 0)
			{
				AS_GlobalData.Instance.raidQuestComplete = (int)pair.Value.Number;
			}
			else if(String.Compare(pair.Key, "raidQuest", true) == 0)
			{
				// Only an object value resets the shared raidQuestInfo and parses into it. Other
				// types leave it unchanged.
				if(pair.Value.Type == JSONValueType.Object)
				{
					AS_GlobalData.Instance.raidQuestInfo.Reset();
					AS_RaidBossInfoTable.ParseRaidBossInfoJSONObject(pair.Value.Obj, AS_GlobalData.Instance.raidQuestInfo);
				}
			}
		}
		
		if(stamina != -1.0f)
			AS_GlobalData.Instance.playerData.stamina = stamina;
		if(energy != -1.0f)
			AS_GlobalData.Instance.playerData.energy = energy;
			
		// Set even when result is false.
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}	
}
