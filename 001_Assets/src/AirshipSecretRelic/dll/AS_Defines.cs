using UnityEngine;
using Boomlagoon.JSON;

public enum AS_Side {
	PLAYER_SIDE = 0,	
	ENEMY_SIDE,
	/// <summary>
	/// ENEMY_SIDE is 1, so Neutral is 3. The aliases below reuse 0 and 1, which makes TOTAL_SIDE
	/// follow the last alias as 2. That counts only the two fighting sides, and Neutral lies past
	/// it.
	/// </summary>
	Neutral = ENEMY_SIDE + 2,	// no side (effects); the names below are the other spellings the scripts use
	PLAYER = PLAYER_SIDE, SIDE_PLAYER = PLAYER_SIDE, Player = PLAYER_SIDE, LEFT_PLAYER = PLAYER_SIDE, ALLY = PLAYER_SIDE, SIDE_LEFT = PLAYER_SIDE, LEFT = PLAYER_SIDE,
	ENEMY = ENEMY_SIDE, SIDE_ENEMY = ENEMY_SIDE, RIGHT_PLAYER = ENEMY_SIDE, Enemy = ENEMY_SIDE,
	TOTAL_SIDE
};

public enum AS_Element {
	ELE_NONE = 0,
	ELE_FIRE,
	ELE_WATER,
	ELE_WOOD,
	ELE_LIGHT,
	ELE_DARK,
	/// <summary>
	/// MAX_ELE is 5. A loop over real elements runs from ELE_FIRE to MAX_ELE inclusive and skips
	/// ELE_NONE.
	/// </summary>
	MAX_ELE = ELE_DARK,
	None = ELE_NONE	// the other spelling (MS_WeaponInfoClass)
}

public enum AS_Race {
	MAX_RACE = 25
}

public enum AS_UnitType
{
	NONE,
	BALANCE,	// オールマイティ
	ASSASSIN,	// 暗殺
	TANK,		// タンク
	RANGER,		// レンジャー
	MAGE,		// 魔法
	HEALER,		// ヒーラー
	/// <summary>
	/// MAX_TYPE is 6, inclusive, so NONE is not a real type.
	/// </summary>
	MAX_TYPE = HEALER,
	None = NONE	// the other spelling (MS_WeaponInfoClass)
};

public enum AS_SkillType
{
	ATTACK = 1,
	HEAL,
	SUPPORT,
	LEADER,
	TERRAIN,
	PLAYER,
};

public enum AS_ActionType
{
	ATTACK = 1,
	/// <summary>
	/// HEAL and SUPPORT are 3 and 4 here, but 2 and 3 in AS_SkillType. The two enums therefore do
	/// not convert into each other by value.
	/// </summary>
	HEAL = 3,
	SUPPORT = 4,
	eAction1 = ATTACK,
};

public enum AS_SkillTargetType
{
	SELF = 1,
	TEAM,
	ALLY,
	ENEMY,
	ALL_ENEMY,
	TEAM_EXCLUDE_SELF,
	/// <summary>
	/// Value 7 is unused, and PLAYER_LEADER takes 9.
	/// </summary>
	ENVIRONMENT = 8,
	ENEMY_AREA = TEAM, TERRAIN = ENVIRONMENT, PLAYER_LEADER = 9,	// the battle's spellings (an item on the whole team, a terrain skill, the leader)
	FRACTION = TEAM,	// the airship skills' name for their own side
};

public enum AS_VoiceType {
	APPEAR,
	ATTACK,
	SKILL,
	WIN,
	BATTLE_START = APPEAR, BATTLE_WIN = WIN,
};

public enum AS_ActionArea {
	SINGLE = 1,
	ALL,
	CROSS,
	COLUMN_1,
	COLUMN_2,
	COLUMN_3,
	ROW,
	X,
	TOP_BOTTOM_ROW, 	// 上３，下３
	LEFT_SLASH,		// ／３
	RIGHT_SLASH,		// ＼３
	CORNERS,		// ４隅
	FOUR,			// ４
	DOUBLE_FRONT,		// 前２
	DOUBLE_BACK,		// 後２
	H,			// ４，５，６，７，９
	ROTATED_H,		// ２，３，５，７，８	
	ROW_1,			// １，２，３
	ROW_2,			// ４，５，６
	ROW_3,			// ７，８，９
	/// <summary>
	/// The counting runs on from SINGLE = 1, so ROW_3 is 20 and ALL_EXCLUDE_SELF is 21.
	/// </summary>
	ALL_EXCLUDE_SELF,    // AllExcludeSelf
	eCenter = SINGLE, eSelfPos = ROW, eSwapSameCol = COLUMN_2,	// the other spellings AS_DetailCharInfo uses
};

