// Jobs W1-W5: items, weapons, smelting, explore, the alchemy hub; from home with a saved player, holding what his
// enter-game reply gave him (items, smelting ores, weapons).
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemsTests
{
	/// <summary>Home from the title through loading, whose enter-game reply (tests/replies: three and one items, 25,000 money)
	/// also has the first chapter's quests cleared (explore waits for them), the player's keys and the other keys given.</summary>
	static TestGame Home(TestGame game, string player = "", string keys = "")
	{
		game.StartReplies();
		string enterGame = System.IO.Path.Combine(game.Replies, "as_enter_game.json");
		// The enter-game reply is rewritten in place after StartReplies and before Start, so
		// loading reads the edited copy. Keys go in front of the player object and player fields
		// go just inside its brace. Each caller ends its text with a comma so the JSON stays
		// valid. The empty defaults leave only the added quests.
		System.IO.File.WriteAllText(enterGame, System.IO.File.ReadAllText(enterGame).Replace("1003,", "1003, 1101, 1102, 1103,").Replace("\"player\": {", keys + "\"player\": { " + player));
		return game.SavedPlayer(1001, "Aki").Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton");
	}

	static GameServer.Request Last(TestGame game, string name)
	{
		// Null when no request of that name was received, which is how the rule tests show that
		// nothing was sent.
		return game.Server.Received.LastOrDefault(r => r.Name == name);
	}

	[Fact]
	public void W1_AnItemIsSoldFromTheItemList()
	{
		using (var game = new TestGame(server: true))
		{
			// Set before Home so the reply is ready when the sale is sent: 25,000 plus 20 for the
			// two items sold.
			game.Reply("as_sell_item", "{\"newItemID\": 1, \"newItemCount\": 1, \"newMoney\": 25020}");
			Home(game).Do("tap AS_MainButtonBarClass ToItemList", "wait 2");
			Assert.Equal(2, TestGame.Shown(AS_ItemListClass.instance.ItemListLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform));	// the two items' boxes, in the list's content (its length is theirs)
			game.Do("tap AS_ItemButtonClass SellButtonClick", "wait 1");
			// Tapping sell picks the first box, the item with ID 1, which the player holds three
			// of.
			Assert.True(Object.FindObjectsOfType<AS_ItemButtonClass>().Single(b => b.GetItemID() == 1).transform.Find("Select").gameObject.activeSelf);	// the chosen box's mark
			game.Do("drag AS_ItemListClass CountScrollbar 0.7", "screen", "tap AS_ItemListClass SellConfirm", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Contains("SellFrame/Count: 2", game.Output);		// the count dragged to two of three, for 20
			Assert.Contains("SellFrame/Expense: 20", game.Output);
			GameServer.Request sold = Last(game, "as_sell_item");
			Assert.Equal("1", sold.Fields["itemID"]);
			Assert.Equal("2", sold.Fields["itemCount"]);
			Assert.Equal(1, AS_GlobalData.Instance.GetItemData(1).count);
			Assert.Equal(25020, AS_GlobalData.Instance.playerData.playerMoney);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void W5_TheAlchemyHubLeadsToTheItemListAndTheGiftExchange()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game).Do("tap AS_MainButtonBarClass ToAlchemy", "wait 2");
			Assert.NotNull(AS_AlchemyClass.instance);
			game.Do("tap AS_AlchemyClass AlchemyButton02", "wait 2");
			Assert.NotNull(AS_ItemListClass.instance);
			Assert.Null(AS_AlchemyClass.instance);
			game.Do("tap AS_ItemListClass BackButton", "wait 2", "tap AS_AlchemyClass AlchemyButton04", "wait 2");
			Assert.NotNull(AS_GiftExchangeClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void W3_ThreeOresAreSmeltedIntoAWeaponAndTheWeaponLimitRaised()
	{
		using (var game = new TestGame(server: true))
		{
			// Both ore counts drop to zero, matching the three ores put in: 5002 once and 5001
			// twice.
			game.Reply("as_smelt_weapon", "{\"weapon\": {\"uid\": 900, \"id\": 101, \"level\": 1}, \"updatedTicketArray\": {\"5001\": 0, \"5002\": 0}}");
			game.Reply("as_add_weapon_limit", "{\"magicStone\": 20, \"weaponLimitAdd\": 5}");
			// The keys give three ores in two kinds, 5001 twice and 5002 once, so the list has two
			// boxes.
			Home(game, "\"weaponLimitBase\": 10, \"weaponLimitMax\": 20,", "\"exGachaTicket\": {\"5001\": 2, \"5002\": 1}, ");	// and his 30 magic stones
			game.Do("tap AS_MainButtonBarClass ToWeaponMenu", "wait 2", "tap AS_WeaponMenuClass SmeltingButtonClick", "wait 2", "tap MS_SmeltingClass SlotButtonClick", "wait 1");
			MS_SmeltingClass smelting = MS_SmeltingClass.instance;
			Assert.False(MS_SmeltingItemListClass.instance.ConfirmLayer.activeSelf);	// until an ore is picked
			TestGame.OwnParts<MS_SmeltingItemButtonClass>(row => row.SlotIcon);	// each ore's icon on its own box
			Assert.Equal(2, TestGame.Shown(MS_SmeltingItemListClass.instance.ScrollAreaClass.contentContainer.transform));	// the two ores' boxes, in the list's content (its length is theirs)
			Assert.All(new[] { smelting.SlotItem[0], smelting.ItemInfo[0], smelting.IconEffectLayer, smelting.InputInfoLayer, smelting.transform.Find("ClearAllButton").gameObject }, part => Assert.False(part.activeSelf));	// an empty slot, the effect, the info, the clear button: each at its moment
			BoxCollider ok = MS_SmeltingItemListClass.instance.ConfirmLayer.transform.Find("OKButton").GetComponent<BoxCollider>();
			game.Do("tap MS_SmeltingItemButtonClass SmeltingButtonClick");
			Assert.False(ok.enabled);	// the confirm bar's OK, greyed until three ores are in
			// The second box is tapped twice because its ore, 5001, is held twice. The first tap
			// added 5002, the third ore.
			game.Do("tap MS_SmeltingItemButtonClass#2 SmeltingButtonClick", "tap MS_SmeltingItemButtonClass#2 SmeltingButtonClick");
			Assert.True(ok.enabled);
			game.Do("tap MS_SmeltingItemListClass OkButtonClick", "wait 1", "tap MS_SmeltingClass InputInfoButtonClick", "screen", "tap MS_SmeltingClass InputInfoCloseButtonClick");
			Assert.Contains("SmeltingLayer(Clone)/InfoLayer/SmeltingInfo: Top grade: 3", game.Output);	// the info panel's texts, in the panel
			Assert.True(smelting.SlotItem[2].activeSelf && smelting.ItemInfo[2].activeSelf && smelting.transform.Find("ClearAllButton").gameObject.activeSelf);	// three ores in: three boxes, not the other two, and the clear button
			Assert.False(smelting.SlotItem[3].activeSelf || smelting.ItemInfo[4].activeSelf);
			game.Do("tap MS_SmeltingClass SmeltWeaponButtonClick", "wait 3");
			Assert.Contains("InputInfo: Smelting grade: 3\\n\\nSteel Blade: 20%\\nBronze Sword: 60%", game.Output);	// the three ores' grade and each weapon's chance: 80% in all
			// Spaces are stripped so only the ores and their order are compared, and that order is
			// the order of the taps.
			Assert.Equal("[5002,5001,5001]", Last(game, "as_smelt_weapon").Fields["input"].Replace(" ", ""));
			Assert.Equal(101, AS_GlobalData.Instance.GetWeaponData(900).ID);		// the new weapon, shown in its info
			Assert.True(MS_WeaponInfoClass.instance != null);
			Assert.Equal(0, AS_GlobalData.Instance.GetExGachaTicketData(5001).count);

			game.Do("tap MS_WeaponInfoClass OnBackButtonClick", "wait 2", "tap MS_SmeltingClass WeaponLimitButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.NotNull(Last(game, "as_add_weapon_limit"));
			// The base of 10 plus the reply's 5 added, within the maximum of 20.
			Assert.Equal(15, AS_GlobalData.Instance.playerData.weaponLimit);
			game.Do("tap AS_BackBarClass BackButtonClick", "wait 2", "tap AS_WeaponMenuClass WeaponButtonClick", "wait 2");	// back to the weapon menu, then its list
			Assert.Contains("WeaponListLayer(Clone)/ScrollableArea/contentContainer/900/Level: 1", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void W3_ASmeltTriedAgainSendsTheSameOres()
	{
		using (var game = new TestGame(server: true))
		{
			// The first smelt fails to parse, so the connecting message offers to try again.
			game.Reply("as_smelt_weapon", "{\"serverParseError\": 1}");
			Home(game, "\"weaponLimitBase\": 10, \"weaponLimitMax\": 20,", "\"exGachaTicket\": {\"5001\": 2, \"5002\": 1}, ");
			game.Do("tap AS_MainButtonBarClass ToSmelting", "wait 2", "tap MS_SmeltingClass SlotButtonClick", "wait 1", "tap MS_SmeltingItemButtonClass SmeltingButtonClick",
				"tap MS_SmeltingItemButtonClass#2 SmeltingButtonClick", "tap MS_SmeltingItemButtonClass#2 SmeltingButtonClick", "tap MS_SmeltingItemListClass OkButtonClick", "wait 1",
				"tap MS_SmeltingClass SmeltWeaponButtonClick", "wait 1");
			// The good reply is swapped in only after the failure, so the retry is the request
			// that succeeds.
			game.Reply("as_smelt_weapon", "{\"weapon\": {\"uid\": 900, \"id\": 101, \"level\": 1}, \"updatedTicketArray\": {\"5001\": 0, \"5002\": 0}}");
			game.Do("tap AS_ConnectingMsgClass TryAgainButtonClick", "wait 3");
			// Both the failed request and its retry must carry the same three ores in the same
			// order.
			Assert.Equal(new[] { "[5002,5001,5001]", "[5002,5001,5001]" }, game.Server.Received.Where(r => r.Name == "as_smelt_weapon").Select(r => r.Fields["input"].Replace(" ", "")));
			Assert.Equal(101, AS_GlobalData.Instance.GetWeaponData(900).ID);
		}
	}

	/// <summary>Home, whose enter-game reply turns weapons on with a weapon limit of 12, smelting level 5 and two upgrade items,
	/// and whose as_get_all_weapon gives two weapons; the weapon list open on the first.</summary>
	static TestGame Armed(TestGame game)
	{
		// Weapon 71 is the one with a stat and is the first box. Weapon 72 has none and stays in
		// the list throughout.
		game.Reply("as_get_all_weapon", "{\"weapon\": {\"71\": {\"id\": 101, \"uid\": 71, \"level\": 1, \"stat\": [{\"id\": 1, \"rate\": 50}]}, \"72\": {\"id\": 102, \"uid\": 72, \"level\": 1}}}");
		// The limit of 12 is the one the list's count shows later. Items 1 and 2 are the upgrade
		// items, held two and one.
		Home(game, "\"weaponLimitBase\": 12, \"smeltingLevel\": 5,", "\"charWeaponEnabled\": 1, \"exGachaTicket\": {\"1\": 2, \"2\": 1}, ");
		// The first weapon's info opens, then the next level is chosen, so a price and an item are
		// shown.
		return game.Do("tap AS_MainButtonBarClass ToWeaponMenu", "wait 2", "tap AS_WeaponMenuClass WeaponButtonClick", "wait 2",
			"tap MS_WeaponButtonClass SelectButtonClick", "wait 1", "tap MS_WeaponInfoClass NextLevelButtonClick");
	}

	[Fact]
	public void W2_AWeaponIsLevelledUpThenSold()
	{
		using (var game = new TestGame(server: true))
		{
			// 25,000 less the 200 for level 2, with one of the two item 1s used.
			game.Reply("as_weapon_level_up", "{\"weaponLevel\": 2, \"newMoney\": 24800, \"updatedTicketArray\": {\"1\": 1}}");
			game.Reply("as_weapon_sell", "{\"newMoney\": 24900}");
			Armed(game);
			string screen = EngineConsole.Screen();
			Assert.Contains("WeaponListLayer(Clone)/ScrollableArea/contentContainer/72/Level: 1", screen);
			Assert.Equal(2, TestGame.Shown(TestGame.Find<MS_WeaponListClass>().ScrollableArea.contentContainer.transform));	// the two weapons' boxes, in the list's content (its length is theirs)
			Assert.All(Object.FindObjectsOfType<MS_WeaponButtonClass>(), box => Assert.False(box.CharIcon.gameObject.activeInHierarchy, EngineConsole.PathOf(box.transform)));	// neither is worn: no wearer's icon on the list's boxes nor the info's
			Assert.Contains("WeaponInfoLayer(Clone)/scrollArea/contentContainer/DummyText: \\nLevel: 2\\n\\nATK +36\\n", screen);	// the next level's, in the screen's texts: its ATK (20-40, half way) raised by 10% a level; in the info's scroll content (its length is the text's)
			Assert.Contains("WeaponInfoLayer(Clone)/WeaponName: Bronze Sword", screen);
			// The third argument is the precision in decimal places. The length is 0.1 plus 0.04
			// for each line of the text.
			Assert.Equal(0.1f + 0.04f * StringCommand.GetLine(MS_WeaponInfoClass.instance.DummyText.text), MS_WeaponInfoClass.instance.scrollArea.ContentLength, 3);	// each of its lines lengthens its scroll content
			Assert.Equal("200", MS_WeaponInfoClass.instance.UpgradePrice.text);		// level 1 to 2: 200 and an item
			game.Do("tap MS_WeaponInfoClass UpgreadeButtonClick", "wait 2");
			GameServer.Request up = Last(game, "as_weapon_level_up");
			Assert.Equal(new[] { "71", "2" }, new[] { up.Fields["weapon"], up.Fields["level"] });
			Assert.Equal(2, AS_GlobalData.Instance.GetWeaponData(71).level);
			Assert.False(MS_WeaponInfoClass.instance.UpgradePrice.gameObject.activeInHierarchy || MS_WeaponInfoClass.instance.UpgradeItemName.gameObject.activeInHierarchy);	// the level reached: no price or item until a next is chosen
			Assert.Equal(1, AS_GlobalData.Instance.GetExGachaTicketData(1).count);
			// 24,800 less 400 for level 3, with the single item 2 used.
			game.Reply("as_weapon_level_up", "{\"weaponLevel\": 3, \"newMoney\": 24400, \"updatedTicketArray\": {\"2\": 0}}");
			game.Do("tap MS_WeaponInfoClass NextLevelButtonClick", "tap MS_WeaponInfoClass UpgreadeButtonClick", "wait 2");
			Assert.True(MS_WeaponInfoClass.instance.LevelFull.activeInHierarchy && !MS_WeaponInfoClass.instance.UpgradeButton.activeInHierarchy);	// the top level: full, no level-up button (nor its price and item)
			game.Do("tap MS_WeaponInfoClass SellButtonClick", "screen", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Contains("MessageDialog(Clone)/Text: Sell this weapon?", game.Output);
			Assert.Equal("71", Last(game, "as_weapon_sell").Fields["weapon"]);
			// Only the unsold weapon is left in the global data.
			Assert.Equal(new[] { 72 }, AS_GlobalData.Instance.weaponData.Select(w => w.UID));
			Assert.Equal(24900, AS_GlobalData.Instance.playerData.playerMoney);
			string list = EngineConsole.Screen();
			Assert.DoesNotContain("WeaponListLayer(Clone)/ScrollableArea/contentContainer/71/", list);		// the sold weapon has left the open list
			Assert.Contains("WeaponListLayer(Clone)/TextCount: 1 / 12", list);	// the limit the smelting screen shows: 12 and none added
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void W4_AnExploreMapIsOpenedCollectedAndClosed()
	{
		using (var game = new TestGame(server: true))
		{
			// Before any open, only map 2 is known, and it already has leader 501 in its zone.
			game.Reply("as_explore2_list_get", "{\"explore\": [{\"map\": 2, \"zone\": {\"leader\": {\"UID\": 501, \"ID\": 1}}}], \"exploreCount\": 1}");
			// The open returns map 1 with no zones and raises the count to 2.
			game.Reply("as_explore2_open", "{\"exploreData\": {\"map\": 1, \"zone\": {}}, \"exploreCount\": 2}");
			game.Reply("as_explore2_collect", "{\"moneyAdded\": 300, \"newMoney\": 25300}");
			game.Reply("as_explore2_close", "{\"mapDeleted\": 1, \"exploreCount\": 1}");
			Home(game).Do("tap AS_MainButtonBarClass ExploreButtonClick", "wait 3");
			Assert.Equal(new[] { 2 }, AS_GlobalData.Instance.exploreMap.Keys);
			Assert.Contains("Explore2Layer(Clone)/ScrollableArea/contentContainer/2/Name: Map 2", EngineConsole.Screen());	// the screen's texts, the rows in the map list's content (its length is theirs)
			Assert.Contains("Explore2Layer(Clone)/ScrollableArea/contentContainer/2/State: Open", EngineConsole.Screen());
			game.Do("tap MS_Explore2Class MapButtonClick 1", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Equal("1", Last(game, "as_explore2_open").Fields["map"]);
			// Sorted so the check does not depend on the dictionary's key order.
			Assert.Equal(new[] { 1, 2 }, AS_GlobalData.Instance.exploreMap.Keys.OrderBy(k => k));
			game.Do("tap MS_Explore2Class CollectButtonClick", "wait 2");
			Assert.Equal("1", Last(game, "as_explore2_collect").Fields["map"]);
			Assert.Equal(25300, AS_GlobalData.Instance.playerData.playerMoney);
			game.Do("tap AS_MessageDialogClass OKButtonClick", "tap MS_Explore2Class CloseMapButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Equal("1", Last(game, "as_explore2_close").Fields["map"]);
			Assert.Equal(new[] { 2 }, AS_GlobalData.Instance.exploreMap.Keys);
			game.Do("tap MS_Explore2Class MapButtonClick 2", "screen", "tap AS_BackBarClass BackButtonClick", "wait 1");	// its zones, then back to the map list
			// Output holds the screen captured while map 2's zones were shown. Screen() is taken
			// after going back, so the zone name is gone.
			Assert.Contains("/Name: Leader zone 1", game.Output);
			Assert.DoesNotContain("/Name: Leader zone 1", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>
	/// Map 2 with an empty zone set: no leader yet, so only the leader zone can be entered.
	/// </summary>
	const string OpenMap2 = "{\"explore\": [{\"map\": 2, \"zone\": {}}], \"exploreCount\": 1}";

	[Fact]
	public void W4_ACharacterIsSetAsAnExploreZonesLeader()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_explore2_list_get", OpenMap2);
			game.Reply("as_explore2_set_zone_char", "{\"exploreData\": {\"map\": 2, \"zone\": {\"leader\": {\"UID\": 501, \"ID\": 1}}}, \"exploreCharUIDList\": [501]}");
			Home(game).Do("tap AS_MainButtonBarClass ExploreButtonClick", "wait 3", "tap MS_Explore2Class MapButtonClick 2", "tap MS_Explore2Class ZoneButtonClick 1", "wait 1",
				"tap MS_Explore2DetailClass SetLeaderButtonClick", "wait 1");
			Assert.Contains("Explore2CharListLayer(Clone)/ScrollAreaClass/contentContainer/501/", EngineConsole.Screen());	// the boxes in the list's content (its length is theirs)
			Assert.True(MS_Explore2DetailClass.instance.DummyLeader.activeInHierarchy && MS_Explore2DetailClass.instance.DummyLeader.transform.parent == MS_Explore2DetailClass.instance.ScrollableArea.contentContainer.transform);	// the zone's leader section, in the detail's content (its length is its sections')
			game.Do("tap AS_CharacterBoxButtonClass#7 ButtonClick", "wait 2");	// his box in the list (after the map and zone slots, 503 and 502)
			var set = Last(game, "as_explore2_set_zone_char");
			// Zone 1 is the leader zone that was tapped, and 501 is the character chosen.
			Assert.Equal(new[] { "2", "1", "2", "501" }, new[] { "map", "zone", "type", "charUID" }.Select(f => set.Fields[f]));
			Assert.Equal(501, AS_GlobalData.Instance.exploreMap[2].leaderChar.UID);
			// Called directly rather than by a tap, since several boxes of the same class are on
			// screen.
			MS_Explore2DetailClass.instance.GetComponentsInChildren<AS_CharacterBoxButtonClass>().Single(b => b.charUID == 501).ButtonClick();	// the zone's leader box shows his status page
			Assert.NotNull(AS_CharStatusClass.instance);
			game.Do("wait 2", "tap AS_CharStatusClass BackButton", "wait 1");
			game.Do("tap MS_Explore2DetailClass SetLeaderButtonClick", "wait 1");	// the list opened again: the zone's leader marked as the one chosen
			Assert.Contains("Explore2CharListLayer(Clone)/ScrollAreaClass/contentContainer/501/ButtonGraphic/Info_Select(Clone)/Count: 1", EngineConsole.Screen());
			game.Do("tap AS_BackBarClass BackButtonClick", "wait 1");	// left by the back bar: the zone, back to the map's zones
			MS_Explore2Class.instance.GetComponentsInChildren<AS_CharacterBoxButtonClass>().Single(b => b.charUID == 501).ButtonClick();	// the leader zone row's box: no list holds it there
			game.Do("tap AS_BackBarClass BackButtonClick", "wait 1", "tap AS_BackBarClass BackButtonClick", "wait 2");	// the map, the screen
			Assert.Null(MS_Explore2Class.instance);
			Assert.DoesNotContain("Explore2CharListLayer", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// ---- rules ----

	[Fact]
	public void W3_NothingIsSmeltedWithoutThreeOresOrWithTheWeaponListFull()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game);
			// Three of one ore are added so that a full three can be put in.
			AS_GlobalData.Instance.exGachaTicket.Add(new AS_ItemData(5001, 3));
			// Set after loading so it overrides whatever the reply gave.
			AS_GlobalData.Instance.playerData.weaponLimitBase = 0;	// full: no room for a new weapon
			// The first smelt tap comes before any ore is in, and it must send nothing either.
			game.Do("tap AS_MainButtonBarClass ToSmelting", "wait 2", "tap MS_SmeltingClass SmeltWeaponButtonClick", "tap MS_SmeltingClass SlotButtonClick", "wait 1",
				"tap MS_SmeltingItemButtonClass SmeltingButtonClick", "tap MS_SmeltingItemButtonClass SmeltingButtonClick", "tap MS_SmeltingItemListClass OkButtonClick", "wait 1",
				"tap MS_SmeltingClass SmeltWeaponButtonClick", "wait 1");
			Assert.Null(Last(game, "as_smelt_weapon"));		// two ores
			// One more ore makes three, so only the full weapon list can stop the smelt now.
			game.Do("tap MS_SmeltingClass SlotButtonClick", "wait 1", "tap MS_SmeltingItemButtonClass SmeltingButtonClick", "tap MS_SmeltingItemListClass OkButtonClick", "wait 1",
				"tap MS_SmeltingClass SmeltWeaponButtonClick", "wait 1");
			Assert.Null(Last(game, "as_smelt_weapon"));		// three, but the weapon list is full
		}
	}

	[Fact]
	public void W4_AMemberZoneTakesNoCharacterBeforeTheLeaderZone()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_explore2_list_get", OpenMap2);
			Home(game).Do("tap AS_MainButtonBarClass ExploreButtonClick", "wait 3", "tap MS_Explore2Class MapButtonClick 2", "tap MS_Explore2Class ZoneButtonClick 2", "wait 1");
			// Tapping the member zone opens no detail while the leader zone has no character.
			Assert.True(MS_Explore2DetailClass.instance == null);
			game.Do("tap MS_Explore2Class ZoneButtonClick 1", "wait 1");
			Assert.True(MS_Explore2DetailClass.instance != null);
		}
	}

	[Fact]
	public void W2_ALevelUpThePlayerCannotPayForIsNotOffered()
	{
		using (var game = new TestGame(server: true))
		{
			Armed(game);
			Assert.True(MS_WeaponInfoClass.instance.UpgradeButton.GetComponent<BoxCollider>().enabled);
			// Set after the price is shown. Going back a level and forward again redraws the price
			// against the new money.
			AS_GlobalData.Instance.playerData.playerMoney = 150;	// the level costs 200
			game.Do("tap MS_WeaponInfoClass BackLevelButtonClick", "tap MS_WeaponInfoClass NextLevelButtonClick");
			Assert.False(MS_WeaponInfoClass.instance.UpgradeButton.GetComponent<BoxCollider>().enabled);
			Assert.Equal(Color.red, MS_WeaponInfoClass.instance.UpgradePrice.color);
		}
	}

	[Fact]
	public void W1_NoMoreItemsAreSoldThanThePlayerHolds()
	{
		using (var game = new TestGame(server: true))
		{
			// Dragging to the scrollbar's end asks for the most it allows.
			Home(game).Do("tap AS_MainButtonBarClass ToItemList", "wait 2", "tap AS_ItemButtonClass SellButtonClick", "wait 1",
				"drag AS_ItemListClass CountScrollbar 1", "tap AS_ItemListClass SellConfirm", "tap AS_MessageDialogClass OKButtonClick", "wait 2");		// the count dragged to its end
			Assert.Equal("3", Last(game, "as_sell_item").Fields["itemCount"]);		// all three potions, no more
		}
	}
}
