/*
 * Loads one voice AudioClip by name, first from an AssetBundle file under the persistent data
 * folder and then from Resources if that yields nothing, and exposes the result through voiceClip
 * and the Loaded flag. LoadAsync and LoadWithPath clear both fields and start coroutines that
 * finish later, so callers poll Loaded. Load does the same work synchronously. Each loader ends by
 * setting Loaded true even when no clip was found, so callers must still check voiceClip for null.
 */
using UnityEngine;
using System;
using System.Collections;

public class AS_AssetsBundleVoiceClass : MonoBehaviour
{
	/// <summary>
	/// Set false when an async load starts and true when any loader finishes, whether or not a clip
	/// was found.
	/// </summary>
	public bool				Loaded;
	public AudioClip		voiceClip;
	
	public void Reset()
	{
		Loaded = false;
		voiceClip = null;
	}
	
	/* Voice On AssetsBundle */
	public void LoadAsync( string Voice )
	{		
		this.Loaded = false;		
		this.voiceClip = null;
		StartCoroutine( this.ProcLoad( Voice ) );
	}
    private IEnumerator ProcLoad(string Voice)
    {
        string url = "file://" + Application.persistentDataPath + "/" + "Voice/" + Voice + ".unity3d";

        // Wait for the Caching system to be ready		
        while (!Caching.ready)
            yield return null;

        // With LoadFromCache set, the bundle goes through Unity's cache under version 1; otherwise
        // the file is read directly each time.
        WWW www = (AS_GlobalData.Instance.LoadFromCache) ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);		
        yield return www;
		if (string.IsNullOrEmpty (www.error))
		{
        // Load and retrieve the AssetBundle
	        if (www.assetBundle != null)
	        {	        	
	            // The asset inside the bundle is looked up by the same name as the bundle file.
	            AssetBundleRequest request = www.assetBundle.LoadAssetAsync(Voice, typeof(AudioClip));
	            yield return request;
	
	            this.voiceClip = request.asset as AudioClip;
	
	            // Unload(false) releases the bundle but keeps the clip already loaded from it.
	            www.assetBundle.Unload(false);
	        }
	        else if( www != null )
	        {
	        	this.voiceClip = www.GetAudioClip();
	        }
		}
        // A null clip here covers a download error, a missing bundle or a missing asset; Resources
        // is then tried under "Voice/".
        if (this.voiceClip == null)
		{
			UnityEngine.Object d = Resources.Load ("Voice/" + Voice);
	        if (d != null)
			{
	            this.voiceClip = d as AudioClip;
			}
		}
		
		this.Loaded = true;
    }
    public void Load(string Voice)
    {
		string FileName = Application.persistentDataPath + "/" + "Voice/" + Voice + ".unity3d";
		
		// The bundle is read only when CheckFile returns false for this path; otherwise only the
		// Resources fallback runs.
		if( AS_Unity4FileCheckerClass.CheckFile( FileName ) == false )
		{
			try
			{
		        AssetBundle assetBundle = AssetBundle.LoadFromFile( FileName );
				
		        if (assetBundle != null)
				{
		            this.voiceClip = assetBundle.LoadAsset<AudioClip>(Voice);
		            assetBundle.Unload(false);
		        }			
			}
			catch(Exception)
			{			
				// The exception is logged and swallowed, so the Resources fallback below still
				// runs.
				AS_Log.Error( "ERROR: Data Load AssetBundle File: " + FileName );			
			}
		}
		
        if( this.voiceClip == null )
		{
			UnityEngine.Object d = Resources.Load ("Voice/" + Voice);
	        if (d != null)
			{
	            this.voiceClip = d as AudioClip;
			}
		}
		
        this.Loaded = true;
    }
	/* Voice On AssetsBundle */
	
	/* Voice On Path */
	public void LoadWithPath( string Voice )
	{		
		this.Loaded = false;		
		this.voiceClip = null;
		// The bundle path keeps any folders, while the asset name is the bare file name; for
		// example, "Chara/a01.ogg" gives the asset name "a01".
		StartCoroutine( this.ProcLoad( Voice , System.IO.Path.GetFileNameWithoutExtension( Voice ) ) );
	}
    private IEnumerator ProcLoad(string Voice, string VoiceName )
    {
		// NOTE!!!
		// getFileNameWithoutExtension 이걸 꼭 해줘야 파일에 . 을 포함하더라도 Extension 붙이지 않는다
        // getDirectoryName 각각의 Platform 마다 구분자가 다르다. unity3d 에서는 "/"
		
        // 확장자 존재
        if (System.IO.Path.HasExtension(Voice))
		{
            // For example, "Chara/a01.ogg" becomes "Chara/a01", so the bundle URL ends in
            // "/Chara/a01.unity3d".
            Voice = System.IO.Path.GetDirectoryName(Voice) + "/" + System.IO.Path.GetFileNameWithoutExtension(Voice);
        }
		
		// In the Windows and OSX editors the bundle step is skipped and only Resources is used.
		if( Application.platform != RuntimePlatform.WindowsEditor &&
			Application.platform != RuntimePlatform.OSXEditor )
		{
	        string url = "file://" + Application.persistentDataPath + "/" + Voice + ".unity3d";
	
	        // Wait for the Caching system to be ready		
	        while (!Caching.ready)
	            yield return null;
			
	        WWW www = (AS_GlobalData.Instance.LoadFromCache) ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
			
	        yield return www;
			
			if (string.IsNullOrEmpty (www.error)){
	        	// Load and retrieve the AssetBundle
		        if (www.assetBundle != null)
		        {
		            AssetBundleRequest request = www.assetBundle.LoadAssetAsync(VoiceName, typeof (AudioClip));
		            yield return request;
		
		            this.voiceClip = request.asset as AudioClip;
		
		            www.assetBundle.Unload(false);
		        }			
			}
						
			www.Dispose();
			www = null;
		}
		
        if( this.voiceClip == null ) {
			// Unlike the name-based loaders, this fallback uses the path as given, without a
			// "Voice/" prefix.
			UnityEngine.Object asset = Resources.Load( Voice );
	        if ( asset != null ) {
	            this.voiceClip = asset as AudioClip;
			}
		}
        this.Loaded = true;
    }
	/* Voice On Path */
}
