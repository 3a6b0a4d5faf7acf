/*
 * Fetches the gift exchange catalogue and the per-gift exchange counts from the server, then
 * rebuilds the two global dictionaries that hold them. Execute sends the caller's timestamp along
 * with the common request fields. ParseReply stores the server's timestamp, replaces the gift list
 * with the entries not marked disabled, and replaces the count list. Callers poll CheckReply after
 * sending.
 */
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;


public class MS_ClientGetGiftExchangeList : AS_Client {
    public bool result = false;
    public string promptMsg = "";
    public string errorMsg = ""; 

    public void Execute(int ts) {
        url = AS_GlobalData.Instance.serverPath + "/as_gift_exchange_list_get_2.php";

        isWaiting = true;
        result = false;

        BuildData();

        AddField("timeStamp", ts);

        SendRequest_2();
    }


    public bool CheckReply() {
        return base.InternalCheckReply(false);
    }

    protected override bool ParseReply(JSONObject jsonObject) {
        foreach (KeyValuePair<string, JSONValue> kv in jsonObject) {
            if (string.Compare(kv.Key, "result", true) == 0) {
                result = ((int)kv.Value.Number == 0) ? false : true;
            } else if (string.Compare(kv.Key, "serverParseError", true) == 0) {
                serverParseError = ((int)kv.Value.Number == 0) ? false : true;
            } else if (string.Compare(kv.Key, "versionFail", true) == 0) {
                versionFail = ((int)kv.Value.Number == 0) ? false : true;
            } else if (string.Compare(kv.Key, "promptMsg", true) == 0) {
                promptMsg = kv.Value.Str;
            } else if (string.Compare(kv.Key, "timeStamp", true) == 0) {
                AS_Log.Log( "#server gift exchange timeStamp : " + kv.Value.Number );
                // The server's timestamp overwrites the global copy, truncated to int.
                AS_GlobalData.Instance.giftExchangeTimeStamp = (int)kv.Value.Number;
            } else if (string.Compare(kv.Key, "today", true) == 0) {
                AS_Log.Log("#server gift exchange today : " + kv.Value.Number);
            } else if (string.Compare(kv.Key, "giftData", true) == 0) {
                //ID list		
                AS_GlobalData.Instance.giftExchangeDataList.Clear();
                AS_Log.Log(">>>>> client get gift exchange giftData");

                // The list is cleared before this type check, so a giftData value that is not an
                // object leaves the list empty rather than unchanged.
                if (kv.Value != null && kv.Value.Type == JSONValueType.Object) {
                    foreach (KeyValuePair<string, JSONValue> item in kv.Value.Obj) {
                        AS_Log.Log(">>>>> gift exchange id : " + item.Key);
                        // Only the first disable key is examined, because the scan stops there
                        // whatever its value. A value above zero, as in disable:1, drops the gift
                        // and removes any entry already added under the same numeric ID. disable:0
                        // keeps the gift.
                        bool disable = false;
                        foreach (KeyValuePair<string, JSONValue> subKV in item.Value.Obj) {
                            if (string.Compare(subKV.Key, "disable", true) == 0) {
                                if (subKV.Value.Number > 0) {
                                    disable = true;
                                    int keyID = 0;
                                    // A key that does not parse leaves keyID at 0.
                                    int.TryParse(item.Key, out keyID);
                                    AS_Log.Log(">>>>> gift exchange disable id : " + item.Key + " , " + keyID);
                                    AS_GlobalData.Instance.giftExchangeDataList.Remove(keyID);
                                }
                                break;
                            }
                        }

                        // A kept gift keeps its raw string key as id but is indexed by the key's
                        // numeric value. It is stored only if that value is above zero, so a key
                        // such as 0 or abc is parsed and then discarded.
                        if (disable == false) {
                            MS_GiftExchangeData exchangeData = new MS_GiftExchangeData();
                            exchangeData.id = item.Key;
                            exchangeData.ParseJson(item.Value.Obj);

                            int keyID = 0;
                            int.TryParse(item.Key, out keyID);
                            if (keyID > 0)
                                AS_GlobalData.Instance.giftExchangeDataList.Add(keyID, exchangeData);
                        }
                    }
                }
            } else if (string.Compare(kv.Key, "exchangeCount", true) == 0) {
                AS_Log.Log(">>>>> client get exchangeCount");
                // The count list is rebuilt from scratch on each reply that carries exchangeCount.
                // Counts are truncated to int, and keys that do not parse to a positive number are
                // skipped.
                AS_GlobalData.Instance.giftExchangeCountList.Clear();
                if (kv.Value != null && kv.Value.Type == JSONValueType.Object) {
                    foreach (var item in kv.Value.Obj) {
                        AS_Log.Log(">>> GiftExchange exchange count : [" + item.Key + "] " + item.Value.Number);
                        int key = 0;
                        int.TryParse(item.Key, out key);
                        if( key > 0 )
                            AS_GlobalData.Instance.giftExchangeCountList.Add(key, (int)item.Value.Number);
                    }
                }                
            }
        }

        return result;
    }
}
