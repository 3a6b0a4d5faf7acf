// Job S7 (tutorial download) through the scenes of Game/, with the server stand-in serving tests/replies and tests/files (the
// patch list and the files it lists); S8 and C12 are in NewGameDramaTests.cs.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public partial class NewGameTests
{
	// a new player: no save; the server stand-in serving tests/replies and tests/files
	static TestGame NewPlayer()
	{
		// The server's files live under Data + "-server". The shipped replies and files are copied
		// there with their subfolders, so each game gets its own copy.
		var game = new TestGame(server: true);
		foreach (string folder in new[] { "replies", "files" })
		{
			string from = Path.Combine(AppContext.BaseDirectory, folder);
			foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(game.Data + "-server", folder, Path.GetRelativePath(from, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
		}
		return game;
	}

	// the tutorial download as the title starts it for a new player, run to its end
	static TestGame Tutorial(TestGame game)
	{
		game.Start("AS_DownPatchTutorialScene");
		// This is set as the title sets it for a new player, so the download knows which scene
		// follows it.
		AS_GlobalData.Instance.nextScene = AS_NextScene.DownPatchTutorialScene;
		return game.Do("wait 5");
	}

	[Fact]
	public void S7_TutorialDownloadFetchesThePatchListAndItsFilesThenStartsTheNewGame()
	{
		using (var game = NewPlayer())
		{
			game.Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "screen", "wait 5");	// the title's start, for a new player
			Assert.Contains("scene: AS_DownPatchTutorialScene", game.Output);
			Assert.DoesNotContain("Download it now?", game.Output);	// it downloads at once: no start question, and no end message while it runs
			Assert.DoesNotContain("The download is complete.", game.Output);

			Assert.True(File.Exists(game.Data + "/AS_PatchENAndroid.json"));
			Assert.True(File.Exists(game.Data + "/ZoneMap/Zone00_00Prefab.unity3d"));
			Assert.True(File.Exists(game.Data + "/CutInEN/Cut-in_Monster0003-skill.unity3d"));
			Assert.True(File.Exists(game.Data + "/EN/UI/BattleTutorial11.unity3d"));	// the tutorial battle's first help page
			Assert.False(File.Exists(game.Data + "/Drama/AS_Drama5001.unity3d"));	// not a tutorial file
			Assert.Equal("AS_NewGameScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
