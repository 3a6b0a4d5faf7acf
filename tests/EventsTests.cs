// Jobs E1-E6: achievements, daily achievements, bingo card, gift exchange, point event, raid boss.
// The screens open from home (AS_MainButtonBarClass, AS_ShortCutClass); the parts that are in the build are driven from
// the home scene as their screens call them.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EventsTests
{
	/// <summary>
	/// Seconds since the Unix epoch in UTC, the same scale as DailyEndTime; Now() + 3600 is an hour
	/// ahead.
	/// </summary>
	static double Now() { return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

	/// <summary>
	/// Daily achievements are switched on only after the home scene has started from the saved
	/// player.
	/// </summary>
	static TestGame Home(TestGame game)
	{
		game.SavedPlayer().Start("AS_HomeScene", "wait 1");
		AS_GlobalData.Instance.dailyAchievementEnabled = true;
		return game;
	}

	[Fact]
	public void E2_AnOverDailyListIsFetchedAgainAndTheDailyAchievementsReset()
	{
		using (var game = new TestGame(server: true))
		{
			double ts = 1796860800d - 60;		// a minute before the server's time (tests/replies' serverTS)
			game.Reply("as_get_daily_achievements_ids", "{\"timestamp\": " + (ts - 604800d) + ", \"achievements\": [[5]]}");	// the loading's: last week's list, over
			game.Reply("as_reset_daily_achievements", "{\"achievements\": [5]}");
			FromTitle(game, "\"achievementEnabled\": 1, \"dailyAchievementEnabled\": 1").Do("wait 1");
			// This is registered after the loading, so only the screen's own fetch gets it. Its
			// end, ts + 604800, lies past the server's time, and its nested lists flatten into one
			// list of 5, 6, 7.
			game.Reply("as_get_daily_achievements_ids", "{\"timestamp\": " + ts + ", \"achievements\": [[5, 6], [7]]}");
			// The requests sent during loading are skipped below, so only the achievements
			// screen's daily requests are compared, in the order they went out.
			int loaded = game.Server.Received.Count;

			game.Do("tap AS_MainButtonBarClass ToAchievementLocal", "wait 2");	// the achievements screen checks the list first

			Assert.Null(AS_AchievementDailyStateClass.instance);	// the reset complete, its check gone: the screen went on to report the progress
			Assert.Equal("as_set_achievements", game.Server.Received.Last().Name);
			Assert.Equal(new[] { "as_get_daily_achievements_ids", "as_reset_daily_achievements" },
				game.Server.Received.Skip(loaded).Select(r => r.Name).Where(n => n.Contains("daily")).ToArray());
			Assert.Equal(new[] { 5, 6, 7 }, AS_AchievementsTable.instance.DailyList);
			Assert.Equal(ts + 604800d, AS_AchievementsTable.instance.DailyEndTime);
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>The point event screen (event 7, as the enter-game reply names it), its help closed, then its ranking tab (help, rewards, ranking).</summary>
	static TestGame Ranking(TestGame game)
	{
		// The help opens first on the event screen and must be closed before the ranking tab
		// answers.
		return FromTitle(game, "\"pointEventID\": 7").Do("tap AS_MainButtonBarClass ToEvent", "wait 4", "tap AS_PointEventHelpClass CloseButton", "wait 2", "tap AS_PointEventMainClass Button02Click");
	}

	[Fact]
	public void E5_TheRankingShowsTheTopPlayersAndThePlayersOwnRank()
	{
		using (var game = new TestGame(server: true))
		{
			// Registered before the screen opens, because the ranking is fetched only when its tab
			// is tapped.
			game.Reply("as_get_point_event_rank", "{\"rankSelf\": {\"point\": 120, \"rank\": 2}, \"rankList\": ["
				+ "{\"name\": \"Mio\", \"point\": 300, \"rank\": 1}, {\"name\": \"Tester\", \"point\": 120, \"rank\": 2}, {\"name\": \"Ren\", \"point\": 90, \"rank\": 3}]}");
			Ranking(game);

			var request = game.Server.Received.Last(r => r.Name == "as_get_point_event_rank");
			Assert.Equal("7", request.Fields["eventid"]);
			Assert.Equal("1", request.Fields["start"]);
			Assert.Equal(2, AS_GlobalData.Instance.PointEventRank);
			Assert.Equal(120, AS_GlobalData.Instance.PointEventPoint);
			string screen = EngineConsole.Screen();
			Assert.Contains("Rank1/Name: Mio", screen);
			Assert.Contains("Rank3/Point: 90", screen);
			Assert.Contains("Self/Rank: 2", screen);
			Assert.Equal(3, TestGame.Shown(TestGame.Find<AS_PointEventRankClass>().transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform));	// the 3 players' rows in the content the ranking scrolls

			game.Do("tap AS_PointEventRankClass CloseButton", "wait 2");
			Transform main = TestGame.Find<AS_PointEventMainClass>().transform;
			Assert.False(main.Find("RankLayer").gameObject.activeSelf);
			Assert.True(main.Find("Button").gameObject.activeSelf);		// back to the tabs
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>Home from the title with the achievements the loading fetched (downloaded: their progress is reported from
	/// here on), the player at rank 12 (tests/replies), 30 exchange points, and the enter-game reply's other keys given.</summary>
	static TestGame Achiever(TestGame game, string keys = "")
	{
		// Registered before the title, so the loading's progress report already receives 10000001
		// as completed and 10000002 at 12.
		game.Reply("as_set_achievements", "{\"achievements\": [{\"id\": 10000001, \"v\": 1, \"count\": 5, \"completedAt\": 1}, {\"id\": 10000002, \"v\": 1, \"count\": 12}]}");
		// The keys are appended straight after achievementEnabled, so they begin with ", ". The 30
		// exchange points end with ", " because they are put before the systemItem's own keys.
		return FromTitle(game, "\"achievementEnabled\": 1" + keys, "", "\"exchangePoint\": 30, ").Do("wait 1");
	}

	[Fact]
	public void E1_AReachedAchievementIsReportedThenItsRewardClaimed()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_receive_achievement_gift", "{\"achievement\": {\"id\": 10000001, \"v\": 1, \"giftedAt\": 1}}");
			Achiever(game).Do("tap AS_MainButtonBarClass ToAchievementLocal", "wait 6");
			var values = game.Server.Received.Last(r => r.Name == "as_set_achievements").Fields["achievementValues"];
			Assert.Contains("10000001", values);
			// The values are written without spaces, so the exact text is compared.
			Assert.Contains("{\"id\":10000002,\"v\":1,\"count\":12}", values);		// rank 20: 12 of 20
			string screen = EngineConsole.Screen();
			Assert.Contains("Reach rank 5", screen);
			Assert.Contains("12 /20", screen);
			Assert.Equal(4, TestGame.Shown(GameObject.Find("AchievementsLayer(Clone)/ScrollableArea/Content").transform));	// the 4 achievements' rows alone (bingo off), in the one content the script reaches by both paths
			Assert.False(GameObject.Find("AchievementsLayer(Clone)").transform.Find("TimeLimit").gameObject.activeSelf);	// no time-limited achievements

			// The first row is 10000001, the one completed.
			game.Do("tap AS_AchievementButtonClass ButtonClick", "wait 2");
			var claim = game.Server.Received.Last(r => r.Name == "as_receive_achievement_gift");
			Assert.Equal("10000001", claim.Fields["id"]);
			Assert.Equal("1", claim.Fields["v"]);
			Assert.True(AS_AchievementsTable.instance.GetAchievement(10000001, 1).gain);
			Assert.DoesNotContain("Reach rank 5", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void E3_TheBingoCardsShowEachCellsAchievementAndItsText()
	{
		using (var game = new TestGame(server: true))
		{
			// The key starts with a comma, as Achiever's keys must.
			Achiever(game, ", \"TicTacToeEnabled\": 1");
			Assert.True(TestGame.Find<AS_ShortCutClass>().transform.Find("TicTacToa").gameObject.activeSelf);	// the card's button among home's shortcuts
			game.Do("tap AS_ShortCutClass TicTacToaClick", "wait 3");
			string screen = EngineConsole.Screen();
			Assert.Contains("/Index: 9", screen);
			Assert.Contains("Count: 5/5", screen);
			Assert.Contains("Count: 12/20", screen);
			// Only active siblings of the cell template are counted, so the inactive templates are
			// left out.
			Assert.Equal(9, TestGame.Find<AS_TicTacToaClass>().Dummy3x3.transform.parent.Cast<Transform>().Count(t => t.name.StartsWith("Dummy") && t.gameObject.activeSelf));	// the 9 cells alone, not the templates
			Assert.False(TestGame.Find<AS_TicTacToaClass>().Info.activeSelf);	// no cell's info box until a cell is held
			// Holding the second cell shows its info box with that cell's achievement text.
			game.Do("tap AS_TicTacToaButtonClass#2 ButtonClick");
			Assert.Contains("TicTacToaLayer(Clone)/Info/Dec: Reach rank 20", EngineConsole.Screen());
			game.Do("tap AS_TicTacToaButtonClass#2 ButtonUpClick");
			Assert.DoesNotContain("Dec: Reach rank 20", EngineConsole.Screen());	// let go: its box and text hide
			game.Do("tap AS_TicTacToaClass NextPageClick", "wait 3");		// the event card
			screen = EngineConsole.Screen();
			Assert.DoesNotContain("Count: 12/20", screen);
			Assert.Contains("Count: 0/3", screen);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void E4_TheOldExchangeShopTradesExchangePointsForAGift()
	{
		using (var game = new TestGame(server: true))
		{
			// Points were 30 before; the client takes the reply's new count.
			game.Reply("as_exchange_gift", "{\"newExchangePoint\": 20}");
			Achiever(game).Do("tap AS_MainButtonBarClass ToGiftExchange", "wait 6");
			Assert.Equal(2, TestGame.Shown(GameObject.Find("GiftExchangeListLayer(Clone)/ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform));	// the 2 gifts' rows alone, in the content the list scrolls
			Assert.False(GameObject.Find("GiftExchangeListLayer(Clone)").transform.Find("Confirm").gameObject.activeSelf);	// until a gift is tapped
			// The row's buy opens the confirm box, and its buy sends the exchange.
			game.Do("tap AS_GiftExchangeButtonClass BuyButton", "tap AS_GiftExchangeClass BuyButton", "wait 2");
			Assert.Equal("1", game.Server.Received.Last(r => r.Name == "as_exchange_gift").Fields["giftID"]);
			Assert.Equal(20, AS_GlobalData.Instance.systemItem.exchangePoint);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void E4_TheNewExchangeShopTradesExchangePointsForAGift()
	{
		using (var game = new TestGame(server: true))
		{
			// Shop 1 sells goods 1 and 2; shop 2 sells good 1.
			game.Reply("as_gift_exchange_list_get_2", "{\"giftData\": {\"1\": {\"gift\": [1, 2]}, \"2\": {\"gift\": [1]}}}");
			game.Downloaded("AS_GiftExchangeTime", "{\"giftExchange\": {\"id\": 2, \"icon\": 2, \"name\": \"Time Exchange\", \"giftList\": {\"1\": {\"id\": 1, \"name\": \"Ryle\", \"exchangePoint\": 5, \"gift\": {\"charID\": 1, \"charCount\": 1}}}}}");	// a second shop, its table downloaded before
			game.Reply("as_exchange_gift_2", "{\"newExchangePoint\": 20}");
			// 20 points after the exchange, 15 after the refresh: the 5 points a refresh costs.
			// The shop's goods become [2].
			game.Reply("as_gift_exchange_refresh_2", "{\"newExchangePoint\": 15, \"giftData\": {\"resetCount\": 1, \"gift\": [2]}}");
			Achiever(game, ", \"giftExchangeEnabled2\": 1").Do("tap AS_MainButtonBarClass ToGiftExchange", "wait 4");
			Assert.Contains("ExchangeLayer/ScrollableArea/contentContainer/1/GiftName: Potion", EngineConsole.Screen());	// the goods' rows in the goods list's content (its length is theirs)
			Assert.Equal(2, TestGame.Shown(TestGame.Find<MS_GiftExchangeClass>().ScrollableArea.contentContainer.transform));
			Assert.Contains("GiftExchange2Layer(Clone)/ScrollableArea/contentContainer/DummyButton(Clone)/ShopName: Soul Exchange", EngineConsole.Screen());	// the shop's tab in the tab list moved off while the shop shows
			Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<MS_GiftExchangeMenuButtonClass>().Length);
			TestGame.OwnParts<MS_GiftExchangeMenuButtonClass>(tab => tab.IconType);	// each shop's tab draws its own icon
			TestGame.OwnParts<MS_GiftExchangeButtonClass>(row => row.PriceIcon);	// and each goods' row its price's
			Assert.False(TestGame.Find<MS_GiftExchangeClass>().DummyButton.activeSelf);	// the goods' rows alone, not their template
			Assert.False(GameObject.Find("GiftExchange2Layer(Clone)").transform.Find("GoodsListLayer").gameObject.activeSelf);	// nor a second, empty goods list
			// The screen is dumped into the output before the wait, so the brief message is caught
			// before it closes.
			game.Do("tap MS_GiftExchangeButtonClass ButtonClick", "tap AS_MessageDialogClass OKButtonClick", "screen", "wait 2");
			Assert.Contains("Message/Text: The exchange was made.", game.Output);	// ST.sys(9052), in lines
			var exchange = game.Server.Received.Last(r => r.Name == "as_exchange_gift_2");
			Assert.Equal("1", exchange.Fields["shopID"]);
			Assert.Equal("1", exchange.Fields["giftID"]);
			game.Do("tap MS_GiftExchangeClass RefleshButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");	// new goods for 5 points
			Assert.Equal("1", game.Server.Received.Last(r => r.Name == "as_gift_exchange_refresh_2").Fields["id"]);
			Assert.Equal(new[] { 2 }, AS_GlobalData.Instance.giftExchangeDataList[1].giftList);
			Assert.Equal(15, AS_GlobalData.Instance.systemItem.exchangePoint);
			game.Do("tap AS_MainButtonBarClass HomeButtonClick", "wait 3", "tap AS_MainButtonBarClass ToItemShop", "wait 4");	// the shops' tabs, no shop's goods until one is chosen
			Assert.False(TestGame.Find<MS_GiftExchangeMainClass>().ExchangeLayer.activeSelf);
			game.Do("tap MS_GiftExchangeMenuButtonClass#2 ButtonClick", "wait 2");	// the second: a character for 5 points
			// Called directly because the box is picked by its charID, which a tap cannot choose.
			TestGame.Find<MS_GiftExchangeClass>().GetComponentsInChildren<AS_CharacterBoxButtonClass>().Single(b => b.charID == 1).ButtonClick();	// his box shows his status page
			game.Do("wait 2");
			Assert.Contains("CharStatusLayer(Clone)/Header/Name: Ryle", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void E4_AnExchangeForPointsCountsTowardTheExchangeAchievement()
	{
		using (var game = new TestGame(server: true))
		{
			// The new achievement is spliced in before the file's closing "\n]}". If the shipped
			// file ends any other way, nothing is added and the report checked below is never
			// sent.
			game.Downloaded("AS_AchievementsDefine", TestGame.Shipped("Resources/GameData/AS_AchievementsDefine.json").Replace("\n]}", ",\n\t{\"id\": 10000008, \"type\": 26, \"cd\": {\"count\": 3}, \"reward\": {\"m\": 100}, \"txt\": \"兌換 3 次\", \"txtEN\": \"Make 3 exchanges\"}\n]}"));	// an exchange achievement
			game.Reply("as_gift_exchange_list_get_2", "{\"giftData\": {\"1\": {\"gift\": [1, 2]}}}");
			game.Reply("as_exchange_gift_2", "{\"newExchangePoint\": 20}");
			Achiever(game, ", \"giftExchangeEnabled2\": 1").Do("tap AS_MainButtonBarClass ToGiftExchange", "wait 4", "tap MS_GiftExchangeButtonClass ButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 4");
			// One exchange of the three the achievement needs.
			Assert.Contains(game.Server.Received, r => r.Name == "as_set_achievements" && r.Fields["achievementValues"].Contains("{\"id\":10000008,\"v\":1,\"count\":1}"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void E5_ThePointEventShowsThePlayersPointsItsHelpAndItsRewards()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_point_event", "{\"pointEvent\": {\"Point\": 120, \"Rank\": 2}}");
			// Both Replace calls need their anchor text exactly as the shipped table writes it;
			// otherwise the table is served unchanged.
			game.Downloaded("AS_PointEvent7", TestGame.Shipped("StreamingAssets/Data/AS_PointEvent7.json").Replace("\"help\"", "\"char\": {\"3\": 0.5, \"7\": 0.3}, \"help\"").Replace("\"s\": 30}]", "\"energy\": 3}]"));	// the event's table as downloaded, with two bonus characters and 3 energy potions for the top ten
			FromTitle(game, "\"pointEventID\": 7").Do("tap AS_MainButtonBarClass ToEvent", "wait 4");	// the event the enter-game reply names
			Assert.Equal("7", game.Server.Received.Last(r => r.Name == "as_get_point_event").Fields["eventid"]);
			string screen = EngineConsole.Screen();
			Assert.Contains("InfoLayer/Total: 120", screen);
			// 300 points for the next reward minus the 120 held leaves 180.
			Assert.Contains("InfoLayer/Next: 180", screen);		// 300 points for the next reward
			Assert.Equal(1, TestGame.Shown(AS_PointEventMainClass.instance.PointEventLayer.transform.Find("InfoLayer/Icon")));	// its icon alone, not the other kinds'
			Assert.Contains("1 / 2", screen);				// its help opens first
			game.Do("tap AS_PointEventHelpClass CloseButton", "wait 2", "tap AS_PointEventMainClass Button01Click", "wait 3");
			screen = EngineConsole.Screen();				// the rewards by points
			Assert.Contains("RewardLayer/Info/Total: 120", screen);
			Assert.Contains("Icon/Count: 1000 G", screen);
			Assert.Contains("Icon/Count:  x5", screen);
			Assert.Contains("Condition: 300 points", screen);		// the event's condition text
			Assert.Equal(new[] { "Dummy(Clone)", "Dummy(Clone)" }, GameObject.Find("PointEventMainLayer(Clone)/RewardLayer/ScrollableArea/Content").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));	// the rewards' rows alone, not their templates, in the one content the script reaches by both paths
			game.Do("tap AS_PointEventRewardClass RewardRankButton", "wait 3");	// the rewards by rank
			Assert.Contains("Dummy2(Clone)/Text/Name1: Energy Potion x3", EngineConsole.Screen());
			game.Do("tap AS_PointEventMainClass BackButtonClick", "wait 2", "tap AS_PointEventMainClass Button03Click", "wait 3");	// the bonus characters
			Assert.Equal(2, TestGame.Shown(TestGame.Find<AS_PointEventCharClass>().transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform));	// their 2 boxes alone, in the content the list scrolls
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>Home from the title with the raid event the enter-game reply names and its art, then the raid boss screen with
	/// two bosses found: his own (700 of 1000 HP left, an hour to go) and Bea's (defeated).</summary>
	static TestGame Raid(TestGame game)
	{
		// The kill count of 4 appears both as the boss count and as the raid points on the reward
		// screen.
		game.Reply("as_get_raid_boss_list", "{\"killCount\": 4, \"list\": ["
			+ "{\"raidUID\": 51, \"ownerUID\": 1001, \"ownerName\": \"Tester\", \"level\": 3, \"questID\": 9001, \"bossHP\": 700, \"bossMaxHP\": 1000, \"timeLeft\": 3600},"
			+ "{\"raidUID\": 52, \"ownerUID\": 2001, \"ownerName\": \"Bea\", \"level\": 5, \"questID\": 9001, \"bossHP\": 0, \"bossMaxHP\": 2000, \"timeLeft\": 0}]}");
		return FromTitle(game, "\"raidEventID\": 3").Do("tap AS_MainButtonBarClass ToRaidBoss", "wait 4");
	}

	[Fact]
	public void E6_TheRaidBossListShowsABossInfoAndTheKillRewards()
	{
		using (var game = new TestGame(server: true))
		{
			game.Downloaded("AS_RaidEvent3", TestGame.Shipped("StreamingAssets/Data/AS_RaidEvent3.json").Replace("\"help\"", "\"char\": {\"3\": 20, \"7\": 10}, \"help\""));	// the event's table as downloaded, with two bonus characters
			Raid(game);
			Assert.Equal("3", game.Server.Received.Last(r => r.Name == "as_get_raid_boss_list").Fields["eventID"]);
			string screen = EngineConsole.Screen();
			Assert.Contains("HelpLayer/Count: 1 / 1", screen);		// its help opens first, its dialogs closed
			Assert.DoesNotContain("RecoverEnergy/", screen);
			Assert.Contains("BossCount/Count: 4", screen);
			Assert.Contains("Dummy(Clone)/Name: Tester", screen);
			Assert.Contains("Dummy(Clone)/Hp: 700/1000", screen);
			Assert.Contains("Dummy(Clone)/Name: Bea", screen);
			Assert.Equal(2, TestGame.Shown(GameObject.Find("RaidBossMainLayer(Clone)/MonsterList/ScrollableArea/Content").transform));	// the 2 bosses' rows alone, in the one content the script reaches by both paths
			// The help opens first, so it is closed before a boss row can be tapped.
			game.Do("tap AS_PointEventHelpClass CloseButton", "wait 2", "tap AS_RaidBossListButtonClass#2 ButtonClick", "wait 2");
			screen = EngineConsole.Screen();
			Assert.Contains("RaidBossInfoLayer(Clone)/Info/Name: Bea", screen);
			Assert.Contains("Info/Hp: 0/2000", screen);
			Assert.Equal(0, TestGame.Shown(GameObject.Find("RaidBossInfoLayer(Clone)/ScrollableArea/contentContainer").transform));	// no damage row: not its template
			game.Do("tap AS_RaidBossUIInfoClass CancelButton", "wait 2", "tap AS_RaidBossMainClass RewardButtonClick", "wait 3");
			screen = EngineConsole.Screen();				// the rewards by kills
			Assert.Contains("RaidBossRewardLayer(Clone)/RaidPoint: 4", screen);
			Assert.Contains("Icon/Count: 500 G", screen);
			Assert.Contains("Condition: Bosses defeated: 5", screen);	// the event's condition text
			Assert.Equal(2, TestGame.Shown(GameObject.Find("RaidBossRewardLayer(Clone)/ScrollableArea/Content").transform));	// the rewards' rows alone, not their templates, in the same one
			Assert.Contains(game.Server.Received, r => r.Path.EndsWith("/Image/RaidEvent3Banner.png"));	// the event's banner
			game.Do("tap AS_RaidBossMainClass BackButtonClick", "wait 2", "tap AS_RaidBossMainClass CharButtonClick", "wait 3");	// the rewards closed, the bonus characters
			Assert.Equal(2, TestGame.Shown(TestGame.Find<AS_PointEventCharClass>().transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform));	// their 2 boxes alone, in the content the list scrolls
			// The first back leaves the bonus list, the second leaves the raid screen for home.
			game.Do("tap AS_RaidBossMainClass BackButtonClick", "wait 2", "tap AS_RaidBossMainClass BackButtonClick", "wait 3");	// their list, then home
			Assert.Null(AS_RaidBossMainClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>The player Aki from the title to home (tests/replies), his enter-game reply naming the event (eventKeys) and
	/// adding to his player data (playerKeys) and tickets (systemKeys), with the quest screens' art his download left.</summary>
	static TestGame FromTitle(TestGame game, string eventKeys, string playerKeys = "", string systemKeys = "")
	{
		// The reply file is rewritten only after StartReplies, so the edit lands in the replies
		// this game will serve.
		game.StartReplies();
		string reply = Path.Combine(game.Replies, "as_enter_game.json");
		// Each Replace only takes effect where its anchor text appears exactly as written in the
		// reply file. eventKeys go between the UID and a comma added here, so they carry no
		// trailing comma. playerKeys and systemKeys are put before an existing key, so they end
		// with ", ".
		File.WriteAllText(reply, File.ReadAllText(reply).Replace("\"UID\": 1001,", "\"UID\": 1001, " + eventKeys + ",")
			.Replace("\"stamina\": 40", playerKeys + "\"stamina\": 40").Replace("\"systemItem\": { ", "\"systemItem\": { " + systemKeys));
		return game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10");
	}

	/// <summary>The shipped prediction (the tutorial battle's: two slimes, then the boss) as this quest's.</summary>
	static string Quest(int id)
	{
		// The id is swapped only where it is written with no space after the colon.
		return TestGame.Shipped("StreamingAssets/Data/AS_QuestPrediction.json").Replace("\"id\":1000", "\"id\":" + id);
	}

	/// <summary>From the helper list: no helper, the party's Battle, the battle fought to a win, its result counted up.</summary>
	static void Battle(TestGame game)
	{
		// No helper is chosen, so the battle runs with the party alone.
		game.Do("tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass BattleButtonClick", "wait 8");
		Assert.Equal("AS_BattleScene", Engine.CurrentScene);
		BattleTests.FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");
		Assert.Equal("AS_BattleResultScene", Engine.CurrentScene);
		// Time for the result screen to count up.
		game.Do("wait 15");
	}

	[Fact]
	public void E5_TheEventsQuestEndsOnTheEventResultWithTheBattlesPointsTheNewTotalAndTheReachedReward()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_point_event", "{\"pointEvent\": {\"Point\": 120, \"Rank\": 2}}");
			// The event's table is changed so that 2 stamina fruits are given at 300 points.
			game.Downloaded("AS_PointEvent7", TestGame.Shipped("StreamingAssets/Data/AS_PointEvent7.json").Replace("\"s\": 5}", "\"stamina\": 2}"));	// the event's table as downloaded, 2 stamina fruits at 300 points
			game.Reply("as_get_event_info", "{\"event\": [{\"id\": 9001, \"chapter\": 1, \"zone\": 1, \"stage\": 1, \"stamina\": 5, \"group\": 1}]}");
			game.Reply("as_enter_quest", Quest(9001));
			// 120 points before plus 200 gained gives the total of 320, which passes the reward at
			// 300.
			game.Reply("as_complete_quest", "{\"addMoney\": 150, \"PointEventGet\": 200, \"PointEventPoint\": 320}");
			// Registered for the report sent after the battle, so the achievement result shows
			// before the event result.
			game.Reply("as_set_achievements", "{\"achievements\": [{\"id\": 10000001, \"v\": 1, \"count\": 5, \"completedAt\": 1}]}");	// rank 12: rank 5's achievement done
			FromTitle(game, "\"pointEventID\": 7, \"achievementEnabled\": 1").Do("tap AS_MainButtonBarClass ToEvent", "wait 4", "tap AS_PointEventHelpClass CloseButton", "wait 2",
				"tap AS_PointEventMainClass Button03Click", "wait 4", "tap AS_BattleListButtonClass ButtonClick", "wait 2");	// the event's quest
			Battle(game);
			Assert.Contains("AchievementResultLayer(Clone)/AchievementList/ScrollableArea/contentContainer/Dummy(Clone)/Name: Reach rank 5", EngineConsole.Screen());
			Assert.Equal(1, TestGame.Shown(GameObject.Find("AchievementResultLayer(Clone)/AchievementList/ScrollableArea/contentContainer").transform));	// its line alone, not its template
			// The achievement result closes first; only then does the point event result follow.
			game.Do("tap AS_AchievementResultClass CloseButton", "wait 6");
			string screen = EngineConsole.Screen();
			Assert.Contains("PointEventResult(Clone)/Get: 200", screen);
			Assert.Contains("PointEventResult(Clone)/Total: 320", screen);
			Assert.DoesNotContain("PointEventResult(Clone)/OverKill", screen);	// no overkill
			Assert.True(AS_PresentDialogClass.instance != null);	// 300 points reached: its 2 stamina fruits
			Assert.Contains("PointEventResult(Clone)/Name: Stamina Fruit", EngineConsole.Screen());	// the reward the result counted up to, by its name
			game.Do("tap AS_PresentDialogClass OKButtonClick", "wait 2");
			Assert.Contains("PointEventResult(Clone)/Next: -", EngineConsole.Screen());	// every reward reached
			game.Do("tap AS_PointEventResultClass BGButton", "wait 2", "tap AS_BattleResultClass BackHome", "wait 8");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void E6_ARaidBossFoundInABattleIsFoughtFromTheRaidScreenThenItsResultAndTheShareListShow()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_all_friend", "{\"friend\": [{\"UID\": 2001, \"playerName\": \"Bea\", \"playerRank\": 12}, {\"UID\": 2002, \"playerName\": \"Cid\", \"playerRank\": 30}]}");
			game.Reply("as_enter_quest", Quest(1101));
			// The battle finds raid 51 at level 3, its boss at full HP of 1000.
			game.Reply("as_complete_quest", "{\"newRaidQuestUID\": 51, \"newRaidLevel\": 3, \"newRaidBossHP\": 1000, \"newRaidBossMaxHP\": 1000}");
			string[] quest = { "tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2",
				"tap AS_BattleListMapClass ZoneButton00", "wait 2", "tap AS_BattleListButtonClass ButtonClick", "wait 2" };	// a quest of the first zone
			// 60 energy covers the 30 the raid battle costs.
			FromTitle(game, "\"raidEventID\": 3, \"maxRaidBossShare\": 5, \"energyRecoverTime\": 300", "\"energy\": 60, \"maxEnergy\": 100, ").Do(quest);
			Battle(game);
			game.Do("tap AS_BattleResultClass BackHome", "wait 2");		// the boss the battle found
			string screen = EngineConsole.Screen();
			Assert.Contains("RaidBossRaid(Clone)/Boss/Name: Raid Boss Hunt", screen);	// the event's name (AS_RaidEvent3, English)
			Assert.Contains("RaidBossRaid(Clone)/Boss/Lv: Lv. 3", screen);
			Assert.Contains("RaidBossRaid(Clone)/Boss/Hp: 1000/1000", screen);
			Assert.False(GameObject.Find("RaidBossRaid(Clone)").transform.Find("Boss/TitleBG").gameObject.activeSelf);	// no "discovered" banner: the event's sprite collection never came

			// These replies are registered after the first battle, so they serve only the raid
			// fight started from the raid screen.
			game.Reply("as_get_raid_boss_list", "{\"killCount\": 0, \"list\": [{\"raidUID\": 51, \"ownerUID\": 1001, \"ownerName\": \"Aki\", \"level\": 3, \"questID\": 9001, \"bossHP\": 1000, \"bossMaxHP\": 1000, \"timeLeft\": 3600}]}");
			// The raid quest's boss HP, 1650 of 2200, deliberately differs from the list's 1000 of
			// 1000, so the battle shows which source it took.
			game.Reply("as_enter_quest", Quest(9001).Replace("\"bg\"", "\"raidQuestLevel\": 4, \"bossCharID\": 102, \"raidBossHP\": 1650, \"raidBossMaxHP\": 2200, \"bg\""));
			game.Reply("as_complete_quest", "{\"raidQuestComplete\": 1, \"raidJoinBP\": 20, \"raidOwnerBP\": 50, \"raidQuest\": {\"raidUID\": 51, \"ownerUID\": 1001,"
				+ " \"ownerName\": \"Aki\", \"level\": 3, \"questID\": 9001, \"bossHP\": 400, \"bossMaxHP\": 1000, \"damageList\": {\"1\": {\"name\": \"Aki\", \"damage\": 600, \"battleCount\": 1}}}}");
			game.Do("tap AS_RaidBossRaidClass ToEventUIButtonClick", "wait 8", "tap AS_MainButtonBarClass ToRaidBoss", "wait 4", "tap AS_PointEventHelpClass CloseButton", "wait 2",
				"tap AS_RaidBossListButtonClass ButtonClick", "wait 2", "tap AS_RaidBossUIInfoClass Use30Button", "wait 2");
			game.Do("tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass BattleButtonClick", "wait 8");
			// The prediction is two slimes and then the boss, so the first section is fought out
			// before the boss is looked up.
			BattleTests.FightWhile(game, () => TestGame.Find<AS_BattleMainClass>().curBattleSectionIndex == 0);
			AS_BattleCharacterClass boss = TestGame.Find<AS_BattleMainClass>().GetCharObject(1, 3).GetComponent<AS_BattleCharacterClass>();
			Assert.Equal("1650/2200", boss.HP + "/" + boss.MaxHP);		// the raid reply's boss HP, not refilled
			BattleTests.FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");
			game.Do("wait 15");
			// The battle is won, so the damage reported is all the 1650 HP the boss entered with.
			Assert.Equal("1650", game.Server.Received.Last(r => r.Name == "as_complete_quest").Fields["bossDamage"]);
			Assert.Equal("51", game.Server.Received.Last(r => r.Name == "as_complete_quest").Fields["raidUID"]);
			screen = EngineConsole.Screen();
			Assert.Contains("RaidBossResult(Clone)/Info/Point1: 20", screen);
			Assert.Contains("RaidBossResult(Clone)/Info/Point2: 50", screen);
			Assert.Contains("RaidBossResult(Clone)/Info/Hp: 400/1000", screen);
			Assert.Contains("Dummy(Clone)/Dmg: 600", screen);
			Assert.Equal(1, TestGame.Shown(GameObject.Find("RaidBossResult(Clone)/ScrollableArea/contentContainer").transform));	// Aki's damage row alone, not its template

			// 400 HP are left, so the share list follows.
			game.Do("tap AS_RaidBossResultClass CloseButton", "wait 2");	// the boss lives: share it
			Assert.Contains("Dummy(Clone)/Name: Cid", EngineConsole.Screen());
			Assert.Equal(2, TestGame.Shown(GameObject.Find("RaidBossShareListLayer(Clone)/FriendList/ScrollableArea/contentContainer").transform));	// the 2 friends' rows alone
			game.Do("tap AS_RaidBossShareListClass CallFriendOkButton", "screen", "wait 2");
			Assert.Contains("Message/Text: Shared", game.Output);	// ST.sys(827), in lines
			var share = game.Server.Received.Last(r => r.Name == "as_share_raid_quest");
			Assert.Equal("51", share.Fields["raidUID"]);
			// Spaces are stripped so the check holds whether or not the list is written with them.
			Assert.Equal("[2001,2002]", share.Fields["playerUIDList"].Replace(" ", ""));
			game.Do("tap AS_BattleResultClass BackHome", "wait 8");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);

			game.Reply("as_enter_quest", Quest(1101));
			// An empty reply carries no raid keys.
			game.Reply("as_complete_quest", "{}");		// a battle that finds no boss: neither the raid result nor the pop-up again
			game.Do(quest);
			Battle(game);
			Assert.DoesNotContain("RaidBossResult(Clone)", EngineConsole.Screen());
			game.Do("tap AS_BattleResultClass BackHome", "wait 2");
			Assert.DoesNotContain("RaidBossRaid(Clone)", EngineConsole.Screen());
			game.Do("wait 6");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// ---- rules ----

	[Fact]
	public void E2_ACurrentDailyListOrDisabledDailyAchievementsAreNotReset()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game);
			// The list ends an hour from now, so it is not over and nothing is reset.
			AS_AchievementsTable.instance.DailyEndTime = Now() + 3600;
			Assert.Null(AS_AchievementDailyStateClass.CheckNResetDaily());

			// An end time of 0 is long past, but with the feature off there is still no reset.
			AS_AchievementsTable.instance.DailyEndTime = 0;
			AS_GlobalData.Instance.dailyAchievementEnabled = false;
			Assert.Null(AS_AchievementDailyStateClass.CheckNResetDaily());
			// The wait gives any request time to go out before the check.
			game.Do("wait 1");
			Assert.DoesNotContain(game.Server.Received, r => r.Name.Contains("daily"));
		}
	}

	[Fact]
	public void E5_ARefusedRankingClosesWithTheServersMessage()
	{
		using (var game = new TestGame(server: true))
		{
			// A result of 0 is a refusal; its promptMsg is shown.
			game.Reply("as_get_point_event_rank", "{\"result\": 0, \"promptMsg\": \"event over\"}");
			Ranking(game);
			Assert.Contains("event over", EngineConsole.Screen());
			Transform main = TestGame.Find<AS_PointEventMainClass>().transform;
			Assert.False(main.Find("RankLayer").gameObject.activeSelf);
			Assert.True(main.Find("Button").gameObject.activeSelf);		// back to the tabs
			// The refusal leaves the rank unset.
			Assert.Equal(0, AS_GlobalData.Instance.PointEventRank);
		}
	}

	[Fact]
	public void E1_AnUnfinishedAchievementCannotBeClaimed()
	{
		using (var game = new TestGame(server: true))
		{
			// Set before the game starts, so the texts load in this language.
			PlayerPrefs.SetInt("Localization", (int)AS_Localization.TraditionalChinese);	// in 中文
			game.Downloaded("AS_AchievementsDefine", TestGame.Shipped("Resources/GameData/AS_AchievementsDefine.json").Replace("\"reward\": {\"f\": 50}", "\"reward\": {}, \"freeGacha\": 1"));	// 10000003 gives a free gacha draw
			Achiever(game).Do("tap AS_MainButtonBarClass ToAchievementLocal", "wait 6");
			Assert.Contains("10000002/Button/ButtonGraphic/Condition: 達到等級 20", EngineConsole.Screen());	// its Chinese text
			game.Do("tap AS_AchievementButtonClass#3 CharButton");		// its reward's icon tapped
			Assert.Contains("MessageDialog(Clone)/Text: 免費轉蛋一次。", EngineConsole.Screen());	// ST.sys(1256): the reward, not the achievement's state
			game.Do("tap AS_MessageDialogClass OKButtonClick");
			// A row is found by its achievement id and is claimable while its button's collider is
			// enabled.
			Func<string, bool> claimable = id => Engine.LiveObjects().First(o => o.name == id).transform.Find("Button").GetComponent<BoxCollider>().enabled;
			Assert.True(claimable("10000001"));
			Assert.False(claimable("10000002"));	// 12 of 20
			Assert.False(claimable("10000003"));
		}
	}

	[Fact]
	public void E4_AGiftDearerThanThePlayersExchangePointsIsNotExchanged()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_gift_exchange_list_get_2", "{\"giftData\": {\"1\": {\"gift\": [1, 2]}}}");
			PlayerPrefs.SetInt("Localization", (int)AS_Localization.TraditionalChinese);	// in 中文
			Achiever(game);
			// Set after the loading, overriding what the enter-game reply gave, to open the new
			// shop; it is switched off below for the old one.
			AS_GlobalData.Instance.giftExchangeEnabled2 = true;
			game.Do("tap AS_MainButtonBarClass ToGiftExchange", "wait 4");
			Assert.Contains("ExchangeLayer/ScrollableArea/contentContainer/2/GiftName: 5 魔法石", EngineConsole.Screen());	// the goods' Chinese name
			game.Do("tap MS_GiftExchangeButtonClass#2 ButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_exchange_gift_2");	// 50 points, he holds 30
			AS_GlobalData.Instance.giftExchangeEnabled2 = false;
			game.Do("tap AS_MainButtonBarClass ToGiftExchange", "wait 6",
				"tap AS_GiftExchangeButtonClass#2 BuyButton", "tap AS_GiftExchangeClass BuyButton", "wait 2");
			// The refused exchange leaves the old shop open.
			Assert.NotNull(AS_GiftExchangeClass.instance);
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_exchange_gift");
		}
	}


	[Fact]
	public void E3_ACompletedLineOfTheCardIsReportedAsItsBingoAchievement()
	{
		using (var game = new TestGame(server: true))
		{
			Achiever(game);
			// Registered after the loading, so only the card's own report receives it.
			game.Reply("as_set_achievements", "{\"achievements\": [{\"id\": 10000001, \"v\": 1, \"count\": 5, \"completedAt\": 1}]}");
			AS_GlobalData.Instance.TicTacToeEnabled = true;
			foreach (int id in new[] { 10000002, 10000003 })		// the first row's others, as the loading's as_get_all_achievements gave them
				AS_AchievementsTable.instance.SetState(id, 1, 20, 1, true);
			game.Do("tap AS_ShortCutClass TicTacToaClick", "wait 3");
			// With the first row's three cells done, the bingo achievement reports a count of 3.
			Assert.Contains(game.Server.Received, r => r.Name == "as_set_achievements" && r.Fields["achievementValues"].Contains("{\"id\":10000006,\"v\":1,\"count\":3}"));
		}
	}


	[Fact]
	public void E6_ARaidBossIsFoughtOnlyAliveAndWithTheEnergyItCosts()
	{
		using (var game = new TestGame(server: true))
		{
			Raid(game).Do("tap AS_PointEventHelpClass CloseButton", "wait 2");
			// Energy of 20 is short of the 30 the raid battle costs.
			AS_GlobalData.Instance.energyRecoverTime = 300;
			AS_GlobalData.Instance.playerData.maxEnergy = 100;
			AS_GlobalData.Instance.playerData.energy = 20;
			// Bea's boss is already defeated, so OK starts no battle.
			game.Do("tap AS_RaidBossListButtonClass#2 ButtonClick", "wait 1", "tap AS_RaidBossUIInfoClass OkButton", "wait 1");	// Bea's: defeated
			game.Do("tap AS_RaidBossUIInfoClass CancelButton", "tap AS_RaidBossListButtonClass ButtonClick", "wait 1", "tap AS_RaidBossUIInfoClass Use30Button", "wait 1");
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_get_quest_assist");
			Assert.True(TestGame.Find<AS_RaidBossMainClass>().RaidBossLayer.transform.Find("RecoverEnergy").gameObject.activeSelf);	// 20 of 30: recover first
			AS_GlobalData.Instance.playerData.energy = 40;
			game.Do("tap AS_RaidBossListButtonClass ButtonClick", "wait 1", "tap AS_RaidBossUIInfoClass Use30Button", "wait 1");
			Assert.NotNull(game.Server.Received.LastOrDefault(r => r.Name == "as_get_quest_assist"));
			// The chosen boss's raid is kept for the battle.
			Assert.Equal(51, AS_GlobalData.Instance.raidUID);
		}
	}

}

public class AchievementProgressTests
{
	/// <summary>
	/// By default an achievement has no week (-1) and is not bingo. In these tests a week is
	/// reported only while daily achievements are on, and bingo only while TicTacToeEnabled is on.
	/// </summary>
	static AS_AchievementDefine Ach(int id, int count, int week = -1, bool bingo = false)
	{
		return new AS_AchievementDefine { id = id, version = 1, curCount = count, week = week, bingo = bingo };
	}

	[Fact]
	public void E1_ProgressIsReportedWithEachAchievementsCount()
	{
		using (var game = new TestGame(server: true))
		{
			game.SavedPlayer().Start("AS_HomeScene", "wait 1");
			AS_GlobalData.Instance.dailyAchievementEnabled = true;
			AS_GlobalData.Instance.TicTacToeEnabled = true;
			AS_AchievementState.SetAchievement(new System.Collections.Generic.List<AS_AchievementDefine> { Ach(3, 5), Ach(4, 1, week: 2), Ach(9, 2, bingo: true) });
			game.Do("wait 1");

			Assert.True(AS_AchievementState.instance.loaded);
			var request = game.Server.Received.Last(r => r.Name == "as_set_achievements");
			var values = System.Text.Json.JsonDocument.Parse(request.Fields["achievementValues"]).RootElement;
			// Each achievement is reported as id, version and count, in the order given.
			Assert.Equal(new[] { "3:1:5", "4:1:1", "9:1:2" }, values.EnumerateArray()
				.Select(v => v.GetProperty("id").GetInt32() + ":" + v.GetProperty("v").GetInt32() + ":" + v.GetProperty("count").GetInt32()).ToArray());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void E1_WeeklyAndBingoAchievementsAreNotReportedWhileTheirFeatureIsOff()
	{
		using (var game = new TestGame(server: true))
		{
			game.SavedPlayer().Start("AS_HomeScene", "wait 1");
			AS_GlobalData.Instance.dailyAchievementEnabled = false;
			AS_GlobalData.Instance.TicTacToeEnabled = false;
			// Only weekly and bingo achievements are given, and both features are off, so nothing
			// is reported, yet the state still counts as loaded.
			AS_AchievementState.SetAchievement(new System.Collections.Generic.List<AS_AchievementDefine> { Ach(4, 1, week: 2), Ach(9, 2, bingo: true) });
			game.Do("wait 1");

			Assert.True(AS_AchievementState.instance.loaded);
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_set_achievements");
		}
	}
}
