/*
 * Loads banner definitions from a JSON file under the persistent data path into BannerList, kept
 * in one instance that survives scene loads. Awake starts a coroutine that reads the file, stores
 * an MD5 of the text in md5, and turns each entry of the "Banner" array into an AS_BannerDefine
 * through ParseBannerJSONObject. Callers poll loaded and notExist. A read failure sets notExist
 * and leaves loaded false. Once the text is read, loaded always ends true, even when parsing
 * fails.
 */
using UnityEngine;
using System.IO;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Banner table
/// </summary>
public class AS_BannerTable :MonoBehaviour
{
	private const string FILENAME = "/Data/AS_BannerDefine.json";
	
	public static AS_BannerTable instance;
	
	/// <summary>
	/// The first instance becomes the singleton and loads at once. Any later copy destroys its
	/// whole GameObject, not just this component.
	/// </summary>
	private void Awake ()
	{
		if (instance == null){
			instance = this;
			
			DontDestroyOnLoad(gameObject);
			
			//  (Json Parsing)
			LoadData();
		}else{
			Destroy(gameObject);
		}
	}

	/// <summary>
	///  (Json Parsing)
	/// </summary>
	public void LoadData(){
		// Resetting both flags here lets a repeated LoadData show "loading" again until the new
		// coroutine finishes.
		loaded = false;
		notExist = false;

		StartCoroutine(GetJSONUpdate());
	}

	/// <summary>
	///  Json  .
	/// </summary>
	IEnumerator GetJSONUpdate(){
		string filename = Application.persistentDataPath + FILENAME;
		string _string;

		if(Application.platform == RuntimePlatform.WindowsEditor){
			// The coroutine runs synchronously until its first yield, so this yield puts the file
			// read one frame after LoadData returns.
			yield return null;

			StreamReader sr = null;
			try {
				sr = File.OpenText (filename);
			} catch(System.Exception e){
				AS_Log.Error ("ERROR: Data parsing error. File:" + filename);
				AS_Log.Error ("Exception:" + e.ToString ());
				notExist = true;
				yield break;
			}
			
			_string = sr.ReadToEnd ();
			sr.Close ();
			sr.Dispose ();
		}else{
			filename = "file://" + filename;
			
			WWW www = new WWW(filename);
			
			//time out  
			float elapsedTime = 0.0f;
			
			// elapsedTime adds up frame deltas. At 60 fps it grows by about 0.0167 per frame, and
			// the wait stops once it passes DEFAULT_READ_TIMEOUT, even if the request is still
			// running.
			while(!www.isDone){
				elapsedTime += Time.deltaTime;
				if(elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) break;
				yield return null;
			}
			
			//www fail   
			if(www.isDone == false || string.IsNullOrEmpty(www.error) == false){
				notExist = true;
				yield break;
			}
			
			_string = www.text;
		}
		
		try{
			// The hash is taken from the raw text before parsing, so md5 is updated even if
			// parsing throws afterwards.
			md5 = AS_Define.CalculateMD5 (_string);
			JSONObject jsonObject = JSONObject.Parse(_string);
			
			if(jsonObject != null){
				JSONValue bannerValue = jsonObject.GetValue("Banner");
				// Clearing first makes a reload replace the list rather than append to it. If
				// "Banner" is not an array, the list stays empty.
				BannerList.Clear();
				
				if(bannerValue.Type == JSONValueType.Array){
					foreach(JSONValue jsonValue in bannerValue.Array){
						BannerList.Add(ParseBannerJSONObject(jsonValue ));						
					}
				}
			}else{
				notExist = true;
				AS_Log.Error ("ERROR: Fail to parse JSON file:" + filename);
			}
			
		}catch (System.Exception e){
			// Exceptions are only logged here and do not set notExist. The finally block still
			// marks the data as loaded.
			AS_Log.Error ("ERROR: Data parsing error. File:" + FILENAME);
			AS_Log.Error ("Exception:" + e.ToString ());
		}finally{
			loaded = true;
		}
	}
	
	/// <summary>
	/// Builds one banner from an object's keys, matched case-insensitively. Unknown keys are
	/// ignored, and week defaults to -1 when absent.
	/// </summary>
	public static AS_BannerDefine ParseBannerJSONObject(JSONValue jValue){
		AS_BannerDefine bd = new AS_BannerDefine();
		bd.week = -1;
		bd.weeklyRepeat = new AS_WeeklyRepeatInfo();
		// In English, imageValid starts false and becomes true only if the entry has a "nameEN"
		// key.
		if( AS_ProjectSetting.Instance.localization == AS_Localization.English)
		{
			bd.imageValid = false;
		}
		else
		{
			bd.imageValid = true;
		}
		// Keys are applied in file order, so a later key wins. For example, in English
		// {"nameEN":"A","name":"B"} leaves name as "B".
		foreach (var data in jValue.Obj){
			
			if(string.Compare(data.Key, "type", true) == 0){
				bd.Type = (AS_BannerDefine.BANNER_TYPE)data.Value.Number;
			}
			else if(string.Compare(data.Key, "title", true) == 0){
				bd.title = data.Value.Str;
			}else if(string.Compare(data.Key, "name", true) == 0){
				bd.name = data.Value.Str;
			}else if(string.Compare(data.Key, "nameEN", true) == 0){		// 20170130 Notice     EN/JP 
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
				{
					bd.name = data.Value.Str;
					bd.imageValid = true;
				}
			}else if(string.Compare(data.Key, "nameJP", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.Japanese )
				{
					bd.name = data.Value.Str;
					bd.imageValid = true;
				}
			}else if(string.Compare(data.Key, "value", true) == 0){
				// A number fills value and clears valueStr, and a string does the reverse. So 5
				// gives value 5 and valueStr "", while "x" gives 0 and "x".
				bd.value = (data.Value.Type == JSONValueType.Number)? (int)data.Value.Number : 0;
				bd.valueStr = (data.Value.Type == JSONValueType.String)? data.Value.Str : "";
			}else if(string.Compare(data.Key, "valueEN", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
				{
					bd.value = (data.Value.Type == JSONValueType.Number) ? (int)data.Value.Number : 0;
					bd.valueStr = (data.Value.Type == JSONValueType.String) ? data.Value.Str : "";
				}
			}else if(string.Compare(data.Key, "startTime", true) == 0){
				bd.startTime = data.Value.Str;
			}else if(string.Compare(data.Key, "endTime", true) == 0){
				bd.endTime = data.Value.Str;
			}else if(string.Compare(data.Key, "displayTime", true) == 0){
				bd.displayTime = (data.Value.Number == 0) ? false : true;
			}else if(string.Compare(data.Key, "week", true) == 0){
				bd.week = (int)data.Value.Number;
			}else if(string.Compare(data.Key, "weeklyRepeat", true) == 0){
				string repeatInfo = data.Value.Str;
				// The log uses title, which is set only if "title" appeared earlier in the entry.
				if(!bd.weeklyRepeat.Assign(repeatInfo))
					Debug.LogError("Failed to parse weekly repeat detail : Banner[" + bd.title + "]");
			}else if(string.Compare(data.Key, "platform", true) == 0){
				bd.platform = (int)data.Value.Number;
			}
			
		}// foreach line of table
		return bd;
	}
	
	public bool loaded = false;
	public bool notExist = false;

	// Json string
	public string md5 = "";
	// Banner Container 
	public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();
}
