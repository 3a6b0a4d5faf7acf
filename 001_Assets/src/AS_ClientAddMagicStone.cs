/*
 * Sends a purchase receipt to the server and applies the reply to this object and to the shared
 * AS_GlobalData.Instance state. The caller sets receipt, calls Execute to reset the reply fields,
 * build the request, attach the receipt and payment method for the current platform, and send it,
 * then polls CheckReply. ParseReply overrides the base class hook and walks the reply's keys. Most
 * values, such as magic stone counts, tickets, new characters and shop tables, are written
 * straight into global data as they are read. The item count update and the dirty flag are applied
 * after every key has been seen.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;

//-----------------------------------------------------------------
// Add Magic Stone
//-----------------------------------------------------------------
public class AS_ClientAddMagicStone : AS_Client {
	/// <summary>
	/// Set only from the reply's "result" key, so it stays false if the key is missing.
	/// </summary>
	public bool result = false;
	public string promptMsg = "";
	public int item = 0;
	public int itemCount = 0;
	public int newItemCount = 0;
	/// <summary>
	/// Must be set by the caller before Execute; Execute reads it but does not clear it.
	/// </summary>
	public string receipt = "";
	
	public AS_ClientAddMagicStone() : base() {}

	//-----------------------------------------------------------------
	public void Execute() {
		url = AS_GlobalData.Instance.serverPath + "/as_add_magic_stone.php";
		isWaiting = true;
		// Reply fields are reset so a reused instance does not report values from an earlier
		// reply.
		result = false;
		item = 0;
		itemCount = 0;
		newItemCount = 0;
		
		// Stays UNKNOWN on platforms other than Android and iOS, such as the editor, while the
		// receipt is still sent as JSON.
		AS_PaymentMethod method = AS_PaymentMethod.UNKNOWN;
		
		BuildData();
		if (Application.platform == RuntimePlatform.Android) {
			// Android sends the receipt as JSON under "receipt", while iOS below sends it as a
			// plain field under "receiptIOS".
			AddFieldJSON("receipt", receipt);
			method = AS_PaymentMethod.GOOGLE_PLAY;
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			AddField("receiptIOS", receipt);
			method = AS_PaymentMethod.APP_STORE;
		}
		else {
			AddFieldJSON("receipt", receipt);
		}
		// The payment method goes to the server as its integer enum value.
		AddField ("method", (int)method);

		SendRequest_2 ();
	}
	
	//-----------------------------------------------------------------
	public bool CheckReply()
	{
		// Polled after Execute; returns whatever the base class check returns for this request.
		return InternalCheckReply(false);
	}
	
	//-----------------------------------------------------------------	
	protected override bool ParseReply(JSONObject jsonObject) {
		// Keys are matched case-insensitively, so "Result" and "result" are treated the same;
		// unknown keys are ignored.
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject) {
			if( string.Compare(pair.Key, "result", true) == 0 ) {
				// The number is truncated to int and any nonzero value counts as true, e.g. 1 or
				// -1.
				result = ((int)pair.Value.Number != 0 ); 
			} else if( string.Compare(pair.Key, "serverParseError", true) == 0 ) {
				serverParseError = ((int)pair.Value.Number != 0 ); 
			} else if( string.Compare(pair.Key, "versionFail", true) == 0 ) {
				versionFail = ((int)pair.Value.Number != 0 ); 
			} else if( string.Compare(pair.Key, "promptMsg", true) == 0 ) {
				promptMsg = pair.Value.Str;
			} else if( string.Compare(pair.Key, "UID", true) == 0 ) {
				// nothing to do.
			} else if( string.Compare(pair.Key, "magicStone", true) == 0 ) {
				// Written into global player data as soon as it is read, whether or not result is
				// true.
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
				AS_Log.Log("MagicStone now: " + AS_GlobalData.Instance.playerData.magicStone );
			} else if( string.Compare(pair.Key, "freeMagicStone", true) == 0 ) {
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
				AS_Log.Log("FreeMagicStone now: " + AS_GlobalData.Instance.playerData.freeMagicStone );
			} else if( string.Compare(pair.Key, "item", true) == 0 ) {
				item = (int)pair.Value.Number;
			} else if( string.Compare(pair.Key, "itemCount", true) == 0 ) {
				itemCount = (int)pair.Value.Number; 
			} else if( string.Compare(pair.Key, "newItemCount", true) == 0 ) {
				newItemCount = (int)pair.Value.Number; 
			} else if( string.Compare(pair.Key, "newCharacter", true) == 0 ) {
				// array
				if (pair.Value.Type == JSONValueType.Array) {
					IEnumerator<JSONValue> ieA = pair.Value.Array.GetEnumerator();
					while (ieA.MoveNext()) {
						if (ieA.Current.Type == JSONValueType.Object) {
							AS_CharData charData = new AS_CharData();
							// Each object element is parsed into a fresh AS_CharData and stored
							// right away; non-object elements are skipped.
							AS_GlobalData.Instance.ParseCharDataJSONObject(ieA.Current.Obj, charData );
							AS_GlobalData.Instance.StoreNewCharacter(charData);
						}
					}
				}
			} else if( string.Compare(pair.Key, "charDataTS", true) == 0 ) {
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number; 
			} else if( string.Compare(pair.Key, "newGacha", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.gachaTicket = (int)pair.Value.Number; 
			} else if( string.Compare(pair.Key, "newStamina", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.staminaTicket = (int)pair.Value.Number; 
			} else if( string.Compare(pair.Key, "newContinue", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.continueTicket = (int)pair.Value.Number;
			} else if( string.Compare(pair.Key, "welcomepack", true) == 0 ) {
				AS_GlobalData.Instance.FirstBuyGoods = ((int)pair.Value.Number != 0);
			} else if( string.Compare(pair.Key, "monthlyExpense", true) == 0 ) {
				AS_GlobalData.Instance.TotalExpense = (int)pair.Value.Number;
			} else if( string.Compare(pair.Key, "buyCount", true) == 0 ) {
				// The table is cleared before refilling, so the reply replaces it whole; a
				// non-object value leaves it empty.
				AS_GlobalData.Instance.shopBuyCount.Clear();
				if (pair.Value.Type == JSONValueType.Object) {
					foreach (KeyValuePair<string, JSONValue> pair2 in pair.Value.Obj) {
						AS_GlobalData.Instance.shopBuyCount [pair2.Key] = (int)pair2.Value.Number;
					}
				}
			} else if( string.Compare(pair.Key, "buyResetTime", true) == 0 ) {
				// Same replace-whole rule as buyCount: cleared first, left empty if the value is
				// not an object.
				AS_GlobalData.Instance.shopBuyResetTime.Clear();
				if (pair.Value.Type == JSONValueType.Object) {
					foreach (KeyValuePair<string, JSONValue> pair2 in pair.Value.Obj) {
						AS_GlobalData.Instance.shopBuyResetTime [pair2.Key] = (int)pair2.Value.Number;
					}
				}
			}
		}

		// Runs after the loop so item and newItemCount are both known whatever their order in the
		// reply; skipped when item is 0 or negative.
		if (item > 0) AS_GlobalData.Instance.UpdateItemCount(item, newItemCount);
		// Marked dirty on every parsed reply, even when result is false.
		AS_GlobalData.Instance.isDirty = true;

		return result;
	}
}
