/*
 * Wraps a list of achievement records that starts empty and non-null.
 */
using UnityEngine;
using System.Collections.Generic;

public class AS_AchievementList {

	public List<AS_AchievementDefine> table = new List<AS_AchievementDefine>();

}
