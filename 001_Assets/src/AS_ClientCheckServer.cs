/*
 * Sends a server check request and reads the JSON reply into public fields. Execute sets the
 * endpoint URL, marks the request as waiting, clears result and sends it through the AS_Client
 * base. ParseReply then sets result, the base error flags, the prompt text and an optional notice,
 * and CheckReply reports on the reply.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientCheckServer : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	
	public bool showNotice  = false;
	public AS_Notice notice = null;

	public AS_ClientCheckServer()
	{
	}

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_check_server.php";
		isWaiting = true;
		// Only result is reset here, so promptMsg, showNotice and notice keep the last reply's
		// values when a new reply omits those keys.
		result = false;
		
		BuildData ();
		
		SendRequest_2 ();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> keyValue in jsonObject)
		{
			if (String.Compare (keyValue.Key, "result", true) == 0)
			{
				// Numeric flags are truncated to int, so any nonzero value such as 1 or 2 reads as
				// true.
				result = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "serverParseError", true) == 0)
			{
				serverParseError = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "versionFail", true) == 0)
			{
				versionFail = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "promptMsg", true) == 0)
			{
				promptMsg = keyValue.Value.Str;
			}
			else if (String.Compare (keyValue.Key, "showNotice", true) == 0)
			{
				showNotice = (int)keyValue.Value.Number != 0;
			}
			else if (String.Compare (keyValue.Key, "notice", true) == 0)
			{
				if (keyValue.Value.Type == JSONValueType.Object)
				{
					notice = new AS_Notice();
					AS_NoticeTable.Instance.ParseNoticeJSONObject(keyValue.Value.Obj, notice);
					// Regex.Unescape turns backslash escapes in the notice text, such as \n, into
					// the real characters.
					if (notice.valueStr != "" )notice.valueStr = Regex.Unescape(notice.valueStr);
				}
			}
			else if (String.Compare (keyValue.Key, "backTitle", true) == 0)
			{
				backTitle = (int)keyValue.Value.Number != 0;
			}
		}
		return result;
	}
}
