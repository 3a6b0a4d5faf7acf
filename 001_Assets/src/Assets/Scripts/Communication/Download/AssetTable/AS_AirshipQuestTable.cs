/*
 * Describes airship quests and loads them into a persistent singleton table. AS_AirshipQuestTable
 * reads JSON from a downloaded asset bundle or from the Resources copy and builds one
 * AS_AirShipQuestDefine per entry. Each quest parses its own time windows, explore pool and map
 * points into the smaller define classes. GetEndTime uses those time windows, shifted by the
 * server time offset, to report how long the quest stays open. Lookups go through Find once loaded
 * is true.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

/// <summary>
/// One availability window of a quest; GetEndTime does not check a condition whose string is null
/// or empty, or a week of -1.
/// </summary>
public class AS_AirShipQuestTimeDefine
{
	public string startTime;
	public string endTime;
	
	public string startHour;
	public string endHour;
	
	/// <summary>
	/// Compared with DayOfWeek, so 0 is Sunday through 6 for Saturday; -1 allows any day.
	/// </summary>
	public int	week = -1;

	public void ParseJSONObject(JSONObject jsonObject)
	{
		// Keys match case-insensitively and unknown keys are ignored; the other ParseJSONObject
		// methods in this file follow the same rule.
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{ 
			if(string.Compare(pair.Key, "startTime", true) == 0)
			{
				startTime = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "endTime", true) == 0)
			{
				endTime = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "startHour", true) == 0)
			{
				startHour = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "endHour", true) == 0)
			{
				endHour = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "week", true) == 0)
			{
				week = (int)pair.Value.Number;
			}
		}
	}
}

public class AS_AirShipQuestPointExploreDefine
{
	public int			id = 0;
	public AS_Gift		gift = null;

	public string		BG = "";
	public string		BGM = "";
	public int			enemy = 0;
	/// <summary>
	/// Only the first four values of a rate array are copied; missing ones stay 0 and extra ones
	/// are dropped.
	/// </summary>
	public float[]		rate = new float[4];
	
	public void ParseJSONObject(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{ 
			if(string.Compare(pair.Key, "enemy", true) == 0)
			{
				// The enemy key holds a nested object that carries this explore entry's
				// background, music, enemy and rates.
				foreach(KeyValuePair<string, JSONValue> pair1 in pair.Value.Obj)
				{ 
					if(string.Compare(pair1.Key, "bg", true) == 0)
					{
						BG = pair1.Value.Str;
					}
					else if(string.Compare(pair1.Key, "bgm", true) == 0)
					{
						BGM = pair1.Value.Str;
					}
					else if(string.Compare(pair1.Key, "enemy", true) == 0)
					{
						enemy = (int)pair1.Value.Number;
					}
					else if(string.Compare(pair1.Key, "rate", true) == 0)
					{
						if(pair1.Value.Type == JSONValueType.Array)
						{
							for(int i=0; i<pair1.Value.Array.Length && i<rate.Length; i++)
								rate[i] = (float)pair1.Value.Array[i].Number;
						}
					}
				}
			}
			else if(string.Compare(pair.Key, "reward", true) == 0)
			{
				// A new gift is created for each reward key and filled by the shared gift parser
				// in AS_GlobalData.
				gift = new AS_Gift();
				AS_GlobalData.Instance.ParseGiftJSONObject(pair.Value.Obj, gift);
			}
		}
	}
}

public class AS_AirShipQuestPointDefine
{
	public int id = 0;
	public Vector3 pos = new Vector3();
	public int exp = 0;
	
	public string		BG = "";
	public string		BGM = "";
	public int			enemy = 0;
	public float[]		rate = new float[4];
	public bool			random = false;
	public List<int>	nextPoint = new List<int>();

	public void ParseJSONObject(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{ 
			if(string.Compare(pair.Key, "id", true) == 0)
			{
				id = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "pos", true) == 0)
			{
				// Takes x and y from the first two elements, so the array needs at least two; z is
				// always 0.
				if(pair.Value.Type == JSONValueType.Array) 
					pos.Set((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, 0f);
			}
			else if(string.Compare(pair.Key, "exp", true) == 0)
			{
				exp = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "bg", true) == 0)
			{
				BG = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "bgm", true) == 0)
			{
				BGM = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "enemy", true) == 0)
			{
				enemy = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "random", true) == 0)
			{
				// Any nonzero number counts as true.
				random = (pair.Value.Number == 0 ? false : true);
			}
			else if(string.Compare(pair.Key, "rate", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					for(int i=0; i<pair.Value.Array.Length && i<rate.Length; i++)
						rate[i] = (float)pair.Value.Array[i].Number;
				}
			}
			else if(string.Compare(pair.Key, "nextPoint", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					// Clearing first means a repeated nextPoint key replaces the list instead of
					// appending to it.
					nextPoint.Clear();
					foreach(JSONValue jValue in pair.Value.Array)
						nextPoint.Add((int)jValue.Number);
				}
			}
		}
	}
}

public class AS_AirShipQuestDefine
{
	public int id = 0;
	public int nameID = 0;
	public int icon = 0;
	
	public int world = 0;
	public int chapter = 0;
	
	public int type = 0;
	public int stamina = 0;
	public int flightMiles = 0;
	
	public int	ticketID = 0;
	public int	ticketCount = 0;
	
	public int	depend = 0;
	public string BG = "";
	public string BGM = "";
	
	public int groupNameID = 0;
	public int groupIcon = 0;
	
	/// <summary>
	/// Windows read by GetEndTime; when the list is empty it returns -1.
	/// </summary>
	public List<AS_AirShipQuestTimeDefine>				timeList = new List<AS_AirShipQuestTimeDefine>();
	public List<AS_AirShipQuestPointExploreDefine>		explorePool = new List<AS_AirShipQuestPointExploreDefine>();
	public Dictionary<int, AS_AirShipQuestPointDefine>	pointList = new Dictionary<int, AS_AirShipQuestPointDefine>();

	public void ParseJSONObject(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{ 
			if(string.Compare(pair.Key, "id", true) == 0)
			{
				id = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "nameID", true) == 0)
			{
				nameID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "icon", true) == 0)
			{
				icon = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "groupNameID", true) == 0)
			{
				groupNameID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "groupIcon", true) == 0)
			{
				groupIcon = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "world", true) == 0)
			{
				world = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "chapter", true) == 0)
			{
				chapter = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "type", true) == 0)
			{
				type = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "stamina", true) == 0)
			{
				stamina = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "flightMiles", true) == 0)
			{
				flightMiles = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "ticketID", true) == 0)
			{
				ticketID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "ticketCount", true) == 0)
			{
				ticketCount = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "depend", true) == 0)
			{
				depend = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "bg", true) == 0)
			{
				BG = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "bgm", true) == 0)
			{
				BGM = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "time", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					timeList.Clear();
					foreach(JSONValue jValue in pair.Value.Array)
					{
						AS_AirShipQuestTimeDefine time = new AS_AirShipQuestTimeDefine();
						time.ParseJSONObject(jValue.Obj);
						timeList.Add(time);
					}
				}
			}
			else if(string.Compare(pair.Key, "pool", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					explorePool.Clear();
					foreach(JSONValue jValue in pair.Value.Array)
					{
						AS_AirShipQuestPointExploreDefine point = new AS_AirShipQuestPointExploreDefine();
						point.ParseJSONObject(jValue.Obj);
						explorePool.Add(point);
					}
				}
			}
			else if(string.Compare(pair.Key, "point", true) == 0)
			{
				// The JSON keys of this object are ignored and each point is stored under its own
				// id. A repeated id makes Add throw, and because the table calls this method
				// outside its own try, the error reaches the coroutine's catch and no further
				// quests are parsed.
				if(pair.Value.Type == JSONValueType.Object)
				{
					pointList.Clear();
					foreach(KeyValuePair<string, JSONValue> pair1 in pair.Value.Obj)
					{
						AS_AirShipQuestPointDefine point = new AS_AirShipQuestPointDefine();
						point.ParseJSONObject(pair1.Value.Obj);
						pointList.Add(point.id, point);
					}
				}
			}
		}
	}
	
	// return -1 表示持續進行中
	public int GetEndTime()
	{
		// Keeps the smallest count of seconds until a currently open window closes. A window is
		// skipped when any of its set conditions says it has not started or has already ended. Its
		// end date, the end of its weekday and its end hour each offer a candidate. For example,
		// at 22:30:00 on a matching weekday, the week check gives 86400 - 81000 = 5400 and an
		// endHour of 23:0:0 gives 82800 - 81000 = 1800, so 1800 is kept.
		int timeMin = -1;

		// Local time moved back by serverTSOffset seconds; every comparison below uses this
		// adjusted clock.
		DateTime CurTime = DateTime.Now -  TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		for(int i=0; i<timeList.Count; ++i) {
			AS_AirShipQuestTimeDefine t = timeList[i];
			DateTime time;
			if(!string.IsNullOrEmpty(t.startTime)) {
				// Dates are day first, then month, then a four-digit year; the single letters
				// allow fields without leading zeros.
				DateTime.TryParseExact(t.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out time);
				if(CurTime < time)	// 還沒開啟
					continue;
			}
			if(!string.IsNullOrEmpty(t.endTime)) {
				DateTime.TryParseExact(t.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out time);
				if(CurTime > time)	// 已經關閉
					continue;
				int deltaTime = (int)(time - CurTime).TotalSeconds;
				if(deltaTime < timeMin || timeMin == -1)
					timeMin = deltaTime;
			}
			if(t.week >= 0) {
				if(t.week != (int)CurTime.DayOfWeek)
					continue;
				// Seconds left until midnight, when the matching weekday ends.
				int deltaTime = 86400 - (CurTime.Hour * 60 * 60 + CurTime.Minute * 60 + CurTime.Second);
				if(deltaTime < timeMin || timeMin == -1)
					timeMin = deltaTime;
			}
			
			if(!string.IsNullOrEmpty(t.startHour)) {
				DateTime.TryParseExact(t.startHour, "H:m:s", null, System.Globalization.DateTimeStyles.None, out time);
				// Both times are turned into seconds since midnight, so only the time of day is
				// compared, whatever the date.
				int time1 = time.Hour * 60 * 60 + time.Minute * 60 + time.Second;
				int time2 = CurTime.Hour * 60 * 60 + CurTime.Minute * 60 + CurTime.Second;
				if(time2 < time1)	// 還沒開啟
					continue;
			}
			if(!string.IsNullOrEmpty(t.endHour)) {
				DateTime.TryParseExact(t.endHour, "H:m:s", null, System.Globalization.DateTimeStyles.None, out time);
				int time1 = time.Hour * 60 * 60 + time.Minute * 60 + time.Second;
				int time2 = CurTime.Hour * 60 * 60 + CurTime.Minute * 60 + CurTime.Second;
				if(time2 > time1)	// 已經關閉
					continue;
				if(time1 - time2 < timeMin || timeMin == -1)
					timeMin = time1 - time2;
			}
		}
		return timeMin;
	}
}

public class AS_AirshipQuestTable : MonoBehaviour
{
	/// <summary>
	/// Names both the bundle file under persistentDataPath/GameData and the Resources asset, so
	/// both must use this exact spelling.
	/// </summary>
	readonly string NAME = "AS_AirshipQuestTable";
	/// <summary>
	/// Set to true even after a parse error, so it signals that loading ended, not that any data
	/// exists.
	/// </summary>
	public bool loaded = false;
	
	public Dictionary<int, AS_AirShipQuestDefine> dataMap;
	
	static AS_AirshipQuestTable instance = null;
	void Awake()
	{
		// Only the first instance survives and persists across scene loads; later copies are
		// destroyed without running Init.
		if (instance == null) 
		{
			instance = this;
			DontDestroyOnLoad(gameObject);		// 加入DontDestroyOnLoad行為，所以Prefab一樣需要
			Init();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	public static AS_AirshipQuestTable Instance() 
	{
		return instance;
	}
	
	void Init()
	{
		dataMap = new Dictionary<int, AS_AirShipQuestDefine>();
	}
	
	void Start() 
	{
		LoadData();
	}
    
	// Update is called once per frame
	void Update() {
	
	}
	
	public void Reset()
	{
		dataMap.Clear();
		loaded = false;
	}
	
	public void Reload()
	{
		Reset();
		System.GC.Collect();
		LoadData();
	}
	
	public void LoadData()
	{
		// Clearing first keeps a reload from mixing old and new quests, and it holds loaded false
		// until the coroutine finishes.
		Reset();
		StartCoroutine(GetJSONUpdate());
	}
	
	IEnumerator GetJSONUpdate()
	{
		string data = "";
		// Devices always try the downloaded bundle first; the editor does so only when the debug
		// flag is set.
		if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle ||
			 (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
		{
			string path = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if(File.Exists(path))
			{
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
					path = "file:///" + path;}
				else {
					path = "file://" + path;}					
				WWW www = new WWW(path);
				yield return www;
				if(www.assetBundle != null)
				{
					// The text is copied out before Unload(false), which frees the bundle but
					// keeps objects already loaded from it.
					TextAsset textAsset = (TextAsset) Instantiate(www.assetBundle.mainAsset);
					data = textAsset.text;
					www.assetBundle.Unload(false);
					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				www.Dispose();
			}
		}

		// No usable bundle text was found, so the copy shipped in Resources is used.
		if(data == "")
		{
			TextAsset textAsset = (TextAsset)Resources.Load("GameData/" + NAME);
			if(textAsset != null)
			{
				data = textAsset.text;
			}
		}
		
		try
		{
			JSONObject jsonObject = JSONObject.Parse(data);
			
			if(jsonObject != null)
			{
				ParseJSONObject(jsonObject);
			}
			else
			{
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
		}
		catch(Exception e)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + e.ToString());
		}
		
		loaded = true;
	}
	
	void ParseJSONObject(JSONObject JObj)
	{
		JSONValue jsonValue;
		
		jsonValue = JObj.GetValue("airshipQuest");
		if(jsonValue != null && jsonValue.Type == JSONValueType.Object)
		{
			// Entry keys are not checked as integers here; each quest is keyed by its own id
			// field, and a repeated id keeps the first entry.
			foreach(KeyValuePair<string, JSONValue> pair in jsonValue.Obj)
			{
				AS_AirShipQuestDefine data = new AS_AirShipQuestDefine();
				data.ParseJSONObject(pair.Value.Obj);
				try {
					if(!dataMap.ContainsKey(data.id))
						dataMap.Add(data.id, data);
				}
				catch (Exception e) {
					AS_Log.Error("AirshipQuestTable Add ID " + data.id + " Exception:" + e.ToString());
				}
			}
		}
	}
	
	public AS_AirShipQuestDefine Find(int id)
	{
		// Returns null for an unknown id, and also before loading has filled the map.
		AS_AirShipQuestDefine data = null;
		if(dataMap.TryGetValue(id, out data))
			return data;
		else
			return data;
	}
}