public enum AS_ActionPos {
	NORMAL_MOVE = 1,
	NOT_MOVE,
	FLASH_MOVE,
};

public enum AS_AbilityApplyType {
	ALWAYS = 1,
	ATTACK,
	DEFENCE,
};

[System.FlagsAttribute]
public enum AS_ElementBit
{
	/// <summary>
	/// Each bit is shifted by the AS_Element value, so FIRE is 2 and DARK is 32. Bit 0 (ELE_NONE)
	/// is never set.
	/// </summary>
	FIRE = 1 << (int)AS_Element.ELE_FIRE,
	WATER = 1 << (int)AS_Element.ELE_WATER,
	WOOD = 1 << (int)AS_Element.ELE_WOOD,
	LIGHT = 1 << (int)AS_Element.ELE_LIGHT,
	DARK = 1 << (int)AS_Element.ELE_DARK,
}

public enum AS_ModifierApplyTime {
	ALWAYS = 1,
	/// <summary>
	/// The values 2 and 5 are unused. These numbers do not match AS_SkillApplyType's.
	/// </summary>
	ONCE = 3,
	TURN = 4,
	SECTION = 6,
}

public enum AS_SkillApplyType {
	FOREVER = 1,
	ONCE,
	TURN,
	AREA = ONCE,	// an item used at once on its targets, not kept as an instance
}

public enum AS_ModifierProcessOrder
{
	PRE_PROCESS = 1,
	NORMAL,
	POST_PROCESS
}

public enum AS_SupportInstanceType
{
	NONE,
	AS_SKILL_INSTANCE,
	AS_PRE_SKILL_INSTANCE,
	AS_POST_SKILL_INSTANCE,
	AS_ITEM_INSTANCE,
	AS_TERRAIN_STATE_INSTANCE,
	AS_PLAYER_SKILL_INSTANCE,
	ITEM = AS_ITEM_INSTANCE, TERRAIN = AS_PRE_SKILL_INSTANCE, ASSIST = AS_POST_SKILL_INSTANCE,	// the snapshot's spellings
}

[System.Serializable]
public struct AS_ItemDrop
{
	public int itemID;
	public int count;
	public float rate;
	public float accumulatedRate;
}

public enum AS_DropType
{
	INVALID,
	MONEY,
	SOUL,
	S_STONE,
	R_STONE,
	BS_STONE,
	BR_STONE,
	EXP,
	ITEM,
	TREASURE,
	EGG_1,	  //【飛竜のタマゴ】　レア度
	EGG_2,    //【精霊のタマゴ】　レア度
	EGG_3,	  //【魔人のタマゴ】　レア度
	EGG_4,	  //【狂戦士のタマゴ】レア度
	EGG_5,	  //【聖剣のタマゴ】　レア度
	POINT,
	EX_TICKET,
	// the battle drops' spellings (AS_BattleDrop); the clay dolls are the eggs, ORANGE..RED
	COIN = MONEY, AS_DROP_MONEY = MONEY, AS_DROP_SOUL = SOUL, AS_DROP_SP_SOUL = S_STONE, AS_DROP_HP_HEART = R_STONE, AS_DROP_SKILL_STONE_TOWN = BS_STONE, AS_DROP_HP_HEART_TOWN = BR_STONE,
	AS_DROP_EXP = EXP, AS_SP_DROP_ITEM = ITEM, AS_DROP_CLAY_DOLL_ORANGE = EGG_1, AS_DROP_CLAY_DOLL_GREEN = EGG_2, AS_DROP_CLAY_DOLL_YELLOW = EGG_3, AS_DROP_CLAY_DOLL_BLUE = EGG_4, AS_DROP_CLAY_DOLL_RED = EGG_5,
	AS_DROP_POINT = POINT, AS_DROP_EX_TICKET = EX_TICKET,
};

public struct AS_EggDrop
{
	public int 	eggID;
	public int	eggLevel;
	public int	eggSync;
	public int 	UID;
};

