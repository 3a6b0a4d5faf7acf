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
		// loading / enter game, with the tips
		Engine.RegisterScene("AS_LoadingScene", () => { Data(settings); Engine.Root("Loading", Types("AS_LoadingClass")); Engine.Root("TipsLayer", typeof(AS_TipsClass)); });
		// home: the top bar figures, the menu bar, the scrolling text
		Engine.RegisterScene("AS_HomeScene", () => { Data(settings); Engine.Root("Home", Types("AS_HomeMainClass")); Engine.Root("MainButtonBar", Types("AS_MainButtonBarClass")); Engine.Root("Marquee", typeof(AS_Marquee)); });

		// battle: the battle main (it finds its cameras, panels and buttons by name); result: exp, rank, drops, new characters
		Engine.RegisterScene("AS_BattleScene", () => { Data(settings); Engine.Root("BattleMain", Types("AS_BattleMainClass")); });
		Engine.RegisterScene("AS_BattleResultScene", () => { Data(settings); Engine.Root("BattleResult", Types("AS_BattleResultClass")); });

		Resources.RegisterPrefab("UIPrefabs/MessageConnect", typeof(AS_ConnectingMsgClass));	// "connecting..." and the retry dialog
		Resources.RegisterPrefab("BattleButton/BattleBasicButton", Types("AS_BattleButtonClass"));	// a party member's button in battle
		Resources.RegisterPrefab("BattleButton/BattleItemButton", Types("AS_BattleItemClass"));	// an item's button in battle
		Resources.RegisterPrefab("UIPrefabs/BattleMenuLayer", Types("AS_BattleMenuClass"));	// the pause menu in battle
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
