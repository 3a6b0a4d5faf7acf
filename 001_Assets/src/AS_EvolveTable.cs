/*
 * Loads the evolve table into a map from each base character to its numbered evolve paths, then
 * answers lookups on it. Start calls LoadData, which clears the map and runs GetJSONUpdate as a
 * coroutine. That coroutine reads the JSON from a downloaded asset bundle when one is used, or
 * else from Resources, and sets loaded only once parsing has ended. Until loaded is true, Find,
 * FindByStuff and Exist see an empty or partial map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;

// one evolve path of a character: the character it becomes and the (up to 5) characters it uses up
public class AS_EvolveDefine
{
	public int id = 0;
	public int[] stuff = new int[5];
};

public class AS_EvolveTable : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake, which survives scene loads; any later copy destroys its
	/// own GameObject.
	/// </summary>
	public static AS_EvolveTable instance;
	private readonly string NAME = "AS_EvolveDefine";

	public bool loaded = false;
	// base charID -> path -> define
	private Dictionary<int, Dictionary<int, AS_EvolveDefine>> evolveMap = new Dictionary<int, Dictionary<int, AS_EvolveDefine>>();

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void Start()
	{
		LoadData();
	}

	public void LoadData()
	{
		loaded = false;
		evolveMap.Clear();
		StartCoroutine(GetJSONUpdate());
	}

	IEnumerator GetJSONUpdate()
	{
		string json = "";

		// The bundle is tried only when CheckFile reports false and either the debug flag asks for
		// bundles or the game is not running in the Unity editor; otherwise json stays empty and
		// the Resources copy is read below.
		if (!AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") && (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == true || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)))
		{
			string filepath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if (File.Exists(filepath))
			{
				WWW www = new WWW("file://" + filepath);
				yield return www;

				if (www.assetBundle != null)
				{
					TextAsset loadedObj = (TextAsset)GameObject.Instantiate(www.assetBundle.mainAsset);
					json = loadedObj.text;
					www.assetBundle.Unload(false);
					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				www.Dispose();
			}
		}

		if (json == "")
		{
			TextAsset ta = (TextAsset)Resources.Load("GameData/" + NAME);
			if (ta != null) json = ta.text;
		}

		// { "evolve": [ { "charID": base, "path": 1.., "id": result, "stuff": [charID x5] }, ... ] }
		try
		{
			JSONObject obj = JSONObject.Parse(json);
			if (obj != null)
			{
				JSONValue valueArray = obj.GetValue("evolve");
				if (valueArray != null && valueArray.Type == JSONValueType.Array)
				{
					foreach (JSONValue item in valueArray.Array)
					{
						AS_EvolveDefine temp = new AS_EvolveDefine();
						// An entry without charID is filed under 0, and one without path under
						// path 1.
						int charID = 0;
						int path = 1;
						foreach (KeyValuePair<string, JSONValue> item2 in item.Obj)
						{
							if (string.Compare("charID", item2.Key, true) == 0)
								charID = (int)item2.Value.Number;
							else if (string.Compare("path", item2.Key, true) == 0)
								path = (int)item2.Value.Number;
							else if (string.Compare("id", item2.Key, true) == 0)
								temp.id = (int)item2.Value.Number;
							else if (string.Compare("stuff", item2.Key, true) == 0)
							{
								// At most five materials are read; extra ones are dropped, and
								// missing ones leave 0 in their slots.
								for (int i = 0; i < item2.Value.Array.Length && i < temp.stuff.Length; i++)
									temp.stuff[i] = (int)item2.Value.Array[i].Number;
							}
						}

						Dictionary<int, AS_EvolveDefine> paths;
						if (!evolveMap.TryGetValue(charID, out paths))
						{
							paths = new Dictionary<int, AS_EvolveDefine>();
							evolveMap.Add(charID, paths);
						}
						// A repeated charID and path pair keeps the last entry read.
						paths[path] = temp;
					}
				}
			}
			else
				AS_Log.Error("Invalid file: " + NAME);
		}
		catch (System.Exception e)
		{
			// An error partway through the array keeps the entries parsed before it, and loaded is
			// still set below.
			AS_Log.Error("ERROR: AS_EvolveTable:" + e.ToString());
		}

		loaded = true;
	}

	public AS_EvolveDefine Find(int charID, int path)
	{
		Dictionary<int, AS_EvolveDefine> paths;
		AS_EvolveDefine data = null;
		if (evolveMap.TryGetValue(charID, out paths))
			paths.TryGetValue(path, out data);
		return data;
	}

	// the evolves that use up this character
	public List<AS_EvolveDefine> FindByStuff(int charID)
	{
		List<AS_EvolveDefine> list = new List<AS_EvolveDefine>();
		foreach (Dictionary<int, AS_EvolveDefine> paths in evolveMap.Values)
		{
			foreach (AS_EvolveDefine def in paths.Values)
			{
				// Unused slots hold 0, so asking for charID 0 matches every define with fewer than
				// five materials.
				if (Array.IndexOf(def.stuff, charID) >= 0)
					list.Add(def);
			}
		}
		return list;
	}

	public bool Exist(int charID)
	{
		// Only base characters are keys, so a character that appears only as a result or a
		// material gives false.
		return evolveMap.ContainsKey(charID);
	}

	public void Reset()
	{
		evolveMap.Clear();
		loaded = false;
	}

	public void Reload()
	{
		Reset();
		System.GC.Collect();
		LoadData();
	}
};
