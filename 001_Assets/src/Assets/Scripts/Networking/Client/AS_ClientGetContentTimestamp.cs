/*
 * Requests the server's content and patch timestamps and stores them as unsigned values in the
 * shared AS_GlobalData instance. Callers run Execute, then poll CheckReply until ParseReply has
 * run.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class AS_ClientGetContentTimestamp : AS_Client 
{
	public bool			result = false;
	public string 		promptMsg = "";
	public int			UID = 0;
	
	
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_content_timestamp.php";
		
		isWaiting = true;
		result	  = false;
		UID		  = 0;
		
		BuildData();
		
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
			if(string.Compare(pair.Key, "contentTS", true) == 0)
				AS_GlobalData.Instance.contentTS = (uint)pair.Value.Number;
			else if(string.Compare(pair.Key, "patchTS", true) == 0)
				AS_GlobalData.Instance.patchTS = (uint)pair.Value.Number;
		}
		
		// result becomes true once any reply is parsed, whether or not the reply carries a result
		// key.
		result = true;
		
		return result;
	}
}
