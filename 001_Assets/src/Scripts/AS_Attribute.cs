using UnityEngine;

// A battle character's base attributes, and the defaults of its battle factors.
public class AS_Attribute
{
	public const float DamageFactor			= 1.0f;
	public const float AttackDamageFactor	= 1.0f;
	public const float criticalRate			= 5.0f;		// percent
	public const float damageReflection		= 0.0f;
	public const float criticalPower		= 1.5f;
	public const float chargePower			= 0.5f;		// a charging character hits weaker
	public const float chargeDefenceFactor	= 0.5f;		// and takes less damage
	public const float poisonDamageFactor	= 1.0f;
	public const float bleedDamageFactor	= 1.0f;
	public const float reflectDamageFactor	= 1.0f;

	public int MaxHP;
	public int MaxSP;
	public int Atk;
	public int Def;
	public int Hel;
	public int skillLevel = 1;
}

// Replaces an attribute while a condition (a target race) holds: the target's defence becomes Def * overrideValue.
public class AS_AttributeOverride
{
	public int conditionValue;
	public float overrideValue;

	public AS_AttributeOverride(int _conditionValue, float _overrideValue)
	{
		conditionValue = _conditionValue;
		overrideValue = _overrideValue;
	}
}

// What the abilities of a character add to one attack; reset before each.
public class AS_AbilityFactor
{
	public float AttackDamageFactor;
	public float DefenceDamageFactor;
	public bool AttackDamageEffectEnabled;
	public float CriticalRateUp;
	public float CriticalPowerAdd;
	public float ChargePowerAdd;
	public bool DestroyBarrier;
	public int attackHitAddSP;
	public int defenceHitAddSP;
	public bool isTough;
	public bool isDefenceWithHPPercentageDamageLimit;
	public float excessDamageProtectValue;
	public float excessDamageTopValue;
	public int finalAdditionFixedDamage;

	public AS_AbilityFactor()
	{
		Reset();
	}

	public void Reset()
	{
		AttackDamageFactor = 1.0f;
		DefenceDamageFactor = 1.0f;
		AttackDamageEffectEnabled = false;
		CriticalRateUp = 0.0f;
		CriticalPowerAdd = 0.0f;
		ChargePowerAdd = 0.0f;
		DestroyBarrier = false;
		attackHitAddSP = 0;
		defenceHitAddSP = 0;
		isTough = false;
		isDefenceWithHPPercentageDamageLimit = false;
		excessDamageProtectValue = 0.0f;
		excessDamageTopValue = 0.0f;
		finalAdditionFixedDamage = 0;
	}
}
