/*
 * Marks one quest point on the airship map. SetInfo stores the point's definition and the owning
 * map object and leaves the marker unselectable. SelectEnable shows or hides the arrow and turns
 * clicks on or off together. A click reports the point's id to the AS_AirshipMapClass on the
 * owning object.
 */
using UnityEngine;

public class AS_AirshipMapPointClass : MonoBehaviour {

	public GameObject IconArrow;
	public GameObject PointLine;

	AS_AirShipQuestPointDefine PointDef;
	GameObject MainObject;

	void Start () 
	{
		PointLine.SetActive(false);
	}

	void OnDestroy()
	{
		PointDef = null;
	}

	public void SetInfo(AS_AirShipQuestPointDefine def, GameObject mainObject) 
	{
		PointDef = def;
		MainObject = mainObject;
		IconArrow.SetActive (false);
		// With the collider off, the point cannot be clicked until SelectEnable(true) is called.
		GetComponent<BoxCollider> ().enabled = false;
	}

	public void SelectEnable(bool enable) 
	{
		IconArrow.SetActive (enable);
		GetComponent<BoxCollider> ().enabled = enable;
	}

	void SelectButtonClick() 
	{
		// MainObject is set only by SetInfo, so clicks before that are ignored.
		if (MainObject != null) 
		{
			MainObject.GetComponent<AS_AirshipMapClass>().SelectPoint(PointDef.id);
		}
	}

	public AS_AirShipQuestPointDefine GetPointDefine() 
	{
		return PointDef;
	}
}
