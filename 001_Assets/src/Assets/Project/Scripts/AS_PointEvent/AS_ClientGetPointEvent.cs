/*
 * Requests one event's point total and rank from the server and stores them both on this client
 * and in the shared AS_GlobalData instance. Execute resets the waiting and result flags, adds the
 * event id to the request and sends it. ParseReply reads the reply JSON, and its return value is
 * the server's result flag.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetPointEvent : AS_Client 
{
	public int EventPoint = 0;
	public int EventRank = 0;


	public bool result = false;
	public string promptMsg = ""; 

    public AS_ClientGetPointEvent()
	{
        
	}
	
	public void Execute(int eventID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_point_event.php";
		
		isWaiting = true;
		result = false;

		BuildData();
		
		AddField("eventid", eventID.ToString());

		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObject)
		{
			if(string.Compare(kvpJSON.Key,"result",true) == 0)
			{
				// Keys match case-insensitively, and the number is truncated to int before the
				// nonzero test, so 0.5 reads as false.
				result = (int)kvpJSON.Value.Number != 0;
            }
			else if(string.Compare(kvpJSON.Key,"serverParseError",true) == 0) 
			{ 
				serverParseError = (int)kvpJSON.Value.Number != 0; 
            }
			else if(string.Compare(kvpJSON.Key,"versionFail",true) == 0) 
			{ 
				versionFail = (int)kvpJSON.Value.Number != 0; 
            }
			else if(string.Compare(kvpJSON.Key,"promptMsg",true) == 0) 
			{ 
				promptMsg = kvpJSON.Value.Str;
            }
			else if(string.Compare(kvpJSON.Key,"pointEvent",true) == 0)
			{
				if(kvpJSON.Value.Type == JSONValueType.Object)
				{
					foreach (KeyValuePair<string, JSONValue> jsonKVP in kvpJSON.Value.Obj)
					{
                        if(string.Compare(jsonKVP.Key,"Point",true) == 0)
						{
							// The point goes to both this field and the global copy; if pointEvent
							// is missing or not an object, both keep their earlier values.
							EventPoint = AS_GlobalData.Instance.PointEventPoint = (int)jsonKVP.Value.Number;
						}
						else if(string.Compare(jsonKVP.Key,"Rank",true) == 0)
						{
							EventRank = (int)jsonKVP.Value.Number;
							AS_GlobalData.Instance.PointEventRank = (int)jsonKVP.Value.Number;
						}
					}
				}
			}
        }
        
        return result;
    }
}
