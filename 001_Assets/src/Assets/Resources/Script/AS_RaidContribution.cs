/*
 * One player's damage and battle count in a raid; the constructor leaves playerUID at zero.
 */
using System;
using Boomlagoon.JSON;

[Serializable]
public class AS_RaidContribution
{
	public int playerUID;
	public string playerName;
	public int 	damage;
	public int	battleCount;

	public AS_RaidContribution(string _playerName, int _damage, int _battleCount){
		playerName = _playerName;
		damage = _damage;
		battleCount = _battleCount;
	}
}
