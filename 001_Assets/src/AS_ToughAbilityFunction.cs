/*
 * Copies a stored flag onto the target's isTough when applied, overwriting any earlier value;
 * addPower is unused.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * ToughAbilityFunction
 */
[System.Serializable]
public class AS_ToughAbilityFunction : AS_Modifier {
	
	private bool isTough = true;
	
	public AS_ToughAbilityFunction(bool _isTough)
	{
		isTough = _isTough;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.isTough = isTough;
	}
}
