/*
 * Runs one airship in a battle. Each frame, UpdateAI rebuilds the ship's position from its anchor,
 * shake and animation offsets. Once StartAI has run and while the ship is not paused, it then
 * advances the scripted action rotation, the slotted skills and the timed modifiers. A skill turns
 * its rate table into a value through ProcessStatValue against StatFinal, then applies it by type:
 * damage on the Target, a heal, a stat buff or a barrier; extra hits run through coroutines or
 * ModifyList entries. StatFinal is Stat plus every buff entry in ModifyList, so HP cap, defense
 * and skill values follow active buffs. SetMainObject, SetTarget and SetStat must precede StartAI,
 * because skills call into the main object's AS_AirshipBattleClass and the target directly.
 */
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipBattleAIClass : MonoBehaviour {
	/// <summary>
	/// Camera-shake offset written by coShakeCam and added into the position every frame; it
	/// returns to zero when a shake ends.
	/// </summary>
	private Vector3 ShakePos = Vector3.zero;
	/// <summary>
	/// Resting position set by SetOrgPos. UpdateAI rewrites transform.localPosition from it every
	/// frame, so moving the transform anywhere else gets overwritten.
	/// </summary>
	private Vector3 OrgLocalPos = Vector3.zero;
	/// <summary>
	/// Side marker. Values 1 and -1 tag log lines "P" and "E". Any value other than 1 mirrors
	/// attack offsets on x, while -1 mirrors hit offsets and routes hit effects to the PLAYER side.
	/// </summary>
	public int ShipType;
	
	public AS_SoundPlayer SoundPlayer;
	public MeshRenderer Body;
	public GameObject charAnchor;
	private GameObject BattleChar;
	
	public GameObject DeadEffect;
	public GameObject FloatingAni;
	public GameObject AttackAni;
	public GameObject AttackAniOject;
	
	/// <summary>
	/// Scale used for prefab bodies loaded in coLoadBody; SetBodyScale sets the MeshRenderer body
	/// to twelve times this value instead.
	/// </summary>
	private float BodyScale = 1;
	
	/// <summary>
	/// Stat holds the base stats from SetStat. StatFinal is Stat plus buff modifiers, rebuilt by
	/// ValiFinalStat, and it is what skill values, the HP cap and defense read.
	/// </summary>
	private AS_LevelStat Stat = new AS_LevelStat();
	private AS_LevelStat StatFinal = new AS_LevelStat();
	
	private Dictionary<int, int> SkillLevelList = new Dictionary<int, int>();
	/// <summary>
	/// Index into ActionList. It starts at -1 so the first increment in UpdateAction selects entry
	/// 0.
	/// </summary>
	private int Action = -1;
	/// <summary>
	/// Scripted actions fired in list order, all sharing the single CoolDown timer below.
	/// </summary>
	private List<AS_AirshipSkillStat> ActionList = new List<AS_AirshipSkillStat>();
	/// <summary>
	/// Slotted skills, each with its own cooldown. They fire automatically when isAuto is set, or
	/// through SlotSkillButtonClick.
	/// </summary>
	private Dictionary<int, AS_AirshipSkillStat> SkillStatList = new Dictionary<int, AS_AirshipSkillStat>();
	
	/// <summary>
	/// Timed effects: repeat attack hits, heal ticks, buffs and barriers. UpdateBuffer counts each
	/// entry's time down and removes it at zero.
	/// </summary>
	private List<AS_AirshipSkillBaseModify> ModifyList = new List<AS_AirshipSkillBaseModify>();

	/// <summary>
	/// Gates all AI updates and skill buttons. It stays false until StartAI and is flipped by
	/// Pause.
	/// </summary>
	private bool isReady = false;
	private bool isAuto = false;
	private bool isUB = false;
	
	private GameObject MainObject;
	private int curHP;
	private int Element = 0;
	/// <summary>
	/// Time left before the next scripted action. Leftover negative time is carried into the next
	/// wait.
	/// </summary>
	private float CoolDown = 0;
	
	private AS_AirshipBattleAIClass Target = null;
	
	public void StartAI() {
		isReady = true;
		ValiFinalStat();
	}
	public void Pause(bool b) {
		isReady = !b;
	}
	public bool isPause() {
		return !isReady;
	}
	
	public void UpdateAI(float deltaTime) {
		// Position is composed before the ready check, so floating, attack animation and shake
		// keep moving the ship even while it is paused.
		if (AttackAniOject.activeSelf) {
			transform.localPosition = this.OrgLocalPos + this.ShakePos + FloatingAni.transform.localPosition + AttackAniOject.transform.localPosition;
		} else {
			transform.localPosition = this.OrgLocalPos + this.ShakePos + FloatingAni.transform.localPosition;
		}
		
		if (!isReady) {
			return;
		}
		
		// Order per frame: scripted actions first, then slotted skills, then modifier timers.
		UpdateAction(deltaTime);
		UpdateSkill(deltaTime);
		UpdateBuffer(deltaTime);
	}
	
	public void UpdateAction(float deltaTime) {
		CoolDown -= deltaTime;
		if (CoolDown > 0) {
			return;
		}
		
		// Runs once the shared cooldown has expired. It moves to the next action and wraps to 0,
		// so with three actions the sequence is 0, 1, 2, 0.
		Action += 1;
		if (ActionList == null) {
			return;
		}
		if (Action >= ActionList.Count) {
			Action = 0;
		}
		AS_AirshipSkillStat skillStat = ActionList[Action];
		// An action with no rate table still uses up its turn. CoolDown stays at or below zero, so
		// the following frame moves straight on to the next action.
		if (skillStat.define.rate == null) {
			return;
		}
		// Adding keeps the overshoot: with coolDown 2 and CoolDown at -0.1 the next wait is 1.9,
		// so frame length does not make the rotation drift.
		CoolDown = skillStat.define.coolDown + CoolDown;
		ProcessSkill(skillStat.define, skillStat.level);
	}
	
	public void UpdateSkill(float deltaTime) {
		foreach(KeyValuePair<int, AS_AirshipSkillStat> kvp in SkillStatList) {
			AS_AirshipSkillStat skillStat = kvp.Value;
			// Every slotted skill counts down each frame. In auto mode an expired skill fires with
			// a cut-in background and the "Super1" sound, and its cooldown restarts with the
			// overshoot carried. In manual mode it is held at 0, so SlotSkillButtonClick sees it
			// as ready and SlotSkillCharging reports 1.
			skillStat.cooldown -= deltaTime;
			if (skillStat.cooldown < 0) {
				if (isAuto) {
					skillStat.cooldown = skillStat.define.coolDown + skillStat.cooldown;
					int level = 0;
					SkillLevelList.TryGetValue(skillStat.define.id, out level);
					MainObject.GetComponent<AS_AirshipBattleClass>().ShowCutinBG(skillStat.define.pauseTime, 0);
					this.SoundPlayer.Play("Super1");
					ProcessSkill(skillStat.define, skillStat.level);
				} else {
					skillStat.cooldown = 0;
				}
			}
		}
	}
	
	public void UpdateBuffer(float deltaTime) {
		List<int> deleteList = new List<int>();
		for(int i = 0; i < ModifyList.Count; i++) {
			AS_AirshipSkillBaseModify modify = ModifyList[i];
			// preTime is taken before the subtraction so the tick test below can compare the
			// elapsed time before and after this frame.
			float preTime = modify.time;
			modify.time -= deltaTime;
			if (modify.time <= 0) {
				modify.time = 0;
			}
			// Extra hits are counted as floor(elapsed / hitTime), and one fires when that count
			// rises while still below hit. Example with hit 3, hitTime 0.5 and total 1.5, where
			// ProcessSkillType already delivered hit one: remaining time going 1.5 to 1.0 moves
			// the count from 0 to 1 (hit two), 1.0 to 0.5 moves it from 1 to 2 (hit three), and
			// reaching 0 gives a count of 3, which fires nothing.
			if (modify.define.hit > 1) {
				if (modify.GetType() == typeof(AS_AirshipSkillAttackModify)) {
					// The total duration matches the time the attack modify was created with in
					// ProcessSkillType: define.time when positive, otherwise hitTime times hit.
					float possitionTime = (modify.define.time > 0) ? modify.define.time : modify.define.hitTime * modify.define.hit; 
					int count1 = (int)((possitionTime - preTime) / modify.define.hitTime);
					int count2 = (int)((possitionTime - modify.time) / modify.define.hitTime);
					if (count2 > count1 && count2 < modify.define.hit) {
						AS_AirshipSkillAttackModify mmodify = (AS_AirshipSkillAttackModify)modify;
						
						if (modify.define.delayTime > 0) {
							// Each extra hit goes through DelayHit exactly like the first one,
							// against whatever Target is current at that moment.
							StartCoroutine(DelayHit(modify.define, Target.gameObject, NUMBER_TYPE.HIT, NUMBER_EFFECT.DIGIT_MOVE, mmodify.value, modify.define.hitPos));
						} else {
							StartCoroutine(DelayHit(modify.define, Target.gameObject, NUMBER_TYPE.HIT, NUMBER_EFFECT.DIGIT_MOVE, mmodify.value, modify.define.hitPos));
						}
					}
				}
				else if (modify.GetType() == typeof(AS_AirshipSkillBuffModify)) {
					// Heal ticks are measured against define.time. Each tick adds the stored value
					// to curHP, capped at StatFinal.HP, and shows an HP number at this ship's
					// position.
					int count1 = (int)((modify.define.time - preTime) / modify.define.hitTime);
					int count2 = (int)((modify.define.time - modify.time) / modify.define.hitTime);
					if (count2 > count1 && count2 < modify.define.hit) {
						AS_AirshipSkillBuffModify mmodify = (AS_AirshipSkillBuffModify)modify;
						curHP += mmodify.value;
						if (curHP > StatFinal.HP) {
							curHP = StatFinal.HP;
						}
						Vector3 pos = transform.localPosition;
						MainObject.GetComponent<AS_AirshipBattleClass>().AddNumber(NUMBER_TYPE.HP, NUMBER_EFFECT.STRIGHT, mmodify.value, pos);
					}
				}
			}
			if (modify.time <= 0) {
				// Expired entries are recorded by index, including barriers that AddDamage has
				// broken by setting their time to 0.
				deleteList.Add(i);
			}
		}
		// Removal runs from the highest index down, so earlier removals cannot shift indexes that
		// are still waiting to be removed.
		for(int i = deleteList.Count - 1; i >= 0; i--) {
			ModifyList.RemoveAt(deleteList[i]);
		}
		if (deleteList.Count > 0) {
			// Stats are recomputed only when something expired, so a lapsed buff drops out of
			// StatFinal here.
			ValiFinalStat();
		}
	}
	
	private void ProcessSkill(AS_AirShipSkillDefine def, int level) {
		// Computes the skill value only for types other than NONE, using def.rate at the given
		// level, so level must be a valid index into that table. A skill with pauseTime freezes
		// the battle through the main object, and WaitSkillForPause then applies the hits and ends
		// the pause. Any other skill applies at once.
		AS_Log.Log("ProcessSkill " + ((ShipType == 1) ? "P " : (ShipType == -1) ? "E " : "-") + " " + def.type + " " + def.id);
		int value = 0;
		if (def.type != AIRSHIP_SKILL_TYPE.NONE) {
			value = ProcessStatValue(def.rate[level]);
		}
		
		if (def.pauseTime > 0) {
			MainObject.GetComponent<AS_AirshipBattleClass>().PauseForSkill();
			StartCoroutine(WaitSkillForPause(def, value, def.hit));
		} else {
			ProcessSkillType(def, value);
		}
	}
	
	/// <summary>
	/// firstHit is true for the initial application. Repeats from WaitSkillForPause pass false, so
	/// animation, effects, sound and camera shake play once while damage, heal or buff is applied
	/// every time.
	/// </summary>
	private void ProcessSkillType(AS_AirShipSkillDefine def, int value, bool firstHit = true) {
		switch(def.type) {
		case AIRSHIP_SKILL_TYPE.NONE:
			return;
			
		case AIRSHIP_SKILL_TYPE.ATTACK:
			if (firstHit) {
				if (def.attackAni > 0) {
					// The object is disabled and re-enabled to restart it before the clip numbered
					// by attackAni is played.
					AttackAni.SetActive(false);
					AttackAni.SetActive(true);
					AttackAni.GetComponent<Animator>().Play("AirshipAttackAni"+def.attackAni);
				}
				if(!string.IsNullOrEmpty(def.attackEffect)) {
					Vector3 offset = def.attackPos;
					if (ShipType != 1) {
						offset.x = -offset.x;
					}
					MainObject.GetComponent<AS_AirshipBattleClass>().AddEffect(gameObject, def.attackEffect, def.attackEffectAni, offset, ShipType==-1 ? AS_Side.PLAYER : AS_Side.ENEMY);
				}
				if(!string.IsNullOrEmpty(def.attackSound)) {
					this.SoundPlayer.Play(def.attackSound);
				}
				// Shakes the target with the same delay, interval and hit count as the skill.
				Target.ShakeCam(def);
			}
			// Choice of number style. A single-hit skill with a pause gets a big scaled number. A
			// multi-hit skill with a pause gets straight numbers, except skills of more than four
			// hits from ShipType 1, which use REPLAY_DELAY. Everything else keeps HIT with
			// DIGIT_MOVE.
			NUMBER_TYPE numType = NUMBER_TYPE.HIT;
			NUMBER_EFFECT numEffect = NUMBER_EFFECT.DIGIT_MOVE;
			if (def.hit < 2) {
				if (def.pauseTime > 0) {
					numType = NUMBER_TYPE.HIT_BIG;
					numEffect = NUMBER_EFFECT.DIGIT_SCALE;
				}
			} else {
				if (def.pauseTime > 0) {
					if (def.hit > 4) {
						numEffect = (ShipType == 1) ? NUMBER_EFFECT.REPLAY_DELAY : NUMBER_EFFECT.STRIGHT;
					} else {
						numEffect = NUMBER_EFFECT.STRIGHT;
					}
				}
			}
			if (def.delayTime > 0) {
				StartCoroutine(DelayHit(def, Target.gameObject, numType, numEffect, value, def.hitPos));
			} else {
				StartCoroutine(DelayHit(def, Target.gameObject, numType, numEffect, value, def.hitPos));
			}

			// Multi-hit attacks without a pause get their remaining hits from UpdateBuffer through
			// this modify. Paused ones get repeats from WaitSkillForPause instead.
			if (def.hit > 1 && def.pauseTime == 0) {
				AS_AirshipSkillAttackModify modify = new AS_AirshipSkillAttackModify();
				modify.define = def;
				modify.value = value;
				modify.time = (def.time > 0) ? def.time : def.hitTime * def.hit;
				ModifyList.Add(modify);
			}
			break;
		case AIRSHIP_SKILL_TYPE.HEAL:
			AS_Log.Log("add hp " + ((ShipType == 1) ? "P " : (ShipType == -1) ? "E " : "-") + " " + value);
			// Healing is clamped to StatFinal.HP. A multi-hit heal also registers a modify whose
			// ticks in UpdateBuffer add the same value again.
			curHP += value;
			if (curHP > StatFinal.HP) {
				curHP = StatFinal.HP;
			}
			
			if (firstHit) {
				MainObject.GetComponent<AS_AirshipBattleClass>().AddHit(gameObject, NUMBER_TYPE.HP, NUMBER_EFFECT.STRIGHT, value, def.attackPos, def.attackEffect, def.attackEffectAni, def.attackSound, AS_Side.PLAYER);
			}
			if (def.hit > 1) {
				AS_AirshipSkillBuffModify modify = new AS_AirshipSkillBuffModify();
				modify.define = def;
				modify.value = value;
				modify.time = def.time;
				ModifyList.Add(modify);
			}
			break;
			
		case AIRSHIP_SKILL_TYPE.BUFF:
			AS_AirshipSkillBuffModify buffModify = new AS_AirshipSkillBuffModify();
			buffModify.define = def;
			buffModify.time = def.time;
			buffModify.stat = new AS_LevelStat();
			// Each nonzero modifier field times the skill value is truncated to int; for example,
			// modifier ATK 0.5 with value 300 gives +150 ATK.
			if (def.modifier.HP != 0) {
				buffModify.stat.HP = (int)(def.modifier.HP * value);
			}
			if (def.modifier.ATK != 0) {
				buffModify.stat.ATK = (int)(def.modifier.ATK * value);
			}
			if (def.modifier.DEF != 0) {
				buffModify.stat.DEF = (int)(def.modifier.DEF * value);
			}
			if (def.modifier.HEL != 0) {
				buffModify.stat.HEL = (int)(def.modifier.HEL * value);
			}
			// FRACTION keeps the buff on this ship and recomputes stats now. ENEMY hands it to the
			// Target through AddModify, which recomputes the Target's stats.
			if (def.target == AS_SkillTargetType.FRACTION) {
				ModifyList.Add(buffModify);
				ValiFinalStat();
				if (firstHit) {
					if(!string.IsNullOrEmpty(def.attackEffect)) {
						Vector3 offset = def.attackPos;
						if (ShipType != 1) {
							offset.x = -offset.x;
						}
						MainObject.GetComponent<AS_AirshipBattleClass>().AddEffect(gameObject, def.attackEffect, def.attackEffectAni, offset, AS_Side.PLAYER);
					}
					
					if (!string.IsNullOrEmpty(def.attackSound)) {
						SoundPlayer.Play(def.attackSound);
					}
				}
			} else if (def.target == AS_SkillTargetType.ENEMY) {
				Target.GetComponent<AS_AirshipBattleAIClass>().AddModify(buffModify);
				if (firstHit) {
					Vector3 offset = def.attackPos;
					if (ShipType != 1) {
						offset.x = -offset.x;
					}
					if (!string.IsNullOrEmpty(def.attackEffect)) {
						MainObject.GetComponent<AS_AirshipBattleClass>().AddEffect(gameObject, def.attackEffect, def.attackEffectAni, offset, AS_Side.PLAYER);
					}
					
					if (!string.IsNullOrEmpty(def.hitEffect)) {
						// The hit effect on the target reuses the mirrored attackPos offset.
						MainObject.GetComponent<AS_AirshipBattleClass>().AddEffect(Target.gameObject, def.hitEffect, def.attackEffectAni, offset, AS_Side.PLAYER);
					}
					if (!string.IsNullOrEmpty(def.attackSound)) {
						SoundPlayer.Play(def.attackSound);
					}
				}
			}
			break;
			
		case AIRSHIP_SKILL_TYPE.BARRIER:
			// A barrier stores the skill value as damage it can absorb, which AddDamage drains.
			// Only a FRACTION target adds it, to this ship's list.
			AS_AirshipSkillBarrierModify barrierModify = new AS_AirshipSkillBarrierModify();
			barrierModify.define = def;
			barrierModify.time = def.time;
			barrierModify.damage = value;
			if (def.target == AS_SkillTargetType.FRACTION) {
				ModifyList.Add(barrierModify);
				
				if (firstHit) { 
					if(!string.IsNullOrEmpty(def.attackEffect)) {
						Vector3 offset = def.attackPos;
						if (ShipType != 1) {
							offset.x = -offset.x;
						}
						MainObject.GetComponent<AS_AirshipBattleClass>().AddEffect(gameObject, def.attackEffect, def.attackEffectAni, offset, AS_Side.PLAYER);
					}
					if (!string.IsNullOrEmpty(def.attackSound)) {
						SoundPlayer.Play(def.attackSound);
					}
				}
			}
			break;
		}
	}
	
	private IEnumerator DelayHit(AS_AirShipSkillDefine def, GameObject body, NUMBER_TYPE numType, NUMBER_EFFECT numEffect, int value, Vector3 pos) {
		
		// The delay only advances while the battle is running, or for a pause skill during its own
		// pause. It is counted with Time.deltaTime.
		float t = def.delayTime;
		while(t > 0) {
			if (def.pauseTime > 0 || isReady) {
				t -= Time.deltaTime;
			}
			yield return null;
		}
		
		Vector3 offset = new Vector3((ShipType==-1) ? -def.hitPos.x : def.hitPos.x, def.hitPos.y, 0);
		
		// Moving hit kinds spawn an effect, animate it for hitMoveTime and then deal damage on
		// arrival. NONE and DIRECT deal damage immediately.
		if (def.hitMove != AIRSHIP_SKILL_HIT_TYPE.NONE && def.hitMove != AIRSHIP_SKILL_HIT_TYPE.DIRECT) {
			GameObject go = MainObject.GetComponent<AS_AirshipBattleClass>().AddMoveEffect(body, def.hitEffect, def.hitEffectAni, body.transform.localPosition + offset, (ShipType==-1) ? AS_Side.PLAYER : AS_Side.ENEMY);

			t = def.hitMoveTime;
			while(t > 0) {
				if (def.pauseTime > 0 || isReady) {
					t -= Time.deltaTime;
				}
				
				// Shifts the effect by -0.5 on z relative to the target point used in the paths
				// below.
				offset.z = -0.5f;
				if (def.hitMove == AIRSHIP_SKILL_HIT_TYPE.EFFECT_MOVE) {
					Vector3 sOffset = def.attackPos;
					if (ShipType==-1) {
						sOffset.x = -sOffset.x;
					}
					if (go != null) {
						// EFFECT_MOVE runs a straight line from this ship plus attackPos to the
						// target plus the hit offset. BODY_MOVE below runs from the target plus
						// the offset into the target.
						go.transform.localPosition = Vector3.Lerp(transform.localPosition + sOffset, body.transform.localPosition + offset, (def.hitMoveTime - t) / def.hitMoveTime);
					}
				} else if (def.hitMove == AIRSHIP_SKILL_HIT_TYPE.BODY_MOVE) {
					if (go != null) {
						go.transform.localPosition = Vector3.Lerp(body.transform.localPosition + offset, body.transform.localPosition, (def.hitMoveTime - t) / def.hitMoveTime);
					}
				} else if (def.hitMove == AIRSHIP_SKILL_HIT_TYPE.PARABOLA){
					Vector3 sOffset = def.attackPos;
					if (ShipType==-1) {
						sOffset.x = -sOffset.x;
					}
					// PARABOLA moves x linearly. Its rate is doubled to r in the range 0 to 2, and
					// y follows 2r - r². In the first half y climbs from the start to the start
					// plus offset.y at r = 1. In the second half it falls from that peak, since
					// the height is peak minus target y, and lands on the target at r = 2, where
					// 2r - r² is 0.
					float rate = (def.hitMoveTime - t) / def.hitMoveTime;
					if (rate > 1) {
						rate = 1;
					}
					
					float posX = Mathf.Lerp(transform.localPosition.x + sOffset.x, body.transform.localPosition.x, rate);
					
					float posY = 0;
					
					rate *= 2;
					if (rate <= 1) {
						posY = (transform.localPosition.y + sOffset.y) + (-1 * rate * rate + 2 * rate) * offset.y;
					} else {
						float height = (transform.localPosition.y + sOffset.y + offset.y) - body.transform.localPosition.y;
						posY = body.transform.localPosition.y + (-1 * rate * rate + 2 * rate) * height;
					}
					
					if (go != null) {
						go.transform.localPosition = new Vector3(posX, posY, body.transform.localPosition.z + offset.z);
					}
				}
				
				yield return null;
			}
			
			// Damage always lands on Target. The number shown is what AddDamage returns after
			// defense, element and barriers.
			int damage = Target.AddDamage(value, def.element, def.isIgnoreDefense);
			MainObject.GetComponent<AS_AirshipBattleClass>().AddHit(body, numType, numEffect, damage, Vector3.zero, string.Empty, string.Empty, def.hitSound, AS_Side.PLAYER);
			
		} else {
		
			int damage = Target.AddDamage(value, def.element, def.isIgnoreDefense);
			if (def.hitMove == AIRSHIP_SKILL_HIT_TYPE.DIRECT) {
				GameObject go = MainObject.GetComponent<AS_AirshipBattleClass>().AddMoveEffect(body, def.hitEffect, def.hitEffectAni, body.transform.localPosition + offset, (ShipType==-1) ? AS_Side.PLAYER : AS_Side.ENEMY);
				// The DIRECT effect is placed at a random x and y within plus or minus the
				// absolute hit offset around the target.
				Vector3 rdOffset = new Vector3(Random.Range(-Mathf.Abs(offset.x), Mathf.Abs(offset.x)), Random.Range(-Mathf.Abs(offset.y), Mathf.Abs(offset.y)), body.transform.localPosition.z + offset.z);
				if (go != null) {
					go.transform.localPosition = body.transform.localPosition + rdOffset;
				}
				MainObject.GetComponent<AS_AirshipBattleClass>().AddHit(body, numType, numEffect, damage, Vector3.zero, string.Empty, string.Empty, def.hitSound, AS_Side.PLAYER);
			} else {
				// A plain hit lets AddHit spawn the hit effect itself, on the opposing side.
				MainObject.GetComponent<AS_AirshipBattleClass>().AddHit(body, numType, numEffect, damage, Vector3.zero, def.hitEffect, def.hitEffectAni, def.hitSound, (ShipType==-1) ? AS_Side.PLAYER : AS_Side.ENEMY);
			}
		}
		
	}
	
	private IEnumerator WaitSkillForPause(AS_AirShipSkillDefine def, int value, int hit) {
		// Target HP is recorded before the first hit so the total damage can be reported
		// afterwards.
		int hp = Target.GetHP();
		ProcessSkillType(def, value);
		
		hit--;
		float deff = def.pauseTime;
		// Repeats only run when def.time is 0: the remaining hits fire every hitTime, then the
		// wait is delayTime, or the whole pause if that is shorter, matching the delay DelayHit
		// applies to the last hit. After the total is shown, the rest of pauseTime is waited
		// before the pause ends. Example: pauseTime 2 and delayTime 0.5 give a 0.5 wait, the
		// total, then 1.5 more.
		if (def.time == 0) {
			while(hit > 0) {
				yield return new WaitForSeconds(def.hitTime);
				ProcessSkillType(def, value, false);
				hit--;
			}
			if (hit > 0) {
				deff = def.pauseTime - def.hitTime * def.hit;
			}
			if (deff > def.delayTime) {
				yield return new WaitForSeconds(def.delayTime);
				deff -= def.delayTime;
			} else if (deff > 0) {
				yield return new WaitForSeconds(deff);
				deff = 0;
			}
			
			if (def.hit > 1) {
				// The total is capped at value times hit. Example: value 200 and hit 3 with target
				// HP going from 1000 to 520 shows 480, not 600.
				hp -= Target.GetHP();
				MainObject.GetComponent<AS_AirshipBattleClass>().AddHit(Target.gameObject, NUMBER_TYPE.TOTAL, NUMBER_EFFECT.DIGIT_SCALE, (hp < value * def.hit) ? hp : value * def.hit, Vector3.zero, string.Empty, string.Empty, string.Empty, AS_Side.PLAYER);
			}
		}
		
		if (deff > 0) {
			yield return new WaitForSeconds(deff);
		}
		MainObject.GetComponent<AS_AirshipBattleClass>().PauseForSkillEnd();
	}
	
	/// <summary>
	/// Adds each positive rate times the matching final stat, truncating each term separately.
	/// Example: ATKRate 1.5 with ATK 1000 gives 1500, and DEFRate 0.2 with DEF 333 gives 66, for
	/// 1566 in total. Zero or negative rates add nothing.
	/// </summary>
	private int ProcessStatValue(AS_AirShipSkillStatRate rate) {
		int ret = 0;
		if (rate.HPRate > 0) {
			ret += (int)(rate.HPRate * StatFinal.HP);
		}
		if (rate.ATKRate > 0) {
			ret += (int)(rate.ATKRate * StatFinal.ATK);
		}
		if (rate.DEFRate > 0) {
			ret += (int)(rate.DEFRate * StatFinal.DEF);
		}
		if (rate.HELRate > 0) {
			ret += (int)(rate.HELRate * StatFinal.HEL);
		}
		return ret;
	}
	
	/// <summary>
	/// Rebuilt from scratch on every call, so dropping a buff means removing its entry. Only
	/// entries of exactly the buff modify type count. curHP is left as it is.
	/// </summary>
	public void ValiFinalStat() {
		AS_LevelStat modifier = new AS_LevelStat();
		for(int i = 0; i < ModifyList.Count; i++) {
			if (ModifyList[i].GetType() == typeof(AS_AirshipSkillBuffModify)) {
				AS_AirshipSkillBuffModify buff = (AS_AirshipSkillBuffModify)ModifyList[i];
				modifier.HP += buff.stat.HP;
				modifier.ATK += buff.stat.ATK;
				modifier.DEF += buff.stat.DEF;
				modifier.HEL += buff.stat.HEL;
			}
		}
		
		StatFinal.HP = Stat.HP + modifier.HP;
		StatFinal.ATK = Stat.ATK + modifier.ATK;
		StatFinal.DEF = Stat.DEF + modifier.DEF;
		StatFinal.HEL = Stat.HEL + modifier.HEL;
		AS_Log.Log("Final " + ((ShipType == 1) ? "P " : (ShipType == -1) ? "E " : "-") + " " + StatFinal.HP + " " + StatFinal.ATK + " " + StatFinal.DEF + " " + StatFinal.HEL);
	}
	
	public int AddDamage(int attack, int element, bool isIgnoreDefense = false) {
		// Order of steps: defense, then element, then barriers, then HP.
		int damage = attack;
		
		if (!isIgnoreDefense) {
			// Defense divides the attack by 1 + DEF/25000, so 1000 attack against DEF 25000
			// becomes 500, and against DEF 5000 becomes 833.
			damage = (int)(attack / (1 + (float)StatFinal.DEF / 25000));
		}
		AS_Log.Log("Damage " + ((ShipType == 1) ? "P " : (ShipType == -1) ? "E " : "-") + " damage " + attack + "->" + damage);
		if (damage < 0) {
			damage = 0;
		}
		
		// Applies only when both the attack element and this ship's Element are nonzero. The
		// advantage pairs listed first give 1.3 times (500 becomes 650), their three reverses give
		// 0.7 times, and a matching element gives 0.85 times.
		if (element != 0 && Element != 0) {
			int FIRE = 1;
			int AIR = 2;
			int EARTH = 3;
			int LIGHT = 4;
			int DARK = 5;
			
			if ((element == AIR && Element == FIRE) || (element == FIRE && Element == EARTH) || (element == EARTH && Element == AIR) || (element == LIGHT && Element == DARK) || (element == DARK && Element == LIGHT)) {
				damage = (int)(damage * 1.3f);
			} else if ((element == FIRE && Element == AIR) || (element == EARTH && Element == FIRE) || (element == AIR && Element == EARTH)) {
				damage = (int)(damage * 0.7f);
			} else if (element == Element) {
				damage = (int)(damage * 0.85f);
			}
		}
		// Each barrier with capacity left absorbs in list order. If its capacity covers the
		// damage, the damage becomes 0. Otherwise the barrier's time is set to 0 so UpdateBuffer
		// removes it, and the overflow carries on; for example, capacity 300 against 500 damage
		// leaves 200.
		for(int i = 0; i < ModifyList.Count; i++) {
			if (ModifyList[i].define.type == AIRSHIP_SKILL_TYPE.BARRIER) {
				if (((AS_AirshipSkillBarrierModify)ModifyList[i]).damage > 0) {
					((AS_AirshipSkillBarrierModify)ModifyList[i]).damage -= damage;
					if (((AS_AirshipSkillBarrierModify)ModifyList[i]).damage >= 0) {
						damage = 0;
					} else {
						ModifyList[i].time = 0;
						damage = Mathf.Abs(((AS_AirshipSkillBarrierModify)ModifyList[i]).damage);
					}
				}
			}
		}
		
		curHP -= damage;
		if (curHP < 0) {
			curHP = 0;
		}
		
		// Plays GetHit on the battle character, and waitEndBatteCharAni returns it to Stand after
		// one second.
		if (BattleChar != null)
		{
			if (BattleChar.GetComponent<Animation>() != null)
			{
				BattleChar.GetComponent<Animation>().Play ( "GetHit" );
				StartCoroutine ( waitEndBatteCharAni () );
			}
		}

		return damage;
	}

	
	IEnumerator waitEndBatteCharAni()
	{
		yield return new WaitForSeconds ( 1 );
		if ( BattleChar != null)
		{
			if (BattleChar.GetComponent<Animation>() != null)
			{
				BattleChar.GetComponent<Animation>().Play ( "Stand" );
			}
		}
	} 

	public void ShowTotalDamage(int hp) {
	}
	
	public void AddHp(int hp) {
	}
	
	/// <summary>
	/// Entry point for buffs that another ship casts on this one; stats are recomputed immediately.
	/// </summary>
	public void AddModify(AS_AirshipSkillBaseModify modify) {
		ModifyList.Add(modify);
		ValiFinalStat();
	}
	
	public void ShakeCam(AS_AirShipSkillDefine def) {
		StartCoroutine(coShakeCam(def.delayTime, def.hitTime, def.hit));
	}
	/// <summary>
	/// After the delay, each burst sets x to -0.1 then 0.1 over two 0.05 second steps with a random
	/// y sign, then waits the rest of the interval. Because this is a do-while, a count of 0 still
	/// shakes once. The offset is zeroed at the end.
	/// </summary>
	private IEnumerator coShakeCam(float delay, float interval, int count) {
		yield return new WaitForSeconds(delay);
		do {
			int old = 0;
			do {
				old++;
				ShakePos.x = (old % 2 == 0) ? 0.1f : -0.1f;
				ShakePos.y = (Random.Range(0, 2) % 2 == 0) ? 0.1f : -0.1f;
				yield return new WaitForSeconds(0.05f);
			} while(old < 2);
			
			count--;
			
			float deff = interval - 0.1f;
			if (deff > 0) {
				yield return new WaitForSeconds(deff);
			}
		} while(count > 0);
		
		ShakePos.x = ShakePos.y = 0;
	}
	
	/// <summary>
	/// Matches on define.slot, not the dictionary key. The first match fires only if its cooldown
	/// has run out, restarting it with the overshoot. A match still on cooldown stops the search,
	/// and the method returns false.
	/// </summary>
	public bool SlotSkillButtonClick(int slot) {
		if (!isReady) {
			return false;
		}
		foreach(KeyValuePair<int, AS_AirshipSkillStat> kvp in SkillStatList) {
			AS_AirshipSkillStat skillStat = kvp.Value;
			if (slot == skillStat.define.slot) {
				if (skillStat.cooldown <= 0) {
					skillStat.cooldown = skillStat.define.coolDown + skillStat.cooldown;
					int level = 0;
					SkillLevelList.TryGetValue(skillStat.define.id, out level);
					ProcessSkill(skillStat.define, skillStat.level);
					return true;
				} else {
					break;
				}
			}
		}
		return false;
	}
	public bool Slot1SkillButtonClick() {
		return SlotSkillButtonClick(1);
	}
	public bool Slot2SkillButtonClick() {
		return SlotSkillButtonClick(2);
	}
	public bool Slot3SkillButtonClick() {
		return SlotSkillButtonClick(3);
	}
	public bool Slot4SkillButtonClick() {
		return SlotSkillButtonClick(4);
	}
	
	/// <summary>
	/// Charge fraction: with coolDown 10 and 4 seconds remaining, this returns 0.6. It returns 0
	/// when no skill matches or the matching skill's coolDown is not positive.
	/// </summary>
	public float SlotSkillCharging(int slot) {
		foreach(KeyValuePair<int, AS_AirshipSkillStat> kvp in SkillStatList) {
			AS_AirshipSkillStat skillStat = kvp.Value;
			if (slot == skillStat.define.slot) {
				if (skillStat.define.coolDown > 0) {
					return 1 - skillStat.cooldown / skillStat.define.coolDown;
				} else {
					break;
				}
			}
		}
		return 0;
	}
	public AS_AirShipSkillDefine GetSkill(int slot) {
		foreach(KeyValuePair<int, AS_AirshipSkillStat> kvp in SkillStatList) {
			AS_AirshipSkillStat skillStat = kvp.Value;
			if (slot == skillStat.define.slot) {
				return skillStat.define;
			}
		}
		return null;
	}

	public void SetMainObject(GameObject mainObject) {
		MainObject = mainObject;
	}
	public void SetTarget(AS_AirshipBattleAIClass target) {
		Target = target;
	}
	/// <summary>
	/// Also refills curHP to the base HP. StatFinal is not updated until ValiFinalStat runs, which
	/// StartAI does.
	/// </summary>
	public void SetStat(AS_LevelStat stat) {
		this.Stat = stat;
		this.curHP = stat.HP;
	}
	public void SetHP(int hp) {
		this.curHP = hp;
	}
	public void SetElement(int element) {
		this.Element = element;
	}
	public void AddAction(AS_AirShipSkillDefine define, int level) {
		AS_AirshipSkillStat skill = new AS_AirshipSkillStat();
		skill.define = define;
		skill.level = level;
		// UpdateAction waits on the shared CoolDown and define.coolDown, not on this per-entry
		// value.
		skill.cooldown = define.coolDown;
		ActionList.Add(skill);
	}
	/// <summary>
	/// A null define is ignored. A skill already stored under the same key is replaced, and the new
	/// one starts with its full cooldown, so it cannot be used straight away.
	/// </summary>
	public void AddSkill(int slot, AS_AirShipSkillDefine define, int level) {
		if (define == null) {
			return;
		}
		
		if (SkillStatList.ContainsKey(slot)) {
			AS_Log.Log("Depical airship skill slot : " + slot + ", skill " + define.id);
			SkillStatList.Remove(slot);
		}
		AS_AirshipSkillStat skill = new AS_AirshipSkillStat();
		skill.define = define;
		skill.cooldown = define.coolDown;
		skill.level = level;
		SkillStatList.Add(slot, skill);
	}
	public void SetAuto(bool auto) {
		this.isAuto = auto;
	}
	public int GetHP() {
		return curHP;
	}
	public int GetHPMax() {
		return StatFinal.HP;
	}
	
	public void SetBody(string bodyName, int charID, List<AS_AirShipActionDefine> subCharList = null) {
		StartCoroutine(coLoadBody(bodyName, charID, subCharList));
	}
	public void SetBody(int id) {
		
	}
	public void SetBodyOffset(Vector3 v) {
		this.Body.transform.localPosition = v;
	}
	public void SetBodyScale(float s) {
		this.BodyScale = s;
		this.Body.transform.localScale = new Vector3(12*s, 12*s, 1);
	}	
	public void SetOrgPos(Vector3 v) {
		this.OrgLocalPos = v;
	}
	
	/// <summary>
	/// Loads art asynchronously. A name containing ".prefab" is loaded by its path without the
	/// extension ("ships/a.prefab" becomes "ships/a") and placed beside Body at Body's position,
	/// scaled by BodyScale and cached under its name. A name containing ".png" sets the texture on
	/// Body's material; the two checks are independent.
	/// </summary>
	private IEnumerator coLoadBody(string bodyName, int charID, List<AS_AirShipActionDefine> subCharList) {
		Dictionary<string, GameObject> res = new Dictionary<string, GameObject>();
		
		if (!string.IsNullOrEmpty(bodyName)) {
			if (bodyName.IndexOf(".prefab") != -1) {
				string p = Path.GetDirectoryName(bodyName) + "/" + Path.GetFileNameWithoutExtension(bodyName);
				AS_AssetsBundlePrefabClass loader = AS_AssetsBundlePrefabClass.Load(gameObject, p, false);
				while (!loader.Loaded) {
					yield return null;
				}
				
				if (loader.Data != null) {
					GameObject newBody = loader.Data;
					newBody.layer = LayerMask.NameToLayer("3DLayer");
					newBody.SetActive(true);
					newBody.transform.parent = Body.transform.parent;
					newBody.transform.localPosition = Body.transform.localPosition;
					newBody.transform.localScale = new Vector3(BodyScale, BodyScale, 1);
					res.Add(bodyName, newBody);
				}
				loader.Reset();
			}
			if (bodyName.IndexOf(".png") != -1) {
				AS_AssetsBundleLoaderClass bundleLoader = GetComponent<AS_AssetsBundleLoaderClass>();
				bundleLoader.Reset();
				bundleLoader.Image(bodyName, false);
				while (!bundleLoader.Loaded) {
					yield return null;
				}
				Body.enabled = true;
				Body.material.mainTexture = bundleLoader.texture;
				bundleLoader.Reset();
			}
		}
		
		if(charID > 0)
		{
			// The loader component is reused if present and added otherwise. The character is
			// parented under charAnchor with an identity transform.
			AS_AssetsBundleBattleCharLoaderClass bundleLoader = gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
			
			if(bundleLoader == null)
			{
				bundleLoader = gameObject.AddComponent<AS_AssetsBundleBattleCharLoaderClass>();
			}
			bundleLoader.Reset();
			bundleLoader.LoadAndResolvingAlias(charID );
			
			// The do-while yields at least one frame before Loaded is checked.
			do yield return null; while(!bundleLoader.Loaded);

			BattleChar = bundleLoader.newChar;
			
			
			if(BattleChar != null)
			{
				BattleChar.transform.parent = charAnchor.transform;
				BattleChar.transform.localPosition = Vector3.zero;
				BattleChar.transform.localEulerAngles = Vector3.zero;
				BattleChar.transform.localScale = Vector3.one;
				BattleChar.layer = LayerMask.NameToLayer("3DLayer");

			}
			
			bundleLoader.Reset();
		}
	
		if (subCharList != null && subCharList.Count > 0) {
			for (int i = 0; i < subCharList.Count; i++) {    
				AS_AirShipActionDefine subChar = subCharList[i];
				GameObject go = null;
				// The first use of a name loads it. Later uses, including a reuse of the main body
				// prefab's name, create a copy of the cached object, so several parts can share
				// one asset.
				if (!res.TryGetValue(subChar.bodyName, out go)) {
					string p = Path.GetDirectoryName(subChar.bodyName) + "/" + Path.GetFileNameWithoutExtension(subChar.bodyName);
					AS_AssetsBundlePrefabClass loader = AS_AssetsBundlePrefabClass.Load(gameObject, p, false);
					while (!loader.Loaded) {
						yield return null;
					}
					
					if (loader.Data != null) {
						go = loader.Data;
						go.layer = LayerMask.NameToLayer("3DLayer");
						res.Add(subChar.bodyName, loader.Data);
					}
					loader.Reset();
				} else {
					go = GameObject.Instantiate(go);
				}
				if (go != null) {
					go.transform.parent = Body.transform.parent;
					go.SetActive(true);
					go.transform.localPosition = subChar.bodyOffset;
					go.transform.localScale = new Vector3(subChar.bodyScale, subChar.bodyScale, 1);
				}
			}
		}
	}
    /// <summary>
    /// Collects, for each modify in list order, its battleIcon if set, then an up or down icon for
    /// each nonzero modifier field according to its sign. Duplicates are kept, and any modify kind
    /// whose define has a modifier contributes.
    /// </summary>
    public List<string> GetButIcon()
    {
        List<string> allBufIconList = new List<string>();
        for (int i = 0; i < ModifyList.Count; i++)
        {
            AS_AirshipSkillBaseModify modify = ModifyList[i];
            if (!string.IsNullOrEmpty(modify.define.battleIcon))
            {
                allBufIconList.Add(modify.define.battleIcon);
            }
			if(modify.define.modifier != null)
			{
	            if(modify.define.modifier.HP != 0)
				{
					if(modify.define.modifier.HP > 0)
					{
						allBufIconList.Add("bufficon_hplimit_up");
						
					}
					else if(modify.define.modifier.HP < 0)
					{
						allBufIconList.Add("bufficon_hplimit_down");
					}
					
				}
				if(modify.define.modifier.ATK != 0)
				{
					if(modify.define.modifier.ATK > 0)
					{
						allBufIconList.Add("bufficon_StrUp");
						
					}
					else if(modify.define.modifier.ATK < 0)
					{
						allBufIconList.Add("bufficon_StrDown");
					}
				}
				if(modify.define.modifier.DEF != 0)
				{
					if(modify.define.modifier.DEF > 0)
					{
						allBufIconList.Add("bufficon_DefUp");
						
					}
					else if(modify.define.modifier.DEF < 0)
					{
						allBufIconList.Add("bufficon_DefDown");
					}
				}
				if(modify.define.modifier.HEL != 0)
				{
					if(modify.define.modifier.HEL > 0)
					{
						allBufIconList.Add("bufficon_hel-up");
						
					}
					else if(modify.define.modifier.HEL < 0)
					{
						allBufIconList.Add("bufficon_hel-down");
					}
				}
			}
        }

        return allBufIconList;
    }
}
