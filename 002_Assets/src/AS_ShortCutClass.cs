/*
 * Builds and animates the home screen's shortcut buttons, which slide in from both screen edges:
 * notices, friends, presents, shop and login bonus on the right; achievements, point event, raid
 * boss, airship and tic-tac-toe on the left. Awake caches each button's UIFadeInOut, and Start
 * requests the gift and friend-request counts and loads the localized text sprites. Show places
 * the buttons off screen, decides which optional buttons are visible and starts coroutines that
 * load event tables and textures and then slide the buttons in. The texture loader moves the left
 * column down as event buttons appear, and Show restores the achievement button's base height each
 * time it runs.
 */
using System.Collections;
using System;
using UnityEngine;

public class AS_ShortCutClass : MonoBehaviour {
	/// <summary>
	/// Badge behind the present count; UpdatePresentCount hides it when the gift count is not
	/// positive.
	/// </summary>
	public tk2dSlicedSprite PresentCountBG;

	UIFadeInOut NoticeFadeInOut;
	UIFadeInOut FriendFadeInOut;
	UIFadeInOut PresentFadeInOut;
	UIFadeInOut LoginBonusFadeInOut;
	UIFadeInOut InGameShopFadeInOut;
	UIFadeInOut QuestFadeInOut;
	UIFadeInOut AchievementFadeInOut;
	UIFadeInOut PointEventFadeInOut;
	UIFadeInOut RaidBossFadeInOut;
	UIFadeInOut TicTacToaFadeInOut;
	UIFadeInOut AirshipFadeInOut;

	/// <summary>
	/// Raid boss count with -1 meaning "not known yet"; LoadRaidBossTexture waits while it is -1,
	/// and every ending path of coclientGetRaidBossCount sets it to 0 or higher.
	/// </summary>
	int RaidBossCount = -1;
	/// <summary>
	/// Achievement button height captured in Awake, before any layout change, so Show can undo the
	/// downward shifts LoadTexture adds.
	/// </summary>
	float AchievementBaseY;

	WWW wwwRaid;
	WWW wwwButton;

	tk2dSpriteCollectionData CollectionData;

	void Awake() {
		// Every named child must exist, because GetComponent is called on the result of Find.
		PresentFadeInOut = transform.Find("Present").GetComponent<UIFadeInOut>();
		FriendFadeInOut = transform.Find("Friend").GetComponent<UIFadeInOut>();
		NoticeFadeInOut = transform.Find("Notice").GetComponent<UIFadeInOut>();
		InGameShopFadeInOut = transform.Find("InGameShop").GetComponent<UIFadeInOut>();
		PointEventFadeInOut = transform.Find("Event").GetComponent<UIFadeInOut>();
		LoginBonusFadeInOut = transform.Find("LoginBonus").GetComponent<UIFadeInOut>();
		AchievementFadeInOut = transform.Find("Achievement").GetComponent<UIFadeInOut>();
		AchievementBaseY = AchievementFadeInOut.transform.localPosition.y;
		RaidBossFadeInOut = transform.Find("RaidBoss").GetComponent<UIFadeInOut>();
		TicTacToaFadeInOut = transform.Find("TicTacToa").GetComponent<UIFadeInOut>();
		AirshipFadeInOut = transform.Find("Airship").GetComponent<UIFadeInOut>();
	}

	// Use this for initialization
	void Start() {
		ClientGetPresentCount();
		AS_Client.NewSeqNo();
		UpdateFriendRequest();

		StartCoroutine(LoadCollectionData());
	}

