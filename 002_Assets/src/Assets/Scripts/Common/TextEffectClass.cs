/*
 * Draws this object's text once through its own Camera into a new RenderTexture and puts that
 * texture on targetObj's renderer, which then displays the text as an image. Afterwards the object
 * deactivates itself, and with AutoDestroy set it detaches and destroys itself. With AutoDestroy
 * off, ReRender can later draw new text into the same texture.
 */
using UnityEngine;

public class TextEffectClass : MonoBehaviour {
	public GameObject targetObj = null;
	public int width = 256, hight = 64;
	public bool AutoDestroy = true;

	void Start()
	{
		if (AutoDestroy == true) transform.parent = null;	//For Boost

		if (targetObj == null) return;

		transform.localScale = new Vector3(1, 1, 1);
		transform.localPosition = new Vector3(0, 0, 1000);

		RenderTexture rt = new RenderTexture(width, hight, 1, RenderTextureFormat.ARGB32);

		Renderer r = targetObj.GetComponent<Renderer>();
		r.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		r.material.mainTexture = rt;

		r.enabled = true;
		// Keeps the target's height and widens it to the texture's aspect ratio: a 256x64 texture
		// at y scale 2 gives x scale 8.
		r.transform.localScale = new Vector3(r.transform.localScale.y * width / hight, r.transform.localScale.y, 1);
		GetComponent<MeshRenderer>().enabled = true;
		
		GetComponent<Camera>().targetTexture = rt;

		GetComponent<Camera>().Render();

		// Render has already run synchronously, so the texture keeps the image after the object is
		// deactivated.
		gameObject.SetActive(false);

		GetComponent<MeshRenderer>().enabled = false;	//For Perform

		if (AutoDestroy == true) GetComponent<Camera>().targetTexture = null;

		if (AutoDestroy == true) Destroy(gameObject);
	}

	public void ReRender()
	{
		GetComponent<MeshRenderer>().enabled = true;	//For Perform
		GetComponent<Camera>().Render();
		GetComponent<MeshRenderer>().enabled = false;	//For Perform
	}

	public void ReRender(string str)
	{
		GetComponent<TextMesh>().text = str;
		// Start left the object inactive, so it is reactivated before drawing.
		gameObject.SetActive(true);
		ReRender();
	}

	public void UpdateTargetObject(GameObject obj)
	{
		targetObj = obj;

		Renderer r = targetObj.GetComponent<Renderer>();
		r.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		r.material.mainTexture = GetComponent<Camera>().targetTexture;

		r.enabled = true;
		r.transform.localScale = new Vector3(r.transform.localScale.y * width / hight, r.transform.localScale.y, 1);
	}
}
