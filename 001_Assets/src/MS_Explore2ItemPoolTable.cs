/*
 * Loads the explore reward pool, a map from an integer ID to a list of gift rewards, and keeps it
 * in one persistent instance. On Start it reads the JSON text from a downloaded asset bundle when
 * one exists and is allowed, and otherwise from Resources. It then parses the text into the table
 * and sets loaded. Callers should wait for loaded before calling Find, because the coroutine can
 * span frames when it reads a bundle. LoadData and Reload repeat the whole load at runtime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class MS_Explore2ItemPoolTable : MonoBehaviour {
    /// <summary>
    /// Base name shared by the bundle file under GameData in persistentDataPath and by the
    /// Resources fallback asset.
    /// </summary>
    private readonly string NAME = "AS_ExploreItemPool";

    private static MS_Explore2ItemPoolTable instance;

    public bool loaded = false;

    /// <summary>
    /// Keyed by the integer value of each JSON key. Each list keeps the array order of its source
    /// entries.
    /// </summary>
    public Dictionary<int, List<AS_Gift>> table;

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads. Any later copy destroys
    /// its whole GameObject, so Instance() keeps returning the first one, and it returns null until
    /// some Awake has run.
    /// </summary>
    void Awake() {
        if (instance == null) {
            instance = this;
            GameObject.DontDestroyOnLoad(gameObject);
            Init();
        } else {
            Destroy(gameObject);
        }
    }

    public static MS_Explore2ItemPoolTable Instance() {
        return instance;
    }

    private void Init() {
        table = new Dictionary<int, List<AS_Gift>>();
    }

    void Start() {
        LoadData();
    }

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// Only clears the loaded flag. The table keeps its old entries until a new parse replaces
    /// them.
    /// </summary>
    public void Reset() {
        loaded = false;
    }

    public void Reload() {
        Reset();

        System.GC.Collect();

        LoadData();
    }

    public void LoadData() {
        Reset();
        StartCoroutine(GetJSONUpdate());
    }

    IEnumerator GetJSONUpdate() {
        string textAssetForLoad = "";

        // In the Unity editor the bundle step is skipped unless the debug download flag is set, so
        // editor runs read the Resources copy directly.
        if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
            && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)) {
        } else {
            string path = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
            if (File.Exists(path)) {
                // The file URL prefix differs by platform: three slashes in the editor and two
                // elsewhere, followed by the absolute path.
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
                    path = "file:///" + path;
                } else {
                    path = "file://" + path;
                }

                WWW www = new WWW(path);

                yield return www;

                if (www.assetBundle != null) {
                    // The bundle's main asset is cloned as a TextAsset. The bundle is then
                    // unloaded with false, which releases the bundle data but keeps objects
                    // already loaded from it.
                    TextAsset assets = (TextAsset)Instantiate(www.assetBundle.mainAsset);
                    textAssetForLoad = assets.text;

                    www.assetBundle.Unload(false);
                    AS_Log.Log(">>> " + NAME + " load asset bundle");
                }
                www.Dispose();
            }
        }

        // Every case that produced no text, including a missing bundle file or a bundle without an
        // asset, falls back to Resources/GameData.
        if (textAssetForLoad == "") {
            TextAsset asset = (TextAsset)Resources.Load("GameData/" + NAME);

            if (asset != null) {
                textAssetForLoad = asset.text;
            }
        }

        // Parse failures are only logged, and loaded is set afterwards in either case.
        try {
            JSONObject jdata = JSONObject.Parse(textAssetForLoad);
            if (jdata != null) {
                ParseJson(jdata);
            } else {
                AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
            }
        } catch (System.Exception e) {
            AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
            AS_Log.Error("Exception:" + e.ToString());
        }

        loaded = true;

        yield break;
    }

    /// <summary>
    /// The table is cleared only when exploreItemPool is an object, so any other shape leaves the
    /// previous entries in place. Each key becomes an ID through TryParse, so a non-numeric key
    /// maps to 0.
    /// </summary>
    void ParseJson(JSONObject JObj) {
        JSONValue jvalue = JObj.GetValue("exploreItemPool"); //exploreItemPool
        if (jvalue.Type == JSONValueType.Object) {
            table.Clear();
            foreach (KeyValuePair<string, JSONValue> kv in jvalue.Obj) {
                int mapQuestID = 0;

                int.TryParse(kv.Key, out mapQuestID);

                List<AS_Gift> values = new List<AS_Gift>();
                // Each array element is one reward. Keys match case-insensitively, and several
                // accept both a short and a long spelling, such as m or money. Unknown keys are
                // ignored, and unset fields keep their AS_Gift defaults.
                foreach (JSONValue item in kv.Value.Array) {
                    AS_Gift value = new AS_Gift();

                    foreach (KeyValuePair<string, JSONValue> subkv in item.Obj) {
                        if (string.Compare(subkv.Key, "m", true) == 0 || string.Compare(subkv.Key, "money", true) == 0) {
                            value.money = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "f", true) == 0) {
                            value.friendPoint = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "s", true) == 0 || string.Compare(subkv.Key, "stone", true) == 0 || string.Compare(subkv.Key, "magicStone", true) == 0) {
                            value.magicStone = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "c", true) == 0 || string.Compare(subkv.Key, "char", true) == 0) {
                            // Only the first object in the char array is read. For
                            // c:[{id:5,count:2},{id:7,count:1}] the reward gets charID 5 and
                            // charCount 2, and the second entry is ignored.
                            if (subkv.Value.Type == JSONValueType.Array) {
                                //char id,count in array
                                foreach (var arrayItem in subkv.Value.Array) {
                                    if (arrayItem.Type == JSONValueType.Object) {
                                        foreach (KeyValuePair<string, JSONValue> objItem in arrayItem.Obj) {
                                            if (string.Compare(objItem.Key, "id", true) == 0) {
                                                value.charID = (int)objItem.Value.Number;
                                            } else if (string.Compare(objItem.Key, "count", true) == 0) {
                                                value.charCount = (int)objItem.Value.Number;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        } else if (string.Compare(subkv.Key, "i", true) == 0 || string.Compare(subkv.Key, "item", true) == 0) {
                            // The item array follows the same rule: only its first object supplies
                            // itemID and itemCount.
                            if (subkv.Value.Type == JSONValueType.Array) {
                                //item id,count in array
                                foreach (var arrayItem in subkv.Value.Array) {
                                    if (arrayItem.Type == JSONValueType.Object) {
                                        foreach (KeyValuePair<string, JSONValue> objItem in arrayItem.Obj) {
                                            if (string.Compare(objItem.Key, "id", true) == 0) {
                                                value.itemID = (int)objItem.Value.Number;
                                            } else if (string.Compare(objItem.Key, "count", true) == 0) {
                                                value.itemCount = (int)objItem.Value.Number;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        } else if (string.Compare(subkv.Key, "gacha", true) == 0) {
                            value.gachaTicket = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "stamina", true) == 0) {
                            value.staminaTicket = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "continue", true) == 0) {
                            value.continueTicket = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "energy", true) == 0) {
                            value.energyTicket = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "quest", true) == 0) {
                            value.questTicket = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "gachaEx", true) == 0) {
                            value.exTicketID = (int)subkv.Value.Number;
                        } else if (string.Compare(subkv.Key, "gachaExCount", true) == 0) {
                            value.exTicketCount = (int)subkv.Value.Number;
                        }
                    }

                    values.Add(value);
                }
                // Dictionary.Add throws on a repeated ID, for example two non-numeric keys that
                // both became 0. The exception is logged and the list added first is kept.
                try {
                    table.Add(mapQuestID, values);
                } catch (System.Exception exception) {
                    AS_Log.Error("MS_ExploreItemPool Add ID " + mapQuestID + " Exception:" + exception.ToString());
                }
            }
        }
    }

    /// <summary>
    /// A missing ID yields a new empty list rather than null. On a hit the stored list itself is
    /// returned, so any change a caller makes to it alters the table.
    /// </summary>
    public List<AS_Gift> Find(int questID) {
        List<AS_Gift> values = null;

        if (table.TryGetValue(questID, out values) == false) {
            AS_Log.Log("map " + questID + " not find !");
            return new List<AS_Gift>();//get empty list
        } else {
            return values;
        }
    }
}
