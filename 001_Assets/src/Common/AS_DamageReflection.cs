/// <summary>
/// Each Apply adds the ratio to the target's damageReflection, so repeated applications stack;
/// applyTime keeps the base value.
/// </summary>
public class AS_DamageReflectionModifier : AS_Modifier
{
    public AS_DamageReflectionModifier(float _ratio)
    {
        modifyValue = _ratio;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        battleChar.damageReflection += modifyValue;
    }
}
