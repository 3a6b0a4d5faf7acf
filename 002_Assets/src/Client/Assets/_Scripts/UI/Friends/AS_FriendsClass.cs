/*
 * Runs the friends screen. It builds a scrollable list of friend buttons from the global friend
 * data after a server fetch, lets the player pick a friend for mail or delete, and has a
 * favourite-selection mode that edits the global favourite ID list and sends it to the server only
 * when it changed. The live component is reached through the static Instance, which Awake sets
 * while CreateUI instantiates the prefab and which DestroyUI and OnDestroy clear. Show slides the
 * layer off to the side and requests the list, the reply builds the rows and slides it back, and
 * Hide starts a slide-out that Update finishes by deactivating the layer. Every server call
 * follows one pattern: execute, poll once per frame, and go through the reconnect prompt on
 * timeout or on a parse error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AS_FriendsClass : MonoBehaviour
{
	//フレンド画面親レイヤー
	public GameObject		FriendsLayer;
	/// <summary>
	/// Fade component on the root layer, used for the horizontal slide in Show, Hide and
	/// BuildeList; Update polls IsMoveEnd on it before closing the screen.
	/// </summary>
	private UIFadeInOut		FriendsFadeInOut;

	//Title
	private GameObject		TitleLayer;

	//フレンドリスト
	private GameObject		FriendsList;

	/// <summary>
	/// calcListLayerSize sets VisibleAreaLength, and BuildeList and DeleteFriend set ContentLength
	/// from the number of rows.
	/// </summary>
	private tk2dUIScrollableArea
							ScrollAreaClass;

	//スクロールエリア
	private GameObject		Dummy;

	/// <summary>
	/// Pool of cloned rows. BuildeList only grows it and hides the leftovers, while DeleteFriend
	/// removes and destroys one entry.
	/// </summary>
	private List<AS_FriendButtonClass>
							FriendButtonClass = new List<AS_FriendButtonClass>();
	//カウント
	private GameObject		CountBox;

	private tk2dTextMesh	TextMeshCount;

	//リストが空です
	private GameObject		EmptyMsg;

	//コマンド
	private GameObject		Command;

	private UIFadeInOut		CommandFadeInOut;

	/// <summary>
	/// Friend chosen in management mode that the mail and delete commands act on; Show resets it to
	/// null.
	/// </summary>
	private AS_FriendData	SelectData;

	/// <summary>
	/// Set by Hide and cleared by Show or by Update once the close has finished.
	/// </summary>
	private bool			WaitFadeOut;
	private GameObject      favSelectLayer;

	private GameObject		favInfoPanel;
	private TextMesh        favInfoText;
	/// <summary>
	/// Format string filled by RefreshFavInfoText with the current favourite count and the
	/// favourite limit.
	/// </summary>
	private string          infoTextBase = string.Empty;

	private GameObject      favModeButton;
	private GameObject      favModeButtonStar;
	private GameObject      favModeButtonText;

	/// <summary>
	/// Copy of the favourite IDs taken when favourite mode starts. FavSelectModeEnd compares
	/// against it to decide whether to send, and RestoreFavourites puts it back after a rejected
	/// update.
	/// </summary>
	private List<int>       origFavList;

	private GameObject      lowerAnchor;
    /// <summary>
    /// Decides what Select does with a tapped row: open the command panel, or toggle a favourite.
    /// </summary>
    private ListActionModeEnum listActionMode;

    private enum ListActionModeEnum
    {
        MANAGEMENT,
        FAVOURITE
    }

	private tk2dSpriteCollectionData		CollectionData;

	/// <summary>
	/// Set in Awake, so it is already non-null by the time Instantiate returns inside CreateUI,
	/// which then calls calcListLayerSize through it.
	/// </summary>
	public static AS_FriendsClass			Instance;

	void Awake()
	{
		Instance = this;

		TitleLayer = FriendsLayer.transform.Find("Title").gameObject;

		FriendsFadeInOut = FriendsLayer.GetComponent<UIFadeInOut>();

		FriendsList = FriendsLayer.transform.Find("ScrollableArea").gameObject;
		ScrollAreaClass = FriendsList.GetComponent<tk2dUIScrollableArea>();
		// Template row that BuildeList clones for every friend; its local position is the position
		// of the first row.
		Dummy = ScrollAreaClass.contentContainer.transform.Find("Dummy").gameObject;

		CountBox = FriendsLayer.transform.Find("CountBox").gameObject;
		TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();

		EmptyMsg = FriendsLayer.transform.Find("EmptyMsg").gameObject;

		Command = FriendsLayer.transform.Find("Command").gameObject;
		CommandFadeInOut = Command.GetComponent<UIFadeInOut>();

		lowerAnchor = GameObject.Find("tk2dCamera MainUI/Anchor (LowerCenter)");

		favSelectLayer = FriendsLayer.transform.Find("FavFriend").gameObject;
		favInfoPanel = favSelectLayer.transform.Find("InfoPanel").gameObject;
		favInfoText = favInfoPanel.transform.Find("InfoText").GetComponent<TextMesh>();
		// Moves the info panel under the lower-centre screen anchor so it sits at the bottom of
		// the screen. DestroyUI moves it back first, because otherwise destroying FriendsLayer
		// would leave it behind.
		favInfoPanel.transform.parent = lowerAnchor.transform;
		favInfoPanel.SetActive(false);

		favModeButton = favSelectLayer.transform.Find("ModeButton").gameObject;
		favModeButtonStar = favModeButton.transform.Find("ButtonBase/ButtonStar").gameObject;
		favModeButtonText = favModeButton.transform.Find("ButtonBase/ButtonText").gameObject;

		listActionMode = ListActionModeEnum.MANAGEMENT;
	}

	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData()
	{
		infoTextBase = ST.sys(598);

		var loader = AS_AssetsBundleCollectionDataClass.Load(FriendsLayer, AS_Define.GetLocalizationPath() + "/UI/FriendTextSpriteCollection");
		while (!loader.Loaded)
			yield return null;
		
		CollectionData = loader.Data;
		// Reset runs only after Data has been copied into CollectionData, which keeps the
		// reference.
		loader.Reset();
		
		if(CollectionData!=null){
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "fd_title");
			AS_EditorSetSprite.SetSprite(CountBox,					"Text",				CollectionData, "Box_Space2"	);
			AS_EditorSetSprite.SetSprite(Command,					"DeleteButton/ButtonGraphic/Text",	CollectionData, "bu_delete"	);
            AS_EditorSetSprite.SetSprite(favModeButton,             "ButtonBase/ButtonText",            CollectionData, "bu_sel_comrades");
		}

		loader = AS_AssetsBundleCollectionDataClass.Load(FriendsLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection",	true);
		while (!loader.Loaded)
			yield return null;

		if(loader.Data!=null){
			AS_EditorSetSprite.SetSprite(Command,					"CancelButton/ButtonGraphic/Text",	loader.Data, "NO"		);
			AS_EditorSetSprite.SetSprite(favInfoPanel,              "CompleteButton/ButtonBase/ButtonText", loader.Data, "YES");
		}

		loader.Reset();

	}

	void OnDestroy()
	{
		Instance = null;
	}

	//============================================================
	//更新
	//============================================================
	void Update()
	{
		if (WaitFadeOut) {
			if (FriendsFadeInOut.IsMoveEnd() && (AS_ConnectingMsgClass.instance == null || !AS_ConnectingMsgClass.instance.gameObject.activeSelf)) {	// the favourites' send, started as it closes, done
				WaitFadeOut = false;

				// Puts the title back under the friends layer before that layer is deactivated.
				TitleLayer.transform.parent = FriendsLayer.transform;

				FriendsLayer.SetActive(false);

				AS_MainButtonBarClass.instance.HideComplete();

			}
		}
	}

	//============================================================
	//スクロールエリアのサイズ調整
	//============================================================
	void calcListLayerSize()
	{
		//現在の高さ取得
		int height = ScreenCmd.HightUI();

		//下端の位置を計算して再設定
		Transform tmpShowTrans = FriendsLayer.transform.Find("ScrollableArea/Masks/BottomMask");
		Vector3 tmpVec = tmpShowTrans.localPosition;
		// Example: at height 1920 y is -1.3. At 1620 y = -1.3 - (300 * -0.31 / 300) = -0.99, and
		// at 2220 y = -1.61. The mask therefore moves up or down by 0.31 for each 300 pixels of
		// height difference.
		tmpVec.y = -1.3f - (1920 - height) * -0.31f/300f;
		tmpShowTrans.localPosition = tmpVec;

		//上端から新しい下端までの距離を求める
		ScrollAreaClass.VisibleAreaLength = Math.Abs(tmpVec.y);
		
		//BoxColliderを上端から新しい下端のY座標までに再設定
		BoxCollider bc = ScrollAreaClass.GetComponent<BoxCollider>();
		tmpVec = bc.size;
		tmpVec.y = ScrollAreaClass.VisibleAreaLength;
		bc.size = tmpVec;
		tmpVec = bc.center;
		// A centre at minus half the height makes the collider run from the top edge (y 0) down to
		// the new bottom.
		tmpVec.y = bc.size.y * -0.5f;
		bc.center = tmpVec;

		//人数表示とか現王表示を追従させる
		tmpVec = CountBox.transform.localPosition;
		// Example: with a visible length of 0.99 the count box sits at the list's y - 990 + 10.
		tmpVec.y = FriendsList.transform.localPosition.y - bc.size.y*1000 + 10;
		CountBox.transform.localPosition = tmpVec;

		tmpVec = EmptyMsg.transform.localPosition;
		// The centre is half of the negative height, so with 0.99 the empty message sits at the
		// list's y - 495 + 50; the command panel on the next lines gets the same y.
		tmpVec.y = FriendsList.transform.localPosition.y + bc.center.y*1000 + 50;
		EmptyMsg.transform.localPosition = tmpVec;

		tmpVec = Command.transform.localPosition;
		tmpVec.y = FriendsList.transform.localPosition.y + bc.center.y*1000 + 50;
		Command.transform.localPosition = tmpVec;



		//スクロールバーが設定されているとき
		if (ScrollAreaClass.scrollBar != null) {
			//スクロールバーの長さを設定
			ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength - 0.05f;
			// The scroll bar is kept 0.05 shorter than the visible area, and its background sprite
			// height is that length times 1000.
			tk2dSlicedSprite scrollBg = ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 scrollBgVec = scrollBg.dimensions;
			scrollBgVec.y = ScrollAreaClass.scrollBar.scrollBarLength * 1000;
			scrollBg.dimensions = scrollBgVec;

			bc = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			tmpVec = bc.size;
			tmpVec.y = ScrollAreaClass.scrollBar.scrollBarLength;
			bc.size = tmpVec;
			tmpVec = bc.center;
			tmpVec.y = bc.size.y * -0.5f;
			bc.center = tmpVec;

		}

	}

	//============================================================
	//UIの作成
	//============================================================
	public static void CreateUI()
	{
		//既に存在している場合は何もしない
		if (Instance != null)
			return;
		
		//プレハブ取得
		GameObject obj = Resources.Load ("UIPrefabs/FriendsLayer", typeof(GameObject)) as GameObject;

		// Instantiating the prefab runs Awake, which sets Instance; if a FriendsLayer prefab
		// without this component is loaded, the next line fails.
		GameObject tmp = GameObject.Instantiate (obj) as GameObject;
		tmp.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
		tmp.transform.localPosition = obj.transform.localPosition;
		// The layer is sized once here, right after creation, and calcListLayerSize is not called
		// anywhere else.
		Instance.calcListLayerSize ();

		//自身を無効化して置く
		tmp.SetActive(false);

	}

	public static void DestroyUI()
	{
		//存在している場合削除する
		if (Instance != null)
		{
			// ホームへ戻るお気に入りボタンは画面外下部へ移動させているので、
			// 削除が見つけられなくなるため削除してほとく
			Instance.favInfoPanel.transform.parent = Instance.favSelectLayer.transform;

			GameObject.Destroy(Instance.FriendsLayer);
			Instance = null;
		}
	}

	//============================================================
	//レイヤー表示
	//============================================================
	public void Show()
	{
		//処理初期化とクリア
		WaitFadeOut = false;
		// Clears any earlier selection so that mail or delete cannot act on a stale friend.
		SelectData = null;
		Command.SetActive(false);

		//自身を表示
		FriendsLayer.SetActive(true);

		//バック
		AS_BackBarClass.Show(TitleLayer);

		//開始位置変更
		FriendsFadeInOut.transform.localPosition = FriendsFadeInOut.transform.localPosition + new Vector3(1100, 0, 0);
		
		//サーバーからのフレンドリストを取る
		ClientGetAllFriend();
	}
	
	//============================================================
	//レイヤー非表示
	//============================================================
	public void Hide()
	{
		//バック
		AS_BackBarClass.Hide();
		
		//クリア
		Command.SetActive(false);

		//お気に入り選択中なら終了させる
		if (listActionMode == ListActionModeEnum.FAVOURITE)
			FavSelectModeEnd();

		//フラグON
		WaitFadeOut = true;
		
		//フェードアウト開始
		FriendsFadeInOut.MoveEffect(0,-1100, UIFadeInOut.DefSpeed, false);
	}
	
	//============================================================
	//ボタン
	//============================================================
	public void BackButton()
	{
		AS_MainButtonBarClass.instance.ToHome();
	}

	public void FavSelectModeButtonClick()
	{
		FavSelectModeStart();
	}

	public void FavSelectCompleteButtonClick()
	{
		FavSelectModeEnd();
	}

	private void RefreshFavInfoText()
    {
		// Called after every change to the favourite list so the count shown in the info panel
		// stays in step.
		favInfoText.text = string.Format(infoTextBase, AS_GlobalData.Instance.favFriendIdList.Count, AS_GlobalData.Instance.favFriendLimit);
	}

	private void FavSelectModeStart()
    {
		listActionMode = ListActionModeEnum.FAVOURITE;

		favInfoPanel.SetActive(true);
		favInfoPanel.GetComponent<UIFadeInOut>().MoveEffectV(-500, 250, 2500, false);

		// Disables the mode button and greys it for as long as favourite mode lasts;
		// FavSelectModeEnd restores both.
		favModeButton.GetComponent<tk2dUIItem>().enabled = false;
		favModeButtonStar.GetComponent<tk2dSprite>().color = new Color(0.5f, 0.5f, 0.5f);
		favModeButtonText.GetComponent<tk2dSprite>().color = new Color(0.5f, 0.5f, 0.5f);

		// Takes a copy, not a reference, so the toggles made in Select do not change the snapshot.
		origFavList = new List<int>(AS_GlobalData.Instance.favFriendIdList);
	}

	private void FavSelectModeEnd()
    {
		listActionMode = ListActionModeEnum.MANAGEMENT;

		favModeButtonStar.GetComponent<tk2dSprite>().color = new Color(1, 1, 1);
		favModeButtonText.GetComponent<tk2dSprite>().color = new Color(1, 1, 1);

		favModeButton.GetComponent<tk2dUIItem>().enabled = true;

		favInfoPanel.SetActive(false);

		// ソートして送る順番を合わせる
		AS_GlobalData.Instance.favFriendIdList.Sort();

		// リストに変化があった場合のみ送信する
		if (!origFavList.IsSequenceEqual(AS_GlobalData.Instance.favFriendIdList))
        {
			ClientUpdateFavFriendList();
		}
    }

	//============================================================
	//リストの作成
	//============================================================
	void BuildeList()
	{
		//リストを親レイヤーの開始位置へ戻し表示する
		FriendsFadeInOut.MoveEffect(1100,0, UIFadeInOut.DefSpeed, true);

		//数
		int count = 0;
		
		//スクロールエリアのソースを生成
		Vector3 pos = new Vector3();
		// Reads the friend data that SendClientGetAllFriend has just refreshed; entries with UID 0
		// get no row and do not count.
		foreach(AS_FriendData data in AS_GlobalData.Instance.friendData)
		{
			//NULLは登録しない
			if(data.UID == 0)
				continue;

			// 生成すべきボタン数が現在のリストより多い場合は新規作成する
			AS_FriendButtonClass targetButton = null;
			// Example: with 3 pooled rows and 5 friends, rows 0 to 2 are reused and two new clones
			// are added to the pool.
			if (count >= FriendButtonClass.Count) {
				GameObject tmpObj = GameObject.Instantiate (Dummy) as GameObject;
				tmpObj.SetActive (true);
				targetButton = tmpObj.GetComponent<AS_FriendButtonClass>();
				FriendButtonClass.Add(targetButton);
			} else {
				// 何個用意していても使うのは必要な場合だけ
				// 余ってるときは非表示になっている
				targetButton = FriendButtonClass [count];
			}

			// ボタンに情報を設定する
			data.isFavourite = AS_GlobalData.Instance.favFriendIdList.Contains(data.UID);
			targetButton.SetInfo(data, true, false, 0, this.gameObject);
			targetButton.transform.parent = Dummy.transform.parent;
			targetButton.transform.localScale = Dummy.transform.localScale;

			// ボタンのコンテンツをボタンに位置に合わせて移動させる
			pos = Dummy.transform.localPosition;
			if(AS_GlobalData.Instance.PlayerTitleEnabled){
				// Row spacing is 0.305 when player titles are shown and 0.22 otherwise; the fourth
				// row (count 3) sits 0.915 or 0.66 below the template.
				pos.y -= 0.305f * count;
			}
			else{
				pos.y -= 0.22f * count;
			}
			targetButton.transform.localPosition = pos;
			count++;
		}

		// 使っていないボタンオブジェクトは隠す
		for (int i = count; i < FriendButtonClass.Count; i++) {
			if (FriendButtonClass [i] != null) {
				FriendButtonClass [i].UID = 0;
				FriendButtonClass [i].gameObject.SetActive (false);
			}
		}

		//スクロールエリアの最後の位置を求める(ボタン数 × 1ボタンの縦の長さ)
		if(AS_GlobalData.Instance.PlayerTitleEnabled){
			// Example: 5 rows without titles give 0.22 * 5 + 0.3 = 1.4.
			ScrollAreaClass.ContentLength = Mathf.Abs(-0.305f * count) + 0.3f;
		}
		else{
			ScrollAreaClass.ContentLength = Mathf.Abs(-0.22f * count) + 0.3f;
		}

		//数
		int numMax = AS_GlobalData.Instance.playerData.friendListLimit + AS_GlobalData.Instance.playerData.shopFriendLimit;
		TextMeshCount.text = count + "/" + numMax;

		RefreshFavInfoText();

		//リストのカウント
		EmptyMsg.SetActive (count == 0);
	}

	//============================================================
	//リストからボタンを削除
	//============================================================
	void DeleteFriend(int uid)
	{
		//ボタンから削除対象を探す
		for(int i = 0; i < FriendButtonClass.Count; i++)
		{
			// Finds the first pooled row whose friend UID matches, removes it from the pool,
			// destroys it, and stops searching.
			if(FriendButtonClass[i].FriendData.UID == uid)
			{
				GameObject tmpObj = FriendButtonClass[i].gameObject;
				FriendButtonClass.Remove(FriendButtonClass[i]);
				UnityEngine.GameObject.Destroy(tmpObj);
				tmpObj=null;
				break;
			}
		}
		
		Vector3 pos = new Vector3();
		int count = 0;
		for(int i = 0; i < FriendButtonClass.Count; i++)
		{
			// Only rows with a non-zero FriendData.UID take a slot, so the rows after the removed
			// one move up to close the gap.
			if(FriendButtonClass[i].FriendData.UID != 0)
			{
				//ずらす
				pos = Dummy.transform.localPosition;
				if(AS_GlobalData.Instance.PlayerTitleEnabled){
					pos.y -= 0.305f * count;
				}
				else{
					pos.y -= 0.22f * count;
				}
				FriendButtonClass[i].transform.localPosition = pos;
				count++;
			}
		}

		//終わりの調整
		if(count > 0){
			if(AS_GlobalData.Instance.PlayerTitleEnabled){
				ScrollAreaClass.ContentLength = Mathf.Abs(-0.305f * count) + 0.3f;
			}
			else{
				ScrollAreaClass.ContentLength = Mathf.Abs(-0.22f * count) + 0.3f;
			}
		}
		else{
			ScrollAreaClass.ContentLength = 0;
			ScrollAreaClass.scrollBar.gameObject.SetActive(false);
		}
		
		//フレンドの数
		int numMax = AS_GlobalData.Instance.playerData.friendListLimit + AS_GlobalData.Instance.playerData.shopFriendLimit;
		TextMeshCount.text = count + "/" + numMax;
		
	}
	
	//============================================================
	//フレンドの操作
	//============================================================
	public void Select(AS_FriendButtonClass clickedButton)
	{
		AS_FriendData data = clickedButton.FriendData;
		// In management mode the tap records the friend and pops up the command panel; in
		// favourite mode it toggles the friend's favourite flag.
		if (listActionMode == ListActionModeEnum.MANAGEMENT) {
			SelectData = data;
			Command.SetActive(true);
			CommandFadeInOut.ScaleEffect(0.2f, false);
		} else {
			var favLimit = AS_GlobalData.Instance.favFriendLimit;
			var li = AS_GlobalData.Instance.favFriendIdList;
			if (data.isFavourite) {
				data.isFavourite = false;
				li.Remove(data.UID);
				clickedButton.SetFavouriteDisplay(data.isFavourite);
				RefreshFavInfoText();
			} else if (AS_GlobalData.Instance.favFriendIdList.Count < favLimit) {
				data.isFavourite = true;
				li.Add(data.UID);
				clickedButton.SetFavouriteDisplay(data.isFavourite);
				RefreshFavInfoText();
			}
		}
	}

	public void MailButtonClick()
	{
		// Mail is sent to the friend recorded by the last management-mode tap.
		AS_MailDialogClass.Send(SelectData);
		Command.SetActive(false);
	}
	
	public void CancelButtonClick()
	{
		Command.SetActive(false);
	}
	
	public void DeleteButtonClick()
	{
		Command.SetActive(false);

		//さよならメッセージ
		String str;
		// The farewell text is fetched by its numeric key and then formatted with the selected
		// friend's player name.
		AS_StringTable.Instance.stringMap.TryGetValue(1300520, out str);

		//ダイアログ表示
		//successはサーバーからの送信コマンド成功時の処理
		AS_MessageDialogClass.Show(String.Format(str,SelectData.playerName), ClientDeleteFriend, null, false);
	}

	//============================================================
	//フレンド削除開始
	//============================================================
	private void ClientDeleteFriend()
	{
		AS_ConnectingMsgClass.Show();

		//シーケンス番号生成
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientDeleteFriend());
	}
	
	//============================================================
	//お気に入りリストをクライアントからサーバーへ送信
	//============================================================
	private void ClientUpdateFavFriendList()
    {
		AS_ConnectingMsgClass.Show();

		//シーケンス番号生成
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientUpdateFavFriends());
	}

	private IEnumerator SendClientUpdateFavFriends()
    {
		var command = new AS_ClientUpdateFavFriends();
		// Sends the global favourite list, which FavSelectModeEnd has just sorted.
		command.Execute(AS_GlobalData.Instance.favFriendIdList);

		// The do-while waits at least one frame before the first reply check.
		do
        {
			yield return null;

			if (command.IsTimeout())
            {
				AS_ConnectingMsgClass.ReConnecting(ClientUpdateFavFriendList, null);
				yield break;
			}
		} while (!command.CheckReply());

		// The connecting message is hidden before the parse check and shown again for the
		// reconnect prompt if parsing fails.
		AS_ConnectingMsgClass.hide();
		if (command.ParseError())
        {
			AS_Log.Error("Parse Reply Fail");

			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientUpdateFavFriendList, null);
			yield break;
		}

		//正当性確認
		if (command.result)
        {
			AS_MessageClass.ShowSys(597);
		}
        else
        {
			AS_Log.Error("ClientUpdateFavFriendList Fail");
			// RestoreFavourites is passed to the dialog so the rejected selection can be rolled
			// back to the snapshot.
			AS_MessageDialogClass.Show(command.promptMsg, null, RestoreFavourites, true);
		}
    }

	private void RestoreFavourites()
    {
		// お気に入りの状態を復帰する
	    AS_GlobalData.Instance.favFriendIdList.Clear();
		// Clears and refills the same list object rather than replacing it, so anything holding
		// that list sees the restored IDs.
		AS_GlobalData.Instance.favFriendIdList.AddRange(origFavList);
		var favList = AS_GlobalData.Instance.favFriendIdList;

		// UI 上の表示も合わせる
		for (int i = 0; i < FriendButtonClass.Count; i++) {
			var button = FriendButtonClass[i];
			var fav = favList.Contains(button.FriendData.UID);
			button.FriendData.isFavourite = fav;
			button.SetFavouriteDisplay(fav);
		}

		RefreshFavInfoText();
	}

	//============================================================
	//フレンド削除をクライアントからサーバーへ送信
	//============================================================
	private void RedoClientDeleteFriend()
    {
		StartCoroutine(SendClientDeleteFriend());
	}

	private IEnumerator SendClientDeleteFriend()
	{
		AS_ClientDeleteFriend clientDeleteFriend = new AS_ClientDeleteFriend();
		
		//送信
		clientDeleteFriend.Execute(SelectData.UID);
		
		//コマンド終了まで待つ
		while (true)
		{
			//１フレーム待つ
			yield return null;
			
			//タイムアウトなら再接続
			if (clientDeleteFriend.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientDeleteFriend, null);
				yield break;
			}

			//結果を受け取ったか確認
			if(clientDeleteFriend.CheckReply()){
				break;
			}
		}

		AS_ConnectingMsgClass.hide();

		//受信データの解析
		if (clientDeleteFriend.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");

			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientDeleteFriend, null);
			yield break;
		}
		
		//正当性確認
		if (clientDeleteFriend.result)
		{
			//削除メッセージ
			AS_MessageClass.ShowSys(517);

			//ボタンから削除
			DeleteFriend(SelectData.UID);

			// お気に入りからも削除
			AS_GlobalData.Instance.favFriendIdList.Remove(SelectData.UID);
			RefreshFavInfoText();
		}
		else
		{
			AS_Log.Error("SendClientDeleteFriend Fail");
			AS_MessageDialogClass.Show(clientDeleteFriend.promptMsg, null, null, true);
		}
	}


	//============================================================
	//フレンドリスト取得をクライアントからサーバーへ送信
	//============================================================
	public void ClientGetAllFriend()
	{
		//コルーチンを開始
		StartCoroutine(SendClientGetAllFriend());
	}
	
	/// <summary>
	/// Unlike the other senders, this one shows no connecting message before sending and shows one
	/// only on a parse error. Its reconnect prompt also gets CancelButtonClick as a second
	/// callback, which closes the command panel.
	/// </summary>
	private IEnumerator SendClientGetAllFriend()
	{
		AS_ClientGetAllFriend command = new AS_ClientGetAllFriend();
		
		//送信
		command.Execute();
		
		//コマンド終了まで待つ
		while (true)
		{
			//１フレーム待つ
			yield return null;
			
			//タイムアウトなら再接続
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CancelButtonClick);
				yield break;
			}

			//結果を受け取ったか確認
			if(command.CheckReply()){
				break;
			}
		}
		
		//受信データの解析
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");

			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CancelButtonClick);
			yield break;
		}
		
		//正当性確認
		if (command.result)
		{
			AS_Log.Log("AS_ClientGetAllFriend Success");
			// BuildeList also slides the layer back into view, so the screen only slides in after
			// a successful fetch.
			BuildeList();

			// 使ったらチェック
			if (AS_GlobalData.Instance.achievementEnabled) {
				List<String> defenseNewL = new List<string>();
				List<AS_AchievementDefine> updateAchievements;
				// The count passed here is the whole friendData list, including entries with UID 0
				// that BuildeList left out.
				updateAchievements = AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.FRIEND, AS_GlobalData.Instance.friendData.Count);
				if (updateAchievements.Count > 0) {
					AS_AchievementState.SetAchievement(updateAchievements, defenseNewL);
				}
				// defenseNewL goes into SetAchievement empty and is checked afterwards; the
				// achievement result screen is created only if it comes back non-empty.
				if (defenseNewL.Count > 0) {
					AS_AchievementResultClass.CreateUI();
					AS_AchievementResultClass.instance.Show(defenseNewL);
				}
			}
		}
		else
		{
			AS_Log.Error("AS_ClientGetAllFriend Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}

		
	}
}
