/*
 * Shows a dialog whose cancel button text is set from the common text sprite collection, which
 * loads asynchronously on Start. Show activates the object and runs a scale effect, and the cancel
 * button plays a scale-hide effect and deactivates the object once it finishes. FadeInOut is
 * fetched in Awake so that Show and HideEff can both use it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_ReviveDialogClass : MonoBehaviour
{

    private UIFadeInOut FadeInOut;
    private tk2dSpriteCollectionData CollectionData;
    public static AS_ReviveDialogClass instance;

    void Awake()
    {
        this.FadeInOut = this.gameObject.GetComponent<UIFadeInOut>();
    }
    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    private IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
        while (!loader.Loaded)
        {
            yield return null;
        }
        // The data is kept after the loader is reset. If no data arrives, the cancel button keeps
        // its prefab text.
        this.CollectionData = loader.Data;
        loader.Reset();
        if (this.CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(gameObject, "CancelButton/ButtonGraphic/Text", this.CollectionData, "NO");
        }
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        instance = null;
    }

    void Show()
    {
        this.gameObject.SetActive(true);
        this.FadeInOut.ScaleEffect(0.2f, false);
    }

    void Hide()
    {
    }

    public void CancelButtonClick()
    {
        StartCoroutine(HideEff());
    }

    private IEnumerator HideEff()
    {
        this.FadeInOut.ScaleHideEffect(false);
        // The do-while yields one frame before the first IsScaleHideEnd check, and the object
        // deactivates only after the hide effect reports it has ended.
        do
        {
            yield return null;
        }
        while (!this.FadeInOut.IsScaleHideEnd());
        this.gameObject.SetActive(false);
    }
    public void UseReviveItemButtonClick()
    {
        
    }

    public void UseMagicStoneButtonClick()
    {
        
    }
    
}
