/*
 * Drives one fighter in battle: its attack sequence, the damage it takes and deals, its death fade
 * and drops, and the rebuilding of its attributes from buffs, terrain and abilities. An attack
 * runs Attack, then InternalAttack picks a move (run tween, fade-and-teleport, or none), then
 * Action starts the CoStartAction coroutine. That coroutine fills the per-slot damage table once,
 * steps through the action's hit entries on a 30-frames-per-second clock, calling Damage on
 * targets directly or when a projectile tween ends, then applies skill effects and calls Back,
 * which returns the fighter home and sets its state. FinalizeAttribute rebuilds stats from
 * baseAttr in a fixed modifier order and syncs HP bars, buttons and body effects; most HP and
 * skill changes end by calling it through OnHPEvent. Enemy sides also pick actions here by
 * weighted random choice with cooldowns.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class AS_BattleCharacterClass : AS_BattleCharacterBaseClass
{
	/// <summary>
	/// Window for a "spark": Damage compares the current real time with lastDamageTime plus this
	/// value, so two hits landing within 0.05 seconds show the FUSION text and use the spark drop
	/// table instead of the hit drop table.
	/// </summary>
	public const float SPARK_TIME = 0.05f;
	public const float ANI_MAX_FRAME = 150.0f;
	/// <summary>
	/// A dead enemy that is also the selected target waits this many seconds in Update before its
	/// shrink starts, then the selection is cleared.
	/// </summary>
	public const float TARGET_DISAPPEAR_WAIT = 0.8f;
	/// <summary>
	/// Death fade in Update: xScale falls by deltaTime / DIED_TIME, so it goes from 1 to 0 in 0.5
	/// seconds, while yScale and the local height both rise by DIED_MOVE_Y_SPEED per second; over
	/// the 0.5 seconds yScale ends near 3 and the body rises about 2 units.
	/// </summary>
	public const float DIED_MOVE_Y_SPEED = 4.0f;
	public const float DIED_SCALE_ADD_Y_SPEED = 4.0f;
	public const float DIED_TIME = 0.5f;
	
	/// <summary>
	/// Alias ID from ResolveBattleCharAlias in Init; it picks the body effect table for this
	/// fighter's own hit and mode effects, while barrier and common effects use table 0.
	/// </summary>
	private int battleCharID = 0;
	
	/// <summary>
	/// Upper bound for incoming float damage; Damage and ReflectDamage clamp to it before
	/// System.Convert.ToInt32, which throws OverflowException for values beyond the int range.
	/// </summary>
	private static double MAX_DAMAGE;
	
	public GameObject shadowObject = null;
	public GameObject bodyEffectObject = null;
	public GameObject barrierEffectObject = null;
	/// <summary>
	/// One spawned effect object per common effect mode; AddCommonBodyEffectObject refuses a key
	/// that is already present, and RemoveCommonBodyEffectObject stops the object before dropping
	/// the key.
	/// </summary>
	public Dictionary<int, GameObject> commonEffectObjectMap = new Dictionary<int, GameObject>();
	
	/// <summary>
	/// Indexed by casting AS_AniID values (RUN, STAND, ATTACK, GET_HIT), so the order of names has
	/// to line up with those values.
	/// </summary>
	string[] aniName = {"Stand","Attack1", "Run", "GetHit", "Win"};
	
	/// <summary>
	/// Home position: shake offsets around it, Back and FlashOutBackComplete return to it, Revive
	/// resets to it, and UpdateOriginalPos copies the current transform into it; attackers also
	/// read it from their target to pick where to stop.
	/// </summary>
	public Vector3 originalPos = Vector3.zero;
	/// <summary>
	/// Real time of the last damage taken, compared in Damage for the spark window and refreshed at
	/// the end of both Damage and ReflectDamage.
	/// </summary>
	private float lastDamageTime = 0.0f;
	
	private AS_ActionDefine curAction = null;
	
	/// <summary>
	/// While true, Update does nothing, InternalAttack skips the CHAR_WAIT check, Damage and
	/// ReflectDamage leave HP and barrier alone, and FinalizeAttribute returns at once.
	/// </summary>
	public bool isEditing = true;
	/// <summary>
	/// CoStartAction only advances its frame clock while this is false; Pause and Resume set it
	/// together with the animation speeds.
	/// </summary>
	public bool isPause = false;
	
	private int curSkillID = 0;
	private GameObject targetObject;
	private AS_BattleCharacterClass targetClass;
	/// <summary>
	/// Slot of the current single target, taken from the target in InternalAttack and set to -1
	/// once the action finishes.
	/// </summary>
	private int targetSlotID;
	private int curTerrainStateID = 0;
	private int curMoney = 0;
	private AS_EnemySpawn enemySpawn = null;
	
	/// <summary>
	/// Destination of the run or teleport, set in InternalAttack and EnterBattlefield and read when
	/// a flash fade-out completes.
	/// </summary>
	private Vector3 moveTargetPos;
		
	// animation
	private float curTime = 0.0f;
	/// <summary>
	/// Frame clock of CoStartAction: curTime collects deltaTime, curFrame is that time times 30,
	/// and curHit is the index of the next hit entry to fire.
	/// </summary>
	private int curFrame = 0;
	private int curHit = 0;
	
	/// <summary>
	/// Per-clip speeds recorded in Start in the animation's enumeration order; Resume writes them
	/// back by the same index, so the clip set has to stay the same between Start and Resume.
	/// </summary>
	private float[] originalSpeed;
	
	/// <summary>
	/// Per-action records indexed by each action's uid; SetEnemyDefine sizes the array to
	/// actionArray.Count, so every uid must be below that count.
	/// </summary>
	public AS_ActionRecord[] actionRecordArray = null;
	public int actionRecordSize = 0;
	
	/// <summary>
	/// turnActionCount counts actions and charges this turn and is compared with turnActionMax in
	/// BackComplete and Charge; nextMove holds a chained action label that EnemyChooseAction serves
	/// before any random pick.
	/// </summary>
	public int turnActionCount = 0;
	public int turnActionMax = 1;
	public int nextMove = 0;
	
	/// <summary>
	/// Per-slot damage plan for the current action, filled by CalculateAllTargetTotalDamage before
	/// the first hit and read slot by slot in ProcActionHitByTargetSlot.
	/// </summary>
	private ActionDamageInfo[] curActionDamageInfo = new ActionDamageInfo[ AS_BattleDefine.MAX_BATTLE_SLOT ];	
	
	/// <summary>
	/// Built fresh by CheckActionSkill at the start of each action: the main skill, its pre and
	/// post functions applied around the hits, and a hit function whose damage override is checked
	/// per target.
	/// </summary>
	private AS_SkillInstance curSkillInstance = null;
	private AS_SkillInstance preFunctionInstance = null;
	private AS_SkillInstance postFunctionInstance = null;
	private AS_SkillInstance hitFunctionInstance = null;
	
	public float scale = 1.0f;
	
	public float xScale = 1.0f;
	public float yScale = 1.0f;
	
	/// <summary>
	/// Shake state written by Shake and consumed in Update; shakeTime counts down and the radius
	/// shakeAmount shrinks by shakeDecay per second.
	/// </summary>
	private bool isShaking = false;
    private float shakeAmount = 1.0f;
	private float shakeDecay = 0.002f;
	private float shakeTime = 1;
	
	public bool isAttributeDirty = false;

	public AS_Modifier terrainModifier = null;
	public AS_SkillInstance selfTerrainSkill = null;
	public List<AS_SupportInstance> superSkillInstanceList = new List<AS_SupportInstance>();

	public List<AS_AbilityDefine> abilityList = new List<AS_AbilityDefine>();
	public List<int> weaponabilityList = new List<int>();		
    public bool haveSyncRateAbility = false;

	/// <summary>
	/// curOverkill gathers the HP pushed below zero (HP reaching -30 adds 30); isOverkill is set
	/// the first time it reaches the enemy's overKill threshold, so that reward fires once, and
	/// HaveOverkillDrop reads it.
	/// </summary>
	public int curOverkill;
	private bool isOverkill = false;
	
	/// <summary>
	/// Number of attackers currently acting on this fighter; InternalAttack raises it on the target
	/// and CoStartAction lowers it at the end, and Update does not start the death fade while it is
	/// above zero.
	/// </summary>
	public int refCount = 0;
	
	/// <summary>
	/// Seconds spent waiting in the TARGET_DISAPPEAR_WAIT delay; Revive sets it back to zero.
	/// </summary>
	public float disappearTimePassed = 0f;
	
	public GameObject buffIconObject = null;
	
	/// <summary>
	/// Static constructor runs once per type, so MAX_DAMAGE is int.MaxValue converted to double
	/// before any instance can call Damage.
	/// </summary>
	static AS_BattleCharacterClass() {
		MAX_DAMAGE = System.Convert.ToDouble(int.MaxValue);
	}
	
	/// <summary>
	/// Destroying the object runs Clear so pooled effect objects are handed back through
	/// battleMain.
	/// </summary>
	void OnDestroy() {
		Clear();
	}
	
	/// <summary>
	/// Returns the fighter to an empty state; effect objects are stopped through battleMain first,
	/// so battleMain must still be set when any effect object is non-null.
	/// </summary>
	public void Clear() {
		charDefine = null;
		battleCharID = 0;
		enemyDefine = null;
		enemyConfig = null;
		
		if (bodyEffectObject != null) {
			battleMain.StopBodyEffectObject(bodyEffectObject);
			bodyEffectObject = null;
		}
		
		if (barrierEffectObject != null) {
			battleMain.StopBodyEffectObject(barrierEffectObject);
			barrierEffectObject = null;
		}
		
		// The map is walked to stop each object before it is emptied.
		foreach(KeyValuePair<int, GameObject> kvp in commonEffectObjectMap) {
			battleMain.StopBodyEffectObject(kvp.Value);
		}
		
		commonEffectObjectMap.Clear();
		commonEffectIDList.Clear();
		previousEffectIDList.Clear();

		// battleMain is dropped only after every effect stop above has used it.
		battleMain = null;
		shadowObject = null;
		aliveTurn = 1;
		accumulatedPoison = 0;
		
		curAction = null;
		curSkillID = 0;
		curTerrainStateID = 0;
		enemySpawn = null;
		
		actionRecordArray = null;
		actionRecordSize = 0;
		
		turnActionCount = 0;
		turnActionMax = 1;
		nextMove = 0;
		
		curSkillInstance = null;
		preFunctionInstance = null;
		postFunctionInstance = null;
		hitFunctionInstance = null;
		
		targetObject = null;
		targetClass = null;
		
		terrainModifier = null;
		selfTerrainSkill = null;
		// Unlike the other collections, this list is set to null rather than emptied.
		superSkillInstanceList = null;
		
		weaponabilityList.Clear();
		haveSyncRateAbility = false;
	}
	
	// Use this for initialization
	void Awake() {
		xScale = 1.0f;
		state = AS_CharacterState.CHAR_WAIT;
	}
	
	/// <summary>
	/// Records each animation clip's speed for Resume, stamps lastDamageTime so the first hit
	/// cannot count as a spark, and adds an AudioSource to the object.
	/// </summary>
	void Start() {
		
		lastDamageTime = Time.realtimeSinceStartup;
		
		Animation animation = GetComponent<Animation>();
		originalSpeed = new float[ animation.GetClipCount() ];
		int i = 0;
        System.Collections.IEnumerator it = animation.GetEnumerator();
        while (it.MoveNext()) {
            AnimationState anim_state = (AnimationState)it.Current;
			originalSpeed[i] = anim_state.speed;
			++i;
		}
		
		gameObject.AddComponent<AudioSource>();
	}

	/// <summary>
	/// Binds the fighter to its definition, battle controller and position; the opposite side is
	/// also the default action side, and UpdateScale applies the mirror for enemies at once.
	/// </summary>
	public void Init(AS_CharacterDefine _charDefine, AS_BattleMainBaseClass _battleMain, int _side, int _slot) {
		charDefine = _charDefine;
		battleCharID = AS_CharacterTable.Instance.ResolveBattleCharAlias(_charDefine);
		battleMain = _battleMain;
		
		charID = charDefine.ID;
		
		selfSide = (AS_Side)_side;
		selfSlotID = _slot;
		
		oppSide = AS_Define.GetOppositeSide(selfSide);
		m_actionSide = oppSide;
		
		UpdateScale();
	}
	
	/// <summary>
	/// With no config given, one is built from the define's ID and level; the action records are
	/// sized to the define's action list and each entry is Reset, and remain null when the define
	/// has no actions.
	/// </summary>
	public void SetEnemyDefine(AS_EnemyDefine _enemyDefine, AS_EnemyConfig _enemyConfig) {
		enemyDefine = _enemyDefine;
		
		if (_enemyConfig != null) {
			enemyConfig = _enemyConfig;
		} else {
			enemyConfig = new AS_EnemyConfig();
			enemyConfig.ID = enemyDefine.ID;
			enemyConfig.level = enemyDefine.level;
		}
		
		motherCharID = enemyConfig.motherCharID;
		
		actionRecordArray = null;
		actionRecordSize = 0;
		
		if (enemyDefine.actionArray != null) {
			actionRecordSize = enemyDefine.actionArray.Count;
			actionRecordArray = new AS_ActionRecord[actionRecordSize];
			
			for(int i = 0; i < actionRecordSize; ++i)
				actionRecordArray[i].Reset();
		}
		
	}
	
	/// <summary>
	/// Each frame runs the death fade for a fallen, unreferenced and still visible fighter, then
	/// the hit shake.
	/// </summary>
	void Update() {
		if (isEditing) return;
		
		// Dead, no attacker still holding it, and not yet fully shrunk; the refCount test keeps a
		// target on screen until every attack on it has ended.
		if (HP <= 0 && refCount <= 0 && xScale > 0.0f) {
			
			// to delay target disappear
			if (selfSide == AS_Side.ENEMY_SIDE && selfSlotID == battleMain.GetTargetSelected()) {
				// Only the selected enemy target waits: after 0.8 seconds of accumulated deltaTime
				// the selection is cleared and the fade proceeds on the same frame.
				disappearTimePassed += Time.deltaTime;
				if (disappearTimePassed < TARGET_DISAPPEAR_WAIT) {
					return;
				} else {
					battleMain.ClearTargetSelected();
				}
			}
			
			xScale -= Time.deltaTime / DIED_TIME;
			yScale += DIED_MOVE_Y_SPEED * Time.deltaTime;
			float newPosY = gameObject.transform.localPosition.y + DIED_MOVE_Y_SPEED * Time.deltaTime;
			gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, newPosY, gameObject.transform.localPosition.z);
			
			// When the fade reaches zero, an enemy first reports its dead-drop ID if positive and
			// spawns its dead rewards, then the object is deactivated, which stops Update until
			// Revive reactivates it.
			if (xScale <= 0.0f) {
				xScale = 0.0f;
				
				if (selfSide == AS_Side.ENEMY_SIDE) {
					// check deadDrop
					if (enemyConfig.deadDrop != null) {
						if (enemyConfig.deadDrop.deadDropID > 0)
							battleMain.AddDeadDropSuccess(enemyConfig.deadDrop.deadDropID);
						
						SpawnDeadOverkillDrop(enemyConfig.deadDrop, false);
					}
				}
				
				gameObject.SetActive(false);
			}
			
			// Applies xScale and yScale each fade frame; the mirror for enemies is kept by
			// UpdateScale.
			UpdateScale();
		
		}
		
		// Offsets the fighter by a random point inside a sphere of radius shakeAmount around
		// originalPos; with Shake(0.2, 0.5) the decay is 0.1 per second, so the radius is about
		// 0.15 when the shake ends and the fighter snaps back home.
		if (isShaking) {
			shakeTime -= Time.deltaTime;
			if (shakeTime <= 0.0f) {
				isShaking = false;
				gameObject.transform.position = originalPos;
			} else {
				gameObject.transform.position = originalPos + Random.insideUnitSphere * shakeAmount;
		        shakeAmount -= shakeDecay * Time.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Each reward kind is spawned on its own when its ID or point value is positive, at the
	/// fighter's current position; the flag tells battleMain whether the rewards come from overkill
	/// or from death.
	/// </summary>
	void SpawnDeadOverkillDrop(AS_DeadDropResult drop, bool _isOverkill) {
		if (drop.eggID > 0) {
			battleMain.AddDropEgg(drop.eggID, drop.eggLevel, drop.eggSync, gameObject.transform.position, _isOverkill);
		}

		if (drop.itemID > 0) {
			battleMain.AddDropItem (drop.itemID, drop.itemCount, gameObject.transform.position, _isOverkill);
		}
		
		if (drop.point > 0) {
			battleMain.AddDropPoint (drop.point, gameObject.transform.position, _isOverkill);
		}
		
		if (drop.exGachaTicketID > 0) {
			battleMain.AddDropExGachaTicket( drop.exGachaTicketID, gameObject.transform.position, _isOverkill);
		}
	}
	
	/// <summary>
	/// Run, Stop and PlayAnime each stop every clip first so the named clip starts from its
	/// beginning.
	/// </summary>
	public void Run() {
		Animation animation = GetComponent<Animation>();
		animation.Stop();
		animation.Play(aniName[(int)AS_AniID.RUN]);
	}
	public void Stop() {
		Animation animation = GetComponent<Animation>();
		animation.Stop();
		animation.Play(aniName[(int)AS_AniID.STAND]);
	}
	public void PlayAnime(string ani) {
		Animation animation = GetComponent<Animation>();
		animation.Stop();
		animation.Play(ani);
	}
	
	public void Attack(AS_ActionDefine action, int _skillID, int _terrainStateID, int _battleMoney, AS_EnemySpawn _enemySpawn, GameObject _targetObject) {
		InternalAttack(action, _skillID, _terrainStateID, _battleMoney, _enemySpawn, _targetObject);
	}
	
	/// <summary>
	/// The action counter rises before the state check, so a call that returns early still uses up
	/// one of turnActionMax.
	/// </summary>
	void InternalAttack(AS_ActionDefine action, int _skillID, int _terrainStateID, int _battleMoney, AS_EnemySpawn _enemySpawn, GameObject _targetObject) {
		
		++turnActionCount;
		
		// Outside editing only a waiting fighter may start an action; it then stays in CHAR_ACTION
		// until BackComplete.
		if (!isEditing) {
			if (state != AS_CharacterState.CHAR_WAIT) {
				return;
			}
			
			state = AS_CharacterState.CHAR_ACTION;
		}
		
		curAction = action;
		curSkillID = _skillID;
		curTerrainStateID = _terrainStateID;
		curMoney = _battleMoney;
		this.enemySpawn = _enemySpawn;
		
		// Dims the background for the action; CoStartAction calls EndOverlay under the same dimBG
		// test at its end.
		if (curAction.dimBG)
			battleMain.StartOverlay();
		
		targetObject = _targetObject;
		// The target object must carry this component; without it the action stops here after
		// logging, before refCount is touched.
		targetClass = targetObject.GetComponent<AS_BattleCharacterClass>();
		if (!targetClass) {
			AS_Log.Error("Attack AS_BattleCharacterClass not exist");
			return;
		}
		
		// Holds the target on screen until CoStartAction releases it.
		++targetClass.refCount;
		targetSlotID = targetClass.selfSlotID;
		// A single target is approached to 4 units short of its home on the attacker's side: a
		// player attacking a target at x = 10 stops at x = 6, an enemy at x = 14.
		if (curAction.actionArea == AS_ActionArea.SINGLE) {
			moveTargetPos = targetClass.originalPos;
			if (selfSide == AS_Side.PLAYER_SIDE)
				moveTargetPos = moveTargetPos + new Vector3(-4.0f, 0.0f, 0.0f);
			else
				moveTargetPos = moveTargetPos + new Vector3(4.0f, 0.0f, 0.0f);
		} else if (curAction.actionArea == AS_ActionArea.ROW) {
			moveTargetPos = originalPos;
			moveTargetPos.x = 0.0f;
		} else if (curAction.actionArea == AS_ActionArea.ROW_1 ||
				   curAction.actionArea == AS_ActionArea.ROW_2 ||
				   curAction.actionArea == AS_ActionArea.ROW_3) {
			// ROW_1 to ROW_3 map to row 0 to 2 by their distance from ROW_1, and that row number
			// is passed as the slot to GetCharBasePos on the action side; the x is then centred at
			// 0.
			int row = (int)(curAction.actionArea) - (int)(AS_ActionArea.ROW_1);
			moveTargetPos = battleMain.GetCharBasePos((int)m_actionSide, row);
			moveTargetPos.x = 0.0f;
		} else {
			moveTargetPos = Vector3.zero;
		}
		// Run time scales with distance: moveFrame / 30 times dist / BATTLE_MOVE_REF_DIST, so
		// moveFrame 15 over twice the reference distance gives 1 second; the tween calls Action
		// when it lands.
		if (curAction.position == AS_ActionPos.NORMAL_MOVE) {
			Animation animation = GetComponent<Animation>();
			
			animation.Stop();
			animation.Play(aniName[(int)AS_AniID.RUN]);
			
			float dist = Vector3.Distance(moveTargetPos, transform.position);
			float runTime = curAction.moveFrame / 30.0f * dist / AS_Define.BATTLE_MOVE_REF_DIST;
			
			HOTween.To(gameObject.transform, runTime, new TweenParms()
				.Prop("position", moveTargetPos)
				.Ease(EaseType.Linear)
				.OnComplete(Action));
		} else if (curAction.position == AS_ActionPos.NOT_MOVE) {
			Action();
		} else if (curAction.position == AS_ActionPos.FLASH_MOVE) {
			Animation animation = GetComponent<Animation>();
			Renderer renderer = GetComponent<Renderer>();
			
			animation.Stop();
			
			float fadeTime = 0.3f;
			Color fadeOut = renderer.material.color;
			fadeOut.a = 0.0f;
			
			HOTween.To(renderer.material, fadeTime,	new TweenParms().
				Prop("color", fadeOut).
				OnComplete(FlashOutComplete));
		}
	}
	
	/// <summary>
	/// Teleports to moveTargetPos while fully transparent, then fades alpha back to 1 over 0.3
	/// seconds before starting the action.
	/// </summary>
	public void FlashOutComplete() {
		Renderer renderer = GetComponent<Renderer>();
		
		gameObject.transform.position = moveTargetPos;
		
		float fadeTime = 0.3f;
		Color fadeIn = renderer.material.color;
		fadeIn.a = 1.0f;
		
		HOTween.To(renderer.material, fadeTime, new TweenParms().
			Prop("color", fadeIn).
			OnComplete(FlashInComplete));
	}
	
	public void FlashInComplete() {
		Action();
	}
	
	/// <summary>
	/// The action runs as a coroutine so its hit timing can follow the frame clock.
	/// </summary>
	private void Action() {
		StartCoroutine (CoStartAction());
	}
	
	/// <summary>
	/// Places a particle at the fighter plus offset and starts it unpaused; nothing happens when
	/// battleMain returns no object.
	/// </summary>
	public void SpawnParticleEffect(string effectName, Vector3 offset) {
		bool isPause = false;
		
		GameObject particle = battleMain.SpawnParticle(effectName, isPause);
		if (particle) {
			particle.transform.position = gameObject.transform.position + offset;
			battleMain.StartParticle(particle, isPause);
		}
	}

	/// <summary>
	/// Spawns the current hit's effect on the attacker itself; the x offset is negated for enemies
	/// so offsets point toward the other side.
	/// </summary>
	void ProcSelfEffect() {
		float flip = 1.0f;
		if (selfSide == AS_Side.ENEMY_SIDE)
			flip = -1.0f;

		float x = gameObject.transform.position.x + flip * curAction.hit[curHit].startPosX;
		float y = gameObject.transform.position.y + curAction.hit[curHit].startPosY;
		float z = gameObject.transform.position.z + curAction.hit[curHit].startPosZ;
		
		bool isPause = false;
		GameObject newObject = null;
		
		// SMOOTH_MOVE effects come from this fighter's body effect table and face the player
		// orientation when noFlip is set; other types are named particles, and an empty name
		// spawns nothing.
		if (curAction.hit[curHit].effectType == AS_EffectType.SMOOTH_MOVE) {
			if (curAction.hit[curHit].effect >= 0) {
				AS_BattleBodyEffectList effectList = AS_BattleBodyEffectTable.Instance.GetEffectTable(battleCharID);
			
				int fileID = curAction.hit[curHit].effectFileID;
				AS_Side side = selfSide;
				if (curAction.hit[curHit].noFlip) side = AS_Side.PLAYER_SIDE;
				
				newObject = battleMain.SpawnEffect(side, effectList.GetEffectFile(fileID), curAction.hit[curHit].effect, isPause);
			}
		} else {
			if (curAction.hit[curHit].particleName != "")
				newObject = battleMain.SpawnParticle(curAction.hit[curHit].particleName, isPause);
		}
		
		if (!newObject) {
			return;
		}
		
		newObject.transform.position = new Vector3(x, y, z);
		// Only particle effects need an explicit start; SMOOTH_MOVE objects are placed and left as
		// spawned.
		if (curAction.hit[curHit].effectType != AS_EffectType.SMOOTH_MOVE)
			battleMain.StartParticle(newObject, isPause);
	}
	
	/// <summary>
	/// Plays the current hit's support visual on every slot of the ALL area on the attacker's own
	/// side; it deals no damage.
	/// </summary>
	void ProcTeamEffect(AS_ActionDefine curAction) {
		AS_ActionArea curArea = AS_ActionArea.ALL;
		int iTotal = AS_AreaTarget.slot[(int)curArea].GetLength(0);
		for (int i = 0; i < iTotal; ++i) {
			int iSlot = AS_AreaTarget.slot[(int)curArea][i];
			ProcTeamEffectByTargetSlot(selfSide, iSlot);
		}
	}
	
	void ProcTeamEffectByTargetSlot(AS_Side _side, int slot) {
		GameObject oppositeObject = battleMain.GetCharObject((int)_side, slot);
		ProcActionSupport(curHit, oppositeObject);
	}

	/// <summary>
	/// Replaces the mode effect: the old object is stopped first, so a mode with no data simply
	/// removes it; the new object is parented to the fighter so it follows movement and the fade.
	/// </summary>
	public override void SetBodyEffectObject(int mode) {
		AS_BattleBodyEffectList effectList = AS_BattleBodyEffectTable.Instance.GetEffectTable(battleCharID);
		
		AS_BattleBodyEffect effect = effectList.GetData(mode);

		if (bodyEffectObject != null) {
			battleMain.StopBodyEffectObject(bodyEffectObject);
			bodyEffectObject = null;
		}

		if (effect == null) {
			return;
		}
		
		float flip = 1.0f;
		if (selfSide == AS_Side.ENEMY_SIDE)
			flip = -1.0f;
		
		float x = gameObject.transform.position.x + flip * effect.posX;
		float y = gameObject.transform.position.y + effect.posY;
		float z = gameObject.transform.position.z + effect.posZ;
		
		bool isPause = true;
		GameObject newObject = null;
		
		if (effect.effectType == AS_EffectType.SMOOTH_MOVE) {
			if (effect.effect >= 0) {
				int fileID = effect.effectFileID;
				newObject = battleMain.SpawnBodyEffect(selfSide, effectList.GetEffectFile(fileID), effect.effect);
			}
		} else {
			if (effect.particleName != "")
				newObject = battleMain.SpawnBodyParticle(effect.particleName);
		}
		
		if (!newObject) {
			return;
		}
		
		bodyEffectObject = newObject;
		
		newObject.transform.position = new Vector3(x, y, z);
		newObject.transform.parent = gameObject.transform;
		if (effect.effectType != AS_EffectType.SMOOTH_MOVE)
			battleMain.StartParticle(newObject, isPause);
	}

	/// <summary>
	/// Same replace-then-spawn pattern as the mode effect but from shared table 0; UpdateBarrier
	/// passes mode 0 to take the barrier visual down, and the old object is stopped before the
	/// lookup result is checked.
	/// </summary>
	public override void SetBarrierEffectObject(int mode) {
		AS_BattleBodyEffectList effectList = AS_BattleBodyEffectTable.Instance.GetEffectTable(0);
		
		AS_BattleBodyEffect effect = effectList.GetData(mode);
		
		if (barrierEffectObject != null) {
			battleMain.StopBodyEffectObject(barrierEffectObject);
			barrierEffectObject = null;
		}
		
		if (effect == null) {
			return;
		}
		
		float flip = 1.0f;
		if (selfSide == AS_Side.ENEMY_SIDE)
			flip = -1.0f;
		
		float x = gameObject.transform.position.x + flip * effect.posX;
		float y = gameObject.transform.position.y + effect.posY;
		float z = gameObject.transform.position.z + effect.posZ;
		
		// A non-zero barrier offset on the character definition replaces the table offset on that
		// axis; the x offset is still mirrored for enemies.
		if(charDefine.barrierOffsetX != 0.0f)
			x = gameObject.transform.position.x + flip * charDefine.barrierOffsetX;
		
		if(charDefine.barrierOffsetY != 0.0f)
			y = gameObject.transform.position.y + charDefine.barrierOffsetY;
		
		bool isPause = true;
		GameObject newObject = null;
		
		if (effect.effectType == AS_EffectType.SMOOTH_MOVE) {
			if (effect.effect >= 0) {
				int fileID = effect.effectFileID;
				newObject = battleMain.SpawnBodyEffect(selfSide, effectList.GetEffectFile(fileID), effect.effect);
			}
		} else {
			if (effect.particleName != "")
				newObject = battleMain.SpawnBodyParticle(effect.particleName);
		}
		
		if (!newObject) {
			return;
		}
		
		barrierEffectObject = newObject;
		
		newObject.transform.position = new Vector3(x, y, z);
		newObject.transform.parent = gameObject.transform;
		// Enemies drawn at a custom scale get the barrier visual multiplied by the same factor on
		// all three axes.
		if (selfSide == AS_Side.ENEMY_SIDE)
		{
			if(enemyDefine.scale != 1.0f)
				newObject.transform.localScale = new Vector3(newObject.transform.localScale.x * enemyDefine.scale, newObject.transform.localScale.y * enemyDefine.scale, newObject.transform.localScale.z * enemyDefine.scale);
		}
		
		if (effect.effectType != AS_EffectType.SMOOTH_MOVE)
			battleMain.StartParticle(newObject, isPause);
	}

	/// <summary>
	/// Stops and forgets the effect for one mode; an unknown mode does nothing.
	/// </summary>
	public override void RemoveCommonBodyEffectObject(int mode) {
		GameObject commonEffectObject = null;
		if(commonEffectObjectMap.TryGetValue(mode, out commonEffectObject)) {
			battleMain.StopBodyEffectObject(commonEffectObject);
			commonEffectObjectMap.Remove(mode);
			commonEffectObject = null;
		}
	}

	/// <summary>
	/// Adds at most one effect per mode: an existing key returns early, and the object is stored
	/// only once it has been spawned.
	/// </summary>
	public override void AddCommonBodyEffectObject(int mode) {
		AS_BattleBodyEffectList effectList = AS_BattleBodyEffectTable.Instance.GetEffectTable(0);
		
		AS_BattleBodyEffect effect = effectList.GetData(mode);
		
		if(commonEffectObjectMap.ContainsKey(mode)) {
			return;
		}

		if (effect == null) {
			return;
		}
		
		float flip = 1.0f;
		if (selfSide == AS_Side.ENEMY_SIDE)
			flip = -1.0f;
		
		float x = gameObject.transform.position.x + flip * effect.posX;
		float y = gameObject.transform.position.y + effect.posY;
		float z = gameObject.transform.position.z + effect.posZ;
		
		bool isPause = true;
		GameObject newObject = null;
		
		if (effect.effectType == AS_EffectType.SMOOTH_MOVE) {
			if (effect.effect >= 0) {
				int fileID = effect.effectFileID;
				newObject = battleMain.SpawnBodyEffect(selfSide, effectList.GetEffectFile(fileID), effect.effect);
			}
		} else {
			if (effect.particleName != "")
				newObject = battleMain.SpawnBodyParticle(effect.particleName);
		}
		
		if (!newObject) {
			return;
		}
		
		commonEffectObjectMap.Add(mode, newObject);
		
		newObject.transform.position = new Vector3(x, y, z);
		newObject.transform.parent = gameObject.transform;
		if (effect.effectType != AS_EffectType.SMOOTH_MOVE)
			battleMain.StartParticle(newObject, isPause);
	}
	
	/// <summary>
	/// Fires the current hit at every slot of the action's area; hits in ROW and ROW_1 to ROW_3 are
	/// staggered by 0.03 seconds per position, so the third slot is hit 0.06 seconds after the
	/// first.
	/// </summary>
	void ProcDirectHitShotHit(AS_ActionDefine curAction, AS_Side side, int targetSlotID) {
		if (curAction.actionArea == AS_ActionArea.SINGLE) {
			ProcActionHitByTargetSlot(side, targetSlotID, 0.0f);
		} else if (curAction.actionArea == AS_ActionArea.ROW) {
			// ROW hits the row matching the attacker's own slot: the area offsets are added to
			// that row's first slot.
			int row = AS_Define.FindRowBySlot(selfSlotID);
			int iTotal = AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);
			for (int i = 0; i < iTotal; ++i)
			{
				int iSlot = row + AS_AreaTarget.slot[(int)curAction.actionArea][i];
				ProcActionHitByTargetSlot(side, iSlot, i * 0.03f);
			}
		} else if (curAction.actionArea == AS_ActionArea.ROW_1 || 
				   curAction.actionArea == AS_ActionArea.ROW_2 ||
				   curAction.actionArea == AS_ActionArea.ROW_3) {
			int iTotal = AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);
			for (int i = 0; i < iTotal; ++i)
			{
				int iSlot = AS_AreaTarget.slot[(int)curAction.actionArea][i];
				ProcActionHitByTargetSlot(side, iSlot, i * 0.03f);
			}			
		} else if (curAction.actionArea == AS_ActionArea.CROSS) {
			// put main target hit first
			int iTotal = AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);
			// CROSS puts the first listed slot, the main target, in first with no delay, then all
			// remaining slots together 0.03 seconds later.
			int iSlot = AS_AreaTarget.slot[(int)curAction.actionArea][0];
			ProcActionHitByTargetSlot(side, iSlot, 0.0f);

			for (int i = 1; i < iTotal; ++i)
			{
				iSlot = AS_AreaTarget.slot[(int)curAction.actionArea][i];
				ProcActionHitByTargetSlot(side, iSlot, 0.03f);
			}
		} else {
			// Any other area hits every listed slot on the same frame.
			int iTotal = AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);
			for (int i = 0; i < iTotal; ++i)
			{
				int iSlot = AS_AreaTarget.slot[(int)curAction.actionArea][i];
				ProcActionHitByTargetSlot(side, iSlot, 0.0f);
			}
		}	
	}
	
	/// <summary>
	/// Reads the slot's precomputed damage; a non-attack skill only shows its support visual, while
	/// an attack hit may add a random extra delay of 0 to maxDelayFrame frames at 30 fps
	/// (maxDelayFrame 6 adds up to 0.2 seconds).
	/// </summary>
	void ProcActionHitByTargetSlot(AS_Side side, int slot, float delay) {
		float totalDamage = curActionDamageInfo[slot].totalDamage;
		bool isCritical = curActionDamageInfo[slot].isCritical;
		bool isKiller = curActionDamageInfo[slot].isKiller;
		bool isDestroyBarrier = curActionDamageInfo[slot].isDestroyBarrier;
		Vector3 oppositeBasePos = battleMain.GetCharBasePos((int)side, slot);
		GameObject oppositeObject = battleMain.GetCharObject((int)side, slot);
		
		if (curSkillInstance != null && curSkillInstance.GetSkillType() != AS_SkillType.ATTACK) {
			ProcActionSupport (curHit, oppositeObject);
		} else {
			float fDelay = delay;
			
			if (curAction.hit[curHit].maxDelayFrame > 0) {
				int extraDelayFrame = UnityEngine.Random.Range(0, curAction.hit[curHit].maxDelayFrame+1);
				fDelay += ((float)extraDelayFrame/30.0f);
			}

			// A zero total delay applies the hit now; otherwise a coroutine waits, and because the
			// hit index is passed by value the delayed hit still uses the right entry after curHit
			// has moved on.
			if (fDelay <= 0.0f) 
				DoActionHit(curAction, curHit, totalDamage, isCritical, isKiller, isDestroyBarrier, slot, oppositeBasePos, oppositeObject);
			else
				StartCoroutine(DelayDoActionHit(curAction, curHit, fDelay, totalDamage, isCritical, isKiller, isDestroyBarrier, slot, oppositeBasePos, oppositeObject));
		}
	}
	
	IEnumerator DelayDoActionHit(AS_ActionDefine actionDefine, int iHit, float waitTime, float totalDamage, bool isCritical, bool isKiller, bool isDestroyBarrier, int slot, Vector3 oppositeBasePos, GameObject oppositeObject) {
		yield return new WaitForSeconds(waitTime);
		DoActionHit(actionDefine, iHit, totalDamage, isCritical, isKiller, isDestroyBarrier, slot, oppositeBasePos, oppositeObject);	
	}
	
	/// <summary>
	/// Applies one hit to one slot: its share of the slot's damage, its effect from attacker to
	/// target, and either immediate damage or a projectile whose landing deals damage.
	/// </summary>
	void DoActionHit(AS_ActionDefine actionDefine, int iHit, float totalDamage, bool isCritical, bool isKiller, bool isDestroyBarrier, int slot, Vector3 oppositeBasePos, GameObject oppositeObject) {
		
		// With checkTargetExist set, an empty slot or an already vanished target cancels the whole
		// hit, visual included.
		if (actionDefine.hit[iHit].checkTargetExist) {
			if (oppositeObject == null)
				return;

			AS_BattleCharacterClass oppositeClass = oppositeObject.GetComponent<AS_BattleCharacterClass>();
			if (oppositeClass && oppositeClass.IsDisappear())
				return;
		}
		
		float flip = 1.0f;
		if (selfSide == AS_Side.ENEMY_SIDE)
			flip = -1.0f;

		Vector3 oppositeMoveTargetPos = oppositeBasePos;
		oppositeMoveTargetPos = oppositeMoveTargetPos + new Vector3(flip * -3.0f, 0.0f, 0.0f);
		
		Vector3 start = Vector3.zero;
		start.x = gameObject.transform.position.x + flip * actionDefine.hit[iHit].startPosX;
		start.y = gameObject.transform.position.y + actionDefine.hit[iHit].startPosY;
		start.z = gameObject.transform.position.z + actionDefine.hit[iHit].startPosZ;
		
		Vector3 end = Vector3.zero;
		// The landing point is the target's home plus the hit offset, jittered by up to ±range on
		// x and y; the x part is mirrored for enemy attackers.
		end.x = oppositeBasePos.x + flip * (actionDefine.hit[iHit].posX + UnityEngine.Random.Range(-1.0f * actionDefine.hit[iHit].range, actionDefine.hit[iHit].range));
		end.y = oppositeBasePos.y + actionDefine.hit[iHit].posY + UnityEngine.Random.Range(-1.0f * actionDefine.hit[iHit].range, actionDefine.hit[iHit].range);
		end.z = oppositeBasePos.z + actionDefine.hit[iHit].posZ;
		
		// Each hit gets ratio / totalRatio of the slot's damage, truncated and raised to at least
		// 1: total 1000 with ratio 30 of 100 gives 300.
		int action_hit_damage = (int)(totalDamage * ((float)actionDefine.hit[iHit].ratio) / (float)actionDefine.totalRatio);
		if (action_hit_damage <= 0)
			action_hit_damage = 1;
		
		bool isPause = false;
		GameObject hit_obj = null;
		
		if (actionDefine.hit[iHit].effectType == AS_EffectType.SMOOTH_MOVE) {
			if (actionDefine.hit[iHit].effect >= 0) {
			AS_BattleBodyEffectList effectList = AS_BattleBodyEffectTable.Instance.GetEffectTable(battleCharID);
			int fileID = actionDefine.hit[iHit].effectFileID;
			AS_Side side = selfSide;
			if (actionDefine.hit[iHit].noFlip) side = AS_Side.PLAYER_SIDE;

			hit_obj = battleMain.SpawnEffect(side, effectList.GetEffectFile(fileID), actionDefine.hit[iHit].effect, isPause);
			}
		} else {
			if (actionDefine.hit[iHit].particleName != "")
				hit_obj = battleMain.SpawnParticle(actionDefine.hit[iHit].particleName, isPause);
		}
		
		// A direct hit places its effect on the landing point and damages at once, but only when
		// the hit carries a positive ratio and the target has not vanished.
		if (actionDefine.hit[iHit].type == AS_HitType.DIRECT_HIT) {
			if (hit_obj)
				hit_obj.transform.position = end;
			
			if (actionDefine.hit[iHit].ratio > 0) {
				if (oppositeObject != null) {
					AS_BattleCharacterClass oppositeClass = oppositeObject.GetComponent<AS_BattleCharacterClass>();
					if (oppositeClass && !oppositeClass.IsDisappear()) {
						oppositeClass.Damage(this, action_hit_damage, isCritical, isKiller, isDestroyBarrier, end);
					}
				}
			}
		} else if (actionDefine.hit[iHit].type == AS_HitType.SHOT_HIT) {
			// A projectile needs a visual to travel; without one the hit is logged and dropped, so
			// its damage is never dealt.
			if (!hit_obj) {
				AS_Log.Error("Char ID:"+charID+" action:"+actionDefine.actionID+" hit:"+iHit+" create  effect FAIL. Please check!");
				return;
			}
			
			hit_obj.transform.position = start;
			if (actionDefine.hit[iHit].ratio > 0) {
				// Flight takes moveFrame / 30 seconds; the object array passed to ShotComplete is
				// unpacked by position, so its order must match the casts there.
				HOTween.To(hit_obj.transform, actionDefine.hit[iHit].moveFrame / 30.0f,	new TweenParms()
					.Prop("position", end)
					.Ease(EaseType.Linear)
					.OnComplete(ShotComplete, new object[] {this, slot, action_hit_damage, isCritical, isKiller, isDestroyBarrier, end}));
			} else {
				HOTween.To(hit_obj.transform, actionDefine.hit[iHit].moveFrame / 30.0f,	new TweenParms()
					.Prop("position", end)
					.Ease(EaseType.Linear));
			}
		}
		
		if (actionDefine.hit[iHit].effectType != AS_EffectType.SMOOTH_MOVE)
			battleMain.StartParticle(hit_obj, isPause);
	}
	
	/// <summary>
	/// Shows a support visual on a target at its current transform rather than its home; it changes
	/// no HP and logs when no effect could be spawned.
	/// </summary>
	void ProcActionSupport(int iHit, GameObject oppositeObject) {
		if (oppositeObject == null)
			return;

		AS_BattleCharacterClass oppositeClass = oppositeObject.GetComponent<AS_BattleCharacterClass>();
		if (!oppositeClass) {
			AS_Log.Error("Attack AS_BattleCharacterClass not exist");
			return;
		}
		
		float flip = 1.0f;
		if (selfSide == AS_Side.ENEMY_SIDE)
			flip = -1.0f;
		
		Vector3 oppositeMoveTargetPos = oppositeClass.originalPos;
		oppositeMoveTargetPos = oppositeMoveTargetPos + new Vector3(flip * -3.0f, 0.0f, 0.0f);
		
		float x1 = gameObject.transform.position.x + flip * curAction.hit[iHit].startPosX;
		float y1 = gameObject.transform.position.y + curAction.hit[iHit].startPosY;
		float z1 = gameObject.transform.position.z + curAction.hit[iHit].startPosZ;
		
		float x2 = oppositeObject.transform.position.x + flip * (curAction.hit[iHit].posX + UnityEngine.Random.Range(-1.0f * curAction.hit[iHit].range, curAction.hit[iHit].range));
		float y2 = oppositeObject.transform.position.y + curAction.hit[iHit].posY + UnityEngine.Random.Range(-1.0f * curAction.hit[iHit].range, curAction.hit[iHit].range);
		float z2 = oppositeObject.transform.position.z + curAction.hit[iHit].posZ;
		
		bool isPause = false;
		GameObject newObject = null;
		
		if (curAction.hit[iHit].effectType == AS_EffectType.SMOOTH_MOVE) {
			if (curAction.hit[iHit].effect >= 0) {
			AS_BattleBodyEffectList effectList = AS_BattleBodyEffectTable.Instance.GetEffectTable(battleCharID);
			int fileID = curAction.hit[iHit].effectFileID;
			AS_Side side = selfSide;
			if (curAction.hit[iHit].noFlip) side = AS_Side.PLAYER_SIDE;

			newObject = battleMain.SpawnEffect(side, effectList.GetEffectFile(fileID), curAction.hit[iHit].effect, isPause);
			}
		} else {
			if (curAction.hit[iHit].particleName != "")
				newObject = battleMain.SpawnParticle(curAction.hit[iHit].particleName, isPause);
		}
		
		if (!newObject) {
			AS_Log.Error("Char ID:"+charID+" action:"+curAction.actionID+" hit:"+iHit+" create  effect FAIL. Please check!");
			return;
		}
		
		newObject.transform.position = new Vector3(x2, y2, z2);
		if (curAction.hit[iHit].effectType != AS_EffectType.SMOOTH_MOVE)
			battleMain.StartParticle(newObject, isPause);
	}
	
	/// <summary>
	/// Chooses the skill for this action: an explicit skill ID wins, otherwise action 2 uses
	/// action2SkillID from InitAttribute; all four instances are cleared first, so an action
	/// without a skill leaves them null.
	/// </summary>
	private void CheckActionSkill() {
		AS_SkillDefine skillDefine = null;
		
		if (curSkillID != 0)
			skillDefine = AS_SkillTable.Instance.GetSkillDefine (curSkillID);
		else if (curAction.actionID == 2 && action2SkillID != 0)
			skillDefine = AS_SkillTable.Instance.GetSkillDefine (action2SkillID);
		
		AS_BattleCharacterClass selfChar = gameObject.GetComponent<AS_BattleCharacterClass>();
		curSkillInstance = null;
		preFunctionInstance = null;
		postFunctionInstance = null;
		hitFunctionInstance = null;
		
		// Pre and post function instances carry the parent skill's ID and a support type marking
		// which phase they belong to.
		if (skillDefine != null) {
			curSkillInstance = new AS_SkillInstance(selfChar, skillDefine);
			
			if (skillDefine.preFunction != null) {
				preFunctionInstance = new AS_SkillInstance(selfChar, skillDefine.preFunction);
				preFunctionInstance.ID = skillDefine.ID;
				preFunctionInstance.supportType = AS_SupportInstanceType.AS_PRE_SKILL_INSTANCE;
			}
			
			if (skillDefine.postFunction != null) {
				postFunctionInstance = new AS_SkillInstance(selfChar, skillDefine.postFunction);
				postFunctionInstance.ID = skillDefine.ID;
				postFunctionInstance.supportType = AS_SupportInstanceType.AS_POST_SKILL_INSTANCE;
			}
			
			if (skillDefine.hitFunction != null) {
				hitFunctionInstance = new AS_SkillInstance(selfChar, skillDefine.hitFunction);
			}
		}
	}
	
	/// <summary>
	/// Clears every slot's damage plan, then fills it for each target in the action's area;
	/// non-attack actions return with all slots at zero.
	/// </summary>
	private void CalculateAllTargetTotalDamage() {
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i) {
			curActionDamageInfo[i].totalDamage = 0;
			curActionDamageInfo[i].isCritical = false;
			curActionDamageInfo[i].isKiller = false;
			curActionDamageInfo[i].isDestroyBarrier = false;
		}
		
		curActionTotalDamage = 0;
		
		// When a skill is attached its own type decides whether this is an attack, overriding the
		// action type.
		bool isAttack = curAction.actionType == AS_ActionType.ATTACK;
		if (curSkillInstance != null)
			isAttack = curSkillInstance.GetSkillType() == AS_SkillType.ATTACK;
		if (!isAttack)
			return;
		
		AS_ActionArea curArea = curAction.actionArea;
		
		if (curArea == AS_ActionArea.SINGLE) {
			CalculateSingleTotalDamage(targetSlotID);
		} else if (curArea == AS_ActionArea.ROW) {
			// ROW and the other areas enumerate the same slots as ProcDirectHitShotHit, so each
			// hit finds its plan in curActionDamageInfo.
			int row = AS_Define.FindRowBySlot(selfSlotID);
			int iTotal = AS_AreaTarget.slot[(int)curArea].GetLength(0);
			for (int i = 0; i < iTotal; ++i)
			{
				int iTargetSlot = row + AS_AreaTarget.slot[(int)curArea][i];
				CalculateSingleTotalDamage(iTargetSlot);
			}
		} else {
			int iTotal = AS_AreaTarget.slot[(int)curArea].GetLength(0);
			for (int i = 0; i < iTotal; ++i)
			{
				int iTargetSlot = AS_AreaTarget.slot[(int)curArea][i];
				CalculateSingleTotalDamage(iTargetSlot);
			}
		}
		
		AS_Log.Log("curActionTotalDamage: "+curActionTotalDamage);
	}
	
	/// <summary>
	/// Computes one target's damage for the whole action and subtracts it from the target's
	/// projected newHP; empty slots and objects without this component are skipped.
	/// </summary>
	private void CalculateSingleTotalDamage(int iSlot) {
		GameObject targetObject = battleMain.GetCharObject((int)oppSide, iSlot);
		if (targetObject == null)
			return;
		
		AS_BattleCharacterClass targetClass = targetObject.GetComponent<AS_BattleCharacterClass>();
		if (targetClass == null)
			return;
		
		// The hit function's damage override applies only if its condition holds for this target;
		// otherwise the default override is used.
		AS_DamageOverride damageOverride = AS_DamageOverride.defaultValue;
		if (hitFunctionInstance != null) {
			if(hitFunctionInstance.ConditionValid(targetClass)) {
				if(hitFunctionInstance.skillDefine.damageOverride != null)
					damageOverride = hitFunctionInstance.skillDefine.damageOverride;
			}
		}		
		
		// Power starts as the action's power, is replaced by a positive skill power, and then by
		// the override's actionPower whenever that is not 100.
		float actionPower = curAction.power;
		if (curSkillInstance != null && curSkillInstance.skillDefine.power > 0)
			actionPower = curSkillInstance.skillDefine.power;
		
		if(damageOverride.actionPower != 100.0f)
			actionPower = damageOverride.actionPower;
		
		// Race overrides keep the lowest Def * factor among entries matching either of the
		// target's races, so a zero-factor entry from ForceDefZeroRace brings Def to 0.
		int modifiedTargetDef = targetClass.Def;
		
		if (attackRaceDefOverrideList.Count > 0) {
			foreach (AS_AttributeOverride attrOverride in attackRaceDefOverrideList) {
				if (attrOverride.conditionValue == targetClass.charDefine.race || attrOverride.conditionValue == targetClass.charDefine.race2) {
					int tempVal = (int)(targetClass.Def * attrOverride.overrideValue);
					if (modifiedTargetDef > tempVal) 
						modifiedTargetDef = tempVal;
				}
			}
		}
		
		AS_Log.Log("===### CharID: "+charID+" Atk:"+Atk+". target slot:"+targetClass.selfSlotID+" Def:"+modifiedTargetDef+" action power:"+curAction.power+" overrided power:"+actionPower+" ###===");
		
		// Base damage is attack minus half defence, floored at 0, scaled by power as a percentage:
		// Atk 500, Def 400 and power 150 give (500 - 200) * 1.5 = 450.
		float rawDamage = Atk - (modifiedTargetDef*0.5f); 
		if (rawDamage < 0)
			rawDamage = 0;

		float totalDamage = rawDamage * actionPower * 0.01f ;
		
		// A fixed damage replaces the computed value; the additions below stack on top of
		// whichever value is in place.
		if (damageOverride.fixedDamage > 0) {		
			totalDamage = damageOverride.fixedDamage;
			AS_Log.Log ("***** Fixed damage:" + totalDamage);
		}
		
		if (damageOverride.additionFixedDamage > 0) {
			totalDamage += damageOverride.additionFixedDamage;
			AS_Log.Log ("***** Addition Fixed damage:" + damageOverride.additionFixedDamage);
		}
		
		// Each base-stat addition takes a percentage of the attacker's unbuffed stat: base Atk 300
		// at power 50 adds 150.
		if(damageOverride.additionBaseAtkDamagePower > 0) {
			int tempRawDamage = (int)((float)baseAttr.Atk * (float)damageOverride.additionBaseAtkDamagePower * 0.01f);
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** Addition Base Atk damage:" + tempRawDamage);
		}
		
		if(damageOverride.additionBaseHelDamagePower > 0) {
			int tempRawDamage = (int)((float)baseAttr.Hel * (float)damageOverride.additionBaseHelDamagePower * 0.01f);
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** Addition Base Hel damage:" + tempRawDamage);
		}
		
		if(damageOverride.additionBaseDefDamagePower > 0) {
			int tempRawDamage = (int)((float)baseAttr.Def * (float)damageOverride.additionBaseDefDamagePower * 0.01f);
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** Addition Base Def damage:" + tempRawDamage);
		}
		
		if(damageOverride.additionDamageByMoneyRate > 0) {
			int tempRawDamage = (int)((float)curMoney * (float)damageOverride.additionDamageByMoneyRate * 0.01f);
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** Addition damage by money:" + tempRawDamage);
		}
		
		// new type attack
		if(damageOverride.HPExchangeDamageRate > 0) {
			// HP exchange uses the HP recorded when the action began: 2000 HP at 10 percent with
			// rate 3 adds 200 * 3 = 600.
			int actualHPLoss = (int)((float)hpBeforeAction * (float)damageOverride.HPExchangeDamagePercent * 0.01f);
			int tempRawDamage = actualHPLoss * damageOverride.HPExchangeDamageRate;
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** HP Exhange damage:" + tempRawDamage);
		}
		
		// HP loss and barrier additions use the attacker's own missing HP and current barrier,
		// each multiplied by its rate.
		if(damageOverride.HPLossDamageRate > 0) {
			int actualHPLoss = MaxHP - HP;
			int tempRawDamage = actualHPLoss * damageOverride.HPLossDamageRate;
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** HP Loss damage:" + tempRawDamage);
		}
		
		if(damageOverride.barrierDamageRate > 0) {
			int tempRawDamage = barrier * damageOverride.barrierDamageRate;
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** Barrier damage:" + tempRawDamage);
		}
		
		// Snapshot before the multipliers; the same product is later applied through power, and in
		// the shown code the result only appears in log lines.
		float originalTotalDamage = totalDamage;
	
		// Both sides' ability factors are reset for this target, then the attacker's ATTACK
		// abilities and the target's DEFENCE abilities that pass their rate roll and condition
		// write into those factors.
		if(AS_GlobalData.Instance.abilityEnabled) {
			abilityFactor.Reset();
			targetClass.abilityFactor.Reset();
			
			foreach(AS_AbilityDefine ability in abilityList) {
				AS_AbilityDefine abilityDefine = ability;
				if(abilityDefine.applyType == AS_AbilityApplyType.ATTACK) {
					if(abilityDefine.CheckRate()) {
						bool conditionValid = false;
						if(abilityDefine.ConditionValid(this, targetClass)) {
							conditionValid = true;
							abilityDefine.ApplyAlways((AS_BattleCharacterBaseClass)this);
							abilityDefine.ApplyOnce(this);
						}
						AS_Log.Log("Attack Char: "+charID+" Ability: "+abilityDefine.ID+" rate HAVE triggered. Conditon:"+conditionValid);
					}
				}
			}
			
			if(targetClass != null) {
				foreach(AS_AbilityDefine ability in targetClass.abilityList) {
					AS_AbilityDefine abilityDefine = ability;
					if(abilityDefine.applyType == AS_AbilityApplyType.DEFENCE) {
						if(abilityDefine.CheckRate()) {
							bool conditionValid = false;
							if(abilityDefine.ConditionValid(targetClass, this)) {
								conditionValid = true;
								abilityDefine.ApplyAlways((AS_BattleCharacterBaseClass)targetClass);
								abilityDefine.ApplyOnce(targetClass);
							}
							AS_Log.Log("Defence Char: "+targetClass.charID+" Ability: "+abilityDefine.ID+" rate HAVE triggered. Conditon:"+conditionValid);
						}
					}
				}
			}
		}
		
		// power collects the same multipliers as totalDamage so that originalTotalDamage ends
		// scaled alike.
		float power = 1.0f;
		
		// A charging attacker multiplies by chargePower plus its ability bonus; a charging target
		// multiplies by its chargeDefenceFactor.
		if (isCharge) {
			float reducedPower = chargePower + abilityFactor.ChargePowerAdd;
			power = power * reducedPower;
			totalDamage = totalDamage * reducedPower;
		}
		
		if (targetClass.isCharge) {
			power = power * targetClass.chargeDefenceFactor;
			totalDamage = totalDamage * targetClass.chargeDefenceFactor;
		}
		
		// Element table lookup by attacker element and target element.
		totalDamage = totalDamage * AS_ElementPower.power[(int)element1, (int)targetClass.element1];
		power = power * AS_ElementPower.power[(int)element1, (int)targetClass.element1];
		
		// Actions with ID 2 or higher take the battle's chain super factor unless a fixed damage
		// is set.
		if (damageOverride.fixedDamage == 0) {
			if(curAction.actionID >= 2) {
				totalDamage = totalDamage * battleMain.chainSuperFactor;
				power = power * battleMain.chainSuperFactor;
			}
		}
		
		// chain skill
		
		if(damageOverride.chainSkillTable != 0) {
			// Counts chain members that pass every non-empty filter: char type, either race,
			// allowed IDs and excluded IDs; an empty filter lets everyone through.
			int chainSkillCounter = 0;
			
			foreach(int chainSlotCharID in battleMain.chainSkillCharIDList) {
				AS_CharacterDefine chainCharDefine = AS_CharacterTable.Instance.GetCharDefine(chainSlotCharID);

				if(damageOverride.chainSkillCharTypeList.Count > 0)
					if(!damageOverride.chainSkillCharTypeList.Contains((int)chainCharDefine.type1)) {
						continue;
					}
				
				if(damageOverride.chainSkillRaceList.Count > 0)
					if(!damageOverride.chainSkillRaceList.Contains(chainCharDefine.race) && !damageOverride.chainSkillRaceList.Contains(chainCharDefine.race2)) {
						continue;
					}
				
				if(damageOverride.chainSkillCharIDList.Count > 0)
					if(!damageOverride.chainSkillCharIDList.Contains(chainSlotCharID)) {
						continue;
					}
				
				if(damageOverride.chainSkillNotCharIDList.Count > 0)
					if(damageOverride.chainSkillNotCharIDList.Contains(chainSlotCharID)) {
						continue;
					}
				
				++chainSkillCounter;
			}			
			
			AS_Log.Log ("### damageOverride.chainSkillTable: " + damageOverride.chainSkillTable + " chainSkillCounter: " + chainSkillCounter); 
			
			AS_ChainSkillFactor factor = AS_ChainSkillFactorTable.Instance.GetChainSkillFactor(damageOverride.chainSkillTable);
			
			if(factor != null) {
				// The count picks a multiplier by position: three matching members use
				// damageUp[2]; a zero count applies nothing.
				if(chainSkillCounter > 0) {
					totalDamage *= factor.damageUp[chainSkillCounter - 1];
					power *= factor.damageUp[chainSkillCounter - 1];
					AS_Log.Log ("### damageUp: " + factor.damageUp[chainSkillCounter - 1]);
				}
			}
		}
		
		
		// The target's damage factor, the attacker's attack factor and both ability factors
		// multiply in turn.
		totalDamage *= targetClass.DamageFactor;
		power *= targetClass.DamageFactor;
		
		totalDamage *= AttackDamageFactor;
		power *= AttackDamageFactor;
		
		totalDamage *= abilityFactor.AttackDamageFactor;
		totalDamage *= targetClass.abilityFactor.DefenceDamageFactor;		
		
		power *= abilityFactor.AttackDamageFactor;
		power *= targetClass.abilityFactor.DefenceDamageFactor;
		
		float originalCriticalRate = criticalRate;
		originalCriticalRate += abilityFactor.CriticalRateUp;
		originalCriticalRate += damageOverride.criticalUp;
		bool isCritical = false;
		// Critical rate is scaled to a 0 to 10000 scale and compared with a draw from 0 to 9999: a
		// rate of 25 gives 2500, which succeeds for 2501 of the 10000 draws.
		int criticalComp = (int)(originalCriticalRate * 100);
		int randomComp = UnityEngine.Random.Range(0, 10000);
		if (criticalComp >= randomComp) {
			isCritical = true;
			
			float ratio = criticalPower + abilityFactor.CriticalPowerAdd;
			totalDamage = totalDamage * ratio;
			power = power * ratio;
		}
		
		// Player attacks gain 10 percent per raid battle count: a count of 3 gives 1.3; a count of
		// 0 changes nothing.
		if (selfSide == AS_Side.PLAYER_SIDE) {
			// Raid Damage Up
			float raidDamageUp = 1.0f + 0.1f * AS_QuestPrediction.Instance.raidBattleCount;
			if (raidDamageUp > 1.0f)
			{
				totalDamage *= raidDamageUp;
				power *= raidDamageUp;
			}
		}
		
		// Applies the collected multipliers to the snapshot taken before them.
		originalTotalDamage *= power;
		
		//HP% damage
		// HP% ignores critical rules
		if (damageOverride.hpPercentageDamage > 0.0f) {
			// Percentage damage replaces the whole result, ignores critical, and uses the target's
			// projected newHP, so earlier hits in the same action lower it: 8000 at 25 percent
			// gives 2000, capped only when the target's ability flag allows the limit.
			isCritical = false;
			totalDamage = targetClass.newHP * damageOverride.hpPercentageDamage * 0.01f;
			if (damageOverride.hpPercentageDamageLimit > 0.0f) {
				if (targetClass.abilityFactor.isDefenceWithHPPercentageDamageLimit) {
					totalDamage = totalDamage < damageOverride.hpPercentageDamageLimit ? totalDamage : damageOverride.hpPercentageDamageLimit;
				}
			}
			AS_Log.Log ("***** hpPercentageDamage:" + damageOverride.hpPercentageDamage + ",  totalDamage: " + totalDamage);
		}
		
		// Additional percentage damage is added instead of replacing, with the same cap rule.
		if (damageOverride.additionHPPercentageDamage > 0.0f) {
			int tempRawDamage = (int)(targetClass.newHP * damageOverride.additionHPPercentageDamage * 0.01f);
			if (damageOverride.additionHPPercentageDamageLimit > 0.0f) {
				if (targetClass.abilityFactor.isDefenceWithHPPercentageDamageLimit) {
					tempRawDamage = tempRawDamage < damageOverride.additionHPPercentageDamageLimit ? tempRawDamage : damageOverride.additionHPPercentageDamageLimit;
				}
			}
			totalDamage += tempRawDamage;
			AS_Log.Log ("***** Addition HP Percentage damage:" + tempRawDamage);
		}
		
		if (abilityFactor.finalAdditionFixedDamage > 0) {
			totalDamage +=  abilityFactor.finalAdditionFixedDamage;
			AS_Log.Log ("***** Final Addition Fixed damage:" + abilityFactor.finalAdditionFixedDamage);
		}
		
		// Over-limit protection: running damage past the protect value P is compressed to E * T /
		// (E + T), which never reaches T. With P 1000, T 500 and a running total going from 800 to
		// 1400, E is 400, suppressed is 222.2 and this hit becomes 600 - 400 + 222.2 = 422.2.
		if (targetClass.abilityFactor.excessDamageProtectValue > 0f) {
			AS_Log.Warning ("***** Before excessDamageProtect");
			AS_Log.Warning("### Total damage: "+totalDamage+" isCritical: "+isCritical);
			AS_Log.Warning("### originalTotalDamage: "+originalTotalDamage+" isCritical: "+isCritical);
			targetClass.totalUnprotectedDamage += totalDamage;
			if (targetClass.totalUnprotectedDamage > targetClass.abilityFactor.excessDamageProtectValue) {
				float excessDamage = targetClass.totalUnprotectedDamage - targetClass.abilityFactor.excessDamageProtectValue;
				AS_Log.Warning ("### excessDamage: " + excessDamage);
				float suppressedDamage = (float)(excessDamage * targetClass.abilityFactor.excessDamageTopValue) / (excessDamage + targetClass.abilityFactor.excessDamageTopValue);
				AS_Log.Warning ("### suppressedDamage: " + suppressedDamage);
				if (totalDamage > excessDamage) {
					float finalDamage = totalDamage - excessDamage + suppressedDamage;
					totalDamage = finalDamage;
					AS_Log.Warning ("### finalDamage A: " + finalDamage);
				} else {
					// When the whole hit lies above the limit, only the growth of the suppressed
					// part is dealt: a next hit of 300 makes E 700, suppressed 291.7, so 291.7 -
					// 222.2 = 69.4.
					float finalDamage = suppressedDamage - targetClass.lastSuppressedDamage;
					totalDamage = finalDamage;
					AS_Log.Warning ("### finalDamage B: " + finalDamage);
				}
				// Kept for the next hit's difference; EnemyUpdateExcessDamageProtect sets both
				// running values back to zero.
				targetClass.lastSuppressedDamage = suppressedDamage;
			}
			AS_Log.Warning ("***** After excessDamageProtect");
		}
		
		AS_Log.Log("### Total damage: "+totalDamage+" isCritical: "+isCritical);
		AS_Log.Log("### original TotalDamage: "+originalTotalDamage+" isCritical: "+isCritical);
		
		curActionDamageInfo[targetClass.selfSlotID].totalDamage = totalDamage;
		curActionDamageInfo[targetClass.selfSlotID].isCritical = isCritical;
		// Killer is flagged only when the attack effect is enabled and the attack factor ended
		// above 1; either source can mark the barrier for destruction.
		if (abilityFactor.AttackDamageEffectEnabled)
			curActionDamageInfo[targetClass.selfSlotID].isKiller = (abilityFactor.AttackDamageFactor > 1.0f);
		if (abilityFactor.DestroyBarrier || damageOverride.DestroyBarrier)
			curActionDamageInfo[targetClass.selfSlotID].isDestroyBarrier = true;
		
		// newHP tracks the target's projected HP across attackers, floored at 0, while real HP
		// drops only when the hits land.
		curActionTotalDamage += totalDamage;
		targetClass.newHP -= (int)totalDamage;
		if (targetClass.newHP <= 0) 
			targetClass.newHP = 0;
	}
	
	private IEnumerator CoStartAction() {
		// Records HP for the HP exchange damage, then resets the frame clock and hit index for
		// this action.
		hpBeforeAction = HP;
		curTime = 0.0f;
		curFrame = 0;
		curHit = 0;
		
		Animation animation = GetComponent<Animation>();
		
		animation.Stop();
		string attackName = aniName[(int)AS_AniID.ATTACK];
		// A custom animation name replaces the default attack clip; a missing clip falls back to
		// the stand clip with a warning.
		if (curAction.actionAniName != "") {
			attackName = curAction.actionAniName;
		}
		
		AnimationClip curClip = null;
		if (animation.GetClip(attackName)) {
			animation.Play(attackName);
			curClip = animation.GetClip(attackName);
		} else {
			AS_Log.Warning("ERROR to call gameObject.animation.Play("+attackName+")");
			animation.Play(aniName[(int)AS_AniID.STAND]);
			curClip = animation.GetClip(aniName[(int)AS_AniID.STAND]);
		}
		
		if (curAction.actionID != 2) {
			int randNum = UnityEngine.Random.Range(0, 100);
			
			// Action 2 never plays a voice; other actions draw 0 to 99 and speak on 0 to 25, 26
			// chances in 100.
			if (!(randNum > 25)) 
				battleMain.PlayVoice(charID, AS_VoiceType.ATTACK);
		}

		// Without hit entries only the skill is resolved, no damage plan is built, and the
		// coroutine waits for the animation to stop before finishing.
		if (curAction.hit == null) {
			CheckActionSkill();
			// Wait for end animation
			while (true) {
				yield return null;
				if (!animation.isPlaying) {
					break;
				}
			}
		} else {
			// The action lasts until the last hit's frame, plus its flight for a projectile: frame
			// 40 with moveFrame 20 gives 60 frames, two seconds.
			int maxFrame = 0;
			int maxHit = curAction.hit.Count;
			if (maxHit > 0) {
				maxFrame = curAction.hit[maxHit-1].frame;
				if (curAction.hit[maxHit-1].type == AS_HitType.SHOT_HIT)
					maxFrame += curAction.hit[maxHit-1].moveFrame;
			}
			
			// Skills are resolved before the damage plan because the hit function's override and
			// the skill type feed the calculation.
			CheckActionSkill();
			CalculateAllTargetTotalDamage();
			
			// Self, team and ally skills act on the attacker's own side; everything else targets
			// the opposite side.
			m_actionSide = oppSide;
			if (curSkillInstance != null) {
				if (curSkillInstance.skillDefine.targetType == AS_SkillTargetType.SELF ||
					curSkillInstance.skillDefine.targetType == AS_SkillTargetType.TEAM || 
					curSkillInstance.skillDefine.targetType == AS_SkillTargetType.ALLY||
					curSkillInstance.skillDefine.targetType == AS_SkillTargetType.TEAM_EXCLUDE_SELF) {
					m_actionSide = selfSide;
				}
			}
			
			// Check Pre-function
			if (maxHit == 0) {
				// With an empty hit list the pre-function fires at once; otherwise it fires as the
				// first hit does.
				if (preFunctionInstance != null)
					ProcSkillAndHPUpdateEvent(preFunctionInstance);
			}
			
			while (true) {
				yield return null;
				
				// Paused frames still yield but neither advance the clock nor fire hits.
				if (!isPause) {
					curTime += Time.deltaTime;
					curFrame = (int)(curTime * 30);
					
					// At most one hit fires per frame, so entries sharing a frame number fire on
					// consecutive frames; hit types choose between a self effect, a team visual or
					// attacks on the area.
					if (curHit < maxHit && curAction.hit[curHit].frame >= 0) 
					{
						if (curAction.hit[curHit].frame <= curFrame) {
							if (curHit == 0) {
								if (preFunctionInstance != null)
									ProcSkillAndHPUpdateEvent(preFunctionInstance);
							}
							if (curAction.hit[curHit].type == AS_HitType.SELF_EFFECT) {
								ProcSelfEffect();
							} else if (curAction.hit[curHit].type == AS_HitType.TEAM_EFFECT) {
								ProcTeamEffect(curAction);
							} else {
								ProcDirectHitShotHit(curAction, m_actionSide, targetSlotID);
							}

							if (curAction.hit[curHit].shakeID > 0) {
								battleMain.ShakeCamera(curAction.hit[curHit].shakeID);
							}
							
							if (curAction.hit[curHit].soundName != "") {
								battleMain.PlaySound(curAction.hit[curHit].soundName);
							}

							// Camera shake and sound are tied to the hit entry and fire after its
							// effect.
							++curHit;
						}
					}
					// A non-looping clip ends the action once past maxFrame and the animation has
					// stopped, or once curFrame exceeds the clip's length value; a looping clip
					// ends as soon as curFrame passes maxFrame.
					if (curClip != null && curClip.wrapMode != WrapMode.Loop) {
						if (curFrame > maxFrame) {
							if (!animation.isPlaying)
								break;
							if (curFrame > curClip.length) {
								AS_Log.Warning("CHECK: StartAction: Char: charID:"+charID+", actionID:"+curAction.actionID+" action stop by curClip.length : "+curClip.length);
								break;
							}
						}
					} else {
						if (curFrame > maxFrame) {
							break;
						}
					}
				}
			}
		}
		
		// The main skill is applied after every hit, then the post function; the debug flag skips
		// both.
		if (!AS_GlobalData.Instance.isDebugDamageNotFinalize) {
			ProcSkillAndHPUpdateEvent(curSkillInstance);
			if (postFunctionInstance != null)
				ProcSkillAndHPUpdateEvent(postFunctionInstance);
		}
		
		// Terrain state is launched against the opposite side, and a spawn request places a copy
		// of this character on its own side.
		if (curTerrainStateID != 0) {
			battleMain.LaunchTerrainState(oppSide, curTerrainStateID);
		}
			
		if (enemySpawn != null) {
			int spawnCharID = this.charID;
			battleMain.SpawnChar(selfSide, spawnCharID, enemySpawn);
		}

		if (curAction.dimBG)
			battleMain.EndOverlay();
		
		// Releases the hold taken in InternalAttack, which lets a dead target start its fade.
		--targetClass.refCount;
		targetObject = null;
		targetClass = null;
		targetSlotID = -1;
		
		// Back runs last so the fighter's state only returns to waiting or finished after all
		// effects above.
		Back();
	}
	
	/// <summary>
	/// Unpacks the array built in DoActionHit by position and damages the slot on the opposite side
	/// if the target has not vanished.
	/// </summary>
	void ShotComplete(TweenEvent e) {
		if (e.parms == null) {
			AS_Log.Error("ERROR: ShotComplete parameters is null");
			return;
		}
		
		AS_BattleCharacterClass self_char = (AS_BattleCharacterClass)((object[])e.parms)[0];
		int slot = (int)((object[])e.parms)[1];
		int totalDamage = (int)((object[])e.parms)[2];
		bool isCritical = (bool)((object[])e.parms)[3];
		bool isKiller = (bool)((object[])e.parms)[4];
		bool isDestroyBarrier = (bool)((object[])e.parms)[5];
		Vector3 end = (Vector3)((object[])e.parms)[6];
		
		// The slot is looked up on oppSide, not on m_actionSide.
		GameObject oppositeObject = battleMain.GetCharObject((int)oppSide, slot);
		if (oppositeObject != null) {
			AS_BattleCharacterClass oppositeClass = oppositeObject.GetComponent<AS_BattleCharacterClass>();
			if (oppositeClass && !oppositeClass.IsDisappear()) {
				oppositeClass.Damage(self_char, totalDamage, isCritical, isKiller, isDestroyBarrier, end);
			}
		}
	}
	
	public void Back() {
		Animation animation = GetComponent<Animation>();
		Renderer renderer = GetComponent<Renderer>();
		
		// A charge boosts only the action that follows it, so it ends as that action returns.
		ResetCharge();
		
		animation.Stop();
		animation.Play(aniName[(int)AS_AniID.STAND]);
		if (curAction.position == AS_ActionPos.NORMAL_MOVE) {
			// make shadow fly off
			shadowObject.transform.parent = null;
			
			// The run home is a 0.3 second two-point path whose first point sits a quarter of the
			// way from home toward the current position and 5 units up, giving a hop.
			float runTime = 0.3f;
			
			Vector3[] path = new Vector3[2];
			path[0] = Vector3.Lerp(originalPos, gameObject.transform.position, 0.25f) + new Vector3(0.0f, 5.0f, 0.0f);
			path[1] = originalPos;
			HOTween.To(gameObject.transform, runTime, new TweenParms()
				.Prop("position", new PlugVector3Path(path, PathType.Linear))
				.Ease(EaseType.EaseInOutSine)
				.OnComplete(BackComplete));
			
			path = new Vector3[2];
			// The detached shadow follows the same path without the lift, staying on the ground,
			// and is reattached in ShadowBackComplete.
			path[0] = Vector3.Lerp(originalPos, gameObject.transform.position, 0.25f);
			path[1] = originalPos;
			HOTween.To(shadowObject.transform, runTime, new TweenParms()
				.Prop("position", new PlugVector3Path(path, PathType.Linear))
				.Ease(EaseType.EaseInOutSine)
				.OnComplete(ShadowBackComplete));
		} else if (curAction.position ==  AS_ActionPos.FLASH_MOVE) {
			// The flash return fades out over 0.5 seconds, teleports home, then fades in over 0.3
			// seconds.
			float fadeTime = 0.5f;
			Color fadeOut = renderer.material.color;
			fadeOut.a = 0.0f;
			
			HOTween.To(renderer.material, fadeTime,
				new TweenParms().Prop("color", fadeOut).OnComplete(FlashOutBackComplete));
		} else {
			// Fighters that never moved finish their return at once.
			BackComplete();
		}
	}
	
	public void FlashOutBackComplete() {
		Renderer renderer = GetComponent<Renderer>();
		
		gameObject.transform.position = originalPos;
		
		float fadeTime = 0.3f;
		Color fadeIn = renderer.material.color;
		fadeIn.a = 1.0f;
		
		HOTween.To(renderer.material, fadeTime, 
			new TweenParms().Prop("color", fadeIn).OnComplete(FlashInBackComplete));
	}
	
	public void FlashInBackComplete() {
		BackComplete();
	}
	
	private void BackComplete() {
		// Once all actions for the turn are used the fighter is finished, except under the skill
		// debug flag, which keeps it waiting.
		if (turnActionCount >= turnActionMax) {
			if (!AS_GlobalData.Instance.isDebugSkill)
				state = AS_CharacterState.CHAR_FINISH;
			else
				state = AS_CharacterState.CHAR_WAIT;
		} else {
			state = AS_CharacterState.CHAR_WAIT;
		}
		
		// Catches HP that fell to zero during the fighter's own action, including HP costs from
		// its own skills.
		if (HP <= 0) {
			HP = 0;
			SetPlayerDeadState();
		}
	}
	
	void ShadowBackComplete() {
		if(shadowObject == null) return;
		
		shadowObject.transform.parent = gameObject.transform;
		// Reattaches the shadow just behind the fighter on its local z axis.
		shadowObject.transform.localPosition = -Vector3.forward * 0.1f;
	}
	
	/// <summary>
	/// Rolls one drop for a hit on an enemy: spark hits use the spark table, others the hit table,
	/// each updated with the attacker's bonuses before a value in 0 to totalRate is drawn.
	/// </summary>
	void ProcHitSparkDrop(AS_BattleCharacterClass sourceChar, bool isSpark) {
		
		AS_DropType type = AS_DropType.INVALID;
		int typeValue = 1;
		int stoneCount = 1;
		float randValue;
		
		if(isSpark) {
			if(enemyDefine.sparkDrop != null) {
				enemyDefine.sparkDrop.UpdateRateTable(sourceChar.sparkMoneyDropUp, sourceChar.sparkSoulDropUp, sourceChar.sparkSStoneDropUp, sourceChar.sparkRStoneDropUp);
				
				randValue = UnityEngine.Random.Range(0f, enemyDefine.sparkDrop.totalRate);
				AS_Log.Log ("###1 Spark drop: totalRate: " + enemyDefine.sparkDrop.totalRate + " randValue: " + randValue);
				// Scans cumulative thresholds from index 1 and takes the first at or above the
				// draw; stone types roll a count with max + 1 because integer Random.Range
				// excludes its upper bound, so 2 to 4 uses Range(2, 5).
				for(int i = 1; i < AS_SparkDropDefine.TABLE_SIZE; ++i) {
					if(randValue <= enemyDefine.sparkDrop.rateTable[i]) {
						type = AS_SparkDropDefine.typeTable[i];
						AS_Log.Log ("###1 Spark drop: type: " + type);
						if(type == AS_DropType.BS_STONE) {
							stoneCount = UnityEngine.Random.Range(enemyDefine.sparkDrop.bigSkillStoneMin, enemyDefine.sparkDrop.bigSkillStoneMax + 1);
						} else if (type == AS_DropType.BR_STONE) {
							stoneCount = UnityEngine.Random.Range(enemyDefine.sparkDrop.bigRecoverStoneMin, enemyDefine.sparkDrop.bigRecoverStoneMax + 1);
						}
						break;
					}
				}
			}
		} else {
			if(enemyDefine.hitDrop != null) {
				enemyDefine.hitDrop.UpdateRateTable(sourceChar.hitMoneyDropUp, 0, sourceChar.hitSStoneDropUp, sourceChar.hitRStoneDropUp);
				
				randValue = UnityEngine.Random.Range(0f, enemyDefine.hitDrop.totalRate);
				
				for(int i = 1; i < AS_HitDropDefine.TABLE_SIZE; ++i) {
					if(randValue <= enemyDefine.hitDrop.rateTable[i]) {
						type = AS_HitDropDefine.typeTable[i];
						if(type == AS_DropType.S_STONE) {
							stoneCount = UnityEngine.Random.Range(enemyDefine.hitDrop.skillStoneMin, enemyDefine.hitDrop.skillStoneMax + 1);
						} else if (type == AS_DropType.R_STONE) {
							stoneCount = UnityEngine.Random.Range(enemyDefine.hitDrop.recoverStoneMin, enemyDefine.hitDrop.recoverStoneMax + 1);
						}
						break;
					}
				}
			}
		}

		// Money, soul and exp take their amount from the quest prediction; other types keep 1.
		if (type == AS_DropType.MONEY) {
			typeValue = AS_QuestPrediction.Instance.drop.money;
		} else if(type == AS_DropType.SOUL) {
			typeValue = AS_QuestPrediction.Instance.drop.soul;
		} else if (type == AS_DropType.EXP) {
			typeValue = AS_QuestPrediction.Instance.drop.exp;
		}

		if(type != AS_DropType.INVALID)
			battleMain.SpawnDrop((int)type, typeValue, stoneCount, gameObject.transform.position);
	}

	// Apply damage and other side effects from attack of sourceChar
	public void Damage(AS_BattleCharacterClass sourceChar, float sourceDamage, bool isCritical, bool isKiller, bool isDestroyBarrier, Vector3 pos) {
		// Damage arrives as a float; values above int.MaxValue are clamped and the rest rounded by
		// Convert.ToInt32, which rounds 2.5 down to 2.
		int damage;
		if (sourceDamage > MAX_DAMAGE)
			damage = (int)MAX_DAMAGE;
		else
			damage = System.Convert.ToInt32(sourceDamage);
		
		Animation animation = GetComponent<Animation>();
		float curTime = Time.realtimeSinceStartup;

		// In a no-action state the animation is disabled by FinalizeAttribute, so the fighter
		// shakes instead of playing the hit clip.
		if (IsNoActionState()) {
			Shake(0.2f, 0.5f);
		} else {
			animation.Stop();
			
			animation.Play(aniName[(int)AS_AniID.GET_HIT]);
			StartCoroutine(WaitPlayingGetHit());
		}
		
		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		if (!isEditing) {
			bool recalculateBuffState = false;
			if (barrier > 0) {
				// A barrier-breaking hit removes all barrier and takes full damage to HP.
				if (isDestroyBarrier) {
					barrier = 0;
					HP -= damage;
				} else {
					// Otherwise the barrier absorbs first and 70 percent of the overflow reaches
					// HP: barrier 100 against 300 damage leaves barrier -200, so HP loses 140.
					barrier -= damage;
					if (barrier < 0) {
						HP -= (int)(barrier * -1 * 0.7f);
						barrier = 0;
					}
				}
				if (barrier <= 0)
					recalculateBuffState = true;
			} else
				HP -= damage;
			AS_Log.Log(">>>>> CharID: "+charID+" Damage: "+damage+" barrier: "+barrier+" HP: "+HP);
			
			// HP below zero is added to curOverkill before clamping, then the dead state is
			// entered with the animation re-enabled.
			if (HP <= 0) {
				curOverkill -= HP;
				HP = 0;
				if (!animation.enabled)
					animation.enabled = true;
				
				SetPlayerDeadState();
			}
			
			if (recalculateBuffState)
				UpdateBarrier();
			
			if (selfSide == AS_Side.ENEMY_SIDE) {
				bool isSpark = false;
				float x = gameObject.transform.position.x;
				float y = gameObject.transform.position.y + 5;
				float z = gameObject.transform.position.z;
				
				// Uses lastDamageTime from the previous hit, which this call refreshes only at its
				// end.
				if (curTime <= lastDamageTime + SPARK_TIME) {
					battleMain.SpawnHitText(AS_HitTextType.FUSION, x, y, z, false);
					isSpark = true;
				}
				
				// Overkill is checked once per life; the effect plays when an overkill drop
				// exists, and rewards spawn only for a positive overkill ID.
				if (!isOverkill && curOverkill >= enemyDefine.overKill) {
					isOverkill = true;
					battleMain.SpawnHitText(AS_HitTextType.OVERKILL, x, y+2, z, false);
					if (enemyConfig.overkillDrop != null) {
						battleMain.PlayOverkillEffect();
						
						if (enemyConfig.overkillDrop.overkillID > 0) {
							battleMain.AddOverkillSuccess(enemyConfig.overkillDrop.overkillID);
							SpawnDeadOverkillDrop(enemyConfig.overkillDrop, true);
						}
				
					}
				}
				
				ProcHitSparkDrop(sourceChar, isSpark);
			}
		
			if (isCritical)
				battleMain.SpawnHitText(AS_HitTextType.CRITICAL, pos.x, pos.y, pos.z, false);
			
			if (isKiller)
				SpawnParticleEffect(AS_BattleMainBaseClass.KILLER_EFFECT, new Vector3(0.0f, 3.0f, 0.0f));
			
			if (selfSide == AS_Side.ENEMY_SIDE) {
				
				// The damage dealt is added to the side's running checksum counters in
				// AS_GlobalData.
				AS_GlobalData.Instance.enemyChecksum1 += damage;
				AS_GlobalData.Instance.enemyChecksum2 += damage;

				battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
			} else {
				
				AS_GlobalData.Instance.playerChecksum1 += damage;
				
				battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
				battleMain.ShakeButton(selfSlotID);
				
				if (abilityFactor.defenceHitAddSP > 0)
					AddSP(abilityFactor.defenceHitAddSP);				
			}
		}
		
		// Player attackers gain SP per landed hit when their ability grants it, whichever side was
		// hit.
		if (sourceChar.selfSide == AS_Side.PLAYER_SIDE) {
			if (sourceChar.abilityFactor.attackHitAddSP > 0)
				sourceChar.AddSP(sourceChar.abilityFactor.attackHitAddSP);
		}
		
		battleMain.SpawnHitNum(damage, gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z, isCritical);
		
		lastDamageTime = curTime;
		
		// Reflection sends damage times damageReflection times the attacker's reflectDamageFactor
		// back through ReflectDamage, which never calls Damage, so reflections do not bounce
		// again.
		if (damageReflection > 0) {
			sourceChar.ReflectDamage(this, (((float)damage) * damageReflection * sourceChar.reflectDamageFactor));
		}
	}

	// Apply reflected damage from sourceChar
	public void ReflectDamage(AS_BattleCharacterClass sourceChar, float sourceDamage) {
		
		// Reflected damage follows the same barrier rule, but the barrier is never destroyed and
		// there is no hit animation, spark, overkill or drop.
		bool isDestroyBarrier = false;
		
		int damage = 0;
		if (sourceDamage > MAX_DAMAGE)
			damage = (int)MAX_DAMAGE;
		else
			damage = System.Convert.ToInt32(sourceDamage);
		
		float curTime = Time.realtimeSinceStartup;

		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		if (!isEditing) {
			
			bool recalculateBuffState = false;
			if (barrier > 0) {
				if (isDestroyBarrier) {
					barrier = 0;
					HP -= damage;
				} else {
					barrier -= damage;
					if (barrier < 0) {
						HP -= (int)(barrier * -1 * 0.7f);
						barrier = 0;
					}
				}
				if (barrier <= 0)
					recalculateBuffState = true;
			} else {
				HP -= damage;
			}
			
			AS_Log.Log(">>>>> CharID: "+charID+" Reflect Damage: "+damage+" barrier: "+barrier+ " HP: "+HP);
			
			// Reflected damage cannot kill: HP stops at 1.
			if (HP <= 0) {
				HP = 1;
			}
			
			if (recalculateBuffState)
				UpdateBarrier();
			
			if (selfSide == AS_Side.ENEMY_SIDE) {
				AS_GlobalData.Instance.enemyChecksum1 += damage;
				AS_GlobalData.Instance.enemyChecksum2 += damage;

				battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
				
			} else {

				AS_GlobalData.Instance.playerChecksum1 += damage;

				battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
				battleMain.ShakeButton(selfSlotID);
				if (abilityFactor.defenceHitAddSP > 0)
					AddSP(abilityFactor.defenceHitAddSP);
			}
		}
		
		if (sourceChar.selfSide == AS_Side.PLAYER_SIDE) {
			if (sourceChar.abilityFactor.attackHitAddSP > 0)
				sourceChar.AddSP(sourceChar.abilityFactor.attackHitAddSP);
		}
		
		battleMain.SpawnReflectHitNum(damage, gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
		
		lastDamageTime = curTime;
	}
	
	/// <summary>
	/// Runs once per death: the guard skips repeat calls while already dead, clearing buffs,
	/// attributes, barrier and every body effect before updating the buff icons.
	/// </summary>
	private void SetPlayerDeadState() {
		if (state != AS_CharacterState.CHAR_DEAD) {
			state = AS_CharacterState.CHAR_DEAD;
			
			ClearSuperSkillInstance();
			ResetAttribute();
			previousEffectIDList.Clear();
			barrier = 0;
			barrierEffect = 1;
			
			if (bodyEffectObject != null) {
				battleMain.StopBodyEffectObject(bodyEffectObject);
				bodyEffectObject = null;
			}
			
			if (barrierEffectObject != null) {
				battleMain.StopBodyEffectObject(barrierEffectObject);
				barrierEffectObject = null;
			}
			
			foreach(KeyValuePair<int, GameObject> kvp in commonEffectObjectMap) {
				battleMain.StopBodyEffectObject(kvp.Value);
			}
			commonEffectObjectMap.Clear();
			
			battleMain.UpdateBuffIcon(this);
			
			// A dead player fighter loses its action and pressure buttons but keeps the move
			// button enabled.
			if (selfSide == AS_Side.PLAYER_SIDE) {
				battleMain.EnablePlayerButton(selfSlotID, false);
				battleMain.EnablePlayerButtonMove(selfSlotID, true);
				
				battleMain.EnablePlayerButtonPressure(selfSlotID, false);
				battleMain.OnCharDisable(this);
			}
			
			// Lets the battle react to this character's death through its mother-kill spawn check.
			battleMain.CheckMotherKillSpawn(selfSide, charID);
		}
	}
	
	IEnumerator WaitPlayingGetHit() {
		Animation animation = GetComponent<Animation>();
		
		while (true) {
			yield return null;
			
			// Polls each frame until the hit clip ends, then returns to the stand pose unless the
			// fighter died meanwhile.
			if (!animation.IsPlaying("GetHit")) break;
		}
		
		animation.Stop("GetHit");
		if (state != AS_CharacterState.CHAR_DEAD)
			animation.Play(aniName[(int)AS_AniID.STAND]);
	}

	/// <summary>
	/// Input is allowed only for a living, waiting fighter free of no-action states.
	/// </summary>
	public override bool CanInputAction() {
		return (HP > 0 && state == AS_CharacterState.CHAR_WAIT && !IsNoActionState());
	}
	
	public override AS_ActionDefine GetCurAction() {
		return curAction;
	}
	
	public bool NotDead() {
		return state != AS_CharacterState.CHAR_DEAD && HP > 0;
	}
	
	/// <summary>
	/// Vanished means the death fade has run to its end; IsDying covers the frames in between while
	/// HP is zero.
	/// </summary>
	public bool IsDisappear() {
		if (xScale <= 0.0f)
			return true;
		else
			return false;
	}
	
	public bool IsDying() {
		if ((xScale < 1.0f && xScale > 0.0f) && HP <= 0) {
			return true;
		}
		else {
			return false;
		}
	}
	
	public void Pause() {
		Animation animation = GetComponent<Animation>();
		
		isPause = true;
		
        // Freezes every clip by zeroing its speed; Resume restores the speeds saved in Start.
        System.Collections.IEnumerator it = animation.GetEnumerator();
        while (it.MoveNext()) {
            AnimationState anim_state = (AnimationState)it.Current;
			anim_state.speed = 0.0f;
		}
	}
	
	public void Resume() {
		Animation animation = GetComponent<Animation>();
		
		isPause = false;
		
		int i = 0;
        System.Collections.IEnumerator it = animation.GetEnumerator();
        while (it.MoveNext()) {
            AnimationState anim_state = (AnimationState)it.Current;
			anim_state.speed = originalSpeed[i];
			++i;
		}
	}
	
	public bool CanAddSP() {
		
		if (state == AS_CharacterState.CHAR_DEAD)
			return false;
		else
			return true;
	}
	
	public bool IsSPFull() {
		return SP >= MaxSP;
	}
	
	public bool CanSubSP(int _sp) {
		if (state == AS_CharacterState.CHAR_DEAD)
			return false;
		else
			return _sp <= SP;
	}
	
	/// <summary>
	/// Clamps SP to 0 to MaxSP, so a negative value subtracts without going below zero, and
	/// refreshes the SP bar for the fighter's slot.
	/// </summary>
	public override void AddSP(int val) {
		SP += val;
		if (SP > MaxSP) {
			SP = MaxSP;
		} else if (SP < 0) {
			SP = 0;
		}
		
		battleMain.SetAllySP(selfSlotID, SP, MaxSP);
	}
	
	/// <summary>
	/// Filling SP also marks the button full and plays the SP full particle.
	/// </summary>
	public override void FillSP() {
		SP = MaxSP;
		battleMain.SetAllySP(selfSlotID, SP, MaxSP);
		battleMain.SetButtonSPFull(selfSlotID);
		SpawnParticleEffect(AS_BattleMainBaseClass.SP_FULL_EFFECT, new Vector3(0.0f, 0.0f, 0.0f));
	}
	
	public void ClearSP() {
		SP = 0;
		battleMain.SetAllySP(selfSlotID, SP, MaxSP);
	}

	public bool CanAddHP() {
		if (state == AS_CharacterState.CHAR_DEAD)
			return false;
		else
			return true;
	}
	
	public bool IsHPFull() {
		return HP >= MaxHP;
	}
	
	/// <summary>
	/// Restores full HP and empty SP, then rebuilds attributes through OnHPEvent.
	/// </summary>
	public void ResetHPSP() {
		SP = 0;
		HP = MaxHP;
		
		OnHPEvent();
	}
	
	/// <summary>
	/// A raid boss keeps its shared HP: the base and current maximum are both set to the given
	/// maximum and HP to the given value.
	/// </summary>
	public void ResetRaidBossHPSP(int raidBossHP, int raidBossMaxHP) {
		baseAttr.MaxHP = raidBossMaxHP;
		MaxHP = raidBossMaxHP;
		SP = 0;
		HP = raidBossHP;
		
		OnHPEvent();
	}
	
	/// <summary>
	/// Healing is ignored for the dead; HP is clamped to 0 to MaxHP, the bar refreshed and a heal
	/// number shown near the fighter.
	/// </summary>
	public override void AddHP(int val) {
		if (!CanAddHP())
			return;
		
		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		HP += val;
		if (HP > MaxHP) {
			HP = MaxHP;
		} else if (HP < 0) {
			HP = 0;
		}
		
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		} else {
			battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
		}
		
		float x = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
		float y = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
		float z = gameObject.transform.position.z;

		battleMain.SpawnHealNum(val, x, y, z);
		
		// newHP is synced before and after OnHPEvent because FinalizeAttribute can change HP again
		// by clamping or death.
		newHP = HP;
		OnHPEvent();
		
		newHP = HP;
	}
	
	/// <summary>
	/// Same steps as AddHP.
	/// </summary>
	public override void RegenAddHP(int val) {
		if (!CanAddHP())
			return;
		
		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		HP += val;
		if (HP > MaxHP) {
			HP = MaxHP;
		} else if (HP < 0) {
			HP = 0;
		}
		
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		} else {
			battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
		}
		
		float x = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
		float y = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
		float z = gameObject.transform.position.z;
		
		battleMain.SpawnHealNum(val, x, y, z);
		
		newHP = HP;
		OnHPEvent();
		
		newHP = HP;
	}
	
	/// <summary>
	/// HP is floored at 0 without entering death here; the FinalizeAttribute run through OnHPEvent
	/// detects zero HP and calls SetPlayerDeadState.
	/// </summary>
	public override void SubHP(int val) {
		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		HP -= val;
		if (HP <= 0)
			HP = 0;

		if (selfSide == AS_Side.PLAYER_SIDE) {
			AS_GlobalData.Instance.playerChecksum1 += val;
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		} else {
			AS_GlobalData.Instance.enemyChecksum1 += val;
			AS_GlobalData.Instance.enemyChecksum2 += val;
			battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
		}
		
		float x = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
		float y = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
		float z = gameObject.transform.position.z;

		battleMain.SpawnHitNum(val, x, y, z, false);
		
		newHP = HP;
		OnHPEvent();
		
		newHP = HP;
	}
	
	public override void AddAccumulatedPoison(int val) {
		accumulatedPoison += val;
	}
	
	/// <summary>
	/// Poison and bleed damage: HP is not clamped and no OnHPEvent runs, so HP can stay below zero
	/// until the next FinalizeAttribute turns it into overkill and death.
	/// </summary>
	public override void AbnormalSubHP(int val, ulong abnormalState, float textSize) {
		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		HP -= val;
		
		if (selfSide == AS_Side.PLAYER_SIDE) {
			AS_GlobalData.Instance.playerChecksum1 += val;
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		} else {
			AS_GlobalData.Instance.enemyChecksum1 += val;
			AS_GlobalData.Instance.enemyChecksum2 += val;
			battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
		}
		
		float x = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
		float y = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
		float z = gameObject.transform.position.z;

		if (abnormalState == AS_Modifier.POISON)
			battleMain.SpawnPoisonNum(val, x, y, z, textSize);
		else
			battleMain.SpawnBleedNum(val, x, y, z, textSize);
		
		newHP = HP;
	}
	
	/// <summary>
	/// Sets HP to a percentage of MaxHP: 25 percent of 3000 gives 750; zero kills, and a positive
	/// value revives a dead fighter, whose 20 percent revival HP is then overwritten.
	/// </summary>
	public override void SetHPPercentage(float percentage) {
		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		HP = (int)(MaxHP * percentage / 100);
		if (HP <= 0) {
			HP = 0;
			SetPlayerDeadState();
		} else {
			if (state == AS_CharacterState.CHAR_DEAD) {
				Revive(false);
				HP = (int)(MaxHP * percentage / 100);
			}
		}

		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		} else {
			battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
		}
		newHP = HP;
		OnHPEvent();
		
		newHP = HP;
	}
	
	/// <summary>
	/// Recovery heals RStoneFactor * factor * Hel / 4: Hel 800 with factor 1 and default
	/// RStoneFactor heals 200, capped at MaxHP, shown on the ally HP bar.
	/// </summary>
	public void AddRecover(float factor) {
		
		if (!CanAddHP())
			return;
		
		int val = (int)(RStoneFactor * factor * (float)Hel/4.0f);
		
		HP += val;
		if (HP > MaxHP)
			HP = MaxHP;
		
		battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		
		float x = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
		float y = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
		float z = gameObject.transform.position.z;
		
		battleMain.SpawnHealNum(val, x, y, z);
		
		newHP = HP;
		OnHPEvent();
		
		newHP = HP;
	}
	
	public void Charge() {
		// Charging uses an action like an attack does, and isCharge boosts the next damage
		// calculation until Back resets it.
		++turnActionCount;
		isCharge = true;
		
		if (turnActionCount >= turnActionMax) {
			if (!AS_GlobalData.Instance.isDebugSkill)
				state = AS_CharacterState.CHAR_FINISH;
			else
				state = AS_CharacterState.CHAR_WAIT;
		} else {
			state = AS_CharacterState.CHAR_WAIT;
		}

		float x = gameObject.transform.position.x;
		float y = gameObject.transform.position.y + 3;
		float z = gameObject.transform.position.z;
		
		battleMain.SpawnHitText(AS_HitTextType.CHARGE, x, y, z, false);
	}
	
	public void ResetCharge() {
		isCharge = false;
	}
	
	public void UpdateOriginalPos() {
		originalPos = base.transform.position;
	}
	
	// Attribute
	
	public void InitAttribute(AS_LevelStat stat, AS_CharData charData) {
		// Builds the player's base stats from level stat, bonuses and weapons, picks the break
		// skill for action 2, then resets current attributes and fills HP.
		AS_SyncRateDefine syncRateDefine = AS_SyncRateTable.instance.Find(charData.ID);
		
		baseAttr.skillLevel = charData.skillLevel;
		
		AS_LevelStat weaponStat = new AS_LevelStat();
		weaponabilityList.Clear();
		if(AS_GlobalData.Instance.charWeaponEnabled && charData.weaponSlot != null) {
			// Only the first two weapon slots count; positive IDs with data add their stats and
			// abilities.
			for(int i = 0; i < charData.weaponSlot.Length && i < 2; ++i) {
				int wid = charData.weaponSlot[i];
				if(wid > 0) {
					MS_WeaponData weaponData = AS_GlobalData.Instance.GetWeaponData(wid);
					if(weaponData != null) {
						AS_LevelStat ls = weaponData.GetFinishStat(charData);
						weaponStat.HP += ls.HP;
						weaponStat.ATK += ls.ATK;
						weaponStat.DEF += ls.DEF;
						weaponStat.HEL += ls.HEL;
					
						List<int> wabilist = weaponData.GetFinishAbility(charData);
						if(wabilist.Count > 0)
							weaponabilityList.AddRange(wabilist);
					}
				}
			}
		}
		
		// The sync-rate ability is on only when the definition has some second-tier maximum and
		// every second-tier bonus has reached its maximum.
		if(AS_GlobalData.Instance.syncRateUI2Enabled) {
			if(syncRateDefine.maxAddHp2 > 0 || syncRateDefine.maxAddAtk2 > 0 || syncRateDefine.maxAddDef2 > 0 || syncRateDefine.maxAddHel2 > 0) {
				haveSyncRateAbility = true;
				
				if (charData.addHp2 < syncRateDefine.maxAddHp2 ||
					charData.addAtk2 < syncRateDefine.maxAddAtk2 ||
					charData.addDef2 < syncRateDefine.maxAddDef2 ||
					charData.addHel2 < syncRateDefine.maxAddHel2)
					haveSyncRateAbility = false;
			} else
				haveSyncRateAbility = false;
		}
		
		// Second-tier bonuses join the stats only with the second sync UI enabled; a MaxHP of zero
		// or less is forced to 1 and logged.
		if(AS_GlobalData.Instance.syncRateUI2Enabled)
			baseAttr.MaxHP = stat.HP + charData.addHp + charData.addHp2 + weaponStat.HP;
		else
			baseAttr.MaxHP = stat.HP + charData.addHp + weaponStat.HP;

        if (baseAttr.MaxHP <= 0)
        {
            baseAttr.MaxHP = 1;
            AS_Log.Error("ERROR: InitAttribute player: charID: " + charID + " UID: " + UID + " level: " + level + " HP is 0");
        }

		if(AS_GlobalData.Instance.syncRateUI2Enabled) {
			baseAttr.Atk = stat.ATK + charData.addAtk + charData.addAtk2 + weaponStat.ATK;
			baseAttr.Def = stat.DEF + charData.addDef + charData.addDef2 + weaponStat.DEF;
			baseAttr.Hel = stat.HEL + charData.addHel + charData.addHel2 + weaponStat.HEL;
		} else {
			baseAttr.Atk = stat.ATK + charData.addAtk + weaponStat.ATK;
			baseAttr.Def = stat.DEF + charData.addDef + weaponStat.DEF;
			baseAttr.Hel = stat.HEL + charData.addHel + weaponStat.HEL;
		}
		
		baseAttr.MaxSP = charDefine.SP;
		
		// Each break level adds its per-level stat bonus once: breakHp 100 at level 3 adds 300.
		if (charData.breakMaxSync > 0) {
			baseAttr.MaxHP += syncRateDefine.breakHp * charData.breakMaxSync;
			baseAttr.Atk += syncRateDefine.breakAtk * charData.breakMaxSync;
			baseAttr.Def += syncRateDefine.breakDef * charData.breakMaxSync;
			baseAttr.Hel += syncRateDefine.breakHel * charData.breakMaxSync;
			
			// The break skill is picked by level, and levels past the list use its last entry:
			// level 3 with two entries uses breakSkill[1].
			if(charData.breakMaxSync <= syncRateDefine.breakSkill.Count)
				action2SkillID = syncRateDefine.breakSkill[charData.breakMaxSync-1];
			else
				action2SkillID = syncRateDefine.breakSkill[syncRateDefine.breakSkill.Count-1];
		} else {
			action2SkillID = charDefine.skill;
		}
		
		ResetAttribute();
		
		SP = 0;
		HP = MaxHP;
		newHP = HP;
		
		barrier = 0;
		limitBuffStateCurCount = 0;
	}
	
	/// <summary>
	/// Enemy stats come from the define; a raid level with a growth table adds linearly to HP, Atk
	/// and Def (HP 1000, growth 50, level 4 gives 1200) but not Hel.
	/// </summary>
	public void InitAttribute(AS_EnemyDefine enemyDefine, int raidQuestLevel, AS_EnemyStatGrowth statGrowth) {
		baseAttr.skillLevel = 1;
		
		baseAttr.MaxHP = enemyDefine.hp;

        if (baseAttr.MaxHP <= 0)
        {
            baseAttr.MaxHP = 1;
            AS_Log.Error("ERROR: InitAttribute enemy: charID: " + charID + " UID: " + UID + " level: " + level + " HP is 0");
        }

		baseAttr.Atk = enemyDefine.atk;
		baseAttr.Def = enemyDefine.def;
		baseAttr.Hel = enemyDefine.hel;
		
		baseAttr.MaxSP = 0;
		
		if (raidQuestLevel > 0 && statGrowth != null ) {
			baseAttr.MaxHP += statGrowth.hp * raidQuestLevel;
			baseAttr.Atk += statGrowth.atk * raidQuestLevel;
			baseAttr.Def += statGrowth.def * raidQuestLevel;
		}
		
		action2SkillID = charDefine.skill;
		
		ResetAttribute();
		
		SP = 0;
		HP = MaxHP;
		newHP = HP;
		
		barrier = 0;
		limitBuffStateCurCount = 0;
	}
	
	/// <summary>
	/// Copies base stats into current ones and restores every modifier field to its default;
	/// FinalizeAttribute calls it before layering modifiers again.
	/// </summary>
	public void ResetAttribute() {
		MaxHP = baseAttr.MaxHP;
		Atk = baseAttr.Atk;
		Def = baseAttr.Def;
		Hel = baseAttr.Hel;
		
		// Skill level lowers the SP needed: base 10 at skill level 3 gives MaxSP 8.
		MaxSP = baseAttr.MaxSP - baseAttr.skillLevel + 1;
		
		DamageFactor = AS_Attribute.DamageFactor;
		AttackDamageFactor = AS_Attribute.AttackDamageFactor;
		criticalRate = AS_Attribute.criticalRate;
		damageReflection = AS_Attribute.damageReflection;
		
		criticalPower = AS_Attribute.criticalPower;
		chargePower = AS_Attribute.chargePower;
		chargeDefenceFactor = AS_Attribute.chargeDefenceFactor;
		
		poisonDamageFactor = AS_Attribute.poisonDamageFactor;
		bleedDamageFactor = AS_Attribute.bleedDamageFactor;
		
		reflectDamageFactor = AS_Attribute.reflectDamageFactor;
		
		sparkMoneyDropUp = 0;
		sparkSoulDropUp = 0;
		sparkSStoneDropUp = 0;
		sparkRStoneDropUp = 0;
		hitMoneyDropUp = 0;
		hitSStoneDropUp = 0;
		hitRStoneDropUp = 0;
		
		RStoneFactor = 1.0f;
		
		buffState = 0;
		resistState = 0;
		resistTerrainState = 0;
		limitBuffState = 0;
		limitBuffStateMaxCount = 0;
		
		normalAction = 1;
		normalSkill = 0;
		
		mode = 0;
		
		commonEffectIDList.Clear();
		
		attackRaceDefOverrideList.Clear();
	}

	/// <summary>
	/// Applies always-on modifiers for one processing stage: global skills, the self terrain skill
	/// and the terrain modifier only for players, terrain states for everyone, then lasting and
	/// per-turn support instances.
	/// </summary>
	void FinalizeApplySkill(AS_ModifierProcessOrder processOrder) {
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.ApplyGlobalSkillAlwaysModifier(this, processOrder);
			
			if (selfTerrainSkill != null)
				selfTerrainSkill.ApplyAlways(this, processOrder);
			
			if (terrainModifier != null)
				if(terrainModifier.processOrder == processOrder)
					terrainModifier.Apply(null, this, 0);
		}
		
		battleMain.ApplyTerrainStateAlwaysModifier(this, processOrder);
		
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			if (ss.GetApplyType() == AS_SkillApplyType.FOREVER ||
				ss.GetApplyType() == AS_SkillApplyType.TURN)
			{
				ss.ApplyAlways(this, processOrder);
			}
		}
	}

	/// <summary>
	/// ORs the buff-state bits of every lasting or per-turn instance whose condition currently
	/// holds.
	/// </summary>
	void FinalizeApplySuperSkillBuffState() {
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			if (ss.GetApplyType() == AS_SkillApplyType.FOREVER ||
				ss.GetApplyType() == AS_SkillApplyType.TURN)
			{
				if(ss.ConditionValid(this)) 
					buffState = buffState | ss.GetBuffStateType();
			}
		}
	}

	
	/// <summary>
	/// Applies ALWAYS abilities that pass their rate roll and self condition for one stage.
	/// </summary>
	void FinalizeApplyAbility(AS_ModifierProcessOrder processOrder) {
		foreach(AS_AbilityDefine ability in abilityList) {
			if(ability.applyType == AS_AbilityApplyType.ALWAYS) {
				if(ability.CheckRate()) {
					if(ability.ConditionValid(this, this)) {
						ability.ApplyAlways((AS_BattleCharacterBaseClass)this, processOrder);
						ability.ApplyOnce(this);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilds attributes in a fixed order: reset, pre-process skills and abilities, buff states
	/// from terrain and instances, normal stage, then post-process skills; HP, SP, effects and
	/// buttons are synced afterwards.
	/// </summary>
	public void FinalizeAttribute() {
		if (isEditing)
			return;

		int beforeMaxHP = MaxHP;
		int beforeHP = HP;
		int beforeOverkill = curOverkill;
		
		int beforeMaxSP = MaxSP;
		int beforeMode = mode;
		
		// The common effect IDs are snapshotted first because ResetAttribute clears the list and
		// the modifiers add IDs back, which lets the diff below add and remove only what changed.
		previousEffectIDList.Clear();
		foreach(int cid in commonEffectIDList) {
			int effectID = cid;
			previousEffectIDList.Add(effectID);
		}
		
		ResetAttribute();
		
		FinalizeApplySkill(AS_ModifierProcessOrder.PRE_PROCESS);
		FinalizeApplyAbility(AS_ModifierProcessOrder.PRE_PROCESS);
		
		battleMain.ApplyTerrainStateBuffState(this);
		FinalizeApplySuperSkillBuffState();
		
		FinalizeApplySkill(AS_ModifierProcessOrder.NORMAL);
		FinalizeApplyAbility(AS_ModifierProcessOrder.NORMAL);
		
		FinalizeApplySkill(AS_ModifierProcessOrder.POST_PROCESS);
		
		bool refreshUI = false;
		//HP------------------------------
		if (HP > MaxHP) {
			// HP above a lowered MaxHP is cut down; HP at or below zero becomes overkill and
			// death.
			HP = MaxHP;
			refreshUI = true;
		}
		else if (HP <= 0) {
			curOverkill -= HP;
			HP = 0;
			refreshUI = true;
			SetPlayerDeadState();
		}
		
		// The HP bar refreshes when HP or MaxHP changed.
		if (beforeHP != HP)
			refreshUI = true;
		else if (beforeMaxHP != MaxHP)
			refreshUI = true;
		
		if (refreshUI) {
			if (selfSide == AS_Side.PLAYER_SIDE) {
				battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
			} else {
				battleMain.SetTargetHPBar(this, selfSlotID, beforeHP, HP, MaxHP, barrier, element1, beforeOverkill, curOverkill, enemyDefine.overKill);
			}
		}
		//HP----------------------
		
		//SP------------------------------
		if (beforeMaxSP != MaxSP) {
			// SP is only clamped and redrawn when MaxSP changed.
			if (SP > MaxSP)
				SP = MaxSP;
			if (selfSide == AS_Side.PLAYER_SIDE) {
				battleMain.SetAllySP(selfSlotID, SP, MaxSP);
			}
		}
		//SP------------------------------
		
		
		//Body Effect------------------------
		if (beforeMode != mode) {
			// The mode effect is respawned only when the mode value changed.
			SetBodyEffectObject(mode);
		}
		//Body Effect------------------------
		
		//erase and re-create barrier effect--------------------
		UpdateBarrier();
		//erase and re-create barrier effect--------------------
		
		
		
		//Common Body Effect------------------------
		if (commonEffectIDList.Count > 0) {
			AS_Log.Log("commonEffectIDList.Count: "+commonEffectIDList.Count);
		}
		
		// search for removed
		foreach(int pid in previousEffectIDList) {
			// IDs no longer present lose their effect; new IDs below gain one.
			int effectID = pid;
			if (!commonEffectIDList.Contains(effectID)) {
				RemoveCommonBodyEffectObject(effectID);
			}
		}
		
		// search for added
		foreach(int cid in commonEffectIDList) {
			int effectID = cid;
			if (!previousEffectIDList.Contains(effectID)) {
				AddCommonBodyEffectObject(effectID);
			}
		}
		//Common Body Effect------------------------
		
		
		Animation animation = GetComponent<Animation>();
		// ATTRIBUTE CONSTRAINTS CHECK------------------
		
		if (IsNoActionState()) {
			// In a no-action state the fighter is forced to its stand pose and its animation
			// disabled; otherwise animation is switched back on.
			AS_Log.Log("###1 CharID: "+charID+" Set PARALYSIS");
			
			animation.Stop();
			animation.Play(aniName[(int)AS_AniID.STAND]);
			animation.enabled = false;
		} else {
			animation.enabled = true;
		}		
		
		// Player buttons follow current state: action input, skill unless NO_SKILL, move unless
		// NO_MOVE, pressure shown while PRESSURE is set.
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.EnablePlayerButton(selfSlotID, CanInputAction());
			battleMain.EnablePlayerButtonSkill(selfSlotID, !HaveAbnormalState(AS_Modifier.NO_SKILL));
			battleMain.EnablePlayerButtonMove(selfSlotID, !HaveAbnormalState(AS_Modifier.NO_MOVE));
			battleMain.EnablePlayerButtonPressure(selfSlotID, HaveAbnormalState(AS_Modifier.PRESSURE));
		}
	}
	
	/// <summary>
	/// Ensures the barrier visual matches the barrier value without respawning one that already
	/// exists.
	/// </summary>
	public void UpdateBarrier() {
		if (barrier > 0) {
			if(barrierEffectObject == null)
				SetBarrierEffectObject(barrierEffect);
		} else {
			if(barrierEffectObject != null)
				SetBarrierEffectObject(0);
		}
	}

	/// <summary>
	/// Per-turn effects for global skills (players only), terrain states, every support instance
	/// and passing ALWAYS abilities.
	/// </summary>
	public void ApplyTurnSkill() {
		
		if (selfSide == AS_Side.PLAYER_SIDE)
			battleMain.ApplyGlobalSkillTurnModifier(this);
		
		battleMain.ApplyTerrainStateTurnModifier(this);
		
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			ss.ApplyTurn(this);
		}
		
		foreach(AS_AbilityDefine ability in abilityList) {
			if(ability.applyType == AS_AbilityApplyType.ALWAYS) {
				if(ability.CheckRate()) {
					if(ability.ConditionValid(this, this)) {
						ability.ApplyTurn(this);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same sources as ApplyTurnSkill but for the per-section effects.
	/// </summary>
	public void ApplySectionSkill() {
		
		if (selfSide == AS_Side.PLAYER_SIDE)
			battleMain.ApplyGlobalSkillSectionModifier(this);
		
		battleMain.ApplyTerrainStateSectionModifier(this);
		
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			ss.ApplySection(this);
		}
		
		foreach(AS_AbilityDefine ability in abilityList) {
			if(ability.applyType == AS_AbilityApplyType.ALWAYS) {
				if(ability.CheckRate()) {
					if(ability.ConditionValid(this, this)) {
						ability.ApplySection(this);
					}
				}
			}
		}
	}

	public void SetTerrainModifier(AS_Modifier modifier) {
		terrainModifier = modifier;
		isAttributeDirty = true;
	}

	public void AddSuperSkillInstance(AS_SupportInstance skillInstance) {
		superSkillInstanceList.Add(skillInstance);
	}
	
	public void ClearSuperSkillInstance() {
		superSkillInstanceList.Clear();
	}
	
	/// <summary>
	/// Collects instances that expired or met their end condition, then removes them in a second
	/// loop, since removing while enumerating a List throws InvalidOperationException; attributes
	/// are rebuilt only when something was removed.
	/// </summary>
	public bool RemoveExpiredSkillInstance() { 
		List<AS_SupportInstance> tempList = new List<AS_SupportInstance>();
		
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			AS_SupportInstance supportInstance = ss;
			if (supportInstance.IsExpired()) {
				tempList.Add(supportInstance);
			}
			else {
				if (supportInstance.CheckEndCondition(this)) {
					tempList.Add(supportInstance);
				}
			}
		}
		
		foreach(AS_SupportInstance ss in tempList) {
			AS_SupportInstance supportInstance = ss;
			superSkillInstanceList.Remove(supportInstance);
		}
		
		if (tempList.Count > 0) {
			FinalizeAttribute();
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Same two-pass removal for instances whose section has ended.
	/// </summary>
	public bool RemoveSectionExpiredSkillInstance() { 
		List<AS_SupportInstance> tempList = new List<AS_SupportInstance>();
		
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			AS_SupportInstance supportInstance = ss;
			if (supportInstance.IsSectionExpired()) {
				tempList.Add(supportInstance);
			}
		}
		
		foreach(AS_SupportInstance ss in tempList) {
			AS_SupportInstance supportInstance = ss;
			superSkillInstanceList.Remove(supportInstance);
		}
		
		if (tempList.Count > 0) {
			FinalizeAttribute();
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Picks this turn's action count by weighted random among entries whose HP window contains the
	/// current HP percent; with no match the count stays 1.
	/// </summary>
	public void EnemyUpdateTurnMaxAction() {
		turnActionMax = 1;
		if (enemyDefine.actionCountArray != null) {
			float hpRate = 100.0f * HP / MaxHP;
			
			List<AS_ActionCountOption> availableCountOptionList = new List<AS_ActionCountOption>();
			
			float totalTriggerRate = 0.0f;
			AS_ActionCountOption option;
			// Each match pushes the running total and stores it, so rates 30 and 70 give
			// thresholds 30 and 100, and a draw of 45 picks the second entry.
			foreach(AS_ActionCount actionCount in enemyDefine.actionCountArray) {
				if(hpRate >= actionCount.triggerHPAbove && hpRate <= actionCount.triggerHPUnder) {
					totalTriggerRate += actionCount.triggerRate;
					option.count = actionCount.count;
					option.accumulatedRate = totalTriggerRate;
					availableCountOptionList.Add(option);
				}
			}
			
			float randValue = UnityEngine.Random.Range(0.0f, totalTriggerRate);
			foreach(AS_ActionCountOption availableOption in availableCountOptionList) {
				if(randValue <= availableOption.accumulatedRate) {
					turnActionMax = availableOption.count;
					break;
				}
			}
		}
	}
	
	public AS_ActionRate EnemyChooseAction() {
		// Action cooldowns tick once per choice, before candidates are filtered.
		EnemyUpdateActionCooldown();
		
		if (enemyDefine.actionArray != null) {
			// A chained label from the previous choice is served first if any action carries it,
			// updating its record and the next label exactly as a random choice would.
			if (nextMove != 0) {
				// Search in current actionList first (for function override)
				foreach(AS_ActionRate rate in enemyDefine.actionArray) {
					AS_ActionRate actionRate = rate;
					if (nextMove == actionRate.label) {
						int uid = actionRate.uid;
						actionRecordArray[uid].count++;
						actionRecordArray[uid].cooldownActionCount = actionRate.cooldownActionCount;
						actionRecordArray[uid].cooldownTurnCount = actionRate.cooldownTurnCount;
						nextMove = actionRate.next;
						AS_Log.Log(">>>> EnemyChooseAction by nextMove: side:" + selfSide + " slot:" + selfSlotID + " action uid: " + uid);
						return actionRate;
					}
				}
			}
			
			// An action is a candidate only with no action or turn cooldown, once the section turn
			// and alive turn have reached its starts, below its section maximum, with a move
			// restriction matching this action number, and inside its HP window.
			float hpRate = 100.0f * HP / MaxHP;
			
			List<AS_ActionOption> availableOptionList = new List<AS_ActionOption>();
			
			float totalTriggerRate = 0.0f;
			AS_ActionOption option;
			foreach(AS_ActionRate rate in enemyDefine.actionArray) {
				AS_ActionRate actionRate = rate;
				
				int uid = actionRate.uid;
				
				// cool-down
				if (actionRecordArray[uid].cooldownActionCount > 0) {
				}
				// cool-turn
				else if (actionRecordArray[uid].cooldownTurnCount > 0) {
				}
				// skip by startTurn
				else if (AS_GlobalData.Instance.sectionTurnCount < actionRate.startTurn) {
				}
				// skip by startAliveTurn
				else if (aliveTurn < actionRate.startAliveTurn) {
				}
				// skip by sectionMax
				else if (actionRate.sectionMax != 0 && actionRecordArray[uid].count >= actionRate.sectionMax) {
				}
				// skip by ignoreMove (for special action 'henshin' only)
				else if (actionRate.move != 0 && actionRate.move != (turnActionCount + 1)) {
				}
				// skip by triggerHp
				else if (hpRate < actionRate.triggerHPAbove || hpRate > actionRate.triggerHPUnder) {
				}
				// passes all conditions, added into option list.
				else {
					// Candidates get cumulative thresholds as in EnemyUpdateTurnMaxAction; the
					// chosen one counts a use, starts both cooldowns and sets the next chained
					// label.
					totalTriggerRate += actionRate.triggerRate;
					option.actionRate = actionRate;
					option.accumulatedRate = totalTriggerRate;
					availableOptionList.Add(option);
				}
			}
			
			// With no candidates the loop finds nothing and the default action is returned.
			float randValue = UnityEngine.Random.Range(0.0f, totalTriggerRate);
			foreach(AS_ActionOption availableOption in availableOptionList) {
				if(randValue <= availableOption.accumulatedRate) {
					int uid = availableOption.actionRate.uid;
					actionRecordArray[uid].count++;
					actionRecordArray[uid].cooldownActionCount = availableOption.actionRate.cooldownActionCount;
					actionRecordArray[uid].cooldownTurnCount = availableOption.actionRate.cooldownTurnCount;
					nextMove = availableOption.actionRate.next;
					AS_Log.Log(">>>> EnemyChooseAction : side:" + selfSide + " slot:" + selfSlotID + " action uid: " + uid);
					return availableOption.actionRate;
				}
			}
		}
		
		return AS_ActionRate.defaultAction;
	}
	
	void EnemyUpdateActionCooldown() {
		if(actionRecordArray != null) {
			for(int i = 0; i < actionRecordSize; ++i) {
				if(actionRecordArray[i].cooldownActionCount > 0)
					actionRecordArray[i].cooldownActionCount -= 1;
			}
		}
	}
	
	/// <summary>
	/// Turn cooldowns tick only when this is called, apart from the per-choice action cooldowns.
	/// </summary>
	public void EnemyUpdateTurnCooldown() {
		if(actionRecordArray != null) {
			for(int i = 0; i < actionRecordSize; ++i) {
				if(actionRecordArray[i].cooldownTurnCount > 0)
					actionRecordArray[i].cooldownTurnCount -= 1;
			}
		}
	}
	
	/// <summary>
	/// Starts the over-limit protection totals again for a new window.
	/// </summary>
	public void EnemyUpdateExcessDamageProtect() {
		totalUnprotectedDamage = 0.0f;
		lastSuppressedDamage = 0.0f;
	}
	
	/// <summary>
	/// Applies a skill phase to its targets: environment skills go straight to this fighter, self,
	/// team and ally skills retarget to the own side, and lasting skills with modifiers are also
	/// registered with battleMain for that side.
	/// </summary>
	private void ProcSkillAndHPUpdateEvent(AS_SkillInstance supportInstance) {

		AS_ActionArea targetArea = curAction.actionArea;
		int targetSlot = targetSlotID;
		AS_Side targetSide = oppSide;
		
		// A null instance still walks the action's area so each target's HP changes are finalized.
		if (supportInstance != null) {
			
			if (supportInstance.skillDefine.targetType == AS_SkillTargetType.ENVIRONMENT) {
				AddAndApplySupportInstance(supportInstance);
				return;
			} else if (supportInstance.skillDefine.targetType == AS_SkillTargetType.SELF) {
				targetSide = selfSide;
				targetArea = AS_ActionArea.SINGLE;
				targetSlot = selfSlotID;
			} else if (supportInstance.skillDefine.targetType == AS_SkillTargetType.TEAM ||
					   supportInstance.skillDefine.targetType == AS_SkillTargetType.ALLY) {
				targetSide = selfSide;
				targetArea = AS_ActionArea.ALL;
			} else if (supportInstance.skillDefine.targetType == AS_SkillTargetType.TEAM_EXCLUDE_SELF) {
				targetSide = selfSide;
				targetArea = AS_ActionArea.ALL_EXCLUDE_SELF;
			}
			
			if (supportInstance.skillDefine.HaveModifier()) {
				if (supportInstance.GetApplyType() != AS_SkillApplyType.ONCE)
					battleMain.AddSuperSkillInstance(targetSide, supportInstance);
			}
		}
		if (targetArea == AS_ActionArea.SINGLE) {
			AddSkillAndUpdateHPEventByTargetSlot(targetSide, targetSlot, supportInstance);
		} else if (targetArea == AS_ActionArea.ROW) {
			int row = AS_Define.FindRowBySlot(selfSlotID);
			int iTotal = AS_AreaTarget.slot[(int)targetArea].GetLength(0);
			for (int i = 0; i < iTotal; ++i) {
				int iSlot = row + AS_AreaTarget.slot[(int)targetArea][i];
				AddSkillAndUpdateHPEventByTargetSlot(targetSide, iSlot, supportInstance);
			}
		} else if (targetArea == AS_ActionArea.ALL_EXCLUDE_SELF) { // exclude self
			// Every slot except the attacker's own, on the chosen side.
			for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i) {
				if (i == selfSlotID)
					continue;
				
				AddSkillAndUpdateHPEventByTargetSlot(targetSide, i, supportInstance);
			}
		} else {
			int iTotal = AS_AreaTarget.slot[(int)targetArea].GetLength(0);
			for (int i = 0; i < iTotal; ++i) {
				int iSlot = AS_AreaTarget.slot[(int)targetArea][i];
				AddSkillAndUpdateHPEventByTargetSlot(targetSide, iSlot, supportInstance);
			}
		}
	}
	
	/// <summary>
	/// Applies a skill to one living target, or only refreshes its attributes when no skill ends up
	/// added.
	/// </summary>
	private void AddSkillAndUpdateHPEventByTargetSlot(AS_Side side, int slot, AS_SkillInstance supportInstance) {
		GameObject targetObject = battleMain.GetCharObject((int)side, slot);
		if (targetObject != null) {
			AS_BattleCharacterClass targetClass = targetObject.GetComponent<AS_BattleCharacterClass>();
			if (targetClass.NotDead()) {
				bool skillAdded = false;
				if (supportInstance != null) {
					// A skill is tried only if it has modifiers, passes its first check on the
					// target and its rate roll; resisted or limited skills show the RESIST text.
					if (supportInstance.skillDefine.HaveModifier() && supportInstance.FirstCheckValid(targetClass) && supportInstance.skillDefine.CheckRate()) {
						bool isResist = targetClass.IsResistSkill(supportInstance);
						bool isLimit = targetClass.IsLimitBuffState(supportInstance);
						if (isResist || isLimit) {
							float x = targetObject.transform.position.x;
							float y = targetObject.transform.position.y + 6;
							float z = targetObject.transform.position.z;
							
							battleMain.SpawnHitText(AS_HitTextType.RESIST, x, y, z, false);
							
							AS_Log.Warning("Cannot apply skill with singleID: "+supportInstance.GetSingleID()+" Battle char side:"+side+" slot:"+selfSlotID+" buffState:"+buffState);
						}
						
						// A single ID caps how many copies of the same effect a target can hold at
						// its maximum count.
						bool singleIDLimit = false;
						if (supportInstance.GetSingleID() != 0) {
							int count = targetClass.GetSingleIDCount(supportInstance.GetSingleID());
							if(count >= supportInstance.GetSingleIDMaxCount()) {
								singleIDLimit = true;
							}
						}
						
						if (!isResist && !isLimit && !singleIDLimit) {
							targetClass.AddAndApplySupportInstance(supportInstance);
							skillAdded = true;
							battleMain.UpdateBuffIcon(targetClass);
							targetClass.AddLimitBuffStateCount(supportInstance);
						}
					}
				}
				
				// Either path refreshes the target once, because AddAndApplySupportInstance ends
				// with OnHPEvent.
				if (!skillAdded)
					targetClass.OnHPEvent();
			}
		}
	}
	
	/// <summary>
	/// Lasting instances whose condition holds are kept in the list, then the one-time part is
	/// applied and attributes rebuilt; the return value is the result of ApplyOnce.
	/// </summary>
	public bool AddAndApplySupportInstance(AS_SupportInstance supportInstance) {
		bool ret = false;
		if (supportInstance != null) {
			if (supportInstance.GetApplyType() != AS_SkillApplyType.ONCE) {
				if (supportInstance.ConditionValid(this)) {
					AddSuperSkillInstance(supportInstance);
				}
			}
			ret = supportInstance.ApplyOnce(this);
		}
		
		OnHPEvent();
		
		return ret;
	}
	
	public void OnHPEvent() {
		FinalizeAttribute();
	}

	/// <summary>
	/// Brings the fighter back at home with cleared action state, full scale and the stand pose,
	/// then sets HP to full or 20 percent of MaxHP.
	/// </summary>
	public override void Revive(bool isFullHP) {
		gameObject.SetActive(true);
		
		gameObject.transform.position = originalPos;
		aliveTurn = 1;
		accumulatedPoison = 0;
		// Clears every action record so cooldowns and use counts start again.
		if (actionRecordArray != null) {
			for(int i = 0; i < actionRecordArray.Length; ++i)
				actionRecordArray[i].Reset();
		}
		
		turnActionCount = 0;
		turnActionMax = 1;
		nextMove = 0;
		
		curAction = null;
		curSkillInstance = null;
		preFunctionInstance = null;
		postFunctionInstance = null;
		hitFunctionInstance = null;
		
		targetObject = null;
		targetClass = null;

		curTime = 0.0f;
		xScale = 1.0f;
		yScale = 1.0f;
		
		ResetWaitState();
		curOverkill = 0;
		refCount = 0;
		disappearTimePassed = 0f;
		
		UpdateScale();
		
		Animation animation = GetComponent<Animation>();
		animation.Stop();
		animation.Play(aniName[(int)AS_AniID.STAND]);
		
		SP = 0;
		HP = MaxHP;
		
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.OnCharEnable(this);
		}
		
		// Overrides the full HP set above: without full revival MaxHP 3000 gives 600.
		if (isFullHP)
			HP = MaxHP;
		else
			HP = (int)(MaxHP * 0.2f);
		
		newHP = HP;
		OnHPEvent();
		
		newHP = HP;
		
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		}
	}
	
	public void SetScale(float _scale) {
		scale = _scale;
		UpdateScale();
	}
	
	public void UpdateScale() {
		
		// Enemies get a negative x scale so they face the other way; xScale and yScale carry the
		// death fade.
		if (selfSide == AS_Side.PLAYER_SIDE)
			transform.localScale = new Vector3(scale * xScale, scale * yScale, scale);
		else
			transform.localScale = new Vector3(-1.0f * scale * xScale, scale * yScale, scale);
	}	
	
	/// <summary>
	/// True while the overkill reward has not fired and the config holds one with a positive ID.
	/// </summary>
	public override bool HaveOverkillDrop() {
		if (!isOverkill && enemyConfig.overkillDrop != null && enemyConfig.overkillDrop.overkillID > 0)
			return true;
		else
			return false;
	}
	
	public float GetElementPower(AS_BattleCharacterClass targetClass) {
		return AS_ElementPower.power[(int)element1, (int)targetClass.element1];
	}

	/// <summary>
	/// True when any bit of the mask is in the current buff state.
	/// </summary>
	public override bool HaveAbnormalState(ulong _state) {
		if ((buffState & _state) == 0) {
			return false;
		} else {
			return true;
		}
	}
	
	/// <summary>
	/// Removes lasting and per-turn instances sharing any bit with the mask, in two passes, and
	/// rebuilds attributes if any went.
	/// </summary>
	public override void ClearAbnormalState(ulong stateRemoved) {
		bool skillRemoved = false;
		
		List<AS_SupportInstance> tempList = new List<AS_SupportInstance>();
		
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			if (ss.GetApplyType() == AS_SkillApplyType.FOREVER ||
				ss.GetApplyType() == AS_SkillApplyType.TURN)
			{
				if((ss.GetBuffStateType() & stateRemoved) != 0) {
					tempList.Add(ss);
					skillRemoved = true;
				}
			}
		}
		
		foreach(AS_SupportInstance ss in tempList) {
			superSkillInstanceList.Remove(ss);
		}
		
		if(skillRemoved) {
			FinalizeAttribute();
			AS_Log.Warning("Battle char ClearAbnormalState: side:"+selfSide+" slot:"+selfSlotID+" buffState:"+buffState);
		}
	}
	
	/// <summary>
	/// Resist masks only gain bits here; ResetAttribute clears them before the modifiers run again.
	/// </summary>
	public override void ResistAbnormalState(ulong toResist) {
		resistState = resistState | toResist;
	}
	
	public override void ResistTerrainState(ulong toResist) {
		resistTerrainState = resistTerrainState | toResist;
	}
	
	/// <summary>
	/// Only lasting and per-turn item instances are checked.
	/// </summary>
	public override bool IsUsingItem(int itemID) {
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			if (ss.GetApplyType() == AS_SkillApplyType.FOREVER ||
				ss.GetApplyType() == AS_SkillApplyType.TURN)
			{
				if(ss.supportType == AS_SupportInstanceType.AS_ITEM_INSTANCE) {
					AS_ItemInstance item = (AS_ItemInstance)ss;
					if(item.itemDefine.ID == itemID)
						return true;
				}
			}
		}
		
		return false;
	}
	
	public override bool IsHavingSingleID(int singleID) {
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			if (ss.GetApplyType() == AS_SkillApplyType.FOREVER ||
				ss.GetApplyType() == AS_SkillApplyType.TURN)
			{
				if(ss.supportType != AS_SupportInstanceType.AS_ITEM_INSTANCE) {
					AS_SkillInstance skill = (AS_SkillInstance)ss;
					if(skill.skillDefine.singleID == singleID)
						return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Counts lasting and per-turn skill instances with this single ID; items are never counted.
	/// </summary>
	public override int GetSingleIDCount(int singleID) {
		int count = 0;
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			if (ss.GetApplyType() == AS_SkillApplyType.FOREVER ||
				ss.GetApplyType() == AS_SkillApplyType.TURN)
			{
				if(ss.supportType != AS_SupportInstanceType.AS_ITEM_INSTANCE) {
					AS_SkillInstance skill = (AS_SkillInstance)ss;
					if(skill.skillDefine.singleID == singleID)
						++count;
				}
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Removes every lasting or per-turn instance with this single ID and rebuilds attributes when
	/// any went.
	/// </summary>
	public override void ClearSingleIDSkill(int singleID) {
		bool skillRemoved = false;
		
		List<AS_SupportInstance> tempList = new List<AS_SupportInstance>();
		
		foreach(AS_SupportInstance ss in superSkillInstanceList) {
			if (ss.GetApplyType() == AS_SkillApplyType.FOREVER ||
				ss.GetApplyType() == AS_SkillApplyType.TURN)
			{
				if(ss.GetSingleID() == singleID) {
					tempList.Add(ss);
					skillRemoved = true;
				}
			}
		}
		
		foreach(AS_SupportInstance ss in tempList) {
			superSkillInstanceList.Remove(ss);
		}
		
		if(skillRemoved) {
			FinalizeAttribute();
			AS_Log.Warning("Battle char ClearSingleIDSkill: "+singleID+" side:"+selfSide+" slot:"+selfSlotID+" buffState:"+buffState);
		}
	}
	
	/// <summary>
	/// A skill is resisted when its buff bits overlap the resist mask; a skill with no bits is
	/// never resisted.
	/// </summary>
	public override bool IsResistSkill(AS_SupportInstance skill) {
		
		if(skill.GetBuffStateType() == 0 || resistState == 0)
			return false;
		else
			return ((skill.GetBuffStateType() & resistState) != 0);
	}
	
	public override bool IsResistTerrainState(AS_SupportInstance skill) {
		if(skill.GetBuffStateType() == 0 || resistTerrainState == 0)
			return false;
		else
			return ((skill.GetBuffStateType() & resistTerrainState) != 0);
	}
	
	/// <summary>
	/// A limited buff is blocked once the current count reaches the maximum; ResetAttribute clears
	/// the mask and maximum but not the current count, which only InitAttribute sets back to zero.
	/// </summary>
	public override bool IsLimitBuffState(AS_SupportInstance skill) {
		if(skill.GetBuffStateType() == 0 || limitBuffState == 0)
			return false;
		else {
			if((skill.GetBuffStateType() & limitBuffState) != 0) {
				if (limitBuffStateCurCount >= limitBuffStateMaxCount)
					return true;
				else
					return false;
			} else {
				return false;
			}
		}
	}
	
	/// <summary>
	/// Counts one more applied skill whose buff bits fall under the limit mask.
	/// </summary>
	public override void AddLimitBuffStateCount(AS_SupportInstance skill) {
		if(skill.GetBuffStateType() == 0 || limitBuffState == 0)
			return;

		if((skill.GetBuffStateType() & limitBuffState) != 0) {
			++limitBuffStateCurCount;
		}
	}

	/// <summary>
	/// Ready for a new turn: waiting state, no actions used, and projected HP matching real HP.
	/// </summary>
	public override void ResetWaitState() {
		state = AS_CharacterState.CHAR_WAIT;
		turnActionCount = 0;
		newHP = HP;
	}
	
	public void SyncTargetHP() {
		newHP = HP;
	}
	
	public override void ChangeNormalAction(int _actionID) {
		normalAction = _actionID;
	}
	
	public override void ChangeNormalSkill(int _skill) {
		normalSkill = _skill;
	}
	
	public override void ChangeMode(int _mode) {
		mode = _mode;
	}
	
	public override void AddCommonBodyEffectID(int _mode) {
		commonEffectIDList.Add(_mode);
	}

	/// <summary>
	/// Barrier only rises here: at 50, a call with 30 keeps 50; ForceSetBarrier sets the exact
	/// value, and both floor at 0 before redrawing the bars.
	/// </summary>
	public override void SetBarrier(int _barrier) {
		if (barrier < _barrier)
			barrier = _barrier;
		if (barrier <= 0)
			barrier = 0;
		
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		} else {
			battleMain.SetTargetHPBar(this, selfSlotID, HP, HP, MaxHP, barrier, element1, curOverkill, curOverkill, enemyDefine.overKill);
		}
	}
	
	public override void ForceSetBarrier(int _barrier) {
		barrier = _barrier;
		if (barrier <= 0)
			barrier = 0;
		
		if (selfSide == AS_Side.PLAYER_SIDE) {
			battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
		} else {
			battleMain.SetTargetHPBar(this, selfSlotID, HP, HP, MaxHP, barrier, element1, curOverkill, curOverkill, enemyDefine.overKill);
		}
	}
	
	public override void SetBarrierEffect(int _effect) {
		barrierEffect = _effect;
	}
	
	/// <summary>
	/// Each adds a race override read in CalculateSingleTotalDamage: factor 0 wipes Def, 0.5 halves
	/// it.
	/// </summary>
	public override void ForceDefZeroRace(int _race) {
		attackRaceDefOverrideList.Add(new AS_AttributeOverride(_race, 0.0f));
	}
	
	public override void ForceDefHalfRace(int _race) {
		attackRaceDefOverrideList.Add(new AS_AttributeOverride(_race, 0.5f));
	}
	
	public override void Shake(float amount, float time) {
		shakeAmount = amount;
		// Decay is half the start amount per second.
		shakeDecay = shakeAmount * 0.5f;
		isShaking = true;
		shakeTime = time;
	}

	public bool CanEnableButton() {
		return (state != AS_CharacterState.CHAR_DEAD && !IsNoActionState());
	}
	
	/// <summary>
	/// Runs to the slot's home in 0.5 seconds in the ENTER state, then CompleteEnterBattlefield
	/// stands the fighter and marks it finished.
	/// </summary>
	public override void EnterBattlefield() {
		AS_Log.Log("BattleCharacterClass: EnterBattlefield");
		
		state = AS_CharacterState.CHAR_ENTER;

		Run();
		
		moveTargetPos = battleMain.GetCharBasePos((int)selfSide, selfSlotID);
		
		float runTime = 0.5f; 
		
		HOTween.To(gameObject.transform, runTime, new TweenParms()
			.Prop("position", moveTargetPos)
			.Ease(EaseType.Linear)
			.OnComplete(CompleteEnterBattlefield));
	}
	
	public void CompleteEnterBattlefield() {
		Stop();
		state = AS_CharacterState.CHAR_FINISH;
	}
	
	/// <summary>
	/// Sets the limit and ceiling used by the over-limit protection in CalculateSingleTotalDamage.
	/// </summary>
	public override void SetExcessDamageProtect(float _protectValue, float _topValue) {
		abilityFactor.excessDamageProtectValue = _protectValue;
		abilityFactor.excessDamageTopValue = _topValue;
	}
}
