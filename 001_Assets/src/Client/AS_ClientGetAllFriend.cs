/*
 * Fetches the player's whole friend list and favourites from the server and rebuilds the matching
 * global collections from the reply. Execute sends only the fields BuildData adds. ParseReply
 * walks the reply keys case-insensitively and replaces friendData, favFriendIdList and
 * favFriendLimit as each key appears, whether or not result is true.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Holoville.HOTween;
using UnityEngine;

public class AS_ClientGetAllFriend : AS_Client
{
	public bool result = false;
	public string promptMsg = "";	
	public int UID = 0;

	public AS_ClientGetAllFriend() : base()
	{
	
	}
	
	// ===
	
	public void Execute()
	{		
		url = AS_GlobalData.Instance.serverPath + "/as_get_all_friend.php";
		
		isWaiting = true;
		result = false;
		UID = 0;
		
		BuildData();
		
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
			else if (string.Compare("friend",itr.Key, true) == 0)
			{
				// Cleared before the type check, so a friend value that is not an array leaves the
				// list empty; entries inside the array that are not objects are skipped.
				AS_GlobalData.Instance.friendData.Clear();
				
				if (itr.Value.Type == JSONValueType.Array)
				{
					IEnumerator<JSONValue> arrItr = itr.Value.Array.GetEnumerator();
					
					while (arrItr.MoveNext())
					{
						if (arrItr.Current.Type == JSONValueType.Object)
						{
							AS_FriendData newFriend = new AS_FriendData();
							AS_GlobalData.Instance.ParseFriendDataJSONObject(arrItr.Current.Obj, 
									newFriend);
							
							AS_GlobalData.Instance.friendData.Add(newFriend);
						}
					}
				}
			}
			else if (string.Compare("favList",itr.Key, true) == 0)
			{
				AS_GlobalData.Instance.favFriendIdList.Clear();
				
				JSONHelper.JSONArrayToList(itr.Value.Array, AS_GlobalData.Instance.favFriendIdList);
				
				// Sorted ascending after loading, whatever order the server sent the IDs in.
				AS_GlobalData.Instance.favFriendIdList.Sort();
				
			}
			else if (string.Compare("favLimit",itr.Key, true) == 0)
			{
				AS_GlobalData.Instance.favFriendLimit = (int)itr.Value.Number;
			}
		}
		
		// Unlike the leader and evolution requests, this reply does not set isDirty.
		return result;
	}
}
