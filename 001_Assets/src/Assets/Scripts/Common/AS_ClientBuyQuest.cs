/*
 * Sends a purchase request for a quest group, carrying a ticket flag, and writes the returned
 * stone and quest-ticket totals into AS_GlobalData.Instance. Execute clears result, builds the
 * base payload, appends groupID and useTicket, then sends. ParseReply fills the status fields and
 * shared totals, then marks global data dirty.
 */
using Boomlagoon.JSON;

public class AS_ClientBuyQuest : AS_Client
{
    public int EventPoint = 0;
    public int EventRank = 0;
    public bool result = false;
    public string promptMsg = "";

    public AS_ClientBuyQuest()
    {
    }

    public void Execute(int groupID, bool useTicket)
    {
        url = AS_GlobalData.Instance.serverPath + "/as_buy_quest_2.php";
        isWaiting = true;
        result = false;

        BuildData();
        // groupID goes through ToString, while the next field uses the integer overload.
        AddField("groupID", groupID.ToString());
        // The flag is sent as 1 or 0, not as a boolean string.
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
                // A reply without this key leaves result false, because Execute cleared it before
                // sending.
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
            else if (string.Compare(item.Key, "magicStone", true) == 0)
            {
                AS_GlobalData.Instance.playerData.magicStone = (int)item.Value.Number;
            }
            else if (string.Compare(item.Key, "freeMagicStone", true) == 0)
            {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)item.Value.Number;
            }
            else if (string.Compare(item.Key, "questTicket", true) == 0)
            {
                AS_GlobalData.Instance.systemItem.questTicket = (int)item.Value.Number;
            }
        }

        // The dirty flag is raised even on failure, so any totals already copied are picked up.
        AS_GlobalData.Instance.isDirty = true;

        return result;
    }
}
