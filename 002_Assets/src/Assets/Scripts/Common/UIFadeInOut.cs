using UnityEngine;

// The screens' show and hide effects: moves its object along x (MoveEffect) or y (MoveEffectV), pops its scale up
// from a start through a peak to 1 (ScaleEffect) or shrinks it to 0 (ScaleHideEffect), over time. Speeds are units of
// position or of scale per second; "ease" slows the motion down towards its end.
public class UIFadeInOut : MonoBehaviour
{
	public static float DefSpeed = 4000f;
	const float DefScaleSpeed = 5f;
	const float DefScalePeak = 1.1f;

	float[] movePath, scalePath;
	float moveSpeed, scaleSpeed, moveDone, scaleDone;
	bool moveV, moveEase, scaleEase, hiding, hideDeactivate, paused;

	public void MoveEffect(float to, bool ease) { MoveEffect(transform.localPosition.x, to, DefSpeed, ease); }
	public void MoveEffect(float from, float to) { MoveEffect(from, to, DefSpeed, false); }
	public void MoveEffect(float from, float to, bool ease) { MoveEffect(from, to, DefSpeed, ease); }
	public void MoveEffect(float from, float to, float speed, bool ease = false) { StartMove(false, from, to, speed, ease); }

	public void MoveEffectV(float from, float to) { MoveEffectV(from, to, DefSpeed, false); }
	public void MoveEffectV(float from, float to, float speed, bool ease = false) { StartMove(true, from, to, speed, ease); }

	public void ScaleEffect(float from, bool ease = false) { ScaleEffect(from, DefScalePeak, DefScaleSpeed, ease); }
	public void ScaleEffect(float from, float peak, float speed, bool ease = false)
	{
		StartScale(new[] { from, peak, 1f }, speed, ease, false, false);
	}

	/// <summary>Shrinks to 0, then hides the object.</summary>
	public void ScaleHideEffect(bool ease = false) { ScaleHideEffect(DefScaleSpeed, ease); }
	public void ScaleHideEffect(float speed, bool ease) { StartScale(new[] { transform.localScale.x, 0f }, speed, ease, true, true); }
	/// <summary>Shrinks to 0 and leaves the object active.</summary>
	public void ScaleHideEffectEx(bool ease) { StartScale(new[] { transform.localScale.x, 0f }, DefScaleSpeed, ease, true, false); }

	public bool IsMoveEnd() { return movePath == null; }
	public bool IsScaleEnd() { return scalePath == null; }
	public bool IsScaleState() { return scalePath != null; }
	public bool IsScaleHideEnd() { return scalePath == null || !hiding; }
	public void Pause(bool pause) { paused = pause; }

	void StartMove(bool vertical, float from, float to, float speed, bool ease)
	{
		moveV = vertical;
		movePath = new[] { from, to };
		moveSpeed = speed;
		moveEase = ease;
		moveDone = 0f;
		SetPos(from);
	}

	void StartScale(float[] path, float speed, bool ease, bool hide, bool deactivate)
	{
		scalePath = path;
		scaleSpeed = speed;
		scaleEase = ease;
		hiding = hide;
		hideDeactivate = deactivate;
		scaleDone = 0f;
		SetScale(path[0]);
	}

	void Update()
	{
		if (paused) return;
		if (movePath != null)
		{
			moveDone += moveSpeed * Time.deltaTime;
			SetPos(Along(movePath, moveDone, moveEase));
			if (moveDone >= Length(movePath)) movePath = null;
		}
		if (scalePath != null)
		{
			scaleDone += scaleSpeed * Time.deltaTime;
			SetScale(Along(scalePath, scaleDone, scaleEase));
			if (scaleDone >= Length(scalePath))
			{
				scalePath = null;
				if (hiding && hideDeactivate) gameObject.SetActive(false);
			}
		}
	}

	static float Length(float[] path)
	{
		float length = 0f;
		for (int i = 1; i < path.Length; i++) length += Mathf.Abs(path[i] - path[i - 1]);
		return length;
	}

	/// <summary>The value a distance along the path (from point to point), eased if asked.</summary>
	static float Along(float[] path, float distance, bool ease)
	{
		float length = Length(path);
		if (length <= 0f || distance >= length) return path[path.Length - 1];
		float t = distance / length;
		if (ease) t = 1f - (1f - t) * (1f - t);
		float d = t * length;
		for (int i = 1; i < path.Length; i++)
		{
			float step = Mathf.Abs(path[i] - path[i - 1]);
			if (d <= step) return Mathf.Lerp(path[i - 1], path[i], step > 0f ? d / step : 1f);
			d -= step;
		}
		return path[path.Length - 1];
	}

	void SetPos(float value)
	{
		Vector3 p = transform.localPosition;
		if (moveV) p.y = value; else p.x = value;
		transform.localPosition = p;
	}

	void SetScale(float value)
	{
		transform.localScale = new Vector3(value, value, transform.localScale.z);
	}
}
