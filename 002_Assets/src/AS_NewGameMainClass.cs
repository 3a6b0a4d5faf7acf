/*
 * Drives the new-game screen: name entry with an optional test-code field, a choice among three
 * characters, a confirmation page, then a server request and story drama 5001 before the battle
 * loading scene. Awake finds the child layers by fixed names and instantiates the story prefab,
 * and Start shows the name layer and starts coroutines that load the localized sprite collections
 * and character textures. The keyboard coroutines copy on-screen keyboard text into TextMeshes and
 * trim it. Full character textures go through one AS_AssetsBundleLoaderClass on this GameObject,
 * and the charLoaderBusy flag makes those loads take turns.
 */
using UnityEngine;
using System.Collections;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

public class AS_NewGameMainClass : MonoBehaviour
{
	public GameObject NewGameMainLayer;

	//------------------------------------------------------
	private GameObject NameEditLayer;
	private TextMesh InputName;
	private UIFadeInOut NameLayerFadeInOut;
	private GameObject CodeEditLayer;
	private TextMesh InputCode;
	private UIFadeInOut CodeLayerFadeInOut;
	private GameObject TestCodeEditLayer;
	private TextMesh TestCodeName;
	private UIFadeInOut TestCodeLayerFadeInOut;
	private TouchScreenKeyboard keyboard;
    private AudioSource audio;
	//--------------------------------------------------------
	private GameObject CharChooseLayer;
	private UIFadeInOut ChooseLayerFadeInOut;
	/// <summary>
	/// One fade/move controller per choose button, index i matching the child "Char{i}Button".
	/// </summary>
	private UIFadeInOut[] ButtonUIFadeInOut = new UIFadeInOut[3];
	private GameObject BackButton;
	//--------------------------------------------------------
	private GameObject CharConfirmLayer;
	private TextMesh TextMeshName;
	private TextMesh TextMeshDes;
	private GameObject CharFull;
    private tk2dSprite SpriteElement;
	/// <summary>
	/// Indexed by the integer value of a character's element1 in LoadCharInfo, so the entry order
	/// maps element values to sprite names.
	/// </summary>
	private string[] ele={"ele_light","ele_fire","ele_water","ele_wind","ele_light","ele_dark"};
	//--------------------------------------------------------
	public bool DebugAVG;
	private GameObject StoryLayer;
	
	/// <summary>
	/// Set to 1–3 by the character buttons; it is sent with the new-player command, and SelectChar
	/// - 1 picks the NewChar prefab. It stays 0 until a button is pressed.
	/// </summary>
	int SelectChar = 0;
	/// <summary>
	/// Tells KeyboardLoop which field to write: true targets InputName, false targets InputCode.
	/// </summary>
	bool isNewGame = false;
	/// <summary>
	/// Set while LoadChar uses the shared loader component, so a second LoadChar waits instead of
	/// resetting a load that is still in progress.
	/// </summary>
	bool charLoaderBusy = false;
	
	tk2dSpriteCollectionData CollectionData;

