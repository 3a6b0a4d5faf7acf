/*
 * Plays the title-page logo sequence. Both logos are hidden on Awake. A coroutine then fades them
 * in, holds them, fades them out, fades in the Cover child, and loads AS_TitleScene once the
 * cover's LifeTime has passed.
 */
using UnityEngine;
using System.Collections;

public class AS_LogoClass : MonoBehaviour {

	public GameObject Logo;
	public GameObject LogoEvtanix;

	void Awake(){

		Logo.SetActive(false);
		// LogoEvtanix is optional, and every use of it below is guarded by a null check on the
		// object or its effect.
		if(LogoEvtanix != null){
			LogoEvtanix.SetActive(false);
		}
	}

	void Start ()
	{
		StartCoroutine(StartEffect());
	}

	// 演出させる
	private IEnumerator StartEffect()
	{
		yield return new WaitForSeconds(0.1f);

		UIEffectColor logoEffect = Logo.GetComponent<UIEffectColor>();
		UIEffectColor logoEvtanixEffect = null ;
		if(LogoEvtanix != null){
			logoEvtanixEffect = LogoEvtanix.GetComponent<UIEffectColor>();
		}
		Logo.SetActive(true);
		logoEffect.StartAlpha(0.25f);
		if(LogoEvtanix != null){
			LogoEvtanix.SetActive(true);
		}
		if(logoEvtanixEffect != null){
			logoEvtanixEffect.StartAlpha(0.3f);
		}

		// The hold lasts the logo effect's LifeTime plus 0.6 seconds, so the fade-out below starts
		// only after that effect has had its full time.
		yield return new WaitForSeconds(logoEffect.LifeTime + 0.6f);

		logoEffect.StartAlpha(0.15f, 1.0f, 0.0f);
		if(logoEvtanixEffect != null){
			logoEvtanixEffect.StartAlpha(0.15f, 1.0f, 0.0f);
		}

		yield return new WaitForSeconds(0.15f);
		
		// Cover is looked up by child name under this object, so the prefab must contain a child
		// called Cover with a UIEffectColor.
		UIEffectColor CoverEffect = transform.Find("Cover").GetComponent<UIEffectColor>();
		CoverEffect.gameObject.SetActive(true);
		CoverEffect.StartAlpha(0.15f);
		yield return new WaitForSeconds(CoverEffect.LifeTime + 0.1f);

		UnityEngine.SceneManagement.SceneManager.LoadScene("AS_TitleScene");
	}


}
