/*
 * Singleton MonoBehaviour that holds three tables of per-character positions, scales and a shadow
 * flag, keyed by id. LoadData is called from Start and runs a coroutine. It looks for the JSON
 * text in a downloaded asset bundle, then in Resources, then in StreamingAssets, and passes it to
 * ParseJson. ParseJson picks a row format from the file's Version. Callers poll loaded and
 * notExist to learn when loading has finished. SaveData writes the row format with named vectors
 * under version 100, and SaveDataNew writes the flat 16-value format under version 101.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using System.IO;
using System.Collections.Generic;

public class AS_CharacterFullPosTable : MonoBehaviour
{
	/// <summary>
	/// Set either by Awake or by the Instance getter. The getter creates a host object when none
	/// exists in the scene.
	/// </summary>
	private static AS_CharacterFullPosTable instance;

	public Dictionary<int, AS_CharPosDefine>	PosTable;
	public Dictionary<int, AS_CharPosDefine>	PosMTable;
	public Dictionary<int, AS_CharPosDefine>	PosLTable;
	public JSONObject		jsonObject;

	//----------------------------------------------------------------------(Singleton)
	public static AS_CharacterFullPosTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AS_CharacterFullPosTable) FindObjectOfType(typeof(AS_CharacterFullPosTable));

				if (instance == null)
				{
					GameObject container = new GameObject();
					container.name = "CharacterFullPosTable";
					// AddComponent runs Awake on the new component, so Init has already created
					// the dictionaries by the time instance is returned.
					instance = (AS_CharacterFullPosTable) container.AddComponent(typeof(AS_CharacterFullPosTable));
				}
			}
			return instance;
		}
	}

	//----------------------------------------------------------------------(MonoBehaviour)
	void Awake ()
	{
		// Only the first instance survives scene loads. Duplicates are destroyed before Init, so
		// only the surviving instance ever allocates the tables.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
			Init();
		}
	}

	//------------------------------------------------------
	void Start ()
	{
		// The tables stay empty until the loading coroutine finishes, so readers must wait for
		// loaded to become true.
		LoadData();
	}

	//------------------------------------------------------
	public void Reset()
	{
		// Relies on Init having run; calling it before Awake would hit null dictionaries.
		PosTable.Clear();
		PosMTable.Clear();
		PosLTable.Clear();

		loaded = false;
		notExist = false;
	}

	//------------------------------------------------------
	public void Reload()
	{
		// Clears the tables and flags first, so loaded reads false until the new load completes.
		Reset();

		System.GC.Collect();

		LoadData();
	}

	//------------------------------------------------------
	public void Init()
	{
		PosTable = new Dictionary<int, AS_CharPosDefine>();
		PosMTable = new Dictionary<int, AS_CharPosDefine>();
		PosLTable = new Dictionary<int, AS_CharPosDefine>();
	}

	//------------------------------------------------------
	IEnumerator GetJSONUpdate()
	{
		float timer = 0.0f;
		string text = "";

		string path = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
		
		// The bundle branch runs only when CheckFile returns false for the path and the code is
		// not running in the Windows or OSX editor with isDebugEditorDownloadAssetBundle false.
		if(!(AS_Unity4FileCheckerClass.CheckFile(path) || (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle==false && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor))))
		{
			if(File.Exists(path))
			{
				path = "file://"+path;
				WWW www = new WWW(path);
				yield return www;
				
				if(www.assetBundle!=null)
				{
					// The text is the main asset's string form. Unload(false) releases the bundle
					// but keeps objects already loaded from it.
					if(www.assetBundle.mainAsset!=null) text = ""+www.assetBundle.mainAsset;
					www.assetBundle.Unload(false);
					
					AS_Log.Log(">>> AS_CharacterFullPosTable load asset bundle");
				}
				www.Dispose();
			}	
		}

		if(string.IsNullOrEmpty(text))
		{
			// Fallback used when no bundle was read or the bundle's text was empty.
			Object obj = Resources.Load("GameData/" + NAME);
			
			if(obj!=null)
			{
				TextAsset txtAsset = (TextAsset)obj;
				if(txtAsset!=null) text = txtAsset.text;
			}
			else AS_Log.Log("File no find : "+NAME);
		}

		// process the path depending on the platform
		if(string.IsNullOrEmpty(text))
		{
			string load_path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			
			// In the Windows editor the file is read synchronously after yielding one frame. If
			// the file cannot be opened, the coroutine ends with loaded still false and notExist
			// unchanged.
			if (Application.platform == RuntimePlatform.WindowsEditor) {
				yield return null;
				
				StreamReader reader = null;
				try {
					reader = File.OpenText(load_path);
				} catch (System.Exception e) {
					AS_Log.Error("ERROR: Data parsing error. File:"+NAME);
					AS_Log.Error("Exception:"+e.ToString());
					
					yield break;
				}
				text = reader.ReadToEnd();
				reader.Close();
				reader.Dispose();
			}
			else
			{
				if (Application.platform != RuntimePlatform.Android) load_path = "file://" + load_path;
				
				WWW load_www = new WWW(load_path);
				// Polls each frame until the request finishes or DEFAULT_READ_TIMEOUT seconds of
				// frame time have passed. On a timeout or an error, notExist is set and the
				// coroutine ends without setting loaded.
				while(!load_www.isDone) 
				{
					timer += Time.deltaTime;
					if(timer > AS_Define.DEFAULT_READ_TIMEOUT) break;
					
					yield return null;
				}
				
				if(load_www.isDone == false || !string.IsNullOrEmpty(load_www.error))
				{
					AS_Log.Log("Error or time out : "+load_www.error);
					
					notExist = true;
					
					yield break;
				}
				
				text = load_www.text;
	        }
		}
		
        // assign the stored JSON string to new JSONObject
        try
        {
            // A null parse result sets notExist. A thrown exception, including one raised while
            // filling the tables, is only logged and leaves any rows already added in place.
            jsonObject = JSONObject.Parse(text);
	        if(jsonObject != null)
	        {
	        	ParseJson(jsonObject);
	        }
	        else
	        {
	        	notExist = true;
	        		
	            AS_Log.Error("ERROR: Fail to parse JSON file:"+NAME);
	        }
        }
        catch (System.Exception e)
        {
        	AS_Log.Error("ERROR: Data parsing error. File:"+NAME);
        	AS_Log.Error("Exception:"+e.ToString());
        }
        
        // Reached after both a successful and a failed parse, so loaded alone does not mean the
        // tables are filled.
        loaded = true;
	}
  
    //-----------------------------------------------------------------
    private readonly string NAME = "AS_CharacterFullPosDefine";
    /// <summary>
    /// Read from the file. Values above 100 select the flat "data" row format in ParseJson.
    /// </summary>
    public 	int		version = 0;
    
    private void ParseJson(JSONObject JObj)
    {
        JSONValue value;

		value = JObj.GetValue("Version");
		if(value!=null) version = (int)value.Number;

		value = JObj.GetValue("CharFullPos");
        // Each of the three sections clears its table only when its array is non-empty. A missing
        // or empty section leaves the table's current contents untouched.
        if (value != null && value.Type == JSONValueType.Array) 
		{
			AS_Log.Log("CharFullPos list Length "+value.Array.Length);
			if (value.Array.Length > 0)
			{
				PosTable.Clear();
				if(version>100)
				{
					foreach(JSONValue jsonValue in value.Array)
					{
						ParsePosTableJSONObjectNew(jsonValue.Obj, PosTable);
					}
				}
				else
				{
					foreach(JSONValue jsonValue in value.Array)
					{
						ParsePosTableJSONObject(jsonValue.Obj, PosTable);
					}
				}
			}
        }

		value = JObj.GetValue("CharFullMPos");
        if (value != null && value.Type == JSONValueType.Array) 
		{
			AS_Log.Log("CharFullMPos list Length "+value.Array.Length);
			if (value.Array.Length > 0)
			{
				PosMTable.Clear();
				if(version>100)
				{
					foreach(JSONValue jsonValue in value.Array)
					{
						ParsePosTableJSONObjectNew(jsonValue.Obj, PosMTable);
					}
				}
				else
				{
					foreach(JSONValue jsonValue in value.Array)
					{
						ParsePosTableJSONObject(jsonValue.Obj, PosMTable);
					}
				}
			}
        }

		value = JObj.GetValue("CharFullLPos");
        if (value != null && value.Type == JSONValueType.Array) 
		{
			AS_Log.Log("CharFullLPos list Length "+value.Array.Length);
			if (value.Array.Length > 0)
			{
				PosLTable.Clear();
				if(version>100)
				{
					foreach(JSONValue jsonValue in value.Array)
					{
						ParsePosTableJSONObjectNew(jsonValue.Obj, PosLTable);
					}
				}
				else
				{
					foreach(JSONValue jsonValue in value.Array)
					{
						ParsePosTableJSONObject(jsonValue.Obj, PosLTable);
					}
				}
			}
        }
	}

	//------------------------------------------------------
	private void ParsePosTableJSONObject(JSONObject jsonObject, Dictionary<int, AS_CharPosDefine> list)
	{
		// Reads one row in the format with named vectors. Each vector key must hold an array of at
		// least three numbers, or indexing throws.
		AS_CharPosDefine posData = new AS_CharPosDefine();
		
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{

			if (string.Compare(pair.Key, "id", true) == 0)
			{
				posData.id = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key, "Pos", true) == 0)
			{
				posData.Pos = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "PosBG", true) == 0)
			{
				posData.PosBG = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "PosShd", true) == 0)
			{
				posData.PosShd = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "Scale", true) == 0)
			{
				posData.Scale = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "ScaleShd", true) == 0)
			{
				posData.ScaleShd = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}

			// A separate if from the chain above. Since no other key matches ShadowEnable, the
			// result is the same.
			if (string.Compare(pair.Key, "ShadowEnable", true) == 0)
			{
				posData.ShadowEnable = pair.Value.Boolean;
			}
		}

        // Rows with an id of zero or less are dropped. A duplicate id makes Add throw; the error
        // is caught and logged, and the first row with that id is kept.
        if(posData.id>0)
        {
            try
            {
                list.Add(posData.id, posData);
            }
            catch (System.Exception e)
            {
            	AS_Log.Error("ERROR: File : "+NAME+" ID: "+posData.id);
                AS_Log.Error("Exception:"+e.ToString());
            }
        }
	}
  
     //------------------------------------------------------
    //將檔案讀入
    IEnumerator WaitDataAndStart()
    {
    	// Starts the loader as its own coroutine and returns after one frame without waiting for
    	// it, so completion is signalled only through loaded and notExist.
    	StartCoroutine(GetJSONUpdate());
        
        yield return null;
    }

    //------------------------------------------------------
    //外部指令讀入
    public bool loaded = false;
    public bool notExist = false;
    
    public void LoadData()
    {
        // Cleared here and set again by GetJSONUpdate once parsing is attempted.
        loaded = false;
        
        StartCoroutine("WaitDataAndStart");
    }

    //------------------------------------------------------
    //寫出資料
    public void SaveData()
    {
    	// Writes the format with named vectors under version 100, so a reload parses the file with
    	// ParsePosTableJSONObject. Only keys above zero are written, and rows are sorted by id so
    	// the output order is stable.
    	JSONObject jsonObject = new JSONObject();
    	
    	jsonObject["Version"] = (JSONValue)100.0f;
    	
        List<AS_CharPosDefine> temp = new List<AS_CharPosDefine>();
        foreach(KeyValuePair<int, AS_CharPosDefine> pair in PosTable)
        {
            if (pair.Key > 0)
            {
                temp.Add(pair.Value);
            }
        }
        temp.Sort(delegate(AS_CharPosDefine a, AS_CharPosDefine b)
        {
        	return a.id.CompareTo(b.id);
        });

		JSONArray tableArray = new JSONArray();
        for (int i = 0; i < temp.Count; i++) 
        {
			tableArray.Add(ParesObject(temp[i]));
        }
        jsonObject["CharFullPos"] = tableArray;

        temp.Clear();
        foreach(KeyValuePair<int, AS_CharPosDefine> pair in PosMTable)
        {
            if (pair.Key > 0)
            {
                temp.Add(pair.Value);
            }
        }
        temp.Sort(delegate(AS_CharPosDefine a, AS_CharPosDefine b)
        {
        	return a.id.CompareTo(b.id);
        });

		tableArray = new JSONArray();
        for (int i = 0; i < temp.Count; i++) 
        {
			tableArray.Add(ParesObject(temp[i]));
        }
        jsonObject["CharFullMPos"] = tableArray;

        temp.Clear();
        foreach(KeyValuePair<int, AS_CharPosDefine> pair in PosLTable)
        {
            if (pair.Key > 0)
            {
                temp.Add(pair.Value);
            }
        }
        temp.Sort(delegate(AS_CharPosDefine a, AS_CharPosDefine b)
        {
        	return a.id.CompareTo(b.id);
        });

		tableArray = new JSONArray();
        for (int i = 0; i < temp.Count; i++) 
        {
			tableArray.Add(ParesObject(temp[i]));
        }
        jsonObject["CharFullLPos"] = tableArray;

		string path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
        // The same text is written both to StreamingAssets and to the Patch/GameData folder under
        // the project data path.
        File.WriteAllText(path, jsonObject.ToTabString());
		path = Application.dataPath + "/Patch/GameData/" + NAME + ".json";
		File.WriteAllText(path, jsonObject.ToTabString());
    }
    
    //------------------------------------------------------
    private JSONObject ParesObject(AS_CharPosDefine data)
	{
		// Wraps the row with its own id as the key, so the written id always matches the row.
		return ParesObject(new KeyValuePair<int, AS_CharPosDefine>(data.id, data));
	}

	//------------------------------------------------------
    private JSONObject ParesObject(KeyValuePair<int, AS_CharPosDefine> pair)
	{
        JSONObject obj = new JSONObject();
        // The id comes from the dictionary key, not from the row's id field.
        obj["id"] = (JSONValue)pair.Key;
        
		JSONArray pos = new JSONArray();
		pos.Add((JSONValue)pair.Value.Pos.x);
		pos.Add((JSONValue)pair.Value.Pos.y);
		pos.Add((JSONValue)pair.Value.Pos.z);
        obj["Pos"] = pos;

		pos = new JSONArray();
		pos.Add((JSONValue)pair.Value.PosBG.x);
		pos.Add((JSONValue)pair.Value.PosBG.y);
		pos.Add((JSONValue)pair.Value.PosBG.z);
        obj["PosBG"] = pos;

		pos = new JSONArray();
		pos.Add((JSONValue)pair.Value.PosShd.x);
		pos.Add((JSONValue)pair.Value.PosShd.y);
		pos.Add((JSONValue)pair.Value.PosShd.z);
        obj["PosShd"] = pos;

		pos = new JSONArray();
		pos.Add((JSONValue)pair.Value.Scale.x);
		pos.Add((JSONValue)pair.Value.Scale.y);
		pos.Add((JSONValue)pair.Value.Scale.z);
        obj["Scale"] = pos;

		pos = new JSONArray();
		pos.Add((JSONValue)pair.Value.ScaleShd.x);
		pos.Add((JSONValue)pair.Value.ScaleShd.y);
		pos.Add((JSONValue)pair.Value.ScaleShd.z);
        obj["ScaleShd"] = pos;

		obj["ShadowEnable"] = (JSONValue)pair.Value.ShadowEnable;
		
		return obj;
    }
    
	//------------------------------------------------------
	private void ParsePosTableJSONObjectNew(JSONObject jsonObject, Dictionary<int, AS_CharPosDefine> list)
	{
		AS_CharPosDefine posData = new AS_CharPosDefine();
		
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "id", true) == 0)
			{
				posData.id = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key, "data", true) == 0)
			{
				// The array must hold at least 16 values in this order: Pos, PosBG, PosShd, Scale
				// and ScaleShd as x, y, z triples at indices 0 to 14, then ShadowEnable at 15.
				JSONArray data = pair.Value.Array;
				
				posData.Pos = new Vector3((float)data[0].Number, (float)data[1].Number, (float)data[2].Number);
				posData.PosBG = new Vector3((float)data[3].Number, (float)data[4].Number, (float)data[5].Number);
				posData.PosShd = new Vector3((float)data[6].Number, (float)data[7].Number, (float)data[8].Number);
				posData.Scale = new Vector3((float)data[9].Number, (float)data[10].Number, (float)data[11].Number);
				posData.ScaleShd = new Vector3((float)data[12].Number, (float)data[13].Number, (float)data[14].Number);

				posData.ShadowEnable = data[15].Boolean;
			}
		}

        // Unlike the named-vector parser, a duplicate id is not caught here. The exception stops
        // the section loop and is logged by the try block in GetJSONUpdate, so the later sections
        // are not loaded.
        if(posData.id>0)
        {
            list.Add(posData.id, posData);
        }
	}

    //------------------------------------------------------
    //寫出資料
    public void SaveDataNew()
    {
    	JSONObject jsonObject = new JSONObject();
    	
    	// Version 101 makes ParseJson choose ParsePosTableJSONObjectNew on reload. Unlike
    	// SaveData, every key is written, rows are left in dictionary order, and there is no
    	// filter on id.
    	jsonObject["Version"] = (JSONValue)101.0f;

		JSONArray table = new JSONArray();
        foreach(KeyValuePair<int, AS_CharPosDefine> pair in PosTable)
        {
			table.Add(ParesObjectNew(pair));
        }
        jsonObject["CharFullPos"] = table;

		table = new JSONArray();
        foreach(KeyValuePair<int, AS_CharPosDefine> pair in PosMTable)
        {
			table.Add(ParesObjectNew(pair));
        }
        jsonObject["CharFullMPos"] = table;

		table = new JSONArray();
        foreach(KeyValuePair<int, AS_CharPosDefine> pair in PosLTable)
        {
			table.Add(ParesObjectNew(pair));
        }
        jsonObject["CharFullLPos"] = table;

		string path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
        File.WriteAllText(path, jsonObject.ToTabString());
		path = Application.dataPath + "/Patch/GameData/" + NAME + ".json";
		File.WriteAllText(path, jsonObject.ToTabString());
    }
    
    //------------------------------------------------------
    private JSONObject ParesObjectNew(KeyValuePair<int, AS_CharPosDefine> pair)
	{
        JSONObject obj = new JSONObject();
        obj["id"] = (JSONValue)pair.Key;
        
		// Flattens the row into the same 16-value layout that ParsePosTableJSONObjectNew reads
		// back. For example, Pos (1, 2, 3) with shadow on becomes [1, 2, 3, …, true].
		JSONArray data = new JSONArray();
		
		data.Add((JSONValue)pair.Value.Pos.x);
		data.Add((JSONValue)pair.Value.Pos.y);
		data.Add((JSONValue)pair.Value.Pos.z);
		
		data.Add((JSONValue)pair.Value.PosBG.x);
		data.Add((JSONValue)pair.Value.PosBG.y);
		data.Add((JSONValue)pair.Value.PosBG.z);
		
		data.Add((JSONValue)pair.Value.PosShd.x);
		data.Add((JSONValue)pair.Value.PosShd.y);
		data.Add((JSONValue)pair.Value.PosShd.z);
		
		data.Add((JSONValue)pair.Value.Scale.x);
		data.Add((JSONValue)pair.Value.Scale.y);
		data.Add((JSONValue)pair.Value.Scale.z);
		
		data.Add((JSONValue)pair.Value.ScaleShd.x);
		data.Add((JSONValue)pair.Value.ScaleShd.y);
		data.Add((JSONValue)pair.Value.ScaleShd.z);
		
		data.Add((JSONValue)pair.Value.ShadowEnable);
		
        obj["data"] = (JSONValue)data;

        return obj;
    }

}
