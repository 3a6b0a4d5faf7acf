/*
 * Drives a scripted first-run tutorial that lays three overlay prefabs over the main UI and walks
 * the player through quest entry, evolve, upgrade, gacha and two heart stages. Static entry points
 * such as Home, Quest, Evolve, Upgrade, Gacha and Heart close the overlays, return early when Skip
 * is set, and pick what to show from which stage flags the global data reports as cleared. They
 * then call instance state methods that switch on marker objects and open a dialog through Drama.
 * Clicks on tutorial buttons come back by message name to the ...Button methods, which advance to
 * the next marker. Each stage ends through an ...End method, which stores Flag and CallBack and
 * sends the flag to the server in a coroutine; on success it marks the stage cleared locally,
 * closes everything and runs the callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The static instance field points at the component that last ran Awake and is cleared in
/// OnDestroy and DestroyUI. Every static entry point and query reaches the overlays through it.
/// </summary>
public class AS_TutorialClass : MonoBehaviour
{
	/// <summary>
	/// Overlay built from the Tutorial1Layer prefab and parented under the lower-center anchor, so
	/// the lower argument of TutorialLayerEnable toggles it. Tutorial2Layer sits under the
	/// middle-center anchor and Tutorial3Layer under the upper-center anchor.
	/// </summary>
	private GameObject Tutorial1Layer;
	private GameObject Tutorial2Layer;
	private GameObject Tutorial3Layer;
	
	/// <summary>
	/// Indices 0, 1 and 2 hold the ArrowAnchor and Drama children of overlays 1, 2 and 3. Drama
	/// looks these objects up by name through a marker's parent rather than through the arrays.
	/// CloseAllLayer uses the arrays to hide them and to release the dialog icon textures.
	/// </summary>
	private GameObject [] ArrowLayer = new GameObject [3];
	private GameObject [] DramaLayer = new GameObject [3];
	
	private GameObject MenuLayer;
	private GameObject EvolveButton;
	private GameObject UPgradeButton;
	
	/// <summary>
	/// Shown only by the shop steps. CloseAllLayer does not touch it, so it keeps its last state
	/// and is hidden only together with overlay 3.
	/// </summary>
	private GameObject TopBar;
	
	private GameObject HomeEntryQuest;
	private GameObject HomeEntryQuest2;
	
	private GameObject HomeEvolve;
	private GameObject HomeEvolve2;
	
	private GameObject HomeUpgrade;
	private GameObject HomeUpgrade2;
	
	private GameObject HomeGacha;
	
	private GameObject HomeShop;
	
	private GameObject HomeHeart;
	private GameObject HomeHeart2;
	
	private GameObject QuestChapter;
	private GameObject QuestChapter2;
	private GameObject QuestZone;
	private GameObject QuestStage;
	private GameObject QuestAssist;
	private GameObject QuestStart;
	
	private GameObject EvolveTop;
	private GameObject EvolveTarget;
	
	private GameObject UpgradeTop;
	private GameObject UpgradeTarget;
	
	private GameObject UpgradeStuff;
	private GameObject UpgradeStuff2;
	
	private GameObject GachaNormal;
	private GameObject GachaConfirm;
	
	private GameObject GachaNormalNew;
	private GameObject GachaConfirmNew;
	
	/// <summary>
	/// Step markers for the multi-step dialogs, each a separately named child in its prefab.
	/// CloseAllLayer loops over the lengths of every array here except Heart2Des, which it leaves
	/// alone.
	/// </summary>
	private GameObject [] EvolveDsc = new GameObject [4];
	private GameObject [] UpgradeDsc = new GameObject [4]; 
	private GameObject [] ShopDes = new GameObject [4]; 
	private GameObject [] HeartDes = new GameObject [6];
	private GameObject [] Heart2Des = new GameObject [4];
	
	readonly int LEFT_MOVE = 1;
	readonly int RIGHT_MOVE = 2;
	readonly int NO_MOVE;
	
	/// <summary>
	/// When true, each static entry point still closes the overlays if the component exists but
	/// shows nothing. Each query method also returns false.
	/// </summary>
	public static bool Skip = false;
	
	/// <summary>
	/// Stage flag and completion callback for the pending send. ClientSendTutorialFlag reads these
	/// fields instead of taking arguments, so a retry that calls it again resends the same values
	/// as long as nothing overwrites them in between.
	/// </summary>
	private int Flag;
	private Action CallBack;
	
	public static AS_TutorialClass instance;
	
	void Awake()
	{
		instance = this;
	}
	
	/// <summary>
	/// Resolves every marker by exact child name under its overlay root and wires the click
	/// targets, so the three layer fields must be assigned first. Transform.Find returns null for a
	/// missing name, so each .gameObject access throws when a prefab lacks that child. Renaming a
	/// child in a prefab means changing the matching string here.
	/// </summary>
	void Init()
	{
		ArrowLayer[0] = Tutorial1Layer.transform.Find("ArrowAnchor").gameObject;
		ArrowLayer[1] = Tutorial2Layer.transform.Find("ArrowAnchor").gameObject;
		ArrowLayer[2] = Tutorial3Layer.transform.Find("ArrowAnchor").gameObject;
		
		DramaLayer[0] = Tutorial1Layer.transform.Find("Drama").gameObject;
		DramaLayer[1] = Tutorial2Layer.transform.Find("Drama").gameObject;
		DramaLayer[2] = Tutorial3Layer.transform.Find("Drama").gameObject;
		
		MenuLayer = Tutorial1Layer.transform.Find("Menu").gameObject;
		
		TopBar = Tutorial3Layer.transform.Find("TopBar").gameObject;
		
		HomeEntryQuest = Tutorial3Layer.transform.Find("HomeEntryQuest").gameObject;
		HomeEntryQuest2 = Tutorial3Layer.transform.Find("HomeEntryQuest2").gameObject;
		
		HomeEvolve = Tutorial1Layer.transform.Find("HomeEvolve").gameObject;
		HomeEvolve2 = Tutorial1Layer.transform.Find("HomeEvolve2").gameObject;
		
		HomeUpgrade = Tutorial1Layer.transform.Find("HomeUpgrade").gameObject;
		HomeUpgrade2 = Tutorial1Layer.transform.Find("HomeUpgrade2").gameObject;
		
		HomeGacha = Tutorial1Layer.transform.Find("HomeGacha").gameObject;
		
		HomeShop = Tutorial1Layer.transform.Find("HomeShop").gameObject;
		
		HomeHeart = Tutorial1Layer.transform.Find("HomeHeart").gameObject;
		HomeHeart2 = Tutorial1Layer.transform.Find("HomeHeart2").gameObject;
		
		QuestChapter = Tutorial2Layer.transform.Find("QuestChapter").gameObject;
		QuestChapter2 = Tutorial2Layer.transform.Find("QuestChapter2").gameObject;
		QuestZone = Tutorial2Layer.transform.Find("QuestZone").gameObject;
		QuestStage = Tutorial2Layer.transform.Find("QuestStage").gameObject;
		QuestAssist = Tutorial2Layer.transform.Find("QuestAssist").gameObject;
		QuestStart = Tutorial2Layer.transform.Find("QuestStart").gameObject;
		
		EvolveTop = Tutorial3Layer.transform.Find("EvolveTop").gameObject;
		EvolveTarget = Tutorial3Layer.transform.Find("EvolveTarget").gameObject;
		// Evolve markers are split across overlays, with the top and target in overlay 3 and the
		// descriptions in overlay 2. That is why the evolve steps enable all three layers.
		EvolveDsc[0] = Tutorial2Layer.transform.Find("EvolveDsc1").gameObject;
		EvolveDsc[1] = Tutorial2Layer.transform.Find("EvolveDsc2").gameObject;
		EvolveDsc[2] = Tutorial2Layer.transform.Find("EvolveDsc3").gameObject;
		EvolveDsc[3] = Tutorial2Layer.transform.Find("EvolveDsc4").gameObject;
		
		UpgradeTop = Tutorial3Layer.transform.Find("UpgradeTop").gameObject;
		UpgradeTarget = Tutorial3Layer.transform.Find("UpgradeTarget").gameObject;
		UpgradeDsc[0] = Tutorial2Layer.transform.Find("UpgradeDsc1").gameObject;
		UpgradeDsc[1] = Tutorial2Layer.transform.Find("UpgradeDsc2").gameObject;
		UpgradeDsc[2] = Tutorial2Layer.transform.Find("UpgradeDsc3").gameObject;
		UpgradeDsc[3] = Tutorial2Layer.transform.Find("UpgradeDsc4").gameObject;
		UpgradeStuff = Tutorial3Layer.transform.Find("UpgradeStuff").gameObject;
		// Overlays 3 and 1 each contain a child named UpgradeStuff. UpgradeState step 3 shows both
		// at once.
		UpgradeStuff2 = Tutorial1Layer.transform.Find("UpgradeStuff").gameObject;
		
		HeartDes[0] = Tutorial1Layer.transform.Find("HeartDes0").gameObject;
		HeartDes[1] = Tutorial1Layer.transform.Find("HeartDes1").gameObject;
		HeartDes[2] = Tutorial1Layer.transform.Find("HeartDes2").gameObject;
		HeartDes[3] = Tutorial1Layer.transform.Find("HeartDes3").gameObject;
		HeartDes[4] = Tutorial1Layer.transform.Find("HeartDes4").gameObject;
		HeartDes[5] = Tutorial1Layer.transform.Find("HeartDes5").gameObject;
		
		// Heart2Des 0 to 2 come from overlay 3 and index 3 from overlay 1. For the last step,
		// Drama therefore places overlay 1's arrow and dialog instead of overlay 3's.
		Heart2Des[0] = Tutorial3Layer.transform.Find("Heart2Des0").gameObject;
		Heart2Des[1] = Tutorial3Layer.transform.Find("Heart2Des1").gameObject;
		Heart2Des[2] = Tutorial3Layer.transform.Find("Heart2Des2").gameObject;
		Heart2Des[3] = Tutorial1Layer.transform.Find("Heart2Des3").gameObject;
		
		GachaNormal = Tutorial2Layer.transform.Find("Gacha").gameObject;
		GachaConfirm = Tutorial2Layer.transform.Find("GachaConfirm").gameObject;
        
		GachaNormalNew = Tutorial2Layer.transform.Find("GachaNew").gameObject;
		GachaConfirmNew = Tutorial2Layer.transform.Find("GachaConfirmNew").gameObject;
		
		ShopDes[0] = Tutorial3Layer.transform.Find("ShopDes1").gameObject;
		ShopDes[1] = Tutorial3Layer.transform.Find("ShopDes2").gameObject;
		ShopDes[2] = Tutorial3Layer.transform.Find("ShopDes3").gameObject;
		ShopDes[3] = Tutorial3Layer.transform.Find("ShopDes4").gameObject;
		
		// All overlays start hidden, and nothing becomes visible until a state method enables a
		// layer.
		TutorialLayerEnable(false, false, false);
        
		// On click, each BGButton's tk2dUIItem sends a message with the given method name to this
		// GameObject. The strings must match the handler names below exactly; renaming a handler
		// breaks the link without any compile error.
		tk2dUIItem t;
		t = HomeEntryQuest.transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "HomeQuestButton";
		
		t= QuestChapter.transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "QuestChapterButton";
		
		t = EvolveDsc[0].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "EvolveButton0";
       
		t = EvolveDsc[1].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "EvolveButton1";
       
        t = EvolveDsc[2].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "EvolveButton2";
		
        t = UpgradeDsc[0].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "UpgradeButton0";
		
        t = UpgradeDsc[2].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "UpgradeButton2";
		
		t = HeartDes[0].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "HeartButton0";
		
        t = HeartDes[2].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "HeartButton2";
		
        t = HeartDes[3].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "HeartButton3";
 		
		t = HeartDes[4].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "HeartButton4";
		
 		t = Heart2Des[0].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "Heart2Button0";
		
        t = Heart2Des[1].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "Heart2Button1";
		
        t = Heart2Des[2].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "Heart2Button2";
 		
		t = Heart2Des[3].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
        t.sendMessageTarget = gameObject;
        t.SendMessageOnClickMethodName = "Heart2Button3";
		
		// Builds the names ShopButton0 to ShopButton3 from the index, matching the four shop
		// handlers.
		for (int i=0; i<ShopDes.Length; i++)
		{
			t = ShopDes[i].transform.Find("BGButton").GetComponent<tk2dUIItem> ();
			t.sendMessageTarget = gameObject;
			t.SendMessageOnClickMethodName = "ShopButton" + i;
		}
        
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject uiGameObject;
		
			// Each overlay is loaded from Resources and reparented under a named anchor of the
			// main UI camera. If that anchor path does not exist, GameObject.Find returns null and
			// the .transform access throws.
			uiGameObject = Resources.Load("UIPrefabs/Tutorial1Layer", typeof(GameObject)) as GameObject;
			GameObject layer1 = (GameObject)GameObject.Instantiate(uiGameObject);
			instance.Tutorial1Layer = layer1;
			instance.Tutorial1Layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (LowerCenter)").transform;
			// Assigning the parent keeps the world position, so the prefab's own localPosition is
			// copied afterwards to restore its authored offset from the anchor.
			instance.Tutorial1Layer.transform.localPosition = uiGameObject.transform.localPosition;
			
			uiGameObject = Resources.Load("UIPrefabs/Tutorial2Layer", typeof(GameObject)) as GameObject;
			instance.Tutorial2Layer = (GameObject)GameObject.Instantiate(uiGameObject);
			instance.Tutorial2Layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			instance.Tutorial2Layer.transform.localPosition = uiGameObject.transform.localPosition;
			
			uiGameObject = Resources.Load("UIPrefabs/Tutorial3Layer", typeof(GameObject)) as GameObject;
			instance.Tutorial3Layer = (GameObject)GameObject.Instantiate(uiGameObject);
			instance.Tutorial3Layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			instance.Tutorial3Layer.transform.localPosition = uiGameObject.transform.localPosition;
			
			instance.Init();
		}
	}
    
	/// <summary>
	/// Destroys the three overlay objects and clears instance, but leaves this component in place.
	/// </summary>
	public static void DestroyUI()
	{
        if (instance != null)
        {
            Destroy(instance.Tutorial1Layer);
            Destroy(instance.Tutorial2Layer);
            Destroy(instance.Tutorial3Layer);

            instance = null;
        }
	}
	
	/// <summary>
	/// The arguments map to overlays 1, 2 and 3 and are named after their anchors. Deactivating a
	/// root hides its markers but leaves each marker's own activeSelf unchanged.
	/// </summary>
	void TutorialLayerEnable(bool lower, bool middle, bool upper)
	{
		Tutorial1Layer.SetActive(lower);
		Tutorial2Layer.SetActive(middle);
		Tutorial3Layer.SetActive(upper);
	}
	
	/// <summary>
	/// Resets to the blank state that every step starts from. It hides the overlays, the shared
	/// arrows and dialogs, the menu, and every marker except TopBar and the Heart2Des entries;
	/// callers must switch those off themselves.
	/// </summary>
	void CloseAllLayer()
	{
		TutorialLayerEnable(false, false, false);
		
		ArrowLayer[0].SetActive(false);
		ArrowLayer[1].SetActive(false);
		ArrowLayer[2].SetActive(false);
		DramaLayer[0].SetActive(false);
		DramaLayer[1].SetActive(false);
		DramaLayer[2].SetActive(false);
		MenuLayer.SetActive(false);
		
		HomeEntryQuest.SetActive(false);
		HomeEntryQuest2.SetActive(false);
		
		HomeEvolve.SetActive(false);
		HomeEvolve2.SetActive(false);
		
		HomeGacha.SetActive(false);
		
		HomeUpgrade.SetActive(false);
		HomeUpgrade2.SetActive(false);
		
		HomeShop.SetActive(false);
		
		HomeHeart.SetActive(false);
		HomeHeart2.SetActive(false);
		
		QuestChapter.SetActive(false);
		QuestChapter2.SetActive(false);
		QuestZone.SetActive(false);
		QuestStage.SetActive(false);
		QuestAssist.SetActive(false);
		QuestStart.SetActive(false);
		
		for (int i=0; i<HeartDes.Length; i++)
		{
			HeartDes[i].SetActive(false);
		}

		EvolveTarget.SetActive(false);
		EvolveTop.SetActive(false);

		for(int i=0; i<EvolveDsc.Length; i++)
		{
			EvolveDsc[i].SetActive(false);
		}
		
		UpgradeTop.SetActive(false);
		UpgradeTarget.SetActive(false);
		for(int i=0; i<UpgradeDsc.Length; i++)
		{
			UpgradeDsc[i].SetActive(false);
		}
		
		UpgradeStuff.SetActive(false);
		UpgradeStuff2.SetActive(false);
		
		GachaNormal.SetActive(false);
		GachaConfirm.SetActive(false);
        
		GachaNormalNew.SetActive(false);
		GachaConfirmNew.SetActive(false);
		
		for(int i=0; i<ShopDes.Length; i++)
		{
			ShopDes[i].SetActive(false);
		}
        
		// Releases any character icon texture left on the three dialogs so it can be unloaded.
		// UnloadUnusedAssets runs once for each dialog that still had a texture and not at all
		// when none did.
		for (int i=0; i<3; i++)
		{
			tk2dSpriteFromTexture fromTexture = DramaLayer[i].transform.Find("Icon/Icon").GetComponent<tk2dSpriteFromTexture>();
			tk2dSpriteFromTexture fromTexture2 = fromTexture;
			if (fromTexture != null && fromTexture2.texture != null)
			{
				fromTexture2.Clear();
				fromTexture2.texture = null;
				Resources.UnloadUnusedAssets(); 
			}
		}
	}
	
	/// <summary>
	/// Shows the connecting message and starts the send using the stored Flag and CallBack. It is
	/// also the retry method handed to ReConnecting.
	/// </summary>
	void ClientSendTutorialFlag()
	{
		AS_ConnectingMsgClass.Show();
		StartCoroutine(SendTutorialFlag(Flag, CallBack));
	}
	
	/// <summary>
	/// Polls the command once per frame until it either times out or has a reply. A timeout hands
	/// the retry to ReConnecting and ends here. A reply that fails to parse shows the connecting
	/// message again and retries the same way. A true result records the stage as cleared, closes
	/// every overlay and runs the callback. A false result only opens a dialog with the server's
	/// prompt, and the callback is not called.
	/// </summary>
	IEnumerator SendTutorialFlag(int flag, Action callback)
	{
		AS_ClientSetTutorialFlag Command = new AS_ClientSetTutorialFlag();
		Command.Execute(flag);

		while (true)
		{
			// Yielding first gives the command at least one frame before the first timeout or
			// reply check.
			yield return null;
			if (Command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientSendTutorialFlag, callback);
				yield break;
			}

			if (Command.CheckReply())
			{
				break;
			}
		}
		AS_ConnectingMsgClass.hide();

		if (Command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSendTutorialFlag, callback);
			yield break;
		}

		if (Command.result)
		{
			// Records the stage in the global data that CheckQuestClear consults. This is how Home
			// and the query methods move on to the next stage.
			AS_GlobalData.Instance.AddClearQuest(flag);

			CloseAllLayer();
			
			if (callback != null)
				callback();
		}
		else
		{
			AS_Log.Log("Fail SendTutorialFlag : " + flag);
			AS_MessageDialogClass.Show(Command.promptMsg, null, null);
		}
	}
	
	/// <summary>
	/// Shows the shared dialog and arrow of the overlay that owns Layer, placed and animated
	/// according to marker children of Layer. Layer must be a direct child of an overlay root,
	/// because the dialog, arrow, text and background are all found by name through Layer's parent.
	/// A null Layer does nothing, and empty text is replaced by a visible placeholder. Next toggles
	/// the dialog's Next object.
	/// </summary>
	public void Drama(GameObject Layer, string st, bool Next = false)
	{
        if (Layer == null)
        {
            return;
        }

		if (String.IsNullOrEmpty(st))
		{
			st = "No Text !!";
		}
		
		Transform DialogTransform = Layer.transform.parent;
		
		// The overlay's shared arrow copies the position and rotation of Layer's own ArrowAnchor
		// marker. Without that marker the arrow is hidden, so each step's prefab decides whether
		// the arrow points at anything.
		Transform ArrowLayer = DialogTransform.Find ("ArrowAnchor");
		Transform ArrowAnchor = null;
		if ((ArrowAnchor = Layer.transform.Find("ArrowAnchor")) != null)
		{
			ArrowLayer.gameObject.SetActive(true);
			ArrowLayer.localPosition = ArrowAnchor.localPosition;
			ArrowLayer.localEulerAngles = ArrowAnchor.localEulerAngles;
		}
		else
		{
			ArrowLayer.gameObject.SetActive(false);
		}

		Transform Drama = DialogTransform.Find ("Drama");
		// Icon is hidden on every call. SetCharIcon turns it back on, so it must run after Drama,
		// as EvolveState step 0 does.
		Drama.Find ("Icon").gameObject.SetActive(false);
		Drama.Find ("Next").gameObject.SetActive(Next);
		
		// Spanish text gets a smaller character size and line spacing, and LimitMultiLine receives
		// 15 instead of the 12 used for every other language.
		AS_Localization current = AS_ProjectSetting.Instance.localization;
		if (current == AS_Localization.SPANISH) 
		{
			Drama.Find ("Text").GetComponent<TextMesh> ().characterSize = 9.5f;
			Drama.Find ("Text").GetComponent<TextMesh> ().lineSpacing = 0.95f;
			
			st = StringCommand.LimitMultiLine(st, 15);
		}
		else 
		{
			st = StringCommand.LimitMultiLine(st, 12);
		}
		
		// Pads the text to at least three lines. A text with exactly three lines gets a fourth
		// empty line and is counted as four. Split counts segments, so a trailing newline adds one
		// to the count.
		int lineCount = st.Split(new char[]{'\n'}).Length;
		for (int i=lineCount; i<3; i++)
		{
			st += "\n";
		}
		
		if (lineCount == 3)
		{
			lineCount ++;
			st += "\n";
		}
		
		// Background height is 230 for up to three lines plus 50 for each line above three. For
		// example, one line is padded to three and gets 230, three lines become four and get 280,
		// and five lines stay five and get 330.
		int textSize = 230 + ((lineCount > 3) ? (lineCount-3)*50 : 0);
		
		Drama.Find ("Text").GetComponent<TextMesh>().text = st;
		// Only the height of the sliced background changes; its width stays as authored.
		tk2dSlicedSprite spriteBG = Drama.Find("TextBG").GetComponent<tk2dSlicedSprite>();
		Vector2 temp = spriteBG.dimensions;
		temp.y = textSize;
		spriteBG.dimensions = temp;
				
		Drama.gameObject.SetActive(true);
		
		// The first marker name found decides placement and entry effect. Drama calls ScaleEffect
		// and DramaN adds no effect. DramaL and DramaR pass MoveEffect a start 1100 units left or
		// right of the marker x, and DramaD passes MoveEffectV a start 500 below the marker y.
		// When none of these markers exists, the dialog keeps its last position.
		Transform TDrama;
		if ((TDrama = Layer.transform.Find ("Drama")) != null) 
		{
			Drama.localPosition = TDrama.localPosition;
			Drama.GetComponent<UIFadeInOut>().ScaleEffect(0.4f, false);
		} 
		else if ((TDrama = Layer.transform.Find ("DramaN")) != null) 
		{
			Drama.localPosition = TDrama.localPosition;
		} 
		else if ((TDrama = Layer.transform.Find ("DramaL")) != null) 
		{
			Drama.localPosition = TDrama.localPosition;
			Drama.GetComponent<UIFadeInOut>().MoveEffect(Drama.localPosition.x - 1100, Drama.localPosition.x, UIFadeInOut.DefSpeed, true);
		} 
		else if ((TDrama = Layer.transform.Find ("DramaR")) != null) 
		{
			Drama.localPosition = TDrama.localPosition;
			Drama.GetComponent<UIFadeInOut>().MoveEffect(Drama.localPosition.x + 1100, Drama.localPosition.x, UIFadeInOut.DefSpeed, true);
		} 
		else if ((TDrama = Layer.transform.Find ("DramaD")) != null) 
		{
			Drama.localPosition = TDrama.localPosition;
			Drama.GetComponent<UIFadeInOut>().MoveEffectV(Drama.localPosition.y - 500, Drama.localPosition.y, UIFadeInOut.DefSpeed, true);
		}
	}
	
	/// <summary>
	/// Fills the dialog icon of Layer's overlay with the first owned character among IDs 1, 5 and
	/// 9, checked in that order. When none of them is owned, the icon is hidden. The texture
	/// arrives later through LoadCharIcon, while the element sprite is set at once from the
	/// character's first element.
	/// </summary>
	public void SetCharIcon(GameObject Layer)
	{
        if (Layer == null)
        {
            return;
        }

		Transform DialogTransform = Layer.transform.parent;
		
		Transform Icons = DialogTransform.Find ("Drama/Icon");
		Icons.gameObject.SetActive(true);
		MeshRenderer Mesh = Icons.Find("Icon").GetComponent<MeshRenderer>();
		// Switches the icon material to the alpha blended mobile particle shader. Shader.Find only
		// finds shaders that are included in the build.
		Mesh.GetComponent<Renderer>().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");
        tk2dSlicedSprite Element = Icons.Find("Element").GetComponent<tk2dSlicedSprite>();
		
		
		Mesh.gameObject.SetActive(true);
		Element.gameObject.SetActive(true);
		
		// toID stays 0 only when none of the three characters is found, and 0 then means there is
		// no icon to load.
		int toID = 0;
		
		if (AS_GlobalData.Instance.FindCharByID(1) != null)
		{
			toID = 1;
		}
		else if (AS_GlobalData.Instance.FindCharByID(5) != null)
		{
			toID = 5;
		}
		else if (AS_GlobalData.Instance.FindCharByID(9) != null)
		{
			toID = 9;
		}
		else
		{
			Icons.gameObject.SetActive(false);
			Mesh.gameObject.SetActive(false);
			Element.gameObject.SetActive(false);
		}
		
		if (toID != 0)
		{
			StartCoroutine(LoadCharIcon (toID, Mesh));
			AS_CharacterDefine cd = AS_CharacterTable.Instance.GetCharDefine(toID);
			Element.SetSprite(AS_Define.ParseElement (cd.element1));
		}
	}
	
	/// <summary>
	/// Waits one frame at a time until the bundle object reports Loaded, then assigns its texture.
	/// The renderer is enabled only when the texture is not null, so a null result leaves the
	/// icon's renderer off.
	/// </summary>
	IEnumerator LoadCharIcon(int id, MeshRenderer mesh)
	{
		AssetsBundleObj icon = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(id, false);
		
		while (!icon.Loaded)
		{
			yield return null;
		}
		
		mesh.material.mainTexture = icon.texture;
		mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
	}
	
    #region Home

	/// <summary>
	/// Picks the first uncleared stage in the order 1000, 1001, 1002, 1003, 1006, 1007 and shows
	/// that stage's home-screen step, with step choosing the sub-step where a stage has one. The
	/// overlays are closed first, even when Skip is set. If 1006 is uncleared but the heart feature
	/// is off, nothing is shown and 1007 is never tried, because the else-if chain has already
	/// matched. Nothing is shown either when all six stages are cleared or when 1007 is gated off
	/// by the drama switch.
	/// </summary>
	public static void Home(int step = 0)
	{
		if (instance != null)
		{
			instance.CloseAllLayer();
		}
		
		if (Skip)
			return;
		
		if (!AS_GlobalData.Instance.CheckQuestClear(1000))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }

			instance.HomeState();
		}
		else if (!AS_GlobalData.Instance.CheckQuestClear(1001))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }

			instance.HomeEvolveState(step);
		}
		else if (!AS_GlobalData.Instance.CheckQuestClear(1002))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }

			instance.HomeUpgradeState(step);
		}
		else if (!AS_GlobalData.Instance.CheckQuestClear (1003)) 					// Gacha
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }
			// HomeGachaState enables no overlay itself, so overlay 1 is switched on here before it
			// runs.
			instance.Tutorial1Layer.SetActive(true);
			instance.HomeGachaState();
		}
		else if (!AS_GlobalData.Instance.CheckQuestClear (1006)) 					// Heart
		{
			if (AS_GlobalData.Instance.charHeartEnabled) {
	            if (instance == null)
	            {
	                CreateUI();
					instance.CloseAllLayer();
	            }
				instance.Tutorial1Layer.SetActive(true);
				instance.HomeHeartState(step);
			}
		}
		else if (!AS_GlobalData.Instance.CheckQuestClear (1007) && AS_GlobalData.Instance.charDramaEnabled) 					// Heart 2
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }

			instance.HomeHeartState2(step);
		}
	}
	
	/// <summary>
	/// First step of stage 1000, with overlays 1 and 3 on; the entry marker lives in overlay 3. The
	/// dialog shows Next, and a click on the marker's BGButton goes to HomeQuestButton. Like the
	/// other steps, it also sends a fixed-name statistics event.
	/// </summary>
	void HomeState()
	{
		TutorialLayerEnable(true, false, true);
		
		HomeEntryQuest.SetActive(true);
		HomeEntryQuest2.SetActive(false);
		
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "5_HachiStarts101");
		Drama(HomeEntryQuest, ST.s (1410101), true);
	}
	
	/// <summary>
	/// Swaps the first entry marker for the second in the same overlay and shows its dialog without
	/// the Next indicator.
	/// </summary>
	void HomeQuestButton()
	{
		HomeEntryQuest.SetActive(false);
		HomeEntryQuest2.SetActive(true);

		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "6_HachiClickRealm102");
		Drama(HomeEntryQuest2, ST.s (1410102), false);
	}
	
	/// <summary>
	/// Step 0 shows the first evolve marker. Step 1 swaps to the second marker and starts
	/// EvolveButtonPos so its click area follows the live menu button. Any other step shows
	/// nothing.
	/// </summary>
	void HomeEvolveState(int step)
	{
		switch(step)
		{
		case 0:
			Tutorial1Layer.SetActive(true);
			HomeEvolve.SetActive(true);
			HomeEvolve2.SetActive(false);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase22");
			Drama(HomeEvolve, ST.s (1410111), false);
			break;
		case 1:
			Tutorial1Layer.SetActive(true);
			HomeEvolve.SetActive(false);
			HomeEvolve2.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase23");
			Drama(HomeEvolve2, ST.s (1410112), false);
			
			StartCoroutine(EvolveButtonPos());
			break;
		}
	}
	
	/// <summary>
	/// Each frame, moves the marker's BGButton onto the world position of the bar button found by
	/// path, keeping the BGButton's own z. If the button is not found in a frame, the BGButton
	/// stays where it is and the search runs again next frame. The loop ends only when HomeEvolve2
	/// itself is deactivated, as CloseAllLayer does; hiding just its overlay root leaves activeSelf
	/// true.
	/// </summary>
	IEnumerator EvolveButtonPos()
	{
		while (HomeEvolve2.activeSelf)
		{
			GameObject go = GameObject.Find("MainButtonBar/SecondButtonBar1/03 BasicButton");
			
			if (go != null)
			{
				Vector3 vec = go.transform.position;
				vec.z = HomeEvolve2.transform.Find("BGButton").position.z;
				HomeEvolve2.transform.Find("BGButton").position = vec;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Same test as Evolve(): true while stage 1001 is uncleared and Skip is off.
	/// </summary>
	public static bool IsEvolve()
	{
		if (Skip)
			return false;
		
		return !AS_GlobalData.Instance.CheckQuestClear(1001);
	}
	
	/// <summary>
	/// Same two-step pattern as HomeEvolveState, using the upgrade markers and UpgradeButtonPos.
	/// </summary>
	void HomeUpgradeState(int step)
	{
		switch(step)
		{
		case 0:
			Tutorial1Layer.SetActive(true);
			HomeUpgrade.SetActive(true);
			HomeUpgrade2.SetActive(false);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase30");
			Drama(HomeUpgrade, ST.s (1410121), false);
			break;
		case 1:
			Tutorial1Layer.SetActive(true);
			HomeUpgrade.SetActive(false);
			HomeUpgrade2.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase31");
			Drama(HomeUpgrade2, ST.s (1410122), false);
			
			StartCoroutine(UpgradeButtonPos());
			break;
		}
	}
	
	/// <summary>
	/// Same tracking as EvolveButtonPos, but for the upgrade marker and the bar's 02 button.
	/// </summary>
	IEnumerator UpgradeButtonPos()
	{
		while (HomeUpgrade2.activeSelf)
		{
			GameObject go = GameObject.Find("MainButtonBar/SecondButtonBar1/02 BasicButton");
			
			if (go != null)
			{
				Vector3 vec = go.transform.position;
				vec.z = HomeUpgrade2.transform.Find("BGButton").position.z;
				HomeUpgrade2.transform.Find("BGButton").position = vec;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Shows the home gacha marker. Overlay 1 must already be active, which Home ensures.
	/// </summary>
	void HomeGachaState()
	{
		HomeGacha.SetActive(true);
		
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "20_GachaTutorial131");
		Drama(HomeGacha, ST.s (1410131), false);
	}
	
	void HomeShopState()
	{
		Tutorial1Layer.SetActive(true);
		HomeShop.SetActive(true);
		
		Drama(HomeShop, "Shop Text", true);
	}
	
    #endregion
    #region Quest

	/// <summary>
	/// Shows the given quest step only while stage 1000 is uncleared. After that, or with Skip set,
	/// the call just closes the overlays.
	/// </summary>
	public static void Quest(int step)
	{
		if (instance != null)
		{
			instance.CloseAllLayer();
		}
		
		if (Skip)
			return;
		
		if (!AS_GlobalData.Instance.CheckQuestClear(1000))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }
            
			instance.QuestState(step);
		}
	}
	
	/// <summary>
	/// Steps 0 to 4 each turn on one marker in overlay 2 with its dialog, then fall through to the
	/// shared tail that shows the menu with overlays 1 and 2 and leaves overlay 3 off. Step 5 and
	/// any unknown step skip the tail. Step 5 hides all overlays, and any other value leaves the
	/// closed state that Quest set.
	/// </summary>
	void QuestState(int step)
	{
		AS_Log.Log("Tutorial quest step : " + step);
		
		switch(step)
		{
		case 0:
			QuestChapter.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "7_BattleSelectChapter103");
			Drama(QuestChapter, ST.s (1410103), true);
			break;
		case 1:
			QuestZone.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "9_SelectZone105");
			Drama(QuestZone, ST.s (1410105), false);
			break;
		case 2:
			QuestStage.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "10_SelectStage106");
			Drama(QuestStage, ST.s (1410106), false);
			break;
		case 3:
			QuestAssist.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "11_SelectAssist107");
			Drama(QuestAssist, ST.s (1410107), false);
			break;
		case 4:
			QuestStart.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "12_StartBattle108");
			Drama(QuestStart, ST.s (1410108), false);
			break;
		case 5:
			TutorialLayerEnable(false, false, false);
			return;
		default:
			return;
		}

		MenuLayer.SetActive(true);
		TutorialLayerEnable(true, true, false);
	}
	
	/// <summary>
	/// The overload without a step is a query: it returns true while stage 1000 is uncleared and
	/// Skip is off.
	/// </summary>
	public static bool Quest()
	{
		if (Skip)
			return false;
		
		return !AS_GlobalData.Instance.CheckQuestClear(1000);
	}
	
	/// <summary>
	/// Handler for the chapter marker's button. It replaces QuestChapter with QuestChapter2 and its
	/// dialog.
	/// </summary>
	void QuestChapterButton()
	{
		QuestChapter.SetActive(false);
		QuestChapter2.SetActive(true);
		
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "8_QuestChapterSelect104");
		Drama(QuestChapter2, ST.s (1410104), false);
	}
	
    #endregion
    #region Evolve

	/// <summary>
	/// Shows the given evolve step only while stage 1001 is uncleared. Otherwise the call just
	/// closes the overlays.
	/// </summary>
	public static void Evolve(int step)
	{
		if (instance != null)
		{
			instance.CloseAllLayer();
		}
		
		if (Skip)
			return;
		
		if (!AS_GlobalData.Instance.CheckQuestClear(1001))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }

			instance.EvolveState(step);
		}
	}
	
	/// <summary>
	/// Step 0 shows the target marker with the evolve top, and SetCharIcon runs after Drama because
	/// Drama hides the icon. Step 1 starts the description chain at EvolveDsc[0]; its button leads
	/// to EvolveButton0, then EvolveButton1, then EvolveButton2. The menu and all three overlays
	/// are enabled again after the switch, so step 0 sets them twice.
	/// </summary>
	void EvolveState(int step)
	{
		switch(step)
		{
		case 0:
			EvolveTop.SetActive(true);
			EvolveTarget.SetActive(true);
			
			MenuLayer.SetActive(true);
			TutorialLayerEnable(true, true, true);
		
			Drama(EvolveTarget, ST.s (1410113), false);
			
			SetCharIcon(EvolveTarget);
			break;
		case 1:
			EvolveDsc[0].SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase25");
			Drama(EvolveDsc[0], ST.s (1410114), true);
			break;
		default:
			return;
		}

		MenuLayer.SetActive(true);
		TutorialLayerEnable(true, true, true);
	}
	
	/// <summary>
	/// Each EvolveButtonN closes everything, restores the menu and evolve top, and shows
	/// description N+1. The chain stops at EvolveDsc[3], which Init wires to no handler.
	/// </summary>
	public void EvolveButton0()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		EvolveTop.SetActive(true);
		
		EvolveDsc[1].SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase26");
		Drama(EvolveDsc[1], ST.s (1410115), true);
	}
	
	public void EvolveButton1()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		EvolveTop.SetActive(true);
		
		EvolveDsc[2].SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase27");
		Drama(EvolveDsc[2], ST.s (1410116), true);
	}
	
	public void EvolveButton2()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		EvolveTop.SetActive(true);
		
		EvolveDsc[3].SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase28");
		Drama(EvolveDsc[3], ST.s (1410117), false);
	}
	
	/// <summary>
	/// Query form of Evolve, identical to IsEvolve.
	/// </summary>
	public static bool Evolve()
	{
		if (Skip)
			return false;
		
		return !AS_GlobalData.Instance.CheckQuestClear(1001);
	}
	
	/// <summary>
	/// Does nothing once stage 1001 is cleared, so calls after a successful send send nothing.
	/// Otherwise it stores the flag and callback in the fields that retries read and starts the
	/// send. The callback runs only after the server reports success.
	/// </summary>
	public void EvolveEnd(Action callback)
	{
		if (!AS_GlobalData.Instance.CheckQuestClear(1001))
		{
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase29");
			Flag = 1001;
			CallBack = callback;
			ClientSendTutorialFlag();
		}
	}
	
    #endregion
    #region Upgrade

	/// <summary>
	/// Shows the given upgrade step only while stage 1002 is uncleared. Otherwise the call just
	/// closes the overlays.
	/// </summary>
	public static void Upgrade(int step)
	{
		if (instance != null)
		{
			instance.CloseAllLayer();
		}
		
		if (Skip)
			return;
		
		if (!AS_GlobalData.Instance.CheckQuestClear(1002))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }
           
			instance.UpgradeState(step);
		}
	}
	
	/// <summary>
	/// Steps 0 and 1 show the target and the first description. Step 2 chooses by the selection
	/// state in global data: with CharUIDSelect at 0 it repeats step 1's prompt, with the first
	/// CharUIDsSelect entry at 0 it shows UpgradeDsc[1], and otherwise it shows UpgradeDsc[2],
	/// whose button leads to UpgradeButton2. Step 3 shows the UpgradeStuff markers of overlays 3
	/// and 1 together, placing the dialog from overlay 3's marker. Unknown steps return before the
	/// shared tail, leaving the closed state.
	/// </summary>
	public void UpgradeState(int step)
	{
		switch(step)
		{
		case 0:
			UpgradeTarget.SetActive(true);
			AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "13_Synthesize123");
			Drama(UpgradeTarget, ST.s (1410123), false);
			break;
		case 1:
			UpgradeDsc[0].SetActive(true);
			AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "14_Synthesize124");
			Drama(UpgradeDsc[0], ST.s (1410124), true);
			break;
		case 2:
			if (AS_GlobalData.Instance.CharUIDSelect == 0)
			{
				UpgradeDsc[0].SetActive(true);
				Drama(UpgradeDsc[0], ST.s (1410124), true);
			}
			else if(AS_GlobalData.Instance.CharUIDsSelect[0] == 0)
			{
				UpgradeDsc[1].SetActive(true);
				Drama(UpgradeDsc[1], ST.s (1410125), false);
			}
			else
			{
				UpgradeDsc[2].SetActive(true);
				AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "16_Synthesize127");
				Drama(UpgradeDsc[2], ST.s (1410127), true);
			}
			break;
		case 3:
			UpgradeStuff.SetActive(true);
			UpgradeStuff2.SetActive(true);
			AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "17_Synthesize126");
			Drama(UpgradeStuff, ST.s (1410126), false);
			break;
		default:
			return;
		}

		UpgradeTop.SetActive(true);
		MenuLayer.SetActive(true);
		TutorialLayerEnable(true, true, true);
	}
	
	/// <summary>
	/// Handler for UpgradeDsc[0]. It shows UpgradeDsc[1], which has no wired button.
	/// </summary>
	public void UpgradeButton0()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		UpgradeTop.SetActive(true);
		
		UpgradeDsc[1].SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "15_Synthesize125");
		Drama(UpgradeDsc[1], ST.s (1410125), false);
	}
	
	/// <summary>
	/// Last wired upgrade step. UpgradeDsc[3] shows without Next and has no click handler.
	/// </summary>
	public void UpgradeButton2()
	{
		CloseAllLayer();
		
		UpgradeTop.SetActive(true);
		MenuLayer.SetActive(true);
		TutorialLayerEnable(true, true, true);
		UpgradeDsc[3].SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "18_SynthesizeStart128");
		Drama(UpgradeDsc[3], ST.s (1410128), false);
	}
	
	public void UpgradeButton1()
	{}
	
	public static bool Upgrade()
	{
		if (Skip)
			return false;
		
		return !AS_GlobalData.Instance.CheckQuestClear(1002);
	}
	
	/// <summary>
	/// Same as EvolveEnd, but for stage 1002.
	/// </summary>
	public void UpgradeEnd(Action callback)
	{
		if (!AS_GlobalData.Instance.CheckQuestClear(1002))
		{
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "19_SynthesizeEnded");
			Flag = 1002;
			CallBack = callback;
			ClientSendTutorialFlag();
		}
	}

    #endregion
    #region Gacha

	/// <summary>
	/// Shows the given gacha step only while stage 1003 is uncleared. Otherwise the call just
	/// closes the overlays.
	/// </summary>
	public static void Gacha(int step)
	{
		if (instance != null)
		{
			instance.CloseAllLayer();
		}

		if (Skip)
			return;

		if (!AS_GlobalData.Instance.CheckQuestClear(1003))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }

			instance.GachaState(step);
		}
	}

	/// <summary>
	/// Only steps 0 and 1 do anything. When newGachaEnabled is set, the New markers replace the
	/// standard ones; the text and statistics event are the same either way. Overlay 3 stays off in
	/// both steps.
	/// </summary>
	public void GachaState(int step)
	{
		if (step == 0)
		{
			TutorialLayerEnable(true, true, false);
			if (AS_GlobalData.Instance.newGachaEnabled)
			{
				GachaNormalNew.SetActive(true);
	    		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "21_GachaTutorial132");
					Drama(GachaNormalNew, ST.s (1410132), false);
			}
			else
			{
				GachaNormal.SetActive(true);
	    		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "21_GachaTutorial132");
					Drama(GachaNormal, ST.s (1410132), false);
			}
		}
		else if (step == 1)
		{
			TutorialLayerEnable(true, true, false);
			if (AS_GlobalData.Instance.newGachaEnabled)
			{
				GachaConfirmNew.SetActive(true);
	    		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "22_GachaTutorial133");
					Drama(GachaConfirmNew, ST.s (1410133), false);
			}
			else
			{
				GachaConfirm.SetActive(true);
	    		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "22_GachaTutorial133");
					Drama(GachaConfirm, ST.s (1410133), false);
			}
		}
	}

	public static bool Gacha()
	{
		if (Skip)
			return false;

		return !AS_GlobalData.Instance.CheckQuestClear(1003);
	}

	/// <summary>
	/// Same as EvolveEnd, but for stage 1003.
	/// </summary>
	public void GachaEnd(Action callback)
	{
		if (!AS_GlobalData.Instance.CheckQuestClear(1003))
		{
			AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "23_GachaTutorialEnd");
			Flag = 1003;
			CallBack = callback;
			ClientSendTutorialFlag();
		}
	}

	/// <summary>
	/// Same test as Gacha().
	/// </summary>
	public static bool IsGacha()
	{
		if (Skip)
			return false;

		return !AS_GlobalData.Instance.CheckQuestClear(1003);
	}

    #endregion
    #region Shop

	public static void Shop(int step)
	{
		if (instance != null)
		{
			instance.CloseAllLayer();
		}

		if (Skip)
			return;
	}
	
	public void ShopState(int step)
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
        TopBar.SetActive(true);
		
		ShopDes[0].SetActive(true);
		Drama(ShopDes[0], ST.s (1410123), true);
	}
	
	/// <summary>
	/// ShopButton0 to ShopButton2 each reset the overlays and advance through ShopDes[1] to
	/// ShopDes[3] with TopBar on. ShopButton3 only closes everything.
	/// </summary>
	public void ShopButton0()
	{
		CloseAllLayer();
		TutorialLayerEnable(true, true, true);
        TopBar.SetActive(true);
		
		ShopDes[1].SetActive(true);
		Drama(ShopDes[1], "Shop text 1", true);
	}
	
	public void ShopButton1()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
        TopBar.SetActive(true);
		
		ShopDes[2].SetActive(true);
		Drama(ShopDes[2], "Shop text 2", true);
	}
	
	public void ShopButton2()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
        TopBar.SetActive(true);
		
		ShopDes[3].SetActive(true);
		Drama(ShopDes[3], "Shop text 3", true);
	}
	
	public void ShopButton3()
	{
		CloseAllLayer();
	}

    #endregion
    #region Heart
	
	/// <summary>
	/// Same two-step pattern as HomeEvolveState. Step 1 starts HeartButtonPos, which tracks the
	/// bar's 04 button.
	/// </summary>
	void HomeHeartState(int step)
	{
		switch(step)
		{
		case 0:
			Tutorial1Layer.SetActive(true);
			HomeHeart.SetActive(true);
			HomeHeart2.SetActive(false);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase32");
			Drama(HomeHeart, ST.s (1410135), false);
			break;
		case 1:
			Tutorial1Layer.SetActive(true);
			HomeHeart.SetActive(false);
			HomeHeart2.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase33");
			Drama(HomeHeart2, ST.s (1410136), false);
			
			StartCoroutine(HeartButtonPos());
			break;
		}
	}
	
	/// <summary>
	/// Same tracking as EvolveButtonPos, but for the heart marker.
	/// </summary>
	IEnumerator HeartButtonPos()
	{
		while (HomeHeart2.activeSelf)
		{
			GameObject go = GameObject.Find("MainButtonBar/SecondButtonBar1/04 BasicButton");
			
			if (go != null){
				Vector3 vec = go.transform.position;
				vec.z = HomeHeart2.transform.Find("BGButton").position.z;
				HomeHeart2.transform.Find("BGButton").position = vec;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Returns false while the heart feature is off, even if stage 1006 is uncleared.
	/// </summary>
	public static bool IsHeart()
	{
		if (Skip || !AS_GlobalData.Instance.charHeartEnabled)
			return false;
		
		return !AS_GlobalData.Instance.CheckQuestClear (1006);
	}
	
	/// <summary>
	/// The feature switch is tested together with Skip, so while the heart feature is off this
	/// entry point only closes the overlays.
	/// </summary>
	public static void Heart(int step)
	{
		if (instance != null)
		{
			instance.CloseAllLayer();
		}
		
		if (Skip || !AS_GlobalData.Instance.charHeartEnabled)
			return;
		
		if (!AS_GlobalData.Instance.CheckQuestClear (1006))
		{
            if (instance == null)
            {
                CreateUI();
				instance.CloseAllLayer();
            }

			instance.HeartState(step);
		}
	}
	
	/// <summary>
	/// Step 0 shows HeartDes[0], whose button leads to HeartButton0. Step 1 hides HeartDes[0] and
	/// HeartDes[1] and shows HeartDes[2]. From there the buttons continue through HeartButton2,
	/// HeartButton3 and HeartButton4 to HeartDes[5]. Any other step closes everything and skips the
	/// shared tail.
	/// </summary>
	void HeartState(int step)
	{
		switch (step)
		{
		case 0:
			HeartDes[0].SetActive(true);
			MenuLayer.SetActive(true);
			TutorialLayerEnable(true, true, true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase34");
			Drama(HeartDes[0], ST.s(1410137), true);
			break;
		case 1:
			HeartDes[0].SetActive(false);
			HeartDes[1].SetActive(false);
			HeartDes[2].SetActive(true);
			Drama(HeartDes[2], ST.s(1410139), true);
			break;
		default:
			CloseAllLayer();
			return;
		}
		
		MenuLayer.SetActive(true);
		TutorialLayerEnable(true, true, true);
	}
	
	/// <summary>
	/// Shows HeartDes[1], which has no wired button. The next marker, HeartDes[2], is shown by
	/// HeartState step 1.
	/// </summary>
	public void HeartButton0()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		
		HeartDes[1].SetActive(true);
		Drama(HeartDes[1], ST.s(1410138), false);
	}
	
	public void HeartButton2()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		
		HeartDes[3].SetActive(true);
		Drama(HeartDes[3], ST.s(1410140), true);
	}
	
	public void HeartButton3()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		
		HeartDes[4].SetActive(true);
		Drama(HeartDes[4], ST.s(1410141), false);
	}
	
	public void HeartButton4()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		MenuLayer.SetActive(true);
		
		HeartDes[5].SetActive(true);
		Drama(HeartDes[5], ST.s(1410142), false);
	}
	
	/// <summary>
	/// Returns without sending while the heart feature is off, so in that case the callback is
	/// never run. Otherwise it behaves like EvolveEnd for stage 1006.
	/// </summary>
	public void HeartEnd(Action callback)
	{
		if (!AS_GlobalData.Instance.charHeartEnabled)
			return;
		
		if (!AS_GlobalData.Instance.CheckQuestClear (1006))
		{
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase35");
			Flag = 1006;
			CallBack = callback;
			ClientSendTutorialFlag();
		}
	}
	
	/// <summary>
	/// Only step 0 exists. It turns on overlays 1 and 3, because Heart2Des[0] lives in overlay 3.
	/// </summary>
	void HomeHeartState2(int step)
	{
		switch (step)
		{
		case 0:
			Tutorial1Layer.SetActive(true);
			Tutorial3Layer.SetActive(true);
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase36");
			Heart2Des[0].SetActive(true);
			Drama(Heart2Des[0], ST.s(1410150), false);
			break;
		}
	}
	
	/// <summary>
	/// CloseAllLayer leaves the Heart2Des markers active, so each Heart2Button handler hides the
	/// previous marker itself before showing the next one.
	/// </summary>
	public void Heart2Button0()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		
		Heart2Des[0].SetActive(false);
		Heart2Des[1].SetActive(true);
		Drama(Heart2Des[1], ST.s(1410151), false);
	}
	
	public void Heart2Button1()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		
		Heart2Des[1].SetActive(false);
		Heart2Des[2].SetActive(true);
		Drama(Heart2Des[2], ST.s(1410152), true);
	}
	
	public void Heart2Button2()
	{
		CloseAllLayer();
		
		TutorialLayerEnable(true, true, true);
		
		Heart2Des[2].SetActive(false);
		Heart2Des[3].SetActive(true);
		Drama(Heart2Des[3], ST.s(1410153), true);
	}
	
	/// <summary>
	/// Final step: sends stage 1007, and on success Heart2EndCallback switches scenes.
	/// </summary>
	public void Heart2Button3()
	{
		Heart2End(Heart2EndCallback);
	}
	
	/// <summary>
	/// Sets firstDownloadPatch and nextScene in the global data, then loads AS_LoadingScene by
	/// name. Application.LoadLevel needs that scene to be listed in the build settings.
	/// </summary>
	public void Heart2EndCallback()
	{
		AS_GlobalData.Instance.firstDownloadPatch = true;
		AS_GlobalData.Instance.nextScene = AS_NextScene.NS_HOME;
		Application.LoadLevel("AS_LoadingScene");
	}
	
	/// <summary>
	/// Same as HeartEnd, but for stage 1007 and gated on the drama switch instead of the heart
	/// switch.
	/// </summary>
	public void Heart2End(Action callback)
	{
		if (!AS_GlobalData.Instance.charDramaEnabled)
			return;
		
		if (!AS_GlobalData.Instance.CheckQuestClear (1007))
		{
		AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase37");
			Flag = 1007;
			CallBack = callback;
			ClientSendTutorialFlag();
		}
	}

    #endregion
	
	/// <summary>
	/// Reports whether a tutorial stage is still open. The final stage depends on the feature
	/// switches: heart and drama both on means 1007, heart on with drama off means 1006, and heart
	/// off means 1003 whatever the drama switch says. For example, with heart off, drama on and
	/// 1003 cleared, the result is false even if 1007 is uncleared.
	/// </summary>
	public static bool IsTutorial()
	{
		if (Skip)
			return false;
		

		if (AS_GlobalData.Instance.charHeartEnabled && AS_GlobalData.Instance.charDramaEnabled)
			return !AS_GlobalData.Instance.CheckQuestClear (1007);
		else if (AS_GlobalData.Instance.charHeartEnabled && !AS_GlobalData.Instance.charDramaEnabled)
			return !AS_GlobalData.Instance.CheckQuestClear (1006);
		else
			return !AS_GlobalData.Instance.CheckQuestClear (1003);
	}
}
