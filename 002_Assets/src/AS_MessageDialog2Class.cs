/*
 * A popup offering four shortcuts: sell, upgrade, evolve and shop. Each one calls the main button
 * bar and then destroys the dialog. CreateUI builds it hidden from a prefab under "Anchor
 * (MiddleCenter)", and Show activates it with a scale-in effect. Start fills the text and relabels
 * the buttons with sprites from the main button bar's collection.
 */
using UnityEngine;

public class AS_MessageDialog2Class : MonoBehaviour
{	
	public static AS_MessageDialog2Class instance;
	UIFadeInOut DlgFadeInOut;
	AS_BackButtonClass BackButtonChecker;
	tk2dSpriteCollectionData CollectionData; 

	void Awake()
	{
		instance = this;
		DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
	}
	
	void Start()
	{
		transform.Find("Text1").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine( ST.sys(102),17);
		// If the main button bar or its collection is missing, the prefab's own label sprites stay
		// in place.
		LoadCollectionData();
	}

	void LoadCollectionData()
	{
		if( AS_MainButtonBarClass.instance != null )
		{
			CollectionData = AS_MainButtonBarClass.instance.CollectionData; 
			if( CollectionData != null )
			{
				AS_EditorSetSprite.SetSprite( gameObject , "SellButton/ButtonGraphic/Text" , CollectionData , "menu-sell");
				AS_EditorSetSprite.SetSprite( gameObject , "UpgradeButton/ButtonGraphic/Text" , CollectionData , "menu-compose");
				AS_EditorSetSprite.SetSprite( gameObject , "EvolveButton/ButtonGraphic/Text" , CollectionData , "menu-evolve");
				AS_EditorSetSprite.SetSprite( gameObject , "ShopButton/ButtonGraphic/Text" , CollectionData , "menu-button3");
			}
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	void Update()
	{		
		// The back button closes the dialog, the same as the close button.
		if( BackButtonChecker.IsBackButtonClick(true) )
		{
			CloseButtonClick();
		}
	}
	
	static public void CreateUI()
	{
		// Only one dialog exists at a time; a call while one exists does nothing.
		if( instance == null )
		{
			GameObject prefab = Resources.Load("UIPrefabs/MessageDialog2", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			go.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			go.SetActive( false );
		}
	}
	
	static public void DestroyUI()
	{
		if( instance != null )
		{
			Destroy( instance.gameObject );
			// instance is cleared right away instead of waiting for OnDestroy, so CreateUI can
			// build a new dialog in the same frame.
			instance = null;
		}
	}
	
	public void Show() 
	{
		gameObject.SetActive(true);
		// Scale-in effect lasting 0.2 seconds.
		DlgFadeInOut.ScaleEffect(0.2f , false);
	}
	public void UpgradeClick()
	{
		AS_MainButtonBarClass.instance.ToUpgrade();
		DestroyUI();
	}
	public void EvolveClick()
	{
		AS_MainButtonBarClass.instance.ToEvolve();
		DestroyUI();
	}
	public void SellClick()
	{
		AS_MainButtonBarClass.instance.ToSell();
		DestroyUI();
	}
	public void ShopClick()
	{
		AS_MainButtonBarClass.instance.ToShop();
		DestroyUI();
	}
	public void CloseButtonClick()
	{
		DestroyUI();
	}
}
