using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// The base of every request to the game server: a form posted to url, whose JSON reply the subclass parses.
/// A caller polls CheckReply() once a frame and gives up when IsTimeout() (the reply is late, or the request failed).
/// </summary>
public abstract class AS_Client
{
	// the same number is sent again when a request is retried; a new action of the player takes a new one
	private static int seqNo = 0;

	protected string url = "";
	protected bool isWaiting = false;
	protected WWW www = null;
	protected float elapsedTime = 0.0f;
	protected bool isError = false;
	protected bool serverParseError = false;
	public bool versionFail = false;
	public bool backTitle = false;

	private WWWForm form = null;
	private bool replyParseError = false;

	public static void NewSeqNo()
	{
		seqNo++;
	}

	/// <summary>
	/// Starts the form with what the server needs of every request: who the player is, the player's checksum,
	/// the client version and the sequence number.
	/// </summary>
	protected void BuildData()
	{
		form = new WWWForm();
		form.AddField("UID", AS_GlobalData.Instance.playerData.UID);
		form.AddField("checksum", AS_GlobalData.Instance.playerData.checksum.ToString());
		form.AddField("version", AS_Define.CLIENT_VERSION);
		form.AddField("seqNo", seqNo);
	}

	protected void AddField(string key, string value)
	{
		form.AddField(key, value);
	}

	protected void AddField(string key, int value)
	{
		form.AddField(key, value);
	}

	protected void AddField(string key, float value)
	{
		form.AddField(key, value.ToString(CultureInfo.InvariantCulture));
	}

	protected void AddFieldJSON(string key, JSONArray value)
	{
		form.AddField(key, value.ToString());
	}

	protected void AddFieldJSON(string key, string json)
	{
		form.AddField(key, json);
	}

	protected void AddFieldIntList(string key, List<int> values)
	{
		JSONArray array = new JSONArray();
		foreach (int v in values) array.Add(v);
		form.AddField(key, array.ToString());
	}

	protected void SendRequest_2()
	{
		www = new WWW(url, form);
		elapsedTime = 0.0f;
		isError = false;
		replyParseError = false;
		serverParseError = false;
	}

	protected bool InternalCheckReply()
	{
		return InternalCheckReply(false);
	}

	/// <summary>
	/// True once the reply has come and been parsed. A failed request is not a reply: it is kept waiting with
	/// isError set, so that IsTimeout() sends the caller to its reconnect path. logReply writes the reply to the log.
	/// </summary>
	protected bool InternalCheckReply(bool logReply)
	{
		if (!isWaiting) return true;

		elapsedTime += Time.deltaTime;
		if (!www.isDone) return false;

		if (!string.IsNullOrEmpty(www.error))
		{
			if (!isError) AS_Log.Error(url + " : " + www.error);
			isError = true;
			return false;
		}

		string text = www.text;
		if (logReply) AS_Log.Log(url + " : " + text);
		isWaiting = false;

		JSONObject reply = JSONObject.Parse(text);
		if (reply == null)
		{
			replyParseError = true;
			AS_Log.Error(url + " : the reply is not JSON : " + text);
			return true;
		}

		// the status every reply may carry; a subclass need not read these itself
		foreach (KeyValuePair<string, JSONValue> e in reply)
		{
			if (e.Value.Type != JSONValueType.Number) continue;
			if (string.Compare(e.Key, "serverParseError", true) == 0) serverParseError = (int)e.Value.Number != 0;
			else if (string.Compare(e.Key, "versionFail", true) == 0) versionFail = (int)e.Value.Number != 0;
			else if (string.Compare(e.Key, "backTitle", true) == 0) backTitle = (int)e.Value.Number != 0;
		}

		ParseReply(reply);
		return true;
	}

	protected abstract bool ParseReply(JSONObject jsonObject);

	public bool IsTimeout()
	{
		return isWaiting && (isError || elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT);
	}

	/// <summary>The reply was not JSON, or the server could not read the request.</summary>
	public bool ParseError()
	{
		return replyParseError || serverParseError;
	}

	public bool IsError()
	{
		return isError;
	}

	public float GetElapsedTime()
	{
		return elapsedTime;
	}
}
