/*
 * Defines a smelting pool entry, which is a weapon and a rate stored under an id, and a singleton
 * table that loads these entries at startup. The table has the same lifecycle as the other
 * smelting tables: Awake keeps one instance and builds the dictionary, and Start runs LoadData.
 * The coroutine reads the persistent asset bundle, or falls back to Resources, before parsing the
 * "smeltingItem" object. FindItem returns null for an unknown id, and the table may be empty until
 * loaded is true.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class MS_SmeltingPoolItemDefine
{
  /// <summary>
  /// Not read from the entry's own fields; ParseJson sets it from the key the entry is stored
  /// under.
  /// </summary>
  public int id = 0;
  public int weapon = 0;
  public int rate = 0;

  /// <summary>
  /// Keys match regardless of case; other keys are ignored and missing ones stay 0.
  /// </summary>
  public void ParseJSONObject(JSONObject jsonObject)
  {
    foreach (var pair in jsonObject)
    {
      if (String.Compare(pair.Key, "weapon", true) == 0)
        weapon = (int)pair.Value.Number;
      else if (String.Compare(pair.Key, "rate", true) == 0)
        rate = (int)pair.Value.Number;
    }
  }
}

public class MS_SmeltingPoolTable : MonoBehaviour
{
  static MS_SmeltingPoolTable instance;

  void Awake()
  {
    if (instance == null)
    {
      instance = this;
      DontDestroyOnLoad(gameObject);

      Init();
    }
    else
    {
      Destroy(this.gameObject);
    }
  }

  public static MS_SmeltingPoolTable Instance()
  {
    return instance;
  }

  private readonly string NAME = "AS_SmeltingPool";

  public Dictionary<int, MS_SmeltingPoolItemDefine> itemTable;
  public bool loaded = false;

  private void Init()
  {
    itemTable = new Dictionary<int, MS_SmeltingPoolItemDefine>();
  }

  void Start()
  {
    LoadData();
  }

  // Update is called once per frame
  void Update()
  {

  }

  public void Reset()
  {
    itemTable.Clear();
    loaded = false;
  }

  public void Reload()
  {
    Reset();
    System.GC.Collect();
    LoadData();
  }

  public void LoadData()
  {
    Reset();
    StartCoroutine(GetJSONUpdate());
  }

  IEnumerator GetJSONUpdate()
  {
    string serverData = "";

    // Same rule as the other tables: on a device the bundle is always tried, and in the editor
    // only when the debug flag is set.
    if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || !(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor))
    {
      string serverPath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";

      if (File.Exists(serverPath))
      {
        if ((Application.platform == RuntimePlatform.WindowsEditor) || (Application.platform == RuntimePlatform.OSXEditor)) serverPath = "file:///" + serverPath;
        else serverPath = "file://" + serverPath;

        WWW www = new WWW(serverPath);
        yield return www;

        if (www.assetBundle != null)
        {
          TextAsset td = (TextAsset)Instantiate(www.assetBundle.mainAsset);
          serverData = td.text;
          www.assetBundle.Unload(false);
          AS_Log.Log(">>> " + NAME + " load asset bundle");
        }
        www.Dispose();
      }
    }

    if (serverData == "")
    {
      TextAsset asset = (TextAsset)Resources.Load("GameData/" + NAME);
      if (asset != null)
        serverData = asset.text;
    }

    // Parse failures and exceptions are only logged; loaded is set true either way.
    try
    {
      JSONObject JObj = JSONObject.Parse(serverData);
      if (JObj != null)
      {
        ParseJson(JObj);
      }
      else
      {
        AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
      }
    }
    catch (Exception ex)
    {
      AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
      AS_Log.Error("Exception:" + ex.ToString());
    }
    loaded = true;
  }

  void ParseJson(JSONObject JObj)
  {
    JSONValue smeltingItem = JObj.GetValue("smeltingItem");
    if (smeltingItem != null)
    {
      // Each key is an entry id as text; keys that are not integers are skipped without a log.
      foreach (var pair in smeltingItem.Obj)
      {
        int key;
        key = 0;
        if (int.TryParse(pair.Key, out key))
        {
          MS_SmeltingPoolItemDefine c = new MS_SmeltingPoolItemDefine();
          c.id = key;
          c.ParseJSONObject(pair.Value.Obj);
          // For a duplicate id the first entry is kept and an error is logged, rather than letting
          // Add throw.
          if(!itemTable.ContainsKey(key))
            itemTable.Add(key, c);
          else
            AS_Log.Error("SmeltingItem , item allway in table : " + key);
        }
      }
    }
  }

  /// <summary>
  /// TryGetValue leaves c null when the id is absent, so a missing entry comes back as null.
  /// </summary>
  public MS_SmeltingPoolItemDefine FindItem(int id)
  {
    MS_SmeltingPoolItemDefine c;
    itemTable.TryGetValue(id, out c);
    return (c);
  }

}
