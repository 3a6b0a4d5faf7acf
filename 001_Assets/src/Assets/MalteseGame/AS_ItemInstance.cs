/*
 * Wraps one item definition as a battle support effect. The constructor looks the item's data up
 * by ID, copies its turn limit, and ORs the state flags of all four modifier lists into the
 * inherited buff mask. Each Apply method first runs ConditionValid against the target and then
 * fires one modifier list, passing the target as both source and target. Unlike the skill variant,
 * it checks only target-side conditions, keeps the base CheckEndCondition, and reports a per-ID
 * cap of one.
 */
using System;
using UnityEngine;

[Serializable]
public class AS_ItemInstance : AS_SupportInstance
{
	public AS_ItemDefine itemDefine;
	
	public AS_ItemInstance(int itemID)
	{
		supportType = AS_SupportInstanceType.AS_ITEM_INSTANCE;
		this.ID = itemID;
		
		// A non-positive ID is only logged; construction still goes on to the lookup below.
		if(itemID <= 0)
			AS_Log.Error("ERROR: new AS_ItemInstance:  itemID: " + itemID);
		
		// The next line reads maxTurn from this result, so the constructor depends on the lookup
		// yielding a definition for the ID.
		itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
		maxTurn = itemDefine.maxTurn;
		
		// Called after itemDefine is set, since the mask is built from its modifier lists.
		UpdateBuffState();
	}
	
	/// <summary>
	/// Accumulates with |= into buffStateType without clearing it first, so a repeated call can
	/// only add flags. For example, modifiers with state flags 0x1 and 0x4 give a mask of 0x5.
	/// </summary>
	protected void UpdateBuffState()
	{
		foreach (AS_Modifier mod in itemDefine.alwaysModifierList) 
		{
			buffStateType |= mod.stateType;
		}
		
		foreach (AS_Modifier mod in itemDefine.turnModifierList) 
		{
			buffStateType |= mod.stateType;
		}
		
		foreach (AS_Modifier mod in itemDefine.sectionModifierList) 
		{
			buffStateType |= mod.stateType;
		}
		
		foreach (AS_Modifier mod in itemDefine.onceModifierList) 
		{
			buffStateType |= mod.stateType;
		}
	}
	
	public override AS_SkillType GetSkillType()
	{
		return itemDefine.skillType;
	}
	
	public override AS_SkillApplyType GetApplyType()
	{
		return itemDefine.applyType;
	}
	
	/// <summary>
	/// Only target conditions are used. The OR list passes when it is empty or when any entry
	/// passes, and it must hold before every entry of the AND list is checked.
	/// </summary>
	public override bool ConditionValid(AS_BattleCharacterBaseClass targetChar)
	{
		if (!itemDefine.CheckTargetOrCondition(targetChar))
			return false;
		
		return itemDefine.CheckTargetCondition(targetChar);
	}	
	
	/// <summary>
	/// The same two-step test as ConditionValid, but over the first-check lists.
	/// </summary>
	public override bool FirstCheckValid(AS_BattleCharacterBaseClass targetChar)
	{
		if (!itemDefine.CheckFirstCheckOrCondition(targetChar))
			return false;
		
		return itemDefine.CheckFirstCheckCondition(targetChar);
	}

	
	/// <summary>
	/// Returns true only if the conditions hold and at least one always-modifier matches the
	/// requested process order. Modifiers with other orders wait for calls made with their own
	/// order.
	/// </summary>
	public override bool ApplyAlways(AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder)
	{
		bool isApply = false;
		if (!ConditionValid(targetChar)) 
		{
			return false;
		}
		foreach (AS_Modifier mod in itemDefine.alwaysModifierList) 
		{
			if (mod.processOrder == processOrder)  
			{
				isApply = true;
				// The target is passed as both source and target. addPower comes from the base
				// class field.
				mod.Apply(targetChar, targetChar, addPower);
			}
		}
		return isApply;
	}
	
	/// <summary>
	/// Returns false both when the conditions fail and when the once list is empty.
	/// </summary>
	public override bool ApplyOnce(AS_BattleCharacterBaseClass targetChar)
	{
		bool isApply = false;
		if (!ConditionValid(targetChar)) 
		{
			return false;
		}
		foreach (AS_Modifier mod in itemDefine.onceModifierList) 
		{
			isApply = true;
			mod.Apply(targetChar, targetChar, addPower);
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
		foreach (AS_Modifier mod in itemDefine.turnModifierList) 
		{
			isApply = true;
			mod.Apply(targetChar, targetChar, addPower);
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

		foreach (AS_Modifier mod in itemDefine.sectionModifierList) 
		{
			isApply = true;
			mod.Apply(targetChar, targetChar, addPower);
		}
		return isApply;
	}
	
	/// <summary>
	/// Uses the item definition's own ID as the single ID.
	/// </summary>
	public override int GetSingleID()
	{
		return this.itemDefine.ID;
	}

	/// <summary>
	/// Items report a cap of one per single ID, whereas skills take the cap from their definition.
	/// </summary>
	public override int GetSingleIDMaxCount()
	{
		return 1;
	}

	/// <summary>
	/// Returns true as soon as any modifier in any of the four lists is flagged section-expired,
	/// and false when every list is empty.
	/// </summary>
	public override bool IsSectionExpired()
	{
		foreach (AS_Modifier mod in itemDefine.alwaysModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		foreach (AS_Modifier mod in itemDefine.turnModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		foreach (AS_Modifier mod in itemDefine.sectionModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		foreach (AS_Modifier mod in itemDefine.onceModifierList) 
		{
			if (mod.isSectionExpired) 
				return true;
		}
		
		return false;
	}
}
