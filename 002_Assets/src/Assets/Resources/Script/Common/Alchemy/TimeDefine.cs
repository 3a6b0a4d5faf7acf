using System;

/// <summary>
/// Empty equals DateTime.MinValue, so any parsed date compares later.
/// </summary>
public static class TimeDefine
{
	/// <summary>No date: the start value of a date that is parsed next.</summary>
	public static readonly DateTime Empty = DateTime.MinValue;
}
