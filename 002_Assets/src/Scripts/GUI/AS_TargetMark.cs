/*
 * Animates a target marker: Show places it and shrinks it from 12 to 1 times its base scale while
 * fading it in; Hide grows it back and deactivates it at full size. Its two circles spin in
 * opposite directions.
 */
using UnityEngine;

public class AS_TargetMark : MonoBehaviour
{
	public GameObject inCircle;
	public GameObject outCircle;

	private Vector3 originalScale;
	private bool isShow = false;
	private float circleScale = MAX_SCALE;

	static private float MIN_SCALE = 1f;
	static private float MAX_SCALE = 12f;
	static private float SPEED = 50f;

	// Use this for initialization
	void Awake()
	{
		originalScale = transform.localScale;

		// Starts at full size, matching the hidden end state.
		gameObject.transform.localScale = new Vector3(originalScale.x * MAX_SCALE, originalScale.y * MAX_SCALE, 1f);
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		if(isShow)
		{
			// Shrinking from 12 to 1 takes 11/50 = 0.22 seconds.
			circleScale -= Time.deltaTime * SPEED;
			if(circleScale <= MIN_SCALE)
			{
				circleScale = MIN_SCALE;
			}
		}
		else
		{
			circleScale += Time.deltaTime * SPEED;
			if(circleScale >= MAX_SCALE)
			{
				circleScale = MAX_SCALE;
				// Deactivating stops Update until Show reactivates the object.
				gameObject.SetActive(false);
			}
		}

		tk2dBaseSprite[] tss = gameObject.GetComponentsInChildren<tk2dBaseSprite>();

		foreach(var ts in tss)
		{
			// Alpha is 1 at scale 1 and 1 - 11/12, about 0.08, at scale 12.
			ts.color = new Color(1f, 1f, 1f, 1f - ((circleScale - MIN_SCALE)/MAX_SCALE));
		}

		gameObject.transform.localScale = new Vector3(originalScale.x * circleScale, originalScale.y * circleScale, 1f);
		inCircle.transform.Rotate(Vector3.back, 90f * Time.deltaTime);
		outCircle.transform.Rotate(Vector3.back, -90f * Time.deltaTime);
	}

	public void Show(Vector3 pos)
	{
		gameObject.SetActive(true);
		gameObject.transform.position = pos;
		isShow = true;
		circleScale = MAX_SCALE;
	}

	public void Hide()
	{
		isShow = false;
	}

	public void Move(Vector3 pos)
	{
		gameObject.transform.position = pos;
	}
}
