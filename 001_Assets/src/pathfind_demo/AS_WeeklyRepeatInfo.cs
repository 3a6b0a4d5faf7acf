using System ;
using System.Collections ;
using System.Collections.Generic ;
using UnityEngine ;
using System.Linq ;

public class AS_WeeklyRepeatInfo {
	public enum RepeatType
	{
		ODD_WEEK	= 1,
		EVEN_WEEK	= 0,
		EVERYWEEK	= 99, 
		NOT_REPEAT	= 100, 
	}
	private const int WeekModulator = 2;
	private RepeatType repeatType = RepeatType.EVERYWEEK;
	private BitArray repeatDays = new BitArray(7, false);	// Sun(repeatDays[0]) ~ Sat(repeatDays[6])
	private static Dictionary<string, int> RepeatStrMap;

	public AS_WeeklyRepeatInfo() {
		SetDefault();
	}
	private AS_WeeklyRepeatInfo(RepeatType type, int token)	{
		this.repeatType = type;
	}

	private void SetDefault()	{
		repeatType = RepeatType.NOT_REPEAT;
		repeatDays.SetAll(true);
	}
	
	/// <summary>
	/// Converts CSV string of DB to internal enum and day-token.
	/// DB Spec STRING/NULL : Days of each week to release. Ex) NULL/odd/even/odd_sun/even_mon/sun/mon
	/// </summary>
	/// <param name="weeklyRepeatStr">Weekly repeat string.</param>
	public bool Assign(string weeklyRepeatStr) {
		if (weeklyRepeatStr == null) {
			Debug.LogError("NULL weeklyRepeatStr");
			return false;
		} else if (string.IsNullOrEmpty(weeklyRepeatStr)) {
			SetDefault();
			return true;
		} else {
			var repeatFormat = weeklyRepeatStr.ToLower();
			if (!RepeatStrMap.ContainsKey(repeatFormat)) {
				Debug.LogError("Undefined weeklyRepeatStr : [" + weeklyRepeatStr + "]");
				return false;
			} else {
				var repeatToken = GetRepeatDayToken(repeatFormat);
				if (repeatToken < -1 || 8 < repeatToken) {
					Debug.LogError("Unexpected repeat days value : [" + repeatToken + "]"); 
					return false;
				} else {
					repeatType = GetRepeatType(repeatFormat);
					SetRepeatDays(repeatToken);
					return true;
				}
			}
		}
	}

	/// <summary>
	/// Sets the repeat days from a day-token.
	/// </summary>
	/// <param name="token">Day-token.</param>
	private void SetRepeatDays(int token) {
		repeatDays.SetAll(false);

		if (token < 0) repeatDays.SetAll(true);
		else if (token <= 7) repeatDays.Set(token, true);
		else if (token == 8) {
			repeatDays.Set(6, true);
			repeatDays.Set(0, true);
		}
	}

	private static RepeatType GetRepeatType(string weeklyRepeatStr) {
		if (string.IsNullOrEmpty(weeklyRepeatStr) || !RepeatStrMap.ContainsKey(weeklyRepeatStr)) return RepeatType.NOT_REPEAT;
		else {
			RepeatType type = RepeatType.NOT_REPEAT;

			// Note : positive integer 2-digits are set to eliminate 3 types of target weeks (Ex. even sunday week, odd sunday week, every sunday week)
			switch(Math.Abs(RepeatStrMap[weeklyRepeatStr]) / 100) {
			case 0 : type = RepeatType.EVERYWEEK; break;
			case 1 : type = RepeatType.ODD_WEEK; break;
			case 2 : type = RepeatType.EVEN_WEEK; break;
			} return type;
		}
	}

	private static int GetRepeatDayToken(string weeklyRepeatStr) {
		if (string.IsNullOrEmpty(weeklyRepeatStr) || !RepeatStrMap.ContainsKey(weeklyRepeatStr)) return -1;
		else {
			int dayToken = RepeatStrMap[weeklyRepeatStr] % 100;
			return dayToken;
		}
	}

	public bool IsTargetedWeekday(int weeknum, int weekday) {
		if (repeatType == RepeatType.NOT_REPEAT) return true;
		else {
			// Week target check
			if (repeatType == RepeatType.ODD_WEEK || repeatType == RepeatType.EVEN_WEEK) {
				bool validation = (repeatType == RepeatType.EVEN_WEEK); // if false, validation target is odd week
				if (this.IsEven(weeknum) != validation) return false;
			}
			
			// Day target check
			return repeatDays.Get(weekday);
		}
	}

	private bool IsEven(int target) {
		return (target % 2 == 0);
	}
	
	static AS_WeeklyRepeatInfo() {
		Dictionary<string, int> map = new Dictionary<string, int>() {
			{"alldays", -1},
			{"sun", 0}, {"mon", 1}, {"tue", 2}, {"wed", 3}, {"thu", 4}, {"fri", 5}, {"sat", 6},
			{"sat_sun", 8},
			{"odd", -101}, {"odd_sun", 100}, {"odd_mon", 101}, {"odd_tue", 102}, {"odd_wed", 103}, {"odd_thu", 104}, {"odd_fri", 105}, {"odd_sat", 106},
			{"odd_sat_sun", 8 + 100},
			{"even", -201}, {"even_sun", 200}, {"even_mon", 201}, {"even_tue", 202}, {"even_wed", 203}, {"even_thu", 204}, {"even_fri", 205}, {"even_sat", 206},
			{"even_sat_sun", 8 + 200}
		}; RepeatStrMap = map;
	}
}
