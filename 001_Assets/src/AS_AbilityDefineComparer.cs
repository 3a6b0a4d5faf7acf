/*
 * Orders ability definitions by ascending integer ID, returning the result of comparing x's ID
 * with y's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class AS_AbilityDefineComparer : IComparer<AS_AbilityDefine> 
{
	public int Compare(AS_AbilityDefine x, AS_AbilityDefine y) 
	{
		return x.ID.CompareTo(y.ID);
	}
}
