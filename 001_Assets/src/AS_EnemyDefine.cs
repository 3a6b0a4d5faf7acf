/*
 * Serializable enemy definition: level, stats, drop types and drop tables, scale, elite flag and
 * action lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

[Serializable]
public class AS_EnemyDefine {
	public int ID;
	public int level;

	public int hp;
	public int atk;
	public int def;
	public int hel;

	public int overKill;	
	public int overKillDrop;

	public int hitDropType;
	public int sparkDropType;
	public int deadDropType;

	public float scale = 1.0f;
	public int elite = 0;
	
	public AS_HitDropDefine hitDrop = null;
	public AS_SparkDropDefine sparkDrop = null;
	public AS_DeadDropDefine deadDrop = null;
	
	/// <summary>
	/// Both lists stay null unless assigned, so readers must handle null.
	/// </summary>
	public List<AS_ActionRate> actionArray = null;
	public List<AS_ActionCount> actionCountArray = null;

	public int actionType;

}
