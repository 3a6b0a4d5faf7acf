/*
 * Creates a new player on the server and, on success, sets up and saves the local game state from
 * the reply. Execute posts the name, first selection, a random pad, the SIG value and the beta
 * code. ParseReply writes UID, checksum and creationTime into playerData as they arrive and
 * collects characters into charList. If result is true, it then saves base data, replaces the
 * character store, builds the default party and saves.
 */
using System.Collections.Generic; // List
using Boomlagoon.JSON;

/// <summary>
/// 新規にプレイヤーを作成する操作のクライアント
/// </summary>
public class AS_ClientNewPlayer : AS_Client
{
	private int SIG = 2;
	public bool result = false;
	public string promptMsg = "";
	public List<AS_CharData> charList = new List<AS_CharData>();
	public AS_ClientNewPlayer()
	{
	}
	
	public void Execute(string playerName, int firstSelected, string betaCode)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_new_player.php";
		isWaiting = true;
		result = false;
		charList.Clear();
		
		BuildData();
		AddField("playerName", playerName);
		AddField("firstSelected", firstSelected);
		// Random.Range excludes 999999, as in the enter-game request.
		AddField("pad", UnityEngine.Random.Range(100000, 999999));
		AddField("sig", SIG);
		AddField("betaCode", betaCode);
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(true);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		AS_Log.Log("AS_ClientNewPlayer ParseReply");
		
		foreach (KeyValuePair<string, JSONValue> e in jsonObject)
		{
			if(string.Compare(e.Key, "result", true) == 0) result = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "serverParseError", true) == 0) serverParseError = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "versionFail", true) == 0) versionFail = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "promptMsg", true) == 0) promptMsg = e.Value.Str;
			else if(string.Compare(e.Key, "UID", true) == 0) 
				AS_GlobalData.Instance.playerData.UID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "checksum", true) == 0) 
				AS_GlobalData.Instance.playerData.checksum = (uint)e.Value.Number;
			else if(string.Compare(e.Key, "creationTime", true) == 0) 
				AS_GlobalData.Instance.playerData.creationTime = (uint)e.Value.Number;
			else if(string.Compare(e.Key, "player", true) == 0)
			{
				// Skipped if "player" comes before "result" in the reply.
				if(result) AS_GlobalData.Instance.ParsePlayerJSONObject(e.Value.Obj);
			}
			else if(string.Compare(e.Key, "character", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Object) ParseCharDictJSONObject(e.Value.Obj);
			}
		}
		
		if(result) {
			// A UID of 0 only logs an error here. The characters, party and saves below still run.
			if(AS_GlobalData.Instance.playerData.UID != 0) {
				AS_GlobalData.Instance.SaveBaseData(AS_GlobalData.Instance.GetBaseDataPath());
			}
			else {
				AS_Log.Error("ERROR: CHECK: AS_ClientNewPlayer with UID == 0");
			}
			
			// キャラクタ全て消す
			AS_GlobalData.Instance.DeleteAllCharacter();
			
			foreach(AS_CharData charData in charList) {
				// 新しくキャラクタストアに追加する
				AS_GlobalData.Instance.StoreNewCharacter(charData);
			}
			
			// Order here: characters stored, then the default party, then Save and BackupSave.
			AS_GlobalData.Instance.SetDefaultParty();
			
			// SAVE
			AS_Log.Warning("New Game save");
			AS_GlobalData.Instance.Save();
			AS_GlobalData.Instance.BackupSave();
			
			AS_GlobalData.Instance.baseLoaded = true;
			AS_GlobalData.Instance.loaded = true;
			// Unlike the other clients, isDirty is set only on success.
			AS_GlobalData.Instance.isDirty = true;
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
				// Unlike the full character download, no UID or ID check is made, so every object
				// entry is kept.
				charList.Add(charData);
			}
		}
	}
}
