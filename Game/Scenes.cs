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
		// title: tap to start (the "RescueCode" object holds the rescue-code dialog, its code's text inside; "Message" the short message line)
		Engine.RegisterScene("AS_TitleScene", () => { Data(settings); Engine.Root("Title", Types("AS_TitleClass", "AS_TitleBGClass")); Engine.Root("RescueCode", Types("AS_RescueCodeClass")); Engine.Root("Message", typeof(AS_MessageClass)); Hidden("Title", "SystemLayer", "FileRestoreLayer", "BindingCodeLayer", "InheritanceOptionLayer", "LanguageLayer"); Hidden("RescueCode", "Dialog"); GameObject.Find("RescueCode").GetComponent<AS_RescueCodeClass>().InputCode = GameObject.Find("RescueCode").transform.Find("Dialog/InputCode").GetComponent<TextMesh>(); });
		// new player: the tutorial download (patch list and the tutorial's files), then the new game
		Engine.RegisterScene("AS_DownPatchTutorialScene", () => { Data(settings); Engine.Root("DownLoadPatchTutorial", Types("AS_DownLoadPatchTutorialClass")); Hidden("DownLoadPatchTutorial", "StartLayer", "CompleteLayer", "MiniGame"); });
		// loading / enter game, with the tips and the camera whose anchor holds the dialogs and a refusal's notice
		Engine.RegisterScene("AS_LoadingScene", () => { Data(settings); Engine.Root("Loading", Types("AS_LoadingClass")); Engine.Root("TipsLayer", typeof(AS_TipsClass)); Engine.Root("tk2dCamera").transform.Find("Anchor (MiddleCenter)"); });
		Resources.RegisterAssets("CharFull/", typeof(Texture2D));	// the characters' full art and cut-ins (untyped loads cast them to Texture)
		Resources.RegisterAssets("CutInNew/", typeof(Texture2D));
		// the full download with its tap mini-game (S10); a battle's or the characters' files, then the battle or home (S11)
		Engine.RegisterScene("AS_DownPatchScene", () => { Data(settings); Engine.Root("DownLoadPatch", Types("AS_DownLoadPatchClass")); Hidden("DownLoadPatch", "StartLayer", "CompleteLayer", "MiniGame", "MiniGame/ObjectList/Damage"); });
		Engine.RegisterScene("AS_DownPatchScene2", () => { Data(settings); Engine.Root("DownLoadPatch2", Types("AS_DownLoadPatch2Class")); Hidden("DownLoadPatch2", "FailLayer"); });
		Resources.RegisterPrefab("UIPrefabs/InheritanceLayer", Types("AS_InheritanceUIClass"));	// home menu: the binding code, an inheritance code (S5, S6)
		PrefabHidden("UIPrefabs/InheritanceLayer", "LinkButton");	// the official site's link, hidden until its banner art has come
		// home (on the main camera: its music is the one the sound options set): the top bar figures, the menu bar (its "new" hints hidden until the menu shows them), the scrolling text, the icon loader, the back bar the screens show, the short message line
		Engine.RegisterScene("AS_HomeScene", () => { Data(settings); Engine.Root("Main Camera", Types("AS_HomeMainClass")).tag = "MainCamera"; SubBars(Engine.Root("MainButtonBar", Types("AS_MainButtonBarClass"))); Hidden("MainButtonBar", "02 BasicButton/Himts", "04 BasicButton/Himts", "SecondButtonBar1/02 BasicButton/Himts", "SecondButtonBar1/04 BasicButton/Himts"); Engine.Root("Marquee", typeof(AS_Marquee)); Engine.Root("AssetsBundleManage", typeof(AS_AssetsBundleManageClass)); TopBarFigures(); Engine.Root("BackBarLayer", typeof(AS_BackBarClass)); Engine.Root("Message", typeof(AS_MessageClass)); });
		Resources.RegisterPrefab("UIPrefabs/Tutorial1Layer", Types("AS_TutorialClass"));	// home's tutorial: its lower layer holds the class (the middle and upper layers are plain)
		PrefabHidden("UIPrefabs/Tutorial1Layer", "Heart2Des3"); PrefabHidden("UIPrefabs/Tutorial3Layer", "Heart2Des0", "Heart2Des1", "Heart2Des2", "TopBar");	// the hearts' second lesson and the shop's top bar, hidden until their steps show them (CloseAllLayer hides neither)

		// the new game: name, starter, opening drama (the story player "DramaMain"; the layers go under the UI camera's anchor); its invite code's layer hidden (no line shows it)
		Engine.RegisterScene("AS_NewGameScene", () => { Data(settings); Engine.Root("NewGameMain", Types("AS_NewGameMainClass")); Hidden("NewGameMain", "NewGameMainLayer/CodeEdit"); Engine.Root("DramaMain", Types("AS_Drama")); Engine.Root("tk2dCamera MainUI").transform.Find("Anchor (MiddleCenter)"); });
		Resources.RegisterPrefab("UIPrefabs/DramaLayer", Types("MS_DramaClass"));	// the drama screen AS_Drama plays on
		// its text options, hidden until the menu's option button opens them; their sliders send their changes to them
		GameObject dramaOptions = Resources.Load<GameObject>("UIPrefabs/DramaLayer").GetComponent<MS_DramaClass>().OptionLayout;
		dramaOptions.AddComponent<MS_OptionDramaClass>();
		foreach (string option in new[] { "Speed", "AutoTime", "Alpha" }) Slider(dramaOptions, option + "Slider", "change" + option);
		dramaOptions.SetActive(false);
		// its logs (the Log button opens one), their rows copied beside a hidden template inside each log's scroll area; what the acts and taps show
		// (the title, the mini and system layers, a choice, an area button, the shake, the scrolling SRW text, the next, auto and skip icons) hidden; its menu buttons out until the menu brings them in
		MS_DramaClass drama = Resources.Load<GameObject>("UIPrefabs/DramaLayer").GetComponent<MS_DramaClass>();
		foreach (var log in new[] { new { layer = drama.LogLayout, area = drama.ScrollAreaClass, row = drama.DummyButton }, new { layer = drama.LogLayoutP, area = drama.ScrollAreaClassP, row = drama.DummyButtonP } })
		{ log.area.transform.parent = log.layer.transform; log.row.transform.parent = log.area.contentContainer.transform; log.row.SetActive(false); log.layer.SetActive(false); }
		PrefabHidden("UIPrefabs/DramaLayer", "TitleLayer", "MiniDramaLayer", "SystemDramaLayer", "ChooseLayer", "AreaButton", "ShakeCamFrame", "contentSRW", "IconNext", "IconNextP", "IconAuto", "IconAutoP", "IconSkip", "IconSkipP");
		foreach (GameObject button in drama.ButtonList) button.transform.localPosition = new Vector3(500f, 0f, 0f);
		drama.talkName.transform.parent = drama.content.transform.parent = drama.dramaDialog; drama.talkNameP.transform.parent = drama.contentP.transform.parent = drama.dramaDialogP.transform;	// each orientation's name and line in its own dialog box
		drama.TitleBar1.transform.parent = drama.tmTitle.transform.parent = drama.TitleLayer.transform; drama.ChooseButton.transform.parent = drama.ChooseText.transform.parent = drama.ChooseLayer.transform; drama.SystemContent.transform.parent = drama.SystemDramaLayer.transform;	// each act's parts inside the layer it shows and hides:
		drama.MiniIcon.transform.parent = drama.MiniTalkName.transform.parent = drama.MiniContent.transform.parent = drama.MiniDramaLayer.transform; drama.AreaButtonBG.transform.parent = drama.AreaButton.transform; foreach (GameObject arrow in drama.ArrowObject) arrow.transform.parent = drama.AreaButton.transform;	// the title's bar, the choice, the system and mini lines, the area button's arrows

		Resources.RegisterPrefab("UIPrefabs/MessageConnect", typeof(AS_ConnectingMsgClass));	// "connecting..." and the retry dialog
		// characters (home menu): the lists' bottom bar and sort menu, the screens and their effects
		Engine.Lacks(Resources.Load<GameObject>("UIPrefabs/CharListBaseLayer").transform.Find("CharListMain").gameObject, typeof(AS_CharacterListBaseClass), typeof(AS_AirshipCharListClass));	// every list (main, sell, upgrade, evolve, party, weapon, album...) adds its own class to this object; its boxes and the sort menu ask which one
		PrefabHidden("UIPrefabs/CharListBaseLayer", "CharListScrollableArea/contentContainer/TitleType");	// a character type's heading, the template the list's type headings are copied from
		Resources.RegisterPrefab("UIPrefabs/CharListBottomBar", Types("AS_CharSelectConfirm"));
		Resources.Load<GameObject>("UIPrefabs/CharListBottomBar").SetActive(false);	// a list's bottom bar, hidden until its list pops up (PopUp shows it, Hide hides it)
		Resources.RegisterPrefab("UIPrefabs/SortTitle", Types("AS_CharSortTitleClass"));	// a list's sort title: it loads its language's sort texts and sets its Text, and the sort menu takes them from it
		Resources.RegisterPrefab("UIPrefabs/SortLayer", Types("AS_SortMenuClass", "AS_BackButtonClass"));
		PrefabHidden("UIPrefabs/SortLayer", "DummyRace");	// a race's filter button, the template the race buttons are copied from
		AS_SortMenuClass sortMenu = Resources.Load<GameObject>("UIPrefabs/SortLayer").GetComponent<AS_SortMenuClass>(); sortMenu.scrollAreaClass.name = "ScrollableArea"; GameObject sortButtons = sortMenu.scrollAreaClass.contentContainer;	// its scroll area is ScrollableArea, whose Content holds its sort, type and element buttons by name and no race button:
		sortMenu.scrollAreaClass.contentContainer = new GameObject("Content"); sortMenu.scrollAreaClass.contentContainer.transform.parent = sortMenu.scrollAreaClass.transform;	// its content, where a race button is found only once copied
		foreach (string button in Enumerable.Range(0, 11).Select(i => "Button" + i.ToString("D2")).Concat(Enumerable.Range(1, 6).Select(i => "ButtonType" + i)).Concat(Enumerable.Range(1, 5).Select(i => "ButtonElement" + i))) sortButtons.transform.Find(button).parent = sortMenu.scrollAreaClass.contentContainer.transform; UnityEngine.Object.DestroyImmediate(sortButtons);	// the buttons it holds (sorts 00-10, types 1-6, elements 1-5), moved from the blank content the prefab's fill gave it, which goes
		foreach (GameObject race in new[] { sortMenu.DummyRace, sortMenu.ButtonRaceAll, sortMenu.ButtonRaceClear }) race.transform.parent = sortMenu.scrollAreaClass.contentContainer.transform;	// the menu copies DummyRace there for each race, lays Race All and Clear below them and sets the area's length
		Resources.RegisterPrefab("UIPrefabs/CharStatusLayer", Types("AS_CharStatusClass")); StartID("UIPrefabs/CharStatusLayer", 5003000, "CharStatusEquipLayer");
		PrefabHidden("UIPrefabs/CharStatusLayer", "FBCaption");	// its share caption dialog, hidden until sharing shows it
		PrefabHidden("UIPrefabs/CharStatusLayer", "Status/DesType", "Header/DesTerrain", "Header/DesAbility");	// its info popups, hidden until their buttons show them
		PrefabHidden("UIPrefabs/CharStatusLayer", "CharBG", "Story1/ScrollableArea/contentContainer/Dummy");	// the character's background and a story line, templates its shown copies are made from
		Resources.RegisterPrefab("UIPrefabs/CharUpgradeLayer", Types("AS_CharUpgradeMainClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEffectUpgradeLayer", Types("AS_CharEffectUpgradeClass"));
		PrefabHidden("UIPrefabs/CharEffectUpgradeLayer", "Icon5", "Ball5/Compose_Ani_main01", "Ball5/BallObj0", "Ball5/BallObj1", "Ball5/BallObj2", "Ball5/BallObj3", "Ball5/BallObj4", "CharFull/Compose_Ani_main02", "bg_firefly", "Compose_eff01_starBG");	// the effect's materials, balls, art and glows, hidden until each in turn
		PrefabHidden("UIPrefabs/CharEffectUpgradeLayer", "Success", "Success/TextSuccess", "Success/TextLevelUp", "Success/TextSkillUp", "Success/TextSync", "Success/TextAdd", "Success/TextAdd/AddHp", "Success/TextAdd/AddAtk", "Success/TextAdd/AddDef", "Success/TextAdd/AddHel");	// its result and signs (success, level up, skill up, sync, the stats added), hidden until each shows
		Resources.RegisterPrefab("UIPrefabs/CharEvolveLayer", Types("AS_CharEvolveClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEffectEvolveLayer", Types("AS_CharEffectEvolveClass"));
		PrefabHidden("UIPrefabs/CharEffectEvolveLayer", "Icon5", "bg_firefly", "CharFull", "CharFullEff");	// the effect's materials, glow and the old and new art, hidden until each in turn
		PrefabHidden("UIPrefabs/CharEffectEvolveLayer", "Ball5", "Ball5/BallObj0", "Ball5/BallObj1", "Ball5/BallObj2", "Ball5/BallObj3", "Ball5/BallObj4");	// the materials' balls, hidden until they fly (one a material)
		Resources.RegisterPrefab("UIPrefabs/CharSellDialog", Types("AS_CharSellDialogClass"));
		PrefabHidden("UIPrefabs/CharSellDialog", "DummyButton");	// a character's box, the template the rare characters' boxes are copied from
		AS_CharSellDialogClass sellDialog = Resources.Load<GameObject>("UIPrefabs/CharSellDialog").GetComponent<AS_CharSellDialogClass>(); sellDialog.DummyButton.transform.parent = sellDialog.scrollAreaClass.contentContainer.transform;	// the rare characters' boxes sit in its list's content, whose length Show sets for them
		Resources.RegisterPrefab("UIPrefabs/CharTerrainSkillLayer", Types("AS_CharTerrainSkillClass"));
		Resources.RegisterPrefab("UIPrefabs/CharEffectTnSkillLayer", Types("AS_CharEffectTnSkillClass"));
		PrefabHidden("UIPrefabs/CharEffectTnSkillLayer", "rankingUp", "LevelUp");	// a skill's level-up effect and text, hidden until a level-up
		Resources.RegisterPrefab("UIPrefabs/PartyEditLayer", Types("AS_PartyEditClass", "AS_PartyEditInfoClass"));	// the party and its member card
		Resources.RegisterPrefab("UIPrefabs/ClientSendPartyChange", Types("AS_PartyChangeClass"));
		Resources.RegisterPrefab("UIPrefabs/HeartItemLayer", Types("AS_CharHeartItemClass")); StartID("UIPrefabs/HeartItemLayer", 5010000);
		PrefabHidden("UIPrefabs/HeartItemLayer", "DummyButton");	// an item's button, the template the items' buttons are copied from
		AS_CharHeartItemClass heartItems = Resources.Load<GameObject>("UIPrefabs/HeartItemLayer").GetComponent<AS_CharHeartItemClass>(); heartItems.DummyButton.transform.parent = heartItems.scrollAreaClass.contentContainer.transform;	// the items' buttons sit in the list's content, whose length BuildList sets for them
		Resources.RegisterPrefab("UIPrefabs/CharEquipLayer", Types("MS_CharEquipClass")); StartID("UIPrefabs/CharEquipLayer", 5003000);
		MS_CharEquipClass equip = Resources.Load<GameObject>("UIPrefabs/CharEquipLayer").GetComponent<MS_CharEquipClass>(); UnityEngine.Object.DestroyImmediate(equip.CharInfoLayer); equip.CharInfoLayer = equip.transform.Find("CharInfo").gameObject;
		foreach (Component part in new Component[] { equip.TextMeshName, equip.TextMeshNameShd, equip.CharCutin, equip.CharType, equip.CharElement, equip.TextMeshLevel, equip.TextMeshHp, equip.TextMeshAtk, equip.TextMeshDef, equip.TextMeshRej, equip.Star.transform, equip.HeartHeartLayer.transform, equip.HeartCover.transform, equip.TextMeshHeart }) part.transform.parent = equip.CharInfoLayer.transform;
		foreach (GameObject slot in equip.SlotButton) slot.transform.parent = equip.WeaponSlotLayer.transform;	// the character's info is its CharInfo (with the stats' names), the weapon slots are inside WeaponSlotLayer: MS_CharEquipClass hides both ("hide char info slot") while the character list or the weapon list shows
		Resources.RegisterAssets("CharBox/Box_", typeof(Texture2D));	// the characters' box icons (untyped loads cast them to Texture)
		Resources.RegisterAssets("Sound/", typeof(AudioClip));	// sound effects and voices
		Resources.RegisterAssets("Other/", typeof(Texture2D));	// the icon textures
		Resources.RegisterAssets("QuestIcon/", typeof(Texture2D));	// the quest icons (the icon loader's fallback casts them to Texture)
		Resources.RegisterAssets("Airship/", typeof(Material));	// the airship devices' art (untyped loads cast it to Material)
		// events and items (home menu and shortcut screens): achievements, bingo card, gift exchange old and new, point event, raid boss
		Resources.RegisterPrefab("UIPrefabs/AchievementsLayer", "AchievementLayer", Types("AS_AchievementsClass"));
		PrefabHidden("UIPrefabs/AchievementsLayer", "TimeLimit");	// its time-limited tab, hidden until Show finds such achievements
		Content("UIPrefabs/AchievementsLayer", "ScrollableArea"); PrefabHidden("UIPrefabs/AchievementsLayer", "ScrollableArea/Content/Dummy", "ScrollableArea/Content/DummyResource");	// its row and reward icons, templates the achievements' rows are copied from
		Resources.RegisterPrefab("UIPrefabs/AchievementResultLayer", "ResultLayer", Types("AS_AchievementResultClass"));
		PrefabHidden("UIPrefabs/AchievementResultLayer", "AchievementList/ScrollableArea/contentContainer/Dummy");	// an achievement's line, the template the lines are copied from
		Resources.RegisterPrefab("UIPrefabs/TicTacToaLayer", Types("AS_TicTacToaClass"));
		PrefabHidden("UIPrefabs/TicTacToaLayer", "Dummy3x3", "Dummy4x4", "Dummy5x5");	// its cells of each card size, templates the card's cells are copied from
		AS_TicTacToaClass bingo = Resources.Load<GameObject>("UIPrefabs/TicTacToaLayer").GetComponent<AS_TicTacToaClass>(); bingo.Dec.transform.parent = bingo.Info.transform; bingo.Info.SetActive(false);	// a cell's text sits in its info box, shown only while a cell is held (SetDec, DisableDec)
		Resources.RegisterPrefab("UIPrefabs/GiftExchangeListLayer", "ExchangeLayer", Types("AS_GiftExchangeClass"));
		PrefabHidden("UIPrefabs/GiftExchangeListLayer", "Confirm");	// its exchange dialog, hidden until a gift is tapped
		Content("UIPrefabs/GiftExchangeListLayer", "ScrollableArea"); PrefabHidden("UIPrefabs/GiftExchangeListLayer", "ScrollableArea/Content/Dummy", "ScrollableArea/Content/DummyResource");	// its row and gift icons, templates the gifts' rows are copied from, in the list's scroll content (the script reaches it as Content)
		Resources.RegisterPrefab("UIPrefabs/GiftExchange2Layer", Types("MS_GiftExchangeMainClass"));
		PrefabHidden("UIPrefabs/GiftExchange2Layer", "ExchangeLayer/DummyButton");	// a shop's goods row, the template MS_GiftExchangeClass copies its goods from
		PrefabHidden("UIPrefabs/GiftExchange2Layer", "DummyButton", "ExchangeLayer/DummyButton/DummyFrame", "ExchangeLayer/DummyButton/DummyFrame2", "ExchangeLayer/DummyButton/DummyFrame3", "ExchangeLayer/DummyButton/DummyFrame4");	// a shop's tab and a goods' gift box of each kind, templates the tabs and boxes are copied from
		MS_GiftExchangeMainClass exchange2 = Resources.Load<GameObject>("UIPrefabs/GiftExchange2Layer").GetComponent<MS_GiftExchangeMainClass>(); exchange2.DummyButton.transform.parent = exchange2.ScrollableArea.contentContainer.transform;	// the shops' tabs are in the tab list the script slides away and hides when a shop opens
		MS_GiftExchangeClass exchangeGoods = exchange2.ExchangeLayer.GetComponent<MS_GiftExchangeClass>(); exchangeGoods.DummyButton.transform.parent = exchangeGoods.ScrollableArea.contentContainer.transform; BoxesAsk(exchangeGoods.DummyButton, typeof(MS_GiftExchangeButtonClass));	// a shop's goods rows sit in its goods list's content, whose length the shop sets for them
		PrefabHidden("UIPrefabs/GiftExchange2Layer", "ExchangeLayer");	// a shop's goods, hidden at the shops' tab list until a shop is chosen (MS_GiftExchangeClass.Show shows it, the back button hides it)
		PrefabHidden("UIPrefabs/GiftExchange2Layer", "GoodsListLayer");	// a goods list whose art the script sets and whose masks it moves, but which no line shows: the goods are ExchangeLayer's rows
		Resources.RegisterPrefab("UIPrefabs/PointEventMainLayer", "PointEventLayer", Types("AS_PointEventMainClass"));
		Content("UIPrefabs/PointEventMainLayer", "RewardLayer/ScrollableArea"); PrefabHidden("UIPrefabs/PointEventMainLayer", "RewardLayer/ScrollableArea/Content/Dummy", "RewardLayer/ScrollableArea/Content/Dummy2", "RewardLayer/ScrollableArea/Content/DummyResource");	// its reward rows and icons, templates the rewards are copied from
		Content("UIPrefabs/PointEventMainLayer", "CharList/ScrollableArea"); PrefabHidden("UIPrefabs/PointEventMainLayer", "CharList/ScrollableArea/Content/Dummy");	// its bonus characters' box, the template AS_PointEventCharClass copies them from into the list's scroll content (reached as Content)
		Content("UIPrefabs/PointEventMainLayer", "RankLayer/ScrollableArea");	// its ranking's rows, copied beside their template in the ranking's scroll content (AS_PointEventRankClass reaches it as Content)
		PrefabHidden("UIPrefabs/PointEventMainLayer", "InfoLayer/Icon/Icon", "InfoLayer/Icon/Char", "InfoLayer/Icon/Item", "InfoLayer/Icon/TicketEx");	// the next reward's icon of each kind, hidden until the next reward's one is shown
		Resources.RegisterPrefab("UIPrefabs/RaidBossMainLayer", "RaidBossLayer", Types("AS_RaidBossMainClass"));
		PrefabHidden("UIPrefabs/RaidBossMainLayer", "RecoverEnergy", "CharList");	// hidden until their buttons open them
		Content("UIPrefabs/RaidBossMainLayer", "CharList/ScrollableArea"); PrefabHidden("UIPrefabs/RaidBossMainLayer", "CharList/ScrollableArea/Content/Dummy");	// its bonus characters' box, the template AS_PointEventCharClass copies them from into the list's scroll content (reached as Content)
		Content("UIPrefabs/RaidBossMainLayer", "MonsterList/ScrollableArea"); PrefabHidden("UIPrefabs/RaidBossMainLayer", "MonsterList/ScrollableArea/Content/Dummy");	// a boss's row, the template the bosses' rows are copied from
		Resources.RegisterPrefab("UIPrefabs/RaidBossInfoLayer", "InfoLayer", Types("AS_RaidBossUIInfoClass"));
		PrefabHidden("UIPrefabs/RaidBossInfoLayer", "ScrollableArea/contentContainer/Dummy");	// a player's damage row, the template the rows are copied from
		Resources.RegisterPrefab("UIPrefabs/RaidBossRewardLayer", Types("AS_RaidBossRewardClass"));
		Content("UIPrefabs/RaidBossRewardLayer", "ScrollableArea"); PrefabHidden("UIPrefabs/RaidBossRewardLayer", "ScrollableArea/Content/Dummy", "ScrollableArea/Content/DummyResource");	// its reward row and icons, templates the rewards are copied from
		PrefabHidden("UIPrefabs/RaidBossRewardLayer", "BannerButton");	// its banner, hidden until its art has come
		// after a battle: point event result, raid boss result, raid found, share with friends
		Resources.RegisterPrefab("UIPrefabs/PointEventResult", "ResultLayer", Types("AS_PointEventResultClass"));
		PrefabHidden("UIPrefabs/PointEventResult", "TextGet", "Get", "TextOverKill", "OverKill", "TextTotal", "Total", "TextNext", "Next", "BGIcon", "Complete");	// its figures, hidden until each counts up in turn (the overkill's only with one; Complete with every reward reached)
		Resources.RegisterPrefab("UIPrefabs/RaidBossResult", "ResultLayer", Types("AS_RaidBossResultClass"));
		PrefabHidden("UIPrefabs/RaidBossResult", "ScrollableArea/contentContainer/Dummy");	// a player's damage row, the template the rows are copied from
		Resources.RegisterPrefab("UIPrefabs/RaidBossRaid", "RaidLayer", Types("AS_RaidBossRaidClass"));
		PrefabHidden("UIPrefabs/RaidBossRaid", "OKButton", "CloseButton", "Boss/CutIn");	// its buttons and the cut-in, hidden until the raid's entrance has played
		PrefabHidden("UIPrefabs/RaidBossRaid", "Boss/BossBar", "Boss/TitleBG");	// the alert bar and the "discovered" banner, hidden until the event's sprite collection has come (LoadCollection shows them)
		Resources.RegisterPrefab("UIPrefabs/RaidBossShareListLayer", "HelperLayer", Types("AS_RaidBossShareListClass"));
		PrefabHidden("UIPrefabs/RaidBossShareListLayer", "FriendList/ScrollableArea/contentContainer/Dummy");	// a friend's row, the template the friends' rows are copied from
		PrefabHidden("UIPrefabs/RaidBossShareListLayer", "FriendList/TextEmpty");	// "no friends", hidden unless the friend list is empty
		// item list and item edit, weapons, smelting, explore, alchemy hub
		Resources.RegisterPrefab("UIPrefabs/ItemListLayer", Types("AS_ItemListClass"));
		Slider(Resources.Load<GameObject>("UIPrefabs/ItemListLayer"), "ItemInfo/SellFrame/SellScroll", "ScrollButton");	// the sell count's slider
		Content("UIPrefabs/ItemListLayer", "ScrollableArea");	// its item boxes, copied beside their template in the scroll area's content, which the script reaches by path
		PrefabHidden("UIPrefabs/ItemListLayer", "ScrollableArea/Content/DummyButton/Select");	// a box's selection mark, shown and hidden by its taps
		Resources.RegisterPrefab("UIPrefabs/ItemEditLayer", Types("AS_ItemEditClass"));
		Content("UIPrefabs/ItemEditLayer", "ScrollableArea");	// its item rows, copied beside their template in the list it scrolls (Content/DummyButton)
		PrefabHidden("UIPrefabs/ItemEditLayer", "ScrollableArea/Content/DummyButton/Select");	// a row's selection mark, shown and hidden by its taps
		Resources.RegisterPrefab("UIPrefabs/EventItemEditorLayer", Types("AS_EventItemEditor"));
		Resources.RegisterPrefab("UIPrefabs/WeaponMenuLayer", Types("AS_WeaponMenuClass"));
		PrefabHidden("UIPrefabs/WeaponMenuLayer", "DummyButton");	// an item's row, the template the rows are copied from
		Resources.RegisterPrefab("UIPrefabs/WeaponListLayer", Types("MS_WeaponListClass"));
		MS_WeaponListClass weaponList = Resources.Load<GameObject>("UIPrefabs/WeaponListLayer").GetComponent<MS_WeaponListClass>(); weaponList.DummyButton.transform.parent = weaponList.ScrollableArea.contentContainer.transform;	// the weapons' boxes sit in the list's content, whose length Show sets for them
		Resources.RegisterPrefab("UIPrefabs/WeaponInfoLayer", Types("MS_WeaponInfoClass")); StartID("UIPrefabs/WeaponInfoLayer", 5000000);
		MS_WeaponInfoClass weaponInfo = Resources.Load<GameObject>("UIPrefabs/WeaponInfoLayer").GetComponent<MS_WeaponInfoClass>(); foreach (Component part in new Component[] { weaponInfo.UpgradePrice, weaponInfo.UpgradeItemName, weaponInfo.UpgradeItem }) part.transform.parent = weaponInfo.UpgradeButton.transform; weaponInfo.UpgradeButton.transform.parent = weaponInfo.UpgradeLayer.transform;	// a level up's price and item are on its button, shown only for a level it can reach; the button is in the level-up layer (hidden at the top level)
		weaponInfo.DummyText.transform.parent = weaponInfo.scrollArea.contentContainer.transform; weaponInfo.DummyText.fontSize = 40; weaponInfo.DummyText.characterSize = 10;	// the weapon's level, stats, abilities and story sit in its scroll content, whose length SetInfo sets from their place and lines (a line of its font: 0.04)
		foreach (MS_WeaponButtonClass box in new[] { weaponList.DummyButton, weaponInfo.Dummy }) box.CharIcon.transform.parent = box.Equip.transform;	// a weapon's box shows its wearer's icon in its Equip mark, shown only for a worn weapon (SetInfo)
		Resources.RegisterPrefab("UIPrefabs/SmeltingLayer", Types("MS_SmeltingClass")); StartID("UIPrefabs/SmeltingLayer", 5001000);
		MS_SmeltingClass smelting = Resources.Load<GameObject>("UIPrefabs/SmeltingLayer").GetComponent<MS_SmeltingClass>(); foreach (GameObject icon in smelting.IconEffect) icon.transform.parent = smelting.IconEffectLayer.transform; smelting.InputInfo.transform.parent = smelting.InputInfoLayer.transform;	// the smelt effect's icons are inside its layer, the input info's text inside its panel
		foreach (Component text in new Component[] { smelting.SmeltingInfo, smelting.SmeltineLevel }) text.transform.parent = smelting.InfoLayer.transform;	// the top grade, the weapon count and the smelting level sit in the info panel, which CalculatePos slides into place for the screen's height
		smelting.ClearButton.name = "ClearAllButton";	// the clear button, hidden until three ores are in (ClearButton), is the ClearAllButton whose label the script sets
		PrefabHidden("UIPrefabs/SmeltingLayer", "SlotItem0", "SlotItem1", "SlotItem2", "SlotItem3", "SlotItem4", "ItemInfo0", "ItemInfo1", "ItemInfo2", "ItemInfo3", "ItemInfo4", "IconEffectLayer", "InputInfoLayer");	// each slot's ore box and info, the smelt effect, the input info: hidden until an ore is in, the smelt, the info tap
		Resources.RegisterPrefab("UIPrefabs/SmeltingItemListLayer", Types("MS_SmeltingItemListClass")); StartID("UIPrefabs/SmeltingItemListLayer", 5002000);
		PrefabHidden("UIPrefabs/SmeltingItemListLayer", "DummyButton");	// an item's box, the template the items' boxes are copied from
		MS_SmeltingItemListClass oreList = Resources.Load<GameObject>("UIPrefabs/SmeltingItemListLayer").GetComponent<MS_SmeltingItemListClass>(); oreList.DummyButton.transform.parent = oreList.ScrollAreaClass.contentContainer.transform; oreList.ConfirmButton.name = "OKButton"; oreList.ConfirmButton.transform.parent = oreList.ConfirmLayer.transform;	// the boxes sit in the list's content, whose length BuildList sets for them; the confirm bar's OK is the button that greys until three are in
		PrefabHidden("UIPrefabs/SmeltingItemListLayer", "ConfirmLayer");	// its confirm bar, hidden until an item is picked
		Resources.RegisterPrefab("UIPrefabs/Explore2Layer", Types("MS_Explore2Class")); StartID("UIPrefabs/Explore2Layer", 5004000);
		MS_Explore2Class explore = BoxesAsk(Resources.Load<GameObject>("UIPrefabs/Explore2Layer")).GetComponent<MS_Explore2Class>(); explore.DummyZone.transform.parent = explore.ZoneLayer.transform;	// its zone row is inside the zones' layer
		explore.DummyMap.transform.parent = explore.ScrollableArea.contentContainer.transform;	// its map rows sit in the map list's content, whose length BuildList sets for them
		Resources.RegisterPrefab("UIPrefabs/Explore2DetailLayer", Types("MS_Explore2DetailClass")); StartID("UIPrefabs/Explore2DetailLayer", 5004000);
		PrefabHidden("UIPrefabs/Explore2DetailLayer", "DummyFrame", "DummyFrame2");	// a reward's item and character boxes, templates the rewards are copied from
		MS_Explore2DetailClass exploreDetail = BoxesAsk(Resources.Load<GameObject>("UIPrefabs/Explore2DetailLayer"), typeof(MS_Explore2DetailClass)).GetComponent<MS_Explore2DetailClass>(); foreach (GameObject part in new[] { exploreDetail.DummyMember, exploreDetail.DummyWarehouse, exploreDetail.DummyLeader, exploreDetail.DummyNormal, exploreDetail.DummySpecially, exploreDetail.DummyRare, exploreDetail.DummyWarehouseCount, exploreDetail.DummyFrame, exploreDetail.DummyFrame2 }) part.transform.parent = exploreDetail.ScrollableArea.contentContainer.transform;	// its sections (the zone's characters, the warehouse's limits, the drops) and the rewards' boxes sit in its scroll content, down which Show places them and whose length it sets
		Resources.RegisterPrefab("UIPrefabs/Explore2CharListLayer", Types("MS_Explore2CharListClass"));
		MS_Explore2CharListClass exploreChars = BoxesAsk(Resources.Load<GameObject>("UIPrefabs/Explore2CharListLayer"), typeof(MS_Explore2CharListClass)).GetComponent<MS_Explore2CharListClass>(); exploreChars.DummyButton.transform.parent = exploreChars.ScrollAreaClass.contentContainer.transform;	// its boxes sit in the list's content, whose length Show sets for them
		Resources.RegisterPrefab("UIPrefabs/AlchemyLayer", Types("AS_AlchemyClass"));
		PrefabHidden("UIPrefabs/AlchemyLayer", "Banner");	// the gift exchange's banner, hidden until its art has come
		// home's gacha and shop layers (AS_MainButtonBarClass: GachaButtonClick, ShopClick, ShopGoogleClick)
		Resources.RegisterPrefab("UIPrefabs/GachaExLayer", "GachMainLayer", Types("AS_GachaMainExClass", "AS_GachaTitleClass", "AS_GachaBannerClass"));	// gachas: tabs, banners, draw
		PrefabHidden("UIPrefabs/GachaExLayer", "GachaConfirm2");	// its draw dialog, hidden until a draw is tapped
		PrefabHidden("UIPrefabs/GachaExLayer", "TitleBar/DraggableButton", "TitleBar/GachaIcon", "InfoLayer/Dot/Dummy");	// a gacha's tab and its icon, a banner's dot: templates the gachas' tabs and the banners' dots are copied from
		AS_GachaTitleButton gachaIcon = Resources.Load<GameObject>("UIPrefabs/GachaExLayer").transform.Find("TitleBar/GachaIcon").GetComponent<AS_GachaTitleButton>(); UnityEngine.Object.DestroyImmediate(gachaIcon.TimeObject); gachaIcon.TimeObject = gachaIcon.transform.Find("Icon/Time").gameObject;	// an icon's time left is its Icon/Time (the number, and the day, hour and minute signs the gacha screen gives their sprites), of which the button shows the one unit
		Resources.RegisterPrefab("UIPrefabs/GachaEffectLayer", "GachaLayer", Types("AS_GachaEffectClass"));	// what a draw gave, draw again
		PrefabHidden("UIPrefabs/GachaEffectLayer", "GachaEffectChar");	// a drawn character's full art and its lights, hidden until his reveal
		foreach (string[] slot in new[] { new[] { "Effect", "Gacha_Effect01_Prefab" }, new[] { "Magic", "Gacha_Effect01_Prefab" }, new[] { "Rare", "Gacha_Effect02_Prefab" } })
		{ GachaEffect effect = Resources.Load<GameObject>("Gacha/" + slot[0]).GetComponent<GachaEffect>(); UnityEngine.Object.DestroyImmediate(effect.EffectPrefab); effect.EffectPrefab = Resources.Load<GameObject>("Gacha/" + slot[1]); }	// the reveal's light, magic circle and rarity slots hold their effect's prefab, an asset apart (not a child of theirs): the script copies it in under its name and finds it by that name
		Resources.RegisterPrefab("UIPrefabs/GachaExchangeLayer", "ExchangeLayer", Types("AS_GachaExchangeClass"));	// the gacha's selectable gift
		Content("UIPrefabs/GachaExchangeLayer", "ScrollableArea"); PrefabHidden("UIPrefabs/GachaExchangeLayer", "ScrollableArea/Content/Dummy");	// its row, a template the characters' rows are copied from
		Resources.RegisterPrefab("UIPrefabs/MessageDialog2", Types("AS_MessageDialog2Class"));	// a draw, a present or a quest with the character list full: sell, power up, evolve, shop
		Resources.RegisterAssets("Gacha/menu_bu_gacha", typeof(Texture2D));	// the gacha buttons' and banners' shipped art, shown when the server's is missing (untyped loads cast it to Texture2D)
		Resources.RegisterAssets("Gacha/bannerC_", typeof(Texture2D));
		Resources.RegisterPrefab("UIPrefabs/ShopLayer", Types("AS_ShopClass"));	// stamina, limits
		Content("UIPrefabs/ShopLayer", "ExpandList/ScrollableArea"); PrefabHidden("UIPrefabs/ShopLayer", "Confirm", "ExpandList/ScrollableArea/Content/BasicButton_5", "ExpandList/ScrollableArea/Content/BasicButton_6", "ExpandList/ScrollableArea/Content/BasicButton_7", "ExpandList/ScrollableArea/Content/BasicButton_8");	// its buy dialog, hidden until a buy is tapped; the buttons the server's switches show
		Resources.RegisterPrefab("UIPrefabs/ShopGoogleLayer", Types("AS_ShopGoogleClass"));	// magic stones (billing)
		Content("UIPrefabs/ShopGoogleLayer", "GoodsList/ScrollableArea"); PrefabHidden("UIPrefabs/ShopGoogleLayer", "GoodsList/ScrollableArea/Content/DummyButton");	// a goods' row, the template the goods are copied from
		PrefabHidden("UIPrefabs/ShopGoogleLayer", "BG", "BackBarTitle", "Title");	// the dark cover and the shop's own title bar, shown only over a battle, and the title home's back bar takes and shows (AS_BackBarClass.Set)
		Resources.RegisterPrefab("UIPrefabs/ShopSpecialGoods", Types("AS_ShopSpecialGoodsClass"));	// a goods with a banner
		Content("UIPrefabs/ShopSpecialGoods", "ScrollableArea"); PrefabHidden("UIPrefabs/ShopSpecialGoods", "ScrollableArea/Content/Dummy");	// a line of its text, the template the lines are copied from
		// home's friends, mail and presents layers (FriendButtonClick, FriendFindButtonClick, FriendInviteButtonClick, MailButtonClick, PresentButtonClick)
		Resources.RegisterPrefab("UIPrefabs/FriendsLayer", Types("AS_FriendsClass"));	// friends, favourites, delete
		PrefabHidden("UIPrefabs/FriendsLayer", "ScrollableArea/contentContainer/Dummy");	// its row, a template the friends' rows are copied from
		Resources.RegisterPrefab("UIPrefabs/FriendFindLayer", Types("AS_FriendFindClass"));	// find by ID, request
		Resources.RegisterPrefab("UIPrefabs/FriendsInviteLayer", "FriendRequestLayer", Types("AS_FriendRequestClass"));	// requests: accept, reject
		Content("UIPrefabs/FriendsInviteLayer", "ScrollableArea"); PrefabHidden("UIPrefabs/FriendsInviteLayer", "ScrollableArea/Content/DummyFriend");	// its row, a template the requests' rows are copied from
		PrefabHidden("UIPrefabs/FriendsInviteLayer", "ScrollableArea/RejectAllButton");	// Reject All, hidden until a list with requests shows it
		Resources.RegisterPrefab("UIPrefabs/MailLayer", Types("AS_MailClass"));	// mails
		PrefabHidden("UIPrefabs/MailLayer", "ScrollableArea/contentContainer/DummyMail");	// its row, a template the mails' rows are copied from
		Resources.RegisterPrefab("UIPrefabs/MailDialogLayer", Types("AS_MailDialogClass"));	// read, write, delete a mail
		Resources.RegisterPrefab("UIPrefabs/PresentLayer", Types("AS_PresentClass"));	// the present box
		PrefabHidden("UIPrefabs/PresentLayer", "FilterMenu");	// its filter menu, hidden until the Filter button opens it
		PrefabHidden("UIPrefabs/PresentLayer", "ScrollableArea/contentContainer/DummyPresent");	// its row, a template the gifts' rows are copied from
		PrefabHidden("UIPrefabs/PresentLayer", "ScrollableArea/contentContainer/DummyPresent/ResourceMulti");	// a row's gift icons, templates each row copies its gift's icon from
		Resources.RegisterPrefab("UIPrefabs/PresentDialog", Types("AS_PresentDialogClass"));	// what was received
		Content("UIPrefabs/PresentDialog", "Multi/ScrollableArea"); PrefabHidden("UIPrefabs/PresentDialog", "Multi/ScrollableArea/Content/Dummy", "Multi/ScrollableArea/Content/DummyResource");	// Receive all's gift slot and icons, templates the gifts are copied from, in the list's scroll content (the script reaches it as Content)
		PrefabHidden("UIPrefabs/PresentDialog", "Single/DummyResource/Icon", "Single/DummyResource/Item", "Single/DummyResource/MagicStone", "Single/DummyResource/Ticket", "Single/DummyResource/Point", "Single/DummyResource/TicketEx", "Single/DummyResource/Quest", "Single/DummyResource/Energy");	// one gift's icon of each kind, hidden until the gift's kind shows its own
		PrefabHidden("UIPrefabs/PresentDialog", "Single/DummyResource/Point/Name", "Multi/ScrollableArea/Content/DummyResource/Point/Name");	// the point icon's friend-points name, shown for friend points alone (money shares the icon)
		// the airship's layers in AS_HomeScene (jobs A1-A8)
		Resources.RegisterPrefab("UIPrefabs/AirshipMainLayer", Types("AS_AirshipClass"));	// A1 the hangar
		AS_AirshipClass hangar = Resources.Load<GameObject>("UIPrefabs/AirshipMainLayer").GetComponent<AS_AirshipClass>(); foreach (GameObject icon in hangar.CharIcon) UnityEngine.Object.DestroyImmediate(icon); hangar.CharIcon = new GameObject[9];	// the crews' characters on the devices: the hangar loads each in and puts it in its device's slot (SetCharIcon); the prefab holds none
		Resources.RegisterPrefab("UIPrefabs/AirshipTeamLayer", Types("AS_AirshipTeamClass")); StartID("UIPrefabs/AirshipTeamLayer", 5005000); foreach (GameObject slot in BoxesAsk(Resources.Load<GameObject>("UIPrefabs/AirshipTeamLayer")).GetComponent<AS_AirshipTeamClass>().CharSlot) BoxesAsk(slot.GetComponent<AS_CharacterBoxButtonClass>().MainObject);	// A2 a device's crew; an empty slot's box holds no screen its tap asks for (a crewed one's SetInfo gives it the team)
		Resources.RegisterPrefab("UIPrefabs/AirshipCharListLayer", Types("AS_AirshipCharListClass"));	// A2 choosing the crew
		PrefabHidden("UIPrefabs/AirshipCharListLayer", "DummyButton", "ScrollAreaClass/contentContainer/TitleType");	// a character's box and a type's heading, templates the list is copied from
		AS_AirshipCharListClass crewList = BoxesAsk(Resources.Load<GameObject>("UIPrefabs/AirshipCharListLayer"), typeof(AS_AirshipCharListClass)).GetComponent<AS_AirshipCharListClass>(); crewList.DummyButton.transform.parent = crewList.ScrollAreaClass.contentContainer.transform;	// the boxes sit in the list's content beside the type headings, where its scroll check places them (content's y + a box's)
		UnityEngine.Object.DestroyImmediate(crewList.SortTitle);	// the sort title: the list copies it in from UIPrefabs/SortTitle (CreateSort); the prefab holds none
		crewList.TypeCollectionData = null;	// the type headings' text sprites (TypeTextSpriteCollection): the list loads them and a heading waits for them before it takes its sprite; the prefab holds none
		Resources.RegisterPrefab("UIPrefabs/AirshipDeviceUpgradeDlgLayer", Types("AS_AirshipDeviceUpgradeDlgClass")); StartID("UIPrefabs/AirshipDeviceUpgradeDlgLayer", 5008000);	// A3 device upgrade
		Resources.RegisterPrefab("UIPrefabs/AirshipUpgradeEffectLayer", Types("AS_AirshipDeviceUpgradeEffectClass"));	// A3 the upgrade effect
		PrefabHidden("UIPrefabs/AirshipUpgradeEffectLayer", "EffectLayer", "UpEffect");	// the upgrade's effect and its rank-up label, hidden until each in turn
		Resources.RegisterPrefab("UIPrefabs/AirshipBattleTeamLayer", Types("AS_AirshipBattleTeamClass")); StartID("UIPrefabs/AirshipBattleTeamLayer", 5009000);	// A4/A6 total power, the team before a quest
		Resources.Load<GameObject>("UIPrefabs/AirshipBattleTeamLayer").GetComponent<AS_AirshipBattleTeamClass>().CloseButton.name = "CancelButton";	// its No button: the CloseButton it shows with Yes before a quest and hides for the power alone, and whose "NO" text it sets by that name
		Resources.RegisterPrefab("UIPrefabs/AirshipSkillLayer", Types("AS_AirshipSkillListClass"));	// A5 the ship skills
		PrefabHidden("UIPrefabs/AirshipSkillLayer", "DummyButton");	// a skill's row, the template the skills' rows are copied from
		AS_AirshipSkillListClass skillList = Resources.Load<GameObject>("UIPrefabs/AirshipSkillLayer").GetComponent<AS_AirshipSkillListClass>(); skillList.DummyButton.transform.parent = skillList.ScrollAreaClass.contentContainer.transform;	// the rows sit in the list's content, whose length BuildList sets for them
		Resources.RegisterPrefab("UIPrefabs/AirshipSkillUpgradeDlgLayer", Types("AS_AirshipSkillUpgradeDlgClass")); StartID("UIPrefabs/AirshipSkillUpgradeDlgLayer", 5007000);	// A5 skill upgrade
		Resources.RegisterPrefab("UIPrefabs/AirshipSkillInfoLayer", Types("AS_AirshipSkillInfoClass"));	// A5 skill info
		Resources.RegisterPrefab("UIPrefabs/AirshipSkillCaptainListLayer", Types("AS_AirshipSkillCaptainListClass"));	// A5 a skill's captains
		PrefabHidden("UIPrefabs/AirshipSkillCaptainListLayer", "DummyObject");	// a captain's box, the template the captains' boxes are copied from
		AS_AirshipSkillCaptainListClass captains = Resources.Load<GameObject>("UIPrefabs/AirshipSkillCaptainListLayer").GetComponent<AS_AirshipSkillCaptainListClass>(); captains.DummyObject.transform.parent = captains.ScrollableArea.contentContainer.transform;	// the boxes sit in the list's content, whose length the list sets for them
		Resources.RegisterPrefab("UIPrefabs/AirshipQuestMenuLayer", Types("AS_AirshipQuestMenuClass"));	// A6 quest worlds
		Resources.RegisterPrefab("UIPrefabs/AirshipQuestLayer", Types("AS_AirshipQuestListClass"));	// A6 the quests of a world
		AS_AirshipQuestListClass airshipQuests = Resources.Load<GameObject>("UIPrefabs/AirshipQuestLayer").GetComponent<AS_AirshipQuestListClass>(); Content("UIPrefabs/AirshipQuestLayer", "ScrollAreaClass");	// its quest and sub-quest rows, hidden templates in its scroll area's content, where the script also finds them by name
		foreach (GameObject row in new[] { airshipQuests.DummyButton, airshipQuests.DummyButtonSub }) { row.name = row == airshipQuests.DummyButton ? "Dummy" : "DummySub"; row.transform.parent = airshipQuests.ScrollAreaClass.contentContainer.transform; row.SetActive(false); }
		airshipQuests.CollectionData = null;	// the text sprites its rows' titles take (QuestTextSpriteCollection): the list loads them and waits for them before it copies the rows; the prefab holds none
		PrefabHidden("UIPrefabs/AirshipQuestLayer", "ScrollAreaClass/Content/Dummy/IconPlaque", "ScrollAreaClass/Content/DummySub/IconPlaque");	// a row's drop-rate plaque, whose sprite the list sets and which nothing shows
		foreach (AS_AirshipQuestButtonClass row in new[] { airshipQuests.DummyButton, airshipQuests.DummyButtonSub }.Select(r => r.GetComponent<AS_AirshipQuestButtonClass>())) { row.War.transform.parent = row.Bar1.transform; row.Stamina.transform.parent = row.Bar2.transform; row.TimeEnd.transform.parent = row.Bar3.transform; row.TicketIcon.transform.parent = row.TicketCount.transform.parent = row.Bar4.transform; }	// a row's figures are in the bars SetInfo shows for them: its battles, stamina, time left, and its flight miles' or ticket's icon and count (a chapter's row shows none)
		Resources.RegisterPrefab("UIPrefabs/AirshipMapLayer", Types("AS_AirshipMapClass"));	// A7 the route
		PrefabHidden("UIPrefabs/AirshipMapLayer", "DummyPoint", "DropObject");	// a station and a drop, templates the route's stations and drops are copied from
		PrefabHidden("UIPrefabs/AirshipMapLayer", "FullScreenFadeInOutLayer");	// the fade between two points, hidden until the ship moves
		AS_AirshipMapClass airshipMap = Resources.Load<GameObject>("UIPrefabs/AirshipMapLayer").GetComponent<AS_AirshipMapClass>(); airshipMap.DummyPoint.transform.parent = airshipMap.AirshipIcon.transform.parent = airshipMap.Map.transform; airshipMap.AirshipBody.transform.parent = airshipMap.AirshipIcon.transform;	// the stations and the ship are on the map, which Update moves by the ship's place to keep it in the middle (the ship flies to a station's local place); the ship's body, which it turns to face its way, is in the ship
		Resources.RegisterPrefab("UIPrefabs/AirshipBattleLayer", Types("AS_AirshipBattleClass"));	// A7 a battle
		PrefabHidden("UIPrefabs/AirshipBattleLayer", "DummyNumber0", "DummyNumber1", "DummyNumber2", "DummyNumber3", "AirshipBuffIcon", "EnemyBuffIcon");	// the numbers of each kind and the buff icons, templates the shown ones are copied from
		PrefabHidden("UIPrefabs/AirshipBattleLayer", "PanelStart", "PanelClear", "PanelFail", "AirshipDeadEffect", "EnemyDeadEffect", "cutInObj", "cutInBGObj", "ButtonEffect0", "ButtonEffect1", "ButtonEffect2", "ButtonEffect3");	// the start, clear and fail panels, the dead effects, the cut-in, the charged buttons' effects: hidden until their moment
		AS_AirshipBattleClass airshipBattle = Resources.Load<GameObject>("UIPrefabs/AirshipBattleLayer").GetComponent<AS_AirshipBattleClass>(); foreach (GameObject part in airshipBattle.cutInBGColor.Concat(new[] { airshipBattle.cutInEff, airshipBattle.cutInEffElement })) part.transform.parent = airshipBattle.cutInBGObj.transform;	// the cut-in background's colour pieces and effects are inside it
		Resources.RegisterPrefab("UIPrefabs/AirshipBattleResultLayer", Types("AS_AirshipBattleResultClass"));	// A7 the result
		PrefabHidden("UIPrefabs/AirshipBattleResultLayer", "DummyFrame", "DummyBox", "DummyEgg", "ResourceMulti");	// a reward's frame, box and egg and their icons, templates the rewards are copied from
		AS_AirshipBattleResultClass airshipResult = Resources.Load<GameObject>("UIPrefabs/AirshipBattleResultLayer").GetComponent<AS_AirshipBattleResultClass>(); airshipResult.DummyFrame.transform.parent = airshipResult.ScrollAreaClass.contentContainer.transform;	// the rewards' boxes sit beside the frame template in the rewards' scroll content, whose length Show sets for them
		PrefabHidden("UIPrefabs/AirshipBattleResultLayer", "UpEffect", "CloseButton");	// the level-up effect (a level-up only), the close button (after the figures)
		Resources.RegisterPrefab("UIPrefabs/AirshipWorldBossLayer", Types("AS_AirshipWorldBossClass")); StartID("UIPrefabs/AirshipWorldBossLayer", 5006000, "DummyButton");	// A8 the world bosses
		PrefabHidden("UIPrefabs/AirshipWorldBossLayer", "DummyButton");	// a boss's row, the template the bosses' rows are copied from
		AS_AirshipWorldBossClass worldBosses = Resources.Load<GameObject>("UIPrefabs/AirshipWorldBossLayer").GetComponent<AS_AirshipWorldBossClass>(); worldBosses.ScrollAreaClass.name = "ScrollableArea"; Content("UIPrefabs/AirshipWorldBossLayer", "ScrollableArea"); worldBosses.DummyButton.name = "Dummy"; worldBosses.DummyButton.transform.parent = worldBosses.ScrollAreaClass.contentContainer.transform; AS_AirshipWorldBossButtonClass bossRow = worldBosses.DummyButton.GetComponent<AS_AirshipWorldBossButtonClass>(); foreach (GameObject icon in new[] { bossRow.State, bossRow.State1, bossRow.StaminaIcon }) icon.transform.parent = bossRow.transform.Find("ButtonGraphic");	// that row sits in its scroll area's content, where the script also reaches it by path (ScrollableArea/Content/Dummy) to set its state icons (ButtonGraphic/State, State1, StaminaIcon: the row's own)
		Resources.RegisterPrefab("UIPrefabs/AirshipWorldBossAttackLayer", Types("AS_AirshipWorldBossAttackClass"));	// A8 an attack
		PrefabHidden("UIPrefabs/AirshipWorldBossAttackLayer", "DummyDamage");	// a hit's damage, the template the hits' numbers are copied from
		PrefabHidden("UIPrefabs/AirshipWorldBossAttackLayer", "AirshipBeam", "AirshipBeam2", "FadeIOut", "TotalDamageNumber");	// the attack's beams, fade and total, hidden until each in turn
		Resources.RegisterPrefab("UIPrefabs/AirshipWorldBossRewardLayer", Types("AS_AirshipWorldBossRewardClass"));	// A8 the rewards
		PrefabHidden("UIPrefabs/AirshipWorldBossRewardLayer", "DummyButton", "ResourceMulti");	// a reward's box and its icons, templates the rewards are copied from
		AS_AirshipWorldBossRewardClass bossRewards = Resources.Load<GameObject>("UIPrefabs/AirshipWorldBossRewardLayer").GetComponent<AS_AirshipWorldBossRewardClass>(); foreach (GameObject part in new[] { bossRewards.NormalText, bossRewards.CompleteText, bossRewards.DummyButton }) part.transform.parent = bossRewards.ScrollAreaClass.contentContainer.transform;	// the rewards' boxes sit in the rewards' scroll content with the two headings BuildList lays out between them (the completion heading moved down by the participation rows)
		Resources.RegisterPrefab("UIPrefabs/AirshipWorldBossLogLayer", Types("AS_AirshipWorldBossLogClass"));	// A8 the damage log
		PrefabHidden("UIPrefabs/AirshipWorldBossLogLayer", "DummyButton");	// a player's row, the template the log's rows are copied from
		AS_AirshipWorldBossLogClass bossLog = Resources.Load<GameObject>("UIPrefabs/AirshipWorldBossLogLayer").GetComponent<AS_AirshipWorldBossLogClass>(); bossLog.DummyButton.transform.parent = bossLog.ScrollAreaClass.contentContainer.transform;	// the rows sit in the log's content, whose length the log sets for them
		// quests (home menu, jobs Q1-Q3, Q10): worlds, chapters, zone maps, stages, helpers, the party before a quest, the quest shop
		Resources.RegisterPrefab("UIPrefabs/BattleListLayer", Types("AS_BattleListClass"));	// Q1 worlds
		Resources.RegisterPrefab("UIPrefabs/BattleListChapter", "BattleChapterLayer", Types("AS_BattleListChapterClass"));	// Q1 a world's chapters
		PrefabHidden("UIPrefabs/BattleListChapter", "Chapter/Dummy", "Chapter/Dot/Dummy");	// a chapter's page and its dot, templates the chapters' pages and dots are copied from
		Resources.RegisterPrefab("UIPrefabs/BattleListMap", "BattleMapLayer", Types("AS_BattleListMapClass"));	// Q1 a chapter's zones
		PrefabHidden("UIPrefabs/BattleListMap", "Resource");	// the zone button, icons and time that each zone copies
		Resources.RegisterPrefab("UIPrefabs/BattleListMap2", "BattleMapLayer", Types("AS_BattleListMap2Class"));	// Q1 the event zones (new list)
		PrefabHidden("UIPrefabs/BattleListMap2", "BattleScrollableArea/contentContainer/Dummy");	// a zone's row, the template the zones' rows are copied from
		PrefabHidden("UIPrefabs/BattleListMap2", "BattleScrollableArea/contentContainer/Dummy/ButtonGraphic/Time", "BattleScrollableArea/contentContainer/Dummy/IconPlaque");	// a zone's time left and its bonus plaque (drop rate up...), hidden until its event has a time limit or a bonus running
		PrefabHidden("UIPrefabs/BattleListMap2", "NoConDialog");	// its dialog for a zone without continues, hidden until such a zone is tapped
		Resources.RegisterPrefab("UIPrefabs/BattleListStage", "BattleStageLayer", Types("AS_BattleListStageClass"));	// Q1 a zone's stages, stamina
		PrefabHidden("UIPrefabs/BattleListStage", "BattleScrollableArea/contentContainer/Dummy", "IconPlaque");	// a stage's row and its drop-rate plaque, templates the stages' rows are copied from
		Resources.RegisterPrefab("UIPrefabs/EvolveInfoLayer", "InfoLayer", Types("AS_EvolveInfoClass", "AS_BackButtonClass"));	// Q1 a quest's info (a stage's or zone's info button)
		PrefabHidden("UIPrefabs/EvolveInfoLayer", "DummyCondition", "DummyCondition2", "DummyCondition3", "DummyCondition4", "DummyCondition4/Icon", "EvolveIcon", "BannerButton");	// the condition lines, a character's icon and the evolution row, templates its copies are made from; the banner's button, shown once the banner has come
		PrefabHidden("UIPrefabs/EvolveInfoLayer", Enumerable.Range(0, 6).SelectMany(i => new[] { "RecommendIcon" + i, "DropIcon" + i % 5, "DummyCondition2/Element" + (i % 5 + 1), "DummyCondition3/Type" + (i + 1), "EvolveIcon/StuffIcon" + i % 5 }).Distinct().ToArray());	// the recommended and dropped characters' icons, a condition's elements and types, an evolution's materials: each shown for its character, element or type
		AS_EvolveInfoClass questInfo = Resources.Load<GameObject>("UIPrefabs/EvolveInfoLayer").GetComponent<AS_EvolveInfoClass>(); foreach (GameObject part in new[] { questInfo.DummyCondition, questInfo.DummyCondition2, questInfo.DummyCondition3, questInfo.DummyCondition4, questInfo.RecommendLayer, questInfo.DropLayer, questInfo.EvolveLayer }) part.transform.parent = questInfo.InfoLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform; questInfo.EvolveIcon.transform.parent = questInfo.EvolveLayer.transform; foreach (GameObject icon in questInfo.RecommendIcon) icon.transform.parent = questInfo.RecommendLayer.transform; foreach (GameObject icon in questInfo.DropIcon) icon.transform.parent = questInfo.DropLayer.transform;	// its sections (the conditions, the recommended and dropped characters with their icons, the evolutions with their rows) sit in its scroll content, down which coSetInfo places them and whose length it sets
		Resources.RegisterPrefab("UIPrefabs/AssistLayer", "AssistsLayer", Types("AS_AssistsClass"));	// Q2 helpers
		Content("UIPrefabs/AssistLayer", "ScrollableArea"); PrefabHidden("UIPrefabs/AssistLayer", "ScrollableArea/Content/Dummy");	// a helper's row, the template the helpers' rows are copied from
		Resources.RegisterPrefab("UIPrefabs/BattleListParty", "BattlePartyLayer", Types("AS_BattleListPartyClass"));	// Q3 the party, start
		Resources.RegisterPrefab("UIPrefabs/ShopQuestListLayer", Types("AS_ShopQuestListClass"));	// Q10 the quest shop
		PrefabHidden("UIPrefabs/ShopQuestListLayer", "ScrollableArea/contentContainer/Dummy", "ScrollableArea/contentContainer/Dummy2");	// a quest's and a series' rows, templates the quests' rows are copied from
		PrefabHidden("UIPrefabs/ShopQuestListLayer", "Confirm");	// its buy dialog, hidden until a quest is tapped
		foreach (string row in new[] { "Dummy", "Dummy2" }) PrefabHidden("UIPrefabs/ShopQuestListLayer", "ScrollableArea/contentContainer/" + row + "/Quest1", "ScrollableArea/contentContainer/" + row + "/Quest2", "ScrollableArea/contentContainer/" + row + "/Quest3", "ScrollableArea/contentContainer/" + row + "/CloseButton");	// a row holds no series panel (its three quests and NO button are the series layer's, whose Quest1 the row's class looks for): none shows
		Resources.RegisterPrefab("UIPrefabs/ShopQuestSeriesLayer", Types("AS_ShopQuestButtonClass", "UIFadeInOut"));	// Q10 a series' quests (a series row's Button2Click): the quest page, whose NO (CloseClick) closes it
		foreach (string quest in new[] { "Quest1", "Quest2", "Quest3" }) PrefabHidden("UIPrefabs/ShopQuestSeriesLayer", quest, quest + "/Quest1", quest + "/Quest2", quest + "/Quest3", quest + "/CloseButton");	// its three quests' buttons, hidden until the series' quests show them; each holds no page of its own, as the list's rows
		// battle: the battle main (it finds its cameras, panels and buttons by name), the icon loader (its item bar), the short message line; result: exp, rank, drops, new characters (the icon loader; its boxes ask whether it is a character list; the story player and the cameras the ending story uses), the short message line
		Engine.RegisterScene("AS_BattleScene", () => { Data(settings); Engine.Root("BattleMain", Types("AS_BattleMainClass")); Hidden("BattleMain", "sectionPanel", "bossPanel", "clearPanel", "failPanel", "timeoutPanel", "ReviveDialog", "ConfirmLayer", "itemOverlay", "fullOverlay", "cutInBG", "quickCharInfo", "blackCover", "detailCharInfo/CharBasicInfo/StatusDetails/Dummy"); Engine.Root("AssetsBundleManage", typeof(AS_AssetsBundleManageClass)); Engine.Root("Message", typeof(AS_MessageClass)); BattleCharBases(); });
		Engine.RegisterScene("AS_BattleResultScene", () => { Data(settings); BoxesAsk(Engine.Root("BattleResult", Types("AS_BattleResultClass"))); Hidden("BattleResult", "CharIcon", "HeartBarLayer", "HomeButton", "SellModeButton", "loadingUI", "rankUpObject"); ResultSellButtons(); Engine.Root("AssetsBundleManage", typeof(AS_AssetsBundleManageClass)); Engine.Root("DramaMain", Types("AS_Drama")); Engine.Root("Message", typeof(AS_MessageClass)); foreach (string camera in new[] { "tk2dCamera", "tk2dCamera MainUI" }) Engine.Root(camera).transform.Find("Anchor (MiddleCenter)"); });

		Resources.RegisterPrefab("BattleButton/BattleBasicButton", Types("AS_BattleButtonClass"));	// a party member's button in battle
		// its face, HP bar and figures where the info mode's detail (AS_DetailCharInfo) copies them from: CharFace, GameObject/HP color, HP color barrier, TextHP, TextSP
		AS_BattleButtonClass member = Resources.Load<GameObject>("BattleButton/BattleBasicButton").GetComponent<AS_BattleButtonClass>();
		member.charFace.name = "CharFace"; member.hpBarColor.name = "HP color"; member.hpBarColorBarrier.name = "HP color barrier"; member.textHP.name = "TextHP"; member.textSP.name = "TextSP";
		foreach (GameObject part in new[] { member.hpBarColor, member.hpBarColorBarrier, member.textHP.gameObject, member.textSP.gameObject }) part.transform.parent = member.transform.Find("GameObject");
		Resources.RegisterPrefab("BattleButton/BattleItemButton", Types("AS_BattleItemClass"));	// an item's button in battle
		Resources.RegisterPrefab("UIPrefabs/BattleMenuLayer", Types("AS_BattleMenuClass"));	// the pause menu in battle
		PrefabHidden("BattleTutorial/BattleTutorialUI", "TutorialPageBar/Dot/Dummy");	// the battle's help and tutorial: a page's dot, the template the pages' dots are copied from
		// home's screens, each a layer prefab its class instantiates in CreateUI
		Resources.RegisterPrefab("UIPrefabs/MainInfoLayer", Types("AS_MainInfoClass"));	// home panel: leader art, the pop-up schedule
		Resources.RegisterPrefab("UIPrefabs/ShortCutLayer", Types("AS_ShortCutClass"));	// side icons with badges
		PrefabHidden("UIPrefabs/ShortCutLayer", "Achievement");	// its achievements icon, hidden until Show finds them on
		AS_ShortCutClass shortCut = Resources.Load<GameObject>("UIPrefabs/ShortCutLayer").GetComponent<AS_ShortCutClass>();	// the present count's badge sits in its Present icon, as the friend one's (Friend/CountBG)
		shortCut.PresentCountBG.name = "CountBG"; shortCut.PresentCountBG.transform.parent = shortCut.transform.Find("Present");
		Resources.RegisterPrefab("UIPrefabs/BannerLayer", Types("AS_BannerClass"));	// banners
		PrefabHidden("UIPrefabs/BannerLayer", "ScrollAreaPage/Dummy", "ScrollAreaPage/Dot/Dummy");	// a banner's page and its dot, templates the banners' pages and dots are copied from
		Resources.RegisterPrefab("UIPrefabs/NoticeLayer");	// notices: the layer, whose NoticeMainClass child holds the script (its rows look it up there)
		GameObject notice = Resources.Load<GameObject>("UIPrefabs/NoticeLayer");
		notice.transform.Find("NoticeMainClass").gameObject.AddComponent<AS_NoticeMainClass>().NoticeLayer = notice;
		Content("UIPrefabs/NoticeLayer", "ScrollableArea"); PrefabHidden("UIPrefabs/NoticeLayer", "ScrollableArea/Content/Dummy", "ScrollableAreaDetail/contentContainer/Detial/Content");	// a notice's row and a line of its detail, templates the rows and lines are copied from
		Resources.RegisterPrefab("UIPrefabs/LoginBonusLayer", typeof(AS_LoginBonusClass));	// daily login bonus
		PrefabHidden("UIPrefabs/LoginBonusLayer", "Stamp/Dummy", "Stamp/DummyResource");	// its day slot and gift icons, templates the days are copied from
		Resources.RegisterPrefab("UIPrefabs/WelcomeBackBonusLayer", typeof(AS_WelcomeBackBonusClass));	// welcome-back bonus
		PrefabHidden("UIPrefabs/WelcomeBackBonusLayer", "Stamp/Dummy", "Stamp/DummyResource");	// its day slot and gift icons, templates as the login bonus's
		Resources.RegisterPrefab("UIPrefabs/VIPServiceLayer", Types("AS_VIPServiceClass"));	// VIP service
		PrefabHidden("UIPrefabs/VIPServiceLayer", "BonusList");	// its login bonus list, hidden until its button swaps it for the status
		Resources.RegisterPrefab("UIPrefabs/VIPBonusLayer", typeof(AS_VIPLoginBonusClass));	// VIP login bonus list
		PrefabHidden("UIPrefabs/VIPBonusLayer", "BonusList/Dummy", "BonusList/DummyResource");	// its day slot and gift icons, templates as the login bonus's
		Resources.RegisterPrefab("UIPrefabs/AgeConfirmLayer", typeof(AS_AgeConfirmClass));	// age bracket before purchases
		PrefabHidden("UIPrefabs/AgeConfirmLayer", "ChooseAge", "ParentalPermission", "Limit", "NoConfirm");	// its steps, hidden until each is shown
		Resources.RegisterPrefab("UIPrefabs/AudioOptionLayer", Types("AS_AudioOptionLayer"));	// sound volumes, a slider each that sends its change to the layer
		foreach (string volume in new[] { "Main", "BGM", "SFX", "Voice" }) Slider(Resources.Load<GameObject>("UIPrefabs/AudioOptionLayer"), (volume == "Main" ? "MainVolume" : volume) + "Scroll", "change" + volume + "Volume");
		Resources.RegisterPrefab("UIPrefabs/ItemCodeLayer", Types("AS_ItemCodeClass"));	// gift code
		Resources.RegisterPrefab("UIPrefabs/PlayerInfoLayer", Types("AS_PlayerInfoClass"));	// profile: rename, titles, share
		// its EntertainFriend panel enters a friend's invite code (AS_EntertainFriendClass: the panel is its layer), shown when the server enables it
		GameObject entertain = Resources.Load<GameObject>("UIPrefabs/PlayerInfoLayer").transform.Find("EntertainFriend").gameObject;
		entertain.AddComponent<AS_EntertainFriendClass>().EntertainLayer = entertain;
		PrefabHidden("UIPrefabs/PlayerInfoLayer", "Share", "Share/FBButton", "Share/TwtButton");	// its share panel and buttons, hidden until ShareClick shows them
		PrefabHidden("UIPrefabs/PlayerInfoLayer", "DummyButton");	// a title's row, the template the titles' rows are copied from
		AS_PlayerInfoClass playerInfo = Resources.Load<GameObject>("UIPrefabs/PlayerInfoLayer").GetComponent<AS_PlayerInfoClass>(); playerInfo.ScrollAreaClass.transform.parent = playerInfo.TextMeshTitleName.transform.parent = playerInfo.PlayerTitleLayer.transform; playerInfo.DummyButton.transform.parent = playerInfo.SelectIcon.transform.parent = playerInfo.ScrollAreaClass.contentContainer.transform;	// the titles' list, its mark of the title in use and that title's name are inside the titles' panel (shown only with titles on), the rows and the mark in the list's content
		Resources.RegisterPrefab("UIPrefabs/OtherInfoLayer", Types("AS_OtherInfoClas"));	// "other" menu
		Resources.RegisterPrefab("UIPrefabs/CommunicationLayer", typeof(AS_CommunicationClass));	// web pages (official site, wiki, social)
		Resources.RegisterPrefab("UIPrefabs/StaffLayer", typeof(AS_StaffClass));	// staff credits
		PrefabHidden("UIPrefabs/StaffLayer", "TextList/TextT", "TextList/Text");	// a heading and a name, templates the credits' lines are copied from
		Resources.RegisterPrefab("UIPrefabs/RegulationLayer", typeof(AS_RegulationClass));	// regulation dialog
		PrefabHidden("UIPrefabs/RegulationLayer", "ScrollableArea/contentContainer/Dummy");	// a line, the template the text's lines are copied from
		PrefabHidden("UIPrefabs/RegulationLayer", "BG/Title0", "BG/Title1", "BG/Title5", "BG/Title6");	// its titles, hidden until ShowEffect shows the text's one
		Resources.RegisterPrefab("UIPrefabs/ReportDialogLayer", "ReportLayer", typeof(AS_ReportDialogClass));	// report dialogs (their ReportLayer is the root)
		PrefabHidden("UIPrefabs/ReportDialogLayer", "ButtonJp", "ButtonTc");	// its buttons of each language, hidden until Show shows the player's
		PrefabHidden("UIPrefabs/ReportDialogLayer", "ScrollableArea/contentContainer/Dummy");	// a line, the template the text's lines are copied from
		Resources.RegisterPrefab("UIPrefabs/ReportDialog2Layer", "ReportLayer", typeof(AS_ReportDialog2Class));
		PrefabHidden("UIPrefabs/ReportDialog2Layer", "ConfirmLayer/ScrollableArea/contentContainer/Dummy");	// a line, the template the text's lines are copied from
	}

	/// <summary>The persistent "Data" root that the first scenes hold (a later copy destroys itself; built here only
	/// when none is alive, as a start from any scene finds it): the global data with the server addresses of the
	/// settings, the project setting (built in English) and the tables read through their Awake-set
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
			typeof(AS_GachaBannerDefine), typeof(AS_ShopBannerDefine), typeof(AS_StaffTable), typeof(AS_RegulationTable), typeof(AS_WelcomeBackGiftTable) })
			Child(data, t.Name, t);
		foreach (Type t in new[] { typeof(AS_AirShipDefine), typeof(AS_AirShipDeviceTable), typeof(AS_AirShipSkillTable), typeof(AS_AirshipQuestTable),
			typeof(AS_AirShipEnemyTable), typeof(AS_AirShipWorldBossTable) })	// the airship tables (AS_DownLoadPatchClass waits on them)
			Child(data, t.Name, t);
		Child(data, "GachaList", typeof(AS_GachaList));	// the gachas of the server's list (a scene object: its Start empties it)
		Child(data, "AS_PlayerTitleTable", typeof(AS_PlayerTitleTable));	// the player titles (profile)
		Child(data, "EntertainBannerTable", typeof(AS_EntertainBannerTable));	// the invite code's banners (the player-info screen's EntertainFriend panel)
		// the event and item tables: achievements, point and raid events, weapons, explore
		foreach (Type t in Types("AS_AchievementsTable", "AS_PointEventTableClass", "AS_RaidEventTableClass", "AS_RaidBossInfoTable",
			"MS_WeaponTable", "MS_WeaponLevelTable", "MS_Explore2Table", "MS_Explore2ItemPoolTable", "MS_ExploreSkillTable"))
			Child(data, t.Name, t);
		Child(data, "AS_QuestInfoTable", typeof(AS_QuestInfoTable));	// the quests (the quest screens read them as they open)
		Child(data, "TerrainStateTable", typeof(AS_TerrainStateTable));	// the terrain states a quest's sections launch in battle (only a patch download reloads it)
		// the bingo card, the gift exchange shops (old and new) and the smelting tables
		foreach (Type t in Types("AS_TicTacToeTable", "AS_GiftExchangeTable", "MS_GiftExchangeTable", "MS_SmeltingItemTable", "MS_SmeltingLevelTable", "MS_SmeltingPoolTable"))
			Child(data, t.Name, t);
		// the characters' dramas (the album's story list and the status page read them at once)
		Child(data, "MS_CharDramaTable", typeof(MS_CharDramaTable));
		Child(data, "MS_CharHeartGift", typeof(MS_CharHeartSettingTable));	// the heart levels (the character list's tiles read them as it opens)
		Child(data, "SkillTable", typeof(AS_SkillTable));	// the skills (the terrain skill screen reads its base's skill as it opens)
	}

	/// <summary>The battle field's 3x3 slots a side (BattleCharBase01-09 the player's, 11-19 the enemy's: front row 1-3,
	/// middle 4-6, back 7-9; the columns across), where the battle places the characters; the UI camera with its boss warning
	/// (held hidden) and the party buttons' places.</summary>
	static void BattleCharBases()
	{
		for (int side = 0; side < 2; side++)
			for (int slot = 0; slot < 9; slot++)
				Engine.Root("BattleCharBase" + (side * 10 + slot + 1).ToString("D2")).transform.position =
					new Vector3((side == 0 ? -1 : 1) * (3f + 2.5f * (slot / 3)), 1.5f - 1.5f * (slot % 3), 0f);
		// the UI camera, whose tk2dCamera makes a world unit a screen pixel (the buttons' swipes are read in pixels), and
		// the party buttons' places on it, a grid as the characters' (a button dragged onto another place moves there)
		Engine.Root("tk2dCamera", typeof(Camera)).GetComponent<Camera>().orthographicSize = Screen.height / 2f;
		Hidden("tk2dCamera", "Anchor (MiddleCenter)/Warning");	// the boss warning, shown only as the boss's section comes
		for (int slot = 0; slot < 9; slot++)
			Engine.Root("CharButtonBase" + (slot + 1)).transform.position = new Vector3(300f - 300f * (slot / 3), -100f - 110f * (slot % 3), 0f);
	}

	/// <summary>The top bar (its quest button) and its figures as the home scene holds them (the screen reads the shown money back as a number).</summary>
	static void TopBarFigures()
	{
		// its Awake looks for the old town and battle-list roots, which this scene does not hold (the quest list is a layer made on demand)
		foreach (string old in new[] { "TownMainClass", "BattleListMain" }) Engine.Root(old).SetActive(false);
		Transform bar = Engine.Root("TopBar", typeof(AS_TopBarClass)).transform;
		foreach (string figure in new[] { "TextMoney", "TextMagicStone" })
			bar.Find(figure).GetComponent<tk2dTextMesh>().text = "0";
	}

	/// <summary>Where the texts of a prefab's object (its root, or the child at that path) start in the string table: its
	/// UITextMeshClass's StartID, as the prefab holds it (the screen reads its texts at StartID + n).</summary>
	static void StartID(string prefab, int startID, string child = null)
	{
		Resources.PrefabValues(prefab, go => (child == null ? go.transform : go.transform.Find(child)).GetComponent<UITextMeshClass>().StartID = startID);
	}

	/// <summary>The layers of a scene's root that the scene holds hidden until its script shows them.</summary>
	static void Hidden(string root, params string[] layers)
	{
		foreach (string layer in layers) GameObject.Find(root).transform.Find(layer).gameObject.SetActive(false);
	}

	/// <summary>The result's sell layer hides the result's Done and Sell buttons while characters are chosen to sell, and shows them after
	/// (AS_BattleResultCharSell.homeButton, sellModeButton): the result's own HomeButton and SellModeButton, not placeholders of its own.</summary>
	static void ResultSellButtons()
	{
		AS_BattleResultClass result = GameObject.Find("BattleResult").GetComponent<AS_BattleResultClass>();
		AS_BattleResultCharSell seller = result.transform.Find("CharSellLayer").GetComponent<AS_BattleResultCharSell>();
		seller.homeButton = result.HomeButton = result.transform.Find("HomeButton").gameObject;
		seller.sellModeButton = result.SellModeButton = result.transform.Find("SellModeButton").gameObject;
	}

	/// <summary>A screen whose character boxes ask which screen holds them (AS_CharacterBoxButtonClass.ButtonClick and its hold and lock:
	/// a character list, the explore detail, a gift exchange goods row, the explore character list, the airship crew list): it holds
	/// none of those but its own, so none is gained there in its place.</summary>
	static GameObject BoxesAsk(GameObject screen, Type own = null)
	{
		return Engine.Lacks(screen, new[] { typeof(AS_CharacterListBaseClass), typeof(MS_Explore2DetailClass), typeof(MS_GiftExchangeButtonClass), typeof(MS_Explore2CharListClass), typeof(AS_AirshipCharListClass) }.Where(t => t != own).ToArray());
	}

	/// <summary>What a prefab holds hidden until its script shows it (a dialog, a template its rows are copied from).</summary>
	static void PrefabHidden(string prefab, params string[] children)
	{
		foreach (string child in children) Resources.Load<GameObject>(prefab).transform.Find(child).gameObject.SetActive(false);
	}

	/// <summary>A prefab's scroll area whose content object (its contentContainer) the prefab names "Content", as its scripts
	/// also reach the rows there by path: one object, not a second placeholder.</summary>
	static void Content(string prefab, string area)
	{
		Resources.Load<GameObject>(prefab).transform.Find(area).GetComponent<tk2dUIScrollableArea>().contentContainer.name = "Content";
	}

	/// <summary>The menu bar's three sub-bars and the numbered buttons each holds (the team and other menus look their buttons up by
	/// number until one is missing).</summary>
	static void SubBars(GameObject menuBar)
	{
		int[] buttons = { 9, 10, 6 };
		for (int bar = 0; bar < 3; bar++)
		{
			GameObject sub = new GameObject("SecondButtonBar" + (bar + 1), typeof(UIFadeInOut));
			sub.transform.parent = menuBar.transform;
			sub.SetActive(false);	// hidden until its button opens it
			for (int button = 1; button <= buttons[bar]; button++)
				Engine.Root(button.ToString("D2") + " BasicButton").transform.parent = sub.transform;
		}
	}

	/// <summary>The slider at the path under the target, wired as its prefab holds it: moved, it sends the method to the target.</summary>
	static void Slider(GameObject target, string path, string method)
	{
		tk2dUIScrollbar slider = target.transform.Find(path).GetComponent<tk2dUIScrollbar>();
		slider.SendMessageTarget = target;
		slider.SendMessageOnScrollMethodName = method;
	}

	static GameObject Child(GameObject parent, string name, Type component)
	{
		GameObject go = Engine.Root(name, component);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>The game's classes of these names.</summary>
	static Type[] Types(params string[] names)
	{
		return names.Select(n => typeof(AS_GlobalData).Assembly.GetType(n, true)).ToArray();
	}
}
