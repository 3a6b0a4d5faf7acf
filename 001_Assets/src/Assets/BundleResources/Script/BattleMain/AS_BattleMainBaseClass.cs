/*
 * Base for a battle scene controller that characters on both sides call into. It declares, as
 * abstract or empty virtual members, the effect, drop, sound, HUD and modifier calls that a
 * concrete battle subclass must supply, and it holds the shared state those calls use. Its own
 * logic is small: a counted overlay switch, two editor-only debug loops over the character grid,
 * and getters that hand out the skill instance collections. Nothing in this class fills the
 * character grid or the skill collections; they are only read here.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Being a MonoBehaviour, a concrete subclass lives as a component on a scene object. Virtual
/// members here have empty bodies or return null, zero or -1 until a subclass overrides them.
/// </summary>
public abstract class AS_BattleMainBaseClass : MonoBehaviour
{
	public bool IsEditing = false;

	//共同的方法、属性，要span雙方角色都會用到，就往上提放在這個 base class
	public float chainSuperFactor = 1.0f;
	public bool isAuto = false;
	//最近體驗的人物ID數,如果是Support人物則用minusCharIDByFrd
	//現在改成連鎖技!!!
	public List<int> chainSkillCharIDList = new List<int>();
	
	/// <summary>
	/// Overlay state is a reference count rather than a plain flag. isOverlay stays true while any
	/// caller that ran StartOverlay has not yet run EndOverlay. overlayTime goes back to zero when
	/// StartOverlay turns the overlay on and whenever EndOverlay leaves the count at or below zero.
	/// </summary>
	protected bool isOverlay = false;
	protected float overlayTime = 0f;
	protected float overlayAlpha = 0f;
	protected int overlayCount = 0; //開啟hit,overlay的地方數目
	
	public AS_Side curSide = AS_Side.PLAYER_SIDE;
	/// <summary>
	/// Two slots, read through GetLeaderSkillInstance; no code in this class assigns them, so they
	/// stay null until a subclass does.
	/// </summary>
	protected AS_SupportInstance[] leaderSkillInstanceArray = new AS_SupportInstance[2];
	protected List<AS_SupportInstance> terrainSkillInstanceList = new List<AS_SupportInstance>();

	protected AS_PlayerSkillInstance playerTitleSkillInstance = null;
	protected List<AS_SupportInstance> playerSuperSkillInstanceList = new List<AS_SupportInstance>();
	protected List<AS_SupportInstance> enemySuperSkillInstanceList = new List<AS_SupportInstance>();

	public static string SP_FULL_EFFECT = "EffectParticle_Power";
	public static string HEALING_EFFECT = "EffectParticle_Healing01";
	public static string SP_ADD_EFFECT = "EffectParticle_AddSP02";
	public static string KILLER_EFFECT = "EffectParticle_AddSP03";
	
	public Dictionary<string,GameObject>	effectPrefabMap = new Dictionary<string,GameObject>();
	public Dictionary<string,GameObject>	particlePrefabMap = new Dictionary<string,GameObject>();
	public Dictionary<string,GameObject>	enemyEffectPrefabMap = new Dictionary<string,GameObject>();
	public Dictionary<string,GameObject>	enemyParticlePrefabMap = new Dictionary<string,GameObject>();
	
	public Dictionary<string, int> toPreloadEffectCount = new Dictionary<string, int>();
	public Dictionary<string, int> toPreloadParticleCount = new Dictionary<string, int>();

	/// <summary>
	/// Character grid indexed as [side row, slot]. The debug helpers below heal row 0 and damage
	/// row 1, and they skip empty (null) cells.
	/// </summary>
	protected GameObject[,] charObject = new GameObject[2, AS_BattleDefine.MAX_BATTLE_SLOT];

	public abstract void SaveSnapshot(bool isDecode);

	public abstract bool LoadSnapshot();

	public virtual void StartBattle()
	{
		
	}

	/// <summary>
	/// These base lookups return null or Vector3.zero, so a caller on a subclass that does not
	/// override them gets empty results rather than an error.
	/// </summary>
	public virtual GameObject GetCharObject(int side, int slot)
	{
		return null;
	}

	public virtual Vector3 GetCharBasePos(int side, int slot)
	{
		return Vector3.zero;
	}
	
	public virtual GameObject EditorReplaceChar(int side, int slot, int charID)
	{
		return null;
	}

	public virtual GameObject LoadEffectPrefab(string effectName, Dictionary<string,GameObject> map)
	{
		return null;
	}
	
	public virtual GameObject LoadParticlePrefab(string effectName, Dictionary<string,GameObject> map)
	{
		return null;
	}

	public abstract void RemoveChar(int side, int slot);

	public abstract void DoAttack(GameObject fromObject, AS_ActionDefine action, int _skillID, int _terrainStateID, AS_EnemySpawn enemySpawn, GameObject targetObject);

	// drop type functions
	public abstract void AddDropEgg(int eggID, int eggLevel, int eggSync, Vector3 pos, bool isOverkill);
	public abstract void AddDropItem(int itemID, int itemCount, Vector3 pos, bool isOverkill);
	public abstract void AddDropPoint(int point, Vector3 pos, bool isOverkill);
	public abstract void AddDropExGachaTicket(int exGachaTicketID, Vector3 pos, bool isOverkill);
	
	// Overkill & DeadDrop
	public abstract void AddOverkillSuccess(int overkillID);
	public abstract void AddDeadDropSuccess(int deadDropID);
	
	public abstract GameObject SpawnEffect(AS_Side side, string fileName, int effectID, bool isLoop);
	
	public abstract GameObject SpawnParticle(string fileName, bool isLoop);
	
	public abstract GameObject SpawnBodyEffect(AS_Side side, string fileName, int effectID);
	
	public abstract GameObject SpawnBodyParticle(string fileName);

	public abstract void StartParticle(GameObject newObject, bool isLoop);

	public abstract void StartParticle(GameObject newObject, bool isLoop, bool isScaleUpStart);

	public abstract GameObject SpawnHitText(AS_HitTextType _type, float x, float y, float z, bool isRandomPos);
	
	public abstract GameObject SpawnHitNum(int number, float x, float y, float z, bool isCritical);
	
	public abstract GameObject SpawnReflectHitNum(int number, float x, float y, float z);
	
	public abstract GameObject SpawnHealNum(int number, float x, float y, float z);

	public abstract GameObject SpawnPoisonNum(int number, float x, float y, float z, float size);

	public abstract GameObject SpawnBleedNum(int number, float x, float y, float z, float size);
	
	public abstract void PlayOverkillEffect();
	
	public abstract void SpawnDrop(int dropType, int dropValue, int dropCount, Vector3 pos);

	public abstract void SpawnOverkillDrop(int dropType, int dropValue, int dropCount, Vector3 pos);
	
	public abstract void PlaySound(string resName);

	public abstract void PlayVoice(int CharID, AS_VoiceType type);
	
	public abstract Object LoadSound(string resName);

	public virtual void EnablePlayerButton(int iSlot, bool isEnable)
	{

	}
	
	public virtual void EnablePlayerButtonSkill(int iSlot, bool isEnable)
	{
		
	}
	
	public virtual void EnablePlayerButtonMove(int iSlot, bool isEnable)
	{
		
	}

	public virtual void EnablePlayerButtonPressure(int iSlot, bool isEnable)
	{

	}

	public virtual void ShakeButton(int iSlot)
	{
		
	}

	public abstract void SetButtonSPFull(int iSlot);
	
	public virtual void SetTargetHPBar(AS_BattleCharacterClass battleChar, int targetSlot, 
	                                   int lastHP, int HP, int maxHP, int barrier, AS_Element element,
										int lastOverkill, int curOverkill, int maxOverkill)
	{
		
	}

	public virtual void SetAllyHP(int slot, int HP, int MaxHP, int barrier)
	{
		
	}

	public virtual void SetAllySP(int slot, int SP, int MaxSP)
	{
		
	}

	public abstract void ApplyGlobalSkillAlwaysModifier(AS_BattleCharacterClass battleChar, AS_ModifierProcessOrder processOrder);

	public abstract void ApplyGlobalSkillTurnModifier(AS_BattleCharacterClass battleChar);

	public abstract void ApplyGlobalSkillSectionModifier(AS_BattleCharacterClass battleChar);

	public abstract void ApplyTerrainStateAlwaysModifier(AS_BattleCharacterClass battleChar, AS_ModifierProcessOrder processOrder);
	
	public abstract void ApplyTerrainStateTurnModifier(AS_BattleCharacterClass battleChar);
	
	public abstract void ApplyTerrainStateSectionModifier(AS_BattleCharacterClass battleChar);
	
	public abstract void ApplyTerrainStateBuffState(AS_BattleCharacterClass battleChar);

	public abstract void UpdateBuffIcon(AS_BattleCharacterClass battleChar);

	public virtual void AddSuperSkillInstance(AS_Side side, AS_SupportInstance skillInstance)
	{
		
	}
	
	public abstract void StopBodyEffectObject(GameObject effectObject);
	
	public abstract void StopEffectObject(GameObject effectObject);

	/// <summary>
	/// Only the step from zero to one turns the overlay on; for example, two StartOverlay calls
	/// followed by one EndOverlay leave the count at 1 and isOverlay true.
	/// </summary>
	public void StartOverlay()
	{
		overlayCount++;
		if(overlayCount == 1)
		{
			isOverlay = true;
			overlayTime = 0.0f;
		}
	}
	
	/// <summary>
	/// The &lt;= test turns the overlay off whenever the count ends at zero or below, not only when
	/// it lands exactly on zero.
	/// </summary>
	public void EndOverlay()
	{
		overlayCount--;
		if(overlayCount <= 0)
		{
			isOverlay = false;
			overlayTime = 0.0f;
		}
	}

	public abstract void BuildMemberElementList();

	public abstract bool HaveMemberElement(AS_Element element);
	
	public abstract void BuildMemberRaceList();

	public abstract int GetMemberRaceCount();
	
	public abstract void LaunchTerrainState(AS_Side side, int terrainStateID);

	public abstract void RemoveAllSkill(AS_Side side);

	public abstract void RemoveTerrain(AS_Side side, int slot);

	public abstract void RemoveAllTerrain(AS_Side side);

	public abstract void RemoveAllNegativeTerrain(AS_Side side);
	
	public abstract void SpawnChar(AS_Side _side, int motherCharID, AS_EnemySpawn spawnChar);
	
	public abstract void CheckMotherKillSpawn(AS_Side _side, int motherCharID);

	public abstract void EditorRestartBGM();

	public virtual void EnableAuto()
	{
		
	}

	public virtual void OnCharDisable(AS_BattleCharacterClass battleChar)
	{
		
	}

	public virtual void OnCharEnable(AS_BattleCharacterClass battleChar)
	{
		
	}

	public virtual void ShakeCamera(int shakeID)
	{
		
	}

	public virtual void DebugSetSPFull()
	{
		
	}
	
	public virtual void DebugSetSPFull(int targetMap)
	{
		
	}

	/// <summary>
	/// Passes 511, whose low nine bits are all set, so every slot index from 0 to 8 is selected.
	/// </summary>
	public void DebugSetHPFull()
	{
		DebugSetHPFull(511);
	}
	
	/// <summary>
	/// Does nothing unless running in the Unity editor on Windows or macOS.
	/// </summary>
	public void DebugSetHPFull(int targetMap)
	{
		if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			AS_GlobalData.Instance.UpdateDC1();
			for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
			{
				// Bit i of targetMap selects slot i: the low bit is read here and the map is
				// shifted right for the next slot. With targetMap 5 (binary 101), slots 0 and 2
				// get AddHP(9999) and slot 1 is left alone.
				bool isUse = ((targetMap & 1) > 0);
				targetMap = targetMap >> 1;
				if(charObject[0, i] != null)
				{
					if(isUse)
						charObject[0, i].GetComponent<AS_BattleCharacterClass>().AddHP(9999);
				}
			}
		}
	}
	
	public virtual void DebugSetPlayerDying(int targetMap)
	{
		
	}
	
	public virtual void DebugSetPlayerDying()
	{
		
	}
	
	public virtual void DebugSetPlayerHPPercentage(float percentage, int targetMap)
	{
		
	}
	
	public virtual void DebugSetEnemyDying()
	{
		
	}
	
	public virtual void DebugSetEnemyDying(int targetMap)
	{
		
	}
	
	public virtual void DebugSetEnemyHPPercentage(float percentage)
	{
		
	}
	
	public virtual void DebugSetEnemyHPPercentage(float percentage, int targetMap)
	{
		
	}
	
	public virtual void DebugSetPlayerCharge()
	{
		
	}
	
	public virtual void DebugSetPlayerCharge(int targetMap)
	{
		
	}
	
	public void DebugSetEnemyDead()
	{
		// Uses the same 511 mask as DebugSetHPFull.
		DebugSetEnemyDead(511);
	}
	
	/// <summary>
	/// Editor-only like DebugSetHPFull, but it walks row 1 and makes each selected character call
	/// Damage on itself with a fixed very large amount at its originalPos.
	/// </summary>
	public void DebugSetEnemyDead(int targetMap)
	{
		if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			AS_GlobalData.Instance.UpdateDC2();
			for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
			{
				bool isUse = ((targetMap & 1) > 0);
				targetMap = targetMap >> 1;
				if(charObject[1, i] != null)
				{
					AS_BattleCharacterClass enemy = charObject[1, i].GetComponent<AS_BattleCharacterClass>();
					if(isUse)
					{
						enemy.Damage(enemy, 9.999999e+06f, false, false, false, enemy.originalPos);
					}
				}
			}
		}
	}
	
	public virtual void EditorClearEffect()
	{
		
	}
	
	/// <summary>
	/// Returns -1 unless a subclass overrides it.
	/// </summary>
	public virtual int GetTargetSelected()
	{
		return -1;
	}
	
	public virtual void ClearTargetSelected()
	{
		
	}
	
	public virtual void DebugLog()
	{

	}
	
	/// <summary>
	/// Only indexes 0 and 1 are valid for the two-element array; any other index throws
	/// IndexOutOfRangeException, and an unset slot returns null.
	/// </summary>
	public AS_SupportInstance GetLeaderSkillInstance(int index)
	{
		return leaderSkillInstanceArray[index];
	}

	/// <summary>
	/// Returns the live list rather than a copy, so a caller that adds or removes entries changes
	/// the state this object keeps; the two super skill getters below behave the same way.
	/// </summary>
	public List<AS_SupportInstance> GetTerrainSkillInstanceList()
	{
		return terrainSkillInstanceList;
	}

	public List<AS_SupportInstance> GetPlayerSuperSkillInstanceList()
	{
		return playerSuperSkillInstanceList;
	}

	public List<AS_SupportInstance> GetEnemySuperSkillInstanceList()
	{
		return enemySuperSkillInstanceList;
	}

	/// <summary>
	/// True only when curSide, which starts as AS_Side.PLAYER_SIDE, equals checkSide.
	/// </summary>
	public bool CheckSide(AS_Side checkSide)
	{
		return (curSide == checkSide);
	}
}
