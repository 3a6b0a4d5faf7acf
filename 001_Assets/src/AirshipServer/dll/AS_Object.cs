/*
 * Shared data shapes for the battle, shop, quest, exploration and drama code: enums that name
 * states and kinds, and plain structs that carry records between callers. None of the types has
 * behaviour, and the structs are copied on assignment, so changing a copy does not change the
 * stored record. Several enums add alias members bound to existing values. Two such names compare
 * equal, and a switch can hold only one case label per value.
 */
using Boomlagoon.JSON;

/// <summary>
/// CHAR_ENTER is set to 6, so 4 and 5 have no name. DEAD, DISAPPEAR and ESCAPE all equal CHAR_DEAD
/// (3), DIE equals CHAR_FINISH (2) and NORMAL_ATTACK equals CHAR_ACTION (1). ToString on value 3
/// returns one of the four names that share it, so don't rely on which one.
/// </summary>
public enum AS_CharacterState {
	CHAR_WAIT,
	// 通常時
	CHAR_ACTION,
	// スキル発動中
	CHAR_FINISH,    
	// 行動後
	CHAR_DEAD,      
	// 死亡状態
	CHAR_ENTER = 6,
	// 出撃状態
	DEAD = CHAR_DEAD, DIE = CHAR_FINISH, NORMAL_ATTACK = CHAR_ACTION, DISAPPEAR = CHAR_DEAD, ESCAPE = CHAR_DEAD,	// the other spellings the scripts use (the turn checks: DIE done for the turn, DISAPPEAR and ESCAPE out of the fight)
};

/// <summary>
/// Values run 0 to 4, and the mixed-case members are aliases, so Critical, CRITICAL and value 1 are
/// the same.
/// </summary>
public enum AS_HitTextType {
	FUSION = 0,
	CRITICAL,
	OVERKILL,
	CHARGE,
	RESIST,
	Fusion = FUSION, Critical = CRITICAL, Overkill = OVERKILL, ActCharge = CHARGE, Resist = RESIST,	// AS_HitText's spellings
};

public enum AS_HitType
{
	/// <summary>
	/// Numbering starts at 1, so default(AS_HitType) is 0 and matches no member.
	/// </summary>
	DIRECT_HIT = 1,
	SHOT_HIT,
	SELF_EFFECT,
	TEAM_EFFECT,
	FOO = SELF_EFFECT,	// a hit on the actor itself (one target, no drop)
};

public enum AS_EffectType
{
	/// <summary>
	/// EFFECT and SMOOTH_MOVE are both 0, which is also the default value.
	/// </summary>
	SMOOTH_MOVE = 0,
	PARTICLES,
	EFFECT = SMOOTH_MOVE,
};

/// <summary>
/// A default instance has zero damage and every flag false.
/// </summary>
public struct ActionDamageInfo
{
	public float totalDamage;
	public bool  isCritical;
	public bool  isKiller;
	public bool isDestroyBarrier;
};

// ガチャ商品定義用
public struct AS_GoodsDefine
{
	/// <summary>
	/// In an instance created without setting them, the strings are null and the DateTime fields
	/// are DateTime.MinValue.
	/// </summary>
	public string 	id;
	public string	dependID;
	public int		group;
	public bool		dependCreateTime;
	public bool		dependEventTime;
	public int		dependElapsedTime;
	public string 	Name;
	public int 		type;
	public int 		count;
	public int 		freeCount;
	public float 	price;
	public bool 	special;
	public string 	BonusDes;
	public bool 	OneTime;
	public int 		maxBuy;
	public bool 	resetCounterWeekly;
	public bool		resetCounterDoubleWeekly;
	public bool		displayCheck;
	public AS_BannerDefine	banner;
	public System.DateTime	eventStartTime;
	public System.DateTime	eventEndTime;
	public string			nutakuImageUrl;
}

// クエスト用敵キャラ定義
[System.Serializable]
public struct AS_QuestEnemyDefine
{
	public int		 ID;
	public int		 level;
	public float     rate;
	public int       count;
	public int       pos;
	public int		 motherCharID;		// 分裂した場合の元の敵ID
	public float     accumulatedRate;
};

[System.Serializable]
public struct AS_QuestTerrainStateDefine
{
	public int 		ID;
	public int		startTurn;
	public bool		isRepeat;
	public int		coolDown;
};

public struct AS_ShopBuyCount
{
	/// <summary>
	/// The count is wrapped in a struct, so reading it from a list or dictionary gives a copy;
	/// write the struct back after changing count.
	/// </summary>
	public int		count;
};

