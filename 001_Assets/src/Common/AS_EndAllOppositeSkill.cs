/// <summary>
/// 清除对方全部技能
/// </summary>
public class AS_EndAllOppositeSkillModifier : AS_Modifier
{
    public AS_EndAllOppositeSkillModifier()
    {
        applyTime = AS_ModifierApplyTime.ONCE;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        // Removes skills on the side opposite the source, reached through the target's battleMain,
        // so the side follows the caster rather than the target.
        battleChar.battleMain.RemoveAllSkill(sourceChar.oppSide);
    }
}
