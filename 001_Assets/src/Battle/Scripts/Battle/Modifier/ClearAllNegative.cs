// =================================================
// 類型 : 	異狀-解除異狀    
// =================================================

public class AS_ClearAllNegative : AS_Modifier
{
	/// <summary>
	/// Sets no stateType, only ONCE as applyTime, which the same-file clear modifiers share; the
	/// state-applying modifiers of this kind also set a stateType and use TURN instead.
	/// </summary>
	public AS_ClearAllNegative() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	/// <summary>
	/// Both sourceChar and addPower are ignored. The whole effect is a single ClearAbnormalState
	/// call with ALL_NEGATIVE_STATE, and it does not reset the wait state or refresh player buttons
	/// as the single-state clears do.
	/// </summary>
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ClearAbnormalState(AS_Modifier.ALL_NEGATIVE_STATE);
	}
}

//========== clear start ==========
public class AS_ClearAttackDown : AS_Modifier
{
	public AS_ClearAttackDown() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// This is cleared directly, without a HaveAbnormalState check, unlike the clears further
		// down, which test for the state first.
		battleChar.ClearAbnormalState(AS_Modifier.STR_DOWN);
	}
}

public class AS_ClearDefenceDown : AS_Modifier
{
	public AS_ClearDefenceDown() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ClearAbnormalState(AS_Modifier.DEF_DOWN);
	}
}

public class AS_ClearHealDown : AS_Modifier
{
	public AS_ClearHealDown() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ClearAbnormalState(AS_Modifier.HEL_DOWN);
	}
}

public class AS_ClearPoison : AS_Modifier
{
	public AS_ClearPoison() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ClearAbnormalState(AS_Modifier.POISON);
	}
}

public class AS_ClearBleed : AS_Modifier
{
	public AS_ClearBleed() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ClearAbnormalState(AS_Modifier.BLEED);
	}
}

public class AS_ClearParalysis : AS_Modifier
{
	public AS_ClearParalysis() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// The guard keeps the wait reset and button refresh from running on a character that was
		// never paralyzed. Without it, clearing an unaffected target would still reset its wait
		// state.
		if( battleChar.HaveAbnormalState( AS_Modifier.PARALYSIS ) ){
			battleChar.ClearAbnormalState(AS_Modifier.PARALYSIS);
			// This comes after ClearAbnormalState, so it runs on the character with paralysis
			// already removed.
			battleChar.ResetWaitState();
			// Only player-side characters get a button refresh, and only when battleMain's
			// CheckSide(PLAYER_SIDE) is true. The button is passed CanInputAction(), read after
			// the clear, so it stays disabled if something else still blocks input.
			if( battleChar.selfSide == AS_Side.PLAYER_SIDE ){
				if( battleChar.battleMain.CheckSide( AS_Side.PLAYER_SIDE ) )
				    battleChar.battleMain.EnablePlayerButton(battleChar.selfSlotID, battleChar.CanInputAction());
			}
		}
	}
}

public class AS_ClearStun : AS_Modifier
{
	public AS_ClearStun() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// This follows the same guard-clear-reset-refresh order as the paralysis clear, so the
		// button state is computed with stun already gone.
		if( battleChar.HaveAbnormalState( AS_Modifier.STUN ) ){
			battleChar.ClearAbnormalState(AS_Modifier.STUN);
			battleChar.ResetWaitState();
			if( battleChar.selfSide == AS_Side.PLAYER_SIDE ){
				if( battleChar.battleMain.CheckSide( AS_Side.PLAYER_SIDE ) )
				    battleChar.battleMain.EnablePlayerButton(battleChar.selfSlotID, battleChar.CanInputAction());
			}
		}
	}
}

public class AS_ClearSleep : AS_Modifier
{
	public AS_ClearSleep() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// This matches the paralysis and stun clears. If sleep is absent, nothing happens,
		// including the wait reset.
		if( battleChar.HaveAbnormalState( AS_Modifier.SLEEP ) ){
			battleChar.ClearAbnormalState(AS_Modifier.SLEEP);
			battleChar.ResetWaitState();
			if( battleChar.selfSide == AS_Side.PLAYER_SIDE ){
				if( battleChar.battleMain.CheckSide( AS_Side.PLAYER_SIDE ) )
				    battleChar.battleMain.EnablePlayerButton(battleChar.selfSlotID, battleChar.CanInputAction());
			}
		}
	}
}

public class AS_ClearNoMove : AS_Modifier
{
	public AS_ClearNoMove() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Unlike the paralysis, stun, sleep and freeze clears, this only removes the state. It
		// does not reset the wait state or refresh any button.
		if( battleChar.HaveAbnormalState( AS_Modifier.NO_MOVE ) ){
			battleChar.ClearAbnormalState(AS_Modifier.NO_MOVE);
		}
	}
}

public class AS_ClearNoSkill : AS_Modifier
{
	public AS_ClearNoSkill() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// This is only a removal, with no wait reset or button refresh, the same as the NO_MOVE
		// clear.
		if( battleChar.HaveAbnormalState( AS_Modifier.NO_SKILL ) ){
			battleChar.ClearAbnormalState(AS_Modifier.NO_SKILL);
		}
	}
}

public class AS_ClearPressure : AS_Modifier
{
	public AS_ClearPressure() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// This is only a removal. It leaves the wait state and the player buttons untouched.
		if( battleChar.HaveAbnormalState( AS_Modifier.PRESSURE ) ){
			battleChar.ClearAbnormalState(AS_Modifier.PRESSURE);
		}
	}
}

public class AS_ClearFreeze : AS_Modifier
{
	public AS_ClearFreeze() 
	:  base(  ){
		applyTime 		= AS_ModifierApplyTime.ONCE;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// Freeze gets the same handling as paralysis, stun and sleep: wait reset, then a button
		// refresh for player-side characters using CanInputAction() after the clear.
		if( battleChar.HaveAbnormalState( AS_Modifier.FREEZE ) ){
			battleChar.ClearAbnormalState(AS_Modifier.FREEZE);
			battleChar.ResetWaitState();
			if( battleChar.selfSide == AS_Side.PLAYER_SIDE ){
				if( battleChar.battleMain.CheckSide( AS_Side.PLAYER_SIDE ) )
				    battleChar.battleMain.EnablePlayerButton(battleChar.selfSlotID, battleChar.CanInputAction());
			}
		}
	}
}
//========== clear end ==========
