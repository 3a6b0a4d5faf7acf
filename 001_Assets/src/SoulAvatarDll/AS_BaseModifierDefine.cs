/*
 * Applies percentage changes to a battle character's attack, defence, heal and max HP, with each
 * change computed from the character's base attributes rather than its current stats. Each
 * constructor turns the percentage in modifyValue into a fraction and marks the modifier
 * PRE_PROCESS. Apply adds addPower as extra percentage points, multiplies the base stat, truncates
 * the result to int, and adds it to or subtracts it from the live stat. Every delta is taken from
 * baseAttr, so several of these modifiers on one character add up linearly instead of compounding.
 */
using System;
using UnityEngine;

[Serializable]
public class AS_BaseAttackDownModifier : AS_Modifier
{
	/// <summary>
	/// Holds modifyValue as a fraction (20 becomes 0.2). The constructor always overwrites the
	/// initializer value of 1.
	/// </summary>
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_BaseAttackDownModifier (float _val)
	{
		stateType = AS_Modifier.STR_DOWN;
		modifyValue = _val;
		factor = modifyValue*0.01f;
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS; 
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		// addPower counts as extra percentage points. With modifyValue 20 and addPower 5, factor2
		// is 0.25; a base Atk of 400 then lowers the live Atk by 100.
		float factor2 = factor+addPower*0.01f;
		// The int cast truncates toward zero, so a base Atk of 399 at 0.25 (99.75) removes only
		// 99.
		battleChar.Atk -= (int)(battleChar.baseAttr.Atk*factor2);
	}
}

[Serializable]
public class AS_BaseDefenceDownModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_BaseDefenceDownModifier (float _val)
	{
		stateType = AS_Modifier.DEF_DOWN;
		modifyValue = _val;
		factor = modifyValue*0.01f;
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS; 
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		battleChar.Def -= (int)(battleChar.baseAttr.Def*factor2);
	}
}


[Serializable]
public class AS_BaseHealDownModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_BaseHealDownModifier (float _val)
	{
		stateType = AS_Modifier.HEL_DOWN;
		modifyValue = _val;
		factor = modifyValue*0.01f;
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS; 
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		battleChar.Hel -= (int)(battleChar.baseAttr.Hel*factor2);
	}
}


[Serializable]
public class AS_BaseMaxHPDownModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_BaseMaxHPDownModifier (float _val)
	{
		stateType = AS_Modifier.HP_LIMIT_DOWN;
		modifyValue = _val;
		factor = modifyValue*0.01f;
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS; 
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		// Only MaxHP is lowered; nothing here touches current HP.
		battleChar.MaxHP -= (int)(battleChar.baseAttr.MaxHP*factor2);
	}
}


[Serializable]
public class AS_BaseAttackUpModifier : AS_Modifier
{
	public float factor = 1;
	// ------------------------------------------------------------------
	public AS_BaseAttackUpModifier (float _val)
	{
		stateType = AS_Modifier.STR_UP;
		modifyValue = _val;
		factor = modifyValue*0.01f;
		processOrder = AS_ModifierProcessOrder.PRE_PROCESS; 
	}
	// ------------------------------------------------------------------
	public override void Apply (AS_BattleCharacterBaseClass sourceChar, 
	                            AS_BattleCharacterBaseClass battleChar, 
	                            float addPower)
	{
		float factor2 = factor+addPower*0.01f;
		// Uses the same base-derived formula as the down modifiers but adds the delta, so base 400
		// at 0.25 raises Atk by 100.
		battleChar.Atk += (int)(battleChar.baseAttr.Atk*factor2);
	}
}
