/*
 * Loads a localized string table into a singleton that persists across scenes and serves it
 * through stringMap. On Start, LoadData clears the map and starts a coroutine. The coroutine waits
 * for a saved localization choice, tries a downloaded asset bundle in persistent storage, falls
 * back to a Resources text asset, and parses the JSON. Each top-level object is a group whose
 * numeric keys, shifted by the group's "offset", become stringMap keys. loaded turns true when the
 * coroutine ends even if parsing failed, so it only tells pollers that loading has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MS_CharDramaStringTable : MonoBehaviour {

	private static MS_CharDramaStringTable	instance 	= null;

    public Dictionary<int, string>			stringMap;
	public Dictionary<string, int>			groupOffset;

	public static MS_CharDramaStringTable Instance
	{
		get
		{
			if (instance == null)
			{
				// When the scene has no instance, a new GameObject is made and the component is
				// added to it; Unity runs Awake during AddComponent, and with instance still null
				// there, Awake registers it and calls Init.
				instance = (MS_CharDramaStringTable)FindObjectOfType(typeof(MS_CharDramaStringTable));

				if (instance == null)
				{
					var oo 	= new GameObject();
					oo.name	= "CharDramaStringTable";
					instance= (MS_CharDramaStringTable)oo.AddComponent(typeof(MS_CharDramaStringTable));
				}
			}
			return instance;
		}
	}

    readonly         string			        NAME    = "AS_CharDramaStringTable";
    public bool								loaded  = false;

    void Awake()
    {
        // A later copy destroys its own GameObject, so only the first instance keeps the data and
        // survives scene loads.
        if (instance != null && instance != this)
		{
			Destroy(gameObject);
		}
        else
		{
			DontDestroyOnLoad(gameObject);
			instance	= this;
            Init ();
		}
    }

    void Start()
	{
        LoadData ();
	}

    void Init()
    {
        stringMap           = new Dictionary<int,string> ();
		groupOffset			= new Dictionary<string, int> ();
    }

    IEnumerator GetJSONUpdate()
	{
        // Holds the load back, one frame at a time, until a localization choice has been saved.
        while (!PlayerPrefs.HasKey("Localization"))
            yield return null;

        AS_ProjectSetting.Instance.localization = (AS_Localization)PlayerPrefs.GetInt("Localization");
      	string fn   = NAME;
        // Traditional Chinese uses the base file name; every other language appends the suffix
        // from GetLocalizationPath.
        if (AS_ProjectSetting.Instance.localization != AS_Localization.TraditionalChinese)
            fn      = NAME + AS_Define.GetLocalizationPath();

        string data = "";

        // In the editor without the debug download flag, the bundle is skipped and data stays
        // empty, so the Resources copy below is used.
        if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
            && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor))
        {
        }
        else
        {
            string fullPath = Application.persistentDataPath + "/GameData/" + fn + ".unity3d";
            if(System.IO.File.Exists(fullPath))
            {
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                    fullPath = "file:///" + fullPath;
                else
                    fullPath = "file://" + fullPath;
                
                WWW www  = new WWW (fullPath);
                yield return www;
                if (www.assetBundle != null)
                {
                    TextAsset textAsset = (TextAsset)Instantiate (www.assetBundle.mainAsset);
                    data                = textAsset.text;
                    www.assetBundle.Unload(false);
                    AS_Log.Log (">>> MS_CharDramaStringTable load asset bundle");
                }
                www.Dispose();
            }
        }
        if(data == "")
        {
            AS_Log.Log ("Load RAW json file: " + fn);

            TextAsset jsonFile  = (TextAsset)Resources.Load("GameData/" + fn);
            if (jsonFile != null)
            {
                data            = jsonFile.text;
            }
        }

        try
        {
            Boomlagoon.JSON.JSONObject jsonObject = Boomlagoon.JSON.JSONObject.Parse(data);
            if(jsonObject != null)
                ParseStringTable(jsonObject);
            else
                AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
            jsonObject  = null;
        }
        catch (System.Exception e)
        {
            AS_Log.Error ("ERROR: Data parsing error. File:" + NAME);
            AS_Log.Error ("Exception:" + e.ToString());
        }
        loaded	= true;
	}


	void ParseStringTable(Boomlagoon.JSON.JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> pair in jsonObject)
		{
			if (pair.Value.Type == Boomlagoon.JSON.JSONValueType.Object)
				ParseStringTableJSONObject(pair.Key, pair.Value.Obj);
		}	
	}
	
	void ParseStringTableJSONObject(string groupName, Boomlagoon.JSON.JSONObject jsonObject)
	{
		int noOffset			= 0;
        foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "offset", true)==0)
			{
				// The offset applies only to keys read after it in iteration: with offset 1000,
				// key "3" is stored as 1003, while keys read before it use 0. A non-numeric key
				// makes Convert.ToInt32 throw, and a repeated final key makes Add throw. Either
				// one ends the parse in GetJSONUpdate's catch, and the entries already added are
				// kept.
				noOffset			= (int) pair.Value.Number;
                groupOffset[groupName] = noOffset;
            }
			else
			{
				int no			= System.Convert.ToInt32(pair.Key);							
				stringMap.Add(noOffset + no, pair.Value.Str);
			}
		}
	}
	
	public void LoadData()
	{
		Reset();	
		StartCoroutine(GetJSONUpdate());
	}

	public void Reset()
	{
		stringMap.Clear();
		loaded	= false;	
	}

	public void Reload()
	{
		Reset();
		// Reset is called again by LoadData, so the map is cleared before the forced collection
		// and again right before the new load starts.
		System.GC.Collect();
		LoadData();	
	}
}
