/*
 * Two skill conditions that each compare a stored flag with a battle character's live state:
 * whether its current action covers an area, or whether it is frozen.
 */
using UnityEngine;

public class AS_AreaActionCondition : AS_SkillCondition
{
	public bool isAreaAction;
	public AS_AreaActionCondition(bool _isAreaAction)
	{
		isAreaAction = _isAreaAction;
	}
	
	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		if(battleChar.GetCurAction() != null)
		{
			// Any actionArea other than SINGLE counts as an area action; with no current action
			// the check fails for either flag value.
			if(isAreaAction == !(battleChar.GetCurAction().actionArea == AS_ActionArea.SINGLE))
			 	return true;
		}
		return false;
	}
}

public class AS_FreezeCondition : AS_SkillCondition
{
	public bool isFreeze;
	public AS_FreezeCondition(bool _isFreeze)
	{
		isFreeze = _isFreeze;
	}
	
	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		bool doesIsFreeze = ((battleChar.buffState & AS_Modifier.FREEZE) == AS_Modifier.FREEZE);
		return isFreeze == doesIsFreeze;
	}
}
