// Characters (jobs C1-C11, C13): each job from home with the saved player of tests/replies (Aki: 501 = ID 3 fire
// Lv10, 502 = ID 7 water Lv8, 503 = ID 11 wood Lv5, all three in party 1), then the rules the jobs rest on. A list shows
// its tiles newest first, by uid (the materials the test adds, then AS_CharacterBoxButtonClass#1 = 503, 502, 501).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CharactersTests
{
	// home with the saved player and his characters (the notices it opens on closed), plus the materials the test adds (uid, id, level)
	static TestGame Home(params int[] extra) { return Home(new TestGame(server: true), null, extra); }

	// the same, with more keys in the enter-game reply (feature switches, tickets...; its "character" key, characters by
	// uid, goes to as_get_all_char's), on a game whose server may have more replies
	static TestGame Home(string enterGame, params int[] extra) { return Home(new TestGame(server: true), enterGame, extra); }

	static TestGame Home(TestGame game, string enterGame, params int[] extra)
	{
		game.StartReplies();
		string reply = Path.Combine(game.Replies, "as_enter_game.json"), charReply = Path.Combine(game.Replies, "as_get_all_char.json");
		var keys = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(reply)).AsObject();
		var chars = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(charReply)).AsObject();
		for (int i = 0; i + 2 < extra.Length; i += 3)
			chars["character"][extra[i].ToString()] = System.Text.Json.Nodes.JsonNode.Parse("{\"UID\": " + extra[i] + ", \"ID\": " + extra[i + 1] + ", \"level\": " + extra[i + 2] + "}");
		foreach (var key in System.Text.Json.Nodes.JsonNode.Parse("{" + enterGame + "}").AsObject())
			if (key.Key == "character") foreach (var c in key.Value.AsObject()) chars["character"][c.Key] = c.Value.DeepClone();
			else keys[key.Key] = key.Value.DeepClone();
		File.WriteAllText(reply, keys.ToJsonString());
		File.WriteAllText(charReply, chars.ToJsonString());
		game.SavedPlayer(1001, "Aki").Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton");
		return game;
	}

	// the battle result, after a battle from home (the quest list's first stage, no helper) that won these characters (uid, id), its display run
	static TestGame Result(TestGame game, params int[] won)
	{
		game.Reply("as_enter_quest", "{\"id\": 1101, \"maxSection\": 1, \"section\": [{\"enemy\": [{\"id\": 101, \"level\": 1, \"pos\": 1}]}], \"drop\": {\"money\": 50}}");
		game.Reply("as_complete_quest", "{\"newCharacter\": [" + string.Join(", ", Enumerable.Range(0, won.Length / 2).Select(i => "{\"UID\": " + won[2 * i] + ", \"ID\": " + won[2 * i + 1] + ", \"level\": 1}")) + "]}");
		Home(game, null).Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2", "tap AS_BattleListMapClass ZoneButton00", "wait 2",
			"tap AS_BattleListButtonClass ButtonClick", "wait 2", "tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass BattleButtonClick", "wait 8");
		Assert.NotNull(AS_CharacterTable.Instance);	// the tables, loaded before the battle
		for (int t = 0; t < 10 && Engine.CurrentScene == "AS_BattleScene"; t++)	// a turn, then the scene watched each half second
		{
			BattleTests.Turn(game, 0);
			for (int k = 0; k < 6 && Engine.CurrentScene == "AS_BattleScene"; k++) game.Do("wait 0.5");
		}
		for (int i = 0; i < 3; i++, game.Do("wait 1"))	// Done and Sell only at the display's end, with the sell hint
		{
			Assert.False(TestGame.Find<AS_BattleResultClass>().HomeButton.activeSelf || TestGame.Find<AS_BattleResultClass>().SellModeButton.activeSelf, "Done at " + i);
			if (i != 2) continue;
			game.Do("tap AS_CharacterBoxButtonClass ButtonClick");	// a won character's box: its tap does nothing until the sell mode takes it (its hold shows his status)
			Assert.Null(TestGame.Find<AS_CharStatusClass>());
		}
		return game.Do("wait 12");
	}

	static GameServer.Request Sent(TestGame game, string name)
	{
		return game.Server.Received.LastOrDefault(r => r.Name == name);
	}

	// the data tables and an AS_GlobalData holding these characters (uid, id, level), without the home scene
	static TestGame Tables(params int[] chars)
	{
		var game = new TestGame();
		game.Start(Scenes.First, "wait 1");
		for (int i = 0; i < 20 && !(AS_CharacterTable.Instance.loaded && AS_FormulaPara.instance != null && AS_FormulaPara.instance.c1 > 0); i++)
			game.Do("wait 0.5");
		AS_GlobalData.Instance.charData.Clear();
		for (int i = 0; i + 2 < chars.Length; i += 3)
			AS_GlobalData.Instance.charData.Add(new AS_CharData { UID = chars[i], ID = chars[i + 1], level = chars[i + 2] });
		return game;
	}

	// ---- jobs ----

	[Fact]
	public void C1_TheListSortsByLevelAndFiltersByElement()
	{
		using (var game = Home("\"charHeartEnabled\": 1, " + HeartTutorialsDone))
		{
			game.Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2", "screen");
			Assert.Contains("CharButton_0/ButtonGraphic/Info_Heart(Clone): 0%", game.Output);	// no heart yet (the heart table loaded before the list)
			Assert.NotNull(AS_CharacterListMainClass.instance.SortTitle.GetComponents<AS_CharSortTitleClass>().Single().CollectionData);	// the sort title's class, its language's sort texts loaded before the sort menu opens (which takes them from it)
			game.Do("tap AS_CharacterListMainClass SortTitleButtonClick", "tap AS_SortMenuClass Sort01ButtonClick",
				"tap AS_SortMenuClass FilterElementClearButtonClick", "tap AS_SortMenuClass FilterElement2ButtonClick");
			Transform races = TestGame.Find<AS_SortMenuClass>().scrollAreaClass.contentContainer.transform;	// the race buttons, copied from their template into the menu's scroll content, a row of three under another
			Assert.Equal(new Vector3(0.3f, -0.1f, 0f), races.Find("ButtonRace5").localPosition);
			races.Find("ButtonRace2").GetComponent<ButtonBaseClass>().SimulateClick();	// a finger on the Elf filter
			game.Do("tap AS_SortMenuClass CloseButtonClick", "wait 1");
			Assert.False(AS_GlobalData.Instance.charFilterRace[2]);
			Assert.Equal(new[] { 501, 502, 503 }, AS_GlobalData.Instance.charData.Select(c => c.UID));
			Assert.False(AS_GlobalData.Instance.charFilterElement[(int)AS_Element.ELE_FIRE]);
			game.Do("tap AS_MainButtonBarClass HomeButtonClick", "wait 3", "tap AS_MainButtonBarClass CharListButtonClick", "wait 2");
			Assert.Equal(new[] { 503, 502, 501 }, AS_GlobalData.Instance.charData.Select(c => c.UID));	// opened again: the default sort, newest first
			Assert.Equal(503, TestGame.Find<AS_CharacterBoxButtonClass>().charUID);		// its first tile
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C1_ANewlyDrawnCharacterComesFirstInTheList_AlsoAfterASale()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", "{\"list\":{\"1\":{\"type\":1,\"id\":11,\"name\":\"Rare gacha\",\"banner\":[\"b11.png\"],\"startTime\":\"1-1-2020 0:0:0\",\"endTime\":\"1-1-2099 0:0:0\"}}}");
			game.Reply("as_char_sell", "{\"deletedCharUID\": [701], \"newMoney\": 25100}");
			string[] drawThenList = { "tap AS_MainButtonBarClass GachaButtonClick", "wait 2", "tap AS_GachaMainExClass OneGachaClick", "tap AS_GachaMainExClass ConfirmClick", "wait 5",
				"tap AS_GachaEffectClass GachaStartClick", "wait 20", "tap AS_GachaEffectClass GachaExitClick", "wait 3", "tap AS_MainButtonBarClass CharListButtonClick", "wait 2" };
			foreach (int uid in new[] { 701, 702 })	// a draw, the list; the drawn one sold; a draw again: as many characters as the list had
			{
				game.Reply("as_rare_gacha", "{\"newCharacter\":[{\"UID\":" + uid + ",\"ID\":3,\"level\":1}],\"newMagicStone\":50}");
				(uid == 701 ? Home(game, null) : game.Do("tap AS_MainButtonBarClass HomeButtonClick", "wait 3", "tap AS_MainButtonBarClass CharSellButtonClick", "wait 2",
					"tap AS_CharacterBoxButtonClass#1 ButtonClick", "tap AS_CharacterListSellClass SellChar", "tap AS_MessageDialogClass OKButtonClick", "wait 2", "tap AS_MainButtonBarClass HomeButtonClick", "wait 3")).Do(drawThenList);
				Assert.Equal(new[] { uid, 503, 502, 501 }, AS_GlobalData.Instance.charData.Select(c => c.UID));	// newest first
			}
			Assert.StartsWith("[701,", Sent(game, "as_char_sell").Fields["charUIDList"]);	// the drawn one sold
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C2_TheStatusPageShowsAnOwnCharacterWithItsLock_AndAFriendsLeaderWithout()
	{
		using (var game = Home())
		{
			game.Reply("as_get_all_friend", "{\"friend\":[{\"UID\":2001,\"playerName\":\"Bea\",\"leaderChar\":{\"UID\":901,\"ID\":12,\"level\":25}}]}");
			game.Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#2 ButtonClick", "wait 2", "screen");
			Assert.Contains("Header/Name: Mina", game.Output);
			Assert.Contains("Status/Level: 8/30", game.Output);
			Func<bool> lockShown = () => AS_CharStatusClass.instance.CharStatusLayer.transform.Find("Status/LockButton").gameObject.activeSelf;
			Assert.True(lockShown());
			Assert.Equal(2, TestGame.Shown(AS_CharStatusClass.instance.CharStatusLayer.transform.Find("Story1/ScrollableArea/contentContainer")));	// the story's lines alone, not their template
			Assert.False(AS_CharStatusClass.instance.CharStatusLayer.transform.Find("FBCaption").gameObject.activeSelf);	// until a share
			// its Back returns to the list
			game.Do("tap AS_CharStatusClass BackButton", "wait 1");
			Assert.Null(AS_CharStatusClass.instance);
			Assert.True(AS_CharacterListMainClass.instance.CharacterListLayer.activeInHierarchy);
			// a friend's leader, held down in the friend list
			game.Do("tap AS_MainButtonBarClass FriendButtonClick", "wait 2", "tap AS_FriendButtonClass IconButtonDown", "wait 1", "screen");
			Assert.Contains("Header/Name: Toto the Hunter", game.Output);
			Assert.Contains("Status/Level: 25/40", game.Output);
			Assert.False(lockShown());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C3_LockingOnTheStatusPageIsUploadedWithTheLockList()
	{
		using (var game = Home())
		{
			game.Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#2 ButtonClick", "wait 2", "tap AS_CharStatusClass LockButton", "tap AS_MainButtonBarClass HomeButtonClick", "wait 3");
			Assert.True(AS_GlobalData.Instance.GetLockChar(502));
			Assert.Contains("502", Sent(game, "as_update_char_lock_list").Fields.Values.First(v => v.Contains("502")));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C4_PowerUpPostsTheBaseAndItsMaterials()
	{
		using (var game = Home(601, 1, 3))
		{
			game.Do("tap AS_MainButtonBarClass CharUpgradeButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#4 ButtonClick", "wait 1",
				"tap AS_CharUpgradeMainClass SlotButton", "tap AS_CharacterBoxButtonClass#1 ButtonClick", "tap AS_CharacterListUpgradeClass ConfirmCallBack", "tap AS_CharUpgradeMainClass ExecuteCharUpgrade", "wait 2");
			var sent = Sent(game, "as_char_composite");
			Assert.Equal("501", sent.Fields["charUID"]);
			Assert.Contains(sent.Fields, f => f.Value == "601");
			// the effect: its result and signs show at their moment, a skill up and a sync only when there is one
			Transform effect = TestGame.Find<AS_CharEffectUpgradeClass>().CharEffectUpgradeLayer.transform;
			Assert.False(effect.Find("Success").gameObject.activeSelf);
			game.Do("tap AS_CharEffectUpgradeClass SkipButtonDown", "wait 5");	// a tap skips its balls' flight
			Assert.Equal(new[] { true, false, false }, new[] { "TextSuccess", "TextSkillUp", "TextSync" }.Select(t => effect.Find("Success/" + t).gameObject.activeSelf));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// the power-up tutorial (1002): the base just chosen, its line speaks of the base slot as filled, then asks for materials
	[Fact]
	public void C4_ThePowerUpTutorialGoesFromTheChosenBaseToItsMaterials()
	{
		using (var game = Home("\"questClear\": [1000, 1001]", 601, 1, 3))
		{
			game.Do("tap AS_MainButtonBarClass CharUpgradeButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#4 ButtonClick", "wait 1");
			Assert.Contains("Tutorial2Layer(Clone)/Drama/Text: The base slot holds the", EngineConsole.Screen());
			game.Do("tap AS_TutorialClass UpgradeButton0");
			Assert.Contains("Tutorial2Layer(Clone)/Drama/Text: Now choose the material", EngineConsole.Screen());
		}
	}

	[Fact]
	public void C5_EvolvePostsThePathAndTheMaterialsTheTableAsks()
	{
		// still in the evolve tutorial (1001); the tutorial offers only a character at its top level (501 at 30); a material in the party (603)
		using (var game = Home("\"achievementEnabled\": 1, \"questClear\": [1000], \"party\": [{\"charLeader\": 0, \"charSize\": 3, \"charUID\": [501, 502, 603, 0, 0, 0], \"friendSlot\": 8}]",
			501, 3, 30, 601, 1, 3, 602, 1, 4, 603, 1, 5))
		{
			game.Reply("as_char_evo", "{\"UID\": 501, \"newChar\": {\"UID\": 501, \"ID\": 4, \"level\": 1}, \"deletedCharUID\": [601, 602]}");
			game.Do("tap AS_MainButtonBarClass CharEvolveButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#3 ButtonClick", "wait 1",
				"tap AS_CharEvolveClass SlotButton 0", "tap AS_CharacterBoxButtonClass#1 ButtonClick");
			Assert.Equal(0, AS_GlobalData.Instance.CharUIDsSelect[0]);	// 603, in the party, is not taken
			game.Do("tap AS_CharacterBoxButtonClass#3 ButtonClick", "tap AS_CharEvolveClass SlotButton 1", "tap AS_CharacterBoxButtonClass#2 ButtonClick",
				"tap AS_CharEvolveClass ExecuteCharEvolve", "wait 10");
			Assert.Equal(2, TestGame.Shown(TestGame.Find<AS_CharEffectEvolveClass>().CharEffectEvolveLayer.transform.Find("Ball5")));	// a ball for each material
			game.Do("tap AS_CharEffectEvolveClass CloseButtonClick", "wait 2");
			Assert.Equal("1001", Sent(game, "as_set_tutorial_flag").Fields["questID"]);	// the tutorial ends with the evolve its materials were picked for
			var sent = Sent(game, "as_char_evo");
			Assert.Equal(new[] { "501", "1", "601", "602", "0" }, new[] { "charUID", "path", "food0", "food1", "food2" }.Select(k => sent.Fields[k]));
			Assert.Equal(4, AS_GlobalData.Instance.FindCharByUID(501).ID);
			Assert.Null(AS_GlobalData.Instance.FindCharByUID(601));
			Assert.Contains("{\"id\":10000007,\"v\":1,\"count\":1}", Sent(game, "as_set_achievements")?.Fields["achievementValues"]);	// one evolve of five
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C6_SellPostsTheChosenCharactersAndShowsTheirPrice()
	{
		using (var game = Home(601, 1, 3))
		{
			game.Reply("as_char_sell", "{\"deletedCharUID\": [601], \"newMoney\": 25100}");
			game.Do("tap AS_MainButtonBarClass CharSellButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#1 ButtonClick", "screen");
			Assert.Contains("100", game.Output);
			game.Do("tap AS_CharacterListSellClass SellChar", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Contains("601", Sent(game, "as_char_sell").Fields["charUIDList"]);
			Assert.Null(AS_GlobalData.Instance.FindCharByUID(601));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C7_TheResultSellsAWonCharacterAndKeepsTheOther()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_char_sell", "{\"deletedCharUID\": [601], \"newMoney\": 25100}");
			Result(game, 601, 1, 602, 5);
			Assert.False(TestGame.Find<AS_BattleResultClass>().HeartBarLayer.activeSelf);	// hearts off
			Assert.False(TestGame.Find<AS_BattleResultClass>().rankUpObject.activeSelf);	// no rank-up: its sign never shown
			AS_BattleResultClass result = TestGame.Find<AS_BattleResultClass>();
			game.Do("tap AS_CharacterBoxButtonClass ButtonClick");
			Assert.False(result.HomeButton.activeSelf || result.SellModeButton.activeSelf);	// choosing: the sell bar in place of Done and Sell
			game.Do("tap AS_BattleResultCharSell OnSellButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.True(result.HomeButton.activeSelf && result.SellModeButton.activeSelf);
			Assert.Equal("[601]", Sent(game, "as_char_sell").Fields["charUIDList"]);
			Assert.Null(AS_GlobalData.Instance.FindCharByUID(601));
			Assert.NotNull(AS_GlobalData.Instance.FindCharByUID(602));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C8_TerrainSkillExchangeThenConfirm()
	{
		// 602's old skill, at level 2 (shipped: Campfire, heals by 5 and its level)
		using (var game = Home("\"character\": {\"602\": {\"UID\": 602, \"ID\": 4, \"level\": 10, \"terrainSkillID\": 201, \"terrainSkillLevel\": 2}}", 601, 1, 3))
		{
			game.Reply("as_char_exchange_terrain_skill", "{\"newTerrainSkillID\": 202, \"timestamp\": 77}");
			game.Do("tap AS_MainButtonBarClass CharTerrainSkillButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#1 ButtonClick", "wait 1", "screen",
				"tap AS_CharTerrainSkillClass SlotButtonClick", "tap AS_CharacterBoxButtonClass#1 ButtonClick", "tap AS_CharTerrainSkillClass ExecuteTerrainSkill", "wait 3",
				"tap AS_CharEffectTnSkillClass UseNewSkillButton", "screen", "tap AS_CharEffectTnSkillClass ConfirmButton", "screen", "wait 2");
			Assert.Contains("Confirm2/Text: Use the new terrain skill?", game.Output);
			Assert.Contains("OldSkill/AreaDes: Heals allies on this\\ntile by <color=#00F000FF>7</color>.", game.Output);	// whole words, its level's colour kept whole
			Assert.Contains("InfoSkill/AreaDes: Heals allies on\\nthis tile by <color=#00F000FF>7</color>.", game.Output);
			Assert.DoesNotContain("by <color=#00F000FF>2</color>", game.Output);	// as the screen opens too (the skills loaded before)
			Assert.Contains("NewSkill/AreaDes:Raisestheattackofalliesonthistileby10.", game.Output.Replace("\\n", "").Replace(" ", ""));	// the drawn skill's own value (shipped: Whirlwind, 10)
			Assert.Contains("Message/Text: The new terrain skill is set.", game.Output);	// 1300417
			GameServer.Request exchange = Sent(game, "as_char_exchange_terrain_skill");
			Assert.Equal(new[] { "602", "601" }, new[] { exchange.Fields["charUID"], exchange.Fields["food0"] });	// 602: not a starter, no art of its own
			Assert.Equal("77", Sent(game, "as_char_confirm_terrain_skill").Fields["timestamp"]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C9_PartyEditSavesTheNewMemberWithSetParty()
	{
		using (var game = Home(601, 1, 20))
		{
			game.Do("tap AS_MainButtonBarClass PartyEditButtonClick", "wait 2");
			Assert.Contains("PartyEditLayer(Clone)/PartyCardInfo/TextName: Ryle", EngineConsole.Screen());	// the leader's card, drawn once
			game.Do("tap AS_PartyEditClass SlotBtnDown3", "tap AS_PartyEditClass MemberChange", "tap AS_CharacterBoxButtonClass#1 ButtonClick", "wait 1");
			Assert.Contains("PartyEditLayer(Clone)/PartyCardInfo/TextLevel: MAX", EngineConsole.Screen());	// 601 at its kind's max level, 20
			game.Do("tap AS_MainButtonBarClass HomeButtonClick", "wait 3");
			Assert.Equal(601, AS_GlobalData.Instance.partyData[0].charUID[2]);
			Assert.Contains("601", Sent(game, "as_set_party").Fields.Values.First(v => v.Contains("601")));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C10_AnAffectionItemRaisesTheHeartToItsFirstLevel_WhoseDramaThenPlays()
	{
		using (var game = Home("\"charHeartEnabled\": 1, \"exGachaTicket\": {\"3001\": 2}, " + HeartTutorialsDone))
		{
			game.Reply("as_add_char_heart", "{\"newHeart\": 10, \"exGachaTicketID\": 3001, \"newExGachaTicketCount\": 1}");
			game.Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#3 ButtonClick", "wait 2",
				"tap AS_CharStatusClass HeartButton", "wait 2");
			Assert.Equal(1, TestGame.Shown(TestGame.Find<AS_CharHeartItemClass>().scrollAreaClass.contentContainer.transform));	// the one item held, its button in the list's scroll content
			game.Do("tap AS_CharHeartItemButtonClass ButtonClick", "wait 3");
			var sent = Sent(game, "as_add_char_heart");
			Assert.Equal(new[] { "501", "3001", "1" }, new[] { "charUID", "itemID", "itemCount" }.Select(k => sent.Fields[k]));
			Assert.Equal(10, AS_GlobalData.Instance.charHeartList[3]);
			Assert.Equal(1, MS_CharHeartSettingTable.Instance.GetHeartLevel(AS_GlobalData.Instance.charHeartList[3]));
			Assert.Equal(1, AS_GlobalData.Instance.GetExGachaTicketData(3001).count);
			game.Reply("as_add_char_heart", "{\"newHeart\": 20, \"exGachaTicketID\": 3001, \"newExGachaTicketCount\": 0}");
			game.Do("tap AS_CharHeartItemButtonClass ButtonClick");
			Assert.DoesNotContain("Message/Text: The heart", EngineConsole.Screen());	// a second gift, still in level 1
			game.Do("wait 2");
			// the character's drama (its script downloaded before)
			File.WriteAllText(Path.Combine(game.Data, "Drama", "AS_CharDrama0003_1.unity3d"), Ryle);
			game.Do("tap AS_CharStatusClass ShowDrama", "wait 5", "screen");
			Assert.Contains("DramaLayer(Clone)/dramaDialogP/contentP: I swore to guard this town.", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// the player has done the heart tutorials (quests 1006, 1007) besides the first quests
	const string HeartTutorialsDone = "\"questClear\": [1000, 1001, 1002, 1003, 1006, 1007, 10175]";
	const string Ryle = "{\"id\": 1, \"drama\": [{\"name\": \"Ryle\", \"content\": \"I swore to guard this town.\"}, {\"name\": \"Ryle\", \"content\": \"And I will.\"}]}";

	[Fact]
	public void C11_TheAlbumShowsTheKindsOwned_AndItsStoriesReplay()
	{
		using (var game = Home("\"charDramaEnabled\": 1, \"charGain2\": [3, 7, 11], " + HeartTutorialsDone))
		{
			File.WriteAllText(Path.Combine(game.Data, "Drama", "AS_CharDrama0003_1.unity3d"), Ryle);
			game.Do("tap AS_MainButtonBarClass CharOmakeButtonClick", "wait 3", "screen");
			Assert.Contains("CharButton_7/ButtonGraphic/Info_Number(Clone): 007", game.Output);
			Assert.DoesNotContain("CharButton_4/ButtonGraphic/Info_Number", game.Output);	// never owned
			game.Do("tap AS_CharacterBoxButtonClass#5 ButtonClick", "wait 2", "screen");
			Assert.Contains("Status/Level: 1/30", game.Output);
			// the stories: the kinds that have dramas, the first one's replayed
			game.Do("tap AS_CharacterListOmakeClass DramaButton", "wait 2", "tap AS_CharacterBoxButtonClass ShowDrama", "wait 5", "screen");
			Assert.Contains("DramaLayer(Clone)/dramaDialogP/contentP: I swore to guard this town.", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void C13_AWeaponPickedForASlotIsEquippedAndAddsItsStatsInBattle()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_all_weapon", "{\"weapon\": {\"801\": {\"uid\": 801, \"id\": 101, \"level\": 1, \"stat\": [{\"id\": 1, \"rate\": 50}]}, \"802\": {\"uid\": 802, \"id\": 102, \"level\": 1}}}");
			game.Reply("as_char_set_weapon", "{\"weaponSlot\": [801, 0, 0, 0], \"weaponState\": {\"801\": 501}}");
			game.Reply("as_enter_quest", "{\"id\": 1101, \"maxSection\": 1, \"section\": [{\"enemy\": [{\"id\": 101, \"level\": 1, \"pos\": 1}]}]}");
			Home(game, "\"charWeaponEnabled\": 1").Do("tap AS_MainButtonBarClass EquipWeaponButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#3 ButtonClick", "wait 2",
				"tap MS_CharEquipClass Slot1ButtonClick", "wait 2");
			MS_CharEquipClass equip = MS_CharEquipClass.Instance;
			Assert.False(equip.TextMeshName.gameObject.activeInHierarchy || equip.SlotButton[0].activeInHierarchy);	// the weapon list in place of his info and slots
			game.Do("tap MS_WeaponButtonClass SelectButtonClick", "wait 2");
			TestGame.OwnParts<MS_WeaponButtonClass>(b => b.Icon, b => b.CharIcon);	// the list's boxes and the info's own box: each its weapon's icon and its holder's, two parts of its own
			Assert.All(UnityEngine.Object.FindObjectsOfType<MS_WeaponButtonClass>(), b => Assert.NotSame(b.Icon, b.CharIcon));
			game.Do("tap MS_WeaponInfoClass EquipButtonClick", "wait 2");
			var sent = Sent(game, "as_char_set_weapon");
			Assert.Equal(new[] { "501", "0", "801" }, new[] { "charUID", "slot", "weapon" }.Select(k => sent.Fields[k]));
			Assert.Equal(801, AS_GlobalData.Instance.FindCharByUID(501).weaponSlot[0]);
			Assert.Equal(501, AS_GlobalData.Instance.GetWeaponData(801).equipCharUID);
			game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2", "tap AS_BattleListMapClass ZoneButton00", "wait 2",
				"tap AS_BattleListButtonClass ButtonClick", "wait 2", "tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass BattleButtonClick", "wait 8",
				"tap AS_BattleMainClass InfoModeButton", "tap AS_BattleMainClass ShowDetailCharInfo 0");	// in battle, his status (the info mode's touch on him)
			Assert.Contains("ThreeSize/ValueText/Atk: 234", EngineConsole.Screen());	// his level's 180 and the sword's 33 (ATK 20-40 half way, +10% at level 1), then the leader's +10%
			Assert.Empty(Engine.Exceptions);
		}
	}

	// ---- rules ----

	static AS_CharacterBoxButtonClass Box(int uid)
	{
		return Engine.LiveObjects().SelectMany(g => g.GetComponents<AS_CharacterBoxButtonClass>()).First(b => b.charUID == uid && b.gameObject.activeInHierarchy);
	}

	[Fact]
	public void SellList_OffersNeitherPartyNorLockedCharacters_AndSellsNothingUnchosen()
	{
		using (var game = Home(601, 1, 3, 602, 5, 3))
		{
			AS_GlobalData.Instance.LockChar(601);
			game.Do("tap AS_MainButtonBarClass CharSellButtonClick", "wait 2", "tap AS_CharacterListSellClass SellChar");
			Assert.False(Box(501).CanSelect);	// in the party
			Assert.True(Box(601).LockChar);
			Assert.True(Box(602).CanSelect && !Box(602).LockChar);
			Assert.Null(Sent(game, "as_char_sell"));
			Assert.Null(TestGame.Find<AS_MessageDialogClass>());
		}
	}

	[Fact]
	public void LockList_ComesFromTheServerAtLogin_AndAnUnlockIsUploaded()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_char_lock_list", "{\"lockList\": [502]}");
			Home(game, null).Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2");
			Assert.True(Box(502).GetLockIcon());
			game.Do("tap AS_CharacterBoxButtonClass#2 ButtonClick", "wait 2", "tap AS_CharStatusClass LockButton", "tap AS_MainButtonBarClass HomeButtonClick", "wait 3");
			Assert.False(AS_GlobalData.Instance.GetLockChar(502));
			Assert.Equal("[502]", Sent(game, "as_update_char_lock_list").Fields["unlockList"]);
		}
	}

	[Fact]
	public void TerrainSkill_NeedsAMaterial()
	{
		using (var game = Home(601, 1, 3))
		{
			game.Do("tap AS_MainButtonBarClass CharTerrainSkillButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#4 ButtonClick", "wait 1", "tap AS_CharTerrainSkillClass ExecuteTerrainSkill", "screen");
			Assert.Contains("Choose the materials first.", game.Output);
			Assert.Null(Sent(game, "as_char_exchange_terrain_skill"));
		}
	}

	[Fact]
	public void PowerUp_NeedsAMaterial_AndTheMoneyItCosts()
	{
		using (var game = Home(601, 1, 3))
		{
			game.Do("tap AS_MainButtonBarClass CharUpgradeButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#4 ButtonClick", "wait 1", "tap AS_CharUpgradeMainClass ExecuteCharUpgrade", "screen");
			Assert.Contains("Choose the materials first.", game.Output);
			AS_GlobalData.Instance.playerData.playerMoney = 10;
			game.Do("tap AS_CharUpgradeMainClass SlotButton", "tap AS_CharacterBoxButtonClass#1 ButtonClick", "tap AS_CharacterListUpgradeClass ConfirmCallBack", "tap AS_CharUpgradeMainClass ExecuteCharUpgrade", "screen");
			Assert.Contains("Not enough money.", game.Output);
			Assert.Null(Sent(game, "as_char_composite"));
		}
	}

	[Fact]
	public void Evolve_NeedsEveryMaterialItsPathNames()
	{
		using (var game = Home(601, 1, 3, 602, 1, 4))
		{
			game.Do("tap AS_MainButtonBarClass CharEvolveButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#3 ButtonClick", "wait 1",
				"tap AS_CharEvolveClass SlotButton 0", "tap AS_CharacterBoxButtonClass#2 ButtonClick", "tap AS_CharEvolveClass ExecuteCharEvolve", "screen");
			Assert.Contains("Choose the materials first.", game.Output);
			Assert.Null(Sent(game, "as_char_evo"));
		}
	}

	[Fact]
	public void ResultSell_SelectAllTakesEveryWonCharacter_AndARareOneAsksTwice()
	{
		using (var game = new TestGame(server: true))
		{
			Result(game, 601, 4, 602, 5).Do("tap AS_BattleResultCharSell ToggleSelectAll", "tap AS_BattleResultCharSell OnSellButtonClick");
			Assert.Null(TestGame.Find<AS_MessageDialogClass>());	// 601 is three stars: the rare sale's own dialog
			Assert.Equal(1, TestGame.Shown(TestGame.Find<AS_CharSellDialogClass>().scrollAreaClass.contentContainer.transform));	// 601's box, in the dialog's scroll content
			game.Do("tap AS_CharSellDialogClass OkButton", "wait 2");
			Assert.Equal("[601,602]", Sent(game, "as_char_sell").Fields["charUIDList"]);
		}
	}

	[Fact]
	public void PartyEdit_ALeaderWhoLeavesPassesTheLead_AndTheLastMemberStays()
	{
		using (var game = Home())
		{
			game.Do("tap AS_MainButtonBarClass PartyEditButtonClick", "wait 2");
			foreach (int slot in new[] { 1, 2, 3 })
				game.Do("tap AS_PartyEditClass SlotBtnDown" + slot, "tap AS_PartyEditClass MemberChange", "tap AS_CharacterBoxButtonClass#" + (4 - slot) + " ButtonClick", "screen");
			AS_PartyData party = AS_GlobalData.Instance.partyData[0];
			Assert.Equal(new[] { 0, 0, 503 }, party.charUID.Take(3));
			Assert.Equal(2, party.charLeader);
			Assert.Contains("A party needs at least one member.", game.Output);
		}
	}

	[Fact]
	public void Hearts_AtTheTopLevelTakeNoMoreItems()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_heart_value", "{\"heartList\": {\"3\": 550}}");
			Home(game, "\"charHeartEnabled\": 1, \"exGachaTicket\": {\"3001\": 2}, " + HeartTutorialsDone).Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2",
				"tap AS_CharacterBoxButtonClass#3 ButtonClick", "wait 2", "tap AS_CharStatusClass ShowHeartUI", "wait 2", "tap AS_CharHeartItemButtonClass ButtonClick", "wait 2");
			Assert.Null(Sent(game, "as_add_char_heart"));
			Assert.Equal(2, AS_GlobalData.Instance.GetExGachaTicketData(3001).count);
		}
	}

	[Fact]
	public void Equip_TheSecondSlotWaitsForAHeartLevel_AndNoKindTwice()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_all_weapon", "{\"weapon\": {\"801\": {\"uid\": 801, \"id\": 101, \"level\": 1, \"charUID\": 501}, \"802\": {\"uid\": 802, \"id\": 101, \"level\": 1}}}");
			Home(game, "\"charWeaponEnabled\": 1, \"charHeartEnabled\": 1, " + HeartTutorialsDone);
			AS_GlobalData.Instance.FindCharByUID(501).weaponSlot[0] = 801;
			game.Do("tap AS_MainButtonBarClass EquipWeaponButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#3 ButtonClick", "wait 2", "tap MS_CharEquipClass Slot2ButtonClick", "wait 2");
			Assert.Null(TestGame.Find<MS_WeaponListClass>());
			AS_GlobalData.Instance.charHeartList[3] = 10;
			game.Do("tap MS_CharEquipClass Slot2ButtonClick", "wait 2", "tap MS_WeaponButtonClass#2 SelectButtonClick", "wait 2", "tap MS_WeaponInfoClass EquipButtonClick", "wait 2");
			Assert.NotNull(TestGame.Find<MS_WeaponListClass>());
			Assert.Null(Sent(game, "as_char_set_weapon"));
		}
	}

	[Fact]
	public void SellPrice_IsTheFixedPriceElseTheSellingFormula_AndExchangePointsComeFromThreeStars()
	{
		using (var game = Tables(501, 3, 10, 601, 4, 7))
		{
			AS_CharData lv10 = AS_GlobalData.Instance.FindCharByUID(501), star3 = AS_GlobalData.Instance.FindCharByUID(601);
			Assert.Equal(200, AS_Calculations.CharToMoney(lv10));
			Assert.Equal(0, AS_Calculations.CharToExchangePoint(lv10));
			Assert.Equal(1, AS_Calculations.CharToExchangePoint(star3));

			AS_CharacterTable.Instance.GetCharDefine(3).fixedPrice = 0;
			AS_FormulaPara p = AS_FormulaPara.instance;
			Assert.Equal((int)((2 * p.a1 + 10 * p.a2) * p.a3), AS_Calculations.CharToMoney(lv10));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PowerUpExp_GrowsForTheSameElement_AndItsCostWithLevelsAndMaterials()
	{
		using (var game = Tables(501, 3, 10, 601, 1, 3, 602, 5, 4))
		{
			// fire target: a fire material gives its fixed exp and c4 more, a water one its fixed exp
			Assert.Equal(75 + 50, AS_CharacterUpgrade.Exp(501, new[] { 601, 602, 0, 0, 0 }));
			// level 10 x 2 materials x b1 + material levels 7 x b2 - b3 x 3 materials and one
			Assert.Equal(2000 + 70 - 3, AS_CharacterUpgrade.Expense(501, new[] { 601, 602, 0, 0, 0 }));
			Assert.Equal(0, AS_CharacterUpgrade.Exp(501, new int[5]));
		}
	}
}
