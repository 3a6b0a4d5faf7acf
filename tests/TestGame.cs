// Test helper: a fresh engine and temporary folders per test, the scenes registered through Game/'s registry,
// the console's commands, and (when asked) the game server stand-in in-process on a free port, with its replies and
// files folders; what the console prints is kept in Output.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each instance resets the engine's shared, static state (its writers, Reset, the singletons),
/// which is why the assembly runs tests one at a time.
/// </summary>
public sealed class TestGame : IDisposable
{
	/// <summary>
	/// A new folder per instance; the server's folders sit beside it as Data + "-server", so
	/// Dispose deletes both.
	/// </summary>
	public readonly string Data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter output = new StringWriter();
	public readonly Settings Settings;
	public readonly GameServer Server;
	public readonly string Replies, Files;

	public TestGame(bool server = false)
	{
		string[] args = { "--data", Data };
		if (server)
		{
			Replies = Path.Combine(Data + "-server", "replies");
			Files = Path.Combine(Data + "-server", "files");
			Directory.CreateDirectory(Replies);
			Directory.CreateDirectory(Files);
			// Port 0 lets the system choose a free port; Server.Url carries the one chosen. The
			// server's log is dropped so Output holds only what the console prints.
			Server = new GameServer(0, Replies, Files) { Log = TextWriter.Null }.Start();
			args = new[] { "--data", Data, "--server", Server.Url, "--event-data", Server.Url, "--patch", Server.Url };
		}
		Settings = Settings.Parse(args);
		// Out and Log are set before Reset, so whatever the engine writes from then on lands in
		// Output or is dropped.
		Engine.Out = output;
		Engine.Log = TextWriter.Null;
		Engine.Reset(Data);
		Scenes.Register(Settings);
	}

	public string Output { get { return output.ToString(); } }

	/// <summary>What the server stand-in adds to its reply to /name.php.</summary>
	public void Reply(string name, string json) { File.WriteAllText(Path.Combine(Replies, name + ".json"), json); }

