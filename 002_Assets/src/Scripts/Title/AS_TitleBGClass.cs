/*
 * Swaps the title background texture for one read from an asset bundle in persistent storage.
 */
using UnityEngine;

public class AS_TitleBGClass : MonoBehaviour
{
	public MeshRenderer meshTitleBG;
	
	private void Start()
	{
		LoadTitleBG();
	}
	
	private void LoadTitleBG()
	{
		if(meshTitleBG != null)
		{
			string filePath = Application.persistentDataPath + "/Other/TitleBG.unity3d";
            
			// The bundle is read only when CheckFile returns false; load errors are logged, not
			// thrown.
			if(!AS_Unity4FileCheckerClass.CheckFile(filePath))
			{
				try
				{
					AssetBundle assetBundle = AssetBundle.LoadFromFile(filePath);
					
					if(assetBundle != null)
					{
						meshTitleBG.material.mainTexture = assetBundle.LoadAsset("TitleBG",typeof(Texture)) as Texture;
						assetBundle.Unload(false);
					}
				}
				catch(System.Exception)
				{
					AS_Log.Error("ERROR: Data Load AssetBundle File: " + filePath);
				}
			}
		}
	}
}
