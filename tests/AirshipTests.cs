// Airship mode (jobs A1-A8): the shipped airship tables, the device level rule, the airship battle's damage rule.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test runs inside a using TestGame block and ends by reading Engine.Exceptions, so an error
/// thrown anywhere in the run fails the test even when the asserted values match.
/// </summary>
public class AirshipTests
{
	// the airship tables as the persistent data object holds them, loaded from the shipped Resources/GameData
	static void LoadTables()
	{
		// All six table components sit on one GameObject. Tests read them only through each
		// class's Instance() after this method returns.
		GameObject data = new GameObject("AirshipData");
		data.AddComponent<AS_AirShipDefine>();
		data.AddComponent<AS_AirShipDeviceTable>();
		data.AddComponent<AS_AirShipSkillTable>();
		data.AddComponent<AS_AirshipQuestTable>();
		data.AddComponent<AS_AirShipEnemyTable>();
		data.AddComponent<AS_AirShipWorldBossTable>();
		// This half second of engine time lets the components' loading run. Reading an Instance()
		// before this call would look at tables that have not loaded yet.
		Engine.Run(0.5f);
	}

	[Fact]
	public void ShippedAirshipTablesLoadInTheFormTheirLoadersRead()
	{
		using (new TestGame())
		{
			LoadTables();
			Assert.Empty(Engine.Exceptions);
			// One value is checked from each table, so a change in a shipped file's shape fails
			// here first rather than deep inside a battle test.
			Assert.Equal(502, AS_AirShipDefine.Instance().expItemID);
			// Element 0 must have a row: a ship whose devices have no majority element looks up
			// element 0.
			Assert.NotNull(AS_AirShipDefine.Instance().FindAction(0));	// the ship with no majority element
			Assert.Equal(2, AS_AirShipDefine.Instance().FindAction((int)AS_Element.ELE_WATER).element);
			// Every device from 1 to 8 has five level rows, indices 0 to 4. This matches
			// FindExpDefineIndexByExp capping at 4.
			for (int device = 1; device <= 8; device++)
				Assert.Equal(5, AS_AirShipDeviceTable.Instance().FindDevice(device).statTable.Count);
			// Index 4 is the hull's top level.
			Assert.Equal(5000, AS_AirShipDeviceTable.Instance().FindDevice(99).statTable[4].stat.HP);	// the hull
			Assert.Equal(6, AS_AirShipSkillTable.Instance().FindCaptainSkill(3));
			Assert.Equal(AS_SkillTargetType.FRACTION, AS_AirShipSkillTable.Instance().Find(4).target);
			AS_AirShipQuestDefine quest = AS_AirshipQuestTable.Instance().Find(1);
			// Point 2 of quest 1 branches to points 3 and 4. The quest test picks point 4 at that
			// branch.
			Assert.Equal(new List<int> { 3, 4 }, quest.pointList[2].nextPoint);
			Assert.Equal(4000, AS_AirShipEnemyTable.Instance().Find(3).stat.HP);
			Assert.Equal(200000, AS_AirShipWorldBossTable.Instance().Find(1).hp);
		}
	}

	[Fact]
	public void DeviceLevelIsTheLastLevelWhoseExpIsReached()
	{
		using (new TestGame())
		{
			LoadTables();
			AS_AirShipDefine define = AS_AirShipDefine.Instance();
			// The threshold counts once it is reached: 99 exp gives index 0, and exactly 100 gives
			// index 1. The screens show index + 1 as the level, so device 2's 150 exp is "level
			// 2".
			Assert.Equal(0, define.FindExpDefineIndexByExp(99));
			Assert.Equal(1, define.FindExpDefineIndexByExp(100));
			Assert.Equal(2, define.FindExpDefineIndexByExp(599));
			// Any exp past the last threshold stays at the top index, never past it.
			Assert.Equal(4, define.FindExpDefineIndexByExp(100000));	// capped at the top level
			Assert.Equal(200, define.FindExpDefine(1).expDef);		// exp from level 2 to level 3
		}
	}

