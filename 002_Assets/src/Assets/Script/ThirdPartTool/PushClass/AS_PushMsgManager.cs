/*
 * Connects the UTNotifications plugin to the game server through one component that lasts across
 * scenes. The Instance getter finds or creates that component, and Awake destroys any extra copy.
 * Start subscribes to the plugin's registration, click and receive events. Initialize starts the
 * plugin once, clears the badge, schedules the reminder notifications and turns notifications on.
 * When the plugin reports a registration id, the id is stored with a provider id picked by
 * platform and sent through AS_ClientSetPushToken, polling once per frame and starting over on
 * timeout or an unreadable reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmoothMoves;

public class AS_PushMsgManager : MonoBehaviour
{
	/// <summary>
	/// Provider codes sent to the server; _SendRegistrationId sets providerID to GOOGLE_PUSH on
	/// Android and IPHONE_PUSH on every other platform.
	/// </summary>
	protected const int GOOGLE_PUSH				= 1;
	protected const int IPHONE_PUSH				= 2;
	protected const int AMAZON_PUSH				= 3;
	
	/// <summary>
	/// Notification ids passed to the plugin; the five scheduled reminders each get their own id.
	/// </summary>
	protected const int LocalNotificationId = 1;
    protected const int ScheduledNotificationId = 2;
    protected const int RepeatingNotificationId = 3;
    protected const int PushNotificationId = 4;

    /// <summary>
    /// Emptied by CancelAll and HideAll.
    /// </summary>
    protected List<UTNotifications.ReceivedNotification> m_receivedNotifications = new List<UTNotifications.ReceivedNotification>();
    /// <summary>
    /// Set only after the plugin reports a successful start, so later calls to Initialize return
    /// early.
    /// </summary>
    public bool initOK = false;

    /// <summary>
    /// These three fields are written by _SendRegistrationId and read by SendClientRegisterToken,
    /// so every retry sends the same values.
    /// </summary>
    public string providerName;
    public int providerID = 0;
    public string registrationId;

        protected const int RepeatingNotificationId2 = 5;
    protected const int RepeatingNotificationId4 = 6;
    protected const int RepeatingNotificationId7 = 7;
    protected const int RepeatingNotificationId30 = 8;

    private UTNotifications.ReceivedNotification m_clickedNotification ;
	
	static AS_PushMsgManager instance;
	public static AS_PushMsgManager Instance
	{
		get
		{
			// A component already in the scene is reused; if there is none, a new GameObject is
			// created and given one, and its Awake then takes it as the instance.
			if( instance == null )
			{
				instance = (AS_PushMsgManager)GameObject.FindObjectOfType(typeof(AS_PushMsgManager));
				if( instance == null )
				{
					GameObject container = new GameObject();
					container.name = "AS_PushMsgManager";
					instance = (AS_PushMsgManager)container.AddComponent( typeof(AS_PushMsgManager) );
				}
			}
			return instance;
		}
	}
	
	void Awake()
	{
		// A second copy, for example one in a scene that is loaded again, removes its whole
		// GameObject, so the first instance stays the only one.
		if ( (instance != null) && (instance != this) )
        {
			Destroy( this.gameObject );
			return;
		}
		else
        {
			DontDestroyOnLoad( this.gameObject );
			instance = this;
		}
	}
	
	void Start()
	{
        AS_Log.Warning("AS_PushMsgManager.Start");
            UTNotifications.Manager.Instance.OnSendRegistrationId += SendRegistrationId;
            UTNotifications.Manager.Instance.OnNotificationClicked += OnNotificationClicked;
            UTNotifications.Manager.Instance.OnNotificationsReceived += OnNotificationsReceived;
    }

    public void Initialize()
    {
        if(initOK == true) {
            AS_Log.Warning("AS_PushMsgManager::Initialize: Aready init, return");
            return;
        }
            AS_Log.Warning("AS_PushMsgManager::Initialize");
        bool initialized;

            // The result decides whether the badge is reset and the reminders are scheduled, so a
            // failed start does both again on the next call.
            initialized = UTNotifications.Manager.Instance.Initialize(true, 0, false);
        Debug.Log("UTNotifications Initialize: " + initialized);
        if (initialized)
        {
                initOK = true;
                UTNotifications.Manager.Instance.SetBadge(0);
                    CreateScheduledNotifications();
            SetNotificationsEnabled(true);
        }
    }
	protected void CreateScheduledNotifications()
        {
            // Create our scheduled notification one day from now
            DateTime d = DateTime.Now;
            // Both times use local time. Called at 09:00 on day D, this gives one-off reminders at
            // 18:00 on D+1, D+2 and D+4, a weekly one from 12:00 on D+7, and a two-weekly one from
            // 18:00 on D+30.
            DateTime dayStart = new DateTime(d.Year, d.Month, d.Day, 12, 0, 0);
            DateTime dayEnd = new DateTime(d.Year, d.Month, d.Day, 18, 0, 0);
            Dictionary<string, string> extra = new Dictionary<string, string>();
            extra.Add("user", "data");
            // The same extra dictionary object is passed to all five schedule calls.
            UTNotifications.Manager.Instance.ScheduleNotification(dayEnd.AddDays(1), string.Empty, ST.sys(981),
                RepeatingNotificationId, extra, "astral_stairways");

            UTNotifications.Manager.Instance.ScheduleNotification(dayEnd.AddDays(2), string.Empty, ST.sys(981),
                RepeatingNotificationId2, extra, "astral_stairways");

            UTNotifications.Manager.Instance.ScheduleNotification(dayEnd.AddDays(4), string.Empty, ST.sys(981),
                RepeatingNotificationId4, extra, "astral_stairways");

            UTNotifications.Manager.Instance.ScheduleNotificationRepeating(dayStart.AddDays(7), UTNotifications.TimeUtils.WeeksToSeconds(1),
                string.Empty, ST.sys(982), RepeatingNotificationId7, extra, "astral_stairways");

            UTNotifications.Manager.Instance.ScheduleNotificationRepeating(dayEnd.AddDays(30), UTNotifications.TimeUtils.WeeksToSeconds(2),
                string.Empty, ST.sys(983), RepeatingNotificationId30, extra, "astral_stairways");
        }
	public void CancelAll()
	{
		// Plugin errors are logged and not thrown again; if one is thrown, the list is not
		// cleared.
		try
		{
			UTNotifications.Manager.Instance.CancelAllNotifications();
			UTNotifications.Manager.Instance.SetBadge(0);
			m_receivedNotifications.Clear();
		}
		catch (Exception e)
		{
			AS_Log.Error("error Push msg : " + e);
		}
	}

        public void SetNotificationsEnabled(bool enabled)
        {
            try
            {
                UTNotifications.Manager.Instance.SetNotificationsEnabled(enabled);
            }
            catch (Exception e)
            {
                AS_Log.Error("error Push msg : " + e);
            }
        }
        public void HideNotification(int id)
        {
            try
            {
                UTNotifications.Manager.Instance.HideNotification(id);
            }
            catch (Exception e)
            {
                AS_Log.Error("error Push msg : " + e);
            }
        }
	public void HideAll()
	{
		try
		{
			UTNotifications.Manager.Instance.HideAllNotifications();
			m_receivedNotifications.Clear();
		}
		catch (Exception e)
		{
			AS_Log.Error("error Push msg : " + e);
		}
	}

        /// <summary>
        /// Called by the plugin's registration event, which Start subscribes to.
        /// </summary>
        protected void SendRegistrationId(string providerName, string registrationId)
        {

            Debug.LogWarning("SendRegistrationId: providerName: " + providerName + ", registrationId: " + registrationId);
            try
            {
                StartCoroutine(_SendRegistrationId(providerName, registrationId));
            }
            catch (Exception e)
            {
                AS_Log.Error("error Push msg : " + e);
            }
        }
        protected IEnumerator _SendRegistrationId(string _providerName, string _registrationId)
        {
                // Only the platform picks the provider code; the provider name from the plugin is
                // stored as it is.
                if(Application.platform == RuntimePlatform.Android) {
                    providerID = GOOGLE_PUSH;
                } else {
                    providerID = IPHONE_PUSH;
                }
                providerName = _providerName;
                registrationId = _registrationId;
                AS_Log.Warning("_SendRegistrationId: providerName: " + _providerName 
                               + ", providerID: " + providerID
                               + ", registrationId: " + registrationId);

			AS_Client.NewSeqNo();
			try
			{
				// The server request runs in its own coroutine, so this coroutine ends right after
				// starting it.
				ClientRegisterToken();
			}
			catch (Exception e)
			{
				AS_Log.Error("error Push msg : " + e);
			}
                yield break;
        }

            protected void OnNotificationClicked(UTNotifications.ReceivedNotification notification)
            {
                // The clicked notification is stored and replaces the one before it.
                m_clickedNotification = notification;

            }

            protected void OnNotificationsReceived(IList<UTNotifications.ReceivedNotification> receivedNotifications)
            {
                // Received notifications are only logged here and are not added to
                // m_receivedNotifications.
                foreach (UTNotifications.ReceivedNotification n in receivedNotifications)
                {
                        AS_Log.Warning("OnNotificationsReceived: title:" + n.title );
                        AS_Log.Warning("OnNotificationsReceived: text:" + n.text );
                }
            }


        /// <summary>
        /// Client Register Token
        /// </summary>
        public void ClientRegisterToken()
        {
            StartCoroutine(SendClientRegisterToken());
        }
        /// <summary>
        /// Checks for a reply once per frame. On timeout, ClientRegisterToken is handed to
        /// ReConnecting, so the whole request can be sent again. A reply that cannot be parsed
        /// shows the connecting message and retries the same way. A refused registration shows the
        /// server's promptMsg in a dialog.
        /// </summary>
        IEnumerator SendClientRegisterToken()
        {
            AS_ClientSetPushToken command = new AS_ClientSetPushToken();
            command.Execute(providerName, providerID, registrationId);

            // The timeout check runs before CheckReply, so a reply that arrives in the same frame
            // as the timeout is not used.
            do
            {
                yield return null;
                if (command.IsTimeout())
                {
                    AS_ConnectingMsgClass.ReConnecting(ClientRegisterToken);
                    yield break;
                }
            } while (!command.CheckReply());
            if (command.ParseError())
            {
                AS_Log.Error("Parse Reply Fail");
                AS_ConnectingMsgClass.Show();
                AS_ConnectingMsgClass.ReConnecting(ClientRegisterToken);
                yield break;
            }
            else if (command.result) AS_Log.Error("Register OK");
            else
            {
                AS_Log.Error("Register Fail");
                AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
            }
        }








        /// <summary>
        /// Only writes a log line.
        /// </summary>
        public void DebugUpdate()
        {
            AS_Log.Warning("Push...");
        }
}
