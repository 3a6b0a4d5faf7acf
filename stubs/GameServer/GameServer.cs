// Stand-in for the game's server (a game's server: not rebuilt, a plain stand-in). An HTTP server on 127.0.0.1:
// a POST to /<name>.php answers a JSON object: "result": 1, every posted field echoed (numbers as numbers), then the
// keys of <replies>/<name>.json when that file exists (a key already there takes the file's value in its place).
// A GET serves the file of that path from the files folder (patch lists, data files, images), 404 if none.
// It prints one line per request. Run: GameServer --port 8080 [--replies DIR] [--files DIR]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class GameServer
{
	/// <summary>A request received: method, path, the endpoint name (for a .php POST) and the posted fields.</summary>
	public class Request
	{
		public string Method, Path, Name;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();
	}

	readonly string replies, files;
	readonly List<Request> received = new List<Request>();
	HttpListener listener;
	public int Port { get; private set; }
	public TextWriter Log = Console.Out;

	/// <summary>port 0: a free port (see Port after Start).</summary>
	public GameServer(int port, string replies, string files)
	{
		Port = port;
		this.replies = replies;
		this.files = files;
	}

	public string Url { get { return "http://127.0.0.1:" + Port; } }

	public List<Request> Received { get { lock (received) return new List<Request>(received); } }

	public GameServer Start()
	{
		if (Port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		listener = new HttpListener();
		listener.Prefixes.Add(Url + "/");
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
		return this;
	}

	public void Stop()
	{
		listener.Close();
	}

	void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
			try { Answer(context); }
			catch (Exception e) when (e is HttpListenerException || e is IOException) { }
		}
	}

	void Answer(HttpListenerContext context)
	{
		HttpListenerRequest http = context.Request;
		var request = new Request { Method = http.HttpMethod, Path = Uri.UnescapeDataString(http.Url.AbsolutePath) };
		string body = new StreamReader(http.InputStream, Encoding.UTF8).ReadToEnd();
		if (http.ContentType == null || !http.ContentType.StartsWith("application/x-www-form-urlencoded")) body = "";
		foreach (string pair in body.Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			request.Fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		string leaf = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
		if (request.Method == "POST" && leaf.EndsWith(".php")) request.Name = leaf.Substring(0, leaf.Length - 4);
		lock (received) received.Add(request);

		byte[] answer = null;
		string type = "application/octet-stream";
		if (request.Name != null)
		{
			answer = Encoding.UTF8.GetBytes(Reply(request).ToJsonString());
			type = "application/json";
		}
		else if (request.Method == "GET" && files != null)
		{
			string path = Path.Combine(files, request.Path.TrimStart('/'));
			if (File.Exists(path)) answer = File.ReadAllBytes(path);
		}

		HttpListenerResponse response = context.Response;
		response.StatusCode = answer == null ? 404 : 200;
		response.ContentType = type;
		answer = answer ?? new byte[0];
		response.ContentLength64 = answer.Length;
		response.OutputStream.Write(answer, 0, answer.Length);
		response.Close();
		lock (Log) Log.WriteLine("{0} {1} {2}", request.Method, request.Path, response.StatusCode);
	}

	JsonObject Reply(Request request)
	{
		var reply = new JsonObject { ["result"] = 1 };
		foreach (KeyValuePair<string, string> f in request.Fields)
		{
			long l;
			double d;
			if (long.TryParse(f.Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l)) reply[f.Key] = l;
			else if (double.TryParse(f.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.IsFinite(d)) reply[f.Key] = d;
			else reply[f.Key] = f.Value;
		}
		string file = replies == null ? null : Path.Combine(replies, request.Name + ".json");
		if (file != null && File.Exists(file))
			foreach (KeyValuePair<string, JsonNode> e in JsonNode.Parse(File.ReadAllText(file)).AsObject())
				reply[e.Key] = e.Value == null ? null : e.Value.DeepClone();
		return reply;
	}

	public static int Main(string[] args)
	{
		int port = 8080;
		string replies = null, files = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--replies": replies = Path.GetFullPath(args[i + 1]); break;
				case "--files": files = Path.GetFullPath(args[i + 1]); break;
				default: Console.Error.WriteLine("usage: GameServer --port N [--replies DIR] [--files DIR]"); return 2;
			}
		}
		GameServer server = new GameServer(port, replies, files).Start();
		Console.WriteLine("game server on " + server.Url + "/");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
