/*
 * Draws characters with friend points on the server. Execute clears the results and posts the
 * count. After CheckReply returns true, newCharList holds the drawn characters, and the player's
 * friend points and character timestamp have been updated from the reply.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientFriendGacha : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public List<AS_CharData> newCharList = new List<AS_CharData>();
	
	public AS_ClientFriendGacha() : base()
	{
	}
	
	// count: how many characters to draw with friend points
	public void Execute(int count)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_friend_gacha.php";
		isWaiting = true;
		result = false;
		UID = 0;
		// newCharList is cleared here because ParseReply only appends to it.
		newCharList.Clear();
		
		BuildData();
		AddField("count", count);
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
			else if(string.Compare(e.Key, "newCharacter", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Object) {
							AS_CharData c = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject(v.Obj, c);
							newCharList.Add(c);
						}
					}
				}
			}
			else if(string.Compare(e.Key, "newFriendPoint", true) == 0) AS_GlobalData.Instance.playerData.friendPoint = (int)e.Value.Number;
			else if(string.Compare(e.Key, "charDataTS", true) == 0) AS_GlobalData.Instance.charDataTS = (int)e.Value.Number;
		}
		
		// The drawn characters join the player's data only when result is true; otherwise they
		// stay only in newCharList, while isDirty is set either way.
		if(result) {
			foreach(AS_CharData c in newCharList) {
				AS_GlobalData.Instance.StoreNewCharacter(c);
			}
		}
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
