/*
 * Runs a popup that lists achievement names. CreateUI instantiates the prefab under whichever tk2d
 * middle-centre anchor exists. Awake registers the singleton and fills the header texts, and Start
 * loads a localized sprite collection for the OK button. Names come from AddAchievement or from
 * Show, and once the scale-in effect ends, coShow clones a hidden Dummy row for each name.
 * DestroyUI destroys the layer and clears the singleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_AchievementResultClass : MonoBehaviour {
	
	public GameObject ResultLayer;
	/// <summary>
	/// Names to list: AddAchievement appends to this list, while Show(List) replaces it.
	/// </summary>
	private List<string> stringList = new List<string>();
	private tk2dSpriteCollectionData CollectionData;

	public static AS_AchievementResultClass instance;
	
	void Awake()
	{
		instance = this;
		
		TextMesh msgtext = ResultLayer.transform.Find("BGFrame/Text").GetComponent<TextMesh>();
		string staticText = ST.sys(1251);
		ResultLayer.transform.Find("BGFrame/Text/Text4").GetComponent<TextMesh>().text = staticText;
		ResultLayer.transform.Find("BGFrame/Text/Text3").GetComponent<TextMesh>().text = staticText;
		ResultLayer.transform.Find("BGFrame/Text/Text2").GetComponent<TextMesh>().text = staticText;
		ResultLayer.transform.Find("BGFrame/Text/Text1").GetComponent<TextMesh>().text = staticText;
		msgtext.text = staticText;
	}
	
	// Use this for initialization
	void Start () {
		StartCoroutine(LoadCollectionData());
	}
	
	private IEnumerator LoadCollectionData()
	{
		string path = AS_Define.GetLocalizationPath()+"/UI/CommonTextSpriteCollection";
		
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ResultLayer, path, true);
		// Polls each frame until the bundle loader reports done. Data is read before Reset, and
		// the button sprite is set only if data arrived.
		while (loader.Loaded == false)
		{
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset();
		if (CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(ResultLayer, "OKButton/ButtonGraphic/Text", CollectionData, "YES");
		}
	}
	
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/AchievementResultLayer", typeof(GameObject)) as GameObject;
			GameObject obj = (GameObject)GameObject.Instantiate(prefab);
			
			// Prefers the anchor under tk2dCamera and falls back to the one under tk2dCamera
			// MainUI. The prefab's localPosition is copied afterwards because assigning parent
			// keeps the world position.
			if (GameObject.Find("tk2dCamera/Anchor (MiddleCenter)") != null)
				obj.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			else
				obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
				
			obj.transform.localPosition = prefab.transform.localPosition;
			
			obj.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.ResultLayer);
			instance = null;
		}
	}
	
	
	public void Show()
	{
		ResultLayer.SetActive(true);
		ResultLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		StartCoroutine(coShow());
	}
	
	public void Show(List<string> msg)
	{
		// This replaces, rather than extends, any names added earlier with AddAchievement.
		stringList = msg;
		ResultLayer.SetActive(true);
		ResultLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		StartCoroutine(coShow());
	}
	
	private IEnumerator coShow()
	{
		UIFadeInOut fade = ResultLayer.GetComponent<UIFadeInOut>();
		// Rows are built only after the scale effect finishes, one frame check at a time.
		while (fade.IsScaleEnd() == false)
		{
			yield return null;
		}
		
		tk2dUIScrollableArea ScrollableArea = ResultLayer.transform.Find("AchievementList/ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		
		// Dummy is the row template: each clone is activated and given the same parent and scale,
		// and the template itself is left untouched.
		GameObject dummy = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
		
		for (int i = 0; i < stringList.Count; i++)
		{
			GameObject newItem = (GameObject)GameObject.Instantiate(dummy);
			newItem.SetActive(true);
			newItem.transform.parent = dummy.transform.parent;

			newItem.transform.localScale = dummy.transform.localScale;
			
			// Each row sits 0.07 below the previous one, starting 0.01 below the template. For
			// example, row index 2 is at -0.15.
			newItem.transform.localPosition = dummy.transform.localPosition + new Vector3(0, -0.01f -0.07f*i, 0);
			newItem.transform.Find("Name").GetComponent<TextMesh>().text = stringList[i];
			// Thai text gets a fixed character size of 9.
			if (AS_ProjectSetting.Instance.localization == AS_Localization.TH_TH)
			{
				newItem.transform.Find("Name").GetComponent<TextMesh>().characterSize = 9;
			}
		}
		// The content length is one 0.07 row per name plus one spare row, so 3 names give 0.28.
		ScrollableArea.ContentLength = Mathf.Abs(-0.07f*stringList.Count)+0.07f ;
	}
	
	public void AddAchievement(string str)
	{
		stringList.Add(str);
	}
	
	/// <summary>
	/// Closing destroys the layer instead of hiding it, so the popup must be created again with
	/// CreateUI before its next use.
	/// </summary>
	private void CloseButton()
	{
		DestroyUI();
	}
}
