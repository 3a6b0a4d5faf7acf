/*
 * Loads the smelting item table once per app run into a dictionary keyed by item ID. Awake keeps
 * the first instance alive across scenes and creates the dictionary, and any later copy destroys
 * its own object. Start then calls LoadData, which clears the table and starts the GetJSONUpdate
 * coroutine. The coroutine prefers an asset bundle in persistent storage and falls back to a text
 * asset in Resources. It then parses the JSON "item" object and sets loaded. The table is empty
 * until the coroutine finishes, so callers should wait for loaded before using Find.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class MS_SmeltingItemTable : MonoBehaviour
{
  static MS_SmeltingItemTable instance;

  void Awake()
  {
    // Only the first instance becomes the singleton. Init must run here so that itemList exists
    // before Start or any Reset touches it.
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

  public static MS_SmeltingItemTable Instance()
  {
    return instance;
  }

  private readonly string NAME = "AS_SmeltingItem";

  public Dictionary<int, MS_SmeltingItemDefine> itemList;
  public bool loaded = false;


  private void Init()
  {
    itemList = new Dictionary<int, MS_SmeltingItemDefine>();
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
    itemList.Clear();
    loaded = false;
  }

  /// <summary>
  /// LoadData calls Reset again, so the sequence is: clear the table, force a garbage collection,
  /// then start a fresh load.
  /// </summary>
  public void Reload()
  {
    Reset();
    System.GC.Collect();
    LoadData();
  }

  /// <summary>
  /// loaded becomes false at once and turns true only when the coroutine ends, even if no data
  /// could be read.
  /// </summary>
  public void LoadData()
  {
    Reset();
    StartCoroutine(GetJSONUpdate());
  }

  IEnumerator GetJSONUpdate()
  {
    string serverData = "";

    // On a device the bundle is always tried; in the editor it is tried only when
    // isDebugEditorDownloadAssetBundle is set.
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
          // The bundle's main asset is instantiated as a TextAsset. Unload(false) then frees the
          // bundle but keeps the copy already loaded.
          TextAsset td = (TextAsset)Instantiate(www.assetBundle.mainAsset);
          serverData = td.text;
          www.assetBundle.Unload(false);
          AS_Log.Log(">>> " + NAME + " load asset bundle");
        }

        www.Dispose();
      }
    }

    // An empty string here means there was no bundle file or the bundle gave no asset, so the copy
    // in Resources under GameData is used.
    if (serverData == "")
    {
      AS_Log.Log("Load RAW json file: " + NAME);
      TextAsset asset = (TextAsset)Resources.Load("GameData/" + NAME);
      if (asset != null)
      {
        serverData = asset.text;
      }
    }

    // A null parse result is logged and leaves the table empty; loaded is still set at the end.
    JSONObject JObj = JSONObject.Parse(serverData);
    if (JObj == null)
      AS_Log.Error("Invalid file: " + NAME);
    else
    {
      JSONValue item = JObj.GetValue("item");
      if (item.Type == JSONValueType.Object)
      {
        foreach (var pair in item.Obj)
        {
          MS_SmeltingItemDefine c = new MS_SmeltingItemDefine();
          // Each key of the item object is the item ID as text; for example, "1001" becomes 1001.
          c.ID = System.Convert.ToInt32(pair.Key);
          foreach (var pairc in pair.Value.Obj)
          {
            // Field names match regardless of case. Unknown fields are ignored, and missing ones
            // keep the defaults from MS_SmeltingItemDefine.
            if (String.Compare(pairc.Key, "name", true) == 0)
              c.name = pairc.Value.Str;
            else if (String.Compare(pairc.Key, "icon", true) == 0)
              c.icon = (int)pairc.Value.Number;
            else if (String.Compare(pairc.Key, "des", true) == 0)
              c.des = pairc.Value.Str;
            else if (String.Compare(pairc.Key, "maxOwn", true) == 0)
              c.maxOwn = (int)pairc.Value.Number;
            else if (String.Compare(pairc.Key, "sellPrice", true) == 0)
              c.sellPrice = (int)pairc.Value.Number;
            else if (String.Compare(pairc.Key, "sellItemID", true) == 0)
              c.sellItemID = (int)pairc.Value.Number;
            else if (String.Compare(pairc.Key, "sellItemCount", true) == 0)
              c.sellItemCount = (int)pairc.Value.Number;
            else if (String.Compare(pairc.Key, "type", true) == 0)
            {
              // The mapping here is "equip" to POWERUP and "weapon" to EQUIP. Any text that
              // matches none of these leaves type as NONE.
              if (String.Compare(pairc.Value.Str, "system", true) == 0)
                c.type = MS_SmeltingItemType.SYSTEM;
              else if (String.Compare(pairc.Value.Str, "equip", true) == 0)
                c.type = MS_SmeltingItemType.POWERUP;
              else if (String.Compare(pairc.Value.Str, "shard", true) == 0)
                c.type = MS_SmeltingItemType.SHARD;
              else if (String.Compare(pairc.Value.Str, "battle", true) == 0)
                c.type = MS_SmeltingItemType.BATTLE;
              else if (String.Compare(pairc.Value.Str, "skin", true) == 0)
                c.type = MS_SmeltingItemType.SKIN;
              else if (String.Compare(pairc.Value.Str, "skinShard", true) == 0)
                c.type = MS_SmeltingItemType.SKIN_SHARD;
              else if (String.Compare(pairc.Value.Str, "weapon", true) == 0)
                c.type = MS_SmeltingItemType.EQUIP;

            }
            else if (String.Compare(pairc.Key, "grade", true) == 0)
              c.grade = MS_SmeltingItemDefine.ParseGradeJSONObject(pairc.Value);
            else if (String.Compare(pairc.Key, "smeltGrade", true) == 0)
              c.smeltGrade = (int)pairc.Value.Number;
          }

          // Dictionary.Add throws on a duplicate ID; the error is logged, the first entry is kept,
          // and loading goes on with the next item.
          try
          {
            itemList.Add(c.ID, c);
          }
          catch (Exception ex)
          {
            AS_Log.Error("itemList Add ItemID " + c.ID + " Exception:" + ex.ToString());
          }
        }
      }
    }

    loaded = true;
    yield break;
  }

  /// <summary>
  /// When the id is absent, this logs it and returns null, so callers must check for null.
  /// </summary>
  public MS_SmeltingItemDefine Find(int id)
  {
    MS_SmeltingItemDefine c = null;

    if (!itemList.TryGetValue(id, out c))
    {
      AS_Log.Log("item " + id + " not find !");
    }

    return c;
  }

}
