/*
 * Downloads every character the player owns and, on success, replaces the shared character store
 * with them. Execute clears charList and posts the request. ParseReply gathers valid characters
 * into charList. Only when result is true does it delete all stored characters, store each parsed
 * one and re-sort by the current sort type.
 */
using System.Collections.Generic; // List
using Boomlagoon.JSON;

public class AS_ClientGetAllChar : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public List<AS_CharData> charList = new List<AS_CharData>();
	
	public AS_ClientGetAllChar()
	{
	}
	
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_all_char.php";
		isWaiting = true;
		result = false;
		UID = 0;
		charList.Clear();
		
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
			else if(string.Compare(e.Key, "character", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Object) {
					ParseCharDictJSONObject(e.Value.Obj);
				}
			}
			else if(string.Compare(e.Key, "charDataTS", true) == 0) AS_GlobalData.Instance.charDataTS = (int)e.Value.Number;
		}
		
		// The store is changed only on success, and only after the whole reply is read.
		// charDataTS, by contrast, is written during the loop whatever the result.
		if(result) {
			// キャラクタ全て消す
			AS_GlobalData.Instance.DeleteAllCharacter();
			
			foreach(AS_CharData charData in charList) {
				// 新しくキャラクタストアに追加する
				AS_GlobalData.Instance.StoreNewCharacter(charData);
			}
			AS_GlobalData.Instance.CharSorting(AS_GlobalData.Instance.charSortType, true);
		}
		
		return result;
	}
	
	// charDictオブジェクトのパース
	private void ParseCharDictJSONObject(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> elem in jsonObject)
		{
			if (elem.Value.Type == JSONValueType.Object) {
				AS_CharData charData = new AS_CharData();
				AS_GlobalData.Instance.ParseCharDataJSONObject(elem.Value.Obj, charData);
				// Entries with a UID or ID of 0 or less are logged and dropped. For example, UID
				// 15 with ID 0 is not added.
				if(charData.UID > 0 && charData.ID > 0) {
					charList.Add(charData);
				}
				else {
					AS_Log.Error("ParseCharDictJSONObject: add UID:"+charData.UID+", charID:"+charData.ID);
				}
			}
		}
	}
}
