/*
 * Sets the target's AttackDamageEffectEnabled from an integer, where zero turns it off and any
 * other value turns it on; addPower is ignored.
 */
using UnityEngine;
using Boomlagoon.JSON;

/*
 * AS_Ability
 * AttackDamageUpEffectAbilityFunction
 */
[System.Serializable]
public class AS_AttackDamageUpEffectAbilityFunction : AS_Modifier {

	public bool effectEnabled = true;
	
	public AS_AttackDamageUpEffectAbilityFunction(int _val)
	{
		effectEnabled = (_val == 0 ? false : true);
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.AttackDamageEffectEnabled = effectEnabled;
	}
}
