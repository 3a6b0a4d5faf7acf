// Stand-in for Unity's input: the on-screen keyboard (filled by the console's `type`), Input (no keys; the mouse
// button 0 and its position only while the console's `touch` holds a finger on an object; the console's `tap` stands
// in for the touchscreen's buttons), Screen and SystemInfo.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keyboards opened by game code stack up, and the console's text answers the most recent one
	/// first. Text typed while none is open waits for the next Open. The rest of input, screen and
	/// device data are fixed values.
	/// </summary>
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	public class TouchScreenKeyboard
	{
		public enum Status { Visible, Done, Canceled, LostFocus }
		static readonly List<TouchScreenKeyboard> open = new List<TouchScreenKeyboard>();
		static string pending;

		public string text;
		public bool done;
		public bool wasCanceled;
		public bool active;
		public Status status { get { return done ? Status.Done : wasCanceled ? Status.Canceled : Status.Visible; } }
		public static bool hideInput;
		public static bool isSupported { get { return true; } }
		public static bool visible { get { return open.Count > 0; } }
		public static Rect area { get { return new Rect(0, 0, 0, 0); } }
		public int characterLimit;

		public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type) { return Open(text, type, true, false, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection) { return Open(text, type, autocorrection, false, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline) { return Open(text, type, autocorrection, multiline, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure) { return Open(text, type, autocorrection, multiline, secure, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert) { return Open(text, type, autocorrection, multiline, secure, alert, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string placeholder)
		{
			var k = new TouchScreenKeyboard { text = text ?? "", active = true };
			open.Add(k);
			if (pending != null) { string p = pending; pending = null; Type(p); }
			return k;
		}

		/// <summary>The console's `type`: fills the open keyboard and closes it, or waits for the next one.</summary>
		public static void Type(string text)
		{
			if (open.Count == 0) { pending = text; return; }
			TouchScreenKeyboard k = open[open.Count - 1];
			open.RemoveAt(open.Count - 1);
			k.text = text;
			k.done = true;
			k.active = false;
		}
		internal static void ResetAll() { open.Clear(); pending = null; }
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, Menu = 319, Mouse0 = 323 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
	public enum IMECompositionMode { Auto, On, Off }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public static class Input
	{
		// the console's `touch`: the finger's state in this frame
		internal static bool fingerDown, fingerHeld, fingerUp;
		internal static Vector3 fingerPosition;
		public static Vector3 mousePosition { get { return fingerPosition; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		/// <summary>
		/// Unity throws for an index with no touch, but here any index gives a default Touch, and
		/// touchCount is always 0.
		/// </summary>
		public static Touch GetTouch(int i) { return new Touch(); }
		public static bool GetMouseButton(int b) { return b == 0 && fingerHeld; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && fingerDown; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && fingerUp; }
		public static bool GetKey(KeyCode k) { return false; }
		public static bool GetKeyDown(KeyCode k) { return false; }
		public static bool GetKeyUp(KeyCode k) { return false; }
		public static bool GetKeyDown(string k) { return false; }
		public static bool GetButtonDown(string b) { return false; }
		public static float GetAxis(string a) { return 0f; }
		public static bool anyKeyDown { get { return false; } }
		public static bool multiTouchEnabled { get; set; }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }
		public static IMECompositionMode imeCompositionMode { get; set; }
		public static Vector3 acceleration { get { return Vector3.zero; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed sizes, unlike Unity, which reports the real screen or window; SetResolution below
		/// changes nothing.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static float dpi { get { return 326f; } }
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;
		public static bool fullScreen { get; set; }
		public static void SetResolution(int w, int h, bool full) { }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class SystemInfo
	{
		/// <summary>
		/// Fixed values, where Unity reads them from the device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }
		public static string deviceModel { get { return "Linux stand-in"; } }
		public static string deviceName { get { return "stand-in"; } }
		public static string operatingSystem { get { return "Linux"; } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static int processorCount { get { return 4; } }
	}
}

namespace UnityEngine
{
	/// <summary>Game Center / Google Play sign-in (a sign-in service): never signed in; Authenticate answers false.</summary>
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(System.Action<bool> callback);
	}
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
			public void Authenticate(System.Action<bool> callback) { callback(false); }
		}
		public static ILocalUser localUser { get; } = new LocalUser();
		public static void ShowAchievementsUI() { }
	}
}
