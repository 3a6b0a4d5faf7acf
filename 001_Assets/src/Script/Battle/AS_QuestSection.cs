using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// 副本Section定義
/// </summary>
[System.Serializable]
public class AS_QuestSection
{
    /// <summary>
    /// 敵人清單
    /// </summary>
    public List<AS_EnemyConfig> enemyList = new List<AS_EnemyConfig>();

    /// <summary>
    /// Ｖ４格狀態啟動器
    /// </summary>
    public List<AS_TerrainStateLauncher> terrainStateLauncher = new List<AS_TerrainStateLauncher>();
}
