/*
 * A single-instance Unity dialog for raising an airship skill's level. CreateUI builds it hidden
 * under the main UI anchor, and Show then opens it for one skill. Show reads the skill's stored
 * experience to find its current level. SetTargetLevel adds up the money and exp-item cost of each
 * step up to a chosen level, and Up and Down move that target. OK sends the request from a
 * coroutine that polls for the reply, retries through the reconnect dialog, and on success runs
 * the caller's refresh callback and destroys the dialog.
 */
using System;
using System.Collections;
using UnityEngine;

public class AS_AirshipSkillUpgradeDlgClass : MonoBehaviour
{
	public GameObject OKButton;

	public GameObject OKButtonFrame;

	public GameObject CancelButton;

	public GameObject CloseButton;

	public GameObject UpButton;

	public GameObject UpButtonFrame;

	public GameObject DownButton;

	public GameObject DownButtonFrame;

	public tk2dTextMesh LevelText;

	public MS_SlotIconClass SkillIcon;

	public MS_SlotIconClass ItemIcon;

	public tk2dTextMesh MoneyCount;

	public tk2dTextMesh ItemCount;

	public TextMesh DecText;

	public GameObject AniEffect;

	public GameObject CharAnchor;

	private int SkillID;

	private int CurExp;

	private int MaxLevel;

	/// <summary>
	/// Zero-based current level; TargetLevelIndex is the zero-based level the request asks for.
	/// </summary>
	private int LevelIndex;

	private int TargetLevelIndex;

	private int TotalPrice;

	private int TotalExp;

	public static AS_AirshipSkillUpgradeDlgClass instance;

	private tk2dSpriteCollectionData CollectionData;

	/// <summary>
	/// Run only after the server reports a successful level-up.
	/// </summary>
	private Action RefrechCallback;

	private void Awake()
	{
		AS_AirshipSkillUpgradeDlgClass.instance = this;
	}

	private void Start()
	{
		base.StartCoroutine(this.LoadCollectionData());
	}

	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(base.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		// Waits one frame at a time until the localized sprite collection finishes loading, then
		// copies its data before resetting the loader.
		while (!loader.Loaded)
		{
			yield return null;
		}
		this.CollectionData = loader.Data;
		loader.Reset();
		if (this.CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(this.OKButton, "ButtonGraphic/Text", this.CollectionData, "YES");
			AS_EditorSetSprite.SetSprite(this.CancelButton, "ButtonGraphic/Text", this.CollectionData, "NO");
			AS_EditorSetSprite.SetSprite(this.CloseButton, "ButtonGraphic/Text", this.CollectionData, "NO");
		}
		yield break;
	}

	private void OnDestroy()
	{
		AS_AirshipSkillUpgradeDlgClass.instance = null;
	}

	public static void CreateUI()
	{
		// Only one dialog exists at a time; if an instance is registered, nothing new is created.
		if (AS_AirshipSkillUpgradeDlgClass.instance == null)
		{
			GameObject gameObject = Resources.Load("UIPrefabs/AirshipSkillUpgradeDlgLayer", typeof(GameObject)) as GameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject) as GameObject;
			gameObject2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			gameObject2.transform.localPosition = gameObject.transform.localPosition;
			// The dialog stays hidden until Show activates it.
			gameObject2.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (AS_AirshipSkillUpgradeDlgClass.instance != null)
		{
			UnityEngine.Object.Destroy(AS_AirshipSkillUpgradeDlgClass.instance.gameObject);
			AS_AirshipSkillUpgradeDlgClass.instance = null;
		}
	}

	private void OnBackButtonClick()
	{
		AS_AirshipSkillUpgradeDlgClass.DestroyUI();
	}

	public void Show(int skillID, int icon, Action refrechCallback)
	{
		base.gameObject.SetActive(true);
		this.RefrechCallback = refrechCallback;
		this.SkillID = skillID;
		this.SkillIcon.SetItemIcon(icon, 0);
		this.ItemIcon.SetTicketIcon(AS_AirShipDefine.Instance().expItemID, 0);
		this.BaseLevel();
		// The first target is one level above the current one, clamped to the last index. For
		// example, with 5 rate entries and LevelIndex 4, the target is min(5, 4) = 4, so
		// SetTargetLevel finds no step and shows the no-upgrade state.
		this.SetTargetLevel(Math.Min(this.LevelIndex + 1, this.MaxLevel - 1));
	}

