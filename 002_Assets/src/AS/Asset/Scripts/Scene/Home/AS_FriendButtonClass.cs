/*
 * Drives one row of a friend or helper list. SetInfo fills the row from an AS_FriendData, with an
 * optional second leader slot, loads the leader icons from asset bundles, and adds or removes an
 * event bonus badge for each leader. In battle mode it shows point markers and starts a looping
 * fade over the level and rarity widgets; otherwise it shows the time since the player was last
 * online. Pressing an icon starts a hold timer that Update advances. Past half a second the hold
 * opens the status view of the pressed slot, while a short click passes the row to the main
 * object's selection handler.
 */
using UnityEngine;
using System.Collections;

public class AS_FriendButtonClass : MonoBehaviour {

	/// <summary>
	/// Set by the 5-argument SetInfo; ButtonClick and the long-press path read it, so SetInfo must
	/// run before either.
	/// </summary>
	public AS_FriendData FriendData;
	public int UID;

	/// <summary>
	/// Long-press state: IconButtonDown and IconButtonDown2 set isHold and zero HoldTime, and
	/// Update adds frame time. HoldTimeMAX (0.5 s) is both the limit that opens the status view and
	/// the limit past which a click is ignored.
	/// </summary>
	bool isHold;
	float HoldTime;
	float HoldTimeMAX = 0.5f;

	public int UID2;
	/// <summary>
	/// Character for the second slot. Only the 6-argument SetInfo assigns it, and it falls back to
	/// the friend's main leader when the given leader2 has UID 0.
	/// </summary>
	AS_CharData Leader2;
	/// <summary>
	/// Records which icon was pressed last: true after IconButtonDown, false after IconButtonDown2.
	/// It decides which character a long press shows and which slot index (0 or 1) ButtonClick
	/// passes on.
	/// </summary>
	bool FirstSlot = true;

	bool 				IsFriend;			// フレンドかどうか
	bool 				IsBattle;			// バトルで使うかどうか
	GameObject 			MainObject = null;

    GameObject favIcon;
    GameObject background;

    // Use this for initialization
    void Awake()
    {
        // The background cached here is the one SetFavouriteDisplay tints. It is chosen once from
        // PlayerTitleEnabled: BG1 when titles are enabled, BG otherwise.
        favIcon = transform.Find("ButtonGraphic/Fav").gameObject;
        string BG = (AS_GlobalData.Instance.PlayerTitleEnabled) ? "ButtonGraphic/BG1" : "ButtonGraphic/BG" ;
        background = transform.Find(BG).gameObject;
        return;
	}

	void OnDestroy() {
	}

	// Update is called once per frame
	void Update ()
	{
		if (isHold) {
			// Each frame adds at most 0.06 s, so one long frame cannot jump past the limit. At 30
			// fps (deltaTime about 0.033) the 0.5 s limit is passed on the 16th frame, and even
			// with very slow frames it takes 9.
			if (Time.deltaTime < 0.06f) {
				HoldTime += Time.deltaTime * 1f;
			} else {
				HoldTime += 0.06f;
			}
			if (HoldTime > HoldTimeMAX) {
				// isHold is cleared so the status view opens once per press. HoldTime is left
				// above the limit, which makes IconButtonClick ignore a click that arrives before
				// IconButtonUp resets the timer.
				isHold = false;
				AS_CharStatusClass.ShowOtherPlayer (FirstSlot ? FriendData.leaderChar : Leader2);
			}
		}
	}

