/*
 * Requests the current live quest ID and stores it in shared state. Execute clears result and UID,
 * then sends only the base payload. ParseReply copies the status flags, prompt and UID into this
 * object and writes questID to AS_GlobalData.Instance.liveQuestID, without setting the dirty flag.
 */
using Boomlagoon.JSON;

/// <summary>
/// 获取活动关卡ID
/// </summary>
public class AS_ClientLiveGetQuestID : AS_Client
{
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;

    public AS_ClientLiveGetQuestID()
    {
    }

    public void Execute()
    {
        url = AS_GlobalData.Instance.serverPath + "/as_live_get_quest_id.php";
        isWaiting = true;
        result = false;

        // Reset so a UID from a previous call cannot remain after a reply that lacks it.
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
            else if (string.Compare(item.Key, "questID", true) == 0)
            {
                // Overwritten only when the reply carries questID; otherwise the previous global
                // value stays.
                AS_GlobalData.Instance.liveQuestID = (int)item.Value.Number;
            }
        }

        return result;
    }
}
