/*
 * Shows an icon texture on a MeshRenderer, either fetched by id through AS_AssetsBundleManageClass
 * or passed in directly. Each setter bumps loadVersion, finds the renderer on this object if none
 * is assigned, and hides it for id 0. Otherwise it applies an already loaded texture at once, or
 * starts LoadIcon to wait for the bundle. Because of the loadVersion check, only the newest
 * request can reach the renderer. Item and ticket icons can also rescale the renderer to the
 * texture's pixel size.
 */
using UnityEngine;
using System.Collections;

public class MS_SlotIconClass : MonoBehaviour
{
	public MeshRenderer IconRenderer;
	public int maskType = 0;

	public int AutoLoadID = -1;
	public bool AutoResize = true;

	/// <summary>
	/// Incremented by every icon setter; a waiting LoadIcon compares its snapshot against this to
	/// tell whether a newer request has replaced it.
	/// </summary>
	int loadVersion = 0;

	void Start()
	{
	}

	public void SetIcon(int id, int type = 0)
	{
		loadVersion++;
		maskType = type;

		// loadVersion is already bumped before this check, so a pending load is cancelled even
		// when no MeshRenderer is found and the method returns.
		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>(); if(IconRenderer == null) return;

		AutoLoadID = -1;
		if(id == 0)
		{
			IconRenderer.enabled = false;
		}
		else
		{
			AssetsBundleObj abObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(id, false);
			if(abObj.Loaded == true)
			{
				IconRenderer.gameObject.SetActive(true);
				IconRenderer.enabled = true;
				IconRenderer.material.mainTexture = abObj.texture;
				SetMask();
			}
			else
			{
				// The object is activated before StartCoroutine because Unity cannot start a
				// coroutine on an inactive GameObject.
				gameObject.SetActive(true);
				// Hidden until the load completes, so the previous texture is not shown in the
				// meantime.
				IconRenderer.enabled = false;
				StartCoroutine(LoadIcon(abObj, false));
			}
		}
	}
	
	public void SetQuestIcon(int id)
	{
		loadVersion++;
		maskType = 0;

		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>(); if(IconRenderer == null) return;

		AutoLoadID = -1;
		if(id == 0)
		{
			IconRenderer.enabled = false;
		}
		else
		{
			AssetsBundleObj abObj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(id, false);
			if(abObj.Loaded == true)
			{
				IconRenderer.gameObject.SetActive(true);
				IconRenderer.enabled = true;
				IconRenderer.material.mainTexture = abObj.texture;
			}
			else
			{
				gameObject.SetActive(true);
				IconRenderer.enabled = false;
				StartCoroutine(LoadIcon(abObj, false));
			}
		}
	}

	public void SetItemIcon(int id, int type = 0)
	{
		loadVersion++;
		maskType = type;

		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>(); if(IconRenderer == null) return;
		
		AutoLoadID = -1;
		if(id == 0)
		{
			IconRenderer.enabled = false;
		}
		else
		{
			AssetsBundleObj abObj = AS_AssetsBundleManageClass.instance.LoadItemIcon(id, false);
			if(abObj.Loaded == true)
			{
				IconRenderer.gameObject.SetActive(true);
				IconRenderer.enabled = true;
				IconRenderer.material.mainTexture = abObj.texture;

				// Scales one unit per pixel: for example, a 128x64 texture sets localScale to
				// (128, 64, 1).
				if(AutoResize == true && abObj.texture != null)
					IconRenderer.transform.localScale = new Vector3(abObj.texture.width, abObj.texture.height, 1f);

				SetMask();
			}
			else
			{
				gameObject.SetActive(true);
				IconRenderer.enabled = false;
				// Passing true makes LoadIcon apply the same pixel-size resize; SetIcon and
				// SetQuestIcon pass false.
				StartCoroutine(LoadIcon(abObj, true));
			}
		}
	}

	public void SetTicketIcon(int id, int type = 0)
	{
		loadVersion++;
		maskType = type;

		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>(); if(IconRenderer == null) return;
		
		AutoLoadID = -1;
		if(id == 0)
		{
			IconRenderer.enabled = false;
		}
		else
		{
			AssetsBundleObj abObj = AS_AssetsBundleManageClass.instance.LoadTicketIcon(id, false);
			if(abObj.Loaded == true)
			{
				IconRenderer.gameObject.SetActive(true);
				IconRenderer.enabled = true;
				IconRenderer.material.mainTexture = abObj.texture;

				if(AutoResize == true && abObj.texture != null)
					IconRenderer.transform.localScale = new Vector3(abObj.texture.width, abObj.texture.height, 1f);

				SetMask();
			}
			else
			{
				gameObject.SetActive(true);
				IconRenderer.enabled = false;
				StartCoroutine(LoadIcon(abObj, true));
			}
		}
	}

	IEnumerator LoadIcon(AssetsBundleObj ABObj, bool nativeSize = false)
	{
		// For example, request A snapshots 3, then a later setter bumps loadVersion to 4; when A's
		// bundle finishes, 3 != 4, so A exits without touching the renderer.
		int version = loadVersion;
		while(ABObj.Loaded == false) yield return null;
		if(version != loadVersion) yield break;
		IconRenderer.gameObject.SetActive(true);
		IconRenderer.enabled = true;
		IconRenderer.material.mainTexture = ABObj.texture;

		if(AutoResize == true && nativeSize == true && ABObj.texture != null)
			IconRenderer.transform.localScale = new Vector3(ABObj.texture.width, ABObj.texture.height, 1f);

		SetMask();
	}

	public void SetIcon(Texture texture, int type = 0)
	{
		loadVersion++;
		maskType = type;

		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>(); if(IconRenderer == null) return;
		
		// A null texture only hides the renderer; the material keeps its old mainTexture.
		if(texture == null)
		{
			IconRenderer.enabled = false;
		}
		else
		{
			IconRenderer.gameObject.SetActive(true);
			IconRenderer.enabled = true;
			IconRenderer.material.mainTexture = texture;
			SetMask();
		}
	}

	/// <summary>
	/// Copies the other slot's current texture; maskType, scale and mask are left as they are.
	/// </summary>
	public void SetIcon(MS_SlotIconClass slot)
	{
		loadVersion++;
		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>();

		IconRenderer.gameObject.SetActive(true);
		IconRenderer.enabled = true;
		IconRenderer.material.mainTexture = slot.IconRenderer.material.mainTexture;
	}

	public Texture GetIcon()
	{
		return IconRenderer.material.mainTexture;
	}

	public void SetColor(Color c)
	{
		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>(); if(IconRenderer == null) return;

		IconRenderer.material.color = c;
	}

	public void SetCutOut(bool enable)
	{
		if(IconRenderer == null) IconRenderer = GetComponent<MeshRenderer>(); if(IconRenderer == null) return;

		// The shader float _CutOut is set to 1 when enabled and 0 otherwise.
		IconRenderer.material.SetFloat("_CutOut", enable?1f:0f);
	}

	void SetMask()
	{
	}
}
