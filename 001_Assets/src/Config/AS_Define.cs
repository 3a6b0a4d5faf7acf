/*
 * Holds the game's shared constants and small lookup helpers in one class whose members are all
 * static. The constants cover limits for parties, levels, lists and sorting, plus element key and
 * sprite tables and text timing values. The helpers keep no state of their own. They give the
 * opposite battle side and the row and column of a slot index. They turn text into elements and
 * skill targets without regard to case, turn elements into keys through ElementKey, hash text or
 * bytes into lowercase hex MD5 and give the folder code of the active localization.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class AS_Define
{
	// the languages of the texts, as PlayerPrefs "Localization" holds them (the values of AS_Localization)
	public enum LanguageType
	{
		TC = 0,
		JP,
		SC,
		EN
	}

	/// <summary>
	/// Declared const, so the value is copied into calling code at compile time; the static
	/// readonly fields below are read at run time instead.
	/// </summary>
	public const string CLIENT_NAME = "AS Project";
	public const int GAME_MODE_NORMAL = 0;
	public const int GAME_MODE_TIME_ATTACK = 1;
	public const int GAME_MODE_TIME_VS = 2;
	/// <summary>
	/// Tutorial identifiers: the first eight run in sequence from 1000 to 1007, while the two quest
	/// tutorials sit apart at 10112 and 10113.
	/// </summary>
	public const int TUTORIAL_QUEST_ENTRY = 1000;
	public const int TUTORIAL_EVOLVE = 1001;
	public const int TUTORIAL_UPGRADE = 1002;
	public const int TUTORIAL_GACHA = 1003;
	public const int TUTORIAL_SHOP = 1004;
	public const int TUTORIAL_ENTERTAIN = 1005;
	public const int TUTORIAL_HEART = 1006;
	public const int TUTORIAL_HEART2 = 1007;
	public const int TUTORIAL_QUEST_2 = 10112;
	public const int TUTORIAL_QUEST_3 = 10113;
	public static readonly int BATTLE_SPRITE_LAYER = 10;
	public static readonly string CLIENT_VERSION = "4.01";
	public static readonly string CLIENT_VERSION_STR = "4.0.1";
	public static readonly string CLIENT_VERSION_JP = "3.82";
	public static readonly string CLIENT_VERSION_STR_JP = "3.8.2";
	public static readonly bool NEED_CLOSE_BETA_CODE = false;
	public static readonly bool DEBUG_CB_ACCOUNT = false;
	public static readonly int ALL_SYNC_GROUP = 999999;	
    /**怪物的夥伴同步群組 **/
    /* party settings start */
	public static readonly int MAX_PARTY = 5;
	public static readonly int MAX_PARTY_DEFAULT = 5;
	public static readonly int MAX_PARTY_MEMBER = 5;
	/// <summary>
	/// Nine slots suit the three-per-column layout used by FindRowBySlot and FindColBySlot when
	/// slots run from 0 to 8.
	/// </summary>
	public static readonly int MAX_PARTY_SLOT = 9;
	public static readonly int MAX_BATTLE_MEMBER = 6;
    /**玩家隊伍中角色的最大數量 **/
	public static readonly int MAX_SELECT = 5;
    /**玩家隊伍與夥伴中職員角色的最大數量 **/
	public static readonly int MAX_SELL_CHAR = 30;		
    /**玩家最多能夠一次出售的可以獲得的角色數量 **/
	public static readonly int MAX_EDITOR_CHARACTER_DEFINE = 10000;	
    /**最大角色類型的數量（你遊戲的角色數量） **/
	public static readonly int MAX_ITEM_LIST = 100;			
    /**玩家能否一次出售的項目最大類型（遊戲項） **/
	public static readonly int MAX_FRIEND_LIST = 100;		
    /**玩家角色夥伴的最大數量 **/
    public static readonly int MAX_ASSIST_LIST = 20;		// 協助名單
    /**角色的夥伴局或名單的裡面的最大幫助 **/
	public static readonly int MAX_BATTLE_ITEM_LIST = 5;    
    /**在主線任務或支線任務允許使用的最大項目數 **/
	public static readonly int MAX_LEVEL = 99;					// 等級上限
    /**每個角色可以升級的最大等級 **/
	public static readonly int MAX_HEART_LEVEL = 10;
    /** 達到最大水晶水平 **/
	public static readonly int MAX_PLAYER_RANK = 999;
	/// <summary>
	/// Evaluates to 1000, so a table indexed directly by rank covers every rank from 0 through
	/// MAX_PLAYER_RANK.
	/// </summary>
	public static readonly int PLAYER_RANK_TABLE_SIZE = MAX_PLAYER_RANK + 1;
    /**水晶升級規則表為玩家設定的最大數量 **/
	public static readonly int INIT_CHAR_DATA_LIMIT = 30;
	public static readonly int MAX_QUEST_FLAG = 99999;
	public static readonly int DEFAULT_MAX_SYNC_RATE = 70;

	public static readonly float AI_TIME = 0.5f;
	
	public static readonly int DEFAULT_FRIEND_GACHA_POINT = 200;
	public static readonly int UI_HIMTS_CHAR = 1;
	/// <summary>
	/// Sort modes are numbered 0 through 12 with no gaps or duplicates across this block and the
	/// three after the blank line.
	/// </summary>
	public static readonly int SORT_DEFAULT = 0;
	public static readonly int SORT_ID = 1;
	public static readonly int SORT_RARE = 2;
	public static readonly int SORT_COST = 3;
	public static readonly int SORT_LV = 4;
	public static readonly int SORT_ELE = 5;
	public static readonly int SORT_HP = 6;
	public static readonly int SORT_ATK = 7;
	public static readonly int SORT_DEF = 8;
	public static readonly int SORT_HEL = 9;

    public static readonly int SORT_TYPE = 10;
	public static readonly int SORT_RACE = 11;
	public static readonly int SORT_GRADE = 12;
	
	/// <summary>
	/// ParseElement indexes this by an AS_Element cast to int, so entry order must follow the
	/// enum's numeric order.
	/// </summary>
	public static readonly string[] ElementKey = 
	{ 
	   "BoxF_Light",		//ELE_LIGHT	
	   "BoxF_Fire",			//ELE_FIRE	
	   "BoxF_Water",		//ELE_WATER	
	   "BoxF_Wind",			//ELE_WIND,	
	   "BoxF_Light",		//ELE_WOOD,	
	   "BoxF_Dark"			//ELE_Dark	
	};
	
	/// <summary>
	/// Follows the same element order as ElementKey, giving sprite names instead of keys.
	/// </summary>
	public static readonly string[] ElementSpriteName = 
	{ 
	   "ele_light",			//ELE_LIGHT	
	   "ele_fire",			//ELE_FIRE	
	   "ele_water",			//ELE_WATER	
	   "ele_wind",			//ELE_WIND,	
	   "ele_light",			//ELE_WOOD,	
	   "ele_dark",			//ELE_Dark	
	};
	
	public static readonly float DEFAULT_READ_TIMEOUT = 10.0f;
	public static readonly float DRAMA_TEXT_SPEED = 0.2f;
	public static readonly float DRAMA_AUTO_TIME = 5.0f;
	
	public static readonly int MAX_CHAR_WEAPON_SLOT = 2;
	/// <summary>
	/// Unlike its neighbours this field is neither const nor readonly, so any code can overwrite
	/// it; it starts at zero.
	/// </summary>
	public static float BATTLE_MOVE_REF_DIST = 0;

	internal static uint U_MASK_2 = 845849343u;
	internal static int MASK_3 = 78430499;
	internal static float F_MASK_4 = 1.2543049e+08f;

    public static AS_Side GetOppositeSide(AS_Side side)
    {
        AS_Side oppositeSide;
        // Anything other than Player, not just Enemy, maps to Player.
        if (side == AS_Side.Player)
            oppositeSide = AS_Side.Enemy;
        else
            oppositeSide = AS_Side.Player;

        return oppositeSide;
    }

    public static int FindRowBySlot(int slot)
    {
        // Slots run three per column: slot 7 gives row 7 % 3 = 1 here and column 7 / 3 = 2 in
        // FindColBySlot; a negative slot gives a negative row, since C# % keeps the dividend's
        // sign.
        return slot % 3;
    }
    public static int FindColBySlot(int slot)
    {
        return slot / 3;
    }

    public static AS_Element ParseElement(string str)
    {
        // Matching ignores case, so "FIRE" and "Fire" both give ELE_FIRE.
        if (string.Compare(str, "fire", true) == 0)
        {
            return AS_Element.ELE_FIRE;
        }
        else if (string.Compare(str, "water", true) == 0)
        {
            return AS_Element.ELE_WATER;
        }
        else if (string.Compare(str, "wood", true) == 0)
        {
            return AS_Element.ELE_WOOD;
        }
        else if (string.Compare(str, "light", true) == 0)
        {
            return AS_Element.ELE_LIGHT;
        }
        else if (string.Compare(str, "dark", true) == 0)
        {
            return AS_Element.ELE_DARK;
        }
        else
        {
            // Unrecognized text, null included, is logged and falls back to ELE_FIRE instead of
            // throwing, so callers get the same result as for real fire.
            AS_Log.Error("ERROR: ParseElement: invalid string:" + str);
            return AS_Element.ELE_FIRE;
        }
    }

    public static AS_SkillTargetType ParseSkillTarget(string str) 
    {
        if (string.Compare(str, "self", true) == 0)
        {
            return AS_SkillTargetType.SELF;
        }
        else if (string.Compare(str, "ally", true) == 0)
        {
            return AS_SkillTargetType.ALLY;
        }
        else if (string.Compare(str, "team", true) == 0)
        {
            return AS_SkillTargetType.TEAM;
        }
        else if (string.Compare(str, "enemy", true) == 0)
        {
            return AS_SkillTargetType.ENEMY;        
        }
        else if (string.Compare(str, "allEnemy", true) == 0)
        {
            return AS_SkillTargetType.ALL_ENEMY;
        }
        else if (string.Compare(str, "teamExcludeSelf", true) == 0)
        {
            return AS_SkillTargetType.TEAM_EXCLUDE_SELF;            
        }
        else if (string.Compare(str, "environment", true) == 0)
        {
            return AS_SkillTargetType.ENVIRONMENT;
        }
        else
        {
            // Unknown text falls back to ENEMY silently, with no log, unlike ParseElement.
            return AS_SkillTargetType.ENEMY;
        }
    }

    public static string ParseElement(AS_Element element, int sp)
    {
        // sp picks the key variant: 1 appends "_Sp", 2 appends "_Sp2" and any other value returns
        // the plain key; an element whose int value is 1 with sp 2 gives "BoxF_Fire_Sp2", and an
        // int value outside 0 to 5 throws IndexOutOfRangeException.
        if (sp == 1)
        {
            return ElementKey[(int)element] + "_Sp";
        }
        else if (sp == 2)
        {
            return ElementKey[(int)element] + "_Sp2";
        }
        else
        {
            return ElementKey[(int)element];
        }
    }

    public static string ParseElement(AS_Element element)
    {
        return ElementKey[(int)element];
    }

    public static string CalculateMD5(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        // Encodes the text as UTF-8 first, so the same text gives the same digest on every
        // platform.
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Each byte becomes lowercase hex padded to two digits: byte 10 gives "a", then "0a",
            // so the 16-byte digest yields 32 characters.
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
    
    /// <summary>
    /// Uses the same digest and hex formatting as the string overload, applied to the raw bytes
    /// with no text encoding.
    /// </summary>
    public static string CalculateMD5(byte[] bytes)
    {
        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
    
    public static string GetLocalizationPath()
    {
        // Without a loaded AS_ProjectSetting the result is an empty path, the same as for an
        // unmapped localization.
        if (AS_ProjectSetting.Instance == null)
            return "";
        return GetLocalizationPath(AS_ProjectSetting.Instance.localization);
    }
    
    public static string GetLocalizationPath(AS_Localization localization)
    {
        // Maps each localization to the two-letter folder code that matches the LanguageType
        // names; any value not listed gives an empty string.
        switch (localization)
        {		
			  case AS_Localization.Japanese:
				return "JP";
            case AS_Localization.SimplifiedChinese:
				return "SC";
	case AS_Localization.English:
                return "EN";
            case AS_Localization.TraditionalChinese:
				return "TC";
            default:
                return "";
        }
    }

    public static AS_ExpDisplayStyle NextExpDisplayStyle(AS_ExpDisplayStyle currentStyle)
    {
        // Steps to the next style by enum value and wraps from REMAIN to PORTION; this forms a
        // cycle only if REMAIN is the last value and PORTION the first.
        if (currentStyle == AS_ExpDisplayStyle.REMAIN)
            currentStyle = AS_ExpDisplayStyle.PORTION;
        else
            currentStyle = currentStyle + 1;

        return currentStyle;
    }
}
