/*
 * Displays one incoming friend request with the requester's name, rank, title and leader, and lets
 * the player accept or decline it. Awake caches the widgets that SetInfo later fills, so SetInfo
 * must run after Awake. Holding the icon for more than half a second opens the leader's status
 * view. Accepting or declining starts SendAddFriend, which sends the answer, waits for the reply
 * and offers a retry on timeout or parse error. On success it asks the AS_FriendRequestClass on
 * the main object to remove this request.
 */
using UnityEngine;
using System.Collections;

public class AS_FriendConfirmButtonClass : MonoBehaviour {
	
	public int UID;
	tk2dSprite SpriteElement;
	tk2dTextMesh TextMeshLevel;
	TextMesh TextMeshName;
	tk2dTextMesh TextMeshRank;
	TextMesh TextMeshTitleName;
	
	GameObject MainObj;
	
	bool isHold;
	float HoldTime;
	float HoldTimeMAX = 0.5f;
	
	public AS_FriendData 		FriendData;
	
	void Awake()
	{
		Transform ButtonGraphic = gameObject.transform.Find ("ButtonGraphic");
		
		SpriteElement = ButtonGraphic.Find ("BasicButton/ButtonGraphic/Element").GetComponent<tk2dSprite> ();
		TextMeshLevel = ButtonGraphic.Find ("Level").GetComponent<tk2dTextMesh> ();
		TextMeshName = ButtonGraphic.Find ("Name").GetComponent<TextMesh> ();
		TextMeshRank = ButtonGraphic.Find ("Rank").GetComponent<tk2dTextMesh> ();
		TextMeshTitleName = ButtonGraphic.Find ("TitleName").GetComponent<TextMesh> ();
		
		ButtonGraphic.Find ("Text").GetComponent<TextMesh> ().text = ST.sys (533);
		
	}

	void OnDestroy() {
	}

	void Update(){
		if (isHold) {
			// Frame time is added without a clamp here, so one long frame can pass the 0.5 s limit
			// at once. isHold is cleared so the status view opens once per press.
			HoldTime += Time.deltaTime;
			if (HoldTime > HoldTimeMAX) {
				isHold = false;
				AS_CharStatusClass.ShowOtherPlayer (FriendData.leaderChar);
			}
		}
	}
	
	public void SetInfo(AS_FriendData fdData, GameObject mainObj)
	{
		MainObj = mainObj;
		
		UID = fdData.UID;
		FriendData = fdData;
		
		// Shows the raw level, with no MAX substitution.
		TextMeshLevel.text = fdData.leaderChar.level.ToString ();
		
		AS_CharacterDefine defChar = AS_CharacterTable.Instance.GetCharDefine (fdData.leaderChar.ID);
		SpriteElement.SetSprite(AS_Define.ParseElement(defChar.element1,defChar.spCard));
		
		TextMeshName.text = fdData.playerName;
		TextMeshRank.text = fdData.playerRank.ToString ();
		
		// Started by name with the character ID; coLoadIcon starts the bundle load itself.
		StartCoroutine ("coLoadIcon", fdData.leaderChar.ID);
		
		float EventBonus = 0f;
		bool isPointEvent = false;
		if (AS_PointEventTableClass.instance.EventID > 0
		    && AS_GlobalData.Instance.pointEventID > 0
		    && AS_PointEventTableClass.instance.CharList.Count > 0
		    && AS_PointEventTableClass.instance.CharList.TryGetValue(fdData.leaderChar.ID, out EventBonus))
		{
			isPointEvent = true;
		}
		
		float RaidBonus = 0f;
		bool isRaidEvent = false;
		// Both tables are looked up, but the raid bonus replaces EventBonus only when no point
		// bonus matched. A point bonus therefore wins: with point 0.05 and raid 30 both listed,
		// the badge shows +5%.
		if (AS_RaidEventTableClass.instance.EventID > 0
		    && AS_GlobalData.Instance.raidEventID > 0
		    && AS_RaidEventTableClass.instance.CharList.Count > 0
		    && AS_RaidEventTableClass.instance.CharList.TryGetValue(fdData.leaderChar.ID, out RaidBonus))
		{
			isRaidEvent = true;
			if (!isPointEvent) {
				EventBonus = RaidBonus;
			}
		}

		if (isPointEvent || isRaidEvent) {
			// A new badge is created on every call that finds a bonus. It is placed under the icon
			// with the prefab's local position and scale.
			GameObject EventBuf = (GameObject)Resources.Load("CharBox/Info_Buf", typeof(GameObject));
			GameObject Event = (GameObject)Object.Instantiate (EventBuf);
			Event.transform.parent = this.transform.Find ("ButtonGraphic/BasicButton/ButtonGraphic");
			Event.transform.localPosition = EventBuf.transform.localPosition;
			Event.transform.localScale = EventBuf.transform.localScale;

			if (isPointEvent) {
				Event.GetComponent<tk2dTextMesh>().text = string.Format("+{0:0.#}%", EventBonus * 100f);
			} else if (isRaidEvent) {
				Event.GetComponent<tk2dTextMesh>().text = string.Format("+{0}%", (int)EventBonus);
			}
		}

        transform.Find("ButtonGraphic/BG").gameObject.SetActive(!AS_GlobalData.Instance.PlayerTitleEnabled);
        transform.Find("ButtonGraphic/BG1").gameObject.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
        TextMeshTitleName.gameObject.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
        TextMeshTitleName.text = ST.s(2500000 + fdData.playerTitle);
	}
	
