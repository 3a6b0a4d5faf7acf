// Home screen and system screens (jobs S12-S28): a saved player started at home, each screen opened as home opens it.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HomeTests
{
	/// <summary>
	/// The other tests edit this table by exact text, replacing "{\"s\":5}" or "\"month\":5".
	/// String.Replace returns the string unchanged when nothing matches, so changing the spacing or
	/// values here silently turns those variants back into this table. The days are: 1 gives 500 m,
	/// 2 gives 20 f, 3 gives 5 s, 4 gives item 7 twice. The VIP test expects these four days' icons
	/// in this order.
	/// </summary>
	const string Month = "{\"md5\":\"a\",\"loginGift\":[{\"month\":5,\"1\":{\"m\":500},\"2\":{\"f\":20},\"3\":{\"s\":5},\"4\":{\"i\":7,\"count\":2}}]}";

	static TestGame Home(TestGame game)
	{
		game.SavedPlayer().Start("AS_HomeScene", "wait 1");
		return game;
	}

	/// <summary>The month's gift table as loading leaves it (/Data/AS_LoginGiftTable.json, read by LoadData).</summary>
	static void LoginGifts(TestGame game, string json)
	{
		File.WriteAllText(Path.Combine(game.Data, "Data", "AS_LoginGiftTable.json"), json);
		AS_LoginGiftTable.Instance.LoadData();
		game.Do("wait 1");
	}

	/// <summary>
	/// Only active slots with a Number child count, so inactive templates are never matched. First
	/// throws when no shown slot carries the day, which fails the test at that point.
	/// </summary>
	static GameObject Day(int day) { return TestGame.Find<AS_LoginBonusClass>().LoginBonusLayer.transform.Find("Stamp").Cast<Transform>().Where(t => t.gameObject.activeSelf && t.Find("Number") != null && t.Find("Number").GetComponent<tk2dTextMesh>().text == day.ToString()).Select(t => t.gameObject).First(); }

	// S18: the day's gift stamped; the NPC names today's gift; the card holds the month's days alone
	[Fact]
	public void LoginBonusStampsTheNewDayAndNamesItsGift()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();	// enter game's login count: 3
			game.Reply("as_get_login_gift_table", Month);
			// The save holds 2 and the server answers 3, which makes this a new day whose stamp is
			// played as an effect.
			AS_GlobalData.Instance.monthLoginCount = 2;	// his save: yesterday's stamp
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 1.5");
			// At 1.5 seconds after the tap, day 3 is not stamped yet. The effect stamps it during
			// the "wait 6" below.
			Assert.False(Day(3).transform.Find("Stamp").gameObject.activeSelf);	// stamped by the effect that follows
			Assert.Equal(4, TestGame.Shown(AS_LoginBonusClass.instance.LoginBonusLayer.transform.Find("Stamp")));	// the month's 4 days alone
			Assert.True(Day(2).transform.Find("Stamp").gameObject.activeSelf);
			game.Do("wait 6");
			Assert.Equal(3, AS_GlobalData.Instance.monthLoginCount);
			Assert.True(Day(3).transform.Find("Stamp").gameObject.activeSelf);
			Assert.False(Day(4).transform.Find("Stamp").gameObject.activeSelf);
			// A scale of one shows the stamp effect has finished, not just started.
			Assert.Equal(Vector3.one, Day(3).transform.Find("Stamp").localScale);
			Assert.Equal("5", Day(3).transform.Find("Count").GetComponent<tk2dTextMesh>().text);
			Assert.Contains("NPC/Text: You received:\\n5 magic stones", EngineConsole.Screen());
			game.Do("tap AS_LoginBonusClass OkButtonClick");
			Assert.Null(AS_LoginBonusClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
		// In each variant only day 3's gift changes. The NPC's line differs by ticket type, as the
		// two expected texts show.
		foreach (string[] gift in new[] { new[] { "quest", "You received:\\nQuest Ticket x2" }, new[] { "energy", "Here is today's login\\nbonus!" } })	// a quest ticket is named as such; an energy ticket, which the NPC has no line for, is not
			using (var game = new TestGame(server: true))
			{
				game.StartReplies();
				// Day 3's {"s":5} becomes the ticket type with count 2.
				game.Reply("as_get_login_gift_table", Month.Replace("{\"s\":5}", "{\"" + gift[0] + "\":2}"));
				// 7.5 seconds is the 1.5 before the card plus the 6 the effect takes above.
				game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 7.5");
				Assert.Contains("NPC/Text: " + gift[1], EngineConsole.Screen());
			}
	}

	// rule: a second showing on the same day stamps nothing new (the count did not change)
	[Fact]
	public void LoginBonusOnTheSameDayStampsNothingNew()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			LoginGifts(game, Month);
			// Both counts are 3, so nothing changed since the last showing and no stamp effect may
			// run.
			AS_GlobalData.Instance.monthLoginCount = 3;
			AS_GlobalData.Instance.newMonthLoginCount = 3;
			// CreateUI must run before Show, or instance is still null.
			AS_LoginBonusClass.CreateUI();
			AS_LoginBonusClass.instance.Show();
			Assert.True(Day(3).transform.Find("Stamp").gameObject.activeSelf);	// already stamped: no stamp effect
			Assert.False(Day(4).transform.Find("Stamp").gameObject.activeSelf);
		}
	}

	// S21: the age bracket the shop's spending limits use; the dialog opens on its first step alone
	[Theory]
	[InlineData(new[] { "ChooseOver20Button" }, 3)]
	[InlineData(new[] { "ChooseOver13Button", "ParentalPermissionButton" }, 2)]
	[InlineData(new[] { "ChooseAge13Button", "ParentalPermissionButton" }, 1)]
	[InlineData(new[] { "ChooseAge13Button", "ParentalPermissionCloseButton", "NoConfirmCloseButton" }, 0)]
	public void AgeConfirmationSetsTheAgeBracket(string[] taps, int bracket)
	{
		using (var game = AtHome(new TestGame(server: true), OtherMenu(4)))
		{
			Assert.Contains("ChooseAge/Text1: Under 13", EngineConsole.Screen());	// the brackets' texts
			// Only the first step is active when the dialog opens; the other three wait for taps.
			Assert.Equal(new[] { true, false, false, false }, new[] { "ChooseAge", "ParentalPermission", "Limit", "NoConfirm" }.Select(l => AS_AgeConfirmClass.instance.AgeConfirmLayer.transform.Find(l).gameObject.activeSelf));	// its other steps wait
			// Every tap in the data row is sent to AS_AgeConfirmClass in order. The bracket after
			// the last tap is 0 to 3.
			game.Do(taps.Select(t => "tap AS_AgeConfirmClass " + t).ToArray());
			Assert.Equal(bracket, AS_GlobalData.Instance.AgeConfirm);
			Assert.Null(AS_AgeConfirmClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S27: the start (loading) schedules the local reminders and sends the push token the device hands out
	[Fact]
	public void PushRemindersAreScheduledAndTheTokenIsSent()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			Assert.Equal(5, UTNotifications.Manager.Instance.Scheduled.Count);
			var sent = game.Server.Received.Single(r => r.Name == "as_set_push_token");
			Assert.NotEmpty(sent.Fields["token"]);
			Assert.Equal(new[] { "APNS", "2" }, new[] { sent.Fields["providerName"], sent.Fields["provider"] });	// the push provider of the platform (not Android)
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S19: the welcome-back day stamped, as the login bonus's; the card holds its days alone, an item's with its icon
	[Fact]
	public void WelcomeBackBonusStampsTheNewDay()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			// This Replace needs the stored reply to contain "\"monthLoginCount\": 3" with exactly
			// that spacing. Without a match the welcome-back fields are never added and no
			// welcome-back card opens. The added md5 "b" matches the md5 of the gift table reply
			// below.
			game.Reply("as_enter_game", File.ReadAllText(Path.Combine(game.Replies, "as_enter_game.json")).Replace("\"monthLoginCount\": 3", "\"monthLoginCount\": 3, \"welcomeBackFlag\": 1, \"welcomeBackDayCount\": 2, \"md5WelcomeBackGift\": \"b\""));
			game.Reply("as_get_welcomeback_gift_table", "{\"md5\":\"b\",\"welcomeBackGift\":[{\"s\":10},{\"i\":1,\"count\":2},{\"stamina\":1}]}");
			// With 3 saved and 3 from the server, the login bonus is already stamped. Welcome-back
			// 1 against the server's 2 makes a new welcome-back day.
			AS_GlobalData.Instance.monthLoginCount = 3;	// his save: today's login bonus stamped, yesterday's welcome-back day
			AS_GlobalData.Instance.welcomeBackDayCount = 1;
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 16");
			Assert.Equal(2, AS_GlobalData.Instance.welcomeBackDayCount);
			Transform[] days = AS_WelcomeBackBonusClass.instance.WelcomeBackBonusLayer.transform.Find("Stamp").Cast<Transform>()
				.Where(t => t.name.StartsWith("Dummy(")).ToArray();
			Assert.Equal(3, days.Length);
			Assert.Equal(3, TestGame.Shown(AS_WelcomeBackBonusClass.instance.WelcomeBackBonusLayer.transform.Find("Stamp")));	// the days alone
			// Days 1 and 2 are stamped and day 3 is not, matching day count 2.
			Assert.Equal(new[] { true, true, false }, days.Select(d => d.Find("Stamp").gameObject.activeSelf).ToArray());
			Assert.Equal("1", days[2].Find("Count").GetComponent<tk2dTextMesh>().text);
			Assert.True(days[1].Find("Item/Icon/Icon").gameObject.activeInHierarchy);	// the item's icon, with its count
			Assert.Equal("2", days[1].Find("Count").GetComponent<tk2dTextMesh>().text);
			Assert.Empty(Engine.Exceptions);
		}
		foreach (string[] gift in new[] { new[] { "gacha", "Gacha Ticket x2" }, new[] { "quest", "Quest Ticket x2" }, new[] { "energy", "Here is today's" } })	// each ticket named as such (an energy ticket has no line)
			using (var game = new TestGame(server: true))
			{
				game.StartReplies();
				game.Reply("as_enter_game", File.ReadAllText(Path.Combine(game.Replies, "as_enter_game.json")).Replace("\"monthLoginCount\": 3", "\"monthLoginCount\": 3, \"welcomeBackFlag\": 1, \"welcomeBackDayCount\": 2, \"md5WelcomeBackGift\": \"b\""));
				game.Reply("as_get_welcomeback_gift_table", "{\"md5\":\"b\",\"welcomeBackGift\":[{\"s\":10},{\"" + gift[0] + "\":2},{\"stamina\":1}]}");
				AS_GlobalData.Instance.monthLoginCount = 3;
				AS_GlobalData.Instance.welcomeBackDayCount = 1;
				game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 16");
				// An energy ticket's line has no "You received:" prefix. The expected text for
				// energy is the start of the default line.
				Assert.Contains("WelcomeBackBonusLayer(Clone)/NPC/Text: " + (gift[0] == "energy" ? "" : "You received:\\n") + gift[1], EngineConsole.Screen());
			}
	}

	// S19: a day of ex gacha tickets shows how many, not the ticket's id
	[Fact]
	public void WelcomeBackBonusShowsAnExTicketDaysCount()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Reply("as_enter_game", File.ReadAllText(Path.Combine(game.Replies, "as_enter_game.json")).Replace("\"monthLoginCount\": 3", "\"monthLoginCount\": 3, \"welcomeBackFlag\": 1, \"welcomeBackDayCount\": 2, \"md5WelcomeBackGift\": \"b\""));
			game.Reply("as_get_welcomeback_gift_table", "{\"md5\":\"b\",\"welcomeBackGift\":[{\"s\":10},{\"gachaEx\":7,\"count\":3},{\"stamina\":1}]}");
			AS_GlobalData.Instance.monthLoginCount = 3;
			AS_GlobalData.Instance.welcomeBackDayCount = 1;
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 16");
			Transform[] days = AS_WelcomeBackBonusClass.instance.WelcomeBackBonusLayer.transform.Find("Stamp").Cast<Transform>()
				.Where(t => t.name.StartsWith("Dummy(")).ToArray();
			// The count shows the day's count of 3, not the ticket id 7.
			Assert.Equal("3", days[1].Find("Count").GetComponent<tk2dTextMesh>().text);	// 3 of ticket 7
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S26: the staff table scrolls by, title lines marked with @, and closes at its end
	[Fact]
	public void StaffCreditsScrollTheStaffTableAndClose()
	{
		using (var game = AtHome(new TestGame(server: true), OtherMenu(6)))
		{
			string screen = EngineConsole.Screen();
			Assert.Contains("Programming", screen);
			Assert.Contains("Server team", screen);
			Assert.DoesNotContain("@", screen);
			Assert.Equal(6, TestGame.Shown(GameObject.Find("StaffLayer(Clone)/TextList").transform));	// the credits' lines alone, not their heading and name templates
			// The wait of 10 lets the skipped credits reach their end and close themselves.
			game.Do("tap AS_StaffClass SkipButtonDown", "wait 10");
			Assert.Null(AS_StaffClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S28: the regulation dialog shows the regulation table's text and closes
	[Fact]
	public void RegulationDialogShowsItsTextAndCloses()
	{
		using (var game = AtHome(new TestGame(server: true), OtherMenu(1)))
		{
			Assert.Contains("Terms of use", EngineConsole.Screen());
			Assert.Equal(4, TestGame.Shown(GameObject.Find("RegulationLayer(Clone)/ScrollableArea/contentContainer").transform));	// the text's lines alone, not their template
			// Of the four titles, only Title0 is active.
			Assert.Equal(new[] { true, false, false, false }, new[] { 0, 1, 5, 6 }.Select(i => AS_RegulationClass.instance.RegulationLayer.transform.Find("BG/Title" + i).gameObject.activeSelf));	// the terms' title alone
			game.Do("tap AS_RegulationClass CloseButton");
			Assert.Null(AS_RegulationClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S20: the VIP login bonus lists the month's gifts, each day with its icon and amount, and nothing else
	[Fact]
	public void VipLoginBonusListsTheMonthsGifts()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Reply("as_get_login_gift_table", Month);	// loading's gift table
			AS_GlobalData.Instance.monthLoginCount = 3;	// his save: today's login bonus stamped
			// The notice is closed first so the VIP screen is not opened under it.
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton");
			// This is opened by hand because the home schedule never opens it.
			AS_VIPLoginBonusClass.CreateUI();	// as nothing in the game opens it (home's VIP step is empty)
			AS_VIPLoginBonusClass.instance.Show();
			game.Do("wait 1");
			Transform[] days = AS_VIPLoginBonusClass.instance.transform.Find("BonusList").Cast<Transform>()
				.Where(t => t.name.StartsWith("Dummy(")).ToArray();
			Assert.Equal(new[] { "1", "2", "3", "4" }, days.Select(d => d.Find("Number").GetComponent<tk2dTextMesh>().text).ToArray());
			Assert.Equal(4, TestGame.Shown(AS_VIPLoginBonusClass.instance.transform.Find("BonusList")));	// the days alone
			// Each day has exactly one child other than Number and Count. Single throws if a day
			// has two icons or none.
			Assert.Equal(new[] { "Money", "FriendPoint", "MagicStone", "Item" }, days.Select(d => d.Cast<Transform>().Select(c => c.name).Single(n => n != "Number" && n != "Count")).ToArray());
			Assert.Equal("5", days[2].Find("Count").GetComponent<tk2dTextMesh>().text);
			game.Do("tap AS_VIPLoginBonusClass BGButtonClick");
			Assert.Null(AS_VIPLoginBonusClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S20: the VIP service screen shows the VIP status; its login info button swaps it for the bonus list, the back bar swaps back, then goes home
	[Fact]
	public void VipServiceSwapsTheStatusAndTheBonusList()
	{
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass VIPStatusClick", "wait 1"))
		{
			Transform vip = AS_VIPServiceClass.instance.transform;
			string[] panels = { "BG", "BG2", "BonusList" };
			Assert.Equal(new[] { true, true, false }, panels.Select(p => vip.Find(p).gameObject.activeSelf));
			// The login-info button hides both status panels and shows the list.
			game.Do("tap AS_VIPServiceClass VIPLoginInfoButton", "wait 1");
			Assert.Equal(new[] { false, false, true }, panels.Select(p => vip.Find(p).gameObject.activeSelf));
			// The first back only swaps the panels back. The second back leaves the screen for
			// home.
			game.Do("tap AS_BackBarClass BackButtonClick", "wait 1");
			Assert.Equal(new[] { true, true, false }, panels.Select(p => vip.Find(p).gameObject.activeSelf));
			game.Do("tap AS_BackBarClass BackButtonClick", "wait 1");
			Assert.True(AS_VIPServiceClass.instance == null && AS_MainInfoClass.instance.MainInfoLayer.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>A saved player at home, the notice the schedule opens first closed.</summary>
	static TestGame AtHome(TestGame game, params string[] then)
	{
		// The notice the home schedule opens first is always closed here. Tests that need that
		// notice open, or that must change state before it appears, start without this helper.
		game.SavedPlayer().Start("AS_HomeScene", "wait 2", "tap AS_NoticeMainClass CloseButton", "wait 1");
		return game.Do(then);
	}

	/// <summary>The other menu's button n (1 regulation, 4 age, 5 report, 6 staff).</summary>
	static string[] OtherMenu(int n) { return new[] { "tap AS_MainButtonBarClass OtherSubButtonClick", "wait 1", "tap AS_OtherInfoClas Button" + n, "wait 1" }; }

	// S12: home asks for the content time-stamp; a newer patch whose files are missing offers the download, which OK starts
	[Fact]
	public void NewerPatchOffersTheDownload()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_content_timestamp", "{\"patchTS\": 2}");
			File.WriteAllText(Path.Combine(game.Files, "AS_PatchENAndroidVer.txt"), "2");
			// The local patch list names a sound the files folder lacks. The test expects that gap
			// to bring up the download offer.
			File.WriteAllText(Path.Combine(game.Files, "AS_PatchENAndroid.json"), "{\"Sound\": {\"AS_se_New\": \"0123\"}}");
			AtHome(game);
			Assert.Contains("New game data is available.", EngineConsole.Screen());
			game.Do("tap AS_MessageDialogClass OKButtonClick", "wait 1");
			Assert.Equal("AS_DownPatchScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S13: after the notice, an unreceived purchase is replayed to the server and the lock changes uploaded
	[Fact]
	public void HomeScheduleReplaysThePurchaseAndUploadsTheLocks()
	{
		using (var game = new TestGame(server: true))
		{
			// The short wait lets the save load before the home schedule reaches the purchase and
			// lock lists. Entries added afterwards are still seen by the schedule.
			game.SavedPlayer().Start("AS_HomeScene", "wait 0.1");	// his save loaded: a purchase left unreceived, a lock not uploaded
			AS_GlobalData.Instance.purchaseLogList.Add(new AS_PurchaseLog { id = "stone60", receipt = "r-1" });
			AS_GlobalData.Instance.charLockDirty.Add(501);
			// After 2 seconds the notice is open and the purchase has not been posted. The replay
			// has to wait until the notice is closed.
			game.Do("wait 2");
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_add_magic_stone");	// the notice comes first
			game.Do("tap AS_NoticeMainClass CloseButton", "wait 2");
			Assert.Contains("r-1", game.Server.Received.Single(r => r.Name == "as_add_magic_stone").Fields["receipt"]);
			// received is set to 1 only after the server's answer.
			Assert.Equal(1, AS_GlobalData.Instance.purchaseLogList[0].received);
			Assert.Contains("501", game.Server.Received.Single(r => r.Name == "as_update_char_lock_list").Fields["lockList"]);
			Assert.Empty(AS_GlobalData.Instance.charLockDirty);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S13, S18, S19 across a quit: what home's schedule changed (the receipt received, the locks uploaded, both bonus days
	// stamped) is saved when the player quits; a start the same day posts none again, shows no bonus and fetches not the
	// saved welcome-back table (its md5 the server's); a new day shows the next bonuses, the welcome-back gifts the saved ones
	[Fact]
	public void HomeScheduleChangesAreKeptAcrossAQuit()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			string enter = File.ReadAllText(Path.Combine(game.Replies, "as_enter_game.json"));
			string[] start = { "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10" };
			game.Reply("as_enter_game", enter.Replace("\"monthLoginCount\": 3", "\"monthLoginCount\": 3, \"welcomeBackFlag\": 1, \"welcomeBackDayCount\": 2, \"md5WelcomeBackGift\": \"b\""));
			game.Reply("as_get_login_gift_table", Month.Replace("\"month\":5", "\"month\":12"));
			game.Reply("as_get_welcomeback_gift_table", "{\"md5\":\"b\",\"welcomeBackGift\":[{\"s\":10},{\"m\":1000},{\"stamina\":1}]}");
			game.SavedPlayer().Start(Scenes.First, "wait 3");
			AS_GlobalData.Instance.purchaseLogList.Add(new AS_PurchaseLog { id = "stone60", receipt = "r-1" });
			// This is saved before the start button is pressed, so the purchase is already in the
			// save the quit and restart read back.
			AS_GlobalData.Instance.Save();	// as the shop's purchase left it, unreceived
			// Skip(1) drops the "wait 3" the title already ran above.
			game.Do(start.Skip(1).ToArray());
			AS_GlobalData.Instance.charLockDirty.Add(501);
			// These are the first run's dialogs in the schedule's order: login bonus, welcome-back
			// bonus, then the notice.
			game.Do("wait 5", "tap AS_LoginBonusClass OkButtonClick", "wait 6", "tap AS_WelcomeBackBonusClass OkButtonClick", "wait 1", "tap AS_NoticeMainClass CloseButton", "wait 2");
			Assert.Equal(new[] { 3, 2 }, new[] { AS_GlobalData.Instance.monthLoginCount, AS_GlobalData.Instance.welcomeBackDayCount });
			Assert.Equal(1, game.Server.Received.Count(r => r.Name == "as_add_magic_stone"));

			// The request count before the restart is kept so the same-day checks look only at
			// what the second run posted.
			int first = game.Server.Received.Count;
			// This is the same day: the server still answers with login count 3 and welcome-back
			// day 2, both already stamped, so no bonus may open.
			game.Restart(start);
			Assert.True(AS_LoginBonusClass.instance == null && AS_WelcomeBackBonusClass.instance == null && AS_NoticeMainClass.instance != null);
			game.Do("tap AS_NoticeMainClass CloseButton", "wait 2");
			string[] posted = game.Server.Received.Skip(first).Select(r => r.Name).ToArray();
			Assert.Contains("as_enter_game", posted);
			Assert.DoesNotContain("as_add_magic_stone", posted);
			Assert.DoesNotContain("as_update_char_lock_list", posted);
			Assert.DoesNotContain("as_get_welcomeback_gift_table", posted);

			// With its reply file gone, the welcome-back table cannot come from the server. The
			// gifts shown next must therefore come from the table the first run saved.
			File.Delete(Path.Combine(game.Replies, "as_get_welcomeback_gift_table.json"));	// the next day's gifts are the saved table's
			// This is the next day: login count 4 and welcome-back day 3, one past what the first
			// run stamped.
			game.Reply("as_enter_game", enter.Replace("\"monthLoginCount\": 3", "\"monthLoginCount\": 4, \"welcomeBackFlag\": 1, \"welcomeBackDayCount\": 3, \"md5WelcomeBackGift\": \"b\""));
			game.Restart(start);
			Assert.True(AS_LoginBonusClass.instance != null);
			game.Do("wait 5", "tap AS_LoginBonusClass OkButtonClick", "wait 6");
			Transform[] days = AS_WelcomeBackBonusClass.instance.WelcomeBackBonusLayer.transform.Find("Stamp").Cast<Transform>().Where(t => t.name.StartsWith("Dummy(")).ToArray();
			Assert.Equal(3, days.Length);
			// Days 1 and 3 show the saved table's s 10 and stamina 1, not anything fetched.
			Assert.Equal(new[] { "10", "1" }, new[] { days[0], days[2] }.Select(d => d.Find("Count").GetComponent<tk2dTextMesh>().text));
			Assert.Equal(new[] { 4, 3 }, new[] { AS_GlobalData.Instance.monthLoginCount, AS_GlobalData.Instance.welcomeBackDayCount });
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S14: a menu button (the communication bar's web pages) hides home and shows its screen; the back bar goes home again;
	// the gift exchange left for home leaves no character list's bottom bar up (its list, made with it, never popped up)
	[Fact]
	public void MenuButtonOpensItsScreenAndBackReturnsHome()
	{
		// The internet page is reached through the communication sub-bar, so both taps are needed.
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass CommunicationButtonClick", "tap AS_MainButtonBarClass InternetButtonClick", "wait 1"))
		{
			Assert.Null(AS_MainInfoClass.instance);
			Assert.True(AS_CommunicationClass.instance.CommunicationLayer.activeSelf);
			game.Do("tap AS_BackBarClass BackButtonClick", "wait 1");
			Assert.Null(AS_CommunicationClass.instance);
			Assert.True(AS_MainInfoClass.instance.MainInfoLayer.activeSelf);
			// The gift exchange is left through the home button, not the back bar.
			game.Do("tap AS_MainButtonBarClass GiftExchangeClick", "wait 2", "tap AS_MainButtonBarClass HomeButtonClick", "wait 2");
			Assert.True(AS_MainInfoClass.instance.MainInfoLayer.activeSelf);
			Assert.DoesNotContain(Engine.LiveObjects(), g => g.name == "CharListBottomBar(Clone)" && g.activeInHierarchy);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S14: the top bar's quest button asks for the events and opens the quest list in home's place
	[Fact]
	public void TopBarQuestButtonOpensTheQuestList()
	{
		using (var game = AtHome(new TestGame(server: true), "tap AS_TopBarClass TownButtonClick", "wait 2"))
		{
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_event_info");
			Assert.True(AS_BattleListClass.instance != null);
			Assert.Null(AS_MainInfoClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S14: after a start through the title and loading, the team and other buttons open their sub-bars (the team bar without its hidden
	// menus), one at a time, which stay open; the background closes them
	[Fact]
	public void MenuSubBarsOpenAndClose()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton", "wait 1", "tap AS_MainButtonBarClass TeamButtonClick", "wait 1");
			Transform bar = AS_MainButtonBarClass.instance.transform;
			Assert.True(bar.Find("SecondButtonBar1").gameObject.activeSelf);
			// Six buttons of the team sub-bar are active; the others stay hidden.
			Assert.Equal(6, bar.Find("SecondButtonBar1").Cast<Transform>().Count(b => b.gameObject.activeSelf));	// terrain skills, weapons off
			game.Do("tap AS_MainButtonBarClass OtherButtonClick", "wait 1");
			Assert.False(bar.Find("SecondButtonBar1").gameObject.activeSelf);
			Assert.True(bar.Find("SecondButtonBar2").gameObject.activeSelf);
			game.Do("tap AS_MainButtonBarClass BGButtonClick", "wait 1");
			Assert.False(bar.Find("SecondButtonBar2").gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S14: the menu's "new" hints (team, character list; the upgrade's stays off) show a character received, across a quit, until the list is seen
	[Fact]
	public void MenuHintsShowANewCharacterUntilTheListIsSeen()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Reply("as_get_gift_after_id", "{\"gift\":[{\"giftUID\":33,\"subject\":\"Welcome\",\"charID\":7,\"charCount\":1}]}");
			string[] start = { "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton", "wait 1" };
			game.SavedPlayer().Start(Scenes.First, start);
			Assert.Equal(new[] { false, false, false }, Hints());	// nothing new
			// Receiving the present with character 7 sets the hints.
			game.Do("tap AS_MainButtonBarClass PresentButtonClick", "wait 2", "tap AS_PresentButtonClass ReceiveButtonClick", "wait 2", "tap AS_PresentDialogClass OKButtonClick", "wait 1");
			Assert.Equal(new[] { true, true, false }, Hints());
			// After a quit the hints are still on, so they are read from the save and not only
			// from memory.
			game.Restart(start);
			Assert.Equal(new[] { true, true, false }, Hints());
			game.Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2");
			Assert.Equal(new[] { false, false, false }, Hints());
			Assert.Empty(Engine.Exceptions);
		}
	}

	static bool[] Hints()
	{
		// The order is the top button's hint, then the sub-bar's 04 and 02 buttons. The expected
		// arrays follow this order, and the last one stays off.
		return new[] { "02 BasicButton/Himts", "SecondButtonBar1/04 BasicButton/Himts", "SecondButtonBar1/02 BasicButton/Himts" }
			.Select(p => AS_MainButtonBarClass.instance.transform.Find(p).gameObject.activeSelf).ToArray();
	}

	// S15: the shortcut panel's badges show the server's counts of presents and friend requests
	[Fact]
	public void ShortcutBadgesShowTheServersCounts()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gift_count", "{\"giftCount\": 4}");
			game.Reply("as_get_all_friend_request_count", "{\"requestCount\": 2}");
			AtHome(game);
			AS_ShortCutClass shortcut = TestGame.Find<AS_ShortCutClass>();
			Assert.True(shortcut.PresentCountBG.gameObject.activeSelf);
			Assert.Equal("4", shortcut.PresentCountBG.transform.Find("TextMesh").GetComponent<tk2dTextMesh>().text);
			// The badge sits inside the Present icon, as the screen path shows.
			Assert.Contains("ShortCutLayer(Clone)/Present/CountBG/TextMesh: 4", EngineConsole.Screen());	// inside its Present icon, as the friend badge in Friend
			Assert.Equal("2", shortcut.transform.Find("Friend/CountBG/TextMesh").GetComponent<tk2dTextMesh>().text);
			Assert.True(shortcut.transform.Find("Friend/CountBG").gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S15: with a raid event on (enter game's raid event, its downloaded table naming the icon's art), the raid boss icon shows the server's count of found bosses
	[Fact]
	public void RaidBossIconShowsTheFoundBosses()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			// The extra key turns on raid event 3, whose table is downloaded below.
			game.ReplyKeys("as_enter_game", "\"raidEventID\": 3");
			game.Reply("as_get_raid_boss_count", "{\"raidBossCount\": 2}");
			// The event runs from 2020 to 2099, so it is on whenever the test runs.
			game.Downloaded("AS_RaidEvent3", "{\"event\": {\"eventID\": 3, \"startTime\": \"1-1-2020 0:0:0\", \"endTime\": \"1-1-2099 0:0:0\", \"button\": \"RaidEvent3Button\"}}");
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10");
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_raid_boss_count");
			Transform raid = TestGame.Find<AS_ShortCutClass>().transform.Find("RaidBoss");
			Assert.True(raid.gameObject.activeSelf);
			Assert.Contains("RaidBoss/Button/ButtonGraphic/Bar/Count: 2", EngineConsole.Screen());	// its bar, once the icon's art (his download) loaded
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S16: a banner of the banner table shows at home; tapping it runs its command (here: open its notice)
	[Fact]
	public void BannerTapRunsItsCommand()
	{
		using (var game = Banners(new TestGame(server: true), "1-1-2100 0:0:0"))
		{
			// Notice id 3 is the banner's value, which is what the tap opens.
			File.WriteAllText(Path.Combine(game.Data, "Data", "AS_NoticeTable.json"), "{\"notice\": [" + Notice(3, 1, "Campaign", "Double drops all week.") + "]}");
			AtHome(game);
			// A single banner gives a single dot; the template dot is inactive.
			Assert.Equal(1, TestGame.Shown(GameObject.Find("BannerLayer(Clone)/ScrollAreaPage/Dot").transform));	// the banner's dot alone, not its template
			game.Do("tap AS_BannerClass BannerClick", "wait 1");
			Assert.Contains("Double drops all week.", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule (S16): a banner past its end time is not shown
	[Fact]
	public void EndedBannerIsNotShown()
	{
		// With its end time in 2001 the banner has ended, so the banner layer is up but its page
		// is hidden.
		using (var game = AtHome(Banners(new TestGame(server: true), "1-1-2001 0:0:0")))
		{
			Assert.True(AS_BannerClass.instance.gameObject.activeSelf);
			Assert.False(AS_BannerClass.instance.transform.Find("ScrollAreaPage").gameObject.activeSelf);
		}
	}

	/// <summary>The banner table loading left (one banner opening notice 3, until the end time) and its image on the server.</summary>
	static TestGame Banners(TestGame game, string end)
	{
		Directory.CreateDirectory(Path.Combine(game.Files, "Image"));
		File.WriteAllBytes(Path.Combine(game.Files, "Image", "b1.png"), Png(900, 300));
		Directory.CreateDirectory(Path.Combine(game.Data, "Data"));
		// value 3 is the notice id the tap opens. startTime and endTime limit when the banner
		// shows.
		File.WriteAllText(Path.Combine(game.Data, "Data", "AS_BannerDefine.json"), "{\"Banner\": [{\"type\": 1, \"nameEN\": \"b1.png\", \"value\": 3, \"startTime\": \"1-1-2000 0:0:0\", \"endTime\": \"" + end + "\"}]}");
		return game;
	}

	static byte[] Png(int width, int height)
	{
		// The image is 2048 bytes. Only the fixed leading bytes and the two sizes are written;
		// everything else stays zero.
		byte[] png = new byte[2048];
		new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
		// Width and height are written as four bytes each, most significant first, from offset 16.
		// The (byte) cast keeps the low 8 bits, so 900 gives 0, 0, 3, 132.
		new[] { width >> 24, width >> 16, width >> 8, width, height >> 24, height >> 16, height >> 8, height }.Select(b => (byte)b).ToArray().CopyTo(png, 16);
		return png;
	}

	// S17: the notices opened after the server's content changed are fetched; the player's group lists them; a row opens its detail; a tab lists its group
	[Fact]
	public void NoticesAreFetchedListedAndOpened()
	{
		using (var game = AtHome(new TestGame(server: true)))
		{
			// A content time-stamp unlike the stored one is what makes opening the notices fetch
			// them.
			game.Reply("as_get_content_timestamp", "{\"contentTS\": 5}");
			// With update 1 the list is replaced. Group 1 goes to the main list, group 2 to the
			// other tab.
			game.Reply("as_get_notice", "{\"update\": 1, \"notice\": [" + Notice(3, 1, "Maintenance", "The servers stop at 3.") + ", " + Notice(4, 2, "Other group", "In the others tab.") + "]}");
			game.Do("tap AS_MainButtonBarClass NoticeButtonClick", "wait 2");
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_notice");
			// A rank-1 player's group lists only group 1.
			Assert.Equal(new[] { "Maintenance" }, NoticeRows());	// a rank-1 player's group: the normal notices
			Assert.Equal("Content", AS_NoticeButtonClass.FindObjectOfType<AS_NoticeButtonClass>().transform.parent.name);	// its row, in the one content the script reaches by both paths,
			Assert.Equal(1, TestGame.Shown(GameObject.Find("NoticeLayer(Clone)/ScrollableArea/Content").transform));	// alone, not its template
			game.Do("tap AS_NoticeButtonClass NoticeButtonClick", "wait 1");
			Assert.Contains("The servers stop at 3.", EngineConsole.Screen());
			game.Do("tap AS_NoticeMainClass BackButtonClick", "wait 1");
			Assert.DoesNotContain("The servers stop at 3.", EngineConsole.Screen());
			game.Do("tap AS_NoticeMainClass GroupButton03Click", "wait 1");
			Assert.Equal(new[] { "Other group" }, NoticeRows());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S17: the fetched notices, kept on the device, are listed in their groups after a restart
	[Fact]
	public void FetchedNoticesAreListedAfterARestart()
	{
		using (var game = AtHome(new TestGame(server: true)))
		{
			game.Reply("as_get_content_timestamp", "{\"contentTS\": 5}");
			game.Reply("as_get_notice", "{\"update\": 1, \"notice\": [" + Notice(3, 1, "Maintenance", "The servers stop at 3.") + ", " + Notice(4, 2, "Other group", "In the others tab.") + "]}");
			game.Do("tap AS_MainButtonBarClass NoticeButtonClick", "wait 2");
			// update 0 says nothing changed, so after the restart the rows must come from the
			// device.
			game.Reply("as_get_notice", "{\"update\": 0}");
			// Reset must be followed by Register, or the scenes are unknown to the new run.
			Engine.Reset(game.Data);	// the game started again
			Scenes.Register(game.Settings);
			// This is a restart on the data left by the first run, without a new saved player.
			game.Start("AS_HomeScene", "wait 2", "tap AS_NoticeMainClass CloseButton", "wait 1", "tap AS_MainButtonBarClass NoticeButtonClick", "wait 2");
			Assert.Equal(new[] { "Maintenance" }, NoticeRows());
			game.Do("tap AS_NoticeMainClass GroupButton03Click", "wait 1");
			Assert.Equal(new[] { "Other group" }, NoticeRows());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S17: a notice the server sends without an end time is listed
	[Fact]
	public void ANoticeWithoutAnEndTimeIsListed()
	{
		using (var game = AtHome(new TestGame(server: true)))
		{
			game.Reply("as_get_content_timestamp", "{\"contentTS\": 5}");
			// This removes the end time by matching the exact text Notice writes. If Notice's end
			// time or spacing changes, this Replace matches nothing and the test no longer covers
			// a notice without an end time.
			game.Reply("as_get_notice", "{\"update\": 1, \"notice\": [" + Notice(3, 1, "Maintenance", "The servers stop at 3.").Replace(", \"endTime\": \"1-1-2100 0:0:0\"", "") + "]}");
			game.Do("tap AS_MainButtonBarClass NoticeButtonClick", "wait 2");
			Assert.Equal(new[] { "Maintenance" }, NoticeRows());
		}
	}

	static string[] NoticeRows()
	{
		// Only active rows count, so the inactive template row is left out.
		return Engine.LiveObjects().SelectMany(o => o.GetComponents<AS_NoticeButtonClass>()).Where(b => b.gameObject.activeInHierarchy)
			.Select(b => b.transform.Find("Title").GetComponent<TextMesh>().text).ToArray();
	}

	static string Notice(int id, int group, string title, string content)
	{
		// The summary repeats the title. The end time's text here must stay as the no-end-time
		// test expects to find it.
		return "{\"id\": " + id + ", \"group\": " + group + ", \"titleEN\": \"" + title + "\", \"summaryEN\": \"" + title + "\", \"contentEN\": \"" + content
			+ "\", \"startTime\": \"1-1-2000 0:0:0\", \"endTime\": \"1-1-2100 0:0:0\"}";
	}

	// S22: a volume slider dragged sets its volume, shows it and sets home's music; the volume is kept after a restart
	[Fact]
	public void VolumeSliderSetsTheVolume()
	{
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass VolumeButtonClick", "wait 1", "drag AS_AudioOptionLayer BGMSlider 0.4", "screen"))
		{
			Assert.Equal(0.4f, AS_GlobalData.Instance.bgmVolume);
			// Slider position 0.4 is shown as 40.
			Assert.Contains("BGM Text: 40", game.Output);
			Assert.Equal(0.4f, TestGame.Find<AS_HomeMainClass>().GetComponent<AudioSource>().volume);	// home's music
			Assert.Empty(Engine.Exceptions);
			Engine.Reset(game.Data);	// the game started again
			Scenes.Register(game.Settings);
			game.Start("AS_HomeScene", "wait 2", "tap AS_NoticeMainClass CloseButton", "wait 1", "tap AS_MainButtonBarClass VolumeButtonClick", "wait 1");
			// The volume is kept in PlayerPrefs under "bgmVolume", which outlives the reset.
			Assert.Equal(0.4f, PlayerPrefs.GetFloat("bgmVolume"));
			Assert.Contains("BGM Text: 40", EngineConsole.Screen());
		}
	}

	// S24: a typed gift code is sent; the server's answer is shown
	[Fact]
	public void GiftCodeIsSent()
	{
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass ItemCodeButtonClick", "wait 1",
			"tap AS_ItemCodeClass CodeKeyboardClick", "type GIFT-42", "tap AS_ItemCodeClass OKButtonClick", "wait 1"))
		{
			Assert.Equal("GIFT-42", game.Server.Received.Single(r => r.Name == "as_use_gift_code").Fields["code"]);
			Assert.Contains("The gift was received.", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S25: the profile's rename sends the typed name and shows the server's
	[Fact]
	public void ProfileRenameSendsTheNewName()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_rename_player", "{\"name\": \"Akira\"}");
			AtHome(game, "tap AS_MainButtonBarClass PlayerInfoButtonClick", "wait 1", "tap AS_PlayerInfoClass RemaneButtonClick",
				"tap AS_PlayerInfoClass RenameKeyboardClick", "type Akira", "tap AS_PlayerInfoClass RenameComfirmClick", "wait 1", "screen");
			Assert.Equal("Akira", game.Server.Received.Single(r => r.Name == "as_rename_player").Fields["newName"]);
			// The player's name is updated from the server's answer.
			Assert.Equal("Akira", AS_GlobalData.Instance.playerData.playerName);
			Assert.Contains("TopBar/TextName: Akira", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S25: the profile's share panel opens only on its button, with the Facebook button (English), and closes
	[Fact]
	public void ProfileSharePanelOpensOnItsButton()
	{
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass PlayerInfoButtonClick", "wait 1"))
		{
			Transform share = AS_PlayerInfoClass.instance.PlayerInfoLayer.transform.Find("Share");
			Assert.False(share.gameObject.activeSelf);
			// With titles off, neither the titles' list nor the mark of the title in use is shown.
			Assert.False(AS_PlayerInfoClass.instance.ScrollAreaClass.gameObject.activeInHierarchy || AS_PlayerInfoClass.instance.SelectIcon.activeInHierarchy);	// titles off: no titles' list, no mark of the title in use
			game.Do("tap AS_PlayerInfoClass ShareClick", "wait 1");
			Assert.Equal(new[] { true, true, false }, new[] { share, share.Find("FBButton"), share.Find("TwtButton") }.Select(t => t.gameObject.activeSelf));
			game.Do("tap AS_PlayerInfoClass ShareCloseClick", "wait 1");
			Assert.False(share.gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S28: the other menu's report dialog shows the contact text, the regulation's lines and its buttons of the language, opens the contact page with the player's ID, and closes
	[Fact]
	public void ReportDialogShowsTheContactTextAndOpensTheContactPage()
	{
		using (var game = AtHome(new TestGame(server: true), OtherMenu(5)))
		{
			string screen = EngineConsole.Screen();
			Assert.Contains("ReportDialogLayer(Clone)/Text: Report an abusive player or a problem with\\nthe game.", screen);	// whole words
			Assert.Contains("Tell us the player ID", screen);
			Assert.Equal(2, TestGame.Shown(GameObject.Find("ReportDialogLayer(Clone)/ScrollableArea/contentContainer").transform));	// the text's lines alone, not their template
			// The report dialog shows the ButtonTc button and hides ButtonJp.
			Assert.Equal(new[] { false, true }, new[] { "ButtonJp", "ButtonTc" }.Select(b => AS_ReportDialogClass.instance.ReportLayer.transform.Find(b).gameObject.activeSelf));	// the buttons of the language (not Japanese)
			game.Do("tap AS_ReportDialogClass ReportButton");
			Assert.StartsWith("https://", Application.OpenedURLs.Last());	// the contact page, with the player's ID
			// 1001 is the saved player's ID.
			Assert.EndsWith("?id=1001", Application.OpenedURLs.Last());
			game.Do("tap AS_ReportDialogClass CloseButton");
			Assert.Null(AS_ReportDialogClass.instance);
			Assert.DoesNotContain(Engine.LiveObjects(), o => o.name.StartsWith("ReportDialogLayer"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S25: titles the server says the player gained are listed in his profile; one's info shows its description; using one sends it and shows it
	[Fact]
	public void ProfileTitleInUseIsSentAndShown()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.ReplyKeys("as_enter_game", "\"PlayerTitleEnabled\": 1");
			// The server says the player gained titles 1 and 2, so the list has two rows.
			game.Reply("as_get_player_all_title", "{\"playerTitle\": [1, 2]}");
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton", "wait 1",
				"tap AS_MainButtonBarClass PlayerInfoButtonClick", "wait 1", "tap AS_PlayerTitleButtonClass#2 InfoButtonClick", "screen", "tap AS_MessageDialogClass OKButtonClick",
				"tap AS_PlayerTitleButtonClass#2 UseButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 1");
			// Newlines and spaces are removed, so where the dialog wraps the description does not
			// affect the match.
			Assert.Contains("MessageDialog(Clone)/Text:Earnedbydefeatingadragon.", game.Output.Replace("\\n", "").Replace(" ", ""));	// the title's info
			Assert.Equal("2", game.Server.Received.Single(r => r.Name == "as_set_player_title").Fields["id"]);
			Assert.Equal(2, AS_GlobalData.Instance.playerData.playerTitle);
			Assert.Contains("Dragon Slayer", EngineConsole.Screen());
			Assert.Equal(2, AS_PlayerInfoClass.instance.ScrollAreaClass.contentContainer.transform.Cast<Transform>().Count(t => t.name == "DummyButton(Clone)"));	// the titles' rows in their list
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S27: the raid boss screen's push switch turns the server's push notifications on and shows it
	[Fact]
	public void PushSwitchTurnsPushNotificationsOn()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_set_push_enabled", "{\"pushNotificationEnabled\": 1}");
			AtHome(game, "tap AS_MainButtonBarClass RaidBossClick", "wait 2", "tap AS_RaidBossMainClass ClientPushEnable", "wait 1");
			// The switch sends isEnabled "1", and the flag is set from the server's answer.
			Assert.Equal("1", game.Server.Received.Single(r => r.Name == "as_set_push_enabled").Fields["isEnabled"]);
			Assert.True(AS_GlobalData.Instance.pushNotificationEnabled);
			Assert.True(AS_RaidBossMainClass.instance.RaidBossLayer.transform.Find("PushMsg/OtherButton/ButtonGraphic/Dot").gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S23: a story's option button opens its text options; their sliders set the text speed, auto time and frame alpha, which
	// the story takes up when Back closes them
	[Fact]
	public void StoryTextOptionsSetTheDramasTextSpeedAutoTimeAndAlpha()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton", "wait 1");
			// The drama file is written after the start and before ShowDrama, which reads it.
			File.WriteAllText(Path.Combine(game.Data, "Drama", "AS_CharDrama0003_1.unity3d"), "{\"id\": 1, \"drama\": [{\"name\": \"Ryle\", \"content\": \"I swore to guard this town.\"}]}");
			game.Do("tap AS_MainButtonBarClass CharListButtonClick", "wait 2", "tap AS_CharacterBoxButtonClass#3 ButtonClick", "wait 2", "tap AS_CharStatusClass ShowDrama", "wait 5",
				"tap MS_DramaClass MenuButtonClick", "tap MS_DramaClass OptionButtonClick",
				"drag MS_OptionDramaClass SpeedSlider 1", "drag MS_OptionDramaClass AutoTimeSlider 0.2", "drag MS_OptionDramaClass AlphaSlider 0.5", "screen");
			// The shown speed and the stored speed differ: slider position 1 is stored as 1 and
			// shown as 2.0.
			Assert.Contains("OptionLayout/TextSpeed: 2.0", game.Output);
			Assert.Equal(new[] { 1f, 0.2f, 0.5f }, new[] { AS_GlobalData.Instance.dramaTextSpeed, AS_GlobalData.Instance.dramaAutoTime, AS_GlobalData.Instance.dramaAlpha });
			game.Do("tap MS_OptionDramaClass OnBackButtonClick");
			Assert.False(MS_DramaClass.instance.OptionLayout.activeSelf);
			// The frame's alpha is checked only after Back, since the story takes up the options
			// only when they close.
			Assert.Equal(0.5f, MS_DramaClass.instance.dramaDialog.GetComponent<tk2dSlicedSprite>().color.a);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule (S12): an unchanged patch time-stamp fetches no patch list
	[Fact]
	public void UnchangedPatchTimestampFetchesNoPatchList()
	{
		using (var game = AtHome(new TestGame(server: true)))
		{
			Assert.Contains(game.Server.Received, r => r.Name == "as_get_content_timestamp");
			// Any GET request is counted as a patch-list fetch, so none may appear at all.
			Assert.DoesNotContain(game.Server.Received, r => r.Method == "GET");
			Assert.True(AS_MessageDialogClass.instance == null || !AS_MessageDialogClass.instance.IsEnable());
		}
	}

	// rule (S13): friend points a quest earned are shown first; the notices wait for that dialog
	[Fact]
	public void FriendPointsComeFirst()
	{
		using (var game = new TestGame(server: true))
		{
			game.SavedPlayer().Start("AS_HomeScene", "wait 0.1");
			// This is set after the load and before the schedule runs, as a finished quest's reply
			// would leave it.
			AS_GlobalData.Instance.friendPointAdd = 15;	// as a completed quest's reply leaves it
			game.Do("wait 2");
			Assert.True(AS_PresentDialogClass.instance != null && AS_PresentDialogClass.instance.gameObject.activeSelf);
			// The notice must not open until the points dialog is closed.
			Assert.True(AS_NoticeMainClass.instance == null);
			Assert.Equal(new[] { "Point" }, AS_PresentDialogClass.instance.transform.Find("Single/DummyResource").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));	// the friend points' icon alone
			game.Do("tap AS_PresentDialogClass OKButtonClick", "wait 2");
			// Closing the dialog clears the pending points.
			Assert.Equal(0, AS_GlobalData.Instance.friendPointAdd);
			Assert.True(AS_NoticeMainClass.instance != null);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule (S13): the day's login bonus (enter game's new login count, loading's gift table) comes before the notices, which open once it is closed
	[Fact]
	public void LoginBonusComesBeforeTheNotices()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Reply("as_get_login_gift_table", Month);
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10");
			Assert.True(AS_LoginBonusClass.instance != null);
			// A destroyed instance from an earlier run still compares equal to null here.
			Assert.True(AS_NoticeMainClass.instance == null);	// (a destroyed one of an earlier run is null to the game)
			game.Do("wait 5", "tap AS_LoginBonusClass OkButtonClick", "wait 1");
			Assert.Equal(3, AS_GlobalData.Instance.monthLoginCount);
			Assert.True(AS_NoticeMainClass.instance != null);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule (S13): a purchase log without a receipt is skipped; one the server refuses is closed with an error and said so
	[Fact]
	public void RefusedPurchaseIsClosedWithAnError()
	{
		using (var game = new TestGame(server: true))
		{
			// result 0 is the server's refusal.
			game.Reply("as_add_magic_stone", "{\"result\": 0}");
			game.SavedPlayer().Start("AS_HomeScene", "wait 0.1");
			// The first log has no receipt, so it must never be posted. Only the second is sent,
			// and it is refused.
			AS_PurchaseLog none = new AS_PurchaseLog { id = "stone60" }, refused = new AS_PurchaseLog { id = "stone60", receipt = "r-2" };
			AS_GlobalData.Instance.purchaseLogList.AddRange(new[] { none, refused });
			game.Do("wait 2", "tap AS_NoticeMainClass CloseButton", "wait 2");
			// Single proves the receiptless log was skipped and not posted.
			Assert.Equal("r-2", game.Server.Received.Single(r => r.Name == "as_add_magic_stone").Fields["receipt"]);
			Assert.Equal(0, none.received);
			// A refused purchase is marked both received and in error, so it is not replayed
			// again.
			Assert.Equal(new[] { 1, 1 }, new[] { refused.received, refused.error });
			Assert.Contains("The purchase could not", EngineConsole.Screen());
		}
	}

	// rule (S15): no presents and no friend requests show no badges; achievements off show no achievements icon
	[Fact]
	public void NoCountsShowNoBadges()
	{
		using (var game = AtHome(new TestGame(server: true)))
		{
			AS_ShortCutClass shortcut = TestGame.Find<AS_ShortCutClass>();
			Assert.False(shortcut.PresentCountBG.gameObject.activeSelf);
			Assert.False(shortcut.transform.Find("Friend/CountBG").gameObject.activeSelf);
			Assert.False(shortcut.transform.Find("Achievement").gameObject.activeSelf);	// achievements off: no icon
		}
	}

	// rule (S17): with the content time-stamp unchanged the notices are not fetched again
	[Fact]
	public void UnchangedContentFetchesNoNotices()
	{
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass NoticeButtonClick", "wait 2"))
		{
			Assert.True(AS_NoticeMainClass.instance != null);
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_get_notice");
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule (S21, F6 in 中文): a Chinese text breaks at its width, but never inside a number (the parental permission's 9005, 20 wide)
	// nor before a closing mark (the present box's 977, 18 wide, as AS_MessageClass wraps it at 17)
	[Fact]
	public void AChineseTextKeepsItsNumbersWholeAndItsClosingMarksOnTheirLine()
	{
		// The text is 18 characters. At width 17 it stays on one line, because a break would leave
		// the closing 。 alone on a second line.
		Assert.Equal("道具背包已滿，禮物仍保留在禮物箱中。", StringCommand.LimitMultiLine("道具背包已滿，禮物仍保留在禮物箱中。", 17));
		// At width 15 the break falls after the fifteenth character, and the closing mark stays
		// with 箱中.
		Assert.Equal("道具背包已滿，禮物仍保留在禮物\n箱中。", StringCommand.LimitMultiLine("道具背包已滿，禮物仍保留在禮物箱中。", 15));
		// The breaks fall before 歲 and before 30,000, so neither 13 nor 30,000 is split across
		// lines.
		Assert.Equal("是否已取得父母或監護人的購買許可？未滿13\n歲每月上限為5,000；13至19歲每月上限為\n30,000。", StringCommand.LimitMultiLine("是否已取得父母或監護人的購買許可？未滿13歲每月上限為5,000；13至19歲每月上限為30,000。", 20));
	}

	// rules (S24): an empty code is refused before sending; the server's refusal is shown
	[Fact]
	public void GiftCodeRefusals()
	{
		// OK is tapped with no code typed, so nothing may be sent.
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass ItemCodeButtonClick", "wait 1", "tap AS_ItemCodeClass OKButtonClick"))
		{
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_use_gift_code");
			Assert.Contains("Enter a code.", EngineConsole.Screen());
			// The refusal is registered only after the empty attempt, before the real code is
			// sent.
			game.Reply("as_use_gift_code", "{\"result\": 0, \"promptMsg\": \"Code used\"}");
			game.Do("tap AS_ItemCodeClass CodeKeyboardClick", "type GIFT-42", "tap AS_ItemCodeClass OKButtonClick", "wait 1");
			Assert.Contains("MessageDialog(Clone)/Text: Code used", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rules (S25): an empty name is not sent; the server's refusal is shown and the name kept
	[Fact]
	public void RenameRefusals()
	{
		// Confirming an empty name must send nothing.
		using (var game = AtHome(new TestGame(server: true), "tap AS_MainButtonBarClass PlayerInfoButtonClick", "wait 1",
			"tap AS_PlayerInfoClass RemaneButtonClick", "tap AS_PlayerInfoClass RenameComfirmClick"))
		{
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_rename_player");
			game.Reply("as_rename_player", "{\"result\": 0, \"promptMsg\": \"Name taken\"}");
			game.Do("tap AS_PlayerInfoClass RenameKeyboardClick", "type Akira", "tap AS_PlayerInfoClass RenameComfirmClick", "wait 1");
			Assert.Contains("MessageDialog(Clone)/Text: Name taken", EngineConsole.Screen());
			// "Tester" is the saved player's name, kept after the refusal.
			Assert.Equal("Tester", AS_GlobalData.Instance.playerData.playerName);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
