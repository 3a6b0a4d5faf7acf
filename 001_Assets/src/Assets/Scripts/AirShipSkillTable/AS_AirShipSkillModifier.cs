/*
 * Holds flat stat adjustments for a skill, filled from a JSON object by matching hp, atk, def and
 * hel case-insensitively; keys that are absent leave their field unchanged, and other keys are
 * ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

[System.Serializable]
public class AS_AirShipSkillModifier{
	public float 		HP;
	public float		ATK;
	public float		DEF;
	public float		HEL;
	
	public void ParseJSONObject(JSONObject jsonObject){
		foreach(KeyValuePair<string, JSONValue> _JPair in jsonObject){
			if(string.Compare(_JPair.Key, "hp", true) == 0){
				HP = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "atk", true) == 0){
				ATK = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "def", true) == 0){
				DEF = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "hel", true) == 0){
				HEL = (float)_JPair.Value.Number;
			}
		}
	}
}