	//表示待ち
	IEnumerator coLoadIcon(int charID){
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias( charID, false );
		
		// Waits one frame at a time until the bundle reports it has loaded. It then sets the
		// shader and texture and shows the renderer only if the texture is non-null.
		while( obj.Loaded == false){
			yield return null;
		}
		MeshRenderer MeshIcon = transform.Find ("ButtonGraphic/BasicButton/ButtonGraphic/Icon").GetComponent< MeshRenderer > ();
		MeshIcon.GetComponent< Renderer > ().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");
		MeshIcon.material.mainTexture = obj.texture;
		MeshIcon.GetComponent< Renderer > ().enabled = obj.texture != null;
	}
	
	public void ButtonClick()
	{
		return;
	}
	
	public void IconButtonDown()
	{
		isHold = true;
		HoldTime = 0.0f;
		return;
	}
	
	public void IconButtonUp()
	{
		isHold = false;
		HoldTime = 0.0f;
		return;
	}
	
	public void IconButtonClick()
	{
		return;
	}

	//ok ボタンクリック
	public void OKButtonClick()
	{
		{
			// 通信中アイコンを表示
			AS_ConnectingMsgClass.Show();
			// A fresh sequence number is taken only on the first attempt. The Redo handlers, which
			// serve as retry callbacks, resend with neither this step nor the connecting icon.
			AS_Client.NewSeqNo();
		}
		// 1 accepts the request; CancelButtonClick sends 0 to decline.
		StartCoroutine(SendAddFriend(FriendData.UID, 1));
	}

	public void RedoOKButtonClick()
	{
		StartCoroutine(SendAddFriend(FriendData.UID, 1));
	}

	//お断りボタンクリック
	public void CancelButtonClick()
	{
		{
			// 通信中アイコンを表示
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
		}
		StartCoroutine(SendAddFriend(FriendData.UID, 0));
	}
	public void RedoCancelButtonClick()
	{
		StartCoroutine(SendAddFriend(FriendData.UID, 0));
	}

	/// <summary>
	/// Sends the answer and polls for the reply once per frame, yielding before the first check. A
	/// timeout hands the matching Redo handler to ReConnecting and ends this coroutine, and the
	/// retry starts a new one.
	/// </summary>
	IEnumerator SendAddFriend(int friendID, int accept) {

		AS_ClientConfirmFriend command = new AS_ClientConfirmFriend();
		command.Execute(friendID, accept);

		do {
			yield return null;
				
			if (command.IsTimeout()) {
				if(accept == 1){
					AS_ConnectingMsgClass.ReConnecting( RedoOKButtonClick, null );
				} else {
					AS_ConnectingMsgClass.ReConnecting( RedoCancelButtonClick, null );
				}
				yield break;
			}
		} while (!command.CheckReply());

		AS_ConnectingMsgClass.hide ();

		// After a reply arrives, a parse failure reopens the connecting message and offers the
		// same retry as a timeout.
		if (command.ParseError()) {
			AS_Log.Error ("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			if(accept == 1){
				AS_ConnectingMsgClass.ReConnecting( RedoOKButtonClick, null );
			} else {
				AS_ConnectingMsgClass.ReConnecting( RedoCancelButtonClick, null );
			}
			yield break;
		}

		// On success, shows the accept or decline message and removes this request from the list
		// by friendID. Otherwise it shows the server's promptMsg.
		if (command.result) {
			//OK時
			if(accept == 1){
				AS_MessageClass.ShowSys(501);
			} else {
				//お断り
				AS_MessageClass.ShowSys(505);
			}
			AS_Log.Log ("AS_FriendConfirm Success");

			MainObj.GetComponent<AS_FriendRequestClass>().DeleteObj(friendID);
		} else {
			AS_MessageClass.Show (command.promptMsg);
		}
	}

}
