/// <summary>
/// Holds one gift's data: its id, start and end times as unsigned integers, its subject and text,
/// and counts of currencies, characters, items, tickets and a title.
/// </summary>
public class AS_Gift
{
	public int		giftUID;
	public uint		time;
	public uint		endTime;
	public string	subject;
	public string	content;
	public int		magicStone;
	public int		friendPoint;
	public int		money;
	public int		charID;
	public int		charCount;
	public int		itemID;
	public int		itemCount;
	public int		gachaTicket;
	public int		staminaTicket;
	public int		continueTicket;
	public int		energyTicket;
	public int		questTicket;
	public int		exTicketID;
	public int		exTicketCount;
	public int		titleID;
}
