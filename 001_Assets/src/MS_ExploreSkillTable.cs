/*
 * Loads explore skill definitions from JSON into a map keyed by skill ID and serves lookups from
 * one persistent instance. Start calls LoadData, which clears the map, waits one frame, then reads
 * each listed data file from a downloaded bundle or from Resources, parses it and sets loaded.
 * GetExploreSkillDefine falls back to a shared empty skill for unknown IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;

public class MS_ExploreSkillTable : MonoBehaviour {
    private static MS_ExploreSkillTable instance;

    public bool loaded = false;

    public Dictionary<int, MS_ExploreSkillDefine> skillMap;

    /// <summary>
    /// Returned for every unknown ID, so callers receive ID 0, type NONE and moneyRate 0 rather
    /// than null.
    /// </summary>
    private MS_ExploreSkillDefine emptySkill = new MS_ExploreSkillDefine();

    /// <summary>
    /// Finds an existing component, or creates a GameObject carrying one when none exists. The new
    /// component's Awake runs inside AddComponent and registers it as the singleton.
    /// </summary>
    public static MS_ExploreSkillTable Instance {
        get {
            if (instance == null) {
                instance = (MS_ExploreSkillTable)FindObjectOfType(typeof(MS_ExploreSkillTable));
                if (instance == null) {
                    GameObject obj = new GameObject();
                    obj.name = "ExploreSkillTable";
                    instance = (MS_ExploreSkillTable)obj.AddComponent(typeof(MS_ExploreSkillTable));
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// A second copy destroys its own GameObject. Otherwise this object becomes the instance,
    /// persists across scenes and gets an empty map. Init must run before LoadData, because Reset
    /// clears skillMap.
    /// </summary>
    void Awake() {
        if (instance != null && instance != this) {
            Destroy(this.gameObject);
        } else {
            GameObject.DontDestroyOnLoad(this.gameObject);
            instance = this;

            Init();
        }
    }

    void Start() {
        LoadData();
    }

    private void Init() {
        skillMap = new Dictionary<int, MS_ExploreSkillDefine>();
    }

    IEnumerator GetJSONUpdate() {
        // The loop accepts several file names, and each parsed file merges into the same map.
        string[] names = new string[1] { "AS_ExploreSkill" };

        foreach (string name in names) {
            string textAssetForLoad = "";

            // As with the item pool, editor runs skip the bundle unless the debug download flag is
            // set.
            if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)) {
            } else {
                string path = Application.persistentDataPath + "/GameData/" + name + ".unity3d";
                if (File.Exists(path)) {
                    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
                        path = "file:///" + path;
                    } else {
                        path = "file://" + path;
                    }

                    WWW www = new WWW(path);

                    yield return www;

                    if (www.assetBundle != null) {
                        TextAsset assets = (TextAsset)Instantiate(www.assetBundle.mainAsset);
                        textAssetForLoad = assets.text;

                        www.assetBundle.Unload(false);
                        AS_Log.Log(">>> " + name + " load asset bundle");
                    }
                    www.Dispose();
                }
            }

            if (textAssetForLoad == "") {
                TextAsset asset = (TextAsset)Resources.Load("GameData/" + name);

                if (asset != null) {
                    textAssetForLoad = asset.text;
                }
            }

            try {
                JSONObject jdata = JSONObject.Parse(textAssetForLoad);
                if (jdata != null) {
                    ParseSkillTable(jdata);
                } else {
                    AS_Log.Error("ERROR: Fail to parse JSON file:" + name);
                }
            } catch (System.Exception e) {
                AS_Log.Error("ERROR: Data parsing error. File:" + name);
                AS_Log.Error("Exception:" + e.ToString());
            }
        }

        // loaded turns true after all names are processed, even when a parse failed.
        loaded = true;
    }

    /// <summary>
    /// Only the exploreSkill object is read, and entries whose value is not an object are skipped.
    /// Convert.ToInt32 throws on a non-numeric key, which ends parsing of that file in the caller's
    /// catch. IDs of 0 or below are dropped, and a repeated ID replaces the earlier definition
    /// because the indexer assigns.
    /// </summary>
    private void ParseSkillTable(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> kv in jsonObject) {
            if (string.Compare(kv.Key, "exploreSkill", true) == 0) {
                if (kv.Value.Type == JSONValueType.Object) {
                    JSONObject skillObject = kv.Value.Obj;
                    foreach (KeyValuePair<string, JSONValue> skillKV in skillObject) {
                        if (skillKV.Value.Type == JSONValueType.Object) {
                            MS_ExploreSkillDefine skillDefine = new MS_ExploreSkillDefine();
                            skillDefine.ID = System.Convert.ToInt32(skillKV.Key);
                            skillDefine.ParseJSONObject(skillKV.Value.Obj);

                            if (skillDefine.ID > 0) {
                                try {
                                    skillMap[skillDefine.ID] = skillDefine;
                                } catch (ArgumentException) {
                                    AS_Log.Log("MS_ExploreSkillTable : ID=" + skillDefine.ID + "alreadys exists");
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void LoadData() {
        Reset();

        StartCoroutine("WaitDataAndStart");
    }

    /// <summary>
    /// Yields one frame before starting the load coroutine, so reading begins on the next frame.
    /// </summary>
    IEnumerator WaitDataAndStart() {
        yield return null;

        AS_Log.Warning("MS_ExploreSkillTable: Start load");
        StartCoroutine(GetJSONUpdate());
    }

    /// <summary>
    /// Clears the map and the flag together, so lookups made during a reload return the empty skill
    /// until parsing finishes.
    /// </summary>
    public void Reset() {
        skillMap.Clear();

        loaded = false;
    }

    public void Reload() {
        Reset();

        System.GC.Collect();

        LoadData();
    }

    /// <summary>
    /// Reads the singleton's map rather than this component's. An unknown ID logs an error and
    /// returns the shared empty skill.
    /// </summary>
    public MS_ExploreSkillDefine GetExploreSkillDefine(int skillID) {
        MS_ExploreSkillDefine skillDefine = null;

        if (Instance.skillMap.TryGetValue(skillID, out skillDefine) == false) {
            skillDefine = emptySkill;
            AS_Log.Error("ERROR: GetSkillDefine: skillID not exist:" + skillID);
        }

        return skillDefine;
    }
}
