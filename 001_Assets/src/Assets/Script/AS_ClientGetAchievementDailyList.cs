/*
 * Requests the daily achievement list from the server and parses the JSON reply into fields here
 * and into the shared achievements table. Execute resets result and UID, then sends the request.
 * ParseReply walks every reply key, matched case-insensitively, and returns result.
 */
using System.Collections.Generic;

public class AS_ClientGetAchievementDailyList : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_daily_achievements_ids.php";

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
                // Number is truncated to int first, so 0.5 gives 0 and reads as false.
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
				// Stores the server timestamp plus a fixed offset; for example, timestamp 1000
				// gives DailyEndTime 605800.
				AS_AchievementsTable.instance.DailyEndTime = entry.Value.Number + 604800d;
			}
			else if (string.Compare(entry.Key, "achievements", true) == 0)
			{
				AS_AchievementsTable.instance.ParseDailyJSONObject(entry.Value);
			}
		}

		return result;
	}
}
