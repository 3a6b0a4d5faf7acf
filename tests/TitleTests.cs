// Jobs S3-S6 (the title's system menu, the interrupted battle, binding and rescue codes, inheritance codes), S10 (the
// full download with its mini-game) and S11 (a battle's files), from the title through Game/'s scenes.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests
{
	// a saved player at the title, the server serving the start's replies and files (and a file the player lacks)
	static TestGame Title(string newFolder = null, string newFile = null)
	{
		var game = new TestGame(server: true);
		game.StartReplies();
		if (newFolder != null) NewPatchFile(game, newFolder, newFile);
		return game.SavedPlayer().Start(Scenes.First, "wait 3");
	}

	// the server's patch list also names a file the player lacks, in a new folder (one the usual download leaves out: CharFull)
	static void NewPatchFile(TestGame game, string folder, string file)
	{
		string list = Path.Combine(game.Files, "AS_PatchENAndroid.json");
		// The new folder is spliced into the patch list's outer object by cutting its closing
		// brace and appending an entry; for example, a list ending in "}}" gains ', "CharFull":
		// {"Mon_0099_n": "0123"}}'.
		File.WriteAllText(list, File.ReadAllText(list).TrimEnd().TrimEnd('}') + ", \"" + folder + "\": {\"" + file + "\": \"0123\"}}");
		Directory.CreateDirectory(Path.Combine(game.Files, folder));
		// The file's content is its own name, so a test can later read the downloaded copy to
		// check it arrived.
		File.WriteAllText(Path.Combine(game.Files, folder, file + ".unity3d"), file);
	}

	[Fact]
	public void S3_FileRestoreDeletesTheDownloadedDataAndForgetsTheLocalPatchList()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.SavedPlayer();
			// A file with no tie to any download is left in Data, to show that the restore empties
			// the whole folder.
			File.WriteAllText(game.Data + "/Data/AS_NoticeTable.json", "{}");
			game.Start(Scenes.First, "wait 3", "tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass FileRestoreButtonClick", "screen");
			Assert.Contains("FileRestoreLayer/Text: Delete the downloaded files", game.Output);
			// Before the restore, the local patch list records the UI files the title fetched.
			Assert.NotEmpty(AS_PatchListClass.Instance.PatchTableLocal.SelectMany(f => f.Value));	// the title's UI files

			game.Do("tap AS_TitleClass FileRestore", "screen");
			Assert.Empty(Directory.GetFiles(game.Data + "/Data"));
			// The saved local list no longer names the title's text sprites, and the in-memory
			// list is empty as well.
			Assert.DoesNotContain("TitleTextSpriteCollection", File.ReadAllText(game.Data + "/AS_PatchENAndroidLocal.json"));
			Assert.Empty(AS_PatchListClass.Instance.PatchTableLocal.SelectMany(f => f.Value));
			Assert.Contains("MessageDialog(Clone)/Text: The downloaded", game.Output);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S3_DownloadAllTakesTheFoldersTheUsualDownloadLeavesOut()
	{
		using (var game = Title("CharFull", "Mon_0099_n"))
		{
			game.Do("tap AS_TitleClass StarButtonClick", "wait 8");
			// A plain start reaches home without fetching CharFull, even though the list names a
			// new file in it.
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);	// the usual check leaves CharFull out
			Assert.Empty(Engine.Exceptions);
		}
		using (var game = Title("CharFull", "Mon_0099_n"))
		{
			// Download-all must be chosen from the system menu and confirmed before Start for the
			// download scene to fetch the left-out folder.
			game.Do("tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass DownloadAllDataButton", "tap AS_MessageDialogClass OKButtonClick",
				"tap AS_TitleClass StarButtonClick", "wait 8", "tap AS_DownLoadPatchClass StartButton", "wait 5");
			Assert.Contains(game.Server.Received, r => r.Path == "/CharFull/Mon_0099_n.unity3d");
			// The download-all flag is cleared after one download, so the next start goes back to
			// the usual check.
			Assert.False(AS_DownLoadPatchClass.downLoadAll);	// once
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S3_LanguageChangeSavesTheChoiceReloadsTheTextsAndRestartsTheTitle()
	{
		using (var game = Title())
		{
			game.Do("tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass LanguageButtonClick", "tap AS_TitleClass LanguageChineseButtonClick", "screen");
			Assert.Contains("Switch the language to Chinese?", game.Output);
			game.Do("tap AS_MessageDialogClass OKButtonClick", "wait 3");
			// A newly built title has its language layer hidden, which shows the title was
			// restarted rather than left open.
			Assert.False(TestGame.Find<AS_TitleClass>().LanguageLayer.activeSelf);	// a new title
			game.Do("tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass LanguageButtonClick", "screen");

			Assert.Equal((int)AS_Define.LanguageType.TC, PlayerPrefs.GetInt("Localization"));
			Assert.Contains("TextCurrent: 中文", game.Output);
			// Texts are reloaded from the Chinese table at once, before any scene past the title.
			Assert.Equal("歡迎來到進擊的傳說！", ST.s(1200001));

			// past the title, with the server's TC files: home, the character list and a status page in Chinese
			game.Do("tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_MainButtonBarClass CharListButtonClick", "tap AS_CharacterBoxButtonClass#2 ButtonClick", "screen");
			// Past the title, the patch list requested is the TC one, which is where the Chinese
			// character and skill texts come from.
			Assert.Contains(game.Server.Received, r => r.Path == "/AS_PatchTCAndroid.json");
			Assert.Contains("Header/Name: 米娜", game.Output);
			Assert.Contains("Skill/SkillName: 潮汐巨浪", game.Output);
			// and every text of the English files has its Chinese one
			string dir = System.AppContext.BaseDirectory;
			var groups = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "StreamingAssets/Data/AS_StringTableEN.json"))).RootElement.EnumerateObject();
			// A text's id is its group's offset plus its key; for example, offset 1200000 with key
			// "1" gives 1200001, the welcome text checked above.
			Assert.All(groups.SelectMany(g => g.Value.EnumerateObject().Where(k => k.Name != "offset").Select(k => g.Value.GetProperty("offset").GetInt32() + int.Parse(k.Name))), id => Assert.NotEmpty(ST.s(id)));
			var sys = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "Resources/GameData/AS_SystemStringEN.json"))).RootElement.EnumerateObject();
			// System strings are keyed directly by their number, with no offset.
			Assert.All(sys, s => Assert.NotEmpty(ST.sys(int.Parse(s.Name))));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S3_ChoosingTheLanguageInUseOnlySaysSo()
	{
		using (var game = Title())
		{
			game.Do("tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass LanguageButtonClick", "tap AS_TitleClass LanguageEnglishButtonClick", "screen");
			Assert.Contains("Message/Text: English", game.Output);
			// Choosing the current language shows its name in the message but raises no
			// confirmation dialog and keeps the stored value.
			Assert.DoesNotContain("MessageDialog", game.Output);	// no question
			Assert.Equal((int)AS_Define.LanguageType.EN, PlayerPrefs.GetInt("Localization"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// a player whose battle was cut off: the prediction of quest 10175 saved when he entered it (snapshots on)
	static TestGame InterruptedBattle()
	{
		var game = new TestGame(server: true);
		game.StartReplies();
		// The flag is set on the same AS_GlobalData instance that SavedPlayer then saves through
		// and destroys.
		AS_GlobalData.Instance.battleSnapshotEnabled = true;
		game.SavedPlayer();
		string prediction = TestGame.Shipped("StreamingAssets/Data/AS_QuestPrediction.json");
		// The shipped prediction is reused, with its quest id changed from 1000 to 10175.
		File.WriteAllText(game.Data + AS_QuestPrediction.PREDICTION_SAVE, prediction.Replace("\"id\":1000", "\"id\":10175"));
		// Only the snapshot file's presence matters here; its content is an empty object.
		File.WriteAllText(game.Data + AS_BattleMainClass.SNAPSHOT_FILENAME, "{}");
		return game.Start(Scenes.First, "wait 3", "screen");
	}

	[Fact]
	public void S4_TheTitleAsksToResumeAnInterruptedBattleAndResumingLoadsItsQuest()
	{
		using (var game = InterruptedBattle())
		{
			Assert.Contains("MessageDialog(Clone)/Text: A battle was inter", game.Output);
			// The cancel button showing means the question offers both resuming and giving up.
			Assert.True(AS_MessageDialogClass.instance.transform.Find("CancelButton").gameObject.activeSelf);	// resume or give up
			game.Do("tap AS_MessageDialogClass OKButtonClick");

			Assert.Contains("scene: AS_LoadingScene", game.Output);
			Assert.Equal(10175, AS_QuestPrediction.Instance.ID);
			Assert.True(AS_QuestPrediction.Instance.isSnapshot);
			// Resuming goes through the loading scene with the battle as the next scene and the
			// prediction marked as a snapshot.
			Assert.Equal(AS_NextScene.BATTLE, AS_GlobalData.Instance.nextScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S4_GivingUpAsksAgainThenDeletesTheSnapshotOrGoesBackToTheQuestion()
	{
		using (var game = InterruptedBattle())
		{
			// The first cancel asks for confirmation to give up, and cancelling that brings the
			// original question back.
			game.Do("tap AS_MessageDialogClass CancelButtonClick", "screen", "tap AS_MessageDialogClass CancelButtonClick", "screen");
			Assert.Contains("Text: Give up the interrupt", game.Output);
			Assert.Equal(2, game.Output.Split("Text: A battle was inter").Length - 1);	// the question again
			// Backing out of giving up keeps the saved prediction.
			Assert.True(File.Exists(game.Data + AS_QuestPrediction.PREDICTION_SAVE));

			game.Do("tap AS_MessageDialogClass CancelButtonClick", "tap AS_MessageDialogClass OKButtonClick");
			// Only confirming the give-up deletes the prediction and the snapshot and leaves the
			// player at the title.
			Assert.False(File.Exists(game.Data + AS_QuestPrediction.PREDICTION_SAVE));
			Assert.False(File.Exists(game.Data + AS_BattleMainClass.SNAPSHOT_FILENAME));
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S5_ABindingCodeIsAskedOfTheServerOnceAndUsedOnAnotherDeviceItTakesTheAccountOver()
	{
		using (var game = Title())
		{
			game.Reply("as_new_binding_code", "{\"code\": \"AB12CD\", \"expiryTime\": 1796947200}");
			game.Do("tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass GetBindingCodeClick", "screen",
				"tap AS_TitleClass BindingCodeLayerClose", "tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass GetBindingCodeClick");
			Assert.Contains("BindingCodeLayer/Text: Your transfer code:\\n\\nAB12CD", game.Output);
			Assert.Single(game.Server.Received, r => r.Name == "as_new_binding_code");	// then kept
			Assert.Empty(Engine.Exceptions);
		}
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			// A fresh data folder acts as the other device: the server answers the code with the
			// account's UID.
			game.Reply("as_use_rescue_code", "{\"changedUID\": 1001, \"updatedChecksum\": 55}");
			game.Start(Scenes.First, "wait 3", "tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass InheritacceOptionClick",
				"tap AS_TitleClass UseBindingCodeClick", "tap AS_RescueCodeClass CodeKeyboardClick", "type AB12CD", "tap AS_RescueCodeClass OKButtonClick", "wait 2", "screen");

			Assert.Equal("AB12CD", game.Server.Received.Single(r => r.Name == "as_use_rescue_code").Fields["code"]);
			// The taken-over UID is written to the base data file; spaces are stripped so the
			// check does not depend on formatting.
			Assert.Contains("\"UID\":1001", File.ReadAllText(game.Data + "/AS_BaseData.json").Replace(" ", ""));
			Assert.Contains("ASPlayerID: ID: 1001", game.Output);	// the title again, with the account
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S5_NoCodeForANewPlayerNorForAnEmptyCodeAndARefusedCodeSaysWhy()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Reply("as_use_rescue_code", "{\"result\": 0, \"promptMsg\": \"Unknown code\"}");
			// With no saved player, the binding code request stops at a message and the server is
			// never asked.
			game.Start(Scenes.First, "wait 3", "tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass GetBindingCodeClick", "screen");
			Assert.Contains("Text: Start a game before", game.Output);

			game.Do("tap AS_MessageDialogClass OKButtonClick", "tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass InheritacceOptionClick",
				"tap AS_TitleClass UseBindingCodeClick", "tap AS_RescueCodeClass OKButtonClick", "screen");
			Assert.Contains("Message/Text: Enter a code.", game.Output);
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_new_binding_code" || r.Name == "as_use_rescue_code");

			game.Do("tap AS_RescueCodeClass CodeKeyboardClick", "type ZZZZ", "tap AS_RescueCodeClass OKButtonClick", "screen");
			Assert.Contains("MessageDialog(Clone)/Text: Unknown code", game.Output);
			// A code the server refuses leaves the new player without a UID.
			Assert.Equal(0, AS_GlobalData.Instance.playerData.UID);
			game.Do("tap AS_MessageDialogClass OKButtonClick", "tap AS_RescueCodeClass CloseButtonClick");
			// After the dialog closes, the typed code is no longer anywhere on the screen.
			Assert.DoesNotContain("ZZZZ", EngineConsole.Screen());	// the code typed goes with its dialog
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S6_AnInheritanceCodeIsMadeFromHomeWithAPasswordAndUsedAtTheTitleItTakesTheAccountOver()
	{
		using (var game = Title())
		{
			// The notices that home shows first must be closed before the main button bar can be
			// reached.
			game.Do("tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton", "wait 1",	// home, past its notices
				"tap AS_MainButtonBarClass InheritnaceStartButtonClick", "wait 2", "screen");
			Assert.Contains("InheritanceLayer(Clone)/Des: An inheritance code", game.Output);

			game.Do("tap AS_InheritanceUIClass InheritanceButton", "screen", "tap AS_MessageDialogClass OKButtonClick");
			Assert.Contains("Text: Issue an inheritanc", game.Output);
			string password = game.Server.Received.Single(r => r.Name == "as_create_inheritance_code").Fields["password"];
			// The password sent with the request is an eight-digit number.
			Assert.InRange(int.Parse(password), 10000000, 99999999);
			Assert.Empty(Engine.Exceptions);
		}
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Reply("as_use_inheritance_code", "{\"inheritanceUID\": 1001, \"checksum\": 77}");
			// Using an inheritance code from the title needs a confirmation, and the server's UID
			// replaces the player's.
			game.Start(Scenes.First, "wait 3", "tap AS_TitleClass ProcUseInheritanceCode", "screen", "tap AS_MessageDialogClass OKButtonClick", "wait 2", "screen");

			Assert.Contains(game.Server.Received, r => r.Name == "as_use_inheritance_code");
			Assert.Contains("\"UID\":1001", File.ReadAllText(game.Data + "/AS_BaseData.json").Replace(" ", ""));
			Assert.Contains("ASPlayerID: ID: 1001", game.Output);
			Assert.Contains("MessageDialog(Clone)/Text: The data was transferred.", game.Output);	// ST.s(1302000)
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S6_ARefusedInheritanceCodeSaysWhyAndKeepsThePlayer()
	{
		using (var game = Title())
		{
			game.Reply("as_use_inheritance_code", "{\"result\": 0, \"promptMsg\": \"Wrong password\"}");
			game.Do("tap AS_TitleClass ProcUseInheritanceCode", "screen");
			Assert.Contains("MessageDialog(Clone)/Text: Wrong password", game.Output);
			// A refused code leaves the saved player's UID of 1001 in place.
			Assert.Equal(1001, AS_GlobalData.Instance.playerData.UID);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S10_TheFullDownloadFetchesTheNewFilesWhileTapsScoreTheMiniGameWhoseRewardIsSent()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			// Only this key of the enter-game reply is changed, so the player has a mini-game
			// reward to claim.
			game.ReplyKeys("as_enter_game", "\"haveMiniGameReward\": 1");
			// The new patch file is what sends the start into the download scene instead of home.
			NewPatchFile(game, "BattleBG", "BG01");
			game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 8", "screen");
			Assert.Equal("AS_DownPatchScene", Engine.CurrentScene);
			Assert.Contains("StartLayer/Text: New game data is available.", game.Output);

			// Two taps at the slowest pace score 10 each, so the total is 20.
			game.Do("tap AS_DownLoadPatchClass StartButton", "tap AS_DownLoadPatchClass AttacButton", "tap AS_DownLoadPatchClass AttacButton", "wait 5", "screen");
			Assert.Equal("BG01", File.ReadAllText(game.Data + "/BattleBG/BG01.unity3d"));
			Assert.Contains("Score: SCORE 00000020", game.Output);	// 10 a tap at the slowest pace
			Assert.Contains("CompleteLayer/Text: The download is complete.", game.Output);

			game.Do("tap AS_DownLoadPatchClass OKButton", "wait 1");
			// The score is sent only when the player confirms the completed download.
			Assert.Equal("20", game.Server.Received.Single(r => r.Name == "as_mini_game_score").Fields["score"]);
			Assert.Equal("AS_TitleScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S11_LoadingForABattleFetchesItsFilesThenStartsTheBattle()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Start("AS_LoadingScene");
			// The next scene is set after the loading scene has started but before any game time
			// passes, so the loading logic sees a battle coming.
			AS_GlobalData.Instance.nextScene = AS_NextScene.BATTLE;
			game.Do("wait 8");

			Assert.Contains("scene: AS_DownPatchScene2", game.Output);
			// A battle needs every sound, so even a count-down sound effect is fetched.
			Assert.Contains(game.Server.Received, r => r.Path == "/Sound/AS_se_Count_digit.unity3d");	// a battle takes every sound
			Assert.True(File.Exists(game.Data + "/Sound/AS_se_Count_digit.unity3d"));
			Assert.Equal("AS_BattleScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S11_TheTitleFetchesItsUIFilesBeforeItShowsItsStartButton()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			game.Start(Scenes.First, "wait 3");	// a new player: none of the patch's files yet
			Assert.Contains(game.Server.Received, r => r.Path == "/EN/UI/TitleTextSpriteCollection.unity3d");
			Assert.True(File.Exists(game.Data + "/EN/UI/CommonTextSpriteCollection.unity3d"));
			Assert.True(TestGame.Find<AS_TitleClass>().TitleLayer.transform.Find("StartButton").gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void S11_AFileThatFailsToComeIsRetriedWhenThePlayerSaysSo()
	{
		using (var game = new TestGame(server: true))
		{
			game.StartReplies();
			NewPatchFile(game, "BattleEffect", "Effect01");
			// The patch list names the file, but the server cannot serve it yet.
			File.Delete(Path.Combine(game.Files, "BattleEffect", "Effect01.unity3d"));	// not on the server yet
			game.Start("AS_LoadingScene");
			AS_GlobalData.Instance.nextScene = AS_NextScene.BATTLE;
			game.Do("wait 8", "screen");
			Assert.Contains("MessageDialog(Clone)/Text: Could not read the", game.Output);
			Assert.Equal("AS_DownPatchScene2", Engine.CurrentScene);
			// The failure is shown as a question dialog, and the download scene's own fail layer
			// stays hidden.
			Assert.False(GameObject.Find("DownLoadPatch2").transform.Find("FailLayer").gameObject.activeSelf);	// the message asks, not the fail layer

			File.WriteAllText(Path.Combine(game.Files, "BattleEffect", "Effect01.unity3d"), "effect");
			// Once the file is on the server, the dialog's second button retries, and the loading
			// goes on to the battle.
			game.Do("tap AS_MessageDialogClass CancelButtonClick", "wait 3");	// its second button retries
			Assert.True(File.Exists(game.Data + "/BattleEffect/Effect01.unity3d"));
			Assert.Equal("AS_BattleScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
