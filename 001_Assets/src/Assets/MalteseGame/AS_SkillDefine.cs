/*
 * Holds the data of one skill: condition lists checked against the caster and the target, optional
 * linked skills and a damage override, a power value and a trigger rate. Each Check method walks
 * one list. The plain lists are AND lists that pass when empty, and the Or lists pass when empty
 * or when any entry passes. AS_SkillInstance combines these checks in its normal and first-check
 * tests, and CheckRate rolls the trigger chance.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AS_SkillDefine : AS_SupportDefine
{
	/// <summary>
	/// AS_SkillInstance.GetSingleID returns singleID, and GetSingleIDMaxCount returns
	/// singleIDMaxCount beside it as the cap for that ID.
	/// </summary>
	public int				singleID = 0;
	public int				singleIDMaxCount = 1;
	public  List<AS_SkillCondition>  sourceCondition = new List<AS_SkillCondition>();
	public  List<AS_SkillCondition>  sourceOrCondition = new List<AS_SkillCondition>();
	public 	List<AS_SkillCondition>  targetCondition = new List<AS_SkillCondition>();
	public 	List<AS_SkillCondition>  targetOrCondition = new List<AS_SkillCondition>();
	public	List<AS_SkillCondition>  firstCheckSourceCondition = new List<AS_SkillCondition>();
	public	List<AS_SkillCondition>  firstCheckSourceOrCondition = new List<AS_SkillCondition>();
	public	List<AS_SkillCondition>  firstCheckCondition = new List<AS_SkillCondition>();
	public	List<AS_SkillCondition>  firstCheckOrCondition = new List<AS_SkillCondition>();
	/// <summary>
	/// AS_SkillInstance.CheckEndCondition reads both end lists. A non-empty AND list takes
	/// precedence, and the OR list is consulted only when the AND list is empty.
	/// </summary>
	public	List<AS_SkillCondition>  endCondition = new List<AS_SkillCondition>();
	public	List<AS_SkillCondition>  endOrCondition = new List<AS_SkillCondition>();

	public AS_DamageOverride	damageOverride = null;
	public AS_SkillDefine		preFunction = null;
	public AS_SkillDefine		postFunction = null;
	public AS_SkillDefine		hitFunction = null;
	
	/// <summary>
	/// New definitions default to the ATTACK skill type.
	/// </summary>
	public AS_SkillDefine()
	{
		skillType = AS_SkillType.ATTACK;
	}
	
	public int power = 0;
	/// <summary>
	/// rate is a percentage; CheckRate scales it by 100 to compare it with a roll out of 10000.
	/// </summary>
	public float rate = 100.0f;
	public void SetMaxTurn(int _maxTurn)
	{
		this.maxTurn = _maxTurn;
	}
	
	/// <summary>
	/// An empty list passes; the first failing condition returns false.
	/// </summary>
	public bool CheckSourceCondition(AS_BattleCharacterBaseClass sourceChar)
	{
		foreach (AS_SkillCondition condition in this.sourceCondition) 
		{
			if (!condition.IsValid(sourceChar)) 
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Unlike the AND lists, an empty OR list must pass explicitly, because the loop alone would
	/// return false with nothing to test.
	/// </summary>
	public bool CheckSourceOrCondition(AS_BattleCharacterBaseClass sourceChar)
	{
		if (this.sourceOrCondition.Count == 0) 
			return true;
		
		foreach (AS_SkillCondition condition in this.sourceOrCondition) 
		{
			if (condition.IsValid(sourceChar)) 
				return true;
		}
		return false;
	}

	public bool CheckTargetCondition(AS_BattleCharacterBaseClass targetChar)
	{
		foreach (AS_SkillCondition condition in this.targetCondition) 
		{
			if (!condition.IsValid(targetChar)) 
				return false;
		}
		return true;
	}
	
	public bool CheckTargetOrCondition(AS_BattleCharacterBaseClass targetChar)
	{
		if (this.targetOrCondition.Count == 0) 
			return true;
		
		foreach (AS_SkillCondition condition in this.targetOrCondition) 
		{
			if (condition.IsValid(targetChar)) 
				return true;
		}
		return false;
	}
	

	/// <summary>
	/// The parameter is named targetChar, but AS_SkillInstance.FirstCheckValid passes its source
	/// character here and to the OR variant below.
	/// </summary>
	public bool CheckFirstCheckSourceCondition(AS_BattleCharacterBaseClass targetChar)
	{
		foreach (AS_SkillCondition condition in this.firstCheckSourceCondition) 
		{
			if (!condition.IsValid(targetChar)) 
				return false;
		}
		return true;
	}
	
	public bool CheckFirstCheckSourceOrCondition(AS_BattleCharacterBaseClass targetChar)
	{
		if (this.firstCheckSourceOrCondition.Count == 0) 
			return true;
		
		foreach (AS_SkillCondition condition in this.firstCheckSourceOrCondition) 
		{
			if (condition.IsValid(targetChar)) 
				return true;
		}
		return false;
	}
	
	public bool CheckFirstCheckCondition(AS_BattleCharacterBaseClass targetChar)
	{
		foreach (AS_SkillCondition condition in this.firstCheckCondition) 
		{
			if (!condition.IsValid(targetChar)) 
				return false;
		}
		return true;
	}
	
	public bool CheckFirstCheckOrCondition(AS_BattleCharacterBaseClass targetChar)
	{
		if (this.firstCheckOrCondition.Count == 0) 
			return true;
		
		foreach (AS_SkillCondition condition in this.firstCheckOrCondition) 
		{
			if (condition.IsValid(targetChar)) 
				return true;
		}
		return false;
	}

	/// <summary>
	/// True when any of the four modifier lists has an entry.
	/// </summary>
	public bool HaveModifier()
	{
		return this.alwaysModifierList.Count > 0 || this.turnModifierList.Count > 0 || this.sectionModifierList.Count > 0 || this.onceModifierList.Count > 0;
	}
	
	/// <summary>
	/// Converts rate to hundredths of a percent and compares it with a roll in 0..9999, since the
	/// integer Random.Range excludes its upper bound. For rate 25.5, r is 2550 and the check passes
	/// for rolls 0..2550, which is 2551 of 10000 outcomes. A rate of 100 or more passes on every
	/// roll, and a rate of 0 still passes on a roll of 0.
	/// </summary>
	public bool CheckRate()
	{
		// The cast truncates, so a rate of 12.345 gives 1234.
		int r = (int)(this.rate * 100);
		int rand = UnityEngine.Random.Range(0, 10000);
		return r >= rand;
	}
}
