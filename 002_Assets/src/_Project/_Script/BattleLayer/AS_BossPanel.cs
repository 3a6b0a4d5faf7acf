using UnityEngine;

// The banner of a battle's start or a boss's arrival: shows, then hides itself.
public class AS_BossPanel : MonoBehaviour
{
	const float ShowTime = 1.5f;
	float timeLeft;

	public void Show()
	{
		gameObject.SetActive(true);
		timeLeft = ShowTime;
	}

	void Update()
	{
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0f) gameObject.SetActive(false);
	}
}
