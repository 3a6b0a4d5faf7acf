/*
 * Turns this object to match a camera's orientation each time Calculate runs, optionally mirrored
 * at start.
 */
using UnityEngine;

public class AS_TK2DBillboard : MonoBehaviour
{
	public bool isFlip = false;
	private Vector3 originalScale;
	public GameObject camObj;

	public bool enabled = true;

	void Awake()
	{
	}

	// Use this for initialization
	void Start ()
	{
		originalScale = transform.localScale;
		if(isFlip)
		{
			// Negating x mirrors the sprite horizontally.
			transform.localScale = new Vector3(originalScale.x * -1f, originalScale.y, originalScale.z);
		}
	}

	// billboard
	public void Calculate()
	{
        if(enabled)
        {
            if (camObj == null)
            {
                camObj = GameObject.Find("CharCamera");
            }
            // Matches the camera's facing rather than aiming at it, so billboards stay parallel.
            this.transform.LookAt(transform.position + camObj.transform.rotation * Vector3.forward,
                camObj.transform.rotation * Vector3.up);
        }
	}

	public void Enable(bool value)
	{
        enabled = value;
    }
}
