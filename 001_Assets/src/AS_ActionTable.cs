/*
 * Loads per-character action definitions from JSON into a dictionary keyed by character and action
 * ID, and gives an editor ways to read, change, save and convert the JSON behind them. The class
 * is a singleton MonoBehaviour that survives scene loads. LoadData waits until the level and
 * character tables report loaded, then runs one of two loaders: a packed loader (cached asset
 * bundle, else a Resources text asset) or a raw loader that reads one file per character. Parsing
 * goes from the top object to action objects to hit objects, and each valid action is stored in
 * actionMap before the loader sets loaded. A separate upgrade path loads the older single table
 * into rootJsonObject and writes it back out as per-character files.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ActionTable : MonoBehaviour {
    /// <summary>
    /// SaveActionTable writes this value into the "version" field, while fileVersion only receives
    /// the version read from a loaded single table.
    /// </summary>
    private const int FILE_VERSION = 102;

    /// <summary>
    /// Backing field for Instance, set either by Awake or by the lazy getter below.
    /// </summary>
    private static AS_ActionTable instance;

    /// <summary>
    /// Lazy accessor: it looks for an existing component in the scene first, and otherwise creates
    /// a GameObject named ActionTable and adds one. Adding the component runs its Awake, which
    /// calls Init, so actionMap exists before the getter returns.
    /// </summary>
    public static AS_ActionTable Instance {
        get {
            if (instance == null) {
                instance = (AS_ActionTable)FindObjectOfType(typeof(AS_ActionTable));
                if (instance == null) {
                    GameObject go = new GameObject();
                    go.name = "ActionTable";
                    instance = go.AddComponent<AS_ActionTable>();
                }
            }
            return instance;
        }
    }

    public int fileVersion;
    /// <summary>
    /// Keys come from GetKey(charID, actionID), and only ParseActionJSONObject fills the map, so it
    /// stays empty until a loader has run.
    /// </summary>
    public Dictionary<int, AS_ActionDefine> actionMap;

    #region Unity methods
    /// <summary>
    /// The first instance keeps its GameObject across scene loads and builds the map. A later
    /// duplicate destroys its own GameObject and returns, so only one table stays alive.
    /// </summary>
    void Awake() {
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        } else {
            DontDestroyOnLoad(gameObject);
            instance = this;
            Init();
        }
    }

    void Start() {


    }
    #endregion

    #region public
    /// <summary>
    /// Creates a new, empty map. Reset calls Clear on actionMap, so Init must have run before Reset
    /// is called.
    /// </summary>
    public void Init() {
        actionMap = new Dictionary<int, AS_ActionDefine>();
    }

    //for edit
    public void Reset() {
        // Clears the parsed data and the loaded flag, so coroutines waiting on loaded block again
        // until the next load finishes. singleFileJsonObject is not touched here.
        rootJsonObject = null;
        actionMap.Clear();

        loaded = false;
    }

    public void Reload() {
        // LoadData calls Reset again before it starts loading, so this sequence clears the table
        // twice before refilling it.
        Reset();
        System.GC.Collect();
        LoadData();
    }

    /// <summary>
    /// Packs both IDs into one int, for example character 12 and action 5 give 1205. Keys stay
    /// distinct only while actionID is below 100, because character 1 with action 105 and character
    /// 2 with action 5 both give 205.
    /// </summary>
    public int GetKey(int battleCharID, int actionID) {
        return battleCharID * 100 + actionID;
    }

    public AS_ActionDefine GetAction(int battleCharID, int actionID) {
        AS_ActionDefine actionDefine = null;

        // Lookups go through Instance rather than this, so a call on any component reads the
        // singleton's map. The result is null when the pair is absent, and also before a load has
        // finished.
        int key = Instance.GetKey(battleCharID, actionID);
        Instance.actionMap.TryGetValue(key, out actionDefine);

        return actionDefine;
    }

    // Get the entire table as a single file from the cache or Assets folder.
    System.Collections.IEnumerator GetJSONUpdate() {
        // Loads the older single-table format, trying a cached bundle under persistent data first
        // and then the streaming-assets JSON. The result is parsed into rootJsonObject and
        // actionMap, and loaded is set only when the whole path succeeds. UpgradeActionDefineFile
        // is the only caller.
        AS_Tracer tracer = new AS_Tracer("AS_ActionTable.GetJSONUpdate");


        float loadTime = 0.0f;
        string jsonData = "";

        bool pathFound = false;

        string cacheBundlePath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
        bool exists = AS_Unity4FileCheckerClass.CheckFile(cacheBundlePath);
        // When CheckFile reports the file, pathFound becomes true and the bundle branch below is
        // skipped, which leaves the JSON fallback to supply the data.
        if (exists) pathFound = true;

        // In the Windows or macOS editor the cached bundle is ignored unless the debug download
        // flag is set.
        if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)) {
            //skip
        } else {
            if (!pathFound) {

                cacheBundlePath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
                exists = System.IO.File.Exists(cacheBundlePath);

                if (exists) {
                    cacheBundlePath = "file://" + cacheBundlePath;
                    WWW networkData = new WWW(cacheBundlePath);
                    yield return networkData;

                    if (networkData.assetBundle != null)
                    {
                        // The bundle's main asset is instantiated as a TextAsset to read its text.
                        // Unload(false) then releases the bundle and keeps the object that was
                        // already loaded.
                        TextAsset binary = (TextAsset)Instantiate(networkData.assetBundle.mainAsset);
                        jsonData = binary.text;
                        networkData.assetBundle.Unload(false);

                        AS_Log.Log(">>> AS_ActionDefine load asset bundle");
                    }
                    networkData.Dispose();
                }
            }
        }

        //json
        if (jsonData == "") {
            // This fallback runs when no bundle text was obtained, either because the bundle was
            // skipped or because it did not load.
            string jsonPath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
            //bypass URI error
            if (Application.platform != RuntimePlatform.Android) {
                jsonPath = "file://" + jsonPath;
            }
            WWW www = null;
            try {
                www = new WWW(jsonPath);
            } catch (System.Exception e) {
                AS_Log.Error("ERROR: GetJSONUpdate fail. File:" + NAME);
                AS_Log.Error("Exception:" + e.ToString());
            }
            // Polls once per frame and adds up frame time. It gives up after
            // AS_Define.DEFAULT_READ_TIMEOUT seconds even if the request is still running.
            while (!www.isDone) {
                loadTime += Time.deltaTime;
                if (loadTime >= AS_Define.DEFAULT_READ_TIMEOUT) break;
                yield return null;
            }

            // On a timeout or a request error, the coroutine exits without setting loaded, so
            // WaitLoadActionDefineAndUpgrade keeps waiting.
            if (!www.isDone || !string.IsNullOrEmpty(www.error)) {
                AS_Log.Error(string.Format("www fail!\n{0}", www.error));
                yield break;
            }

            jsonData = www.text;
        }
        if (AS_GlobalData.Instance.isDebugShowLoadFileLog) AS_Log.Log("Elapased Time: " + loadTime);

        // The parsed tree is kept in rootJsonObject because OldFindActionJSONObject searches it
        // later during the upgrade.
        this.rootJsonObject = JSONObject.Parse(jsonData);
        ParseActionTable(this.rootJsonObject);

        tracer.Exit();
        tracer = null;

        loaded = true;
    }

    // Get the entire table as a list of file from the cache or Resources folder.
    System.Collections.IEnumerator GetPackJSONUpdate() {
        // Packed loader: a single file, AS_AllActionDefine, whose top-level keys are character IDs
        // and whose values are per-character objects. It tries the cached bundle first, then the
        // text asset at Resources/GameData.
        AS_Tracer tracer = new AS_Tracer("AS_ActionTable.GetPackJSONUpdate");

        string jsonFileName = "AS_AllActionDefine";
        float loadTime = 0.0f;

        string jsonData = "";

        bool pathFound = false;

        string cacheBundlePath = Application.persistentDataPath + "/GameData/" + jsonFileName + ".unity3d";
        bool exists = AS_Unity4FileCheckerClass.CheckFile(cacheBundlePath);
        if (exists) pathFound = true;

        if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)) {
            //skip
        } else {
            if (!pathFound) {
                cacheBundlePath = Application.persistentDataPath + "/GameData/" + jsonFileName + ".unity3d";
                exists = System.IO.File.Exists(cacheBundlePath);

                if (exists) {
                    cacheBundlePath = "file://" + cacheBundlePath;

                    WWW networkData = new WWW(cacheBundlePath);
                    yield return networkData;

                    if (networkData.assetBundle != null) {
                        TextAsset binary = (TextAsset)Instantiate(networkData.assetBundle.mainAsset);
                        jsonData = binary.text;
                        networkData.assetBundle.Unload(false);

                        AS_Log.Log(">>> "  + jsonFileName + " load asset bundle");
                    }
                    networkData.Dispose();
                }
            }
        }

        if (jsonData == "") {
            //use local backup first
            string filePath = Application.streamingAssetsPath + "/1/" + jsonFileName + ".unity3d";
            // filePath is used only in the log line below; the data itself is read through
            // Resources.Load.
            if (Application.platform == RuntimePlatform.IPhonePlayer) filePath = Application.streamingAssetsPath + "/2/" + jsonFileName + ".unity3d";

            AS_Log.Log("Load: url:" + filePath);

            // If the asset is not found, result is null and jsonData stays empty.
            object result = Resources.Load("GameData/" + jsonFileName);
            if (result != null)
            {
                TextAsset defineTables = (TextAsset)result;

                if (defineTables != null)
                    jsonData = defineTables.text;
            }
        }

        // Any exception from parsing is logged as a warning. Actions stored before the exception
        // remain in the map, and loaded is still set below, so waiting code goes on even with a
        // partial or empty table.
        try {
            JSONObject JsonObject = JSONObject.Parse(jsonData);
            if (JsonObject != null) ParseAllActionDefine(JsonObject); else AS_Log.Error("Invalid file: " + jsonFileName);
            JsonObject = null;
        } catch (System.Exception e) {
            AS_Log.Warning("AS_ActionTable:" + e.ToString());
        }

        tracer.Exit();
        tracer = null;

        loaded = true;
    }

    // Get the entire table as a list of file from Assets folder (for editor mode).
    System.Collections.IEnumerator GetRawJSONUpdate() {
        // Raw loader for the editor: it gathers the positive IDs from the character table and
        // reads each character's file synchronously through LoadSingleActionFile. All the work
        // happens before the single yield, so loading finishes within the frame in which the
        // coroutine starts.
        AS_Tracer tracer = new AS_Tracer("AS_ActionTable.GetRawJSONUpdate");


        List<int> keyList = new List<int>();
        foreach (KeyValuePair<int, AS_CharacterDefine> entry in AS_CharacterTable.Instance.GetCharacterTable()) {
            int battleCharID = entry.Key;
            // IDs of zero or below are skipped, so no file is read for them.
            if (battleCharID <= 0) continue;
            keyList.Add(battleCharID);
        }

        foreach (int key in keyList) {
            int battleCharID = key;

            // Each call replaces singleFileJsonObject, so after this loop it holds the file of the
            // last character in keyList.
            LoadSingleActionFile(battleCharID);
        }

        tracer.Exit();
        tracer = null;

        loaded = true;

        yield return null;
    }

    /// <summary>
    /// Each top-level key must be an integer string, because Convert.ToInt32 throws otherwise and
    /// the exception ends the whole pass in GetPackJSONUpdate's catch. Map keys come from each
    /// action's own charID field, not from this top-level key.
    /// </summary>
    private void ParseAllActionDefine(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
            int battleCharID = System.Convert.ToInt32(kvp.Key);

            if (kvp.Value.Type == JSONValueType.Object) {
                ParseSingleActionTable(kvp.Value.Obj, battleCharID);
            }
        }
    }

    /// <summary>
    /// Single-table format: a "version" number and an "action" array. Key matching ignores case,
    /// and entries that are not objects are skipped.
    /// </summary>
    private void ParseActionTable(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
            if (string.Compare(kvp.Key, "version", true) == 0) {
                fileVersion = (int)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "action", true) == 0) {
                if (kvp.Value.Type == JSONValueType.Array) {
                    foreach (JSONValue jsonValue in kvp.Value.Array) {
                        if (jsonValue.Type == JSONValueType.Object) {
                            ParseActionJSONObject(jsonValue.Obj);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-character format: only the "action" array is read, and other keys such as "id" are
    /// ignored.
    /// </summary>
    private void ParseSingleActionTable(JSONObject jsonObject, int battleCharID) {
        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
            if (string.Compare(kvp.Key, "action", true) == 0) {
                if (kvp.Value.Type == JSONValueType.Array) {
                    foreach (JSONValue jsonValue in kvp.Value.Array) {
                        if (jsonValue.Type == JSONValueType.Object) {
                            ParseActionJSONObject(jsonValue.Obj);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fields whose keys are absent keep their defaults. Numbers are cast straight to int, float or
    /// enum types, so fractional values are truncated when cast to int.
    /// </summary>
    private void ParseActionJSONObject(JSONObject jsonObject) {
        AS_ActionDefine actionDefine = new AS_ActionDefine();
        List<AS_HitDefine> hitList = new List<AS_HitDefine>();
        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
            if (string.Compare(kvp.Key, "charID", true) == 0) {
                actionDefine.charID = (int)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "actionID", true) == 0) {
                actionDefine.actionID = (int)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "name", true) == 0) {
                actionDefine.name = kvp.Value.Str;
            } else
            if (string.Compare(kvp.Key, "position", true) == 0) {
                actionDefine.position = (AS_ActionPos)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "aniName", true) == 0) {
                actionDefine.actionAniName = kvp.Value.Str;
            } else
            if (string.Compare(kvp.Key, "moveFrame", true) == 0) {
                actionDefine.moveFrame = (int)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "power", true) == 0) {
                actionDefine.power = (float)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "actionType", true) == 0) {
                actionDefine.actionType = (AS_ActionType)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "actionArea", true) == 0) {
                actionDefine.actionArea = (AS_ActionArea)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "dimBG", true) == 0) {
                // Any nonzero number counts as true, and 0 counts as false.
                actionDefine.dimBG = (int)kvp.Value.Number == 0 ? false : true;
            } else
            if (string.Compare(kvp.Key, "hit", true) == 0) {
                // totalRatio adds up the ratio of every hit except self and team effects. For
                // example, hits with ratios 0.3 and 0.7 plus a SELF_EFFECT hit of 0.5 give 1.0.
                actionDefine.totalRatio = 0.0f;
                if (kvp.Value.Type == JSONValueType.Array) {
                    foreach (JSONValue jsonValue in kvp.Value.Array) {
                        if (jsonValue.Type == JSONValueType.Object) {
                            AS_HitDefine hitDefine = ParseHitJSONObject(jsonValue.Obj);
                            hitList.Add(hitDefine);
                            if (hitDefine.type != AS_HitType.SELF_EFFECT &&
                               hitDefine.type != AS_HitType.TEAM_EFFECT) {
                                actionDefine.totalRatio += hitDefine.ratio;
                            }
                        }
                    }
                }
            }
        }

        // An action whose charID or actionID is zero or missing is parsed but never stored.
        if (actionDefine.charID > 0 && actionDefine.actionID > 0) {
            int key = GetKey(actionDefine.charID, actionDefine.actionID);
            try {
                actionDefine.hit = hitList;
                // Assigning through the indexer replaces an existing entry, so when two actions
                // share a key, the one parsed last is kept.
                actionMap[key] = actionDefine;
            } catch (System.ArgumentException) {
                AS_Log.Error("AS_ActionTable : Key=" + key + "alreadys exists: CharID: " + actionDefine.charID + " actionID: " + actionDefine.actionID);
            } catch (System.Exception e) {
                AS_Log.Error("AS_ActionTable Exception:" + e.ToString());
            }
        }
    }

    /// <summary>
    /// Reads one hit object. Matching ignores case, unknown keys are ignored, and each field keeps
    /// its default when its key is absent.
    /// </summary>
    private AS_HitDefine ParseHitJSONObject(JSONObject jsonObject) {
        AS_HitDefine hitDefine = new AS_HitDefine();

        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
            //Game rule

             if (string.Compare(kvp.Key, "type", true) == 0) {
                // The number is cast to AS_HitType, which ParseActionJSONObject uses to leave self
                // and team effects out of totalRatio.
                hitDefine.type = (AS_HitType)kvp.Value.Number;
            } 
            if (string.Compare(kvp.Key, "checkTargetExist", true) == 0) {
                hitDefine.checkTargetExist = (int)kvp.Value.Number == 0 ? false : true;
            } else
            if (string.Compare(kvp.Key, "frame", true) == 0) {
                hitDefine.frame = (int)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "maxDelay", true) == 0) {
                hitDefine.maxDelayFrame = (int)kvp.Value.Number;
            } else
            //Position for moving effect beginning pos
            //X
            if (string.Compare(kvp.Key, "startPosX", true) == 0) {
                hitDefine.startPosX = (float)kvp.Value.Number;
            } else
            //Y
            if (string.Compare(kvp.Key, "startPosY", true) == 0) {
                hitDefine.startPosY = (float)kvp.Value.Number;
            } else
            //Z
            if (string.Compare(kvp.Key, "startPosZ", true) == 0) {
                hitDefine.startPosZ = (float)kvp.Value.Number;
            } 

            //duration for moving effect
            if (string.Compare(kvp.Key, "duration", true) == 0) {
                // The JSON key "duration" fills moveFrame, the same pairing BuildHitJSONArray uses
                // when it writes the hit back.
                hitDefine.moveFrame = (int)kvp.Value.Number;
            } else


            //Effect type for object Effect
            if (string.Compare(kvp.Key, "effectType", true) == 0) {
                hitDefine.effectType = (AS_EffectType)kvp.Value.Number;
            } else
            //to parse the filename for effect print
            if (string.Compare(kvp.Key, "effectFileID", true) == 0) {
                hitDefine.effectFileID = (int)kvp.Value.Number;
            } else
            //to parse the filename for effect print
            if (string.Compare(kvp.Key, "particleName", true) == 0) {
                hitDefine.particleName = kvp.Value.Str;
            } else
            if (string.Compare(kvp.Key, "effect", true) == 0) {
                hitDefine.effect = (int)kvp.Value.Number;
            } else
            //Does not adjust the direction of action objects
            if (string.Compare(kvp.Key, "noFlip", true) == 0) {
                hitDefine.noFlip = (int)kvp.Value.Number == 0 ? false : true;
            } else
            //Screen shake
            if (string.Compare(kvp.Key, "shakeID", true) == 0) {
                hitDefine.shakeID = (int)kvp.Value.Number;
            } else
            //Sound Effect
            if (string.Compare(kvp.Key, "soundName", true) == 0) {
                hitDefine.soundName = kvp.Value.Str;
            } else
            //Offset position factor
            if (string.Compare(kvp.Key, "posX", true) == 0) {
                hitDefine.posX = (float)kvp.Value.Number;
            } else
            //Offset position factor
            if (string.Compare(kvp.Key, "posY", true) == 0) {
                hitDefine.posY = (float)kvp.Value.Number;
            } else
            //Offset position factor
            if (string.Compare(kvp.Key, "posZ", true) == 0) {
                hitDefine.posZ = (float)kvp.Value.Number;
            } else

            //For searching affected targets
            if (string.Compare(kvp.Key, "range", true) == 0) {
                hitDefine.range = (float)kvp.Value.Number;
            } else
            if (string.Compare(kvp.Key, "ratio", true) == 0) {
                hitDefine.ratio = (float)kvp.Value.Number;
            }
        }

        return hitDefine;
    }

    /// <summary>
    /// Searches the "action" array of rootJsonObject and returns the first object whose charID and
    /// actionID match, or null if none matches. The stored numbers are compared as doubles.
    /// rootJsonObject must have been filled by GetJSONUpdate.
    /// </summary>
    public JSONObject OldFindActionJSONObject(int charID, int actionID) {
        foreach (KeyValuePair<string, JSONValue> kvp in rootJsonObject) {
            if (string.Compare(kvp.Key, "action", true) == 0) {
                if (kvp.Value.Type == JSONValueType.Array) {
                    foreach (JSONValue jsonValue in kvp.Value.Array) {
                        if (jsonValue.Type == JSONValueType.Object) {
                            double _charID = jsonValue.Obj.GetNumber("charID");
                            double _actionID = jsonValue.Obj.GetNumber("actionID");

                            if (_charID == charID && _actionID == actionID) {
                                return jsonValue.Obj;
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    public JSONObject EditorFindActionJSONObject(int charID, int actionID) {
        // Searches the per-character file loaded by LoadSingleActionFile. Numbers are cast to int
        // before comparing, and the result is null when there is no "action" array or no match.
        JSONValue array = singleFileJsonObject.GetValue("action");
        if (array != null && array.Type == JSONValueType.Array) {
            foreach (JSONValue jsonValue in array.Array) {
                if (jsonValue.Type == JSONValueType.Object) {
                    int _charID = (int)jsonValue.Obj.GetNumber("charID");
                    int _actionID = (int)jsonValue.Obj.GetNumber("actionID");

                    if (_charID == charID && _actionID == actionID) {
                        return jsonValue.Obj;
                    }
                }
            }
        }

        return null;
    }

    public void EditorAddActionJSONObject(JSONObject newObject) {
        // Appends to the in-memory array only. actionMap is not updated, and nothing reaches disk
        // until SaveSingleActionFile is called.
        JSONValue array = singleFileJsonObject.GetValue("action");
        if (array != null && array.Type == JSONValueType.Array) {
            array.Array.Add(newObject);
        }
    }

    /// <summary>
    /// Writes each hit with the same keys ParseHitJSONObject reads. Booleans become 1 or 0, enums
    /// become ints, maxDelayFrame is written as "maxDelay" and moveFrame as "duration", so the
    /// output reads back into equal fields. Null entries are skipped.
    /// </summary>
    public JSONArray BuildHitJSONArray(List<AS_HitDefine> hitArray) {
        JSONArray jsonArray = new JSONArray();

        if (hitArray == null) AS_Log.Error("CHECK: hit array is null");
        int i = 0;
        foreach (AS_HitDefine hitDefine in hitArray) {

            if (hitDefine != null) {
                JSONObject hitObj = new JSONObject();

                hitObj.Add("type", (int)hitDefine.type);
                hitObj.Add("checkTargetExist", hitDefine.checkTargetExist ? 1 : 0);
                hitObj.Add("frame", hitDefine.frame);
                hitObj.Add("maxDelay", hitDefine.maxDelayFrame);
                hitObj.Add("startPosX", hitDefine.startPosX);
                hitObj.Add("startPosY", hitDefine.startPosY);
                hitObj.Add("startPosZ", hitDefine.startPosZ);
                hitObj.Add("duration", hitDefine.moveFrame);
                hitObj.Add("effectType", (int)hitDefine.effectType);
                hitObj.Add("effectFileID", hitDefine.effectFileID);
                hitObj.Add("effect", hitDefine.effect);
                hitObj.Add("noFlip", hitDefine.noFlip ? 1 : 0);
                hitObj.Add("particleName", hitDefine.particleName);
                hitObj.Add("shakeID", hitDefine.shakeID);
                hitObj.Add("soundName", hitDefine.soundName);
                hitObj.Add("posX", hitDefine.posX);
                hitObj.Add("posY", hitDefine.posY);
                hitObj.Add("posZ", hitDefine.posZ);
                hitObj.Add("range", hitDefine.range);
                hitObj.Add("ratio", hitDefine.ratio);

                jsonArray.Add(hitObj);
            }
            i++;
        }


        return jsonArray;
    }

    void SaveActionTable(JSONObject jsonObject) {
        // Writes tab-formatted JSON to the same streaming-assets path that GetJSONUpdate reads.
        string filePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";

        // Stamps the current FILE_VERSION into the object before it is written.
        jsonObject["version"] = FILE_VERSION;

        System.IO.File.WriteAllText(filePath, jsonObject.ToTabString());
    }
    #endregion

    /// <summary>
    /// Base name shared by the legacy bundle and JSON paths in GetJSONUpdate and by
    /// SaveActionTable.
    /// </summary>
    string NAME = "AS_ActionDefine";
    /// <summary>
    /// Filled only by GetJSONUpdate and read by OldFindActionJSONObject.
    /// </summary>
    public JSONObject rootJsonObject = null;
    /// <summary>
    /// Each loader sets this when it finishes, and Reset clears it. WaitLoadActionDefineAndUpgrade
    /// polls it to know when to go on.
    /// </summary>
    public bool loaded = false;

    //for edit
    public void LoadData() {
        // Clearing first keeps loaded false while the new load runs.
        Reset();

        // The coroutine is started by name, so the name string has to match the method name
        // WaitDataAndStart exactly.
        StartCoroutine("WaitDataAndStart");
    }

    System.Collections.IEnumerator WaitDataAndStart() {
        // Polls each frame until the level and character tables are loaded and tipsWait is false.
        // The raw loader needs the character table to know which files to read.
        AS_Log.Warning("AS_ActionTable: Wait...");
        while (!AS_LevelTable.Instance.loaded || !AS_CharacterTable.Instance.loaded || AS_GlobalData.Instance.tipsWait) yield return null;

        AS_Log.Warning("AS_ActionTable: Start load");
        // Because && binds tighter than ||, the packed loader runs when the debug flag is set or
        // when running outside the Windows and macOS editors. The raw per-character loader runs
        // only in those editors with the flag off.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) {
            StartCoroutine(GetPackJSONUpdate());
        } else {
            StartCoroutine(GetRawJSONUpdate());
        }
    }

    public void UpgradeActionDefineFile() {
        // Reset clears loaded, so the waiting coroutine started below cannot act on an earlier
        // load.
        Reset();
        System.GC.Collect();
        StartCoroutine(GetJSONUpdate());
        // Both coroutines start in the same call. The second one polls loaded and begins the split
        // only after GetJSONUpdate completes, and if that load fails, it keeps polling.
        StartCoroutine(WaitLoadActionDefineAndUpgrade());
    }

    /// <summary>
    /// After the single table has loaded, writes one file per positive character ID from the
    /// character table.
    /// </summary>
    System.Collections.IEnumerator WaitLoadActionDefineAndUpgrade() {
        while (!loaded) yield return null;

        AS_Log.Warning("##################################");
        AS_Log.Warning("AS_ActionTable: UPGRADE START");
        List<int> keyList = new List<int>();
        foreach (KeyValuePair<int, AS_CharacterDefine> entry in AS_CharacterTable.Instance.GetCharacterTable()) {
            int battleCharID = entry.Key;
            if (battleCharID <= 0) continue;
            keyList.Add(battleCharID);
        }

        foreach (int key in keyList) {
            int battleCharID = key;
            UpgradeSingleActionFile(battleCharID);
        }
        AS_Log.Warning("##################################");
        AS_Log.Warning("AS_ActionTable: UPGRADE COMPLETE");
    }

    /// <summary>
    /// Builds an object of the form {"id": charID, "action": [...]} from action IDs 1 to 20 found
    /// in the single table, so actions with other IDs are not carried over. The name is zero-padded
    /// to four digits, for example charID 7 is written as AS_Action0007.json.
    /// </summary>
    public void UpgradeSingleActionFile(int charID) {
        //save to asdata/
        string newFilePath = Application.dataPath + "/asdata/Action/AS_Action" + string.Format("{0:D4}", charID) + ".json";

        //form a new JSONObject
        JSONObject newJsonObject = new JSONObject();
        JSONArray actionArray = new JSONArray();
        for (int actionID = 1; actionID <= 20; actionID++) {
            JSONObject singleAction = Instance.OldFindActionJSONObject(charID, actionID);
            if (singleAction != null) {
                actionArray.Add(singleAction);

            }
        }

        newJsonObject["id"] = charID;
        newJsonObject["action"] = actionArray;

        System.IO.File.WriteAllText(newFilePath, newJsonObject.ToTabString());
    }

    #region character action file
    /// <summary>
    /// Holds the per-character file most recently loaded, which the editor find, add and save
    /// methods work on.
    /// </summary>
    public Boomlagoon.JSON.JSONObject singleFileJsonObject = null;
    /// <summary>
    /// Reads the file synchronously, and any read error is caught silently, leaving jsonData empty.
    /// When parsing gives null, a skeleton with the id and an empty "action" array is built
    /// instead, so the editor methods always have an array to search and append to.
    /// </summary>
    public void LoadSingleActionFile(int battleCharID) {
        singleFileJsonObject = null;

        string dataUrl = "AS_Action" + string.Format("{0:D4}", battleCharID);

        float loadTime = 0.0f;
        string jsonData = "";

        string jsonPath = Application.dataPath + "/asdata/Action/" + dataUrl + ".json";
        System.IO.StreamReader theReader = null;
        try
        {
            theReader = System.IO.File.OpenText(jsonPath);
            // The reader is closed and disposed only when opening and reading succeed.
            jsonData = theReader.ReadToEnd();
            theReader.Close();
            theReader.Dispose();
        }
        catch (System.Exception)
        {
        }

        if (AS_GlobalData.Instance.isDebugShowLoadFileLog) AS_Log.Log("Elapased Time: " + loadTime + " to load " + dataUrl);
        singleFileJsonObject = JSONObject.Parse(jsonData);

        if (singleFileJsonObject != null) {
            // Actions from the file go into actionMap under their own charID and actionID, and the
            // object stays in singleFileJsonObject for editing.
            ParseSingleActionTable(singleFileJsonObject, battleCharID);
        } else {
            singleFileJsonObject = new JSONObject();
            JSONArray action = new JSONArray();

            singleFileJsonObject["id"] = battleCharID;
            singleFileJsonObject["action"] = action;
        }
    }

    public JSONObject GetSingleActionJsonObject() {
        return singleFileJsonObject;
    }

    /// <summary>
    /// Writes whatever singleFileJsonObject currently holds under the name built from charID, so
    /// the caller must pass the ID of the character whose file was loaded last. Nothing is written
    /// when no file has been loaded.
    /// </summary>
    public void SaveSingleActionFile(int charID) {
        string jsonPath = Application.dataPath + "/asdata/Action/AS_Action" + string.Format("{0:D4}", charID) + ".json";
        if(singleFileJsonObject!= null) System.IO.File.WriteAllText(jsonPath, singleFileJsonObject.ToTabString());
    }

    #endregion
}
