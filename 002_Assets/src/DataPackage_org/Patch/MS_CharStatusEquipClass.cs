using UnityEngine;

/// <summary>
/// MS char status equip class.
/// </summary>
public class MS_CharStatusEquipClass : MonoBehaviour {

	// character
	protected AS_CharData CharData;

	// slot
	public GameObject[] SlotButton = new GameObject[4];


	/// <summary>
	/// raises the back button click event.
	/// </summary>
	private void OnBackButtonClick() {
	}


	/// <summary>
	/// Sets the char.
	/// </summary>
	/// <param name="data">Data.</param>
	public void SetChar(AS_CharData data) {
		CharData = data;

		SetSlot (0);
		SetSlot (1);
	}

	/// <summary>
	/// Sets the slot.
	/// </summary>
	/// <param name="index">Index.</param>
	private void SetSlot(int index) {
		int weaponID = CharData.weaponSlot[index];

		MS_WeaponData weapon = AS_GlobalData.Instance.GetWeaponData (weaponID);
		
		int buttonID = 0;
		int ratingIcon = 1;
		int ticketIcon = 0;
		if(weapon != null) {
			MS_WeaponDefine wDef = MS_WeaponTable.Instance().Find(weapon.ID);
			if(wDef != null) {
				buttonID = weapon.ID;
				ticketIcon = wDef.icon;
				ratingIcon = (wDef.grade < 90) ? wDef.grade-1 : wDef.grade;
				if(ratingIcon <= 0) {
					ratingIcon = 1;
				}
			}
		}

		SlotButton [index].GetComponent<BoxCollider> ().enabled = true;
		Transform t = SlotButton [index].transform.Find ("ButtonGraphic");
		Transform tObj;

		// Heart soul lock
		int HeartPoint = 0;
		AS_CharacterDefine defChar = AS_CharacterTable.Instance.GetCharDefine ((int)CharData.ID);
		if (defChar != null && defChar.syncGroup > 0) {
			AS_GlobalData.Instance.charHeartList.TryGetValue (defChar.syncGroup, out HeartPoint);
		}

		int heartNow = 0;

		// nonActive object
		tObj = t.Find("NonActive");
		if (tObj != null) {			
			tObj.gameObject.SetActive (false);

			// heart
			if(index == 1) {
				heartNow = MS_CharHeartSettingTable.Instance.GetHeartLevel(HeartPoint);
				if(heartNow == 0) {
					tObj.gameObject.SetActive (true);
				}
			}
		}

		tObj = t.Find("AddIcon");
		if (tObj != null) {
			tObj.gameObject.SetActive (buttonID == 0 && !t.Find ("NonActive").gameObject.activeSelf);
		}
		
		t.Find ("Icon").GetComponent<MS_SlotIconClass>().SetTicketIcon (ticketIcon);
		
		tObj = t.Find("Name");
		if(tObj != null) {
			int startID = GetComponent<UITextMeshClass>().GetStartID();
			tObj.GetComponent<TextMesh>().text = (buttonID > 0) ? ST.s(ST.WEAPON + buttonID) : ST.s(startID + 80 + index);

			if (index == 1 && GetComponent<UITextMeshClass>() != null && heartNow == 0) {
				int heartBefore	= MS_CharHeartSettingTable.Instance.GetExp (heartNow);
				int heartNext	= MS_CharHeartSettingTable.Instance.GetExp (heartNow + 1);

				int ratioHeart = (heartNext == 0) ? 1 : (HeartPoint - heartBefore) * 100 / (heartNext - heartBefore);

				tObj.GetComponent<TextMesh>().text = string.Format (ST.s(startID+91), ratioHeart);
			}
		}

		// rating				
		if (buttonID <= 0) {
			ratingIcon = -1;
		}
	}

	/// <summary>
	/// Refreshs the weapon button.
	/// </summary>
	/// <param name="weaponUID">Weapon U.</param>
	public void RefreshWeaponButton(int weaponUID) {
		SetChar (CharData);
	}

	/// <summary>
	/// Slots the button click.
	/// </summary>
	/// <param name="index">Index.</param>
	private void SlotButtonClick(int index) {
			if (CharData.weaponSlot [index] > 0) {
				// create
				if (MS_WeaponInfoClass.instance == null) {
					MS_WeaponInfoClass.CreateUI ();
				}
				MS_WeaponInfoClass.instance.Show (CharData.weaponSlot [index], RefreshWeaponButton);
			}
	}
		
	/// <summary>
	/// Slot1s the button click.
	/// </summary>
	private void Slot1ButtonClick() {		
		SlotButtonClick (0);
	}

	/// <summary>
	/// Slot2s the button click.
	/// </summary>
	private void Slot2ButtonClick() {
		// heart activate ?
		int HeartPoint = 0;
		AS_CharacterDefine defChar = AS_CharacterTable.Instance.GetCharDefine ((int)CharData.ID);
		if (defChar != null && defChar.syncGroup > 0) {
			AS_GlobalData.Instance.charHeartList.TryGetValue (defChar.syncGroup, out HeartPoint);
		}

		int heartNow = MS_CharHeartSettingTable.Instance.GetHeartLevel (HeartPoint);
		if (heartNow == 0) {

			int startID = GetComponent<UITextMeshClass>().GetStartID();
			AS_MessageClass.Show(ST.s(startID+92));
			return;
		}

		SlotButtonClick (1);
	}

	/// <summary>
	/// Slot3s the button click.
	/// </summary>
	private void Slot3ButtonClick() {		
		SlotButtonClick (2);
	}

	/// <summary>
	/// Slot4s the button click.
	/// </summary>
	private void Slot4ButtonClick() {		
		SlotButtonClick (3);
	}
}
