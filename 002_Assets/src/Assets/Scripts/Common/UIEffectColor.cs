/*
 * Fades the colour of every sprite, text mesh and renderer material on its object from ColorStart
 * to ColorEnd over LifeTime seconds; StartAlpha, FadeIn and FadeOut set only the two alphas and
 * call ReStart, and Update stops the fade when it ends, which IsEnd reports.
 */
using UnityEngine;

// Fades the colour of its object's sprite, text or material from ColorStart to ColorEnd over LifeTime.
public class UIEffectColor : MonoBehaviour
{
	public float LifeTime = 0.3f;
	public Color ColorStart = new Color(1f, 1f, 1f, 0f);
	public Color ColorEnd = Color.white;
	public bool PlayOnEnable = false;

	private Color current = Color.white;
	private float elapsed;
	private bool playing;

	void OnEnable()
	{
		if (PlayOnEnable) ReStart();
	}

	public void ReStart()
	{
		gameObject.SetActive(true);
		elapsed = 0f;
		playing = true;
		SetColor(ColorStart);
	}

	public void StartAlpha(float time)
	{
		StartAlpha(time, 0f, 1f);
	}

	public void StartAlpha(float time, float from, float to)
	{
		LifeTime = time;
		// Only the alphas change, so the RGB of ColorStart and ColorEnd stay as last set.
		ColorStart.a = from;
		ColorEnd.a = to;
		ReStart();
	}

	public void FadeIn(float time)
	{
		StartAlpha(time, 0f, 1f);
	}

	public void FadeOut(float time)
	{
		StartAlpha(time, 1f, 0f);
	}

	public void Stop()
	{
		playing = false;
	}

	public bool IsEnd()
	{
		return !playing;
	}

	public Color GetColor()
	{
		return current;
	}

	void Update()
	{
		if (!playing) return;
		elapsed += Time.deltaTime;
		// LifeTime 0.3 with 0.15 elapsed gives t 0.5, halfway; a LifeTime of 0 or less jumps
		// straight to ColorEnd.
		float t = LifeTime > 0f ? Mathf.Clamp01(elapsed / LifeTime) : 1f;
		SetColor(Color.Lerp(ColorStart, ColorEnd, t));
		if (t >= 1f) playing = false;
	}

	private void SetColor(Color c)
	{
		current = c;
		foreach (tk2dBaseSprite sprite in GetComponents<tk2dBaseSprite>()) sprite.color = c;
		foreach (tk2dTextMesh text in GetComponents<tk2dTextMesh>()) text.color = c;
		foreach (TextMesh text in GetComponents<TextMesh>()) text.color = c;
		foreach (Renderer r in GetComponents<Renderer>()) r.material.color = c;
	}
}
