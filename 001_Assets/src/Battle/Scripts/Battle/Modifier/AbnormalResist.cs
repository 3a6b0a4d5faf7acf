// =================================================
// 類型 : 	異狀-異狀防禦    
// 說明 : 	防止異狀狀態
// =================================================

public class AS_ResistAllNegativeModifier : AS_Modifier
{
	/// <summary>
	/// Marks the modifier with ALL_RESIST_NEGATIVE_STATE and puts it in the PRE_PROCESS order.
	/// AS_TerrainStateInstance.UpdateBuffState ORs each listed modifier's stateType into the
	/// holder's buffStateType, so this flag becomes part of that mask.
	/// </summary>
	public AS_ResistAllNegativeModifier() 
	:  base(  ){
		stateType       = AS_Modifier.ALL_RESIST_NEGATIVE_STATE;
		// In AS_TerrainStateInstance.ApplyAlways, a modifier runs only when its processOrder
		// equals the order passed to that call. So this one takes effect only in a PRE_PROCESS
		// pass.
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	/// <summary>
	/// Ignores sourceChar and addPower. It passes the whole ALL_NEGATIVE_STATE set in one call
	/// instead of naming a single state.
	/// </summary>
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.ALL_NEGATIVE_STATE );
	}
}

public class AS_ResistAllNegativeTerrainModifier : AS_Modifier
{
	/// <summary>
	/// Unlike every other resist class here, it sets no stateType, so it keeps whatever the base
	/// constructor leaves. It adds nothing of its own to a buffStateType mask.
	/// </summary>
	public AS_ResistAllNegativeTerrainModifier() 
	:  base(  ){
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Uses ResistTerrainState rather than ResistAbnormalState, with the same all-negative set.
		battleChar.ResistTerrainState( AS_Modifier.ALL_NEGATIVE_STATE );
	}
}

//========== resist start ==========
public class AS_ResistAttackDownModifier : AS_Modifier
{
	/// <summary>
	/// Each per-state resist class pairs a RESIST_ flag in its constructor with the matching plain
	/// state in Apply. When adding a state, keep both halves in step.
	/// </summary>
	public AS_ResistAttackDownModifier() 
	:  base(  ){
		stateType       = AS_Modifier.RESIST_STR_DOWN;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Only STR_DOWN is resisted; sourceChar and addPower play no part.
		battleChar.ResistAbnormalState( AS_Modifier.STR_DOWN );
	}
}

public class AS_ResistDefenceDownModifier : AS_Modifier
{
	public AS_ResistDefenceDownModifier() 
	:  base(  ){
		// RESIST_DEF_DOWN is the tag; the state actually resisted is DEF_DOWN in Apply.
		stateType       = AS_Modifier.RESIST_DEF_DOWN;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.DEF_DOWN );
	}
}

public class AS_ResistHealDownModifier : AS_Modifier
{
	public AS_ResistHealDownModifier() 
	:  base(  ){
		// RESIST_HEL_DOWN tags the modifier; Apply resists HEL_DOWN.
		stateType       = AS_Modifier.RESIST_HEL_DOWN;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.HEL_DOWN );
	}
}

public class AS_ResistPoisonModifier : AS_Modifier
{
	public AS_ResistPoisonModifier() 
	:  base(  ){
		stateType       = AS_Modifier.RESIST_POISON;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Resists POISON only. Poison damage itself comes from the AS_Poison* modifiers.
		battleChar.ResistAbnormalState( AS_Modifier.POISON );
	}
}

public class AS_ResistBleedModifier : AS_Modifier
{
	public AS_ResistBleedModifier() 
	:  base(  ){
		stateType       = AS_Modifier.RESIST_BLEED;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Resists BLEED only. Bleed damage itself comes from the AS_Bleed* modifiers.
		battleChar.ResistAbnormalState( AS_Modifier.BLEED );
	}
}

public class AS_ResistParalysisModifier : AS_Modifier
{
	public AS_ResistParalysisModifier() 
	:  base(  ){
		// The matching clear class resets the wait state and refreshes the player button;
		// resisting does neither.
		stateType       = AS_Modifier.RESIST_PARALYSIS;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.PARALYSIS );
	}
}

public class AS_ResistStunModifier : AS_Modifier
{
	public AS_ResistStunModifier() 
	:  base(  ){
		// Tagged RESIST_STUN. Like paralysis, its clear counterpart also resets the wait state.
		stateType       = AS_Modifier.RESIST_STUN;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.STUN );
	}
}

public class AS_ResistSleepModifier : AS_Modifier
{
	public AS_ResistSleepModifier() 
	:  base(  ){
		// Tagged RESIST_SLEEP and run in the PRE_PROCESS order like the others.
		stateType       = AS_Modifier.RESIST_SLEEP;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.SLEEP );
	}
}

public class AS_ResistNoMoveModifier : AS_Modifier
{
	public AS_ResistNoMoveModifier() 
	:  base(  ){
		// Tagged RESIST_NO_MOVE. Apply resists NO_MOVE.
		stateType       = AS_Modifier.RESIST_NO_MOVE;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.NO_MOVE );
	}
}

public class AS_ResistNoSkillModifier : AS_Modifier
{
	public AS_ResistNoSkillModifier() 
	:  base(  ){
		// Tagged RESIST_NO_SKILL. Apply resists NO_SKILL.
		stateType       = AS_Modifier.RESIST_NO_SKILL;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.NO_SKILL );
	}
}

public class AS_ResistPressureModifier : AS_Modifier
{
	public AS_ResistPressureModifier() 
	:  base(  ){
		// Tagged RESIST_PRESSURE. Apply resists PRESSURE, the state set by AS_PressureModifier.
		stateType       = AS_Modifier.RESIST_PRESSURE;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.PRESSURE );
	}
}

public class AS_ResistFreezeModifier : AS_Modifier
{
	public AS_ResistFreezeModifier() 
	:  base(  ){
		// Tagged RESIST_FREEZE. Apply resists FREEZE, the state set by AS_FreezeModifier.
		stateType       = AS_Modifier.RESIST_FREEZE;
		processOrder 	= AS_ModifierProcessOrder.PRE_PROCESS;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ResistAbnormalState( AS_Modifier.FREEZE );
	}
}

//========== resist end ==========
