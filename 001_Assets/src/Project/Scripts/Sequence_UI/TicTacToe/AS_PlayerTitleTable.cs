/*
 * Loads the player title table from a JSON file, or from an asset bundle holding it, into a list
 * of small title records that other code reads by index or looks up by id. One persistent instance
 * lives across scene loads. Start kicks off a coroutine that fetches the file, parses it and then
 * sets loaded, while notExist marks a failed fetch or an unparsable file. Reload clears the list
 * and runs the same load again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class AS_PlayerTitleDefine
{
	public AS_PlayerTitleDefine()
	{
	}
	
	public int id = 0;
	public int playerSkillId = 0;
	public bool hideFromPlayer = false;
}

public class AS_PlayerTitleTable : MonoBehaviour
{
	public static AS_PlayerTitleTable instance;
	
	private readonly string FILENAME="AS_PlayerTitleTable";
	private List<AS_PlayerTitleDefine> dataList;
	public bool loaded = false;		// 로딩기다림
	public bool notExist = false;	// 만일
	
	/// <summary>
	/// Returned by Find when no id matches. It is one shared object with id 0, skill 0 and not
	/// hidden, so any change a caller makes to it shows up on every later miss.
	/// </summary>
	private AS_PlayerTitleDefine emptyData = new AS_PlayerTitleDefine();

	
	void Awake()
	{
		// The first instance keeps itself and survives scene loads; any later copy destroys its
		// own GameObject.
		if(instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	void Start()
	{
		LoadData();		
	}
	
	void Update()
	{
		
	}
	
	public void LoadData()
	{
		loaded = false;
		dataList = new List<AS_PlayerTitleDefine>();
		StartCoroutine(GetJSONUpdate());
	}
	IEnumerator GetJSONUpdate() {
		string path = "";
		string tmp = "";
		bool bCheckFile=false;
		// The path depends on the debug flag and the platform. With the debug flag set, or outside
		// the editor, the bundle under persistentDataPath is used; in the editor otherwise, the
		// JSON under streamingAssetsPath is used. When CheckFile returns true, the streaming JSON
		// path replaces the bundle path.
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
				// Plain file text is taken only when running in the editor; elsewhere tmp stays
				// empty if the response is not a bundle.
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
	
	public void ParseJSONObject(JSONObject JObj)
	{
		JSONValue valueTemp;
		AS_PlayerTitleDefine titleTemp;
		
		valueTemp = JObj.GetValue("playerTitle");
		if(valueTemp.Type == JSONValueType.Array)
		{
			foreach(JSONValue itemValue in valueTemp.Array)
			{
				titleTemp = new AS_PlayerTitleDefine();
				
				foreach(KeyValuePair<string, JSONValue> entry in itemValue.Obj)
				{
					if(string.Compare(entry.Key, "id", true) == 0)
					{
						titleTemp.id = (int)entry.Value.Number;
					}
					else if(string.Compare(entry.Key, "skill", true) == 0)
					{
						titleTemp.playerSkillId = (int)entry.Value.Number;
					}
					else if(string.Compare(entry.Key, "hide", true) == 0)
					{
						// Any value above zero hides the title; zero or a negative value leaves it
						// visible.
						titleTemp.hideFromPlayer = ((int)entry.Value.Number > 0);
					}
				}
				
				dataList.Add(titleTemp);
			}
		}
		
		
		
	}
	
	public void Reset()
	{
		dataList.Clear();
		loaded = false;
	}
	
	public void Reload()
	{
		Reset();
		System.GC.Collect();
		LoadData();
	}
	
	public int GetCount(){return dataList.Count;}
	
	/// <summary>
	/// The index must lie in 0 to GetCount() - 1; otherwise the list throws.
	/// </summary>
	public AS_PlayerTitleDefine GetData(int index){return dataList[index];}
	
	public AS_PlayerTitleDefine Find(int id)
	{
		AS_PlayerTitleDefine findInfo;
		findInfo = dataList.Find(x => x.id == id);
		if(findInfo != null)
			return findInfo;
		
		return emptyData;
	}
	
}
