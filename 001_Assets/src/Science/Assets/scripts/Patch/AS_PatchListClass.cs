/*
 * Keeps two folder-to-file-to-md5 tables for downloaded patch files and compares them. The source
 * table comes from AS_Patch<localization><platform>.json, and the local table comes from the
 * matching Local.json. Loading runs in coroutines that read files through WWW and set the loaded
 * flags when they finish, even on failure, so callers poll those flags before comparing. Per-file
 * md5 updates go into the local table and persist only when Save writes it back. A separate pair
 * of version text files is loaded, compared and saved the same way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;  //可以宣告自己需要的型態
using Boomlagoon.JSON;

public class AS_PatchListClass : MonoBehaviour
{
	private static AS_PatchListClass instance;
	
	/// <summary>
	/// Uses an instance found in the scene, or else creates a GameObject holding a new component.
	/// Unity runs Awake inside AddComponent, so Init has already built the tables before this
	/// getter returns.
	/// </summary>
	public static AS_PatchListClass Instance
	{
		get
		{
			if( instance == null )
			{
		instance = (AS_PatchListClass)FindObjectOfType( typeof( AS_PatchListClass ) );

				if( instance == null )
		{
			GameObject obj = new GameObject();
			obj.name = "PatchListClass";
					instance = (AS_PatchListClass)obj.AddComponent( typeof( AS_PatchListClass ) );
		}
			}
			return instance;
		}
	}

	/// <summary>
	/// Only the first instance survives scene loads and gets its tables from Init, so every other
	/// member relies on Awake having run on the kept object.
	/// </summary>
	void Awake()
	{
		// 檢查是否有其他同類, 有的話銷毀新的(this)
		if( instance != null && instance != this )
		{
			// Destroy 不會馬上移除物件, 是下一個影格才會生效.
			Destroy( this.gameObject );
		}
		else
		{
			DontDestroyOnLoad( gameObject );
			instance = this;
			Init();
		}
	}
	
	/// <summary>
	/// Start begins loading only the local table. The source table waits for an explicit LoadSource
	/// call.
	/// </summary>
	private void Start()
	{
		LoadData();
	}

	public int version = 0;
	/// <summary>
	/// Raw text of the source and local version files, filled by coLoadFileVersion and compared by
	/// CompareVersion.
	/// </summary>
	private string FileVersion = "";
	private string FileVersionLocal = "";

//-------------------------------------------------
	
	public bool loaded = false;
	public bool loadedSource = false;
	public bool loadedLocal = false;
	public bool sourceValid = false;
	
	public Dictionary<string, Dictionary<string,string>> PatchTable;
	//key folder
	//value subtable
		//key file
		//value md5
		
	public Dictionary<string, Dictionary<string,string>> PatchTableLocal;
	//key folder
	//value subtable
		//key file
		//value md5
	
	public Dictionary<string, string> SelectTable;
	public Dictionary<string, string> SelectTableLocal;

	public bool loadedVersionSource = false;
	public bool loadedVersionLocal = false;

	/// <summary>
	/// Callers should wait for loadedSource and then check sourceValid. On failure PatchTable stays
	/// empty because it is cleared here first.
	/// </summary>
	public void LoadSource()
	{
		loadedSource = false;
		sourceValid = false;
		ClearSource();
		StartCoroutine( GetJSONUpdate() );
	}

	public void Init()
	{
		PatchTable = new Dictionary<string, Dictionary<string,string>>();
		PatchTableLocal = new Dictionary<string, Dictionary<string,string>>();
	}

	public void ClearLocal()
	{
		PatchTableLocal.Clear();
	}
	
	public void ClearSource()
	{
		PatchTable.Clear();
	}
	
	/// <summary>
	/// Returns "IOS" on iPhone, or in the Windows/OSX editor when the debug flag is set, and
	/// "Android" on every other platform. For example, iPhone gives persistentDataPath +
	/// "/AS_Patch" + localization + "IOS.json".
	/// </summary>
	public static string GetPlatformPath()
	{
    if( Application.platform == RuntimePlatform.IPhonePlayer ||
      AS_GlobalData.Instance.isDebugIPhoneAssetBundle && ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor  ) )
    {
		return "IOS";
		}
    else
    {
		return "Android";
		}
	}
	
	/// <summary>
	/// Checks only that the source file exists, not that its content parses.
	/// </summary>
	public bool SourceExist()
	{
		string platformPath = GetPlatformPath();
		string localizationPath = AS_Define.GetLocalizationPath();
		
	string pathr = Application.persistentDataPath
		    + "/AS_Patch" 
		    + localizationPath
		  + platformPath+".json";
		
		return System.IO.File.Exists( pathr );
	}

	// 取得 url 上的 json 檔資訊
	IEnumerator GetJSONUpdate()
	{
	  string platformPath = GetPlatformPath();
	  string localizationPath = AS_Define.GetLocalizationPath();

	  string pathRead = Application.persistentDataPath
	          + "/AS_Patch"
	          + localizationPath
	          + platformPath + ".json";
	  
	  string readUrl = pathRead;
    if( Application.platform == RuntimePlatform.WindowsEditor
        || Application.platform == RuntimePlatform.OSXEditor )
    {
		readUrl = "file:///" + readUrl;
	}
	else
	{
		readUrl = "file://" + readUrl;
	}
	    AS_Log.Log( "# load file : " + readUrl );
	
	    WWW req = new WWW( readUrl );
	
    string strBuffer;
	float countTime = 0.0f;
    // Time.deltaTime is summed once per frame. Once it exceeds DEFAULT_READ_TIMEOUT seconds the
    // wait stops, and the isDone check below treats the read as failed.
    while( !req.isDone )
    {
        countTime += Time.deltaTime;

        if( countTime > AS_Define.DEFAULT_READ_TIMEOUT )
        {
            break;
        }

        yield return null;
    }
		
    if( !req.isDone || !string.IsNullOrEmpty( req.error ) )
    {
        AS_Log.Log( "Error or time out : " + req.error );
		loadedSource = true;
	}
    else
    {
        strBuffer = req.text;
		
        JSONObject jobj = JSONObject.Parse( strBuffer );
        if( jobj == null )
        {
            AS_Log.Error( "Invalid file: " + readUrl );
    		loadedSource = true;
    		yield break;
		}
		
		// Set before the table is filled. The JSON parsed, so the file is considered valid.
		sourceValid = true;

		AS_Log.Log( "Parse source table ---------------------------------------------" );
		
    	JSonToData( PatchTable, jobj );
		
		AS_Log.Log( "GetJSONUpdate - end" );
		
		loadedSource = true;
		
		yield break;
	}
}

	/// <summary>
	/// Rebuilds the target table. Each top-level key is a folder whose value must be an object, and
	/// each file's md5 is read as a string.
	/// </summary>
	void JSonToData( Dictionary<string, Dictionary<string,string>> list, JSONObject JObj )
	{
		list.Clear();

		foreach( KeyValuePair<string, JSONValue> pair1 in JObj )
		{
			Dictionary<string,string> subTable = new Dictionary<string, string>();
			foreach( KeyValuePair<string, JSONValue> pair2 in pair1.Value.Obj )
			{
				subTable.Add( pair2.Key, pair2.Value.Str );
			}
			list.Add( pair1.Key, subTable );
		}
	}

	/// <summary>
	/// Mirrors GetJSONUpdate but reads Local.json into PatchTableLocal and reports only through
	/// loadedLocal.
	/// </summary>
	IEnumerator GetLocalJSONUpdate()
	{
	  string platformPath = GetPlatformPath();
	  string localizationPath = AS_Define.GetLocalizationPath();
	  string pathRead = Application.persistentDataPath
          + "/AS_Patch" 
          + localizationPath
          + platformPath+"Local.json";
	  
	  string readUrl = pathRead;
    if( Application.platform == RuntimePlatform.WindowsEditor
        || Application.platform == RuntimePlatform.OSXEditor )
    {
		readUrl = "file:///" + readUrl;
	}
	else
	{
		readUrl = "file://" + readUrl;
	}
	    AS_Log.Log( "# load file : " + readUrl );
	
	    WWW req = new WWW( readUrl );
	
		string strBuffer;
	float countTime = 0.0f;
    while( !req.isDone )
    {
        countTime += Time.deltaTime;

        if( countTime > AS_Define.DEFAULT_READ_TIMEOUT )
        {
            break;
        }

        yield return null;
    }
		
    if( !req.isDone || !string.IsNullOrEmpty( req.error ) )
    {
        AS_Log.Log( "Error or time out : " + req.error );
		loadedLocal = true;
	}
    else
    {
        strBuffer = req.text;
		
        JSONObject jobj = JSONObject.Parse( strBuffer );
        if(jobj == null)
        {
            AS_Log.Error( "Invalid file: " + readUrl );
    		loadedLocal = true;
    		yield break;
    	}
		
		AS_Log.Log( "Parse local table ---------------------------------------------" );
		
    	JSonToData( PatchTableLocal, jobj );
		
		AS_Log.Log( "GetLocalJSONUpdate - end" );
		
		loadedLocal = true;
		
		yield break;
	}
}

	/// <summary>
	/// Waits one frame, then loads the local table. loaded becomes true even when the read failed
	/// and the table is empty.
	/// </summary>
	IEnumerator WaitDataAndStart()
	{
		yield return null;
		
		ClearLocal();
		
		StartCoroutine( GetLocalJSONUpdate() );
		
		while( !AS_PatchListClass.Instance.loadedLocal )
		{
			yield return null;
		}
		
		loaded = true;
	}

	public void LoadData()
	{
		loaded = false;
		loadedLocal = false;
		sourceValid = false;
		StartCoroutine( "WaitDataAndStart" );
	}

	/// <summary>
	/// Inserts or overwrites one md5 in the local table, creating the folder's sub-table if needed.
	/// Nothing is written to disk until Save.
	/// </summary>
	public void SetMd5( string folder, string file, string md5 )
	{
		Dictionary<string,string> subTable;
		if( PatchTableLocal.TryGetValue( folder, out subTable ) )
		{
			subTable[ file ] = md5;
		}
		else
		{
			subTable = new Dictionary<string, string>();
			subTable.Add( file, md5 );
			PatchTableLocal.Add( folder, subTable );
		}
	}
	
	/// <summary>
	/// Writes into the folder chosen by SelectFolderTableLocal, which is the same dictionary held
	/// in PatchTableLocal. It does nothing if no folder was selected.
	/// </summary>
	public void SetMd5( string file, string md5 )
	{
		if(SelectTableLocal != null )
		  SelectTableLocal[file] = md5;	
	}

	/// <summary>
	/// Leaves SelectTable null when the source has no such folder.
	/// </summary>
	public void SelectFolderTable( string folder )
	{
		PatchTable.TryGetValue( folder, out SelectTable );
	}

	/// <summary>
	/// Registers an empty sub-table for a new folder, so later SetMd5(file, md5) writes become part
	/// of PatchTableLocal and of what Save writes.
	/// </summary>
	public void SelectFolderTableLocal( string folder )
	{
		if( PatchTableLocal.TryGetValue( folder, out SelectTableLocal ) == false)
		{
			SelectTableLocal = new Dictionary<string, string>();
			PatchTableLocal.Add( folder, SelectTableLocal );
		}
	}

	/// <summary>
	/// Returns true when PatchTable is empty, for example after a failed source load.
	/// </summary>
	public bool CompareAll()
	{
		foreach( KeyValuePair<string, Dictionary<string,string>> pair1 in PatchTable )
		{
			// 如果檢查出現異常, 就不比較其他檔案
			if( Compare( pair1.Key ) == false )
				return false;
		}

		return true;
	}

	/// <summary>
	/// Returns true when the source lacks the folder, since there is nothing to check, and false
	/// when the local table lacks it. Only source entries are iterated, so extra local files do not
	/// matter.
	/// </summary>
	public bool Compare( string folder )
	{
		Dictionary<string,string> subTable;

		// server 上的檔案和 md5 資訊
		if( PatchTable.TryGetValue( folder, out subTable ) == false )
			return true;
		
		Dictionary<string,string> subTableLocal;
		
		// 存在 local 的檔案和 md5 資訊
		// local 的狀態, 目前不會紀錄 None 的檔案 ( 檔案不存在時的 md5 )
		// 所以表格的數量可能不同, 不能逐項比較
		if( PatchTableLocal.TryGetValue( folder, out subTableLocal ) == false )
			return false;

		foreach( KeyValuePair<string,string> pair in subTable )
			if( string.Compare( pair.Value, subTableLocal[ pair.Key ] ) != 0 )
				return false;

		return true;
	}

	/// <summary>
	/// For example, source md5 A with local md5 A gives true, a missing local entry gives false,
	/// and a file absent from the source gives true.
	/// </summary>
	public bool Compare( string folder, string file )
	{
		string md5;
		string md5Local;
		
		Dictionary<string,string> subTable;

		// server 上的檔案和 md5 資訊
		if( PatchTable.TryGetValue( folder, out subTable ) == false )
			return true;
		
		// server 是否包含檔案, 沒有就返回
		if( subTable.TryGetValue( file, out md5 ) == false )
			return true;

		Dictionary<string,string> subTableLocal;
		
		// 存在 local 的檔案和 md5 資訊
		// local 的狀態, 目前不會紀錄 None 的檔案 ( 檔案不存在時的 md5 )
		// 所以表格的數量可能不同, 不能逐項比較
		if( PatchTableLocal.TryGetValue( folder, out subTableLocal ) == false )
			return false;

		// local 是否包含檔案
		if( subTableLocal.TryGetValue( file, out md5Local ) == false )
			return false;

		return (string.Compare( md5, md5Local ) == 0);
	}

	/// <summary>
	/// A null or empty list gives false. String != compares values, so each listed file must have
	/// equal md5s in both tables.
	/// </summary>
	public bool Compare( string folder, string[] file )
	{
		if( file == null || file.Length == 0 )
			return false;
		
		Dictionary<string,string> subTable;

		// server 上的檔案和 md5 資訊
		if( PatchTable.TryGetValue( folder, out subTable ) == false )
			return true;

		Dictionary<string,string> subTableLocal;
		
		// 存在 local 的檔案和 md5 資訊
		// local 的狀態, 目前不會紀錄 None 的檔案 ( 檔案不存在時的 md5 )
		// 所以表格的數量可能不同, 不能逐項比較
		if( PatchTableLocal.TryGetValue( folder, out subTableLocal ) == false )
			return false;

		for( int i=0 ; i<file.Length ; ++i )
			if( subTable[ file[ i ] ] != subTableLocal[ file[ i ] ] )
				return false;

		return true;
	}

	/// <summary>
	/// Overwrites Local.json, the file GetLocalJSONUpdate reads, so the next LoadData reads back
	/// this state.
	/// </summary>
	public void Save()
	{
		JSONObject jobj = new JSONObject();
		
		foreach( KeyValuePair<string, Dictionary<string,string>> pair in PatchTableLocal )
		{
			jobj[ pair.Key ] = DataToJSon( pair.Value );
		}
		
		
    string platformPath = GetPlatformPath();
    string localizationPath = AS_Define.GetLocalizationPath();
    
    string pathWrite = Application.persistentDataPath
        + "/AS_Patch"
        + localizationPath
        + platformPath + "Local.json";

		System.IO.File.WriteAllText( pathWrite, jobj.ToTabString() );
	}
	
	JSONObject DataToJSon( Dictionary<string,string> List )
	{
		JSONObject jobj = new JSONObject();
		foreach( KeyValuePair<string,string> pair in List )
	  {
			jobj[ pair.Key ] = pair.Value;
		}
		return jobj;
	}

	public void ValiLocalMD5()
	{
	}
	
	/// <summary>
	/// Clears the versions and writes an empty VerLocal.txt, so CompareVersion stays false until
	/// the source version is loaded again. Local.json keeps every folder but with no files, and the
	/// in-memory local table is emptied.
	/// </summary>
	public void FileRestore()
	{
	  FileVersion = "";
		SaveLocalVersion();
		
	    JSONObject jobj = new JSONObject();
    string platformPath = GetPlatformPath();
    string localizationPath = AS_Define.GetLocalizationPath();
    
	    foreach( KeyValuePair<string, Dictionary<string,string>> pair in PatchTableLocal )
	    {
	    	jobj[ pair.Key ] = new JSONObject();
	    }
	    
	    string pathWrite = Application.persistentDataPath
	            + "/AS_Patch"
	            + localizationPath
	            + platformPath + "Local.json";
		
	    System.IO.File.WriteAllText( pathWrite, jobj.ToTabString() );
	    
	    ClearLocal();
	}
	
	public void LoadLocalVersion()
	{
		loadedVersionLocal = false;
		StartCoroutine( coLoadFileVersion( true ) );
	}
	
	public void LoadSourceVersion()
	{
		loadedVersionSource = false;
		StartCoroutine( coLoadFileVersion( false ) );
	}
	
	/// <summary>
	/// Reads &lt;platform&gt;Ver.txt, or VerLocal.txt when local is true. On a WWW error the text
	/// stays "", and the matching loaded flag is set either way.
	/// </summary>
	IEnumerator coLoadFileVersion( bool local )
	{
	  string platformPath = GetPlatformPath();
	  string localizationPath = AS_Define.GetLocalizationPath();
	  string changes = "";
	  string pathRead = Application.persistentDataPath
	          + "/AS_Patch"
	          + localizationPath
	          + platformPath
	          + "Ver" + ( local ? "Local" : "" )+ ".txt";
	
	    string readUrl = pathRead;
    if( Application.platform == RuntimePlatform.WindowsEditor
        || Application.platform == RuntimePlatform.OSXEditor )
    {
		readUrl = "file:///" + readUrl;
	}
	else
	{
		readUrl = "file://" + readUrl;
	}
	    if ( string.IsNullOrEmpty( readUrl ) || string.IsNullOrEmpty( readUrl ) )
		{
			yield break;
	    }

	    AS_Log.Log( "# load file : " + readUrl );

	    WWW www = new WWW( readUrl );

	    yield return www;

	    if ( string.IsNullOrEmpty( www.error ) == false)
	    {
	      AS_Log.Error( string.Format( "www fail!\n{0}", www.error ) );
	      AS_Log.Error( "ERROR: File not exist:" + readUrl );
	    }
	    else
	    {
	      AS_Log.Log( "www load file complete : " + readUrl );
	      
	      if( www.text != null )
	        changes = www.text;
	    }
		
	    www.Dispose();
	    www = null;

		if( local )
		{
			FileVersionLocal = changes;
			loadedVersionLocal = true;
		}
		else
		{
			FileVersion = changes;
			loadedVersionSource = true;
		}
	}

	/// <summary>
	/// For example, both versions "12" gives true. An empty source version gives false even if the
	/// local version is also empty.
	/// </summary>
	public bool CompareVersion()
	{
		return ( ( string.IsNullOrEmpty( FileVersion ) == false ) && ( string.Compare( FileVersionLocal, FileVersion ) == 0 ) );
	}
	
	/// <summary>
	/// Marks the source version as applied, in memory and in VerLocal.txt, so the next
	/// CompareVersion against the same source text returns true.
	/// </summary>
	public void SaveLocalVersion()
	{
		FileVersionLocal = FileVersion;
	    string platformPath = GetPlatformPath();
	    string localizationPath = AS_Define.GetLocalizationPath();

	    string pathWrite = Application.persistentDataPath
	            + "/AS_Patch"
	            + localizationPath
	            + platformPath + "VerLocal.txt";
		
	    System.IO.File.WriteAllText( pathWrite, FileVersion );
	}
}
