/*
 * Defines weapon data parsed from the "weapon" object of a JSON file, and a singleton that loads
 * it into dataMap keyed by weapon ID. Awake keeps the first MS_WeaponTable, and Start calls
 * LoadData. LoadData clears the map and runs a coroutine that reads text from an asset bundle or
 * from Resources, then ParseJson builds one MS_WeaponDefine per key. Each define parses its own
 * fields and its stat entries through MS_WeaponStatDefine, and reads character conditions from the
 * same object through MS_WeaponCondition. loaded becomes true once parsing has been tried, and
 * isActive tests a character against a condition.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;

// 무기 확정 조건 정보
public class MS_WeaponCondition
{
    /// <summary>
    /// An empty list means any character ID qualifies.
    /// </summary>
    public List<int> unitChar = new List<int>();
    public int unitLevel = 0;   // 캐릭조건 - 최소레벨
    public AS_UnitType unitType = AS_UnitType.NONE;
    public int unitRace = 0;         // 캐릭조건 - 유닛종족
    public AS_Element unitElement = AS_Element.ELE_NONE; //캐릭조건 속성

    /// <summary>
    /// Reads only the condition keys, so passing it a whole weapon or stat object is fine. charID
    /// may be a single number or an array, and the list is cleared first: "charID":5 gives [5], and
    /// [5,7] gives [5,7].
    /// </summary>
    public void ParseJSONObject(JSONObject jsonObject)
    {
        foreach ( var obj in jsonObject)
        {
            if (string.Compare(obj.Key, "charID", true) == 0)
            {
                unitChar.Clear();
                if (obj.Value.Type == JSONValueType.Number)
                    unitChar.Add((int)obj.Value.Number);
                else if (obj.Value.Type == JSONValueType.Array)
                {
                    foreach (var o in obj.Value.Array)
                    {
                        unitChar.Add((int)o.Number);
                    }
                }
            }
            else if (string.Compare(obj.Key, "level", true) == 0)
                unitLevel = (int)obj.Value.Number;
            else if (string.Compare(obj.Key, "type", true) == 0)
                unitType = (AS_UnitType)(int)obj.Value.Number;
            else if (string.Compare(obj.Key, "race", true) == 0)
                unitRace = (int)obj.Value.Number;
            else if (string.Compare(obj.Key, "element", true) == 0)
                unitElement = AS_Define.ParseElement(obj.Value.Str);
        }
    }

    /// <summary>
    /// 테스트 메소드로, 실제 게임에서는 호출하면 안됨.
    /// 캐릭터가 활성조건이 되는지 테스트하는 용도
    /// </summary>
    public bool isActive(AS_CharData data)
    {
        // Looks up the character definition and delegates to the two-argument overload.
        return isActive(data, AS_CharacterTable.Instance.GetCharDefine(data.ID));
    }

    /// <summary>
    /// 캐릭터가 활성조건이 되는지 테스트 (data는 실제 값)
    /// </summary>
    public bool isActive(AS_CharData data, AS_CharacterDefine def)
    {
        if (unitLevel > 0)
        {
            if (data.level < unitLevel)
                return false;
        }

        if (unitChar.Count > 0)
        {
            int charID = data.ID;
            if (!unitChar.Exists(x => x == charID))
                return false;
        }

        if (def == null)
            def = AS_CharacterTable.Instance.GetCharDefine(data.ID);

        if (unitType != AS_UnitType.NONE) 
        {
            if (def == null)
                return false;

            if (unitType != def.type1)
                return false;
        }

        if (unitRace > 0)
        {
            if (def == null) 
                return false;

            if (unitRace != def.race && unitRace != def.race2)
                return false;
        }

        if (unitElement != AS_Element.ELE_NONE)
        {
            if (def == null)
                return false;

            if (unitElement != def.element1)
                return false;
        }

        return true;
    }
}

// 무기 스탯 정보
public class MS_WeaponStatDefine
{
    /// <summary>
    /// Used as the dictionary key in baseStat and addStatPool.
    /// </summary>
    public int ID;
    /// <summary>
    /// An unrecognized statType string leaves this at NONE.
    /// </summary>
    public MS_WeaponStatType type = MS_WeaponStatType.NONE;
    public float stat;
    public float statMax;      //강화수치

    public List<int> abilityList = new List<int>();

    public MS_WeaponCondition condition = new MS_WeaponCondition();

    public void ParseJSONObject(JSONObject jsonObject)
    {
        foreach(var obj in jsonObject)
        {
            if (string.Compare(obj.Key, "id", true) == 0)
                ID = (int)obj.Value.Number;
            else if(string.Compare(obj.Key, "statType", true) == 0)
            {
                // A numeric statType is cast directly; a string is matched against HP, ATK, DEF or
                // HEL without regard to case.
                if (obj.Value.Type == JSONValueType.Number)
                    type = (MS_WeaponStatType)(int)obj.Value.Number;
                else if (string.Compare(obj.Value.Str, "HP", true) == 0 || string.Compare(obj.Value.Str, "hp", true) == 0)
                    type = MS_WeaponStatType.HP;
                else if (string.Compare(obj.Value.Str, "ATK", true) == 0 || string.Compare(obj.Value.Str, "atk", true) == 0)
                    type = MS_WeaponStatType.ATK;
                else if (string.Compare(obj.Value.Str, "DEF", true) == 0 || string.Compare(obj.Value.Str, "def", true) == 0)
                    type = MS_WeaponStatType.DEF;
                else if (string.Compare(obj.Value.Str, "HEL", true) == 0 || string.Compare(obj.Value.Str, "hel", true) == 0)
                    type = MS_WeaponStatType.HEl;
            }
            else if (string.Compare(obj.Key, "value", true) == 0)
            {
                if (obj.Value.Type == JSONValueType.Array)
                {
                    // value must be exactly [stat, statMax]; for example, [10,50] gives stat 10
                    // and statMax 50, and any other length leaves both at 0.
                    if (obj.Value.Array.Length == 2 )
                    {
                        stat = (float)obj.Value.Array[0].Number;
                        statMax = (float)obj.Value.Array[1].Number;
                    }
                }
            }
            else if (string.Compare(obj.Key, "ability", true) == 0)
            {
                // ability accepts a single number or an array of numbers; the list is cleared
                // first.
                abilityList.Clear();
                if (obj.Value.Type == JSONValueType.Array)
                {
                    foreach (var x in obj.Value.Array)
                    {
                        int id = (int)x.Number;
                        abilityList.Add(id);
                    }
                }
                else if (obj.Value.Type == JSONValueType.Number)
                {
                    int id = (int)obj.Value.Number;
                    abilityList.Add(id);
                }
            }
        }
        // Condition keys are read from the same stat object, so each stat entry can carry its own
        // character requirement.
        condition.ParseJSONObject(jsonObject);
    }
}

// 무기 정보
public class MS_WeaponDefine
{
    public int ID;
    public int icon = 0;
    public int grade = 0;                   //등급
    public float upgrade = 0.0f;            //강화수치

    /// <summary>
    /// Keyed by stat ID; when two stats share an ID, the first is kept and the repeat is logged.
    /// </summary>
    public Dictionary<int, MS_WeaponStatDefine> baseStat = new Dictionary<int, MS_WeaponStatDefine>();
    public int addStatCount = 0; //증가 스텟 갯수
    public Dictionary<int, MS_WeaponStatDefine> addStatPool = new Dictionary<int, MS_WeaponStatDefine>(); //추가 할 스탯 - key:index (치확,치뎀 등 값 2개 짜리는 별도 클래스)

    public MS_WeaponCondition condition = new MS_WeaponCondition();

    public int sellPrice = 0;
    public int sellItemID = 0;
    public int sellItemCount = 0;
    public List<int> abilityList = new List<int>();

    /// <summary>
    /// ID is not read here; ParseJson sets it from the object key before this call, so the error
    /// logs below show the right weapon.
    /// </summary>
    public void ParseJSONObject(JSONObject JObj)
    {
        foreach (var j in JObj)
        {
            if (string.Compare(j.Key, "icon", true) == 0)
                icon = (int)j.Value.Number;
            else if (string.Compare(j.Key, "grade", true) == 0)
                grade = (int)j.Value.Number;
            else if (string.Compare(j.Key, "upgrade", true) == 0)           //강화수치
                upgrade = (float)j.Value.Number;
            else if (string.Compare(j.Key, "stat", true) == 0)
            {
                baseStat.Clear();
                if (j.Value.Type == JSONValueType.Array)
                {
                    foreach (var o in j.Value.Array)
                    {
                        MS_WeaponStatDefine en = new MS_WeaponStatDefine();
                        en.ParseJSONObject(o.Obj);

                        if (!baseStat.ContainsKey(en.ID))
                            baseStat.Add(en.ID, en);
                        else
                            AS_Log.Error("Error weapon:" + ID + " stat:" + en.ID);
                    }
                }
            }
            else if (string.Compare(j.Key, "addStatCount", true) == 0)
            {
                // Only stored here; no stat is drawn from addStatPool in this file.
                addStatCount = (int)j.Value.Number;
            }
            else if (string.Compare(j.Key, "addStatPool", true) == 0)
            {
                addStatPool.Clear();
                if (j.Value.Type == JSONValueType.Array)
                {
                    foreach (var o in j.Value.Array)
                    {
                        MS_WeaponStatDefine en = new MS_WeaponStatDefine();
                        en.ParseJSONObject(o.Obj);

                        // A repeated pool ID is logged and skipped, keeping the first entry.
                        if (!addStatPool.ContainsKey(en.ID))
                            addStatPool.Add(en.ID, en);
                        else
                            AS_Log.Error("Error weapon:" + ID + " addStatPool:" + en.ID);
                    }
                }
            }
            else if (string.Compare(j.Key, "sellPrice", true) == 0)
            {
                sellPrice = (int)j.Value.Number;
            }
            else if (string.Compare(j.Key, "sellItemID", true) == 0)
            {
                sellItemID = (int)j.Value.Number;
            }
            else if (string.Compare(j.Key, "sellItemCount", true) == 0)
            {
                sellItemCount = (int)j.Value.Number;
            }
            else if (string.Compare(j.Key, "ability", true) == 0)
            {
                abilityList.Clear();
                if (j.Value.Type == JSONValueType.Array)
                {
                    foreach (var x in j.Value.Array)
                    {
                        int id = (int)x.Number;
                        abilityList.Add(id);
                    }
                }
                else if (j.Value.Type == JSONValueType.Number)
                {
                    int id = (int)j.Value.Number;
                    abilityList.Add(id);
                }
            }
        }
        // Weapon-level condition keys are read from the same object as the other fields.
        condition.ParseJSONObject(JObj);
    }
}

public class MS_WeaponTable : MonoBehaviour
{
    /// <summary>
    /// Used both as the bundle file name and as the Resources path.
    /// </summary>
    private readonly string NAME = "AS_Weapon";

    public bool loaded = false;

    private static MS_WeaponTable instance;
    public Dictionary<int, MS_WeaponDefine> dataMap;


    /// <summary>
    /// The first instance registers itself and persists across scenes; later copies destroy their
    /// GameObject.
    /// </summary>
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
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns null until an instance's Awake has run; it never creates one.
    /// </summary>
    public static MS_WeaponTable Instance()
    {
        return instance;
    }

    private void Init()
    {
        dataMap = new Dictionary<int, MS_WeaponDefine>();
    }

    // Use this for initialization
    void Start()
    {

        LoadData();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Clears the existing dictionary in place, so every holder of dataMap sees it empty.
    /// </summary>
    public void Reset()
    {
        dataMap.Clear();
        loaded = false;
    }

    public void Reload()
    {
        Reset();
        // Forces a garbage collection between clearing the old data and loading the new.
        System.GC.Collect();

        LoadData();
    }

    /// <summary>
    /// Clears dataMap first, so a second call does not meet existing IDs in dataMap.Add.
    /// </summary>
    public void LoadData()
    {
        Reset();

        StartCoroutine(GetJSONUpdate());
    }

    IEnumerator GetJSONUpdate()
    {
        string jsonString = "";
        // The bundle is tried only with the debug flag or in a player build, and only if the file
        // exists. The editor gets a three-slash URL and devices a two-slash one.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
        {
            string bundlePath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
            if (File.Exists(bundlePath))
            {
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
                    bundlePath = "file:///" + bundlePath;
                else
                    bundlePath = "file://" + bundlePath;

                WWW www = new WWW(bundlePath);
                yield return www;

                if (www.assetBundle != null)
                {
                    // Copies the main asset as a TextAsset before the bundle is unloaded.
                    TextAsset temp = (TextAsset)Instantiate(www.assetBundle.mainAsset);
                    jsonString = temp.text;
                    www.assetBundle.Unload(false);
                    AS_Log.Log(">>> " + NAME + " load asset bundle");
                }
                www.Dispose();
            }
        }

        // Falls back to Resources when no bundle text was read.
        if (jsonString == "")
        {
            TextAsset resourcePath = (TextAsset)Resources.Load("GameData/" + NAME);
            if (resourcePath != null)
            {
                jsonString = resourcePath.text;
            }
        }

        // Any exception from parsing, including one thrown inside ParseJson, is logged here,
        // keeping the entries added so far, and loaded is still set.
        try
        {
            JSONObject JObj = JSONObject.Parse(jsonString);

            if (JObj != null)
            {
                ParseJson(JObj);
            }
            else
            {
                AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
            }
        }
        catch (System.Exception e)
        {
            //Error for loading json 
            AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
            AS_Log.Error("Exception:" + e.ToString());
        }

        loaded = true;
    }

    /// <summary>
    /// Reads only the "weapon" key, which must be an object whose keys are numeric strings.
    /// Convert.ToInt32 throws on a non-numeric key, and the catch in GetJSONUpdate ends parsing at
    /// that point.
    /// </summary>
    private void ParseJson(JSONObject JObj)
    {
        // Parse weapon
        JSONValue vItems = JObj.GetValue("weapon");
        if (vItems != null)
        {
            if (vItems.Type == JSONValueType.Object)
            {
                foreach (var o in vItems.Obj)
                {
                    MS_WeaponDefine table = new MS_WeaponDefine();
                    table.ID = System.Convert.ToInt32(o.Key);
                    table.ParseJSONObject(o.Value.Obj);
                    try
                    {
                        // Keys that convert to the same integer, such as "7" and "07", make Add
                        // throw. The throw is caught here per entry, so the first entry is kept
                        // and the rest continue loading.
                        dataMap.Add(table.ID, table);
                    }
                    catch (System.Exception e)
                    {
                        AS_Log.Error("WeaponTable Add ID " + table.ID + " Exception:" + e.ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Logs the miss and returns null when the ID is absent, so callers must check the result.
    /// </summary>
    public MS_WeaponDefine Find(int id)
    {
        MS_WeaponDefine find = null;
        if (!dataMap.TryGetValue(id, out find))
        {
            AS_Log.Log("item " + id + " not find !");
        }

        return find;

    }
}
