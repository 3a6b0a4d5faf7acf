/*
 * Battle stat modifiers, a throttled web loader and two data tables loaded at startup. Each
 * modifier turns its constructor percentage into a factor, and in Apply adds a share of one of the
 * target's base attributes to a live stat. AS_WWW passes its URL to AS_WWWSchedule, which creates
 * a short-lived GameObject. That object's coroutine limits unforced downloads to two at a time,
 * writes the finished request back into AS_WWW.www, and then destroys itself. AS_SyncRateTable and
 * AS_RegulationTable are persistent singletons that read an asset bundle or a fallback source from
 * Start and set loaded when their coroutine ends.
 */
#pragma warning disable 0108

using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Raises defence by a percentage of base defence during the pre-process phase.
/// </summary>
[Serializable]
public class AS_BaseDefenceUpModifier : AS_Modifier
{
	//defence up factor
	public float factor = 1;
	/// <summary>
	/// _val is a percentage, so 20 gives factor 0.2.
	/// </summary>
	public AS_BaseDefenceUpModifier(float _val)
	{
		stateType = AS_Modifier.DEF_UP;
		modifyValue = _val;
		factor = modifyValue * 0.01f;

		processOrder = AS_ModifierProcessOrder.PRE_PROCESS;
	}

	public override void Apply(
		AS_BattleCharacterBaseClass sourceChar,
		AS_BattleCharacterBaseClass battleChar,float addPower)
	{
		//Get added power and sync to modifyValue in resource dll
		float sync = factor + (addPower * 0.01f);
		// Worked example: factor 0.2 with addPower 5 gives sync 0.25, so base Def 400 adds 100.
		// The int cast truncates, so base 3 with sync 0.25 adds 0. The bonus is added to the
		// current value, so applying it twice stacks.
		battleChar.Def +=  (int)(battleChar.baseAttr.Def * sync);
	}
}

[Serializable]
public class AS_BaseHealUpModifier : AS_Modifier
{
	//heal up factor
	public float factor = 1;
	/// <summary>
	/// _val is a percentage; the base heal is scaled by factor plus addPower/100.
	/// </summary>
	public AS_BaseHealUpModifier(float _val)
	{
		stateType = AS_Modifier.HEL_UP;
		modifyValue = _val;
		factor = modifyValue * 0.01f;
	}
	
	public override void Apply(
		AS_BattleCharacterBaseClass sourceChar,
		AS_BattleCharacterBaseClass battleChar,float addPower)
	{
		//Get added power and sync to modifyValue in resource dll
		float sync = factor + (addPower * 0.01f);
		battleChar.Hel +=  (int)(battleChar.baseAttr.Hel * sync);

		// In this class the process order is assigned only when Apply runs, so before the first
		// Apply it holds whatever the base class gives it.
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS;
	}
}

[Serializable]
public class AS_BaseMaxHPUpModifier : AS_Modifier
{
	//Max hp up factor
	public float factor = 1;
	public AS_BaseMaxHPUpModifier(float _val)
	{
		stateType = AS_Modifier.HP_LIMIT_UP;
		modifyValue = _val;
		factor = modifyValue * 0.01f;

		processOrder = AS_ModifierProcessOrder.PRE_PROCESS;
	}

	public override void Apply(
		AS_BattleCharacterBaseClass sourceChar,
		AS_BattleCharacterBaseClass battleChar,float addPower)
	{
		//Get added power and sync to modifyValue in resource dll
		float sync = factor + (addPower * 0.01f);
		battleChar.MaxHP +=  (int)(battleChar.baseAttr.MaxHP * sync);
	}
}


