/*
 * Loads the quest table from JSON into a map of quests keyed by quest id, kept in one persistent
 * scene object. Awake enforces the single instance and creates the map, Start calls LoadData, and
 * LoadData clears the map and runs the GetJSONUpdate coroutine. The coroutine reads the JSON text
 * from a downloaded asset bundle when one qualifies, and otherwise from the streaming assets
 * folder. It hands the parsed root to ParseQuestTable, which builds one quest per array entry
 * through ParseQuestInfoJSONObject and its reward and condition helpers. Callers wait for loaded
 * to become true before reading questMap.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class AS_QuestInfoTable : MonoBehaviour
{
	/// <summary>
	/// Base file name shared by the asset bundle path, the JSON path and the log messages, so both
	/// sources must use the same name.
	/// </summary>
	private readonly string NAME = "AS_QuestInfo";
	
	private static AS_QuestInfoTable instance;

	/// <summary>
	/// Set false by Reset and true at the end of GetJSONUpdate; it stays false when the coroutine
	/// exits early on a file open or download failure.
	/// </summary>
	public bool loaded = false;
	
	/// <summary>
	/// Quest id to quest; when ids repeat, the first entry read is kept.
	/// </summary>
	public Dictionary<int, AS_QuestInfo> questMap;

	/// <summary>
	/// Looks for an existing component in the scene first, and creates a new GameObject with the
	/// component only when none exists, so the first access from any script can create the table.
	/// </summary>
	public static AS_QuestInfoTable Instance
	{
		get 
		{
			if(instance == null)
			{
				instance = (AS_QuestInfoTable)FindObjectOfType(typeof(AS_QuestInfoTable));
				
				if(instance == null)
				{
					GameObject gameObject = new GameObject();
					gameObject.name = "QuestInfoTable";
					// AddComponent runs Awake at once, so the new object sets the instance, is
					// marked to persist and gets its map before this getter returns.
					instance = (AS_QuestInfoTable)gameObject.AddComponent(typeof(AS_QuestInfoTable));
				}
			}
	
			return instance; 
		}
	}
		
    void Awake() 
    {	    
	    // A second copy, such as one in a scene loaded later, destroys its own GameObject and
	    // never calls Init, so the first instance's map is the one kept.
	    if (instance != null && instance != this) 
	    {
	        Destroy(this.gameObject);
	        return;
	    } 
	    else 
	    {
	        DontDestroyOnLoad(this.gameObject);
	        instance = this;
	    }	
	    
	    // The map must exist before Start calls LoadData, because Reset clears it.
	    Init();
    }
	
	void Start()
	{				
		LoadData();
	}

    void Init()
    {
    	questMap = new Dictionary<int, AS_QuestInfo>();
    }
    
    /// <summary>
    /// Coroutine that sets jsonString from one of two sources and then parses it. An asset bundle
    /// is used only when the file checker returns false and either the debug download flag is set
    /// or the game is not running in the OSX or Windows editor. Any path that leaves jsonString
    /// empty falls through to the streaming assets JSON.
    /// </summary>
    IEnumerator GetJSONUpdate()
    {
    	float elapsedTime = 0.0f;
        string jsonString = "";
        
        string readPath;
        
        // Read from AssetBundle
		if(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") == false && 
			(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == true || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)))
        {			
			readPath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			
			if(File.Exists(readPath))
			{
				readPath = "file://" + readPath;
			    using (var www_ = new WWW(readPath))
			    {
		            yield return www_;  
		
					if(www_.assetBundle != null)
					{
						// The bundle's main asset is expected to be a TextAsset; the instantiated
						// copy keeps the text after the bundle is unloaded.
						TextAsset ta = (TextAsset)Instantiate(www_.assetBundle.mainAsset);		
						jsonString = ta.text;
						
						// Remove
						www_.assetBundle.Unload(false);
						// Unload(false) above frees the bundle but keeps objects already loaded
						// from it, so ta.text stays readable.
						AS_Log.Log(">>> " + NAME + " load asset bundle");
					}
			    }   
		    }
		}

		// Empty means no bundle was used or it had no asset bundle, so the shipped JSON file is
		// read instead.
		if(jsonString == "")
		{
			readPath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
		
		    // In the Windows editor the file is read directly from disk after waiting one frame,
		    // with no timeout.
		    if(Application.platform == RuntimePlatform.WindowsEditor)
		    {
				// Load from Stream
				yield return null;
				
				StreamReader inputReader = null;
				try 
				{
					inputReader = File.OpenText(readPath);
				} 	
				catch(Exception e) 
				{
					AS_Log.Error("ERROR: Data parsing error. File:" + readPath);
					AS_Log.Error("Exception:" + e.ToString());
					
					// Leaving here skips parsing and the final flag set, so loaded remains false.
					yield break;
				}
				
				jsonString = inputReader.ReadToEnd(); inputReader.Close();
				
				inputReader.Dispose();
		    }
		    else
		    {
				if(Application.platform != RuntimePlatform.Android)
	            {
					readPath = "file://" + readPath;
	            }
				
				WWW www_ = new WWW(readPath);
				
				// Polls once per frame and adds up frame time; the loop stops once the total
				// reaches AS_Define.DEFAULT_READ_TIMEOUT, even if the request is still running.
				while(www_.isDone == false)
				{
					elapsedTime += Time.deltaTime;
					if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT)
						break;
						
					yield return null;
				}
		
		        // A timed out request and a request with an error message are handled the same
		        // way, by leaving without parsing.
		        if(www_.isDone == false || string.IsNullOrEmpty(www_.error) == false )
		        {	
		        	AS_Log.Error(string.Format("www fail!\n{0}", www_.error));
		            yield break;
		        }
		
				jsonString = www_.text;
		        
		        if(AS_GlobalData.Instance.isDebugShowLoadFileLog == true)
		        	AS_Log.Log("Elapased Time: " + elapsedTime + " to load: " + NAME);
		    }
		}

		try
		{
			// Parse failures and exceptions thrown by any parser below are only logged, and the
			// quests added before the failure stay in the map.
			JSONObject jsonObject = JSONObject.Parse(jsonString);
			if(jsonObject != null)
			{
				ParseQuestTable(jsonObject);
			}
			else
			{
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
			
			jsonObject = null;
		}
		catch(Exception e) 
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + e.ToString());
		}

		// Set even after a logged parse failure, so loaded means the load attempt has ended, not
		// that the data is valid.
		loaded = true;
    }
    
    /// <summary>
    /// Only the root key "quest" (any letter case) is read, and only when its value is an array;
    /// array members that are not objects are skipped.
    /// </summary>
    void ParseQuestTable(JSONObject jsonObject)
    {
		foreach (KeyValuePair<string, JSONValue>  pair in jsonObject)
		{
			if(string.Compare(pair.Key, "quest", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue member in pair.Value.Array)
					{
						if(member.Type == JSONValueType.Object)
						{
							AS_QuestInfo info = new AS_QuestInfo();
							ParseQuestInfoJSONObject(member.Obj, info);
							
							try
							{
								// Dictionary.Add throws ArgumentException on a repeated id;
								// catching it keeps the first quest and drops the later one.
								questMap.Add(info.ID, info);
							}
							catch(ArgumentException)
							{
								AS_Log.Log("AS_QuestTable : ID=" + info.ID +"alreadys exists");
							}
						}
					}					
				}
			}
		}
    }	
    
    /// <summary>
    /// Builds a new reward from a JSON object. Key names are matched ignoring case, unknown keys
    /// are skipped, and fields with no key keep their default value.
    /// </summary>
    AS_QuestReward ParseRewardJSONObject(JSONObject jsonObject)
    {
    	AS_QuestReward reward = new AS_QuestReward();
    	
		foreach (KeyValuePair<string, JSONValue>  pair in jsonObject)
		{
			if(string.Compare(pair.Key, "money", true) == 0)
			{
				// Casting the JSON number to int truncates it, so a value of 2.9 is stored as 2.
				reward.money = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "soul", true) == 0)
			{
				reward.soul = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "rexp", true) == 0)
			{
				reward.rankExp = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "exp", true) == 0)
			{
				reward.charExp = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "itemID", true) == 0)
			{
				reward.itemID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "itemCount", true) == 0)
			{
				reward.itemCount = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "stone", true) == 0)
			{
				reward.stone = (int)pair.Value.Number;
			}
		}
		
		return reward;
    }

	/// <summary>
	/// Fills the given quest in place from one JSON object, matching each key ignoring case and
	/// skipping unknown keys. Each key overwrites what an earlier key set, so the order of keys
	/// only matters for banner and its localized forms.
	/// </summary>
	public void ParseQuestInfoJSONObject(JSONObject jsonObject, AS_QuestInfo quest)
	{
		foreach (KeyValuePair<string, JSONValue>  pair in jsonObject)
		{
			if(string.Compare(pair.Key, "id", true) == 0)
			{
				quest.ID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "chapter", true) == 0)
			{
				quest.chapter = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "zone", true) == 0)
			{
				quest.zone = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "stage", true) == 0)
			{
				quest.stage = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "name", true) == 0)
			{
				quest.name = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "maxSection", true) == 0)
			{
				quest.maxSection = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "stamina", true) == 0)
			{
				quest.stamina = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "depend", true) == 0)
			{
				quest.depend = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "reward", true) == 0)
			{
				quest.reward = ParseRewardJSONObject(pair.Value.Obj);
			}
			else if(string.Compare(pair.Key, "firstReward", true) == 0)
			{
				quest.firstReward = ParseRewardJSONObject(pair.Value.Obj);
			}
			else if(string.Compare(pair.Key, "groupName", true) == 0)
			{
				quest.groupName = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "groupIcon", true) == 0)
			{
				quest.groupIcon = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "icon", true) == 0)
			{
				quest.icon = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "timeLeft", true) == 0)
			{
				quest.timeLeft = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "moneyUp", true) == 0)
			{
				quest.moneyUp = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "dropUp", true) == 0)
			{
				quest.dropUp = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "rexpUp", true) == 0)
			{
				quest.rexpUp = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "staminaHalf", true) == 0)
			{
				quest.staminaHalf = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "upStartTime", true) == 0)
			{
				DateTime dt;
				// The format allows one or two digit day, month, hour, minute and second, for
				// example "5-3-2020 7:04:09". When parsing fails, the out value is
				// DateTime.MinValue and is still assigned.
				DateTime.TryParseExact(pair.Value.Str, 
					"d-M-yyyy H:m:s", 
					null, 
					System.Globalization.DateTimeStyles.None, 
					out dt);
				quest.upStartTime = dt;
			}
			else if(string.Compare(pair.Key, "upEndTime", true) == 0)
			{
				DateTime dt;
				DateTime.TryParseExact(pair.Value.Str, 
					"d-M-yyyy H:m:s", 
					null, 
					System.Globalization.DateTimeStyles.None, 
					out dt);
				quest.upEndTime = dt;
			}
			else if(string.Compare(pair.Key, "once", true) == 0)
			{
				// Any positive number counts as true, and zero or a negative number as false.
				quest.Once = pair.Value.Number > 0;
			}
			else if(string.Compare(pair.Key, "group", true) == 0)
			{
				quest.Group = pair.Value.Number > 0;
			}
			else if(string.Compare(pair.Key, "buyQuestID", true) == 0)
			{
				quest.buyQuestID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "singleEnter", true) == 0)
			{
				// Only an exact integer 0 counts as false here, so -1 is true and 0.5 truncates to
				// 0, which is false.
				quest.singleEnter = (int)pair.Value.Number == 0 ? false : true;
			}
			else if(string.Compare(pair.Key, "type", true) == 0)
			{
				quest.Type = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "Hints", true) == 0)
			{
				quest.Hints = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "showIcon", true) == 0)
			{
				quest.ShowIcon = pair.Value.Number > 0;
			}
			else if(string.Compare(pair.Key, "condition", true) == 0)
			{
				// A condition value that is not an object leaves quest.condition as it was.
				if(pair.Value.Type == JSONValueType.Object)
				{
					quest.condition = new AS_QuestCondition();
					ParseQuestConditionJSONObject(pair.Value.Obj, quest.condition);
				}
			}
			else if(string.Compare(pair.Key, "noCont", true) == 0)
			{
				quest.noCont = pair.Value.Number > 0;
			}
			else if(string.Compare(pair.Key, "dropChar", true) == 0)
			{
				// The list is replaced even when the value is not an array, so an invalid value
				// gives an empty list.
				quest.dropChar = new List<int>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					for(int i=0; i<pair.Value.Array.Length; i++)
						quest.dropChar.Add((int)pair.Value.Array[i].Number);
				}
			}
			else if(string.Compare(pair.Key, "recommendChar", true) == 0)
			{
				quest.recommendChar = new List<int>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					for(int i=0; i<pair.Value.Array.Length; i++)
						quest.recommendChar.Add((int)pair.Value.Array[i].Number);
				}
			}
			else if(string.Compare(pair.Key, "banner", true) == 0)
			{
				quest.banner = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "bannerEN", true) == 0)
			{
				// banner, bannerEN and bannerJP all write the same field, and whichever key is
				// enumerated last wins. A localized value is written only when the project
				// localization matches it.
				if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
					quest.banner = pair.Value.Str;
			}			
			else if(string.Compare(pair.Key, "bannerJP", true) == 0)
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
					quest.banner = pair.Value.Str;
			}
		}
	}

	/// <summary>
	/// Fills the condition in place. Each list key replaces its list with a new one, which stays
	/// empty when the value is not an array.
	/// </summary>
	public void ParseQuestConditionJSONObject(JSONObject jsonObject, AS_QuestCondition condition)
	{
		foreach (KeyValuePair<string, JSONValue>  pair in jsonObject)
		{
			if(string.Compare(pair.Key, "elementOnly", true) == 0)
			{
				condition.elementOnly = new List<int>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue member in pair.Value.Array)
					{
						condition.elementOnly.Add((int)member.Number);
					}					
				}
			}
			else if(string.Compare(pair.Key, "raceOnly", true) == 0)
			{
				condition.raceOnly = new List<int>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue member in pair.Value.Array)
					{
						condition.raceOnly.Add((int)member.Number);
					}					
				}
			}
			else if(string.Compare(pair.Key, "typeOnly", true) == 0)
			{
				condition.typeOnly = new List<int>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue member in pair.Value.Array)
					{
						condition.typeOnly.Add((int)member.Number);
					}					
				}
			}
			else if(string.Compare(pair.Key, "charNeed", true) == 0)
			{
				condition.charNeed = new List<int>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue member in pair.Value.Array)
					{
						condition.charNeed.Add((int)member.Number);
					}					
				}
			}
			else if(string.Compare(pair.Key, "charBan", true) == 0)
			{
				condition.charBan = new List<int>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue member in pair.Value.Array)
					{
						condition.charBan.Add((int)member.Number);
					}					
				}
			}
			else if(string.Compare(pair.Key, "charInList", true) == 0)
			{
				// A list of lists of ids; entries of the outer array that are not arrays are
				// skipped, so [[1,2],3,[4]] gives two lists.
				condition.charInList = new List<List<int>>();
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue member in pair.Value.Array)
					{
						if(member.Type == JSONValueType.Array)
						{
							List<int> list = new List<int>();
							foreach(JSONValue jsonValue in member.Array)
								list.Add((int)jsonValue.Number);
							condition.charInList.Add(list);
						}
					}					
				}
			}
			else if(string.Compare(pair.Key, "maxRare", true) == 0)
			{
				condition.maxRare = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "totalCost", true) == 0)
			{
				condition.totalCost = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "noItem", true) == 0)
			{
				// Nonzero after truncation means true, so 0.4 gives false and -1 gives true.
				condition.noItem = (int)pair.Value.Number == 0 ? false : true;
			}
			else if(string.Compare(pair.Key, "noFrdSupport", true) == 0)
			{
				condition.noFrdSupport = (int)pair.Value.Number == 0 ? false : true;
			}
		}
	}

	/// <summary>
	/// Clears first so a reload never merges with old data; the map fills again only after the
	/// coroutine has run over later frames.
	/// </summary>
	public void LoadData()
	{ 
		Reset();	
		StartCoroutine(GetJSONUpdate());
	}
	
	/// <summary>
	/// Requires Init to have run, because questMap is created there.
	/// </summary>
	public void Reset()
	{
		questMap.Clear();
		loaded = false;
	}
	
	/// <summary>
	/// Forces a garbage collection between clearing the map and starting the new load.
	/// </summary>
	public void Reload()
	{
		Reset();
		System.GC.Collect();	
		LoadData();
	}
}
