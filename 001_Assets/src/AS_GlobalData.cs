using System;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;

// The game's global data: the player and everything the server sent about him, the local settings, the server
// paths and the state handed from one scene to the next. One persistent instance (on the "Data" root of the first
// scenes). Its Start loads the saved player, sets up the server paths, then sets `started`.
// Parsers of the server replies: AS_GlobalData.Parse.cs; rules on the data: AS_GlobalData.Rules.cs.
public partial class AS_GlobalData : MonoBehaviour
{
	private static AS_GlobalData instance = null;

	public static AS_GlobalData Instance
	{
		get
		{
			if (instance == null)
			{
				// FindObjectOfType also finds an instance whose Awake has not run yet.
				instance = (AS_GlobalData)FindObjectOfType(typeof(AS_GlobalData));

				if (instance == null)
				{
					GameObject obj = new GameObject();
					obj.name = "GlobalData";
					// AddComponent runs Awake at once, so the new instance is kept across scenes,
					// masked and reset before it is returned.
					instance = (AS_GlobalData)obj.AddComponent(typeof(AS_GlobalData));
				}
			}
			return instance;
		}
	}

	public enum CharUpgradeBonusState
	{
		None = 0,		// no rate-up event
		AllElement,
		SingleElement,
	}

	#region lifecycle
	public bool started = false;		// Start is over: the save is loaded and the server paths are set
	public bool baseLoaded = false;		// the base data (who the player is) was loaded or received
	public bool loaded = false;			// the player's data was loaded or received
	public bool isDirty = false;		// the player's figures changed: the home screen redraws them
	public bool isDirtyUIHimts = false;	// a menu hint was added or cleared

	private const string BASE_DATA_FILE = "/AS_BaseData.json";
	private const string SAVE_DATA_FILE = "/AS_SaveData.json";
	private const string BACKUP_FOLDER = "/Backup";

	// what Save keeps besides the base data (fields of this class, by name)
	private static readonly string[] SAVED_FIELDS = {
		"playerData", "charDataTS", "charData", "partyData", "curParty", "partyUploaded", "itemCarryID",
		"questNewData", "charLockData", "charLockDirty", "charUnlockDirty", "charLockUploaded", "himts",
		"charSortType", "charFilterElement", "charFilterType", "charFilterRace", "playerExpDispStyle", "charExpDispStyle",
		"dramaTextSpeed", "dramaAutoTime", "dramaAlpha",
		"AgeConfirm", "monthLoginCount", "welcomeBackDayCount", "raidEventHelp", "pointEventHelp", "purchaseLogList",
		"debugServerPath", "debugEventDataPath", "debugPatchPath", "debugNotice", "isShowBattleDebugPanel",
		"battleSnapshotEnabled",	// the title asks about an interrupted battle's snapshot before any reply
	};

	void Awake()
	{
		// A later copy, from a scene holding its own, destroys itself, so the data of the first
		// survives scene loads.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;

		// the XOR masks of the player's currencies, new each run
		m1 = UnityEngine.Random.Range(1, int.MaxValue);
		m2 = UnityEngine.Random.Range(1, int.MaxValue);
		m3 = UnityEngine.Random.Range(1, int.MaxValue);
		// Range with int bounds excludes the maximum, so each mask is 1 to int.MaxValue - 1 and
		// never 0, and XOR always changes a masked value. Reset then sets the defaults that Load
		// in Start overwrites.
		Reset();
	}

	void Start()
	{
		// Captured in Start, with the scene's values in place and before a saved debug path can
		// replace serverPath.
		defaultServerPath = serverPath;
		defaultEventDataPath = eventDataPath;
		defaultPatchPath = patchPath;

		// This does nothing when the folder already exists.
		Directory.CreateDirectory(Application.persistentDataPath + "/Data");	// where the downloaded and received tables are written
		// Load must come first, since it brings back the debug paths that
		// CheckUsingDebugServerPath applies over the scene's paths.
		Load();
		InitServerPath();
		CheckUsingDebugServerPath();
		started = true;
	}

	// the app going to the background or quitting keeps what changed since the last save (bonus days, receipts, locks)
	void OnApplicationPause(bool pause)
	{
		// Saves only on going to the background, not on coming back.
		if (pause) Save();
	}

	void OnApplicationQuit()
	{
		Save();
	}

	// a scene's new menu bar draws the menu hints kept (AS_MainButtonBarClass draws them when they changed)
	void OnLevelWasLoaded(int level)
	{
		isDirtyUIHimts = true;
	}

