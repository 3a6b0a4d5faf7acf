/*
 * Represents one quest entry in a battle list and decides what a tap on it does. One of the
 * SetInfo overloads must run first. It stores the quest IDs, the drop and recommend lists, the
 * entry condition, the banner and the stamina cost, which is halved during a bonus window. It also
 * stores the owning screen object that ButtonClick and IconClick use later. ButtonClick checks
 * character, item and stamina limits before handing the quest to AS_BattleListStageClass, while
 * IconClick offers a story replay when one exists. A replay goes through dramaCommon, which builds
 * the Story UI, and dramaCallback, which removes it and restores the screen and music.
 */
using UnityEngine;
using System.Collections;
using System;

using System.Collections.Generic;

public class AS_BattleListButtonClass : MonoBehaviour {
	
	public int BattleID;
	public int buyQuestID;
	public bool singleEnter;
	public int stamina;
	private GameObject MainObject;
	private List<int> dropChar;
	private List<int> recommendChar;
	private AS_QuestCondition questCondition;
	private string banner;
	private bool dramaStart = false;
	private bool dramaEnd = false;
	private static bool IconLoading = false;

	public bool isFriendSupportAllowed = true;
	
	private void Start()
	{
		// Clicks reach ButtonClick through SendMessage, so the method name string must match that
		// method exactly.
		this.gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		this.gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ButtonClick";
	}
		
