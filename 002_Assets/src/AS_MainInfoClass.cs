/*
 * Drives the home screen. It puts the party leader's full-body art over an element background,
 * then runs a chain of startup popups in a fixed order. CreateUI instantiates the MainInfo and
 * ShortCut layer prefabs once, and the component on the new layer registers itself as instance in
 * Awake. Show starts the art loading and, outside the tutorial, the Schedule coroutine; Hide waits
 * for the shortcut fade before deactivating both layers. Unreceived purchase logs are sent to the
 * server one at a time, and each finished reply starts the search for the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

public class AS_MainInfoClass : MonoBehaviour {
	public static bool UIHomeFlag = false;
	    readonly string FILENAME = "/Data/AS_BannerDefine.json";
		public GameObject MainInfoLayer;
		public  GameObject ShortCutLayer;
		private GameObject DummyBG;
		private GameObject DummyMonster;
		private GameObject DummyShadow;
		private GameObject Floor;
		/// <summary>
		/// Background texture names indexed by element ID 0-5; indexes 0 and 4 name the same
		/// texture. LoadBG clamps the ID into this range before indexing.
		/// </summary>
		private string[] ele=new string[]{"Gamebg_ele-light","Gamebg_ele-fire","Gamebg_ele-water","Gamebg_ele-wood","Gamebg_ele-light","Gamebg_ele-dark"};
		/// <summary>
		/// Particle prefab names, using the same element index as ele.
		/// </summary>
		private string[] BGEff=new string[]{"BG_Particle_light","BG_Particle_fire","BG_Particle_water","BG_Particle_Wood","BG_Particle_light","BG_Particle_Dark"};
		
		
		/// <summary>
		/// Set by Hide and cleared when HideEffect finishes or Show runs, so repeated Hide calls
		/// during the fade start only one HideEffect.
		/// </summary>
		bool WaitFadeOut = false;
		int CurChar=-1;
		int CurBG=-1;
		int MonsterID;
		
		GameObject BGEffect;
		int curBGEffID=-1;

		/// <summary>
		/// Floor height captured in Awake. LoadBGnChar resets the floor to it before each
		/// placement, so the 200-unit drop for 1024-high art does not build up across loads.
		/// </summary>
		private float orgHight = 0.0f;

		public static AS_MainInfoClass instance;
		private AS_PurchaseLog  lastPurchaseLog;

	void Awake()
	{
		instance = this;	
		
		// The MainInfoLayer prefab must contain these child paths.
		DummyBG = MainInfoLayer.transform.Find("PlaceBG/CharBG").gameObject;
		DummyMonster = MainInfoLayer.transform.Find("CharFull").gameObject;
		DummyShadow = MainInfoLayer.transform.Find("CharFullShadow").gameObject;
		Floor = MainInfoLayer.transform.Find("PlaceBG").gameObject;
		orgHight = Floor.transform.position.y;
	}
	
	void OnDestroy()
	{
		instance = null;	
	}
	
	void LinkObj()
	{
	}

	void Start()
	{
		// UIHomeFlag decides whether both layers start visible.
		MainInfoLayer.SetActive( UIHomeFlag );
		if( ShortCutLayer != null)
			ShortCutLayer.SetActive( UIHomeFlag );	

		AS_Log.Log("*** MainInfo: set home: " + UIHomeFlag );
	}
	
	static public void CreateUI()
	{
		// Only one set of layers is built; a call while instance exists does nothing.
		if( instance == null )
		{
			// load banner res
			AS_BannerClass.CreateUI();
			
			GameObject prefab = Resources.Load("UIPrefabs/MainInfoLayer", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			go.SetActive( false );
			
			prefab = Resources.Load("UIPrefabs/ShortCutLayer", typeof(GameObject)) as GameObject;
			go = Instantiate(prefab) as GameObject;
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			go.SetActive( false );
			
			// instance is the component that the new MainInfoLayer registered in Awake, and it
			// takes the shortcut layer created here.
			instance.ShortCutLayer = go;
			
			instance.LinkObj();
		}
	}
	
	static public void DestroyUI()
	{
		AS_BannerClass.DestroyUI();
		
		if( instance != null )
		{
			// Both layers are destroyed and instance is cleared at once, so a later CreateUI
			// builds a fresh pair.
			Destroy( instance.MainInfoLayer );
			Destroy( instance.ShortCutLayer );
			instance = null;
		}
	}
	
	
	public void Show()
	{
		WaitFadeOut = false;
		MainInfoLayer.SetActive(true);
		ShortCutLayer.SetActive(true);
		ShortCutLayer.GetComponent<AS_ShortCutClass>().Show();
		
		// A party index past the end of the list, e.g. 5 with 3 parties, falls back to party 0.
		if( AS_GlobalData.Instance.curParty >= AS_GlobalData.Instance.partyData.Count )
		{
			AS_GlobalData.Instance.curParty = 0;
		}
		AS_PartyData p = AS_GlobalData.Instance.partyData[AS_GlobalData.Instance.curParty];
		AS_CharData data=AS_GlobalData.Instance.FindCharByUID(p.charUID[p.charLeader]);
		if( data != null )
		{	
			AS_CharacterDefine define = AS_CharacterTable.Instance.GetCharDefine(data.ID);
			if( MonsterID==0 || MonsterID != data.ID )
			{
				LoadBG((int)define.element1);
				StartCoroutine(LoadBGnChar(data.ID));
			}
		}
		else
		{
			// With no leader found, element background 4 is shown and LoadBGnChar(0) hides the
			// figure and its shadow.
			LoadBG(4);
			StartCoroutine(LoadBGnChar(0));
		}	
		
		if( !AS_TutorialClass.IsTutorial() )
		{
			StartCoroutine(Schedule());
		}
	}
	
	/// <summary>
	/// Each popup waits until the previous one's instance becomes null before the next is checked.
	/// They therefore appear one after another: friend points, login bonus, welcome-back bonus,
	/// then the notice. After that the banner returns, and pending purchases and character lock
	/// changes are sent.
	/// </summary>
	IEnumerator Schedule()
	{
		yield return new WaitForSeconds(0.25f);
				
		if(  AS_GlobalData.Instance.friendPointAdd > 0 )
		{
			AS_PresentDialogClass.SetMsg( ST.sys(531) );
			AS_Gift gift = new AS_Gift();
			gift.friendPoint = AS_GlobalData.Instance.friendPointAdd;
			AS_PresentDialogClass.ShowFdPoint( gift );
			do
			{
				yield return null;
			} while( AS_PresentDialogClass.instance != null );
			// Cleared only after the dialog closes, so the gained points are shown once.
			AS_GlobalData.Instance.friendPointAdd = 0;
		}
		

		if(  AS_LoginGiftTable.Instance.loginGift.totalDay > 0 && 
				AS_GlobalData.Instance.monthLoginCount != AS_GlobalData.Instance.newMonthLoginCount  )
		{
			AS_LoginBonusClass.CreateUI();
			AS_LoginBonusClass.instance.Show();
		}	

		while( AS_LoginBonusClass.instance != null )
		{
			yield return null;		
		}

		if( AS_GlobalData.Instance.welcomeBackDayCount != AS_GlobalData.Instance.welcomeBackDayCountNew )
		{
			AS_WelcomeBackBonusClass.CreateUI();
			AS_WelcomeBackBonusClass.instance.Show();
		}	
		
		while( AS_WelcomeBackBonusClass.instance != null )
		{
			yield return null;		
		}
		
		if(  AS_GlobalData.Instance.VIPEnabled )
		{
		}
		
		
		
		// show Notice
		if( AS_GlobalData.Instance.noticeFlag == false)
		{
			// Set before showing, so later Show calls do not reopen the notice.
			AS_GlobalData.Instance.noticeFlag = true;
			
			AS_NoticeMainClass.CreateUI();
			AS_NoticeMainClass.instance.Show();
		}
		
		while( AS_NoticeMainClass.instance != null )
		{
			yield return null;		
		}
		
		
		// resume banner
		if( AS_BannerClass.instance != null )
		{
			AS_BannerClass.instance.Show();
		}

		// check unreceived purchase
		if ( !AS_GlobalData.Instance.purchaseLogChecked  )
		{
			// Flag set first so later Show calls start no second pass; the pass continues through
			// the reply chain in SendClientAddMagicStone.
			AS_GlobalData.Instance.purchaseLogChecked = true;
			CheckUnreceivedPurchase();
		}
		
		// check lock/unlock dirty, retry setCharFav
		if( AS_GlobalData.Instance.charLockDirty.Count > 0 || 
			AS_GlobalData.Instance.charUnlockDirty.Count > 0 )
		{
			AS_CharLockUploadClass.UpdateLoad();
		}
	}
	
	public void Hide()
	{
		if (WaitFadeOut) return;
		WaitFadeOut = true;
		ShortCutLayer.GetComponent<AS_ShortCutClass>().Hide();
		
		if( AS_BannerClass.instance != null )
		{
			AS_BannerClass.instance.Hide();
		}
		
		StartCoroutine( HideEffect() );
	}
	/// <summary>
	/// Polls each frame until the shortcut layer reports its effect done. It then hides both
	/// layers, tells the main button bar the hide finished, and destroys the background particles.
	/// </summary>
	IEnumerator HideEffect()
	{
		AS_ShortCutClass shct = ShortCutLayer.GetComponent<AS_ShortCutClass>();
		while ( ! shct.IsEffectEnd()  ) 
		{
			yield return null;
		}
		WaitFadeOut = false;
		MainInfoLayer.SetActive(false);
		ShortCutLayer.SetActive(false);
		AS_MainButtonBarClass.instance.HideComplete();
		if( BGEffect != null )
			Destroy(BGEffect);
		BGEffect=null;
		
	}
	
	void LoadBG(int BGID)
	{
		// IDs outside 0-5 fall back to 0; e.g. 7 loads ele[0] and BGEff[0].
		if( BGID < 0 || BGID > 5 )
			BGID=0;
		CurBG = BGID;
		DummyBG.SetActive(true);;
		MeshRenderer mesh=DummyBG.GetComponent<MeshRenderer>();
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		mesh.material.mainTexture = Resources.Load("CharBG/"+ele[BGID] ,typeof(Texture)) as Texture;
		// A missing texture for the element falls back to the index-0 texture.
		if (mesh.material.mainTexture == null) {
			mesh.material.mainTexture = Resources.Load("CharBG/"+ele[0] ,typeof(Texture)) as Texture;
		}
		mesh.GetComponent<Renderer>().enabled =true;
		
		//Load BG Effect
		curBGEffID=BGID;
		
		if( BGEffect != null )
			BGEffect.SetActive(false);
		
		// The effect is parented under DummyBG so it moves with the background; HideEffect
		// destroys the current one.
		GameObject go=Resources.Load("Prefabs/"+BGEff[BGID]  ,typeof(GameObject)) as GameObject;
		BGEffect = Instantiate(go) as GameObject;
		BGEffect.name = BGEff[BGID];
		BGEffect.transform.parent = DummyBG.transform;
		BGEffect.transform.localPosition = go.transform.localPosition;
	}
	
	/// <summary>
	/// Loads the full-body texture through the sibling loader component, polling Loaded each frame.
	/// Renderers stay off until a texture arrives, so no blank quad shows. ID 0 only hides the
	/// figure and shadow.
	/// </summary>
	IEnumerator LoadBGnChar(int ID)
	{		
		if (ID!=0)
		{
			CurChar=ID;
			DummyMonster.SetActive(true);
			MeshRenderer MeshMonster=DummyMonster.transform.Find("CharFull").GetComponent<MeshRenderer>();
			MeshMonster.material.mainTexture=null;
			MeshMonster.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
			MeshMonster.GetComponent<Renderer>().enabled = false;
			
			DummyShadow.SetActive(true);
			MeshRenderer MeshShadow=DummyShadow.transform.Find("CharFullShadow").GetComponent<MeshRenderer>();
			MeshShadow.material.mainTexture=null;
			MeshShadow.GetComponent<Renderer>().material.shader = Shader.Find("Unlit2DShadow");
			MeshShadow.GetComponent<Renderer>().enabled= false;
			
			
			TextureLoaderClass Loader = gameObject.GetComponent<TextureLoaderClass>();
			
			Loader.CharFull(ID);
			
			while(!Loader.Loaded)
			{
				yield return null ;
			}
			Texture t=Loader.texture;
			
			// Figure and shadow share one texture; the shadow's look comes from its shader.
			MeshMonster.material.mainTexture = MeshShadow.material.mainTexture = t;
			Loader.Reset();
			
			if (MeshMonster.material.mainTexture != null)
			{
				MeshMonster.GetComponent<Renderer>().enabled = true;
				MeshShadow.GetComponent<Renderer>().enabled = true;
				// Quads are scaled to the texture's pixel size and raised by half its height, so
				// the image's bottom edge sits at the local origin; e.g. a 512-high texture sits
				// at y=256 with height scale 512.
				MeshMonster.transform.localPosition = new Vector3(0 ,MeshMonster.material.mainTexture.height*0.5f ,0);
				MeshShadow.transform.localPosition = new Vector3(0 ,MeshMonster.material.mainTexture.height*0.5f ,0);
				MeshMonster.transform.localScale =new Vector3(MeshMonster.material.mainTexture.width ,MeshMonster.material.mainTexture.height ,1);
				MeshShadow.transform.localScale =new Vector3(MeshMonster.material.mainTexture.width ,MeshMonster.material.mainTexture.height ,1);

				Floor.transform.position = new Vector3( Floor.transform.position.x, orgHight, Floor.transform.position.z );
				float PosY = Floor.transform.position.y;
				float PosShadowY = PosY;

				
				// PosY and PosShadowY are used only when the position table has no entry. For
				// 512-high art with the floor at y=100, PosY=-480 and the shadow gets -430. For
				// 1024-high art, the shadow is hidden, the floor drops 200, the figure is scaled
				// 1.7, and PosY is -510.
				if(MeshMonster.material.mainTexture.height==1024)
				{
					DummyShadow.SetActive(false);
					Floor.transform.position= new Vector3(	Floor.transform.position.x ,PosY-200,Floor.transform.position.z );
					DummyMonster.transform.localScale= new Vector3(1.7f ,1.7f ,1);
					PosY = -510;
					PosShadowY = PosY+90;
					MeshMonster.transform.localPosition = new Vector3(0 ,0 ,0);
					
				}else if(MeshMonster.material.mainTexture.height==512)
				{
					PosY = PosY-580;
					PosShadowY = PosY+50;
				}else{
					PosY = PosY-540;
					PosShadowY = PosY+20;
				}
				
				//setPos
				AS_CharPosDefine define;
				// The position table is keyed by the ID returned from ResolveCharFullPicAlias, not
				// the raw character ID.
				int picID = AS_CharacterTable.Instance.ResolveCharFullPicAlias(ID);
				if ((AS_CharacterFullPosTable.Instance.PosMTable).TryGetValue(picID, out define)){
					DummyMonster.transform.localPosition = new Vector3( define.Pos.x, define.Pos.y ,DummyMonster.transform.localPosition.z);
					DummyShadow.transform.localPosition =  new Vector3( define.PosShd.x, define.PosShd.y  ,DummyShadow.transform.localPosition.z);
					
					if(AS_CharacterFullPosTable.Instance.version > 0)
					{
						// An all-zero PosBG counts as unset and leaves the floor where it is;
						// PosBG is read only when the table version is above 0.
						if((define.PosBG.x != 0 || define.PosBG.y != 0 || define.PosBG.z != 0) ) 
						{
							Floor.transform.localPosition = new Vector3( define.PosBG.x,define.PosBG.y, Floor.transform.localPosition.z );
						}
					}
					
					DummyMonster.transform.localScale = define.Scale;
					// A zero x or y shadow scale counts as unset and keeps the earlier shadow
					// scale.
					if(define.ScaleShd.x != 0 && define.ScaleShd.y != 0 ) 
						DummyShadow.transform.localScale = define.ScaleShd;
				}else{
					DummyMonster.transform.localPosition = new Vector3( 0 ,PosY ,DummyMonster.transform.localPosition.z);
					DummyShadow.transform.localPosition =  new Vector3( 0 ,PosShadowY ,DummyShadow.transform.localPosition.z);
				}
				
				UIEffectColor uic = MeshMonster.GetComponent<UIEffectColor>();
				// Fades the figure in from alpha 0 to 1 over 0.3 seconds.
				uic.ColorStart.a=0;
				uic.ColorEnd.a=1;
				uic.LifeTime=0.3f;
				uic.ReStart();
				
			}
			else 
			{
				DummyMonster.SetActive(false);
				DummyShadow.SetActive(false);
			}
		} 
		else
		{
			DummyMonster.SetActive(false);
			DummyShadow.SetActive(false);
		}		
	}
	
	/// <summary>
	/// Scans in list order for the first log with received == 0 and a non-empty receipt, and sends
	/// only that one. Empty receipts are logged and passed over. The next pending log is found when
	/// SendClientAddMagicStone finishes and calls back here.
	/// </summary>
	public void CheckUnreceivedPurchase( )
	{
		for( int i=0 ; i<AS_GlobalData.Instance.purchaseLogList.Count ; i++ )
		{
			if( AS_GlobalData.Instance.purchaseLogList[i].received == 0 )
			{
				if( AS_GlobalData.Instance.purchaseLogList[i].receipt == string.Empty )
				{
					AS_Log.Warning("[" + i + "] receipt is empty, skip");
				}
				else
				{
					lastPurchaseLog = AS_GlobalData.Instance.purchaseLogList[i];
					ClientAMS();
					return;
				}
			}
		}
	}
	
    /// <summary>
    /// Shows the connecting message and takes a new sequence number before sending. RedoClientAMS
    /// skips both and serves as the retry callback handed to ReConnecting.
    /// </summary>
    public void ClientAMS()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		
		StartCoroutine( SendClientAddMagicStone( lastPurchaseLog ) );
	}
	
	public  void RedoClientAMS()
	{
		StartCoroutine( SendClientAddMagicStone( lastPurchaseLog ) );
	}
	
	/// <summary>
	/// Polls the command every frame until a reply arrives. A timeout or an unparsable reply hands
	/// RedoClientAMS to the reconnect prompt and ends this run.
	/// </summary>
	IEnumerator SendClientAddMagicStone(AS_PurchaseLog purchaseLog)
	{
		AS_ClientAddMagicStone command = new AS_ClientAddMagicStone();
		command.receipt = purchaseLog.receipt;

		command.Execute();

		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting( this.RedoClientAMS );
				yield break;
			}
		} while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError()) {
			AS_Log.Error ("Parse Reply Fail");
			AS_ConnectingMsgClass.Show ();
			AS_ConnectingMsgClass.ReConnecting( this.RedoClientAMS );
			yield break;
		}

		// Both outcomes set received to 1 so the log is not sent again; a failed result also sets
		// error to 1 and shows system message 6.
		if( command.result) {
			AS_GlobalData.Instance.isDirty = true;
			purchaseLog.received = 1;
		} else {
			AS_Log.Error("AS_ClientAddMagicStone Fail");
			AS_MessageDialogClass.Show(ST.sys(6),null,null,true);
			purchaseLog.received = 1;
			purchaseLog.error = 1;
		}

		// Continues the chain to the next pending log.
		if(  AS_GlobalData.Instance.TotalUnreceivedPurchase() > 0 )
		{
			CheckUnreceivedPurchase();
		}		
	}

	public void voiceButtonClick()
	{
		AS_PartyData p = AS_GlobalData.Instance.partyData[AS_GlobalData.Instance.curParty];
		AS_CharData data=AS_GlobalData.Instance.FindCharByUID(p.charUID[p.charLeader]);
		if (data != null)
		{
			AS_CharacterDefine define = AS_CharacterTable.Instance.GetCharDefine(data.ID);
			// Needs at least one Appear clip, at least one Win clip, and character voice enabled.
			if (define.Voice.Appear.Count > 0 && define.Voice.Win.Count > 0 && AS_GlobalData.Instance.CharVoiceEnabled)
			{
				// Integer Random.Range excludes its upper bound, so Range(0,2) picks Appear or Win
				// with equal odds, and Range(0, Count) always gives a valid index.
				if (Random.Range(0, 2) == 0)
					GetComponent<AS_VoicePlayer>().Play(define.Voice.Appear[Random.Range(0, define.Voice.Appear.Count)], false, false);
				else
					GetComponent<AS_VoicePlayer>().Play(define.Voice.Win[Random.Range(0, define.Voice.Win.Count)], false, false);
			}
		}
	}
}
