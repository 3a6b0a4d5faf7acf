/*
 * Loads the game's achievement definitions from JSON and keeps them in memory as a single
 * persistent component, so other code can look up and update achievement progress. Loading is a
 * chain of coroutines: LoadData starts WaitDataAndStart, which runs GetJSONUpdate; GetJSONUpdate
 * loads each file in turn through LoadJSONFile into one of three lists and sets loaded when it
 * finishes. LoadJSONFile tries an asset bundle, then Resources, then StreamingAssets, and passes
 * the text to the parsers. Each time window in a file adds one copy of that file's data entries.
 * Later calls update entries by id and version, remove expired event entries, and fill the daily
 * id list.
 */
using Boomlagoon.JSON;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AS_AchievementsTable:MonoBehaviour{
    #region Singleton
    /// <summary>
    /// The single shared instance. It is set by Awake or by the Instance getter, whichever runs
    /// first.
    /// </summary>
    public static AS_AchievementsTable instance = null;
    /// <summary>
    /// Returns the existing component, first searching the scene for one. If none is found, it
    /// creates a GameObject named "AchievementsTable" and adds the component. Adding the component
    /// runs Awake, so the new instance is initialized and survives scene loads.
    /// </summary>
    public static AS_AchievementsTable Instance{
        get{
            if (instance == null){
                instance = (AS_AchievementsTable)FindObjectOfType(typeof(AS_AchievementsTable));
                if (instance == null){
                    GameObject container = new GameObject();
                    container.name = "AchievementsTable";
                    instance = (AS_AchievementsTable)container.AddComponent(typeof(AS_AchievementsTable));
                }
            }
            return instance;
        }
    }
    /// <summary>
    /// Destroys any second copy so only one table exists. The surviving copy is kept across scene
    /// loads, and its lists are created before Start begins loading.
    /// </summary>
    void Awake(){
        if (instance != null && instance != this){
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        instance = this;
        
        // The lists must exist before the parsers call table.Add, which Start triggers through
        // LoadData.
        Init();
    }
    // Use this for initialization
    void Start () {
        LoadData();
    }
    #endregion
    
    #region fields & functions


    /// <summary>
    /// Resource names without extensions. LoadJSONFile adds ".unity3d" for bundles, nothing for
    /// Resources, and ".json" for StreamingAssets.
    /// </summary>
    private readonly string FILENAME = "AS_AchievementsDefine";
    private readonly string FILENAME2 = "AS_AchievementsCharLimit";
    /// <summary>
    /// Fallback source for CharLimit, read only when FILENAME2 yields no entries.
    /// </summary>
    private readonly string FILENAME2_o = "AS_AchievementsTimeLimit";
    private readonly string FILENAME3 = "AS_AchievementsEvent";
    private readonly string FILENAME3_2 = "AS_AchievementsDaily";

    //éDå ∆
    public AS_AchievementList normal = new AS_AchievementList();
    /// <summary>
    /// Holds entries whose ids have group digit 2; normal holds group 1 and achEvent group 3.
    /// SetState and GetAchievement use the same mapping.
    /// </summary>
    public AS_AchievementList CharLimit = new AS_AchievementList();
    /// <summary>
    /// Filled from both the event file and the daily file. Entries are appended, so this list holds
    /// both sets.
    /// </summary>
    public AS_AchievementList achEvent = new AS_AchievementList();

    public double DailyEndTime = 0d;
    /// <summary>
    /// Flat list of ids rebuilt by ParseDailyJSONObject.
    /// </summary>
    public List<int> DailyList = new List<int>();


    /// <summary>
    /// False while a load is in progress. GetJSONUpdate sets it true after all five files have been
    /// attempted, even if some failed.
    /// </summary>
    public bool loaded = false;
    /// <summary>
    /// Set true when a file yields no text or fails to parse. Nothing shown here sets it back to
    /// false.
    /// </summary>
    public bool notExist = false;
    public bool downLoadState = false;

    /// <summary>
    /// Empties the three achievement lists and DailyList and marks the table as not loaded. The
    /// list objects are kept, so Init is not needed again before reloading.
    /// </summary>
    public void Reset()
    {
        loaded = false;
        if (normal.table != null) normal.table.Clear();
        if (CharLimit.table != null) CharLimit.table.Clear();
        if (achEvent.table != null) achEvent.table.Clear();
        DailyList.Clear();
     }

    /// <summary>
    /// Clears everything and loads all files again. Without Reset first, the parsers would append a
    /// second copy of every entry.
    /// </summary>
    public void Reload()
    {
        Reset();
        System.GC.Collect();
        LoadData();
    }

    /// <summary>
    /// ó¶îΩèâä˙âª
    /// </summary>
    public void Init()
    {
        if (normal.table == null) normal.table = new List<AS_AchievementDefine>();
        if (CharLimit.table == null) CharLimit.table = new List<AS_AchievementDefine>();
        if (achEvent.table == null) achEvent.table = new List<AS_AchievementDefine>();
    }

    /// <summary>
    /// ÉfÅ[É^å`éÆçXêVóp
    /// </summary>
    /// <returns></returns>
    IEnumerator GetJSONUpdate()
    {
        // Each load runs to completion before the next one starts. This matters because the daily
        // file appends to achEvent after the event file.
        yield return StartCoroutine(LoadJSONFile(FILENAME, normal));
        AS_Log.Log("### Achievement normal : " + normal.table.Count);

        yield return StartCoroutine(LoadJSONFile(FILENAME2, CharLimit));

        AS_Log.Log("### Achievement CharLimit : " + CharLimit.table.Count);

        // If FILENAME2 gave nothing, whether the file was missing or had no started windows, the
        // time-limit file fills CharLimit instead.
        if (CharLimit.table.Count == 0)
        {
            yield return StartCoroutine(LoadJSONFile(FILENAME2_o, CharLimit));

            AS_Log.Log("### Achievement CharLimit : " + CharLimit.table.Count);
        }

        yield return StartCoroutine(LoadJSONFile(FILENAME3, achEvent));
        AS_Log.Log("### Achievement achEvent : " + achEvent.table.Count);

        yield return StartCoroutine(LoadJSONFile(FILENAME3_2, achEvent));
        AS_Log.Log("### Achievement achEvent : " + achEvent.table.Count);

        // Set even when sources were missing or failed. Callers waiting on loaded cannot tell
        // success from failure by this flag alone; notExist has to be checked.
        loaded = true;
    }

    /// <summary>
    /// Reads one named file's text from the first source that yields any, then parses it into
    /// achievementList. An early yield break leaves the list unchanged and lets GetJSONUpdate move
    /// on to the next file.
    /// </summary>
    IEnumerator LoadJSONFile( string filename , AS_AchievementList achievementList )
    {
        string txt = "";
        //ÉoÉìÉhÉãÇ©ÇÁì«Ç›çûÇ›
        if ( !AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + filename + ".unity3d") && (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == true || (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor ))){
			string path2 = Application.persistentDataPath + "/GameData/" + filename+".unity3d";
			if (File.Exists(path2)){
				path2 = "file://"+path2;
				WWW www = new WWW(path2);
				yield return www;
				
				if (www.assetBundle != null)
				{
					// The bundle's main asset is expected to be a TextAsset; the cast throws if it
					// is not. The bundle is then unloaded with false, so the instantiated copy
					// stays usable.
					TextAsset asset = (TextAsset) Instantiate(www.assetBundle.mainAsset);
                    txt = asset.text;

					//âï˙
					www.assetBundle.Unload(false);

                    AS_Log.Log(">>> " + filename + " load asset bundle");

                }
				www.Dispose();	
			}
		}

        // Second source: a TextAsset at Resources/GameData/<name>, used when the bundle was
        // skipped or gave no text.
        if (string.IsNullOrEmpty(txt))
        {
            AS_Log.Log(">>> " + filename + " load asset bundle from Resources");


            //Resources
            TextAsset obj = Resources.Load("GameData/" + filename) as TextAsset;
            if (obj != null) txt = obj.text; else AS_Log.Log("File no find : " + filename);
        }

        //StreamingAssets
        
        if( string.IsNullOrEmpty(txt)){
            // Third source: StreamingAssets/Data/<name>.json, read in a different way depending on
            // the platform.
            string path = Application.streamingAssetsPath+"/Data/" + filename + ".json";
            
			if( Application.platform == RuntimePlatform.WindowsEditor)
			{
				// The yield comes before the try block because C# does not allow yield return
				// inside a try that has a catch clause.
				yield return null;
				StreamReader reader = null;
				try
				{
					reader = File.OpenText(path);
				}
				catch (Exception e)
				{
					AS_Log.Log("ERROR: Data parsing error. File:" + path);
					AS_Log.Log("Exception:" + e.ToString());
					// Ends the load without setting notExist, so a missing file here leaves the
					// list as it was.
					yield break;
				}
				txt = reader.ReadToEnd();
				reader.Close();
				reader.Dispose();
            }
            else
			{
				if( Application.platform != RuntimePlatform.Android ) path = "file://" + path;
				WWW www = new WWW(path);
				float time = 0;
				// Polls once per frame and adds up frame time. For example, with a 5-second
				// timeout at 60 fps, it gives up after about 300 frames and falls into the error
				// branch.
				while(! www.isDone )
				{
					time += Time.deltaTime;
					if( time > AS_Define.DEFAULT_READ_TIMEOUT ) break;
					yield return null;
				}
				
				if( www.isDone && string.IsNullOrEmpty(www.error )){
					txt = www.text;
				}
                else
                {
                    AS_Log.Log("Error or time out : " + www.error);
                    yield break;
                }             
			}
		}

        // Empty text from every source marks the data as missing. Otherwise the top-level shape
        // decides the parser: a "schedule" array of blocks, or a single block.
        if (string.IsNullOrEmpty(txt))
        {
            notExist = true;
        }
        else
        {
            try
            {
                JSONObject jObj = JSONObject.Parse(txt);
                if (jObj == null)
                {
                    AS_Log.Error("ERROR: Fail to parse JSON file:" + FILENAME);
                    notExist = true;
                }
                else
                {
                    
                    JSONValue value = jObj.GetValue("schedule");
                    if (value != null )
                        ParseJSONObjectSchedule(jObj , achievementList);
                    else
                        ParseJSONObject(jObj , achievementList);

                }
            }
            catch (Exception e)
            {
                // A parse exception is logged and swallowed, so entries added before the failure
                // stay in the list.
                Debug.LogError("ERROR: Data parsing error. File:" + FILENAME);
                Debug.LogError("Exception:" + e.ToString());
            }


        }



    }
    
    /// <summary>
    /// Starts the loading chain, then waits each frame until Instance.loaded becomes true.
    /// </summary>
    IEnumerator WaitDataAndStart()
    {
        StartCoroutine(GetJSONUpdate());
        while (!AS_AchievementsTable.Instance.loaded) yield return null;
    }
    


    /// <summary>
    /// èâä˙âª
    /// </summary>
    public void LoadData()
    {
        // Cleared here as well as in Reset, so a caller polling loaded waits for this run. The
        // coroutine is started by name, which allows stopping it by name.
        loaded = false;
        StartCoroutine("WaitDataAndStart");
    }

#region private functions 
    /// <summary>
    /// Handles a top-level "schedule" array. Each element is a full block with its own "data" and
    /// "time" keys. A non-array schedule adds nothing.
    /// </summary>
    private void ParseJSONObjectSchedule(JSONObject jObj , AS_AchievementList dataList)
    {
        JSONValue jValue;
        if ((jValue = jObj.GetValue("schedule")) == null)
        {
            return;
        }
        if (jValue.Type == JSONValueType.Array)
        {
            foreach (JSONValue vTime in jValue.Array)
            {
                ParseJSONObject(vTime.Obj,dataList);
            }
        }

    }

    /// <summary>
    /// A block needs both "data" and "time"; if either is missing, nothing is added. For example, a
    /// time array of two windows and a data array of three entries adds up to six entries, three
    /// per window that has started.
    /// </summary>
    private void ParseJSONObject(JSONObject jObj , AS_AchievementList dataList )
    {
        JSONValue jValue;
        if ((jValue = jObj.GetValue("data")) == null)
        {
            return;
        }

        if ( (jValue=jObj.GetValue("time") )!= null )
        {
            if ( jValue.Type == JSONValueType.Array )
            {
                foreach ( JSONValue v in jValue.Array )
                    ParseDataJSONObject( jObj , dataList , v.Obj);                          
            }
            else if (jValue.Type == JSONValueType.Object)
                ParseDataJSONObject( jObj , dataList , jValue.Obj );
        }
    }

    /// <summary>
    /// Reads one time window: "start", "end", "v" as version and "weekday" as week. Keys are
    /// matched without regard to case, and numbers are truncated to int.
    /// </summary>
    private void ParseDataJSONObject( JSONObject jObj , AS_AchievementList dataList , JSONObject timeObj )
    {
        // "Now" is local time shifted back by the server offset in seconds. The same calculation
        // appears in valiOldData, so both use one clock.
        DateTime now = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
        DateTime start = new DateTime();
        DateTime end = new DateTime();
        int week=-1;
        int ver=0;

        foreach (KeyValuePair<string, JSONValue> res in timeObj)
        {
            // The format takes day-month-year with unpadded fields. If a parse fails, or the key
            // is absent, the value stays at DateTime.MinValue. A missing start therefore counts as
            // already started, and a missing end as already ended.
            if (string.Compare(res.Key, "start", true) == 0)
                DateTime.TryParseExact(res.Value.Str, "d-M-yyyy H:m:s", null ,System.Globalization.DateTimeStyles.None, out start);
            else if (string.Compare(res.Key, "end", true) == 0)
                DateTime.TryParseExact(res.Value.Str, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out end);
            else if ( string.Compare(res.Key , "v" , true) == 0 )
                ver = (int)res.Value.Number;
            else if( string.Compare(res.Key , "weekday" , true) == 0 )
                week = (int)res.Value.Number;
        }

        // Windows that have not yet begun are dropped entirely. Windows already past their end are
        // still added and are removed later by valiOldData.
        if( now < start ) return; //ä˙ä‘äOÇµÇ»Ç≠Ç»ÇÈÇ‹Ç≈Ç´Ç»Ç¢

        ParseDataJSONObject(jObj, dataList, ver, start, end , week);
    }

    /// <summary>
    /// Builds one AS_AchievementDefine per element of the "data" array and stamps each with the
    /// window's version, start, end and weekday. Keys are matched without regard to case, and
    /// unknown keys are ignored. A non-array "data" adds nothing.
    /// </summary>
    private void ParseDataJSONObject(JSONObject jObj , AS_AchievementList dataList , int ver , DateTime start , DateTime end , int week )
    {
        JSONValue jValue;
        if ((jValue = jObj.GetValue("data")) == null)
        {
            return;
        }
        if( jValue.Type == JSONValueType.Array ){
            foreach( JSONValue v in jValue.Array)
            {
                AS_AchievementDefine data = new AS_AchievementDefine();
                data.version = ver;
                data.start = start;
                data.end = end;
                data.week = week;

                // Keys are applied in object order, so later keys overwrite earlier ones. For
                // example, if "txt" comes after "txtEN", the plain text replaces the English text
                // even when English is the selected language.
                foreach (KeyValuePair<string, JSONValue> res in v.Obj)
                {
                    if (string.Compare(res.Key, "id", true) == 0)
                        {
                            data.id = (int)res.Value.Number;
                        }
                        else if (string.Compare(res.Key, "type", true) == 0)
                        {
                            data.type = (int)res.Value.Number;
                        }
                        else if (string.Compare(res.Key, "depand", true) == 0 || string.Compare(res.Key, "depend", true) == 0)
                        {
                            // Both spellings set the same field.
                            data.depend = (int)res.Value.Number;
                        }
                        else if (string.Compare(res.Key, "txt", true) == 0)
                        {
                            data.text = res.Value.Str;
                        }
                        else if (string.Compare(res.Key, "txtEN", true) == 0)
                        {
                            if (AS_ProjectSetting.Instance.localization == AS_Localization.English)
                            {
                                data.text = res.Value.Str;
                            }
                        }
                        else if (string.Compare(res.Key, "txtJP", true) == 0)
                        {
                            if (AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
                            {
                                data.text = res.Value.Str;
                            }
                        }
                        else if (string.Compare(res.Key, "subject", true) == 0)
                        {
                            data.subject = res.Value.Str;
                        }
                        else if (string.Compare(res.Key, "subjectEN", true) == 0)
                        {
                            if (AS_ProjectSetting.Instance.localization == AS_Localization.English)
                            {
                                data.subject = res.Value.Str;
                            }
                        }
                        else if (string.Compare(res.Key, "subjectJP", true) == 0)
                        {
                            if (AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
                            {
                                data.subject = res.Value.Str;
                            }
                        }
                        else if (string.Compare(res.Key, "cd", true) == 0)
                        {
                            // The condition object adds ids to cdID and sets the target count,
                            // cdCount.
                            ParseConditionJSONObject(res.Value.Obj, data);

                        }
                        else if (string.Compare(res.Key, "reward", true) == 0)
                        {
                            // The reward is written into the entry's existing gift object rather
                            // than a new one.
                            ParseRewardJSONObject(res.Value.Obj, data.gift );
                        }
                        else if (string.Compare(res.Key, "alwayDisplay", true) == 0)
                        {
                            // Any nonzero number counts as true, here and for the other flag keys
                            // below.
                            data.alwayDisplay = res.Value.Number != 0;    
                        }
                        else if (string.Compare(res.Key, "resetDisplay", true) == 0)
                        {
                            //1runï™
                            data.resetDisplay = res.Value.Number != 0;
                            
                        }
                        else if (string.Compare(res.Key, "hide", true) == 0)
                        {
                            data.hide = res.Value.Number != 0;
                        }
                        else if (string.Compare(res.Key, "random", true) == 0)
                        {
                            data.random = res.Value.Number != 0;
                        }
                        else if (string.Compare(res.Key, "stamina", true) == 0)
                        {
                            data.stamina = (int)res.Value.Number;
                        }
                        else if (string.Compare(res.Key, "freeGacha", true) == 0)
                        {
                            data.freeGacha = (int)res.Value.Number;
                        }
                        else if (string.Compare(res.Key, "playerTitle", true) == 0)
                        {
                            data.playerTitle = (int)res.Value.Number;
                        }
                        else if (string.Compare(res.Key, "bingo", true) == 0)
                        {
                            data.bingo = res.Value.Number != 0;
                        }
                        else if (string.Compare(res.Key, "debug", true) == 0)
                        {
                            data.debug = res.Value.Number != 0;                         
                        }
                }

                // Entries are appended without any duplicate check. The same id can therefore
                // appear once per time window and once per load, which is why Reset runs before
                // reloading.
                dataList.table.Add(data);
            }
        }
    }

    /// <summary>
    /// Only an array "id" is read, and its numbers are appended to cdID. A single number under "id"
    /// is ignored. "count" sets the required count.
    /// </summary>
    private void ParseConditionJSONObject(JSONObject jObj, AS_AchievementDefine data)
    {
        foreach (KeyValuePair<string, JSONValue> res in jObj)
        {
            if (string.Compare(res.Key, "id", true) == 0)
            {
                if (res.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue element in res.Value.Array)
                        data.cdID.Add((int)element.Number);
                }
            }
            else if (string.Compare(res.Key, "count", true) == 0)
            {
                data.cdCount = (int)res.Value.Number;
            }

        }
    }

    /// <summary>
    /// JSONÇÃGiftÇìWäJ
    /// </summary>
    /// <param name="jObj"></param>
    /// <param name="gift"></param>
    private void ParseRewardJSONObject(JSONObject jObj , AS_LoginGiftInfo gift )
    {

        //////////////////////////////////////////////////
        // ÉJÅ[É\ÉãèàóùÅBèﬁë@ÅB
        ///////////////////////////////////////////////////
        // HEADËÍÇ≨ÇÊÇ—èÓïÒÇï‘Ç∑ProgressBarÇÃèÓïÒÇ©ÇÁ
        // âÊëúÅAè§îiñºÅAê∑ñºÅAÇÊÇ∞ÇÈÇ‡ÇÃÇìXÇ¢èoÅBÇΩÇŸÇÒÇæÇ¨Ç·Ç§Ç‚ÇÁÇ‹Ç∆ÇﬂÅB
        foreach( KeyValuePair<string , JSONValue > gifts in jObj)
        {
            // Single-letter keys and word keys alike are compared without regard to case.
            if( string.Compare(  gifts.Key , "m" , true ) == 0 ) //Ç©Ç…
            {
                gift.type = AS_LoginGiftType.MONEY;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "f" , true ) == 0 ) //ó·Ç‡ÇÃ‚d
            {
                gift.type = AS_LoginGiftType.FRIEND_POINT;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "s" , true ) == 0 ) //ÇªÇ⁄Ç≥ÇÍ
            {
                gift.type = AS_LoginGiftType.MAGIC_STONE;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "c" , true ) == 0 ) //Ç‚ÇÈÇ¥Ç®Ç”ÇƒKEY
            {
                gift.type = AS_LoginGiftType.CHARACTER;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "i" , true ) == 0 ) //ÉAÉCÉeÉÄKEY
            {
                gift.type = AS_LoginGiftType.ITEM;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "gacha" , true ) == 0 ) //Ékñ∫é—ìØêâ?
            {
                gift.type = AS_LoginGiftType.GACHA_TICKET;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "stamina" , true ) == 0 ) //É\ÉåÉCÉÜçb
            {
                gift.type = AS_LoginGiftType.STAMINA_TICKET;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "continue" , true ) == 0 ) //êÿû∂ÇπÇÒì™è~Ç‹ÇËâÿ
            {
                gift.type = AS_LoginGiftType.CONTINUE_TICKET;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "count" , true ) == 0 ) //êîó Ç‚Ç†
            {
                gift.count = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "gachaEx" , true ) == 0 ) //Éëﬁ´Ãó‘ÅAéΩñΩÇÃàÿî¢
            {
                gift.type = AS_LoginGiftType.GACHA_TICKET_EX;
                gift.number = (int)gifts.Value.Number;
            }
            else if( string.Compare(  gifts.Key , "quest" , true ) == 0 || string.Compare(  gifts.Key , "questTicket" , true ) == 0) //ÇµÇÒÇÒ bingoÇÕquest 
            {
                gift.type = AS_LoginGiftType.QUEST_TICKET;
                gift.number = (int)gifts.Value.Number;
            }

        }
    }
