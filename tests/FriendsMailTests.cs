// Friends, mail and presents (jobs F1-F6), from home with a saved player, then the rules they rest on.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class FriendsMailTests
{
	const string Friends = "{\"friend\":[{\"UID\":2001,\"playerName\":\"Bea\",\"playerRank\":12,\"leaderChar\":{\"ID\":3,\"level\":10}},{\"UID\":2002,\"playerName\":\"Cid\",\"playerRank\":30,\"leaderChar\":{\"ID\":7,\"level\":8}}]}";

	// the present box: money, two potions, a character
	const string Gifts = "{\"gift\":[{\"giftUID\":31,\"subject\":\"Login bonus\",\"money\":1000},{\"giftUID\":32,\"subject\":\"Event reward\",\"itemID\":1,\"itemCount\":2},"
		+ "{\"giftUID\":33,\"subject\":\"Welcome\",\"charID\":7,\"charCount\":1}]}";

	/// <summary>Home with the saved player, the notices it opens on closed; given keys, from the title through loading,
	/// with the server's replies and files (tests/replies, tests/files) and these keys in his enter-game reply.</summary>
	static TestGame Home(TestGame game, string keys = null)
	{
		// Without keys, the game starts straight in home. With keys it goes from the title through
		// loading, because only that path reads the edited enter-game reply.
		if (keys == null) return game.SavedPlayer(1001, "Aki").Start("AS_HomeScene", "wait 3", "tap AS_NoticeMainClass CloseButton");
		game.StartReplies();
		// The edit is made to the reply in game.Replies after StartReplies, the same folder that
		// Reply writes to.
		string enter = Path.Combine(game.Replies, "as_enter_game.json");
		// The keys go in just before "serverTS", so they must end with a comma, as in
		// "\"inviteCodeEnabled\": 1, ". An enter-game reply without "serverTS" gets no keys at
		// all.
		File.WriteAllText(enter, File.ReadAllText(enter).Replace("\"serverTS\"", keys + "\"serverTS\""));
		return game.SavedPlayer(1001, "Aki").Start(Scenes.First, "wait 3", "tap AS_TitleClass StarButtonClick", "wait 10", "tap AS_NoticeMainClass CloseButton");
	}

	/// <summary>The rows a list layer shows (its scroll area's content).</summary>
	static int Rows(string layer)
	{
		return TestGame.Shown(GameObject.Find(layer + "/ScrollableArea/contentContainer").transform);
	}

	static GameServer.Request Last(TestGame game, string name)
	{
		// This is null when no request of that name was sent, which the Assert.Null checks rely
		// on.
		return game.Server.Received.LastOrDefault(r => r.Name == name);
	}

	[Fact]
	public void F1_TheFriendListShowsTheServersFriendsAndDeletesOne()
	{
		using (var game = new TestGame(server: true))
		{
			// Friends ends its list with the only "]}", so the favourite keys are added at the top
			// level, beside "friend". The same holds at the favLimit-only reply below.
			game.Reply("as_get_all_friend", Friends.Replace("]}", "],\"favList\":[2001,2002],\"favLimit\":3}"));	// both favourites
			game.Reply("as_delete_friend", "{\"deletedUID\":2002}");
			Home(game).Do("tap AS_MainButtonBarClass FriendButtonClick", "wait 2");
			Assert.NotNull(Last(game, "as_get_all_friend"));
			Assert.Equal(new[] { "Bea", "Cid" }, AS_GlobalData.Instance.friendData.Select(f => f.playerName));
			Assert.Equal(2, Rows("FriendsLayer(Clone)"));	// the friends' rows alone, not their template
			// A row counts only when it is active and its Fav star is active too.
			Assert.Equal(2, GameObject.Find("FriendsLayer(Clone)/ScrollableArea/contentContainer").transform.Cast<Transform>().Count(r => r.gameObject.activeSelf && r.Find("ButtonGraphic/Fav").gameObject.activeSelf));	// both favourites starred

			// #2 is the second friend's button, Cid (2002).
			game.Do("tap AS_FriendButtonClass#2 ButtonClick", "tap AS_FriendsClass DeleteButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Equal("2002", Last(game, "as_delete_friend").Fields["friendUID"]);
			Assert.Equal(new[] { "Bea" }, AS_GlobalData.Instance.friendData.Select(f => f.playerName));
			game.Do("tap AS_FriendsClass FavSelectModeButtonClick");
			// Two favourites less the deleted Cid leaves one, against the limit of three.
			Assert.Contains("InfoText: Favourites: 1/3", EngineConsole.Screen());	// the deleted favourite no longer counted
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F2_APlayerFoundByIDIsSentAFriendRequest()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_find_player_by_id", "{\"player\":{\"UID\":2003,\"playerName\":\"Dan\",\"playerRank\":20,\"leaderChar\":{\"ID\":11,\"level\":5}}}");
			Home(game).Do("tap AS_MainButtonBarClass FriendFindButtonClick", "wait 2", "tap AS_FriendFindClass IDKeyboardClick", "type 2003", "tap AS_FriendFindClass FindButtonClick", "wait 2");
			Assert.Equal("2003", Last(game, "as_find_player_by_id").Fields["targetUID"]);
			Assert.Contains("Name: Dan", EngineConsole.Screen());
			game.Do("tap AS_FriendFindClass InviteButtonClick", "wait 2");
			Assert.Equal("2003", Last(game, "as_request_friend").Fields["targetUID"]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F3_ARequestIsAcceptedAnotherRejectedAndTheRestRejectedAll()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_all_friend_request", "{\"request\":[{\"UID\":2004,\"playerName\":\"Eve\",\"playerRank\":9,\"leaderChar\":{\"ID\":3,\"level\":4}},"
				+ "{\"UID\":2005,\"playerName\":\"Fay\",\"playerRank\":15,\"leaderChar\":{\"ID\":7,\"level\":6}},{\"UID\":2006,\"playerName\":\"Gus\",\"playerRank\":20,\"leaderChar\":{\"ID\":11,\"level\":5}}]}");
			game.Reply("as_confirm_friend", "{\"newFriend\":{\"UID\":2004,\"playerName\":\"Eve\",\"playerRank\":9,\"leaderChar\":{\"ID\":3,\"level\":4}}}");
			// The three-request reply is saved before the next Reply overwrites its file, and is
			// put back once the empty case has been checked.
			string requests = File.ReadAllText(Path.Combine(game.Replies, "as_get_all_friend_request.json"));
			game.Reply("as_get_all_friend_request", "{\"request\":[],\"promptMsg\":\"No requests\"}");	// none yet: the message alone, no Reject All
			Home(game).Do("tap AS_MainButtonBarClass FriendInviteButtonClick", "wait 2");
			Assert.Contains("EmptyMsg: No requests", EngineConsole.Screen());
			Assert.DoesNotContain("RejectAllButton", EngineConsole.Screen());
			game.Reply("as_get_all_friend_request", requests);
			// Leaving for the friend list and coming back makes the invite layer fetch the
			// requests again, now three.
			game.Do("tap AS_MainButtonBarClass FriendButtonClick", "wait 2", "tap AS_MainButtonBarClass FriendInviteButtonClick", "wait 2");
			Assert.Equal(3, TestGame.Shown(GameObject.Find("FriendsInviteLayer(Clone)/ScrollableArea/Content").transform));	// the requests' rows alone, not their template, in the one content the script reaches by both paths
			game.Do("tap AS_FriendConfirmButtonClass OKButtonClick", "wait 2");
			// Accepting sends accept as "1" and rejecting as "0", with the requester's UID as
			// fromUID.
			Assert.Equal(new[] { "2004", "1" }, new[] { Last(game, "as_confirm_friend").Fields["fromUID"], Last(game, "as_confirm_friend").Fields["accept"] });
			Assert.Contains(AS_GlobalData.Instance.friendData, f => f.UID == 2004);
			// An empty reply stands for success of the rejection, with no new friend to add.
			game.Reply("as_confirm_friend", "{}");
			game.Do("tap AS_FriendConfirmButtonClass CancelButtonClick", "wait 2");
			Assert.Equal(new[] { "2005", "0" }, new[] { Last(game, "as_confirm_friend").Fields["fromUID"], Last(game, "as_confirm_friend").Fields["accept"] });
			Assert.DoesNotContain(AS_GlobalData.Instance.friendData, f => f.UID == 2005);
			// A result of 0 is the server refusing, and its promptMsg is what the message box
			// shows.
			game.Reply("as_confirm_friend", "{\"result\": 0, \"promptMsg\": \"Try later\"}");
			game.Do("tap AS_FriendRequestClass RejectAllButtonClick");
			Assert.Contains("Message/Text: Try later", EngineConsole.Screen());		// refused: its message, the connecting overlay gone
			Assert.False(AS_ConnectingMsgClass.instance.gameObject.activeSelf);
			game.Reply("as_confirm_friend", "{}");
			// Eve was accepted and Fay rejected, so Reject All has only Gus (2006) left to send.
			game.Do("wait 2", "tap AS_FriendRequestClass RejectAllButtonClick", "wait 2");
			Assert.Equal(new[] { "2006", "0" }, new[] { Last(game, "as_confirm_friend").Fields["fromUID"], Last(game, "as_confirm_friend").Fields["accept"] });
			Assert.Contains("CountBox/TextCount: 0", EngineConsole.Screen());
			Assert.Equal(0, AS_GlobalData.Instance.friendRequest);		// the pending requests home's shortcut shows
			Assert.Null(TestGame.Find<AS_FriendConfirmButtonClass>());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F4_AFriendsInviteCodeIsEnteredOnTheProfile()
	{
		using (var game = new TestGame(server: true))
		{
			Home(game, "\"inviteCodeEnabled\": 1, ").Do(	// its banner on the event-data server (tests/files/Image), fetched into his images
				"tap AS_MainButtonBarClass PlayerInfoButtonClick", "wait 2", "tap AS_EntertainFriendClass OKButtonClick");
			// Opening the profile and then the dialog asks for the banner only once.
			Assert.Single(game.Server.Received, r => r.Path.EndsWith("/Image/banner-o_friendscode.png"));	// fetched once, kept in his images
			Assert.Contains(ST.s(1300701), EngineConsole.Screen());		// no code typed: nothing sent
			game.Do("tap AS_EntertainFriendClass CodeKeyboardClick", "type 2001", "tap AS_EntertainFriendClass OKButtonClick");
			Assert.Equal("2001", Last(game, "as_use_invite_code").Fields["code"]);
			Assert.Single(game.Server.Received, r => r.Name == "as_use_invite_code");
			Assert.Contains(ST.s(1300525), EngineConsole.Screen());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F5_AMailToAFriendPostsItsTypedSubjectAndContent()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_all_friend", Friends);
			Home(game).Do("tap AS_MainButtonBarClass FriendButtonClick", "wait 2", "tap AS_FriendButtonClass ButtonClick", "tap AS_FriendsClass MailButtonClick",
				"tap AS_MailDialogClass SubjectKeyboardClick", "type Hello", "tap AS_MailDialogClass ContentKeyboardClick", "type Raid tonight?",
				"tap AS_MailDialogClass SendButtonClick", "wait 2");
			GameServer.Request sent = Last(game, "as_send_mail");
			Assert.Equal("Hello", sent.Fields["subject"]);
			Assert.Equal("Raid tonight?", sent.Fields["content"]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F5_TheMailBoxListsTheMailsOneIsReadThenDeleted()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_mail_after_id", "{\"mail\":[{\"mailUID\":41,\"fromPlayerUID\":2001,\"fromPlayerName\":\"Bea\",\"subject\":\"Hi\",\"content\":\"Thanks for the help\"},"
				+ "{\"mailUID\":42,\"fromPlayerUID\":2002,\"fromPlayerName\":\"Cid\",\"subject\":\"Raid\",\"content\":\"Tonight at nine\"}]}");
			Home(game).Do("tap AS_MainButtonBarClass MailButtonClick", "wait 2");
			Assert.Equal(new[] { 41, 42 }, AS_GlobalData.Instance.mailList.Select(m => m.mailUID));
			Assert.Equal(2, Rows("MailLayer(Clone)"));	// the mails' rows alone, not their template
			// #2 opens the second mail, 42.
			game.Do("tap AS_MailButtonClass#2 OpenButtonClick", "wait 1");
			Assert.Contains("Tonight at nine", EngineConsole.Screen());
			game.Do("tap AS_MailDialogClass DeleteButtonClick", "wait 2");
			Assert.Equal("42", Last(game, "as_delete_mail").Fields["mailUID"]);
			Assert.Equal(new[] { 41 }, AS_GlobalData.Instance.mailList.Select(m => m.mailUID));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F6_APresentIsReceivedAndShown()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gift_after_id", Gifts);
			// newMoney is the player's money after receiving, and it replaces playerMoney.
			game.Reply("as_receive_gift", "{\"money\":1000,\"newMoney\":26000}");
			Home(game).Do("tap AS_MainButtonBarClass PresentButtonClick", "wait 2");
			Assert.Equal(new[] { 31, 32, 33 }, AS_GlobalData.Instance.giftList.Select(g => g.giftUID));
			Assert.DoesNotContain("FilterMenu/", EngineConsole.Screen());	// until the Filter button opens it
			Assert.Equal(3, Rows("PresentLayer(Clone)"));	// the gifts' rows alone, not their template
			game.Do("tap AS_PresentButtonClass ReceiveButtonClick", "wait 2");
			Assert.Equal("31", Last(game, "as_receive_gift").Fields["giftUID"]);
			Assert.Equal(26000, AS_GlobalData.Instance.playerData.playerMoney);
			Assert.Equal(new[] { 32, 33 }, AS_GlobalData.Instance.giftList.Select(g => g.giftUID));
			Assert.NotNull(AS_PresentDialogClass.instance);
			Assert.False(AS_PresentDialogClass.instance.transform.Find("Single/DummyResource/Point/Name").gameObject.activeSelf);	// money: the coin, not the friend points' name

			game.Reply("as_receive_gift", "{\"result\":0,\"promptMsg\":\"Gift expired\"}");	// Receive all: the first refused, the rest not sent
			game.Do("tap AS_PresentDialogClass OKButtonClick", "wait 1", "tap AS_PresentClass ReceiveAllPresent", "wait 2");
			// 31 comes from the first Receive. 32 is the one refused in Receive all, and 33 is
			// never sent after the refusal.
			Assert.Equal(new[] { "31", "32" }, game.Server.Received.Where(r => r.Name == "as_receive_gift").Select(r => r.Fields["giftUID"]));
			Assert.Null(AS_PresentDialogClass.instance);		// nothing received: nothing shown as received

			// The limit leaves room for one more item, but the potion gift holds two.
			AS_GlobalData.Instance.playerData.itemListLimit = AS_GlobalData.Instance.GetTotalItemCount() + 1;	// room for one item: the two potions do not fit
			game.Do("wait 2", "tap AS_PresentClass FilterButton", "tap AS_PresentClass CheckBoxItem", "tap AS_PresentClass ReceiveAllPresent");
			Assert.Contains("Message/Text: Your item bag is full.", EngineConsole.Screen());	// ST.sys(977): nothing received, the gifts kept
			Assert.Empty(Engine.Exceptions);
		}
	}

	// F6: an expired gift is left out of the box, and the rows it leaves close up with no gap
	[Fact]
	public void F6_AnExpiredGiftLeavesNoGapInTheBox()
	{
		using (var game = new TestGame(server: true))
		{
			// Only the "Event reward" gift gets an endTime, 1000 seconds after 1970, which is long
			// past. The money and character gifts stay.
			game.Reply("as_get_gift_after_id", Gifts.Replace("\"subject\":\"Event reward\",", "\"subject\":\"Event reward\",\"endTime\":1000,"));
			Home(game).Do("tap AS_MainButtonBarClass PresentButtonClick", "wait 2");
			Transform content = GameObject.Find("PresentLayer(Clone)/ScrollableArea/contentContainer").transform;
			// With the potion gift dropped, two rows remain at -0.12 and -0.32. Leaving a gap
			// would put the second at -0.52.
			Assert.Equal(new[] { -0.12f, -0.32f }, content.Cast<Transform>().Where(r => r.gameObject.activeSelf).Select(r => r.localPosition.y).OrderByDescending(y => y).ToArray());	// 0.2 apart, from the top
			Assert.Empty(Engine.Exceptions);
		}
	}

	// F6: a present that ends within a day shows the hours left
	[Fact]
	public void F6_APresentEndingWithinADayShowsTheHoursLeft()
	{
		using (var game = new TestGame(server: true))
		{
			// Home is reached first so that serverTSOffset holds the server's offset before the
			// end time is worked out from it.
			Home(game);
			// The end is the server's "now" plus five hours, in seconds since 1970.
			long end = (long)(System.DateTime.Now.AddSeconds(-AS_GlobalData.Instance.serverTSOffset).AddHours(5) - new System.DateTime(1970, 1, 1)).TotalSeconds;
			// This reply is set after home because the gifts are fetched only when the present box
			// is opened.
			game.Reply("as_get_gift_after_id", "{\"gift\":[{\"giftUID\":31,\"subject\":\"Login bonus\",\"money\":1000,\"endTime\":" + end + "}]}");
			game.Do("tap AS_MainButtonBarClass PresentButtonClick", "wait 2");
			Assert.Contains("(5 hours left)", EngineConsole.Screen());
		}
	}

	// ---- rules ----

	[Fact]
	public void FavouritesPastTheLimitAreNotMarkedAndTheChoiceIsSent()
	{
		using (var game = new TestGame(server: true))
		{
			// With a limit of one, the second friend tapped cannot become a favourite.
			game.Reply("as_get_all_friend", Friends.Replace("]}", "],\"favLimit\":1}"));
			Home(game).Do("tap AS_MainButtonBarClass FriendButtonClick", "wait 2", "tap AS_FriendsClass FavSelectModeButtonClick",
				"tap AS_FriendButtonClass#1 ButtonClick", "tap AS_FriendButtonClass#2 ButtonClick", "tap AS_FriendsClass FavSelectCompleteButtonClick", "wait 2");
			Assert.Equal(new[] { 2001 }, AS_GlobalData.Instance.favFriendIdList);
			// The chosen UIDs are sent as a JSON array.
			Assert.Equal("[2001]", Last(game, "as_update_fav_friends").Fields["favFriendIDs"]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AnIDThatIsNobodysOrOnesOwnFindsNoOne()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_find_player_by_id", "{\"player\":{\"UID\":0}}");
			Home(game).Do("tap AS_MainButtonBarClass FriendFindButtonClick", "wait 2", "tap AS_FriendFindClass IDKeyboardClick", "type 9999", "tap AS_FriendFindClass FindButtonClick");
			Assert.Contains(ST.s(1300504), EngineConsole.Screen());
			game.Do("wait 1", "tap AS_FriendFindClass IDKeyboardClick", "type 1001", "tap AS_FriendFindClass FindButtonClick");
			Assert.Contains(ST.s(1300516), EngineConsole.Screen());
			// Only the search for 9999 reaches the server. The player's own ID, 1001, is turned
			// away before any request is made.
			Assert.Single(game.Server.Received, r => r.Name == "as_find_player_by_id");
			Assert.Null(Last(game, "as_request_friend"));
		}
	}

	[Fact]
	public void AMailWithoutASubjectIsNotSent()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_all_friend", Friends);
			Home(game).Do("tap AS_MainButtonBarClass FriendButtonClick", "wait 2", "tap AS_FriendButtonClass ButtonClick", "tap AS_FriendsClass MailButtonClick",
				"tap AS_MailDialogClass ContentKeyboardClick", "type Raid tonight?", "tap AS_MailDialogClass SendButtonClick", "wait 2");
			Assert.Null(Last(game, "as_send_mail"));
		}
	}

	[Fact]
	public void ReceiveAllTakesTheFilteredKindThenEveryGiftLeft()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_gift_after_id", Gifts);
			Home(game).Do("tap AS_MainButtonBarClass PresentButtonClick", "wait 2", "tap AS_PresentClass FilterButton", "tap AS_PresentClass CheckBoxChar", "tap AS_PresentClass ReceiveAllPresent", "wait 2");
			Assert.Equal(new[] { "33" }, game.Server.Received.Where(r => r.Name == "as_receive_gift").Select(r => r.Fields["giftUID"]));
			Assert.True(AS_GlobalData.Instance.FindCharGain(7));
			game.Do("tap AS_PresentDialogClass OKButtonClick", "tap AS_PresentClass FilterButton", "tap AS_PresentClass CheckBoxAll", "tap AS_PresentClass ReceiveAllPresent", "wait 3");
			// The character gift, chosen by the filter, goes first. Receive all with every kind
			// then sends the two left, in box order.
			Assert.Equal(new[] { "33", "31", "32" }, game.Server.Received.Where(r => r.Name == "as_receive_gift").Select(r => r.Fields["giftUID"]));
			Assert.Equal(2, TestGame.Shown(GameObject.Find("PresentDialog(Clone)/Multi/ScrollableArea").GetComponent<tk2dUIScrollableArea>().contentContainer.transform));	// the 2 gifts alone, in the content the list scrolls
			Assert.False(GameObject.Find("PresentDialog(Clone)/Multi/ScrollableArea/Content/Dummy(Clone)/Point(Clone)").transform.Find("Name").gameObject.activeSelf);	// the money's coin without the friend points' name
			Assert.Empty(AS_GlobalData.Instance.giftList);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
