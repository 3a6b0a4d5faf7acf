/*
 * Fetches the login gift table for the current year and month and keeps the cached copy in
 * AS_LoginGiftTable in step with the server. Execute sends the date and the cached md5. ParseReply
 * copies a new md5 and the gift entries into the shared table, sets its notExist flag from result,
 * and saves the table to disk when it counts as loaded.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetLoginGiftTable : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int update = 0;

	public AS_ClientGetLoginGiftTable()
	{
	}

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_login_gift_table.php";
		isWaiting = true;
		result = false;
		
		BuildData ();
		AddField ("year", AS_GlobalData.Instance.curYear);
		AddField ("month", AS_GlobalData.Instance.curMonth);
		AddField ("md5", AS_LoginGiftTable.Instance.md5);
		
		SendRequest_2 ();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> keyValue in jsonObject)
		{
			if (String.Compare (keyValue.Key, "result", true) == 0)
			{
				result = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "serverParseError", true) == 0)
			{
				serverParseError = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "versionFail", true) == 0)
			{
				versionFail = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "promptMsg", true) == 0)
			{
				promptMsg = keyValue.Value.Str;
			}
			else if (String.Compare(keyValue.Key, "UID", true) == 0)
			{
			}
			else if (String.Compare (keyValue.Key, "md5", true) == 0)
			{
				// A non-string md5 is only logged, and the old hash is kept.
				if (keyValue.Value.Type == JSONValueType.String)
        			AS_LoginGiftTable.Instance.md5 = keyValue.Value.Str;
                else
                   AS_Log.Warning("AS_ClientGetLoginGiftTable md5 is null");

			}
			else if (String.Compare (keyValue.Key, "loginGift", true) == 0)
			{
				if (keyValue.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue jsonValue in keyValue.Value.Array)
					{
						if (jsonValue.Type == JSONValueType.Object)
						{
							// Every object in the array is parsed into the same loginGift
							// instance, so a later object replaces the month and day count of an
							// earlier one.
							AS_LoginGiftTable.Instance.ParseLoginGiftJSONObject(jsonValue.Obj, AS_LoginGiftTable.Instance.loginGift);
						}
					}
				}
				// loaded is set whenever the key appears, even if its value is not an array.
				AS_LoginGiftTable.Instance.loaded = true;
			}
		}
		AS_LoginGiftTable.Instance.notExist = !result;
		// loaded can already be true from the file load, so once the table has loaded it is saved
		// after any parsed reply.
		if (AS_LoginGiftTable.Instance.loaded) AS_LoginGiftTable.Instance.SaveData();
		return result;
	}
}
