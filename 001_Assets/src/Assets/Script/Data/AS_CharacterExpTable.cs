/*
 * Loads up to seven experience-to-level tables (suffixes A to G) into ExpTable, from a downloaded
 * asset bundle in persistent data or else from a JSON file in streaming assets. A persistent
 * singleton starts the load as a coroutine in Start, and the loaded flag goes true only after
 * every table has been tried. GetExp, GetExpInfo and FindNextLevel then read the filled tables.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

using Boomlagoon.JSON;

public class AS_CharacterExpTable : MonoBehaviour {
  /// <summary>
  /// Filled with the table letter, so index 2 gives "AS_ExpTableC".
  /// </summary>
  internal const string NAME = "AS_ExpTable{0}";
  internal const int MAX_TABLE = 7;
  
  private bool loaded = false;
  
  public AS_ExpTableDefine[] ExpTable = new AS_ExpTableDefine[MAX_TABLE];
  
  public static AS_CharacterExpTable instance;
  /// <summary>
  /// Keeps the first instance across scene loads and destroys any later duplicate object.
  /// </summary>
  void Awake() {
    if(instance == null) {
      instance = this;
      DontDestroyOnLoad(gameObject);
    }
    else {
      Destroy(gameObject);
    }
  }
  
  // Use this for initialization
  void Start() {
    LoadData();
  }
  
  // Update is called once per frame
  void Update() {
  }
  
  public void LoadData() {
    // Cleared so a reload reads as unfinished until the coroutine ends.
    loaded = false;
    StartCoroutine(GetJSONUpdate());
  }
  
  IEnumerator GetJSONUpdate()
  {
    float t = 0f;
    string jsonText = "";
    // A one-char array, so the letter can be advanced in the for header next to count.
    char[] type = { 'A' };
    for (int count = 0; count < MAX_TABLE; type[0]++, count++)
    {
      string name = string.Format(NAME, type[0].ToString());
      // Timeout and text are reset for each table, so one table's failure does not carry into the
      // next.
      t = 0f;
      jsonText = "";
      // The bundle is read only when CheckFile reports false, and then outside the editor or with
      // the debug download flag set.
      if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath+"/GameData/"+name+".unity3d") || 
        (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle &&
        (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)))) {
        string url = Application.persistentDataPath + "/GameData/" + name + ".unity3d";
        if (File.Exists(url))
        {
          url = "file://" + url;
          WWW www = new WWW(url);
          yield return www;
              
          if (www.assetBundle != null)
          {
            TextAsset asset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
            jsonText = asset.text;
            // Unload(false) frees the bundle but keeps the copied text asset.
            www.assetBundle.Unload(false);
            AS_Log.Log(">>> " + name + " load asset bundle");
          }
          www.Dispose();
        }
      }
      
      // Empty text means no bundle was read, so the streaming assets copy is used instead.
      if (jsonText ==  "")
      {
        //Load streaming assets data.
        string path = Application.streamingAssetsPath + "/Data/" + name + ".json";
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
          yield return null;
          StreamReader reader = null;
          try
          {
            reader = File.OpenText(path);
          }
          catch (Exception ex)
          {
            AS_Log.Error("ERROR: Data parsing error. File:" + path);
            AS_Log.Error("Exception:" + ex.ToString());
            // Ends the whole coroutine, so later tables are skipped and loaded stays false.
            yield break;
          }
              
          jsonText = reader.ReadToEnd();
          reader.Close();
          reader.Dispose();
        }
        else
        {
          if (Application.platform != RuntimePlatform.Android)
            path = "file://" + path;
          WWW www = new WWW(path);
              
          while (!www.isDone)
          {
            t += Time.deltaTime;
            // Elapsed frame time is compared with the read timeout, so a stalled request stops the
            // wait.
            if (t > AS_Define.DEFAULT_READ_TIMEOUT)
              break;
            yield return null;
          }
              
          if (!www.isDone || (!string.IsNullOrEmpty(www.error)))
          {
            AS_Log.Log("Error or time out : " + www.error);
            // Skips parsing for this table and leaves its entry as it was.
            continue;
          }
              
          jsonText = www.text;
        }
      }
      
      try 
      {
        JSONObject JObj = JSONObject.Parse(jsonText);
        
        if (JObj != null) {
          JSONValue ExpTableValue = JObj.GetValue("ExpTable");
          // Letter 'A' maps to index 0, so each table fills its own slot.
          int tableID = type[0] - 'A';
          ExpTable[tableID] = new AS_ExpTableDefine();
          ExpTable[tableID].ID = tableID;
          if (ExpTableValue.Type == JSONValueType.Array)
          {
            int level = 0, exp = 0;
            foreach (JSONValue value in ExpTableValue.Array)
            {
              // Level starts at -1, so an entry with no "level" key is skipped; a missing "exp"
              // stays 0.
              level = -1;
              exp = 0;
              foreach (KeyValuePair<string, JSONValue> pair in value.Obj)
              {
                // Keys match case-insensitively, so "Level" and "LEVEL" are accepted too.
                if (String.Compare(pair.Key, "level", true) == 0)
                  level = (int)pair.Value.Number;
                else if (String.Compare(pair.Key, "exp", true) == 0)
                  exp = (int)pair.Value.Number;
              }
              if (level < 0)
                continue;
              ExpTable[tableID].exp[level] = exp;
            }
          }
        }
        else 
        {
          AS_Log.Error("ERROR: Fail to parse JSON file:" + name);
        }
      }
      catch (Exception ex)
      {
        AS_Log.Error("ERROR: Data parsing error. File:" + name);
        AS_Log.Error("Exception:" + ex.ToString());
      }
    }
    
    loaded = true;
  }
  
  public class ExpInfo {
    int currentLevel;
    int expFromLevelOne;
    int startOfThisLevel;
    int startOfNextLevel;

    public int CurrentLevel         { get { return currentLevel; }        private set { currentLevel = value; } }
    public int ExpFromLevelOne      { get { return expFromLevelOne; }     private set { expFromLevelOne = value; } }
    public int StartOfThisLevel     { get { return startOfThisLevel; }    private set { startOfThisLevel = value; } }
    public int StartOfNextLevel     { get { return startOfNextLevel; }    private set { startOfNextLevel = value; } }

    public ExpInfo(int level, int expFromLevelOne, int startOfThisLevel, int startOfNextLevel) {
      CurrentLevel      = level;
      ExpFromLevelOne   = expFromLevelOne;
      StartOfThisLevel  = startOfThisLevel;
      StartOfNextLevel  = startOfNextLevel;
    }

    /// <summary>
    /// Example: this level starts at 100, the next at 250 and total exp is 160, which gives 150
    /// required, 60 earned, 90 remaining and a progress of 0.4.
    /// </summary>
    public int RequiredToLevelUp {
      get {
        int value = StartOfNextLevel - StartOfThisLevel;
        return value > 0 ? value : 0;
      }
    }

    public int EarnedThisLevel {
      get {
        int value = ExpFromLevelOne - StartOfThisLevel;
        return value > 0 ? value : 0;
      }
    }

    public int RemainingToLevelUp {
      get {
        int value = StartOfNextLevel - ExpFromLevelOne;
        return value > 0 ? value : 0;
      }
    }

    public float LevelProgress {
      get {
        // At the top level the next start reads as 0 from GetExp, so nothing is required and
        // progress is shown as full.
        if (!(RequiredToLevelUp > 0))
          return 1.0f;

        float value = (float)EarnedThisLevel / (float)RequiredToLevelUp;
        value = Mathf.Max(value, 0.0f);
        value = Mathf.Min(value, 1.0f);

        return value;
      }
    }
  }

  public ExpInfo GetExpInfo(int expType, int level) {
    return GetExpInfo(expType, level, 0);
  }

  public ExpInfo GetExpInfo(int expType, int level, int expFromLevelOne) {
    return new ExpInfo(
      level,
      expFromLevelOne,
      GetExp(expType, level),
      GetExp(expType, level + 1)
    );
  }
  
  public int GetExp(int expType, int level)
  {
    // Out-of-range type or level gives 0 and does not index the tables.
    if (expType >= 0 && expType < MAX_TABLE)
        if (level >= 0 && level < (AS_Define.MAX_LEVEL + 1))
          return ExpTable[expType].exp[level];
    return 0;
  }
  
  public int FindNextLevel(int expType, int formLevel, int exp)
  {
    if (expType >= 0 && expType < MAX_TABLE)
    {
      int level;
      for (level = formLevel; level < (AS_Define.MAX_LEVEL+1); level++)
      {
        // Returns the level just below the first threshold above exp. With thresholds 0, 100, 250,
        // start 1 and exp 160, the scan hits 250 at level 2 and returns 1. A start threshold
        // already above exp returns start minus one.
        if (exp < ExpTable[expType].exp[level])
          return level - 1;
      }
      // Exp that reaches every threshold from the start onward gives MAX_LEVEL. A start above
      // MAX_LEVEL+1 skips the loop and returns the start unchanged.
      if (level == (AS_Define.MAX_LEVEL+1))
        return AS_Define.MAX_LEVEL;
    }
    return formLevel;
  }
}
