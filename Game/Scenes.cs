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
		// characters (home menu): the lists' bottom bar and sort menu, the screens and their effects (a class whose file does not build yet is left off)
		Resources.RegisterPrefab("UIPrefabs/CharListBottomBar", Types("AS_CharSelectConfirm"));
		Resources.RegisterPrefab("UIPrefabs/SortLayer", Types("AS_SortMenuClass", "AS_BackButtonClass"));
		Resources.RegisterPrefab("UIPrefabs/CharStatusLayer", Types("AS_CharStatusClass"));
		Resources.RegisterPrefab("UIPrefabs/CharUpgradeLayer", Types("AS_CharUpgradeMainClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEffectUpgradeLayer", Types("AS_CharEffectUpgradeClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEvolveLayer", Types("AS_CharEvolveClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEffectEvolveLayer", Types("AS_CharEffectEvolveClass"));
		Resources.RegisterPrefab("UIPrefabs/CharSellDialog", Types("AS_CharSellDialogClass"));
		Resources.RegisterPrefab("UIPrefabs/CharTerrainSkillLayer", Types("AS_CharTerrainSkillClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEffectTnSkillLayer", Types("AS_CharEffectTnSkillClass"));
		Resources.RegisterPrefab("UIPrefabs/PartyEditLayer", Types("AS_PartyEditClass"));
		Resources.RegisterPrefab("UIPrefabs/ClientSendPartyChange", Types("AS_PartyChangeClass"));
		Resources.RegisterPrefab("UIPrefabs/HeartItemLayer", Types("AS_CharHeartItemClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEquipLayer", Types("MS_CharEquipClass"));
		// events and items (home menu and shortcut screens): achievements, bingo card, gift exchange old and new, point event, raid boss
		Resources.RegisterPrefab("UIPrefabs/AchievementsLayer", Types("AS_AchievementsClass"));
		Resources.RegisterPrefab("UIPrefabs/AchievementResultLayer", Types("AS_AchievementResultClass"));
		Resources.RegisterPrefab("UIPrefabs/TicTacToaLayer", Types("AS_TicTacToaClass"));
		Resources.RegisterPrefab("UIPrefabs/GiftExchangeListLayer", Types("AS_GiftExchangeClass"));
		Resources.RegisterPrefab("UIPrefabs/GiftExchange2Layer", Types("MS_GiftExchangeMainClass"));
		Resources.RegisterPrefab("UIPrefabs/PointEventMainLayer", Types("AS_PointEventMainClass"));
		Resources.RegisterPrefab("UIPrefabs/RaidBossMainLayer", Types("AS_RaidBossMainClass"));
		Resources.RegisterPrefab("UIPrefabs/RaidBossInfoLayer", Types("AS_RaidBossUIInfoClass"));
		Resources.RegisterPrefab("UIPrefabs/RaidBossRewardLayer", Types("AS_RaidBossRewardClass"));
		// after a battle: point event result, raid boss result, raid found, share with friends
		Resources.RegisterPrefab("UIPrefabs/PointEventResult", Types("AS_PointEventResultClass"));
		Resources.RegisterPrefab("UIPrefabs/RaidBossResult", Types("AS_RaidBossResultClass"));
		Resources.RegisterPrefab("UIPrefabs/RaidBossRaid", Types("AS_RaidBossRaidClass"));
		Resources.RegisterPrefab("UIPrefabs/RaidBossShareListLayer", Types("AS_RaidBossShareListClass"));
		// item list and item edit, weapons, smelting, explore, alchemy hub
		Resources.RegisterPrefab("UIPrefabs/ItemListLayer", Types("AS_ItemListClass"));
		Resources.RegisterPrefab("UIPrefabs/ItemEditLayer", Types("AS_ItemEditClass"));
		Resources.RegisterPrefab("UIPrefabs/EventItemEditorLayer", Types("AS_EventItemEditor"));
		Resources.RegisterPrefab("UIPrefabs/WeaponMenuLayer", Types("AS_WeaponMenuClass"));
		Resources.RegisterPrefab("UIPrefabs/WeaponListLayer", Types("MS_WeaponListClass"));
		Resources.RegisterPrefab("UIPrefabs/WeaponInfoLayer", Types("MS_WeaponInfoClass"));
		Resources.RegisterPrefab("UIPrefabs/SmeltingLayer", Types("MS_SmeltingClass"));
		Resources.RegisterPrefab("UIPrefabs/SmeltingItemListLayer", Types("MS_SmeltingItemListClass"));
		Resources.RegisterPrefab("UIPrefabs/Explore2Layer", Types("MS_Explore2Class"));
		Resources.RegisterPrefab("UIPrefabs/Explore2DetailLayer", Types("MS_Explore2DetailClass"));
		Resources.RegisterPrefab("UIPrefabs/Explore2CharListLayer", Types("MS_Explore2CharListClass"));
		Resources.RegisterPrefab("UIPrefabs/AlchemyLayer", Types("AS_AlchemyClass"));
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
			typeof(AS_GachaBannerDefine), typeof(AS_ShopBannerDefine) })
			Child(data, t.Name, t);
		// the event and item tables: achievements, point and raid events, weapons, explore
		foreach (Type t in Types("AS_AchievementsTable", "AS_PointEventTableClass", "AS_RaidEventTableClass", "AS_RaidBossInfoTable",
			"MS_WeaponTable", "MS_WeaponLevelTable", "MS_Explore2Table", "MS_Explore2ItemPoolTable", "MS_ExploreSkillTable"))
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
