/*
 * Multiplies the target's DefenceDamageFactor by one minus a percentage: a value of 30 gives 0.7,
 * addPower 10 lowers it to 0.6, and repeated applications compound.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * DefenceDamageDownAbilityFunction
 */
[System.Serializable]
public class AS_DefenceDamageDownAbilityFunction : AS_Modifier {

	public float factor = 1.0f;

	public AS_DefenceDamageDownAbilityFunction(float _val)
	{
		modifyValue = _val;
		factor = 1.0f - ((float)modifyValue * 0.01f);
	}

	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalFactor = factor - ((float)addPower * 0.01f);
		battleChar.abilityFactor.DefenceDamageFactor = battleChar.abilityFactor.DefenceDamageFactor * totalFactor;
	}
}
