// Gacha and shop (jobs G1-G4, P1-P4), from the title through loading to home with a saved player, then the rules they
// rest on; billing answers unpaid: only a test's own call completes a purchase.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// each test plays one game in its own TestGame, and the purchase tests grant stones only through
/// Unibiller.CompletePurchaseForTest, since billing never pays by itself.
/// </summary>
public class GachaShopTests
{
	/// <summary>
	/// tests Replace exact substrings of this text ("g12.png" and the first gacha's banner array),
	/// so those substrings must stay as written. Gacha key "1" is the rare gacha, whose gift
	/// choices are characters 3 and 7. Key "2" is the friend gacha at 150 points a draw. Both end
	/// far ahead, so only days show in the time left.
	/// </summary>
	const string Gachas = "{\"list\":{\"1\":{\"type\":1,\"id\":11,\"name\":\"Rare gacha\",\"info\":\"Five stones a draw\",\"buttonIcon\":\"g11.png\",\"banner\":[\"b11.png\"],\"ultraChar\":[7],\"selectableGiftChar\":[3,7],\"selectableGiftGet\":1,\"startTime\":\"1-1-2020 0:0:0\",\"endTime\":\"1-1-2099 0:0:0\"},"
		+ "\"2\":{\"type\":2,\"id\":12,\"name\":\"Friend gacha\",\"info\":\"Friend points\",\"buttonIcon\":\"g12.png\",\"banner\":[\"b12.png\"],\"friendPoint\":1,\"friendPointCount\":150,\"startTime\":\"1-1-2020 0:0:0\",\"endTime\":\"1-1-2099 0:0:0\"}}}";

	// what a draw gives: two characters (IDs 3 and 7), the stones left
	const string Drawn = "{\"newCharacter\":[{\"UID\":701,\"ID\":3,\"level\":1},{\"UID\":702,\"ID\":7,\"level\":1}],\"newMagicStone\":0,\"newFreeMagicStone\":45,\"newFriendPoint\":0}";

