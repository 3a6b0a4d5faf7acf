// AS_GlobalData: the save, the parsers of the server's replies and the rules on the player's data.
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts a fresh AS_GlobalData inside a TestGame and checks the component's fields after
/// calling its methods. The helper does not clear storage, so a second start within one test reads
/// what an earlier Save wrote.
/// </summary>
public class GlobalDataTests
{
	// a new AS_GlobalData as the first scene builds it: the start's server paths on it, then its Start
	static AS_GlobalData StartGlobalData(string server = "http://127.0.0.1:9/s")
	{
		// This reads Instance before adding the new component, so an instance must already exist
		// here. Destroying it keeps the component added below from being a second copy.
		Object.DestroyImmediate(AS_GlobalData.Instance.gameObject);	// the instance a previous test left
		GameObject data = new GameObject("Data");
		AS_GlobalData gd = data.AddComponent<AS_GlobalData>();
		// serverPath is set before the frame runs Start, so Start sees the start's path. The
		// round-trip test depends on this to show that a saved debug path replaces it and
		// InitServerPath puts it back.
		gd.serverPath = server;
		// One engine frame runs the new component's Start, which sets started and loads any save.
		Engine.Frame();
		return gd;
	}

	/// <summary>
	/// Only UID, ID and level are set, and the sorting and party tests compare only these.
	/// </summary>
	static AS_CharData Char(int uid, int id, int level)
	{
		return new AS_CharData { UID = uid, ID = id, level = level };
	}

	[Fact]
	public void SaveThenLoadGivesTheSamePlayerBack()
	{
		using (new TestGame())
		{
			// On the first start nothing is saved yet, so started is true while baseLoaded stays
			// false.
			AS_GlobalData gd = StartGlobalData();
			Assert.True(gd.started);
			Assert.False(gd.baseLoaded);
			gd.playerData.UID = 1234;
			gd.playerData.playerName = "Maltese";
			gd.playerData.playerRank = 12;
			gd.playerData.playerMoney = 5000;
			gd.playerData.magicStone = 7;
			// 3000000000 is above int.MaxValue (2147483647), so the check after reloading shows
			// the checksum keeps its full unsigned value.
			gd.playerData.checksum = 3000000000u;
			gd.charDataTS = 99;
			gd.charData.Add(new AS_CharData { UID = 10, ID = 3, level = 20, weaponSlot = new[] { 501, 0 } });
			// charLeader is a slot index, so 2 makes the character in slot 2 (UID 10) the leader.
			gd.partyData[1].charUID[2] = 10;
			gd.partyData[1].charLeader = 2;
			gd.curParty = 1;
			gd.itemCarryID[0] = 1001;
			gd.AddOldQuest(10112);
			gd.LockChar(10);
			// Only race 3 is turned off; after reloading, race 4 is still on, so the filter comes
			// back entry by entry rather than reset.
			gd.charFilterRace[3] = false;
			gd.bgmVolume = 0.25f;
			gd.debugServerPath = "http://127.0.0.1:9/debug";
			gd.Save();

			// The second start finds the save, so baseLoaded and loaded are both true.
			gd = StartGlobalData();
			Assert.True(gd.baseLoaded);
			Assert.True(gd.loaded);
			Assert.Equal(1234, gd.playerData.UID);
			Assert.Equal("Maltese", gd.playerData.playerName);
			Assert.Equal(12, gd.playerData.playerRank);
			Assert.Equal(5000, gd.playerData.playerMoney);
			Assert.Equal(7, gd.playerData.magicStone);
			Assert.Equal(3000000000u, gd.playerData.checksum);
			Assert.Equal(99, gd.charDataTS);
			AS_CharData c = gd.FindCharByUID(10);
			Assert.Equal(new[] { 3, 20, 501 }, new[] { c.ID, c.level, c.weaponSlot[0] });
			Assert.Equal(10, gd.partyData[1].charUID[2]);
			Assert.Equal(2, gd.partyData[1].charLeader);
			Assert.Equal(1, gd.curParty);
			Assert.Equal(1001, gd.itemCarryID[0]);
			Assert.False(gd.CheckQuestNew(10112));
			Assert.True(gd.GetLockChar(10));
			// The lock made before saving is still waiting to be uploaded after the reload.
			Assert.Equal(new List<int> { 10 }, gd.charLockDirty);
			Assert.False(gd.charFilterRace[3]);
			Assert.True(gd.charFilterRace[4]);
			Assert.Equal(0.25f, gd.bgmVolume);
			// a saved debug server wins over the start's; InitServerPath goes back to the start's
			Assert.Equal("http://127.0.0.1:9/debug", gd.serverPath);
			gd.InitServerPath();
			Assert.Equal("http://127.0.0.1:9/s", gd.serverPath);
		}
	}

