using UnityEngine;
using System.Collections.Generic;

// The list of the player's weapons (AS_GlobalData.weaponData): from the weapon menu (AS_WeaponListClass) a row opens
// the weapon's detail (level up, sell); from a character's weapon slot (MS_CharEquipClass) a row opens it to equip.
public class MS_WeaponListClass : MonoBehaviour
{
	public GameObject TitleLayer;
	public tk2dUIScrollableArea ScrollableArea;
	public MS_WeaponButtonClass DummyButton;
	public tk2dTextMesh TextCount;		// weapons / limit

	private List<MS_WeaponButtonClass> buttonList = new List<MS_WeaponButtonClass>();
	private GameObject MainObject;
	private int CharUID;
	private int Slot;
	private int WeaponUID;

	public static GameObject CreateUI(GameObject parent)
	{
		GameObject prefab = Resources.Load("UIPrefabs/WeaponListLayer", typeof(GameObject)) as GameObject;
		GameObject obj = Instantiate(prefab) as GameObject;
		obj.transform.parent = parent.transform;
		obj.transform.localPosition = prefab.transform.localPosition;
		return obj;
	}

	public void Show(int charUID, int slot, int weaponUID, GameObject main)
	{
		CharUID = charUID;
		Slot = slot;
		WeaponUID = weaponUID;
		MainObject = main;
		gameObject.SetActive(true);
		BuildList();
	}

	void BuildList()
	{
		for (int i = 0; i < buttonList.Count; i++)
			Destroy(buttonList[i].gameObject);
		buttonList.Clear();
		DummyButton.gameObject.SetActive(false);

		MS_WeaponInfoDelegate select = SelectEquip;
		List<MS_WeaponData> list = AS_GlobalData.Instance.weaponData;
		for (int i = 0; i < list.Count; i++)
		{
			GameObject obj = Instantiate(DummyButton.gameObject) as GameObject;
			obj.transform.parent = DummyButton.transform.parent;
			obj.transform.localScale = DummyButton.transform.localScale;
			obj.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.19f * (i % 5), -0.19f * (i / 5), 0f);
			obj.name = list[i].UID.ToString();
			obj.SetActive(true);
			MS_WeaponButtonClass button = obj.GetComponent<MS_WeaponButtonClass>();
			button.SetInfo(list[i], RefreshButton, select);
			if (WeaponUID > 0)
				button.Select(WeaponUID);
			buttonList.Add(button);
		}
		ScrollableArea.ContentLength = 0.19f * (list.Count / 5 + 1) + 0.1f;
		TextCount.text = list.Count + " / " + (AS_GlobalData.Instance.playerData.weaponLimitBase + AS_GlobalData.Instance.playerData.weaponLimitAdd);
	}

	// the chosen weapon's detail (in equip mode with the character's slot to equip it to), which refreshes the list
	void SelectEquip(int uid)
	{
		if (MS_WeaponInfoClass.instance == null)
			MS_WeaponInfoClass.CreateUI();
		MS_CharEquipClass equip = (CharUID > 0) ? MainObject.GetComponent<MS_CharEquipClass>() : null;
		MS_WeaponInfoClass.instance.Show(CharUID, Slot, uid, equip != null ? (MS_WeaponInfoDelegate)equip.RefreshWeaponButton : RefreshButton);
	}

	// a weapon changed (level, equip) or is gone (sold, smelted)
	public void RefreshButton(int uid)
	{
		if (buttonList.Count != AS_GlobalData.Instance.weaponData.Count || AS_GlobalData.Instance.GetWeaponData(uid) == null)
		{
			BuildList();
			return;
		}
		for (int i = 0; i < buttonList.Count; i++)
			buttonList[i].RefreshButton(uid);
	}
}
