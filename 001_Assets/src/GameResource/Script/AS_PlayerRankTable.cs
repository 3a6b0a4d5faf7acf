/*
 * Loads the per-rank table of cost, stamina, friend and exp values through a persistent singleton.
 * Loading follows the same asset-bundle-then-JSON path and coroutine as the drop tables. Entries
 * are written into an array that Awake pre-fills, indexed by each entry's rank value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class AS_PlayerRankTable : MonoBehaviour
{
	readonly string NAME = "AS_PlayerRank";

	private static AS_PlayerRankTable instance;
	/// <summary>
	/// Finds an existing instance or creates one on a new GameObject. Awake runs during
	/// AddComponent, so rankTable is filled before use.
	/// </summary>
	public static AS_PlayerRankTable Instance
	{
		get
		{
			if(instance == null)
			{
				instance = (AS_PlayerRankTable)FindObjectOfType(typeof(AS_PlayerRankTable));
				if(instance == null)
				{
					GameObject obj = new GameObject();
					obj.name = "PlayerRankTable";
					instance = (AS_PlayerRankTable)obj.AddComponent(typeof(AS_PlayerRankTable));
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Allocated with the field, but its entries are only created in Awake.
	/// </summary>
	public AS_PlayerRankDefine[] rankTable = new AS_PlayerRankDefine[AS_Define.PLAYER_RANK_TABLE_SIZE];
	
	void Awake()
	{
		if(instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;

		// init it
		for(int i=0; i<AS_Define.PLAYER_RANK_TABLE_SIZE; i++)
			rankTable[i] = new AS_PlayerRankDefine();
	}

	void Start()
	{
		LoadData();
	}

	// for data load
	public bool loaded = false;

	//
	// data load part
	//
	public void LoadData()
	{
		loaded = false;
		StartCoroutine(GetJSONUpdate());
	}

	/// <summary>
	/// Only clears the flag. Existing rank entries stay and are overwritten only for ranks present
	/// in the new data.
	/// </summary>
	public void Reset()
	{
		loaded = false;
	}
	
	public void Reload()
	{
		Reset();
		LoadData();
	}
	
	/// <summary>
	/// Early yield break paths exit before loaded is set. Parse errors are caught below, and loaded
	/// still becomes true after them.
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
				
				WWW parentMap = new WWW(filePath);
				yield return parentMap;
				
				if(parentMap.assetBundle != null)
				{
					TextAsset textAsset = (TextAsset)Instantiate(parentMap.assetBundle.mainAsset);
					data = textAsset.text;
					
					parentMap.assetBundle.Unload(false);
					AS_Log.Log(">>> AS_ChainSkillFactor load asset bundle");
				}
				parentMap.Dispose();
			}
		}
		
		// if fail from unity3d file, check normal json file
		if(data == "")
		{
			string filePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			if(Application.platform == RuntimePlatform.WindowsEditor)
			{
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
				
				while(true)
				{
					if(www.isDone) break;
					elapsedTime += Time.deltaTime;
					// Gives up once accumulated frame time reaches DEFAULT_READ_TIMEOUT seconds.
					if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT) break;
					
					yield return null;
				}

				if(www.isDone == false || !string.IsNullOrEmpty(www.error))
				{
					AS_Log.Error(string.Format("www fail!\n{0}", www.error));
					yield break;
				}
				data = www.text;
			}
		}
		
		// elapsedTime only grows in the WWW polling loop, so the other paths log 0.
		if(AS_GlobalData.Instance.isDebugShowLoadFileLog) AS_Log.Log("Elapased Time: " + elapsedTime + " to load " + NAME);
		
		// parse the JSON
		try
		{
			JSONObject obj = JSONObject.Parse(data);
			if(obj != null)
				ParsePlayerRankTable(obj);
			else
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			
			obj = null;
		}
		catch(System.Exception e)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + e.ToString());		
		}
		loaded = true;
	}
	
	void ParsePlayerRankTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "RankTable", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach ( JSONValue child in pair.Value.Array )
					{
						if(child.Type == JSONValueType.Object)
						{
							ParsePlayerRankJSONObject(child.Obj);
						}
					}
				}
			}
		}
	}

	void ParsePlayerRankJSONObject(JSONObject jsonObject)
	{
		// Fields that come before the "rank" key in an entry are written to rankTable[0], because
		// rank is still 0 at that point. A rank outside the array throws and ends parsing.
		int rank = 0;
		
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "rank", true) == 0)
			{
				// Number is cast from double, so it is truncated toward zero.
				rank = (int) pair.Value.Number;
				rankTable[rank].rank = rank;
			}
			else if(string.Compare(pair.Key, "cost", true) == 0)
			{
				rankTable[rank].cost = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "stamina", true) == 0)
			{
				rankTable[rank].stamina = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "friend", true) == 0)
			{
				rankTable[rank].friend = (int) pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "exp", true) == 0)
			{
				rankTable[rank].exp = (int) pair.Value.Number;
			}
		}
	}

	/// <summary>
	/// Returns the exp gap to the next rank, or 0 at or above MAX_PLAYER_RANK. Example: with rank 3
	/// exp 100 and rank 4 exp 250, curRank 3 gives 150.
	/// </summary>
	public int GetNextRankExp(int curRank)
	{
		if(!(curRank < AS_Define.MAX_PLAYER_RANK))
			return 0;

		int nextRank = curRank + 1;
		return rankTable[nextRank].exp - rankTable[curRank].exp;
	}
}
