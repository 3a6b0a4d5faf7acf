using System;
using System.Collections.Generic;

// AS_GlobalData: lookups and rules on the player's data (characters, sorting, locks, items, parties, quests, rank).
public partial class AS_GlobalData
{
	#region characters
	public AS_CharData FindCharByUID(int UID)
	{
		return charData.Find(c => c.UID == UID);
	}

	/// <summary>The first owned character of that kind, or null.</summary>
	public AS_CharData FindCharByID(int ID)
	{
		return charData.Find(c => c.ID == ID);
	}

	/// <summary>The owned characters whose kind is in the sync group.</summary>
	public List<AS_CharData> FindCharAllBySynGroup(int syncGroup)
	{
		return charData.FindAll(c =>
		{
			AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(c.ID);
			return def != null && def.syncGroup == syncGroup;
		});
	}

	public void StoreNewCharacter(AS_CharData data)
	{
		charData.Add(data);
		// -1 never equals a count, so the next CharSorting(int, bool) sorts again even if a delete
		// brought the count back.
		charSortedCount = -1;	// a character came: sorted again
	}

	/// <summary>The owned character with the same UID takes the new values.</summary>
	public void UpdateCharacter(AS_CharData data)
	{
		AS_CharData old = FindCharByUID(data.UID);
		// An unknown UID is ignored, and the character is not added.
		if (old != null) old.Assign(data);
	}

	public void DeleteCharacter(int UID)
	{
		charData.RemoveAll(c => c.UID == UID);
	}

	public void DeleteAllCharacter()
	{
		charData.Clear();
	}

	public void AddCharGain(int ID)
	{
		// Only the key counts, so adding a kind again changes nothing.
		charGain[ID] = true;
	}

	/// <summary>The kind of character was ever owned.</summary>
	public bool FindCharGain(int ID)
	{
		return charGain.ContainsKey(ID);
	}

	public int CharGainTotal()
	{
		return charGain.Count;
	}

	public bool GetLockChar(int UID)
	{
		return charLockData.Contains(UID);
	}

	/// <summary>Locks the character; the change waits in charLockDirty for the upload.</summary>
	public void LockChar(int UID)
	{
		// The lock and unlock dirty lists never hold the same UID, so only the last change waits.
		// Locking then unlocking leaves the UID in charUnlockDirty only.
		if (!charLockData.Contains(UID)) charLockData.Add(UID);
		charUnlockDirty.Remove(UID);
		if (!charLockDirty.Contains(UID)) charLockDirty.Add(UID);
	}

	/// <summary>Unlocks the character; the change waits in charUnlockDirty for the upload.</summary>
	public void UnLockChar(int UID)
	{
		charLockData.Remove(UID);
		charLockDirty.Remove(UID);
		if (!charUnlockDirty.Contains(UID)) charUnlockDirty.Add(UID);
	}

	public void AddHimts(int type)
	{
		if (!himts.Contains(type)) himts.Add(type);
		// The flag is set even when the hint was already on, so the menu bar redraws.
		isDirtyUIHimts = true;
	}

	public void ClearHimts(int type)
	{
		himts.Remove(type);
		isDirtyUIHimts = true;
	}

	public bool FindHimts(int type)
	{
		return himts.Contains(type);
	}

	public void AddExploreCharUID(int UID)
	{
		// Keyed by UID, so adding a UID twice keeps one entry.
		exploreCharUID[UID] = UID;
	}

	public MS_WeaponData GetWeaponData(int UID)
	{
		return weaponData.Find(w => w.UID == UID);
	}
	#endregion

	#region sorting and filters
	private int charSortedType = -1;	// how charData was last sorted, and how many it held
	private int charSortedCount = -1;

	/// <summary>Sorts charData (kept when already sorted so and no character came or went, unless the characters changed).</summary>
	public void CharSorting(int sortType, bool charChanged = false)
	{
		// The count check catches characters coming and going. A changed level or stat needs
		// charChanged set to true.
		if (!charChanged && sortType == charSortedType && charData.Count == charSortedCount) return;
		CharSorting(charData, sortType);
		charSortedType = sortType;
		charSortedCount = charData.Count;
	}

