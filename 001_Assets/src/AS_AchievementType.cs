/*
 * Defines integer codes for achievement groups and for the kinds of action an achievement tracks.
 * They are static readonly fields rather than const, so they read as plain ints at run time but
 * cannot be used as case labels in a switch statement.
 */
using UnityEngine;

public class AS_AchievementType {

    /// <summary>
    /// Group codes are a numbering separate from the type codes below, so the same integer, such as
    /// 1, is a group here and LOGIN as a type.
    /// </summary>
    public static readonly int GROUP_N			= 1;	// 通常の実績
    public static readonly int GROUP_T			= 2;	// トロフィー
    public static readonly int GROUP_C			= 2;	// イベントミッション
    public static readonly int GROUP_E			= 3;	// 拡張実績

    /// <summary>
    /// Type codes are listed out of numeric order; the values run from 0 to 32, no two are equal
    /// and 22 is not taken, so a new code must be checked against the whole list.
    /// </summary>
    public static readonly int NONE				= 0;	// 無し
    public static readonly int LOGIN			= 1;	// プレイヤログイン
    public static readonly int LEVEL			= 2;	// プレイヤレベルUP
    public static readonly int CHAR				= 3;	// キャラ入手
    public static readonly int QUEST			= 4;	// クエストクリア
    public static readonly int KILL				= 7;	// 特定のキャラを数匹倒す
    public static readonly int FRIEND_ADD		= 23;	// フレンド追加
    public static readonly int FRIEND			= 5;	// 特定のキャラと5連戦
    public static readonly int ASSIST			= 6;	// 特定のキャラをアシスタントに使う
    public static readonly int ASSIST_ASTRANGER	= 16;	// 特定のキャラをアシスタントにつかう
    public static readonly int UPGRADE			= 13;	// 特定のキャラをエンハンス
    public static readonly int EVOLVE			= 19;	// 特定のキャラを進化
    public static readonly int TERRAIN			= 24;	// エリアイベントクリア
    public static readonly int QUEST_TYPE		= 8;	// 特定のクエストタイプをやる
    public static readonly int KILL_ID			= 9;	// 特定のenemyIdを倒したときにやる
    public static readonly int COMPLETE			= 10;	// 特定のクエストIDをクリアする
    public static readonly int QUEST_LIST		= 11;	// 倒してないボスモンスター7種 (赤は関係ない)
    public static readonly int QUEST_LIST_R		= 12;	// 倒してないボスモンスター3種 (青・緑は関係ない、赤のみ)
    public static readonly int CHAR3RARE		= 14;	// 3★入手
    public static readonly int CHAR5RARE		= 15;	// 5★入手
    public static readonly int GACHA_FRIEND		= 17;	// フレンドさん召喚
    public static readonly int GACHA_RARE		= 18;	// 3★以上召喚
    public static readonly int DUNGOEN_MONEY	= 20;	// 遺灰回収イベントクリア
    public static readonly int OVERKILL			= 21;	// 第三種接近遭遇
    public static readonly int CHAR_LEVEL		= 25;	// 特定の公開IDを特定のレベル以上にする
    public static readonly int GIFT_EXCHANGE	= 26;	// 交換完了通知を送る
    public static readonly int GIFT_EXCHANGE_MONEY	= 27;	// 交換で魔貨を入手
    public static readonly int GIFT_EXCHANGE_SOUL	= 28;	// 交換で魔血を入手
    public static readonly int KEY_OPEN_QUEST = 29;
    public static readonly int KEY_OPEN_QUEST_ID = 30;
    public static readonly int USE_STAMINA = 31;
    public static readonly int SELL_CHAR = 32;
}
