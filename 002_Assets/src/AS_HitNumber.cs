/*
 * Pops a tk2d text number up at a world position, grows it, lifts it and fades it out over one
 * second, then hides the object for reuse. Each public Show variant picks a color and an end scale
 * and passes them to the string overload. That overload resets the state and starts the
 * WaitPlaying coroutine, and isActive stays true until that coroutine finishes.
 */
using UnityEngine;
using System.Collections;

public class AS_HitNumber : MonoBehaviour
{
	public bool isActive = false;
	
	public float curTime;
	public float totalTime;

	private Vector3 originalScale;
	private Vector3 originalPos;
	
	private tk2dTextMesh textMesh;

	private readonly float LIFE_TIME = 1.0f;
	private readonly float SCALE_TIME = 0.8f;
	private readonly float FADEOUT_TIME = 0.2f;

	private readonly float Y_MOVE = 2.0f;

	public float startScale = 0.2f;
	public float endScale = 1.0f;

	private float r = 1.0f;
	private float g = 1.0f;
	private float b = 1.0f;

	void Awake()
	{
		textMesh = gameObject.GetComponent<tk2dTextMesh>();
		gameObject.SetActive(false);

		// Captured before any Show, since every later scale is a multiple of this base.
		originalScale = gameObject.transform.localScale;
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	public void Show(int number, float x, float y, float z, bool isCritical)
	{
		Color tColor = new Color(1.0f, 1f, 1f);

		if (isCritical == true) {
			tColor.g = 0f;
			tColor.b = 0f;
			// Critical hits pass Y_MOVE (2.0) as the end scale, so they grow to twice the final
			// size of normal hits, which end at 1.0.
			Show(number.ToString(), x, y, z, tColor, 0.2f, Y_MOVE);
		} else {
			Show(number.ToString(), x, y, z, tColor, 0.2f, 1.0f);
		}
	}

	public void ShowHeal(int number, float x, float y, float z)
	{
		Show(number.ToString(), x, y, z, new Color(0.5f, 1.0f, 0.5f), 0.2f, 1.0f);
	}

	public void ShowPoison(int number, float x, float y, float z, float size)
	{
		Show(number.ToString(), x, y, z, new Color(1.0f, 0.5f, 1.0f), 0.2f, size);
	}

    public void ShowBleed(int number, float x, float y, float z, float size)
    {
        Show(number.ToString(), x, y, z, new Color(1.0f, 0.0f, 0.0f), 0.2f, size);
    }

    public void ShowReflectHit(int number, float x, float y, float z)
    {
        Show(number.ToString(), x, y, z, new Color(1.0f, 0.5f, 0.5f), 0.2f, Y_MOVE);
    }
    
    public void Show(string str, float x, float y, float z, Color color, float _startScale, float _endScale)
	{
		startScale = _startScale;
		endScale = _endScale;
		
		// The object must be active before StartCoroutine. Each call starts another coroutine, and
		// one still running keeps advancing the same curTime.
		gameObject.SetActive(true);
		isActive = true;

		originalPos = new Vector3(x, y, z);
		transform.position = originalPos;

		curTime = 0;
		totalTime = LIFE_TIME;

		textMesh.text = str;
		textMesh.Commit();

		r = color.r;
		g = color.g;
		b = color.b;
		textMesh.color = new Color (r, g, b, 1f);

		gameObject.transform.localScale = originalScale;
		
		StartCoroutine(WaitPlaying());
	}
	
	private IEnumerator WaitPlaying()
	{
		float timeLeft = 0f;

		do {
			yield return null;

			curTime += Time.deltaTime;

			timeLeft = totalTime - curTime;
			
			if (timeLeft <= FADEOUT_TIME) {
				// Alpha follows a quarter cosine over the last 0.2 s: timeLeft 0.1 gives cos(π/4)
				// ≈ 0.71, and timeLeft 0 gives 0.
				textMesh.color = new Color (r, g, b, Mathf.Cos (((Mathf.PI * 0.5f) * (1f - (timeLeft / FADEOUT_TIME)))));
			}

			float ratio = 1.0f;
			if (curTime <= SCALE_TIME) {
				// Ease-out over 0.8 s: at curTime 0.4 the ratio is sin(π/4) ≈ 0.71, so a normal
				// hit has scale 0.2 + 0.8 × 0.71 ≈ 0.77 and has risen 1.41 units. After 0.8 s the
				// ratio stays 1, holding the number 2 units up.
				ratio = Mathf.Sin ((Mathf.PI * 0.5f) * curTime / SCALE_TIME);
				float scale = startScale + (endScale - startScale) * ratio;
				gameObject.transform.localScale = originalScale * scale;
			}

			transform.position = new Vector3 (originalPos.x, originalPos.y + ratio * Y_MOVE, originalPos.z);
		} while (curTime < totalTime);
		
		isActive = false;
		gameObject.SetActive(false);
	}
}