	/// <summary>Sets these top-level keys ("\"key\": value, ...") in that reply, the others kept.</summary>
	public void ReplyKeys(string name, string keys)
	{
		string file = Path.Combine(Replies, name + ".json");
		var reply = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file)).AsObject();
		// DeepClone is needed because a JsonNode can have only one parent, and these values still
		// belong to the parsed keys object. The reply file must already exist, from Reply or
		// StartReplies.
		foreach (var key in System.Text.Json.Nodes.JsonNode.Parse("{" + keys + "}").AsObject()) reply[key.Key] = key.Value.DeepClone();
		File.WriteAllText(file, reply.ToJsonString());
	}

	/// <summary>The text of a table the game ships (its path beside the binaries, e.g. StreamingAssets/Data/AS_QuestInfo.json).</summary>
	public static string Shipped(string path) { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)); }

	/// <summary>A table as a past download left it on the device (Data/GameData/name.unity3d, the bundle's header before its text).</summary>
	public void Downloaded(string name, string json)
	{
		Directory.CreateDirectory(Path.Combine(Data, "GameData"));
		File.WriteAllText(Path.Combine(Data, "GameData", name + ".unity3d"), "UnityFS\0\0\0\0\u00065.x.x\0" + json);
	}

	/// <summary>Loads a scene as the start does, then runs the console commands.</summary>
	public TestGame Start(string scene = Scenes.First, params string[] commands)
	{
		Engine.LoadScene(scene);
		// a saved player started past the title has the tutorial's quests cleared, as his enter-game reply says
		if (savedPlayer && scene != Scenes.First && scene != "AS_TitleScene")
			for (int quest = 1000; quest <= 1003; quest++) AS_GlobalData.Instance.AddClearQuest(quest);
		return Do(commands);
	}

	/// <summary>The server's replies and files for the start (tests/replies: enter game with the player Aki, his three
	/// characters, party and items, the characters, the date, a new player; tests/files: the patch list and its files).</summary>
	public void StartReplies()
	{
		foreach (string folder in new[] { "replies", "files" })
		{
			string from = Path.Combine(AppContext.BaseDirectory, folder);
			foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(folder == "replies" ? Replies : Files, Path.GetRelativePath(from, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to, true);
			}
		}
	}

	/// <summary>Saves a player in the --data folder as the game does (AS_GlobalData.Save: the base data with his UID and
	/// name, and his data), through a throwaway AS_GlobalData that is gone before the start, with the files of his
	/// downloads. Call before Start: the
	/// "Data" object the first scene builds loads him, so a start from the title goes on to loading and home, and
	/// Start("AS_HomeScene") starts from home with him, e.g. game.SavedPlayer().Start("AS_HomeScene", "wait 2").</summary>
	bool savedPlayer;

	/// <summary>
	/// Call this after the constructor, since Engine.Reset runs there, and before Start.
	/// </summary>
	public TestGame SavedPlayer(int uid = 1001, string name = "Tester")
	{
		savedPlayer = true;
		AS_GlobalData saver = AS_GlobalData.Instance;
		saver.playerData.UID = uid;
		saver.playerData.playerName = name;
		saver.Save();
		// DestroyImmediate, not Destroy, so this instance is gone at once and the first scene
		// builds its own Data object, which loads the save.
		UnityEngine.Object.DestroyImmediate(saver.gameObject);
		// and the patch files his downloads left (tests/files/<folder>/<file>.unity3d, the folders the patch list names)
		string files = Path.Combine(AppContext.BaseDirectory, "files");
		foreach (string f in Directory.GetFiles(files, "*.unity3d", SearchOption.AllDirectories))
		{
			string to = Path.Combine(Data, Path.GetRelativePath(files, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to, true);
		}
		return this;
	}

	/// <summary>Quits (the console's quit) and starts the game again on the same data folder, from the first scene.</summary>
	public TestGame Restart(params string[] commands)
	{
		Do("quit");
		// The same Data folder is reset, so the save and downloads survive the restart. The scenes
		// are registered again, as in the constructor.
		Engine.Reset(Data);
		Scenes.Register(Settings);
		return Start(Scenes.First, commands);
	}

	public TestGame Do(params string[] commands)
	{
		foreach (string c in commands) EngineConsole.Execute(c);
		return this;
	}

	/// <summary>How many of its children show (a list's rows, not the hidden template they are copied from).</summary>
	public static int Shown(Transform parent) { return parent.Cast<Transform>().Count(t => t.gameObject.activeSelf); }

	/// <summary>Each shown row's parts (its icons) are its own, inside it, as Instantiate copies them from its template.</summary>
	public static void OwnParts<T>(params Func<T, Component>[] parts) where T : Component
	{
		// FindObjectsOfType returns only active objects. NotEmpty keeps an empty list from passing
		// with nothing checked.
		T[] rows = UnityEngine.Object.FindObjectsOfType<T>();
		Assert.NotEmpty(rows);
		foreach (T row in rows) Assert.All(parts, part => Assert.True(part(row).transform.IsChildOf(row.transform), row.name + "'s part is " + EngineConsole.PathOf(part(row).transform)));
	}

	public static T Find<T>(string objectName = null) where T : Component
	{
		// The first match in LiveObjects order is returned. A null name matches any object, and
		// null is returned when nothing matches.
		foreach (GameObject go in Engine.LiveObjects())
			if (objectName == null || go.name == objectName)
			{
				T[] found = go.GetComponents<T>();
				if (found.Length > 0) return found[0];
			}
		return null;
	}

	public void Dispose()
	{
		Engine.Out = Console.Out;
		Engine.Log = Console.Error;
		if (Server != null) Server.Stop();
		foreach (string dir in new[] { Data, Data + "-server" })
			try { if (Directory.Exists(dir)) Directory.Delete(dir, true); } catch (IOException) { }
	}
}
