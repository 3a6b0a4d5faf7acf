/*
 * Keeps one persistent table of ability definitions keyed by integer ID, loaded from JSON.
 * LoadData clears the map, waits each frame until AS_GlobalData reports tipsWait false, then runs
 * GetJSONUpdate. GetJSONUpdate reads each listed data name from a downloaded asset bundle when
 * allowed, and otherwise from the streaming-assets JSON file. Each parsed object becomes an
 * AS_AbilityDefine via ParseAbilityJSONObject and is stored by ID; loaded turns true once every
 * name has been tried, whether or not it succeeded. GetAbilityDefine falls back to one shared
 * empty definition.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

/*
 * Ability
 * AS_AbilityTalbe
 */
public class AS_AbilityTable : MonoBehaviour {
	// the instance
	private static AS_AbilityTable instance;
	/// <summary>
	/// Searches the scene first, then creates an object named AbilityTable holding the component;
	/// AddComponent runs Awake at once, so the map exists before the getter returns.
	/// </summary>
	public static AS_AbilityTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AS_AbilityTable)FindObjectOfType(typeof(AS_AbilityTable));
				if (instance == null)
				{
					GameObject go = new GameObject();
					go.name = "AbilityTable";
					instance = (AS_AbilityTable)go.AddComponent(typeof(AS_AbilityTable));
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Set true at the end of GetJSONUpdate and false by Reset, so it means loading finished, not
	/// that it succeeded.
	/// </summary>
	public bool loaded = false;

	/// <summary>
	/// Null until Init runs in Awake; Reset and GetAbilityDefine rely on it existing.
	/// </summary>
	public Dictionary<int, AS_AbilityDefine> abilityMap;

	/// <summary>
	/// One shared fallback handed out for every unknown ID, so all misses receive the same object.
	/// </summary>
	private AS_AbilityDefine emptyAbility = new AS_AbilityDefine();

	void Awake()
	{
		// A later copy destroys its own object, so only the first registered instance survives
		// scene loads.
		if(instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		
		instance = this;
		
		Init();
	}

	/// <summary>
	/// Nothing here starts loading; LoadData or Reload has to be called.
	/// </summary>
	void Start () {
	}
	
	private void Init()
	{
		abilityMap = new Dictionary<int, AS_AbilityDefine>();
	}


	/// <summary>
	/// Tries each name in turn; a failed read skips to the next name, and a parse exception is
	/// logged without ending the loop.
	/// </summary>
	private IEnumerator GetJSONUpdate() {
		string[] names = new string[]{ "AS_Ability" };
		foreach(string name in names)
		{
			float elapsed = 0.0f;
			string jsonText = "";
			// The bundle is tried only when CheckFile returns false for the bundle file and,
			// inside the Windows or macOS editor, only when isDebugEditorDownloadAssetBundle is
			// set.
			if( !(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + name + ".unity3d") ||
			   (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)))  )
			{
				string bundleURL = Application.persistentDataPath + "/GameData/" + name + ".unity3d";
				if( File.Exists(bundleURL) )
				{
					bundleURL = "file://" + bundleURL;
					WWW www = new WWW(bundleURL);
					yield return www;
					if ( www.assetBundle != null )
					{
						// The bundle's main asset is read as a TextAsset holding the JSON, then
						// the bundle is unloaded while keeping loaded objects.
						TextAsset textAsset = (TextAsset)Instantiate( www.assetBundle.mainAsset );
						jsonText = textAsset.text;
						www.assetBundle.Unload( false );
						AS_Log.Log(">>> " + name + " load asset bundle");
					}
					www.Dispose();
				}
			}
			
			// Still empty means no bundle was used or it held no text, so the streaming-assets
			// JSON is read instead.
			if( jsonText == "" )
			{
				string path = Application.streamingAssetsPath + "/Data/" + name + ".json";
				
				// The Windows editor yields one frame, then reads the file synchronously; failing
				// to open it logs and moves to the next name.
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
						continue;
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
					// Polls once per frame, summing Time.deltaTime, and stops waiting once the
					// total reaches DEFAULT_READ_TIMEOUT.
					while(!www.isDone) {
						// 読込中はフレーム戻し
						elapsed += Time.deltaTime;
						if( elapsed >= AS_Define.DEFAULT_READ_TIMEOUT )
							break;
						yield return null;
					}
					// A timeout or a reported error skips this name, so its abilities are missing
					// from the map.
					if( !www.isDone || !String.IsNullOrEmpty( www.error ) )
					{
						AS_Log.Error(string.Format("www fail!\n{0}", www.error));
						continue;
					}
					jsonText = www.text;

					if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
					{
						AS_Log.Log("Elapased Time: " + elapsed + " to load: " + name);
					}
				}
			}
			
			try
			{
				JSONObject jsonObject = JSONObject.Parse(jsonText);
				if(jsonObject != null )
					ParseAbilityTable(jsonObject);
				else
					AS_Log.Error("ERROR: Fail to parse JSON file:" + name);

				jsonObject = null;
			}
			catch (Exception loadErr)
			{
				AS_Log.Error("ERROR: Data parsing error. File:" + name);
				AS_Log.Error("Exception:"+loadErr.ToString());
			}
		}
		

		// Set even if every name failed.
		loaded = true;
		yield break;
	}

	/// <summary>
	/// Reads every top-level array whatever its key; elements that are not objects are ignored.
	/// </summary>
	private void ParseAbilityTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if( pair.Value.Type == JSONValueType.Array)
			{
				foreach( JSONValue valueObject in pair.Value.Array )
				{
					if( valueObject.Type == JSONValueType.Object )
					{
						AS_AbilityDefine ability = ParseAbilityJSONObject(valueObject.Obj);
						// IDs of zero or below are dropped; a repeated ID keeps the first
						// definition, because Dictionary.Add throws ArgumentException, which is
						// only logged.
						if( ability.ID > 0)
						{
							try {
								abilityMap.Add(ability.ID, ability);
							}
							catch(ArgumentException)
							{
								AS_Log.Log("AS_AbilityTable : ID="+ability.ID+ "alreadys exists" );
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Keys match case-insensitively and unknown keys are ignored, so an absent field keeps the new
	/// object's default.
	/// </summary>
	private AS_AbilityDefine ParseAbilityJSONObject(JSONObject jsonObject)
	{
		AS_AbilityDefine abilityDefine = new AS_AbilityDefine();

		foreach( var pair in jsonObject){
			
			if( string.Compare(pair.Key, "id", true) == 0)
			{
				// The number is truncated toward zero, so 12.7 becomes 12.
				abilityDefine.ID = (int)pair.Value.Number;
			}
			else if( string.Compare(pair.Key, "type", true) == 0 )
			{
				// An unrecognised type string leaves applyType at its default.
				if( string.Compare(pair.Value.Str, "always", true) == 0 )
					abilityDefine.applyType = AS_AbilityApplyType.ALWAYS; 
				else if( string.Compare(pair.Value.Str, "attack", true) == 0 )
					abilityDefine.applyType = AS_AbilityApplyType.ATTACK; 
				else if( string.Compare(pair.Value.Str, "defence", true) == 0 )
					abilityDefine.applyType = AS_AbilityApplyType.DEFENCE; 
			}
			else if( string.Compare(pair.Key, "rate", true) == 0 )
			{
				abilityDefine.rate = (float)pair.Value.Number; 
			}
			else if( string.Compare(pair.Key, "selfCondition", true) == 0)
			{
				// Accepts one object or an array of objects; every entry is merged into the same
				// selfCondition.
				if( pair.Value.Type == JSONValueType.Object )
				{
					AS_SkillCondition.ParseConditionJSONObject(abilityDefine.selfCondition, pair.Value.Obj);
				}
				else if( pair.Value.Type == JSONValueType.Array )
				{
					foreach( JSONValue valueObject in pair.Value.Array ){
						if( valueObject.Type == JSONValueType.Object ){
							AS_SkillCondition.ParseConditionJSONObject(abilityDefine.selfCondition, valueObject.Obj);
						}
					}
				}
			}
			else if( string.Compare(pair.Key, "selfConditionOr", true) == 0)
			{
				// The Or variants accept only an array; a single object is ignored.
				if( pair.Value.Type == JSONValueType.Array )
				{
					foreach( JSONValue valueObject in pair.Value.Array ){
						if( valueObject.Type == JSONValueType.Object ){
							AS_SkillCondition.ParseConditionJSONObject(abilityDefine.selfOrCondition, valueObject.Obj);
						}
					}
				}
			}
			else if( string.Compare(pair.Key, "targetCondition", true) == 0)
			{
				if( pair.Value.Type == JSONValueType.Object )
				{
					AS_SkillCondition.ParseConditionJSONObject(abilityDefine.targetCondition, pair.Value.Obj);
				}
				else if( pair.Value.Type == JSONValueType.Array )
				{
					foreach( JSONValue valueObject in pair.Value.Array ){
						if( valueObject.Type == JSONValueType.Object ){
							AS_SkillCondition.ParseConditionJSONObject(abilityDefine.targetCondition, valueObject.Obj);
						}
					}
				}
			}
			else if( string.Compare(pair.Key, "targetConditionOr", true) == 0)
			{
				if( pair.Value.Type == JSONValueType.Array )
				{
					foreach( JSONValue valueObject in pair.Value.Array ){
						if( valueObject.Type == JSONValueType.Object ){
							AS_SkillCondition.ParseConditionJSONObject(abilityDefine.targetOrCondition, valueObject.Obj);
						}
					}
				}
			}
			else if( string.Compare(pair.Key, "override", true) == 0)
			{
				// Each override key builds a fresh AS_DamageOverride, replacing any earlier one.
				abilityDefine.damageOverride = new AS_DamageOverride();
				AS_DamageOverride.ParseDamageOverrideJSONObject(abilityDefine.damageOverride, pair.Value.Obj);
			}
			else if( string.Compare(pair.Key, "function", true) == 0)
			{
				// One object or an array of objects is accepted, each turned into a modifier
				// attached to this definition; any other type is logged as an error.
				if( pair.Value.Type == JSONValueType.Array )
				{
					foreach (JSONValue v in pair.Value.Array)
					{
						if( v.Type == JSONValueType.Object ){
							AS_Modifier.ParseAbilityModifierJSONObject(abilityDefine, v.Obj);
						}
					}
				}
				else if( pair.Value.Type == JSONValueType.Object ){
					AS_Modifier.ParseAbilityModifierJSONObject(abilityDefine, pair.Value.Obj);
				}else
				{
					AS_Log.Error("ERROR modifier define");
				}
			}
		}
		return abilityDefine;
	}

	public void LoadData()
	{
		Reset();
		// Started by name, so it can also be stopped by name.
		StartCoroutine("WaitDataAndStart");
	}

	private IEnumerator WaitDataAndStart()
	{
		AS_Log.Warning("AS_AbilityTable: Wait...");
		while( AS_GlobalData.Instance.tipsWait )
		{
			yield return null;
		}
		AS_Log.Warning("AS_AbilityTable: Start load");

		StartCoroutine(GetJSONUpdate());
	}

	public void Reset(){
		// Clears the dictionary in place, so references held elsewhere see it emptied.
		abilityMap.Clear();
		loaded = false;
	}
	public void Reload() {
		Reset();
		
		// Collects garbage between dropping old definitions and loading new ones; LoadData then
		// clears the map a second time.
		GC.Collect();
		
		LoadData();
	}

	public AS_AbilityDefine GetAbilityDefine(int abilityID)
	{
		AS_AbilityDefine ability = null;

		// Reads through Instance rather than this object, so the registered singleton's map is
		// used.
		if(!Instance.abilityMap.TryGetValue(abilityID,out ability))
		{
			ability = emptyAbility;
			AS_Log.Error("ERROR: GetAbilityDefine: abilityID not exist:"+abilityID);
		}
		return ability;
	}

}
