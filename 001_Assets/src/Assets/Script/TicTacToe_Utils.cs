/*
 * Plain data holder: a start and end time, two ints, an int list and a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AS_TicTacToeDef
{
	public DateTime start;
	public DateTime end;
	public int depend;
	public List<int> achievement = new List<int>();
	public int line;
	public string Banner;
}
