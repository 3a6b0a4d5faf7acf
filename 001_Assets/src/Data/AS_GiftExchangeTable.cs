/*
 * Loads the gift-exchange table from JSON and keeps its entries, per-character recycle points and
 * banners on one component that survives scene loads. LoadData clears the state and starts a
 * coroutine. The coroutine looks for the text in three places in turn: a downloaded asset bundle,
 * then Resources, then streaming assets. It then parses recycle points, gift entries and banners
 * from the same JSON object. Loading is asynchronous, so readers should wait for `loaded` before
 * using the lists. Reload clears the entries and starts the whole load again.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Boomlagoon.JSON;

/// <summary>
/// One entry of the "giftExchange" array. Fields absent from the JSON keep their defaults (0 or
/// null).
/// </summary>
public class AS_GiftExchangeDefine
{
	public int id;
	public int money;
	public int exchangePoint;
	public int magicStone;
	public int discount;
	public int maxCount;
	/// <summary>
	/// Start and end times are kept as the raw JSON strings and are not parsed here.
	/// </summary>
	public String startTime;
	public String endTime;
	public int achievement;
	public AS_Gift gift;
}

/// <summary>
/// Table + AS Shared Data
///  
/// </summary>
public class AS_GiftExchangeTable : MonoBehaviour {
		
	public static AS_GiftExchangeTable instance;
	/// <summary>
	/// Returns the cached instance, else one found in the scene, else a new GameObject named
	/// "GiftExchangeTable" with this component. Awake runs inside AddComponent while `instance` is
	/// still null, so a created object is also kept across scene loads.
	/// </summary>
	public static AS_GiftExchangeTable Instance
  	{
      get 
      {
          if (instance == null)
          {
              instance = (AS_GiftExchangeTable)FindObjectOfType(typeof(AS_GiftExchangeTable));
              if (instance == null)
              {
                  GameObject container = new GameObject();
                  container.name = "GiftExchangeTable";
                  instance = (AS_GiftExchangeTable)container.AddComponent(typeof(AS_GiftExchangeTable));
              }
          }
          return instance;
      }
  	}
		
	/// <summary>
	/// Base file name shared by the asset-bundle path, the Resources path, the streaming-assets
	/// path and log messages.
	/// </summary>
	readonly private string NAME = "AS_GiftExchangeDefine";
	
	public List<AS_GiftExchangeDefine> dataList;
	/// <summary>
	/// Filled from the keys of the "recyclePoint" object, which are parsed as character ids.
	/// </summary>
	public Dictionary<int, int> charList; //Character id, recyclePoint
	
	/// <summary>
	/// Set true when the coroutine reaches the parse step, even if parsing threw. It stays false
	/// when the streaming-assets read fails or times out.
	/// </summary>
	public bool loaded = false;
		
		
	
	/// <summary>
	/// Unlike dataList and charList, this list is not replaced by LoadData. ParseJsonBanner clears
	/// and refills it.
	/// </summary>
	public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();	
		
	// Use this for initialization
	void Awake ()
	{
        // The first instance keeps itself and survives scene loads. Any later copy destroys its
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
	

	// Use this for initialization
	void Start ()
	{						
		LoadData();	
	}
	
	public void LoadData()
	{
		// New empty lists replace the old ones before the coroutine starts, so code holding the
		// old references keeps the old data.
		loaded = false;
		
		dataList = new List<AS_GiftExchangeDefine>();
		charList = new Dictionary<int, int>();
			
		StartCoroutine(GetJSONUpdate());					
	}
	
	private IEnumerator GetJSONUpdate()
	{			
		// Seconds spent waiting, used only for the streaming-assets timeout.
		float time = 0;
		
		string jsonText = "";
		
		// First, load from persistent path (downloaded resources)
		if(AS_Unity4FileCheckerClass.CheckFile(
			Application.persistentDataPath + "/GameData/" + NAME + ".unity3d" ) == false
		   && (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == true || 
			   (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)))
		{
			// Downloaded file..
			string jsonFilePath = Application.persistentDataPath + 
				"/GameData/" + NAME + ".unity3d";
			
			// get file URI
			if(File.Exists(jsonFilePath)==true)
			{
				jsonFilePath = "file://" + jsonFilePath;
				WWW www = new WWW(jsonFilePath);
				yield return www;
				
				// Check the contents
				if(www.assetBundle!=null)
				{	
					// convert to TextAsset	
					TextAsset ta = (TextAsset)Instantiate(www.assetBundle.mainAsset);
					// The main asset is instantiated as a TextAsset and its text is read before
					// the bundle is unloaded.
					jsonText = ta.text;
					
					// Unload all bundle.
					www.assetBundle.Unload(false);
					
					AS_Log.Log( ">>> " + NAME + " load asset bundle");
				}
				// Runs whether or not the download held an asset bundle.
				www.Dispose();
			}
		}
		
		// Second source: the Resources copy, tried only when the bundle step produced no text.
		if(string.IsNullOrEmpty(jsonText))
		{
			AS_Log.Log( ">>> " + NAME + " load asset bundle from Resources");
			TextAsset ta = (TextAsset)Resources.Load("GameData/" + NAME);
			
			if(ta!=null)
				jsonText = ta.text;
			else
				AS_Log.Log("File no find : " + NAME);
		}
		
		// Last source: Data/<NAME>.json under streaming assets.
		if(string.IsNullOrEmpty(jsonText))
		{
			string jsonFilePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			
			if(Application.platform == RuntimePlatform.WindowsEditor)
			{
				yield return null;

				StreamReader sr = null;
				try
				{
					sr = File.OpenText(jsonFilePath);
				}
				catch(Exception e)
				{
					AS_Log.Error("ERROR: Data parsing error. File:" + jsonFilePath);
		            AS_Log.Error("Exception:" + e.ToString());
										
					// Ends the coroutine without setting loaded, so loaded stays false.
					yield break;
				}
				
				jsonText = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
			}
			else
			{
				if(Application.platform != RuntimePlatform.Android )
					jsonFilePath = "file://" + jsonFilePath;
				
				WWW www = new WWW(jsonFilePath);			
	
				// Polls once per frame until the request finishes or the seconds added up from
				// Time.deltaTime exceed AS_Define.DEFAULT_READ_TIMEOUT.
				while(!www.isDone)
				{
					float deltaTime = Time.deltaTime;
					time += deltaTime;
					
					if (time > AS_Define.DEFAULT_READ_TIMEOUT)
					{
						break;
					}
					
					yield return null;
				}
				
				// On a timeout or a request error the coroutine stops and loaded stays false.
				if(!www.isDone || !string.IsNullOrEmpty(www.error))
				{
					AS_Log.Log( "Error or time out : " + www.error);
					yield break;
				}
				
				jsonText = www.text;
			}
		}
		
		// The loop body runs once and ends at the break. All three parsers share one try, so an
		// exception in one skips the parsers after it.
		while(true)
        {			
			try
			{
				JSONObject jsonObject = null;
				
				jsonObject = JSONObject.Parse(jsonText);
				
				if(jsonObject!=null)
				{
					ParseJsonChar(jsonObject);
					ParseJson(jsonObject);
                    ParseJsonBanner(jsonObject);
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
			
			// Set whether or not parsing succeeded, so callers cannot tell a failed parse from a
			// good one.
			loaded = true;
			
			break;
		} // while(true)
	}
	
	/// <summary>
	/// Acts only when "giftExchange" is an array. Each element's keys match case-insensitively, and
	/// numbers are cut to int (2.9 becomes 2). The "gift" object is parsed by AS_GlobalData into a
	/// new AS_Gift.
	/// </summary>
	public void ParseJson( JSONObject JObj )
	{	
		JSONValue item = JObj.GetValue("giftExchange");
	    
	    if(item.Type == JSONValueType.Array)
	    {
			foreach(JSONValue value in item.Array)
			{
				AS_GiftExchangeDefine data = new AS_GiftExchangeDefine();
				
				foreach(KeyValuePair<string, JSONValue> pair in value.Obj)
				{
					if(String.Compare(pair.Key, "id", true) == 0)
					{
						data.id = (int)pair.Value.Number;
					}	
					else if(String.Compare(pair.Key, "money", true) == 0)
					{
						data.money = (int)pair.Value.Number;
					}
					else if(String.Compare(pair.Key, "exchangePoint", true) == 0)
					{
						data.exchangePoint = (int)pair.Value.Number;
					}
									
					else if(String.Compare(pair.Key, "magicStone", true) == 0)
					{
						data.magicStone = (int)pair.Value.Number;
					}
					else if(String.Compare(pair.Key, "discount", true) == 0)
					{
						data.discount = (int)pair.Value.Number;					
					}
					else if(String.Compare(pair.Key, "maxCount", true) == 0)
					{
						data.maxCount = (int)pair.Value.Number;
					}		
					else if(String.Compare(pair.Key, "startTime", true) == 0)
					{
						data.startTime = pair.Value.Str;
					}		
					else if(String.Compare(pair.Key, "endTime", true) == 0)
					{
						data.endTime = pair.Value.Str;
					}		
					else if(String.Compare(pair.Key, "achievement", true) == 0)
					{
						data.achievement = (int)pair.Value.Number;
					}
					else if(String.Compare(pair.Key, "gift", true) == 0)
					{
						data.gift = new AS_Gift();
						AS_GlobalData.Instance.ParseGiftJSONObject(pair.Value.Obj, data.gift);
					}		
				}
				
				// An entry with a missing, zero or negative id is dropped. Duplicate ids are not
				// checked.
				if(data.id > 0)
				{
					dataList.Add(data);
				}
			}
		}	
	}
	
	/// <summary>
	/// Each key of "recyclePoint" is parsed as a character id and its value as the point count. For
	/// example, {"12":5,"x":3} yields {12:5}, and an error is logged for ID 0.
	/// </summary>
	public void ParseJsonChar( JSONObject JObj )
	{
		JSONValue item = JObj.GetValue("recyclePoint");
		
		foreach(KeyValuePair<string, JSONValue> pair in item.Obj)
		{
			int ID = 0;
			int.TryParse(pair.Key, out ID);
			
			// A key that does not parse as an int becomes 0 and is rejected. For a repeated id,
			// the first value is kept.
			if(ID == 0 || charList.ContainsKey(ID))
			{
				AS_Log.Error("Error AS_GiftExchangeDefine , duplicate ID : " + ID);			
			}
			else
				charList.Add(ID, (int)pair.Value.Number);
		}
	}

    public void ParseJsonBanner(JSONObject JObj)
    {
        JSONValue item = JObj.GetValue("banner");

		// The list is cleared before the type check, so a "banner" value that is not an array
		// leaves it empty.
		BannerList.Clear();
		
        if (item.Type == JSONValueType.Array)
        {
			foreach(JSONValue value in item.Array)
            {
                BannerList.Add(AS_BannerTable.ParseBannerJSONObject(value));
            }
        }
    }
	
	/// <summary>
	/// Only the gift entries and the loaded flag are cleared. charList and BannerList stay until
	/// the next load.
	/// </summary>
	public void Reset()
	{
		dataList.Clear();
		
		loaded = false;
	}
	
	/// <summary>
	/// Clears the entries, forces a garbage collection, then starts a new load.
	/// </summary>
	public void Reload()
	{
		Reset();
				
		GC.Collect();
		
		LoadData();
	}
}
