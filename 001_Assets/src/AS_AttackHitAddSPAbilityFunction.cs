/*
 * Sets the target's attackHitAddSP to the stored amount, replacing rather than adding to any
 * earlier value; addPower has no effect.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * AttackHitAddSPAbilityFunction
 */
[System.Serializable]
public class AS_AttackHitAddSPAbilityFunction : AS_Modifier {
	
	private int addSP = 0;
	
	public AS_AttackHitAddSPAbilityFunction(int _addSP)
	{
		addSP = _addSP;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.attackHitAddSP = addSP;
	}
}
