/*
 * Fills one item button in a list and forwards its clicks to the list or edit screen that owns it.
 * SetInfo must run before any click handler, since each handler reads the item data and the owner
 * set there.
 */
using UnityEngine;

public class AS_ItemButtonClass : MonoBehaviour 
{
	private AS_ItemDefine Data;
	private GameObject MainObject;

	public void SetInfo(AS_ItemDefine data, int count, tk2dSpriteCollectionData collectionData, GameObject mainObject)
	{
		this.Data = data;
		this.MainObject = mainObject;

		Transform t, buttonGraphic;
		buttonGraphic = this.transform.Find("ButtonGraphic");
		
		if((t = buttonGraphic.Find("Count")) != null){
			(t.GetComponent<tk2dTextMesh>()).text = count.ToString();
			// A count of zero or less is drawn in red; positive counts are drawn in white.
			if(count > 0){
				(t.GetComponent<tk2dTextMesh>()).color = new Color(1.0f, 1.0f, 1.0f);
			}else{
				(t.GetComponent<tk2dTextMesh>()).color = new Color(1.0f, 0.2f, 0.2f);
			}
		}

		if((t = buttonGraphic.Find("Icon/Icon")) != null){
			(t.GetComponent<MS_SlotIconClass>()).SetItemIcon(data.icon, 0);
		}
		
		if((t = this.transform.Find("Equip")) != null){
			(t.gameObject).SetActive(false);
			// The Equip marker is shown only if the item's ID appears among the carried item IDs.
			for(int i = 0; i < AS_GlobalData.Instance.itemCarryID.Length; i++){
				if(AS_GlobalData.Instance.itemCarryID[i] == this.Data.ID){
					(t.gameObject).SetActive(true);
					break;
				}
			}			
		}
	}

	public void SellButtonClick()
	{
		Transform select = this.transform.Find("Select");
		// A click toggles the selection highlight before passing the ID to the owner.
		if(select != null) 
			select.gameObject.SetActive(!select.gameObject.activeSelf);

		this.MainObject.GetComponent<AS_ItemListClass>().SellItem(this.Data.ID);
	}

	public void EditButtonClick()
	{
		Transform select = this.transform.Find("Select");
		if(select != null) 
			select.gameObject.SetActive(!select.gameObject.activeSelf);

		this.MainObject.GetComponent<AS_ItemEditClass>().SelectCallback(this.Data.ID);
	}

	public int GetItemID()
	{
		return this.Data.ID;
	}

	public void CloseSelect()
	{
		Transform select = this.transform.Find("Select");
		if(select != null) 
			select.gameObject.SetActive(false);
	}
	
	public void SetEquip(bool equip)
	{
		this.transform.Find("Equip").gameObject.SetActive(equip);
	}

	public void InfoButtonClick()
	{
		if(this.Data == null) return;
		// Text IDs are offset from the item ID: item 5 uses strings 100005 and 200005, joined by a
		// blank line.
		AS_MessageDialogClass.Show(ST.s(100000 + this.Data.ID) + "\n\n" + ST.s(200000 + this.Data.ID), null, null, true);
	}
}
