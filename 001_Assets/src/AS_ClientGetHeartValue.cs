/*
 * Requests the per-group heart values from the server and rebuilds the shared charHeartList in
 * AS_GlobalData from the reply. Execute sets the endpoint and the waiting flag, then builds and
 * sends the request, and callers then poll CheckReply. ParseReply overrides the base client's hook
 * and reads the decoded JSON reply.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetHeartValue : AS_Client
{
	public bool					result				= false;
	public string               promptMsg			= "";
	
	
	public void Execute()
	{
		url					= AS_GlobalData.Instance.serverPath + "/as_get_heart_value.php";
		isWaiting			= true;
		result				= false;
		
		BuildData();
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
        return InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
        // The list is emptied before the reply is read, so a group missing from this reply is
        // dropped instead of keeping its old value.
        AS_GlobalData.Instance.charHeartList.Clear();
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "result", true) == 0)
            {
                result = ((int)pair.Value.Number != 0);
            }
            else if (string.Compare(pair.Key, "serverParseError", true) == 0)
            {
                serverParseError = ((int)pair.Value.Number != 0);
            }
            else if (string.Compare(pair.Key, "versionFail", true) == 0)
            {
                versionFail = ((int)pair.Value.Number != 0);
            }
            else if (string.Compare(pair.Key, "promptMsg", true) == 0)
            {
                promptMsg = pair.Value.Str;
            }
            else if (string.Compare(pair.Key, "heartList", true) == 0)
            {
                if (pair.Value != null)
                {
                    foreach (KeyValuePair<string, JSONValue> element in pair.Value.Obj)
                    {
                        int    groupID    = 0;
                        // A key that is not a number leaves groupID at 0, and the check below
                        // skips that entry; for example, key "7" with value 3 sets group 7 to 3.
                        int.TryParse(element.Key, out groupID);
                        if(groupID > 0)
                        {
                            if(AS_GlobalData.Instance.charHeartList.ContainsKey(groupID))
                                AS_GlobalData.Instance.charHeartList[groupID]	= (int)element.Value.Number;
                            else
                                AS_GlobalData.Instance.charHeartList.Add(groupID, (int)element.Value.Number);
                        }
                    }
                }
            }
        }
        
		// Returns the server's result flag, which stays false if the reply has no "result" key.
		return result;
	}
}
