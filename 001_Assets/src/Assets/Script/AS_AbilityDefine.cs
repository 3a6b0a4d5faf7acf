/*
 * Decides whether an ability may be used between two characters and applies its modifier lists.
 * ConditionValid runs four condition lists in a fixed order and stops at the first failure: every
 * self condition, then at least one self 'or' condition, then at least one target 'or' condition,
 * then every target condition. The Apply methods run inherited modifier lists on one character,
 * passing it as both source and target with a zero value, and report whether any modifier was run.
 */
using System.Collections.Generic;
using UnityEngine;

public class AS_AbilityDefine : AS_AbilityBaseDefine
{
	public List<AS_SkillCondition> selfCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> selfOrCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> targetCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> targetOrCondition = new List<AS_SkillCondition>();

	public AS_DamageOverride damageOverride = null;

	/// <summary>
	/// Because the checks short-circuit, a failure stops the later lists from being evaluated, so
	/// their IsValid calls never happen. Example: self conditions pass, selfOrCondition holds
	/// [false, true] so it passes, an empty targetOrCondition passes, and one failing target
	/// condition then returns false.
	/// </summary>
	public override bool ConditionValid(AS_BattleCharacterBaseClass selfChar, AS_BattleCharacterBaseClass targetChar)
	{
		if (this.CheckSourceCondition(selfChar) == false)
			return false;

		if (this.CheckSourceOrCondition(selfChar) == false)
			return false;

		if (this.CheckTargetOrCondition(targetChar) == false)
			return false;

		return this.CheckTargetCondition(targetChar);
	}

	private bool CheckSourceCondition(AS_BattleCharacterBaseClass selfChar)
	{
		foreach (var cond in this.selfCondition)
		{
			if (cond.IsValid(selfChar) == false)
				return false;
		}

		return true;
	}

	private bool CheckSourceOrCondition(AS_BattleCharacterBaseClass selfChar)
	{
		// An empty 'or' list counts as satisfied; otherwise one passing condition is enough.
		if (this.selfOrCondition.Count == 0)
			return true;

		foreach (var cond in this.selfOrCondition)
		{
			if (cond.IsValid(selfChar) == true)
				return true;
		}

		return false;
	}

	private bool CheckTargetCondition(AS_BattleCharacterBaseClass targetChar)
	{
		foreach (var cond in this.targetCondition)
		{
			if (cond.IsValid(targetChar) == false)
				return false;
		}

		return true;
	}

	private bool CheckTargetOrCondition(AS_BattleCharacterBaseClass targetChar)
	{
		if (this.targetOrCondition.Count == 0)
			return true;

		foreach (var cond in this.targetOrCondition)
		{
			if (cond.IsValid(targetChar) == true)
				return true;
		}

		return false;
	}

	public bool ApplyAlways(AS_BattleCharacterBaseClass targetChar)
	{
		bool applyOnce = false;

		foreach (var mod in this.alwaysModifierList)
		{
			applyOnce = true;
			mod.Apply(targetChar, targetChar, 0.0f);
		}

		return applyOnce;
	}

	/// <summary>
	/// Returns true only if at least one modifier matched processOrder, not merely when the list is
	/// non-empty.
	/// </summary>
	public bool ApplyAlways(AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder)
	{
		bool applyOnce = false;

		foreach (var mod in this.alwaysModifierList)
		{
			if (mod.processOrder == processOrder)
			{
				applyOnce = true;
				mod.Apply(targetChar, targetChar, 0.0f);
			}
		}

		return applyOnce;
	}

	public bool ApplyOnce(AS_BattleCharacterBaseClass targetChar)
	{
		bool applyOnce = false;

		foreach (var mod in this.onceModifierList)
		{
			applyOnce = true;
			mod.Apply(targetChar, targetChar, 0.0f);
		}

		return applyOnce;
	}

	public bool ApplyTurn(AS_BattleCharacterBaseClass targetChar)
	{
		bool applyOnce = false;

		foreach (var mod in this.turnModifierList)
		{
			applyOnce = true;
			mod.Apply(targetChar, targetChar, 0.0f);
		}

		return applyOnce;
	}

	public bool ApplySection(AS_BattleCharacterBaseClass targetChar)
	{
		bool applyOnce = false;

		foreach (var mod in this.sectionModifierList)
		{
			applyOnce = true;
			mod.Apply(targetChar, targetChar, 0.0f);
		}

		return applyOnce;
	}
}
