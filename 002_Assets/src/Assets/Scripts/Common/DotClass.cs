using UnityEngine;

// A page dot of a paged list or banner: its "On" child is lit on the current page.
public class DotClass : MonoBehaviour
{
	public void SetState(bool on)
	{
		transform.Find("On").gameObject.SetActive(on);
	}
}
