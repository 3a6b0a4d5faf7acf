/*
 * Loads a tk2d sprite collection from a .unity3d bundle under the persistent data path, falling
 * back to a Resources asset of the same path. The static Load reuses or adds the component, resets
 * it and starts the fetch, and coroutines wait for caching if needed, then for the download, then
 * set Data and finally Loaded.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleCollectionDataClass : MonoBehaviour 
{
	public bool Loaded = false;
	public tk2dSpriteCollectionData Data = null;
	public WWW www = null;
	
	void OnDestroy()
	{
		Reset();
	}
	
	public void Reset()
	{
		Loaded = false;
		Data = null;
		if(www != null)
		{
			www.Dispose();
			www = null;
		}
	}
	
	static public AS_AssetsBundleCollectionDataClass Load(GameObject go, string path, bool force = false)
		{
			AS_AssetsBundleCollectionDataClass loader = go.GetComponent<AS_AssetsBundleCollectionDataClass>();
			if(loader == null)
			{
				loader = go.AddComponent<AS_AssetsBundleCollectionDataClass>();
			}
			
			loader.Reset();
			loader.Load(path,force);
			
			return loader;
		}
	
	public void Load(string path, bool force = false)
	{
		Loaded = false;
		
		Data = null;
		
		// When this check returns true, no coroutine starts and Loaded stays false.
		if(!AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath+"/"+path+".unity3d"))
		{
			string url = "file://"+Application.persistentDataPath+"/"+path+".unity3d";
			if(Caching.ready || force)
			{
				// Force or a disabled cache flag loads the file directly; otherwise the cached
				// copy with version 1 is used.
				www = force || !AS_GlobalData.Instance.LoadFromCache ? new WWW(url) : WWW.LoadFromCacheOrDownload(url,1);
				StartCoroutine(WaitLoad(www,path));
			}
			else
			{
				StartCoroutine(WaitCaching(url,path));
			}
		}
	}
	
	private IEnumerator WaitCaching(string url, string path)
	{
		while(!Caching.ready)
		{
			yield return null;
		}
		
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		
		StartCoroutine(WaitLoad(www,path));
	}
	
	private IEnumerator WaitLoad(WWW www, string path)
	{
		yield return www;
		
		if(!string.IsNullOrEmpty(www.error))
		{
			AS_Log.Log("Error or time out : "+www.error);
			Data = null;
		}
		else if(www.assetBundle != null)
		{
			if(www.assetBundle.mainAsset != null)
			{
				Data = (www.assetBundle.mainAsset as GameObject).GetComponent<tk2dSpriteCollectionData>();
			}
			// Unload(false) frees the bundle but keeps the loaded objects, so Data stays usable.
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		this.www = null;
		
		if(Data == null )
		{
			Object obj = Resources.Load(path);
			if(obj)
			{
				Data = (obj as GameObject).GetComponent<tk2dSpriteCollectionData>();
			}
		}
		
		// This is set even when both sources failed and Data is null.
		Loaded = true;
	}
}
