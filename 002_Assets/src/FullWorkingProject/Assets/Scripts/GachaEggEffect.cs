using UnityEngine;

// A gacha egg: PopUp grows it into view, FadeOut fades its sprites away, Reset puts it back as it was.
public class GachaEggEffect : MonoBehaviour
{
	const float PopTime = 0.3f;
	const float FadeTime = 0.5f;
	float popTime = -1f;
	float fadeTime = -1f;

	public void Reset()
	{
		popTime = fadeTime = -1f;
		transform.localScale = Vector3.one;
		SetAlpha(1f);
	}

	public void PopUp()
	{
		popTime = 0f;
		transform.localScale = Vector3.zero;
	}

	public void FadeOut()
	{
		fadeTime = 0f;
	}

	public bool IsFadeOutEnd()
	{
		return fadeTime >= FadeTime;
	}

	void Update()
	{
		if (popTime >= 0f && popTime < PopTime)
		{
			popTime += Time.deltaTime;
			float s = Mathf.Clamp01(popTime / PopTime);
			transform.localScale = new Vector3(s, s, 1f);
		}
		if (fadeTime >= 0f && fadeTime < FadeTime)
		{
			fadeTime += Time.deltaTime;
			SetAlpha(1f - Mathf.Clamp01(fadeTime / FadeTime));
		}
	}

	void SetAlpha(float alpha)
	{
		foreach (tk2dBaseSprite sprite in GetComponentsInChildren<tk2dBaseSprite>(true))
		{
			Color c = sprite.color;
			c.a = alpha;
			sprite.color = c;
		}
	}
}
