/// <summary>
/// Reward type indices 0 to 2; MAX_TYPE equals their count, three.
/// </summary>
public struct AS_RewardType
{
	public static readonly int MONEY = 0;

	public static readonly int SOUL = 1;

	public static readonly int EXP = 2;

	public static readonly int MAX_TYPE = 3;
}
