/*
 * Shows the damage ranking for one world boss event. Show activates the layer and starts a
 * scale-in, and the list is built only after the scale effect reports that it has ended. Rows come
 * from the event's friend damage list in the global boss list. The player's own row is inserted
 * among them when the player has dealt damage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipWorldBossLogClass : MonoBehaviour {
	
	public static AS_AirshipWorldBossLogClass instance = null;
	
	public GameObject NormalButton;
	public GameObject FriendButton;
	
	public tk2dUIScrollableArea ScrollAreaClass;
	public GameObject DummyButton;
	public NumberClass DamageText;
	
	public GameObject EmptyText;
	
	private tk2dSpriteCollectionData CollectionData;
	/// <summary>
	/// Stored by Show and used by BuildList to find the event.
	/// </summary>
	private int EventID = 0;
	
	void Awake() {
		
		instance = this;
		
	}
	
	void OnDestroy() {
		
		instance = null;
		
	}
	
	public static void CreateUI() {
		
		if ( instance == null ) {
			
			GameObject prefab = Resources.Load("UIPrefabs/AirshipWorldBossLogLayer", typeof(GameObject)) as GameObject;
			GameObject go = GameObject.Instantiate(prefab) as GameObject;
			
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			
			go.SetActive(false);
			
		}
		
	}
	
	public static void DestroyUI() {
		
		if ( instance != null ) {
			
			GameObject.Destroy(instance.gameObject);
			instance = null;
			
		}
		
	}
	
	public void OnBackButtonClick() {
		
		DestroyUI();
		
	}
	
	public void Show(int eventID) {
		
		this.gameObject.SetActive(true);
		this.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		
		EventID = eventID;
		
		StartCoroutine(WaitShow());
		
	}
	
	IEnumerator WaitShow() {
		
		UIFadeInOut fade = this.gameObject.GetComponent<UIFadeInOut>();
		
		while(fade.IsScaleEnd() == false) {
			
			yield return null;
			
		}
		
		BuildList();
		
	}
	
	void BuildList() {
		
		AS_AirShipWorldBossData data = AS_GlobalData.Instance.airShipBossList.Find(x => x.eventID == EventID);
		
		DamageText.SetNumber(data.damage);
		
		// Becomes true once the player's row is placed. Every friend row after it moves down one
		// slot.
		bool selfFlag = false;
		
		for(int i=0; i<data.friendDamageList.Count; i++) {
			
			// The player's row goes just before the first friend whose damage is greater. With
			// friends at 500 and 300 and the player at 400, self takes slot 0, 500 slot 1 and 300
			// slot 2. If no friend has more, the row is appended after the loop.
			if ( selfFlag == false && data.damage > 0 && data.damage < data.friendDamageList[i].damage ) {
				
				CreateButton(i, AS_GlobalData.Instance.playerData.playerName, AS_GlobalData.Instance.playerData.playerRank, data.damage, true);
				selfFlag = true;
				
			}
			
			CreateButton(selfFlag ? i+1 : i, data.friendDamageList[i].name, data.friendDamageList[i].rank, data.friendDamageList[i].damage);
			
		}
		
		if ( selfFlag == false && data.damage > 0 ) {
			
			CreateButton(data.friendDamageList.Count, AS_GlobalData.Instance.playerData.playerName, AS_GlobalData.Instance.playerData.playerRank, data.damage, true);
			
		}
		
		// The empty notice shows only when the player has no damage and there are no friends.
		this.EmptyText.SetActive( data.damage == 0 && data.friendDamageList.Count == 0 );
		
		// Sized for every friend plus one row at 0.25 each, so two friends give 0.25*3+0.1 = 0.85.
		this.ScrollAreaClass.ContentLength = 0.25f*(data.friendDamageList.Count + 1)+0.1f;
		
		
	}
	
	/// <summary>
	/// Clones the template row, places it 0.25 lower per index, and fills its Name, Rank, Number
	/// and Self children. The template must have all four children.
	/// </summary>
	void CreateButton(int index, string name, int rank, int damage, bool self = false) {
		
		GameObject go = Instantiate(DummyButton) as GameObject;
		go.SetActive(true);
		
		go.transform.parent = DummyButton.transform.parent;
		go.transform.localScale = DummyButton.transform.localScale;
		go.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.0f, -0.25f*index, 0.0f);
		
		go.transform.Find("Name").GetComponent<TextMesh>().text = name;
		go.transform.Find("Rank").GetComponent<tk2dTextMesh>().text = "Lv." + rank;
		go.transform.Find("Number").GetComponent<NumberClass>().SetNumber(damage);
		go.transform.Find("Self").gameObject.SetActive(self);
		
	}
	
	
	void ShowNormalList() {
	}
	
	void ShowFriendList() {
	}
	
}
