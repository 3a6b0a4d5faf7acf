/*
 * Builds a quest selection list for one airship world: one button per chapter group, each of which
 * can expand to show the stage buttons of that chapter. The list class waits for a localized
 * sprite collection to load, then fills pooled button objects from the quest table. Group buttons
 * call back into the list to expand or collapse their stages. Stage buttons store the chosen quest
 * id and open the battle team screen. ValiPosition stacks all active rows after each change, and
 * timed quests run a countdown coroutine on their button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One list row. SetInfo must run before ButtonClick or GetQuestID, because both read QuestDefine.
/// </summary>
public class AS_AirshipQuestButtonClass : MonoBehaviour 
{
	public GameObject BG;
	public GameObject BG2;
	public GameObject IconNew;
	public GameObject IconClear;
	public TextMesh QuestName;
	public TextMesh QuestNameShd;
	public MS_SlotIconClass QuestIcon;
	public tk2dSprite Type;
	public GameObject Bar1;
	public GameObject Bar2;
	public GameObject Bar3;
	public GameObject Bar4;
	public tk2dTextMesh War;
	public tk2dTextMesh Stamina;
	public MS_SlotIconClass TicketIcon;
	public tk2dTextMesh TicketCount;
	public TextMesh TimeEnd;

	GameObject MainObject;

	bool isGroup;
	int AirshipQuestID;

	AS_AirShipQuestDefine QuestDefine;
	
	void OnDestroy()
	{
		QuestDefine = null;
	}
	
	public void ButtonClick() 
	{
		// A quest with a non-empty time list whose end time has passed is refused. A null or empty
		// list skips this check.
		if (QuestDefine.timeList != null && QuestDefine.timeList.Count > 0 && QuestDefine.GetEndTime() <= 0) 
		{
			AS_MessageClass.Show("Time Out");
			return;
		}

		// isGroup decides the callback: a group row toggles its stage list, and a stage row starts
		// that quest.
		if (isGroup) 
			MainObject.GetComponent<AS_AirshipQuestListClass>().SelectQuestGroup(QuestDefine);
		else
			MainObject.GetComponent<AS_AirshipQuestListClass>().SelectQuest(QuestDefine);
	}

	public void SetInfo(AS_AirShipQuestDefine def, bool showGroup, GameObject mainObject) 
	{
		// Buttons are pooled and reused for other quests, so a countdown left over from an earlier
		// SetInfo is stopped here.
		StopAllCoroutines();
		MainObject = mainObject;
		QuestDefine = def;
		isGroup = showGroup;
		
		if (showGroup)
		{
			// Group and stage names are both read from string id 4200000 plus the define's id.
			string temp = ST.s(4200000 + def.groupNameID);
			QuestNameShd.text = temp;
			QuestName.text = temp;
			IconNew.SetActive(false);
			IconClear.SetActive(false);
			QuestIcon.SetQuestIcon(def.groupIcon);

			// The reward array is indexed by def.type, so a type outside 0..11 throws
			// IndexOutOfRangeException. Types 4, 5 and 6 map to 1, 3 and 2. For example, type 5
			// uses frame "quest_bg_f3" on BG2, while every other type shows the plain BG.
			int[] reward = new int[] {0, 0, 0, 0, 1, 3, 2, 0, 0, 0, 0, 0, };
			if (reward[def.type] > 0)
				BG2.transform.Find("Frame").GetComponent<tk2dSlicedSprite>().SetSprite("quest_bg_f" + reward[def.type]);
			
			BG.SetActive(reward[def.type] == 0);
			BG2.SetActive(reward[def.type] > 0);
			
			Bar1.SetActive(false);
			Bar2.SetActive(false);
			Bar3.SetActive(false);
			Bar4.SetActive(false);
		}
		else
		{
			// Counts the quest's points that have an enemy, and shows that count followed by "~".
			int enemyCount = 0;
			foreach(KeyValuePair<int, AS_AirShipQuestPointDefine> questInfo in def.pointList)
			{
				if (questInfo.Value.enemy > 0)
					enemyCount++;
			}
			
			War.text = enemyCount + "~";
			
			QuestName.text = ST.s(4200000 + def.nameID);
			QuestNameShd.text = ST.s(4200000 + def.nameID);
			IconNew.SetActive(false);
			IconClear.SetActive(AS_GlobalData.Instance.airshipData.questClearData.ContainsKey(def.id));
			QuestIcon.SetQuestIcon(def.icon);
			
			BG.SetActive(true);
			BG2.SetActive(false);
			
			Bar1.SetActive(true);
			// Bar2 appears only when the stage costs stamina. Bar4 shows either flight miles or a
			// ticket, and miles win when both are set.
			Bar2.SetActive(def.stamina > 0);
			Bar3.SetActive(false);
			Bar4.SetActive(def.flightMiles > 0 || def.ticketID > 0);
			
			Stamina.text = def.stamina.ToString();
			
			if (def.flightMiles > 0)
			{
				TicketIcon.SetTicketIcon(AS_AirShipDefine.Instance().flightMiles, 0);
				TicketCount.text = def.flightMiles.ToString();
			}
			else if (def.ticketID > 0)
			{
				TicketIcon.SetTicketIcon(def.ticketID, 0);
				TicketCount.text = def.ticketCount.ToString();
			}
		}
		
		// Time 
		if (def.timeList.Count > 0) 
			StartCoroutine(valiTime(def.GetEndTime()));
		else
			TimeEnd.text = string.Empty;

		// Type 0 falls back to icon 1, and D2 pads the number, so type 5 gives "questtype_05".
		Type.SetSprite(string.Format("questtype_{0:D2}", def.type == 0 ? 1 : def.type));
		
		bool[] eventIcon = { false, false, false, false, true, true, true, false, false, false, false, false, };
		string[] questIconSp = { "", "", "", "", "", "questicon_skull", "", "questicon_ufo", "", "", "", "", "", };
	}

	/// <summary>
	/// Counts down once per one-second wait and shows only the largest whole unit. For example,
	/// 90000 gives 90000/86400 = 1 day, 7200 gives 2 hours, and 150 gives 2 minutes. Under 60
	/// seconds no branch matches, so the last shown text stays.
	/// </summary>
	IEnumerator valiTime(int count)
	{
		// Bar3 was hidden in SetInfo and is shown only while this countdown runs.
		Bar3.SetActive(true);
		
		while (count > 0) 
		{
			if (count / (24 * 3600) > 0)
				TimeEnd.text = (count / (24 * 3600)) + " " + ST.sys(3);
			else if (count / 3600 > 0)
				TimeEnd.text = (count / 3600) + " " + ST.sys(4);
			else if (count / 60 > 0)
				TimeEnd.text = (count / 60) + " " + ST.sys(5);

			yield return new WaitForSeconds(1);
			
			count--;
		}

		TimeEnd.text = "Time Out";
	}

	public int GetQuestID()
	{
		return QuestDefine.id;
	}
}

/// <summary>
/// Holds a single static instance, set in Awake and cleared in OnDestroy. The group and stage
/// button pools grow as needed and are never shrunk, only hidden.
/// </summary>
public class AS_AirshipQuestListClass : MonoBehaviour 
{
	public static AS_AirshipQuestListClass instance;

	public tk2dUIScrollableArea ScrollAreaClass;
	public GameObject DummyButton;
	public GameObject DummyButtonSub;

	AS_AirShipQuestDefine CurQuestGroup;
	int subButtonCount;

	List<GameObject> ButtonList = new List<GameObject>();
	List<GameObject> ButtonSubList = new List<GameObject>();

	bool HaveGroup = true;

	int World;

	public tk2dSpriteCollectionData CollectionData;

	void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}
	
	/// <summary>
	/// Polls the loader every frame, then applies the localized title sprites to both dummy
	/// templates. This happens without a yield after CollectionData is set, so the clones made
	/// later already carry these sprites. If the loader yields no data, waitLoadCollection keeps
	/// waiting.
	/// </summary>
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load (this.gameObject, AS_Define.GetLocalizationPath() + "/UI/QuestTextSpriteCollection", false);
		
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		
		loader.Reset();
		
		if (CollectionData != null) 
		{ 
			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/Dummy/ButtonGraphic/TitleBattle", CollectionData, "titleBattle");
			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/Dummy/ButtonGraphic/TitleStamina", CollectionData, "titleStamina");
			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/Dummy/InfoButton/ButtonGraphic/Text", CollectionData, "bu_detail");
			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/Dummy/IconPlaque/State", CollectionData, "text_up_droprate");

			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/DummySub/ButtonGraphic/TitleBattle", CollectionData, "titleBattle");
			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/DummySub/ButtonGraphic/TitleStamina", CollectionData, "titleStamina");
			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/DummySub/InfoButton/ButtonGraphic/Text", CollectionData, "bu_detail");
			AS_EditorSetSprite.SetSprite(ScrollAreaClass.gameObject, "Content/DummySub/IconPlaque/State", CollectionData, "text_up_droprate");
		}
	}

	void OnDestroy() 
	{
		instance = null;
	}

	/// <summary>
	/// Creates the layer only when none exists. It is parented under the main UI anchor and left
	/// inactive until Show activates it.
	/// </summary>
	public static void CreateUI() 
	{
		if (instance == null) 
		{
			var go = Resources.Load("UIPrefabs/AirshipQuestLayer", typeof(GameObject)) as GameObject;
			var go2 = Instantiate(go) as GameObject;
			go2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Reparenting keeps the world position, so the prefab's local position is copied back.
			go2.transform.localPosition = go.transform.localPosition;
			go2.SetActive(false);
		}
	}

	public static void DestroyUI() 
	{
		if (instance != null) 
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	public void OnBackButtonClick()
	{
		DestroyUI();
	}
	
	/// <summary>
	/// Puts the scroll area at x = 600 so MoveEffect can later slide it from 600 to -540 once the
	/// sprites are ready.
	/// </summary>
	public void Show(int world = 0, bool haveGroup = true) 
	{
		gameObject.SetActive(true);
		World = world;
		HaveGroup = haveGroup;

		Vector3 moveAreaPos = ScrollAreaClass.transform.localPosition;
		moveAreaPos.x = 600;
		ScrollAreaClass.transform.localPosition = moveAreaPos;

		StartCoroutine(waitLoadCollection());
	}

	IEnumerator waitLoadCollection() 
	{
		while(CollectionData == null)
		{
			yield return null;
		}

		ScrollAreaClass.gameObject.GetComponent<UIFadeInOut>().MoveEffect(600, -540);
		ShowWorldList();
	}
	
	public void ShowWorldList()
	{
		BuildWorldList();
		
		ValiPosition();
	}
	
	/// <summary>
	/// Emits one group button per chapter of the current world. The button shows the first quest,
	/// in dataMap order, that is unlocked (its depend quest is cleared) and not expired. A chapter
	/// is recorded only after these checks pass. So if quest A of chapter 2 is locked and quest B
	/// of chapter 2 is open, B represents the chapter.
	/// </summary>
	void BuildWorldList()
	{
		int buttonIndex = 0;

		List<int> list = new List<int>();
		foreach(KeyValuePair<int, AS_AirShipQuestDefine> questDef in AS_AirshipQuestTable.Instance().dataMap)
		{
			if (questDef.Value.world != World)
				continue;
			
			int chapter = questDef.Value.chapter;
			if (list.Exists(x => x == chapter)) 
				continue;

			if (questDef.Value.depend > 0 && !AS_GlobalData.Instance.airshipData.questClearData.ContainsKey(questDef.Value.depend)) 
				continue;
			
			if (questDef.Value.timeList.Count > 0	&& questDef.Value.GetEndTime() <= 0) 
				continue;
			
			list.Add(chapter);
			
			GameObject acvtiveObject = null;
			
			// Reuses pooled buttons by index and clones the template only when the pool is too
			// short. Rows left over from a longer earlier build are hidden below.
			if (buttonIndex >= ButtonList.Count)
			{
				acvtiveObject = GameObject.Instantiate(DummyButton);
				ButtonList.Add(acvtiveObject);
				
				acvtiveObject.transform.parent = DummyButton.transform.parent;
				acvtiveObject.transform.localScale = DummyButton.transform.localScale;
			}
			else
				acvtiveObject = ButtonList[buttonIndex];

			acvtiveObject.SetActive(true);
			acvtiveObject.GetComponent<AS_AirshipQuestButtonClass>().SetInfo (questDef.Value, true, this.gameObject);
			buttonIndex++;
		}
		
		for (int i = buttonIndex; i < ButtonList.Count; i++)
		{
			ButtonList[i].SetActive(false);
		}
	}
	
	/// <summary>
	/// Lists every quest of the group's world and chapter, with no lock or time filtering, and
	/// records the group for ValiPosition.
	/// </summary>
	void BuildStageList(AS_AirShipQuestDefine def)
	{
		subButtonCount = 0;
		CurQuestGroup = def;
		
		foreach(KeyValuePair<int, AS_AirShipQuestDefine> questDef in AS_AirshipQuestTable.Instance().dataMap)
		{
			if (questDef.Value.world != def.world || questDef.Value.chapter != def.chapter)
				continue;
			
			GameObject go = null;
			
			if (subButtonCount >= ButtonSubList.Count)
			{
				go = Instantiate(DummyButtonSub) as GameObject;
				ButtonSubList.Add(go);
				
				go.transform.parent = DummyButtonSub.transform.parent;
				go.transform.localScale = DummyButtonSub.transform.localScale;
			}
			else
			{
				go = ButtonSubList[subButtonCount];
			}
			
			go.SetActive (true);
			go.GetComponent<AS_AirshipQuestButtonClass>().SetInfo (questDef.Value, false, this.gameObject);
			
			subButtonCount++;
		}
		
		for (int i = subButtonCount; i < ButtonSubList.Count; i++)
		{
			ButtonSubList[i].SetActive(false);
		}
	}
	
	/// <summary>
	/// Clicking the open group collapses it. Clicking another group rebuilds the shared stage pool
	/// for that group, which closes the old one.
	/// </summary>
	public void SelectQuestGroup(AS_AirShipQuestDefine def)
	{
		if (CurQuestGroup == null || CurQuestGroup.id != def.id)
			BuildStageList(def);
		else if (CurQuestGroup.id == def.id)
		{
			CurQuestGroup = null;
			subButtonCount = 0;
			
			for (int i = 0; i < ButtonSubList.Count; i++)
				ButtonSubList[i].SetActive(false);
		}

		ValiPosition();
	}
	
	/// <summary>
	/// The quest id is stored globally before the team screen opens, and the list destroys itself
	/// afterwards.
	/// </summary>
	public void SelectQuest(AS_AirShipQuestDefine def)
	{
		AS_GlobalData.Instance.SelectQuest = def.id;
		AS_AirshipBattleTeamClass.CreateUI();
		AS_AirshipBattleTeamClass.instance.Show();
		DestroyUI();
	}

	/// <summary>
	/// Stacks active rows 0.27 apart, with the open group's stages placed right after its row. For
	/// example, with three groups and the second open with two stages, the offsets are 0, -0.27,
	/// -0.54, -0.81 and -1.08. That gives a count of 5 and ContentLength = 0.27*5 + 0.1 = 1.45.
	/// </summary>
	void ValiPosition() 
	{
		int activeObjectCount = 0;

		for (int i = 0; i < ButtonList.Count; i++)
		{
			if (ButtonList[i].activeSelf)
			{
				ButtonList[i].transform.localPosition = DummyButton.transform.localPosition + new Vector3(0f, -0.27f * activeObjectCount, 0f);
				activeObjectCount++;

				// A group row stores the same define that SelectQuestGroup saved as CurQuestGroup,
				// so matching ids find the expanded row.
				if (CurQuestGroup != null && CurQuestGroup.id == ButtonList[i].GetComponent<AS_AirshipQuestButtonClass>().GetQuestID())
				{
					for (int j = 0; j < ButtonSubList.Count; j++)
					{
						if (ButtonSubList[j].activeSelf)
						{
							ButtonSubList[j].transform.localPosition = DummyButtonSub.transform.localPosition + new Vector3(0f, -0.27f * activeObjectCount, 0f);
							activeObjectCount++;
						}	
					}
				}
			}	
		}

		float heightOffset = 0.1f;
		ScrollAreaClass.ContentLength = Mathf.Abs (-0.27f) * activeObjectCount + heightOffset; 
	}
}
