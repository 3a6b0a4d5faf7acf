/*
 * Scrolls a pair of background objects left in world space while scrolling is on. When the front
 * one has moved a full width, it jumps behind the other so the pair loops. CalculateWidth takes
 * the width from the first object's colliders and places the second object right after it.
 * StopScroll is ignored while alwaysScroll is set.
 */
using UnityEngine;

public class AS_3DBGLayer : MonoBehaviour {
	
	public float width;
	public float speed;
	public bool isScrolling;
	public bool alwaysScroll = false;
	private float totalMove;
	
	public GameObject[] bgObject = new GameObject[2];

	public float speedFactor = 1;
	
	void Awake ()
	{
		totalMove = 0;
	}

	void Update() {
		if (isScrolling && speed > 0)
		{
			float move = Time.deltaTime * speed * speedFactor;
			
			// Rounds the step down to a multiple of 1/128 unit. For example, 0.02 becomes
			// 0.015625, and a step under 1/128 moves nothing that frame.
			float pixelMove = move % 0.0078125f;
			move -= pixelMove;
			
			totalMove += move;
			
			if (totalMove > width)
			{
				// The leading object jumps two widths, less this frame's move, so it lands behind
				// the other. The swap then makes index 0 the leading object again.
				bgObject[0].transform.Translate(-move+width+width, 0, 0, Space.World);
				bgObject[1].transform.Translate(-move, 0, 0, Space.World);
				totalMove -= width;
				GameObject tmp = bgObject[0];
				bgObject[0] = bgObject[1];
				bgObject[1] = tmp;
			} else {
				bgObject[0].transform.Translate(-move, 0, 0, Space.World);
				bgObject[1].transform.Translate(-move, 0, 0, Space.World);
				
			}
		}
	}
	
	public void CalculateWidth ()
	{
		if (bgObject[0] != null)
		{
			Bounds _BB;
			_BB = new Bounds();
			Collider[] _ColliderArray = bgObject[0].GetComponentsInChildren<Collider>();
			foreach(Collider _Collider in _ColliderArray) {
				_BB.Encapsulate(_Collider.bounds);
			}
			width = _BB.size.x;
			if (bgObject[1] != null){
				bgObject[1].transform.position = bgObject[0].transform.position + new Vector3(width, 0, 0);
			}
		}
	}
	
	public void StartScroll ()
	{
		isScrolling = true;
	}
	
	public void StopScroll ()
	{
		if (!alwaysScroll)
			isScrolling = false;
	}
}
