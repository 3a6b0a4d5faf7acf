/*
 * Fetches the character lock list from the server. Execute points the request at
 * as_get_char_lock_list.php, resets result and sends it. ParseReply copies the status flags and
 * promptMsg, and replaces AS_GlobalData's charLockData with the ids from "lockList".
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetCharLockList : AS_Client
{
	/// <summary>
	/// The result.
	/// </summary>
	public bool result = false;
	
	public string promptMsg = "";
	
	/// <summary>
	/// Adds no fields of its own after BuildData.
	/// </summary>
	public void Execute( int lastGiftUID )
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_char_lock_list.php";
		isWaiting = true;
		
		result = false;
		
		BuildData();	
					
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

		// Keys match case-insensitively and unknown keys are ignored. A nonzero number sets a flag
		// to true.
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
			else if(String.Compare(pair.Key, "lockList", true) == 0)
			{
				// The old lock data is kept unless "lockList" is an array. Elements that are not
				// numbers are skipped, so [3,"a",7] gives 3 and 7.
				if(pair.Value.Type == JSONValueType.Array)
				{
					AS_GlobalData.Instance.charLockData.Clear();
					
					foreach(JSONValue value in pair.Value.Array)
					{
						if(value.Type == JSONValueType.Number)
						{
							int newCharID = (int)value.Number;
							AS_GlobalData.Instance.charLockData.Add(newCharID);
						}
					}
				}
			}
		}
		
		// False when the reply lacks "result", since Execute reset it.
		return result;
	}
}
