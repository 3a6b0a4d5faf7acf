// The network layer (AS_Client and its requests) against the game server stand-in, run in-process on a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class NetworkTests : IDisposable
{
	/// <summary>
	/// Each test gets its own game data folder, disposed together with the server in Dispose.
	/// </summary>
	readonly TestGame game = new TestGame();
	readonly string replies;
	readonly GameServer server;

	public NetworkTests()
	{
		// Reply writes <name>.json into this folder, for the server to answer the request of that
		// name.
		replies = Path.Combine(game.Data, "replies");
		Directory.CreateDirectory(replies);
		// Port 0 lets the server choose a port, and its Url becomes serverPath so the client posts
		// there; UID and checksum are the session values the first test expects in each post.
		server = new GameServer(0, replies, null) { Log = TextWriter.Null }.Start();
		AS_GlobalData.Instance.serverPath = server.Url;
		AS_GlobalData.Instance.playerData.UID = 77;
		AS_GlobalData.Instance.playerData.checksum = 123456789u;
	}

	public void Dispose()
	{
		server.Stop();
		game.Dispose();
	}

	static int FreePort()
	{
		// Port 0 makes the OS assign a free port, which is read and then released, so nothing
		// listens there afterwards; the timeout test relies on that.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	void Reply(string name, string json) { File.WriteAllText(Path.Combine(replies, name + ".json"), json); }

	/// <summary>Polls as the callers do: a frame, the timeout check, then CheckReply; false on a timeout.</summary>
	static bool Wait(AS_Client command, Func<bool> checkReply)
	{
		// 90 frames, which the exception message counts as 3 simulated seconds, so one frame
		// stands for 1/30 s; the timeout is checked before CheckReply, the order the callers use.
		for (int frame = 0; frame < 3 * 30; frame++)
		{
			Engine.Frame();
			if (command.IsTimeout()) return false;
			if (checkReply()) return true;
		}
		throw new TimeoutException("neither a reply nor a timeout in 3 simulated seconds");
	}

	static AS_ClientCharSell Sell(params int[] uids)
	{
		var command = new AS_ClientCharSell();
		// Execute sends the request; the assertion fails if the client times out before CheckReply
		// sees the reply.
		command.Execute(uids);
		Assert.True(Wait(command, command.CheckReply));
		return command;
	}

	[Fact]
	public void ARequestPostsTheSessionAndItsFields_AndTheReplyIsParsed()
	{
		Reply("as_char_sell", "{\"deletedCharUID\": [11, 12], \"newMoney\": 500}");
		// The 0 in the middle is posted as given, inside the JSON list in charUIDList.
		AS_ClientCharSell command = Sell(11, 0, 12);

		GameServer.Request sent = server.Received[0];
		Assert.Equal("as_char_sell", sent.Name);
		Assert.Equal("77", sent.Fields["UID"]);
		Assert.Equal("123456789", sent.Fields["checksum"]);
		Assert.Equal(AS_Define.CLIENT_VERSION, sent.Fields["version"]);
		Assert.Equal("[11,0,12]", sent.Fields["charUIDList"]);

		Assert.True(command.result);
		Assert.False(command.ParseError());
		Assert.Equal(new List<int> { 11, 12 }, command.deletedCharUID);
		// newMoney from the reply is written into the global player data, not only kept on the
		// command.
		Assert.Equal(500, AS_GlobalData.Instance.playerData.playerMoney);
	}

	[Fact]
	public void ARetrySendsTheSameSequenceNumber_ANewActionANewOne()
	{
		// NewSeqNo starts a new action; without it between the first two Sells, they count as one
		// action retried and both carry the same seqNo.
		AS_Client.NewSeqNo();
		Sell(1);
		Sell(1);
		AS_Client.NewSeqNo();
		Sell(1);

		List<GameServer.Request> sent = server.Received;
		Assert.Equal(sent[0].Fields["seqNo"], sent[1].Fields["seqNo"]);
		Assert.NotEqual(sent[1].Fields["seqNo"], sent[2].Fields["seqNo"]);
	}

	[Fact]
	public void AFailedResultCarriesThePromptMessage()
	{
		Reply("as_char_sell", "{\"result\": 0, \"promptMsg\": \"locked character\"}");
		AS_ClientCharSell command = Sell(5);

		Assert.False(command.result);
		Assert.False(command.ParseError());
		Assert.Equal("locked character", command.promptMsg);
	}

	[Fact]
	public void StatusKeys_ServerParseErrorIsAParseError_VersionFailAndBackTitleAreNot()
	{
		Reply("as_char_sell", "{\"result\": 0, \"serverParseError\": 1}");
		Assert.True(Sell(5).ParseError());

		Reply("as_char_sell", "{\"result\": 0, \"versionFail\": 1, \"backTitle\": 1}");
		AS_ClientCharSell command = Sell(5);
		Assert.False(command.ParseError());
		Assert.True(command.versionFail);
		Assert.True(command.backTitle);
	}

	[Fact]
	public void AServerThatDoesNotAnswerEndsInATimeout()
	{
		// No one listens on this port, so no reply comes and Wait returns false once IsTimeout is
		// true.
		AS_GlobalData.Instance.serverPath = "http://127.0.0.1:" + FreePort();

		var command = new AS_ClientCharSell();
		command.Execute(new[] { 5 });
		Assert.False(Wait(command, command.CheckReply));
		Assert.True(command.IsError());
		Assert.False(command.result);
	}

	[Fact]
	public void AReplyThatIsNotJsonIsAParseError()
	{
		// An HttpListener answers the single request with HTML, so a reply arrives but cannot be
		// parsed as JSON.
		int port = FreePort();
		var web = new HttpListener();
		web.Prefixes.Add("http://127.0.0.1:" + port + "/");
		web.Start();
		Task.Run(() =>
		{
			HttpListenerContext context = web.GetContext();
			byte[] page = Encoding.UTF8.GetBytes("<html>busy</html>");
			context.Response.OutputStream.Write(page, 0, page.Length);
			context.Response.Close();
		});
		AS_GlobalData.Instance.serverPath = "http://127.0.0.1:" + port;

		AS_ClientCharSell command = Sell(5);
		// The listener is closed only after Sell has read the reply; its task handles one context
		// and then ends.
		web.Close();
		Assert.True(command.ParseError());
		Assert.False(command.result);
	}
}
