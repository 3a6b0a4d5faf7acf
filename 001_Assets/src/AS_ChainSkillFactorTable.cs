/*
 * Keeps one persistent map from chain-skill ID to a list of damage-up values, loaded from a single
 * JSON data file. Start begins loading automatically. GetJSONUpdate reads an asset bundle when
 * allowed, otherwise the streaming-assets JSON; ParseTable hands the chainSkill object to
 * ParseAllJSONObject, which builds one AS_ChainSkillFactor per key. A failed file read ends the
 * coroutine early and leaves loaded false, while a parse error still sets it true.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

/*
 * Chain skill factor
 */
public class AS_ChainSkillFactorTable : MonoBehaviour {
	// the instance
	private static AS_ChainSkillFactorTable instance;
	/// <summary>
	/// Finds the component in the scene or creates one on a new object named ChainSkillFactor.
	/// </summary>
	public static AS_ChainSkillFactorTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AS_ChainSkillFactorTable)FindObjectOfType(typeof(AS_ChainSkillFactorTable));
				if (instance == null)
				{
					GameObject go = new GameObject();
					go.name = "ChainSkillFactor";
					instance = (AS_ChainSkillFactorTable)go.AddComponent(typeof(AS_ChainSkillFactorTable));
				}
			}
			return instance;
		}
	}

	private readonly string NAME = "AS_ChainSkillFactor";
	public bool loaded = false;

	public Dictionary<int, AS_ChainSkillFactor> chainSkillFactorMap;

	private AS_ChainSkillFactor emptyChainSkillFactor = new AS_ChainSkillFactor();

	void Awake()
	{
		if(instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		
		instance = this;
		
		Init();
	}

	void Start () {
		// Loading begins as soon as the component starts, without waiting on tipsWait.
		LoadData();
	}
	
	private void Init()
	{
		chainSkillFactorMap = new Dictionary<int, AS_ChainSkillFactor>();
	}

	private IEnumerator GetJSONUpdate()
	{
		float elapsed = 0.0f;
		string jsonText = "";

		// Bundle only when CheckFile is false and, in the Windows or macOS editor, only with
		// isDebugEditorDownloadAssetBundle set.
		if( !(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") ||
		    (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)))  )
		{
			string bundleURL = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if( File.Exists(bundleURL) )
			{
				bundleURL = "file://" + bundleURL;
				WWW www = new WWW(bundleURL);
				yield return www;
				if ( www.assetBundle != null )
				{
					TextAsset textAsset = (TextAsset)Instantiate( www.assetBundle.mainAsset );
					jsonText = textAsset.text;
					www.assetBundle.Unload( false );
					AS_Log.Log(">>> AS_ChainSkillFactor load asset bundle");
				}
				www.Dispose();
			}
		}
		
		if( jsonText == "" )
		{
			string path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			
			if( Application.platform == RuntimePlatform.WindowsEditor )
			{
				yield return null;
				StreamReader sr = null;
				try {
					sr = File.OpenText(path);
				}
				catch (Exception loadErr) {
					AS_Log.Error("ERROR: Data parsing error. File:"+path);
					AS_Log.Error("Exception:"+loadErr.ToString());
					// Leaves the coroutine before loaded is set, so loaded stays false after a
					// failed read.
					yield break;
				}
				jsonText = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
			}
			else
			{
				if( Application.platform != RuntimePlatform.Android ){
					path = "file://"+path;
				}
				WWW www = new WWW( path );	// オフラインキャッシュにあるデータを
				while(!www.isDone) {
					// 読込中はフレーム戻し
					elapsed += Time.deltaTime;
					if( elapsed >= AS_Define.DEFAULT_READ_TIMEOUT )
						break;
					yield return null;
				}
				if( !www.isDone || !String.IsNullOrEmpty( www.error ) )
				{
					AS_Log.Error(string.Format("www fail!\n{0}", www.error));
					yield break;
				}
				jsonText = www.text;
			}
		}

		// elapsed stays zero on the bundle and Windows editor paths, since only the WWW loop adds
		// to it.
		if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
		{
			AS_Log.Log("Elapased Time: " + elapsed + " to load: " + NAME);
		}

		try
		{
			JSONObject jsonObject = JSONObject.Parse(jsonText);
			if(jsonObject != null )
				ParseTable(jsonObject);
			else
				AS_Log.Error("Invalid file: " + NAME);

			jsonObject = null;
		}
		catch (Exception loadErr)
		{
			AS_Log.Error("Error AS_ChainSkillFactorTable: " + loadErr.ToString() );
		}

		// Reached after any successful read, even if parsing threw.
		loaded = true;
		yield break;
	}

	private void ParseTable(JSONObject jsonObject)
	{
		//基本情報
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// Only the chainSkill key is read, and its value is expected to be an object.
			if( string.Compare(pair.Key, "chainSkill", true) == 0)
			{
				ParseAllJSONObject(pair.Value.Obj);
			}
		}
	}
	private void ParseAllJSONObject(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if( pair.Value.Type == JSONValueType.Object )
			{
				// Keys must be integer strings: a non-numeric key throws FormatException, and keys
				// such as 1 and 01 map to the same ID so Add throws; either stops the parse,
				// caught in GetJSONUpdate.
				int id = Convert.ToInt32(pair.Key);
				AS_ChainSkillFactor factor = new AS_ChainSkillFactor();
				factor.id = id;
				ParseFactorJSONObject(pair.Value.Obj, factor );
				chainSkillFactorMap.Add( id, factor );
			}
			
			
		}
	}
	public  void ParseFactorJSONObject(JSONObject jsonObject, AS_ChainSkillFactor factor)
	{
		// Each number in damageUp is appended in order as a float, so [10, 20.5] adds 10 then
		// 20.5; a non-array value is ignored.
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if( string.Compare(pair.Key, "damageUp", true) == 0)
			{
				if( pair.Value.Type == JSONValueType.Array )
				{
					foreach (JSONValue v in pair.Value.Array)
					{
						factor.damageUp.Add( (float)v.Number );
					}
				}
			}
		}
	}
	public void LoadData()
	{
		// Keeps existing entries; Reload calls Reset first to start from an empty map.
		loaded = false;
		StartCoroutine(GetJSONUpdate());
	}

	public void Reset(){
		// Replaces the dictionary instead of clearing it, so references to the old map keep their
		// entries.
		chainSkillFactorMap = new Dictionary<int, AS_ChainSkillFactor>();
		loaded = false;
	}
	public void Reload() {
		Reset();
		
		GC.Collect();
		
		LoadData();
	}

	public AS_ChainSkillFactor GetChainSkillFactor(int id)
	{
		AS_ChainSkillFactor factor;
		if( chainSkillFactorMap.TryGetValue(id, out factor) )
		{
			return factor;
		}else
		{
			AS_Log.Log("ChainSkillFactor "+id+" not find !");
			// Unknown IDs are logged and all receive the same shared empty factor.
			return emptyChainSkillFactor;
		}
	}

}
