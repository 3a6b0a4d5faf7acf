using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_MailClass : MonoBehaviour {
	
	public static AS_MailClass Instance;

	// ---------- Layer ----------

	/// <summary> The whole layer. </summary>
	public GameObject MailLayer;
	private UIFadeInOut MailFadeInOut;

	/// <summary> The back bar layer. </summary>
	public GameObject TitleLayer;
	

	// ---------- Content ----------

	private GameObject CountBox;
	private tk2dTextMesh TextMeshCount;

	private GameObject EmptyMsg;
	private TextMesh TextMeshEmptyMsg;

	/// <summary> The mail list layer. </summary>
	private GameObject MailListLayer;
	/// <summary> The mail list scroll area. </summary>
	private tk2dUIScrollableArea ScrollAreaClass;
	/// <summary> The dummy mail. </summary>
	private GameObject DummyMail;
	/// <summary> The mail list object. </summary>
	private List<GameObject> MailList=new List<GameObject>();

	/// <summary> The select friend data. </summary>
	private AS_FriendData SelectData;


	// ---------- Local Status ----------
	
	/// <summary> For close layer Delayed. </summary>
	bool WaitFadeOut;


	// ---------- Global function ----------
	
	void Awake(){
		Instance=this;
		
		MailFadeInOut = MailLayer.GetComponent<UIFadeInOut>();
		

		TitleLayer = MailLayer.transform.Find("Title").gameObject;
		

		CountBox = MailLayer.transform.Find("CountBox").gameObject;
		TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();
		
		EmptyMsg = MailLayer.transform.Find("EmptyMsg").gameObject;
		TextMeshEmptyMsg = EmptyMsg.GetComponent<TextMesh>();

		MailListLayer = MailLayer.transform.Find("ScrollableArea").gameObject;
		ScrollAreaClass = MailListLayer.GetComponent<tk2dUIScrollableArea>();
		
		DummyMail = ScrollAreaClass.contentContainer.transform.Find("DummyMail").gameObject;
		
	}

	// Use this for initialization
	void Start () {
	}

	void OnDestroy(){
		Instance=null;
		
	}
	
	// Update is called once per frame
	void Update () {
		if(WaitFadeOut && MailFadeInOut.IsMoveEnd()) {
			WaitFadeOut = false;
			TitleLayer.transform.parent = MailLayer.transform;
			MailLayer.SetActive(false);

			AS_MainButtonBarClass.instance.HideComplete();
		}
	}
	
	
	// get real screen hight and move scroll bar and set area
	private void calcListLayerSize(){
		
		int DisplayHight=ScreenCmd.HightUI();
		
		//Move Bottom Mask
		Transform bottomMaskTrans = MailLayer.transform.Find("ScrollableArea/Masks/BottomMask");
		Vector3 pos1=bottomMaskTrans.localPosition;
		pos1.y = -1.25f - (1920-DisplayHight) * -0.3f/300f;
		bottomMaskTrans.localPosition=pos1;
		
		// Calc the scroll bar continuous length.
		ScrollAreaClass.VisibleAreaLength = Math.Abs(pos1.y);
		
		// Set the Collider
		BoxCollider coll = ScrollAreaClass.GetComponent<BoxCollider>();
		pos1 = coll.size;
		pos1.y=ScrollAreaClass.VisibleAreaLength;
		coll.size=pos1;
		pos1 = coll.center;
		pos1.y=coll.size.y*-0.5f;
		coll.center=pos1;
		
		
		pos1 = CountBox.transform.localPosition;
		pos1.y = MailListLayer.transform.localPosition.y-coll.size.y*1000;
		CountBox.transform.localPosition=pos1;
		
		pos1 = EmptyMsg.transform.localPosition;
		pos1.y = MailListLayer.transform.localPosition.y+coll.center.y*1000+50;
		EmptyMsg.transform.localPosition=pos1;
		
		// Calc the ScrollBar
		if(ScrollAreaClass.scrollBar!=null){
			ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength-0.05f;
			
			tk2dSlicedSprite bg = ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 size1 = bg.dimensions;
			size1.y=ScrollAreaClass.scrollBar.scrollBarLength*1000;
			bg.dimensions=size1;
			
			coll = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			pos1 = coll.size;
			pos1.y=ScrollAreaClass.scrollBar.scrollBarLength;
			coll.size=pos1;
			pos1 = coll.center;
			pos1.y=coll.size.y*-0.5f;
			coll.center=pos1;
		}
	}
	
	
	public static void CreateUI() {
		if (Instance == null) {
			GameObject baseUI = Resources.Load("UIPrefabs/MailLayer",typeof(GameObject)) as GameObject;
			
			GameObject ui = UnityEngine.Object.Instantiate(baseUI) as GameObject;
			
			ui.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			ui.transform.localPosition=baseUI.transform.localPosition;
			
			Instance.calcListLayerSize();
			
			ui.SetActive(false);
		}
	}
	
	public static void DestroyUI() {
		if (Instance != null) {
			UnityEngine.Object.Destroy(Instance.MailLayer);
			Instance=null;
		}
	}

	/// <summary>
	/// Show the mail list.
	/// </summary>
	public void Show() {
		SelectData=null;
		WaitFadeOut = false;
		
		MailLayer.SetActive(true);
		EmptyMsg.SetActive(false);
		
		AS_BackBarClass.Show(TitleLayer);
		AS_ConnectingMsgClass.Show();
		
		Vector3 position = MailLayer.transform.localPosition;
		position.x = 1100.0f;
		MailLayer.transform.localPosition = position;
		
		AS_Client.NewSeqNo();
		ClientGetAllMail();
	}

	/// <summary>
	/// Hide the mail list.
	/// </summary>
	public void Hide() {
		WaitFadeOut = true;
		AS_BackBarClass.Hide();
		MailFadeInOut.MoveEffect(0f,-1100f,UIFadeInOut.DefSpeed,false);

	}

	/// <summary>
	/// Back Layer.
	/// </summary>
	public void BackButton() {
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	/// <summary>
	/// Build List data.
	/// </summary>
	public void BuildList(){
		
		AS_GlobalData.Instance.newMailCount=0;
		
		for (int i=0 ; i < AS_GlobalData.Instance.mailList.Count; i++) {
			
			GameObject friend;
			if(i>=MailList.Count){
				friend = UnityEngine.Object.Instantiate(DummyMail) as GameObject;
				MailList.Add(friend);
			}else{
				friend = MailList[i];
			}
			
			friend.SetActive(true);
			
			// set data
			friend.GetComponent<AS_MailButtonClass>().SetInfo(AS_GlobalData.Instance.mailList[i],base.gameObject);
			
			// set position
			friend.name = "Mail_"+i;
			friend.transform.parent = DummyMail.transform.parent;
			friend.transform.localScale = DummyMail.transform.localScale;
			Vector3 pos2 = DummyMail.transform.localPosition;
			pos2.y=-0.12f-0.22f*i;
			friend.transform.localPosition=pos2;
			
			// count mail
			AS_GlobalData.Instance.newMailCount++;
		}

		for (int i=AS_GlobalData.Instance.mailList.Count ; i < MailList.Count; i++) {
			MailList[i].SetActive(false);
		}
		
		ScrollAreaClass.ContentLength=Mathf.Abs(-0.12f-0.22f*AS_GlobalData.Instance.mailList.Count)+0.1f;
		EmptyMsg.SetActive(AS_GlobalData.Instance.mailList.Count == 0);
		string bufStr;
		AS_StringTable.Instance.stringMap.TryGetValue(1300507, out bufStr);
		TextMeshEmptyMsg.text = bufStr;
		TextMeshCount.text = AS_GlobalData.Instance.mailList.Count.ToString();
	}
	// Client Request.
	private void ClientGetAllMail() {
		StartCoroutine(SendGetAllMail());
	}
	private IEnumerator SendGetAllMail() {
		AS_ClientGetMailAfterID command = new AS_ClientGetMailAfterID();
		
		if(AS_GlobalData.Instance.mailList.Count>0) {
			command.Execute(AS_GlobalData.Instance.mailList[AS_GlobalData.Instance.mailList.Count-1].mailUID);
		}else{
			command.Execute(0);
		}

		do {
			yield return null;
			
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllMail);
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
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllMail);

			yield break;
		}

		if(command.result){
			BuildList();
		}else{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail SendGetAllMail");
		}

		MailFadeInOut.MoveEffect(1100f,0f,2500f,true);
	}

	/// <summary>
	/// Selects the friend data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void Select(AS_FriendData data){
		SelectData = data;
	}

	/// <summary>
	/// Present the mail button click.
	/// </summary>
	public void MailButtonClick() {
	}
	
	/// <summary>
	/// Present the delete button click.
	/// </summary>
	public void DeleteButtonClick() {
	}

	/// <summary>
	/// Present the cancel button click.
	/// </summary>
	public void CancelButtonClick() {
	}

}
