/*
 * Drives the battle-list screen as a singleton MonoBehaviour that CreateUI builds from a prefab,
 * tracking the selected world in curWorld (0 in the tutorial branch, 1 for normal, 2 for event).
 * Show opens the layer, creates the chapter list if it is missing, and loads the background and
 * chapters. The Normal and Event buttons switch worlds only after the chapter list reports Loaded,
 * and chapter clicks go to the battle map with the current world. Start loads a sprite collection
 * asynchronously to put localized text on the two world buttons, and Hide and DestroyUI also hide
 * or tear down the chapter and map screens.
 */
using UnityEngine;
using System;
using System.Collections;

public class AS_BattleListClass : MonoBehaviour {

	public GameObject BattleListLayer;
	private GameObject WorldBarLayer;
	private GameObject keyButton;
	private int curWorld = 0;
	private bool SelFriend = false;
	private readonly string FILENAME = "/Data/AS_Assists.json";
	private int curTeam = 0;

	private tk2dSpriteCollectionData CollectionData;

	public static AS_BattleListClass instance;
	
	void Awake() {
		instance = this;
		// The WorldBar and its KeyButton child are found once and cached, so the prefab must
		// contain these paths before any other method runs.
		WorldBarLayer = BattleListLayer.transform.Find ("WorldBar").gameObject;
		keyButton = WorldBarLayer.transform.Find ("KeyButton").gameObject;
	}

	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData() {
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(
			BattleListLayer, AS_Define.GetLocalizationPath() + "/UI/QuestWorldTextSpriteCollection", false
		);
		while (!loader.Loaded) yield return null;
		
		// Data is taken before Reset; if the collection comes back null, the button text sprites
		// are left as they are.
		CollectionData = loader.Data;
		loader.Reset();
		
		if(CollectionData != null) {
			AS_EditorSetSprite.SetSprite(BattleListLayer, "WorldBar/NormalButton/ButtonGraphic/Text", CollectionData, "NorQuest");
			AS_EditorSetSprite.SetSprite(BattleListLayer, "WorldBar/EventButton/ButtonGraphic/Text", CollectionData, "SPQuest");
		}
	}


	void	OnDestroy() {
		instance = null;
	}
	
	public void	ClearScene() {
	}

	void calcStageSize() {
		int height = ScreenCmd.HightUI ();

		//WorldBarLayer
		Vector3 p  = WorldBarLayer.transform.localPosition;
		// Moves the bar linearly with UI height: at 1920 y stays at -650, and each 300 units
		// shorter raises it by 130, so a height of 1620 gives -520.
		p.y = -650 - (1920 - height) * -130f/300; 
		WorldBarLayer.transform.localPosition = p;
	}
	
	public static void	CreateUI() {
		if (instance == null) {
			GameObject uif = (UnityEngine.Resources.Load("UIPrefabs/BattleListLayer", typeof(GameObject))) as GameObject;
			GameObject ui = GameObject.Instantiate (uif) as GameObject;
			ui.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			ui.transform.localPosition = uif.transform.localPosition;
			// Relies on the new object's Awake having set instance during Instantiate; the UI then
			// stays inactive until Show turns it on.
			instance.calcStageSize ();
			ui.SetActive (false);
		}
	}
	
	public static void	DestroyUI() {
		if (instance != null) {
			GameObject.Destroy (instance.BattleListLayer);
			// Nulled right away so that a later CreateUI builds a fresh screen instead of reusing
			// this one.
			instance = null;
		}
		if (AS_BattleListChapterClass.instance != null) {
			AS_BattleListChapterClass.DestroyUI();
		}
		if (AS_BattleListMapClass.instance != null) {
			AS_BattleListMapClass.DestroyUI();
		}
	}
	
