/*
 * Swaps a background image: the new texture goes on meshBGNext, which fades in on top, then after
 * FadeTime it moves to meshBG and meshBGNext is hidden.
 */
using System.Collections;
using UnityEngine;

public class MS_DramaBGClass : MonoBehaviour
{
	public GameObject BlackBG;

	public MeshRenderer meshBG;

	public MeshRenderer meshBGNext;

	public float FadeTime = 0.3f;

	private string BGName = string.Empty;

	public void SetBG(string bg, Texture texture, bool effect = true)
	{
		BGName = bg;
		// Cancels a pending coNextBG so an earlier swap cannot hide meshBGNext partway through
		// this fade.
		StopAllCoroutines();
		meshBGNext.material.mainTexture = texture;
		meshBGNext.gameObject.SetActive(true);
		// BlackBG backs the fade only while meshBG has no texture yet.
		BlackBG.SetActive((meshBG.material.mainTexture == null) ? true : false);
		if (effect)
		{
			meshBGNext.gameObject.GetComponent<UIEffectColor>().StartAlpha(FadeTime, 0f, 1f);
			StartCoroutine(coNextBG());
		}
		else
		{
			meshBGNext.gameObject.GetComponent<UIEffectColor>().StartAlpha(FadeTime, 1f, 1f);
			ShowNextBG();
		}
	}

	private IEnumerator coNextBG()
	{
		yield return new WaitForSeconds(FadeTime);
		meshBG.material.mainTexture = meshBGNext.material.mainTexture;
		meshBG.enabled = true;
		meshBGNext.material.mainTexture = null;
		meshBGNext.gameObject.SetActive(false);
		BlackBG.SetActive(false);
	}

	private void ShowNextBG()
	{
		meshBG.material.mainTexture = meshBGNext.material.mainTexture;
		meshBG.enabled = true;
		meshBGNext.material.mainTexture = null;
		meshBGNext.gameObject.SetActive(false);
		BlackBG.SetActive(false);
	}

	public void ClearBG()
	{
		// Only hides the renderer; the texture stays, so the next SetBG shows no BlackBG.
		meshBG.enabled = false;
	}
}
