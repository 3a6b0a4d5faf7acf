// Stand-in for Unity's web access: WWW, WWWForm and UnityEngine.Networking.UnityWebRequest. Real HTTP through .NET's
// HttpClient, and file:// from disk. A request is made in full when it is created (or sent), so it is done before the
// next frame and runs are deterministic. A downloaded bundle stands in as its main asset (see AssetBundle).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	/// <summary>One request, made at once: the answer's bytes, HTTP status and error (null when it succeeded).</summary>
	internal sealed class WebFetch
	{
		static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		public byte[] data = new byte[0];
		public long code;
		public string error;

		public WebFetch(string url, HttpContent body, Dictionary<string, string> headers, int timeoutSeconds)
		{
			try
			{
				if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					string path = url.Substring(url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? 7 : 5);
					while (path.StartsWith("//")) path = path.Substring(1);
					if (File.Exists(path)) { data = File.ReadAllBytes(path); code = 200; }
					else error = "Couldn't open file " + path;
					return;
				}
				var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = body };
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (var cancel = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : 30)))
				using (HttpResponseMessage response = client.Send(request, cancel.Token))
				{
					code = (long)response.StatusCode;
					var buffer = new MemoryStream();
					response.Content.ReadAsStream(cancel.Token).CopyTo(buffer);
					data = buffer.ToArray();
					if (code >= 400) error = code + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is IOException || e is UriFormatException
				|| e is InvalidOperationException || e is NotSupportedException || e is UnauthorizedAccessException)
			{
				error = e is OperationCanceledException ? "Request timeout" : e.Message;
			}
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			files.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		/// <summary>The body as Unity posts it: url-encoded, or multipart when binary data was added.</summary>
		internal HttpContent Content()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			var multi = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in fields) multi.Add(new StringContent(f.Value), f.Key);
			foreach (Tuple<string, byte[], string, string> f in files)
			{
				var part = new ByteArrayContent(f.Item2);
				part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.Item4);
				multi.Add(part, f.Item1, f.Item3);
			}
			return multi;
		}
	}

	/// <summary>A GET (or a POST of a form) made at creation; coroutines may `yield return` it.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly string address;
		readonly WebFetch fetch;
		AssetBundle bundle;

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			address = url;
			fetch = new WebFetch(url, form == null ? null : form.Content(), null, 0);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }

		public override bool keepWaiting { get { return !isDone; } }
		public string url { get { return address; } }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return fetch.error; } }
		public byte[] bytes { get { return fetch.data; } }
		public string text { get { return Encoding.UTF8.GetString(fetch.data).TrimStart('\uFEFF'); } }
		public Texture2D texture { get { var t = new Texture2D(); t.LoadImage(fetch.data); return t; } }
		public AudioClip GetAudioClip() { return new AudioClip(); }

		/// <summary>The downloaded bundle file as a bundle whose main asset is the file itself (null after an error).</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && fetch.error == null)
				{
					bundle = AssetBundle.LoadFromMemory(fetch.data);
					bundle.name = Path.GetFileNameWithoutExtension(address.Split('?')[0]);
				}
				return bundle;
			}
		}

		public void Dispose() { }
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] bytes;
		public byte[] data { get { return bytes; } }
		public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
	}

	/// <summary>A request made when it is sent (Send), done before the next frame.</summary>
	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		WebFetch fetch;

		public UnityWebRequest(string url) { this.url = url; }
		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

		public string url { get; set; }
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();
		public void SetRequestHeader(string name, string value) { headers[name] = value; }

		public AsyncOperation Send()
		{
			fetch = new WebFetch(url, null, headers, timeout);
			downloadHandler.bytes = fetch.data;
			return new AsyncOperation { done = true };
		}

		public bool isDone { get { return fetch != null; } }
		/// <summary>A failure to get an answer (no connection, timeout); an HTTP error status is not one.</summary>
		public bool isError { get { return fetch != null && fetch.error != null && fetch.code == 0; } }
		public long responseCode { get { return fetch == null ? -1 : fetch.code; } }
		public string error { get { return fetch == null ? null : fetch.error; } }
		public void Dispose() { }
	}
}
