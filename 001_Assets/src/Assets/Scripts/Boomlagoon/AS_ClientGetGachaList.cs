/*
 * Fetches the gacha list from the server and loads the reply into shared state. Execute clears
 * result, then builds and sends the request through the base client. ParseReply walks the reply's
 * top-level keys: flags and the prompt text land on this object, the timestamps go to
 * AS_GlobalData, and the "list" object refills AS_GachaList with one AS_GachaInfo per entry, each
 * built by ParseGachaInfoObject.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetGachaList : AS_Client {
	// Reply
	public bool result = false;//		true:成功 false:DBの処理失敗
	// Option
	public string promptMsg = "";

	public AS_ClientGetGachaList() {
	}

	public void Execute() {
		url = AS_GlobalData.Instance.serverPath + "/as_get_gacha_list.php";
		isWaiting = true;
		// result is cleared before sending, so a reply with no "result" key reports failure
		// instead of keeping a true left over from an earlier call.
		result = false;
		BuildData();
		SendRequest_2();
	}

	public bool CheckReply() {
		return InternalCheckReply(false);
	}

	/// <summary>
	/// Returns true if the reply has no error, otherwise false.
	/// </summary>
	/// <param name="jsonObject">Reply</param>
	protected override bool ParseReply(JSONObject jsonObject) {
		// Keys are matched with string.Compare ignoring case, so "Result" and "RESULT" both set
		// result; keys not listed here are ignored.
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject) {
			if (string.Compare(pair.Key, "result", true) == 0) {
				// The number is truncated to int before the test, so 1 and -1 give true while 0
				// and 0.5 give false; every flag in this file follows the same rule.
				result = (int)pair.Value.Number != 0;
			} else if (string.Compare(pair.Key, "serverParseError", true) == 0) {
				serverParseError = (int)pair.Value.Number != 0;
			} else if (string.Compare(pair.Key, "versionFail", true) == 0) {
				versionFail = (int)pair.Value.Number != 0;
			} else if (string.Compare(pair.Key, "promptMsg", true) == 0) {
				promptMsg = pair.Value.Str;
			} else if (string.Compare(pair.Key, "list", true) == 0) {
				// listの解析前に現在のリストをクリアしておく //
				AS_GachaList.Instance.Reset();
				// If "list" is not an object, the list stays empty after the Reset above; if the
				// reply has no "list" key at all, the previous entries are left as they were.
				if (pair.Value.Type == JSONValueType.Object) {
					ParseGachaListObject(pair.Value.Obj);
				}
			} else if (string.Compare(pair.Key, "contentTS", true) == 0) {
				// The JSON number is cast to uint and overwrites the shared value; patchTS below
				// is handled the same way.
				AS_GlobalData.Instance.contentTS = (uint)pair.Value.Number;
			} else if (string.Compare(pair.Key, "patchTS", true) == 0) {
				AS_GlobalData.Instance.patchTS = (uint)pair.Value.Number;
			}
		}
		// This is false when the reply carried no "result" key, because Execute cleared it.
		return this.result;
	}

	private void ParseGachaListObject(JSONObject jsonObject) {
		// Member keys are not read: each object-valued member becomes one AS_GachaInfo, appended
		// in enumeration order, and members of other types are dropped, so {"a":{...},"b":5} adds
		// one entry.
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject) {
			if (pair.Value.Type == JSONValueType.Object) {
				AS_GachaList.Instance.infoList.Add(ParseGachaInfoObject(pair.Value.Obj));
			}
		}
	}

	private AS_GachaInfo ParseGachaInfoObject(JSONObject jsonObject) {
		// Fields whose keys are absent keep the defaults set in AS_GachaInfo: zero, false, empty
		// lists, or null for the strings.
		AS_GachaInfo ret = new AS_GachaInfo();
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject) {
			if (string.Compare(pair.Key, "type", true) == 0) {
				ret.type = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "id", true) == 0) {
				ret.ID = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "name", true) == 0) {
				ret.name = pair.Value.Str;
			} else if (string.Compare(pair.Key, "info", true) == 0) {
				ret.info = pair.Value.Str;
			} else if (string.Compare(pair.Key, "buttonIcon", true) == 0) {
				ret.buttonIcon = pair.Value.Str;
			} else if (string.Compare(pair.Key, "buttonInfo", true) == 0) {
				ret.buttonInfo = pair.Value.Str;
			} else if (string.Compare(pair.Key, "startTime", true) == 0) {
				ret.startTime = pair.Value.Str;
			} else if (string.Compare(pair.Key, "endTime", true) == 0) {
				ret.endTime = pair.Value.Str;
			} else if (string.Compare(pair.Key, "banner", true) == 0) {
				// Existing banners are cleared first, and only string elements are kept, so
				// ["a",1,"b"] yields two banners.
				ret.bannerList.Clear();
				if (pair.Value.Type == JSONValueType.Array) {
					foreach (JSONValue itr in pair.Value.Array) {
						if (itr.Type == JSONValueType.String) {
							ret.bannerList.Add(itr.Str);
						}
					}
				}
			} else if (string.Compare(pair.Key, "ticket", true) == 0) {
				ret.useTicket = (int)pair.Value.Number != 0;
			} else if (string.Compare(pair.Key, "friendPoint", true) == 0) {
				ret.useFriendPoint = (int)pair.Value.Number != 0;
			} else if (string.Compare(pair.Key, "exTicketID", true) == 0) {
				ret.exTicketID = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "exTicketCount", true) == 0) {
				ret.exTicketCount = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "exTicketCheck", true) == 0) {
				ret.exTicketCheck = (int)pair.Value.Number != 0;
			} else if (string.Compare(pair.Key, "friendPointCount", true) == 0) {
				ret.friendPointCount = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "9Plus1", true) == 0) {
				ret.is9Plus1 = (int)pair.Value.Number != 0;
			} else if (string.Compare(pair.Key, "bannerCommand", true) == 0) {
				if (pair.Value.Type == JSONValueType.Object) {
					foreach (KeyValuePair<string, JSONValue> itr_0 in pair.Value.Obj) {
						if (string.Compare(itr_0.Key, "type", true) == 0) {
							// The number is cast to int and then to BANNER_TYPE with no range
							// check, so any integer is stored.
							ret.bannerCommand.Type = (AS_BannerDefine.BANNER_TYPE)((int)itr_0.Value.Number);
						} else if (string.Compare(itr_0.Key, "value", true) == 0) {
							// value が数値(gachaType)かstring(ticketType)でエラーになるため //
							ret.bannerCommand.value = itr_0.Value.Type == JSONValueType.Number ? (int)itr_0.Value.Number : 0;
							// At most one of the pair carries data: 3 gives value 3 and valueStr
							// "", "x" gives value 0 and "x", and any other type leaves 0 and "".
							ret.bannerCommand.valueStr = itr_0.Value.Type == JSONValueType.String ? itr_0.Value.Str : "";
						}
					}
				}
			} else if (string.Compare(pair.Key, "ultraChar", true) == 0) {
				if (pair.Value.Type == JSONValueType.Array) {
					// Each element's Number is truncated to int and appended in array order;
					// selectableGiftChar below is read the same way.
					for (var itr = 0; itr < pair.Value.Array.Length; itr++) ret.ultraCharList.Add((int)pair.Value.Array[itr].Number);
				}
			} else if (string.Compare(pair.Key, "selectableGiftChar", true) == 0) {
				if (pair.Value.Type == JSONValueType.Array) {
					for (var itr = 0; itr < pair.Value.Array.Length; itr++) ret.selectableGiftCharList.Add((int)pair.Value.Array[itr].Number);
				}
			} else if (string.Compare(pair.Key, "selectableGiftGachaNeed", true) == 0) {
				ret.selectableGiftGachaNeed = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "selectableGiftMax", true) == 0) {
				ret.selectableGiftMax = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "selectableGiftGachaCount", true) == 0) {
				ret.selectableGiftGachaCount = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "selectableGiftGet", true) == 0) {
				ret.selectableGiftGet = (int)pair.Value.Number;
			} else if (string.Compare(pair.Key, "selectableGiftReceived", true) == 0) {
				ret.selectableGiftReceived = (int)pair.Value.Number;
			}
		}
		return ret;
	}
}
