/*
 * Each frame, adds uvAnimationRate per second to a texture offset and applies it to the named
 * texture on one material, which scrolls that texture.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour {
	public int materialIndex = 0;
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	
	Vector2 uvOffset = Vector2.zero;

	void LateUpdate() {
		// The offset keeps growing while the renderer is disabled, so the scroll resumes at the
		// elapsed position.
		uvOffset += ( uvAnimationRate * Time.deltaTime );
		if (GetComponent<Renderer>().enabled) {
			GetComponent<Renderer>().materials[ materialIndex ].SetTextureOffset( textureName, uvOffset );
		}
	}

	public void editUpdate()
	{
		uvOffset += ( uvAnimationRate * Time.deltaTime * 1000f);
		if( GetComponent<Renderer>().enabled )
		{
			GetComponent<Renderer>().materials[ materialIndex ].SetTextureOffset( textureName, uvOffset );
		}
	}
}
