/*
 * Sends a request to confirm a character's new terrain skill and applies the server's reply to the
 * shared AS_GlobalData state. Execute fills the request form and sends it, and ParseReply receives
 * the reply's JSON object and copies the keys it knows into the public fields and global data.
 * Callers poll CheckReply for the outcome.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

public class AS_ClientCharConfirmTerrain : AS_Client
{
	public bool result = false;
	public string	promptMsg = "";
	public int		UID = 0;
	
	public AS_CharData newChar = null;

	public AS_ClientCharConfirmTerrain()
	{
	}
	// ------------------------------------------------------------------
	public void Execute (int baseUID, int timestamp, int newTerrainSkillID)
	{
		InternalExecute(baseUID, timestamp, newTerrainSkillID);
	}
	// ------------------------------------------------------------------
	private void InternalExecute (int baseUID, int timestamp, int newTerrainSkillID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_confirm_terrain_skill.php";
		
		isWaiting = true;
		
		// Only result and UID are cleared before each request, so a reply that lacks those keys
		// reads as a failure with UID 0.
		result = false;
		UID = 0;

		BuildData();
		AddField("charUID", baseUID.ToString());
		AddField("timestamp", timestamp.ToString());
		AddField("newTerrainSkillID", newTerrainSkillID.ToString());

		SendRequest_2();
	}

	// ------------------------------------------------------------------
	public bool CheckReply ()
	{
		return InternalCheckReply(false);
	}
	// ------------------------------------------------------------------
	protected override bool ParseReply (Boomlagoon.JSON.JSONObject jsonObject)
	{
		// Keys are matched ignoring case, and numeric flags become true for any non-zero value;
		// for example, "Result": 2 sets result to true.
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key,"result", true)==0)
			{
				result = ((int)pair.Value.Number==0?false:true);
			}
			else if (string.Compare(pair.Key,"serverParseError", true)==0)
			{
				serverParseError = ((int)pair.Value.Number==0?false:true);
			}
			else if (string.Compare(pair.Key,"versionFail", true)==0)
			{
				versionFail = ((int)pair.Value.Number==0?false:true);
			}
			else if (string.Compare(pair.Key,"promptMsg", true)==0)
			{
				promptMsg = pair.Value.Str;
			}
			else if (string.Compare(pair.Key,"UID", true)==0)
			{
				UID = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"serverTS", true)==0)
			{
				uint v = (uint)pair.Value.Number;
				AS_GlobalData.Instance.UpdateServerTime(v, false);
			}
			else if (string.Compare(pair.Key,"newChar", true)==0)
			{
				newChar = new AS_CharData();
				AS_GlobalData.Instance.ParseCharDataJSONObject(pair.Value.Obj, newChar);
			}
			else if (string.Compare(pair.Key,"charDataTS", true)==0)
			{
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
			}
		}

		// The returned character replaces the stored one only on success, but server time and
		// charDataTS above are written whatever the result.
		if(result)
		{
			if(newChar!=null)
				AS_GlobalData.Instance.UpdateCharacter(newChar);
		}

		// This is set for every parsed reply, success or not, which marks the global data as
		// changed.
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
