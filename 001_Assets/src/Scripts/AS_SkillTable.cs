/*
 * Singleton component that loads skill definitions from JSON and serves them by ID. LoadData
 * clears the map and starts WaitDataAndStart, which waits while AS_GlobalData.tipsWait is set and
 * then runs GetJSONUpdate. That coroutine reads five tables in turn, from a downloaded asset
 * bundle when the checks allow or else from StreamingAssets, and hands each parsed object to
 * ParseSkillTable. ParseSkillJSONObject builds each AS_SkillDefine and recurses for nested
 * functions. The map keeps the first definition seen for each positive ID, and callers should wait
 * for loaded before doing lookups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_SkillTable : MonoBehaviour 
{
	private static AS_SkillTable instance;
	
	/// <summary>
	/// Uses an existing component in the scene, or else creates a GameObject named SkillTable
	/// carrying one. Adding the component runs Awake at once, which makes it persistent and creates
	/// the map.
	/// </summary>
	public static AS_SkillTable Instance
	{
		get 
		{
			if(instance == null)
			{
				instance	= (AS_SkillTable) FindObjectOfType(typeof(AS_SkillTable));
				if(instance == null)
				{
					GameObject newInstance 	= new GameObject();
					newInstance.name		= "SkillTable";
					instance 				= (AS_SkillTable)newInstance.AddComponent(typeof(AS_SkillTable));
				}
			}
			return instance;
		}
	}
	
	/// <summary>
	/// False from Reset until GetJSONUpdate has tried every file, whether or not each one
	/// succeeded.
	/// </summary>
	public bool loaded = false;
	
	public Dictionary<int, AS_SkillDefine> skillMap;
	
	/// <summary>
	/// Returned for every unknown ID, so lookups never yield null; the same instance is shared by
	/// every miss.
	/// </summary>
	private AS_SkillDefine emptySkill = new AS_SkillDefine();

	void Awake() 
	{
		// A second copy destroys its own GameObject, so only one table survives scene loads and
		// keeps the map.
		if(instance != null && instance != this) 
		{
			GameObject.Destroy(gameObject);
		}
		else
	    {
			GameObject.DontDestroyOnLoad(gameObject);
			instance = this;
			Init();
	    }
	}

	void Start()
	{
		LoadData ();
	}
	
	void Init() 
	{
		skillMap = new Dictionary<int, AS_SkillDefine>();
	}
	
	IEnumerator GetJSONUpdate()
	{
		// Order matters: when two files define the same ID, the entry from the file earlier in
		// this list is kept.
		string[] assetPath = {"AS_Skill", "AS_SkillLeader", "AS_SkillTerrain", "AS_SkillBoss", "AS_SkillPlayer"};
		foreach(string path in assetPath)
		{
			float elapsedTime	= 0;
			string jsonContent = "";
			// The bundle is skipped when CheckFile returns true for the bundle path, or when
			// running in the Windows or macOS editor without isDebugEditorDownloadAssetBundle.
			// Only otherwise is an existing bundle file loaded.
			if(AS_Unity4FileCheckerClass.CheckFile(
					Application.persistentDataPath + "/GameData/" + path + ".unity3d"
					) 
			||(!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle 
			   && ((Application.platform == RuntimePlatform.OSXEditor) 
			   ||(Application.platform == RuntimePlatform.WindowsEditor))
			))
			{			}
			else
			{
				string file = Application.persistentDataPath + "/GameData/" + path + ".unity3d";
				if(System.IO.File.Exists(file))
				{
					file = "file://"+file;
					WWW dataWWW = new WWW(file);
					{
						yield return dataWWW;
						// If the bundle fails to load, jsonContent stays empty and the
						// StreamingAssets fallback below runs.
						if(dataWWW.assetBundle != null)
						{
							TextAsset dataTextAsset = Instantiate(dataWWW.assetBundle.mainAsset) as TextAsset;
							jsonContent = dataTextAsset.text;
							// Unload(false) frees the bundle but leaves objects already loaded
							// from it alive; the text has already been copied into jsonContent.
							dataWWW.assetBundle.Unload(false);
							AS_Log.Log(">>> " + path + " load asset bundle");
						}
						dataWWW.Dispose();
					}
				}
			}
			
			if(jsonContent == "") //if not using AssetBundle, then load data from StreamAsset
			{
				string filePath = Application.streamingAssetsPath + "/Data/" + path + ".json";
				
				// In the Windows editor the file is read synchronously after yielding one frame.
				// If it cannot be opened, this table is skipped and the loop moves to the next
				// path.
				if(Application.platform == RuntimePlatform.WindowsEditor)
				{
					yield return null;
					System.IO.StreamReader dataReader = null;
					try
					{
						dataReader = System.IO.File.OpenText(filePath);
					}
					catch (System.Exception e)
					{
						AS_Log.Error("ERROR: Data parsing error. File:" + filePath);
						AS_Log.Error("Exception:" + e.ToString());
						continue;
					}
					jsonContent = dataReader.ReadToEnd();
					dataReader.Close();
					dataReader.Dispose();
				}
				else
				{
					if(Application.platform != RuntimePlatform.Android)
					{
						filePath = "file://"+filePath;
					}
					
					WWW www = new WWW(filePath);
					
					// Polls once per frame, adding up frame time. After DEFAULT_READ_TIMEOUT
					// seconds it stops waiting, and a request that is not done falls into the
					// error branch and the table is skipped.
					elapsedTime = 0;
					while (!www.isDone)
					{
						elapsedTime += Time.deltaTime;
						if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT)
							break;
						yield return null;
					}
					if (www.isDone && string.IsNullOrEmpty(www.error))
					{
						jsonContent = www.text;
						if(AS_GlobalData.Instance.isDebugShowLoadFileLog)
								AS_Log.Log("Elapased Time: " + elapsedTime + " to load: " + path);
					}
					else
					{
						AS_Log.Error(string.Format("www fail!\n{0}", www.error));
						continue;
					}
				}
			}
	
			// Parse errors are logged per file and do not stop the remaining files from loading.
			try
			{
				JSONObject json = JSONObject.Parse(jsonContent);
				if(json != null)
					ParseSkillTable(json);
				else
					AS_Log.Error("ERROR: Fail to parse JSON file:" + path);
				
				json = null;
				
			}
	        catch (System.Exception e) 
			{
				AS_Log.Error("ERROR: Data parsing error. File:" + path);
				AS_Log.Error("Exception:" + e.ToString());
			}
		}
		// Set even when some files failed, so it means every file was attempted, not that all of
		// them loaded.
		loaded = true;
	}
	
	/// <summary>
	/// Scans every top-level value that is an array and turns its object elements into definitions.
	/// The top-level key names are not used, and non-array values and non-object elements are
	/// ignored.
	/// </summary>
	void ParseSkillTable(JSONObject jsonObject) 
	{
		foreach(KeyValuePair<string, JSONValue> jsonValuePair in jsonObject)
		{
			if(jsonValuePair.Value.Type == JSONValueType.Array)
			{
				foreach(JSONValue jsonValue in jsonValuePair.Value.Array)
				{
					if(jsonValue.Type == JSONValueType.Object)
					{
						AS_SkillDefine skillDef = ParseSkillJSONObject(jsonValue.Obj);
						// Entries whose parsed ID is zero or negative are dropped.
						if(skillDef.ID > 0)
						{
							// Dictionary.Add throws on a duplicate key; catching it keeps the
							// earlier definition and only logs the clash.
							try
							{
								skillMap.Add(skillDef.ID, skillDef);
							}
							catch(System.ArgumentException)
							{
								AS_Log.Log("AS_SkillTable : ID="+skillDef.ID+"alreadys exists");
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Matches each key case-insensitively and ignores unknown keys. Keys are handled in the
	/// object's iteration order, so a key that comes later can override a value set by an earlier
	/// one.
	/// </summary>
	AS_SkillDefine ParseSkillJSONObject(JSONObject jsonObject) 
	{
		AS_SkillDefine skillDefineInstance = new AS_SkillDefine();
		foreach(KeyValuePair<string, JSONValue> jsonValuePair in jsonObject)
		{
			if(string.Compare(jsonValuePair.Key, "id", true) == 0)
			{	
				// JSON numbers are doubles and the cast truncates toward zero, so 12.9 becomes 12.
				skillDefineInstance.ID = (int)jsonValuePair.Value.Number;
			}
			else if(string.Compare(jsonValuePair.Key, "singleID", true) == 0)
			{	
				skillDefineInstance.singleID = (int)jsonValuePair.Value.Number;
			}
			else if(string.Compare(jsonValuePair.Key, "singleIDMaxCount", true) == 0)
			{	
				skillDefineInstance.singleIDMaxCount = (int)jsonValuePair.Value.Number;
			}
			else if(string.Compare(jsonValuePair.Key, "type", true) == 0)
			{
				// An unrecognized type string leaves skillType at its default.
				if(string.Compare(jsonValuePair.Value.Str, "attack", true) == 0)
					skillDefineInstance.skillType = AS_SkillType.ATTACK;				
				else if(string.Compare(jsonValuePair.Value.Str, "heal", true) == 0)
					skillDefineInstance.skillType = AS_SkillType.HEAL;						
				else if(string.Compare(jsonValuePair.Value.Str, "support", true) == 0)
					skillDefineInstance.skillType = AS_SkillType.SUPPORT;			
				else if(string.Compare(jsonValuePair.Value.Str, "leader", true) == 0)
					skillDefineInstance.skillType = AS_SkillType.LEADER;
				else if(string.Compare(jsonValuePair.Value.Str, "terrain", true) == 0)
					skillDefineInstance.skillType = AS_SkillType.TERRAIN;
				else if(string.Compare(jsonValuePair.Value.Str, "player", true) == 0)
					skillDefineInstance.skillType = AS_SkillType.PLAYER;
			}
			else if(string.Compare(jsonValuePair.Key, "target", true) == 0)
			{
				// An unrecognized target string leaves targetType at its default.
				if(string.Compare(jsonValuePair.Value.Str, "self", true) == 0)
					skillDefineInstance.targetType = AS_SkillTargetType.SELF;
				else if(string.Compare(jsonValuePair.Value.Str, "ally", true) == 0)
					skillDefineInstance.targetType = AS_SkillTargetType.ALLY;
				else if(string.Compare(jsonValuePair.Value.Str, "team", true) == 0)
					skillDefineInstance.targetType = AS_SkillTargetType.TEAM;
				else if(string.Compare(jsonValuePair.Value.Str, "enemy", true) == 0)
					skillDefineInstance.targetType = AS_SkillTargetType.ENEMY;
				else if(string.Compare(jsonValuePair.Value.Str, "allEnemy", true) == 0)
					skillDefineInstance.targetType = AS_SkillTargetType.ALL_ENEMY;
				else if(string.Compare(jsonValuePair.Value.Str, "teamExcludeSelf", true) == 0)
					skillDefineInstance.targetType = AS_SkillTargetType.TEAM_EXCLUDE_SELF;
				else if(string.Compare(jsonValuePair.Value.Str, "environment", true) == 0)
					skillDefineInstance.targetType = AS_SkillTargetType.ENVIRONMENT;
			}
			else if(string.Compare(jsonValuePair.Key, "source", true) == 0 || string.Compare(jsonValuePair.Key, "selfCondition", true) == 0)
			{
				// The key spellings source and selfCondition both feed the same sourceCondition.
				AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.sourceCondition, jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "sourceOr", true) == 0 || string.Compare(jsonValuePair.Key, "selfConditionOr", true) == 0)
			{
				// Or-keys expect an array of condition objects, each parsed into the same Or
				// collection; a value that is not an array is ignored without any log.
				if(jsonValuePair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue jsonValue in jsonValuePair.Value.Array)
					{
						if(jsonValue.Type == JSONValueType.Object)
						{
							AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.sourceOrCondition, jsonValue.Obj);
						}
					}
				}
			}
			else if(string.Compare(jsonValuePair.Key, "condition", true) == 0 || string.Compare(jsonValuePair.Key, "targetCondition", true) == 0)
			{
				AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.targetCondition, jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "conditionOr", true) == 0 || string.Compare(jsonValuePair.Key, "targetConditionOr", true) == 0)
			{
				if(jsonValuePair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue jsonValue in jsonValuePair.Value.Array)
					{
						if(jsonValue.Type == JSONValueType.Object)
						{
							AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.targetOrCondition, jsonValue.Obj);
						}
					}
				}
			}
			else if(string.Compare(jsonValuePair.Key, "firstCheckSource", true) == 0 || string.Compare(jsonValuePair.Key, "firstCheckSelfCondition", true) == 0)
			{
				AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.firstCheckSourceCondition, jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "firstCheckSourceOr", true) == 0 || string.Compare(jsonValuePair.Key, "firstCheckSelfConditionOr", true) == 0)
			{
				if(jsonValuePair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue jsonValue in jsonValuePair.Value.Array)
					{
						if(jsonValue.Type == JSONValueType.Object)
						{
							AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.firstCheckSourceOrCondition, jsonValue.Obj);
						}
					}
				}
			}
			else if(string.Compare(jsonValuePair.Key, "firstCheck", true) == 0)
			{
				AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.firstCheckCondition, jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "firstCheckOr", true) == 0)
			{
				if(jsonValuePair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue jsonValue in jsonValuePair.Value.Array)
					{
						if(jsonValue.Type == JSONValueType.Object)
						{
							AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.firstCheckOrCondition, jsonValue.Obj);
						}
					}
				}
			}
			else if(string.Compare(jsonValuePair.Key, "endCondition", true) == 0)
			{
				AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.endCondition, jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "endConditionOr", true) == 0)
			{
				if(jsonValuePair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue jsonValue in jsonValuePair.Value.Array)
					{
						if(jsonValue.Type == JSONValueType.Object)
						{
							AS_SkillCondition.ParseConditionJSONObject(skillDefineInstance.endOrCondition, jsonValue.Obj);
						}
					}
				}
			}
			else if(string.Compare(jsonValuePair.Key, "modifier", true) == 0)
			{
				// Accepts either an array of modifier objects or a single object; any other value
				// type is logged as an error and nothing is applied.
				if(jsonValuePair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue jsonValue in jsonValuePair.Value.Array)
					{
						if(jsonValue.Type == JSONValueType.Object)
						{
							AS_Modifier.ParseModifierJSONObject(skillDefineInstance, jsonValue.Obj);
						}
					}
				}
				else if(jsonValuePair.Value.Type == JSONValueType.Object)
				{
					AS_Modifier.ParseModifierJSONObject(skillDefineInstance, jsonValuePair.Value.Obj);
				}
				else
				{
					AS_Log.Error("ERROR modifier define");
				}
			}
			else if(string.Compare(jsonValuePair.Key, "turn", true) == 0)
			{
				// A turn key sets the turn count and also forces the TURN apply type. An apply key
				// met after it can change the type again, e.g. turn 3 followed by apply once gives
				// ONCE with a max turn of 3.
				skillDefineInstance.SetMaxTurn((int)jsonValuePair.Value.Number);	
				skillDefineInstance.applyType = AS_SkillApplyType.TURN;
			}
			else if(string.Compare(jsonValuePair.Key, "apply", true) == 0)
			{
				// Any value other than once or turn, compared case-insensitively, becomes FOREVER.
				if(string.Compare(jsonValuePair.Value.Str, "once", true) == 0)
					skillDefineInstance.applyType = AS_SkillApplyType.ONCE;
				else if(string.Compare(jsonValuePair.Value.Str, "turn", true) == 0)
					skillDefineInstance.applyType = AS_SkillApplyType.TURN;
				else
					skillDefineInstance.applyType = AS_SkillApplyType.FOREVER;
			}
			else if(string.Compare(jsonValuePair.Key, "preFunction", true) == 0)
			{	
				// Nested functions go through this same method, so they accept every key a
				// top-level skill does, but they are stored only on their parent and never added
				// to skillMap.
				skillDefineInstance.preFunction = ParseSkillJSONObject(jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "postFunction", true) == 0)
			{	
				skillDefineInstance.postFunction = ParseSkillJSONObject(jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "hitFunction", true) == 0)
			{	
				skillDefineInstance.hitFunction = ParseSkillJSONObject(jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "override", true) == 0)
			{	
				// Each override key gets a fresh AS_DamageOverride before it is filled.
				skillDefineInstance.damageOverride = new AS_DamageOverride();
				AS_DamageOverride.ParseDamageOverrideJSONObject(skillDefineInstance.damageOverride, jsonValuePair.Value.Obj);
			}
			else if(string.Compare(jsonValuePair.Key, "displayValue", true) == 0)
			{	
				skillDefineInstance.displayValue = (float)jsonValuePair.Value.Number;
			}
			else if(string.Compare(jsonValuePair.Key, "power", true) == 0)
			{	
				// power is truncated to an int, while rate and displayValue keep their fractions.
				skillDefineInstance.power = (int)jsonValuePair.Value.Number;
			}
			else if(string.Compare(jsonValuePair.Key, "rate", true) == 0)
			{	
				skillDefineInstance.rate = (float)jsonValuePair.Value.Number;
			}
		}
		
		return skillDefineInstance;
	}
	
	/// <summary>
	/// Reset has to come first, because skillMap.Add rejects IDs that are already present. The
	/// coroutine is started by name, so StopCoroutine with the same name can cancel it.
	/// </summary>
	public void LoadData()
	{
		Reset();
		StartCoroutine("WaitDataAndStart");
	}
	
	IEnumerator WaitDataAndStart()
	{
		if(AS_GlobalData.Instance.tipsWait)
		{
			AS_Log.Warning("AS_SkillTable: Wait...");
			// Checks the flag once per frame until it clears.
			while(AS_GlobalData.Instance.tipsWait)
				yield return 0;
		}
	
		AS_Log.Warning("AS_SkillTable: Start load");
		// Runs as a separate coroutine, so this one ends at once and loaded is the only sign that
		// loading has finished.
		StartCoroutine(GetJSONUpdate());

	}

	public void Reset()
	{
		// Needs skillMap, which Init creates during Awake.
		skillMap.Clear();
		loaded = false;
	}
	
	public void Reload()
	{
		Reset ();
		// Forces a collection between clearing the old definitions and loading the new ones.
		System.GC.Collect ();
		LoadData ();
	}
	
	public AS_SkillDefine GetSkillDefine(int skillID)
	{
		AS_SkillDefine res = null;
		// Reads through Instance rather than this object's own map. A missing ID logs an error and
		// returns emptySkill instead of null.
		if(!Instance.skillMap.TryGetValue(skillID, out res))
		{
			res = emptySkill;
			AS_Log.Error("ERROR: GetSkillDefine: skillID not exist:"+skillID);
		}
		return res;
	}
}
