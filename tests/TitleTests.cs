// Jobs S3-S6 (the title's system menu, the interrupted battle, binding and rescue codes, inheritance codes), S10 (the
// full download with its mini-game) and S11 (a battle's files), from the title through Game/'s scenes.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests
{
	[Fact]
	public void S11_LoadingForABattleFetchesItsFilesThenStartsTheBattle()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Start("AS_LoadingScene");
			AS_GlobalData.Instance.nextScene = AS_NextScene.BATTLE;
			game.Do("wait 8");

			Assert.Contains("scene: AS_DownPatchScene2", game.Output);
			Assert.Contains(game.Server.Received, r => r.Path == "/Sound/AS_se_Count_digit.unity3d");	// a battle takes every sound
			Assert.True(File.Exists(game.Data + "/Sound/AS_se_Count_digit.unity3d"));
			Assert.Equal("AS_BattleScene", Engine.CurrentScene);
		}
	}
}
