/*
 * Keeps one persistent component holding a quest's setup read from JSON: background, music,
 * reward, drop, sections of enemies and terrain states, raid values and stat growth. LoadData
 * fills it from a streaming-assets file through the GetJSONUpdate coroutine. LoadJSONFile fills it
 * from a file on disk and may first decrypt the text with AS_Protect. Both paths call Reset before
 * parsing, because ParsePredictionJSONObject only overwrites the keys it finds and appends
 * sections to the existing list.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

[Serializable()]
public class AS_QuestPrediction : MonoBehaviour
{
	/// <summary>
	/// Returns the cached instance, else one found in the scene, else a new GameObject named
	/// QuestPrediction with this component added. AddComponent runs Awake at once, so the new
	/// object is already persisted and reset when it is returned.
	/// </summary>
	public static AS_QuestPrediction Instance
	{
		get{
			if(instance == null){
				instance = (AS_QuestPrediction)FindObjectOfType(typeof(AS_QuestPrediction));
				
				if(instance == null){
					var go = new GameObject();
					go.name = "QuestPrediction";
					instance = (AS_QuestPrediction)go.AddComponent(typeof(AS_QuestPrediction));
				}
			}
			return instance;
		}
	}
	
	private static AS_QuestPrediction instance;			
	
	private readonly string FILENAME = "/Data/AS_QuestPrediction.json";
	public static string PREDICTION_SAVE = "/AS_TempData1.dat";
	
	/// <summary>
	/// Reset sets this to false. It becomes true once parsing finishes, and GetJSONUpdate also sets
	/// it after reading the text. Callers poll it after LoadData.
	/// </summary>
	public bool loaded = false;
	public bool isSnapshot = false;
	
	public int ID = 0;
	public int BGID = 0;
	public string BGM = "";
	public string bossBGM = "";
	public int exBossBGM = 0;
	public int finishDrama = 0;
	public int maxSection = 0;
	
	public AS_QuestReward reward;
	public AS_QuestDrop drop;	
	public List<AS_QuestSection> sectionList = new List<AS_QuestSection>();
	
	public bool noCont = false;
	public bool noItem = false;
	public int battleTimeLimit = 0;
	
	public bool isSpFull = false;
	public int boss = 0;
	public int ownerUID = 0;
	public int raidUID = 0;
	public int raidQuestLevel = 0;
	public int raidBossHP = 0;
	public int raidBossMaxHP = 0;
	public int raidBattleCount = 0;
	public int bossCharID = 0;
	
	public AS_EnemyStatGrowth enemyGrowth = new AS_EnemyStatGrowth();
	public AS_EnemyStatGrowth bossGrowth = new AS_EnemyStatGrowth();
	public int timestamp = 0;
	public int checkNumber1 = 0;
	
	/// <summary>
	/// LoadJSONFile passes these to AS_Protect when isDecode is false. On a scene object, values
	/// set in the Inspector replace these initializers.
	/// </summary>
	public string SAVE_KEY = "REPLACE_WITH_32_CHAR_SAVE_KEY___";
	public string SAVE_IV = "REPLACE_SAVE_IV_";
	
	/// <summary>
	/// A second instance, for example from a scene that contains one, destroys its own GameObject
	/// so that only the first stays. The first survives scene loads and starts with an empty
	/// section list and cleared fields.
	/// </summary>
	void Awake()
	{
		if(instance != null && instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
			
			Init();	
			Reset();
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	private void Init()
	{
		sectionList = new List<AS_QuestSection>();
	}
	
	/// <summary>
	/// Get JSON through WWW, giving up when the read timeout is reached.
	/// </summary>
	/// <returns>The JSON update.</returns>
	IEnumerator GetJSONUpdate()
	{
		string path = Application.streamingAssetsPath + this.FILENAME;
		if(Application.platform != RuntimePlatform.Android){
			path = "file://" + path;
		}
		WWW www = new WWW(path);
		// Time.deltaTime is added once per frame. When the sum reaches
		// AS_Define.DEFAULT_READ_TIMEOUT, the loop stops waiting and the request is handled as
		// failed below.
		float elapsedTime = 0f;
		while(!www.isDone){
			elapsedTime += Time.deltaTime;
			if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT)
				break;
			yield return null;
		}
		
		
		// A timed-out request (isDone still false) and a request with error text both land here.
		// Then loaded stays false and fields keep the values Reset gave them in LoadData.
		if (www.isDone == false || string.IsNullOrEmpty(www.error) == false ) {
			AS_Log.Error(string.Format("www fail!\n{0}", www.error));
		}else {
			var downloadedJsonString = www.text;
			AS_Log.Log("Elapased Time: " + elapsedTime);
			
			// A parse exception is logged and not rethrown, and loaded is still set afterwards.
			// IsValid tells whether the parsed fields are usable.
			try{
				var jobj = JSONObject.Parse(downloadedJsonString);
				if(jobj!=null){
					ParsePredictionJSONObject(jobj);		
				}else{
					AS_Log.Error("ERROR: Fail to parse JSON file:" + path);
				}
				jobj = null;
			}catch(Exception e){
				AS_Log.Error("ERROR: Data parsing error. File:" + this.FILENAME);
				AS_Log.Error("Exception:" + e.ToString());
			}
			
			loaded = true;
		}		
	}
	
	/// <summary>
	/// Walks each key of the top-level object and compares it case-insensitively, so "ID" and "id"
	/// both set ID. Unknown keys are skipped. Missing keys leave current values in place, which is
	/// why both load paths call Reset first.
	/// </summary>
	public void ParsePredictionJSONObject(JSONObject jsonObject){
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			
			if(string.Compare(pair.Key, "id", true) == 0){
				// JSON numbers come as doubles, and the cast truncates toward zero, so 12.9
				// becomes 12 and -1.5 becomes -1. The same holds for every int field below.
				ID = (int)pair.Value.Number; 
				
			}else if(string.Compare(pair.Key, "timestamp", true) == 0){
				timestamp = (int)pair.Value.Number;
						
			}else if(string.Compare(pair.Key, "checkNumber1", true) == 0){
				checkNumber1 = (int)pair.Value.Number;
						
			}else if(string.Compare(pair.Key, "bg", true) == 0){
				BGID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "BGM", true) == 0){
				BGM = pair.Value.Str;
			}else if(string.Compare(pair.Key, "bossBGM", true) == 0){
				bossBGM = pair.Value.Str;
			}else if(string.Compare(pair.Key, "exBossBGM", true) == 0){
				exBossBGM = (int)pair.Value.Number;	
			}else if(string.Compare(pair.Key, "finishDrama", true) == 0){
				finishDrama = (int)pair.Value.Number;
						
			}else if(string.Compare(pair.Key, "maxSection", true) == 0){
				maxSection = (int)pair.Value.Number;
						
			}else if(string.Compare(pair.Key, "reward", true) == 0){
				// A value that is not an object, such as null or a number, still replaces reward
				// with a default AS_QuestReward. Once this key is present, reward is not null.
				if(pair.Value.Type == JSONValueType.Object)
					reward = ParseRewardJSONObject(pair.Value.Obj);		
				else
					reward = new AS_QuestReward();
							
			}else if(string.Compare(pair.Key, "drop", true) == 0){
				if(pair.Value.Type == JSONValueType.Object)
					drop = ParseQuestDropJSONObject(pair.Value.Obj);		
				else
					drop = new AS_QuestDrop();
						
			}else if(string.Compare(pair.Key, "section", true) == 0){
				// Each object in the array becomes one AS_QuestSection appended to sectionList.
				// Entries that are not objects are skipped, so the list can be shorter than the
				// array.
				if(pair.Value.Type == JSONValueType.Array){
					foreach(JSONValue section in pair.Value.Array){
						if(section.Type == JSONValueType.Object){
							sectionList.Add(ParseSectionJSONObject(section.Obj));
						}
					}
				}
			
			}else if(string.Compare(pair.Key, "noCont", true) == 0){
				// Any number above zero gives true: 1 or 0.5 give true, while 0 and -1 give false.
				noCont = (pair.Value.Number>0?true:false);
				
			}else if(string.Compare(pair.Key, "noItem", true) == 0){
				noItem = (pair.Value.Number>0?true:false);
			
			}else if(string.Compare(pair.Key, "battleTimeLimit", true) == 0){
				battleTimeLimit = (int)pair.Value.Number;			
			
			}else if(string.Compare(pair.Key, "spFull", true) == 0){
				// Unlike noCont, the value is truncated first and then compared with zero: 0.5
				// becomes 0 and gives false, while -1 gives true.
				isSpFull = (((int)pair.Value.Number==0)?false:true);
				
			}else if(string.Compare(pair.Key, "boss", true) == 0){
				boss = (int)pair.Value.Number;
				
			}else if(string.Compare(pair.Key, "ownerUID", true) == 0){
				ownerUID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "raidUID", true) == 0){
				raidUID = (int)pair.Value.Number;
					
			}else if(string.Compare(pair.Key, "raidQuestLevel", true) == 0){
				raidQuestLevel = (int)pair.Value.Number;
					
			}else if(string.Compare(pair.Key, "raidBossHP", true) == 0){
				raidBossHP = (int)pair.Value.Number;
					
			}else if(string.Compare(pair.Key, "raidBossMaxHP", true) == 0){
				raidBossMaxHP = (int)pair.Value.Number;
					
			}else if(string.Compare(pair.Key, "raidBattleCount", true) == 0){
				raidBattleCount = (int)pair.Value.Number;
				
			}else if(string.Compare(pair.Key, "bossCharID", true) == 0){
				bossCharID = (int)pair.Value.Number;
				
			}else if(string.Compare(pair.Key, "enemyGrowth", true) == 0){
				if(pair.Value.Type == JSONValueType.Object){
					ParseEnemyGrowthJSONObject(pair.Value.Obj);
				}else{
					enemyGrowth.Reset();
				}
				
			}else if(string.Compare(pair.Key, "bossGrowth", true) == 0){
				if(pair.Value.Type == JSONValueType.Object){
					ParseBossGrowthJSONObject(pair.Value.Obj);
				}else{
					bossGrowth.Reset();
				}
			}				
		}		
			
		loaded = true;
	}
	
	/// <summary>
	/// Builds a new reward from the object's keys: rexp goes to rankExp and exp to charExp. Fields
	/// without a key keep their AS_QuestReward defaults.
	/// </summary>
	private AS_QuestReward ParseRewardJSONObject(JSONObject jsonObject){
		AS_QuestReward aObj = new AS_QuestReward();
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			if(string.Compare(pair.Key, "money", true) == 0){
				aObj.money = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "soul", true) == 0){
				aObj.soul = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "rexp", true) == 0){
				aObj.rankExp = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "exp", true) == 0){
				aObj.charExp = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "itemID", true) == 0){
				aObj.itemID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "itemCount", true) == 0){
				aObj.itemCount = (int)pair.Value.Number;
			}		
		}
		return aObj;
	}
	
	private AS_QuestDrop ParseQuestDropJSONObject(JSONObject jsonObject){
		AS_QuestDrop aObj = new AS_QuestDrop();
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			if(string.Compare(pair.Key, "money", true) == 0){
				aObj.money = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "soul", true) == 0){
				aObj.soul = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "exp", true) == 0){
				aObj.exp = (int)pair.Value.Number;
			}		
		}
		return aObj;
	}
	
	private AS_DeadDropResult ParseDeadDropJSONObject(JSONObject jsonObject){
		AS_DeadDropResult aObj = new AS_DeadDropResult();
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			if(string.Compare(pair.Key, "treasure", true) == 0){
				aObj.treasure = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "eggID", true) == 0){
				aObj.eggID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "eggLevel", true) == 0){
				aObj.eggLevel = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "eggSync", true) == 0){
				aObj.eggSync = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "itemID", true) == 0){
				aObj.itemID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "itemCount", true) == 0){
				aObj.itemCount = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "point", true) == 0){
				aObj.point = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "exGachaTicketID", true) == 0){
				aObj.exGachaTicketID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "overkillID", true) == 0){
				aObj.overkillID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "deadDropID", true) == 0){
				aObj.deadDropID = (int)pair.Value.Number;
			}
		}
		return aObj;
	}
	
	private AS_EnemyConfig ParseEnemyConfigJSONObject(JSONObject jsonObject){
		AS_EnemyConfig aObj = new AS_EnemyConfig();
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			if(string.Compare(pair.Key, "id", true) == 0){
				aObj.ID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "level", true) == 0){
				aObj.level = (int)pair.Value.Number;
				
			}else if(string.Compare(pair.Key, "deadDrop", true) == 0){
				aObj.deadDrop = ParseDeadDropJSONObject(pair.Value.Obj);
								
			}else if(string.Compare(pair.Key, "overkillDrop", true) == 0){
				aObj.overkillDrop = ParseDeadDropJSONObject(pair.Value.Obj);
							
			}else if(string.Compare(pair.Key, "motherCharID", true) == 0){
				aObj.motherCharID = (int)pair.Value.Number;		
					
			}else if(string.Compare(pair.Key, "pos", true) == 0){
				aObj.pos = (int)pair.Value.Number;	
			}
		}
		
		// Returns null unless the parsed ID is positive. A missing id, 0 or -3 all give null, and
		// ParseSectionJSONObject then leaves that enemy out.
		if(aObj.ID>0)
			return aObj;
		else
			return null;
	}
	
	
	/// <summary>
	/// Same rule as for enemies: a launcher whose ID is not positive comes back null and is
	/// skipped. repeat is true for any value that truncates to non-zero, e.g. 2 or -1.
	/// </summary>
	private AS_TerrainStateLauncher ParseTerrainStateLauncherJSONObject(JSONObject jsonObject){
		AS_TerrainStateLauncher aObj = new AS_TerrainStateLauncher();
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			if(string.Compare(pair.Key, "id", true) == 0){
				aObj.ID = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "startTurn", true) == 0){
				aObj.startTurn = (int)pair.Value.Number;
			}else if(string.Compare(pair.Key, "repeat", true) == 0){
				aObj.isRepeat = (((int)pair.Value.Number==0)?false:true);		
			}else if(string.Compare(pair.Key, "coolDown", true) == 0){
				aObj.coolDown = (int)pair.Value.Number;		
			}
		}
		
		if(aObj.ID>0)
			return aObj;
		else
			return null;
	}
	
	/// <summary>
	/// Fills a new section from its enemy and terrainState arrays, keeping array order and ignoring
	/// any other key. Non-object entries and entries whose parser returned null are skipped. The
	/// Add calls rely on a new AS_QuestSection having non-null enemyList and terrainStateLauncher.
	/// </summary>
	private AS_QuestSection ParseSectionJSONObject(JSONObject jsonObject){
		AS_QuestSection sectionObj = new AS_QuestSection();	
		
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			if(string.Compare(pair.Key, "enemy", true) == 0){
				if(pair.Value.Type == JSONValueType.Array){
					foreach(JSONValue value in pair.Value.Array){
						if(value.Type == JSONValueType.Object){
						
							AS_EnemyConfig enemyObj = ParseEnemyConfigJSONObject(value.Obj);
							if(enemyObj!=null)
								sectionObj.enemyList.Add(enemyObj);
						}
					}
				}
				
			}else if(string.Compare(pair.Key, "terrainState", true) == 0){
				if(pair.Value.Type == JSONValueType.Array){
					foreach(JSONValue value in pair.Value.Array){
						if(value.Type == JSONValueType.Object){
						
							AS_TerrainStateLauncher stateObj = ParseTerrainStateLauncherJSONObject(value.Obj);
							if(stateObj!=null)
								sectionObj.terrainStateLauncher.Add(stateObj);
						}
					}
				}
				
			}
		}
		
		return sectionObj;
	}
	
	private void ParseEnemyGrowthJSONObject(JSONObject jsonObject){
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			
			if(string.Compare(pair.Key, "hp", true) == 0){
				enemyGrowth.hp = (int)pair.Value.Number; 				
			}else if(string.Compare(pair.Key, "atk", true) == 0){
				enemyGrowth.atk = (int)pair.Value.Number; 				
			}else if(string.Compare(pair.Key, "def", true) == 0){
				enemyGrowth.def = (int)pair.Value.Number; 			
			}
		}
	}
	
	private void ParseBossGrowthJSONObject(JSONObject jsonObject){
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject){
			
			if(string.Compare(pair.Key, "hp", true) == 0){
				bossGrowth.hp = (int)pair.Value.Number; 				
			}else if(string.Compare(pair.Key, "atk", true) == 0){
				bossGrowth.atk = (int)pair.Value.Number; 				
			}else if(string.Compare(pair.Key, "def", true) == 0){
				bossGrowth.def = (int)pair.Value.Number; 			
			}
		}
	}

	/// <summary>
	/// Returns every quest field to its empty value and resets both growth objects. sectionList is
	/// cleared in place rather than replaced. IsValid then fails until a load fills ID and
	/// maxSection.
	/// </summary>
	public void Reset(){
		loaded = false;
		isSnapshot = false;
		
		ID = 0;
		BGID = 0;
		BGM = "";
		bossBGM = "";
		exBossBGM = 0;
		finishDrama = 0;
		maxSection = 0;
		reward = null;
		drop = null;
		sectionList.Clear();
		
		noCont = false;
		noItem = false;
		battleTimeLimit = 0;
		
		isSpFull = false;
		boss = 0;
		ownerUID = 0;
		raidUID = 0;
		raidQuestLevel = 0;
		raidBossHP = 0;
		raidBossMaxHP = 0;
		raidBattleCount = 0;
		bossCharID = 0;	
		
		enemyGrowth.Reset();
		bossGrowth.Reset();
		
		timestamp = 0;
		checkNumber1 = 0;
	}
	
	/// <summary>
	/// Clears state, then reads the file over later frames. Fields are filled only when the
	/// coroutine ends, so callers poll loaded rather than reading right after this returns.
	/// </summary>
	public void LoadData(){
		Reset ();
		StartCoroutine(GetJSONUpdate());
	}
	
	/// <summary>
	/// Reads a file from any path within this call. When isDecode is false the text is decrypted
	/// with SAVE_KEY and SAVE_IV first; when true it is parsed as is. A file that cannot be opened
	/// is logged, and the object stays reset with loaded false.
	/// </summary>
	public void LoadJSONFile(string path, bool isDecode){		
		
		Debug.LogWarning("Load save data file:" + path);
		
		Reset();
		
		StreamReader reader = null;
		try{		
			reader = File.OpenText(path);			
		}catch(Exception e){
			Debug.LogError("ERROR: Load file Fail:" + path);
			
			DebugConsole.Log("ERROR: Load file Fail:" + path);	
			DebugConsole.Log("Exception:" + e.ToString());
			
			return;
		}
		
		var encryptedJsonString = reader.ReadToEnd();
		reader.Close();
		reader.Dispose();
		
		String clearDecString = "";
		
		if(!isDecode){
			AS_Protect.SetKey(SAVE_KEY);
			AS_Protect.SetIV(SAVE_IV);
			AS_Protect.keySize = 256;
			AS_Protect.blockSize = 128;
			clearDecString = AS_Protect.DecryptRJ256(encryptedJsonString);
		}else{
			clearDecString = encryptedJsonString;
		}
		
		
		try{
			JSONObject jobj = null;
			// If decryption gave an empty string, or its text did not parse to an object, the raw
			// file text is parsed instead. So a plain JSON file still loads when isDecode is
			// false.
			if(clearDecString!="")
				jobj = JSONObject.Parse(clearDecString);
			if(jobj == null)
				jobj = JSONObject.Parse(encryptedJsonString);
			if(jobj!=null){
				ParsePredictionJSONObject(jobj);	
				loaded = true;
			}else{
				Debug.LogError("ERROR: Fail to load save file: " + path);	
			}
		}catch(Exception e){
			// The exception is logged and not rethrown. loaded keeps the false value from Reset
			// unless ParsePredictionJSONObject had already finished.
			Debug.LogError("Exception : Fail to load save file : " + path + "Exception:" + e.ToString());
		}
		
	}
	
	
	/// <summary>
	/// Needs a non-zero ID and a positive maxSection. ID 7 with maxSection 3 passes; ID 7 with
	/// maxSection 0, or ID 0, fails. sectionList itself is not checked.
	/// </summary>
	public bool IsValid(){
		if(ID==0 || maxSection<=0)
			return false;
		return true;
	}
	
}
