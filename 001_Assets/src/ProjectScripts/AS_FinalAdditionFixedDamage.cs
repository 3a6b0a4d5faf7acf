/*
 * When applied, sets the target's final additional fixed damage to the stored integer, replacing
 * any earlier value rather than adding to it.
 */
using System;

[Serializable]
public class AS_FinalAdditionFixedDamage : AS_Modifier
{
    private int value = 0;

    public AS_FinalAdditionFixedDamage(int _value) {
        value = _value;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower) {
        battleChar.abilityFactor.finalAdditionFixedDamage = value;
    }
}
