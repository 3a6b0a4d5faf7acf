/*
 * Loads the world boss definitions into a dictionary keyed by integer id. At Start, a coroutine
 * reads the data as an asset bundle from persistent storage; this happens on devices, or in the
 * editor when the debug flag is set. If no text is read that way, it falls back to a bundled
 * Resources text asset. It then parses the text and fills one AS_AirShipWorldBossDefine per entry.
 * Only the first instance survives scene loads, and later copies destroy themselves. Because
 * loading is asynchronous, callers should wait for loaded before calling Find.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Boomlagoon.JSON;

// tag 4.2 begin
public class AS_AirShipWorldBossDefine
{
	/// <summary>
	/// Level, stamina, ticketID and ticketCount are left as they are, while rate becomes a fresh
	/// four-element array of zeros.
	/// </summary>
	public void	Reset()
	{
		id = 0;
		name = "";
		questIcon = 0;
		cutinIcon = 0;
		bodyName = "";
		hp = 0;
		rate = new float[4];
		participateGift = new AS_Gift();
		completeGifttList.Clear();
	}

	/// <summary>
	/// Keys match case-insensitively and unknown keys are skipped. The plain "name" key and the
	/// localized "name" key both write name, so whichever appears later in the object wins.
	/// </summary>
	public void	ParseJSONObject(JSONObject jsonObject)
	{
		string localizePath = AS_Define.GetLocalizationPath();

		foreach(KeyValuePair<string, JSONValue>kvp in jsonObject)
		{
			if( string.Compare(kvp.Key, "id", true) == 0 ) {
				id = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "questIcon", true) == 0 ) {
				questIcon = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "cutin", true) == 0 ) {
				cutinIcon = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "bodyName", true) == 0 ) {
				bodyName = kvp.Value.Str;
			} else if( string.Compare(kvp.Key, "name", true) == 0 ) {
				name = kvp.Value.Str;
			} else if( string.Compare(kvp.Key, "name" + localizePath, true) == 0 ) {
				name = kvp.Value.Str;
			} else if( string.Compare(kvp.Key, "level", true) == 0 ) {
				level = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "hp", true) == 0 ) {
				hp = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "stamina", true) == 0 ) {
				stamina = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "ticketID", true) == 0 ) {
				ticketID = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "ticketCount", true) == 0 ) {
				ticketCount = (int) kvp.Value.Number;
			} else if( string.Compare(kvp.Key, "rate", true) == 0 ) {
					if( kvp.Value.Type == JSONValueType.Array ) {
					// At most four values are copied. For [1,2], rate[0]=1 and rate[1]=2, and
					// rate[2] and rate[3] keep their earlier values.
					for(int j=0; j<kvp.Value.Array.Length && j<rate.Length; j++) rate[j] = (float) kvp.Value.Array[j].Number;
				}
			} else if( string.Compare(kvp.Key, "participateGift", true) == 0 ) {
				AS_GlobalData.Instance.ParseGiftJSONObject(kvp.Value.Obj, participateGift);
			} else if( string.Compare(kvp.Key, "completeGift", true) == 0 ) {
				if( kvp.Value != null && kvp.Value.Type == JSONValueType.Array ) {
					// A later completeGift array replaces the list rather than appending to it.
					completeGifttList.Clear();
					foreach(JSONValue elem in kvp.Value.Array) {
						AS_Gift	gift = new AS_Gift();
						AS_GlobalData.Instance.ParseGiftJSONObject(elem.Obj, gift);
						completeGifttList.Add(gift);
					}
				}
			}
		}
	}

	// all types must be public
	public int				id = 0;
	public int				questIcon = 0;
	public int				cutinIcon = 0;
	public string			bodyName = "";
	public string			name = "";
	public int				level = 0;
	public int				hp = 0;
	public int				stamina = 0;
	public int				ticketID = 0;
	public int				ticketCount = 0;
	public float[]			rate = new float[4];
	public AS_Gift			participateGift = new AS_Gift();
	public List<AS_Gift>	completeGifttList = new List<AS_Gift>();
}
// tag 4.2 end

public class AS_AirShipWorldBossTable : MonoBehaviour
{
	// tag 4.2 begin
	Dictionary<int, AS_AirShipWorldBossDefine>	dataMap = null;
	// tag 4.2 end

	static AS_AirShipWorldBossTable instance = null;

	void Awake()
	{
		// The first component to wake becomes the shared instance and creates the empty dictionary
		// that LoadData fills.
		if( instance == null )
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			Init();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public static AS_AirShipWorldBossTable Instance()
	{
		return instance;
	}

	private void Init()
	{
		dataMap = new Dictionary<int, AS_AirShipWorldBossDefine>();
	}

	void Start()
	{
		LoadData();
	}

	void Update()
	{

	}

	public void Reset()
	{
		// This only empties the table, so LoadData must run again to refill it.
		dataMap.Clear();
		loaded = false;
	}

	public void Reload()
	{

	}

	public void LoadData()
	{
		loaded = false;
		StartCoroutine(GetJSONUpdate());
	}

	readonly string		NAME = "AS_AirShipWorldBoss";
	public bool			loaded = false;

	IEnumerator GetJSONUpdate()
	{
		string		downloadedFilePath;
		string		bufString = "";

		// In the editor, the downloaded bundle is skipped unless the debug flag asks for it.
		if( AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) ) {
			downloadedFilePath = Application.persistentDataPath +"/GameData/" + NAME + ".unity3d";
			if( File.Exists(downloadedFilePath) ) {		// downloaded file exists
				// The editor URL gets three slashes after "file:", and other platforms get two.
				if( Application.platform == RuntimePlatform.OSXEditor || 
					Application.platform == RuntimePlatform.WindowsEditor )
					downloadedFilePath = "file:///" + downloadedFilePath;
				else
					downloadedFilePath = "file://" + downloadedFilePath;

				WWW download = new WWW(downloadedFilePath);
				yield return download;

				if ( download.assetBundle != null ) {
					TextAsset file = (TextAsset)Instantiate( download.assetBundle.mainAsset );

					bufString = file.text;

					// Passing false frees the bundle but leaves objects already loaded from it.
					download.assetBundle.Unload(false);
				}
				download.Dispose();
			}
		}

		// An empty buffer means no bundle was found, it had no asset bundle, or its text was
		// empty.
		if( bufString == "" ) {
			TextAsset file = (TextAsset)Resources.Load("GameData/" + NAME);

			if( file != null )
				bufString = file.text;
		}

		try {
			JSONObject	jsonData = JSONObject.Parse(bufString);

			if( jsonData != null ) {
				ParseJSONObject(jsonData);
			} else {
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
		} catch(System.Exception ex) {
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + ex.ToString());
		}

		// The flag is set even after a parse failure, so loaded means the attempt finished, not
		// that data exists.
		loaded = true;
	}

	private void ParseJSONObject(JSONObject	JObj)
	{
		JSONValue		bufValue;

		bufValue = JObj.GetValue("worldBoss");
		if( bufValue != null && bufValue.Type == JSONValueType.Object ) {
			int iBuf;
			foreach(KeyValuePair<string, JSONValue>kvp in bufValue.Obj)
			{
				AS_AirShipWorldBossDefine	data = new AS_AirShipWorldBossDefine();
				data.ParseJSONObject(kvp.Value.Obj);

				iBuf = 0;
				// A key "3" gives 3. A non-numeric key or "0" leaves 0, and then the entry's own
				// id is used.
				int.TryParse(kvp.Key, out iBuf);
				if( iBuf == 0 ) iBuf = data.id;

				try {
					// A duplicate key throws, gets logged, and the first definition stays in the
					// map. LoadData does not clear the map beforehand.
					dataMap.Add(iBuf, data);
				} catch ( System.Exception ex ) {
					AS_Log.Error("AirShipWorldBoss Add ID " + data.id + " Exception:" + ex.ToString() );
				}
			}
		}
	}

	// tag 4.2 begin
	public AS_AirShipWorldBossDefine	Find(int id)
	{
		AS_AirShipWorldBossDefine		data = null;

		// On a miss, the error is logged and null is returned, so callers must check the result.
		if( dataMap.TryGetValue(id, out data) == false ) {
			AS_Log.Error("No Find AirShipWorldBoss Define ID " + id );			
		}

		return data;
	}
	// tag 4.2 end
}
