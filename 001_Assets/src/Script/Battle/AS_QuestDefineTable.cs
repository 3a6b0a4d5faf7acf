/*
 * Loads one quest's definition from a JSON file named after its quest ID and turns it into an
 * AS_QuestDefine stored in the singleton's quest field. A coroutine started by
 * GenerateQuestPrediction or GenerateQuestDropList reads the file through WWW, polling each frame
 * up to a timeout, then hands the parsed JSON to nested Parse helpers: the quest parser calls the
 * drop, enemy, and section parsers, and the section parser calls the enemy and terrain-state
 * parsers. Weighted lists get a running accumulated rate as entries are read. Once quest is set,
 * it builds its prediction and drop list, and a supplied battle object is started with its BGM
 * restarted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// 副本定義表
/// </summary>
public class AS_QuestDefineTable : MonoBehaviour
{
    private static AS_QuestDefineTable instance;
    /// <summary>
    /// Lazy singleton access: reuses the instance already cached, else searches the scene for one,
    /// and only if none exists creates a GameObject named QuestDefineTable carrying this component.
    /// </summary>
    public static AS_QuestDefineTable Instance  {
        get  {
            if( instance == null ) {
                instance = (AS_QuestDefineTable) FindObjectOfType (typeof (AS_QuestDefineTable));
                if( instance == null )  {
                    GameObject gameObject = new GameObject();
                    gameObject.name = "QuestDefineTable";
                    instance = (AS_QuestDefineTable)gameObject.AddComponent (typeof (AS_QuestDefineTable));
                }
            }
            return instance;
        }
    }
    /// <summary>
    /// Holds the quest from the most recent load; each successful parse replaces it, and the
    /// coroutine reads it afterwards to generate prediction and drops.
    /// </summary>
    public AS_QuestDefine quest = null;
    public bool loaded = false;

    // Use this for initialization
    void Awake ()
    {
        // When a second table wakes up while another is registered, the newcomer destroys its own
        // GameObject, so only the first survives; that survivor persists across scene loads and
        // runs Init once.
        if (instance != null && instance != this) {
            Destroy (gameObject);
        }  else {
            DontDestroyOnLoad (gameObject);
            instance = this;
            // 初始副本表
            Init();
        }
    }

    void Start ()
    {
	}

    private void Init()
    {
    }

    /// <summary>
    /// Builds one enemy entry by scanning every key: names are compared case-insensitively, unknown
    /// keys are skipped, and numbers are truncated by the int cast, so 2.9 becomes 2. Keys absent
    /// from the object leave the field at the define's default. accumulatedRate is not set here;
    /// the callers fill it in from their running total.
    /// </summary>
    private AS_QuestEnemyDefine ParseEnemyJSONObject(JSONObject jsonObject)
    {
        AS_QuestEnemyDefine define = new AS_QuestEnemyDefine();

        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "id", true) == 0)
            {
                define.ID = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "level", true) == 0)
            {
                define.level = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "rate", true) == 0)
            {
                define.rate = (float)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "count", true) == 0)
            {
                define.count = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "motherCharID", true) == 0)
            {
                define.motherCharID = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "pos", true) == 0)
            {
                define.pos = (int)pair.Value.Number;
            }

        } // end for each pair

        return define;
    }

    /// <summary>
    /// Builds one terrain state entry with the same case-insensitive key scan; keys absent from the
    /// object keep their defaults.
    /// </summary>
    private AS_QuestTerrainStateDefine ParseTerrainStateJSONObject(JSONObject jsonObject)
    {
        AS_QuestTerrainStateDefine define = new AS_QuestTerrainStateDefine();

        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "id", true) == 0)
            {
                define.ID = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "startTurn", true) == 0)
            {
                define.startTurn = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "repeat", true) == 0)
            {
                // Any value that truncates to nonzero turns repeat on; 0.5 truncates to 0 and
                // therefore reads as false.
                define.isRepeat = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(pair.Key, "coolDown", true) == 0)
            {
                define.coolDown = (int)pair.Value.Number;
            }

        } // end for each pair

        return define;
    }

    /// <summary>
    /// Builds one item drop entry from id, count and rate; its accumulatedRate is filled in later
    /// by the drop parser.
    /// </summary>
    private AS_ItemDrop ParseItemDropJSONObject(JSONObject jsonObject)
    {
        AS_ItemDrop itemDrop = new AS_ItemDrop();

        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "id", true) == 0)
            {
                itemDrop.itemID = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "count", true) == 0)
            {
                itemDrop.count = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "rate", true) == 0)
            {
                itemDrop.rate =(float)pair.Value.Number;
            }

        } // end for each pair

        return itemDrop;
    }

    /// <summary>
    /// Builds a section from its enemy-count bounds, random flag, rate, count, weighted enemy list
    /// and terrain states; any key not matched leaves that field at its default.
    /// </summary>
    private AS_QuestSectionDefine ParseSectionJSONObject(JSONObject jsonObject)
    {
        AS_QuestSectionDefine section = new AS_QuestSectionDefine();

        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "min", true) == 0)
            {
                section.minEnemy = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "max", true) == 0)
            {
                section.maxEnemy = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "random", true) == 0)
            {
                // Nonzero means random after truncation, so 1 or 3 give true and 0 or 0.4 give
                // false.
                section.isRandom = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(pair.Key, "rate", true) == 0)
            {
                section.rate = (float)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "count", true) == 0)
            {
                section.count = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "enemy", true) == 0)
            {
                if (pair.Value.Type == JSONValueType.Array)
                {
                    // Running sum of enemy rates in file order: rates 0.2, 0.5 and 0.3 give
                    // accumulated values 0.2, 0.7 and 1.0, so each enemy stores the upper end of
                    // its band. Array elements that are not objects are skipped and add nothing to
                    // the sum.
                    float accRate = 0.0f;
                    foreach (JSONValue enemyValue in pair.Value.Array)
                    {
                        if (enemyValue.Type == JSONValueType.Object)
                        {
                            AS_QuestEnemyDefine enemy = ParseEnemyJSONObject(enemyValue.Obj);
                            enemy.accumulatedRate = accRate + enemy.rate;
                            accRate = enemy.accumulatedRate;
                            section.enemyList.Add(enemy);
                        }
                    }
                }
            }
            else if (string.Compare(pair.Key, "terrainState", true) == 0)
            {
                // Terrain states carry no rate, so they are simply appended in file order;
                // non-object elements are ignored.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue stateValue in pair.Value.Array)
                    {
                        if (stateValue.Type == JSONValueType.Object)
                        {
                            AS_QuestTerrainStateDefine state = ParseTerrainStateJSONObject(stateValue.Obj);

                            section.terrainStateList.Add(state);
                        }
                    }
                }
            }
        } // end for each pair

        return section;
    }


    /// <summary>
    /// Assembles the whole quest; questID and stamina come from the caller rather than the JSON and
    /// are written after the key loop.
    /// </summary>
    private AS_QuestDefine ParseQuestJSONObject(JSONObject jsonObject, int questID, int stamina)
    {
        AS_QuestDefine define = new AS_QuestDefine();

        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "bg", true) == 0)
            {
                define.BGID = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "BGM", true) == 0)
            {
                define.BGM = pair.Value.Str;
            }
            else if (string.Compare(pair.Key, "bossBGM", true) == 0)
            {
                define.bossBGM= pair.Value.Str;
            }
            else if (string.Compare(pair.Key, "exBossBGM", true) == 0)
            {
                define.exBossBGM= (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "maxSection", true) == 0)
            {
                define.maxSection = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "drop", true) == 0)
            {
                // The drop block is parsed into its own object with item rates accumulated there.
                define.drop = ParseQuestDropJSONObject(pair.Value.Obj);
            }
            else if (string.Compare(pair.Key, "enemyPool", true) == 0)
            {
                if (pair.Value.Type == JSONValueType.Array)
                {
                    // Same cumulative weighting as section enemies, kept separately for the
                    // quest-wide enemy pool and starting again from zero.
                    float accRate = 0.0f;
                    foreach (JSONValue enemyValue in pair.Value.Array)
                    {
                        if (enemyValue.Type == JSONValueType.Object)
                        {
                            AS_QuestEnemyDefine enemy = ParseEnemyJSONObject(enemyValue.Obj);
                            enemy.accumulatedRate = accRate + enemy.rate;
                            accRate = enemy.accumulatedRate;
                            define.enemyPool.Add(enemy);
                        }
                    }
                }
            }
            else if (string.Compare(pair.Key, "section", true) == 0)
            {
                // Fixed sections are kept in file order without any accumulated rate.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue sectionValue in pair.Value.Array)
                    {
                        if (sectionValue.Type == JSONValueType.Object)
                        {
                            AS_QuestSectionDefine section = ParseSectionJSONObject(sectionValue.Obj);

                            define.sectionList.Add(section);
                        }
                    }
                }
            }
            else if (string.Compare(pair.Key, "sectionPool", true) == 0)
            {
                if (pair.Value.Type == JSONValueType.Array)
                {
                    // Pooled sections get a running total of their own rate: rates 1, 2 and 1 give
                    // 1, 3 and 4.
                    float accrate = 0.0f;
                    foreach (JSONValue sectionValue in pair.Value.Array)
                    {
                        if (sectionValue.Type == JSONValueType.Object)
                        {
                            AS_QuestSectionDefine section = ParseSectionJSONObject(sectionValue.Obj);

                            accrate += section.rate;
                            section.accumulatedRate = accrate;

                            define.sectionPool.Add(section);
                        }
                    }
                }
            }

        } // end for each pair

        define.ID = questID;
        define.stamina = stamina;

        // Guarantees drop is never null, so a quest file without a drop key still yields an empty
        // drop with zero money, soul and exp.
        if (define.drop == null)
        {
            define.drop = new AS_QuestDrop();
        }

        return define;
    }

    /// <summary>
    /// Reads money, soul, exp and the weighted item list; items are accumulated in the same way as
    /// enemies, e.g. rates 0.1 and 0.4 give 0.1 and 0.5.
    /// </summary>
    private AS_QuestDrop ParseQuestDropJSONObject(JSONObject jsonObject)
    {
        AS_QuestDrop drop = new AS_QuestDrop();

        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "money", true) == 0)
            {
                drop.money = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "soul", true) == 0)
            {
                drop.soul = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "exp", true) == 0)
            {
                drop.exp = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "item", true) == 0)
            {
                if (pair.Value.Type == JSONValueType.Array)
                {
                    float accRate = 0.0f;
                    foreach (JSONValue itemValue in pair.Value.Array)
                    {
                        if (itemValue.Type == JSONValueType.Object)
                        {
                            AS_ItemDrop item = ParseItemDropJSONObject(itemValue.Obj);
                            item.accumulatedRate = accRate + item.rate;
                            accRate = item.accumulatedRate;
                            drop.itemList.Add(item);
                        }
                    }
                }
            }
        }

        return drop;
    }


    /// <summary>
    /// Returns true at once; the load and generation happen over later frames inside the coroutine,
    /// so quest is not ready when this returns.
    /// </summary>
    public bool GenerateQuestPrediction(int questID, AS_BattleMainBaseClass battleMain)
    {
        StartCoroutine(LoadQuestAndGenerate(questID, battleMain));

        return true;
    }

    /// <summary>
    /// Example path for questID 12: dataPath plus /asdata/AS_Quest00012Define.json, the ID
    /// zero-padded to five digits by D5.
    /// </summary>
    private IEnumerator LoadQuestAndGenerate(int questID, AS_BattleMainBaseClass battleMain)
    {
        // Stamina stays 0 here and is passed unchanged into the parsed quest.
        int stamina = 0;
        string abPath = Application.dataPath + "/asdata/AS_Quest" + string.Format("{0:D5}", questID) + "Define.json";

        if (Application.platform != RuntimePlatform.Android)
        {
            abPath = "file://" + abPath;
        }

        WWW download = null;
        
        try
        {
            download = new WWW(abPath);
        }
        catch (System.Exception ex)
        {
            AS_Log.Error("ERROR: GetJSONUpdate fail. File:" + abPath);
            AS_Log.Error("Exception:" + ex.ToString());
        }

        // Polls once per frame, adding that frame's time; when the total reaches
        // AS_Define.DEFAULT_READ_TIMEOUT the loop stops waiting and the unfinished download is
        // then handled as a failure below.
        float readTime = 0.0f;
        // check download
        while (!download.isDone)
        {
            readTime += Time.deltaTime;

            if (readTime >= AS_Define.DEFAULT_READ_TIMEOUT) break;

            yield return null;
        }

        // A timed-out or errored download only logs a warning; quest is left as it was and no
        // generation or battle start happens on this branch.
        if (!download.isDone || !string.IsNullOrEmpty(download.error)) // if there is an error, tell us
        {
            AS_Log.Warning(string.Format("www fail!\n{0}", download.error));
        }
        else
        {
            string jsonData = download.text; 

            if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
            {
                AS_Log.Log("Elapased Time: " + readTime + " to load: " + abPath);
            }

            try
            {
                // Parse errors are caught and logged, so a malformed file does not end the
                // coroutine with an exception.
                JSONObject json = JSONObject.Parse(jsonData);

                if (json != null)
                {
                    quest = ParseQuestJSONObject(json, questID, stamina);
                }
                else
                {
                    AS_Log.Error("ERROR: Fail to parse JSON file:" + abPath);
                }

                json = null;
            }
            catch (System.Exception ex)
            {
                AS_Log.Error("ERROR: AS_QuestDefineTable:" + ex.ToString());
            }

            // 產生副本怪物預測表
            if (quest != null)
            {
                // Prediction is generated before the drop list, and both run before any battle is
                // started so the battle finds them ready.
                quest.GeneratePrediction();
                quest.GenerateDropList();

                // battleMain is null when the load comes through GenerateQuestDropList, so that
                // path builds the data without starting a battle or touching BGM.
                if (battleMain != null)
                {
                    battleMain.StartBattle();
                    battleMain.EditorRestartBGM();
                }
            }
        }

    }

    /// <summary>
    /// Runs the same load and generation as GenerateQuestPrediction but passes no battle, and
    /// likewise returns true before the work completes.
    /// </summary>
    public bool GenerateQuestDropList(int questID)
    {
        StartCoroutine(LoadQuestAndGenerate(questID, null));

        return true;
    }	

}