/// <summary>
/// Raises attack by a share of base heal rather than base attack.
/// </summary>
[Serializable]
public class AS_BaseAttackUpByHealModifier : AS_Modifier
{
	//attack up factor
	public float factor = 1;
	public AS_BaseAttackUpByHealModifier(float _val)
	{
		stateType = AS_Modifier.STR_UP;
		modifyValue = _val;
		factor = modifyValue * 0.01f;
		
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply(
		AS_BattleCharacterBaseClass sourceChar,
		AS_BattleCharacterBaseClass battleChar,float addPower)
	{
		//Get added power and sync to modifyValue in resource dll
		float sync = factor + (addPower * 0.01f);
		// Worked example: base Hel 300 with factor 0.1 and addPower 0 adds 30 to Atk.
		battleChar.Atk +=  (int)(battleChar.baseAttr.Hel * sync);
	}
}

/// <summary>
/// Raises defence by a share of base heal.
/// </summary>
[Serializable]
public class AS_BaseDefenceUpByHealModifier : AS_Modifier
{
	//defence up factor
	public float factor = 1;
	public AS_BaseDefenceUpByHealModifier(float _val)
	{
		stateType = AS_Modifier.DEF_UP;
		modifyValue = _val;
		factor = modifyValue * 0.01f;
		
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply(
		AS_BattleCharacterBaseClass sourceChar,
		AS_BattleCharacterBaseClass battleChar,float addPower)
	{
		//Get added power and sync to modifyValue in resource dll
		float sync = factor + (addPower * 0.01f);
		battleChar.Def +=  (int)(battleChar.baseAttr.Hel * sync);
	}
}


/// <summary>
/// Raises max HP by a share of base heal.
/// </summary>
[Serializable]
public class AS_BaseMaxHPUpByHealModifier : AS_Modifier
{
	//Max hp up factor
	public float factor = 1;
	public AS_BaseMaxHPUpByHealModifier(float _val)
	{
		stateType = AS_Modifier.HP_LIMIT_UP;
		modifyValue = _val;
		factor = modifyValue * 0.01f;
		
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply(
		AS_BattleCharacterBaseClass sourceChar,
		AS_BattleCharacterBaseClass battleChar,float addPower)
	{
		//Get added power and sync to modifyValue in resource dll
		float sync = factor + (addPower * 0.01f);
		// Worked example: _val 50 and addPower 10 give sync 0.6, so base Hel 250 adds 150 to
		// MaxHP.
		battleChar.MaxHP +=  (int)(battleChar.baseAttr.Hel * sync);
	}
}
public class AS_WWW
{
	/// <summary>
	/// Stays null until the scheduler's coroutine finishes. It is then set even after an error or a
	/// timeout, so callers must still check isDone and error.
	/// </summary>
	public WWW www = null;
	
	public AS_WWW(string url)
	{
		AS_WWWSchedule.Load(url, this, false);
	}

	public AS_WWW(string url, bool force)
	{
		AS_WWWSchedule.Load(url, this, force);
	}
	
	/// <summary>
	/// The loader object becomes a child of go, so destroying go also destroys the loader, and www
	/// then stays null.
	/// </summary>
	public AS_WWW(string url, GameObject go)
	{
		AS_WWWSchedule.Load(url, this, go, false);
	}

	public AS_WWW(string url, GameObject go, bool force)
	{
		AS_WWWSchedule.Load(url, this, go, force);
	}
};

public class AS_WWWSchedule : MonoBehaviour
{
	/// <summary>
	/// Shared by every loader: the number of requests counted as in flight. It goes up when a
	/// download starts and down when its coroutine finishes.
	/// </summary>
	public  static int WorkingCount = 0;
	/// <summary>
	/// Completions since the last Resources.UnloadUnusedAssets call.
	/// </summary>
	public  static int ReleaseCount = 0;

	/// <summary>
	/// Zeroes both counters. A loader destroyed before its coroutine ends never decrements
	/// WorkingCount, and this clears that leftover count.
	/// </summary>
	public static void ForceReset()
	{
		WorkingCount = 0;
		ReleaseCount = 0;
	}
	
	public static bool IsWorking()
	{
		// Two or more in flight counts as busy, so an unforced request starts at once only while
		// zero or one are running.
		return (WorkingCount >= 2);
	}
	
