/*
 * Fetches the helpers that can join the next quest and stores them in AS_GlobalData.assistData.
 * Execute posts only the common fields from BuildData. ParseReply rebuilds the list from the
 * assist array, and ParseAssistJSONObject turns each entry into an AS_AssistData.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

// The helpers (friends and other players) offered for the next quest: AS_GlobalData.assistData
public class AS_ClientGetQuestAssist : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	
	public AS_ClientGetQuestAssist() : base()
	{
	}
	
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_quest_assist.php";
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
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> e in jsonObject)
		{
			if(string.Compare(e.Key, "result", true) == 0) result = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "serverParseError", true) == 0) serverParseError = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "versionFail", true) == 0) versionFail = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "promptMsg", true) == 0) promptMsg = e.Value.Str;
			else if(string.Compare(e.Key, "UID", true) == 0) UID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "assist", true) == 0)
			{
				// The list is emptied whenever the key is present, so a non-array value leaves no
				// helpers, while a reply without the key leaves the old list as it was.
				AS_GlobalData.Instance.assistData.Clear();
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Object) {
							AS_GlobalData.Instance.assistData.Add(ParseAssistJSONObject(v.Obj));
						}
					}
				}
			}
		}
		
		// CheckReply ignores this return value, so callers read the result field.
		return result;
	}
	
	// one helper: the player (as a friend entry), whether a friend, the friend points using him gives, his second leader
	private AS_AssistData ParseAssistJSONObject(JSONObject jsonObject)
	{
		AS_AssistData assist = new AS_AssistData();
		// The friend fields are read first from this same object; the loop then picks out the
		// helper-only keys from it.
		AS_GlobalData.Instance.ParseFriendDataJSONObject(jsonObject, assist.data);
		foreach (KeyValuePair<string, JSONValue> e in jsonObject)
		{
			if(string.Compare(e.Key, "friend", true) == 0) assist.friend = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "pointAdd", true) == 0) assist.pointAdd = (int)e.Value.Number;
			else if(string.Compare(e.Key, "leaderChar2", true) == 0) {
				// leaderChar2 is filled only when the value is an object; otherwise it keeps what
				// the new AS_AssistData was created with.
				if(e.Value.Type == JSONValueType.Object) AS_GlobalData.Instance.ParseCharDataJSONObject(e.Value.Obj, assist.leaderChar2);
			}
		}
		return assist;
	}
}
