/*
 * Shows a popup with the details of one weapon and lets the player equip, unequip, sell or upgrade
 * it. CreateUI builds the popup inactive, and one of the Show overloads activates it. SetInfo then
 * loads the weapon, its definition and the optional owning character. SetStatByLevel rebuilds the
 * upgrade controls and the scrolling stat text for the weapon's current level or a previewed
 * TargetLevel. Each button starts a coroutine that sends a server command, polls for the reply,
 * and retries through the reconnect dialog on timeout or parse error. On success it calls
 * RefreshCallback with the affected weapon UIDs and redraws.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MS_WeaponInfoClass : MonoBehaviour
{
	public GameObject BG;
	public tk2dUIScrollableArea scrollArea;
	public TextMesh DummyText;
	public MS_WeaponButtonClass Dummy;
	public TextMesh WeaponName;
	public GameObject EquipButton;
	public GameObject UnEquipButton;
	public GameObject SellButton;
	
	public GameObject UpgradeLayer;
	public GameObject UpgradeButton;
	public tk2dTextMesh UpgradePrice;
	public MS_SlotIconClass UpgradeItem;
	public TextMesh UpgradeItemName;
	
	public GameObject CloseButton;
	public GameObject LevelFull;
	public GameObject CanUpgrade;
	public GameObject SmeltingLevel;
	
	/// <summary>
	/// Holds the line-wrapped weapon description. SetInfo builds it once, and every SetStatByLevel
	/// appends it to the end of the stat text.
	/// </summary>
	string Des = string.Empty;
	MS_WeaponInfoDelegate RefreshCallback = null;
	
	/// <summary>
	/// A value of 0 means there is no character context: the equip button stays hidden and selling
	/// is allowed. It is only read in SetInfo and the button handlers.
	/// </summary>
	int CharUID;
	AS_CharData CharData = null;
	AS_CharacterDefine CharDefine = null;
	int Slot;
    MS_WeaponData Weapon = null;
	/// <summary>
	/// The level being previewed with the back and next buttons. Those buttons keep it from
	/// dropping below Weapon.level, and the next button caps it at the length of the price list.
	/// </summary>
	int TargetLevel = 0;
	MS_WeaponDefine WeaponDefine = null;
	MS_WeaponLevelDefine WeaponLevelDefine = null;
	
	AS_BackButtonClass BackButtonChecker = null;
	/// <summary>
	/// Points to the most recently awakened popup. OnDestroy and DestroyUI clear it, so static
	/// callers can reach the popup that is open.
	/// </summary>
	public static MS_WeaponInfoClass instance = null;


	void Awake()
	{
		instance = this;

		BackButtonChecker = this.gameObject.GetComponent<AS_BackButtonClass>();
	}
	
	void Update()
	{
		// The back button closes the popup only while it is visible; closing destroys it rather
		// than hiding it.
		if(BackButtonChecker.IsBackButtonClick(true) && this.gameObject.activeSelf == true)
		{
			OnBackButtonClick();
		}		
	}	
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static GameObject CreateUI()
	{
		GameObject prefab = Resources.Load("UIPrefabs/WeaponInfoLayer", typeof(GameObject)) as GameObject;
        GameObject ui = GameObject.Instantiate(prefab) as GameObject;
		// Setting the parent keeps the world position, so the local position changes. The next
		// step copies the prefab's local position to put the popup back in its designed spot under
		// the anchor.
		ui.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		
		ui.transform.localPosition = prefab.transform.localPosition;
		
		// Returned inactive so that nothing shows until a Show overload fills it in.
		ui.SetActive(false);
		return ui;
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	void OnBackButtonClick()
	{
		Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Opens the popup for a weapon seen from a character's slot. The character UID and slot are
	/// needed to equip into that slot.
	/// </summary>
	public void Show(int charUID, int slot, int weaponUID, MS_WeaponInfoDelegate callback)
	{
		this.gameObject.SetActive(true);
		this.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.5f);
		
		RefreshCallback = callback;
		CharUID = charUID;
		Slot = slot;
		SetInfo(weaponUID);		
	}
	
	/// <summary>
	/// Opens the popup without a character. Equip stays hidden, and sell appears if the weapon is
	/// not equipped.
	/// </summary>
	public void Show(int weaponUID, MS_WeaponInfoDelegate callback)
	{
		this.gameObject.SetActive(true);
		this.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.5f);
		
		RefreshCallback = callback;
		CharUID = 0;
		Slot = 0;
		SetInfo(weaponUID);						
	}
	
	IEnumerator waitScale(int weaponUID)
	{
		while(!this.gameObject.GetComponent<UIFadeInOut>().IsScaleEnd())
		{
			yield return null;
		}
		SetInfo(weaponUID);
	}
	
	/// <summary>
	/// Re-enters SetInfo with a new context without replaying the scale effect. The equip coroutine
	/// uses it after a success to redraw.
	/// </summary>
	public void SetInfo(int charUID, int slot, int weaponUID, MS_WeaponInfoDelegate callback)
	{
		RefreshCallback = callback;
		CharUID = charUID;
		Slot = slot;
		SetInfo(weaponUID);		
	}	
	
	void SetInfo(int weaponUID)
	{
		MS_WeaponData weapon = AS_GlobalData.Instance.GetWeaponData(weaponUID);

		// An unknown UID leaves the popup showing whatever it showed before.
		if(weapon == null)
		{
			return;
		}
			
		// Character data is fetched only when a character is given, because the condition
		// colouring and the equip checks depend on it.
		if(CharUID > 0)
		{
			CharData = AS_GlobalData.Instance.FindCharByUID(CharUID);
			if(CharData != null)
			{
				CharDefine = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);
			}
		}
		Weapon = weapon;
		// Stores the definition on the shared weapon data as well as in this popup.
		Weapon.weaponDefine = WeaponDefine = MS_WeaponTable.Instance().Find(Weapon.ID);
		
		bool isActive = false;
		if(WeaponDefine != null)
		{
			WeaponLevelDefine = MS_WeaponLevelTable.Instance().Find(WeaponDefine.grade);
			
			if(CharData != null)
			{
				isActive = WeaponDefine.condition.isActive(CharData);
			}
		}
				
		// Equip needs a character context, a free weapon, and a character that meets the weapon's
		// condition. Unequip is shown for any equipped weapon. Sell is shown only for an
		// unequipped weapon opened without a character.
		EquipButton.SetActive(isActive && CharUID != 0 && weapon.equipCharUID == 0);		
		UnEquipButton.SetActive(weapon.equipCharUID != 0);
		SellButton.SetActive(CharUID == 0 && weapon.equipCharUID == 0);
					
		Dummy.SetInfo(Weapon, null, null);
		Dummy.ShowRare();
		WeaponName.text = ST.s(ST.WEAPON + weapon.ID);

		Des = "\n\n" + StringCommand.LimitMultiLine(ST.s(ST.WEAPON_DESC + Weapon.ID), 14);
		
		SetStatByLevel(weapon.level);
		
		// The scroll length is the text's offset plus its line count times font size, character
		// size and line spacing, scaled down by 10000, plus a margin. The length therefore grows
		// with the text SetStatByLevel just produced.
		scrollArea.ContentLength = Mathf.Abs(DummyText.transform.localPosition.y) + StringCommand.GetLine(DummyText.text)*DummyText.fontSize*DummyText.characterSize*DummyText.lineSpacing/1000.0f/10.0f + 0.1f;
	}
	
	void valiButton()
	{
		
	}
	
	/// <summary>
	/// Picks one of four upgrade-panel states. A target above smeltingLevel + 1 shows the
	/// smelting-level notice. A target above the current level shows the cost. A weapon at or
	/// beyond the last price entry shows level-full. Otherwise the panel appears without a button.
	/// After that the method rebuilds the whole stat text.
	/// </summary>
	void SetStatByLevel(int level)
	{
		TargetLevel = level;
		// Without a definition the method returns before rebuilding the text, so the text from the
		// previous weapon remains.
		if(WeaponDefine == null)
		{
			UpgradeLayer.SetActive(false);
			LevelFull.SetActive(false);
			return;
		}		
		
		if(WeaponLevelDefine != null)
		{
			if(TargetLevel > AS_GlobalData.Instance.playerData.smeltingLevel + 1)
			{
				SetButton(true, false, true);
			}
			else if(TargetLevel > Weapon.level)
			{
				SetButton(true, true, false);
				
				bool interactable = true;
				int price = 0;
				// The cost adds up the price entries from the current level up to the target. For
				// example, level 2, target 4 and prices [100,200,300,400,500] give 300+400 = 700.
				for(int i = Weapon.level; i < TargetLevel && i < WeaponLevelDefine.priceList.Count; i++)
				{
					price += WeaponLevelDefine.priceList[i];
				}
				UpgradePrice.text = price.ToString("#,#0");
				if(AS_GlobalData.Instance.playerData.playerMoney < price)
				{
					interactable = false;
				}
				UpgradePrice.color = (AS_GlobalData.Instance.playerData.playerMoney >= price) ? Color.white : Color.red;
				
				int id = 0;
				int count = 0;
				// Counts are added over every level in the range that needs an item, and id ends
				// up as the last non-zero id. NextLevelButtonClick stops the range where the id
				// changes, so the range normally involves a single item kind.
				for(int i = Weapon.level; i < TargetLevel && i < WeaponLevelDefine.itemList.Count; i++)
				{
					if(WeaponLevelDefine.itemList[i].id != 0)
					{
						id = WeaponLevelDefine.itemList[i].id;
						count += WeaponLevelDefine.itemList[i].count;
					}
				}

				UpgradeItem.SetTicketIcon(id);
				int having = 0;
				if(id > 0)
				{
					having = AS_GlobalData.Instance.GetExGachaTicketData(id).count;
				}
				UpgradeItemName.text = (id != 0) ? ST.s(ST.EXTICKET + id) +" x"+count + " (" + having + ")" : string.Empty;
				if(id > 0)
				{
					AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(id);
					if(data.itemID == 0 || data.count < count)
					{
						interactable = false;
					}
					UpgradeItemName.color = (data.itemID != 0 && data.count >= count) ? Color.white : Color.red;
				}
				
				// The button stays visible when money or items are short, but its collider is
				// turned off so that it cannot be clicked.
				UpgradeButton.GetComponent<BoxCollider>().enabled = interactable;
			}
			else if(TargetLevel >= WeaponLevelDefine.priceList.Count)
			{
				SetButton(false, true, false);
			}	
			else
			{
				SetButton(true, false, false);
			}
		}
		else
		{
			SetButton(false, true, false);
		}
		
		DummyText.text = string.Empty;
		
		// The text ids come from this component's start id plus fixed offsets, so the same popup
		// can draw on different string ranges.
		int startID = base.GetComponent<UITextMeshClass>().GetStartID();
		
		string condition = CreateCondition(WeaponDefine.condition);
		if(!string.IsNullOrEmpty(condition))
		{
			DummyText.text += StringCommand.LimitMultiLine(string.Format(ST.s(startID + 88), condition), 20) + "\n";
		}
		DummyText.text += "\n";
		// Level 0 is shown as "-".
		DummyText.text += ST.s(startID + 78) + (level > 0 ? level.ToString() : "-") + "\n";
		DummyText.text += "\n";
		
		// The multiplier grows linearly with level. For example, an upgrade factor of 0.1 at level
		// 3 gives 1.3.
		float upgrade = 1 + WeaponDefine.upgrade * level;
		for(int i=0; i < Weapon.stat.Count; i++)
		{
			string stat = CreateStat(Weapon.stat[i], WeaponDefine.baseStat, upgrade) + "\n";
			if(!string.IsNullOrEmpty(stat))
			{
				DummyText.text += stat;
				string stat_cond = CreateCondition(Weapon.stat[i], WeaponDefine.baseStat);
				if(!string.IsNullOrEmpty(stat_cond))
				{
					DummyText.text += StringCommand.LimitMultiLine(stat_cond, 20) + "\n\n";
				}
			}
		}
		
		if(Weapon.addStat.Count > 0)
		{
			DummyText.text += "\n";
		}
		// Only the first addStatCount extra stats from the definition are listed, even if the
		// weapon holds more.
		for(int i=0; i < Weapon.addStat.Count && i < WeaponDefine.addStatCount; i++)
		{
			string stat = CreateStat(Weapon.addStat[i], WeaponDefine.addStatPool, upgrade) + "\n";
			if(!string.IsNullOrEmpty(stat))
			{
				DummyText.text += stat;
				string stat_cond = CreateCondition(Weapon.addStat[i], WeaponDefine.addStatPool) + "\n";
				if(!string.IsNullOrEmpty(stat_cond))
				{
					DummyText.text += StringCommand.LimitMultiLine(stat_cond, 20) + "\n\n";
				}
			}
		}
		
		DummyText.text += "\n";
		
		// The weapon's own first ability is listed before any ability that comes from a stat. Its
		// title and its description are looked up at two different offsets from the same ability
		// id.
		if(WeaponDefine.abilityList.Count > 0)
		{
			DummyText.text += "[" + ST.s(WeaponDefine.abilityList[0] + 1700000) + "]\n";
			DummyText.text += StringCommand.LimitMultiLine(ST.s(WeaponDefine.abilityList[0] + 1800000), 20) + "\n\n";
		}
		
		// A second pass over the same stats lists the abilities they grant, each with its
		// condition below it.
		for(int i=0; i < Weapon.stat.Count; i++)
		{
			int ability = CreateAbility(Weapon.stat[i], WeaponDefine.baseStat, upgrade);
			if(ability > 0)
			{
				DummyText.text += "[" + ST.s(ability + 1700000) + "]\n";
				DummyText.text += StringCommand.LimitMultiLine(ST.s(ability + 1800000), 20) + "\n";
				string stat_cond = CreateCondition(Weapon.stat[i], WeaponDefine.baseStat);
				if(!string.IsNullOrEmpty(stat_cond))
				{
					DummyText.text += StringCommand.LimitMultiLine(stat_cond, 20) + "\n";
				}
				DummyText.text += "\n";
			}
		}
		
		DummyText.text += "\n";
		for(int i=0; i < Weapon.addStat.Count && i < WeaponDefine.addStatCount; i++)
		{
			int ability = CreateAbility(Weapon.addStat[i], WeaponDefine.addStatPool, upgrade);
			if(ability > 0)
			{
				DummyText.text += "[" + ST.s(ability + 1700000) + "]\n";
				DummyText.text += StringCommand.LimitMultiLine(ST.s(ability + 1800000), 20) + "\n";
				string stat_cond = CreateCondition(Weapon.addStat[i], WeaponDefine.addStatPool) + "\n";
				if(!string.IsNullOrEmpty(stat_cond))
				{
					DummyText.text += StringCommand.LimitMultiLine(stat_cond, 20) + "\n";
				}
				DummyText.text += "\n";
			}
		}
		
		DummyText.text += "\n";
		DummyText.text += Des;
	}
	
	/// <summary>
	/// LevelFull is the inverse of the upgrade layer. CanUpgrade shows only when neither the button
	/// nor the smelting notice is shown.
	/// </summary>
	void SetButton(bool upgrade, bool button, bool smelting)
	{
		UpgradeLayer.SetActive(upgrade);
		UpgradeButton.SetActive(button);
		LevelFull.SetActive(!upgrade);
		CanUpgrade.SetActive(!smelting && !button);
		SmeltingLevel.SetActive(smelting);
	}
	
	string CreateStat(MS_WeaponStatData weaponStat, Dictionary<int,MS_WeaponStatDefine> pool, float upgrade)
	{
		MS_WeaponStatDefine define;
		if(pool.TryGetValue(weaponStat.ID, out define))
		{
			if(define.type != 0)
			{
				int startID = base.GetComponent<UITextMeshClass>().GetStartID();
				// The value is interpolated by rate percent between stat and statMax, then scaled
				// by the level multiplier. For example, stat 10, statMax 30, rate 50 and
				// multiplier 1.3 give (int)(10+20*0.5) = 20, then (int)(1.3*20) = 26, which
				// displays as "+26".
				int amount = (int)(define.stat + (define.statMax - define.stat)*weaponStat.rate/100.0f);
				amount = (int)(upgrade * amount);
				return ST.s(startID + 79 + (int)define.type) + amount.ToString("+#");					
			}
			else
			{
				return string.Empty;
			}
		}
		else
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Returns the first ability id of the stat's definition, or 0 when the stat is unknown or has
	/// no ability.
	/// </summary>
	int CreateAbility(MS_WeaponStatData weaponStat, Dictionary<int,MS_WeaponStatDefine> pool, float upgrade)
	{
		MS_WeaponStatDefine define;
		if(pool.TryGetValue(weaponStat.ID, out define))
		{
			if(define.abilityList.Count > 0)
			{
				return define.abilityList[0];
			}
			else
			{
				return 0;
			}			
		}
		else
		{
			return 0;
		}		
	}	
	
	/// <summary>
	/// Wraps the stat's condition in a formatted sentence in parentheses. It returns an empty
	/// string when the stat is unknown or has no condition.
	/// </summary>
	string CreateCondition(MS_WeaponStatData weaponStat, Dictionary<int,MS_WeaponStatDefine> pool)
	{
		MS_WeaponStatDefine define;
		if(pool.TryGetValue(weaponStat.ID, out define))
		{
			string condStr = CreateCondition(define.condition);
			if(!string.IsNullOrEmpty(condStr))
			{				
				int startID = base.GetComponent<UITextMeshClass>().GetStartID();
				
				return "( " + string.Format(ST.s(startID + 86), condStr) + " )";
			}
			else
			{
				return string.Empty;
			}
		}
		else
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Joins the requirements with ", ". When a character is known, each requirement it fails is
	/// wrapped in a red colour tag. For example, unitLevel 30 with a level-25 character gives a red
	/// "Lv.30". Without a character, nothing is coloured.
	/// </summary>
	string CreateCondition(MS_WeaponCondition condition)
	{
		if(condition == null)
		{
			return string.Empty;
		}
		
		string result = string.Empty;
		if(condition.unitChar.Count > 0)
		{
			// Only the first allowed character's name is shown, but the red check accepts any
			// character in the list.
			if(CharData != null && condition.unitChar.IndexOf(CharData.ID) < 0)
			{
				result += "<color=#FF0606FF>" + ST.s(ST.CHAR_NAME + condition.unitChar[0]) + "</color>";
			}
			else
			{
				result += ST.s(ST.CHAR_NAME + condition.unitChar[0]);
			}
		}
		if(condition.unitLevel > 0)
		{
			if(!string.IsNullOrEmpty(result))
			{
				result += ", ";
			}
			if(CharData != null && CharData.level < condition.unitLevel)
			{
				result += "<color=#FF0606FF>Lv." + condition.unitLevel + "</color>";
			}
			else
			{
				result += "Lv." + condition.unitLevel;
			}
		}
		if(condition.unitType != AS_UnitType.None)
		{
			if(!string.IsNullOrEmpty(result))
			{
				result += ", ";
			}
			if(CharDefine != null && CharDefine.type1 != condition.unitType)
			{
				result += "<color=#FF0606FF>" + ST.sys(105 + (int)condition.unitType) + "</color>";
			}
			else
			{
				result += ST.sys(105 + (int)condition.unitType);
			}
		}
		if(condition.unitRace > 0)
		{
			if(!string.IsNullOrEmpty(result))
			{
				result += ", ";
			}
			// The race requirement passes if either of the character's two races matches.
			if(CharDefine != null && CharDefine.race != condition.unitRace && CharDefine.race2 != condition.unitRace)
			{
				result += "<color=#FF0606FF>" + ST.s(condition.unitRace + 1400000) + "</color>";
			}
			else
			{
				result += ST.s(condition.unitRace + 1400000);
			}
		}
		if(condition.unitElement != AS_Element.None)
		{
			if(!string.IsNullOrEmpty(result))
			{
				result += ", ";
			}
			if(CharDefine != null && CharDefine.element1 != condition.unitElement)
			{
				result += "<color=#FF0606FF>" + ST.sys(340 + (int)condition.unitElement) + "</color>";
			}
			else
			{
				result += ST.sys(340 + (int)condition.unitElement);
			}
		}
		
		return result;
	}
	
	void EquipButtonClick()
	{
		if(CharUID != 0 && CharData != null)
		{
			// Refuses to equip when another slot of this character already holds a different
			// weapon with the same definition ID.
			for(int i=0; i < CharData.weaponSlot.Length; i++)
			{
				int uid = CharData.weaponSlot[i];
				if(uid > 0 && uid != Weapon.UID)
				{
					MS_WeaponData equipedWeapon = AS_GlobalData.Instance.GetWeaponData(uid);
					if(equipedWeapon != null && equipedWeapon.ID == Weapon.ID)
					{
						int startID = base.GetComponent<UITextMeshClass>().GetStartID();
						AS_MessageClass.Show(ST.s(startID + 97));
						return;
					}
				}
			}
		}
		
		AS_Client.NewSeqNo();
	    AS_ConnectingMsgClass.Show();
		
		ClientCharSetWeapon();		
	}
	
	void ClientCharSetWeapon()
	{
		StartCoroutine(SendClientCharSetWeapon());
	}	
	
	IEnumerator SendClientCharSetWeapon()
	{
		MS_ClientCharSetWeapon command = new MS_ClientCharSetWeapon();
		
		int slotOldUID = 0;
		// An equipped weapon is unequipped from the slot where it sits, by sending UID 0 for that
		// index. Otherwise the weapon goes into the chosen slot, and the slot's previous weapon is
		// remembered so that it can be refreshed too.
		if(Weapon.equipCharUID != 0)
		{	
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(Weapon.equipCharUID);
			int i=0;
			for(i=0; i < charData.weaponSlot.Length; i++)
			{
				if(charData.weaponSlot[i] == Weapon.UID)
				{
					break;
				}
			}
			// Only slot indexes below 4 are sent. Otherwise the coroutine ends without sending.
			if(i < 4)
			{
				command.Execute(Weapon.equipCharUID, i, 0);
			}
			else
			{
				yield break;
			}
		}
		else
		{
			if(CharData != null)
			{
				if(CharData.weaponSlot[Slot] != 0)
				{
					slotOldUID = CharData.weaponSlot[Slot];
				}
			}
			command.Execute(CharUID, Slot, Weapon.UID);
		}
		
		while(true)
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				// On timeout, the reconnect dialog is given the starter method, so a retry builds
				// and sends a new command.
				AS_ConnectingMsgClass.ReConnecting(ClientCharSetWeapon, null);
				yield break;
			}			
			if(command.CheckReply())
			{
				break;
			}
		}
		
		AS_ConnectingMsgClass.hide();	
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCharSetWeapon, null);
			yield break;
		}
				
		if(command.result)
		{
			if(RefreshCallback != null)
			{
				// Both the moved weapon and the weapon it replaced are refreshed so that the
				// caller's lists show both changes.
				RefreshCallback(Weapon.UID);
				if(slotOldUID > 0)
				{
					RefreshCallback(slotOldUID);
				}
			}
			
			SetInfo(CharUID, Slot, Weapon.UID, RefreshCallback);
		}
		else
		{
			AS_Log.Error("MS_ClientCharSetWeapon Fail");
		}
	}
	
	/// <summary>
	/// The confirmation text lists the sell money and the item reward, each only when it is
	/// positive.
	/// </summary>
	void SellButtonClick()
	{
		int startID = base.GetComponent<UITextMeshClass>().GetStartID();
		string prompt = "\n";
		
		if(WeaponDefine.sellPrice > 0)
		{
			prompt += "\n" + string.Format(ST.s(startID + 94),WeaponDefine.sellPrice);
		}
		if(WeaponDefine.sellItemID > 0)
		{
			prompt += "\n" + ST.s(ST.EXTICKET + WeaponDefine.sellItemID) + " x" + WeaponDefine.sellItemCount;
		}
		
		string confirm = ST.s(startID + 99) + prompt;
		AS_MessageDialogClass.Show(confirm, ConfirmSellButton, null, false);		
	}
	
	void ConfirmSellButton()
	{
		AS_Client.NewSeqNo();
	    AS_ConnectingMsgClass.Show();
		
		ClientCharSellWeapon();
	}
	
	void ClientCharSellWeapon()
	{
		StartCoroutine(SendClientCharSellWeapon());
	}	
	
	IEnumerator SendClientCharSellWeapon()
	{
		MS_ClientSellWeapon command = new MS_ClientSellWeapon();
		command.Execute(Weapon.UID);
		
		AS_ConnectingMsgClass.hide();

		while(true)
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientCharSellWeapon, null);
				yield break;
			}			
			if(command.CheckReply())
			{
				break;
			}
		}
		
		AS_ConnectingMsgClass.hide();		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCharSellWeapon, null);
			yield break;
		}
		
		if(command.result)
		{
			if(RefreshCallback != null)
			{
				RefreshCallback(Weapon.UID);
			}
			
			MS_WeaponDefine define = MS_WeaponTable.Instance().Find(Weapon.ID);
			if(define != null)
			{
				// The reward dialog is built from the definition's sell values and is not read
				// from the reply.
				AS_Gift gift = new AS_Gift();
				gift.money = define.sellPrice;
				if(define.sellItemID > 0)
				{
					gift.exTicketID = define.sellItemID;
					gift.exTicketCount = define.sellItemCount;
				}
				AS_PresentDialogClass.Show(gift);
			}
			// A sold weapon no longer exists, so the popup closes instead of redrawing.
			Destroy(this.gameObject);
		}
		else
		{
			AS_Log.Error("MS_ClientSellWeapon Fail");
			AS_MessageClass.Show(command.promptMsg);
		}
	}
	
	/// <summary>
	/// Steps the preview down one level, but not below the weapon's current level.
	/// </summary>
	void BackLevelButtonClick()
	{
		TargetLevel --;
		if(TargetLevel < Weapon.level)
		{
			TargetLevel = Weapon.level;
		}
		SetStatByLevel(TargetLevel);
	}
	
	void NextLevelButtonClick()
	{
		TargetLevel ++;
		if(TargetLevel > WeaponLevelDefine.priceList.Count)
		{
			TargetLevel = WeaponLevelDefine.priceList.Count;
		}
		
		int id = 0;
		// Shortens the preview so that the levels it covers need only one item kind. For example,
		// level 0, item ids [5,5,7] and target 3 stop at i = 2, so TargetLevel becomes 2.
		for(int i = Weapon.level; i < TargetLevel && i < WeaponLevelDefine.itemList.Count; i++)
		{
			if(WeaponLevelDefine.itemList[i].id != 0)
			{
				if(id == 0)
				{
					id = WeaponLevelDefine.itemList[i].id;
				}
				else if(id != WeaponLevelDefine.itemList[i].id)
				{
					TargetLevel = i;
					break;
				}
			}
		}
		SetStatByLevel(TargetLevel);
	}
	
	void UpgreadeButtonClick()
	{
		AS_Client.NewSeqNo();
	    AS_ConnectingMsgClass.Show();
		
		ClientWeaponLevelUp();		
	}
	
	void ClientWeaponLevelUp()
	{
		StartCoroutine(SendClientWeaponLevelUp());
	}

	IEnumerator SendClientWeaponLevelUp()
	{
		MS_ClientWeaponLevelUp command = new MS_ClientWeaponLevelUp();
		// The target level is sent, so one request can raise the weapon several levels.
		command.Execute(Weapon.UID, TargetLevel);
		
		AS_ConnectingMsgClass.hide();
		
		while(true)
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientWeaponLevelUp, null);
				yield break;
			}			
			if(command.CheckReply())
			{
				break;
			}
		}
		
		AS_ConnectingMsgClass.hide();	
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientWeaponLevelUp, null);
			yield break;
		}
		
		if(command.result)
		{
			AS_Log.Log("MS_ClientWeaponLevelUp OK");
			
			if(RefreshCallback != null)
			{
				RefreshCallback(Weapon.UID);
			}
			// Redrawing at the weapon's stored level also resets TargetLevel to that level.
			SetStatByLevel(Weapon.level);
			
			int startID = base.GetComponent<UITextMeshClass>().GetStartID();
			AS_MessageClass.Show(ST.s(startID + 98));
		}
		else
		{
			AS_Log.Error("MS_ClientWeaponLevelUp Fail");
		}
	}
}
