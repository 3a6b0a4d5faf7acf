/*
 * Gathers drop-rate and scaling modifiers, each changing one bonus field on the target character.
 * The Spark* and Hit* classes add modifyValue plus addPower to their own field, so repeated
 * application stacks linearly. RStoneEffect and AS_PoisonDamageFactorModifier instead multiply a
 * factor field by a multiplier derived from a percentage, so repeated application compounds. None
 * of them sets stateType or applyTime.
 */
using UnityEngine;

[System.Serializable]
public class SparkDropMoneyRateUp : AS_Modifier
{
	public SparkDropMoneyRateUp( float _val ) 
	:  base(  ){
		
		modifyValue = _val;
 	}
    public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		// A value of 10 with addPower 5 adds 15 to sparkMoneyDropUp. The soul and stone variants
		// below follow the same rule for their own fields.
		battleChar.sparkMoneyDropUp += modifyValue+addPower;
	}
}
[System.Serializable]
public class SparkDropSoulRateUp : AS_Modifier
{
	public SparkDropSoulRateUp( float _val ) 
	:  base(  ){
		
		modifyValue = _val;

    }
		public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.sparkSoulDropUp += modifyValue+addPower;

	}
}
[System.Serializable]
public class SparkDropSStoneRateUp : AS_Modifier
{
	public SparkDropSStoneRateUp( float _val ) 
	:  base(  ){
		
		modifyValue = _val;

	}
		public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.sparkSStoneDropUp += modifyValue+addPower;
}
}
[System.Serializable]
public class SparkDropRStoneRateUp : AS_Modifier
{
	public SparkDropRStoneRateUp( float _val ) 
	:  base(  ){
		
		modifyValue = _val;

	}
	    public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.sparkRStoneDropUp += modifyValue+addPower;
}
}

/// <summary>
/// The hit-drop classes use the same additive rule as the spark ones, on the hitMoneyDropUp,
/// hitSStoneDropUp and hitRStoneDropUp fields.
/// </summary>
[System.Serializable]
public class HitDropMoneyRateUp : AS_Modifier
{
	public HitDropMoneyRateUp( float _val ) 
	:  base(  ){
		
		modifyValue = _val;

	}
	    public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.hitMoneyDropUp += modifyValue+addPower;
		}
}
[System.Serializable]
public class HitDropSStoneRateUp : AS_Modifier
{
	public HitDropSStoneRateUp( float _val ) 
	:  base(  ){
		
		modifyValue = _val;

	}
	    public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.hitSStoneDropUp += modifyValue+addPower;
		}
}
[System.Serializable]
public class HitDropRStoneRateUp : AS_Modifier
{
	public HitDropRStoneRateUp( float _val ) 
	:  base(  ){
		
		modifyValue = _val;

	}
	    public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.hitRStoneDropUp += modifyValue+addPower;
		}
}

[System.Serializable]
public class RStoneEffect : AS_Modifier
{
	public float  factor = 1.0f;
	public RStoneEffect( float _val ) 
	:  base(  ){
		
		modifyValue = _val;
		// The percentage becomes a multiplier once, at construction: a value of 20 gives a factor
		// of 1.2, and -20 gives 0.8.
		factor = 1.0f + ( modifyValue*0.01f );
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
		// addPower is added as a percentage to the precomputed factor: 1.2 plus 10 gives 1.3. Two
		// applications give 1.3 × 1.3 = 1.69.
		float temp = factor + addPower*0.01f;
		battleChar.RStoneFactor = battleChar.RStoneFactor*temp;
	}
}

[System.Serializable]
public class AS_PoisonDamageFactorModifier : AS_Modifier
{
	public float  factor = 1.0f;
	public AS_PoisonDamageFactorModifier( float _val ) 
	:  base(  ){
		
		modifyValue = _val;
		factor = 1.0f + ( modifyValue*0.01f );
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		
		float temp = factor + addPower*0.01f;
		// poisonDamageFactor is the multiplier that the AS_Poison* modifiers apply to every poison
		// tick, so this scales their damage.
		battleChar.poisonDamageFactor = battleChar.poisonDamageFactor*temp;
	}
}
