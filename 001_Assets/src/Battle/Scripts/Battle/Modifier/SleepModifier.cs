// =================================================
// 類型 : 	異狀-睡眠    
// 說明 : 	無法行動，受到物理或是中毒法術自然解除
// =================================================

public class AS_SleepModifier : AS_Modifier
{
	public AS_SleepModifier() 
	:  base(  ){
		// This registers SLEEP as the stateType and uses TURN timing with isSectionExpired set.
		// Apply does nothing here, so its effect comes only from the SLEEP state being present.
		stateType       = AS_Modifier.SLEEP;
		applyTime 		= AS_ModifierApplyTime.TURN;
		isSectionExpired = true;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
	}
}
