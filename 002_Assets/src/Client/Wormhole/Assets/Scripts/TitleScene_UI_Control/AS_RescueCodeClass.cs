using UnityEngine;
using System.Collections;
using System.IO;

// The title's rescue code (object "RescueCode"): the player's account kept in the device's internal backup
// (AS_GlobalData.BackupSave) comes back when the save is lost, and a binding code typed in its dialog takes over
// an account (as_use_rescue_code.php).
public class AS_RescueCodeClass : MonoBehaviour
{
	public GameObject Dialog;
	public TextMesh InputCode;

	private TouchScreenKeyboard keyboard;

	/// <summary>The internal backup folder that AS_GlobalData.BackupSave writes.</summary>
	public static string GetInternalPath()
	{
		return Application.persistentDataPath + "/Backup";
	}

	/// <summary>Copies the backup over the save and takes its player back.</summary>
	public static void RecoverSaveData()
	{
		string dir = GetInternalPath();
		foreach (string file in Directory.GetFiles(dir))
		{
			File.Copy(file, Application.persistentDataPath + "/" + Path.GetFileName(file), true);
		}

		AS_GlobalData.Instance.playerData.UID = AS_GlobalData.Instance.FindAndroidInternalPathSaveDataUID(dir);
		AS_GlobalData.Instance.playerData.playerName = AS_GlobalData.Instance.FindAndroidInternalPathSaveDataPlayerName(dir);
		AS_GlobalData.Instance.baseLoaded = true;
	}

	public void ShowBinding()
	{
		InputCode.text = string.Empty;
		Dialog.SetActive(true);
		Dialog.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
	}

	public void CodeKeyboardClick()
	{
		keyboard = TouchScreenKeyboard.Open(InputCode.text, TouchScreenKeyboardType.Default, false, false, false, false);
		StartCoroutine("KeyboardLoop");
	}

	private IEnumerator KeyboardLoop()
	{
		while (keyboard != null && keyboard.done == false && keyboard.active == true)
		{
			InputCode.text = keyboard.text;
			yield return new WaitForSeconds(0.1f);
		}

		if (keyboard != null)
		{
			InputCode.text = keyboard.text;
		}
	}

	public void OKButtonClick()
	{
		if (InputCode.text.Length == 0)
		{
			AS_MessageClass.ShowSys(701);
			return;
		}

		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientUseRescueCode();
	}

	public void CloseButtonClick()
	{
		Dialog.SetActive(false);
	}

	private void ClientUseRescueCode()
	{
		StartCoroutine(SendClientUseRescueCode());
	}

	private IEnumerator SendClientUseRescueCode()
	{
		AS_ClientUseRescueCode command = new AS_ClientUseRescueCode();
		command.Execute(InputCode.text, 1);
		while (true)
		{
			yield return null;

			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientUseRescueCode, null);
				yield break;
			}

			if (command.CheckReply()) break;
		}

		AS_ConnectingMsgClass.hide();
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientUseRescueCode, null);
			yield break;
		}

		if (command.result)
		{
			Dialog.SetActive(false);
			if (command.refreshPlayerUID || command.isBackToTitle)
			{
				// the title shows the account it now holds
				Application.LoadLevel("AS_TitleScene");
			}
		}
		else
		{
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
	}
}
