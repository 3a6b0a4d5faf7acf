// =================================================
// 類型 : 	異狀-無法移動    
// =================================================

public class AS_NoMoveModifier : AS_Modifier
{
	public AS_NoMoveModifier() 
	:  base(  ){
		stateType       = AS_Modifier.NO_MOVE;
	
	}
	
	/// <summary>
	/// Apply is empty, so only the NO_MOVE stateType carries the effect. Unlike freeze, no
	/// applyTime or section expiry is set.
	/// </summary>
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
	}
}
