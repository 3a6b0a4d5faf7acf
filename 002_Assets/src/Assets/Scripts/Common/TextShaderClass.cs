/*
 * Swaps this mesh's material shader to "K/Text", then disables the component.
 */
using UnityEngine;

public class TextShaderClass : MonoBehaviour
{
	void Awake ()
	{
		gameObject.GetComponent<MeshRenderer>().material.shader = Shader.Find("K/Text");
		this.enabled = false;
	}
}
