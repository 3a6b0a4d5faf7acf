/*
 * Loads the airship skill table once per app session as a persistent singleton and indexes it two
 * ways: by skill id, and by character id to skill id. Awake claims the single instance and creates
 * both maps, and Start then calls LoadData. A coroutine reads JSON text from a downloaded asset
 * bundle or from the copy in Resources, and ParseJSONObject fills both maps from it. Callers
 * should wait for loaded before using Find or FindCaptainSkill, because lookups made during
 * loading see empty maps.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class AS_AirShipSkillTable : MonoBehaviour
{
	readonly string NAME = "AS_AirshipSkillTable";
	/// <summary>
	/// Becomes true when the load coroutine ends, even when no data was found or parsing failed, so
	/// it marks completion rather than success.
	/// </summary>
	public bool loaded = false;
	
	public Dictionary<int, AS_AirShipSkillDefine> dataMap;
	/// <summary>
	/// Maps a character id to the skill id whose charList contains it; when several skills list the
	/// same character, the first one parsed wins.
	/// </summary>
	public Dictionary<int, int> captainSkill;
	
	static AS_AirShipSkillTable instance = null;
	void Awake()
	{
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
	
	public static AS_AirShipSkillTable Instance() 
	{
		return instance;
	}
	
	void Init()
	{
		dataMap = new Dictionary<int, AS_AirShipSkillDefine>();
		captainSkill = new Dictionary<int, int>();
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
		captainSkill.Clear();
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
		Reset();
		StartCoroutine(GetJSONUpdate());
	}
	
	IEnumerator GetJSONUpdate()
	{
		string data = "";
		// Devices always try the downloaded bundle, while the Unity editor tries it only when the
		// debug flag is set.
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
					TextAsset textAsset = (TextAsset) Instantiate(www.assetBundle.mainAsset);
					data = textAsset.text;
					www.assetBundle.Unload(false);
					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				www.Dispose();
			}
		}

		// An empty string here means no bundle file existed or it held no asset, so the copy
		// shipped in Resources is used instead.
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
		
		jsonValue = JObj.GetValue("airshipSkill");
		if(jsonValue != null && jsonValue.Type == JSONValueType.Object)
		{
			foreach(KeyValuePair<string, JSONValue> pair in jsonValue.Obj)
			{
				int key = 0;
				// Entries whose key is not an integer are skipped, but each entry is stored under
				// its own data.id, not under the JSON key, and a repeated id keeps the first
				// entry.
				if(int.TryParse(pair.Key, out key))
				{	
					AS_AirShipSkillDefine data = new AS_AirShipSkillDefine();
					data.ParseJSONObject(pair.Value.Obj);
					try {
						if(!dataMap.ContainsKey(data.id))
							dataMap.Add(data.id, data);
					}
					catch (Exception e) {
						AS_Log.Error("airshipSkillTable Add ID " + data.id + " Exception:" + e.ToString());
					}
					
					for(int i=0; i<data.charList.Count; i++)
					{
						int charID = data.charList[i];
						try {
							if(!captainSkill.ContainsKey(charID))
								captainSkill.Add(charID, data.id);
							else
								AS_Log.Error("airshipSkillTable duplicate captainSkill ID " + data.id + " char " + charID);
						}
						catch (Exception e) {
							AS_Log.Error("airshipSkillTable duplicate captainSkill ID " + data.id + " char " + charID + " Exception:" + e.ToString());
						}
					}
				}
			}
		}
	}
	
	public AS_AirShipSkillDefine Find(int id)
	{
		AS_AirShipSkillDefine data = null;
		// An unknown id returns null, because TryGetValue leaves data at its default.
		if(dataMap.TryGetValue(id, out data))
			return data;
		else
			return data;
	}
	
	public int FindCaptainSkill(int charID)
	{
		// A character with no captain skill gets 0.
		int data = 0;
		if(captainSkill.TryGetValue(charID, out data))
			return data;
		else
			return data;
	}
}
