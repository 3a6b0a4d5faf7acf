// Friends, mail and presents (jobs F1-F6), from home with a saved player.
using System.Linq;
using UnityEngine;
using Xunit;

public class FriendsMailTests
{
	const string Pending = "next to mend";

	const string Friends = "{\"friend\":[{\"UID\":2001,\"playerName\":\"Bea\",\"playerRank\":12},{\"UID\":2002,\"playerName\":\"Cid\",\"playerRank\":30}]}";

	static TestGame Home(TestGame game)
	{
		return game.SavedPlayer(1001, "Aki").Start("AS_HomeScene", "wait 3");
	}

	static GameServer.Request Last(TestGame game, string name)
	{
		return game.Server.Received.LastOrDefault(r => r.Name == name);
	}

	[Fact(Skip = Pending)]
	public void F1_TheFriendListShowsTheServersFriendsAndDeletesOne()
	{
		using (var game = new TestGame(server: true))
		{
			game.Reply("as_get_all_friend", Friends);
			Home(game).Do("tap AS_MainButtonBarClass FriendButtonClick", "wait 2");
			Assert.NotNull(Last(game, "as_get_all_friend"));
			Assert.Equal(new[] { "Bea", "Cid" }, AS_GlobalData.Instance.friendData.Select(f => f.playerName));

			game.Do("tap AS_FriendButtonClass#2 ButtonClick", "tap AS_FriendsClass DeleteButtonClick", "tap AS_MessageDialogClass OKButtonClick", "wait 2");
			Assert.Equal("2002", Last(game, "as_delete_friend").Fields["friendUID"]);
			Assert.Equal(new[] { "Bea" }, AS_GlobalData.Instance.friendData.Select(f => f.playerName));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact(Skip = Pending)]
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

	[Fact(Skip = Pending)]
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
}
