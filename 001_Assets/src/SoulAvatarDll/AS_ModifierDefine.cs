/*
 * Defines concrete AS_Modifier subclasses. Each constructor stores modifyValue and may set
 * stateType, applyTime (ONCE, TURN or SECTION) or processOrder, and each Apply override changes
 * battleChar. Apply folds addPower into modifyValue as extra percentage points for the
 * percent-based types and as a flat amount for the fixed ones; a few types ignore it entirely. The
 * stat modifiers multiply the character's current value, so results depend on how many modifiers
 * already ran. The heal, SP and barrier types read the caster's Hel, the target's MaxHP, HP,
 * barrier or damage counter, or a flat value, and truncate to int before calling the character's
 * methods.
 */
using System;
using UnityEngine;


[Serializable]
public class AS_BleedDamageFactorModifier : AS_Modifier
{
	/// <summary>
	/// A multiplier of 1 plus the percentage, set by the constructor.
	/// </summary>
	public float factor = 1;

	// ------------------------------------------------------------------
	public AS_BleedDamageFactorModifier (float _val)
	{
		modifyValue = _val;	// out put value!
		// For example, 30 gives 1.3, so Apply scales bleedDamageFactor to 130% of its current
		// value.
		factor = 1f+modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		// addPower raises the multiplier in points: factor 1.3 with addPower 10 gives 1.4. A
		// bleedDamageFactor of 1.0 becomes 1.4, and two such modifiers compound (1.0 → 1.4 →
		// 1.96).
		float factor2 = factor+addPower*0.01f;
		battleChar.bleedDamageFactor = battleChar.bleedDamageFactor*factor2;
	}
}

[Serializable]
public class AS_ReflectDamageFactorModifier : AS_Modifier
{
	public float factor = 1;

	// ------------------------------------------------------------------
	public AS_ReflectDamageFactorModifier (float _val)
	{
		modifyValue = _val;	// out put value!
		factor = 1f+modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		// Uses the same multiplicative rule as the bleed modifier, so repeated applications
		// compound on reflectDamageFactor.
		battleChar.reflectDamageFactor = battleChar.reflectDamageFactor*factor2;
	}
}


[Serializable]
public class AS_CriticalPowerAddModifier : AS_Modifier
{
	// ------------------------------------------------------------------
	public AS_CriticalPowerAddModifier (float _val)
	{
		modifyValue = _val;	// out put value!
		// Apply adds modifyValue to criticalPower unscaled and ignores addPower, so each call adds
		// the same amount.
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS; 
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		battleChar.criticalPower += modifyValue;
	}
}


[Serializable]
public class AS_AttackDownModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_AttackDownModifier (float _val)
	{
		stateType = AS_Modifier.STR_DOWN;
		modifyValue = _val;
		// 1 minus the fraction, so 20 gives 0.8.
		factor = 1f-modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		// addPower deepens the cut: factor 0.8 with addPower 10 gives 0.7, and Atk 500 becomes
		// 350. The cut works on the current Atk, so it compounds with earlier modifiers. A
		// combined percentage over 100 makes factor2 negative.
		float factor2 = factor-addPower*0.01f;
		battleChar.Atk = (int)(battleChar.Atk*factor2);
	}
}


[Serializable]
public class AS_DefenceDownModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_DefenceDownModifier (float _val)
	{
		stateType = AS_Modifier.DEF_DOWN;
		modifyValue = _val;
		factor = 1f-modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor-addPower*0.01f;
		// Multiplies the current Def: Def 300 at factor2 0.75 gives 225.
		battleChar.Def = (int)(battleChar.Def*factor2);
	}
}


[Serializable]
public class AS_HealDownModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_HealDownModifier (float _val)
	{
		stateType = AS_Modifier.HEL_DOWN;
		modifyValue = _val;
		factor = 1f-modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor-addPower*0.01f;
		// Multiplies the current Hel and truncates, so Hel 99 at 0.5 (49.5) becomes 49.
		battleChar.Hel = (int)(battleChar.Hel*factor2);
	}
}


[Serializable]
public class AS_MaxHPDownModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_MaxHPDownModifier (float _val)
	{
		stateType = AS_Modifier.HP_LIMIT_DOWN;
		modifyValue = _val;
		factor = 1f-modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor-addPower*0.01f;
		// Only MaxHP is scaled; current HP is left to the character class.
		battleChar.MaxHP = (int)(battleChar.MaxHP*factor2);
	}
}



