// =================================================
// 類型 : 	異狀-流血    
// 說明 : 	固定時間扣血
// =================================================

public class AS_BleedModifier : AS_Modifier
{
	/// <summary>
	/// _ratio is a percentage of the source's attack, kept in modifyValue. The TURN apply time
	/// marks it as per-turn damage.
	/// </summary>
	public AS_BleedModifier( float _ratio ) 
	:  base(  ){
		stateType       = AS_Modifier.BLEED;
		applyTime 		= AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
	    // Damage is bleedDamageFactor × Atk × (ratio + addPower) / 100. For example, factor 1.0,
	    // Atk 200, ratio 5 and addPower 0 give 10. The int cast then truncates, so 10.9 becomes
	    // 10.
	    float baseDamage = battleChar.bleedDamageFactor*(sourceChar.Atk*(modifyValue+addPower)*0.01f);
		battleChar.AbnormalSubHP( (int)(baseDamage), AS_Modifier.BLEED, 1.0f );
	}
}

public class AS_BleedByBaseAttackModifier : AS_Modifier
{
	public AS_BleedByBaseAttackModifier( float _ratio ) 
	:  base(  ){
		stateType       = AS_Modifier.BLEED;
		applyTime 		= AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
	    // Same formula, but it reads sourceChar.baseAttr.Atk instead of the current Atk.
	    float baseDamage = battleChar.bleedDamageFactor*(sourceChar.baseAttr.Atk*(modifyValue+addPower)*0.01f);
		battleChar.AbnormalSubHP( (int)(baseDamage), AS_Modifier.BLEED, 1.0f );
	}
}

public class AS_BleedFixedModifier : AS_Modifier
{
	public AS_BleedFixedModifier( int _damage ) 
	:  base(  ){
		stateType       = AS_Modifier.BLEED;
		applyTime 		= AS_ModifierApplyTime.TURN;
		modifyValue = _damage;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
	    // Flat damage scaled only by bleedDamageFactor; addPower and attack are ignored.
	    float baseDamage = battleChar.bleedDamageFactor*modifyValue;
		battleChar.AbnormalSubHP( (int)(baseDamage), AS_Modifier.BLEED, 1.0f );
	}
}
