/*
 * Sends a smelting request for a list of item IDs and applies the reply to AS_GlobalData:
 * currencies, ticket counts, smelting experience and level, and any resulting weapon. Execute
 * copies the current smelting experience and level into oldExp and oldLevel before sending, so the
 * caller can compare them with the values after the reply. ParseReply walks the reply keys
 * case-insensitively, logs the server's grade and rate diagnostics, sets isDirty and returns the
 * result flag.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;


public class MS_ClientSmeltWeapon : AS_Client {
	
  public string 	promptMsg;
  public MS_WeaponData weapon;
  public bool 	result=false;
  public int UID=0;
  /// <summary>
  /// Experience gained from this smelt, never negative. It is filled only when the reply carries
  /// newExp.
  /// </summary>
  public int addExp=0;
  public int oldExp= 0;
  public int oldLevel = 0;
  
	
  public MS_ClientSmeltWeapon(){
  }
	
	public void Execute(
		 		List<int> itemList
	)
	{
		url = AS_GlobalData.Instance.serverPath+ "/as_smelt_weapon.php";
		
		isWaiting=true;
		
		result = false;
		UID = 0;
		
		// Captured before the request so they still hold the pre-smelt values after ParseReply
		// overwrites the player data.
		oldExp= AS_GlobalData.Instance.playerData.smeltingExp;
		oldLevel = AS_GlobalData.Instance.playerData.smeltingLevel;
		
		BuildData();
		
		// The item IDs are sent under the input field as an integer list.
		AddFieldIntList("input",itemList);
	
		
		SendRequest_2();

	}

  public bool CheckReply()
  {
	return InternalCheckReply (false);
  }

protected override bool ParseReply (JSONObject jsonObject)
{
	foreach(KeyValuePair<string, JSONValue> item in jsonObject)
	{
		
		if(string.Compare(item.Key,"result",true)==0){
			result = ((int)item.Value.Number == 0)?false:true;
		}else if(string.Compare(item.Key,"serverParseError",true)==0){
			serverParseError = ((int)item.Value.Number == 0)?false:true;
		}else if(string.Compare(item.Key,"versionFail",true)==0){
			versionFail = ((int)item.Value.Number == 0)?false:true;
		}else if(string.Compare(item.Key,"promptMsg",true)==0){
			promptMsg = item.Value.Str;
		}else if(string.Compare(item.Key,"UID",true)==0){
			UID = (int)item.Value.Number;
		}else if(string.Compare(item.Key,"magicStone",true)==0){
				AS_GlobalData.Instance.playerData.magicStone = (int)item.Value.Number;
		}else if(string.Compare(item.Key,"freeMagicStone",true)==0){
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)item.Value.Number;
		}else if(string.Compare(item.Key,"newMoney",true)==0){
			AS_GlobalData.Instance.playerData.playerMoney = (int)item.Value.Number;
		}else if(string.Compare(item.Key,"updatedItemArray",true)==0){
		}else if(string.Compare(item.Key,"updatedItem",true)==0){
			if(item.Value.Type == JSONValueType.Object){
			}
		}else if(string.Compare(item.Key,"updatedTicketArray",true)==0){
			// Tickets may come as an object keyed by ticket id or as an array of objects with id
			// and count. Ticket id 0 is skipped.
			if(item.Value.Type == JSONValueType.Object){
				foreach(KeyValuePair<string, JSONValue> ticketData in item.Value.Obj)
				{
						int exid=0;
						int.TryParse(ticketData.Key, out exid);
						if(exid!=0)
							AS_GlobalData.Instance.UpdateExGachaTicketCount(exid,(int)ticketData.Value.Number);
				}
			}else if(item.Value.Type == JSONValueType.Array){
				foreach(JSONValue arrayData in item.Value.Array)
				{
						int exid=0;
						int count=0;
						foreach(KeyValuePair<string, JSONValue> stringData in arrayData.Obj)
						{
						if(string.Compare(stringData.Key,"id",true)==0)
							exid=(int)stringData.Value.Number;
						else if(string.Compare(stringData.Key,"count",true)==0)
							count=(int)stringData.Value.Number;
						}
						if(exid!=0)
							AS_GlobalData.Instance.UpdateExGachaTicketCount(exid,count);
				}
			}
		}else if(string.Compare(item.Key,"weapon",true)==0){
				// The returned weapon is parsed, resolving its definition from MS_WeaponTable, and
				// appended to the local weapon list. It also stays in the weapon field for the
				// caller.
				weapon = new MS_WeaponData();
				weapon.ParseJSONObject(item.Value.Obj);
				
					AS_GlobalData.Instance.weaponData.Add(weapon);
		}else if(string.Compare(item.Key,"newExp",true)==0){
			// The gain is the new value minus the stored experience, read before that store is
			// overwritten. For example, 120 new against 100 stored gives 20, and a lower new value
			// is clamped to 0.
			addExp =  (int)item.Value.Number- AS_GlobalData.Instance.playerData.smeltingExp;
			if(addExp <0)
				addExp = 0;
			AS_GlobalData.Instance.playerData.smeltingExp = (int)item.Value.Number;
		}else if(string.Compare(item.Key,"smeltingLevel",true)==0){
			AS_GlobalData.Instance.playerData.smeltingLevel = (int)item.Value.Number;
		}else if(string.Compare(item.Key,"logItemGrade",true)==0){
			// These log-only keys change no state.
			AS_Log.Log("### Smelting item total grade " + item.Value.Number);
		}else if(string.Compare(item.Key,"logSmeltingLevel",true)==0){
			AS_Log.Log("### Smelting level " + item.Value.Number);
		}else if(string.Compare(item.Key,"logFinalGrade",true)==0){
			AS_Log.Log("### Smelting final grade " + item.Value.Number);
		}else if(string.Compare(item.Key,"logBaseRate",true)==0){
			AS_Log.Log("### Smelting base rate " + item.Value.Number);
		}else if(string.Compare(item.Key,"logRandomRate",true)==0){
			AS_Log.Log("### Smelting Rrandom rate " + item.Value.Number);
		}else if(string.Compare(item.Key,"logFinalRate",true)==0){
			AS_Log.Log("### Smelting final Rate " + item.Value.Number);
		}
	}
	
	// Marks the shared data as changed whichever keys arrived.
	AS_GlobalData.Instance.isDirty = true;
	
	return result;
}
	
}