	public void	Show() {
		AS_TutorialClass.Quest (0);
		AS_BackBarClass.ShowBattle(new System.Action(BackButton), null);
		AS_TopBarClass.instance.gameObject.SetActive (false);

		BattleListLayer.SetActive (true);
		WorldBarLayer.SetActive (true);

		if (AS_BattleListChapterClass.instance == null) {
			AS_BattleListChapterClass.CreateUI();
		}
		// Outside the tutorial, world 1 opens and the key label shows the quest ticket count; in
		// the tutorial, the world bar and key button are hidden and chapter 0 loads over
		// background 1.
		if (!AS_TutorialClass.Quest ()) {
			curWorld = 1;
			LoadWroldBG (curWorld);
			AS_BattleListChapterClass.instance.LoadChapter (curWorld);
			keyButton.transform.Find ("ButtonGraphic/keyText").GetComponent<tk2dTextMesh> ().text = AS_GlobalData.Instance.systemItem.questTicket.ToString ();
		} else {
			curWorld = 0;
			WorldBarLayer.SetActive(false);
			LoadWroldBG (1);
			AS_BattleListChapterClass.instance.LoadChapter (0);
			keyButton.SetActive(false);
		}
	}

	public void	Show(int world) {
		AS_TutorialClass.Quest (0);
		AS_BackBarClass.ShowBattle(new System.Action(BackButton), null);
		AS_TopBarClass.instance.gameObject.SetActive (false);

		BattleListLayer.SetActive (true);
		WorldBarLayer.SetActive (true);
		
		if (AS_BattleListChapterClass.instance == null) {
			AS_BattleListChapterClass.CreateUI();
		}
		// Does the same as Show() but opens the given world, which the tutorial branch still
		// overrides with 0.
		curWorld = world;
		if (!AS_TutorialClass.Quest ()) {
			LoadWroldBG (curWorld);
			AS_BattleListChapterClass.instance.LoadChapter (curWorld);
			keyButton.transform.Find ("ButtonGraphic/keyText").GetComponent<tk2dTextMesh> ().text = AS_GlobalData.Instance.systemItem.questTicket.ToString ();
		} else {
			curWorld = 0;
			WorldBarLayer.SetActive(false);
			LoadWroldBG (1);
			AS_BattleListChapterClass.instance.LoadChapter (0);
			keyButton.SetActive(false);
		}
	}

	public void BackButton() {
		AS_MainButtonBarClass.instance.ToHome ();
	}

	public void NormalButton() {
		if (curWorld == 1)
			return;
		if (AS_TutorialClass.Quest ())
			return;
		// A switch is ignored while the chapter list is still loading, so curWorld never gets
		// ahead of the chapters shown.
		if (AS_BattleListChapterClass.instance.Loaded ()) {
			curWorld = 1;
			LoadWroldBG (curWorld);
			AS_BattleListChapterClass.instance.LoadChapter (curWorld);
		}
	}

	public void EventButton() {
		if (curWorld == 2)
			return;
		if (AS_TutorialClass.Quest ())
			return;
		if (AS_BattleListChapterClass.instance.Loaded ()) {
			curWorld = 2;
			LoadWroldBG (curWorld);
			AS_BattleListChapterClass.instance.LoadChapter (curWorld);
		}
	}

	public void KeyButton() {
		AS_MainButtonBarClass.instance.ToShopQuest (true);
	}

	public void Hide() {
		AS_TopBarClass.instance.Show ();
		AS_BackBarClass.Hide();

		BattleListLayer.SetActive (false);
		AS_BattleListChapterClass.instance.Hide ();
		if(AS_BattleListMapClass.instance != null) AS_BattleListMapClass.instance.Hide ();
		AS_MainButtonBarClass.instance.HideComplete ();
	}

	private void LoadWroldBG(int bg) {
		GameObject go = BattleListLayer.transform.Find ("BG").gameObject;
		// The texture name ends in the world number, so world 2 loads BattleUI/Quest_Bg2; the
		// shader is reassigned on every call.
		go.GetComponent<MeshRenderer> ().material.mainTexture = (Texture)Resources.Load ("BattleUI/Quest_Bg" +  bg, typeof(Texture));
		go.GetComponent<MeshRenderer> ().GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
	}

	public void ChapterButtonClick(int charter) {
		// In world 0 the map always opens at world 0, chapter 0, whichever chapter was clicked.
		if (curWorld == 0) {
			AS_MainButtonBarClass.instance.ToBattleMap(0, 0);
		} else {
			AS_MainButtonBarClass.instance.ToBattleMap(curWorld, charter);
		}
	}
}