	public static void Load(string url, AS_WWW WWWSwitch, bool force)
	{
		// Each request gets its own GameObject and component, which the coroutine destroys when it
		// finishes.
		GameObject obj = new GameObject();
		obj.name = "AS_WWWSchedule";
		obj.AddComponent<AS_WWWSchedule>();
		obj.SetActive(true);
		AS_WWWSchedule comp = obj.GetComponent<AS_WWWSchedule>();
		comp.StartLoad(url, WWWSwitch, force);
	}

	public static void Load(string url, AS_WWW WWWSwitch, GameObject parent, bool force)
	{
		GameObject obj = new GameObject();
		obj.transform.parent = parent.transform;
		obj.name = "AS_WWWSchedule";
		obj.AddComponent<AS_WWWSchedule>();
		obj.SetActive(true);
		AS_WWWSchedule comp = obj.GetComponent<AS_WWWSchedule>();
		comp.StartLoad(url, WWWSwitch, force);
	}
	
	void StartLoad(string url, AS_WWW WWWSwitch, bool force)
	{
		// Forced requests skip the limit, so WorkingCount can rise above 2.
		if (force || !IsWorking())
		{
			WorkingCount++;
			StartCoroutine(coLoad(WWWSwitch, new WWW(url)));
		}
		else
		{
			// Busy and unforced: the queued coroutine polls every frame until a slot frees.
			StartCoroutine(coLoad(url, WWWSwitch, force));
		}
	}
	