	/// <summary>
	/// Fills both leader slots. It activates the second-slot widgets and draws Leader2's level,
	/// element, rarity and icon, then calls the 5-argument overload for the player fields and the
	/// first slot, and finally sets the second slot's event badge.
	/// </summary>
	public void SetInfo(AS_FriendData fdData, AS_CharData leader2, bool friend, bool battle, int point, GameObject mainObject)
	{
		Transform ButtonGraphic = gameObject.transform.Find ("ButtonGraphic");

		// A leader2 with UID 0 counts as no second leader, so the second slot repeats the friend's
		// main leader rather than staying empty.
		if (leader2.UID == 0) {
			Leader2 = fdData.leaderChar;
		} else {
			Leader2 = leader2;
		}
		UID2 = Leader2.UID;
		
		ButtonGraphic.Find ("Rare2").gameObject.SetActive (true);
		ButtonGraphic.Find ("RareStar2").gameObject.SetActive (true);
		ButtonGraphic.Find ("Level2").gameObject.SetActive (true);
		ButtonGraphic.Find ("Lv.2").gameObject.SetActive (true);
		ButtonGraphic.Find ("BasicButton2").gameObject.SetActive (true);
		
		AS_CharacterDefine defChar = AS_CharacterTable.Instance.GetCharDefine (Leader2.ID);
				
		tk2dTextMesh LVText = ButtonGraphic.Find ("Level2").GetComponent<tk2dTextMesh> ();
		// A level at or above the character's maxLevel shows MAX in red; any other level shows the
		// whole number in white. Only the RGB values change, and the text's current alpha is kept.
		if ((int)Leader2.level >= defChar.maxLevel) {
			LVText.text = "MAX";
			LVText.color = new Color (1.0f, 0.25f, 0.25f, LVText.color.a);
		} else {
			LVText.text = ((int)Leader2.level).ToString ();
			LVText.color = new Color (1.0f, 1.0f, 1.0f, LVText.color.a);
		}
		
		// 属性
		tk2dSprite SpriteElement = ButtonGraphic.Find ("BasicButton2/ButtonGraphic/Element").GetComponent<tk2dSprite>();
		SpriteElement.SetSprite(AS_Define.ParseElement(defChar.element1,defChar.spCard));
		
		// Maps a rarity value from 0 to 7 to a star sprite number. Rare 0 to 2 use
		// Filter_icon_star01, 3 uses 02, 4 uses 03, and 5 to 7 use 04.
		int[] nRareIcons = {1,1,1,2,3,4,4,4};
		Transform Rare1 = ButtonGraphic.Find ("RareStar2");
		if (Rare1!=null) {
			Rare1.GetComponent<tk2dSprite> ().SetSprite("Filter_icon_star0"+nRareIcons[defChar.rare]);
		}
		Rare1 = ButtonGraphic.Find ("Rare2");
		if (Rare1!=null) {
			Rare1.GetComponent<tk2dTextMesh>().text = ((int)defChar.rare).ToString ();
		}
		// 画像
		MeshRenderer CharRenderer = ButtonGraphic.Find ("BasicButton2/ButtonGraphic/Icon").GetComponent< MeshRenderer > ();

		// The renderer stays hidden until a texture is assigned. If the bundle is already loaded
		// the texture is applied now; otherwise coLoadIcon applies it once loading finishes.
		// Either way the renderer is shown only when the texture is non-null.
		CharRenderer.GetComponent< Renderer > ().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");
		CharRenderer.GetComponent< Renderer > ().enabled = false;
		AssetsBundleObj AssetBundleObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias (Leader2.ID, false);
		if (AssetBundleObj.Loaded) {
			CharRenderer.material.mainTexture = AssetBundleObj.texture;
			CharRenderer.GetComponent< Renderer > ().enabled = AssetBundleObj.texture != null;
		} else {
			StartCoroutine(coLoadIcon (CharRenderer, AssetBundleObj));
		}

		// Runs after the second slot is drawn. This overload also stores FriendData, the flags and
		// MainObject, and sets the first slot's badge.
		SetInfo (fdData, friend, battle, point, mainObject);


 		SetEventBuf("ButtonGraphic/BasicButton2/ButtonGraphic", Leader2.ID);


        transform.Find("ButtonGraphic/BG").gameObject.SetActive(!AS_GlobalData.Instance.PlayerTitleEnabled);
        transform.Find("ButtonGraphic/BG1").gameObject.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
        GameObject title = transform.Find("ButtonGraphic/TitleName").gameObject;
        title.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
        title.GetComponent<TextMesh>().text = ST.s(2500000 + fdData.playerTitle);

        return;
	}

