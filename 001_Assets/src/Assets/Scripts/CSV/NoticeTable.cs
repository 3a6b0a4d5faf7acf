/*
 * Fetches notices from a server and keeps a local JSON copy of them between runs.
 * AS_ClientGetNotice.Execute sends the request, and its ParseReply writes the parsed notices
 * straight into the shared AS_NoticeTable singleton, saving them to disk when the reply marks an
 * update. AS_NoticeTable is a persistent MonoBehaviour that reloads that file on Start through a
 * coroutine. Both the server reply and the file go through ParseNoticeJSONObject, which lets
 * language-specific keys override the base fields for the current localization.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System.IO;

//---------------------------------------------------
// Client for getting notices from the server
//---------------------------------------------------
public class AS_ClientGetNotice : AS_Client
{
	/// <summary>
	/// indicate that api execution result
	/// </summary>	
	public bool result;

	public string promptMsg = "";		// 서버에서 전달되는 메시지

	/// <summary>
	/// Nonzero means the reply carries a full notice list: the table is cleared, refilled from the
	/// reply and saved to disk.
	/// </summary>
	public int update;

	/// <summary>
	/// Execute request via CSVServerManager
	/// </summary>
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_notice.php";
		
		// result is reset so that a success from an earlier request cannot be read while this one
		// is still pending.
		isWaiting = true;
		result = false;

		BuildData();
		
		SendRequest_2();
	}

	/// <summary>
	/// Check the reply from the server
	/// </summary>
	/// <returns></returns>
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	/// <summary>
	/// Parsing the json reply 
	/// <param name="jsonObject">
	/// The parsed json object <see cref="JSONObject"/>
	/// </param>
	/// </summary>
	override protected bool ParseReply(JSONObject jsonObject)
	{
		// Keys are handled in the order the reply lists them, so the clear triggered by "update"
		// removes any notices from a "notice" key that came before it.
		foreach (var data in jsonObject) {
			if(string.Compare(data.Key, "result", true) == 0)
			{
				// Flags arrive as numbers, and any value that truncates to nonzero counts as true;
				// for example, 0.5 becomes 0, which is false.
				result = ((int) data.Value.Number != 0);
			}
			else if(string.Compare(data.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int) data.Value.Number != 0);
			}
			else if(string.Compare(data.Key, "versionFail", true) == 0)
			{
				versionFail = ((int) data.Value.Number != 0);
			}
			else if(string.Compare(data.Key, "promptMsg", true) == 0)
			{
				promptMsg =  data.Value.Str;

			}
			else if(string.Compare(data.Key, "UID", true) == 0)
			{
			
			}
			else if(string.Compare(data.Key, "update", true) == 0)
			{
				update = (int)data.Value.Number;
					
				if(update != 0)
					AS_NoticeTable.Instance.noticeMap.Clear();
			}
			else if(string.Compare(data.Key, "notice", true) == 0)
			{
				// A "notice" value that is not an array, or an entry that is not an object, is
				// skipped without error.
				if( data.Value.Type == JSONValueType.Array )
				{
					foreach( var value in data.Value.Array )
					{
						if( value.Type == JSONValueType.Object )
						{
							AS_Notice notice = new AS_Notice();
							AS_NoticeTable.Instance.ParseNoticeJSONObject(value.Obj, notice);
							AS_NoticeTable.Instance.noticeMap.Add(notice);
						}
					}
				}
			}
			
		}
		// When update is set, loaded is marked true because the list is already in memory, and the
		// file is rewritten so the next Start reads the same list.
		if( update != 0 ) {
			AS_NoticeTable.Instance.loaded = true;
			AS_NoticeTable.Instance.SaveData();
		}
		// A failed reply is exposed to table readers as notExist.
		AS_NoticeTable.Instance.notExist = !result;
		return result;
	}
}

public class AS_NoticeTable : MonoBehaviour
{
	readonly string FILENAME = "/Data/AS_NoticeTable.json";


	static AS_NoticeTable instance;
	/// <summary>
	/// Returns the scene's AS_NoticeTable if there is one, otherwise creates a GameObject named
	/// "NoticeTable" to host it.
	/// </summary>
	public static AS_NoticeTable Instance
	{
		get
		{
			if( instance == null )
			{
				instance = (AS_NoticeTable)FindObjectOfType(typeof(AS_NoticeTable));
				if(instance == null)
				{
					// If it is not attached, attach it to the new GameObject.
					GameObject obj = new GameObject();
					obj.name = "NoticeTable";
					instance = (AS_NoticeTable)obj.AddComponent(typeof(AS_NoticeTable));
				}
			}
			return instance;
		}
	}

	public string md5 = "";
	public bool loaded = false;
	public bool notExist = false;

	// All loaded notices
	public List<AS_Notice> noticeMap;
	
	void Awake () 
	{
		// A second copy destroys its whole GameObject, so only the first table survives scene
		// loads.
		if( instance != null && instance != this ) {
			Destroy(this.gameObject);
			return;
		}
		DontDestroyOnLoad(this.gameObject);
		
		instance = this;
		// noticeMap must exist before Start, because LoadData calls Reset, which clears the list.
		Init ();
	}

	void Start ()
	{
		LoadData();
	}

	void Init() 
	{
		noticeMap = new List<AS_Notice>();
	}

	
	/// <summary>
	/// Read JSON from the local data file.
	/// </summary>
	IEnumerator GetJSONUpdate(){
		string filename = Application.persistentDataPath + FILENAME;
		string _string;

		if(Application.platform == RuntimePlatform.WindowsEditor){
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
			
			// Elapsed time accumulates frame by frame; once it reaches DEFAULT_READ_TIMEOUT the
			// loop gives up and the check below treats the load as failed.
			while(!www.isDone){
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT) break;
				yield return null;
			}
			
			//www fail   
			if(www.isDone == false || string.IsNullOrEmpty(www.error) == false){
				AS_Log.Error(string.Format("www fail!\n{0}",www.error));
				AS_Log.Error ("ERROR: File not exist:" + filename);
				notExist = true;
				yield break;
			}
			
			_string = www.text;
			
			if( AS_GlobalData.Instance.isDebugShowLoadFileLog ) 
				AS_Log.Log("Elapased Time: " + elapsedTime + " to load: " + FILENAME);
		}
		
		try{

			// The hash is taken over the raw file text before parsing.
			md5 = AS_Define.CalculateMD5(_string);
			JSONObject jsonObject = JSONObject.Parse(_string);

			if(jsonObject != null){
				ParseNoticeTable(jsonObject);
			}else{
				notExist = true;
				AS_Log.Error ("ERROR: Fail to parse JSON file:" + filename);
			}

			jsonObject = null;

		}catch (System.Exception e){
			AS_Log.Error ("ERROR: Data parsing error. File:" + FILENAME);
			AS_Log.Error ("Exception:" + e.ToString ());
		}finally{
			// loaded becomes true after any parse attempt, whether it succeeded, found no object
			// or threw.
			loaded = true;
		}
	}
	

	void ParseNoticeTable(JSONObject jsonObject)
	{
		foreach(var data in jsonObject)
		{


			if(string.Compare(data.Key, "notice", true) == 0)
			{
				if( data.Value.Type == JSONValueType.Array )
				{
					foreach( var value in data.Value.Array )
					{
						if( value.Type == JSONValueType.Object )
						{
							AS_Notice notice = new AS_Notice();
							ParseNoticeJSONObject(value.Obj, notice);
							noticeMap.Add(notice);
						}
					}
				}
			}
		}
	}

	public void ParseNoticeJSONObject (JSONObject jsonObject, AS_Notice notice)
	{
		// Under English, both validity flags start false and turn true only if an EN key supplies
		// text or an image. Under other languages they keep their default of true.
		if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
		{
			notice.textValid = false;	// 영어나 일본어가 아니면 이 값을 이용해 text를 넣지 않도록
			notice.imageValid = false;
		}
		foreach(var data in jsonObject )
		{
			if(string.Compare(data.Key, "id", true) == 0)
			{
				notice.ID = (int)data.Value.Number;
			}
			else if(string.Compare(data.Key, "title", true) == 0)
			{
				notice.title = data.Value.Str;
			}else if(string.Compare(data.Key, "titleEN", true) == 0){		// 20170130 Notice 해외 언어 EN/JP 지원
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
				{
					notice.title = data.Value.Str;
					notice.textValid = true;
				}
			}else if(string.Compare(data.Key, "titleJP", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.Japanese )
				{
					notice.title = data.Value.Str;
					notice.textValid = true;
				}
			}
			else if(string.Compare(data.Key, "summary", true) == 0)
			{
				notice.summary = data.Value.Str;
			}else if(string.Compare(data.Key, "summaryEN", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
				{
					notice.summary = data.Value.Str;
					notice.textValid = true;
				}

			}else if(string.Compare(data.Key, "summaryJP", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.Japanese )
				{
					notice.summary = data.Value.Str;
					notice.textValid = true;
				}

			}			
			else if(string.Compare(data.Key, "image", true) == 0)
			{
				notice.image = data.Value.Str;
			}else if(string.Compare(data.Key, "imageEN", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
				{
					notice.image = data.Value.Str;
					notice.imageValid = true;
				}
			}else if(string.Compare(data.Key, "imageJP", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.Japanese )
				{
					notice.image = data.Value.Str;
					notice.imageValid = true;
				}
			}
			else if(string.Compare(data.Key, "content", true) == 0)
			{
				notice.content = data.Value.Str;
			}else if(string.Compare(data.Key, "contentEN", true) == 0){
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
				{
					notice.content = data.Value.Str;
					notice.textValid = true;
				}
			}
			else if(string.Compare(data.Key, "group", true) == 0)
			{
				notice.group = (int)data.Value.Number;
			}
			else if( string.Compare(data.Key, "new", true) == 0)
			{
				// Any positive number marks the notice as new.
				notice.IsNew = (data.Value.Number > 0);
			}
			else if(string.Compare(data.Key, "platform", true) == 0)
			{
				notice.platform = (int)data.Value.Number;
			}
			else if(string.Compare(data.Key, "startTime", true) == 0)
			{
				notice.startTime = data.Value.Str;
			}
			else if(string.Compare(data.Key, "week", true) == 0)
			{
				notice.week = (int)data.Value.Number;
			}
			else if(string.Compare(data.Key, "weeklyRepeat", true) == 0)
			{
				string repeatInfo = data.Value.Str;
				notice.weeklyRepeatStr = repeatInfo;
				// The raw string is kept even when Assign fails; the failure is only logged.
				if(!notice.weeklyRepeat.Assign(repeatInfo))
					Debug.LogError("Failed to parse weekly repeat detail : Notice[" + notice.title + "]");
			}
			else if(string.Compare(data.Key, "endTime", true) == 0)
			{
				notice.endTime = data.Value.Str;
			}
			else if(string.Compare(data.Key, "type", true) == 0)
			{
				notice.Type = (int)data.Value.Number;
			}
			else if(string.Compare(data.Key, "value", true) == 0)
			{
				// Only one of value or valueStr holds data: a number clears valueStr to "", and a
				// string sets value to 0.
				notice.value = ( data.Value.Type == JSONValueType.Number ) ? (int)data.Value.Number : 0;
				notice.valueStr = ( data.Value.Type == JSONValueType.String ) ? data.Value.Str : "";
			}
			else if(string.Compare(data.Key, "valueEN", true) == 0)
			{
				if( AS_ProjectSetting.Instance.localization == AS_Localization.English )
				{
					notice.value = ( data.Value.Type == JSONValueType.Number ) ? (int)data.Value.Number : 0;
					notice.valueStr = ( data.Value.Type == JSONValueType.String ) ? data.Value.Str : "";
				}
			}
			else if(string.Compare(data.Key, "valueJP", true) == 0)
			{
				if( AS_ProjectSetting.Instance.localization == AS_Localization.Japanese )
				{
					notice.value = ( data.Value.Type == JSONValueType.Number ) ? (int)data.Value.Number : 0;
					notice.valueStr = ( data.Value.Type == JSONValueType.String ) ? data.Value.Str : "";
				}
			}			

		}// foreach line of table

	}
	
	
	public void LoadData()
	{
		// Clearing before the coroutine starts means readers see an empty, not-loaded table until
		// the file has been read.
		Reset ();
		
		//로컬에 저장된 Json 파일 읽기
		StartCoroutine (GetJSONUpdate ());
	}
	
	public void Reset()
	{
		noticeMap.Clear ();
		loaded = false;
		notExist = false;
	}

	/// <summary>
	/// Rebuilds the notice file from noticeMap and overwrites it. File.WriteAllText throws if the
	/// Data folder under persistentDataPath does not exist.
	/// </summary>
	public void SaveData()
	{
		string path = Application.persistentDataPath + FILENAME;

		JSONObject noticeObject = new JSONObject();
		JSONArray arrayList = new JSONArray();

		JSONObject lineJsonObject;
		foreach(AS_Notice notice in noticeMap)
		{
			lineJsonObject = new JSONObject();
			
			lineJsonObject.Add ("id", notice.ID);

			lineJsonObject.Add ("title", notice.title);
			// The displayed title is saved again as "titleEN" so that an English reload sets
			// textValid true. Summary and content are saved only under their base keys, so after a
			// reload textValid depends on the title alone.
			if (notice.textValid)
				lineJsonObject.Add ("titleEN", notice.title);
			lineJsonObject.Add ("summary", notice.summary);
			lineJsonObject.Add ("image", notice.image);
			if (notice.imageValid)
				lineJsonObject.Add ("imageEN", notice.image);
			lineJsonObject.Add ("content", notice.content);
			lineJsonObject.Add ("startTime", notice.startTime);
			lineJsonObject.Add ("endTime", notice.endTime);
			lineJsonObject.Add ("group", notice.group);
			lineJsonObject.Add ("new", notice.IsNew ? 1 : 0);
			lineJsonObject.Add ("platform", notice.platform);
			lineJsonObject.Add ("type", notice.Type);
			// A non-empty valueStr is saved in place of the number, matching the string-or-number
			// split used when parsing.
			if (!string.IsNullOrEmpty(notice.valueStr))
				lineJsonObject.Add ("value", notice.valueStr);
			else
				lineJsonObject.Add ("value", notice.value);
			lineJsonObject.Add ("week", notice.week);
			// The key is left out when no weekly repeat was received, so a reload leaves
			// weeklyRepeatStr null.
			if (notice.weeklyRepeatStr != null)
				lineJsonObject.Add ("weeklyRepeat", notice.weeklyRepeatStr);

			arrayList.Add(lineJsonObject);
		}
		noticeObject ["notice"] = arrayList;
		
		File.WriteAllText(path, noticeObject.ToTabString ());
	}

}

/// <summary>
/// One notice entry, filled by ParseNoticeJSONObject and written back by SaveData.
/// </summary>
[System.Serializable]
public class AS_Notice
{
	public int ID;
	public string title;
	public string summary;
	public string image;
	public string content;
	public string startTime;
	public string endTime;
	public int group;									// 공지사항 구분 분류, 같은 옵션의 경우 게임 부팅 시 최상위의 하나만 보여줌
	public bool IsNew;									// 신규 정보
	public int platform;								// 플랫폼 AOS IOS WP

	public int Type;
	public int value;
	public string valueStr;

	// weekly Repeat add
	public int week = -1;
	public AS_WeeklyRepeatInfo weeklyRepeat = new AS_WeeklyRepeatInfo();
	public string weeklyRepeatStr = null;

	/// <summary>
	/// Both flags default to true, and ParseNoticeJSONObject lowers them only under English until
	/// matching EN data is found.
	/// </summary>
	public bool textValid = true;
	public bool imageValid = true;
}
