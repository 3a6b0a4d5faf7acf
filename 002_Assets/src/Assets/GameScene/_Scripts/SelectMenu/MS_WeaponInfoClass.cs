/*
 * Fills one weapon slot button from either a stored weapon instance (passed in or looked up by
 * UID) or a bare table definition, setting its icon, level, equip marker and a background tinted
 * by grade. The weapon and both callbacks are kept so that a click either passes the UID to the
 * select callback or calls Show on MS_WeaponInfoClass.instance with RefreshButton, which redraws
 * this button when that UID comes back. ShowStatus shows one overlay label at a time, each loaded
 * from Resources on first use and cached by sort type in InfoLayer. MS_WeaponColorClass turns a
 * grade into the background colour.
 */
using UnityEngine;
using System.Collections.Generic;
public class MS_WeaponButtonClass : MonoBehaviour
{
	public tk2dSprite Frame;
	public MS_SlotIconClass Icon;
	public tk2dSprite Great;
	public GameObject Equip;
	public MS_SlotIconClass CharIcon;
	public GameObject Skill;
	public tk2dTextMesh Level;
	public GameObject Rare;
	public tk2dSprite BG;
	public MeshRenderer BG2;
	public GameObject ButtonGraphic;
	
	/// <summary>
	/// Both callbacks are stored so RefreshButton can run SetInfo again with the same pair.
	/// </summary>
	MS_WeaponInfoDelegate RefreshCallback;
	MS_WeaponInfoDelegate SelelctCallback;
	
	/// <summary>
	/// If global data has no weapon for the UID, nothing is changed, not even the stored callbacks.
	/// </summary>
	public void SetInfo(int uid, MS_WeaponInfoDelegate refreshCallback, MS_WeaponInfoDelegate selelctCallback)
	{
		MS_WeaponData weapon = AS_GlobalData.Instance.GetWeaponData(uid);
		if(weapon != null)
		{
			MS_WeaponDefine def = MS_WeaponTable.Instance().Find(weapon.ID);
			SetInfo(weapon, def, refreshCallback, selelctCallback);
		}
	}
	
	public void SetInfo(MS_WeaponData weapon, MS_WeaponInfoDelegate refreshCallback, MS_WeaponInfoDelegate selelctCallback)
	{
		MS_WeaponDefine def = MS_WeaponTable.Instance().Find(weapon.ID);
		SetInfo(weapon, def, refreshCallback, selelctCallback);
	}
	
	public void SetInfo(MS_WeaponData weapon, MS_WeaponDefine def, MS_WeaponInfoDelegate refreshCallback, MS_WeaponInfoDelegate selelctCallback)
	{
		RefreshCallback = refreshCallback;
		SelelctCallback = selelctCallback;
		WeaponData = weapon;
		// The definition is written onto the weapon data object itself, and ShowRare reads it from
		// there later.
		WeaponData.weaponDefine = def;
		
		if(Skill != null)
			Skill.SetActive(false);
		
		// The weapon ID is used as the icon when there is no definition or its icon is 0.
		Icon.SetTicketIcon((def != null && def.icon != 0) ? def.icon : weapon.ID, 0);
		
		// Table grades under 90 drop by one and 90 or more are kept. For example, 5 becomes 4, 1
		// becomes 0 and is then raised to 1, and 98 stays 98 to get its own colour. With no
		// definition the grade stays 1.
		int grade = 1;
		if(def != null)
			grade = (def.grade < 90) ? def.grade-1 : def.grade;
		
		if(grade <= 0)
			grade = 1;
		
		if(Level != null)
		{
			// The label is hidden for level 0 or below, but its text is still updated.
			Level.gameObject.SetActive((weapon.level > 0));
			Level.text = weapon.level.ToString();
		}
		if(Equip != null)
			Equip.SetActive((weapon.equipCharUID > 0));
		if(weapon.equipCharUID > 0 && CharIcon != null)
		{
			AS_CharData chardata = AS_GlobalData.Instance.FindCharByUID(weapon.equipCharUID);
			CharIcon.SetIcon(chardata.ID, 0);
		}
		if(BG != null)
			BG.color = MS_WeaponColorClass.GetColor(grade);
		if(BG2 != null)
			BG2.material.color = MS_WeaponColorClass.GetColor(grade);
	}
	
