// Jobs Q5-Q9 and S4's restore: the battle (AS_BattleScene, root AS_BattleMainClass), its result (AS_BattleResultScene,
// AS_BattleResultClass), the quest's story scenes, the snapshot of a battle left midway.
// A battle starts as the quest path starts it: the player Aki (tests/replies: three characters in his party) at home,
// the quest entered (as_enter_quest's reply fills AS_QuestPrediction), then the battle scene that loading loads.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test enters through the quest list as a player does. The values asserted are read from the
/// live battle objects.
/// </summary>
public class BattleTests
{
	// the shipped prediction (the tutorial battle's) as quest 1101: two slimes (101, slots 1 and 7), then the boss (102)
	static string Quest(string extra = "")
	{
		// The Replace matches the shipped file's compact "\"id\":1000" with no space; if the text
		// differs, the id is left unchanged.
		string quest = TestGame.Shipped("StreamingAssets/Data/AS_QuestPrediction.json").Trim().Replace("\"id\":1000", "\"id\":1101");
		// The JSON's closing brace is cut and then re-added after the timestamp and extra. So
		// extra must start with ", ", as every caller's does.
		return quest.Substring(0, quest.Length - 1) + ", \"timestamp\": 1796860900" + extra + "}";
	}

	// from home (the enter-game reply with these keys too) by the quest list to the quest's stage, the helper of the
	// test's as_get_quest_assist reply if it gave one (else none), then Battle: the battle that loading loads
	internal static AS_BattleMainClass Enter(TestGame game, string quest = null, bool snapshots = false, string enterGame = "")
	{
		game.StartReplies();
		quest = quest ?? Quest();
		game.Reply("as_enter_quest", quest);
		// enterGame is appended after the snapshot flag, so it too must start with ", ".
		game.ReplyKeys("as_enter_game", "\"battleSnapshotEnabled\": " + (snapshots ? 1 : 0) + enterGame);
		game.SavedPlayer().Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_MainButtonBarClass QuestButtonClick", "wait 2",
			"tap AS_BattleListChapterClass ChapterButtonClick", "wait 2", "tap AS_BattleListMapClass ZoneButton00", "wait 2");
		// The first "id": in the quest text is taken as the quest's id. When nothing matches,
		// int.Parse of the empty group throws.
		int id = int.Parse(System.Text.RegularExpressions.Regex.Match(quest, "\"id\":(\\d+)").Groups[1].Value);
		UnityEngine.Object.FindObjectsOfType<AS_BattleListButtonClass>().Single(r => r.BattleID == id).ButtonClick();
		// Whether the test queued an as_get_quest_assist reply decides between picking that helper
		// and going without one.
		game.Do("wait 2", File.Exists(Path.Combine(game.Replies, "as_get_quest_assist.json")) ? "tap AS_FriendButtonClass ButtonClick" : "tap AS_AssistsClass NoAssistClick", "wait 2");
		Assert.NotNull(AS_QuestInfoTable.Instance);	// the quest list's table (the list loaded it)
		game.Do("tap AS_BattleListPartyClass BattleButtonClick", "wait 8");
		return TestGame.Find<AS_BattleMainClass>();
	}

	static AS_BattleCharacterClass Char(AS_BattleMainClass main, int side, int slot)
	{
		// An empty slot gives no object, and then Char returns null.
		GameObject o = main.GetCharObject(side, slot);
		return o == null ? null : o.GetComponent<AS_BattleCharacterClass>();
	}

	// a turn: each member (and the helper) attacks, then the enemies act
	internal static void Turn(TestGame game, int wait = 3)
	{
		// The number of live battle buttons is the party plus any helper, and each is tapped once
		// in button order.
		int members = Engine.LiveObjects().Count(o => o.GetComponents<AS_BattleButtonClass>().Length > 0);
		for (int i = 1; i <= members; i++) game.Do("tap AS_BattleButtonClass#" + i + " NormalActtack");
		// A wait of 0 leaves the turn's animations running, for a caller that acts within them.
		if (wait > 0) game.Do("wait " + wait);
	}

	internal static void FightWhile(TestGame game, Func<bool> going, int turns = 10)
	{
		// This stops as soon as going() is false or after the given number of turns. Callers
		// assert the state they expected afterwards.
		for (int t = 0; t < turns && going(); t++) Turn(game);
	}

	// the party left at 1 HP: the enemies' next turn wipes it
	internal static void Weaken(AS_BattleMainClass main)
	{
		// Slots 0 to 2 are the three party members, and 1 HP each is below any enemy hit.
		for (int slot = 0; slot < 3; slot++) Char(main, 0, slot).HP = 1;
	}

	static int Received(TestGame game, string name) { return game.Server.Received.Count(r => r.Name == name); }

	/// <summary>No exception but the battle buttons': in the frame the battle clears its scene from its Update, their own
	/// Update (first-commit code) reads the cleared character; Unity logs it and goes on, as the stand-in does.</summary>
	static void OnlyTheClearedButtonsThrew()
	{
		// Assert.All passes on an empty list, so a run with no exceptions passes too.
		Assert.All(Engine.Exceptions, e => Assert.Contains("AS_BattleButtonClass.Update", e.ToString()));
	}

	[Fact]
	public void Q5_TheShippedQuestIsFoughtThroughItsSectionsToAWinAndCompleted()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_complete_quest", "{\"addMoney\": 150, \"addExp\": 30}");
			AS_BattleMainClass main = Enter(game);
			Assert.Equal(AS_BattleState.BATTLE_FIGHTING, main.battleState);
			// A prediction's pos counts from 1 and a slot from 0: pos 1 is slot 0 and pos 7 is
			// slot 6.
			Assert.Equal(101, Char(main, 1, 0).charID);
			Assert.Equal(300, Char(main, 1, 6).HP);
			Assert.All(new[] { main.ReviveDialog, main.ConfirmLayer, main.clearPanel, main.failPanel, main.timeoutPanel, main.itemOverlay, main.blackCover, main.warningUI }, panel => Assert.False(panel.activeSelf));	// each only at its moment

			Turn(game);
			Assert.True(Char(main, 1, 0).HP < 300);
			// Section 0 is fought until the next section loads, which puts the boss in slot 3.
			FightWhile(game, () => main.curBattleSectionIndex == 0);
			Assert.Equal(102, Char(main, 1, 3).charID);
			FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");

			Assert.Equal("AS_BattleResultScene", Engine.CurrentScene);
			var complete = game.Server.Received.Single(r => r.Name == "as_complete_quest");
			Assert.Equal("1101", complete.Fields["questID"]);
			Assert.Equal("1", complete.Fields["success"]);
			// The timestamp is the one Quest() added to the prediction, sent back unchanged.
			Assert.Equal("1796860900", complete.Fields["timestamp"]);
			Assert.Equal(0, Received(game, "as_quest_fail"));
			Assert.True(AS_GlobalData.Instance.isBattleWin);
			Assert.Equal(150, AS_GlobalData.Instance.addMoney);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q5_AWipedPartyWithNoContinueLosesTheQuest()
	{
		using (var game = new TestGame(server: true))
		{
			// With noCont set, a wipe goes straight to the fail request and no revive is offered.
			AS_BattleMainClass main = Enter(game, Quest(", \"noCont\": 1"));
			Weaken(main);
			FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");

			Assert.Equal("AS_BattleResultScene", Engine.CurrentScene);
			Assert.Equal("1101", game.Server.Received.Single(r => r.Name == "as_quest_fail").Fields["questID"]);
			Assert.Equal(0, Received(game, "as_complete_quest"));
			Assert.False(AS_GlobalData.Instance.isBattleWin);
			OnlyTheClearedButtonsThrew();
		}
	}

	[Fact]
	public void Q5_AnEnemyPickedByTouchIsTheOneTheNextAttackHits()
	{
		using (var game = new TestGame(server: true))
		{
			AS_BattleMainClass main = Enter(game, enterGame: ", \"abilityEnabled\": 1");
			game.Do("touch AS_BattleCharacterClass#5");	// the party's three, then the slimes of slots 0 and 6: the second
			Assert.True(main.targetMark.activeSelf);
			game.Do("tap AS_BattleButtonClass#1 NormalActtack", "wait 2");
			Assert.True(Char(main, 1, 6).HP < 300);
			Assert.Equal(300, Char(main, 1, 0).HP);
			game.Do("touch AS_BattleCharacterClass#5");	// touched again: no target
			Assert.False(main.targetMark.activeSelf);

			game.Do("tap AS_BattleMainClass InfoModeButton", "touch AS_BattleButtonClass#2");	// in info mode a member touched shows his details, HP and SP as his button's
			Assert.Contains("detailCharInfo/CharBasicInfo/BasicParams/HPZone/TextHP: 800/800", EngineConsole.Screen());
			Assert.Contains("detailCharInfo/CharBasicInfo/BasicParams/SPZone/TextSP: 0/3", EngineConsole.Screen());
			Assert.Contains("detailCharInfo/DesAbility/Name0: Brave Heart", EngineConsole.Screen());	// his ability, in the ability panel ("DesAbility/") that SetAbilityHint shows
			game.Do("tap AS_DetailCharInfo OnClickShowStatusDetails");	// his status icons' page: the icons' zone, not the icon template its icons are copied from
			Assert.Equal(new[] { "StatusIconZone" }, main.detailCharInfo.transform.Find("CharBasicInfo/StatusDetails").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q5_AMemberWhoseAttackFlashesToTheEnemyComesBackAndTheEnemiesTakeTheirTurn()
	{
		using (var game = new TestGame(server: true))
		{
			// the action table as downloaded, the leader Ryle's (3) attack a flash move (position 3): he fades out, hits, fades back
			game.Downloaded("AS_AllActionDefine", TestGame.Shipped("Resources/GameData/AS_AllActionDefine.json")
				.Replace("{\"charID\":3,\"actionID\":1,\"name\":\"Attack\",\"position\":1", "{\"charID\":3,\"actionID\":1,\"name\":\"Attack\",\"position\":3"));
			AS_BattleMainClass main = Enter(game);
			AS_BattleCharacterClass ryle = Char(main, 0, 0);
			Vector3 place = ryle.transform.position;
			Turn(game);
			Assert.True(Char(main, 1, 0).HP < 300);
			game.Do("wait 3");
			// After the flash move the leader ends back where he stood.
			Assert.Equal(place, ryle.transform.position);
			Assert.True(Enumerable.Range(0, 3).Any(slot => Char(main, 0, slot).HP < Char(main, 0, slot).MaxHP), "the enemies took no turn");
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q6_ThePauseMenuShowsTheQuestThenResumesOrLeavesForHome()
	{
		using (var game = new TestGame(server: true))
		{
			AS_BattleMainClass main = Enter(game, enterGame: ", \"newQuestListEnabled\": 1");
			game.Do("tap AS_BattleMainClass MenuButton");
			Assert.True(AS_BattleMenuClass.instance.gameObject.activeSelf);
			Assert.Equal("Border Town", AS_BattleMenuClass.instance.NameText.text);
			// "1/2" is the first of the prediction's two sections.
			Assert.Equal("1/2", AS_BattleMenuClass.instance.StageText.text);

			game.Do("tap AS_BattleMenuClass BackButton");
			Assert.Null(AS_BattleMenuClass.instance);
			game.Do("touch AS_BattleButtonClass#1", "wait 2");	// the battle takes touches again: the member attacks
			Assert.True(Char(main, 1, 0).HP < 300);

			game.Do("wait 2", "tap AS_BattleMainClass MenuButton", "tap AS_BattleMainClass ShowHelp");	// the menu's help: a dot for each of its 8 pages, not its template
			Transform dots = Engine.LiveObjects().Single(o => o.name == "BattleTutorialUI(Clone)").transform.Find("TutorialPageBar/Dot");
			Assert.False(dots.Find("Dummy").gameObject.activeSelf);
			Assert.Equal(8, TestGame.Shown(dots));
			game.Do("tap AS_BattleMainClass MenuCloseHelp");	// closed by its OK: back in the battle
			Assert.False(Engine.LiveObjects().Single(o => o.name == "BattleTutorialUI(Clone)").activeSelf);
			Assert.Null(AS_BattleMenuClass.instance);

			game.Do("tap AS_BattleMainClass MenuButton");
			Assert.Equal(AS_BattleState.BATTLE_FIGHTING, main.battleState);
			Assert.NotNull(AS_BattleMenuClass.instance);
			game.Do("tap AS_BattleMenuClass BackHomeButton", "tap AS_BattleMainClass ConfirmButton", "wait 5");
			Assert.Contains("scene: AS_LoadingScene", game.Output);
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			// Leaving by the menu posts neither a completion nor a fail.
			Assert.Equal(0, Received(game, "as_complete_quest") + Received(game, "as_quest_fail"));

			// an event quest (the server's, not in the quest table), from the event world: the menu names it too
			game.Reply("as_get_event_info", "{\"event\": [{\"id\": 9001, \"chapter\": 1, \"zone\": 1, \"stage\": 1, \"stamina\": 5, \"group\": 1}]}");
			// The event id replaces the quest id, so the prediction is the same shipped one under
			// a new id.
			game.Reply("as_enter_quest", Quest().Replace("\"id\":1101", "\"id\":9001"));
			game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListClass EventButton", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2",
				"tap AS_BattleListMapButtonClass ButtonClick", "wait 2", "tap AS_BattleListButtonClass ButtonClick", "wait 2", "tap AS_AssistsClass NoAssistClick", "wait 2",
				"tap AS_BattleListPartyClass BattleButtonClick", "wait 8", "tap AS_BattleMainClass MenuButton");
			Assert.Equal("Festival Brawl", AS_BattleMenuClass.instance.NameText.text);
			OnlyTheClearedButtonsThrew();
		}
	}

	[Fact]
	public void Q7_AWipeOffersARevive_MagicStonesContinueTheBattleWithThePartyRevived()
	{
		using (var game = new TestGame(server: true))
		{
			AS_BattleMainClass main = Enter(game);
			Weaken(main);
			// Weaken leaves the party at 1 HP, so the enemies' next turn brings the revive state.
			FightWhile(game, () => main.battleState != AS_BattleState.BATTLE_WAIT_REVIVE);
			Assert.Equal(AS_BattleState.BATTLE_WAIT_REVIVE, main.battleState);
			Assert.True(main.ReviveDialog.activeSelf);
			Assert.Equal("Your party has fallen!", main.ReviveDialog.transform.Find("Text1").GetComponent<TextMesh>().text);

			game.Do("tap AS_BattleMainClass UseReviveItemButtonClick");	// no continue ticket: said, nothing sent
			Assert.Contains("Message/Text: You have no", EngineConsole.Screen());
			Assert.Equal(0, Received(game, "as_continue_quest"));
			// The refused reply comes before the tap that posts it, and the accepting one before
			// the retry.
			game.Reply("as_continue_quest", "{\"result\": 0}");	// refused: the retry dialog, then accepted
			game.Do("tap AS_BattleMainClass UseMagicStoneButtonClick");
			Assert.Contains("FailLayer2/Text: The connection failed.", EngineConsole.Screen());
			game.Reply("as_continue_quest", "{}");
			game.Do("tap AS_ConnectingMsgClass TryAgainButtonClick");
			var revive = game.Server.Received.Last(r => r.Name == "as_continue_quest");
			Assert.Equal("1101", revive.Fields["questID"]);
			Assert.Equal(AS_BattleState.BATTLE_FIGHTING, main.battleState);
			// One continue is counted, and the party fights again.
			Assert.Equal(1, AS_GlobalData.Instance.continueCount);
			Assert.Equal(850, Char(main, 0, 0).HP);
			Turn(game);
			Assert.Equal(0, Received(game, "as_quest_fail"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q8_TheResultAddsExpAndMoneyRanksUpListsTheNewCharacterAsksToBefriendTheHelperAndGoesHome()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_complete_quest", "{\"addMoney\": 150, \"addExp\": 1400, \"player\": {\"playerRank\": 13, \"playerExp\": 7900, \"playerMoney\": 25150},"
				+ " \"newCharacter\": [{\"UID\": 601, \"ID\": 5, \"level\": 1}]}");
			game.Reply("as_get_quest_assist", "{\"assist\": [{\"UID\": 2002, \"playerName\": \"Mio\", \"playerRank\": 20, \"leaderChar\": {\"UID\": 9001, \"ID\": 7, \"level\": 30}}]}");
			AS_BattleMainClass main = Enter(game);
			FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");
			Assert.Equal("2002", game.Server.Received.Single(r => r.Name == "as_complete_quest").Fields["assistPlayerUID"]);

			Assert.False(TestGame.Find<AS_BattleResultClass>().loadingUI.activeSelf);	// its loading sign, only once Done or Again leaves it
			game.Do("wait 10");	// the result counts up money and exp, ranks up, shows the new character, then asks about the helper
			Assert.False(TestGame.Find<AS_BattleResultClass>().loadingUI.activeSelf);
			Assert.Equal(13, AS_GlobalData.Instance.playerData.playerRank);
			Assert.Equal(25150, AS_GlobalData.Instance.playerData.playerMoney);
			Assert.Equal(13, AS_GlobalData.Instance.lastPlayerRank);
			Assert.NotNull(AS_GlobalData.Instance.FindCharByUID(601));
			Assert.Equal(5, AS_GlobalData.Instance.newCharList.Single().eggID);
			string screen = EngineConsole.Screen();
			Assert.Contains("150", screen);
			Assert.Contains("Mio", screen);

			game.Do("tap AS_MessageDialogClass OKButtonClick", "screen", "wait 2");
			Assert.Equal("2002", game.Server.Received.Single(r => r.Name == "as_request_friend").Fields["targetUID"]);
			Assert.Contains("Message/Text: The friend", game.Output);	// ST.s(1300503), in lines
			// The server time is set to a day ago and then to now, so the result sees a new day.
			uint now = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
			AS_GlobalData.Instance.UpdateServerTime(now - 86400, true);	// he logged in yesterday: a new day has begun
			AS_GlobalData.Instance.UpdateServerTime(now, false);
			game.Do("tap AS_BattleResultClass BackHome");
			// The message holds a literal backslash-n, which is replaced with a space before
			// matching.
			Assert.Contains("A new day has begun. Loading the new day's data.", EngineConsole.Screen().Replace("\\n", " "));	// then the loading scene enters the game again, not the title
			game.Do("tap AS_MessageDialogClass OKButtonClick", "wait 15");
			Assert.Contains("scene: AS_LoadingScene", game.Output);
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void Q9_AFirstClearPlaysTheQuestsEndingStoryThenGoesHome()
	{
		using (var game = new TestGame(server: true))
		{
			// The story file is written into the data folder under the name the first clear looks
			// for.
			Directory.CreateDirectory(Path.Combine(game.Data, "Drama"));
			File.WriteAllText(Path.Combine(game.Data, "Drama", "AS_Drama2001104.unity3d"),
				"{\"id\": 2001104, \"drama\": [{\"name\": \"Guide\", \"content\": \"The old fort is ours.\"}]}");
			// 1104 is not in questClear, so this clear is the first.
			Enter(game, Quest().Replace("\"id\":1101", "\"id\":1104"), enterGame: ", \"questClear\": [1000, 1001, 1002, 1003, 1101, 1102, 1103]");	// Old Fort, not cleared yet
			FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");
			Assert.True(AS_GlobalData.Instance.isFirstClear);

			// BackHome plays the story first, and the scene stays the result until it is tapped
			// away.
			game.Do("wait 10", "tap AS_BattleResultClass BackHome", "wait 3");
			Assert.Contains("The old fort is ours.", EngineConsole.Screen());
			Assert.Equal("AS_BattleResultScene", Engine.CurrentScene);
			game.Do("tap MS_DramaClass OnBGButtonClick", "wait 6");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			Assert.Empty(Engine.Exceptions);

			// Old Fort again from the quest list, lost: its result goes home without the story
			game.Reply("as_enter_quest", Quest(", \"noCont\": 1").Replace("\"id\":1101", "\"id\":1104"));
			game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2", "tap AS_BattleListChapterClass ChapterButtonClick", "wait 2", "tap AS_BattleListMapClass ZoneButton00", "wait 2");
			UnityEngine.Object.FindObjectsOfType<AS_BattleListButtonClass>().Single(r => r.BattleID == 1104).ButtonClick();
			game.Do("wait 2", "tap AS_AssistsClass NoAssistClick", "wait 2", "tap AS_BattleListPartyClass BattleButtonClick", "wait 8");
			Weaken(TestGame.Find<AS_BattleMainClass>());
			FightWhile(game, () => Engine.CurrentScene == "AS_BattleScene");
			game.Do("wait 10", "tap AS_BattleResultClass BackHome", "wait 6");
			Assert.Equal(1, Received(game, "as_quest_fail"));
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			OnlyTheClearedButtonsThrew();
		}
	}

	[Fact]
	public void S4_ABattleLeftMidwayIsOfferedAtTheNextTitleAndGoesOnFromItsSnapshot()
	{
		using (var game = new TestGame(server: true))
		{
			AS_BattleMainClass main = Enter(game, Quest(), snapshots: true);
			Turn(game);
			int slimeHP = Char(main, 1, 6).HP, turn = AS_GlobalData.Instance.turnCount;
			// The path is game.Data plus the file name joined as strings, so the name must carry
			// its own separator.
			Assert.True(File.Exists(game.Data + AS_BattleMainClass.SNAPSHOT_FILENAME));
			Assert.DoesNotContain("questID", File.ReadAllText(game.Data + AS_BattleMainClass.SNAPSHOT_FILENAME));	// encrypted

			// The snapshot survives the restart. The title offers it, and OK loads the battle at
			// the same turn and HP.
			game.Restart("wait 3");	// the app closed midway and started again
			Assert.Contains("A battle was interrupted", EngineConsole.Screen());
			game.Do("tap AS_MessageDialogClass OKButtonClick", "wait 8");
			Assert.Equal("AS_BattleScene", Engine.CurrentScene);
			main = TestGame.Find<AS_BattleMainClass>();
			Assert.True(main.snapshotLoaded);
			Assert.Equal(AS_BattleState.BATTLE_FIGHTING, main.battleState);
			Assert.Equal(slimeHP, Char(main, 1, 6).HP);
			Assert.Equal(turn, AS_GlobalData.Instance.turnCount);
			Assert.Equal(1101, AS_QuestPrediction.Instance.ID);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// ---- rules ----

	[Fact]
	public void Q7_CancellingTheReviveAsksAgainThenLeavesTheQuestWithoutAResult()
	{
		using (var game = new TestGame(server: true))
		{
			AS_BattleMainClass main = Enter(game);
			Weaken(main);
			FightWhile(game, () => main.battleState != AS_BattleState.BATTLE_WAIT_REVIVE);
			game.Do("tap AS_BattleMainClass CancelReviveButtonClick");
			Assert.Equal("Leave the quest?", main.ConfirmLayer.transform.Find("Text_2").GetComponent<TextMesh>().text);
			game.Do("tap AS_BattleMainClass ConfirmCloseButton");
			Assert.True(main.ReviveDialog.activeSelf);
			game.Do("tap AS_BattleMainClass CancelReviveButtonClick", "tap AS_BattleMainClass ConfirmButton", "wait 5");
			Assert.Equal("AS_HomeScene", Engine.CurrentScene);
			Assert.Equal(0, Received(game, "as_continue_quest") + Received(game, "as_complete_quest") + Received(game, "as_quest_fail"));
			OnlyTheClearedButtonsThrew();
		}
	}

	// a normal attack (power 100%) of a member on the enemy picked, its element and the attacker's critical rate set: the HP it takes
	static int Hit(AS_BattleMainClass main, TestGame game, int member, int target, AS_Element element, float criticalRate)
	{
		AS_BattleCharacterClass enemy = Char(main, 1, target);
		enemy.element1 = element;
		Char(main, 0, member).criticalRate = criticalRate;
		// The attack goes to the set target; buttons are numbered from 1, slots from 0.
		main.targetSelected = target;
		int before = enemy.HP;
		game.Do("tap AS_BattleButtonClass#" + (member + 1) + " NormalActtack", "wait 1");
		return before - enemy.HP;
	}

	// the element an attacker of this element is strong (power above 1) or weak against
	static AS_Element Against(AS_Element attacker, bool strong)
	{
		// Elements 1 to MAX_ELE are tried in order, and the first that matches is returned.
		// ELE_NONE comes back when none does.
		for (int e = 1; e <= (int)AS_Element.MAX_ELE; e++)
			if (strong ? AS_ElementPower.power[(int)attacker, e] > 1f : AS_ElementPower.power[(int)attacker, e] < 1f) return (AS_Element)e;
		return AS_Element.ELE_NONE;
	}

	[Fact]
	public void Damage_IsAttackLessHalfDefenceTimesTheElementsPowerAndCriticalPower()
	{
		using (var game = new TestGame(server: true))
		{
			AS_BattleMainClass main = Enter(game);
			AS_BattleCharacterClass ryle = Char(main, 0, 0), mina = Char(main, 0, 1);
			// Slot 0's defence is used for both hits, so the slime in slot 6 must have the same
			// Def.
			int def = Char(main, 1, 0).Def;
			AS_Element strong = Against(ryle.element1, true), weak = Against(mina.element1, false);

			// A critical rate of 0 leaves out the critical power. The int cast truncates the
			// product.
			Assert.Equal((int)((ryle.Atk - def * 0.5f) * AS_ElementPower.power[(int)ryle.element1, (int)strong]), Hit(main, game, 0, 0, strong, 0f));
			Assert.Equal((int)((mina.Atk - def * 0.5f) * AS_ElementPower.power[(int)mina.element1, (int)weak] * AS_Attribute.criticalPower),
				Hit(main, game, 1, 6, weak, 100f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheLeadersSkillRaisesThePartysAttackByItsPercent()
	{
		using (var game = new TestGame(server: true))
		{
			// the leader Ryle (character 3): leader skill 101, "Party ATK +10%"
			AS_BattleMainClass main = Enter(game);
			Assert.Equal(101, Char(main, 0, 0).charDefine.leaderSkill);
			for (int slot = 0; slot < 3; slot++)
				Assert.Equal((int)(Char(main, 0, slot).baseAttr.Atk * 1.1f), Char(main, 0, slot).Atk);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AFullSkillBarFiresTheSuperSkillWithTheSkillsPowerAndEmptiesTheBar()
	{
		using (var game = new TestGame(server: true))
		{
			AS_BattleMainClass main = Enter(game);
			AS_BattleCharacterClass ryle = Char(main, 0, 0), slime = Char(main, 1, 0);
			// With the same element the power is 1, leaving only defence and the skill's power.
			slime.element1 = ryle.element1;	// power 1
			slime.Def = 200;	// a hard one: the skill does not kill it
			ryle.criticalRate = 0f;
			ryle.FillSP();
			// The skill's power is a percent, hence ×0.01. A Def of 200 takes 100 off Atk.
			int before = slime.HP, expected = (int)((ryle.Atk - 200 * 0.5f) * AS_SkillTable.Instance.GetSkillDefine(ryle.charDefine.skill).power * 0.01f);
			game.Do("tap AS_BattleButtonClass#1 SuperAttack", "wait 3");
			Assert.Equal(expected, before - slime.HP);
			Assert.Equal(0, ryle.SP);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// the slimes of the first section left standing (a hit takes nothing), so that it goes on for the turns a rule needs
	static void Harden(AS_BattleMainClass main)
	{
		// Slots 0 and 6 are the two slimes. Setting baseAttr.Def as well keeps 10000 if Def is
		// worked out again from the base.
		for (int slot = 0; slot < 9; slot += 6) Char(main, 1, slot).Def = Char(main, 1, slot).baseAttr.Def = 10000;
	}

	[Fact]
	public void ATerrainStatesPoisonHurtsThePartyEachTurnForItsTurnsThenEnds()
	{
		using (var game = new TestGame(server: true))
		{
			// the first section launches terrain state 1 (shipped: poison of 10 on player slots 1-3 for 2 turns) at its first turn
			AS_BattleMainClass main = Enter(game, Quest().Replace("{\"id\":101,\"level\":1,\"pos\":7}]", "{\"id\":101,\"level\":1,\"pos\":7}],\"terrainState\":[{\"id\":1,\"startTurn\":1}]"));
			Harden(main);
			// Poison builds 10 a turn for the state's 2 turns, then stops: 10, 20, 20.
			foreach (int poisoned in new[] { 10, 20, 20 })
			{
				Turn(game);
				game.Do("wait 2");	// the enemies' turn ends: the party's turn begins with the state's turn
				for (int slot = 0; slot < 3; slot++) Assert.Equal(poisoned, Char(main, 0, slot).accumulatedPoison);
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ASkillsPoisonTakesOnlyATargetThatMeetsItsCondition()
	{
		using (var game = new TestGame(server: true))
		{
			// skill 5 (shipped): an attack that poisons a fire target only, for 2 turns
			AS_BattleMainClass main = Enter(game);
			Harden(main);
			AS_BattleCharacterClass ryle = Char(main, 0, 0), slime = Char(main, 1, 0);
			ryle.charDefine.skill = 5;
			main.targetSelected = 0;
			foreach (AS_Element element in new[] { AS_Element.ELE_WATER, AS_Element.ELE_FIRE })
			{
				slime.element1 = element;
				ryle.FillSP();
				game.Do("tap AS_BattleButtonClass#1 SuperAttack", "wait 3", "tap AS_BattleButtonClass#2 NormalActtack", "tap AS_BattleButtonClass#3 NormalActtack", "wait 3");
				// The water pass leaves 0, and the fire pass is the one that poisons.
				Assert.Equal(element == AS_Element.ELE_FIRE ? 10 : 0, slime.accumulatedPoison);	// the enemies' turn began: a poisoned one lost 10
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EachHitDropsWhatTheEnemysHitDropTableGivesWorthTheQuestsDropAndTheTurnsEndCollectsIt()
	{
		using (var game = new TestGame(server: true))
		{
			// the first slime at level 10 (shipped: hit drop 2, money only); the quest's drop money is 50
			AS_BattleMainClass main = Enter(game, Quest().Replace("\"level\":1,\"pos\":1", "\"level\":10,\"pos\":1"));
			Harden(main);
			main.targetSelected = 0;
			Turn(game);	// three hits on it
			// Three hits at the quest's drop money of 50 each: 3 × 50 = 150.
			Assert.Equal(150, main.battleReward[AS_RewardType.MONEY]);
			Assert.Equal(0, main.battleReward[AS_RewardType.SOUL]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheSnapshotIsEncryptedWithTheBattlesKeyAndReadBackOnlyWithIt()
	{
		// SetKey and SetIV are static, so this test sets both before it encrypts and does not
		// depend on what an earlier test left.
		AS_BattleProtect.SetKey("0123456789abcdef0123456789abcdef");
		AS_BattleProtect.SetIV("fedcba9876543210");
		string sealed_ = AS_BattleProtect.EncryptRJ256("{\"questID\": 1101}");
		Assert.DoesNotContain("questID", sealed_);
		Assert.Equal("{\"questID\": 1101}", AS_BattleProtect.DecryptRJ256(sealed_));
		AS_BattleProtect.SetKey("another key of thirty-two chars!");
		// A different key of the same length decrypts to text other than the original.
		Assert.NotEqual("{\"questID\": 1101}", AS_BattleProtect.DecryptRJ256(sealed_));
	}
}
