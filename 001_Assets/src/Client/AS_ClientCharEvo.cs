/*
 * Sends a character evolution request naming a base character, an evolution path and five food
 * characters, then applies the server's reply to global data. ParseReply reads the reply keys and
 * updates server time, money and the character data timestamp as each key arrives. It also
 * collects the new character and the UIDs of removed characters. Only when result is true is the
 * new character stored and the listed characters deleted from global data; the dirty flag is set
 * either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Holoville.HOTween;
using UnityEngine;

public class AS_ClientCharEvo : AS_Client
{
	public bool					result = false;
	public string				promptMsg = "";	
	public int					UID = 0;
	public AS_CharData			newChar = null;
	public List<int>			deletedCharUID = new List<int>();
	
	public AS_ClientCharEvo() : base()
	{

	}
	
	// ===
	
	public void Execute(int baseUID, int path, int[] foodUID)
	{		
		url = AS_GlobalData.Instance.serverPath + "/as_char_evo.php";
		
		isWaiting = true;
		result = false;
		UID = 0;
		
		// Emptied on each call because ParseReply only appends to this list.
		deletedCharUID.Clear();
		
		BuildData();
		AddField("charUID", baseUID.ToString());
		AddField("path", path.ToString());
		// foodUID must hold at least five entries, since indexes 0 to 4 are read without a length
		// check.
		AddField("food0", foodUID[0].ToString());
		AddField("food1", foodUID[1].ToString());
		AddField("food2", foodUID[2].ToString());
		AddField("food3", foodUID[3].ToString());
		AddField("food4", foodUID[4].ToString());
		
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> itr in jsonObject)
		{
			if (string.Compare("result", itr.Key, true) == 0)
			{
				result = (((int)itr.Value.Number) != 0);
			}
			else if (string.Compare("serverParseError",itr.Key, true) == 0)
			{
				serverParseError = (((int)itr.Value.Number) != 0);
			}
			else if (string.Compare("versionFail",itr.Key, true) == 0)
			{
				versionFail = (((int)itr.Value.Number) != 0);
			}
			else if (string.Compare("promptMsg",itr.Key, true) == 0)
			{
				promptMsg = itr.Value.Str;
			}			
			else if (string.Compare("UID",itr.Key, true) == 0)
			{
				UID = (int)itr.Value.Number;
			}
			else if (string.Compare("serverTS",itr.Key, true) == 0)
			{
				uint t = (uint)itr.Value.Number;
				AS_GlobalData.Instance.UpdateServerTime(t,false);
			}
			else if (string.Compare("newChar",itr.Key, true) == 0)
			{
				newChar = new AS_CharData();
				AS_GlobalData.Instance.ParseCharDataJSONObject(itr.Value.Obj, newChar);
			}
			else if (string.Compare("deletedCharUID",itr.Key, true) == 0)
			{
				// A value that is not an array is ignored, and inside the array only numeric
				// entries are kept, so a reply of [12, "x", 40] yields UIDs 12 and 40.
				if (itr.Value.Type == JSONValueType.Array)
				{
					IEnumerator<JSONValue> arrItr = itr.Value.Array.GetEnumerator();
					
					while (arrItr.MoveNext())
					{
						if (arrItr.Current.Type == JSONValueType.Number)
						{
							deletedCharUID.Add((int)arrItr.Current.Number);					
						}					
					}					
				}
			}			
			else if (string.Compare("newMoney",itr.Key, true) == 0)
			{
				AS_GlobalData.Instance.playerData.playerMoney = (int)itr.Value.Number;
			}
			else if (string.Compare("charDataTS",itr.Key, true) == 0)
			{
				AS_GlobalData.Instance.charDataTS = (int)itr.Value.Number;
			}			
		}
		
		// Server time, money and charDataTS above are applied even when result is false; only
		// adding the new character and the deletions wait for success.
		if (result == true)
		{
			if (newChar != null) AS_GlobalData.Instance.UpdateCharacter(newChar);
			
			foreach (int UID in deletedCharUID)
			{
				AS_GlobalData.Instance.DeleteCharacter(UID);
			}
		}
		
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}	
}
