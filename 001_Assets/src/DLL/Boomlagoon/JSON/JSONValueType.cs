namespace Boomlagoon.JSON
{
	public enum JSONValueType
	{
		String = 0,
		Number,
		Object,
		Array,
		Boolean,
		Null
	}
}
