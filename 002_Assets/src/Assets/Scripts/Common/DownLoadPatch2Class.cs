/*
 * Runs the asset-patching step before the battle or home scene is entered. Other code queues
 * character IDs, UI names and battle-effect or sound flags through the static Add methods. The
 * queues are static, so they outlive scene changes until ClearList runs. ClientLoadPatch turns the
 * queues into relative asset paths and hands them to an MS_DownLoadPatchClass component. It waits
 * until that component's list is built and its count reaches its total, then clears the queues and
 * loads the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AS_DownLoadPatch2Class : MonoBehaviour {
	
	public bool isDebug = false;
	
	private TextMesh DebugText; 
	
	private GameObject FailLayer;

	private static List<int> CharFull = new List<int>();
	private static List<int> CharCutInNew = new List<int>();
	private static List<int> BattleChar = new List<int>();
	private static List<string> UI = new List<string>();

	private bool patchFileVersionSuccess = false;
	private bool patchFileSuccess = false;
	
	private int fileCount = 0;
	
	private bool newPatchList = true;
		
	private static bool BattleEffect = false;
	private static bool Sound = false;
	
	private int debugSetp = 0;
	/// <summary>
	/// Unlock sequence for the debug text: one DebugButton01 press, then five DebugButton02
	/// presses.
	/// </summary>
	private int[] debugCode = new int[]{0,1,1,1,1,1};
	
	private tk2dSpriteCollectionData CollectionData;
		
	void Awake()
	{
		var valiLayer = transform.Find("ValiLayer");
		valiLayer.gameObject.SetActive(true);
		
		DebugText = transform.Find("DebugText").GetComponent<TextMesh>();
		FailLayer = transform.Find("FailLayer").gameObject;
	}
	
	// Use this for initialization
	void Start () 
	{
		// Any debug flag or non-empty debug string counts as a debug build, which shows the debug
		// text and offers to skip the update.
		var DebugBuild = (Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize 
		   || AS_GlobalData.Instance.debugServerPath != string.Empty || AS_GlobalData.Instance.debugNotice != string.Empty || AS_GlobalData.Instance.isShowBattleDebugPanel);
		
		DebugText.gameObject.SetActive(DebugBuild);
		isDebug = DebugBuild;
		
		string pathString = Application.persistentDataPath + "/" + AS_Define.GetLocalizationPath() ;
		// Creates the localization folder and its UI subfolder under persistent data.
		// CreateDirectory does nothing if a folder already exists.
		Directory.CreateDirectory(pathString);
		pathString = pathString + "/UI";
		Directory.CreateDirectory(pathString);
		
		if(isDebug)
		{
			AS_MessageDialogClass.Show("Skip Update?", DebugExit, LoadPatch, false);
		}
		else
		{
			// Started by name so that RetryButton can stop it by name with StopCoroutine.
			StartCoroutine("ClientLoadPatch");
		}
		
		// Runs alongside the patch coroutine; it only sets the retry button's text sprite once the
		// collection loads.
		StartCoroutine(LoadCollectionData());

	}
	
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/DownloadTextSpriteCollection", false);
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		// The data is read before Reset, and the sprite is set only when the data is not null.
		loader.Reset();
		
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(this.gameObject, "FailLayer/TryAgainButton/ButtonGraphic/Text", CollectionData);
		}
	}	
	
	void OnDestroy()
	{
		// Empties the shared queues whenever this object is destroyed, even if patching never
		// finished.
		ClearList();
	}
	
	public static void ClearList()
	{
		CharCutInNew.Clear();
		BattleChar.Clear();
		CharFull.Clear();
		UI.Clear();
		BattleEffect = false;
		Sound = false;
	}
	
	public static void AddCharAll(int charID)
	{
		AddCharCutIn(charID);
		AddCharBattle(charID);
		AddCharFull(charID);
	}

	public static void AddCharBattleAll(int charID)
	{
		AddCharCutIn(charID);
		AddCharBattle(charID);
	}

	public static void AddCharCutIn(int charID)
	{
		// Each ID is stored after alias resolution, and duplicates are kept. For example, two
		// characters that share a cut-in end up in the list twice.
		var id = AS_CharacterTable.Instance.ResolveCutInAlias(charID);
		CharCutInNew.Add(id);
	}	
	
	public static void AddCharFull(int charID)
	{
		var id = AS_CharacterTable.Instance.ResolveCharFullPicAlias(charID);	
		CharFull.Add(id);
	}	
	
	public static void AddCharBattle(int charID)
	{
		var id = AS_CharacterTable.Instance.ResolveBattleCharAlias(charID);	
		BattleChar.Add(id);
	}
	
	public static void AddUI(string id)
	{
		UI.Add(id);		
	}
	
	public static void AddBattleEffect()
	{
		BattleEffect = true;
	}
	
	public static void AddSound()
	{
		Sound = true;		
	}
	
	public static bool HaveChar()
	{
		// True if any character queue is non-empty or either flag is set, since all of these are
		// downloaded in the same pass.
		return (CharCutInNew.Count > 0 || BattleChar.Count > 0 || CharFull.Count > 0 || BattleEffect || Sound);		
	}
	
	public static bool HaveUI()
	{
		return (UI.Count > 0);		
	}
	
	public void RetryButton()
	{
		FailLayer.SetActive(false);
		// Restarts the whole coroutine from the current queues, which are cleared only on success
		// or destroy.
		FailLayer.GetComponent<UIFadeInOut>().ScaleHideEffect();

		StopCoroutine("ClientLoadPatch");
		StartCoroutine("ClientLoadPatch");
	}
	
	public void DebugExit()
	{
		if(AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE_SCENE)
		{
			Application.LoadLevelAsync("AS_BattleScene");
		}
		else
		{
			Application.LoadLevelAsync("AS_HomeScene");
		}
	}
	
	public void LoadPatch()
	{
		StartCoroutine("ClientLoadPatch");	
	}
	
	//------------------------------------CLIENT------------------------------------
	
	IEnumerator ClientLoadPatch()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.runInBackground = true;
		MS_DownLoadPatchClass _c = this.gameObject.GetComponent<MS_DownLoadPatchClass>();
		if( _c == null )
		{
			_c = this.gameObject.AddComponent<MS_DownLoadPatchClass>();
		}
		_c.DebugText = DebugText;
		
		var patchList = new List<string>();
		
		for(int i = 0; i < CharFull.Count; i++)
		{
			// For example, ID 7 becomes "CharFull/Mon_0007_n"; D4 zero-pads to four digits.
			patchList.Add(string.Format("CharFull/Mon_{0:D4}_n",  CharFull[i]));
		}
		
		var localization = AS_Define.GetLocalizationPath();
		
		for(int i = 0; i < CharCutInNew.Count; i++)
		{
			patchList.Add(string.Format("CutInNew/Cut-in_Monster{0:D4}",  CharCutInNew[i]));
			patchList.Add(string.Format("CutIn" + localization + "/Cut-in_Monster{0:D4}-skill",  CharCutInNew[i]));
		}
		
		for(int i = 0; i < BattleChar.Count; i++)
		{
			patchList.Add(string.Format("BattleChar/BattleChar{0:D4}Prefab",  BattleChar[i]));
		}
		
		for(int i = 0; i < UI.Count; i++)
		{
			patchList.Add(string.Format(localization + "/UI/{0}",  UI[i]));
		}
		
		if(BattleEffect)
		{
			// The flag is reset as soon as it is consumed. Every key under the "BattleEffect"
			// table entry is then queued; if that entry is missing, nothing is added.
			BattleEffect = false;
			Dictionary<string, string> patch;
			if (AS_PatchListClass.Instance.PatchTable.TryGetValue("BattleEffect", out patch)) 
			{
				foreach(var p in patch)
				{
					patchList.Add("BattleEffect/" + p.Key);
				}
			}
		}
		
		if(Sound)
		{
			Sound = false;
			Dictionary<string, string> patch;
			if (AS_PatchListClass.Instance.PatchTable.TryGetValue("Sound", out patch)) 
			{
				foreach(var p in patch)
				{
					patchList.Add("Sound/" + p.Key);
				}
			}
		}
		
		_c.DownLoad(patchList);
		
		// Waits for the component to report that it has built its list before reading its totals.
		while(!_c.isBuildList)
		{
			yield return null;
		}
		
		// When the total is zero, no wait loop runs. Otherwise the loop yields at least one frame
		// before comparing the count to the total.
		if(_c.downLoadTotal > 0)
		{	
			do
			{	
				yield return null;
			}
			while(_c.downLoadCount < _c.downLoadTotal);
		}
		
		ClearList();
		// Restores the sleep and background settings that were changed at the start of this
		// coroutine.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Application.runInBackground = false;
		yield return null;
		//Next scene
		if(AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE_SCENE)
		{
			yield return Application.LoadLevelAsync("AS_BattleScene");
		}
		else
		{
			yield return Application.LoadLevelAsync("AS_HomeScene");
		}
	}
	
	//--------------------DEBUG--------------------------------
	
	private void DebugButton01()
	{
		if(debugSetp < debugCode.Length)
		{
			// A correct press advances the step and a wrong press resets it to 0. Once the step
			// reaches 6, the guard above ignores any further presses.
			debugSetp = debugCode[debugSetp] == 0 ? debugSetp + 1 : 0;
			
			if(debugSetp == debugCode.Length)
			{
				DebugText.gameObject.SetActive(true);
			}
		}
	}
	
	private void DebugButton02()
	{
		if(debugSetp < debugCode.Length)
		{
			debugSetp = debugCode[debugSetp] == 1 ? debugSetp + 1 : 0;
			
			if(debugSetp == debugCode.Length)
			{
				DebugText.gameObject.SetActive(true);
			}
		}
	}
}
