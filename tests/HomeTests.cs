// Home screen and system screens (jobs S12-S28): each screen opened as home opens it, from a saved player at home.
// (The menu bar, the home panel's schedule, the shortcut panel, notices, banners, profile and gift code are not in the
// build yet: AS_MainButtonBarClass needs the screens of every other area. Their jobs get their tests when it is.)
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HomeTests
{
	const string Month = "{\"md5\":\"a\",\"loginGift\":[{\"month\":5,\"1\":{\"m\":500},\"2\":{\"f\":20},\"3\":{\"s\":5},\"4\":{\"i\":7,\"count\":2}}]}";

	static TestGame Home(TestGame game)
	{
		game.SavedPlayer().Start("AS_HomeScene", "wait 1");
		return game;
	}

	/// <summary>The month's gift table as loading leaves it (/Data/AS_LoginGiftTable.json, read by LoadData).</summary>
	static void LoginGifts(TestGame game, string json)
	{
		Directory.CreateDirectory(Path.Combine(game.Data, "Data"));
		File.WriteAllText(Path.Combine(game.Data, "Data", "AS_LoginGiftTable.json"), json);
		AS_LoginGiftTable.Instance.LoadData();
		game.Do("wait 1");
	}

	static GameObject Day(int day) { return TestGame.Find<AS_LoginBonusClass>().LoginBonusLayer.transform.Find("Stamp").Cast<Transform>().Where(t => t.gameObject.activeSelf && t.Find("Number") != null && t.Find("Number").GetComponent<tk2dTextMesh>().text == day.ToString()).Select(t => t.gameObject).First(); }

	// S18: the day's gift stamped; the NPC names today's gift
	[Fact]
	public void LoginBonusStampsTheNewDayAndNamesItsGift()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			LoginGifts(game, Month);
			AS_GlobalData.Instance.monthLoginCount = 2;
			AS_GlobalData.Instance.newMonthLoginCount = 3;
			AS_LoginBonusClass.CreateUI();
			AS_LoginBonusClass.instance.Show();
			Assert.False(Day(3).transform.Find("Stamp").gameObject.activeSelf);	// stamped by the effect that follows
			Assert.True(Day(2).transform.Find("Stamp").gameObject.activeSelf);
			game.Do("wait 6");
			Assert.Equal(3, AS_GlobalData.Instance.monthLoginCount);
			Assert.True(Day(3).transform.Find("Stamp").gameObject.activeSelf);
			Assert.False(Day(4).transform.Find("Stamp").gameObject.activeSelf);
			Assert.Equal(Vector3.one, Day(3).transform.Find("Stamp").localScale);
			Assert.Equal("5", Day(3).transform.Find("Count").GetComponent<tk2dTextMesh>().text);
			game.Do("tap AS_LoginBonusClass OkButtonClick");
			Assert.Null(AS_LoginBonusClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule: a second showing on the same day stamps nothing new (the count did not change)
	[Fact]
	public void LoginBonusOnTheSameDayStampsNothingNew()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			LoginGifts(game, Month);
			AS_GlobalData.Instance.monthLoginCount = 3;
			AS_GlobalData.Instance.newMonthLoginCount = 3;
			AS_LoginBonusClass.CreateUI();
			AS_LoginBonusClass.instance.Show();
			Assert.True(Day(3).transform.Find("Stamp").gameObject.activeSelf);	// already stamped: no stamp effect
			Assert.False(Day(4).transform.Find("Stamp").gameObject.activeSelf);
		}
	}

	// S21: the age bracket the shop's spending limits use
	[Theory]
	[InlineData(new[] { "ChooseOver20Button" }, 3)]
	[InlineData(new[] { "ChooseOver13Button", "ParentalPermissionButton" }, 2)]
	[InlineData(new[] { "ChooseAge13Button", "ParentalPermissionButton" }, 1)]
	[InlineData(new[] { "ChooseAge13Button", "ParentalPermissionCloseButton", "NoConfirmCloseButton" }, 0)]
	public void AgeConfirmationSetsTheAgeBracket(string[] taps, int bracket)
	{
		using (var game = Home(new TestGame(server: true)))
		{
			AS_AgeConfirmClass.CreateUI();
			AS_AgeConfirmClass.instance.ShowChooseAge();
			game.Do(taps.Select(t => "tap AS_AgeConfirmClass " + t).ToArray());
			Assert.Equal(bracket, AS_GlobalData.Instance.AgeConfirm);
			Assert.Null(AS_AgeConfirmClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S27: local reminders scheduled at start; the push token sent when the service hands one out
	[Fact]
	public void PushRemindersAreScheduledAndTheTokenIsSent()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			AS_PushMsgManager.Instance.Initialize();
			game.Do("wait 1");
			Assert.Equal(5, UTNotifications.Manager.Instance.Scheduled.Count);
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_set_push_token");
			UTNotifications.Manager.Instance.DeliverRegistrationIdForTest("GooglePlay", "tok-123");
			game.Do("wait 1");
			var sent = game.Server.Received.Single(r => r.Name == "as_set_push_token");
			Assert.Equal("tok-123", sent.Fields["token"]);
			Assert.Equal("GooglePlay", sent.Fields["providerName"]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S19: the welcome-back day stamped, as the login bonus's
	[Fact]
	public void WelcomeBackBonusStampsTheNewDay()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			Directory.CreateDirectory(Path.Combine(game.Data, "Data"));
			File.WriteAllText(Path.Combine(game.Data, "Data", "AS_WelcomeBackGiftTable.json"),
				"{\"md5\":\"b\",\"welcomeBackGift\":[{\"s\":10},{\"m\":1000},{\"stamina\":1}]}");
			AS_WelcomeBackGiftTable.Instance.LoadData();
			game.Do("wait 1");
			AS_GlobalData.Instance.welcomeBackDayCount = 1;
			AS_GlobalData.Instance.welcomeBackDayCountNew = 2;
			AS_WelcomeBackBonusClass.CreateUI();
			AS_WelcomeBackBonusClass.instance.Show();
			game.Do("wait 6");
			Assert.Equal(2, AS_GlobalData.Instance.welcomeBackDayCount);
			Transform[] days = AS_WelcomeBackBonusClass.instance.WelcomeBackBonusLayer.transform.Find("Stamp").Cast<Transform>()
				.Where(t => t.name.StartsWith("Dummy(")).ToArray();
			Assert.Equal(3, days.Length);
			Assert.Equal(new[] { true, true, false }, days.Select(d => d.Find("Stamp").gameObject.activeSelf).ToArray());
			Assert.Equal("1", days[2].Find("Count").GetComponent<tk2dTextMesh>().text);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S26: the staff table scrolls by, title lines marked with @, and closes at its end
	[Fact]
	public void StaffCreditsScrollTheStaffTableAndClose()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			AS_StaffClass.CreateUI();
			AS_StaffClass.instance.Show();
			game.Do("wait 1");
			string screen = EngineConsole.Screen();
			Assert.Contains("Programming", screen);
			Assert.Contains("Server team", screen);
			Assert.DoesNotContain("@", screen);
			game.Do("tap AS_StaffClass SkipButtonDown", "wait 10");
			Assert.Null(AS_StaffClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S28: the regulation dialog shows the regulation table's text and closes
	[Fact]
	public void RegulationDialogShowsItsTextAndCloses()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			AS_RegulationClass.CreateUI();
			AS_RegulationClass.instance.ShowRegulation();
			game.Do("wait 1");
			Assert.Contains("Terms of use", EngineConsole.Screen());
			game.Do("tap AS_RegulationClass CloseButton");
			Assert.Null(AS_RegulationClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// S20: the VIP login bonus lists the month's gifts, each day with its icon and amount
	[Fact]
	public void VipLoginBonusListsTheMonthsGifts()
	{
		using (var game = Home(new TestGame(server: true)))
		{
			LoginGifts(game, Month);
			AS_VIPLoginBonusClass.CreateUI();
			AS_VIPLoginBonusClass.instance.Show();
			game.Do("wait 1");
			Transform[] days = AS_VIPLoginBonusClass.instance.transform.Find("BonusList").Cast<Transform>()
				.Where(t => t.name.StartsWith("Dummy(")).ToArray();
			Assert.Equal(new[] { "1", "2", "3", "4" }, days.Select(d => d.Find("Number").GetComponent<tk2dTextMesh>().text).ToArray());
			Assert.Equal(new[] { "Money", "FriendPoint", "MagicStone", "Item" }, days.Select(d => d.Cast<Transform>().Select(c => c.name).Single(n => n != "Number" && n != "Count")).ToArray());
			Assert.Equal("5", days[2].Find("Count").GetComponent<tk2dTextMesh>().text);
			game.Do("tap AS_VIPLoginBonusClass BGButtonClick");
			Assert.Null(AS_VIPLoginBonusClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
