/*
 * Asks the server to rename the player and copies the returned name into the global player data.
 * Execute resets result, UID and charList, then sends the new name. ParseReply reads the reply's
 * keys case-insensitively and writes a "name" value straight to the global player name. The global
 * dirty flag is raised only when the result is true.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientRenamePlayer : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;
    /// <summary>
    /// Emptied on each Execute; within this class it is filled only by ParseCharDictJSONObject.
    /// </summary>
    public List<AS_CharData> charList = new List<AS_CharData>();
      
    public void Execute(string newName)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_rename_player.php";
        isWaiting = true;
        result = false;
        UID = 0;
        charList.Clear();

        BuildData();
        AddField("newName", newName);
        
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
            if (String.Compare(pair.Key, "result", true) == 0)
            {
                result = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key, "serverParseError", true) == 0)
            {
                serverParseError = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key, "versionFail", true) == 0)
            {
                versionFail = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key, "promptMsg", true) == 0)
            {
                promptMsg = pair.Value.Str;
            }
            else if (String.Compare(pair.Key, "UID", true) == 0)
            {
                UID = (int)pair.Value.Number;
            }	
            else if (String.Compare(pair.Key,"name", true) == 0)
            {
                // The name is written whenever the key is present, before the result check below
                // and regardless of its outcome.
                AS_GlobalData.Instance.playerData.playerName = pair.Value.Str;
            }             
        }

        if (result)
        {
            AS_GlobalData.Instance.isDirty = true;
        }
        return result;
    }
    /// <summary>
    /// Walks every value of the given object and ignores the keys. Each object-typed value becomes
    /// a new AS_CharData appended to charList, so a dictionary holding three character objects and
    /// one number adds three entries.
    /// </summary>
    private void ParseCharDictJSONObject(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (pair.Value.Type == JSONValueType.Object)
            {
                AS_CharData data = new AS_CharData();
                AS_GlobalData.Instance.ParseCharDataJSONObject(pair.Value.Obj, data);
                charList.Add(data);
            }
        }
    }
    #endregion
}
