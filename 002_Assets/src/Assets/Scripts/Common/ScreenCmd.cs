using UnityEngine;

// The screen as the UI sees it: laid out 1080 units wide.
public static class ScreenCmd
{
	/// <summary>The height of the screen in UI units, at most 1920.</summary>
	public static int HightUI()
	{
		return Mathf.Min(Screen.height * 1080 / Screen.width, 1920);
	}
}
