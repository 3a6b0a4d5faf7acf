/*
 * Asks the server to raise the player's weapon limit and copies the returned currency and limit
 * values into the shared player data. Execute resets UID and result and sends a request with no
 * extra fields. ParseReply stores each key it recognises, then recomputes the total weapon limit
 * and marks the global data dirty.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class MS_ClientAddWeaponLimit : AS_Client
{
  public string promptMsg;
  public bool result = false;
  public int UID = 0;

  public void Execute()
  {
    url = AS_GlobalData.Instance.serverPath + "/as_add_weapon_limit.php";
    isWaiting = true;
    result = false;
    UID = 0;

    BuildData();
    
    SendRequest_2();
  }

  public bool CheckReply()
  {
    return InternalCheckReply(false);
  }

  protected override bool ParseReply(JSONObject jsonObject)
  {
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
      else if (String.Compare(pair.Key, "magicStone", true) == 0)
      {
        // magicStone, freeMagicStone and weaponLimitAdd are overwritten only when their key is in
        // the reply; otherwise the earlier values stay.
        AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
      }
      else if (String.Compare(pair.Key, "freeMagicStone", true) == 0)
      {
        AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
      }
      else if (String.Compare(pair.Key, "weaponLimitAdd", true) == 0)
      {
        AS_GlobalData.Instance.playerData.weaponLimitAdd = (int)pair.Value.Number;
      }
    }

    // The total is recomputed even when result is false. For example, a base of 50 plus an add of
    // 10 gives a weaponLimit of 60.
    AS_GlobalData.Instance.playerData.weaponLimit = AS_GlobalData.Instance.playerData.weaponLimitBase + AS_GlobalData.Instance.playerData.weaponLimitAdd;
    AS_GlobalData.Instance.isDirty = true;

    return result;
  }

}
