/*
 * Drives a popup that shows one battle character's details. Start caches the child objects, shows
 * the basic-parameters page and then deactivates the popup until Show is called. SetCharInfo fills
 * the popup in one pass. It copies the face, HP and SP straight from the character's button. It
 * builds the attack/defense/hel numbers, status icons, skill area grids and ability lines from the
 * battle character's data. The two pages are switched by toggling basicParams and statusDetails.
 * The page buttons and the value/percentage texts are then re-derived from which page is active.
 * Status icon objects are pooled in statusIconStore and reused across calls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Holoville.HOTween;

public class AS_DetailCharInfo : MonoBehaviour
{
	/// <summary>
	/// Layout values for the status icon grid: 8 icons per row, 55 units apart. Rows use a 78-unit
	/// pitch with a -10 offset in three-row mode, and a tighter 59-unit pitch in four-row mode.
	/// </summary>
	private const int statusIconWidth = 55;
	private const int statusIconPerLine = 8;
	private const int statusIconHeight3L = 78;
	private const int statusIconHeight4L = 59;
	private const int statusIconYOffset3L = -10;
	private const int statusIconIdealMaxCnt = 32;
	/// <summary>
	/// Local width of the HP bar at scale 1; CloneHpInfo uses it to place the barrier frame at the
	/// bar's end.
	/// </summary>
	private const float hpBarSize = 250.0F;

	private GameObject basicParams;
	private GameObject statusDetails;
	private UIFadeInOut fader;

	/// <summary>
	/// Local Y of the DesAbility/SpriteBL corner, read once in Start before SetAbilityHint moves
	/// it. Each call computes from this value, so offsets do not pile up.
	/// </summary>
	private float abilitySpriteBottomY;

	private GameObject statusIconZone;
	private GameObject statusIconBase;
	private GameObject threeSizeGroup;

	private tk2dTextMesh atkVal;
	private tk2dTextMesh defVal;
	private tk2dTextMesh helVal;

	private tk2dTextMesh atkPercent;
	private tk2dTextMesh defPercent;
	private tk2dTextMesh helPercent;

	private static readonly Color buffTextColor = new Color(0.5f, 1.0f, 0.5f);
	private static readonly Color debuffTextColor = new Color(5.0f/255, 136.0f/255, 1.0f);
	private static readonly Color normalTextColor = new Color(1.0f, 1.0f, 1.0f);

	private static readonly Color aliveColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private static readonly Color deadColor = new Color(1.0f, 1.0f, 1.0f, 0.4f);

	/// <summary>
	/// Pool of instantiated status icons, indexed by display order; entries are hidden, not
	/// destroyed, between characters.
	/// </summary>
	private List<GameObject> statusIconStore = new List<GameObject>(statusIconIdealMaxCnt);
	/// <summary>
	/// Every collider SetClickable toggles: close triggers, character prev/next and both page
	/// buttons.
	/// </summary>
	private List<Collider> clickableColliders = new List<Collider>();

	/// <summary>
	/// Looks up and caches the child objects by fixed hierarchy paths. Every other method uses
	/// these fields, so this must run (via Start) before Show or SetCharInfo.
	/// </summary>
	private void InitUnityObjMemebers()
	{
		basicParams = transform.Find("CharBasicInfo/BasicParams").gameObject;
		statusDetails = transform.Find("CharBasicInfo/StatusDetails").gameObject;

		statusIconZone = statusDetails.transform.Find("StatusIconZone").gameObject;
		statusIconBase = statusDetails.transform.Find("Dummy/StatusIconBase").gameObject;

		atkVal = transform.Find("CharBasicInfo/ThreeSize/ValueText/Atk").GetComponent<tk2dTextMesh>();
		defVal = transform.Find("CharBasicInfo/ThreeSize/ValueText/Def").GetComponent<tk2dTextMesh>();
		helVal = transform.Find("CharBasicInfo/ThreeSize/ValueText/Hel").GetComponent<tk2dTextMesh>();

		atkPercent = transform.Find("CharBasicInfo/ThreeSize/PercentageText/Atk").GetComponent<tk2dTextMesh>();
		defPercent = transform.Find("CharBasicInfo/ThreeSize/PercentageText/Def").GetComponent<tk2dTextMesh>();
		helPercent = transform.Find("CharBasicInfo/ThreeSize/PercentageText/Hel").GetComponent<tk2dTextMesh>();

		fader = GetComponent<UIFadeInOut>();

		clickableColliders.Add(transform.Find("CloseTrigger/FullScrButton").GetComponent<Collider>());
		clickableColliders.Add(transform.Find("CloseTrigger/CloseButton").GetComponent<Collider>());

		clickableColliders.Add(transform.Find("CharSelect/Prev").GetComponent<Collider>());
		clickableColliders.Add(transform.Find("CharSelect/Next").GetComponent<Collider>());

		clickableColliders.Add(transform.Find("CharBasicInfo/PageButton/ToBasicParams").GetComponent<Collider>());
		clickableColliders.Add(transform.Find("CharBasicInfo/PageButton/ToStatusDetails").GetComponent<Collider>());
	}

	/// <summary>
	/// Assigns sprites from the given collection to the skill hint's area and skill icons through
	/// AS_EditorSetSprite.
	/// </summary>
	public void LoadBattleMainTextSpriteCollection(tk2dSpriteCollectionData data)
	{
		AS_EditorSetSprite.SetSprite(transform, "SkillHint/AreaIcon", data);
		AS_EditorSetSprite.SetSprite(transform, "SkillHint/SkillIcon", data);
	}

	/// <summary>
	/// Sets the attack, defense and hel label sprites to the named entries of the given collection.
	/// </summary>
	public void LoadCharStatusTextSprite(tk2dSpriteCollectionData data)
	{
		AS_EditorSetSprite.SetSprite(transform, "CharBasicInfo/ThreeSize/AtkZone/AtkLabel", data, "text_atk");
		AS_EditorSetSprite.SetSprite(transform, "CharBasicInfo/ThreeSize/DefZone/DefLabel", data, "text_def");
		AS_EditorSetSprite.SetSprite(transform, "CharBasicInfo/ThreeSize/HelZone/HelLabel", data, "text_hel");
	}

	void Start()
	{
		InitUnityObjMemebers();
		// Taken before any ability layout change, so it is the unmoved baseline.
		abilitySpriteBottomY = transform.Find("DesAbility/SpriteBL").transform.localPosition.y;
		basicParams.SetActive(true);
		statusDetails.SetActive(false);
		SwitchBasicInfoPageButtons();
		SwitchThreeSizeDisplayContent();
		// The popup starts hidden; Show activates it.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Destroys every pooled status icon and empties the pool. The next SetStatusIcons instantiates
	/// fresh copies of statusIconBase.
	/// </summary>
	public void ClearDynamicObjects()
	{
		for (int i = 0; i < statusIconStore.Count; i++)
		{
			if (statusIconStore[i] != null)
				GameObject.Destroy(statusIconStore[i]);
			statusIconStore[i] = null;
		}
		statusIconStore.Clear();
	}

	public void Show()
	{
		// Only an inactive popup is reset and opened. Calling Show while it is open keeps the
		// current page and does not restart the scale effect.
		if (!gameObject.activeSelf)
		{
			basicParams.SetActive(true);
			statusDetails.SetActive(false);
			SwitchBasicInfoPageButtons();
			SwitchThreeSizeDisplayContent();
			EnableFullSreenMask(true);
			gameObject.SetActive(true);
			fader.ScaleEffect(0.2f, 1.1f, 8.0f, false);
		}
	}

	/// <summary>
	/// Turns off the full-screen overlay and plays the fader's hide effect; colliders are left as
	/// they are.
	/// </summary>
	public void Hide()
	{
		EnableFullSreenMask(false);
		fader.ScaleHideEffect(false);
	}

	public void OnClickCloseInfoPageButton()
	{
		// Colliders are disabled before hiding so the close, prev/next and page buttons stop
		// taking clicks. Show does not re-enable them; SetClickable(true) must be called for them
		// to work again.
		SetClickable(false);
		Hide();
	}

	/// <summary>
	/// Switches to the status details page, then updates the page buttons and the value/percentage
	/// text to match.
	/// </summary>
	public void OnClickShowStatusDetails()
	{
		basicParams.SetActive(false);
		statusDetails.SetActive(true);
		SwitchBasicInfoPageButtons();
		SwitchThreeSizeDisplayContent();
	}

	public void OnClickShowBasicParamas()
	{
		basicParams.SetActive(true);
		statusDetails.SetActive(false);
		SwitchBasicInfoPageButtons();
		SwitchThreeSizeDisplayContent();
	}

	/// <summary>
	/// Each page button is shown only while its own page is hidden, so exactly one leads to the
	/// other page.
	/// </summary>
	private void SwitchBasicInfoPageButtons()
	{
		transform.Find("CharBasicInfo/PageButton/ToBasicParams").gameObject.SetActive(!basicParams.activeSelf);
		transform.Find("CharBasicInfo/PageButton/ToStatusDetails").gameObject.SetActive(!statusDetails.activeSelf);
	}

	/// <summary>
	/// Absolute values show on the basic page and growth percentages on the details page.
	/// </summary>
	private void SwitchThreeSizeDisplayContent()
	{
		transform.Find("CharBasicInfo/ThreeSize/ValueText").gameObject.SetActive(basicParams.activeSelf);
		transform.Find("CharBasicInfo/ThreeSize/PercentageText").gameObject.SetActive(statusDetails.activeSelf);
	}

	public void SetClickable(bool isClickable)
	{
		foreach (Collider c in clickableColliders)
			c.enabled = isClickable;
	}

	private void EnableFullSreenMask(bool isEnable)
	{
		transform.Find("CloseTrigger/FullScrButton/FullBGOverlay").gameObject.SetActive(isEnable);
	}

	/// <summary>
	/// Fills every section for one character. charButton must have the child paths the Clone
	/// methods read (CharFace, GameObject/HP color, GameObject/TextHP and so on), because HP, SP
	/// and face come from it rather than from targetChar.
	/// </summary>
	public void SetCharInfo(AS_BattleCharacterClass targetChar, GameObject charButton)
	{
		CloneCharFace(targetChar, charButton);
		CloneBiography(targetChar);
		CloneHpInfo(charButton);
		CloneSpInfo(charButton);
		SetThreeSize(targetChar);
		SetStatusIcons(targetChar);
		SetSkillHint(targetChar);
		SetAbilityHint(targetChar);
	}

	/// <summary>
	/// Reuses the button's face sprite collection and sprite id. A character that is not alive is
	/// drawn at 0.4 alpha with a dead or down icon chosen by its downType.
	/// </summary>
	private void CloneCharFace(AS_BattleCharacterClass srcChar, GameObject charButton)
	{
		tk2dClippedSprite charFace = transform.Find("CharBasicInfo/CharFace").GetComponent<tk2dClippedSprite>();
		GameObject srcCharFace = charButton.transform.Find("CharFace").gameObject;
		tk2dSpriteFromTextureTest srcSpriteData = srcCharFace.GetComponent<tk2dSpriteFromTextureTest>();
		tk2dClippedSprite srcCharFaceSprite = srcCharFace.GetComponent<tk2dClippedSprite>();
		charFace.SetSprite(srcSpriteData.spriteCollection, srcCharFaceSprite.spriteId);

		GameObject deadIcon = transform.Find("CharBasicInfo/CharFace/DeadIcon").gameObject;
		if (srcChar.NotDead())
		{
			charFace.color = aliveColor;
			deadIcon.SetActive(false);
			return;
		}
		charFace.color = deadColor;
		deadIcon.SetActive(true);
		deadIcon.GetComponent<tk2dSprite>().SetSprite(srcChar.charDefine.downType == AS_DownType.eDead ? "icon_Dead" : "icon_Down");
	}

	private void CloneBiography(AS_BattleCharacterClass srcChar)
	{
		TextMesh charName = transform.Find("CharBasicInfo/NameZone/Name").GetComponent<TextMesh>();
		// The name text comes from ST.s with id 600000 plus the character id.
		charName.text = ST.s(600000 + srcChar.charID);

		tk2dSprite element = transform.Find("CharBasicInfo/Element").GetComponent<tk2dSprite>();
		string[] eleNames = new string[] { "Element-light-b", "Element-fire-b", "Element-water-b", "Element-wood-b", "Element-light-b", "Element-dark-b" };
		// The element enum value indexes this six-entry array directly.
		element.SetSprite(eleNames[(int)srcChar.charDefine.element1]);

		tk2dSprite charGrade = basicParams.transform.Find("SeriesZone/SeriesBG/Grade").GetComponent<tk2dSprite>();
		charGrade.SetSprite("Icon_Type" +  (int)srcChar.charDefine.type1);

		TextMesh charSeries = basicParams.transform.Find("SeriesZone/SeriesBG/SeriesText").GetComponent<TextMesh>();
		charSeries.text = ST.s(srcChar.charDefine.race + 1400000);
		// A second race is appended. The Korean setting puts it on a new line with a smaller size
		// and tighter spacing; other settings join it with a slash on the same line.
		if (srcChar.charDefine.race2 > 0)
		{
			switch (AS_ProjectSetting.Instance.localization)
			{
			case AS_Localization.KOREA:
				charSeries.characterSize = 9;
				charSeries.lineSpacing = 0.7F;
				charSeries.text += "\n& " + ST.s(srcChar.charDefine.race2 + 1400000);
				break;
			default:
				charSeries.text += "/" + ST.s(srcChar.charDefine.race2 + 1400000);
				break;
			}
		}
	}

	/// <summary>
	/// Mirrors the button's HP bar. The scale and color are copied, and the barrier frame is placed
	/// at the end of the scaled bar. For example, bar x = 0 and scale.x = 0.6 put the frame at 0 +
	/// 250 × 0.6 = 150. The HP text is copied as is.
	/// </summary>
	private void CloneHpInfo(GameObject charButton)
	{
		GameObject hpBar = basicParams.transform.Find("HPZone/HP color").gameObject;
		GameObject hpBarFrame = basicParams.transform.Find("HPZone/HP color barrier").gameObject;
		GameObject srcHpBar = charButton.transform.Find("GameObject/HP color").gameObject;
		GameObject srcHpBarFrame = charButton.transform.Find("GameObject/HP color barrier").gameObject;

		hpBar.transform.localScale = new Vector3(srcHpBar.transform.localScale.x, srcHpBar.transform.localScale.y, srcHpBar.transform.localScale.z);
		hpBarFrame.transform.localScale = new Vector3(srcHpBarFrame.transform.localScale.x, srcHpBarFrame.transform.localScale.y, srcHpBarFrame.transform.localScale.z);

		hpBar.GetComponent<tk2dSlicedSprite>().color = srcHpBar.GetComponent<tk2dSlicedSprite>().color;

		float targetBarFramePos = hpBar.transform.localPosition.x + hpBarSize * hpBar.transform.localScale.x;
		hpBarFrame.transform.localPosition = new Vector3(targetBarFramePos, hpBarFrame.transform.localPosition.y, hpBarFrame.transform.localPosition.z);

		tk2dTextMesh currHpText = basicParams.transform.Find("HPZone/TextHP").GetComponent<tk2dTextMesh>();
		tk2dTextMesh srcCurrHpText = charButton.transform.Find("GameObject/TextHP").GetComponent<tk2dTextMesh>();
		currHpText.text = srcCurrHpText.text;
	}

	private void CloneSpInfo(GameObject charButton)
	{
		GameObject currSpText = basicParams.transform.Find("SPZone/TextSP").gameObject;
		GameObject srcSpText = charButton.transform.Find("GameObject/TextSP").gameObject;

		currSpText.GetComponent<tk2dTextMesh>().text = srcSpText.GetComponent<tk2dTextMesh>().text;
	}

	/// <summary>
	/// Growth relative to base, truncated toward zero. Base 200 and current 250 give +25%. Base 3
	/// and current 2 give -33.3, shown as -33%. Equal values give +0%, since only negative results
	/// omit the plus sign.
	/// </summary>
	private string StatusGrowthAsString(int baseVal, int currVal)
	{
		int statDiff = (int)(currVal * 100.0F / baseVal - 100.0F);
		return (statDiff < 0 ? string.Empty : ("+")) + statDiff + "%";
	}

	/// <summary>
	/// Below base uses the debuff color, above base the buff color and equal the normal white.
	/// </summary>
	private Color StatusThreeSizeColor(int baseVal, int finalVal)
	{
		return (finalVal < baseVal) ? debuffTextColor : ((finalVal > baseVal) ? buffTextColor : normalTextColor);
	}

	/// <summary>
	/// The value text and its percentage share one color, so both pages show the same buff or
	/// debuff cue.
	/// </summary>
	private void SetThreeSize(AS_BattleCharacterClass srcChar)
	{
		atkVal.text = "" + srcChar.Atk;
		defVal.text = "" + srcChar.Def;
		helVal.text = "" + srcChar.Hel;

		atkVal.color = StatusThreeSizeColor(srcChar.baseAttr.Atk, srcChar.Atk);
		defVal.color = StatusThreeSizeColor(srcChar.baseAttr.Def, srcChar.Def);
		helVal.color = StatusThreeSizeColor(srcChar.baseAttr.Hel, srcChar.Hel);

		atkPercent.text = StatusGrowthAsString(srcChar.baseAttr.Atk, srcChar.Atk);
		defPercent.text = StatusGrowthAsString(srcChar.baseAttr.Def, srcChar.Def);
		helPercent.text = StatusGrowthAsString(srcChar.baseAttr.Hel, srcChar.Hel);

		atkPercent.color = StatusThreeSizeColor(srcChar.baseAttr.Atk, srcChar.Atk);
		defPercent.color = StatusThreeSizeColor(srcChar.baseAttr.Def, srcChar.Def);
		helPercent.color = StatusThreeSizeColor(srcChar.baseAttr.Hel, srcChar.Hel);
	}

	/// <summary>
	/// Lays icons out row by row, eight per row. Index 10 in three-row mode is row 1, column 2,
	/// giving x = 110 and y = -78 - 10 = -88. In four-row mode the same index gets y = -59.
	/// </summary>
	private Vector3 StatusIconPosition(int iconIdx, bool is4LineMode)
	{
		int iconRow = iconIdx / statusIconPerLine;
		int iconCol = iconIdx % statusIconPerLine;

		float x = iconCol * statusIconWidth;
		float y = iconRow * -1.0F * (is4LineMode ? statusIconHeight4L : statusIconHeight3L) + (is4LineMode ? 0 : statusIconYOffset3L);

		return new Vector3(x, y);
	}

	/// <summary>
	/// Grows the pool by one object when the index equals the pool size. Callers must request
	/// indices in order from 0, which SetStatusIcons does.
	/// </summary>
	private GameObject GetStatusIconObject(int iconObjIdx)
	{
		if (iconObjIdx >= statusIconStore.Count)
		{
			GameObject obj = Instantiate(statusIconBase);
			obj.transform.SetParent(statusIconZone.transform, false);
			statusIconStore.Add(obj);
		}
		return statusIconStore[iconObjIdx];
	}

	private void SetStatusIconSprite(int iconObjIdx, int stateId)
	{
		GameObject obj = GetStatusIconObject(iconObjIdx);
		obj.GetComponent<tk2dSprite>().SetSprite(AS_Modifier.spriteName[stateId]);
	}

	private void SetResistAllSprite(int iconObjIdx)
	{
		GameObject obj = GetStatusIconObject(iconObjIdx);
		obj.GetComponent<tk2dSprite>().SetSprite("bufficon_resist_all");
	}

	/// <summary>
	/// Walks the bits from lowest to highest; each set bit's position is the AS_Modifier.spriteName
	/// index. For example, 0b1010 puts modifiers 1 and 3 at slots start and start+1 and returns 2.
	/// Processing stops at the highest set bit.
	/// </summary>
	private int BuffStateToIcons(int start, ulong buffState)
	{
		int count = 0;
		int modifierIdx = 0;

		while (buffState > 0)
		{
			if ((buffState & 0x1) > 0)
			{
				SetStatusIconSprite(start, modifierIdx);
				++start;
				++count;
			}
			buffState >>= 1;
			++modifierIdx;
		}
		return count;
	}

	private void MoveStatusIcon(int statusCnt)
	{
		// Up to 24 icons fit in three rows of eight. Above that, the tighter four-row pitch is
		// used.
		bool is4LineMode = statusCnt > 24;

		for (int i = 0; i < statusCnt; ++i)
		{
			GameObject obj = statusIconStore[i];
			obj.transform.localPosition = StatusIconPosition(i, is4LineMode);
			obj.transform.localScale = new Vector3(1.0F, 1.0F, 1.0F);
			obj.SetActive(true);
		}
	}

	private void SetStatusIcons(AS_BattleCharacterClass targetChar)
	{
		// The zone is hidden while rebuilding, and all pooled icons are hidden. Icons left over
		// from a previous character with more statuses therefore stay invisible.
		statusIconZone.SetActive(false);

		foreach (GameObject g in statusIconStore)
			g.SetActive(false);

		// Icons are laid out as positive states first, then negative, then resistances. start
		// carries the next free slot between groups.
		ulong posBuffState = targetChar.buffState & AS_Modifier.ALL_POSTIVE_STATE;
		ulong negBuffState = targetChar.buffState & AS_Modifier.ALL_NEGATIVE_STATE;
		ulong resistBuffState = targetChar.buffState & AS_Modifier.ALL_RESIST_NEGATIVE_STATE;

		int start = 0;
		start += BuffStateToIcons(start, posBuffState);
		start += BuffStateToIcons(start, negBuffState);
		// When every resist bit is set, a single "resist all" icon replaces the individual resist
		// icons.
		if (resistBuffState == AS_Modifier.ALL_RESIST_NEGATIVE_STATE)
		{
			SetResistAllSprite(start);
			++start;
		}
		else
		{
			start += BuffStateToIcons(start, resistBuffState);
		}

		MoveStatusIcon(start);
		statusIconZone.SetActive(true);
	}

	private void SetSkillHint(AS_BattleCharacterClass targetChar)
	{
		int skillID = targetChar.charDefine.skill;
		int terrainSkillID = targetChar.terrainSkillID;
		int terrainSkillLevel = targetChar.terrainSkillLevel;

		TextMesh areaName = transform.Find("SkillHint/AreaName").GetComponent<TextMesh>();
		areaName.text = ST.s(800000 + terrainSkillID);

		// Terrain skill id 0 leaves the area description empty. Otherwise the skill's displayValue
		// plus the level is formatted into the template text, for example 10 + 2 gives "12". A
		// level above 0 wraps the number in a green color tag.
		if (terrainSkillID != 0)
		{
			string areaDes = string.Empty;
			areaDes = (AS_SkillTable.Instance.GetSkillDefine(terrainSkillID).displayValue + terrainSkillLevel).ToString();
			if (terrainSkillLevel > 0)
			{
				areaDes = "<color=#00F000FF>" + areaDes + "</color>";
			}
			areaDes = string.Format(ST.s(terrainSkillID + 900000), areaDes);
			transform.Find("SkillHint/AreaDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(areaDes, 15);
		}
		else
		{
			transform.Find("SkillHint/AreaDes").GetComponent<TextMesh>().text = string.Empty;
		}

		// With the sync-rate UI on, the skill name and description use action2SkillID instead of
		// the defined skill.
		if (AS_GlobalData.Instance.syncRateUIEnabled)
		{
			skillID = targetChar.action2SkillID;
		}
		int skillNameId = 1000000 + skillID;
		int skillDesId = 1100000 + skillID;

		TextMesh skillName = transform.Find("SkillHint/SkillName").GetComponent<TextMesh>();
		skillName.text = ST.s(skillNameId);
		transform.Find("SkillHint/SkillDes/UIScrollableText/MaskLayer/ScrollRect/TextContent").GetComponent<Text>().text = ST.s(skillDesId);

		// A 3×3 grid indexed 0–8. A row condition r marks r-1, r+2 and r+5; a column c marks
		// (c-1)×3 through (c-1)×3+2; a position p marks p-1. For example, row 2 marks 1, 4 and 7,
		// and column 3 marks 6, 7 and 8.
		bool[] area = new bool[9] { false, false, false, false, false, false, false, false, false };
		bool[] selectable = new bool[9] { false, false, false, false, false, false, false, false, false };

		// Both grids are built from the terrain skill's definition, not from the character's own
		// skill.
		AS_SkillDefine curSkillDef = AS_SkillTable.Instance.GetSkillDefine(terrainSkillID);
		foreach (AS_SkillCondition skillCond in curSkillDef.sourceCondition)
		{
			if (typeof(AS_RowCondition) == skillCond.GetType())
			{
				int idx = ((AS_RowCondition)skillCond).row - 1;
				area[idx] = area[idx + 3] = area[idx + 6] = true;
			}
			else if (typeof(AS_ColCondition) == skillCond.GetType())
			{
				int idx = (((AS_ColCondition)skillCond).col - 1) * 3;
				area[idx] = area[idx + 1] = area[idx + 2] = true;
			}
			else if (typeof(AS_PosCondition) == skillCond.GetType())
			{
				area[((AS_PosCondition)skillCond).pos - 1] = true;
			}
		}

		foreach (AS_SkillCondition skillCond in curSkillDef.targetCondition)
		{
			if (typeof(AS_RowCondition) == skillCond.GetType())
			{
				int idx = ((AS_RowCondition)skillCond).row - 1;
				selectable[idx] = selectable[idx + 3] = selectable[idx + 6] = true;
			}
			if (typeof(AS_ColCondition) == skillCond.GetType())
			{
				int idx = (((AS_ColCondition)skillCond).col - 1) * 3;
				selectable[idx] = selectable[idx + 1] = selectable[idx + 2] = true;
			}
			if (typeof(AS_PosCondition) == skillCond.GetType())
			{
				selectable[((AS_PosCondition)skillCond).pos - 1] = true;
			}
			// HP and unit-type conditions are not tied to a position, so they mark the whole grid
			// selectable.
			if (typeof(AS_HPUnderCondition) == skillCond.GetType()
				|| typeof(AS_HPOverCondition) == skillCond.GetType()
				|| typeof(AS_UnitTypeCondition) == skillCond.GetType())
			{
				for (int i = 0; i < selectable.Length; ++i)
				{
					selectable[i] = true;
				}
			}
		}

		for (int i = 0; i < selectable.Length; ++i)
		{
			tk2dSprite slot = transform.Find("SkillHint/AreaSlot/Slot" + i).GetComponent<tk2dSprite>();
			slot.gameObject.SetActive(selectable[i]);
			// With no source conditions, the jewels follow the selectable cells; otherwise they
			// show the source area.
			transform.Find("SkillHint/AreaSlot/jewel" + i).gameObject.SetActive(curSkillDef.sourceCondition.Count == 0 ? selectable[i] : area[i]);
		}

		AS_ActionDefine targetActionDefine = null;
		int cUID = AS_CharacterTable.Instance.ResolveActionAlias(targetChar.charDefine);
		int lookupActionUID = AS_ActionTable.Instance.GetKey(cUID, 2);

		// All nine action slots are cleared first, so a character without a matching action shows
		// an empty grid.
		for (int i = 0; i < 9; i++)
		{
			transform.Find("SkillHint/SkillSlot/Slot" + i).gameObject.SetActive(false);
		}

		if (AS_ActionTable.Instance.actionMap.TryGetValue(lookupActionUID, out targetActionDefine))
		{
			int offset = 0;

			// The area's slot pattern is shifted by the offset. Self-position uses selfSlotID % 3,
			// so slot ID 5 shifts by 2. Center shifts by 4, and other areas are not shifted.
			if (targetActionDefine.actionArea == AS_ActionArea.eSelfPos)
			{
				offset = targetChar.selfSlotID % 3;
			}
			if (targetActionDefine.actionArea == AS_ActionArea.eCenter)
			{
				offset = 4;
			}

			for (int i = 0; i < AS_AreaTarget.slot[(int)targetActionDefine.actionArea].Length; i++)
			{
				// For same-column swaps the pattern entry 4 is skipped, so that cell is never lit.
				if (targetActionDefine.actionArea == AS_ActionArea.eSwapSameCol
					&& AS_AreaTarget.slot[(int)targetActionDefine.actionArea][i] == 4)
				{
					continue;
				}

				GameObject showTarget = transform.Find("SkillHint/SkillSlot/Slot" + (AS_AreaTarget.slot[(int)targetActionDefine.actionArea][i] + offset)).gameObject;
				showTarget.SetActive(true);
				// Action1 cells are drawn red and other action types blue.
				showTarget.GetComponent<tk2dSprite>().SetSprite(targetActionDefine.actionType == AS_ActionType.eAction1
					? "SkillGrid_Red" : "SkillGrid_Blue");
			}
		}
	}

	private void SetAbilityHint(AS_BattleCharacterClass targetChar)
	{
		// When abilities are globally disabled, the DesAbility object is left untouched.
		if (!AS_GlobalData.Instance.abilityEnabled)
			return;

		AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(targetChar.charID);
		GameObject abilityHint = transform.Find("DesAbility/").gameObject;

		if (charDefine.abilityList.Count > 0)
		{
			bool show = true;
			int validLineCount = 0;
			int maxCharCntPerLine = AS_ProjectSetting.Instance.localization == AS_Localization.KOREA ? 23 : 18;

			// All three ability rows are hidden first. Only entries with a non-empty name are then
			// shown at their list index.
			for (int i=0;i<3;++i)
			{
				abilityHint.transform.Find("Icon"+i).gameObject.SetActive(false);
				abilityHint.transform.Find("Name"+i).gameObject.SetActive(false);
				abilityHint.transform.Find("Des"+i).gameObject.SetActive(false);
			}

			for (int i = 0; i < charDefine.abilityList.Count; ++i)
			{
				string abilityName = ST.s(charDefine.abilityList[i] + 1700000);
				if (abilityName != string.Empty)
				{
					abilityHint.transform.Find("Icon"+i).gameObject.SetActive(true);
					abilityHint.transform.Find("Name"+i).gameObject.SetActive(true);
					abilityHint.transform.Find("Des"+i).gameObject.SetActive(true);

					abilityHint.transform.Find("Name"+i).GetComponent<TextMesh>().text = abilityName;
					abilityHint.transform.Find("Des"+i).GetComponent<TextMesh>().text
						= StringCommand.LimitMultiLine(ST.s(charDefine.abilityList[i] + 1800000), maxCharCntPerLine);

					++validLineCount;
				}
			}

			// The background height is 80 + 160 per shown line, so two lines give 400. The bottom
			// corner sprites drop 160 per extra line from the stored baseline. With no named
			// abilities the panel is hidden.
			if (validLineCount > 0)
			{
				tk2dSlicedSprite abilityHintBg = abilityHint.transform.Find("BG").GetComponent<tk2dSlicedSprite>();
				Vector2 dim = abilityHintBg.dimensions;
				dim.y = 80.0F + validLineCount * 160;
				abilityHintBg.dimensions = dim;

				Vector3 ori = abilityHint.transform.Find("SpriteBL").transform.localPosition;
				float y = abilitySpriteBottomY - (validLineCount - 1) * 160;
				abilityHint.transform.Find("SpriteBL").transform.localPosition = new Vector3(ori.x, y, ori.z);

				ori = abilityHint.transform.Find("SpriteBR").transform.localPosition;
				abilityHint.transform.Find("SpriteBR").transform.localPosition = new Vector3(ori.x, y, ori.z);
			}
			else
			{
				show = false;
			}

			abilityHint.SetActive(show);
		}
		else
		{
			abilityHint.SetActive(false);
		}
	}
}
