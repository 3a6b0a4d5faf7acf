/*
 * Shows one mail for reading, or a blank form for writing a mail to a friend, and sends or deletes
 * it through the server. The static Show and Send calls create the dialog from a prefab if needed,
 * then fill it. Read mode shows the delete button only for mails with a positive UID; compose mode
 * opens touch keyboards and copies the typed text into the labels. Send and delete each run a
 * coroutine that polls the command every frame until it gets a reply or times out. On success, and
 * on close, the fields are cleared and the dialog is destroyed, so the next Show or Send builds a
 * new one.
 */
using UnityEngine;
using System.Collections;

public class AS_MailDialogClass : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake, which runs during Instantiate in CreateUI, so Show and Send can use it
	/// straight after calling CreateUI.
	/// </summary>
	public static AS_MailDialogClass instance;

	private UIFadeInOut FadeInOut;
	
	// button
	private GameObject ContButton;
	private GameObject SubButton;
	private GameObject SendButton;
	private GameObject DeleButton;
	private tk2dUIItem ConfirmFriendButton;
	
	// text
	private TextMesh TextMeshName;
	private TextMesh TextMeshSubject;
	private TextMesh TextMeshContent;
	
	//local var
	AS_Mail MailData;	// for read
	/// <summary>
	/// Only set in compose mode; SendMail reads its UID as the recipient.
	/// </summary>
	AS_FriendData Friend;	// for new
	/// <summary>
	/// Subject and Content keep the full typed text, while the labels show a limited copy;
	/// SendButtonClick checks these fields, not the labels.
	/// </summary>
	string Subject=string.Empty;
	string Content=string.Empty;
	/// <summary>
	/// Tells KeyboardLoop which field the open keyboard is editing.
	/// </summary>
	bool EditSub=false;
	/// <summary>
	/// Runs only after a successful delete.
	/// </summary>
	System.Action Callback;
	
	TouchScreenKeyboard keyboard;
	
	
	// ---------- Gloable function ----------
	
	void Awake() {
		
		instance = this;
		FadeInOut = gameObject.GetComponent<UIFadeInOut>();
		
		// get button
		ContButton = transform.Find("ContentButton").gameObject;
		SubButton = transform.Find("SubjectButton").gameObject;
		SendButton = transform.Find("SendButton").gameObject;
		DeleButton = transform.Find("DeleteButton").gameObject;
		ConfirmFriendButton = transform.Find("ConfirmFriend").GetComponent<tk2dUIItem>();
		
		// get text
		TextMeshName = transform.Find("Name").GetComponent<TextMesh>();
		TextMeshSubject = transform.Find("Subject").GetComponent<TextMesh>();
		TextMeshContent = transform.Find("Content").GetComponent<TextMesh>();

		BackButtonChecker=gameObject.GetComponent<AS_BackButtonClass>();
	}
	// Use this for initialization
	private void Start () {
		
	}

	AS_BackButtonClass BackButtonChecker;
	void LateUpdate(){
		
		// A back-button press closes the dialog the same way the close button does.
		if(BackButtonChecker.IsBackButtonClick(true)){
			CloseButtonClick();
		}
	}


	void OnDestroy() {
		
		instance = null;
		
	}
	
	public static void CreateUI() {
		if (instance == null) {
			GameObject baseUI = Resources.Load("UIPrefabs/MailDialogLayer",typeof(GameObject)) as GameObject;
			
			GameObject ui = UnityEngine.Object.Instantiate(baseUI) as GameObject;
			
			// Keeps the prefab's own local offset under the middle-center anchor.
			ui.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			ui.transform.localPosition=baseUI.transform.localPosition;
			ui.SetActive(false);
		}
	}
	
	public static void DestroyUI() {
		if (instance != null) {
			UnityEngine.Object.Destroy(instance.gameObject);
			instance=null;
		}
	}
	
	
	public static void Show(AS_Mail mail,System.Action callback=null) {
		
		if (instance == null) {
			CreateUI();
		}
		
		instance.Set(mail,callback);
	}
	private void Set(AS_Mail mail,System.Action callback){
		MailData=mail;
		
		Callback=callback;
		
		gameObject.SetActive(true);
		FadeInOut.ScaleEffect( 0.2f );
		
		TextMeshName.text = mail.fromPlayerName;
		// Mails with no sender name hide both the name label and its background.
		if (string.IsNullOrEmpty(mail.fromPlayerName)) {
			TextMeshName.gameObject.SetActive(false);
			transform.Find("NameBG").gameObject.SetActive(false);
		}
		TextMeshSubject.text = mail.subject;
		// Read mode passes a second limit of 7 to LimitMultiLine, which compose mode does not.
		TextMeshContent.text = StringCommand.LimitMultiLine(mail.content,20,7);
		
		ContButton.SetActive(false);
		SubButton.SetActive(false);
		SendButton.SetActive(false);
		// For example, a mail with mailUID 0 gets no delete button.
		DeleButton.SetActive(mail.mailUID>0);
	}

	public static void Send(AS_FriendData friend) {
		
		if (instance == null) {
			CreateUI();
		}
		
		instance.SetSend(friend);
	}
	private void SetSend(AS_FriendData friend){
		
		Friend=friend;
		
		gameObject.SetActive(true);
		FadeInOut.ScaleEffect( 0.2f );
		
		// Cleared so an empty draft fails the length checks in SendButtonClick.
		Subject=string.Empty;
		Content=string.Empty;

		TextMeshName.text = friend.playerName;
		TextMeshSubject.text = string.Empty;
		TextMeshContent.text = string.Empty;
		
		ContButton.SetActive(true);
		SubButton.SetActive(true);
		SendButton.SetActive(true);
		DeleButton.SetActive(false);
	}
	
	public static void Send(AS_FriendData friend,string subject,string content) {
		
		if (instance == null) {
			CreateUI();
		}
		
		instance.SetSend(friend, subject, content);
	}
	private void SetSend(AS_FriendData friend, string subject, string content){
		
		// The instance already exists here, so this only runs SetSend(friend), which resets the
		// form before the given subject and content are written over it.
		Send(friend);
		
		Subject=subject;
		Content=content;

		TextMeshSubject.text = subject;
		TextMeshContent.text = StringCommand.LimitMultiLine(content,21);
	}
	
	public void CloseButtonClick() {
		
		MailData=null;
		Friend=null;
		
		gameObject.SetActive(false);
		DestroyUI();
	}

	private void ConfirmFriendButtonClicked() {
		// Unsubscribes first, so a second click can't run the invite again.
		ConfirmFriendButton.OnClick -= ConfirmFriendButtonClicked;
		AS_MainButtonBarClass mainbutton = GameObject.Find("MainButtonBar").GetComponent<AS_MainButtonBarClass>();
		mainbutton.FriendInviteButtonClick();
		CloseButtonClick();
	}
	
	public void SubjectKeyboardClick() {
		EditSub=true;
		// The keyboard opens with the current text, so editing carries on from it; each click
		// replaces the keyboard and starts another loop.
		keyboard = TouchScreenKeyboard.Open(Subject,TouchScreenKeyboardType.Default,false,false,false,false);
		StartCoroutine("KeyboardLoop");
	}
	public void ContentKeyboardClick() {
		EditSub=false;
		keyboard = TouchScreenKeyboard.Open(Content,TouchScreenKeyboardType.Default,false,false,false,false);
		StartCoroutine("KeyboardLoop");
		
	}
	
	IEnumerator KeyboardLoop(){
		// Polls every 0.1 seconds and updates a label only when its text has changed.
		while(keyboard!=null && !keyboard.done && keyboard.active) {
			
			if(EditSub){
				//sub
				if(Subject.CompareTo(keyboard.text)!=0){
					Subject=keyboard.text;
					TextMeshSubject.text = StringCommand.Limit(Subject,21,false);
				}
				
			}else{
				//content
				if(Content.CompareTo(keyboard.text)!=0){
					Content=keyboard.text;
					TextMeshContent.text = StringCommand.LimitMultiLine(Content,21);
				}
				
			}
			yield return new WaitForSeconds( 0.1f );
		}
		
		// One last copy after the keyboard closes, to catch any edit made during the final wait.
		if(keyboard!=null){
			if(EditSub){
				//sub
				Subject=keyboard.text;
				TextMeshSubject.text = StringCommand.Limit(Subject,21,false);
			}else{
				//content
				Content=keyboard.text;
				TextMeshContent.text = StringCommand.LimitMultiLine(Content,21);
			}
		}
	}
	
	
	public void SendButtonClick() {
		
		// An empty subject or content does nothing and shows no message.
		if(Subject.Length==0) {
			return;
		} else if(Content.Length==0) {
			return;
		}
		
		AS_ConnectingMsgClass.Show();
		// Retries through RedoSendButtonClick restart the coroutine without a new sequence number.
		AS_Client.NewSeqNo();
		StartCoroutine("SendMail");
	}
	
	public void RedoSendButtonClick() {
		StartCoroutine("SendMail");
	}
	
	private IEnumerator SendMail() {
		AS_ClientSendMail command = new AS_ClientSendMail();
		command.Execute(Friend.UID, Subject, Content);
		
		// Each frame checks for a timeout before the reply; a timeout gives the retry action to
		// ReConnecting and ends this coroutine.
		do {
			yield return null;
			
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(RedoSendButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		// hide message
		AS_ConnectingMsgClass.hide();
		
		// On a reply that fails to parse, the connecting message is shown again and the whole send
		// is retried.
		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			
			// show waitting UI
			AS_ConnectingMsgClass.Show();
			
			// connect
			AS_ConnectingMsgClass.ReConnecting(RedoSendButtonClick);
			
			yield break;
		}

		if(command.result){
			TextMeshName.text = string.Empty;
			TextMeshSubject.text = string.Empty;
			TextMeshContent.text = string.Empty;
			
			MailData=null;
			Friend=null;
			
			gameObject.SetActive(false);
			
			// Shows system message 508, then destroys the dialog.
			AS_MessageClass.ShowSys(508);
			
			DestroyUI();
		}else{
			AS_Log.Error("Fail SendMail");
			AS_MessageDialogClass.Show(command.promptMsg);
		}
	}

	public void DeleteButtonClick() {
		// This is also the retry target, so every retry shows the connecting message again.
		AS_ConnectingMsgClass.Show();
		StartCoroutine("DeleMail");
	}
	
	private IEnumerator DeleMail() {
		AS_ClientDeleteMail command = new AS_ClientDeleteMail();
		// Needs MailData, which is set only in read mode, where the delete button can appear.
		command.Execute(MailData.mailUID);
		
		do {
			yield return null;
			
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting( DeleteButtonClick);
				yield break;
			}
			
		} while (!command.CheckReply());
		
		// hide message
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			
			// show waitting UI
			AS_ConnectingMsgClass.Show();
			
			// connect
			AS_ConnectingMsgClass.ReConnecting(DeleteButtonClick);
			
			yield break;
		}
		
		if(command.result){
			TextMeshName.text = string.Empty;
			TextMeshSubject.text = string.Empty;
			TextMeshContent.text = string.Empty;
			
			MailData=null;
			Friend=null;
			gameObject.SetActive(false);
			

			
			// Runs before DestroyUI, so the caller can rebuild its list while the dialog still
			// exists.
			if(Callback!=null){
				Callback();
			}
			
			AS_MessageClass.ShowSys(509);
			
			DestroyUI();
			
		}else{
			AS_Log.Error("Fail DeleMail");
			AS_MessageDialogClass.Show(command.promptMsg);
		}
	}
}
