/*
 * Loads the raid event definition for the raid event ID held in global data and exposes it as
 * public fields on one persistent component. LoadData clears the fields and restarts the
 * GetJSONUpdate coroutine, which picks a file path by platform, reads it with WWW, takes the text
 * from an asset bundle or the raw response, and hands the parsed JSON to ParseEvent. ParseEvent
 * routes each top-level section to its own parser, which fills event info, gifts, help lines, the
 * boss and the character table. Callers poll loaded and notExist to learn when and how loading
 * ended.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

/**
 * Raid Event Table class - Quest Detail (event) information class.
 */
public class AS_RaidEventTableClass : MonoBehaviour
{
	// static instance: singleton class.
	public static AS_RaidEventTableClass instance;
	
   /// <summary>
   /// JSON File Name
   /// </summary>
    private readonly string FILENAME = "AS_RaidEvent";

	/// <summary>
	/// EVENT ID
	/// </summary>
	public int EventID = 0;
	
	/// <summary>
	/// EVENT NAME
	/// </summary>
	public string EventName = "";
	
	/// <summary>
	/// Set to 6 by Reset and overwritten only when the event section carries a cutInID key.
	/// </summary>
	public int EventCutInID;

	public string EventBG;	
	public string EventBG2;	
		
	public string EventButton;
	public string EventEndButton;
	
	/// <summary>
	/// Replaced with a fresh instance on every Reset, so banner fields never carry over from one
	/// load to the next.
	/// </summary>
	public AS_BannerDefine EventBanner = new AS_BannerDefine();
	
	/// <summary>
	/// Kept as the raw strings from the JSON; nothing here parses them into times.
	/// </summary>
	public string startTime;
	public string endTime;
	
	public int exTicketID = 0;
	
	public List<AS_PointEventGift> GiftList = new List<AS_PointEventGift>();
	public List<string> HelpList = new List<string>();
	/// <summary>
	/// Maps character ID to a float value from the char section; keys are unique and never zero
	/// because ParseCharTable skips such entries.
	/// </summary>
	public Dictionary<int, float> CharList = new Dictionary<int, float>();
	
	public int bossCharID = 0;
	
	public string md5 = "";
	
	public static AS_RaidEventTableClass Instance
	{
		get
		{
			// if singleton instance does no exist, create.
			if (instance == null)
			{
				// Looks for a component already in the scene first, so one placed in a scene is
				// reused instead of duplicated.
				instance = (AS_RaidEventTableClass)FindObjectOfType(typeof(AS_RaidEventTableClass));
				if (instance == null)
				{
					// Otherwise a new GameObject hosts one; its Awake runs during AddComponent,
					// finds instance still null and registers it as the persistent instance.
					GameObject gameObj = new GameObject();
					gameObj.name = "RaidEventTableClass";
					instance = (AS_RaidEventTableClass)gameObj.AddComponent(typeof(AS_RaidEventTableClass));
				}
			}
			return instance;
		}
	}
	
	/// <summary>
	/// JSON Object
	/// </summary>
	public JSONObject jsonObject = null;
	
	/// <summary>
	/// Loading finish flag
	/// </summary>
	public bool loaded = false;
	
	/// <summary>
	/// JSON File is not exsit
	/// </summary>
	public bool notExist = false;
	
	void Awake()
	{
        // Destroy if member instance of the class exists.
		if (instance != null && instance != this)
		{
			// A second copy destroys its whole GameObject, so the first registered component stays
			// the only one.
			Destroy(gameObject);
		}
		// if member instance of the class does not exist, initalize it.
		else 
		{
			// The surviving instance outlives scene loads, so loaded data stays available across
			// scenes.
			DontDestroyOnLoad(gameObject);
			instance = this;
			Init ();
		}
	}

    private void Init()
    {
    }
	
	
    /// <summary>
    /// LoadData Function
    /// </summary>
    public void Reload()
    {
       // Re-reads from scratch; the previous data is cleared before the new download starts.
       LoadData();    
    }
    /// <summary>
    /// LoadData Function. 
    /// </summary>
    public void LoadData()
    {
        // Clearing first sets loaded to false, so polling callers wait for the new run instead of
        // reading old data.
        Reset();
        // Stopping by name before starting keeps at most one download running; both calls use the
        // string form, which is what lets StopCoroutine find the running one.
        StopCoroutine("GetJSONUpdate");
        StartCoroutine("GetJSONUpdate");
    }

