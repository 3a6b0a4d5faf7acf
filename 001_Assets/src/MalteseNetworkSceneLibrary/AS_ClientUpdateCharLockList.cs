/*
 * Sends pending character lock changes to as_update_char_lock_list.php. InternalExecute copies
 * AS_GlobalData's charLockDirty and charUnlockDirty into two JSON arrays. Both fields are always
 * sent, empty when nothing is pending. ParseReply reads the status fields and clears both pending
 * collections only when the server reports success.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// AS Update character lockc.
/// </summary>
public class AS_ClientUpdateCharLockList : AS_Client
{
	/// <summary>
	/// The result.
	/// </summary>
	public bool result = false;
	
	public string promptMsg = "";
	
	private int UID = 0;
	
	
	public void Execute()
	{		
		InternalExecute();
	}
	
	private void InternalExecute()
	{		
		url = AS_GlobalData.Instance.serverPath + "/as_update_char_lock_list.php";
		isWaiting = true;
		
		result = false;
		UID = 0;
		
		BuildData();

		JSONArray jsonArrayLock = new JSONArray();
		// A null or empty collection sends an empty "lockList".
		if(AS_GlobalData.Instance.charLockDirty != null && AS_GlobalData.Instance.charLockDirty.Count != 0)
		{
			foreach(object obj in AS_GlobalData.Instance.charLockDirty)
			{
				// Each element must be a boxed int, or the unboxing cast throws. It is widened to
				// double to be stored in the JSON array.
				var charID = (int)obj;
				
				jsonArrayLock.Add((double)charID);
			}
		}
		
		AddFieldJSON("lockList", jsonArrayLock);
		
		
		JSONArray jsonArrayUnlock = new JSONArray();
		// Same handling as the lock list, for ids to unlock.
		if(AS_GlobalData.Instance.charUnlockDirty != null && AS_GlobalData.Instance.charUnlockDirty.Count != 0)
		{
			foreach(object obj in AS_GlobalData.Instance.charUnlockDirty)
			{
				var charID = (int)obj;
				
				jsonArrayUnlock.Add((double)charID);
			}
		}
		
		AddFieldJSON("unlockList", jsonArrayUnlock);
			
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
				UID = (int)pair.Value.Number;
			}
		}
		
		// On success both collections are cleared as a whole. On failure they are kept, so a later
		// call sends them again.
		if(result==true)
		{
			AS_GlobalData.Instance.charLockDirty.Clear();
			AS_GlobalData.Instance.charUnlockDirty.Clear();
		}		
		
		return result;
	}
}
