// The scene registry: each scene's root objects and the components on them, as the scene files hold them.
// Everything else a scene holds is a blank placeholder (see stubs/UnityEngine/Engine.cs).
using System;
using System.Linq;
using UnityEngine;

public static class Scenes
{
	/// <summary>The first scene (build index 0); its name never appears in the scripts.</summary>
	public const string First = "AS_LogoScene";

	public static void Register(Settings settings)
	{
		// the splash logo, with the persistent "Data" root
		Engine.RegisterScene(First, () => { Data(settings); Engine.Root("Logo", typeof(AS_LogoClass)); });
		// title: tap to start (the "RescueCode" object holds the rescue-code dialog)
		Engine.RegisterScene("AS_TitleScene", () => { Data(settings); Engine.Root("Title", Types("AS_TitleClass", "AS_TitleBGClass")); Engine.Root("RescueCode", Types("AS_RescueCodeClass")); });
		// new player: the tutorial download (patch list and the tutorial's files), then the new game
		Engine.RegisterScene("AS_DownPatchTutorialScene", () => Engine.Root("DownLoadPatchTutorial", typeof(AS_DownLoadPatchTutorialClass)));
		// loading / enter game, with the tips
		Engine.RegisterScene("AS_LoadingScene", () => { Data(settings); Engine.Root("Loading", Types("AS_LoadingClass")); Engine.Root("TipsLayer", typeof(AS_TipsClass)); });
		// home: the top bar figures, the menu bar, the scrolling text
		Engine.RegisterScene("AS_HomeScene", () => { Data(settings); Engine.Root("Home", Types("AS_HomeMainClass")); Engine.Root("MainButtonBar", Types("AS_MainButtonBarClass")); Engine.Root("Marquee", typeof(AS_Marquee)); });

		Resources.RegisterPrefab("UIPrefabs/MessageConnect", typeof(AS_ConnectingMsgClass));	// the "connecting" layer of a request
		// home's screens, each a layer prefab its class instantiates in CreateUI (a class not in the build yet is left off)
		Resources.RegisterPrefab("UIPrefabs/MainInfoLayer", Types("AS_MainInfoClass"));	// home panel: leader art, the pop-up schedule
		Resources.RegisterPrefab("UIPrefabs/ShortCutLayer", Types("AS_ShortCutClass"));	// side icons with badges
		Resources.RegisterPrefab("UIPrefabs/BannerLayer", Types("AS_BannerClass"));	// banners
		Resources.RegisterPrefab("UIPrefabs/NoticeLayer", Types("AS_NoticeMainClass"));	// notices
		Resources.RegisterPrefab("UIPrefabs/LoginBonusLayer", typeof(AS_LoginBonusClass));	// daily login bonus
		Resources.RegisterPrefab("UIPrefabs/WelcomeBackBonusLayer", typeof(AS_WelcomeBackBonusClass));	// welcome-back bonus
		Resources.RegisterPrefab("UIPrefabs/VIPServiceLayer", Types("AS_VIPServiceClass"));	// VIP service
		Resources.RegisterPrefab("UIPrefabs/VIPBonusLayer", typeof(AS_VIPLoginBonusClass));	// VIP login bonus list
		Resources.RegisterPrefab("UIPrefabs/AgeConfirmLayer", typeof(AS_AgeConfirmClass));	// age bracket before purchases
		Resources.RegisterPrefab("UIPrefabs/AudioOptionLayer", Types("AS_AudioOptionLayer"));	// sound volumes
		Resources.RegisterPrefab("UIPrefabs/ItemCodeLayer", Types("AS_ItemCodeClass"));	// gift code
		Resources.RegisterPrefab("UIPrefabs/PlayerInfoLayer", Types("AS_PlayerInfoClass"));	// profile: rename, titles, share
		Resources.RegisterPrefab("UIPrefabs/OtherInfoLayer", Types("AS_OtherInfoClas"));	// "other" menu
		Resources.RegisterPrefab("UIPrefabs/StaffLayer", typeof(AS_StaffClass));	// staff credits
		Resources.RegisterPrefab("UIPrefabs/RegulationLayer", typeof(AS_RegulationClass));	// regulation dialog
		Resources.RegisterPrefab("UIPrefabs/ReportDialogLayer", typeof(AS_ReportDialogClass));	// report dialogs
		Resources.RegisterPrefab("UIPrefabs/ReportDialog2Layer", typeof(AS_ReportDialog2Class));
	}

	/// <summary>The persistent "Data" root that the first scenes hold (a later copy destroys itself; built here only
	/// when none is alive, as a start from any scene finds it): the global data with the server addresses of the
	/// settings, the project setting (English: only English data ships) and the tables read through their Awake-set
	/// instance.</summary>
	static void Data(Settings settings)
	{
		if (UnityEngine.Object.FindObjectOfType(typeof(AS_DataGroupPresistantClass)) != null) return;
		GameObject data = Engine.Root("Data", typeof(AS_DataGroupPresistantClass));
		AS_GlobalData global = Child(data, "GlobalData", typeof(AS_GlobalData)).GetComponent<AS_GlobalData>();
		global.serverPath = settings.Server.TrimEnd('/');
		global.eventDataPath = settings.EventData.TrimEnd('/');
		global.patchPath = settings.Patch.TrimEnd('/');
		AS_ProjectSetting project = Child(data, "ProjectSetting", typeof(AS_ProjectSetting)).GetComponent<AS_ProjectSetting>();
		project.buildLocalization = AS_Localization.English;
		project.server = AS_ServerType.ProductionServer;
		// the language the player chose (title: Language...), else the build's, as the texts' loaders read it
		if (!PlayerPrefs.HasKey("Localization")) PlayerPrefs.SetInt("Localization", (int)project.buildLocalization);
		project.localization = (AS_Localization)PlayerPrefs.GetInt("Localization");
		foreach (Type t in new[] { typeof(AS_SyncRateTable), typeof(AS_EvolveTable), typeof(AS_CharacterExpTable), typeof(AS_FormulaPara),
			typeof(AS_ItemDataDefine), typeof(AS_SkillTerrainExchangeTable), typeof(AS_ShopDefine), typeof(AS_BannerTable),
			typeof(AS_GachaBannerDefine), typeof(AS_ShopBannerDefine), typeof(AS_StaffTable), typeof(AS_RegulationTable) })
			Child(data, t.Name, t);
	}

	static GameObject Child(GameObject parent, string name, Type component)
	{
		GameObject go = Engine.Root(name, component);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>The game's classes of these names that are in the build (a class whose file does not compile yet
	/// is left off its object until it does).</summary>
	static Type[] Types(params string[] names)
	{
		return names.Select(n => typeof(AS_GlobalData).Assembly.GetType(n)).Where(t => t != null).ToArray();
	}
}
