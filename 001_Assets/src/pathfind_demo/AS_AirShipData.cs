/*
 * Keeps the player's airship state as filled from server replies: party slots, device and skill
 * experience, the current quest with its rewards, the set of cleared quests and a history of HP
 * values. ParseJsonReply dispatches on each top-level key and hands a "quest" object to the object
 * overload of ParseQuestJsonReply. The array overload is a separate entry point that rebuilds
 * questClearData. The party dictionary is also written by AS_ClientSetAirshipParty through
 * AS_GlobalData.
 */
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class AS_AirShipData
{
	public Dictionary<int, int>	shipDeviceExp = new Dictionary<int, int>();
	public Dictionary<int, int>	shipSkillExp = new Dictionary<int, int>();
	/// <summary>
	/// Every HP value ever assigned is kept here; the AirshipHP property only exposes the last one.
	/// </summary>
	private List<int>			_AirshipHP = new List<int>();

	public Dictionary<int, List<int>> party = new Dictionary<int, List<int>>();
	
	public Dictionary<int, int> questClearData = new Dictionary<int, int>();

	public int	QuestID = 0;
	public bool	QuestComplete = false;
	public Dictionary<int, int> RandomID = new Dictionary<int, int>();
	public Dictionary<int, AS_Gift>	QuestReward = new Dictionary<int, AS_Gift>();
	
	/// <summary>
	/// The getter returns 0 while nothing is stored. The setter appends, so assigning 50 and then
	/// 30 reads back 30 and stores both values until AirshipHPClear.
	/// </summary>
	public int AirshipHP {
		get {
			if (_AirshipHP.Count <= 0) return 0;
			else return _AirshipHP[_AirshipHP.Count-1];
		}
		set {
			_AirshipHP.Add(value);
		}
	}
	public void AirshipHPClear() {
		_AirshipHP.Clear();
	}

	public void Reset()
	{
	}
	public void ParseJsonReply(JSONObject jsonObject) {

		foreach (KeyValuePair<string, JSONValue> p in jsonObject) {
			if (string.Compare(p.Key, "party", true) == 0) {
				// The party is emptied whenever the key is present, even when its value is not an
				// object.
				party.Clear();
				if (p.Value!= null && p.Value.Type == JSONValueType.Object){
					foreach (KeyValuePair<string, JSONValue> p2 in p.Value.Obj) {
						int slot = 0;
						// A failed parse leaves slot at 0, so non-numeric keys are skipped along
						// with zero or negative slots.
						int.TryParse(p2.Key, out slot);
						if (slot > 0){
							List<int> charList = new List<int>();
							if (p2.Value!= null && p2.Value.Type == JSONValueType.Array) {
								// Character ids of zero or less are dropped, so [12, 0, 7] is
								// stored as [12, 7].
								foreach (JSONValue v in p2.Value.Array) if ((int)v.Number > 0 ) charList.Add((int)v.Number);
							}
							party.Add(slot, charList);
						}
					}
				}
			} 
			else if (string.Compare(p.Key, "device", true) == 0) {
				// Device experience is rebuilt from scratch on each reply that contains the key.
				shipDeviceExp.Clear();
				if (p.Value.Type == JSONValueType.Object && p.Value.Obj != null){
					foreach (KeyValuePair<string, JSONValue> p2 in p.Value.Obj){
						int id = 0;
						if(int.TryParse(p2.Key, out id)){
							foreach (KeyValuePair<string, JSONValue> p3 in p2.Value.Obj){
								if (string.Compare(p3.Key, "exp", true) == 0) {
									// Removing before adding lets a later exp value for the same
									// id replace the earlier one instead of throwing.
									if (shipDeviceExp.ContainsKey(id)) shipDeviceExp.Remove(id);
									shipDeviceExp.Add(id, (int)p3.Value.Number);
								}
							}
						}
					}
				}
				else if (p.Value.Type == JSONValueType.Array && p.Value.Array != null){
					AS_Log.Error("Airship device list not a object list! " + p.Value.Array.Length);
					AS_Log.Error(p.Value.ToString());
				}
			}
			else if (string.Compare(p.Key, "skill", true) == 0) {
				// Unlike devices, skill entries are not cleared first, so ids missing from this
				// reply keep their old experience.
				if (p.Value.Type == JSONValueType.Object && p.Value.Obj != null){
					foreach (KeyValuePair<string, JSONValue> p2 in p.Value.Obj){
						int id = 0;
						if(int.TryParse(p2.Key, out id)){
							foreach (KeyValuePair<string, JSONValue> p3 in p2.Value.Obj){
								if (string.Compare(p3.Key, "exp", true) == 0) {
									if (shipSkillExp.ContainsKey(id)) shipSkillExp.Remove(id);
									shipSkillExp.Add(id, (int)p3.Value.Number);
								}
							}
						}
					}
				}
				else if (p.Value.Type == JSONValueType.Array && p.Value.Array != null){
					AS_Log.Error("Airship skill list not a object list! " + p.Value.Array.Length);
				}
			}
			else if(string.Compare(p.Key, "quest", true) == 0){
				if (p.Value.Type == JSONValueType.Object) ParseQuestJsonReply(p.Value.Obj);
			}
		}
	}
	public void ParseQuestJsonReply(JSONObject jsonObject) {
		// Quest fields are reset before parsing, so keys the reply leaves out fall back to zero,
		// false or empty.
		QuestID = 0;
		QuestComplete = false;
		QuestReward.Clear();
		RandomID.Clear();
		
		Debug.Log(jsonObject.ToString());
		
		foreach (KeyValuePair<string, JSONValue> p in jsonObject) {
			if (string.Compare(p.Key, "id", true) == 0) {
				QuestID = (int)p.Value.Number;
			}
			else if (string.Compare(p.Key, "complete", true) == 0) {
				// Any positive number counts as complete.
				QuestComplete = (p.Value.Number > 0);
			}
			else if(string.Compare(p.Key, "randomID", true) == 0){
				if (p.Value.Type == JSONValueType.Object) {
					foreach (KeyValuePair<string, JSONValue> p2 in p.Value.Obj) {
						int id = 0;
						if(int.TryParse(p2.Key, out id)){
							if (RandomID.ContainsKey(id)) RandomID[id] = (int)p2.Value.Number;
							else RandomID.Add(id, (int)p2.Value.Number);
						}
					}
				}
			} 
			else if (string.Compare(p.Key, "reward", true) == 0) {
				if (p.Value.Type == JSONValueType.Object) {
					foreach (KeyValuePair<string, JSONValue> p2 in p.Value.Obj) {
						int slot = 0;
						if(int.TryParse(p2.Key, out slot)){
							AS_Gift gift = new AS_Gift();
							// Each reward slot gets a new gift filled by the global parser, and a
							// repeated slot overwrites the earlier gift.
							AS_GlobalData.Instance.ParseGiftJSONObject(p2.Value.Obj, gift);

							if (QuestReward.ContainsKey(slot)) QuestReward[slot] = gift;
							else QuestReward.Add(slot, gift);
						}
					}
				}
			} 
		}
	}
	
	/// <summary>
	/// Only number elements are read. Each cleared quest uid is stored as both key and value, so
	/// the dictionary acts as a set.
	/// </summary>
	public void ParseQuestJsonReply(JSONValue jsonValue) {
		if (jsonValue.Type == JSONValueType.Array) {
			questClearData.Clear();
			
			foreach (JSONValue v in jsonValue.Array) {
				if (v.Type == JSONValueType.Number) {
					int uid = (int) v.Number;
					try{
						// A repeated uid makes Add throw. The exception is logged, and the loop
						// continues with the next element.
						questClearData.Add(uid, uid);
					}catch(Exception ex){
						AS_Log.Error("Exception:" + ex.ToString());
					}
				}
			}
		}
	}
}
