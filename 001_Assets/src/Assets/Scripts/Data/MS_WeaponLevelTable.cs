/*
 * Loads the weapon level table once per app run into a map keyed by grade, plus a single weapon
 * limit price. The first instance to wake becomes the singleton and persists across scene loads,
 * and later copies destroy themselves. Start calls LoadData, which clears the map and runs a
 * coroutine that reads the JSON. The coroutine tries a downloaded asset bundle first, falls back
 * to a Resources text asset, and then parses the text. The map fills asynchronously, so callers
 * should wait for loaded before calling Find.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;



public class MS_WeaponLevelTable : MonoBehaviour {
	private static MS_WeaponLevelTable instance;
	
	void Awake(){
		// Only the surviving instance runs Init, so only it has a dataMap.
		if(instance==null){
			instance = this;
			DontDestroyOnLoad(this.gameObject);
			Init();
		}else{
			Destroy(this.gameObject);
		}
	}
	
	public static MS_WeaponLevelTable Instance(){
		return instance;
	}
	
	
	private readonly string NAME="AS_WeaponLevel";
	
	public bool loaded = false;
	
	public Dictionary<int,MS_WeaponLevelDefine> dataMap;
	
	public int WeaponLimitPrice = 1;
	
	void Init(){
		dataMap = new Dictionary<int, MS_WeaponLevelDefine>();
	}	
	
	// Use this for initialization
	void Start () {
		LoadData();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void Reset(){
		dataMap.Clear();
		loaded = false;
	}
	
	public void Reload(){
		Reset();
		System.GC.Collect();
		LoadData();
	}
	public void LoadData(){
		Reset();
		StartCoroutine( GetJSONUpdate());
	}
	
	IEnumerator GetJSONUpdate(){
		
		string jsonDat="";
		
		// In the editor, the bundle step is skipped unless the debug download flag is set, so the
		// Resources copy is used.
		if(!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform==RuntimePlatform.OSXEditor || Application.platform==RuntimePlatform.WindowsEditor)){
		}else{
			string filePath = Application.persistentDataPath+"/GameData/"+NAME+".unity3d";
			if(System.IO.File.Exists(filePath)){
				if(Application.platform==RuntimePlatform.OSXEditor || Application.platform==RuntimePlatform.WindowsEditor)					
					filePath = "file:///"+filePath;
				else
					filePath = "file://"+filePath;
				
				
				WWW w=new WWW(filePath);
				yield return w;
				if(w.assetBundle!=null){
					TextAsset data = (TextAsset)GameObject.Instantiate(w.assetBundle.mainAsset); 
					jsonDat = data.text;
					// Unload(false) frees the bundle but keeps the assets it loaded; the text has
					// already been copied into jsonDat.
					w.assetBundle.Unload(false);
					
					AS_Log.Log(">>> "+NAME+" load asset bundle");
				}
				w.Dispose();
			}
		}
		
		// An empty string means no bundle text was read, because the file was missing or the
		// bundle was null, so the built-in Resources copy is tried.
		if(jsonDat==""){
			TextAsset tmpLoaddata = (TextAsset)Resources.Load("GameData/"+NAME);
			if(tmpLoaddata!=null){
				jsonDat = tmpLoaddata.text;
			}
		}
		
		try{
			JSONObject parsedObj = JSONObject.Parse(jsonDat);
			if(parsedObj!=null){
				ParseJson(parsedObj);
			}else{
				AS_Log.Error("ERROR: Fail to parse JSON file:"+NAME);
			}
		}catch(System.Exception ee){
			AS_Log.Error("ERROR: Data parsing error. File:"+NAME);
			AS_Log.Error("Exception:"+ee.ToString());
		}
		
		// This is set even when parsing failed or no text was found, so loaded means the attempt
		// finished, not that data exists.
		loaded = true;
	}
	
	void ParseJson(JSONObject JObj)
	{
		JSONValue JArr;
		JArr = JObj.GetValue("weaponLevel");
		if(JArr!=null && JArr.Type==JSONValueType.Object)
		{
			foreach(KeyValuePair<string,JSONValue> gradeData in JArr.Obj)
			{
				MS_WeaponLevelDefine define = new MS_WeaponLevelDefine();
                int outGrade = 0;
                // A key that is not an integer leaves grade 0. A repeated grade makes Add throw,
                // and the catch logs it and keeps the first entry.
                int.TryParse(gradeData.Key, out outGrade);
                define.grade = outGrade;
				define.ParseJSONObject(gradeData.Value);
				try
				{
                    dataMap.Add(define.grade, define);
				}
				catch (System.Exception e)
				{
					AS_Log.Error("MS_WeaponLevel grade " + define.grade + " Exception:" +e.ToString());
				}
			}
		}
		
		JArr = JObj.GetValue("weaponLimitPrice");
		if(JArr!=null && JArr.Type==JSONValueType.Number)
			WeaponLimitPrice = (int)JArr.Number;
		
	}
	
	public MS_WeaponLevelDefine Find(int grade)
	{
		MS_WeaponLevelDefine data  = null;
		// Returns null and logs when the grade is absent.
		if(!dataMap.TryGetValue(grade, out data))
		{
			AS_Log.Log("item " + grade + " not find !");
		}
		return data;
	}
	
}
