/*
 * Loads airship enemy definitions from JSON text and keeps them in an id-keyed map on one
 * MonoBehaviour that persists across scenes. Each enemy entry is read by AS_AirShipEnemyDefine,
 * which takes its own id, icon and embedded skills, then passes the same JSON object to
 * AS_LevelStat and to the inherited action parser. Text comes from an asset bundle under the
 * persistent data path when the file exists and the editor debug switch allows it, and otherwise
 * from Resources. One coroutine reads a single table of many enemies, and the other reads one file
 * per requested id. The loaded flag is false while a coroutine runs and true once it finishes,
 * even after a parse error.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_AirShipEnemyDefine : AS_AirShipActionDefine{
	public int 					id = 0;
	public int					icon = 0;
	public string				iconName = "";
	public AS_LevelStat			stat = new AS_LevelStat();
	/// <summary>
	/// Skills are keyed by their parsed id, so two skills with the same id in one enemy make
	/// Dictionary.Add throw and stop this enemy's parse.
	/// </summary>
	public Dictionary<int, AS_AirShipSkillDefine> localSkillList = new Dictionary<int, AS_AirShipSkillDefine>();
	
	
	
	/// <summary>
	/// Clears the skill map in place but replaces the stat object, then clears the inherited action
	/// fields.
	/// </summary>
	public void Reset(){
		id = 0;
		icon = 0;
		iconName = "";
		stat = new AS_LevelStat();
		
		localSkillList.Clear();
		
		ResetAction();
	}
	
	/// <summary>
	/// Keys are matched case-insensitively, and keys not listed here are ignored by this loop
	/// because the stat and action parsers below read the same object.
	/// </summary>
	public void ParseJSONObject(JSONObject jsonObject){
				
		foreach(KeyValuePair<string, JSONValue> _JPair in jsonObject){
			if(string.Compare(_JPair.Key, "id", true) == 0){
				id = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "icon", true) == 0){
				// The icon may be a number or a string, and only the matching field is set, so the
				// other one keeps its current value.
				if(_JPair.Value.Type == JSONValueType.Number)
					icon = (int)_JPair.Value.Number;
				else if(_JPair.Value.Type == JSONValueType.String)
					iconName = _JPair.Value.Str;
			}
			else if(string.Compare(_JPair.Key, "localSkill", true) == 0){
				if(_JPair.Value != null && _JPair.Value.Type == JSONValueType.Array){
					foreach(JSONValue _JPair2 in _JPair.Value.Array) {
						if(_JPair2.Type == JSONValueType.Object) {
							AS_AirShipSkillDefine _Skill = new AS_AirShipSkillDefine();
							_Skill.ParseJSONObject(_JPair2.Obj);
							localSkillList.Add(_Skill.id, _Skill);
						}
					}
				}
			}
		}
		
		stat.ParseJSONObject(jsonObject);
		
		ParseActionJSONObject(jsonObject);
	}
}


public class AS_AirShipEnemyTable : MonoBehaviour {
	/// <summary>
	/// Base name for the bundle file and the Resources path, and per-id loads append the id, so id
	/// 12 reads GameData/AS_AirshipEnemy12.unity3d or Resources GameData/AS_AirshipEnemy12.
	/// </summary>
	readonly string		NAME = "AS_AirshipEnemy";
	
	private static AS_AirShipEnemyTable		instance;
	
	
	private Dictionary<int, AS_AirShipEnemyDefine>		dataMap;
	
	public bool loaded = false;
	
	/// <summary>
	/// The first instance becomes the singleton and survives scene loads, while any later copy
	/// destroys its own GameObject.
	/// </summary>
	void Awake() {
		if(instance == null){
			instance = this;
			DontDestroyOnLoad(gameObject);
			
			Init();
		}
		else{
			Destroy(gameObject);
		}
	}
	
	public static AS_AirShipEnemyTable Instance(){
		return instance;
	}
	
	
	private void Init(){
		dataMap = new Dictionary<int, AS_AirShipEnemyDefine>();
	}
	
	private void Start() {
		LoadData();
	}
	
	void Update () {
	
	}
	
	public void Reset(){
		dataMap.Clear();
		loaded = false;
	}
	
	public void Reload(){
	}
		
	public void LoadData(){
		loaded = false;
		StartCoroutine( GetJSONUpdate() );
	}
	IEnumerator GetJSONUpdate(){
		string _dataText = "";
		
		
		// The bundle is skipped only when running in the Windows or macOS editor with the debug
		// download flag off; elsewhere the bundle file is tried first.
		if(!(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == false && 
			(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))){
		
			string _url = Application.persistentDataPath + "/GameData/" + NAME +".unity3d";
			if(System.IO.File.Exists(_url)){
				// File URLs in the editor get three slashes after the scheme and other platforms
				// get two.
				if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor )
					_url = "file:///" + _url;
				else
					_url = "file://" + _url;
			
				WWW _www = new WWW(_url);
				while(!_www.isDone){
					yield return null;
				}
				
				
				if(_www.assetBundle != null){
					// The main asset is copied with Instantiate before Unload(false) releases the
					// bundle.
					TextAsset _ta = (TextAsset)Instantiate(_www.assetBundle.mainAsset);
					_dataText = _ta.text;
					
					_www.assetBundle.Unload(false);
				}
				
				_www.Dispose();
			}
		}
		
		
		// If no bundle was found or it gave no text, the table is read from Resources instead.
		if(_dataText == ""){
			TextAsset _ta = (TextAsset)Resources.Load("GameData/" + NAME);
			if(_ta != null)
				_dataText = _ta.text;
		}
		
		// Parse errors are logged and swallowed, and loaded still becomes true, so a caller
		// waiting on loaded cannot tell success from failure.
		try{
			JSONObject jsonObject = JSONObject.Parse(_dataText);
			if(jsonObject != null){
				ParseJSONObject(jsonObject);
			}
			else{
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
		}
		catch(System.Exception e){
			AS_Log.Error("ERROR: Data parsing error. File:"+ NAME);
			AS_Log.Error("Exception:"+ e.ToString());
		}
		loaded = true;
	}
	
	
	/// <summary>
	/// Expects an "enemy" object whose keys are ids, and a key that is not a number, or is "0",
	/// falls back to the entry's own id field: key "1001" stores under 1001, while key "boss"
	/// stores under the parsed id. A duplicate id is logged and the first entry kept.
	/// </summary>
	private void ParseJSONObject(JSONObject JObj){
		JSONValue _value = JObj.GetValue("enemy");
		if(_value != null && _value.Type == JSONValueType.Object){
			foreach(KeyValuePair<string, JSONValue> _JPair in _value.Obj){
				AS_AirShipEnemyDefine _define = new AS_AirShipEnemyDefine();
				_define.ParseJSONObject(_JPair.Value.Obj);
				
				int _id = 0;
				int.TryParse(_JPair.Key, out _id);
				if(_id == 0) _id = _define.id;
				
				try{
					dataMap.Add(_id, _define);
				}
				catch(System.Exception e){
					AS_Log.Error("AirShipEnemyTable Add ID " + _define.id +" Exception:"+ e.ToString());
				}
			}
		}
	}
	
	/// <summary>
	/// Loads one file per id in the list; with force false, ids already in the map are skipped, and
	/// with force true they are removed and read again.
	/// </summary>
	public void LoadData(List<int> idList, bool force){
		loaded = false;
		StartCoroutine( GetJSONUpdate(idList, force) );
	}
	IEnumerator GetJSONUpdate(List<int> idList, bool force){
		string _dataText = "";
		
		for(int i = 0; i < idList.Count; i++){
			// The text is cleared each pass so one id's text is not parsed again for the next id.
			_dataText = "";
			
			if(dataMap.ContainsKey(idList[i])) {
				if(force)
					dataMap.Remove(idList[i]);
				else
					continue;
			}
			
			if(!(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == false && 
				(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))){
			
				string _url = Application.persistentDataPath + "/GameData/" + NAME + idList[i] + ".unity3d";
				if(System.IO.File.Exists(_url)){
					if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor )
						_url = "file:///" + _url;
					else
						_url = "file://" + _url;
				
					WWW _www = new WWW(_url);
					while(!_www.isDone){
						yield return null;
					}
					
					
					if(_www.assetBundle != null){
						TextAsset _ta = (TextAsset)Instantiate(_www.assetBundle.mainAsset);
						_dataText = _ta.text;
						
						_www.assetBundle.Unload(false);
						
						AS_Log.Log(">>> " + NAME + idList[i] + " load asset bundle");
					}
					
					_www.Dispose();
				}
			}
			
			
			if(_dataText == ""){
				TextAsset _ta = (TextAsset)Resources.Load("GameData/" + NAME + idList[i]);
				if(_ta != null)
					_dataText = _ta.text;
			}
			
			try{
				JSONObject jsonObject = JSONObject.Parse(_dataText);
				if(jsonObject != null){
					ParseEnemyJSONObject(jsonObject);
				}
				else{
					AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME + idList[i]);
				}
			}
			catch(System.Exception e){
				AS_Log.Error("ERROR: Data parsing error. File:"+ NAME + idList[i]);
				AS_Log.Error("Exception:"+ e.ToString());
			}
		}
		
		loaded = true;
	}
	
	
	/// <summary>
	/// Here "enemy" is a single object, and it is stored under its own id field, not under the id
	/// used to find the file.
	/// </summary>
	private void ParseEnemyJSONObject(JSONObject JObj){
		JSONValue _value = JObj.GetValue("enemy");
		if(_value != null && _value.Type == JSONValueType.Object){
			AS_AirShipEnemyDefine _define = new AS_AirShipEnemyDefine();
			_define.ParseJSONObject(_value.Obj);
			
			try{
				dataMap.Add(_define.id, _define);
			}
			catch(System.Exception e){
				AS_Log.Error("AirShipEnemyTable Add ID " + _define.id +" Exception:"+ e.ToString());
			}
		}
	}
	
	
	/// <summary>
	/// Returns null and logs an error when the id is not in the map.
	/// </summary>
	public AS_AirShipEnemyDefine Find(int id){
		AS_AirShipEnemyDefine _define = null;
		if(!dataMap.TryGetValue(id, out _define)){
			AS_Log.Error("No Find AirShipEnemy Define ID " + id);
		}
		return _define;
	}
}
