using UnityEngine;

// A button that can be selected (a filter of a list); its "Select" child shows the selection.
public class ButtonBaseClass : tk2dUIItem
{
	public bool isSelect;

	public void SetSelect(bool select, bool show)
	{
		isSelect = select;
		if (show) transform.Find("Select").gameObject.SetActive(select);
	}
}
