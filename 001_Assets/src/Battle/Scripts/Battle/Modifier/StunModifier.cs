// =================================================
// 類型 : 	異狀-暈眩    
// 說明 : 	無法行動，一定機率
// =================================================

public class AS_StunModifier : AS_Modifier
{
	/// <summary>
	/// This registers STUN with TURN timing and isSectionExpired set. Apply is empty, so everything
	/// it does comes from the STUN state being present.
	/// </summary>
	public AS_StunModifier() 
	:  base(  ){
		stateType       = AS_Modifier.STUN;
		applyTime 		= AS_ModifierApplyTime.TURN;
		isSectionExpired = true;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
	}
}
