/*
 * Loads alchemy formulas into a singleton that persists across scenes and looks them up by id.
 * Start calls LoadData, which starts the GetJSONUpdate coroutine. That coroutine first tries a
 * downloaded asset bundle under the persistent data path, then falls back to a JSON file under
 * streaming assets, and parses the "Formula" array into FormulaList. The loaded flag is false
 * while the coroutine runs and after a read failure, and true once parsing has been attempted.
 * Reload clears the list and loads again.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using System.Collections.Generic;
using System;
using System.IO;

public class AS_AlchemyDefine : MonoBehaviour {

    private const string NAME                                   = "AS_AlchemyDefine";

    public AS_FormulaDefine[] FormulaList;
    public AS_FormulaDefine dummyFormula;
    public bool loaded                                          = false;

    private static AS_AlchemyDefine instance = null;
    /// <summary>
    /// Returns the cached instance, else any AS_AlchemyDefine already in the scene, else a new
    /// component on a fresh GameObject named "AlchemyDefine". Callers always get an object, even
    /// when none was placed in a scene.
    /// </summary>
    public static AS_AlchemyDefine Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (AS_AlchemyDefine)FindObjectOfType(typeof(AS_AlchemyDefine));
                if (instance == null)
                {
                    GameObject go = new GameObject();
                    go.name = "AlchemyDefine";
                    instance = (AS_AlchemyDefine)go.AddComponent(typeof(AS_AlchemyDefine));

                }
            }
            return instance;
        }
    }

    void Awake()
    {
        // Keeps one persistent copy. A later duplicate destroys its whole GameObject, while the
        // first survives scene loads and becomes the instance if the getter has not already set
        // it.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            DontDestroyOnLoad(this.gameObject);
            if (instance == null)
                instance = this;
        }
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

    internal void LoadData()
    {
        loaded = false;
        // The load runs as a coroutine, so loaded turns true only when GetJSONUpdate reaches its
        // end, a frame or more later.
        StartCoroutine(GetJSONUpdate());
    }

    public void Reset()
    {        
        FormulaList = null;
        loaded = false;
    }

    public void Reload()
    {
        Reset();
        GC.Collect();
        LoadData();
    }

    IEnumerator GetJSONUpdate()
    {
		float readTime = 0f;
        String responseText = "";
        // The bundle is tried unless CheckFile returns true for its path, or the app runs in the
        // OSX or Windows editor with isDebugEditorDownloadAssetBundle false. In those cases
        // responseText stays empty and the streaming assets JSON is used instead.
        if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/AS_AlchemyDefine.unity3d") || (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == false && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))))
        {
            string download_filepath = Application.persistentDataPath + "/GameData/AS_AlchemyDefine.unity3d";
            if (File.Exists(download_filepath))
            {
                download_filepath = "file://" + download_filepath;
                WWW loadbundle = new WWW(download_filepath);
                yield return loadbundle;

                if (loadbundle.assetBundle != null)
                {
                    TextAsset text_asset = (TextAsset)Instantiate(loadbundle.assetBundle.mainAsset);
                    responseText = text_asset.text;

                    loadbundle.assetBundle.Unload(false);

                    AS_Log.Log(">>> AS_ChainSkillFactor load asset bundle");
                }
                loadbundle.Dispose();
            }
        }

        if (responseText == "")
        {

            string path = Application.streamingAssetsPath + "/Data/AS_AlchemyDefine.json";
            
            // The Windows editor reads the file directly after waiting one frame. An open failure
            // is logged and ends the coroutine with loaded still false.
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                yield return null;
                StreamReader reader = null;

                try
                {
                    reader = File.OpenText(path);
                }
                catch (Exception e)
                {
                    AS_Log.Error("ERROR: Data parsing error. File:" + path);
                    AS_Log.Error("Exception:" + e.ToString());                                        

                    yield break;
                }

                responseText = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
            }
            else
            {
                if (Application.platform != RuntimePlatform.Android)
                    path = "file://" + path;

                WWW getJSON = new WWW(path);
                
                // Polls once per frame, adding up Time.deltaTime; at 60 fps each frame adds about
                // 0.017 s. The wait ends once the sum passes AS_Define.DEFAULT_READ_TIMEOUT
                // seconds, even if the request is still running.
                while (!getJSON.isDone)
                {
                    readTime += Time.deltaTime;
                    if (readTime > AS_Define.DEFAULT_READ_TIMEOUT)
                    {
                        break;
                    }
                    yield return null;
                }

                // A timeout or request error ends the coroutine without parsing, which leaves
                // loaded false.
                if (!getJSON.isDone || !String.IsNullOrEmpty(getJSON.error))
                {
                    AS_Log.Error("Error or time out : " + getJSON.error);
                    //Error
                    yield break;
                }

                responseText = getJSON.text;
            }
        }

        try
        {
            JSONObject jsonObject = JSONObject.Parse(responseText);
			
            JSONValue dataValue = jsonObject.GetValue("Formula");

            if (dataValue.Type == JSONValueType.Array)
            {
                FormulaList = new AS_FormulaDefine[dataValue.Array.Length];
                AS_Log.Log("shop list Length " + dataValue.Array.Length);
                int i = 0;

                // Each element fills slot i in array order, and a missing id, output, item or
                // count key leaves that field at its default. For example,
                // {"id":3,"output":7,"input":[{"item":1,"count":2}]} gives id 3, output 7 and
                // input[0] with item 1 and count 2. JSON numbers are doubles, so 2.9 would
                // truncate to 2.
                foreach (JSONValue dataItem in dataValue.Array)
                {
					if (dataItem.Obj.ContainsKey("id"))
						FormulaList[i].id = (int)dataItem.Obj.GetValue("id").Number;
					
					if (dataItem.Obj.ContainsKey("output"))
                    	FormulaList[i].output = (int)dataItem.Obj.GetValue("output").Number;

                    JSONValue recipeValue = dataItem.Obj.GetValue("input");
                    FormulaList[i].input = new AS_FormulaDefine.ITEM_INPUT[recipeValue.Array.Length];

                    int j = 0;
                    foreach (JSONValue recipeItem in recipeValue.Array)
                    {
						if (recipeItem.Obj.ContainsKey("item"))
                        	FormulaList[i].input[j].item = (int)recipeItem.Obj.GetValue("item").Number;
						
						if (recipeItem.Obj.ContainsKey("count"))
                        	FormulaList[i].input[j].count = (int)recipeItem.Obj.GetValue("count").Number;
                        j++;

                    }
                    i++;
                }
            }
            

        }
        catch (Exception e)
        {
            AS_Log.Error("Exception:" + e.ToString());                                                
        }
        // Set even when parsing threw, so loaded means the attempt finished, not that FormulaList
        // holds data.
        loaded = true;
    }

    /// <summary>
    /// Linear scan that returns the first entry whose id matches, or dummyFormula when none does.
    /// </summary>
    public AS_FormulaDefine Find(int id)
    {
        AS_FormulaDefine item;
        for (int i = 0; i < FormulaList.Length; i++)
        {
            item = FormulaList[i];
            if (id == item.id)
                return item;
        }
        return dummyFormula;
    }
}
