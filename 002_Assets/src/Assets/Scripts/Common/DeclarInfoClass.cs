/*
 * Manages a terms-information dialog made from the DeclareInfoLayer prefab, which has a scrollable
 * list of text lines. CreateUI creates it inactive under the middle-center anchor, and Start sets
 * localized title and button sprites. Show fills the confirm text from regulation entry 2. It also
 * splits regulation entry 0 into wrapped lines, clones a hidden Dummy row for each line, and sizes
 * the scroll area to fit. OK closes the agreement dialog as well, then hides this layer and runs
 * the callback.
 */
using System.Collections;
using UnityEngine;
using System;

//---------------------------------------------------AS_DeclarInfoClass---------------------------------------------------
public class AS_DeclarInfoClass : MonoBehaviour 
{
	
	public GameObject DeclareInfoLayer;
	
	private Action Callback;
	
	public static AS_DeclarInfoClass instance;
	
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
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(DeclareInfoLayer, AS_Define.GetLocalizationPath() + "/UI/DeclarInfoTextSpriteCollection", false);
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		loader.Reset();
		
		// Without a loaded collection, the labels keep their prefab sprites.
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(DeclareInfoLayer, "BG/Title", CollectionData, "Terms_of_use_title2");
			AS_EditorSetSprite.SetSprite(DeclareInfoLayer, "OKButton/ButtonGraphic/Text", CollectionData, "bu_yes2");
			AS_EditorSetSprite.SetSprite(DeclareInfoLayer, "CancelButton/ButtonGraphic/Text", CollectionData, "bu_no2");
		}
	}	
		
	#endregion	
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{	
		if(AS_DeclarInfoClass.instance == null)
		{
			var resource = Resources.Load ("UIPrefabs/DeclareInfoLayer", typeof(GameObject)) as GameObject;
			var go = Instantiate(resource) as GameObject;
			// The prefab's local position is applied again because setting the parent keeps the
			// world position.
			go.transform.parent = GameObject.Find ("tk2dCamera/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = resource.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(AS_DeclarInfoClass.instance != null)
		{
			Destroy(AS_DeclarInfoClass.instance.DeclareInfoLayer);
			// Clearing the instance here lets CreateUI rebuild the dialog before OnDestroy runs.
			AS_DeclarInfoClass.instance = null;
		}
	}

	public void Show(Action callback)
	{
		DeclareInfoLayer.SetActive(true);
		Callback = callback;
		
		var text = DeclareInfoLayer.transform.Find("ConfirmText");
		text.GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(AS_RegulationTable.Instance.Regulation[2], 22);
		
		// Entry 0 is wrapped with a limit of 23 per line and split at newlines, so each piece
		// becomes one row.
		string[] text2 = StringCommand.LimitMultiLine(AS_RegulationTable.Instance.Regulation[0], 23).Split('\n');
		
		var scr = DeclareInfoLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		// Dummy is an inactive template row, and each clone is placed beside it under the same
		// content container.
		var dummy = scr.contentContainer.transform.Find("Dummy").gameObject;
		GameObject go;
		Vector3 pos;
		pos = new Vector3();
		
		for(int i=0; i < text2.Length; i++)
		{
			// Empty lines are skipped but i still advances, so blank lines leave vertical gaps.
			// For example, "a", "", "b" put rows at -0.045 and -0.135 below the Dummy.
			if(string.IsNullOrEmpty(text2[i]))
			{
				continue;
			}

			go = Instantiate(dummy) as GameObject;
			go.transform.parent = dummy.transform.parent;
			go.transform.localScale = dummy.transform.localScale;
			go.SetActive(true);
			go.transform.Find ("Text").GetComponent<TextMesh>().text = text2[i];
			pos = dummy.transform.localPosition;
			// Each row is offset 0.045 per index down from the Dummy's own position.
			pos.y -= 0.045f * (i + 1);
			go.transform.localPosition = pos;
		}
		
		// The scroll length is the measured content plus a 0.025 margin, so the last row can be
		// scrolled fully into view.
		scr.ContentLength = scr.MeasureContentLength() + 0.025f;
		
		DeclareInfoLayer.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
		
		StartCoroutine(ShowEffect());
	}

	IEnumerator ShowEffect()
	{
		var uiFade = DeclareInfoLayer.GetComponent<UIFadeInOut>();
		uiFade.ScaleEffect(0.2f, true);
		while(!uiFade.IsScaleEnd())
		{
			yield return null;
		}
		
		yield return null;
	}
	
	void OkButton()
	{   
		if(AS_DeclarInfoClass.instance != null)
		{	
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH,"tutorialphase2");
			
			// This relies on AS_DeclarDialogClass.instance being set, because it is used here
			// without a null check. It destroys the agreement dialog's layer before this one is
			// hidden.
			AS_DeclarDialogClass.instance.CloseButton();
			
			if(DeclareInfoLayer != null)
			{
				DeclareInfoLayer.SetActive(false);
			}
			
			if(Callback != null)
			{
				Callback();
			}
		}	
	}
	
	void CloseButton()
	{
		if(AS_DeclarInfoClass.instance != null)
		{
			if(DeclareInfoLayer != null)
			{
				DeclareInfoLayer.SetActive(false);
				// The layer is deactivated first so it disappears in this frame, then it is
				// destroyed.
				Destroy(DeclareInfoLayer);
			}
		}	
	}
}
