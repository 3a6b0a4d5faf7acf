/*
 * Plays a vertical grow, hold and shrink on its object after Show. The Y scale rises from 0 to 1
 * over 0.5 s, holds until 2.5 s, falls back to 0 by 3 s, and then the object deactivates itself.
 */
using UnityEngine;

public class AS_ClearPanel : MonoBehaviour
{
	
	private const float APPEAR_TIME = 0.5f;
	private const float MAX_TIME = 3.0f;
	private float DISAPPEAR_START_TIME;
	private float curTime;
	private float scaleY;
	void Awake()
	{
		DISAPPEAR_START_TIME = 2.5f;
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		curTime += Time.deltaTime;
		if(curTime < DISAPPEAR_START_TIME)
		{
			scaleY = curTime / APPEAR_TIME;
			if(scaleY > 1f)
			{
				scaleY = 1f;
			}
			gameObject.transform.localScale = new Vector3(1,scaleY,1);
		}else if(curTime < MAX_TIME)
		{
			// At curTime 2.75 the scale is (3 - 2.75) / 0.5 = 0.5.
			scaleY = (MAX_TIME - curTime) / APPEAR_TIME;
			if(scaleY < 0f)
			{
				scaleY = 0f;
			}
			gameObject.transform.localScale = new Vector3(1,scaleY,1);
		}else
		{
			gameObject.SetActive(false);
		}
	}
	public void Show()
	{
		// Resetting the timer and flattening the scale lets Show restart the animation from zero
		// at any point.
		curTime = 0f;
		gameObject.transform.localScale = new Vector3(1,0,1);
		gameObject.SetActive(true);
	}
}
