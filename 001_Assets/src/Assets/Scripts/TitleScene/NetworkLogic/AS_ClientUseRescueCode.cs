// AS_ClientUseRescueCode.cs
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;


/// <summary>
/// Redeems a rescue code on the server. Besides the usual result fields, the reply can carry
/// backend inheritance data and debug commands that change server paths or the player UID. When the
/// UID changes, ParseReply clears the previous player's mail, gifts and binding data.
/// </summary>
public class AS_ClientUseRescueCode : AS_Client
{
    public bool result = false;
	
	public string promptMsg = "";
	public int UID = 0;

	/// <summary>
	/// Snapshot of the player UID, taken in ParseReply before the debug keys are applied, used to
	/// detect a change.
	/// </summary>
	private int origUID = 0;

	public bool isBackendInheritance = false;
	/// <summary>
	/// Only meaningful when isBackendInheritance is true; it is set from the processed entry inside
	/// that object.
	/// </summary>
	public bool isBackendInheritanceProcessed = false;
	public int inheritanceUID = 0;
	
	public bool isBackToTitle = false;
	/// <summary>
	/// Set when the debug keys change the player UID during parsing.
	/// </summary>
	public bool refreshPlayerUID = false;
	/// <summary>
	/// Set by a RecoverSavePath key in the reply; until then ParseRecoverSavePath does nothing.
	/// </summary>
	public bool isRecoverSavePath = false;
	public int RecoverSaveUID = 0;          
	public string RecoverSavePlayerName = "";
	
	//============================================================

    public AS_ClientUseRescueCode()
    {
    }

    /// <summary>
    /// Only result and UID are reset here. The inheritance, recovery, refresh and back-to-title
    /// flags keep their earlier values across calls on the same object.
    /// </summary>
    public void Execute(string ItemCode, int process)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_use_rescue_code.php";
        isWaiting = true;

        result = false;
		UID = 0;