	/// <summary>
	/// Every lookup uses a fixed child name; if a child is renamed, Find returns null and the
	/// member access that follows throws.
	/// </summary>
	void Awake ()
	{
		NameEditLayer = NewGameMainLayer.transform.Find ("NameEdit").gameObject;
		CodeEditLayer = NewGameMainLayer.transform.Find ("CodeEdit").gameObject;
		
		InputName = NameEditLayer.transform.Find ("InputName").GetComponent<TextMesh> ();
		InputCode = CodeEditLayer.transform.Find ("InputCode").GetComponent<TextMesh> ();
		
		NameLayerFadeInOut = NameEditLayer.GetComponent<UIFadeInOut> ();
		CodeLayerFadeInOut = CodeEditLayer.GetComponent<UIFadeInOut> ();
        
        TestCodeEditLayer = NewGameMainLayer.transform.Find("TestCodeEdit").gameObject;
        TestCodeName = TestCodeEditLayer.transform.Find("InputTestCode").GetComponent<TextMesh>();
        TestCodeLayerFadeInOut = TestCodeEditLayer.GetComponent<UIFadeInOut>();

		CharChooseLayer = NewGameMainLayer.transform.Find ("CharChoose").gameObject;
		ChooseLayerFadeInOut = CharChooseLayer.GetComponent<UIFadeInOut> ();

		BackButton = CharChooseLayer.transform.Find ("BackButton").gameObject;
		
		for (int i=0; i<3; i++) {
			ButtonUIFadeInOut [i] = CharChooseLayer.transform.Find ("Char" + i + "Button").GetComponent<UIFadeInOut> ();	
		}
		
		CharConfirmLayer = NewGameMainLayer.transform.Find ("CharConfirm").gameObject;
		TextMeshName = CharConfirmLayer.transform.Find ("Name").GetComponent<TextMesh> ();
		TextMeshDes = CharConfirmLayer.transform.Find ("Dec").GetComponent<TextMesh> ();
        
        SpriteElement = CharConfirmLayer.transform.Find("Element").GetComponent<tk2dSprite>();
		//--------------------------------------------------------
		StoryLayer = (GameObject)Instantiate (Resources.Load ("UIPrefabs/Story"));
		StoryLayer.transform.parent = NewGameMainLayer.transform;
		StoryLayer.transform.localPosition = new Vector3 (0, 0, 0);	
        
        audio = GameObject.Find("NewGameLayer").GetComponent<AudioSource>();
        audio.volume = AS_GlobalData.Instance.bgmVolume;

        AudioListener.volume = AS_GlobalData.Instance.mainVolume;

        AS_GlobalData.Instance.LoadFromCache = false;
    }
	
	
	// Use this for initialization
	void Start ()
	{	
		NameEditLayer.SetActive (true);
		// The test-code layer appears only when AS_Define.NEED_CLOSE_BETA_CODE is true;
		// BackButtonClick applies the same rule.
		TestCodeEditLayer.SetActive(AS_Define.NEED_CLOSE_BETA_CODE);
		CharChooseLayer.SetActive (false);
		CharConfirmLayer.SetActive (false);
		StoryLayer.SetActive (false);
		
		if (DebugAVG)
			TestAVG ();

        // System string 715 is added as a second title line only when it is non-empty.
        string cheat = ST.sys(715);
        NameEditLayer.transform.Find("TitleName").GetComponent<TextMesh>().text = ST.sys(710) + (cheat.Length > 0 ? "\n"+ cheat : string.Empty);
		NameEditLayer.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(711);
		InputName.text = ST.sys(716);
        
		// Both coroutines run side by side: one for textures, one for localized sprite
		// collections.
		StartCoroutine(LoadAsset());
        StartCoroutine(LoadCollectionData());
    }

    IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + ("/UI/NewGameTextSpriteCollection"));
        // Polls every frame; Data can still be null after loading, so it is checked before the
        // sprites are applied.
        while (!loader.Loaded)
        {
            yield return null;
        }
        CollectionData = loader.Data;
        loader.Reset();

        if (CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(NameEditLayer, "Title", CollectionData);
            AS_EditorSetSprite.SetSprite(TestCodeEditLayer, "Title", CollectionData);
            AS_EditorSetSprite.SetSprite(CharChooseLayer, "Title/Title", CollectionData);
        }
        loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + ("/UI/CommonTextSpriteCollection"), true);
        while (!loader.Loaded)
        {
            yield return null;
        }
        // The common collection supplies the button labels on the name and confirm layers.
        if(loader.Data != null)
        {
            AS_EditorSetSprite.SetSprite(NameEditLayer, "BasicButton/ButtonGraphic/Text", loader.Data);
            AS_EditorSetSprite.SetSprite(CharConfirmLayer, "CancelButton/ButtonGraphic/Text", loader.Data);
            AS_EditorSetSprite.SetSprite(CharConfirmLayer, "OKButton/ButtonGraphic/Text", loader.Data);
        }
        loader.Reset();
    }

    /// <summary>
    /// Releases whatever the shared character loader still holds when the screen is destroyed.
    /// </summary>
    void OnDestroy()
    {
        AS_AssetsBundleLoaderClass loader = gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
        if (loader != null)
            loader.Reset();
    }

	/// <summary>
	/// Debug path: skips all entry layers and plays drama 5001 with no scene change afterwards.
	/// </summary>
	void TestAVG ()
	{
		StoryLayer.SetActive (true);
		NameEditLayer.SetActive (false);
		TestCodeEditLayer.SetActive(false);
		CharChooseLayer.SetActive (false);
		CharConfirmLayer.SetActive (false);
		StartCoroutine (WaitforData ());
	}
		
	IEnumerator WaitforData ()
	{
		// Checks once per second until the string table has loaded, since the drama depends on it.
		while (AS_StringTable.Instance.loaded == false) {
			AS_Log.Log ("Still Waiting");
			yield return new WaitForSeconds (1);
		}
		GameObject.Find ("DramaMain").GetComponent<AS_Drama> ().StartDrama (5001);
	}

	void Update ()
	{
		// The back button reappears only after the choose layer's move effect ends;
		// NameOKButtonClick and CancelButtonClick hide it before they start the slide.
		if (ChooseLayerFadeInOut.IsMoveEnd ()) {
			BackButton.SetActive (true);
		}
		
		
	}

	public void NameKeyboardClick ()
	{
        // The keyboard starts with the current text, and isNewGame = true makes KeyboardLoop write
        // into InputName.
        keyboard = TouchScreenKeyboard.Open (InputName.text, TouchScreenKeyboardType.Default, false, false, false);
        isNewGame = true;

        Input.imeCompositionMode = IMECompositionMode.On;       
        StartCoroutine ("KeyboardLoop");	
	}

	public void CodeKeyboardClick ()
	{
		keyboard = TouchScreenKeyboard.Open (InputCode.text, TouchScreenKeyboardType.Default, false, false, false);
        isNewGame = false;

        Input.imeCompositionMode = IMECompositionMode.On;    
		StartCoroutine ("KeyboardLoop");
	}
    
    /// <summary>
    /// Leaves isNewGame alone and uses its own loop, which applies no length check.
    /// </summary>
    public void TestCodeKeyboardClick()
    {
        keyboard = TouchScreenKeyboard.Open(TestCodeName.text, TouchScreenKeyboardType.Default, false, false, false);

        Input.imeCompositionMode = IMECompositionMode.On;
        StartCoroutine("KeyboardLoopTest");
    }

	/// <summary>
	/// Every 0.1 s while the keyboard is open, copies its text into the target field and
	/// revalidates only when the text has changed. After the keyboard closes, it copies and
	/// validates the final text once more, then turns IME composition off.
	/// </summary>
	IEnumerator KeyboardLoop ()
	{
		while ((keyboard != null) && (keyboard.done == false && keyboard.active)) {
			if (isNewGame) {
				if (InputName.text.CompareTo (keyboard.text) != 0) {
					InputName.text = keyboard.text;
					ValiName ();
				}
			} else {
				if (InputCode.text.CompareTo (keyboard.text) != 0) {
					InputCode.text = keyboard.text;
					ValiCode ();
				}
			}
			yield return new WaitForSeconds (0.1f);
		}
		if (keyboard != null) {
			if (isNewGame) {
				InputName.text = keyboard.text;
				ValiName ();
			} else {
				InputCode.text = keyboard.text;
				ValiCode ();
			}
		}
		
        Input.imeCompositionMode = IMECompositionMode.Off;   
	}
    
    /// <summary>
    /// Same polling as KeyboardLoop, but writes into TestCodeName without trimming.
    /// </summary>
    IEnumerator KeyboardLoopTest()
    {
        while ((keyboard != null) && (keyboard.done == false && keyboard.active))
        {
            if (TestCodeName.text.CompareTo(keyboard.text) != 0)
            {
                TestCodeName.text = keyboard.text;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (keyboard != null)
        {
            TestCodeName.text = keyboard.text;
        }
        
        Input.imeCompositionMode = IMECompositionMode.Off;
    }

	//valiate name string lenth
	void ValiName ()
	{
		System.CharEnumerator BasicEnum = InputName.text.GetEnumerator ();
		int i = 0, count = 0;
		while (BasicEnum.MoveNext ()) {
			if (BasicEnum.Current.ToString () [0] < 255)
				count += 1;
			else
				count += 2;
			if (count <= 20) {
				i++;
			} else {
				break;
			}
		}

		if (i < InputName.text.Length) {
			InputName.text = InputName.text.Substring (0, i);
		}
	}

	void ValiCode ()
	{
		// The code is capped at 25 characters no matter how wide they are.
		if (InputCode.text.Length > 25) {
			InputCode.text = InputCode.text.Substring (0, 25);
		}
	}

	public void NameOKButtonClick ()
	{
		// An empty name is ignored. Otherwise the view switches to the choose layer and the three
		// buttons slide in from staggered offsets of 1100, 1600 and 2100.
		if (InputName.text.Length > 0) {
			NameEditLayer.SetActive (false);
			TestCodeEditLayer.SetActive(false);
			CharChooseLayer.SetActive (true);
			BackButton.SetActive (false);
        
			ButtonUIFadeInOut [0].MoveEffect (1100, 0, 3500);
			ButtonUIFadeInOut [1].MoveEffect (1600, 0, 3500);
			ButtonUIFadeInOut [2].MoveEffect (2100, 0, 3500);

            // Ids 1, 5 and 9 fill the choose buttons and match the icons loaded in LoadAsset,
            // while the confirm page uses 3, 7 and 11. The name string is 600000 + id and the
            // description is 700000 + id.
            int[] CharID = { 1, 5, 9 };
            
			for (int i=0; i<3; i++) {
                AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(CharID[i]);
				TextMesh TextMeshName = CharChooseLayer.transform.Find ("Char" + i + "Button/Name").GetComponent<TextMesh> ();
				TextMesh TextMeshNameShd = CharChooseLayer.transform.Find ("Char" + i + "Button/NameShd").GetComponent<TextMesh> ();
				TextMesh TextMeshDes = CharChooseLayer.transform.Find ("Char" + i + "Button/Des").GetComponent<TextMesh> ();

				// The Taiwan layout shrinks the description font and wraps the name at 10 and the
				// description at 15; other localizations leave the name unwrapped and wrap the
				// description at 14.
				switch (AS_ProjectSetting.Instance.localization) {
					case AS_Localization.Taiwan:

						TextMeshDes.characterSize = 8.5f;
						TextMeshDes.lineSpacing = 0.85f;
						TextMeshName.text = TextMeshNameShd.text = StringCommand.LimitMultiLine (ST.s (600000 + CharID[i]), 10);
						TextMeshDes.text = StringCommand.LimitMultiLine (ST.s (CharID[i] + 700000), 15);
						break;
					default:
						TextMeshName.text = TextMeshNameShd.text = ST.s (600000 + CharID[i]);
						TextMeshDes.text = StringCommand.LimitMultiLine (ST.s (CharID[i] + 700000), 14);
						break;
				}
			}
		}
	}

	public void CodeOKButtonClick ()
	{
        
	}

	public void BackButtonClick ()
	{
		// Restores the name layer and slides the name and test-code layers in from opposite sides.
		NameEditLayer.SetActive (true);
        TestCodeEditLayer.SetActive(AS_Define.NEED_CLOSE_BETA_CODE);
		NameLayerFadeInOut.MoveEffect (1100, 0, 3500);
        TestCodeLayerFadeInOut.MoveEffect(-1100, 0, 3500);
		CharChooseLayer.SetActive (false);
	}

	/// <summary>
	/// The buttons map as slot 0 → SelectChar 1 / id 3, slot 1 → 2 / 7, slot 2 → 3 / 11.
	/// </summary>
	public void Char0ButtonClick ()
	{
		SelectChar = 1;
		LoadCharInfo (3);
	}

	public void Char1ButtonClick ()
	{
		SelectChar = 2;
		LoadCharInfo (7);
	}
		
	public void Char2ButtonClick ()
	{
		SelectChar = 3;
		LoadCharInfo (11);
	}

	/// <summary>
	/// Swaps the choose page for the confirm page and fills in the name, element icon and
	/// description for CharID. It then instantiates NewChar{SelectChar-1}Prefab under the confirm
	/// layer (SelectChar 2 gives NewChar1Prefab) and loads the full texture into its CharFull and
	/// CharFullShd renderers.
	/// </summary>
	void LoadCharInfo (int CharID)
	{
		CharChooseLayer.SetActive (false);
		CharConfirmLayer.SetActive (true);
        
        AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(CharID);

		switch (AS_ProjectSetting.Instance.localization) {	
		case AS_Localization.Taiwan:
			TextMeshName.characterSize = 10; 
			TextMeshDes.characterSize = 9;
			TextMeshDes.lineSpacing = 0.9f;
			TextMeshName.text = ST.s (600000 + CharID);
			break;
		default:
			TextMeshName.text = ST.s (600000 + CharID);
			break;
		}

		// The character table must have an entry for CharID, and element1's integer value must
		// fall inside ele.
		SpriteElement.SetSprite (ele [(int)def.element1]);
		TextMeshDes.text = StringCommand.LimitMultiLine (ST.s (CharID + 700000), 22);
		CharFull = Instantiate (Resources.Load ("Prefabs/NewChar" + (SelectChar - 1) + "Prefab")) as GameObject;
		CharFull.transform.parent = CharConfirmLayer.transform;
		CharFull.transform.localPosition = new Vector3 (0, 0, 0);
		StartCoroutine (LoadChar (CharFull.transform.Find ("CharFull").GetComponent<MeshRenderer> (), CharFull.transform.Find ("CharFullShd").GetComponent<MeshRenderer> (), CharID));
	}

	/// <summary>
	/// Also used as the retry callback from SendClientNewGame, so a retry gets a fresh sequence
	/// number and a new request.
	/// </summary>
	public void OKButtonClick ()
	{
		AS_ConnectingMsgClass.Show (new Vector3 (0, 0, -620));
		AS_Client.NewSeqNo ();
		StartCoroutine (SendClientNewGame ());
	}

	public void CancelButtonClick ()
	{
		AS_AssetsBundleLoaderClass loader = gameObject.GetComponent<AS_AssetsBundleLoaderClass> ();
		// Cancel does nothing while the shared loader reports Loaded.
		if (loader.Loaded)
			return;

		// Returns to the choose page, replays the button slides, destroys the confirm-page prefab,
		// and unloads unused assets so its textures can be released. It also serves as the cancel
		// callback for connection failures.
		CharConfirmLayer.SetActive (false);
		CharChooseLayer.SetActive (true);
		BackButton.SetActive (false);
        
		ButtonUIFadeInOut [0].MoveEffect (1100, 0, 3500);
		ButtonUIFadeInOut [1].MoveEffect (1600, 0, 3500);
		ButtonUIFadeInOut [2].MoveEffect (2100, 0, 3500);

		if (CharFull != null)
			Destroy (CharFull);

		CharFull = null;
        
        Resources.UnloadUnusedAssets ();
	}

	IEnumerator SendClientNewGame ()
	{
		AS_ClientNewPlayer command = new AS_ClientNewPlayer ();
        
        // With the debug-account flag set, the test code is replaced by a fixed value before
        // sending.
        if (AS_Define.DEBUG_CB_ACCOUNT)
           TestCodeName.text = "A089CN8KZ01";

        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "3_NewCharacterSelected");

        command.Execute (InputName.text, SelectChar, TestCodeName.text);

		// Yields a frame before each check. On timeout it stops and offers retry (OKButtonClick)
		// or cancel (CancelButtonClick).
		do {
			yield return null;

			if (command.IsTimeout ()) {
				AS_ConnectingMsgClass.ReConnecting (OKButtonClick, CancelButtonClick);
				yield break;
			}
		} while (!command.CheckReply ());

		AS_ConnectingMsgClass.hide ();

		// A reply that fails to parse shows the connecting message again with the same retry and
		// cancel choice.
		if (command.ParseError ()) {
			AS_Log.Error ("Parse Reply Fail"); 
			AS_ConnectingMsgClass.Show ();
			AS_ConnectingMsgClass.ReConnecting (OKButtonClick, CancelButtonClick);
			yield break;
		} 

		// On success, the confirm page hides and drama 5001 plays with goNextScene as its end
		// callback. On failure, the server's prompt is shown with CancelButtonClick passed as a
		// callback.
		if (command.result == true) {
			AS_Log.Log ("SendClientNewGame Success");
			CharConfirmLayer.SetActive (false);
			StoryLayer.SetActive (true);
			GameObject.Find ("DramaMain").GetComponent<AS_Drama> ().StartDrama (5001, goNextScene);
		} else {
			AS_MessageDialogClass.Show (command.promptMsg, null, CancelButtonClick, false);
		}
	}
	
	/// <summary>
	/// Records BATTLE as the next scene in global data, then loads the loading scene.
	/// </summary>
	void goNextScene ()
	{
        AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "4_TutorialDramaEnded");
		AS_GlobalData.Instance.nextScene = AS_NextScene.BATTLE;

		Application.LoadLevel("AS_LoadingScene");			
	}

	/// <summary>
	/// Loads the three icons one after another, each waiting for the previous one, because they
	/// share the character loader. It then waits until the choose layer is active and starts the
	/// three cut-in loads together, each using the loader on its own CutIn child.
	/// </summary>
	IEnumerator LoadAsset ()
	{
		yield return StartCoroutine(LoadChar (CharChooseLayer.transform.Find ("Char0Button/Icon").GetComponent<MeshRenderer> (), null, 1));
		yield return StartCoroutine (LoadChar (CharChooseLayer.transform.Find ("Char1Button/Icon").GetComponent<MeshRenderer> (), null, 5));
		yield return StartCoroutine (LoadChar (CharChooseLayer.transform.Find ("Char2Button/Icon").GetComponent<MeshRenderer> (), null, 9));

		while (!CharChooseLayer.activeSelf) {
			yield return null;
		}

		StartCoroutine (LoadCharCutIn (0, 3));
		StartCoroutine (LoadCharCutIn (1, 7));
		StartCoroutine (LoadCharCutIn (2, 11));
	}
	
	IEnumerator LoadCharCutIn (int slot, int id)
	{
		// The CutIn child must carry a TextureLoaderClass, an alias for
		// AS_AssetsBundleLoaderClass.
		Transform tf = CharChooseLayer.transform.Find ("Char" + slot + "Button/CutIn");
		
		TextureLoaderClass loader = tf.GetComponent<TextureLoaderClass> ();

		loader.CharCutInFace (id, false);
		
		while (!loader.Loaded) {
			yield return null;		
		}
		
		MeshRenderer CharCutin = tf.GetComponent<MeshRenderer> ();
		
		CharCutin.enabled = true;
		CharCutin.material.color = new Color (1, 1, 1, 1);
		CharCutin.material.shader = Shader.Find ("Unlit Texture Alpha Blended");
		CharCutin.material.mainTexture = loader.texture;

		// Scales the quad to the texture's pixel size; this is skipped when no texture arrived.
		if (loader.texture != null)
			CharCutin.transform.localScale = new Vector3 (CharCutin.material.mainTexture.width, CharCutin.material.mainTexture.height, 1);
	}

	/// <summary>
	/// Sets the shaders, waits its turn on charLoaderBusy, then gets or adds the shared loader,
	/// resets it and requests the full image for id. Once loaded, it puts the texture on the main
	/// renderer at full alpha and on the shadow at half alpha, enabling each only if a texture
	/// arrived. The main image fades in over 0.3 s through UIEffectColor, and then the flag is
	/// cleared and the loader reset.
	/// </summary>
	IEnumerator LoadChar (MeshRenderer mesh, MeshRenderer meshShd, int id)
	{
		mesh.GetComponent<Renderer> ().material.shader = Shader.Find ("Unlit Texture Alpha Blended");

		if (meshShd != null)
			meshShd.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");

		while (charLoaderBusy) {
			yield return null;
		}
		charLoaderBusy = true;

	    AS_AssetsBundleLoaderClass loader = gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
        if(loader == null)
            loader = gameObject.AddComponent<AS_AssetsBundleLoaderClass>();

        loader.Reset();
        loader.CharFull(id, false);
	
		while (!loader.Loaded) {
			yield return null;
		}

		// The renderer can be destroyed while waiting, for example when Cancel destroys CharFull.
		// In that case the loader and flag are released and nothing is applied.
		if (mesh == null) {
			loader.Reset ();
			charLoaderBusy = false;
			yield break;
		}

		mesh.GetComponent<Renderer> ().material.color = new Color (1, 1, 1, 1);
        mesh.material.mainTexture = loader.texture;
		mesh.GetComponent<Renderer> ().enabled = (mesh.material.mainTexture != null);

        UIEffectColor eff = mesh.GetComponent<UIEffectColor>();
        if(eff != null)
        {
            eff.ColorStart.a = 0;
            eff.ColorEnd.a = 1;
            eff.LifeTime = 0.3f;
            eff.ReStart();
        }

		if (meshShd != null) {
			meshShd.GetComponent<Renderer> ().material.color = new Color (1, 1, 1, 0.5f);
			meshShd.material.mainTexture = loader.texture;
			meshShd.GetComponent<Renderer> ().enabled = (meshShd.material.mainTexture != null);
		}
		charLoaderBusy = false;
        
        loader.Reset();
	}
}
