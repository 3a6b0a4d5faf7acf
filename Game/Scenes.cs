// The scene registry: each scene's root objects and the components on them, as the scene files hold them.
// Everything else a scene holds is a blank placeholder (see stubs/UnityEngine/Engine.cs).
using UnityEngine;

public static class Scenes
{
	/// <summary>The first scene (build index 0); its name never appears in the scripts.</summary>
	public const string First = "AS_LogoScene";

	public static void Register(Settings settings)
	{
		Engine.RegisterScene(First, () => Engine.Root("Logo", typeof(AS_LogoClass)));

		// new player: the tutorial download (patch list and the tutorial's files), then the new game
		Engine.RegisterScene("AS_DownPatchTutorialScene", () => Engine.Root("DownLoadPatchTutorial", typeof(AS_DownLoadPatchTutorialClass)));
		Resources.RegisterPrefab("UIPrefabs/MessageConnect", typeof(AS_ConnectingMsgClass));	// the "connecting" layer of a request
	}
}
