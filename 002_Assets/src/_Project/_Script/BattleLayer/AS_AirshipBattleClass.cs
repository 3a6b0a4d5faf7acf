/*
 * Runs one airship-versus-enemy battle screen as a single scene-wide instance. CreateUI builds the
 * prefab hidden under the main UI anchor. Show then activates it, resets its flags, builds the
 * player ship from party data right away and the enemy from its table in a coroutine, and collects
 * every effect name their skills use. LoadEffectData preloads those effects once both sides are
 * ready, and SchedulStart slides the ships in and sets isStart. From then on, Update drives the
 * skill buttons, the HP bars, the timer, both AIs and the buff icons until one side or the clock
 * runs out, and coBattleFinish then sets isWin and isFinish. Damage numbers and effect clones are
 * pooled by name and reused once they go inactive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_AirshipBattleClass : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy or DestroyUI. CreateUI checks it before building a
	/// second copy.
	/// </summary>
	public static AS_AirshipBattleClass instance;

	/// <summary>
	/// Templates indexed by (int)NUMBER_TYPE. AddNumber clones them and gives each clone the
	/// template's name, so the pool can match clones by name.
	/// </summary>
	public GameObject[] DummyNumber = new GameObject[4];
	/// <summary>
	/// Hidden in Awake. LoadPlayerData still writes the summed stats into it.
	/// </summary>
	public TextMesh DebugText;

	public GameObject[] SkillButton = new GameObject[4];
	public TextMesh DebugButtonText1;
	public TextMesh DebugButtonText2;
	public TextMesh DebugButtonText3;

	/// <summary>
	/// Indexed by slot minus one. Update refreshes the first three entries, or all four when a
	/// captain skill exists.
	/// </summary>
	public MS_SlotIconClass[] SkillIcon = new MS_SlotIconClass[4];
	public tk2dTextMesh[] CoolDownText = new tk2dTextMesh[4];
	public CircleBarClass[] CoolDownCircle = new CircleBarClass[4];
	public GameObject[] ButtonEffect = new GameObject[4];

	public GameObject PanelStart;
	public GameObject PanelClear;
	public GameObject PanelFail;

	public AS_SoundPlayer SoundPlayer;
	public GameObject TopBar;
	public tk2dTextMesh TimeCountText;
	/// <summary>
	/// Seconds left in the battle. It falls only while isStart is set and neither side is paused,
	/// and it stops at 0, which ends the battle as a loss because isWin needs time left.
	/// </summary>
	private float TimeCount = 90.0f;

	public GameObject cutInObj;
	public GameObject cutInBGObj;
	public GameObject[] cutInBGColor = new GameObject[4];
	public GameObject cutInEff;
	public GameObject cutInEffElement;
	
	/// <summary>
	/// True only from the end of SchedulStart until an end condition is met. It gates the timer,
	/// the AI updates, the buff icons and the end check in Update.
	/// </summary>
	private bool isStart = false;

	/// <summary>
	/// Pool of damage-number clones. Inactive entries whose name matches a template are reused
	/// before a new clone is made.
	/// </summary>
	private List<GameObject> NumberList = new List<GameObject>();
	
	/// <summary>
	/// Effect names gathered while the two sides load. AddEffectName removes duplicates, and Show
	/// clears the list for each battle.
	/// </summary>
	private List<string> EffectNameList = new List<string>();
	/// <summary>
	/// One loaded prefab per effect name, parked inactive under this object. It is never cleared,
	/// so names already loaded by an earlier Show are skipped.
	/// </summary>
	private Dictionary<string, GameObject> EffectDataList = new Dictionary<string, GameObject>();
	/// <summary>
	/// Pool of effect clones shared by AddEffect and AddMoveEffect. A clone is free again once its
	/// end-wait coroutine deactivates it.
	/// </summary>
	private List<GameObject> EffectObjectList = new List<GameObject>();

	public GameObject BattleLayer;
	
	public GameObject AirshipObj;
	public tk2dTextMesh AirshipHPText;
	/// <summary>
	/// Set to (-7,0,0) in LoadPlayerData. SchedulStart slides the ship toward this x from 10 units
	/// to its left.
	/// </summary>
	private Vector3 AirhipOrgLocalPos = Vector3.zero;
	public GameObject AirshipHPCover;
	public GameObject AirshipHPRedCover;
	public GameObject AirshipHPEffect;
	public GameObject AirshipDeadEffect;
	public GameObject AirshipBuffIcon;

	public GameObject EnemyObj;
	public GameObject EnemyHPCover;
	public GameObject EnemyHPRedCover;
	public GameObject EnemyHPEffect;
	public GameObject EnemyDeadEffect;
	public GameObject EnemyBuffIcon;
	private Vector3 EnemyOrgLocalPos = Vector3.zero;
	
	/// <summary>
	/// The two side flags are raised at the end of LoadPlayerData and LoadEnemyDefine. Update does
	/// nothing until both are set, LoadEffectData waits on both, and SchedulStart waits on
	/// isEffectDataReady.
	/// </summary>
	private bool isAirshipReady = false;
	private bool isEnemyReady = false;
	private bool isEffectDataReady = false;
	
	/// <summary>
	/// isFinish goes true 3 seconds after the end is detected. isWin is decided in coBattleFinish.
	/// </summary>
	public bool isFinish = false;
	public bool isWin = false;
	
	/// <summary>
	/// coShakeCam keeps looping while this flag is true.
	/// </summary>
	private bool isShackCam = false;

	/// <summary>
	/// Set only when a captain skill for slot 4 is found. It picks the 3-button or 4-button layout
	/// in Start and the slot count in Update.
	/// </summary>
	private bool haveCharSkill = false;
	/// <summary>
	/// Character ID used for the skill cut-in image. 0 means no cut-in, and the skill fires at
	/// once.
	/// </summary>
	private int CutinCharID;
	private int EnemyID;
	/// <summary>
	/// Multipliers for enemy HP, ATK, DEF and HEL, in that order. Entries that are missing or
	/// beyond the fourth are treated as 1.
	/// </summary>
	private float[] EnemyRate;
	
	private AS_AirshipBattleAIClass Airship;
	private AS_AirshipBattleAIClass Enemy;

	/// <summary>
	/// Cut-in textures, each loaded on the first cut-in for its side and reused afterward.
	/// </summary>
	private Texture ShipCutInTexture;
	private Texture EnemyCutInTexture;
		
	/// <summary>
	/// Caches the AI components of both ship objects. LoadPlayerData, LoadEnemyDefine and Update
	/// all use these references.
	/// </summary>
	void Awake()
	{
		instance = this;
		
		Airship = AirshipObj.GetComponent<AS_AirshipBattleAIClass>();
		Enemy = EnemyObj.GetComponent<AS_AirshipBattleAIClass>();
		
		DebugText.gameObject.SetActive(false);
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Loads the prefab from Resources, parents it under the named camera anchor, keeps the
	/// prefab's local position, and leaves it inactive until Show. Nothing happens if an instance
	/// already exists.
	/// </summary>
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject loadObj = (GameObject)Resources.Load("UIPrefabs/AirshipBattleLayer", typeof(GameObject));
			
			GameObject obj = (GameObject)GameObject.Instantiate(loadObj);
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = loadObj.transform.localPosition;
			
			obj.SetActive(false);
		}
	}
	
	/// <summary>
	/// Destroys the live battle object and clears the static reference so that CreateUI can build a
	/// new one.
	/// </summary>
	public static void DestroyUI()
	{
		if (instance != null)
		{
			GameObject.Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	/// <summary>
	/// Start runs before the first Update, after Show has returned, so haveCharSkill from
	/// LoadPlayerData is already known here. It runs only once per object, so later Show calls do
	/// not redo the layout. Four buttons form a diamond 190 units around (0,-520). Three buttons
	/// form a triangle, and the fourth is hidden.
	/// </summary>
	void Start()
	{
		Vector3 btnPos = new Vector3(0, -520, -10);
		if (haveCharSkill)
		{
			SkillButton[0].transform.localPosition = btnPos + new Vector3(0, 190, 0);
			SkillButton[1].transform.localPosition = btnPos + new Vector3(190, 0, 0);
			SkillButton[2].transform.localPosition = btnPos + new Vector3(-190, 0, 0);
			SkillButton[3].transform.localPosition = btnPos + new Vector3(0, -190, 0);
		}
		else
		{
			SkillButton[0].transform.localPosition = btnPos + new Vector3(0, 190, 0);
			SkillButton[1].transform.localPosition = btnPos + new Vector3(180, -105, 0);
			SkillButton[2].transform.localPosition = btnPos + new Vector3(-180, -105, 0);
			SkillButton[3].gameObject.SetActive(false);
		}
	}
	
	void Update()
	{
		// Before both sides finish loading, nothing is updated, not even the buttons or the HP
		// bars.
		if(isAirshipReady == false || isEnemyReady == false) return;
		if(Airship == null || Enemy == null) return;
		
		//按鈕狀態
		int maxSlot = (haveCharSkill)?4:3;
		for(int i = 0; i < maxSlot; i++)
		{
			// The charge is a fraction where 1 means ready. For example, 0.456 shows "45%" because
			// the cast truncates, and at 1 or more the glow effect turns on.
			float charge = Airship.SlotSkillCharging(i + 1);
			ButtonEffect[i].SetActive(charge >= 1);
			CoolDownText[i].text = ((int)(charge * 100)) + "%";
			CoolDownCircle[i].SetPos(charge);
		}
		
		// The HP bars animate even before isStart, so they fill up while the ships slide in.
		UpdateAirshipHPBar(Time.deltaTime);
		UpdateEnemyHPBar(Time.deltaTime);

		if (!isStart) return;

		// The clock freezes while either side is paused, for example during a skill cut-in.
		if (! Airship.isPause() && ! Enemy.isPause())
		{
			TimeCount -= Time.deltaTime;
			if (TimeCount < 0) TimeCount = 0;
		}
		// A value of 75.8 seconds becomes 75, which displays as "01:15".
		TimeCountText.text = string.Format("{0:D2}:{1:D2}", (int)TimeCount / 60, (int)TimeCount % 60);

		Airship.UpdateAI(Time.deltaTime);
		Enemy.UpdateAI(Time.deltaTime);
		
		// The player's icons step 100 units to the right per icon, and the enemy's step 60 units
		// to the left.
		SetBufIcon(AirshipBuffIcon, Airship.GetButIcon(), ShipBuffList, 100);
		SetBufIcon(EnemyBuffIcon, Enemy.GetButIcon(), EnemyBuffList, -60);
		
		// The remaining ship HP is written back to the global airship data. LoadPlayerData starts
		// the next battle from that value when it is above 0 and below the maximum.
		if(Airship.GetHP() == 0
			|| Enemy.GetHP() == 0
			|| TimeCount <= 0)
		{
			AS_GlobalData.Instance.airshipData.AirshipHP = Airship.GetHP();
			
			Airship.Pause(true);	//道中就算了
			Enemy.Pause(true);		//道中就算了
			// Clearing isStart keeps this branch from running again, so coBattleFinish starts only
			// once.
			isStart = false;
			
			StartCoroutine(coBattleFinish());
		}
	}

	/// <summary>
	/// Pooled buff icon clones for each side, reused by SetBufIcon in every frame.
	/// </summary>
	List<GameObject> ShipBuffList = new List<GameObject>();
	List<GameObject> EnemyBuffList = new List<GameObject>();
	/// <summary>
	/// Matches the pooled icons to the current list of sprite names. At each index, an existing
	/// icon gets a new sprite only when the name differs and is placed at the template position
	/// plus width times the index. Extra names clone the template, icons beyond the list are
	/// hidden, and an empty name never creates a new icon.
	/// </summary>
	void SetBufIcon(GameObject dummyIcon, List<string> bufList, List<GameObject> bufIconList, float width)
	{
		for (int i = 0; i < bufList.Count; i++)
		{
			if (i < bufIconList.Count)
			{
				if (bufList[i] != bufIconList[i].GetComponent<tk2dSprite>().CurrentSprite.name)
				{
					bufIconList[i].GetComponent<tk2dSprite>().SetSprite(bufList[i]);
				}
				bufIconList[i].transform.localPosition = dummyIcon.transform.localPosition + new Vector3(width * i, 0, 0);
				bufIconList[i].SetActive(true);
			}
			else
			{
				if (string.IsNullOrEmpty(bufList[i])) continue;
				GameObject bufIcon = GameObject.Instantiate(dummyIcon) as GameObject;
				bufIcon.transform.parent = dummyIcon.transform.parent;
				bufIcon.transform.localScale = dummyIcon.transform.localScale;
				bufIcon.transform.localPosition = dummyIcon.transform.localPosition + new Vector3(width * i, 0, 0);
				bufIcon.SetActive(true);
				bufIcon.GetComponent<tk2dSprite>().SetSprite(bufList[i]);
				bufIconList.Add(bufIcon);
			}
		}
		for (int i = bufList.Count; i < bufIconList.Count; i++)
		{
			bufIconList[i].SetActive(false);
		}
	}
	/// <summary>
	/// Shows a dead effect for each side at 0 HP and waits 1 second. The player wins when the enemy
	/// is at 0 with time left, which also covers both ships reaching 0 together. The background
	/// music stops, the victory jingle plays only on a win, the matching panel shows, and isFinish
	/// is set after 2 more seconds.
	/// </summary>
	IEnumerator coBattleFinish()
	{
		if (Airship.GetHP() == 0) AirshipDeadEffect.SetActive(true);
		if (Enemy.GetHP() == 0) EnemyDeadEffect.SetActive(true);
		yield return new WaitForSeconds(1.0f);
		
		isWin = Enemy.GetHP() == 0 && TimeCount > 0;

		if (MS_BGMClass.instance != null)
		{
			MS_BGMClass.instance.Play(false);
			if (isWin)
				MS_BGMClass.instance.PlayOne("BGM/Victory");
		}
		
		if (isWin)  { PanelClear.GetComponent<AS_ClearPanel>().Show(); }
		if (!isWin) { PanelFail.GetComponent<AS_FailPanel>().Show(); }
		
		yield return new WaitForSeconds(2.0f);		
		
		isFinish = true;
	}
	
	/// <summary>
	/// Must run after CreateUI. The top bar is moved by half the UI height beyond 1640, so a height
	/// of 1920 puts it at y 140. The player loads at once, while the enemy and the effects load in
	/// coroutines, and SchedulStart waits for all of them.
	/// </summary>
	public void Show(int enemy, float[] rate)
	{
		this.gameObject.SetActive(true);
		
		if(TopBar != null)
		{
			int height = ScreenCmd.HightUI();
			Vector3 pos = TopBar.transform.localPosition;
			pos.y = (height - 1640) * 0.5f;
			TopBar.transform.localPosition = pos;
		}
		
		EnemyID = enemy;
		EnemyRate = rate;
		isStart = false;
		isAirshipReady = false;
		isEnemyReady = false;
		isEffectDataReady = false;
				
		isFinish = false;
		isWin = false;
		
		// Cleared before the load calls below so that they add names into an empty list.
		EffectNameList.Clear();
		
		LoadEnemyData();
		LoadPlayerData();
		StartCoroutine(LoadEffectData());
		StartCoroutine(SchedulStart());
	}
	
	/// <summary>
	/// After the effects are ready, it waits 0.5 seconds and starts each ship moving to its home x
	/// from 10 units outside it. It waits 0.5 seconds more, shows the start panel, and waits 1.5
	/// seconds. Once both moves have ended, it sets isStart and starts both AIs.
	/// </summary>
	IEnumerator SchedulStart()
	{
		while(isEffectDataReady == false) yield return null;
		
		yield return new WaitForSeconds(0.5f);
		
		Airship.GetComponent<UIFadeInOut>().MoveEffect(AirhipOrgLocalPos.x - 10f, AirhipOrgLocalPos.x, 1000f);
		Enemy.GetComponent<UIFadeInOut>().MoveEffect(EnemyOrgLocalPos.x + 10f, EnemyOrgLocalPos.x, 1000f);
		yield return new WaitForSeconds(0.5f);
				
		PanelStart.GetComponent<AS_BossPanel>().Show();
		yield return new WaitForSeconds(1.5f);
		
		while(Airship.GetComponent<UIFadeInOut>().IsMoveEnd() == false || Enemy.GetComponent<UIFadeInOut>().IsMoveEnd() == false) yield return null;

		isStart = true;
		
		if (Airship != null) Airship.StartAI();
		if (Enemy != null) Enemy.StartAI();
	}
	
	/// <summary>
	/// Each of the four handlers works the same way. If the slot is not fully charged, the click is
	/// ignored. Otherwise both sides pause until coShowCutin fires the skill.
	/// </summary>
	void Skill1ButtonClick()
	{
		if(Airship.SlotSkillCharging(1) >= 1)
		{
			PauseForSkill();
			StartCoroutine(coShowCutin(CutinCharID, false, 1));
		}
	}
	
	void Skill2ButtonClick()
	{
		if(Airship.SlotSkillCharging(2) >= 1)
		{
			PauseForSkill();
			StartCoroutine(coShowCutin(CutinCharID, false, 2));
		}
	}
	
	void Skill3ButtonClick()
	{
		if(Airship.SlotSkillCharging(3) >= 1)
		{
			PauseForSkill();
			StartCoroutine(coShowCutin(CutinCharID, false, 3));
		}
	}
	
	void Skill4ButtonClick()
	{
		if(Airship.SlotSkillCharging(4) >= 1)
		{
			PauseForSkill();
			StartCoroutine(coShowCutin(CutinCharID, false, 4));
		}
	}
	
	/// <summary>
	/// With no cut-in character, it resumes and fires the slot skill at once. Otherwise the face
	/// texture for that side is loaded once through the asset bundle loader. The image slides in,
	/// holds for 0.7 seconds, and then the game resumes and the skill fires while the image is
	/// still on screen. The image then slides and fades out and is hidden 0.2 seconds later.
	/// </summary>
	IEnumerator coShowCutin(int charID, bool enemy, int slot)
	{
		SoundPlayer.Play("Super1");
		
		if (charID == 0)
		{
			PauseForSkillEnd();
			if (slot == 1) Airship.Slot1SkillButtonClick();
			else if (slot == 2) Airship.Slot2SkillButtonClick();
			else if (slot == 3) Airship.Slot3SkillButtonClick();
			else if (slot == 4) Airship.Slot4SkillButtonClick();
			yield break;
		}
		// && binds tighter than ||, so a load happens only when the texture for the requested side
		// is still missing.
		if (enemy && EnemyCutInTexture == null || !enemy && ShipCutInTexture == null)
		{
			AS_AssetsBundleLoaderClass loader = GetComponent<AS_AssetsBundleLoaderClass>();
			loader.Reset();
			loader.CharCutInFace(charID);
			while (loader.Loaded == false) yield return null;
			if (enemy)
				EnemyCutInTexture = loader.texture;
			else
				ShipCutInTexture = loader.texture;
			loader.Reset();
		}
		
		cutInObj.GetComponent<MeshRenderer>().material.mainTexture = enemy ? EnemyCutInTexture : ShipCutInTexture;
		
		cutInObj.SetActive(true);
		cutInBGObj.SetActive(true);
		
		// The skill's element picks the background color and the effect variant through
		// SetCutinBGColor.
		AS_AirShipSkillDefine skillDef = Airship.GetSkill(slot);
		
		SetCutinBGColor(skillDef.element);
		
		// The player's image enters from the left (from -1000 to -250) and the enemy's from the
		// right, mirrored.
		if(enemy == true)
		{
			cutInObj.GetComponent<UIFadeInOut>().MoveEffect(1000, 250);
		}
		else
		{
			cutInObj.GetComponent<UIFadeInOut>().MoveEffect(-1000, -250);
		}
		cutInObj.GetComponent<UIEffectColor>().StartAlpha(0.1f, 0f, 1f);
		while(cutInObj.GetComponent<UIFadeInOut>().IsMoveEnd() == false) yield return null;
		yield return new WaitForSeconds(0.7f);
		
		if(slot == 1)
		{
			PauseForSkillEnd();
			Airship.Slot1SkillButtonClick();
		}
		else if(slot == 2)
		{
			PauseForSkillEnd();
			Airship.Slot2SkillButtonClick();
		}
		else if(slot == 3)
		{
			PauseForSkillEnd();
			Airship.Slot3SkillButtonClick();
		}
		else if(slot == 4)
		{
			PauseForSkillEnd();
			Airship.Slot4SkillButtonClick();
		}
		
		cutInObj.GetComponent<UIEffectColor>().StartAlpha(0.2f, 1f, 0f);
		if(enemy == true)
		{
			cutInObj.GetComponent<UIFadeInOut>().MoveEffect(250, 500);
		}
		else
		{
			cutInObj.GetComponent<UIFadeInOut>().MoveEffect(-250, -500);
		}
		
		yield return new WaitForSeconds(0.2f);		
		cutInObj.SetActive(false);
		cutInBGObj.SetActive(false);
	}
	
	/// <summary>
	/// Shows only the cut-in background for l seconds, capped at 2.5, so a request of 4 seconds
	/// lasts 2.5.
	/// </summary>
	public void ShowCutinBG(float l, int type = 0)
	{
		StartCoroutine(coShowCutinBG(l, type));
	}
	
	IEnumerator coShowCutinBG(float l, int type)
	{
		cutInBGObj.SetActive(true);
		SetCutinBGColor(type);
		yield return new WaitForSeconds(l > 2.5f ? 2.5f : l);
		cutInBGObj.SetActive(false);
	}
	
	/// <summary>
	/// Type 0 shows the generic effect, and any other type shows the element effect. Types 0, 1 and
	/// any unlisted value give light gray, 2 gives blue, 3 green, 4 yellow and 5 magenta. Reading
	/// .material gives each background renderer its own material instance.
	/// </summary>
	public void SetCutinBGColor(int type = 0)
	{
		if (cutInEffElement != null) cutInEffElement.SetActive(type != 0);
		if (cutInEff != null) cutInEff.SetActive(type == 0);
		
		Color color = new Color(0.9f, 0.9f, 0.9f);
		if (type == 1)
		{
			color = new Color(0.9f, 0.9f, 0.9f);
		}
		else if (type == 2)
		{
			color = new Color(0.3125f, 0.3125f, 1f);
		}
		else if (type == 3)
		{
			color = new Color(0.3125f, 1f, 0.3125f);
		}
		else if (type == 4)
		{
			color = new Color(1f, 1f, 0.3125f);
		}
		else if (type == 5)
		{
			color = new Color(1f, 0.3125f, 1f);
		}
		for (int i = 0; i < cutInBGColor.Length; i++)
			cutInBGColor[i].GetComponent<MeshRenderer>().material.color = color;			
	}

	#region Editor 測試用
	public void EditorLoadEffectData(AS_AirShipSkillDefine d)
	{
	}
	#endregion
	
	/// <summary>
	/// Waits until both sides have registered their names, then loads each new name one at a time
	/// and re-checks the list count on each pass. A load that returns null is skipped, and
	/// AddEffect later ignores that name. Each loaded prefab is parked inactive at x 10000 with its
	/// billboard turned off.
	/// </summary>
	IEnumerator LoadEffectData()
	{
		while(isAirshipReady == false || isEnemyReady == false) yield return null;
		
		int layer = LayerMask.NameToLayer("3DLayer");
		for(int i = 0 ; i < EffectNameList.Count ; ++i)
		{
			if(EffectDataList.ContainsKey(EffectNameList[i]) == true) continue;
			
			AS_AssetsBundlePrefabClass loader = AS_AssetsBundlePrefabClass.Load(gameObject, EffectNameList[i], false);
			while(loader.Loaded == false) yield return null;
			GameObject obj = (GameObject)loader.Data;
			
			if(obj != null)
			{
				obj.name = EffectNameList[i];
				EffectDataList.Add(obj.name, obj);
				
				obj.transform.parent = transform;
				obj.transform.localPosition = new Vector3(10000, 0, 0);
				obj.SetActive(false);
				if (obj.GetComponent<CharacterBillboard>() != null) obj.GetComponent<CharacterBillboard>().enabled = false;
				
				obj.layer = layer;
				// The layer is set on the root, its children and its grandchildren. Deeper
				// descendants keep their own layer.
				for (int k = 0; k < obj.transform.childCount; k++)
				{
					Transform tk = obj.transform.GetChild(k);
					tk.gameObject.layer = layer;
					for (int l = 0; l < tk.childCount; l++)
					{
						Transform tl = tk.GetChild(l);
						tl.gameObject.layer = layer;
					}
				}
			}
		}

		// SchedulStart is waiting for this flag before the intro begins.
		isEffectDataReady = true;
	}
	
	/// <summary>
	/// The effect is placed at the offset position relative to the body, since AddEffect parents it
	/// there. The number is raised 0.5 and shifted by the body's local position. For example, a
	/// body at (-7,0,0) with offset (0,1,0) and STRIGHT gives (0,1,-0.2), then (-7,1.5,-0.2), and
	/// AddNumber scales that to (-315,67.5,-0.2).
	/// </summary>
	public void AddHit(GameObject body,
		NUMBER_TYPE numType, NUMBER_EFFECT numEffect, int value, Vector3 posOffset,
		string hitEffect, string hitAni, string SoundEffect, AS_Side side = AS_Side.Neutral)
	{		
		Vector3 hitPos = calcuHitPos(numType, numEffect, posOffset);
		if (string.IsNullOrEmpty(hitEffect) == false)
		{
			AddEffect(body, hitEffect, hitAni, hitPos, side);
		}
		hitPos.y += 0.5f;
		hitPos = body.transform.localPosition + hitPos;
		AddNumber(numType, numEffect, value, hitPos);
		
		if (string.IsNullOrEmpty(SoundEffect) == false)
		{
			SoundPlayer.Play(SoundEffect);
		}
	}

	/// <summary>
	/// DIGIT_MOVE jitters x by -0.75 to 0.2 and y by ±0.5, and DIGIT_SCALE raises y by 4. The
	/// listed effects all set z to -0.2, and any other effect returns the position unchanged.
	/// </summary>
	private Vector3 calcuHitPos(NUMBER_TYPE numType, NUMBER_EFFECT numEffect, Vector3 pos)
	{
		if (numEffect == NUMBER_EFFECT.DIGIT_MOVE)
		{
			return new Vector3(
				pos.x + Random.Range(-0.75f, 0.2f), 
				pos.y + Random.Range(-0.5f, 0.5f), -0.2f);
		}
		else if (numEffect == NUMBER_EFFECT.DIGIT_SCALE)
		{
			return new Vector3(
				pos.x,
				pos.y + 4f,
				-0.2f);
		}
		else if (numEffect == NUMBER_EFFECT.CURVE_RIGHT)
		{
			return new Vector3(
				pos.x,
				pos.y,
				-0.2f);
		}
		else if (numEffect == NUMBER_EFFECT.CURVE_LEFT)
		{
			return new Vector3(
				pos.x,
				pos.y,
				-0.2f);
		}
		else if (numEffect == NUMBER_EFFECT.STRIGHT)
		{
			return new Vector3(
				pos.x, 
				pos.y, 
				-0.2f);
		}
		return pos;
	}

	/// <summary>
	/// x and y are scaled by 45 into UI units, while z is kept. An inactive clone of the same
	/// template is reused, otherwise a new clone is made beside the template. A clone becomes
	/// reusable only once something sets it inactive again.
	/// </summary>
	public void AddNumber(NUMBER_TYPE numType, NUMBER_EFFECT numEffect, int value, Vector3 pos)
	{
		pos = new Vector3(pos.x * 45, pos.y * 45, pos.z);
		int numIndex = (int)numType;
		string numName = DummyNumber[numIndex].name;
		GameObject obj = NumberList.Find(x => x.activeSelf == false && x.name == numName);
		
		if (obj == null)
		{
			obj = GameObject.Instantiate(DummyNumber[numIndex]) as GameObject;
			obj.transform.parent = DummyNumber[numIndex].transform.parent; 
			obj.transform.localScale = DummyNumber[numIndex].transform.localScale;
			obj.name = numName; //比較同名
			NumberList.Add(obj);
		}
		
		obj.SetActive(true);
		
		obj.GetComponent<NumberClass>().SetNumber(value);
		obj.transform.localPosition = pos;
		
		if (numEffect == NUMBER_EFFECT.DIGIT_MOVE)
		{
			obj.GetComponent<NumberEffectClass>().DigitMoveEffect();
		}
		else if (numEffect == NUMBER_EFFECT.DIGIT_SCALE)
		{
			obj.GetComponent<NumberEffectClass>().DigitScaleEffect();
		}
		else if (numEffect == NUMBER_EFFECT.CURVE_RIGHT)
		{
			obj.GetComponent<NumberEffectClass>().CurveEffect(true);
		}
		else if (numEffect == NUMBER_EFFECT.CURVE_LEFT)
		{
			obj.GetComponent<NumberEffectClass>().CurveEffect(false);
		}
		else if (numEffect == NUMBER_EFFECT.STRIGHT)
		{
			// The straight effect gets a target 100 units above the start and the value 300.
			obj.GetComponent<NumberEffectClass>().StraightEffect(pos.y + 100, 300);
		}
	}
	
	/// <summary>
	/// An unknown effect name returns without doing anything. The clone is re-parented to the given
	/// body on every use, so a pooled effect can move between the ships. For each kind of playback
	/// component, the object is toggled off and on to restart it, played, and handed to a coroutine
	/// that deactivates it at the end. An object with none of these components stays active and is
	/// never reused.
	/// </summary>
	public void AddEffect(GameObject body, string effect, string ani, Vector3 pos, AS_Side side = AS_Side.Neutral)
	{
		GameObject obj = EffectObjectList.Find(x => x.activeSelf == false && x.name == effect);
		if (obj == null)
		{
			if(EffectDataList.TryGetValue(effect, out obj) == false) return;
			
			obj = (GameObject)GameObject.Instantiate(obj);
			obj.name = effect;
			
			obj.transform.localScale = gameObject.transform.localScale;
			EffectObjectList.Add(obj);
		}

		obj.transform.parent = body.transform;
		obj.SetActive(true);
		// z is forced to -0.5 whatever the caller passed.
		pos.z = -0.5f;
	    obj.transform.localPosition = pos;
		
	    ParticleSystem ps = obj.GetComponent<ParticleSystem>();
	    if(ps != null)
	    {
	    	obj.SetActive(false);
	    	obj.SetActive(true);
	    	ps.Play();
			StartCoroutine(waitParticleEnd(ps));
	    }
		
	    Animator anim = obj.GetComponent<Animator>();
	    if(anim != null)
	    {
	    	obj.SetActive(false);
	    	obj.SetActive(true);
		    if(string.IsNullOrEmpty(ani) == true) 
				anim.Play(0);
			else 
				anim.Play(ani);
		    
			StartCoroutine(waitAnimatorEnd(anim));
	    }
		
	    Animation ani2 = obj.GetComponent<Animation>();
		if (ani2 != null)
		{
			obj.SetActive(false);
			obj.SetActive(true);
			if (string.IsNullOrEmpty(ani))
			{
				ani2.Play();
				StartCoroutine(waitAnimationEnd(ani2, ani2.clip));
			}
			else
			{
				ani2.Play(ani);
				StartCoroutine(waitAnimationEnd(ani2, ani));
			}
		}
		
	    if(obj.GetComponent<AS_BattleEffect>() != null)
	    {
			if(string.IsNullOrEmpty(ani) == true)
				obj.GetComponent<AS_BattleEffect>().StartEffect(side, 0);
			else
				obj.GetComponent<AS_BattleEffect>().StartEffect(side, ani);
	    }
	   	// Checked separately from AS_BattleEffect here, so an object with both components has both
	   	// set up.
	   	if (obj.GetComponent<AS_BattleEffectParticle>() != null)
		{
			obj.GetComponent<AS_BattleEffectParticle>().SetSide(side);
		}
	}
	
	/// <summary>
	/// Works like AddEffect but places the clone under BattleLayer and returns it so the caller can
	/// move it. It returns null for an unknown name, because TryGetValue sets the out value to null
	/// on a miss. Only one of AS_BattleEffect or AS_BattleEffectParticle is set up.
	/// </summary>
	public GameObject AddMoveEffect(GameObject body, string effect, string ani, Vector3 pos, AS_Side side = AS_Side.Neutral)
	{
		// 顯示位置再後面一點
		pos.z = -0.75f;
		
		GameObject obj = EffectObjectList.Find(x => x.activeSelf == false && x.name == effect);
		if (obj == null)
		{
			if(EffectDataList.TryGetValue(effect, out obj) == false) return obj;
			
			obj = (GameObject)GameObject.Instantiate(obj);
			obj.name = effect;
			
			obj.transform.localScale = gameObject.transform.localScale;
			EffectObjectList.Add(obj);
		}
		
		obj.transform.parent = BattleLayer.transform;
		
		obj.SetActive(true);
	    obj.transform.localPosition = pos;
		
	    ParticleSystem ps = obj.GetComponent<ParticleSystem>();
	    if(ps != null)
	    {
	    	obj.SetActive(false);
	    	obj.SetActive(true);
	    	ps.Play();
	    	StartCoroutine(waitParticleEnd(ps));
	    }
		
	    Animator anim = obj.GetComponent<Animator>();
	    if(anim != null)
	    {
	    	obj.SetActive(false);
	    	obj.SetActive(true);
		    if(string.IsNullOrEmpty(ani) == true) 
				anim.Play(0);
			else 
				anim.Play(ani);
		    
			StartCoroutine(waitAnimatorEnd(anim));
	    }

		Animation animation = obj.GetComponent<Animation>();
		if (animation != null)
		{
			obj.SetActive(false);
			obj.SetActive(true);
			if (string.IsNullOrEmpty(ani))
			{
				animation.Play();
				StartCoroutine(waitAnimationEnd(animation, animation.clip));
			}
			else
			{
				animation.Play(ani);
				StartCoroutine(waitAnimationEnd(animation, ani));
			}
		}
		
	    if(obj.GetComponent<AS_BattleEffect>() != null)
	    {
	    	if(string.IsNullOrEmpty(ani) == true)
				obj.GetComponent<AS_BattleEffect>().StartEffect(side, 0);
			else 
				obj.GetComponent<AS_BattleEffect>().StartEffect(side, ani);
	    }
	   	else if(obj.GetComponent<AS_BattleEffectParticle>() != null)
		{
			obj.GetComponent<AS_BattleEffectParticle>().SetSide(side);
		}
		
		return obj;
	}

	/// <summary>
	/// Ignores empty names and duplicates. Names added after LoadEffectData has finished are never
	/// loaded.
	/// </summary>
	public void AddEffectName(string effect)
	{
		if(string.IsNullOrEmpty(effect) == false)
		{
			if(EffectNameList.Exists(x => x == effect) == false) EffectNameList.Add(effect);
		}
	}
	
	/// <summary>
	/// Polls every frame until the particle system stops. Deactivating the object returns it to the
	/// effect pool.
	/// </summary>
	IEnumerator waitParticleEnd(ParticleSystem ps)
	{
		while(ps.isStopped == false) yield return null;
		
      	ps.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Waits the length of the layer-0 state read right after Play, then deactivates the object.
	/// </summary>
	IEnumerator waitAnimatorEnd(Animator ani)
	{
		AnimatorStateInfo state = ani.GetCurrentAnimatorStateInfo(0);
		yield return new WaitForSeconds(state.length);
		
		ani.gameObject.SetActive(false);
	}

	/// <summary>
	/// Waits the clip's length and then frees the object. This overload is used when the default
	/// clip played.
	/// </summary>
	IEnumerator waitAnimationEnd(Animation ani, AnimationClip state)
	{
		yield return new WaitForSeconds(state.length);

		ani.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Looks up the named clip to get its length before waiting.
	/// </summary>
	IEnumerator waitAnimationEnd(Animation ani, string n)
	{
		AnimationClip state = ani.GetClip(n);
		yield return new WaitForSeconds(state.length);
		
		ani.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Pausing either side also freezes the timer in Update.
	/// </summary>
	public void PauseForSkill()
	{
		Airship.Pause(true);
		Enemy.Pause(true);
	}
	
	public void PauseForSkillEnd()
	{
		Airship.Pause(false);
		Enemy.Pause(false);
	}

	/// <summary>
	/// Each step, the object moves 4 units: x alternates sign, and y gets a random sign because the
	/// integer Random.Range(0,2) returns 0 or 1. The loop ends at the first check after isShackCam
	/// is cleared.
	/// </summary>
	IEnumerator coShakeCam()
	{
		isShackCam = true;
		int i = 0;
		while(true)
		{
			i++;
			transform.localPosition = new Vector3(i % 2 == 0 ? 4 : -4, Random.Range(0, 2) % 2 == 0 ? 4 : -4, 0);
			yield return new WaitForSeconds(0.075f);

			if(isShackCam == false) break;
		}
	}

	/// <summary>
	/// Party keys are device slots mapped to up to 5 character UIDs. Each character's level stats
	/// plus bonuses are scaled by that device's charRate and truncated per stat. For example, HP
	/// 1000 plus 50 at rate 1.2 gives 1260. Every device in the table then adds the stats for its
	/// experience level.
	/// </summary>
	void LoadPlayerData()
	{
		AS_LevelStat statAll = new AS_LevelStat();
		CutinCharID = 0;
		int captSkill = 0;
		foreach (KeyValuePair<int, List<int>> pair in AS_GlobalData.Instance.airshipData.party)
		{
			AS_AirShipDeviceDefine _ship = AS_AirShipDeviceTable.Instance().FindDevice(pair.Key);
			for (int i = 0; i < pair.Value.Count && i < 5; i++)
			{
				// UIDs of 0 or less mark empty seats.
				if (pair.Value[i] <= 0) continue;
				AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(pair.Value[i]);
				if (charData == null) continue;

				// The first seat of each entry can set the cut-in character, and the first seat of
				// device 1 sets the captain skill. Both happen before the stat checks below can
				// skip the character.
				if (i == 0)
				{
					if (pair.Key == 1)
					{
						AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
						if (charDef != null)
						{
							captSkill = AS_AirShipSkillTable.Instance().FindCaptainSkill(charData.ID);
						}
					}
					if (CutinCharID == 0) CutinCharID = charData.ID;
				}

				AS_LevelDefine charStato = AS_LevelTable.Instance.GetLevelTable(charData.ID);
				if (charStato == null || _ship == null) continue;

				//最終的角色數據
				AS_LevelStat statChar = charStato.stat[charData.level];
				statAll.HP += (int)((statChar.HP + charData.addHp) * _ship.charRate[0]);
				statAll.ATK += (int)((statChar.ATK + charData.addAtk) * _ship.charRate[1]);
				statAll.DEF += (int)((statChar.DEF + charData.addDef) * _ship.charRate[2]);
				statAll.HEL += (int)((statChar.HEL + charData.addHel) * _ship.charRate[3]);
			}
		}
		foreach (KeyValuePair<int, AS_AirShipDeviceDefine> pair in AS_AirShipDeviceTable.Instance().dataMap)
		{
			AS_AirShipDeviceDefine shipDeviceDef = pair.Value;
			int deviceExp = 0;
			int deviceExpIndex = 0;

			if (AS_GlobalData.Instance.airshipData.shipDeviceExp.TryGetValue(shipDeviceDef.ID, out deviceExp))
			{
				deviceExpIndex = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(deviceExp);
			}

			// Devices without recorded experience use level index 0.
			AS_LevelStat level = shipDeviceDef.statTable[deviceExpIndex].stat;
			statAll.HP += level.HP;
			statAll.ATK += level.ATK;
			statAll.DEF += level.DEF;
			statAll.HEL += level.HEL;
		}
		DebugText.text = "HP " + statAll.HP + " ATK " + statAll.ATK + "\n"
            + "DEF " + statAll.DEF + " HEL " + statAll.HEL;

		Airship.ShipType = 1;
		Airship.SetMainObject(this.gameObject);
		Airship.SetStat(statAll);
        // The carried-over HP applies only between 0 and the maximum, exclusive. 300 of 2000
        // starts at 300, while 0, as after a loss, starts at full.
        if (AS_GlobalData.Instance.airshipData.AirshipHP > 0 && AS_GlobalData.Instance.airshipData.AirshipHP < statAll.HP)
        {
            Airship.SetHP(AS_GlobalData.Instance.airshipData.AirshipHP);
        }
		Airship.SetTarget(Enemy);
		Airship.SetBody("", CutinCharID);

		AirhipOrgLocalPos = new Vector3(-7, 0, 0);
		Airship.SetOrgPos(AirhipOrgLocalPos);
		// Starts 1000 units to the left of its home position until SchedulStart slides it in.
		Airship.transform.localPosition = AirhipOrgLocalPos + new Vector3(-1000, 0, 0);
		
		int captSpecail = 0;
		int charExp = 0;
		// Fills ElementCount[1..8]. Index 0 is never set, and the count loop below starts at 1.
		for (int elementSlot = 1; elementSlot <= 8; elementSlot++)
		{
			DeviceElement(elementSlot);
		}
		int[] ECs = new int[6];
		for (int i = 1; i < ElementCount.Length; i++)
		{
			ECs[ElementCount[i]] += 1;
		}
		for (int i = 0; i < ECs.Length; i++)
		{
			// An element needs more than 4 of the 8 slots. For example, 5 slots of element 3 give
			// 10 > 8, so action set 3 is chosen, and otherwise the set stays 0.
			if (ECs[i] * 2 > 8)
			{
				captSpecail = i;
				break;
			}
		}

		AS_AirShipActionDefine ship = AS_AirShipDefine.Instance().FindAction(captSpecail);
        Airship.SetBodyOffset(ship.bodyOffset);

		for (int i = 0; i < ship.actionSchedule.Count; i++)
		{
			AS_AirShipSkillDefine skillDef = AS_AirShipSkillTable.Instance().Find(ship.actionSchedule[i]);
			if (skillDef != null)
			{
				int shipSkillExp = 0;
				AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(skillDef.id, out shipSkillExp);
				
				// charExp holds the level index from FindExpDefineIndexByExp, not raw experience.
				charExp = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(shipSkillExp);
				
				Airship.AddAction(skillDef, charExp);
				AddEffectName(skillDef.attackEffect); //載入特效
				AddEffectName(skillDef.hitEffect); //載入特效
			}
		}
		for (int i = 0; i < ship.skillList.Count; i++)
		{
			AS_AirShipSkillDefine skillDef = AS_AirShipSkillTable.Instance().Find(ship.skillList[i]);
			
			// Only slots 1 to 3 are taken from the ship's list, because slot 4 is kept for the
			// captain skill.
			if (skillDef != null && skillDef.slot > 0 && skillDef.slot < 4)
			{
				int shipSkillExp = 0;
				if (skillDef.charIcon > 0)
				{
					SkillIcon[skillDef.slot - 1].SetIcon(skillDef.charIcon);
				}
				else if (skillDef.icon > 0)
				{
					SkillIcon[skillDef.slot - 1].SetItemIcon(skillDef.icon);
				}
				AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(skillDef.id, out shipSkillExp);
				charExp = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(shipSkillExp);
				
				Airship.AddSkill(skillDef.slot - 1, skillDef, charExp);
				AddEffectName(skillDef.attackEffect); //載入特效
				AddEffectName(skillDef.hitEffect); //載入特效
			}
		}
		
		//船長技能
		if (captSkill > 0)
		{
			AS_AirShipSkillDefine skillDef = AS_AirShipSkillTable.Instance().Find(captSkill);
			// The captain skill counts only if its definition says slot 4, and that is what turns
			// on the fourth button.
			if (skillDef != null && skillDef.slot == 4)
			{
				haveCharSkill = true;
				int shipSkillExp = 0;
				if (skillDef.charIcon > 0)
				{
					SkillIcon[skillDef.slot - 1].SetIcon(skillDef.charIcon);
				}
				else if (skillDef.icon > 0)
				{
					SkillIcon[skillDef.slot - 1].SetItemIcon(skillDef.icon);
				}
				
				AS_GlobalData.Instance.airshipData.shipSkillExp.TryGetValue(skillDef.id, out shipSkillExp);
				
				charExp = AS_AirShipDefine.Instance().FindExpDefineIndexByExp(shipSkillExp);
				
				Airship.AddSkill(skillDef.slot - 1, skillDef, charExp);
				AddEffectName(skillDef.attackEffect); //載入特效
				AddEffectName(skillDef.hitEffect); //載入特效
			}
		}

		// The player ship does not fire skills on its own. The skill buttons trigger them, unlike
		// the enemy, which is set to auto.
		Airship.SetAuto(false);
		Airship.ValiFinalStat();
		SetAirshipHpBar(Airship.GetHP(), Airship.GetHPMax());
		
		// Set last so LoadEffectData and Update see the full name list and a configured ship.
		isAirshipReady = true;
	}
	
	/// <summary>
	/// GetAirshipHpPercent parses this "hp/hpMax" text back into numbers.
	/// </summary>
	void SetAirshipHpBar(int hp, int hpMax)
	{
		AirshipHPText.text = hp + "/" + hpMax;
	}
	
	/// <summary>
	/// For example, "450/1800" gives 0.25. Missing parts parse as 0, a maximum of 0 returns 1, and
	/// HP is clamped to the maximum.
	/// </summary>
	public float GetAirshipHpPercent()
	{
		string[] nums = AirshipHPText.text.Split('/');
		int hp = 0;
		int hpMax = 0;
		if (nums.Length > 0) int.TryParse(nums[0], out hp);
		if (nums.Length > 1) int.TryParse(nums[1], out hpMax);
		if (hpMax == 0) return 1;
        if (hp > hpMax) hp = hpMax;
		return hp / (float)hpMax;
	}
	
    /// <summary>
    /// AirshipHpTarget is the HP the bar shows, and AirshipHpTarget2 is where the trailing red part
    /// ends. The speed is kept between frames so the red part can catch up.
    /// </summary>
    float AirshipHpSpeed;
    //角色黃球圖片組
    float AirshipHpTarget = 0;
    //角色紅球圖片組
    float AirshipHpTarget2 = 0;
    /// <summary>
    /// When healing, the shown HP rises at 1.5 times the gap to AirshipHpTarget2 per second. At the
    /// start both targets are 0, so the bar fills from empty in about 0.67 seconds. When hit, for
    /// example from 1000 of 1000 down to 700, the shown HP falls at 900 per second while red covers
    /// 1000 to 700. Red then shrinks at the same 900 per second.
    /// </summary>
    void UpdateAirshipHPBar(float deltaTime)
    {
        if (Airship.GetHP() > AirshipHpTarget)
        {
            AirshipHpSpeed = Mathf.Abs(1.5f * (Airship.GetHP() - AirshipHpTarget2));
            AirshipHpTarget += AirshipHpSpeed * deltaTime;

            if (AirshipHpTarget > Airship.GetHPMax())
            {
                AirshipHpTarget = Airship.GetHPMax();
            }

            if (AirshipHpTarget >= Airship.GetHP())
            {
                AirshipHpTarget = AirshipHpTarget2 = Airship.GetHP();
                AirshipHPEffect.SetActive(false);
            }
            else if (AirshipHPEffect.activeSelf == false)
            {
                AirshipHPEffect.SetActive(true);
            }

            Vector3 sc1 = AirshipHPCover.transform.localScale;
            // The cover masks the empty part, so 700 of 1000 gives a scale of 0.3.
            sc1.x = 1f - AirshipHpTarget / Airship.GetHPMax();
            AirshipHPCover.transform.localScale = sc1;
            sc1 = AirshipHPRedCover.transform.localScale;
            sc1.x = 0;
            AirshipHPRedCover.transform.localScale = sc1;

            sc1 = AirshipHPEffect.transform.localPosition;
            // The effect sits on the cover's edge, its x minus its width times its scale, which is
            // where the filled part ends.
            sc1.x = AirshipHPCover.transform.localPosition.x - AirshipHPCover.GetComponent<tk2dSlicedSprite>().dimensions.x * AirshipHPCover.transform.localScale.x;
            AirshipHPEffect.transform.localPosition = sc1;
        }
        else if (Airship.GetHP() < AirshipHpTarget)
        {
            // If the red end is below the current HP, it restarts from the shown value before the
            // speed is worked out.
            if (AirshipHpTarget2 < Airship.GetHP()) AirshipHpTarget2 = AirshipHpTarget;
            AirshipHpSpeed = Mathf.Abs(3f * (Airship.GetHP() - AirshipHpTarget2)) * -1;
            AirshipHpTarget += AirshipHpSpeed * deltaTime;
            if (AirshipHpTarget < Airship.GetHP())
            {
                AirshipHpTarget = Airship.GetHP();
                AirshipHPEffect.SetActive(false);
            }
            else if (AirshipHPEffect.activeSelf == false)
            {
                AirshipHPEffect.SetActive(true);
            }

            Vector3 sc = AirshipHPCover.transform.localScale;
            sc.x = 1f - AirshipHpTarget / Airship.GetHPMax();
            AirshipHPCover.transform.localScale = sc;
            sc = AirshipHPRedCover.transform.localScale;
            sc.x = Mathf.Abs(AirshipHpTarget - AirshipHpTarget2) / Airship.GetHPMax();
            AirshipHPRedCover.transform.localScale = sc;

            sc = AirshipHPRedCover.transform.localPosition;
            sc.x = AirshipHPCover.transform.localPosition.x - AirshipHPCover.GetComponent<tk2dSlicedSprite>().dimensions.x * AirshipHPCover.transform.localScale.x;
            AirshipHPRedCover.transform.localPosition = sc;

            sc = AirshipHPEffect.transform.localPosition;
            sc.x = AirshipHPCover.transform.localPosition.x - AirshipHPCover.GetComponent<tk2dSlicedSprite>().dimensions.x * AirshipHPCover.transform.localScale.x;
            AirshipHPEffect.transform.localPosition = sc;
        }
        else if (AirshipHpTarget != AirshipHpTarget2)
        { //黃色球變少，紅色球跟上
            // The speed is still the negative value from the damage phase, so the red end moves
            // down to the shown HP and is clamped there.
            AirshipHpTarget2 += AirshipHpSpeed * deltaTime;
            if (AirshipHpTarget2 < AirshipHpTarget) AirshipHpTarget2 = AirshipHpTarget;
            Vector3 sc = AirshipHPRedCover.transform.localScale;
            sc.x = Mathf.Abs(AirshipHpTarget - AirshipHpTarget2) / Airship.GetHPMax();
            AirshipHPRedCover.transform.localScale = sc;
        }
        else
        { //HP正常
        }
        SetAirshipHpBar(Airship.GetHP(), Airship.GetHPMax());
    }
	
	/// <summary>
	/// Majority element of each device slot's crew, indexed 1 to 8. A slot with no majority is 0.
	/// </summary>
	private int[] ElementCount = new int[9];
	
	/// <summary>
	/// Counts element1 for up to 5 crew members. An element is chosen only with a strict majority:
	/// 3 of 5 picks it, while 2, 2 and 1 leaves 0. A missing slot counts as empty.
	/// </summary>
	private void DeviceElement(int slot)
	{
		List<int> owned;
		if (!AS_GlobalData.Instance.airshipData.party.TryGetValue(slot, out owned))
		{
			owned = new List<int>();
		}
		
		int element = 0;
		int maxNum = 0;
		Dictionary<int, int> eleCount = new Dictionary<int, int>();
		for (int i = 0; i < owned.Count && i < 5; i++)
		{
			// Negative UIDs are skipped here, and members without a character or definition are
			// left out of the count.
			if (owned[i] < 0) continue;
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(owned[i]);
			if (charData == null) continue;

			AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(charData.ID);
			if (charDef == null) continue;

			if (eleCount.ContainsKey((int)charDef.element1))
			{
				eleCount[(int)charDef.element1] = eleCount[(int)charDef.element1]+1;
			}
			else
			{
				eleCount.Add((int)charDef.element1, 1);
			}
			maxNum++;
		}
		
		foreach (KeyValuePair<int, int> pair in eleCount)
		{
			if (pair.Value*2 > maxNum)
			{
				element = pair.Key;
				break;
			}
		}
		
		ElementCount[slot] = element;
	}

	private void LoadEnemyData()
	{
		StartCoroutine(LoadEnemyDefine());
	}
	
	/// <summary>
	/// Requests the table data for this one enemy and waits for its loaded flag. Each stat is its
	/// rate times the base value, truncated, so a rate of 1.5 on 2000 HP gives 3000. The enemy runs
	/// on auto, its actions and real skills are added at level 0, and their effect names are
	/// registered.
	/// </summary>
	private IEnumerator LoadEnemyDefine()
	{
		List<int> enemy = new List<int>();
		enemy.Add(EnemyID);
		
		AS_AirShipEnemyTable.Instance().LoadData(enemy, false);
		while (AS_AirShipEnemyTable.Instance().loaded == false) yield return null;
		
		AS_AirShipEnemyDefine EnemyDefine = AS_AirShipEnemyTable.Instance().Find(EnemyID);
		
		float[] rate = new float[4] { 1, 1, 1, 1 };
		if(EnemyRate != null)
		{
			for(int i = 0 ; i < EnemyRate.Length && i < 4 ; i++)
			{
				rate[i] = EnemyRate[i];
			}
		}
		
		AS_LevelStat stat = new AS_LevelStat();
		stat.HP = (int)(rate[0] * EnemyDefine.stat.HP);
		stat.ATK = (int)(rate[1] * EnemyDefine.stat.ATK);
		stat.DEF = (int)(rate[2] * EnemyDefine.stat.DEF);
		stat.HEL = (int)(rate[3] * EnemyDefine.stat.HEL);

		Enemy.ShipType = -1;
		Enemy.SetMainObject(this.gameObject);
        Enemy.SetBodyOffset(EnemyDefine.bodyOffset);
        Enemy.SetBodyScale(EnemyDefine.bodyScale);
		Enemy.SetBody(EnemyDefine.bodyName, 0, EnemyDefine.subBodyList);
		Enemy.SetStat(stat);
		Enemy.SetHP(stat.HP);
        Enemy.SetElement(EnemyDefine.element);
		Enemy.SetTarget(Airship);
		Enemy.SetAuto(true);

		EnemyOrgLocalPos = new Vector3(7, 0, 0);
		Enemy.SetOrgPos(EnemyOrgLocalPos);
		// Parked 10000 units to the left until SchedulStart slides it in.
		Enemy.transform.localPosition = EnemyOrgLocalPos + new Vector3(-10000, 0, 0);

		for(int i = 0 ; i < EnemyDefine.actionSchedule.Count ; i++)
		{
            AS_AirShipSkillDefine skillDef;
            if (EnemyDefine.localSkillList.TryGetValue(EnemyDefine.actionSchedule[i], out skillDef))
            {
				Enemy.AddAction(skillDef, 0);
				AddEffectName(skillDef.attackEffect);
				AddEffectName(skillDef.hitEffect);
            }
		}
		for(int i = 0 ; i < EnemyDefine.actionReal.Count ; i++)
		{
            AS_AirShipSkillDefine skillDef;
            if (EnemyDefine.localSkillList.TryGetValue(EnemyDefine.actionReal[i], out skillDef))
            {
				// Enemy skills are keyed by their skill ID rather than by a button slot.
				Enemy.AddSkill(skillDef.id, skillDef, 0);
				AddEffectName(skillDef.attackEffect);
				AddEffectName(skillDef.hitEffect);
            }
		}
		Enemy.ValiFinalStat();
		
		SetEnemyHpBar(Enemy.GetHP(), Enemy.GetHPMax());
		
		// Set last so LoadEffectData sees every enemy effect name.
		isEnemyReady = true;
	}
	
	private void SetEnemyHpBar(int hp, int hpMax)
	{
    }
	
    /// <summary>
    /// These hold the same shown, red-end and speed values as the airship bar fields, but for the
    /// enemy.
    /// </summary>
    float EnemyHpSpeed;
    //角色黃球圖片組
    float EnemyHpTarget = 0;
    //角色紅球圖片組
    float EnemyHpTarget2 = 0;
    /// <summary>
    /// Runs the same heal, damage and red catch-up phases as UpdateAirshipHPBar, using the enemy's
    /// HP and covers.
    /// </summary>
    void UpdateEnemyHPBar(float deltaTime)
    {
        if (Enemy.GetHP() > EnemyHpTarget)
        {
            EnemyHpSpeed = Mathf.Abs(1.5f * (Enemy.GetHP() - EnemyHpTarget2));
            EnemyHpTarget += EnemyHpSpeed * deltaTime;
            if (EnemyHpTarget > Enemy.GetHPMax())
            {
                EnemyHpTarget = Enemy.GetHPMax();
            }
            if (EnemyHpTarget >= Enemy.GetHP())
            {
                EnemyHpTarget = EnemyHpTarget2 = Enemy.GetHP();
                EnemyHPEffect.SetActive(false);
            }
            else if (EnemyHPEffect.activeSelf == false)
            {
                EnemyHPEffect.SetActive(true);
            }

            Vector3 sc1 = EnemyHPCover.transform.localScale;
            sc1.x = 1f - EnemyHpTarget / Enemy.GetHPMax();
            EnemyHPCover.transform.localScale = sc1;
            sc1 = EnemyHPRedCover.transform.localScale;
            sc1.x = 0;
            EnemyHPRedCover.transform.localScale = sc1;

            sc1 = EnemyHPEffect.transform.localPosition;
            sc1.x = EnemyHPCover.transform.localPosition.x - EnemyHPCover.GetComponent<tk2dSlicedSprite>().dimensions.x * EnemyHPCover.transform.localScale.x;
            EnemyHPEffect.transform.localPosition = sc1;
        }
        else if (Enemy.GetHP() < EnemyHpTarget)
        {
            if (EnemyHpTarget2 < Enemy.GetHP()) EnemyHpTarget2 = EnemyHpTarget;
            EnemyHpSpeed = Mathf.Abs(3f * (Enemy.GetHP() - EnemyHpTarget2)) * -1;
            EnemyHpTarget += EnemyHpSpeed * deltaTime;
            if (EnemyHpTarget < Enemy.GetHP())
            {
                EnemyHpTarget = Enemy.GetHP();
                EnemyHPEffect.SetActive(false);
            }
            else if (EnemyHPEffect.activeSelf == false)
            {
                EnemyHPEffect.SetActive(true);
            }
            Vector3 sc = EnemyHPCover.transform.localScale;
            sc.x = 1f - EnemyHpTarget / Enemy.GetHPMax();
            EnemyHPCover.transform.localScale = sc;
            sc = EnemyHPRedCover.transform.localScale;
            sc.x = Mathf.Abs(EnemyHpTarget - EnemyHpTarget2) / Enemy.GetHPMax();
            EnemyHPRedCover.transform.localScale = sc;

            sc = EnemyHPRedCover.transform.localPosition;
            sc.x = EnemyHPCover.transform.localPosition.x - EnemyHPCover.GetComponent<tk2dSlicedSprite>().dimensions.x * EnemyHPCover.transform.localScale.x;
            EnemyHPRedCover.transform.localPosition = sc;

            sc = EnemyHPEffect.transform.localPosition;
            sc.x = EnemyHPCover.transform.localPosition.x - EnemyHPCover.GetComponent<tk2dSlicedSprite>().dimensions.x * EnemyHPCover.transform.localScale.x;
            EnemyHPEffect.transform.localPosition = sc;
        }
        else if (EnemyHpTarget != EnemyHpTarget2)
        { //黃色球變少，紅色球跟上
            // After a hit, the negative speed pulls the red end down to the shown HP, where it is
            // clamped.
            EnemyHpTarget2 += EnemyHpSpeed * deltaTime;
            if (EnemyHpTarget2 < EnemyHpTarget) EnemyHpTarget2 = EnemyHpTarget;
            Vector3 sc1 = EnemyHPRedCover.transform.localScale;
            sc1.x = Mathf.Abs(EnemyHpTarget - EnemyHpTarget2) / Enemy.GetHPMax();
            EnemyHPRedCover.transform.localScale = sc1;
        }
        else
        { //HP正常
        }

        SetEnemyHpBar(Enemy.GetHP(), Enemy.GetHPMax());
    }
}
