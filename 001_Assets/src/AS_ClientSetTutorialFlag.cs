/*
 * Reports a tutorial flag for one quest ID to the server. The public Execute only forwards to
 * InternalExecute, which clears result and UID, adds the quest ID and sends the request.
 * ParseReply then reads the result, the error flags, the prompt message and the UID from the
 * reply.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSetTutorialFlag : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    /// <summary>
    /// This field is private and nothing in this class reads it, so callers cannot see the parsed
    /// UID.
    /// </summary>
    private int UID = 0;
    public AS_ClientSetTutorialFlag()
    {
    }

    public void Execute(int questID)
    {
        InternalExecute(questID);
    }

    private void InternalExecute(int questID)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_set_tutorial_flag.php";
        isWaiting = true;
        result = false;
        UID = 0;

        BuildData();
        // The quest ID is passed as an int, without being converted with ToString first.
        AddField("questID", questID);
        
        SendRequest_2();
    }
    
    #region State Machine    
    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }
    #endregion

    #region reply
    protected override bool ParseReply(JSONObject jsonObject) //Real parsing of response
    {
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (String.Compare(pair.Key,"result", true) == 0)
            {
                // Any nonzero number, after truncation to int, counts as success.
                result = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key,"serverParseError", true) == 0)
            {
                serverParseError = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key,"versionFail", true) == 0)
            {
                versionFail = ((int)pair.Value.Number == 0) ? false : true;
            }  
            else if (String.Compare(pair.Key,"promptMsg", true) == 0)
            {
                promptMsg = pair.Value.Str;
            }
            else if (String.Compare(pair.Key,"UID", true) == 0)
            {
                UID = (int) pair.Value.Number;
            }	
        }
        return result;
    }
    #endregion
}
