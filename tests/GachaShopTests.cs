// Gacha and shop (jobs G1-G4, P1-P4), from home with a saved player; billing answers unpaid.
using System.Linq;
using UnityEngine;
using Xunit;

public class GachaShopTests
{
	const string Pending = "next to mend";

	const string Gachas = "{\"list\":{\"1\":{\"type\":1,\"id\":11,\"name\":\"Rare gacha\",\"info\":\"Five stones a draw\",\"buttonIcon\":\"g11.png\",\"banner\":[\"b11.png\"],\"startTime\":\"1-1-2020 0:0:0\",\"endTime\":\"1-1-2099 0:0:0\"},"
		+ "\"2\":{\"type\":2,\"id\":12,\"name\":\"Friend gacha\",\"info\":\"Friend points\",\"buttonIcon\":\"g12.png\",\"banner\":[\"b12.png\"],\"friendPoint\":1,\"friendPointCount\":200,\"startTime\":\"1-1-2020 0:0:0\",\"endTime\":\"1-1-2099 0:0:0\"}}}";

	static TestGame Home(TestGame game, int stones)
	{
		// the gachas' icons and banners on the event-data server (a PNG's header: 64 x 64), fetched into the player's Image folder
		System.IO.Directory.CreateDirectory(System.IO.Path.Combine(game.Files, "Image"));
		System.IO.Directory.CreateDirectory(System.IO.Path.Combine(game.Data, "Image"));	// the player's downloaded images (his patch list's folder)
		foreach (string image in new[] { "g11.png", "b11.png", "g12.png", "b12.png" })
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(game.Files, "Image", image), new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 64, 0, 0, 0, 64 });
		game.SavedPlayer(1001, "Aki").Start("AS_HomeScene", "wait 3");
		AS_GlobalData.Instance.playerData.magicStone = stones;
		AS_GlobalData.Instance.playerData.freeMagicStone = 0;
		return game;
	}

	static int Posted(TestGame game, string name) { return game.Server.Received.Count(r => r.Name == name); }

	[Fact]
	public void G1_TheGachaScreenListsTheServersGachas()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas);
			Home(game, 50).Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2");
			Assert.Equal(1, Posted(game, "as_get_gacha_list"));
			Assert.Equal(new[] { "Rare gacha", "Friend gacha" }, AS_GachaList.Instance.infoList.Select(g => g.name));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ADrawWithTooFewStonesIsRefusedAndPostsNothing()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas);
			Home(game, 4).Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2", "tap AS_GachaMainExClass NineGachaClick", "tap AS_GachaMainExClass ConfirmClick");
			Assert.Equal(0, Posted(game, "as_rare_gacha") + Posted(game, "as_rare_gacha_2"));
			Assert.Equal(4, AS_GlobalData.Instance.playerData.magicStone);
			Assert.Contains(ST.sys(602), EngineConsole.Screen());
		}
	}

	static TestGame BuyStones(TestGame game)
	{
		return Home(game, 0).Do("tap AS_MainButtonBarClass ShopGoogleClick", "wait 2", "tap AS_ShopGoodsButtonClass#2 ButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 1");
	}

	[Fact(Skip = Pending)]
	public void P3_AnUnpaidPurchaseGrantsNothingAndSaysItFailed()
	{
		using (var game = new TestGame(server: true))
		{
			BuyStones(game);
			Assert.Equal(new[] { "com.advancedsaga.stone60" }, Unibiller.Requests);
			Assert.Equal(0, AS_GlobalData.Instance.playerData.magicStone);
			Assert.Empty(AS_GlobalData.Instance.purchaseLogList);
			Assert.Equal(0, Posted(game, "as_add_magic_stone"));
			Assert.Contains(ST.sys(6), EngineConsole.Screen());
		}
	}

	[Fact(Skip = Pending)]
	public void ACompletedPurchaseJoinsThePurchaseLogWhoseReceiptHomeReplays()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_add_magic_stone", "{\"magicStone\":60}");
			BuyStones(game);
			Unibiller.CompletePurchaseForTest("com.advancedsaga.stone60", "{\"orderId\":\"GPA.1\"}");
			game.Do("tap AS_MainButtonBarClass ToHome", "wait 3");
			AS_PurchaseLog log = Assert.Single(AS_GlobalData.Instance.purchaseLogList);
			Assert.Equal("com.advancedsaga.stone60", log.id);
			Assert.Equal(1, log.received);
			Assert.Equal("{\"orderId\":\"GPA.1\"}", game.Server.Received.Single(r => r.Name == "as_add_magic_stone").Fields["receipt"]);
		}
	}
}
