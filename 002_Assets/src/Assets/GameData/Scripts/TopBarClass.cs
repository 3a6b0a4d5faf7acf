/*
 * Top bar that keeps a static instance and finds the town, button bar and battle list components
 * by scene object name. Once the button bar's collection data is ready, it sets its Quest and
 * stamina title sprites from that data. ToTown reaches the button bar's quest click through the
 * instance, and does nothing while no bar exists.
 */
using UnityEngine;
using System.Collections;

public class AS_TopBarClass : MonoBehaviour {
	
	AS_MainButtonBarClass MainButtonBarClass;
	AS_TownMainClass TownMainClass;
	AS_BattleListClass BattleListClass;
	
	public static AS_TopBarClass instance;
	
	
	void Awake () {
		instance = this;
		GameObject buf = GameObject.Find ("TownMainClass");
		if (buf != null)
		{
			TownMainClass = buf.GetComponent <AS_TownMainClass>();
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
		StartCoroutine(LoadCollectionData());
	}
	
	IEnumerator LoadCollectionData()
	{
		// Polls once per frame until the button bar instance exists and has CollectionData, since
		// that data may not be set when Start runs.
		while (AS_MainButtonBarClass.instance == null || AS_MainButtonBarClass.instance.CollectionData == null)
		{
			yield return null;
		}
		AS_EditorSetSprite.SetSprite(gameObject, "Quest", AS_MainButtonBarClass.instance.CollectionData);
		AS_EditorSetSprite.SetSprite(gameObject, "TitleStamina/TitleStamina", AS_MainButtonBarClass.instance.CollectionData);
	}
	
	void OnDestroy(){
		instance = null;
	}
	
	void Update () {
	
	}
	
	public void TownButtonClick(){
			MainButtonBarClass.QuestButtonClick();
	}
	
	public static void ToTown()
	{
		if (instance != null)
		{
			instance.TownButtonClick();
		}
	}
	
	//外部からのアクセス
	public void Show()
	{
		gameObject.SetActive(true);
		// The sprite load runs again here because deactivating the object stops its coroutines.
		StartCoroutine(LoadCollectionData());
	}
}
