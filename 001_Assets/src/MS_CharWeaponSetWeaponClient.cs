/*
 * Sends a request to put a weapon into one of a character's weapon slots, then copies the server's
 * reply into shared game data. Execute stores the character UID, adds the request fields and sends
 * them. The caller then polls CheckReply, and ParseReply reads each reply key in turn. The reply
 * can overwrite that character's weapon slot array and set, for each listed weapon, which
 * character has it equipped in AS_GlobalData.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class MS_ClientCharSetWeapon : AS_Client
{
  public string promptMsg;
  public bool result = false;
  public int UID = 0;

  private int CharUID;


  public void Execute(int charUID, int slot, int weapon)
  {
    url = AS_GlobalData.Instance.serverPath + "/as_char_set_weapon.php";
    isWaiting = true;
    result = false;
    // Kept so ParseReply can later find whose weaponSlot array to overwrite; the reply is never
    // read for the character UID.
    CharUID = charUID;

    BuildData();
    AddField("charUID", charUID);
    AddField("slot", slot);
    AddField("weapon", weapon);

    SendRequest_2();
  }

  public bool CheckReply()
  {
    return InternalCheckReply(true);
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
      else if (String.Compare(pair.Key, "weaponSlot", true) == 0)
      {
        if (pair.Value.Type == JSONValueType.Array)
        {
          AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(CharUID);
          if (charData != null)
          {
            // Values are copied in order and copying stops at MAX_CHAR_WEAPON_SLOT, so a longer
            // array is cut off. A shorter array leaves the remaining slots with their old values.
            int i = 0;
            foreach (JSONValue val in pair.Value.Array)
            {
              if (i >= AS_Define.MAX_CHAR_WEAPON_SLOT)
                break;
              charData.weaponSlot[i] = (int)val.Number;
              i++;
            }
          }
        }
      }
      else if (String.Compare(pair.Key, "weaponState", true) == 0)
      {
        Debug.Log(pair.Value.ToString());
        foreach (var jPair in pair.Value.Obj)
        {
          int weaponUID = 0;
          // Each key is a weapon UID written as text; a key that does not parse leaves 0, and 0 is
          // then looked up.
          int.TryParse(jPair.Key, out weaponUID);
          MS_WeaponData wd = AS_GlobalData.Instance.GetWeaponData(weaponUID);
          if (wd != null)
            wd.equipCharUID = (int)jPair.Value.Number;
        }
      }
    }
    // Execute reset result to false, so a reply with no result key returns false.
    return result;
  }

}
