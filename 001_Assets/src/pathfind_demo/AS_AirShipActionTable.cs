/*
 * Holds one airship action body, with its look, element, action and skill id lists and any nested
 * sub-bodies, and fills it from a JSON object. ParseActionJSONObject matches each key
 * case-insensitively and assigns the field it names. Unknown keys are ignored, and fields whose
 * key is absent keep their current value, so a clean reparse needs ResetAction first.
 */
using System ;
using System.Collections.Generic ;
using UnityEngine;
using Boomlagoon.JSON ;


//-----------------------------
// AS_AirShipActionTable
//-----------------------------

public class AS_AirShipActionDefine {
	private int		id = 0;
	public string	bodyName = "";
	public Vector3	bodyOffset;
	public float	bodyScale = 1f;
	/// <summary>
	/// Each sub-body is another instance of this class, so bodies can nest to any depth.
	/// </summary>
	public List<AS_AirShipActionDefine> subBodyList = new List<AS_AirShipActionDefine>();
	
	public int element = 0;
	public List<int> actionReal = new List<int>();
	public List<int> actionSchedule = new List<int>();
	public List<int> skillList = new List<int>();

	public void ResetAction()
	{
		bodyName = "";
		bodyOffset = new Vector3();
		bodyScale = 1f;
		subBodyList.Clear();
		element = 0;
		actionReal.Clear();
		actionSchedule.Clear();
		skillList.Clear();
	}
	
	public void ParseActionJSONObject(JSONObject jsonObject) {
		foreach (KeyValuePair<string, JSONValue> p in jsonObject) {
			if (string.Compare(p.Key, "bodyName", true) == 0) {
				bodyName = p.Value.Str;
			}
			else if (string.Compare(p.Key, "bodyOffset", true) == 0 || string.Compare(p.Key, "bodyPos", true) == 0) {
				// Both bodyOffset and bodyPos set the offset. Only an array value is read, and its
				// first three numbers become x, y and z.
				if (p.Value.Type == JSONValueType.Array) bodyOffset.Set( (float)p.Value.Array[0].Number, (float)p.Value.Array[1].Number, (float)p.Value.Array[2].Number);
			}
			else if (string.Compare(p.Key, "bodyScale", true) == 0) {
				bodyScale = (float)p.Value.Number;
			}
			else if (string.Compare(p.Key, "subBody", true) == 0) {
				if (p.Value.Type == JSONValueType.Array && p.Value.Array != null) {
					// A list is replaced only when its value is an array; any other type leaves
					// the earlier contents in place.
					subBodyList.Clear();
					foreach (JSONValue v in p.Value.Array) {
						AS_AirShipActionDefine body = new AS_AirShipActionDefine();
						// Each array element is read as an object and parsed into a fresh define
						// by this same method.
						body.ParseActionJSONObject(v.Obj);
						subBodyList.Add(body);
					}
				}
			}
			else if (string.Compare(p.Key, "element", true) == 0) {
				element = (int)AS_Define.ParseElement(p.Value.Str);
			}
			else if (string.Compare(p.Key, "actionReal", true) == 0) {
				if (p.Value.Type == JSONValueType.Array && p.Value.Array != null) {
					actionReal.Clear();
					// The (int) cast truncates toward zero, so 2.9 in the JSON becomes 2.
					foreach (JSONValue v in p.Value.Array) actionReal.Add((int)v.Number);
				}
			}
			else if (string.Compare(p.Key, "actionSchedule", true) == 0) {
				if (p.Value.Type == JSONValueType.Array && p.Value.Array != null) {
					actionSchedule.Clear();
					foreach (JSONValue v in p.Value.Array) actionSchedule.Add((int)v.Number);
				}
			}
			else if (string.Compare(p.Key, "skill", true) == 0) {
				if (p.Value != null && p.Value.Type == JSONValueType.Array && p.Value.Array != null) {
					skillList.Clear();
					foreach (JSONValue v in p.Value.Array) skillList.Add((int)v.Number);
				}
			}
		}
	}
}
