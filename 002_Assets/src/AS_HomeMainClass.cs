/*
 * Runs the home scene: Awake caches the top bar texts and bars, and Start either jumps to the
 * title scene or starts the music, the debug notice and WaitDataAndStart. That coroutine waits for
 * the global data and four tables, opens the requested view, then starts half-second stamina
 * polling and the patch check. Other code sets AS_GlobalData.Instance.isDirty, and Update answers
 * with one RefreshDataDisplay. The patch check chains coroutines that signal each other through
 * bool fields: a content timestamp request, then, if patchTS changed, a version file download, an
 * optional patch list download and a dialog offering the patch scene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Facebook.Unity;

public class AS_HomeMainClass : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; ProcCheckPatchTS calls through it.
	/// </summary>
	public static AS_HomeMainClass instance;

	public GameObject mainUIObject;
	public GameObject loadingUI;

	private GameObject debugNotice;

	private TextMesh textName;
	private tk2dTextMesh textStamina;
	private tk2dTextMesh textStaminaTime;
	private GameObject BarStamniaCover;
	private GameObject BarStamniaOverCover;
	private tk2dTextMesh textExp;
	private GameObject BarExpCover;
	private tk2dTextMesh textRank;
	private tk2dTextMesh textMoney;
	private GameObject MagicStoneEffect;
	private GameObject MoneyEffect;
	private tk2dTextMesh textMagicStone;
	private GameObject Warning;

	void Awake()
	{
		// Fix screen jitterness in iOS!
		QualitySettings.vSyncCount = 0;
		// targetFrameRate only takes effect while vSyncCount is 0.
		Application.targetFrameRate = 45;

		instance = this;

		// Each lookup below throws if TopBar or the named child is missing, because the result is
		// used at once.
		Transform tObjectList = GameObject.Find("TopBar").transform;
		textName = tObjectList.Find("TextName").GetComponent<TextMesh>();
		textStamina = tObjectList.Find("TextStamina").GetComponent<tk2dTextMesh>();
		textStaminaTime = tObjectList.Find("TextStaminaTime").GetComponent<tk2dTextMesh>();
		BarStamniaCover = tObjectList.Find("BarStaminaCover").gameObject;
		BarStamniaOverCover = tObjectList.Find("BarStaminaOverCover").gameObject;
		textExp = tObjectList.Find("TextExp").GetComponent<tk2dTextMesh>();
		BarExpCover = tObjectList.Find("BarExpCover").gameObject;
		textRank = tObjectList.Find("TextRank").GetComponent<tk2dTextMesh>();
		textMoney = tObjectList.Find("TextMoney").GetComponent<tk2dTextMesh>();
		textMagicStone = tObjectList.Find("TextMagicStone").GetComponent<tk2dTextMesh>();
		MagicStoneEffect = tObjectList.Find("MagicStoneEffect").gameObject;
		MoneyEffect = tObjectList.Find("MoneyEffect").gameObject;
		Warning = tObjectList.Find("Warning").gameObject;

		// Hidden here, and shown again in Start only when a debug setting calls for it.
		debugNotice = GameObject.Find("DebugNotice2");
		debugNotice.SetActive(false);

		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
	}
	
	// Use this for initialization
	void Start()
	{	
		AS_Log.Log("AS_HomeMainClass:Start() : Resources.UnloadUnusedAssets()");
		Resources.UnloadUnusedAssets();
		AS_WWWSchedule.ForceReset();
		
		// Returning here skips the music, data loading and every coroutine.
		if (AS_GlobalData.Instance.nextScene == AS_NextScene.Title) {
			Application.LoadLevel("AS_TitleScene");
			return;
		}

		AS_GlobalData.Instance.isDirty = true;

		if (loadingUI != null) {
			loadingUI.SetActive(true);
		}
		
		if (MS_BGMClass.instance != null) {
			MS_BGMClass.instance.PlayDefaultHome();
		} else {
			// Fallback when no MS_BGMClass exists: this object's own AudioSource plays the looping
			// clip, so that component must be present.
			AudioListener.volume = AS_GlobalData.Instance.mainVolume;

			GetComponent<AudioSource>().volume = AS_GlobalData.Instance.bgmVolume;
			GetComponent<AudioSource>().clip = Resources.Load("BGM/TitleAndMap") as AudioClip;
			GetComponent<AudioSource>().loop = true;
			GetComponent<AudioSource>().Play();
		}

		if (debugNotice) {
			// The label shows if any of these holds, and a non-empty notice text takes priority
			// over the fixed fallback text.
			bool show = AS_GlobalData.Instance.isDebugSkill 
				|| AS_GlobalData.Instance.isDebugDamageNotFinalize 
					|| AS_GlobalData.Instance.debugServerPath != string.Empty 
						|| AS_GlobalData.Instance.debugNotice != string.Empty;
			debugNotice.SetActive(show);

			if (show) {
				tk2dTextMesh textMesh = debugNotice.GetComponent<tk2dTextMesh>();
				if (AS_GlobalData.Instance.debugNotice != string.Empty) {
					textMesh.text = AS_GlobalData.Instance.debugNotice;
				} else {
					textMesh.text = "DEBUG MODE";
				}
				textMesh.Commit();
			}	
		}

		StartCoroutine("WaitDataAndStart");

		tk2dUIAudioManager.Instance.Volume(AS_GlobalData.Instance.sfxVolume);

		// The marker shows only when AS_TutorialClass.Quest() is false and quest 10175 is not
		// cleared.
		Warning.SetActive (!AS_TutorialClass.Quest () && !AS_GlobalData.Instance.CheckQuestClear (10175));
	}

	void OnDestroy()
	{
		instance = null;

		Resources.UnloadUnusedAssets();
	}

	// Update is called once per frame
	void Update()
	{
		if (AS_GlobalData.Instance.isDirty == true) {
			AS_GlobalData.Instance.isDirty = false;
			RefreshDataDisplay();
		}

		if (BackButtonChecker.IsBackButtonClick ()) {
			// The quit dialog is offered only once AS_MainInfoClass.instance exists.
			if(AS_MainInfoClass.instance != null) {			
				quit();
			}
		}
	}

	void quit()
	{
		AS_MessageDialogClass.Show(ST.sys(8), () => {
			Application.Quit();
		});
	}
	
	private IEnumerator CheckUpdateStamina ()
	{
		// Runs until the object is destroyed or deactivated.
		while (true) {
			UpdateStamina();
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	private void UpdateStamina()
	{						
		// Stamina is fractional: the integer part is shown, and the fraction is progress toward
		// the next point.
		float stamina = AS_GlobalData.Instance.playerData.stamina;
		float maxStamina = AS_GlobalData.Instance.playerData.maxStamina;
		
		if (textStamina != null) {
			textStamina.text = ((int)stamina).ToString() + " / " + maxStamina;
			
			if (stamina <= maxStamina) {
				textStamina.color = new Color(0.344f, 0.297f, 0.157f);
			} else {
				textStamina.color = new Color(0.027f, 0.580f, 0.970f);
			}
		}

		if (textStaminaTime != null) {
			if (stamina < maxStamina) {
				float f_leftTime = (stamina - (int)stamina);
				// Seconds until the next point: with staminaRecoverTime 300 and stamina 12.25,
				// leftTime = ceil(300 × 0.75) = 225, shown as "03:45".
				int leftTime = (int)System.Math.Ceiling ((double)AS_GlobalData.Instance.staminaRecoverTime * (double)(1.0f - f_leftTime));
				int minNewStamina = leftTime / 60;
				int secNewStamina = leftTime % 60;

				textStaminaTime.text = string.Empty + string.Format ("{0:D2}", minNewStamina) + ":" + string.Format ("{0:D2}", secNewStamina);
				textStaminaTime.gameObject.GetComponent<Renderer> ().enabled = true;
			} else {
				textStaminaTime.gameObject.GetComponent<Renderer> ().enabled = false;
			}
		}
		
		Vector3 scale = BarStamniaCover.transform.localScale;
		if (maxStamina > 0.0f) {
			// The cover hides the empty part of the bar: stamina 30 of 40 gives width 0.25, and at
			// or above max the width is 0. With max 0 the cover spans the whole bar.
			scale.x = (stamina < maxStamina) ? (1.0f - (float)stamina / (float)maxStamina) : 0.0f;
		} else {
			scale.x = 1.0f;
		}

		BarStamniaCover.transform.localScale = scale;
				
		if (stamina > maxStamina) {
			BarStamniaOverCover.SetActive(true);
		} else {
			BarStamniaOverCover.SetActive(false);
		}
		
		if (stamina > maxStamina) {
			scale = BarStamniaOverCover.transform.localScale;
			// The over-max bar width is the excess as a fraction of max: 50 of 40 gives 0.25.
			scale.x = ((float)stamina - (float)maxStamina) / (float)maxStamina;
			BarStamniaOverCover.transform.localScale = scale;
		}
	}
	
	private IEnumerator WaitDataAndStart()
	{
		// Neither wait has a timeout; each polls once per frame until its loaded flags are true.
		while (true) {
			if (AS_GlobalData.Instance.loaded == true) {
				break;
			}
			
			yield return null;
		}
		
		while (true) {
			if (AS_CharacterTable.Instance.loaded == true
			    && AS_LevelTable.Instance.loaded == true 
				&& AS_PlayerRankTable.Instance.loaded == true
				&& AS_StringTable.Instance.loaded == true) {
				break;
			}
			
			yield return null;
		}        

		AS_MainInfoClass.UIHomeFlag = true;

		// nextScene chooses which view AS_MainButtonBarClass opens; any other value goes home.
		if (AS_GlobalData.Instance.nextScene == AS_NextScene.RaidBoss) {
            AS_MainButtonBarClass.instance.ToRaidBoss();
		} else if (AS_GlobalData.Instance.nextScene == AS_NextScene.Battle) {
            AS_MainButtonBarClass.instance.ToLastQuest();
		} else {
			AS_MainButtonBarClass.instance.ToHome();
		}

		string message;
        // If key 1200001 is missing, message stays null and is still passed to the marquee.
        AS_StringTable.Instance.stringMap.TryGetValue(1200001, out message);
		AS_Marquee.instance.SetMessage(message);
		
		if (loadingUI != null) {
			loadingUI.SetActive(false);
		}
		
		AS_GlobalData.Instance.isDirty = true;

		// Stamina polling starts only after the data has loaded, since UpdateStamina reads
		// playerData.
		StartCoroutine(CheckUpdateStamina());

		// The patch check also reruns on every resume from pause.
		CheckPatchTS();
	}
	
	private void HomeButtonClick ()
	{
		AS_GlobalData.Instance.nextScene = AS_NextScene.Battle;
		Application.LoadLevel("AS_LoadingScene");
	}
	
	private void TeamButtonClick ()
	{
	}  
	
	private void OtherButtonClick ()
	{
		if (loadingUI != null) {
			loadingUI.SetActive(true);
		}
	}
	
	public void ShowLoading(bool isShow)
	{
		if (loadingUI != null) {
			loadingUI.SetActive(isShow);
		}
	}

	public void OnPlayerExpDispStyleChange()
	{
		AS_GlobalData.Instance.NextPlayerExpDisplayStyle();
		RefreshExpDisplay ();
	}
	
	public void RefreshDataDisplay ()
	{
		// Name, rank, money and magic stones come from the object FindObjectOfType returns, while
		// stamina comes from AS_GlobalData.Instance.
		AS_GlobalData globalData = (AS_GlobalData)FindObjectOfType (typeof(AS_GlobalData));
		
		// Header.
		if (textName != null) {
			textName.text = globalData.playerData.playerName;
		}
		
		// Stamina
		float stamina = AS_GlobalData.Instance.playerData.stamina;
		float maxStamina = AS_GlobalData.Instance.playerData.maxStamina;
		
		if (textStamina != null) {
			textStamina.text = ((int)stamina).ToString() + " / " + maxStamina;
			if (stamina <= maxStamina) {
				textStamina.color = new Color(0.344f, 0.297f, 0.157f);
			} else {
				// Uses the same bar math as UpdateStamina, but the over-max text color here
				// differs from the one set there.
				textStamina.color = new Color(0.715f, 0.152f, 0.777f);
			}
		}
		
		Vector3 scale = BarStamniaCover.transform.localScale;
		if (maxStamina > 0.0f) {
			scale.x = (stamina < maxStamina) ? (1.0f - (float)stamina / (float)maxStamina) : 0.0f;
		} else {
			scale.x = 1.0f;
		}
		BarStamniaCover.transform.localScale = scale;
		
		if (stamina > maxStamina) {
			BarStamniaOverCover.SetActive(true);
		} else {
			BarStamniaOverCover.SetActive(false);
		}
		
		if (stamina > maxStamina) {
			scale = BarStamniaOverCover.transform.localScale;
			scale.x = ((float)stamina - (float)maxStamina) / (float)maxStamina;
			BarStamniaOverCover.transform.localScale = scale;
		}
		
		// Exp.
		RefreshExpDisplay ();
		
		// Rank.
		if (textRank != null) {
			textRank.text = string.Empty + globalData.playerData.playerRank;
		}
		
		// Money.
		if (textMoney != null) {
			int prevMoney = 0;
			
			// The previous value is read back from the label: "1,234" parses to 1234 once commas
			// are removed, and int.Parse throws if the text is not a plain number. Any change, up
			// or down, plays the money particles.
			prevMoney = int.Parse (textMoney.text.Replace (",",string.Empty));
			if (prevMoney != globalData.playerData.playerMoney) {
				MoneyEffect.GetComponent<ParticleSystem> ().Play ();		
			}
			
			// "#,#0" adds group separators, so 1234567 shows as "1,234,567" in a culture that
			// groups with commas.
			textMoney.text = string.Empty + globalData.playerData.playerMoney.ToString ("#,#0");
		}
		
		// Magic crystal.
		if (textMagicStone != null) {
			int prevMagicStone = 0;
			
			// TryParse yields 0 on unreadable text, and only an increase plays the stone
			// particles.
			int.TryParse (textMagicStone.text, out prevMagicStone);
			if (prevMagicStone < globalData.playerData.totalMagicStone) {
				MagicStoneEffect.GetComponent<ParticleSystem> ().Play ();		
			}
			
			textMagicStone.text = string.Empty + globalData.playerData.totalMagicStone;
		}
	}
	
	private void RefreshExpDisplay ()
	{
		AS_GlobalData globalData = AS_GlobalData.Instance;
		int gainedExp = 0;
		int nextExp = 1;
		
		// Progress is measured within the current rank. With table exp 100 at the current rank,
		// 250 at the next, and playerExp 180, nextExp is 150 and gainedExp is 80. At the last rank
		// the defaults 0 and 1 remain.
		if (globalData.playerData.playerRank + 1 < AS_PlayerRankTable.Instance.rankTable.Length) {    
			nextExp = AS_PlayerRankTable.Instance.rankTable [globalData.playerData.playerRank  + 1].exp -  AS_PlayerRankTable.Instance.rankTable [globalData.playerData.playerRank].exp;
			gainedExp = globalData.playerData.playerExp - AS_PlayerRankTable.Instance.rankTable [globalData.playerData.playerRank].exp;
		}
		
		if (gainedExp < 0) {
			gainedExp = 0;
		}

		// These floors keep the bar division away from zero and keep progress from going negative.
		if (nextExp <= 0) {
			nextExp = 1;
		}
		
		if (textExp != null) {
			if (AS_GlobalData.Instance.playerExpDispStyle == AS_ExpDisplayStyle.Fraction) {
				textExp.text = (gainedExp + " / " + nextExp);
			} else {
				textExp.text = "Next: " + (nextExp - gainedExp);
			}
		}

		Vector3 scale = BarExpCover.transform.localScale;
		scale.x = 0.0f;
		// Continuing the example: cover width is 1 − 80/150 ≈ 0.47 and the text reads "80 / 150"
		// or "Next: 70". Progress beyond nextExp gives a full cover.
		scale.x = (gainedExp <= nextExp) ? (1.0f - (float)gainedExp / (float)nextExp) : 1.0f;
		BarExpCover.transform.localScale = scale;
	}

	void OnApplicationPause(bool pause)
	{	
		if (!pause) {
			AS_Log.Log("Resuming from Home");
			if(FB.IsInitialized)
				FB.LogAppEvent(AppEventName.ActivatedApp);

			// When the client day has changed and no shop instance exists, the dialog's callback
			// ReEnterGame reloads through the loading scene.
			if ((AS_GlobalData.Instance.IsClientDayChanged() == true)
			    && (AS_ShopGoogleClass.instance == null)) {
				AS_MessageDialogClass.Show(ST.sys (918), null, ReEnterGame, true);
			}

			CheckPatchTS ();
		}
	}

	public void ReEnterGame()
	{
		if (loadingUI != null) {
			loadingUI.SetActive(true);
		}
		
		AS_GlobalData.Instance.nextScene = AS_NextScene.HomeAfterSecretStage;
		Application.LoadLevel("AS_LoadingScene");
	}

	private AS_BackButtonClass BackButtonChecker;

	/// <summary>
	/// Done flag, set by SendClientGetPatchVersion on every path and polled by
	/// ProcCheckPatchFileUpdate.
	/// </summary>
	private bool patchFileVersionSuccess;

	/// <summary>
	/// Done flag, set by SendClientGetPatch on every path whether the request succeeded or not.
	/// </summary>
	private bool patchFileSuccess;

	/// <summary>
	/// True unless the last version check found matching versions, in which case the patch list
	/// download is skipped.
	/// </summary>
	private bool newPatchList = true;

	/// <summary>
	/// Set by a successful reply or by GetContentTimestampCancel; ProcCheckPatchTS waits on it.
	/// </summary>
	public bool getContentTimestampSuccess = false;

	public void CheckPatchTS()
	{
		StartCoroutine("ProcCheckPatchTS");
	}

	private IEnumerator ProcCheckPatchTS()
	{
		// Compared with patchTS after the wait; if the two are equal the check ends there.
		uint lastPatchTS = AS_GlobalData.Instance.patchTS;

		instance.ClientGetContentTimestamp();

		while (true) {
			// After a timeout or parse error, the retry restarts the request and this loop keeps
			// waiting, while cancel ends the wait. A reply with result false leaves the flag
			// false, so the loop keeps waiting.
			if (instance.IsContentTimestampSuccess()) {
				break;
			}

			yield return null;
		}

		if (lastPatchTS == AS_GlobalData.Instance.patchTS) {
			AS_Log.Warning("### ProcCheckPatchUpdate patchTS no changed");
			yield break;
		}

		CheckPatchFileUpdate();
	}

	public void CheckPatchFileUpdate()
	{
		StartCoroutine("ProcCheckPatchFileUpdate");
	}

	private IEnumerator ProcCheckPatchFileUpdate()
	{
		AS_Log.Warning("### ProcCheckPatchFileUpdate");

		// The sender resets patchFileVersionSuccess before its first yield, so this loop cannot
		// see a leftover true.
		ClientGetPatchVersion();
		while (!patchFileVersionSuccess) {
			yield return null;
		}

		if (newPatchList || !AS_PatchListClass.Instance.SourceExist()) {
			// The list is fetched when the versions differ or no source is stored. loadedSource is
			// then cleared so that LoadSource reads the new file.
			ClientGetPatch();
			while (!patchFileSuccess) {
				yield return null;
			}

			AS_PatchListClass.Instance.loadedSource = false;
		}

		if (!AS_PatchListClass.Instance.loadedSource) {
			AS_PatchListClass.Instance.LoadSource();
		}

		AS_PatchListClass.Instance.SaveLocalVersion();

		while (!AS_PatchListClass.Instance.loadedSource) {
			yield return null;
		}

		if (!AS_PatchListClass.Instance.sourceValid) {
			AS_Log.Warning("### ProcCheckPatchUpdate source Invaid");
			yield break;
		}

		bool patch = false;

		while (!AS_PatchListClass.Instance.loaded) {
			yield return null;
		}

		bool checkAllPatch = false;
		// PatchExist returning false means a patch is needed, and the dialog offers
		// LoadDownPatchScene; otherwise the list is saved.
		if (!MS_PatchCheckClass.PatchExist(checkAllPatch)) {
			patch = true;
		}

		if (!patch) {
			AS_PatchListClass.Instance.Save();
		}

		if (patch) {
			AS_Log.Warning("### New patch update");
			AS_MessageDialogClass.Show(ST.sys(9), null, LoadDownPatchScene, true);
		} else {
			AS_Log.Warning("### No update");
		}
	}

	public void ClientGetPatchVersion()
	{
		StartCoroutine(SendClientGetPatchVersion());
	}

	private IEnumerator SendClientGetPatchVersion()
	{
		// Starts true, so a timeout, parse error or failed reply all lead to a full list download;
		// only a matching CompareVersion clears it.
		newPatchList = true;
		patchFileVersionSuccess = false;

		string platformPath = AS_PatchListClass.GetPlatformPath();
		string languagePath = AS_Define.GetLocalizationPath();
		string patchFileVersionName = "AS_Patch" + languagePath + platformPath + "Ver.txt";

		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", patchFileVersionName);

		newPatchList = true;

		while (true) {
			yield return null;

			if (command.IsTimeout()) {
				AS_Log.Warning("### ProcCheckPatchUpdate download timeout");
				break;
			}

			if (command.CheckReply()) {
				break;
			}
		}

		// A timeout also reaches this point, since the wait loop simply breaks.
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_Log.Error("SendClientGetPatchVersion Fail");
		} else if (command.result) {
			AS_PatchListClass.Instance.LoadLocalVersion();
			AS_PatchListClass.Instance.LoadSourceVersion();

			while (!AS_PatchListClass.Instance.loadedVersionLocal || !AS_PatchListClass.Instance.loadedVersionSource) {
				yield return null;
			}

			if (AS_PatchListClass.Instance.CompareVersion()) {
				newPatchList = false;
			}
		} else {
			AS_Log.Error("SendClientGetPatchVersion Fail");
		}

		// Set on every path so ProcCheckPatchFileUpdate always resumes.
		patchFileVersionSuccess = true;
	}

	public void ClientGetPatch()
	{
		StartCoroutine(SendClientGetPatch());
	}

	private IEnumerator SendClientGetPatch()
	{
		patchFileSuccess = false;

		string platformPath = AS_PatchListClass.GetPlatformPath();
		string languagePath = AS_Define.GetLocalizationPath();
		string patchFileName = "AS_Patch" + languagePath + platformPath + ".json";

		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", patchFileName);

		while (true) {
			yield return null;

			if (command.IsTimeout()) {
				break;
			}

			if (command.CheckReply()) {
				break;
			}
		}

		if (command.ParseError()) {
			AS_Log.Error("SendClientGetPatch Parse Error");
		} else if (command.result) {
			patchFileSuccess = true;
		} else {
			AS_Log.Error("SendClientGetPatch Fail");
		}

		// Overrides the branches above: the flag only means the request finished, and failures are
		// only logged.
		patchFileSuccess = true;
	}

	private void LoadDownPatchScene()
	{
		Application.LoadLevel("AS_DownPatchScene");
	}

	public void ClientGetContentTimestamp()
	{
		// Cleared before the coroutine starts so pollers wait for this new attempt; the retry
		// callback re-enters here.
		getContentTimestampSuccess = false;
		StartCoroutine(SendClientGetContentTimestamp());
	}

	public void GetContentTimestampCancel()
	{
		// Lets the waiting loop in ProcCheckPatchTS move on without a reply.
		getContentTimestampSuccess = true;
	}

	public bool IsContentTimestampSuccess()
	{
		return getContentTimestampSuccess;
	}

	private IEnumerator SendClientGetContentTimestamp()
	{
		AS_Tracer tracer = new AS_Tracer(">>>> SendClientGetContentTimestamp");

		AS_ClientGetContentTimestamp command = new AS_ClientGetContentTimestamp();
		command.Execute();

		while (true) {
			yield return null;

			if (command.IsTimeout()) {
				// This attempt ends here, and tracer.Exit is not reached. The flag stays false
				// until a retry succeeds or the cancel callback runs.
				AS_ConnectingMsgClass.ReConnecting(ClientGetContentTimestamp, GetContentTimestampCancel);
				yield break;
			}

			if (command.CheckReply()) {
				break;
			}
		}

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetContentTimestamp, GetContentTimestampCancel);
			yield break;
		}

		if (command.result) {
			getContentTimestampSuccess = true;
			AS_Log.Log("AS_ClientGetContentTimestamp Success");
		} else {
			AS_Log.Error("AS_ClientGetContentTimestamp Fail");
		}

		tracer.Exit();
	}
}
