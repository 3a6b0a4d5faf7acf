/*
 * Scales a character's DamageFactor by a percentage, downward for AS_DamageDownModifier and upward
 * for AS_DamageUpModifier. Each Apply multiplies, so several instances compound.
 */
using UnityEngine;

// =================================================
// 類型 : 	傷害減少
// 說明 : 	最終數值乘上1 - (x%)
// 單位 : 	圖鑑屬性 數值(char)% 
// 數值 : 	int 
// =================================================

[System.Serializable]
public class AS_DamageDownModifier : AS_Modifier
{
	public float  factor = 1.0f;
	public AS_DamageDownModifier( float _val ) 
	:  base(  ){
		stateType       = AS_Modifier.DAMAGE_DOWN;
		
		modifyValue = _val;
		// A value of 20 gives a factor of 0.8. Values of 100 or more give zero or a negative
		// factor, and nothing here clamps it.
		factor = 1.0f - ( modifyValue*0.01f );
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
		// addPower lowers the multiplier further: a value of 20 and addPower 5 give 0.75.
		float temp = factor - addPower*0.01f;
		battleChar.DamageFactor = battleChar.DamageFactor*temp;
	}
}

[System.Serializable]
public class AS_DamageUpModifier : AS_Modifier
{
	public float  factor = 1.0f;
	public AS_DamageUpModifier( float _val ) 
	:  base(  ){
		stateType       = AS_Modifier.DAMAGE_UP;
		
		modifyValue = _val;
		factor = 1.0f + ( modifyValue*0.01f );
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// A value of 30 and addPower 10 give 1.4, multiplied into DamageFactor.
		float temp = factor + addPower*0.01f;
		battleChar.DamageFactor = battleChar.DamageFactor*temp;
	}
}
