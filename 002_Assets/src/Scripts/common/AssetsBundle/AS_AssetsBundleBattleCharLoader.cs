/*
 * Loads a battle character prefab after turning charId into its battle ID through the character
 * table's alias lookup. It tries a bundle at
 * persistentDataPath/BattleChar/BattleCharNNNNPrefab.unity3d, then the matching Resources prefab;
 * ID 12 gives BattleChar0012Prefab. There is no default character, so newChar stays null when both
 * fail, yet Loaded still turns true. Reset clears only Loaded and keeps the last newChar.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleBattleCharLoaderClass : MonoBehaviour 
{
	public bool Loaded = false;
	public GameObject newChar = null;
	
	public void Reset()
	{
		Loaded = false;
	}
	
	public void LoadAndResolvingAlias(int charId)
	{
		Loaded = false;
		newChar = null;
		
		StartCoroutine(ProcLoad(AS_CharacterTable.Instance.ResolveBattleCharAlias(charId)));
	}
	
	private IEnumerator ProcLoad(int battleCharId)
	{
		newChar = null;
		
		string url = "file://"+Application.persistentDataPath+string.Format("/BattleChar/BattleChar{0:D4}Prefab.unity3d",battleCharId);
		
		while(!Caching.ready)
		{
			yield return null;
		}
		
		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		
		yield return www;
		
		if(string.IsNullOrEmpty(www.error) && www.assetBundle != null)
		{
			newChar = Instantiate(www.assetBundle.mainAsset) as GameObject;
			
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		
		if(newChar == null)
		{
			Object tgo = Resources.Load("BattleChar/BattleChar"+string.Format("{0:D4}",battleCharId)+"Prefab");
			if(tgo)
			{
				GameObject UnityObj = tgo as GameObject;
				if(UnityObj)
				{
					newChar = Instantiate(UnityObj) as GameObject;
				}
			}
		}
		
		Loaded = true;
	}
}