	/// <summary>
	/// Fills the player name, ID and rank and the first leader slot from fdData, and stores the
	/// flags that ButtonClick needs. battle selects between two layouts: point markers with a
	/// "RANK. " prefix on the rank, or the time since the player was last online.
	/// </summary>
	public void SetInfo( AS_FriendData fdData, bool friend, bool battle, int point, GameObject mainObject )
	{
		Transform ButtonGraphic = gameObject.transform.Find ("ButtonGraphic");

		Transform tmp;

        GameObject objStar = ButtonGraphic.Find("Star").gameObject;
		TextMesh LeaderTime = ButtonGraphic.Find ("Time").GetComponent<TextMesh> ();

		IsBattle = battle;
		IsFriend = friend;
		FriendData = fdData;
		UID = fdData.UID;
		MainObject = mainObject;

		if((tmp = ButtonGraphic.Find("ID")) != null) {
			tmp.GetComponent<tk2dTextMesh>().text = fdData.UID.ToString ();
		}
		
		ButtonGraphic.Find ("Name").GetComponent<TextMesh> ().text = fdData.playerName;
		ButtonGraphic.Find ("Rank").GetComponent<tk2dTextMesh> ().text = (IsBattle ? "RANK. " : string.Empty) + fdData.playerRank.ToString ();

		if (battle) {
			
			LeaderTime.gameObject.SetActive (false);
			objStar.SetActive (false);
			SetFavouriteDisplay (fdData.isFavourite);
			
			// Only the marker matching both the friend flag and point stays active: non-friends
			// use Point5/10/15 and friends use Point15f/30f/45f. For example, a friend with point
			// 30 shows only Point30f, and any other value shows no marker. Missing children are
			// skipped.
			if ((tmp = ButtonGraphic.Find ("StateF")) != null) {
				tmp.gameObject.SetActive (friend);
			}
			if ((tmp = ButtonGraphic.Find ("StateT")) != null) {
				tmp.gameObject.SetActive (!friend);
			}
			if ((tmp = ButtonGraphic.Find ("Point5")) != null) {
				tmp.gameObject.SetActive (!friend && point == 5);
			}
			if ((tmp = ButtonGraphic.Find ("Point10")) != null) {
				tmp.gameObject.SetActive (!friend && point == 10);
			}
			if ((tmp = ButtonGraphic.Find ("Point15")) != null) {
				tmp.gameObject.SetActive (!friend && point == 15);
			}
			if ((tmp = ButtonGraphic.Find ("Point15f")) != null) {
				tmp.gameObject.SetActive (friend && point == 15);
			}
			if ((tmp = ButtonGraphic.Find ("Point30f")) != null) {
				tmp.gameObject.SetActive (friend && point == 30);
			}
			if ((tmp = ButtonGraphic.Find ("Point45f")) != null) {
				tmp.gameObject.SetActive (friend && point == 45);
			}
			
		}
		else {
			LeaderTime.gameObject.SetActive(true);
			// onlineTimeDiff is read as seconds and shown in the largest whole unit. For example,
			// 90000 s is 1 day 1 hour, so the label reads 1 followed by ST.sys(3). Under one
			// minute the label is hidden.
			System.TimeSpan LogTime = new System.TimeSpan(0, 0, (int)fdData.onlineTimeDiff);
			if ((int)LogTime.TotalDays > 0) {
				LeaderTime.text = ((int)LogTime.TotalDays).ToString () + ST.sys (3);
			}  else if ((int)LogTime.TotalHours > 0) {
				LeaderTime.text = ((int)LogTime.TotalHours).ToString () + ST.sys (4);
			} else if ((int)LogTime.TotalMinutes > 0) {
				LeaderTime.text = ((int)LogTime.TotalMinutes).ToString () + ST.sys (5);
			} else {
				LeaderTime.gameObject.SetActive (false);
			}
			objStar.SetActive(false);
			SetFavouriteDisplay(fdData.isFavourite);

		}

		AS_CharacterDefine defChar = AS_CharacterTable.Instance.GetCharDefine (fdData.leaderChar.ID);
		
		tk2dTextMesh LVText = ButtonGraphic.Find ("Level").GetComponent<tk2dTextMesh> ();
		if ((int)fdData.leaderChar.level >= defChar.maxLevel) {
			LVText.text = "MAX";
			LVText.color = new Color (1.0f, 0.25f, 0.25f, LVText.color.a);
		} else {
			LVText.text = ((int)fdData.leaderChar.level).ToString ();
			LVText.color = new Color (1.0f, 1.0f, 1.0f, LVText.color.a);
		}
		
		// 属性
		tk2dSprite SpriteElement = ButtonGraphic.Find ("BasicButton/ButtonGraphic/Element").GetComponent<tk2dSprite>();
		SpriteElement.SetSprite(AS_Define.ParseElement(defChar.element1,defChar.spCard));
		
		int[] nRareIcons = {1,1,1,2,3,4,4,4};
		Transform Rare1 = ButtonGraphic.Find ("RareStar");
		if (Rare1!=null) {
			Rare1.GetComponent<tk2dSprite> ().SetSprite("Filter_icon_star0"+nRareIcons[defChar.rare]);
		}
		Rare1 = ButtonGraphic.Find ("Rare");
		if (Rare1!=null) {
			Rare1.GetComponent<tk2dTextMesh>().text = ((int)defChar.rare).ToString ();
		}
		// 画像
		MeshRenderer CharRenderer = ButtonGraphic.Find ("BasicButton/ButtonGraphic/Icon").GetComponent< MeshRenderer > ();
		CharRenderer.GetComponent< Renderer > ().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");
		CharRenderer.GetComponent< Renderer > ().enabled = false;


		AssetsBundleObj AssetBundleObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias (FriendData.leaderChar.ID, false);
		if (AssetBundleObj.Loaded) {
			CharRenderer.material.mainTexture = AssetBundleObj.texture;
			CharRenderer.GetComponent< Renderer > ().enabled = AssetBundleObj.texture != null;
		} else {
			StartCoroutine(coLoadIcon (CharRenderer, AssetBundleObj));
		}

		//モーダルの時
		if (battle) {
			// The coroutine is stopped and started by name, so a repeated SetInfo replaces the
			// running fade loop instead of adding a second one. Stopping by name only reaches
			// coroutines that were started by name.
			StopCoroutine("StartEffect");
			StartCoroutine("StartEffect");
		}


		SetEventBuf("ButtonGraphic/BasicButton/ButtonGraphic", fdData.leaderChar.ID);

        transform.Find("ButtonGraphic/BG").gameObject.SetActive(!AS_GlobalData.Instance.PlayerTitleEnabled);
        transform.Find("ButtonGraphic/BG1").gameObject.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
        GameObject title = transform.Find("ButtonGraphic/TitleName").gameObject;
        title.SetActive(AS_GlobalData.Instance.PlayerTitleEnabled);
        title.GetComponent<TextMesh>().text = ST.s(2500000 + fdData.playerTitle);

        return;
	}

