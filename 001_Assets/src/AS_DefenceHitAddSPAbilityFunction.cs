/*
 * Sets the target's defenceHitAddSP to the stored amount when applied, replacing rather than
 * adding to any earlier value; addPower is ignored.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * DefenceHitAddSPAbilityFunction
 */
[System.Serializable]
public class AS_DefenceHitAddSPAbilityFunction : AS_Modifier {
	
	private int addSP = 0;
	
	public AS_DefenceHitAddSPAbilityFunction(int _addSP)
	{
		addSP = _addSP;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.defenceHitAddSP = addSP;
	}
}
