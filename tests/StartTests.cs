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
			game.Start().Do("wait 0.6");
			UIEffectColor logo = TestGame.Find<UIEffectColor>("Logo");
			Assert.Equal(1f, logo.GetColor().a, 3);
			Assert.Equal("AS_LogoScene", Engine.CurrentScene);

			game.Do("wait 0.6");
			Assert.Equal(0f, logo.GetColor().a, 3);
			Assert.True(TestGame.Find<UIEffectColor>("Cover").GetColor().a > 0f);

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
			Assert.Equal(game.Server.Url.TrimEnd('/') + "/as_enter_game.php", data.serverPath + "/as_enter_game.php");
			Assert.Equal(1234, data.playerData.UID);
			Assert.Equal(3, PlayerPrefs.GetInt("Localization"));
			Assert.Equal(AS_Localization.English, AS_ProjectSetting.Instance.localization);
			Assert.NotNull(AS_EvolveTable.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
