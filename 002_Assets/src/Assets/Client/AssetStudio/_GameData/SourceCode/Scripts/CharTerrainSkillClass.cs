/*
 * Runs a screen where the player picks a base character from the shared character list, then a
 * material character, views the base's stats and terrain-skill grid with the cost, and sends a
 * terrain-skill request to the server. Control moves through callbacks. Show puts the character
 * list in one mode with UIDSelectCallBack, and SlotButtonClick switches it to the other mode with
 * StuffUIDSelectCallBack; each callback reactivates this layer and slides its panels in. The base
 * UID is kept in AS_GlobalData.Instance.CharUIDSelect and the material UID in CharUIDsSelect[0],
 * and Show and BackButtonClick zero both. ExecuteTerrainSkill validates and sends the request, and
 * on success the effect screen returns through EffectCallBack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// One live copy is reachable through the static instance, which Awake sets and OnDestroy or
/// DestroyUI clears.
/// </summary>
public class AS_CharTerrainSkillClass : MonoBehaviour
{
	public GameObject  CharTerrainSkillLayer = null;	

	/// <summary>
	/// The same title object is shared with the character list, since Awake assigns it to both
	/// classes.
	/// </summary>
	GameObject TitleLayer = null;
	UIFadeInOut InfoFade = null;
	UIFadeInOut InfoSkillFade = null;	
	UIFadeInOut PayFade = null;
	UIFadeInOut StuffSlotFade = null;

	tk2dTextMesh TextMeshExpense = null;
	/// <summary>
	/// Cost of the current base and material pair, set by Stuff and compared against player money
	/// in ExecuteTerrainSkill.
	/// </summary>
	int TotalExpense = 0;

	/// <summary>
	/// Set while HideEffect runs so repeated Hide calls do not start a second slide-out.
	/// </summary>
	bool WaitFade = false;

	tk2dSpriteCollectionData CollectionData = null;

	public static AS_CharTerrainSkillClass instance = null;

	/// <summary>
	/// Caches the fade panels and the expense text by child path, so the prefab must contain Title,
	/// Info, InfoSkill, Pay/Expense and StuffSlot. It also allocates the shared selection array
	/// that Show and BackButtonClick later zero.
	/// </summary>
	void Awake()
	{
		instance = this;
		TitleLayer = AS_CharacterListTnSkillClass.instance.TitleLayer = CharTerrainSkillLayer.transform.Find("Title").gameObject;

		Transform t = CharTerrainSkillLayer.transform.Find("Info");
		InfoFade = t.GetComponent<UIFadeInOut>();

		t = CharTerrainSkillLayer.transform.Find("InfoSkill");
		InfoSkillFade = t.GetComponent<UIFadeInOut>();

		t = CharTerrainSkillLayer.transform.Find("Pay");
		PayFade = t.GetComponent<UIFadeInOut>();
		TextMeshExpense = t.Find("Expense").GetComponent<tk2dTextMesh>();

		t = CharTerrainSkillLayer.transform.Find("StuffSlot");
		StuffSlotFade = t.GetComponent<UIFadeInOut>();

		AS_GlobalData.Instance.CharUIDsSelect = new int[AS_Define.MAX_SELECT];
	}

	void Start()
	{
		CharTerrainSkillLayer.transform.Find("StuffSlot/DesDefault").GetComponent<TextMesh>().text = ST.sys(411);

		// Resets a static counter shared by all AS_AssetsBundleLoaderClass users before any
		// loading starts here.
		AS_AssetsBundleLoaderClass.Count = 0;
		StartCoroutine(LoadCollectionData());
	}

	/// <summary>
	/// Polls once per frame until the character list exists and has its sprite collection, because
	/// every sprite set below comes from that collection.
	/// </summary>
	IEnumerator LoadCollectionData()
	{
		while (AS_CharacterListTnSkillClass.instance == null || AS_CharacterListTnSkillClass.instance.CollectionData == null)
		{
			yield return null;
		}
					
		AS_EditorSetSprite.SetSprite(CharTerrainSkillLayer, "InfoSkill/AreaIcon"
																	,	AS_CharacterListTnSkillClass.instance.CollectionData
																	,	"Landskill");
		AS_EditorSetSprite.SetSprite(CharTerrainSkillLayer, "InfoSkill/Title"
																	,	AS_CharacterListTnSkillClass.instance.CollectionData
																	,	"landskill-text");
		AS_EditorSetSprite.SetSprite(CharTerrainSkillLayer, "Pay/ChangeButton/ButtonGraphic/Sprite"
																	,	AS_CharacterListTnSkillClass.instance.CollectionData
																	,	"bu_changestart");

		AS_EditorSetSprite.SetSprite(CharTerrainSkillLayer, "Pay/Text"
																	,	AS_CharacterListTnSkillClass.instance.CollectionData
																	,	"Expense2");
																	
		AS_EditorSetSprite.SetSprite(CharTerrainSkillLayer, "StuffSlot/TitleBG/Text"
																	,	AS_CharacterListTnSkillClass.instance.CollectionData
																	,	"landskillmaterial_title");

		// The four stat labels are looked up under Info/BG, so they use the Transform overload
		// rather than a path from the layer root.
		Transform info = CharTerrainSkillLayer.transform.Find ("Info/BG");
		AS_EditorSetSprite.SetSprite (info
										, "TextType1"
										, AS_CharacterListTnSkillClass.instance.CollectionData
										, "text_hp");
		AS_EditorSetSprite.SetSprite (info
										, "TextType2"
										, AS_CharacterListTnSkillClass.instance.CollectionData
										, "text_atk");
		AS_EditorSetSprite.SetSprite (info
										, "TextType3"
										, AS_CharacterListTnSkillClass.instance.CollectionData
										, "text_hel");
		AS_EditorSetSprite.SetSprite (info
										, "TextType4"
										, AS_CharacterListTnSkillClass.instance.CollectionData
										, "text_def");
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// The character list is created first because Awake reads
	/// AS_CharacterListTnSkillClass.instance. If instance is already set, no second layer is
	/// instantiated; the new one starts inactive under the main UI anchor.
	/// </summary>
	static public void CreateUI()
	{
		AS_CharacterListTnSkillClass.CreateUI();

		if (instance == null)
		{
			GameObject goPre = (GameObject)Resources.Load("UIPrefabs/CharTerrainSkillLayer", typeof(GameObject)) as GameObject;
			GameObject go = (GameObject)GameObject.Instantiate(goPre);
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = goPre.transform.localPosition;
			go.SetActive(false);
		}		
	}

	/// <summary>
	/// Tears down in the reverse order of CreateUI: this layer first, then the character list.
	/// </summary>
	static public void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.CharTerrainSkillLayer);
			instance = null;
		}

		AS_CharacterListTnSkillClass.DestroyUI();
	}
	
	/// <summary>
	/// Starts a fresh round by clearing cost and both selections, then hands control to the
	/// character list with UIDSelectCallBack. This layer stays inactive until that callback fires.
	/// </summary>
	public void Show()
	{
		TotalExpense = 0;
		TextMeshExpense.text = "0";
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
		{
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
		}

		AS_CharacterListTnSkillClass.instance.Mode(false, UIDSelectCallBack);
		AS_BackBarClass.Show(TitleLayer);

		CharTerrainSkillLayer.SetActive(false);
	}

	/// <summary>
	/// Info and InfoSkill slide in horizontally and StuffSlot slides in vertically. Pay is moved to
	/// y = -1000 right away and only starts moving in coShowEffect after 0.2 s, so it does not
	/// appear early at its old position.
	/// </summary>
	void ShowEffect()
	{
		InfoFade.MoveEffect(-1100, 0);
		InfoSkillFade.MoveEffect(1000, 0);
		StuffSlotFade.MoveEffectV(-1000, 0);
		
		Vector3 pos = PayFade.transform.localPosition;
		pos.y = -1000;
		PayFade.transform.localPosition = pos;

		StartCoroutine(coShowEffect());
	}

	IEnumerator coShowEffect()
	{
		yield return new WaitForSeconds(0.2f);
		PayFade.MoveEffectV(-1000, 0);
	}

	/// <summary>
	/// The title is moved back under this layer before hiding so it is destroyed with it. If the
	/// layer is inactive, the character list is still on screen, so hiding is passed to it instead.
	/// </summary>
	public void Hide()
	{
		TitleLayer.transform.parent = CharTerrainSkillLayer.transform;
		TitleLayer.gameObject.SetActive(false);

		if (CharTerrainSkillLayer.activeSelf)
		{
			if (WaitFade) return;
			WaitFade = true;
			StartCoroutine(HideEffect());
		}
		else
		{
			AS_CharacterListTnSkillClass.instance.Hide();
		}
	}

	IEnumerator HideEffect()
	{
		InfoFade.MoveEffect(0, -1100);
		InfoSkillFade.MoveEffect(0, 1000);
		StuffSlotFade.MoveEffectV(0, -1000);
		PayFade.MoveEffectV(0, -1000);

		AS_BackBarClass.Hide();

		// Only InfoFade's movement is awaited; the other panels are started at the same moment.
		while (!InfoFade.IsMoveEnd())
		{
			yield return null;
		}

		WaitFade = false;
		CharTerrainSkillLayer.SetActive(false);
		// HideComplete on the main button bar runs only after the slide-out has finished.
		AS_MainButtonBarClass.instance.HideComplete();
	}

	/// <summary>
	/// Called by the character list after the base pick. Info and Stuff(0) run only when a UID
	/// above zero was chosen, so a cancel reopens the panels with their previous content.
	/// </summary>
	public void UIDSelectCallBack()
	{
		CharTerrainSkillLayer.SetActive(true);

		if (AS_CharacterListTnSkillClass.instance.charUIDSelected > 0)
		{
			AS_GlobalData.Instance.CharUIDSelect = AS_CharacterListTnSkillClass.instance.charUIDSelected;

			Info(AS_GlobalData.Instance.CharUIDSelect);
			Stuff(0);
		}

		ShowEffect();
		AS_BackBarClass.Show(BackButtonClick, TitleLayer);
	}

	/// <summary>
	/// Called after the material pick. On cancel, CharUIDsSelect[0] and the material panel keep
	/// their earlier values.
	/// </summary>
	public void StuffUIDSelectCallBack()
	{
		CharTerrainSkillLayer.SetActive(true);

		if (!AS_CharacterListTnSkillClass.instance.CancelSelect)
		{
			AS_GlobalData.Instance.CharUIDsSelect[0] = AS_CharacterListTnSkillClass.instance.charUIDSelected;
			Stuff(AS_GlobalData.Instance.CharUIDsSelect[0]);
		}

		ShowEffect();
		AS_BackBarClass.Show(BackButtonClick, TitleLayer);
	}

	public void SlotButtonClick()
	{		
		// Mode true with this callback makes the next list pick a material, not a base.
		AS_CharacterListTnSkillClass.instance.Mode(true, StuffUIDSelectCallBack);
		AS_BackBarClass.Show(AS_CharacterListTnSkillClass.instance.ButtonBack, TitleLayer);

		CharTerrainSkillLayer.SetActive(false);
	}

	/// <summary>
	/// Clears both selections before sliding out, then reopens the list for a new base pick.
	/// </summary>
	public void BackButtonClick()
	{
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
		{
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
		}

		StartCoroutine(BackButtonEffect());
	}

	IEnumerator BackButtonEffect()
	{	
		InfoFade.MoveEffect(0, -1100);
		InfoSkillFade.MoveEffect(0, 1000);
		StuffSlotFade.MoveEffectV(0, -1000);
		PayFade.MoveEffectV(0, -1000);

		AS_BackBarClass.Hide();

		while (!InfoFade.IsMoveEnd())
		{
			yield return null;
		}
		
		AS_CharacterListTnSkillClass.instance.Mode(false, UIDSelectCallBack);
		AS_BackBarClass.Show(TitleLayer);

		CharTerrainSkillLayer.SetActive(false);
	}

	/// <summary>
	/// Fills the Info panel (name, element, cost, level stats, stars, cut-in) and the InfoSkill
	/// panel for one character. It returns early and logs if either the character or its definition
	/// is missing, leaving the old text in place.
	/// </summary>
	void Info(int UID)
	{
		AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(UID);
		if (charData == null)
		{
			AS_Log.Log("no find Char UID" + UID);
			return ;
		}

		AS_CharacterDefine cdefine = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
		if (cdefine == null)
		{
			AS_Log.Log("no find Char Define " + charData.ID);
			return ;
		}
		
		// Any earlier material description is cleared and the default hint is shown until Stuff
		// sets a material.
		CharTerrainSkillLayer.transform.Find("StuffSlot/Des").GetComponent<TextMesh>().text = string.Empty;	
		CharTerrainSkillLayer.transform.Find("StuffSlot/DesDefault").gameObject.SetActive(true);

		Transform tf = CharTerrainSkillLayer.transform.Find("Info");
		TextMesh text = tf.Find("Name").GetComponent<TextMesh>();
		TextMesh Shd = tf.Find("NameShd").GetComponent<TextMesh>();
		// Thai names get smaller text and are wrapped with LimitMultiLine at 12; other languages
		// use the raw string at 600000 plus the character ID.
		if (AS_ProjectSetting.Instance.localization == AS_Localization.Thai)
		{
			Shd.characterSize = text.characterSize = 8;
			Shd.lineSpacing = text.lineSpacing = .75f;
			text.text = Shd.text = StringCommand.LimitMultiLine(ST.s(600000 + charData.ID), 12);
		}
		else
		{
			text.text = Shd.text = ST.s(600000 + charData.ID);
		}

		string[] ElementList = { "ele_light", "ele_fire", "ele_water", "ele_wind", "ele_light", "ele_dark" };
		tf.Find("Element").GetComponent<tk2dSprite>().SetSprite(ElementList[(int)cdefine.element1]);

		tf.Find("Cost").GetComponent<tk2dTextMesh>().text = cdefine.cost.ToString();

		AS_LevelStat stat = AS_LevelTable.Instance.GetLevelTable(charData.ID).stat[charData.level];
		tf.Find("Hp").GetComponent<tk2dTextMesh>().text = stat.HP.ToString();
		tf.Find("Atk").GetComponent<tk2dTextMesh>().text = stat.ATK.ToString();
		tf.Find("Def").GetComponent<tk2dTextMesh>().text = stat.DEF.ToString();
		tf.Find("Rej").GetComponent<tk2dTextMesh>().text = stat.HEL.ToString();

		tf.Find("Level").GetComponent<tk2dTextMesh>().text = charData.level.ToString() + "/" + cdefine.maxLevel;

		Transform tstar = tf.Find("Star");
		// Exactly eight star objects are expected; the first rare of them are shown, so rare 3
		// shows Star_0 through Star_2.
		for (int i = 0; i < 8; i++)
		{
			tstar.transform.Find("Star_" + i).gameObject.SetActive(i < cdefine.rare);
		}

		StartCoroutine(LoadCutIn(charData.ID));

		tf = CharTerrainSkillLayer.transform.Find("InfoSkill");
		string lv = string.Empty;
		// A terrainSkillLevel of 5 shows " Lv.Max", 1 to 4 show " Lv.n", and 0 adds nothing.
		if (charData.terrainSkillLevel == 5)
		{
			lv = " Lv.Max";
		}
		else if (charData.terrainSkillLevel > 0)
		{
			lv = " Lv." + charData.terrainSkillLevel;
		}
		tf.Find("AreaName").GetComponent<TextMesh>().text = ST.s(800000 + charData.terrainSkillID) + lv;

		string text2 = string.Empty;
		if (charData.terrainSkillID != 0)
		{
			// The shown number is the skill's displayValue plus the level, so displayValue 10 at
			// level 2 gives 12. It is coloured green only when the level is above zero, then
			// placed into the format string at 900000 plus the skill ID.
			float value = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(charData.terrainSkillID)).displayValue + (float)charData.terrainSkillLevel;
			text2 = value.ToString();
			if(charData.terrainSkillLevel > 0)
			{
				text2 = "<color=#00F000FF>" + text2 + "</color>";
			}
			text2 = string.Format(ST.s(900000 + charData.terrainSkillID), text2);
		}
		tf.Find("AreaDes").GetComponent<TextMesh>().text = charData.terrainSkillID != 0 ? StringCommand.LimitMultiLine(text2, 8) : string.Empty;

		if (charData.terrainSkillID != 0)
		{
			tf = tf.Find("Slot3x3");

			// The 3x3 grid is indexed as (col - 1) * 3 + (row - 1). Row 2 marks cells 1, 4 and 7,
			// column 3 marks cells 6, 7 and 8, and position 5 marks cell 4.
			bool[] sourceTerrain = new bool[9];
			bool[] targetTerrain = new bool[9];

			AS_SkillDefine skilldefine = AS_SkillTable.Instance.GetSkillDefine(charData.terrainSkillID);
	
			foreach (AS_SkillCondition condition in skilldefine.sourceCondition)
			{
				if (typeof(AS_RowCondition) == condition.GetType())
				{
					int i = ((AS_RowCondition)condition).row - 1;
					sourceTerrain[i] = sourceTerrain[i + 3] = sourceTerrain[i + 6] = true;
				}
				else if (typeof(AS_ColCondition) == condition.GetType())
				{
					int i = (((AS_ColCondition)condition).col - 1) * 3;
					sourceTerrain[i] = sourceTerrain[i + 1] = sourceTerrain[i + 2] = true;
				}
				else if (typeof(AS_PosCondition) == condition.GetType())
				{
					sourceTerrain[((AS_PosCondition)condition).pos - 1] = true;
				}
			}

			targetTerrain = new bool[9] {false, false, false, false, false, false, false, false, false};
			foreach (AS_SkillCondition condition in skilldefine.targetCondition)
			{
				if (typeof(AS_RowCondition) == condition.GetType())
				{
					int i = ((AS_RowCondition)condition).row - 1;
					targetTerrain[i] = targetTerrain[i + 3] = targetTerrain[i + 6] = true;
				}
				if (typeof(AS_ColCondition) == condition.GetType())
				{
					int i = (((AS_ColCondition)condition).col - 1) * 3;
					targetTerrain[i] = targetTerrain[i + 1] = targetTerrain[i + 2] = true;
				}
				if (typeof(AS_PosCondition) == condition.GetType())
				{
					targetTerrain[((AS_PosCondition)condition).pos - 1] = true;
				}
				// HP-based and unit-type conditions do not name a position, so every cell is
				// marked as a target.
				if (typeof(AS_HPUnderCondition) == condition.GetType() || typeof(AS_HPOverCondition) == condition.GetType() || typeof(AS_UnitTypeCondition) == condition.GetType())
				{
					for (int i = 0; i < targetTerrain.Length; i++)
					{
						targetTerrain[i] = true;
					}
				}
			}
			 
			for (int i = 0; i < targetTerrain.Length; i++)
			{
				tk2dSprite ss = tf.Find("Slot" + i).GetComponent<tk2dSprite>();
				ss.gameObject.SetActive(targetTerrain[i]);
				ss.SetSprite("SkillGrid_Blue");

				// Jewels show the source cells, or the target cells when the skill has no source
				// conditions.
				tf.Find("jewel" + i).gameObject.SetActive(skilldefine.sourceCondition.Count == 0 ? targetTerrain[i] : sourceTerrain[i]);
			}
		}
	}

	/// <summary>
	/// With a nonzero UID, shows the material's description, element cover and icon, and recomputes
	/// TotalExpense from both selections. With UID 0, it clears the slot and resets the cost to 0.
	/// </summary>
	void Stuff(int UID)
	{
		Transform tf = CharTerrainSkillLayer.transform.Find("StuffSlot");
		TextMesh text = tf.Find("Des").GetComponent<TextMesh>();
		tk2dSprite elemt = tf.Find("Cover").GetComponent<tk2dSprite>();
		GameObject icon = tf.Find("Icon").gameObject;

		if (UID != 0)
		{
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(UID);
			if (charData == null)
			{
				AS_Log.Log("no find Char UID" + UID);
				return ;
			}

			AS_CharacterDefine cdefine = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
			if (cdefine == null)
			{
				AS_Log.Log("no find Char Define " + charData.ID);
				return ;
			}
			
			text.text = StringCommand.LimitMultiLine(ST.s(1600000 + charData.ID), 15);
			CharTerrainSkillLayer.transform.Find("StuffSlot/DesDefault").gameObject.SetActive(false);

			elemt.SetSprite(AS_Define.ParseElement(cdefine.element1, cdefine.spCard));
			elemt.gameObject.SetActive(true);

			// Expense reads the base UID and the whole selection array, so CharUIDsSelect[0] must
			// already hold the material when this runs.
			TotalExpense = AS_CharacterUpgrade.Expense(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect);
			TextMeshExpense.text = TotalExpense.ToString();

			StartCoroutine(LoadCharIcon(charData.ID));
		}
		else
		{
			TotalExpense = 0;
			TextMeshExpense.text = "0";

			text.text = string.Empty;
			elemt.gameObject.SetActive(false);
			icon.SetActive(false);
		}
	}

	/// <summary>
	/// The icon is hidden while its bundle loads, so the previous icon does not show. Afterwards
	/// the renderer is enabled only if a texture actually arrived.
	/// </summary>
	IEnumerator LoadCharIcon(int ID)
	{
		Transform tf = CharTerrainSkillLayer.transform.Find("StuffSlot");
		MeshRenderer MeshIcon = tf.Find("Icon").GetComponent<MeshRenderer>();

		MeshIcon.GetComponent<Renderer>().enabled = false;
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.gameObject.SetActive(false);

		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(ID);
		while (!obj.Loaded)
		{
			yield return null;
		}

		MeshIcon.gameObject.SetActive(true);
		MeshIcon.material.mainTexture = obj.texture;
		MeshIcon.GetComponent<Renderer>().enabled = MeshIcon.material.mainTexture != null;
	}
	
	/// <summary>
	/// Nothing loads if CutIn has no MeshRenderer. The loader is reset both before and after, so no
	/// state is carried into the next request.
	/// </summary>
	IEnumerator LoadCutIn(int ID)
	{
		Transform tf = CharTerrainSkillLayer.transform.Find("Info");
		tf = tf.Find("CutIn");

		AS_AssetsBundleLoaderClass Loader = tf.GetComponent<AS_AssetsBundleLoaderClass>();
		Loader.Reset();

		{
			MeshRenderer mesh = tf.GetComponent<MeshRenderer>();
			if (mesh != null)
			{
				mesh.enabled = false;
				Loader.CharCutInFace(ID);
				do
				{
					yield return null;
				}
				while (!Loader.Loaded);

				mesh.enabled = true;
				mesh.material.color = new Color(1f, 1f, 1f, 1f);
				mesh.material.shader = Shader.Find("Unlit Texture Alpha Blended");
				mesh.material.mainTexture = Loader.texture;
				// The width is fixed at 500 and the height keeps the texture's aspect ratio, so a
				// 512x1024 texture gives a 500 x 1000 scale.
				float height = 500.0f * mesh.material.mainTexture.height / mesh.material.mainTexture.width;
				mesh.transform.localScale = new Vector3(500.0f, height, 1.0f);
			}
		}

		Loader.Reset();
	}

	/// <summary>
	/// Return point from the effect screen. It reloads the base's now-changed skill info and clears
	/// the consumed material by assigning 0 and passing the same 0 to Stuff, then checks
	/// achievements.
	/// </summary>
	public void EffectCallBack()
	{
		AS_AssetsBundleLoaderClass.Count = 0;

		CharTerrainSkillLayer.SetActive(true);
		Info(AS_GlobalData.Instance.CharUIDSelect);
		Stuff(AS_GlobalData.Instance.CharUIDsSelect[0] = 0);

		ShowEffect();
		AS_BackBarClass.Show(BackButtonClick, TitleLayer);

		StartCoroutine(SetAchievement());
	}

	IEnumerator SetAchievement()	//エフェクト後の処理待ち
	{
		if( AS_GlobalData.Instance.achievementEnabled ){
			List<string> completeMsg = new List<string>();
			
			List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
			// The N and T groups are checked first. The daily list is reset next, before the E
			// group is read.
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_N, AS_AchievementType.TERRAIN ) );
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_T, AS_AchievementType.TERRAIN ) );
			
			yield return StartCoroutine( CheckAchievemetDailyList() );
			newAchievement.AddRange( AS_AchievementsCheck.getUpdateByAdd( AS_AchievementType.GROUP_E, AS_AchievementType.TERRAIN ) );
	
			if( newAchievement.Count > 0 ){
				AS_AchievementState.SetAchievement( newAchievement , completeMsg );
				
				// Waits for AS_AchievementState to finish, which fills completeMsg, before any
				// result dialog is shown.
				while( !AS_AchievementState.instance.loaded ){
					yield return null;
				}
				newAchievement.Clear();
			}
	
			if( completeMsg.Count > 0 ){
				AS_AchievementResultClass.CreateUI();
				AS_AchievementResultClass.instance.Show( completeMsg );
			}
		}
	}

	/// <summary>
	/// Money is checked before the material, so a cost above playerMoney shows message 301 even
	/// when no material is picked; an equal amount passes. NewSeqNo is called only here, so
	/// reconnect retries through ClientTerrainSkill keep the same sequence number.
	/// </summary>
	public void ExecuteTerrainSkill()
	{
		if (TotalExpense > AS_GlobalData.Instance.playerData.playerMoney)
		{
			AS_MessageClass.ShowSys(301);			
			return;
		}

		if (AS_GlobalData.Instance.CharUIDsSelect[0] == 0)
		{	
			AS_MessageClass.ShowSys(401);
			return;
		}

		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientTerrainSkill();
	}

	public void ClientTerrainSkill()
	{
		StartCoroutine(SendClientTerrainSkill());
	}

	IEnumerator SendClientTerrainSkill()
	{
		AS_ClientCharExchangeTerrain command = new AS_ClientCharExchangeTerrain();

		// The material's character ID is read before the request is sent and is later handed to
		// the effect screen.
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[0]);
		int stuffID = CharData.ID;
		command.Execute(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect[0]);

		AS_Log.Log("SendClientTerrainSkill : " + AS_GlobalData.Instance.CharUIDSelect + " " + AS_GlobalData.Instance.CharUIDsSelect[0]);
		// Polls once per frame. A timeout hands ClientTerrainSkill to the reconnect dialog, which
		// starts a new command from scratch.
		while (true)
		{
			yield return null;

			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting((Action)ClientTerrainSkill);
				yield break;
			}

			if (command.CheckReply())
			{
				break;
			}
		}

		AS_ConnectingMsgClass.hide();

		// An unreadable reply is treated like a lost connection: the connecting message is shown
		// again and the send is retried.
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting((Action)ClientTerrainSkill);
			yield break;
		}

		if (command.result == true)
		{
			// On success this layer is closed at once, and the effect screen receives
			// EffectCallBack so it can return here.
			AS_BackBarClass.HideImmid();			
			CharTerrainSkillLayer.SetActive(false);
			
			AS_CharEffectTnSkillClass.ShowTerrainSkill(AS_GlobalData.Instance.CharUIDSelect, stuffID, command.newTerrainSkillID, command.timestamp, EffectCallBack);
		}
		else
		{
			AS_MessageDialogClass.Show(command.promptMsg);
			AS_Log.Error("Fail");
		}
	}
	
	IEnumerator CheckAchievemetDailyList()
	{	
		// A null result means there is nothing to wait for. Otherwise, this waits for the daily
		// reset and then destroys its UI.
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
		
		if( daily != null ){
			while( ! daily.resetComplete ){
				yield return null;
			}
			AS_AchievementDailyStateClass.DestroyUI();
		}
	}
}
