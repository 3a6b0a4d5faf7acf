/*
 * Adjusts a character's critical rate by a signed amount, tagging the modifier as critical up or
 * down by the sign of that amount.
 */
using UnityEngine;

// =================================================
// 類型 : 	修正爆擊
// 說明 : 	最終數值加上modifyValue()% 
// 單位 : 	圖鑑屬性 數值(char)% 
// 數值 : 	int 
// =================================================

[System.Serializable]
public class AS_CriticalFactorModifier : AS_Modifier
{
	public AS_CriticalFactorModifier( float _val ) 
	:  base(  ){
		// A positive value tags CRITICAL_UP, a negative one CRITICAL_DOWN, and zero leaves
		// stateType 0, which adds no bit when ORed into a mask.
		if( _val > 0.0f )
			stateType       = AS_Modifier.CRITICAL_UP;
		else if( _val < 0.0f )
			stateType       = AS_Modifier.CRITICAL_DOWN;
		else
			stateType       = 0;
		modifyValue = _val;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Additive: a value of 5 with addPower 2 raises criticalRate by 7. A zero value still adds
		// addPower.
		battleChar.criticalRate += + modifyValue + addPower;
	}
}
