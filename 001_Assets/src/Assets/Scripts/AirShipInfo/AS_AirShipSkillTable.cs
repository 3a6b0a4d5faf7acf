/*
 * Describes airship skills read from JSON, with ids, icons, required characters, timing,
 * presentation assets, target, a stat modifier and per-level stat rates.
 * AS_AirShipSkillDefine.ParseJSONObject walks the keys case-insensitively, fills matching fields,
 * adds default folders to bare effect and sound names, and builds AS_AirShipSkillModifier and
 * AS_AirShipSkillStatRate objects from nested values. Enemy definitions create one skill per
 * object in their localSkill array and key it by id. Parsing appends to charList and rate, so an
 * object that is parsed again must be Reset first or those lists grow. Reset otherwise restores
 * default values for reuse.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// One entry of a skill's "level" array; keys hp, atk, def and hel are matched case-insensitively,
/// and a missing key leaves its rate at 0.
/// </summary>
[System.Serializable]
public class AS_AirShipSkillStatRate{
	public int 		level = 0;
	public float	HPRate;
	public float	ATKRate;
	public float	DEFRate;
	public float	HELRate;
	
	public void ParseJSONObject(JSONObject jsonObject){
		foreach(KeyValuePair<string, JSONValue> _JPair in jsonObject){
			if(string.Compare(_JPair.Key, "level", true) == 0){
				level = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "hp", true) == 0){
				HPRate = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "atk", true) == 0){
				ATKRate = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "def", true) == 0){
				DEFRate = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "hel", true) == 0){
				HELRate = (float)_JPair.Value.Number;
			}
		}
	}
}


public class AS_AirShipSkillDefine {
	
	public int 							id = 0;
	public int							icon = 0;
	public string						iconName = "";
	
	public int						charIcon = 0;
	public string					battleIcon = "";
	
	/// <summary>
	/// Accepts one number or an array of numbers, and values are appended, so "charList": 5 gives
	/// [5] and [3, 4] gives [3, 4].
	/// </summary>
	public List<int>						charList = new List<int>(); // 캐릭터 조건
	public int							slot = 0;
	public int							element = 0; // 속성
	
	/// <summary>
	/// Stays NONE unless a "type" key with a known word is parsed.
	/// </summary>
	public AIRSHIP_SKILL_TYPE			type = AIRSHIP_SKILL_TYPE.NONE;
	
	// 스킬 액션
	public bool						isIgnoreDefense = false; // 방어력 무시
	public float					pauseTime = 0.0f;
	public float					time = 0.0f;
	public float					coolDown = 0.0f;
	public int						energy = 0;
	
	// 스킬 엔터테이먼트 ( 연출 )
	// 공격 모션
	public int 						attackAni = 0;
	// 공격 VFX ( vfx 이름, 애니매이션)
	public string					attackEffect = "";
	public string					attackEffectAni = "";
	// 공격 SFX
	public string					attackSound = "";
	// 공격 Efffect 강제 위치
	public Vector3					attackPos = new Vector3();
	
	// 공격에번트 타이밍 Delay
	public float					delayTime = 0.0f;
	
	// 가격 히트 갯수 ( 레이져 )
	public int						hit = 0;
	public float					hitTime = 0.0f;
	
	// 히트 VFX ( vfx 이름, 애니매이션)
	public string					hitEffect = "";
	public string					hitEffectAni = "";
	// 히트 SFX
	public string					hitSound = "";
	// 히트 Efffect 강제 위치
	public Vector3					hitPos = new Vector3();
	
	
	// 공격 대상 움직이는 형태 
	public AIRSHIP_SKILL_HIT_TYPE		hitMove = AIRSHIP_SKILL_HIT_TYPE.OFFSET;
	public float					hitMoveTime = 0.0f;
	
	// 버프
	public AS_SkillTargetType		target;
	/// <summary>
	/// Parsed from the nested "modifier" object, and any stat key it lacks keeps its previous
	/// value.
	/// </summary>
	public AS_AirShipSkillModifier	modifier = new AS_AirShipSkillModifier();
	
	// 사용시 소모 Stat 비율
	public List<AS_AirShipSkillStatRate>		rate = new List<AS_AirShipSkillStatRate>();
	
	public void Reset(){
		id = 0;
		icon = 0;
		iconName = "";
		charIcon = 0;
		
		charList.Clear();
		attackAni = 0;
		attackEffect = "";
		attackEffectAni = "";
		attackSound = "";
		attackPos = new Vector3();
		hitEffect = "";
		hitEffectAni = "";
		hitSound = "";
		hitPos = new Vector3();
		hitMove = AIRSHIP_SKILL_HIT_TYPE.OFFSET;
		hitMoveTime = 0.0f;
		slot = 0;
		element = 0;
		target = AS_SkillTargetType.ENEMY;
		pauseTime = 0.0f;
		isIgnoreDefense = false;
		
		delayTime = 0.0f;
		time = 0.0f;
		coolDown = 0.0f;
		energy = 0;
		
		// Reset sets hit to 1, while a new object starts with 0.
		hit = 1;
		hitTime = 0.0f;
		
		modifier = new AS_AirShipSkillModifier();
		
		// The null guard lets Reset run on an object whose rate list was set to null.
		if(rate == null) rate = new List<AS_AirShipSkillStatRate>();
		rate.Clear();
	}
	
	public void ParseJSONObject(JSONObject jsonObject){
		foreach(KeyValuePair<string, JSONValue> _JPair in jsonObject){
			if(string.Compare(_JPair.Key, "id", true) == 0){
				id = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "icon", true) == 0){
				if(_JPair.Value.Type == JSONValueType.Number)
					icon = (int)_JPair.Value.Number;
				else if(_JPair.Value.Type == JSONValueType.String)
					iconName = _JPair.Value.Str;
			}
			else if(string.Compare(_JPair.Key, "charIcon", true) == 0){
				charIcon = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "charList", true) == 0){
				if(_JPair.Value != null){
					if(_JPair.Value.Type == JSONValueType.Number) 
						charList.Add((int)_JPair.Value.Number);
					else if(_JPair.Value.Type == JSONValueType.Array){
						foreach(JSONValue _JPair2 in _JPair.Value.Array) {
							charList.Add((int)_JPair2.Number);
						}
					}
				}
			}
			else if(string.Compare(_JPair.Key, "battleIcon", true) == 0){
				battleIcon = _JPair.Value.Str;
			}				
			else if(string.Compare(_JPair.Key, "attackAni", true) == 0){
				attackAni = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "attackEffect", true) == 0){
				attackEffect = _JPair.Value.Str;
				// A bare name gets a default folder: "fire" becomes "BattleEffect/fire", while
				// "Fx/fire" is kept as it is, and the same rule adds "Sound/" to sound names
				// below.
				if(!string.IsNullOrEmpty(attackEffect))
					if(attackEffect.IndexOf("/") == -1)
						attackEffect = "BattleEffect/" + attackEffect;
			}
			else if(string.Compare(_JPair.Key, "attackEffectAni", true) == 0){
				attackEffectAni = _JPair.Value.Str;
			}
			else if(string.Compare(_JPair.Key, "attackSound", true) == 0){
				attackSound = _JPair.Value.Str;
				if(!string.IsNullOrEmpty(attackSound))
					if(attackSound.IndexOf("/") == -1)
						attackSound = "Sound/" + attackSound;
			}
			else if(string.Compare(_JPair.Key, "attackPos", true) == 0){
				// Needs an array of at least three numbers, read as x, y and z, and any other type
				// leaves the position unchanged.
				if(_JPair.Value.Type == JSONValueType.Array)
					attackPos.Set((float)_JPair.Value.Array[0].Number, (float)_JPair.Value.Array[1].Number, (float)_JPair.Value.Array[2].Number);
			}
			else if(string.Compare(_JPair.Key, "hitEffect", true) == 0){
				hitEffect = _JPair.Value.Str;
				if(!string.IsNullOrEmpty(hitEffect))
					if(hitEffect.IndexOf("/") == -1)
						hitEffect = "BattleEffect/" + hitEffect;
			}
			else if(string.Compare(_JPair.Key, "hitEffectAni", true) == 0){
				hitEffectAni = _JPair.Value.Str;
			}
			else if(string.Compare(_JPair.Key, "hitSound", true) == 0){
				hitSound = _JPair.Value.Str;
				if(!string.IsNullOrEmpty(hitSound))
					if(hitSound.IndexOf("/") == -1)
						hitSound = "Sound/" + hitSound;
			}
			else if(string.Compare(_JPair.Key, "hitPos", true) == 0){
				if(_JPair.Value.Type == JSONValueType.Array)
					hitPos.Set((float)_JPair.Value.Array[0].Number, (float)_JPair.Value.Array[1].Number, (float)_JPair.Value.Array[2].Number);
			}
			else if(string.Compare(_JPair.Key, "hitMove", true) == 0){
				// The number is cast straight to the enum without a range check.
				hitMove = (AIRSHIP_SKILL_HIT_TYPE)(int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "hitMoveTime", true) == 0){
				hitMoveTime = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "pauseTime", true) == 0){
				pauseTime = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "ignoreDefense", true) == 0){
				// Any positive number turns defense-ignoring on, and zero or a negative number
				// turns it off.
				isIgnoreDefense = _JPair.Value.Number >0;
			}
			else if(string.Compare(_JPair.Key, "delayTime", true) == 0){
				delayTime = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "time", true) == 0){
				time = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "coolDown", true) == 0){
				coolDown = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "energy", true) == 0){
				energy = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "slot", true) == 0){
				slot = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "element", true) == 0){
				// The element arrives as text and is stored as the integer value of what
				// AS_Define.ParseElement returns.
				element = (int)AS_Define.ParseElement(_JPair.Value.Str);
			}
			else if(string.Compare(_JPair.Key, "hit", true) == 0){
				hit = (int)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "hitTime", true) == 0){
				hitTime = (float)_JPair.Value.Number;
			}
			else if(string.Compare(_JPair.Key, "target", true) == 0){
				target = AS_Define.ParseSkillTarget(_JPair.Value.Str);
			}
			else if(string.Compare(_JPair.Key, "type", true) == 0){
				// The words are compared case-insensitively and "buf" selects BUFF, while any
				// other word sets NONE.
				if(string.Compare(_JPair.Value.Str, "attack", true) == 0)
					type = AIRSHIP_SKILL_TYPE.ATTACK;
				else if(string.Compare(_JPair.Value.Str, "heal", true) == 0)
					type = AIRSHIP_SKILL_TYPE.HEAL;
				else if(string.Compare(_JPair.Value.Str, "buf", true) == 0)
					type = AIRSHIP_SKILL_TYPE.BUFF;
				else if(string.Compare(_JPair.Value.Str, "barrier", true) == 0)
					type = AIRSHIP_SKILL_TYPE.BARRIER;
				else
					type = AIRSHIP_SKILL_TYPE.NONE;
			}
			else if(string.Compare(_JPair.Key, "modifier", true) == 0){
				if(modifier == null) modifier = new AS_AirShipSkillModifier();
				modifier.ParseJSONObject(_JPair.Value.Obj);
			}
			else if(string.Compare(_JPair.Key, "level", true) == 0){
				if(_JPair.Value != null && _JPair.Value.Type == JSONValueType.Array){
					// Entries that are not objects are skipped.
					foreach(JSONValue _JPair2 in _JPair.Value.Array) {
						if(_JPair2.Type == JSONValueType.Object) {
							AS_AirShipSkillStatRate _rate = new AS_AirShipSkillStatRate();
							_rate.ParseJSONObject(_JPair2.Obj);
							rate.Add(_rate);
						}
					}
				}
			}
		}
	}
}
