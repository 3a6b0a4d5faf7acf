/*
 * Singleton component that loads shop banner definitions from a JSON file under the persistent
 * data path. Awake keeps the first instance alive across scene loads and starts loading; any later
 * copy destroys its own game object. The GetJSONUpdate coroutine reads the text, stores its MD5,
 * and parses the "Shop" array into BannerList. Callers poll loaded and notExist. A failed read
 * sets notExist and leaves loaded false. loaded becomes true once reading succeeds, even if
 * parsing then throws.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using System;
using UnityEngine;

public class AS_ShopBannerDefine : MonoBehaviour
{
	public bool loaded = false;
	public bool notExist = false;
	/// <summary>
	/// MD5 of the raw file text, computed before parsing, so it is set even when the JSON is
	/// invalid.
	/// </summary>
	public string md5 = "";
	
	public AS_BannerDefine Banner = new AS_BannerDefine();
	public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();

	private const string FILENAME = "/Data/AS_ShopBannerDefine.json";
	public string BannerTitle;
	public string BannerImage;

	public static AS_ShopBannerDefine instance;
	
	void Awake()
	{
		// Only the first instance registers and loads.
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			LoadData();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void LoadData()
	{
		// Flags are reset before starting the coroutine so pollers see the state of this load, not
		// a previous one.
		loaded = false;
		notExist = false;
		StartCoroutine(GetJSONUpdate());
	}

	private IEnumerator GetJSONUpdate()
	{
		string url = Application.persistentDataPath + FILENAME;

		string jsontxt = "";

		// In the Windows editor the file is read directly with file IO after waiting one frame.
		if ( Application.platform == RuntimePlatform.WindowsEditor ) {
			// Wait for next frame
			yield return null;

			StreamReader file = null;

			try {
				file = File.OpenText (url);
			} catch (Exception ex) {
				AS_Log.Error("ERROR: Data parsing error. File:" + url);
				AS_Log.Error("Exception:" + ex.ToString());
				// A missing or unreadable file sets notExist and ends the coroutine with loaded
				// still false.
				notExist = true;
				yield break;
			}
			jsontxt = file.ReadToEnd ();
			file.Close ();
			file.Dispose ();
		}
		else {
			url = "file://"+url;
			WWW www = new WWW(url);

			float elapsedTime = 0.0f;

			// Wait timer or until read done.
			while(!www.isDone) {
				elapsedTime += Time.deltaTime;
				// Frame times are summed, so the timeout is measured in seconds of game time.
				if( elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT ) break;
				yield return null;
			}

			// Covers both a timeout, where isDone is still false, and a reported error.
			if(!www.isDone || !string.IsNullOrEmpty(www.error)) {
				AS_Log.Log("Error or time out : "+www.error);
				notExist = true;
				yield break;
			}

			jsontxt = www.text;
		}

		// calc md5
		md5 = AS_Define.CalculateMD5 (jsontxt);

		// Parse errors are logged and swallowed, so BannerList may hold only the entries read
		// before the failure.
		try {
			// parse json
			JSONObject jsonObj = JSONObject.Parse(jsontxt);
			// parse banner data
			ParseBannerJSONObject(jsonObj);
		} catch (Exception ex) {
			AS_Log.Error("ERROR: AS_ShopBanner:" + ex.ToString());
		}

		loaded = true;
	}

	public void ParseBannerJSONObject(JSONObject JObj )
	{
		JSONValue jsonValue;

		// banner
		jsonValue = JObj.GetValue("Shop");
		
		// Cleared before refilling; if "Shop" is not an array, the list ends empty.
		BannerList.Clear ();
		
		if( jsonValue.Type == JSONValueType.Array ) {
			IEnumerator<JSONValue> ie = jsonValue.Array.GetEnumerator();
			while (ie.MoveNext()) {
				AS_BannerDefine data = new AS_BannerDefine();
				// Each array element is read as an object; keys are matched case-insensitively.
				foreach (KeyValuePair<string, JSONValue> pair in ie.Current.Obj)
				{
					// A separate if, not part of the chain below; a "type" key matches none of the
					// later branches anyway.
					if (string.Compare(pair.Key, "type", true) == 0)
					{
						data.Type = (AS_BannerDefine.BANNER_TYPE)((int)pair.Value.Number);
					}
					
					if( string.Compare(pair.Key, "title", true) == 0 )
					{
						data.title = pair.Value.Str;
					}
					else if( string.Compare(pair.Key, "name", true) == 0 )
					{
						data.name = pair.Value.Str;
					}
					else if (string.Compare(pair.Key, "nameEN", true) == 0)
					{
						// Localized names override name only for the matching language. Keys apply
						// in reply order, so a later "name" key would overwrite an earlier
						// "nameEN".
						if (AS_ProjectSetting.Instance.localization == AS_Localization.English)
							data.name = pair.Value.Str;
					}
					else if (string.Compare(pair.Key, "nameJP", true) == 0)
					{
						if (AS_ProjectSetting.Instance.localization == AS_Localization.Japanese)
							data.name = pair.Value.Str;
					}
					else if( string.Compare(pair.Key, "value", true) == 0 )
					{
						// A numeric value fills value and clears valueStr; a string value fills
						// valueStr and sets value to 0.
						data.value = (pair.Value.Type == JSONValueType.Number ? (int)pair.Value.Number : 0);
						data.valueStr = (pair.Value.Type == JSONValueType.String ? pair.Value.Str : "");
					}
					else if( string.Compare(pair.Key, "startTime", true) == 0 )
					{
						data.startTime = pair.Value.Str;
					}
					else if( string.Compare(pair.Key, "endTime", true) == 0 )
					{
						data.endTime = pair.Value.Str;
					}
				}
				BannerList.Add (data);
			}
		}
	}
}
