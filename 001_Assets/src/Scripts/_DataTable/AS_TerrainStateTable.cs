/*
 * Loads terrain state definitions from a JSON table into a persistent singleton lookup keyed by
 * ID. Awake keeps one AS_TerrainStateTable across scene loads and creates its dictionary, then
 * Start calls LoadData, which clears the map, waits while AS_GlobalData's tipsWait flag is set,
 * and runs GetJSONUpdate as a coroutine. That coroutine tries a downloaded asset bundle under
 * persistentDataPath first, falls back to the JSON under StreamingAssets, and turns each object in
 * the table's top-level arrays into an AS_TerrainStateDefine. Find answers lookups and returns a
 * shared empty definition for unknown IDs. AS_TerrainStateDefine adds positions, a resist list, an
 * effect file and AND/OR condition lists to a support skill definition.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

[Serializable]
public class AS_TerrainStateLauncher
{
	public int ID;
	public int startTurn;
	public bool isRepeat = false;
	public int coolDown = 0;
	public float rate = 0.0f;
	
	public int coolDownCounter = 0;
}

/// <summary>
/// Support-skill definition with terrain data; every instance, including the shared empty one, gets
/// skillType SUPPORT from the constructor whatever the JSON says.
/// </summary>
[Serializable]
public class AS_TerrainStateDefine : AS_SupportDefine
{
    /// <summary>
    /// Filled from the "pos" key, either an array of numbers or a single number; each value is cast
    /// with (int), so 2.7 becomes 2.
    /// </summary>
    public List<int> posList = new List<int>();
	public int randomPos= 0;
	/// <summary>
	/// Character IDs filled from "resistChar" (array or single number) and checked by
	/// InResistCharList.
	/// </summary>
	public List<int> resistCharList = new List<int>();
	
	public string effectFile = "";
	
    /// <summary>
    /// targetCondition is an AND list where every entry must pass; targetOrCondition is an OR list
    /// where one passing entry is enough.
    /// </summary>
    public List<AS_SkillCondition> targetCondition = new List<AS_SkillCondition>();
    public List<AS_SkillCondition> targetOrCondition = new List<AS_SkillCondition>();
	
    /// <summary>
    /// Filled from the "firstCheck" object and the "firstCheckOr" array, with the same AND/OR rules
    /// as the target lists.
    /// </summary>
    public List<AS_SkillCondition> firstCheckCondition = new List<AS_SkillCondition>(); // only check when start
    public List<AS_SkillCondition> firstCheckOrCondition = new List<AS_SkillCondition>(); // only check when start
	
    public AS_TerrainStateDefine() : base()
    {
		skillType = AS_SkillType.SUPPORT;
    }
	
	/// <summary>
	/// Writes the inherited maxTurn; the parser calls it for the "turn" key and sets applyType to
	/// TURN at the same time.
	/// </summary>
	public void SetMaxTurn(int _maxTurn)
	{
		maxTurn = _maxTurn;
	}
	
	/// <summary>
	/// Stops at the first failing condition; an empty list returns true.
	/// </summary>
	public bool CheckTargetCondition(AS_BattleCharacterBaseClass targetChar)
	{
		foreach (AS_SkillCondition cond in targetCondition)
        {
            if (!cond.IsValid(targetChar)) return false;
		}
        return true;
    }
    /// <summary>
    /// An empty OR list counts as passed. Otherwise, with two conditions where only the second is
    /// valid, the loop returns true on the second.
    /// </summary>
    public bool CheckTargetOrCondition(AS_BattleCharacterBaseClass targetChar)
    {
        if (targetOrCondition.Count == 0) return true;
        foreach (AS_SkillCondition cond in targetOrCondition)
        {
            if (cond.IsValid(targetChar)) return true;
        }
        return false;
    }
	
	/// <summary>
	/// Same AND rule as CheckTargetCondition, applied to the firstCheck list.
	/// </summary>
	public bool CheckFirstCheckCondition(AS_BattleCharacterBaseClass targetChar)
	{
		foreach (AS_SkillCondition cond in firstCheckCondition)
        {
            if (!cond.IsValid(targetChar)) return false;
		}
        return true;
    }
    /// <summary>
    /// Same OR rule as CheckTargetOrCondition: an empty list passes, otherwise one valid condition
    /// is enough.
    /// </summary>
    public bool CheckFirstCheckOrCondition(AS_BattleCharacterBaseClass targetChar)
    {
        if (firstCheckOrCondition.Count == 0) return true;
        foreach (AS_SkillCondition cond in firstCheckOrCondition)
        {
            if (cond.IsValid(targetChar)) return true;
        }
        return false;
    }
	
	/// <summary>
	/// True if any of the four modifier lists inherited from AS_SupportDefine has at least one
	/// entry.
	/// </summary>
	public bool HaveModifier()
	{
		return ((alwaysModifierList.Count > 0) || (turnModifierList.Count > 0) 
		   || (sectionModifierList.Count > 0) || (onceModifierList.Count > 0));
	}
	
	public bool InResistCharList(int charID)
	{
		return resistCharList.Contains(charID);
	}
}

public class AS_TerrainStateTable : MonoBehaviour
{
	/// <summary>
	/// Set by Awake or by the lazy Instance getter; Awake destroys any later copy.
	/// </summary>
	private static AS_TerrainStateTable instance;

	public bool loaded = false;
	
	public Dictionary<int, AS_TerrainStateDefine> dataMap;
	/// <summary>
	/// Find returns this same object for every missing ID, so a change a caller makes to it is seen
	/// by every later miss.
	/// </summary>
	private AS_TerrainStateDefine emptyTerrainState = new AS_TerrainStateDefine();
    
	/// <summary>
	/// Looks up an existing component first, otherwise creates a GameObject named
	/// "TerrainStateTable". Adding the component runs its Awake at once, which sets instance and
	/// calls Init before the getter returns.
	/// </summary>
	public static AS_TerrainStateTable Instance
	{
		get
		{
			if(instance == null)
			{
				instance = (AS_TerrainStateTable)FindObjectOfType(typeof(AS_TerrainStateTable));
				
				if(instance == null)
				{
					GameObject newObj = new GameObject();
					newObj.name = "TerrainStateTable";
					instance = (AS_TerrainStateTable)newObj.AddComponent(typeof(AS_TerrainStateTable));
				}
			}

			return instance;
		}
	}

	
	/// <summary>
	/// Init must run before Reset or LoadData, because both use dataMap, which is null until Init
	/// creates it.
	/// </summary>
	void Awake()
	{
		if(instance != null && instance != this)
		{
			Destroy(this.gameObject);
		}
		else
		{
			DontDestroyOnLoad(this.gameObject);
			
			instance = this;
			
			Init();
		}
	}
	
	/// <summary>
	/// Loading starts only after Awake, so until the coroutine finishes dataMap is empty and loaded
	/// is false.
	/// </summary>
	void Start()
	{
		LoadData();
	}
	
    
	#region Interface

	void Init()
	{
		dataMap = new Dictionary<int, AS_TerrainStateDefine>();
	}
    
	IEnumerator GetJSONUpdate()
	{
		// Only one table name is listed; the loop handles each name the same way.
		string[] files = new string[]{"AS_TerrainState"};

		foreach (string filename in files)
		{
			string bundleName = filename;
			float time = 0.0f;
			string returnJsonString = "";

			// load data
			if (!AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + bundleName + ".unity3d")
				&& (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
					||(Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)))
			{
				// Reached only when AS_Unity4FileCheckerClass.CheckFile returns false for the
				// bundle path, and either the debug download flag is set or the app is not running
				// in the macOS or Windows editor.
				string url = Application.persistentDataPath + "/GameData/" + bundleName + ".unity3d";
				
				if (System.IO.File.Exists(url))
				{
					url = "file://" + url;
					
					WWW www = new WWW(url);
					
					yield return www;
					
					// If the bundle fails to load, returnJsonString stays empty and the
					// StreamingAssets fallback runs. Unload(false) frees the bundle but keeps the
					// TextAsset that was already instantiated.
					if (www.assetBundle != null)
					{
						TextAsset mainAsset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
						returnJsonString = mainAsset.text;
						www.assetBundle.Unload(false);
						AS_Log.Log(">>> " + bundleName + " load asset bundle");
					}
					www.Dispose();
				}
			}

			// streaming assets
			if (returnJsonString == "")
			{
				// streamingAssets path
				string filePath = Application.streamingAssetsPath + "/Data/" + bundleName + ".json";

				if (Application.platform == RuntimePlatform.WindowsEditor)
				{
					yield return null;

					System.IO.StreamReader streamReader = null;
	 
					try
                    {
						 streamReader = System.IO.File.OpenText( filePath );
					}
					catch (System.Exception ex)
					{
						AS_Log.Error("ERROR: Data parsing error. File:" + filePath);
						AS_Log.Error("Exception:" + ex.ToString());
						// A file that cannot be opened is logged and skipped, so no parsing is
						// attempted for it.
						continue;
					}
	 
					returnJsonString = streamReader.ReadToEnd();
					streamReader.Close();
					streamReader.Dispose();
                }            
                else
                {
                    if (Application.platform != RuntimePlatform.Android)
                    {
						filePath = "file://" + filePath;
                    }
					WWW www = new WWW(filePath);
					// Polls one frame at a time and adds up Time.deltaTime. The loop gives up once
					// the total reaches AS_Define.DEFAULT_READ_TIMEOUT, even if the request is
					// still running.
					while (!www.isDone)
					{
						time += Time.deltaTime;
						if (time >= AS_Define.DEFAULT_READ_TIMEOUT)
							break;
						yield return null;
					}

					// A timeout or a WWW error skips parsing for this file.
					if (!www.isDone || !string.IsNullOrEmpty(www.error))
					{
						AS_Log.Error(string.Format("www fail!\n{0}", www.error));
						continue;
					}

					returnJsonString = www.text;

					if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
						AS_Log.Log("Elapased Time: " + time + " to load: " + bundleName);
				}
			}
		
			// Parse or table errors are logged rather than rethrown, so the loop moves on and
			// loaded is still set afterwards.
			try
			{
				JSONObject jsonObject = JSONObject.Parse(returnJsonString);

				if (jsonObject != null)
					ParseTable(jsonObject);
				else AS_Log.Error("ERROR: Fail to parse JSON file:" + bundleName);
				
				jsonObject = null;
			}
			catch (System.Exception ex)
			{
				AS_Log.Error("ERROR: Data parsing error. File:" + bundleName);
				AS_Log.Error("Exception:" + ex.ToString());
			}
		}
		
		// Means the load attempt has finished, not that it succeeded; the map may be empty or
		// partly filled.
		loaded = true;
	}
    
    
    /// <summary>
    /// Only top-level values that are arrays are read. Entries with ID 0 or below are dropped, and
    /// a duplicate ID keeps the first entry and logs the later one. For example,
    /// {"a":[{"id":3},{"id":3},{"id":0}]} gives a map with the single key 3.
    /// </summary>
    private void ParseTable(JSONObject jsonObject)
	{
    	foreach (KeyValuePair<string, JSONValue> keyvaluePair in jsonObject)
		{
			if (keyvaluePair.Value.Type == JSONValueType.Array)
			{
				foreach (JSONValue newJSONValue in keyvaluePair.Value.Array)
				{
					if (newJSONValue.Type == JSONValueType.Object)
					{
						AS_TerrainStateDefine data = ParseTerrainStateGroupJSONObject(newJSONValue.Obj);
						
						if (data.ID > 0)
						{
							try
							{
								dataMap.Add(data.ID, data);
							}
							catch(ArgumentException)
							{
								AS_Log.Log("AS_TerrainStateTable : ID=" + data.ID + "alreadys exists");
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Keys are matched case-insensitively and unknown keys are ignored. Keys are handled in the
	/// order they appear, so "turn" followed by "apply":"once" ends up ONCE while keeping maxTurn.
	/// </summary>
	private AS_TerrainStateDefine ParseTerrainStateGroupJSONObject(JSONObject jsonObject)
	{
		AS_TerrainStateDefine newTerrain = new AS_TerrainStateDefine();

		foreach (KeyValuePair<string, JSONValue> keyvaluePair in jsonObject)
		{
			if (string.Compare(keyvaluePair.Key, "id", true) == 0)
			{
				newTerrain.ID = (int)keyvaluePair.Value.Number;
			}
			else if (String.Compare(keyvaluePair.Key, "condition", true) == 0)
			{
				// "condition" and "firstCheck" are read as single objects; "conditionOr" and
				// "firstCheckOr" must be arrays, and elements that are not objects are skipped.
				AS_SkillCondition.ParseConditionJSONObject(newTerrain.targetCondition, keyvaluePair.Value.Obj);
			}
			else if (String.Compare(keyvaluePair.Key, "conditionOr", true) == 0)
			{
                if (keyvaluePair.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue newJSONValue in keyvaluePair.Value.Array)
					{
						if (newJSONValue.Type == JSONValueType.Object)
						{
							AS_SkillCondition.ParseConditionJSONObject(newTerrain.targetOrCondition, newJSONValue.Obj);
						}
					}
				}
			}
			else if (String.Compare(keyvaluePair.Key, "firstCheck", true) == 0)
			{
				AS_SkillCondition.ParseConditionJSONObject(newTerrain.firstCheckCondition, keyvaluePair.Value.Obj);
			}
			else if (String.Compare(keyvaluePair.Key, "firstCheckOr", true) == 0)
			{
                if (keyvaluePair.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue newJSONValue in keyvaluePair.Value.Array)
					{
						if (newJSONValue.Type == JSONValueType.Object)
						{
							AS_SkillCondition.ParseConditionJSONObject(newTerrain.firstCheckOrCondition, newJSONValue.Obj);
						}
					}
				}
			}
			else if (String.Compare(keyvaluePair.Key, "modifier", true) == 0)
			{
				// Accepts an array of modifier objects or a single object. Any other type is
				// logged and the rest of the entry is still parsed.
				if (keyvaluePair.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue newJSONValue in keyvaluePair.Value.Array)
					{
						if (newJSONValue.Type == JSONValueType.Object)
						{
							AS_Modifier.ParseModifierJSONObject(newTerrain, newJSONValue.Obj);
						}
					}
				}
				else if (keyvaluePair.Value.Type == JSONValueType.Object)
				{
					AS_Modifier.ParseModifierJSONObject(newTerrain, keyvaluePair.Value.Obj);
				}
				else
				{
					AS_Log.Error("ERROR modifier define");
				}
			}
			else if (String.Compare(keyvaluePair.Key, "turn", true) == 0)
			{
				newTerrain.SetMaxTurn((int)keyvaluePair.Value.Number);
				newTerrain.applyType = AS_SkillApplyType.TURN;
			}
			else if (String.Compare(keyvaluePair.Key, "apply", true) == 0)
			{
				// Compared case-insensitively; any string other than "once" or "turn" gives
				// FOREVER.
				if(String.Compare(keyvaluePair.Value.Str, "once", true) == 0)
					newTerrain.applyType = AS_SkillApplyType.ONCE;
				else if(String.Compare(keyvaluePair.Value.Str, "turn", true) == 0)
					newTerrain.applyType = AS_SkillApplyType.TURN;
				else
					newTerrain.applyType = AS_SkillApplyType.FOREVER;
			}
			else if (String.Compare(keyvaluePair.Key, "effectFile", true) == 0)
			{
				newTerrain.effectFile = keyvaluePair.Value.Str;
			}
			else if (String.Compare(keyvaluePair.Key, "pos", true) == 0)
			{
				// Cleared first, so a repeated "pos" key replaces the list. A value that is
				// neither an array nor a number leaves it empty.
				newTerrain.posList.Clear();
				
				if (keyvaluePair.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue newJSONValue in keyvaluePair.Value.Array)
					{
						int pos = (int)newJSONValue.Number;
						newTerrain.posList.Add(pos);
					}
				}
				else if (keyvaluePair.Value.Type == JSONValueType.Number)
				{
					int pos = (int)keyvaluePair.Value.Number;
					newTerrain.posList.Add(pos);
				}
			}
			else if (String.Compare(keyvaluePair.Key, "randomPos", true) == 0)
			{
				newTerrain.randomPos = (int)keyvaluePair.Value.Number;
			}
			else if (String.Compare(keyvaluePair.Key, "resistChar", true) == 0)
			{
				newTerrain.resistCharList.Clear();
				
				if (keyvaluePair.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue newJSONValue in keyvaluePair.Value.Array)
					{
						int charID = (int)newJSONValue.Number;
						newTerrain.resistCharList.Add(charID);
					}
				}
				else if (keyvaluePair.Value.Type == JSONValueType.Number)
				{
					int charID = (int)keyvaluePair.Value.Number;
					newTerrain.resistCharList.Add(charID);
				}
			}
		}

		return newTerrain;
	}

	/// <summary>
	/// The coroutine is started by its name as a string, so that string must match the method name
	/// WaitDataAndStart.
	/// </summary>
	public void LoadData()
	{
		Reset();
		
		StartCoroutine("WaitDataAndStart");
	}
	
	/// <summary>
	/// Yielding a value other than a coroutine or instruction waits one frame, so this re-checks
	/// tipsWait every frame.
	/// </summary>
	private IEnumerator WaitDataAndStart()
	{
		AS_Log.Warning("AS_TerrainStateTable: Wait...");

		while (AS_GlobalData.Instance.tipsWait)
		{
			yield return 1;
		}

		AS_Log.Warning("AS_TerrainStateTable: Start load");
		
		StartCoroutine(GetJSONUpdate());
	}

	public void Reset()
	{
		// Clean old data
		dataMap.Clear();
		
		loaded = false;
	}

	/// <summary>
	/// LoadData calls Reset again, so the map is cleared twice; a garbage collection runs between
	/// the two clears.
	/// </summary>
	public void Reload()
	{
		Reset();
		
		System.GC.Collect();
		
		LoadData();
	}
	
	/// <summary>
	/// Reads Instance's map rather than this object's own map. Before loading finishes every ID
	/// misses, logs an error and gets the empty definition, whose ID is 0.
	/// </summary>
	public AS_TerrainStateDefine Find(int skillID)
	{
		AS_TerrainStateDefine result = null;
		
		if(!Instance.dataMap.TryGetValue(skillID, out result))
		{
			result = emptyTerrainState;
			AS_Log.Error("ERROR: GetTerrainStateDefine: skillID not exist:" + skillID);
		}

    	return result;
	}

    #endregion 
}
