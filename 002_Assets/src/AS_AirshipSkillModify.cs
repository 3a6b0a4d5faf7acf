/*
 * Plain data holders for airship skills: one records a skill's level and cooldown, and the others
 * are timed modifiers sharing define and time, extended with buff, attack or barrier values.
 */
using UnityEngine;

public class AS_AirshipSkillStat{
	public AS_AirShipSkillDefine define;
	public int level;
	public float cooldown;
}

public class AS_AirshipSkillBaseModify{
	public AS_AirShipSkillDefine define;
	public float time;
}

public class AS_AirshipSkillBuffModify : AS_AirshipSkillBaseModify{
	public AS_LevelStat stat;
	public int value;
}

public class AS_AirshipSkillAttackModify : AS_AirshipSkillBaseModify{
	public int value;
}

public class AS_AirshipSkillBarrierModify : AS_AirshipSkillBaseModify{
	public int damage;
}