    public void Reset()
    {
        jsonObject = null;
        loaded = false;
        notExist = false;

        EventID = 0;

        // Default cut-in ID used when the event section gives no cutInID.
        EventCutInID = 6;

        EventBG = "";	
        EventBG2 = "";	
	
        EventButton = "";
        EventEndButton = "";

        EventBanner = new AS_BannerDefine();
	
        startTime = "";
        endTime = "";
	
        exTicketID = 0;

        // The collections are cleared in place, so references held elsewhere see them empty
        // instead of keeping old contents.
        GiftList.Clear();
        HelpList.Clear();

        CharList.Clear();
        bossCharID = 0;
    }
    /// <summary>
    /// Coroutine of getting JSON file.
    /// </summary>
    /// <returns></returns>
    IEnumerator GetJSONUpdate()
    {
        string strFilePath = "";
        string str = "";

        // If no event ID is set, finish without data.
        if (AS_GlobalData.Instance.raidEventID == 0)
        {
            // An ID of zero means no raid event: loading ends at once as a success, with the
            // fields left at their Reset values.
            notExist = false;
            loaded = true;
            yield break;
		}
		
		bool act;
		act = false;
				        
        //asume production,stating bundle is in data.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle ||
    	    (Application.platform != RuntimePlatform.IPhonePlayer &&
             Application.platform != RuntimePlatform.WindowsEditor))
		{			
    		// Asset bundle path under persistent data, used when the debug download flag is set or
    		// on any platform other than iPhone and the Windows editor; ID 12 gives
    		// .../GameData/AS_RaidEvent12.unity3d.
    		strFilePath = Application.persistentDataPath + "/GameData/" + FILENAME + AS_GlobalData.Instance.raidEventID + ".unity3d";
			act = AS_Unity4FileCheckerClass.CheckFile (strFilePath);	
			strFilePath = "file://" + strFilePath;
		}        
		else
        {
    		// On iPhone and the Windows editor, without the debug flag, the plain JSON under
    		// streaming assets is read.
    		strFilePath = Application.streamingAssetsPath + "/Data/" + FILENAME + AS_GlobalData.Instance.raidEventID + ".json";
            strFilePath = "file:///" + strFilePath;
        }
        if (true == act)
        {
            // When the check reported true, the bundle path is replaced by the streaming-assets
            // JSON path for the same ID.
            strFilePath = "file:///" + Application.streamingAssetsPath + "/Data/" + FILENAME + AS_GlobalData.Instance.raidEventID + ".json";
	    }
					
	    // The coroutine resumes once this request finishes, whichever URL was chosen.
	    WWW download = new WWW(strFilePath);

        yield return download;
        
        // are JSON file ?
        if (!System.String.IsNullOrEmpty(download.error))
        {
            // A failed read marks the data as missing but still sets loaded, so waiting callers
            // are released.
            AS_Log.Error(System.String.Format("www fail!\n{0}", download.error)); // NOTE : // error Message
            AS_Log.Error("ERROR: File not exist:" + strFilePath);
            notExist = true;
			loaded = true;
            yield break;
        }
        AS_Log.Log("www load file complete : " + strFilePath);

        // A bundle response gives its main asset's string form as the text; Unload(false) frees
        // the bundle while keeping objects already loaded from it.
        if (download.assetBundle != null)
        {
            if (download.assetBundle.mainAsset != null)
                str = download.assetBundle.mainAsset.ToString();
            download.assetBundle.Unload(false);
        }
        else
        {
            // Raw text is only taken on iPhone and the Windows editor; elsewhere a non-bundle
            // response leaves str empty.
            if (Application.platform == RuntimePlatform.IPhonePlayer
                ||  Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (download.text != null)
                    str = download.text;
            }
        }
        // Dispose WWW class.
        download.Dispose();

        // Waits one frame before parsing.
        yield return null;

