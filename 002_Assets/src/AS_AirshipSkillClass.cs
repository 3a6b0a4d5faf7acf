/*
 * Fills a skill button with the skill's icon, name, element badge and level, and opens the
 * upgrade, info and captain-list dialogs for that skill. The level comes from the player's stored
 * experience for the skill id, mapped through AS_AirShipDefine. Refrech repeats that lookup after
 * an upgrade and also updates the main airship screen.
 */
using UnityEngine;

public class AS_AirshipSkillButtonClass : MonoBehaviour 
{
	public GameObject MemberButton;
	public MS_SlotIconClass SkillIcon;
	public tk2dSprite Element;
	public TextMesh SkillName;
	public TextMesh SkillNameShd;
	public tk2dTextMesh TextLevel;


	GameObject MainObject;
	AS_AirShipSkillDefine SkillDefine;

	int LevelIndex;

	void OnDestroy()
	{
		SkillDefine = null;
	}

	public void SetInfo(AS_AirShipSkillDefine def, bool showGroup, GameObject mainObject)
	{
		MainObject = mainObject;
		SkillDefine = def;

		// Info
		MemberButton.SetActive(def.slot == 4);
		SkillIcon.SetItemIcon(def.icon, 0);
		string temp = StringCommand.LimitMultiLine (ST.s (4000000 + def.id), 14);
		SkillNameShd.text = temp;
		SkillName.text = temp;
		
		// An element of 0 means the skill has no element: only positive values index ElementKey,
		// and the next line hides the badge for 0.
		if (def.element > 0)
			Element.SetSprite(AS_Define.ElementKey[def.element]);
		
		Element.gameObject.SetActive(def.element > 0);

		int exp = 0;
		// TryGetValue leaves exp at 0 when the skill has no entry, so such a skill gets the level
		// index for 0 experience.
		AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(def.id, out exp);
		LevelIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(exp);

		// LevelIndex is zero-based, so index 0 displays "LV 1".
		TextLevel.text = "LV " + (LevelIndex + 1);
	}

	void SkillLevelUpButtonClick()
	{
		AS_AirshipSkillUpgradeDlgClass.CreateUI();
		// Refrech is passed to the dialog as its callback argument.
		AS_AirshipSkillUpgradeDlgClass.instance.Show(SkillDefine.id, SkillDefine.icon, Refrech);
	}
	
	/// <summary>
	/// Recomputes the level as SetInfo does, but also shows the number of levels: index 2 with five
	/// rate entries shows "LV 3 / 5". It then asks the main airship screen, if one is open, to
	/// refresh its counts.
	/// </summary>
	public void Refrech()
	{
		int exp = 0;
		AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(SkillDefine.id, out exp);
		LevelIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(exp);

		TextLevel.text = "LV " + (LevelIndex + 1) + " / " + SkillDefine.rate.Count;
		
		if (AS_AirshipClass.instance != null)
			AS_AirshipClass.instance.RefeshCount();
	}
	
	void SkillInfoButtonClick()
	{
		AS_AirshipSkillInfoClass.CreateUI();
		AS_AirshipSkillInfoClass.instance.Show(SkillDefine, null);
	}

	void MemberButtonClick()
	{
		AS_AirshipSkillCaptainListClass.CreateUI();
		AS_AirshipSkillCaptainListClass.instance.Show(SkillDefine.id);
	}
}