	/// <summary>
	/// Sets the button up from a table ID alone and draws the frame instead of tinting, so grade 4
	/// picks sprite "char_f04". WeaponData is not set here, yet Select, the click handler,
	/// RefreshButton and the Show methods read it. The icon falls back to the ID only when no
	/// definition is found.
	/// </summary>
	public void SetInfoDefind(int id, MS_WeaponInfoDelegate refreshCallback, MS_WeaponInfoDelegate selelctCallback)
	{
		RefreshCallback = refreshCallback;
		SelelctCallback = selelctCallback;
		DefineID = id;
		
		MS_WeaponDefine def = MS_WeaponTable.Instance().Find(id);
		Icon.SetIcon((def != null)? def.icon : id, 0);
		
		int grade = 1;
		if(def != null)
			grade = (def.grade < 90) ? def.grade-1 : def.grade;
		
		if(grade <= 0)
			grade = 1;
		
		Frame.SetSprite(string.Format("char_f{0:D2}", grade));
		if(Level != null)
			Level.gameObject.SetActive(false);
	}
	
	public void Select(int uid)
	{
		// The button is shown as selected only when its weapon UID matches the given one.
		gameObject.GetComponent<ButtonBaseClass>().SetSelect(WeaponData.UID == uid, true);	
	}
	
	/// <summary>
	/// A select callback, when present, takes the place of the info panel.
	/// </summary>
	void SelectButtonClick()
	{
		if(SelelctCallback != null)
		{
			SelelctCallback(WeaponData.UID);
		}
		else
		{
			if(MS_WeaponInfoClass.instance == null)
				MS_WeaponInfoClass.CreateUI();
			MS_WeaponInfoClass.instance.Show(WeaponData.UID, RefreshButton);
		}
	}
	
	void SelectButton2Click()
	{
	}
	
	/// <summary>
	/// Other UIDs are ignored. A match re-reads the definition from the table and keeps the same
	/// callbacks.
	/// </summary>
	public void RefreshButton(int weaponUID)
	{
		if(WeaponData.UID == weaponUID){
			SetInfo(WeaponData, RefreshCallback, SelelctCallback);
		}
	}
	
	/// <summary>
	/// Unlike Select, this returns false when no weapon has been set.
	/// </summary>
	public bool Compare(int weaponUID)
	{
		if(WeaponData == null)
			return false;
		return (WeaponData.UID == weaponUID);
	}
	
	/// <summary>
	/// Sort type 0 shows rarity, and any type not listed hides every overlay.
	/// </summary>
	public void ShowStatus(int type)
	{
		if(type == AS_Define.SORT_HP)
		{
			ShowHp();
		}
		else if(type == AS_Define.SORT_ATK)
		{
			ShowAtk();
		}
		else if(type == AS_Define.SORT_DEF)
		{
			ShowDef();
		}
		else if(type == AS_Define.SORT_HEL)
		{
			ShowHel();
		}
		else if(type == AS_Define.SORT_LV)
		{
			ShowLevel();
		}
		else if(type == AS_Define.SORT_GRADE || type == AS_Define.SORT_RARE || type == 0)
		{
			ShowRare();
		}
		else
		{
			HideAllStatus();
		}
	}
	
	/// <summary>
	/// The prefab's own local position and scale are copied after parenting, so the label sits
	/// under ButtonGraphic as laid out in the prefab. Dictionary.Add throws on a duplicate key, so
	/// callers reach this only after TryGetValue misses.
	/// </summary>
	GameObject CreateInfo(int type, string prefab)
	{
		GameObject statusObj = Resources.Load(prefab, typeof(GameObject)) as GameObject;
		GameObject instance = (GameObject)Object.Instantiate(statusObj);
		instance.transform.parent = ButtonGraphic.transform;
		instance.transform.localPosition = statusObj.transform.localPosition;
		instance.transform.localScale = statusObj.transform.localScale;
		InfoLayer.Add(type, instance);
		return instance;
	}
	
