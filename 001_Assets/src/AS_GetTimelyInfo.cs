/*
 * Requests the timely-info endpoint and reads its JSON reply. Execute builds and sends the
 * request, and CheckReply defers to the base class's reply check. ParseReply copies the result
 * flags and message into fields and hands any "timelyInfo" object to the shared global data.
 */
using UnityEngine;
using System.Collections.Generic;

public class AS_ClientGetTimelyInfo : AS_Client {

	public bool     result = false;
	public string   promptMsg = "";

	public AS_ClientGetTimelyInfo() {}
	
	public void Execute() {
		
		url = AS_GlobalData.Instance.serverPath+"/as_get_timely_info.php";
		isWaiting = true;
		// Cleared so that a true left over from an earlier call cannot survive a reply that has no
		// "result" key.
		result = false;
		
		BuildData();
		
		SendRequest_2();
	}
	
	public bool CheckReply() {
		
		return InternalCheckReply(false);
		
	}
	
	protected override bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject) {
		
		foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> kvp in jsonObject) {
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
			else if (string.Compare(kvp.Key, "timelyInfo", true) == 0) {
				if (kvp.Value.Type == Boomlagoon.JSON.JSONValueType.Object)
					AS_GlobalData.Instance.ParseTimelyInfo(kvp.Value.Obj);
			}
		}

		return result;
	}
}
