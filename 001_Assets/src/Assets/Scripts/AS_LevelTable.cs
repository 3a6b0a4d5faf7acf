/*
 * Loads per-character level stats from JSON into a dictionary keyed by character ID and exposes
 * them through a singleton that persists across scene loads. Start calls LoadData, which runs
 * WaitDataAndStart. That coroutine waits until AS_CharacterTable is loaded and the global tips
 * wait is cleared, then starts the packed loader or, in the editor without bundle download, the
 * raw per-character loader. Both loaders create one AS_LevelDefine per character, fill its stat
 * slots through ParseLevelJSONObject and then set loaded. Callers should check loaded before
 * calling GetLevelTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;

public class AS_LevelTable : MonoBehaviour
{
	private static AS_LevelTable instance = null;

	private Dictionary<int, AS_LevelDefine> levelTable;

	public static AS_LevelTable Instance
	{
		get
		{
			// Lazily finds an existing component or builds a new GameObject holding one, so the
			// first caller never gets null.
			if (instance == null)
			{
				instance = (AS_LevelTable)FindObjectOfType(typeof(AS_LevelTable));

				if (instance == null)
				{
					GameObject obj = new GameObject();
					obj.name = "LevelTable";
					instance = (AS_LevelTable)obj.AddComponent(typeof(AS_LevelTable));
				}
			}
			return instance;
		}
	}

	private void Awake()
	{
		// A second copy destroys its own GameObject, so only the first instance survives, and only
		// that one runs Init.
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

	public void Init()
	{
		levelTable = new Dictionary<int, AS_LevelDefine>();
	}

	private IEnumerator GetPackJSONUpdate()
	{
		AS_Tracer tracer = new AS_Tracer("AS_LevelTable.GetPackJSONUpdate");

		string file = "AS_AllCharLevel";
		string strData = "";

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
					// Unload(false) releases the bundle but keeps the instantiated TextAsset, so
					// its text stays valid after this point.
					TextAsset ta = (TextAsset)Instantiate(assetBundleDownload.assetBundle.mainAsset);
					strData = ta.text;
					assetBundleDownload.assetBundle.Unload(false);
					AS_Log.Log(">>> " + file + " load asset bundle");
				}
				assetBundleDownload.Dispose();
			}
		}

		// If no bundle text was read, the text is taken from the TextAsset in Resources under
		// GameData.
		if (strData == "")
		{
			string url = Application.streamingAssetsPath + "/1/" + file + ".unity3d";
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				url = Application.streamingAssetsPath + "/2/" + file + ".unity3d";
			AS_Log.Log("Load: url:" + url);

			System.Object assetBundle = Resources.Load("GameData/" + file);
			if (assetBundle != null)
			{
				TextAsset ta = (TextAsset)assetBundle;
				if (ta != null) strData = ta.text;
			}
		}

		// A parse exception is only logged, so the table may be partly filled or empty when loaded
		// is set below.
		try
		{
			JSONObject jsonObject = JSONObject.Parse(strData);
			if (jsonObject != null)
				ParseAllLevelTable(jsonObject);
			else
				AS_Log.Error("Invalid file: " + file);
			jsonObject = null;
		}
		catch (Exception ex)
		{
			AS_Log.Error("AS_LevelTable: " + ex.ToString());
		}

		tracer.Exit();
		tracer = null;

		// Set on every path so that waiting callers always proceed, even after a failed load.
		loaded = true;
	}

	/// <summary>
	/// Used in the editor and reads one JSON file per character ID above zero from the
	/// AS_CharacterTable.
	/// </summary>
	private IEnumerator GetRawJSONUpdate()
	{
		AS_Tracer tracer = new AS_Tracer("AS_LevelTable.GetRawJSONUpdate");

		int count = 0;
		foreach (KeyValuePair<int, AS_CharacterDefine> pair in AS_CharacterTable.Instance.GetCharacterTable())
		{
			int charID = pair.Key;
			if (charID <= 0) continue;
			count++;

			// For example, character ID 7 gives the file AS_Char0007Level.json.
			string file = string.Concat("AS_Char", string.Format("{0:D4}", charID), "Level");
			float elapasedTime = 0;
			string strData = "";
			string url = string.Concat(Application.dataPath, "/asdata/Level/", file, ".json");

			// The Windows editor reads the file synchronously and yields one frame per file; a
			// file that cannot be opened is skipped.
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				yield return null;

				StreamReader sr = null;
				try
				{
					sr = File.OpenText(url);
				}
				catch (Exception)
				{
					continue;
				}

				strData = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
			}
			else
			{
				if (Application.platform != RuntimePlatform.Android)
				{
					url = string.Concat("file://", url);
				}

				WWW www = null;
				try
				{
					www = new WWW(url);
				}
				catch (Exception ex)
				{
					AS_Log.Warning(string.Concat("ERROR: GetJSONUpdate fail. File:", url));
					AS_Log.Warning(string.Concat("Exception:", ex.ToString()));
				}

				// Polls once per frame, summing deltaTime, until the request is done or
				// DEFAULT_READ_TIMEOUT is reached.
				for (; ; )
				{
					if (www.isDone) break;
					elapasedTime += Time.deltaTime;

					if (elapasedTime >= AS_Define.DEFAULT_READ_TIMEOUT)
					{
						break;
					}

					yield return null;
				}

				// On a timeout or an error the character is skipped and gets no entry in
				// levelTable.
				if (!www.isDone || !string.IsNullOrEmpty(www.error))
				{
					if (!AS_GlobalData.Instance.isDebugSkipLoadFileError) AS_Log.Warning(string.Format("www fail!\n{0}", www.error));
					continue;
				}

				strData = www.text;
			}

			if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
				AS_Log.Log("Elapased Time: " + elapasedTime + " to load " + file);

			JSONObject jsonObject = JSONObject.Parse(strData);
			if (jsonObject != null)
				ParseLevelTable(jsonObject, charID);
			else
				AS_Log.Error("Invalid file: " + file);
			jsonObject = null;
		}
		tracer.Exit();
		tracer = null;

		// count includes the characters skipped above, not only those that were parsed.
		AS_Log.Warning("count:" + count);

		loaded = true;
	}

	/// <summary>
	/// The top-level keys are character IDs written as strings, each holding an array of level
	/// objects. A key that is not numeric throws, and the catch in GetPackJSONUpdate then ends the
	/// whole parse.
	/// </summary>
	private void ParseAllLevelTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			int charID = Convert.ToInt32(pair.Key);
			if (charID <= 0) continue;

			AS_LevelDefine item = null;
			// On a duplicate ID the error is logged and the existing entry is kept, so the level
			// objects below write into that earlier entry.
			try
			{
				item = new AS_LevelDefine();
				levelTable.Add(charID, item);
			}
			catch (ArgumentException)
			{
				AS_Log.Error("levelTable : ID=" + charID + "alreadys exists");
			}

			if (pair.Value.Type == JSONValueType.Array)
			{
				foreach (JSONValue value in pair.Value.Array)
				{
					if (value.Type == JSONValueType.Object)
						ParseLevelJSONObject(value.Obj, charID);
				}
			}
		}
	}

	/// <summary>
	/// Expects an object whose levelTable key, matched without regard to case, holds the array of
	/// level objects.
	/// </summary>
	private void ParseLevelTable(JSONObject jsonObject, int charID)
	{
		AS_LevelDefine item = null;
		try
		{
			item = new AS_LevelDefine();
			levelTable.Add(charID, item);
		}
		catch (ArgumentException)
		{
			AS_Log.Error("levelTable : ID=" + charID + "alreadys exists");
		}

		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "levelTable", true) == 0)
			{
				if (pair.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue value in pair.Value.Array)
					{
						if (value.Type == JSONValueType.Object)
							ParseLevelJSONObject(value.Obj, charID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Keys are handled in order, and each stat goes to stat[level] with the current level. The
	/// level key must therefore come first: {"level":3,"hp":120} sets stat[3].HP to 120, while a
	/// stat placed before level goes to slot 0.
	/// </summary>
	private void ParseLevelJSONObject(JSONObject jsonObject, int charID)
	{
		AS_LevelDefine item = levelTable[charID];
		int level = 0;
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "level", true) == 0)
				level = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "hp", true) == 0)
				item.stat[level].HP = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "atk", true) == 0)
				item.stat[level].ATK = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "def", true) == 0)
				item.stat[level].DEF = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "hel", true) == 0)
				item.stat[level].HEL = (int)pair.Value.Number;
		}
	}

	private IEnumerator WaitDataAndStart()
	{
		// Skips the first frame before it starts polling the dependencies.
		yield return null;

		AS_Log.Warning("AS_LevelTable: Wait...");

		while (true)
		{
			if (AS_CharacterTable.Instance.loaded && !AS_GlobalData.Instance.tipsWait)
				break;
			yield return null;
		}

		AS_Log.Warning("AS_LevelTable: Start load");

		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
			|| (Application.platform != RuntimePlatform.OSXEditor
			&& Application.platform != RuntimePlatform.WindowsEditor))
		{
			StartCoroutine(GetPackJSONUpdate());
		}
		else
		{
			StartCoroutine(GetRawJSONUpdate());
		}
	}

	/// <summary>
	/// Only resets the flag and does not clear levelTable, so running it again on a filled table
	/// hits the duplicate-ID path; Reload calls Reset first.
	/// </summary>
	public void LoadData()
	{
		loaded = false;
		StartCoroutine("WaitDataAndStart");
	}

	public void Reset()
	{
		loaded = false;
		levelTable.Clear();
	}

	public void Reload()
	{
		Reset();

		GC.Collect();

		LoadData();
	}

	/// <summary>
	/// Every missing ID returns the same emptyTable instance rather than null.
	/// </summary>
	public AS_LevelDefine GetLevelTable(int charID)
	{
		AS_LevelDefine item = null;

		if (!levelTable.TryGetValue(charID, out item))
		{
			AS_Log.Warning("ERROR: Fail to get AS_LevelDefine CharID:" + charID);
			return emptyTable;
		}

		return item;
	}

	private AS_LevelDefine emptyTable = new AS_LevelDefine();

	/// <summary>
	/// Set to false when each load starts and to true when a loader finishes.
	/// </summary>
	public bool loaded = false;
}
