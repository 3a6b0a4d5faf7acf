/*
 * Loads a music clip. Load adds the "BGM/" prefix and LoadWithPath uses the path as given. Outside
 * the editor it reads persistentDataPath/<path>.unity3d and loads the clip named after the file,
 * so Load("X") asks BGM/X.unity3d for clip X. A failed bundle falls back to an async Resources
 * load. After that come a blocking Resources load of the same path and finally "BGM/Wind Element".
 * Loaded is set only once every step has run.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleBattleBGMClass : MonoBehaviour 
{
	public bool Loaded = false;
	public AudioClip bgmClip = null;
	
	public void Reset()
	{
		Loaded = false;
		bgmClip = null;
	}
	
	public void LoadWithPath(string Bgm)
	{
		Loaded = false;
		bgmClip = null;
		
		StartCoroutine(ProcLoad(Bgm));
	}
	public void Load(string Bgm)
	{
		Loaded = false;
		bgmClip = null;
		
		Bgm = "BGM/"+Bgm;
		
		StartCoroutine(ProcLoad(Bgm));
	}
	
	private IEnumerator ProcLoad(string Bgm)
	{
		bgmClip = null;
		
		// In the editor the bundle step is skipped and the clip comes from Resources alone.
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
		{
		}
		else
		{
			string url = "file://"+Application.persistentDataPath+"/"+Bgm+".unity3d";
			
			while(!Caching.ready)
			{
				yield return null;
			}
			
			WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
			
			yield return www;
			
			if(string.IsNullOrEmpty(www.error) && www.assetBundle != null)
			{
				string BGMName = System.IO.Path.GetFileNameWithoutExtension(Bgm);
				AssetBundleRequest request = www.assetBundle.LoadAssetAsync(BGMName,typeof(AudioClip));
				yield return request;
				
				bgmClip = request.asset as AudioClip;
				
				www.assetBundle.Unload(false);
			}
			else
			{
				ResourceRequest resReq = Resources.LoadAsync(Bgm);
				yield return resReq;
				// Waits frame by frame until the request reports done before reading its asset.
				while (!resReq.isDone)
					yield return null;
				if(resReq.asset!=null)
				{
					bgmClip = resReq.asset as AudioClip;
				}
			}
			www.Dispose();
		}
		
		if(bgmClip == null)
		{
			Object tgo = Resources.Load(Bgm);
			if(tgo)
			{
				bgmClip = tgo as AudioClip;
			}
		}
		
		if(bgmClip == null)
		{
			bgmClip = Resources.Load("BGM/Wind Element") as AudioClip;
		}
		
		Loaded = true;
	}
}
