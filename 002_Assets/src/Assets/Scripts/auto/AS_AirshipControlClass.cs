/*
 * Sums level-table stats plus per-character bonus stats over the airship party members into
 * running totals; Start and Update are empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipControlClass : MonoBehaviour
{
	private AS_LevelStat stat = default(AS_LevelStat);

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void LoadPlayerStat()
	{
		AS_LevelStat total = new AS_LevelStat();
		AS_LevelStat shipStat = new AS_LevelStat();
		foreach (KeyValuePair<int, List<int>> keyValuePair in AS_GlobalData.Instance.airshipData.party)
		{
			int i = 0;
			// Only the first five entries of each slot's list count. Zero or negative UIDs,
			// unknown characters and characters without a level table are skipped.
			while (i < keyValuePair.Value.Count && i < 5)
			{
				if (keyValuePair.Value[i] > 0)
				{
					AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(keyValuePair.Value[i]);
					if (charData != null)
					{
						AS_LevelDefine levelTable = AS_LevelTable.Instance.GetLevelTable(charData.ID);
						if (levelTable != null)
						{
							// The stat row is indexed directly by the character's level.
							AS_LevelStat levelStat = levelTable.stat[charData.level];
							total.HP += levelStat.HP + charData.addHp;
							total.ATK += levelStat.ATK + charData.addAtk;
							total.DEF += levelStat.DEF + charData.addDef;
							total.HEL += levelStat.HEL + charData.addHel;
						}
					}
				}
				i++;
			}
		}
	}
}
