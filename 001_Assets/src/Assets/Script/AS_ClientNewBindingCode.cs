/*
 * Requests a new binding code from the server and stores the returned code, timestamp and expiry
 * time in the shared global data. Execute resets result and UID, builds the base request data and
 * sends it. ParseReply copies each recognized key, matched case-insensitively, and returns the
 * reply's result flag.
 */
using System;
using System.Collections.Generic;

public class AS_ClientNewBindingCode : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public void Execute(int inviteCode)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_new_binding_code.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> entry in jsonObject)
		{
			if (String.Compare(entry.Key, "result", true) == 0)
			{
				result = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "serverParseError", true) == 0)
			{
				serverParseError = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "versionFail", true) == 0)
			{
				versionFail = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "promptMsg", true) == 0)
			{
				promptMsg = entry.Value.Str;
			}
			else if (String.Compare(entry.Key, "UID", true) == 0)
			{
				UID = (int)entry.Value.Number;
			}
			else if (String.Compare(entry.Key, "code", true) == 0)
			{
				AS_GlobalData.Instance.bindingCode = entry.Value.Str;
			}
			else if (String.Compare(entry.Key, "timestamp", true) == 0)
			{
				// Number is cast to int, dropping any fraction; keys missing from the reply leave
				// the previous global values untouched.
				AS_GlobalData.Instance.bindingTime = (int)entry.Value.Number;
			}
			else if (String.Compare(entry.Key, "expiryTime", true) == 0)
			{
				AS_GlobalData.Instance.bindingExpiryTime = (int)entry.Value.Number;
			}
		}

		return result;
	}
}
