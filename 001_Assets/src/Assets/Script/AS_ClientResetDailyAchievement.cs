/*
 * Asks the server to reset daily achievements and hands the returned achievement data to the
 * shared achievements table. Execute resets result and UID before sending. ParseReply reads the
 * status keys case-insensitively and returns result.
 */
using System.Collections.Generic;

public class AS_ClientResetDailyAchievement : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_reset_daily_achievements.php";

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
			if (string.Compare(entry.Key, "result", true) == 0)
			{
				result = (int)entry.Value.Number != 0;
			}
			else if (string.Compare(entry.Key, "serverParseError", true) == 0)
			{
				serverParseError = (int)entry.Value.Number != 0;
			}
			else if (string.Compare(entry.Key, "versionFail", true) == 0)
			{
				versionFail = (int)entry.Value.Number != 0;
			}
			else if (string.Compare(entry.Key, "promptMsg", true) == 0)
			{
				promptMsg = entry.Value.Str;
			}
			else if (string.Compare(entry.Key, "UID", true) == 0)
			{
				UID = (int)entry.Value.Number;
			}
			else if (string.Compare(entry.Key, "timestamp", true) == 0)
			{
				// The timestamp is only logged, as a number or a string depending on its JSON
				// type; other types are ignored and nothing is stored.
				if (entry.Value.Type == Boomlagoon.JSON.JSONValueType.Number)
					AS_Log.Log("AAAAAAAAAAAAAAAAAA " + entry.Value.Number);
				else if (entry.Value.Type == Boomlagoon.JSON.JSONValueType.String)
					AS_Log.Log("AAAAAAAAAAAAAAAAAA " + entry.Value.Str);
			}
			else if (string.Compare(entry.Key, "achievements", true) == 0)
			{
				// Uses ParseResetDailyJSONObject, not the ParseDailyJSONObject that the daily list
				// request calls.
				AS_AchievementsTable.instance.ParseResetDailyJSONObject(entry.Value);
			}
		}

		return result;
	}
}