	/// <summary>
	/// Sorts the list: SORT_DEFAULT newest first (UID), SORT_ID by kind; level, rare, cost and the stats highest first;
	/// element, type and race in their order. Ties by kind, then newest first.
	/// </summary>
	public void CharSorting(List<AS_CharData> list, int sortType)
	{
		// When all UIDs differ, the last tie-break makes the order total, so List.Sort's
		// instability can't swap characters between sorts.
		List<AS_CharData> sorted = new List<AS_CharData>(list);
		sorted.Sort((a, b) =>
		{
			// Comparing b to a puts the higher key first.
			int r = SortKey(b, sortType).CompareTo(SortKey(a, sortType));
			// SORT_DEFAULT skips the kind tie-break, as its key already is the UID.
			if (r == 0 && sortType != AS_Define.SORT_DEFAULT) r = a.ID.CompareTo(b.ID);
			return r != 0 ? r : b.UID.CompareTo(a.UID);
		});
		list.Clear();
		list.AddRange(sorted);
	}

	// the value the sort orders by, highest first (the ascending orders are negated)
	static int SortKey(AS_CharData c, int sortType)
	{
		if (sortType == AS_Define.SORT_DEFAULT) return c.UID;
		if (sortType == AS_Define.SORT_LV) return c.level;
		// IDs 3 and 7 give -3 and -7. -3 is higher, so kind 3 comes first.
		if (sortType == AS_Define.SORT_ID) return -c.ID;
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(c.ID);
		// A kind missing from the table sorts as 0.
		if (def == null) return 0;
		if (sortType == AS_Define.SORT_RARE) return def.rare;
		if (sortType == AS_Define.SORT_COST) return def.cost;
		if (sortType == AS_Define.SORT_ELE) return -(int)def.element1;
		if (sortType == AS_Define.SORT_TYPE) return -(int)def.type1;
		if (sortType == AS_Define.SORT_RACE) return -def.race;
		// The stat table is indexed by level, so the level must lie within it.
		AS_LevelStat stat = AS_LevelTable.Instance.GetLevelTable(c.ID).stat[c.level];
		if (sortType == AS_Define.SORT_HP) return stat.HP;
		if (sortType == AS_Define.SORT_ATK) return stat.ATK;
		if (sortType == AS_Define.SORT_DEF) return stat.DEF;
		if (sortType == AS_Define.SORT_HEL) return stat.HEL;
		return 0;
	}

	/// <summary>Sort by default (the list sorted so), every element, type and race shown.</summary>
	public void ResetCharSortNFiter()
	{
		charSortType = AS_Define.SORT_DEFAULT;
		CharSorting(charSortType);
		// The filters keep their lengths, with every entry turned on.
		charFilterElement = NewFilter(charFilterElement.Length);
		charFilterType = NewFilter(charFilterType.Length);
		charFilterRace = NewFilter(charFilterRace.Length);
	}

	static bool[] NewFilter(int length)
	{
		bool[] filter = new bool[length];
		for (int i = 0; i < length; i++) filter[i] = true;
		return filter;
	}
	#endregion

	#region items, tickets, gifts, mail, friends
	/// <summary>The item's count (0 when the player has none).</summary>
	public AS_ItemData GetItemData(int itemID)
	{
		int i = itemData.FindIndex(d => d.itemID == itemID);
		// The zero-count item returned here is not added to the list.
		return i >= 0 ? itemData[i] : new AS_ItemData(itemID, 0);
	}

	/// <summary>The item's new count.</summary>
	public void UpdateItemCount(int itemID, int count)
	{
		SetCount(itemData, itemID, count);
	}

	/// <summary>How many items the player holds in all.</summary>
	public int GetTotalItemCount()
	{
		int total = 0;
		foreach (AS_ItemData d in itemData) total += d.count;
		return total;
	}

	public AS_ItemData GetExGachaTicketData(int ticketID)
	{
		int i = exGachaTicket.FindIndex(d => d.itemID == ticketID);
		return i >= 0 ? exGachaTicket[i] : new AS_ItemData(ticketID, 0);
	}

	public void UpdateExGachaTicketCount(int ticketID, int count)
	{
		SetCount(exGachaTicket, ticketID, count);
	}

