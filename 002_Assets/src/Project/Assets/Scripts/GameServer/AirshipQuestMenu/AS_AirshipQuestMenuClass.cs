/*
 * Runs the airship quest menu as a single on-screen instance. CreateUI builds the menu hidden from
 * a prefab, Show reveals it, and DestroyUI removes it and clears the static reference. When the
 * menu starts, it loads a localized sprite collection and sets the button labels from it. The Main
 * and Daily buttons swap the menu for the quest list. The raid boss button sends a server request,
 * polls every frame for the reply and opens the world boss screen only on success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipQuestMenuClass : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake and cleared by DestroyUI; callers read it right after CreateUI.
	/// </summary>
	public static AS_AirshipQuestMenuClass instance;

	public tk2dTextMesh WorldBossTime;
	public tk2dTextMesh EventTime;

	tk2dSpriteCollectionData CollectionData;
	
	void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}
	
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load (this.gameObject, AS_Define.GetLocalizationPath() + "/UI/AirshipQuestTextSpriteCollection", false);
		
		// Waits one frame per check until the bundle loader reports that it has finished.
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		
		// The loader is reset once its data has been copied; if the data is null, the labels keep
		// whatever sprites the prefab already has.
		loader.Reset();
		
		if (CollectionData != null) 
		{ 
			AS_EditorSetSprite.SetSprite(this.gameObject, "MainButton/ButtonGraphic/Text", CollectionData, "airship_mainstory");
			AS_EditorSetSprite.SetSprite(this.gameObject, "DailyButton/ButtonGraphic/Text", CollectionData, "airship_daily");
			AS_EditorSetSprite.SetSprite(this.gameObject, "RaidBossButton/ButtonGraphic/Text", CollectionData, "airship_raid");
		}
	}

	public static void CreateUI() 
	{
		if (instance == null) 
		{
			var go = Resources.Load("UIPrefabs/AirshipQuestMenuLayer", typeof(GameObject)) as GameObject;
			var go2 = Instantiate(go) as GameObject;
			// GameObject.Find only returns active objects, so this anchor must exist and be active
			// when CreateUI runs.
			go2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Setting a parent keeps the world position, so the prefab's local offset is copied
			// back to place the menu relative to the anchor.
			go2.transform.localPosition = go.transform.localPosition;
			// Stays hidden until Show activates it.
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
	
	public void Show() 
	{
		gameObject.SetActive(true);
		gameObject.GetComponent<UIFadeInOut>().MoveEffect(1000, 0);
	}

	void CloseButtonClick()
	{
		DestroyUI ();
	}

	void MainButtonClick()
	{
		// The menu is destroyed before the list opens; the Main and Daily handlers differ only in
		// the first argument passed to Show, 0 or 1.
		DestroyUI ();
		AS_AirshipQuestListClass.CreateUI ();
		AS_AirshipQuestListClass.instance.Show (0, true);
	}

	void DailyButtonClick()
	{
		DestroyUI ();
		AS_AirshipQuestListClass.CreateUI ();
		AS_AirshipQuestListClass.instance.Show (1, true);
	}

	void RaidBossButtonClick() 
	{
		// Takes a new sequence number and shows the connecting message before the request is sent.
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientGetAirshipWorldBoss();
	}

	void ClientGetAirshipWorldBoss()
	{
		StartCoroutine(SendClientGetAirshipWorldBoss());
	}

	IEnumerator SendClientGetAirshipWorldBoss()
	{
		AS_ClientGetAirshipWorldBoss command = new AS_ClientGetAirshipWorldBoss();
		command.Execute();
		
		// The do-while yields a frame before the first reply check. On timeout, the reconnect
		// action calls ClientGetAirshipWorldBoss again, which starts a fresh coroutine with a new
		// command.
		do
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(delegate{ ClientGetAirshipWorldBoss(); }, null);
				yield break;
			}
		} 
		while (!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		// A reply that fails to parse is retried the same way, with the connecting message shown
		// again.
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAirshipWorldBoss);
			yield break;
		}
		
		// On success the world boss screen is opened before the menu is destroyed; on failure the
		// menu stays open and the server's prompt is shown if one is given.
		if (command.result)
		{
			AS_AirshipWorldBossClass.CreateUI();
			AS_AirshipWorldBossClass.instance.Show();
			
			AS_AirshipQuestMenuClass.DestroyUI();
		}
		else
		{
			AS_Log.Error("ClientGetAirshipWorldBoss Fail");
			if(!string.IsNullOrEmpty(command.promptMsg))
			{
				AS_MessageClass.Show(command.promptMsg);
			}
		}
	}
}
