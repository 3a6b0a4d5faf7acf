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
}
