/*
 * Loads a drama script by id or name, parses its JSON into a list of sections, each an ordered
 * list of typed actions, and can then list the asset names those actions refer to. A LoadDrama
 * overload resets the shared state, records which file to read and restarts the GetJSONUpdate
 * coroutine. That coroutine reads text from an asset bundle in persistentDataPath or, in the
 * editor, from Resources, then hands it to ParseJSON, ParseDrama and ParseNPC, which fill table.
 * Callers poll loaded, then check notExist, before reading table or calling GetPatchList. One
 * instance is kept alive across scene loads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_DramaTableClass : MonoBehaviour
{
	// Attributes
    public List<MS_DramaSection> table;
    /// <summary>
    /// Shared singleton reference, set by Awake or by the Instance getter; a second component that
    /// wakes while this is set destroys its own GameObject.
    /// </summary>
    public static MS_DramaTableClass instance = null;
    
    /// <summary>
    /// Prefix for id-based file names: dramaID 7 gives "AS_Drama7".
    /// </summary>
    private readonly string FILENAME = "AS_Drama";
    /// <summary>
    /// Also set true when the load fails, so it marks the end of a load attempt, not success.
    /// </summary>
    public bool loaded = false;             // set true after the data has been read completely
    public bool notExist = false;           // set true if there is no data
    private bool isWithoutResource = false;
    
    /// <summary>
    /// Set by LoadDrama(int) and possibly overwritten by the "id" key in the parsed JSON.
    /// </summary>
    public int dramaID = 0;
    /// <summary>
    /// When non-empty this name is the file name and wins over dramaID.
    /// </summary>
    public string dramaName = "";
    
    
    /// <summary>
    /// Lazy accessor: uses the field if set, otherwise searches the scene, otherwise builds a
    /// GameObject named "DramaTable" carrying this component, so callers never get null.
    /// </summary>
    public static MS_DramaTableClass Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (MS_DramaTableClass)FindObjectOfType(typeof(MS_DramaTableClass));
                
                if (instance == null)
                {
                    GameObject temp = new GameObject();

                    temp.name = "DramaTable";
                    instance = (MS_DramaTableClass)temp.AddComponent(typeof(MS_DramaTableClass));
                }
            }
            return instance;
        }
    }
    
    
    /// <summary>
    /// Keeps only the first instance; later copies remove themselves before they can load anything.
    /// </summary>
    void Awake()
    {
        if (instance != null && instance != this)
        {
            // The whole GameObject is destroyed, not just this component, so anything else on a
            // duplicate's object goes with it.
            Destroy(this.gameObject);
            return;
        }
        else
        {
            // Keeps the loaded table alive when scenes change, so a drama loaded in one scene can
            // be played in the next.
            DontDestroyOnLoad(this.gameObject);
            instance = this;
        }
    }
    
    
    /// <summary>
    /// Clears flags and identity and empties the table; a null list is replaced with a new one, so
    /// table is non-null after any load starts.
    /// </summary>
    public void Reset()
    {
        this.notExist = false;
        this.loaded = false;
        this.dramaID = 0;
        this.dramaName = "";
        
        if (this.table == null) this.table = new List<MS_DramaSection>();
        else this.table.Clear();
    }
    
    
    public void LoadDrama(int id)
    {
        // Shorthand for an id-based load with withoutResources false.
        this.LoadDrama(id, false);
    }
    
    
    public void LoadDrama(int id, bool withoutResources)
    {
        // Reset must run first because it zeros dramaID and dramaName, which are assigned right
        // after.
        this.Reset();
        this.isWithoutResource = withoutResources;
        this.dramaID = id;
        this.dramaName = "";
        
        // Stopping by name ends a load still in flight, so two coroutines do not both append
        // sections to the same table; the string form is needed because only coroutines started by
        // name can be stopped by name.
        StopCoroutine("GetJSONUpdate");
        StartCoroutine("GetJSONUpdate");
    }
    
    
    public void LoadDrama(string name)
    {
        this.LoadDrama(name, false);
    }
    
    
    public void LoadDrama(string name, bool withoutResources)
    {
        this.Reset();
        this.isWithoutResource = withoutResources;
        // dramaID is zeroed so only the name decides the file.
        this.dramaID = 0;
        this.dramaName = name;
        
        StopCoroutine("GetJSONUpdate");
        StartCoroutine("GetJSONUpdate");
    }
    
    
    /// <summary>
    /// Coroutine that finds the text, parses it and sets loaded true on each exit, including when
    /// no data is found or parsing fails.
    /// </summary>
    IEnumerator GetJSONUpdate()
    {
        string filePath = "";
        string dataText = "";
        string filename = "";
        
        
        // Example: dramaID 12 with an empty name gives "AS_Drama12"; if dramaName is "Intro", the
        // next line replaces it with "Intro".
        if (this.dramaID > 0) filename = this.FILENAME + this.dramaID;
        if (!string.IsNullOrEmpty(this.dramaName)) filename = this.dramaName;
        
        
        // With the debug flag on, even the editor reads the bundle from persistentDataPath.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle)
        {
            filePath = "file:///" + Application.persistentDataPath + "/Drama/" + filename + ".unity3d";
        }
        else if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
        {
			// On non-editor platforms the bundle always comes from persistentDataPath; in the
			// editor without the debug flag filePath stays empty and the bundle step is skipped.
			filePath = "file://" + Application.persistentDataPath + "/Drama/" + filename + ".unity3d";
        }
        
        
        if (!string.IsNullOrEmpty(filePath))
        {
            WWW www = new WWW(filePath);
            
            // Suspends the coroutine until the request has finished.
            yield return www;
            
            // A failed request leaves dataText empty, which later marks the drama as missing
            // unless the editor fallback finds it.
            if (!string.IsNullOrEmpty(www.error))
            {
                AS_Log.Error(string.Format("www fail!\n{0}", www.error));
                AS_Log.Error("ERROR: File not exist:" + filePath);
            }
            else
            {
				AS_Log.Log("www load file complete : " + filePath);
                // The bundle's main asset is read as text through ToString, which for a TextAsset
                // returns its contents.
                if (www.assetBundle != null)
                {
					// Unload(false) frees the bundle but keeps objects already loaded from it, so
					// the text read above is not lost.
					if( www.assetBundle.mainAsset != null )
						dataText = www.assetBundle.mainAsset.ToString();
                    www.assetBundle.Unload(false);
                }
            }
            
            // Releases the request whether it succeeded or failed.
            www.Dispose();
        }
        
        
        
        // Editor fallback: runs only in the editor, only without the debug flag and only if
        // nothing was read, loading Resources/Drama/<filename> as a TextAsset.
        if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle)
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        if (string.IsNullOrEmpty(dataText))
        {
			AS_Log.Log("# Load drama form resources : " + filePath);
			TextAsset jsonData = (TextAsset)Resources.Load("Drama/" + filename);
			if( jsonData != null ) dataText = jsonData.text;
        }
        
        
        
        // No text from either source ends the load here with notExist and loaded both true and an
        // empty table.
        if (string.IsNullOrEmpty(dataText))
        {
            this.notExist = true;
            this.loaded = true;
            yield break;
        }
        else
        {
            // Parsing is deferred by one frame after the file is read.
            yield return null;
        }
        
        
        // Any exception thrown while parsing, such as a value of the wrong JSON type, marks
        // notExist; sections already added before the exception stay in table.
        try
        {
            JSONObject jsonObj = JSONObject.Parse(dataText);
            
            if (jsonObj != null) ParseJSON(jsonObj);
            else
            {
                notExist = true;
                AS_Log.Error("ERROR: Fail to parse JSON file:" + filePath);
            }
            
            jsonObj = null;
        }
        catch (Exception ex)
        {
            notExist = true;
            AS_Log.Error("ERROR: Data parsing error. File:" + this.FILENAME);
            AS_Log.Error("Exception:" + ex.ToString());
        }
		
		
		// Set last so a caller polling loaded never sees a half-filled table from this coroutine.
		this.loaded = true;
    }
    
    
	/// <summary>
	/// Synchronous parse of JSON text supplied by the caller; it neither resets state nor sets
	/// loaded, and appends sections to the current table, so table must already be non-null, as
	/// Reset ensures.
	/// </summary>
	public void LoadFromString( string dataText )
	{
		try
		{
            JSONObject jsonObj = JSONObject.Parse(dataText);
            
            if (jsonObj != null) ParseJSON(jsonObj);
            else notExist = true;
            
            jsonObj = null;
		}
		catch (Exception ex)
		{
			notExist = true;
            AS_Log.Error("Exception:" + ex.ToString());
		}
	}
	
    
    /// <summary>
    /// Walks top-level keys case-insensitively: "id" overwrites dramaID and "drama" holds the
    /// sections; other keys are ignored.
    /// </summary>
    private void ParseJSON(JSONObject jsonObj)
    {
        foreach (var jsonPair in jsonObj)
        {
            if (string.Compare(jsonPair.Key, "id", true) == 0)
            {
                // The number is truncated toward zero, so 3.9 becomes 3.
                this.dramaID = (int)(jsonPair.Value.Number);
            }
            else if (string.Compare(jsonPair.Key, "drama", true) == 0)
            {
                ParseDrama(jsonPair.Value);
            }
        }
    }
    
    
    private void ParseDrama(JSONValue jsonValue)
    {
        // A non-array "drama" marks the data missing and loaded at once with no sections added;
        // GetJSONUpdate still sets loaded again later.
        if (jsonValue.Type != JSONValueType.Array)
        {
            this.notExist = true;
            this.loaded = true;
            return;
        }
        
        
        JSONArray jsonArray = jsonValue.Array;
        // Suffix appended to base keys to form localized keys such as "title" plus this value.
        string language = AS_Define.GetLocalizationPath();
        
        
        for (int arrayIndex = 0; arrayIndex < jsonArray.Length; arrayIndex++)
        {
            // Each array element is read as an object and becomes one section.
            JSONObject unitObj = jsonArray[arrayIndex].Obj;
            // Each section gets its own action list; actions are appended in the order the keys
            // appear in the element.
            MS_DramaSection section = new MS_DramaSection(); section.table = new List<MS_DramaActBase>();
            
            
            // Keys are matched case-insensitively; the first matching branch adds its action and
            // moves to the next key, and unknown keys add nothing.
            foreach (var jsonPair in unitObj)
            {
                // Boolean
                if (string.Compare(jsonPair.Key, "menu", true) == 0) {
                    // Any nonzero number becomes true and 0 becomes false; the same rule holds for
                    // each boolean key here and in ParseNPC.
                    section.table.Add(new MS_DramaActBool(DramaActType.MENU, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "miniDrama", true) == 0) {
                    section.table.Add(new MS_DramaActBool(DramaActType.MINI_DRAMA, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "systemDrama", true) == 0) {
                    section.table.Add(new MS_DramaActBool(DramaActType.SYSTEM_DRAMA, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "npcClearAll", true) == 0) {
                    // The value of npcClearAll is not read: the key's presence alone adds a true
                    // action.
                    section.table.Add(new MS_DramaActBool(DramaActType.NPC_CLEAR, true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "bgEffect", true) == 0) {
                    section.table.Add(new MS_DramaActBool(DramaActType.BG_EFFECT, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "bgmPlay", true) == 0) {
                    section.table.Add(new MS_DramaActBool(DramaActType.BGM_PLAY, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "frame", true) == 0) {
                    section.table.Add(new MS_DramaActBool(DramaActType.POPUP_FRAME, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "frame2", true) == 0) {
                    section.table.Add(new MS_DramaActBool(DramaActType.POPUP_FRAME2, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "shakeCam", true) == 0) {
                    section.table.Add(new MS_DramaActBool(DramaActType.SHAKE_CAM, jsonPair.Value.Number == 0 ? false : true)); continue;
                }
                
                
                // String
                if (string.Compare(jsonPair.Key, "title", true) == 0) {
                    // Plain string keys add one string action each and keep their value as given.
                    section.table.Add(new MS_DramaActStr(DramaActType.TITLE, jsonPair.Value.Str)); continue;
                }
                
                // A localized key removes earlier actions of the same type, then adds its own.
                // Example: "title":"A" then the localized title "B" leaves one TITLE "B"; if the
                // localized key comes first, the later plain key adds "A" after it, giving two
                // TITLE actions.
                if (string.Compare(jsonPair.Key, "title" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.TITLE);
                    section.table.Add(new MS_DramaActStr(DramaActType.TITLE, jsonPair.Value.Str));  continue;
                }
                
                if (string.Compare(jsonPair.Key, "name", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.NAME, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "name" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.NAME);
                    section.table.Add(new MS_DramaActStr(DramaActType.NAME, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "content", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.CONTENT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "content" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.CONTENT);
                    section.table.Add(new MS_DramaActStr(DramaActType.CONTENT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "contentSRW", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.CONTENT_SRW, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "contentSRW" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.CONTENT_SRW);
                    section.table.Add(new MS_DramaActStr(DramaActType.CONTENT_SRW, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "areaButton", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.AREA_BUTTON, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "areaButtonL", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.AREA_BUTTON_L, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "areaButtonR", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.AREA_BUTTON_R, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "areaButtonClick", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.AREA_BUTTON_CLICK, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "miniDramaIcon", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.MINI_DRAMA_ICON, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "miniDramaName", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.MINI_DRAMA_NAME, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "miniDramaName" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.MINI_DRAMA_NAME);
                    section.table.Add(new MS_DramaActStr(DramaActType.MINI_DRAMA_NAME, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "miniDramaContent", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.MINI_DRAMA_CONTENT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "miniDramaContent" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.MINI_DRAMA_CONTENT);
                    section.table.Add(new MS_DramaActStr(DramaActType.MINI_DRAMA_CONTENT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "systemDramaContent", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.SYSTEM_DRAMA_CONTENT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "systemDramaContent" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.SYSTEM_DRAMA_CONTENT);
                    section.table.Add(new MS_DramaActStr(DramaActType.SYSTEM_DRAMA_CONTENT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "voice", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.VOICE, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "bg", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.BG, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "bgm", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.BGM, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "fadeIn", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.FADE_IN, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "fadeOut", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.FADE_OUT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "se", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.SE, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "chapter", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.CHAPTER, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "clear", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.CLEAR, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "clearWithout", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.CLEAR_WITHOUT, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "choose", true) == 0) {
                    section.table.Add(new MS_DramaActStr(DramaActType.CHOOSE, jsonPair.Value.Str)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "choose" + language, true) == 0) {
                    section.table.RemoveAll(x => x.type == DramaActType.CHOOSE);
                    section.table.Add(new MS_DramaActStr(DramaActType.CHOOSE, jsonPair.Value.Str)); continue;
                }
                
                
                // Integer
                if (string.Compare(jsonPair.Key, "npcTalk", true) == 0) {
                    // Integer keys are truncated toward zero from the JSON number.
                    section.table.Add(new MS_DramaActInt(DramaActType.NPC_TALK, (int)jsonPair.Value.Number)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "miniDramaPos", true) == 0) {
                    section.table.Add(new MS_DramaActInt(DramaActType.MINI_DRAMA_POS, (int)jsonPair.Value.Number)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "systemDramaPos", true) == 0) {
                    section.table.Add(new MS_DramaActInt(DramaActType.SYSTEM_DRAMA_POS, (int)jsonPair.Value.Number)); continue;
                }
                
                
                // Float
                if (string.Compare(jsonPair.Key, "continue", true) == 0) {
                    // Float keys keep the fractional part of the JSON number.
                    section.table.Add(new MS_DramaActFloat(DramaActType.CONTINUE, (float)jsonPair.Value.Number)); continue;
                }
                
                if (string.Compare(jsonPair.Key, "wait", true) == 0) {
                    section.table.Add(new MS_DramaActFloat(DramaActType.WAIT, (float)jsonPair.Value.Number)); continue;
                }
                
                
                
                // Keys npc1 to npc5 map to slot 0 to 4; their actions go into the same section
                // list, after actions from keys that came before them.
                if (string.Compare(jsonPair.Key, "npc1", true) == 0) {
                    ParseNPC(jsonPair.Value, section.table, 0); continue;
                }
                if (string.Compare(jsonPair.Key, "npc2", true) == 0) {
                    ParseNPC(jsonPair.Value, section.table, 1); continue;
                }
                if (string.Compare(jsonPair.Key, "npc3", true) == 0) {
                    ParseNPC(jsonPair.Value, section.table, 2); continue;
                }
                if (string.Compare(jsonPair.Key, "npc4", true) == 0) {
                    ParseNPC(jsonPair.Value, section.table, 3); continue;
                }
                if (string.Compare(jsonPair.Key, "npc5", true) == 0) {
                    ParseNPC(jsonPair.Value, section.table, 4); continue;
                }
            }
            
            
            // A section is added even if none of its keys matched, so the section count equals the
            // array length.
            table.Add(section);
        }
    }
    
    
    /// <summary>
    /// type is the slot index added to each NPC_1_* enum value, so the enum must keep the five
    /// slots of each field consecutive: NPC_1_NAME + 2 is the third slot's name. GetPatchList also
    /// relies on the range NPC_1_NAME to NPC_5_NAME.
    /// </summary>
    private void ParseNPC(JSONValue jsonValue, List<MS_DramaActBase> list, int type)
    {
        string language = AS_Define.GetLocalizationPath();
        
        foreach (var jsonPair in jsonValue.Obj)
        {
            if (string.Compare(jsonPair.Key, "name", true) == 0) {
                list.Add(new MS_DramaActStr((DramaActType)(DramaActType.NPC_1_NAME + type), jsonPair.Value.Str)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "name" + language, true) == 0) {
                // A localized name drops earlier name actions for this slot except those whose
                // text is "clear", ignoring case, so a clear marker survives while a plain name is
                // replaced. The cast holds because every name action for a slot is built as a
                // string action here.
                list.RemoveAll(x => (x.type == DramaActType.NPC_1_NAME + type) && (string.Compare(((MS_DramaActStr)x).str, "clear", true) != 0));
                list.Add(new MS_DramaActStr((DramaActType)(DramaActType.NPC_1_NAME + type), jsonPair.Value.Str)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "flip", true) == 0) {
                list.Add(new MS_DramaActBool((DramaActType)(DramaActType.NPC_1_FLIP + type), jsonPair.Value.Number == 0 ? false : true)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "ani", true) == 0) {
                list.Add(new MS_DramaActStr((DramaActType)(DramaActType.NPC_1_ANI + type), jsonPair.Value.Str)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "aniLoop", true) == 0) {
                list.Add(new MS_DramaActBool((DramaActType)(DramaActType.NPC_1_ANI_LOOP + type), jsonPair.Value.Number == 0 ? false : true)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "offset", true) == 0) {
                // Offset, moveX and moveY read a JSON array: two elements give z = 0 and log an
                // error, and any other length reads the first three elements.
                JSONArray array = jsonPair.Value.Array; Vector3 v = new Vector3(0, 0, 0);
                
                if (array.Length == 2) v = new Vector3((float)array[0].Number, (float)array[1].Number, 0);
                else v = new Vector3((float)array[0].Number, (float)array[1].Number, (float)array[2].Number);
                
                list.Add(new MS_DramaActVec3((DramaActType)(DramaActType.NPC_1_OFFSET + type), v));
                if (array.Length == 2) AS_Log.Error("#Error Drama offset Array size 2");
                continue;
            }
            
            if (string.Compare(jsonPair.Key, "scale", true) == 0) {
                JSONArray array = jsonPair.Value.Array;
                // Scale is read as a single number, not an array.
                list.Add(new MS_DramaActFloat((DramaActType)(DramaActType.NPC_1_SCALE + type), (float)jsonPair.Value.Number));
                continue;
            }
            
            if (string.Compare(jsonPair.Key, "moveX", true) == 0) {
                JSONArray array = jsonPair.Value.Array; Vector3 v = new Vector3(0, 0, 0);
                
                if (array.Length == 2) v = new Vector3((float)array[0].Number, (float)array[1].Number, 0);
                else v = new Vector3((float)array[0].Number, (float)array[1].Number, (float)array[2].Number);
                
                list.Add(new MS_DramaActVec3((DramaActType)(DramaActType.NPC_1_MOVE_X + type), v));
                if (array.Length == 2) AS_Log.Error("#Error Drama moveX Array size 2");
                continue;
            }
            
            if (string.Compare(jsonPair.Key, "moveY", true) == 0) {
                JSONArray array = jsonPair.Value.Array; Vector3 v = new Vector3(0, 0, 0);
                
                if (array.Length == 2) v = new Vector3((float)array[0].Number, (float)array[1].Number, 0);
                else v = new Vector3((float)array[0].Number, (float)array[1].Number, (float)array[2].Number);
                
                list.Add(new MS_DramaActVec3((DramaActType)(DramaActType.NPC_1_MOVE_Y + type), v));
                if (array.Length == 2) AS_Log.Error("#Error Drama moveY Array size 2");
                continue;
            }
            
            if (string.Compare(jsonPair.Key, "emotion", true) == 0) {
                list.Add(new MS_DramaActInt((DramaActType)(DramaActType.NPC_1_EMOTION + type), (int)jsonPair.Value.Number)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "shake", true) == 0) {
                list.Add(new MS_DramaActBool((DramaActType)(DramaActType.NPC_1_SHAKE + type), jsonPair.Value.Number == 0 ? false : true)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "jump", true) == 0) {
                list.Add(new MS_DramaActBool((DramaActType)(DramaActType.NPC_1_JUMP + type), jsonPair.Value.Number == 0 ? false : true)); continue;
            }
            
            if (string.Compare(jsonPair.Key, "scaleTo", true) == 0) {
                // scaleTo fills a missing z with 1 instead of 0, so a two-element array leaves
                // depth scale unchanged: [2, 3] gives (2, 3, 1).
                JSONArray array = jsonPair.Value.Array; Vector3 v = new Vector3(0, 0, 1);
                
                if (array.Length == 2) v = new Vector3((float)array[0].Number, (float)array[1].Number, 1);
                else v = new Vector3((float)array[0].Number, (float)array[1].Number, (float)array[2].Number);
                
                list.Add(new MS_DramaActVec3((DramaActType)(DramaActType.NPC_1_SCALE_TO + type), v));
                if (array.Length == 2) AS_Log.Error("#Error Drama 'scaleTo' Array size 2");
                continue;
            }
        }
    }
    
    
    public List<string> GetPatchList()
    {
        // Skin 0 means templated NPC names are left out of the list.
        return this.GetPatchList(0);
    }
    
    
    /// <summary>
    /// Builds the list of asset names the loaded table refers to: mini drama icons, NPC names,
    /// backgrounds, sound effects and voices, in table order with duplicates kept. Call it only
    /// after loaded is true, since it reads table as it is.
    /// </summary>
    public List<string> GetPatchList(int skinID)
    {
        List<string> patchList = new List<string>();
        
        for (int arrayIndex = 0; arrayIndex < this.table.Count; arrayIndex++)
        {
            MS_DramaSection section = this.table[arrayIndex];
            
            for (int index = 0; index < section.table.Count; index++)
            {
                MS_DramaActBase unit = section.table[index];
                
                // Each type checked here was built as a string action by the parsers, which makes
                // the casts below valid.
                if (unit.type == DramaActType.MINI_DRAMA_ICON) patchList.Add(((MS_DramaActStr)unit).str);
                else if (unit.type >= DramaActType.NPC_1_NAME && unit.type <= DramaActType.NPC_5_NAME)
                {
                    string name = ((MS_DramaActStr)unit).str;
                    
                    // Names containing "{0" are format templates filled with skinID: "Hero{0}"
                    // with skin 5 gives "Hero5". With skinID 0 or below the name is skipped
                    // entirely.
                    if (name.IndexOf("{0") != -1)
                    {
                        if (skinID > 0)
                        {
                            AS_Log.Log("drama data , skin name : " + string.Format(name, skinID));
                            patchList.Add(string.Format(name, skinID));
                        }
                    }
                    else
                    {
						// Names containing "clear" are not added; the check is case-sensitive,
						// unlike the case-insensitive one in ParseNPC.
						if( name.IndexOf("clear") == -1 )
							patchList.Add(name);
					}
                }
                else if (unit.type == DramaActType.BG)
                {
                    // Backgrounds follow the same rule and skip names containing "clear".
                    string name = ((MS_DramaActStr)unit).str;
                    if( name.IndexOf("clear") == -1 )
	                    patchList.Add(((MS_DramaActStr)unit).str);
                }
                else if (unit.type == DramaActType.SE)
                {
                    patchList.Add(((MS_DramaActStr)unit).str);
                }
                else if (unit.type == DramaActType.VOICE)
                {
					// Voice names get a "Voice/" prefix unless they already contain it anywhere:
					// "line01" becomes "Voice/line01".
					if( ((MS_DramaActStr)unit).str.IndexOf("Voice/") == -1 )
	                    patchList.Add("Voice/" + ((MS_DramaActStr)unit).str);
					else
	                    patchList.Add(((MS_DramaActStr)unit).str);
                }
            }
        }
        
        // Returns a new list on each call; an empty table gives an empty list.
        return patchList;
    }
}
