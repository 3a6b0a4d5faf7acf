/*
 * Enters a quest by sending the quest parameters, the current party's characters and an optional
 * assist friend's leader, then takes stamina, energy and, on success, battle prediction data from
 * the reply. InternalExecute reads the current party and assist choice from global data, so these
 * must be set before Execute. ParseReply resets AS_QuestPrediction and stores the prediction only
 * on success. When snapshots are enabled, it also writes the whole reply to a file. It then copies
 * checkNumber1 into global data.
 */
using System;
using Boomlagoon.JSON;
using Holoville.HOTween;
using UnityEngine;

public class AS_ClientEnterQuest : AS_Client
{
	public bool				result = false;
	public string			promptMsg = "";	
	public string			errorMsg = "";
	
	int UID = 0;
	
	public AS_ClientEnterQuest() : base()
	{
		
	}
	
	// ===
	
	public void Execute(int questID, int mode, int buyQuestID, int ownerUID, int raidUID,int energyUse)
	{	
		InternalExecute(questID, mode, buyQuestID, ownerUID, raidUID,energyUse);
	}
	
	void InternalExecute(int questID, int mode, int buyQuestID, int ownerUID, int raidUID,int energyUse)
	{	
		url = AS_GlobalData.Instance.serverPath + "/as_enter_quest.php";
		
		isWaiting = true;
		result = false;
		UID = 0;
		
		BuildData();
		AddField("questID", questID);
		// A random value from 100000 to 999998, because Random.Range with int arguments excludes
		// the upper bound.
		AddField("pad", UnityEngine.Random.Range(100000,999999));
		AddField("mode", mode);
		AddField("buyQuestID", buyQuestID);
		AddField("ownerUID", ownerUID);
		AddField("raidUID", raidUID);
		AddField("energyUse",energyUse);
		
		// Sent as -1 when the leader's slot holds no character, because it is only assigned inside
		// the loop for a filled slot.
		int leaderIndex = -1;
		int leaderUID = 0;
		
		int charCount = 0;
		
		int curPartyIndex = AS_GlobalData.Instance.curParty;
		int leaderSlotIndex = AS_GlobalData.Instance.partyData[curPartyIndex].charLeader;
		
		for (int slotIndex = 0; slotIndex < AS_BattleDefine.MAX_BATTLE_SLOT; slotIndex++)
		{
			int charUID = AS_GlobalData.Instance.partyData[curPartyIndex].charUID[slotIndex];
			
			// Empty slots are skipped and charCount only advances for filled ones, so fields are
			// numbered densely: with slots 1 and 3 holding UIDs 501 and 702 and the leader in slot
			// 3, the request gets charUID0=501, charUID1=702 and leaderIndex=1.
			if (charUID <= 0) continue;
			
			// FindCharByUID must return a character for each positive UID in the party, since its
			// fields are read below without a null check.
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID);
			
			if (leaderSlotIndex == slotIndex)
			{
				leaderIndex = charCount;
				leaderUID = charData.UID;
			}
			
			AddField("charUID" + charCount, charData.UID);
			AddField("charID" + charCount, charData.ID);
			AddField("charLevel" + charCount, charData.level);
			
			charCount++;
		}
		
		AddField("leaderIndex", leaderIndex);
		AddField("leaderUID", leaderUID);
		
		if (AS_GlobalData.Instance.curAssist != null)
		{
			AddField("friendPlayerUID", AS_GlobalData.Instance.curAssist.data.UID);
			
			// An assistLeaderSelect of 0 sends the friend's main leader from its data; any other
			// value sends leaderChar2.
			if (AS_GlobalData.Instance.assistLeaderSelect == 0)
			{
				AddField("friendCharUID", AS_GlobalData.Instance.curAssist.data.leaderChar.UID);
				AddField("friendCharID", AS_GlobalData.Instance.curAssist.data.leaderChar.ID);
				AddField("friendCharLevel", AS_GlobalData.Instance.curAssist.data.leaderChar.level);
			} else {
				AddField("friendCharUID", AS_GlobalData.Instance.curAssist.leaderChar2.UID);
				AddField("friendCharID", AS_GlobalData.Instance.curAssist.leaderChar2.ID);
				AddField("friendCharLevel", AS_GlobalData.Instance.curAssist.leaderChar2.level);			
			}
		}
		else
		{
			AddField("friendPlayerUID", 0);
			AddField("friendCharID", 0);
			AddField("friendCharLevel", 0);
		}
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(true);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{		
		AS_QuestPrediction.Instance.Reset();
		
		JSONValue jsonValue;
		
		jsonValue = jsonObject.GetValue("result");
		// Each key is read only if present and of the expected type, so a missing or mistyped key
		// leaves the field as it was.
		if (jsonValue != null && jsonValue.Type == JSONValueType.Number)
		{
			result = (((int)jsonValue.Number) != 0);
		}
		
		jsonValue = jsonObject.GetValue("versionFail");
		if (jsonValue != null && jsonValue.Type == JSONValueType.Number)
		{
			versionFail = (((int)jsonValue.Number) != 0);
		}
		
		jsonValue = jsonObject.GetValue("promptMsg");
		if (jsonValue != null && jsonValue.Type == JSONValueType.String)
		{
			promptMsg = jsonValue.Str;
		}		
		
		jsonValue = jsonObject.GetValue("errorMsg");
		if (jsonValue != null && jsonValue.Type == JSONValueType.String)
		{
			errorMsg = jsonValue.Str;
		}				
		
		jsonValue = jsonObject.GetValue("UID");
		if (jsonValue != null && jsonValue.Type == JSONValueType.Number)
		{		
			UID = (int)jsonValue.Number;
		}		
		
		jsonValue = jsonObject.GetValue("newStamina");
		if (jsonValue != null && jsonValue.Type == JSONValueType.Number)
			AS_GlobalData.Instance.playerData.stamina = (float)jsonValue.Number;

		jsonValue = jsonObject.GetValue("newEnergy");
		if (jsonValue != null && jsonValue.Type == JSONValueType.Number)
			AS_GlobalData.Instance.playerData.energy = (float)jsonValue.Number;



		AS_QuestPrediction.Instance.Reset();
		
		if (result == true)
		{
			AS_QuestPrediction.Instance.ParsePredictionJSONObject(jsonObject);
			
			if (AS_GlobalData.Instance.battleSnapshotEnabled)
			{
				// The snapshot of the full reply goes under the persistent data path. It is
				// encrypted with the prediction key and IV unless snapshotDecoded is set, in which
				// case the plain tab-formatted JSON is written.
				string filePath = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
				
				if (AS_GlobalData.Instance.snapshotDecoded == false)
				{
					AS_Protect.SetKey(AS_QuestPrediction.Instance.SAVE_KEY);
					AS_Protect.SetIV(AS_QuestPrediction.Instance.SAVE_IV);
					AS_Protect.keySize = 256;
					AS_Protect.blockSize = 128;
					string encStr = AS_Protect.EncryptRJ256(jsonObject.ToTabString());
					System.IO.File.WriteAllText(filePath,encStr);
				}
				else
				{
					System.IO.File.WriteAllText(filePath,jsonObject.ToTabString());
				}
			}
		
			AS_GlobalData.Instance.checkNumber1 = AS_QuestPrediction.Instance.checkNumber1;
		}
		
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}	
}
