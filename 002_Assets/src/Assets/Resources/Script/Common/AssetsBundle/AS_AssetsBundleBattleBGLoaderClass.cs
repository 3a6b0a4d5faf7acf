/*
 * Loads a battle background prefab by ID. It tries a bundle at
 * persistentDataPath/BattleBG/bgNN.unity3d first, then the Resources prefab BattleBG/NN, then
 * BattleBG/bg06; ID 7 gives bg07.unity3d and BattleBG/07. Callers call Load, then poll Loaded and
 * read newBG, which stays null if all three sources fail.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleBattleBGLoaderClass : MonoBehaviour 
{
	public bool Loaded = false;
	public GameObject newBG = null;
	
	public void Reset()
	{
		Loaded = false;
		newBG = null;
	}
	
	public void Load(int BGId)
	{
		Loaded = false;
		newBG = null;
		
		StartCoroutine(ProcLoad(BGId));
	}
	
	private IEnumerator ProcLoad(int BGId)
	{
		newBG = null;
		
		string url = Application.persistentDataPath+string.Format("/BattleBG/bg{0:D2}.unity3d",BGId);
		
		url = "file://"+url;
		
		while(!Caching.ready)
		{
			yield return null;
		}
		
		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		
		yield return www;
		
		if(string.IsNullOrEmpty(www.error) && www.assetBundle != null)
		{
			newBG = Instantiate(www.assetBundle.mainAsset) as GameObject;
			
			// Unload(false) keeps the assets that the instantiated background still uses.
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		
		if(newBG == null)
		{
			GameObject tgo = Resources.Load("BattleBG/"+string.Format("{0:D2}",BGId),typeof(GameObject)) as GameObject;
			if(tgo)
			{
				newBG = Instantiate(tgo) as GameObject;
			}
		}
		
		if(newBG == null)
		{
			GameObject tgo = Resources.Load("BattleBG/"+"bg06",typeof(GameObject)) as GameObject;
			if(tgo)
			{
				newBG = Instantiate(tgo) as GameObject;
			}
		}
		
		Loaded = true;
	}
}
