/*
 * Drives the inheritance screen, a panel that slides in and out and asks the server for an
 * inheritance code and a binding code. One instance is kept in the static instance field: CreateUI
 * builds it from a prefab under the main UI anchor, and DestroyUI destroys it. Show slides the
 * layer in and, if no binding code is stored yet, requests one at once; Hide runs a slide-out
 * coroutine guarded by WaitFade and then notifies the main button bar. Server calls follow one
 * pattern: start a command, poll CheckReply each frame, offer a retry through the reconnecting
 * dialog on timeout or parse error, and otherwise show the result or the server's prompt message.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;

public class AS_InheritanceUIClass : MonoBehaviour 
{
	public GameObject InheritanceLayer;

	private GameObject TitleLayer;
	
	private UIFadeInOut FadeInOut;
	
	private WWW wwwCollection = null;
	private bool WaitFade = false;
	
	private tk2dSpriteCollectionData CollectionData = null;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI; CreateUI builds a new panel only while
	/// it is null.
	/// </summary>
	public static AS_InheritanceUIClass instance;

	private GameObject codeHider;

	void Awake()
	{
		instance = this;

		this.TitleLayer = this.InheritanceLayer.transform.Find("Title").gameObject;
		this.FadeInOut = this.InheritanceLayer.GetComponent<UIFadeInOut>();

		(this.InheritanceLayer.transform.Find("Binding/Text")).GetComponent<TextMesh>().text = ST.sys(947);
		(this.InheritanceLayer.transform.Find("Binding/ResetButton/CodeCover/Hints")).GetComponent<TextMesh>().text = ST.sys(990);

		// The US localization hides the whole binding section.
		if(AS_ProjectSetting.Instance.localization == AS_Localization.US){
			this.InheritanceLayer.transform.Find("Binding").gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
		StartCoroutine(this.LoadCollectionData());
	}
	
	/// <summary>
	/// 讀取CollectionData資料
	/// </summary>
	/// <returns>協同程序</returns>
	private IEnumerator LoadCollectionData()
	{		
		// Sprites are applied only after the loader reports Loaded; if the collection is null, the
		// default sprites stay.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.InheritanceLayer, AS_Define.GetLocalizationPath() + "/UI/InheritanceTextSpriteCollection", false);
		
		while(loader.Loaded == false) yield return null;
		
		this.CollectionData = loader.Data;
		// Reset runs after Data has been copied, so the collection stays referenced here after the
		// loader is released.
		loader.Reset();
		
		if(this.CollectionData != null){
			this.TitleLayer.GetComponent<tk2dSprite>().SetSprite(this.CollectionData, "Inherit_title");
			
			AS_EditorSetSprite.SetSprite(this.InheritanceLayer, "StartButton/ButtonGraphic/Text", this.CollectionData, "bu_inherit");
			AS_EditorSetSprite.SetSprite(this.InheritanceLayer, "TitleBG/Title", this.CollectionData, "inheritcode_title2");
			AS_EditorSetSprite.SetSprite(this.InheritanceLayer, "Binding/TitleBG2/Title", this.CollectionData, "BindingCode_title");
			AS_EditorSetSprite.SetSprite(this.InheritanceLayer, "Binding/ResetButton/ButtonGraphic/Text", this.CollectionData, "Reset");
		}
		yield break;
	}

	void OnDestroy() {
		if(this.wwwCollection != null) this.wwwCollection.Dispose();
		this.wwwCollection = null;
		instance = null;
	}
	
	public static void CreateUI()
	{
		// Calling while an instance exists does nothing, so repeated calls keep one panel; the new
		// panel starts inactive and keeps the prefab's local position after reparenting.
		if(instance == null){
			GameObject ui = Resources.Load("UIPrefabs/InheritanceLayer", typeof(GameObject)) as GameObject;
			GameObject obj = GameObject.Instantiate(ui) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = ui.transform.localPosition;
			obj.SetActive(false);
		}
	}
	
	public static void DestroyUI() {
		if(instance != null){
			GameObject.Destroy(instance.InheritanceLayer);
			instance = null;
		}
	}

		
	/// <summary>
	/// 顯示
	/// </summary>
	public void Show()
	{
		this.InheritanceLayer.SetActive(true);
		AS_BackBarClass.Show(this.TitleLayer);
		
		(this.InheritanceLayer.transform.Find("Des")).GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(923), 17);
		
		// An empty stored binding code triggers a request without the confirmation dialog used for
		// retries; a stored code is shown directly.
		if(string.IsNullOrEmpty(AS_GlobalData.Instance.bindingCode) == true){
			this._ClientNewBindingCode();
		}else{
			(this.InheritanceLayer.transform.Find("Binding/Text2")).GetComponent<TextMesh>().text = AS_GlobalData.Instance.bindingCode;	
		}
		
		// Slides from 1000 to 0; WaitFade is cleared so that a Hide during the slide-in is still
		// accepted.
		this.FadeInOut.MoveEffect(1000, 0, UIFadeInOut.DefSpeed, false);
		this.WaitFade = false;
	}
	
	/// <summary>
	/// 隱藏
	/// </summary>
	public void Hide()
	{	
		// WaitFade blocks a second Hide until the slide-out coroutine finishes.
		if(this.WaitFade == false){
			this.WaitFade = true;
			StartCoroutine(this.HideEffect());
		}
	}
	
	public void RevealCode()
	{
		(this.InheritanceLayer.transform.Find("Binding/ResetButton/CodeCover")).gameObject.SetActive(false);
	}
	
	/// <summary>
	/// 隱藏效果
	/// </summary>
	/// <returns>協同程序</returns>
	private IEnumerator HideEffect()
	{
		AS_BackBarClass.Hide();
		this.FadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
		
		do{
			yield return null;
		}while(this.FadeInOut.IsMoveEnd() == false);
	
		// The title is put back under this layer before the layer is deactivated, so it hides with
		// the panel.
		this.TitleLayer.transform.parent = this.InheritanceLayer.transform;
		
		this.InheritanceLayer.SetActive(false);
		
		this.WaitFade = false;
		
		AS_MainButtonBarClass.instance.HideComplete();
	}

	public void LinkButton()
	{
		// The link text comes from the string table and is opened only after the user confirms.
		AS_MessageDialogClass.Show(ST.sys(968), () => {Application.OpenURL(ST.sys(543));}, null, false); 
	}

	public void InheritanceButton()
	{
		AS_MessageDialogClass.Show(ST.sys(924), DoCreateInheritnace, null, false);
	}

	public void DoCreateInheritnace()
	{
        AS_ConnectingMsgClass.Show();
	    AS_Client.NewSeqNo();

        ClientCreateInheritanceCode();
	}
	
	public void ClientCreateInheritanceCode()
	{
		// In debug builds no request is sent; only the player UID and device identifier are
		// logged.
		if(Debug.isDebugBuild){
			
			AS_Log.Log("UID: " + AS_GlobalData.Instance.playerData.UID + 
				"Device ID: " + SystemInfo.deviceUniqueIdentifier
				);
			
		}else{
		
			base.StartCoroutine(this.SendClientCreateInheritanceCode());
		}
	}

	private static int NewPassword()
	{
		byte[] bytes = new byte[4];
		using(RandomNumberGenerator rng = RandomNumberGenerator.Create()){
			rng.GetBytes(bytes);
		}
		// Returns an eight-digit number from 10000000 to 99999998: the random unsigned value
		// modulo 89999999 is added to 10000000, so 90000000 gives 1 and a password of 10000001.
		return 10000000 + (int)(BitConverter.ToUInt32(bytes, 0) % 89999999u);
	}
	
	private IEnumerator SendClientCreateInheritanceCode()
    {
        AS_ClientCreateInheritanceCode command = new AS_ClientCreateInheritanceCode();
		int password = NewPassword();
		
		// Both strings are sent empty.
		string gpgsEmail = string.Empty;
		string gpgsName = string.Empty;
		
        command.Execute(password, gpgsEmail, gpgsName);

        while(true)
        {
            yield return null;

            // A timeout ends this coroutine and offers a retry that restarts the whole request
            // with a new password.
            if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(
					ClientCreateInheritanceCode,
					null);
				yield break;
			}

            if(command.CheckReply() == true) break;
        }

        if(command.ParseError() == true){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(
				ClientCreateInheritanceCode,
				null);
			yield break;
        }else{
			// On success the connecting message is shown again rather than hidden; on failure it
			// is hidden and the server's prompt is displayed.
			if(command.result == true){
				AS_ConnectingMsgClass.Show();
			}else{
				AS_ConnectingMsgClass.hide();
				AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			}
        }
    }
	
	private IEnumerator LoadCollection()
	{
		tk2dSpriteCollectionData Collection = null;
		string url = "file://" + Application.persistentDataPath + "/Other/CommunicationCollection.unity3d";
		
		if(AS_GlobalData.Instance.LoadFromCache){
			while (!Caching.ready) yield return null;
		}
		
		// With LoadFromCache, the bundle is fetched through Unity's cache under version 1 after
		// waiting for Caching.ready; otherwise it is read directly from the file URL.
		this.wwwCollection = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		yield return this.wwwCollection;
		
		if(string.IsNullOrEmpty(this.wwwCollection.error) == false){
			AS_Log.Log("Error or time out : " + this.wwwCollection.error);
			Collection = null;
		}else{
			if(this.wwwCollection.assetBundle != null){
				Collection = ((GameObject) this.wwwCollection.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData>();
				// Unload(false) frees the bundle but keeps the loaded collection usable for the
				// sprite set below.
				this.wwwCollection.assetBundle.Unload(false);
			}
		}
		this.wwwCollection.Dispose();
	    this.wwwCollection = null;
	
		// The link button becomes visible only when the collection has loaded.
		if(Collection != null){
			this.InheritanceLayer.transform.Find("LinkButton").gameObject.SetActive(true);
			(this.InheritanceLayer.transform.Find("LinkButton/ButtonGraphic")).GetComponent<tk2dSprite>().SetSprite(Collection, "sitebanner_official");
		}
	}

	private void ClientNewBindingCode()
	{
		// Asks for confirmation before requesting a new binding code.
		AS_MessageDialogClass.Show(ST.sys(978), _ClientNewBindingCode, null, false);
	}

	private void _ClientNewBindingCode()
	{
		AS_ConnectingMsgClass.Show();
        StartCoroutine(coNewBindingCode());
	}
	
	private IEnumerator coNewBindingCode()
	{
		AS_ClientNewBindingCode command = new AS_ClientNewBindingCode();
		command.Execute (0);
		while(true){
			yield return null;
			
			// Retries after a timeout or parse error go through ClientNewBindingCode, so the user
			// confirms each retry.
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(
					ClientNewBindingCode,
					null);
				yield break;
			}
			
			if(command.CheckReply() == true) break;
		}
		
		AS_ConnectingMsgClass.hide();
		if(command.ParseError() == true){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(
				ClientNewBindingCode,
				null);
			yield break;
		}else{
			// On success the stored binding code, if set, is shown and the cover over it is
			// removed.
			if(command.result == true){
				if(!string.IsNullOrEmpty(AS_GlobalData.Instance.bindingCode)){
					(this.InheritanceLayer.transform.Find("Binding/Text2")).GetComponent<TextMesh>().text = AS_GlobalData.Instance.bindingCode;	
				}				
				
				this.RevealCode();
			}else{
				AS_MessageDialogClass.Show(command.promptMsg, new Vector3(0.0f, 0.0f, -615.0f), null, null, true);
			}
		}
	}
}