	public void SetInfo(int battleID, GameObject mainObject)
	{
		MainObject = mainObject;
		
		
		BattleID = battleID;
		Transform graphic = transform.Find("ButtonGraphic");
		AS_QuestInfo info;
		// The TryGetValue result is not checked, so battleID must be present in questMap;
		// otherwise info stays null and the next line throws.
		AS_QuestInfoTable.Instance.questMap.TryGetValue(battleID, out info);
		buyQuestID = info.buyQuestID;
		singleEnter = info.singleEnter;
		this.isFriendSupportAllowed = info.IsFriendSupportAllowed();
		
		//드랍, 추천몹
		dropChar = info.dropChar;
		recommendChar = info.recommendChar;
		
		//진입조건
		questCondition = info.condition;
		
		//배너
		banner = info.banner;
		
		// The info button appears when either list has entries, and a null list counts the same as
		// an empty one.
		bool dropOrRecommendALive = 
			(dropChar != null && dropChar.Count > 0) || (recommendChar != null && recommendChar.Count > 0) ;
		
		
		this.transform.Find("InfoButton").gameObject.SetActive(dropOrRecommendALive);
		
		
		AS_Localization localization = AS_ProjectSetting.Instance.localization;
		switch(localization)
		{
		case AS_Localization.UNITY_LOCAL:
			
			{
			
			Transform nameTransform = graphic.Find("Name");
			Transform nameShdTransform = graphic.Find("NameShd");
			

			nameTransform.GetComponent<TextMesh>().characterSize
				= nameShdTransform.GetComponent<TextMesh>().characterSize = 11;
			

			TextMesh textmesh = graphic.Find("Name").GetComponent<TextMesh>();
			// Under UNITY_LOCAL the quest name is passed through LimitMultiLine with a limit of 13
			// and drawn at character size 11.
			string limitedStr = StringCommand.LimitMultiLine(ST.s(500000+info.ID), 13);
			
			// The chained assignment gives the shadow and the main label the same text.
			graphic.Find("NameShd").GetComponent<TextMesh>().text = 
			textmesh.text = limitedStr;
				
			
			}
			break;
		default:
			{
			TextMesh textmesh = graphic.Find("Name").GetComponent<TextMesh>();
			
			string str = ST.s(500000+info.ID);
				
			
			graphic.Find("NameShd").GetComponent<TextMesh>().text = 
				textmesh.text = str;
			}
			break;
		}
		
		
		// Local time is shifted back by serverTSOffset seconds before it is compared with the
		// quest's bonus window; an offset of 30 moves it 30 s earlier.
		System.DateTime additionNow = (System.DateTime.Now) 
			- ( TimeSpan.FromSeconds ( AS_GlobalData.Instance.serverTSOffset ) );
		
		Color tempStaminaColor;
		
		// The bonus applies only when staminaHalf is positive and the adjusted time lies inside
		// the window, with both ends included.
		if(info.staminaHalf > 0
			&& info.upStartTime <= additionNow 
			&& additionNow <= info.upEndTime	) 
		{
			int originalStamina = info.stamina;
			// Halving rounds up, so a cost of 15 becomes 7 + 1 = 8, while a cost of 10 becomes 5.
			stamina = originalStamina/2 + originalStamina%2;
				
			tempStaminaColor = new Color(0.0f, 1.0f,  0.5f, 1.0f);
		}
		else
		{
			stamina = info.stamina;
				
			tempStaminaColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		
		graphic.Find("Point").GetComponent<tk2dTextMesh>().text = stamina.ToString();
		graphic.Find("Point").GetComponent<tk2dTextMesh>().color = tempStaminaColor;
		
		// The icon loads over later frames, so this method returns before the icon is visible.
		StartCoroutine(LoadQuestIcon(info.icon));
		
		graphic.Find("War").GetComponent<tk2dTextMesh>().text = info.maxSection.ToString();
		
		// A cleared quest shows Clear and hides New; an uncleared one shows New only if
		// CheckQuestNew reports it as new.
		if(AS_GlobalData.Instance.CheckQuestClear(info.ID) == true)
		{
			graphic.Find("Clear").gameObject.SetActive(true);
			graphic.Find("New").gameObject.SetActive(false);
		}
		else
		{
			graphic.Find("Clear").gameObject.SetActive(false);
			graphic.Find("New").gameObject.SetActive(AS_GlobalData.Instance.CheckQuestNew(info.ID));
		}
	}
	
	/// <summary>
	/// This overload fills the same fields from an info object already at hand. Under UNITY_LOCAL
	/// it also lifts the name labels and tightens their line spacing. Unlike the ID overload, it
	/// turns on the story replay flags.
	/// </summary>
	public void SetInfo(AS_QuestInfo info, GameObject mainObject)
	{
		MainObject = mainObject;
		
		BattleID = info.ID;
		buyQuestID = info.buyQuestID;
		singleEnter = info.singleEnter;
		this.isFriendSupportAllowed = info.IsFriendSupportAllowed();
		
		dropChar = info.dropChar;
		recommendChar = info.recommendChar;
		
		questCondition = info.condition;
		
		banner = info.banner;
		
		bool dropOrRecommendALive = 
			(dropChar != null && dropChar.Count > 0) || (recommendChar != null && recommendChar.Count > 0) ;
		
		
		this.transform.Find("InfoButton").gameObject.SetActive(dropOrRecommendALive);
		
		
		Transform graphic = transform.Find("ButtonGraphic");
		
		AS_Localization localization = AS_ProjectSetting.Instance.localization;
		switch(localization)
		{
		case AS_Localization.UNITY_LOCAL:
			{
			
			Transform nameTransform = graphic.Find("Name");
			Transform nameShdTransform = graphic.Find("NameShd");
				
			Vector3 vec = nameTransform.localPosition;
			vec.y = 55;
			nameTransform.localPosition = vec;
				
			vec = nameShdTransform.localPosition;
			// The shadow sits 3 units below the name, at 52 against 55.
			vec.y = 52;
			nameShdTransform.localPosition = vec;
				
				
			nameTransform.GetComponent<TextMesh>().lineSpacing
				= nameShdTransform.GetComponent<TextMesh>().lineSpacing = 0.75f;
				
			
			nameTransform.GetComponent<TextMesh>().characterSize
				= nameShdTransform.GetComponent<TextMesh>().characterSize = 11;
				
			TextMesh textmesh = graphic.Find("Name").GetComponent<TextMesh>();
			string limitedStr = StringCommand.LimitMultiLine(ST.s(500000+info.ID), 13);
				
			graphic.Find("NameShd").GetComponent<TextMesh>().text = 
				
				textmesh.text = limitedStr;
			
			}
			break;
		default:
			{
			TextMesh textmesh = graphic.Find("Name").GetComponent<TextMesh>();
				
			string str = ST.s(500000+info.ID);
				
			
			graphic.Find("NameShd").GetComponent<TextMesh>().text = 
				textmesh.text = str;
			}
			break;
		}
		
		
		// A start replay is offered only when ST.s returns text for the quest ID plus 1600000 and
		// the quest is cleared; for ID 12 that is 1600012.
		if(string.Empty != ST.s(info.ID + 1600000) && AS_GlobalData.Instance.CheckQuestClear(info.ID))
		{
			dramaStart = true;
			graphic.Find("StoryReplay").gameObject.SetActive(true);
		}
		
		// The end replay uses the ID plus 2000000 in the same way. Either flag alone turns on
		// StoryReplay, and both flags are only ever set true in this class.
		if(string.Empty != ST.s(info.ID + 2000000) && AS_GlobalData.Instance.CheckQuestClear(info.ID))
		{
			dramaEnd = true;
			graphic.Find("StoryReplay").gameObject.SetActive(true);
		}
		
		
		System.DateTime additionNow = (System.DateTime.Now) 
			- ( TimeSpan.FromSeconds ( AS_GlobalData.Instance.serverTSOffset ) );
			
		Color tempStaminaColor;
		
		if(info.staminaHalf > 0 
			&& info.upStartTime <= additionNow 
			&& additionNow <= info.upEndTime	) 
		{
			int originalStamina = info.stamina;
			stamina = originalStamina/2 + originalStamina%2;
			
			tempStaminaColor = new Color(0.0f, 1.0f,  0.5f, 1.0f);
		}
		else
		{
			stamina = info.stamina;
			
			tempStaminaColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}	
		
		graphic.Find("Point").GetComponent<tk2dTextMesh>().text = stamina.ToString();
		graphic.Find("Point").GetComponent<tk2dTextMesh>().color = tempStaminaColor;
		
		StartCoroutine(LoadQuestIcon(info.icon));
		
		graphic.Find("War").GetComponent<tk2dTextMesh>().text = info.maxSection.ToString();
		
		if(AS_GlobalData.Instance.CheckQuestClear(info.ID) == true)
		{
			graphic.Find("Clear").gameObject.SetActive(true);
			graphic.Find("New").gameObject.SetActive(false);
		}
		else
		{
			graphic.Find("Clear").gameObject.SetActive(false);
			graphic.Find("New").gameObject.SetActive(AS_GlobalData.Instance.CheckQuestNew(info.ID));
		}
	}
	
	/// <summary>
	/// The checks run in order and the first one that fails shows its message and ends the click.
	/// When stamina is only short of the cost, the owning screen's item dialog opens instead of a
	/// message. Only when every check passes is the quest selected.
	/// </summary>
	public void ButtonClick()
	{
		// 캐릭터 수량 제한
		if(AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit)
		{
			AS_MessageDialog2Class.CreateUI();
			AS_MessageDialog2Class.instance.Show();
		}
		// 아이템 수량 제한
		else if(AS_GlobalData.Instance.GetTotalItemCount() > AS_GlobalData.Instance.playerData.itemListLimit)
		{
			AS_MessageClass.ShowSys(130);
		}
		// 최대스테미너보가 입장퀘의 필요스태미나가 더 높으면 못들어가게함
		else if(AS_GlobalData.Instance.playerData.maxStamina < this.stamina)
		{
			AS_MessageClass.ShowSys(7);
		}
		else if(AS_GlobalData.Instance.playerData.stamina < this.stamina)
		{
			AS_BattleListStageClass bsClass = MainObject.GetComponent<AS_BattleListStageClass>();
			if(bsClass != null)
			{
				bsClass.ShowUseItemDialog();
			}
		}
		else
		{
			if(MainObject != null)
			{
				AS_BattleListStageClass bsClass = MainObject.GetComponent<AS_BattleListStageClass>();
				if(bsClass != null)
				{
					// The buy quest ID and the friend support flag captured by SetInfo are passed
					// on together with the battle ID.
					bsClass.SelectBattle(BattleID, this.buyQuestID, this.isFriendSupportAllowed);
				}
						
				if(this.singleEnter)
				{
					AS_GlobalData.Instance.reloadEventList = true;
				}
			}
		}
	}
	
	public void IconClick()
	{
		if(dramaStart || dramaEnd)
		{
			Action da = startdrama;
			Action dae = startenddrama;
			AS_BattleListStageClass bsClass = MainObject.GetComponent<AS_BattleListStageClass>();
			// For quest 12 the dialog gets 1500012 and 2100012 when both flags are set, and a
			// missing flag falls back to 500012 with a null callback.
			bsClass.ShowStoryReplayDialog( dramaStart? 1500000 + BattleID : 500000 + BattleID, 
				dramaEnd? 2100000 + BattleID : 500000 + BattleID, dramaStart? da : null, dramaEnd? dae : null);
		}
		else
			ButtonClick(); 
	}

	public void startdrama()
	{
		AS_Log.Log("StartDrama");
		dramaCommon();
		// The start drama is keyed by BattleID plus 100000, while StartEndDrama at the next method
		// receives BattleID unchanged; both end in dramaCallback.
		GameObject.Find("DramaMain").GetComponent<AS_Drama>().StartDrama(BattleID+100000, dramaCallback);
	}
	
	public void startenddrama()
	{
		AS_Log.Log("StartEndDrama");
		dramaCommon();
		GameObject.Find("DramaMain").GetComponent<AS_Drama>().StartEndDrama(BattleID, dramaCallback);
	}

	public void dramaCommon()
	{
		GameObject storyPrefab = (GameObject)Instantiate(Resources.Load("UIPrefabs/Story"));
		// The instance is renamed to "Story" because dramaCallback finds it by that exact name to
		// destroy it.
		storyPrefab.name = "Story";
		storyPrefab.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		storyPrefab.transform.localPosition = new Vector3(0, 0, 0);
		storyPrefab.SetActive(true);
		
		// The main bar, the battle list and the back bar are hidden while the drama plays, and
		// dramaCallback shows them again.
		AS_MainButtonBarClass.instance.FullScreenBlackBGHide();
		AS_MainButtonBarClass.instance.Hide();
		AS_BattleListStageClass.instance.HideTemp();
		AS_BackBarClass.HideTemp();
	}
	
	public void dramaCallback()
	{
		Destroy(GameObject.Find("Story").gameObject);
		AS_MainButtonBarClass.instance.ShowfromHide();
		AS_BattleListStageClass.instance.ShowfromHide();
		AS_BackBarClass.Show();

		GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
		if(null != go)
		{
			AudioSource audio = go.GetComponent<AudioSource>();
			// The callback restores the main and music volumes from global data, then restarts the
			// title and map track on a loop.
			AudioListener.volume   = AS_GlobalData.Instance.mainVolume;
			audio.GetComponent<AudioSource>().volume = AS_GlobalData.Instance.bgmVolume;
			audio.GetComponent<AudioSource>().clip = Resources.Load("BGM/TitleAndMap") as AudioClip;
			audio.loop = true;
			audio.Play();	
		}
	}
	
	private IEnumerator LoadQuestIcon(int icon)
	{		
		Transform IconQuest		= gameObject.transform.Find("ButtonGraphic/Icon");
		MeshRenderer MeshIcon	= IconQuest.GetComponent<MeshRenderer>();
		// The renderer stays hidden until a texture is known, so no empty quad shows while the
		// icon loads.
		MeshIcon.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.enabled = false;
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(icon, false);
		// The coroutine checks obj.Loaded once per frame until it becomes true.
		while (!obj.Loaded) { yield return null; }


		MeshIcon.material.mainTexture = obj.texture;
		

			//local 
		if(MeshIcon.material.mainTexture == null)
		{
			// If the bundle gives no texture, the icon falls back to the local resource
			// QuestIcon_<icon>. If that is missing too, the renderer stays disabled.
			MeshIcon.material.mainTexture	= Resources.Load("QuestIcon/QuestIcon_"+ icon, typeof(Texture)) as Texture;
		}
		if(MeshIcon.material.mainTexture != null)
		{	
			MeshIcon.enabled = true;
			
			// The quad is scaled to 1.7 times the texture's pixel size, so a 64 by 64 texture
			// gives a 108.8 by 108.8 scale.
			float tw = MeshIcon.material.mainTexture.width*1.7f;
			float th = MeshIcon.material.mainTexture.height*1.7f;
			IconQuest.transform.localScale = new Vector3(tw, th, 1);
		}
	}

	public void InfoButtonClick()
	{
		// The dialog shows the condition, the lists and the banner that SetInfo stored, so it
		// reflects the last SetInfo call.
		AS_EvolveInfoClass.Show(this.questCondition, this.dropChar, this.recommendChar, this.banner, -610.0F);
	}
}
