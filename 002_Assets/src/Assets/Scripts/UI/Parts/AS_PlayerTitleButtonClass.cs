/*
 * Lets the player pick a title: confirming the dialog sends a set-title command through a
 * coroutine that polls each frame for the reply. A timeout or an unreadable reply hands
 * ClientUseTitle to the reconnect flow as its retry. On success the global player data and the
 * player info panel are updated. On a refused request the server's prompt message is shown.
 */
using UnityEngine;
using System.Collections;

public class AS_PlayerTitleButtonClass : MonoBehaviour
{
    public int TitleID;

    private void UseButtonClick()
    {
        // Confirming calls UseTitle; no cancel action is passed.
        AS_MessageDialogClass.Show(ST.s(2500000 + TitleID) + "\n" + ST.sys(180), UseTitle, null, false);
    }

    private void InfoButtonClick()
    {
        AS_MessageDialogClass.Show("\n" + ST.s(2600000 + TitleID), null, null, true);
    }

    private void UseTitle()
    {
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientUseTitle();
    }

    private void ClientUseTitle()
    {
        StartCoroutine(SendClientUseTitle());
    }

    private IEnumerator SendClientUseTitle()
    {
        AS_ClientSetPlayerTitle command = new AS_ClientSetPlayerTitle();
        command.Execute(TitleID);
        do
        {
            // The first check happens the frame after Execute, then once per frame.
            yield return null;
            if (command.IsTimeout())
            {
                // ClientUseTitle starts a fresh coroutine that sends the command again, so this
                // one ends here.
                AS_ConnectingMsgClass.ReConnecting(ClientUseTitle);
                yield break;
            }
        }
        while (!command.CheckReply());
        AS_ConnectingMsgClass.hide();

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            // The connecting message was just hidden, so it is shown again before the retry.
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientUseTitle);
            yield break;
        }

        if (command.result)
        {
            // Local title state changes only after the server reports success.
            AS_GlobalData.Instance.playerData.playerTitle = TitleID;
            AS_PlayerInfoClass.instance.ReflechTitle();
        }
        else
        {
            AS_Log.Error("Fail PlayerRename");
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
    }
}
