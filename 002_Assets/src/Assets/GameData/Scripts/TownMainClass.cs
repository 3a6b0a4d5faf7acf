/*
 * Town screen controller that shows or hides TownLayer. On an alchemy or battle click it first
 * hides the current screen through the button bar, then registers the new screen's Hide for the
 * next switch and shows that screen.
 */
using UnityEngine;

public class AS_TownMainClass : MonoBehaviour {

	public GameObject TownLayer;
	
	AS_MainButtonBarClass MainButtonBarClass;
	AS_AlchemyClass AlchemyClass;
	AS_BattleListClass BattleListClass;
	
	void Awake()
	{
		GameObject buf = GameObject.Find ("AlchemyMain");
		if (buf != null)
		{
			AlchemyClass = buf.GetComponent <AS_AlchemyClass>();
		}
		buf = GameObject.Find ("MainButtonBar");
		if (buf != null)
		{
			MainButtonBarClass = buf.GetComponent <AS_MainButtonBarClass>();
		}
		buf = GameObject.Find ("BattleListMain");
		if (buf != null)
		{
			BattleListClass = buf.GetComponent <AS_BattleListClass>();
		}
	}

	void Start () {
		// The layer starts hidden until Show is called.
		TownLayer.SetActive (false);
	}
	
	void Update () {
	
	}
	
	public void Show()
	{
		TownLayer.SetActive (true);
	}
	public void Hide()
	{
		TownLayer.SetActive (false);
	}
	
	public void AlchemyButtonClick()
	{
		
		MainButtonBarClass.CurrentHide();
		if (AlchemyClass != null)
		{
			// The Hide registered here is what the next CurrentHide call runs, so a later screen
			// switch closes alchemy.
			MainButtonBarClass.SetCurrentHide (AlchemyClass.Hide);
			AlchemyClass.Show ();
		}
		
		
	}
	
	public void BattleButtonClick()
	{
		
		MainButtonBarClass.CurrentHide();
		if (BattleListClass != null)
		{
			MainButtonBarClass.SetCurrentHide (BattleListClass.Hide);
			BattleListClass.Show ();
		}
	}
}
