// Jobs S1-S28: start, title, home, system.
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void S1_LogoFadesInAndOutThenLoadsTheTitle()
	{
		using (var game = new TestGame())
		{
			// The logo is fully shown after 0.6 s, while the scene is still the logo scene.
			game.Start().Do("wait 0.6");
			UIEffectColor logo = TestGame.Find<UIEffectColor>("Logo");
			Assert.Equal(1f, logo.GetColor().a, 3);
			Assert.Equal("AS_LogoScene", Engine.CurrentScene);

			// After another 0.6 s the logo is gone and the cover has started to show.
			game.Do("wait 0.6");
			Assert.Equal(0f, logo.GetColor().a, 3);
			Assert.True(TestGame.Find<UIEffectColor>("Cover").GetColor().a > 0f);

			// The title scene follows the cover within 0.5 s more.
			game.Do("wait 0.5");
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
			Assert.Contains("scene: AS_TitleScene", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheFirstSceneHoldsThePersistentDataWithTheServerAddressesInEnglish()
	{
		using (var game = new TestGame(server: true))
		{
			game.SavedPlayer(1234, "Aki").Start().Do("wait 3");
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
			AS_GlobalData data = AS_GlobalData.Instance;
			Assert.True(data.started);
			// The endpoint is added to both sides, so a trailing slash on the test server's URL
			// makes no difference.
			Assert.Equal(game.Server.Url.TrimEnd('/') + "/as_enter_game.php", data.serverPath + "/as_enter_game.php");
			Assert.Equal(1234, data.playerData.UID);
			// The stored language value is 3, and the project setting reads it as English.
			Assert.Equal(3, PlayerPrefs.GetInt("Localization"));
			Assert.Equal(AS_Localization.English, AS_ProjectSetting.Instance.localization);
			Assert.NotNull(AS_EvolveTable.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S2_TapToStartTakesASavedPlayerToLoadingAndANewOneToTheTutorialDownload()
	{
		using (var game = new TestGame(server: true))
		{
			// A saved player goes straight to loading and never asks for the server check.
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 3");
			Assert.Contains("scene: AS_LoadingScene", game.Output);
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_check_server");
			Assert.Empty(Engine.Exceptions);
		}
		using (var game = new TestGame(server: true))
		{
			// Without a saved player, the start button asks for the server check before the
			// tutorial download.
			game.StartReplies();
			game.Start(Scenes.First, "wait 3", "screen", "tap AS_TitleClass StarButtonClick", "wait 3");
			Assert.Contains("ASPlayerID: ID: 0", game.Output);	// the new player's title, once its UI files came: no download log on it
			Assert.DoesNotContain("DebugText", game.Output);
			Assert.Contains(game.Server.Received, r => r.Name == "as_check_server");
			Assert.Contains("scene: AS_DownPatchTutorialScene", game.Output);
			Assert.DoesNotContain("scene: AS_LoadingScene", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			// A check answered with result 0 shows its prompt, and after OK the player is back on
			// the title.
			game.Reply("as_check_server", "{\"result\": 0, \"promptMsg\": \"Server closed\"}");
			game.Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 5", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.True(TestGame.Find<AS_TitleClass>().TitleLayer.transform.Find("StartButton").gameObject.activeSelf);	// the title again
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S9_LoadingEntersTheGameAndHomeShowsThePlayerFromTheReplies()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "screen");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			var names = game.Server.Received.ConvertAll(r => r.Name);
			// The timely info must be requested before the game is entered.
			Assert.True(names.IndexOf("as_get_timely_info") < names.IndexOf("as_enter_game"));
			Assert.Contains("as_get_all_char", names);
			Assert.Contains("as_get_all_friend", names);
			Assert.Equal(3, AS_GlobalData.Instance.charData.Count);
			Assert.Contains("Aki", game.Output);
			Assert.Contains("25,000", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S9_AFailedLoadingRequestSaysSoAndReturnsToTheTitle()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			// One failed request during loading is enough to stop it.
			game.Reply("as_get_all_friend", "{\"result\": 0}");
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "screen");
			Assert.Contains("MessageDialog(Clone)/Text: Could not read the data list.", game.Output);	// ST.sys(12)
			game.Do("tap AS_MessageDialogClass OKButtonClick", "wait 1");	// as its Cancel button
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EnterGameRefusedShowsTheServersMessageAndReturnsToTheTitle()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_enter_game", "{\"result\": 0, \"promptMsg\": \"Maintenance now\"}");
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 5", "screen");
			Assert.Contains("Maintenance now", game.Output);
			// The refusal dialog stays over the loading scene until it is closed.
			Assert.Equal("AS_LoadingScene", Engine.CurrentScene);
			game.Do("tap AS_MessageDialogClass OKButtonClick", "wait 1");	// as its Cancel button
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
		}
		using (var game = new TestGame(server: true))
		{
			// With showNotice set, the refusal appears in the notice layer instead of a message
			// dialog.
			game.Reply("as_enter_game", "{\"result\": 0, \"showNotice\": 1, \"promptMsg\": \"Closed till noon\"}");	// the refusal as a system notice
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 5", "screen", "tap AS_NoticeMainClass CloseButton", "wait 1");
			Assert.Contains("NoticeLayer(Clone)/ScrollableAreaDetail/contentContainer/Detial/Content(Clone): Closed till noon", game.Output);
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
		using (var game = new TestGame(server: true))
		{
			// A reply that reports the data as moved ends at the title, even though the result
			// code is absent.
			game.Reply("as_enter_game", "{\"backendInheritance\": {\"processed\": 1, \"inheritanceUID\": 2002}}");	// the player's data was moved by the server
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 5", "screen", "tap AS_MessageDialogClass OKButtonClick", "wait 1");
			Assert.Contains("MessageDialog(Clone)/Text: The data was transferred.", game.Output);	// ST.s(1302000)
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
