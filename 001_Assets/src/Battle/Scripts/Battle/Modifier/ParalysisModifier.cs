// =================================================
// 類型 : 	異狀-麻痺    
// 說明 : 	每回合有1/n機率無法行動
// =================================================

public class AS_ParalysisModifier : AS_Modifier
{
	public AS_ParalysisModifier() 
	:  base(  ){
		stateType       = AS_Modifier.PARALYSIS;
		applyTime 		= AS_ModifierApplyTime.TURN;
		isSectionExpired = true;
	}
	
	/// <summary>
	/// Apply is empty. Paralysis works through its PARALYSIS stateType, the TURN apply time and
	/// isSectionExpired being true.
	/// </summary>
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
	}
}
