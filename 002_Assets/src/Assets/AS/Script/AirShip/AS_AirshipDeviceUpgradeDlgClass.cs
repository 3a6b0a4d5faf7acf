/*
 * Runs the dialog for upgrading the airship device in one slot. The player picks a target level,
 * and the dialog shows the money and exp items it costs and then asks the server to level the
 * device up. CreateUI instantiates the prefab inactive, and Awake records it in the static
 * instance. Show(slot) then reads the device's current level through BaseLevel and proposes one
 * level up through SetTargetLevel. The Up and Down buttons move the target between those bounds.
 * OK starts a polling coroutine that retries on timeout or a parse error, and on success swaps
 * this dialog for the upgrade effect.
 */
using System;
using System.Collections;
using UnityEngine;

public class AS_AirshipDeviceUpgradeDlgClass : MonoBehaviour
{
	/// <summary>
	/// The single live dialog: CreateUI only builds one while this is null, and DestroyUI and
	/// OnDestroy clear it.
	/// </summary>
	public static AS_AirshipDeviceUpgradeDlgClass instance;

	public GameObject DeviceIcon;

	public GameObject OKButton;

	public GameObject OKButtonFrame;

	public GameObject CancelButton;

	public GameObject CloseButton;

	public GameObject UpButton;

	public GameObject UpButtonFrame;

	public GameObject DownButton;

	public GameObject DownButtonFrame;

	public tk2dTextMesh LevelText;

	public MS_SlotIconClass ItemIcon;

	public tk2dTextMesh MoneyCount;

	public tk2dTextMesh ItemCount;

	public TextMesh DecText;

	public GameObject AniEffect;

	public GameObject CharAnchor;

	public tk2dTextMesh StatBase;

	public tk2dTextMesh StatNext;

	/// <summary>
	/// Holds one sprite collection at a time: LoadCollectionData fills it with the stat-label
	/// collection first and then with the common button-text collection.
	/// </summary>
	private tk2dSpriteCollectionData CollectionData;

	private int Slot;

	/// <summary>
	/// Exp stored for the slot; SetTargetLevel subtracts it from a level's exp threshold to get the
	/// items still needed.
	/// </summary>
	private int CurExp;

	private int MaxLevel;

	/// <summary>
	/// Zero-based current level, shown to the player as LevelIndex + 1 and capped at the last row
	/// of the device's stat table.
	/// </summary>
	private int LevelIndex;

	/// <summary>
	/// Zero-based level the upgrade would reach; it is also the index sent to the server.
	/// </summary>
	private int TargetLevelIndex;

	private int TotalPrice;

	private int TotalExp;

	private void Awake()
	{
		AS_AirshipDeviceUpgradeDlgClass.instance = this;
	}

	private void Start()
	{
		base.StartCoroutine(this.LoadCollectionData());
	}

	/// <summary>
	/// Loads two collections in turn, yielding each frame until the loader reports Loaded, and
	/// skips the sprite assignments when a collection comes back null.
	/// </summary>
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(base.gameObject, AS_Define.GetLocalizationPath() + "/UI/PartyEditTextSpriteCollection", false);
		while (!loader.Loaded)
		{
			yield return null;
		}
		this.CollectionData = loader.Data;
		loader.Reset();
		if (this.CollectionData != null)
		{
			Transform anchor = base.gameObject.transform.Find("BG");
			AS_EditorSetSprite.SetSprite(anchor, "Type1", this.CollectionData, "text_hp");
			AS_EditorSetSprite.SetSprite(anchor, "Type2", this.CollectionData, "text_atk");
			AS_EditorSetSprite.SetSprite(anchor, "Type3", this.CollectionData, "text_def");
			AS_EditorSetSprite.SetSprite(anchor, "Type4", this.CollectionData, "text_hel");
		}
		loader = AS_AssetsBundleCollectionDataClass.Load(base.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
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
		AS_AirshipDeviceUpgradeDlgClass.instance = null;
	}