        // Parse JSON file using Boomlagoon library. 
        try
        {
            // str may be empty here, for instance when a bundle had no main asset.
            jsonObject = JSONObject.Parse(str);
            
            if (jsonObject != null)
            {
                ParseEvent(jsonObject);
            }
            else
            {
                // A null parse result counts as missing data, the same as a failed download.
                notExist = true;
                AS_Log.Error("ERROR: Fail to parse JSON file:" + strFilePath);
            }
        }
        catch (System.Exception e)
        {
            // An exception while parsing leaves notExist false and keeps whatever fields were
            // filled before the throw; loaded is still set below.
            AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
            AS_Log.Error("Exception:" + e.ToString());
        }
        // when completed parsing, set loaded flag true.
        loaded = true;
	}
	

	// Parse JSON file to member variables.
	private void ParseEvent(JSONObject jsonObj)
	{
	    // Top-level keys are matched case-insensitively; unknown keys are ignored and sections may
	    // come in any order.
	    foreach(var item in jsonObj)
		{
		    // The event and boss sections are read as objects, the others as raw values that each
		    // parser type-checks itself.
		    if (0 == string.Compare(item.Key, "event", true))
			{
				ParseEventInfo(item.Value.Obj);
			}
			else if (0 == string.Compare(item.Key, "gift", true))
			{
				ParseEventGiftTable(item.Value);			
			}
			else if (0 == string.Compare(item.Key, "help", true))
			{
				ParseHelpTable(item.Value);	
			}
			else if (0 == string.Compare(item.Key, "boss", true))
			{
				ParseBossInfo(item.Value.Obj);			
			}
			else if (0 == string.Compare(item.Key, "char", true))
			{
				ParseCharTable(item.Value);	
			}
		}
	}
	
	// parse 'event' obj
	private void ParseEventInfo(JSONObject jsonObj)
	{
	    // Localized keys overwrite the base value only when the project language matches, and keys
	    // are applied in iteration order, so the last match wins: with English set, "nameEN"
	    // followed by "name" ends with the "name" text.
	    foreach(var item in jsonObj)
		{
		    if (0 == string.Compare(item.Key, "eventID", true))
			{
				// Numbers are cast to int, which drops fractions, so 3.9 becomes 3.
				EventID = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "name", true)) 
			{
				EventName = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "nameEN", true)) 
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
					EventName = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "nameJP", true)) 
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
					EventName = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "bg", true))
			{
				EventBG = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "bg2", true))
			{
				EventBG2 = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "bgEN", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.English)	
					EventBG = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "bgJP", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)	
					EventBG = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "bg2EN", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.English)	
					EventBG2 = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "bg2JP", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)	
					EventBG2 = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "button", true))
			{
				EventButton = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "endButton", true))
			{
				EventEndButton = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "buttonEN", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
					EventButton = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "buttonJP", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
					EventButton = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "endButtonEN", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
					EventEndButton = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "endButtonJP", true))
			{
				if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
					EventEndButton = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "banner", true))
			{
			    foreach(var bannerItem in item.Value.Obj)
				{
		    		if (0 == string.Compare(bannerItem.Key, "type", true))
					{
						// The number is cast through int into the banner type enum; a value
						// outside the enum is stored without a check.
						EventBanner.Type = (AS_BannerDefine.BANNER_TYPE)(int)bannerItem.Value.Number;
					}	
		    		else if (0 == string.Compare(bannerItem.Key, "title", true))
					{
						EventBanner.title = bannerItem.Value.Str; 				
					}	
		    		else if (0 == string.Compare(bannerItem.Key, "name", true))
					{
						EventBanner.name = bannerItem.Value.Str; 				
					}	
		    		else if (0 == string.Compare(bannerItem.Key, "nameEN", true))
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
							EventBanner.name = bannerItem.Value.Str; 				
					}	
		    		else if (0 == string.Compare(bannerItem.Key, "nameJP", true))
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
							EventBanner.name = bannerItem.Value.Str; 				
					}	
	           		else if (0 == string.Compare(bannerItem.Key, "value", true))
					{
						// value and valueStr are exclusive: a number sets value and clears
						// valueStr, a string does the reverse, and any other type clears both.
						if(bannerItem.Value.Type == JSONValueType.Number)
						{
							EventBanner.value = (int)bannerItem.Value.Number;
							EventBanner.valueStr = "";
						}
						else if(bannerItem.Value.Type == JSONValueType.String)
						{
							EventBanner.value = 0;
							EventBanner.valueStr = bannerItem.Value.Str;
						}
						else
						{
							EventBanner.value = 0;
							EventBanner.valueStr = "";
						}
					}					
					else if (0 == string.Compare(bannerItem.Key, "valueEN", true))
					{
						// Same rule as for value, applied only for English; as with the other
						// localized keys, the last matching key in the object decides.
						if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
						{
						    if(bannerItem.Value.Type == JSONValueType.Number)
						    {
								EventBanner.value = (int)bannerItem.Value.Number;
								EventBanner.valueStr = "";
							}
							else if(bannerItem.Value.Type == JSONValueType.String)
							{
								EventBanner.value = 0;
								EventBanner.valueStr = bannerItem.Value.Str;
							}
							else
							{
								EventBanner.value = 0;
								EventBanner.valueStr = "";
							}
						}
					}	
					else if (0 == string.Compare(bannerItem.Key, "valueJP", true))
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
						{
						    if(bannerItem.Value.Type == JSONValueType.Number)
						    {
								EventBanner.value = (int)bannerItem.Value.Number;
								EventBanner.valueStr = "";
							}
							else if(bannerItem.Value.Type == JSONValueType.String)
							{
								EventBanner.value = 0;
								EventBanner.valueStr = bannerItem.Value.Str;
							}
							else
							{
								EventBanner.value = 0;
								EventBanner.valueStr = "";
							}
						}
					}
				}
			}
			else if (0 == string.Compare(item.Key, "startTime", true))
			{
				startTime = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "endTime", true))
			{
				endTime = item.Value.Str;
			}
			else if (0 == string.Compare(item.Key, "cutInID", true))
			{
				// Overrides the default of 6 set in Reset.
				EventCutInID = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "exTicketID", true))
			{
				exTicketID = (int)item.Value.Number;
			}
		}
	}
	
	// "gift"objects parse
	public void ParseEventGiftTable(JSONValue jsonValue)
	{
		// The list is cleared only when gift is an array; any other type leaves the previous gifts
		// untouched.
		if(jsonValue.Type == JSONValueType.Array)
		{
		    GiftList.Clear();
			foreach (JSONValue UnitObj in jsonValue.Array)
			{
			    // Non-object entries are skipped without logging.
			    if(UnitObj.Type == JSONValueType.Object)
				{
					ParseEventGiftJSONObject(UnitObj.Obj);
				}
			}
		}
	}
	
	// Parse one gift object, Addt to GiftList.
	public void ParseEventGiftJSONObject(JSONObject jsonObj)
	{
		// Each object produces exactly one entry, even if none of its keys are recognised.
		var tEventGift = new AS_PointEventGift();
  	    foreach(var item in jsonObj)
		{
       		// kill and txt are both read as numbers, into Condition and ConditionString.
       		if (0 == string.Compare(item.Key, "kill", true))
			{
				tEventGift.Condition = (int)item.Value.Number;
			} 
       		else if (0 == string.Compare(item.Key, "txt", true))
			{
				tEventGift.ConditionString = (int)item.Value.Number;
			}
       		else if (0 == string.Compare(item.Key, "Receive", true))
			{
				// Any nonzero number means received, so 2 gives true.
				tEventGift.Receive = ((int)item.Value.Number == 0) ? false : true;
			}
			else if (0 == string.Compare(item.Key, "m", true))
			{
				// Each reward key sets both the gift type and its number, so if one object holds
				// two reward keys, the later one in iteration order replaces the earlier.
				tEventGift.Gift.type = AS_LoginGiftType.MONEY;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
	   		else if (0 == string.Compare(item.Key, "f", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.FRIEND_POINT;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
	   		else if (0 == string.Compare(item.Key, "s", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.MAGIC_STONE;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "c", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.CHARACTER;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "i", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.ITEM;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "gacha", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.GACHA_TICKET;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "stamina", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.STAMINA_TICKET;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "continue", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.CONTINUE_TICKET;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "energy", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.ENERGY_TICKET;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "quest", true))
			{
				tEventGift.Gift.type = AS_LoginGiftType.QUEST_TICKET;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "count", true))
			{
				// count is stored apart from the type, so it applies to whatever reward key is
				// present; the ex gacha count keys write the same field.
				tEventGift.Gift.count = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "gachaEx", true) ||
				     0 == string.Compare(item.Key, "exGacha", true))
			{
				// Two spellings are accepted for the ex gacha ticket.
				tEventGift.Gift.type = AS_LoginGiftType.GACHA_TICKET_EX;
				tEventGift.Gift.number = (int)item.Value.Number;
			}
			else if (0 == string.Compare(item.Key, "gachaExCount", true) ||
					 0 == string.Compare(item.Key, "exGachaCount", true))
			{
				tEventGift.Gift.count = (int)item.Value.Number;
			}
		}
		GiftList.Add(tEventGift);
	}
	// Parse "help" objects.
	public void ParseHelpTable(JSONValue jsonValue)
	{
		// As with gifts, the help list is only replaced when help is an array.
		if(jsonValue.Type == JSONValueType.Array)
		{
		    HelpList.Clear();
			foreach (JSONValue UnitObj in jsonValue.Array)
			{
				// Each entry's Str is appended in array order.
				HelpList.Add(UnitObj.Str);
			}
		}
	}
	
	// Parse "boss" objects.
	public void ParseBossInfo(JSONObject jsonObj)
	{
		// Only charID is read; other boss keys are ignored.
		foreach(var item in jsonObj)
		{
    		if (0 == string.Compare(item.Key, "charID", true))
			{
				bossCharID = (int)item.Value.Number;
			}
		}
	}
	// Parse "char" objects.
	public void ParseCharTable(JSONValue jsonValue)
	{
		if(jsonValue.Type == JSONValueType.Object)
		{
		    CharList.Clear();

			foreach(var item in jsonValue.Obj)
			{
				int charID = 0;
                // Keys that are not integers, such as "abc", leave charID at 0 and are rejected
                // below, together with true duplicates such as "0101" after "101".
                int.TryParse(item.Key, out charID);
				// Zero is rejected as an ID, and for a repeated ID the first entry is kept.
				if(charID == 0 || CharList.ContainsKey(charID))
	        	{        		        	
					AS_Log.Error ("Error AS_PointEventTableClass , duplicate ID : " + charID);					
				}
				else
					CharList.Add(charID, (float)item.Value.Number);
			}
		}
	}
}
