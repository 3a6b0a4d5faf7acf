/*
 * Defines the shared base for battle modifiers. It has a 64-bit flag set naming each buff, debuff
 * and resistance state, two name tables indexed by bit position, and a factory that turns one JSON
 * key/value pair into a concrete modifier subclass. Loading starts in ParseModifierJSONObject or
 * ParseAbilityModifierJSONObject. Each walks a JSON object, hands every entry to
 * NewModifierFromJSONObject, and files each non-null result into one of four lists on the
 * definition, chosen by the modifier's applyTime. The name tables and ParseBuffStateName depend on
 * entry i matching bit 1 << i, so the constants, spriteName and buffStateName must stay in the
 * same order.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

/// <summary>
/// Abstract root of every modifier the factory builds. Being Serializable lets its public instance
/// fields be serialized with an owning object; the static constants and tables are shared by all
/// instances and are not part of that data.
/// </summary>
[System.Serializable]
public abstract class AS_Modifier
{
    //about state
    public static readonly UInt64 NONE = 0;
    /// <summary>
    /// CRITICAL_UP takes bit 0, matching index 0 of spriteName and buffStateName. Each later
    /// constant doubles the previous one and takes the next index; for example STUN is 1 &lt;&lt;
    /// 10 = 1024.
    /// </summary>
    public static readonly UInt64 CRITICAL_UP = 1;
    public static readonly UInt64 DEF_DOWN = 2;
    public static readonly UInt64 DEF_UP = 4;
    public static readonly UInt64 HP_UP = 8;
    public static readonly UInt64 NO_MOVE = 16;
    public static readonly UInt64 PARALYSIS = 32;
    public static readonly UInt64 POISON = 64;
    public static readonly UInt64 NO_SKILL = 128;
    public static readonly UInt64 STR_DOWN = 256;
    public static readonly UInt64 STR_UP = 512;
    public static readonly UInt64 STUN = 1024;
    public static readonly UInt64 HP_REGEN = 2048;
    public static readonly UInt64 HEL_UP = 4096;
    public static readonly UInt64 HEL_DOWN = 8192;
    public static readonly UInt64 SLEEP = 16384;
    public static readonly UInt64 CRITICAL_DOWN = 32768;
    public static readonly UInt64 DAMAGE_UP = 65536;
    public static readonly UInt64 DAMAGE_DOWN = 131072;
    public static readonly UInt64 HP_LIMIT_UP = 262144;
    public static readonly UInt64 HP_LIMIT_DOWN = 524288;
    public static readonly UInt64 RESIST_STR_DOWN = 1048576;
    public static readonly UInt64 RESIST_POISON = 2097152;
    public static readonly UInt64 RESIST_PARALYSIS = 4194304;
    public static readonly UInt64 RESIST_HEL_DOWN = 8388608;
    public static readonly UInt64 RESIST_DEF_DOWN = 16777216;
    public static readonly UInt64 BLEED = 33554432;
    public static readonly UInt64 RESIST_BLEED = 67108864;
    public static readonly UInt64 RESIST_STUN = 134217728;
    public static readonly UInt64 RESIST_SLEEP = 268435456;
    public static readonly UInt64 PRESSURE = 536870912;
    public static readonly UInt64 RESIST_NO_MOVE = 1073741824;
    /// <summary>
    /// RESIST_NO_SKILL is 2^31, past the signed 32-bit range, and the constants after it need more
    /// than 32 bits, which is why all the flags are UInt64.
    /// </summary>
    public static readonly UInt64 RESIST_NO_SKILL = 2147483648;
    public static readonly UInt64 RESIST_PRESSURE = 4294967296;
    /// <summary>
    /// FREEZE and RESIST_FREEZE are bits 33 and 34, the highest in use. A new state would take bit
    /// 35 and needs matching entries appended to both name tables and MAX_STATE raised.
    /// </summary>
    public static readonly UInt64 FREEZE = 8589934592;
    public static readonly UInt64 RESIST_FREEZE = 17179869184;

    /// <summary>
    /// Equals the number of single-bit states (bits 0 through 34) and the length of both spriteName
    /// and buffStateName; NONE is not counted.
    /// </summary>
    public static readonly int MAX_STATE = 35;

    /// <summary>
    /// Mask of the fifteen states grouped as negative, DAMAGE_UP among them, for testing with &amp;
    /// or clearing all at once with &amp; ~. It holds no RESIST_ flag; those sit in
    /// ALL_RESIST_NEGATIVE_STATE.
    /// </summary>
    public static readonly UInt64 ALL_NEGATIVE_STATE = DEF_DOWN
                                                    | NO_MOVE
                                                    | PARALYSIS
                                                    | POISON
                                                    | NO_SKILL
                                                    | STR_DOWN
                                                    | STUN
                                                    | HEL_DOWN
													| SLEEP
													| CRITICAL_DOWN
													| DAMAGE_UP
                                                    | HP_LIMIT_DOWN 
                                                    | BLEED
                                                    | PRESSURE
                                                    | FREEZE;

	/// <summary>
	/// Mask of the twelve resistance flags. CRITICAL_DOWN, DAMAGE_UP and HP_LIMIT_DOWN are negative
	/// states with no RESIST_ constant, so nothing here covers them.
	/// </summary>
	public static readonly UInt64 ALL_RESIST_NEGATIVE_STATE = RESIST_STR_DOWN
                                                            | RESIST_POISON
                                                            | RESIST_PARALYSIS
                                                            | RESIST_HEL_DOWN
                                                            | RESIST_DEF_DOWN
                                                            | RESIST_BLEED
                                                            | RESIST_STUN
															| RESIST_SLEEP
                                                            | RESIST_NO_MOVE
                                                            | RESIST_NO_SKILL
                                                            | RESIST_PRESSURE
                                                            | RESIST_FREEZE;
	
	/// <summary>
	/// Mask of the eight states grouped as positive. The three masks are disjoint, and 15 + 12 + 8
	/// = 35, so together they cover every state bit exactly once.
	/// </summary>
	public static readonly UInt64 ALL_POSTIVE_STATE = CRITICAL_UP
													| DEF_UP
													| HP_UP 
													| STR_UP
													| HP_REGEN
													| HEL_UP
													| DAMAGE_DOWN
													| HP_LIMIT_UP;

    /// <summary>
    /// Decides which list of the owning definition receives this modifier when parsed. It starts as
    /// ALWAYS, so a subclass that never changes it lands in alwaysModifierList. Routing reads it
    /// right after construction, so a subclass must set it before its constructor returns.
    /// </summary>
    protected AS_ModifierApplyTime applyTime = AS_ModifierApplyTime.ALWAYS;
    /// <summary>
    /// Starts at NORMAL for every modifier; no method in this class reads it.
    /// </summary>
    public AS_ModifierProcessOrder processOrder = AS_ModifierProcessOrder.NORMAL;
    /// <summary>
    /// Defaults to 0 and is the number GetDesc reports.
    /// </summary>
    public float modifyValue = 0.0f;
    /// <summary>
    /// State bits this modifier stands for; NONE unless a subclass sets it.
    /// </summary>
    public UInt64 stateType = NONE;
    /// <summary>
    /// Starts false for every new modifier; no method in this class reads or changes it.
    /// </summary>
    public bool isSectionExpired = false;

    /// <summary>
    /// Icon sprite names indexed by bit position: the entry at index i belongs to state 1 &lt;&lt;
    /// i. The trailing comments count from 1, so comment n is index n-1; e.g. "bufficon_Poison" is
    /// comment 7, index 6, bit 64 = POISON. Inserting or reordering an entry shifts every later
    /// state onto the wrong icon.
    /// </summary>
    public static readonly string[] spriteName =
    {
        "bufficon_CrtUp"                    // 1. CRITICAL_UP
		, "bufficon_DefDown"                // 2. DEF_DOWN
		, "bufficon_DefUp"                  // 3. DEF_UP
		, "bufficon_HpUp-0"					  // 4. HP_UP
		, "bufficon_Move"				    // 5. NO_MOVE
		, "bufficon_Paralysis"				  // 6. PARALYSIS
		, "bufficon_Poison"                 // 7. POISON
		, "bufficon_Skill"                  // 8. NO_SKILL
		, "bufficon_StrDown"				  // 9. STR_DOWN
		, "bufficon_StrUp"				  // 10. STR_UP
		, "bufficon_stun"				    // 11. STUN
		, "bufficon_Hpregen"                // 12. HP_REGEN
		, "bufficon_hel-up"                 // 13. HEL_UP
		, "bufficon_hel-down"               // 14. HEL_DOWN
		, "bufficon_sleep"                  // 15. SLEEP
		, "bufficon_Crtdown"                // 16. CRITICAL_DOWN
		, "bufficon_damageup"               // 17. DAMAGE_UP
		, "bufficon_damagedown"             // 18. DAMAGE_DOWN
		, "bufficon_hplimit_up"             // 19. HP_LIMIT_UP
		, "bufficon_hplimit_down"           // 20. HP_LIMIT_DOWN
		, "bufficon_resist_strdown"         // 21. RESIST_STR_DOWN
		, "bufficon_resist_poison"          // 22. RESIST_POISON
		, "bufficon_resist_paralysis"       // 23. RESIST_PARALYSIS
		, "bufficon_resist_heldown"         // 24. RESIST_HEL_DOWN
		, "bufficon_resist_defdown"         // 25. RESIST_DEF_DOWN
		, "bufficon_bleed"                  // 26. BLEED
		, "bufficon_resist_bleed"           // 27. RESIST_BLEED
		, "bufficon_resist_stun"            // 28. RESIST_STUN
		, "bufficon_resist_sleep"           // 29. RESIST_SLEEP
		, "bufficon_Pressure"               // 30. PRESSURE
		, "bufficon_resist_move"            // 31. RESIST_NO_MOVE
		, "bufficon_resist_skill"           // 32. RESIST_NO_SKILL
		, "bufficon_resist_pressure"        // 33. RESIST_PRESSURE
		, "bufficon_freeze"                 // 34. FREEZE
		, "bufficon_resist_freeze"          // 35. RESIST_FREEZE
    };

    /// <summary>
    /// Data-side names of the states, in the same bit order as spriteName. ParseBuffStateName
    /// matches them ignoring case, so they must stay unique regardless of case. Several differ from
    /// the constant names, e.g. STR_DOWN is "attackDown" and HEL_UP is "healUp".
    /// </summary>
    public static readonly string[] buffStateName =
    {
         "criticalUp"                       // 1. CRITICAL_UP
        , "defenceDown"                     // 2. DEF_DOWN
        , "defenceUp"                       // 3. DEF_UP
        , "hpUp"                            // 4. HP_UP
        , "noMove"                          // 5. NO_MOVE
        , "paralysis"                       // 6. PARALYSIS
        , "poison"                          // 7. POISON
        , "noSkill"                         // 8. NO_SKILL
        , "attackDown"                      // 9. STR_DOWN
        , "attackUp"                        // 10. STR_UP
        , "stun"                            // 11. STUN
        , "regen"                           // 12. HP_REGEN
        , "healUp"                          // 13. HEL_UP
        , "healDown"                        // 14. HEL_DOWN
        , "sleep"                           // 15. SLEEP
        , "criticalDown"                    // 16. CRITICAL_DOWN
        , "damageUp"                        // 17. DAMAGE_UP
        , "damageDown"                      // 18. DAMAGE_DOWN
        , "hpLimitUp"                       // 19. HP_LIMIT_UP
        , "hpLimitDown"                     // 20. HP_LIMIT_DOWN
        , "resistStrDown"                   // 21. RESIST_STR_DOWN
        , "resistPoison"                    // 22. RESIST_POISON
        , "resistParalysis"                 // 23. RESIST_PARALYSIS
        , "resistHealDown"                  // 24. RESIST_HEL_DOWN
        , "resistDefenceDown"               // 25. RESIST_DEF_DOWN
        , "bleed"                           // 26. BLEED
        , "resistBleed"                     // 27. RESIST_BLEED
        , "resistStun"                      // 28. RESIST_STUN
        , "resistSleep"                     // 29. RESIST_SLEEP
        , "pressure"                        // 30. PRESSURE
        , "resistNoMove"                    // 31. RESIST_NO_MOVE
        , "resistNoSkill"                   // 32. RESIST_NO_SKILL
        , "resistPressure"                  // 33. RESIST_PRESSURE
        , "freeze"                          // 34. FREEZE
        , "resistFreeze"                    // 35. RESIST_FREEZE
    };

    /// <summary>
    /// Converts a state name to its single bit by a linear, case-insensitive search of
    /// buffStateName, returning 1 &lt;&lt; index for the first match. For example, "Stun" matches
    /// "stun" at index 10 and yields 1024. A name that matches nothing, null included, returns
    /// NONE, so callers can OR the result into a mask without checking for failure.
    /// </summary>
    public static UInt64 ParseBuffStateName( string stateName )
    {
        for( int i = 0; i < buffStateName.Length; ++i ) {
            if( 0 == string.Compare( stateName, buffStateName[i], true ) ) {
                // The cast to UInt64 before shifting keeps the shift 64-bit. With an int 1, the
                // shift count is masked to five bits, so index 32 would give 1 instead of 2^32.
                // The table must also stay within 64 entries, since a ulong shift count wraps at
                // 64.
                return (UInt64)1 << i;
            }
        }

        return (UInt64)NONE;
    }

    /// <summary>
    /// Narrower parser used by the limitStateApply branch below. It accepts only nine
    /// negative-state names, spelled as in buffStateName and compared case-insensitively. noMove,
    /// noSkill, healDown, criticalDown, hpLimitDown and pressure return NONE here even though they
    /// are in ALL_NEGATIVE_STATE.
    /// </summary>
    public static UInt64 ParseLimitNegativeBuffStateName( string stateName )
    {
        if( 0 == string.Compare( stateName, "defenceDown", true ) )
            return (UInt64)AS_Modifier.DEF_DOWN;
        else if( 0 == string.Compare( stateName, "paralysis", true ) )
            return (UInt64)AS_Modifier.PARALYSIS;
        else if( 0 == string.Compare( stateName, "poison", true ) )
            return (UInt64)AS_Modifier.POISON;
        else if( 0 == string.Compare( stateName, "attackDown", true ) )
            return (UInt64)AS_Modifier.STR_DOWN;
        else if( 0 == string.Compare( stateName, "stun", true ) )
            return (UInt64)AS_Modifier.STUN;
        else if( 0 == string.Compare( stateName, "sleep", true ) )
            return (UInt64)AS_Modifier.SLEEP;
        else if( 0 == string.Compare( stateName, "damageUp", true ) )
            return (UInt64)AS_Modifier.DAMAGE_UP;
        else if( 0 == string.Compare( stateName, "bleed", true ) )
            return (UInt64)AS_Modifier.BLEED;
        else if( 0 == string.Compare( stateName, "freeze", true ) )
            return (UInt64)AS_Modifier.FREEZE;

        // Any other name, including null, yields NONE, which adds nothing when OR'd into a mask.
        return (UInt64)NONE;
    }

    /// <summary>
    /// Each concrete subclass defines what applying it does to the two characters passed; addPower
    /// is a value the caller supplies at apply time.
    /// </summary>
    public abstract void Apply(AS_BattleCharacterBaseClass sourceChar,AS_BattleCharacterBaseClass battleChar, float addPower);
	/// <summary>
	/// Default text description: the runtime subclass name followed by modifyValue. For example, an
	/// AS_PoisonModifier holding 0.5 gives "AS_PoisonModifier value: 0.5"; subclasses may override
	/// it.
	/// </summary>
	public virtual string GetDesc()
	{
		return GetType().Name.ToString() + " value: " + modifyValue;
	}

    /// <summary>
    /// Factory mapping one JSON entry to a modifier. Most branches read jsonValue.Number, narrowing
    /// it to float, or to int where the constructor takes a whole number. Keys such as Revive, Stun
    /// and the Clear and Resist families ignore the value entirely. Returns null for an unknown
    /// key, after a warning, and when an object-valued key's contents are rejected, so every caller
    /// must check for null.
    /// </summary>
    public static AS_Modifier NewModifierFromJSONObject( string key, JSONValue jsonValue )
    {
        // Starts null so any path that assigns nothing returns null.
        AS_Modifier mod = null;
		
        // Each comparison checks the whole key, not a prefix, so "Heal" does not catch
        // "HealFixed". Branch order only matters if two branches test the same name.
        if( 0 == string.Compare( key, "AttackUP", true ) ) {
            // The JSON number is narrowed to float, which keeps only about seven significant
            // digits.
            float v = (float)jsonValue.Number;
            mod = new AS_AttackUpModifier(v);
        }
        else if( 0 == string.Compare( key, "DefenceUP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_DefenceUpModifier(v);
        }
        else if( 0 == string.Compare( key, "HealUP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_HealUpModifier(v);
        }
        else if( 0 == string.Compare( key, "HPUP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_MaxHPUpModifier(v);
        }
        else if( 0 == string.Compare( key, "DamageDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_DamageDownModifier(v);
        }
        else if( 0 == string.Compare( key, "DamageUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_DamageUpModifier(v);
        }
        else if( 0 == string.Compare( key, "SparkDropSStoneRateUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new SparkDropSStoneRateUp(v);
        }
        else if( 0 == string.Compare( key, "SparkDropRStoneRateUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new SparkDropRStoneRateUp(v);
        }
        else if( 0 == string.Compare( key, "SparkDropMoneyRateUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new SparkDropMoneyRateUp(v);
        }
        else if( 0 == string.Compare( key, "SparkDropSoulRateUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new SparkDropSoulRateUp(v);
        }
        else if( 0 == string.Compare( key, "HitDropMoneyRateUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new HitDropMoneyRateUp(v);
        }
        else if( 0 == string.Compare( key, "HitDropSStoneRateUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new HitDropSStoneRateUp(v);
        }
        else if( 0 == string.Compare( key, "HitDropRStoneRateUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new HitDropRStoneRateUp(v);
        }
        else if( 0 == string.Compare( key, "RStoneEffect", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new RStoneEffect(v);
        }
        else if( 0 == string.Compare( key, "Heal", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_HealModifier(v);
        }
        else if( 0 == string.Compare( key, "HealFixed", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_HealFixedModifier(v);
        }
        else if( 0 == string.Compare( key, "HealPercent", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_HealPercentModifier(v);
        }
        else if( 0 == string.Compare( key, "HealDamagePercent", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_HealDamagePercentModifier(v);
        }
        else if( 0 == string.Compare( key, "HPReducePercent", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_HPReducePercentModifier(v);
        }
        else if( 0 == string.Compare( key, "CumulativePoison", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_CumulativePoisonModifier(v);
        }
        else if( 0 == string.Compare( key, "Regen", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_RegenModifier(v);
        }
        else if( 0 == string.Compare( key, "RegenFixed", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_RegenFixedModifier(v);
        }
        else if( 0 == string.Compare( key, "RegenPercent", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_RegenPercentModifier(v);
        }
        else if( 0 == string.Compare( key, "SPRegen", true ) ||
            0 == string.Compare( key, "SPRegenFixed", true ) ) {
            // Two keys share this branch, so "SPRegen" and "SPRegenFixed" build the same modifier.
            float v = (float)jsonValue.Number;
            mod = new AS_SPRegenFixedModifier(v);
        }
        else if( 0 == string.Compare( key, "Revive", true ) ) {
            // The value is never read, so any JSON value after "Revive" produces the same
            // modifier.
            mod = new AS_ReviveModifier();
        }
        else if( 0 == string.Compare( key, "SPFull", true ) ) {
            mod = new AS_SPFullModifier();
        }
        else if( 0 == string.Compare( key, "AddSP", true ) ) {
            // Casting to int truncates toward zero, so 2.9 in the data becomes 2 and -1.5 becomes
            // -1; the same holds for every int branch below.
            int t = (int)jsonValue.Number;
            mod = new AS_AddSPModifier(t);
        }
        else if( 0 == string.Compare( key, "CriticalUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_CriticalFactorModifier(v);
        }
        else if( 0 == string.Compare( key, "AttackDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_AttackDownModifier(v);
        }
        else if( 0 == string.Compare( key, "DefenceDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_DefenceDownModifier(v);
        }
        else if( 0 == string.Compare( key, "HealDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_HealDownModifier(v);
        }
        else if( 0 == string.Compare( key, "HPDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_MaxHPDownModifier(v);
        }
        else if( 0 == string.Compare( key, "Poison", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_PoisonModifier(v);
        }
        else if( 0 == string.Compare( key, "PoisonByBaseAttack", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_PoisonByBaseAttackModifier(v);
        }
        else if( 0 == string.Compare( key, "PoisonFixed", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_PoisonFixedModifier(t);
        }
        else if( 0 == string.Compare( key, "Bleed", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BleedModifier(v);
        }
        else if( 0 == string.Compare( key, "BleedByBaseAttack", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BleedByBaseAttackModifier(v);
        }
        else if( 0 == string.Compare( key, "BleedFixed", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_BleedFixedModifier(t);
        }
        else if( 0 == string.Compare( key, "Paralysis", true ) ) {
            mod = new AS_ParalysisModifier();
        }
        else if( 0 == string.Compare( key, "Stun", true ) ) {
            mod = new AS_StunModifier();
        }
        else if( 0 == string.Compare( key, "Sleep", true ) ) {
            mod = new AS_SleepModifier();
        }
        else if( 0 == string.Compare( key, "freeze", true ) ) {
            // The key is written in lowercase, but the comparison ignores case, so "Freeze" or
            // "FREEZE" also match.
            mod = new AS_FreezeModifier();
        }
        else if( 0 == string.Compare(key, "ClearAllNegative", true)) {
            mod = new AS_ClearAllNegative();
        }
        else if( 0 == string.Compare( key, "ClearAttackDown", true ) ) {
            mod = new AS_ClearAttackDown();
        }
        else if( 0 == string.Compare( key, "ClearDefenceDown", true ) ) {
            mod = new AS_ClearDefenceDown();
        }
        else if( 0 == string.Compare( key, "ClearHealDown", true ) ) {
            mod = new AS_ClearHealDown();
        }
        else if( 0 == string.Compare( key, "ClearPoison", true ) ) {
            mod = new AS_ClearPoison();
        }
        else if( 0 == string.Compare( key, "ClearBleed", true ) ) {
            mod = new AS_ClearBleed();
        }
        else if( 0 == string.Compare( key, "ClearParalysis", true ) ) {
            mod = new AS_ClearParalysis();
        }
        else if( 0 == string.Compare( key, "ClearStun", true ) ) {
            mod = new AS_ClearStun();
        }
        else if( 0 == string.Compare( key, "ClearSleep", true ) ) {
            mod = new AS_ClearSleep();
        }
        else if( 0 == string.Compare( key, "ClearNoMove", true ) ) {
            mod = new AS_ClearNoMove();
        }
        else if( 0 == string.Compare( key, "ClearNoSkill", true ) ) {
            mod = new AS_ClearNoSkill();
        }
        else if( 0 == string.Compare( key, "ClearPressure", true ) ) {
            mod = new AS_ClearPressure();
        }
        else if( 0 == string.Compare( key, "ClearFreeze", true ) ) {
            mod = new AS_ClearFreeze();
        }
        else if( 0 == string.Compare( key, "ResistAllNegative", true ) ) {
            mod = new AS_ResistAllNegativeModifier();
        }
        else if( 0 == string.Compare( key, "ResistAllNegativeTerrain", true ) ) {
            mod = new AS_ResistAllNegativeTerrainModifier();
        }
        else if( 0 == string.Compare( key, "ResistAttackDown", true ) ) {
            mod = new AS_ResistAttackDownModifier();
        }
        else if( 0 == string.Compare( key, "ResistDefenceDown", true ) ) {
            mod = new AS_ResistDefenceDownModifier();
        }
        else if( 0 == string.Compare( key, "ResistHealDown", true ) ) {
            mod = new AS_ResistHealDownModifier();
        }
        else if( 0 == string.Compare( key, "ResistPoison", true ) ) {
            mod = new AS_ResistPoisonModifier();
        }
        else if( 0 == string.Compare( key, "ResistBleed", true ) ) {
            mod = new AS_ResistBleedModifier();
        }
        else if( 0 == string.Compare( key, "ResistParalysis", true ) ) {
            mod = new AS_ResistParalysisModifier();
        }
        else if( 0 == string.Compare( key, "ResistStun", true ) ) {
            mod = new AS_ResistStunModifier();
        }
        else if( 0 == string.Compare( key, "ResistSleep", true ) ) {
            mod = new AS_ResistSleepModifier();
        }
        else if( 0 == string.Compare( key, "ResistNoMove", true ) ) {
            mod = new AS_ResistNoMoveModifier();
        }
        else if( 0 == string.Compare( key, "ResistNoSkill", true ) ) {
            mod = new AS_ResistNoSkillModifier();
        }
        else if( 0 == string.Compare( key, "ResistPressure", true ) ) {
            mod = new AS_ResistPressureModifier();
        }
        else if( 0 == string.Compare( key, "BaseAttackUP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseAttackUpModifier(v);
        }
        else if( 0 == string.Compare( key, "ResistFreeze", true ) ) {
            mod = new AS_ResistFreezeModifier();
        }
        else if( 0 == string.Compare( key, "BaseDefenceUP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseDefenceUpModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseHealUP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseHealUpModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseHPUP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseMaxHPUpModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseAttackDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseAttackDownModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseDefenceDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseDefenceDownModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseHealDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseHealDownModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseHPDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseMaxHPDownModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseAttackUpByHeal", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseAttackUpByHealModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseDefenceUpByHeal", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseDefenceUpByHealModifier(v);
        }
        else if( 0 == string.Compare( key, "BaseHPUpByHeal", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BaseMaxHPUpByHealModifier(v);
        }
        else if( 0 == string.Compare( key, "NoMove", true ) ) {
            mod = new AS_NoMoveModifier();
        }
        else if( 0 == string.Compare( key, "NoSkill", true ) ) {
            mod = new AS_NoSkillModifier();
        }
        else if( 0 == string.Compare( key, "pressure", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_PressureModifier(t);
        }
        else if( 0 == string.Compare( key, "ChangeNormalAction", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_ChangeNormalAction(t);
        }
        else if( 0 == string.Compare( key, "ChangeNormalSkill", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_ChangeNormalSkill(t);
        }
        else if( 0 == string.Compare( key, "ChangeMode", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_ChangeMode(t);
        }
        else if( 0 == string.Compare( key, "CommonBodyEffect", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_CommonBodyEffect(t);
        }
        else if( 0 == string.Compare( key, "Barrier", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BarrierModifier(v);
        }
        else if( 0 == string.Compare( key, "BarrierEffect", true ) ) {
            int t = (int)jsonValue.Number;
            mod = new AS_BarrierEffectModifier(t);
        }
        else if( 0 == string.Compare( key, "BarrierUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BarrierUpModifier(v);
        }
        else if( 0 == string.Compare( key, "BarrierDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BarrierDownModifier(v);
        }
        else if( 0 == string.Compare( key, "SectionAddHP", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_SectionAddHPModifier(v);
        }
        else if( 0 == string.Compare( key, "SectionAddFixedSP", true ) ) {
            int v = (int)jsonValue.Number;
            mod = new AS_SectionAddFixedSPModifier(v);
        }
        else if( 0 == string.Compare( key, "TurnAddFixedSP", true ) ) {
            int v = (int)jsonValue.Number;
            mod = new AS_TurnAddFixedSPModifier(v);
        }
        else if( 0 == string.Compare( key, "ForceDefZeroRace", true ) ) {
            int v = (int)jsonValue.Number;
            mod = new AS_ForceDefZeroRaceModifier(v);
        }
        else if( 0 == string.Compare( key, "ForceDefHalfRace", true ) ) {
            int v = (int)jsonValue.Number;
            mod = new AS_ForceDefHalfRaceModifier(v);
        }
        else if( 0 == string.Compare( key, "HPLossExchange", true ) ) {
            // Needs an object value such as {"HPLoss":10,"Attack":5}. Any other JSON type leaves
            // mod null and, unlike an unknown key, logs nothing.
            if( JSONValueType.Object == jsonValue.Type ) {
                int HPLoss = 0;
                int addAttack = 0;
                int addDef = 0;
                int addHeal = 0;

                // Inner keys match case-insensitively; unrecognised ones are ignored, and missing
                // ones leave their field at 0.
                foreach( var one in jsonValue.Obj ) {
                    if( 0 == string.Compare( one.Key, "HPLoss", true ) ) {
                        HPLoss = (int)one.Value.Number;
                    }
                    else if( 0 == string.Compare( one.Key, "Attack", true ) ) {
                        addAttack = (int)one.Value.Number;
                    }
                    else if( 0 == string.Compare( one.Key, "Defence", true ) ) {
                        addDef = (int)one.Value.Number;
                    }
                    else if( 0 == string.Compare( one.Key, "Heal", true ) ) {
                        addHeal = (int)one.Value.Number;
                    }
                }

                // HPLoss must be positive. {"Attack":5} alone leaves HPLoss at 0, so no modifier
                // is made, while the bonus fields may be zero or negative.
                if( HPLoss > 0 ) {
                    mod = new AS_HPLossExchangeModifier( HPLoss, addAttack, addDef, addHeal );
                }
            }
        }
        else if( 0 == string.Compare( key, "DamageReflection", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_DamageReflectionModifier(v);
        }
        else if( 0 == string.Compare( key, "EndAllOppositeSkill", true ) ) {
            mod = new AS_EndAllOppositeSkillModifier();
        }
        else if( 0 == string.Compare( key, "ClearTerrain", true ) ) {
            mod = new AS_ClearTerrainModifier();
        }
        else if( 0 == string.Compare( key, "ClearAllTerrain", true ) ) {
            mod = new AS_ClearAllTerrainModifier();
        }
        else if( 0 == string.Compare( key, "ClearAllNegativeTerrain", true ) ) {
            mod = new AS_ClearAllNegativeTerrainModifier();
        }
        else if( 0 == string.Compare( key, "PoisonDamageUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_PoisonDamageFactorModifier(v);
        }
        else if( 0 == string.Compare( key, "BleedDamageUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_BleedDamageFactorModifier(v);
        }
        else if( 0 == string.Compare( key, "ReflectDamageUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_ReflectDamageFactorModifier(v);
        }
        else if( 0 == string.Compare( key, "CriticalPowerAdd", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_CriticalPowerAddModifier(v);
        }
        else if( 0 == string.Compare( key, "ClearSingleID", true ) ) {
            int a = (int)jsonValue.Number;
            mod = new AS_ClearSingleIDModifier(a);
        }
        else if( 0 == string.Compare( key, "limitStateApply", true ) ) {
            // Expects an object such as {"state":["poison","stun"],"count":2}; a non-object value
            // yields null with no warning.
            if( JSONValueType.Object == jsonValue.Type ) {
                UInt64 state = 0x00;
                int count = 0;

                foreach( var one in jsonValue.Obj ) {
                    if( 0 == string.Compare( one.Key, "state", true ) ) {
                        if( JSONValueType.Array == one.Value.Type ) {
                            foreach( var oneState in one.Value.Array ) {
                                if( JSONValueType.String == oneState.Type ) {
                                    // Each string's bit is OR'd in, so the example gives POISON
                                    // (64) | STUN (1024) = 1088. Names outside the nine
                                    // ParseLimitNegativeBuffStateName knows, and non-string array
                                    // items, add nothing.
                                    state |= ParseLimitNegativeBuffStateName( oneState.Str );
                                }
                            }
                        }
                    }
                    else if( 0 == string.Compare( one.Key, "count", true ) ) {
                        // Truncated to int like the other whole-number fields, so 2.7 becomes 2.
                        count = (int)one.Value.Number;
                    }
                }

                // Only count gates creation: a positive count with no recognised state name still
                // builds a modifier whose state mask is 0.
                if( count > 0 )
                    mod = new AS_LimitStateApplyModifier( state, count );
            }
        }
        else if( 0 == string.Compare( key, "AttackDamageUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_AttackDamageUpAbilityFunction(v);
        }
        else if( 0 == string.Compare( key, "AttackDamageUpEffect", true ) ) {
            int effectId = (int)jsonValue.Number;
            mod = new AS_AttackDamageUpEffectAbilityFunction(effectId);
        }
        else if( 0 == string.Compare( key, "DefenceDamageDown", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_DefenceDamageDownAbilityFunction(v);
        }
        else if( 0 == string.Compare( key, "AttackCriticalUp", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_CriticalRateUpAbilityFunction(v);
        }
        else if( 0 == string.Compare( key, "AttackCriticalPowerAdd", true ) ) {
            float v = (float)jsonValue.Number;
            mod = new AS_AttackCriticalPowerAddAbilityFunction(v);
        }
        else if( 0 == string.Compare( key, "AttackDestroyBarrier", true ) ) {
            // Booleans are encoded as numbers: any value that truncates to nonzero is true, so 1
            // and -3 are true, while 0.5 truncates to 0 and is false. The next two branches follow
            // the same rule.
            int isSet = (int)jsonValue.Number;
            mod = new AS_AttackDestroyBarrierAbilityFunction(isSet != 0);
        }
        else if( 0 == string.Compare( key, "Tough", true ) ) {
            int isSet = (int)jsonValue.Number;
            mod = new AS_ToughAbilityFunction( isSet != 0 );
        }
        else if( 0 == string.Compare( key, "EnableHPPercentageDamageLimit", true ) ) {
            int isSet = (int)jsonValue.Number;
            mod = new AS_EnableHPPercentageDamageLimitFunction( isSet != 0 );
        }
        else if(0 == string.Compare(key, "AttackHitAddSP", true)){
            int v = (int)jsonValue.Number;
            mod = new AS_AttackHitAddSPAbilityFunction(v);
        }
        else if( 0 == string.Compare( key, "DefenceHitAddSP", true ) ) {
            int v = (int)jsonValue.Number;
            mod = new AS_DefenceHitAddSPAbilityFunction(v);
        }
        else if( 0 == string.Compare( key, "excessDamageProtect", true ) ) {
            // Unlike the other object-valued keys, any object here creates a modifier, even when
            // protectValue and topValue are both absent and stay 0.
            if( JSONValueType.Object == jsonValue.Type ) {
                int protectValue = 0;
                int topValue = 0;

                foreach( var one in jsonValue.Obj ) {
                    if( 0 == string.Compare( one.Key, "protectValue", true ) ) {
                        protectValue = (int)one.Value.Number;
                    }
                    else if( 0 == string.Compare( one.Key, "topValue", true ) ) {
                        topValue = (int)one.Value.Number;
                    }
                }

                mod = new AS_ExcessDamageProtectModifier( protectValue, topValue );
            }
        }
        else if( 0 == string.Compare( key, "finalAdditionFixedDamage", true ) ) {
            int v = (int)jsonValue.Number;
            mod = new AS_FinalAdditionFixedDamage(v);
        }
        else {
            // The warning carries the unhandled key; mod stays null and is returned.
            AS_Log.Warning("ParseModifierJSONObject : not handled tag: " + key);
        }

        return mod;
    }

    /// <summary>
    /// Loads every modifier from a JSON object into supportDefine. Each key/value pair goes through
    /// NewModifierFromJSONObject, and null results are skipped. Each created modifier is appended,
    /// in enumeration order, to the list matching its applyTime. The lists are only appended to, so
    /// calling this twice on the same definition adds every entry again.
    /// </summary>
    public static void ParseModifierJSONObject(AS_SupportDefine supportDefine, JSONObject jsonObject)
    {
        foreach( var modObj in jsonObject ) {
            AS_Modifier mod = NewModifierFromJSONObject( modObj.Key, modObj.Value );

            // A null here means the key was unknown or its object content was rejected; the entry
            // is dropped with no further notice.
            if( null != mod ) {
                // ONCE, TURN and SECTION each have their own list; ALWAYS and any other value fall
                // to alwaysModifierList.
                if( mod.applyTime == AS_ModifierApplyTime.ONCE )
                    supportDefine.onceModifierList.Add( mod );
                else if( mod.applyTime == AS_ModifierApplyTime.TURN )
                    supportDefine.turnModifierList.Add( mod );
                else if( mod.applyTime == AS_ModifierApplyTime.SECTION )
                    supportDefine.sectionModifierList.Add( mod );
                else
                    supportDefine.alwaysModifierList.Add( mod );
            }
        }
    }

    /// <summary>
    /// Same parsing and routing as ParseModifierJSONObject, but the four lists belong to an ability
    /// definition. A change to the routing rules belongs in both methods to keep supports and
    /// abilities consistent.
    /// </summary>
    public static void ParseAbilityModifierJSONObject(AS_AbilityDefine abilityDefine,JSONObject jsonObject)
    {
        foreach( var modObj in jsonObject ) {
            AS_Modifier mod = NewModifierFromJSONObject( modObj.Key, modObj.Value );

            // As above, null results are skipped and each modifier keeps the enumeration order
            // within its list.
            if( null != mod ) {
                if( mod.applyTime == AS_ModifierApplyTime.ONCE )
                    abilityDefine.onceModifierList.Add( mod );
                else if( mod.applyTime == AS_ModifierApplyTime.TURN )
                    abilityDefine.turnModifierList.Add( mod );
                else if( mod.applyTime == AS_ModifierApplyTime.SECTION )
                    abilityDefine.sectionModifierList.Add( mod );
                else
                    abilityDefine.alwaysModifierList.Add( mod );
            }
        }
    }
}
