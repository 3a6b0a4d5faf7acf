/*
 * Pulls mail newer than a given mail UID from the server and appends it to the shared global mail
 * list. Execute clears the result flag and sends the last mail UID. ParseReply matches keys
 * case-insensitively and ignores "UID". It turns each object in the "mail" array into an AS_Mail
 * through the global parser.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientGetMailAfterID : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public AS_ClientGetMailAfterID()
    {
    }

    public void Execute(int lastMailUID)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_get_mail_after_id.php";
        isWaiting = true;
        result = false;

        BuildData();
        AddField("mailUID", lastMailUID);
        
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
            }
            else if (String.Compare(pair.Key,"mail", true) == 0)
            {
                // A "mail" value that is not an array adds nothing, and elements that are not
                // objects are skipped.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue item in pair.Value.Array)
                    {
                        if (item.Type == JSONValueType.Object)
                        {
                            AS_Mail newMail = new AS_Mail();
                            AS_GlobalData.Instance.ParseMailJSONObject(item.Obj, newMail);
                            // Each parsed mail is appended as it is, with no UID check here, so
                            // the list grows by one for each object element in the array.
                            AS_GlobalData.Instance.mailList.Add(newMail);
                        }
                    }
                }
            }
        }
        // The returned flag comes only from the "result" key; if that key is missing, the method
        // returns the false set by Execute.
        return result;
    }
    #endregion
}
