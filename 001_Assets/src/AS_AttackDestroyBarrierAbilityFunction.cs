/*
 * Copies a stored flag onto the target's DestroyBarrier when applied, overwriting any earlier
 * value; addPower is ignored.
 */
using UnityEngine;
using Boomlagoon.JSON;


/*
 * AS_Ability
 */
[System.Serializable]
public class AS_AttackDestroyBarrierAbilityFunction : AS_Modifier {

	private bool isDestroyBarrier = true;
	
	public AS_AttackDestroyBarrierAbilityFunction(bool _isDestroyBarrier)
	{
		isDestroyBarrier = _isDestroyBarrier;
	}

	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.abilityFactor.DestroyBarrier = isDestroyBarrier;
	}
}
