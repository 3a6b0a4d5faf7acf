// Jobs S8 (new game: name, starter, opening drama, the tutorial battle, home), its refusal of an empty name, and C12 (a drama played to its end).
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public partial class NewGameTests
{
	/// <summary>
	/// These are the steps shared by S8 and the Chinese run: open the keyboard, type the name,
	/// confirm, choose the first starter, confirm.
	/// </summary>
	static readonly string[] NameAndStarter = {
		"tap AS_NewGameMainClass NameKeyboardClick", "type Aria", "tap AS_NewGameMainClass NameOKButtonClick",
		"tap AS_NewGameMainClass Char0ButtonClick", "tap AS_NewGameMainClass OKButtonClick" };

	[Fact]
	public void S8_NameAndStarterArePostedTheSaveHoldsTheReplysUIDTheOpeningDramaLeadsToTheTutorialBattleWhoseWinGoesHome()
	{
		using (var game = NewPlayer())
		{
			Tutorial(game);
			Transform codeEdit = TestGame.Find<AS_NewGameMainClass>().NewGameMainLayer.transform.Find("CodeEdit");	// the invite code's layer, which no line shows, stays hidden
			Assert.False(codeEdit.gameObject.activeInHierarchy);
			game.Do(NameAndStarter);
			Assert.False(codeEdit.gameObject.activeInHierarchy);

			GameServer.Request post = game.Server.Received.Single(r => r.Name == "as_new_player");
			Assert.Equal("Aria", post.Fields["playerName"]);
			Assert.Equal("1", post.Fields["firstSelected"]);	// the first starter
			// Spaces are removed so the check holds whether the save is written compact or
			// indented.
			Assert.Contains("\"UID\":10001", File.ReadAllText(game.Data + "/AS_BaseData.json").Replace(" ", ""));
			// The starter (ID 3) comes first, then two characters of ID 1, which the evolve step
			// below uses as materials.
			Assert.Equal(new[] { 3, 1, 1 }, AS_GlobalData.Instance.charData.Select(c => c.ID));
			Assert.NotNull(MS_DramaClass.instance);	// the opening drama plays
			MS_DramaClass drama = MS_DramaClass.instance;	// its acts show no title bar, choice or area button's arrow, each inside its hidden layer
			Assert.DoesNotContain(new[] { drama.TitleBar1, drama.ChooseButton, drama.AreaButtonBG, drama.ArrowObject[0], drama.MiniTalkName.gameObject, drama.contentSRW.gameObject }, o => o.activeInHierarchy);

			// Each act needs its wait before the background tap, and three taps play the opening
			// drama through.
			game.Do("wait 5", "tap MS_DramaClass OnBGButtonClick", "wait 5", "tap MS_DramaClass OnBGButtonClick", "wait 5", "tap MS_DramaClass OnBGButtonClick", "wait 1");
			// then loading (it reads the first battle's prediction), the battle's files (S11), the tutorial battle
			Assert.Equal(AS_NextScene.BATTLE, AS_GlobalData.Instance.nextScene);
			int loading = game.Output.IndexOf("scene: AS_LoadingScene");
			// The check is > 0 rather than >= 0, so loading must appear and must come before the
			// battle's download scene.
			Assert.True(loading > 0 && loading < game.Output.IndexOf("scene: AS_DownPatchScene2"));
			Assert.Equal("AS_BattleScene", Engine.CurrentScene);

			// the tutorial battle (quest 1000): each section opens with its tutorial pages, paged through and closed, then the party attacks
			Assert.Equal(1000, AS_QuestPrediction.Instance.ID);
			// This reply is set before the battle, whose win posts as_complete_quest.
			game.Reply("as_complete_quest", "{\"addMoney\": 100, \"addExp\": 30, \"player\": {\"playerRank\": 1, \"playerExp\": 30, \"playerMoney\": 5100}}");
			int tutorials = 0;
			// The loop stops at 20 turns, so a battle that never ends fails the asserts below
			// instead of looping.
			for (int turn = 0; turn < 20 && Engine.CurrentScene == "AS_BattleScene"; turn++)
			{
				// An active AS_BattlePopup marks a tutorial page. It is paged three times and
				// hidden before the party attacks.
				if (Engine.LiveObjects().Any(o => o.activeInHierarchy && o.GetComponents<AS_BattlePopup>().Length > 0))
				{
					tutorials++;
					game.Do("tap ScrollAreaPage NextButton", "tap ScrollAreaPage NextButton", "tap ScrollAreaPage NextButton", "tap AS_BattleMainClass HideTutorial");
				}
				game.Do("tap AS_BattleButtonClass#1 NormalActtack", "tap AS_BattleButtonClass#2 NormalActtack", "tap AS_BattleButtonClass#3 NormalActtack", "wait 3");
			}
			// Each of the two sections opens with one tutorial.
			Assert.Equal(2, tutorials);
			Assert.Equal("1000", game.Server.Received.Single(r => r.Name == "as_complete_quest").Fields["questID"]);
			Assert.Equal("AS_BattleResultScene", Engine.CurrentScene);

			// the result, then loading (timely info) and home: the new player's name and money, the home tutorial's next step
			game.Do("wait 10", "tap AS_BattleResultClass BackHome", "wait 5");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			// SkipWhile limits the search to requests after the quest completion, so an earlier
			// timely-info fetch does not count.
			Assert.Contains("as_get_timely_info", game.Server.Received.SkipWhile(r => r.Name != "as_complete_quest").Select(r => r.Name));
			string screen = EngineConsole.Screen();
			Assert.Contains("TopBar/TextName: Aria", screen);
			// Money shows with a thousands separator: 5100 becomes "5,100".
			Assert.Contains("TopBar/TextMoney: 5,100", screen);
			Assert.Contains("Tutorial1Layer(Clone)/Drama/Text: Your first victory!", screen);

			// the home tutorial's evolve: the team bar, evolve, the starter at its top level, his two materials (ID 1), evolve
			game.Do("tap AS_MainButtonBarClass TeamButtonClick", "tap AS_MainButtonBarClass CharEvolveButtonClick", "wait 2");
			// "\\n" is a literal backslash and n in the screen's text, not a line break.
			Assert.Contains("Tutorial3Layer(Clone)/Drama/Text: Choose the character to\\nevolve.", EngineConsole.Screen());
			Transform lesson = GameObject.Find("Tutorial3Layer(Clone)").transform;	// the evolve step's parts alone: not the hearts' later lesson nor the shop's top bar
			Assert.DoesNotContain(new[] { lesson.Find("TopBar"), lesson.Find("Heart2Des0"), GameObject.Find("Tutorial1Layer(Clone)").transform.Find("Heart2Des3") }, t => t.gameObject.activeSelf);
			game.Do("tap AS_CharacterBoxButtonClass#1 ButtonClick", "wait 1",
				"tap AS_CharEvolveClass SlotButton 0", "tap AS_CharacterBoxButtonClass#2 ButtonClick", "tap AS_CharEvolveClass SlotButton 1", "tap AS_CharacterBoxButtonClass#3 ButtonClick",
				"tap AS_CharEvolveClass ExecuteCharEvolve", "wait 5");
			Assert.Equal("1001", game.Server.Received.Single(r => r.Name == "as_set_tutorial_flag").Fields["questID"]);
			GameServer.Request evolve = game.Server.Received.Single(r => r.Name == "as_char_evo");
			// The starter and its two materials are posted in slot order.
			Assert.Equal(new[] { "501", "502", "503" }, new[] { "charUID", "food0", "food1" }.Select(k => evolve.Fields[k]));
			Assert.Empty(Engine.Exceptions);

			// quit, start again (S9): loading fetches the month's login gift table and saves it in Data/; home (its tutorial going
			// on, the shortcut's login bonus) shows the day's gift
			game.Reply("as_enter_game", "{\"monthLoginCount\": 1, \"questClear\": [1000, 1001]}");
			game.Reply("as_get_login_gift_table", "{\"md5\": \"a\", \"loginGift\": [{\"month\": 12, \"1\": {\"s\": 5}}]}");
			game.Restart("wait 3", "tap AS_TitleClass StarButtonClick", "wait 10");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			game.Do("tap AS_ShortCutClass LoginBonusClick", "wait 5");
			Assert.Contains("\"md5\": \"a\"", File.ReadAllText(game.Data + "/Data/AS_LoginGiftTable.json"));
			Assert.Contains("NPC/Text: You received:\\n5 magic stones", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
		using (var game = NewPlayer())	// in 中文 (the title's System, Language): the opening drama's lines in Chinese
		{
			game.Start(Scenes.First, "wait 3", "tap AS_TitleClass SystemButtonClick", "tap AS_TitleClass LanguageButtonClick", "tap AS_TitleClass LanguageChineseButtonClick",
				"tap AS_MessageDialogClass OKButtonClick", "wait 3", "tap AS_TitleClass StarButtonClick", "wait 5").Do(NameAndStarter).Do("wait 5");
			Assert.Contains("dramaDialogP/contentP: 歡迎登艦，Aria。", EngineConsole.Screen());
		}
	}

	[Fact]
	public void AnEmptyNameIsRefusedOnTheNameScreenAndNothingIsSent()
	{
		using (var game = NewPlayer())
		{
			// "type " with nothing after it enters an empty name.
			game.Start("AS_NewGameScene", "tap AS_NewGameMainClass NameKeyboardClick", "type ", "tap AS_NewGameMainClass NameOKButtonClick", "screen");

			Assert.Contains("Enter your name", game.Output);
			Assert.False(TestGame.Find<AS_NewGameMainClass>().NewGameMainLayer.transform.Find("CharChoose").gameObject.activeSelf);
			// The name is refused on the screen itself: the starter choice stays hidden and
			// nothing is posted.
			Assert.DoesNotContain(game.Server.Received, r => r.Name == "as_new_player");
		}
	}

	[Fact]
	public void C12_ADramaShowsItsLinesInOrderToTheEndThenCallsBack()
	{
		using (var game = NewPlayer())
		{
			bool ended = false;
			Tutorial(game);
			// The callback must run only once the last line is tapped past, which the checks below
			// test.
			TestGame.Find<AS_Drama>("DramaMain").StartDrama(5001, () => ended = true);
			game.Do("wait 5", "screen", "tap MS_DramaClass OnBGButtonClick", "wait 5", "screen", "tap MS_DramaClass OnBGButtonClick", "wait 5", "screen");

			Assert.True(File.Exists(game.Data + "/Drama/AS_Drama5001.unity3d"));	// downloaded as the patch list says
			// The lines must appear in ascending order, and first >= 0 proves the first was shown
			// at all.
			int first = game.Output.IndexOf("The skies are at"), second = game.Output.IndexOf("Then I will fight."), third = game.Output.IndexOf("Your first battle begins now.");
			Assert.True(first >= 0 && first < second && second < third);
			Assert.DoesNotContain("Then I will fight.", EngineConsole.Screen());	// only the current line, until Log opens the lines
			Assert.Single(EngineConsole.Screen().Split('\n'), l => l.Contains("Your first battle begins now."));	// once, in the portrait dialog (the landscape one is hidden)
			game.Do("tap MS_DramaClass MenuButtonClick", "tap MS_DramaClass LogButtonClick");
			// The log holds one row for each of the three lines shown.
			Assert.Equal(3, TestGame.Shown(MS_DramaClass.instance.DummyButtonP.transform.parent));
			Assert.Contains("LogLayoutP/ScrollAreaClassP/contentContainer/DummyButtonP(Clone)/Content: Then I will fight.", EngineConsole.Screen());
			game.Do("tap MS_DramaClass LogCloseButtonClick");
			Assert.False(ended);
			game.Do("tap MS_DramaClass OnBGButtonClick");
			Assert.True(ended);
			// The instance is cleared when the drama ends.
			Assert.Null(MS_DramaClass.instance);
		}
	}
}
