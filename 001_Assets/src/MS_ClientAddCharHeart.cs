/*
 * Asks the server to add heart to one character using a count of items, then applies the reply to
 * shared state. That state is the heart values in AS_GlobalData.charHeartList and the extra gacha
 * ticket count. Execute records the character UID so that ParseReply can map "newHeart" to that
 * character's sync group.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_ClientAddCharHeart : AS_Client
{
	/// <summary>
	/// Set in Execute and read in ParseReply; it keeps the value from the most recent Execute call.
	/// </summary>
	private int	CharUID;

	public List<AS_Gift>	giftList;
    public bool					result				= false;
    public string               promptMsg			= "";
    public string               errorMsg			= "";
		
	public void Execute(int charUID, int itemID, int count)
    {
        url					= AS_GlobalData.Instance.serverPath + "/as_add_char_heart.php";
        isWaiting			= true;
        result				= false;

        BuildData();
		CharUID				= charUID;
		AddField("charUID", charUID);
		AddField("itemID", itemID);
		AddField("itemCount", count);
        SendRequest_2();
	}

    public bool CheckReply()
    {
        return InternalCheckReply(true);
    }
	
	protected override bool ParseReply(JSONObject jsonObject)
    {
		int exID		= 0;
		int exCount		= 0;
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "result", true)==0)
			{
				result					= ((int)pair.Value.Number!=0);
			}
			else if(string.Compare(pair.Key, "serverParseError", true)==0)
			{
				serverParseError		= ((int)pair.Value.Number!=0);
			}
			else if(string.Compare(pair.Key, "versionFail", true)==0)
			{
				versionFail				= ((int)pair.Value.Number!=0);
			}
			else if(string.Compare(pair.Key, "promptMsg", true)==0)
			{
                promptMsg			= pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "newHeart", true)==0)
			{
				// The new value is stored under the character define's syncGroup, so every
				// character in that group sees it. The value is dropped if the character or its
				// define is not found, or if the group is 0.
				AS_CharData		cData	= AS_GlobalData.Instance.FindCharByUID(CharUID);
				if(cData!=null)
				{
					AS_CharacterDefine	cDef	= AS_CharacterTable.Instance.GetCharDefine(cData.ID);
					if(cDef!=null)
					{
						if(cDef.syncGroup>0)
						{
							if(AS_GlobalData.Instance.charHeartList.ContainsKey(cDef.syncGroup))
								AS_GlobalData.Instance.charHeartList[cDef.syncGroup]	= (int)pair.Value.Number;
							else
								AS_GlobalData.Instance.charHeartList.Add(cDef.syncGroup, (int)pair.Value.Number);
						}
					}
				}
			}
            else if (string.Compare(pair.Key, "heartList", true) == 0)
            {
                // Unlike the get-heart-value reply, this list is not cleared first: listed groups
                // are overwritten or added, and other groups keep their values. If newHeart names
                // the same group, whichever key is read later wins.
                foreach (KeyValuePair<string, JSONValue> element in pair.Value.Obj)
                {
                    int    groupID    = 0;
                    int.TryParse(element.Key, out groupID);
                    if(groupID > 0)
                    {
                        if(AS_GlobalData.Instance.charHeartList.ContainsKey(groupID))
                            AS_GlobalData.Instance.charHeartList[groupID]	= (int)element.Value.Number;
                        else
                            AS_GlobalData.Instance.charHeartList.Add(groupID, (int)element.Value.Number);
                    }
                }
            }
			else if(string.Compare(pair.Key, "gift", true)==0)
			{
				// Gift entries are skipped here, and this parser never fills giftList.
				continue;
			}
			else if(string.Compare(pair.Key, "exGachaTicketID", true)==0)
			{
				exID		= (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "newExGachaTicketCount", true)==0)
			{
				exCount		= (int)pair.Value.Number;
			}
		}
        
		// The ticket update waits until after the loop so the ID and the count can arrive in any
		// order. A missing count sends 0, and without a positive ID no update happens.
		if(exID>0)
			AS_GlobalData.Instance.UpdateExGachaTicketCount(exID, exCount);
		
		return result;
    }
}
