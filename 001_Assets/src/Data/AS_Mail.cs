/// <summary>
/// Holds one mail: id, sender id and name, unsigned time, text and a new flag.
/// </summary>
public class AS_Mail
{
	public int mailUID;
	public int fromPlayerUID;
	public string fromPlayerName;
	public uint time;
	public string subject;
	public string content;
	public bool newFlag;
}
