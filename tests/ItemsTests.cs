// Jobs W1-W5: items, weapons, smelting, explore, the alchemy hub; from home with a saved player, holding what his
// enter-game reply gave him (items, smelting ores, weapons).
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemsTests
{
	static TestGame Home(TestGame game)
	{
		game.SavedPlayer(1001, "Aki").Start("AS_HomeScene", "wait 2");
		AS_GlobalData.Instance.itemData.Add(new AS_ItemData(1, 3));
		AS_GlobalData.Instance.itemData.Add(new AS_ItemData(2, 1));
		AS_GlobalData.Instance.playerData.playerMoney = 25000;
		return game;
	}

	static GameServer.Request Last(TestGame game, string name)
	{
		return game.Server.Received.LastOrDefault(r => r.Name == name);
	}

	[Fact]
	public void W1_AnItemIsSoldFromTheItemList()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_sell_item", "{\"newItemID\": 1, \"newItemCount\": 2, \"newMoney\": 25010}");
			Home(game).Do("tap AS_MainButtonBarClass ToItemList", "wait 2", "tap AS_ItemButtonClass SellButtonClick", "wait 1",
				"tap AS_ItemListClass SellConfirm", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			GameServer.Request sold = Last(game, "as_sell_item");
			Assert.Equal("1", sold.Fields["itemID"]);
			Assert.Equal("1", sold.Fields["itemCount"]);
			Assert.Equal(2, AS_GlobalData.Instance.GetItemData(1).count);
			Assert.Equal(25010, AS_GlobalData.Instance.playerData.playerMoney);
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
	public void W3_ThreeOresAreSmeltedIntoAWeapon()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_smelt_weapon", "{\"weapon\": {\"UID\": 900, \"ID\": 101, \"level\": 1}}");
			Home(game);
			AS_GlobalData.Instance.exGachaTicket.Add(new AS_ItemData(5001, 2));
			AS_GlobalData.Instance.exGachaTicket.Add(new AS_ItemData(5002, 1));
			AS_GlobalData.Instance.playerData.weaponLimitBase = 10;
			game.Do("tap AS_MainButtonBarClass ToSmelting", "wait 2", "tap MS_SmeltingClass SlotButtonClick", "wait 1",
				"tap MS_SmeltingItemButtonClass SmeltingButtonClick", "tap MS_SmeltingItemButtonClass#2 SmeltingButtonClick", "tap MS_SmeltingItemButtonClass#2 SmeltingButtonClick",
				"tap MS_SmeltingItemListClass OkButtonClick", "wait 1", "tap MS_SmeltingClass SmeltWeaponButtonClick", "wait 3");
			Assert.NotNull(Last(game, "as_smelt_weapon"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void W2_AWeaponIsLevelledUpThenSold()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_weapon_level_up", "{\"weapon\": {\"id\": 101, \"uid\": 71, \"level\": 2}, \"newMoney\": 24900}");
			Home(game);
			foreach (string w in new[] { "{\"id\": 101, \"uid\": 71, \"level\": 1}", "{\"id\": 102, \"uid\": 72, \"level\": 1}" })
			{
				var weapon = new MS_WeaponData();
				weapon.ParseJSONObject(Boomlagoon.JSON.JSONObject.Parse(w));
				AS_GlobalData.Instance.weaponData.Add(weapon);
			}
			game.Do("tap AS_MainButtonBarClass ToWeaponMenu", "wait 2", "tap AS_WeaponMenuClass WeaponButtonClick", "wait 2",
				"tap MS_WeaponButtonClass SelectButtonClick", "wait 1", "tap MS_WeaponInfoClass UpgreadeButtonClick", "wait 2");
			GameServer.Request up = Last(game, "as_weapon_level_up");
			Assert.Equal("71", up.Fields["weapon"]);
			game.Do("tap MS_WeaponInfoClass SellButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.NotNull(Last(game, "as_weapon_sell"));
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
			AS_GlobalData.Instance.exGachaTicket.Add(new AS_ItemData(5001, 3));
			AS_GlobalData.Instance.playerData.weaponLimitBase = 0;	// full: no room for a new weapon
			game.Do("tap AS_MainButtonBarClass ToSmelting", "wait 2", "tap MS_SmeltingClass SmeltWeaponButtonClick", "tap MS_SmeltingClass SlotButtonClick", "wait 1",
				"tap MS_SmeltingItemButtonClass SmeltingButtonClick", "tap MS_SmeltingItemButtonClass SmeltingButtonClick", "tap MS_SmeltingItemListClass OkButtonClick", "wait 1",
				"tap MS_SmeltingClass SmeltWeaponButtonClick", "wait 1");
			Assert.Null(Last(game, "as_smelt_weapon"));		// two ores
			game.Do("tap MS_SmeltingClass SlotButtonClick", "wait 1", "tap MS_SmeltingItemButtonClass SmeltingButtonClick", "tap MS_SmeltingItemListClass OkButtonClick", "wait 1",
				"tap MS_SmeltingClass SmeltWeaponButtonClick", "wait 1");
			Assert.Null(Last(game, "as_smelt_weapon"));		// three, but the weapon list is full
		}
	}
}
