// Stand-in for UTNotifications (namespace UTNotifications), a device notification service: a plain stand-in with the
// members the scripts call. Nothing reaches a device: local notifications are recorded in Manager.Instance.Scheduled
// (with their trigger time and repeat interval), the badge and the enabled switch are held. The push service plays the
// device: once initialized, it hands the scripts this device's registration id (OnSendRegistrationId) on the next frame,
// with the push provider of the platform the engine reports (GooglePlay on Android, else APNS); the id is made at its
// first use and kept in the device's storage (persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using PluginStandIns;
using UnityEngine;

namespace UTNotifications
{
	/// <summary>A notification the device delivered (none ever is, here).</summary>
	public class ReceivedNotification
	{
		public string title = "";
		public string text = "";
	}

	/// <summary>A local notification as scheduled: what it says and when it fires (repeating every IntervalSeconds if > 0).</summary>
	public class ScheduledNotification
	{
		public DateTime TriggerTime;
		public int IntervalSeconds;
		public string Title, Text, Profile;
		public int Id;
		public IDictionary<string, string> UserData;
	}

	public static class TimeUtils
	{
		public static int WeeksToSeconds(int weeks) { return weeks * 7 * 24 * 60 * 60; }
	}

	public class Manager
	{
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
		public delegate void OnNotificationClickedHandler(ReceivedNotification notification);
		public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

		static Manager instance;
		static Manager() { Engine.ResetHooks.Add(() => instance = null); }
		public static Manager Instance { get { return instance ?? (instance = new Manager()); } }

		public event OnSendRegistrationIdHandler OnSendRegistrationId;
		public event OnNotificationClickedHandler OnNotificationClicked;
		public event OnNotificationsReceivedHandler OnNotificationsReceived;

		/// <summary>The local notifications scheduled and not cancelled, in the order they were scheduled.</summary>
		public readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();
		public bool Initialized { get; private set; }
		public bool NotificationsEnabled { get; private set; } = true;
		public int Badge { get; private set; }

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			Initialized = true;
			PluginLoop.Add(dt => { if (OnSendRegistrationId != null) OnSendRegistrationId(Application.platform == RuntimePlatform.Android ? "GooglePlay" : "APNS", RegistrationId()); return false; });
			return true;
		}

		/// <summary>This device's push registration id: made once, then kept.</summary>
		static string RegistrationId()
		{
			string file = Path.Combine(Application.persistentDataPath, "UTNotificationsRegistrationId.txt");
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			return File.ReadAllText(file);
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
		{
			ScheduleNotificationRepeating(triggerDateTime, 0, title, text, id, userData, notificationProfile);
		}

		public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
		{
			Scheduled.RemoveAll(n => n.Id == id);
			Scheduled.Add(new ScheduledNotification { TriggerTime = firstTriggerDateTime, IntervalSeconds = intervalSeconds, Title = title, Text = text, Id = id, UserData = userData, Profile = notificationProfile });
		}

		public void CancelAllNotifications() { Scheduled.Clear(); }
		public void HideNotification(int id) { }
		public void HideAllNotifications() { }
		public void SetBadge(int badgeNumber) { Badge = badgeNumber; }
		public void SetNotificationsEnabled(bool enabled) { NotificationsEnabled = enabled; }
	}
}
