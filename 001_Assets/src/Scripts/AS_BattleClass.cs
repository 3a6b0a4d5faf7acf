/*
 * Abstract base for a unit in battle: it holds the unit's side, slot, definition data, stats and
 * status bitmasks, and leaves the real behaviour (HP and SP changes, revival, barriers, effects,
 * status resistance) to subclasses. HP, SP and their maximums are stored XORed with
 * AS_Define.MASK_3 and unmasked by their properties, so every read and write has to go through the
 * properties. Ailments and buffs are AS_Modifier bit flags in buffState, which IsNoActionState and
 * AS_FreezeCondition both test with AND masks.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AS_BattleCharacterBaseClass : MonoBehaviour
{
public AS_BattleMainBaseClass 	battleMain;
public AS_UnitType type1;
public AS_Element element1;

public int race;
public int race2;

/// <summary>
/// Raw storage for the masked values, each holding the true number XORed with AS_Define.MASK_3, so
/// never read or write these directly. While a field is still zero, its getter returns MASK_3
/// itself rather than 0.
/// </summary>
private int _MaxHP;
private int _MaxSP;
private int _HP;
private int _SP;

	public int MaxHP
	{
		get
		{
			return _MaxHP ^ AS_Define.MASK_3;
		}
		set
		{
			_MaxHP = value ^ AS_Define.MASK_3;
		}
	}
	public int MaxSP
	{
		get
		{
			return _MaxSP ^ AS_Define.MASK_3;
		}
		set
		{
			_MaxSP = value ^ AS_Define.MASK_3;
		}
	}
	public int HP
	{
		// Same XOR masking as the maximums, applied on every get and set.
		get{return _HP ^ AS_Define.MASK_3;}
		set{ _HP = value ^ AS_Define.MASK_3;}
	}
	public int SP
	{
		get{return _SP ^ AS_Define.MASK_3;}
		set{_SP = value ^ AS_Define.MASK_3;}
	}
	/// <summary>
	/// True when any of the PARALYSIS, STUN or SLEEP bits is set in buffState. For example, a unit
	/// with only STUN set cannot act, while FREEZE alone does not count here.
	/// </summary>
	public bool IsNoActionState()
	{
		ulong cantActionState =  AS_Modifier.PARALYSIS | AS_Modifier.STUN | AS_Modifier.SLEEP;
		return (((buffState & cantActionState) != 0))? true : false;
	}

	public abstract void AddHP(int val);
	public abstract void RegenAddHP(int val);
	public abstract void SubHP(int val);
	public abstract void AddAccumulatedPoison(int val);
	public abstract void AbnormalSubHP(int val, ulong abnormalState, float textSize);
	public abstract void SetHPPercentage(float percentage);

	public abstract void AddSP(int val);
	public abstract void FillSP();

	public abstract void Revive(bool isFullHP);
	public abstract bool HaveOverkillDrop();
	public abstract bool HaveAbnormalState(ulong _state);
	public abstract void ClearAbnormalState(ulong stateRemoved);
	public abstract void ResistAbnormalState(ulong toResist);
    public abstract void ResistTerrainState(ulong toResist);
	public abstract bool IsUsingItem(int itemID);
	public abstract bool IsHavingSingleID(int singleID);
	public abstract int GetSingleIDCount(int singleID);
	public abstract void ClearSingleIDSkill(int singleID);
	public abstract bool IsResistSkill(AS_SupportInstance skill);
	public abstract bool IsResistTerrainState(AS_SupportInstance skill);
	public abstract bool IsLimitBuffState(AS_SupportInstance skill);
	public abstract void AddLimitBuffStateCount(AS_SupportInstance skill);

	public abstract void ResetWaitState();
	public abstract void ChangeNormalAction(int _actionID);
	public abstract void ChangeNormalSkill(int _skill);
	public abstract void ChangeMode(int _mode);
	public abstract void AddCommonBodyEffectID(int _mode);
	public abstract void SetBarrier(int _barrier);
	public abstract void ForceSetBarrier(int _barrier);
	public abstract void SetBarrierEffect(int _effect);
	public abstract void ForceDefZeroRace(int _race);
	public abstract void ForceDefHalfRace(int _race);
	
	public abstract void Shake(float amount, float time);
	public abstract void SetBodyEffectObject(int mode);
	public abstract void SetBarrierEffectObject(int mode);
	public abstract void RemoveCommonBodyEffectObject(int mode);
	public abstract void AddCommonBodyEffectObject(int mode);

	public abstract void SetExcessDamageProtect(float protectValue, float topValue);
	public abstract bool CanInputAction();

	/// <summary>
	/// May return null, so AS_AreaActionCondition checks for that before it reads actionArea.
	/// </summary>
	public abstract AS_ActionDefine GetCurAction();
	public abstract void EnterBattlefield();

/// <summary>
/// The defaults describe a player-side unit, while m_actionSide starts on the enemy side.
/// </summary>
public AS_Side selfSide = AS_Side.PLAYER_SIDE;
public AS_Side	oppSide = AS_Side.ENEMY_SIDE;
public AS_Side	m_actionSide = AS_Side.ENEMY_SIDE;
public int selfSlotID = 0;
public bool isLeader = false;
public bool isAssist = false;

// 한번 설정되면 바뀌지 않는 값.
public AS_CharacterDefine charDefine = null;
protected AS_EnemyDefine enemyDefine = null;
protected AS_EnemyConfig enemyConfig = null;
public int UID = 0;
public int charID = 0;
public int level = 0;

public int terrainSkillID = 0;
public int terrainSkillLevel = 0;
public int action2SkillID = 0;

// 능력치.
public AS_Attribute	baseAttr		= new AS_Attribute();
public AS_AbilityFactor	abilityFactor	= new AS_AbilityFactor();
public float	curActionTotalDamage	= 0;

public int		hpBeforeAction			= 0;

public int		motherCharID			= 0;

public int		aliveTurn				= 1;

public int		accumulatedPoison		= 0;
public float	totalUnprotectedDamage	= 0;
public float lastSuppressedDamage		= 0;

public int newHP						= 0;

#warning 몇개는 자주 쓰여서 아예 변수로 뺌
public int	Atk	= 0;
public int	Def	= 0;
public int	Hel	= 0;

/// <summary>
/// These multipliers start from the static defaults on AS_Attribute rather than from zero.
/// </summary>
public float	DamageFactor			= AS_Attribute.DamageFactor;
public float	AttackDamageFactor		= AS_Attribute.AttackDamageFactor;
public float	criticalRate			= AS_Attribute.criticalRate;
public float	damageReflection		= AS_Attribute.damageReflection;
public float	criticalPower			= AS_Attribute.criticalPower;
public float	chargePower				= AS_Attribute.chargePower;
public float	chargeDefenceFactor		= AS_Attribute.chargeDefenceFactor;
public float	poisonDamageFactor		= AS_Attribute.poisonDamageFactor;
public float	bleedDamageFactor		= AS_Attribute.bleedDamageFactor;
public float	reflectDamageFactor		= AS_Attribute.reflectDamageFactor;
public float	sparkMoneyDropUp		= 0;
public float	sparkSoulDropUp			= 0;
public float	sparkSStoneDropUp		= 0;
public float	sparkRStoneDropUp		= 0;
public float	hitMoneyDropUp			= 0;
public float	hitSStoneDropUp			= 0;
public float	hitRStoneDropUp			= 0;
public float	RStoneFactor			= 1.0f;


/// <summary>
/// buffState holds AS_Modifier flags as bits and is read by masking in IsNoActionState and
/// AS_FreezeCondition.
/// </summary>
public ulong 		buffState			= 0;
public ulong 		resistState			= 0;
public ulong		resistTerrainState	= 0;
public ulong		limitBuffState		= 0;
public int			limitBuffStateMaxCount = 0;
public int			limitBuffStateCurCount = 0;

public int			normalAction		= 1;
public int			normalSkill			= 0;
public int			mode				= 0;

public List<int>	commonEffectIDList	= new List<int>();
public List<int>	previousEffectIDList	= new List<int>();
public int			barrier				= 0;
public int			barrierEffect		= 1;

public bool					isCharge		= false;

public List<AS_AttributeOverride> attackRaceDefOverrideList = new List<AS_AttributeOverride>();

/// <summary>
/// Every unit begins in CHAR_WAIT.
/// </summary>
public AS_CharacterState state		= AS_CharacterState.CHAR_WAIT;
}
