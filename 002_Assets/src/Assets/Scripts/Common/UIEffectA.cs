using UnityEngine;

// Makes its object's sprite blink: the alpha goes down and up again every LifeTime seconds.
public class UIEffectA : MonoBehaviour
{
	public float LifeTime = 1f;
	public float AlphaMin = 0.3f;

	private float elapsed;

	public void Reset()
	{
		elapsed = 0f;
		SetAlpha(1f);
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = LifeTime > 0f ? Mathf.PingPong(elapsed * 2f / LifeTime, 1f) : 0f;
		SetAlpha(Mathf.Lerp(1f, AlphaMin, t));
	}

	private void SetAlpha(float a)
	{
		foreach (tk2dBaseSprite sprite in GetComponents<tk2dBaseSprite>())
		{
			Color c = sprite.color;
			c.a = a;
			sprite.color = c;
		}
	}
}