	// a ship of the airship battle with its stats and element
	static AS_AirshipBattleAIClass Ship(int hp, int def, AS_Element element)
	{
		// Each ship is a fresh GameObject, so no HP lost in one assertion carries into the next.
		// HP and DEF are set before ValiFinalStat, and the element last.
		AS_AirshipBattleAIClass ship = new GameObject("Ship").AddComponent<AS_AirshipBattleAIClass>();
		ship.SetStat(new AS_LevelStat { HP = hp, DEF = def });
		ship.ValiFinalStat();
		ship.SetElement((int)element);
		return ship;
	}

	[Fact]
	public void BattleDamageIsCutByDefenseAndElement()
	{
		using (new TestGame())
		{
			// Defense divides the damage by 1 + DEF/25000. So 6250 DEF gives 1000 / 1.25 = 800,
			// 25000 DEF would halve it, and 0 DEF leaves it whole.
			Assert.Equal(800, Ship(10000, 6250, AS_Element.ELE_NONE).AddDamage(1000, (int)AS_Element.ELE_FIRE));	// 1000 / (1 + 6250/25000)
			// With the third argument true, the same 6250 DEF takes nothing off.
			Assert.Equal(1000, Ship(10000, 6250, AS_Element.ELE_NONE).AddDamage(1000, 0, true));				// defense ignored
			// With DEF 0, each result is the element factor times 1000: water on fire is 1.3, fire
			// on water is 0.7, and dark on dark is 0.85.
			Assert.Equal(1300, Ship(10000, 0, AS_Element.ELE_FIRE).AddDamage(1000, (int)AS_Element.ELE_WATER));	// water beats fire
			Assert.Equal(700, Ship(10000, 0, AS_Element.ELE_WATER).AddDamage(1000, (int)AS_Element.ELE_FIRE));
			Assert.Equal(850, Ship(10000, 0, AS_Element.ELE_DARK).AddDamage(1000, (int)AS_Element.ELE_DARK));
			// 800 damage on 500 HP clamps at 0. The loss test below relies on HP being exactly 0.
			AS_AirshipBattleAIClass ship = Ship(500, 0, AS_Element.ELE_NONE);
			ship.AddDamage(800, 0);
			Assert.Equal(0, ship.GetHP());	// never below zero
		}
	}

	// an airship battle (UIPrefabs/AirshipBattleLayer) against one enemy, fought to its end
	static AS_AirshipBattleClass Fight(int enemy)
	{
		LoadTables();
		// Show's icons are loaded through this manager, so it must exist before CreateUI and Show.
		new GameObject("AssetsBundle").AddComponent<AS_AssetsBundleManageClass>();	// the home scene's icon loader
		AS_AirshipBattleClass.CreateUI();
		AS_AirshipBattleClass.instance.Show(enemy, new float[] { 1, 1, 1, 1 });
		// A hundred seconds are run in one go. Enemies 1 and 4 both reach an end within it, which
		// the isFinish asserts check.
		Engine.Run(100f);
		return AS_AirshipBattleClass.instance;
	}

	[Fact]
	public void BattleIsWonWhenTheEnemyShipFallsInTime()
	{
		using (new TestGame())
		{
			AS_AirshipBattleClass battle = Fight(1);
			Assert.True(battle.isFinish);
			Assert.True(battle.isWin);
			// The HP left after a win is held in the global airship data, not on the battle
			// object.
			Assert.True(AS_GlobalData.Instance.airshipData.AirshipHP > 0);	// the ship's HP is carried to the next battle of the route
		}
	}

	[Fact]
	public void BattleIsLostWhenTheShipFalls()
	{
		using (new TestGame())
		{
			AS_AirshipBattleClass battle = Fight(4);
			Assert.True(battle.isFinish);
			Assert.False(battle.isWin);
			// A loss leaves the carried HP at exactly 0, the clamp shown above.
			Assert.Equal(0, AS_GlobalData.Instance.airshipData.AirshipHP);
		}
	}

	// ---------- the jobs, from the start with a saved player, through loading to home ----------