	/// <summary>
	/// Shows, updates or removes the bonus badge under the icon at path for character id. Point
	/// events are checked first, and the raid table is consulted only when the point lookup did not
	/// match, so at most one bonus is shown.
	/// </summary>
	void SetEventBuf(string path, int id){
		float EventBonus = 0f;
		bool isPointEvent = false;
		// All four checks must pass: the table has an active event, the player has an event ID,
		// the table is non-empty, and id is listed. A failed TryGetValue resets EventBonus to 0.
		if (AS_PointEventTableClass.instance.EventID > 0
		      && AS_GlobalData.Instance.pointEventID > 0
		      && AS_PointEventTableClass.instance.CharList.Count > 0
		      && AS_PointEventTableClass.instance.CharList.TryGetValue(id, out EventBonus))
		{
			isPointEvent = true;
		}

		bool isRaidEvent = false;
		if (!isPointEvent && AS_RaidEventTableClass.instance.EventID > 0
		    && AS_GlobalData.Instance.raidEventID > 0
		    && AS_RaidEventTableClass.instance.CharList.Count > 0
		    && AS_RaidEventTableClass.instance.CharList.TryGetValue(id, out EventBonus))
		{
			isRaidEvent = true;
		}

		if (isPointEvent || isRaidEvent) {
			GameObject Event;
			// Instantiated copies get a "(Clone)" suffix in their name, so a badge left by an
			// earlier SetInfo is found by that name and reused instead of stacking a second one.
			if(this.transform.Find(path + "/Info_Buf(Clone)")!= null){
				Event = (GameObject)this.transform.Find (path +"/Info_Buf(Clone)").gameObject;
				AS_Log.Log("Info_Buf Exist!!");
			}else{
				GameObject EventBuf = (GameObject)Resources.Load("CharBox/Info_Buf", typeof(GameObject));
				Event = (GameObject)Object.Instantiate (EventBuf);
				Event.transform.parent = this.transform.Find (path);
				Event.transform.localPosition = EventBuf.transform.localPosition;
				Event.transform.localScale = EventBuf.transform.localScale;
				AS_Log.Log("New Info_Buf");
			}
			if (isPointEvent) {
				// Point bonuses are fractions: 0.125 shows +12.5% and 0.1 shows +10%. Raid bonuses
				// are already percentages and are truncated: 20.7 shows +20%.
				Event.GetComponent<tk2dTextMesh>().text = string.Format("+{0:0.#}%", EventBonus * 100f);
			} else if (isRaidEvent) {
				Event.GetComponent<tk2dTextMesh>().text = string.Format("+{0}%", (int)EventBonus);
			}
		} else {
			// With no bonus, a badge left from a previous character is destroyed, so a reused row
			// does not keep it.
			if(this.transform.Find (path +"/Info_Buf(Clone)")!= null){
				GameObject.Destroy(this.transform.Find (path +"/Info_Buf(Clone)").gameObject);
				AS_Log.Log("Info_Buf Deleted");
			}
		}
	}

