/*
 * Keeps the tk2d camera's zoom matched to its target resolution. Start and each FixedUpdate call
 * AdjustScale when the resolution differs from the last one stored, and AdjustScale picks the zoom
 * from the aspect ratio.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AS_2DCameraFit : MonoBehaviour {
	
	private tk2dCamera camera2d;
	public float lastScreenWidth;
	public float lastScreenHeight;
	
	void Start() {
		camera2d = GetComponent<tk2dCamera>();
		AdjustScale();
    }

	void FixedUpdate()
	{
		Vector2 screen = camera2d.TargetResolution;
		if (lastScreenWidth != screen.x || lastScreenHeight != screen.y)
			AdjustScale();
	}
	
	void AdjustScale()
	{
		Vector2 screen = camera2d.TargetResolution;
		lastScreenWidth = screen.x;
		lastScreenHeight = screen.y;	
		
		float sAspect = 3f/4f;
		float sTargetAspect = (float)screen.x/(float)screen.y;
		camera2d = GetComponent<tk2dCamera>();
		AS_Log.Log("aspect: "+sTargetAspect);
		// This is an exact float comparison: 768x1024 gives 0.75 and gets zoom 1.19, while any
		// other ratio gets 1.
		if (sTargetAspect == sAspect)
		{
			camera2d.ZoomFactor = 1.19f;
		} else {
			camera2d.ZoomFactor = 1f;
		}
	}
}
