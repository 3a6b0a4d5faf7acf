/*
 * Drives one achievement entry in a list. SetInfo binds it to an id, a version and an owning
 * object, and ButtonClick claims the reward. The claim coroutine polls the server command each
 * frame and retries through ReConnecting on a timeout or parse error. On success it removes the
 * entry from the owner and shows a system message. CharButton previews the entry's character,
 * player title or free gacha, and SetTime runs a once-a-second countdown shown in days, hours or
 * minutes.
 */
using UnityEngine;
using System.Collections;

public class AS_AchievementButtonClass : MonoBehaviour {

	private GameObject mainObject;
		
	public int achievementId;
	public int version;

	private int achType;
	private int charID;
	private double timeSecond;
	private int playerTitleID;
	private int freeGacha;
		
	public void SetInfo(int id, int ver, GameObject mainObj)
	{
		achievementId = id;
		version = ver;
		mainObject = mainObj;
	}
	
	public void SetChar(int ID)
	{
		charID = ID;
	}

	public void SetPlayerTitle(int ID)
	{
		playerTitleID = ID;
	}

	public void SetFreeGacha(int gacha)
	{
		freeGacha = gacha;
	}

	public void ButtonClick()
	{
		AS_Client.NewSeqNo();
		ClientGainReward();
	}
	
	public void ClientGainReward ()
	{
		AS_ConnectingMsgClass.Show();
		StartCoroutine(SendClientGainReward());
	}
	
	private IEnumerator SendClientGainReward() {
		AS_ClientGetAchievementReward command = new AS_ClientGetAchievementReward();
		command.Execute(achievementId, version);
		
		// wait for a reply
		while (true)
		{
			yield return null;
			if (command.IsTimeout()) {
				// The retry goes through ClientGainReward, not ButtonClick, so it sends again
				// without taking a new sequence number.
				AS_ConnectingMsgClass.ReConnecting(ClientGainReward, null);
				yield break;
			}
			if (command.CheckReply())
				break;
		}
		
		AS_ConnectingMsgClass.hide();
		
		// check reply message
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGainReward, null);
			yield break;
		}
		
		if (command.result)
		{
			if (mainObject != null)
				mainObject.GetComponent<AS_AchievementsClass>().RemoveAchievement(achievementId, version);
				
			if (command.achievementGain)
			{
				AS_AchievementDefine ad = AS_AchievementsTable.instance.GetAchievement(achievementId, version);
				// Entries with a free gacha or a player title share message 969, and all others
				// get 1255.
				if (ad != null && ad.freeGacha > 0)
				{
					AS_MessageClass.ShowSys(969);
				} else if (playerTitleID > 0)
				{
					AS_MessageClass.ShowSys(969);
				} else 
					AS_MessageClass.ShowSys(1255);
			}
			yield break;
			
		} else {
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail to SendClientGainReward");
		}
	}
	
	public void CharButton()
	{
		// Only the first positive value among charID, playerTitleID and freeGacha is acted on,
		// checked in that order.
		if (charID > 0)
		{
			// Returns while a status panel already exists, so repeated taps don't open a second
			// one.
			if (AS_CharStatusClass.instance != null)
				return;
				
			AS_CharData chr = new AS_CharData();
			chr.ID = charID;
			chr.level = 1;
			chr.skillLevel = 1;
			AS_CharStatusClass.Show(chr);
			
		} else if (playerTitleID > 0)
		{
			if (AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable())
				return;
				
			// The title's name and description come from string ids offset by 2500000 and 2600000.
			// For example, title 3 reads 2500003 and 2600003.
			AS_MessageDialogClass.Show(ST.s(2500000+playerTitleID)+"\n"+ST.s(2600000+playerTitleID), null, null, true);
		} else if (freeGacha > 0)
		{
			if (AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable())
				return;
				
			AS_MessageDialogClass.Show(ST.sys(1256), null, null, true);
		}
	}
	
	public void SetTime (double second, bool complete)
	{
		timeSecond = second;
		Transform tf;
		tf = transform.Find("Button/ButtonGraphic/Time");
		tf.gameObject.SetActive(true);
		tf.Find("TimeType").gameObject.SetActive(!complete);
		tf.Find("TimeType2").gameObject.SetActive(complete);
		// Stopping by name first leaves only one countdown running when SetTime is called again.
		// The string form of StartCoroutine is what lets StopCoroutine(string) find it.
		StopCoroutine("valiTime");
		StartCoroutine("valiTime");
	}
	
	private IEnumerator valiTime ()
	{
		Transform tf = transform.Find("Button/ButtonGraphic/Time");
		GameObject goD = tf.Find("TimeD").gameObject;
		GameObject goH = tf.Find("TimeH").gameObject;
		GameObject goM = tf.Find("TimeM").gameObject;
		tk2dTextMesh tm = tf.GetComponent<tk2dTextMesh>();
		do {
			goD.SetActive(false);
			goH.SetActive(false);
			goM.SetActive(false);
			// Shows only the largest whole unit. For example, 90000 seconds shows 1 day and 7200
			// shows 2 hours, while anything under an hour shows minutes, so 59 seconds shows 0.
			int d = (int)(timeSecond/(60*60*24));
			if (d > 0)
			{
				tm.text = d.ToString();
				goD.SetActive(true);
			} else {
				int h = (int)(timeSecond/(60*60));
				if (h > 0)
				{
					tm.text = h.ToString();
					goH.SetActive(true);
				} else {
					int m = (int)(timeSecond/60);
					tm.text = m.ToString();
					goM.SetActive(true);
				}
			}
			yield return new WaitForSeconds(1);
			// The loop ends after the wait in which the value drops to zero or below, so the last
			// value shown stays on screen.
			timeSecond--;
		} while (timeSecond > 0);
	}
}
