/*
 * Loads the tic-tac-toe event table from a JSON file or asset bundle into a list of entries. Each
 * entry has a start and end time, a depend and a line value, a list of achievement ids and a
 * banner string picked by localization. The Instance getter finds or creates the one component,
 * which persists across scenes. Start runs LoadData, whose coroutine starts the file load and then
 * waits for the achievements table to finish loading. AchievementClear reads both tables to
 * collect which listed achievement ids have reached their target count.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_TicTacToeTable:MonoBehaviour{

	private readonly string FILENAME="AS_TicTacToeTable";
	private static AS_TicTacToeTable instance;
	public static AS_TicTacToeTable Instance {
		get{
			// A missing instance is first searched for in the scene. If none exists, a new
			// GameObject named TicTacToeTable is created, and adding the component runs its Awake,
			// which registers it as the instance.
			if(instance==null){
				instance = FindObjectOfType(typeof(AS_TicTacToeTable)) as AS_TicTacToeTable;
				if(instance == null){
					GameObject container = new GameObject();
					container.name = "TicTacToeTable";
					instance = container.AddComponent(typeof(AS_TicTacToeTable)) as AS_TicTacToeTable;
				}
			}
			return instance;
		}
	}

	public List<AS_TicTacToeDef> Table;
	public List<int> AchievementClearList = new List<int>();

	public bool loaded=false;
	public bool notExist=false;
	void Awake(){
		// A second component destroys its own GameObject and returns before Init, so the existing
		// table and its data are kept.
		if ( instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		} 
		
		DontDestroyOnLoad(this.gameObject);
		instance = this;
		
		Init();
	}
	void Start(){
		LoadData();
	}
	/// <summary>
	/// Replaces the list with a new empty one before loading, so entries from an earlier load are
	/// not kept twice.
	/// </summary>
	public void Reset(){
		loaded=false;
		Table=new List<AS_TicTacToeDef>();
		LoadData();
	}
	private void Init(){

		Table = new List<AS_TicTacToeDef>();

	}
	
	//---------------------------------------------------------------	
	//data loading
	public void LoadData(){
		// LoadData itself does not clear Table, so calling it again appends the newly parsed
		// entries to the existing ones.
		loaded=false;
		StartCoroutine("WaitDataAndStart");
	}
	
	IEnumerator WaitDataAndStart(){
		StartCoroutine(GetJSONUpdate());
		// Polls once per frame until the achievements table reports loaded; the file load started
		// above runs alongside it and is not waited for.
		while(!AS_AchievementsTable.Instance.loaded){
			yield return 0;
		}
	}
	
	IEnumerator GetJSONUpdate(){
		
		string path = "";
	
		string tmp = "";
		bool bCheckFile=false;
		if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle) {
			path = "file:///" + Application.persistentDataPath + "/GameData/" + FILENAME +".unity3d";
			bCheckFile=AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + FILENAME +".unity3d");
		}else if(Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
			path = "file://" + Application.persistentDataPath + "/GameData/" + FILENAME +".unity3d";
			bCheckFile=AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + FILENAME +".unity3d");
		}else{
			path = "file:///" + Application.streamingAssetsPath + "/Data/" + FILENAME +".json";
		}
		if(bCheckFile){
			path = "file:///" + Application.streamingAssetsPath + "/Data/" + FILENAME +".json";
		}
		WWW file = new WWW(path);
		yield return file;
		
		if(!string.IsNullOrEmpty(file.error)) {
			AS_Log.Error(String.Format("www fail!\n{0}", file.error));
			AS_Log.Error("ERROR: File not exist:" + path);
			notExist = true;
			loaded = true;
		}else {
			AS_Log.Log("www load file complete : " + path);
			// When download assetbundle done
			// When download assetbundle done
			if(file.assetBundle!=null) {
				if(file.assetBundle.mainAsset != null){
					tmp = file.assetBundle.mainAsset.ToString();
				
				}
				file.assetBundle.Unload(false);
			}else{
				if( Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor){
					if(file.text != null) {
						tmp = file.text;
					}
				}
				
			}
			file.Dispose();
			yield return null;

			try{
				JSONObject jsonObject = JSONObject.Parse(tmp);
				if(jsonObject != null) {
					ParseJSONObject(jsonObject);
				}else {
					notExist = true;
					AS_Log.Error("ERROR: Fail to parse JSON file:" + path);
				}
			}catch(Exception er){
				AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
				AS_Log.Error("Exception:"+er.ToString());
			}
			loaded=true;
		}
	}
	
	//-------------------------------------------

	public void ParseJSONObject(JSONObject jsonObject){
		JSONValue valueTemp;
		
		valueTemp = jsonObject.GetValue("TicTacToe");
		if(valueTemp != null) {
			if(valueTemp.Type == JSONValueType.Array) {
				using ( IEnumerator<JSONValue> enums = valueTemp.Array.GetEnumerator() ) {
					while ( enums.MoveNext() ) {
						if ( enums.Current.Type == JSONValueType.Object ) {
							JSONObject item = enums.Current.Obj;
							AS_TicTacToeDef info=new AS_TicTacToeDef();
							
							foreach(KeyValuePair<string, JSONValue> entry in item){
								
								if (string.Compare(entry.Key, "startTime", true) == 0) {
									// Parsed as day-month-year hour:minute:second with the current
									// culture, and leading zeros are optional. On failure,
									// TryParseExact sets the field to DateTime.MinValue and the
									// failure is not reported.
									DateTime.TryParseExact(entry.Value.Str, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out info.start);
								}else if (string.Compare(entry.Key, "endTime", true) == 0) {
									DateTime.TryParseExact(entry.Value.Str, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out info.end);
								}else if (string.Compare(entry.Key, "depend", true) == 0) {
									info.depend=(int)entry.Value.Number;
								}else if (string.Compare(entry.Key, "line", true) == 0) {
									info.line=(int)entry.Value.Number;
								}else if (string.Compare(entry.Key, "achievement", true) == 0) {
									if(entry.Value.Type == JSONValueType.Array) {
										using ( IEnumerator<JSONValue> typeIte = entry.Value.Array.GetEnumerator() ){
											while(typeIte.MoveNext()){
												info.achievement.Add((int)typeIte.Current.Number);
											}						
										}

									}
								}else if (string.Compare(entry.Key, "banner", true) == 0) {
									// Keys are read in the order the object holds them, so
									// whichever of banner or the matching localized key comes last
									// wins. A localized key for another language is ignored.
									info.Banner=entry.Value.Str;
								}else if (string.Compare(entry.Key, "bannerEN", true) == 0) {
									if(AS_ProjectSetting.Instance.localization==AS_Localization.English){
										info.Banner=entry.Value.Str;
									}
								}else if (string.Compare(entry.Key, "bannerJP", true) == 0) {
									if(AS_ProjectSetting.Instance.localization==AS_Localization.Japanese){
										info.Banner=entry.Value.Str;
									}
								}
							}	
							Table.Add(info);
						}
					}

				}		
			}
		}
	}

	
	/// <summary>
	/// Rebuilds AchievementClearList from scratch. Every achievement id from every entry is looked
	/// up first in the normal achievements table and, only when absent there, in the event table,
	/// and it is added when its current count has reached its required count. Ids listed by two
	/// entries are checked twice and can appear twice, and ids found in neither table are skipped.
	/// </summary>
	public void AchievementClear(){
		AchievementClearList.Clear();

		var idList=new List<int>();
		for(int i=0;i<Table.Count;i++)
			idList.AddRange(Table[i].achievement);
		//check normal achievement
		for(int i=0;i<idList.Count;i++){
			AS_AchievementDefine dataTemp=AS_AchievementsTable.instance.normal.table.Find(x => x.id == idList[i]);
			if(dataTemp!=null){
				if(dataTemp.curCount >= dataTemp.cdCount){
					AchievementClearList.Add(dataTemp.id);
				}
			}else{
				dataTemp=AS_AchievementsTable.instance.achEvent.table.Find(x => x.id == idList[i]);
				if(dataTemp!=null){
					if(dataTemp.curCount >= dataTemp.cdCount){
						AchievementClearList.Add(dataTemp.id);
					}
				}
			}
		}
	}
}