	/// <summary>A new player: no account, no characters, empty lists. Settings and debug paths are kept.</summary>
	public void Reset()
	{
		playerData.Reset();
		systemItem.Reset();
		charData.Clear();
		charDataTS = 0;
		partyData.Clear();
		// SetDefaultParty and PartyVali index partyData, so Reset always leaves MAX_PARTY_DEFAULT
		// parties.
		for (int i = 0; i < AS_Define.MAX_PARTY_DEFAULT; i++)
			partyData.Add(new AS_PartyData());
		curParty = 0;
		itemData.Clear();
		exGachaTicket.Clear();
		itemCarryID = new int[AS_Define.MAX_BATTLE_ITEM_LIST];
		questClearData.Clear();
		questNewData.Clear();
		giftList.Clear();
		mailList.Clear();
		friendData.Clear();
		weaponData.Clear();
		charGain.Clear();
		charLockData.Clear();
		charLockDirty.Clear();
		charUnlockDirty.Clear();
		himts.Clear();
		bindingCode = "";
		bindingTime = 0;
		bindingExpiryTime = 0;
	}

	/// <summary>Writes the base data and the player's data under persistentDataPath.</summary>
	public void Save()
	{
		SaveBaseData(GetBaseDataPath());
		// The base data is written first, so who the player is reaches the disk even if writing
		// the larger save throws.
		File.WriteAllText(Application.persistentDataPath + SAVE_DATA_FILE, SaveDataJSON().ToString());
	}

	/// <summary>Keeps a copy of the base data and the player's data in the backup folder.</summary>
	public void BackupSave()
	{
		string dir = Application.persistentDataPath + BACKUP_FOLDER;
		// This does nothing when the folder exists. The files are overwritten, so only the last
		// backup is kept.
		Directory.CreateDirectory(dir);
		SaveBaseData(dir + BASE_DATA_FILE);
		File.WriteAllText(dir + SAVE_DATA_FILE, SaveDataJSON().ToString());
	}

	public string GetBaseDataPath()
	{
		return Application.persistentDataPath + BASE_DATA_FILE;
	}

	/// <summary>Writes who the player is (UID, checksum, creation time, name) to the path.</summary>
	public void SaveBaseData(string path)
	{
		JSONObject json = new JSONObject();
		json.Add("UID", playerData.UID);
		json.Add("checksum", playerData.checksum);
		json.Add("creationTime", playerData.creationTime);
		json.Add("playerName", playerData.playerName);
		File.WriteAllText(path, json.ToString());
	}

	/// <summary>The UID in the base data saved in the folder, 0 when there is none.</summary>
	public int FindAndroidInternalPathSaveDataUID(string dir)
	{
		JSONObject json = ReadJSONFile(dir + BASE_DATA_FILE);
		// The UID is read as a double and cut toward zero.
		return json != null && json.ContainsKey("UID") ? (int)json.GetNumber("UID") : 0;
	}

	/// <summary>The player name in the base data saved in the folder, "" when there is none.</summary>
	public string FindAndroidInternalPathSaveDataPlayerName(string dir)
	{
		JSONObject json = ReadJSONFile(dir + BASE_DATA_FILE);
		return json != null && json.ContainsKey("playerName") ? json["playerName"].Str : "";
	}

	JSONObject SaveDataJSON()
	{
		JSONObject json = new JSONObject();
		foreach (string name in SAVED_FIELDS)
			json.Add(name, ToJSON(GetType().GetField(name).GetValue(this)));
		return json;
	}

	// the player's data, then the base data over it (the base data may be newer: SaveBaseData alone)
	void Load()
	{
		JSONObject json = ReadJSONFile(Application.persistentDataPath + SAVE_DATA_FILE);
		if (json != null)
		{
			// Any key naming a public field is taken, not only the names in SAVED_FIELDS.
			ParseFields(json, this);
			loaded = true;
		}
		json = ReadJSONFile(GetBaseDataPath());
		if (json != null)
		{
			// UID, checksum, creationTime and playerName from the base file override those from
			// the save.
			ParseFields(json, playerData);
			baseLoaded = true;
		}
	}

	static JSONObject ReadJSONFile(string path)
	{
		return File.Exists(path) ? JSONObject.Parse(File.ReadAllText(path)) : null;
	}
	#endregion

