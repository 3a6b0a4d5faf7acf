/*
 * When applied, copies a stored limit buff state value and its maximum count onto the target
 * character, replacing the previous pair; the source character and addPower are ignored.
 */
using System;

[Serializable]
public class AS_LimitStateApplyModifier : AS_Modifier
{
    private ulong limitBuffState = 0;
    private int limitBuffStateMaxCount = 0;

    public AS_LimitStateApplyModifier(ulong _limitBuffState, int _limitBuffStateMaxCount) {
        limitBuffState = _limitBuffState;
        limitBuffStateMaxCount = _limitBuffStateMaxCount;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        battleChar.limitBuffState = limitBuffState;
        battleChar.limitBuffStateMaxCount = limitBuffStateMaxCount;
    }
}
