/*
 * Requests all of the player's weapons and rebuilds the shared weapon list in AS_GlobalData from
 * the reply. Execute sends a request with no extra fields. After CheckReply, ParseReply clears the
 * list, adds one MS_WeaponData for each entry of the "weapon" object, and then marks the global
 * data dirty.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class MS_ClientGetAllWeapon : AS_Client
{
  public string promptMsg;
  public bool result = false;
  public int UID = 0;

  public void Execute()
  {
    url = AS_GlobalData.Instance.serverPath + "/as_get_all_weapon.php";
    isWaiting = true;
    result = false;

    BuildData();
    
    SendRequest_2();
  }

  public bool CheckReply()
  {
    return InternalCheckReply(false);
  }

  protected override bool ParseReply(JSONObject jsonObject)
  {
    // The list is cleared before any key is read, so a reply without a "weapon" object leaves it
    // empty.
    AS_GlobalData.Instance.weaponData.Clear();

    foreach (var pair in jsonObject)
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
      else if (String.Compare(pair.Key, "weapon", true) == 0)
      {
        if (pair.Value.Type == JSONValueType.Object)
        {
          // Only the values are used; the keys of the weapon object are ignored.
          foreach (var wpair in pair.Value.Obj)
          {
            MS_WeaponData c = new MS_WeaponData();
            c.ParseJSONObject(wpair.Value.Obj);
            AS_GlobalData.Instance.weaponData.Add(c);
          }
        }
      }
    }
    
    // isDirty is set whether or not result is true.
    AS_GlobalData.Instance.isDirty = true;

    return result;
  }

}
