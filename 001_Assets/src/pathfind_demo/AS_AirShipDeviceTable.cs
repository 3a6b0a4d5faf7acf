/*
 * Loads the airship device definitions into a persistent singleton. Awake keeps the first instance
 * alive across scenes and destroys any later copies. Start calls LoadData, which clears the map
 * and runs the GetJSONUpdate coroutine. That coroutine reads an asset bundle from persistent
 * storage outside the editor, falls back to the Resources folder, parses the "device" object into
 * dataMap by id and finally sets loaded. Each device holds four character rates and a per-level
 * list of stats.
 */
using System ;
using System.IO ;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

//---------------------------------------
//--	AS_AirShipDeviceTable
//---------------------------------------

public class AS_AirShipDeviceStat {
	public int	level = 0;
	public AS_LevelStat stat;
	
	public void ParseJSONObject(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> p in jsonObject) {
			if (string.Compare(p.Key, "level", true) == 0) {
				this.level = (int)p.Value.Number;
			}
		}
		// The same JSON object that supplied the level is passed on, and the stat reads its own
		// keys from it.
		stat.ParseJSONObject(jsonObject);
	}
}

public class AS_AirShipDeviceDefine {
	public int	ID;
	public int	type;
	public List<AS_AirShipDeviceStat>	statTable = new List<AS_AirShipDeviceStat>();
	/// <summary>
	/// There are four slots, and missing entries become zero, so [0.5, 1] gives 0.5, 1, 0, 0.
	/// </summary>
	public float[] charRate = new float[4];
	
	public void ParseJSONObject(JSONObject jsonObject) {
		foreach (KeyValuePair<string, JSONValue> p in jsonObject) {
			if (string.Compare(p.Key, "type", true) == 0) {
				type = (int)p.Value.Number;
			}
			else if (string.Compare(p.Key, "name", true) == 0) {
			}
			else if (string.Compare(p.Key, "charRate", true) == 0) {
				if (p.Value.Type == JSONValueType.Array){
					int len = p.Value.Array.Length;
					charRate[0] = (len > 0)? (float)p.Value.Array[0].Number : 0f;
					charRate[1] = (len > 1)? (float)p.Value.Array[1].Number : 0f;
					charRate[2] = (len > 2)? (float)p.Value.Array[2].Number : 0f;
					charRate[3] = (len > 3)? (float)p.Value.Array[3].Number : 0f;
				}
			}
			else if (string.Compare(p.Key, "state", true) == 0) {
				if (p.Value.Type == JSONValueType.Array) {
					// The "state" array holds one stat entry per level. Non-object elements are
					// skipped.
					statTable.Clear();
					foreach (JSONValue v in p.Value.Array) {
						if (v.Type == JSONValueType.Object) {
							AS_AirShipDeviceStat stat = new AS_AirShipDeviceStat();
							stat.ParseJSONObject(v.Obj);
							statTable.Add(stat);
						}
					}
				}
			}
		}
	}
}

public class AS_AirShipDeviceTable : MonoBehaviour {

	public Dictionary<int, AS_AirShipDeviceDefine> dataMap;

	static private AS_AirShipDeviceTable instance = null;
	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
			Init();
		} else {
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// This returns null until some instance has run Awake.
	/// </summary>
	public static AS_AirShipDeviceTable Instance() {
		return instance;
	}
	
	void Init() {
		dataMap = new Dictionary<int, AS_AirShipDeviceDefine>();
	}

	// Use this for initialization
	void Start () {
		LoadData();
	}
	
	// Update is called once per frame
	void Update () {
	}

	readonly string	NAME = "AS_AirshipDeviceTable";
	/// <summary>
	/// This stays false from Reset until the coroutine finishes, so callers can poll it to know
	/// when dataMap is filled.
	/// </summary>
	public bool loaded = false;

	public void Reset() {
		if (dataMap == null) dataMap = new Dictionary<int, AS_AirShipDeviceDefine>();
		dataMap.Clear();
		loaded = false;
	}
	public void Reload() {
		Reset();
		// Reset drops the old definitions before the collection runs, so they can be reclaimed
		// before the reload begins.
		System.GC.Collect();
		LoadData();
	}

	public void LoadData() {
		Reset();
		
		StartCoroutine(GetJSONUpdate());
	}
	
	IEnumerator GetJSONUpdate()
	{
		string data = "";
		
		// Case : Outside the editor, or editor debugging with downloaded asset bundles.
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)) {
			string path = Application.persistentDataPath + "/GameData/" + this.NAME + ".unity3d";
			if (File.Exists(path)) {
				// Inside the editor the URL takes three slashes; on devices it takes two.
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) path = "file:///" + path;
				else path = "file://" + path;
				WWW	www	= new WWW(path);
				yield return www;
				if (www.assetBundle != null) {
					TextAsset jsonTextFile = (TextAsset)Instantiate(www.assetBundle.mainAsset);
					data = jsonTextFile.text;
					// Unload(false) frees the bundle but keeps loaded assets, so the text already
					// copied stays valid.
					www.assetBundle.Unload(false);
					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				www.Dispose();
			}
		}// Case : Nothing loaded yet, read from Resources folder.
		// This fallback runs whenever the bundle was skipped, absent or empty.
		if (data == "") {
			TextAsset jsonTextFile = (TextAsset)Resources.Load("GameData/" + this.NAME);
			if (jsonTextFile != null) {
				data = jsonTextFile.text;
			}
		}
	
		try{
			JSONObject jsonObj = JSONObject.Parse(data);
			if ( jsonObj != null ) {
				ParseJSONObject(jsonObj);
			} else {
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
		}catch(Exception ex){
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + ex.ToString());
		}
		// It is set even after a parse failure, so it marks that loading finished, not that it
		// succeeded.
		loaded = true; 
	}
	
	void ParseJSONObject(JSONObject JObj)
	{
		// The file is expected to hold a top-level "device" object whose keys are numeric device
		// ids.
		JSONValue value = JObj.GetValue("device");
		if (value != null && value.Type == JSONValueType.Object){
			foreach (KeyValuePair<string, JSONValue> p in value.Obj) {
				AS_AirShipDeviceDefine data = new AS_AirShipDeviceDefine();
				data.ID = Convert.ToInt32(p.Key);
				data.ParseJSONObject(p.Value.Obj);
				
				try{
					// A duplicate id makes Add throw. The first definition is kept, and the error
					// is logged.
					dataMap.Add(data.ID, data);
				}catch(Exception ex){
					AS_Log.Error("airshipdeviceTable Add ID " + data.ID + " Exception:" + ex.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Returns null for an id that is not in the table.
	/// </summary>
	public AS_AirShipDeviceDefine FindDevice(int device)
	{
		AS_AirShipDeviceDefine result = null;
		if(dataMap.TryGetValue(device, out result)) return result;
		return result;
	}
}
