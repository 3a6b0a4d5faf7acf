/*
 * Drives one row of the boss list. SetInfo fills the labels, HP bar, cost and status icons from
 * the boss data and its table definition, and starts a one-second countdown of the remaining time.
 * The attack button checks time, HP, stamina and tickets before asking for confirmation. It then
 * sends the attack request and polls it each frame, handing off to the reconnect dialog on timeout
 * or an unparsable reply. The log button follows the same request pattern and opens the log
 * screen. The row keeps the boss data object it was given and writes lifeTime back into it when
 * the countdown ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipWorldBossButtonClass : MonoBehaviour {
	
	public MS_SlotIconClass BossIcon;
	public MeshRenderer BossMesh;
	
	public GameObject State;
	public GameObject State1;
	public tk2dTextMesh TimeText;
	
	public tk2dTextMesh LevelText;
	public tk2dTextMesh LevelTextShd;
	
	public TextMesh BossName;
	public tk2dTextMesh BossHP;
	public tk2dTextMesh BossHPShd;
	public tk2dSlicedSprite BossHPBar;
	
	public GameObject StaminaIcon;
	public MS_SlotIconClass TicketIcon;
	public tk2dTextMesh Coins;
	
	public GameObject RewardButton;
	public GameObject InfoButton;
	
	/// <summary>
	/// Same object as the entry in the global boss list. valiTime sets its lifeTime to zero, and
	/// the attack check reads that value.
	/// </summary>
	private AS_AirShipWorldBossData BossData = null;
	/// <summary>
	/// Copy of the remaining seconds that the countdown decrements. The shared data is left
	/// untouched until the countdown reaches zero.
	/// </summary>
	private int LifeTime = 0;
	
	public void SetInfo(AS_AirShipWorldBossData bossData) {
		this.BossData = bossData;
		AS_AirShipWorldBossDefine def = AS_AirShipWorldBossTable.Instance().Find(bossData.bossID);
		if (def != null) {
			
			this.BossName.text = def.name;
			// A level of zero or below shows as "Lv.-".
			string str = "Lv." + (def.level > 0 ? def.level.ToString() : "-");
			this.LevelTextShd.text = str;
			this.LevelText.text = str;
			
			// Current over maximum HP with thousands separators, for example 12345 and 20000 give
			// "12,345/20,000".
			str = bossData.hp.ToString("#,#0") + "/" + def.hp.ToString("#,#0");
			this.BossHPShd.text = str;
			this.BossHP.text = str;
			
			// The bar is scaled on x by the remaining fraction, so 5000 of 20000 HP gives 0.25.
			this.BossHPBar.transform.localScale = new Vector3((float)bossData.hp/(float)def.hp, 1.0f, 1.0f);
			this.BossIcon.SetQuestIcon(def.questIcon);
			
			// A stamina cost takes precedence. A ticket cost shows only when no stamina is set,
			// and with neither the cost label keeps its previous text.
			if (def.stamina > 0) {
				
				this.Coins.text = def.stamina.ToString();
				this.TicketIcon.SetQuestIcon(0);
				
			} else if (def.ticketID > 0 && def.ticketCount > 0) {
				
				this.Coins.text = def.ticketCount.ToString();
				this.TicketIcon.SetTicketIcon(def.ticketID);
				
			}
			
			this.State.SetActive(this.BossData.hp <= 0);
			this.State1.SetActive(false);
			
			this.StaminaIcon.SetActive(def.stamina > 0);
			
			this.LifeTime = BossData.lifeTime;
			this.RewardButton.SetActive(def.participateGift != null || def.completeGifttList.Count > 0);
			// The string form matches the string StartCoroutine, so a repeated SetInfo restarts
			// the countdown instead of running a second one.
			this.StopCoroutine("valiTime");
			this.StartCoroutine("valiTime");
			
		} else {
			
			// Without a definition the row shows the event ID and dashes, and hides the reward and
			// info buttons.
			this.BossName.text = bossData.eventID.ToString();
			this.Coins.text = "-";
			this.StaminaIcon.SetActive(false);
			this.TicketIcon.SetQuestIcon(0);
			this.BossIcon.SetQuestIcon(0);
			
			string str = "-/-";
			this.BossHPShd.text = str;
			this.BossHP.text = str;
			
			str = "Lv.-";
			this.LevelTextShd.text = str;
			this.LevelText.text = str;
			
			this.RewardButton.SetActive(false);
			this.InfoButton.SetActive(false);
			
		}
		
	}
	
	/// <summary>
	/// Counts LifeTime down by one after each one-second wait. 90000 seconds shows "1 Day". 3725
	/// seconds is 1 hour, 2 minutes and 5 seconds, shown as "01:02:05".
	/// </summary>
	private IEnumerator valiTime() {
		
		while(LifeTime > 0) {
			
			int day = LifeTime/86400;
			
			if ( day > 0 ) {
				
				this.TimeText.text = day + " Day";
				
			} else {
				
				int hour = LifeTime/3600;
				int minute = (LifeTime/60)%60;
				int second = LifeTime%60;
				this.TimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second);
				
			}
			yield return new WaitForSeconds(1.0f);
			
			LifeTime--;
			
		}
		
		this.TimeText.text = "--:--:-";
		
		// Marks the shared data as expired so AttackBossButtonClick refuses the attack. The
		// time-over icon shows only if the boss still has HP.
		if ( this.BossData.lifeTime > 0 ) {
			this.BossData.lifeTime = 0;
		}
		
		this.State1.SetActive(this.BossData.hp > 0);
		
	}
	
	private void AttackBossButtonClick() {
		
		// Messages are looked up at offsets from the start ID given by the UITextMeshClass on this
		// object.
		int id = this.GetComponent<UITextMeshClass>().GetStartID();
		
		// 時間 
		if ( this.BossData.lifeTime == 0 ) {
			
			AS_MessageClass.Show(ST.s(id + 97));
			return;
			
		}
		
		// HP 
		if ( this.BossData.hp <= 0 ) {
			
			AS_MessageClass.Show(ST.s(id + 95));
			return;
			
		}
		
		AS_AirShipWorldBossDefine def = AS_AirShipWorldBossTable.Instance().Find(this.BossData.bossID);
		if ( def != null ) {
			
			// スタミナチャック 
			if ( def.stamina > 0 && AS_GlobalData.Instance.playerData.stamina < def.stamina ) {
				
				AS_MessageClass.ShowSys(2);
				return;
				
			}
			
			if ( def.ticketID > 0 && def.ticketCount > 0 ) {
				
				AS_ItemData ticketData = AS_GlobalData.Instance.GetExGachaTicketData(def.ticketID);
				if (ticketData.count < def.ticketCount) {
					
					AS_MessageClass.ShowSys(912);
					return;
					
				}
				
			}
			
			// AttackBoss runs only if the player accepts this dialog.
			AS_MessageDialogClass.Show(ST.s(id + 98), new Action(this.AttackBoss), null);
			
		} else {
			
			AS_MessageClass.Show("Data error!");
			
		}
		
	}
	
	private void AttackBoss() {
		
		// A new sequence number is drawn once per attack. Retries through
		// ClientAirshipAttackWorldBoss do not draw a new one.
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		
		ClientAirshipAttackWorldBoss();
		
	}
	
	private void ClientAirshipAttackWorldBoss() {
		
		this.StartCoroutine(SendClientAirshipAttackWorldBoss());
		
	}
	
	private IEnumerator SendClientAirshipAttackWorldBoss() {
		
		AS_ClientAirshipAttackWorldBoss command = new AS_ClientAirshipAttackWorldBoss();
		
		command.Execute(BossData.eventID);
		
		// Checks once per frame. On timeout the reconnect dialog gets this resend method and the
		// coroutine ends without hiding the connecting message.
		while (true) {
			
			yield return null;
			
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientAirshipAttackWorldBoss);
				yield break;
			}
			
			if (command.CheckReply()) {
				break;
			}
		}
		AS_ConnectingMsgClass.hide();
		
		// On a bad reply the connecting message is shown again and the same resend path is used.
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new System.Action(this.ClientAirshipAttackWorldBoss));
			yield break;
		}
		
		if (command.result) {
			
			// When damage was dealt, the list screen is closed and the main bar gets the boss ID,
			// the HP before this hit and the damage. Zero damage only shows a message.
			if ( command.Damage > 0 ) {
				
				AS_AirshipWorldBossClass.DestroyUI();
				AS_MainButtonBarClass.instance.AirshipWorldBossAttack(this.BossData.bossID, this.BossData.hp, command.Damage, false);
				
			} else {
				
				
				int id = this.GetComponent<UITextMeshClass>().GetStartID();
				AS_MessageClass.Show(ST.s(id + 99));
				
			}
		} else {
			AS_Log.Error("ClientGetAirshipWorldBoss Fail");
			
			if(!string.IsNullOrEmpty(command.promptMsg)) {
				AS_MessageClass.Show(command.promptMsg);
			}
		}
		
	}
	
	
	/// <summary>
	/// Creates the reward layer if none exists and fills it for this boss.
	/// </summary>
	private void RewardButtonClick() {
		
		AS_AirshipWorldBossRewardClass.CreateUI();
		AS_AirshipWorldBossRewardClass.instance.Show(this.BossData.bossID);
		
	}
	
	private void LogButtonClick() {
		
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		
		ClientAirshipWorldBossLog();
		
	}
	
	private void ClientAirshipWorldBossLog() {
		
		this.StartCoroutine(SendClientAirshipWorldBossLog());
		
	}
	
	private IEnumerator SendClientAirshipWorldBossLog() {
		
		AS_ClientGetAirshipWorldBossLog command = new AS_ClientGetAirshipWorldBossLog();
		
		command.Execute(BossData.eventID, true);
		
		while (true) {
			
			yield return null;
			
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientAirshipWorldBossLog);
				yield break;
			}
			
			if (command.CheckReply()) {
				break;
			}
		}
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new System.Action(this.ClientAirshipWorldBossLog));
			yield break;
		}
		
		// On success the log layer is created and shown for this event, and it reads its data from
		// the global boss list.
		if (command.result) {
			
			AS_AirshipWorldBossLogClass.CreateUI();
			AS_AirshipWorldBossLogClass.instance.Show(this.BossData.eventID);
			
		} else {
			AS_Log.Error("ClientGetAirshipWorldBoss Fail");
			
			if(!string.IsNullOrEmpty(command.promptMsg)) {
				AS_MessageClass.Show(command.promptMsg);
			}
		}
		
		
	}
	
	
}
