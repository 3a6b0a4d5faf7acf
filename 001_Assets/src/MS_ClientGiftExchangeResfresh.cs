/*
 * Sends a gift exchange refresh request for one shop id, optionally marked as triggered by an ad,
 * and writes the server's JSON reply into global player and shop state. Execute stores the shop
 * id, sets isWaiting and sends the request, and ParseReply later uses that same stored id to pick
 * which gift exchange table receives the returned giftData. ParseReply walks every reply key,
 * updating currencies, exchange counts and flags as each key appears. Ticket values are gathered
 * during the walk and applied once after it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class MS_ClientGiftExchangeResfresh : AS_Client
{
  public bool result = false;
  public string promptMsg = "";
  public string errorMsg = "";
  
  /// <summary>
  /// Set by Execute and read by ParseReply to find the gift exchange table entry, so it must be set
  /// before the reply arrives.
  /// </summary>
  private int shopID = 0;
  
  public MS_ClientGiftExchangeResfresh()
  {
	
  }
	
  public void Execute( int id )
  {
    Execute( id , false );
  }
	
  public void Execute( int id , bool byAd )
  {
    url = AS_GlobalData.Instance.serverPath + "/as_gift_exchange_refresh_2.php";
    
    isWaiting = true;
    // Cleared so a success from an earlier call does not stay visible while this request is
    // pending.
    result = false;
	
    BuildData();
    
    shopID = id;
    AddField("id",id);
    // The flag is sent as an integer, 1 for an ad-triggered refresh and 0 otherwise.
    AddField("byAd",byAd ? 1 : 0 );
    
    SendRequest_2();
  }
  
  public bool CheckReply()
  {
    return InternalCheckReply( false );
  }
	
  protected override bool ParseReply(JSONObject jsonObject)
  {
    // The ticket id and count come under separate keys that may arrive in any order, so both are
    // kept until the loop ends.
    int exGachaTicketID = 0;
    int exGachaTicketCount = 0;

    foreach ( KeyValuePair<string, JSONValue> keyValue in jsonObject )
    {
      // Every key match ignores case, so "Result" and "result" are treated the same.
      if ( string.Compare(keyValue.Key,"result",true) == 0 )
      {
        // The number is truncated to int before the test, so 1 gives true while 0.5 becomes 0 and
        // gives false.
        result = ( ((int)keyValue.Value.Number != 0) );
      }
      else if ( string.Compare(keyValue.Key, "serverParseError", true) == 0 )
      {
        serverParseError = ( ((int)keyValue.Value.Number != 0) );
      }
      else if ( string.Compare(keyValue.Key, "versionFail", true) == 0 )
      {
        versionFail = ( ((int)keyValue.Value.Number != 0) );
      }
      else if ( string.Compare(keyValue.Key,"promptMsg",true) == 0 )
      {
        promptMsg = keyValue.Value.Str;
      }
      else if ( string.Compare(keyValue.Key,"newMoney",true) == 0 )
      {
        // Money and both stone values set isDirty, but friend points and exchange points below are
        // written without setting it.
        AS_GlobalData.Instance.isDirty = true;
        AS_GlobalData.Instance.playerData.playerMoney = (int)keyValue.Value.Number;
      }
      else if ( string.Compare(keyValue.Key,"newMagicStone",true) == 0 || string.Compare(keyValue.Key,"magicStone",true) == 0 )
      {
        AS_GlobalData.Instance.isDirty = true;
        AS_GlobalData.Instance.playerData.magicStone = (int)keyValue.Value.Number;
      }
      else if ( string.Compare(keyValue.Key,"freeMagicStone",true) == 0 || string.Compare(keyValue.Key,"newFreeMagicStone",true) == 0 )
      {
        AS_GlobalData.Instance.isDirty = true;
        AS_GlobalData.Instance.playerData.freeMagicStone = (int)keyValue.Value.Number;
      }
	        else if ( string.Compare(keyValue.Key,"newFriendPoint",true) == 0 )
      {
        AS_GlobalData.Instance.playerData.friendPoint = (int)keyValue.Value.Number;
      }
	  else if ( string.Compare(keyValue.Key,"newExchangePoint",true) == 0 )
      {
        AS_GlobalData.Instance.systemItem.exchangePoint = (int)keyValue.Value.Number;
      }
      else if ( string.Compare(keyValue.Key,"exGachaTicketID",true) == 0 )
      {
        exGachaTicketID = (int)keyValue.Value.Number;
      }
      else if ( string.Compare(keyValue.Key,"newExGachaTicketCount",true) == 0 )
      {
        exGachaTicketCount = (int)keyValue.Value.Number;
      }
      else if ( string.Compare(keyValue.Key,"giftData",true) == 0 )
      {
        AS_Log.Log( ">>>>> client get gift exchange giftData" );

        MS_GiftExchangeData data;
        // If no table exists for the stored shop id, the giftData is only logged and dropped.
        if( AS_GlobalData.Instance.giftExchangeDataList.TryGetValue( shopID , out data ) )
          data.ParseJson( keyValue.Value.Obj );
        else
          AS_Log.Log( ">>>>> gift exchange table no find" );
      }
        else if ( string.Compare(keyValue.Key,"exchangeCount",true) == 0 )
      {
        AS_Log.Log( ">>>>> client get exchangeCount" );

        // The list is emptied before the type check, so a non-object value leaves no counts at
        // all.
        AS_GlobalData.Instance.giftExchangeCountList.Clear();
        if( keyValue.Value.Type == JSONValueType.Object )
        {
          foreach( KeyValuePair<string, JSONValue> count in keyValue.Value.Obj )
          {
            AS_Log.Log( ">>> GiftExchange exchange count : [" + count.Key + "] " + count.Value.Number );
            int id = 0;
            // Keys that are not positive integers, such as "0" or "abc", are skipped.
            if( int.TryParse( count.Key , out id ) && id > 0 )
              AS_GlobalData.Instance.giftExchangeCountList.Add( id , (int)count.Value.Number );
          }
        }
      }
    }

    // The count is applied only when a positive ticket id arrived, so a count sent without an id
    // is ignored.
    if ( exGachaTicketID > 0 )
      AS_GlobalData.Instance.UpdateExGachaTicketCount( exGachaTicketID , exGachaTicketCount );
    
    return result;
  }
}
