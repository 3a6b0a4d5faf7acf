/*
 * Sends the player's whole party setup to the server. Execute reads parties from
 * AS_GlobalData.partyData in index order. Each one becomes a JSON object with a leader, a friend
 * slot and an array of character UIDs, and the objects go out together as "partyList". ParseReply
 * reads the result flags, the prompt and the UID, then flags global data as dirty whatever the
 * result.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSetParty : AS_Client
{
	public bool		result = false;
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public AS_ClientSetParty(){}
	
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_set_party.php";
		isWaiting = true;
		result = false;
		UID = 0;
		
		BuildData();
		
		JSONArray jsonPartyList = new JSONArray();
		// The count defaults to MAX_PARTY. With the limit enabled it is the smaller of the stored
		// party count and the player's limit: 5 parties with a limit of 3 sends 3, and 2 parties
		// with a limit of 3 sends 2. Without the limit the loop indexes up to MAX_PARTY, so
		// partyData must hold at least that many entries.
		int _maxPartyCount = AS_Define.MAX_PARTY;
		if( AS_GlobalData.Instance.partyTeamLimitEnabled)
		{
			// ====================================
			// 파티 가능한 숫자에 제한이 있을 경우 (파티마스터 Lv 가 오른 형태)
			// ====================================

			// 현재 존재하는 파티데이터과 레벨에 의한 숫자 중 최소값
			_maxPartyCount = AS_GlobalData.Instance.partyData.Count < AS_GlobalData.Instance.playerData.partyTeamLimit ? 
				AS_GlobalData.Instance.partyData.Count : AS_GlobalData.Instance.playerData.partyTeamLimit;
		}
		// ====================================
		// 파티 가능한 숫자에 제한이 없을 경우 전체 파티마스터 (사실 실행할 일이 별로 없다.)
		// ====================================

		for(int i=0; i < _maxPartyCount; ++i)
		{
			AS_PartyData data = AS_GlobalData.Instance.partyData[i];

			JSONObject jsonParty = new JSONObject();
			// Numbers are cast to double before being stored as JSON values.
			jsonParty["charLeader"] = (double)data.charLeader;
			jsonParty["friendSlot"] = (double)data.friendSlot;

			JSONArray jsonCharUID = new JSONArray();
			// Every party sends exactly MAX_BATTLE_SLOT UIDs, empty slots included, so charUID
			// must have at least that many entries.
			for(int j=0; j<AS_BattleDefine.MAX_BATTLE_SLOT; ++j)
				jsonCharUID.Add((double)data.charUID[j]);

			jsonParty["charUID"] = jsonCharUID;

			jsonPartyList.Add(jsonParty);
		}
		AddFieldJSON("partyList", jsonPartyList);
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> kvp in jsonObject)
		{
			if(string.Compare(kvp.Key, "result", true) == 0)
				result = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "serverParseError", true) == 0)
				serverParseError = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "versionFail", true) == 0)
				versionFail = (int)kvp.Value.Number != 0;
			else if(string.Compare(kvp.Key, "promptMsg", true) == 0)
				promptMsg = kvp.Value.Str;
			else if(string.Compare(kvp.Key, "UID", true) == 0)
				UID = (int)kvp.Value.Number;
		}

		// Set even when result is false.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
