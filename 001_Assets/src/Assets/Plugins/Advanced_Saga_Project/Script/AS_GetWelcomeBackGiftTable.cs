/*
 * Requests the welcome-back gift table from the server, sending the md5 held by
 * AS_WelcomeBackGiftTable, and fills that shared table from the JSON reply. Execute must run
 * first; CheckReply then passes the reply to ParseReply. ParseReply updates the table's md5, gift
 * list, loaded and notExist flags, and saves the table when gift data was present.
 */
using UnityEngine;
using System.Collections.Generic;

public class AS_ClientGetWelcomeBackGiftTable : AS_Client {

	public bool     result = false;
	public string   promptMsg = "";
	
	public int      update = 0;

	public AS_ClientGetWelcomeBackGiftTable() {}
	
	public void Execute() {
		
		url = AS_GlobalData.Instance.serverPath+"/as_get_welcomeback_gift_table.php";
		isWaiting = true;
		// result is reset so a success from an earlier request can't carry over before this reply
		// is parsed.
		result = false;

		BuildData();
		AddField("md5", AS_WelcomeBackGiftTable.Instance.md5);

		SendRequest_2();
	}
	
	public bool CheckReply() {
		
		return InternalCheckReply(false);
		
	}
	
	protected override bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject) {

		// Reset runs before any key is read, so it happens even when the reply reports failure.
		AS_WelcomeBackGiftTable.Instance.Reset();
		
		foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> kvp in jsonObject) {
			// Keys are matched case-insensitively; numeric flags are true for any nonzero value.
			if (string.Compare(kvp.Key, "result", true) == 0) {
				result = ((int)kvp.Value.Number == 0?false:true);
			}
			else if (string.Compare(kvp.Key, "serverParseError", true) == 0) {
				serverParseError = ((int)kvp.Value.Number == 0?false:true);
			}
			else if (string.Compare(kvp.Key, "versionFail", true) == 0) {
				versionFail = ((int)kvp.Value.Number == 0?false:true);
			}
			else if (string.Compare(kvp.Key, "promptMsg", true) == 0) {
				promptMsg = kvp.Value.Str;
			}
			else if (string.Compare(kvp.Key, "UID", true) == 0) {
			}
			else if (string.Compare(kvp.Key, "md5", true) == 0) {
				// A non-string md5 only logs a warning and leaves md5 unchanged by this reply.
				if (kvp.Value != null){
					if (kvp.Value.Type == Boomlagoon.JSON.JSONValueType.String)
						AS_WelcomeBackGiftTable.Instance.md5 = kvp.Value.Str;
					else
						AS_Log.Warning("AS_ClientGetWelcomeBackGiftTable md5 is null");
				}
			}
			else if (string.Compare(kvp.Key, "welcomeBackGift", true) == 0) {
				if (kvp.Value != null && kvp.Value.Type == Boomlagoon.JSON.JSONValueType.Array) {
					foreach (Boomlagoon.JSON.JSONValue infoObject in kvp.Value.Array) {
						if (infoObject.Type == Boomlagoon.JSON.JSONValueType.Object) {
							AS_WelcomeBackGiftTable.Instance.ParseWelcomeBackGiftJSONObject(infoObject.Obj, 
							                                                                AS_WelcomeBackGiftTable.Instance.welcomeBackGift);
						}
					}
				}
				
				// loaded is set whenever this key appears, even if its value is not an array or
				// holds no objects.
				AS_WelcomeBackGiftTable.Instance.loaded = true;
			}
		}
		
		// A reply without a result key leaves result false, so notExist becomes true.
		AS_WelcomeBackGiftTable.Instance.notExist = !result;
		if (AS_WelcomeBackGiftTable.Instance.loaded)
			AS_WelcomeBackGiftTable.Instance.SaveData();
		
		return result;
	}
}
