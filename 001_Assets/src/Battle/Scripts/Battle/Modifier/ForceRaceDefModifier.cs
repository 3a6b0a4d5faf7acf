// =================================================
// 類型 : 	強制施加效果|0 傷害
// =================================================

public class AS_ForceDefZeroRaceModifier : AS_Modifier
{
	private int race;
	/// <summary>
	/// Stores a race value and passes it to ForceDefZeroRace on the target when applied. It sets no
	/// stateType or apply time.
	/// </summary>
	public AS_ForceDefZeroRaceModifier( int _race ) 
	:  base(  ){
		
		race = _race;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ForceDefZeroRace( race );
	}
}
// =================================================
// 類型 : 	強制施加效果|0.5 傷害
// =================================================

public class AS_ForceDefHalfRaceModifier : AS_Modifier
{
	private int race;
	/// <summary>
	/// Same shape as the zero variant, but it calls ForceDefHalfRace with the stored race.
	/// </summary>
	public AS_ForceDefHalfRaceModifier( int _race ) 
	:  base(  ){
		
		race = _race;
	}
	
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.ForceDefHalfRace( race );
	}
}
