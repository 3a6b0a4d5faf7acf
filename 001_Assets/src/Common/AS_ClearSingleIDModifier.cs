/// <summary>
/// 擦除指定ID技能
/// </summary>
public class AS_ClearSingleIDModifier : AS_Modifier
{
    /// <summary>
    /// Skill identifier passed to ClearSingleIDSkill on the target.
    /// </summary>
    private int singleID = 0;
    public AS_ClearSingleIDModifier(int _singleID)
    {
        // Marked ONCE, so the clear is a one-shot effect.
        applyTime = AS_ModifierApplyTime.ONCE;
        singleID = _singleID;
    }
    
    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        battleChar.ClearSingleIDSkill(singleID);
    }
}
