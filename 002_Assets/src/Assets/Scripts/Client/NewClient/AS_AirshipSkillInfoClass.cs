/*
 * Shows the details of one airship skill: icon, element, name, description and current level. The
 * upgrade button appears only when a callback is given. Show must run before Refrech or the
 * upgrade click, because both read the SkillDefine it stores. Upgrading hands the skill and the
 * callback to the upgrade dialog and closes this layer. Refrech recomputes the level and then
 * returns control through the callback.
 */
using System;
using UnityEngine;

public class AS_AirshipSkillInfoClass : MonoBehaviour
{
	public MS_SlotIconClass SkillIcon;

	public tk2dSprite Element;

	public TextMesh SkillName;

	public TextMesh SkillDes;

	public tk2dTextMesh TextLevel;

	public GameObject UpgradeButton;

	private Action CallBack;

	private AS_AirShipSkillDefine SkillDefine;

	private int LevelIndex;

	public static AS_AirshipSkillInfoClass instance;

	private void Awake()
	{
		AS_AirshipSkillInfoClass.instance = this;
	}

	private void OnDestroy()
	{
		AS_AirshipSkillInfoClass.instance = null;
	}

	public static void CreateUI()
	{
		if (AS_AirshipSkillInfoClass.instance == null)
		{
			GameObject gameObject = Resources.Load("UIPrefabs/AirshipSkillInfoLayer", typeof(GameObject)) as GameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject) as GameObject;
			gameObject2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			gameObject2.transform.localPosition = gameObject.transform.localPosition;
			gameObject2.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (AS_AirshipSkillInfoClass.instance != null)
		{
			UnityEngine.Object.Destroy(AS_AirshipSkillInfoClass.instance.gameObject);
			AS_AirshipSkillInfoClass.instance = null;
		}
	}

	public void OnBackButtonClick()
	{
		AS_AirshipSkillInfoClass.DestroyUI();
	}

	public void Show(AS_AirShipSkillDefine def, Action callBack)
	{
		base.gameObject.SetActive(true);
		base.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		this.CallBack = callBack;
		this.UpgradeButton.SetActive(this.CallBack != null);
		this.SkillDefine = def;
		this.SkillIcon.SetItemIcon(def.icon, 0);
		// The name and description keys are the skill id offset by 4000000 and 4100000, so id 12
		// gives 4000012 and 4100012.
		this.SkillName.text = StringCommand.LimitMultiLine(ST.s(4000000 + def.id), 13);
		this.SkillDes.text = StringCommand.LimitMultiLine(ST.s(4100000 + def.id), 19);
		// An element of 0 or below hides the element sprite instead of setting it.
		if (def.element > 0)
		{
			this.Element.SetSprite(AS_Define.ElementKey[def.element]);
		}
		this.Element.gameObject.SetActive(def.element > 0);
		int exp = 0;
		// A skill with no entry keeps exp 0, because TryGetValue leaves the out value at its
		// default.
		AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(def.id, out exp);
		this.LevelIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(exp);
		// The level is shown one-based, so index 0 reads "LV 1".
		this.TextLevel.text = "LV " + (this.LevelIndex + 1);
	}

	private void SkillLevelUpButtonClick()
	{
		AS_AirshipSkillUpgradeDlgClass.CreateUI();
		// SkillDefine and CallBack are passed on to the dialog before this layer is destroyed.
		AS_AirshipSkillUpgradeDlgClass.instance.Show(this.SkillDefine.id, this.SkillDefine.icon, this.CallBack);
		AS_AirshipSkillInfoClass.DestroyUI();
	}

	public void Refrech()
	{
		int exp = 0;
		AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(this.SkillDefine.id, out exp);
		this.LevelIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(exp);
		this.TextLevel.text = "LV " + (this.LevelIndex + 1);
		if (this.CallBack != null)
		{
			// Runs only when Show was given a callback, the same condition that shows the upgrade
			// button.
			this.CallBack();
		}
	}
}