	/// <summary>
	/// Every Show method calls this first so only one overlay is visible at a time.
	/// </summary>
	public void HideAllStatus()
	{
		foreach(KeyValuePair<int, GameObject> pair in InfoLayer)
		{
			pair.Value.SetActive(false);
		}
	}
	public void ShowLevel()
	{
		HideAllStatus();
		GameObject instance;
		if(!InfoLayer.TryGetValue(AS_Define.SORT_LV, out instance))
		{
			instance = CreateInfo(AS_Define.SORT_LV, "CharBox/Info_Level");
		}
		instance.SetActive(true);
		instance.GetComponent<tk2dTextMesh>().text = WeaponData.level.ToString();
	}
	public void ShowHp()
	{
		HideAllStatus();
		GameObject instance;
		if(!InfoLayer.TryGetValue(AS_Define.SORT_HP, out instance))
		{
			instance = CreateInfo(AS_Define.SORT_HP, "CharBox/Info_HP");
		}
		instance.SetActive(true);
		instance.GetComponent<tk2dTextMesh>().text = WeaponData.statForSort.HP.ToString();
	}
	public void ShowAtk()
	{
		HideAllStatus();
		GameObject instance;
		if(!InfoLayer.TryGetValue(AS_Define.SORT_ATK, out instance))
		{
			instance = CreateInfo(AS_Define.SORT_ATK, "CharBox/Info_Atk");
		}
		instance.SetActive(true);
		instance.GetComponent<tk2dTextMesh>().text = WeaponData.statForSort.ATK.ToString();
	}
	public void ShowDef()
	{
		HideAllStatus();
		GameObject instance;
		if(!InfoLayer.TryGetValue(AS_Define.SORT_DEF, out instance))
		{
			instance = CreateInfo(AS_Define.SORT_DEF, "CharBox/Info_Def");
		}
		instance.SetActive(true);
		instance.GetComponent<tk2dTextMesh>().text = WeaponData.statForSort.DEF.ToString();
	}
	public void ShowHel()
	{
		HideAllStatus();
		GameObject instance;
		if(!InfoLayer.TryGetValue(AS_Define.SORT_HEL, out instance))
		{
			instance = CreateInfo(AS_Define.SORT_HEL, "CharBox/Info_Hel");
		}
		instance.SetActive(true);
		instance.GetComponent<tk2dTextMesh>().text = WeaponData.statForSort.HEL.ToString();
	}
	public void ShowRare()
	{
		HideAllStatus();
		GameObject instance;
		if(!InfoLayer.TryGetValue(AS_Define.SORT_RARE, out instance))
		{
			instance = CreateInfo(AS_Define.SORT_RARE, "CharBox/Info_Rare");
		}
		// The index is the raw table grade, not the shifted one, clamped to 0–10. For example,
		// grade 3 gives star03 and grade 12 gives index 10, which is star04.
		string[] rareStr = new string[] {
			"Filter_icon_star01", "Filter_icon_star01", "Filter_icon_star02", "Filter_icon_star03", "Filter_icon_star04",
			"Filter_icon_star04", "Filter_icon_star04", "Filter_icon_star04", "Filter_icon_star04", "Filter_icon_star04", "Filter_icon_star04"
		};
		instance.SetActive(true);
		// Without a definition the overlay is shown with the prefab's text and star left as they
		// are.
		if(WeaponData.weaponDefine != null)
		{
			int rareIndex = Mathf.Clamp(WeaponData.weaponDefine.grade, 0, rareStr.Length - 1);
			instance.transform.Find("Star").GetComponent<tk2dSprite>().SetSprite(rareStr[rareIndex]);
			instance.GetComponent<tk2dTextMesh>().text = WeaponData.weaponDefine.grade.ToString();
		}
	}
	
	/// <summary>
	/// Caches one overlay instance per sort type, created the first time it is shown.
	/// </summary>
	private Dictionary<int, GameObject> InfoLayer = new Dictionary<int, GameObject>();
	int DefineID;
	private MS_WeaponData WeaponData;
}

public class MS_WeaponColorClass
{
	/// <summary>
	/// Grades below 0 give black. Grades not listed, 11–97 or above 99, fall through to the same
	/// colour as 8 and 10. SetInfo never passes less than 1.
	/// </summary>
	public static Color GetColor(int grade)
	{
		if(grade < 0)
			return Color.black;
		else if(grade == 0)
			return new Color(0.70588f, 0.70588f, 0.70588f, 1.0f);
		else if(grade == 1)
			return new Color(0.70588f, 0.768628f, 0.70588f, 1.0f);
		else if(grade == 2)
			return new Color(0.4705882f, 0.627451f, 0.235295f, 1.0f);
		else if(grade == 3)
			return new Color(0.4705882f, 0.6745098f, 0.4705882f, 1.0f);
		else if(grade == 4)
			return new Color(0.4705882f, 0.8784314f, 0.8784314f, 1.0f);
		else if(grade == 5)
			return new Color(0.4705882f, 0.7843138f, 0.9411765f, 1.0f);
		else if(grade == 6)
			return new Color(0.4705882f, 0.70588f, 1f, 1.0f);
		else if(grade == 7)
			return new Color(0.54902f, 0.313726f, 0.54902f, 1.0f);
		else if(grade == 8)
			return new Color(0.70588f, 0.282353f, 0.5490197f, 1.0f);
		else if(grade == 9)
			return new Color(0.54902f, 0.313726f, 0.54902f, 1.0f);
		else if(grade == 10)
			return new Color(0.70588f, 0.282353f, 0.5490197f, 1.0f);
		else if(grade == 98)
			return new Color(0.8f, 0.7686275f, 0.2352941f, 1.0f);
		else if(grade == 99)
			return new Color(0.627451f, 0.1568628f, 0.2352941f, 1.0f);
		return new Color(0.70588f, 0.282353f, 0.5490197f, 1.0f);
	}
}