	[Fact]
	public void BaseDataSavedAloneOverridesTheSavedPlayer()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			gd.playerData.UID = 1;
			gd.Save();
			// The base data is written on its own after the full save, and the next start takes
			// UID 777 and checksum 55 from it over the saved UID 1.
			AS_GlobalData.ParseInheritanceObject(JSONObject.Parse("{\"processed\":1,\"inheritanceUID\":777,\"checksum\":55}"));

			gd = StartGlobalData();
			Assert.Equal(777, gd.playerData.UID);
			Assert.Equal(55u, gd.playerData.checksum);
			string dir = Application.persistentDataPath;
			// The UID is read from the save under the given folder; a folder with no save gives 0.
			Assert.Equal(777, gd.FindAndroidInternalPathSaveDataUID(dir));
			Assert.Equal(0, gd.FindAndroidInternalPathSaveDataUID(dir + "/none"));
		}
	}

	[Fact]
	public void ParsersFillTheDataClassesFromTheReplyKeys()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			var c = new AS_CharData();
			// The character key is lowercase "uid", unlike the friend's "UID". weaponSlot [77]
			// fills slot 0 only, and the array keeps two slots, the second left at 0.
			gd.ParseCharDataJSONObject(JSONObject.Parse("{\"uid\":5,\"ID\":12,\"level\":30,\"addHp\":4,\"terrainSkillID\":8,\"weaponSlot\":[77]}"), c);
			Assert.Equal(new[] { 5, 12, 30, 4, 8 }, new[] { c.UID, c.ID, c.level, c.addHp, c.terrainSkillID });
			Assert.Equal(new[] { 77, 0 }, c.weaponSlot);

			var f = new AS_FriendData();
			// isFavourite 1 becomes true, and leaderChar is parsed as a nested character.
			gd.ParseFriendDataJSONObject(JSONObject.Parse("{\"UID\":42,\"playerName\":\"Ann\",\"playerRank\":9,\"isFavourite\":1,\"leaderChar\":{\"UID\":3,\"ID\":21,\"level\":40}}"), f);
			Assert.Equal("Ann", f.playerName);
			Assert.True(f.isFavourite);
			Assert.Equal(new[] { 42, 9, 21, 40 }, new[] { f.UID, f.playerRank, f.leaderChar.ID, f.leaderChar.level });

			var g = new AS_Gift();
			gd.ParseGiftJSONObject(JSONObject.Parse("{\"giftUID\":8,\"endTime\":1700000000,\"subject\":\"Hi\",\"exTicketID\":3,\"exTicketCount\":2}"), g);
			Assert.Equal(new object[] { 8, 1700000000u, "Hi", 3, 2 }, new object[] { g.giftUID, g.endTime, g.subject, g.exTicketID, g.exTicketCount });

			var m = new AS_Mail();
			gd.ParseMailJSONObject(JSONObject.Parse("{\"mailUID\":4,\"fromPlayerName\":\"Bo\",\"content\":\"yo\"}"), m);
			Assert.Equal(new object[] { 4, "Bo", "yo" }, new object[] { m.mailUID, m.fromPlayerName, m.content });

			var p = new AS_PartyData();
			// Three entries are copied from charUID, but the array keeps its MAX_BATTLE_SLOT
			// length.
			gd.ParsePartyJSONObject(JSONObject.Parse("{\"charLeader\":1,\"friendSlot\":7,\"charUID\":[0,5,6]}"), p);
			Assert.Equal(new[] { 1, 7, 5, 6 }, new[] { p.charLeader, p.friendSlot, p.charUID[1], p.charUID[2] });
			Assert.Equal(AS_BattleDefine.MAX_BATTLE_SLOT, p.charUID.Length);

			gd.ParsePlayerJSONObject(JSONObject.Parse("{\"playerName\":\"Me\",\"playerMoney\":300,\"stamina\":12,\"maxStamina\":40}"));
			Assert.Equal(new object[] { "Me", 300, 40 }, new object[] { gd.playerData.playerName, gd.playerData.playerMoney, gd.playerData.maxStamina });
			gd.ParseSystemItem(JSONObject.Parse("{\"gachaTicket\":2,\"questTicket\":5}"));
			Assert.Equal(new[] { 2, 5 }, new[] { gd.systemItem.gachaTicket, gd.systemItem.questTicket });

			// Items 101 (3) and 102 (4) total 7, and the ex gacha ticket 9 (6) is not counted in
			// that total.
			gd.ParseItemList(JSONObject.Parse("{\"101\":3,\"102\":4}"));
			gd.ParseExGachaTicketList(JSONObject.Parse("{\"9\":6}"));
			Assert.Equal(3, gd.GetItemData(101).count);
			Assert.Equal(0, gd.GetItemData(555).count);
			Assert.Equal(7, gd.GetTotalItemCount());
			// These calls set counts rather than add to them: 101 becomes 1, so the total is 1 + 4
			// = 5, and ticket 9 becomes 2.
			gd.UpdateItemCount(101, 1);
			gd.UpdateExGachaTicketCount(9, 2);
			Assert.Equal(5, gd.GetTotalItemCount());
			Assert.Equal(2, gd.GetExGachaTicketData(9).count);

			gd.ParseTimelyInfo(JSONObject.Parse("{\"year\":2024,\"month\":5}"));
			Assert.Equal(new[] { 2024, 5 }, new[] { gd.curYear, gd.curMonth });
			// A lone "element" key selects SingleElement and stores 2 as the rate-up element.
			gd.ParseCharUpgradeRateUpInfo(JSONObject.Parse("{\"element\":2}"));
			Assert.Equal(AS_GlobalData.CharUpgradeBonusState.SingleElement, gd.charUpgradeBonus);
			Assert.Equal(2, gd.rateUpElement);
		}
	}

	[Fact]
	public void SystemFlagsComeFromTheirKeysOnly()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			// The reply also carries UID and loaded; loaded stays false, so only the flag keys are
			// read. partyTeamLimitEnabled 2 counts as on.
			gd.ParseSystemEnabledFlag(JSONObject.Parse("{\"result\":1,\"achievementEnabled\":1,\"charHeartEnabled\":0,"
				+ "\"partyTeamLimitEnabled\":2,\"openMainChapter\":6,\"marqueeTexts\":\"a||b\",\"UID\":9,\"loaded\":1}"));
			Assert.True(gd.achievementEnabled);
			Assert.False(gd.charHeartEnabled);
			Assert.True(gd.partyTeamLimitEnabled);
			Assert.Equal(6, gd.openMainChapter);
			Assert.Equal("a||b", gd.marqueeTexts);
			Assert.False(gd.loaded);
		}
	}

	[Fact]
	public void QuestsAreNewUntilEnteredAndZonesOpenAndClearWithTheirQuests()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			// Reading Instance after the destroy gives the map that the four chained quests fill:
			// 101 → 102 → 103 → 201.
			Object.DestroyImmediate(AS_QuestInfoTable.Instance.gameObject);
			var map = AS_QuestInfoTable.Instance.questMap;
			map[101] = new AS_QuestInfo { ID = 101, chapter = 1, zone = 1 };
			map[102] = new AS_QuestInfo { ID = 102, chapter = 1, zone = 1, depend = 101 };
			map[103] = new AS_QuestInfo { ID = 103, chapter = 1, zone = 2, depend = 102 };
			map[201] = new AS_QuestInfo { ID = 201, chapter = 2, zone = 1, depend = 103 };

			Assert.True(gd.CheckQuestNew(101));
			gd.AddOldQuest(101);
			Assert.False(gd.CheckQuestNew(101));
			// Zone 1 is not new: 101 has been entered, and 102 waits for 101 to clear.
			Assert.False(gd.CheckQuestZoneNew(1, 1));		// 102 is not open yet
			Assert.False(gd.QuestZoneState(1, 2));
			Assert.False(gd.QuestChapterState(2));

			// isFirstClear is true only the first time a quest is cleared, so the second call
			// resets it.
			gd.AddClearQuest(101);
			Assert.True(gd.isFirstClear);
			gd.AddClearQuest(101);
			Assert.False(gd.isFirstClear);
			Assert.True(gd.CheckQuestClear(101));
			Assert.True(gd.CheckQuestZoneNew(1, 1));		// 102 is open now
			Assert.False(gd.CheckQuestZoneClear(1, 1));

			// Clearing 102 finishes zone 1 and opens zone 2 through 103. Chapter 1 is cleared only
			// once 103 is also cleared, which opens chapter 2 through 201.
			gd.AddClearQuest(102);
			Assert.True(gd.CheckQuestZoneClear(1, 1));
			Assert.False(gd.CheckQuestChapterClear(1));
			Assert.True(gd.QuestZoneState(1, 2));
			gd.AddClearQuest(103);
			Assert.True(gd.CheckQuestChapterClear(1));
			Assert.True(gd.QuestChapterState(2));

			// Event quests come from eventList. 901 depends on quest 999, which is never cleared,
			// and 902 depends on nothing, so the zone is open.
			gd.eventList.Add(new AS_QuestInfo { ID = 901, chapter = 60, zone = 1, depend = 999 });
			gd.eventList.Add(new AS_QuestInfo { ID = 902, chapter = 60, zone = 1 });
			Assert.True(gd.QuestEventZoneState(60, 1));
			Assert.True(gd.CheckEventQuestZoneNew(60, 1));
			gd.AddClearQuest(902);
			// With 902 cleared and 901 still locked, the zone is neither cleared nor new.
			Assert.False(gd.CheckEvenrQuestZoneClear(60, 1));
			Assert.False(gd.CheckEventQuestZoneNew(60, 1));
		}
	}

	[Fact]
	public void PartySizeValidityAndTheDefaultParty()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			gd.charData.AddRange(new[] { Char(1, 3, 1), Char(2, 7, 1), Char(3, 11, 1) });
			// The default party holds only the first character (UID 1), in slot 0 of party 0, and
			// leaves party 1 empty.
			gd.SetDefaultParty();
			Assert.Equal(new[] { 1, 0, 0, 0 }, gd.partyData[0].charUID.Take(4));
			Assert.Equal(1, gd.partyData[0].charSize);
			Assert.Equal(0, gd.PartySize(1));
			gd.partyData[0].charUID[1] = 2; gd.partyData[0].charUID[2] = 3;

			// 4 = party 0's three members plus party 1's one in slot 4.
			gd.partyData[1].charUID[4] = 2;
			Assert.Equal(1, gd.PartySize(1));
			Assert.Equal(4, gd.PartyMemberCount());

			// a member sold: dropped from its parties, and its leadership goes to a member left
			gd.curParty = 1;
			// Deleting UID 2 empties slot 1 of party 0 and party 1's slot 4.
			gd.DeleteCharacter(2);
			gd.partyData[0].charLeader = 1;
			// PartyVali moves the leader off the now-empty slot 1 to slot 0 and resets curParty to
			// 0 because party 1 is empty.
			gd.PartyVali();
			Assert.Equal(new[] { 1, 0, 3 }, gd.partyData[0].charUID.Take(3));
			Assert.Equal(0, gd.partyData[0].charLeader);
			Assert.Equal(0, gd.PartySize(1));
			Assert.Equal(0, gd.curParty);		// the current party had no member left
		}
	}

	[Fact]
	public void RankUpCountsUpToThePlayersRank()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			Object.DestroyImmediate(AS_PlayerRankTable.Instance.gameObject);
			AS_PlayerRankDefine[] table = AS_PlayerRankTable.Instance.rankTable;
			// Rank r needs r × 100 total exp, so rank 4 needs 400.
			for (int rank = 0; rank < 10; rank++) table[rank].exp = rank * 100;

			gd.lastPlayerRank = 3;
			gd.lastPlayerExp = 350;
			gd.playerData.playerRank = 5;
			gd.playerData.playerExp = 520;
			// From rank 3 with 350 exp, rank 4 needs 400 − 350 = 50.
			Assert.Equal(50, gd.GetNextRankExpNeed(gd.lastPlayerExp));
			Assert.True(gd.CanRankUp());
			// Each call raises lastPlayerRank by one, 3 → 4 → 5, and the third call returns false
			// once it reaches playerRank 5.
			Assert.True(gd.RankUp());
			Assert.True(gd.RankUp());
			Assert.False(gd.RankUp());
			Assert.Equal(5, gd.lastPlayerRank);
			// At rank 5 with 520 exp, rank 6 needs 600 − 520 = 80.
			Assert.Equal(80, gd.GetNextRankExpNeed(gd.playerData.playerExp));
			gd.lastPlayerRank = AS_Define.MAX_PLAYER_RANK;
			Assert.Equal(0, gd.GetNextRankExpNeed(0));
		}
	}

	[Fact]
	public void CharactersSortNewestFirstOrByLevelAndFiltersReset()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			gd.charData.AddRange(new[] { Char(1, 5, 10), Char(3, 2, 10), Char(2, 9, 40) });
			// The default order is UID descending, newest first: 3, 2, 1.
			gd.CharSorting(AS_Define.SORT_DEFAULT);
			Assert.Equal(new[] { 3, 2, 1 }, gd.charData.Select(c => c.UID));

			gd.StoreNewCharacter(Char(4, 1, 1));
			gd.CharSorting(AS_Define.SORT_DEFAULT);
			Assert.Equal(new[] { 4, 3, 2, 1 }, gd.charData.Select(c => c.UID));

			gd.FindCharByUID(1).level = 99;		// the same characters changed: sorted again only when told so
			// By level descending this gives 1 (99), 2 (40), 3 (10), 4 (1). Sorting again by the
			// same type after UID 4 reaches 100 leaves that order, while passing true re-sorts it
			// to 4, 1, 2, 3.
			gd.CharSorting(AS_Define.SORT_LV);
			gd.FindCharByUID(4).level = 100;
			gd.CharSorting(AS_Define.SORT_LV);
			Assert.Equal(new[] { 1, 2, 3, 4 }, gd.charData.Select(c => c.UID));
			gd.CharSorting(AS_Define.SORT_LV, true);
			Assert.Equal(new[] { 4, 1, 2, 3 }, gd.charData.Select(c => c.UID));

			var list = new List<AS_CharData> { Char(7, 30, 1), Char(8, 2, 1), Char(9, 30, 1) };
			// The list overload sorts IDs ascending, so 2 comes before 30, and the tied 30s put
			// UID 9 before UID 7.
			gd.CharSorting(list, AS_Define.SORT_ID);
			Assert.Equal(new[] { 8, 9, 7 }, list.Select(c => c.UID));

			gd.charSortType = AS_Define.SORT_HP;
			gd.charFilterElement[2] = false;
			gd.charFilterRace = new bool[40];
			// The reset turns every filter back on and keeps the race array's length of 40.
			gd.ResetCharSortNFiter();
			Assert.Equal(AS_Define.SORT_DEFAULT, gd.charSortType);
			Assert.True(gd.charFilterElement.All(on => on));
			Assert.Equal(40, gd.charFilterRace.Length);
			Assert.True(gd.charFilterRace.All(on => on));
		}
	}

	[Fact]
	public void LockAndUnlockWaitInTheirListsForTheUpload()
	{
		using (new TestGame())
		{
			AS_GlobalData gd = StartGlobalData();
			// Locking 5 a second time adds no second entry to charLockDirty.
			gd.LockChar(5);
			gd.LockChar(6);
			gd.LockChar(5);
			Assert.True(gd.GetLockChar(5));
			Assert.Equal(new List<int> { 5, 6 }, gd.charLockDirty);

			// Unlocking moves 5 from the lock list waiting for upload to the unlock list.
			gd.UnLockChar(5);
			Assert.False(gd.GetLockChar(5));
			Assert.Equal(new List<int> { 6 }, gd.charLockDirty);
			Assert.Equal(new List<int> { 5 }, gd.charUnlockDirty);

			// Relocking takes 5 out of the unlock list and appends it to charLockData after 6.
			gd.LockChar(5);
			Assert.Empty(gd.charUnlockDirty);
			Assert.Equal(new List<int> { 6, 5 }, gd.charLockData);
		}
	}
}
