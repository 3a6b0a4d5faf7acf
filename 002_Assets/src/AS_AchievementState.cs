/*
 * Reports achievement progress to the server through a lazily created singleton on its own
 * GameObject. Either SetAchievement overload creates the singleton if needed, resets the retry
 * count and starts ClientAchievementState, which clears loaded and failed and runs the send
 * coroutine. The coroutine drops weekly, daily and bingo entries when those features are off,
 * sends the rest and polls for the reply. On success it shows one completion dialog or collects
 * completion texts into completeMsg. Callers poll loaded, then failed, to learn the outcome.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_AchievementState : MonoBehaviour {
	
	/// <summary>
	/// When this is false, the coroutine never hides the connecting message itself.
	/// </summary>
	public static bool HideConnect = true;
	public bool loaded;
	public bool failed;
	public bool showMsg;
	/// <summary>
	/// Counts parse failures since the last SetAchievement, and the third one stops retrying.
	/// </summary>
	public int retryCount;
	public List<AS_AchievementDefine> newAchievement;
	
	public List<string> completeMsg;
	
	public static AS_AchievementState instance;
	
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject obj = new GameObject();
			obj.name = "achievement state";
			
			instance = obj.AddComponent<AS_AchievementState>();
			
			obj.SetActive(true);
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
	
	public static void SetAchievement (List<AS_AchievementDefine> list, bool msg = false)
	{
		if (instance == null)
			CreateUI();

		AS_Client.NewSeqNo();
		instance.showMsg = msg;
		instance.retryCount = 0;
		// The list is stored by reference, not copied, so the filtering in the coroutine also
		// removes entries from the caller's list.
		instance.newAchievement = list;
		instance.completeMsg = new List<string>();
		instance.ClientAchievementState();

	}
	
	public static void SetAchievement (List<AS_AchievementDefine> list, List<string> completeMsg)
	{
		if (instance == null)
			CreateUI();

		AS_Client.NewSeqNo();
		instance.showMsg = false;
		instance.retryCount = 0;
		instance.newAchievement = list;
		// Completion texts are appended to the caller's own list, so the caller can read them
		// there once loaded is true.
		instance.completeMsg = completeMsg;
		instance.ClientAchievementState();
	}
	
	public void ClientAchievementState ()
	{
		loaded = false;
		failed = false;
		AS_ConnectingMsgClass.Show();
		StartCoroutine(SendClientAchievementState());
	}
	
	private IEnumerator SendClientAchievementState ()
	{
		// remove weekly and daily achievements when they are disabled in the global settings
		// remove bingo achievements when bingo is disabled
		if (AS_GlobalData.Instance.dailyAchievementEnabled == false)
		{
			// Walks backwards so removals don't shift entries still to be visited. Only entries
			// whose week is -1 are kept.
			for (int i = newAchievement.Count-1; i >= 0; i--)
			{
				if (newAchievement[i].week != -1)
				{
					newAchievement.Remove(newAchievement[i]);
				}
			}
		}
		
		if (AS_GlobalData.Instance.TicTacToeEnabled == false)
		{
			for (int i = newAchievement.Count-1; i >= 0; i--)
			{
				if (newAchievement[i].bingo == true)
				{
					newAchievement.Remove(newAchievement[i]);
				}
			}
		}
		
		// Having nothing left to send counts as success: loaded is set and failed stays false.
		if (newAchievement.Count == 0)
		{
			if (HideConnect)
				AS_ConnectingMsgClass.hide();
			
			loaded = true;
			yield break;
		}
		
		AS_ClientSetAchievement command = new AS_ClientSetAchievement();
		command.Execute(newAchievement);
		
		// wait for a reply
		while (true)
		{
			yield return null;
			if (command.IsTimeout()) {
				// A timeout retries through ClientAchievementState without raising retryCount, so
				// only parse failures count toward the limit.
				AS_ConnectingMsgClass.ReConnecting(ClientAchievementState);
				yield break;
			}
			if (command.CheckReply())
				break;
		}
		
		if (HideConnect)
			AS_ConnectingMsgClass.hide();
		
		// check reply message
		if (command.ParseError())
		{
			// Counts 1 and 2 retry; count 3 ends the state as both loaded and failed.
			retryCount++;
			if (retryCount >= 3)
			{
				AS_Log.Error("Achievement retry limit");
				failed = true;
				loaded = true;
				yield break;
			}
			
			AS_Log.Error("SendClientAchievementState: Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientAchievementState);
			yield break;
		}
		
		if (command.result)
		{
			// The server's list replaces the sent one, and the completion checks below use it.
			newAchievement = command.achievementList;
			if (newAchievement != null)
			{
				if (showMsg)
				{
					AS_AchievementDefine ach = null;
					// Searches from the end and shows at most one dialog, for the first completed
					// entry found. A completed entry with empty text still ends the search,
					// without a dialog.
					for (int i = newAchievement.Count-1; i >= 0; i--)
					{
						ach = AS_AchievementsCheck.GetComplete(newAchievement[i].id, newAchievement[i].version);
						if (ach != null)
						{
							if (!string.IsNullOrEmpty(ach.text))
							{
								AS_MessageDialogClass.Show(ST.sys(1251)+"\n"+ach.text, null, null, true);
							}
							break;
						}
					}
				} else {
					// Each completed entry adds one line, preferring its subject over its text,
					// and entries with neither add nothing.
					if (completeMsg != null)
					{
						
						AS_AchievementDefine ach = null;
						for (int i = 0; i < newAchievement.Count; i++)
						{
							ach = AS_AchievementsCheck.GetComplete(newAchievement[i].id, newAchievement[i].version);
							if (ach != null)
							{
								if (!string.IsNullOrEmpty(ach.subject))
									completeMsg.Add(ach.subject);
								else if (!string.IsNullOrEmpty(ach.text))
									completeMsg.Add(ach.text);
							}
						}
					}
				}
			}
			
		} else {
			// A failed reply still ends with loaded set to true, which happens after this branch.
			failed = true;
			
			// display a message to the player only
			if (string.IsNullOrEmpty(command.promptMsg))
				AS_MessageClass.Show("## Achievemnt update fail!");
			else
				AS_MessageClass.Show(command.promptMsg);
			
			AS_Log.Error("ERROR: SendClientAchievementState: promptMsg: "+command.promptMsg);
			// newAchievement still holds the sent list here, because it is replaced only on
			// success.
			foreach (AS_AchievementDefine ad in newAchievement)
				AS_Log.Error("Achievement sent: id:"+ad.id +", v:"+ad.version +", c:"+ad.curCount);
			foreach (string str in command.FailList)
				AS_Log.Error("Failed Achievement: "+str);
		}
		// Reached on success or on a server-reported failure. A timeout or a retried parse error
		// leaves loaded false until a later attempt finishes.
		loaded = true;
	}
}
