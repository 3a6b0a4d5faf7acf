/*
 * Sends one mail to a target player. Execute resets result and UID, adds the target UID, subject
 * and content to the base request data, and sends it. ParseReply reads back the result flag, the
 * error flags, the prompt message and the UID, matching keys case-insensitively. It changes no
 * shared global state.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientSendMail : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;
    public AS_ClientSendMail()
    {
    }
    
    public void Execute(int targetUID, string subject, string content)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_send_mail.php";
        isWaiting = true;
        result = false;
        UID = 0;
        BuildData();
        // The target UID is sent as a string, while the subject and content are passed unchanged.
        AddField("targetUID", targetUID.ToString());
        AddField("subject", subject);
        AddField("content", content);
        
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
        // Only a nonzero "result" yields true; a reply without that key returns the false set in
        // Execute.
        return result;
    }
    #endregion
}
