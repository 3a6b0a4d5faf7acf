/*
 * Loads the shop goods table into a singleton that persists across scenes and looks goods up by id
 * string. Start calls LoadData, whose coroutine reads text from a downloaded asset bundle when
 * allowed, else from the streaming assets JSON. It then hands the parsed object to ParseJson,
 * which fills GoodsList from the "ShopGoods" array and picks localized variants of ids, names,
 * descriptions and banners. A failure reading the streaming JSON sets notExist and stops with
 * loaded false, while a finished parse attempt sets loaded true. Reload swaps in a one-slot list
 * and loads again.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using System.Collections.Generic;
using System;
using System.IO;
using System.Globalization;

public class AS_ShopDefine : MonoBehaviour {
	#region AS_Singleton
	/// <summary>
	/// Set only by the first Awake. There is no lazy getter, so it stays null until an
	/// AS_ShopDefine object has woken.
	/// </summary>
	public static AS_ShopDefine instance = null;	// Single instance of AS_ShopDefine
	#endregion
	
	#region AS_Global param		
	public AS_GoodsDefine[] GoodsList;
	public AS_GoodsDefine dummyGoods;	
	public bool loaded								= false;		// 데이타를 load했는지를 검사해주는 flag
    /// <summary>
    /// Set true when the streaming assets JSON cannot be opened, times out, returns a request error
    /// or parses to no object. LoadData clears it before each attempt.
    /// </summary>
    public bool notExist                            = false;
    #endregion

    #region AS_Members
    /// <summary>
    /// Builds both source paths: persistentDataPath/GameData/AS_ShopDefine.unity3d for the bundle
    /// and streamingAssetsPath/Data/AS_ShopDefine.json for the fallback.
    /// </summary>
    readonly string NAME                            = "AS_ShopDefine";
	#endregion
	
	#region AS_Freebase		
	// Use this for initialization
	void Awake()
	{
		// The first object becomes the instance and survives scene loads. Any later one destroys
		// its own GameObject, so the first copy's data stays in use.
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad (gameObject);
		}
		else
		{	
			Destroy(gameObject);
		}
	}
	
	// Use this for initialization
	void Start () 
    {
        LoadData();	
	}
	
	void Update () 
    {
	}
	#endregion
	#region AS_PIPELINE
	public void LoadData()
    {
        loaded = false;
        notExist = false;
        StartCoroutine(GetJSONUpdate());
	}

    IEnumerator GetJSONUpdate()
    {
        float readTime = 0f;
        String responseText = "";
        // Skips the bundle when CheckFile returns true for its path, or in the OSX or Windows
        // editor with isDebugEditorDownloadAssetBundle false. The empty responseText then sends
        // control to the JSON fallback.
        if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") || (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == false && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))))
        {
            string download_filepath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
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

                    AS_Log.Log(">>> " + NAME + " load asset bundle");
                }
                loadbundle.Dispose();
            }
            else
            {
                notExist = false;
            }
            
        }

        if (responseText == "")
        {
            string path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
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
                    notExist = true;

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


                // Adds up frame time until AS_Define.DEFAULT_READ_TIMEOUT seconds pass; a request
                // still running at that point is treated like an error.
                while (!getJSON.isDone)
                {
                    readTime += Time.deltaTime;
                    if (readTime > AS_Define.DEFAULT_READ_TIMEOUT)
                    {
                        break;
                    }
                    yield return null;
                }

                if (!getJSON.isDone || !String.IsNullOrEmpty(getJSON.error))
                {
                    AS_Log.Log("Error or time out : " + getJSON.error);
                    //Error
                    notExist = true;
                    yield break;
                }

                responseText = getJSON.text;
            }
        }		

		
		
		try
        {
			JSONObject jsonObject = JSONObject.Parse(responseText);
            
			// A null parse result is reported through notExist. An exception from parsing or from
			// ParseJson is only logged, so notExist stays false and loaded still turns true.
			if(jsonObject != null)
			{
				ParseJson(jsonObject);
            }
			else
            {
				//Error
                notExist = true;
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
        }
        catch (Exception e)
        {
            AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
            AS_Log.Error("Exception:" + e.ToString());
        }

        loaded = true;

    }

    private void ParseJson(JSONObject JObj)
    {
		// If "ShopGoods" is not an array, GoodsList keeps whatever it held before.
		JSONValue dataValue = JObj.GetValue("ShopGoods");
		if(dataValue.Type == JSONValueType.Array)
		{
            GoodsList = new AS_GoodsDefine[dataValue.Array.Length];
            AS_Log.Log("shop list Length " + dataValue.Array.Length);
			int i = 0; 
			
			// Each element fills GoodsList slot i in array order; keys not matched below are
			// ignored, and missing ones leave the slot's defaults.
			foreach (JSONValue dataItem in dataValue.Array)
			{
				// eventStartTime and eventEndTime use the format d-M-yyyy H:m:s, which accepts
				// one- or two-digit day, month, hour, minute and second, with the current culture.
				// A string that fails leaves DateTime.MinValue in the field, and no error is
				// logged.
				foreach (KeyValuePair <string, JSONValue> pair in dataItem.Obj) 
				{
                    // Base keys such as id, dependID, name, des and banner always assign, while
                    // their EN and JP variants assign only when the matching setting is active.
                    // When both appear, the field ends with whichever key the loop reaches last.
                    // Id keys check buildLocalization, while names, descriptions and banners check
                    // localization.
                    if (String.Compare(pair.Key,"id",true) == 0)
					{
						GoodsList[i].id = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"idJP",true) == 0)
					{
						if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.Japanese)
							GoodsList[i].id = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"idEN",true) == 0)
					{
						if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.English)
							GoodsList[i].id = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"dependID",true) == 0)
					{
						GoodsList[i].dependID = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"dependIDJP",true) == 0)
					{
						if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.Japanese)
							GoodsList[i].dependID = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"dependIDEN",true) == 0)
					{
						if(AS_ProjectSetting.Instance.buildLocalization == AS_Localization.English)
							GoodsList[i].dependID = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"group",true) == 0)
					{
						GoodsList[i].group = (int)pair.Value.Number;
					}else
					if(String.Compare(pair.Key,"dependCreateTime",true) == 0)
					{
						// Compared as a double with no truncation, so 0 gives false and 1 or 0.5
						// gives true.
						GoodsList[i].dependCreateTime = (pair.Value.Number == 0) ? false : true;
					}else
					if(String.Compare(pair.Key,"dependEventTime",true) == 0)
					{
						GoodsList[i].dependEventTime = (pair.Value.Number == 0) ? false : true;
					}
					else
					if(String.Compare(pair.Key,"dependElapsedTime",true) == 0)
					{
						GoodsList[i].dependElapsedTime = (int)pair.Value.Number;
					}else
					if(String.Compare(pair.Key,"name",true) == 0)
					{
						GoodsList[i].Name = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"nameEN",true) == 0)
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
							GoodsList[i].Name = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"nameJP",true) == 0)
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
							GoodsList[i].Name = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"type",true) == 0)
						GoodsList[i].type = (int)pair.Value.Number;
					else
					if(String.Compare(pair.Key,"count",true) == 0)
						GoodsList[i].count = (int)pair.Value.Number;
					else
					if(String.Compare(pair.Key,"freeCount",true) == 0)
						GoodsList[i].freeCount = (int)pair.Value.Number;
					else
					if(String.Compare(pair.Key,"price",true) == 0)
						GoodsList[i].price = (float)pair.Value.Number;
					else
					if(String.Compare(pair.Key,"special",true) == 0)
						GoodsList[i].special = pair.Value.Boolean;
					else
					if(String.Compare(pair.Key,"des",true) == 0)
					{
						GoodsList[i].BonusDes = pair.Value.Str;
					}else			
					if(String.Compare(pair.Key,"desEN",true) == 0)
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
							GoodsList[i].BonusDes = pair.Value.Str;
					}else
					if(String.Compare(pair.Key,"desJP",true) == 0)
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
							GoodsList[i].BonusDes = pair.Value.Str;
					}else	
					if(String.Compare(pair.Key,"OneTime",true) == 0 || String.Compare(pair.Key,"oneTime",true) == 0)
						GoodsList[i].OneTime = pair.Value.Boolean;										
					else
					if(String.Compare(pair.Key,"maxBuy",true) == 0)
						GoodsList[i].maxBuy = (int)pair.Value.Number;			
					else
					if(String.Compare(pair.Key,"resetCounterWeekly",true) == 0)
						GoodsList[i].resetCounterWeekly = pair.Value.Boolean;			
					else
					if(String.Compare(pair.Key,"resetCounterDoubleWeekly",true) == 0)
						GoodsList[i].resetCounterDoubleWeekly = pair.Value.Boolean;			
					else
					if(String.Compare(pair.Key,"displayCheck",true) == 0)
						GoodsList[i].displayCheck = pair.Value.Boolean;							            	
					else
					if(String.Compare(pair.Key,"eventStartTime",true) == 0)
						DateTime.TryParseExact(pair.Value.Str,"d-M-yyyy H:m:s",null, DateTimeStyles.None,out GoodsList[i].eventStartTime);
					else
					if(String.Compare(pair.Key,"eventEndTime",true) == 0)
						DateTime.TryParseExact(pair.Value.Str,"d-M-yyyy H:m:s",null, DateTimeStyles.None,out GoodsList[i].eventEndTime);
					else
					if(String.Compare(pair.Key,"banner",true) == 0)
					{
						GoodsList[i].banner = AS_BannerTable.ParseBannerJSONObject(pair.Value);						
					}else			           
					if(String.Compare(pair.Key,"bannerEN",true) == 0)
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.English)
							GoodsList[i].banner = AS_BannerTable.ParseBannerJSONObject(pair.Value);
					}else
					if(String.Compare(pair.Key,"bannerJP",true) == 0)
					{
						if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
							GoodsList[i].banner = AS_BannerTable.ParseBannerJSONObject(pair.Value);
					}																					
				}
				i++;
			}
		}
    }
    #endregion
	#region AS_API
    /// <summary>
    /// An empty id returns dummyGoods without scanning. Otherwise the first goods whose id equals
    /// the argument, compared ordinally and case-sensitively, is returned, else dummyGoods.
    /// </summary>
    public AS_GoodsDefine Find(string id)
	{
        if (id == "")
            return dummyGoods;

        AS_GoodsDefine item;
        for(int i = 0; i < GoodsList.Length; i++)
        {
            item = GoodsList[i];
            if(id == item.id)
            {
                return item;
            }
        }

		return dummyGoods;
	}

    public void Reset()
    {
        // A one-slot array whose element is the type's default keeps GoodsList non-null until the
        // next parse replaces it.
        GoodsList = new AS_GoodsDefine[1];
        loaded = false;
    }

    public void Reload()
    {
        // GC.Collect runs between dropping the old table and starting the new load. LoadData
        // returns at once, and the coroutine refills GoodsList later.
        Reset();
        GC.Collect();
        LoadData();
    }
	#endregion
}