	#region server paths and time
	// the addresses the scene holds (the start's settings); InitServerPath goes back to them
	public string serverPath = "";
	public string eventDataPath = "";
	public string patchPath = "";
	private string defaultServerPath = "";
	private string defaultEventDataPath = "";
	private string defaultPatchPath = "";
	// addresses a debug command of the server switched to (kept in the save)
	public string debugServerPath = "";
	public string debugEventDataPath = "";
	public string debugPatchPath = "";
	public string debugNotice = "";

	public uint patchTS;
	public uint contentTS;
	public int charDataTS;
	public string md5Notice = "";
	public string md5Banner = "";
	public string md5GachaBanner = "";
	public string md5ShopBanner = "";
	public string md5LoginGift = "";
	public string md5WelcomeBackGift = "";
	public string marqueeTexts = "";
	public string bindingCode = "";
	public int bindingTime;
	public int bindingExpiryTime;

	/// <summary>
	/// The Unix epoch, in UTC.
	/// </summary>
	public readonly DateTime dateTimeZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	public double serverTSOffset;		// seconds the device clock is ahead of the server's
	public int serverTimeZoneOffset;	// seconds of the server's time zone from UTC
	public int weekDay;
	public int weekNumber;
	public int curMonth;
	public int curYear;
	public DateTime eventListTime;
	/// <summary>
	/// Before any login these hold the start-up clocks, so the day checks compare against the
	/// launch.
	/// </summary>
	private DateTime loginServerTime = DateTime.UtcNow;	// server time (UTC) of the last login
	private DateTime loginClientTime = DateTime.Now;	// device time of the last login

	/// <summary>Back to the addresses the scene holds.</summary>
	public void InitServerPath()
	{
		serverPath = defaultServerPath;
		eventDataPath = defaultEventDataPath;
		patchPath = defaultPatchPath;
	}

	/// <summary>Uses the addresses a debug command set, where it set one.</summary>
	public void CheckUsingDebugServerPath()
	{
		// An empty debug path means none was set, and the scene's address stays.
		if (debugServerPath != "") serverPath = debugServerPath;
		if (debugEventDataPath != "") eventDataPath = debugEventDataPath;
		if (debugPatchPath != "") patchPath = debugPatchPath;
	}

	/// <summary>The server's time stamp (seconds since 1970, UTC); at login it also starts a new day count.</summary>
	public void UpdateServerTime(uint ts, bool login)
	{
		DateTime server = dateTimeZero.AddSeconds(ts);
		// Positive when the device is ahead: device 12:00:30 and server 12:00:00 give 30. Both
		// sides are compared as local times.
		serverTSOffset = (DateTime.Now - server.ToLocalTime()).TotalSeconds;
		if (login)
		{
			loginServerTime = server;
			loginClientTime = DateTime.Now;
		}
	}

	public void UpdateServerTimeZoneOffset(int offset)
	{
		serverTimeZoneOffset = offset;
	}

	/// <summary>The server's date (in its time zone) is no longer the one of the last login.</summary>
	public bool IsDayChanged()
	{
		// Removing the offset turns the device's UTC clock into the server's. With a zone of 3600,
		// a login at 22:50 UTC and now at 23:10 UTC are 23:50 and 00:10 server time, so the day
		// changed though the UTC date did not.
		DateTime serverNow = DateTime.UtcNow - TimeSpan.FromSeconds(serverTSOffset);
		return serverNow.AddSeconds(serverTimeZoneOffset).Date != loginServerTime.AddSeconds(serverTimeZoneOffset).Date;
	}

	/// <summary>The device's date is no longer the one of the last login.</summary>
	public bool IsClientDayChanged()
	{
		return DateTime.Now.Date != loginClientTime.Date;
	}
	#endregion

