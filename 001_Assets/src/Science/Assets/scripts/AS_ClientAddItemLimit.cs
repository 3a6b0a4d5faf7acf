/*
 * Sends an add-item-limit request to the server and applies the JSON reply. Execute clears the
 * reply fields and sends the request. The caller then polls CheckReply through the base class,
 * which hands the parsed reply to ParseReply. ParseReply copies the reply into this object and
 * into the global player data.
 */
using UnityEngine;
using System.Collections.Generic;  //可以宣告自己需要的型態
using Boomlagoon.JSON;

public class AS_ClientAddItemLimit : AS_Client {

	public bool result = false;

	public string promptMsg ="";
	public int UID = 0;
	
	/// <summary>
	/// promptMsg is not cleared here, so it keeps the previous reply's text until a new reply
	/// contains that key.
	/// </summary>
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_add_item_limit.php";
		
		isWaiting = true;

		result = false;
		UID = 0;
		
		// 組數據
		BuildData();
		
		// 發送請求
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply( false );
	}

	/// <summary>
	/// Keys are matched case-insensitively and unknown keys are ignored. A key absent from the
	/// reply leaves its field unchanged. The player data is marked dirty whether or not result is
	/// true.
	/// </summary>
	protected override bool ParseReply( JSONObject jsonObject )
	{
		foreach( KeyValuePair< string, JSONValue > pair in jsonObject )
		{
			if( string.Compare( pair.Key, "result", true ) == 0 )
			{
				result = ( ( int )( pair.Value.Number ) != 0 );
			}
			else
			if( string.Compare( pair.Key, "serverParseError", true ) == 0 )
			{
				serverParseError = ( ( int )( pair.Value.Number ) != 0 );
			}
			else
			if( string.Compare( pair.Key, "versionFail", true ) == 0 )
			{
				versionFail = ( ( int )( pair.Value.Number ) != 0 );
			}
			else
			if( string.Compare( pair.Key, "promptMsg", true ) == 0 )
			{
				promptMsg = pair.Value.Str;
			}
			else
			if( string.Compare( pair.Key, "UID", true ) == 0 )
			{
				UID = ( int )( pair.Value.Number );
			}
			else
			if( string.Compare( pair.Key, "magicStone", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.magicStone = (int)( pair.Value.Number );
			}
			else
			if( string.Compare( pair.Key, "freeMagicStone", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)( pair.Value.Number );
			}
			else
			if( string.Compare( pair.Key, "itemLimit", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.itemListLimit = (int)( pair.Value.Number );
			}
		}
					
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}
}
