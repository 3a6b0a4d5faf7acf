/*
 * Loads per-character body-effect lists from JSON into a dictionary keyed by character id, held by
 * one persistent component. LoadData resets the table, and WaitDataAndStart then waits until the
 * character table, the level table and the tips flag are ready. It then reads either one combined
 * file (GetPackJSONUpdate) or one file per character through LoadSingleBodyEffect
 * (GetRawJSONUpdate). Every path parses through ParseBodyEffectList, which stores one
 * AS_BattleBodyEffectList per id, and finally sets loaded so callers can poll it.
 * UpgradeBodyEffectFile reloads through GetJSONUpdate and rewrites every character's file, and
 * GetEffectTable answers lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Boomlagoon.JSON;

using System.IO;

// 本體特效的讀取與管理
public class AS_BattleBodyEffectTable : MonoBehaviour 
{
	// 靜態實例
	private static AS_BattleBodyEffectTable instance = null;
	/// <summary>
	/// Finds an existing component in the scene, or else creates a GameObject named BodyEffect and
	/// adds one; AddComponent runs Awake, which also assigns instance and creates the dictionary.
	/// </summary>
	public static AS_BattleBodyEffectTable Instance {
		get{
			if(instance == null){
				instance = GameObject.FindObjectOfType(typeof(AS_BattleBodyEffectTable)) as AS_BattleBodyEffectTable;
				// If it is still null, create a new instance
				if(instance == null){
					GameObject obj = new GameObject();
					obj.name = "BodyEffect";
					instance = obj.AddComponent(typeof(AS_BattleBodyEffectTable)) as AS_BattleBodyEffectTable;
				}
			}
			return instance;
		}
	}
    // 等待資料完成後載入
    public bool loaded = false; 
	
    // 資料JSON物件
    public JSONObject jsonObject = null;
    // 本體特效變身表
    public Dictionary<int, AS_BattleBodyEffectList> effectTable = null;
    // 空的特效清單
	private AS_BattleBodyEffectList emptyTable = new AS_BattleBodyEffectList();

	void Awake ()
	{	
        // A second copy, for example one placed in a scene loaded later, destroys its own
        // GameObject and returns before Init, so the surviving instance keeps its loaded table.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
		instance = this;			
		
		// Init must run before any load or lookup, because Reset, ParseBodyEffectList and
		// GetEffectTable use effectTable without creating it.
		Init();
	}
	// Use this for initialization
	void Start () 
	{
	}
   
	
	/******************************
	 * Function
	 *****************************/
    // 初始化
	public void Init ()
	{
        // Assigning a fresh dictionary drops every entry loaded before.
        effectTable = new Dictionary<int, AS_BattleBodyEffectList>();
	}
	
	// 資料統整包從Resource讀取
    IEnumerator GetPackJSONUpdate()
    {
        // 追蹤效能
        AS_Tracer tracer = new AS_Tracer("AS_BattleBodyEffectTable.GetPackJSONUpdate");
        String url = "AS_AllBodyEffect";
        String jsonString = "";

        // The bundle branch runs only when CheckFile returns false and we are not in the editor
        // with the bundle-download flag off; otherwise jsonString stays empty and the Resources
        // fallback below is used.
        if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + url + ".unity3d") || (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))))
        {

            String www_url = Application.persistentDataPath + "/GameData/" + url + ".unity3d";
            if (File.Exists(www_url))
            {
                www_url = "file://" + www_url;
                WWW www = new WWW(www_url);
                // Wait for download to complete
                yield return www;

                if (www.assetBundle != null)
                {
                    TextAsset textAsset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
                    jsonString = textAsset.text;
                    // using the content then unload              
                    www.assetBundle.Unload(false);
                    AS_Log.Log(">>> " + url + " load asset bundle");
                }
                // clean up memory used by WWW object
                www.Dispose();
            }
        }
        // 讀取不到再從外部檔讀檔
        if (jsonString == "")
        {
            String asset_path = Application.streamingAssetsPath + "/1/" + url + ".unity3d";
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                asset_path = Application.streamingAssetsPath + "/2/" + url + ".unity3d";
            }
            AS_Log.Log("Load: url:" + asset_path);
            // The fallback reads GameData/AS_AllBodyEffect through Resources.Load, which takes a
            // path without an extension.
            object o = Resources.Load("GameData/" + url);

            if (o != null)
            {
                TextAsset textAsset = (TextAsset)o;
                if (textAsset != null) jsonString = textAsset.text;


            }
        }
          
        // If parsing gives no object, an error is logged and nothing is added, but loaded is still
        // set below, so code waiting on it is released even after a failed read.
        jsonObject = JSONObject.Parse(jsonString);
        
        if (jsonObject != null)
            ParseAllBodyEffectList(jsonObject);
        else
            AS_Log.Error("Invalid file: " + url);

        tracer.Exit();
        tracer = null;
              
        loaded = true;
    }

    // 讀取所有的資料
    IEnumerator GetRawJSONUpdate()
    {
        AS_Tracer tracer = new AS_Tracer("AS_BattleBodyEffectTable.GetRawJSONUpdate");
        
        // 封包讀取改讀一次全部資料		
        List<int> charList = new List<int>();
        // Id 0 is added by hand because the loop below skips keys of zero or less, so 0 appears
        // exactly once.
        charList.Add(0); // manual add 0
        // 依序取出讀檔所需的值
        foreach (KeyValuePair<int, AS_CharacterDefine> data in AS_CharacterTable.Instance.GetCharacterTable())
        {
            int id = data.Key;
            if (id <= 0) continue;
            charList.Add(id);
        }
        foreach (int id in charList)
        {
            // LoadSingleBodyEffect reads synchronously, so all characters load within one frame;
            // the single yield at the end only makes this method usable as a coroutine.
            LoadSingleBodyEffect(id);
        }
        tracer.Exit();
        tracer = null; 
        
        // set loaded flag        
        loaded = true;
        yield return null;
    }
    
    // 讀取JSON資料
	IEnumerator GetJSONUpdate () 
	{
        // 追蹤效能
        AS_Tracer tracer = new AS_Tracer("AS_BattleBodyEffectTable.GetJSONUpdate");

        // init
        List<int> charList = new List<int>();
        charList.Add(0); // manual add 0
        // 依序取出讀檔所需的值
        foreach (KeyValuePair<int, AS_CharacterDefine> data in AS_CharacterTable.Instance.GetCharacterTable())
        {
            int id = data.Key;
            if (id <= 0) continue;
            charList.Add(id);
        }
        
        // read file
        foreach (int id in charList)
        {
            int battleCharID = id;
            // D4 pads to at least four digits: id 7 gives AS_BodyEffect0007, and 12345 gives
            // AS_BodyEffect12345.
            string url = "AS_BodyEffect" + string.Format("{0:D4}", battleCharID);
            
            // readTimer grows only while WWW is waiting, so the elapsed-time log shows 0 for
            // bundle and editor reads.
            float readTimer = 0.0f;			
          


            // Start a download of the given URL
            String jsonString = "";

            // 優先讀Bundle or Pack目錄下的檔案
            if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + url + ".unity3d") || (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))))
            {

                String www_url = Application.persistentDataPath + "/GameData/" + url + ".unity3d";
                if (File.Exists(www_url))
                {
                    www_url = "file://" + www_url;
                    WWW www = new WWW(www_url);
                    // Wait for download to complete
                    yield return www;

                    if (www.assetBundle != null)
                    {
                        TextAsset textAsset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
                        jsonString = textAsset.text;
                        // using the content then unload              
                        www.assetBundle.Unload(false);
                        AS_Log.Log(">>> " + url + " load asset bundle");
                    }
                    // clean up memory used by WWW object
                    www.Dispose();
                }
            }
            // 尚未讀到資料，讀取開發資料區
            if (jsonString == "")
            {
                // 讀取開發資料
                String file = Application.streamingAssetsPath + "/Data/" + url + ".json";                

                /******
                 *Editor使用原生讀檔方式
                 *注意，讀PC檔唯一一個可讀取大陸簡體字與繁體中文路徑的方式只有File.OpenText
                 */
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                {
                    // Yielding one frame before each editor read spreads the file reads over
                    // several frames.
                    yield return null;
                    {
                        StreamReader sr = null;
                        try {
                            sr = File.OpenText(file);
                        }
                        catch (System.Exception ex)
                        {
                            // An unopenable file skips this character; it gets no table entry, so
                            // GetEffectTable returns the empty list for it.
                            continue;
                        }
                        jsonString = sr.ReadToEnd();
                        sr.Close();
                        sr.Dispose();

                        yield return null;
                    }
                }
                else
                {
                    /*****
                  * 非Editor使用Unity的WWW方式做讀檔
                  */
                    // Starts a download of the given URL
                    if (Application.platform != RuntimePlatform.Android)
                    {
                        file = "file://" + file;
                    }

                    /**
                     * reset WWW object
                     */
                    WWW www = null;
                    yield return null;

                    try
                    {
                        www = new WWW(file);
                    }
                    catch (System.Exception ex)
                    {
                        AS_Log.Warning("ERROR: GetJSONUpdate fail. File:" + file);
                        AS_Log.Warning("Exception:" + ex.ToString());
                        continue;
                    }
                    // Wait for download to complete
                    while (!www.isDone)
                    {
                        // When readTimer reaches DEFAULT_READ_TIMEOUT, a warning is logged and the
                        // timer restarts; the loop itself ends only once isDone is true.
                        readTimer += Time.deltaTime;
                        //---------check timeout---------
                        if (readTimer >= AS_Define.DEFAULT_READ_TIMEOUT)
                        {
                            AS_Log.Warning("Read file [" + file + "] is timeout !!");

                            //---------error---------
                            if (www.error != null)
                            {
                                AS_Log.Error(AS_LanguageManager.Instance.GetText("www text timeout error") + www.error);
                            }
                            //---------reset---------
                            readTimer = 0;
                            yield return null;
                            continue;
                        }
                        yield return null;
                    }
                    // check download error
                    if (www.isDone && String.IsNullOrEmpty(www.error))
                    {
                        jsonString = www.text;
                    }
                    else
                    {
                        if (!AS_GlobalData.Instance.isDebugSkipLoadFileError)
                            AS_Log.Warning(String.Format("www fail!\n{0}", www.error));
                        // A failed download skips this character, and the warning is hidden when
                        // isDebugSkipLoadFileError is set.
                        continue;
                    }
                }
            }


            if(AS_GlobalData.Instance.isDebugShowLoadFileLog){
                AS_Log.Log("Elapased Time: " + readTimer + " to load " + url);
            }
            
            // Empty text is skipped without an error log.
            if (String.IsNullOrEmpty(jsonString)) continue;

            // Exceptions from parsing are caught for each character, so one bad file does not stop
            // the remaining files.
            try
            {
                jsonObject = JSONObject.Parse(jsonString);
                if (jsonObject != null)
                    ParseBodyEffectList(jsonObject, battleCharID);
                else
                    AS_Log.Error("Invalid file: " + url);
            }
            catch (System.Exception ex)
            {
                AS_Log.Warning("AS_BattleBodyEffect:" + ex.ToString());
            }
        }
        
        tracer.Exit();
        tracer = null;
              
        loaded = true;
    }
    
    // 剖析出全部的資料
    private void ParseAllBodyEffectList(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> item in jsonObject)
        {
            // Top-level keys must be decimal character ids such as "12"; a non-numeric key makes
            // Convert.ToInt32 throw, and this path does not catch it.
            int key = Convert.ToInt32(item.Key);
            // Entries that are not JSON objects are skipped.
            if (item.Value.Type == JSONValueType.Object)
            {
                ParseBodyEffectList(item.Value.Obj, key);
            }
        }
    }
    // 剖析出單一角色的特效資料
    protected void ParseBodyEffectList(JSONObject jsonObject,int battleCharID)
    {
		// A new list is built on every call, so parsing an id again replaces its earlier entry
		// instead of merging into it.
		AS_BattleBodyEffectList effectList = new AS_BattleBodyEffectList();
		effectList.id = battleCharID;
		
		foreach (KeyValuePair<string, JSONValue> item in jsonObject)
        {
            // Keys match without regard to case, so "EffectFile1" also matches, and unknown keys
            // are ignored.
            if (String.Compare(item.Key, "effectFile1", true) == 0)
            {
                effectList.SetEffectFile(1, item.Value.Str);
            }
            else if (String.Compare(item.Key, "effectFile2", true) == 0)
            {
                effectList.SetEffectFile(2, item.Value.Str);
            }
            else if (String.Compare(item.Key, "effect", true) == 0)
            {
                // The effect key must hold an array; each object in it becomes one
                // AS_BattleBodyEffect, kept in array order, and other element types are dropped.
                if (item.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue value in item.Value.Array)
                    {
                        if (value.Type == JSONValueType.Object)
                        {
                            ParseBodyEffectJSONObject(value.Obj, effectList);
                        }
                    }
                }
            }
        }
		
		// 是否有效
		if(battleCharID < 0)
			return;
		
		// 加入列表
		effectTable[battleCharID] = effectList;		
    }
	// 剖析出本體特效
	protected void ParseBodyEffectJSONObject(JSONObject jsonObject, AS_BattleBodyEffectList effectList)
	{
        // The entry is added before its fields are read, so an object without any known key still
        // adds an entry with default values.
        AS_BattleBodyEffect data = new AS_BattleBodyEffect();
        effectList.dataList.Add(data);
		
		foreach (KeyValuePair<string, JSONValue> item in jsonObject)
        {
			if (String.Compare(item.Key, "mode", true) == 0)
            {
                // JSON numbers arrive as double and the int cast truncates toward zero: 2.9
                // becomes 2, and -1.5 becomes -1.
                data.mode = (int)item.Value.Number;
            }
			else if(String.Compare(item.Key, "effectType", true) == 0){
				data.effectType = (AS_EffectType)item.Value.Number;
            }
			else if(String.Compare(item.Key, "effectFileID", true) == 0)
			{
				data.effectFileID = (int)item.Value.Number;
			}
			else if(String.Compare(item.Key, "particleName", true) == 0)
			{
				data.particleName = item.Value.Str;
			}
			else if (String.Compare(item.Key, "effect", true) == 0)
            {
				data.effect = (int)item.Value.Number;
            }
			else if (String.Compare(item.Key, "posX", true) == 0)
			{
				data.posX = (float)item.Value.Number;
			}
			else if (String.Compare(item.Key, "posY", true) == 0)
			{
				data.posY = (float)item.Value.Number;
			}
            else if (String.Compare(item.Key, "posZ", true) == 0)
            {
                data.posZ = (float)item.Value.Number;
            }
        }
	}
	
	
	// 輸出BodyEffect的JSON物件
    public JSONObject BuildBodyEffectJSONObject(AS_BattleBodyEffect bodyEffect)
    {
        // Writes the same key names that ParseBodyEffectJSONObject reads, so a written effect
        // parses back to the same fields; ints and floats are widened to double.
        JSONObject bData = new JSONObject 
        {        
            {"mode",(double)bodyEffect.mode},
            {"effectType",(double)((int)bodyEffect.effectType)},
            {"effectFileID",(double)bodyEffect.effectFileID},
            {"effect",(double)bodyEffect.effect},
            {"particleName",bodyEffect.particleName},
            {"posX",(double)bodyEffect.posX},
            {"posY",(double)bodyEffect.posY},
            {"posZ",(double)bodyEffect.posZ}
			
        };

        return bData;
    }
	
	// 等待資料都好的時候，開始讀取
	IEnumerator WaitDataAndStart (){
		AS_Log.Warning("AS_BattleBodyEffect: Wait...");
		// Polls once per frame until the character and level tables report loaded and tipsWait is
		// false; the id list used by the loaders comes from the character table.
		while(AS_CharacterTable.Instance.loaded == false
			|| AS_LevelTable.Instance.loaded == false
			|| AS_GlobalData.Instance.tipsWait == true)
		{
			yield return null;
		}
		AS_Log.Warning("AS_BattleBodyEffect: Start load");

        // This uses the same editor rule as the bundle check: the combined file is used outside
        // the editor or when bundle download is forced on, and per-character files are used
        // otherwise.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor
            && Application.platform != RuntimePlatform.WindowsEditor))
            StartCoroutine(GetPackJSONUpdate());
        else
            StartCoroutine(GetRawJSONUpdate());
	}
	/******************************
	 * Interface
	 *****************************/
	// 讀資料
	public void LoadData(){
		// Reset sets loaded to false before the coroutine starts, so anyone polling waits for this
		// new load and not for an older one.
		Reset();
		StartCoroutine("WaitDataAndStart");
	}
	// 清除
	public void Reset(){
		loaded = false;
        // Each list is reset before the dictionary is cleared.
        if (effectTable != null)
        {
            foreach (KeyValuePair<int, AS_BattleBodyEffectList> item in effectTable)
            {
                item.Value.Reset();
            }
        }
        effectTable.Clear();
	}
    // 重新讀取
    public void Reload()
    {
        Reset();
        // Garbage is collected between clearing the old data and starting the new load.
        System.GC.Collect();
        LoadData();
    }
	
	// 本體特效檔
	// 升級為allpack
	public void UpgradeBodyEffectFile(){
		Reset();
		System.GC.Collect();
		// Both coroutines start in the same frame; WaitLoadBodyEffectAndUpgrade polls loaded,
		// which Reset just cleared, so writing begins only after GetJSONUpdate finishes.
		StartCoroutine(GetJSONUpdate());

        StartCoroutine(WaitLoadBodyEffectAndUpgrade());
	}
	// 等待角色資料列表讀完後升級本體特效
	IEnumerator WaitLoadBodyEffectAndUpgrade(){
		while(loaded == false){
			yield return null;
		}
		
		AS_Log.Warning("##################################");
		AS_Log.Warning("AS_BattleBodyEffectTable: UPGRADE START");
        // Id 0 is written first, in the same order the loaders use.
        UpgradeSingleBodyEffect(0);

		// 依序取出讀檔所需的值
		foreach (KeyValuePair<int, AS_CharacterDefine> data in AS_CharacterTable.Instance.GetCharacterTable())
        {
            int id = data.Key;
            if (id <= 0) continue;
            UpgradeSingleBodyEffect(id);
        }				
		
		AS_Log.Warning("##################################");
		AS_Log.Warning("AS_BattleBodyEffectTable: UPGRADE COMPLETE");
	}
	// 讀單一角色的本體特效並轉存
	private void UpgradeSingleBodyEffect(int charID){
		AS_BattleBodyEffectList effectList;
		// Ids missing from the table, for example after a failed read, are skipped, and no file is
		// written for them.
		if (!effectTable.TryGetValue(charID, out effectList)) return;
		
		string url = "AS_BodyEffect" + String.Format("{0:D4}", charID);
		// This writes into the same asdata/Effect folder that LoadSingleBodyEffect reads from.
		String outputFile = Application.dataPath + "/asdata/Effect/" + url + ".json";
		
        // save to file
        JSONObject allBattleBodyEffectObject = new JSONObject();
        // save 本體ID
        allBattleBodyEffectObject["id"] = charID;
        allBattleBodyEffectObject["effect"] = (JSONValue)effectList.BuildJSONObject();
        // save 檔名
        allBattleBodyEffectObject["effectFile1"] = AS_CharacterTable.Instance.GetCharDefine(charID).GetEffectFile(1);
        allBattleBodyEffectObject["effectFile2"] = AS_CharacterTable.Instance.GetCharDefine(charID).GetEffectFile(2);
        System.IO.File.WriteAllText(outputFile, allBattleBodyEffectObject.ToTabString());		
	}
	
	// 存一份本體特效
	public void SaveSingleBodyEffect(int charID,AS_BattleBodyEffectList curEffectList){
		
		string url = "AS_BodyEffect" + String.Format("{0:D4}", charID);
		String outputFile = Application.dataPath + "/asdata/Effect/" + url + ".json";
		
        // save to file
        JSONObject allBattleBodyEffectObject = new JSONObject();
        // save 本體ID
        allBattleBodyEffectObject["id"] = charID;
        // Saves the list the caller passes in, including its own effect file names; effectTable is
        // not updated.
        allBattleBodyEffectObject["effect"] = (JSONValue)curEffectList.BuildJSONObject();
        // save 檔名
        allBattleBodyEffectObject["effectFile1"] = (JSONValue)curEffectList.GetEffectFile(1);
        allBattleBodyEffectObject["effectFile2"] = (JSONValue)curEffectList.GetEffectFile(2);

        System.IO.File.WriteAllText(outputFile, allBattleBodyEffectObject.ToTabString());
		
	}
	
	/********************************
	 * 讀取
	 *****************************/
	// 讀取單一特效檔
	// battleCharID:本體ID
	// 用在220001
	public void LoadSingleBodyEffect(int battleCharID)
	{
        string url = "AS_BodyEffect" + String.Format("{0:D4}", battleCharID);
        float readTimer = 0.0f;
        String jsonString = "";

        string file = Application.dataPath + "/asdata/Effect/" + url + ".json";
        StreamReader sr = null;
        try
        {
            // Any failure to open or read the file is swallowed, leaving jsonString empty.
            sr = File.OpenText(file);
            jsonString = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();
        }
        catch (System.Exception)
        {
        }
              
        if(AS_GlobalData.Instance.isDebugShowLoadFileLog){
            AS_Log.Log("Elapased Time: " + readTimer + " to load " + url);
        }

        // A parse result of null adds nothing, so the id falls back to the empty list on lookup.
        jsonObject = JSONObject.Parse(jsonString);
        if (jsonObject != null)
            ParseBodyEffectList(jsonObject,battleCharID);        
	}

	// 回傳本體特效檔
    public AS_BattleBodyEffectList GetEffectTable(int battleCharID)
    {
        // 角色的特效檔
        AS_BattleBodyEffectList list = null;
        // 搜尋表格
        if (!effectTable.TryGetValue(battleCharID, out list)){
            // An unknown id logs a warning and returns the one shared emptyTable instance, so any
            // change a caller makes to it is seen by every later miss.
            AS_Log.Warning("ERROR: Fail to get effectTable Battle CharID:" + battleCharID);
			// 傳空檔
			return emptyTable;
		}
		
		return list;
    }
	
}
