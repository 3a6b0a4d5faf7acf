/*
 * Shows one of five tk2d sprite labels at a world position, animates it by type, then fades and
 * shrinks it before hiding the object. Show sets the sprite, lifetime and scales for the type and
 * starts WaitPlaying. Each frame, WaitPlaying either runs the type's own motion or, in the last
 * 0.3 s, the shared fade.
 */
using UnityEngine;
using System.Collections;

public class AS_HitText : MonoBehaviour
{
	public bool isActive = false;

	public float curTime;
	public float totalTime;

	private AS_HitTextType type;

	private tk2dBaseSprite sprite;

	/// <summary>
	/// Indexed by the integer value of AS_HitTextType, so the enum order must match these five
	/// names.
	/// </summary>
	private readonly string[] spriteName = new string[] {
		"fusion", "critical", "overkill", "act_charge", "resist"
	};

	private readonly float FADEOUT_TIME = 0.3f;

	public float startScale = 1.0f;
	public float endScale = 1.0f;

	public float hideScale = 0.5f;

	void Awake()
	{
		sprite = gameObject.GetComponent<tk2dBaseSprite>();
		gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	public void Show(AS_HitTextType _type, float x, float y, float z)
	{
		type = _type;

		gameObject.SetActive(true);
		isActive = true;
		
		transform.position = new Vector3(x, y, z);
		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		curTime = 0;

		sprite.SetSprite(spriteName[(int)type]);

		// A type not listed here keeps totalTime and the scales from the previous Show.
		switch (type) {
			case AS_HitTextType.ActCharge:
				totalTime = 0.8f + FADEOUT_TIME;
				startScale = 1.0f;
				endScale = 1.0f;
				break;

			case AS_HitTextType.Critical:
				totalTime = 0.3f + FADEOUT_TIME;
				startScale = 0.5f;
				endScale = 1.5f;
				break;

			case AS_HitTextType.Fusion:
				totalTime = 1.3f + FADEOUT_TIME;
				startScale = 1.0f;
				endScale = 1.0f;
				break;

			case AS_HitTextType.Overkill:
				totalTime = 1.3f + FADEOUT_TIME;
				startScale = 1.0f;
				endScale = 1.0f;
				break;

			case AS_HitTextType.Resist:
				totalTime = 1.0f + FADEOUT_TIME;
				startScale = 1.0f;
				endScale = 1.0f;
				break;
        }
		
		gameObject.transform.localScale = new Vector3(startScale, startScale, 1.0f);
		sprite.color = new Color(1.0f, 1.0f, 1.0f, 1f);
	
		StartCoroutine(WaitPlaying());
	}
	
	private IEnumerator WaitPlaying()
	{
		do {
			yield return null;

			curTime += Time.deltaTime;

			float timeLeft = totalTime - curTime;

			if (timeLeft <= FADEOUT_TIME) {
				float fadeAlpha = Mathf.Cos (((Mathf.PI * 0.5f) * (1f - (timeLeft / FADEOUT_TIME))));
				sprite.color = new Color(1.0f, 1.0f, 1.0f, fadeAlpha);

				// During the fade, scale moves from endScale to hideScale as alpha drops: with
				// endScale 1.0 and alpha 0.5, scale is 1.0 + (0.5 − 1.0) × 0.5 = 0.75.
				float scale = endScale + (hideScale - endScale) * (1f - fadeAlpha);
				gameObject.transform.localScale = new Vector3 (scale, scale, 1.0f);
			} else {
				switch (type) {
					case AS_HitTextType.Critical:
						// For Critical, totalTime is 0.6, so this branch runs only while curTime
						// is below 0.3. At 0.15 the ratio is sin(π/8) ≈ 0.38 and the scale is
						// about 0.88.
						float scaleRatio = Mathf.Sin ((Mathf.PI * 0.5f) * curTime / totalTime);
						float scale2 = startScale + (endScale - startScale) * scaleRatio;
						gameObject.transform.localScale = new Vector3 (scale2, scale2, 1.0f);
						break;

					case AS_HitTextType.ActCharge:
						// Rises 2 units per second, about 1.6 units over the 0.8 s before the
						// fade.
						gameObject.transform.position += new Vector3(0.0f, Time.deltaTime * 2.0f, 0.0f);
						break;
				}
			}
		} while (curTime < totalTime);
		
		isActive = false;
		gameObject.SetActive(false);
	}
}
