/*
 * Plays a character upgrade result sequence on a UI layer: up to five stuff icons fly into a ball
 * animation, then the full character art appears. After that come a success banner, an animated
 * experience bar with level-ups, skill-level steps, a sync notice and stat bonus pop-ups, and
 * finally a close button. One instance is kept in a static field, and ShowUpgradeEff builds the
 * layer from a Resources prefab when none exists. Awake caches child objects by path, and Start
 * loads localized text sprites and the success animation in the background. The skip button sets a
 * flag that all running coroutines read to cut waits short and jump to end states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// GetComponent&lt;AudioSource&gt;() is called without a null check, so this object needs an
/// AudioSource for the sounds to play.
/// </summary>
public class AS_CharEffectUpgradeClass : MonoBehaviour
{
	/// <summary>
	/// Every lookup in Awake is relative to this root, so it must be assigned before Awake runs.
	/// DestroyUI destroys this object.
	/// </summary>
	public GameObject CharEffectUpgradeLayer;
	
	/// <summary>
	/// Ball5Anchor[i] is Com_Icon0(5-i) and Ball5Obj[i] is BallObj(4-i). Both arrays are indexed by
	/// stuff slot i, so index 0 pairs Com_Icon05 with BallObj4.
	/// </summary>
	private GameObject[] Ball5Anchor = new GameObject[5];
	private GameObject[] Ball5Obj = new GameObject[5];
	private GameObject Ball5;
	private GameObject CharFull;
	private GameObject BGEffect;
	private GameObject SpeedEffect;
	private GameObject StuffIcon5;
	private UIFadeInOut StuffFadeInOut;
	private GameObject SuccessLayer;
	private GameObject SuccessText;
	private GameObject SuccessTextAni;
	private GameObject SuccessLevelUp;
	private GameObject SuccessSkillUp;
	private GameObject SuccessSyncRate;
	private GameObject SuccessAdd;
	private GameObject[] SuccessAddList = new GameObject[4];
	private GameObject ExpEffect;
	private GameObject ExpBarCover;
	private tk2dTextMesh TextMeshLevel;
	private tk2dTextMesh TextMeshExp;
	private tk2dTextMesh TextMeshSkill;
	private GameObject CloseButton;
	/// <summary>
	/// Shared by every coroutine below. SkipButtonDown sets it, and coUpgradeEff clears it before
	/// input opens and again before the skill-up phase.
	/// </summary>
	private bool isSkipClick = false;
	private tk2dSpriteCollectionData CollectionData;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI. CreateUI and ShowUpgradeEff use it to
	/// tell whether the layer already exists.
	/// </summary>
	public static AS_CharEffectUpgradeClass instance = null;
	
	public float Step1BlackScreen = 0.25f;
	
	public bool isDebug = false;
	
	void Awake()
	{
		instance = this;
		
		Ball5 = CharEffectUpgradeLayer.transform.Find( "Ball5/Compose_Ani_main01" ).gameObject;
		for( int i = 0; i < 5; i++ )
		{
			Ball5Anchor[i] = Ball5.transform.Find( "Compose_Icon00/Com_Icon0"+(5-i) ).gameObject;
			Ball5Anchor[i].SetActive( false );
			
			Ball5Obj[i] = CharEffectUpgradeLayer.transform.Find( "Ball5/BallObj"+(4-i) ).gameObject;
		}
		
		CharFull = CharEffectUpgradeLayer.transform.Find( "CharFull/Compose_Ani_main02" ).gameObject;
		
		BGEffect = CharEffectUpgradeLayer.transform.Find( "bg_firefly" ).gameObject;
		
		SpeedEffect = CharEffectUpgradeLayer.transform.Find( "Compose_eff01_starBG" ).gameObject;
		
		StuffIcon5 = CharEffectUpgradeLayer.transform.Find( "Icon5" ).gameObject;
		StuffFadeInOut = StuffIcon5.GetComponent<UIFadeInOut>();
		
		SuccessLayer			= CharEffectUpgradeLayer.transform.Find( "Success" ).gameObject;
		SuccessText				= SuccessLayer.transform.Find( "TextSuccess" ).gameObject;
		SuccessLevelUp			= SuccessLayer.transform.Find( "TextLevelUp" ).gameObject;
		SuccessSkillUp			= SuccessLayer.transform.Find( "TextSkillUp" ).gameObject;
		SuccessSyncRate			= SuccessLayer.transform.Find( "TextSync" ).gameObject;
		SuccessAdd				= SuccessLayer.transform.Find( "TextAdd" ).gameObject;
		SuccessAddList[0]		= SuccessAdd.transform.Find( "AddHp" ).gameObject;
		SuccessAddList[1]		= SuccessAdd.transform.Find( "AddAtk" ).gameObject;
		SuccessAddList[2]		= SuccessAdd.transform.Find( "AddDef" ).gameObject;
		SuccessAddList[3]		= SuccessAdd.transform.Find( "AddHel" ).gameObject;
		
		ExpEffect				= SuccessLayer.transform.Find( "Exp" ).gameObject;
		ExpBarCover				= ExpEffect.transform.Find( "ExpBarCover" ).gameObject;
		TextMeshExp				= ExpEffect.transform.Find( "Exp" ).GetComponent<tk2dTextMesh>();
		TextMeshLevel			= ExpEffect.transform.Find( "Level" ).GetComponent<tk2dTextMesh>();
		TextMeshSkill			= ExpEffect.transform.Find( "SkillLevel" ).GetComponent<tk2dTextMesh>();
		
		CloseButton = CharEffectUpgradeLayer.transform.Find( "CloseButton" ).gameObject;
	}
	
	void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}
	
	IEnumerator LoadCollectionData()
	{
		// Waits for the localized sprite collection, then applies its sprites to the sync and stat
		// label texts. If the collection is null, those objects keep their prefab sprites.
		AS_AssetsBundleCollectionDataClass CollLoader = AS_AssetsBundleCollectionDataClass.Load( CharEffectUpgradeLayer, AS_Define.GetLocalizationPath()+"/UI/CharUpgrade2TextSpriteCollection", false );
		while( !CollLoader.Loaded )
		{
			yield return null;
		}
		
		CollectionData = CollLoader.Data;
		CollLoader.Reset();
		
		if( CollectionData != null )
		{
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextSync/Text1", CollectionData, "synchronism_limitup-01" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextSync/Text2", CollectionData, "synchronism_limitup-02" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextSync/Text3", CollectionData, "synchronism_limitup-03" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextSync/Text4", CollectionData, "synchronism_limitup-06" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextSync/Text5", CollectionData, "synchronism_limitup-07" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextSync/Text6", CollectionData, "synchronism_limitup-08" );
			
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextAdd/AddHp/Text", CollectionData, "text_hp" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextAdd/AddAtk/Text", CollectionData, "text_atk" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextAdd/AddDef/Text", CollectionData, "text_def" );
			AS_EditorSetSprite.SetSprite( SuccessLayer, "TextAdd/AddHel/Text", CollectionData, "text_hel" );
		}
		CollLoader.Reset();
		
		// Loads the success text animation prefab, which coUpgradeEff waits for for up to three
		// seconds before showing the banner.
		AS_AssetsBundlePrefabClass PrefabLoader = AS_AssetsBundlePrefabClass.Load( CharEffectUpgradeLayer, AS_Define.GetLocalizationPath()+"/UI/Compose_Eff01", false );
		while( !PrefabLoader.Loaded )
		{
			yield return null;
		}
		
		SuccessTextAni = PrefabLoader.Data as GameObject;
		// The prefab is placed under SuccessText at its origin, so it is shown and hidden together
		// with SuccessText.
		SuccessTextAni.transform.parent = SuccessText.transform;
		SuccessTextAni.transform.localPosition = new Vector3(0,0,0);
		
		// The Korean localization shows this animation at half size. All other localizations use
		// full scale.
		switch( AS_ProjectSetting.Instance.localization )
		{
			case AS_Localization.KR:
				SuccessTextAni.transform.localScale = new Vector3(0.5f,0.5f,1);
			break;
			
			default:
				SuccessTextAni.transform.localScale = new Vector3(1,1,1);
			break;
		}
		
		PrefabLoader.Reset();
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{
		if( instance == null )
		{
			// Instantiating the prefab runs its Awake, which sets instance; ShowUpgradeEff relies
			// on that when it checks instance right after this call.
			GameObject go = Resources.Load("UIPrefabs/CharEffectUpgradeLayer",typeof(GameObject)) as GameObject;
			GameObject obj = (GameObject)GameObject.Instantiate(go);
	
			// Changing the parent keeps the world position, so the prefab's own local position is
			// copied back onto the copy under the camera anchor.
			obj.transform.parent   = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = go.transform.localPosition;
			obj.SetActive( false );
		}
	}
	
	public static void DestroyUI()
	{
		if( instance != null )
		{
			// Destroy is deferred to the end of the frame, so instance is cleared at once to let a
			// later ShowUpgradeEff call create a new layer.
			Destroy( instance.CharEffectUpgradeLayer );
			instance = null;
		}
	}
	
	public void SkipButtonDown()
	{
		// Only raises the flag. Each coroutine checks it at its own wait points, so a skip takes
		// effect within a frame, not instantly.
		isSkipClick = true;
	}
	
	public void SkipButtonUp()
	{
	}
	
	/// <summary>
	/// Runs the caller's callback first, then hides the layer, brings back the top bar and main
	/// button bar, and destroys the layer.
	/// </summary>
	void CloseButtonClick()
	{
		if( ReturnCallBack != null )
		{
			ReturnCallBack();
		}
		CharEffectUpgradeLayer.SetActive( false );
		if( AS_TopBarClass.instance != null )
		{
			AS_TopBarClass.instance.Show();
		}
		if( AS_MainButtonBarClass.instance != null )
		{
			AS_MainButtonBarClass.instance.gameObject.SetActive( true );
		}
		DestroyUI();
	}
	
	/// <summary>
	/// Assigned with "=" in coUpgradeEff, so each new sequence replaces the previous callback
	/// instead of adding to it.
	/// </summary>
	private event System.Action ReturnCallBack;
	
	/// <summary>
	/// stuffId fills up to five slots, and an id of zero or less leaves a slot empty. bigSuccess
	/// picks the banner clip and sound, and exp and targetExp are the bar's start and end. Each add
	/// entry above zero shows a stat bonus.
	/// </summary>
	public static void ShowUpgradeEff( int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack )
	{
		if( instance == null )
		{
			CreateUI();
		}
		
		if( instance != null )
		{
			instance.UpgradeEff( charId, stuffId, skillLevel, skillUp, bigSuccess, exp, targetExp, sync, add, callBack );
		}
	}
	
	public void UpgradeEff( int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack )
	{
		CharEffectUpgradeLayer.SetActive( true );
		StartCoroutine( coUpgradeEff( charId, stuffId, skillLevel, skillUp, bigSuccess, exp, targetExp, sync, add, callBack ) );
	}
	
	/// <summary>
	/// Runs the whole sequence in order. The top bars and input are off while assets load, and the
	/// close button appears only at the end.
	/// </summary>
	IEnumerator coUpgradeEff( int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack )
	{
		if( AS_TopBarClass.instance != null )
		{
			AS_TopBarClass.instance.gameObject.SetActive( false );
		}
		if( AS_MainButtonBarClass.instance != null )
		{
			AS_MainButtonBarClass.instance.gameObject.SetActive( false );
		}
		if( tk2dUIManager.Instance != null )
		{
			tk2dUIManager.Instance.InputEnabled = false;
		}
		
		CloseButton.SetActive( false );
		ReturnCallBack = callBack;
		
		// Unused assets are released before the stuff icons and character art textures are loaded.
		Resources.UnloadUnusedAssets();
		// Slot i loads into Stuff(4-i). For example, stuffId {10, 20} fills Stuff4 and Stuff3 and
		// hides Stuff2 to Stuff0. Icons load in parallel without being awaited; only the character
		// art is awaited.
		for( int i = 0; i < 5; i++ )
		{
			if( i < stuffId.Length && stuffId[i] > 0 )
			{
				StartCoroutine( LoadStuffIcon( 4-i, stuffId[i] ) );
			}
			else
			{
				StartCoroutine( LoadStuffIcon( 4-i, 0 ) );
			}
		}
		yield return StartCoroutine( LoadCharFull( charId ) );
		
		yield return new WaitForSeconds( 0.6f );
		
		// The flag is cleared and input re-enabled only after loading and a 0.6 s pause, so
		// presses made before then cannot skip anything.
		isSkipClick = false;
		if( tk2dUIManager.Instance != null )
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		
		// WaitTime returns early once skip is set. On a skip, the icons and ball animation are
		// simply left hidden.
		yield return StartCoroutine( WaitTime( 0.6f ) );
		if( !isSkipClick )
		{
			StuffIcon5.SetActive( true );
		}
		
		yield return StartCoroutine( WaitTime( 0.95f ) );
		if( !isSkipClick )
		{
			Ball5.SetActive( true );
		}
		// Both coroutines run alongside the rest of this sequence and are not awaited.
		StartCoroutine( ShowCharFull() );
		StartCoroutine( ShowSpeedEffect() );
		
		AS_AssetsBundleSoundClass SndLoader = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
		if( SndLoader == null )
		{
			SndLoader = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
		}
		SndLoader.Reset();
		SndLoader.Load( "light" );
		// The clip is read right after Load. If it is still null at that point, no sound plays.
		AudioClip adc = SndLoader.voiceClip;
		if( adc != null )
			GetComponent<AudioSource>().PlayOneShot( adc, AS_GlobalData.Instance.sfxVolume );

		
		yield return StartCoroutine( WaitTime( 0.25f ) );
		
		if( isSkipClick )
		{
			SpeedEffect.SetActive( false );
		}
		if( !isSkipClick )
		{
			for( int i = 0; i < 5; i++ )
			{
				Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position;
				if( i < stuffId.Length && stuffId[i] > 0 )
				{
					Ball5Obj[i].SetActive( true );
				}
			}
			
			// Each frame, the balls follow their animated anchors and copy the anchors' active
			// state. This ends when the ball animation deactivates Compose_Icon00 or a skip
			// arrives.
			GameObject go = Ball5.transform.Find( "Compose_Icon00" ).gameObject;
			do
			{
				for( int i = 0; i < 5; i++ )
				{
					Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position;
					if( i < stuffId.Length && stuffId[i] > 0 )
					{
						Ball5Obj[i].SetActive( Ball5Anchor[i].activeSelf );
					}
				}
				yield return null;
			}while( go.activeSelf && !isSkipClick );
		}
		if( isSkipClick )
		{
			SpeedEffect.SetActive( false );
			StuffIcon5.SetActive( false );
		}
		
		// The effects are hidden after each wait because the skip flag may have been set during
		// it.
		yield return StartCoroutine( WaitTime( 0.5f ) );
		if( isSkipClick )
		{
			SpeedEffect.SetActive( false );
			StuffIcon5.SetActive( false );
		}
		
		for( int i = 0; i < 5; i++ )
		{
			if( i < stuffId.Length && stuffId[i] > 0 )
			{
				Ball5Obj[i].SetActive( false );
			}
		}
		
		SuccessLayer.SetActive( true );
		
		// Waits up to three seconds for LoadCollectionData to provide the success animation. If it
		// is still missing, SuccessText is shown without it.
		float t = 3.0f;
		while( SuccessTextAni == null && t > 0 )
		{
			t -= Time.deltaTime;
			yield return null;
		}
		
		SuccessText.SetActive( true );
		if( SuccessTextAni != null )
		{
			SuccessTextAni.GetComponent<Animation>().playAutomatically = false;
			SuccessTextAni.SetActive(true);
			// bigSuccess 0 plays clip "Success01", and 1 plays "Success02".
			SuccessTextAni.GetComponent<Animation>().clip = SuccessTextAni.GetComponent<Animation>().GetComponent<Animation>().GetClip("Success0"+(bigSuccess+1));
			SuccessTextAni.GetComponent<Animation>().Play();	
		}
		
		SndLoader = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
		if( SndLoader == null )
		{
			SndLoader = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
		}
		SndLoader.Reset();
		if( bigSuccess == 0 )
		{	
			SndLoader.Load( "Comp_Normal" );
		}
		else
		{
			SndLoader.Load( "Comp_Good" );
		}
		
		adc = SndLoader.voiceClip;
		if( adc != null )
			GetComponent<AudioSource>().PlayOneShot( adc, AS_GlobalData.Instance.sfxVolume );			
	
		BGEffect.SetActive( true );
	
		int Level = 1;
		int TargetExp = 0;
		// The starting exp is capped at targetExp, so the bar never starts past its end.
		float Exp = ( exp > targetExp ) ? targetExp : exp;
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine( charId );
		
		// A level of zero or less from the table is treated as level 1.
		Level = AS_CharacterExpTable.instance.FindNextLevel( CharDef.expTableID, Level, (int)Exp );
		Level = ( Level <= 0 ) ? 1 : Level;
		
		int TargetLevel = AS_CharacterExpTable.instance.FindNextLevel( CharDef.expTableID, Level, targetExp );
		
		bool IsLevelMax = false;
		// When the target is the max level and exp still has to grow, the bar runs to the exp of
		// the max level. When exp already equals targetExp, the level reads MAX with the bar cover
		// at zero.
		if( TargetLevel == CharDef.maxLevel )
		{
			IsLevelMax = true;
			if( Exp != targetExp )
			{
				TargetExp = AS_CharacterExpTable.instance.GetExp( CharDef.expTableID, TargetLevel );
				TextMeshLevel.text = Level+"/"+CharDef.maxLevel;
			}
			else
			{
				TextMeshExp.text = "0";
				TextMeshLevel.text = "MAX";
				ExpBarCover.transform.localScale = new Vector3( 0, 1, 1 );
			}
		}
		else
		{
			TargetExp = targetExp;
			TextMeshLevel.text = Level+"/"+CharDef.maxLevel;
		}
		TextMeshSkill.text = skillLevel.ToString();
		Level = AS_CharacterExpTable.instance.FindNextLevel( CharDef.expTableID, Level, (int)Exp );
		// The bar is drawn between the current level's exp and the next level's exp. A next value
		// of 0 is treated as no further level.
		int expCur = AS_CharacterExpTable.instance.GetExp( CharDef.expTableID, Level );
		int expNext = AS_CharacterExpTable.instance.GetExp( CharDef.expTableID, Level + 1 );
		
		if( ( expNext == 0 ) || ( Level >= CharDef.maxLevel ) )
		{
			Exp = TargetExp;
			TextMeshExp.text = "0";
			ExpBarCover.transform.localScale = new Vector3( 0, 1, 1 );
		}
		else
		{
			// Each pass lerps from expCur to the smaller of expNext and TargetExp over half a
			// second, because timeCount grows by twice deltaTime. For example, with expCur 100,
			// expNext 200 and TargetExp 350, the first pass goes 100 to 200, the level rises, and
			// the next pass starts at the new level's range.
			do
			{
				if( isSkipClick )
				{
					SpeedEffect.SetActive( false );
					StuffIcon5.SetActive( false );
				}
				float timeCount = 0;
				while( timeCount < 1 && !isSkipClick )
				{
					timeCount += Time.deltaTime * 2;
					Exp = Mathf.Lerp( expCur, ( expNext < TargetExp ) ? expNext : TargetExp, timeCount );
					SetExpBar( Exp, expCur, expNext );
					yield return null;
				}
				if( isSkipClick )
				{
					Exp = TargetExp;
				}
				// Mathf.Lerp clamps its t, so a finished pass lands on its end value. This
				// comparison is how a reached threshold is detected.
				if( Exp == expNext )
				{
					if( Level + 1 <= CharDef.maxLevel )
						Level++;
					TextMeshLevel.text = Level+"/"+CharDef.maxLevel;
					// Started by name so StopCoroutine(string) can stop a banner that is still
					// running and replay it for each level gained.
					StopCoroutine( "ShowLevel" );
					StartCoroutine( "ShowLevel" );
					if( Level >= CharDef.maxLevel )
					{
						break;
					}
					expCur = AS_CharacterExpTable.instance.GetExp( CharDef.expTableID, Level );
					expNext = AS_CharacterExpTable.instance.GetExp( CharDef.expTableID, Level + 1 );
					if( expNext == 0 )
					{
						break;
					}
				}
				
				yield return null;
				
				// On a skip, the bar jumps straight to TargetExp and the final level is
				// recomputed. The view shows either max level with a zero cover, or the bar within
				// the final level's range.
				if( isSkipClick )
				{
					Exp = TargetExp;
					Level = AS_CharacterExpTable.instance.FindNextLevel( CharDef.expTableID, Level, (int)Exp );
					if( Level >= CharDef.maxLevel )
					{
						TextMeshExp.text = "0";
						ExpBarCover.transform.localScale = new Vector3( 0, 1, 1 );
						TextMeshLevel.text = CharDef.maxLevel+"/"+CharDef.maxLevel;
						break;
					}
					TextMeshLevel.text = Level+"/"+CharDef.maxLevel;
					SetExpBar( Exp, AS_CharacterExpTable.instance.GetExp( CharDef.expTableID, Level ), AS_CharacterExpTable.instance.GetExp( CharDef.expTableID, Level + 1 ) );
					break;
				}
			}while( Exp < TargetExp && !isSkipClick );
		}
		// Cleared so a skip during the exp phase does not also skip the skill-up steps; a new
		// press is needed.
		isSkipClick = false;
		
		int SkillUp = skillUp;
		while( SkillUp > 0 && !isSkipClick )
		{
			yield return new WaitForSeconds( 0.5f );
			
			// Turned off and on so the banner is re-enabled for every increment, even while it is
			// already active.
			SuccessSkillUp.SetActive( false );
			SuccessSkillUp.SetActive( true );
			SkillUp--;
			skillLevel++;
			TextMeshSkill.text = skillLevel.ToString();
			
			float tc = 0;
			do
			{
				yield return null;
				tc += Time.deltaTime;
			}while( tc < 1.2f && !isSkipClick );
		}
		
		if( SuccessSkillUp.gameObject.activeSelf )
		{
			yield return new WaitForSeconds( 0.5f );
		}
		
		if( sync )
		{
			SuccessSyncRate.SetActive( true );
			yield return new WaitForSeconds( 0.7f );
		}
		
		// Entries 0 to 3 use their own labels in green and start 0.25 s apart. The next loop then
		// waits for each label's move to end before hiding it.
		for( int i = 0; i < add.Length; i++ )
		{
			if( add[i] > 0 && i < 4 )
			{
				SuccessAdd.SetActive( true );
				SuccessAddList[i].SetActive( true );
				SuccessAddList[i].GetComponent<UIFadeInOut>().MoveEffectV( -400, -250, 1500, false );
				SuccessAddList[i].transform.Find( "Value" ).GetComponent<tk2dTextMesh>().text = "+" + add[i];
				SuccessAddList[i].transform.Find( "Value" ).GetComponent<tk2dTextMesh>().color = new Color( 0.145f, 1.0f, 0.289f );
				yield return new WaitForSeconds( 0.25f );
			}
		}
		
		for( int i = 0; i < add.Length; i++ )
		{
			if( add[i] > 0 && i < 4 )
			{
				while( !SuccessAddList[i].GetComponent<UIFadeInOut>().IsMoveEnd() )
				{
					yield return null;
				}
				SuccessAddList[i].SetActive( false );
			}
		}
		
		// Entries from index 4 reuse label i%4 in light blue. For example, add[5] shows on the
		// attack label once the first round is hidden.
		for( int i = 0; i < add.Length; i++ )
		{
			if( add[i] > 0 && i >= 4 )
			{
				SuccessAdd.SetActive( true );
				SuccessAddList[i%4].SetActive( true );
				SuccessAddList[i%4].GetComponent<UIFadeInOut>().MoveEffectV( -400, -250, 1500, false );
				SuccessAddList[i%4].transform.Find( "Value" ).GetComponent<tk2dTextMesh>().text = "+" + add[i];
				SuccessAddList[i%4].transform.Find( "Value" ).GetComponent<tk2dTextMesh>().color = new Color( 0.543f, 0.848f, 1.0f );
				yield return new WaitForSeconds( 0.25f );
			}
		}
		
		for( int i = 0; i < add.Length; i++ )
		{
			if( add[i] > 0 && i >= 4 )
			{
				while( !SuccessAddList[i%4].GetComponent<UIFadeInOut>().IsMoveEnd() )
				{
					yield return null;
				}
				SuccessAddList[i%4].SetActive( false );
			}
		}
		
		SuccessAdd.SetActive( false );
		
		if( !isSkipClick )
		{
			yield return new WaitForSeconds( 0.75f );
		}
		
		// The callback does not run here; it runs only when the close button is clicked.
		if( tk2dUIManager.Instance != null )
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		CloseButton.SetActive( true );
	}
	
	/// <summary>
	/// ExpBarCover's x scale is the unfilled fraction of the level. For exp 150 between 100 and
	/// 200, the text shows 50 and the cover scale is 0.5. Equal bounds, or exp past the end, give a
	/// cover of zero.
	/// </summary>
	void SetExpBar( float exp, float expStart, float expEnd )
	{
		Vector3 LocalScale = new Vector3( 1, 1, 1 );
		if( expEnd == expStart )
		{
			TextMeshExp.text = "0";
			LocalScale.x = 0;
		}
		else
		{
			TextMeshExp.text = ((int)(expEnd-exp)).ToString();
			LocalScale.x = 1 - ( ( exp - expStart ) / ( expEnd - expStart ) );
			LocalScale.x = ( LocalScale.x < 0 ) ? 0 : LocalScale.x;
		}
		ExpBarCover.transform.localScale = LocalScale;
	}

	/// <summary>
	/// The do-while always waits at least one frame, even when t is zero or skip is already set.
	/// Using deltaTime instead of WaitForSeconds lets it end early on a skip.
	/// </summary>
	IEnumerator WaitTime( float t )
	{
		float wait = 0;
		do
		{
			wait += Time.deltaTime;
			yield return null;
		}while( wait < t && !isSkipClick );
	}
	
	/// <summary>
	/// Shows the level-up banner for about 1.17 s, or until a skip, then hides it.
	/// </summary>
	IEnumerator ShowLevel()
	{
		SuccessLevelUp.SetActive( true );
		
		float tc = 0;
		do
		{
			yield return null;
			tc += Time.deltaTime;
		}while( tc < 1.17f && !isSkipClick );
		SuccessLevelUp.SetActive( false );
	}
	
	/// <summary>
	/// After a skip, the art is still shown, and its current animator state jumps to 90% of its
	/// length.
	/// </summary>
	IEnumerator ShowCharFull()
	{
		yield return StartCoroutine( WaitTime( 2.2f ) );
		CharFull.SetActive( true );
		
		if( isSkipClick )
		{
			CharFull.GetComponent<Animator>().Play( 0, -1, 0.9f );
		}
	}
	
	IEnumerator ShowSpeedEffect()
	{
		yield return StartCoroutine( WaitTime( 1.2f ) );
		if( !isSkipClick )
		{
			SpeedEffect.SetActive( true );
		}
	}
	
	/// <summary>
	/// Reuses or adds the loader component on this object and waits until it reports Loaded.
	/// </summary>
	IEnumerator LoadCharFull( int charID )
	{
		AS_AssetsBundleLoaderClass Loader = gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
		if( Loader == null )
		{
			Loader = gameObject.AddComponent<AS_AssetsBundleLoaderClass>();	
		}
		Loader.Reset();
		Loader.CharFull( charID, false );   
	
		while( !Loader.Loaded )
		{
			yield return null;
		}
	   
		Transform tfChar = CharFull.transform.Find("Char_dummy/CharFull");
		MeshRenderer MeshCharFull = tfChar.GetComponent<MeshRenderer>();
		MeshCharFull.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshCharFull.material.mainTexture = Loader.texture;
		Loader.Reset();
		
		if( MeshCharFull.material.mainTexture != null )
		{
			MeshCharFull.GetComponent<Renderer>().enabled = true;
			// The quad is scaled to the texture's pixel size and raised by half its height, so its
			// bottom edge sits at the dummy's origin. Textures 1024 pixels tall are lowered by
			// another 50 units.
			MeshCharFull.transform.localPosition = new Vector3( 0, MeshCharFull.material.mainTexture.height*0.5f, -2 );
			if( MeshCharFull.material.mainTexture.height == 1024 )
			{
				MeshCharFull.transform.localPosition += new Vector3( 0, -50, 0 );
			}
			MeshCharFull.transform.localScale = new Vector3( MeshCharFull.material.mainTexture.width, MeshCharFull.material.mainTexture.height, 1 );
		}
		else
		{
			// With no texture, the renderer is disabled so an empty quad is not drawn.
			MeshCharFull.GetComponent<Renderer>().enabled = false;
		}
		
		MeshCharFull.GetComponent<Renderer>().material.color = new Color( 1, 1, 1, 1 );
	}
	
	/// <summary>
	/// index selects Stuff0 to Stuff4, and an id of 0 hides that slot. The element sprite is set
	/// before the icon texture finishes loading.
	/// </summary>
	IEnumerator LoadStuffIcon( int index, int charID )
	{
		Transform tf = StuffIcon5.transform.Find( "Stuff"+index );
		if( charID == 0 )
		{
			tf.gameObject.SetActive( false );
			yield break;
		}
		else
		{
			tf.gameObject.SetActive( true );
		}
		
		MeshRenderer MeshStuff = tf.Find( "Icon/Char" ).GetComponent<MeshRenderer>();
		MeshStuff.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine( charID );
		tf.Find( "Icon/Element" ).GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement( def.element1, def.spCard ) );
		
		AssetsBundleObj Cache = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias( charID, false );
		
		while( !Cache.Loaded )
		{
			yield return null;
		}
		
		MeshStuff.material.mainTexture = Cache.texture;
		// The icon is always sized to 192 units, but its renderer is enabled only when a texture
		// arrived.
		MeshStuff.transform.localScale = new Vector3( 192, 192, 1 );
		
		if( Cache.texture != null )
		{
			MeshStuff.GetComponent<Renderer>().enabled = true;
		}
		else
		{
			MeshStuff.GetComponent<Renderer>().enabled = false;
		}
	}
}
