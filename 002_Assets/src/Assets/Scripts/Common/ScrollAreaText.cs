/*
 * Shows this object's renderer only while its world y lies inside the visible window of a tk2d
 * scrollable area, inset at both ends by the frameSize fraction.
 */
using UnityEngine;

public class ScrollAreaText : MonoBehaviour {

	public GameObject ScrollableArea;
	public float frameSize;

	private float top;
	private float bottom;
	
	void Awake() {
		if (ScrollableArea != null) {
			tk2dUIScrollableArea area = ScrollableArea.GetComponent<tk2dUIScrollableArea>();

			frameSize = frameSize <= 0f ? 0.05f : frameSize;
			// The window is fixed in Awake from the area's position at that time; for example, a
			// length of 10 at scale 1 gives an inset of 0.5.
			float frameLength = area.VisibleAreaLength * ScrollableArea.transform.localScale.y * frameSize;

			top = ScrollableArea.transform.position.y - frameLength;
			bottom = ScrollableArea.transform.position.y - area.VisibleAreaLength * ScrollableArea.transform.localScale.y + frameLength;
		}
	}
	
	void LateUpdate() {
		if (ScrollableArea != null) {
			gameObject.GetComponent<Renderer>().enabled = !(transform.position.y > top || transform.position.y < bottom);
		}
	}
}
