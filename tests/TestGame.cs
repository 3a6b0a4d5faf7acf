// Test helper: a fresh engine and temporary folders per test, the scenes registered through Game/'s registry,
// and the console's commands; what the console prints is kept in Output.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class TestGame : IDisposable
{
	public readonly string Data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter output = new StringWriter();
	public readonly Settings Settings;

	public TestGame()
	{
		Settings = Settings.Parse(new[] { "--data", Data });
		Engine.Out = output;
		Engine.Log = TextWriter.Null;
		Engine.Reset(Data);
		Scenes.Register(Settings);
	}

	public string Output { get { return output.ToString(); } }

	/// <summary>Loads a scene as the start does, then runs the console commands.</summary>
	public TestGame Start(string scene = Scenes.First, params string[] commands)
	{
		Engine.LoadScene(scene);
		return Do(commands);
	}

	public TestGame Do(params string[] commands)
	{
		foreach (string c in commands) EngineConsole.Execute(c);
		return this;
	}

	public static T Find<T>(string objectName = null) where T : Component
	{
		foreach (GameObject go in Engine.LiveObjects())
			if (objectName == null || go.name == objectName)
			{
				T c = go.GetComponents<T>().Length > 0 ? go.GetComponents<T>()[0] : null;
				if (c != null) return c;
			}
		return null;
	}

	public void Dispose()
	{
		Engine.Out = Console.Out;
		Engine.Log = Console.Error;
		try { Directory.Delete(Data, true); } catch (IOException) { }
	}
}
