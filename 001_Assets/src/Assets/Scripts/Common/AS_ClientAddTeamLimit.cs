/*
 * Sends a team-limit increase request and applies the reply to this object and to shared state in
 * AS_GlobalData.Instance. Execute sets the endpoint, marks the request waiting, clears result and
 * UID, then builds and sends the base payload with no extra fields. CheckReply defers to the base
 * class. The ParseReply override copies known reply keys into fields, player totals and the party
 * list.
 */
using Boomlagoon.JSON;

public class AS_ClientAddTeamLimit : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;

    public AS_ClientAddTeamLimit()
    {
    }

    public void Execute()
    {
        url = AS_GlobalData.Instance.serverPath + "/as_add_team_limit.php";
        isWaiting = true;
        result = false;

        // Cleared before sending so a UID from an earlier call cannot outlive a reply that omits
        // the key.
        UID = 0;

        BuildData();

        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply();
    }

    protected override bool ParseReply(JSONObject jsonObject)
    {
        // Keys match case-insensitively and unknown keys are ignored; numbers are truncated to
        // int, and each flag is true for any nonzero value.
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
                UID = (int)item.Value.Number;
            }
            else if (string.Compare(item.Key, "magicStone", true) == 0)
            {
                AS_GlobalData.Instance.playerData.magicStone = (int)item.Value.Number;
            }
            else if (string.Compare(item.Key, "freeMagicStone", true) == 0)
            {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)item.Value.Number;
            }
            else if (string.Compare(item.Key, "teamLimit", true) == 0)
            {
                AS_GlobalData.Instance.playerData.partyTeamLimit = (int)item.Value.Number;

                // At most one party entry is added per reply, and only when the new limit exceeds
                // the current count; e.g. limit 4 with 3 parties appends one AS_PartyData and
                // resets it.
                if (AS_GlobalData.Instance.playerData.partyTeamLimit > AS_GlobalData.Instance.partyData.Count)
                {
                    AS_GlobalData.Instance.partyData.Add(new AS_PartyData());
                    AS_GlobalData.Instance.partyData[AS_GlobalData.Instance.partyData.Count - 1].Reset();
                }
            }
        }

        // Set after every parse, whether or not result is true.
        AS_GlobalData.Instance.isDirty = true;

        return result;
    }
}
