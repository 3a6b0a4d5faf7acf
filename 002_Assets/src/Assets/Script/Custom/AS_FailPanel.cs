/*
 * Plays a timed vertical pop on its own object. It grows over 0.5s, holds, shrinks over the last
 * 0.5s of a 3s life and then deactivates itself. Show restarts the timer from zero height, and
 * Hide stops it at once.
 */
using UnityEngine;
/// <summary>
/// A s_ fail panel.
/// </summary>
public class AS_FailPanel : MonoBehaviour {
	private const float APPEAR_TIME = 0.5f;
	private const float MAX_TIME = 3f;
	private float DISAPPEAR_START_TIME;

	private float curTime;
	private float scaleY;
	// Use this for initialization
	void Awake()
	{
		DISAPPEAR_START_TIME = MAX_TIME - APPEAR_TIME;
	}
	void Start () {
		
	}
	
	/* --------------------------------------------------------- */
	void Update () {
		curTime += Time.deltaTime;
		if(curTime < DISAPPEAR_START_TIME)
		{
			scaleY = curTime / APPEAR_TIME;
			if(scaleY > 1f)
				scaleY = 1f;
			gameObject.transform.localScale = new Vector3(1f, scaleY, 1f);
		}
		else if(curTime < MAX_TIME)
		{
			// Shrink starts at 2.5s. For example, at 2.75s scaleY = 0.25/0.5 = 0.5.
			scaleY = (MAX_TIME-curTime) / APPEAR_TIME;
			if(scaleY < 0f)
				scaleY = 0f;
			gameObject.transform.localScale = new Vector3(1f, scaleY, 1f);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	/* --------------------------------------------------------- */
	public void Show() {
		curTime = 0f;
		gameObject.transform.localScale = new Vector3(1f, 0f, 1f);
		gameObject.SetActive(true);
	}
	public void Hide() {
		curTime = 0f;
		gameObject.SetActive(false);
	}
}
