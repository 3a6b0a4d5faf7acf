/*
 * Shows a popup panel for a special shop item and keeps one live copy in the static instance
 * field, which Awake sets. CreateUI and CreateUIInBattle build the panel from a prefab under a UI
 * anchor and leave it inactive, but only when no instance exists. A caller then calls Show with a
 * banner texture, a description and a callback. Show turns the panel on and starts a scale effect,
 * and a coroutine writes the wrapped description rows once that effect ends. Start separately
 * loads localized text sprites for the buy and cancel buttons, and DestroyUI clears instance so
 * the next create call builds a new panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AS_ShopSpecialGoodsClass : MonoBehaviour
{	
    public tk2dSpriteCollectionData CollectionData;

	public static AS_ShopSpecialGoodsClass instance;
	
	/// <summary>
	/// Show stores this callback and OKButton invokes it; CloseButton destroys the panel without
	/// calling it.
	/// </summary>
	private Action Callback = null;

    void Awake()
    {
		instance = this;
    }

    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/ShopSpecialTextSpriteCollection", false);
        // Checks once per frame until the loader reports it is done; Data may still be null, which
        // skips the sprite assignment.
        while (!loader.Loaded)
        {
            yield return null;
        }
        this.CollectionData = loader.Data;
        loader.Reset();
        if (this.CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(this.gameObject, "BuyButton/ButtonGraphic/Text", this.CollectionData, "text_BuyStone");
        }

        loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
        while (!loader.Loaded)
        {
            yield return null;
        }
        if (loader.Data != null)
        {
        	// The cancel button takes its text from the common collection rather than the
        	// shop-specific one.
        	AS_EditorSetSprite.SetSprite(this.gameObject, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
        }
        loader.Reset();

    }

    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject prefab = Resources.Load("UIPrefabs/ShopSpecialGoods", typeof(GameObject)) as GameObject;
            GameObject obj = GameObject.Instantiate(prefab) as GameObject;
            obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            obj.transform.localPosition = prefab.transform.localPosition;
            obj.SetActive(false);
        }
    }

    public static void CreateUIInBattle()
    {
        if (instance == null)
        {
            GameObject prefab = Resources.Load("UIPrefabs/ShopSpecialGoods", typeof(GameObject)) as GameObject;
            GameObject obj = GameObject.Instantiate(prefab) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			Vector3 tmp_position = prefab.transform.localPosition;
			// In battle the panel keeps the prefab's x and y but sits at z -250 under the battle
			// camera's anchor.
			tmp_position.z = -250f;
			obj.transform.localPosition = tmp_position;
            obj.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
			UnityEngine.Object.Destroy(instance.gameObject);
			// Clearing the static reference lets the next create call pass its null check and
			// build a fresh panel.
			instance = null;
        }
    }

    public void Show(Texture texture, string des, Action callback)
    {
		Callback = callback;
		
        this.gameObject.SetActive(true);
        this.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.20f , false);

		MeshRenderer bullet = this.transform.Find("Banner").GetComponent<MeshRenderer>();
        bullet.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
        bullet.material.mainTexture = texture;
        // If the texture is null the banner renderer is hidden, so nothing is drawn instead of an
        // untextured quad.
        bullet.GetComponent<Renderer>().enabled = bullet.material.mainTexture != null;
		
		StartCoroutine(coWaitFade(des));
    }
	
	IEnumerator coWaitFade(string des)
	{
		UIFadeInOut fade = this.gameObject.GetComponent<UIFadeInOut>();
		// Waits for the ScaleEffect started in Show, so rows are laid out only after the panel
		// finishes scaling.
		while (fade.IsScaleEnd() == false)
		{
			yield return null;
		}		
		
        GameObject dummy = this.transform.Find("ScrollableArea/Content/Dummy").gameObject;
        // Each wrapped line becomes one clone of the Dummy row, which is itself left as a
        // template.
        List<string> desList = StringCommand.LimitMultiLineArray(des, 18);
        for (int i = 0; i < desList.Count ; ++i)
        {
            GameObject obj = GameObject.Instantiate(dummy) as GameObject;
            obj.SetActive(true);
            obj.transform.parent = dummy.transform.parent;
            obj.transform.localScale = dummy.transform.localScale;

            AS_Localization localization = AS_ProjectSetting.Instance.localization;
            switch(localization)
            {
                case AS_Localization.TH: 
                    obj.transform.Find("Text").GetComponent<TextMesh>().characterSize = 11.0f;
                    break;
                
                default:
                    obj.transform.Find("Text").GetComponent<TextMesh>().characterSize = 12.0f;
                    break;
            }
            obj.transform.Find("Text").GetComponent<TextMesh>().text = desList[i];
            // Rows stack downward 0.06 apart: row 0 sits at the dummy's position and row 2 sits
            // 0.12 below it.
            obj.transform.localPosition = dummy.transform.localPosition + new Vector3(0, -0.06f * i, 0);
        }
        tk2dUIScrollableArea scrollArea = this.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
        // The scroll length follows the row spacing plus a 0.05 margin, so 5 lines give 5 × 0.06 +
        // 0.05 = 0.35.
        scrollArea.ContentLength = desList.Count * 0.06f + 0.05f;		
	}

    void OKButton()
    {
		if (Callback != null)
		{
			// The callback runs before the panel is destroyed.
			Callback.Invoke();
		}
        DestroyUI();
    }

    void CloseButton()
    {
        DestroyUI();
    }


}
