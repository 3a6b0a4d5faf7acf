using UnityEngine;

// A round gauge (a skill's charge): its "Bar" child turns with the fill, from 0 (empty) to 1 (full).
public class CircleBarClass : MonoBehaviour
{
	public void SetPos(float pos)
	{
		transform.Find("Bar").localEulerAngles = new Vector3(0f, 0f, -360f * Mathf.Clamp01(pos));
	}
}
