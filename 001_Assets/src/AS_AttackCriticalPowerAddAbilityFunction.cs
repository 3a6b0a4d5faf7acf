/*
 * Adds the stored value plus addPower to the target's CriticalPowerAdd, accumulating over calls,
 * so 10 with addPower 5 adds 15.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * AttackCriticalPowerAddAbilityFunction
 */
public class AS_AttackCriticalPowerAddAbilityFunction : AS_Modifier {
	
	public AS_AttackCriticalPowerAddAbilityFunction(float _val)
	{
		modifyValue = _val;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.CriticalPowerAdd += modifyValue + addPower;
	}
}
