/*
 * Loads the exploration definition table and keeps it in a singleton that persists across scenes.
 * Start calls LoadData, which clears dataMap and starts the GetJSONUpdate coroutine. That
 * coroutine reads the JSON text from a downloaded asset bundle or from Resources, ParseJson turns
 * it into one MS_Explore2Define per map, and loaded is raised at the end. Find answers lookups by
 * map number from dataMap.
 */
using System;
using System.Collections;
using System.IO;

using Boomlagoon.JSON;
using System.Collections.Generic;

using UnityEngine;

public class MS_Explore2Table : MonoBehaviour
{						
	private static MS_Explore2Table instance;

    public Dictionary<int,MS_Explore2Define> dataMap = null;
    private readonly string NAME = "AS_Explore2";
    public bool loaded = false;
    public int TeamLimitPrice = 10;

	/// <summary>
	/// The first instance becomes the singleton and survives scene loads, and any later copy
	/// destroys its own GameObject, so only the first one is initialised.
	/// </summary>
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this.gameObject);
            Init();
        }
		else 
		{
			Destroy(this.gameObject);
		}
	}
	
	public static MS_Explore2Table Instance()
	{
		return instance;
	}
	
	void Init() 
    {
        dataMap = new Dictionary<int,MS_Explore2Define>();
	}
			
	// Use this for initialization
	void Start () 
    {
        LoadData();
    }
	
	// Update is called once per frame
	void Update () 
    {
	
	}
	
	public void Reset()
	{
        dataMap.Clear();
        loaded = false;
    }
	
	public void Reload()
	{
		Reset();
		
		GC.Collect();
		
		LoadData();
	}
	
	/// <summary>
	/// Until the coroutine ends, dataMap is empty, so Find returns null and loaded stays false
	/// during that time.
	/// </summary>
	public void LoadData()
	{
		Reset();
		
		StartCoroutine(GetJSONUpdate ());
	}
		
	IEnumerator GetJSONUpdate()
	{
        string txt = "";
        // The bundle path is tried on device builds, or in the editor only when the debug download
        // flag is set.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle ||
            (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor))
        {
            string path = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
            if (System.IO.File.Exists(path))
            {
                // The editor adds a third slash to the file URL, while device builds use two.
                if (Application.platform == RuntimePlatform.WindowsEditor || 
                    Application.platform == RuntimePlatform.OSXEditor)
                    path = "file:///" + path;
                else
                    path = "file://" + path;

                WWW www = new WWW(path);
                yield return www;

                if (www.assetBundle != null)
                {
                    TextAsset ta = (TextAsset)Instantiate(www.assetBundle.mainAsset);
                    txt = ta.text;

                    www.assetBundle.Unload(false);
                    AS_Log.Log(">>> " + NAME + " load asset bundle");
                }
                www.Dispose();
            }
        }

        // Use normal configuration if we can't get it from the AssetBundle
        if (txt == "")
        {
            TextAsset ta = (TextAsset)Resources.Load("GameData/" + NAME);
            if (ta != null)
            {
                txt = ta.text;
            }
        }
		
		try
		{
            JSONObject JObj = JSONObject.Parse(txt);
            if (JObj != null)
                ParseJson(JObj);
            else
                AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
        }
		catch (System.Exception ex)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + ex.ToString());
		}
		
		// loaded is raised even when parsing failed or the text was empty, so it marks that
		// loading finished, not that data exists.
		loaded = true;
	}
	
	void ParseJson(JSONObject JObj)
	{
        JSONValue val = JObj.GetValue("explore");
        if (val.Type == JSONValueType.Object)
		{
            foreach (var data in val.Obj)
            {
                MS_Explore2Define define = new MS_Explore2Define();
                // Each key under "explore" is a map number as text. A non-numeric key throws here,
                // outside the inner try, so GetJSONUpdate catches and logs it, and the remaining
                // maps and teamLimitPrice are not read.
                define.map = System.Convert.ToInt32(data.Key);

                foreach (var zoneData in data.Value.Obj)
                {
                    if( string.Compare(zoneData.Key, "zone", true) == 0)
                    {
                        define.zoneList.Clear();
                        if (zoneData.Value.Type == JSONValueType.Array)
                        {
                            foreach (var BoolValue in zoneData.Value.Array)
                            {
                                int zone = (int)BoolValue.Number;
                                define.zoneList.Add( zone );
                            }
                        }
                    }
                    else if (string.Compare(zoneData.Key, "leaderZone", true) == 0)
                    {
                        define.leaderZone = (int)zoneData.Value.Number;
                    }
                }

                // parse drop pool
                for( int i = 0; i < define.zoneList.Count; ++i )
                {
                    // Drop pools are read only after all keys are seen, and only for zones listed
                    // in "zone". Each pool sits in a sibling object keyed by that zone number.
                    // With {"zone":[1,2],"1":{"money":50,"itemPool":{"1":101,"0":7}}}, area 1 gets
                    // money 50 and dropTable {1:101} while key 0 is skipped, and area 2 has no
                    // object so it gets no pool.
                    var subDef = data.Value.Obj.GetObject(define.zoneList[i].ToString());
                    if (subDef == null)
                        continue;

                    MS_Explore2DropDefine drop = new MS_Explore2DropDefine();
                    drop.area = define.zoneList[i];

                    foreach (var zoneData in subDef)
                    {
                        if (string.Compare(zoneData.Key, "money", true) == 0)
                        {
                            drop.money = (int)zoneData.Value.Number;
                        }
                        else if (string.Compare(zoneData.Key, "itemPool", true) == 0)
                        {
                            foreach (var dropData in zoneData.Value.Obj)
                            {
                                int typeId = 0;
                                if (Int32.TryParse(dropData.Key, out typeId))
                                {
                                    // Non-numeric and non-positive type keys are ignored, and a
                                    // repeated type keeps its first item ID.
                                    if ( typeId > 0 && !drop.dropTable.ContainsKey(typeId))
                                        drop.dropTable.Add(typeId, (int)dropData.Value.Number);
                                }                                    
                            }
                        }
                    }

                    // A zone listed twice keeps the pool built for its first listing.
                    if ( !define.ItemPool.ContainsKey(drop.area) )
                        define.ItemPool.Add(drop.area,drop);
                }

                try
                {                        
                    // A second define for an existing map number, such as keys "3" and "03", makes
                    // Add throw. The error is logged and the first define is kept.
                    dataMap.Add(define.map, define);
                }
                catch (Exception e)
                {
                    AS_Log.Error("MS_Explore2 map " + define.map + " Exception:" + e.ToString());
                }
					
			}
        }

        JSONValue val2 = JObj.GetValue("teamLimitPrice");
        // When the key is absent, TeamLimitPrice keeps its current value, which is 10 unless it
        // was set before.
        if (val2 != null)
            TeamLimitPrice = (int)val2.Number;
	}
	
	public MS_Explore2Define Find(int id)
	{
		MS_Explore2Define define = null;
        if (!dataMap.TryGetValue(id, out define))
        {
            AS_Log.Log("map " + id + " not find !");
        }
		
		return define;
	}					
}