public enum AS_LoginGiftType {
	INVALID,
	MONEY,
	FRIEND_POINT,
	MAGIC_STONE,
	CHARACTER,
	ITEM,
	GACHA_TICKET,
	STAMINA_TICKET,
	CONTINUE_TICKET,
	GACHA_TICKET_EX,
	ENERGY_TICKET,
	QUEST_TICKET,
	// the other spellings of the event and achievement screens (AS_AchievementsClass, AS_PointEventMainClass, AS_PointEventRewardClass, AS_PointEventResultClass, AS_RaidBossRewardClass, AS_VIPLoginBonusClass)
	None = INVALID, NONE = INVALID, Error = INVALID, GAIN_NONE = INVALID,
	Money = MONEY, Coin = MONEY, COIN = MONEY, GOLD = MONEY, GAIN_GOLD = MONEY,
	FriendPoint = FRIEND_POINT, FRIENDPOINT = FRIEND_POINT, TOKEN = FRIEND_POINT, GAIN_FRIENDPOINT = FRIEND_POINT,
	Magicstone = MAGIC_STONE, MagicStone = MAGIC_STONE, MAGICSTONE = MAGIC_STONE, STONE = MAGIC_STONE, GAIN_STONE = MAGIC_STONE,
	Char = CHARACTER, CHAR = CHARACTER, CARD = CHARACTER, LIST_CHAR = CHARACTER,
	Item = ITEM, GAIN_ITEM = ITEM,
	GachaTicket = GACHA_TICKET, Ticket = GACHA_TICKET, TICKET = GACHA_TICKET, GAIN_TICKET = GACHA_TICKET,
	StaminaFruit = STAMINA_TICKET, STAMINA_FRUIT = STAMINA_TICKET, GAIN_TILISOUP = STAMINA_TICKET, ENERGY = STAMINA_TICKET,
	ContinueItem = CONTINUE_TICKET, ContinueLife = CONTINUE_TICKET, CONTINUE = CONTINUE_TICKET, GAIN_REPEATSOUP = CONTINUE_TICKET,
	ExTicket = GACHA_TICKET_EX, TicketEx = GACHA_TICKET_EX, TICKET_EX = GACHA_TICKET_EX, GAIN_TICKET_EXTRA = GACHA_TICKET_EX,
	APEVENT_ITEM = ENERGY_TICKET,
	QuestTicket = QUEST_TICKET, Quest = QUEST_TICKET, QUEST = QUEST_TICKET, EXPEVENT_ITEM = QUEST_TICKET, GAIN_TICKET_S = QUEST_TICKET,
	// AS_LoginBonusClass's (by the texts each shows)
	Character = CHARACTER, Friend = FRIEND_POINT, BasilCoin = MONEY, Glasstal = MAGIC_STONE, AddTime = STAMINA_TICKET, ContinueUse = CONTINUE_TICKET, ServantCoin = QUEST_TICKET,
}

public enum AS_WelcomeBackGiftType {
	INVALID,
	MONEY,
	FRIEND_POINT,
	MAGIC_STONE,
	CHARACTER,
	ITEM,
	GACHA_TICKET,
	STAMINA_TICKET,
	CONTINUE_TICKET,
	GACHA_TICKET_EX,
	ENERGY_TICKET,
	QUEST_TICKET,
	// the other spellings the scripts use, one value each (as AS_LoginGiftType's)
	Special = INVALID, Money = MONEY, FriendPoint = FRIEND_POINT, MagicStone = MAGIC_STONE, Char = CHARACTER, Item = ITEM,
	Stamina = STAMINA_TICKET, Continue = CONTINUE_TICKET, Ticket = GACHA_TICKET_EX, Uses = QUEST_TICKET, Quest = GACHA_TICKET,
}

public enum AS_NextScene {
	INIT = 0,
	NEW_GAME,   // AS_TitleScene.cs
	ENTER_GAME,   // 名前入力等　(TitleSceneのチュートリアルを連携）
	BATTLE,     // バトルシーン
	BACK_HOME,  // AS_HomeScene.cs等
	RAID_BOSS,  // RAIDBOSSシーン
	// the other spellings the scripts use, one value each; states with no counterpart have values of their own
	START = NEW_GAME, DownPatchTutorialScene = NEW_GAME,
	MAIN_SCENE = ENTER_GAME, DownPatchScene = ENTER_GAME, HomeAfterSecretStage = ENTER_GAME, REENTER_GAME = ENTER_GAME, HOME = ENTER_GAME, NS_HOME = ENTER_GAME,
	GAME = BATTLE, PraparationScene = BATTLE, BATTLE_SCENE = BATTLE, Battle = BATTLE, RaidBoss = RAID_BOSS,
	/// <summary>
	/// Title is 6, Event 7, EXTRA_BOSS_BATTLE and NORMAL_BATTLE_MENU 8, and GAMBLING_EVENT_RESULT
	/// 9. The value 9 follows from the alias just before it.
	/// </summary>
	Title = RAID_BOSS + 1, Event, EXTRA_BOSS_BATTLE, NORMAL_BATTLE_MENU = EXTRA_BOSS_BATTLE, GAMBLING_EVENT_RESULT,
	COMPOSITION2 = BACK_HOME, COMPOSITION3 = EXTRA_BOSS_BATTLE,	// loading's way home from a battle: the result's, and leaving the battle (menu, error)
}

