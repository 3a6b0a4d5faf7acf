/*
 * Copies a stored flag onto the target's isDefenceWithHPPercentageDamageLimit when applied,
 * overwriting any earlier value; addPower and the source character are unused.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * EnableHPPercentageDamageLimitFunction
 */
[System.Serializable]
public class AS_EnableHPPercentageDamageLimitFunction : AS_Modifier {
	
	private bool isEnabled = true;
	
	public AS_EnableHPPercentageDamageLimitFunction(bool _isEnabled)
	{
		isEnabled = _isEnabled;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.isDefenceWithHPPercentageDamageLimit = isEnabled;
	}
}
