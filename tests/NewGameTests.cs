// Job S7 (tutorial download) through the scenes of Game/, with the server stand-in serving tests/replies and tests/files (the
// patch list and the files it lists); S8 and C12 are in NewGameDramaTests.cs.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public partial class NewGameTests
{
	// a new player: no save; the English strings; what the title leaves for the next scenes
	static TestGame NewPlayer()
	{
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
		GameObject persistent = new GameObject("Data");	// the title's persistent "Data" object
		UnityEngine.Object.DontDestroyOnLoad(persistent);
		persistent.AddComponent<AS_GlobalData>();
		persistent.AddComponent<AS_ProjectSetting>().localization = AS_Localization.English;
		PlayerPrefs.SetInt("Localization", (int)AS_Define.LanguageType.EN);
		AS_GlobalData.Instance.serverPath = AS_GlobalData.Instance.eventDataPath = AS_GlobalData.Instance.patchPath = game.Server.Url;
		AS_GlobalData.Instance.nextScene = AS_NextScene.NEW_GAME;
		return game;
	}

	static bool Posted(TestGame game, string name) { return game.Server.Received.Any(r => r.Name == name); }

	[Fact]
	public void S7_TutorialDownloadFetchesThePatchListAndItsFilesThenStartsTheNewGame()
	{
		using (var game = NewPlayer())
		{
			game.Start("AS_DownPatchTutorialScene", "wait 5");

			Assert.True(File.Exists(game.Data + "/AS_PatchENAndroid.json"));
			Assert.True(File.Exists(game.Data + "/ZoneMap/Zone00_00Prefab.unity3d"));
			Assert.True(File.Exists(game.Data + "/CutInEN/Cut-in_Monster0003-skill.unity3d"));
			Assert.False(File.Exists(game.Data + "/Drama/AS_Drama5001.unity3d"));	// not a tutorial file
			Assert.Equal("AS_NewGameScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