	//ロード待ち
	IEnumerator coLoadIcon(MeshRenderer mesh, AssetsBundleObj obj){
		// Polls once per frame until the bundle object reports it has loaded. The renderer is then
		// shown only if a texture arrived.
		while( obj.Loaded == false){
			yield return null;
		}
		
		mesh.material.mainTexture = obj.texture;	
		mesh.GetComponent< Renderer > ().enabled = obj.texture != null;
	}

	// フレンドリストのコルーチン
	IEnumerator StartEffect()
	{
		// Collects the alpha effects of the rarity and level widgets of both slots. The level
		// effects get their text's current color as both the start and end color.
		Transform ButtonGraphic = transform.Find ("ButtonGraphic");
		
		UIEffectColor[] SpriteRare = new UIEffectColor[4];
		SpriteRare [0] = ButtonGraphic.Find ("Rare").GetComponent<UIEffectColor> ();
		SpriteRare [1] = ButtonGraphic.Find ("RareStar").GetComponent<UIEffectColor> ();
		SpriteRare [2] = ButtonGraphic.Find ("Rare2").GetComponent<UIEffectColor> ();
		SpriteRare [3] = ButtonGraphic.Find ("RareStar2").GetComponent<UIEffectColor> ();
		
		UIEffectColor[] SpriteLevel = new UIEffectColor[4];
		SpriteLevel [0] = ButtonGraphic.Find ("Level").GetComponent<UIEffectColor> ();
		SpriteLevel [1] = ButtonGraphic.Find ("Lv.").GetComponent<UIEffectColor> ();
		SpriteLevel [0].ColorStart = SpriteLevel [0].ColorEnd = ButtonGraphic.Find ("Level").GetComponent<tk2dTextMesh> ().color;
		SpriteLevel [1].ColorStart = SpriteLevel [1].ColorEnd = ButtonGraphic.Find ("Lv.").GetComponent<tk2dTextMesh> ().color;
		
		SpriteLevel [2] = ButtonGraphic.Find ("Level2").GetComponent<UIEffectColor> ();
		SpriteLevel [3] = ButtonGraphic.Find ("Lv.2").GetComponent<UIEffectColor> ();
		SpriteLevel [2].ColorStart = SpriteLevel [2].ColorEnd = ButtonGraphic.Find ("Level2").GetComponent<tk2dTextMesh> ().color;
		SpriteLevel [3].ColorStart = SpriteLevel [3].ColorEnd = ButtonGraphic.Find ("Lv.2").GetComponent<tk2dTextMesh> ().color;
		
		//最初を0.0f
		for (int p = 0; p < SpriteLevel.Length; p ++) {
			// Widgets that are inactive at this step are skipped. activeSelf is checked again at
			// every step of the loop below.
			if (SpriteLevel [p].gameObject.activeSelf) {
				SpriteLevel [p].StartAlpha (0.0f, 0.0f, 0.0f);
			}
		}
		for (int p = 0; p < SpriteRare.Length; p ++) {
			if (SpriteRare [p].gameObject.activeSelf) {
				SpriteRare [p].StartAlpha (0.0f, 0.0f, 0.0f);
			}
		}
		
		//ループ開始
		while (true)
		{
			for (int p = 0; p < SpriteLevel.Length; p ++) {
				if (SpriteLevel [p].gameObject.activeSelf) {
					SpriteLevel [p].StartAlpha (0.5f, 0.0f, 1.0f);
				}
			}
			yield return new WaitForSeconds (3.0f);
			for (int p = 0; p < SpriteLevel.Length; p ++) {
				if (SpriteLevel [p].gameObject.activeSelf) {
					SpriteLevel [p].StartAlpha (0.5f, 1.0f, 0.0f);
				}
			}
			yield return new WaitForSeconds (0.5f);
			for (int p = 0; p < SpriteRare.Length; p ++) {
				if (SpriteRare [p].gameObject.activeSelf) {
					SpriteRare [p].StartAlpha (0.5f, 0.0f, 1.0f);
				}
			}
			yield return new WaitForSeconds (2.0f);
			for (int p = 0; p < SpriteRare.Length; p ++) {
				if (SpriteRare [p].gameObject.activeSelf) {
					SpriteRare [p].StartAlpha (0.5f, 1.0f, 0.0f);
				}
			}
			yield return new WaitForSeconds (0.5f);
		}
	}
	
