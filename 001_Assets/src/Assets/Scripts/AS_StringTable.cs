/*
 * Loads localized strings keyed by integer ID into stringMap and exposes them through a singleton
 * that persists across scene loads. Start calls LoadData, which clears the map and runs
 * GetJSONUpdate. That coroutine waits for the Localization preference, picks the file for that
 * language, and tries a downloaded bundle before falling back to a JSON file in
 * StreamingAssets/Data. Each nested object in the JSON adds entries at offset plus key. loaded
 * becomes true after parsing, but stays false if the fallback file cannot be read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;

public class AS_StringTable : MonoBehaviour
{
	private static AS_StringTable instance = null;

	private readonly string NAME = "AS_StringTable";
	public Dictionary<int, string> stringMap;

	public string testStr1;
	public string testStr2;

	public bool loaded = false;

	public static AS_StringTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AS_StringTable)FindObjectOfType(typeof(AS_StringTable));

				if (instance == null)
				{
					GameObject obj = new GameObject();
					obj.name = "StringTable";
					instance = (AS_StringTable)obj.AddComponent(typeof(AS_StringTable));
				}
			}
			return instance;
		}
	}

	private void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
			Init();
		}
	}

	private void Start()
	{
		LoadData();
	}

	private void Init()
	{
		stringMap = new Dictionary<int, string>();
	}

	private IEnumerator GetJSONUpdate()
	{
		float elapasedTime = 0;
		string strData = "";
		string file = NAME;

		// Blocks until something stores the Localization preference; without it the load never
		// starts.
		while (!PlayerPrefs.HasKey("Localization"))
			yield return null;

		int localization = PlayerPrefs.GetInt("Localization");
		// EN gives AS_StringTableEN and TC gives AS_StringTableTC; any other value keeps the bare
		// AS_StringTable name.
		if (localization == (int)AS_Define.LanguageType.EN)
			file += "EN";
		else if (localization == (int)AS_Define.LanguageType.TC)
			file += "TC";

		// The downloaded bundle is tried only when CheckFile returns false for it and the code is
		// not running in an editor with bundle download switched off.
		if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + file + ".unity3d")
			|| (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
			&& (Application.platform == RuntimePlatform.OSXEditor
			|| Application.platform == RuntimePlatform.WindowsEditor))))
		{
			string url = Application.persistentDataPath + "/GameData/" + file + ".unity3d";
			if (File.Exists(url))
			{
				url = "file://" + url;
				WWW assetBundleDownload = new WWW(url);
				yield return assetBundleDownload;
				if (assetBundleDownload.assetBundle != null)
				{
					TextAsset ta = (TextAsset)Instantiate(assetBundleDownload.assetBundle.mainAsset);
					strData = ta.text;
					assetBundleDownload.assetBundle.Unload(false);
					AS_Log.Log(">>> AS_StringTable load asset bundle");
				}
				assetBundleDownload.Dispose();
			}
		}

		if (strData == "")
		{
			string url = Application.streamingAssetsPath + "/Data/" + file + ".json";
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				yield return null;

				StreamReader sr = null;
				try
				{
					sr = File.OpenText(url);
				}
				catch (System.Exception ex)
				{
					AS_Log.Error("ERROR: Data parsing error. File:" + file);
					AS_Log.Error("Exception:" + ex.ToString());
					// yield break leaves loaded false, so callers waiting on it keep waiting.
					yield break;
				}
				strData = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
			}
			else
			{
				url = Application.streamingAssetsPath + "/Data/" + file + ".json";
				if (Application.platform != RuntimePlatform.Android)
					url = "file://" + url;

				WWW www = new WWW(url);
				// Polls once per frame until the request is done or DEFAULT_READ_TIMEOUT is
				// reached; a timeout or an error also leaves loaded false.
				while (true)
				{
					if (www.isDone) break;
					elapasedTime += Time.deltaTime;

					if (elapasedTime >= AS_Define.DEFAULT_READ_TIMEOUT)
					{
						break;
					}

					yield return null;
				}

				if (!www.isDone || !string.IsNullOrEmpty(www.error))
				{
					AS_Log.Error(string.Format("www fail!\n{0}", www.error));
					yield break;
				}

				strData = www.text;

				if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
					AS_Log.Log("Elapased Time: " + elapasedTime + " to load " + file);
			}
		}

		try
		{
			JSONObject jsonObject = JSONObject.Parse(strData);
			if (jsonObject != null)
				ParseStringTable(jsonObject);
			else
				AS_Log.Error("ERROR: Fail to parse JSON file:" + file);
			jsonObject = null;
		}
		catch (Exception ex)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + file);
			AS_Log.Error("Exception:" + ex.ToString());
		}

		loaded = true;
	}

	private void ParseStringTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (pair.Value.Type == JSONValueType.Object)
				ParseStringTableJSONObject(pair.Value.Obj);
		}
	}

	/// <summary>
	/// offset applies only to keys that come after it and starts at 0 for each object, so
	/// {"offset":1000,"1":"Yes"} stores "Yes" under 1001.
	/// </summary>
	private void ParseStringTableJSONObject(JSONObject jsonObject)
	{
		int offset = 0;
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "offset", true) == 0)
			{
				offset = (int)pair.Value.Number;
			}
			else
			{
				// A key that is not numeric, or a sum that repeats an ID, throws here; the catch
				// in GetJSONUpdate ends the rest of the parse, yet loaded is still set.
				int key = Convert.ToInt32(pair.Key);

				stringMap.Add(offset + key, pair.Value.Str);
			}
		}
	}

	/// <summary>
	/// Relies on Init having created stringMap, which Awake does for the surviving instance.
	/// </summary>
	public void LoadData()
	{
		Reset();
		StartCoroutine(GetJSONUpdate());
	}

	public void Reset()
	{
		stringMap.Clear();
		loaded = false;
	}

	public void Reload()
	{
		Reset();

		GC.Collect();

		LoadData();
	}
}
