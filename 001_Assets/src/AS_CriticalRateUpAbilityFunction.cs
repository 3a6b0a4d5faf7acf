/*
 * Adds the stored value plus addPower to the target's CriticalRateUp, so applications accumulate;
 * a value of 3 with addPower 2 adds 5.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * CriticalRateUpAbilityFunction
 */
[System.Serializable]
public class AS_CriticalRateUpAbilityFunction : AS_Modifier {

	public AS_CriticalRateUpAbilityFunction(float _val)
	{
		modifyValue = _val;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.CriticalRateUp += modifyValue + addPower;
	}
}
