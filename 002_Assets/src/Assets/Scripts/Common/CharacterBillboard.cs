using UnityEngine;

// Keeps a battle character facing the camera; screens that show the character flat turn it off.
public class CharacterBillboard : MonoBehaviour
{
	public void Enable(bool enable)
	{
		enabled = enable;
	}

	void LateUpdate()
	{
		transform.rotation = Camera.main.transform.rotation;
	}
}