public class AS_HealModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_HealModifier (float _ratio)
	{
		// A one-shot heal whose strength is a percentage of the caster's Hel.
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _ratio;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Reads the source's Hel, not the target's. With Hel 200, modifyValue 50 and addPower 10,
		// the target gains (int)120.
		float result = sourceChar.Hel * (modifyValue+addPower)*0.01f;
		battleChar.AddHP((int)result);
	}

}


public class AS_HealFixedModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_HealFixedModifier (float _value)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _value;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Here addPower is a flat amount: 100 plus 5 heals 105, and any fraction is truncated by
		// the cast.
		battleChar.AddHP((int)(modifyValue+addPower));
	}
	
}


public class AS_HealPercentModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_HealPercentModifier (float _percent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _percent;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Scales with the target's own MaxHP: MaxHP 1000 at 10% plus addPower 0 heals 100.
		float result = battleChar.MaxHP * (modifyValue+addPower)*0.01f;
		battleChar.AddHP((int)result);
	}
	
}


public class AS_HealDamagePercentModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_HealDamagePercentModifier (float _percent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _percent;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Reads battleChar.curActionTotalDamage, so the heal depends on that counter's value when
		// Apply runs. For example, 400 at 25% heals 100, and a counter of 0 heals nothing.
		float result = battleChar.curActionTotalDamage * (modifyValue+addPower)*0.01f;
		battleChar.AddHP((int)result);
	}
	
}



public class AS_RegenModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_RegenModifier (float _ratio)
	{
		// 以 TURN 為單位做 RegenModifier
		stateType = AS_Modifier.HP_REGEN;
		// Tagged HP_REGEN with TURN timing. The heal goes through RegenAddHP rather than AddHP.
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Uses the same caster-Hel formula as AS_HealModifier: Hel 150 at 20% gives 30 for each
		// call.
		float result = sourceChar.Hel * (modifyValue+addPower)*0.01f;
		battleChar.RegenAddHP((int)result);
	}
}


public class AS_RegenFixedModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_RegenFixedModifier (float _value)
	{
		// 以 TURN 為單位做 RegenFixedModifier
		stateType = AS_Modifier.HP_REGEN;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _value;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Flat per-turn amount: 12 plus addPower 3 gives 15.
		battleChar.RegenAddHP((int)(modifyValue+addPower));
	}
}


public class AS_RegenPercentModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_RegenPercentModifier (float _percent)
	{
		// 以 TURN 為單位做 RegenPercentModifier
		stateType = AS_Modifier.HP_REGEN;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _percent;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Scales with the target's MaxHP: MaxHP 800 at 5% gives 40 for each call.
		float result = battleChar.MaxHP * (modifyValue+addPower)*0.01f;
		battleChar.RegenAddHP((int)result);
	}
}


public class AS_SPRegenFixedModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_SPRegenFixedModifier (float _value)
	{
		// 以 TURN 為單位做 SPRegenFixedModifier
		applyTime = AS_ModifierApplyTime.TURN;
		// Unlike the HP regen types, no stateType is set here.
		modifyValue = _value;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.AddSP((int)(modifyValue+addPower));
	}
}


public class AS_ReviveModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_ReviveModifier ()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Uses neither modifyValue nor addPower; the false argument is passed through to Revive.
		battleChar.Revive(false);
	}
}


public class AS_SPFullModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_SPFullModifier ()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Ignores modifyValue and addPower and defers entirely to FillSP.
		battleChar.FillSP();
	}
}

public class AS_AddSPModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_AddSPModifier (int _value)
	{
		modifyValue = _value;
		applyTime = AS_ModifierApplyTime.ONCE;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// The inner int cast already truncates, so 3 plus an addPower of 0.9 adds 3 SP. The float
		// result is then cast back to int.
		float result = (int)(modifyValue+addPower);
		battleChar.AddSP((int)result);
	}
}

public class AS_BarrierModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_BarrierModifier (float _HELpercent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		// The parameter is a percentage of the caster's Hel, not a barrier amount.
		modifyValue = _HELpercent;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		// The barrier is sized from the caster's Hel: 300 at 40% gives 120. SetBarrier receives
		// that value as an absolute amount.
		float result = sourceChar.Hel * (modifyValue+addPower)*0.01f;
		battleChar.SetBarrier((int)result);
	}
}


