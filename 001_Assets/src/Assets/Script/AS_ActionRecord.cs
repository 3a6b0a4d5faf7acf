/*
 * Holds three action counters that Unity can serialize; Reset zeroes every one.
 */
using UnityEngine;

[System.Serializable]
public struct AS_ActionRecord
{
	public int cooldownActionCount;
	public int cooldownTurnCount;
	public int count;

	public void Reset()
	{
		cooldownActionCount = 0;
		cooldownTurnCount = 0;
		count = 0;
	}
}
