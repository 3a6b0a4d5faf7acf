/*
 * Pairs either an action rate or a whole count with an accumulated percentage, as value structs
 * whose constructors set both fields at once.
 */
using UnityEngine;

public struct AS_ActionOption
{
	public AS_ActionRate actionRate;
	public float accumulatedRate; //percentage
	public AS_ActionOption(AS_ActionRate _actionRate,float _accumulatedRate)
	{
		actionRate = _actionRate;
		accumulatedRate = _accumulatedRate;
	}
}

public struct AS_ActionCountOption
{
	public int count;
	public float accumulatedRate; //percentage
	public AS_ActionCountOption(int _count,float _accumulatedRate)
	{
		count = _count;
		accumulatedRate = _accumulatedRate;
	}
}
