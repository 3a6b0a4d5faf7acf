/*
 * Loads the drop-rate tables for hits and sparks from JSON and serves them by integer id. A
 * persistent singleton component starts loading in Start through a coroutine. The coroutine first
 * tries an asset bundle under persistentDataPath, then falls back to the JSON file in
 * streamingAssets. The parsed result fills two dictionaries of define objects. Each define turns
 * its per-type weights into a cumulative rateTable, so a value in [0, totalRate) falls into
 * exactly one slot. The loaded flag tells callers when the coroutine has finished, whether or not
 * parsing succeeded.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using Boomlagoon.JSON;
using System.Collections.Generic;


/// <summary>
/// Weights for hit drops. Only the money, soul, ss and rs slots (1 to 4) receive weight here; slots
/// 5 to 8 always add zero width to rateTable.
/// </summary>
public class AS_HitDropDefine
{
	public static readonly int TABLE_SIZE = 9;
	/// <summary>
	/// Static array shared by every instance; entry i names the drop type for slot i of table and
	/// rateTable, in the same order as the slot comments in BuildRateTable.
	/// </summary>
	public static AS_DropType[] typeTable =
	{
		AS_DropType.INVALID,
		AS_DropType.MONEY,
		AS_DropType.SOUL,
		AS_DropType.S_STONE,
		AS_DropType.R_STONE,
		AS_DropType.BS_STONE,
		AS_DropType.BR_STONE,
		AS_DropType.EXP,
		AS_DropType.ITEM
	};

	/// <summary>
	/// Default to 1 and are only replaced when the JSON entry has ssMin, ssMax, rsMin or rsMax.
	/// </summary>
	public int skillStoneMin = 1;
	public int skillStoneMax = 1;
	public int recoverStoneMin = 1;
	public int recoverStoneMax = 1;
	/// <summary>
	/// Raw weight per slot, written at index (int)AS_DropType by ParseHitDropJSONObject; slots the
	/// JSON does not name stay 0.
	/// </summary>
	public float[] table = new float[TABLE_SIZE];
	public float[] rateTable = new float[TABLE_SIZE];
	public float totalRate = 0; // use the last index

	/// <summary>
	/// Builds running sums so that rateTable[i] - rateTable[i-1] is slot i's weight. Example: money
	/// 50, soul 30, ss 15, rs 5 gives [0, 50, 80, 95, 100, 100, 100, 100, 100] and totalRate 100. A
	/// slot with weight 0 ends up with the same bound as its predecessor.
	/// </summary>
	public void BuildRateTable()
	{
		rateTable[0] = 0; // invalid
		rateTable[1] = rateTable[0] + table[1]; // money
		rateTable[2] = rateTable[1] + table[2]; // soul
		rateTable[3] = rateTable[2] + table[3]; // ss
		rateTable[4] = rateTable[3] + table[4]; // rs
		// Copying the previous bound gives slots 5 to 8 zero width, so totalRate equals
		// rateTable[4].
		rateTable[5] = rateTable[4];
		rateTable[6] = rateTable[5];
		rateTable[7] = rateTable[6];
		rateTable[8] = rateTable[7];

		totalRate = rateTable[8];
	}

	/// <summary>
	/// Recomputes from table rather than from the current rateTable, so calling it again replaces
	/// earlier bonuses instead of stacking them. Example: the weights above with moneyUp 10 and the
	/// other bonuses 0 give [0, 60, 90, 105, 110, ...] and totalRate 110.
	/// </summary>
	public void UpdateRateTable(float moneyUp, float soulUp, float ssUp, float rsUp)
	{
		rateTable[0] = 0; // invalid
		rateTable[1] = rateTable[0] + table[1] + moneyUp; // money
		rateTable[2] = rateTable[1] + table[2] + soulUp; // soul
		rateTable[3] = rateTable[2] + table[3] + ssUp; // ss
		rateTable[4] = rateTable[3] + table[4] + rsUp; // rs
		rateTable[5] = rateTable[4];
		rateTable[6] = rateTable[5];
		rateTable[7] = rateTable[6];
		rateTable[8] = rateTable[7];

		totalRate = rateTable[8];
	}
}

/// <summary>
/// Weights for spark drops. Slots 3 and 4 get no width here, while slots 5 to 8 (bss, brs, es,
/// item) do.
/// </summary>
[System.Serializable]
public class AS_SparkDropDefine
{
	public static readonly int TABLE_SIZE = 9;
	public static AS_DropType[] typeTable =
	{
		AS_DropType.INVALID,
		AS_DropType.MONEY,
		AS_DropType.SOUL,
		AS_DropType.S_STONE,
		AS_DropType.R_STONE,
		AS_DropType.BS_STONE,
		AS_DropType.BR_STONE,
		AS_DropType.EXP,
		AS_DropType.ITEM
	};

	public int bigSkillStoneMin = 1;
	public int bigSkillStoneMax = 1;
	public int bigRecoverStoneMin = 1;
	public int bigRecoverStoneMax = 1;
	public float[] table = new float[TABLE_SIZE];
	public float[] rateTable = new float[TABLE_SIZE];
	public float totalRate = 0; // use the last index
	
	public void BuildRateTable()
	{
		rateTable[0] = 0; // invalid
		rateTable[1] = rateTable[0] + table[1]; // money
		rateTable[2] = rateTable[1] + table[2]; // soul
		// Slots 3 and 4 repeat the soul bound, so they have zero width.
		rateTable[3] = rateTable[2];
		rateTable[4] = rateTable[3];
		rateTable[5] = rateTable[4] + table[5]; // bss
		rateTable[6] = rateTable[5] + table[6]; // brs
		rateTable[7] = rateTable[6] + table[7]; // es
		rateTable[8] = rateTable[7] + table[8]; // item
		
		totalRate = rateTable[8];
	}
	
	/// <summary>
	/// ssUp and rsUp widen slots 5 and 6 here, not 3 and 4. The es and item slots receive no bonus.
	/// </summary>
	public void UpdateRateTable(float moneyUp, float soulUp, float ssUp, float rsUp)
	{
		rateTable[0] = 0; // invalid
		rateTable[1] = rateTable[0] + table[1] + moneyUp; // money
		rateTable[2] = rateTable[1] + table[2] + soulUp; // soul
		rateTable[3] = rateTable[2];
		rateTable[4] = rateTable[3];
		rateTable[5] = rateTable[4] + table[5] + ssUp; // bss
		rateTable[6] = rateTable[5] + table[6] + rsUp; // brs
		rateTable[7] = rateTable[6] + table[7]; // es
		rateTable[8] = rateTable[7] + table[8]; // item
		
		totalRate = rateTable[8];
	}
}

/// <summary>
/// Singleton component that owns both drop maps. Awake must run before Reset or the parse methods,
/// because the maps only exist after Init.
/// </summary>
public class AS_HitDropTable : MonoBehaviour
{
	readonly string NAME = "AS_HitDropDefine";

	private static AS_HitDropTable instance;
	/// <summary>
	/// Returns the cached instance, else any instance already in the scene, else a new GameObject
	/// carrying a fresh component. In the last case Awake runs during AddComponent, so the maps are
	/// created before this getter returns.
	/// </summary>
	public static AS_HitDropTable Instance
	{
		get
		{
			if(instance == null)
			{
				instance = (AS_HitDropTable)FindObjectOfType(typeof(AS_HitDropTable));
				if(instance == null)
				{
					GameObject obj = new GameObject();
					obj.name = "HitDropTable";
					instance = (AS_HitDropTable)obj.AddComponent(typeof(AS_HitDropTable));
				}
			}
			return instance;
		}
	}
	
	/// <summary>
	/// Keyed by the JSON object key converted to int; filled only by the parse methods below.
	/// </summary>
	public Dictionary<int, AS_HitDropDefine> hitDropMap;
	public Dictionary<int, AS_SparkDropDefine> sparkDropMap;
	
	/// <summary>
	/// Keeps the first instance and destroys any later GameObject carrying this component. The kept
	/// instance survives scene loads.
	/// </summary>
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
	
	void Start()
	{
		LoadData();
	}
	
	void Init()
	{		
		hitDropMap = new Dictionary<int, AS_HitDropDefine>();
		sparkDropMap = new Dictionary<int, AS_SparkDropDefine>();
	}

	// for data load
	public bool loaded = false;

	/// <summary>
	/// The asset-bundle step runs only when CheckFile returns false for the bundle path and either
	/// the debug download flag is set or the app is not running in the Windows or macOS editor. If
	/// that step leaves data empty, the JSON file is read instead. Each early yield break exits
	/// before loaded is set, so loaded stays false.
	/// </summary>
	IEnumerator GetJSONUpdate()
	{
		float elapsedTime = 0f;
		string data = "";
		
		///////////////////////////// using unity3d file
		// check unity3d file from patcher
		if(!AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") &&
		   (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (!(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor))))
		{
			// read binary file and parse JSON
			string filePath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if(File.Exists(filePath))
			{
				filePath = "file://" + filePath;
				
				// Yielding the WWW pauses the coroutine until the bundle request finishes.
				WWW parentMap = new WWW(filePath);
				yield return parentMap;
				
				if(parentMap.assetBundle != null)
				{
					// Takes the bundle's main asset as a TextAsset copy. Unload(false) keeps
					// already loaded objects alive, so the copy's text stays usable.
					TextAsset textAsset = (TextAsset)Instantiate(parentMap.assetBundle.mainAsset);
					data = textAsset.text;
					
					parentMap.assetBundle.Unload(false);
					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				parentMap.Dispose();
			}
		}
		
		// if fail from unity3d file, check normal json file
		if(data == "")
		{
			// Also reached when the bundle file is missing or has no asset bundle.
			string filePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			if(Application.platform == RuntimePlatform.WindowsEditor)
			{
				// Waits one frame before the synchronous file read.
				yield return null;
				
				StreamReader reader = null;
				try
				{
					reader = File.OpenText(filePath);
				}
				catch(System.Exception e)
				{
					AS_Log.Error("ERROR: Data parsing error. File:" + filePath);
					AS_Log.Error("Exception:" + e.ToString());
					yield break;
				}
				
				data = reader.ReadToEnd();
				reader.Close();
				reader.Dispose();			
			}
			
			// load through WWW on the other driver, this is mush more easy
			else
			{
				if(Application.platform != RuntimePlatform.Android)
					filePath = "file://" + filePath;
				
				WWW www = new WWW (filePath);
				
				// Polls once per frame and stops after DEFAULT_READ_TIMEOUT seconds of accumulated
				// frame time.
				while(true)
				{
					if(www.isDone) break;
					elapsedTime += Time.deltaTime;
					if(elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) break;
					
					yield return null;
				}
				
				if(www.isDone == false || !string.IsNullOrEmpty(www.error))
				{
					AS_Log.Log ("Error or time out : " + www.error);
					yield break;
				}
				data = www.text;
			}
		}
		
		// parse the JSON
		try
		{
			// A non-numeric id or a duplicate id thrown during parsing lands in the catch below.
			// Entries added before the throw stay in the maps.
			JSONObject obj = JSONObject.Parse(data);
			if(obj != null)
				ParseDropTable(obj);
			else
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
		}
		catch(System.Exception e)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + e.ToString());		
		}
		// Set after both success and a caught parse failure, so loaded only means the attempt
		// finished.
		loaded = true;
	}
	
	// reset before create drop table
	public void Reset()
	{
		// Needs the maps created by Init; it runs again from LoadData before every load.
		hitDropMap.Clear();
		sparkDropMap.Clear();
		loaded = false;
	}
	
	public void Reload()
	{
		Reset();
		// Forces a garbage collection between clearing and reloading. LoadData then calls Reset a
		// second time.
		System.GC.Collect();
		LoadData();
	}
	
	/// <summary>
	/// Clears the old data synchronously; the new data arrives over later frames, with loaded
	/// becoming true at the end.
	/// </summary>
	public void LoadData()
	{
		Reset();
		StartCoroutine(GetJSONUpdate());
	}
	
	/// <summary>
	/// Keys are matched case-insensitively. Unknown keys, and values that are not objects, are
	/// skipped.
	/// </summary>
	void ParseDropTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "hitDrop", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Object)
				{
					ParseAllHitDropJSONObject(pair.Value.Obj);
				}
			}
			else if(string.Compare(pair.Key, "sparkDrop", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Object)
				{
					ParseAllSparkDropJSONObject(pair.Value.Obj);
				}
			}
		}
	}

	void ParseAllHitDropJSONObject(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> mobHitDrop in jsonObject)
		{
			if(mobHitDrop.Value.Type == JSONValueType.Object)
			{
				// Convert.ToInt32 throws on a key that is not an integer string, which ends
				// parsing of the rest of the file.
				int mobHitDropId = System.Convert.ToInt32(mobHitDrop.Key);
				AS_HitDropDefine mobHitDropinfo = new AS_HitDropDefine();

				ParseHitDropJSONObject(mobHitDrop.Value.Obj, mobHitDropinfo);
				// Dictionary.Add throws if two keys convert to the same int, for example "1" and
				// "01".
				hitDropMap.Add(mobHitDropId, mobHitDropinfo);
			}
		}
	}

	void ParseAllSparkDropJSONObject(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> mobHitDrop in jsonObject)
		{
			if(mobHitDrop.Value.Type == JSONValueType.Object)
			{
				int mobHitDropId = System.Convert.ToInt32(mobHitDrop.Key);
				AS_SparkDropDefine mobHitDropinfo = new AS_SparkDropDefine();
				
				ParseSparkDropJSONObject(mobHitDrop.Value.Obj, mobHitDropinfo);
				sparkDropMap.Add(mobHitDropId, mobHitDropinfo);
			}
		}
	}

	/// <summary>
	/// Unrecognised keys are ignored. Numbers are cast from the JSON double, so min and max values
	/// are truncated toward zero, e.g. 2.9 becomes 2.
	/// </summary>
	public void ParseHitDropJSONObject(JSONObject jsonObject, AS_HitDropDefine drop)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "money", true) == 0)
			{
				drop.table[(int) AS_DropType.MONEY] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "soul", true) == 0)
			{
				drop.table[(int) AS_DropType.SOUL] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "ss", true) == 0)
			{
				drop.table[(int) AS_DropType.S_STONE] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "rs", true) == 0)
			{
				drop.table[(int) AS_DropType.R_STONE] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "ssMin", true) == 0)
			{
				drop.skillStoneMin = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "ssMax", true) == 0)
			{
				drop.skillStoneMax = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "rsMin", true) == 0)
			{
				drop.recoverStoneMin = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "rsMax", true) == 0)
			{
				drop.recoverStoneMax = (int) pair.Value.Number;
			}
		}
		// Runs after the loop so the cumulative table reflects every key, whatever order the keys
		// appear in.
		drop.BuildRateTable();
	}
	
	public void ParseSparkDropJSONObject(JSONObject jsonObject, AS_SparkDropDefine drop)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "money", true) == 0)
			{
				drop.table[(int) AS_DropType.MONEY] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "soul", true) == 0)
			{
				drop.table[(int) AS_DropType.SOUL] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "bss", true) == 0)
			{
				drop.table[(int) AS_DropType.BS_STONE] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "brs", true) == 0)
			{
				drop.table[(int) AS_DropType.BR_STONE] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "es", true) == 0)
			{
				drop.table[(int) AS_DropType.EXP] = (float) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "item", true) == 0)
			{
				drop.table[(int) AS_DropType.ITEM] = (float) pair.Value.Number;
			}
			
			else if(string.Compare(pair.Key, "bssMin", true) == 0)
			{
				drop.bigSkillStoneMin = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "bssMax", true) == 0)
			{
				drop.bigSkillStoneMax = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "brsMin", true) == 0)
			{
				drop.bigRecoverStoneMin = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "brsMax", true) == 0)
			{
				drop.bigRecoverStoneMax = (int) pair.Value.Number;
			}
		}
		// Only slots 1, 2 and 5 to 8 are read back by this define's BuildRateTable.
		drop.BuildRateTable();
	}
	
	/// <summary>
	/// Fallbacks returned for unknown ids. BuildRateTable is never called on them, so every rate
	/// and totalRate is 0. The same object is returned to every caller.
	/// </summary>
	AS_HitDropDefine emptyHitDrop = new AS_HitDropDefine();
	AS_SparkDropDefine emptySparkDrop = new AS_SparkDropDefine();

	/// <summary>
	/// Logs and returns the shared empty define instead of null when the id is missing.
	/// </summary>
	public AS_HitDropDefine GetHitDropDefine(int id)
	{
		AS_HitDropDefine retVal;
		if(hitDropMap.TryGetValue(id, out retVal))
		{
			return retVal;
		}
		AS_Log.Log("HitDrop " + id + " not find !");
		return emptyHitDrop;
	}
	
	public AS_SparkDropDefine GetSparkDropDefine(int id)
	{
		AS_SparkDropDefine retVal;
		if(sparkDropMap.TryGetValue(id, out retVal))
		{
			return retVal;
		}
		AS_Log.Log("SparkDrop " + id + " not find !");
		return emptySparkDrop;
	}
}
