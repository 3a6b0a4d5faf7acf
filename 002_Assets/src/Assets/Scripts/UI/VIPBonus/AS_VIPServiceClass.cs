/*
 * Drives the VIP service screen: CreateUI instantiates the prefab inactive under the main UI
 * camera anchor, and Awake registers the singleton and shifts the panels to the right so that Show
 * can slide them in. Clicking the login info button swaps the two status panels for the bonus
 * list, and the back bar swaps them back. Each swap waits for the outgoing slide to finish before
 * switching which panels are active. Hide slides everything out, deactivates the layer after 0.2 s
 * and reports completion to the main button bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_VIPServiceClass : MonoBehaviour {
	public GameObject TitleLayer;
	
	public TextMesh Vip1Des;
	public TextMesh Vip1Time;
	public TextMesh Vip2Des;
	public TextMesh Vip2Time;
	
	/// <summary>
	/// Set by Awake and cleared by DestroyUI and OnDestroy; CreateUI checks it so a second copy is
	/// not built.
	/// </summary>
	public static AS_VIPServiceClass instance;
	
	/// <summary>
	/// Set by the first Hide call so that further calls while the exit slide plays return at once.
	/// </summary>
	bool WaitFadeOut = false;
	
	void Awake()
	{
		instance = this;
		
		// These offsets match the start values coShow passes to MoveEffect (1100 for both
		// backgrounds, 1000 for the buy button), so the panels begin displaced to the right.
		transform.Find("BG").localPosition	+= new Vector3(1100,0,0);
		transform.Find("BG2").localPosition	+= new Vector3(1100,0,0);
		transform.Find("BuyButton").localPosition += new Vector3(1000,0,0);
	}
	
	public static void CreateUI()
	{
		// CreateUI never assigns instance itself; it relies on Awake in the instantiated prefab
		// and leaves the copy inactive until Show is called.
		if(instance == null) {
			GameObject rec = Resources.Load("UIPrefabs/VIPServiceLayer", typeof(GameObject)) as GameObject;
			GameObject go = (GameObject)GameObject.Instantiate(rec);
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			go.transform.localPosition = rec.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null) {
			GameObject.Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
		
		AS_BackBarClass.Show(TitleLayer);
		
		StartCoroutine(coShow());
	}
	
	IEnumerator coShow()
	{
		transform.Find("BuyButton").GetComponent<UIFadeInOut>().MoveEffect(1000,300, UIFadeInOut.DefSpeed);
		transform.Find("BG").GetComponent<UIFadeInOut>().MoveEffect(1100, 0, UIFadeInOut.DefSpeed);
		// BG2 starts 0.2 s after BG, staggering the two panels.
		yield return new WaitForSeconds(0.2f);
		transform.Find("BG2").GetComponent<UIFadeInOut>().MoveEffect(1100, 0, UIFadeInOut.DefSpeed);
	}
	
	public void Hide()
	{
		if(WaitFadeOut) {
			return;
		}
		WaitFadeOut = true;
		
		AS_BackBarClass.Hide();
		
		if(transform.Find("BG").gameObject.activeSelf) {
			transform.Find("BG").GetComponent<UIFadeInOut>().MoveEffect(0f, 1100, UIFadeInOut.DefSpeed);
			transform.Find("BG2").GetComponent<UIFadeInOut>().MoveEffect(0f, 1100, UIFadeInOut.DefSpeed);
		}
		
		if(transform.Find("BG").gameObject.activeSelf)
		{
			transform.Find("BonusList").GetComponent<UIFadeInOut>().MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
		}
		
		StartCoroutine(coHide());
	}
	
	IEnumerator coHide()
	{
		yield return new WaitForSeconds(0.2f);
		
		gameObject.SetActive(false);
		// Puts TitleLayer back under this object, so DestroyUI's Destroy removes it along with the
		// layer.
		TitleLayer.transform.parent = transform;
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	void VIPLoginInfoButton()
	{
		// Routes the back bar to BackVIPStatusButton, so Back returns from the bonus list to the
		// status panels.
		AS_BackBarClass.Show(BackVIPStatusButton, TitleLayer);
		
		transform.Find("BG").GetComponent<UIFadeInOut>().MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
		transform.Find("BG2").GetComponent<UIFadeInOut>().MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
		
		// The coroutine is started by name so that this call can cancel an earlier run before a
		// quick second click starts another.
		StopCoroutine("coVIPLoginBonus");
		StartCoroutine("coVIPLoginBonus");
	}
	
	IEnumerator coVIPLoginBonus()
	{
		UIFadeInOut fade = transform.Find("BG").GetComponent<UIFadeInOut>();
		// Polls each frame until BG's slide-out ends, so BG is not deactivated mid-animation.
		while(!fade.IsMoveEnd())
		{
			yield return null;
		}
		transform.Find("BG").gameObject.SetActive(false);
		transform.Find("BG2").gameObject.SetActive(false);
		
		transform.Find("BonusList").gameObject.SetActive(true);
		transform.Find("BonusList").GetComponent<UIFadeInOut>().MoveEffect(1100, 0, UIFadeInOut.DefSpeed);
	}
	
	void BackVIPStatusButton()
	{
		AS_BackBarClass.Show(TitleLayer);
		
		transform.Find("BonusList").GetComponent<UIFadeInOut>().MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
		
		StopCoroutine("coVIPStatus");
		StartCoroutine("coVIPStatus");
	}
	
	IEnumerator coVIPStatus()
	{
		UIFadeInOut fade = transform.Find("BonusList").GetComponent<UIFadeInOut>();
		while(!fade.IsMoveEnd())
		{
			yield return null;
		}
		transform.Find("BonusList").gameObject.SetActive(false);
		
		transform.Find("BG").gameObject.SetActive(true);
		transform.Find("BG").GetComponent<UIFadeInOut>().MoveEffect(1100, 0, UIFadeInOut.DefSpeed);
		
		yield return new WaitForSeconds(0.2f);
		
		transform.Find("BG2").gameObject.SetActive(true);
		transform.Find("BG2").GetComponent<UIFadeInOut>().MoveEffect(1100, 0, UIFadeInOut.DefSpeed);
	}
	
	void BuyVIPButtonClick()
	{
		AS_Localization language = AS_ProjectSetting.Instance.localization;
		// Only the jp localization is gated. For any other language, and for jp when the spending
		// check passes or AgeConfirm holds another value, control reaches ToShopGoogle. For
		// example, AgeConfirm 1 with TotalExpense 5000 reaches the shop, while 5001 shows the
		// limit screen.
		switch(language)
		{
		case AS_Localization.jp://日文版、需先经过年龄设置的判断
			switch(AS_GlobalData.Instance.AgeConfirm)
			{
			case 0://0未确认年龄时
				AS_AgeConfirmClass.CreateUI();
				AS_AgeConfirmClass.instance.ShowChooseAge();
				return;
			case 1://1成年时，已花费金额达5000，出现限制界面
				if(AS_GlobalData.Instance.TotalExpense > 5000) {
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
					break;
			case 2://2未成年时，已花费金额达30000，出现限制界面
				if(AS_GlobalData.Instance.TotalExpense > 30000) {
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
					break;
			}
			break; 
		}
		
		AS_MainButtonBarClass.instance.ToShopGoogle();
		
		return;
	}
	
	
}
