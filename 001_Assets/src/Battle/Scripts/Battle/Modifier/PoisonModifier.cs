// =================================================
// 類型 : 	異狀-中毒    
// 說明 : 	固定時間扣血
// =================================================

public class AS_PoisonModifier : AS_Modifier
{
	/// <summary>
	/// _ratio is a percentage of attack. The TURN apply time marks this as recurring damage.
	/// </summary>
	public AS_PoisonModifier( float _ratio ) 
	:  base(  ){
		stateType       = AS_Modifier.POISON;
		applyTime 		= AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
	    // Damage is poisonDamageFactor × Atk × (ratio + addPower) / 100. Atk 300, ratio 4,
	    // addPower 1 and factor 1.2 give 18. AS_PoisonDamageFactorModifier scales that factor.
	    float baseDamage = battleChar.poisonDamageFactor*(sourceChar.Atk*(modifyValue+addPower)*0.01f);
	    // The same truncated amount is added to the poison total before the HP loss, so the total
	    // matches the damage dealt.
	    battleChar.AddAccumulatedPoison((int)baseDamage);//累積中毒血量
		battleChar.AbnormalSubHP( (int)(baseDamage), AS_Modifier.POISON, 1.0f );
	}
}

public class AS_PoisonByBaseAttackModifier : AS_Modifier
{
	public AS_PoisonByBaseAttackModifier( float _ratio ) 
	:  base(  ){
		stateType       = AS_Modifier.POISON;
		applyTime 		= AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
	    // Same steps as AS_PoisonModifier, but based on sourceChar.baseAttr.Atk.
	    float baseDamage = battleChar.poisonDamageFactor*(sourceChar.baseAttr.Atk*(modifyValue+addPower)*0.01f);
	    battleChar.AddAccumulatedPoison((int)baseDamage);//累積中毒血量
		battleChar.AbnormalSubHP( (int)(baseDamage), AS_Modifier.POISON, 1.0f );
	}
}

public class AS_PoisonFixedModifier : AS_Modifier
{
	public AS_PoisonFixedModifier( int _damage ) 
	:  base(  ){
		stateType       = AS_Modifier.POISON;
		applyTime 		= AS_ModifierApplyTime.TURN;
		modifyValue = _damage;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
	    // Fixed damage times poisonDamageFactor; addPower is ignored.
	    float baseDamage = battleChar.poisonDamageFactor*modifyValue;
	    battleChar.AddAccumulatedPoison((int)baseDamage);//累積中毒血量
		battleChar.AbnormalSubHP( (int)(baseDamage), AS_Modifier.POISON, 1.0f );
	}
}
