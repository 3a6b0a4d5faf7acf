/*
 * Turns a JSON object of condition tags into a list of condition objects, and tests each condition
 * against a battle character. ParseConditionJSONObject walks the object's key/value pairs and
 * matches each key, ignoring case, against a fixed set of tags. It appends one condition per
 * matched tag, or one per numeric element when an ID tag holds an array, to the caller's list.
 * Each subclass keeps the parsed value and overrides IsValid to check one thing: the character's
 * identity fields, HP or SP ratios, grid slot, buff-state bits, or party-wide element and race
 * lists rebuilt on battleMain. Some checks read no character data at all, such as the quest checks
 * that read the global AS_QuestPrediction ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

[System.Serializable]
public abstract class AS_SkillCondition {


    /// <summary>
    /// Appends to the given list and never clears it, so calling this twice with the same object
    /// adds each condition twice. The list must be non-null. Keys are matched with
    /// string.Compare(..., true), so "HPOver", "hpover" and "HPOVER" all take the same branch.
    /// Conditions are added in the order the JSON object yields its pairs. Duplicate tags are not
    /// merged; each one adds its own condition.
    /// </summary>
    public static void ParseConditionJSONObject(List<AS_SkillCondition> list, JSONObject jsonObject)  {
        foreach (var pair in jsonObject)
        {
            if (string.Compare(pair.Key, "pos", true) == 0)
            {
                // The (int) cast truncates toward zero, so a value of 3.9 becomes position 3 and
                // -0.5 becomes 0.
                int pos = (int)pair.Value.Number;
                list.Add(new AS_PosCondition(pos));
            }
            else if (string.Compare(pair.Key, "col", true) == 0)
            {
                int col = (int)pair.Value.Number;
                list.Add(new AS_ColCondition(col));
            }
            else if (string.Compare(pair.Key, "row", true) == 0)
            {
                int row = (int)pair.Value.Number;
                list.Add(new AS_RowCondition(row));
            }
            else if (string.Compare(pair.Key, "HPOver", true) == 0)
            {
                // The percent stays on a 0 to 100 scale here; the condition's constructor scales
                // it by 0.01.
                float percent = (float)pair.Value.Number;
                list.Add(new AS_HPOverCondition(percent));
            }
            else if (string.Compare(pair.Key, "HPUnder", true) == 0)
            {
                float percent = (float)pair.Value.Number;
                list.Add(new AS_HPUnderCondition(percent));
            }
            else if (string.Compare(pair.Key, "newHPOver", true) == 0)
            {
                float percent = (float)pair.Value.Number;
                list.Add(new AS_NewHPOverCondition(percent));
            }
            else if (string.Compare(pair.Key, "newHPUnder", true) == 0)
            {
                float percent = (float)pair.Value.Number;
                list.Add(new AS_NewHPUnderCondition(percent));
            }
            else if (string.Compare(pair.Key, "type", true) == 0)
            {
                // The number is cast to int and then to AS_UnitType with no range check, so any
                // integer is accepted as a type value.
                AS_UnitType type = (AS_UnitType)(int)pair.Value.Number;
                list.Add(new AS_UnitTypeCondition(type));
            }
            else if (string.Compare(pair.Key, "race", true) == 0)
            {
                int race = (int)pair.Value.Number;
                list.Add(new AS_RaceCondition(race));
            }
            else if (string.Compare(pair.Key, "element", true) == 0)
            {
                // Unlike the other tags, the element is read from the string form of the value
                // (Str) and converted by AS_Define.ParseElement.
                AS_Element element = AS_Define.ParseElement(pair.Value.Str);
                list.Add(new AS_ElementCondition(element));
            }
            else if (string.Compare(pair.Key, "charID", true) == 0)
            {
                // Array form: each numeric element adds its own AS_CharIDCondition, and
                // non-numeric elements are skipped without a warning. For example, [101, "x", 205]
                // adds two conditions, for 101 and 205. A non-array value is read as a single
                // number.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue idValue in pair.Value.Array)
                    {
                        if (idValue.Type == JSONValueType.Number)
                        {
                            int charID = (int)idValue.Number;
                            list.Add(new AS_CharIDCondition(charID));
                        }
                    }
                }
                else
                {
                    int charID = (int)pair.Value.Number;
                    list.Add(new AS_CharIDCondition(charID));
                }
            }
            else if (string.Compare(pair.Key, "charIDBegin", true) == 0)
            {
                // Inclusive lower bound on charID; together with charIDEnd it brackets a range of
                // IDs.
                int charID = (int)pair.Value.Number;
                list.Add(new AS_CharIDBeginCondition(charID));
            }
            else if (string.Compare(pair.Key, "charIDEnd", true) == 0)
            {
                int charID = (int)pair.Value.Number;
                list.Add(new AS_CharIDEndCondition(charID));
            }
            else if (string.Compare(pair.Key, "charIDNot", true) == 0)
            {
                // Same array handling as charID: one AS_CharIDNotCondition per numeric entry, with
                // non-numbers skipped.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue idValue in pair.Value.Array)
                    {
                        if (idValue.Type == JSONValueType.Number)
                        {
                            int charID = (int)idValue.Number;
                            list.Add(new AS_CharIDNotCondition(charID));
                        }
                    }
                }
                else
                {
                    int charID = (int)pair.Value.Number;
                    list.Add(new AS_CharIDNotCondition(charID));
                }
            }
            else if (string.Compare(pair.Key, "questID", true) == 0)
            {
                // Same array handling as charID. These conditions compare against the current
                // quest ID, not against anything on the character.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue idValue in pair.Value.Array)
                    {
                        if (idValue.Type == JSONValueType.Number)
                        {
                            int questID = (int)idValue.Number;
                            list.Add(new AS_QuestIDCondition(questID));
                        }
                    }
                }
                else
                {
                    int questID = (int)pair.Value.Number;
                    list.Add(new AS_QuestIDCondition(questID));
                }
            }
            else if (string.Compare(pair.Key, "questIDBegin", true) == 0)
            {
                int questID = (int)pair.Value.Number;
                list.Add(new AS_QuestIDBeginCondition(questID));
            }
            else if (string.Compare(pair.Key, "questIDEnd", true) == 0)
            {
                int questID = (int)pair.Value.Number;
                list.Add(new AS_QuestIDEndCondition(questID));
            }
            else if (string.Compare(pair.Key, "questIDNot", true) == 0)
            {
                // Same array handling as charID: one AS_QuestIDNotCondition per numeric entry.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue idValue in pair.Value.Array)
                    {
                        if (idValue.Type == JSONValueType.Number)
                        {
                            int questID = (int)idValue.Number;
                            list.Add(new AS_QuestIDNotCondition(questID));
                        }
                    }
                }
                else
                {
                    int questID = (int)pair.Value.Number;
                    list.Add(new AS_QuestIDNotCondition(questID));
                }
            }
            else if (string.Compare(pair.Key, "side", true) == 0)
            {
                // Kept as an int here; AS_SideCondition casts it to AS_Side.
                int side = (int)pair.Value.Number;
                list.Add(new AS_SideCondition(side));
            }
            else if (string.Compare(pair.Key, "dead", true) == 0)
            {
                // Any nonzero number means true. For example, 1, 2 and -1 all give isDead = true,
                // and only 0 gives false. Every flag tag below follows the same rule.
                bool isDead = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_DeadCondition(isDead));
            }
            else if (string.Compare(pair.Key, "hpFull", true) == 0)
            {
                bool isHpFull = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_HpFullCondition(isHpFull));
            }
            else if (string.Compare(pair.Key, "spFull", true) == 0)
            {
                bool isSpFull = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_SpFullCondition(isSpFull));
            }
            else if (string.Compare(pair.Key, "poison", true) == 0)
            {
                bool isPoison = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_PoisonCondition(isPoison));
            }
            else if (string.Compare(pair.Key, "attackDown", true) == 0)
            {
                bool isAttackDown = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_AttackDownCondition(isAttackDown));
            }
            else if (string.Compare(pair.Key, "defenceDown", true) == 0)
            {
                bool isDefenceDown = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_DefenceDownCondition(isDefenceDown));
            }
            else if (string.Compare(pair.Key, "healDown", true) == 0)
            {
                bool isHealDown = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_HealDownCondition(isHealDown));
            }
            else if (string.Compare(pair.Key, "paralysis", true) == 0)
            {
                bool isParalysis = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_ParalysisCondition(isParalysis));
            }
            else if (string.Compare(pair.Key, "stun", true) == 0)
            {
                bool isStun = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_StunCondition(isStun));
            }
            else if (string.Compare(pair.Key, "sleep", true) == 0)
            {
                bool isSleep = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_SleepCondition(isSleep));
            }
            else if (string.Compare(pair.Key, "bleed", true) == 0)
            {
                bool isBleed = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_BleedCondition(isBleed));
            }
            else if (string.Compare(pair.Key, "noMove", true) == 0)
            {
                bool isNoMove = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_NoMoveCondition(isNoMove));
            }
            else if (string.Compare(pair.Key, "noSkill", true) == 0)
            {
                bool isNoSkill = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_NoSkillCondition(isNoSkill));
            }
            else if (string.Compare(pair.Key, "pressure", true) == 0)
            {
                bool isPressure = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_PressureCondition(isPressure));
            }
            else if (string.Compare(pair.Key, "hpLimitUp", true) == 0)
            {
                // Flag rule as for "dead": nonzero requires the HP_LIMIT_UP bit to be set, and
                // zero requires it to be clear.
                bool isValid = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_HpLimitUpCondition(isValid));
            }
            else if (string.Compare(pair.Key, "hpLimitDown", true) == 0)
            {
                bool isValid = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_HpLimitDownCondition(isValid));
            }
            else if (string.Compare(pair.Key, "anyNegativeState", true) == 0)
            {
                // Flag rule as for "dead"; the flag is compared against HaveAbnormalState over the
                // whole ALL_NEGATIVE_STATE mask.
                bool isValid = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_AnyNegativeCondition(isValid));
            }
            else if (string.Compare(pair.Key, "singleItem", true) == 0)
            {
                // The item ID is stored as is; the condition it builds passes only when the
                // character is not using this item.
                int itemID = (int)pair.Value.Number;
                list.Add(new AS_SingleItemCondition(itemID));
            }
            else if (string.Compare(pair.Key, "singleIDCount", true) == 0)
            {
                // Accepted only as a JSON object holding "singleID" and "count". Any other value
                // type adds nothing and logs no warning.
                if (pair.Value.Type == JSONValueType.Object)
                {
                    int singleID = (int)pair.Value.Obj["singleID"].Number;
                    int count = (int)pair.Value.Obj["count"].Number;
                    list.Add (new AS_SingleIDCountCondition(singleID, count));
                }
            }
            else if (string.Compare(pair.Key, "memberElementAll", true) == 0)
            {
                // Only the key's presence matters here and in the next two tags. The value is
                // never read, so "memberElementAll": 0 still adds the condition.
                list.Add(new AS_MemberElementAllCondition());
            }
            else if (string.Compare(pair.Key, "memberFireWaterWood", true) == 0)
            {
                list.Add(new AS_MemberFireWaterWoodCondition());
            }
            else if (string.Compare(pair.Key, "memberLightDark", true) == 0)
            {
                list.Add(new AS_MemberLightDarkCondition());
            }
            else if (string.Compare(pair.Key, "barrier", true) == 0)
            {
                // Flag rule as for "dead", tested against barrier > 0.
                bool hasBarrier = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_HasBarrierCondition(hasBarrier));
            }
            else if (string.Compare(pair.Key, "memberRaceCount", true) == 0)
            {
                // The number is a minimum, and the check passes when the party's race count is at
                // or above it.
                int raceCount = (int)pair.Value.Number;
                list.Add(new AS_MemberRaceCountCondition(raceCount));
            }
            else if (string.Compare(pair.Key, "charge", true) == 0)
            {
                bool charge = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_ChargeCondition(charge));
            }
            else if (string.Compare(pair.Key, "areaAction", true) == 0)
            {
                bool areaAction = pair.Value.Number == 0 ? false : true;
                list.Add(new AS_AreaActionCondition(areaAction));
            }
            else if (string.Compare(pair.Key, "ability", true) == 0)
            {
                // Same array handling as charID: each numeric entry adds its own
                // AS_AbilityIDCondition.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue idValue in pair.Value.Array)
                    {
                        if (idValue.Type == JSONValueType.Number)
                        {
                            int abilityID = (int)idValue.Number;
                            list.Add(new AS_AbilityIDCondition(abilityID));
                        }
                    }
                }
                else
                {
                    int abilityID = (int)pair.Value.Number;
                    list.Add(new AS_AbilityIDCondition(abilityID));
                }
            }
            else if (string.Compare(pair.Key, "abilityNot", true) == 0)
            {
                // Same array handling as charID: each numeric entry adds its own
                // AS_AbilityIDNotCondition.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue idValue in pair.Value.Array)
                    {
                        if (idValue.Type == JSONValueType.Number)
                        {
                            int abilityID = (int)idValue.Number;
                            list.Add(new AS_AbilityIDNotCondition(abilityID));
                        }
                    }
                }
                else
                {
                    int abilityID = (int)pair.Value.Number;
                    list.Add(new AS_AbilityIDNotCondition(abilityID));
                }
            }
            else
            {
                // An unmatched key is logged and skipped, and parsing continues with the next
                // pair.
                AS_Log.Warning("ParseCondition : not handled tag: " + pair.Key);
            }
        }
    }

    /// <summary>
    /// The base result is true, so a subclass that does not override this accepts every character.
    /// </summary>
    public virtual bool IsValid(AS_BattleCharacterBaseClass battleChar)
    {
        return true;
    }
}


public class AS_ElementCondition : AS_SkillCondition
{
    public AS_Element element;
    
    public AS_ElementCondition(AS_Element _element)
    {
        element = _element;
    }
    
    /// <summary>
    /// Only element1 is compared, so a character whose matching element sits in any other field
    /// does not pass.
    /// </summary>
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        return battleChar.element1 == element;
    }
}

public class AS_CharIDCondition : AS_SkillCondition
{
    public int charID;
    
    public AS_CharIDCondition(int _charID)
    {
        charID = _charID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Exact match on charID.
        return battleChar.charID == charID;
    }
}

public class AS_CharIDBeginCondition : AS_SkillCondition
{
    public int charID;
    
    public AS_CharIDBeginCondition(int _charID)
    {
        charID = _charID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Inclusive bound: a character with charID equal to the stored value passes. A Begin of
        // 100 and an End of 199 both hold only for IDs 100 through 199.
        return battleChar.charID >= charID;
    }
}

public class AS_CharIDEndCondition : AS_SkillCondition
{
    public int charID;
    
    public AS_CharIDEndCondition(int _charID)
    {
        charID = _charID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Inclusive upper bound, the counterpart of AS_CharIDBeginCondition.
        return battleChar.charID <= charID;
    }
}

public class AS_CharIDNotCondition : AS_SkillCondition
{
    public int charID;
    
    public AS_CharIDNotCondition(int _charID)
    {
        charID = _charID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Passes for every character except the one with this exact ID. An array under charIDNot
        // yields one such condition per excluded ID.
        return battleChar.charID != charID;
    }
}

public class AS_QuestIDCondition : AS_SkillCondition
{
    public int questID;
    
    public AS_QuestIDCondition(int _questID)
    {
        questID = _questID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Ignores battleChar and reads the global AS_QuestPrediction.Instance.ID, so every
        // character gets the same result at a given moment.
        return AS_QuestPrediction.Instance.ID == questID;
    }
}

public class AS_QuestIDBeginCondition : AS_SkillCondition
{
    public int questID;
    
    public AS_QuestIDBeginCondition(int _questID)
    {
        questID = _questID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Inclusive lower bound on the current quest ID; like the other quest checks, it does not
        // depend on the character.
        return AS_QuestPrediction.Instance.ID >= questID;
    }
}

public class AS_QuestIDEndCondition : AS_SkillCondition
{
    public int questID;
    
    public AS_QuestIDEndCondition(int _questID)
    {
        questID = _questID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Inclusive upper bound on the current quest ID.
        return AS_QuestPrediction.Instance.ID <= questID;
    }
}

public class AS_QuestIDNotCondition : AS_SkillCondition
{
    public int questID;
    
    public AS_QuestIDNotCondition(int _questID)
    {
        questID = _questID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Passes in every quest except this one, whatever character is checked.
        return AS_QuestPrediction.Instance.ID != questID;
    }
}

public class AS_AbilityIDCondition : AS_SkillCondition
{
    public int abilityID;
    
    public AS_AbilityIDCondition(int _abilityID)
    {
        abilityID = _abilityID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Checks the character definition's abilityList, so the result depends on charDefine, not
        // on any runtime state.
        return battleChar.charDefine.abilityList.Contains(abilityID);
    }
}

public class AS_AbilityIDNotCondition : AS_SkillCondition
{
    public int abilityID;
    
    public AS_AbilityIDNotCondition(int _abilityID)
    {
        abilityID = _abilityID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Exact negation of AS_AbilityIDCondition for the same ID.
        return !battleChar.charDefine.abilityList.Contains(abilityID);
    }
}

public class AS_SideCondition : AS_SkillCondition
{
    public AS_Side side;
    
    public AS_SideCondition(int _side)
    {
        // The int is cast to AS_Side with no range check.
        side = (AS_Side)_side;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        return battleChar.selfSide == side;
    }
}

/// <summary>
/// Matches when element1 equals either stored element. The parser never builds this condition; it
/// has to be constructed directly.
/// </summary>
public class AS_MultiElementCondition : AS_SkillCondition
{
    public AS_Element element1;
    public AS_Element element2;
    
    public AS_MultiElementCondition(AS_Element _element1, AS_Element _element2)
    {
        element1 = _element1;
        element2 = _element2;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        return battleChar.element1 == element1 || battleChar.element1 == element2;
    }
}

public class AS_DeadCondition : AS_SkillCondition
{
    public bool isDead;
    
    public AS_DeadCondition(bool _isDead)
    {
        isDead = _isDead;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // With isDead true, only characters in CHAR_DEAD pass. With false, any other state passes.
        return battleChar.state == AS_CharacterState.CHAR_DEAD ? isDead : !isDead;
    }
}

public class AS_HpFullCondition : AS_SkillCondition
{
    public bool isHpFull;
    
    public AS_HpFullCondition(bool _isHpFull)
    {
        isHpFull = _isHpFull;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Uses >= rather than ==, so HP above MaxHP still counts as full.
        return battleChar.HP >= battleChar.MaxHP ? isHpFull : !isHpFull;
    }
}

public class AS_SpFullCondition : AS_SkillCondition
{
    public bool isSpFull;
    
    public AS_SpFullCondition(bool _isSpFull)
    {
        isSpFull = _isSpFull;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Same rule as the HP check: SP at or above MaxSP counts as full.
        return battleChar.SP >= battleChar.MaxSP ? isSpFull : !isSpFull;
    }
}

public class AS_HPUnderCondition : AS_SkillCondition
{
    /// <summary>
    /// Stored as a fraction of MaxHP, not as a percent.
    /// </summary>
    public float targetHPRatio = 0f;
    
    public AS_HPUnderCondition(float percent)
    {
        // The percent is scaled to a fraction: 30 becomes 0.3.
        targetHPRatio = percent * 0.01f;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Both values are cast to float before dividing, so the ratio is not truncated to 0.
        // Example: HP 250 and MaxHP 1000 give 0.25, and 0.25 <= 0.3 passes for HPUnder 30. The
        // bound is inclusive, so at exactly 30% both HPUnder(30) and HPOver(30) pass.
        return ((float)battleChar.HP/ (float)battleChar.MaxHP) <= targetHPRatio;
    }
}

public class AS_HPOverCondition : AS_SkillCondition
{
    public float targetHPRatio = 0f;
    
    public AS_HPOverCondition(float percent)
    {
        targetHPRatio = percent * 0.01f;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Inclusive lower bound. Example: HP 800 of 1000 is 0.8, which passes HPOver 80 but fails
        // HPOver 81.
        return ((float)battleChar.HP/ (float)battleChar.MaxHP) >= targetHPRatio;
    }
}

public class AS_NewHPUnderCondition : AS_SkillCondition
{
    public float targetHPRatio = 0f;
    
    public AS_NewHPUnderCondition(float percent)
    {
        targetHPRatio = percent * 0.01f;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Same ratio as AS_HPUnderCondition but built from newHP instead of HP; MaxHP is the
        // divisor in both.
        return ((float)battleChar.newHP/ (float)battleChar.MaxHP) <= targetHPRatio;
    }
}

public class AS_NewHPOverCondition : AS_SkillCondition
{
    public float targetHPRatio = 0f;
    
    public AS_NewHPOverCondition(float percent)
    {
        targetHPRatio = percent * 0.01f;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Inclusive lower bound on newHP / MaxHP, the counterpart of AS_NewHPUnderCondition.
        return ((float)battleChar.newHP/ (float)battleChar.MaxHP) >= targetHPRatio;
    }
}

public class AS_PosCondition : AS_SkillCondition
{
    public int pos;
    
    public AS_PosCondition(int _pos)
    {
        pos = _pos;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // selfSlotID is zero-based while pos is one-based: slot 0 matches pos 1, and slot 8
        // matches pos 9.
        return (battleChar.selfSlotID + 1) == pos;
    }
}

public class AS_RowCondition : AS_SkillCondition
{
    public int row;
    /// <summary>
    /// Maps each of the 9 slots to a row 1 to 3, cycling every three slots. Slot 4 gives row 2, and
    /// slot 6 gives row 1.
    /// </summary>
    private int[] posRowMapping = {1, 2, 3, 1, 2, 3, 1, 2, 3};
    
    public AS_RowCondition(int _row)
    {
        row = _row;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // selfSlotID must be 0 to 8; any other value throws IndexOutOfRangeException from the
        // array lookup.
        return posRowMapping[battleChar.selfSlotID] == row;
    }
}

public class AS_ColCondition : AS_SkillCondition
{
    public int col;
    /// <summary>
    /// Maps slots to columns in blocks of three: slots 0 to 2 are column 1, 3 to 5 are column 2,
    /// and 6 to 8 are column 3. With the row table, slot = (col - 1) * 3 + (row - 1), so slot 5 is
    /// column 2, row 3.
    /// </summary>
    private int[] posColMapping = {1, 1, 1, 2, 2, 2, 3, 3, 3};
    
    public AS_ColCondition(int _col)
    {
        col = _col;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Same 0 to 8 slot range as AS_RowCondition, or the lookup throws.
        return posColMapping[battleChar.selfSlotID] == col;
    }
}

public class AS_UnitTypeCondition : AS_SkillCondition
{
    public AS_UnitType type;
    
    public AS_UnitTypeCondition(AS_UnitType _type)
    {
        type = _type;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Only type1 is compared.
        return battleChar.type1 == type;
    }
}

public class AS_RaceCondition : AS_SkillCondition
{
    public int race;
    
    public AS_RaceCondition(int _race)
    {
        race = _race;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Passes if either race field matches, so a character with race 3 and race2 5 passes both
        // race 3 and race 5.
        return battleChar.race == race || battleChar.race2 == race;
    }
}

public class AS_PoisonCondition : AS_SkillCondition
{
    public bool isPoison;
    
    public AS_PoisonCondition(bool _isPoison)
    {
        isPoison = _isPoison;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // The bitmask test is true only when every bit of POISON is set in buffState. Comparing it
        // with isPoison means a false condition passes only characters without poison. Every
        // buff-state condition below uses this same pattern with its own flag.
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.POISON) == AS_Modifier.POISON);
        return isPoison == isAbnormal;
    }
}

public class AS_AttackDownCondition : AS_SkillCondition
{
    public bool isAttackDown;
    
    public AS_AttackDownCondition(bool _isAttackDown)
    {
        isAttackDown = _isAttackDown;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.STR_DOWN) == AS_Modifier.STR_DOWN);
        return isAttackDown == isAbnormal;
    }
}

public class AS_DefenceDownCondition : AS_SkillCondition
{
    public bool isDefenceDown;
    
    public AS_DefenceDownCondition(bool _isDefenceDown)
    {
        isDefenceDown = _isDefenceDown;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.DEF_DOWN) == AS_Modifier.DEF_DOWN);
        return isDefenceDown == isAbnormal;
    }
}

public class AS_HealDownCondition : AS_SkillCondition
{
    public bool isHealDown;
    
    public AS_HealDownCondition(bool _isHealDown)
    {
        isHealDown = _isHealDown;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.HEL_DOWN) == AS_Modifier.HEL_DOWN);
        return isHealDown == isAbnormal;
    }
}

public class AS_ParalysisCondition : AS_SkillCondition
{
    public bool isParalysis;
    
    public AS_ParalysisCondition(bool _isParalysis)
    {
        isParalysis = _isParalysis;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.PARALYSIS) == AS_Modifier.PARALYSIS);
        return isParalysis == isAbnormal;
    }
}

public class AS_StunCondition : AS_SkillCondition
{
    public bool isStun;
    
    public AS_StunCondition(bool _isStun)
    {
        isStun = _isStun;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.STUN) == AS_Modifier.STUN);
        return isStun == isAbnormal;
    }
}

public class AS_SleepCondition : AS_SkillCondition
{
    public bool isSleep;
    
    public AS_SleepCondition(bool _isSleep)
    {
        isSleep = _isSleep;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.SLEEP) == AS_Modifier.SLEEP);
        return isSleep == isAbnormal;
    }
}

public class AS_BleedCondition : AS_SkillCondition
{
    public bool isBleed;
    
    public AS_BleedCondition(bool _isBleed)
    {
        isBleed = _isBleed;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.BLEED) == AS_Modifier.BLEED);
        return isBleed == isAbnormal;
    }
}

public class AS_NoMoveCondition : AS_SkillCondition
{
    public bool isNoMove;
    
    public AS_NoMoveCondition(bool _isNoMove)
    {
        isNoMove = _isNoMove;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.NO_MOVE) == AS_Modifier.NO_MOVE);
        return isNoMove == isAbnormal;
    }
}

public class AS_NoSkillCondition : AS_SkillCondition
{
    public bool isNoSkill;
    
    public AS_NoSkillCondition(bool _isNoSkill)
    {
        isNoSkill = _isNoSkill;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.NO_SKILL) == AS_Modifier.NO_SKILL);
        return isNoSkill == isAbnormal;
    }
}

public class AS_PressureCondition : AS_SkillCondition
{
    public bool isPressure;
    
    public AS_PressureCondition(bool _isPressure)
    {
        isPressure = _isPressure;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.PRESSURE) == AS_Modifier.PRESSURE);
        return isPressure == isAbnormal;
    }
}

public class AS_HpLimitUpCondition : AS_SkillCondition
{
    public bool isHpLimitUp;
    
    public AS_HpLimitUpCondition(bool _isHpLimitUp)
    {
        isHpLimitUp = _isHpLimitUp;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.HP_LIMIT_UP) == AS_Modifier.HP_LIMIT_UP);
        return isHpLimitUp == isAbnormal;
    }
}

public class AS_HpLimitDownCondition : AS_SkillCondition
{
    public bool isHpLimitDown;
    
    public AS_HpLimitDownCondition(bool _isHpLimitDown)
    {
        isHpLimitDown = _isHpLimitDown;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        bool isAbnormal =  ((battleChar.buffState & AS_Modifier.HP_LIMIT_DOWN) == AS_Modifier.HP_LIMIT_DOWN);
        return isHpLimitDown == isAbnormal;
    }
}

public class AS_AnyNegativeCondition : AS_SkillCondition
{
    public bool isValid;
    
    public AS_AnyNegativeCondition(bool _isValid)
    {
        isValid = _isValid;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // The whole negative-state mask goes to HaveAbnormalState, and the answer is compared with
        // isValid. With isValid false, the check passes when that call returns false.
        return battleChar.HaveAbnormalState(AS_Modifier.ALL_NEGATIVE_STATE) == isValid;
    }
}

public class AS_SingleItemCondition : AS_SkillCondition
{
    public int itemID;
    
    public AS_SingleItemCondition(int _itemID)
    {
        itemID = _itemID;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Inverted: passes when the character is not using itemID, and fails while it is.
        return !battleChar.IsUsingItem(itemID);
    }
}

public class AS_SingleIDCountCondition : AS_SkillCondition
{
    public int singleID;
    public int count;
    
    public AS_SingleIDCountCondition(int _singleID, int _count)
    {
        singleID = _singleID;
        count = _count;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        int haveCount = battleChar.GetSingleIDCount(singleID);
        // Inclusive: a count of exactly singleIDCount passes. Example: having 2 with a required
        // count of 2 passes, and having 1 fails.
        return haveCount >= count;
    }
}

public class AS_MemberElementAllCondition : AS_SkillCondition
{
    public AS_MemberElementAllCondition()
    {
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Reads the battle as a whole through the character's battleMain; the character's own
        // element plays no direct part.
        AS_BattleMainBaseClass battleMain = battleChar.battleMain;
        
        // BuildMemberElementList is called before any HaveMemberElement check on each evaluation,
        // so the checks run after the rebuild. All five elements must be present, and the first
        // missing one returns false.
        battleMain.BuildMemberElementList();
        if (!battleMain.HaveMemberElement(AS_Element.ELE_FIRE))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_WATER))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_WOOD))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_LIGHT))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_DARK))
            return false;
        return true;
    }
}

public class AS_MemberFireWaterWoodCondition : AS_SkillCondition
{
    public AS_MemberFireWaterWoodCondition()
    {
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        AS_BattleMainBaseClass battleMain = battleChar.battleMain;
        
        // Passes only when fire, water and wood are all present and neither light nor dark is. A
        // party holding all five fails here.
        battleMain.BuildMemberElementList();
        if (!battleMain.HaveMemberElement(AS_Element.ELE_FIRE))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_WATER))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_WOOD))
            return false;
        if (battleMain.HaveMemberElement(AS_Element.ELE_LIGHT))
            return false;
        if (battleMain.HaveMemberElement(AS_Element.ELE_DARK))
            return false;
        return true;
    }
}

public class AS_MemberLightDarkCondition : AS_SkillCondition
{
    public AS_MemberLightDarkCondition()
    {
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        AS_BattleMainBaseClass battleMain = battleChar.battleMain;
        
        // The mirror of the previous check: passes only when light and dark are present and none
        // of fire, water or wood is.
        battleMain.BuildMemberElementList();
        if (battleMain.HaveMemberElement(AS_Element.ELE_FIRE))
            return false;
        if (battleMain.HaveMemberElement(AS_Element.ELE_WATER))
            return false;
        if (battleMain.HaveMemberElement(AS_Element.ELE_WOOD))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_LIGHT))
            return false;
        if (!battleMain.HaveMemberElement(AS_Element.ELE_DARK))
            return false;
        return true;
    }
}

public class AS_MemberRaceCountCondition : AS_SkillCondition
{
    /// <summary>
    /// A minimum count, set once by the constructor; the 0 initializer is always overwritten.
    /// </summary>
    private int raceCount = 0;
    
    public AS_MemberRaceCountCondition(int _raceCount)
    {
        raceCount = _raceCount;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        AS_BattleMainBaseClass battleMain = battleChar.battleMain;
        
        // BuildMemberRaceList is called before GetMemberRaceCount on each evaluation. The check is
        // inclusive, so a required count of 3 passes when the count is 3 or more.
        battleMain.BuildMemberRaceList();
        return battleMain.GetMemberRaceCount() >= raceCount;
    }
}

public class AS_HasBarrierCondition : AS_SkillCondition
{
    public bool hasBarrier;
    
    public AS_HasBarrierCondition(bool _hasBarrier)
    {
        hasBarrier = _hasBarrier;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // A barrier of 0 or below counts as no barrier. With hasBarrier false, only those
        // characters pass.
        return (battleChar.barrier > 0) ? hasBarrier : !hasBarrier;
    }
}

public class AS_ChargeCondition : AS_SkillCondition
{
    public bool isCharge;
    
    public AS_ChargeCondition(bool _isCharge)
    {
        isCharge = _isCharge;
    }
    
    public override bool IsValid (AS_BattleCharacterBaseClass battleChar)
    {
        // Direct equality with the character's isCharge flag, so a false condition passes
        // characters that are not charging.
        return (battleChar.isCharge == isCharge);
    }
}
