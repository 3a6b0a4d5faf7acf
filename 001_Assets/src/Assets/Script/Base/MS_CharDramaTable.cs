/*
 * Loads a JSON table of character drama entries and decides whether each entry's unlock conditions
 * are met. MS_CharDramaTable is a singleton component that survives scene loads. On Start it reads
 * the data from an asset bundle under persistentDataPath, or falls back to Resources, and parses
 * it into MS_CharDramaDefine lists keyed by string. Each entry in a list is built by
 * MS_CharDramaCondition.ParseCondition and tested by Check or CheckTargetHeartLevel against a
 * character and the global player data. Loading runs across frames, so readers should wait for
 * loaded before using Table.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;

public class MS_CharDramaCondition {
    public int id;
    public int group;
    public string name;
    public string drama;
    public bool hide;
    public int[] depend;
    public int quest;
    public int Skin;
    public int heartLevel;
    public int level;
    public int rare;
    public int powerUp;

    public int gainChar;
    public int gainCharHeartLevel;
    public int gainCharLevel;

    public AS_Gift Reward;

    public void ParseCondition(JSONValue jsonValue)
    {
        // Both the plain key and the key with the localization suffix write the same field, so
        // whichever of them appears later in the JSON object wins.
        string loc = AS_Define.GetLocalizationPath();

        foreach (var cond in jsonValue.Obj)
        {
            // Keys are matched case-insensitively and unknown keys are ignored. Any key that is
            // absent leaves its field at 0, false or null.
            if (string.Compare(cond.Key, "id", true) == 0)
                id = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "group", true) == 0)
                group = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "name", true) == 0)
                name = cond.Value.Str;
            else if (string.Compare(cond.Key, "name" + loc, true) == 0)
                name = cond.Value.Str;
            else if (string.Compare(cond.Key, "drama", true) == 0)
                drama = cond.Value.Str;
            else if (string.Compare(cond.Key, "drama" + loc, true) == 0)
                drama = cond.Value.Str;
            else if (string.Compare(cond.Key, "hide", true) == 0)
                hide = !(cond.Value.Number == 0);
            else if (string.Compare(cond.Key, "depend", true) == 0)
            {
                // A non-array value leaves depend unset, so it can be null after parsing.
                if (cond.Value.Type == JSONValueType.Array)
                {
                    depend = new int[cond.Value.Array.Length];
                    for (int i = 0; i < cond.Value.Array.Length; i++)
                        depend[i] = (int)cond.Value.Array[i].Number;
                }
            }
            else if (string.Compare(cond.Key, "quest", true) == 0)
                quest = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "skin", true) == 0)
                Skin = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "heartLevel", true) == 0)
                heartLevel = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "level", true) == 0)
                level = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "rare", true) == 0)
                rare = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "powerUp", true) == 0)
                powerUp = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "gainChar", true) == 0)
                gainChar = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "gainCharHeartLevel", true) == 0)
                gainCharHeartLevel = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "gainCharLevel", true) == 0)
                gainCharLevel = (int)cond.Value.Number;
            else if (string.Compare(cond.Key, "gift", true) == 0) {
                // Each "gift" key builds a fresh AS_Gift, replacing any earlier one.
                Reward = new AS_Gift();
                AS_GlobalData.Instance.ParseGiftJSONObject(cond.Value.Obj, Reward);
            }
        }
    }

    /// <summary>
    /// Runs the same tests as Check, plus an exact match of heartLevel against the caller's
    /// targetHeartLevel. A field of 0 or less skips its test: heartLevel 3 with target 2 fails,
    /// while heartLevel 0 passes any target. The table argument is not read.
    /// </summary>
    public bool CheckTargetHeartLevel(AS_CharData data, MS_CharDramaDefine table, int targetHeartLevel) {
        if (heartLevel > 0 && targetHeartLevel != heartLevel) {
            return false;
        }
        if (level > 0 && data.level < level) {
            return false;
        }

        if (gainChar > 0) {
            AS_CharData gainCharData = AS_GlobalData.Instance.FindCharByID(gainChar);
            // A missing entry, or one whose ID differs, means the required character is not
            // available.
            if (gainCharData == null || gainCharData.ID != gainChar) {
                return false;
            }
            if (gainCharLevel > 0 && gainCharData.level < gainCharLevel) {
                return false;
            }
            if (gainCharHeartLevel > 0) {
                // If the sync group has no entry, TryGetValue leaves heart at 0 and it is still
                // converted to a level for the comparison.
                int heart = 0;
                AS_GlobalData.Instance.charHeartList.TryGetValue(AS_CharacterTable.Instance.GetCharDefine(gainChar).syncGroup, out heart);
                if (MS_CharHeartSettingTable.Instance.GetHeartLevel(heart) < gainCharHeartLevel) {
                    return false;
                }
            }
        }


        // Quest gating is checked last, after all the character requirements have passed.
        if (quest > 0) {
            if ( ! AS_GlobalData.Instance.CheckQuestClear(quest) ) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Tests level, the gain-character requirements and quest, in that order, and returns at the
    /// first failure. Skin, rare, powerUp, hide and depend are stored but not tested here.
    /// </summary>
    public bool Check(AS_CharData data, MS_CharDramaDefine table) {
        if (level > 0 && data.level < level) {
            return false;
        }

        if (gainChar > 0) {
            AS_CharData gainCharData = AS_GlobalData.Instance.FindCharByID(gainChar);
            if (gainCharData == null ||gainCharData.ID != gainChar) {
                return false;
            }
            if (gainCharLevel > 0 && gainCharData.level < gainCharLevel) {
                return false;
            }
            if (gainCharHeartLevel > 0) {
                int heart = 0;
                AS_GlobalData.Instance.charHeartList.TryGetValue(AS_CharacterTable.Instance.GetCharDefine(gainChar).syncGroup, out heart);
                if (MS_CharHeartSettingTable.Instance.GetHeartLevel(heart) < gainCharHeartLevel) {
                    return false;
                }
            }
        }


        if (quest > 0) {
            if ( ! AS_GlobalData.Instance.CheckQuestClear(quest) ) {
                return false;
            }
        }

        return true;
    }


}

public class MS_CharDramaDefine
{
    public int id;
    /// <summary>
    /// Keeps the JSON array order; isInGroup reads only the first element.
    /// </summary>
    public List<MS_CharDramaCondition> drama = new List<MS_CharDramaCondition>();

}

public class MS_CharDramaTable : MonoBehaviour
{
    private static MS_CharDramaTable instance;
    private readonly string FILENAME = "AS_CharDrama";
    public Dictionary<string, MS_CharDramaDefine> Table;
    public MS_CharDramaDefine dummy = new MS_CharDramaDefine();

    public bool loaded = false;
    public bool notExist = false;

    public static MS_CharDramaTable Instance
    {
        get {
            if (instance == null) {
                // Reuses a component already in the scene before creating a new GameObject to hold
                // one.
                instance = (MS_CharDramaTable)FindObjectOfType(typeof(MS_CharDramaTable));
                if (instance == null) {
                    GameObject go = new GameObject();
                    go.name = "AS_CharDrama";
                    instance = (MS_CharDramaTable)go.AddComponent(typeof(MS_CharDramaTable));
                }
            }

            return instance;
        }
    }

    private void Awake() {
        // A second copy destroys its own GameObject, so only the first instance keeps the table.
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        instance = this;
        Init();
    }

    private void Start() {
        LoadData();
    }

    /// <summary>
    /// Clears the table but leaves notExist as it is. Reload calls this before LoadData so that
    /// Table.Add does not hit keys from the previous load.
    /// </summary>
    public void Reset() {
        loaded = false;
        Table = new Dictionary<string, MS_CharDramaDefine>();
    }

    public void Reload() {
        Reset();
        LoadData();
    }

    private void Init() {
        Table = new Dictionary<string, MS_CharDramaDefine>();
    }

    public void LoadData() {
        loaded = false;
        // Sets loaded back to false and starts the coroutine by name, so callers see loaded turn
        // true only when this load finishes.
        StartCoroutine("WaitDataAndStart");
    }

    IEnumerator WaitDataAndStart() {
        yield return StartCoroutine(GetJSONUpdate());
    }

    IEnumerator GetJSONUpdate() {
        string url = "";
        string bundleTextPath = "";
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle) {
            url = "file:///" + Application.persistentDataPath +"/GameData/" + FILENAME + ".unity3d";

        } else if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
            url = "file://" + Application.persistentDataPath + "/GameData/" + FILENAME + ".unity3d";
        }

        if (!string.IsNullOrEmpty(url)) {
            WWW www = new WWW(url);

            yield return www;

            if (!string.IsNullOrEmpty(www.error)) {
                AS_Log.Error(string.Format("www fail!\n{0}", www.error));

                AS_Log.Error("ERROR: File not exist:" + url);
            } else {
                AS_Log.Log("www load file complete : " + url);
                if (www.assetBundle != null) {
                    // The bundle's main asset is turned into text with ToString. Unload(false)
                    // frees the bundle but keeps the assets already loaded from it.
                    if (www.assetBundle.mainAsset != null) bundleTextPath = www.assetBundle.mainAsset.ToString();
                    www.assetBundle.Unload(false);
                }
            }
            www.Dispose();
        }

        // Falls back to the built-in Resources copy when the bundle was missing, failed or gave no
        // text.
        if (string.IsNullOrEmpty(bundleTextPath)) {
            TextAsset a = (TextAsset) Resources.Load("GameData/" + FILENAME);
            if (a != null) bundleTextPath = a.text;
        }

        // With no text at all, loaded is still set to true, so anything waiting on it stops;
        // notExist tells it apart from a real load.
        if ( string.IsNullOrEmpty(bundleTextPath) ) {
            notExist = true;
            loaded = true;
            yield break;
        }

        // Waits one frame before the parse.
        yield return null;

        // A parse error or a duplicate key is logged, and loaded still becomes true, leaving Table
        // holding whatever was added before the failure.
        try {
            JSONObject jsonObject = JSONObject.Parse(bundleTextPath);
            if (jsonObject != null) {
                ParseJSONObject(jsonObject);
            } else {
                notExist = true;
                AS_Log.Error("ERROR: Fail to parse JSON file:" + url);
            }

        } catch (System.Exception e) {
            AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
            AS_Log.Error("Exception:" + e.ToString());
        }

        loaded = true;
    }

    /// <summary>
    /// Each top-level key maps to an array of condition objects. Table.Add throws on a key that is
    /// already present.
    /// </summary>
    public void ParseJSONObject(JSONObject jsonObject) {
        foreach (var obj in jsonObject) {
            MS_CharDramaDefine define = new MS_CharDramaDefine();
            for (int i = 0; i < obj.Value.Array.Length; i++) {
                MS_CharDramaCondition cond = new MS_CharDramaCondition();
                cond.ParseCondition(obj.Value.Array[i]);
                define.drama.Add(cond);
            }
            Table.Add(obj.Key, define);
        }
    }

    /// <summary>
    /// Keys are the ID as a string, so 1005 looks up "1005". A miss returns the shared dummy with
    /// an empty list, never null.
    /// </summary>
    public MS_CharDramaDefine Find(int charID) {
        MS_CharDramaDefine define;
        if (Table.TryGetValue(charID.ToString(), out define))
            return define;
        return dummy;
    }

    /// <summary>
    /// Compares charID with the id and group of only the first condition in each entry. Entries
    /// with an empty list are skipped.
    /// </summary>
    public bool isInGroup(int charID) {
        foreach (var data in Table) {
            if (data.Value.drama.Count > 0 ) {
                MS_CharDramaCondition table = data.Value.drama[0];
                if (table.id == charID || table.group == charID) {
                    return true;
                }
            }
        }

        return false;
    }
}
