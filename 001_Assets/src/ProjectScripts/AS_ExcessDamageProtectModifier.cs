/*
 * When applied, passes its stored protect value and top value to the target character's
 * SetExcessDamageProtect; the source character and addPower play no part.
 */
using System.Collections.Generic;

public class AS_ExcessDamageProtectModifier : AS_Modifier
{
    private float protectValue = 0.0f;
    private float topValue = 0.0f;
    private List<int> immuneAbilityList = new List<int>();

    public AS_ExcessDamageProtectModifier(float _protectValue, float _topValue) {
        protectValue = _protectValue;
        topValue = _topValue;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        battleChar.SetExcessDamageProtect(protectValue, topValue);
    }
}
