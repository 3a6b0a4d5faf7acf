/*
 * Runs the battle stage list screen, a singleton MonoBehaviour built from a prefab by CreateUI.
 * Awake caches child objects by hierarchy path, and Start loads localized sprite collections. Show
 * then builds a scrolling list of quest buttons for one world, chapter and zone, animates it in,
 * and starts a loop that redraws the stamina and experience bars every half second. Quest buttons
 * live in a pool that is reused across builds. Choosing a quest writes the selection into
 * AS_GlobalData and either requests assist data from the server or moves to the party screen. The
 * stamina dialog sends a recovery request paid with a ticket or magic stones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_BattleListStageClass : MonoBehaviour
{
	/// <summary>
	/// Pool of list buttons. After a build, entries 0 to num-1 are active and the rest are
	/// deactivated. The pool grows by cloning StageDummyButton and nothing here removes entries.
	/// </summary>
	private List<AS_BattleListButtonClass> StageButton = new List<AS_BattleListButtonClass>();
	public GameObject BattleStageLayer;
	private GameObject StageListLayer;
	private UIFadeInOut StageFadeInOut;
	private GameObject MaskLayer;
	private tk2dUIScrollableArea StageListClass;
	private GameObject StageDummyButton;
	private GameObject PlayerStatus;
	private UIFadeInOut PlayerFadeInOut;
	private tk2dTextMesh textStamina;
	private tk2dTextMesh textStaminaTime;
	private GameObject BarStamniaCover;
	private GameObject BarStamniaOverCover;
	private tk2dTextMesh textExp;
	private GameObject BarExpCover;
	private GameObject DummyIconPlaque;
	/// <summary>
	/// World, Chapter and Zone keep the arguments of the last Show so BackButton knows which battle
	/// map to return to.
	/// </summary>
	private int World;
	private int Chapter;
	private int Zone;
	public GameObject UseItemDialog;
	/// <summary>
	/// Records which payment the player chose. StaminaUseItem or StaminaUseMagicStone sets it
	/// before the confirm dialog, and SendClientRecoverStamina reads it on every attempt, retries
	/// included.
	/// </summary>
	private bool UseTicket;
	public GameObject StoryReplayDialog;
	/// <summary>
	/// True while HideEffect runs, so repeated Hide calls don't start a second fade.
	/// </summary>
	private bool WaitFade;
	/// <summary>
	/// startD and endD hold the callbacks from the last ShowStoryReplayDialog, run by
	/// StoryReplayOpen and StoryReplayEnd.
	/// </summary>
	private Action startD;
	private Action endD;
	/// <summary>
	/// Starts true and is cleared only in LoadMainStore, when a listed quest is not grouped.
	/// BackButton reads it for world 2 under the new quest list.
	/// </summary>
	private bool Group = true;
	private tk2dSpriteCollectionData CollectionData;
	/// <summary>
	/// Set once the first sprite collection has loaded, even if its Data is null. BuildList waits
	/// on this flag before it creates any button.
	/// </summary>
	private bool CollectionDataLoaded;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI. CreateUI relies on Awake running inside
	/// Instantiate, which assigns this before CreateUI uses it.
	/// </summary>
	public static AS_BattleListStageClass instance;

	/// <summary>
	/// Every Find here assumes the prefab hierarchy. A missing path returns null, and the following
	/// .gameObject or GetComponent call then throws.
	/// </summary>
	private void Awake()
	{
		AS_BattleListStageClass.instance = this;
		this.StageListLayer = this.BattleStageLayer.transform.Find("BattleScrollableArea").gameObject;
		this.StageFadeInOut = this.StageListLayer.GetComponent<UIFadeInOut>();
		this.MaskLayer = this.StageListLayer.transform.Find("Masks/BottomMask").gameObject;
		this.StageListClass = this.StageListLayer.GetComponent<tk2dUIScrollableArea>();
		this.StageDummyButton = this.StageListClass.contentContainer.transform.Find("Dummy").gameObject;
		this.PlayerStatus = this.BattleStageLayer.transform.Find("PlayerStatus").gameObject;
		this.PlayerFadeInOut = this.PlayerStatus.GetComponent<UIFadeInOut>();
		this.UseItemDialog = this.BattleStageLayer.transform.Find("UseItemDialog").gameObject;
		this.StoryReplayDialog = this.BattleStageLayer.transform.Find("StoryReplayDialog").gameObject;
		this.textStamina = this.PlayerStatus.transform.Find("TextStamina").GetComponent<tk2dTextMesh>();
		this.textStaminaTime = this.PlayerStatus.transform.Find("TextStaminaTime").GetComponent<tk2dTextMesh>();
		this.BarStamniaCover = this.PlayerStatus.transform.Find("BarStaminaCover").gameObject;
		this.BarStamniaOverCover = this.PlayerStatus.transform.Find("BarStaminaOverCover").gameObject;
		this.textExp = this.PlayerStatus.transform.Find("TextExp").GetComponent<tk2dTextMesh>();
		this.BarExpCover = this.PlayerStatus.transform.Find("BarExpCover").gameObject;
		this.DummyIconPlaque = this.BattleStageLayer.transform.Find("IconPlaque").gameObject;
		this.UseItemDialog.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys(193);
		this.UseItemDialog.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(194), 17);
	}

	private void Start()
	{
		base.StartCoroutine(this.LoadCollectionData());
	}

	/// <summary>
	/// Loads two collections one after the other: first the quest text sprites, then the common
	/// text sprites used for the Cancel labels. CollectionDataLoaded is raised between the two
	/// loads, so BuildList can start while the second load is still pending.
	/// </summary>
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.BattleStageLayer, AS_Define.GetLocalizationPath() + "/UI/QuestTextSpriteCollection", false);
		while (!loader.Loaded)
		{
			yield return null;
		}
		// Data is stored in CollectionData before the loader is reset.
		this.CollectionData = loader.Data;
		this.CollectionDataLoaded = true;
		loader.Reset();
		if (this.CollectionData != null)
		{
			// Sprites are set on the dummy button before any clone exists, so every button cloned
			// later carries them. This includes the default text_up_droprate plaque state.
			AS_EditorSetSprite.SetSprite(this.StageDummyButton, "ButtonGraphic/SeriesBG/TitleBattle", this.CollectionData, "titleBattle");
			AS_EditorSetSprite.SetSprite(this.StageDummyButton, "ButtonGraphic/StaminaBG/TitleStamina", this.CollectionData, "titleStamina");
			AS_EditorSetSprite.SetSprite(this.StageDummyButton, "InfoButton/ButtonGraphic/Text", this.CollectionData, "bu_detail");
			AS_EditorSetSprite.SetSprite(this.BattleStageLayer, "PlayerStatus/TitleStamina/TitleStamina", this.CollectionData, "titleStamina");
			AS_EditorSetSprite.SetSprite(this.BattleStageLayer, "IconPlaque/State", this.CollectionData, "text_up_droprate");
			AS_EditorSetSprite.SetSprite(this.UseItemDialog, "ItemButton/ButtonGraphic/Text", this.CollectionData, "text_staminafruit");
			AS_EditorSetSprite.SetSprite(this.UseItemDialog, "MagicStoneButton/ButtonGraphic/Text", this.CollectionData, "text_magiccube");
		}
		// The second load passes true where the first passed false, and its Data is read directly
		// from the loader before Reset.
		loader = AS_AssetsBundleCollectionDataClass.Load(this.BattleStageLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while (!loader.Loaded)
		{
			yield return null;
		}
		if (loader.Data != null)
		{
			AS_EditorSetSprite.SetSprite(this.UseItemDialog, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
			AS_EditorSetSprite.SetSprite(this.StoryReplayDialog, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
		}
		loader.Reset();
		yield break;
	}

	private void OnDestroy()
	{
		AS_BattleListStageClass.instance = null;
	}

	/// <summary>
	/// Fits the list to the UI height from ScreenCmd.HightUI. The list and player status sit at
	/// half that height. The bottom mask moves up as the screen gets shorter than 1920: at 1920 it
	/// is at -1.76, and at 1600 it is at -1.76 - 320 * -0.3 / 300 = -1.44. The visible length, and
	/// the collider height, equal that distance. The collider center is set to minus half its
	/// height so it extends downward from the list origin.
	/// </summary>
	private void calcStageSize()
	{
		int num = ScreenCmd.HightUI();
		Vector3 localPosition = this.StageListLayer.transform.localPosition;
		localPosition.y = (float)num * 0.5f;
		this.StageListLayer.transform.localPosition = localPosition;
		localPosition = this.MaskLayer.transform.localPosition;
		localPosition.y = -1.76f - (float)(1920 - num) * -0.3f / 300f;
		this.MaskLayer.transform.localPosition = localPosition;
		this.StageListClass.VisibleAreaLength = Math.Abs(localPosition.y);
		BoxCollider component = this.StageListLayer.GetComponent<BoxCollider>();
		localPosition = component.size;
		localPosition.y = this.StageListClass.VisibleAreaLength;
		component.size = localPosition;
		localPosition = component.center;
		localPosition.y = component.size.y * -0.5f;
		component.center = localPosition;
		localPosition = this.PlayerStatus.transform.localPosition;
		localPosition.y = (float)num * 0.5f + 10f;
		this.PlayerStatus.transform.localPosition = localPosition;
	}

	/// <summary>
	/// Does nothing when an instance already exists. Instantiate runs Awake on the clone, which
	/// sets instance before calcStageSize is called on it.
	/// </summary>
	public static void CreateUI()
	{
		if (AS_BattleListStageClass.instance == null)
		{
			GameObject gameObject = (GameObject)Resources.Load("UIPrefabs/BattleListStage", typeof(GameObject));
			GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(gameObject);
			// Assigning the parent keeps the world position, so the prefab's local position is
			// copied back afterwards. The clone is then deactivated until Show.
			gameObject2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			gameObject2.transform.localPosition = gameObject.transform.localPosition;
			AS_BattleListStageClass.instance.calcStageSize();
			gameObject2.SetActive(false);
		}
	}

	/// <summary>
	/// Destroys BattleStageLayer and clears instance right away, so CreateUI can build a new screen
	/// in the same frame.
	/// </summary>
	public static void DestroyUI()
	{
		if (AS_BattleListStageClass.instance != null)
		{
			UnityEngine.Object.Destroy(AS_BattleListStageClass.instance.BattleStageLayer);
			AS_BattleListStageClass.instance = null;
		}
	}

	/// <summary>
	/// Resets raidUID, routes the back bar to BackButton, closes both dialogs and hides the top
	/// bar. It slides the player status from 1000 to 0, then starts the list build and the stamina
	/// refresh loop.
	/// </summary>
	public void Show(int world, int chapter, int zone)
	{
		this.World = world;
		this.Chapter = chapter;
		this.Zone = zone;
		AS_GlobalData.Instance.raidUID = 0;
		AS_TutorialClass.Quest(2);
		AS_BackBarClass.ShowBattle(new Action(this.BackButton), null);
		this.UseItemDialog.SetActive(false);
		this.StoryReplayDialog.SetActive(false);
		this.BattleStageLayer.SetActive(true);
		AS_TopBarClass.instance.gameObject.SetActive(false);
		this.PlayerFadeInOut.MoveEffect(1000f, 0f, UIFadeInOut.DefSpeed, false);
		base.StartCoroutine(this.BuildList(world, chapter, zone));
		base.StartCoroutine(this.CheckRefreshStamina());
	}

	public void Hide()
	{
		if (!this.WaitFade)
		{
			this.WaitFade = true;
			base.StartCoroutine(this.HideEffect());
		}
	}

	/// <summary>
	/// Slides the list and player status out, but waits only for the list movement to finish. It
	/// then restores the top bar, deactivates the layer and notifies the main button bar.
	/// </summary>
	private IEnumerator HideEffect()
	{
		AS_BackBarClass.HideImmid();
		this.StageFadeInOut.MoveEffect(-455f, -1555f, UIFadeInOut.DefSpeed, false);
		this.PlayerFadeInOut.MoveEffect(0f, 1000f, UIFadeInOut.DefSpeed, false);
		do
		{
			yield return null;
		}
		while (!this.StageFadeInOut.IsMoveEnd());
		this.WaitFade = false;
		AS_TopBarClass.instance.Show();
		this.BattleStageLayer.SetActive(false);
		AS_MainButtonBarClass.instance.HideComplete();
		yield break;
	}

	/// <summary>
	/// Moves the layer out of view without deactivating it, so its state and running coroutines
	/// stay. ShowfromHide returns it to the origin.
	/// </summary>
	public void HideTemp()
	{
		this.BattleStageLayer.transform.localPosition = new Vector3(0f, -2000f, 3000f);
	}

	public void ShowfromHide()
	{
		this.BattleStageLayer.transform.localPosition = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// An open dialog is closed first, the item dialog before the replay dialog. Otherwise it
	/// returns to the battle map. Under the old list, world 2 maps every chapter below 50 to
	/// chapter 1 (12 becomes 1, 55 stays 55). Under the new list, world 2 goes to chapter 1 only
	/// while Group is still true.
	/// </summary>
	public void BackButton()
	{
		if (this.UseItemDialog.activeSelf)
		{
			this.UseItemDialog.SetActive(false);
		}
		else if (this.StoryReplayDialog.activeSelf)
		{
			this.StoryReplayDialog.SetActive(false);
		}
		else if (!AS_GlobalData.Instance.newQuestListEnabled)
		{
			if (this.World == 2)
			{
				AS_MainButtonBarClass.instance.ToBattleMap(this.World, (this.Chapter < 50) ? 1 : this.Chapter);
			}
			else
			{
				AS_MainButtonBarClass.instance.ToBattleMap(this.World, this.Chapter);
			}
		}
		else if (this.World == 2 && this.Group)
		{
			AS_MainButtonBarClass.instance.ToBattleMap(this.World, 1);
		}
		else
		{
			AS_MainButtonBarClass.instance.ToBattleMap(this.World, this.Chapter);
		}
	}

	/// <summary>
	/// Worlds 0 and 1 read the quest table and world 2 reads the event list. Any other world leaves
	/// the pool as it was, and ListFadeIn still runs over it.
	/// </summary>
	private IEnumerator BuildList(int world, int charter, int zone)
	{
		while (!this.CollectionDataLoaded)
		{
			yield return null;
		}
		if (world == 0 || world == 1)
		{
			this.LoadMainStore(charter, zone);
		}
		else if (world == 2)
		{
			this.LoadEventStore(charter, zone);
		}
		base.StartCoroutine(this.ListFadeIn());
		yield break;
	}

	/// <summary>
	/// Goes from the last pool index down, which is the top of the list. The last eight buttons
	/// start 0.07 s apart, and the rest all start together after them. With 10 buttons, indices 9
	/// to 2 are staggered, then 1 and 0 start at once. Deactivated pool entries are included.
	/// </summary>
	private IEnumerator ListFadeIn()
	{
		yield return new WaitForSeconds(0.07f);
		for (int i = this.StageButton.Count - 1; i >= 0; i--)
		{
			if (i >= this.StageButton.Count - 8)
			{
				this.StageButton[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0f, UIFadeInOut.DefSpeed, false);
				yield return new WaitForSeconds(0.07f);
			}
			else
			{
				this.StageButton[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0f, UIFadeInOut.DefSpeed, false);
			}
		}
		yield break;
	}

	/// <summary>
	/// Lists quests that match chapter and zone, skipping one-time quests already cleared and
	/// quests whose dependency is not cleared. num counts the buttons filled so far, in the
	/// enumeration order of questMap.
	/// </summary>
	private void LoadMainStore(int chapter, int zone)
	{
		int num = 0;
		GameObject gameObject;
		Vector3 vector = default(Vector3);
		DateTime t = DateTime.Now - TimeSpan.FromSeconds((double)AS_GlobalData.Instance.serverTSOffset);
		foreach (KeyValuePair<int, AS_QuestInfo> keyValuePair in AS_QuestInfoTable.Instance.questMap)
		{
			if (keyValuePair.Value.chapter == chapter && keyValuePair.Value.zone == zone)
			{
				if (keyValuePair.Value.Once && AS_GlobalData.Instance.CheckQuestClear(keyValuePair.Value.ID))
				{
					continue;
				}
				if (keyValuePair.Value.depend == 0 || AS_GlobalData.Instance.CheckQuestClear(keyValuePair.Value.depend))
				{
					// Reuses the pool entry at num when there is one. Otherwise it appends a new
					// clone, so StageButton[num] is always the button being filled.
					if (num >= this.StageButton.Count)
					{
						gameObject = UnityEngine.Object.Instantiate<GameObject>(this.StageDummyButton);
						gameObject.SetActive(true);
						this.StageButton.Add(gameObject.GetComponent<AS_BattleListButtonClass>());
					}
					else
					{
						gameObject = this.StageButton[num].gameObject;
					}
					gameObject.SetActive(true);
					gameObject.name = keyValuePair.Value.ID.ToString();
					this.StageButton[num].SetInfo(keyValuePair.Value, base.gameObject);
					gameObject.transform.parent = this.StageListClass.contentContainer.transform;
					gameObject.transform.localScale = this.StageDummyButton.transform.localScale;
					if (!keyValuePair.Value.Group)
					{
						this.Group = false;
					}
					// t is local time shifted back by serverTSOffset seconds, and the campaign
					// window is compared against it. A plaque clone is added under the button for
					// each quest inside the window.
					if (keyValuePair.Value.upStartTime <= t && t <= keyValuePair.Value.upEndTime)
					{
						GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.DummyIconPlaque);
						gameObject2.name = "IconPlaque";
						gameObject2.transform.parent = gameObject.transform;
						gameObject2.transform.localPosition = this.DummyIconPlaque.transform.localPosition;
						gameObject2.transform.localScale = new Vector3(1f, 1f, 1f);
						gameObject2.SetActive(true);
						gameObject2 = gameObject2.transform.Find("State").gameObject;
						// The checks run in order and the last non-zero one wins, so a quest with
						// both staminaHalf and dropUp shows text_up_droprate. With none set, the
						// sprite inherited from the dummy stays.
						if (keyValuePair.Value.staminaHalf != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_half_stamina");
						}
						if (keyValuePair.Value.moneyUp != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_up_coin");
						}
						if (keyValuePair.Value.dropUp != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_up_droprate");
						}
						if (keyValuePair.Value.rexpUp != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_up_exp");
						}
					}
					num++;
				}
			}
		}
		BoxCollider component = this.StageListLayer.GetComponent<BoxCollider>();
		for (int i = 0; i < this.StageButton.Count; i++)
		{
			// y = -0.13 - 0.25 * (num - i), so later entries sit higher. With num = 3, entries 0,
			// 1 and 2 land at -0.88, -0.63 and -0.38. Entries at or past num get positions too but
			// are deactivated just below.
			vector.Set(1.1f, -0.13f - 0.25f * (float)(num - i), 0f);
			this.StageButton[i].gameObject.transform.localPosition = vector;
		}
		for (int j = num; j < this.StageButton.Count; j++)
		{
			if (this.StageButton[j] != null)
			{
				this.StageButton[j].gameObject.SetActive(false);
			}
		}
		// Scroll length grows 0.25 per button plus padding. For num = 3 it is 0.18 + 1.0 + 0.1 =
		// 1.28, and for an empty list 0.53.
		this.StageListClass.ContentLength = Mathf.Abs(-0.18f - 0.25f * (float)(num + 1)) + 0.1f;
	}

	/// <summary>
	/// Builds the list from the event list with the same clear, dependency, pooling and plaque
	/// rules as LoadMainStore, but never changes Group.
	/// </summary>
	private void LoadEventStore(int chapter, int zone)
	{
		int num = 0;
		GameObject gameObject;
		DateTime t = DateTime.Now - TimeSpan.FromSeconds((double)AS_GlobalData.Instance.serverTSOffset);
		foreach (AS_QuestInfo info in AS_GlobalData.Instance.eventList)
		{
			if (info.zone == zone)
			{
				if (!AS_GlobalData.Instance.newQuestListEnabled)
				{
					// Under the old list, a requested chapter below 50 shows every event chapter
					// below 50, and a chapter of 50 or more shows only itself. For example,
					// chapter 3 lists events of chapters 1 and 20 but not 55.
					if ((chapter < 50 && info.chapter >= 50) || (chapter >= 50 && info.chapter != chapter))
					{
						continue;
					}
				}
				else if (info.chapter != chapter)
				{
					continue;
				}
				if (info.Once && AS_GlobalData.Instance.CheckQuestClear(info.ID))
				{
					continue;
				}
				if (info.depend == 0 || AS_GlobalData.Instance.CheckQuestClear(info.depend))
				{
					if (num >= this.StageButton.Count)
					{
						gameObject = UnityEngine.Object.Instantiate<GameObject>(this.StageDummyButton);
						gameObject.SetActive(true);
						this.StageButton.Add(gameObject.GetComponent<AS_BattleListButtonClass>());
					}
					else
					{
						gameObject = this.StageButton[num].gameObject;
					}
					gameObject.SetActive(true);
					gameObject.name = info.ID.ToString();
					this.StageButton[num].SetInfo(info, base.gameObject);
					gameObject.transform.parent = this.StageListClass.contentContainer.transform;
					gameObject.transform.localScale = this.StageDummyButton.transform.localScale;
					if (info.upStartTime <= t && t <= info.upEndTime)
					{
						GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.DummyIconPlaque);
						gameObject2.name = "IconPlaque";
						gameObject2.transform.parent = gameObject.transform;
						gameObject2.transform.localPosition = this.DummyIconPlaque.transform.localPosition;
						gameObject2.transform.localScale = new Vector3(1f, 1f, 1f);
						gameObject2.SetActive(true);
						gameObject2 = gameObject2.transform.Find("State").gameObject;
						if (info.staminaHalf != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_half_stamina");
						}
						if (info.moneyUp != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_up_coin");
						}
						if (info.dropUp != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_up_droprate");
						}
						if (info.rexpUp != 0)
						{
							gameObject2.GetComponent<tk2dSprite>().SetSprite("text_up_exp");
						}
					}
					num++;
				}
			}
		}
		Vector3 vector = default(Vector3);
		BoxCollider component = this.StageListLayer.GetComponent<BoxCollider>();
		for (int i = 0; i < this.StageButton.Count; i++)
		{
			vector.Set(1.1f, -0.13f - 0.25f * (float)(num - i), 0f);
			this.StageButton[i].gameObject.transform.localPosition = vector;
		}
		for (int j = num; j < this.StageButton.Count; j++)
		{
			if (this.StageButton[j] != null)
			{
				this.StageButton[j].gameObject.SetActive(false);
			}
		}
		// Same formula as the main list with smaller padding: num = 3 gives 1.23.
		this.StageListClass.ContentLength = Mathf.Abs(-0.18f - 0.25f * (float)(num + 1)) + 0.05f;
	}

	/// <summary>
	/// Stores the quest and purchase ids and clears the owner, raid and energy fields before
	/// leaving this screen. With friend support it opens a new request sequence and asks for assist
	/// data; otherwise curAssist is cleared and the party screen opens directly.
	/// </summary>
	public void SelectBattle(int id, int buyQuestID, bool isFriendSupportAllowed)
	{
		AS_GlobalData.Instance.SelectQuest = id;
		AS_GlobalData.Instance.buyQuestID = buyQuestID;
		AS_GlobalData.Instance.ownerUID = 0;
		AS_GlobalData.Instance.raidUID = 0;
		AS_GlobalData.Instance.energyUse = 0;
		if (isFriendSupportAllowed)
		{
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			this.ClientGetQuestAssist();
		}
		else
		{
			AS_GlobalData.Instance.curAssist = null;
			AS_MainButtonBarClass.instance.ToBattleParty();
		}
	}

	public void ClientGetQuestAssist()
	{
		base.StartCoroutine(this.SendClientGetQuestAssist());
	}

	/// <summary>
	/// Polls the reply once per frame. On timeout it hands ClientGetQuestAssist to the reconnect
	/// prompt and stops. The retry does not call AS_Client.NewSeqNo again.
	/// </summary>
	private IEnumerator SendClientGetQuestAssist()
	{
		AS_ClientGetQuestAssist command = new AS_ClientGetQuestAssist();
		command.Execute();
		do
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(new Action(this.ClientGetQuestAssist), null);
				yield break;
			}
		}
		while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new Action(this.ClientGetQuestAssist), null);
		}
		else
		{
			// A false result is only logged; the assist screen still opens, with FromParty false.
			if (!command.result)
			{
				AS_Log.Error("AS_ClientGetQuestAssist Fail");
			}
			AS_AssistsClass.FromParty = false;
			AS_MainButtonBarClass.instance.ToAssist();
		}
		yield break;
	}

	/// <summary>
	/// Counts of 100 or more are shown as 99+, so 250 stones read (99+) and 7 tickets read (7).
	/// </summary>
	public void ShowUseItemDialog()
	{
		this.UseItemDialog.SetActive(true);
		this.UseItemDialog.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		string text;
		if (AS_GlobalData.Instance.playerData.totalMagicStone < 100)
		{
			text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		}
		else
		{
			text = "99+";
		}
		this.UseItemDialog.transform.Find("MagicStoneButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + text + ")";
		if (AS_GlobalData.Instance.systemItem.staminaTicket < 100)
		{
			text = AS_GlobalData.Instance.systemItem.staminaTicket.ToString();
		}
		else
		{
			text = "99+";
		}
		this.UseItemDialog.transform.Find("ItemButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + text + ")";
	}

	public void StaminaCancel()
	{
		this.UseItemDialog.SetActive(false);
	}

	/// <summary>
	/// With no tickets it shows a system message and stops. Otherwise it records the ticket choice,
	/// closes the dialog and asks for confirmation before ClientRecoverStamina.
	/// </summary>
	public void StaminaUseItem()
	{
		if (AS_GlobalData.Instance.systemItem.staminaTicket <= 0)
		{
			AS_MessageClass.ShowSys(926);
			return;
		}
		this.UseTicket = true;
		this.UseItemDialog.SetActive(false);
		AS_MessageDialogClass.Show(ST.sys(925), new Action(this.ClientRecoverStamina), null, false);
	}

	/// <summary>
	/// Same flow as StaminaUseItem, paid with magic stones, with its own empty-balance and confirm
	/// messages.
	/// </summary>
	public void StaminaUseMagicStone()
	{
		if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		this.UseTicket = false;
		this.UseItemDialog.SetActive(false);
		AS_MessageDialogClass.Show(ST.sys(608), new Action(this.ClientRecoverStamina), null, false);
	}

	/// <summary>
	/// Opens a new request sequence for a fresh recovery. RedoClientRecoverStamina restarts the
	/// send without a new sequence number and is the retry path used below.
	/// </summary>
	public void ClientRecoverStamina()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		base.StartCoroutine(this.SendClientRecoverStamina());
	}

	public void RedoClientRecoverStamina()
	{
		base.StartCoroutine(this.SendClientRecoverStamina());
	}

	private IEnumerator SendClientRecoverStamina()
	{
		// These statistics events are sent at the start of every attempt, retries included.
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "staminarecover");
		if (!this.UseTicket)
		{
			AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "cubeuse");
		}
		AS_ClientRecoverStamina command = new AS_ClientRecoverStamina();
		command.Execute(this.UseTicket);
		do
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(new Action(this.RedoClientRecoverStamina), null);
				yield break;
			}
		}
		while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new Action(this.RedoClientRecoverStamina), null);
		}
		else if (command.result)
		{
			AS_MessageClass.ShowSys(604);
		}
		else
		{
			AS_Log.Error("AS_ClientRecoverStamina Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
		yield break;
	}

	/// <summary>
	/// Draws experience once, then redraws stamina every 0.5 s for as long as the coroutine runs.
	/// </summary>
	private IEnumerator CheckRefreshStamina()
	{
		this.RefreshExp();
		while (true)
		{
			this.RefreshStamina();
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Stamina is a float whose fractional part is progress toward the next point. The text shows
	/// the truncated value and changes color above the maximum. The timer is
	/// ceil(staminaRecoverTime * (1 - fraction)): 12.25 stamina with a 300 s recovery time gives
	/// 225 s, shown as 03:45. The timer is hidden at or above the maximum.
	/// </summary>
	private void RefreshStamina()
	{
		float num = AS_GlobalData.Instance.playerData.stamina;
		float maxStamina = AS_GlobalData.Instance.playerData.maxStamina;
		if (this.textStamina != null)
		{
			this.textStamina.text = string.Concat(new object[]
			{
				(int)num,
				" / ",
				maxStamina
			});
			if (num <= maxStamina)
			{
				this.textStamina.color = new Color(0.344f, 0.297f, 0.157f);
			}
			else
			{
				this.textStamina.color = new Color(0.027f, 0.58f, 0.97f);
			}
		}
		if (this.textStaminaTime != null)
		{
			if (num < maxStamina)
			{
				float num2 = num - (float)((int)num);
				int num3 = (int)Math.Ceiling((double)AS_GlobalData.Instance.staminaRecoverTime * (double)(1f - num2));
				int num4 = num3 / 60;
				int num5 = num3 % 60;
				this.textStaminaTime.text = string.Empty + string.Format("{0:D2}", num4) + ":" + string.Format("{0:D2}", num5);
				this.textStaminaTime.GetComponent<Renderer>().enabled = true;
			}
			else
			{
				this.textStaminaTime.GetComponent<Renderer>().enabled = false;
			}
		}
		// The cover's x scale is the empty share of the bar: 30 of 120 gives 0.75. A maximum of 0
		// covers the whole bar. Above the maximum, the over-cover shows the excess share, so 150
		// of 120 gives 0.25.
		Vector3 localScale = this.BarStamniaCover.transform.localScale;
		if (maxStamina > 0f)
		{
			localScale.x = ((num < maxStamina) ? (1f - num / maxStamina) : 0f);
		}
		else
		{
			localScale.x = 1f;
		}
		this.BarStamniaCover.transform.localScale = localScale;
		this.BarStamniaOverCover.SetActive(num > maxStamina);
		if (num > maxStamina)
		{
			localScale = this.BarStamniaOverCover.transform.localScale;
			localScale.x = (num - maxStamina) / maxStamina;
			this.BarStamniaOverCover.transform.localScale = localScale;
		}
	}

	/// <summary>
	/// Switches to the next experience display style and redraws right away instead of waiting for
	/// a refresh.
	/// </summary>
	public void OnPlayerExpDispStyleChange()
	{
		AS_GlobalData.Instance.NextPlayerExpDisplayStyle();
		this.RefreshExp();
	}

	/// <summary>
	/// Shows progress within the current rank. The span is the next rank's threshold minus the
	/// current one, and progress is player experience minus the current threshold. At the last rank
	/// both stay at 0 and 1. Example: thresholds 1000 and 1500 with 1200 experience show 200 / 500
	/// or Next: 300, with a cover scale of 0.6.
	/// </summary>
	private void RefreshExp()
	{
		int num = 0;
		int num2 = 1;
		if (AS_GlobalData.Instance.playerData.playerRank + 1 < AS_PlayerRankTable.Instance.rankTable.Length)
		{
			num2 = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank + 1].exp - AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].exp;
			num = AS_GlobalData.Instance.playerData.playerExp - AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].exp;
		}
		if (num < 0)
		{
			num = 0;
		}
		if (num2 <= 0)
		{
			num2 = 1;
		}
		if (this.textExp != null)
		{
			if (AS_GlobalData.Instance.playerExpDispStyle == AS_ExpDisplayStyle.Exp)
			{
				this.textExp.text = num + " / " + num2;
			}
			else
			{
				this.textExp.text = "Next: " + (num2 - num).ToString();
			}
		}
		Vector3 localScale = this.BarExpCover.transform.localScale;
		localScale.x = 0f;
		localScale.x = ((num > num2) ? 1f : (1f - (float)num / (float)num2));
		this.BarExpCover.transform.localScale = localScale;
	}

	/// <summary>
	/// Clears any earlier callbacks and does nothing when both new ones are null. With both, the
	/// opening button sits at y 110 and the ending button at 0; with one, that button is centered
	/// at 50. When a drama id has no text, the name is looked up again at the id lowered by a fixed
	/// offset.
	/// </summary>
	public void ShowStoryReplayDialog(int startdramaid = 0, int enddramaid = 0, Action startd = null, Action endd = null)
	{
		this.startD = null;
		this.endD = null;
		if (startd != null || endd != null)
		{
			this.StoryReplayDialog.SetActive(true);
			GameObject gameObject = this.StoryReplayDialog.transform.Find("OpeningDramaButton").gameObject;
			GameObject gameObject2 = this.StoryReplayDialog.transform.Find("EndingDramaButton").gameObject;
			Transform transform = gameObject.transform.Find("ButtonGraphic");
			Transform transform2 = gameObject2.transform.Find("ButtonGraphic");
			gameObject.transform.localPosition = new Vector3(0f, 110f, -1f);
			gameObject2.transform.localPosition = new Vector3(0f, 0f, -1f);
			if (startd != null)
			{
				gameObject.SetActive(true);
				this.startD = startd;
				if (ST.s(startdramaid) == string.Empty)
				{
					startdramaid -= 1000000;
				}
				transform.Find("Name").GetComponent<TextMesh>().text = ST.s(startdramaid);
				transform.Find("NameShd").GetComponent<TextMesh>().text = ST.s(startdramaid);
				if (endd != null)
				{
					gameObject2.SetActive(true);
					this.endD = endd;
					if (ST.s(enddramaid) == string.Empty)
					{
						enddramaid -= 1600000;
					}
					transform2.Find("Name").GetComponent<TextMesh>().text = ST.s(enddramaid);
					transform2.Find("NameShd").GetComponent<TextMesh>().text = ST.s(enddramaid);
				}
				else
				{
					gameObject2.SetActive(false);
					gameObject.transform.localPosition = new Vector3(0f, 50f, -1f);
				}
			}
			else if (endd != null)
			{
				gameObject2.SetActive(true);
				this.endD = endd;
				if (ST.s(enddramaid) == string.Empty)
				{
					enddramaid -= 1600000;
				}
				gameObject.SetActive(false);
				transform2.Find("Name").GetComponent<TextMesh>().text = ST.s(enddramaid);
				transform2.Find("NameShd").GetComponent<TextMesh>().text = ST.s(enddramaid);
				gameObject2.transform.localPosition = new Vector3(0f, 50f, -1f);
			}
			this.StoryReplayDialog.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		}
	}

	/// <summary>
	/// Closes the dialog before running the callback. The callback stays stored until the next
	/// ShowStoryReplayDialog.
	/// </summary>
	public void StoryReplayOpen()
	{
		this.StoryReplayDialog.SetActive(false);
		if (this.startD != null)
		{
			this.startD();
		}
	}

	/// <summary>
	/// Mirrors StoryReplayOpen for the ending drama callback.
	/// </summary>
	public void StoryReplayEnd()
	{
		this.StoryReplayDialog.SetActive(false);
		if (this.endD != null)
		{
			this.endD();
		}
	}

	public void StoryReplayCancel()
	{
		this.StoryReplayDialog.SetActive(false);
	}
}
