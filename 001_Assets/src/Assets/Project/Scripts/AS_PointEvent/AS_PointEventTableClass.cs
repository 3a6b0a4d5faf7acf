/*
 * Loads the configuration for the current point event and keeps it in one persistent component
 * that other code reads through Instance. LoadData clears every field and restarts the
 * GetJSONUpdate coroutine. That coroutine picks a bundle or JSON file path from the event ID and
 * platform, reads it with WWW and hands the parsed object to ParseEvent. ParseEvent sends each
 * top-level section to its own table parser, which fills the public fields, lists and dictionary.
 * Callers should wait for loaded to become true and then check notExist before reading the data.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_PointEventTableClass : MonoBehaviour 
{
	/// <summary>
	/// Backing field for Instance; Awake also assigns it, so the first component to wake becomes
	/// the shared one.
	/// </summary>
	public static AS_PointEventTableClass instance;

	//JSON files containing configurable data
	private readonly string FILENAME = "AS_PointEvent";

	/// <summary>
	/// Event header values filled by ParseEventInfo from the "event" section; Reset returns each to
	/// 0 or an empty string before every load.
	/// </summary>
	public int EventID;
	public string EventBG;
	public string EventBG2;
	public string EventButton;
	public string EventEndButton;
	public string EventRank;
	public string EventHelp;
	public string EventReward;
	public string EventChar;
	public string EventResultNPC;
	public string startTime;
	public string endTime;

	/// <summary>
	/// Reset sets this to false on every load.
	/// </summary>
	public bool HaveRank = false;
	/// <summary>
	/// Default upper bound on ranks shown; Reset puts 10000 back and the "RankDisplayLimit" key in
	/// the event section overrides it.
	/// </summary>
	public int RankDisplayLimit = 10000;

	/// <summary>
	/// Maps a character ID to a float read from the "char" section; ID 0 and repeated IDs are
	/// rejected by ParseCharTable.
	/// </summary>
	public Dictionary<int,float> CharList = new Dictionary<int, float>();
	public List<AS_PointEventGift> GiftList = new List<AS_PointEventGift>();
	public List<AS_PointEventGiftRank> GiftRankList = new List<AS_PointEventGiftRank>();
	public List<AS_PointEventButton> ButtonList = new List<AS_PointEventButton>();
	public List<string> HelpList  = new List<string>();

	public string md5 = "";
	/// <summary>
	/// Becomes true on every way out of GetJSONUpdate, including a read error, a parse exception
	/// and an event ID of 0, so it marks a finished attempt, not a successful one.
	/// </summary>
	public bool loaded = false; 
	/// <summary>
	/// True when the file could not be read or its JSON could not be parsed; it stays false when
	/// the parser throws.
	/// </summary>
	public bool notExist = false;

	/// <summary>
	/// Returns the live component, first searching the scene and then creating a GameObject named
	/// "EventTableClass" if none exists, so callers never receive null.
	/// </summary>
	public static AS_PointEventTableClass Instance
    {
        get
        {
			if (instance == null)
			{
				instance = (AS_PointEventTableClass)FindObjectOfType(typeof(AS_PointEventTableClass));
				if (instance == null)
				{
					GameObject go = new GameObject();
					go.name = "EventTableClass";
					instance = (AS_PointEventTableClass)go.AddComponent(typeof(AS_PointEventTableClass));
				}
			}			
			return instance;
		}
    }

    /// <summary>
    /// Keeps a single persistent copy: a later duplicate destroys its own GameObject and returns
    /// before it can replace instance.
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
	
	void Init()
	{
	}
	
	/// <summary>
	/// Same as LoadData; it clears the current data and loads again.
	/// </summary>
	public void Reload()
	{
		LoadData();
	}
	
	//Launches the load assetbundle or text file routine
	public void LoadData()
	{
		// Clearing first means a caller sees loaded false and empty tables while the new load is
		// running.
		Reset();
		
		// The coroutine is stopped and started by its string name, so a load already in progress
		// is dropped before a new one begins.
		StopCoroutine("GetJSONUpdate");
		StartCoroutine("GetJSONUpdate");		
	}
    
    public void Reset()
    {
        loaded = false;
        notExist = false;
        
        EventID = 0;
        EventBG = "";
        EventBG2 = "";
        EventButton = "";
        EventEndButton = "";
        EventRank = "";
        EventHelp = "";
        EventReward = "";
        EventChar = "";
        EventResultNPC = "";
        startTime = "";
        endTime = "";
		HaveRank = false;
		RankDisplayLimit = 10000;
        
        GiftList.Clear();
        GiftRankList.Clear();
        ButtonList.Clear();
        HelpList.Clear();
        CharList.Clear();
    }
	
	/// <summary>
	/// Reads the event file for AS_GlobalData.Instance.pointEventID, turns it into a JSON string
	/// and parses it, finishing by setting loaded to true.
	/// </summary>
	IEnumerator GetJSONUpdate()
	{
		string  localResourcePath;

		localResourcePath = "";
		
		// Event ID 0 means no active event: the load ends at once as finished and existing, with
		// every table left empty by Reset.
		if(AS_GlobalData.Instance.pointEventID == 0)
		{
			notExist = false;
			loaded = true;
			yield break;
		}

		// check local file existence
        bool noFileInCacheFolder = false;    // no data file of this version (a Unity 5 bundle) is downloaded to the cache folder                                                 
		// On devices, or in the editor with the debug download flag set, the cached bundle in
		// persistentDataPath is used; for event 3 that is GameData/AS_PointEvent3.unity3d.
		if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
			||	(Application.platform != RuntimePlatform.WindowsEditor 
				&&Application.platform != RuntimePlatform.OSXEditor))
		{
			localResourcePath = Application.persistentDataPath + "/" + "GameData/" + FILENAME + AS_GlobalData.Instance.pointEventID + ".unity3d";
            // CheckFile's result decides whether the file falls back to the JSON in streaming
            // assets below.
            noFileInCacheFolder = AS_Unity4FileCheckerClass.CheckFile(localResourcePath);
            localResourcePath = "file://" + localResourcePath;
        }
		else
		{
			// In the editor without the debug flag, the plain JSON in StreamingAssets/Data is read
			// directly, e.g. AS_PointEvent3.json for event 3.
			localResourcePath = Application.streamingAssetsPath + "/" + "Data/" + "" + FILENAME + AS_GlobalData.Instance.pointEventID + ".json";
			localResourcePath = "file:///" + localResourcePath;
		}

        // Fallback to the streaming assets JSON when CheckFile reports the cached bundle as
        // missing.
        if (noFileInCacheFolder)
            localResourcePath = "file:///" + Application.streamingAssetsPath + "/" + "Data/" + "" + FILENAME + AS_GlobalData.Instance.pointEventID + ".json";

        WWW www = new WWW(localResourcePath);
		yield return www;
		
		// A failed read marks the event as missing but still sets loaded, so code waiting on
		// loaded does not wait forever.
		if (!string.IsNullOrEmpty(www.error))
		{
			AS_Log.Error(string.Format("www fail!\n{0}", www.error));
			AS_Log.Error("ERROR: File not exist:" + localResourcePath);
			notExist = true;
			loaded = true;
			yield break;
		}
		else
		{
			AS_Log.Log("www load file complete : " + localResourcePath);
		}
		
		string jsonString = "";

		// A bundle's main asset is turned into text with ToString; Unload(false) then frees the
		// bundle while leaving the loaded assets in memory.
		if(www.assetBundle != null)
		{
			if(www.assetBundle.mainAsset != null)
				jsonString = www.assetBundle.mainAsset.ToString();
			www.assetBundle.Unload(false);
		}
		else
		{
			// Raw response text is used only in the editor, so on a device a response that is not
			// a bundle leaves jsonString empty.
			if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
			{
				if(www.text != null)
					jsonString = www.text;
			}
        }

        www.Dispose();
		// Waits one frame after the request is disposed, before parsing starts.
		yield return null;

         try
         {
            JSONObject json = JSONObject.Parse(jsonString);
            
            // A null result from Parse counts as a missing event; a thrown exception is only
            // logged and leaves notExist false.
            if(json != null)
                ParseEvent(json);
            else
            {
                notExist = true;
                AS_Log.Error("ERROR: Fail to parse JSON file:" + localResourcePath);                
            }  
            json = null;
         }
         catch(Exception e)
         {
            AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME); 
            AS_Log.Error("Exception:" + e.ToString());
         }  

         // Reached after both a successful parse and a caught exception, so loaded is true in both
         // cases.
         loaded = true;
	}
    
    /// <summary>
    /// Sends each top-level section to its parser by a case-insensitive key match; unknown keys are
    /// ignored and sections are handled in the order the JSON object yields them.
    /// </summary>
    void ParseEvent(JSONObject jsonObj)
    {
        foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObj)
        {
            if(string.Compare(kvpJSON.Key,"event",true) == 0)
			{
                ParseEventInfo(kvpJSON.Value.Obj);
			}
            else  if(string.Compare(kvpJSON.Key,"gift",true) == 0)
			{
				ParseEventGiftTable(kvpJSON.Value);
			}
            else if(string.Compare(kvpJSON.Key, "rankgift", true) == 0)
			{
				ParseEventRankGiftTable(kvpJSON.Value);
			}
			else if(string.Compare(kvpJSON.Key,"button",true) == 0)
			{	
				ParseEventButtonTable(kvpJSON.Value);
			}
			else if(string.Compare(kvpJSON.Key,"help",true) == 0)
			{	
				ParseHelpTable(kvpJSON.Value);
			}
            else if(string.Compare(kvpJSON.Key,"char",true) == 0)
			{	
                ParseCharTable(kvpJSON.Value);
			}
        }
    }
    
    /// <summary>
    /// Copies the event header values, matching keys case-insensitively and ignoring unknown keys.
    /// </summary>
    void ParseEventInfo(JSONObject jsonObj)
    {
        foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObj)
        {
            if(string.Compare(kvpJSON.Key,"eventID",true) == 0)
			{
                // The JSON number is cast to int, so any fraction is dropped.
                EventID = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"bg",true) == 0)
			{
                EventBG = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"bg2",true) == 0)
			{
                EventBG2 = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"bgEN",true) == 0)
			{
                // The EN and JP keys replace the base value only when the project language
                // matches. Keys are applied in order, so a later plain "bg" overwrites an earlier
                // "bgEN", while "bgEN" placed after "bg" wins for English.
                if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
                    EventBG = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"bgJP",true) == 0)
			{
                if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
                    EventBG = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"bg2EN",true) == 0)
			{
                if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
                    EventBG2 = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"bg2JP",true) == 0)
			{
                if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
                    EventBG2 = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"button",true) == 0)
			{
                EventButton = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"endButton",true) == 0)
			{
                EventEndButton = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"buttonEN",true) == 0)
			{
                if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
                    EventButton = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"buttonJP",true) == 0)
			{
                if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
                    EventButton = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"endButtonEN",true) == 0)
			{
                if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
                    EventEndButton = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"endButtonJP",true) == 0)
			{
                if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
                    EventEndButton = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"rank",true) == 0)
			{
                EventRank = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"help",true) == 0)
			{
                EventHelp = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"charList",true) == 0)
			{
                EventChar = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"reward",true) == 0)
			{
                EventReward = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"ResultNPC",true) == 0)
			{
                EventResultNPC = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"startTime",true) == 0)
			{
                startTime = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"endTime",true) == 0)
			{
                endTime = kvpJSON.Value.Str;
			}
			else if(string.Compare(kvpJSON.Key,"RankDisplayLimit",true) == 0)
			{
				RankDisplayLimit = (int)kvpJSON.Value.Number;
			}
        }
    }

	/// <summary>
	/// Rebuilds GiftList from a JSON array, one AS_PointEventGift per element. A value that is not
	/// an array leaves the list as Reset left it, and elements that are not objects are skipped.
	/// </summary>
	public void ParseEventGiftTable(JSONValue jsonValue)
	{
		if(jsonValue.Type == JSONValueType.Array)
		{
			GiftList.Clear();
			
			foreach(JSONValue saveObj in jsonValue.Array)
			{
				if(saveObj.Type == JSONValueType.Object)
				{
					ParseEventGiftJSONObject(saveObj.Obj);
				} 
			}   
		}
	}
	
	/// <summary>
	/// Builds one gift. The entry holds a single reward type and number, so if several type keys
	/// appear the last one wins; "count" sets the amount separately.
	/// </summary>
	public void ParseEventGiftJSONObject(JSONObject jsonObj)
	{
        AS_PointEventGift gift = new AS_PointEventGift();
        
		foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObj)
		{
            if(string.Compare(kvpJSON.Key,"cd",true) == 0)
			{
                gift.Condition = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"txt",true) == 0)
			{
                // The number read here is stored as an int in ConditionString.
                gift.ConditionString = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"Receive",true) == 0)
			{
                // Any nonzero number means true, e.g. 2 gives true and 0 gives false.
                gift.Receive = (int)kvpJSON.Value.Number != 0;
			}
			else if(string.Compare(kvpJSON.Key,"m",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.MONEY;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"f",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.FRIEND_POINT;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"s",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.MAGIC_STONE;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"c",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.CHARACTER;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"i",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.ITEM;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"gacha",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.GACHA_TICKET;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"stamina",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.STAMINA_TICKET;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"continue",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.CONTINUE_TICKET;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"energy",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.ENERGY_TICKET;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"quest",true) == 0)
			{
                gift.Gift.type = AS_LoginGiftType.QUEST_TICKET;
                gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"count",true) == 0)
			{
                gift.Gift.count = (int)kvpJSON.Value.Number;
			}
			else if(	string.Compare(kvpJSON.Key,"gachaEx",true) == 0
					||	string.Compare(kvpJSON.Key,"exGacha",true) == 0)
			{
				gift.Gift.type = AS_LoginGiftType.GACHA_TICKET_EX;
				gift.Gift.number = (int)kvpJSON.Value.Number;
			}
			else if(	string.Compare(kvpJSON.Key,"gachaExCount",true) == 0
					||	string.Compare(kvpJSON.Key,"exGachaCount",true) == 0)
			{
				gift.Gift.count = (int)kvpJSON.Value.Number;
			}
		}
        
		// An object with no known keys still adds an entry holding the constructor's default
		// values.
		GiftList.Add(gift);
	}
    
	/// <summary>
	/// Rebuilds GiftRankList from a JSON array in the same way as the plain gift table, skipping
	/// elements that are not objects.
	/// </summary>
	public void ParseEventRankGiftTable(JSONValue jsonValue)
	{
		if(jsonValue.Type == JSONValueType.Array)
		{
			GiftRankList.Clear();
			
			foreach(JSONValue saveObj in jsonValue.Array)
			{
				if(saveObj.Type == JSONValueType.Object)
				{
					ParseEventRankGiftJSONObject(saveObj.Obj);
				} 
			}   
		}
	}
	
	/// <summary>
	/// Builds one reward for a rank range. Unlike plain gifts, each reward kind has its own field,
	/// so one entry can grant money, stones, a character, items and tickets together.
	/// </summary>
	public void ParseEventRankGiftJSONObject(JSONObject jsonObj)
	{
        AS_PointEventGiftRank gift = new AS_PointEventGiftRank();
        
		foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObj)
		{
            if(string.Compare(kvpJSON.Key,"begin",true) == 0)
			{
                // Rank bounds are read as given; no check here ensures begin is not greater than
                // end.
                gift.RangeBegin = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"end",true) == 0)
			{
                gift.RangeEnd = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"txt",true) == 0)
			{
                gift.ConditionString = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"m",true) == 0)
			{
                gift.Gift.money = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"f",true) == 0)
			{
                gift.Gift.friendPoint = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"s",true) == 0)
			{
                gift.Gift.magicStone = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"c",true) == 0)
			{
                gift.Gift.charID = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"cc",true) == 0)
			{
                gift.Gift.charCount = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"i",true) == 0)
			{
                gift.Gift.itemID = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"ic",true) == 0)
			{
                gift.Gift.itemCount = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"gacha",true) == 0)
			{
                gift.Gift.gachaTicket = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"stamina",true) == 0)
			{
                gift.Gift.staminaTicket = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"continue",true) == 0)
			{
                gift.Gift.continueTicket = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"energy",true) == 0)
			{
                gift.Gift.energyTicket = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"quest",true) == 0)
			{
                gift.Gift.questTicket = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"gachaEx",true) == 0)
			{
				gift.Gift.exTicketID = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"gachaExCount",true) == 0)
			{
				gift.Gift.exTicketCount = (int)kvpJSON.Value.Number;
			}
		}
        
		GiftRankList.Add(gift);
	}
    
	/// <summary>
	/// Rebuilds ButtonList from a JSON array, one AS_PointEventButton per object element.
	/// </summary>
	public void ParseEventButtonTable(JSONValue jsonValue)
	{
		if(jsonValue.Type == JSONValueType.Array)
		{
			ButtonList.Clear();
			
			foreach(JSONValue saveObj in jsonValue.Array)
			{
				if(saveObj.Type == JSONValueType.Object)
				{
					ParseEventButtonJSONObject(saveObj.Obj);
				} 
			}   
		}
	}
	
	/// <summary>
	/// Reads a button's target IDs, icon name and time window; the times stay strings exactly as
	/// written in the file.
	/// </summary>
	public void ParseEventButtonJSONObject(JSONObject jsonObj)
	{
        AS_PointEventButton button = new AS_PointEventButton();
        
		foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObj)
		{
            if(string.Compare(kvpJSON.Key,"eventID",true) == 0)
			{
                button.EventID = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"questId",true) == 0)
			{
                button.QuestId = (int)kvpJSON.Value.Number;
			}
			else if(string.Compare(kvpJSON.Key,"zoneId",true) == 0)
			{
                button.ZoneId = (int)kvpJSON.Value.Number;
			}
            else if(string.Compare(kvpJSON.Key,"icon",true) == 0)
			{
                button.ButtonIcon = kvpJSON.Value.Str;
			}
            else  if(string.Compare(kvpJSON.Key,"startTime",true) == 0)
			{
                button.startTime = kvpJSON.Value.Str;
			}
            else if(string.Compare(kvpJSON.Key,"endTime",true) == 0)
			{
                button.endTime = kvpJSON.Value.Str;
			}
		}
        
		ButtonList.Add(button);
	}

	/// <summary>
	/// Rebuilds HelpList from an array, adding each element's Str without checking its type.
	/// </summary>
	public void ParseHelpTable(JSONValue jsonValue)
	{
		if(jsonValue.Type == JSONValueType.Array)
		{
			HelpList.Clear();
			
			foreach(JSONValue saveObj in jsonValue.Array)
			{
                HelpList.Add(saveObj.Str);
            }
        }
    }
    
	/// <summary>
	/// Reads the "char" object, whose keys are character ID strings and whose values are numbers
	/// stored as floats.
	/// </summary>
	public void ParseCharTable(JSONValue jsonValue)
	{
		if(jsonValue.Type == JSONValueType.Object)
		{
			CharList.Clear();
			
            foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonValue.Obj)
            {
                int charID = 0;
                // A key that is not an integer fails TryParse and leaves charID at 0.
                int.TryParse(kvpJSON.Key, out charID);
                
                // ID 0 (from the key "0" or an unparseable key) and repeated IDs are logged and
                // skipped, keeping the first value. Example: {"101":1.5,"abc":2,"101":3} gives
                // {101: 1.5} and two error lines.
                if(charID == 0 || CharList.ContainsKey(charID))
                {
                    AS_Log.Error("Error AS_PointEventTableClass , duplicate ID : " + charID);
                }
                else
                {
                    CharList.Add(charID,(float)kvpJSON.Value.Number);
                }
            }
        }
    }
}
