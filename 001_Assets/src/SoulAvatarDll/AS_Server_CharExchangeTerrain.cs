/*
 * Asks the server to exchange a character's terrain skill, sending the base character and one food
 * character, and records the outcome. Execute clears every output field, builds the form and sends
 * it. ParseReply fills the fields that describe the old and new skill and writes money and
 * charDataTS straight into AS_GlobalData. On success it also removes the consumed character from
 * global data. Callers poll CheckReply to see whether the reply has arrived.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

public class AS_ClientCharExchangeTerrain : AS_Client
{
	public bool result = false;
	public string	promptMsg = "";
	public int		UID = 0;

	public int		charUID = 0;
	public int		deletedCharUID = 0;
	public int		timestamp = 0;
	public int		oldTerrainSkillID = 0;
	public int		oldTerrainSkillLevel = 0;
	public int		newTerrainSkillID = 0;

	public AS_ClientCharExchangeTerrain()
	{
	}
	// ------------------------------------------------------------------
	public void Execute (int baseUID, int foodUID)
	{
		InternalExecute(baseUID, foodUID);
	}
	// ------------------------------------------------------------------
	private void InternalExecute (int baseUID, int foodUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_exchange_terrain_skill.php";
		
		isWaiting = true;
		
		// All outputs are zeroed first, so values from an earlier exchange cannot survive into a
		// reply that omits them.
		result = false;
		UID = 0;
		charUID = 0;
		deletedCharUID = 0;
		timestamp = 0;
		oldTerrainSkillID = 0;
		oldTerrainSkillLevel = 0;
		newTerrainSkillID = 0;
		
		BuildData();
		AddField("charUID", baseUID.ToString());
		// Only one food character is sent, under the key food0.
		AddField("food0", foodUID.ToString());
		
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
		// Matching ignores case, keys are handled in the order the reply lists them, and unknown
		// keys are ignored.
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
			else if (string.Compare(pair.Key,"charUID", true)==0)
			{
				charUID = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"deletedCharUID", true)==0)
			{
				deletedCharUID = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"timestamp", true)==0)
			{
				timestamp = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"oldTerrainSkillID", true)==0)
			{
				oldTerrainSkillID = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"oldTerrainSkillLevel", true)==0)
			{
				oldTerrainSkillLevel = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"newTerrainSkillID", true)==0)
			{
				newTerrainSkillID = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"newMoney", true)==0)
			{
				// Money is written as soon as this key appears, whatever the result, so a failed
				// reply that carries newMoney still changes the player's balance.
				AS_GlobalData.Instance.playerData.playerMoney = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key,"charDataTS", true)==0)
			{
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
			}
		}
		
		if(result)
		{
			// A zero value means the server named no consumed character, so deletion runs only on
			// success with a non-zero UID.
			if(deletedCharUID!=0)
				AS_GlobalData.Instance.DeleteCharacter(deletedCharUID);
		}
		
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
