/*
 * Keeps a quad turned the same way as the object named "3DBGCamera" by copying that camera's
 * forward and up each frame, in edit mode too, with z-scale fixed at 1.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AS_QuadBillboard : MonoBehaviour {

	//缓存

	private GameObject bgCameraObj;  // 相机对象
	private float scaleZ = 1f;  // z轴大小
	void Awake(){

		bgCameraObj  = GameObject.Find("3DBGCamera");

		transform.localScale = new Vector3 (transform.localScale.x , transform.localScale.y, scaleZ);
	}
	// Update is called once per frame
	void Update ()
    {
		transform.LookAt (transform.position + bgCameraObj.transform.rotation * Vector3.forward,
			bgCameraObj.transform.rotation * Vector3.up);

	} 
}
