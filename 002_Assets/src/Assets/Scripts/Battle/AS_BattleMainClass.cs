/*
 * Holds the state of the battle scene controller in one part of a partial class: tuning constants,
 * scene and prefab references, object pools, per-slot arrays, and progress, reward, timer and
 * snapshot fields, with no methods. Per-slot arrays are sized from AS_BattleDefine.MAX_BATTLE_SLOT
 * and item arrays from AS_Define.MAX_BATTLE_ITEM_LIST when the object is constructed, so every
 * index into them must stay below those limits. Several fields start at values other than their
 * type default, such as the -1 slot markers and the HP and overkill timers, and those values are
 * part of the starting state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Holoville.HOTween;
using SmoothMoves;
using UnityEngine;


public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	public bool isDebugSection;

	public bool isDebugCutin;

	public bool isDebugNotStart;

	public bool isDebugNotPreloadEffect;

	public bool isInit;

	/// <summary>
	/// These are readonly instance fields rather than const, so they are set once per object and
	/// cannot appear in constant expressions, unlike the constants below.
	/// </summary>
	private readonly float DYING_COLOR_TIME = 1.3f;

	private readonly float FLASH_COLOR_TIME = 2.6f;

	private readonly float BARRIER_COLOR_TIME = 1.7f;

	private const float HP_BAR_SIZE = 742f;

	private const float BARRIER_BAR_X_OFFSET = 1f;

	private const float SHOW_ADD_EFFECT_TIME = 0.2f;

	private const float ADD_EFFECT_SCALE_ADD = 0.5f;

	private const float ADD_ICON_EFFECT_SCALE_ADD = 1f;

	private const float HP_UPDATE_TOTAL_TIME = 0.5f;

	private const float HP_UPDATE_TOTAL_TIME_2 = 3f;

	private const float HP_UPDATE_SPEED_UP_TIME = 0.3f;

	/// <summary>
	/// This also seeds waitHPUpdateTime_2, so changing it changes that field's starting wait too.
	/// </summary>
	private const float HP_WAIT_TOTAL_TIME_2 = 1.5f;

	private const int DEFAULT_MAX_COIN_DROP = 150;

	private const float OVERKILL_BAR_TIME = 1f;

	private const int PANEL_OPEN_Y = 210;

	private const int PANEL_CLOSE_Y = 0;

	private const float ITEM_PANEL_SPEED = 500f;

	private const float OVERLAY_TIME = 0.3f;

	private const float OVERLAY_ALPHA = 0.5f;

	private const float MEET_TIME = 0.5f;

	/// <summary>
	/// FIRST_MEET_TIME and MEET_TIME both hold 0.5, and the two speeds below both hold 36, but they
	/// are separate constants and can be tuned apart.
	/// </summary>
	private const float FIRST_MEET_TIME = 0.5f;

	private const float SCROLL_SPEED = 12f;

	private const float MEET_SPEED = 36f;

	private const float FIRST_MEET_SPEED = 36f;

	private const float CLEAR_PANEL_TIME = 3.5f;

	private const float WIN_CLEAR_PANEL_TIME = 7.5f;

	private const int CHECK_NUMBER_2_LIMIT = 50;

	private Vector3 targetMarkOffset = new Vector3(0f, 3f, 0f);

	/// <summary>
	/// Holds each index from 0 through 8 exactly once, in a fixed order starting at 4. Taking
	/// entries in turn therefore yields nine distinct indices. The length of nine is written out
	/// here and does not follow MAX_BATTLE_SLOT.
	/// </summary>
	private int[] enemySpawnSlot = new int[]
	{
		4,
		2,
		0,
		8,
		6,
		3,
		7,
		1,
		5
	};

	private const float CUT_IN_TIME = 1f;

	/// <summary>
	/// Maps fifteen integer keys to six distinct names, and several keys share a name, for example
	/// 3, 6 and 22 all give WindElement. The keys are not contiguous: 8, 9, 11 to 15 and 17 to 19
	/// are absent. Reading a missing key through the indexer throws KeyNotFoundException, while
	/// TryGetValue returns false.
	/// </summary>
	private Dictionary<int, string> bgid2Bgm = new Dictionary<int, string>
	{
		{
			1,
			"FireElement"
		},
		{
			2,
			"EarthElement"
		},
		{
			3,
			"WindElement"
		},
		{
			4,
			"WaterElement"
		},
		{
			5,
			"MetalElement"
		},
		{
			6,
			"WindElement"
		},
		{
			7,
			"EarthElement"
		},
		{
			10,
			"WaterElement"
		},
		{
			16,
			"ExtraBGM"
		},
		{
			20,
			"FireElement"
		},
		{
			21,
			"WaterElement"
		},
		{
			22,
			"WindElement"
		},
		{
			23,
			"MetalElement"
		},
		{
			24,
			"EarthElement"
		},
		{
			25,
			"ExtraBGM"
		}
	};

	private GameObject debugNotice;

	/// <summary>
	/// Each of these button arrays has a fixed length from its define constant, and every element
	/// is null until it is assigned.
	/// </summary>
	private GameObject[] charButton = new GameObject[AS_BattleDefine.MAX_BATTLE_SLOT];

	private GameObject[] charButtonBase = new GameObject[AS_BattleDefine.MAX_BATTLE_SLOT];

	private GameObject[] itemButton = new GameObject[AS_Define.MAX_BATTLE_ITEM_LIST];

	public AS_DetailCharInfo detailCharInfo;

	public AS_QuickCharInfo quickCharInfo;

	/// <summary>
	/// Holds two rows of MAX_BATTLE_SLOT positions, and every entry starts at Vector3.zero.
	/// </summary>
	private Vector3[,] charBasePos = new Vector3[2, AS_BattleDefine.MAX_BATTLE_SLOT];

	public GameObject actionHint;

	public GameObject blackCover;

	private AS_BattleCharacterClass leaderBattleChar;

	private AS_BattleCharacterClass assistBattleChar;

	private GameObject basicButtonPrefab;

	/// <summary>
	/// The length of six is written out here, as it is for memberElementExist, and does not come
	/// from a define constant.
	/// </summary>
	private GameObject[] battleButtonPrefab = new GameObject[6];

	private GameObject itemButtonPrefab;

	public tk2dSpriteCollectionData itemSpriteCollection;

	private GameObject shadowPrefab;

	public GameObject hitNumberPrefab;

	public GameObject hitTextPrefab;

	public GameObject cutInPrefab;

	public GameObject dropPrefab;

	public GameObject overkillDropPrefab;

	public GameObject elitePrefab;

	public GameObject modifierIconPrefab;

	public int hitDropTotal;

	/// <summary>
	/// Each pool list starts empty when the object is constructed.
	/// </summary>
	public List<GameObject> effectPool = new List<GameObject>();

	public List<GameObject> particlePool = new List<GameObject>();

	public List<GameObject> enemyEffectPool = new List<GameObject>();

	public List<GameObject> enemyParticlePool = new List<GameObject>();

	public List<GameObject> bodyEffectPool = new List<GameObject>();

	public List<GameObject> bodyParticlePool = new List<GameObject>();

	public List<GameObject> hitNumPool = new List<GameObject>();

	public List<GameObject> hitTextPool = new List<GameObject>();

	public List<GameObject> dropPool = new List<GameObject>();

	public List<GameObject> overkillDropPool = new List<GameObject>();

	private List<GameObject> cutInList = new List<GameObject>();

	private float cutInEndTime;

	public GameObject cutInBG;

	public bool isCutIn;

	public GameObject battleBG;

	public GameObject charGroup;

	public GameObject enemyGroup;

	public GameObject effectGroup;

	public GameObject effectHitGroup;

	public GameObject enemyEffectGroup;

	public GameObject itemBG;

	public GameObject targetMark;

	public GameObject hpBarColor;

	public GameObject hpBarColor2;

	public GameObject hpBarBarrier;

	public GameObject overkillBar;

	public tk2dSprite iconElement;

	public TextMesh enemyNameText;

	public GameObject iconTreasure;

	public GameObject root;

	public tk2dTextMesh textMoney;

	public tk2dTextMesh textSoul;

	public tk2dTextMesh textEgg;

	public tk2dTextMesh textExp;

	public GameObject fullOverlay;

	public GameObject itemOverlay;

	public GameObject battleMainUI;

	public GameObject loadingUI;

	public GameObject TopBarRoot;

	public GameObject iconMoney;

	public GameObject iconEgg;

	public GameObject sectionPanel;

	public GameObject startPanel;

	public GameObject bossPanel;

	public GameObject clearPanel;

	public GameObject failPanel;

	public GameObject timeoutPanel;

	public GameObject warningUI;

	public GameObject ReviveDialog;

	private UIFadeInOut ReviveFadeInOut;

	public tk2dTextMesh textReviveItem;

	public tk2dTextMesh textMagicStone;

	private GameObject charButtonPanel;

	private GameObject InfoLayer;

	private GameObject bgCameraObj;

	private GameObject bgCameraFrontObj;

	private GameObject charCameraObj;

	private Camera charCamera;

	private Camera uiCamera;

	public GameObject ConfirmLayer;

	private UIFadeInOut ConfirmFadeInOut;

	private Action confirmCallback;

	private Action cancelCallback;

	public Transform uiAnchorMiddleCenter;

	public Transform uiAnchorTopCenter;

	private AS_BattleMainClass.CharInfoWindowIndices charInfoIndices;

	private GameObject speechBubble;

	private TextMesh speechText;

	/// <summary>
	/// This single wait object is created with the controller and reused for the controller's
	/// lifetime.
	/// </summary>
	private InterruptableTimeWait waitInstruction = new InterruptableTimeWait();

	private GameObject TutorialUIPrefab;

	private GameObject TutorialUI;

	private ScrollAreaPage TutorialPageClass;

	private GameObject TutorialOkButton;

	private bool isCharButtonPanelMoving;

	private bool isItemPanelOpened;

	private bool isInfoMode;

	/// <summary>
	/// Starts at 0.5, the same value as HP_UPDATE_TOTAL_TIME but written as a literal, so changing
	/// that constant does not change this starting value.
	/// </summary>
	private float targetHPUpdateTime = 0.5f;

	private float targetHPLastRatio;

	private float targetHPNextRatio;

	private float targetHPLastRatio_2;

	private float targetHPNextRatio_2;

	/// <summary>
	/// Seeded from HP_WAIT_TOTAL_TIME_2, so it starts at 1.5.
	/// </summary>
	private float waitHPUpdateTime_2 = HP_WAIT_TOTAL_TIME_2;

	private float targetBarrierRatio;

	/// <summary>
	/// Starts at 0.5 even though OVERKILL_BAR_TIME is 1, because the two values are independent.
	/// </summary>
	private float targetOverkillUpdateTime = 0.5f;

	private float targetOverkillLastRatio;

	private float targetOverkillNextRatio;

	private bool showOverkill;

	/// <summary>
	/// The three color factors start at 1, and their times start at 0.
	/// </summary>
	private float spColorFactor = 1f;

	private float spColorTime;

	private float dyingColorFactor = 1f;

	private float dyingColorTime;

	private float barrierColorFactor = 1f;

	private float barrierColorTime;

	private float buttonElementEffectTime;

	public int curBattleSectionIndex;

	/// <summary>
	/// -1 lies outside every array index, so it cannot be mistaken for a real slot.
	/// </summary>
	public int targetSelected = -1;

	public int lastValidEnemySlot = -1;

	public AS_QuestSection curBattleSection;

	/// <summary>
	/// Starts with all six entries false.
	/// </summary>
	public bool[] memberElementExist = new bool[6];

	/// <summary>
	/// A HashSet ignores an Add for a value it already holds, so each race appears at most once.
	/// </summary>
	public HashSet<int> memberRaceSet = new HashSet<int>();

	private bool playerInitOk;

	private bool playerButtonOk;

	private bool enemyInitOk;

	private bool restoreSpawnEnemyOk;

	private bool playerTerrainStateInitOk;

	private float enemyAITime;

	private float charAITime;

	public AS_BattleState battleState;

	private float stateTime;

	private AS_BattleState battleStateBackup;

	/// <summary>
	/// Starts at 2, unlike most timer fields here, which start at 0.
	/// </summary>
	private float nextSectionMoveTime = 2f;

	private int moveCharFromSlot;

	private int moveCharToSlot;

	/// <summary>
	/// Every modifier entry is null until it is assigned.
	/// </summary>
	private AS_Modifier[] terrainModifier = new AS_Modifier[AS_BattleDefine.MAX_BATTLE_SLOT];

	public List<AS_TerrainStateLauncher> playerTerrainStateLauncherList = new List<AS_TerrainStateLauncher>();

	/// <summary>
	/// The player and enemy terrain arrays have the same layout: one entry per battle slot, null
	/// until assigned, beside a launcher list that starts empty.
	/// </summary>
	public AS_TerrainStateInstance[] playerTerrainStateInstanceArray = new AS_TerrainStateInstance[AS_BattleDefine.MAX_BATTLE_SLOT];

	public GameObject[] playerTerrainStateObject = new GameObject[AS_BattleDefine.MAX_BATTLE_SLOT];

	public List<AS_TerrainStateLauncher> enemyTerrainStateLauncherList = new List<AS_TerrainStateLauncher>();

	public AS_TerrainStateInstance[] enemyTerrainStateInstanceArray = new AS_TerrainStateInstance[AS_BattleDefine.MAX_BATTLE_SLOT];

	public GameObject[] enemyTerrainStateObject = new GameObject[AS_BattleDefine.MAX_BATTLE_SLOT];

	private AS_BattleButtonClass charButtonSelected;

	private AS_BattleItemClass itemButtonSelected;

	/// <summary>
	/// itemCarry and itemUsed share the length AS_Define.MAX_BATTLE_ITEM_LIST, so one index
	/// addresses both. Every itemUsed count starts at 0.
	/// </summary>
	private AS_ItemData[] itemCarry = new AS_ItemData[AS_Define.MAX_BATTLE_ITEM_LIST];

	private int[] itemUsed = new int[AS_Define.MAX_BATTLE_ITEM_LIST];

	/// <summary>
	/// Holds one counter per reward type, up to AS_RewardType.MAX_TYPE, and every counter starts at
	/// 0.
	/// </summary>
	public int[] battleReward = new int[AS_RewardType.MAX_TYPE];

	public int eggGet;

	public int coinGet;

	public int exTicketGet;

	public List<int> typeEggGet = new List<int>();

	public List<AS_EggDrop> eggDropList = new List<AS_EggDrop>();

	public List<AS_ItemData> itemDropList = new List<AS_ItemData>();

	public List<int> overkillSuccessList = new List<int>();

	public List<int> deadDropSuccessList = new List<int>();

	private AudioClip bgmClip;

	private string curBGMName = string.Empty;

	/// <summary>
	/// Dictionary.Add throws on a key that is already present, while assignment through the indexer
	/// replaces the existing clip.
	/// </summary>
	private Dictionary<string, AudioClip> audioClipMap = new Dictionary<string, AudioClip>();

	public GameObject buttonMenu;

	private GameObject autoButton;

	private ParticleSystem overkillEffectPS;

	public GameObject treasureEffect;

	public tk2dBaseSprite iconAuto;

	public tk2dBaseSprite iconInfoMode;

	private bool charButtonMoving;

	private bool enableBattleUI;

	private bool isTimeStop;

	public GameObject coinDummyPos;

	private Vector3 originalIconMoneyScale;

	private Vector3 originalTextMoneyScale;

	private Vector3 originalIconEggScale;

	private Vector3 originalTextEggScale;

	private bool showMoneyAddEffect;

	private float curMoneyAddEffectTime;

	private bool showEggAddEffect;

	private float curEggAddEffectTime;

	private bool UseItemRevive;

	public List<int> canGetSPSlotList = new List<int>();

	public List<int> canGetHPSlotList = new List<int>();

	public List<int> allCharSlotList = new List<int>();

	private AS_AssetsBundleBattleCharLoaderClass bundleLoader;

	public GameObject VoicePlayer;

	public GameObject SoundPlayer;

	public string debug3;

	public string debug4;

	public bool snapshotLoaded;

	public bool snapshotWait;

	public bool snapshotSkipSectionInit;

	/// <summary>
	/// A single snapshot object is created with the controller, so snapshot is not null at start.
	/// </summary>
	public AS_BattleSnapshot snapshot = new AS_BattleSnapshot();

	public tk2dTextMesh textTurn;

	public tk2dTextMesh textRemainLIVE;

	public tk2dTextMesh textRemainShort;

	public GameObject timeGroup;

	public GameObject timeGroupLIVE;

	public int lastBossDamage;

	private bool isTimeout;

	private int debugCharID;

	private tk2dSpriteCollectionData CollectionData;
}
