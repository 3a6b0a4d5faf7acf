using UnityEngine;

// The battle's help and tutorial popup: Reset puts it away, Show pops it up, Hide closes it.
public class AS_BattlePopup : MonoBehaviour
{
	public void Reset()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
