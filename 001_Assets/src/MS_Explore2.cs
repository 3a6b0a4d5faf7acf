/*
 * Asks the server to close one exploration map and applies the reply to the shared global data.
 * Execute sends the map number through the common build-and-send sequence. ParseReply then sets
 * the result flags and removes the deleted map from the global map collection. It also updates the
 * player's explore count and rebuilds the global list of exploring character UIDs.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_ClientExplore2Close : AS_Client {

	public bool     result = false;
	public string   promptMsg = "";
	public string   errorMsg = "";

	public MS_ClientExplore2Close() {}

	public void Execute(int map) {

		InternalExecute(map);
	}

	void InternalExecute(int map) {

		url = AS_GlobalData.Instance.serverPath+"/as_explore2_close.php";
		isWaiting = true;
		result = false;

		BuildData();
		AddField("map", map);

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
			else if (string.Compare(kvp.Key, "mapDeleted", true) == 0) {
				int remove = (int)kvp.Value.Number;
				AS_GlobalData.Instance.exploreMap.Remove(remove);
			}
			else if (string.Compare(kvp.Key, "exploreCount", true) == 0) {
				AS_GlobalData.Instance.playerData.exploreCount = (int)kvp.Value.Number;
			}
			else if (string.Compare(kvp.Key, "exploreCharUIDList", true) == 0) {
				// The list is cleared before the type check, so a value that is not an array
				// leaves it empty.
				AS_GlobalData.Instance.exploreCharUID.Clear();
				if (kvp.Value.Type == Boomlagoon.JSON.JSONValueType.Array) {
					foreach (JSONValue info in kvp.Value.Array) {
						// Non-number elements are skipped; numbers are truncated to int before
						// being added.
						if (info.Type == JSONValueType.Number) {
							int data = (int)info.Number;
							AS_GlobalData.Instance.AddExploreCharUID(data);
						}
					}
				}
			}			
		}
		// Marked dirty after every parse, even when result is false or the reply changed nothing.
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
