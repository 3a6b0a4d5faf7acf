/*
 * Loads a table of welcome-back gifts from a JSON file under the persistent data path and can
 * write it back. One instance is kept across scenes, and Start calls LoadData. LoadData resets
 * state and runs a coroutine that reads the file, parses the root object and fills a 1-based gift
 * array. The loaded and notExist flags report the outcome. SaveData writes the current entries
 * using the short keys the parser also accepts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class AS_WelcomeBackGiftInfo {
	public AS_WelcomeBackGiftType	type;
	public int						number = 0;
	/// <summary>
	/// count defaults to 1 and is changed only when an entry has a "count" key.
	/// </summary>
	public int						count = 1;
}

public class AS_WelcomeBackGift {
	/// <summary>
	/// The array has 31 slots but slot 0 is never filled, so at most 30 days fit, stored at indices
	/// 1 through totalDay.
	/// </summary>
	public static readonly int MAX_INFO				= 31;
	public int							totalDay;
	public AS_WelcomeBackGiftInfo[]		gift = new AS_WelcomeBackGiftInfo[MAX_INFO];
}

public class AS_WelcomeBackGiftTable : MonoBehaviour {

	readonly string FILENAME = "/Data/AS_WelcomeBackGiftTable.json";

	public AS_WelcomeBackGift		welcomeBackGift = null;

	public string					md5 = "";
	public bool						loaded = false;
	public bool						notExist = false;

	static AS_WelcomeBackGiftTable instance;
	/// <summary>
	/// Finds an existing table in the scene, or creates a GameObject carrying one. Awake runs
	/// inside AddComponent before instance is assigned, so the new component registers itself and
	/// initialises.
	/// </summary>
	public static AS_WelcomeBackGiftTable Instance {
		get {
			if (instance == null) {
				instance = (AS_WelcomeBackGiftTable)FindObjectOfType(typeof (AS_WelcomeBackGiftTable));
				if (instance == null)
				{
					GameObject container = new GameObject();
					container.name = "WelcomeBackGiftTable";
					instance = (AS_WelcomeBackGiftTable)container.AddComponent(typeof(AS_WelcomeBackGiftTable));
				}
			}		
			return instance;
		}
	}
	
	void Awake(){
		// A second copy destroys its whole GameObject, so only the first instance keeps its data
		// and survives scene loads.
		if ((instance != null) && (instance != this)) {
			Destroy(gameObject);
		}
		else {
			DontDestroyOnLoad(gameObject);
			instance = this;
			Init();
		}
	}
	
	void Start(){
		LoadData();
	}

	void Init(){
		welcomeBackGift = new AS_WelcomeBackGift();
	}

	IEnumerator GetJSONUpdate() {

		string filePath = Application.persistentDataPath + FILENAME;
		string jsonString;

		if (Application.platform == RuntimePlatform.WindowsEditor) {
			yield return null;

			StreamReader reader = null;
			try {
				reader = File.OpenText(filePath);
			}
			catch (System.Exception e){
				AS_Log.Error("ERROR: Data parsing error. File:"+filePath);
				AS_Log.Error("Exception:" + e.ToString());
				// Leaving here skips the line that sets loaded, so a missing file leaves loaded
				// false and notExist true.
				notExist = true;
				yield break;
			}
			
			jsonString = reader.ReadToEnd();
			reader.Close();
			reader.Dispose();
		}
		else {
			filePath = "file://"+filePath;
			WWW www = new WWW(filePath);
			float elapsedTime = 0.0f;
			// Time.deltaTime is summed each frame, so the timeout follows scaled frame time. When
			// it runs out, the request is treated as failed by the check below.
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if (elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT)
					break;
				yield return null;
			}
			
			if (!www.isDone || !string.IsNullOrEmpty(www.error)){
				AS_Log.Error(string.Format("www fail!\n{0}", www.error));
				AS_Log.Error("ERROR: File not exist:"+filePath);
				notExist = true;
				yield break;
			}
			jsonString = www.text;
			if (AS_GlobalData.Instance.isDebugShowLoadFileLog) {
				AS_Log.Log("Elapased Time: "+elapsedTime+" to load: "+FILENAME);
			}
		}
		
		try {
			JSONObject rootObject = JSONObject.Parse(jsonString);
			if (rootObject != null) {
				ParseWelcomeBackGiftTable(rootObject);
			}
			else {
				notExist = true;
				AS_Log.Error("ERROR: Fail to parse JSON file:"+filePath);
			}
			
			rootObject = null;
		}
		catch (System.Exception e){
			AS_Log.Error("ERROR: Data parsing error. File:"+FILENAME);
			AS_Log.Error("Exception:" + e.ToString());
		}
		loaded = true;
		AS_Log.Log(">>> welcome back gift load, A size: "+ welcomeBackGift.totalDay);
	}
	
	public void ParseWelcomeBackGiftTable(JSONObject jsonObject) {
		
		foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
			if (string.Compare(kvp.Key, "md5", true) == 0) {
				md5 = kvp.Value.Str;
			}
			else if (string.Compare(kvp.Key, "welcomeBackGift", true) == 0) {
				if (kvp.Value.Type == JSONValueType.Array) {
					// Counting restarts at 0, so entries from an earlier load are overwritten
					// rather than appended. Slots beyond the new count keep their old objects but
					// fall outside 1..totalDay.
					welcomeBackGift.totalDay = 0;
					foreach (JSONValue info in kvp.Value.Array) {
						if (info.Type == JSONValueType.Object)
							ParseWelcomeBackGiftJSONObject(info.Obj, welcomeBackGift);
					}
				}
			}
		}
	}

	public void ParseWelcomeBackGiftJSONObject(JSONObject jsonObject, AS_WelcomeBackGift data) {

		// With 31 slots, totalDay 29 passes (30 < 31) and fills slot 30. At totalDay 30 the check
		// 31 >= 31 rejects each further entry.
		if (data.totalDay + 1 >= data.gift.Length) {
			AS_Log.Warning("AS_WelcomeBackGiftTable gift list exceeds "+(data.gift.Length - 1)+" entries, extra entry skipped");
			return;
		}
		data.totalDay++;
		data.gift[data.totalDay] = ParseInfoJSONObject(jsonObject);
	}

	public AS_WelcomeBackGiftInfo ParseInfoJSONObject(JSONObject jsonObject) {
	
		AS_WelcomeBackGiftInfo  info = new AS_WelcomeBackGiftInfo();
		
		// Keys match case-insensitively, and both short and long spellings are accepted. If an
		// object has several type keys, the last one read sets type and number. Numbers are
		// truncated to int.
		foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
			if ( (string.Compare(kvp.Key, "m", true) == 0) || (string.Compare(kvp.Key, "money", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.MONEY;
				info.number = (int)kvp.Value.Number;
			} 
			else if ( (string.Compare(kvp.Key, "f", true) == 0) || (string.Compare(kvp.Key, "friendPoint", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.FRIEND_POINT;
				info.number = (int)kvp.Value.Number;
			} 
			else if ( (string.Compare(kvp.Key, "s", true) == 0) || (string.Compare(kvp.Key, "magicStone", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.MAGIC_STONE;
				info.number = (int)kvp.Value.Number;
			} 
			else if ( (string.Compare(kvp.Key, "c", true) == 0) || (string.Compare(kvp.Key, "char", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.CHARACTER;
				info.number = (int)kvp.Value.Number;
			} 
			else if ( (string.Compare(kvp.Key, "i", true) == 0) || (string.Compare(kvp.Key, "item", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.ITEM;
				info.number = (int)kvp.Value.Number;
			} 
			else if ( (string.Compare(kvp.Key, "gacha", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.GACHA_TICKET;
				info.number = (int)kvp.Value.Number;
			}
			else if ( (string.Compare(kvp.Key, "stamina", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.STAMINA_TICKET;
				info.number = (int)kvp.Value.Number;
			}
			else if ( (string.Compare(kvp.Key, "continue", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.CONTINUE_TICKET;
				info.number = (int)kvp.Value.Number;
			}
			else if ( (string.Compare(kvp.Key, "energy", true) == 0) ||
			          (string.Compare(kvp.Key, "energyTicket", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.ENERGY_TICKET;
				info.number = (int)kvp.Value.Number;
			}
			else if ( (string.Compare(kvp.Key, "quest", true) == 0) ||
			          (string.Compare(kvp.Key, "questTicket", true) == 0) ) {
				info.type = AS_WelcomeBackGiftType.QUEST_TICKET;
				info.number = (int)kvp.Value.Number;
			}
			else if ( (string.Compare(kvp.Key, "count", true) == 0) ) {
				// count is independent of type, so it can come before or after the type key.
				info.count = (int)kvp.Value.Number;
			} 
			else if ( (string.Compare(kvp.Key, "gachaEx", true) == 0) || (string.Compare(kvp.Key, "exGacha", true) == 0)) {
				info.type = AS_WelcomeBackGiftType.GACHA_TICKET_EX;
				info.number = (int)kvp.Value.Number;
			}
		}
		
		return info;
	}
	public void LoadData() {
		// Reset runs first, so loaded is false while the coroutine is running. totalDay is
		// cleared, but the existing gift objects stay in the array.
		Reset();

		StartCoroutine(GetJSONUpdate());
	}

	public void Reset() {
		// welcomeBackGift stays null until Init runs from Awake.
		if (welcomeBackGift != null)
			welcomeBackGift.totalDay = 0;
		
		md5 = "";
		loaded = false;
		notExist = false;
	}

	public void SaveData() {
		
		string filePath = Application.persistentDataPath+FILENAME;
		JSONObject rootObject = new JSONObject();
		JSONArray welcomeBackGiftArray = new JSONArray();
		// Only slots 1..totalDay are written, matching how the loader fills them.
		for (int i = 1; i <= welcomeBackGift.totalDay; i++) {
			JSONObject    giftObj = new JSONObject();
			// A type with no matching case is written as an empty object, which reloads as a day
			// with default field values.
			switch(welcomeBackGift.gift[i].type) {
			case AS_WelcomeBackGiftType.MONEY:
				giftObj.Add("m", welcomeBackGift.gift[i].number);
				break;
			case AS_WelcomeBackGiftType.FRIEND_POINT:
				giftObj.Add("f", welcomeBackGift.gift[i].number);
				break;
			case AS_WelcomeBackGiftType.MAGIC_STONE:
				giftObj.Add("s", welcomeBackGift.gift[i].number);
				break;
			case AS_WelcomeBackGiftType.CHARACTER:
				giftObj.Add("c", welcomeBackGift.gift[i].number);
				// count is written only for CHARACTER and ITEM; other types reload with the
				// default count of 1.
				giftObj.Add("count", welcomeBackGift.gift[i].count);
				break;
			case AS_WelcomeBackGiftType.ITEM:
				giftObj.Add("i", welcomeBackGift.gift[i].number);
				giftObj.Add("count", welcomeBackGift.gift[i].count);
				break;
			case AS_WelcomeBackGiftType.GACHA_TICKET:
				giftObj.Add("gacha", welcomeBackGift.gift[i].number);				
				break;
			case AS_WelcomeBackGiftType.STAMINA_TICKET:
				giftObj.Add("stamina", welcomeBackGift.gift[i].number);				
				break;
			case AS_WelcomeBackGiftType.CONTINUE_TICKET:
				giftObj.Add("continue", welcomeBackGift.gift[i].number);				
				break;
			case AS_WelcomeBackGiftType.GACHA_TICKET_EX:
				giftObj.Add("gachaEx", welcomeBackGift.gift[i].number);					
				break;
			case AS_WelcomeBackGiftType.ENERGY_TICKET:
				giftObj.Add("energy", welcomeBackGift.gift[i].number);					
				break;
			case AS_WelcomeBackGiftType.QUEST_TICKET:
				giftObj.Add("quest", welcomeBackGift.gift[i].number);					
				break;
			}
			welcomeBackGiftArray.Add(giftObj);
		}
		rootObject["md5"] = md5;
		rootObject["welcomeBackGift"] = welcomeBackGiftArray;

		File.WriteAllText (filePath, rootObject.ToTabString());
	}	
}
