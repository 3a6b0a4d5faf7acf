/*
 * Stores a static 6-by-6 grid of damage multipliers; row 0 and column 0 are all zero.
 */
using UnityEngine;

public struct AS_ElementPower
{
	//加傷成數
	public static float[,] power = new float[,] {
	{0f,0f,0f,0f,0f,0f,},
	{0f,1f,0.5f,1.5f,1f,1f,},
	{0f,1.5f,1f,0.5f,1f,1f,},
	{0f,0.5f,1.5f,1f,1f,1f,},
	{0f,1f,1f,1f,1f,1.5f,},
	{0f,1f,1f,1f,1.5f,1f,}
	};
}
