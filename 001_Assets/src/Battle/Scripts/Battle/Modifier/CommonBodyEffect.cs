// =================================================
// 類型 : 	增加通用身體效果
// =================================================



public class AS_CommonBodyEffect : AS_Modifier
{
	private int mode;
	public AS_CommonBodyEffect( int _mode ) 
	:  base(  ){
		mode = _mode;
	}
	
	/// <summary>
	/// Forwards the stored value to AddCommonBodyEffectID on the target. It sets no stateType or
	/// applyTime, and addPower is ignored.
	/// </summary>
	public override void Apply( AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower )
	{
		battleChar.AddCommonBodyEffectID ( mode );
	}
}
