/*
 * Holds the data for one timed hit inside an action: when it fires, where its effect starts and
 * ends, which effect, particle, shake and sound it uses, and a ratio. The constructor sets
 * defaults, and Copy overwrites every field from another instance so that AS_ActionDefine.Clone
 * can build independent hit lists.
 */
using UnityEngine;

[System.Serializable()]
public class AS_HitDefine
{
	public AS_HitType type;
	public bool checkTargetExist;
	public int frame;
	public int maxDelayFrame;		//Max Random frame delayed. 0 means no random delay.
	public float startPosX;
	public float startPosY;
	public float startPosZ;
	public int moveFrame;			//How many frame the effect is moving
	public AS_EffectType effectType;	
	public int effectFileID;
	public int effect;				//index to effect data, start at 1
	public bool noFlip;
	public string particleName;
	public int shakeID;
	public string soundName;
	public float posX;
	public float posY;
	public float posZ;
	public float range;				//Range for placing target at same location.
	public float ratio;
	
	public AS_HitDefine(){
		type = AS_HitType.DIRECT_HIT;
		checkTargetExist = false;
		frame = 0;
		maxDelayFrame = 0;
		moveFrame = 10;
		effectType = AS_EffectType.SMOOTH_MOVE;	
		effectFileID = 0;
		effect = 1;
		noFlip = false;
		particleName = "";
		shakeID = 0;
		soundName = "";
		range = 0f;
		ratio = 100f;
	}
	
	/// <summary>
	/// Copies all twenty fields from rhs; rhs must not be null. Strings are shared, but they are
	/// immutable, so the two objects stay independent.
	/// </summary>
	public void Copy(AS_HitDefine rhs)
	{
		type = rhs.type;
		checkTargetExist = rhs.checkTargetExist;
		frame = rhs.frame;
		maxDelayFrame = rhs.maxDelayFrame;
		startPosX = rhs.startPosX;
		startPosY = rhs.startPosY;
		startPosZ = rhs.startPosZ;
		moveFrame = rhs.moveFrame;
		effectType = rhs.effectType;	
		effectFileID = rhs.effectFileID;
		effect = rhs.effect;
		noFlip = rhs.noFlip;
		particleName = rhs.particleName;
		shakeID = rhs.shakeID;
		soundName = rhs.soundName;
		posX = rhs.posX;
		posY = rhs.posY;
		posZ = rhs.posZ;
		range = rhs.range;
		ratio = rhs.ratio;
	}
}
