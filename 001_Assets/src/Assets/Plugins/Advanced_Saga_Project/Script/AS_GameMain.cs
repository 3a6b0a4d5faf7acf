/*
 * Provides a wait that runs frame by frame and can be cut short, and a skill buff built from a
 * skill table entry. AS_PlayerSkillInstance looks up its definition once by ID and folds the state
 * flags of all four modifier lists into buffStateType. Each Apply method first runs the target
 * conditions, then applies one list's modifiers with the target as both source and receiver.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class InterruptableTimeWait {

	/// <summary>
	/// Interrupt sets this and the end of a wait clears it, so one interrupt ends at most the
	/// current wait or the next one started.
	/// </summary>
	private bool signal = false;
	public void Interrupt() {
		signal = true;
	}

	/// <summary>
	/// Yields once per frame and adds Time.deltaTime after each frame; e.g. a 1.0 wait at 0.25 s
	/// frames ends after four frames. If Interrupt was called before this starts, it ends without
	/// yielding.
	/// </summary>
	public IEnumerator WaitForSeconds(float timeToWait) {
		float elapsedTime = 0.0f;
		while (!signal && elapsedTime < timeToWait) {
			yield return null;
			elapsedTime += Time.deltaTime;
		}
		// Clearing here consumes the interrupt so a later wait runs its full time.
		signal = false;
	}
}

public class AS_PlayerSkillInstance : AS_SupportInstance {

	public AS_SkillDefine    skillDefine;

	public AS_PlayerSkillInstance(int skillID) {
		
		supportType = AS_SupportInstanceType.AS_PLAYER_SKILL_INSTANCE;
		
		ID = skillID;
		// A non-positive ID is only logged; the table lookup below still runs with it.
		if (skillID <= 0) {
			AS_Log.Error("ERROR: new AS_PlayerSkillInstance:  skillID: "+skillID);
		}

		skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillID);
		
		maxTurn		= skillDefine.maxTurn;

		UpdateBuffState();
	}
	
	/// <summary>
	/// Flags are ORed into buffStateType and never cleared here, so the result is the union of
	/// every modifier's stateType across the four lists.
	/// </summary>
	protected void UpdateBuffState() {
		
		AS_Modifier     modifier;
		
		foreach (AS_Modifier mod in skillDefine.alwaysModifierList) {
			modifier = mod;
			buffStateType |= modifier.stateType;
		}
		foreach (AS_Modifier mod in skillDefine.turnModifierList) {
			modifier = mod;
			buffStateType |= modifier.stateType;
		}
		foreach (AS_Modifier mod in skillDefine.sectionModifierList) {
			modifier = mod;
			buffStateType |= modifier.stateType;
		}
		foreach (AS_Modifier mod in skillDefine.onceModifierList) {
			modifier = mod;
			buffStateType |= modifier.stateType;
		}
		
	}
	
	public override AS_SkillType GetSkillType() {
		return skillDefine.skillType;	
	}
	
	public override AS_SkillApplyType GetApplyType() {
		return skillDefine.applyType;
	}
	
	/// <summary>
	/// Both checks must pass; the OR-condition check runs first, and a false there skips the target
	/// condition.
	/// </summary>
	public override bool ConditionValid(AS_BattleCharacterBaseClass targetChar) {
		if (skillDefine.CheckTargetOrCondition(targetChar) == false)
			return false; 
		return skillDefine.CheckTargetCondition(targetChar);
	}

	public override bool FirstCheckValid(AS_BattleCharacterBaseClass targetChar) {
		if (skillDefine.CheckFirstCheckOrCondition(targetChar) == false)
			return false; 
		return skillDefine.CheckFirstCheckCondition(targetChar);
	}

	/// <summary>
	/// Only modifiers whose processOrder matches are applied, so this returns true only if the
	/// condition held and at least one modifier matched.
	/// </summary>
	public override bool ApplyAlways(AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder) {
		bool        validApply = false;

		if (ConditionValid(targetChar) == false)
			return false;
		
		foreach (AS_Modifier mod in skillDefine.alwaysModifierList) {
			if (mod.processOrder == processOrder) {
				validApply = true;
				mod.Apply(targetChar, targetChar, addPower);
			}
		}
		return validApply;
	}

	/// <summary>
	/// Returns true when the condition holds and the once list is non-empty; ApplyTurn and
	/// ApplySection follow the same pattern on their own lists.
	/// </summary>
	public override bool ApplyOnce(AS_BattleCharacterBaseClass targetChar) {
		bool        validApply = false;
		
		if (ConditionValid(targetChar) == false)
			return false;

		foreach (AS_Modifier mod in skillDefine.onceModifierList) {
			validApply = true;
			mod.Apply(targetChar, targetChar, addPower);
		}
		return validApply;
	}

	public override bool ApplyTurn(AS_BattleCharacterBaseClass targetChar) {
		bool        validApply = false;
		
		if (ConditionValid(targetChar) == false)
			return false;

		foreach (AS_Modifier mod in skillDefine.turnModifierList) {
			validApply = true;
			mod.Apply(targetChar, targetChar, addPower);
		}
		return validApply;
	}

	public override bool ApplySection(AS_BattleCharacterBaseClass targetChar) {
		bool        validApply = false;
		
		if (ConditionValid(targetChar) == false)
			return false;

		foreach (AS_Modifier mod in skillDefine.sectionModifierList) {
			validApply = true;
			mod.Apply(targetChar, targetChar, addPower);
		}
		return validApply;
	}
	
	public override int GetSingleID() {
		return ID;
	}
	
	public override int GetSingleIDMaxCount() {
		return 1;
	}
	
	/// <summary>
	/// Returns true as soon as any modifier in any of the four lists reports isSectionExpired.
	/// </summary>
	public override bool IsSectionExpired() {
		foreach (AS_Modifier mod in skillDefine.alwaysModifierList) {
			if (mod.isSectionExpired)
				return true;
		}
		foreach (AS_Modifier mod in skillDefine.turnModifierList) {
			if (mod.isSectionExpired)
				return true;
		}
		foreach (AS_Modifier mod in skillDefine.sectionModifierList) {
			if (mod.isSectionExpired)
				return true;
		}
		foreach (AS_Modifier mod in skillDefine.onceModifierList) {
			if (mod.isSectionExpired)
				return true;
		}
		return false;
	}

}
