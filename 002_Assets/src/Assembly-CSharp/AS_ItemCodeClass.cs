/*
 * Runs the item code screen, where the player types a code that is sent to the server. The panel
 * is a single static instance created by CreateUI and removed by DestroyUI; Show slides it in with
 * an empty input, and Hide slides it out once and then notifies the main button bar. Typing goes
 * through the touch screen keyboard, whose text is copied into InputCode every 0.1 seconds and cut
 * to CodeLimit characters. OKButtonClick sends the code, polls the reply each frame, offers a
 * retry through the reconnecting dialog on timeout or parse error, and otherwise shows the
 * server's result.
 */
using UnityEngine;
using System.Collections;

public class AS_ItemCodeClass : MonoBehaviour 
{
	public GameObject ItemCodeLayer;
	
	private UIFadeInOut ItemCodeUIFadeInOut;
	
	private GameObject TitleLayer;
	
	private bool WaitFadeOut = false;
	
	private TextMesh InputCode;

	private tk2dSpriteCollectionData CollectionData = null;

	/// <summary>
	/// Maximum code length; ValiCode truncates longer input.
	/// </summary>
	private int CodeLimit = 40;
	
	public static AS_ItemCodeClass instance;

	private TouchScreenKeyboard keyboard;

	/// <summary>
	/// 開始
	/// </summary>
	void Awake()
	{
		instance = this;
	
		this.ItemCodeUIFadeInOut = this.ItemCodeLayer.GetComponent<UIFadeInOut>();
		
		this.InputCode = (this.ItemCodeLayer.transform.Find("InputCode")).GetComponent<TextMesh>();
		this.TitleLayer = this.ItemCodeLayer.transform.Find("Title").gameObject;

		(this.ItemCodeLayer.transform.Find("TitleName")).GetComponent<TextMesh>().text = ST.sys(712);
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
		// Two bundles load in sequence: the screen's own sprites for the title, then the common
		// sprites for the OK button label.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.ItemCodeLayer, AS_Define.GetLocalizationPath() + "/UI/ItemCodeTextSpriteCollection", false);
		
		while(loader.Loaded == false) yield return null;
		this.CollectionData = loader.Data;
		loader.Reset();
		
		if(this.CollectionData != null) this.TitleLayer.GetComponent<tk2dSprite>().SetSprite(this.CollectionData, "Code_title");
		
		loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while(loader.Loaded == false)  yield return null;
		
		if(loader.Data != null){
			AS_EditorSetSprite.SetSprite(this.ItemCodeLayer, "OKButton/ButtonGraphic/Text", loader.Data, "YES");
		}
		loader.Reset();
		
		yield break;
	}
	
	void OnDestroy() {
		instance = null;
	}
	
	public static void CreateUI()
	{
		// Does nothing while an instance exists; the new copy starts inactive at the prefab's
		// local position.
		if(instance == null){
			GameObject ui = Resources.Load("UIPrefabs/ItemCodeLayer", typeof(GameObject)) as GameObject;
			GameObject obj = GameObject.Instantiate(ui) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = ui.transform.localPosition;
			obj.SetActive(false);
		}
	}
	
	public static void DestroyUI() {
		if(instance != null){
			GameObject.Destroy(instance.ItemCodeLayer);
			instance = null;
		}
	}

	/// <summary>
	/// 顯示
	/// </summary>
	public void Show()
	{
		this.WaitFadeOut = false;
		// Clearing the input on each Show keeps an earlier code from being sent again.
		this.InputCode.text = string.Empty;
		AS_BackBarClass.Show(this.TitleLayer);
		this.ItemCodeLayer.SetActive(true);
		this.ItemCodeUIFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
	}
	
	/// <summary>
	/// 隱藏
	/// </summary>
	public void Hide()
	{	
		// WaitFadeOut makes repeated Hide calls do nothing until the slide-out finishes.
		if(this.WaitFadeOut == true) return;
		
		this.WaitFadeOut = true;
		StartCoroutine(this.HideEffect());
	}
	
	/// <summary>
	/// 隱藏效果
	/// </summary>
	/// <returns>協同程序</returns>
	private IEnumerator HideEffect()
	{
		AS_BackBarClass.Hide();
		this.ItemCodeUIFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
		AS_BackBarClass.Hide();
		
		while(this.ItemCodeUIFadeInOut.IsMoveEnd() == false) yield return null;
		
		// The title goes back under this layer before the layer is deactivated.
		this.TitleLayer.transform.parent = this.ItemCodeLayer.transform;

		this.ItemCodeLayer.SetActive(false);
		
		this.WaitFadeOut = false;
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	/// <summary>
	/// 返回按鈕
	/// </summary>
	public void BackButton()
	{	
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	public void CodeKeyboardClick()
	{
		this.keyboard = TouchScreenKeyboard.Open(this.InputCode.text, TouchScreenKeyboardType.Default, false, false, false, false);
		// Each click opens the keyboard with the current input and starts the loop that copies its
		// text into InputCode.
		base.StartCoroutine("KeyboardLoop");
	}
	
	private IEnumerator KeyboardLoop()
	{
		// Polls while the keyboard is open and not done, copying the text only when it has
		// changed.
		while(this.keyboard != null && this.keyboard.done == false && this.keyboard.active == true)
		{
			if(this.InputCode.text.CompareTo(this.keyboard.text) != 0)
			{
				this.InputCode.text = this.keyboard.text;
				this.ValiCode();
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		// A final copy after the keyboard closes keeps the last edit, including one made between
		// polls.
		if(this.keyboard != null)
		{
			this.InputCode.text = this.keyboard.text;
			this.ValiCode();
		}
	}
	
	private void ValiCode()
	{
		if(this.InputCode.text.Length > CodeLimit)
		{
			// For example, 45 typed characters keep the first 40.
			this.InputCode.text = this.InputCode.text.Substring(0, CodeLimit);
		}
	}
	
	/// <summary>
	/// 確定按鈕
	/// </summary>
	public void OKButtonClick()
	{
		// An empty code shows a system message and sends nothing.
		if(this.InputCode.text.Length == 0){
			AS_MessageClass.ShowSys(701);
			return;
		}
		
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		this.ClientItemCode();
	}

	private void ClientItemCode()
	{
		base.StartCoroutine(this.SendClientItemCode());
	}
	
	private IEnumerator SendClientItemCode()
	{
		AS_ClientItemCode command = new AS_ClientItemCode();
		// The code is sent as typed, at most 40 characters after ValiCode.
		command.Execute(this.InputCode.text, 0);
		while(true)
		{
			yield return null;
			
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(
					ClientItemCode,
					null
				);
				yield break;
			}
			
			if(command.CheckReply() == true) break;
		}
		
		AS_ConnectingMsgClass.hide();
		if(command.ParseError() == true){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(
				ClientItemCode,
				null
			);
			yield break;
		}else{
			if(command.result == true){
				// When the server asks for a return to the title, the dialog's callback loads the
				// title scene.
				if(command.isBackToTitle == true){
					AS_MessageDialogClass.Show(ST.s(1302050), new Vector3(0.0f, 0.0f, -615.0f), null, BackTitleButtonClick, true);
				}else{
					AS_MessageDialogClass.Show(ST.sys(702), null, null, true);
				}
			}else{
				AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			}
		}
	}

	public void BackTitleButtonClick()
	{
		Application.LoadLevel("AS_TitleScene");
	}
}
