/*
 * Loads one sound into voiceClip, first from a ".unity3d" asset bundle under the persistent data
 * path and, when that gives nothing, from Resources. Load works synchronously, while LoadAsync and
 * LoadWithPath clear the state and start a coroutine, so callers poll Loaded before reading
 * voiceClip, which may still be null.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic; 

public class AS_AssetsBundleSoundClass : MonoBehaviour
{
	/// <summary>
	/// Becomes true at the end of every load path, even when no clip was found.
	/// </summary>
	public bool Loaded;
	public AudioClip voiceClip;
	
	public void Reset()
	{
		Loaded = false;
		voiceClip = null;
	}

	#region Asynchronous Bundle Loading
	public void LoadAsync(string Sound)
	{
		Loaded = false;
		voiceClip = null;
		StartCoroutine( ProcLoad(Sound) );
	}

	public void Load(string Sound)
	{
		string path = Application.persistentDataPath + "/Sound/" + Sound + ".unity3d";
		if( !AS_Unity4FileCheckerClass.CheckFile(path) ) 
		{
			try
			{
				AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
				if( assetBundle != null ) 
				{ 
					voiceClip = assetBundle.LoadAsset<AudioClip>(Sound);	
					// Unload(false) frees the bundle but keeps the clip already taken from it.
					assetBundle.Unload(false); //Load한 메인 에셋헙에서 로딩된 AssetBundle을 해제해줌.
				}
			}catch(System.Exception)
			{
				AS_Log.Error("ERROR: Data Load AssetBundle File: " + path);
			}
		}
		
		// This fallback also runs when CheckFile returned true or the bundle load threw.
		if (voiceClip == null )
		{
			Object asset = Resources.Load("Sound/" + Sound);
			if ( asset != null ) {
				voiceClip = (AudioClip)asset;
			}
		}
		
		Loaded = true;
    } 
	
	IEnumerator ProcLoad(string Sound)
    {
		string url = "file://" + Application.persistentDataPath + "/Sound/" + Sound + ".unity3d";
        // LoadFromCacheOrDownload needs the cache ready; with version fixed at 1, a cached copy is
        // reused.
        while (!Caching.ready)
            yield return null; 
		
		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
        yield return www; 
		
		if (string.IsNullOrEmpty(www.error)) 
		{ 
			if( www.assetBundle != null ) 
			{ 
				AssetBundleRequest request = www.assetBundle.LoadAssetAsync(Sound, typeof(AudioClip));
				yield return request;
				voiceClip = (AudioClip)request.asset;
				www.assetBundle.Unload(false);
			}
			else if( www != null )
				voiceClip = www.GetAudioClip();	
		}
		
		if (voiceClip == null )
		{
			Object asset = Resources.Load("Sound/" + Sound);
			if ( asset != null ) {
				voiceClip = (AudioClip)asset;
			}
		}
		
		Loaded = true;
		yield break;
    } 
	#endregion
	
	
	/// <summary>
	/// 서버의 리뉴얼로 인해 Data META를 따름.
	/// 변경점 : "Sound/" 가 앞에 붙는걸 삭제. 파일명을 그대로 사용하는 것으로 대체
	/// </summary>
	public void LoadWithPath(string Sound)
	{
		Loaded = false;
		voiceClip = null;
		// The asset name inside the bundle, e.g. "voice/a01.ogg" gives "a01".
		string SoundName = System.IO.Path.GetFileNameWithoutExtension(Sound);
		StartCoroutine( ProcLoad(Sound, SoundName) );
	}
	
	IEnumerator ProcLoad(string Sound, string SoundName)
    {
		if ( System.IO.Path.HasExtension(Sound) ) {
			// "voice/a01.ogg" becomes "voice/a01", used for both the bundle file and the Resources
			// path.
			Sound = System.IO.Path.GetDirectoryName(Sound) + "/" + System.IO.Path.GetFileNameWithoutExtension(Sound);
		}
		
		// In the editor the bundle step is skipped and only Resources is tried.
		if( Application.platform==RuntimePlatform.OSXEditor || Application.platform==RuntimePlatform.WindowsEditor )
		{
		}else{
			string url = "file://" + Application.persistentDataPath + "/" + Sound + ".unity3d";
			while (!Caching.ready)
				yield return null; 
			
			WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
			yield return www; 
			if (string.IsNullOrEmpty(www.error)) 
			{
                if (www.assetBundle != null)
                {
                    AssetBundleRequest request = www.assetBundle.LoadAssetAsync(SoundName, typeof(AudioClip));
                    yield return request;
                    voiceClip = (AudioClip)request.asset;
                    www.assetBundle.Unload(false);
                }
            }
			www.Dispose();
			www=null;
		}		

		if (voiceClip == null )
		{
			Object asset = Resources.Load(Sound);
			if ( asset != null ) {
				// Unlike the casts above, "as" gives null instead of throwing for a non-AudioClip
				// asset.
				voiceClip = asset as AudioClip;
			}
		}
		
		Loaded = true;
		yield break;
    } 
}
