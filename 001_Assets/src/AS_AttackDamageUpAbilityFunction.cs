/*
 * Multiplies the target's AttackDamageFactor by one plus a percentage: a value of 20 gives 1.2,
 * addPower 5 raises it to 1.25, and repeated applications compound.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * AttackDamageUpAbilityFunction
 */
[System.Serializable]
public class AS_AttackDamageUpAbilityFunction : AS_Modifier {

	public float factor = 1.0f;
	
	public AS_AttackDamageUpAbilityFunction(float _val)
	{
		modifyValue = _val;
		factor = 1.0f + ((float)modifyValue * 0.01f);
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalFactor = factor + ((float)addPower * 0.01f);
		battleChar.abilityFactor.AttackDamageFactor = battleChar.abilityFactor.AttackDamageFactor * totalFactor;
	}
}