public enum AS_ServerType
{
	TestServer = 0,		//_beta(開発用)
	AdHoc		,		//_adhoc(_betaの一般公開版)
	ProductionServer,	//_live(本番用)
	/// <summary>
	/// LOCAL is 3, one past ProductionServer.
	/// </summary>
	DEV = TestServer, LOCAL = ProductionServer + 1,	// the other spellings the scripts use; LOCAL: a server on the developer's machine
}

public enum AS_Localization {
	/// <summary>
	/// Because TraditionalChinese is 0, it is also the value of an unset field,
	/// default(AS_Localization).
	/// </summary>
	TraditionalChinese = 0,
	Japanese,
	SimplifiedChinese,
	// the other spellings the scripts use, one value each; languages no build ships have values of their own
	TW = TraditionalChinese, CHT = TraditionalChinese, Taiwan = TraditionalChinese, __Tw = TraditionalChinese, CHINESE_TRADITIONAL = TraditionalChinese,
	JP = Japanese, JA = Japanese, JPN = Japanese, JPA = Japanese, JAPAN = Japanese, JAPANESE = Japanese, jp = Japanese, jpn = Japanese, eJapan = Japanese, kJP_Katakana = Japanese,
	EN = English, US = English, en = English, __En = English, SEA = English,
	Korean = 10, KR = Korean, KOREA = Korean, KOR = Korean, kr = Korean, Thai = 11, TH = Thai, TH_TH = Thai, French = 12, France = French, FRENCH = French,
	SPANISH = 13, vi = 14, HK = 15, Other = 16, UNITY_LOCAL = 17,
	CN = SimplifiedChinese, CHS = SimplifiedChinese, chn = SimplifiedChinese, ch = SimplifiedChinese, eChina = SimplifiedChinese, LIFE_IN_CHINA = SimplifiedChinese,
	/// <summary>
	/// English has no explicit value, so it follows LIFE_IN_CHINA (2) and becomes 3. Moving it, or
	/// adding members above it, changes its number and the number of every alias that points to it.
	/// </summary>
	English
}

public enum AS_Sex
{
	NEUTRAL = 0,
	MALE,
	FEMALE,
}

// バナー定義
[System.Serializable]
public struct AS_BannerDefine {
	public enum BANNER_TYPE {
		NONE = 0,
		NOTICE,					// お知らせ
		GACHA,					// ガチャ
		URL,					// ページ遷移
		QUEST,					// クエストへの誘導
		TOFRIEND,				// フレンド絞り込み
		QUEST_ZONE,				// キャンペーンクエストへの誘導
		EVENT,					// イベントへの誘導
		SHOP,					// ショップへの誘導
		BUYQUEST,				// ショップクエストへの誘導
		RAIDBOSS,				// フリーレイドへの誘導
		POINTEVENT,				// ポイントイベントへの誘導
		// the other spellings the scripts use, one value each
		URI = URL, USER_QUEST = QUEST, FRIEND = TOFRIEND, GOOGLE_STORE = SHOP, ITEM_SHOP = BUYQUEST, RAID = RAIDBOSS,
	}

	public BANNER_TYPE 			Type;
	public string 				title;
	public string 				name;
	public int 					value;
	public string				valueStr;
	public string 				startTime;
	public string 				endTime;
	public bool					displayTime;
	public int					week;
	public AS_WeeklyRepeatInfo	weeklyRepeat;
	public int					platform;
	public bool 				imageValid;
}

public enum AS_PaymentMethod
{
	UNKNOWN = 0,
	GOOGLE_PLAY,
	APP_STORE,
};

public enum AS_ExpDisplayStyle
{
	PORTION = 0,
	REMAIN,
	/// <summary>
	/// MIN and MAX are aliases of PORTION (0) and REMAIN (1), not bounds of their own.
	/// </summary>
	MIN = 0x00,
	MAX = 0x01,
	Fraction = PORTION, Exp = PORTION,	// the other spellings the scripts use ("gained / next")
};

public enum AS_LogLevel
{
	DEBUG = 0,
	WARNING,
	ERROR
}
