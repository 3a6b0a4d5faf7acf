/*
 * Serializable experience table holding one entry per level, from 0 through MAX_LEVEL.
 */
using UnityEngine;

[System.Serializable]
public class AS_ExpTableDefine
{
	public int ID;

	public int[] exp = new int[AS_Define.MAX_LEVEL+1] ;
}
