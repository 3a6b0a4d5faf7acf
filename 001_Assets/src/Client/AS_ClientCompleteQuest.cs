/*
 * Reports the end of a quest to the server and takes back its rewards. Execute clears every result
 * field, then posts the quest outcome together with values read from AS_GlobalData at that moment.
 * The caller polls CheckReply, which also logs the whole reply. ParseReply puts the rewards into
 * this object's fields and writes player totals, items, tickets, event points and raid state
 * straight into AS_GlobalData. It stores the new characters only when result is true.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientCompleteQuest : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public string errorMsg = "";
	public int UID = 0;
	
	public int addExp = 0;
	public int addMoney = 0;
	public int addSoul = 0;
	public List<AS_CharData> charList = new List<AS_CharData>();
	public Dictionary<int, int> charAddHeartList = new Dictionary<int, int>();	// charUID -> heart added
	
	public int firstRewardMagicStone = 0;
	public int firstRewardExGachaTicketID = 0;
	public int firstRewardExGachaTicketCount = 0;
	public int firstRewardCharID = 0;
	public int rewardItemID = 0;
	public int rewardItemCount = 0;
	public int rewardExGachaTicketID = 0;
	public int rewardExGachaTicketCount = 0;
	public int rewardCharID = 0;
	
	public void Execute(int questID, int timestamp, int success, int totalContinue, int assistPlayerUID, int money, int soul
		, int[] itemUsed, List<int> overkillSuccess, List<int> deadDropSuccess, int ownerUID, int raidUID, int mode
		, float battleTime, bool timeout)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_complete_quest.php";
		// Without isWaiting set, InternalCheckReply would report a finished reply on the first
		// poll.
		isWaiting = true;
		
		result = false;
		UID = 0;
		// The chained assignments clear every reward field, so a reused client shows nothing from
		// an earlier quest.
		promptMsg = errorMsg = "";
		addExp = addMoney = addSoul = 0;
		firstRewardMagicStone = firstRewardExGachaTicketID = firstRewardExGachaTicketCount = firstRewardCharID = 0;
		rewardItemID = rewardItemCount = rewardExGachaTicketID = rewardExGachaTicketCount = rewardCharID = 0;
		charList.Clear();
		charAddHeartList.Clear();
		
		// BuildData creates the form, so it must come before every AddField.
		BuildData();
		
		AddField("questID", questID);
		AddField("timestamp", timestamp);
		// UnityEngine.Random.Range with ints leaves out its upper bound, so the value lies between
		// 100000 and 999998.
		AddField("pad", UnityEngine.Random.Range(100000, 999999));
		AddField("success", success);
		AddField("totalContinue", totalContinue);
		AddField("assistPlayerUID", assistPlayerUID);
		AddField("money", money);
		AddField("soul", soul);
		// itemUsed is copied into a list; a null array would throw here, before the request is
		// sent.
		AddFieldIntList("itemUsed", new List<int>(itemUsed));
		AddFieldIntList("overkillSuccess", overkillSuccess);
		AddFieldIntList("deadDropSuccess", deadDropSuccess);
		AddField("ownerUID", ownerUID);
		AddField("raidUID", raidUID);
		// bossDamage, the check numbers, dc1 and dc2 are read from AS_GlobalData now, so whatever
		// they hold when Execute runs is what gets posted.
		AddField("bossDamage", AS_GlobalData.Instance.bossDamage);
		AddField("mode", mode);
		AddField("checkNumber1", AS_GlobalData.Instance.checkNumber1);
		AddFieldIntList("checkNumber2", AS_GlobalData.Instance.checkNumber2);
		AddFieldIntList("checkNumber3", AS_GlobalData.Instance.checkNumber3);
		AddFieldIntList("checkNumber4", AS_GlobalData.Instance.checkNumber4);
		// The float overload writes with the invariant culture, so 12.5 seconds is posted as 12.5
		// on any device locale.
		AddField("battleTime", battleTime);
		AddField("timeout", (timeout ? 1 : 0));
		AddField("dc1", AS_GlobalData.Instance.dc1);
		AddField("dc2", AS_GlobalData.Instance.dc2);
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		// Passing true writes the raw reply to the log when it arrives.
		return InternalCheckReply(true);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		AS_GlobalData g = AS_GlobalData.Instance;	// the raid fields are this completion's: cleared where the reply has none
		g.raidQuestComplete = g.newRaidQuestUID = g.newRaidLevel = g.newRaidBossHP = g.newRaidBossMaxHP = g.raidJoinBP = g.raidOwnerBP = 0;
		foreach (KeyValuePair<string, JSONValue> e in jsonObject)
		{
			// Keys are matched without regard to case, and keys not listed are ignored.
			if(string.Compare(e.Key, "result", true) == 0) result = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "serverParseError", true) == 0) serverParseError = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "versionFail", true) == 0) versionFail = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "promptMsg", true) == 0) promptMsg = e.Value.Str;
			else if(string.Compare(e.Key, "errorMsg", true) == 0) errorMsg = e.Value.Str;
			else if(string.Compare(e.Key, "UID", true) == 0) UID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "serverTS", true) == 0) AS_GlobalData.Instance.UpdateServerTime((uint)e.Value.Number, false);
			else if(string.Compare(e.Key, "addExp", true) == 0) addExp = (int)e.Value.Number;
			else if(string.Compare(e.Key, "addMoney", true) == 0) addMoney = (int)e.Value.Number;
			else if(string.Compare(e.Key, "addSoul", true) == 0) addSoul = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newExp", true) == 0) AS_GlobalData.Instance.playerData.playerExp = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newMoney", true) == 0) AS_GlobalData.Instance.playerData.playerMoney = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newSoul", true) == 0) AS_GlobalData.Instance.playerData.soul = (int)e.Value.Number;
			else if(string.Compare(e.Key, "player", true) == 0) AS_GlobalData.Instance.ParsePlayerJSONObject(e.Value.Obj);	// rank, exp, money after the quest
			else if(string.Compare(e.Key, "friendPointAdd", true) == 0) AS_GlobalData.Instance.friendPointAdd = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newCharacter", true) == 0)
			{
				// Entries that are not objects are skipped; each object becomes a new AS_CharData
				// held in charList until result is known.
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Object) {
							AS_CharData c = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject(v.Obj, c);
							charList.Add(c);
						}
					}
				}
			}
			else if(string.Compare(e.Key, "charDataTS", true) == 0) AS_GlobalData.Instance.charDataTS = (int)e.Value.Number;
			else if(string.Compare(e.Key, "charAddHeart", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Object) {
					foreach(KeyValuePair<string, JSONValue> h in e.Value.Obj) {
						int charUID = 0;
						// Keys are character UIDs written as text, so {"501": 2} records 2 for UID
						// 501. A key that is not an integer is skipped, and a repeated UID keeps
						// the last value.
						if(int.TryParse(h.Key, out charUID)) charAddHeartList[charUID] = (int)h.Value.Number;
					}
				}
			}
			else if(string.Compare(e.Key, "firstRewardMagicStone", true) == 0) firstRewardMagicStone = (int)e.Value.Number;
			else if(string.Compare(e.Key, "firstRewardExGachaTicketID", true) == 0) firstRewardExGachaTicketID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "firstRewardExGachaTicketCount", true) == 0) firstRewardExGachaTicketCount = (int)e.Value.Number;
			else if(string.Compare(e.Key, "firstRewardCharID", true) == 0) firstRewardCharID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "rewardItemID", true) == 0) rewardItemID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "rewardItemCount", true) == 0) rewardItemCount = (int)e.Value.Number;
			else if(string.Compare(e.Key, "rewardExGachaTicketID", true) == 0) rewardExGachaTicketID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "rewardExGachaTicketCount", true) == 0) rewardExGachaTicketCount = (int)e.Value.Number;
			else if(string.Compare(e.Key, "rewardCharID", true) == 0) rewardCharID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "updatedItemArray", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Object) {
					foreach(KeyValuePair<string, JSONValue> item in e.Value.Obj) {
						int itemID = 0;
						// Each key is an item ID and its value is the new count, so {"12": 3}
						// calls UpdateItemCount(12, 3); keys that are not integers are skipped.
						if(int.TryParse(item.Key, out itemID)) AS_GlobalData.Instance.UpdateItemCount(itemID, (int)item.Value.Number);
					}
				}
			}
			else if(string.Compare(e.Key, "updatedTicketArray", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Object) {
					foreach(KeyValuePair<string, JSONValue> item in e.Value.Obj) {
						int itemID = 0;
						// Has the same shape as updatedItemArray, with each pair handed to
						// UpdateExGachaTicketCount.
						if(int.TryParse(item.Key, out itemID)) AS_GlobalData.Instance.UpdateExGachaTicketCount(itemID, (int)item.Value.Number);
					}
				}
			}
			else if(string.Compare(e.Key, "PointEventGet", true) == 0) AS_GlobalData.Instance.PointEventGet = (int)e.Value.Number;
			else if(string.Compare(e.Key, "questExGachaTicketID", true) == 0) AS_GlobalData.Instance.questExGachaTicketID = (int)e.Value.Number;
			else if(string.Compare(e.Key, "questExGachaTicketAdded", true) == 0) AS_GlobalData.Instance.questExGachaTicketAdded = (int)e.Value.Number;
			else if(string.Compare(e.Key, "raidQuestComplete", true) == 0) AS_GlobalData.Instance.raidQuestComplete = (int)e.Value.Number;
			else if(string.Compare(e.Key, "PointEventPoint", true) == 0) AS_GlobalData.Instance.PointEventPoint = (int)e.Value.Number;	// the event's new total
			else if(string.Compare(e.Key, "raidQuest", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Object) {
					// The stored raid info is reset before parsing, so fields absent from this
					// object do not keep their old values.
					AS_GlobalData.Instance.raidQuestInfo.Reset();
					AS_RaidBossInfoTable.ParseRaidBossInfoJSONObject(e.Value.Obj, AS_GlobalData.Instance.raidQuestInfo);
				}
			}
			else if(string.Compare(e.Key, "raidJoinBP", true) == 0) AS_GlobalData.Instance.raidJoinBP = (int)e.Value.Number;
			else if(string.Compare(e.Key, "raidOwnerBP", true) == 0) AS_GlobalData.Instance.raidOwnerBP = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newRaidQuestUID", true) == 0) AS_GlobalData.Instance.newRaidQuestUID = (int)e.Value.Number;	// a raid boss the battle found
			else if(string.Compare(e.Key, "newRaidLevel", true) == 0) AS_GlobalData.Instance.newRaidLevel = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newRaidBossHP", true) == 0) AS_GlobalData.Instance.newRaidBossHP = (int)e.Value.Number;
			else if(string.Compare(e.Key, "newRaidBossMaxHP", true) == 0) AS_GlobalData.Instance.newRaidBossMaxHP = (int)e.Value.Number;
		}
		
		// New characters enter the player's data only on success, while isDirty is set either way;
		// charList keeps them in both cases.
		if(result) {
			foreach(AS_CharData c in charList) {
				AS_GlobalData.Instance.StoreNewCharacter(c);
			}
		}
		AS_GlobalData.Instance.isDirty = true;
		
		// CheckReply returns true whatever this returns, so callers read the result field.
		return result;
	}
}
