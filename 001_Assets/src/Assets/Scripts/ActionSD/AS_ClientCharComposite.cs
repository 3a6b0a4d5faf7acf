/*
 * Sends a composite request for one base character plus up to ten food characters, then applies
 * the server's reply to the shared AS_GlobalData store. Execute resets the per-call fields and
 * posts the form. CheckReply goes through the base class. ParseReply reads each reply key, writing
 * money and charDataTS to the store at once. The new character and the deletions are applied only
 * after the whole reply is read, and only when result is true.
 */
using System; // Math
using System.Collections.Generic; // List
using Boomlagoon.JSON;

public class AS_ClientCharComposite : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public AS_CharData newChar = null;
	public List<int> deletedCharUID = new List<int>();
	public int totalSkillUp = 0;
	public int bigSuccess = 0;
	
	public AS_ClientCharComposite()
	{
	}
	
	public void Execute(int baseUID, int[] foodUID)
	{
		InternalExecute(baseUID, foodUID);
	}
	
	private void InternalExecute(int baseUID, int[] foodUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_composite.php";
		isWaiting = true;
		result = false;
		UID = 0;
		deletedCharUID.Clear();
		totalSkillUp = 0;
		
		BuildData();
		AddField("charUID", baseUID.ToString());
		
		const int SET_COUNT = 10;
		// Only the first ten food UIDs are sent, as food0 to food9. With 12 given, the last two
		// are dropped, and an empty array sends only charUID.
		for(int i = 0, max = Math.Min(SET_COUNT, foodUID.Length); i < max; i++) AddField("food" + i, foodUID[i].ToString());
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
			else if(string.Compare(e.Key, "serverTS", true) == 0) {
				uint ts = (uint)e.Value.Number;
				AS_GlobalData.Instance.UpdateServerTime(ts, false);
			}
			else if(string.Compare(e.Key, "newChar", true) == 0)
			{
				newChar = new AS_CharData();
				AS_GlobalData.Instance.ParseCharDataJSONObject(e.Value.Obj, newChar);
			}
			else if(string.Compare(e.Key, "deletedCharUID", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Number) {
							deletedCharUID.Add((int)v.Number);
						}
					}
				}
			}
			else if(string.Compare(e.Key, "newMoney", true) == 0) AS_GlobalData.Instance.playerData.playerMoney = (int)e.Value.Number;
			else if(string.Compare(e.Key, "charDataTS", true) == 0) AS_GlobalData.Instance.charDataTS = (int)e.Value.Number;
			else if(string.Compare(e.Key, "totalSkillUp", true) == 0) totalSkillUp = (int)e.Value.Number;
			else if(string.Compare(e.Key, "bigSuccess", true) == 0) bigSuccess = (int)e.Value.Number;
		}
		
		// This waits until after the loop, so the key order in the reply does not matter. On
		// failure the parsed newChar and deletedCharUID stay on this object, but the store is left
		// as it was.
		if(result) {
			if(newChar != null) AS_GlobalData.Instance.UpdateCharacter(newChar);
			foreach(int delUID in deletedCharUID) {
				AS_GlobalData.Instance.DeleteCharacter(delUID);
			}
		}
		// Set whether or not result is true.
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
