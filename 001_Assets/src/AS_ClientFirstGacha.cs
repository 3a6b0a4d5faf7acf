/*
 * Requests a first gacha draw of a given count and applies the reply. Execute resets the reply
 * fields, sends the count, and the caller then polls CheckReply. ParseReply first stages new
 * characters and the new magic stone count in this object's fields. Those staged values are copied
 * into AS_GlobalData.Instance only when the reply's result is true. The exception is charDataTS,
 * which is written to global data as soon as it is read.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;

//-----------------------------------------------------------------
// First Gacha
//-----------------------------------------------------------------
public class AS_ClientFirstGacha : AS_Client {
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public int newMagicStone = 0;
	/// <summary>
	/// Holds only the characters from the latest reply; cleared at each Execute.
	/// </summary>
	public List<AS_CharData> newCharList = new List<AS_CharData>();

	public AS_ClientFirstGacha() : base() {}

	//-----------------------------------------------------------------
	public void Execute(int count) {
		url = AS_GlobalData.Instance.serverPath + "/as_first_gacha.php";
		isWaiting = true;
		result = false;
		UID = 0;
		newMagicStone = 0;
		// Cleared so characters from an earlier draw are not stored again.
		newCharList.Clear();
		
		BuildData();
		// The count is sent as its decimal string.
		AddField ("count", count.ToString());

		SendRequest_2 ();
	}

	//-----------------------------------------------------------------
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	//-----------------------------------------------------------------	
	protected override bool ParseReply(JSONObject jsonObject) {
		// Keys are matched case-insensitively; unknown keys are ignored.
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject) {
			if( string.Compare(pair.Key, "result", true) == 0 ) {
				result = ((int)pair.Value.Number != 0 ); 
			} else if( string.Compare(pair.Key, "serverParseError", true) == 0 ) {
				serverParseError = ((int)pair.Value.Number != 0 ); 
			} else if( string.Compare(pair.Key, "versionFail", true) == 0 ) {
				versionFail = ((int)pair.Value.Number != 0 ); 
			} else if( string.Compare(pair.Key, "promptMsg", true) == 0 ) {
				promptMsg = pair.Value.Str;
			} else if( string.Compare(pair.Key, "UID", true) == 0 ) {
				UID = (int)pair.Value.Number; 
			} else if( string.Compare(pair.Key, "newCharacter", true) == 0 ) {
				// array
				if (pair.Value.Type == JSONValueType.Array) {
					IEnumerator<JSONValue> ieA = pair.Value.Array.GetEnumerator();
					while (ieA.MoveNext()) {
						// Non-object elements are skipped; each object becomes a new AS_CharData
						// in the staged list.
						if (ieA.Current.Type == JSONValueType.Object) {
							AS_CharData charData = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject(ieA.Current.Obj, charData );
							newCharList.Add(charData);
						}
					}
				}
			} else if( string.Compare(pair.Key, "newMagicStone", true) == 0 ) {
				newMagicStone = (int)pair.Value.Number;
			} else if( string.Compare(pair.Key, "charDataTS", true) == 0 ) {
				// Written immediately, even if result later turns out false.
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number; 
			}
		}

		// Staged values are committed only on success. magicStone is replaced, not increased, so a
		// successful reply without "newMagicStone" sets it to 0.
		if (result) {
			// MagicStone
			AS_GlobalData.Instance.playerData.magicStone = newMagicStone;
			// New Cards
			foreach (AS_CharData charData in newCharList) {
				AS_GlobalData.Instance.StoreNewCharacter( charData );
			}
			AS_GlobalData.Instance.isDirty = true;
		}
		
		return result;
	}
}
