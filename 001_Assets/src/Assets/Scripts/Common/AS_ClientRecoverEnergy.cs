/*
 * Requests an energy refill with a useTicket flag and copies the returned energy, stone and
 * energy-ticket totals into AS_GlobalData.Instance. Execute adds the flag as 1 or 0 after the base
 * payload, then sends. ParseReply walks the reply keys case-insensitively, ignores unknown ones
 * and marks global data dirty once the loop ends.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;


public class AS_ClientRecoverEnergy : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public List<AS_FriendData> requestList = new List<AS_FriendData>();

    public AS_ClientRecoverEnergy()
    {
    }

    public void Execute(bool useTicket)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_recover_energy.php";   
        isWaiting = true;
        result = false;

        BuildData();
        AddField("useTicket", useTicket ? 1 : 0);

        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply();
    }

    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (var item in jsonObject)
        {
            if (string.Compare(item.Key, "result", true) == 0)
            {
                result = (int)item.Value.Number != 0;
            }
            else if (string.Compare(item.Key, "serverParseError", true) == 0)
            {
                serverParseError = (int)item.Value.Number != 0;
            }
            else if (string.Compare(item.Key, "versionFail", true) == 0)
            {
                versionFail = (int)item.Value.Number != 0;
            }
            else if (string.Compare(item.Key, "promptMsg", true) == 0)
            {
                promptMsg = item.Value.Str;
            }
            else if (string.Compare(item.Key, "UID", true) == 0)
            {
                // UID is matched and skipped, so it never reaches any field.
                continue;
            }
            else if (string.Compare(item.Key, "energy", true) == 0)
            {
                // Stored as a float, unlike the integer totals around it, so a fractional energy
                // value from the reply is kept.
                AS_GlobalData.Instance.playerData.energy = (float)item.Value.Number;
            }
            else if (string.Compare(item.Key, "magicStone", true) == 0)
            {
                AS_GlobalData.Instance.playerData.magicStone = (int)item.Value.Number;
            }
            else if (string.Compare(item.Key, "freeMagicStone", true) == 0)
            {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)item.Value.Number;
            }
            else if (string.Compare(item.Key, "energyTicket", true) == 0)
            {
                AS_GlobalData.Instance.systemItem.energyTicket = (int)item.Value.Number;
            }
        }

        // Raised even when result is false, so any totals already copied are still flagged.
        AS_GlobalData.Instance.isDirty = true;

        return result;
    }
}