	static void SetCount(List<AS_ItemData> list, int id, int count)
	{
		int i = list.FindIndex(d => d.itemID == id);
		// An item set to 0 stays in the list with a count of 0.
		if (i >= 0) list[i] = new AS_ItemData(id, count);
		else list.Add(new AS_ItemData(id, count));
	}

	public void DeleteGift(int giftUID)
	{
		giftList.RemoveAll(g => g.giftUID == giftUID);
	}

	public void DeleteMail(int mailUID)
	{
		mailList.RemoveAll(m => m.mailUID == mailUID);
	}

	public bool CheckFriend(int UID)
	{
		return friendData.Exists(f => f.UID == UID);
	}

	public void DeleteFriend(int UID)
	{
		friendData.RemoveAll(f => f.UID == UID);
		// The UID also leaves the favourites, so they only hold friends still listed.
		favFriendIdList.Remove(UID);
	}

	/// <summary>Purchases whose magic stones were not received yet.</summary>
	public int TotalUnreceivedPurchase()
	{
		return purchaseLogList.FindAll(p => p.received == 0).Count;
	}
	#endregion

	#region parties
	/// <summary>The party's members (its charSize is counted again).</summary>
	public int PartySize(int party)
	{
		AS_PartyData data = partyData[party];
		// charSize is recounted from charUID on each call, where 0 is an empty slot, so it is
		// right after any slot change.
		data.charSize = 0;
		foreach (int UID in data.charUID)
			if (UID != 0) data.charSize++;
		return data.charSize;
	}

	/// <summary>The members of all parties.</summary>
	public int PartyMemberCount()
	{
		int count = 0;
		// This also recounts every party's charSize.
		for (int i = 0; i < partyData.Count; i++) count += PartySize(i);
		return count;
	}

	/// <summary>Drops the members the player no longer owns, moves a lost leader to a member, then checks the current party.</summary>
	public void PartyVali()
	{
		foreach (AS_PartyData party in partyData)
		{
			for (int i = 0; i < party.charUID.Length; i++)
				if (party.charUID[i] != 0 && FindCharByUID(party.charUID[i]) == null) party.charUID[i] = 0;
			// FindIndex gives -1 for an empty party, which Max turns into 0. Slots {0, 12, 0, 40}
			// with a lost leader move the leader to slot 1.
			if (party.charUID[party.charLeader] == 0)
				party.charLeader = Math.Max(0, Array.FindIndex(party.charUID, UID => UID != 0));
		}
		PartyValiTeam();
	}

	/// <summary>The current party is one with members (the first one when it has none).</summary>
	public void PartyValiTeam()
	{
		// A curParty that is out of range or empty moves to the first party with members, or to 0
		// when all are empty.
		if (curParty < partyData.Count && PartySize(curParty) > 0) return;
		curParty = 0;
		for (int i = 0; i < partyData.Count; i++)
			if (PartySize(i) > 0) { curParty = i; return; }
	}

	/// <summary>The parties of a new player: the first holds his first character (the starter), its leader; the others
	/// are free to be the home tutorial's evolve materials, which a party member can't be.</summary>
	public void SetDefaultParty()
	{
		foreach (AS_PartyData party in partyData) party.Reset();
		AS_PartyData first = partyData[0];
		// With no characters, the first party stays empty.
		if (charData.Count > 0) first.charUID[0] = charData[0].UID;
		first.charLeader = 0;
		PartySize(0);
		curParty = 0;
	}
	#endregion

	#region quests
	public bool CheckQuestClear(int questID)
	{
		return questClearData.ContainsKey(questID);
	}

	/// <summary>The quest was never entered.</summary>
	public bool CheckQuestNew(int questID)
	{
		return !questNewData.Contains(questID);
	}

	/// <summary>The quest is cleared (isFirstClear: for the first time).</summary>
	public void AddClearQuest(int questID)
	{
		// The key is tested before it is added, so clearing the same quest again gives false.
		isFirstClear = !questClearData.ContainsKey(questID);
		questClearData[questID] = questID;
	}

	/// <summary>The quest was entered: no longer new, and its battle has cleared nothing yet (isFirstClear).</summary>
	public void AddOldQuest(int questID)
	{
		if (!questNewData.Contains(questID)) questNewData.Add(questID);
		isFirstClear = false;
	}

