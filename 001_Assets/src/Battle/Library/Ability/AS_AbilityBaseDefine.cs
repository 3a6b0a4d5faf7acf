using UnityEngine;
using System.Collections.Generic;

public abstract class AS_AbilityBaseDefine
{
	public int ID = 0;
	public float rate = 100;
	
	// Changing targets of AEs
	public List<AS_Modifier> alwaysModifierList = new List<AS_Modifier>();		// -1 until death
	public List<AS_Modifier> turnModifierList = new List<AS_Modifier>();			// -1 during the turn
	public List<AS_Modifier> sectionModifierList = new List<AS_Modifier>();	// -1 during the turn. Effect will be removed after combat
	public List<AS_Modifier> onceModifierList = new List<AS_Modifier>();			// -1 execute options immediately, effect will be deleted after use
	
	public AS_AbilityApplyType applyType = AS_AbilityApplyType.ALWAYS;
	
	public abstract bool ConditionValid(AS_BattleCharacterBaseClass selfChar, AS_BattleCharacterBaseClass targetChar);
		
	public bool  CheckRate()
	{
		int convert = (int) (rate*100);
		
		int rnd = UnityEngine.Random.Range(0,10000);
		
		if(convert >= rnd)
			return true;
		else
			return false;
	}
	
	protected AS_AbilityBaseDefine()
	{
	}
}
