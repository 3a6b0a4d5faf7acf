// The start: does the host's part. It applies the settings the scenes would hold (from the command line),
// registers the scenes, loads the first one and runs the player loop on the console (see README.md).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Settings settings = Settings.Parse(args);
		Engine.Reset(settings.Data);
		Scenes.Register(settings);
		Engine.LoadScene(Scenes.First);
		EngineConsole.Run(Console.In);
		return 0;
	}
}

/// <summary>What the scenes would hold: the data folder and the server paths.</summary>
public class Settings
{
	public string Data = Path.Combine(Environment.CurrentDirectory, "data");
	public string Server = "http://127.0.0.1:8080/";
	public string EventData = "http://127.0.0.1:8080";
	public string Patch = "http://127.0.0.1:8080/";

	public static Settings Parse(string[] args)
	{
		var s = new Settings();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--data": s.Data = Path.GetFullPath(args[i + 1]); break;
				case "--server": s.Server = args[i + 1]; break;
				case "--event-data": s.EventData = args[i + 1]; break;
				case "--patch": s.Patch = args[i + 1]; break;
				default: throw new ArgumentException("unknown option " + args[i] + " (--data DIR, --server URL, --event-data URL, --patch URL)");
			}
		}
		return s;
	}
}
