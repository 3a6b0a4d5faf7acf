/*
 * Holds one raid's state in plain serializable fields: owner and raid IDs, quest and level, boss
 * HP against its maximum, and per-player damage entries; Reset zeroes most fields and empties
 * damageList so the object can be reused.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

[Serializable]
public class AS_RaidBossInfo{
	public int ownerUID = 0;
	public int raidUID = 0;
	public int timestamp = 0;
	public int level = 0;
	public int questID = 0;
	public int state = 0;
	public int bossHP = 0;
	public int bossMaxHP = 0;
	public bool shared = false;
	public int	battleCount = 0;

	public string ownerName;
	public int	ownerCharID;

	public List<AS_RaidContribution> damageList = new List<AS_RaidContribution>();

	public int timeLeft;

	public void Reset(){
		ownerUID = 0;
		raidUID = 0;
		timestamp = 0;
		level = 0;
		questID = 0;
		state = 0;
		bossHP = 0;
		bossMaxHP = 0;
		shared = false;
		ownerName = "";
		ownerCharID = 0;
		timeLeft = 0;
		damageList.Clear();
	}
}