// ****************************************************************
public enum MS_ExploreItemPoolType
{
	/// <summary>
	/// Numbering starts at 1, so 0 has no name.
	/// </summary>
	SPECIALTY = 1,
	OTHER,
	PEACH,
	TREASURE,
	RARE,
}
// ****************************************************************
public enum MS_WeaponStatType
{
    NONE = 0,
    HP = 1,
    ATK = 2,
    DEF = 3,
    /// <summary>
    /// HEl is spelled as it stands, so parsing this enum from text needs that exact spelling.
    /// </summary>
    HEl = 4,
}
public enum MS_Grade
{
    /// <summary>
    /// Grades rise numerically, so R &lt; SR &lt; SSR holds as a comparison, and UNDEFINED (0) is
    /// the default.
    /// </summary>
    UNDEFINED = 0,
    R = 1,
    SR = 2,
    SSR = 3,
}
public enum DramaActType
{
    /// <summary>
    /// Members from NONE through WaitClick are numbered from 0 upward one by one. Inserting a
    /// member among them shifts every later value and every alias bound to those values.
    /// </summary>
    NONE = 0,
    MENU,
    TITLE,
    NAME,
    CONTENT,
    CONTENT_SRW,
    AREA_BUTTON,
    AREA_BUTTON_L,
    AREA_BUTTON_R,
    AREA_BUTTON_CLICK,
    MINI_DRAMA,
    MINI_DRAMA_POS,
    MINI_DRAMA_ICON,
    MINI_DRAMA_NAME,
    MINI_DRAMA_CONTENT,
    BG,
    BG_EFFECT,
    BGM,
    BGM_PLAY,
    SE,
    VOICE,
    SHAKE_CAM,
    POPUP_FRAME,
    POPUP_FRAME2,
    CHAPTER,
    FADE_IN,
    FADE_OUT,
    CONTINUE,
    WAIT,
    CLEAR,
    CLEAR_WITHOUT,
    NPC_CLEAR,
    NPC_TALK,
    NPC1,
    NPC2,
    NPC3,
    NPC4,
    NPC5,
    NPC1_FADEIN,
    NPC2_FADEIN,
    NPC3_FADEIN,
    NPC4_FADEIN,
    NPC5_FADEIN,
    NPC1_ANI,
    NPC2_ANI,
    NPC3_ANI,
    NPC4_ANI,
    NPC5_ANI,
    NPC1_ANI_LOOP,
    NPC2_ANI_LOOP,
    NPC3_ANI_LOOP,
    NPC4_ANI_LOOP,
    NPC5_ANI_LOOP,
    NPC1_FLIP,
    NPC2_FLIP,
    NPC3_FLIP,
    NPC4_FLIP,
    NPC5_FLIP,
    NPC1_OFFSET,
    NPC2_OFFSET,
    NPC3_OFFSET,
    NPC4_OFFSET,
    NPC5_OFFSET,
    NPC1_SCALE,
    NPC2_SCALE,
    NPC3_SCALE,
    NPC4_SCALE,
    NPC5_SCALE,
    NPC1_MOVEX,
    NPC2_MOVEX,
    NPC3_MOVEX,
    NPC4_MOVEX,
    NPC5_MOVEX,
    NPC1_MOVEY,
    NPC2_MOVEY,
    NPC3_MOVEY,
    NPC4_MOVEY,
    NPC5_MOVEY,
    NPC1_SHAKE,
    NPC2_SHAKE,
    NPC3_SHAKE,
    NPC4_SHAKE,
    NPC5_SHAKE,
    NPC1_EMOTION,
    NPC2_EMOTION,
    NPC3_EMOTION,
    NPC4_EMOTION,
    NPC5_EMOTION,
    NPC1_JUMP,
    NPC2_JUMP,
    NPC3_JUMP,
    NPC4_JUMP,
    NPC5_JUMP,
    NPC1_SCALE_TO,
    NPC2_SCALE_TO,
    NPC3_SCALE_TO,
    NPC4_SCALE_TO,
    NPC5_SCALE_TO,
    SYSTEM_DRAMA,
    SYSTEM_DRAMA_POS,
    SYSTEM_DRAMA_CONTENT,
    CHOOSE,
    WaitClick,	// a pause until the tap (no value); the names below are the other spellings the drama scripts use
    Panel = MENU, PopupTitle = TITLE, TalkName = NAME, Content = CONTENT, SRW_Content = CONTENT_SRW, Voice = VOICE, Sound = SE, SetChoose = CHOOSE,
    AreaButton = AREA_BUTTON, PortraitLeftButton = AREA_BUTTON_L, PortraitRightButton = AREA_BUTTON_R, AreaButtonClick = AREA_BUTTON_CLICK,
    Mini = MINI_DRAMA, MiniPos = MINI_DRAMA_POS, MiniIcon = MINI_DRAMA_ICON, MiniTalkName = MINI_DRAMA_NAME, MiniContent = MINI_DRAMA_CONTENT,
    System = SYSTEM_DRAMA, SystemPos = SYSTEM_DRAMA_POS, SystemContent = SYSTEM_DRAMA_CONTENT, Bg = BG, BgEffect = BG_EFFECT, BGMOld = BGM_PLAY,
    ClearAll = NPC_CLEAR, Npc = NPC_TALK, ShakeCam = SHAKE_CAM, Frame = POPUP_FRAME, Frame2 = POPUP_FRAME2, Continue = CONTINUE, Wait = WAIT,
    DeleteTexture = CLEAR, DeleteOtherTexture = CLEAR_WITHOUT, NPC_1_NAME = NPC1, NPC_5_NAME = NPC5, NPC_1_FLIP = NPC1_FLIP, NPC_1_ANI = NPC1_ANI,
    NPC_1_ANI_LOOP = NPC1_ANI_LOOP, NPC_1_OFFSET = NPC1_OFFSET, NPC_1_SCALE = NPC1_SCALE, NPC_1_MOVE_X = NPC1_MOVEX, NPC_1_MOVE_Y = NPC1_MOVEY,
    NPC_1_EMOTION = NPC1_EMOTION, NPC_1_SHAKE = NPC1_SHAKE, NPC_1_JUMP = NPC1_JUMP, NPC_1_SCALE_TO = NPC1_SCALE_TO,
    /// <summary>
    /// An alias without its own value takes the previous value plus one. So Npc_2 is NPC1 + 1,
    /// which is NPC2, and NpcAni_5 is NPC5_ANI. This holds only while each NPC1..NPC5 run above
    /// stays consecutive.
    /// </summary>
    Npc_1 = NPC1, Npc_2, Npc_3, Npc_4, Npc_5, NpcAni_1 = NPC1_ANI, NpcAni_2, NpcAni_3, NpcAni_4, NpcAni_5,
    NpcLoop_1 = NPC1_ANI_LOOP, NpcLoop_2, NpcLoop_3, NpcLoop_4, NpcLoop_5, NpcFlip_1 = NPC1_FLIP, NpcFlip_2, NpcFlip_3, NpcFlip_4, NpcFlip_5,
    NpcOffset_1 = NPC1_OFFSET, NpcOffset_2, NpcOffset_3, NpcOffset_4, NpcOffset_5, NpcScale_1 = NPC1_SCALE, NpcScale_2, NpcScale_3, NpcScale_4, NpcScale_5,
    NpcMoveX_1 = NPC1_MOVEX, NpcMoveX_2, NpcMoveX_3, NpcMoveX_4, NpcMoveX_5, NpcMoveY_1 = NPC1_MOVEY, NpcMoveY_2, NpcMoveY_3, NpcMoveY_4, NpcMoveY_5,
    NpcShake_1 = NPC1_SHAKE, NpcShake_2, NpcShake_3, NpcShake_4, NpcShake_5, NpcJump_1 = NPC1_JUMP, NpcJump_2, NpcJump_3, NpcJump_4, NpcJump_5,
    /// <summary>
    /// A member appended after this line without an explicit value would get NPC5_SCALE_TO + 1,
    /// which is the same value as SYSTEM_DRAMA.
    /// </summary>
    NpcScaleTo_1 = NPC1_SCALE_TO, NpcScaleTo_2, NpcScaleTo_3, NpcScaleTo_4, NpcScaleTo_5,
}
// ****************************************************************
public struct AS_FormulaDefine
{
	public int id;
	public int output;
	/// <summary>
	/// input is null in a default instance. Each ITEM_INPUT entry pairs an item number with a
	/// count.
	/// </summary>
	public ITEM_INPUT[] input;

	public struct ITEM_INPUT
	{
		public int item;
		public int count;
	}
}
// ****************************************************************
[System.Serializable]
public struct AS_PlayerRankDefine
{
	public int 		rank;
	public int		cost;		//コスト
	public int		stamina;	//スタミナ
	public int 		friend;		//フレンド数
	public int		exp;		//英雄度（次のレベルに必要な累積経験値）
};
