/*
 * Runs the point event result panel: Awake finds its child nodes under ResultLayer and loads the
 * digit sound, and Start picks the audio source and loads the localized text sprites. Show resets
 * the counters and starts a scale-in, and ShowEff then plays the whole sequence. It counts up the
 * gained points, any overkill bonus and the total starting from the pre-event total, then walks
 * the gift list to show the next reward and a present dialog for each newly reached one. The
 * Complete flag is shared by ShowEff, UpdateNumber and BGButton, so one BGButton call skips the
 * counting and a later one closes the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ポイントイベントの結果画面を表示する
/// </summary>
public class AS_PointEventResultClass : MonoBehaviour
{
	#region Member

	/// <summary>
	/// Must be set before Awake runs, because every child lookup in Awake starts from this object.
	/// </summary>
	public	GameObject			ResultLayer;
	
	/// <summary>
	/// Public, but Awake overwrites it with the component found on ResultLayer.
	/// </summary>
	public	UIFadeInOut			ResultFade;

	public	GameObject			TitleLayer;

	private	GameObject			TextGet;
	private	GameObject			TextOverKill;
	private	GameObject			TextTotal;
	private	GameObject			TextNext;
	
	private	tk2dTextMesh		Get;
	private	tk2dTextMesh		OverKill;
	private	tk2dTextMesh		Total;
	private	tk2dTextMesh		Next;

	private	MeshRenderer		MeshIcon;
	private	MeshRenderer		MeshNPC;
	
	private	AudioSource			audio;
	private	AudioClip			audioResDigit;

	/// <summary>
	/// Time gathered since the last digit sound; PlayeSE resets it to zero each time a sound plays.
	/// </summary>
	private	float				digitSoundTime;
	private	const float			DIGIT_SOUND_LENGTH		= 0.05f;

	/// <summary>
	/// Set when ShowEff finishes or when BGButton is pressed early; UpdateNumber checks it each
	/// frame and jumps to its final value.
	/// </summary>
	private	bool				Complete;
	
	/// <summary>
	/// Kept as a field so OnDestroy can dispose a request that is still running.
	/// </summary>
	private	WWW					wwwNPC;
	
	private	tk2dSpriteCollectionData CollectionData;
	
	#endregion

	#region Singleton
	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI; CreateUI checks it so a second panel is
	/// not built.
	/// </summary>
	public static AS_PointEventResultClass instance;
	#endregion
	
	
	void Awake()
	{
		instance		= this;

		// Find returns null for a missing child, so the .gameObject access throws if the prefab
		// layout changes.
		TitleLayer		= ResultLayer.transform.Find("Title").gameObject;
		ResultFade		= ResultLayer.GetComponent<UIFadeInOut>();
	
		TextGet			= ResultLayer.transform.Find("TextGet").gameObject;
		TextOverKill	= ResultLayer.transform.Find("TextOverKill").gameObject;
		TextTotal		= ResultLayer.transform.Find("TextTotal").gameObject;
		TextNext		= ResultLayer.transform.Find("TextNext").gameObject;
		
		Get				= ResultLayer.transform.Find("Get").GetComponent<tk2dTextMesh>();
		OverKill		= ResultLayer.transform.Find("OverKill").GetComponent<tk2dTextMesh>();
		Total			= ResultLayer.transform.Find("Total").GetComponent<tk2dTextMesh>();
		Next			= ResultLayer.transform.Find("Next").GetComponent<tk2dTextMesh>();

		MeshIcon		= ResultLayer.transform.Find("Icon/Char/Icon").GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader	= Shader.Find("Unlit Texture Alpha Blended");
		MeshNPC			= ResultLayer.transform.Find("NPC").GetComponent<MeshRenderer>();
		MeshNPC.GetComponent<Renderer>().material.shader	= Shader.Find("Unlit Texture Alpha Blended");

		AS_AssetsBundleSoundClass sound		= gameObject.GetComponent<AS_AssetsBundleSoundClass>();
		if( sound == null )
			sound			= gameObject.AddComponent<AS_AssetsBundleSoundClass>();
		
		sound.Reset();
		sound.Load( "se_Count_digit" );
		audioResDigit		= sound.voiceClip;
	}

	void Start()
	{
		// Digit sounds play through the main camera's source at the BGM volume.
		audio				= GameObject.Find("Main Camera").GetComponent<AudioSource>();
		audio.volume		= AS_GlobalData.Instance.bgmVolume;
	
		StartCoroutine( LoadCollectionData() );
	}
	
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader	= AS_AssetsBundleCollectionDataClass.Load( ResultLayer, AS_Define.GetLocalizationPath() + "/UI/PointEventTextSpriteCollection", false );
		// Polls once per frame until the bundle loader reports it has finished.
		while( !loader.Loaded )
			yield return null;
		
		CollectionData		= loader.Data;
		loader.Reset();
		
		// If the collection failed to load, the text sprites keep what the prefab holds.
		if( CollectionData != null )
		{
			AS_EditorSetSprite.SetSprite( ResultLayer, "TextGet/Text1"	, CollectionData, "text_result_get"		);
			AS_EditorSetSprite.SetSprite( ResultLayer, "TextGet/Text2"	, CollectionData, "text_eventpoint"		);
			AS_EditorSetSprite.SetSprite( ResultLayer, "TextTotal/Text1", CollectionData, "text_result_total"	);
			AS_EditorSetSprite.SetSprite( ResultLayer, "TextTotal/Text2", CollectionData, "text_eventpoint"		);
			AS_EditorSetSprite.SetSprite( ResultLayer, "TextNext/Text"	, CollectionData, "text_nextreward"		);
		}
	}

	void OnDestroy()
	{
		instance	= null;
		
		if( wwwNPC != null )
		{
			wwwNPC.Dispose();
		}

		AS_AssetsBundleLoaderClass loader	= gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
		if( loader != null )
		{
			loader.Reset();
		}
	}

	/// <summary>
	/// Does nothing while an instance exists; the clone goes under the middle-center anchor, keeps
	/// the prefab's local position and is left inactive until Show activates ResultLayer.
	/// </summary>
	static public void CreateUI()
	{
		if( instance == null )
		{
			GameObject prefab		= Resources.Load( "UIPrefabs/PointEventResult", typeof( GameObject ) ) as GameObject;
			GameObject obj			= GameObject.Instantiate( prefab ) as GameObject;
			obj.transform.parent	= GameObject.Find( "tk2dCamera/Anchor (MiddleCenter)" ).transform;
			obj.transform.localPosition	= prefab.transform.localPosition;
			obj.SetActive( false );
		}
	}
	
	static public void DestroyUI()
	{
		if( instance != null )
		{
			// Destroys ResultLayer, which need not be the GameObject that holds this component.
			Destroy( instance.ResultLayer );
			instance = null;
		}
	}

	/// <summary>
	/// Every counter starts at "0" so that nothing stale shows during the scale-in.
	/// </summary>
	public void Show()
	{
		ResultLayer.SetActive( true );
		
		Get.text		= "0";
		OverKill.text	= "0";
		Total.text		= "0";
		Next.text		= "0";
		
		ResultFade.ScaleEffect( 0.2f, 1.1f, 4.0f, true );
		
		StartCoroutine( ShowEff() );
	}
	
	private IEnumerator ShowEff()
	{
		while( !ResultFade.IsScaleEnd() )
		{
			yield return null;
		}

		StartCoroutine( LoadNpc() );

		yield return new WaitForSeconds( 0.5f );

		int	gPt			= AS_GlobalData.Instance.PointEventGet;
		int okPt		= AS_GlobalData.Instance.PointEventOverKill;
		int ttPt		= AS_GlobalData.Instance.PointEventPoint;
		// Derives the total held before this event result, floored at 0; for example total 1200,
		// get 300 and overkill 100 give 800.
		int ottPt		= ( ttPt - gPt - okPt );
		if( ottPt <= 0 )
			ottPt			= 0;
		
		TextGet.gameObject.SetActive(true);
		Get.gameObject.SetActive(true);
		yield return StartCoroutine( UpdateNumber( Get, 0, gPt, string.Empty ) );
		
		// The overkill row appears only when a bonus exists, and its number follows 1.5 s after
		// its label.
		if( okPt > 0 )
		{
			TextOverKill.SetActive(true);
		
			yield return new WaitForSeconds( 1.5f );
		
			OverKill.gameObject.SetActive(true);
			yield return StartCoroutine( UpdateNumber( OverKill, 0, okPt, "+" ) );
		}
		
		TextTotal.gameObject.SetActive(true);
		Total.gameObject.SetActive(true);
		// Counts the total up from the earlier total, for example from 800 to 1200.
		yield return StartCoroutine( UpdateNumber( Total, ottPt, ttPt, string.Empty ) );
		
		TextNext.gameObject.SetActive(true);
		Next.gameObject.SetActive(true);
		ResultLayer.transform.Find("BGIcon").gameObject.SetActive(true);
		
		int nPt			= 0;
		// Gifts already reached before this result (condition at or below the earlier total) are
		// skipped. For conditions 1000 and 1500 with totals 800 then 1200, gift 0 counts Next from
		// 200 to 0 and opens its dialog, then gift 1 counts from 500 to 300 and the loop stops.
		for( int ii = 0 ; ii < AS_PointEventTableClass.instance.GiftList.Count ; ++ii )
		{
			nPt	= AS_PointEventTableClass.instance.GiftList[ii].Condition;
		
			if( ttPt < nPt )
			{
				// 現在ポイント到達で次へ
				LoadReward( ii );
				yield return StartCoroutine( UpdateNumber( Next, nPt - ottPt, nPt - ttPt, string.Empty ) );
				break;
			}
			else
			if( ottPt < nPt )
			{
				// オブジェクトに表示させるため、1アニメーションを挟む
				LoadReward( ii );
				yield return StartCoroutine( UpdateNumber( Next, nPt - ottPt, 0, string.Empty ) );
				
				AS_PresentDialogClass.Show( AS_PointEventTableClass.instance.GiftList[ii].Gift );
				AS_PresentDialogClass.SetMsg( ST.sys( 819 ) );
				AS_PresentDialogClass.SetPos( new Vector3( 0, 0, -580 ) );
				
				// Waits until the present dialog is closed before the next gift is handled.
				while( AS_PresentDialogClass.instance != null )
					yield return null;
				
				// Moves the baseline up so the next gift's countdown starts from this gift's
				// condition.
				ottPt	= nPt;
			}
		}
		
		if( AS_PointEventTableClass.instance.GiftList.Count > 0 )
		{
			// The completion text shows only when the total is strictly above the last gift's
			// condition.
			if( AS_PointEventTableClass.instance.GiftList[ AS_PointEventTableClass.instance.GiftList.Count - 1 ].Condition < ttPt )
			{
				// 全報酬到達
				Next.text		= "-";
			
				ResultLayer.transform.Find("Icon").gameObject.SetActive(false);
				ResultLayer.transform.Find("Count").gameObject.SetActive(false);
				ResultLayer.transform.Find("Name").gameObject.SetActive(false);
				ResultLayer.transform.Find("Complete").GetComponent<TextMesh>().text	= StringCommand.LimitMultiLine( ST.sys( 815 ), 12 );
				ResultLayer.transform.Find("Complete").gameObject.SetActive(true);
			}
		}
			
		Complete		= true;
	}
	
	/// <summary>
	/// Time grows by 1.2 × deltaTime, so a full count takes about 0.83 s; the Lerp value is
	/// truncated to int, and the last line always writes the exact target.
	/// </summary>
	private	IEnumerator UpdateNumber( tk2dTextMesh tm, float from, float to, string str )
	{
		float time		= 0;

		while( time < 1.0f )
		{
			tm.text	= str + (int)Mathf.Lerp( from, to, time );

			time	+= Time.deltaTime * 1.2f;
			
			PlayeSE();
			
			// Checked after the first frame is drawn, so a skip still shows one interpolated value
			// before the final one.
			if( Complete )
				break;
			
			yield return null;
		}

		tm.text			= str + to;
	}
	
	/// <summary>
	/// Plays the digit clip at most once per 0.05 s of gathered frame time, however high the frame
	/// rate.
	/// </summary>
	private void PlayeSE()
	{
		digitSoundTime	+= Time.deltaTime;
		if( digitSoundTime >= DIGIT_SOUND_LENGTH )
		{
			digitSoundTime	= 0;
			if( audioResDigit != null )
				audio.PlayOneShot( audioResDigit );
		}
	}

	/// <summary>
	/// The first call during the sequence only sets Complete, which ends the current count; waits
	/// and dialogs in ShowEff still run. A call after Complete hides and destroys the panel.
	/// </summary>
	public void BGButton()
	{
		if( Complete )
		{
			instance.ResultLayer.SetActive( false );
			DestroyUI();
		}
		else
		{
			Complete	= true;
		}
	}
	
	/// <summary>
	/// Hides the icon, card and item variants, then shows the one that fits the gift type. Name is
	/// hidden when its text is empty and Count when num is 0, so gold and friend points carry their
	/// amount in the name.
	/// </summary>
	private	void LoadReward( int index )
	{
		int			num			= 0;
		
		AS_LoginGiftInfo info	= AS_PointEventTableClass.instance.GiftList[index].Gift;
		ResultLayer.transform.Find("Icon/Icon").gameObject.SetActive(false);
		ResultLayer.transform.Find("Icon/Char" ).gameObject.SetActive(false);
		ResultLayer.transform.Find("Icon/Item" ).gameObject.SetActive(false);
		
		GameObject obj			= ResultLayer.transform.Find("Icon/Icon").gameObject;
		string   str			= string.Empty;
		
		switch( info.type )
		{
		case AS_LoginGiftType.NONE		:
			obj					= null;
			AS_Log.Error( "error load event reward : " + index );
			break;
		case AS_LoginGiftType.GOLD		:
			obj.GetComponent<tk2dSprite>().SetSprite( "Coin_big" );
			str					= info.number + " G";
			break;
		case AS_LoginGiftType.FRIENDPOINT:
			obj.GetComponent<tk2dSprite>().SetSprite( "friendpoint_big" );
			str					= info.number + " Pt";
			break;
		case AS_LoginGiftType.STONE		:
			obj.GetComponent<tk2dSprite>().SetSprite( "magicstone_big" );
			str					= ST.sys( 1017 );
			num					= info.number;
			break;
		case AS_LoginGiftType.TICKET	:
			obj.GetComponent<tk2dSprite>().SetSprite( "ticket_big" );
			str					= ST.sys( 1020 );
			num					= info.number;
			break;
		case AS_LoginGiftType.ENERGY	:
			obj.GetComponent<tk2dSprite>().SetSprite( "staminafruit_big" );
			str					= ST.sys( 1018 );
			num					= info.number;
			break;
		case AS_LoginGiftType.CONTINUE	:
			obj.GetComponent<tk2dSprite>().SetSprite( "continueitem_big" );
			str					= ST.sys( 1019 );
			num					= info.number;
			break;
		case AS_LoginGiftType.CARD		:
			obj						= ResultLayer.transform.Find("Icon/Char" ).gameObject;
			
			// The card icon stays disabled until LoadIcon has a texture to assign.
			AS_CharacterDefine chara	= AS_CharacterTable.Instance.GetCharDefine( info.number );
			obj.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement( chara.element1, chara.spCard ) );

			MeshIcon.GetComponent<Renderer>().enabled	= false;
			
			StartCoroutine( LoadIcon( info.number ) );
			
			str					= ST.s( 600000 + info.number );
			num					= info.count;
			break;
		case AS_LoginGiftType.ITEM		:
			obj					= ResultLayer.transform.Find("Icon/Item" ).gameObject;
			obj.SetActive(true);
			
			AS_ItemDefine define	= AS_ItemDataDefine.GetInstance().Find( info.number );
			// A missing item definition leaves the slot icon unchanged and shows a placeholder
			// name.
			if( define != null )
				obj.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon( define.icon, 0 );
			
			str						= define == null ? "item no exist" : define.name;
			num						= info.count;
			break;
		case AS_LoginGiftType.QUEST		:
			obj						= ResultLayer.transform.Find("Icon/Quest" ).gameObject;
			
			str						= ST.sys( 1031 );
			num						= info.number;
			break;
		default							:
			obj					= null;
			break;
		}
		
		if( obj != null )
			obj.SetActive( true );
	
		ResultLayer.transform.Find("Name").gameObject.SetActive( !string.IsNullOrEmpty( str ) );
		ResultLayer.transform.Find("Name").GetComponent<TextMesh>().text	= str;
		
		ResultLayer.transform.Find("Count").gameObject.SetActive( ( num > 0 ) );
		ResultLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text	= num.ToString();
	}
	
	
	private IEnumerator LoadIcon( int ID )
	{
		// Polls once per frame, then enables the icon only if a texture came back, with full
		// opaque color.
		AssetsBundleObj	obj		= AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias( ID, false );
		
		while( !obj.Loaded )
			yield return null;
		
		MeshIcon.material.mainTexture			= obj.texture;
		MeshIcon.GetComponent<Renderer>().enabled		= ( MeshIcon.material.mainTexture != null );
		MeshIcon.GetComponent<Renderer>().material.color		= new Color( 1, 1, 1, 1 );
	}
	
	// イベントキャラ
	private	IEnumerator LoadNpc()
	{
		// With no NPC name the coroutine ends here, and TitleLayer stays as the prefab set it.
		if( string.IsNullOrEmpty( AS_PointEventTableClass.instance.EventResultNPC ) )
			yield break;
	
		// Reads the bundle from a local file under persistentDataPath rather than the network.
		string url	= "file://" + Application.persistentDataPath + "/Event/" + AS_PointEventTableClass.instance.EventResultNPC + ".unity3d";

		// LoadFromCacheOrDownload needs the cache system to be ready.
		while ( !Caching.ready )
			yield return null;

		wwwNPC		= AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload( url, 1 ) : new WWW( url );
		
		yield return wwwNPC;
		
		if( !string.IsNullOrEmpty( wwwNPC.error ) )
		{
			// abの中身読み込めてない
			MeshNPC.material.mainTexture			= null;
		}
		else if( wwwNPC.assetBundle != null )
		{
			if( wwwNPC.assetBundle.mainAsset != null )
				MeshNPC.material.mainTexture		= (Texture)wwwNPC.assetBundle.mainAsset;
			
			// Unload(false) frees the bundle but keeps the texture already assigned to the
			// material.
			wwwNPC.assetBundle.Unload( false );
		}

		wwwNPC.Dispose();

		if( MeshNPC.material.mainTexture != null )
		{
			MeshNPC.GetComponent<Renderer>().enabled = true;

			// エフェクト
			UIEffectColor effect			= MeshNPC.GetComponent<UIEffectColor>();
			if( effect != null )
			{
				// Fades the NPC alpha from 0 to 1 over 0.3 s.
				effect.ColorStart.a			= 0.0f;
				effect.ColorEnd.a			= 1.0f;
				effect.LifeTime				= 0.3f;
				effect.ReStart();
			}

			UIFadeInOut fadeio				= MeshNPC.GetComponent<UIFadeInOut>();
			if( fadeio != null )
			{
				fadeio.MoveEffect( 800.0f, 300.0f, UIFadeInOut.DefSpeed, false );
			}
		}
		
		// Shown only after the NPC load attempt, whether it succeeded or not.
		TitleLayer.SetActive( true );
	}
}