        BuildData();
        AddField("code", ItemCode);
        AddField("process", process);

        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }

    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (String.Compare(pair.Key, "result", true) == 0)
            {
                result = ((int)pair.Value.Number != 0) ? true : false;
            }
            else if (String.Compare(pair.Key, "serverParseError", true) == 0)
            {
                serverParseError = ((int)pair.Value.Number != 0) ? true : false;
            }
            else if (String.Compare(pair.Key, "versionFail", true) == 0)
            {
                versionFail = ((int)pair.Value.Number != 0) ? true : false;
            }
            else if (String.Compare(pair.Key, "promptMsg", true) == 0)
            {
                promptMsg = pair.Value.Str;
            }
            else if (String.Compare(pair.Key, "UID", true) == 0)
            {
                UID = (int)pair.Value.Number;
            }
			//===============================================================================
			else if (String.Compare(pair.Key, "backendInheritance", true) == 0)
			{
			    // A non-object value leaves every inheritance field untouched. A missing or
			    // non-numeric processed or inheritanceUID entry keeps its previous value. The
			    // object is passed to AS_GlobalData only when processed is non-zero.
			    if(pair.Value.Type == JSONValueType.Object)
				{
				    isBackendInheritance = true;
				    
				    JSONObject inheritanceJSONObject = pair.Value.Obj;
				    
				    JSONValue tempJSONValue = inheritanceJSONObject.GetValue("processed");
				    
				    if(tempJSONValue != null && tempJSONValue.Type == JSONValueType.Number)
					{
		                // Compared as a double without truncation, so 0.5 counts as processed
		                // here, unlike the int-truncated result flag.
		                isBackendInheritanceProcessed = (tempJSONValue.Number == 0) ? false : true;
					}
					
				    tempJSONValue = inheritanceJSONObject.GetValue("inheritanceUID");
				    
				    if(tempJSONValue != null && tempJSONValue.Type == JSONValueType.Number)
					{
		                inheritanceUID = (int)tempJSONValue.Number;
					}
					
					if(isBackendInheritanceProcessed)
						AS_GlobalData.ParseInheritanceObject(inheritanceJSONObject);
				}
			}
        }

        // Taken after the main loop but before ParseDebugData, so a UID change made by keys such
        // as clearUID or changedUID is caught below.
        this.origUID = AS_GlobalData.Instance.playerData.UID;

        if (ParseDebugData(jsonObject))
            isBackToTitle = true;

        // Called separately because ParseDebugData is static and cannot set this instance's
        // isRecoverSavePath; ParseDebugData only counts the key as a debug command.
        ParseDebugData2(jsonObject);

		// On a UID change, the mail and gift lists, the counters and the binding data of the
		// previous player are cleared.
		if(this.origUID != AS_GlobalData.Instance.playerData.UID)
		{
		    this.refreshPlayerUID = true;
		    
            AS_GlobalData.Instance.mailList.Clear();
			AS_GlobalData.Instance.giftList.Clear();
			AS_GlobalData.Instance.giftCount = 0;            
			AS_GlobalData.Instance.newMailCount = 0;
			AS_GlobalData.Instance.friendRequest = 0;                      
			AS_GlobalData.Instance.bindingCode = "";
			AS_GlobalData.Instance.bindingTime = 0;
			AS_GlobalData.Instance.bindingExpiryTime = 0;

			// Base data is saved only for a non-zero UID, so clearUID resets the state without
			// writing a save.
			if(AS_GlobalData.Instance.playerData.UID != 0)
			{
                AS_GlobalData.Instance.SaveBaseData(AS_GlobalData.Instance.GetBaseDataPath());
            }
			
			AS_GlobalData.Instance.baseLoaded = true;
			AS_GlobalData.Instance.loaded = true;
		}
		
		AS_GlobalData.Instance.isDirty = true;
        return result;
	}
	
    /// <summary>
    /// Static so that AS_ClientItemCode can apply the same debug handling to its replies. Returns
    /// true if any key counted as a debug command. debugPanel, clearUID, changedUID and
    /// updatedChecksum change state but are not counted.
    /// </summary>
    public static bool ParseDebugData(JSONObject jsonObject)
    {
		bool isDebugCommand = false;
		
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (String.Compare(pair.Key, "debugServer", true) == 0)
            {
				isDebugCommand = true;
				
                string serverIP = pair.Value.Str;
		        
				// A non-empty value points both the server path and the event path at the given
				// host. An empty value clears the debug paths and re-initialises the server paths.
				if(serverIP != "")
				{
					AS_GlobalData.Instance.debugServerPath = "https://" + serverIP + "/asserver";
		            AS_GlobalData.Instance.debugEventDataPath = "https://" + serverIP + "/asevent";
				
				    AS_GlobalData.Instance.serverPath = AS_GlobalData.Instance.debugServerPath;
                    AS_GlobalData.Instance.eventDataPath = AS_GlobalData.Instance.debugEventDataPath;
				}
				else
				{
					AS_GlobalData.Instance.debugServerPath = "";
		            AS_GlobalData.Instance.debugEventDataPath = "";
					
					AS_GlobalData.Instance.InitServerPath();
				}

                AS_GlobalData.Instance.loaded = true;
            }
            else if (String.Compare(pair.Key, "debugAndroidPatchPath", true) == 0)
            {
				// Applied only when the platform is not iPhone and the iPhone asset bundle debug
				// flag is off. Otherwise the key is ignored and not counted.
				if(!AS_GlobalData.Instance.isDebugIPhoneAssetBundle)
					if(Application.platform != RuntimePlatform.IPhonePlayer)
					{
						isDebugCommand = true;
						
						string patchIP = pair.Value.Str;
				        
						if(patchIP != "")
						{
       				        // Regex.Unescape turns escape sequences in the received value into
       				        // literal characters before the value becomes the patch path.
       				        AS_GlobalData.Instance.debugPatchPath = System.Text.RegularExpressions.Regex.Unescape(patchIP);
				            AS_GlobalData.Instance.patchPath = AS_GlobalData.Instance.debugPatchPath;
						}
						else
						{
					        // An empty value clears the debug patch path but leaves patchPath as
					        // it was.
					        AS_GlobalData.Instance.debugPatchPath = "";
						}

                        AS_GlobalData.Instance.loaded = true;
					}
            }
			else if (String.Compare(pair.Key, "debugIOSPatchPath", true) == 0)
            {
				// The mirror of the Android case: applied on iPhone, or when the iPhone asset
				// bundle debug flag is set.
				if(Application.platform == RuntimePlatform.IPhonePlayer || AS_GlobalData.Instance.isDebugIPhoneAssetBundle)
				{
					isDebugCommand = true;
						
					string patchIP = pair.Value.Str;
				        
					if(patchIP != "")
					{
   				        AS_GlobalData.Instance.debugPatchPath = System.Text.RegularExpressions.Regex.Unescape(patchIP);
				        AS_GlobalData.Instance.patchPath = AS_GlobalData.Instance.debugPatchPath;
					}
					else
					{
					    AS_GlobalData.Instance.debugPatchPath = "";
					}

                    AS_GlobalData.Instance.loaded = true;
				}
            }
            else if (String.Compare(pair.Key, "debugResetPatchPath", true) == 0)
            {
				isDebugCommand = true;
						
				AS_GlobalData.Instance.debugPatchPath = "";
				
      		    // The next two lines then copy the current debug server and event paths over
      		    // whatever InitServerPath set.
      		    AS_GlobalData.Instance.InitServerPath();
				
				AS_GlobalData.Instance.serverPath = AS_GlobalData.Instance.debugServerPath;
                AS_GlobalData.Instance.eventDataPath = AS_GlobalData.Instance.debugEventDataPath;
				
				AS_GlobalData.Instance.loaded = true;
            }
            else if (String.Compare(pair.Key, "debugNotice", true) == 0)
            {
				isDebugCommand = true;
						
				AS_GlobalData.Instance.debugNotice = pair.Value.Str;
            }
			else if (String.Compare(pair.Key, "debugPanel", true) == 0)
            {
				// Any non-zero number turns the battle debug panel on; this key is not counted as
				// a debug command.
				AS_GlobalData.Instance.isShowBattleDebugPanel = (pair.Value.Number == 0) ? false : true;
            }
            else if (String.Compare(pair.Key, "debugReset", true) == 0)
            {
				// Clears every debug path and the notice, re-initialises the server paths and
				// hides the battle debug panel.
				isDebugCommand = true;
						
				AS_GlobalData.Instance.debugServerPath = "";
		        AS_GlobalData.Instance.debugEventDataPath = "";
				AS_GlobalData.Instance.debugPatchPath = "";
				AS_GlobalData.Instance.debugNotice = "";
				
				AS_GlobalData.Instance.InitServerPath();
                AS_GlobalData.Instance.isShowBattleDebugPanel = false;	

                AS_GlobalData.Instance.loaded = true;
            }
			else if (String.Compare(pair.Key, "RecoverSavePath", true) == 0)
			{
			    // Counted as a debug command here; ParseDebugData2 sets the instance flag.
			    isDebugCommand = true;
			}
			//===============================================================================
			else if (String.Compare(pair.Key, "clearQuestNew", true) == 0)
            {
				isDebugCommand = true;
						
				AS_GlobalData.Instance.questNewData.Clear();
            }
			else if (String.Compare(pair.Key, "clearUID", true) == 0)
            {
				AS_GlobalData.Instance.playerData.UID = 0;
            }
			else if (String.Compare(pair.Key, "changedUID", true) == 0)
            {
				AS_GlobalData.Instance.playerData.UID = (int)pair.Value.Number;
            }
			else if (String.Compare(pair.Key, "updatedChecksum", true) == 0)
            {
				AS_GlobalData.Instance.playerData.checksum = (uint)pair.Value.Number;
            }
        }
		
		return isDebugCommand;
    }
	
	private void ParseDebugData2(JSONObject jsonObject)
	{
	    foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
			if (String.Compare(pair.Key, "RecoverSavePath", true) == 0)
            {
				isRecoverSavePath = true;
            }
		}
	}

    /// <summary>
    /// Does nothing unless the last reply carried RecoverSavePath. Otherwise it looks up the UID
    /// and the player name of the save data under dir.
    /// </summary>
    public void ParseRecoverSavePath(string dir)
    {
	    if(!isRecoverSavePath)return;
	    
	    RecoverSaveUID = AS_GlobalData.Instance.FindAndroidInternalPathSaveDataUID(dir);
	    RecoverSavePlayerName = AS_GlobalData.Instance.FindAndroidInternalPathSaveDataPlayerName(dir);
	}
}
