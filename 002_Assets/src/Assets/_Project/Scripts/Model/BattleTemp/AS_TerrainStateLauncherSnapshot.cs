/// <summary>
/// Serializable pair of an ID and a cooldown counter, with no logic.
/// </summary>
[System.Serializable]
public class AS_TerrainStateLauncherSnapshot
{
	public int ID;

	public int coolDownCounter;
}