	IEnumerator coLoad(string url, AS_WWW WWWSwitch, bool force)
	{
		while (!force && IsWorking())
		{
			yield return null;
		}

		WorkingCount++;
		
		WWW www = new WWW(url);
		float elapsedTime = 0.0f;
		// The timeout sums Time.deltaTime, so it is measured in scaled frame time.
		while (!www.isDone && elapsedTime < AS_Define.DEFAULT_READ_TIMEOUT)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		if (!www.isDone || !string.IsNullOrEmpty(www.error))
			AS_Log.Log("Error or time out : " + www.error);
		
		if(AS_GlobalData.Instance.isDebugShowLoadFileLog)
			AS_Log.Log("Elapased Time: " + elapsedTime + " to load: " + url);
		// The request is handed back whether it succeeded, failed or timed out.
		WWWSwitch.www = www;
		WorkingCount--;
		
		// Destroy takes effect at the end of the frame, so the counter update below still runs.
		Destroy(gameObject);
		// Worked example: the 21st completion raises ReleaseCount to 21, which is over 20, so it
		// resets to 0 and unloads unused assets.
		if(++ReleaseCount > 20)
		{
			ReleaseCount = 0;
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Used for requests that StartLoad has already counted in WorkingCount, so this coroutine does
	/// not increment it again.
	/// </summary>
	IEnumerator coLoad(AS_WWW WWWSwitch, WWW www)
	{
		float elapsedTime = 0.0f;
		while (!www.isDone && elapsedTime < AS_Define.DEFAULT_READ_TIMEOUT)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		if (!www.isDone || !string.IsNullOrEmpty(www.error))
			AS_Log.Log("Error or time out : " + www.error);
		
		if(AS_GlobalData.Instance.isDebugShowLoadFileLog)
			AS_Log.Log("Elapased Time: " + elapsedTime + " to load: " + www.url);		
		
		WWWSwitch.www = www;
		WorkingCount--;
		Destroy(gameObject);
		if(++ReleaseCount > 20)
		{
			ReleaseCount = 0;
			Resources.UnloadUnusedAssets();
		}
	}
};


/// <summary>
/// Per-character record filled from JSON keys of the same names; any key that is absent keeps its
/// zero default.
/// </summary>
public class AS_SyncRateDefine
{
	public int charID = 0;
	public int maxAddHp = 0;
	public int maxAddAtk = 0;
	public int maxAddDef = 0;
	public int maxAddHel = 0;
	public int maxAddHp2 = 0;
	public int maxAddAtk2 = 0;
	public int maxAddDef2 = 0;
	public int maxAddHel2 = 0;
	public int breakHp = 0;
	public int breakAtk = 0;
	public int breakDef = 0;
	public int breakHel = 0;
	public int breakLimit = 0;
	public List<int> breakSkill = new List<int>();
};

public class AS_SyncRateTable : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; any later copy destroys its own GameObject.
	/// </summary>
	public static AS_SyncRateTable instance;
	private readonly string NAME = "AS_SyncRateDefine";

	public bool loaded = false;
	public Dictionary<int, AS_SyncRateDefine> dataList;
	/// <summary>
	/// One shared all-zero record that Find returns for every unknown id, so a change made to it
	/// shows up on every miss.
	/// </summary>
	private AS_SyncRateDefine dummy = new AS_SyncRateDefine ();

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void Start ()
	{
		LoadData();
	}

	void Update ()
	{

	}

	public void LoadData()
	{
		loaded = false;

		// Each load replaces the dictionary instead of merging into it.
		dataList = new Dictionary<int, AS_SyncRateDefine>();
		StartCoroutine(GetJSONUpdate());
	}

	IEnumerator GetJSONUpdate()
	{
		float elapsedTime = 0.0f;
		string json = "";

		// The bundle is tried only when CheckFile returns false for its path, and either the debug
		// flag is set or the game is not running in the macOS or Windows editor.
		if(!AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") && ( AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == true || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))){
			string filepath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if(File.Exists (filepath)){
				filepath = "file://"+filepath;
				
				WWW www = new WWW (filepath);
				yield return www;
				
				if (www.assetBundle != null) {
					TextAsset loadedObj = (TextAsset)GameObject.Instantiate (www.assetBundle.mainAsset);
					json = loadedObj.text;
					// clear memory
					www.assetBundle.Unload (false);

					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				// clear memory
				www.Dispose ();
			}
		}

		// Falls back to the JSON in StreamingAssets when no text came from a bundle.
		if(json == ""){
			string filePath;
			filePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			if(Application.platform == RuntimePlatform.WindowsEditor){
				yield return null;
				StreamReader file = null;

				try{
					file = File.OpenText (filePath);
				}catch(Exception e){
					
					AS_Log.Error ("ERROR: Data parsing error. File:" + filePath);
					AS_Log.Error ("Exception:" + e.ToString ());
					// Exits without setting loaded, so it stays false.
					yield break;				
				}
				
				json = file.ReadToEnd();
				file.Close();
				file.Dispose();
			}else{
				if(Application.platform != RuntimePlatform.Android){
					filePath = "file://" + filePath;
				}
				WWW www = new WWW(filePath);
				
				while (!www.isDone)
				{
					elapsedTime += Time.deltaTime;
					if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT)
						break;
					yield return null;
				}
				
				if (!www.isDone || !string.IsNullOrEmpty(www.error))
				{
					AS_Log.Log("Error or time out : " + www.error);
					// Error or timeout also exits with loaded still false.
					yield break;
				}
				
				
				json = www.text;
			}
		}
		

		try
		{
			JSONObject obj = JSONObject.Parse (json);
			
			if (obj != null)
			{
				// Expects a top-level "sync" array of objects; any other shape adds nothing.
				JSONValue valueArray = obj.GetValue("sync");
				if(valueArray.Type == JSONValueType.Array){
					foreach(JSONValue item in valueArray.Array){
						AS_SyncRateDefine temp  = new AS_SyncRateDefine ();
						foreach(KeyValuePair<string, JSONValue> item2 in item.Obj){
							// Keys match case-insensitively and unrecognised keys are ignored.
							// Numbers are truncated by the int cast, so 12.9 becomes 12.
							if(string.Compare("charID", item2.Key, true) == 0)
							{
								temp.charID = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddHp", item2.Key, true) == 0)
							{
								temp.maxAddHp = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddAtk", item2.Key, true) == 0)
							{
								temp.maxAddAtk = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddDef", item2.Key, true) == 0)
							{
								temp.maxAddDef = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddHel", item2.Key, true) == 0)
							{
								temp.maxAddHel = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddHp2", item2.Key, true) == 0)
							{
								temp.maxAddHp2 = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddAtk2", item2.Key, true) == 0)
							{
								temp.maxAddAtk2 = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddDef2", item2.Key, true) == 0)
							{
								temp.maxAddDef2 = (int)item2.Value.Number;
							}
							else if(string.Compare("maxAddHel2", item2.Key, true) == 0)
							{
								temp.maxAddHel2 = (int)item2.Value.Number;
							}
							else if(string.Compare("breakHp", item2.Key, true) == 0)
							{
								temp.breakHp = (int)item2.Value.Number;
							}
							else if(string.Compare("breakAtk", item2.Key, true) == 0)
							{
								temp.breakAtk = (int)item2.Value.Number;
							}
							else if(string.Compare("breakDef", item2.Key, true) == 0)
							{
								temp.breakDef = (int)item2.Value.Number;
							}
							else if(string.Compare("breakHel", item2.Key, true) == 0)
							{
								temp.breakHel = (int)item2.Value.Number;
							}
							else if(string.Compare("breakLimit", item2.Key, true) == 0)
							{
								temp.breakLimit = (int)item2.Value.Number;
							}
							else if(string.Compare("breakSkill", item2.Key, true) == 0)
							{
								// Replaces the list; if the value is not an array, the list is
								// left empty.
								temp.breakSkill.Clear ();
								if(item2.Value.Type == JSONValueType.Array){
									foreach(JSONValue item3 in item2.Value.Array){
										int skill = (int)item3.Number;
										temp.breakSkill.Add (skill);
									}
								}
							}
						}
						// Add throws on a duplicate charID. The catch below then stops parsing and
						// keeps the entries added before it.
						dataList.Add (temp.charID, temp);
					}
				}	
			}

		}catch(System.Exception e){
			AS_Log.Error ("ERROR: AS_QuestDefineTable:" + e.ToString ());
		}

		// Set even after a parse error, so a caller may see loaded with a partial or empty table.
		loaded = true;
	}

	public AS_SyncRateDefine Find(int id)
	{
		AS_SyncRateDefine data;
		// A miss is logged and answered with the shared dummy rather than null.
		if (!dataList.TryGetValue(id, out data))
		{
			AS_Log.Log ("AS_SyncRateDefine: char " + id + " not find !");
			return dummy;
		}
		return data;
	}

	public void Reset()
	{
		dataList.Clear();
		loaded = false;
	}
	
	public void Reload()
	{
		Reset();
		// Garbage is collected between clearing the old table and starting the new load.
		System.GC.Collect ();
		LoadData();
	}
};



public class AS_RegulationTable : MonoBehaviour
{
	private static AS_RegulationTable instance = null;
	/// <summary>
	/// Lazily finds an existing component or creates a GameObject to hold one, so access works
	/// before any scene object exists.
	/// </summary>
	public static AS_RegulationTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AS_RegulationTable)FindObjectOfType(typeof(AS_RegulationTable));
				if (instance == null)
				{
					GameObject container = new GameObject();
					container.name = "RegulationTable";
					instance = (AS_RegulationTable)container.AddComponent(typeof (AS_RegulationTable));
				}
			}
			return instance;
		}
	}
	
	void Awake()
	{
		// A second instance destroys itself before it can overwrite the static.
		if (instance != null && instance != this)
		{
			Destroy (gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		instance = this;
		Init();
	}
	
	void Start ()
	{
		Reset();
		LoadData();
	}

	public void Reset()
	{
		loaded = false;
		// Eight slots, which stay null until their file loads.
		Regulation = new string[8];
	}
	
	public void Reload()
	{
		Reset();
		System.GC.Collect ();
		LoadData();
	}
	
	public void Init()
	{
	}

	/// <summary>
	/// {0} is filled with loop + 1, so the files are numbered 1 to 8.
	/// </summary>
	private readonly string NAME = "AS_RegulationDefine{0}";
	public string[] Regulation = new string[8];
	public bool loaded = false;
	
	IEnumerator GetJSONUpdate()
	{
		int loop = 0;
		while(loop < Regulation.Length) {						
			string path = "";
			
			// editor debug
			bool noBundle = false;
			
			// Three path cases: the debug bundle flag, the editor reading patch JSON, and the
			// player reading the downloaded bundle.
			if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == true){
				path = "file:///"+ Application.persistentDataPath +"/GameData/" + string.Format(NAME, loop + 1) + ".unity3d";
				noBundle = AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + string.Format(NAME, loop + 1) + ".unity3d");
			}else if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor){
				// In the editor without the debug flag, noBundle stays false, so the JSON under
				// Assets/Patch is always requested.
				path = "file:///"+ Application.dataPath +"/Patch/GameData/" + string.Format(NAME, loop + 1) + ".json";
			}else{
				path = "file://"+ Application.persistentDataPath +"/GameData/" + string.Format(NAME, loop + 1) + ".unity3d";
				noBundle = AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + string.Format(NAME, loop + 1) + ".unity3d");
			}
			
			// When CheckFile returns true, the request is skipped and the slot is read from
			// Resources instead.
			if(!noBundle) {
				WWW www = new WWW(path);		
				yield return www;
				
				if(!string.IsNullOrEmpty(www.error))
				{
					AS_Log.Log ("www fail!\n" + www.error);
					AS_Log.Log("ERROR: File not exist:" + path);
					
					// On a request error, the same-named text in Resources is used and CRLF line
					// endings are converted to LF.
					TextAsset asset = (TextAsset)Resources.Load("GameData/" + string.Format(NAME, loop + 1));
					
					if(asset != null)
						Regulation[loop] = asset.text.Replace("\r\n", "\n");
				}
				else
				{
					try{
						AS_Log.Log ("www load file complete : " + path);
						if(www.assetBundle != null)
						{
							if(www.assetBundle.mainAsset != null)
								Regulation[loop] = www.assetBundle.mainAsset.ToString().Replace("\r\n", "\n");

							www.assetBundle.Unload(false);
						}
						else
						{
							if(www.text != null)
								Regulation[loop] = www.text.Replace("\r\n", "\n");
						}
					}
					catch(System.Exception e){
						AS_Log.Error ("ERROR: AS_RegulaTable:" + e.ToString ());
					}
				}
				
				// clear memory
				www.Dispose();
				
			} else {
				// Text from this branch is stored with its line endings unchanged.
				UnityEngine.Object o = Resources.Load("GameData/" + string.Format(NAME, loop + 1));
				if(o != null) {
								TextAsset asset = (TextAsset)o;
		
								if(asset != null)
									Regulation[loop] = asset.text;
							}
			}
			
			loop++;
		}
		
		
		// Set once all eight slots are tried; a slot whose sources all failed stays null.
		loaded = true;
	}
	
	IEnumerator WaitDataAndStart()
	{
		StartCoroutine(GetJSONUpdate());
		
		// Only waits for loaded; GetJSONUpdate does the work.
		while (!Instance.loaded)
		{
			yield return null;
		}
	}
	
	
	public void LoadData()
	{
		loaded = false;
		
		// Started by name, so StopCoroutine with the same string can stop it.
		StartCoroutine("WaitDataAndStart");
	}
}
/// <summary>
/// Plain data holder for a body effect: a mode, effect type, effect file id, effect value, particle
/// name and position.
/// </summary>
public class AS_BattleBodyEffect
{
	public int mode;
	public AS_EffectType effectType;
	public int effectFileID;
	public int effect;
	public string particleName;
	public float posX;
	public float posY;
	public float posZ;
};