	/// <summary>Home from the title through loading (which loads the patch list a draw's downloads read), with the notices
	/// closed and these stones (and the player's other values and the reply's keys the test gives) in his enter-game reply;
	/// the gachas' icons and banners on the event-data server, and the screens' text sprites his patch download left
	/// (art-only bundles) in his data.</summary>
	static TestGame Home(TestGame game, int stones, string player = "", string keys = "")
	{
		// the gacha list names these four files. A test that renames one in the reply leaves that
		// gacha without its file on the server.
		Directory.CreateDirectory(Path.Combine(game.Files, "Image"));
		foreach (string image in new[] { "g11.png", "b11.png", "g12.png", "b12.png" })	// a PNG's header: 64 x 64
			File.WriteAllBytes(Path.Combine(game.Files, "Image", image), new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 64, 0, 0, 0, 64 });
		game.StartReplies();
		// keys go in before "serverTS" and the stones after "characterListLimit". Replace needs
		// the exact text and silently changes nothing when it is missing, so the reply would then
		// keep its own values.
		string enter = Path.Combine(game.Replies, "as_enter_game.json");	// a key given twice: its last value counts
		File.WriteAllText(enter, File.ReadAllText(enter).Replace("\"serverTS\"", keys + "\"serverTS\"")
			.Replace("\"characterListLimit\": 100 }", "\"characterListLimit\": 100, \"magicStone\": " + stones + player + " }"));
		// the waits let the title and loading scenes finish before the next tap; home comes up
		// with the notices closed.
		game.SavedPlayer(1001, "Aki").Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton");
		return game;
	}

	/// <summary>
	/// counts every post of that name since the game started, not just those after the last tap.
	/// </summary>
	static int Posted(TestGame game, string name) { return game.Server.Received.Count(r => r.Name == name); }

	static TestGame BuyStones(TestGame game)
	{
		// with no stones, the second goods is bought. Billing answers unpaid, so only
		// Unibiller.Requests shows the purchase began.
		return Home(game, 0).Do("tap AS_MainButtonBarClass ShopGoogleClick", "wait 2", "tap AS_ShopGoodsButtonClass#2 ButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 1");
	}

	[Fact]
	public void G1_TheGachaScreenListsTheServersGachas()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas.Replace("g12.png", "g13.png"));	// the friend gacha's icon is not on the server: its shipped art shows
			Home(game, 50).Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2");
			Assert.Equal(1, Posted(game, "as_get_gacha_list"));
			Assert.Equal(new[] { "Rare gacha", "Friend gacha" }, AS_GachaList.Instance.infoList.Select(g => g.name));
			Transform tabs = GameObject.Find("GachaExLayer(Clone)/TitleBar").transform;	// the 2 gachas' tabs and icons alone, and the banner's one dot, not their templates
			// the three counts are the tabs under TitleBar, the icons under TitleAnchor and the
			// banner dots. The rare gacha has one banner, so there is one dot.
			Assert.Equal(new[] { 2, 2, 1 }, new[] { tabs.Cast<Transform>(), tabs.Find("TitleAnchor").Cast<Transform>(), GameObject.Find("GachaExLayer(Clone)/InfoLayer/Dot").transform.Cast<Transform>() }.Select(l => l.Count(t => t.name != "TitleAnchor" && t.gameObject.activeSelf)));
			// the first shown icon is the rare gacha's. Its end lies decades ahead, so only the
			// day unit is shown.
			Transform time = tabs.Find("TitleAnchor").Cast<Transform>().First(t => t.gameObject.activeSelf).Find("Icon/Time");	// a gacha's time left, in days: the day sign alone of its units
			Assert.Equal(new[] { "TimeD" }, new[] { "TimeD", "TimeH", "TimeM" }.Where(unit => time.Find(unit).gameObject.activeSelf));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void G1_AGachaWithoutBannersLeavesTheScreenToThePlayer()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas.Replace("\"banner\":[\"b11.png\"]", "\"banner\":[]"));	// the first gacha has no banner
			Home(game, 50).Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2");
			Assert.DoesNotContain(GameObject.Find("GachaExLayer(Clone)/InfoLayer/Dot").transform.Cast<Transform>(), t => t.gameObject.activeSelf);	// no dot
			Assert.True(tk2dUIManager.Instance.InputEnabled);	// its banner load done, the screen takes taps again
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void G2_ARareDrawAddsItsCharactersShowsThemAndDrawsAgain()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas);
			game.Reply("as_rare_gacha", Drawn);
			// the rare gacha needs the player to hold enough stones. 50 here is well over the five
			// a draw its info gives.
			Home(game, 50).Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2", "tap AS_GachaMainExClass NineGachaClick", "tap AS_GachaMainExClass ConfirmClick", "wait 5");
			GameServer.Request draw = game.Server.Received.Single(r => r.Name == "as_rare_gacha");
			Assert.Equal(new[] { "9", "0", "1" }, new[] { draw.Fields["count"], draw.Fields["useTicket"], draw.Fields["type"] });
			// UID > 700 picks out the reply's new characters (701 and 702) from the saved player's
			// own.
			Assert.Equal(new[] { 701, 702 }, AS_GlobalData.Instance.charData.Where(c => c.UID > 700).Select(c => c.UID));
			// the reply's stones replace the player's 50: 0 paid plus 45 free gives 45.
			Assert.Equal(45, AS_GlobalData.Instance.playerData.totalMagicStone);
			Assert.NotNull(AS_GachaEffectClass.instance);
			Transform effect = AS_GachaEffectClass.instance.GachaLayer.transform.Find("GachaEffect");
			Assert.False(AS_GachaEffectClass.instance.GachaLayer.transform.Find("GachaEffectChar").gameObject.activeSelf);	// until a character's reveal

			// 20 frames of waiting let the draw effect play through to its exit and continue
			// buttons.
			game.Do("tap AS_GachaEffectClass GachaStartClick", "wait 20");
			Assert.True(effect.Find("ExitButton").gameObject.activeSelf && effect.Find("ContinueButton").gameObject.activeSelf);
			Transform reveal = AS_GachaEffectClass.instance.GachaLayer.transform.Find("GachaEffectChar");	// the ultra character's reveal: each effect slot holds the one copy of its effect's prefab (the light's slot its glow too), found by the prefab's name
			Assert.Equal(new[] { "Gacha_Effect01_Prefab,Gacha_effect01", "Gacha_Effect01_Prefab", "Gacha_Effect02_Prefab" }, new[] { "Effect", "Magic", "Rare" }.Select(slot => string.Join(",", reveal.Find(slot).Cast<Transform>().Select(t => t.name))));
			// continuing posts a second draw, which gets the same canned reply, and the effect
			// must reach its buttons again.
			game.Do("tap AS_GachaEffectClass GachaContinueClick", "wait 3", "tap AS_GachaEffectClass GachaStartClick", "wait 20");
			Assert.Equal(2, Posted(game, "as_rare_gacha"));
			Assert.True(effect.Find("ExitButton").gameObject.activeSelf && effect.Find("ContinueButton").gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void G3_AFriendPointDrawPaysInFriendPoints()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas);
			game.Reply("as_friend_gacha", Drawn);
			// the extra player text sets 450 friend points in the enter-game reply.
			Home(game, 0, ", \"friendPoint\": 450");
			// the friend gacha's tab, pressed and released (the pressed tab hides the others: it is then the second title button)
			game.Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2", "tap AS_GachaTitleButton#3 DraggableButtonDown", "tap AS_GachaTitleButton#2 DraggableButtonRelease", "wait 1",
				"tap AS_GachaMainExClass NineFrinedGachaClick", "tap AS_GachaMainExClass ConfirmClick", "wait 5");
			Assert.Equal("3", game.Server.Received.Single(r => r.Name == "as_friend_gacha").Fields["count"]);	// 450 points: three draws of 150
			// the reply's newFriendPoint of 0 replaces the 450.
			Assert.Equal(0, AS_GlobalData.Instance.playerData.friendPoint);
			Assert.Contains(AS_GlobalData.Instance.charData, c => c.UID == 702);
			Assert.NotNull(AS_GachaEffectClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void G4_TheGachasSelectableGiftIsExchangedForTheChosenCharacter()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas);
			// the reply marks gacha "1"'s one selectable gift as received.
			game.Reply("as_selectable_gacha_gift", "{\"selectableGiftGet\":1,\"selectableGiftReceived\":1}");
			Home(game, 0).Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2");
			Assert.False(GameObject.Find("GachaExLayer(Clone)").transform.Find("GachaConfirm2").gameObject.activeSelf);	// until a draw is tapped
			game.Do("tap AS_GachaMainExClass GachaExchangeButtonClick", "wait 1");
			Assert.Equal(2, TestGame.Shown(GameObject.Find("GachaExchangeLayer(Clone)/ScrollableArea/Content").transform));	// the 2 characters' rows alone, in the one content the script reaches by both paths
			// the second exchange row is character 7, the second of the gacha's gift choices
			// [3,7].
			game.Do("tap AS_GachaExchangeButtonClass#2 ExchangebuttonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			GameServer.Request gift = game.Server.Received.Single(r => r.Name == "as_selectable_gacha_gift");
			// type is the gacha's list key "1", not its id 11.
			Assert.Equal(new[] { "1", "7" }, new[] { gift.Fields["type"], gift.Fields["charID"] });
			Assert.Equal(1, AS_GachaList.Instance.Find(1).selectableGiftReceived);
			// after the exchange the screen is gone.
			Assert.Null(AS_GachaExchangeClass.instance);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void P1_StaminaIsRecoveredWithStones()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_recover_stamina", "{\"stamina\":60,\"magicStone\":9,\"freeMagicStone\":0}");
			// stamina 5 is below full, so the recovery is offered; paying with stones sends
			// useTicket "0".
			Home(game, 10, ", \"stamina\": 5").Do("tap AS_MainButtonBarClass ShopClick", "wait 2", "tap AS_ShopClass HPButton", "tap AS_ShopClass StaminaUseMagicStone", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Equal("0", game.Server.Received.Single(r => r.Name == "as_recover_stamina").Fields["useTicket"]);
			Assert.Equal(60f, AS_GlobalData.Instance.playerData.stamina);
			Assert.Equal(9, AS_GlobalData.Instance.playerData.totalMagicStone);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void P2_TheCharacterAndFriendLimitsAreRaisedWithStones()
	{
		using (var game = new TestGame(server: true))
		{
			// each raise has its own reply. The stones in the later one (8) are what the player
			// keeps.
			game.Reply("as_add_char_limit", "{\"magicStone\":9,\"charLimit\":35}");
			game.Reply("as_add_friend_limit", "{\"magicStone\":8,\"shopFriendLimit\":5}");
			Home(game, 10).Do("tap AS_MainButtonBarClass ShopClick", "wait 2");
			Transform shop = AS_ShopClass.instance.ShopLayer.transform;
			Assert.Equal(new[] { "BuyButton", "BasicButton_1", "BasicButton_2", "BasicButton_4", "BasicButton_3" }, shop.Find("ExpandList/ScrollableArea/Content").Cast<Transform>().Where(b => b.gameObject.activeSelf).Select(b => b.name));	// the server's switches off
			Assert.Same(shop.Find("ExpandList/ScrollableArea/Content"), shop.Find("ExpandList/ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform);	// the buttons in the list's scroll content
			Assert.False(shop.Find("Confirm").gameObject.activeSelf);	// until a buy is tapped
			game.Do("tap AS_ShopClass ExploreButton");
			Assert.Contains("Confirm/Text_3: New limit: 1", EngineConsole.Screen());	// the explore limit after the raise (exploreLimit + 1), not the limit now
			game.Do("tap AS_ShopClass ConfirmCloseButton", "tap AS_ShopClass CharButton", "tap AS_ShopClass ConfirmButton", "wait 2",
				"tap AS_ShopClass FriendButton", "tap AS_ShopClass ConfirmButton");
			Assert.Contains("Message/Text: The friend limit was raised.", EngineConsole.Screen());	// the friend limit's own message (ShowSys 1016), not the item limit's
			game.Do("wait 2");
			// the friend confirm posts to its own endpoint, so the char-limit post still counts
			// one.
			Assert.Equal(1, Posted(game, "as_add_char_limit"));
			Assert.Equal(35, AS_GlobalData.Instance.playerData.characterListLimit);
			Assert.Equal(5, AS_GlobalData.Instance.playerData.shopFriendLimit);
			Assert.Equal(8, AS_GlobalData.Instance.playerData.totalMagicStone);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// P2: with every one of the server's shop switches on, the shop lists all nine buttons
	[Fact]
	public void P2_EveryShopSwitchOnListsAllNineButtons()
	{
		using (var game = new TestGame(server: true))
		{
			// the trailing ", " keeps the reply valid JSON, because these keys are put in front of
			// "serverTS".
			Home(game, 10, keys: "\"VIPEnabled\": 1, \"buyQuestEnabled\": 1, \"shopPartyTeamLimitEnabled\": 1, \"newExploreEnabled\": 1, ").Do("tap AS_MainButtonBarClass ShopClick", "wait 2");
			Transform shop = AS_ShopClass.instance.ShopLayer.transform;
			Assert.Equal(9, TestGame.Shown(shop.Find("ExpandList/ScrollableArea/Content")));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void P3_AnUnpaidPurchaseGrantsNothingAndSaysItFailed()
	{
		using (var game = new TestGame(server: true))
		{
			// the new goods goes in before the list's closing "\n]}". If the shipped file ends
			// differently, nothing is added and the fourth goods button is missing.
			game.Downloaded("AS_ShopDefine", TestGame.Shipped("StreamingAssets/Data/AS_ShopDefine.json")
				.Replace("\n]}", ",\n{\"id\": \"com.advancedsaga.special\", \"name\": \"特別禮包\", \"nameEN\": \"Special pack\", \"count\": 100, \"price\": 1500, \"desEN\": \"A pack of stones and a ticket for the brave\", \"banner\": {\"name\": \"b11.png\"}}\n]}"));	// his downloaded goods: the shipped ones and a goods with a banner
			BuyStones(game);
			// only the stones goods was started, and it was never paid.
			Assert.Equal(new[] { "com.advancedsaga.stone60" }, Unibiller.Requests);
			// the added goods is the fourth row. It has a banner, so it opens its special dialog
			// instead of billing.
			game.Do("tap AS_MessageDialogClass OKButtonClick", "tap AS_ShopGoodsButtonClass#4 ButtonClick", "wait 1");	// the goods with a banner: its own dialog, its text in lines
			Transform special = AS_ShopSpecialGoodsClass.instance.transform;
			Assert.Equal(2, TestGame.Shown(special.Find("ScrollableArea/Content")));
			Assert.Same(special.Find("ScrollableArea/Content"), special.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform);	// in the text's scroll content
			game.Do("tap AS_ShopSpecialGoodsClass CloseButton", "tap AS_ShopGoodsButtonClass#2 ButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 1");
			Assert.Equal(4, TestGame.Shown(GameObject.Find("ShopGoogleLayer(Clone)/GoodsList/ScrollableArea/Content").transform));	// the goods' rows alone, in the one content the script reaches by both paths
			Assert.Equal(new[] { "GoodsList" }, GameObject.Find("ShopGoogleLayer(Clone)").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));	// at home: the goods, without the battle's dark cover and title bar (BG, BackBarTitle)
			// unpaid, so no stones, no purchase log and no as_add_magic_stone post.
			Assert.Equal(0, AS_GlobalData.Instance.playerData.magicStone);
			Assert.Empty(AS_GlobalData.Instance.purchaseLogList);
			Assert.Equal(0, Posted(game, "as_add_magic_stone"));
			Assert.Contains(ST.sys(6), EngineConsole.Screen().Replace("\\n", " "));	// the dialog's text in lines, broken at spaces
			// the names are read at LoadData, so the language must be set first and the shop
			// reopened to show them.
			AS_ProjectSetting.Instance.localization = AS_Localization.TraditionalChinese;	// a player who chose 中文: the goods' names in Chinese
			AS_ShopDefine.instance.LoadData();
			game.Do("tap AS_MainButtonBarClass ToHome", "wait 2", "tap AS_MainButtonBarClass ShopGoogleClick", "wait 2");
			Assert.Contains("Goods_3/ButtonGraphic/GoodsName: 新手禮包", EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
		// a second game, so the battle starts without the first game's shop state.
		using (var game = new TestGame(server: true))	// over a battle (the revive's buy): the shop's own title bar holds its title, shown once
		{
			AS_BattleMainClass main = BattleTests.Enter(game);
			BattleTests.Weaken(main);
			// the battle is fought until it stops to wait for a revive, where the stones can be
			// bought.
			BattleTests.FightWhile(game, () => main.battleState != AS_BattleState.BATTLE_WAIT_REVIVE);
			game.Do("tap AS_BattleMainClass BuyMagicStoneButtonClick", "wait 2");
			Assert.Equal(new[] { "GoodsList", "BG", "BackBarTitle" }, AS_ShopGoogleClass.instance.ShopGoogleLayer.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
		}
	}

	[Fact]
	public void P4_RaidEnergyIsRecoveredWithStones()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_raid_boss_list", "{\"killCount\": 0, \"list\": []}");
			game.Reply("as_recover_energy", "{\"energy\":100,\"magicStone\":9,\"freeMagicStone\":0}");
			// raidEventID in the enter-game reply names the raid event; energy 10 leaves room to
			// recover.
			Home(game, 10, ", \"energy\": 10", "\"raidEventID\": 3, ").Do("wait 1", "tap AS_MainButtonBarClass ToRaidBoss", "wait 4", "tap AS_PointEventHelpClass CloseButton", "wait 2",	// the raid event his enter-game reply names
				"tap AS_RaidBossMainClass ItemButtonClick");
			Assert.Contains("Recover your energy with an energy potion or 1 magic stone?", EngineConsole.Screen().Replace("\\n", " "));	// the dialog's two ways: a potion (TicketButton) or stones
			game.Do("tap AS_RaidBossMainClass RecoverEnergyButton", "wait 2");
			Assert.Equal("0", game.Server.Received.Single(r => r.Name == "as_recover_energy").Fields["useTicket"]);
			Assert.Equal(100f, AS_GlobalData.Instance.playerData.energy);
			Assert.Equal(9, AS_GlobalData.Instance.playerData.totalMagicStone);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// ---- rules ----

	[Fact]
	public void ADrawWithTooFewStonesOrAFullCharacterListIsRefusedAndPostsNothing()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas);
			// four stones are fewer than the five a draw the gacha's info text gives.
			Home(game, 4).Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2", "tap AS_GachaMainExClass NineGachaClick", "tap AS_GachaMainExClass ConfirmClick");
			// either draw endpoint may be used, so both counts must stay zero.
			Assert.Equal(0, Posted(game, "as_rare_gacha") + Posted(game, "as_rare_gacha_2"));
			Assert.Equal(4, AS_GlobalData.Instance.playerData.magicStone);
			Assert.Contains(ST.sys(602), EngineConsole.Screen());
			AS_GlobalData.Instance.playerData.characterListLimit = 2;	// his three characters fill more than the list
			// the wait lets the earlier message close before the next tap.
			game.Do("wait 1", "tap AS_GachaMainExClass NineGachaClick", "tap AS_GachaMainExClass ConfirmClick");
			Assert.Contains("Text1: Your character list is full.", EngineConsole.Screen());	// sell, power up, evolve or raise the limit
			Assert.Equal(0, Posted(game, "as_rare_gacha") + Posted(game, "as_rare_gacha_2"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ATicketDrawNeedsATicketAndTheNewGachaServerDrawsThroughItsSecondEndpoint()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gacha_list", Gachas);
			game.Reply("as_rare_gacha_2", Drawn);
			Home(game, 10);
			// set after Home, so loading the enter-game reply does not set them again.
			AS_GlobalData.Instance.newGachaEnabled = true;
			// with no tickets, the ticket draw is refused before any post.
			AS_GlobalData.Instance.systemItem.gachaTicket = 0;
			game.Do("tap AS_MainButtonBarClass GachaButtonClick", "wait 2", "tap AS_GachaMainExClass TicketGachaClick", "tap AS_GachaMainExClass ConfirmTicketClick");
			Assert.Contains(ST.s(1300912), EngineConsole.Screen());
			Assert.Equal(0, Posted(game, "as_rare_gacha_2"));
			// the stone draw posts through as_rare_gacha_2 once newGachaEnabled is on, and never
			// through as_rare_gacha.
			game.Do("wait 1", "tap AS_GachaMainExClass OneGachaClick", "tap AS_GachaMainExClass ConfirmClick", "wait 5");
			Assert.Equal("0", game.Server.Received.Single(r => r.Name == "as_rare_gacha_2").Fields["useTicket"]);
			Assert.Equal(0, Posted(game, "as_rare_gacha"));
		}
	}

	[Fact]
	public void ALimitRaiseWithoutStonesOrARecoveryAtFullStaminaIsRefused()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game, 0).Do("tap AS_MainButtonBarClass ShopClick", "wait 2", "tap AS_ShopClass CharButton");
			Assert.Contains(ST.s(1300602), EngineConsole.Screen());
			game.Do("wait 1");
			// at full stamina the recovery is refused before any post.
			AS_GlobalData.Instance.playerData.stamina = AS_GlobalData.Instance.playerData.maxStamina;
			game.Do("tap AS_ShopClass HPButton");
			Assert.Contains(ST.s(1300605), EngineConsole.Screen());
			Assert.Equal(0, Posted(game, "as_add_char_limit") + Posted(game, "as_recover_stamina"));
		}
	}

	[Fact]
	public void ACompletedPurchaseJoinsThePurchaseLogWhoseReceiptHomeReplays()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_add_magic_stone", "{\"magicStone\":60}");
			BuyStones(game);
			// completing the purchase stores its receipt; going home then posts it in
			// as_add_magic_stone.
			Unibiller.CompletePurchaseForTest("com.advancedsaga.stone60", "{\"orderId\":\"GPA.1\"}");
			game.Do("tap AS_MainButtonBarClass ToHome", "wait 3");
			AS_PurchaseLog log = Assert.Single(AS_GlobalData.Instance.purchaseLogList);
			Assert.Equal("com.advancedsaga.stone60", log.id);
			Assert.Equal(1, log.received);
			Assert.Equal("{\"orderId\":\"GPA.1\"}", game.Server.Received.Single(r => r.Name == "as_add_magic_stone").Fields["receipt"]);
		}
	}

	[Fact]
	public void APurchasePastTheMonthsLimitForTheAgeOrTheGoodsBuyCountIsNotStarted()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game, 0);
			// set before the shop opens, so the list reads this week's count.
			AS_GlobalData.Instance.shopBuyCount["starter"] = 1;		// the starter pack (one a week) bought this week
			game.Do("tap AS_MainButtonBarClass ShopGoogleClick", "wait 2");
			AS_ProjectSetting.Instance.localization = AS_Localization.Japanese;	// the age brackets are Japan's
			AS_GlobalData.Instance.AgeConfirm = 1;			// the youngest: 5,000 a month
			AS_GlobalData.Instance.TotalExpense = 4500;
			// 4500 + 980 = 5480, over the 5,000 a month, so the age dialog opens instead of
			// billing.
			game.Do("tap AS_ShopGoodsButtonClass#2 ButtonClick");	// 980
			Assert.NotNull(AS_AgeConfirmClass.instance);
			AS_AgeConfirmClass.instance.Hide();
			// 4500 + 360 = 4860 would fit, but the buy count stops it first: no dialog, no message
			// and no billing request.
			game.Do("tap AS_ShopGoodsButtonClass#3 ButtonClick");	// 360, but none left to buy
			Assert.Null(AS_AgeConfirmClass.instance);
			Assert.DoesNotContain(ST.sys(1008), EngineConsole.Screen());
			Assert.Empty(Unibiller.Requests);
		}
	}
}
