/*
 * Loads the set of character IDs that can take part in a terrain exchange and keeps it in a
 * singleton that persists across scenes. LoadData empties the dictionary and runs GetJSONUpdate as
 * a coroutine. That coroutine reads JSON from a downloaded asset bundle when allowed, otherwise
 * from the streaming-assets file, then fills dataList keyed by charID and sets loaded. Callers
 * should wait for loaded before using IsTerrainExchangeChar.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class AS_SkillTerrainExchangeDefine
{
	public int id;

}

public class AS_SkillTerrainExchangeTable : MonoBehaviour 
{
	public static AS_SkillTerrainExchangeTable instance;


	private readonly string NAME = "AS_SkillTerrainExchange";
	public bool loaded = false;
	public Dictionary<int, AS_SkillTerrainExchangeDefine> dataList; 



	// Use this for initialization
	void Awake () 
	{
		// The first instance becomes the singleton and survives scene loads; any later copy
		// destroys its own GameObject.
		if(instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this.gameObject);
		}else{
			GameObject.Destroy(this.gameObject);
		}
	}

	void Start () 
	{
		LoadData();
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	// ------------------------------------------------------------------
	public void LoadData()
	{
		loaded = false;

		dataList = new Dictionary<int, AS_SkillTerrainExchangeDefine>();
		StartCoroutine(GetJSONUpdate());
	}
	
	// ------------------------------------------------------------------
	IEnumerator GetJSONUpdate()
	{
		float timeoutTimer;
		string jsonstr = "";
		
		// The bundle is tried only when CheckFile returns false for this path and the game is not
		// running in an editor with isDebugEditorDownloadAssetBundle turned off.
		if(!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") || 
		   (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && 
		    ( Application.platform==RuntimePlatform.OSXEditor || Application.platform==RuntimePlatform.WindowsEditor))) )
		{
			string filePath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if(File.Exists(filePath))
			{
				filePath = "file://" + filePath;
				WWW www = new WWW(filePath);
				yield return www;
				
				if(www.assetBundle != null)
				{
					TextAsset obj = (TextAsset)Instantiate(www.assetBundle.mainAsset);
					jsonstr = obj.text;
					www.assetBundle.Unload(false);
					
					AS_Log.Log(">>> "+NAME+" load asset bundle");
				}
				
				www.Dispose();
			}
		}
		
		if(jsonstr == "")
		{
			string filePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			if(Application.platform==RuntimePlatform.WindowsEditor)
			{
				yield return null;
				
				StreamReader strm = null;
				try{
					strm = File.OpenText(filePath);
				}catch(Exception exp){
					AS_Log.Error("ERROR: Data parsing error. File:" + filePath );
					AS_Log.Error("Exception:" + exp.ToString());
					yield break;
				}
				jsonstr = strm.ReadToEnd();
				strm.Close();
				strm.Dispose();
			}else{
				if(Application.platform!=RuntimePlatform.Android)
					filePath = "file://" + filePath;
				
				WWW www = new WWW(filePath);
				timeoutTimer = 0;
				// The wait ends after DEFAULT_READ_TIMEOUT seconds of summed frame time; a timeout
				// or an error exits without setting loaded.
				while(!www.isDone)
				{
					timeoutTimer+=Time.deltaTime;
					if(timeoutTimer>AS_Define.DEFAULT_READ_TIMEOUT)
						break;
					yield return null;
				}
				
				if(!www.isDone || !String.IsNullOrEmpty(www.error))
				{
					AS_Log.Log("Error or time out : "+www.error);
					yield break;
				}
				jsonstr = www.text;
			}
		}
		
		try
		{
			JSONObject json = JSONObject.Parse(jsonstr);
			if (json!=null)
			{
				JSONValue info = json.GetValue("terrainExchange");
				
				if(info.Type == JSONValueType.Array)
				{
					foreach (JSONValue v in info.Array)
					{
						AS_SkillTerrainExchangeDefine data = new AS_SkillTerrainExchangeDefine();
						// An entry without charID keeps id 0. A repeated id makes Add throw, the
						// catch below ends the loop, and later entries are skipped; for example,
						// charIDs 3, 3, 7 load only 3.
						if(v.Obj.ContainsKey("charID")) data.id = (int)v.Obj.GetValue("charID").Number;
						dataList.Add(data.id,data);
					}
				}
			}
		}catch(Exception e)
		{
			AS_Log.Error("ERROR: AS_QuestDefineTable:" + e.ToString());
		}

		// This is set even when parsing failed, so loaded means the attempt finished, not that
		// data exists.
		loaded = true;
	}

	public bool IsTerrainExchangeChar(int id) { return dataList.ContainsKey(id); }

	public void Reset()
	{
		dataList.Clear();
		loaded = false;
	}

	public void Reload()
	{
		Reset();
		GC.Collect();
		LoadData();
	}
}
