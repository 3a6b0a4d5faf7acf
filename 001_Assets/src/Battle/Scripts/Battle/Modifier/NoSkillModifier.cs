// =================================================
// 類型 : 	異狀-無法施法    
// 說明 : 	無法使用技能
// =================================================

public class AS_NoSkillModifier : AS_Modifier
{
	public AS_NoSkillModifier() 
	:  base(  ){
		stateType       = AS_Modifier.NO_SKILL;
	}
	
	/// <summary>
	/// Empty Apply. The NO_SKILL stateType is the whole effect, and no applyTime or section expiry
	/// is set here.
	/// </summary>
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, 	float addPower )
	{
		
	}
}
