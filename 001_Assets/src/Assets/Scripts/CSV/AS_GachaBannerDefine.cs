using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Gacha banner table
/// </summary>
public class AS_GachaBannerDefine :MonoBehaviour
{
	private const string FILENAME = "/Data/AS_GachaBannerDefine.json";
	
	public static AS_GachaBannerDefine instance;

	public string BannerTitle;
	public string BannerImage;
	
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
		// Both flags are reset so callers see loading again after a repeated call.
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
			// This yield delays the synchronous editor read by one frame after LoadData returns.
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
			
			while(!www.isDone){
				elapsedTime += Time.deltaTime;
				// The timer sums frame deltas, so a slow frame uses up the timeout faster.
				if(elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) break;
				yield return null;
			}
			
			//www fail   
			if(www.isDone == false || string.IsNullOrEmpty(www.error) == false){
				AS_Log.Log("Error or time out : " + www.error);
				notExist = true;
				yield break;
			}
			
			_string = www.text;
		}
		
		try{
			// The hash covers the raw text, so it changes whenever the file content changes, even
			// if parsing fails.
			md5 = AS_Define.CalculateMD5 (_string);
			
			JSONObject jsonObject = JSONObject.Parse(_string);
			// A null parse result makes GetValue throw inside the call. The exception is logged
			// below and notExist stays false.
			ParseBannerJSONObject(jsonObject);
			
		}catch (System.Exception e){
			AS_Log.Error("Error AS_GachaBannerDefine: "+e.ToString());
		}finally{
			loaded = true;
		}
	}
	
	/// <summary>
	/// Each array entry becomes an AS_BannerDefine matched by case-insensitive keys. Only type,
	/// title, name, the localized names, value and the two times are read. "nameEN" and "nameJP"
	/// replace name only for the matching localization.
	/// </summary>
	public void ParseBannerJSONObject(JSONObject JObj){
		JSONValue bannerValue = JObj.GetValue("Gacha");
		BannerList.Clear();
		
		if(bannerValue.Type == JSONValueType.Array){
			foreach(JSONValue jsonValue in bannerValue.Array){
				AS_BannerDefine bd = new AS_BannerDefine();
				foreach (var data in jsonValue.Obj){
					
					// "type" sits outside the else-if chain, but since it matches none of the
					// later keys, the chain does nothing for it.
					if(string.Compare(data.Key, "type", true) == 0){
						bd.Type = (AS_BannerDefine.BANNER_TYPE)data.Value.Number;
					}
					if(string.Compare(data.Key, "title", true) == 0){
						bd.title = data.Value.Str;
					}else if(string.Compare(data.Key, "name", true) == 0){
						bd.name = data.Value.Str;
					}else if(string.Compare(data.Key, "nameEN", true) == 0){
						if( AS_ProjectSetting.Instance.localization == AS_Localization.English ) bd.name = data.Value.Str;
					}else if(string.Compare(data.Key, "nameJP", true) == 0){
						if( AS_ProjectSetting.Instance.localization == AS_Localization.Japanese ) bd.name = data.Value.Str;
					}else if(string.Compare(data.Key, "value", true) == 0){
						bd.value = (data.Value.Type == JSONValueType.Number)? (int)data.Value.Number : 0;
						bd.valueStr = (data.Value.Type == JSONValueType.String)? data.Value.Str : "";
					}else if(string.Compare(data.Key, "startTime", true) == 0){
						bd.startTime = data.Value.Str;
					}else if(string.Compare(data.Key, "endTime", true) == 0){
						bd.endTime = data.Value.Str;
					}
				}// foreach line of table
				// An entry is added even when none of its keys matched, keeping AS_BannerDefine's
				// defaults.
				BannerList.Add(bd);
			}
		}
	}
	
	public bool loaded = false;
	public bool notExist = false;
	public string md5 = "";
	// Banner  
	public AS_BannerDefine Banner = new AS_BannerDefine();
	
	// Banner Container 
	public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();
}
