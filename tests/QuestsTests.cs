// Jobs Q1-Q4, Q10: pick a quest (world, chapter, zone, stage), choose a helper, confirm the party and start the quest,
// the battle items, the quest shop. Each runs from the start: a saved player through the title and loading to home.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class QuestsTests
{
	/// <summary>A saved player at home (the enter-game reply with these keys too).</summary>
	static TestGame Home(TestGame game, string enterGame = null)
	{
		// The order matters: replies are set up, the enter-game reply gets the extra keys, the
		// save is written, and then the title's start and ten seconds of frames bring the player
		// through loading to home.
		game.StartReplies();
		game.ReplyKeys("as_enter_game", enterGame);
		game.SavedPlayer();
		return game.Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10");
	}

	/// <summary>Home, quests, the first chapter, its first zone: the stage list.</summary>
	static TestGame Stages(TestGame game, params int[] cleared)
	{
		Home(game);
		// Clears are added after home has loaded, so the stage list built by the taps below
		// already shows them.
		foreach (int quest in cleared) AS_GlobalData.Instance.AddClearQuest(quest);
		// Quests, the first chapter, then zone button 00: the first zone's stage list.
		return game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2",
			"tap AS_BattleListMapClass ZoneButton00", "wait 2");
	}

	static AS_BattleListButtonClass Row(int quest)
	{
		// Finds the stage row by quest ID among the live rows; it gives null if the list does not
		// show that quest, and TapRow then throws.
		return Object.FindObjectsOfType<AS_BattleListButtonClass>().FirstOrDefault(r => r.BattleID == quest);
	}

	static void TapRow(TestGame game, int quest)
	{
		// The row's click is called directly instead of through a tap command, then two seconds
		// pass for the screen and any request it sends.
		Row(quest).ButtonClick();
		game.Do("wait 2");
	}

	/// <summary>
	/// One helper, player UID 2002, whose leader character has UID 9001 at level 30; Q2 and Q3
	/// check these numbers in the global data, on the screen and in the enter-quest post.
	/// </summary>
	const string Helper = "{\"assist\": [{\"UID\": 2002, \"playerName\": \"Mio\", \"playerRank\": 20, \"leaderChar\": {\"UID\": 9001, \"ID\": 7, \"level\": 30}}]}";

	[Fact]
	public void Q1_TheQuestButtonLeadsThroughChapterAndZoneToTheZonesOpenStages()
	{
		using (var game = new TestGame(server: true))
		{
			// Replace needs the shipped text to match exactly; if it does not, the table is left
			// unchanged and the evolution check below fails.
			game.Downloaded("AS_QuestInfo", TestGame.Shipped("StreamingAssets/Data/AS_QuestInfo.json").Replace("\"stone\":1},\"dropChar\":[101]", "\"stone\":1},\"dropChar\":[3]"));	// the quest table as downloaded, Border Town dropping Ryle (3), who evolves into 4
			Stages(game);
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_event_info");
			// With nothing cleared, 1101 is the only stage in the list.
			Assert.Equal(new[] { 1101 }, Object.FindObjectsOfType<AS_BattleListButtonClass>().Select(r => r.BattleID).ToArray());
			Assert.False(AS_GlobalData.Instance.CheckQuestClear(1101));	// the tutorial's flags (1000-1003) clear no quest of the chapter
			string screen = EngineConsole.Screen();
			Assert.Contains("1101/ButtonGraphic/Name: Border Town", screen);
			Assert.Contains("1101/ButtonGraphic/Point: 3", screen);
			Assert.Contains("PlayerStatus/TextStamina: 40 / 60", screen);
			// Shown must count exactly one active row under the content container, so the row
			// template there stays hidden.
			Assert.Equal(1, TestGame.Shown(GameObject.Find("BattleListStage(Clone)/BattleScrollableArea/contentContainer").transform));	// the stage's row alone, not its template

			game.Do("tap AS_BattleListButtonClass InfoButtonClick", "wait 3");	// its info: the recommended (3) and dropped (101) characters' icons alone
			AS_EvolveInfoClass info = AS_EvolveInfoClass.Instance;
			Assert.Equal(new[] { "RecommendLayer", "DropLayer", "EvolveLayer" }, info.InfoLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray());	// its sections, in its scroll content (the evolutions' heading shows with a drop)
			Assert.Equal(new[] { "RecommendIcon0" }, info.RecommendLayer.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.Contains("Icon")).Select(t => t.name).ToArray());
			Assert.Equal(new[] { "DropIcon0" }, info.DropLayer.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.Contains("Icon")).Select(t => t.name).ToArray());
			Assert.Equal(new[] { 4 }, info.EvolveLayer.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name == "EvolveIcon(Clone)").Select(t => t.Find("Icon").GetComponent<AS_EvolveInfoButtonClass>().charID).ToArray());	// his evolution's row, under its heading
			game.Do("tap AS_EvolveInfoClass CloseButton");
			// Closing destroys the dialog, so its static Instance is null again.
			Assert.Null(AS_EvolveInfoClass.Instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q2_TheHelpersOfTheReplyAreListedAndTheChosenOneGoesWithTheParty()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_quest_assist", Helper);
			Stages(game);
			// Tapping the stage stores SelectQuest and asks the server for the helper list before
			// it is shown.
			TapRow(game, 1101);
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_quest_assist");
			Assert.Equal(1101, AS_GlobalData.Instance.SelectQuest);
			Assert.Contains("Mio", EngineConsole.Screen());
			Assert.Contains("AssistLayer(Clone)/ScrollableArea/Content/Dummy(Clone)/", EngineConsole.Screen());	// Mio's row, in the one content the script reaches by both paths
			Assert.Equal(1, TestGame.Shown(GameObject.Find("AssistLayer(Clone)/ScrollableArea/Content").transform));	// the helper's row alone, not its template

			// Choosing the helper opens the party screen and stores that helper as curAssist.
			game.Do("tap AS_FriendButtonClass ButtonClick", "wait 2");
			Assert.NotNull(AS_BattleListPartyClass.instance);
			Assert.Equal(2002, AS_GlobalData.Instance.curAssist.data.UID);
			Assert.Equal(9001, AS_GlobalData.Instance.curAssist.data.leaderChar.UID);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q3_BattleEntersTheQuestWithPartyAndHelperThenLoadsTheBattle()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_quest_assist", Helper);
			// Two sections with one enemy each (IDs 101 and 102); the first enemy of each section
			// is read back from AS_QuestPrediction below.
			game.Reply("as_enter_quest", "{\"id\": 1101, \"maxSection\": 2, \"section\": [{\"enemy\": [{\"id\": 101, \"level\": 1, \"pos\": 1}]}, {\"enemy\": [{\"id\": 102, \"level\": 2, \"pos\": 4}]}]}");
			Stages(game);
			TapRow(game, 1101);
			game.Do("tap AS_FriendButtonClass ButtonClick", "wait 2");
			Assert.Contains("BattleListParty(Clone)/Assist/ButtonGraphic/BasicButton/ButtonGraphic/Level: 30", EngineConsole.Screen());	// the helper's level on his icon ("ButtonGraphic/BasicButton/ButtonGraphic/")
			game.Do("tap AS_BattleListPartyClass BattleButtonClick", "wait 3");

			var enter = game.Server.Received.Single(r => r.Name == "as_enter_quest").Fields;
			Assert.Equal("1101", enter["questID"]);
			// Mode 0, and charUID0 and leaderUID are both 501: the party's first member is also
			// its leader.
			Assert.Equal("0", enter["mode"]);
			Assert.Equal("501", enter["charUID0"]);
			Assert.Equal("501", enter["leaderUID"]);
			// The Helper reply's player UID and leader character UID are posted as friendPlayerUID
			// and friendCharUID.
			Assert.Equal("2002", enter["friendPlayerUID"]);
			Assert.Equal("9001", enter["friendCharUID"]);
			Assert.Equal(new[] { 101, 102 }, AS_QuestPrediction.Instance.sectionList.Select(section => section.enemyList[0].ID).ToArray());
			// Entering the quest clears its new mark before the battle has loaded.
			Assert.False(AS_GlobalData.Instance.CheckQuestNew(1101));	// entered: no longer new
			game.Do("wait 5");
			Assert.Contains("scene: AS_BattleScene", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q4_TheItemEditFromThePartyPutsHeldItemsInCarrySlotsTheBattleBarShowsThemAndAPotionTouchedOntoAMemberHealsHimAndIsCounted()
	{
		using (var game = new TestGame(server: true))
		{
			// One section with one enemy and a money drop, so FightWhile can finish the battle and
			// as_complete_quest is sent.
			game.Reply("as_enter_quest", "{\"id\": 1101, \"maxSection\": 1, \"section\": [{\"enemy\": [{\"id\": 101, \"level\": 1, \"pos\": 1}]}], \"drop\": {\"money\": 50}}");
			Stages(game);
			TapRow(game, 1101);
			// NoAssistClick goes to the party without a helper, and EditButton opens the item edit
			// from there.
			game.Do("tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass EditButton", "wait 2");
			Assert.All(Object.FindObjectsOfType<AS_ItemButtonClass>(), b => Assert.Same(AS_ItemEditClass.instance.ItemEditLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform, b.transform.parent));	// the items' rows in the list it scrolls
			foreach (int item in new[] { 2, 1 })	// Hi-Potion in slot 0, Potion in slot 1
			{
				// Selecting a row marks it, and SlotSelect then puts its item in that slot: 2 -
				// item puts item 2 in slot 0 and item 1 in slot 1.
				AS_ItemButtonClass row = Object.FindObjectsOfType<AS_ItemButtonClass>().Single(b => b.GetItemID() == item);
				row.EditButtonClick();
				Assert.True(row.transform.Find("Select").gameObject.activeSelf);	// the chosen row's mark
				game.Do("tap AS_ItemEditClass SlotSelect" + (2 - item));
			}
			// itemCarryID holds item IDs by slot, so its first two entries are 2 and 1.
			Assert.Equal(new[] { 2, 1 }, AS_GlobalData.Instance.itemCarryID.Take(2).ToArray());
			Assert.Contains("Slot0/Name: Hi-Potion", EngineConsole.Screen());

			game.Do("tap AS_ItemEditClass BackButton", "wait 2");
			Assert.NotNull(AS_BattleListPartyClass.instance);
			game.Do("tap AS_BattleListPartyClass BattleButtonClick", "wait 8");
			Assert.Equal("AS_BattleScene", Engine.CurrentScene);
			// Bar buttons without an item have itemID 0 and are left out; ordering by ID puts the
			// Potion (1) before the Hi-Potion (2).
			var bar = Object.FindObjectsOfType<AS_BattleItemClass>().Where(b => b.itemID > 0).OrderBy(b => b.itemID).ToArray();
			Assert.Equal(new[] { "Potion", "Hi-Potion" }, bar.Select(b => b.textName.text).ToArray());
			foreach (AS_BattleItemClass button in bar)	// each icon loaded
				Assert.NotNull(button.icon.transform.Find("Icon").GetComponent<MS_SlotIconClass>().IconRenderer.material.mainTexture);

			// a Potion drunk by touch: the bar opened, the Potion chosen, then the hurt first member
			AS_BattleCharacterClass hurt = TestGame.Find<AS_BattleMainClass>().GetCharObject(0, 0).GetComponent<AS_BattleCharacterClass>();
			// HP is set low so the heal can be checked: 100 plus 30% of MaxHP, for example 100 +
			// 150 = 250 with a MaxHP of 500.
			hurt.HP = 100;
			Transform itemBar = TestGame.Find<AS_BattleMainClass>().itemBG.transform;
			Assert.Equal(0, itemBar.localPosition.y);	// closed (PANEL_CLOSE_Y), then slid up open (PANEL_OPEN_Y)
			game.Do("tap AS_BattleMainClass ItemButton");
			// Opening the bar slides it up to y 210.
			Assert.Equal(210, itemBar.localPosition.y);
			// Touching the Potion's button and then member 1 uses the Potion on him; the Potion's
			// count then shows 2.
			game.Do("touch AS_BattleItemClass#2", "touch AS_BattleButtonClass#1");
			Assert.Equal("2", bar[0].textCount.text);
			// The integer arithmetic truncates: a MaxHP of 333 gives 333 * 30 / 100 = 99.
			Assert.Equal(100 + hurt.MaxHP * 30 / 100, hurt.HP);	// the Potion restores 30% (AS_ItemDefine.json: HealPercent 30)
			Assert.Contains("CharButton_0/GameObject/TextHP: " + hurt.HP + "/" + hurt.MaxHP, EngineConsole.Screen());
			// the bar closed, a member touched attacks; the won quest counts the Potion in its slot
			game.Do("tap AS_BattleMainClass ItemButton");
			Assert.True(itemBar.gameObject.activeSelf && itemBar.localPosition.y == 0);	// slid down, still there to open again
			game.Do("touch AS_BattleButtonClass#2");
			// With the bar closed, touching member 2 makes him attack, so the character at (1, 0),
			// on the other side from the party's (0, 0), must be under 300 HP.
			Assert.True(TestGame.Find<AS_BattleMainClass>().GetCharObject(1, 0).GetComponent<AS_BattleCharacterClass>().HP < 300);
			BattleTests.FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");
			// itemUsed counts uses per carry slot in slot order, and the one Potion used sits in
			// slot 1, giving [0,1,0,0,0].
			Assert.Equal("[0,1,0,0,0]", game.Server.Received.Single(r => r.Name == "as_complete_quest").Fields["itemUsed"]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>
	/// Group 30 is a single quest sold for 5 stones or 1 ticket, with 0 of 3 bought; 31 and 32
	/// share group 40, so the list shows them as one series row, two rows in all.
	/// </summary>
	const string ShopQuests = "{\"groupList\": [{\"id\": 30, \"name\": 1105, \"icon\": 1, \"count\": 0, \"countMax\": 3, \"stonePrice\": 5, \"ticketPrice\": 1}, "
		+ "{\"id\": 31, \"name\": 1104, \"icon\": 1, \"countMax\": 1, \"group\": 40, \"groupName\": \"Old Ruins\"}, {\"id\": 32, \"name\": 1105, \"icon\": 1, \"countMax\": 1, \"group\": 40}]}";	// a quest, and a series of two

	[Fact]
	public void Q10_TheQuestShopListsTheQuestsForSaleAndBuysOneWithATicket()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_shop_quest_2", ShopQuests);
			game.Reply("as_buy_quest_2", "{\"questTicket\": 1}");
			// The player starts with 2 quest tickets, and the buy reply sets the count to 1.
			Home(game, "\"systemItem\": {\"gachaTicket\": 2, \"staminaTicket\": 1, \"questTicket\": 2}").Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2",
				"tap AS_BattleListClass KeyButton", "wait 2");
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_shop_quest_2");
			Assert.Equal(2, TestGame.Shown(GameObject.Find("ShopQuestListLayer(Clone)/ScrollableArea/contentContainer").transform));	// the quest's row and the series', not their templates
			Assert.False(AS_ShopQuestListClass.instance.ShopQuestListLayer.transform.Find("Confirm").gameObject.activeSelf);	// until a quest is tapped
			Transform row = Object.FindObjectOfType<AS_ShopQuestButtonClass>().transform;
			Assert.All(new[] { "Quest1", "Quest2", "Quest3", "CloseButton" }, part => Assert.False(row.Find(part).gameObject.activeSelf));	// a row shows no series panel (the series layer's three quests and its NO)

			// The screen dump comes after the row is tapped, so it shows the confirm panel; the
			// ticket buy posts groupID 30 with useTicket 1.
			game.Do("tap AS_ShopQuestButtonClass ButtonClick", "screen", "tap AS_ShopQuestListClass ConfirmTicketBuyButton", "wait 2");
			Assert.Contains("Confirm/Name: River Ford", game.Output);
			var buy = game.Server.Received.Single(r => r.Name == "as_buy_quest_2").Fields;
			Assert.Equal("30", buy["groupID"]);
			Assert.Equal("1", buy["useTicket"]);
			// The ticket count comes from the reply, and the bought quest's count goes from 0 to
			// 1.
			Assert.Equal(1, AS_GlobalData.Instance.systemItem.questTicket);
			Assert.Equal(1, AS_ShopQuestListClass.instance.QuestInfoList[0].count);

			game.Do("tap AS_ShopQuestButtonClass#2 Button2Click", "wait 1", "screen");	// the series' row: its page shows its two quests once
			Transform page = GameObject.Find("ShopQuestSeriesLayer").transform;
			Assert.Equal(new[] { "Quest2", "Quest3" }, page.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("Quest")).Select(t => t.name).ToArray());
			Assert.All(new[] { "Quest2", "Quest3" }, quest => Assert.DoesNotContain(page.Find(quest).Cast<Transform>(), t => t.gameObject.activeSelf && (t.name.StartsWith("Quest") || t.name == "CloseButton")));	// no quest holds a page of its own
			// The series page is itself an AS_ShopQuestButtonClass, so its CloseClick is called on
			// the instance whose transform is the page.
			Object.FindObjectsOfType<AS_ShopQuestButtonClass>().Single(b => b.transform == page).CloseClick();	// its NO
			game.Do("wait 1");
			// Unity's overloaded == makes a destroyed Transform equal null, which Assert.Null
			// would not see.
			Assert.True(page == null);	// closed
			Assert.Empty(Engine.Exceptions);
		}
	}

	// ---- rules ----

	static bool Active(string zonePath)
	{
		// Looks the path up inside the zone map instance; if it is missing, Find gives null and
		// reading gameObject throws.
		return AS_BattleListMapClass.instance.BattleMapLayer.transform.Find("Zone01_01Prefab(Clone)/" + zonePath).gameObject.activeSelf;
	}

	[Fact]
	public void Q1_TheMapAndTheStagesMarkClearedAndNewQuestsAndAZoneOpensWhenItsFirstQuestDoes()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game);
			// With 1101 to 1103 cleared, 1104 is the zone's open quest that was never entered.
			for (int quest = 1101; quest <= 1103; quest++) AS_GlobalData.Instance.AddClearQuest(quest);
			game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2");
			Assert.Contains("Button00/Button/ButtonGraphic/Text: Border Road", EngineConsole.Screen());
			Assert.True(Active("Button00/IconNew"));		// 1104 is open and was never entered
			Assert.False(Active("Button00/IconClear"));
			Assert.False(Active("Button01"));				// zone 2's 1105 waits for 1104

			game.Do("tap AS_BattleListMapClass ZoneButton00", "wait 2");
			Transform cleared = Row(1101).transform.Find("ButtonGraphic"), open = Row(1104).transform.Find("ButtonGraphic");
			Assert.True(cleared.Find("Clear").gameObject.activeSelf);
			Assert.False(cleared.Find("New").gameObject.activeSelf);
			Assert.False(open.Find("Clear").gameObject.activeSelf);
			Assert.True(open.Find("New").gameObject.activeSelf);

			AS_GlobalData.Instance.AddClearQuest(1104);	// zone 2 opens, named as zone 1 (ST.s(500000 + world, chapter, zone))
			// The quest screen and the chapter are opened again, so the map is rebuilt with the
			// new clear.
			game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2");
			Assert.True(Active("Button01"));
			Assert.Contains("Button01/Button/ButtonGraphic/Text: River Road", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q1_AQuestNeedingMoreStaminaThanLeftOffersTheItemOrStonesToRecoverIt()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_recover_stamina", "{\"stamina\": 60, \"staminaTicket\": 0}");
			Stages(game);
			// Stamina is emptied after the stage list has loaded, so only the check made by the
			// tap sees it.
			AS_GlobalData.Instance.playerData.stamina = 0;
			TapRow(game, 1101);		// 3 stamina, none left
			Assert.True(AS_BattleListStageClass.instance.UseItemDialog.activeSelf);
			// The dialog shows one stamina item held, and no helper request goes out while it is
			// open.
			Assert.Contains("UseItemDialog/ItemButton/ButtonGraphic/Count: (1)", EngineConsole.Screen());
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_get_quest_assist");

			// Using the item asks for confirmation first; the reply sets stamina to 60 and the
			// ticket count to 0.
			game.Do("tap AS_BattleListStageClass StaminaUseItem", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Equal("1", game.Server.Received.Single(r => r.Name == "as_recover_stamina").Fields["useTicket"]);
			Assert.Equal(60f, AS_GlobalData.Instance.playerData.stamina);
			Assert.Equal(0, AS_GlobalData.Instance.systemItem.staminaTicket);

			// With stamina restored, the same tap now asks for helpers.
			TapRow(game, 1101);
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_quest_assist");
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q1_WithNoItemLeftOnlyStonesRecoverAndAQuestAboveTheMaxStaminaIsRefused()
	{
		using (var game = new TestGame(server: true))
		{
			Stages(game);
			// With no tickets, StaminaUseItem sends nothing, and stones are the only recovery,
			// posted with useTicket 0.
			AS_GlobalData.Instance.systemItem.staminaTicket = 0;
			AS_GlobalData.Instance.playerData.stamina = 0;
			TapRow(game, 1101);
			game.Do("tap AS_BattleListStageClass StaminaUseItem", "wait 1");
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_recover_stamina");
			game.Do("tap AS_BattleListStageClass StaminaUseMagicStone", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Equal("0", game.Server.Received.Single(r => r.Name == "as_recover_stamina").Fields["useTicket"]);

			// A max stamina of 0 is below the quest's 3, so no recovery can help: no dialog opens
			// and no helper request is sent.
			AS_GlobalData.Instance.playerData.maxStamina = 0;
			AS_GlobalData.Instance.playerData.stamina = 0;
			TapRow(game, 1101);
			Assert.False(AS_BattleListStageClass.instance.UseItemDialog.activeSelf);
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_get_quest_assist");
		}
	}

	[Fact]
	public void Q3_WithoutAHelperTheQuestIsEnteredWithNoFriendAndARefusalStaysOnTheParty()
	{
		using (var game = new TestGame(server: true))
		{
			// The refusal carries promptMsg, which must appear on screen.
			game.Reply("as_enter_quest", "{\"result\": 0, \"promptMsg\": \"Quest closed\"}");
			Stages(game);
			TapRow(game, 1101);
			game.Do("tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass BattleButtonClick", "wait 3");
			var enter = game.Server.Received.Single(r => r.Name == "as_enter_quest").Fields;
			// Without a helper, friendPlayerUID and friendCharID are posted as 0, the three
			// members by UID, and leaderIndex as 0.
			Assert.Equal("0", enter["friendPlayerUID"]);
			Assert.Equal("0", enter["friendCharID"]);
			Assert.Equal(new[] { "501", "502", "503" }, new[] { enter["charUID0"], enter["charUID1"], enter["charUID2"] });
			Assert.Equal("0", enter["leaderIndex"]);
			Assert.Contains("Quest closed", EngineConsole.Screen());
			// No battle loads, and the quest keeps its new mark because the refused entry does not
			// count.
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			Assert.True(AS_GlobalData.Instance.CheckQuestNew(1101));
		}
	}

	[Fact]
	public void Q1_TheEventWorldListsTheReplysEventQuestsByZoneAndAsksBeforeAZoneWithoutContinues()
	{
		using (var game = new TestGame(server: true))
		{
			// Event 9001 has 7200 seconds left, two hours, and shows a time; 9002 sets noCont, and
			// tapping its zone brings up a dialog before any stage list.
			game.Reply("as_get_event_info", "{\"event\": [{\"id\": 9001, \"chapter\": 1, \"zone\": 1, \"stage\": 1, \"stamina\": 5, \"group\": 1, \"timeLeft\": 7200},"
				+ " {\"id\": 9002, \"chapter\": 1, \"zone\": 2, \"stage\": 1, \"stamina\": 5, \"group\": 1, \"noCont\": 1}]}");
			Home(game);
			AS_GlobalData.Instance.newQuestListEnabled = true;
			game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListClass EventButton", "wait 2",
				"tap AS_BattleListChapterClass ChapterButtonClick", "wait 2");
			// Zone rows are named by event quest ID; sorting makes the comparison independent of
			// the order the objects are found in.
			var zones = Object.FindObjectsOfType<AS_BattleListMapButtonClass>();
			Assert.Equal(new[] { "9001", "9002" }, zones.Select(z => z.name).OrderBy(n => n).ToArray());
			Assert.Equal(2, TestGame.Shown(GameObject.Find("BattleListMap2(Clone)/BattleScrollableArea/contentContainer").transform));	// the 2 zones' rows alone
			Assert.Equal(new[] { true, false }, zones.OrderBy(z => z.name).Select(z => z.transform.Find("ButtonGraphic/Time").gameObject.activeSelf));	// 9001's time left alone (2 hours), 9002 has no limit
			Assert.All(zones, z => Assert.False(z.transform.Find("IconPlaque").gameObject.activeSelf));	// no bonus running

			Assert.False(AS_BattleListMap2Class.instance.BattleMapLayer.transform.Find("NoConDialog").gameObject.activeSelf);	// until such a zone is tapped
			// The no-continue zone shows its dialog first, and the stage list is made only after
			// NoContinueOK.
			zones.Single(z => z.name == "9002").ButtonClick();
			Assert.True(AS_BattleListMap2Class.instance.BattleMapLayer.transform.Find("NoConDialog").gameObject.activeSelf);
			Assert.Null(AS_BattleListStageClass.instance);
			game.Do("tap AS_BattleListMap2Class NoContinueOK", "wait 2");
			Assert.Equal(new[] { 9002 }, Object.FindObjectsOfType<AS_BattleListButtonClass>().Select(r => r.BattleID).ToArray());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q3_ANewQuestWithAnOpeningStoryPlaysItBeforeTheBattle()
	{
		using (var game = new TestGame(server: true))
		{
			// The drama file for 101102 is placed in the game data's Drama folder as JSON text
			// before the game starts.
			Directory.CreateDirectory(Path.Combine(game.Data, "Drama"));
			File.WriteAllText(Path.Combine(game.Data, "Drama", "AS_Drama101102.unity3d"),
				"{\"id\": 101102, \"drama\": [{\"name\": \"Guide\", \"content\": \"The cave is damp and dark.\"}]}");
			// With 1101 cleared, 1102 is open and new, so its opening story plays before its
			// battle.
			Stages(game, 1101);
			TapRow(game, 1102);
			game.Do("tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass BattleButtonClick", "wait 3");
			Assert.Contains("The cave is damp and dark.", EngineConsole.Screen());
			// Only output after the last home scene is searched, so the loading scene from startup
			// is ignored: the story plays before any loading.
			Assert.DoesNotContain("scene: AS_LoadingScene", game.Output.Substring(game.Output.LastIndexOf("scene: AS_HomeScene")));
			Assert.Empty(Engine.Exceptions);

			// Tapping past the story's single line lets the battle load.
			game.Do("tap MS_DramaClass OnBGButtonClick", "wait 8");
			Assert.Contains("scene: AS_BattleScene", game.Output);
		}
	}

	[Fact]
	public void Q10_TooFewTicketsBuyNothingStonesBuyAndARefusalShowsTheServersMessage()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_shop_quest_2", ShopQuests);
			game.Reply("as_buy_quest_2", "{\"result\": 0, \"promptMsg\": \"Sold out\"}");
			Home(game).Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2");
			// With no tickets, ConfirmTicketBuyButton sends nothing; ConfirmBuyButton then pays
			// with stones and posts useTicket 0.
			AS_GlobalData.Instance.systemItem.questTicket = 0;
			game.Do("tap AS_BattleListClass KeyButton", "wait 2", "tap AS_ShopQuestButtonClass ButtonClick", "tap AS_ShopQuestListClass ConfirmTicketBuyButton", "wait 1");
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_buy_quest_2");

			game.Do("tap AS_ShopQuestListClass ConfirmBuyButton");
			Assert.Equal("0", game.Server.Received.Single(r => r.Name == "as_buy_quest_2").Fields["useTicket"]);
			Assert.Contains("Sold out", EngineConsole.Screen());
			// The refused buy leaves the quest's bought count at 0.
			Assert.Equal(0, AS_ShopQuestListClass.instance.QuestInfoList[0].count);
		}
	}

	[Fact]
	public void Q2_TheHelperListRefreshesAndOpenedFromThePartyGoesBackToIt()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_quest_assist", Helper);
			Stages(game);
			TapRow(game, 1101);
			// The next reply names another helper, so the refreshed list can be told apart from
			// the first.
			game.Reply("as_get_quest_assist", Helper.Replace("Mio", "Ren"));
			game.Do("tap AS_AssistsClass RefButton", "wait 2");
			Assert.Equal(2, game.Server.Received.Count(r => r.Name == "as_get_quest_assist"));
			Assert.Contains("Ren", EngineConsole.Screen());

			// Opened from the party, the helper list's back button returns to the party with no
			// helper chosen.
			game.Do("tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass AssistClick", "wait 2");
			Assert.NotNull(AS_AssistsClass.instance);
			game.Do("tap AS_AssistsClass BackButton", "wait 2");
			Assert.NotNull(AS_BattleListPartyClass.instance);
			Assert.Null(AS_GlobalData.Instance.curAssist);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