	private IEnumerator LoadCollectionData() {
			// The loader is polled each frame until it reports Loaded, then reset and dropped once
			// its Data has been taken.
			AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/ShortCutTextSpriteCollection", false);
			while (!loader.Loaded) {
				yield return null;
			}
			this.CollectionData = loader.Data;
			loader.Reset();
			loader = null;

		// If the collection failed to load, the sprites keep whatever they were given in the
		// scene.
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(this.gameObject, "Notice/ButtonGraphic/Text", CollectionData, "notice_title_2");
			AS_EditorSetSprite.SetSprite(this.gameObject, "Achievement/ButtonGraphic", CollectionData, "main_mission_icon");
			AS_EditorSetSprite.SetSprite(this.gameObject, "RaidBoss/Button/ButtonGraphic/State/Text", CollectionData, "text_timeleft");
			AS_EditorSetSprite.SetSprite(this.gameObject, "RaidBoss/Button/ButtonGraphic/State/TimeM", CollectionData, "text_min");
			AS_EditorSetSprite.SetSprite(this.gameObject, "RaidBoss/Button/ButtonGraphic/State/TimeH", CollectionData, "text_hours");
			AS_EditorSetSprite.SetSprite(this.gameObject, "RaidBoss/Button/ButtonGraphic/State/TimeD", CollectionData, "text_day");
			AS_EditorSetSprite.SetSprite(this.gameObject, "RaidBoss/Button/ButtonGraphic/Bar/Text", CollectionData, "text_discover");
			AS_EditorSetSprite.SetSprite(this.gameObject, "TicTacToa/ButtonGraphic", CollectionData, "TicTacTao");
		}
	}

	void OnDestroy() {
		if (wwwRaid != null)
			wwwRaid.Dispose();
		wwwRaid = null;

		if (wwwButton != null)
			wwwButton.Dispose();
		wwwButton = null;
	}

	public void Show() {
		// Current time shifted back by the server offset in seconds; all schedule checks in this
		// class compare against a value built this way.
		DateTime TimeNow = (DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset));

		// Right column layout: Notice keeps its own y, and each following button sits 135 below
		// the previous one. For example, a Notice y of 200 gives Friend 65, Present -70, Shop -205
		// and LoginBonus -340.
		Vector3 v = NoticeFadeInOut.transform.localPosition;
		v.x = 1100f;
		float _y = v.y;
		NoticeFadeInOut.transform.localPosition = v;

		v = AchievementFadeInOut.transform.localPosition;
		// Reset needed because each LoadTexture call pushes the achievement button further down;
		// without it repeated Show calls would keep moving it lower.
		v.y = AchievementBaseY;
		AchievementFadeInOut.transform.localPosition = v;

		if (AS_GlobalData.Instance.achievementEnabled && !AS_TutorialClass.Gacha()) {
			AchievementFadeInOut.gameObject.SetActive(true);
			v = AchievementFadeInOut.transform.localPosition;
			v.x = -1100f;
			AchievementFadeInOut.transform.localPosition = v;
			// The hint marker appears when AS_AchievementsCheck.checkComplete reports true.
			AchievementFadeInOut.transform.Find("Himts").gameObject.SetActive(AS_AchievementsCheck.checkComplete());
		}

		v = FriendFadeInOut.transform.localPosition;
		v.x = 1100f;
		_y = _y - 135f;
		v.y = _y;
		FriendFadeInOut.transform.localPosition = v;

		v = PresentFadeInOut.transform.localPosition;
		v.x = 1100f;
		_y = _y - 135f;
		v.y = _y;
		PresentFadeInOut.transform.localPosition = v;

		v = InGameShopFadeInOut.transform.localPosition;
		v.x = 1100f;
		_y = _y - 135f;
		v.y = _y;
		InGameShopFadeInOut.transform.localPosition = v;

		v = LoginBonusFadeInOut.transform.localPosition;
		v.x = 1100f;
		_y = _y - 135f;
		v.y = _y;
		LoginBonusFadeInOut.transform.localPosition = v;

		v = PointEventFadeInOut.transform.localPosition;
		v.x = -1100f;
		PointEventFadeInOut.transform.localPosition = v;

		v = RaidBossFadeInOut.transform.localPosition;
		v.x = -1100f;
		RaidBossFadeInOut.transform.localPosition = v;
		// Hidden until LoadPointEvent confirms an active event; the raid button is handled the
		// same way further down.
		PointEventFadeInOut.gameObject.SetActive(false);

		//井字棋
		bool ExistOpen = false;
		// The button is shown if any one table entry is open. An entry whose start equals its end
		// counts as open at any time; otherwise now must lie strictly between start and end. In
		// both cases depend must be 0 or name an achievement that GetComplete finds.
		if (AS_GlobalData.Instance.TicTacToeEnabled) {
			for (int i = 0; i < AS_TicTacToeTable.Instance.Table.Count; i++) {
				AS_TicTacToeDef data = (AS_TicTacToeDef)AS_TicTacToeTable.Instance.Table[i];
				if (data.start == data.end) {
					if (data.depend == 0 || AS_AchievementsCheck.GetComplete(data.depend, 1) != null) {
						ExistOpen = true;
						break;
					}
				} else if (TimeNow > data.start && TimeNow < data.end) {
					if (data.depend == 0 || AS_AchievementsCheck.GetComplete(data.depend, 1) != null) {
						ExistOpen = true;
						break;
					}
				}
			}
		}

		AirshipFadeInOut.gameObject.SetActive(AS_GlobalData.Instance.airshipEnabled);
		v = AirshipFadeInOut.transform.localPosition;
		v.x = -1100f;
		AirshipFadeInOut.transform.localPosition = v;

		TicTacToaFadeInOut.gameObject.SetActive(ExistOpen);
		v = TicTacToaFadeInOut.transform.localPosition;
		v.x = -1100f;
		TicTacToaFadeInOut.transform.localPosition = v;

		StartCoroutine(LoadPointEvent());

		RaidBossFadeInOut.gameObject.SetActive(false);
		StartCoroutine(LoadRaidBoss());

		// The slide-in coroutine runs alongside the event loaders; the event and raid buttons
		// start their own slides only after their data is ready.
		StartCoroutine(ShortCut());

		// The notice hint starts hidden and is turned on by the first new notice whose start time
		// is at most two days ago.
		transform.Find("Notice/Himts").gameObject.SetActive(false);
		float tmpEndTimeV = 0.0f;
		for (int i = 0; i < AS_NoticeTable.Instance.noticeMap.Count; i++) {
			AS_Notice data = AS_NoticeTable.Instance.noticeMap[i];
			if (!data.IsNew)
				continue;

			DateTime st;
			// If parsing fails, st stays DateTime.MinValue, so the notice is not skipped here, but
			// its age in days is then far above 2 and it sets no hint.
			DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out st);
			if (st > TimeNow)
				continue;

			DateTime ed;
			// If parsing fails, ed is DateTime.MinValue, which is always before now, so the notice
			// is skipped.
			DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);
			if (ed < TimeNow)
				continue;

			// Example: a notice that started 36 hours ago gives 1.5 days, which is within the
			// 2-day window and shows the hint.
			tmpEndTimeV = (float)(TimeNow - st).TotalDays;
			if (tmpEndTimeV <= 2.0f) {
				transform.Find("Notice/Himts").gameObject.SetActive(true);
				break;
			}
		}
	}

	/// <summary>
	/// Staggers the slide-ins 0.15 s apart, top button first. Right-side buttons get 800 and 480,
	/// left-side ones the same values negated; the achievement, airship and tic-tac-toe buttons
	/// move only when their feature flag is on.
	/// </summary>
	private IEnumerator ShortCut() {
		NoticeFadeInOut.MoveEffect(800f, 480f, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.15f);

		FriendFadeInOut.MoveEffect(800f, 480f, UIFadeInOut.DefSpeed, true);
		if (AS_GlobalData.Instance.achievementEnabled)
			AchievementFadeInOut.MoveEffect(-800f, -480f, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.15f);

		PresentFadeInOut.MoveEffect(800f, 480f, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.15f);

		if (AS_GlobalData.Instance.airshipEnabled)
			AirshipFadeInOut.MoveEffect(-800f, -480f, UIFadeInOut.DefSpeed, true);

		if (AS_GlobalData.Instance.TicTacToeEnabled)
			TicTacToaFadeInOut.MoveEffect(-800f, -480f, UIFadeInOut.DefSpeed, true);

		InGameShopFadeInOut.MoveEffect(800f, 480f, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.15f);

		LoginBonusFadeInOut.MoveEffect(800f, 480f, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.15f);
	}

	/// <summary>
	/// Slides every button out at speed 5000 with the last flag false, mirrored for the left
	/// column. The point event and raid buttons are moved only while they are active, and the
	/// achievement and tic-tac-toe buttons only when their flags are on.
	/// </summary>
	public void Hide() {
		PresentFadeInOut.MoveEffect(480f, 1000f, 5000f, false);
		FriendFadeInOut.MoveEffect(480f, 1000f, 5000f, false);
		NoticeFadeInOut.MoveEffect(480f, 1000f, 5000f, false);
		if (AS_GlobalData.Instance.achievementEnabled)
			AchievementFadeInOut.MoveEffect(-480f, -1000f, 5000f, false);
		AirshipFadeInOut.MoveEffect(-480f, -1000f, 5000f, false);
		if (AS_GlobalData.Instance.TicTacToeEnabled)
			TicTacToaFadeInOut.MoveEffect(-480f, -1000f, 5000f, false);
		InGameShopFadeInOut.MoveEffect(480f, 1000f, 5000f, false);
		LoginBonusFadeInOut.MoveEffect(480f, 1000f, 5000f, false);
		if (PointEventFadeInOut.gameObject.activeSelf)
			PointEventFadeInOut.MoveEffect(-540f, -1000f, 5000f, false);
		if (RaidBossFadeInOut.gameObject.activeSelf)
			RaidBossFadeInOut.MoveEffect(-540f, -1000f, 5000f, false);
	}

	/// <summary>
	/// The Friend button stands in for the whole group; callers learn only when its movement has
	/// ended.
	/// </summary>
	public bool IsEffectEnd() {
		return FriendFadeInOut.IsMoveEnd();
	}

	public void ShopClick() {
		AS_MainButtonBarClass.instance.ToGiftExchange();
	}

	public void FriendClick() {
		AS_MainButtonBarClass.instance.ToFriendRequest();
	}

	public void PresentClick() {
		AS_MainButtonBarClass.instance.ToPresent();
	}

	/// <summary>
	/// Does nothing while a notice window already exists, so repeated clicks cannot open a second
	/// one.
	/// </summary>
	public void NotictClick() {
		if (AS_NoticeMainClass.instance != null)
			return;
		AS_NoticeMainClass.CreateUI();
		AS_NoticeMainClass.instance.Show();
	}

	public void AchievementsClick() {
		AS_MainButtonBarClass.instance.ToAchievementLocal();
	}

	/// <summary>
	/// Ignores clicks until the point event table holds a positive event id; RaidBossClick does the
	/// same with the raid table.
	/// </summary>
	public void EventClick() {
		if (AS_PointEventTableClass.instance.EventID > 0)
			AS_MainButtonBarClass.instance.ToEvent();
	}

	public void RaidBossClick() {
		if (AS_RaidEventTableClass.instance.EventID > 0)
			AS_MainButtonBarClass.instance.ToRaidBoss();
	}

	public void LoginBonusClick() {
		AS_LoginBonusClass.CreateUI();
		AS_LoginBonusClass.instance.Show();
	}

	public void TicTacToaClick() {
		AS_TicTacToaClass.CreateUI();
		AS_TicTacToaClass.instance.Show();
	}

	public void AirshipButtonClick() {
		AS_MainButtonBarClass.instance.AirshipButtonClick();
	}

	void OnEnable() {

	}

	void UpdatePresentCount() {
		PresentCountBG.transform.Find("TextMesh").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.giftCount.ToString();
		PresentCountBG.gameObject.SetActive(AS_GlobalData.Instance.giftCount > 0);
	}

	/// <summary>
	/// Hides the friend badge when the request count is 0 or less, but still writes the number into
	/// its text.
	/// </summary>
	void UpdateFriendRequestCount() {
		Transform tmpTF = transform.Find("Friend/CountBG");
		tmpTF.gameObject.SetActive(AS_GlobalData.Instance.friendRequest > 0);
		tmpTF.Find("TextMesh").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.friendRequest.ToString();
	}

	void UpdateFriendRequest() {
		StartCoroutine(SendGetAllFriendRequest());
	}

	/// <summary>
	/// Polls the request once per frame. On timeout it asks the reconnect prompt to call
	/// UpdateFriendRequest, which starts a new request, and this coroutine ends. A parse error
	/// shows the prompt and retries the same way, and a failed result leaves the stored count
	/// unchanged.
	/// </summary>
	IEnumerator SendGetAllFriendRequest() {
		AS_ClientGetAllFriendRequestCount command = new AS_ClientGetAllFriendRequestCount();
		command.Execute();
		while (true) {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(UpdateFriendRequest, null);
				yield break;
			} else if (command.CheckReply()) {
				break;
			}
		}
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(UpdateFriendRequest, null);
			yield break;
		}

		if (command.result == true) {
			AS_GlobalData.Instance.friendRequest = command.requestCount;
			UpdateFriendRequestCount();
		}
	}

	void ClientGetPresentCount() {
		StartCoroutine(SendGetPresentCount());
	}

	/// <summary>
	/// Polls once per frame and retries through the reconnect prompt on timeout. After a reply the
	/// badge is refreshed from AS_GlobalData.Instance.giftCount, which this coroutine does not
	/// itself write.
	/// </summary>
	IEnumerator SendGetPresentCount() {
		AS_ClientGetGiftCount command = new AS_ClientGetGiftCount();
		command.Execute();
		while (true) {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetPresentCount, null);
				yield break;
			} else if (command.CheckReply()) {
				break;
			}
		}
		UpdatePresentCount();
	}

	/// <summary>
	/// Loads the point event table if needed and waits for it. The button is shown only when both
	/// the table's event id and the player's pointEventID are positive, and the texture load is
	/// started before the slide-in.
	/// </summary>
	private IEnumerator LoadPointEvent() {
		if (!AS_PointEventTableClass.instance.loaded) {
			AS_PointEventTableClass.instance.LoadData();
			while (!AS_PointEventTableClass.instance.loaded) {
				yield return null;
			}
		}

		//限時活動
		if (AS_PointEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.pointEventID > 0) {
			StartCoroutine(LoadEventTexture());
			PointEventFadeInOut.gameObject.SetActive(true);
			PointEventFadeInOut.MoveEffect(-1000f, -540f, UIFadeInOut.DefSpeed, true);
		}
	}

	private IEnumerator LoadEventTexture() {
		DateTime TimeNow = (DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset));
		DateTime st;
		DateTime.TryParseExact(AS_PointEventTableClass.instance.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out st);
		// The "new" marker shows only during the first two days after the event start.
		transform.Find("Event/Button/ButtonGraphic/Himts").gameObject.SetActive(TimeNow > st && (TimeNow - st).TotalDays < 2);

		DateTime ed;
		DateTime.TryParseExact(AS_PointEventTableClass.instance.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);
		// After the end time the end-of-event image is used, falling back to the normal image when
		// none is set.
		string file = (TimeNow > ed) ? AS_PointEventTableClass.instance.EventEndButton : AS_PointEventTableClass.instance.EventButton;
		if (string.IsNullOrEmpty(file))
			file = AS_PointEventTableClass.instance.EventButton;

		MeshRenderer MeshEvent = transform.Find("Event/Button/ButtonGraphic/Texture").GetComponent<MeshRenderer>();
		MeshEvent.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		yield return StartCoroutine(LoadTexture(MeshEvent, file, transform.Find("Event/Button").gameObject));
	}

	/// <summary>
	/// Loads a button image from a localized asset bundle and resizes the button for it. The image
	/// area is fixed at 400 by 300, and height adds extra clickable space below it for the raid
	/// count bar. Each call also moves the achievement button down by 300 plus height, then places
	/// the airship button 150 below it and the tic-tac-toe button 140 below that. For example, an
	/// event image followed by a raid image with a count bar moves achievements down 300 and then
	/// 375.
	/// </summary>
	private IEnumerator LoadTexture(MeshRenderer MeshEvent, string file, GameObject button, float height = 0f) {
		string url = "file:///" + Application.persistentDataPath + "/" + AS_Define.GetLocalizationPath() + "/UI/" + file + ".unity3d";
		while (!Caching.ready) { yield return null; }
		// With caching on, the bundle is requested through the Unity cache with version 1;
		// otherwise it is read directly.
		wwwButton = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);

		yield return wwwButton;
		// A load error clears the texture, so the renderer stays in whatever enabled state it
		// already had.
		if (!string.IsNullOrEmpty(wwwButton.error)) {
			MeshEvent.material.mainTexture = null;
		} else if (wwwButton.assetBundle != null) {
			if (wwwButton.assetBundle.mainAsset != null) {
				MeshEvent.material.mainTexture = (Texture)wwwButton.assetBundle.mainAsset;
			}
			// Unloading with false frees the bundle but keeps the texture that was taken from it.
			wwwButton.assetBundle.Unload(false);
		}
		wwwButton.Dispose();

		float w = 400f;
		float h = 300f;
		if (MeshEvent.material.mainTexture != null) {
			MeshEvent.GetComponent<Renderer>().enabled = true;
		}

		// Anchors the button at its top-left corner: half the width right and half the height
		// down, giving (200, -150).
		button.transform.localPosition = new Vector3(w * 0.5f, h * -0.5f, 0f);
		button.GetComponent<BoxCollider>().size = new Vector3(w, h + height, .02f);
		// Collider center moves down by half the extra height so the added area lies below the
		// image.
		button.GetComponent<BoxCollider>().center = new Vector3(0f, height * -0.5f, .02f);
		AchievementFadeInOut.transform.localPosition += new Vector3(0f, (h + height) * -1, 0f);
		AirshipFadeInOut.transform.localPosition = AchievementFadeInOut.transform.localPosition + new Vector3(0f, -150f, 0);
		TicTacToaFadeInOut.transform.localPosition = AirshipFadeInOut.transform.localPosition + new Vector3(0f, -140f ,0);
	}

	/// <summary>
	/// Loads the raid table if needed, then, when both the table and the player's raidEventID are
	/// positive, requests the boss count and starts the collection and texture loads together. The
	/// button becomes active and slides in only after the texture load finishes.
	/// </summary>
	IEnumerator LoadRaidBoss() {
		//load raidboss data
		if (!AS_RaidEventTableClass.instance.loaded) {
			AS_RaidEventTableClass.instance.LoadData();
			while (!AS_RaidEventTableClass.instance.loaded) {
				yield return null;
			}
		}

		if (AS_RaidEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.raidEventID > 0) {
			// Sets the -1 sentinel before the request starts, so LoadRaidBossTexture waits for
			// this round's answer.
			RaidBossCount = -1;
			clientGetRaidBossCount();
			StartCoroutine(LoadRaidBossCollection());
			yield return StartCoroutine(LoadRaidBossTexture());

			RaidBossFadeInOut.gameObject.SetActive(true);
			RaidBossFadeInOut.MoveEffect(-1000f, -540f, UIFadeInOut.DefSpeed, true);
		}
	}

	void clientGetRaidBossCount() {
		StartCoroutine(coclientGetRaidBossCount());
	}

	/// <summary>
	/// Unlike the friend and gift requests, a timeout or parse error does not retry; the count
	/// becomes 0 so that the texture loader stops waiting and lays out without a count bar.
	/// </summary>
	IEnumerator coclientGetRaidBossCount() {
		AS_ClientGetRaidBossCount command = new AS_ClientGetRaidBossCount();
		command.Execute();
		while (true) {
			yield return null;
			if (command.IsTimeout()) {
				RaidBossCount = 0;
				yield break;
			} else if (command.CheckReply()) {
				break;
			}
		}
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			RaidBossCount = 0;
			AS_Log.Error("Parse Reply Fail");
			yield break;
		}

		if (command.result == true) {
			RaidBossCount = command.raidBossCount;
			if (RaidBossCount > 0)
				RaidBossFadeInOut.transform.Find("Button/ButtonGraphic/Bar/Count").GetComponent<tk2dTextMesh>().text = RaidBossCount.ToString();
		} else {
			RaidBossCount = 0;
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail coclientGetRaidBossCount");
		}
	}

	IEnumerator LoadRaidBossTexture() {
		DateTime TimeNow = (DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset));
		DateTime ed;
		DateTime.TryParseExact(AS_RaidEventTableClass.instance.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);
		string file = (TimeNow > ed) ? AS_RaidEventTableClass.instance.EventEndButton : AS_RaidEventTableClass.instance.EventButton;
		if (string.IsNullOrEmpty(file))
			file = AS_RaidEventTableClass.instance.EventButton;

		Transform tf = RaidBossFadeInOut.transform.Find("Button/ButtonGraphic");
		MeshRenderer MeshEvent = tf.Find("Texture").GetComponent<MeshRenderer>();
		MeshEvent.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		while (RaidBossCount <= -1) {
			yield return null;
		}
		// Extra 75 units of button height hold the count bar only when at least one boss is
		// counted.
		float buttonH = (RaidBossCount > 0) ? 75f : 0;
		yield return StartCoroutine(LoadTexture(MeshEvent, file, RaidBossFadeInOut.transform.Find("Button").gameObject, buttonH));

		if (MeshEvent.material.mainTexture != null) {
			Vector3 v = tf.Find("State").localPosition;
			// The state panel is centered vertically on the loaded image, at half its pixel height
			// below the origin.
			v.y = (float)MeshEvent.material.mainTexture.height * -0.5f;
			tf.Find("State").localPosition = v;
			if (RaidBossCount > 0) {
				v = tf.Find("Bar").localPosition;
				v.x = -28f;
				// Example: with the 75-unit bar, y = (75 + 291) * -0.5 = -183.
				v.y = (buttonH + 291f) * -0.5f;
				tf.Find("Bar").localPosition = v;
				tf.Find("Bar").gameObject.SetActive(true);
			} else {
				tf.Find("Bar").gameObject.SetActive(false);
			}

		} else {
			tf.Find("Bar").gameObject.SetActive(false);
		}

		// The timer and energy bar start only after layout, because both write into the State
		// panel positioned above.
		StartCoroutine(RaidBossTime());
		StartCoroutine(RaidBossEnergy());
	}

	/// <summary>
	/// Waits one frame, then updates the countdown every second. It shows the largest whole unit
	/// left, with that unit's label: 2 days 5 hours shows "2" with the day label, 3 h 20 min shows
	/// "3" with hours, and under one minute shows "1" with the minute label. Before the start it
	/// changes nothing; after the end it clears the text, hides the caption and stops.
	/// </summary>
	private IEnumerator RaidBossTime() {
		yield return null;
		Transform tf = RaidBossFadeInOut.transform.Find("Button/ButtonGraphic/State");
		tf.gameObject.SetActive(true);
		tk2dTextMesh tm = tf.Find("Time").GetComponent<tk2dTextMesh>();
		GameObject goD = tf.Find("TimeD").gameObject;
		GameObject goH = tf.Find("TimeH").gameObject;
		GameObject goM = tf.Find("TimeM").gameObject;

		DateTime st;
		DateTime.TryParseExact(AS_RaidEventTableClass.instance.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out st);
		DateTime ed;
		DateTime.TryParseExact(AS_RaidEventTableClass.instance.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);

		while (true) {
			DateTime TimeNow = (DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset));
			if (st > TimeNow) {
			} else if (ed > TimeNow) {
				TimeSpan ts = ed - TimeNow;
				goD.SetActive(false);
				goH.SetActive(false);
				goM.SetActive(false);
				if ((int)ts.TotalDays > 0) {
					tm.text = ((int)ts.TotalDays).ToString();
					goD.SetActive(true);
				} else if ((int)ts.TotalHours > 0) {
					tm.text = ((int)ts.TotalHours).ToString();
					goH.SetActive(true);
				} else if ((int)ts.TotalMinutes > 0) {
					tm.text = ((int)ts.TotalMinutes).ToString();
					goM.SetActive(true);
				} else if ((int)ts.TotalSeconds > 0 ) {
					tm.text = "1";
					goM.SetActive(true);
				}
			} else {
				tm.text = string.Empty;
				tf.Find("Text").gameObject.SetActive(false);
				break;
			}
			yield return new WaitForSeconds(1);
		}
	}

	/// <summary>
	/// Refreshes the energy bar twice a second for as long as this object keeps running coroutines.
	/// </summary>
	private IEnumerator RaidBossEnergy() {
		while (true) {
			UpdateEnergy();
			yield return new WaitForSeconds(.5f);
		}
	}

	/// <summary>
	/// The cover scale hides the empty part of the bar: 30 of 120 energy gives 1 - 0.25 = 0.75. At
	/// or above max it is 0, and over max a second cover grows by the excess ratio, so 150 of 100
	/// gives 0.5. A max of 0 is treated as 100, which leaves the scale-1 branch reachable only for
	/// a negative max.
	/// </summary>
	private void UpdateEnergy() {
		float NowEnergy = (float)AS_GlobalData.Instance.playerData.energy;
		float MaxEnergy = (float)AS_GlobalData.Instance.playerData.maxEnergy;
		if (MaxEnergy == 0)
			MaxEnergy = 100f;

		Transform TF = RaidBossFadeInOut.transform.Find("Button/ButtonGraphic/State");
		Transform cover = TF.Find("ENBarCover");
		Vector3 v = cover.localScale;
		if (MaxEnergy > 0) {
			v.x = NowEnergy < MaxEnergy ? (float)(1f - NowEnergy / MaxEnergy) : (float)(0);
		} else {
			v.x = 1f;
		}
		cover.localScale = v;

		cover = TF.Find("ENBarOverCover");
		cover.gameObject.SetActive(NowEnergy > MaxEnergy);
		if (NowEnergy > MaxEnergy) {
			v = cover.localScale;
			v.x = ((float)NowEnergy - (float)MaxEnergy) / MaxEnergy;
			cover.localScale = v;
		}
	}

	/// <summary>
	/// Loads the raid sprite collection from a fixed bundle path and gives the count bar its
	/// "ButtonE" sprite. Before doing so it waits until LoadTexture has enabled the raid image
	/// renderer, which happens only when an image was loaded.
	/// </summary>
	private IEnumerator LoadRaidBossCollection() {
		tk2dSpriteCollectionData UISpriteCollection = null;
		tk2dSprite sp = RaidBossFadeInOut.transform.Find("Button/ButtonGraphic/Bar").GetComponent<tk2dSprite>();
		//load UI SpriteCollection
		string url = "file://" + Application.persistentDataPath + "/Event/RaidBoss1SpriteCollection.unity3d";
		// The cache is awaited only when cached loading is on; direct loads start at once.
		if (AS_GlobalData.Instance.LoadFromCache) {
			while (!Caching.ready) { yield return null; }
		}
		wwwRaid = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url); ;

		yield return wwwRaid;
		if (!string.IsNullOrEmpty(wwwRaid.error)) {
			AS_Log.Error("www file: " + url + " Error or time out : " + wwwRaid.error);
		} else if (wwwRaid.assetBundle != null) {
			// The bundle's main asset is read as a GameObject that carries the sprite collection.
			UISpriteCollection = ((GameObject)wwwRaid.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData>();
			wwwRaid.assetBundle.Unload(false);
		}

		if (UISpriteCollection == null) {
			AS_Log.Error("UISpriteCollection is null");
		}

		wwwRaid.Dispose();
		wwwRaid = null;

		MeshRenderer MeshEvent = RaidBossFadeInOut.transform.Find("Button/ButtonGraphic/Texture").GetComponent<MeshRenderer>();
		while (!MeshEvent.GetComponent<Renderer>().enabled) {
			yield return null;
		}
		if (sp)
			sp.SetSprite(UISpriteCollection, "ButtonE");
	}
}
