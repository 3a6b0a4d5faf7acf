/*
 * Plain serializable record of one skill in battle, with turn counters and source and target
 * slots.
 */
using System.Collections.Generic;

[System.Serializable]
public class AS_SkillSnapshot
{
	public int type;

	public int ID;

	public int curTurn;

	public int maxTurn;

	public int sourceSide = -1;

	public int sourceSlot = -1;

	public List<int> targetSlot = new List<int>();
}
