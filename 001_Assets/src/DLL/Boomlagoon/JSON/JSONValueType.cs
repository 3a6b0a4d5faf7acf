/*
 * Names the JSON value kinds; ARRAY, OBJECT and NUMBER are aliases.
 */
namespace Boomlagoon.JSON
{
	public enum JSONValueType
	{
		ARRAY = Array,
		OBJECT = Object,
		NUMBER = Number,
		String = 0,
		Number,
		Object,
		Array,
		Boolean,
		Null
	}
}
