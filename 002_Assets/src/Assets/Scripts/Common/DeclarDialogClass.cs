/*
 * Manages an agreement dialog made from the DeclareDialogLayer prefab. CreateUI creates it
 * inactive under the middle-center anchor when no instance exists, and Awake registers the static
 * instance. Start loads a localized sprite collection to set the title and button labels. Show
 * activates the layer, fills the confirm text from regulation entry 7, stores the callback and
 * plays a scale-in. OkButton hides the layer and runs the callback, while CloseButton destroys the
 * layer.
 */
using System.Collections;
using UnityEngine;
using System;

//---------------------------------------------------AS_DeclarDialogClass---------------------------------------------------
public class AS_DeclarDialogClass : MonoBehaviour 
{
	
	public GameObject DeclarDialogLayer;
	
	private Action Callback;
	
	public static AS_DeclarDialogClass instance;
	
	private tk2dSpriteCollectionData CollectionData;

	void Awake()
	{
		instance = this;	
	}
	
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}
	
	#region SpriteCollection
	IEnumerator LoadCollectionData()
	{
		// The localized collection is loaded through an asset-bundle loader attached to the layer,
		// and this coroutine waits each frame until it reports Loaded.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(DeclarDialogLayer, AS_Define.GetLocalizationPath() + "/UI/DeclarDialogTextSpriteCollection", false);
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		loader.Reset();
		
		// If no collection was loaded, the labels keep the sprites they have in the prefab.
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(DeclarDialogLayer, "BG/Title", CollectionData, "beforeplaying_title2");
			AS_EditorSetSprite.SetSprite(DeclarDialogLayer, "OKButton/ButtonGraphic/Text", CollectionData, "bu_agree");
			AS_EditorSetSprite.SetSprite(DeclarDialogLayer, "CancelButton/ButtonGraphic/Text", CollectionData, "bu_disagree");
			AS_EditorSetSprite.SetSprite(DeclarDialogLayer, "ShowButton/ButtonGraphic/Text", CollectionData,"bu_termsofuse_2");
		}
	}	
		
	#endregion	
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{	
		if(AS_DeclarDialogClass.instance == null)
		{
			var resource = Resources.Load("UIPrefabs/DeclareDialogLayer", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(resource) as GameObject;
			// Setting transform.parent keeps the world position, so the prefab's local position is
			// applied again after reparenting.
			go.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = resource.transform.localPosition;
			// The dialog stays hidden until Show is called.
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(AS_DeclarDialogClass.instance != null)
		{
			// The static instance is cleared at once instead of waiting for OnDestroy, so CreateUI
			// can build a new dialog right away.
			Destroy(AS_DeclarDialogClass.instance.DeclarDialogLayer);
			AS_DeclarDialogClass.instance = null;
		}
	}

	public void Show(Action callback)
	{
		DeclarDialogLayer.SetActive(true);
		Callback = callback;
		
		var text = DeclarDialogLayer.transform.Find("ConfirmText");
		// The regulation text is wrapped with a limit of 22 per line.
		text.GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(AS_RegulationTable.Instance.Regulation[7], 22);
		
		// The layer starts at 0.2 scale before the scale effect runs.
		DeclarDialogLayer.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
		
		StartCoroutine(ShowEffect());
	}

	IEnumerator ShowEffect()
	{
		var uiFade = DeclarDialogLayer.GetComponent<UIFadeInOut>();
		uiFade.ScaleEffect(0.2f, true);
		while(!uiFade.IsScaleEnd())
		{
			yield return null;
		}
		
		yield return null;
	}

	void ShowButton()
	{
		Application.OpenURL(ST.sys(550));
	}
	
	void OkButton()
	{   
		if(AS_DeclarDialogClass.instance != null)
		{	
			// The statistics event is sent before the dialog is hidden and the callback runs.
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH,"tutorialphase2");
			
			if(DeclarDialogLayer != null)
			{
				DeclarDialogLayer.SetActive(false);
			}
			
			if(Callback != null)
			{
				Callback();
			}
		}	
	}
	
	public void CloseButton()
	{
		if(AS_DeclarDialogClass.instance != null)
		{
			if(DeclarDialogLayer != null)
			{
				DeclarDialogLayer.SetActive(false);
				// The layer is deactivated first, so it disappears in this frame before Destroy
				// takes effect.
				Destroy(DeclarDialogLayer);
			}
		}	
	}
}