	private void BaseLevel()
	{
		this.CurExp = 0;
		// When the skill has no experience entry, CurExp ends at 0 and LevelIndex keeps its
		// previous value.
		if (AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(this.SkillID, out this.CurExp))
		{
			this.LevelIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(this.CurExp);
		}
		AS_AirShipSkillDefine skillDefine = AS_AirShipSkillTable.Instance().Find(this.SkillID);
		if (skillDefine != null)
		{
			this.MaxLevel = skillDefine.rate.Count;
			// The level derived from experience may go past the skill's own table, so it is
			// clamped to the last rate entry.
			if (this.LevelIndex >= skillDefine.rate.Count)
			{
				this.LevelIndex = skillDefine.rate.Count - 1;
			}
			this.LevelText.text = string.Concat(new object[]
			{
				"Lv ",
				this.LevelIndex + 1,
				"/",
				skillDefine.rate.Count
			});
		}
		else
		{
			this.LevelText.text = "Lv -/-";
		}
	}

	private void SetTargetLevel(int target)
	{
		this.TotalPrice = 0;
		this.TotalExp = 0;
		AS_AirShipLevelDefine tAirshipLevelDefine = null;
		AS_ItemData tItemData = AS_GlobalData.Instance.GetExGachaTicketData(AS_AirShipDefine.Instance().expItemID);
		// Walks one level at a time from the next level to the target. Price adds up per step, but
		// exp is the level's threshold minus current exp. For example, with CurExp 120 and steps
		// (exp 200, price 100) and (exp 350, price 150), two steps give TotalPrice 250 and
		// TotalExp 230. The loop stops at the first step the player cannot afford, so that
		// unaffordable step becomes the target shown.
		for (int i = this.LevelIndex + 1; i <= target; i++)
		{
			AS_AirShipLevelDefine temp = AS_AirShipDefine.Instance().FindExpDefine(i);
			if (temp != null)
			{
				this.TargetLevelIndex = i;
				tAirshipLevelDefine = temp;
				this.TotalPrice += temp.price;
				this.TotalExp = temp.exp - this.CurExp;
				if (AS_GlobalData.Instance.playerData.playerMoney < this.TotalPrice || tItemData.count < this.TotalExp)
				{
					break;
				}
			}
			else
			{
				break;
			}
		}
		AS_AirShipSkillDefine mAirShipSkill = AS_AirShipSkillTable.Instance().Find(this.SkillID);
		if (tAirshipLevelDefine != null)
		{
			// A shortfall in either resource is tinted light red.
			this.MoneyCount.color = ((AS_GlobalData.Instance.playerData.playerMoney >= this.TotalPrice) ? Color.white : new Color(1f, 0.5f, 0.5f));
			this.ItemCount.color = ((tItemData.count >= this.TotalExp) ? Color.white : new Color(1f, 0.5f, 0.5f));
			if (mAirShipSkill != null)
			{
				this.LevelText.text = string.Concat(new object[]
				{
					"Lv ",
					this.TargetLevelIndex + 1,
					"/",
					mAirShipSkill.rate.Count
				});
			}
			else
			{
				this.LevelText.text = "Lv " + (this.LevelIndex + 1);
			}
			// OK is only clickable, and its frame only un-greyed, when both money and exp items
			// cover the totals.
			bool has_money = AS_GlobalData.Instance.playerData.playerMoney >= this.TotalPrice && tItemData.count >= this.TotalExp;
			this.OKButton.SetActive(true);
			this.CancelButton.SetActive(true);
			this.CloseButton.SetActive(false);
			this.OKButton.GetComponent<BoxCollider>().enabled = has_money;
			this.OKButtonFrame.GetComponent<tk2dSlicedSprite>().color = ((!has_money) ? new Color(0.5f, 0.5f, 0.5f) : Color.white);
			int tID = base.GetComponent<UITextMeshClass>().GetStartID();
			// A money shortage message takes priority over an item shortage.
			if (AS_GlobalData.Instance.playerData.playerMoney < this.TotalPrice)
			{
				this.DecText.text = ST.sys(301);
			}
			else if (tItemData.count < this.TotalExp)
			{
				this.DecText.text = ST.s(tID + 98);
			}
			else
			{
				// The confirmation text is wrapped by StringCommand.LimitMultiLine with a limit of
				// 16.
				this.DecText.text = StringCommand.LimitMultiLine(ST.s(tID + 99), 16);
				this.OKButton.SetActive(true);
				this.CancelButton.SetActive(true);
				this.CloseButton.SetActive(false);
			}
		}
		else
		{
			// No level could be found above the current one, so no cost is shown and OK stays
			// disabled.
			this.MoneyCount.color = Color.white;
			this.ItemCount.color = Color.white;
			int tID2 = base.GetComponent<UITextMeshClass>().GetStartID();
			this.DecText.text = ST.s(tID2 + 96);
			this.OKButton.GetComponent<BoxCollider>().enabled = false;
			this.OKButtonFrame.GetComponent<tk2dSlicedSprite>().color = new Color(0.5f, 0.5f, 0.5f);
			this.OKButton.SetActive(true);
			this.CancelButton.SetActive(true);
			this.CloseButton.SetActive(false);
		}
		// A zero total shows "-". Otherwise "#,#0" groups thousands, so 12345 shows as "12,345".
		this.MoneyCount.text = ((this.TotalPrice <= 0) ? "-" : this.TotalPrice.ToString("#,#0"));
		this.ItemCount.text = ((this.TotalExp <= 0) ? "-" : this.TotalExp.ToString("#,#0"));
	}

