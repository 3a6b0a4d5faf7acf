using UnityEngine;

// The debug log of the game's own messages.
public static class DebugConsole
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
