// Shared game-play definitions.
public class DEFINE
{
	// how a character sits in a party slot
	public enum GamePlaySlotType
	{
		Normal,
	}
}
