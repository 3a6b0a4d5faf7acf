// The tutorial a new player meets at home (AS_TutorialClass): a saved player at home who has not cleared the
// tutorial's quests (1000 the first quest, 1001-1003 evolve, upgrade, gacha; 1006 hearts, 1007 character dramas).
using UnityEngine;
using Xunit;

public class TutorialTests
{
	// home's first step: the welcome, then the arrow to the quest button, which opens the quest list at its first chapter, its map and the first quest
	[Fact]
	public void ANewPlayerAtHomeIsLedToTheFirstQuestChapter()
	{
		using (var game = new TestGame(server: true))
		{
			game.SavedPlayer().Start("AS_HomeScene");
			// Start marked these quests cleared for a saved player past the title; they are
			// removed so the tutorial runs.
			for (int quest = 1000; quest <= 1003; quest++) AS_GlobalData.Instance.questClearData.Remove(quest);	// the helper's saved player has cleared them
			game.Do("wait 2");
			Assert.Contains("Tutorial3Layer(Clone)/Drama/Text: Welcome home!\\nYour first quest awaits.", EngineConsole.Screen());
			game.Do("tap AS_TutorialClass HomeQuestButton");
			Assert.Contains("Tutorial3Layer(Clone)/Drama/Text: Tap Quest to set out.", EngineConsole.Screen());
			game.Do("tap AS_MainButtonBarClass QuestButtonClick", "wait 2");
			string screen = EngineConsole.Screen();
			Assert.NotNull(AS_BattleListClass.instance);
			Assert.Contains("Tutorial2Layer(Clone)/Drama/Text: Pick the first chapter.", screen);
			Assert.DoesNotContain("Tap Quest", screen);
			game.Do("tap AS_TutorialClass QuestChapterButton");
			Assert.Contains("Tutorial2Layer(Clone)/Drama/Text: Tap the first chapter to\\nopen its map.", EngineConsole.Screen());	// still the chapter list: its chapter, not a zone, is tapped next
			game.Do("tap AS_BattleListChapterClass ChapterButtonClick", "wait 2");	// the first chapter's map (its art downloaded by the tutorial)
			Assert.Contains("Tutorial2Layer(Clone)/Drama/Text: Tap the zone to see its", EngineConsole.Screen());
			game.Do("tap AS_BattleListMapClass ZoneButton00", "wait 2");	// its zone lists the first quest
			Assert.Contains("contentContainer/1000/ButtonGraphic/Name: First Battle", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule: the tutorial lasts until its last quest is cleared: the gacha's (1003), with hearts on the hearts' (1006),
	// with hearts and dramas on the dramas' (1007); Skip turns it off
	[Theory]
	[InlineData(false, false, new int[0], false, false)]
	[InlineData(true, false, new int[0], false, true)]
	[InlineData(true, false, new[] { 1006 }, false, false)]
	[InlineData(true, true, new[] { 1006 }, false, true)]
	[InlineData(true, true, new[] { 1006, 1007 }, false, false)]
	[InlineData(true, true, new int[0], true, false)]
	public void TheTutorialLastsUntilItsLastQuestIsCleared(bool hearts, bool dramas, int[] cleared, bool skip, bool tutorial)
	{
		// No server is needed; IsTutorial is decided from the data set here alone.
		using (new TestGame())
		{
			AS_GlobalData data = AS_GlobalData.Instance;
			// 1000-1003 are cleared in every case, so only hearts, dramas, 1006, 1007 and Skip
			// decide. For example, hearts on with 1006 not cleared keeps the tutorial on.
			for (int quest = 1000; quest <= 1003; quest++) data.AddClearQuest(quest);
			foreach (int quest in cleared) data.AddClearQuest(quest);
			data.charHeartEnabled = hearts;
			data.charDramaEnabled = dramas;
			AS_TutorialClass.Skip = skip;
			// Skip is static, so it is reset in finally; otherwise a failed assert would carry it
			// into other tests.
			try { Assert.Equal(tutorial, AS_TutorialClass.IsTutorial()); }
			finally { AS_TutorialClass.Skip = false; }
		}
	}
}
