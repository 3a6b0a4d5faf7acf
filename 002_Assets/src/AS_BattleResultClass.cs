/*
 * Runs the after-battle result screen as one long coroutine, startEffect, which Show starts from
 * Start. It counts up money and experience, animates the next-rank bar and any rank-ups, and
 * slides in new item and character icons. It then shows reward dialogs, the friend request,
 * achievement updates, and point-event and raid screens in a fixed order, and finally enables the
 * home and sell buttons. UpdateNumber and UpdateExp advance the shared displayState, and the
 * coroutine's loops poll that field, with stateTime as the per-step clock. BackHome, dramaCallback
 * and ReEnterGame clear the spawned buttons, then leave for the loading or drama flow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

#region	// AS_BattleResultClass //
public class AS_BattleResultClass : MonoBehaviour
{
	/// <summary>
	/// Length in seconds of each counting animation; UpdateNumber and UpdateExp lerp with stateTime
	/// / MAX_STATE_TIME, so 0.25 s in is the halfway value.
	/// </summary>
	private const float MAX_STATE_TIME = 0.5f;
	private const float MAX_BOX_SHOW_TIME = 1.0f;
	/// <summary>
	/// Icons are laid out in a 5-column by 2-row grid, so boxPos and charButtonList hold MAX_BOX =
	/// 10 slots in row-major order.
	/// </summary>
	private const int MAX_COLUMN = 5;
	private const int MAX_ROW = 2;
	private const int MAX_BOX = 10;

	/// <summary>
	/// The first states double as row indices into labelObject and numObject while UpdateNumber
	/// runs: money uses row 0 and exp uses row 2.
	/// </summary>
	private enum DisplayState
	{
		DISPLAY_0_MONEY,
		/// <summary>
		/// Pinning the value to 2 makes the exp counter use row 2 and gives DISPLAY_3_NEXT_LV the
		/// value 3, equal to NEXT_EXP_LINE; row 1 is only ever hidden, by Show.
		/// </summary>
		DISPLAY_2_EXP = 2,
		DISPLAY_3_NEXT_LV,
		DISPLAY_4_NEXT_LV_LOOP,
		DISPLAY_CHAR_GET,
		DISPLAY_ITEM_GET,
		DISPLAY_FIRST_REWARD,
		DISPLAY_ADD_FRIEND,
		DISPLAY_WAIT,
		DISPLAY_IDLE,
	}

	#region // Reference object variable
	public Camera uiCamera;
	public GameObject charIconPrefab;
	public GameObject itemIconPrefab;
	private GameObject CharIconDummy;
	/// <summary>
	/// One wrapper per newly gained character, cloned from CharIconDummy by ShowCharGet; each holds
	/// the character button plus the ClayDoll and OverLay children that startEffect fades.
	/// </summary>
	private GameObject[] CharIconEffect;		// CharIcon Effect object
	private GameObject[] ItemIconEffect;		// ItemIcon Effect object
	private AudioSource audio;
	private AudioClip audioResDigit;

	public GameObject HomeButton;
	public GameObject SellModeButton;
	bool sellModeEnabled = false;
	AS_BattleResultCharSell seller;

	public GameObject TitleIcon;

	/// <summary>
	/// Character buttons by grid slot, filled by ShowCharGet, handed to the sell layer when sell
	/// mode is on, and destroyed by DeleteCharButton before leaving the scene.
	/// </summary>
	AS_CharacterBoxButtonClass[] charButtonList = new AS_CharacterBoxButtonClass[MAX_BOX];

	#endregion

	private const int MAX_LINE = 4;
	/// <summary>
	/// Four result rows indexed 0 to 3; Show hides all of them, and UpdateNumber and InitRankUp
	/// reveal rows as their step starts.
	/// </summary>
	public GameObject[] labelObject = new GameObject[MAX_LINE];
	public tk2dTextMesh[] numObject = new tk2dTextMesh[MAX_LINE];

	public GameObject loadingUI;
	public TextMesh questName;
	public TextMesh questNameShadow;
	private const int NEXT_EXP_LINE = 3;
	public GameObject nextExpBaseBar;
	public GameObject nextExpCoverBar;
	public GameObject rankUpObject;
	/// <summary>
	/// Start and end values of the counter currently being lerped; UpdateNumber, InitRankUp and
	/// UpdateExp all overwrite them.
	/// </summary>
	private int fromNum = 0;
	private int toNum = 0;
	/// <summary>
	/// Experience span of the rank being filled, used as the denominator when scaling
	/// nextExpCoverBar; zero or less makes the bar show full.
	/// </summary>
	private int totalNextRankExp = 0;

	// digit sound
	private float digitSoundTime = 0.0f;
	private const float DIGIT_SOUND_LENGTH = 0.05f;

	// CharGet & ItemGet POS
	private Vector2[] boxPos = new Vector2[MAX_BOX];

	// achievement
	int AchievementSuccess = 0;
	/// <summary>
	/// Completion messages that SetAchievement collects; once CheckAchievement finishes,
	/// startEffect shows them all in one result dialog.
	/// </summary>
	public List<string> CompleteMsg = new List<string>();
	/// <summary>
	/// Set by RequestFriend whenever an assist player took part, and by SendClientRequestFriend
	/// after a successful request; CheckAchievement reads them to add assist and friend
	/// achievements.
	/// </summary>
	bool AchievementAssist = false;
	bool AchievementFriend = false;
	/// <summary>
	/// startEffect waits for this to be true before showing items; it starts true, so the wait
	/// passes at once unless something clears it.
	/// </summary>
	bool isLoadItem = true;

	DisplayState displayState;
	float stateTime;
	bool isRankUp = false;

	#region // existing GameObject of collection reward result
	public GameObject HeartBarLayer;
	public GameObject DummyHeartBar;
	public GameObject C3Event;
	#endregion

	bool isTouched = false;

	/// <summary>
	/// Maps a quest ID to three comma-separated fields; Show splits the value and picks field 1, or
	/// field 2 for the EN localization, with "0" meaning no identifier.
	/// </summary>
	private Dictionary<int, string> StageAchDict;
	private tk2dSpriteCollectionData collectionData;

	#region // Destroy
	void OnDestroy()
	{
	}
	#endregion

	/// <summary>
	/// The map is built in the constructor, so it exists before Start calls Show.
	/// </summary>
	public AS_BattleResultClass() {
		Dictionary<int, string> dict = new Dictionary<int, string>();

		dict.Add(10175, "GAME_CENTER_ACHIEVEMENT_ID_1,PLAY_GAMES_ACHIEVEMENT_ID_1,PLAY_GAMES_ACHIEVEMENT_ID_EN_1");
		dict.Add(10266, "GAME_CENTER_ACHIEVEMENT_ID_2,PLAY_GAMES_ACHIEVEMENT_ID_2,PLAY_GAMES_ACHIEVEMENT_ID_EN_2");
		dict.Add(10366, "GAME_CENTER_ACHIEVEMENT_ID_3,PLAY_GAMES_ACHIEVEMENT_ID_3,PLAY_GAMES_ACHIEVEMENT_ID_EN_3");
		dict.Add(10466, "0,0,0");
		dict.Add(10566, "0,0,0");
		dict.Add(10665, "0,0,0");

		this.StageAchDict = dict;
	}


	#region // Start

	// Use this for initialization
	void Start () {

		int i = 0;
		for (int row=0;row<MAX_ROW; row++)
		{
			for (int col=0;col<MAX_COLUMN; col++)
			{
				// Example: i = 7 is row 1, column 2, giving x = -410 + 201.6 * 2 = -6.8 and y =
				// -200 - 190 = -390.
				boxPos[i].x = -410.0f + 201.6f * col;
				boxPos[i].y = -200.0f - 190.0f * row;
				i++;
			}
		}

		// The digit tick sound plays through the main camera's audio source, at the global BGM
		// volume.
		audio = GameObject.Find("Main Camera").GetComponent<AudioSource>();
		audio.volume = AS_GlobalData.Instance.bgmVolume;


		TitleIcon = transform.Find("TitleBG").gameObject;
		TitleIcon.SetActive(false);

		CharIconDummy = transform.Find("CharIcon").gameObject;

		AS_AssetsBundleSoundClass sound = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
		if (sound == null)
			sound = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
		// Reset clears the reusable loader before loading the tick clip; voiceClip may stay null,
		// which UpdateNumber checks before playing.
		sound.Reset();
		sound.Load ("se_Count_digit");
		audioResDigit = sound.voiceClip;

		seller = transform.Find("CharSellLayer").GetComponent<AS_BattleResultCharSell>();

		// Sprite loading runs alongside the result animation; Show does not wait for it, and the
		// localized sprites swap in whenever the collection arrives.
		StartCoroutine (LoadCollectionData ());
		Show ();
	}

	/// <summary>
	/// Polls the asset-bundle loader once per frame until Loaded, keeps its Data, then resets the
	/// loader. When the data is null, no sprite is replaced and the seller gets no localized setup.
	/// </summary>
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass collectionLoader = AS_AssetsBundleCollectionDataClass.Load (this.gameObject, AS_Define.GetLocalizationPath () + "/UI/ResultTextSpriteCollection", false);
		while (!collectionLoader.Loaded)
			yield return null;

		collectionData = collectionLoader.Data;
		collectionLoader.Reset ();

		if (collectionData != null) {
			AS_EditorSetSprite.SetSprite (this.loadingUI, "Loading", collectionData);

			AS_EditorSetSprite.SetSprite (this.gameObject, "Title", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "Label1", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "Label1/Shadow", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "Label2", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "Label2/Shadow", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "Label3", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "Label3/Shadow", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "TitleBG/Title", collectionData);
			AS_EditorSetSprite.SetSprite (this.gameObject, "TitleBG/TitleItem", collectionData);
			// The extra argument picks a named sprite from the collection for the button text,
			// instead of the default for that path.
			AS_EditorSetSprite.SetSprite (this.gameObject, "HomeButton/ButtonGraphic/Text", collectionData, "bu_Done");
			AS_EditorSetSprite.SetSprite (this.gameObject, "SellModeButton/ButtonGraphic/Text", collectionData, "bu_Sell");

			seller.LangSpecificInit (collectionData);
		}
	}

	#endregion

	#region // UI UPDATE
	/// <summary>
	/// Drives one counter row for the current displayState, called once per frame right after
	/// stateTime grows by Time.deltaTime. The first frame shows "0", middle frames lerp and tick
	/// the digit sound, and the frame reaching MAX_STATE_TIME shows the final number, moves money
	/// to exp or exp to next-level, and resets stateTime.
	/// </summary>
	void UpdateNumber(int number)
	{
		// After stateTime is reset to 0, a single added deltaTime makes it equal exactly, which
		// marks the first frame of a step; if that frame is longer than MAX_STATE_TIME, the final
		// value appears on the next frame.
		if (stateTime == Time.deltaTime) {
			fromNum = 0;
			toNum = number;

			labelObject [(int)displayState].SetActive (true);
			numObject [(int)displayState].GetComponent<Renderer> ().enabled = true;
			numObject [(int)displayState].text = "0";
		} else if (stateTime >= MAX_STATE_TIME) {
			labelObject [(int)displayState].SetActive (true);
			numObject [(int)displayState].GetComponent<Renderer> ().enabled = true;
			numObject [(int)displayState].text = "" + number;

			// Moving to next display state
			if (displayState == DisplayState.DISPLAY_0_MONEY)
				displayState = DisplayState.DISPLAY_2_EXP;
			else if ( displayState == DisplayState.DISPLAY_2_EXP)
				displayState = DisplayState.DISPLAY_3_NEXT_LV;

			stateTime = 0;
		}
		else
		{
			// Example: counting to 1000, at stateTime 0.25 the lerp gives 1000 * 0.5 = 500.
			int num	= (int)Mathf.Lerp ( fromNum, toNum, stateTime / MAX_STATE_TIME );
			numObject [(int)displayState].text = "" + num;

			// The tick timer is never reset between steps, so a tick sounds after each 0.05 s of
			// accumulated counting time, however short the frames are.
			digitSoundTime += Time.deltaTime;

			if ( digitSoundTime >= DIGIT_SOUND_LENGTH )
			{
				digitSoundTime = 0;

				if ( audioResDigit != null )
					audio.PlayOneShot (audioResDigit);
			}
		}
	}

	/// <summary>
	/// Runs every frame of DISPLAY_4_NEXT_LV_LOOP. It lerps the remaining-experience number and
	/// scales the cover bar by remaining / totalNextRankExp, capped at 1. When time runs out it
	/// either starts another pass for a rank-up or shows the final need and moves to
	/// DISPLAY_CHAR_GET, which ends the loop in startEffect.
	/// </summary>
	void UpdateExp()
	{
		if (stateTime >= MAX_STATE_TIME) {
			// Each time RankUp reports true, stateTime resets and another 0.5 s pass runs, from
			// the need of lastPlayerRank down to the need for the current experience, so several
			// rank-ups play back to back.
			if ( AS_GlobalData.Instance.RankUp ())
			{
				numObject [3].text = "0";
				// Deactivating and then reactivating the label restarts its animation even when it
				// is already showing.
				rankUpObject.SetActive (false);		// for restart animation
				rankUpObject.SetActive (true);
				rankUpObject.GetComponent<AS_RankUpLabel>().Show ();
				stateTime = 0;
				fromNum = AS_PlayerRankTable.Instance.GetNextRankExp(AS_GlobalData.Instance.lastPlayerRank);
				toNum = AS_GlobalData.Instance.GetNextRankExpNeed(AS_GlobalData.Instance.playerData.playerExp);
				if ( toNum < 0 )
					toNum = 0;
				numObject [3].text = "" + toNum;
			}
			else
			{
				toNum = AS_GlobalData.Instance.GetNextRankExpNeed (AS_GlobalData.Instance.playerData.playerExp);
				if ( toNum < 0 )
					toNum = 0;
				numObject [3].text = "" + toNum;

				if( totalNextRankExp > 0 )
				{
					// Example: 300 experience still needed of a 1200 span gives a cover scale of
					// 0.25; a need above the span is clamped to 1.
					float rate = toNum > totalNextRankExp ? 1.0f : toNum / (float)totalNextRankExp;
					nextExpCoverBar.transform.localScale = new Vector3( rate , 1, 1);
				}
				else
				{
					nextExpCoverBar.transform.localScale = new Vector3( 1, 1, 1);
				}

				displayState = DisplayState.DISPLAY_CHAR_GET;
			}
		} else {
			float num = Mathf.Lerp ( fromNum, toNum, stateTime / MAX_STATE_TIME );
			int realnum = (int)num;
			numObject [3].text = "" + realnum;

			if( totalNextRankExp > 0 )
			{
				float rate = num > totalNextRankExp ? 1.0f : num / totalNextRankExp;
				nextExpCoverBar.transform.localScale = new Vector3( rate , 1, 1);
			}
			else
			{
				nextExpCoverBar.transform.localScale = new Vector3( 1, 1, 1);
			}
		}
	}
	#endregion

	/// <summary>
	/// Resets the screen to the money step and hides every row and both bars. It sets the quest
	/// name from the string table, sends a quest-finished statistics event for quests found in
	/// StageAchDict, and starts startEffect.
	/// </summary>
	public void Show() {

		displayState = DisplayState.DISPLAY_0_MONEY;
		stateTime = 0;

		for (int i=0;i<MAX_LINE;i++) {
			labelObject [i].SetActive (false);
			numObject [i].GetComponent<Renderer> ().enabled = false;
		}

		nextExpBaseBar.SetActive (false);
		nextExpCoverBar.SetActive (false);

		// Quest names live in the string table at 500000 plus the quest ID.
		string text = ST.s(500000 + AS_QuestPrediction.Instance.ID);
		questNameShadow.text = text;
		questName.text = text;

		Dictionary<int, string> dict = StageAchDict;

		if (dict.ContainsKey(AS_QuestPrediction.Instance.ID)) {
			// Example: a value of "a,b,c" splits into three fields, and set[1] is "b".
			string[] set = dict[AS_QuestPrediction.Instance.ID].Split(',');

			string faceid = set [1];
			if (AS_ProjectSetting.Instance.localization == AS_Localization.EN)
				faceid = set [2];

			if (AS_ProjectSetting.Instance.localization == AS_Localization.EN)
				AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "QuestFinised_EN_" + AS_QuestPrediction.Instance.ID);
			else
				AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "QuestFinised_TW_" + AS_QuestPrediction.Instance.ID);

			if (faceid != "0") {
			}
		}

		StartCoroutine (startEffect ());
	}

	/// <summary>
	/// The whole result sequence. Each step either polls a state field or a dialog's static
	/// instance, or waits a fixed time. The order is fixed, so reward dialogs always come after the
	/// icons, and the home button appears only after every dialog has closed.
	/// </summary>
	IEnumerator startEffect()
	{
		// money
		do {
			// Yielding before the first increment makes stateTime equal one deltaTime on the first
			// call, which UpdateNumber needs to detect the first frame.
			yield return null;
			stateTime += Time.deltaTime;
			UpdateNumber (AS_GlobalData.Instance.addMoney);
		} while(displayState == DisplayState.DISPLAY_0_MONEY);

		// exp
		do {
			yield return null;
			stateTime += Time.deltaTime;
			UpdateNumber (AS_GlobalData.Instance.addPlayerExp);
		} while(displayState == DisplayState.DISPLAY_2_EXP);

		// next rank
		InitRankUp ();

		// Here stateTime is added after UpdateExp, so the first call sees 0; UpdateExp ends the
		// loop by switching to DISPLAY_CHAR_GET.
		while( displayState == DisplayState.DISPLAY_4_NEXT_LV_LOOP )
		{
			UpdateExp ();
			stateTime += Time.deltaTime;
			yield return null;
		}



		#region // Collection C3 Reward Event Check
		// The heart step shows only when hearts are enabled and some character gained hearts, but
		// the layer is hidden afterwards whenever hearts are enabled.
		if (AS_GlobalData.Instance.charHeartEnabled && AS_GlobalData.Instance.charAddHeartList.Count > 0)
		{
			ShowCharHeart ();
			yield return new WaitForSeconds (1.5f);
		}
		if (AS_GlobalData.Instance.charHeartEnabled) {
			HeartBarLayer.SetActive(false);
		}
		#endregion



		// item
		if ( AS_GlobalData.Instance.newItemList.Count > 0)
		{
			// Item icons slide in and stay for 1.5 s; they slide out again only when character
			// icons need the same grid next.
			displayState = DisplayState.DISPLAY_ITEM_GET;
			while(!isLoadItem)
				yield return null;
			ShowItemGet ();
			
			yield return new WaitForSeconds(1.5f);

			if ( AS_GlobalData.Instance.newCharList.Count > 0)
			{
				HideItemGet ();
				yield return new WaitForSeconds(1.5f);
			}
		}

		// char
		if ( AS_GlobalData.Instance.newCharList.Count > 0)
		{
			// Characters slide in, then each icon's overlay fades in over 0.7 s, staggered by 0.06
			// s. The coroutine polls icon 0's overlay until IsEnd, then hides every clay doll and
			// fades the overlays out over 0.6 s to reveal the character buttons.
			ShowCharGet ();
			yield return new WaitForSeconds(1.5f);

			for ( int i=0 ; i < CharIconEffect.Length; i++)
			{
				UIEffectColor eff = CharIconEffect[i].transform.Find("OverLay").GetComponent<UIEffectColor>();
				eff.LifeTime = 0.7f;
				eff.ColorStart.a = 0.0f;
				eff.ColorEnd.a = 1.0f;
				// reset
				eff.ReStart ();
				
				yield return new WaitForSeconds (0.06f);
			}

			// wait for last effect end
			UIEffectColor toff = CharIconEffect[0].transform.Find("OverLay").GetComponent<UIEffectColor>();
			do
			{
				yield return null;
			} while ( !toff.IsEnd () );

			for ( int i=0 ; i < CharIconEffect.Length; i++)
			{	// char show
				CharIconEffect[i].transform.Find ("ClayDoll").gameObject.SetActive(false);

				UIEffectColor e = CharIconEffect[i].transform.Find("OverLay").GetComponent<UIEffectColor>();
				e.LifeTime = 0.6f;
				e.ColorStart.a = 1.0f;
				e.ColorEnd.a = 0.0f;
				// reset
				e.ReStart ();
				
				
				yield return new WaitForSeconds (0.06f);
			}

			yield return new WaitForSeconds (1.0f);

			// Sell mode becomes available only when characters were gained outside the tutorial.
			if (!(AS_TutorialClass.IsTutorial()))
				sellModeEnabled = true;
		}

		// achievement
		if ( AS_GlobalData.Instance.achievementEnabled && AS_AchievementsTable.instance != null)
		{
			// When the table is not loaded or the day has changed, the table is reloaded and the
			// server list fetched; the wait ends only when SendClientGetAllAchievement or the
			// cancel callback sets AchievementSuccess to a nonzero value.
			if ( !AS_AchievementsTable.instance.loaded || AS_GlobalData.Instance.IsDayChanged())
			{
				//重置ach檔
				AS_AchievementsTable.instance.Reload();
				while (!AS_AchievementsTable.instance.loaded)
					yield return null;
				
				//server 不知道是否為空 重新拉取server資料
				ClientGetAllAchievement();				
				while ( AchievementSuccess == 0)
					yield return null;
			}
		}
		
		
		// first reward magic stone
		if ( AS_GlobalData.Instance.firstRewardMagicStone > 0)
		{
			// Quest 1000 sends a tutorial statistics event at this point.
			if ( AS_QuestPrediction.Instance.ID == 1000 )
				AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "tutorialphase19");
			// Each reward dialog below follows the same pattern: show it, poll until
			// AS_PresentDialogClass.instance becomes null when the dialog closes, then pause 0.1 s
			// before the next one.
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowFirstReward ();
			// wait for okbutton
			while(AS_PresentDialogClass.instance != null)
				yield return null;
			
			yield return new WaitForSeconds(0.1f);
		}
		
		// first reward extra gacha ticket
		if ( AS_GlobalData.Instance.firstRewardExGachaTicketID > 0)
		{
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowFirstRewardExTicket ();
			// wait for okbutton
			while(AS_PresentDialogClass.instance != null)
				yield return null;
			
			yield return new WaitForSeconds(0.1f);
		}
		
		// first reward char
		if ( AS_GlobalData.Instance.firstRewardCharID > 0)
		{
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowFirstRewardChar();
			// wait for okbutton
			while(AS_PresentDialogClass.instance != null)
				yield return null;
			yield return new WaitForSeconds(0.1f);
		}
		
		// quest clear exgacha ticket get
		if ( AS_GlobalData.Instance.questExGachaTicketAdded > 0)
		{
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowExGachaTicketGet ();
			// wait for okbutton
			while(AS_PresentDialogClass.instance != null)
				yield return null;
			
			yield return new WaitForSeconds(0.1f);
		}
		
		// quest clear reward
		if ( AS_GlobalData.Instance.rewardCharID > 0 || AS_GlobalData.Instance.rewardItemID > 0 )
		{
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowQuestClearReward();
			// wait for okbutton
			while(AS_PresentDialogClass.instance != null)
				yield return null;
			yield return new WaitForSeconds(0.1f);
		}
		
		
		// complete achieve dialog
		CompleteMsg.Clear ();
		// Waits for the whole friend-request exchange, including the player's answer, before
		// achievements are checked, because CheckAchievement reads AchievementFriend.
		yield return StartCoroutine (RequestFriend ());
		yield return new WaitForSeconds(0.2f);
		// no achivement in 1st battle
		if ( AS_GlobalData.Instance.achievementEnabled && !AS_TutorialClass.IsTutorial())
			yield return StartCoroutine (CheckAchievement ());
		if (CompleteMsg.Count > 0) {
			AS_AchievementResultClass.CreateUI ();
			AS_AchievementResultClass.instance.Show (CompleteMsg);
			
			while(AS_AchievementResultClass.instance != null)
				yield return null;
		}

		// The point event result shows only when points were gained and the event table, loaded
		// here if needed, reports an active event.
		if ( AS_GlobalData.Instance.PointEventGet > 0 && AS_PointEventTableClass.instance != null )
		{
			if( !AS_PointEventTableClass.instance.loaded )
			{
				AS_PointEventTableClass.instance.LoadData();
				while(!AS_PointEventTableClass.instance.loaded)
					yield return null;
			}
			
			if( AS_PointEventTableClass.instance.EventID > 0 )
			{
				AS_PointEventResultClass.CreateUI();
				AS_PointEventResultClass.instance.Show ();
				
				while(AS_PointEventResultClass.instance != null )
					yield return null;
			}
		}
		
		// raid boss event
		if( AS_RaidEventTableClass.instance != null )
		{
			// The raid table is loaded only when a raid quest finished or a new raid quest
			// appeared, so EventID may come from a table that is not yet loaded.
			if( AS_GlobalData.Instance.raidQuestComplete != 0 || AS_GlobalData.Instance.newRaidQuestUID > 0 )
			{
				if( !AS_RaidEventTableClass.instance.loaded )
				{
					AS_RaidEventTableClass.instance.LoadData();
					while(!AS_RaidEventTableClass.instance.loaded)
						yield return null;
				}
			}
			
			
			if( AS_RaidEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.raidQuestComplete != 0 )
			{
				AS_RaidBossResultClass.CreateUI();
				AS_RaidBossResultClass.instance.Show ();
				
				while(AS_RaidBossResultClass.instance != null )
					yield return null;

				// After the raid result, the share list opens for a raid in state 0 that has not
				// been shared yet.
				if(AS_GlobalData.Instance.raidQuestInfo.state == 0 && !AS_GlobalData.Instance.raidQuestInfo.shared)
				{	// share list
					AS_RaidBossShareListClass.CreateUI();
					AS_RaidBossShareListClass.instance.Show ();
					
					while( AS_RaidBossShareListClass.instance != null)
						yield return null;
				}
			}
		}
		
		HomeButton.SetActive (true);

		// In sell mode the sell layer takes over the character buttons and shows its hint;
		// otherwise the sell button is hidden and the home button is moved to x = 0 to sit
		// centered.
		if (this.sellModeEnabled) {
			SellModeButton.SetActive (true);

			seller.SetCharButtonList (charButtonList);
			seller.ShowSelectHint ();
		}

		if (!this.sellModeEnabled) {
			SellModeButton.SetActive(false);

			Vector3 homeposition = HomeButton.transform.localPosition;
			homeposition.x = 0;
			HomeButton.transform.localPosition = homeposition;
		}
	}
	// -------------------------------------------------------------------

	void InitRankUp()
	{
		labelObject [NEXT_EXP_LINE].SetActive (true);
		numObject [NEXT_EXP_LINE].GetComponent<Renderer> ().enabled = true;
		nextExpBaseBar.SetActive (true);
		nextExpCoverBar.SetActive (true);
	
		// Negative needs are clamped to 0, so the counter never shows a negative number.
		int needExp = AS_GlobalData.Instance.GetNextRankExpNeed (AS_GlobalData.Instance.lastPlayerExp);
		if ( needExp < 0 )
			needExp = 0;
		numObject [NEXT_EXP_LINE].text = "" + needExp;
		fromNum = needExp;
		totalNextRankExp = AS_PlayerRankTable.Instance.GetNextRankExp(AS_GlobalData.Instance.lastPlayerRank);

		stateTime = 0;
		isRankUp = false;
		displayState = DisplayState.DISPLAY_4_NEXT_LV_LOOP;

		if ( AS_GlobalData.Instance.CanRankUp () )
		{
			toNum = 0;
		}else{
			toNum = AS_GlobalData.Instance.GetNextRankExpNeed (AS_GlobalData.Instance.playerData.playerExp);
			if ( toNum < 0 )
				toNum = 0;
		}

		totalNextRankExp = AS_PlayerRankTable.Instance.GetNextRankExp(AS_GlobalData.Instance.lastPlayerRank);
	}

	#region // Char button create & destory

	/// <summary>
	/// Called before every scene change, so the spawned character buttons are destroyed first.
	/// </summary>
	void ClearScene()
	{
		DeleteCharButton ();
		
	}

	/// <summary>
	/// Destroys each spawned button and nulls its slot, so a second call skips slots that are
	/// already empty.
	/// </summary>
	void DeleteCharButton()
	{
		for ( int i = 0 ; i < MAX_BOX ; i++ )
		{
			if ( charButtonList[i] != null)
			{
				GameObject.Destroy ( charButtonList[i].gameObject );
				charButtonList[i] = null;
			}
		}
	}
	#endregion

	#region // char get display
	/// <summary>
	/// Slides in the character title and one clay-doll-covered button per new character, filling
	/// the grid left to right and then down. It also registers each character as gained and resorts
	/// the character list once at the end.
	/// </summary>
	void ShowCharGet()
	{
		TitleIcon.SetActive(true);
		TitleIcon.transform.Find ("Title").gameObject.SetActive (true);
		TitleIcon.transform.Find ("TitleItem").gameObject.SetActive (false);
		TitleIcon.GetComponent<UIFadeInOut>().MoveEffect (-800.0f, -365.0f, UIFadeInOut.DefSpeed, false);
		
		stateTime = 0.0f;
		
		if ( AS_GlobalData.Instance.newCharList.Count > 0 )
		{
			// register help internet msg
			AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);

			CharIconEffect = new GameObject[AS_GlobalData.Instance.newCharList.Count];
		}
		
		int i=0;
		foreach (AS_EggDrop eggDrop in AS_GlobalData.Instance.newCharList)
		{
			int row = i/MAX_COLUMN;
			int column = i % MAX_COLUMN;

			GameObject newBox = GameObject.Instantiate (charIconPrefab) as GameObject;
			// The grid slot index doubles as the charButtonList index.
			charButtonList[i] = newBox.GetComponent<AS_CharacterBoxButtonClass>();
			
			// register character owned
			AS_GlobalData.Instance.AddCharGain(eggDrop.eggID);

			// Set character info	
			charButtonList[i].SetInfo ( eggDrop.UID, eggDrop.eggID, gameObject);
			
			newBox.name = "CharButton_" + i;
			
			// effect object make
			CharIconEffect[i] = GameObject.Instantiate (CharIconDummy) as GameObject;
			CharIconEffect[i].SetActive (true);
			CharIconEffect[i].transform.parent = gameObject.transform;
			// The button is parented under the cloned wrapper, so tweening the wrapper moves the
			// button together with its ClayDoll and OverLay children.
			newBox.transform.parent = CharIconEffect[i].transform;
			
			newBox.transform.localPosition = new Vector3 (0, 0, 0);
			newBox.transform.localScale = new Vector3 (1, 1, 1);
			
			// clay cap updat ine mesh & material & texture
			MeshRenderer clay_renderer = CharIconEffect[i].transform.Find ("ClayDoll").GetComponent<MeshRenderer>();
			clay_renderer.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			
			AS_CharacterDefine chardefine = AS_CharacterTable.Instance.GetCharDefine ( eggDrop.eggID );
			// The clay-doll texture follows rarity, capped at 5: rarity 3 loads Box_ClayDoll03,
			// and rarity 7 loads Box_ClayDoll05.
			clay_renderer.material.mainTexture = Resources.Load ("CharBox/Box_ClayDoll0" + ((chardefine.rare <= 5) ? chardefine.rare : 5), typeof(Texture)) as Texture;
			clay_renderer.GetComponent<Renderer>().enabled = true;
			
			// start move wait
			float sec = 0.5f + (column)*0.1f;
			
			CharIconEffect[i].transform.localPosition = new Vector3 ( boxPos[i].x + 600 + column*100, boxPos[i].y, -20.0f);
			
			Vector3 endMove = new Vector3( boxPos[i].x, boxPos[i].y, CharIconEffect[i].transform.position.z );

			CharIconEffect[i].transform.DOMove(endMove, sec).SetEase(Ease.OutSine);
			
			i++;
		}
		
		if ( AS_GlobalData.Instance.newCharList.Count > 0 )
		{
			// The list is resorted with the current sort type after the new characters are added.
			AS_GlobalData.Instance.CharSorting(AS_GlobalData.Instance.charSortType, true);
		}
	}
	#endregion

	#region // char heart get display
	/// <summary>
	/// Shows the heart bar layer and walks the slots of the current party, looking up the character
	/// for each slot whose UID is above 0.
	/// </summary>
	void ShowCharHeart()
	{
		HeartBarLayer.SetActive (true);

		int persistanceID = AS_GlobalData.Instance.curParty;
		for (int j = 0; j < AS_Define.MAX_PARTY_SLOT; j++)
		{
			int charHeadUID = AS_GlobalData.Instance.partyData[persistanceID].charUID[j];

			if (charHeadUID > 0)
			{
				AS_CharData chardat = AS_GlobalData.Instance.FindCharByUID (charHeadUID);
			}
		}
	}

	// -------------------------------------------------------------------
	IEnumerator coHeartEffect( Transform cover, Transform heart, int addHeart, int curHeart )
	{
		yield return new WaitForSeconds(0.5f);
		StartCoroutine (coHeartEffect2 (heart, addHeart));
		int oldHeart = curHeart - addHeart;
		int level = MS_CharHeartSettingTable.Instance.GetHeartLevel(curHeart - addHeart);
		int heartRange1 = MS_CharHeartSettingTable.Instance.GetExp(level);
		int heartRange2 = MS_CharHeartSettingTable.Instance.GetExp(level+1);
		float start = (heartRange2==0) ? 1.0f : (float)(oldHeart - heartRange1) / (heartRange2 - heartRange1);

		level = MS_CharHeartSettingTable.Instance.GetHeartLevel(curHeart);
		heartRange1 = MS_CharHeartSettingTable.Instance.GetExp(level);
		heartRange2 = MS_CharHeartSettingTable.Instance.GetExp(level+1);
		float target = (heartRange2==0) ? 1.0f : (float)(curHeart - heartRange1) / (heartRange2 - heartRange1);

		do
		{	int old = (int)start;
			start += Time.deltaTime*2.0f;
			// When the level changes, target can fall below start; the first step then clamps to
			// target and the loop ends.
			if ( start > target )
				start = target;

			float rate = 1 - (start - (int)start);
			cover.localScale = new Vector3(rate, 1, 1);
			yield return null;
		}while( start < target );
	}

	/// <summary>
	/// Shows "+N" above the heart, moves it up 100, polls until the move ends, then hides it again.
	/// </summary>
	IEnumerator coHeartEffect2( Transform heart, int addHeart )
	{
		heart.gameObject.SetActive (true);
		heart.GetComponent<tk2dTextMesh>().text = "+" + addHeart;
		heart.GetComponent<UIFadeInOut> ().MoveEffectV (0, 100, 500, false);

		while(!heart.GetComponent<UIFadeInOut>().IsMoveEnd())
			yield return null;
		heart.gameObject.SetActive (false);
	}
	#endregion

	#region // item get display
	/// <summary>
	/// Slides each visible item icon 1100 units left, with the same per-column stagger as on entry,
	/// and stops at the last item.
	/// </summary>
	void HideItemGet()
	{
		int i=0;
		for (int row=0;row<MAX_ROW;row++)
		{
			for (int col=0;col<MAX_COLUMN;col++)
			{
				if ( i >= AS_GlobalData.Instance.newItemList.Count)
					return;
				
				// start move this point
				float sec = 0.5f + (col)*0.1f;
				
				Vector3 endMove = new Vector3( boxPos[i].x - 1100, boxPos[i].y - 50*row, ItemIconEffect[i].transform.position.z );
				
				ItemIconEffect[i].transform.DOMove(endMove, sec).SetEase(Ease.OutSine);
				
				i++;
			}
		}
	}

	/// <summary>
	/// Creates and slides in item icons in grid order. Only the 10 grid cells get icons, so with
	/// more items the extra ItemIconEffect slots stay null.
	/// </summary>
	void ShowItemGet()
	{
		TitleIcon.SetActive(true);
		TitleIcon.transform.Find ("Title").gameObject.SetActive (false);
		TitleIcon.transform.Find ("TitleItem").gameObject.SetActive (true);
		TitleIcon.GetComponent<UIFadeInOut>().MoveEffect (-800.0f, -365.0f, UIFadeInOut.DefSpeed, false);
		
		ItemIconEffect = new GameObject[AS_GlobalData.Instance.newItemList.Count];
		
		int i=0;
		for (int row=0;row<MAX_ROW;row++)
		{
			for (int col=0;col<MAX_COLUMN;col++)
			{
				if ( i >= AS_GlobalData.Instance.newItemList.Count)
					return;
				
				GameObject newBox = GameObject.Instantiate (itemIconPrefab) as GameObject;
				ItemIconEffect[i] = newBox;
				
				newBox.SetActive (true);
				
				newBox.name = "ItemButton_" + i;
				newBox.transform.parent = gameObject.transform;
				
				AS_ItemDefine itemSet = AS_ItemDataDefine.GetInstance().Find(AS_GlobalData.Instance.newItemList[i].itemID);
				if ( itemSet != null )
				{
					newBox.transform.Find ( "Icon/Icon" ).GetComponent<MS_SlotIconClass>().SetItemIcon (itemSet.icon, 0);
				}

				int gain = AS_GlobalData.Instance.newItemList[i].count;
				// A count of 1 shows no number; larger counts show the number.
				newBox.transform.Find ( "Count" ).GetComponent<tk2dTextMesh>().text = gain > 1 ? gain.ToString() : string.Empty;

				// Item names come from the string table at 100000 plus the item ID, and the name
				// is hidden under the EN localization.
				newBox.transform.Find ( "Name" ).GetComponent<TextMesh>().text = itemSet == null ? "item no exist" : ST.s(100000 + ((AS_SupportDefine)itemSet).ID);
				newBox.transform.Find ("Name").gameObject.SetActive (!(AS_ProjectSetting.Instance.localization == AS_Localization.EN));

				float sec = 0.5f + (col)*0.1f;
				
				// Each row sits a further 50 units lower than boxPos. Example: row 1 uses y = -390
				// - 50 = -440.
				newBox.transform.localPosition = new Vector3 ( boxPos[i].x + 600 + col*100, boxPos[i].y - 50*row, -20.0f);
				
				Vector3 endMove = new Vector3( boxPos[i].x, boxPos[i].y - 50*row, newBox.transform.position.z );
				
				newBox.transform.DOMove(endMove, sec).SetEase(Ease.OutSine);
				
				i++;
			}
		}
	}

	#endregion
	// -------------------------------------------------------------------

	#region // first reward display
	void ShowFirstReward()
	{
		// Shows the first-clear magic stones in the shared present dialog; startEffect waits until
		// the dialog's static instance is gone.
		AS_Gift wardata = new AS_Gift ();
		wardata.magicStone = AS_GlobalData.Instance.firstRewardMagicStone;
		
		AS_PresentDialogClass.Show (wardata);
		AS_PresentDialogClass.SetMsg (ST.sys(903));
		
		AS_PresentDialogClass.SetPos (new Vector3 (0.0f, 0.0f, -580.0f));
	}

	void ShowFirstRewardExTicket()
	{
		AS_Gift wardata = new AS_Gift ();
		wardata.exTicketID = AS_GlobalData.Instance.firstRewardExGachaTicketID;
		wardata.exTicketCount = AS_GlobalData.Instance.firstRewardExGachaTicketCount;
		
		AS_PresentDialogClass.Show (wardata);
		AS_PresentDialogClass.SetMsg (ST.sys(903));
		
		AS_PresentDialogClass.SetPos (new Vector3 (0.0f, 0.0f, -580.0f));
	}

	void ShowExGachaTicketGet()
	{
		AS_Gift wardata = new AS_Gift ();
		wardata.exTicketID = AS_GlobalData.Instance.questExGachaTicketID;
		wardata.exTicketCount = AS_GlobalData.Instance.questExGachaTicketAdded;
		
		AS_PresentDialogClass.Show (wardata);
		// The message comes from the string table at 1900000 plus the ticket ID, rather than the
		// shared system message.
		AS_PresentDialogClass.SetMsg (ST.s(1900000 + AS_GlobalData.Instance.questExGachaTicketID));
		
		AS_PresentDialogClass.SetPos (new Vector3 (0.0f, 0.0f, -580.0f));
	}

	void ShowFirstRewardChar()
	{
		AS_Gift wardata = new AS_Gift ();
		wardata.charID = AS_GlobalData.Instance.firstRewardCharID;
		wardata.charCount = 1;
		
		AS_PresentDialogClass.Show (wardata);
		AS_PresentDialogClass.SetMsg (ST.sys(903));
		
		AS_PresentDialogClass.SetPos (new Vector3 (0.0f, 0.0f, -580.0f));
	}

	/// <summary>
	/// Combines all quest-clear rewards in one dialog; the character count is 1 only when a reward
	/// character exists.
	/// </summary>
	void ShowQuestClearReward()
	{
		AS_Gift wardata = new AS_Gift ();
		wardata.charID = AS_GlobalData.Instance.rewardCharID;
		wardata.charCount = wardata.charID > 0 ? 1:0;
		wardata.itemID = AS_GlobalData.Instance.rewardItemID;
		wardata.itemCount = AS_GlobalData.Instance.rewardItemCount;
		wardata.exTicketID = AS_GlobalData.Instance.rewardExGachaTicketID;
		wardata.exTicketCount = AS_GlobalData.Instance.rewardExGachaTicketCount;
		wardata.itemID = AS_GlobalData.Instance.rewardItemID;
		wardata.itemCount = AS_GlobalData.Instance.rewardItemCount;
		
		AS_PresentDialogClass.Show (wardata);
		AS_PresentDialogClass.SetMsg (ST.sys(942));
		
		AS_PresentDialogClass.SetPos (new Vector3 (0.0f, 0.0f, -580.0f));
	}

	public void DialogOKButton()
	{
	}
	#endregion

	/// <summary>
	/// Shows the loading UI, destroys the spawned buttons, and sets nextScene to REENTER_GAME
	/// before loading the loading scene.
	/// </summary>
	public void ReEnterGame()
	{
		loadingUI.SetActive (true);
		stateTime = 0;
	
		ClearScene();
		AS_GlobalData.Instance.nextScene = AS_NextScene.REENTER_GAME;	// reenter game
		Application.LoadLevel ("AS_LoadingScene");
	}

	/// <summary>
	/// On a first clear, or in any debug mode, a quest with drama text at 2000000 plus its ID plays
	/// that drama, which ends in dramaCallback. A day change asks to re-enter the game instead.
	/// Otherwise the buttons are hidden and RaidBossRaid runs.
	/// </summary>
	public void BackHome()
	{
		bool debugMode = false;
		if(Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || AS_GlobalData.Instance.debugServerPath != string.Empty || AS_GlobalData.Instance.debugNotice != string.Empty || AS_GlobalData.Instance.isShowBattleDebugPanel)
		{
			debugMode = true;
		}

		//If it is first clear, play drama
		if (AS_GlobalData.Instance.isFirstClear  || debugMode)
		{
			if ( string.IsNullOrEmpty(ST.s(AS_QuestPrediction.Instance.ID + 2000000)) == false )
			{
				// snapshot daycheck
				if (AS_GlobalData.Instance.IsDayChanged () ) {
					AS_MessageDialogClass.Show (ST.sys (918), null, ReEnterGame, true);
					return;
				}
					
				GameObject prefabObject = (GameObject)Instantiate(Resources.Load("UIPrefabs/Story"));
				prefabObject.name = "Story";
				prefabObject.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
				prefabObject.transform.localPosition = new Vector3(0.0f, 0.0f, -150.0f);
				prefabObject.SetActive(true);

				// The result screen is deactivated while the story plays.
				gameObject.SetActive( false);

				GameObject.Find("DramaMain").GetComponent<AS_Drama>().StartDrama( 2000000, AS_QuestPrediction.Instance.ID, dramaCallback);
				return ;
			}
		}
			
		// actual backhome button
		HomeButton.SetActive (false);
		SellModeButton.SetActive (false);
		StartCoroutine (RaidBossRaid ());
	}

	/// <summary>
	/// Opens the raid dialog only when a raid event is active, a new raid quest appeared, and no
	/// raid was completed in this battle, and polls until it closes. A day change then shows the
	/// re-enter dialog; otherwise dramaCallback leaves for home.
	/// </summary>
	IEnumerator RaidBossRaid()
	{
		if( AS_RaidEventTableClass.instance != null )
		{
			if( AS_GlobalData.Instance.raidQuestComplete != 0 || AS_GlobalData.Instance.newRaidQuestUID > 0)
			{
				if( !AS_RaidEventTableClass.instance.loaded )
				{
					AS_RaidEventTableClass.instance.LoadData();
					while(!AS_RaidEventTableClass.instance.loaded)
						yield return null;
				}
			}
			
			// raid boss event
			if( AS_RaidEventTableClass.instance.EventID > 0 )
			{
				if( AS_GlobalData.Instance.raidQuestComplete != 0)
				{
					//skip
				}else if( AS_GlobalData.Instance.newRaidQuestUID > 0)
				{	// attack or start raid boss dialog
					AS_RaidBossRaidClass.CreateUI();
					AS_RaidBossRaidClass.instance.Show ();
					
					while(AS_RaidBossRaidClass.instance != null )
						yield return null;
				}
			}
		}

		// battle end snapshot day change check
		if (AS_GlobalData.Instance.IsDayChanged () ) {
			AS_MessageDialogClass.Show (ST.sys (918), null, ReEnterGame, true);
			yield break;
		}
		
		dramaCallback();		
	}

	/// <summary>
	/// Snapshot battles clear their flag and re-enter the game. Other battles clear the buttons and
	/// go through the loading scene home, unless nextScene is already GAMBLING_EVENT_RESULT.
	/// </summary>
	public void dramaCallback()
	{
		if (AS_QuestPrediction.Instance.isSnapshot) {		// battlescene snapshot special
			AS_QuestPrediction.Instance.isSnapshot = false;
			ReEnterGame ();
			return;
		}
		
		loadingUI.SetActive (true);
		stateTime = 0;
		
		ClearScene();

		if ( AS_GlobalData.Instance.nextScene != AS_NextScene.GAMBLING_EVENT_RESULT )
			AS_GlobalData.Instance.nextScene = AS_NextScene.BACK_HOME;		// backhome
		Application.LoadLevel ("AS_LoadingScene");
	}


	#region // friend request
	/// <summary>
	/// Offers a friend request to an assist player who is not yet a friend and has a UID above 0.
	/// It polls until the OK or cancel path sets displayState away from DISPLAY_ADD_FRIEND. Quest
	/// 1000 only sends statistics events.
	/// </summary>
	IEnumerator RequestFriend()
	{
		if ( AS_QuestPrediction.Instance.ID == 1000 )
			AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "tutorialphase20");

		yield return new WaitForSeconds(0.2f);
		
		if ( AS_QuestPrediction.Instance.ID != 1000 )
		{
			if ( AS_GlobalData.Instance.curAssist != null)
			{
				// Any assist, friend or not, counts for the assist achievement.
				AchievementAssist = true;
				if ( !AS_GlobalData.Instance.curAssist.friend && AS_GlobalData.Instance.curAssist.data.UID > 0)
				{
					displayState = DisplayState.DISPLAY_ADD_FRIEND;
					AS_MessageDialogClass.Show( string.Format(ST.s(1300519), AS_GlobalData.Instance.curAssist.data.playerName) ,new Vector3(0.0f, 0.0f, -580.0f),
					                           ClientRequestFriend, CancelRequestFriend, false );
					while(displayState == DisplayState.DISPLAY_ADD_FRIEND)
						yield return null;
					
					yield return new WaitForSeconds(0.2f);
					
				}
			}
		}
		else
		{	// beginner's mission is sent a friend request automatically
			AS_Statistics.SendEvent (AS_StatisticsType.FACEBOOK, "tutorialphase21");
		}
	}
	
	// dummy cancel
	public void CancelRequestFriend()
	{
		// Releases the wait in RequestFriend; it also serves as the cancel callback of the
		// reconnect dialog.
		displayState = DisplayState.DISPLAY_IDLE;
	}
	
	public void ClientRequestFriend()
	{
		// Starts a new message sequence number before each send; this method is also the retry
		// callback for the reconnect dialog.
		AS_Client.NewSeqNo ();
		AS_ConnectingMsgClass.Show( new Vector3(0.0f, 0.0f, -590.0f) );
		
		StartCoroutine (SendClientRequestFriend ());
	}
	
	/// <summary>
	/// Polls once per frame for the reply. On a timeout or parse error it offers a retry or cancel
	/// and exits, leaving displayState unchanged until one of those callbacks runs. A successful
	/// result marks AchievementFriend; any reply sets DISPLAY_IDLE.
	/// </summary>
	IEnumerator SendClientRequestFriend()
	{
		AS_ClientRequestFriend message = new AS_ClientRequestFriend();
		message.Execute ( AS_GlobalData.Instance.curAssist.data.UID);
		
		do
		{
			yield return null;
			
			if( message.IsTimeout() )
			{
				AS_ConnectingMsgClass.ReConnecting(ClientRequestFriend, CancelRequestFriend);
				yield break;
			}
		}while (!message.CheckReply());
		
		AS_ConnectingMsgClass.hide ();
		
		if ( message.ParseError () )
		{
			AS_Log.Error ("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientRequestFriend, CancelRequestFriend);
			yield break;
		}
		
		if (message.result)
		{
			AchievementFriend = true;
			AS_MessageClass.ShowSys(503);
		} else {
			AS_MessageClass.Show(message.promptMsg);
			AS_Log.Error ("Fail to RequestFriend" );
		}

		displayState = DisplayState.DISPLAY_IDLE;
	}
	#endregion


	public void ReturnTitle()
	{
		Application.LoadLevel ("AS_TitleScene");
		return;
	}

	#region // achievement client
	/// <summary>
	/// Submits achievement progress in batches. Each batch gathers updates for groups N and T, then
	/// checks the daily list so a day change resets it, then adds group E. SetAchievement sends
	/// each batch and waits for it, and every batch adds its completion messages to CompleteMsg. It
	/// exits at once when achievements are off, the server fetch failed, the player is in the
	/// tutorial, or there is no table.
	/// </summary>
	IEnumerator CheckAchievement()
	{
		if(!AS_GlobalData.Instance.achievementEnabled ||
			AchievementSuccess == -1 || AS_TutorialClass.IsTutorial() || AS_AchievementsTable.instance == null)
			yield break;
		#region 成就判斷
			
		yield return StartCoroutine (CheckAchievemetDailyList ());
		List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine> ();
		
		if (AchievementAssist) {
			AS_Log.Log ("Achievement ASSIST !");
			// Assists from friends and from strangers count toward different achievement types.
			int type = AS_GlobalData.Instance.curAssist.friend ? AS_AchievementType.ASSIST : AS_AchievementType.ASSIST_ASTRANGER;
				
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_N, type));
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_T, type));
			
			yield return StartCoroutine (CheckAchievemetDailyList ());
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_E, type));
			
		}
		
		AS_Log.Log ("Achievement money!");
		newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_N, AS_AchievementType.DUNGOEN_MONEY, 
		                                                              AS_GlobalData.Instance.addMoney));	//副本賺金錢
		newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_T, AS_AchievementType.DUNGOEN_MONEY,
		                                                              AS_GlobalData.Instance.addMoney));
		newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_E, AS_AchievementType.DUNGOEN_MONEY,
		                                                              AS_GlobalData.Instance.addMoney));
		yield return StartCoroutine (SetAchievement (newAchievement));

		newAchievement.Clear ();
	

		if (AchievementFriend) {
			AS_Log.Log ("Achievement Friend !");
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_N, AS_AchievementType.FRIEND_ADD));
		}
			
		AS_Log.Log ("Achievement Rank!");
		newAchievement.AddRange (AS_AchievementsCheck.getUpdate (AS_AchievementType.GROUP_N, AS_AchievementType.LEVEL, 
		                                                         AS_GlobalData.Instance.playerData.playerRank));		//玩家lv達成

		AS_Log.Log ("Achievement Char!");
		newAchievement.AddRange (AS_AchievementsCheck.getUpdate (AS_AchievementType.GROUP_N, AS_AchievementType.CHAR, 
		                                                         AS_GlobalData.Instance.CharGainTotal()));			//擁有英雄數

		yield return StartCoroutine (SetAchievement (newAchievement));

		newAchievement.Clear ();

		if ( AS_GlobalData.Instance.isBattleWin) {
			AS_Log.Log ("Achievement Quest!");
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_N, AS_AchievementType.QUEST));	//關卡挑戰成功次數
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_T, AS_AchievementType.QUEST));
			
			yield return StartCoroutine (CheckAchievemetDailyList ());
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_E, AS_AchievementType.QUEST));
			
			AS_Log.Log ("Achievement QUEST_LIST_R!");
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_N, AS_AchievementType.QUEST_LIST_R, 
			                                                              AS_GlobalData.Instance.SelectQuest, 1));	//關卡分類挑戰成功次數
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_T, AS_AchievementType.QUEST_LIST_R, 
			                                                              AS_GlobalData.Instance.SelectQuest, 1));
			
			yield return StartCoroutine (CheckAchievemetDailyList ());
			newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_E, AS_AchievementType.QUEST_LIST_R, 
			                                                              AS_GlobalData.Instance.SelectQuest, 1));
		}
		
		yield return StartCoroutine (SetAchievement (newAchievement));

		newAchievement.Clear ();

		newAchievement.AddRange (AS_AchievementsCheck.getUpdateQuestComplete ());					//領取時已handle完成成就數
		yield return StartCoroutine (SetAchievement (newAchievement));

		newAchievement.Clear ();

		if ( AS_GlobalData.Instance.isBattleWin) {
			AS_QuestInfo questInfo;
			// The quest is looked up in the quest table first, then in the event list; when
			// neither has it, the quest-type batch is skipped.
			if (!AS_QuestInfoTable.Instance.questMap.TryGetValue (AS_QuestPrediction.Instance.ID, out questInfo))
				questInfo = AS_GlobalData.Instance.eventList.Find (x => {
					return x.ID == AS_QuestPrediction.Instance.ID;}
				);
			if (questInfo != null) {
				AS_Log.Log ("Achievement QUEST_TYPE!");
				newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_N, AS_AchievementType.QUEST_TYPE, 
				                                                              questInfo.Type, 1));
				newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_T, AS_AchievementType.QUEST_TYPE, 
				                                                              questInfo.Type, 1));
				
				yield return StartCoroutine (CheckAchievemetDailyList ());
				newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_E, AS_AchievementType.QUEST_TYPE, 
				                                                              questInfo.Type, 1));
				yield return StartCoroutine (SetAchievement (newAchievement));
				
				newAchievement.Clear ();
			}
		}
		
		// Example: sections with enemies [5, 5] and [7] give a total of 3 and per-ID counts {5: 2,
		// 7: 1}.
		int state = 0;
		Dictionary<int, int> enemyID = new Dictionary<int, int> ();
		for (int i = 0; i < AS_QuestPrediction.Instance.sectionList.Count; i++) {
			state += AS_QuestPrediction.Instance.sectionList[i].enemyList.Count;
			for ( int j = 0; j < AS_QuestPrediction.Instance.sectionList[i].enemyList.Count; j++)
			{
				int id = AS_QuestPrediction.Instance.sectionList[i].enemyList[j].ID;
				if (!enemyID.ContainsKey (id))
					enemyID.Add (id, 1);
				else
					enemyID [id]++;
			}
		}

		AS_Log.Log ("Achievement KILL!");
		newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_N, AS_AchievementType.KILL, state));	
		newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_T, AS_AchievementType.KILL, state));
		
		yield return StartCoroutine (CheckAchievemetDailyList ());
		newAchievement.AddRange (AS_AchievementsCheck.getUpdateByAdd (AS_AchievementType.GROUP_E, AS_AchievementType.KILL, state));

		if(enemyID.Count > 0){
			AS_Log.Log ("Achievement KILL_ID!");
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByCdID(AS_AchievementType.GROUP_N,AS_AchievementType.KILL_ID, enemyID));	
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByCdID(AS_AchievementType.GROUP_T,AS_AchievementType.KILL_ID, enemyID));
			
			yield return StartCoroutine(CheckAchievemetDailyList());
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByCdID(AS_AchievementType.GROUP_E,AS_AchievementType.KILL_ID, enemyID));
		}

		yield return StartCoroutine (SetAchievement (newAchievement));

		newAchievement.Clear ();

		newAchievement.AddRange (AS_AchievementsCheck.getAllUpdateComplete ());						//成就部分hang住看看有沒有無法completeach的狀況
		yield return StartCoroutine (SetAchievement (newAchievement));

		newAchievement.Clear ();

		//最後再拉一次 以server為準
		newAchievement.AddRange (AS_AchievementsCheck.getAllUpdateComplete ());						//領取時已handle完成成就數
		yield return StartCoroutine (SetAchievement (newAchievement));

		newAchievement.Clear ();
		#endregion
		//stop achievement connect
		AS_AchievementDailyStateClass.HideConnect = true;
		AS_AchievementState.HideConnect = true;
		AS_ConnectingMsgClass.hide ();
	}	
	
	/// <summary>
	/// When CheckNResetDaily returns an object, a daily reset is running: the connecting UI is
	/// shown, the coroutine polls until resetComplete, and then the UI is destroyed. A null return
	/// continues at once.
	/// </summary>
	IEnumerator CheckAchievemetDailyList( )
	{
		//daily
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily ();
			
		if(daily != null)
		{	//跨天需要time out
			AS_AchievementDailyStateClass.HideConnect = false;			
	
			while(!daily.resetComplete)
				yield return null;

			AS_AchievementDailyStateClass.DestroyUI();
		}
	}
	
	/// <summary>
	/// An empty list sends nothing; otherwise it submits the list, which adds completion messages
	/// to CompleteMsg, and polls until the achievement state reports loaded.
	/// </summary>
	IEnumerator SetAchievement( List<AS_AchievementDefine> list )
	{
		if (list.Count <= 0)
			yield break;
			
		AS_AchievementState.HideConnect = false;

		AS_AchievementState.SetAchievement (list, CompleteMsg);

		while (!AS_AchievementState.instance.loaded)
			yield return null;
	}
		
	/// <summary>
	/// Also passed as the retry callback of the reconnect dialog, so each retry starts a fresh
	/// request.
	/// </summary>
	public void ClientGetAllAchievement( )
	{
		StartCoroutine (SendClientGetAllAchievement ());
	}
	
	/// <summary>
	/// A timeout or parse error leaves AchievementSuccess at 0, so startEffect keeps waiting until
	/// retry or cancel. A reply sets it to 1 on success or -1 on failure.
	/// </summary>
	IEnumerator SendClientGetAllAchievement()
	{
		AS_ClientGetAllAchievement message = new AS_ClientGetAllAchievement();
		message.Execute();
		
		do
		{
			yield return null;
			
			if( message.IsTimeout() )
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllAchievement, ClientGetAllAchievementCancel);
				yield break;
			}
		}while (!message.CheckReply());
		
		if ( message.ParseError () )
		{
			AS_Log.Error ("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllAchievement, ClientGetAllAchievementCancel);
			yield break;
		}
		
		if (message.result)
		{
			AchievementSuccess = 1;
			AS_Log.Log ("SendClientGetAllAchievement Success");
		} else {
			AchievementSuccess = -1;
			AS_Log.Error ("SendClientGetAllAchievement Fail" );
		}
	}
	
	public void ClientGetAllAchievementCancel()
	{
		// Setting -1 releases startEffect's wait and makes CheckAchievement skip all achievement
		// updates.
		AchievementSuccess = -1;
	}
	#endregion
}
#endregion
