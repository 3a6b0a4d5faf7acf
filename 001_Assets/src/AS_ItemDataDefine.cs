/*
 * Loads item definitions into a persistent singleton component and serves them by ID. Awake keeps
 * the first instance alive across scenes and destroys later copies; Start calls LoadData, which
 * clears the table and starts a coroutine. The coroutine may take the JSON text from an asset
 * bundle under the persistent data path, otherwise from the JSON file in streaming assets, then
 * turns each entry of the "item" array into an AS_ItemDefine keyed by ID. The loaded flag is false
 * during loading and becomes true when the coroutine reaches its end, even after a caught parse
 * error; the early exits on read failure leave it false.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class AS_ItemDataDefine : MonoBehaviour {

	private static AS_ItemDataDefine instance;

	/// <summary>
	/// Base name shared by the bundle (GameData/NAME.unity3d) and the fallback JSON
	/// (Data/NAME.json).
	/// </summary>
	private readonly string NAME = "AS_ItemDefine";
	public bool loaded = false;

	public Dictionary<int, AS_ItemDefine> itemList;

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
			// Init runs only for the surviving instance, so itemList exists before Start calls
			// LoadData.
			Init();
		} else {
			Destroy(gameObject);
		}
	}

	public static AS_ItemDataDefine GetInstance() {
		return instance;
	}

	private void Init() {
		itemList = new Dictionary<int, AS_ItemDefine>();
	}

	// Use this for initialization
	void Start () {
		LoadData();
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Reset() {
		itemList.Clear();
		loaded = false;
	}

	/// <summary>
	/// GC.Collect runs after the table is cleared so the old items can be reclaimed before the new
	/// ones are built.
	/// </summary>
	public void Reload() {
		Reset();
		GC.Collect();
		LoadData();
	}
	
	public void LoadData() {
		Reset();
		// Loading is asynchronous: itemList fills when the coroutine finishes, not when LoadData
		// returns.
		StartCoroutine(GetJSONUpdate());
	}
	
	IEnumerator GetJSONUpdate() {
		float fTimer = 0f;

		// read file from AssetBundle
		string strData = "";
		// The bundle is tried only when the checker returns false for the bundle path, and the
		// code is not in the Windows or OSX editor with isDebugEditorDownloadAssetBundle off;
		// otherwise strData stays empty and the JSON fallback is used.
		if (!(AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/GameData/" + NAME + ".unity3d") ||
		    (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle == false &&
		    (Application.platform == RuntimePlatform.WindowsEditor ||
		     Application.platform == RuntimePlatform.OSXEditor)))) {
			string strBundleFilePath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if (File.Exists(strBundleFilePath)) {
				strBundleFilePath = "file://" + strBundleFilePath;
				WWW www = new WWW(strBundleFilePath);
				yield return www;

				if (www.assetBundle != null) {
					// The main asset is instantiated so its text survives Unload(false), which
					// frees the bundle but keeps loaded objects.
					TextAsset textAsset = Instantiate(www.assetBundle.mainAsset) as TextAsset;
					
					strData = textAsset.text;
					www.assetBundle.Unload(false);

					AS_Log.Log(">>> " + NAME + " load asset bundle");
				}
				www.Dispose();
			}
		}

		// Empty text means no bundle was read, so the JSON file in streaming assets is used.
		if(strData == "") {
			string strFilePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			if(Application.platform == RuntimePlatform.WindowsEditor) {    
				yield return null;
				StreamReader request;
				try {
					request = File.OpenText(strFilePath);
				}
				catch(Exception ex) {
					AS_Log.Error("ERROR: Data parsing error. File:" + strFilePath);
					AS_Log.Error("Exception:" + ex.ToString());
					// An unreadable file ends the coroutine here, so loaded stays false.
					yield break;
				}
				strData = request.ReadToEnd();
				request.Close();
				request.Dispose();											
			} else {
				if(Application.platform != RuntimePlatform.Android)
					strFilePath = "file://" + strFilePath;
				WWW www = new WWW(strFilePath);
				// Polls once per frame, adding deltaTime; once the total passes
				// DEFAULT_READ_TIMEOUT the loop stops, isDone is still false and the request is
				// treated as failed.
				while(!www.isDone) {
					fTimer += Time.deltaTime;
					if(fTimer > AS_Define.DEFAULT_READ_TIMEOUT) break;
					yield return null;
				}

				if (www.isDone && string.IsNullOrEmpty(www.error)) {
					strData = www.text;
				}
				else {
					AS_Log.Log("Error or time out : " + www.error);
					yield break;
				}
			}
		}

		try {
			JSONObject jsonObject = JSONObject.Parse(strData);			if(null == jsonObject)
			    AS_Log.Error("Invalid file: " + NAME);
			// Only the "item" key is read; if it is not an array nothing is added, yet loaded
			// still becomes true.
			JSONValue jsonValue = jsonObject.GetValue("item");
			if(jsonValue.Type == JSONValueType.Array) {
				AS_Log.Log("item list Length " + jsonValue.Array.Length);
				foreach(JSONValue data in jsonValue.Array) {
					AS_ItemDefine item = new AS_ItemDefine();
					foreach(KeyValuePair<string, JSONValue> kv in data.Obj) {
						// Keys match case-insensitively and unknown keys are ignored; the int cast
						// truncates numbers, so 12.9 becomes 12.
						if (String.Compare(kv.Key, "id", true) == 0) item.ID = (int)kv.Value.Number;
						else if (String.Compare(kv.Key, "name", true) == 0) item.name = kv.Value.Str;
						else if (String.Compare(kv.Key, "icon", true) == 0) item.icon = (int)kv.Value.Number;
						else if (String.Compare(kv.Key, "des", true) == 0) item.des = kv.Value.Str;
						else if (String.Compare(kv.Key, "maxOwn", true) == 0) item.maxOwn = (int)kv.Value.Number;
						else if (String.Compare(kv.Key, "maxCarry", true) == 0) item.maxCarry = (int)kv.Value.Number;
						else if (String.Compare(kv.Key, "sellPrice", true) == 0) item.sellPrice = (int)kv.Value.Number;
						else if (String.Compare(kv.Key, "type", true) == 0) {
							// An unrecognised type string leaves the constructor default HEAL.
							if (String.Compare(kv.Value.Str, "attack", true) == 0) item.skillType = AS_SkillType.ATTACK;
							else if (String.Compare(kv.Value.Str, "heal", true) == 0) item.skillType = AS_SkillType.HEAL;
							else if (String.Compare(kv.Value.Str, "support", true) == 0) item.skillType = AS_SkillType.SUPPORT;
							else if (String.Compare(kv.Value.Str, "leader", true) == 0) item.skillType = AS_SkillType.LEADER;
							else if (String.Compare(kv.Value.Str, "terrain", true) == 0) item.skillType = AS_SkillType.TERRAIN;
						}
						else if (String.Compare(kv.Key, "target", true) == 0) {
							// An unrecognised target string leaves targetType unchanged.
							if (String.Compare(kv.Value.Str, "self", true) == 0) item.targetType = AS_SkillTargetType.SELF;
							else if (String.Compare(kv.Value.Str, "ally", true) == 0) item.targetType = AS_SkillTargetType.ALLY;
							else if (String.Compare(kv.Value.Str, "team", true) == 0) item.targetType = AS_SkillTargetType.TEAM;
							else if (String.Compare(kv.Value.Str, "enemy", true) == 0) item.targetType = AS_SkillTargetType.ENEMY;
							else if (String.Compare(kv.Value.Str, "allEnemy", true) == 0) item.targetType = AS_SkillTargetType.ALL_ENEMY;
							else if (String.Compare(kv.Value.Str, "teamExcludeSelf", true) == 0) item.targetType = AS_SkillTargetType.TEAM_EXCLUDE_SELF;
						}
						else if (String.Compare(kv.Key, "condition", true) == 0) {
							// Every "condition" object adds to targetCondition, where all must
							// pass.
							AS_SkillCondition.ParseConditionJSONObject(item.targetCondition, kv.Value.Obj);
						}
						else if (String.Compare(kv.Key, "conditionOr", true) == 0) {
							// Each object in "conditionOr" adds to targetOrCondition, where any
							// one passing is enough; non-object elements are skipped.
							if (kv.Value.Type == JSONValueType.Array) {
								foreach(JSONValue sub in kv.Value.Array) {
									if (sub.Type == JSONValueType.Object) {
										AS_SkillCondition.ParseConditionJSONObject(item.targetOrCondition, sub.Obj);
									}
								}
							}
						}
						else if (String.Compare(kv.Key, "modifier", true) == 0) {
							// "modifier" accepts an array of objects or a single object; anything
							// else is logged and skipped.
							if (kv.Value.Type == JSONValueType.Array) {
								foreach(JSONValue sub in kv.Value.Array) {
									if (sub.Type == JSONValueType.Object) {
										AS_Modifier.ParseModifierJSONObject(item, sub.Obj);
									}
								}
							} else if (kv.Value.Type == JSONValueType.Object) {
								AS_Modifier.ParseModifierJSONObject(item, kv.Value.Obj);
							} else {
								AS_Log.Error("ERROR modifier define");
							}
						}
						else if (String.Compare(kv.Key, "turn", true) == 0) {
							// Sets TURN apply type; if an "apply" key is processed after this one,
							// it overrides that choice.
							item.SetMaxTurn((int)kv.Value.Number);
							item.applyType = AS_SkillApplyType.TURN;
						}
						else if (String.Compare(kv.Key, "apply", true) == 0) {
							// Only "once" and "turn" are recognised; any other value, including a
							// misspelling, yields FOREVER.
							if (String.Compare(kv.Value.Str, "once", true) == 0) item.applyType = AS_SkillApplyType.ONCE;
							else if (String.Compare(kv.Value.Str, "turn", true) == 0) item.applyType = AS_SkillApplyType.TURN;
							else item.applyType = AS_SkillApplyType.FOREVER;
						}
					}
					// With duplicate IDs the first item is kept and an error is logged; an entry
					// with no id key keeps the item's starting ID.
					if (!itemList.ContainsKey(item.ID))
					{
						itemList.Add(item.ID, item);
					}
					else
					{
						AS_Log.Error("itemList Add ItemID " + item.ID);
					}
				}
			}
		}
		catch(Exception e) {
			// An exception stops parsing at that entry; items already added stay in the table.
			AS_Log.Error("itemDataDefine " + e.ToString());
		}

        loaded = true;
	}

	/// <summary>
	/// Returns null and logs when the ID is absent, which includes any call before loading
	/// finishes.
	/// </summary>
	public AS_ItemDefine Find(int id) {
		AS_ItemDefine v = null;
		if (!itemList.TryGetValue(id, out v)) {			AS_Log.Log("item " + id + " not find !");		}
		return v;
	}
}
