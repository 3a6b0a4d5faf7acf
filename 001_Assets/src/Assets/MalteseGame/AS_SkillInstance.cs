/*
 * Defines the shared state of an active effect on a battle character and the skill variant of it.
 * The abstract base keeps a turn counter, a turn limit, the caster, a flat power bonus and a bit
 * mask of buff states, and declares the condition and Apply hooks that item and skill instances
 * fill in. AS_SkillInstance binds a caster to a skill definition. Each of its Apply calls runs
 * ConditionValid and then fires one modifier list, passing the caster as source and the given
 * character as target. Turns advance from outside through AddTurn, and IsExpired compares them
 * with the limit.
 */
using System;
using UnityEngine;

public abstract class AS_SupportInstance
{
	/// <summary>
	/// Each subclass constructor sets this to tell item and skill instances apart.
	/// </summary>
	public AS_SupportInstanceType			supportType = AS_SupportInstanceType.NONE;
	public int								ID = 0;
	public int								curTurn = 0;
	public int								maxTurn = 0;
	public	AS_BattleCharacterBaseClass		sourceChar = null;
	/// <summary>
	/// Built by the subclasses' UpdateBuffState from the modifiers' state flags, and read through
	/// GetBuffStateType.
	/// </summary>
	protected UInt64						buffStateType = 0;
	/// <summary>
	/// Passed as the third argument to every modifier Apply call in both subclasses.
	/// </summary>
	public float							addPower = 0;
	
	public abstract bool ApplyAlways(AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder);
	public abstract bool ApplyOnce(AS_BattleCharacterBaseClass targetChar);
	public abstract bool ApplyTurn(AS_BattleCharacterBaseClass targetChar);
	public abstract bool ApplySection(AS_BattleCharacterBaseClass targetChar);
	public abstract AS_SkillType GetSkillType();
	public abstract AS_SkillApplyType GetApplyType();
	public abstract bool ConditionValid(AS_BattleCharacterBaseClass targetChar);
	public abstract bool FirstCheckValid(AS_BattleCharacterBaseClass targetChar);
	/// <summary>
	/// In the base version no end condition ever fires. AS_SkillInstance overrides it, and
	/// AS_ItemInstance does not.
	/// </summary>
	public virtual bool CheckEndCondition(AS_BattleCharacterBaseClass targetChar)
	{
		return false;
	}
	
	public abstract int GetSingleID();
	public abstract int GetSingleIDMaxCount();
	public abstract bool IsSectionExpired();
	
	//AS_SkillInstance會用到這個type，但是item不該引用AS_SkillInstance，所以放在基底類別
	public UInt64 GetBuffStateType(){return buffStateType;}
	
	/// <summary>
	/// Has no upper bound, so curTurn may pass maxTurn; IsExpired still treats any value at or past
	/// the limit as expired.
	/// </summary>
	public void AddTurn(int _turn)
	{
		this.curTurn += _turn;
	}
	
	/// <summary>
	/// A maxTurn of 0 means the effect never expires by turns. Otherwise, with maxTurn 3, a curTurn
	/// of 2 is still live and 3 or more is expired.
	/// </summary>
	public bool IsExpired()
	{
		if (this.maxTurn == 0) 
			return false;
		else if (this.curTurn >= this.maxTurn) 
			return true;
		return false;
	}
	
	/// <summary>
	/// Forces expiry by moving curTurn to the limit. When maxTurn is 0, this just sets curTurn to 0
	/// and IsExpired stays false.
	/// </summary>
	public void SetExpired()
	{
		this.curTurn = this.maxTurn;
	}
}

[Serializable]
public class AS_SkillInstance : AS_SupportInstance
{
	public AS_SkillDefine skillDefine;

	/// <summary>
	/// ID and maxTurn are copied from the definition here, so a later SetMaxTurn on the definition
	/// does not change this instance's limit.
	/// </summary>
	public AS_SkillInstance(AS_BattleCharacterBaseClass _sourceChar, AS_SkillDefine _skillDefine)
	{
		supportType = AS_SupportInstanceType.AS_SKILL_INSTANCE;
		this.ID = _skillDefine.ID;
		sourceChar = _sourceChar;
		skillDefine = _skillDefine;
		maxTurn = skillDefine.maxTurn;
		
		UpdateBuffState();
	}
	
	protected void UpdateBuffState()
	{
		foreach (AS_Modifier mod in skillDefine.alwaysModifierList) 
		{
			buffStateType |= mod.stateType;
		}
		
		foreach (AS_Modifier mod in skillDefine.turnModifierList) 
		{
			buffStateType |= mod.stateType;
		}
		
		foreach (AS_Modifier mod in skillDefine.sectionModifierList) 
		{
			buffStateType |= mod.stateType;
		}
		
		foreach (AS_Modifier mod in skillDefine.onceModifierList) 
		{
			buffStateType |= mod.stateType;
		}
	}
	
