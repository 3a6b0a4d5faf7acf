/*
 * Fetches asset patches for characters and for the title UI, and reports completion through the
 * public Loaded flag that callers poll. Each public entry point clears Loaded and starts a
 * coroutine. The coroutine builds a list of asset paths and hands it to an MS_DownLoadPatchClass
 * component on the same GameObject. It then waits frame by frame until that component's download
 * count reaches its total. The title path first fetches a server version file and compares it with
 * the local one, fetching the patch list JSON only when needed. While downloading, runInBackground
 * is on and screen sleep is set to never, and both are restored on normal completion.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_GachaDownloadClass : MonoBehaviour {
	/// <summary>
	/// False while a download coroutine runs. Set true on completion, on an empty id list, or when
	/// the editor skip in the list overload applies.
	/// </summary>
	public bool Loaded = false;

	/// <summary>
	/// Read only by the list overload, which shows and hides the connecting message only when this
	/// is set.
	/// </summary>
	public bool LoadingBar = true;
	/// <summary>
	/// When set, the list overload closes any error dialog that opens during the wait and stops
	/// waiting early, still marking Loaded true.
	/// </summary>
	public bool DisableErr = false;

	private AS_CharacterDefine DownloadCharDef;

	// paths
	private bool newPatchList = true;
	/// <summary>
	/// Polled by coDownloadPatchTitleUI. It is set true at the end of SendClientGetPatchVersion
	/// even when that request fails.
	/// </summary>
	private bool patchFileVersionSuccess = false;
	/// <summary>
	/// Only becomes true on a successful JSON reply, so the title flow keeps waiting across
	/// reconnect retries.
	/// </summary>
	private bool patchFileSuccess = false;

	public void DownloadPatch(int charID) {
		Loaded = false;
		StartCoroutine(coDownloadPatch(charID));
	}

	/// <summary>
	/// For one character it queues three localized UI tables, the full picture, the icon, two
	/// cut-ins and an optional voice. After the download, it reloads each table whose name shows up
	/// in the downloaded game data list.
	/// </summary>
	private IEnumerator coDownloadPatch(int charID) {
		Application.runInBackground = true;
		Screen.sleepTimeout = -1;
		AS_ConnectingMsgClass.Show();

		List<string> patchList = new List<string>();
		string localization = AS_Define.GetLocalizationPath();

		var ui = new string[] { "AS_CharacterFullPosDefine", "AS_StringTable", "AS_AllCharLevel" };
		string buf = localization + "/UI/{0}";
		for (int i = 0; i < ui.Length; ++i) {
			patchList.Add(String.Format(buf, ui[i]));
		}

		DownloadCharDef = AS_CharacterTable.Instance.GetCharDefine(charID);

		int fullPicId = AS_CharacterTable.Instance.ResolveCharFullPicAlias(DownloadCharDef);
		// D4 pads the resolved alias, so an id of 12 gives "CharFull/Mon_0012_n".
		patchList.Add(String.Format("CharFull/Mon_{0:D4}_n", fullPicId));

		int iconId = AS_CharacterTable.Instance.ResolveCharIconAlias(DownloadCharDef);
		patchList.Add(String.Format("CharBox/Box_Mon_{0:D4}", iconId));

		int cutInID = AS_CharacterTable.Instance.ResolveCutInAlias(DownloadCharDef);
		patchList.Add(String.Format("CutInNew/Cut-in_Monster{0:D4}", cutInID));
		// The localization path is placed directly after "CutIn", so the folder name changes with
		// the localization.
		patchList.Add(String.Format("CutIn"+localization+"/Cut-in_Monster{0:D4}-skill", cutInID));

		// The null and count checks come before indexing Appear[0], so a missing or empty voice
		// list never throws.
		if (AS_GlobalData.Instance.CharVoiceEnabled && DownloadCharDef.Voice.Appear != null
			&& DownloadCharDef.Voice.Appear.Count > 0
			&& !string.IsNullOrEmpty(DownloadCharDef.Voice.Appear[0])) {
			patchList.Add("Voice/" + DownloadCharDef.Voice.Appear[0]);
		}

		// Reuses an existing downloader so repeated calls don't stack components.
		MS_DownLoadPatchClass _c = gameObject.GetComponent<MS_DownLoadPatchClass>();
		if (_c == null) {
			_c = gameObject.AddComponent<MS_DownLoadPatchClass>();
		}
		_c.DownLoad(patchList);
		while (!_c.isBuildList) yield return null;
		// The do-while yields at least one frame before comparing counts, so a zero-item list
		// still finishes after one frame.
		do {
			yield return null;
		} while (_c.downLoadCount < _c.downLoadTotal);

		List<string> l = _c.GetGameDataList();

		// Matched by substring, so the table reloads only when a downloaded entry contains its
		// name.
		if(l.Exists(x => x.IndexOf("AS_CharacterFullPosDefine") != -1)) {
			AS_CharacterFullPosTable.Instance.Reload();
			do {
				yield return null;
			} while (!AS_CharacterFullPosTable.Instance.loaded);
		}

		if(l.Exists(x => x.IndexOf("AS_StringTable") != -1)) {
			AS_StringTable.Instance.Reload();
			do {
				yield return null;
			} while (!AS_StringTable.Instance.loaded);
		}

		if(l.Exists(x => x.IndexOf("AS_AllCharLevel") != -1)) {
			AS_LevelTable.Instance.Reload();
			do {
				yield return null;
			} while (!AS_LevelTable.Instance.loaded);
		}

		AS_ConnectingMsgClass.hide();
		Loaded = true;
		Screen.sleepTimeout = -2;
		Application.runInBackground = false;
	}

	public void DownloadPatch(List<int> idList, bool cutIn = true, bool battle = false) {
		// An empty list completes at once without starting a coroutine.
		if (idList.Count == 0) {
			Loaded = true;
			return;
		}
		Loaded = false;
		StartCoroutine(coDownloadPatch(idList, cutIn, battle));
	}

	private IEnumerator coDownloadPatch(List<int> idList, bool CutIn = true, bool battle = false) {
		// In the Windows or macOS editor the download is skipped unless the debug flag is set.
		if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)) {
			Loaded = true;
			yield break;
		}

		Application.runInBackground = true;
		Screen.sleepTimeout = -1;
	
		if (LoadingBar) AS_ConnectingMsgClass.Show();

		while (!AS_PatchListClass.Instance.loadedSource) yield return null;
		while (!AS_PatchListClass.Instance.loaded) yield return null;

		List<string> patchList = new List<string>();
		string localization = AS_Define.GetLocalizationPath();

		for (int i = 0; i < idList.Count; ++i) {
			int charID = idList[i];
			// An id of 0 is skipped and adds no paths.
			if (charID == 0) {
				continue;
			}

			DownloadCharDef = AS_CharacterTable.Instance.GetCharDefine(charID);

			int fullPicId = AS_CharacterTable.Instance.ResolveCharFullPicAlias(DownloadCharDef);
			patchList.Add(String.Format("CharFull/Mon_{0:D4}_n", fullPicId));

			int iconId = AS_CharacterTable.Instance.ResolveCharIconAlias(DownloadCharDef);
			patchList.Add(String.Format("CharBox/Box_Mon_{0:D4}", iconId));

			if (CutIn) {
				int cutInID = AS_CharacterTable.Instance.ResolveCutInAlias(DownloadCharDef);
				patchList.Add(String.Format("CutInNew/Cut-in_Monster{0:D4}", cutInID));

				patchList.Add(String.Format("CutIn"+localization+"/Cut-in_Monster{0:D4}-skill", cutInID));
			}
			// Resolved for every character, but used only when battle is true.
			int battleCharID = AS_CharacterTable.Instance.ResolveBattleCharAlias(DownloadCharDef);
			if (battle) {
				patchList.Add(String.Format("BattleChar/BattleChar{0:D4}Prefab", battleCharID));
			}
		}

		MS_DownLoadPatchClass _c = gameObject.GetComponent<MS_DownLoadPatchClass>();
		if (_c == null) {
			_c = gameObject.AddComponent<MS_DownLoadPatchClass>();
		}
		_c.DownLoad(patchList);
		while (!_c.isBuildList) yield return null;
		do {
			// Breaking here skips the rest of the wait and jumps to the completion steps below.
			if (DisableErr && AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable()) {
				AS_MessageDialogClass.DestroyUI();
				break;
			}
			yield return null;
		} while (_c.downLoadCount < _c.downLoadTotal);

		if (LoadingBar) AS_ConnectingMsgClass.hide();

		Loaded = true;
		Screen.sleepTimeout = -2;
		Application.runInBackground = false;
	}

	public void DownloadPatchTitleUI() {
		Loaded = false;
		StartCoroutine(coDownloadPatchTitleUI());
	}

	private IEnumerator coDownloadPatchTitleUI() {
		Application.runInBackground = true;
		Screen.sleepTimeout = -1;
		AS_Log.Log("### >>> Get Patch Version from server");

		ClientGetPatchVersion();
		while(!patchFileVersionSuccess)
			yield return null;

		while(!AS_PatchListClass.Instance.loadedLocal)
			yield return null;

		// Re-fetches the JSON when the versions differ or no source exists. Clearing loadedSource
		// then forces LoadSource below to read the new file.
		if(newPatchList || !AS_PatchListClass.Instance.SourceExist()) {
			ClientGetPatch();
			while (!patchFileSuccess)
				yield return null;

			AS_PatchListClass.Instance.loadedSource = false;
		}

		if(!AS_PatchListClass.Instance.loadedSource)
			AS_PatchListClass.Instance.LoadSource();

		AS_PatchListClass.Instance.SaveLocalVersion();

		while(!AS_PatchListClass.Instance.loadedSource)
			yield return null;

		// On an invalid source this shows an error dialog and ends the coroutine, leaving Loaded
		// false.
		if(!AS_PatchListClass.Instance.sourceValid) {
			AS_MessageDialogClass.Show(ST.sys(12) + " (1013)", null, CancelButtonClick, true);
			yield break;
		}

		MS_DownLoadPatchClass _c = gameObject.GetComponent<MS_DownLoadPatchClass>();
		if (_c == null) {
			_c = gameObject.AddComponent<MS_DownLoadPatchClass>();
		}
		_c.DownLoadTitleUI();
		while (!_c.isBuildList) yield return null;
		do {
			yield return null;
		} while (_c.downLoadCount < _c.downLoadTotal);
		Loaded = true;
		Screen.sleepTimeout = -2;
		Application.runInBackground = false;
	}

	void CancelButtonClick() {
		// Loads the title scene asynchronously. This is the cancel action for both error dialogs
		// and the reconnect prompt.
		Application.LoadLevelAsync("AS_TitleScene");
	}

	/// load version
	public void ClientGetPatchVersion() {
		patchFileVersionSuccess = false;
		StartCoroutine(SendClientGetPatchVersion());
	}

	IEnumerator SendClientGetPatchVersion() {
		newPatchList = true;
		var pf = AS_PatchListClass.GetPlatformPath();

		var LanguagePath = AS_Define.GetLocalizationPath();
		// The file name is "AS_Patch", then the localization path, then the platform path, then
		// "Ver.txt".
		var VersionFileName = "AS_Patch" + LanguagePath + pf + "Ver.txt";
		
		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", VersionFileName);

		newPatchList = true;
		// receive response
		do {
			yield return null;
			// A timeout only breaks the loop, so the ParseError and result checks below still run
			// on whatever reply exists.
			if (command.IsTimeout()) {
				AS_Log.Warning("### ProcCheckPatchUpdate download timeout");
				break;
			}

		} while (!command.CheckReply());

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_Log.Error("SendClientGetPatchVersion Fail");
		} else if (command.result) {
			// compare version
			AS_PatchListClass.Instance.LoadLocalVersion();
			AS_PatchListClass.Instance.LoadSourceVersion();
			while (!(AS_PatchListClass.Instance.loadedVersionLocal && AS_PatchListClass.Instance.loadedVersionSource))
				yield return null;

			// Only a matching comparison clears newPatchList. Every failure path leaves it true,
			// which forces a full patch list fetch.
			if (AS_PatchListClass.Instance.CompareVersion())
				newPatchList = false;
		} else {
			AS_Log.Error("SendClientGetPatchVersion Fail");
		}

		patchFileVersionSuccess = true;
	}

	/// load patch
	public void ClientGetPatch() {
		StartCoroutine(SendClientGetPatch());
	}


	/// <summary>
	/// The JSON counterpart of the version request. A timeout or parse error opens the reconnect
	/// prompt, whose retry calls ClientGetPatch and restarts this coroutine.
	/// </summary>
	IEnumerator SendClientGetPatch() {

		patchFileSuccess = false;

		var pf = AS_PatchListClass.GetPlatformPath();

		var LanguagePath = AS_Define.GetLocalizationPath();
		var FileName = "AS_Patch" + LanguagePath + pf + ".json";

		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", FileName);

		// receive response
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(ClientGetPatch, CancelButtonClick);
				yield break;
			}

		} while (!command.CheckReply());

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetPatch, CancelButtonClick);
			yield break;
		} else if (command.result) {
			patchFileSuccess = true;
		} else {
			// A failed server result shows error 1014 and leaves patchFileSuccess false, so the
			// title flow keeps waiting.
			AS_MessageDialogClass.Show(ST.sys(12) + " (1014)", null, CancelButtonClick, false);
			yield break;
		}

	}
}