	// the main quests of a chapter (and zone; zone 0: all zones)
	List<AS_QuestInfo> MainQuests(int chapter, int zone)
	{
		List<AS_QuestInfo> list = new List<AS_QuestInfo>();
		foreach (AS_QuestInfo q in AS_QuestInfoTable.Instance.questMap.Values)
			if (q.chapter == chapter && (zone == 0 || q.zone == zone)) list.Add(q);
		return list;
	}

	List<AS_QuestInfo> EventQuests(int chapter, int zone)
	{
		return eventList.FindAll(q => q.chapter == chapter && q.zone == zone);
	}

	// a quest is open when it depends on none or on a cleared one
	bool IsOpen(AS_QuestInfo q) { return q.depend == 0 || CheckQuestClear(q.depend); }
	bool IsNew(AS_QuestInfo q) { return IsOpen(q) && !CheckQuestClear(q.ID) && CheckQuestNew(q.ID); }
	/// <summary>
	/// An empty list is never all clear, so a chapter or zone without quests never counts as
	/// cleared.
	/// </summary>
	bool AllClear(List<AS_QuestInfo> quests) { return quests.Count > 0 && quests.TrueForAll(q => CheckQuestClear(q.ID)); }

	/// <summary>Every quest of the chapter is cleared.</summary>
	public bool CheckQuestChapterClear(int chapter) { return AllClear(MainQuests(chapter, 0)); }
	/// <summary>Every quest of the zone is cleared.</summary>
	public bool CheckQuestZoneClear(int chapter, int zone) { return AllClear(MainQuests(chapter, zone)); }
	/// <summary>The zone has an open quest never entered nor cleared.</summary>
	public bool CheckQuestZoneNew(int chapter, int zone) { return MainQuests(chapter, zone).Exists(IsNew); }
	public bool CheckEvenrQuestZoneClear(int chapter, int zone) { return AllClear(EventQuests(chapter, zone)); }
	public bool CheckEventQuestZoneNew(int chapter, int zone) { return EventQuests(chapter, zone).Exists(IsNew); }
	/// <summary>The chapter has an open quest.</summary>
	public bool QuestChapterState(int chapter) { return MainQuests(chapter, 0).Exists(IsOpen); }
	/// <summary>The zone has an open quest.</summary>
	public bool QuestZoneState(int chapter, int zone) { return MainQuests(chapter, zone).Exists(IsOpen); }
	public bool QuestEventZoneState(int chapter, int zone) { return EventQuests(chapter, zone).Exists(IsOpen); }
	#endregion

	#region rank and battle counters
	/// <summary>The exp still needed from exp to the rank after lastPlayerRank (0 at the top rank).</summary>
	public int GetNextRankExpNeed(int exp)
	{
		if (lastPlayerRank >= AS_Define.MAX_PLAYER_RANK) return 0;
		// The table is indexed by rank. Needing 500 with exp 320 gives 180, and an exp past the
		// next rank gives a negative number.
		return AS_PlayerRankTable.Instance.rankTable[lastPlayerRank + 1].exp - exp;
	}

	/// <summary>The rank shown (lastPlayerRank) is below the player's rank.</summary>
	public bool CanRankUp()
	{
		return lastPlayerRank < playerData.playerRank;
	}

	/// <summary>The rank shown goes up one if it can.</summary>
	public bool RankUp()
	{
		if (!CanRankUp()) return false;
		// The shown rank rises one step per call: with shown rank 4 and rank 6, two calls give
		// true and the third gives false.
		lastPlayerRank++;
		return true;
	}

	public void NextPlayerExpDisplayStyle()
	{
		playerExpDispStyle = AS_Define.NextExpDisplayStyle(playerExpDispStyle);
	}

	public void NextCharExpDisplayStyle()
	{
		charExpDispStyle = AS_Define.NextExpDisplayStyle(charExpDispStyle);
	}

	// the battle's debug counters the server checks: full HP, enemies killed, boss turns
	public void UpdateDC1() { dc1++; }
	public void UpdateDC2() { dc2++; }
	public void UpdateDC3() { dc3++; }
	#endregion
}
