/*
 * Serializable per-character battle state: identity and slot, HP and SP, barrier, poison, buff
 * limits, action records and weapon abilities, all held as plain public fields with no behaviour.
 */
using System.Collections.Generic;

[System.Serializable]
public class AS_CharSnapshot
{
	public int charID;

	public int level;

	public bool isLeader;

	public bool isAssist;

	public int slot;

	public int UID;

	public int MaxHP;

	public int HP;

	public int SP;

	public int isCharge;

	public int normalAction;

	public int normalSkill;

	public int mode;

	public int barrier;

	public int barrierEffect;

	public int motherCharID;

	public int aliveTurn;

	public int accumulatedPoison;

	public ulong limitBuffState;

	public int limitBuffStateMaxCount;

	public int limitBuffStateCurCount;

	public int actionRecordSize;

	public AS_ActionRecord[] actionRecordArray;

	public int turnActionCount;

	public int turnActionMax;

	public int nextMove;

	public bool haveSyncRateAbility;

	/// <summary>
	/// Starts as an empty list, so a new snapshot holds a list here rather than null.
	/// </summary>
	public List<int> weaponabilityList = new List<int>();
}
