using System.Collections;
using UnityEngine;

public enum NUMBER_EFFECT { STRIGHT, DIGIT_MOVE, DIGIT_SCALE, CURVE_LEFT, CURVE_RIGHT, REPLAY_DELAY }

// How a hit or heal number flies off from where it was put, then hides (to be used again).
public class NumberEffectClass : MonoBehaviour
{
	/// <summary>Rises a little.</summary>
	public void DigitMoveEffect() { Play(new Vector3(0f, 40f, 0f), 0f, 1f, 0.6f); }

	/// <summary>Lands from twice its size.</summary>
	public void DigitScaleEffect() { Play(Vector3.zero, 0f, 2f, 1f); }

	/// <summary>Jumps in an arc to the right or to the left.</summary>
	public void CurveEffect(bool right) { Play(new Vector3(right ? 120f : -120f, -60f, 0f), 120f, 1f, 0.8f); }

	/// <summary>Goes straight up to toY at speed units a second.</summary>
	public void StraightEffect(float toY, float speed)
	{
		float distance = toY - transform.localPosition.y;
		Play(new Vector3(0f, distance, 0f), 0f, 1f, Mathf.Abs(distance) / speed);
	}

	void Play(Vector3 offset, float arc, float startScale, float time)
	{
		StopAllCoroutines();
		StartCoroutine(Effect(transform.localPosition, offset, arc, startScale, time));
	}

	IEnumerator Effect(Vector3 start, Vector3 offset, float arc, float startScale, float time)
	{
		Vector3 scale = transform.localScale;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			float f = t / time;
			transform.localPosition = start + offset * f + new Vector3(0f, arc * 4f * f * (1f - f), 0f);
			float s = Mathf.Lerp(startScale, 1f, f * 4f);
			transform.localScale = new Vector3(scale.x * s, scale.y * s, scale.z);
			yield return null;
		}
		transform.localPosition = start + offset;
		transform.localScale = scale;
		gameObject.SetActive(false);
	}
}
