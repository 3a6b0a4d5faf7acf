/*
 * Each frame turns this object to face back along the 3DBGCamera object's view, with the same up
 * direction, then tips it 90 degrees about X.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AS_3DBGBillboard : MonoBehaviour
{
	GameObject bgCameraObj;
	
	void Awake ()
	{
		bgCameraObj = GameObject.Find ("3DBGCamera");
	}
	
	void Update ()
	{
		transform.LookAt(transform.position + bgCameraObj.transform.rotation * Vector3.back, bgCameraObj.transform.rotation * Vector3.up);
		transform.Rotate(90, 0, 0);
	}
}
