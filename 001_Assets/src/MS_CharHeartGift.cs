/*
 * Loads the character heart settings into a singleton that persists across scenes and answers
 * lookups on them. These cover the level limit, the experience threshold per heart level, fixed
 * gifts per character and level, weighted gift lists, and the item-to-value maps. Start calls
 * LoadData, whose coroutine reads an asset bundle from persistent storage when one applies, falls
 * back to a Resources text asset, and parses the JSON into the dictionaries. loaded turns true
 * when that finishes, and notExist marks that no usable data was found. Reload goes through Reset
 * first, because the parser's Add calls throw on keys left from an earlier load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One entry of a weighted gift list: rate is its own weight, and rateArea is the running total of
/// weights up to and including this entry.
/// </summary>
public class MS_CharHeartRateGiftDefine
{
    public int rate;
    public int rateArea;
    public AS_Gift gift = new AS_Gift();
}

public class MS_CharHeartSettingTable : MonoBehaviour {

    private static MS_CharHeartSettingTable	instance 	= null;
    public bool								loaded      = false;
    public  bool                            notExist    = false;
    
    private readonly string                 FILENAME    = "AS_CharHeartSetting";
    private string                          dataText    = "";
    public Dictionary<int, int>             heartItem;
    public Dictionary<int, List<int>>       charHeartItem;
    public int                              levelLimit  = 0;
    public int                              overLimit   = 0;
    public int[]                            expTable    = new int[AS_Define.MAX_HEART_LEVEL + 1];   // index == level heart value; 0 == not exist
    /// <summary>
    /// Fixed gifts keyed by character ID and then by heart level; key 0 holds the baseGift set.
    /// </summary>
    public Dictionary<int, Dictionary<int, AS_Gift>> Table;
    /// <summary>
    /// Weighted gift lists per character ID, built from "charGiftOver".
    /// </summary>
    public Dictionary<int, List<MS_CharHeartRateGiftDefine>>        rateTable;

	public static MS_CharHeartSettingTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (MS_CharHeartSettingTable)FindObjectOfType(typeof(MS_CharHeartSettingTable));

				if (instance == null)
				{
					var oo 	= new GameObject();
					oo.name	= "MS_CharHeartGift";
					instance= (MS_CharHeartSettingTable)oo.AddComponent(typeof(MS_CharHeartSettingTable));
				}
			}
			return instance;
		}
	}
	
	/// <summary>
	/// Only the kept instance runs Init, so its dictionaries exist before Start calls LoadData;
	/// later copies destroy their GameObject.
	/// </summary>
	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			instance	= this;
            Init();
		}
	}

	void Start()
	{	
        LoadData();		
	}

    public void Reset()
    {
        // Everything is cleared so the next parse can use Add without meeting keys from the
        // previous load.
        loaded      = false;
        notExist    = false;
        Table.Clear();
        rateTable.Clear();
        heartItem.Clear();
        charHeartItem.Clear();
        levelLimit  = 0;
        overLimit   = 0;
        expTable    = new int[AS_Define.MAX_HEART_LEVEL + 1];
    }

    public void Reload()
    {
        Reset();
        LoadData();
    }
	
	void Init()
	{
        heartItem       = new Dictionary<int,int> ();
        charHeartItem   = new Dictionary<int, List<int>> ();
        Table			= new Dictionary<int, Dictionary<int, AS_Gift>>();
        rateTable       = new Dictionary<int, List<MS_CharHeartRateGiftDefine>>();
        expTable        = new int[AS_Define.MAX_HEART_LEVEL + 1];
	}
	
	public void LoadData()
	{	
		loaded			= false;
		StartCoroutine("WaitDataAndStart");
	}
	
	/// <summary>
	/// Only starts the load coroutine and ends after one frame; it does not wait for the load to
	/// finish.
	/// </summary>
	IEnumerator WaitDataAndStart()
	{	
		StartCoroutine(GetJSONUpdate());
        yield return null;
	}	
	
	IEnumerator GetJSONUpdate()
	{
        string fullPath = "";
        dataText = "";
        // With the debug flag set, the bundle is read from persistent storage even in the editor;
        // in the editor without the flag, fullPath stays empty and only Resources is tried.
        if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle)
        {
            fullPath    = "file:///" + Application.persistentDataPath + "/GameData/" + FILENAME + ".unity3d";
        }
        else if(Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
        {
            fullPath    = "file://" + Application.persistentDataPath + "/GameData/" + FILENAME + ".unity3d";
        }
        if(!string.IsNullOrEmpty(fullPath))
        {
            WWW www  = new WWW (fullPath);
            yield return www;
            // A failed read, such as a missing file, is only logged; dataText stays empty, so the
            // Resources fallback below still runs.
            if(!string.IsNullOrEmpty(www.error))
            {
                AS_Log.Error(string.Format("www fail!\n{0}", www.error));
                AS_Log.Error ("ERROR: File not exist:" + fullPath);
            }
            else
            {
                AS_Log.Log ("www load file complete : " + fullPath);

                if (www.assetBundle != null)
                {
                    if(www.assetBundle.mainAsset != null)
                        dataText = www.assetBundle.mainAsset.ToString();
                    www.assetBundle.Unload(false);
                }
            }
            www.Dispose();
        }
        if(string.IsNullOrEmpty(dataText))
        {
            TextAsset jsonFile = (TextAsset)Resources.Load("GameData/" + FILENAME);
            if (jsonFile != null)
                dataText = jsonFile.text;
        }
        // Setting notExist together with loaded lets pollers tell an absent table apart from one
        // that is still loading.
        if(string.IsNullOrEmpty(dataText))
        {
            notExist    = true;
            loaded	    = true;
        }
        else
		    ParseJSONObject();
	}

    public void ParseJSONObject()
    {
        Boomlagoon.JSON.JSONObject jsonObject = Boomlagoon.JSON.JSONObject.Parse(dataText);
        if (jsonObject != null)
        {
            try
            {
                // An exception partway through keeps whatever was parsed before it, and loaded is
                // still set afterwards.
                ParseJSONObject(jsonObject);
            }
            catch (System.Exception e)
            {
                AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
                AS_Log.Error("Exception:" + e.ToString());
            }
        }
        else
        {
            notExist = true;
            AS_Log.Error("ERROR: Fail to parse JSON file:" + FILENAME);
        }
        loaded = true;

        dataText    = "";
    }

    public void ParseJSONObject(Boomlagoon.JSON.JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> pair in jsonObject)
        {
            if(string.Compare(pair.Key, "levelLimit", true) == 0)
            {
                levelLimit  = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "overLimit", true) == 0)
            {
                overLimit   = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "expTable", true) == 0)
            {
                if (pair.Value.Type == Boomlagoon.JSON.JSONValueType.Object)
                {
                    // The array is sized from the entry count: keys "1" to "5" give length 6 with
                    // index 0 left at 0, and a key outside 0..Count, such as "9" in that set, is
                    // dropped.
                    expTable = new int[pair.Value.Obj.Count + 1];
                    foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> element in pair.Value.Obj)
                    {
                        int  level  = 0;
                        if (int.TryParse(element.Key, out level))
                        {
                            if (level >= 0 && level < expTable.Length)
                                expTable[level]     = (int)element.Value.Number;
                        }
                    }
                }
            }
            else if (string.Compare(pair.Key, "baseGift", true) == 0)
            {
                Dictionary<int, AS_Gift>    charGift    = new Dictionary<int, AS_Gift>();
                foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> element in pair.Value.Obj)
                {
                    AS_Gift giftItem    = new AS_Gift();
                    AS_GlobalData.Instance.ParseGiftJSONObject(element.Value.Obj, giftItem);
                    int  level  = 0;
                    if (int.TryParse(element.Key, out level))
                    {
                        // Level keys that are 0, negative or non-numeric are skipped; a repeated
                        // level makes Add throw, which the parse wrapper catches.
                        if(level > 0)
                        {
                            charGift.Add (level, giftItem);
                        }
                    }
                }
                // baseGift is stored under key 0, which charGift can never use because it requires
                // an ID above 0. A second baseGift or a repeated character ID throws on Add.
                Table.Add(0, charGift);
            }
            else if (string.Compare(pair.Key, "charGift", true) == 0)
            {
                foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> element in pair.Value.Obj)
                {
                    int charID  = 0;
                    if(int.TryParse(element.Key, out charID) && charID > 0)
                    {
                        Dictionary<int, AS_Gift>    charGift    = new Dictionary<int, AS_Gift>();
                        foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> gift in element.Value.Obj)
                        {
                            AS_Gift giftItem    = new AS_Gift();
                            AS_GlobalData.Instance.ParseGiftJSONObject(gift.Value.Obj, giftItem);
                            int  level  = 0;
                            if (int.TryParse(gift.Key, out level))
                            {
                                if(level > 0)
                                {
                                    charGift.Add (level, giftItem);
                                }
                            }
                        }
                        Table.Add(charID, charGift);
                    }
                }
            }
            else if (string.Compare(pair.Key, "charGiftOver", true) == 0)
            {
                foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> element in pair.Value.Obj)
                {
                    int charID  = 0;
                    if(int.TryParse(element.Key, out charID) && charID > 0)
                    {
                        List<MS_CharHeartRateGiftDefine> charGiftList    = new List<MS_CharHeartRateGiftDefine>();
                        if(element.Value.Type == Boomlagoon.JSON.JSONValueType.Array)
                        {
                            int totalRate   = 0;
                            foreach (Boomlagoon.JSON.JSONValue subValue in element.Value.Array)
                            {
                                MS_CharHeartRateGiftDefine giftRateItem    = new MS_CharHeartRateGiftDefine();
                                AS_GlobalData.Instance.ParseGiftJSONObject(subValue.Obj, giftRateItem.gift);
                                // Each entry's weight comes from its "rate" field, next to the
                                // gift fields. For example, rates 20, 30 and 50 give rateArea
                                // values 20, 50 and 100, so the last entry's rateArea is the total
                                // weight.
                                giftRateItem.rate   = (int)subValue.Obj.GetValue("rate").Number;
                                totalRate           += giftRateItem.rate;
                                giftRateItem.rateArea   = totalRate;
                                charGiftList.Add(giftRateItem);
                            }
                        }
                        // A character whose value is not an array still gets an empty list.
                        rateTable.Add(charID, charGiftList);
                    }
                }
            }
            else if (string.Compare(pair.Key, "heartItem", true) == 0)
            {
                foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> element in pair.Value.Obj)
                {
                    int itemID  = 0;
                    // A non-numeric or non-positive key is logged and not stored.
                    if(int.TryParse(element.Key, out itemID) && itemID > 0)
                    {
                        heartItem.Add(itemID, (int)element.Value.Number);
                    }
                    else
                        AS_Log.Error("#Heart item :" + element.Key);
                        
                }
            }
            else if (string.Compare(pair.Key, "charHeartItem", true) == 0)
            {
                foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> element in pair.Value.Obj)
                {
                    int itemID  = 0;
                    if(int.TryParse(element.Key, out itemID) && itemID > 0)
                    {
                        List<int>   charList    = new List<int>();
                        // A value that is not an array leaves the item with an empty list.
                        if(element.Value.Type == Boomlagoon.JSON.JSONValueType.Array)
                        {
                            foreach (Boomlagoon.JSON.JSONValue subValue in element.Value.Array)
                                charList.Add((int)subValue.Number);
                        }
                        charHeartItem.Add(itemID, charList);
                    }
                    else
                        AS_Log.Error("#Heart item :" + element.Key);
                        
                }
            }
        }
    }

    public int GetHeartLevelLimit(int charLevel, bool evolve)
    {
        // Returns the configured levelLimit; neither argument changes the result.
        return levelLimit;
    }

    public AS_Gift GetGift(int charID, int heartLevel)
    {
        Dictionary<int, AS_Gift> charGift   = null;
        // Returns null when the character or the level has no gift; the base gifts are looked up
        // with charID 0.
        if (Table.TryGetValue(charID, out charGift))
        {
            AS_Gift gift    = null;
            if (charGift.TryGetValue(heartLevel, out gift))
                return gift;
        }
        return null;
    }

    public List<MS_CharHeartRateGiftDefine> GetRateGift(int charID)
    {
        List<MS_CharHeartRateGiftDefine>   rateGiftList    = null;
        // An unknown character gets a new empty list, so callers can iterate it without a null
        // check. For a known character the stored list itself is returned, so changes to it change
        // the table.
        if(rateTable.TryGetValue(charID, out rateGiftList))
            return rateGiftList;
        else
            return new List<MS_CharHeartRateGiftDefine>();
    }

    public int  GetExp(int heartLevel)
    {
        // A level out of range returns 0, the same value as a level with no entry.
        if (heartLevel >= 0 && heartLevel < expTable.Length)
            return expTable[heartLevel];

        return 0;
    }

    public int  GetHeartLevel(int exp)
    {
        int level = 0;
        // Picks the highest level whose nonzero threshold is at most exp and ignores zero entries.
        // For example, expTable {0, 10, 30, 60} gives level 2 for exp 35 and level 0 for exp 5.
        // The largest qualifying index wins, so the thresholds need not be sorted.
        for (int i = 0; i < expTable.Length; i++)
        {
            if (expTable[i] != 0 && expTable[i] <= exp)
                if (i > level)
                    level   = i;
        }
        return level;
    }

    public List<int>    GetCharHeartItem(int charID)
    {
        List<int>   items   = null;
        // Looks up charHeartItem with the given ID as the key, though the parser fills that map
        // from item IDs; a miss returns a new empty list.
        if(charHeartItem.TryGetValue(charID, out items))
            return items;

        return new List<int>();
    }
}
