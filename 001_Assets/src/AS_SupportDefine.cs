/*
 * Holds the common fields of a support skill: target and skill type, ID, turn count, apply type, a
 * display value and four modifier lists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Abstract, so only subclasses are created, and every modifier list starts empty rather than null.
/// </summary>
public abstract class AS_SupportDefine {
    public AS_SkillTargetType targetType;
    //Support Skill ID
    public int ID                                           = 0;
    public AS_SkillType skillType                           = AS_SkillType.ATTACK;

    //작동시 변경되는 scenario 
    public List<AS_Modifier> alwaysModifierList                = new List<AS_Modifier>();
    public List<AS_Modifier> turnModifierList                  = new List<AS_Modifier>();
    public List<AS_Modifier> sectionModifierList               = new List<AS_Modifier>();
    public List<AS_Modifier> onceModifierList                  = new List<AS_Modifier>();
    public int maxTurn                                      = 0;
    public AS_SkillApplyType applyType                      = AS_SkillApplyType.FOREVER;
    public float displayValue                               =   0f;
}
