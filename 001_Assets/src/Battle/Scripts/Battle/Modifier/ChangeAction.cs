// =================================================
// 類型 : 	變化攻擊動作 
// =================================================

public class AS_ChangeNormalAction : AS_Modifier
{
	public int actionID;
	/// <summary>
	/// Sets no stateType or applyTime. Apply just forwards the stored actionID to the target.
	/// </summary>
	public AS_ChangeNormalAction( int _actionID ) 
	:  base(  ){
		
		actionID = _actionID;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ChangeNormalAction( actionID );
	}
}

public class AS_ChangeNormalSkill : AS_Modifier
{
	public int skillID;
	/// <summary>
	/// Same pattern as AS_ChangeNormalAction, but it forwards a skill ID to ChangeNormalSkill.
	/// </summary>
	public AS_ChangeNormalSkill( int _skillID ) 
	:  base(  ){
		
		skillID = _skillID;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ChangeNormalSkill( skillID );
	}
}

public class AS_ChangeMode : AS_Modifier
{
	/// <summary>
	/// Unlike the two ID classes above, the mode is kept private. It can only be set through this
	/// constructor.
	/// </summary>
	private int mode;
	public AS_ChangeMode( int _mode ) 
	:  base(  ){
		mode = _mode;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ChangeMode( mode );
	}
}
