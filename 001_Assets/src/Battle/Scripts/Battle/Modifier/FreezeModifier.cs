// =================================================
// 類型 : 	異狀-冰凍    
// =================================================

public class AS_FreezeModifier : AS_Modifier
{
	public AS_FreezeModifier()
	:  base(  ){
		stateType       = AS_Modifier.FREEZE;
		applyTime 		= AS_ModifierApplyTime.TURN;
		isSectionExpired = true;
	}
	
	/// <summary>
	/// Apply does nothing. The modifier acts only through its FREEZE stateType and
	/// isSectionExpired, which AS_TerrainStateInstance.IsSectionExpired reads.
	/// </summary>
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
	}
}
