// The data tables: each shipped table loads and answers the lookups its jobs make; a downloaded table wins.
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class TablesTests
{
	// The texts shipped are the English ones: the language the player set (PlayerPrefs "Localization").
	static TestGame English()
	{
		var game = new TestGame();
		PlayerPrefs.SetInt("Localization", (int)AS_Localization.English);
		return game;
	}

	/// <summary>
	/// The table is fetched once and then polled up to 10 times with half a second of game time
	/// between checks, so a table has at most 5 seconds to set its flag; an exception thrown while
	/// loading fails the test here rather than in a later lookup.
	/// </summary>
	static T Loaded<T>(TestGame game, System.Func<T> table, System.Func<T, bool> loaded)
	{
		T t = table();
		for (int i = 0; i < 10 && !loaded(t); i++) game.Do("wait 0.5");
		Assert.True(loaded(t), typeof(T).Name + " did not load");
		Assert.Empty(Engine.Exceptions);
		return t;
	}

	/// <summary>
	/// This is for tables that have no Instance: a bare GameObject named after the type carries the
	/// component.
	/// </summary>
	static T New<T>() where T : Component { return new GameObject(typeof(T).Name).AddComponent<T>(); }

	[Fact]
	public void Characters_AreLookedUpByIdAndResolveTheirArtAliases()
	{
		using (var game = English())
		{
			AS_CharacterTable table = Loaded(game, () => AS_CharacterTable.Instance, t => t.loaded);

			AS_CharacterDefine ryle = table.GetCharDefine(3);
			Assert.Equal(3, ryle.ID);
			Assert.Equal(AS_Element.ELE_FIRE, ryle.element1);
			Assert.Equal(30, ryle.maxLevel);
			// Where keeps the order of the ids, so the arrays match only if all of 3, 7 and 11 are
			// found.
			Assert.Equal(new[] { 3, 7, 11 }, new[] { 3, 7, 11 }.Where(id => table.GetCharDefine(id) != null));
			Assert.Null(table.GetCharDefine(9999));
			// The dictionary's keys must already come back in ascending order.
			Assert.Equal(table.GetCharacterTable().Keys.OrderBy(k => k), table.GetCharacterTable().Keys);

			// an alias names the character whose art is used; none means its own
			Assert.Equal(1, table.ResolveCharFullPicAlias(3));
			Assert.Equal(1, table.ResolveCharIconAlias(ryle));
			Assert.Equal(3, table.ResolveBattleCharAlias(3));
			// Character 4 battles as 3, and 3 has no battle alias of its own, so it resolves to
			// itself.
			Assert.Equal(3, table.ResolveBattleCharAlias(4));
			Assert.Equal(3, table.ResolveCutInAlias(table.GetCharDefine(4)));
			// An unknown id resolves to itself rather than failing.
			Assert.Equal(9999, table.ResolveCharFullPicAlias(9999));
			// actions: the action alias, else those of the battle character
			Assert.Equal(7, table.ResolveActionAlias(table.GetCharDefine(8)));
			// Character 12 has no action alias, so it takes the actions of its battle character,
			// 11.
			Assert.Equal(11, table.ResolveActionAlias(table.GetCharDefine(12)));
		}
	}

	[Fact]
	public void Texts_AreFoundByIdAndAMissingIdIsEmpty()
	{
		using (var game = English())
		{
			Loaded(game, () => AS_StringTable.Instance, t => t.loaded);

			// A name's text id is the CHAR_NAME offset plus the character id.
			Assert.Equal("Ryle", ST.s(ST.CHAR_NAME + 3));
			Assert.False(string.IsNullOrEmpty(ST.s(700000 + 7)));
			Assert.False(string.IsNullOrEmpty(ST.s((int)StringTable.ID.AS_UI_GENERAL_1302000)));
			Assert.Equal(string.Empty, ST.s(600000 + 9999));
			// every key of every group loads (a key twice across the groups stops the load at it)
			var groups = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Data/AS_StringTableEN.json"))).RootElement;
			// Each group carries one key that is not a text (its offset), hence the minus one per
			// group; the sum must equal the loaded map's size.
			Assert.Equal(groups.EnumerateObject().Sum(g => g.Value.EnumerateObject().Count() - 1), AS_StringTable.Instance.stringMap.Count);
			Assert.Equal("Download all game data now?", ST.sys(22));
			Assert.Equal(string.Empty, ST.sys(9999));
		}
	}

	[Fact]
	public void LevelsExpAndRanks_AnswerTheirLookups()
	{
		using (var game = English())
		{
			AS_LevelTable levels = Loaded(game, () => AS_LevelTable.Instance, t => t.loaded);
			Assert.True(levels.GetLevelTable(3).stat[2].HP > levels.GetLevelTable(3).stat[1].HP);
			// An unknown id still yields a row, with zero stats.
			Assert.Equal(0, levels.GetLevelTable(9999).stat[1].HP);

			AS_CharacterExpTable exp = New<AS_CharacterExpTable>();
			// This table has no loaded flag to poll, so it gets a fixed second to load.
			game.Do("wait 1");
			// The experience curve is chosen by the character's expTableID, not by its id.
			int type = AS_CharacterTable.Instance.GetCharDefine(3).expTableID;
			Assert.Equal(0, exp.GetExp(type, 1));
			Assert.True(exp.GetExp(type, 3) > exp.GetExp(type, 2));
			// Holding exactly the experience level 2 needs gives level 2 as the next level.
			Assert.Equal(2, exp.FindNextLevel(type, 1, exp.GetExp(type, 2)));

			AS_PlayerRankTable ranks = Loaded(game, () => AS_PlayerRankTable.Instance, t => t.loaded);
			// Rank 1's next-rank experience is read from rank 2's row.
			Assert.Equal(ranks.rankTable[2].exp, ranks.GetNextRankExp(1));
			Assert.True(ranks.rankTable[1].stamina > 0);
		}
	}

	[Fact]
	public void Evolves_AreFoundByCharacterPathAndStuff()
	{
		using (var game = English())
		{
			// Loaded calls the factory once, so one new table is polled.
			AS_EvolveTable evolve = Loaded(game, () => New<AS_EvolveTable>(), t => t.loaded);

			// Evolving character 3 by path 1 gives evolve 4; it has no path 2.
			Assert.Equal(4, evolve.Find(3, 1).id);
			Assert.Null(evolve.Find(3, 2));
			Assert.True(evolve.Exist(7));
			Assert.False(evolve.Exist(8));
			Assert.Equal(new[] { 12 }, evolve.FindByStuff(9).Select(e => e.id));
		}
	}

	[Fact]
	public void ADownloadedTable_WinsOverTheShippedOne()
	{
		using (var game = English())
		{
			// a Unity 5 bundle ("5.x.x" in its header) whose main asset is the table's text
			Directory.CreateDirectory(Path.Combine(game.Data, "GameData"));
			// The header bytes come first, then the table's JSON, in the file the game looks for
			// under Data/GameData.
			File.WriteAllBytes(Path.Combine(game.Data, "GameData", "AS_CharacterDefine.unity3d"),
				Encoding.ASCII.GetBytes("UnityFS\0\0\0\0\u00065.x.x\0").Concat(Encoding.UTF8.GetBytes("{\"3\":{\"rare\":5,\"element1\":\"dark\"}}")).ToArray());

			AS_CharacterTable table = Loaded(game, () => AS_CharacterTable.Instance, t => t.loaded);
			Assert.Equal(5, table.GetCharDefine(3).rare);
			Assert.Equal(AS_Element.ELE_DARK, table.GetCharDefine(3).element1);
			// The downloaded text names only character 3, so the shipped characters are not merged
			// in: 7 is gone.
			Assert.Null(table.GetCharDefine(7));
		}
	}
}
