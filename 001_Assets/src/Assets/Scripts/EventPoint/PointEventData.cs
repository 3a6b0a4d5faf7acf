/// <summary>
/// ポイントイベント関連のデータ
/// </summary>

public class AS_PointEventButton {
	public int EventID;
	public int QuestId;
	public int ZoneId;
	public string ButtonIcon;
	public string startTime;
	public string endTime;
}

public class AS_PointEventGift {
	/// <summary>
	/// Created with each instance, so Gift is not null on a new object unless it is reassigned.
	/// </summary>
	public AS_LoginGiftInfo Gift = new AS_LoginGiftInfo();
	public int ConditionString;
	public int Condition;
	public bool Receive;
}

public class AS_PointEventGiftRank {
	public int RangeBegin;
	public int RangeEnd;
	/// <summary>
	/// Likewise allocated at construction, so a new rank entry always starts with its own gift
	/// object.
	/// </summary>
	public AS_Gift Gift = new AS_Gift();
	public int ConditionString;
}
