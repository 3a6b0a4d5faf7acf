using UnityEngine;
using System;
using System.Collections;

// In-session reset of the daily (weekly-listed) achievements: once the server time passes the end of the
// list's period, fetches the new list and resets the daily achievements, as AS_LoadingClass does at login.
public class AS_AchievementDailyStateClass : MonoBehaviour {

	public static bool HideConnect = true;
	public bool resetComplete;

	public static AS_AchievementDailyStateClass instance;

	static readonly DateTime dateTimeZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	// the running check, or null when the daily list is still current (or daily achievements are off)
	public static AS_AchievementDailyStateClass CheckNResetDaily()
	{
		// Returning the running instance keeps a repeated call from starting a second fetch and
		// reset while one is in progress.
		if (instance != null)
			return instance;

		if (!AS_GlobalData.Instance.dailyAchievementEnabled || AS_AchievementsTable.instance == null)
			return null;

		// This is the current server time in Unix seconds: local UTC shifted back by
		// serverTSOffset seconds, then compared against DailyEndTime.
		double now = (DateTime.UtcNow - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset) - dateTimeZero).TotalSeconds;
		if (now < AS_AchievementsTable.instance.DailyEndTime)
			return null;

		GameObject obj = new GameObject();
		obj.name = "achievement daily state";
		instance = obj.AddComponent<AS_AchievementDailyStateClass>();
		instance.resetComplete = false;
		AS_Client.NewSeqNo();
		instance.ClientGetAchievementDaily();
		return instance;
	}

	public static void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	/// <summary>
	/// Clears the static only when it still points at this object, so a newer instance is not
	/// forgotten.
	/// </summary>
	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void ClientGetAchievementDaily()
	{
		AS_ConnectingMsgClass.Show();
		StartCoroutine(SendClientGetAchievementDaily());
	}

	IEnumerator SendClientGetAchievementDaily()
	{
		AS_ClientGetAchievementDailyList command = new AS_ClientGetAchievementDailyList();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAchievementDaily);
				yield break;
			}
		} while (!command.CheckReply());

		if (command.ParseError())
		{
			AS_Log.Error("SendClientGetAchievementDaily: Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAchievementDaily);
			yield break;
		}

		// A failed list fetch is only logged; the reset still runs.
		if (!command.result)
			AS_Log.Error("SendClientGetAchievementDaily Fail");
		ClientResetDailyAchievement();
	}

	void ClientResetDailyAchievement()
	{
		StartCoroutine(SendClientResetDailyAchievement());
	}

	IEnumerator SendClientResetDailyAchievement()
	{
		AS_ClientResetDailyAchievement command = new AS_ClientResetDailyAchievement();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientResetDailyAchievement);
				yield break;
			}
		} while (!command.CheckReply());

		if (command.ParseError())
		{
			AS_Log.Error("SendClientResetDailyAchievement: Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientResetDailyAchievement);
			yield break;
		}

		// When HideConnect is false the connecting message stays up after the reset.
		if (HideConnect)
			AS_ConnectingMsgClass.hide();
		// Set only after the reset reply parses; timeouts and parse errors retry through
		// ReConnecting and leave it false.
		resetComplete = true;
	}
}
