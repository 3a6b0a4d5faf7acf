/*
 * Works out which patch asset bundles are out of date and downloads them, showing progress on a UI
 * object made from a prefab. Each public DownLoad* entry point activates the object and starts a
 * coroutine. That coroutine waits for the character table and patch list to load, fills
 * DownLoadList (folder to file names) with one of the Build* methods, and then runs
 * ClientLoadPatch. ClientLoadPatch orders the folders and passes each one to DownloadListLoop,
 * which starts ClientDownloadBase coroutines in parallel batches. Progress lives in shared fields:
 * downLoadTotal is set by the Build* methods, downLoadCount is raised on each success, and
 * isBuildList marks that a list exists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

public class MS_DownLoadPatchClass : MonoBehaviour {
	/// <summary>
	/// Maps a folder key to the file names (no extension) that need downloading. The Build* methods
	/// fill it and ClientLoadPatch reads it. Only Reset and DownLoad clear it, so the other entry
	/// points add to whatever it already holds.
	/// </summary>
	Dictionary<string, List<string>> DownLoadList = new Dictionary<string, List<string>>();

	public TextMesh DebugText;

	/// <summary>
	/// Starts at 1 and Reset sets it back to 1 until a Build* method recounts it as the number of
	/// queued file names across all folders.
	/// </summary>
	public int downLoadTotal = 1;
	public int downLoadCount = 0;
	public bool isBuildList = false;
	/// <summary>
	/// Holds downLoadCount as it was at the last patch-list save, so DownloadListLoop can save once
	/// more than 35 files have finished since then.
	/// </summary>
	public int saveCount = 0;

	/// <summary>
	/// One flag per parallel download slot in the current batch. DownloadListLoop allocates it and
	/// ClientDownloadBase sets its own slot index when a file succeeds.
	/// </summary>
	private bool[] DownloadLineComplete;

	/// <summary>
	/// Loads the prefab from Resources and parents the instance under the main UI anchor, found by
	/// its full object name. It copies the prefab's local position, because reparenting keeps the
	/// world position. The object stays inactive until a DownLoad* call turns it on.
	/// </summary>
	public static GameObject CreateUI() {
		GameObject PrefabObj = Resources.Load("UIPrefabs/DownLoadPatch", typeof(GameObject)) as GameObject;
		GameObject GObj = Instantiate(PrefabObj) as GameObject;
		GObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		GObj.transform.localPosition = PrefabObj.transform.localPosition;
		GObj.SetActive (false);
		return GObj;
	}

	public void DestroyUI() {
		Destroy( this.gameObject );
	}

	/// <summary>
	/// Clears the list and progress state before reuse. saveCount and DebugText are not touched.
	/// </summary>
	public void Reset() {
		isBuildList = false;
		downLoadCount = 0;
		downLoadTotal = 1;
		DownLoadList.Clear ();
	}

	public void DownLoadAll() {
		gameObject.SetActive (true);
		StartCoroutine (coDownLoadAll ());
	}

	/// <summary>
	/// The order matters: WaitLoadData must finish first, because BuildFileListAll reads PatchTable
	/// and the patch download starts only once the list is built. BuildFileListAll sets isBuildList
	/// itself.
	/// </summary>
	IEnumerator coDownLoadAll() {
		yield return StartCoroutine ( WaitLoadData() );
		bool isDebug = Debug.isDebugBuild || 
						(AS_GlobalData.Instance.isDebugSkill
						|| AS_GlobalData.Instance.isDebugDamageNotFinalize 
		                || AS_GlobalData.Instance.debugServerPath != string.Empty
		           		|| AS_GlobalData.Instance.debugNotice != string.Empty);
		BuildFileListAll();
		StartCoroutine (ClientLoadPatch ());
	}

	public void DownLoadAllMini() {
		gameObject.SetActive (true);
		StartCoroutine (coDownLoadAllMini ());
	}
	
	IEnumerator coDownLoadAllMini() {
		yield return StartCoroutine ( WaitLoadData() );
		bool isDebug = Debug.isDebugBuild || 
			(AS_GlobalData.Instance.isDebugSkill
			 || AS_GlobalData.Instance.isDebugDamageNotFinalize 
			 || AS_GlobalData.Instance.debugServerPath != string.Empty
			 || AS_GlobalData.Instance.debugNotice != string.Empty);
		BuildFileListMini();
		StartCoroutine (ClientLoadPatch ());
	}

	public void DownLoad(List<string> patchList) {
		gameObject.SetActive (true);
		StartCoroutine (coDownLoad (patchList));
	}

	/// <summary>
	/// The list is cleared here, so only the files passed in are queued even if an earlier call
	/// left entries behind.
	/// </summary>
	IEnumerator coDownLoad(List<string> patchList) {
		yield return StartCoroutine ( WaitLoadData() );
		DownLoadList.Clear ();
		BuildFileList (patchList);
		isBuildList = true;
		StartCoroutine (ClientLoadPatch ());
	}

	public void DownLoadTutorial() {
		gameObject.SetActive (true);
		StartCoroutine (coDownLoadTutorial ());
	}
	
	IEnumerator coDownLoadTutorial() {
		yield return StartCoroutine ( WaitLoadData() );
		BulidTutorialFileList ();
		isBuildList = true;
		StartCoroutine (ClientLoadPatch ());
	}

	public void DownLoadTitleUI()
	{
		gameObject.SetActive(true);
		StartCoroutine (coDownLoadTitleUI());
	}

	IEnumerator coDownLoadTitleUI()
	{
		yield return StartCoroutine ( WaitLoadData());
		BulidTitleUIFileList();
		isBuildList = true;
		StartCoroutine(ClientLoadPatch());
	}

	/// <summary>
	/// Each do-while yields at least one frame, even when the data is already loaded. The character
	/// table is waited on first, then the patch list's loadedSource flag, since the Build* methods
	/// read both.
	/// </summary>
	IEnumerator WaitLoadData() {
		do {
			yield return null;
		} while (AS_CharacterTable.Instance == null || AS_CharacterTable.Instance.loaded == false);
		do {
			yield return null;
		} while (AS_PatchListClass.Instance == null || AS_PatchListClass.Instance.loadedSource == false);
	}

	/// <summary>
	/// Walks every server folder in PatchTable. It makes sure a local table exists for each folder,
	/// creating an empty one if needed. Each server entry is compared with its local MD5, using an
	/// empty string when the file is unknown locally. When Compare returns false, the name is
	/// queued and its stored MD5 is set to empty. Folders with nothing to fetch get no entry in
	/// DownLoadList.
	/// </summary>
	void BuildFileListAll() {
		foreach (KeyValuePair<string, Dictionary<string, string>> pair in AS_PatchListClass.Instance.PatchTable)
		{
			Dictionary<string, string> pairLocal;
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(pair.Key, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(pair.Key, pairLocal);
			}
			// Selects the folder before the loop, so the two-argument SetMd5 calls below come
			// after this selection.
			AS_PatchListClass.Instance.SelectFolderTableLocal(pair.Key);
			List<string> strList = new List<string>();
			foreach (KeyValuePair<string, string> subPair in pair.Value)
			{
				string subValue;
				if (pairLocal.TryGetValue(subPair.Key, out subValue) == false) { 
					subValue = string.Empty;
				}
				if (MS_PatchCheckClass.Compare(pair.Key, subPair.Key, subPair.Value, subValue) == false) {
					strList.Add(subPair.Key);
					AS_PatchListClass.Instance.SetMd5(subPair.Key, string.Empty);
				}
			}
			if (strList.Count > 0) DownLoadList.Add (pair.Key, strList);
		}
		// The total is recounted over the whole dictionary, so entries already in DownLoadList are
		// counted too.
		downLoadTotal = 0;
		foreach (KeyValuePair<string, List<string>> pair in DownLoadList)
		{
			downLoadTotal += pair.Value.Count;
		}
		isBuildList = true;
	}

	/// <summary>
	/// Works like BuildFileListAll but skips the large per-character folders in the ignore list.
	/// For those folders it queues only files belonging to characters in AS_GlobalData's charData.
	/// Their names come from resolved IDs passed through format strings.
	/// </summary>
	void BuildFileListMini() {
		string localization = AS_Define.GetLocalizationPath ();

		Dictionary<string, string> pairLocal;
		
		List<string> ignoreFolderList = new List<string> ();
		ignoreFolderList.Add ("BattleChar");
		ignoreFolderList.Add ("CharFull");
		ignoreFolderList.Add ("CutInNew");
		// The localized cut-in folder name is built from the localization path, so it matches the
		// key that BuildFileBase and ClientLoadPatch use below.
		ignoreFolderList.Add ("CutIn" + localization);
		ignoreFolderList.Add ("Drama");
		ignoreFolderList.Add ("Voice");

		foreach (KeyValuePair<string, Dictionary<string, string>> pair in AS_PatchListClass.Instance.PatchTable) {
			if (ignoreFolderList.Contains(pair.Key)) {
				continue;
			}
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(pair.Key, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(pair.Key, pairLocal);
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(pair.Key);
			List<string> strList = new List<string>();
			foreach (KeyValuePair<string, string> subPair in pair.Value) {
				string subValue;
				if (pairLocal.TryGetValue(subPair.Key, out subValue) == false) { 
					subValue = string.Empty;
				}
				if (MS_PatchCheckClass.Compare(pair.Key, subPair.Key, subPair.Value, subValue) == false) {
					strList.Add(subPair.Key);
					AS_PatchListClass.Instance.SetMd5(subPair.Key, string.Empty);
				}
			}
			if (strList.Count > 0) DownLoadList.Add (pair.Key, strList);
		}

		{
			List<int> idList = new List<int> ();
			
			//BattleChar
			for (int i = 0; i < AS_GlobalData.Instance.charData.Count; i++) {
				// Each character ID goes through the table's alias resolution before formatting.
				// The int overloads of BuildFileBase skip any ID that resolves to 0.
				int charID = AS_CharacterTable.Instance.ResolveBattleCharAlias (AS_GlobalData.Instance.charData [i].ID);
				idList.Add (charID);
			}
			
			// Uses a four-digit zero-padded format, so a resolved ID of 12 becomes
			// "BattleChar0012Prefab". Only names that also exist in the server table for that
			// folder are queued.
			BuildFileBase ("BattleChar", "BattleChar{0:D4}Prefab", idList);
			
			//CharFull
			idList.Clear ();
			
			for (int i = 0; i < AS_GlobalData.Instance.charData.Count; i++) {
				int charID = AS_CharacterTable.Instance.ResolveCharFullPicAlias (AS_GlobalData.Instance.charData [i].ID);
				idList.Add (charID);
			}
			
			BuildFileBase ("CharFull", "Mon_{0:D4}_n", idList);
			
			//CutInNew
			idList.Clear ();
			
			for (int i = 0; i < AS_GlobalData.Instance.charData.Count; i++) {
				int charID = AS_CharacterTable.Instance.ResolveCutInAlias (AS_GlobalData.Instance.charData [i].ID);
				idList.Add (charID);
			}
			
			BuildFileBase ("CutInNew", "Cut-in_Monster{0:D4}", idList);
			
			//CutIn Skill
			idList.Clear ();
			
			for (int i = 0; i < AS_GlobalData.Instance.charData.Count; i++) {
				int charID = AS_CharacterTable.Instance.ResolveCutInAlias (AS_GlobalData.Instance.charData [i].ID);
				idList.Add (charID);
			}

			// Reuses the cut-in aliases with the "-skill" suffix in the localized folder. For
			// example, ID 5 becomes "Cut-in_Monster0005-skill".
			BuildFileBase ("CutIn" + localization, "Cut-in_Monster{0:D4}-skill", idList);

			//Voice
			List<string> strList = new List<string> ();
			// GetCharDefine's result is dereferenced without a null check, and so is its Voice
			// member. Each of the four voice lists is checked only for null and emptiness, and
			// blank names are dropped. The same name can be added more than once if several
			// characters share it.
			for (int i = 0; i < AS_GlobalData.Instance.charData.Count; i++) {
				AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine (AS_GlobalData.Instance.charData [i].ID);
				if( charDefine.Voice.Attack != null && charDefine.Voice.Attack.Count > 0 ) {
					for( int j = 0; j < charDefine.Voice.Attack.Count; j++ ) {
						if( !string.IsNullOrEmpty( charDefine.Voice.Attack[j] ) ) {
							strList.Add( charDefine.Voice.Attack[j] );
						}
					}
				}
				if( charDefine.Voice.Appear != null && charDefine.Voice.Appear.Count > 0 ) {
					for( int j = 0; j < charDefine.Voice.Appear.Count; j++ ) {
						if( !string.IsNullOrEmpty( charDefine.Voice.Appear[j] ) ) {
							strList.Add( charDefine.Voice.Appear[j] );
						}
					}
				}
				if( charDefine.Voice.Skill != null && charDefine.Voice.Skill.Count > 0 ) {
					for( int j = 0; j < charDefine.Voice.Skill.Count; j++ ) {
						if( !string.IsNullOrEmpty( charDefine.Voice.Skill[j] ) ) {
							strList.Add( charDefine.Voice.Skill[j] );
						}
					}
				}
				if( charDefine.Voice.Win != null && charDefine.Voice.Win.Count > 0 ) {
					for( int j = 0; j < charDefine.Voice.Win.Count; j++ ) {
						if( !string.IsNullOrEmpty( charDefine.Voice.Win[j] ) ) {
							strList.Add( charDefine.Voice.Win[j] );
						}
					}
				}
			}
			
			// With a "{0}" format, the voice names are looked up as they are.
			BuildFileBase ("Voice", "{0}", strList);
		}

		downLoadTotal = 0;
		foreach (KeyValuePair<string, List<string>> pair in DownLoadList)
		{
			downLoadTotal += pair.Value.Count;
		}
		isBuildList = true;
	}

	/// <summary>
	/// Builds a list holding only battle-character files, using the "a" suffix format, and then
	/// recounts the total.
	/// </summary>
	void BuildCharFileList(int[] charList) {
		//BattleChar
		BuildFileBase("BattleChar", "BattleChar{0:D4}a", charList);
		downLoadTotal = 0;
		foreach (KeyValuePair<string, List<string>> pair in DownLoadList)
		{
			downLoadTotal += pair.Value.Count;
		}
		isBuildList = true;
	}

	/// <summary>
	/// Each entry is a path such as "Voice/abc.unity3d". GetDirectoryName gives the folder "Voice"
	/// and GetFileNameWithoutExtension gives the key "abc". The file is queued only if the selected
	/// server folder table exists, is non-empty and contains the name. A name already queued under
	/// the same folder is not added again.
	/// </summary>
	void BuildFileList(List<string> patchList) {
		for( int i = 0; i < patchList.Count; i++ ) {
			string folder = Path.GetDirectoryName( patchList[i] );
			string fileName = Path.GetFileNameWithoutExtension ( patchList[i] );
		
			Dictionary<string, string> pairLocal;
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(folder, pairLocal);
			}
		
			string md5 = string.Empty;
		
			// When the server table has no entry, md5 stays empty and is passed to Compare that
			// way.
			if (AS_PatchListClass.Instance.PatchTable.ContainsKey (folder) && AS_PatchListClass.Instance.PatchTable [folder].ContainsKey (fileName)) {
				md5 = AS_PatchListClass.Instance.PatchTable [folder][fileName];
			}
		
			AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
			// Both the local and the server folder are selected, because the checks below read
			// SelectTable, which is set here.
			AS_PatchListClass.Instance.SelectFolderTable(folder);
		
			if(AS_PatchListClass.Instance.SelectTable == null || AS_PatchListClass.Instance.SelectTable.Count == 0) {
				continue;
			}
		
			if(AS_PatchListClass.Instance.SelectTable.ContainsKey(fileName) == false) {
				continue;
			}
		
			string subValue;
			if (pairLocal.TryGetValue(fileName, out subValue) == false) { 
				subValue = string.Empty;
			}
			if (MS_PatchCheckClass.Compare(folder, fileName, md5, subValue) == false) {
				if(DownLoadList.ContainsKey( folder ) ) {
					if( !DownLoadList[folder].Contains( fileName ) ) {
						DownLoadList[folder].Add( fileName );
					}
				} else {
					List<string> strList = new List<string> ();
					strList.Add( fileName );
					DownLoadList.Add( folder, strList );
				}
				AS_PatchListClass.Instance.SetMd5(fileName, string.Empty);
			}
		}

		downLoadTotal = 0;
		foreach (KeyValuePair<string, List<string>> pair in DownLoadList)
		{
			downLoadTotal += pair.Value.Count;
		}
		isBuildList = true;
	}

	/// <summary>
	/// Queues the fixed set of assets the tutorial needs: listed skill cut-ins, one zone map, named
	/// localized UI collections, and every out-of-date file in the BattleEffect and Sound folders.
	/// </summary>
	void BulidTutorialFileList() {
		string localization = AS_Define.GetLocalizationPath ();

		//CutIn
		{
			int[] idList = {
				1,3,5,7,9,11,
				14,
				18,
				36,38,40,
				129,132,135,141,
			};
			
			// The int[] overload formats each ID as four digits, so 129 becomes
			// "Cut-in_Monster0129-skill".
			BuildFileBase("CutIn" + localization, "Cut-in_Monster{0:D4}-skill", idList);
		}
		
		//ZoneMap
		{
			string[] idList = {
				"Zone00_00Prefab",
			};
			
			BuildFileBase("ZoneMap", "{0}", idList);
		}

		//UI

		{
			string[] idList = {
				"NewGameTextSpriteCollection",
				"MainHomeTextSpriteCollection",
				"ShortCutTextSpriteCollection",
				"QuestWorldTextSpriteCollection",
				"QuestTextSpriteCollection",
				"AssistTextSpriteCollection",
				"QuestPartyTextSpriteCollection",
				"CharListTextSpriteCollection",
				"CharListBaseTextSpriteCollection",
				"TypeTextSpriteCollection",
				"CharSortTextSpriteCollection",
				"CharStatusTextSpriteCollection",
				"CharEvolveTextSpriteCollection",
				"CharUpgradeTextSpriteCollection",
				"CharUpgrade2TextSpriteCollection",
				"Compose_Eff01",
				"GachaExTextSpriteCollection",
				"GachaEffTextSpriteCollection",
				"PresentTextSpriteCollection",
				"BattleMainTextSpriteCollection",
				"BattleMenuTextSpriteCollection",
				"ResultTextSpriteCollection",
				"BattleTutorial11",
				"BattleTutorial12",
				"BattleTutorial13",
				"BattleTutorial14",
				"BattleTutorial21",
				"BattleTutorial22",
				"BattleTutorial23",
				"BattleTutorial31",
				"World_00_001",
			};
			
			// The UI folder key is the localization path followed by "/UI", so it must match how
			// PatchTable names that folder.
			BuildFileBase( localization + "/UI", "{0}", idList );
			
		}
		

		//BattleEffect
		{
			// The one-argument overload checks every file the server lists in the folder, not a
			// chosen subset.
			BuildFileBase("BattleEffect" );
		}
		
		//Sound
		{
			BuildFileBase("Sound" );
		}		

		downLoadTotal = 0;
		foreach (KeyValuePair<string, List<string>> pair in DownLoadList)
		{
			downLoadTotal += pair.Value.Count;
		}
		isBuildList = true;
	}

	/// <summary>
	/// Queues only the localized UI sprite collections that the title screen uses, then recounts
	/// the total.
	/// </summary>
	void BulidTitleUIFileList()
	{
		string localization = AS_Define.GetLocalizationPath ();
		//UI
		string[] idList = {
			"CommonTextSpriteCollection",
			"ConnectingTextSpriteCollection",
			"CharListBaseTextSpriteCollection",
			"CharSelectTextSpriteCollection",
			"DownloadTextSpriteCollection",
			"DeclarDialogTextSpriteCollection",
			"DeclarInfoTextSpriteCollection",
			"LoadingTextSpriteCollection",
			"NoticeTextSpriteCollection",
			"RegulationTextSpriteCollection",
			"TitleTextSpriteCollection",
		};
		
		BuildFileBase( localization + "/UI", "{0}", idList );
		
		downLoadTotal = 0;
		foreach (KeyValuePair<string, List<string>> pair in DownLoadList)
		{
			downLoadTotal += pair.Value.Count;
		}
		isBuildList = true;
	}

	/// <summary>
	/// The BuildFileBase overloads share one pattern. Nothing happens if the server has no such
	/// folder. Otherwise a local table is ensured and each ID is formatted into a file name,
	/// skipping null or empty strings here and 0 in the int versions. Names missing from the server
	/// table are ignored, and names whose Compare returns false are queued with their MD5 cleared.
	/// DownLoadList.Add throws if the folder key is already present.
	/// </summary>
	void BuildFileBase(string folder, string nameFormat, List<string> idList) {
		Dictionary<string, string> pair;
		if (AS_PatchListClass.Instance.PatchTable.TryGetValue(folder, out pair) == true) {
			Dictionary<string, string> pairLocal;
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(folder, pairLocal);
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
			List<string> strList = new List<string>();
			for (int j = 0; j < idList.Count; j++)
			{
				if (string.IsNullOrEmpty(idList [j])) {
					continue;
				}
				
				string strName = string.Format(nameFormat, idList [j]);
				
				string subValue;
				if (pairLocal.TryGetValue(strName, out subValue) == false) { 
					subValue = string.Empty;
				}
				
				string md50;
				if (pair.TryGetValue(strName, out md50) == true) {
					if (MS_PatchCheckClass.Compare(folder, strName, md50, subValue) == false) {
						strList.Add(strName);
						AS_PatchListClass.Instance.SetMd5(strName, string.Empty);
					}
				}
			}
			
			if (strList.Count > 0) DownLoadList.Add (folder, strList);
		}
	}

	/// <summary>
	/// List&lt;int&gt; variant of the same pattern, where 0 marks an ID to skip.
	/// </summary>
	void BuildFileBase(string folder, string nameFormat, List<int> idList) {
		Dictionary<string, string> pair;
		
		if (AS_PatchListClass.Instance.PatchTable.TryGetValue(folder, out pair) == true) {
			Dictionary<string, string> pairLocal;
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(folder, pairLocal);
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
			List<string> strList = new List<string>();
			for (int j = 0; j < idList.Count; j++)
			{
				if (idList [j] == 0) {
					continue;
				}
				
				string strName = string.Format(nameFormat, idList [j]);
				
				string subValue;
				if (pairLocal.TryGetValue(strName, out subValue) == false) { 
					subValue = string.Empty;
				}
				
				
				string md50;
				if (pair.TryGetValue(strName, out md50) == true) {
					if (MS_PatchCheckClass.Compare(folder, strName, md50, subValue) == false) {
						strList.Add(strName);
						AS_PatchListClass.Instance.SetMd5(strName, string.Empty);
					}
				}
			}
			
			if (strList.Count > 0) DownLoadList.Add (folder, strList);
		}
		
	}

	/// <summary>
	/// string[] variant of the same pattern, used for the fixed name tables.
	/// </summary>
	void BuildFileBase(string folder, string nameFormat, string[] idList) {
		Dictionary<string, string> pair;
		if (AS_PatchListClass.Instance.PatchTable.TryGetValue(folder, out pair) == true) {
			Dictionary<string, string> pairLocal;
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(folder, pairLocal);
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
			List<string> strList = new List<string>();
			for (int j = 0; j < idList.Length; j++)
			{
				if (string.IsNullOrEmpty(idList [j])) {
					continue;
				}
				
				string strName = string.Format(nameFormat, idList [j]);
				
				string subValue;
				if (pairLocal.TryGetValue(strName, out subValue) == false) { 
					subValue = string.Empty;
				}
				
				string md50;
				if (pair.TryGetValue(strName, out md50) == true) {
					if (MS_PatchCheckClass.Compare(folder, strName, md50, subValue) == false) {
						strList.Add(strName);
						AS_PatchListClass.Instance.SetMd5(strName, string.Empty);
					}
				}
			}
			
			if (strList.Count > 0) DownLoadList.Add (folder, strList);
		}
	}

	/// <summary>
	/// int[] variant of the same pattern, used for fixed ID tables and for BuildCharFileList.
	/// </summary>
	void BuildFileBase(string folder, string nameFormat, int[] idList) {
		Dictionary<string, string> pair;
		if (AS_PatchListClass.Instance.PatchTable.TryGetValue(folder, out pair) == true) {
			Dictionary<string, string> pairLocal;
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(folder, pairLocal);
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
			List<string> strList = new List<string>();
			for (int j = 0; j < idList.Length; j++)
			{
				if (idList [j] == 0) {
					continue;
				}
				
				string strName = string.Format(nameFormat, idList [j]);
				
				string subValue;
				if (pairLocal.TryGetValue(strName, out subValue) == false) { 
					subValue = string.Empty;
				}
				
				string md50;
				if (pair.TryGetValue(strName, out md50) == true) {
					if (MS_PatchCheckClass.Compare(folder, strName, md50, subValue) == false) {
						strList.Add(strName);
						AS_PatchListClass.Instance.SetMd5(strName, string.Empty);
					}
				}
			}
			
			if (strList.Count > 0) DownLoadList.Add (folder, strList);
		}
	}
	
	/// <summary>
	/// Folder-wide variant that compares every server entry in the folder, with no name formatting.
	/// </summary>
	void BuildFileBase(string folder) {
		Dictionary<string, string> pair;
		
		if (AS_PatchListClass.Instance.PatchTable.TryGetValue(folder, out pair) == true) {
			Dictionary<string, string> pairLocal;
			if (AS_PatchListClass.Instance.PatchTableLocal.TryGetValue(folder, out pairLocal) == false) {
				pairLocal = new Dictionary<string, string>();
				AS_PatchListClass.Instance.PatchTableLocal.Add(folder, pairLocal);
			}
			AS_PatchListClass.Instance.SelectFolderTableLocal(folder);
			List<string> strList = new List<string>();
			foreach (KeyValuePair<string, string> subPair in pair) {
				string subValue;
				if (pairLocal.TryGetValue(subPair.Key, out subValue) == false) { 
					subValue = string.Empty;
				}
				if (MS_PatchCheckClass.Compare(folder, subPair.Key, subPair.Value, subValue) == false) {
					strList.Add(subPair.Key);
					AS_PatchListClass.Instance.SetMd5(subPair.Key, string.Empty);
				}
			}
			if (strList.Count > 0) DownLoadList.Add (folder, strList);
		}
	}

	/// <summary>
	/// Keeps the screen awake and the app running in the background while downloading, and puts
	/// both settings back at the end. Folders are processed one after another, with several files
	/// of each folder in flight at once.
	/// </summary>
	IEnumerator ClientLoadPatch() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.runInBackground = true;

		string localization = AS_Define.GetLocalizationPath ();

		List<string> fastList = new List<string>();
		List<string> slowList = new List<string>();

		using( Dictionary<string, List<string>>.Enumerator enumerator = DownLoadList.GetEnumerator() )
		{
			while( enumerator.MoveNext() )
			{
				// Folders whose key starts with one of these prefixes count as fast, and all
				// others as slow.
				if( enumerator.Current.Key.IndexOf( "GameData" ) == 0 ||
				   enumerator.Current.Key.IndexOf( "CharBox" ) == 0 ||
				   enumerator.Current.Key.IndexOf( "Other" ) == 0 ||
				   enumerator.Current.Key.IndexOf( "QuestIcon" ) == 0 ||
				   enumerator.Current.Key.IndexOf( "Voice" ) == 0 )
				{
					fastList.Add( enumerator.Current.Key );
				}
				else if( enumerator.Current.Key.IndexOf( "CutIn" + localization ) == 0 )
				{
					// This adds the prefix string itself, not the matched key, so the later lookup
					// uses that exact folder name.
					fastList.Add( "CutIn" + localization );
				}
				else
				{
					slowList.Add( enumerator.Current.Key );
				}
			}
		}

		// CharBox is moved to the front so it is fetched before any other folder.
		if( fastList.Exists(x => x == "CharBox") )
		{
			fastList.Remove( "CharBox" );
			fastList.Insert( 0, "CharBox" );
		}

		int maxCount = fastList.Count > slowList.Count ? fastList.Count : slowList.Count;

		List<string> fileList = new List<string>();

		// Interleaves the two lists. For example, fast [CharBox, GameData] and slow [BGM, ZoneMap,
		// UI] give CharBox, BGM, GameData, ZoneMap, UI.
		for( int i = 0; i < maxCount; i++ ) {
			if( i < fastList.Count )
			{
				fileList.Add( fastList[i] );
			}
			if( i < slowList.Count )
			{
				fileList.Add( slowList[i] );
			}
		}

		for (int i = 0; i < fileList.Count; i++) {
			string key = fileList[i];
			// The folder under persistentDataPath is created before any file is fetched into it.
			// CreateDirectory does nothing if the folder already exists.
			Directory.CreateDirectory(Application.persistentDataPath + "/" + key );
			// Sets how many files of the folder download in parallel: 4 by default and 2 for BGM
			// and BattleBG. Some folders get a higher value on Android than on other platforms.
			int line = 4;
			if (key.IndexOf ("BGM") == 0 || key.IndexOf("BattleBG") == 0) {
				line = 2;
			} else if( key.IndexOf("CharFull") == 0 ) {
				line = 4;
			} else if( key.IndexOf("Sound") == 0 || key.IndexOf("CutIn" + localization) == 0 ) {
				line = Application.platform == RuntimePlatform.Android ? 5 : 4;
			} else if( key.IndexOf ("CharBox") == 0 || key.IndexOf ("GameData" ) == 0 ) {
				line = Application.platform == RuntimePlatform.Android ? 8 : 5;
			} else if( key.IndexOf ("QuestIcon" ) == 0 || key.IndexOf("Voice") == 0 ) {
				line = Application.platform == RuntimePlatform.Android ? 6 : 5;
			}
			// Waits for the whole folder to finish before moving to the next, so
			// DownloadLineComplete serves only one folder at a time.
			yield return StartCoroutine( DownloadListLoop( key, DownLoadList[key], line ) );
		}

		Resources.UnloadUnusedAssets ();
		yield return new WaitForSeconds (0.2f);

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Application.runInBackground = false;
	}

	IEnumerator DownloadListLoop(string folder, List<string> strList, int line) {
		DownloadLineComplete = new bool[line];
		int[] step = new int[line];
		for (int i = 0; i < line; i++) {
			step [i] = i;
		}
		
		do {
			if( DebugText != null ) {
				DebugText.text = "download: " + folder;
			}
			for (int i = 0; i < line; i++) {
				// A slot with no file left is marked complete at once, so the wait below is not
				// held up by it.
				DownloadLineComplete [i] = !( step [i] < strList.Count );
				if (step [i] < strList.Count) {
					StartCoroutine(ClientDownloadBase (folder, strList [step [i]], i ) );
					if( DebugText != null ) {
						DebugText.text += "\n" + strList [step [i]];
					}
				}
			}
			
			bool complete;
			// Polls once per frame until every slot has reported success. A failed file holds the
			// batch until its retry succeeds.
			do {
				yield return null;
				
				complete = true;
				for (int i = 0; i < line; i++) {
					if( !DownloadLineComplete[i]) {
						complete = false;
					}
				}
			} while(complete == false);
			
			for (int i = 0; i < line; i++) {
				step [i] += line;
			}

			// Every more than 35 finished files, the patch list is saved and unused assets are
			// released, so progress is kept if the app stops partway.
			if( downLoadCount - saveCount > 35 ) {
				saveCount = downLoadCount;
				AS_PatchListClass.Instance.Save();
				Resources.UnloadUnusedAssets ();
			}

		} while (step[0] < strList.Count);
	}
	
	/// <summary>
	/// Fetches one bundle, named FileName plus ".unity3d" under the folder path. On timeout or
	/// failure it waits until no message dialog is showing. It then shows an error dialog whose
	/// callback restarts this coroutine with the same slot, and that slot stays incomplete until a
	/// retry succeeds.
	/// </summary>
	IEnumerator ClientDownloadBase(string Folder, string FileName, int line) {
		AS_ClientImageLoader command = new AS_ClientImageLoader ();
		AS_Log.Log ("#### Start donwload : " + Folder + "/" + FileName);
		command.Execute ("/" + Folder + "/", FileName + ".unity3d");
		
		do {
			yield return null;
			
			// The numbers in parentheses tell the two failure paths apart: 1011 for a timeout and
			// 1012 for an error or a false result.
			if (command.IsTimeout ()) {
				do {
					yield return null;
				}while( AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable() );
				AS_Log.Error( "# Download file : " + FileName + ".unity3d" );
				AS_MessageDialogClass.Show ( ST.sys(12) + "( 1011 )", null, () => {
					StartCoroutine( ClientDownloadBase( Folder, FileName, line ) );
				});
				yield break;
			}
		} while (!command.CheckReply ());
		
		// A parse or web-client error, or a false result, falls through to the retry dialog below.
		if (command.ParseError () || command.ParseWebClientError ()) {
			
		} else {
			if (command.result == true) {
				string md5 = command.GetMd5();
				if( string.IsNullOrEmpty(md5) ) {
					AS_Log.Error("No MD5 : " + FileName);
				} else {
					// Records the new MD5 under the folder and file. When none is returned, only
					// an error is logged, but the file still counts as downloaded.
					AS_PatchListClass.Instance.SetMd5( Folder, FileName, md5 );
				}
				downLoadCount++;
				// The bounds check guards against a batch array of a different size. Because
				// DownloadLineComplete is reallocated for each folder, a late success writes into
				// the current folder's flags.
				if( DownloadLineComplete != null && line < DownloadLineComplete.Length ) DownloadLineComplete [line] = true;
				yield break;
			}
		}
		
		do {
			yield return null;
		}while( AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable() );
		AS_MessageDialogClass.Show ( ST.sys(12) + "( 1012 )", null, () => {
			StartCoroutine( ClientDownloadBase( Folder, FileName, line ) );
		});
	}

	/// <summary>
	/// Reads a file and returns its MD5 through AS_Define.CalculateMD5. It returns an empty string
	/// if the file is empty, or if reading it throws, in which case the exception is logged.
	/// </summary>
	string LoadMd5(string url) {
		try {
			byte[] data = File.ReadAllBytes(url);
			if( data != null && data.Length > 0 ) {
				return AS_Define.CalculateMD5 (data);
			}
		} catch (Exception e) {
			AS_Log.Error (e.ToString ());
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the queued GameData list itself, not a copy, or a new empty list when that folder
	/// has nothing queued.
	/// </summary>
	public List<string> GetGameDataList() {
		List<string> strList;
		if (DownLoadList.TryGetValue ("GameData", out strList) == true) {
			return strList;
		}
		return new List<string> ();
	}
}
