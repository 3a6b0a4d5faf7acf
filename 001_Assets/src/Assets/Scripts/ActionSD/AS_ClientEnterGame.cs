/*
 * Logs the player into the game server and loads the session state from the reply into the shared
 * AS_GlobalData store. Execute posts a form with a random pad value. ParseReply first runs the
 * system-enabled-flag parse on the whole object, then walks the reply keys in order and writes
 * most of them straight into the store. Several keys depend on earlier ones: "player" is parsed
 * only if "result" came before it, and "party" fills the list that "partyTeamLimit" rebuilt. After
 * the loop the store is marked dirty, and on success the mail and friend-request state is reset
 * and the loaded flag is set.
 */
using System; // Exception
using System.Collections.Generic; // List
using Boomlagoon.JSON;

public class AS_ClientEnterGame : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public bool showNotice = false;
	public AS_Notice notice = null;
	public int UID = 0;
	public int serverCharDataTS = 0;
	public bool isBackendInheritance = false;
	public string androidURL = string.Empty;	// where to download the new version (versionFail)
	public string iosURL = string.Empty;
	
	public AS_ClientEnterGame()
	{
	}
	
	public void Execute(int playerUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_enter_game.php";
		AS_Log.Warning( "AS_ClientEnterGame: URL: " + url );
		isWaiting = true;
		result = false;
		UID = 0;
		
		BuildData();
		// Random.Range with ints excludes the upper bound, so pad is a six-digit number from
		// 100000 to 999998.
		AddField("pad", UnityEngine.Random.Range(100000, 999999));
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		// Passes true to the base check, where the composite and character-list clients pass
		// false.
		return InternalCheckReply(true);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		try {
			// Wrapped so that an exception in this parse is logged and the key loop still runs.
			AS_GlobalData.Instance.ParseSystemEnabledFlag(jsonObject);
		}
		catch(Exception e) {
			AS_Log.Error("Exception : ParseSystemEnabledFlag : "+e.ToString());
		}
		
		foreach (KeyValuePair<string, JSONValue> e in jsonObject)
		{
			// Key names are matched ignoring case, and numeric flags are true for any nonzero
			// value after the cast to int.
			if(string.Compare(e.Key, "result", true) == 0) result = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "serverParseError", true) == 0) serverParseError = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "promptMsg", true) == 0) promptMsg = e.Value.Str;
			else if(string.Compare(e.Key, "versionFail", true) == 0) versionFail = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "androidURL", true) == 0) androidURL = e.Value.Str;
			else if(string.Compare(e.Key, "iosURL", true) == 0) iosURL = e.Value.Str;
			else if(string.Compare(e.Key, "showNotice", true) == 0) showNotice = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "notice", true) == 0)
			{
				if(e.Value.Type == JSONValueType.Object) {
					notice = new AS_Notice();
					AS_NoticeTable.Instance.ParseNoticeJSONObject(e.Value.Obj, notice);
					// Regex.Unescape turns escape sequences in the text, such as \n, into the
					// characters they stand for. An empty string is left as it is.
					if(notice.valueStr != "") notice.valueStr = System.Text.RegularExpressions.Regex.Unescape(notice.valueStr);
				}
			}
			
			else if(string.Compare(e.Key, "backTitle", true) == 0) backTitle = (int)e.Value.Number != 0;
			else if(string.Compare(e.Key, "backendInheritance", true) == 0) isBackendInheritance = e.Value.Type == JSONValueType.Object;	// the player's data was moved by the server, as the code-use replies say
			else if(string.Compare(e.Key, "staminaRecoverTime", true) == 0) AS_GlobalData.Instance.staminaRecoverTime = (int)e.Value.Number;
			else if(string.Compare(e.Key, "energyRecoverTime", true) == 0) AS_GlobalData.Instance.energyRecoverTime = (int)e.Value.Number;
			else if (string.Compare(e.Key, "UID", true) == 0)
			{
				// プレイヤーのUID
				UID = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "serverTS", true) == 0) {
				// サーバーのタイムスタンプ
				uint ts = (uint)e.Value.Number;
				// Passes true as the second argument, where the composite reply passes false.
				AS_GlobalData.Instance.UpdateServerTime(ts, true);
			}
			else if(string.Compare(e.Key, "serverTZOffset", true) == 0) {
				// サーバーのタイムゾーンオフセット
				int tzOffset = (int)e.Value.Number;
				AS_GlobalData.Instance.UpdateServerTimeZoneOffset(tzOffset);
			}
			else if(string.Compare(e.Key, "player", true) == 0)
			{
				// Depends on key order: if "player" comes before "result" in the reply, result is
				// still false here and the player data is skipped.
				if(result) AS_GlobalData.Instance.ParsePlayerJSONObject(e.Value.Obj);
			}
			else if(string.Compare(e.Key, "charDataTS", true) == 0) serverCharDataTS = (int)e.Value.Number;
			
			else if(string.Compare(e.Key, "systemItem", true) == 0) {
				if(e.Value.Type == JSONValueType.Object) {
					AS_GlobalData.Instance.ParseSystemItem(e.Value.Obj);
				}
			}
			
			else if(string.Compare(e.Key, "questClear", true) == 0) {
				// 踏破したクエスト
				if(e.Value.Type == JSONValueType.Array) {
					// Cleared only when the value is an array, so any other type keeps the old
					// entries. An exception from one Add is logged, and the remaining ids are
					// still added.
					AS_GlobalData.Instance.questClearData.Clear();
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Number) {
							int id = (int)v.Number;
							try {
						    	AS_GlobalData.Instance.questClearData.Add(id, id);
							}
							catch(Exception ex) {
								AS_Log.Error("Exception:"+ex.ToString());
							}
						}
					}
				}
			}
			else if(string.Compare(e.Key, "airshipQuestClear", true) == 0) {
				// Passes the raw JSONValue, not its object, to the airship data.
				AS_GlobalData.Instance.airshipData.ParseQuestJsonReply(e.Value);
			}
			
			else if(string.Compare(e.Key, "charGain2", true) == 0) {
				// キャラゲットフラグ
				if(e.Value.Type == JSONValueType.Array) {
					// Same rule as questClear: a non-array value keeps the old gains.
					AS_GlobalData.Instance.charGain.Clear();
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Number) {
							int gain = (int)v.Number;
							AS_GlobalData.Instance.AddCharGain(gain);
						}
					}
				}
			}
			
			else if(string.Compare(e.Key, "exploreCharUIDList", true) == 0) {
				// Cleared before the type check, so unlike charGain a non-array value empties the
				// list.
				AS_GlobalData.Instance.exploreCharUID.Clear();
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						if(v.Type == JSONValueType.Number) {
							int uid = (int)v.Number;
							AS_GlobalData.Instance.AddExploreCharUID(uid);
						}
					}
				}
			}
			
			else if(string.Compare(e.Key, "partyTeamLimit", true) == 0) {
				// パーティチームは決められた数まで
				AS_GlobalData.Instance.playerData.partyTeamLimit = (int)e.Value.Number;
				// パーティ$data、一旦消して
				AS_GlobalData.Instance.partyData.Clear();
				// 決められた数だけ追加して
				for(int i = 0; i < AS_GlobalData.Instance.playerData.partyTeamLimit; i++) AS_GlobalData.Instance.partyData.Add(new AS_PartyData());
			}
			
			else if(string.Compare(e.Key, "party", true) == 0) {
				// パーティ
				int i = 0;
				
				if(e.Value.Type == JSONValueType.Array) {
					foreach(JSONValue v in e.Value.Array) {
						// Stops at partyTeamLimit, and i counts only object elements, so
						// non-objects use no slot. With a limit of 3 and five objects, the first
						// three fill partyData[0] to [2]. This indexes the list rebuilt under
						// "partyTeamLimit", so that key must come earlier in the reply, or the old
						// list and limit are used.
						if(i >= AS_GlobalData.Instance.playerData.partyTeamLimit) break;
						if(v.Type == JSONValueType.Object) {
							AS_GlobalData.Instance.ParsePartyJSONObject(v.Obj, AS_GlobalData.Instance.partyData[i]);
							i++;
						}
					}
				}
			}
			
			else if(string.Compare(e.Key, "item", true) == 0) {
				// アイテム
				AS_GlobalData.Instance.itemData.Clear();
				// Reached after itemData was cleared, so a value that is not an object leaves the
				// item list empty. The exGachaTicket key below follows the same rule.
				if(e.Value.Type == JSONValueType.Object) {
					AS_GlobalData.Instance.ParseItemList(e.Value.Obj);
				}
			}
			else if(string.Compare(e.Key, "exGachaTicket", true) == 0) {
				// 複数激レアガチャチケット
				AS_GlobalData.Instance.exGachaTicket.Clear();
				if(e.Value.Type == JSONValueType.Object) {
					AS_GlobalData.Instance.ParseExGachaTicketList(e.Value.Obj);
				}
			}
			else if(string.Compare(e.Key, "monthLoginCount", true) == 0) {
				AS_GlobalData.Instance.newMonthLoginCount = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "welcomeBackFlag", true) == 0) {
				AS_GlobalData.Instance.isWelcomeBackPeriod = ( (int)e.Value.Number != 0);
				// When the flag is 0, both day counts are zeroed. A "welcomeBackDayCount" key
				// later in the reply sets the new count again.
				if(!AS_GlobalData.Instance.isWelcomeBackPeriod ) AS_GlobalData.Instance.welcomeBackDayCount
					= AS_GlobalData.Instance.welcomeBackDayCountNew  = 0;
			}
			else if(string.Compare(e.Key, "welcomeBackDayCount", true) == 0) {
				AS_GlobalData.Instance.welcomeBackDayCountNew = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "weekDay", true) == 0) {
				AS_GlobalData.Instance.weekDay = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "weekNumber", true) == 0) {
				AS_GlobalData.Instance.weekNumber = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "md5LoginGift", true) == 0) {
				AS_GlobalData.Instance.md5LoginGift = e.Value.Str;
			}
			else if(string.Compare(e.Key, "md5WelcomeBackGift", true) == 0) {
				AS_GlobalData.Instance.md5WelcomeBackGift = e.Value.Str;
			}
			else if(string.Compare(e.Key, "md5Banner", true) == 0) {
				AS_GlobalData.Instance.md5Banner = e.Value.Str;
			}
			else if(string.Compare(e.Key, "md5GachaBanner", true) == 0) {
				AS_GlobalData.Instance.md5GachaBanner = e.Value.Str;
			}
			else if(string.Compare(e.Key, "md5Notice", true) == 0) {
				AS_GlobalData.Instance.md5Notice = e.Value.Str;
			}
			
			else if(string.Compare(e.Key, "md5ShopBanner", true) == 0) {
				AS_GlobalData.Instance.md5ShopBanner = e.Value.Str;
			}
			
			else if(string.Compare(e.Key, "welcomepack", true) == 0) {
				AS_GlobalData.Instance.FirstBuyGoods = ( (int)e.Value.Number != 0);
			}
			else if(string.Compare(e.Key, "friendPointAdd", true) == 0) {
				// ログインボーナス
				AS_GlobalData.Instance.friendPointAdd = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "monthlyExpense", true) == 0) {
				// 累計課金額
				AS_GlobalData.Instance.TotalExpense = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "logLevel", true) == 0) {
				// エディタではサーバーのログレベルで上書きしない
				if(	UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor && 
					UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor)
				{
					AS_Log.logLevel = (AS_LogLevel)((int)e.Value.Number);
				}
			}
			else if(string.Compare(e.Key, "pointEventID", true) == 0) {
				AS_GlobalData.Instance.pointEventID = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "raidEventID", true) == 0) {
				AS_GlobalData.Instance.raidEventID = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "contentTS", true) == 0) {
				AS_GlobalData.Instance.contentTS = (uint)e.Value.Number;
			}
			else if(string.Compare(e.Key, "patchTS", true) == 0) {
				AS_GlobalData.Instance.patchTS = (uint)e.Value.Number;
			}
			else if(string.Compare(e.Key, "dailyFirstGacha", true) == 0) {
				AS_GlobalData.Instance.dailyFirstGacha = (int)e.Value.Number != 0;
			}
			else if(string.Compare(e.Key, "freeGacha", true) == 0) {
				AS_GlobalData.Instance.freeGacha = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "bindingCode", true) == 0) {
				AS_GlobalData.Instance.bindingCode = e.Value.Str;
			}
			else if(string.Compare(e.Key, "bindingTime", true) == 0) {
				AS_GlobalData.Instance.bindingTime = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "bindingExpiryTime", true) == 0) {
				AS_GlobalData.Instance.bindingExpiryTime = (int)e.Value.Number;
			}
			else if(string.Compare(e.Key, "buyCount", true) == 0) {
				// Rebuilt from scratch: each key of the object maps to its number cast to int, and
				// a non-object value leaves the table empty. The buyResetTime key is handled the
				// same way.
				AS_GlobalData.Instance.shopBuyCount.Clear();
				if(e.Value.Type == JSONValueType.Object) {
					foreach(KeyValuePair<string, JSONValue> kv in e.Value.Obj) {
						AS_GlobalData.Instance.shopBuyCount[kv.Key] = (int)kv.Value.Number;
					}
				}
			}
			else if(string.Compare(e.Key, "buyResetTime", true) == 0) {
				AS_GlobalData.Instance.shopBuyResetTime.Clear();
				if(e.Value.Type == JSONValueType.Object) {
					foreach(KeyValuePair<string, JSONValue> kv in e.Value.Obj) {
						AS_GlobalData.Instance.shopBuyResetTime[kv.Key] = (int)kv.Value.Number;
					}
				}
			}
			else if(string.Compare(e.Key, "LoadFromCache", true) == 0) {
				AS_GlobalData.Instance.LoadFromCache = (int)e.Value.Number != 0;
			}
			else if(string.Compare(e.Key, "IconLoadFromCache", true) == 0) {
				AS_GlobalData.Instance.IconLoadFromCache = (int)e.Value.Number != 0;
			}
			else if(string.Compare(e.Key, "pushNotificationEnabled", true) == 0) {
				AS_GlobalData.Instance.pushNotificationEnabled = (int)e.Value.Number != 0;
			}
			else if(string.Compare(e.Key, "charUpgradeRateUpInfo", true) == 0) {
				AS_GlobalData.Instance.ParseCharUpgradeRateUpInfo( e.Value.Obj );
			}
			else if(string.Compare(e.Key, "airship", true) == 0) {
				AS_GlobalData.Instance.airshipData.ParseJsonReply(e.Value.Obj);
			}
		}
		// Set whether or not result is true.
		AS_GlobalData.Instance.isDirty = true;
		
		if(result)
		{
			// monthLoginCount is not updated here, so AgeConfirm is reset whenever the count from
			// this reply differs from the stored one. For example, stored 4 and reply 5 gives
			// AgeConfirm 0.
			if(AS_GlobalData.Instance.newMonthLoginCount != AS_GlobalData.Instance.monthLoginCount)
			{
				AS_GlobalData.Instance.AgeConfirm = 0;
			}
			
			// Mail and friend-request state is cleared, and loaded is set, only on success.
			AS_GlobalData.Instance.mailList.Clear();
			AS_GlobalData.Instance.newMailCount = 0;
			AS_GlobalData.Instance.friendRequest = 0;
			AS_GlobalData.Instance.loaded = true;
		}
		return result;
	}
}
