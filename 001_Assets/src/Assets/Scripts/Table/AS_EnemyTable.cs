/*
 * Loads enemy definitions from JSON into dictionaries held by one persistent singleton component,
 * and serves them by character ID and level. LoadData clears the maps and starts WaitDataAndStart.
 * That coroutine waits frame by frame until the character, level and hit-drop tables are loaded
 * and tips are not waiting. It then runs either the packed loader, which reads one combined JSON,
 * or the raw loader, which reads one JSON file per character. Both loaders feed ParseEnemyTable,
 * which fills four maps keyed by character ID times 1000 plus a level or type ID. Each loader then
 * links every enemy that names a drop or action type to the matching entries, and sets loaded
 * last.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Boomlagoon.JSON;

public class AS_EnemyTable : MonoBehaviour {

	private static AS_EnemyTable instance;
	/// <summary>
	/// Lazily returns the live instance. It first searches the scene, and only if none is found
	/// creates a GameObject named EnemyTable with a new component. Adding the component runs Awake,
	/// which registers the instance and calls Init, so the maps exist before the getter returns.
	/// </summary>
	public static AS_EnemyTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AS_EnemyTable)FindObjectOfType(typeof(AS_EnemyTable));
				if (instance == null)
				{
					GameObject go = new GameObject();
					go.name = "EnemyTable";
					instance = (AS_EnemyTable)go.AddComponent(typeof(AS_EnemyTable));
				}
			}

			return instance;
		}
	}

	/// <summary>
	/// Multiplier that packs two IDs into one int key: character 12 with level 5 gives 12005.
	/// Levels and type IDs must stay below 1000, or they spill into the next character's keys.
	/// </summary>
	private const int CHAR_ID_KEY_OFFSET = 1000;
	/// <summary>
	/// Keyed by GetKey(charID, level). The three maps below are keyed by charID * 1000 + typeID
	/// from the "deadDrop" and "action" sections, and are only read during linking.
	/// </summary>
	public Dictionary<int, AS_EnemyDefine> enemyMap;
	public Dictionary<int, AS_DeadDropDefine> deadDropMap;
	public Dictionary<int, List<AS_ActionRate>> actionRateMap;
	public Dictionary<int, List<AS_ActionCount>> actionCountMap;

	/// <summary>
	/// False from Reset until a loader has finished parsing and linking; it is set true even when
	/// files failed to load.
	/// </summary>
	public bool loaded = false;

	/// <summary>
	/// Fallbacks used during linking when a referenced type is missing; the same instance is handed
	/// to every such enemy.
	/// </summary>
	AS_DeadDropDefine emptyDeadDrop = new AS_DeadDropDefine();
	List<AS_ActionRate> emptyActionArray = new List<AS_ActionRate>();

	//json load
	string debugFileName = "";

	// ================================================================================
	//
	// Public Interface
	//
	// ================================================================================
	void Awake () {
		// A second copy destroys its whole GameObject. The survivor persists across scene loads
		// and creates empty maps, which Reset and the parsers need before they can run.
		if (instance != null && instance != this) {
			Destroy( this.gameObject );
			return;
		}
		DontDestroyOnLoad( this.gameObject );
		instance = this;
		Init ();
	}

	void Start () {
 	}

	void Init() {
		enemyMap = new Dictionary<int, AS_EnemyDefine>();
		deadDropMap = new Dictionary<int, AS_DeadDropDefine>();
		actionRateMap = new Dictionary<int, List<AS_ActionRate>>();
		actionCountMap = new Dictionary<int, List<AS_ActionCount>>();
	}

	//
	// Key:	characterID * 1000 + level
	//
	int GetKey(int charID, int level) {
		// Example: charID 7, level 30 gives 7030.
		return charID * CHAR_ID_KEY_OFFSET + level;
	}

	/// <summary>
	/// When the key is absent, this logs an error and returns null, so callers must handle null.
	/// </summary>
	public AS_EnemyDefine GetEnemyDefine( int charID, int level ) {
		AS_EnemyDefine def = null;
		int key = GetKey(charID, level);

		if (!enemyMap.TryGetValue(key, out def)) {
			AS_Log.Error("ERROR: Fail to get AS_EnemyDefine CharID:" + charID + ", level:" + level);
		}

		return def;
	}


	// ================================================================================
	//
	//  Parse
	//
	// ================================================================================
	IEnumerator GetPackJSONUpdate() {
		// Loads the single combined file and parses every character from it.
		AS_Tracer tracer = new AS_Tracer("AS_EnemyTable.GetPackJSONUpdate");
		// prepare file
		string path;
		string fileTitle = "AS_AllEnemyDefine";
		string text = "";
		// The downloaded bundle under persistentDataPath is tried only when
		// AS_Unity4FileCheckerClass.CheckFile returns false for it. It is also skipped in an
		// editor run with isDebugEditorDownloadAssetBundle off.
		if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + fileTitle + ".unity3d")
			|| ( !AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)) ))
		{
			string url = Application.persistentDataPath + "/GameData/" + fileTitle + ".unity3d";
			if(File.Exists(url)) {
				url = "file://" + url;   //load local
				WWW globalItemTable = new WWW( url );
				
				yield return( globalItemTable );
				if( globalItemTable.assetBundle != null )
				{
					// The bundle's main asset is taken as a TextAsset. Unload(false) releases the
					// bundle but keeps the instantiated copy whose text was already read.
					TextAsset data = (TextAsset)Instantiate(globalItemTable.assetBundle.mainAsset);
					text = data.text;
					globalItemTable.assetBundle.Unload(false);
					AS_Log.Log(">>> " + fileTitle + " load asset bundle");
				}
				
				globalItemTable.Dispose();
			}
		}
		// When no downloaded text was read, this falls back to the TextAsset in Resources at
		// GameData/AS_AllEnemyDefine. The streaming-assets path below is only written to the log.
		if (text == "")
		{
			path = Application.streamingAssetsPath + "/1/" + fileTitle + ".unity3d";
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				path = Application.streamingAssetsPath + "/2/" + fileTitle + ".unity3d";

			AS_Log.Log("Load: url:" + path);
			
			object obj = Resources.Load("GameData/" + fileTitle);
			if (obj != null) {
				TextAsset txtAsset = (TextAsset)obj;
				if (txtAsset != null)
					text = txtAsset.text;
			}
		}

		// If parsing yields no root, the error is logged as an invalid file.
		JSONObject root = JSONObject.Parse(text);
		if (root != null)
		{
			// A parse exception is logged and swallowed. Entries added before it stay in the maps,
			// and linking still runs on them.
			try {
				ParseAllEnemyTable(root);
			}
			catch (System.Exception ex) {
				AS_Log.Error("Error AS_EnemyTable: " + ex.ToString());
			}
		}
		else
			AS_Log.Error("Invalid file: " + fileTitle);
		//dispose.
		root = null;


		// connect related table
		foreach(KeyValuePair<int, AS_EnemyDefine> i in enemyMap)
		{// <Key, Value>

			// Linking resolves type references after all sections are parsed. Example: enemy ID 12
			// with deadDropType 3 looks up key 12003 in deadDropMap. An enemy with an inline drop
			// keeps deadDropType 0 and is left as it is.
			if (i.Value.deadDropType > 0)
			{
				int key = i.Value.ID * CHAR_ID_KEY_OFFSET + i.Value.deadDropType;
				if (!deadDropMap.TryGetValue (key, out i.Value.deadDrop)) {
					i.Value.deadDrop = emptyDeadDrop;
				}
			}
			// One actionType selects both the rate list and the count list under the same key. A
			// missing rate list becomes the shared empty list.
			if (i.Value.actionType > 0)
			{
				int key = i.Value.ID * CHAR_ID_KEY_OFFSET + i.Value.actionType;
				if (!actionRateMap.TryGetValue (key, out i.Value.actionArray)) {
					i.Value.actionArray = emptyActionArray;
				}
				if (!actionCountMap.TryGetValue (key, out i.Value.actionCountArray)) {
					// Unlike the rate list, a missing count list stays null, so readers must
					// null-check actionCountArray.
					i.Value.actionCountArray = null;
				}
			}
		}// <Key, Value>

		tracer.Exit();
		tracer = null;

		// Set only after linking, so a waiter that checks loaded sees linked definitions.
		loaded = true;
	}

	/// <summary>
	/// Reads one JSON file per character in the character table's key order, yielding a frame after
	/// each file. A file that fails to open, load or parse is skipped, and the loop goes on to the
	/// next character.
	/// </summary>
	IEnumerator GetRawJSONUpdate() {
		using(SortedDictionary<int, AS_CharacterDefine>.Enumerator enumerator = AS_CharacterTable.Instance.GetCharacterTable().GetEnumerator()) {
			while (enumerator.MoveNext()) {
				KeyValuePair<int, AS_CharacterDefine> each = enumerator.Current;
				int characterID = each.Key;
				if (characterID <= 0)
					continue;
				
				// Example: character 37 maps to AS_Enemy0037Define.json under
				// Application.dataPath/asdata/Enemy.
				string fileTitle = "AS_Enemy" + string.Format("{0:D4}", characterID) + "Define";

				float timeStart = 0.0f;
				string text = "";
				string path = Application.dataPath + "/asdata/Enemy/" + fileTitle + ".json";
				
				if (Application.platform == RuntimePlatform.WindowsEditor)
				{
					// On the Windows editor the file is read synchronously after one frame yield.
					// If it cannot be opened, that character is skipped.
					yield return null;

					StreamReader streamReader = null;
					try
					{
						streamReader = File.OpenText(path);
					}
					catch (System.Exception)
					{
						continue;
					}
					
					text = streamReader.ReadToEnd();
					streamReader.Close();
					streamReader.Dispose();
					
				}
				else//browser, android
				{
					if (Application.platform != RuntimePlatform.Android)
						path = "file://" + path;
					
					WWW www = new WWW (path);
					
					// Polls once per frame and adds up Time.deltaTime. When the sum reaches
					// AS_Define.DEFAULT_READ_TIMEOUT the loop stops, and the not-done check below
					// skips the file.
					while (!www.isDone)
					{
						timeStart += Time.deltaTime;
						if (timeStart < AS_Define.DEFAULT_READ_TIMEOUT)
						{
							
							yield return null;
						}
						else
						{
							break;
						}
					}
					
					if (!www.isDone || !string.IsNullOrEmpty(www.error))
					{
						// With isDebugSkipLoadFileError set the failure is silent, but the file is
						// skipped either way.
						if (!AS_GlobalData.Instance.isDebugSkipLoadFileError)
							AS_Log.Warning(string.Format("www fail!\n{0}", www.error));
						continue;
					}
					
					text = www.text;
					
					if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
						AS_Log.Log("Elapased Time: "+timeStart+" to load "+path);
				}
				
				// Parse errors are caught per file, so one bad file does not stop the other
				// characters from loading.
				try {
					JSONObject root = JSONObject.Parse(text);
					if (root != null)
						ParseEnemyTable (characterID, root);
					else
						AS_Log.Error("Invalid file: " + fileTitle);
					//dispose
					root = null;
				}
				catch (System.Exception ex)
				{
					AS_Log.Error("AS_EnemyTable: " + ex.ToString());
				}
				
				yield return null;
			}
		}// foreach
		
		// connect related table
		
		foreach(KeyValuePair<int, AS_EnemyDefine> i in enemyMap)
		{// <Key, Value>
			
			// This is the same type linking as in the packed loader: a missing drop gets the
			// shared empty drop, missing rates the empty list, and missing counts null.
			if (i.Value.deadDropType > 0)
			{
				int key = i.Value.ID * CHAR_ID_KEY_OFFSET + i.Value.deadDropType;
				if (!deadDropMap.TryGetValue (key, out i.Value.deadDrop)) {
					i.Value.deadDrop = emptyDeadDrop;
				}
			}
			if (i.Value.actionType > 0)
			{
				int key = i.Value.ID * CHAR_ID_KEY_OFFSET + i.Value.actionType;
				if (!actionRateMap.TryGetValue (key, out i.Value.actionArray)) {
					i.Value.actionArray = emptyActionArray;
				}
				if (!actionCountMap.TryGetValue (key, out i.Value.actionCountArray)) {
					i.Value.actionCountArray = null;
				}
			}
		}// <Key, Value>
		
		loaded = true;
	}

	/// <summary>
	/// Top-level keys are character IDs as strings. A non-numeric key makes Convert.ToInt32 throw,
	/// which ends the loop and is caught by the caller. IDs of zero or less, and values that are
	/// not objects, are skipped.
	/// </summary>
	void ParseAllEnemyTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> item in jsonObject)
		{
				int characterID = System.Convert.ToInt32(item.Key);
				if (characterID <= 0)
					continue;
				
				if (item.Value.Type == JSONValueType.Object) {
					ParseEnemyTable(characterID, item.Value.Obj);
				}
		}
	}

	/// <summary>
	/// Section names match case-insensitively, and unknown keys are ignored. Order within the file
	/// does not matter, because type references are resolved only after every section is parsed.
	/// </summary>
	void ParseEnemyTable(int ID, JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> item in jsonObject)
		{
			if (string.Compare (item.Key, "enemy", true) == 0)
			{
				//enemy
				// Array
				if (item.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue each in item.Value.Array)
					{
						if (each.Type == JSONValueType.Object)
						{
							ParseEnemyJSONObject(ID, each.Obj);
						}
					}
				}
			}
			else if (string.Compare (item.Key, "deadDrop", true) == 0)
			{
				// Object: typeID: DeadDropDefine
				if (item.Value.Type == JSONValueType.Object)
				{
					ParseAllDeadDropJSONObject( ID, item.Value.Obj );
				}
			}
			else if (string.Compare (item.Key, "action", true) == 0)
			{
				// Object: typeID: ActionRate
				if (item.Value.Type == JSONValueType.Object)
				{
					ParseAllActionJSONObject( ID, item.Value.Obj );
				}
			}
		}
	}

	/// <summary>
	/// Builds one level entry for character ID. Scale defaults to 1.0 when absent, and level to 0.
	/// </summary>
	void ParseEnemyJSONObject(int ID, JSONObject jsonObject)
	{
		AS_EnemyDefine define = new AS_EnemyDefine();

		define.ID = ID;
		define.scale = 1.0f;

		foreach (KeyValuePair<string, JSONValue> item in jsonObject)
		{
			if      (string.Compare (item.Key, "level", true) == 0)
			{
				//level
				define.level = (int)item.Value.Number;
			}
			else if (string.Compare (item.Key, "scale", true) == 0)
			{
				//scale
				define.scale = (float)item.Value.Number;
			}
			else if (string.Compare (item.Key, "hp", true) == 0)
			{
				//hp
				define.hp = (int)item.Value.Number;
			}
			else if (string.Compare (item.Key, "atk", true) == 0)
			{
				//atk
				define.atk = (int)item.Value.Number;
			}
			else if (string.Compare (item.Key, "def", true) == 0)
			{
				//def
				define.def = (int)item.Value.Number;
			}
			else if (string.Compare (item.Key, "hel", true) == 0)
			{
				//hel
				define.hel = (int)item.Value.Number;
			}
			else if (string.Compare (item.Key, "overKill", true) == 0)
			{
				//overKill
				define.overKill = (int)item.Value.Number;
			}
			else if (string.Compare (item.Key, "overkillDrop", true) == 0)
			{
				//overkill dropper count
				define.overKillDrop = (int)item.Value.Number;
			}
			// HitDrop
			else if (string.Compare (item.Key, "hitDrop", true) == 0)
			{
				//dropper table
				// Int: typeID
				if (item.Value.Type == JSONValueType.Number)
				{
					// A numeric hitDrop or sparkDrop is resolved at once from AS_HitDropTable,
					// which is why WaitDataAndStart waits for that table to load.
					define.hitDropType = (int)item.Value.Number;
					define.hitDrop = AS_HitDropTable.Instance.GetHitDropDefine(define.hitDropType);
				}
				// Object: HitDropDefine
				else
				{
					define.hitDrop = new AS_HitDropDefine();
					AS_HitDropTable.Instance.ParseHitDropJSONObject (item.Value.Obj, define.hitDrop);
				}
			}
			else if (string.Compare (item.Key, "sparkDrop", true) == 0)
			{
				//dropper table
				// Int: typeID
				if (item.Value.Type == JSONValueType.Number)
				{
					define.sparkDropType = (int)item.Value.Number;
					define.sparkDrop = AS_HitDropTable.Instance.GetSparkDropDefine(define.sparkDropType);
				}
				// Object: SparkDropDefine
				else
				{
					define.sparkDrop = new AS_SparkDropDefine();
					AS_HitDropTable.Instance.ParseSparkDropJSONObject (item.Value.Obj, define.sparkDrop);
				}
			}
			// DeadDrop
			else if (string.Compare (item.Key, "deadDrop", true) == 0)
			{
				//dropper table
				// Int: typeID
				if (item.Value.Type == JSONValueType.Number)
				{
					// Only the type ID is stored here. The "deadDrop" section of the same file may
					// come later, so resolution waits for the linking pass.
					define.deadDropType = (int)item.Value.Number;
				}
				// Object: DeadDropDefine
				else
				{
					define.deadDrop = new AS_DeadDropDefine();
					ParseDeadDropJSONObject (item.Value.Obj, define.deadDrop);
				}
			}
			else if (string.Compare (item.Key, "action", true) == 0)
			{
				//action
				// Int: typeID
				if (item.Value.Type == JSONValueType.Number)
				{
					define.actionType = (int)item.Value.Number;
				}
				// Array: ActionRate
				else if (item.Value.Type == JSONValueType.Array)
				{
					// An inline action array is used directly. actionType stays 0, so linking
					// leaves this list in place.
					define.actionArray = ParseActionArrayJSONObject (item.Value.Array);
				}
			}
			//
			// Etc
			//
			else if (string.Compare (item.Key, "elite", true) == 0)
			{
				define.elite = (int)item.Value.Number;
			}
		}

		// With level absent the key is charID * 1000; for example, ID 5 gives 5000, which is still
		// accepted. Only a non-positive result is rejected.
		int key = GetKey(define.ID, define.level);
		if (key > 0)
		{
			try {
				// Dictionary.Add throws on a duplicate key. The first definition is kept, and both
				// the new and old character and level are logged.
				enemyMap.Add( key, define );
			}
			catch (System.Exception ex) {
				AS_Log.Error("ERROR: ParseEnemyJSONObject : file: " + debugFileName + " CharID:" + define.ID + ", level:" + define.level + " Exception:" + ex.ToString());

				AS_EnemyDefine old = null;
				if (enemyMap.TryGetValue(key, out old)) {
					AS_Log.Error("ERROR: previous enemy with the key: " + key + " CharID:" + old.ID + " level:" + old.level);
				}
			}
		}
		else
		{
			AS_Log.Error("ERROR: ParseEnemyJSONObject: file: " + debugFileName + " Invalid Key: ID:" + define.ID + ", level:" + define.level);
		}
	}

	/// <summary>
	/// Fills the rates and IDs of one drop. Missing keys keep the object's existing values.
	/// </summary>
	void ParseDeadDropJSONObject(JSONObject jsonObject, AS_DeadDropDefine drop)
	{
		foreach (KeyValuePair<string, JSONValue> each in jsonObject)
		{
			if      (string.Compare (each.Key, "itemRate", true) == 0) {
				drop.itemRate = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "treasureRate", true) == 0) {
				drop.treasureRate = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "eggRate", true) == 0) {
				drop.eggRate = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "treasureID", true) == 0) {
				drop.treasureID = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "eggID", true) == 0) {
				drop.eggID = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "eggLevel", true) == 0) {
				drop.eggLevel = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "eggSync", true) == 0) {
				drop.eggSync = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "itemID", true) == 0) {
				drop.itemID = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "itemCount", true) == 0) {
				drop.itemCount = (int)each.Value.Number;
			}
		}

		// Builds cumulative thresholds, so rateTable must hold at least three entries. Example:
		// item 0.2, treasure 0.3 and egg 0.1 give [0.2, 0.5, 0.6].
		drop.rateTable[0] = drop.itemRate;
		drop.rateTable[1] = drop.rateTable[0] + drop.treasureRate;
		drop.rateTable[2] = drop.rateTable[1] + drop.eggRate;
	}

	/// <summary>
	/// "hp" is an alias for hpUnder, and "cooldown" for cooldownAction. Nested spawn and speech
	/// objects are parsed into new instances.
	/// </summary>
	void ParseActionRateJSONObject(JSONObject jsonObject, AS_ActionRate actionRate)
	{
		foreach (KeyValuePair<string, JSONValue> each in jsonObject)
		{
			if      (string.Compare (each.Key, "id", true) == 0) {
				actionRate.actionID = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "hpAbove", true) == 0) {
				actionRate.triggerHPAbove = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "hpUnder", true) == 0 || string.Compare (each.Key, "hp", true) == 0 ) {
				actionRate.triggerHPUnder = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "rate", true) == 0) {
				actionRate.triggerRate = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "skill", true) == 0) {
				actionRate.skillID = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "charge", true) == 0) {
				actionRate.charge = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "terrainState", true) == 0) {
				actionRate.terrainStateID = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "cooldown", true) == 0 || string.Compare (each.Key, "cooldownAction", true) == 0) {
				actionRate.cooldownActionCount = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "cooldownTurn", true) == 0) {
				actionRate.cooldownTurnCount = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "sectionMax", true) == 0) {
				actionRate.sectionMax = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "startTurn", true) == 0) {
				actionRate.startTurn = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "startAliveTurn", true) == 0) {
				actionRate.startAliveTurn = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "move", true) == 0) {
				actionRate.move = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "next", true) == 0) {
				actionRate.next = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "label", true) == 0) {
				actionRate.label = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "spawn", true) == 0) {
				actionRate.spawn = new AS_EnemySpawn();
				ParseEnemySpawnJSONObject(each.Value.Obj, actionRate.spawn);
			}
			else if (string.Compare (each.Key, "speechBefore", true) == 0) {
				actionRate.speechBefore = new AS_BattleSpeech();
				ParseBattleSpeechJSONObject(each.Value.Obj, actionRate.speechBefore);
			}
			else if (string.Compare (each.Key, "speechAfter", true) == 0) {
				actionRate.speechAfter = new AS_BattleSpeech();
				ParseBattleSpeechJSONObject(each.Value.Obj, actionRate.speechAfter);
			}
		}
	}

	void ParseBattleSpeechJSONObject(JSONObject jsonObject, AS_BattleSpeech speech)
	{
		foreach (KeyValuePair<string, JSONValue> each in jsonObject)
		{
			if      (string.Compare (each.Key, "id", true) == 0) {
				speech.id = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "bubble", true) == 0) {
				speech.bubbleType = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "timeWait", true) == 0) {
				speech.timeWait = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "aniName", true) == 0) {
				speech.aniName = each.Value.Str;
			}
			else if (string.Compare(each.Key, "particleName", true) == 0) {
				speech.particleName = each.Value.Str;
			}
			else if (string.Compare(each.Key, "particleOffset", true) == 0) {
				// The offset is applied only when the array yields exactly three numbers;
				// otherwise particleOffset is left unchanged.
				List<float> offset = new List<float>(3);
				JSONHelper.JSONArrayToList(each.Value.Array, offset);
				if (offset.Count == 3) {
					speech.particleOffset.x = offset[0];
					speech.particleOffset.y = offset[1];
					speech.particleOffset.z = offset[2];
				}
			}
		}
	}


	/// <summary>
	/// "pos" may be one number or an array. Each value is appended to posList, so repeated keys add
	/// up.
	/// </summary>
	void ParseEnemySpawnJSONObject(JSONObject jsonObject, AS_EnemySpawn spawn)
	{
		foreach (KeyValuePair<string, JSONValue> each in jsonObject)
		{
			if      (string.Compare (each.Key, "id", true) == 0) {
				spawn.charID = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "level", true) == 0) {
				spawn.charLevel = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "pos", true) == 0) {
				// Array
				if (each.Value.Type == JSONValueType.Array) {
					foreach (JSONValue p in each.Value.Array) {
						spawn.posList.Add( (int)p.Number );
					}
				}
				// Int
				else {
					spawn.posList.Add( (int)each.Value.Number );
				}
			}
		}

		//Key
		spawn.enemyConfig.ID = spawn.charID;
		// Copied after the loop, so the id and level keys may appear in any order.
		spawn.enemyConfig.level = spawn.charLevel;
	}

	/// <summary>
	/// A uid is given only to object entries, in order. Example: [obj, 5, obj] gives uids 0 and 1.
	/// </summary>
	List<AS_ActionRate> ParseActionArrayJSONObject(JSONArray jsonArray)
	{
		List<AS_ActionRate> actionArray = new List<AS_ActionRate> ();
		int uid = 0;
		foreach (JSONValue item in jsonArray)
		{
			if (item.Type == JSONValueType.Object)
			{
				AS_ActionRate actionRate = new AS_ActionRate();
				ParseActionRateJSONObject(item.Obj, actionRate);
				actionRate.uid = uid;
				uid++;
				actionArray.Add(actionRate);
			}
		}
		return actionArray;
	}

	void ParseActionCountJSONObject(JSONObject jsonObject, AS_ActionCount actionCount)
	{
		foreach (KeyValuePair<string, JSONValue> each in jsonObject)
		{
			if (string.Compare (each.Key, "count", true) == 0) {
				actionCount.count = (int)each.Value.Number;
			}
			else if (string.Compare (each.Key, "hpAbove", true) == 0) {
				actionCount.triggerHPAbove = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "hpUnder", true) == 0) {
				actionCount.triggerHPUnder = (float)each.Value.Number;
			}
			else if (string.Compare (each.Key, "rate", true) == 0) {
				actionCount.triggerRate = (float)each.Value.Number;
			}
		}
	}

	/// <summary>
	/// Builds a count list the same way as the rate list, but without uids.
	/// </summary>
	List<AS_ActionCount> ParseActionCountArrayJSONObject(JSONArray jsonArray)
	{
		List<AS_ActionCount> actionArray = new List<AS_ActionCount> ();
		foreach (JSONValue item in jsonArray)
		{
			if (item.Type == JSONValueType.Object)
			{
				AS_ActionCount actionCount = new AS_ActionCount();
				ParseActionCountJSONObject(item.Obj, actionCount);
				actionArray.Add(actionCount);
			}
		}
		return actionArray;
	}

	/// <summary>
	/// Keys are drop type IDs, stored under charID * 1000 + typeID. On a duplicate, the first entry
	/// is kept and an error is logged.
	/// </summary>
	void ParseAllDeadDropJSONObject(int charID, JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> each in jsonObject)
		{
			// Object
			if (each.Value.Type == JSONValueType.Object)
			{
				// Key
				int typeID = System.Convert.ToInt32 (each.Key);

				AS_DeadDropDefine drop = new AS_DeadDropDefine();
				ParseDeadDropJSONObject(each.Value.Obj, drop);
				try {
					deadDropMap.Add( charID * CHAR_ID_KEY_OFFSET + typeID, drop);
				}
				catch (System.Exception ex) {
					AS_Log.Error("ERROR: ParseAllDeadDropJSONObject : charID:" + charID + " typeID: " + typeID + ", Exception:" + ex.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Each type object may hold an "action" array, an "actionCount" array, both or neither. Both
	/// are stored under the same key, so linking finds them through one actionType.
	/// </summary>
	void ParseAllActionJSONObject(int charID, JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> each in jsonObject)
		{
			// Object
			if (each.Value.Type == JSONValueType.Object)
			{
				// Key
				int typeID = System.Convert.ToInt32 (each.Key);

				JSONValue item;

				//actionRate
				item = each.Value.Obj.GetValue("action");
				if (item != null && item.Type == JSONValueType.Array) {
					List<AS_ActionRate> actionArray = ParseActionArrayJSONObject(item.Array);
					try {
						actionRateMap.Add( charID * CHAR_ID_KEY_OFFSET + typeID, actionArray);
					}
					catch (System.Exception ex) {
						AS_Log.Error("ERROR: ParseAllActionJSONObject action: " + (charID * CHAR_ID_KEY_OFFSET + typeID) + ", Exception:" + ex.ToString());
					}
				}

				//actionCount
				item = each.Value.Obj.GetValue("actionCount");
				if (item != null) if (item.Type == JSONValueType.Array) {
					List<AS_ActionCount> actionArray = ParseActionCountArrayJSONObject(item.Array);
					try {
						actionCountMap.Add( charID * CHAR_ID_KEY_OFFSET + typeID, actionArray);
					}
					catch (System.Exception ex) {
						AS_Log.Error("ERROR: ParseAllActionJSONObject actionCount: " + (charID * CHAR_ID_KEY_OFFSET + typeID) + ", Exception:" + ex.ToString());
					}
				}
			}
		}
	}

	/// <summary>
	/// Each check yields one frame and starts over from the character table, so loading begins only
	/// when all four conditions hold at once.
	/// </summary>
	IEnumerator WaitDataAndStart()
	{
		AS_Log.Warning("AS_EnemyTable: Wait...");

		for (;;)
		{
			if (!AS_CharacterTable.Instance.loaded)
			{
				yield return null;
				continue;
			}
			if (!AS_LevelTable.Instance.loaded)
			{
				yield return null;
				continue;
			}
			if (!AS_HitDropTable.Instance.loaded)
			{
				yield return null;
				continue;
			}
			if (AS_GlobalData.Instance.tipsWait)
			{
				yield return null;
				continue;
			}
			break;
		}

		AS_Log.Warning("AS_EnemyTable: Start load");
		// An editor run with isDebugEditorDownloadAssetBundle off reads the raw per-character
		// files; every other case reads the packed file.
		if (!(!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)) )
			StartCoroutine(GetPackJSONUpdate());
		else		
			StartCoroutine(GetRawJSONUpdate());
	}

	/// <summary>
	/// Reset runs first, so loaded stays false and the maps are empty until the chosen loader
	/// finishes.
	/// </summary>
	public void LoadData() {
		Reset ();

		StartCoroutine(WaitDataAndStart ());
	}

	//reset
	public void Reset()
	{
		// Requires Init to have created the maps. Enemies already handed out keep their
		// definitions; only the maps are emptied.
		loaded = false;
		enemyMap.Clear ();
		deadDropMap.Clear ();
		actionRateMap.Clear ();
		actionCountMap.Clear ();
	}

	//
	// Developer 
	public void Reload() {
		// The maps are cleared before the collection, so old definitions no longer referenced here
		// can be reclaimed before new ones are parsed.
		Reset();
		
		System.GC.Collect();
		
		LoadData();
	}
}