	#region player
	/// <summary>
	/// These are not in SAVED_FIELDS, so each run masks with new values.
	/// </summary>
	public int m1, m2, m3;				// XOR masks of AS_PlayerData's currencies
	public AS_PlayerData playerData = new AS_PlayerData();
	public AS_SystemItem systemItem = new AS_SystemItem();
	public int staminaRecoverTime;		// seconds per stamina point
	public int energyRecoverTime;		// seconds per energy point
	public int lastPlayerExp;			// before the battle: the result counts up from them
	public int lastPlayerRank;
	public AS_ExpDisplayStyle playerExpDispStyle = AS_ExpDisplayStyle.PORTION;
	public AS_ExpDisplayStyle charExpDispStyle = AS_ExpDisplayStyle.PORTION;
	public List<int> playerGainTitle = new List<int>();
	public List<AS_PurchaseLog> purchaseLogList = new List<AS_PurchaseLog>();
	public int friendPointAdd;
	public int friendRequest;
	public int giftCount;
	public int newMailCount;
	public int AgeConfirm;
	public int TotalExpense;			// this month's purchases
	public int expenseWarning1, expenseWarning2, expenseWarning3;
	public int monthLoginCount;			// login days of the month already stamped
	public int newMonthLoginCount;		// login days of the month the server counts
	public int welcomeBackDayCount;
	public int welcomeBackDayCountNew;
	public bool isWelcomeBackPeriod;
	public int freeGacha;
	public bool dailyFirstGacha;
	public bool FirstBuyGoods;			// the one-time goods are bought
	public Dictionary<string, int> shopBuyCount = new Dictionary<string, int>();
	public Dictionary<string, int> shopBuyResetTime = new Dictionary<string, int>();
	public int giftExchangeTimeStamp;
	public Dictionary<int, MS_GiftExchangeData> giftExchangeDataList = new Dictionary<int, MS_GiftExchangeData>();
	public Dictionary<int, int> giftExchangeCountList = new Dictionary<int, int>();
	#endregion

	#region characters, parties, items
	public List<AS_CharData> charData = new List<AS_CharData>();
	public int CharUIDSelect;
	/// <summary>
	/// Holds twice MAX_SELECT entries.
	/// </summary>
	public int[] CharUIDsSelect = new int[AS_Define.MAX_SELECT * 2];
	public int charSortType = AS_Define.SORT_DEFAULT;
	/// <summary>
	/// One more than the max value, so the max itself is a valid index.
	/// </summary>
	public bool[] charFilterElement = NewFilter((int)AS_Element.MAX_ELE + 1);
	public bool[] charFilterType = NewFilter((int)AS_UnitType.MAX_TYPE + 1);
	public bool[] charFilterRace = NewFilter((int)AS_Race.MAX_RACE + 1);
	public Dictionary<int, bool> charGain = new Dictionary<int, bool>();
	public int charGainUploaded;
	public List<int> charLockData = new List<int>();
	public List<int> charLockDirty = new List<int>();
	public List<int> charUnlockDirty = new List<int>();
	public int charLockUploaded;
	public List<int> himts = new List<int>();	// menu hints on (AS_Define.UI_HIMTS_*)
	public List<int> validCharList = new List<int>();
	public Dictionary<int, int> charHeartList = new Dictionary<int, int>();		// sync group -> heart
	public Dictionary<int, int> charAddHeartList = new Dictionary<int, int>();
	public List<AS_EggDrop> newCharList = new List<AS_EggDrop>();
	public List<MS_WeaponData> weaponData = new List<MS_WeaponData>();
	public CharUpgradeBonusState charUpgradeBonus = CharUpgradeBonusState.None;
	public int rateUpElement;
	public float CharMoveSlotTime = 1.0f;	// seconds a battle slot is held before it moves

	public List<AS_PartyData> partyData = new List<AS_PartyData>();
	public int curParty;
	public int partyUploaded;
	public List<AS_AssistData> assistData = new List<AS_AssistData>();
	public AS_AssistData curAssist = null;
	public int assistLeaderSelect;

	public List<AS_ItemData> itemData = new List<AS_ItemData>();
	public List<AS_ItemData> exGachaTicket = new List<AS_ItemData>();
	public List<AS_ItemData> newItemList = new List<AS_ItemData>();
	public int[] itemCarryID = new int[AS_Define.MAX_BATTLE_ITEM_LIST];

	public List<AS_Gift> giftList = new List<AS_Gift>();
	public List<AS_Mail> mailList = new List<AS_Mail>();
	public List<AS_FriendData> friendData = new List<AS_FriendData>();
	public List<int> favFriendIdList = new List<int>();
	public int favFriendLimit;
	#endregion

	#region quests and battles
	public AS_NextScene nextScene = AS_NextScene.INIT;
	public int SelectQuest;
	public int LastQuest;
	public int buyQuestID;
	public int openMainChapter;
	public int liveQuestID;
	public Dictionary<int, int> questClearData = new Dictionary<int, int>();
	public List<int> questNewData = new List<int>();	// quests entered once: no longer new
	public List<AS_QuestInfo> eventList = new List<AS_QuestInfo>();
	public bool reloadEventList;
	public int tutorialState;
	public bool isBattleWin;
	public bool isFirstClear;
	public bool snapshotDecoded;

