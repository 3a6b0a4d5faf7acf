/*
 * Loads a set of numeric formula coefficients from JSON into a single MonoBehaviour instance that
 * persists across scenes. Awake keeps the first instance and destroys any later duplicate, and
 * Start calls LoadData, which runs the GetJSONUpdate coroutine. That coroutine first tries a
 * downloaded asset bundle in the persistent data folder and otherwise reads the bundled JSON from
 * streaming assets. It then hands the parsed object to ParseJson, which fills the coefficient
 * fields. loaded is false while a load is in progress and is set true only when the coroutine
 * reaches its end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

using Boomlagoon.JSON;

public class AS_FormulaPara : MonoBehaviour {
    private readonly string NAME = "AS_FormulaParameter";
    
    /// <summary>
    /// Set false by LoadData and true at the end of GetJSONUpdate; the early yield breaks leave it
    /// false.
    /// </summary>
    private bool loaded = false;
    
    /// <summary>
    /// Coefficients filled by ParseJson from the "selling", "compositeCost", "compositeExp" and
    /// "evoCost" groups; a key absent from the JSON leaves its field at its previous value.
    /// </summary>
    public float a1, a2, a3;
    public float b1, b2, b3, b4;
    public float c1, c2, c3, c4;
    public float d1, d2;
    
    public static AS_FormulaPara instance;
    void Awake() {
        // The first instance to wake becomes the shared one and survives scene loads; any later
        // copy destroys its own GameObject, so only one loader runs.
        if(instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else {
            Destroy(gameObject);
        }
    }
    
    // Use this for initialization
    void Start() {
        LoadData();
    }
    
    // Update is called once per frame
    void Update () {
    }
    
    public void LoadData() {
        loaded = false;
        // The fields are not updated until the coroutine finishes, so callers reading them right
        // after this call still see the old values.
        StartCoroutine(GetJSONUpdate());
    }
    
    IEnumerator GetJSONUpdate()
    {
        float t = 0f;
        string jsonText = "";
      
        // The asset bundle is only tried when CheckFile returns false and either the debug
        // download flag is set or the game is not running in the Windows or macOS editor;
        // otherwise jsonText stays empty and streaming assets are used.
        if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath+"/GameData/"+NAME+".unity3d") || 
            (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && 
            (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)))) {
            string url = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";  
            if(File.Exists(url)) {
                url = "file://" + url;  
                WWW  www = new WWW(url);
                yield return www;
                
                // The bundle's main asset is instantiated as a TextAsset before Unload(false),
                // which frees the bundle but keeps loaded objects, so the copied text stays
                // usable.
                if(www.assetBundle != null) {
                    TextAsset asset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
                    jsonText = asset.text;
                    www.assetBundle.Unload(false);
                    AS_Log.Log(">>> " + NAME + " load asset bundle");      
                }
                www.Dispose();
            }
        }
      
        // Still empty when the bundle was skipped, missing or yielded no asset bundle, so the
        // bundled JSON acts as the fallback.
        if (jsonText ==  "")
        {
            //Load streaming assets data.
            string path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
            // In the Windows editor the file is read directly after waiting one frame; a failure
            // to open it logs the error and ends the coroutine without parsing.
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                yield return null;
                StreamReader reader = null;
                try
                {
                    reader = File.OpenText(path);
                }
                catch (Exception ex)
                {
                    AS_Log.Error("ERROR: Data parsing error. File:" + path);
                    AS_Log.Error("Exception:" + ex.ToString());
                    yield break;
                }
              
                jsonText = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
            }
            else
            {
                if (Application.platform != RuntimePlatform.Android)
                    path = "file://" + path;
                WWW www = new WWW(path);
              
                // t adds up frame times in seconds; for example, a limit of 5 at 0.02 s per frame
                // gives up after about 250 frames.
                while (!www.isDone)
                {
                    t += Time.deltaTime;
                    if (t > AS_Define.DEFAULT_READ_TIMEOUT)
                        break;
                    yield return null;
                }
              
                // A timeout or a WWW error stops the coroutine here, so no fields change and
                // loaded stays false.
                if (!www.isDone || (!string.IsNullOrEmpty(www.error)))
                {
                    AS_Log.Log("Error or time out : " + www.error);
                    yield break;
                }
              
                jsonText = www.text;
            }
        }
      
        // Parse and field errors are caught and logged, so loaded still becomes true below even
        // when nothing was applied.
        try 
        {
            JSONObject JObj = JSONObject.Parse(jsonText);
          
            if (JObj != null) {
                ParseJson(JObj);
            }
            else 
            {
                AS_Log.Error("ERROR: Fail to parse JSON file:"+NAME);
            }
        }
        catch (Exception ex)
        {
            AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
            AS_Log.Error("Exception:" + ex.ToString());
        }
        
        loaded = true;
    }
    
    /// <summary>
    /// Keys at both levels are matched ignoring case, so "Selling" and "A1" also match. Unknown
    /// keys are skipped. Each JSON number is narrowed from double to float.
    /// </summary>
    public void ParseJson(JSONObject JObj) {
        foreach(KeyValuePair<string, JSONValue> mainPair in JObj) {
            if(String.Compare(mainPair.Key, "selling", true) == 0) {
                foreach(KeyValuePair<string, JSONValue> pair in mainPair.Value.Obj) {
                    if(String.Compare(pair.Key, "a1", true) == 0) {
                        a1 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "a2", true) == 0) {
                        a2 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "a3", true) == 0) {
                        a3 = (float)pair.Value.Number;
                    }
                }
            }
            else if(String.Compare(mainPair.Key, "compositeCost", true) == 0) {
                foreach(KeyValuePair<string, JSONValue> pair in mainPair.Value.Obj) {
                    if(String.Compare(pair.Key, "b1", true) == 0) {
                        b1 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "b2", true) == 0) {
                        b2 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "b3", true) == 0) {
                        b3 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "b4", true) == 0) {
                        b4 = (float)pair.Value.Number;
                    }
                }
            }
            else if(String.Compare(mainPair.Key, "compositeExp", true) == 0) {
                foreach(KeyValuePair<string, JSONValue> pair in mainPair.Value.Obj) {
                    if(String.Compare(pair.Key, "c1", true) == 0) {
                        c1 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "c2", true) == 0) {
                        c2 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "c3", true) == 0) {
                        c3 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "c4", true) == 0) {
                        c4 = (float)pair.Value.Number;
                    }
                }
            }
            else if(String.Compare(mainPair.Key, "evoCost", true) == 0) {
                foreach(KeyValuePair<string, JSONValue> pair in mainPair.Value.Obj) {
                    if(String.Compare(pair.Key, "d1", true) == 0) {
                        d1 = (float)pair.Value.Number;
                    }
                    else if(String.Compare(pair.Key, "d2", true) == 0) {
                        d2 = (float)pair.Value.Number;
                    }
                }
            }
        }
    }
}
