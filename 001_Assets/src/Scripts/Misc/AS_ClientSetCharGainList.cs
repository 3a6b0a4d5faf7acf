/*
 * Uploads the keys of the global charGain dictionary to the server as "gainList". Execute only
 * forwards to the private InternalExecute, which resets state, builds the list and sends it.
 * ParseReply reads the result flags, the prompt and the UID. It leaves isDirty alone.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSetCharGainList : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	
	/// <summary>
	/// This field is private, so callers cannot read the UID from the reply.
	/// </summary>
	private int		UID = 0;
	
	public AS_ClientSetCharGainList(){}
	
	public void Execute()
	{
		InternalExecute();
	}
	
	private void InternalExecute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_set_char_gain_list.php";
		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();

		JSONArray jsonList = new JSONArray();
		// A null or empty dictionary still sends an empty array, so "gainList" is always present.
		// Only keys are sent and the bool values are ignored, so a key mapped to false is uploaded
		// too. The order follows the dictionary's enumeration.
		if(AS_GlobalData.Instance.charGain != null && AS_GlobalData.Instance.charGain.Count > 0)
		{
			foreach(KeyValuePair<int, bool> kvp in AS_GlobalData.Instance.charGain)
			{
				jsonList.Add((double)kvp.Key);
			}
		}
		AddFieldJSON("gainList", jsonList);
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> kvp in jsonObject)
		{
			if(string.Compare(kvp.Key, "result", true) == 0)
				result = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "serverParseError", true) == 0)
				serverParseError = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "versionFail", true) == 0)
				versionFail = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "promptMsg", true) == 0)
				promptMsg = kvp.Value.Str;
			else if(string.Compare(kvp.Key, "UID", true) == 0)
				UID = (int)kvp.Value.Number;
		}

		// Returns result alone. The UID read above stays inside this object.
		return result;
	}
}
