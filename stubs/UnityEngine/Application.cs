// Stand-in for Unity's Application, Time, Debug, PlayerPrefs, SceneManager and the scripting attributes.
// Application.platform is LinuxPlayer; persistentDataPath is the folder the start gives; PlayerPrefs are saved there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
	}
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, Korean = 23, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

	public static class Application
	{
		/// <summary>
		/// Fixed, whatever machine runs it, unlike Unity, which reports the platform the player
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string persistentDataPath { get { return Engine.persistentDataPath; } }
		public static string streamingAssetsPath { get { return Path.Combine(Engine.ContentRoot, "StreamingAssets"); } }
		public static string dataPath { get { return Engine.ContentRoot.TrimEnd('/'); } }
		public static string temporaryCachePath { get { return Path.Combine(Engine.persistentDataPath, "Cache"); } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static string version { get { return "1.0.0"; } }
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static string identifier { get { return "com.advancedsaga.client"; } }
		public static string bundleIdentifier { get { return identifier; } }
		public static string productName { get { return "Advanced Saga"; } }
		/// <summary>
		/// Fixed, unlike Unity, which reads the device's language; internetReachability below
		/// likewise always answers a local network, never NotReachable.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; }
		public static string loadedLevelName { get { return Engine.CurrentScene; } }
		public static int loadedLevel { get { return Engine.CurrentSceneIndex; } }
		public static bool isLoadingLevel { get { return false; } }
		/// <summary>URLs the scripts opened (the browser is not run).</summary>
		public static readonly List<string> OpenedURLs = new List<string>();

		public static void LoadLevel(string name) { Engine.RequestScene(name, null); }
		public static void LoadLevel(int index) { Engine.RequestScene(Engine.SceneName(index), null); }
		public static AsyncOperation LoadLevelAsync(string name) { var op = new AsyncOperation(); Engine.RequestScene(name, op); return op; }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(Engine.SceneName(index)); }
		public static void OpenURL(string url) { OpenedURLs.Add(url); Engine.Out.WriteLine("open url: " + url); }
		/// <summary>
		/// Only prints: the loop goes on and no script gets OnApplicationQuit, unlike Unity's
		/// player, which shuts down; Engine.Quit sends that message.
		/// </summary>
		public static void Quit() { Engine.Out.WriteLine("application quit"); }
		public static void ExternalCall(string function, params object[] args) { }
	}

	public static class Time
	{
		static float scaled, unscaled;
		public static float timeScale = 1f;
		/// <summary>
		/// One fixed frame of simulated time (1/30 s) times timeScale, not the measured frame time
		/// Unity gives; maximumDeltaTime is kept but not applied here.
		/// </summary>
		public static float deltaTime { get { return Engine.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
		public static float maximumDeltaTime { get; set; } = 0.333f;
		public static float time { get { return scaled; } }
		public static float unscaledTime { get { return unscaled; } }
		/// <summary>
		/// Simulated unscaled time, not wall-clock time as in Unity, so WaitForSecondsRealtime also
		/// waits in frames.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaled; } }
		public static float timeSinceLevelLoad { get { return scaled - levelLoadTime; } }
		public static int frameCount { get; private set; }
		internal static float levelLoadTime;
		internal static void Advance(float dt) { scaled += dt * timeScale; unscaled += dt; frameCount++; }
		internal static void ResetClock() { scaled = unscaled = levelLoadTime = 0; frameCount = 0; timeScale = 1f; }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Engine.Log.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Engine.Log.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Engine.Log.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception e) { Engine.ReportException(e); }
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void Break() { }
	}

	/// <summary>Saved for real, as JSON in persistentDataPath/PlayerPrefs.json, on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Load()
		{
			values = File.Exists(FilePath)
				? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
				: new Dictionary<string, JsonElement>();
		}
		static void Set(string key, object v) { values[key] = JsonSerializer.SerializeToElement(v); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			JsonElement e;
			return values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		}
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			JsonElement e;
			return values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			JsonElement e;
			return values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); Save(); }
		public static void DeleteAll() { values.Clear(); Save(); }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	/// <summary>
	/// Only marks the class: AddComponent here adds no required component, unlike Unity, which adds
	/// any that is missing.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } public RequireComponent(Type a, Type b) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public struct Scene
	{
		/// <summary>
		/// Any Scene value, even a default one, reports the current scene and isLoaded true; in
		/// Unity a default Scene is not valid.
		/// </summary>
		public string name { get { return Engine.CurrentScene; } }
		public int buildIndex { get { return Engine.CurrentSceneIndex; } }
		public bool isLoaded { get { return true; } }
	}
	public static class SceneManager
	{
		public static void LoadScene(string name) { Engine.RequestScene(name, null); }
		/// <summary>
		/// The mode is dropped: Additive also unloads the current scene here, unlike Unity, which
		/// keeps it.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode) { Engine.RequestScene(name, null); }
		public static void LoadScene(int index) { Engine.RequestScene(Engine.SceneName(index), null); }
		public static AsyncOperation LoadSceneAsync(string name) { var op = new AsyncOperation(); Engine.RequestScene(name, op); return op; }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) { return LoadSceneAsync(name); }
		public static Scene GetActiveScene() { return new Scene(); }
	}
}
