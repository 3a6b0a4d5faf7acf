using System;
using UnityEngine;

// The common message dialog: a message with an OK and a Cancel button, or only the OK button when single and it has one
// action at most. A button closes the dialog, then runs the caller's action for it (the OK button runs the cancel
// action when there is no OK action). Made on first use and kept, hidden, until its scene goes.
public class AS_MessageDialogClass : MonoBehaviour
{
	public static AS_MessageDialogClass instance;
	UIFadeInOut DlgFadeInOut;
	TextMesh TextMsg;
	GameObject OkButton;
	GameObject CancelButton;
	GameObject BuyButton;
	Action OkAction;
	Action CancelAction;

	void Awake()
	{
		instance = this;
		DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		TextMsg = transform.Find("Text").GetComponent<TextMesh>();
		OkButton = transform.Find("OkButton").gameObject;
		CancelButton = transform.Find("CancelButton").gameObject;
		BuyButton = transform.Find("BuyButton").gameObject;
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Made once and then reused while hidden. Close only deactivates it.
	/// </summary>
	static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/MessageDialog", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			go.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			instance = go.GetComponent<AS_MessageDialogClass>();
		}
	}

	static public void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	public static void Show(string msg, Action ok = null, Action cancel = null, bool single = false)
	{
		CreateUI();
		instance.OkAction = ok;
		instance.CancelAction = cancel;
		instance.TextMsg.text = StringCommand.LimitMultiLine(msg, 16);
		instance.OkButton.SetActive(true);
		// single with both actions still shows Cancel, so neither action is left without a button.
		instance.CancelButton.SetActive(!single || (ok != null && cancel != null));
		instance.BuyButton.SetActive(false);
		instance.gameObject.SetActive(true);
		instance.DlgFadeInOut.ScaleEffect(0.2f, false);
	}

	public static void Show(string msg, Vector3 pos, Action ok = null, Action cancel = null, bool single = false)
	{
		Show(msg, ok, cancel, single);
		// The position is set after Show. A later plain Show does not reset it, so the dialog
		// keeps the last position.
		instance.SetPos(pos);
	}

	/// <summary>A server's refusal; when backTitle, its button returns to the title.</summary>
	public static void ShowServerError(string promptMsg, bool backTitle)
	{
		// Only OK shows. With no OK action it runs BackTitle through the cancel action.
		Show(promptMsg, null, backTitle ? (Action)BackTitle : null, true);
	}

	static void BackTitle()
	{
		Application.LoadLevel("AS_TitleScene");
	}

	public bool IsEnable()
	{
		return gameObject.activeSelf;
	}

	public void SetPos(Vector3 pos)
	{
		transform.localPosition = pos;
	}

	/// <summary>The OK button shows as a Buy button.</summary>
	public void ShowBuyButton()
	{
		OkButton.SetActive(false);
		BuyButton.SetActive(true);
	}

	public void OKButtonClick()
	{
		Close(OkAction == null ? CancelAction : OkAction);
	}

	public void CancelButtonClick()
	{
		Close(CancelAction);
	}

	/// <summary>
	/// The actions are cleared and the dialog hidden before the action runs. An action that calls
	/// Show again gets a fresh dialog whose actions are not wiped.
	/// </summary>
	void Close(Action action)
	{
		OkAction = null;
		CancelAction = null;
		gameObject.SetActive(false);
		if (action != null) action();
	}
}