	public override AS_SkillType GetSkillType()
	{
		return skillDefine.skillType;
	}
	
	public override AS_SkillApplyType GetApplyType()
	{
		return skillDefine.applyType;
	}
	
	/// <summary>
	/// Checks run in this order and stop at the first failure: caster AND list, caster OR list,
	/// target OR list, target AND list. The caster lists are checked against the stored sourceChar,
	/// whatever target is given.
	/// </summary>
	public override bool ConditionValid(AS_BattleCharacterBaseClass targetChar)
	{
		if (!skillDefine.CheckSourceCondition(sourceChar))
			return false;
		if (!skillDefine.CheckSourceOrCondition(sourceChar))
			return false;
		if (!skillDefine.CheckTargetOrCondition(targetChar))
			return false;
		
		return skillDefine.CheckTargetCondition(targetChar);
	}

	/// <summary>
	/// The same order as ConditionValid, but over the first-check lists.
	/// </summary>
	public override bool FirstCheckValid(AS_BattleCharacterBaseClass targetChar)
	{
		if (!skillDefine.CheckFirstCheckSourceCondition(sourceChar))
			return false;
		if (!skillDefine.CheckFirstCheckSourceOrCondition(sourceChar))
			return false;
		if (!skillDefine.CheckFirstCheckOrCondition(targetChar))
			return false;
		return skillDefine.CheckFirstCheckCondition(targetChar);
	}

	/// <summary>
	/// When endCondition has entries, all of them must pass and endOrCondition is ignored. Only
	/// when endCondition is empty can any passing endOrCondition entry end the effect. With both
	/// lists empty the result is false, so an effect without end conditions never ends this way.
	/// </summary>
	public override bool CheckEndCondition(AS_BattleCharacterBaseClass targetChar)
	{
		if (skillDefine.endCondition.Count != 0) 
		{
			foreach (AS_SkillCondition onceConditon in skillDefine.endCondition) 
			{
				if (!onceConditon.IsValid(targetChar)) 
					return false;
			}
			return true;
		}
		else if (skillDefine.endOrCondition.Count != 0) 
		{
			foreach (AS_SkillCondition onceConditon in skillDefine.endOrCondition) 
			{
				if (onceConditon.IsValid(targetChar)) 
					return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Only always-modifiers whose processOrder matches are fired, so callers run this once per
	/// order. The result is true only if one of them matched.
	/// </summary>
	public override bool ApplyAlways(AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder)
	{
		bool isApply = false;
		if (!ConditionValid(targetChar)) 
		{
			return false;
		}
		foreach (AS_Modifier mod in skillDefine.alwaysModifierList) 
		{
			if (mod.processOrder == processOrder)  
			{
				isApply = true;
				// The stored caster is the source here, whereas items pass the target twice.
				mod.Apply(sourceChar, targetChar, addPower);
			}
		}
		return isApply;
	}
	
	public override bool ApplyOnce(AS_BattleCharacterBaseClass targetChar)
	{
		bool isApply = false;
		if (!ConditionValid(targetChar)) 
		{
			return false;
		}
		foreach (AS_Modifier mod in skillDefine.onceModifierList) 
		{
			isApply = true;
			mod.Apply(sourceChar, targetChar, addPower);
		}
		return isApply;
	}
	
	public override bool ApplyTurn(AS_BattleCharacterBaseClass targetChar)
	{
		bool isApply = false;
		if (!ConditionValid(targetChar)) 
		{
			return false;
		}
		foreach (AS_Modifier mod in skillDefine.turnModifierList) 
		{
			isApply = true;
			mod.Apply(sourceChar, targetChar, addPower);
		}
		return isApply;
	}
	
	public override bool ApplySection(AS_BattleCharacterBaseClass targetChar)
	{
		bool isApply = false;

		if (!ConditionValid(targetChar)) 
		{
			return false;
		}

		foreach (AS_Modifier mod in skillDefine.sectionModifierList) 
		{
			isApply = true;
			mod.Apply(sourceChar, targetChar, addPower);
		}
		return isApply;
	}
	
	/// <summary>
	/// The single ID and its cap come straight from the definition, while items return their own
	/// item ID with a cap of one.
	/// </summary>
	public override int GetSingleID()
	{
		return skillDefine.singleID;
	}

	public override int GetSingleIDMaxCount()
	{
		return skillDefine.singleIDMaxCount;
	}

	/// <summary>
	/// Scans all four lists and stops at the first modifier that is section-expired.
	/// </summary>
	public override bool IsSectionExpired()
	{
		foreach (AS_Modifier mod in skillDefine.alwaysModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		foreach (AS_Modifier mod in skillDefine.turnModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		foreach (AS_Modifier mod in skillDefine.sectionModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		foreach (AS_Modifier mod in skillDefine.onceModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		return false;
	}
}