	// home with the airship on: the start's replies plus the player's airship (device 1 crewed by 501, device 2 at level 2, skill 1
	// at level 2) and his tickets (502: exp tickets, 501: flight miles)
	static TestGame Home(TestGame game, string tickets, params string[] commands)
	{
		// StartReplies runs first. The airship keys then go into as_enter_game's reply along with
		// the start's own keys.
		game.StartReplies();
		// The tickets string is spliced inside the exGachaTicket braces: pass "" for none or
		// "\"502\": 1000" for an id and count pair. In the party, 501 fills the first of device
		// 1's five slots and the zeros are empty slots.
		game.ReplyKeys("as_enter_game", @"""airshipEnabled"": 1, ""exGachaTicket"": { " + tickets + @" },
			""airship"": { ""party"": { ""1"": [501, 0, 0, 0, 0] }, ""device"": { ""2"": { ""exp"": 150 } }, ""skill"": { ""1"": { ""exp"": 100 }, ""2"": { ""exp"": 0 } } }");
		// Each wait gives a scene time to load before the next tap. The shortcut's tap lands on
		// the hangar.
		game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_ShortCutClass AirshipButtonClick", "wait 2");
		return game.Do(commands);
	}

	// the main story's chapter 1: its quests are the rows #2 (quest 1) and #3 (quest 2)
	static readonly string[] Quests = { "tap AS_AirshipClass QuestButtonClick", "tap AS_AirshipQuestMenuClass MainButtonClick", "tap AS_AirshipQuestButtonClass ButtonClick" };

	/// <summary>
	/// This takes the last request of that name. When none was sent, List.FindLast returns null,
	/// which the refusal tests assert.
	/// </summary>
	static GameServer.Request Posted(TestGame game, string name) { return game.Server.Received.FindLast(r => r.Name == name); }

	[Fact]
	public void A1_A4_HangarShowsTheShipAndItsTotalPower()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game, "", "screen");
			AS_AirshipClass hangar = AS_AirshipClass.instance;	// the exp tickets' icon and the flight miles' are two icons, each its own ticket's
			// The texture names are ticket ids 502 and 501, the same ids the tickets string in
			// Home uses.
			Assert.Equal("Ticket502", hangar.ExpItemIcon.IconRenderer.material.mainTexture.name);
			Assert.Equal("Ticket501", hangar.FlightMilesIcon.IconRenderer.material.mainTexture.name);
			Assert.DoesNotContain(hangar.transform.Cast<Transform>(), t => t.gameObject.activeSelf && t.name.StartsWith("CharIcon"));	// the crews' characters stand in their devices' slots (501 in device 1's), no blank one at the hangar's root
			Assert.Equal("3", hangar.CharIcon[1].name);
			// The crew icon is parented to its device slot, not to the hangar's root.
			Assert.Same(hangar.ShipDeviceSlot[1].transform, hangar.CharIcon[1].transform.parent);
			game.Do("tap AS_AirshipClass StaticButtonClick", "wait 1", "screen");
			Assert.Contains("AirshipBattleTeamLayer(Clone)/DeviceLayer/Text2: 2", game.Output);	// device 2 with 150 exp is at level 2
			Assert.Contains("AirshipBattleTeamLayer(Clone)/PowerTotal: 3,565", game.Output);	// the devices' stats and 501's crewing device 1
			// Opened from the hangar, the team screen only shows power, so its Cancel button stays
			// hidden.
			Assert.False(AS_AirshipBattleTeamClass.instance.transform.Find("CancelButton").gameObject.activeSelf);	// the power alone: no Yes or No
			// Going back to the title and in again reloads the airship from the enter-game reply.
			// The same total proves the ship is rebuilt from it, not kept from the first pass.
			game.Do("tap AS_AirshipBattleTeamClass CloseButtonClick", "tap AS_MainButtonBarClass ItemCodeButtonClick", "wait 2", "tap AS_ItemCodeClass BackTitleButtonClick", "wait 3",
				"tap AS_TitleClass StarButtonClick", "wait 15", "tap AS_ShortCutClass AirshipButtonClick", "wait 2", "tap AS_AirshipClass StaticButtonClick", "wait 1");
			// This is read from the live screen, since no "screen" command ran in this pass to
			// fill game.Output.
			Assert.Contains("AirshipBattleTeamLayer(Clone)/PowerTotal: 3,565", EngineConsole.Screen());	// back to the title and in again: the same ship
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A1_AShipWithMostDevicesUncrewedShowsNoElement()
	{
		using (var game = new TestGame(server: true))
		{
			// With one device of eight crewed there is no majority element, which is the element-0
			// row checked in the table test.
			Home(game, "", "tap AS_AirshipClass StaticButtonClick", "wait 1");	// device 1 crewed, the other 7 without an element
			Assert.True(AS_AirshipBattleTeamClass.instance.ShipElementNone.activeSelf);
			Assert.False(AS_AirshipBattleTeamClass.instance.ShipElement.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A2_CrewIsAssignedAndCleared()
	{
		using (var game = new TestGame(server: true))
		{
			// The reply is queued before the taps, so it is there when OK posts the party.
			game.Reply("as_set_airship_party", "{\"party\": [502]}");	// the slot's new crew
			Home(game, "", "tap AS_AirshipClass ShipDevice3ButtonClick", "screen", "tap AS_AirshipTeamClass EditButton");
			Assert.Equal(3, TestGame.Shown(AS_AirshipCharListClass.instance.ScrollAreaClass.contentContainer.transform));	// the 3 characters' boxes, in the list's content (its scroll moves and checks them there)
			// 503 is picked and then unpicked, leaving only 502. That is why charUID0 is 502 and
			// no charUID1 is sent.
			foreach (int uid in new[] { 503, 502, 503 })	// each box as its button sends the tap; a second tap takes 503 off
				AS_AirshipCharListClass.instance.GetComponentsInChildren<AS_CharacterBoxButtonClass>().Single(b => b.charUID == uid).ButtonClick();
			game.Do("tap AS_AirshipCharListClass OkButtonClick", "wait 1");
			AS_AirshipTeamClass.instance.GetComponentsInChildren<AS_CharacterBoxButtonClass>().Single(b => b.charUID == 502).ButtonClick();	// his crew slot's box: no list holds it there
			Assert.Contains("AirshipTeamLayer(Clone)/TitleText: Hull", game.Output);	// device 3, in the screen's texts
			Assert.Equal("3", Posted(game, "as_set_airship_party").Fields["slot"]);
			Assert.Equal("502", Posted(game, "as_set_airship_party").Fields["charUID0"]);
			Assert.False(Posted(game, "as_set_airship_party").Fields.ContainsKey("charUID1"));
			// A second reply is queued for the clear, since the first has already been used.
			game.Reply("as_set_airship_party", "{\"party\": []}");
			game.Do("tap AS_AirshipTeamClass ClearButtonClick", "wait 1");
			// The cleared slots are all zeros, and zero UIDs are not sent as fields at all.
			Assert.False(Posted(game, "as_set_airship_party").Fields.ContainsKey("charUID0"));	// five zeros: none sent
			AS_AirshipTeamClass.instance.CharSlot[4].GetComponent<AS_CharacterBoxButtonClass>().ButtonClick();	// a slot never crewed: its box does nothing
			Assert.True(AS_CharStatusClass.instance == null);	// (a page a past test left is destroyed)
			// The sort type is set directly before the list reopens, so the list builds its type
			// headings.
			AS_GlobalData.Instance.charSortType = AS_Define.SORT_TYPE;	// sorted by type (as the character list left it): the list opens with a heading a type, each with the type sprites the list loads (TypeTextSpriteCollection, English or Chinese)
			game.Do("tap AS_AirshipTeamClass EditButton", "wait 2");
			tk2dSprite[] headings = AS_AirshipCharListClass.instance.ScrollAreaClass.contentContainer.GetComponentsInChildren<tk2dSprite>().Where(s => s.name == "TitleType(Clone)").ToArray();
			Assert.Equal(3, headings.Length);	// the 3 characters' types
			Assert.Same(AS_AirshipCharListClass.instance.SortTitle, AS_AirshipCharListClass.instance.transform.Cast<Transform>().Single(t => t.name == "SortTitle").gameObject);	// its one sort title, the one it copied in
			Assert.All(headings, s => Assert.Same(AS_AirshipCharListClass.instance.TypeCollectionData, s.Collection));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A3_DeviceUpgradeIsPostedAndRefusedWithoutMoney()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game, "\"502\": 1000");
			// At 1000 money the upgrade to level 3, which costs 2,000, is refused. The OK button's
			// collider is disabled so it cannot be tapped.
			AS_GlobalData.Instance.playerData.playerMoney = 1000;	// level 3 costs 2,000 and 150 exp tickets
			game.Do("tap AS_AirshipClass ShipDevice2ButtonClick", "tap AS_AirshipTeamClass LevelUpButtonClick", "screen");
			Assert.Contains("DecText: Not enough money.", game.Output);
			Assert.False(AS_AirshipDeviceUpgradeDlgClass.instance.OKButton.GetComponent<BoxCollider>().enabled);
			// 25000 covers the cost, and the exp tickets come from the 1000 given in Home.
			AS_GlobalData.Instance.playerData.playerMoney = 25000;
			game.Do("tap AS_AirshipTeamClass LevelUpButtonClick");
			Assert.True(AS_AirshipDeviceUpgradeDlgClass.instance.OKButton.GetComponent<BoxCollider>().enabled);
			game.Do("tap AS_AirshipDeviceUpgradeDlgClass OKButtonClick", "wait 1");
			Assert.Equal("2", Posted(game, "as_airship_device_levelup").Fields["airshipDevice"]);
			// Target index 2 is level 3: device 2 is at index 1 with its 150 exp.
			Assert.Equal("2", Posted(game, "as_airship_device_levelup").Fields["targetLevelIndex"]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A5_SkillLevelUpIsPosted()
	{
		using (var game = new TestGame(server: true))
		{
			// Skill 1's 100 exp puts it at LV 2 (index 1), so its level-up posts target index 2.
			Home(game, "\"502\": 1000", "tap AS_AirshipClass SkillButtonClick", "screen", "tap AS_AirshipSkillButtonClass SkillLevelUpButtonClick", "screen", "tap AS_AirshipSkillUpgradeDlgClass OKButtonClick", "wait 1");
			Assert.Contains("DecText: Level up this skill?", game.Output);
			Assert.Contains("SkillName: Fire Cannon", game.Output);
			Assert.Contains("AirshipSkillLayer(Clone)/ScrollAreaClass/contentContainer/DummyButton(Clone)/TextLevel: LV 2", game.Output);
			Assert.Equal(5, TestGame.Shown(AS_AirshipSkillListClass.instance.ScrollAreaClass.contentContainer.transform));	// the 5 skills' rows, in the list's content (its length is theirs)
			TestGame.OwnParts<AS_AirshipSkillButtonClass>(row => row.SkillIcon);	// each skill's icon on its own row
			Assert.Equal("1", Posted(game, "as_airship_skill_levelup").Fields["skillID"]);
			Assert.Equal("2", Posted(game, "as_airship_skill_levelup").Fields["targetLevelIndex"]);
			game.Do("tap AS_AirshipSkillListClass ElementCaptainButtonClick", "tap AS_AirshipSkillButtonClass MemberButtonClick", "wait 1");	// the captains' skills: the first's captains (characters 1 and 3)
			Assert.Equal(2, TestGame.Shown(AS_AirshipSkillCaptainListClass.instance.ScrollableArea.contentContainer.transform));	// their boxes, in the list's content (its length is theirs)
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A6_A7_QuestIsEnteredFlownAndCompleted()
	{
		using (var game = new TestGame(server: true))
		{
			// Both replies are queued before the flight starts. Each is consumed when its request
			// is posted.
			game.Reply("as_enter_airship_quest", "{\"quest\": {\"id\": 1}}");
			game.Reply("as_complete_airship_quest", "{\"firstReward\": {\"magicStone\": 5}, \"reward\": [{\"magicStone\": 3}, {\"itemID\": 1, \"itemCount\": 1}]}");
			Home(game, "", "tap AS_AirshipClass QuestButtonClick", "tap AS_AirshipQuestMenuClass DailyButtonClick", "tap AS_AirshipQuestButtonClass ButtonClick", "screen");
			Assert.Contains("AirshipQuestLayer(Clone)/ScrollAreaClass/Content/DummySub(Clone)/QuestName: Sky Ruins", game.Output);	// the daily quest, open all day
			Assert.Equal(2, TestGame.Shown(GameObject.Find("AirshipQuestLayer(Clone)/ScrollAreaClass/Content").transform));	// the day's row and its quest alone, in the one content the script reaches by both paths
			TestGame.OwnParts<AS_AirshipQuestButtonClass>(row => row.QuestIcon, row => row.TicketIcon);	// each row's quest and ticket icons its own
			Assert.All(Object.FindObjectsOfType<AS_AirshipQuestButtonClass>(), row => Assert.True(!row.TicketIcon.gameObject.activeInHierarchy || row.TicketIcon.IconRenderer.material.mainTexture != null, EngineConsole.PathOf(row.transform)));	// a ticket icon shows only set, with its bar (a day's row has none)
			Assert.All(Object.FindObjectsOfType<AS_AirshipQuestButtonClass>(), row => { Assert.Equal("titleBattle", row.transform.Find("ButtonGraphic/TitleBattle").GetComponent<tk2dSprite>().CurrentSprite.name); Assert.False(row.transform.Find("IconPlaque").gameObject.activeSelf); });	// each row with its titles' text sprites, which the list waits for before it copies the rows, and no drop-rate plaque
			game.Do("tap AS_AirshipQuestListClass OnBackButtonClick");
			// Row #2 of chapter 1 is quest 1.
			game.Do(Quests).Do("tap AS_AirshipQuestButtonClass#2 ButtonClick", "tap AS_AirshipBattleTeamClass OKButtonClick", "wait 3", "tap AS_AirshipMapClass StartButtonClick");
			bool fought = false;
			// The battles come and go within this minute, so each second's state is checked
			// whenever a battle is up.
			for (int second = 0; second < 60; second++)
			{
				game.Do("wait 1");
				AS_AirshipBattleClass battle = AS_AirshipBattleClass.instance;	// in a battle: its cut-in's colours and effects only with its background, one effect at a time
				// Between battles the instance is null, and that second is skipped.
				if (battle == null) continue;
				Assert.All(battle.cutInBGColor.Concat(new[] { battle.cutInEff, battle.cutInEffElement }), part => Assert.True(!part.activeInHierarchy || battle.cutInBGObj.activeInHierarchy));
				Assert.False(battle.cutInEff.activeInHierarchy && battle.cutInEffElement.activeInHierarchy);
				fought = true;
			}
			// At least one second must have fallen inside a battle, or the cut-in checks above
			// proved nothing.
			Assert.True(fought);
			AS_AirshipMapClass map = AS_AirshipMapClass.instance;	// at point 2 (100, 0), waiting for the branch: the route scrolled to keep the ship at the screen's middle
			Assert.Equal(100f, map.AirshipIcon.transform.localPosition.x, 1);
			// The ship icon must stay within 25 units of the map's centre in the map's own space.
			Assert.InRange(map.transform.InverseTransformPoint(map.AirshipIcon.transform.position).x, -25f, 25f);
			// The branch choice is point 4. The 120 seconds cover the rest of the route and the
			// result.
			game.Do("tap AS_AirshipMapPointClass#4 SelectButtonClick", "wait 120");
			Assert.Equal("1", Posted(game, "as_enter_airship_quest").Fields["questID"]);
			Assert.Equal("1", Posted(game, "as_complete_airship_quest").Fields["win"]);
			// selectPoint is sent as a bracketed list of the chosen branch points.
			Assert.Equal("[4]", Posted(game, "as_complete_airship_quest").Fields["selectPoint"]);	// the branch chosen after point 2 (the stations: 0, 2, 3, 4, 5)
			Assert.Equal(2, TestGame.Shown(AS_AirshipBattleResultClass.instance.ScrollAreaClass.contentContainer.transform));	// the route's two rewards, in the rewards' content (its length is theirs)
			game.Do("tap AS_AirshipBattleResultClass CloseButtonClick", "wait 1");
			Transform gift = AS_PresentDialogClass.instance.transform.Find("Single/DummyResource");
			Assert.Equal(new[] { "MagicStone" }, gift.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));	// the first clear's 5 magic stones: their icon alone
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A6_QuestIsNotEnteredWithoutStaminaOrFlightMiles()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game, "");
			// 1 stamina is less than the 5 that quest 1 asks, so it is refused before anything is
			// posted.
			AS_GlobalData.Instance.playerData.stamina = 1;
			game.Do(Quests).Do("tap AS_AirshipQuestButtonClass#2 ButtonClick", "tap AS_AirshipBattleTeamClass OKButtonClick", "wait 2");
			Assert.NotNull(AS_AirshipBattleTeamClass.instance);	// quest 1 asks 5 stamina: the team screen stays
			// Stamina is no longer the block here. With tickets "" the player has no flight miles,
			// and quest 2 asks 10.
			AS_GlobalData.Instance.playerData.stamina = 40;
			game.Do("tap AS_AirshipBattleTeamClass CloseButtonClick").Do(Quests).Do("tap AS_AirshipQuestButtonClass#3 ButtonClick", "tap AS_AirshipBattleTeamClass OKButtonClick", "wait 2");
			Assert.NotNull(AS_AirshipBattleTeamClass.instance);	// quest 2 asks 10 flight miles
			// Neither refusal posts as_enter_airship_quest.
			Assert.Null(Posted(game, "as_enter_airship_quest"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A7_ALostBattleEndsTheRouteAndIsPostedLost()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_enter_airship_quest", "{\"quest\": {\"id\": 2}}");
			// "501": 10 gives exactly the 10 flight miles quest 2 asks, so entry goes through.
			Home(game, "\"501\": 10").Do(Quests).Do("tap AS_AirshipQuestButtonClass#3 ButtonClick", "tap AS_AirshipBattleTeamClass OKButtonClick", "wait 3",
				"tap AS_AirshipMapClass StartButtonClick", "wait 60");
			Assert.Equal("2", Posted(game, "as_enter_airship_quest").Fields["questID"]);
			Assert.Equal("0", Posted(game, "as_complete_airship_quest").Fields["win"]);	// enemy 4 downs the ship at point 2
			Assert.Equal(0, AS_GlobalData.Instance.airshipData.AirshipHP);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A7_AShipSkillFiresWithNoCrewInTheFirstSlot()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_enter_airship_quest", "{\"quest\": {\"id\": 1}}");
			game.Reply("as_set_airship_party", "{\"party\": []}");	// device 1's crew cleared: no device has a crew in a first slot, so no cut-in face
			Home(game, "", "tap AS_AirshipClass ShipDevice1ButtonClick", "tap AS_AirshipTeamClass ClearButtonClick", "wait 1", "tap AS_AirshipTeamClass OnBackButtonClick")
				.Do(Quests).Do("tap AS_AirshipQuestButtonClass#2 ButtonClick", "tap AS_AirshipBattleTeamClass OKButtonClick", "wait 3", "tap AS_AirshipMapClass StartButtonClick", "wait 30",
				"tap AS_AirshipMapPointClass#3 SelectButtonClick");	// past enemy 1 at point 2, on to enemy 2 at point 3 (1,500 HP: time for slot 1's skill to charge)
			// The loop polls each second until slot 1's charge shows 100%, for at most 30 seconds.
			// The instance is null between battles.
			for (int second = 0; second < 30 && (AS_AirshipBattleClass.instance == null || AS_AirshipBattleClass.instance.CoolDownText[0].text != "100%"); second++)
				game.Do("wait 1");
			game.Do("tap AS_AirshipBattleClass Skill1ButtonClick", "screen");
			// One second of an 8-second charge is 1/8 = 12.5%, which shows as "12%".
			Assert.Contains("AirshipBattleLayer(Clone)/CoolDownText0: 12%", game.Output);	// the skill fired: its charge starts over (1 of its 8 seconds)
			game.Do("wait 30");
			Assert.Equal(300f, AS_AirshipMapClass.instance.AirshipIcon.transform.localPosition.x, 1);	// and the battle went on: enemy 2 fell, the ship flew on to point 5 (300, 0)
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void A8_WorldBossIsListedAttackedAndLogged()
	{
		using (var game = new TestGame(server: true))
		{
			// The event has 150000 HP left of the boss's 200000, and a lifetime of 86400.
			game.Reply("as_get_airship_world_boss", "{\"worldBoss\": [{\"eventID\": 7, \"bossID\": 1, \"hp\": 150000, \"damage\": 0, \"lifeTime\": 86400}]}");
			// 150000 − 10000 = 140000: the reply's HP is the first one less its damage.
			game.Reply("as_attack_airship_world_boss", "{\"hp\": 140000, \"damage\": 10000}");
			game.Reply("as_get_airship_world_boss_log", "{\"friendDamageRank\": [{\"uid\": 2001, \"name\": \"Bea\", \"rank\": 20, \"damage\": 3000}]}");
			Home(game, "", "tap AS_AirshipClass QuestButtonClick", "tap AS_AirshipQuestMenuClass RaidBossButtonClick", "wait 1", "screen",
				"tap AS_AirshipWorldBossButtonClass LogButtonClick", "wait 1", "tap AS_AirshipWorldBossButtonClass AttackBossButtonClick", "screen");
			Assert.Contains("BossName: Sky Leviathan", game.Output);
			// The maximum, 200,000, comes from the boss table (world boss 1 above), not from the
			// reply.
			Assert.Contains("BossHP: 150,000/200,000", game.Output);
			Transform rows = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)/AirshipWorldBossLayer(Clone)/ScrollableArea/Content").transform;
			Assert.False(rows.Find("Dummy").gameObject.activeSelf);	// the row template, whose state icons the list sets by path, shows no blank row
			Assert.Equal(1, TestGame.Shown(rows));	// the boss's row
			Assert.False(rows.Find("Dummy(Clone)/ButtonGraphic/State").gameObject.activeSelf);	// nor its defeated and time-over icons: the boss lives
			Assert.False(rows.Find("Dummy(Clone)/ButtonGraphic/State1").gameObject.activeSelf);
			game.Do("tap AS_AirshipWorldBossButtonClass RewardButtonClick", "wait 1");	// the boss's three rewards (1,000 G to take part; 5 magic stones and 5,000 G for the kill), in the rewards' content with their headings
			Assert.Equal(3, AS_AirshipWorldBossRewardClass.instance.ScrollAreaClass.contentContainer.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf && t.name == "DummyButton(Clone)"));
			Assert.Same(AS_AirshipWorldBossRewardClass.instance.ScrollAreaClass.contentContainer.transform, AS_AirshipWorldBossRewardClass.instance.CompleteText.transform.parent);
			game.Do("tap AS_AirshipWorldBossRewardClass OnBackButtonClick");
			Assert.Equal("7", Posted(game, "as_get_airship_world_boss_log").Fields["eventID"]);
			Assert.Equal(1, TestGame.Shown(AS_AirshipWorldBossLogClass.instance.ScrollAreaClass.contentContainer.transform));	// Bea's damage row, in the log's content (its length is its rows')
			// The tap on Attack came from Home's commands, before any ticket 503 was held, so
			// nothing was posted.
			Assert.Contains("Not enough tickets.", game.Output);	// an attack on boss 1 takes one ticket 503
			Assert.Null(Posted(game, "as_attack_airship_world_boss"));
			// This gives the one ticket an attack on boss 1 takes.
			AS_GlobalData.Instance.UpdateExGachaTicketCount(503, 1);
			game.Do("tap AS_AirshipWorldBossButtonClass AttackBossButtonClick", "screen", "tap AS_MessageDialogClass OKButtonClick", "wait 12", "screen");
			Assert.Contains("MessageDialog(Clone)/Text: Attack this boss?", game.Output);	// the button's texts
			Assert.Equal("7", Posted(game, "as_attack_airship_world_boss").Fields["eventID"]);
			// The attack layer prints its numbers without separators, unlike the boss list's
			// 150,000/200,000.
			Assert.Contains("AirshipWorldBossAttackLayer(Clone)/EnemyHPText: 140000/200000", game.Output);	// the attack's 10,000 damage played out
			Assert.Empty(Engine.Exceptions);
			game.Do("tap AS_AirshipWorldBossAttackClass SkipButtonClick", "wait 2", "tap AS_MainButtonBarClass ItemCodeButtonClick", "wait 2", "tap AS_ItemCodeClass BackTitleButtonClick", "wait 3",
				"tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass LanguageButtonClick", "tap AS_TitleClass LanguageChineseButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 3");
			// Restart starts the app again, so the language chosen at the title is the one the
			// boss list loads.
			game.Restart("wait 3", "tap AS_TitleClass StarButtonClick", "wait 15", "tap AS_NoticeMainClass CloseButton", "tap AS_ShortCutClass AirshipButtonClick", "wait 2", "tap AS_AirshipClass QuestButtonClick", "tap AS_AirshipQuestMenuClass RaidBossButtonClick", "wait 1");
			Assert.Contains("BossName: 天空利維坦", EngineConsole.Screen());	// in Chinese (chosen at the title, then a new start), its Chinese name
			Assert.Empty(Engine.Exceptions);
		}
	}
}
