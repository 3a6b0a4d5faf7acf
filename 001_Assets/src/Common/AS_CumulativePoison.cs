/// <summary>
/// 按累积的毒量结算毒伤害
/// </summary>
public class AS_CumulativePoisonModifier : AS_Modifier
{
    public AS_CumulativePoisonModifier(float _power)
    {
        applyTime = AS_ModifierApplyTime.ONCE;
        modifyValue = _power;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        // Scales the target's accumulated poison and truncates; e.g. 25 poison at power 0.3 gives
        // 7.5, dealt as 7.
        var value = (int)(battleChar.accumulatedPoison * modifyValue);
        // Results below 1 deal no damage.
        if (value > 0)
        {
            battleChar.AbnormalSubHP(value, AS_Modifier.POISON, 2f);
        }
    }
}
