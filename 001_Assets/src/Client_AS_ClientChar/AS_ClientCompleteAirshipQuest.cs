/*
 * Sends the result of an airship quest to the server and applies the reply to the shared
 * AS_GlobalData state. Execute sets the URL, marks the request as waiting, and builds the form
 * from the quest ID, a 0/1 win flag and the selected points before sending it. ParseReply walks
 * the reply keys ignoring case. It keeps some results on this object: the result flag, the prompt
 * message, the rewards and the experience before and after. Currency, tickets, items and
 * timestamps go straight into AS_GlobalData, and new characters are stored only once the loop
 * ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;

public class AS_ClientCompleteAirshipQuest : AS_Client
{
    /// <summary>
    /// Reset to false in Execute, so it reads false until a reply with a nonzero result key is
    /// parsed; ParseReply also returns it.
    /// </summary>
    public bool result = false;

    public string promptMsg = "";
    public string errorMsg = "";

    public int UID = 0;

    int airshipQuestID = 0;
    int isWin = 0;

    /// <summary>
    /// Set only when the reply has a firstReward key; otherwise it keeps whatever object it held
    /// before.
    /// </summary>
    public AS_Gift firstReward;
    /// <summary>
    /// Replaced only when the reply carries reward as an array; without that key, entries from an
    /// earlier reply stay.
    /// </summary>
    public List<AS_Gift> reward = new List<AS_Gift>();

    /// <summary>
    /// Characters from the newCharacter array of the latest reply; cleared at the start of each
    /// parse.
    /// </summary>
    public List<AS_CharData> charList = new List<AS_CharData>();
    
    /// <summary>
    /// Experience under key 99 of shipDeviceExp before and after this quest; both start from the
    /// stored value, and newExp takes the deviceExp or device reply value.
    /// </summary>
    public int oldExp = 0;
    public int newExp = 0;

    public AS_ClientCompleteAirshipQuest()
    {
    }

    public void Execute(int questID, bool win, List<int> selectPoint)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_complete_airship_quest.php";

        isWaiting = true;

        airshipQuestID = questID;
        // Sent as an integer: true gives 1, false gives 0.
        isWin = win ? 1 : 0;


        result = false;

        BuildData();
        AddField("questID", questID);
        AddField("win", isWin);
        // A null selection is replaced by an empty list before it reaches AddFieldIntList.
        if (selectPoint == null)
            selectPoint = new List<int>();
        AddFieldIntList("selectPoint", selectPoint);
        
        
        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply(true);
    }

    protected override bool ParseReply(JSONObject jsonObject)
    {
        charList.Clear();
        
        // Both values start equal, so if the reply has no deviceExp or device key the gain reads
        // as zero.
        if (AS_GlobalData.Instance.airshipData.shipDeviceExp.ContainsKey(99)){
            newExp = oldExp = AS_GlobalData.Instance.airshipData.shipDeviceExp[99];
        }
        
        // Keys are matched ignoring case; any key not listed below is ignored.
        foreach (KeyValuePair<string, JSONValue> kvp in jsonObject) {
            if( string.Compare (kvp.Key, "result", true) == 0) {
                result = ((int)kvp.Value.Number != 0);

            } else if (string.Compare (kvp.Key, "serverParseError", true) == 0) {
                serverParseError = ((int)kvp.Value.Number != 0);

            } else if (string.Compare (kvp.Key, "versionFail", true) == 0) {
                versionFail = ((int)kvp.Value.Number != 0);

            } else if (string.Compare (kvp.Key, "promptMsg", true) == 0) {
                promptMsg = kvp.Value.Str;

            } else if (string.Compare (kvp.Key, "UID", true) == 0) {
                UID = (int)kvp.Value.Number;

            } else if (string.Compare (kvp.Key, "reward", true) == 0) {
                // Each array element is parsed as a gift object into a new AS_Gift, kept in reply
                // order.
                if (kvp.Value.Type == JSONValueType.Array && kvp.Value.Array != null) {
                    reward.Clear();
                    foreach(JSONValue s in kvp.Value.Array) {
                        AS_Gift g = new AS_Gift();
                        AS_GlobalData.Instance.ParseGiftJSONObject(s.Obj, g);
                        reward.Add(g);
                    }
                }
                
            } else if (string.Compare(kvp.Key, "newMoney", true) == 0) {
                AS_GlobalData.Instance.playerData.playerMoney = (int)kvp.Value.Number;
            } else if (string.Compare(kvp.Key, "newFreeMagicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "friendPointAdd", true) == 0) {
                AS_GlobalData.Instance.friendPointAdd = (int)kvp.Value.Number;

            } else if (string.Compare (kvp.Key, "newGacha", true) == 0) {
                AS_GlobalData.Instance.systemItem.gachaTicket = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "newStamina", true) == 0) {
                AS_GlobalData.Instance.systemItem.staminaTicket = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "newContinue", true) == 0) {
                AS_GlobalData.Instance.systemItem.continueTicket = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "newEnergy", true) == 0) {
                AS_GlobalData.Instance.systemItem.energyTicket = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "newQuest", true) == 0) {
                AS_GlobalData.Instance.systemItem.questTicket = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "newCharacter", true) == 0) {
                if (kvp.Value.Type == JSONValueType.Array){
                    foreach (JSONValue s in kvp.Value.Array){
                        // Elements that are not JSON objects are skipped.
                        if (s.Type == JSONValueType.Object ) {
                            AS_CharData c = new AS_CharData();
                            AS_GlobalData.Instance.ParseCharDataJSONObject(s.Obj, c);
                            charList.Add(c);
                        }
                    }
                }

            } else if (string.Compare (kvp.Key, "charDataTS", true) == 0) {
                AS_GlobalData.Instance.charDataTS = (int)kvp.Value.Number;
                
            } else if (string.Compare (kvp.Key, "updatedItemArray", true) == 0) {
                if (kvp.Value.Type == JSONValueType.Object ) {
                    // Each key is an item ID as a string and its value the new count, e.g. {"12":
                    // 5} calls UpdateItemCount(12, 5); keys that do not parse as integers are
                    // skipped.
                    foreach(KeyValuePair<string, JSONValue> item in kvp.Value.Obj){
                        KeyValuePair<string, JSONValue> itemKvp = item;
                        int itemID = 0;
                        if (int.TryParse(itemKvp.Key, out itemID))
                            AS_GlobalData.Instance.UpdateItemCount(itemID, (int)itemKvp.Value.Number);
                    }
                }
            } else if (string.Compare (kvp.Key, "updatedTicketArray", true) == 0) {
                if (kvp.Value.Type == JSONValueType.Object ) {
                    foreach(KeyValuePair<string, JSONValue> item in kvp.Value.Obj) {
                        KeyValuePair<string, JSONValue> itemKvp = item;
                        int itemID = 0;
                        if (int.TryParse(itemKvp.Key, out itemID))
                            AS_GlobalData.Instance.UpdateExGachaTicketCount(itemID, (int)itemKvp.Value.Number);
                    }
                }
                
            } else if (string.Compare (kvp.Key, "firstReward", true) == 0) {
                firstReward = new AS_Gift();
                AS_GlobalData.Instance.ParseGiftJSONObject(kvp.Value.Obj, firstReward);
                
            } else if (string.Compare (kvp.Key, "deviceExp", true) == 0 || string.Compare (kvp.Key, "device", true) == 0 ) {
                // E.g. stored 120 and reply 150: oldExp becomes 120, the stored entry becomes 150
                // and newExp is 150; if key 99 is missing, an entry is added with newExp.
                newExp = (int)kvp.Value.Number;
                if (AS_GlobalData.Instance.airshipData.shipDeviceExp.ContainsKey(99) ){
                    oldExp = AS_GlobalData.Instance.airshipData.shipDeviceExp[99];
                    AS_GlobalData.Instance.airshipData.shipDeviceExp[99] = newExp;
                }else
                    AS_GlobalData.Instance.airshipData.shipDeviceExp.Add(99, newExp);
                
            }
        }

        // Stored after the loop, so every parsed character is kept whatever position newCharacter
        // held among the reply keys.
        foreach(AS_CharData c in charList)
        {
            AS_GlobalData.Instance.StoreNewCharacter(c);
        }

        return result;
    }
}
