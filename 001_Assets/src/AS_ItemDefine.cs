/*
 * Item definition built on AS_SupportDefine, adding display and ownership fields and four target
 * condition lists. The AND checks pass only when every condition in their list holds, so an empty
 * list passes. The OR checks pass when any condition holds and also when their list is empty. The
 * constructor sets HEAL as skill type, and GetDummy returns one static instance.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ItemDefine : AS_SupportDefine {
	public string name;
	public int icon;
	public string des;
	public int maxOwn = 0;
	public int maxCarry = 0;
	public int sellPrice = 0;

	public List<AS_SkillCondition> targetCondition = new List<AS_SkillCondition>();	
	public List<AS_SkillCondition> targetOrCondition = new List<AS_SkillCondition>();	

	public List<AS_SkillCondition> firstCheckCondition = new List<AS_SkillCondition>();	
	public List<AS_SkillCondition> firstCheckOrCondition = new List<AS_SkillCondition>();	

	public AS_ItemDefine() { skillType = AS_SkillType.HEAL; }

	/// <summary>
	/// Lets the loader set maxTurn from the "turn" key.
	/// </summary>
	public void SetMaxTurn(int _maxTurn) { maxTurn = _maxTurn; }

	public bool CheckTargetCondition(AS_BattleCharacterBaseClass targetChar) {
		foreach(AS_SkillCondition con in targetCondition) {
			if (con.IsValid(targetChar) == false) return false;
		}
		return true;
	}

	public bool CheckTargetOrCondition(AS_BattleCharacterBaseClass targetChar) {
		// An empty OR list means no restriction; without this early return the loop would find no
		// match and fail.
		if (targetOrCondition.Count == 0) return true;
		else {
			foreach(AS_SkillCondition con in targetOrCondition) {
				if (con.IsValid(targetChar) == true) return true;
			}
			return false;
		}		
	}

	public bool CheckFirstCheckCondition(AS_BattleCharacterBaseClass targetChar) {
		foreach(AS_SkillCondition con in firstCheckCondition) {
			if (con.IsValid(targetChar) == false) return false;
		}
		return true;
	}

	public bool CheckFirstCheckOrCondition(AS_BattleCharacterBaseClass targetChar) {
		if (firstCheckOrCondition.Count == 0) return true;
		else {
			foreach(AS_SkillCondition con in firstCheckOrCondition) {
				if (con.IsValid(targetChar) == true) return true;
			}
			return false;
		}		
	}

	private static AS_ItemDefine dummy = new AS_ItemDefine();
	public static AS_ItemDefine GetDummy() { return dummy; }
}
