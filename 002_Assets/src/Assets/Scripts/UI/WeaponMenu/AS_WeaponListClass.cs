/*
 * Wraps a weapon list built by MS_WeaponListClass.CreateUI. This component is added to that object
 * at runtime, so Instance is set in CreateUI rather than in Awake. Show hands control to the
 * wrapped list and wires the back bar to return to the weapon menu.
 */
using UnityEngine;

public class AS_WeaponListClass : MonoBehaviour {

	public GameObject WeaponMain;
	
	public static AS_WeaponListClass Instance;
	
	public GameObject TitleLayer;
		
	// Use this for initialization
	void Start () {
	}
	
	public static void CreateUI()
	{
		if(Instance == null) {
			GameObject go = MS_WeaponListClass.CreateUI(GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)"));		
			Instance = go.AddComponent<AS_WeaponListClass>();
			Instance.WeaponMain = go;
			Instance.gameObject.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(Instance != null) {
			GameObject.Destroy(Instance.gameObject);
			Instance = null;
		}
		AS_CharacterListWeaponClass.DestroyUI();
	}
	
	public void Show()
	{
		// TitleLayer is re-read from the wrapped list on every Show; Hide later reparents it.
		TitleLayer = WeaponMain.GetComponent<MS_WeaponListClass>().TitleLayer;
		AS_BackBarClass.Show(OnBackButtonClick, TitleLayer);
		
		gameObject.SetActive(true);
		WeaponMain.GetComponent<MS_WeaponListClass>().Show(0,0,0, gameObject);
	}
	
	public void Hide()
	{
		AS_BackBarClass.Hide();
		
		TitleLayer.transform.parent = transform;
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void OnBackButtonClick()
	{
		AS_MainButtonBarClass.instance.ToWeaponMenu();
	}
}
