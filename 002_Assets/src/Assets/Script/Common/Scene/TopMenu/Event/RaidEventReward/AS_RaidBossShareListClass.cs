/*
 * Runs a popup for sharing the current raid boss with a chosen set of friends. Awake stores the
 * component in a static instance; CreateUI builds the prefab hidden under the camera anchor if
 * none exists yet, and Start loads localized sprite collections for the title and button labels.
 * Show either builds the list from cached friend data or first fetches friends from the server.
 * Building the list keeps every favorite and adds random other friends up to a cap, recording
 * their UIDs. The confirm handler sends those UIDs with the raid UID, and DestroyUI closes the
 * popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class AS_RaidBossShareListClass : MonoBehaviour {
	public GameObject HelperLayer;
	/// <summary>
	/// Cloned row objects and their friend UIDs, filled together in the same order; UIDList is
	/// exactly what gets sent when sharing.
	/// </summary>
	private List<GameObject> nameList = new List<GameObject>();
	private List<int> UIDList = new List<int>();
	private tk2dSpriteCollectionData CollectionData = null;
	/// <summary>
	/// Set in Awake and cleared in DestroyUI; CreateUI checks it so only one popup is built at a
	/// time.
	/// </summary>
	public static AS_RaidBossShareListClass instance = null;
	
	void Awake(){
		instance = this;
	}
	
	void Start(){
		StartCoroutine(LoadCollectionData());
	}
	
	IEnumerator LoadCollectionData()
	{
		string localizePath = AS_Define.GetLocalizationPath();
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(HelperLayer, localizePath + "/UI/RaidBossShareTextSpriteCollection", false);
		// The loader is polled once per frame until it reports Loaded.
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		// Reset is called only after Data has been copied into the field.
		loader.Reset();
		
		// If no collection came back, the labels keep the sprites from the prefab.
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(HelperLayer, "FriendList/BGFrame/Title1", CollectionData, "text_helper");
			AS_EditorSetSprite.SetSprite(HelperLayer, "FriendList/RefButton/ButtonGraphic/Text", CollectionData, "text_reflesh2");
		}
		
		AS_AssetsBundleCollectionDataClass loader2 = AS_AssetsBundleCollectionDataClass.Load(HelperLayer, localizePath + "/UI/CommonTextSpriteCollection", true);
		while(!loader2.Loaded)
		{
			yield return null;
		}
		
		if(loader2.Data != null)
		{
			AS_EditorSetSprite.SetSprite(HelperLayer, "FriendList/OKButton/ButtonGraphic/Text", loader2.Data, "YES");
			AS_EditorSetSprite.SetSprite(HelperLayer, "FriendList/CancelButton/ButtonGraphic/Text", loader2.Data, "NO");
		}
		
		loader2.Reset();
	}
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/RaidBossShareListLayer", typeof(GameObject)) as GameObject;
			GameObject gameObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
			gameObject.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			gameObject.transform.localPosition = prefab.transform.localPosition;
			// The layer stays hidden until Show activates it.
			gameObject.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			// Clearing instance after destroying the layer lets a later CreateUI build a new
			// popup.
			UnityEngine.Object.Destroy(instance.HelperLayer);
			instance = null;
		}
	}
	
	public void Show()
	{
		AS_Log.Warning("### Show");
		HelperLayer.transform.Find("FriendList/Text").GetComponent<TextMesh>().text = ST.sys(833);
		HelperLayer.SetActive(true);
		
		// A non-empty cache skips the request; otherwise the fetch builds the list once it
		// succeeds.
		if(AS_GlobalData.Instance.friendData.Count > 0){
			StartCoroutine(BuildFriendList());
		}else{
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientGetAllFriend();
		}
	}
	
	private void CallFriendCancelButton()
	{
		DestroyUI();
	}
	
	//ボタン呼出し
	private void CallFriendOkButton(){
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientShareRaidQuest();
	}
	
	public void ClientGetAllFriend()
	{
		AS_Log.Warning("### ClientGetAllFriend");
		StartCoroutine(SendClientGetAllFriend());
	}
	
	private IEnumerator SendClientGetAllFriend()
	{
		AS_ClientGetAllFriend command = new AS_ClientGetAllFriend();
		command.Execute();
		// The do-while waits at least one frame before checking for a reply; on timeout,
		// ReConnecting is given a retry and a cancel that closes the popup.
		do
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CallFriendCancelButton);
				yield break;
			}
		}while(!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			// The connecting message was just hidden, so it is shown again before the retry
			// prompt.
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CallFriendCancelButton);
			yield break;
		}
		
		if(command.result)
		{
			AS_Log.Log("AS_ClientGetAllFriend Success");
			StartCoroutine(BuildFriendList());
		}else{
			AS_Log.Error("AS_ClientGetAllFriend Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, CallFriendCancelButton);
		}
	}
	
	private IEnumerator BuildFriendList()
	{
		UIFadeInOut fade = HelperLayer.transform.Find("FriendList").GetComponent<UIFadeInOut>();
		fade.gameObject.SetActive(true);
		fade.ScaleEffect(0.2f);
		
		// Rows are only filled after the scale effect finishes.
		while(!fade.IsScaleEnd())
		{
			yield return null;
		}
		
		RndFriendList();
	}
	
	private void RndFriendList()
	{
		AS_Log.Warning("### RndFriendList");
		tk2dUIScrollableArea ScrollableArea = HelperLayer.transform.Find("FriendList/ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		GameObject ContentDummy = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
		
		// Rows from an earlier build are destroyed so repeated builds don't stack.
		foreach(GameObject obj in nameList) {
			UnityEngine.Object.Destroy(obj);
		}
		
		UIDList.Clear();
		nameList.Clear();
		
		// 事前にリストされているフレンドと、それ以外で分けておく
		var randomFriendData = new List<AS_FriendData>(AS_GlobalData.Instance.friendData.Count);
		var fixedFriendData = new List<AS_FriendData>();
		foreach(var data in AS_GlobalData.Instance.friendData) 
		{
			if(AS_GlobalData.Instance.favFriendIdList.Exists(x => x == data.UID))
			{
				fixedFriendData.Add(data);
			}
			else
			{
				randomFriendData.Add(data);
			}
		}
		
		// Favorites are never limited by the cap. Example: a cap of 3 with 5 other friends picks 3
		// at random, removing each pick so none repeats; a cap of 3 with 2 others adds both.
		int cnt = AS_GlobalData.Instance.maxRaidBossShare;
		if(cnt < randomFriendData.Count)
		{
			for(int i = 0; i < cnt; ++i)
			{
				int rnd = UnityEngine.Random.Range(0, randomFriendData.Count);
				AS_FriendData friend = randomFriendData[rnd];
				fixedFriendData.Add(friend); // リストに追加
				randomFriendData.RemoveAt(rnd); // 元のリストから除外
			}
		}
		else
		{
			fixedFriendData.AddRange(randomFriendData);
		}
		
		for(int i = 0; i < fixedFriendData.Count; i ++) {
			AS_FriendData para = fixedFriendData[i];
			UIDList.Add(para.UID);
			
			// Each row is a clone of the hidden Dummy template, placed 0.01 + 0.07·i below it; row
			// i=2 sits 0.15 lower.
			GameObject wk = UnityEngine.Object.Instantiate(ContentDummy) as GameObject;
			nameList.Add(wk);
			wk.SetActive(true);
			wk.transform.parent = ContentDummy.transform.parent;
			wk.transform.localScale = ContentDummy.transform.localScale;
			wk.transform.Find("Name").GetComponent<TextMesh>().text = para.playerName;
			wk.transform.Find("Rank").GetComponent<tk2dTextMesh>().text = para.playerRank.ToString();
			wk.transform.localPosition = ContentDummy.transform.localPosition + new Vector3(0, -0.01f - 0.07f * i, 0);
		}
		
		if(nameList.Count > 0){
			// The length is 0.07 per row plus one extra row, so 3 rows give 0.28.
			ScrollableArea.ContentLength = (Mathf.Abs(-0.07f * nameList.Count) + 0.07f);
		}
		
		// The empty state is based on all friend data, not the selected list; it disables the
		// confirm collider and greys the button.
		if(AS_GlobalData.Instance.friendData.Count == 0){
			HelperLayer.transform.Find("FriendList/TextEmpty").GetComponent<TextMesh>().text = ST.sys(838);
			HelperLayer.transform.Find("FriendList/TextEmpty").gameObject.SetActive(true);
			HelperLayer.transform.Find("FriendList/OKButton").GetComponent<BoxCollider>().enabled = false;
			HelperLayer.transform.Find("FriendList/OKButton/ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = new Color(0.75f,0.75f,0.75f,1f);
			HelperLayer.transform.Find("FriendList/OKButton/ButtonGraphic/Text").GetComponent<tk2dSprite>().color = new Color(0.75f,0.75f,0.75f,1f);
		}
		AS_Log.Warning("### RndFriendList END");
	}
	
	public void ClientShareRaidQuest()
	{
		StartCoroutine(SendClientShareRaidQuest());
	}
	
	private IEnumerator SendClientShareRaidQuest()
	{
		AS_ClientShareRaidQuest command = new AS_ClientShareRaidQuest();
		// Sends the UIDs from the most recent list build.
		command.Execute(AS_QuestPrediction.Instance.raidUID, UIDList);
		do
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				// This retry has no cancel callback, unlike the friend fetch.
				AS_ConnectingMsgClass.ReConnecting(ClientShareRaidQuest, null);
				yield break;
			}
		}while(!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientShareRaidQuest, null);
			yield break;
		}
		
		if(command.result)
		{
			AS_Log.Log("ShareRaidQuest Success");
			AS_MessageClass.Show(ST.sys(827));
			// Success and failure both close the popup after showing their message.
			DestroyUI();
		}else{
			AS_Log.Error("ShareRaidQuest Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null);
			DestroyUI();
		}
	}
}
