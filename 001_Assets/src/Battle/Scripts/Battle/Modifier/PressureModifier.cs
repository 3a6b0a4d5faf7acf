// =================================================
// 類型 : 	異狀-壓力    
// 說明 : 	SP上限變化
// =================================================

public class AS_PressureModifier : AS_Modifier
{
	public int skillSPAdded = 0;
	public AS_PressureModifier( int _val ) 
	:  base(  ){
		stateType       = AS_Modifier.PRESSURE;
		
		skillSPAdded = _val;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Raises MaxSP by the constructor value on each Apply, ignoring addPower; a negative value
		// lowers it. No applyTime is set here.
		battleChar.MaxSP += skillSPAdded;
	}
}
