/*
 * Plain data for a month's login gifts: each AS_LoginGift holds MAX_INFO gift slots, all null
 * until filled.
 */
using UnityEngine;

public class AS_LoginGiftInfo
{
	public AS_LoginGiftType type;	// 아이템 유형
	public int number = 0;			// 아이템의 종류 번호
	public int count = 1;			// 수량
};

public class AS_LoginGift
{
	public int month;
	public int totalDay;
	
	public static readonly int MAX_INFO = 32;

	public AS_LoginGiftInfo[] gift = new AS_LoginGiftInfo[MAX_INFO];
}
