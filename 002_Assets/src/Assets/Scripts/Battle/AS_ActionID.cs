// A character's actions in AS_ActionTable (key: charID * 100 + actionID)
public enum AS_ActionID
{
	NORMAL_ATTACK = 1,
	SUPPORT_SKILL_1 = 2,
}
