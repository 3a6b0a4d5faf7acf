/*
 * Drives the airship main screen. It builds and shows the layer and fills the top bar with
 * experience, item, money, stamina and flight-mile readouts. It also places a character model on
 * each device slot from the party data. Show cleans the party lists, then starts two coroutines:
 * one loads slot models in order, and one refreshes stamina every half second. Slot models are
 * kept in a pool named by resolved character ID, so a model hidden when a slot changes is reused
 * instead of loaded again. Back and Hide close the airship sub-dialogs through their static
 * DestroyUI calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipClass : MonoBehaviour
{
	/// <summary>
	/// Slot buttons indexed by party key. The device button handlers use keys 1 to 8, and
	/// SetCharIcon looks up child objects named Shadow and ButtonGraphic under each one.
	/// </summary>
	public GameObject[] ShipDeviceSlot = new GameObject[9];

	public GameObject TopBar;

	public tk2dTextMesh ExpText;

	public GameObject ExpCover;

	public tk2dTextMesh StamiaText;

	public GameObject StamiaCover;

	public GameObject StamiaCoverOver;

	public MS_SlotIconClass FlightMilesIcon;

	public tk2dTextMesh FlightMilesText;

	public GameObject FlightMilesCover;

	public GameObject FlightMilesCoverOver;

	public NumberClass LevelText;

	public MS_SlotIconClass ExpItemIcon;

	public tk2dTextMesh ExpItemCount;

	public tk2dTextMesh MoneyCount;

	/// <summary>
	/// True from Show until LoadAllCharIcon has gone through every party slot.
	/// </summary>
	private bool isWaitLoading;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy or DestroyUI, so other screens can test whether the
	/// airship layer exists.
	/// </summary>
	public static AS_AirshipClass instance;

	/// <summary>
	/// Model currently shown in each slot, indexed like ShipDeviceSlot. The entry is kept after
	/// hiding so the next SetCharIcon call for that slot can deactivate it.
	/// </summary>
	public GameObject[] CharIcon = new GameObject[9];

	protected AS_BackButtonClass BackButton;

	/// <summary>
	/// Every model loaded or cloned for a slot, named by its resolved character ID. Inactive
	/// entries are free for reuse.
	/// </summary>
	private List<GameObject> CharPool = new List<GameObject>();

	private void Awake()
	{
		instance = this;
		// The back-button helper is added at runtime, so Update depends on Awake having run first.
		this.BackButton = base.gameObject.AddComponent<AS_BackButtonClass>();
	}

	private void Update()
	{
		if (this.BackButton.IsBackButtonClick(true))
		{
			this.OnBackButtonClick();
		}
	}

	private void OnDestroy()
	{
		// A loader is only present if LoadCharIcon has had to load a model from a bundle.
		AS_AssetsBundleBattleCharLoaderClass component = base.gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
		if (component != null)
		{
			component.Reset();
		}
		instance = null;
	}

	public static void CreateUI()
	{
		GameObject original = Resources.Load("UIPrefabs/AirshipMainLayer", typeof(GameObject)) as GameObject;
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
		gameObject.transform.parent = UnityEngine.GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		gameObject.transform.localPosition = original.transform.localPosition;
		// Left hidden until Show is called on the instance.
		gameObject.SetActive(false);
	}

	public static void DestroyUI()
	{
		if (instance != null)
		{
			UnityEngine.Object.Destroy(instance.gameObject);
			instance = null;
		}
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
		if (AS_TopBarClass.instance != null)
		{
			AS_TopBarClass.instance.gameObject.SetActive(false);
		}
		this.isWaitLoading = true;
		int hth = ScreenCmd.HightUI();
		Vector3 vector = this.TopBar.transform.localPosition;
		// Anchors the top bar to the screen height. With a UI height of 1800 the bar sits at y =
		// (1800 - 1640) * 0.5 = 80.
		vector.y = ((float)hth - 1640f) * 0.5f;
		this.TopBar.transform.localPosition = vector;
		AS_ItemData exGachaTicketData = AS_GlobalData.Instance.GetExGachaTicketData(AS_AirShipDefine.Instance().expItemID);
		this.ExpItemCount.text = exGachaTicketData.count.ToString("#,#0");
		this.RefeshExp();
		this.ExpItemIcon.SetTicketIcon(AS_AirShipDefine.Instance().expItemID, 0);
		this.MoneyCount.text = AS_GlobalData.Instance.playerData.playerMoney.ToString("#,#0");
		Dictionary<int, List<int>> party = AS_GlobalData.Instance.airshipData.party;
		KeyValuePair<int, List<int>> keyValuePair;
		using (Dictionary<int, List<int>>.Enumerator enumerator = party.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				keyValuePair = enumerator.Current;
				if (keyValuePair.Value != null)
				{
					// Walks each party list from the end, dropping zero UIDs and UIDs with no
					// matching character before any model is loaded.
					for (int i = keyValuePair.Value.Count - 1; i >= 0; i--)
					{
						int uid = keyValuePair.Value[i];
						if (uid == 0)
						{
							keyValuePair.Value.Remove(0);
						}
						if (AS_GlobalData.Instance.FindCharByUID(uid) == null)
						{
							keyValuePair.Value.Remove(uid);
						}
					}
				}
			}
		}
		this.FlightMilesIcon.SetTicketIcon(AS_AirShipDefine.Instance().flightMiles, 0);
		// Both coroutines belong to this behaviour, so they stop when the layer is deactivated or
		// destroyed.
		base.StartCoroutine(this.LoadAllCharIcon());
		base.StartCoroutine(this.UpdateStamina());
	}

	public void Hide()
	{
		AS_AirshipBattleTeamClass.DestroyUI();
		AS_AirshipCharListClass.DestroyUI();
		AS_AirshipDeviceUpgradeDlgClass.DestroyUI();
		AS_AirshipQuestMenuClass.DestroyUI();
		AS_AirshipQuestListClass.DestroyUI();
		AS_AirshipSkillListClass.DestroyUI();
		AS_AirshipSkillUpgradeDlgClass.DestroyUI();
		AS_AirshipSkillInfoClass.DestroyUI();
		AS_AirshipTeamClass.DestroyUI();
		AS_AirshipDeviceUpgradeEffectClass.DestroyUI();
		AS_AirshipWorldBossClass.DestroyUI();
		AS_AirshipWorldBossLogClass.DestroyUI();
		if (AS_TopBarClass.instance != null)
		{
			AS_TopBarClass.instance.Show();
		}
		AS_MainButtonBarClass.instance.HideComplete();
	}

	public void OnBackButtonClick()
	{
		// One press closes every open sub-dialog in the list below. Only when none was open does
		// the press leave the airship for home.
		bool closedAny = false;
		if (AS_AirshipBattleTeamClass.instance != null)
		{
			closedAny = true;
			AS_AirshipBattleTeamClass.DestroyUI();
		}
		if (AS_AirshipCharListClass.instance != null)
		{
			closedAny = true;
			AS_AirshipCharListClass.DestroyUI();
		}
		if (AS_AirshipDeviceUpgradeDlgClass.instance != null)
		{
			closedAny = true;
			AS_AirshipDeviceUpgradeDlgClass.DestroyUI();
		}
		if (AS_AirshipQuestMenuClass.instance != null)
		{
			closedAny = true;
			AS_AirshipQuestMenuClass.DestroyUI();
		}
		if (AS_AirshipQuestListClass.instance != null)
		{
			closedAny = true;
			AS_AirshipQuestListClass.DestroyUI();
		}
		if (AS_AirshipSkillListClass.instance != null)
		{
			closedAny = true;
			AS_AirshipSkillListClass.DestroyUI();
		}
		if (AS_AirshipSkillUpgradeDlgClass.instance != null)
		{
			closedAny = true;
			AS_AirshipSkillUpgradeDlgClass.DestroyUI();
		}
		if (AS_AirshipSkillInfoClass.instance != null)
		{
			closedAny = true;
			AS_AirshipSkillInfoClass.DestroyUI();
		}
		if (AS_AirshipTeamClass.instance != null)
		{
			closedAny = true;
			AS_AirshipTeamClass.DestroyUI();
		}
		if (!closedAny)
		{
			AS_MainButtonBarClass.instance.ToHome();
		}
	}

	public void RefeshExp()
	{
		int exp = 0;
		AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue(99, out exp);
		// Ship experience is read from device key 99, and the level index is clamped to the last
		// entry of that device's stat table.
		int levelIndex = AS_AirShipDefine.Instance().FindAirShipExpDefineIndexByExp(exp);
		AS_AirShipDeviceDefine device = AS_AirShipDeviceTable.Instance().FindDevice(99);
		if (levelIndex >= device.statTable.Count)
		{
			levelIndex = device.statTable.Count - 1;
		}
		this.LevelText.SetNumber(levelIndex + 1);
		AS_AirShipLevelDefine shipDefine = AS_AirShipDefine.Instance().FindAirShipExpDefine(levelIndex);
		int curExp = 0;
		int needExp = 0;
		// A zero expNext marks the last level. The text then shows the previous level's span as
		// full, and the cover is fully shrunk.
		if (shipDefine.expNext == 0)
		{
			AS_AirShipLevelDefine prevDefine = AS_AirShipDefine.Instance().FindAirShipExpDefine(levelIndex - 1);
			curExp = (needExp = shipDefine.exp - prevDefine.exp);
			this.ExpCover.transform.localScale = new Vector3(0f, 1f, 1f);
		}
		else
		{
			// Progress within the level, capped at its span. For example, exp 250 with a level
			// start of 200 and expDef 100 gives 50/100 and a cover width of Lerp(1, 0, 0.5) = 0.5.
			curExp = exp - shipDefine.exp;
			needExp = shipDefine.expDef;
			if (curExp > needExp)
			{
				curExp = needExp;
			}
			float t = (float)curExp / (float)needExp;
			this.ExpCover.transform.localScale = new Vector3(Mathf.Lerp(1f, 0f, t), 1f, 1f);
		}
		this.ExpText.text = curExp + "/" + needExp;
	}

	public void RefeshCount()
	{
		AS_ItemData exGachaTicketData = AS_GlobalData.Instance.GetExGachaTicketData(AS_AirShipDefine.Instance().expItemID);
		this.ExpItemCount.text = exGachaTicketData.count.ToString("#,#0");
		this.MoneyCount.text = AS_GlobalData.Instance.playerData.playerMoney.ToString("#,#0");
	}

	private IEnumerator UpdateStamina()
	{
		int flightMilesLimit = AS_AirShipDefine.Instance().flightMilesLimit;
		// A zero limit is raised to 1 so the mile ratios below never divide by zero.
		if (flightMilesLimit == 0)
		{
			flightMilesLimit = 1;
		}
		for (;;)
		{
			float stamina = AS_GlobalData.Instance.playerData.stamina;
			float max = AS_GlobalData.Instance.playerData.maxStamina;
			this.StamiaText.text = (int)stamina + " / " + max;
			if (stamina > max)
			{
				this.StamiaText.color = new Color(0.027f, 0.58f, 0.97f);
			}
			else
			{
				this.StamiaText.color = Color.white;
			}
			Vector3 localScale = this.StamiaCover.transform.localScale;
			if (max > 0f)
			{
				// The cover hides the missing part of the bar. Stamina 30 of 100 gives a width of
				// 0.7, and full or over-full stamina gives 0.
				localScale.x = ((stamina >= max) ? 0f : (1f - stamina / max));
			}
			else
			{
				localScale.x = 1f;
			}
			this.StamiaCover.transform.localScale = localScale;
			this.StamiaCoverOver.SetActive(stamina > max);
			if (stamina > max)
			{
				localScale = this.StamiaCoverOver.transform.localScale;
				// The overflow bar grows with the excess as a share of max, so stamina 150 of 100
				// gives a width of 0.5.
				localScale.x = (stamina - max) / max;
				this.StamiaCoverOver.transform.localScale = localScale;
			}
			AS_ItemData item = AS_GlobalData.Instance.GetExGachaTicketData(AS_AirShipDefine.Instance().flightMiles);
			this.FlightMilesText.text = item.count + "/" + flightMilesLimit;
			this.FlightMilesCover.transform.localScale = new Vector3((item.count >= flightMilesLimit) ? 0f : (1f - (float)item.count / (float)flightMilesLimit), 1f, 1f);
			int overMiles = item.count - flightMilesLimit;
			if (overMiles > 0)
			{
				this.FlightMilesCoverOver.SetActive(true);
				// Lerp clamps its factor to 0..1, so this bar stays empty until miles pass the
				// limit by more than 100 and is full from 200 over. At 150 over it is 0.5.
				float overScale = Mathf.Lerp(0f, 1f, (float)overMiles / 100f - 1f);
				this.FlightMilesCoverOver.transform.localScale = new Vector3(overScale, 1f, 1f);
			}
			else
			{
				this.FlightMilesCoverOver.SetActive(false);
			}
			// Refreshes every half second. The loop has no exit of its own.
			yield return new WaitForSeconds(0.5f);
		}
	}

	private void ShipDeviceButtonClick(int slot)
	{
		AS_AirshipTeamClass.CreateUI();
		AS_AirshipTeamClass.instance.Show(slot);
	}

	private void ShipDevice1ButtonClick()
	{
		this.ShipDeviceButtonClick(1);
	}

	private void ShipDevice2ButtonClick()
	{
		this.ShipDeviceButtonClick(2);
	}

	private void ShipDevice3ButtonClick()
	{
		this.ShipDeviceButtonClick(3);
	}

	private void ShipDevice4ButtonClick()
	{
		this.ShipDeviceButtonClick(4);
	}

	private void ShipDevice5ButtonClick()
	{
		this.ShipDeviceButtonClick(5);
	}

	private void ShipDevice6ButtonClick()
	{
		this.ShipDeviceButtonClick(6);
	}

	private void ShipDevice7ButtonClick()
	{
		this.ShipDeviceButtonClick(7);
	}

	private void ShipDevice8ButtonClick()
	{
		this.ShipDeviceButtonClick(8);
	}

	public void RefreshShipDevice(int slot)
	{
		Dictionary<int, List<int>> party = AS_GlobalData.Instance.airshipData.party;
		// The slot key must already exist in party, since the indexer throws otherwise. A null
		// list becomes empty, which clears the slot icon.
		if (party[slot] == null)
		{
			party[slot] = new List<int>();
		}
		base.StartCoroutine(this.LoadCharIcon(slot, party[slot]));
	}

	private IEnumerator LoadAllCharIcon()
	{
		GameObject charPrefab = null;
		Dictionary<int, List<int>> party = AS_GlobalData.Instance.airshipData.party;
		using (Dictionary<int, List<int>>.Enumerator enumerator = party.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<int, List<int>> pair = enumerator.Current;
				// Slots load one after another, each waiting for its model before the next starts.
				yield return base.StartCoroutine(this.LoadCharIcon(pair.Key, pair.Value));
			}
		}
		this.isWaitLoading = false;
		yield break;
	}

	private IEnumerator LoadCharIcon(int slot, List<int> _l)
	{
		if (_l == null || _l.Count == 0)
		{
			this.SetCharIcon(slot, null);
			yield break;
		}
		AS_CharData data = null;
		// The first positive UID that resolves to a character decides the model, and later entries
		// are ignored.
		for (int i = 0; i < _l.Count; i++)
		{
			if (_l[i] > 0)
			{
				AS_CharData found;
				data = (found = AS_GlobalData.Instance.FindCharByUID(_l[i]));
				if (found != null)
				{
					break;
				}
			}
		}
		if (data != null)
		{
			GameObject go = null;
			int charId = AS_CharacterTable.Instance.ResolveBattleCharAlias(data.ID);
			string charIdString = charId.ToString();
			GameObject inPool;
			// An inactive pooled model with the same ID is reused as it is.
			go = (inPool = this.CharPool.Find((GameObject x) => !x.activeSelf && x.name == charIdString));
			if (inPool != null)
			{
				this.SetCharIcon(slot, go);
			}
			else
			{
				// Otherwise a model with that ID that is already in use is cloned, which avoids a
				// second bundle load.
				go = (inPool = this.CharPool.Find((GameObject x) => x.name == charIdString));
				if (inPool != null)
				{
					go = UnityEngine.Object.Instantiate<GameObject>(go);
					go.name = charIdString;
					this.CharPool.Add(go);
					this.SetCharIcon(slot, go);
				}
				else
				{
					AS_AssetsBundleBattleCharLoaderClass bundleLoader = base.gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
					if (bundleLoader == null)
					{
						bundleLoader = base.gameObject.AddComponent<AS_AssetsBundleBattleCharLoaderClass>();
					}
					// The shared loader is reset before and after each load, and it is polled once
					// per frame until Loaded is set.
					bundleLoader.Reset();
					bundleLoader.LoadAndResolvingAlias(data.ID);
					do
					{
						yield return null;
					}
					while (!bundleLoader.Loaded);
					bundleLoader.newChar.name = charIdString;
					this.CharPool.Add(bundleLoader.newChar);
					this.SetCharIcon(slot, bundleLoader.newChar);
					bundleLoader.Reset();
				}
			}
		}
		else
		{
			this.SetCharIcon(slot, null);
		}
		yield break;
	}

	private void SetCharIcon(int slot, GameObject charPrefab)
	{
		if (this.CharIcon[slot] != null)
		{
			// Hiding the previous model returns it to the pool, where LoadCharIcon can reuse it.
			this.CharIcon[slot].SetActive(false);
		}
		if (charPrefab == null)
		{
			this.ShipDeviceSlot[slot].transform.Find("Shadow").gameObject.SetActive(false);
			this.ShipDeviceSlot[slot].transform.Find("ButtonGraphic").gameObject.SetActive(true);
		}
		else
		{
			this.ShipDeviceSlot[slot].transform.Find("Shadow").gameObject.SetActive(true);
			this.ShipDeviceSlot[slot].transform.Find("ButtonGraphic").gameObject.SetActive(false);
			this.CharIcon[slot] = charPrefab;
			charPrefab.SetActive(true);
			charPrefab.transform.parent = this.ShipDeviceSlot[slot].transform;
			charPrefab.transform.localRotation = new Quaternion(0f, 180f, 0f, 0f);
			charPrefab.transform.localPosition = new Vector3(0f, 0f, 0f);
			charPrefab.transform.localScale = new Vector3(40f, 40f, 0f);
			// The collider and billboard are turned off and the Stand animation is played, so the
			// model sits as a still display inside the slot.
			charPrefab.GetComponent<SphereCollider>().enabled = false;
			charPrefab.GetComponent<Animation>().Play("Stand");
			charPrefab.GetComponent<CharacterBillboard>().Enable(false);
		}
	}

	private void QuestButtonClick()
	{
		AS_AirshipQuestMenuClass.CreateUI();
		AS_AirshipQuestMenuClass.instance.Show();
	}

	private void StaticButtonClick()
	{
		AS_AirshipBattleTeamClass.CreateUI();
		AS_AirshipBattleTeamClass.instance.ShowInfoOnly();
	}

	private void SkillButtonClick()
	{
		AS_AirshipSkillListClass.CreateUI();
		AS_AirshipSkillListClass.instance.Show();
	}

	private void SmeltingButtonClick()
	{
		AS_MainButtonBarClass.instance.ToSmeltingFromShip();
	}

	private void WeaponButtonClick()
	{
		AS_MainButtonBarClass.instance.ToWeaponMenu();
	}

	private void FlightMilesInfoButtonClick()
	{
		AS_MessageDialogClass.Show(ST.sys(9110), null, null, true);
	}
}