	private void UpButtonClick()
	{
		// The target cannot go past the last index of the skill's rate table.
		if (this.TargetLevelIndex + 1 < this.MaxLevel)
		{
			this.SetTargetLevel(this.TargetLevelIndex + 1);
		}
	}

	private void DownButtonClick()
	{
		// The target always stays at least one level above the current level.
		if (this.TargetLevelIndex - 1 > this.LevelIndex)
		{
			this.SetTargetLevel(this.TargetLevelIndex - 1);
		}
	}

	private void OKButtonClick()
	{
		this.SkillLevelUpButtonClick();
	}

	private void CancelButtonClick()
	{
		AS_AirshipSkillUpgradeDlgClass.DestroyUI();
	}

	private void CloseButtonClick()
	{
		AS_AirshipSkillUpgradeDlgClass.DestroyUI();
	}

	private void SkillLevelUpButtonClick()
	{
		// A new sequence number is taken only here; timeout and parse retries call
		// ClientAirshipSkillLevelUp directly and reuse it.
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		this.ClientAirshipSkillLevelUp();
	}

	private void ClientAirshipSkillLevelUp()
	{
		base.StartCoroutine(this.SendClientAirshipSkillLevelUp());
	}

	private IEnumerator SendClientAirshipSkillLevelUp()
	{
		AS_ClientAirshipSkillLevelUp command = new AS_ClientAirshipSkillLevelUp();
		command.Execute(this.SkillID, this.TargetLevelIndex);
		// Polls once per frame. On timeout, the reconnect dialog gets ClientAirshipSkillLevelUp as
		// its retry, which starts a fresh coroutine and command.
		do
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(new Action(this.ClientAirshipSkillLevelUp), null);
				yield break;
			}
		}
		while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		// An unreadable reply shows the connecting message again and offers the same retry.
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new Action(this.ClientAirshipSkillLevelUp));
		}
		else if (command.result)
		{
			// On success, the caller's view is refreshed first, then the airship counts, and then
			// the dialog is destroyed.
			if (this.RefrechCallback != null)
			{
				this.RefrechCallback();
			}
			if (AS_AirshipClass.instance != null)
			{
				AS_AirshipClass.instance.RefeshCount();
			}
			AS_AirshipSkillUpgradeDlgClass.DestroyUI();
		}
		else
		{
			// On a server rejection the dialog stays open, and the server's prompt is shown if it
			// sent one.
			AS_Log.Error("ClientAirshipSkillLevelUp Fail");
			if (!string.IsNullOrEmpty(command.promptMsg))
			{
				AS_MessageClass.Show(command.promptMsg);
			}
		}
		yield break;
	}
}
