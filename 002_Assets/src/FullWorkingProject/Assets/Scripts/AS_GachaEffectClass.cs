/*
 * Plays a character-draw reveal and can request further draws from the server. ShowFriend or
 * ShowRare stores the draw settings, turns the layer on and starts StartGacha. StartGacha fades to
 * black, has InitGacha build one rune, egg and icon per drawn character, then plays the
 * rune-break, egg and reveal effects in order. Once it ends, the Exit and Continue buttons appear.
 * Continue checks the player's points, tickets or stones, then sends a friend or rare draw
 * request; a successful reply downloads any needed character data and starts StartGacha again on
 * the new list. GachaExitClick fades out, frees the pooled objects and returns to the previous
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

/// <summary>
/// Keeps the last awakened component in the static instance field, so only one reveal layer is
/// expected at a time.
/// </summary>
public class AS_GachaEffectClass : MonoBehaviour {
	public static AS_GachaEffectClass instance;

	public GameObject GachaLayer;

	GameObject TopBarLayer;
	GameObject MainButtonBar;
	public bool isDebug;
	public bool debugFriend;
	/// <summary>
	/// Child objects found or created at runtime; DramaObj and DramaObj_A are built again whenever
	/// a draw contains a drama character.
	/// </summary>
	GameObject GachaEffectLayer, ContinueButton, ExitButton, ExitButton2, RunePrefab, DramaObj, DramaObj_A;
	GameObject GachaEffectChar, CharFull;
	MeshRenderer MeshCharFull;

	/// <summary>
	/// Per-slot pools indexed by draw position 0..MaxGacha-1. InitGacha reuses slots that still
	/// hold objects from an earlier draw, and FreeRune clears them. MaxGacha is static, so it is
	/// already set when these instance initializers run.
	/// </summary>
	GameObject[] RuneMain = new GameObject[MaxGacha];
	GameObject[] RuneObj = new GameObject[MaxGacha];
	Animation[] RuneAni = new Animation[MaxGacha];
	GameObject[] CharIcon = new GameObject[MaxGacha];
	MeshRenderer[] MeshIcon = new MeshRenderer[MaxGacha];
	GameObject[] CharRace = new GameObject[MaxGacha];
	GameObject[] Egg = new GameObject[MaxGacha];
	GachaEggEffect[] EggEffectClass = new GachaEggEffect[MaxGacha];
	GameObject[] RuneEffect = new GameObject[MaxGacha];
	Animation[] RuneEffectAni = new Animation[MaxGacha];

	/// <summary>
	/// RunePos[n-1] holds the n rune positions used when n characters are drawn; Awake fills it.
	/// </summary>
	Vector3[][] RunePos = new Vector3[MaxGacha][];

	/// <summary>
	/// CharList, CharNew and CharDrama are parallel lists filled by InitGacha, so index i in each
	/// refers to the same drawn character.
	/// </summary>
	List<AS_CharData> CharList = new List<AS_CharData>();
	List<bool> CharNew = new List<bool>();
	List<int> CharDrama = new List<int>();
    List<int> UltraCharList = new List<int>();
	/// <summary>
	/// isClick is set by GachaStartClick and read and reset by WaitClick; isSkip is never read
	/// here.
	/// </summary>
	bool isClick;
	bool isSkip = false;

    /// <summary>
    /// Step durations in seconds, used for fades, waits and the per-slot stagger of the reveal
    /// sequence.
    /// </summary>
    public float Step1BlackScreen = 0.3f; //1sec の 0.3
    public float Step2Rune = 0.25f;
	public float Step3RuneEff = 1.3f;
	public float Step3EggPopUp  = 1.75f;
	public float Step4EggHide = 0.9f;
	public float Step5WhileScreen = 0.5f;
    public float Step6CutinWait = 0.5f;
    public float Step7CharNWhileScreen = 0.75f;

	int EggPopupCount = 0;
	int EggHideCount = 0;
	public bool DownloadPatch;

	/// <summary>
	/// Draw settings stored by ShowFriend, ShowRare and the Continue path, then read when a new
	/// request is sent.
	/// </summary>
	int GachaID;
	bool GachaFriend;
	bool GachaTicket;
	int GachaCount;
	string Message;
	bool FirstGacha;
	tk2dSpriteCollectionData CollectionData;
	public int debugCount = 1;

	private static readonly int MaxGacha = 11;

	/// <summary>
	/// Registers the instance, finds the optional bars that are hidden during the effect, and
	/// builds the rune position table.
	/// </summary>
	void Awake() {
		instance = this;

		if(GameObject.Find("TopBar") != null) {
			TopBarLayer = GameObject.Find("TopBar").gameObject;
		}
		if(GameObject.Find("MainButtonBar") != null) {
			MainButtonBar = GameObject.Find("MainButtonBar").gameObject;
		}
		// These lookups have no null checks, so the GachaLayer prefab must contain these child
		// paths.
		GachaEffectLayer = GachaLayer.transform.Find("GachaEffect").gameObject;
		GachaEffectChar = GachaLayer.transform.Find("GachaEffectChar").gameObject;
		CharFull = GachaEffectChar.transform.Find("CharFull").gameObject;
		MeshCharFull = CharFull.transform.Find("CharFull").GetComponent<MeshRenderer>();
		MeshCharFull.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		ContinueButton = GachaEffectLayer.transform.Find("ContinueButton").gameObject;
		ExitButton = GachaEffectLayer.transform.Find("ExitButton").gameObject;
		ExitButton2 = GachaEffectLayer.transform.Find("ExitButton2").gameObject;

		// Row i is given i+1 entries, so the rows together need 1+2+...+11 = 66 coordinates.
		for(int i=0;i<MaxGacha;i++) {
			RunePos[i] = new Vector3[i+1];
		}
		// PosX and PosY are flat lists read in order: the first entry is the single-draw position,
		// the next two are the two-draw positions, and so on, up to the eleven-draw positions.
		float[] PosX = new float[]
		{	0, -250, 250
			,0, 300, -300
			,0, 350, 0, -350
			,0, 330, 200, -200, -330
			,0, 300, 300, 0, -300, -300
			,0, 0, 300, 300, 0, -300, -300
			,0, 400, 0, -400, 180, 180, -180, -180
			,0, 0, 270, 400, 270, 0, -270, -400, -270
			,0, 270, 400, 270, 0, -270, -400, -270, 0, 0
			,0, 270, 400, 270, 0, -270, -400, -270, 0, 120, -120
		};
		float[] PosY = new float[]
		{	0, 0, 0
			,300, -150, -150
			,350, 0, -350, 0
			,350, 100, -270, -270, 100
			,350, 170, -170, -350, -170, 170
			,0, 350, 170, -170, -350, -170, 170
			,400, 0, -400, 0, 180, -180, -180, 180
			,0, 400, 300, 0, -300, -400, -300, 0, 300
			,500, 350, 0, -350, -500, -350, 0, 350, -170, 170
			,500, 350, 0, -350, -500, -350, 0, 350, 170, -140, -140
		};
		// Walks the flat tables with one running index and adds 50 to every Y. For example, the
		// one-draw slot becomes (0,50) and the two-draw slots become (-250,50) and (250,50).
		int idx = 0;
		for(int i=0;i<MaxGacha;i++) {
			for(int j=0;j<i+1;j++) {
				RunePos[i][j].Set(PosX[idx],PosY[idx] + 50, 0);
				idx ++;
			}
		}
	}

	/// <summary>
	/// Starts the asynchronous loading of the localized button-text sprites.
	/// </summary>
	void Start() {
		StartCoroutine(LoadCollectionData());
	}

	/// <summary>
	/// Waits on two sprite collection loads in turn and puts their sprites on the button labels. A
	/// collection that comes back null leaves its labels as they are.
	/// </summary>
	IEnumerator LoadCollectionData() {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(GachaLayer,AS_Define.GetLocalizationPath() + "/UI/GachaEffTextSpriteCollection",false);
		while(!loader.Loaded) {
			yield return null;
		}
		// Data is copied out before Reset is called on the loader.
		CollectionData = loader.Data;
		loader.Reset();
		if(CollectionData != null) {
			AS_EditorSetSprite.SetSprite(GachaLayer,"GachaEffect/ContinueButton/ButtonGraphic/Text",CollectionData,"bu_keepon");
        }
    
        // The second collection gives the same "YES" sprite to both exit buttons.
        loader = AS_AssetsBundleCollectionDataClass.Load(GachaLayer,AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection",true);
		while(!loader.Loaded) {
			yield return null;
		}
		if(loader.Data != null) {
			AS_EditorSetSprite.SetSprite(GachaLayer,"GachaEffect/ExitButton/ButtonGraphic/Text",loader.Data,"YES");
			AS_EditorSetSprite.SetSprite(GachaLayer,"GachaEffect/ExitButton2/ButtonGraphic/Text",loader.Data,"YES");
		}
		loader.Reset();
	}

	/// <summary>
	/// Creates the layer from the Resources prefab only when no instance is registered, parents it
	/// under the main UI anchor with the prefab's local offset, and leaves it inactive until a Show
	/// call turns it on.
	/// </summary>
	public static void CreateUI() {
		if(instance == null) {
			GameObject GachaPreFab = Resources.Load("UIPrefabs/GachaEffectLayer", typeof(GameObject)) as GameObject;
			GameObject Gacha = (GameObject) Instantiate(GachaPreFab);
			Gacha.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			Gacha.transform.localPosition = GachaPreFab.transform.localPosition;
			Gacha.SetActive(false);
		}
	}
	/// <summary>
	/// Destroys the whole GachaLayer and clears the static reference, so the next CreateUI builds a
	/// new one.
	/// </summary>
	public static void DestroyUI() {
		if(instance != null) {
			Destroy(instance.GachaLayer);
			instance = null;
		}
	}

	/// <summary>
	/// Resets both texture loaders, the one on this object and the one on the CutIn child, before
	/// the instance reference is cleared.
	/// </summary>
	void OnDestroy() {
		// テクスチャーロード
		TextureLoaderClass loader = this.gameObject.GetComponent<TextureLoaderClass>();
		loader.Reset();

		loader = GachaEffectChar.transform.Find("CutIn").GetComponent<TextureLoaderClass>();
		loader.Reset();

		instance = null;
	}

	/// <summary>
	/// Drops every slot reference and destroys the RuneMain roots, taking their child eggs, icons
	/// and effects with them. Unused assets are unloaded only when at least one object was
	/// destroyed.
	/// </summary>
	void FreeRune() {
		bool HaveDestroy = false;
		for(int i=0;i<MaxGacha;i++) {
			RuneObj[i] = null;
			RuneAni[i] = null;
			CharIcon[i] = null;
			if(MeshIcon[i] != null) {
				MeshIcon[i].material.mainTexture = null;
			}
			if(MeshCharFull != null) {
				MeshCharFull.material.mainTexture = null;
			}
			Egg[i] = null;
			EggEffectClass[i] = null;
			RuneEffect[i] = null;
			RuneEffectAni[i] = null;
			if(RuneMain[i] != null) {
				Destroy(RuneMain[i]);
				HaveDestroy = true;

			}
			RuneMain[i] = null;

		}
		RunePrefab = null;
		// With empty slots nothing was freed, so the costly asset unload is skipped.
		if(HaveDestroy) {
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Friend draw with GachaID 0. Message is not reset here, so a message from an earlier draw can
	/// still be shown at the end.
	/// </summary>
	public void ShowFriend(List<AS_CharData> newCharList, int count) {
		GachaID = 0;
		GachaFriend = true;
		GachaTicket = false;
		GachaCount = count;
		GachaLayer.SetActive(true);
		StartCoroutine(StartGacha(newCharList));
	}

	/// <summary>
	/// Friend draw for a given gacha type; it clears Message so no dialog follows the reveal.
	/// </summary>
	public void ShowFriend(List<AS_CharData> newCharList, int gachaID, int count) {
		GachaID = gachaID;
		GachaFriend = true;
		GachaTicket = false;
		GachaCount = count;
		Message = string.Empty;
		GachaLayer.SetActive(true);
		StartCoroutine(StartGacha(newCharList));
	}

    /// <summary>
    /// Rare draw. Message is shown after the reveal. UltraCharList is replaced only when a list is
    /// passed, so a null keeps the list from the last call.
    /// </summary>
    public void ShowRare(List<AS_CharData> newCharList, List<int> ultraCharList, int gachaID, bool ticket, int count, string msg, bool firstGacha = false) {
		GachaID = gachaID;
		GachaFriend = false;
		GachaTicket = ticket;
		GachaCount = count;
		Message = msg;
        if (ultraCharList != null)
        {
            UltraCharList = ultraCharList;
        }
		GachaLayer.SetActive(true);
		// Ticket draws never count as a first draw, and a first draw shows only ExitButton2 at the
		// end.
		FirstGacha = ticket ? false : firstGacha;
		StartCoroutine(StartGacha(newCharList));
	}

	/// <summary>
	/// Bound to the tap target; it ends the current WaitClick wait early.
	/// </summary>
	public void GachaStartClick() {
		isClick = true;
	}

	/// <summary>
	/// Hides all three buttons first so they cannot be pressed again during the exit fade.
	/// </summary>
	public void GachaExitClick() {
		ExitButton2.SetActive(false);
		ExitButton.SetActive(false);
		ContinueButton.SetActive(false);
		StartCoroutine(ExitGacha());
	}

	/// <summary>
	/// The debug flag makes a local fake draw instead of a request; otherwise the newGachaEnabled
	/// setting picks the per-gacha or the fixed-cost path.
	/// </summary>
	public void GachaContinueClick() {
		if(isDebug) {
			debugGacha();
			return;
		}
		if(AS_GlobalData.Instance.newGachaEnabled) {
			GachaContinueNew();
		}
		else {
			GachaContinue();
		}
	}

	/// <summary>
	/// Fixed-cost continue: friend draws cost 200 friend points each, and rare draws cost one
	/// ticket or 5 stones each.
	/// </summary>
	public void GachaContinue() {
		if(GachaFriend) {
			// Number of draws the friend points can pay for. Zero shows a system message and sends
			// nothing.
			int ReplyCount = AS_GlobalData.Instance.playerData.friendPoint / 200;
			if(ReplyCount <= 0) {
				AS_MessageClass.ShowSys(601);
				return;
			}
			// Clamps to 2..9 and then only lowers GachaCount to it. For example, 3000 points give
			// 15, clamped to 9, so a 10-draw becomes 9. With 300 points the result is 1, which is
			// raised to 2.
			ReplyCount = ReplyCount < 2 ? 2 : ReplyCount > 9 ? 9 : ReplyCount;
			if(GachaCount > ReplyCount) {
				GachaCount = ReplyCount;
			}

			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientFriendGacha();
		}
		else {
			// A ticket draw needs one ticket for each draw in GachaCount.
			if(GachaTicket) {
				if(AS_GlobalData.Instance.systemItem.gachaTicket < GachaCount) {
					AS_MessageClass.ShowSys(912);
					return;
				}
			}
			else {
				// A stone draw needs 5 stones per draw, so a 9-draw needs 45.
				if(AS_GlobalData.Instance.playerData.totalMagicStone < 5*GachaCount) {
					AS_MessageClass.ShowSys(602);
					return;
				}

			}
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientRareGacha();
		}
	}
    
	/// <summary>
	/// Per-gacha continue: the costs come from the AS_GachaInfo whose type matches GachaID, and the
	/// method only logs and returns when no entry matches.
	/// </summary>
	public void GachaContinueNew() {
		int idx = -1;
		// Linear search; the first entry with a matching type is used.
		for(int i=0;i<AS_GachaList.Instance.infoList.Count;i++) {
			if(GachaID == AS_GachaList.Instance.infoList[i].type) {
				idx = i;
				break;
			}
		}
		if(idx == -1) {
			AS_Log.Error("no Find gacha " + GachaID);
			return;
		}
		AS_GachaInfo info = AS_GachaList.Instance.infoList[idx];

		if(GachaFriend) {
			if(!info.useFriendPoint) {
				AS_Log.Error("can not use friend point , gacha " + GachaID);
				return;
			}
			// The per-gacha friend point cost is used when it is positive; otherwise the default
			// from AS_Define applies, so 200 is never used here.
			int friendCount = 200;
			if(info.friendPointCount > 0) {
				friendCount = info.friendPointCount;
			} else {
				friendCount = AS_Define.DEFAULT_FRIEND_GACHA_POINT;
			}
			int ReplyCount = AS_GlobalData.Instance.playerData.friendPoint / friendCount;
			if(ReplyCount <= 0) {
				AS_MessageClass.ShowSys(601);
				return;
			}
			ReplyCount = ReplyCount < 2 ? 2 : ReplyCount > 9 ? 9 : ReplyCount;
			if(GachaCount > ReplyCount) {
				GachaCount = ReplyCount;
			}

			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientFriendGacha();
		}
		else {
			// Gachas with their own ticket type pay with that ticket item instead of the general
			// ticket or stones.
			if(info.exTicketID > 0) {
				AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(info.exTicketID);
				// For a multi-draw, the count is recomputed from the tickets held and clamped to
				// 2..9. For example, 30 tickets at 5 per draw give 6 draws. 3 tickets at 5 per
				// draw give 0, raised to 2, which needs 10 and fails the check below.
				if(GachaCount > 1) {
					GachaCount = data.count / info.exTicketCount;
					GachaCount = GachaCount < 2 ? 2 : GachaCount > 9 ? 9 : GachaCount;
				}
				if(data.count < (GachaCount * info.exTicketCount)) {
					AS_MessageClass.ShowSys(912);
					return;
				}
			} else {
				if(GachaTicket) {
					if(AS_GlobalData.Instance.systemItem.gachaTicket < GachaCount) {
						AS_MessageClass.ShowSys(912);
						return;
					}
				}
				else {
					if(AS_GlobalData.Instance.playerData.totalMagicStone < 5*GachaCount) {
						AS_MessageClass.ShowSys(602);
						return;
					}
				}
			}
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientRareGacha();
		}
	}

	/// <summary>
	/// Opens the status screen for the character in a slot. InitGacha binds the info button of slot
	/// i to the InfoiButtonClick method by name, so there must be one method for each index 0..10,
	/// matching MaxGacha.
	/// </summary>
	void Info(int index) {
		AS_CharStatusClass.Show(CharList[index]);
	}
	public void Info0ButtonClick() { Info(0); }
	public void Info1ButtonClick() { Info(1); }
	public void Info2ButtonClick() { Info(2); }
	public void Info3ButtonClick() { Info(3); }
	public void Info4ButtonClick() { Info(4); }
	public void Info5ButtonClick() { Info(5); }
	public void Info6ButtonClick() { Info(6); }
	public void Info7ButtonClick() { Info(7); }
	public void Info8ButtonClick() { Info(8); }
	public void Info9ButtonClick() { Info(9); }
	public void Info10ButtonClick() { Info(10); }

	/// <summary>
	/// Builds the scene for one draw: resets the parallel lists, hides every pooled object, then
	/// sets up one slot per drawn character. The icon load and one frame are yielded per slot, so
	/// the slots are ready one after another, not all at once.
	/// </summary>
	IEnumerator InitGacha(List<AS_CharData> newCharList) {
		CharList.Clear();
		CharNew.Clear();
		CharDrama.Clear();
		
		MeshCharFull.GetComponent<Renderer>().enabled = false;
		GachaEffectLayer.transform.Find("BG").GetComponent<MeshRenderer>().material.mainTexture = (Texture)Resources.Load("BattleUI/Quest_Bg3", typeof(Texture));
		GachaEffectLayer.transform.Find("BG").GetComponent<MeshRenderer>().GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

		// Friend draws use the Rune0 prefab and rare draws use Rune1; pooled RuneMain objects keep
		// whatever prefab first created them.
		RunePrefab = Resources.Load(GachaFriend ? "Gacha/Rune0" : "Gacha/Rune1") as GameObject;

		int drama = 1;

		bool HaveDrama = false;
		bool HaveCharFullEff = false;
		// Hides every slot left from a previous, possibly larger draw; only the slots used now are
		// activated again below.
		for(int i=0;i<MaxGacha;i++) {
			if(RuneMain[i] != null) {
				RuneMain[i].SetActive(false);
			}
			if(CharRace[i] != null) {
				CharRace[i].SetActive(false);
			}
			if(RuneEffectAni[i] != null) {
				RuneEffectAni[i].gameObject.SetActive(false);
			}
			if(RuneAni[i] != null) {
				RuneAni[i].gameObject.SetActive(false);
			}

		}

		// newCharList must hold 1..MaxGacha entries, because its count selects the RunePos row and
		// indexes the slot arrays.
		for (int i=0; i<newCharList.Count; i++) {
			CharList.Add(newCharList[i]);
			AS_CharacterDefine define = AS_CharacterTable.Instance.GetCharDefine(newCharList[i].ID);
			// A character is new if it was not yet recorded as gained; it is recorded at once, so
			// a second copy later in the same list counts as not new.
			bool Gain = AS_GlobalData.Instance.FindCharGain(newCharList[i].ID);
			CharNew.Add(!Gain);
			if(!Gain) {
				AS_GlobalData.Instance.AddCharGain(newCharList[i].ID);
			}
			// Characters above rarity 4 get drama type 1 with an 8 in 10 chance, since Range(0,10)
			// gives 0..9 and 0..7 pass.
			CharDrama.Add(((define.rare > 4) && (UnityEngine.Random.Range(0,10) < 8))?drama:0);
			if(CharDrama[i] > 0) {
				HaveDrama = true;
			}
			int TmpID = newCharList[i].ID;
            // Ultra counts both the server's ultra list and the character's own UltraFlag.
            bool ultra = UltraCharList.Exists(x => (x == TmpID)) || define.UltraFlag;

			// Any new, single or ultra character means the full-screen reveal objects must be
			// built below.
			if(CharNew[i] || (newCharList.Count == 1) || ((ultra))) {
				HaveCharFullEff = true;
			}

			if(RuneMain[i] == null) {
				RuneMain[i] = Instantiate(RunePrefab) as GameObject;
			}
			RuneMain[i].SetActive(true);
			RuneMain[i].transform.parent = GachaEffectLayer.transform;
			// Picks the row for the draw size; for example, the third of five characters goes to
			// RunePos[4][2].
			RuneMain[i].transform.localPosition = RunePos[newCharList.Count-1][i];

			Egg[i] = RuneMain[i].transform.Find("Egg").gameObject;
			Egg[i].SetActive(true);
			Egg[i].transform.localPosition = new Vector3(0,0,-5);
			Egg[i].SetActive(false);
			// Ultra characters of rarity 4 or more get the "ii" egg variant, with rarity 5 and
			// above sharing one sprite. Others use the rarity number, with 6 mapped to 5.
			if(((ultra)) && define.rare >= 4) {
				switch (define.rare) {
				case 4:
					Egg[i].transform.Find("Sprite").GetComponent<tk2dSprite>().SetSprite("ClayDoll_4ii");
					break;
				default:
					Egg[i].transform.Find("Sprite").GetComponent<tk2dSprite>().SetSprite("ClayDoll_5ii");
					break;
				}
			}
			else {
				// Example: rarity 3 gives "ClayDoll_3" and rarity 6 gives "ClayDoll_5".
				Egg[i].transform.Find("Sprite").GetComponent<tk2dSprite>().SetSprite("ClayDoll_" + (define.rare == 6 ? 5 : define.rare));
			}

			// The SpriteS marker shows which eggs will trigger a drama, and only rare draws set
			// it; SpecialDrama hides it again.
			if(!GachaFriend) {
				Egg[i].transform.Find("SpriteS").gameObject.SetActive((CharDrama[i] > 0));
			}

			EggEffectClass[i] = Egg[i].GetComponent<GachaEggEffect>();
			EggEffectClass[i].Reset();

			CharIcon[i] = RuneMain[i].transform.Find("Char").gameObject;
			MeshIcon[i] = CharIcon[i].transform.Find("Icon").GetComponent<MeshRenderer>();
			MeshIcon[i].GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
			MeshIcon[i].GetComponent<Renderer>().material.color = new Color(1,1,1,1);
			CharIcon[i].SetActive(false);
			CharIcon[i].transform.localPosition = new Vector3(0,0,0);
			CharIcon[i].transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(define.element1,define.spCard));
			CharIcon[i].transform.Find("New").gameObject.SetActive(CharNew[i]);

			if(CharRace[i] == null) {
				GameObject Race = Resources.Load("CharBox/Info_Rare", typeof(GameObject)) as GameObject;
				CharRace[i] = Instantiate(Race) as GameObject;
				CharRace[i].transform.parent = CharIcon[i].transform;
				CharRace[i].transform.localPosition = Race.transform.localPosition + new Vector3(0,0,-1);
				CharRace[i].transform.localScale = Race.transform.localScale;
			}

			CharRace[i].SetActive(true);
			CharRace[i].GetComponent<tk2dTextMesh>().text = define.rare.ToString();
			// Indexed by rarity, so rarity must be 0..7. Rarities 0..2 share the first star, and
			// 5..7 share the last.
			string[] StarIcon =new string[8] {"Filter_icon_star01","Filter_icon_star01","Filter_icon_star01","Filter_icon_star02","Filter_icon_star03","Filter_icon_star04","Filter_icon_star04","Filter_icon_star04"};
			CharRace[i].transform.Find("Star").GetComponent<tk2dSprite>().SetSprite(StarIcon[define.rare]);

            // Waits for this character's icon before going on, so a slow download holds up the
            // remaining slots.
            AssetsBundleObj loadTask = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(define.ID, false);
			while(!loadTask.Loaded) {
				yield return null;
			}
			MeshIcon[i].material.mainTexture = loadTask.texture;
			MeshIcon[i].GetComponent<Renderer>().enabled = MeshIcon[i].material.mainTexture != null ? true : false;

			GameObject InfoBn = CharIcon[i].transform.Find("InfoButton").gameObject;
			InfoBn.SetActive(false);
			InfoBn.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			// Binds the button by method name, for example "Info3ButtonClick" for slot 3.
			InfoBn.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Info" + i + "ButtonClick";

			RuneEffect[i] = RuneMain[i].transform.Find("Effect").gameObject;
			// The effect instance is created from the prefab only once per slot; later draws reuse
			// it through the stored Animation.
			GameObject effectGO = RuneEffectAni[i] != null ? RuneEffectAni[i].gameObject : Instantiate(RuneEffect[i].GetComponent<GachaEffect>().EffectPrefab) as GameObject;
			effectGO.transform.parent = RuneEffect[i].transform;
			effectGO.transform.localPosition = new Vector3(0,0,0);
			RuneEffectAni[i] = effectGO.GetComponent<Animation>();

			RuneObj[i] = RuneMain[i].transform.Find("Rune").gameObject;
			GameObject aniGo = RuneAni[i] != null ? RuneAni[i].gameObject : Instantiate(RuneObj[i].GetComponent<GachaEffect>().EffectPrefab) as GameObject;
			aniGo.transform.parent = RuneObj[i].transform;
			aniGo.transform.localPosition = new Vector3(0,0,0);
			RuneObj[i].transform.localPosition = new Vector3(0,0,-10);
			RuneObj[i].transform.localScale = new Vector3(0.7f,0.7f,1.0f);
			RuneAni[i] = aniGo.GetComponent<Animation>();
			// The idle animation starts one frame before the object is turned on.
			RuneAni[i].Play("stand");
			yield return null;

			RuneAni[i].gameObject.SetActive(true);
			RuneObj[i].SetActive(true);


			// A single draw uses a larger rune at 1.5 scale.
			if(newCharList.Count == 1) {
				RuneMain[i].transform.localScale = new Vector3(1.5f,1.5f,1.0f);
			}
			else {
				RuneMain[i].transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			}
		}

		// Rebuilds both drama objects from Resources each time, removing any left from the
		// previous draw; SpecialDrama finds them by the names set here.
		if(HaveDrama) {
			if(DramaObj != null) {
				Destroy(DramaObj);
			}
			if(DramaObj_A != null) {
				Destroy(DramaObj_A);
			}
			GameObject drm = Resources.Load("Gacha/GachaDrama" + drama, typeof(GameObject)) as GameObject;
			DramaObj = Instantiate(drm) as GameObject;
			DramaObj.transform.parent = GachaEffectLayer.transform;
			DramaObj.transform.localPosition = new Vector3( 0,0,0);
			DramaObj.name = "GachaDrama" + drama;
			DramaObj.SetActive(false);

			drm = Resources.Load("Gacha/GachaDrama" + drama + "a", typeof(GameObject)) as GameObject;
			DramaObj_A = Instantiate(drm) as GameObject;
			DramaObj_A.transform.parent = GachaEffectLayer.transform;
			DramaObj_A.name = "GachaDrama" + drama + "a";
			DramaObj_A.SetActive(false);

		}
		// Replaces the Effect, Magic and Rare children of the character layer with fresh copies,
		// each holding an inactive effect instance that StartGacha looks up by path.
		if(HaveCharFullEff) {
			String[] EffName = new string[]{"Effect","Magic","Rare"};
			for(int i=0;i<EffName.Length;i++) {
				if(GachaEffectChar.transform.Find(EffName[i]) != null) {
					Destroy(GachaEffectChar.transform.Find(EffName[i]).gameObject);
				}
				GameObject Pf = (Resources.Load("Gacha/" + EffName[i], typeof(GameObject)) as GameObject);
				GameObject obj = (GameObject)Instantiate(Pf);
				obj.name = EffName[i];
				obj.transform.parent = GachaEffectChar.transform;
				obj.transform.localPosition = Pf.transform.localPosition;
				obj.SetActive(true);
				GameObject eff = (GameObject)Instantiate(obj.GetComponent<GachaEffect>().EffectPrefab);
				eff.name = obj.GetComponent<GachaEffect>().EffectPrefab.name;
				eff.transform.parent = obj.transform;
				eff.transform.localPosition = new Vector3(0,0,0);
				eff.transform.localScale = new Vector3(1,1,1);
				eff.SetActive(false);
			}
		}

		ExitButton.SetActive(false);
		ExitButton2.SetActive(false);
		ContinueButton.SetActive(false);
	}

	/// <summary>
	/// Runs the full reveal: fade to black, build the slots, fade back, wait for a tap, break the
	/// runes, run the drama, then show each character in turn. It ends by re-enabling input and
	/// showing the buttons. Input is off for the whole sequence except during WaitClick.
	/// </summary>
	IEnumerator StartGacha(List<AS_CharData> newCharList) {
		if(tk2dUIManager.Instance != null) {
			tk2dUIManager.Instance.InputEnabled = false;
		} 
		yield return null;

		// Assumes a FullScreenOverLay object with a FullScreen child exists in the scene.
		GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();

		FullScreenLayer.SetActive(true);
		UIeff.gameObject.SetActive(true);
		UIeff.FadeIn( Step1BlackScreen );
		yield return new WaitForSeconds(UIeff.LifeTime+0.005f);

		// Unloads assets while the screen is black, before the new slots are loaded.
		Resources.UnloadUnusedAssets();

		if(TopBarLayer != null) {
			TopBarLayer.gameObject.SetActive(false);
		}
		if(MainButtonBar != null) {
			MainButtonBar.gameObject.SetActive(false);
		}


		GachaEffectLayer.SetActive(true);

		// Waits until every slot, including its icon download, is built.
		yield return StartCoroutine(InitGacha(newCharList));

		yield return new WaitForSeconds(0.4f);
		UIeff.FadeOut( Step1BlackScreen);
		yield return new WaitForSeconds(UIeff.LifeTime);
		UIeff.gameObject.SetActive(false);
		FullScreenLayer.SetActive(false);

		// Waits up to 30 seconds for a tap before the runes break.
		yield return StartCoroutine(WaitClick(30));

		// These two coroutines run alongside the break loop. With the default timings, rune i
		// breaks at i*0.25 s, its effect starts at 1.3 + i*0.25 s and its egg pops up at 1.75 +
		// i*0.25 s.
		StartCoroutine(GachaEggPopUp());
		StartCoroutine(GachaRuneEff());
		for(int i=0;i<CharList.Count;i++) {
			RuneAni[i].Play("break1");
			yield return null;
			RuneAni[i].gameObject.SetActive(true);

			yield return new WaitForSeconds(Step2Rune);
		}

		// Only the last rune's break animation is waited on, since it started last.
		do {
			yield return null;
		} while(RuneAni[CharList.Count-1].isPlaying);

		for(int i=0;i<CharList.Count;i++) {
			if(RuneObj[i] != null) {
				RuneObj[i].SetActive(false);
			}
		}

		// The drama, if any, plays only after all runes are hidden.
		yield return StartCoroutine(SpecialDrama());
		yield return new WaitForSeconds(Step4EggHide);

		// Reveals the slots one by one: the icon grows out, the egg fades, and the rune effect
		// replays at 10x scale.
		for(int i=0;i<CharList.Count;i++) {
			CharIcon[i].GetComponent<UIFadeInOut>().ScaleEffect(0.1f,1.1f,1.4f,false);
			Egg[i].SetActive(true);
			EggEffectClass[i].FadeOut();
			RuneEffect[i].SetActive(false);

			Vector3 _v = RuneEffect[i].transform.localScale;
			_v.x = _v.y = 10.0f;
			RuneEffect[i].transform.localScale = _v;
			RuneEffectAni[i].Play("Gacha_C_Eff01");
			RuneEffectAni[i].gameObject.SetActive(true);
			yield return null;

			RuneEffect[i].SetActive(true);
			CharIcon[i].SetActive(true);

			// For a new character, the inner loop yields one frame and the outer loop waits until
			// the rune effect animation ends. For a known character, the inner loop waits for the
			// egg fade and the outer loop exits at once.
			do {
				do {
					yield return null;
				} while(!CharNew[i] && !EggEffectClass[i].IsFadeOutEnd());
			} while(CharNew[i] && RuneEffectAni[i].isPlaying);

			AS_CharacterDefine define = AS_CharacterTable.Instance.GetCharDefine(CharList[i].ID);
			int TmpID = CharList[i].ID;
            // Here ultra is taken from UltraCharList only. InitGacha's HaveCharFullEff test
            // accepts every case this one does, so the Effect, Magic and Rare children looked up
            // below were built there.
            bool ultra = UltraCharList.Exists(x => (x == TmpID));
			if(CharNew[i] || (CharList.Count == 1) || ((ultra))) {
				MeshCharFull.GetComponent<Renderer>().enabled = false;
				UIEffectColor UIeffW = GachaLayer.transform.Find("CoverW").GetComponent<UIEffectColor>();
				UIeffW.FadeIn( Step5WhileScreen);
				yield return new WaitForSeconds(UIeffW.LifeTime + 0.01f);
				// Under the white cover, all runes are hidden, and the effects of already revealed
				// slots, up to i, are turned off.
				for(int j=0;j<CharList.Count;j++) {
					if(j<=i) {
						RuneEffect[j].SetActive(false);
					}
					RuneMain[j].SetActive(false);
				}

				Animation GachaLight = GachaEffectChar.transform.Find("Effect/Gacha_Effect01_Prefab").GetComponent<Animation>();
				GachaLight.gameObject.SetActive(false);
				GameObject HighRaraEff = GachaEffectChar.transform.Find("Effect/Gacha_effect01").gameObject;
				HighRaraEff.SetActive(false);

				GameObject Rare = GachaEffectChar.transform.Find("Rare").gameObject;
				Rare.SetActive(false);

				Animation Magic = GachaEffectChar.transform.Find("Magic/Gacha_Effect01_Prefab").GetComponent<Animation>();
				Magic.gameObject.SetActive(false);

				GachaEffectChar.SetActive(true);

				// Only new characters get the sliding cut-in before the full art.
				if(CharNew[i]) {
					UnityEngine.Resources.UnloadUnusedAssets();
					yield return StartCoroutine(ShowCutIn(CharList[i].ID));
					yield return new WaitForSeconds(0.4f);
				}

				UIFadeInOut CharFullFadInOut = CharFull.GetComponent<UIFadeInOut>();

				// Loads and places the full art before its scale-in starts.
				yield return StartCoroutine(LoadChar(CharList[i].ID,CharNew[i]));
				CharFullFadInOut.ScaleEffect(0.01f,1.05f,1.5f,false);
				CharFull.gameObject.SetActive(true);

				GachaLight.gameObject.SetActive(false);
				GachaLight.Play("Gacha_D_EFF01");
				Magic.Play("Gacha_E_Magic");
				yield return null;
				Magic.gameObject.SetActive(false);
				GachaLight.gameObject.SetActive(true);
				Magic.gameObject.SetActive(true);
				HighRaraEff.SetActive(define.rare >= 4);

				// The first appear voice plays only when the character has one and voices are on.
				if ((0 < define.Voice.Appear.Count) && AS_GlobalData.Instance.CharVoiceEnabled){
					base.gameObject.GetComponent<AS_VoicePlayer>().Play(define.Voice.Appear[0],true,false); //キャラ 登場ボイス再生	
				}

				UIeffW.FadeOut(Step5WhileScreen);
				do {
					yield return null;
				} while(!CharFullFadInOut.IsScaleEnd());
				GameObject GachaLevelPf = Rare.transform.Find("Gacha_Effect02_Prefab").gameObject;
				GachaLevelPf.SetActive(true);

				// Indexed by rarity 0..8: up to 2 plays "Get", 3 plays "Rare01", 4 plays
				// "SuperRare01" and 5 and above play "UltraRare01".
				string[] AniName = new string[9]{"Get","Get","Get","Rare01","SuperRare01","UltraRare01","UltraRare01","UltraRare01","UltraRare01"};
				GachaLevelPf.GetComponent<Animation>().Play(AniName[define.rare]);
				
				yield return null;
				Rare.SetActive(true);

				do {
					yield return null;
				} while(!UIeffW.IsEnd());
				UIeffW.gameObject.SetActive(false);
				
				// The full art stays up to 3 seconds or until a tap.
				yield return StartCoroutine(WaitClick(3));


				// In a multi-draw, the runes come back for the next slot; a single draw keeps the
				// full art showing.
				if(CharList.Count > 1) {
					GachaEffectChar.SetActive(false);
					for(int j=0;j<CharList.Count;j++) {
						RuneMain[j].SetActive(true);
					}
				}
			}
		}
		
		yield return new WaitForSeconds(0.75f);

		// A single draw also opens the status screen.
		if(CharList.Count == 1) {
			AS_CharStatusClass.Show(CharList[0]);
		}
		
		if(tk2dUIManager.Instance != null) {
			tk2dUIManager.Instance.InputEnabled = true;
		}

		if(!string.IsNullOrEmpty(Message)) {
			AS_MessageDialogClass.Show(Message,null,null,true);
		}
		// A download-patch flow or a first draw shows only ExitButton2 and offers no Continue.
		if(DownloadPatch || FirstGacha) {
			ExitButton2.SetActive(true);
		}
		else {
			ExitButton.SetActive(true);
			if(ContinueButton != null) {
				ContinueButton.SetActive(true);
			}
		}
		for(int i=0;i<CharList.Count;i++) {
			GameObject InfoBn = CharIcon[i].transform.Find("InfoButton").gameObject;
			InfoBn.SetActive(true);
		}
	}

	/// <summary>
	/// Fades to black, frees the slots, restores the bars and then returns by one of three routes:
	/// a download-patch route to home or the loading scene, a scene change when character data
	/// still needs downloading, or back to the gacha main screen. Only the last two routes of the
	/// non-patch branch reach the fade-out and DestroyUI.
	/// </summary>
	IEnumerator ExitGacha() {
		GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
		FullScreenLayer.SetActive(true);
		UIeff.FadeIn( Step1BlackScreen );
		yield return new WaitForSeconds(UIeff.LifeTime + 0.01f);

		GachaEffectLayer.SetActive(false);
		GachaEffectChar.SetActive(false);
		// FreeRune runs while the screen is black, so no destroyed objects are seen.
		FreeRune();

		yield return new WaitForSeconds(0.4f);

		if(TopBarLayer != null) {
			TopBarLayer.gameObject.SetActive(true);
		}
		if(MainButtonBar != null) {
			MainButtonBar.gameObject.SetActive(true);
		}

		if(DownloadPatch) {
			if(AS_TutorialClass.IsHeart()){
				AS_MainButtonBarClass.instance.ToHome();
			} else {
				AS_GlobalData.Instance.firstDownloadPatch = true;
				AS_GlobalData.Instance.nextScene = AS_NextScene.HOME;
				Application.LoadLevel("AS_LoadingScene");
			}
		}
		else {
			// Every owned character is queued for the battle data check; if any still needs a
			// download, the download scene takes over and this coroutine stops before fading out.
			for(int i=0;i<AS_GlobalData.Instance.charData.Count;i++) {
				AS_DownLoadPatch2Class.AddCharBattle(AS_GlobalData.Instance.charData[i].ID);
			}
			if(AS_DownLoadPatch2Class.HaveChar()) {
				AS_GlobalData.Instance.nextScene = AS_NextScene.HOME;
				Application.LoadLevel("AS_DownPatchScene2");
				yield break;
			}
			if(AS_GachaMainExClass.instance) {
				AS_GachaMainExClass.instance.ShowFromEffect();
			}
		}
		UIeff.FadeOut( Step1BlackScreen);
		yield return new WaitForSeconds(UIeff.LifeTime);
		UIeff.gameObject.SetActive(false);
		FullScreenLayer.SetActive(false);
		DestroyUI();
	}

	/// <summary>
	/// Turns input on, waits up to tc seconds or until GachaStartClick sets isClick, then turns
	/// input off again. isClick is cleared on entry so a tap made earlier does not end the wait.
	/// </summary>
	IEnumerator WaitClick(float tc) {
		isClick = false;
		if(tk2dUIManager.Instance != null) {
			tk2dUIManager.Instance.InputEnabled = true;
		} 

		// tc counts down by frame time, so WaitClick(3) ends after about 3 seconds without a tap.
		do {
			tc -= Time.deltaTime;
			yield return null;
		} while(!isClick && tc > 0);

		isClick = false;
		if(tk2dUIManager.Instance != null) {
			tk2dUIManager.Instance.InputEnabled = false;
		} 
	}

	

	/// <summary>
	/// After the start delay, pops the eggs up one slot at a time, Step2Rune apart.
	/// </summary>
	IEnumerator GachaEggPopUp() {
		yield return new WaitForSeconds(Step3EggPopUp);
		for(int i=0;i<CharList.Count;i++) {
			Egg[i].SetActive(true);
			EggEffectClass[i].PopUp();

			yield return new WaitForSeconds(Step2Rune);
		}
	}
	/// <summary>
	/// After its delay, starts each slot's first rune effect at 10x scale. The object is turned off
	/// while the animation is set, then turned on a frame later.
	/// </summary>
	IEnumerator GachaRuneEff() {
		yield return new WaitForSeconds(Step3RuneEff);
		for(int i=0;i<CharList.Count;i++) {
			RuneEffect[i].SetActive(false);
			
			Vector3 _v = RuneEffect[i].transform.localScale;
			_v.x = _v.y = 10.0f;
			RuneEffect[i].transform.localScale = _v;
			RuneEffectAni[i].Play("Gacha_A_Eff01");
			yield return null;
			RuneEffectAni[i].gameObject.SetActive(true);

			RuneEffect[i].SetActive(true);
			yield return new WaitForSeconds(Step2Rune);
			
		}
	}

	/// <summary>
	/// Plays the drama once for the first drama character found. The overlay "a" object is then
	/// moved onto each drama slot in turn for 0.75 s, hiding that egg's marker. The object is
	/// returned to the layer at the end.
	/// </summary>
	IEnumerator SpecialDrama() {
		for(int i=0;i<CharDrama.Count;i++) {
			if(CharDrama[i] > 0) {
				GameObject drm = GachaEffectLayer.transform.Find("GachaDrama" + CharDrama[i]).gameObject;
				drm.SetActive(true);
				Animator ani = drm.GetComponent<Animator>();

				yield return new WaitForSeconds(2.3f);
				drm.SetActive(false);

				// The "a" object is optional; without it only the main drama plays.
				if(GachaEffectLayer.transform.Find("GachaDrama" + CharDrama[i] + "a") != null) {
					drm = GachaEffectLayer.transform.Find("GachaDrama" + CharDrama[i] + "a").gameObject;
					for(int j=0;j<CharDrama.Count;j++) {
						if(CharDrama[j] > 0) {
							drm.transform.parent = RuneMain[j].transform;
							drm.transform.localPosition = new Vector3(0,0,-5);
							drm.SetActive(true);
							ani = drm.GetComponent<Animator>();
							yield return new WaitForSeconds(0.75f);

							Egg[j].transform.Find("SpriteS").gameObject.SetActive(false);
							drm.SetActive(false);
						}
					}
					drm.transform.parent = GachaEffectLayer.transform;
					drm.SetActive(false);
				}
				yield return new WaitForSeconds(0.5f);
				// Only the first drama entry starts the sequence; the inner loop has already
				// covered the other drama slots.
				break;
			}
		}

	}

	/// <summary>
	/// Loads the character's cut-in face, fits it to 1280 wide, slides it in, holds it and slides
	/// it out while BG0 then BG1 are shown. It ends with the cut-in and both backgrounds turned
	/// off.
	/// </summary>
	IEnumerator ShowCutIn(int charID) {
		GameObject cutin = GachaEffectChar.transform.Find("CutIn").gameObject;
		cutin.SetActive(true);
		cutin.GetComponent<Renderer>().enabled = false;
		GameObject BG0 = GachaEffectChar.transform.Find("BG0").gameObject;
		BG0.SetActive(false);
		GameObject BG1 = GachaEffectChar.transform.Find("BG1").gameObject;
		BG1.SetActive(false);
		MeshRenderer CharCutin = cutin.GetComponent<MeshRenderer>();

		TextureLoaderClass CutinLoader = cutin.GetComponent<TextureLoaderClass>();
		CutinLoader.Reset();
        CutinLoader.CharCutInFace(charID,false);
		while(!CutinLoader.Loaded) {
			yield return null;
		}
        CharCutin.enabled =true;
        CharCutin.material.color = new Color(1,1,1,1);
        CharCutin.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		CharCutin.material.mainTexture = CutinLoader.texture;
		if(CharCutin.material.mainTexture != null) {
			// Keeps the aspect ratio at a width of 1280; for example, a 1024x512 texture gives a
			// height of 512*1280/1024 = 640.
			float HYperXPer = (float)(CharCutin.material.mainTexture.height * 1280) / CharCutin.material.mainTexture.width;
			CharCutin.transform.localScale = new Vector3(1280,HYperXPer,1);
		}
		CutinLoader.Reset();

		UIFadeInOut cutinEff = cutin.GetComponent<UIFadeInOut>();
		cutinEff.MoveEffect(1300,0,2000,false);

		GachaEffectChar.SetActive(true);

		BG0.SetActive(true);

		do {
			yield return null;
		} while(!cutinEff.IsMoveEnd());

		yield return new WaitForSeconds(Step6CutinWait);

		// Starts the slide out; the coroutine then waits a fixed Step7CharNWhileScreen time, not
		// for the move to end.
		cutinEff.MoveEffect(0,-1200,2000,false);
		BG0.SetActive(false);
		BG1.SetActive(true);

		yield return new WaitForSeconds(Step7CharNWhileScreen);
		
		BG1.SetActive(false);
		BG0.SetActive(false);
		cutin.SetActive(false);
	}

	/// <summary>
	/// Loads the full character art into MeshCharFull, sizes the quad to the texture's pixel size
	/// and sets up the colour fade-in. A missing texture leaves the renderer off and skips the
	/// layout.
	/// </summary>
	IEnumerator LoadChar(int charID, bool newChar) {
		TextureLoaderClass Loader = this.gameObject.GetComponent<TextureLoaderClass>();
		Loader.CharFull(charID,false);
		while(!Loader.Loaded) {
			yield return null;
		}
		MeshCharFull.GetComponent<Renderer>().enabled = true;
		MeshCharFull.material.mainTexture = Loader.texture;
		Loader.Reset();

		MeshCharFull.GetComponent<Renderer>().enabled = MeshCharFull.material.mainTexture != null ? true : false;

		if(MeshCharFull.material.mainTexture != null) {
			// The quad is raised by half its height so its bottom edge sits at the parent's
			// origin.
			MeshCharFull.transform.localScale = new Vector3(MeshCharFull.material.mainTexture.width,MeshCharFull.material.mainTexture.height,1);
			MeshCharFull.transform.localPosition = new Vector3(0,MeshCharFull.material.mainTexture.height * 0.5f,0);

			// Base Y depends on the texture height: 1024 stays at -375, 512 goes to -275, and any
			// other height goes to -235.
			float yPos = -375.0f;
			if(MeshCharFull.material.mainTexture.height == 1024) {
				yPos = yPos + 0;
			}
			else if(MeshCharFull.material.mainTexture.height == 512) {
				yPos = yPos + 100.0f;
			}
			else {
				yPos = yPos + 140.0f;
			}
			Vector3 pos = CharFull.transform.localPosition;
			pos.y = yPos;
			CharFull.transform.localPosition = pos;

			UIEffectColor EffColor = MeshCharFull.GetComponent<UIEffectColor>();
			// New characters fade in from a dark start colour and known ones from a white start
			// colour, both at 0.8 alpha, over 1.5 s when the object is next enabled.
			if(newChar) {
				EffColor.ColorStart = new Color(0,0,0,0.8f);
			}
			else {
				EffColor.ColorStart= new Color(1,1,1,0.8f);
			}

			EffColor.LifeTime = 1.5f;
			EffColor.PlayOnEnable = true;
		}
	}

	/// <summary>
	/// Restarts through the loading scene toward home with the first download patch flag set.
	/// </summary>
	public void ReEnterGame() {
		AS_GlobalData.Instance.firstDownloadPatch = true;
		AS_GlobalData.Instance.nextScene = AS_NextScene.HOME;
		Application.LoadLevel("AS_LoadingScene");
	}

	/// <summary>
	/// Also used as the retry callback, so a retry sends a fresh request with the current
	/// GachaCount and GachaTicket.
	/// </summary>
	void ClientRareGacha() {
		StartCoroutine(SendClientRareGacha(GachaCount,GachaTicket));
	}
	/// <summary>
	/// Sends statistics events, runs the rare draw request, and on success applies the reply, runs
	/// achievements and character downloads, then starts the reveal of the returned characters. A
	/// timeout or an unreadable reply hands a retry to the connecting dialog.
	/// </summary>
	IEnumerator SendClientRareGacha(int count, bool ticket) {
		if(count == 1){
			AS_Statistics.SendEvent( AS_StatisticsType.FACEBOOK, "gachaexecute" );
			if(ticket == false){
				AS_Statistics.SendEvent( AS_StatisticsType.FACEBOOK, "cubeuse5" );
			}
		} else {
			AS_Statistics.SendEvent( AS_StatisticsType.FACEBOOK, "gachaexecute9" );
			if(ticket == false){
				AS_Statistics.SendEvent( AS_StatisticsType.FACEBOOK, "cubeuse45" );
			}
		}
		
		AS_ClientRareGacha cmd = new AS_ClientRareGacha();
		// With new gachas off, the request always uses gacha type 1.
		cmd.Execute(count,ticket,AS_GlobalData.Instance.newGachaEnabled ? GachaID : 1);
		
		// A timeout is checked each frame until a reply arrives.
		do {
			yield return null;
			if(cmd.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(new Action(ClientRareGacha), null);
				yield break;
			}
		}while(!cmd.CheckReply());
		AS_ConnectingMsgClass.hide();
		// The connecting dialog is shown again so the retry runs behind it.
		if(cmd.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new Action(ClientRareGacha), null);
			yield break;
		}

		// Find is expected to return the entry for GachaID, since its fields are written without a
		// null check.
		if(cmd.result) {
			AS_GachaInfo info = AS_GachaList.Instance.Find(GachaID);
			info.selectableGiftGachaCount = cmd.selectableGiftGachaCount;
			info.selectableGiftGet = cmd.selectableGiftGet;
			info.selectableGiftReceived = cmd.selectableGiftReceived;
			if(AS_GlobalData.Instance.achievementEnabled) {
				for(int i=0;i<AS_GachaList.Instance.infoList.Count;i++) {
					if(GachaID == AS_GachaList.Instance.infoList[i].type) {
						// Only gachas without their own ticket type count toward the rare draw
						// achievement.
						if(AS_GachaList.Instance.infoList[i].exTicketID == 0) {
							yield return StartCoroutine(SetAchievement(AS_AchievementType.GACHA_RARE,count));
						}
						break;
					}
				}
			}
			// In the editor, the character download is skipped unless the debug flag asks for it;
			// on devices it always runs before the reveal.
			if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)) {
				AS_GachaDownloadClass cl = this.GetComponent<AS_GachaDownloadClass>();
				if(cl == null) {
					cl = this.gameObject.AddComponent<AS_GachaDownloadClass>();
				}
				List<int> list = new List<int>();
				for(int i=0;i<cmd.newCharList.Count;i++) {
					list.Add(cmd.newCharList[i].ID);
				}
				cl.DownloadPatch(list, true, false);
				while(!cl.Loaded) {
					yield return null;
				}
			}
			AS_GlobalData.Instance.AddHimts( AS_Define.UI_HIMTS_CHAR );
			AS_BackBarClass.Hide();
			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn( Step1BlackScreen );
			// The gift subject, if any, becomes the message shown after the reveal. StartGacha
			// runs its own fade to black after this one.
			Message = cmd.gachaGift == null ? string.Empty : cmd.gachaGift.subject;
			StartCoroutine(StartGacha(cmd.newCharList));
		}
		else {
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show(cmd.promptMsg,null,null,true);
		}
	}
	void ClientFriendGacha() {
		StartCoroutine(SendClientFriendGacha());
	}
	/// <summary>
	/// Friend draw request; it follows the same steps as the rare request but has no statistics
	/// events or gacha info update, and it clears the message.
	/// </summary>
	IEnumerator SendClientFriendGacha() {
		
		AS_ClientFriendGacha cmd = new AS_ClientFriendGacha();
		cmd.Execute(GachaCount);
		
		do {
			yield return null;
			if(cmd.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(new Action(ClientFriendGacha), null);
				yield break;
			}
		}while(!cmd.CheckReply());
		AS_ConnectingMsgClass.hide();
		if(cmd.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new Action(ClientFriendGacha), null);
			yield break;
		}
		
		if(cmd.result) {
			if(AS_GlobalData.Instance.achievementEnabled) {
				// Friend draws always count toward their achievement when achievements are on.
				yield return StartCoroutine(SetAchievement(AS_AchievementType.GACHA_FRIEND,GachaCount));
			}
			if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)) {
				AS_GachaDownloadClass cl = this.GetComponent<AS_GachaDownloadClass>();
				if(cl == null) {
					cl = this.gameObject.AddComponent<AS_GachaDownloadClass>();
				}
				List<int> list = new List<int>();
				for(int i=0;i<cmd.newCharList.Count;i++) {
					list.Add(cmd.newCharList[i].ID);
				}
				cl.DownloadPatch(list, true, false);
				while(!cl.Loaded) {
					yield return null;
				}
			}
			AS_GlobalData.Instance.AddHimts( AS_Define.UI_HIMTS_CHAR );
			AS_BackBarClass.Hide();
			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn( Step1BlackScreen );
			Message = string.Empty;
			StartCoroutine(StartGacha(cmd.newCharList));
		}
		else {
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show(cmd.promptMsg,null,null,true);
		}
	}
	
	/// <summary>
	/// Waits for any pending daily reset, then collects achievement updates for three groups and
	/// applies them, waiting until the state has loaded.
	/// </summary>
	IEnumerator SetAchievement(int type,int count) {
		if(AS_GlobalData.Instance.achievementEnabled) {
			AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
			if(daily != null) {
				while(!daily.resetComplete) {
					yield return null;
				}
				AS_AchievementDailyStateClass.DestroyUI();
			}
			List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
			// The N and T groups are read before a second daily check, and the E group after it.
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N,type, count));
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T,type, count));
			// A daily reset can happen during the first updates, so the check runs again before
			// the E group.
			yield return StartCoroutine(CheckAchievemetDailyList());
			newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E,type, count));
			if(newAchievement.Count > 0) {
				AS_AchievementState.SetAchievement(newAchievement,false);
				while(!AS_AchievementState.instance.loaded) {
					yield return null;
				}
				newAchievement.Clear();
			}
		}
	}
	/// <summary>
	/// Waits for a daily reset if one was started, then closes its UI.
	/// </summary>
	IEnumerator CheckAchievemetDailyList() {
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
		if(daily != null) {
			while(!daily.resetComplete) {
				yield return null;
			}
			AS_AchievementDailyStateClass.DestroyUI();
		}
	}

	/// <summary>
	/// Builds a fake result list of GachaCount entries, capped at MaxGacha, and plays the reveal
	/// without a server request; debugFriend picks the friend rune style.
	/// </summary>
	void debugGacha() {
		int count = GachaCount;
		if(count < 0) {
			count = 1;
		}
		if(count > MaxGacha) {
			count = MaxGacha;
		}
		List<AS_CharData> newCharList = new List<AS_CharData>();
		for(int i=0;i<count;i++) {
			AS_CharData data =  new AS_CharData();
			// IDs are picked at random from a fixed set.
			if(UnityEngine.Random.Range(0,3) != 0) {
				data.ID = 37;
			}
			else if(UnityEngine.Random.Range(0,3) != 0) {
				data.ID = 19;
			}
			else if(UnityEngine.Random.Range(0,1) == 0) {
				data.ID = 287;
			}
			else {
				data.ID = 288;
			}
			// Slot 5 always gets the same ID, so draws of six or more always contain it.
			if(i == 5) {
				data.ID = 105;
			}
			newCharList.Add(data);
		}
		AS_BackBarClass.Hide();
		GachaFriend = debugFriend;
		StartCoroutine(StartGacha(newCharList));
	}
}
