/*
 * Fetches one page of an event's leaderboard plus the caller's own standing. Execute sends the
 * event id, start and length. ParseReply then walks the reply: it fills RankSelf from the rankSelf
 * object and appends one AS_PointEventRank for each object in the rankList array. Unknown keys are
 * skipped, and fields absent from a reply keep their current values.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// One leaderboard row; ParseRankObject can fill every field, while the self entry gets only point
/// and rank.
/// </summary>
public class AS_PointEventRank
{
    public int charID;
    public int charLevel;
    public string name;
    public int point;
    public int rank;
	public int playerRank;
}

public class AS_ClientGetPointEventRank : AS_Client 
{
	public AS_PointEventRank RankSelf = new AS_PointEventRank();
	/// <summary>
	/// ParseRankList appends rows here in the order they appear in the reply.
	/// </summary>
	public List<AS_PointEventRank> RankList = new List<AS_PointEventRank>();

	public bool result = false;
	public string promptMsg = ""; 

    public AS_ClientGetPointEventRank()
	{
        
	}
	
	/// <param name="start">Count from 1</param>
	/// <param name="length">size of record</param>
	public void Execute(int eventID, int start, int length)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_point_event_rank.php";
		
		// Only isWaiting and result are reset here; RankSelf and RankList keep what earlier
		// replies put in them.
		isWaiting = true;
		result = false;
		
		BuildData();
		
		AddField("eventid", eventID.ToString());

		AddField("start", start.ToString());
		AddField("length", length.ToString());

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
			else if(string.Compare(kvpJSON.Key,"rankSelf",true) == 0) 
			{ 
				// A rankSelf value that is not a JSON object is ignored, which leaves RankSelf
				// unchanged.
				if(kvpJSON.Value.Type == JSONValueType.Object)
					ParseRankSelfObject(kvpJSON.Value.Obj);
			}
			  
			else if(string.Compare(kvpJSON.Key,"rankList",true) == 0) 
			{ 
				if(kvpJSON.Value.Type == JSONValueType.Array)
					ParseRankList(kvpJSON.Value.Array);
			}
        }
        
        return result;
    }
	
	void ParseRankSelfObject(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObject)
		{
			if(string.Compare(kvpJSON.Key,"point",true) == 0)
			{
				RankSelf.point = (int)kvpJSON.Value.Number;
            }
			else if(string.Compare(kvpJSON.Key,"rank",true) == 0)
			{
				RankSelf.rank = (int)kvpJSON.Value.Number;
            }
		}
	}
	
	void ParseRankList(JSONArray jsonArray)
	{
		for(int i = 0;i < jsonArray.Length;i++)
		{
            // Non-object elements are skipped, so an array of [object, null, object] yields two
            // rows, and list indices need not match array positions.
            if(jsonArray[i].Type == JSONValueType.Object)
            RankList.Add(ParseRankObject(jsonArray[i].Obj));
		}
	}
	
	AS_PointEventRank ParseRankObject(JSONObject jsonObject)
	{
		AS_PointEventRank rank = new AS_PointEventRank();
		
		foreach (KeyValuePair<string, JSONValue> kvpJSON in jsonObject)
		{
			if(string.Compare(kvpJSON.Key,"name",true) == 0)
			{
				rank.name = kvpJSON.Value.Str;
            }
			else if(string.Compare(kvpJSON.Key,"charid",true) == 0)
			{
				rank.charID = (int)kvpJSON.Value.Number;
            }
			else if(string.Compare(kvpJSON.Key,"charlevel",true) == 0)
			{
				rank.charLevel = (int)kvpJSON.Value.Number;
            }
			else if(string.Compare(kvpJSON.Key,"point",true) == 0)
			{
				rank.point = (int)kvpJSON.Value.Number;
            }
			else if(string.Compare(kvpJSON.Key,"rank",true) == 0)
			{
				rank.rank = (int)kvpJSON.Value.Number;
            }
			else if(string.Compare(kvpJSON.Key,"level",true) == 0)
			{
                // The reply's level key fills playerRank, while charlevel fills charLevel.
                rank.playerRank = (int)kvpJSON.Value.Number;
            }
        }
        
        return rank;
    }
}
