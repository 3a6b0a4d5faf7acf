/*
 * Models airship world boss events on the client. It covers per-player damage log entries, the
 * live state of each boss, two server requests, and a singleton table of event definitions loaded
 * from game data. The get request rebuilds the shared AS_GlobalData.Instance.airShipBossList. The
 * attack request then finds the entry whose eventID matches the attacked event, updates its hp,
 * and writes player resources, tickets, items and new characters into the same global data. The
 * event table loads a JSON text asset and keys each definition by its JSON key or eventID; callers
 * should wait for `loaded` before calling Find.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Boomlagoon.JSON;

// tag 4.3 begin
public class AS_AirShipWorldBossLogDefine
{
	/// <summary>
	/// Keys are matched case-insensitively and unknown keys are ignored. A key that is absent
	/// leaves the field at its previous value, so a fresh instance keeps 0 or "". The cast
	/// truncates numbers, so 12.7 becomes 12.
	/// </summary>
	public void ParseJSONObject(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue>kvp in jsonObject )
		{
			if( string.Compare(kvp.Key, "uid", true) == 0 ) {
				uid = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "name", true) == 0 ) {
				name = kvp.Value.Str;
			} else if( string.Compare(kvp.Key, "rank", true) == 0 ) {
				rank = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "leaderID", true) == 0 ) {
				leaderID = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "damage", true) == 0 ) {
				damage = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "count", true) == 0 ) {
				count = (int) kvp.Value.Number;
			} 
		}
	}

	public int				uid = 0;
	public string			name = "";
	public int				rank = 0;
	public int				leaderID = 0;
	public int				damage = 0;
	public int				count = 0;
}
// tag 4.3 end

// tag 4.3 begin
public class AS_AirShipWorldBossData
{
	/// <summary>
	/// Zeroes eventID, bossID, hp, damage and count, and empties both lists in place. Any reference
	/// to damageList or friendDamageList held elsewhere sees the same lists emptied rather than
	/// replaced.
	/// </summary>
	public void Reset()
	{
		eventID = 0;
		bossID = 0;
		hp = 0;
		damage = 0;
		count = 0;
		damageList.Clear();
		friendDamageList.Clear();
	}

	/// <summary>
	/// Fills fields from one server boss object with case-insensitive keys. count and both damage
	/// lists are not read here, so they keep whatever they already held.
	/// </summary>
	public void	ParseJSONObject(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue>kvp in jsonObject)
		{
			if( string.Compare(kvp.Key, "eventID", true) == 0 ) {
				eventID = (int) kvp.Value.Number;
			} 
			if( string.Compare(kvp.Key, "bossID", true) == 0 ) {
				bossID = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "hp", true) == 0 ) {
				hp = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "damage", true) == 0 ) {
				damage = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "lifeTime", true) == 0 ) {
				lifeTime = (int) kvp.Value.Number;
			}
		}
	}

	/// <summary>
	/// The attack reply uses this value to find the entry in airShipBossList whose hp it
	/// overwrites.
	/// </summary>
	public int					eventID = 0;		// tag 4.3.local
	public int					bossID = 0;
	public int					hp = 0;
	public int					damage = 0;
	public int					count = 0;
	public int					lifeTime = 0;
	public List<AS_AirShipWorldBossLogDefine>	damageList = new List<AS_AirShipWorldBossLogDefine>();
	public List<AS_AirShipWorldBossLogDefine> 	friendDamageList = new List<AS_AirShipWorldBossLogDefine>();
}
// tag 4.3 end

// tag 4.3 begin
public class AS_ClientGetAirshipWorldBoss : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public string errorMsg = "";
	public int UID = 0;

	/// <summary>
	/// Points the base client at the endpoint, marks it waiting and clears result before building
	/// and sending. result stays false until a reply sets it, and the caller then polls CheckReply.
	/// </summary>
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_airship_world_boss.php";
		isWaiting = true;
		result = false;

		BuildData();
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(true);
	}

	/// <summary>
	/// Returns the parsed result flag. If worldBoss is an array, the shared airShipBossList is
	/// cleared and rebuilt from its elements in order, so an empty array leaves the list empty. A
	/// reply with no worldBoss key, or a non-array value, leaves the previous list untouched.
	/// </summary>
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue>kvp in jsonObject)
		{
			if( string.Compare(kvp.Key, "result", true) == 0 ) {
				result = ((int)kvp.Value.Number != 0);
			} else if( string.Compare(kvp.Key, "serverParseError", true) == 0 ) {
				serverParseError = ((int)kvp.Value.Number != 0);
			} else if( string.Compare(kvp.Key, "versionFail", true) == 0 ) {
				versionFail = ((int)kvp.Value.Number != 0);
			} else if( string.Compare(kvp.Key, "promptMsg", true) == 0 ) {
				promptMsg = kvp.Value.Str;
			} else if( string.Compare(kvp.Key, "UID", true) == 0 ) {
				UID = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "worldBoss", true) == 0 ) {
				if( kvp.Value.Type == JSONValueType.Array ) {
					AS_GlobalData.Instance.airShipBossList.Clear();
					foreach( JSONValue elem in kvp.Value.Array ) {
						AS_AirShipWorldBossData		infoData = new AS_AirShipWorldBossData();
						infoData.ParseJSONObject(elem.Obj);
						AS_GlobalData.Instance.airShipBossList.Add(infoData);
					}
				}
			} 
		}
		return result;
	}
}
// tag 4.3 end

// tag 4.3 begin
public class AS_ClientAirshipAttackWorldBoss : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public string errorMsg = "";
	public int UID = 0;
	public int EventID = 0;
	public int Damage = 0;
	public List<AS_CharData> charList = new List<AS_CharData>();

	/// <summary>
	/// EventID is stored on the instance so ParseReply can find the boss entry to update. The
	/// eventID field is added after BuildData has built the common request data.
	/// </summary>
	public void Execute(int eventID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_attack_airship_world_boss.php";
		isWaiting = true;
		result = false;

		BuildData();
		EventID = eventID;

		AddField("eventID", eventID);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(true);
	}

	/// <summary>
	/// Writes each reply key straight into shared global state as it is met: boss hp, stamina,
	/// money, free magic stones, friend points, ticket counts, items and the character timestamp.
	/// It returns the result flag.
	/// </summary>
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue>kvp in jsonObject)
		{
			if( string.Compare(kvp.Key, "result", true) == 0 ) {
				result = ((int)kvp.Value.Number != 0);
			} else if( string.Compare(kvp.Key, "serverParseError", true) == 0 ) {
				serverParseError = ((int)kvp.Value.Number != 0);
			} else if( string.Compare(kvp.Key, "versionFail", true) == 0 ) {
				versionFail = ((int)kvp.Value.Number != 0);
			} else if( string.Compare(kvp.Key, "promptMsg", true) == 0 ) {
				promptMsg = kvp.Value.Str;
			} else if( string.Compare(kvp.Key, "UID", true) == 0 ) {
				UID = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "hp", true) == 0 ) {
				// hp goes only to the boss entry whose eventID equals the attacked EventID. If
				// airShipBossList holds no such entry, for instance because no get request has
				// filled it, the value is dropped.
				AS_AirShipWorldBossData data = AS_GlobalData.Instance.airShipBossList.Find( x => x.eventID == EventID );
				if( data != null ) {
					data.hp = (int) kvp.Value.Number;
				}
			} else if( string.Compare(kvp.Key, "damage", true) == 0 ) {
				// The dealt damage is kept only on this request object, for the caller to read.
				Damage = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "stamina", true) == 0 ) {
				// Among the fields this reply writes, only stamina also sets isDirty.
				AS_GlobalData.Instance.playerData.stamina = (int) kvp.Value.Number;
				AS_GlobalData.Instance.isDirty = true;
			} else if( string.Compare(kvp.Key, "newMoney", true) == 0 ) {
				AS_GlobalData.Instance.playerData.playerMoney = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "newFreeMagicStone", true) == 0 ) {
				AS_GlobalData.Instance.playerData.freeMagicStone = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "friendPointAdd", true) == 0 ) {
				AS_GlobalData.Instance.friendPointAdd = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "newGacha", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.gachaTicket = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "newStamina", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.staminaTicket = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "newContinue", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.continueTicket = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "newEnergy", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.energyTicket = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "newQuest", true) == 0 ) {
				AS_GlobalData.Instance.systemItem.questTicket = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "newCharacter", true) == 0 ) {
				// Only object elements become AS_CharData entries. charList is never cleared here,
				// so reusing the same request object appends to the earlier results.
				if( kvp.Value.Type == JSONValueType.Array ) {
					foreach( JSONValue elem in kvp.Value.Array ) {
						if( elem.Type == JSONValueType.Object ) {
							AS_CharData data = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject(elem.Obj, data);
							charList.Add(data);
						}
					}
				}
			} else if( string.Compare(kvp.Key, "charDataTS", true) == 0 ) {
				AS_GlobalData.Instance.charDataTS = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "updatedItemArray", true) == 0 ) {
				// Keys are item ids written as strings, and values are counts. For example
				// {"1005": 3} calls UpdateItemCount(1005, 3). Keys that do not parse as an int are
				// skipped.
				if( kvp.Value.Type == JSONValueType.Object ) {
					foreach( KeyValuePair<string, JSONValue> kvp2 in kvp.Value.Obj ) {
						int	iItemID = 0;
						if( int.TryParse(kvp2.Key, out iItemID) )
							AS_GlobalData.Instance.UpdateItemCount(iItemID, (int)kvp2.Value.Number);
					}
				}
			} else if( string.Compare(kvp.Key, "updatedTicketArray", true) == 0 ) {
				// Same shape as updatedItemArray, but each parsed id and count goes to
				// UpdateExGachaTicketCount.
				if( kvp.Value.Type == JSONValueType.Object ) {
					foreach( KeyValuePair<string, JSONValue> kvp2 in kvp.Value.Obj ) {
						int	iItemID = 0;
						if( int.TryParse(kvp2.Key, out iItemID) )
							AS_GlobalData.Instance.UpdateExGachaTicketCount(iItemID, (int)kvp2.Value.Number);
					}
				}
			}

		}
		return result;
	}
}
// tag 4.3 end

// tag 4.2.local begin
public class AS_AirShipWorldBossEventDefine
{
	public void	Reset()
	{
		eventID = 0;
		bossID = 0;
		name = "";
		timeList.Clear();
	}

	/// <summary>
	/// When time is an array, timeList is replaced entirely by freshly parsed
	/// AS_AirShipQuestTimeDefine entries. A missing or non-array time key keeps the existing list.
	/// </summary>
	public void	ParseJSONObject(JSONObject jsonObject)
	{
		string localizePath = AS_Define.GetLocalizationPath();

		foreach(KeyValuePair<string, JSONValue>kvp in jsonObject)
		{
			if( string.Compare(kvp.Key, "eventID", true) == 0 ) {
				eventID = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "bossID", true) == 0 ) {
				bossID = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "name", true) == 0 ) {
				name = kvp.Value.Str;
			} else if( string.Compare(kvp.Key, "time", true) == 0 ) {
				if ( kvp.Value.Type == JSONValueType.Array ) {
					timeList.Clear();

					foreach(JSONValue value in kvp.Value.Array) {
						AS_AirShipQuestTimeDefine questTime = new AS_AirShipQuestTimeDefine();
						questTime.ParseJSONObject(value.Obj);
						timeList.Add(questTime);
					}
				}
			} 
		}
	}

	/// <summary>
	/// The table uses this as the dictionary key when the JSON key is not a nonzero integer.
	/// </summary>
	public int								eventID = 0;		// important !
	public int								bossID = 0;
	public string							name = "";
	public List<AS_AirShipQuestTimeDefine>	timeList = new List<AS_AirShipQuestTimeDefine>();
}
// tag 4.2.local end

// tag 4.2.local begin
public class AS_AirShipWorldBossEventTable : MonoBehaviour
{
	// tag 4.2.local begin
	Dictionary<int, AS_AirShipWorldBossEventDefine>	dataMap = null;
	// tag 4.2.local end

	static AS_AirShipWorldBossEventTable instance = null;

	/// <summary>
	/// Only the first instance survives: it persists across scene loads and creates the map. Any
	/// later copy destroys its own GameObject.
	/// </summary>
	void Awake()
	{
		if( instance == null )
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			Init();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Returns null until some instance has run Awake.
	/// </summary>
	public static AS_AirShipWorldBossEventTable Instance()
	{
		return instance;
	}

	private void Init()
	{
		dataMap = new Dictionary<int, AS_AirShipWorldBossEventDefine>();
	}

	void Start()
	{
		LoadData();
	}

	void Update()
	{

	}

	/// <summary>
	/// Empties the map and clears loaded without reloading, so LoadData must be called again
	/// afterwards.
	/// </summary>
	public void Reset()
	{
		dataMap.Clear();
		loaded = false;
	}

	public void Reload()
	{

	}

	/// <summary>
	/// The map is not cleared here. Calling LoadData again without Reset makes repeated keys fail
	/// in ParseJSONObject, where they are logged and the old definitions are kept.
	/// </summary>
	public void LoadData()
	{
		loaded = false;
		StartCoroutine(GetJSONUpdate());
	}

	readonly string		NAME = "AS_AirShipWorldBossEvent";
	public bool			loaded = false;

	IEnumerator GetJSONUpdate()
	{
		string		downloadedFilePath;
		string		bufString = "";

		// The downloaded bundle is tried on non-editor platforms. In the editor it is tried only
		// when isDebugEditorDownloadAssetBundle is set.
		if( AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) ) {
			downloadedFilePath = Application.persistentDataPath +"/GameData/" + NAME + ".unity3d";
			if( File.Exists(downloadedFilePath) ) {		// downloaded file exists
				// In the editor the path gets a three-slash file prefix; on other platforms it
				// gets two.
				if( Application.platform == RuntimePlatform.OSXEditor || 
					Application.platform == RuntimePlatform.WindowsEditor )
					downloadedFilePath = "file:///" + downloadedFilePath;
				else
					downloadedFilePath = "file://" + downloadedFilePath;

				WWW download = new WWW(downloadedFilePath);
				yield return download;

				if ( download.assetBundle != null ) {
					TextAsset file = (TextAsset)Instantiate( download.assetBundle.mainAsset );

					bufString = file.text;

					// Unload(false) frees the bundle but keeps the instantiated TextAsset, whose
					// text has already been copied.
					download.assetBundle.Unload(false);
				}
				download.Dispose();
			}
		}

		// Falls back to Resources when no bundle text was obtained, including when the bundle's
		// text is empty. If both sources are missing, bufString stays "" and the parse below fails
		// into the error log.
		if( bufString == "" ) {
			TextAsset file = (TextAsset)Resources.Load("GameData/" + NAME);

			if( file != null )
				bufString = file.text;
		}

		try {
			JSONObject	jsonData = JSONObject.Parse(bufString);

			if( jsonData != null ) {
				ParseJSONObject(jsonData);
			} else {
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
		} catch(System.Exception ex) {
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + ex.ToString());
		}

		// This is set even after a failed parse. loaded therefore means the attempt finished, not
		// that it succeeded, and Find will log and return null for every id.
		loaded = true;
	}

	/// <summary>
	/// worldBoss is an object keyed by id strings. A key "3" whose eventID is 7 is stored under 3,
	/// while a key "0" or "abc" with eventID 7 is stored under 7. A duplicate id makes
	/// Dictionary.Add throw; the exception is caught and logged, and the first definition stays.
	/// </summary>
	private void ParseJSONObject(JSONObject	JObj)
	{
		JSONValue		bufValue;

		bufValue = JObj.GetValue("worldBoss");
		if( bufValue != null && bufValue.Type == JSONValueType.Object ) {
			int iBuf;
			foreach(KeyValuePair<string, JSONValue>kvp in bufValue.Obj)
			{
				AS_AirShipWorldBossEventDefine	data = new AS_AirShipWorldBossEventDefine();
				data.ParseJSONObject(kvp.Value.Obj);

				iBuf = 0;
				int.TryParse(kvp.Key, out iBuf);
				if( iBuf == 0 ) iBuf = data.eventID;

				try {
					dataMap.Add(iBuf, data);
				} catch ( System.Exception ex ) {
					AS_Log.Error("AirShipWorldBossEvent Add ID " + data.eventID + " Exception:" + ex.ToString() );
				}
			}
		}
	}

	// tag 4.2.local begin
	public AS_AirShipWorldBossEventDefine	Find(int id)
	{
		// Logs and returns null when the id is absent, which includes calls made before loading
		// finishes.
		AS_AirShipWorldBossEventDefine		data = null;

		if( dataMap.TryGetValue(id, out data) == false ) {
			AS_Log.Error("No Find AirShipWorldBoss Define ID " + id );			
		}

		return data;
	}
	// tag 4.2.local end
}
// tag 4.2.local end
