/*
 * Plays a full-screen sequence that shows a character's current terrain skill next to an offered
 * one, lets the player keep or replace it, and sends that choice to the server. ShowTerrainSkill
 * builds the layer from a prefab if needed and passes the UID, StuffID, offered skill ID,
 * timestamp and callback to StartTerrainSkill, which sets the element background and starts
 * coStartTerrainSkill. That coroutine animates the art and effects, fills the old and new skill
 * panels through LoadTerrainSkill, and ends by showing one of the confirm panels. The button
 * handlers switch between those panels and, unless the timestamp is zero, start
 * SendClientTerrainSkill; ExitButton restores the bars, destroys the layer and runs the stored
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_CharEffectTnSkillClass : MonoBehaviour {
	
	/// <summary>
	/// Root of the whole layer; Awake finds every child panel under it by path, and DestroyUI
	/// destroys it.
	/// </summary>
	public GameObject CharEffectTnSkillLayer;
	
	/// <summary>
	/// Cloned up to three times per run, each copy placed beside a Gacha_Effect placeholder under
	/// the Char layer, the skill icon or the full art.
	/// </summary>
	public GameObject GachaEffect01Prefab;
	
	private GameObject TopBarLayer = null;
	private GameObject MainButtonBar = null;
	private GameObject CharLayer = null;
	private GameObject OldSkillLayer = null;
	private GameObject NewSkillLayer = null;
	private GameObject Confirm = null;
	private GameObject Confirm1 = null;
	private GameObject Confirm2 = null;
	private GameObject Effect = null;
	private GameObject Levelup = null;
	/// <summary>
	/// Background texture names indexed by the character's element1 value; entries 0 and 4 name the
	/// same light asset. BGEff below uses the same indexing for its particle prefabs.
	/// </summary>
	private string[] eleBG = new string[] {
		"Gamebg_ele-light",
		"Gamebg_ele-fire",
		"Gamebg_ele-water",
		"Gamebg_ele-wood",
		"Gamebg_ele-light",
		"Gamebg_ele-dark"
	};
	private string[] BGEff = new string[] {
		"BG_Particle_light",
		"BG_Particle_fire",
		"BG_Particle_water",
		"BG_Particle_Wood",
		"BG_Particle_light",
		"BG_Particle_Dark"
	};
	
	/// <summary>
	/// UI height above 1620, set in Start; half of it moves the art up and the skill panels down. A
	/// UI height of 1920 gives 300, so each moves 150 units.
	/// </summary>
	private int height;
	private int CharUID;
	/// <summary>
	/// Zero makes the confirm and level-up buttons exit without any server request.
	/// </summary>
	private int TimeStamp;
	private int NewSkillID;
	/// <summary>
	/// Set by the use-new, use-old and level-up buttons; when it is false, SendClientTerrainSkill
	/// sends the current skill ID instead of NewSkillID.
	/// </summary>
	private bool UseNewSkill = false;
	/// <summary>
	/// Run by ExitButton after the layer has been torn down.
	/// </summary>
	private System.Action CallBack = null;
	
	/// <summary>
	/// Set in Awake and cleared by OnDestroy or DestroyUI; CreateUI builds a new layer only while
	/// it is null.
	/// </summary>
	public static AS_CharEffectTnSkillClass instance;
	
	private tk2dSpriteCollectionData CollectionData = null;
	
	void Awake()
	{
		instance = this;
		
		// These bars are optional; when they are missing, the fields stay null and the show and
		// hide calls skip them.
		if(GameObject.Find("TopBar") != null) TopBarLayer = GameObject.Find ("TopBar").gameObject;
		if(GameObject.Find("MainButtonBar") != null) MainButtonBar = GameObject.Find ("MainButtonBar").gameObject;
		
		CharLayer = CharEffectTnSkillLayer.transform.Find("Char").gameObject;
		OldSkillLayer = CharEffectTnSkillLayer.transform.Find("OldSkill").gameObject;
		NewSkillLayer = CharEffectTnSkillLayer.transform.Find("NewSkill").gameObject;
		Confirm = CharEffectTnSkillLayer.transform.Find("Confirm/Confirm").gameObject;
		Confirm1 = CharEffectTnSkillLayer.transform.Find("Confirm/Confirm1").gameObject;
		Confirm2 = CharEffectTnSkillLayer.transform.Find("Confirm/Confirm2").gameObject;
		Levelup = CharEffectTnSkillLayer.transform.Find("LevelUp").gameObject;
		
		// These panels start hidden; the animation coroutine and the button handlers reveal them
		// step by step.
		CharLayer.SetActive(false);
		OldSkillLayer.SetActive(false);
		NewSkillLayer.SetActive(false);
		Confirm.SetActive(false);
		Confirm1.SetActive(false);
		Confirm2.SetActive(false);
	}
	
	void Start()
	{
		height = ScreenCmd.HightUI() - 1620;
		AS_AssetsBundleLoaderClass.Count = 0;
		StartCoroutine(LoadCollectionData());
	}
	
	/// <summary>
	/// Loads two sprite collections one after the other and puts their localized text sprites on
	/// the buttons and panel titles. Each load is polled once per frame until Loaded. When Data is
	/// null, that collection's sprites are left unchanged. The second load overwrites
	/// CollectionData.
	/// </summary>
	private IEnumerator LoadCollectionData()
    {
		
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(CharEffectTnSkillLayer, AS_Define.GetLocalizationPath() + "/UI/TerrainSkillText2SpriteCollection", false);
		
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		
		loader.Reset();
		
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(Confirm, "OKButton/ButtonGraphic/Text", CollectionData, "bu_adopt1");
			AS_EditorSetSprite.SetSprite(Confirm, "CancelButton/ButtonGraphic/Text", CollectionData, "bu_adopt2");
			AS_EditorSetSprite.SetSprite(CharEffectTnSkillLayer, "NewSkill/AreaIcon", CollectionData, "Landskill");
			AS_EditorSetSprite.SetSprite(CharEffectTnSkillLayer, "NewSkill/Title", CollectionData, "landskill-new_title");
			AS_EditorSetSprite.SetSprite(CharEffectTnSkillLayer, "OldSkill/AreaIcon", CollectionData, "Landskill");
			AS_EditorSetSprite.SetSprite(CharEffectTnSkillLayer, "OldSkill/Title", CollectionData, "landskill-ori_title");
		}
		
		loader = AS_AssetsBundleCollectionDataClass.Load(CharEffectTnSkillLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		
		while(!loader.Loaded)
		{
			yield return null;
		}
		
		CollectionData = loader.Data;
		
		loader.Reset();
		
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(Confirm1, "OKButton/ButtonGraphic/Text", CollectionData, "YES");
			AS_EditorSetSprite.SetSprite(Confirm2, "OKButton/ButtonGraphic/Text", CollectionData, "YES");
			AS_EditorSetSprite.SetSprite(Confirm2, "CancelButton/ButtonGraphic/Text", CollectionData, "NO");
		}
		
	}
	
	/// <summary>
	/// Releases the full-art loader under the Char layer, which coStartTerrainSkill also resets
	/// before and after its load.
	/// </summary>
	void OnDestroy()
	{
		instance = null;
		AS_AssetsBundleLoaderClass CharFullLoader = CharLayer.transform.Find("CharFull/CharFull").GetComponent<AS_AssetsBundleLoaderClass>();
		CharFullLoader.Reset();
	}
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			// Builds the layer inactive under the main UI camera's upper-center anchor, keeping
			// the prefab's local position. Because instance is assigned in Awake, ShowTerrainSkill
			// continues only if the new layer's Awake has run.
			GameObject prefab = Resources.Load("UIPrefabs/CharEffectTnSkillLayer",typeof(GameObject)) as GameObject;
			
			GameObject layer = (GameObject)Instantiate(prefab);
			layer.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			layer.transform.localPosition = prefab.transform.localPosition;
			layer.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			// Clears instance at once rather than waiting for OnDestroy, so the next CreateUI
			// builds a fresh layer.
			Destroy(instance.CharEffectTnSkillLayer);
			instance = null;
		}
	}
	
	public static void ShowTerrainSkill(int UID, int StuffID, int newSkill, int timeStamp, System.Action callBack)
	{
		CreateUI();
		
		if(instance != null)
		{
			instance.StartTerrainSkill(UID, StuffID, newSkill, timeStamp, callBack);
		}
	}
	
	/// <summary>
	/// Stores the values that the buttons and SendClientTerrainSkill need, shows the Char layer and
	/// hides the bars. If the character or its definition cannot be found, it logs and returns
	/// before the background and coroutine are set up.
	/// </summary>
	private void StartTerrainSkill(int UID, int StuffID, int newSkill, int timeStamp, System.Action callBack)
	{
		CharUID = UID;
		TimeStamp = timeStamp;
		NewSkillID = newSkill;
		
		CharEffectTnSkillLayer.SetActive(true);
		
		CharLayer.SetActive(true);
		
		if(TopBarLayer != null) TopBarLayer.gameObject.SetActive(false);
		if(MainButtonBar != null) MainButtonBar.gameObject.SetActive(false);
		
		
		AS_CharData CharData;
		CharData = AS_GlobalData.Instance.FindCharByUID(CharUID);
		if(CharData == null)
		{
			AS_Log.Log("no find Char UID" + CharUID);
			return;
		}
		AS_CharacterDefine cdefine = AS_CharacterTable.Instance.GetCharDefine (CharData.ID);
		if(cdefine == null)
		{
			AS_Log.Log("no find Char Define " + CharData.ID);
			return;
		}
		
		// The background texture is chosen by element1; its renderer is turned off when the
		// texture fails to load.
		MeshRenderer mesh = CharLayer.transform.Find("CharBG").GetComponent<MeshRenderer>();
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		mesh.material.mainTexture = (Texture)Resources.Load("CharBG/" + eleBG[(int)cdefine.element1], typeof(Texture));
		mesh.GetComponent<Renderer>().enabled = mesh.material.mainTexture != null;
		GameObject prefabeff = (GameObject)Resources.Load("Prefabs/" + BGEff[(int)cdefine.element1], typeof(GameObject));
		// A particle prefab for the same element is cloned under the background, kept inactive
		// while it is parented and positioned, then shown.
		GameObject prefabeffgo = (GameObject)Instantiate(prefabeff);
		prefabeffgo.SetActive(false);
		prefabeffgo.name = BGEff[(int)cdefine.element1];
		prefabeffgo.transform.parent = mesh.transform;
		prefabeffgo.transform.localPosition = prefabeff.transform.localPosition;
		prefabeffgo.SetActive(true);
		
		StartCoroutine(coStartTerrainSkill(UID, StuffID, newSkill, timeStamp, callBack));
		
	}
	
	/// <summary>
	/// Runs the reveal in this order: magic effect, the UID character's full art and the StuffID
	/// icon loading, the icon moving into the art, scale and hit effects, the old skill panel, an
	/// optional level-up cue, the new skill panel, and finally one confirm panel. Timing comes from
	/// fixed waits and from polling load and fade states once per frame.
	/// </summary>
	private IEnumerator coStartTerrainSkill(int UID, int StuffID, int newSkill, int timeStamp, System.Action callBack)
	{
		
		CallBack = callBack;
		
		AS_CharData BaseCharData = AS_GlobalData.Instance.FindCharByUID(UID);
		if(BaseCharData == null)
		{
			AS_Log.Log("no find Char UID" + UID);
		}
		
		// Finds the effect clone by its fixed name if an earlier run created it. Otherwise it
		// clones one and gives it the placeholder's parent, position and scale.
		Transform Gacha_Effect_TF = CharLayer.transform.Find("Gacha_Effect01_Prefab");
		if(Gacha_Effect_TF == null)
		{
			GameObject GachaEffect_GO = (GameObject)Instantiate(GachaEffect01Prefab);
			GachaEffect_GO.name = "Gacha_Effect01_Prefab";
			Gacha_Effect_TF = CharLayer.transform.Find("Gacha_Effect");
			GachaEffect_GO.transform.parent = Gacha_Effect_TF.transform.parent;
			GachaEffect_GO.transform.localPosition = Gacha_Effect_TF.transform.localPosition;
			GachaEffect_GO.transform.localScale = Gacha_Effect_TF.transform.localScale;
			Gacha_Effect_TF = GachaEffect_GO.transform;
		}
		// The effect is hidden, its animation started, and the effect shown only on the next
		// frame; the icon and art bursts below follow the same order.
		Gacha_Effect_TF.gameObject.SetActive(false);
		Gacha_Effect_TF.GetComponent<Animation>().Play("Gacha_E_Magic");
		
		yield return null;
		
		Gacha_Effect_TF.gameObject.SetActive(true);
		
		GameObject BaseCharFull = CharLayer.transform.Find("CharFull").gameObject;
		GameObject SkillMediumIcon = CharLayer.transform.Find("CharIcon").gameObject;
		
		BaseCharFull.SetActive(true);
		SkillMediumIcon.SetActive(false);
		
		// The icon's element frame comes from the StuffID definition, not from the UID character.
		AS_CharacterDefine cdefine = AS_CharacterTable.Instance.GetCharDefine(StuffID);
		SkillMediumIcon.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(cdefine.element1, cdefine.spCard));
		
		// Moves the art up by half of height; with height 300 that is 150 units.
		BaseCharFull.transform.localPosition += new Vector3(0,height * 0.5f, 0);
		
		Resources.UnloadUnusedAssets();
		
		yield return new WaitForSeconds(0.4f);
		
		// The full art and the StuffID icon load at the same time. The icon is shown as soon as it
		// arrives, and the art is waited for afterwards.
		AS_AssetsBundleLoaderClass Loader = BaseCharFull.transform.Find("CharFull").GetComponent<AS_AssetsBundleLoaderClass>();
		Loader.Reset();
		Loader.CharFull(BaseCharData.ID, false);
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(StuffID, true);
		while(!obj.Loaded) yield return null;
		SkillMediumIcon.SetActive(true);

		MeshRenderer MeshIcon = SkillMediumIcon.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.material.mainTexture = obj.texture;
		MeshIcon.GetComponent<Renderer>().enabled = obj.texture != null;
		
		while(!Loader.Loaded) yield return null;
		
		// Both Char meshes get the same texture, scaled to its pixel size and raised by half its
		// height. A 512 by 1024 texture gives scale (512, 1024, 1) and y 512. The glow copy is
		// tinted to 40% alpha.
		MeshRenderer MeshChar = CharLayer.transform.Find("CharFull/CharFullEff/Char").GetComponent<MeshRenderer>();
		MeshChar.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshChar.material.mainTexture = Loader.texture;
		MeshChar.GetComponent<Renderer>().enabled = MeshChar.material.mainTexture != null;
		if(MeshChar.material.mainTexture != null)
		{
			MeshChar.transform.localPosition = new Vector3(0,Loader.texture.height * 0.5f,0);
			MeshChar.transform.localScale = new Vector3(Loader.texture.width,Loader.texture.height,1);
		}
		MeshChar.GetComponent<Renderer>().material.color = new Color(1,1,1,0.4f);
		
		MeshChar = CharLayer.transform.Find("CharFull/CharFull/Char").GetComponent<MeshRenderer>();
		MeshChar.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshChar.material.mainTexture = Loader.texture;
		MeshChar.GetComponent<Renderer>().enabled = MeshChar.material.mainTexture != null;
		if(MeshChar.material.mainTexture != null)
		{
			MeshChar.transform.localPosition = new Vector3(0,Loader.texture.height * 0.5f,0);
			MeshChar.transform.localScale = new Vector3(Loader.texture.width,Loader.texture.height,1);
		}
		
		// The texture is already set on both materials, so the loader is reset here.
		Loader.Reset();
		
		AS_CharPosDefine data;
		// A position table entry, found by the resolved art alias, replaces the earlier shift with
		// its x, its y minus 1100, and its scale.
		if (AS_CharacterFullPosTable.Instance.PosTable.TryGetValue(AS_CharacterTable.Instance.ResolveCharFullPicAlias (BaseCharData.ID), out data))
		{
			BaseCharFull.transform.localPosition = new Vector3(data.Pos.x, data.Pos.y - 1100, BaseCharFull.transform.localPosition.z);
			BaseCharFull.transform.localScale = data.Scale;
		}
		
		// MeshChar now refers to the main art mesh; the wait lasts its fade's LifeTime plus 0.25
		// seconds.
		UIEffectColor effColor = MeshChar.GetComponent<UIEffectColor>();
		effColor.StartAlpha(0.75f, 0, 1);
		yield return new WaitForSeconds(effColor.LifeTime + 0.25f);
		
		Transform gacha = SkillMediumIcon.transform.Find("Gacha_Effect01_Prefab");
		if(gacha == null)
		{
			GameObject GachaEffect_GO = (GameObject)Instantiate(GachaEffect01Prefab);
			GachaEffect_GO.name = "Gacha_Effect01_Prefab";
			gacha = SkillMediumIcon.transform.Find("Gacha_Effect");
			GachaEffect_GO.transform.parent = gacha.transform.parent;
			GachaEffect_GO.transform.localPosition = gacha.transform.localPosition;
			GachaEffect_GO.transform.localScale = gacha.transform.localScale;
			gacha = GachaEffect_GO.transform;
		}
		gacha.gameObject.SetActive(false);
		gacha.GetComponent<Animation>().Play("Gacha_D_EFF01");
		
		yield return null;
		
		gacha.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(0.75f);
		
		// Hides the icon's element, picture and background once its burst has played.
		SkillMediumIcon.transform.Find("Element").gameObject.SetActive(false);
		SkillMediumIcon.transform.Find("Icon").gameObject.SetActive(false);
		SkillMediumIcon.transform.Find("BG").gameObject.SetActive(false);
		
		yield return new WaitForSeconds(1.0f);
		
		UIFadeInOut iconFade = SkillMediumIcon.GetComponent<UIFadeInOut>();
		// The icon moves from the art's y to that y plus half the art texture height, at speed
		// 2000. With y 0 and a 1024-high texture it ends at 512; a missing texture gives a move of
		// zero length.
		iconFade.MoveEffectV(BaseCharFull.transform.localPosition.y, BaseCharFull.transform.localPosition.y + (MeshChar.material.mainTexture != null ? MeshChar.material.mainTexture.height : 0) * 0.5f, 2000, false);
		while(!iconFade.IsMoveEnd()) yield return null;
		SkillMediumIcon.SetActive(false);
		
		// The art gets a scale effect with target 1.1, and 0.05 seconds later its glow copy gets
		// one with target 1.3. The glow is hidden one second after the hit effect.
		BaseCharFull.transform.Find("CharFull").GetComponent<UIFadeInOut>().ScaleEffect(1, 1.1f, 5f, false);
		
		yield return new WaitForSeconds(0.05f);
		
		GameObject charFullEff = CharLayer.transform.Find("CharFull/CharFullEff").gameObject;
		charFullEff.SetActive(true);
		charFullEff.GetComponent<UIFadeInOut>().ScaleEffect(1, 1.3f, 5.5f, false);

		Transform gacha02 = BaseCharFull.transform.Find("Gacha_Effect01_Prefab");
		if(gacha02 == null)
		{
			GameObject GachaEffect_GO = (GameObject)Instantiate(GachaEffect01Prefab);
			GachaEffect_GO.name = "Gacha_Effect01_Prefab";
			gacha02 = BaseCharFull.transform.Find("Gacha_Effect");
			GachaEffect_GO.transform.parent = gacha02.transform.parent;
			GachaEffect_GO.transform.localPosition = gacha02.transform.localPosition;
			GachaEffect_GO.transform.localScale = gacha02.transform.localScale;
			gacha02 = GachaEffect_GO.transform;
		}
		
		// The burst sits at 40% of the texture height, for example 409.6 for a 1024-high texture,
		// with x set to the negated offset of the art's parent. The hit effect below uses the same
		// spot.
		Vector3 vGacha = gacha02.localPosition;
		vGacha.x = -MeshChar.transform.parent.localPosition.x;
		vGacha.y = (MeshChar.material.mainTexture != null ? MeshChar.material.mainTexture.height : 0) * 0.4f;
		gacha02.localPosition = vGacha;
		
		gacha02.gameObject.SetActive(false);
		gacha02.GetComponent<Animation>().Play("Gacha_A_Eff01");
		yield return null;
		
		gacha02.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(0.2f);
		
		GameObject hitEffect = BaseCharFull.transform.Find("HitEffect").gameObject;
		Vector3 vhit = hitEffect.transform.localPosition;
		vhit.x = -MeshChar.transform.parent.localPosition.x;
		vhit.y = (MeshChar.material.mainTexture != null ? MeshChar.material.mainTexture.height : 0) * 0.4f;
		hitEffect.transform.localPosition = vhit;
		
		hitEffect.SetActive(true);
		
		yield return new WaitForSeconds(1.0f);
		
		charFullEff.SetActive(false);
		
		// Each skill panel moves down by half of height, and the confirm group is placed 750 units
		// below the old panel.
		OldSkillLayer.transform.localPosition += new Vector3(0,height * -0.5f, 0);
		NewSkillLayer.transform.localPosition += new Vector3(0,height * -0.5f, 0);
		CharEffectTnSkillLayer.transform.Find("Confirm").transform.localPosition = OldSkillLayer.transform.localPosition - new Vector3(0,750,0);
		OldSkillLayer.SetActive(true);
		// The old panel shows the character's current skill at its current level.
		LoadTerrainSkill(OldSkillLayer, BaseCharData.terrainSkillID, BaseCharData.terrainSkillLevel);
		
		UIFadeInOut fade = OldSkillLayer.GetComponent<UIFadeInOut>();
		fade.ScaleEffect(0.1f, false);
		while(!fade.IsScaleEnd()) yield return null;
		
		yield return new WaitForSeconds(0.5f);
		
		GameObject Effect = CharEffectTnSkillLayer.transform.Find("rankingUp").gameObject;
		// The level-up cue plays only when the offered skill is the current one and its level is
		// at most 4, so one more level stays within the cap of 5.
		if(BaseCharData.terrainSkillID == newSkill && (BaseCharData.terrainSkillLevel + 1) <= 5)
		{
			Effect.SetActive(true);
			
			fade = Levelup.GetComponent<UIFadeInOut>();
			
			Vector3 pos = OldSkillLayer.transform.localPosition;
			pos.z = -15;
			Levelup.SetActive(true);
			// LevelUp moves from 50 units below the old panel to 50 above it, while the rankingUp
			// effect sits 100 units above the panel.
			fade.MoveEffectV(pos.y - 50, pos.y + 50, 1000.0f, false);
			pos.y += 100;
			Effect.transform.localPosition = pos;
			
			// Each of the eight T children fades in over 0.5 seconds, then fades out over 0.7
			// seconds.
			for(int i = 1; i <= 8; ++i)
			{
				UIEffectColor color = Levelup.transform.Find("T" + i).GetComponent<UIEffectColor>();
				color.ColorStart.a = 0;
				color.ColorEnd.a = 1;
				color.LifeTime = 0.5f;
				color.ReStart();
			}
			
			yield return new WaitForSeconds(0.5f);
			
			for(int i = 1; i <= 8; ++i)
			{
				UIEffectColor color = Levelup.transform.Find("T" + i).GetComponent<UIEffectColor>();
				color.ColorStart.a = 1;
				color.ColorEnd.a = 0;
				color.LifeTime = 0.7f;
				color.ReStart();
			}
			
			while(!fade.IsMoveEnd()) yield return null;
		}
		
		NewSkillLayer.SetActive(true);
		// Sets the new panel's level: 0 for a different skill, otherwise one above the current
		// level, capped at 5. Level 3 gives 4; level 5 stays 5.
		int level = (BaseCharData.terrainSkillID != newSkill) ? 0 : ((BaseCharData.terrainSkillLevel + 1 > 5) ? 5 : BaseCharData.terrainSkillLevel + 1);
		LoadTerrainSkill(NewSkillLayer, newSkill, level);
		fade = NewSkillLayer.GetComponent<UIFadeInOut>();
		// The new panel slides down 375 units at the default speed.
		fade.MoveEffectV(NewSkillLayer.transform.localPosition.y, NewSkillLayer.transform.localPosition.y - 375, UIFadeInOut.DefSpeed, false);
		while(!fade.IsMoveEnd()) yield return null;
		
		// For the same skill, Confirm1 is shown, preceded by the rankingUp effect when the level
		// is already 5, with text chosen by that level. For a different skill, the effect plays
		// for 2 seconds and then Confirm offers the choice between the skills.
		if(BaseCharData.terrainSkillID == newSkill)
		{
			if(BaseCharData.terrainSkillLevel == 5)
			{
				Effect.SetActive(true);
				
				Vector3 pos = NewSkillLayer.transform.localPosition;
				pos.y -= 50;
				pos.z = -15;
				Effect.transform.localPosition = pos;
				
				yield return new WaitForSeconds(2f);
			}
			
			Confirm1.SetActive(true);
			Confirm1.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, false);
			if(BaseCharData.terrainSkillLevel == 5)
			{
				Confirm1.transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(419), 18);
			}
			else
			{
				Confirm1.transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(412), 18);
			}
			
		}
		else
		{
			Effect.SetActive(true);
			
			Vector3 pos = NewSkillLayer.transform.localPosition;
			pos.y -= 50;
			pos.z = -15;
			Effect.transform.localPosition = pos;
			
			yield return new WaitForSeconds(2f);


			Confirm.SetActive(true);
			Confirm.transform.Find("Text").GetComponent<TextMesh>().text =  StringCommand.LimitMultiLine(ST.sys(413), 18);
			Confirm.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, false);
		}
	}
	
	/// <summary>
	/// Fills one skill panel: a title with a level suffix, a description, and the 3x3 grid of
	/// source and target cells. Level 0 adds no suffix and leaves the value uncoloured; level 5
	/// reads Lv.Max.
	/// </summary>
	private void LoadTerrainSkill(GameObject go, int TnSkill, int level)
	{
		
		string strLv = string.Empty;
		
		if(level == 5)
		{
			strLv = " Lv.Max";
		}
		else if(level > 0)
		{
			strLv = " Lv." + level;
		}
		
		// The title and description are string table entries at the skill ID plus 800000 and plus
		// 900000.
		go.transform.Find("AreaName").GetComponent<TextMesh>().text =  ST.s(TnSkill + 800000) + strLv;
		
		// The shown value is the support skill's displayValue plus level, so a displayValue of 10
		// at level 3 shows 13, in green.
		string desc = (((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(TnSkill)).displayValue + level).ToString();
		if(level > 0)
		{
			desc = "<color=#00F000FF>" + desc + "</color>";
		}
		desc = string.Format(ST.s(TnSkill + 900000), desc);
		
		// Skill ID 0 leaves the description blank.
		go.transform.Find("AreaDes").GetComponent<TextMesh>().text = (TnSkill == 0) ? string.Empty : StringCommand.LimitMultiLine(desc, 12);
		
		// Grid cells 0 to 8 are indexed as (col - 1) * 3 + (row - 1). A row condition marks one
		// cell in each column, so row 2 marks 1, 4 and 7. A column condition marks three
		// consecutive cells, so col 2 marks 3, 4 and 5. A pos condition marks cell pos - 1.
		bool[] SourceAry = new bool[9];
		bool[] TargetAry = new bool[9];
		AS_SkillDefine define = AS_SkillTable.Instance.GetSkillDefine(TnSkill);
		foreach(AS_SkillCondition SkillCondition in define.sourceCondition)
		{
			if(typeof(AS_RowCondition) == SkillCondition.GetType())
			{
				int i = ((AS_RowCondition)SkillCondition).row - 1;
				SourceAry[i] = SourceAry[i + 3] = SourceAry[i + 6] = true;
			}
			else if(typeof(AS_ColCondition) == SkillCondition.GetType())
			{
				int i = (((AS_ColCondition)SkillCondition).col - 1) * 3;
				SourceAry[i] = SourceAry[i + 1] = SourceAry[i + 2] = true;
			}
			else if(typeof(AS_PosCondition) == SkillCondition.GetType())
			{	
				SourceAry[((AS_PosCondition)SkillCondition).pos - 1] = true;
			}
			
		}
		
		// Target conditions use the same mapping but are each tested separately, and an HP or
		// unit-type condition marks every cell.
		TargetAry = new bool[9];
		foreach(AS_SkillCondition SkillCondition in define.targetCondition)
		{
			
			if(typeof(AS_RowCondition) == SkillCondition.GetType())
			{
				int i = ((AS_RowCondition)SkillCondition).row - 1;
				TargetAry[i] = TargetAry[i + 3] = TargetAry[i + 6] = true;
			}
			if(typeof(AS_ColCondition) == SkillCondition.GetType())
			{
				int i = (((AS_ColCondition)SkillCondition).col - 1) * 3;
				TargetAry[i] = TargetAry[i + 1] = TargetAry[i + 2] = true;
			}
			if(typeof(AS_PosCondition) == SkillCondition.GetType())
			{	
				TargetAry[((AS_PosCondition)SkillCondition).pos - 1] = true;
			}
			if(typeof(AS_HPUnderCondition) == SkillCondition.GetType()
				|| typeof(AS_HPOverCondition) == SkillCondition.GetType()
					|| typeof(AS_UnitTypeCondition) == SkillCondition.GetType())
			{
				for(int i = 0 ; i < TargetAry.Length ; ++i)
				{
					TargetAry[i] = true;
				}
			}
			
		}
		
		Transform Slot3x3 = go.transform.Find("Slot3x3");
		for(int i = 0 ; i < TargetAry.Length ; ++i)
		{
			// Slots show the target cells. Jewels show the source cells, or the target cells when
			// the skill has no source conditions.
			tk2dSprite icon = Slot3x3.Find("Slot" + i).GetComponent<tk2dSprite>();
			icon.gameObject.SetActive(TargetAry[i]);
			icon.SetSprite("SkillGrid_Blue");
			
			Slot3x3.Find("jewel" + i).gameObject.SetActive((define.sourceCondition.Count == 0) ? TargetAry[i] : SourceAry[i]);
			
		}
		
	}
	
	/// <summary>
	/// Hides the layer, restores the bars, destroys the layer and only then runs the callback, so
	/// instance is already null when the callback runs.
	/// </summary>
	private void ExitButton()
	{
		
		CharEffectTnSkillLayer.SetActive(false);

		if(TopBarLayer != null) TopBarLayer.gameObject.SetActive(true);
		if(MainButtonBar != null) MainButtonBar.gameObject.SetActive(true);
		
		DestroyUI();
		
		if(CallBack != null)
		{
			CallBack();
		}
		
	}
	
	/// <summary>
	/// Accepts the higher level of the same skill; UseNewSkill is set to true so the request sends
	/// NewSkillID.
	/// </summary>
	private void SkillLevelUpButton()
	{
		if(TimeStamp == 0)
		{
			ExitButton();
			return;
		}
		
		UseNewSkill = true;
		
		AS_Client.NewSeqNo();
		ClientTerrainSkill();
		
	}
	
	/// <summary>
	/// Records the choice and swaps Confirm for the second step, Confirm2, which CancelButton swaps
	/// back. Text2 is filled only on this path.
	/// </summary>
	private void UseNewSkillButton()
	{
		UseNewSkill = true;

		
		Confirm.SetActive(false);
		Confirm2.SetActive(true);
		Confirm2.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, false);
		Confirm2.transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(414), 18);
		Confirm2.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(415), 18);
	}
	
	/// <summary>
	/// Records that the current skill is kept; Text2 is cleared because this path has no second
	/// line.
	/// </summary>
	private void UseOldSkillButton()
	{
		UseNewSkill = false;
		
		Confirm.SetActive(false);
		Confirm2.SetActive(true);
		Confirm2.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, false);
		Confirm2.transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(416), 18);
		Confirm2.transform.Find("Text2").GetComponent<TextMesh>().text = string.Empty;
	}
	
	private void CancelButton()
	{
		Confirm.SetActive(true);
		Confirm.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, false);
		Confirm2.SetActive(false);
	}
	
	/// <summary>
	/// The final confirmation sends the request with whatever UseNewSkill holds, unless the
	/// timestamp is zero.
	/// </summary>
	private void ConfirmButton()
	{
		if(TimeStamp == 0)
		{
			ExitButton();
			return;
		}
		
		AS_Client.NewSeqNo();
		ClientTerrainSkill();
	}
	
	public void ClientTerrainSkill()
	{
		StartCoroutine(SendClientTerrainSkill());
	}
	
	/// <summary>
	/// Sends the UID, timestamp and chosen skill, then polls for a reply once per frame. On a
	/// timeout or a reply that fails to parse, ClientTerrainSkill is handed to the reconnect prompt
	/// as the retry and this run ends, so each retry sends the request again from the start.
	/// </summary>
	IEnumerator SendClientTerrainSkill()
	{
		AS_ClientCharConfirmTerrain command = new AS_ClientCharConfirmTerrain();
		
		// skillOld keeps the skill as it was before the request, and the message chosen after a
		// successful reply compares that value with NewSkillID.
		int skill = NewSkillID;
		int skillOld = 0;
		
		AS_CharData CharData;
		CharData = AS_GlobalData.Instance.FindCharByUID(CharUID);
		if(CharData != null)
		{
			if(UseNewSkill == false) skill = CharData.terrainSkillID;
			skillOld = CharData.terrainSkillID;
		}
		else
		{
			AS_Log.Log("Error no find char UID " + CharUID);
		}
		
		AS_Log.Log("AS_ClientCharConfirmTerrain : " +CharUID + " " + TimeStamp + " " + skill);
		command.Execute(CharUID, TimeStamp, skill);
		
		do
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientTerrainSkill, null);
				yield break;
			}
			
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientTerrainSkill, null);
			yield break;
		}
		
		if(command.result == true)
		{

			Confirm2.SetActive(false);

			CharData = AS_GlobalData.Instance.FindCharByUID(CharUID);
			if(CharData != null)
			{
				// For the same skill, a message appears only when the level read after the reply
				// is below 5. Otherwise the message depends on which skill was kept.
				if(skillOld == NewSkillID)
				{
					if(CharData.terrainSkillLevel < 5) AS_MessageClass.ShowSys(420);
				}
				else
				{
					AS_MessageClass.ShowSys(UseNewSkill ? 417 : 418);
				}
			}
			
			yield return new WaitForSeconds(1);
			
			ExitButton();

		}
		else
		{
			// On failure the server's prompt is shown and the layer and Confirm2 stay open, so the
			// buttons can be used again.
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			AS_Log.Error("Fail");
		}
	}
}
