/*
 * Submits a binding code with a process value to the server and handles an optional inheritance
 * block in the reply. Execute adds the code and process fields to the base request data and sends
 * it. ParseReply sets the status fields. When backendInheritance is a JSON object, it records the
 * processed flag and inheritance UID and, only when processed, passes the object to the global
 * inheritance parser. The global data is marked dirty after every parse.
 */
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class AS_ClientUseBindingCode : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	/// <summary>
	/// Execute does not reset these fields, so a reused instance keeps values from an earlier
	/// reply.
	/// </summary>
	public bool isBackendInheritance = false;
	public bool isBackendInheritanceProcessed = false;
	public int inheritanceUID = 0;
	public bool isBackToTitle = false;

	public void Execute(string ItemCode, int process)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_use_binding_code.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();
		AddField("code", ItemCode);
		AddField("process", process);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> entry in jsonObject)
		{
			if (String.Compare(entry.Key, "result", true) == 0)
			{
				result = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "serverParseError", true) == 0)
			{
				serverParseError = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "versionFail", true) == 0)
			{
				versionFail = (int)entry.Value.Number != 0;
			}
			else if (String.Compare(entry.Key, "promptMsg", true) == 0)
			{
				promptMsg = entry.Value.Str;
			}
			else if (String.Compare(entry.Key, "UID", true) == 0)
			{
				UID = (int)entry.Value.Number;
			}
			else if (String.Compare(entry.Key, "backendInheritance", true) == 0)
			{
				// A non-object value, such as a number, is skipped and leaves all inheritance
				// fields unchanged.
				if (entry.Value.Type == JSONValueType.Object)
				{
					isBackendInheritance = true;

					JSONObject tmpObject = entry.Value.Obj;
					JSONValue jsonValue = null;

					jsonValue = tmpObject.GetValue("processed");
					if (jsonValue != null && jsonValue.Type == JSONValueType.Number)
					{
						isBackendInheritanceProcessed = (jsonValue.Number != 0);
					}

					jsonValue = tmpObject.GetValue("inheritanceUID");
					if (jsonValue != null && jsonValue.Type == JSONValueType.Number)
					{
						inheritanceUID = (int)jsonValue.Number;
					}

					if (isBackendInheritanceProcessed == true)
					{
						AS_GlobalData.ParseInheritanceObject(tmpObject);
					}
				}
			}
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
