/*
 * Sends the push-notification setting to as_set_push_enabled.php. The reply's
 * "pushNotificationEnabled" is written into AS_GlobalData whenever it is present, whatever the
 * result.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;

public class AS_ClientSetPushEnabled : AS_Client
{
	/// <summary>
	/// The result.
	/// </summary>
	public bool result = false;
	
	public string promptMsg = "";
	
	/// <summary>
	/// Set from the reply's "UID". Reset to 0 on each call.
	/// </summary>
	public int UID = 0;
	
	
	public void Execute(bool isEnabled)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_set_push_enabled.php";
		isWaiting = true;
		
		result = false;
		UID = 0;
		
		BuildData();	
		
		// The bool is sent as 1 or 0.
		AddField("isEnabled", (isEnabled ? 1 : 0));
			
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
			else if(String.Compare(pair.Key, "pushNotificationEnabled", true) == 0)
			{
				// A nonzero number means enabled.
				AS_GlobalData.Instance.pushNotificationEnabled = ((int)pair.Value.Number == 0) ? false : true;
			} 
		}
		
		return result;
	}
}
