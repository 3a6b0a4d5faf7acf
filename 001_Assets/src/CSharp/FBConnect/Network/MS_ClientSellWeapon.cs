/*
 * Sends a request to sell one weapon by UID and applies the server's reply to the shared
 * AS_GlobalData state. Execute resets the reply fields, records the weapon UID, builds the request
 * and posts it. ParseReply later reads the JSON, updates player money and gacha ticket counts,
 * then removes the weapon from the local list and marks the data dirty. CheckReply forwards to the
 * base client's InternalCheckReply.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_ClientSellWeapon : AS_Client {
	
  public string 	promptMsg;
  public bool 	result=false;
  public int UID=0;
  public int newMoney = 0;
  public int Weapon = 0;
  
	
  public MS_ClientSellWeapon(){
  }


	
	public void Execute(
		 		int weaponUID	
	)
	{
		url = AS_GlobalData.Instance.serverPath+ "/as_weapon_sell.php";
		
		isWaiting=true;
		
		result = false;
		UID = 0;
		// Kept so that ParseReply knows which weapon to remove locally.
		Weapon = weaponUID;
		newMoney=0;
		
		BuildData();
		
		AddField("weapon",weaponUID);
		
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
		}else if(string.Compare(item.Key,"newMoney",true)==0){
			// The returned amount is written straight into the player's money.
			AS_GlobalData.Instance.playerData.playerMoney = (int)item.Value.Number;
		}else if(string.Compare(item.Key,"updatedItemArray",true)==0){
		}else if(string.Compare(item.Key,"updatedItem",true)==0){
			if(item.Value.Type == JSONValueType.Object){
			}
		}else if(string.Compare(item.Key,"updatedTicketArray",true)==0){
			// Tickets may arrive as an object keyed by ticket id or as an array of objects with id
			// and count. Id 0, which includes unparsable keys, is skipped.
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
		}
	}
			
	AS_Log.Log("remove weaapon : " + Weapon);
	
	// Removes every local weapon whose UID matches the one sent in Execute, after all reply keys
	// are handled.
	AS_GlobalData.Instance.weaponData.RemoveAll(x => x.UID ==Weapon);
	
	AS_GlobalData.Instance.isDirty = true;
	
	return result;
	
}

}