	public int playerChecksum1, enemyChecksum1, enemyChecksum2;
	public int checkNumber1;
	public List<int> checkNumber2 = new List<int>();
	public List<int> checkNumber3 = new List<int>();
	public List<int> checkNumber4 = new List<int>();
	public int dc1, dc2, dc3;
	public int turnCount, sectionTurnCount, continueCount;
	public int recordPlayerUID, liveDefaultPlayerUID;
	public float timePass;
	public int bossDamage;

	public int addMoney, addPlayerExp, addSoul;
	public int firstRewardCharID, firstRewardMagicStone, firstRewardExGachaTicketID, firstRewardExGachaTicketCount;
	public int rewardCharID, rewardItemID, rewardItemCount, rewardExGachaTicketID, rewardExGachaTicketCount;
	public int questExGachaTicketID, questExGachaTicketAdded;

	public int raidEventID, raidEventHelp;
	public int raidUID, ownerUID, energyUse;
	public int raidLevel, newRaidLevel, raidKillCount, raidQuestComplete, raidBossPoint, raidJoinBP, raidOwnerBP;
	public int newRaidQuestUID, newRaidBossHP, newRaidBossMaxHP, maxRaidBossShare;
	public AS_RaidBossInfo raidQuestInfo = new AS_RaidBossInfo();
	public int pointEventID, pointEventHelp;
	public int PointEventPoint, PointEventRank, PointEventGet, PointEventOverKill;

	public Dictionary<int, int> exploreCharUID = new Dictionary<int, int>();
	public Dictionary<int, MS_ExploreData> exploreMap = new Dictionary<int, MS_ExploreData>();
	public AS_AirShipData airshipData = new AS_AirShipData();
	public List<AS_AirShipWorldBossData> airShipBossList = new List<AS_AirShipWorldBossData>();
	#endregion

	#region options
	// the sound volumes are the device's, kept in PlayerPrefs as they are set
	public float mainVolume { get { return PlayerPrefs.GetFloat("mainVolume", 1f); } set { PlayerPrefs.SetFloat("mainVolume", value); } }
	public float bgmVolume { get { return PlayerPrefs.GetFloat("bgmVolume", 1f); } set { PlayerPrefs.SetFloat("bgmVolume", value); } }
	public float sfxVolume { get { return PlayerPrefs.GetFloat("sfxVolume", 1f); } set { PlayerPrefs.SetFloat("sfxVolume", value); } }
	public float voiceVolume { get { return PlayerPrefs.GetFloat("voiceVolume", 1f); } set { PlayerPrefs.SetFloat("voiceVolume", value); } }
	/// <summary>
	/// Unlike the volumes, these three are in SAVED_FIELDS and travel with the save file.
	/// </summary>
	public float dramaTextSpeed = 0.5f;
	public float dramaAutoTime = 0.5f;
	public float dramaAlpha = 1f;
	#endregion

	#region feature flags (the server's, ParseSystemEnabledFlag)
	public bool achievementEnabled, dailyAchievementEnabled, giftExchangeEnabled, giftExchangeEnabled2;
	public bool TicTacToeEnabled, newExploreEnabled, charHeartEnabled, charDramaEnabled, charWeaponEnabled;
	public bool smeltingEnabled, airshipEnabled, PlayerTitleEnabled, VIPEnabled, CharVoiceEnabled, GachaProbabilityUp;
	public bool abilityEnabled, battleSnapshotEnabled, buyQuestEnabled, exchangeTerrainSkillUIEnabled, inviteCodeEnabled;
	public bool keepLeaderSkillEnabled, newGachaEnabled, newQuestListEnabled, partyTeamLimitEnabled;
	public bool shopPartyTeamLimitEnabled, sectionKeepSkillEnabled, syncRateUIEnabled, syncRateUI2Enabled;
	public bool pushNotificationEnabled, haveMiniGameReward;
	#endregion

	#region runtime and debug flags
	public bool LoadFromCache, IconLoadFromCache;
	public bool socialNetworkInit, noticeFlag, purchaseLogChecked, tipsWait;
	public bool firstDownloadPatch, firstLoginAfterTutorial;
	public bool isDebugSkill, isDebugDamageNotFinalize, isDebugEditorDownloadAssetBundle, isDebugIPhoneAssetBundle;
	public bool isDebugNoHitSound, isDebugShowLoadFileLog, isDebugSkipLoadFileError, isShowBattleDebugPanel;
	#endregion
}
