/*
 * Starts loading a localized sort-label sprite collection on Start, waiting frame by frame until
 * the loader finishes, then applies it to the child "Text" sprite. The public field is overwritten
 * with whatever was loaded, and nothing is applied if that is null.
 */
using System.Collections;
using UnityEngine;

public class AS_CharSortTitleClass 
	: MonoBehaviour {
	// 元件
	public tk2dSpriteCollectionData CollectionData	= null;
	
	// 初始化
	void Start() {
		StartCoroutine(LoadCollectionData());
	}
	
	// Load 本地化資源
	IEnumerator LoadCollectionData() {
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(
					gameObject,
					AS_Define.GetLocalizationPath() + "/UI/CharSortTextSpriteCollection",
					true );
		while(!loader.Loaded) {
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset();

		if(CollectionData != null) {
			AS_EditorSetSprite.SetSprite(gameObject, "Text",
								  CollectionData);
		}
	}
}
