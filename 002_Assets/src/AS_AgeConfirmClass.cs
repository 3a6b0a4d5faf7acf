/*
 * Runs an age-confirmation dialog built from a prefab whose four child panels are looked up by
 * name in Awake. CreateUI instantiates the prefab under a UI anchor and leaves it inactive.
 * Callers then open it through the static instance with ShowChooseAge or ShowLimit, while Start
 * swaps label sprites from two localized collections loaded one after the other. Choosing under or
 * over 13 stores TypeAge and asks for parental permission, and only accepting copies it into
 * AS_GlobalData.Instance.AgeConfirm. Choosing over 20 writes 3 directly. Every button path ends in
 * Hide, which destroys the layer and clears the instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// --- Class AS_AgeConfirmClass ------------------------------------------------------------------
public class AS_AgeConfirmClass : MonoBehaviour
{
	public GameObject AgeConfirmLayer;
	
	GameObject ChooseAge;
	GameObject ParentalPermission;
	GameObject Limit;
	GameObject NoConfirm;
	
	/// <summary>
	/// Stays 0 until one of the first two age buttons is pressed. The value 3 is never stored here.
	/// </summary>
	int TypeAge = 0;	// 1:under 13 | 2: over 13 | 3:over 20
	tk2dSpriteCollectionData CollectionData;
	public static AS_AgeConfirmClass instance;

	void Awake(){
		// Whichever object ran Awake last is the instance. OnDestroy and DestroyUI clear it.
		instance = this;
		
		// The children must exist under these exact names, or .gameObject on a null Find result
		// throws.
		ChooseAge = AgeConfirmLayer.transform.Find("ChooseAge").gameObject;
		ParentalPermission = AgeConfirmLayer.transform.Find("ParentalPermission").gameObject;
		Limit = AgeConfirmLayer.transform.Find("Limit").gameObject;
		NoConfirm = AgeConfirmLayer.transform.Find("NoConfirm").gameObject;
	}
	
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(AgeConfirmLayer, 
		                                                                                    AS_Define.GetLocalizationPath()+"/UI/AgeTextSpriteCollection", false);
		// Polls once per frame until the loader reports completion.
		while(loader.Loaded == false) { yield return null; }
		CollectionData = loader.Data;
		loader.Reset();

		// If the collection is missing, the prefab's own label sprites are left as they are.
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(ChooseAge, "Title",						CollectionData, "age1_title2");
			AS_EditorSetSprite.SetSprite(ChooseAge, "CloseButton/ButtonGraphic/Text",	CollectionData, "bu_back0");
			AS_EditorSetSprite.SetSprite(ChooseAge, "Button01/ButtonGraphic/Text",	CollectionData, "bu_age_below13");
			AS_EditorSetSprite.SetSprite(ChooseAge, "Button02/ButtonGraphic/Text",	CollectionData, "bu_age_above13");
			AS_EditorSetSprite.SetSprite(ChooseAge, "Button03/ButtonGraphic/Text",	CollectionData, "bu_age_above20");
			
			AS_EditorSetSprite.SetSprite(ParentalPermission, "Title",					CollectionData, "CS_title2_02");
			AS_EditorSetSprite.SetSprite(Limit, "Title",								CollectionData, "age3_title2");
			AS_EditorSetSprite.SetSprite(NoConfirm, "Title",							CollectionData, "age2_title2");
			AS_EditorSetSprite.SetSprite(NoConfirm, "OKButton/ButtonGraphic/Text",	CollectionData, "bu_back0");
		}
		
		loader = AS_AssetsBundleCollectionDataClass.Load(AgeConfirmLayer, 
		                                                 AS_Define.GetLocalizationPath()+"/UI/CommonTextSpriteCollection", true);
		while(loader.Loaded == false) { yield return null; }
		if(loader.Data != null)
		{
			AS_EditorSetSprite.SetSprite(ParentalPermission, "OKButton/ButtonGraphic/Text",	loader.Data, "YES");
			AS_EditorSetSprite.SetSprite(ParentalPermission, "CloseButton/ButtonGraphic/Text",	loader.Data, "NO");
			AS_EditorSetSprite.SetSprite(Limit, "OKButton/ButtonGraphic/Text",	loader.Data, "YES");
		}
		// Reset runs after the sprites are applied, whether or not Data was null.
		loader.Reset();
	}
	
	void OnDestroy(){
		instance = null;
	}
	/// <summary>
	/// Does nothing while an instance exists, so repeated calls don't stack dialogs. It returns
	/// nothing, so callers reach the dialog through instance.
	/// </summary>
	public static void CreateUI(){
		if (instance == null){
			GameObject prefab = Resources.Load("UIPrefabs/AgeConfirmLayer", typeof(GameObject)) as GameObject;
			GameObject obj = GameObject.Instantiate(prefab) as GameObject;
			// Prefers the MainUI camera anchor and keeps the prefab's local position. The fallback
			// anchor gets a fixed z of -400. If neither anchor exists, the object stays at the
			// scene root.
			if (GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)")!= null){
				obj.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
				obj.transform.localPosition = prefab.transform.localPosition;
			}
			else if (GameObject.Find("tk2dCamera/Anchor (MiddleCenter)") != null)
			{
				obj.transform.parent = GameObject.Find ("tk2dCamera/Anchor (MiddleCenter)").transform;
				obj.transform.localPosition = new Vector3(0, 0, -400);
			}
			// start from hide
			obj.SetActive(false);
		}
	}
	
	public static void DestroyUI(){
		if (instance != null){
			// After this, a later CreateUI builds a fresh dialog.
			Destroy(instance.AgeConfirmLayer);
			instance = null;
		}
	}
	
	/// <summary>
	/// This and ShowLimit activate the whole layer. The other Show methods assume it is already
	/// active.
	/// </summary>
	public void ShowChooseAge(){
		AgeConfirmLayer.SetActive(true);
		ChooseAge.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9001), 20);
		ChooseAge.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys (9002);
		ChooseAge.transform.Find("Text2").GetComponent<TextMesh>().text = ST.sys (9003);
		ChooseAge.transform.Find("Text3").GetComponent<TextMesh>().text = ST.sys (9004);

		ChooseAge.SetActive(true);
		ChooseAge.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}

	
	/// <summary>
	/// Reached after the ChooseAge panel is hidden. The layer is still active from ShowChooseAge.
	/// </summary>
	public void ShowParentalPermission(){
		ParentalPermission.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9005), 20);
		ParentalPermission.SetActive(true);
		ParentalPermission.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}
	public void ShowNoConfirm(){
		NoConfirm.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9006), 20);
		NoConfirm.SetActive(true);
		NoConfirm.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}
	
	public void ShowLimit(){
		AgeConfirmLayer.SetActive(true);
		Limit.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9008), 20);
			
		Limit.SetActive(true);
		Limit.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}
	/// <summary>
	/// Hide destroys the layer and nulls instance, so the dialog cannot be shown again without
	/// CreateUI.
	/// </summary>
	public void Hide(){
		AgeConfirmLayer.SetActive(false);
		DestroyUI();
	}

	//Button
	//AgeConfirm
	void ChooseAge13Button(){
		// Nothing is saved globally yet. The choice only takes effect if permission is then
		// granted.
		TypeAge = 1;
		ChooseAge.SetActive(false);
		ShowParentalPermission();
	}
	
	void ChooseOver13Button(){
		TypeAge = 2;
		ChooseAge.SetActive(false);
		ShowParentalPermission();
	}
	
	/// <summary>
	/// Over 20 skips the parental step and saves the age class at once.
	/// </summary>
	void ChooseOver20Button(){
		AS_GlobalData.Instance.AgeConfirm = 3;
		ChooseAge.SetActive(false);
		Hide();
	}
	
	void ChooseCloseButton(){
		Hide();
	}
	
	void ParentalPermissionButton(){
		// Along the ChooseAge path TypeAge is 1 or 2 here.
		AS_GlobalData.Instance.AgeConfirm = TypeAge;
		Hide();
	}
	
	/// <summary>
	/// Declining saves nothing. The NoConfirm panel's close button then calls Hide.
	/// </summary>
	void ParentalPermissionCloseButton(){
		ParentalPermission.SetActive(false);
		ShowNoConfirm();
	}

	void NoConfirmCloseButton(){
		Hide();
	}
	
	void LimitCloseButton(){
		Hide();
	}

}
