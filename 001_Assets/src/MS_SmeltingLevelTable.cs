/*
 * Loads the smelting level list once per app run, with the same singleton lifetime and two-source
 * loading as the item table. Awake creates the list and Start starts the coroutine. The coroutine
 * reads an asset bundle from persistent storage or a text asset from Resources, parses the
 * "smelting" array and sets loaded. Parsing runs inside a try block, so a bad file is logged
 * instead of ending the coroutine before loaded is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class MS_SmeltingLevelTable : MonoBehaviour
{
  static MS_SmeltingLevelTable instance;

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

  public static MS_SmeltingLevelTable Instance()
  {
    return instance;
  }

  private readonly string NAME = "AS_Smelting";

  /// <summary>
  /// Rows keep the array order from the file and store no key, so code reads them by list index.
  /// </summary>
  public List<MS_SmeltingLevelDefine> table;
  public bool loaded = false;

  private void Init()
  {
    table = new List<MS_SmeltingLevelDefine>();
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
    table.Clear();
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

    // Any exception during parsing is logged, and loaded still becomes true, keeping whatever rows
    // were added before the failure.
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
    // Only an array under "smelting" is read; if the key holds any other type, the list stays
    // empty.
    JSONValue system = JObj.GetValue("smelting");
    if (system != null)
    {
      if (system.Type == JSONValueType.Array)
      {
        foreach (JSONValue pair in system.Array)
        {
          MS_SmeltingLevelDefine c = new MS_SmeltingLevelDefine();
          c.ParseJSONObject(pair.Obj);
          table.Add(c);
        }
      }
    }
  }
}
