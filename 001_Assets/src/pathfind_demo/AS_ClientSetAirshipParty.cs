/*
 * Sends a request to assign characters to one airship party slot and applies the server's reply.
 * Execute stores the slot, builds the form and sends it. CheckReply polls the base client.
 * ParseReply reads the status flags and writes the returned party list into the shared airship
 * data under the slot that Execute stored.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSetAirshipParty : AS_Client
{
	public string promptMsg;
	public bool result = false;
	public int	UID = 0;
	public int Slot = 0;
	public List<int> party = new List<int>();

	public void Execute(int slot, List<int> charUIDList)
	{	
		url = AS_GlobalData.Instance.serverPath + "/as_set_airship_party.php";
		isWaiting = true;
		result = false;
		UID = 0;
		Slot = slot;

		BuildData();
		AddField("slot", Slot);
		// Only positive uids are sent, and each field keeps its original list index, so [5, 0, 9]
		// sends charUID0=5 and charUID2=9.
		for(int i=0; i<charUIDList.Count; i++) if (charUIDList[i] > 0) AddField("charUID" + i, charUIDList[i]);
		SendRequest_2();
	}
	public bool CheckReply() {
		return base.InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject) {
		foreach (KeyValuePair<string, JSONValue> p in jsonObject) {

			if (string.Compare(p.Key, "result", true) == 0) {
				result = ((int)p.Value.Number) !=0;
			}else if (string.Compare(p.Key, "serverParseError", true) == 0) {
				serverParseError = ((int)p.Value.Number) != 0;
			}
			else if (string.Compare(p.Key, "versionFail", true) == 0) {
				versionFail = ((int)p.Value.Number) != 0;			
			}
			else if (string.Compare(p.Key, "promptMsg", true) == 0) {
				promptMsg = p.Value.Str;
			}
			else if (string.Compare(p.Key, "UID", true) == 0) {
				UID = (int)p.Value.Number;
			}
			else if (string.Compare(p.Key, "party", true) == 0) {
				List<int> charList;
				// An existing list is cleared and refilled in place, so anything already holding
				// that list sees the new party.
				if (AS_GlobalData.Instance.airshipData.party.TryGetValue(Slot, out charList)) charList.Clear();
				else {
					charList = new List<int>();
					AS_GlobalData.Instance.airshipData.party.Add(Slot, charList);
				}
				if (p.Value!= null && p.Value.Type == JSONValueType.Array){
					foreach (JSONValue v in p.Value.Array) if ((int)v.Number > 0 ) charList.Add((int)v.Number);
				}
			} 
		}
		// The reply counts as successful only when the server's result field was non-zero.
		return result;
	}
}
