/*
 * Wraps a terrain state definition, looked up by ID, as a support instance that applies its
 * modifiers to characters. The constructor fetches the definition, copies maxTurn and builds a
 * buffStateType mask from the stateType of every listed modifier. The ApplyAlways, ApplyOnce,
 * ApplyTurn and ApplySection methods each check the definition's conditions, then run one of four
 * modifier lists on the target. The target is passed as both source and target. IsSectionExpired
 * reports whether any listed modifier expires by section. AS_TerrainSkillInstance is a skill
 * instance that only adds a stored addPower.
 */
using System;

[Serializable]
public class AS_TerrainStateInstance : AS_SupportInstance {
	//=================================================================
	//屬性
	//=================================================================
	public AS_TerrainStateDefine	terrainStateDefine;
	
	//=================================================================
	//方法
	//=================================================================
	public AS_TerrainStateInstance( int terrainStateID ) {
		supportType = AS_SupportInstanceType.AS_TERRAIN_STATE_INSTANCE;
		ID = terrainStateID;
		
		// A non-positive ID is only logged, and the table lookup still goes ahead.
		if( terrainStateID <= 0 ){
			AS_Log.Error( "ERROR: new AS_TerrainStateInstance:  terrainStateID: "+terrainStateID );
		}
		
		terrainStateDefine = AS_TerrainStateTable.Instance.Find( terrainStateID );
		
		// The duration comes from the definition, not from the caller.
		maxTurn = terrainStateDefine.maxTurn;
		
		// The mask is built once, in the constructor, from the definition as it was found.
		UpdateBuffState();
	}
	
	//更新狀態
	protected void UpdateBuffState(){
		
		AS_Modifier modifier;
		
		// Bits are only ORed in, never removed, so the mask is the union of all four lists'
		// stateType values.
		foreach (AS_Modifier modifierTemp in terrainStateDefine.alwaysModifierList) {
			modifier = modifierTemp;
			this.buffStateType |= modifier.stateType;
		}
		foreach (AS_Modifier modifierTemp in terrainStateDefine.turnModifierList) {
			modifier = modifierTemp;
			this.buffStateType |= modifier.stateType;
		}
		foreach (AS_Modifier modifierTemp in terrainStateDefine.sectionModifierList) {
			modifier = modifierTemp;
			this.buffStateType |= modifier.stateType;
		}
		foreach (AS_Modifier modifierTemp in terrainStateDefine.onceModifierList) {
			modifier = modifierTemp;
			this.buffStateType |= modifier.stateType;
		}
	}
	
		
	//取得類型
	public override AS_SkillType GetSkillType(){
		return terrainStateDefine.skillType;
	}
	
	public override AS_SkillApplyType GetApplyType(){
		return terrainStateDefine.applyType;
	}
	
	public override bool ConditionValid( AS_BattleCharacterBaseClass targetChar ){
		// Both checks must pass. The OR-condition check runs first, and a false result ends the
		// check without evaluating the target condition.
		if( terrainStateDefine.CheckTargetOrCondition( targetChar ) == false ){
		    return false;
		}
		return terrainStateDefine.CheckTargetCondition( targetChar );
	}
	
	public override bool FirstCheckValid( AS_BattleCharacterBaseClass targetChar ){
	    if( terrainStateDefine.CheckFirstCheckOrCondition( targetChar ) == false ){
		    return false;
		}
		
		return terrainStateDefine.CheckFirstCheckCondition( targetChar );
	}
	
	public override bool ApplyAlways( AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder ){
		bool		haveApply = false;
		
		if( !ConditionValid( targetChar ) ){
			return false;
		}
		// Each matching modifier runs with targetChar as both source and target. A poison or bleed
		// modifier in this list would therefore use the target's own Atk.
		foreach (AS_Modifier modifier in terrainStateDefine.alwaysModifierList) {
			// Only modifiers whose processOrder equals the requested pass run. The result is true
			// only if at least one matched.
			if( (modifier ).processOrder == processOrder ){
				haveApply = true;
				(modifier).Apply( targetChar, targetChar, addPower );
			}
		}
		return haveApply;
	}
	
	public override bool ApplyOnce( AS_BattleCharacterBaseClass targetChar ){
		
		bool		haveApply = false;
		
		if( !ConditionValid( targetChar ) ){
			return false;
		}
		// No filtering here: with the condition met, every once-modifier runs and any non-empty
		// list returns true.
		foreach (AS_Modifier modifier in terrainStateDefine.onceModifierList) {
			haveApply = true;
			(modifier).Apply( targetChar, targetChar, addPower );
		}
		return haveApply;
	}
	
	public override bool ApplyTurn( AS_BattleCharacterBaseClass targetChar ){
		
		bool		haveApply = false;
		
		if( !ConditionValid( targetChar ) ){
			return false;
		}
		// Same as ApplyOnce, but for the per-turn list; targetChar is again both source and
		// target.
		foreach (AS_Modifier modifier in terrainStateDefine.turnModifierList) {
			haveApply = true;
			(modifier).Apply( targetChar, targetChar, addPower );
		}
		return haveApply;
	}
	
	public override bool ApplySection( AS_BattleCharacterBaseClass targetChar ){
		bool		haveApply = false;
		
		if( !ConditionValid( targetChar ) ){
			return false;
		}
		// Runs the whole section list; the result is false only for an empty list or a failed
		// condition.
		foreach (AS_Modifier modifier in terrainStateDefine.sectionModifierList) {
			haveApply = true;
			(modifier ).Apply( targetChar, targetChar, addPower );
		}
		return haveApply;
	}
	
	public override int GetSingleID(){
		// Both single-ID methods return 0 for terrain states.
		return 0 ;
	}
	
	public override int GetSingleIDMaxCount(){
		return 0;
	}
	
	public override bool IsSectionExpired(){
		
		// Scans all four lists and returns on the first modifier flagged isSectionExpired, such as
		// freeze, paralysis or sleep.
		foreach (AS_Modifier modifier in terrainStateDefine.alwaysModifierList) {
			if( modifier.isSectionExpired ){
				return true;
			}
		}
		foreach (AS_Modifier modifier in terrainStateDefine.turnModifierList) {
			if( modifier.isSectionExpired ){
				return true;
			}
		}
		foreach (AS_Modifier modifier in terrainStateDefine.sectionModifierList) {
			if( modifier.isSectionExpired ){
				return true;
			}
		}
		foreach (AS_Modifier modifier in terrainStateDefine.onceModifierList) {
			if( modifier.isSectionExpired ){
				return true;
			}
		}
		
		return false;
	}
}

[Serializable]
public class AS_TerrainSkillInstance : AS_SkillInstance
{
	/// <summary>
	/// addPower is the only thing added to the base skill instance; it is stored from the int
	/// argument after the base constructor runs.
	/// </summary>
	public	AS_TerrainSkillInstance( AS_BattleCharacterBaseClass _sourceChar, AS_SkillDefine _skillDefine, int _addPower ):
	base( _sourceChar, _skillDefine ){
		addPower = _addPower;
	}
}