	/// <summary>
	/// In battle mode, passes the friend, the second leader, the friend flag and the pressed slot
	/// (0 for the first, 1 for the second) to AS_AssistsClass on MainObject. Otherwise it hands
	/// this row to AS_FriendsClass.
	/// </summary>
	public void ButtonClick()
	{
		if (IsBattle) {
			MainObject.GetComponent<AS_AssistsClass>().Select( FriendData, Leader2, IsFriend, FirstSlot?0:1);
			return;
		}
		MainObject.GetComponent<AS_FriendsClass>().Select( this );
		return;
	}

    /// <summary>
    /// Shows the favourite icon and tints the cached background red for favourites and white
    /// otherwise.
    /// </summary>
    public void SetFavouriteDisplay(bool isFavourite)
    {
        favIcon.SetActive(isFavourite);

        background.GetComponent<tk2dSlicedSprite>().color = (isFavourite) ? new Color(1.0f, 0, 0) : new Color(1.0f, 1, 1);
    }

	public void IconButtonDown()
	{
		isHold = true;
		HoldTime = 0.0f;
		// Marks the first slot, so a long press shows the friend's main leader and ButtonClick
		// reports slot 0.
		FirstSlot = true;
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
		// Acts only if this press has not passed the long-press limit. It then selects the row
		// only when AS_CharStatusClass.instance is null or destroyed.
		if(HoldTime <= HoldTimeMAX){
			IconButtonUp();
			if(!AS_CharStatusClass.instance){
				ButtonClick();
			}
		}
	}

	public void IconButtonDown2()
	{
		isHold = true;
		HoldTime = 0.0f;
		// Same as IconButtonDown but for the second slot: a long press shows Leader2 and
		// ButtonClick reports slot 1.
		FirstSlot = false;
		return;
	}

}
