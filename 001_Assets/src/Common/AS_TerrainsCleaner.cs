/// <summary>
/// 所在格子地形清除
/// </summary>
public class AS_ClearTerrainModifier : AS_Modifier
{
    public AS_ClearTerrainModifier()
    {
        // Each cleaner here is one-shot and works on battleMain reached through the target, but
        // takes the side and slot from the source.
        applyTime = AS_ModifierApplyTime.ONCE;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        // Clears only the terrain at the source's own side and slot.
        battleChar.battleMain.RemoveTerrain(sourceChar.selfSide, sourceChar.selfSlotID);
    }
}

/// <summary>
/// 除自己所在格子外的全部地形清除
/// </summary>
public class AS_ClearAllTerrainModifier : AS_Modifier
{
    public AS_ClearAllTerrainModifier()
    {
        applyTime = AS_ModifierApplyTime.ONCE;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        // Passes only the source's side, with no slot, to RemoveAllTerrain.
        battleChar.battleMain.RemoveAllTerrain(sourceChar.selfSide);
    }
}

/// <summary>
/// 除自己所在格子的全部负面地形清除
/// </summary>
public class AS_ClearAllNegativeTerrainModifier : AS_Modifier
{
    public AS_ClearAllNegativeTerrainModifier()
    {
        applyTime = AS_ModifierApplyTime.ONCE;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        // Like the previous cleaner, only the source's side is passed; battleMain decides which
        // terrain counts as negative.
        battleChar.battleMain.RemoveAllNegativeTerrain(sourceChar.selfSide);
    }
}
