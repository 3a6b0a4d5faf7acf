/*
 * Runs the shop's quest list screen. It fetches purchasable quests from the server and builds one
 * scrolling row per group-0 quest and one header row per nonzero group, then runs purchases
 * through a confirm dialog. Awake caches child layers and publishes the static instance, which
 * CreateUI and the popup buttons rely on. Show requests the list, and the reply is stored in
 * QuestInfoList and passed to BuildList. BuyQuestConfirm records the chosen ID and prices in
 * fields that the pay buttons and SendClientBuyQuest read later, so it must run before either pay
 * button. WaitFade serializes the show and hide animations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AS_ShopQuestListClass : MonoBehaviour
{
	public GameObject ShopQuestListLayer;
	public GameObject QuestListLayer;
	GameObject TitleLayer;
	GameObject ConfirmLayer;
	tk2dUIScrollableArea ScrollAreaClass;
	GameObject DummyButton;
	GameObject DummyButton2;

	/// <summary>
	/// Entries from the last successful list request; both the rows and the group popup read it.
	/// </summary>
	public List<AS_ShopQuestInfo> QuestInfoList;
	/// <summary>
	/// ID chosen in BuyQuestConfirm, matched against AS_ShopQuestInfo.ID and sent to the server.
	/// </summary>
	int BuyQuestGroupID;
	int BuyQuestMagicStone;
	int BuyQuestTicket;
	bool BuyQuestUseTicket = false;
	bool fromQuest = false;
	
	/// <summary>
	/// Rows built by BuildList; all are destroyed and rebuilt each time it runs.
	/// </summary>
	List<AS_ShopQuestButtonClass> StageButton = new List<AS_ShopQuestButtonClass>();
	
	/// <summary>
	/// True while ShowEff or HideEff is animating, so a hide waits for a running show and a second
	/// show is dropped.
	/// </summary>
	bool WaitFade = false;
	tk2dSpriteCollectionData CollectionData;
	bool canUseTicket = true;
	bool canUseStone = true;

	public static AS_ShopQuestListClass instance;

	void Awake() {
		instance = this;
		
		TitleLayer = ShopQuestListLayer.transform.Find("Title").gameObject;
		QuestListLayer = ShopQuestListLayer.transform.Find("ScrollableArea").gameObject;
		ConfirmLayer = ShopQuestListLayer.transform.Find("Confirm").gameObject;
		// Confirm dialog texts are set once here; the description is wrapped by LimitMultiLine
		// with 20.
		ConfirmLayer.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(1022),20);
		ConfirmLayer.transform.Find("Des2").GetComponent<TextMesh>().text = ST.sys(1024);
		ScrollAreaClass = QuestListLayer.GetComponent<tk2dUIScrollableArea>();
		
		// Template rows: Dummy for single quests and Dummy2 for group headers. BuildList clones
		// them and uses Dummy's parent, scale and position for every row.
		DummyButton = ScrollAreaClass.contentContainer.transform.Find("Dummy").gameObject;
		DummyButton2 = ScrollAreaClass.contentContainer.transform.Find("Dummy2").gameObject;
		
		
	}
	
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}
	
	/// <summary>
	/// Loads the shop sprite collection and then the common one, one after the other. Each block
	/// waits for its loader and skips its sprites if the data came back null.
	/// </summary>
	private IEnumerator LoadCollectionData()
	{
		{
			AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ShopQuestListLayer, AS_Define.GetLocalizationPath() + "/UI/ShopQuestTextSpriteCollection", false);
			while(!loader.Loaded) yield return null;
			// Kept in a field before the loader is reset.
			CollectionData = loader.Data;
			loader.Reset();
			
			if(CollectionData!=null)
			{
				TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData,"title_shop");
				AS_EditorSetSprite.SetSprite(ConfirmLayer, "Text1", CollectionData, "Hold-2");
				AS_EditorSetSprite.SetSprite(ConfirmLayer, "Text2", CollectionData, "text_use");
				
				AS_EditorSetSprite.SetSprite(DummyButton, "ButtonGraphic/TurnUnit", CollectionData, "text_time");
				AS_EditorSetSprite.SetSprite(DummyButton, "ButtonGraphic/TimeUnit", CollectionData, "text_hours");
				AS_EditorSetSprite.SetSprite(DummyButton, "ButtonGraphic/CountText" , CollectionData, "text_timeleft");
			}
		}
		{
			AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ShopQuestListLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);	// 單字圖
			while(!loader.Loaded) yield return null;
			if(loader.Data!=null)
			{
				AS_EditorSetSprite.SetSprite(ConfirmLayer, "BuyButton/ButtonGraphic/Text", loader.Data, "YES");
				AS_EditorSetSprite.SetSprite(ConfirmLayer, "BuyTicketButton/ButtonGraphic/Text", loader.Data, "YES");
				AS_EditorSetSprite.SetSprite(ConfirmLayer, "CancelButton/ButtonGraphic/Text", loader.Data, "NO");
			}
			loader.Reset();
		}
	}
	void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Does nothing if an instance already exists. calcListSize is called through instance right
	/// after Instantiate, relying on the new object's Awake having set it. The layer then stays
	/// inactive until Show.
	/// </summary>
	public static void CreateUI()
	{
		if(instance==null)
		{
			GameObject Prefab = Resources.Load("UIPrefabs/ShopQuestListLayer", typeof(GameObject)) as GameObject;
			GameObject InstObject = (GameObject)Instantiate(Prefab);
			InstObject.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			InstObject.transform.localPosition = Prefab.transform.localPosition;
			instance.calcListSize();
			InstObject.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance!=null)
		{
			Destroy(instance.ShopQuestListLayer);
			instance = null;
		}
	}
	
	/// <summary>
	/// The visible scroll length shrinks by 0.001 for each UI pixel of height below 1920: a height
	/// of 1920 gives 1.35 and 1620 gives 1.05. The box collider is then sized to that length and
	/// centered at minus half of it, so it extends downward from the area's top.
	/// </summary>
	public void calcListSize()
	{
		int DevHeight = ScreenCmd.HightUI();
		float VisibleAreaLength = -1.35f - (1920 - DevHeight) * -0.3f/300;
		ScrollAreaClass.VisibleAreaLength = Mathf.Abs(VisibleAreaLength);
		
		BoxCollider boxCollider = ScrollAreaClass.GetComponent<BoxCollider>();
		Vector3 result = boxCollider.size;
		result.y = ScrollAreaClass.VisibleAreaLength;
		boxCollider.size = result;
		result = boxCollider.center;
		result.y = boxCollider.size.y * -0.5f;
		boxCollider.center =  result;
	}

	/// <summary>
	/// Requests the list from the server every time the screen opens; rows are built when the reply
	/// arrives.
	/// </summary>
	public void Show() {
		ShopQuestListLayer.SetActive(true);
		AS_BackBarClass.Show(this.BackButton, this.TitleLayer);
		
		ShopQuestListLayer.transform.Find("Ticket").GetComponent<UIFadeInOut>().MoveEffect(500,0,UIFadeInOut.DefSpeed);
		ShopQuestListLayer.transform.Find("Ticket/Ticket").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.questTicket.ToString();

		AS_ConnectingMsgClass.Show();
		CleintGetShopQuestList();
	}
	
	/// <summary>
	/// Starts each row's move effect 0.02 seconds after the previous one, then waits for the last
	/// row's effect to end before clearing WaitFade. With no rows, there is nothing to wait for.
	/// </summary>
	IEnumerator ShowEff() {
		if(WaitFade){ yield break; }

		WaitFade = true;
		UIFadeInOut FadeScript = null;
		for(int i=0; i<StageButton.Count; i++)
		{
			FadeScript = StageButton[i].GetComponent<UIFadeInOut>();
			FadeScript.MoveEffect(1.1f,0,UIFadeInOut.DefSpeed);
			yield return new WaitForSeconds(0.02f);
		}
		if(FadeScript!=null){
			while(!FadeScript.IsMoveEnd()){
				yield return null;
			}
		}
		WaitFade = false;
	}
	
	public void Hide() {
		StartCoroutine(HideEff());
	}
	
	/// <summary>
	/// Waits for any running effect and slides the list layer away. Only after that move ends does
	/// it return TitleLayer under ShopQuestListLayer and tell the main button bar the hide is
	/// complete.
	/// </summary>
	IEnumerator HideEff() {
		while(WaitFade){ yield return null; }
		WaitFade = true;
		AS_BackBarClass.Hide();
		
		UIFadeInOut FadeScript2 = QuestListLayer.GetComponent<UIFadeInOut>();
		FadeScript2.MoveEffect(-455f, -1555f, UIFadeInOut.DefSpeed);
		while(!FadeScript2.IsMoveEnd()){
			yield return null;
		}

		TitleLayer.transform.parent = ShopQuestListLayer.transform;
		AS_MainButtonBarClass.instance.HideComplete();
		WaitFade = false;
	}
	
	public void setFromQuest(bool FromQuest = false){
		fromQuest = FromQuest;
	}

	/// <summary>
	/// Goes to the quest screen when setFromQuest(true) was called, and to the shop otherwise. The
	/// flag is cleared either way, even when the button bar is missing.
	/// </summary>
	public void BackButton()
	{
		if (AS_MainButtonBarClass.instance != null){
			if(fromQuest){
				fromQuest = false;
				AS_Log.Log("HI from quest");
				AS_MainButtonBarClass.instance.QuestButtonClick();
			}else{
				AS_Log.Log("HI to Shop");
				AS_MainButtonBarClass.instance.ToShop();
			}
		}
		fromQuest = false;
	}
	
	/// <summary>
	/// Each group-0 entry gets its own row. For a nonzero group, only the first entry makes a row
	/// (cloned from Dummy2 and filled by SetInfo2) and later entries are skipped; for example,
	/// groups 0,5,5,0 give three rows.
	/// </summary>
	void BuildList()
	{
		for(int i=0; i<StageButton.Count; i++){
			Destroy(StageButton[i].gameObject);
		}
		StageButton.Clear();
		
		GameObject QuestObject;
		AS_ShopQuestButtonClass AppButton;
		
		List<int> groupList = new List<int>();
		foreach(AS_ShopQuestInfo pair in QuestInfoList){
			if(pair.group == 0){
				QuestObject = Instantiate(DummyButton);
			}else{
				if(groupList.Exists(x => x == pair.group)){continue;}
				groupList.Add(pair.group);
				QuestObject = Instantiate(DummyButton2);
			}
			QuestObject.SetActive(true);
			QuestObject.transform.parent = DummyButton.transform.parent;
			QuestObject.transform.localScale = DummyButton.transform.localScale;
			
			AppButton = QuestObject.GetComponent<AS_ShopQuestButtonClass>();
			
			StageButton.Add(AppButton);
			
			if(pair.group == 0){
				AppButton.SetInfo(pair, this.gameObject);
			}else{
				AppButton.SetInfo2(pair, this.gameObject);
			}
		}
		
		// Rows step down by 0.275 starting at -0.275, so row index 2 sits at -0.825. Content
		// length is 0.275 times (rows + 1) plus 0.05; for example, 3 rows give 1.15.
		for(int i=0; i<StageButton.Count; i++){
			Vector3 Pos = DummyButton.transform.localPosition;
			Pos.y = (-0.275f ) + (-0.275f) * i;
			StageButton[i].transform.localPosition = Pos;
		}
		ScrollAreaClass.ContentLength = Mathf.Abs(((-0.275f ) + (-0.275f) * StageButton.Count)) + 0.05f;
	}
	
	void CleintGetShopQuestList()
	{
		StartCoroutine(coCleintGetShopQuestList());
	}
	
	/// <summary>
	/// Polls once per frame for the reply. A timeout hands CleintGetShopQuestList to the reconnect
	/// prompt and ends this attempt; a parse error does the same after showing the connecting
	/// message again.
	/// </summary>
	IEnumerator coCleintGetShopQuestList()
	{
		AS_ClientGetShopQuest command = new AS_ClientGetShopQuest();
		command.Execute();
		do
		{
			yield return null;
			
			if( command.IsTimeout() )
			{
				AS_ConnectingMsgClass.ReConnecting(CleintGetShopQuestList);
				yield break;
			}
		} while( !command.CheckReply() );
		AS_ConnectingMsgClass.hide();

		if( command.ParseError() )
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(CleintGetShopQuestList);
			yield break;
		}
		else if(command.result)
		{
			if(QuestInfoList!=null){
				QuestInfoList.Clear();
			}
			
			// The server's list replaces the old one. Rows are built at their final place and then
			// shifted 1.1 to the right before ShowEff moves them.
			QuestInfoList = command.QuestList;
			
			BuildList();
			
			for(int i=0; i<StageButton.Count; i++){
				StageButton[i].transform.localPosition += new Vector3(1.1f, 0, 0);
			}
			StartCoroutine(ShowEff());
		}
		else
		{
			AS_Log.Error("AS_ClientGetShopQuestList Fail");
			AS_MessageDialogClass.Show(command.promptMsg);
		}
	}
	
	/// <summary>
	/// Only when the list is missing or empty, fills two sample entries: the first already
	/// exhausted (count equals countMax) and the second still available.
	/// </summary>
	void debugQuestList(){
		if(QuestInfoList == null || QuestInfoList.Count == 0){
			QuestInfoList = new List<AS_ShopQuestInfo>();
			AS_ShopQuestInfo newData = new AS_ShopQuestInfo();
			newData.count = 1;
			newData.stonePrice = 1;
			newData.ticketPrice = 1;
			newData.countMax = 1;
			newData.ID = 24081;
			newData.icon = 24081;
			QuestInfoList.Add(newData);
			newData = new AS_ShopQuestInfo();
			newData.count = 0;
			newData.stonePrice = 1;
			newData.ticketPrice = 1;
			newData.countMax = 1;
			newData.ID = 24081;
			newData.icon = 24081;
			QuestInfoList.Add(newData);
			BuildList();
		}
	}
	
	/// <summary>
	/// Looks up the entry by ID. If none matches, no dialog is shown, but the ID is still stored
	/// and both prices stay 0.
	/// </summary>
	public void BuyQuestConfirm(int groupID){
		BuyQuestGroupID = groupID;
		BuyQuestMagicStone = 0;
		BuyQuestTicket = 0;

		AS_ShopQuestInfo pair = null;
		for(int i = 0; i < QuestInfoList.Count; i++){
			if(QuestInfoList[i].ID == groupID){
				pair = QuestInfoList[i];
				break;
			}
		}
		if(pair != null){
			ConfirmLayer.SetActive(true);
			ConfirmLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
			ConfirmLayer.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(500000 + pair.name);
			BuyQuestMagicStone = pair.stonePrice;
			BuyQuestTicket = pair.ticketPrice;
			canUseStone = pair.useStone;
			canUseTicket = pair.useTicket;
			ConfirmLayer.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			ConfirmLayer.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = (canUseStone)? (BuyQuestMagicStone).ToString() : "-";
			
			ConfirmLayer.transform.Find("Ticket").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.questTicket.ToString();
			ConfirmLayer.transform.Find("UseTicket").GetComponent<tk2dTextMesh>().text = (canUseTicket)? (BuyQuestTicket).ToString() : "-";

			// A pay button is greyed when its currency is not allowed for this entry, and the
			// matching handler then ignores clicks.
			ConfirmLayer.transform.Find("BuyButton/ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = (canUseStone)? new Color(1f,1f,1f,1f) : new Color(0.5f,0.5f,0.5f,1f);
			ConfirmLayer.transform.Find("BuyTicketButton/ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = (canUseTicket)? new Color(1f,1f,1f,1f) : new Color(0.5f,0.5f,0.5f,1f);
		}
	}
	
	/// <summary>
	/// Pays with stones. If the player has fewer stones than the price, it shows system message 602
	/// and stops; otherwise it sends the purchase and closes the dialog.
	/// </summary>
	public void ConfirmBuyButton(){
		if(!canUseStone){return;}
		if(AS_GlobalData.Instance.playerData.totalMagicStone < BuyQuestMagicStone){
			AS_MessageClass.ShowSys(602);
			return;
		}
		
		BuyQuestUseTicket = false;
		ClientBuyQuest();
		ConfirmCloseButton();
	}
	
	/// <summary>
	/// Ticket variant; a shortage returns without any message.
	/// </summary>
	public void ConfirmTicketBuyButton(){
		if(!canUseTicket){return;}
		if(AS_GlobalData.Instance.systemItem.questTicket < BuyQuestTicket){
			return;
		}
		
		BuyQuestUseTicket = true;
		ClientBuyQuest();
		ConfirmCloseButton();
	}
	
	public void ConfirmCloseButton(){
		ConfirmLayer.GetComponent<UIFadeInOut>().ScaleHideEffect();
	}
	
	/// <summary>
	/// A new sequence number is taken once per purchase. Retries go through RedoClientBuyQuest,
	/// which skips NewSeqNo, so a resend keeps the first attempt's number.
	/// </summary>
	public void ClientBuyQuest()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientBuyQuest());
	}
	
	public void RedoClientBuyQuest()
	{
		StartCoroutine(SendClientBuyQuest());
	}
	/// <summary>
	/// Sends the ID and payment type stored earlier, polling the same way as the list request and
	/// retrying through RedoClientBuyQuest.
	/// </summary>
	IEnumerator SendClientBuyQuest()
	{
		AS_ClientBuyQuest command = new AS_ClientBuyQuest();
		command.Execute(BuyQuestGroupID,BuyQuestUseTicket);
		do
		{
			yield return null;
			
			if( command.IsTimeout() )
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientBuyQuest);
				yield break;
			}
		} while( !command.CheckReply() );
		AS_ConnectingMsgClass.hide();

		if( command.ParseError() )
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientBuyQuest);
			yield break;
		}
		else if(command.result)
		{
			AS_MessageDialogClass.Show(ST.sys(1021), ToQuestList);
			
			ShopQuestListLayer.transform.Find("Ticket/Ticket").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.questTicket.ToString();
			
			// The local count goes up by one, capped at countMax, so count 2 with countMax 2 stays
			// 2. The rebuilt rows skip the slide-in offset and appear in place.
			foreach(AS_ShopQuestInfo pair in QuestInfoList)
			{
				if(pair.ID == BuyQuestGroupID){
					pair.count++;
					if(pair.count > pair.countMax){
						pair.count = pair.countMax;
					}
					break;
				}
			}
			
			BuildList();

			StartCoroutine(SetAchievement());
		}
		else
		{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("SendClientBuyQuest Fail");
		}
	}

	/// <summary>
	/// Callback passed to the success dialog; the flag makes the quest event list reload.
	/// </summary>
	void ToQuestList(){
		AS_GlobalData.Instance.reloadEventList = true;
		AS_MainButtonBarClass.instance.ToBattleMap(2,1);
	}

	/// <summary>
	/// Does nothing when achievements are disabled. Updates for groups N and T are gathered first,
	/// and the E-group updates only after CheckAchievemetDailyList has finished. All of them are
	/// then submitted together, and the coroutine waits for AS_AchievementState to report loaded.
	/// </summary>
	IEnumerator SetAchievement(){
		// 任務網頁 成就結構檢查
		if(AS_GlobalData.Instance.achievementEnabled)
		{
			List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.KEY_OPEN_QUEST));
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.KEY_OPEN_QUEST));
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.KEY_OPEN_QUEST_ID, BuyQuestGroupID, 1));
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.KEY_OPEN_QUEST_ID, BuyQuestGroupID, 1));
			
			yield return StartCoroutine(CheckAchievemetDailyList());
			
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.KEY_OPEN_QUEST));
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.KEY_OPEN_QUEST_ID, BuyQuestGroupID, 1));
			
			if(newAchievement.Count > 0)
			{
				AS_AchievementState.SetAchievement(newAchievement);
				
				while(!AS_AchievementState.instance.loaded)
				{
					yield return null;
				}
				
				newAchievement.Clear();
			}
		}
	}
	
	/// <summary>
	/// When CheckNResetDaily returns an object, waits for its reset to complete and then calls
	/// DestroyUI; a null result means no wait.
	/// </summary>
	private IEnumerator CheckAchievemetDailyList()
	{
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
		if(daily!=null){
			while(!daily.resetComplete) {
				yield return null;
			}
			AS_AchievementDailyStateClass.DestroyUI();
		}
	}
}
