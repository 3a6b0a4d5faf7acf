/*
 * Claims one gift by UID and applies what the server reports to the shared player state. Execute
 * zeroes every reply field and sends the gift UID. ParseReply reads the reply's keys
 * case-insensitively and copies the granted amounts into this object's fields. It writes the
 * "new..." totals straight into the global player data and system-item counts. The item and extra
 * gacha ticket updates wait until every key has been read, and the global dirty flag is raised at
 * the end of every parse.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientReceiveGift : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;
    public int deletedGiftUID = 0;
    /// <summary>
    /// These fields hold the amounts and IDs the reply reports, for the caller to read. Only item,
    /// newItemCount, exGachaTicketID and newExGachaTicketCount also drive global updates, and that
    /// happens after the key loop.
    /// </summary>
    public int money = 0;
    public int magicStone = 0;
    public int friendPoint = 0;
    public int charID = 0;
    public int charCount = 0;
    public int item = 0;
    public int itemCount = 0;
    public int newItemCount = 0;
    public int gachaTicket = 0;
    public int staminaTicket = 0;
    public int continueTicket = 0;
    public int energyTicket = 0;
    public int questTicket = 0;
    public int exGachaTicketID = 0;
    public int exGachaTicketCount = 0;
    public int newExGachaTicketCount = 0;
    
    public void Execute(int giftUID)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_receive_gift.php";
        isWaiting = true;
        // Every field is zeroed, so a key missing from the reply reads as 0. For item and
        // exGachaTicketID, that 0 also suppresses the global count updates at the end of
        // ParseReply.
        result = false;
        UID = 0;
        deletedGiftUID = 0;
        money = 0;
        magicStone = 0;
        friendPoint = 0;
        charID = 0;
        charCount = 0;
        item = 0;
        itemCount = 0;
        newItemCount = 0;
        gachaTicket = 0;
        staminaTicket = 0;
        continueTicket = 0;
        energyTicket = 0;
        questTicket = 0;
        exGachaTicketID = 0;
        exGachaTicketCount = 0;
        newExGachaTicketCount = 0;
        
        BuildData();
        AddField("giftUID", giftUID.ToString());
        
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
            else if (String.Compare(pair.Key,"giftUID", true) == 0)
            {
                deletedGiftUID = (int) pair.Value.Number;
                // The gift is removed from the global list as soon as this key is seen, whatever
                // the result flag holds.
                AS_GlobalData.Instance.DeleteGift(deletedGiftUID);
            }   
            else if (String.Compare(pair.Key,"money", true) == 0)
            {
                money = (int) pair.Value.Number;
            }   
            else if (String.Compare(pair.Key,"magicStone", true) == 0)
            {
                magicStone = (int) pair.Value.Number;
            }  
            else if (String.Compare(pair.Key,"friendPoint", true) == 0)
            {
                friendPoint = (int) pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"char", true) == 0)
            {
                charID = (int) pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"charCount", true) == 0)
            {
                charCount = (int) pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"item", true) == 0)
            {
                item = (int) pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"itemCount", true) == 0)
            {
                itemCount = (int) pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newItemCount", true) == 0)
            {
                newItemCount = (int) pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"newMoney", true) == 0)
            {
                // The "new..." keys carry totals, not increments: a newMoney of 1500 sets
                // playerMoney to 1500 whatever it held before.
                AS_GlobalData.Instance.playerData.playerMoney = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newMagicStone", true) == 0)
            {
                AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newFreeMagicStone", true) == 0)
            {
                // Free magic stone has no field of its own here; its value is written only to the
                // global player data.
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newFriendPoint", true) == 0)
            {
                AS_GlobalData.Instance.playerData.friendPoint = (int)pair.Value.Number;
            }  
            else if (String.Compare(pair.Key,"newCharacter", true) == 0)
            {
                // Each object in the newCharacter array is parsed into a fresh AS_CharData and
                // handed to StoreNewCharacter; elements of other types are skipped.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    // Inside this loop, item names the array element and shadows the item field,
                    // so the field itself is not touched here.
                    foreach (JSONValue item in pair.Value.Array)
                    {
                        if (item.Type == JSONValueType.Object)
                        {
                            AS_CharData data = new AS_CharData();
                            AS_GlobalData.Instance.ParseCharDataJSONObject(item.Obj, data);
                            AS_GlobalData.Instance.StoreNewCharacter(data);
                        }
                    }
                }
            }
            else if (String.Compare(pair.Key,"charDataTS", true) == 0)
            {
                // The timestamp is stored as the reply number truncated to an int.
                AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
            }  
            else if (String.Compare(pair.Key,"gacha", true) == 0)
            {
                // The keys gacha, stamina, continue, energy and quest fill the local ticket
                // fields. Their "new..." counterparts below overwrite the global system-item
                // counts.
                gachaTicket = (int) pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"stamina", true) == 0)
            {
                staminaTicket = (int) pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"continue", true) == 0)
            {
                continueTicket = (int) pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"energy", true) == 0)
            {
                energyTicket = (int) pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"quest", true) == 0)
            {
                questTicket = (int) pair.Value.Number;
            }
            else if (String.Compare(pair.Key,"newGacha", true) == 0)
            {
                AS_GlobalData.Instance.systemItem.gachaTicket = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newStamina", true) == 0)
            {
                AS_GlobalData.Instance.systemItem.staminaTicket = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newContinue", true) == 0)
            {
                AS_GlobalData.Instance.systemItem.continueTicket = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newEnergy", true) == 0)
            {
                AS_GlobalData.Instance.systemItem.energyTicket = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newQuest", true) == 0)
            {
                AS_GlobalData.Instance.systemItem.questTicket = (int)pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"exGachaTicketID", true) == 0)
            {
                exGachaTicketID = (int) pair.Value.Number;
            }        
            else if (String.Compare(pair.Key,"exGachaTicketCount", true) == 0)
            {
                exGachaTicketCount = (int) pair.Value.Number;
            } 
            else if (String.Compare(pair.Key,"newExGachaTicketCount", true) == 0)
            {
                newExGachaTicketCount = (int) pair.Value.Number;
            }
        }
        
        // This update waits until after the loop so that the item ID and its new count are both
        // known, whatever order the keys came in. For example, item 7 with newItemCount 3 calls
        // UpdateItemCount(7, 3), while a reply without "item" leaves it at 0 and skips the call.
        if (item > 0)
            AS_GlobalData.Instance.UpdateItemCount(item, newItemCount);
            
        // Extra gacha tickets are deferred the same way: an ID of 0, the Execute default, means no
        // ticket update.
        if (exGachaTicketID > 0)
            AS_GlobalData.Instance.UpdateExGachaTicketCount(exGachaTicketID, newExGachaTicketCount);

        // The flag is set on every parse, even when result is false, unlike the rename client,
        // which sets it only on success.
        AS_GlobalData.Instance.isDirty = true;
        return result;
    }
    #endregion
}
