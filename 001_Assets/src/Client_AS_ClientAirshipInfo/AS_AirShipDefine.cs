/*
 * Loads airship configuration from a JSON text and keeps it in one scene-persistent component. The
 * text comes from an asset bundle file under the persistent data path when one exists. It falls
 * back to a Resources text asset when no bundle text was read, which is always the case in the
 * editor unless the debug flag asks for bundles. Parsing fills an action map keyed by element, two
 * experience tables and a few numeric settings. Loading runs as a coroutine, so data is present
 * only once `loaded` is true, and `loaded` is set even when parsing failed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;
using System.IO;

/// <summary>
/// One row of an experience table. Level, exp and price come from JSON, while expNext and expDef
/// are filled in afterwards by AS_AirShipDefine from the following row.
/// </summary>
public class AS_AirShipLevelDefine
{
    public int level = 0;
    public int exp = 0;
    /// <summary>
    /// expNext is the next row's exp and expDef is the gap from this row's exp to it. Both stay 0
    /// on the last row.
    /// </summary>
    public int expDef = 0;
    public int expNext = 0;
    public int price = 0;

    /// <summary>
    /// Keys are matched case-insensitively, and unknown keys are ignored. A missing key leaves the
    /// field at 0. Numbers are cast to int, so 2.9 becomes 2.
    /// </summary>
    public void ParseJSONObject(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {

            if( string.Compare (kvp.Key, "level", true) == 0) {
                level = (int)kvp.Value.Number;

            } else if(string.Compare (kvp.Key, "exp", true) == 0) {
                exp = (int)kvp.Value.Number;

            } else if(string.Compare (kvp.Key, "price", true) == 0) {
                price = (int)kvp.Value.Number;

            }
            
        }
    }
}

public class AS_AirShipDefine : MonoBehaviour
{
    /// <summary>
    /// Used both as the bundle file name and Resources name and in log messages.
    /// </summary>
    readonly string NAME = "AS_AirshipDefine";

    /// <summary>
    /// Set by the first instance to run Awake, so Instance() returns null before that.
    /// </summary>
    static AS_AirShipDefine instance;

    public bool loaded = false;

    /// <summary>
    /// Keyed by each action's element value, and only the first action per element is kept.
    /// </summary>
    Dictionary<int, AS_AirShipActionDefine> skillDataMap = new Dictionary<int, AS_AirShipActionDefine>();

    /// <summary>
    /// The ByExp lookups walk these rows in order and stop at the first row above the given exp, so
    /// they rely on rows being in ascending exp order.
    /// </summary>
    List<AS_AirShipLevelDefine> shipLevelTable = new List<AS_AirShipLevelDefine>();
    List<AS_AirShipLevelDefine> levelTable = new List<AS_AirShipLevelDefine>();

    public int flightMiles = 0;
    public int flightMilesLimit = 0;

    public int expItemID = 0;
    
    void Awake()
    {
        // Only the first copy survives scene loads. Any later copy destroys its own GameObject, so
        // Instance() keeps pointing to one object.
        if (instance == null) {
            instance = this;        
            DontDestroyOnLoad(gameObject);  
            Init ();
        }else{
            Destroy(gameObject);
        }       
        
    }

    public static AS_AirShipDefine Instance()
    {
        return instance;
    }

    void Init()
    {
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

    /// <summary>
    /// Clears only the flag and the action map. The level tables and numeric settings keep their
    /// values until new JSON overwrites them.
    /// </summary>
    public void Reset()
    {
        loaded = false;
        skillDataMap.Clear();
    }

    public void Reload()
    {
        Reset();
        GC.Collect();
        LoadData();
    }

    public void LoadData()
    {
        Reset();
        // Returns before any data is present; `loaded` turns true when the coroutine finishes.
        StartCoroutine(GetJSONUpdate());
    }
    
    IEnumerator GetJSONUpdate() 
    {
        var jsonFileName = NAME;
        var downloadStr = "";
        var assetPath = Application.persistentDataPath + "/GameData/" + jsonFileName + ".unity3d";

        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == false && 
            (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)) {
            //Editor: skip the asset bundle, use the resources file.
        } else {                    
            if (File.Exists(assetPath)) {

                // WWW needs a file URL, and the editor form uses three slashes.
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
                    assetPath = "file:///" + assetPath;
                } else
                    assetPath = "file://" + assetPath;

                var assetWWW = new WWW(assetPath);

                yield return assetWWW;

                if(assetWWW.assetBundle != null){
                    // The bundle's main asset must be a TextAsset, or the cast throws.
                    // Unload(false) frees the bundle but keeps the already loaded text.
                    var tmpText = (TextAsset) Instantiate (assetWWW.assetBundle.mainAsset);
                    
                    downloadStr = tmpText.text;
                    assetWWW.assetBundle.Unload(false);
                    
                    AS_Log.Log(">>> "+ NAME + " load asset bundle");
                }
                assetWWW.Dispose();
                
            }
        }
        
        // Reached with an empty string in the editor, when the bundle file is missing, or when its
        // bundle did not load.
        if (downloadStr == "") {
            //load from resources
            var jsonFile = Resources.Load("GameData/" + jsonFileName) as TextAsset;
            
            if (jsonFile != null) {
                downloadStr = jsonFile.text;
            }
        }

        // A null parse result or an exception is only logged, so the coroutine still marks the
        // data as loaded.
        try {
            var json = JSONObject.Parse(downloadStr);
            if (json != null) {
                ParseJSONObject(json);
            } else {
                AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
            }
            
        } catch (Exception e) {
            AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
            AS_Log.Error("Exception:" + e.ToString());
        }
        
        loaded = true;
        yield break;
    }

    /// <summary>
    /// Top-level keys are matched case-insensitively, and each section is applied only if its key
    /// is present.
    /// </summary>
    void ParseJSONObject(JSONObject JObj)
    {
        foreach (KeyValuePair<string, JSONValue> kvp in JObj) {

            if (string.Compare (kvp.Key, "airship",true) == 0) {
                if(kvp.Value != null && kvp.Value.Type == JSONValueType.Array && kvp.Value.Array != null){
                    foreach (JSONValue s in kvp.Value.Array) {

                        var actionData = new AS_AirShipActionDefine();
                        actionData.ParseActionJSONObject (s.Obj);

                        // The ContainsKey guard makes the first entry per element win. Later
                        // duplicates are dropped without a log.
                        try{
                            if (!skillDataMap.ContainsKey (actionData.element) )
                                skillDataMap.Add (actionData.element, actionData);
                        }catch (Exception e) {
                            AS_Log.Error("airship action element ID " + actionData.element + " Exception:" + e.ToString());
                        }
                        
                    }
                }
            }else if (string.Compare (kvp.Key, "flightMiles", true) == 0) {
                
                flightMiles = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "flightMilesLimit", true) == 0) {
                
                flightMilesLimit = (int)kvp.Value.Number;

            } else if (string.Compare (kvp.Key, "expItemID", true) == 0) {
                
                expItemID = (int)kvp.Value.Number;

            } else if (string.Compare (kvp.Key, "shipLevelTable", true) == 0) {
                
                if(kvp.Value != null && kvp.Value.Type == JSONValueType.Array && kvp.Value.Array != null){

                    // Cleared only when a valid array arrives, so a malformed value keeps the old
                    // rows.
                    shipLevelTable.Clear();

                    foreach (JSONValue s in kvp.Value.Array) {

                        var levelDef = new AS_AirShipLevelDefine();
                        levelDef.ParseJSONObject (s.Obj);

                        shipLevelTable.Add(levelDef);
                        
                    }

                    // Each row looks one ahead. The bound Count-1 keeps i+1 in range, and with 0
                    // or 1 rows nothing is computed. Example: exps 0, 100, 250 give row 0 expNext
                    // 100 and expDef 100, and row 1 expNext 250 and expDef 150. Row 2 keeps 0 and
                    // 0.
                    for(int i=0; i<shipLevelTable.Count-1; i++) {
                        var def = shipLevelTable[i];
                        def.expNext = shipLevelTable[i+1].exp;
                        def.expDef =  def.expNext - def.exp;                        
                    }
                }
                
            } else if (string.Compare (kvp.Key, "levelTable",true) == 0) {
                
                if(kvp.Value != null && kvp.Value.Type == JSONValueType.Array && kvp.Value.Array != null){
                    
                    levelTable.Clear();
                    
                    foreach (JSONValue s in kvp.Value.Array) {
                        
                        var levelDef = new AS_AirShipLevelDefine();
                        levelDef.ParseJSONObject (s.Obj);
                        
                        levelTable.Add(levelDef);
                        
                    }

                    // Same look-ahead derivation as for shipLevelTable.
                    for(int i=0; i<levelTable.Count-1; i++) {
                        var def = levelTable[i];
                        def.expNext = levelTable[i+1].exp;
                        def.expDef =  def.expNext - def.exp;                        
                    }
                }
            }
        }
    }

    /// <summary>
    /// TryGetValue sets act to null on a miss, so both branches return null for an unknown element.
    /// </summary>
    public AS_AirShipActionDefine FindAction(int element)
    {
        AS_AirShipActionDefine act = null;

        if (skillDataMap.TryGetValue (element, out act))
            return act;
        else
            return act;
    }

    /// <summary>
    /// Returns null for an index outside the table.
    /// </summary>
    public AS_AirShipLevelDefine FindExpDefine(int levelIndex)
    {
        AS_AirShipLevelDefine expDefine = null;
        if (levelIndex >= 0 && levelIndex < levelTable.Count)
            return levelTable[levelIndex];

        return expDefine;
    }

    /// <summary>
    /// Returns the last row whose exp is at or below the given exp. With exps 0, 100, 250: 120
    /// gives row 1, 250 gives row 2, and -5 gives null. An empty table also gives null.
    /// </summary>
    public AS_AirShipLevelDefine FindExpDefineByExp(int exp)
    {
        AS_AirShipLevelDefine expDefine = null;

        for(int i=0; i<levelTable.Count; i++) {
            if (exp < levelTable[i].exp)
                break;
            else
                expDefine = levelTable[i];
        }

        return expDefine;
    }

    /// <summary>
    /// Same scan but returns the index. It gives 0 both for the first row and when nothing matches
    /// or the table is empty.
    /// </summary>
    public int FindExpDefineIndexByExp(int exp)
    {
        int levelIndex = 0;
        
        for(int i=0; i<levelTable.Count; i++) {
            if (exp < levelTable[i].exp)
                break;
            else
                levelIndex = i;
        }
        
        return levelIndex;
    }




    /// <summary>
    /// Ship-table counterparts of the three levelTable lookups above, with the same bounds and
    /// threshold rules.
    /// </summary>
    public AS_AirShipLevelDefine FindAirShipExpDefine(int levelIndex)
    {
        AS_AirShipLevelDefine expDefine = null;
        if (levelIndex >= 0 && levelIndex < shipLevelTable.Count)
            return shipLevelTable[levelIndex];

        return expDefine;
    }

    public AS_AirShipLevelDefine FindAirShipExpDefineByExp(int exp)
    {
        AS_AirShipLevelDefine expDefine = null;

        for(int i=0; i<shipLevelTable.Count; i++) {
            if (exp < shipLevelTable[i].exp)
                break;
            else
                expDefine = shipLevelTable[i];
        }

        return expDefine;
    }
    
    public int FindAirShipExpDefineIndexByExp(int exp)
    {
        int levelIndex = 0;
        
        for(int i=0; i<shipLevelTable.Count; i++) {
            if (exp < shipLevelTable[i].exp)
                break;
            else
                levelIndex = i;
        }
        
        return levelIndex;
    }

}