#endregion

    
	#endregion//fields & functions
    
    /// <summary>
    /// Stores the saved progress for one achievement and returns the entry, or null if the id is 0,
    /// belongs to an unknown group, or has no entry with that version. The group is id / 10000000;
    /// for example, 20000123 / 10000000 = 2. That group is compared with the AS_AchievementType
    /// constants.
    /// </summary>
    public AS_AchievementDefine SetState(int id, int ver, int count, int completedAt, bool gain)
    {
        if (id == 0)
        {
            AS_Log.Log("ERROR: Achievement id 0");
            return null;
        }

        int offset = id / 10000000;

        AS_AchievementList achievementList;
        if (offset == AS_AchievementType.GROUP_N )
            achievementList = normal;
        else if (offset == AS_AchievementType.GROUP_C )
            achievementList = CharLimit;
        else if (offset == AS_AchievementType.GROUP_E )
            achievementList = achEvent;
        else
        {
            AS_Log.Log("ERROR: Achievement id " + id);
            return null;
        }

        // Matches id and version together, and the first match wins. A progress record with a
        // different version does not attach to a newer definition.
        AS_AchievementDefine data =  achievementList.table.Find(x => x.id == id && x.version == ver);
        if (data != null)
        {
            data.curCount = count;
            data.completedAt = completedAt;
            data.gain = gain;
            return data;
        }
        AS_Log.Log("No Achievement :" + id);

        return null;
    }

    /// <summary>
    /// Sets only the gain flag. It uses the literal groups 1, 2 and 3 for normal, CharLimit and
    /// achEvent instead of the AS_AchievementType constants.
    /// </summary>
    public void SetState(int id, int ver, bool gain)
    {
        if (id == 0)
        {
            AS_Log.Log("ERROR: Achievement id : 0");
            return;
        }

        int offset = id / 10000000;

        AS_AchievementList achievementList;
        if ( offset == 1 )
            achievementList = normal;
        else if (offset == 2)
            achievementList = CharLimit;
        else if( offset == 3 )
            achievementList = achEvent;
        else
        {
            AS_Log.Log("ERROR: Achievement id " + id);
            return;
        }

        AS_AchievementDefine data = achievementList.table.Find(x => x.id == id && x.version == ver);
        if (data != null)
            data.gain = gain;
        else
            AS_Log.Log("No Achievement :" + id);
    }

    /// <summary>
    /// Same group split and id-and-version match as SetState. A missing entry returns null without
    /// logging.
    /// </summary>
    public AS_AchievementDefine GetAchievement(int id , int ver)
    {
        if (id == 0)
        {
            AS_Log.Log("ERROR: Achievement id : 0");
            return null;
        }

        int offset = id / 10000000;

        AS_AchievementList achievementList;
        if (offset == 1)
            achievementList = normal;
        else if (offset == 2)
            achievementList = CharLimit;
        else if (offset == 3)
            achievementList = achEvent;
        else
        {
            AS_Log.Log("ERROR: Achievement id " + id);
            return null;
        }

        AS_AchievementDefine data = achievementList.table.Find(x => x.id == id && x.version == ver);
        return data;
    }

    //åoâﬂÇµÇΩé¿ç€é¿éZÇÕé¢óVóvåƒçH 0forÇ‡óLçÏ
    public void valiOldData()
    {
        // Server-adjusted time, matching the clock used when windows were filtered at load.
        DateTime now = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);

        AS_Log.Log("### Achievement delete : " + achEvent.table.Count);
        //î∞ââÇµÇƒÇÈÇ‚Ç¬ÇÃçÌèú
        for (int i = achEvent.table.Count - 1; i >= 0; i--)
        {
            AS_AchievementDefine achDef = achEvent.table[i];
            // Removes only dated event entries (week == -1) whose end has passed, and only if they
            // were already claimed or left unfinished. An entry that reached cdCount but has gain
            // false is kept after the end. Weekday entries are never removed here.
            if (achDef.week == -1 && now > achDef.end && ( achDef.gain || achDef.curCount < achDef.cdCount ) )
            {
                achEvent.table.Remove(achDef);
            }
        }

        AS_Log.Log("### Achievement delete : " + achEvent.table.Count);
    }

    /// <summary>
    /// Replaces DailyList with the numbers from an array of arrays, flattened in order. For
    /// example, [[1,2],[3]] gives 1, 2, 3. Inner values that are not arrays are logged and skipped;
    /// a top level that is not an array leaves the list empty.
    /// </summary>
    public void ParseDailyJSONObject(JSONValue jValue)
    {
        DailyList.Clear();

        if (jValue.Type == JSONValueType.Array)
        {
            JSONArray outer = jValue.Array;
            for (int i = 0; i < outer.Length; i++)
            {
                if( outer[i].Type == JSONValueType.Array  )
                {
                    JSONArray array = outer[i].Array;
                    for (int j = 0; j < array.Length; j++)
                    {
                        DailyList.Add((int)array[j].Number);                        
                    }
                }
                else AS_Log.Error("error ParseDailyJSONObject data2 no array");
            }
        }
        else AS_Log.Error("error ParseDailyJSONObject data1 no array ");
    }

    /// <summary>
    /// For each positive id in the array, clears progress through the five-argument SetState.
    /// Count, completion and gain are all reset, but only for entries whose version is 0. A value
    /// that is not an array is ignored.
    /// </summary>
    public void ParseResetDailyJSONObject(JSONValue jValue)
    {
        AS_Log.Log(">>> Debug log reset daily\n" + jValue.ToString());
        if (jValue.Type == JSONValueType.Array)
        {
            foreach (JSONValue v in jValue.Array )
            {
                if (v.Number > 0 )
                {
                    instance.SetState((int)v.Number, 0, 0, 0, false);
                }
            }
        }

    }
}
