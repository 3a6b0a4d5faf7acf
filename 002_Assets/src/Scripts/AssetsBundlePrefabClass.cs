/*
 * Loads a prefab from a .unity3d asset bundle under the persistent data path and keeps an inactive
 * instance of its main asset in Data. If the bundle fails or has no main asset, it falls back to
 * Resources.Load on the same path. The static Load attaches or reuses the component, resets it and
 * starts loading. The instance Load then either fetches right away or waits in WaitCaching until
 * Caching is ready. Callers poll Loaded, which WaitLoad sets when it finishes even if Data is
 * still null.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic; 

public class AS_AssetsBundlePrefabClass : MonoBehaviour 
{
	public bool Loaded;
	public GameObject Data;
	public WWW www;
	
	void OnDestroy()
	{
		Reset();
	}
	
	public void Reset()
	{
		Loaded = false;
		Data = null;
		if( www != null )
		{
			www.Dispose();
			www = null;
		}
	}

	public static AS_AssetsBundlePrefabClass Load(GameObject go, string path, bool force = false)
	{
		AS_AssetsBundlePrefabClass prefab = go.GetComponent<AS_AssetsBundlePrefabClass>();
		if( prefab == null )
			prefab = go.AddComponent<AS_AssetsBundlePrefabClass>();

		prefab.Reset();

		prefab.Load(path,force);
		return prefab;
	}

	public void Load(string path, bool force=false)
	{
		Loaded = false;
		Data = null;

		string url = "file://" + Application.persistentDataPath + "/" + path + ".unity3d" ; 
		
		if( Caching.ready || force) 
		{	
			www = (force || !AS_GlobalData.Instance.LoadFromCache) ? new WWW(url) : WWW.LoadFromCacheOrDownload(url,1);
			StartCoroutine( WaitLoad(www,path) );
		} else {
			StartCoroutine( WaitCaching(url,path) );
		}
    } 

	IEnumerator WaitCaching(string url,string path)
	{
		while( !Caching.ready ) 
			yield return null;
		
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		StartCoroutine( WaitLoad(www,path) );
	}

	IEnumerator WaitLoad( WWW www, string path )
	{
		yield return www;
		if( !string.IsNullOrEmpty(www.error) ) 
		{ 
			AS_Log.Log("Error or time out : " + www.error);
			Data = null;
		} else {
			if( www.assetBundle != null ) 
			{ 
				if( www.assetBundle.mainAsset != null )
				{
					Data = (GameObject)Instantiate(www.assetBundle.mainAsset);
				}
				www.assetBundle.Unload(false); //Load한 메인 에셋헙에서 로딩된 AssetBundle을 해제해줌.
			}
		}
		
		www.Dispose();
		www = null;

		if( Data == null ) 
		{
			UnityEngine.Object asset = Resources.Load(path);
			if ( asset ) {
				Data = (GameObject)Instantiate(asset);
			}
		}

		if( Data != null )
		{
			// The instance stays hidden until the caller activates it.
			Data.SetActive(false);			
		}
		
		Loaded = true;
		
		yield break;
	}
}
