/*
 * Fixed-size party slot list with a leader index, a filled-slot count and a friend slot number.
 */
using UnityEngine;

[System.Serializable]
public class AS_PartyData
{
	public int charLeader = 0;
	public int charSize = 0;
	public int[] charUID = new int[AS_BattleDefine.MAX_BATTLE_SLOT];
	public int friendSlot = 8;

	public void Reset()
	{
		charLeader = 0;
		charSize = 0;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
			charUID[i] = 0;
		friendSlot = 8;
	}

	/// <summary>
	/// Sets only the first four slots, to 1 through 4; charSize stays 0.
	/// </summary>
	public void SetDefault()
	{
		Reset();

		charUID[0] = 1; // cid 1			
		charUID[1] = 2; // cid 2			
		charUID[2] = 3; // cid 3			
		charUID[3] = 4; // cid 4			
	}
}
