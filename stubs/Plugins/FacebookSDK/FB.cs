// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity), a sign-in service: a plain stand-in with the
// members the scripts call. FB.Init calls back at once (initialised); the player is never signed in (IsLoggedIn is
// false and AccessToken.CurrentAccessToken null, as before a login), so every call answers at once with a cancelled
// result: Cancelled is true, a login, share, app request or app link has no Error, a Graph API call has the Error
// "not signed in".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST }

	public static class AppEventName
	{
		public const string ActivatedApp = "fb_mobile_activate_app";
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IAppLinkResult : IResult { string Url { get; } }

	/// <summary>The signed-in player's token; null while nobody is signed in (always, here).</summary>
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}

	public static class FB
	{
		sealed class Result : ILoginResult, IShareResult, IGraphResult, IAppRequestResult, IAppLinkResult
		{
			public string Error { get; set; }
			public string RawResult { get; set; }
			public bool Cancelled { get { return true; } }
			public IDictionary<string, object> ResultDictionary { get; set; }
			public string Url { get { return ""; } }
		}

		static FB() { Engine.ResetHooks.Add(() => IsInitialized = false); }

		static Result Cancelled() { return new Result { RawResult = "{\"cancelled\":true}", ResultDictionary = new Dictionary<string, object> { { "cancelled", true } } }; }

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() { }
		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback) { if (callback != null) callback(Cancelled()); }

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null) callback(Cancelled());
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
			Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			if (callback != null) callback(Cancelled());
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			if (callback != null) callback(Cancelled());
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
		{
			if (callback != null) callback(new Result { Error = "not signed in" });
		}
	}
}
