/*
 * Shows one event quest as a row in the list screen. SetInfo fills the row from quest info and
 * sets the badges, frame, name and bonus plaque. It also starts coroutines that load the quest
 * icon and count down the time left. A click either goes straight to the stage or, for no-continue
 * quests, asks the owning map object to show its confirm dialog. The info button opens the drop
 * and recommended character details.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_BattleListMapButtonClass : MonoBehaviour
{
	GameObject			MainObject;

	/// <summary>
	/// Public but not written in this file; SetInfo instead stores World, Chapter and Zone for the
	/// click.
	/// </summary>
	public int			BattleID;
	private int			World;
	private int			Chapter;
	private int			Zone;

	private List<int>	dropChar;
	private List<int>	recommendChar;
	private AS_QuestCondition				questCondition;
	private string		banner;

	private bool noCont = false;

	private WWW wwwIcon = null;

	
	/// <summary>
	/// Routes the tk2d UI item's click, sent by message, to ButtonClick on this object.
	/// </summary>
	void Start()
	{
		gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ButtonClick";
	}
	
	void OnDestroy()
	{
		if (wwwIcon != null)
			wwwIcon.Dispose();
	}
	
	public void ButtonClick()
	{
		if (noCont)
		{
			if (MainObject.GetComponent<AS_BattleListMap2Class>() != null)
			{
				// The name of the button's current type sprite is passed on so that the confirm
				// dialog shows the same quest type icon.
				string type = this.transform.Find("ButtonGraphic/Type").GetComponent<tk2dSprite>().CurrentSprite.name;
				MainObject.GetComponent<AS_BattleListMap2Class>().NoContinueConfirm(World, Chapter, Zone, type);
			}
		}
		else
		{
			AS_MainButtonBarClass.instance.ToBattleStage(World, Chapter, Zone);
		}
	}

	public void InfoButtonClick()
	{
		AS_EvolveInfoClass.Show(this.questCondition ,this.dropChar ,this.recommendChar ,this.banner ,-610f);
	}
	
	public void SetInfo(AS_QuestInfo info, GameObject mainObject)
	{
		MainObject = mainObject;
		// World is fixed at 2 here, whatever the quest info holds. It is used in the click targets
		// and in the default name ID.
		World = 2;
		Chapter = info.chapter;
		Zone = info.zone;
		
		dropChar = info.dropChar;
		recommendChar = info.recommendChar;	
		banner = info.banner;		

		// The info button is shown only if at least one of the drop or recommended lists exists
		// and is non-empty.
		bool activeInfoButton = ((dropChar != null && dropChar.Count > 0) || (recommendChar != null && recommendChar.Count > 0));
		transform.Find("InfoButton").gameObject.SetActive(activeInfoButton);

		Transform t1 = transform.Find("ButtonGraphic");

		if (AS_GlobalData.Instance.CheckEvenrQuestZoneClear(info.chapter, info.zone))
		{
			t1.Find("Clear").gameObject.SetActive(true);
			t1.Find("New").gameObject.SetActive(false);
		}
		else
		{
			t1.Find("Clear").gameObject.SetActive(false);
			t1.Find("New").gameObject.SetActive(AS_GlobalData.Instance.CheckEventQuestZoneNew(info.chapter, info.zone));
		}
		
		if (info.groupName != 0)
		{
			TextMesh text = t1.Find("Name").GetComponent<TextMesh>();
			
			// A group name is a plain offset from 500000. Otherwise the ID is built from the
			// position, so chapter 3, zone 4 gives 520340.
			string tmpText = ST.s(500000 + info.groupName);
			t1.Find("NameShd").GetComponent<TextMesh>().text = tmpText;
			text.text = tmpText;
		}
		else
		{
			TextMesh text = t1.Find("Name").GetComponent<TextMesh>();
			
			string tmpText = ST.s(500000 + World * 10000 + info.chapter * 100 + info.zone * 10);
			
			t1.Find("NameShd").GetComponent<TextMesh>().text = tmpText;
			
			text.text = tmpText;
		}
		// Type 0 uses the type 1 sprite; other types use their own two-digit number, for example
		// questtype_05.
		t1.Find("Type").GetComponent<tk2dSprite>().SetSprite(string.Format("questtype_{0:D2}", (info.Type == 0) ? 1 : info.Type));
		
		
		// Indexed by info.Type. Types 4, 5 and 6 use BG2 and take frames quest_bg_f1, f3 and f2 in
		// turn; all other types keep BG.
		bool[] diffBG = { false, false, false, false, true, true, true, false, false, false, false, false };
		
		
		t1.Find("BG").gameObject.SetActive(!diffBG[info.Type]);
		t1.Find("BG2").gameObject.SetActive(diffBG[info.Type]);

		
		int[] diffFrame = { 0, 0, 0, 0, 1, 3, 2, 0, 0, 0, 0, 0 };
		if (diffFrame[info.Type] > 0)
		{
			t1.Find("BG2/Frame").GetComponent<tk2dSlicedSprite>().SetSprite("quest_bg_f" + diffFrame[info.Type]);
		}
		if (info.Type == 3) //raid
		{
			t1.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f4-red_bg");
		}

		string[] iconSprite = { string.Empty, 
			string.Empty, 
			string.Empty, 
			string.Empty, 
			string.Empty, 
			"questicon_skull", 
			string.Empty, 
			"questicon_ufo", 
			string.Empty, 
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty
		};
		// Only types 5 and 7 have a type icon here: skull and ufo.
		if (!string.IsNullOrEmpty(iconSprite[info.Type]))
		{
			t1.Find("TypeIcon").gameObject.SetActive(true);
			t1.Find("TypeIcon").GetComponent<tk2dSprite>().SetSprite(iconSprite[info.Type]);
			
			t1.Find("TypeIcon2").gameObject.SetActive(true);
			t1.Find("TypeIcon2").GetComponent<tk2dSprite>().SetSprite(iconSprite[info.Type]);
		}
		
		t1.Find("Des").GetComponent<TextMesh>().text = info.Hints;
		
		// Local time is moved by the server offset before it is compared with the bonus window.
		DateTime curTime = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		if (info.upStartTime <= curTime && curTime <= info.upEndTime)
		{
			GameObject go = transform.Find("IconPlaque").gameObject;
			go.SetActive(true);
			
			go = go.transform.Find("State").gameObject;
			
			// Only one bonus label is shown, checked in this order: half stamina, coin, drop rate,
			// then exp. If none is set, the plaque stays but its label is hidden.
			if (info.staminaHalf != 0)
				go.GetComponent<tk2dSprite>().SetSprite("text_half_stamina");
			else if (info.moneyUp != 0)
				go.GetComponent<tk2dSprite>().SetSprite("text_up_coin");
			else if (info.dropUp != 0)
				go.GetComponent<tk2dSprite>().SetSprite("text_up_droprate");
			else if (info.rexpUp != 0)
				go.GetComponent<tk2dSprite>().SetSprite("text_up_exp");
			else
				go.SetActive(false);
		}

		noCont = info.noCont;

		if (info.timeLeft > 0)
			StartCoroutine(valiTime(info.timeLeft));
		
		// A group icon takes the place of the quest's own icon when it is positive.
		StartCoroutine(LoadQuestIcon((info.groupIcon > 0) ? info.groupIcon : info.icon));	
	}

	static bool IconLoading = false;

	IEnumerator LoadQuestIcon(int icon)
	{
		Transform IconQuest = transform.Find("ButtonGraphic/Icon");
		
		MeshRenderer MeshIcon = IconQuest.GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
		// The renderer stays hidden until a texture is found, from the asset bundle or else from
		// Resources/QuestIcon/QuestIcon_{icon}.
		MeshIcon.GetComponent<Renderer>().enabled = false;
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(icon, false);		
		while (!obj.Loaded)
			yield return null;
		
		MeshIcon.material.mainTexture = obj.texture;
		if (MeshIcon.material.mainTexture == null)
			MeshIcon.material.mainTexture = (Texture)Resources.Load("QuestIcon/QuestIcon_" + icon, typeof(Texture));
		
		if (MeshIcon.material.mainTexture != null)
		{
			MeshIcon.GetComponent<Renderer>().enabled = true;
			
			// The icon is scaled to 1.6 times its pixel size, so a 128×64 texture becomes
			// 204.8×102.4.
			float x = MeshIcon.material.mainTexture.width * 1.6f;
			float y = MeshIcon.material.mainTexture.height * 1.6f;

			IconQuest.transform.localScale = new Vector3(x, y, 1f);
		}
	}
	
	/// <summary>
	/// Once per second, count minus the seconds since the event list time gives what is left. It
	/// shows the largest whole unit with its label. With 89,400 s left that is 1 day and the day
	/// label. Under a minute shows 1 with the minute label. When time runs out the Time object is
	/// hidden, and activeSelf then ends the loop.
	/// </summary>
	IEnumerator valiTime(int count)
	{
		GameObject ZoneTime = transform.Find("ButtonGraphic/Time").gameObject;
		ZoneTime.SetActive(true);
		
		tk2dTextMesh tm = ZoneTime.GetComponent<tk2dTextMesh>();

		GameObject goD = ZoneTime.transform.Find("TimeD").gameObject;
		GameObject goH = ZoneTime.transform.Find("TimeH").gameObject;
		GameObject goM = ZoneTime.transform.Find("TimeM").gameObject;
		
		while (ZoneTime.activeSelf)
		{
			TimeSpan dif = DateTime.Now - AS_GlobalData.Instance.eventListTime;
			
			if (count > dif.TotalSeconds)
			{
				ZoneTime.SetActive(true);
				TimeSpan time = new TimeSpan(0, 0, (int)(count - dif.TotalSeconds));
				goD.SetActive(false);
				goH.SetActive(false);
				goM.SetActive(false);
				
			
				if ((int)time.TotalDays > 0)
				{
					tm.text = ((int)time.TotalDays).ToString();
					goD.SetActive(true);
				}
				else if ((int)time.TotalHours > 0)
				{
					tm.text = ((int)time.TotalHours).ToString();
					goH.SetActive(true);
				}
				else if ((int)time.TotalMinutes > 0)
				{
					tm.text = ((int)time.TotalMinutes).ToString();
					goM.SetActive(true);
				}
				else if ((int)time.TotalSeconds > 0)
				{
					tm.text = ((int)1).ToString();
					goM.SetActive(true);
				}
			}
			else
			{
				ZoneTime.SetActive(false);
			}
			yield return new WaitForSeconds(1f);
		}
	}
}
