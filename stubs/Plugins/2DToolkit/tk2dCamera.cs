// Stand-in for 2D Toolkit's tk2dCamera (with tk2dCameraResolutionOverride): the 2D camera. It draws nothing; it gives
// the target resolution (the stand-in screen's size), its zoom, its current resolution override (none: no automatic
// scaling, scale 1) and the engine Camera on its object.
using UnityEngine;

public class tk2dCameraResolutionOverride
{
	public enum AutoScaleMode { None, FitHeight }
	public AutoScaleMode autoScaleMode = AutoScaleMode.None;
	public float scale = 1f;
}

public class tk2dCamera : MonoBehaviour
{
	readonly tk2dCameraResolutionOverride current = new tk2dCameraResolutionOverride();

	public tk2dCameraResolutionOverride CurrentResolutionOverride { get { return current; } }
	public Vector2 TargetResolution { get { return new Vector2(Screen.width, Screen.height); } }
	public float ZoomFactor { get; set; } = 1f;
	public Camera ScreenCamera
	{
		get
		{
			Camera[] found = GetComponents<Camera>();
			return found.Length > 0 ? found[0] : gameObject.AddComponent<Camera>();
		}
	}
}