	public static void CreateUI()
	{
		if (AS_AirshipDeviceUpgradeDlgClass.instance == null)
		{
			GameObject original = Resources.Load("UIPrefabs/AirshipDeviceUpgradeDlgLayer", typeof(GameObject)) as GameObject;
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
			// Parenting keeps the world position, so the prefab's local offset is re-applied under
			// the middle-center anchor; the dialog stays hidden until Show.
			gameObject.transform.parent = UnityEngine.GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			gameObject.transform.localPosition = original.transform.localPosition;
			gameObject.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (AS_AirshipDeviceUpgradeDlgClass.instance != null)
		{
			UnityEngine.Object.Destroy(AS_AirshipDeviceUpgradeDlgClass.instance.gameObject);
			AS_AirshipDeviceUpgradeDlgClass.instance = null;
		}
	}

	private void OnBackButtonClick()
	{
		AS_AirshipDeviceUpgradeDlgClass.DestroyUI();
	}

	public void Show(int slot)
	{
		base.gameObject.SetActive(true);
		this.Slot = slot;
		this.ItemIcon.SetTicketIcon(AS_AirShipDefine.Instance().expItemID, 0);
		// Each slot has its own material, e.g. slot 3 loads "Airship/airship_Device_3"; if none
		// exists the prefab's material stays.
		UnityEngine.Object material = Resources.Load("Airship/airship_Device_" + this.Slot);
		if (material != null)
		{
			this.DeviceIcon.GetComponent<Renderer>().material = (Material)material;
		}
		this.BaseLevel();
		this.SetTargetLevel(this.LevelIndex + 1);
	}

	private void BaseLevel()
	{
		this.CurExp = 0;
		// Current level comes from the exp define that matches the stored exp; without an entry
		// for the slot, LevelIndex is not reassigned here.
		if (AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue(this.Slot, out this.CurExp))
		{
			this.LevelIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(this.CurExp);
		}
		AS_AirShipDeviceDefine device = AS_AirShipDeviceTable.Instance().FindDevice(this.Slot);
		if (device != null)
		{
			// One stat row per level, so MaxLevel bounds the Up button, and the clamp below keeps
			// statTable indexing in range.
			this.MaxLevel = device.statTable.Count;
			if (this.LevelIndex >= device.statTable.Count)
			{
				this.LevelIndex = device.statTable.Count - 1;
			}
			this.LevelText.text = "Lv " + (this.LevelIndex + 1);
			AS_AirShipDeviceStat deviceStat = device.statTable[this.LevelIndex];
			this.StatBase.text = string.Concat(new object[]
			{
				deviceStat.stat.HP,
				"\n",
				deviceStat.stat.ATK,
				"\n",
				deviceStat.stat.DEF,
				"\n",
				deviceStat.stat.HEL
			});
		}
		else
		{
			this.LevelText.text = "Lv -/-";
		}
	}

	/// <summary>
	/// Prices add up level by level, while TotalExp is the exp threshold of the last level visited
	/// minus CurExp. The walk stops at the target, at a missing exp define, at the end of the stat
	/// table, or at the first level the player cannot afford, which is kept so its shortfall is
	/// shown. Example: LevelIndex 1, CurExp 150, level 2 (price 100, exp 200), level 3 (price 200,
	/// exp 500), money 250: level 2 gives 100 and 50, level 3 gives 300 and 350, and 250 &lt; 300
	/// breaks with TargetLevelIndex 3.
	/// </summary>
	private void SetTargetLevel(int target)
	{
		this.TotalPrice = 0;
		this.TotalExp = 0;
		AS_AirShipLevelDefine levelDefine = null;
		AS_ItemData exGachaTicketData = AS_GlobalData.Instance.GetExGachaTicketData(AS_AirShipDefine.Instance().expItemID);
		int level = this.LevelIndex + 1;
		AS_AirShipDeviceDefine device = AS_AirShipDeviceTable.Instance().FindDevice(this.Slot);
		// With no device definition only the exp table limits the walk.
		while (level <= target && AS_AirShipDefine.Instance().FindExpDefine(level) != null && (device == null || level < device.statTable.Count))
		{
			this.TargetLevelIndex = level;
			levelDefine = AS_AirShipDefine.Instance().FindExpDefine(level);
			this.TotalPrice += levelDefine.price;
			this.TotalExp = levelDefine.exp - this.CurExp;
			if (AS_GlobalData.Instance.playerData.playerMoney < this.TotalPrice || exGachaTicketData.count < this.TotalExp)
			{
				break;
			}
			level++;
		}
		// A null levelDefine means no level above the current one was reachable, for example at
		// the last stat row.
		if (levelDefine != null)
		{
			// Each total is tinted red when the player lacks that resource.
			this.MoneyCount.color = ((AS_GlobalData.Instance.playerData.playerMoney >= this.TotalPrice) ? Color.white : new Color(1f, 0.5f, 0.5f));
			this.ItemCount.color = ((exGachaTicketData.count >= this.TotalExp) ? Color.white : new Color(1f, 0.5f, 0.5f));
			if (device != null)
			{
				this.LevelText.text = "Lv " + (this.TargetLevelIndex + 1);
				AS_AirShipDeviceStat deviceStat = device.statTable[this.TargetLevelIndex];
				this.StatNext.text = string.Concat(new object[]
				{
					deviceStat.stat.HP,
					"\n",
					deviceStat.stat.ATK,
					"\n",
					deviceStat.stat.DEF,
					"\n",
					deviceStat.stat.HEL
				});
			}
			else
			{
				this.LevelText.text = "Lv " + (this.LevelIndex + 1);
				this.StatNext.text = "-\n-\n-\n-";
			}
			bool canUpgrade = AS_GlobalData.Instance.playerData.playerMoney >= this.TotalPrice && exGachaTicketData.count >= this.TotalExp;
			this.OKButton.SetActive(true);
			this.CancelButton.SetActive(true);
			this.CloseButton.SetActive(false);
			// Disabling the collider blocks taps on OK; the grey frame shows it is disabled.
			this.OKButton.GetComponent<BoxCollider>().enabled = canUpgrade;
			this.OKButtonFrame.GetComponent<tk2dSlicedSprite>().color = ((!canUpgrade) ? new Color(0.5f, 0.5f, 0.5f) : Color.white);
			// Messages are looked up at offsets from the component's start ID: 98 when items are
			// short, 99 when the upgrade is affordable, 97 when no level is reachable.
			int startID = base.GetComponent<UITextMeshClass>().GetStartID();
			if (AS_GlobalData.Instance.playerData.playerMoney < this.TotalPrice)
			{
				this.DecText.text = ST.sys(301);
			}
			else if (exGachaTicketData.count < this.TotalExp)
			{
				this.DecText.text = ST.s(startID + 98);
			}
			else
			{
				this.DecText.text = StringCommand.LimitMultiLine(ST.s(startID + 99), 0x10);
				this.OKButton.SetActive(true);
				this.CancelButton.SetActive(true);
				this.CloseButton.SetActive(false);
			}
		}
		else
		{
			this.MoneyCount.color = Color.white;
			this.ItemCount.color = Color.white;
			int startID2 = base.GetComponent<UITextMeshClass>().GetStartID();
			this.DecText.text = ST.s(startID2 + 97);
			this.OKButton.GetComponent<BoxCollider>().enabled = false;
			this.OKButtonFrame.GetComponent<tk2dSlicedSprite>().color = new Color(0.5f, 0.5f, 0.5f);
			this.OKButton.SetActive(true);
			this.CancelButton.SetActive(true);
			this.CloseButton.SetActive(false);
		}
		// Zero totals show "-"; "#,#0" groups thousands, so 12345 becomes "12,345".
		this.MoneyCount.text = ((this.TotalPrice <= 0) ? "-" : this.TotalPrice.ToString("#,#0"));
		this.ItemCount.text = ((this.TotalExp <= 0) ? "-" : this.TotalExp.ToString("#,#0"));
	}

	private void UpButtonClick()
	{
		// Keeps the target at or below the last stat row, MaxLevel - 1.
		if (this.TargetLevelIndex + 1 < this.MaxLevel)
		{
			this.SetTargetLevel(this.TargetLevelIndex + 1);
		}
	}

	private void DownButtonClick()
	{
		// Keeps the target at least one level above the current one.
		if (this.TargetLevelIndex - 1 > this.LevelIndex)
		{
			this.SetTargetLevel(this.TargetLevelIndex - 1);
		}
	}

	private void OKButtonClick()
	{
		this.LevelUpButtonClick();
	}

	private void CancelButtonClick()
	{
		AS_AirshipDeviceUpgradeDlgClass.DestroyUI();
	}

	private void CloseButtonClick()
	{
		AS_AirshipDeviceUpgradeDlgClass.DestroyUI();
	}

	private void LevelUpButtonClick()
	{
		// A new sequence number is taken only here; retries go through ClientAirshipLevelUp and do
		// not take another.
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		this.ClientAirshipLevelUp();
	}

	private void ClientAirshipLevelUp()
	{
		base.StartCoroutine(this.SendClientAirshipLevelUp());
	}

	/// <summary>
	/// Polls the command once per frame. On timeout the reconnect prompt gets ClientAirshipLevelUp
	/// as its retry action, which restarts this coroutine with the same slot and target.
	/// </summary>
	private IEnumerator SendClientAirshipLevelUp()
	{
		AS_ClientAirshipDeviceLevelUp command = new AS_ClientAirshipDeviceLevelUp();
		command.Execute(this.Slot, this.TargetLevelIndex);
		for (;;)
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(new System.Action(this.ClientAirshipLevelUp), null);
				yield break;
			}
			if (command.CheckReply())
			{
				break;
			}
		}
		AS_ConnectingMsgClass.hide();
		// A reply that fails to parse shows the connecting message again and retries through the
		// reconnect prompt.
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new System.Action(this.ClientAirshipLevelUp));
			yield break;
		}
		// On success, any open airship screens refresh their counts before this dialog is
		// destroyed. Unity defers Destroy to the end of the frame, so Slot is still readable for
		// the effect dialog.
		if (command.result)
		{
			if (AS_AirshipClass.instance != null)
			{
				AS_AirshipClass.instance.RefeshCount();
			}
			if (AS_AirshipTeamClass.instance != null)
			{
				AS_AirshipTeamClass.instance.Refeach();
			}
			AS_AirshipDeviceUpgradeDlgClass.DestroyUI();
			AS_AirshipDeviceUpgradeEffectClass.CreateUI();
			AS_AirshipDeviceUpgradeEffectClass.instance.Show(this.Slot);
		}
		else
		{
			// On failure the dialog stays open, and the server's prompt is shown only when it is
			// non-empty.
			AS_Log.Error("ClientAirshipLevelUp Fail");
			if (!string.IsNullOrEmpty(command.promptMsg))
			{
				AS_MessageClass.Show(command.promptMsg);
			}
		}
		yield break;
	}
}
