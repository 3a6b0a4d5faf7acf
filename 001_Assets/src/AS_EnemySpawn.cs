/*
 * Spawn entry: character ID and level, positions and enemy config.
 */
using UnityEngine;
using System.Collections.Generic;

public class AS_EnemySpawn {
	public int charID = 0;
	public int charLevel = 0;
	public List<int> posList = new List<int>();
	public AS_EnemyConfig enemyConfig = new AS_EnemyConfig();
}