public class AS_BarrierEffectModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_BarrierEffectModifier (int _mode)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		// modifyValue holds a mode number rather than an amount. Apply casts it back to int and
		// ignores addPower.
		modifyValue = _mode;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		battleChar.SetBarrierEffect((int)modifyValue);
	}
}


public class AS_BarrierUpModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_BarrierUpModifier (float _percent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _percent;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		// Scales the barrier the target already has: 120 × (1 + 0.25) = 150, written back through
		// SetBarrier. A barrier of 0 stays 0.
		float result = battleChar.barrier * (1f+(modifyValue+addPower)*0.01f);
		battleChar.SetBarrier((int)result);
	}
}


public class AS_BarrierDownModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_BarrierDownModifier (float _percent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _percent;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		// 120 × (1 − 0.25) = 90, written with ForceSetBarrier instead of SetBarrier. A combined
		// percentage over 100 yields a negative value.
		float result = battleChar.barrier * (1f-(modifyValue+addPower)*0.01f);
		battleChar.ForceSetBarrier((int)result);
	}
}


public class AS_SectionAddHPModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_SectionAddHPModifier (float _ratio)
	{
		// SECTION timing; otherwise it uses the same caster-Hel formula and RegenAddHP call as
		// AS_RegenModifier.
		applyTime = AS_ModifierApplyTime.SECTION;
		modifyValue = _ratio;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float result = sourceChar.Hel * (modifyValue+addPower)*0.01f;
		battleChar.RegenAddHP((int)result);
	}
}


public class AS_SectionAddFixedSPModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_SectionAddFixedSPModifier (int _value)
	{
		applyTime = AS_ModifierApplyTime.SECTION;
		modifyValue = _value;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Same truncating flat SP gain as AS_AddSPModifier, but tagged SECTION.
		float result = (int)(modifyValue+addPower);
		battleChar.AddSP((int)result);
	}
}

public class AS_TurnAddFixedSPModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_TurnAddFixedSPModifier (int _value)
	{
		// Same flat SP gain again, tagged TURN.
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _value;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float result = (int)(modifyValue+addPower);
		battleChar.AddSP((int)result);
	}
}

public class AS_HPReducePercentModifier : AS_Modifier 
{
	// ------------------------------------------------------------------
	public AS_HPReducePercentModifier (float _percent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _percent;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// A percentage of current HP, not MaxHP: HP 800 at 15% removes 120 through SubHP. Repeated
		// applications therefore shrink as HP drops.
		float result = battleChar.HP * (modifyValue+addPower)*0.01f;
		battleChar.SubHP((int)result);
	}
}

[Serializable]
public class AS_AttackUpModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_AttackUpModifier (float _val)
	{
		stateType = AS_Modifier.STR_UP;
		modifyValue = _val;
		// 1 plus the fraction, so 25 gives 1.25.
		factor = 1f+modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		// With factor 1.25 and addPower 5, factor2 is 1.3, so Atk 400 becomes 520. The scale
		// applies to the current Atk, so it compounds with other multiplicative modifiers.
		float factor2 = factor+addPower*0.01f;
		battleChar.Atk = (int)(battleChar.Atk*factor2);

	}
}


[Serializable]
public class AS_DefenceUpModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_DefenceUpModifier (float _val)
	{
		stateType = AS_Modifier.DEF_UP;
		modifyValue = _val;
		factor = 1f+modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		// Same compounding rule on Def: Def 200 at 1.1 gives 220.
		battleChar.Def = (int)(battleChar.Def*factor2);
	}
}


[Serializable]
public class AS_HealUpModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_HealUpModifier (float _val)
	{
		stateType = AS_Modifier.HEL_UP;
		modifyValue = _val;
		factor = 1f+modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		// Same rule on Hel, truncating: Hel 95 at 1.1 (104.5) gives 104.
		battleChar.Hel = (int)(battleChar.Hel*factor2);
	}
}


[Serializable]
public class AS_MaxHPUpModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_MaxHPUpModifier (float _val)
	{
		stateType = AS_Modifier.HP_LIMIT_UP;
		modifyValue = _val;
		factor = 1f+modifyValue*0.01f;
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		// Only MaxHP grows; current HP is not raised here.
		battleChar.MaxHP = (int)(battleChar.MaxHP*factor2);
	}
}
