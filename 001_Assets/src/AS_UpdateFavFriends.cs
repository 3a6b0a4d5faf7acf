/*
 * Sends the player's favourite-friend ID list to the server and parses the reply into a success
 * flag, a prompt message and a UID. It uses the same build, add-fields, send sequence as the other
 * clients.
 */
using UnityEngine;
using System.Collections.Generic;

public class AS_ClientUpdateFavFriends : AS_Client {

	public bool     result = false;
	public string   promptMsg = "";

	public int		UID = 0;
	public AS_FriendData waitingFriend = null;

	public AS_ClientUpdateFavFriends() {}

	public void Execute(List<int> favFriendIDs) {

		url = AS_GlobalData.Instance.serverPath+"/as_update_fav_friends.php";

		isWaiting = true;
		result = false;
		// UID is zeroed on each call, so a 0 afterwards means the reply carried no "UID" key.
		UID = 0;

		BuildData();

		AddFieldIntList("favFriendIDs", favFriendIDs);

		SendRequest_2();
	}

	public bool CheckReply() {

		return InternalCheckReply(false);

	}
	
	protected override bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject) {

		foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> kvp in jsonObject) {
			if (string.Compare(kvp.Key, "result", true) == 0) {
				// Any nonzero number counts as true; the double is truncated first, so 0.5 reads
				// as false.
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
				UID = (int)kvp.Value.Number;
			}
		}
		
		return result;
	}
	
}
