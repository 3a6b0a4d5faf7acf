/*
 * Submits a mini-game score and reports the server's result flag. The public Execute forwards to
 * InternalExecute, which sets the endpoint, marks the request waiting, clears result, builds the
 * base payload, adds the score and sends. ParseReply fills only result, promptMsg and the base
 * error flags, and touches no player data.
 */
using Boomlagoon.JSON;

/* 提交小游戏成绩的API */


public class AS_ClientMiniGameScore : AS_Client
{
    public bool result = false;
    public string promptMsg = "";

    public AS_ClientMiniGameScore()
    {

    }

    public void Execute(int score)   //传入参数名 为score的int类型
    {
        InternalExecute(score);  //调用函数internalExecute()
    }



    private void InternalExecute(int score)
    {
        //AS_GlobalData.Instance.serverPath来源于AS_GlobalData.cs
        url = AS_GlobalData.Instance.serverPath + "/as_mini_game_score.php";
        isWaiting = true;
        result = false;

        BuildData();
        AddField("score", score);

        SendRequest_2();  //发送请求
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
        }

        // False when the reply has no result key, since InternalExecute cleared it before sending.
        return result;
    }

}
